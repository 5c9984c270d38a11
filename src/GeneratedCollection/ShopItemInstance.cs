using PlayFab.ClientModels;
using UnityEngine;

// Represents an item in the shop, also an instance of ShopItemData
public class ShopItemInstance {

	#region members

	public ItemData itemData;

	public uint price;

	// For real money IAP
	public InAppProductDetail inAppItem;

	// Retrieved from Playfab store
	private StoreItem storeItem;

	#endregion

	#region constructor

	// Store items hardcoded on PlayerDataManager
	public ShopItemInstance(ItemData itemData) {

		this.itemData = itemData;

		// If it's gems price, maintain the price as it is on the database
		if(!this.itemData.realMoneyFlag) {
			price = (uint)this.itemData.gemsPrice;
		}
	}


	// Store items retrieved from Playfab store
	public ShopItemInstance(StoreItem storeItem, PlayerDataManager playerData) {
		itemData = new ItemData();

		// 1) If the store item matches an existing card
		RawCardScript rawCard = playerData.fullCardCollection.Find(x => x.uniqueId == storeItem.ItemId);
		if(rawCard == null) {
			rawCard = playerData.fullHeroCollection.Find(x => x.uniqueId == storeItem.ItemId);
		}

		// 2) If the store item matches an existing cosmetic
		CosmeticItem cosmeticItem = playerData.GetCosmeticItem(storeItem.ItemId);

		// Item is a card
		if(rawCard != null) {
			itemData.storeId = rawCard.uniqueId;
			itemData.inAppPurchaseId = "individual_card_" + rawCard.uniqueId;
			itemData.individualCard = rawCard;
			itemData.itemCategory = ShopItemCategory.IndividualCards;
			SetPriceValue(storeItem);
		}
		// Item is a cosmetic
		else if(cosmeticItem != null) {
			itemData.storeId = cosmeticItem.uniqueId;
			itemData.inAppPurchaseId = "individual_cosmetic_" + cosmeticItem.uniqueId;
			itemData.cosmeticItem = cosmeticItem;
			itemData.itemCategory = ShopItemCategory.Cosmetic;
			SetPriceValue(storeItem);
		}
		// Item is a bundle
		else {
			try {
				CrateBundleCustomData data = JsonUtility.FromJson<CrateBundleCustomData>(storeItem.CustomData.ToString());
				itemData.storeId = storeItem.ItemId;
				itemData.inAppPurchaseId = data.itemIAPId;
				itemData.isSpecialOffer = data.isSpecialOffer;
				SetPriceValue(storeItem);

				// Deck bundle
				if(data.isDeckBundle) {
					itemData.deckItem = playerData.specialShopItemsCollection.deckItems.Find(x => x.uniqueId == data.itemId);
					itemData.itemCategory = ShopItemCategory.DeckIAP;
				}
				// Crate bundle
				else {
					itemData.basicCrateItem = playerData.specialShopItemsCollection.crateContainers.Find(x => x.uniqueId == data.itemId);
					itemData.itemCategory = ShopItemCategory.BasicCrate;
				}
			}
			catch {
				CustomDebug.LogError("Can't process shop item " + storeItem.ItemId);
			}
		}
	}

	#endregion

	#region properties and setters

	public string id => itemData.inAppPurchaseId;

	private void SetPriceValue(StoreItem storeItem) {
		// Currency prices
		if(storeItem.VirtualCurrencyPrices != null && (!storeItem.VirtualCurrencyPrices.ContainsKey("RM") || storeItem.VirtualCurrencyPrices["RM"] <= 0) && storeItem.VirtualCurrencyPrices.ContainsKey("C1") && storeItem.VirtualCurrencyPrices["C1"] > 0) {
			itemData.realMoneyFlag = false;
			itemData.gemsPrice = (int)storeItem.VirtualCurrencyPrices["C1"];
		}
		// Real money
		else {
			itemData.realMoneyFlag = true;
			itemData.moneyPrice = storeItem.VirtualCurrencyPrices["RM"];
		}
	}

	#endregion

};
