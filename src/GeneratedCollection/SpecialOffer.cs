/*
 * Tracks a timed shop offer described by store custom data. The constructor wraps each configured
 * ItemData in a ShopItemInstance. BeginOffer stamps the UTC start time, Load restores a saved
 * start time and availability, and Update is polled to detect expiry. Repeatable offers become
 * available again once stopped, and they never expire through Update after they are active.
 * SpecialOfferCustomData copies its settings from the store's marketing metadata JSON.
 */
using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

public class SpecialOffer {

	#region members

	public bool active;

	public bool available;

	public List<ShopItemInstance> items = new List<ShopItemInstance>();

	private DateTime startedTime;

	private SpecialOfferCustomData specialOfferData;

	#endregion

	#region constructor

	public SpecialOffer(SpecialOfferCustomData customData) {
		available = true;
		specialOfferData = customData;

		// itemsCollection is not filled by JSON parsing, so it has to be set on the custom data
		// before this constructor runs.
		foreach(ItemData itemData in specialOfferData.itemsCollection) {
			ShopItemInstance newItem = new ShopItemInstance(itemData);
			items.Add(newItem);
		}

		// Make sure daily deals are always active
		if(permanentDeal) {
			active = true;
		}
	}

	#endregion

	#region properties

	public bool oneTimeOffer => specialOfferData.oneTimeOffer;

	/// <summary>
	/// Whole minutes elapsed are truncated. For example, with minutesLeft 60 and a start 75.5
	/// minutes ago, this gives 60 - 75 = -15.
	/// </summary>
	public int minutesLeft => specialOfferData.minutesLeft - (int)(DateTime.UtcNow - startedTime).TotalMinutes;

	public long startTicks => startedTime.Ticks;

	public string id => specialOfferData.id;

	public string storeName => specialOfferData.storeName;

	public bool permanentDeal => specialOfferData.repeatableOffer;

	#endregion

	#region methods

	public void BeginOffer() {
		active = true;
		startedTime = DateTime.UtcNow;
	}


	public void StopOffer() {
		active = false;
		available = specialOfferData.repeatableOffer;
	}


	// Returns true if the offer stopped
	public bool Load(SpecialOfferData data) {
		startedTime = new DateTime(data.startedTicks);
		// A saved offer that was unavailable becomes available again if the offer is repeatable.
		available = data.available || specialOfferData.repeatableOffer;

		// A non-repeatable offer that was still available but has run out of time is reported as
		// stopped.
		if(data.available && !specialOfferData.repeatableOffer && minutesLeft < 0) {
			active = false;
			return true;
		}

		// Otherwise the offer is active only while it is available and has time left.
		active = available && minutesLeft > 0;

		return false;
	}


	// Returns true if the offer stopped
	public bool Update() {
		// Permanent offers always update
		if(permanentDeal && active) {
			// A permanent offer that is already active is never expired here.
			return false;
		}

		// Update the active time
		if(active && available && minutesLeft < 0) {
			// On expiry, only repeatable offers stay available for a later start; true tells the
			// caller that the offer just stopped.
			available = specialOfferData.repeatableOffer;
			active = false;
			return true;
		}

		return false;
	}

	#endregion

}

[Serializable]
public class SpecialOfferCustomData {
	public bool oneTimeOffer;
	public int minutesLeft;
	public string id;
	public bool repeatableOffer;

	/// <summary>
	/// JsonUtility skips this list, so it has to be assigned separately.
	/// </summary>
	[NonSerialized]
	public List<ItemData> itemsCollection;

	// Retrieves the custom data from the store
	public string storeName => id;


	/// <summary>
	/// Parses the store's marketing metadata as JSON and copies the four timing and id fields;
	/// itemsCollection is left as it was.
	/// </summary>
	public void SetCustomData(GetStoreItemsResult dowloadedStore) {
		SpecialOfferCustomData customDataDownload = JsonUtility.FromJson<SpecialOfferCustomData>(dowloadedStore.MarketingData.Metadata.ToString());
		oneTimeOffer = customDataDownload.oneTimeOffer;
		minutesLeft = customDataDownload.minutesLeft;
		id = customDataDownload.id;
		repeatableOffer = customDataDownload.repeatableOffer;
	}
}
