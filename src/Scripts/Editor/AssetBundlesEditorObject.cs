/*
 * Editor-side asset that keeps a version number and a list of bundles, each flagged for upload,
 * separately for Android and iOS.
 */
using System.Collections.Generic;
using UnityEngine;

using UnityEditor;

public class AssetBundlesEditorObject : ScriptableObject
{
	public int VersionAndroid = 0;
	public int VersionIOS = 0;

	public List<AssetBundleDataToUpload> bundlesToUploadAndroid;
	public List<AssetBundleDataToUpload> bundlesToUploadIOS;
}

[System.Serializable]
public class AssetBundleDataToUpload
{
	public bool needToUpload;
	public AssetBundleData bundleData = new AssetBundleData();
}
