/*
 * Fills the tab's item list with the item data of each basic crate definition, in array order, and
 * then hands the list to the base tab setup.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shop tab only for the basic crates
/// </summary>
public class CratesShopTab : ShopTab
{
    public override void Initialize(int tabIndex)
    {
        // Once the tab has been built, only the button states are refreshed and the list is not
        // rebuilt.
        if (created)
        {
            RefreshButtons();
            return;
        }
        
        itemCollection = new List<ItemData>();

        for(int i=0; i < this.manager.playerData.basicCratesShopItems.itemCollection.Length; i++) {
           itemCollection.Add(this.manager.playerData.basicCratesShopItems.itemCollection[i].itemData);
        }

        base.Initialize(tabIndex);
    }
}
