/*
 * Runs the login scene as a chain of calls. Once player data has loaded, it checks connectivity,
 * starts plugins and logs in with Google or a stored name and password. It then checks the
 * version, unpacks user info, resolves any pending match, processes the login, downloads bundles
 * and store data, and checks the deck before fading to the game menu. Failures either show a popup
 * whose button runs a retry action, or set loginFailure so MoveToNextScene shows a blocking tip
 * instead. Callbacks check this == null because the scene object may be destroyed before they run.
 */
using DG.Tweening;
using I2.Loc;
using PlayFab;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoginManager : MonoBehaviour
{
    /// <summary>
    /// Reason MoveToNextScene stays on this scene; it checks only UpdateAvailable,
    /// NewerAccountVersion and DuplicateConnection, so Default and Offline still let the scene
    /// change.
    /// </summary>
    private enum LoginFailure
    {
        Default,
        Offline,
        UpdateAvailable,
        NewerAccountVersion,
        DuplicateConnection
    }

    /// <summary>
    /// The numbers only order the states; SetProgress picks the shown percentage per case, so
    /// deserializingData shows 60% while checkingPreviousMatch, numbered 18, shows 55%.
    /// </summary>
    public enum LoginState
    {
        notStarted = 0,
        downloadingPlayerData = 10,
        checkingVersion = 15,
        deserializingData = 17,
        checkingPreviousMatch = 18,
        processingPlayerData = 20,
        downloadingStoreData = 30,
        waitingPlugins = 40,
        finished = 50
    }

    public Shade shade;
    public PlayerDataManager playerData;
    public TextMeshPro messageText;
    public TextMeshPro fullTipText;
    public TextMeshPro progressText;
    public GameObject buildNumberText;
    public GameObject fpsText;
    public MessagePopup messagePopup;

    public AudioSource audioSource;
    public FadingAudioSource fadingAudio;

    /// <summary>
    /// Starts as Offline, which MoveToNextScene treats like success; only the version checks and
    /// DuplicateConnection change it.
    /// </summary>
    private LoginFailure loginFailure = LoginFailure.Offline;

    /// <summary>
    /// Found by object name in StartSpinner and left null if no such object exists, so each use
    /// checks it.
    /// </summary>
    private BlockingOverlay blockingOverlay = null;
    private bool matchChecked = false;
    /// <summary>
    /// Set by ShowFullTip; OnClick ignores clicks until a blocking tip is showing.
    /// </summary>
    private bool waitingForUserInput = false;

    /// <summary>
    /// SetupScene hides the texts before the coroutine starts, and the error handlers are installed
    /// before any login call can fail.
    /// </summary>
    void Start()
    {
        CustomDebug.Log("LoginManager Start");
        SetupScene();
        SetupErrorHandlers();
        StartCoroutine(CheckDataLoaded());
        // Takes effect before the coroutine does any work, since CheckDataLoaded yields on its
        // first statement.
        playerData.loginMenuManager = this;
    }

    void SetupErrorHandlers()
    {
        // Routes cloud script errors into this scene's popup; actionAfterError becomes the popup
        // button's action, and null falls back to RetryLogin.
        playerData.cloudscriptHandler.CustomErrorCallback = (customError, actionAfterError, cloudScriptTrace) => DisplayCustomError(customError, actionAfterError, cloudScriptTrace);
        playerData.cloudscriptHandler.PlayfabErrorCallback = (playFabError, actionAfterError) => DisplayPlayfabError(playFabError, actionAfterError);
    }

    //*** ProcessingData ***//

    void StartSpinner()
    {
        // If no object has this name, no spinner is shown and blockingOverlay stays null.
        GameObject overlay = GameObject.Find("BlockingOverlay");
        if (overlay == null)
            return;
        blockingOverlay = overlay.GetComponent<BlockingOverlay>();
        if (blockingOverlay != null)
            blockingOverlay.StartSpinning(false, false, false, null);
    }

    /// <summary>
    /// First step after a successful login; push notifications are set up before the version check
    /// continues the chain.
    /// </summary>
    void RegisterPushNotifications()
    {
        CustomDebug.Log("LoginManager register push notifications");
        playerData.SetupFcm();
        CheckNewVersion();
    }

    /// <summary>
    /// A required update is checked before the newer-account case; either one skips all remaining
    /// data processing and jumps to MoveToNextScene, which then shows a tip instead of changing
    /// scene.
    /// </summary>
    void CheckNewVersion()
    {
        CustomDebug.Log("LoginManager CheckNewVersion");
        SetProgress(LoginState.checkingVersion);
        playerData.UnpackOnlineVersionData();
        if (playerData.CheckUpdateRequired())
        {
            CustomDebug.Log("CheckNewVersion updateRequired");
            loginFailure = LoginFailure.UpdateAvailable;
            MoveToNextScene();
        }
        else if (playerData.CheckAccountUserInNewerVersion())
        {
            loginFailure = LoginFailure.NewerAccountVersion;
            MoveToNextScene();
        }
        else
        {
            UnpackPlayerData();
        }
    }

    void UnpackPlayerData()
    {
        CustomDebug.Log("LoginManager UnpackPlayerData");
        SetProgress(LoginState.deserializingData);
        playerData.UnpackUserInfo();
        CheckPendingMatch();
    }

    /// <summary>
    /// Polls every 0.05 seconds until playerData reports it has loaded; there is no timeout, so the
    /// scene waits as long as loading takes.
    /// </summary>
    IEnumerator CheckDataLoaded()
    {
        // Wait to start some functionality that needs Unity awake to work
        yield return new WaitForSeconds(0.02f);
        StartSpinner();

        // notStarted also moves the percentage text onto the spinner icon, which needs the
        // blockingOverlay that StartSpinner has just set.
        SetProgress(LoginState.notStarted);

        while (!playerData.HasFinishedLoading())
        {
            yield return new WaitForSeconds(0.05F);
        }
        CustomDebug.Log("CheckDataLoaded finished waiting for playerdata to load");

        PlayIntroSound();
        CheckInternetConnection();
    }

    void CheckInternetConnection()
    {
        // While offline, the popup's action reruns this check, so the user stays in this loop and
        // nothing after it runs until the network is reachable.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            DisplayCustomError(CustomError.InternetUnreachable, () =>
            {
                // The popup button may be pressed after this scene object is destroyed; Unity
                // makes a destroyed MonoBehaviour compare equal to null.
                if (this == null)
                    return;
                CheckInternetConnection();
            });
            return;
        }

        // Plugins are set up before the login request is sent; the login result arrives later
        // through a callback.
        LoadPlugins();
        TryLoginToPlayfab();
    }

    void LoadPlugins()
    {
        CustomDebug.Log("Start LoadPlugins");

        playerData.SetupBorders();
        playerData.SetupIap();
        playerData.SetupHelpshift();
    }

    void TryLoginToPlayfab()
    {
        CustomDebug.Log("Trying to LoginToPlayFab. loginName " + GameStaticData.loginName);
        SetProgress(LoginState.downloadingPlayerData);
        // Google login reports an extra error string; the name and password path goes through
        // ProcessNormalLoginResult, which supplies an empty one so both share ProcessLoginResult.
        if (GameStaticData.loginWithGoogle)
            playerData.LoginToPlayfabWithGoogle(ProcessLoginResult);
        else
            playerData.LoginToPlayFab(GameStaticData.loginName, GameStaticData.loginPassword, ProcessNormalLoginResult);
    }

    void ProcessNormalLoginResult(bool success, PlayFabError error)
    {
        ProcessLoginResult(success, error, string.Empty);
    }

    /// <summary>
    /// There are three failure paths: no PlayFab error (a Google sign-in failure, with gpgsError as
    /// the popup text), an account error from IsAccountLoginError, or any other PlayFab error. The
    /// first two clear the stored login, fall back to the previous account, save, and retry the
    /// login directly. The last reloads the Intro scene through RetryLogin.
    /// </summary>
    void ProcessLoginResult(bool success, PlayFabError error, string gpgsError)
    {
        CustomDebug.Log("ProcessLoginResult " + success + ", error " + (error == null));
        if (success)
        {
            RegisterPushNotifications();
            return;
        }

        if (error == null)
        {
            CustomDebug.LogError("Error logging in. Clearing details and trying again. Error: " + gpgsError);
            GameStaticData.ClearLoginDetails();
            SetBackupLogin();
            playerData.SavePlayerData();
            DisplayErrorPopup(gpgsError,
                () =>
                {
                    if (this == null)
                        return;
                    TryLoginToPlayfab();
                });
            return;
        }

        if (IsAccountLoginError(error.Error))
        {
            CustomDebug.LogError("Error logging in. Clearing details and trying again. Error code " + error.Error + "; message: " + error.ErrorMessage);
            GameStaticData.ClearLoginDetails();
            SetBackupLogin();
            playerData.SavePlayerData();
            DisplayPlayfabError(error,
                () =>
                {
                    if (this == null)
                        return;
                    TryLoginToPlayfab();
                });
        }
        else
        {
            CustomDebug.LogWarning("Error logging to playfab; error code " + error.Error + "; message: " + error.ErrorMessage);
            DisplayPlayfabError(error,
                () =>
                {
                    if (this == null)
                        return;
                    RetryLogin();
                });
        }
    }

    /// <summary>
    /// Moves the previous account's credentials into the current login and empties the previous
    /// slot, so a second failure passes empty name and password and false to SetLoginData. Null
    /// previous values become empty strings.
    /// </summary>
    void SetBackupLogin()
    {
        CustomDebug.Log("Check Backup Login " + GameStaticData.previousLoginName);
        string backupLoginName = string.IsNullOrEmpty(GameStaticData.previousLoginName) ? string.Empty : GameStaticData.previousLoginName;
        string backupLoginPassword = string.IsNullOrEmpty(GameStaticData.previousLoginPassword) ? string.Empty : GameStaticData.previousLoginPassword;
        bool pastWithGoogle = GameStaticData.previousLoginWithGoogle;
        GameStaticData.previousLoginName = string.Empty;
        GameStaticData.previousLoginPassword = string.Empty;
        GameStaticData.previousLoginWithGoogle = false;
        CustomDebug.Log("Set Login " + backupLoginName);
        playerData.SetLoginData(backupLoginName, backupLoginPassword, pastWithGoogle);
    }

    /// <summary>
    /// A true result makes ProcessLoginResult discard the stored login and use the backup one; any
    /// other code only retries by reloading the scene. Four codes are matched by raw integer value
    /// instead of by enum member.
    /// </summary>
    bool IsAccountLoginError(PlayFabErrorCode errorCode)
    {
        return (int)errorCode == 1078 ||
            errorCode == PlayFabErrorCode.AccountNotFound ||
            (int)errorCode == 1322 ||
            errorCode == PlayFabErrorCode.AccountBanned ||
            errorCode == PlayFabErrorCode.InvalidParams ||
            errorCode == PlayFabErrorCode.InvalidEmailOrPassword ||
            errorCode == PlayFabErrorCode.InvalidUsernameOrPassword ||
            errorCode == PlayFabErrorCode.InvalidGoogleToken ||
            (int)errorCode == 1271 ||
            (int)errorCode == 1275;
    }

    /// <summary>
    /// Maps a state to a localized message and a fixed percentage, e.g. checkingVersion shows the
    /// CheckingGameVersion text and 50%. An unknown state logs an error and shows an empty message
    /// with 0%. Each text field is skipped when unassigned.
    /// </summary>
    void SetProgress(LoginState loginState)
    {
        int progress = 0;
        string stateMessage = string.Empty;

        switch (loginState)
        {
            case LoginState.notStarted:
                stateMessage = LocalizationManager.GetTranslation("MenuLogin/Intro/Connecting");
                progress = 10;
                if (progressText != null && blockingOverlay != null)
                    progressText.transform.position = blockingOverlay.spinningIcon.transform.position;
                break;
            case LoginState.downloadingPlayerData:
                stateMessage = LocalizationManager.GetTranslation("MenuLogin/Intro/Downloading");
                progress = 25;
                break;
            case LoginState.checkingVersion:
                stateMessage = LocalizationManager.GetTranslation("MenuLogin/Intro/CheckingGameVersion");
                progress = 50;
                break;
            case LoginState.checkingPreviousMatch:
                stateMessage = LocalizationManager.GetTranslation("MenuLogin/Intro/CheckingPreviousMatch");
                progress = 55;
                break;
            case LoginState.deserializingData:
                stateMessage = LocalizationManager.GetTranslation("MenuLogin/Intro/Deserializing");
                progress = 60;
                break;
            case LoginState.processingPlayerData:
                stateMessage = LocalizationManager.GetTranslation("MenuLogin/Intro/Processing");
                progress = 65;
                break;
            case LoginState.downloadingStoreData:
                stateMessage = LocalizationManager.GetTranslation("MenuLogin/Intro/DownloadingStore");
                progress = 75;
                break;
            case LoginState.waitingPlugins:
                stateMessage = LocalizationManager.GetTranslation("MenuLogin/Intro/WaitingPlugins");
                progress = 95;
                break;
            case LoginState.finished:
                stateMessage = LocalizationManager.GetTranslation("MenuLogin/Intro/Ready");
                progress = 100;
                break;
            default:
                CustomDebug.LogError("SetProgress unrecognized LoginState " + loginState);
                break;
        }

        if (messageText != null)
            messageText.text = stateMessage;
        if (progressText != null)
        {
            progressText.text = progress + "%";
            // SetupScene hides the percentage; the first SetProgress call makes it visible.
            progressText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// With a pending match, the continuation passed to ProcessPendingMatch restarts the login from
    /// TryLoginToPlayfab, so this check runs again on the next pass; if matchChecked is set,
    /// processing continues despite the pending match.
    /// </summary>
    void CheckPendingMatch()
    {
        if (playerData.IsTherePendingMatch())
        {
            CustomDebug.LogWarning("There was a pending match");
            if (matchChecked)
            {
                CustomDebug.LogError("There was a pending match event though match had already been checked");
                ProcessData();
                return;
            }
            SetProgress(LoginState.checkingPreviousMatch);
            // Marks the run with the PendingMatch error before the match is handed to
            // ProcessPendingMatch.
            playerData.errorInGameRun = CustomError.PendingMatch;
            playerData.ProcessPendingMatch(() =>
                {
                    if (this == null)
                        return;
                    TryLoginToPlayfab();
                }, null);
        }
        else
        {
            ProcessData();
        }
    }

    /// <summary>
    /// Looks up the message under CustomErrors/ plus the enum name; a non-empty cloud script trace
    /// replaces it with the generic cloud script message, with the trace appended in small
    /// rich-text size.
    /// </summary>
    void DisplayCustomError(CustomError customError, Action actionAfterError = null, string cloudscriptTrace = "")
    {
        CustomDebug.LogWarning("Display Custom Error " + customError);

        string errorMessage = LocalizationManager.GetTranslation("CustomErrors/" + customError);
        if (!string.IsNullOrEmpty(cloudscriptTrace))
            errorMessage = LocalizationManager.GetTranslation("CustomErrors/ErrorCloudscript") + "\n<size=3>(" + cloudscriptTrace + ")";

        DisplayErrorPopup(errorMessage, actionAfterError);
    }

    void DisplayPlayfabError(PlayFabError playFabError, Action actionAfterError = null)
    {
        CustomDebug.LogWarning("Display Playfab Error " + playFabError);
        // The message key is PlayfabErrors/ followed by the error code's enum name.
        string errorMessage = LocalizationManager.GetTranslation("PlayfabErrors/" + playFabError.Error);
        DisplayErrorPopup(errorMessage, actionAfterError);
    }

    /// <summary>
    /// The popup's button always closes it; a supplied callback then runs, otherwise RetryLogin
    /// reloads the Intro scene. The flag the popup passes back is ignored.
    /// </summary>
    void DisplayErrorPopup(string errorText, Action callback = null)
    {
        messagePopup.gameObject.SetActive(true);
        StartCoroutine(messagePopup.OpenPopup());

        messagePopup.ShowMessage(errorText, 
            (retry) =>
            {
                if (this == null)
                    return;
                StartCoroutine(messagePopup.ClosePopup());
                if (callback != null)
                    callback();
                else
                    RetryLogin();
            });
    }

    /// <summary>
    /// Checked here as well as in callers because popup callbacks can reach this after the object
    /// is destroyed.
    /// </summary>
    void RetryLogin()
    {
        if (this == null)
            return;
        StartCoroutine(ReloadGame());
    }

    /// <summary>
    /// Waits 0.2 s, destroys the player data object, waits 0.1 s more and loads the Intro scene; if
    /// this component is gone after the first wait, nothing is destroyed or loaded.
    /// </summary>
    IEnumerator ReloadGame()
    {
        yield return new WaitForSeconds(0.2f);
        if (this == null)
            yield break;
        Destroy(playerData.gameObject);
        yield return new WaitForSeconds(0.1f);
        SceneManager.LoadScene("Intro");
    }

    /// <summary>
    /// Both callbacks given to ProcessNewLogin lead to asset bundle setup; only the second also
    /// records the current server time as the login time.
    /// </summary>
    void ProcessData()
    {
        SetProgress(LoginState.processingPlayerData);
        playerData.ProcessNewLogin(() =>
            {
                if (this == null)
                    return;
                playerData.InitAssetBundles(DownloadCallback);
            }, () =>
            {
                if (this == null)
                    return;
                playerData.serverTimeOnLogin = playerData.currentMillis();
                playerData.InitAssetBundles(DownloadCallback);
            });
    }

    /// <summary>
    /// Each final result, including lack of space and download errors, continues with
    /// DownloadInAppProducts, so a failed bundle download does not stop the login. Progress is a
    /// fraction: 0.437 shows 43% because the int cast truncates. Values not listed change nothing.
    /// </summary>
    void DownloadCallback(AssetBundleManager.DownloadInfo downloadInfo, float progress)
    {
        if (this == null)
            return;
        switch (downloadInfo)
        {
            case (AssetBundleManager.DownloadInfo.ProgressUpdate):
                int percentage = (int)(progress * 100);
                messageText.text = LocalizationManager.GetTermTranslation("MainMenu/AssetBundles/Downloading") + percentage + "%";
                break;
            case (AssetBundleManager.DownloadInfo.NotEnoughFreeSpace):
                messageText.text = LocalizationManager.GetTermTranslation("MenuLogin/Intro/SpaceError");
                DownloadInAppProducts();
                break;
            case (AssetBundleManager.DownloadInfo.DownloadError):
                messageText.text = LocalizationManager.GetTermTranslation("MenuLogin/Intro/DownloadError");
                DownloadInAppProducts();
                break;
            case (AssetBundleManager.DownloadInfo.Complete):
                messageText.text = LocalizationManager.GetTermTranslation("MainMenu/AssetBundles/Completed");
                DownloadInAppProducts();
                break;
        }
    }

    /// <summary>
    /// The store and purchase downloads are called without callbacks, and CheckPlayerDeck follows
    /// right after them.
    /// </summary>
    void DownloadInAppProducts()
    {
        SetProgress(LoginState.downloadingStoreData);
        playerData.DownloadPlayfabStore();
        playerData.DownloadInAppPurchases();
        CheckPlayerDeck();
    }

    /// <summary>
    /// With no deck, a default one is created; on success it is uploaded, then the current deck is
    /// updated and a season created. MoveToNextScene runs right after creation, whether or not it
    /// succeeded, without waiting for that chain. With a deck, invalid army cards are removed and
    /// empty slots refilled, unless its hero is missing.
    /// </summary>
    void CheckPlayerDeck()
    {
        SetProgress(LoginState.waitingPlugins);

        CustomDebug.Log("Check Player Deck");
        
        playerData.SetupChatGlobalManager();

        if (playerData.currentPlayerDeck == null)
        {
            CustomDebug.Log("Creating default deck");
            playerData.CreateDefaultDeck((bool success, PlayFabError error) =>
                {
                    if (this == null)
                        return;
                    CustomDebug.Log("CreateDefaultDeck success " + success);
                    if (success)
                    {
                        playerData.UploadUnsyncedDeck(playerData.currentPlayerDeck,
                            (bool result, PlayFabError uploadError) =>
                            {
                                // These callbacks may run after MoveToNextScene below has been
                                // called, so they check playerData rather than this.
                                if (playerData == null)
                                    return;
                                playerData.UpdateCurrentDeck(() =>
                                    {
                                        if (playerData == null)
                                            return;
                                        playerData.CreatePlayerSeason();
                                    });
                            });
                    }
                    MoveToNextScene();
                });
        }
        else
        {
            // A deck without a hero is left untouched, and the scene still moves on.
            if (playerData.currentPlayerDeck.deckHero == null)
            {
                CustomDebug.LogWarning("Missing deck warlord. Assume it's in pending remote bundles and do nothing");
            }
            else
            {
                playerData.currentPlayerDeck.RemoveNoValidArmyCards();
                if (playerData.currentPlayerDeck.EmptySlotsCount() > 0)
                {
                    CustomDebug.LogWarning("Deck isn't full. Adding any spare cards in collection");
                    playerData.RefillDeck();
                }
            }
            MoveToNextScene();
        }
    }

    #region Input

    /// <summary>
    /// Reacts only while ShowFullTip's tip is shown; for the two version failures a click opens
    /// playerData.storeUrl, and for any other failure it does nothing.
    /// </summary>
    public void OnClick()
    {
        if (!waitingForUserInput)
            return;

        switch (loginFailure)
        {
            case LoginFailure.UpdateAvailable:
            case LoginFailure.NewerAccountVersion:
                Application.OpenURL(playerData.storeUrl);
                break;
            case LoginFailure.Offline:
            default:
                break;
        }
    }

    #endregion

    #region Scene

    /// <summary>
    /// Reached on success and on both version failures. The three blocking failures show a
    /// full-screen tip and stay on this scene; Offline and Default go on to ChangeScene. The two
    /// warnings above only log.
    /// </summary>
    void MoveToNextScene()
    {
        CustomDebug.Log("LoginManager MoveToNextScene");
        SetProgress(LoginState.finished);
        if (blockingOverlay != null)
            blockingOverlay.StopSpinning();

        if (!playerData.IsLoggedIn)
            CustomDebug.LogWarning("No local data and offline. Should start tutorial from scratch");
        if (!playerData.inAppPurchase.billingSupportEnable)
            CustomDebug.LogWarning("MoveToNextScene result: !playerData.InAppPurchase.billingSupportEnable");

        if (loginFailure == LoginFailure.UpdateAvailable)
        {
            CustomDebug.LogWarning("MoveToNextScene result: UpdateAvailable");
            ShowFullTip(LocalizationManager.GetTranslation("MainMenu/General/UpdateAvailable"));
            return;
        }
        if (loginFailure == LoginFailure.NewerAccountVersion)
        {
            CustomDebug.LogWarning("MoveToNextScene result: newVersionAvailable");
            ShowFullTip(LocalizationManager.GetTranslation("MainMenu/General/NewerAccountVersion"));
            return;
        }
        if (loginFailure == LoginFailure.DuplicateConnection)
        {
            CustomDebug.LogWarning("MoveToNextScene result: Connection duplicated");
            ShowFullTip(LocalizationManager.GetTranslation("CustomErrors/DuplicateConnection"));
            return;
        }

        ChangeScene();
    }

    /// <summary>
    /// Only records the failure; it changes the outcome only if called before MoveToNextScene reads
    /// loginFailure.
    /// </summary>
    public void DuplicateConnection()
    {
        loginFailure = LoginFailure.DuplicateConnection;
    }

    void ShowFullTip(string tipText)
    {
        fullTipText.text = tipText;
        fullTipText.gameObject.SetActive(true);
        waitingForUserInput = true;
    }

    /// <summary>
    /// GameMenu loads when the percentage text's fade completes, so the shade, the audio fade and
    /// the text fade all use shade.defaultTimeToSwitch.
    /// </summary>
    void ChangeScene()
    {
        if (this == null)
        {
            CustomDebug.LogError("Trying to ChangeScene after leaving login scene");
            return;
        }
        CustomDebug.Log("ChangeScene");
        shade.SwitchBlackAnim();
        if (fadingAudio != null)
            fadingAudio.FadeOut(shade.defaultTimeToSwitch);
        progressText.DOFade(0, shade.defaultTimeToSwitch).OnComplete(LoadGameMenuScene);
    }

    void LoadGameMenuScene()
    {
        SceneManager.LoadScene("GameMenu");
    }

    #endregion

    #region Localization

    /// <summary>
    /// Hides the debug texts, stops the screen from sleeping, and shows only the localized loading
    /// message; the tip and percentage stay hidden until ShowFullTip and SetProgress.
    /// </summary>
    void SetupScene()
    {
        buildNumberText.gameObject.SetActive(false);
        fpsText.gameObject.SetActive(false);
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        messageText.gameObject.SetActive(false);
        fullTipText.gameObject.SetActive(false);
        progressText.gameObject.SetActive(false);
        messageText.text = LocalizationManager.GetTranslation("MenuLogin/Intro/Loading");
        messageText.gameObject.SetActive(true);
    }

    #endregion

    #region audio

    /// <summary>
    /// Both the one-shot intro sound and the fading audio start if either sound effects or music is
    /// on; a missing sound asset skips only the one-shot.
    /// </summary>
    void PlayIntroSound()
    {
        if (audioSource != null)
        {
            if (GameStaticData.soundFxOn || GameStaticData.musicOn)
            {
                SoundAsset sound = GameStaticData.GetStaticSound(ButtonSounds.intro);
                if (sound != null)
                    audioSource.PlayOneShot(sound.clip, sound.volume);
            }
        }
        if (fadingAudio != null)
        {
            if (GameStaticData.soundFxOn || GameStaticData.musicOn)
                fadingAudio.Play();
        }
    }

    #endregion
}
