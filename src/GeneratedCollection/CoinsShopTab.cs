/*
 * On first initialization, copies the item data of each gems shop entry into itemCollection in the
 * same order before handing off to the base tab; later calls only refresh the buttons.
 */
using System.Collections.Generic;

public class CoinsShopTab : ShopTab {

	#region initialization

	public override void Initialize(int tabIndex) {
		if(created) {
			RefreshButtons();
			return;
		}

		itemCollection = new List<ItemData>();
		for(int i = 0; i < manager.playerData.gemsShopItems.itemCollection.Length; i++) {
			itemCollection.Add(manager.playerData.gemsShopItems.itemCollection[i].itemData);
		}

		base.Initialize(tabIndex);
	}

	#endregion
}
