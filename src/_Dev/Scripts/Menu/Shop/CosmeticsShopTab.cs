/*
 * Builds the daily cosmetics tab the first time it is initialized: a grid of two rows of four shop
 * cards, each given its own cosmetic UI child. It fills the cards in order from the daily shop
 * items that carry a cosmetic item. Cards with no usable entry are logged and hidden. Once
 * `created` is set, later calls only refresh the buttons.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shop tab for the daily cosmetic cards
/// </summary>
public class CosmeticsShopTab : ShopTab
{
    [DelayedAssetType(typeof(ShopCard))]
    public DelayedAsset shopCardPrefab;
    private List<ShopCard> shopCards;

    public float firstRowY = 1.8f;
    public float yOffset = -3.72f;
    public float xOffset = 2.7f;
    public float cardScale = 1.29f;

    public override void Initialize(int tabIndex)
    {
        if (created)
        {
            RefreshButtons();
            return;
        }
        
        shopCards = new List<ShopCard>();

        int cardsPerY = 4;
        int rowCount = 2;

        ShopCard shopCardPrefabScript = shopCardPrefab.Load() as ShopCard;
        BasicCosmeticUI basicCosmeticUIPrefabScript = manager.playerData.cosmeticUiPrefab.Load() as BasicCosmeticUI;

        for (int cardRow = 0; cardRow < rowCount; cardRow++)
        {
            for (int cardCol = 0; cardCol < cardsPerY; cardCol++)
            {
                ShopCard currentCardButton = Instantiate(shopCardPrefabScript);
                currentCardButton.gameObject.transform.SetParent(transform);
                // Rows step downward from firstRowY: row 0 sits at 1.8 and row 1 at 1.8 - 3.72 =
                // -1.92.
                float posY = firstRowY + (cardRow * yOffset);
                // Centres the columns on the tab: with 4 columns the multipliers are -1.5, -0.5,
                // 0.5 and 1.5, giving x = -4.05, -1.35, 1.35 and 4.05.
                float posX = xOffset * (-(cardsPerY - 1) / 2f + cardCol);
                currentCardButton.gameObject.transform.localPosition = new Vector2(posX, posY);
                currentCardButton.gameObject.transform.localScale = Vector3.one * cardScale;
                
                BasicCosmeticUI cardUiComponent = Instantiate(basicCosmeticUIPrefabScript);
                currentCardButton.cosmeticUI = cardUiComponent;
                cardUiComponent.transform.SetParent(currentCardButton.transform);
                cardUiComponent.transform.localPosition = Vector3.zero;
                cardUiComponent.transform.localScale = Vector3.one;
                cardUiComponent.HideDescription();

                shopCards.Add(currentCardButton);
            }
        }

        List<ShopItemInstance> availableData = manager.playerData.shopDatabase.dailyItems.FindAll( x => x.itemData.cosmeticItem != null);
        for (int cardIt = 0; cardIt < shopCards.Count; cardIt++)
        {
            // With fewer than eight daily cosmetics the extra cards are hidden, and any cosmetics
            // beyond eight get no card.
            if(cardIt >= availableData.Count || availableData[cardIt] == null || availableData[cardIt].itemData == null || availableData[cardIt].itemData.cosmeticItem == null)
            {
                CustomDebug.LogError("Missing a daily shop card info");
                shopCards[cardIt].gameObject.SetActive(false);
                continue;
            }

            // The manager must be set before SetCosmeticData, which looks up the warlord chat
            // sound through manager.playerData.
            shopCards[cardIt].manager = manager;
            shopCards[cardIt].SetCosmeticData(availableData[cardIt].itemData.cosmeticItem, manager.cardSprites);
            // SetupCard comes after SetCosmeticData because it reads the rarity from cosmeticUI to
            // set the price and its colour.
            shopCards[cardIt].SetupCard(manager.cardSprites);
        }

        base.Initialize(tabIndex);
    }
}
