/*
 * Keeps a list of remote asset bundles in step with a versioned bundle list, loads or downloads
 * them through Unity's cache and PlayFab content URLs, and merges the cards, heroes, cosmetics and
 * event decks they hold into the player's collections. Setup loads the two built-in bundles and
 * the bundle list saved on disk, applies a newer list from the player data, and then either starts
 * a download chain or goes straight to processing. Download and load steps chain through
 * callbacks: each finished bundle re-enters a scanning method that picks the next one. Per-bundle
 * flags, the assetBundleLinks table and two version counters carry state between the steps, and
 * the list is written back to disk once no mandatory bundle is pending.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using System.Linq;
using System;
using System.IO;
using UnityEngine.Networking;
using SimpleDiskUtils;

/// <summary>
/// Describes one remote bundle as listed in the bundle data and as stored in the local save file;
/// bundleSize is compared with free disk space before a download.
/// </summary>
[Serializable]
public class AssetBundleData
{
    public int bundleVersion;
    public string bundleId;
    public long bundleSize;
    public bool mandatoryBundle;
    /// <summary>
    /// Builds the cache version by repeating bundleVersion in all four parts, so version 7 gives
    /// Hash128(7,7,7,7); raising bundleVersion changes the hash, and Unity's cache then treats the
    /// bundle as a different version.
    /// </summary>
    public Hash128 hashedVersion
    {
        get
        {
            uint version = (uint)bundleVersion;
            return new Hash128(version, version, version, version);
        }
    }
}
/// <summary>
/// Per-bundle state kept across runs: downloaded is saved to disk, processed and processing are
/// reset on load, and assetUrl holds the last content URL fetched from PlayFab, which lets a
/// downloaded bundle be loaded again from cache.
/// </summary>
[Serializable]
public class AssetBundlesDownloadData
{
    public AssetBundleData bundleData;
    public bool downloaded;
    /// <summary>
    /// Set once the bundle's assets have been merged into the player collections.
    /// </summary>
    public bool processed;
    /// <summary>
    /// Set while a chain step works on this bundle so the scan loops skip it;
    /// ProcessDownloadedAssetBundles clears it again.
    /// </summary>
    public bool processing;
    public string assetUrl;
}
[Serializable]
public class AssetBundleDataPlayfab
{
    public List<AssetBundleData> bundlesList;
    public int Version;
}
/// <summary>
/// Holds one bundle list per platform.
/// </summary>
[Serializable]
public class AssetBundleDataPlayfabAll
{
    public AssetBundleDataPlayfab AndroidBundles;
    public AssetBundleDataPlayfab IOSBundles;
}
/// <summary>
/// Shape of the JSON saved in DownloadedBundlesData.dat; Version is the bundle list version that
/// was fully processed.
/// </summary>
[Serializable]
public class AssetBundleDataLocalData
{
    public List<AssetBundlesDownloadData> bundlesList;
    public int Version;
}

public class AssetBundleManager: MonoBehaviour
{
    public enum DownloadInfo
    {
        None,
        DownloadError,
        NotEnoughFreeSpace,
        ProgressUpdate,
        Complete
    }

    public List<AssetBundlesDownloadData> assetBundleCollection;
    /// <summary>
    /// Loaded bundles by key: "localbundle" and "uibundle" for the built-in ones, and paths such as
    /// "Android/cards3" from GetAssetBundlePath for downloaded ones. A key may map to null, which
    /// DownloadBundle treats as not loaded.
    /// </summary>
    public Dictionary<string, AssetBundle> assetBundleLinks = new Dictionary<string, AssetBundle>();
    /// <summary>
    /// Version of the bundle list whose mandatory bundles have all been processed and saved.
    /// </summary>
    public int currentProcessedVersion;
    /// <summary>
    /// Version of the list most recently applied by UpdateBundleCollectionData; it becomes
    /// currentProcessedVersion only in ProcessDownloadedAssetBundles, once no mandatory bundle is
    /// pending.
    /// </summary>
    private int lastBundlesVersionToSet;
    private PlayerDataManager playerData;
    private Action<DownloadInfo, float> downloadCallback;
    private Action initCallback;
    /// <summary>
    /// Share of the overall progress bar given to each bundle still to download, e.g. 0.25 with
    /// four pending.
    /// </summary>
    private float progressRate;
    /// <summary>
    /// Progress value reached when the current download ends; moved on by progressRate after each
    /// newly downloaded bundle.
    /// </summary>
    private float currentProgressTarget;
    /// <summary>
    /// Makes StartDownloadingAssetBundles ignore a second call while a chain runs; cleared when the
    /// chain finishes or when a download fails with a UI callback set.
    /// </summary>
    public bool isDownloading;
    /// <summary>
    /// Set when downloads finish in early campaign mode, so processing waits for a later
    /// ProcessAndInit call; StartDownloadingAssetBundles does nothing while it is set.
    /// </summary>
    public bool needsProcessing;
    public delegate void LoadAssetBundleCallback(bool isSuccess, DownloadInfo downloadInfo);
    public enum DownloadType
    {
        None,
        Mandatory,
        NotMandatory
    }

    /// <summary>
    /// Must run before the other members, since it loads the saved list every scan works on. The
    /// downloadCallback parameter is only passed on to StartDownloadingAssetBundles, not stored
    /// here; initCallback runs once, after the first processing pass.
    /// </summary>
    public void Setup(PlayerDataManager manager, Action<DownloadInfo, float> downloadCallback, Action callback) {
        playerData = manager;
        initCallback = callback;

        LoadLocalAssetBundle();
        LoadLocalUIAssetBundle();
        LoadDownloadedAssetBundles();

        // A list newer than the saved processed version is merged now, but its version is held
        // back until processing succeeds.
        if (playerData.assetBundles.Version > GetCurrentBundlesVersion()) {
            UpdateBundleCollectionData(playerData.assetBundles);
        }

        // Outside early campaign mode, pending mandatory bundles are downloaded first; otherwise
        // bundles already downloaded are loaded from cache and processed. With pending mandatory
        // bundles and no downloadCallback, nothing starts here and initCallback waits for a later
        // call.
        if (!playerData.ShowEarlyCampaignMode() && CheckIfThereAreMandatoryPendingAssets())
        {
            if (downloadCallback != null) {
                StartDownloadingAssetBundles(downloadCallback);
            }
        }
        else {
            SetDownloadedAssetBundles(DownloadInfo.None);
        }
    }

    /// <summary>
    /// Registers the built-in bundle under "localbundle". A bundle of that name already loaded in
    /// memory is reused instead of loading the file from streaming assets again.
    /// </summary>
    private void LoadLocalAssetBundle() {
        //Try load existing one from resources
        AssetBundle localAssets = CheckAssetLoadedInResources("localbundle");
        if (localAssets != null) {
            if (!assetBundleLinks.ContainsKey("localbundle")) {
                assetBundleLinks.Add("localbundle", localAssets);
            }
            return;
        }
        else {
            //Bundle not in resources so it's not needed
            if (assetBundleLinks.ContainsKey("localbundle")) {
                assetBundleLinks.Remove("localbundle");
            }
        }
        //Load from vanilla bundle at first run
        string localBundleName = System.IO.Path.Combine(Application.streamingAssetsPath, "localbundle");
        AssetBundle aBundle = AssetBundle.LoadFromFile(localBundleName);
        // Stores the result even when LoadFromFile returned null, so the key can map to null.
        if (!assetBundleLinks.ContainsKey("localbundle"))
        {
            assetBundleLinks.Add("localbundle", aBundle);
        }
    }

    /// <summary>
    /// Same steps as LoadLocalAssetBundle for the UI bundle: the loaded object is matched by its
    /// file name "uibundle.hd" but linked under the key "uibundle".
    /// </summary>
    private void LoadLocalUIAssetBundle() {
        AssetBundle localAssets = CheckAssetLoadedInResources("uibundle.hd");
        if (localAssets != null) {
            if (!assetBundleLinks.ContainsKey("uibundle")) {
                assetBundleLinks.Add("uibundle", localAssets);
            }
            return;
        }
        else {
            if (assetBundleLinks.ContainsKey("uibundle")) {
                assetBundleLinks.Remove("uibundle");
            }
        }

        string localBundleName = System.IO.Path.Combine(Application.streamingAssetsPath, "uibundle.hd");
        AssetBundle aBundle = AssetBundle.LoadFromFile(localBundleName);
        if (!assetBundleLinks.ContainsKey("uibundle"))
        {
            assetBundleLinks.Add("uibundle", aBundle);
        }
    }

    /// <summary>
    /// Returns null and logs an error for an unknown name; a known key can still return null if its
    /// load failed.
    /// </summary>
    public AssetBundle GetLoadedBundle(string bundleName) {
        if (!assetBundleLinks.ContainsKey(bundleName))
        {
            CustomDebug.LogError("Asset bundle not present in bundle links");
            return null;
        }

        return assetBundleLinks[bundleName];
    }

    private AssetBundle CheckAssetLoadedInResources(string bundleName) {
        // Searches every AssetBundle object Unity currently has loaded and returns the first whose
        // name matches exactly, or null.
        AssetBundle[] assets = Resources.FindObjectsOfTypeAll<AssetBundle>();
        for(int i = 0; i < assets.Length; i++) {
            if (assets[i].name == bundleName) {
                return assets[i];
            }
        }
        return null;
    }

    public int GetCurrentBundlesVersion() {
        return currentProcessedVersion;
    }

    /// <summary>
    /// Merges a bundle list into assetBundleCollection by bundleId. Unknown ids are added as not
    /// downloaded. A higher bundleVersion updates version and size and clears downloaded, while a
    /// same or lower version leaves them as they are. mandatoryBundle is set to match the list in
    /// every case.
    /// </summary>
    public void UpdateBundleCollectionData(AssetBundleDataPlayfab bundlesFromPlayfab) {
        CustomDebug.Log($"UpdateBundleCollectionData, LastVersion: {currentProcessedVersion} titleData version: {bundlesFromPlayfab.Version}");
        //Wait to set the last version value until the end
        //Let's see what bundles we already have and compare with playfab ones
        for (int i = 0; i < bundlesFromPlayfab.bundlesList.Count; i++)
        {
            AssetBundlesDownloadData findBundle = assetBundleCollection.Find(delegate (AssetBundlesDownloadData x) { return x.bundleData.bundleId == bundlesFromPlayfab.bundlesList[i].bundleId; });
            if (findBundle == null)
            {
                //New bundle. We don't have that bundle yet. Create a new one with not downloaded and not processed
                assetBundleCollection.Add(CreateNewDownloadedBundle(bundlesFromPlayfab.bundlesList[i]));
            }
            else {
                //We already have a bundle equal to that one. Check if new version aviable
                if (findBundle.bundleData.bundleVersion < bundlesFromPlayfab.bundlesList[i].bundleVersion)
                {
                    // Old cached files are cleared only if the bundle was ever fetched; the cache
                    // name is bundleId plus the old version, e.g. "cards3" before moving to 4.
                    if (!string.IsNullOrEmpty(findBundle.assetUrl)) {
                        Caching.ClearAllCachedVersions(findBundle.bundleData.bundleId + findBundle.bundleData.bundleVersion.ToString());
                    }
                    findBundle.bundleData.bundleVersion = bundlesFromPlayfab.bundlesList[i].bundleVersion;
                    findBundle.bundleData.bundleSize = bundlesFromPlayfab.bundlesList[i].bundleSize;
                    //New version. mark as not downloaded
                    findBundle.downloaded = false;
                }
                //Check if mandatory hasn't changed
                if (findBundle.bundleData.mandatoryBundle != bundlesFromPlayfab.bundlesList[i].mandatoryBundle) {
                    findBundle.bundleData.mandatoryBundle = bundlesFromPlayfab.bundlesList[i].mandatoryBundle;
                }
            }
        }
        // Check if we have any bundle that is not in the playfab titledata so we should remove
        for (int i = assetBundleCollection.Count - 1; i >= 0; i--)
        {
            AssetBundleData findBundle = bundlesFromPlayfab.bundlesList.Find(delegate (AssetBundleData x) { return x.bundleId == assetBundleCollection[i].bundleData.bundleId; });
            if (findBundle == null) {
                if (!string.IsNullOrEmpty(assetBundleCollection[i].assetUrl)) {
                    Caching.ClearAllCachedVersions(assetBundleCollection[i].bundleData.bundleId + assetBundleCollection[i].bundleData.bundleVersion.ToString());
                }
                assetBundleCollection.RemoveAt(i);
            }
        }

        lastBundlesVersionToSet = bundlesFromPlayfab.Version;
    }

    /// <summary>
    /// Loads one mandatory bundle per call that is downloaded but not yet processed, and passes
    /// itself as the callback so each finished load resumes the scan. DownloadBundle marks the
    /// bundle as processing, so the next scan moves past it. When none is left, everything is
    /// processed and initCallback runs.
    /// </summary>
    public void SetDownloadedAssetBundles(DownloadInfo downloadInfo) {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so a
        // callback arriving after destruction stops here.
        if (this == null) {
            return;
        }
        for (int i = 0; i < assetBundleCollection.Count; i++) {
            //If we are here and isn't downloaded, than that asset is not mandatory or not in early campaign so skip
            if (assetBundleCollection[i].downloaded && !assetBundleCollection[i].processed && !assetBundleCollection[i].processing)
            {
                if(assetBundleCollection[i].bundleData.mandatoryBundle)
                {
                    DownloadBundle(assetBundleCollection[i], i, SetDownloadedAssetBundles);
                    return;
                }
            }
        }
        ProcessAndInit();
    }

    private AssetBundlesDownloadData CreateNewDownloadedBundle(AssetBundleData assetBundleData) {
        AssetBundlesDownloadData nAssetdata = new AssetBundlesDownloadData();
        nAssetdata.bundleData = assetBundleData;
        nAssetdata.downloaded = false;
        nAssetdata.processed = false;
        nAssetdata.processing = false;
        return nAssetdata;
    }

    /// <summary>
    /// Overwrites the save file with the whole live collection as JSON, flags and assetUrl
    /// included; processed and processing are reset again when it is read back.
    /// </summary>
    public void SaveAssetBundlesList(int version) {
        //Save bundles data in a local file
        using (FileStream fs = File.Open(Application.persistentDataPath + "/" + "DownloadedBundlesData.dat", FileMode.Create))
        using (StreamWriter writer = new StreamWriter(fs))
        {
            AssetBundleDataLocalData data = new AssetBundleDataLocalData();
            data.Version = version;
            CustomDebug.Log("Save asset version " + version);
            data.bundlesList = assetBundleCollection;
            writer.Write(JsonUtility.ToJson(data));
        }
    }

    /// <summary>
    /// Without a readable save file the collection starts empty and both versions keep their
    /// current values, so Setup applies any list with a higher version.
    /// </summary>
    private void LoadDownloadedAssetBundles() {
        AssetBundleDataLocalData data = ReadDataFromFile();
        if (data != null && data.bundlesList != null)
        {
            assetBundleCollection = data.bundlesList;
            currentProcessedVersion = data.Version;
            lastBundlesVersionToSet = data.Version;
            //All of them are not processed...
            for (int i = 0; i < assetBundleCollection.Count; i++)
            {
                // Clearing processing as well matters, because the scan loops skip any entry still
                // marked processing.
                assetBundleCollection[i].processed = false;
                assetBundleCollection[i].processing = false;
            }
        }
        else
        {
            CustomDebug.Log("Can't load player data. Loading default data");
            assetBundleCollection = new List<AssetBundlesDownloadData>();
        }
    }

    /// <summary>
    /// Returns null when the file is missing or when opening or parsing it throws; in the throwing
    /// case the file is deleted so the next start begins from an empty list.
    /// </summary>
    private AssetBundleDataLocalData ReadDataFromFile()
    {
        AssetBundleDataLocalData data = null;
        string FilePath = Application.persistentDataPath + "/" + "DownloadedBundlesData.dat";
        FileStream file = null;
        if (File.Exists(FilePath))
        {
            try
            {
                file = File.Open(FilePath, FileMode.Open);
                StreamReader reader = new StreamReader(file);
                data = JsonUtility.FromJson<AssetBundleDataLocalData>(reader.ReadToEnd());
                file.Close();
                CustomDebug.Log("Finished reading saved asset bundles data in local memory");
            }
            catch
            {
                CustomDebug.LogError("$$ Corrupted asset bundles data file. Deleting it");
                if (file != null)
                {
                    file.Close();
                }
                File.Delete(FilePath);
                return null;
            }
        }
        else
        {
            CustomDebug.Log("Can't find file with saved asset bundles data in local memory");
            return null;
        }

        return data;
    }

    /// <summary>
    /// Starts the download chain and sets up progress. Each bundle not yet downloaded, mandatory or
    /// not, gets an equal share, e.g. four pending give progressRate 0.25 and a first target of
    /// 0.25.
    /// </summary>
    public void StartDownloadingAssetBundles(Action<DownloadInfo, float> callback) {
        if (isDownloading || needsProcessing) {
            return;
        }
        isDownloading = true;
        downloadCallback = callback;
        float downloadCounter = 0;
        for (int i = 0; i < assetBundleCollection.Count; i++) {
            if (!assetBundleCollection[i].downloaded) {
                downloadCounter++;
            }
        }
        progressRate = 1.0f / downloadCounter;
        currentProgressTarget = progressRate;
        CustomDebug.Log("Progress rate: " + progressRate);
        downloadCallback.Invoke(DownloadInfo.ProgressUpdate, 0);

        DownloadPendingAssetBundles(DownloadInfo.None);
    }

    /// <summary>
    /// Each call starts at most one step and returns, and that step's completion calls this method
    /// again. The first entry in list order is taken if it is a downloaded but unprocessed
    /// mandatory bundle, to load from cache, or any bundle not yet downloaded, to fetch.
    /// Non-mandatory bundles are therefore downloaded too, though only mandatory ones are
    /// processed.
    /// </summary>
    private void DownloadPendingAssetBundles(DownloadInfo downloadInfo) {
        for (int i = 0; i < assetBundleCollection.Count; i++) {
            if (assetBundleCollection[i].downloaded && !assetBundleCollection[i].processed && !assetBundleCollection[i].processing)
            {
                if (assetBundleCollection[i].bundleData.mandatoryBundle)
                {
                    DownloadBundle(assetBundleCollection[i], i, DownloadPendingAssetBundles);
                    return;
                }
            }
            else if (!assetBundleCollection[i].downloaded)
            {//We need to download this one
                string urlPath = GetAssetBundlePath(assetBundleCollection[i].bundleData);
                // A stale link under this path is dropped so DownloadBundle does not take the
                // bundle as already loaded.
                if (assetBundleLinks.ContainsKey(urlPath))
                {
                    assetBundleLinks.Remove(urlPath);
                }
                DownloadBundle(assetBundleCollection[i], i, DownloadPendingAssetBundles);
                return;
            }
        }
        // All steps are done; in early campaign mode processing is deferred through
        // needsProcessing.
        isDownloading = false;

        if (playerData.ShowEarlyCampaignMode())
        {
            needsProcessing = true;
            return;
        }

        ProcessAndInit();
    }

    /// <summary>
    /// Clears the deferral flag, merges all downloaded mandatory bundles, and runs initCallback at
    /// most once, since it is cleared after the call.
    /// </summary>
    public void ProcessAndInit() {
        needsProcessing = false;
        ProcessDownloadedAssetBundles();
        if (initCallback != null) {
            initCallback.Invoke();
            initCallback = null;
        }
    }

    /// <summary>
    /// Every entry has processing reset to false here, including skipped ones. The version is saved
    /// only when no mandatory bundle is still missing and the version changed, so after a partial
    /// download the old version stays on disk and Setup merges the list again on the next start.
    /// </summary>
    private void ProcessDownloadedAssetBundles() {
        for (int i = 0; i < assetBundleCollection.Count; i++) {
            assetBundleCollection[i].processing = true;
            if (assetBundleCollection[i].bundleData.mandatoryBundle && assetBundleCollection[i].downloaded && !assetBundleCollection[i].processed) {
                // SetBundleData needs the bundle linked under its path, which the download chain
                // does before this runs; the Dictionary indexer throws if the path is missing.
                SetBundleData(assetBundleCollection[i].bundleData);
                assetBundleCollection[i].processed = true;
            }
            assetBundleCollection[i].processing = false;
        }
        //Update card collection
        playerData.UpdateCardCollection();
        //Save current version downloaded
        if (!CheckIfThereAreMandatoryPendingAssets() && currentProcessedVersion != lastBundlesVersionToSet) {
            currentProcessedVersion = lastBundlesVersionToSet;
            SaveAssetBundlesList(currentProcessedVersion);
        }
    }

    /// <summary>
    /// Gets the bundle into assetBundleLinks by the cheapest route, then calls processCallback.
    /// Routes in order: an existing non-null link, a bundle already loaded in memory with a known
    /// URL, the Unity cache through the stored URL, and a fresh PlayFab URL. The entry is marked
    /// processing first so the calling scan does not pick it again.
    /// </summary>
    private void DownloadBundle(AssetBundlesDownloadData bundleDownloadData, int index, Action<DownloadInfo> processCallback) {
        string urlPath = GetAssetBundlePath(bundleDownloadData.bundleData);

        CustomDebug.Log("Start downloading asset bundle: " + bundleDownloadData.bundleData.bundleId + " from: " + urlPath + " with version: " + bundleDownloadData.bundleData.bundleVersion);

        assetBundleCollection[index].processing = true;

        if (IsAssetBundleCorrectlyLoadedAndSet(urlPath)) {
            processCallback.Invoke(DownloadInfo.None);
            return;
        }

        // A null link left by a failed load is removed, so the later Add calls in this method do
        // not find the key already taken.
        if (IsAssetBundleAlreadyLoadedAndSet(urlPath) && !IsAssetBundleCorrectlyLoadedAndSet(urlPath)) {
            assetBundleLinks.Remove(urlPath);
            CustomDebug.LogWarning("assetBundleLinks contains " + urlPath + " ...removed");
        }

        // A stored URL counts only when the bundle was downloaded, since only then is the cache
        // expected to hold it under that URL and version hash.
        bool hasCachedURL = bundleDownloadData.downloaded && !String.IsNullOrEmpty(bundleDownloadData.assetUrl);

        AssetBundle localBundle = CheckAssetLoadedInResources(bundleDownloadData.bundleData.bundleId);
        // A loaded bundle with the same name but no usable URL is unloaded, keeping objects
        // already taken from it, so the download can load a new copy.
        if (localBundle != null && !hasCachedURL){
            CustomDebug.LogWarning("Bundle resource already loaded " + urlPath);
            localBundle.Unload(false);
        }
        if (localBundle != null && hasCachedURL) {
            assetBundleLinks.Add(urlPath, localBundle);
            processCallback.Invoke(DownloadInfo.None);
            return;
        }

        if (hasCachedURL)
        {
            // A failed cache load falls back to a fresh PlayFab download instead of reporting an
            // error.
            StartCoroutine(LoadAssetBundle(true, bundleDownloadData.assetUrl, urlPath, bundleDownloadData.bundleData, delegate (bool success, DownloadInfo info) {
                if (this == null) {
                    return;
                }
                if (success)
                {
                    LoadBundleResult(success, info, bundleDownloadData, index, urlPath, processCallback);
                }
                else {
                    DownloadBundleFromPlayfab(urlPath, bundleDownloadData, index, processCallback);
                }
            }));
        }
        else {
            DownloadBundleFromPlayfab(urlPath, bundleDownloadData, index, processCallback);
        }
    }

    /// <summary>
    /// Checks free space against bundleSize, asks PlayFab for a CDN URL for the path key, stores it
    /// in assetUrl for later cache loads, and starts the load. A PlayFab error goes straight to
    /// processCallback as DownloadError without touching the UI callback.
    /// </summary>
    private void DownloadBundleFromPlayfab(string urlPath, AssetBundlesDownloadData bundleDownloadData, int index, Action<DownloadInfo> processCallback) {
        if (!IsThereSpaceAvailable(bundleDownloadData.bundleData.bundleSize))
        {
            CustomDebug.LogWarning("No free space " + urlPath + " " + bundleDownloadData.bundleData.bundleSize);
            processCallback.Invoke(DownloadInfo.NotEnoughFreeSpace);
            return;
        }
        PlayFabClientAPI.GetContentDownloadUrl(new GetContentDownloadUrlRequest { Key = urlPath, ThruCDN = true }, result =>
        {
            // The URL will expire is less than an hour.  On expiration, an API call must be made to refresh this value.
            bundleDownloadData.assetUrl = result.URL;
            StartCoroutine(LoadAssetBundle(false, result.URL, urlPath, bundleDownloadData.bundleData, delegate (bool success, DownloadInfo info) {
                if (this == null) {
                    return;
                }
                LoadBundleResult(success, info, bundleDownloadData, index, urlPath, processCallback);
            }));

        }, error => {
            processCallback.Invoke(DownloadInfo.DownloadError);
        });
    }

    /// <summary>
    /// Progress is reported and moved on only the first time a bundle succeeds, so loading an
    /// already downloaded bundle from cache leaves the bar alone. With four pending, the first
    /// success reports 0.25 and moves the target to 0.5.
    /// </summary>
    private void LoadBundleResult(bool success, DownloadInfo info, AssetBundlesDownloadData bundleDownloadData, int index, string urlPath, Action<DownloadInfo> processCallback) {

        CustomDebug.Log("Downloaded " + bundleDownloadData.bundleData.bundleId + " with result " + success);
        if (success) {
            CustomDebug.Log("Progress end: " + currentProgressTarget);
            if (!assetBundleCollection[index].downloaded)
            {//Check if we already did this action because of resume
                if (downloadCallback != null)
                {
                    downloadCallback.Invoke(DownloadInfo.ProgressUpdate, currentProgressTarget);
                }
                currentProgressTarget += progressRate;
            }

            assetBundleCollection[index].downloaded = true;
            processCallback.Invoke(DownloadInfo.None);
        }
        else {
            CustomDebug.LogError("Failed to load bundle " + bundleDownloadData.bundleData.bundleId);
            //Force redownload next time
            bundleDownloadData.downloaded = false;
            // With a UI callback the chain stops here: isDownloading is cleared so
            // StartDownloadingAssetBundles can run again, and processCallback is not called.
            // Without one, processCallback gets DownloadError and the scan continues past this
            // bundle, which stays marked processing.
            if (downloadCallback != null)
            {
                isDownloading = false;
                downloadCallback.Invoke(info, 0);
            }
            else {
                processCallback.Invoke(DownloadInfo.DownloadError);
            }
        }
    }

    /// <summary>
    /// Builds the PlayFab content key that also serves as the link key, e.g. bundleId "cards" with
    /// version 3 gives "Android/cards3"; the prefix is always "Android/".
    /// </summary>
    private string GetAssetBundlePath(AssetBundleData bundleLoadData) {
        string assetPath;
        assetPath = "Android/";

        return assetPath + bundleLoadData.bundleId + bundleLoadData.bundleVersion.ToString();
    }

    /// <summary>
    /// Merges the bundle's assets into the player's collections by testing each asset name for
    /// "cardlist", "herolist", "cosmetics" and "eventdecks" in that order, so a name containing
    /// more than one is handled by the first match. An item whose uniqueId or deckId already exists
    /// replaces the old entry; otherwise it is appended.
    /// </summary>
    private void SetBundleData(AssetBundleData bundleData) {
        string urlPath = GetAssetBundlePath(bundleData);
        AssetBundle bundle = assetBundleLinks[urlPath];
        string[] bundleAssetNames = bundle.GetAllAssetNames();
         for (int i = 0; i < bundleAssetNames.Length; i++) {
            if (bundleAssetNames[i].Contains("cardlist"))
            {
                RawCardScript card = bundle.LoadAsset<RawCardScript>(bundleAssetNames[i]);
                if (card == null)
                {
                    CustomDebug.LogWarning("Can't find card for asset " + bundleAssetNames[i]);
                    continue;
                }
                int index = playerData.fullCardCollection.FindIndex(delegate (RawCardScript x) { return x.uniqueId == card.uniqueId; });
                if (index < 0)
                {
                    //It's new
                    card.bundleName = urlPath;
                    playerData.fullCardCollection.Add(card);
                }
                else
                {
                    playerData.fullCardCollection[index] = card;
                }
            }
            else if (bundleAssetNames[i].Contains("herolist")) {
                RawCardScript card = bundle.LoadAsset<RawCardScript>(bundleAssetNames[i]);
                if (card == null)
                {
                    CustomDebug.LogWarning("Can't find hero for asset " + bundleAssetNames[i]);
                    continue;
                }
                int index = playerData.fullHeroCollection.FindIndex(delegate (RawCardScript x) { return x.uniqueId == card.uniqueId; });
                if (index < 0)
                {
                    //It's new
                    card.bundleName = urlPath;
                    playerData.fullHeroCollection.Add(card);
                }
                else
                {
                    playerData.fullHeroCollection[index] = card;
                }
            }
            else if (bundleAssetNames[i].Contains("cosmetics"))
            {
                CosmeticItem cosmetic = bundle.LoadAsset<CosmeticItem>(bundleAssetNames[i]);
                if (cosmetic == null)
                {
                    CustomDebug.LogWarning("Can't find cosmetic for asset " + bundleAssetNames[i]);
                    continue;
                }
                int index = playerData.fullCosmeticCollection.FindIndex(delegate (CosmeticItem x) { return x.uniqueId == cosmetic.uniqueId; });
                if (index < 0)
                {
                    //It's new
                    playerData.fullCosmeticCollection.Add(cosmetic);
                }
                else
                {
                    playerData.fullCosmeticCollection[index] = cosmetic;
                }
            }
            else if (bundleAssetNames[i].Contains("eventdecks"))
            {
                PrebuiltDeck deck = bundle.LoadAsset<PrebuiltDeck>(bundleAssetNames[i]);
                if (deck == null)
                {
                    CustomDebug.LogWarning("Can't find deck for asset " + bundleAssetNames[i]);
                    continue;
                }
                // The null check lets the list hold null entries without throwing during the
                // search.
                int index = playerData.fullEventAvailableDecks.FindIndex(delegate (PrebuiltDeck x) { return x != null && x.deckId == deck.deckId; });
                if (index < 0)
                {
                    //It's new
                    playerData.fullEventAvailableDecks.Add(deck);
                }
                else
                {
                    playerData.fullEventAvailableDecks[index] = deck;
                }
            }
        }
    }

    private bool IsAssetBundleAlreadyLoadedAndSet(string shortURL) {
        return assetBundleLinks.ContainsKey(shortURL);
    }

    /// <summary>
    /// True only for a key mapped to a non-null bundle; a key mapped to null counts as loaded but
    /// not correctly.
    /// </summary>
    private bool IsAssetBundleCorrectlyLoadedAndSet(string shortURL) {
        return IsAssetBundleAlreadyLoadedAndSet(shortURL) && assetBundleLinks[shortURL] != null;
    }

    /// <summary>
    /// Waits for the cache, then fetches through UnityWebRequestAssetBundle with the version hash,
    /// so a matching cached copy is used instead of a new download. On success the bundle is linked
    /// under shortURL before callback runs.
    /// </summary>
    public IEnumerator LoadAssetBundle(bool isCached, string assetBundleURL, string shortURL, AssetBundleData bundleData, LoadAssetBundleCallback callback)
    {
        while (!Caching.ready)
            yield return null;

        UnityWebRequest www = UnityWebRequestAssetBundle.GetAssetBundle(assetBundleURL, bundleData.hashedVersion, 0);
        var request = www.SendWebRequest();
        //Download progress update
        while (!request.isDone)
        {
            //Only update progress when downloading
            if (downloadCallback != null && !isCached)
            {
                // Maps this request's progress into the bundle's share, e.g. target 0.5 and rate
                // 0.25 at 40% gives 0.5 - 0.25 + 0.1 = 0.35. Cached loads report nothing.
                float progress = currentProgressTarget - progressRate + request.progress * progressRate;
                downloadCallback.Invoke(DownloadInfo.ProgressUpdate, progress);
            }
            yield return null;
        }

        // Network errors are reported here; a load that yields no bundle is reported as
        // DownloadError below.
        if (www.isNetworkError)
        {
            CustomDebug.Log(www.error);
            callback(false, DownloadInfo.DownloadError);
        }
        else
        {
            //There's already a bundle with that URL
            if (assetBundleLinks.ContainsKey(shortURL)) {
                yield break;
            }
            AssetBundle bundle = DownloadHandlerAssetBundle.GetContent(www);
            if (bundle != null)
            {
                assetBundleLinks.Add(shortURL, bundle);
            }
            CustomDebug.Log("Downloaded bundle " + shortURL + " result: " + (bundle != null));
            
            callback(bundle != null, bundle != null ? DownloadInfo.None : DownloadInfo.DownloadError);
        }
    }

    /// <summary>
    /// Scales the free-space reading by 1024 * 1024 before comparing it with spaceRequired, and
    /// equal values count as not enough. If the check throws, space is assumed to be available.
    /// </summary>
    private bool IsThereSpaceAvailable(long spaceRequired) {
        long availableSpace = 0;
        try
        {
            availableSpace = (long)DiskUtils.CheckAvailableSpace(true) * (1024 * 1024);
            availableSpace = Math.Abs(availableSpace);
        }
        catch (Exception ex)
        {
            CustomDebug.LogError("Can't check available space. Assume there's enough, why not? " + ex);
            return true;
        }
        CustomDebug.Log("Available space: " + availableSpace);
        return availableSpace > spaceRequired;
    }

    /// <summary>
    /// Returns Mandatory for the first missing mandatory bundle outside early campaign mode. In
    /// early campaign mode a missing mandatory bundle, like any missing non-mandatory one, gives
    /// NotMandatory only when canShowNoMandatory is true and cancelledNoMandatory is false;
    /// otherwise the scan goes on and ends in None. So outside early campaign mode, a missing
    /// non-mandatory bundle listed before a missing mandatory one returns NotMandatory when showing
    /// is allowed.
    /// </summary>
    public DownloadType CheckBundleTypeToDownload(bool isInEarlyCampaign, bool canShowNoMandatory, bool cancelledNoMandatory = false) {
        //Check if there are any pending downloaded assets
        for (int i = 0; i < assetBundleCollection.Count; i++) {
            if (assetBundleCollection[i].bundleData.mandatoryBundle && !assetBundleCollection[i].downloaded) {
                if (!isInEarlyCampaign)
                {
                    return DownloadType.Mandatory;
                }
                else if(canShowNoMandatory && !cancelledNoMandatory)
                {
                    return DownloadType.NotMandatory;
                }
            }
            else if (!assetBundleCollection[i].bundleData.mandatoryBundle && !assetBundleCollection[i].downloaded && canShowNoMandatory && !cancelledNoMandatory)
            {//Means we previously canceled a non mandatory so dont show
                return DownloadType.NotMandatory;
            }
        }
        return DownloadType.None;
    }

    /// <summary>
    /// True if any bundle, mandatory or not, is not downloaded; an empty collection gives false.
    /// </summary>
    public bool CheckIfThereArePendingAssets() {
        //Check if there are any pending downloaded assets
        for (int i = 0; i < assetBundleCollection.Count; i++) {
            if (!assetBundleCollection[i].downloaded) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Drives Setup's choice to start downloading and the check in ProcessDownloadedAssetBundles
    /// that decides whether the new version is saved.
    /// </summary>
    public bool CheckIfThereAreMandatoryPendingAssets() {
        //Check if there are any pending downloaded assets
        for (int i = 0; i < assetBundleCollection.Count; i++)
        {
            if (!assetBundleCollection[i].downloaded && assetBundleCollection[i].bundleData.mandatoryBundle)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True if any listed bundle is unknown or not yet downloaded. Bundles are matched by bundleId
    /// only, so a higher version of a downloaded bundle does not count; an empty list gives false.
    /// </summary>
    public bool CheckIfNewAssetBundles(List<AssetBundleData> bundleList) {
        for (int i = 0; i < bundleList.Count; i++) {
            AssetBundlesDownloadData findBundle = assetBundleCollection.Find(delegate (AssetBundlesDownloadData x) { return x.bundleData.bundleId == bundleList[i].bundleId; });
            if (findBundle == null || !findBundle.downloaded)
            {
                return true;
            }
        }
        return false;
    }
}
