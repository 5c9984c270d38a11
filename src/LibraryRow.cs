/*
 * Builds and drives one row of five album card slots in a scrolling card library. Setup must run
 * first: it spawns each slot with a child card UI, hides the slot and caches its collider. setCard
 * then fills and shows one slot, ShowMiniDescription toggles the short text on shown slots, and
 * Update switches the cached colliders on or off by the row's height, so only rows inside the band
 * between the thresholds take clicks.
 */
using UnityEngine;

public class LibraryRow : MonoBehaviour
{
	[SerializeField]
	public AlbumCard[] cardSlots;

	[SerializeField]
	[DelayedAssetTypeAttribute(typeof(AlbumCard))]
	public DelayedAsset albumCardPrefab;

	[SerializeField]
	public BoxCollider2D[] itemColliders;

	public float yMinThreshold;

	public float yMaxThreshold;

	public float rowSeparation = 3.26f;

	public Vector3 firstRowPos;

	public float cardSize = 1.5f;

	public CardListHolderBase cardListHolder { get; set; }

	/// <summary>
	/// Slot positions step along x: with the default separation of 3.26, slot 2 sits at 6.52 plus
	/// firstRowPos.x, at z 10.
	/// </summary>
	public void Setup(ICardMenuManager manager)
	{
		cardSlots = new AlbumCard[5];

		for (var i = 0; i < cardSlots.Length; i++)
		{
			var cardUI = Instantiate(manager.playerData.cardUiPrefab.Load() as BasicCardUI);
			var albumCard = Instantiate(albumCardPrefab.Load() as AlbumCard);
			albumCard.transform.SetParent(transform);
			cardUI.transform.SetParent(albumCard.transform);
			cardUI.transform.localPosition = Vector3.zero;

			albumCard.cardUI = cardUI;
			
			albumCard.transform.localPosition = new Vector3(i * rowSeparation + firstRowPos.x, firstRowPos.y, 10);
			albumCard.transform.localScale = Vector3.one;
			cardUI.transform.localScale = cardSize * Vector3.one;
			cardUI.HideDescription();
			
			albumCard.SetSortingOrder(2);
			albumCard.SetSortingLayer("Default");

			albumCard.manager = manager;
			cardSlots[i] = albumCard;
		}

		// Slots start inactive and only setCard shows one; the colliders are cached here so Update
		// does not look them up every frame.
		itemColliders = new BoxCollider2D[cardSlots.Length];
		for (var j = 0; j < cardSlots.Length; j++)
		{
			cardSlots[j].gameObject.SetActive(false);
			itemColliders[j] = cardSlots[j].gameObject.GetComponent<BoxCollider2D>();
		}
	}

	private void Update()
	{
		for (int i = 0; i < itemColliders.Length; i++)
		{
			// Exactly on a threshold neither branch fires, so the collider keeps whatever state it
			// had.
			if (itemColliders[i].enabled)
			{
				if (transform.position.y < yMinThreshold || transform.position.y > yMaxThreshold)
				{
					itemColliders[i].enabled = false;
				}
			}
			if (!itemColliders[i].enabled)
			{
				if (transform.position.y > yMinThreshold)
				{
					if (transform.position.y < yMaxThreshold)
					{
						itemColliders[i].enabled = true;
					}
				}
			}
		}
	}

	public void setCard(int index, OwnedCard card, CardSprites cardSprites, ICardMenuManager manager)
	{
		cardSlots[index].gameObject.SetActive(true);
		cardSlots[index].manager = manager;
		cardSlots[index].SetRawCardData(card.cardScript, cardSprites, true);
		cardSlots[index].SetCardCopies(card.numberOfCopies, card.cardScript.cardRarity);
		// A card with zero copies is still shown, but it is flagged as not owned.
		cardSlots[index].cardOwned = card.numberOfCopies > 0;
		if (manager.isShowingMiniDescription())
		{
			cardSlots[index].cardUI.ShowMiniDescription(true, true);
		}
	}

	public void ShowMiniDescription(bool show, bool autoShow = false)
	{
		for (var i = 0; i < cardSlots.Length; i++)
		{
			if (cardSlots[i].gameObject.activeSelf)
			{
				cardSlots[i].cardUI.ShowMiniDescription(show, autoShow);
			}
		}
	}
}
