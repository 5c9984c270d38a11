/*
 * Asks the player to download the asset bundles still marked as not downloaded, shows their
 * combined size in megabytes, and then drives a progress bar and a percentage label. Either setup
 * method must run first, because SharedSetup stores the menu manager that playerData reads
 * through. In optional mode, OK starts the download with the player data's callback and closes the
 * popup, and Cancel also closes it. In mandatory mode Cancel is hidden and OK reloads the game
 * after half a second. DownloadCallback turns download events into bar and label updates, error
 * messages, and a delayed close or reload.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using System;
using System.Collections.Generic;

public class AssetDownloadPopup : PopupMenu
{
    private GameMenuManager gameMenuManager;
    /// <summary>
    /// Reads through gameMenuManager, so it throws until SharedSetup has stored the manager.
    /// </summary>
    private PlayerDataManager playerData { get { return gameMenuManager.playerData; } }
    public TextMeshPro messageText;
    public TextMeshPro percentageText;
    public GameObject buttonOk;
    public GameObject buttonCancel;
    public GameObject progressGroup;
    public GameObject progressBar;
    public ButtonSounds buttonSound;

    Vector3 barScale
    {
        get { return progressBar.gameObject.transform.localScale; }
        set { progressBar.gameObject.transform.localScale = value; }
    }

    /// <summary>
    /// Set to true only by SetupMandatoryDownload, and it decides what OnOkClick does.
    /// </summary>
    bool isMandatoryPopup;
    float currentProgress;

    public void SetupOptionalDownload(GameMenuManager gameMenuManager)
    {
        CustomDebug.Log("Setup optional download");
        SharedSetup(gameMenuManager);
        messageText.text = I2.Loc.LocalizationManager.GetTermTranslation("MainMenu/AssetBundles/NoMandatory").Replace("{0}", GetBundlesSpace());
        buttonCancel.SetActive(true);
        buttonOk.SetActive(true);
    }

    /// <summary>
    /// Adds bundleSize for every bundle whose downloaded flag is false, then converts bytes to
    /// megabytes rounded to one decimal; for example 5,767,168 bytes / 1,048,576 gives "5.5".
    /// </summary>
    private string GetBundlesSpace()
    {
        long totalSize = 0;

        for (int counter = 0; counter < playerData.bundlesManager.assetBundleCollection.Count; counter++)
        {
            AssetBundlesDownloadData bundleInfo = playerData.bundlesManager.assetBundleCollection[counter];
            if (!bundleInfo.downloaded)
            {
                totalSize += bundleInfo.bundleData.bundleSize;
            }
        }

        return (System.Math.Round(totalSize/(1024.0*1024.0), 1)).ToString();
    }

    public void SetupMandatoryDownload(GameMenuManager gameMenuManager)
    {
        CustomDebug.Log("Setup mandatory download");
        SharedSetup(gameMenuManager);
        messageText.text = I2.Loc.LocalizationManager.GetTermTranslation("MainMenu/AssetBundles/Mandatory").Replace("{0}", GetBundlesSpace());
        buttonCancel.SetActive(false);
        buttonOk.SetActive(true);
        isMandatoryPopup = true;
        // Moves OK to world x = 0 and keeps its y and z, since Cancel is hidden in this mode.
        buttonOk.transform.position = new Vector3(0, buttonOk.transform.position.y, buttonOk.transform.position.z);
    }

    void SharedSetup(GameMenuManager gameMenuManager)
    {
        this.gameMenuManager = gameMenuManager;
        progressGroup.gameObject.SetActive(false);
        percentageText.text = "0%";
        // The Vector2 becomes a Vector3 with z = 0, so the bar starts at scale (0, 1, 0).
        barScale = new Vector2(0, 1);
    }

    public void OnOkClick()
    {
        if (!isMandatoryPopup)
        {
            playerData.bundlesManager.StartDownloadingAssetBundles(playerData.DownloadCallback);
            gameMenuManager.CloseAssetDownloadPopup();
        }
        else
        {
            // Hiding OK stops a second click from starting another reload during the half-second
            // wait.
            buttonOk.SetActive(false);
            StartCoroutine(WaitUntilReload(0.5f));
        }
    }

    void DownloadCallback(AssetBundleManager.DownloadInfo downloadInfo, float progress)
    {
        // Unity's overloaded == reports a destroyed object as null, so a callback that arrives
        // after the popup is gone returns without touching its fields.
        if (this == null)
        {
            return;
        }

        switch (downloadInfo)
        {
            case AssetBundleManager.DownloadInfo.ProgressUpdate:
                currentProgress = progress;
                UpdateProgress();
                
                break;
            
            case AssetBundleManager.DownloadInfo.NotEnoughFreeSpace:
                messageText.text = I2.Loc.LocalizationManager.GetTermTranslation("MenuLogin/Intro/SpaceError");
                progressGroup.gameObject.SetActive(false);
                // After the space error message, the download is started again with this same
                // callback.
                playerData.bundlesManager.StartDownloadingAssetBundles(DownloadCallback);
                
                break;
                
            case AssetBundleManager.DownloadInfo.DownloadError:
                messageText.text = I2.Loc.LocalizationManager.GetTermTranslation("MenuLogin/Intro/DownloadError");
                progressGroup.gameObject.SetActive(false);
                StartCoroutine(WaitUntilClose(2));
                
                break;

            case AssetBundleManager.DownloadInfo.Complete:
                // ConvertProgressToSize(1) is -20, the full bar width.
                barScale = new Vector2(ConvertProgressToSize(1), 1);
                percentageText.text = "100%";
                messageText.text = I2.Loc.LocalizationManager.GetTermTranslation("MainMenu/AssetBundles/Completed");
                StartCoroutine(WaitUntilReload(2));

                break;
        }
    }

    IEnumerator WaitUntilClose(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        gameMenuManager.CloseAssetDownloadPopup();
    }

    IEnumerator WaitUntilReload(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        gameMenuManager.ReloadGame();
    }

    void UpdateProgress()
    {
        barScale = new Vector2(ConvertProgressToSize(currentProgress), 1);

        // The cast truncates, so 0.999 shows "99%"; the label reads "100%" once Complete sets it.
        int percentage = (int) (currentProgress * 100);
        percentageText.text = percentage.ToString() + "%";
    }

    /// <summary>
    /// Scales progress linearly to a negative x scale: 0.25 gives -5 and 1 gives -20, with an
    /// explicit 0 for no progress.
    /// </summary>
    private float ConvertProgressToSize(float progress)
    {
        if (progress == 0)
        {
            return 0;
        }

        return -20 * progress;
    }

    public void OnCancelClick()
    {
        // The manager is told about the cancel before the popup is closed.
        gameMenuManager.CancelledDownloadPopup();
        gameMenuManager.CloseAssetDownloadPopup();
    }

    public void PlayButtonSound()
    {
        SoundAsset buttonAsset =  GameStaticData.GetStaticSound(buttonSound);

        // audioSource is inherited from PopupMenu; if it or the sound asset is null, nothing
        // plays.
        if (audioSource != null && buttonAsset != null)
        {
            audioSource.PlayOneShot(buttonAsset.clip, buttonAsset.volume);
        }
    }
}
