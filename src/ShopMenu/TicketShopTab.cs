/*
 * Shop tab filled from the player data's ticket shop items. On the first call it copies each
 * entry's itemData into a fresh list before the base setup runs; after that, it only refreshes the
 * buttons.
 */
using UnityEngine;
using System.Collections.Generic;

public class TicketShopTab : ShopTab
{
	public override void Initialize(int tabIndex)
    {
		if (created)
		{
			RefreshButtons();
			return;
		}
		this.itemCollection = new List<ItemData>();
		// Take itemdata from the playerData
		for (int i = 0; i < manager.playerData.ticketsShopItems.itemCollection.Length; i++)
		{
			this.itemCollection.Add(manager.playerData.ticketsShopItems.itemCollection[i].itemData);
		}

        base.Initialize(tabIndex);
    }
}
