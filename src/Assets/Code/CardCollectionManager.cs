/*
 * Builds the scrollable card album: it collects the player's owned cards and heroes plus zero-copy
 * placeholders for unowned ones, narrows them by army, ownership, mana cost and search text, then
 * lays them out five per row. DisplayDeckAlbum must run first, since it sets the sprites and army
 * list that UpdateCardsToBrowse reads. UpdateCardsToBrowse rebuilds the card list, and
 * UpdateCardsDisplayed destroys and recreates the rows. Rows are built lazily: only those above
 * currentLibraryLimit exist, and Update lowers that limit as the list scrolls up. After each
 * rebuild the rows get in-deck copy counts from the stored deck.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CardCollectionManager : MonoBehaviour, CardListHolderBase {
    public CollectionmenuManager manager;
    public ManaPicker manaPicker;
    public ClickButtonSwitchable filterButton;
    public SpriteRenderer descriptionButtonSprite;
    public RectTransform listTransform;
    [DelayedAssetType(typeof (LibraryRow))]
    public DelayedAsset libraryRowPrefab;
    private List<LibraryRow> libraryRows;
    public InputField filterTextInput;
    public TextMeshPro filterText;

    public bool showCardsInDeck {
        get;
        private set;
    }

    private CardDeck currentDeck;

    public List<CardArmy> availableArmies {
        get;
        private set;
    }

    /// <summary>
    /// Vertical spacing per card index, not per row; because rows start every fifth card, rows end
    /// up 3.5 units apart.
    /// </summary>
    private float ySeparation = 0.7f;
    private float yOffset = -0.2f;
    private CardArmy mainArmy;

    // Filters
    private int manaFilter = -1;
    private bool showOwnedCards = true;
    private CardSprites cardSprites {
        get;
        set;
    }

    /// <summary>
    /// Both refer to the same filtered list after UpdateCardsToBrowse; rows are drawn from
    /// cardsToBrowseInArmy.
    /// </summary>
    private List<OwnedCard> cardsToBrowse, cardsToBrowseInArmy;
    private float initialDeltaY;
    private PlayerDataManager playerData;

    public bool showingMiniDescription;
    /// <summary>
    /// Card index where the most recently created row starts, used to avoid building a row twice.
    /// </summary>
    private int currentLibraryIndex;
    /// <summary>
    /// Lowest local y a new row may take; starts at -10 and moves down 5 at a time while scrolling.
    /// </summary>
    private float currentLibraryLimit;
    public GameObject unveiledText;

    private void Awake() {
        var playerDataObject = GameObject.Find("PlayerDataManager");
        if (playerDataObject == null) {
            // The rest of Awake is skipped in this case, because the scene is being replaced.
            CustomDebug.LogWarning("Can't find PlayerDataManager from CardAlbumManager. Loading Intro scene");
            SceneManager.LoadScene("Intro");
            return;
        }
        playerData = playerDataObject.GetComponent<PlayerDataManager>();
        filterButton.switchedState = false;
        libraryRows = new List<LibraryRow>();
        // Kept as the minimum list height so short lists still fill the view.
        initialDeltaY = listTransform.sizeDelta.y;
        unveiledText.SetActive(false);
    }

    public void ClickMiniDescription() {
        showingMiniDescription = !showingMiniDescription;
        descriptionButtonSprite.color = showingMiniDescription ? Color.green : Color.white;
        for (int i = 0; i < libraryRows.Count; i++) {
            libraryRows[i].ShowMiniDescription(showingMiniDescription, false);
        }
    }

    public void DisplayDeckAlbum(CardArmy mainArmy, CardSprites spritesList) {
        cardSprites = spritesList;
        manaFilter = -1;
        manaPicker.Init(this);
        availableArmies = GetArmyList(mainArmy);
        this.mainArmy = mainArmy;
        UpdateCardsToBrowse();
    }

    public void DisplayCollection(CardArmy armyFilter, CardSprites spritesList) {
        DisplayDeckAlbum(armyFilter, spritesList);
    }

    public void ToggleOwnedCards(bool value) {
        showOwnedCards = value;
        UpdateCardsToBrowse();
    }

    // Browse options
    public void FilterByMana(int manaIndex) {
        manaFilter = manaIndex;
        UpdateCardsToBrowse();
    }

    public void ClickArmy(CardArmy newArmy) {
        UpdateCardsDisplayed();
    }

    public void UpdateCardsInDeck(bool showY, CardDeck cardDeck) {
        for (int i = 0; i < libraryRows.Count; i++) {
            libraryRows[i].ShowMiniDescription(showingMiniDescription, true);
            for (int j = 0; j < libraryRows[i].cardSlots.Length; j++) {
                if (!libraryRows[i].cardSlots[j].gameObject.activeSelf) {
                    continue;
                }
                // When showY is false the deck is not read, so cardDeck may be null in that case.
                int c = showY ? cardDeck.cardLibrary.Where(card => card == libraryRows[i].cardSlots[j].rawCardData).Count() : 0;
                libraryRows[i].cardSlots[j].SetCardInDeck(c, null);
            }
        }
        showCardsInDeck = showY;
        currentDeck = cardDeck;
    }


    private int GetCardCopiesInDeck(RawCardScript rawCard, CardDeck cardDeck) {
        if (rawCard == null) {
            CustomDebug.LogWarning("GetCardCopiesInDeck with rawCard == null");
            return 0;
        }
        if (cardDeck == null) {
            CustomDebug.LogWarning("GetCardCopiesInDeck with cardDeck == null");
            return 0;
        }
        if (cardDeck.cardLibrary == null) {
            CustomDebug.LogWarning("GetCardCopiesInDeck with cardDeck.cardLibrary == null");
            return 0;
        }
        // A null card, deck or library gives 0 copies with a warning instead of throwing.
        return cardDeck.cardLibrary.Where(card => card == rawCard).Count();
    }

    public void UpdateCardsToBrowse() {
        cardsToBrowse = GetCardsToBrowse(availableArmies);
        cardsToBrowseInArmy = cardsToBrowse;
        UpdateCardsDisplayed();
        int cards = GetAllCardsInArmy(availableArmies).Count;
        // This checks every card in the available armies before the ownership, mana and text
        // filters, so it only shows when the armies contain no cards at all.
        unveiledText.SetActive(cards == 0);
    }

    private List<OwnedCard> GetAllCardsInArmy(List<CardArmy> armyFilter) {
        // Ownership data
        FullOwnedCardCollection copy = new FullOwnedCardCollection(new List<OwnedCard>());
        if (playerData.ownedCardsCollection == null) {
            // Ownership data is created on demand the first time the album needs it.
            playerData.InitializeOwnedCards();
        }
        copy.ownedCards.AddRange(playerData.ownedCardsCollection.ownedCards);
        // show full hero collection
        copy.ownedCards.AddRange(playerData.ownedCardsCollection.ownedHeroes);
        // Create empty card for those not owned or not the right card
        for (int i = 0; i < playerData.fullHeroCollection.Count; i++) {
            // Placeholders are added only for heroes with no entry yet, matched by uniqueId, so an
            // owned hero is never listed twice.
            if (copy.ownedCards.Find(x => x.cardScript.uniqueId == playerData.fullHeroCollection[i].uniqueId) == null) {
                if (!playerData.fullHeroCollection[i].notInAlbum) {
                    // Zero-copy placeholder; it survives the ">= 0" check below but is dropped
                    // when showOwnedCards is set.
                    copy.ownedCards.Add(new OwnedCard(playerData.fullHeroCollection[i], 0, false));
                }
            }
        }
        for (int i = 0; i < playerData.fullCardCollection.Count; i++) {
            if (copy.ownedCards.Find(x => x.cardScript.uniqueId == playerData.fullCardCollection[i].uniqueId) == null) {
                if (IsShownInFullCollection(playerData.fullCardCollection[i])) {
                    copy.ownedCards.Add(new OwnedCard(playerData.fullCardCollection[i], 0, false));
                }
            }
        }

        // Entries with negative copy counts and cards outside the requested armies are dropped
        // here.
        return copy.ownedCards.Where(cardOwned => cardOwned != null
                                                   && cardOwned.cardScript != null
                                                   && armyFilter.Contains(cardOwned.cardScript.cardArmy)
                                                   && cardOwned.numberOfCopies >= 0).ToList();
    }

    // Take out rewards from regular album
    private bool IsShownInFullCollection(RawCardScript card) {
        // Only a card that is both notInAlbum and cantBeRandomlyCreated is hidden.
        if (!card.notInAlbum) {
            return true;
        }
        if (!card.cantBeRandomlyCreated) {
            return true;
        }
        return false;
    }

    private void UpdateCardsDisplayed() {
        // Reset position
        currentLibraryIndex = 0;
        // -10 lets the first build create rows down to y = -10, which is three rows.
        currentLibraryLimit = -10;
        for (int i = 0; i < libraryRows.Count; i++)
            Destroy(libraryRows[i].gameObject);
        libraryRows.Clear();
        float deltaX = listTransform.sizeDelta.x;
        // The height grows with the card count; for example 23 cards give (23/5 + 1) * 0.7 * 5.1 =
        // 17.85, used if that exceeds the initial height.
        float deltaY = Math.Max((cardsToBrowseInArmy.Count / 5 + 1) * ySeparation * 5.1f, initialDeltaY);
        listTransform.sizeDelta = new Vector2(deltaX, deltaY);
        CreateLibraryRows(currentLibraryLimit);
        // The scroll goes back to the top so the Update check restarts from the first rows.
        listTransform.GetComponent<RectTransform>().localPosition = new Vector3(listTransform.GetComponent<RectTransform>().localPosition.x, 0, listTransform.GetComponent<RectTransform>().localPosition.z);

        // The new rows need their deck counts and mini-description state applied again.
        UpdateCardsInDeck(showCardsInDeck, currentDeck);
    }

    private void CreateLibraryRows(float yLimit) {
        int newLibraryRowCount = 0;
        LibraryRow libRow = null;
        for (int i = 0; i < cardsToBrowseInArmy.Count; i++) {
            if (newLibraryRowCount % 5 == 0) {
                float nextY = yOffset - ySeparation * i;
                // When a row start is skipped, newLibraryRowCount does not advance, so each later
                // card is tested as a row start. Example with limit -10: rows start at cards 0, 5
                // and 10 (y -0.2, -3.7, -7.2); card 15 would sit at -10.7, so it and every card
                // after it are skipped. On the next call with limit -15, cards below
                // currentLibraryIndex + 5 are skipped as already built, and card 15 starts a new
                // row.
                if (nextY < yLimit || currentLibraryIndex + (libraryRows.Count > 0 ? 5 : 0) > i) {
                    continue;
                }
                libRow = Instantiate(libraryRowPrefab.Load() as LibraryRow);
                libRow.Setup(manager);
                libraryRows.Add(libRow);
                currentLibraryIndex = i;
                libRow.gameObject.transform.parent = listTransform;
                libRow.gameObject.transform.localPosition = new Vector3(-1.2f, nextY, 0);
                libRow.cardListHolder = this;
                libRow.gameObject.transform.localScale = new Vector3(0.78f, 0.78f, 0.78f);
            }
            libRow.setCard(newLibraryRowCount % 5, cardsToBrowseInArmy[i], cardSprites, manager);
            newLibraryRowCount++;
        }
    }

    private List<CardArmy> GetArmyList(CardArmy armyFilter) {
        List<CardArmy> armies = new List<CardArmy>();

        // Army value 0 expands to the full list of neutral armies.
        if (armyFilter == 0) {
            armies.AddRange(GameStaticData.neutralArmies);
        } else {
            armies.Add(armyFilter);
        }
        return armies;
    }

    /// <summary>
    /// Returns one army's cards ordered by mana cost, then by name.
    /// </summary>
    private List<OwnedCard> GetCardsToBrowseInArmy(List<OwnedCard> allCardsToBrowse, CardArmy armyFilter) {
        return allCardsToBrowse
            .Where(cardOwned => cardOwned.cardScript.cardArmy == armyFilter)
            .OrderBy(cardOwned => cardOwned.cardScript.manaCost)
            .ThenBy(cardOwned => cardOwned.cardScript.cardName)
            .ToList();
    }

    private List<OwnedCard> GetCardsToBrowse(List<CardArmy> armyFilter, bool editingDeckOrder = false) {
        List<OwnedCard> allCardsToBrowse = GetAllCardsInArmy(armyFilter);

        if (showOwnedCards) {
            allCardsToBrowse = allCardsToBrowse.Where(cardOwned => cardOwned.numberOfCopies > 0).ToList();
        }
        switch (manaFilter) {
            case -1:
                break;
            case 1:
                // Heroes are excluded by each mana filter, so any mana filter hides them.
                allCardsToBrowse = allCardsToBrowse.Where(cardOwned => cardOwned.cardScript.manaCost <= manaFilter && cardOwned.cardScript.cardType != CardTypeOptions.Hero).ToList();
                break;
            case 7:
                allCardsToBrowse = allCardsToBrowse.Where(cardOwned => cardOwned.cardScript.manaCost >= manaFilter && cardOwned.cardScript.cardType != CardTypeOptions.Hero).ToList();
                break;
            default:
                allCardsToBrowse = allCardsToBrowse.Where(cardOwned => cardOwned.cardScript.manaCost == manaFilter && cardOwned.cardScript.cardType != CardTypeOptions.Hero).ToList();
                break;
        }

        // OrderBy is stable, so each later OrderBy becomes the primary key: the result is ordered
        // by notInAlbum, then mana cost, then name.
        allCardsToBrowse = allCardsToBrowse
            .OrderBy(cardOwned => cardOwned.cardScript.cardName)
            .OrderBy(cardOwned => cardOwned.cardScript.manaCost)
            .OrderBy(cardOwned => cardOwned.cardScript.notInAlbum)
            .ToList();
        if (editingDeckOrder) {
            // Cards of the main army come first, then other armies in descending value; the
            // earlier order is kept within each army.
            allCardsToBrowse = allCardsToBrowse
                .OrderBy(cardOwned => cardOwned.cardScript.cardArmy != mainArmy)
                .ThenByDescending(cardOwned => cardOwned.cardScript.cardArmy)
                .ToList();
        } else {
            allCardsToBrowse = allCardsToBrowse
                .OrderBy(cardOwned => GameStaticData.GetArmyOrder(cardOwned.cardScript.cardArmy))
                .ToList();
        }
        // The loop runs backwards so RemoveAt does not shift cards still to be checked. An empty
        // search text keeps every card, because every string contains "".
        for (int i = allCardsToBrowse.Count - 1; i >= 0; i--) {
            string locName = string.IsNullOrEmpty(allCardsToBrowse[i].cardScript.GetLocalizedCardName()) ? string.Empty :
                allCardsToBrowse[i].cardScript.GetLocalizedCardName().ToLower();
            string locEffect = string.IsNullOrEmpty(allCardsToBrowse[i].cardScript.GetLocalizedCombinedCardDesc()) ? string.Empty
                : allCardsToBrowse[i].cardScript.GetLocalizedCombinedCardDesc().ToLower();
            string locArmy = GameStaticData.CardArmyToString(allCardsToBrowse[i].cardScript.cardArmy).ToLower();
            string locRace = GameStaticData.CardRaceToString(allCardsToBrowse[i].cardScript).ToLower();
            bool keep = locName.Contains(filterTextInput.text.ToLower()) || locEffect.Contains(filterTextInput.text.ToLower())
                                                                         || locArmy.Contains(filterTextInput.text.ToLower()) || locRace.Contains(filterTextInput.text.ToLower());
            if (!keep) {
                allCardsToBrowse.RemoveAt(i);
            }
        }

        List<OwnedCard> reOrderedHeros = new List<OwnedCard>();

        // Heroes are pulled out from the end and then inserted at index 0 one at a time; the two
        // reversals cancel out. For example, heroes A and B in that order are collected as B, A
        // and then inserted to give A, B at the front.
        for (int i = allCardsToBrowse.Count - 1; i >= 0; i--) {
            if (allCardsToBrowse[i].cardScript.cardType == CardTypeOptions.Hero) {
                reOrderedHeros.Add(allCardsToBrowse[i]);
                allCardsToBrowse.RemoveAt(i);
            }
        }
        for (int i = 0; i < reOrderedHeros.Count; i++) {
            allCardsToBrowse.Insert(0, reOrderedHeros[i]);
        }
        return allCardsToBrowse;
    }

    public void ClickSetTextFilter() {
        UpdateCardsToBrowse();
    }

    public void ClickedListItem(Vector3 touchPosition) {
    }

    public bool DraggingListItem(CardListItemScript item, Vector3 touchPosition) {
        return false;
    }

    public void DisplayCard(RawCardScript card, bool displayY, float yPos) {
    }

    void Update() {
        if (filterTextInput.gameObject.activeSelf) {
            filterText.text = filterTextInput.text;
        }
        // This value reaches 3 once the list has scrolled about 3 units past the current limit.
        // For example, with the limit at -10 and list y at 3.1, the limit drops to -15 and rows
        // for cards 15 and 20 are built. Only one step runs per frame.
        float yPos = currentLibraryLimit + 10 + listTransform.transform.localPosition.y;
        if (yPos > 3) {
            currentLibraryLimit -= 5;
            CreateLibraryRows(currentLibraryLimit);
            // Updates counts for the new rows and reapplies mini descriptions on all rows.
            UpdateCardsInDeck(showCardsInDeck, currentDeck);
        }
    }
}
