/*
 * Builds the daily-offer card grid for a shop tab the first time the tab is initialized. It loads
 * the shop card and card UI prefabs once, then creates eight shop cards in a 4 by 2 grid under
 * this transform, with a card UI nested inside each. It fills each slot from the shop database's
 * daily items in the same order, and finally hands off to the base tab. Later calls only refresh
 * the buttons, so the grid is never built twice.
 */
using System.Collections.Generic;
using UnityEngine;
using PlayFab.ClientModels;

public class CardsShopTab : ShopTab {

    [DelayedAssetType(typeof(ShopCard))]
    public DelayedAsset shopCardPrefab;

	#region members

	List<ShopCard> shopCards;

	#endregion

	#region initialization and clenaup

	public float firstRowY = 1.8f;
	public float yOffset = -3.72f;
	public float xOffset = 2.7f;

	public float cardScale = 1.29f;

	public override void Initialize(int tabIndex) {
		if(created) {
			RefreshButtons();
			return;
		}

		shopCards = new List<ShopCard>();

		// Create a grid of 4 columns and 2 rows
		int numCols = 4, numRows = 2;

		// Both prefabs are loaded once before the loops, and every grid slot instantiates copies
		// of them.
		ShopCard prefab = shopCardPrefab.Load() as ShopCard;
		BasicCardUI cardPrefab = manager.playerData.cardUiPrefab.Load() as BasicCardUI;
		for(int row = 0; row < numRows; row++) {
			for(int col = 0; col < numCols; col++) {
				var card = Instantiate(prefab);
				card.gameObject.transform.SetParent(transform);

				// Rows step downward from firstRowY, so with the defaults row 0 sits at 1.8 and
				// row 1 at 1.8 - 3.72 = -1.92.
				float yPos = firstRowY + row * yOffset;
				// Centres the columns on zero: with 4 columns the factor is -1.5, -0.5, 0.5 and
				// 1.5, which times 2.7 gives -4.05, -1.35, 1.35 and 4.05.
				float xPos = ((-(numCols - 1) / 2f) + col) * xOffset;

				card.gameObject.transform.localPosition = new Vector2(xPos, yPos);
				card.gameObject.transform.localScale = cardScale * Vector3.one;

				// Create the card
				var basicCard = Instantiate(cardPrefab);
				// The shop card keeps a reference to its nested card UI, which sits at the card's
				// origin at unit scale, so it follows the card's position and cardScale.
				card.cardUI = basicCard;
				basicCard.transform.SetParent(card.transform);
				basicCard.transform.localPosition = Vector3.zero;
				basicCard.transform.localScale = Vector3.one;
				basicCard.HideDescription();

				shopCards.Add(card);
			}
		}

		// Slot i reads dailyItems[i], so the daily item list needs at least as many entries as the
		// grid has cards.
		for(int i = 0; i < shopCards.Count; i++) {

			// A slot whose daily item or its card is missing is hidden rather than shown blank.
			if(manager.playerData.shopDatabase.dailyItems[i].itemData == null || manager.playerData.shopDatabase.dailyItems[i].itemData.individualCard == null) {
				CustomDebug.LogError("Missing a daily shop card info");
				shopCards[i].gameObject.SetActive(false);
			}
			else {
				shopCards[i].SetRawCardData(manager.playerData.shopDatabase.dailyItems[i].itemData.individualCard, manager.cardSprites, true);
				shopCards[i].SetupCard(manager.cardSprites);
				shopCards[i].manager = manager;
			}
		}

		base.Initialize(tabIndex);
	}

	#endregion

};
