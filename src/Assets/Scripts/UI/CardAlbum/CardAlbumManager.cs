/*
 * Shows the player's card collection as a scrolling grid of rows of four cards, filtered by army,
 * ownership, mana cost and search text. DisplayDeckAlbum or any filter change calls
 * UpdateCardsToBrowse, which rebuilds the sorted card list through GetCardsToBrowse and then
 * UpdateCardsDisplayed. UpdateCardsDisplayed destroys every row, resizes the list and creates rows
 * down to a y limit. Update then lowers that limit as the list scrolls and creates more rows, so
 * rows are built lazily. After each rebuild or new batch, UpdateCardsInDeck stamps each visible
 * card with its copy count in the current deck, using the last stored flag and deck.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class CardAlbumManager : MonoBehaviour, CardListHolderBase
{
    public CardsMenuManager manager;

    public CardListHolder cardListHolder;

    public ClickButtonSwitchable filterButton;
    public ManaPicker manaPicker;
    public SpriteRenderer descriptionButtonSprite;

    public RectTransform listTransform;

    [DelayedAssetType(typeof(LibraryRow))]
    public DelayedAsset libraryRowPrefab;


    /// <summary>
    /// Row objects created so far, in creation order; destroyed and cleared on every rebuild.
    /// </summary>
    private List<LibraryRow> libraryRows;

    private CardDeck currentDeck;
    private CardArmy mainArmy;

    /// <summary>
    /// Both lists refer to the same list object once UpdateCardsToBrowse has run.
    /// </summary>
    private List<OwnedCard> cardsToBrowse;
    private List<OwnedCard> cardsToBrowseInArmy;

    private int currentGroupDisplayed;
    private bool showAllCards = false;

    /// <summary>
    /// List height captured in Awake, used as the minimum height when resizing.
    /// </summary>
    private float initialDeltaY;
    /// <summary>
    /// Vertical step per card index, so consecutive rows sit 4 × 0.88 = 3.52 units apart.
    /// </summary>
    private float ySeparation = 0.88F;

    private float yOffset = 0.7F;

    /// <summary>
    /// -1 means no mana filter; 1 and 7 act as "at most" and "at least" buckets in
    /// GetCardsToBrowse.
    /// </summary>
    private int manaFilter = -1;
    public InputField filterTextInput;
    public TextMeshPro filterText;
    public Material inDeckFontMatNormal;
    public Material inDeckFontMatMax;

    //Description
    public bool showingMiniDescription = false;
    /// <summary>
    /// Card index of the first card in the last row created; CreateLibraryRows uses it to skip rows
    /// that already exist.
    /// </summary>
    private int currentLibraryIndex = 0;
    /// <summary>
    /// Lowest local y down to which rows are created; reset to -10 on rebuild and lowered by 5 in
    /// Update.
    /// </summary>
    private float currentLibraryLimit = 0f;


    private PlayerDataManager playerData;
    int countInDeck = 0;

    public bool showCardsInDeck { get; private set; }
    public List<CardArmy> availableArmies { get; private set; }
    private CardSprites cardSprites { get; set; }

    void Awake()
    {
        // When the PlayerDataManager object is missing, the Intro scene is loaded and the
        // remaining setup is skipped.
        var playerDataManagerGO = GameObject.Find("PlayerDataManager");
        if (playerDataManagerGO == null)
        {
            CustomDebug.LogWarning("Can't find PlayerDataManager from CardAlbumManager. Loading Intro scene");
            SceneManager.LoadScene("Intro");
            return;
        }

        playerData = playerDataManagerGO.GetComponent<PlayerDataManager>();

        filterButton.switchedState = false;
        libraryRows = new List<LibraryRow>();
        initialDeltaY = listTransform.sizeDelta.y;

        manaPicker.Init(this);
    }

    public void ClickMiniDescription()
    {
        showingMiniDescription = !showingMiniDescription;
        descriptionButtonSprite.color = showingMiniDescription ? Color.green : Color.white;
        // Only rows already created are updated; rows created later get the flag through
        // UpdateCardsInDeck.
        for (int i = 0; i < libraryRows.Count; i++)
        {
            libraryRows[i].ShowMiniDescription(showingMiniDescription, false);
        }
    }

    public void ShowFilterOptions(bool showY)
    {
        filterButton.gameObject.SetActive(showY);
    }

    public void DisplayDeckAlbum(CardArmy mainArmy, CardSprites spritesList)
    {
        cardSprites = spritesList;

        // A new album always starts unfiltered by mana and at the first group.
        manaFilter = -1;
        availableArmies = GetArmyList(mainArmy);
        this.mainArmy = mainArmy;
        currentGroupDisplayed = 0;

        UpdateCardsToBrowse();
    }

    public void ClickNextPage()
    {
        currentGroupDisplayed++;
        UpdateCardsDisplayed();
    }

    public void ClickPreviousPage()
    {
        currentGroupDisplayed--;
        UpdateCardsDisplayed();
    }

    public void ToggleOwnedCards()
    {
        showAllCards = !showAllCards;
        UpdateCardsToBrowse();
    }

    public void FilterByMana(int manaIndex)
    {
        manaFilter = manaIndex;
        UpdateCardsToBrowse();
    }

    /// <summary>
    /// Counts, for every active slot, how many times its card is in the deck; when showY is false
    /// every count is 0. The flag and deck are stored so later rebuilds and lazily created rows
    /// reuse them.
    /// </summary>
    public void UpdateCardsInDeck(bool showY, CardDeck cardDeck)
    {
        for (int i = 0; i < libraryRows.Count; i++)
        {
            libraryRows[i].ShowMiniDescription(showingMiniDescription, true);
            for (int j = 0; j < libraryRows[i].cardSlots.Length; j++)
            {
                if (!libraryRows[i].cardSlots[j].gameObject.activeSelf)
                {
                    continue;
                }

                countInDeck = showY ? cardDeck.cardLibrary.Where(card => card == libraryRows[i].cardSlots[j].rawCardData).Count() : 0;

                // Heroes are not counted in the card library: the count is 1 only when the deck's
                // hero has the same uniqueId.
                if (libraryRows[i].cardSlots[j].rawCardData.cardType == CardTypeOptions.Hero && cardDeck != null)
                {
                    countInDeck = cardDeck.deckHero != null && cardDeck.deckHero.uniqueId == libraryRows[i].cardSlots[j].rawCardData.uniqueId ? 1 : 0;
                }

                // The max material is used when the count equals the rarity's copy limit, e.g. 2
                // of 2.
                libraryRows[i].cardSlots[j].SetCardInDeck(countInDeck, countInDeck == GameStaticData.GetMaxCopiesInDeck(libraryRows[i].cardSlots[j].cardUI.cardRarity) ? inDeckFontMatMax : inDeckFontMatNormal);
            }
        }

        showCardsInDeck = showY;
        currentDeck = cardDeck;
    }

    /// <summary>
    /// Returns 0 with a warning for a null card, deck or library; otherwise the number of library
    /// entries equal to the card.
    /// </summary>
    int GetCardCopiesInDeck(RawCardScript rawCard, CardDeck cardDeck)
    {
        if (rawCard == null)
        {
            CustomDebug.LogWarning("GetCardCopiesInDeck with rawCard == null");
            return 0;
        }

        if (cardDeck == null)
        {
            CustomDebug.LogWarning("GetCardCopiesInDeck with cardDeck == null");
            return 0;
        }

        if (cardDeck.cardLibrary == null)
        {
            CustomDebug.LogWarning("GetCardCopiesInDeck with cardDeck.cardLibrary == null");
            return 0;
        }

        return cardDeck.cardLibrary.Where(card => { return card == rawCard; }).Count();
    }

    public void UpdateCardsToBrowse()
    {
        cardsToBrowse = GetCardsToBrowse(availableArmies, manager.editingDeckFlag);
        cardsToBrowseInArmy = cardsToBrowse;
        UpdateCardsDisplayed();
    }

    void UpdateCardsDisplayed()
    {
        currentLibraryIndex = 0;
        // Rows are first created down to y = -10; Update extends this as the list scrolls.
        currentLibraryLimit = -10;
        for (var i = 0; i < libraryRows.Count; i++)
        {
            Destroy(libraryRows[i].gameObject);
        }
        libraryRows.Clear();

        var auxX = listTransform.sizeDelta.x;
        // The height grows with the card count, e.g. 10 cards: (10/4 + 1) × 0.88 × 4.1 = 3 × 3.608
        // ≈ 10.82, but never below the initial height.
        var auxY = System.Math.Max((cardsToBrowseInArmy.Count / 4 + 1) * ySeparation * 4.1f, initialDeltaY);
        listTransform.sizeDelta = new Vector2(auxX, auxY);

        CreateLibraryRows(currentLibraryLimit);


        // Scrolls back to the top, so the rows just created are the ones in view.
        listTransform.GetComponent<RectTransform>().localPosition = new Vector3(listTransform.GetComponent<RectTransform>().localPosition.x, 0f, listTransform.GetComponent<RectTransform>().localPosition.z);
        UpdateCardsInDeck(showCardsInDeck, currentDeck);

    }

    /// <summary>
    /// The row y comes from the card index i, not the row number. With limit -10, rows start at i =
    /// 0, 4 and 8 (y = -0.18, -3.7, -7.22), and i = 12 (y = -10.74) is skipped. While rows are
    /// skipped, index is not incremented and stays a multiple of 4, so the next created row still
    /// fills slots from 0. On a later call with limit -15, rows up to i = 8 are skipped because 8 +
    /// 4 &gt; i, and new rows start at i = 12.
    /// </summary>
    void CreateLibraryRows(float yLimit)
    {
        int index = 0;
        LibraryRow newLibraryRow = null;

        var yAux = 0f;

        Vector3 scale = new Vector3(0.78F, 0.78F, 0.78F);

        for (var i = 0; i < cardsToBrowseInArmy.Count; i++)
        {
            if (index % 4 == 0)
            {
                yAux = yOffset - (ySeparation) * (1 + i);

                if (yAux < yLimit || currentLibraryIndex + (libraryRows.Count > 0 ? 4 : 0) > i)
                    continue;

                newLibraryRow = Instantiate(libraryRowPrefab.Load() as LibraryRow);
                newLibraryRow.Setup(manager);
                libraryRows.Add(newLibraryRow);
                currentLibraryIndex = i;

                newLibraryRow.gameObject.transform.parent = listTransform;
                newLibraryRow.gameObject.transform.localPosition = new Vector3(-0.1F, yAux, 0F);
                newLibraryRow.cardListHolder = this;
                newLibraryRow.gameObject.transform.localScale = scale;
            }

            newLibraryRow.setCard(index % 4, cardsToBrowseInArmy[i], cardSprites, manager);
            index++;
        }
    }

    /// <summary>
    /// Neutral armies always come first; the main army is added only when it is not neutral itself.
    /// </summary>
    List<CardArmy> GetArmyList(CardArmy mainArmy)
    {
        var armyFilter = new List<CardArmy>();

        armyFilter.AddRange(GameStaticData.neutralArmies);
        if (!GameStaticData.IsNeutralArmy(mainArmy))
        {
            armyFilter.Add(mainArmy);
        }

        return armyFilter;
    }

    List<OwnedCard> GetCardsToBrowseInArmy(List<OwnedCard> allCardsToBrowse, CardArmy armyFilter)
    {
        // Keeps only one army's cards, ordered by mana cost and then by name.
        List<OwnedCard> filteredCardsByArmy = allCardsToBrowse.Where(cardOwned => cardOwned.cardScript.cardArmy == armyFilter).OrderBy(cardOwned => cardOwned.cardScript.manaCost).ThenBy(cardOwned => cardOwned.cardScript.cardName).ToList();

        return filteredCardsByArmy;
    }

    List<OwnedCard> GetCardsToBrowse(List<CardArmy> armyFilter, bool editingDeckOrder)
    {
        FullOwnedCardCollection ownedCollection = new FullOwnedCardCollection(new List<OwnedCard>());

        if (playerData.ownedCardsCollection == null)
        {
            playerData.InitializeOwnedCards();
        }
        ownedCollection.ownedCards.AddRange(playerData.ownedCardsCollection.ownedCards);
        ownedCollection.ownedCards.AddRange(playerData.ownedCardsCollection.ownedHeroes);

        // Heroes from the full collection that the player does not own are added with 0 copies,
        // unless they are marked notInAlbum.
        for (var i = 0; i < playerData.fullHeroCollection.Count; i++)
        {
            if ((ownedCollection.ownedCards.Find(x => x.cardScript.uniqueId == playerData.fullHeroCollection[i].uniqueId) == null) && !playerData.fullHeroCollection[i].notInAlbum)
            {
                ownedCollection.ownedCards.Add(new OwnedCard(playerData.fullHeroCollection[i], 0, false));
            }
        }

        // Entries with a negative copy count are always dropped; 0-copy entries survive only when
        // showAllCards is set.
        var filteredCards = ownedCollection.ownedCards.Where(cardOwned => cardOwned != null && cardOwned.cardScript != null
            && armyFilter.Contains(cardOwned.cardScript.cardArmy) && !(cardOwned.numberOfCopies < 0)).ToList();

        if (!showAllCards)
        {
            filteredCards = filteredCards.Where(cardOwned => cardOwned.numberOfCopies > 0).ToList();
        }

        // Any mana filter other than -1 also removes heroes; 1 keeps cost ≤ 1, 7 keeps cost ≥ 7,
        // and other values keep that exact cost.
        switch (manaFilter)
        {
            case -1:
                break;
            case 1:
                filteredCards = filteredCards.Where(cardOwned => cardOwned.cardScript.manaCost <= manaFilter && cardOwned.cardScript.cardType != CardTypeOptions.Hero).ToList();
                break;
            case 7:
                filteredCards = filteredCards.Where(cardOwned => cardOwned.cardScript.manaCost >= manaFilter && cardOwned.cardScript.cardType != CardTypeOptions.Hero).ToList();
                break;
            default:
                filteredCards = filteredCards.Where(cardOwned => cardOwned.cardScript.manaCost == manaFilter && cardOwned.cardScript.cardType != CardTypeOptions.Hero).ToList();
                break;
        }

        // LINQ OrderBy is stable, so these three sorts yield army order first, then mana cost,
        // then name.
        filteredCards = filteredCards.OrderBy(cardOwned => cardOwned.cardScript.cardName).ToList();

        filteredCards = filteredCards.OrderBy(cardOwned => cardOwned.cardScript.manaCost).ToList();

        if (editingDeckOrder)
        {
            // false sorts before true, so main-army cards come first, then the other armies in
            // descending enum order.
            filteredCards = filteredCards.OrderBy(cardOwned => cardOwned.cardScript.cardArmy != mainArmy).ThenByDescending(cardOwned => cardOwned.cardScript.cardArmy).ToList();
        }
        else
        {
            filteredCards = filteredCards.OrderBy(cardOwned => GameStaticData.GetArmyOrder(cardOwned.cardScript.cardArmy)).ToList();
        }

        if (!string.IsNullOrEmpty(filterTextInput.text))
        {
            // Iterates backwards so RemoveAt does not shift entries that have not been checked
            // yet. The match is a case-insensitive substring of the localized name, the
            // description, the army name or the race.
            for (var i = filteredCards.Count - 1; i >= 0; i--)
            {
                var cardName = string.IsNullOrEmpty(filteredCards[i].cardScript.GetLocalizedCardName()) ? string.Empty : filteredCards[i].cardScript.GetLocalizedCardName().ToLower();
                var cardDesc = string.IsNullOrEmpty(filteredCards[i].cardScript.GetLocalizedCombinedCardDesc()) ? string.Empty : filteredCards[i].cardScript.GetLocalizedCombinedCardDesc().ToLower();
                var cardArmy = GameStaticData.CardArmyToString(filteredCards[i].cardScript.cardArmy).ToLower();
                var cardRace = GameStaticData.CardRaceToString(filteredCards[i].cardScript).ToLower();
                var containsAnyValue = cardName.Contains(filterTextInput.text.ToLower()) || cardDesc.Contains(filterTextInput.text.ToLower()) || cardArmy.Contains(filterTextInput.text.ToLower()) || cardRace.Contains(filterTextInput.text.ToLower());
                if (!containsAnyValue)
                {
                    filteredCards.RemoveAt(i);
                }
            }
        }

        var heroes = new List<OwnedCard>();
        // Heroes are pulled out while walking backwards, so the heroes list ends up in reverse
        // order. Inserting each one at index 0 reverses it again, e.g. [h2, h1] becomes [h1, h2]
        // at the front, keeping the sorted order.
        for (var i = filteredCards.Count - 1; i >= 0; i--)
        {
            if (filteredCards[i].cardScript.cardType == CardTypeOptions.Hero)
            {
                //Cuando editamos un deck de allied no queremos que aparezcan las neutrales todavia
                if (!GameStaticData.IsNeutralArmy(mainArmy) && GameStaticData.IsNeutralArmy(filteredCards[i].cardScript.cardArmy))
                {
                    filteredCards.RemoveAt(i);
                }
                else
                {
                    heroes.Add(filteredCards[i]);
                    filteredCards.RemoveAt(i);
                }
            }
        }

        for (var i = 0; i < heroes.Count; i++)
        {
            filteredCards.Insert(0, heroes[i]);
        }

        return filteredCards;
    }

    public void ClickSetTextFilter()
    {
        UpdateCardsToBrowse();
    }

    /// <summary>
    /// Required by CardListHolderBase but does nothing here; dragging is always refused.
    /// </summary>
    public void ClickedListItem(Vector3 touchPosition)
    {
    }

    public bool DraggingListItem(CardListItemScript item, Vector3 touchPosition)
    {
        return false;
    }

    public void DisplayCard(RawCardScript card, bool displayY, float yPos)
    {
    }

    float checkLibraryLimitValue = 0f;
    private void Update()
    {
        if (filterTextInput.gameObject.activeSelf && !string.IsNullOrEmpty(filterTextInput.text))
        {
            filterText.text = filterTextInput.text;
        }

        // Grows with the scroll offset: at limit -10 and list y 4, the value is 4 > 3. The limit
        // drops to -15 and rows down to -15 are created; on the next frame the value is -1, so at
        // most one 5-unit step is taken per frame.
        checkLibraryLimitValue = currentLibraryLimit + 10 + listTransform.transform.localPosition.y;
        if (checkLibraryLimitValue > 3f) //offset
        {
            currentLibraryLimit -= 5f;
            CreateLibraryRows(currentLibraryLimit);
            // Reapplied so the newly created rows show their deck counts and description state.
            UpdateCardsInDeck(showCardsInDeck, currentDeck);
        }
    }
}
