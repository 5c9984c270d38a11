/*
 * Builds a read-only deck list view. SetViewDeckData sets up the back button, backgrounds and hero
 * art according to the origin, removes the old list, then spawns one list item per collection
 * entry in columns of 13, passing each item this manager together with its column and row.
 * DisplayCard uses a column and row to place and fill a large preview card, except for the
 * Collection origin. ShareDeck shares a screenshot with a localized caption.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;

public class ViewDeckManager : MonoBehaviour
{
	public GameObject deckViewHolder;

	public CardListDeckItemScript deckCardlistItem;

	public DeckInfoManager deckInfoManager;

	public TMPro.TextMeshPro deckCardsCount;

	public SpriteRenderer bigHeroImage;

	public GameObject collectionBG;

	public GameObject eventsBg;

	public ClickButton backButton;

	public CardSprites cardSprites;

	public ViewDeckOrigin currentOrigin;

	public float[] cardPositions;

	/// <summary>
	/// Created lazily on first access and reused after that; it starts at cardPositions[0] with
	/// double scale on the "Settings" sorting layer and layer 20.
	/// </summary>
	public BasicCardUI cardToDisplay {
		get {
			if (_cardToDisplay == null) {
				_cardToDisplay = Instantiate(cardUiPrefab.Load() as BasicCardUI);
				_cardToDisplay.transform.SetParent(transform);
				_cardToDisplay.transform.localScale = 2f * Vector3.one;
				_cardToDisplay.transform.position = new Vector2(cardPositions[0], 0);
				_cardToDisplay.SetSortingLayer("Settings");
				_cardToDisplay.SetLayer(20);
			}

			return _cardToDisplay;
		}
	}

	private BasicCardUI _cardToDisplay;

	public enum ViewDeckOrigin
	{
		Collection,
		Event,
		Shop
	}

	[SerializeField]
	[DelayedAssetTypeAttribute(typeof(BasicCardUI))]
	public DelayedAsset cardUiPrefab;

	public void SetViewDeckData(GameObject parentObj, ViewDeckOrigin origin, CardDeck editableDeck, CardSprites cardSprites)
	{
		currentOrigin = origin;
		this.cardSprites = cardSprites;

		// The back button shows only for Collection; the collection background shows for
		// Collection and Shop, the events background only for Event.
		backButton.gameObject.SetActive(currentOrigin == ViewDeckOrigin.Collection);
		collectionBG.SetActive(currentOrigin != ViewDeckOrigin.Event);
		eventsBg.SetActive(currentOrigin == ViewDeckOrigin.Event);

		backButton.target = parentObj;
		backButton.clickAudioSource = parentObj.GetComponent<AudioSource>();
		deckInfoManager.Setup(editableDeck.cardLibrary);
		var cardCount = editableDeck.CardCount();
		deckCardsCount.text = cardCount + "/" + 30;

		if (currentOrigin == ViewDeckOrigin.Collection && editableDeck.deckHero != null) {
			bigHeroImage.sprite = editableDeck.deckHero.fullHeroSprite;
			bigHeroImage.gameObject.SetActive(true);
		} else {
			bigHeroImage.gameObject.SetActive(false);
		}
		// Destroy is deferred until the end of the frame, so childCount stays constant during this
		// loop and every old child is visited.
		for (var i = 0; i < deckViewHolder.transform.childCount; i++)
		{
			Destroy(deckViewHolder.transform.GetChild(i).gameObject);
		}
		// Null slots are skipped and cards are ordered by ascending mana cost, so the list follows
		// cost order.
		var ownedCards = editableDeck.cardLibrary.Where(card =>  card != null).OrderBy(card => card.manaCost).ToList();
		var cardCollection = new FullOwnedCardCollection(new List<OwnedCard>());
		for (var j = 0; j < ownedCards.Count; j++)
		{
			cardCollection.AddCard(ownedCards[j]);
		}
		Vector3 baseCardPositions = new Vector3(0,-0.11f,0);
		// The hero takes slot 0 at the base position, which is why card slots below are offset by
		// k + 1.
		if (editableDeck.deckHero != null) {
			var cardListItem = Instantiate(deckCardlistItem);
			cardListItem.transform.parent = deckViewHolder.transform;
			cardListItem.transform.localPosition = baseCardPositions;
			cardListItem.transform.localScale = Vector3.one;
			cardListItem.SetupCard(this, editableDeck.deckHero, 0, 0, cardSprites, false, true);
			cardListItem.gameObject.SetActive(true);
		}
		for (var k = 0; k < cardCollection.ownedCards.Count; k++)
		{
			var cardListItem = Instantiate(deckCardlistItem);
			cardListItem.transform.parent = deckViewHolder.transform;
			// Slot k+1 splits into 13 rows per column: for k=0, column 0 and row 1 give y=-0.6;
			// for k=12, column 1 and row 0 give x=4.1 and y=0.
			var column = ((k + 1) / 13);
			var row = ((k + 1) % 13);
			var x = column * 4.1f;
			var y = ((k + 1) % 13) * -0.6f;
			var moveAmount = new Vector3(x, y, 0);
			cardListItem.transform.localPosition = baseCardPositions + moveAmount;
			cardListItem.transform.localScale = Vector3.one;
			cardListItem.SetupCard(this, cardCollection.ownedCards[k].cardScript, column, row, cardSprites,
				cardCollection.ownedCards[k].numberOfCopies > 1, false);
			cardListItem.gameObject.SetActive(true);
		}
	}

	public void DisplayCard(RawCardScript card, int column, int row, bool displayY)
	{
		if (currentOrigin == ViewDeckOrigin.Collection)
		{
			return;
		}

		// Row 0 gives y=1 and each row lowers it by 0.17, so row 12 gives -1.04.
		float yPos = (0.17f * row - 1f) * -1f;
		cardToDisplay.transform.localPosition = new Vector3(cardPositions[column], yPos, cardToDisplay.transform.localPosition.z);
		cardToDisplay.gameObject.SetActive(displayY);
		if (displayY)
		{
			cardToDisplay.SetRawCardData(card, cardSprites);
			cardToDisplay.HideDescription();
			// The description is shown immediately for every column except the first.
			cardToDisplay.ShowDescriptionInmediate(column!=0);
		}
	}

	public void ShareDeck()
	{
		PlayerDataManager.singletonManager.ShareScreenPicture(LocalizationManager.GetTranslation("Sharing/FullDeckView"), ShareLocation.deck);
	}
}
