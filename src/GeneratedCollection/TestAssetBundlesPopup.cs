/*
 * Debug popup that lists the downloaded asset bundles in a dropdown and lets one be removed from
 * Unity's cache. Setup must run first, because it stores the menu manager that every later call
 * uses to reach player data. options and optionsObjs are parallel lists that share indices with
 * the dropdown entries.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TestAssetBundlesPopup : PopupMenu {
	#region members

	public Dropdown dropdown;

	private GameMenuManager gameMenuManager;

	List<string> options = new List<string>();
	List<AssetBundlesDownloadData> optionsObjs = new List<AssetBundlesDownloadData>();

	#endregion

	#region properties

	private PlayerDataManager playerData => gameMenuManager.playerData;

	#endregion

	#region methods

	public void Setup(GameMenuManager gameMenuManager) {
		this.gameMenuManager = gameMenuManager;
		
		// List all downloaded asset bundles
		for (int i = 0; i < playerData.bundlesManager.assetBundleCollection.Count; i++) {
			if (playerData.bundlesManager.assetBundleCollection[i].downloaded) {
				var bundle = playerData.bundlesManager.assetBundleCollection[i];
				string processed = bundle.processed ? " processed" : string.Empty;
				// A label reads as the bundle id, then " v." and the version, with " processed"
				// appended when that flag is set.
				options.Add(bundle.bundleData.bundleId + " v." + bundle.bundleData.bundleVersion + processed);
				optionsObjs.Add(bundle);
			}
		}

		dropdown.AddOptions(options);
	}


	public void Close() {
		gameMenuManager.CloseTestAssetBundlesPopup();
	}


	public void RemoveAssetBundle() {
		// Returns when the selected index has no matching bundle, such as when the list is empty.
		if(optionsObjs == null || optionsObjs.Count <= dropdown.value) {
			return;
		}

		var removableBundle = optionsObjs[dropdown.value];
		// The cache name is the bundle id followed directly by the version, with no separator.
		Caching.ClearAllCachedVersions(removableBundle.bundleData.bundleId + removableBundle.bundleData.bundleVersion);
		for(int i = 0; i < playerData.bundlesManager.assetBundleCollection.Count; i++) {
			var bundle = playerData.bundlesManager.assetBundleCollection[i];
			// Matches by bundleData reference, and resets every collection entry that shares it to
			// not downloaded and not processed.
			if(bundle.bundleData == removableBundle.bundleData) {
				bundle.processed = false;
				bundle.downloaded = false;
			}
		}

		// Both lists drop the same index, and the dropdown is rebuilt, so the labels and bundles
		// stay aligned.
		optionsObjs.RemoveAt(dropdown.value);
		options.RemoveAt(dropdown.value);
		
		dropdown.ClearOptions();
		dropdown.AddOptions(options);
	}


	#endregion
}
