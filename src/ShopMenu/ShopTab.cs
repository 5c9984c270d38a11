/*
 * Runs one shop tab: on Initialize it loads and instantiates its item prefab under itself if
 * needed, collects its ItemUIShop slots once, then binds each slot to the matching entry of
 * itemCollection and hides and drops any surplus slots. Slots call BuyItemShop and OpenItemShop,
 * which forward to the ShopmenuManager with the tab index stored by Initialize, so Initialize must
 * run before those calls.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using PlayFab;

public class ShopTab : MonoBehaviour
{
	public string title;
	public ShopmenuManager manager;
	public DelayedAsset shopItemsPrefab;

	public bool disableInBeta = false;

	protected List<ItemData> itemCollection;
	protected List<ItemUIShop> itemsShop;

	protected bool created;

	protected int shopTabIndex;

	protected GameObject tabContents;


	public virtual void Initialize(int tabIndex)
	{
		CustomDebug.Log("Initialize tab " + tabIndex + ". Created? " + this.created);
		shopTabIndex = tabIndex;

		// The created and tabContents checks keep repeated Initialize calls from instantiating the
		// prefab a second time.
		if(!created && shopItemsPrefab != null && tabContents == null)
		{
			// Use the DelayedAsset to load the prefab
			GameObject prefab = shopItemsPrefab.Load() as GameObject;
			// Instantiate the items in the menu
			if(prefab != null)
			{
				tabContents = Instantiate(prefab);
				tabContents.transform.SetParent(this.transform);
				tabContents.transform.localScale = Vector3.one;
				tabContents.transform.localPosition = Vector3.zero;
			}
		}

		// This is only done once, sets the prefabs that store the currently shown items
		if(!created && itemsShop == null)
		{
			// Passing true also collects slots that sit on inactive objects.
			ItemUIShop[] itemsShopComponents = this.GetComponentsInChildren<ItemUIShop>(true);
			if(itemsShopComponents != null && itemsShopComponents.Length > 0)
			{
				itemsShop = itemsShopComponents.ToList<ItemUIShop>();
			}
		}
		// Set the current items to be shown
		if (itemsShop != null && itemCollection != null)
        {
        
			CustomDebug.Log("Update tab with itemsShop count "+ itemsShop.Count + ". itemCollection Count "+ itemCollection.Count);
			// Set the items in the screen
			for (int i = 0; i < itemsShop.Count; i++)
			{
				// Example: with 6 slots and 4 items, slots 4 and 5 are hidden and skipped.
				if(i >= itemCollection.Count)
				{
					// hide rest
					itemsShop[i].gameObject.SetActive(false);
					continue;
				}
                itemsShop[i].Setup(itemCollection[i], this, i);
				
				if(disableInBeta && GameConfigData.IsBetaVersion())
				{
					itemsShop[i].DisableBuyButton();
				}
			}

			if(itemsShop.Count > itemCollection.Count)
			{
				// With 6 slots and 4 items this is RemoveRange(4, 2), so ResetCrateMenu,
				// DisableAllButtons and RefreshButtons only touch slots that were bound to an
				// item.
				itemsShop.RemoveRange(itemCollection.Count, itemsShop.Count - itemCollection.Count);
			}
		}

		created = true;
	}

    public void BuyItemShop(ItemUIShop item, int itemIndex)
    {
		CustomDebug.Log("BuyItemShop index "+itemIndex + ", item " + item.itemName.text) ;
        // itemIndex is the index given to the slot in Setup, which is the same as its position in
        // itemCollection.
        manager.BuyItem(item, itemCollection[itemIndex], shopTabIndex);
    }

	public void ResetCrateMenu()
	{
		// Requires itemsShop to have been filled by Initialize.
		for (int i = 0; i < itemsShop.Count; i++)
		{
			itemsShop[i].ResetCrateItem();
		}
	}

	public void OpenItemShop(string instanceId, int tier, CardArmy crateArmy, CardExpansionType expansion)
	{
		if(!manager.manager.CanOpenNewPopup("Can't buy item cause popup is open"))
		{
			return;
		}
		manager.OpenCrate(instanceId, tier, crateArmy, expansion, shopTabIndex);
	}

	public void DisableAllButtons()
	{
		for (int i = 0; i < itemsShop.Count; i++)
		{
			itemsShop[i].DisableBuyButton();
		}
	}

	public void RefreshButtons()
	{
		if(itemsShop != null)
		{
			for (int i = 0; i < itemsShop.Count; i++)
			{
				itemsShop[i].RefreshButtonAvailableFromPrice();
			}
		}
	}
}
