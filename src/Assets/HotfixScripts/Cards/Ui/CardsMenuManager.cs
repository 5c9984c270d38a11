/*
 * Runs the deck-editing screen of the card menu. It keeps a working deck in temporaryEditableDeck,
 * lets the user drag album cards into the deck list and drag list rows out to remove a copy, and
 * writes the working deck back into playerData when edit mode is left. Update polls mouse button 0
 * every frame: it moves whichever drag proxy is active (movableCard or movableListItem) and, on
 * release, uses the drop position to add, reject or remove. Leaving edit mode (ClickBack,
 * ClickAllDecks) goes through CheckFinishEdit, which either opens the complete-deck popup and
 * reports false, or saves, may upload, and reports true. popupOpenFlag, showingTipsFlag, animFlag
 * and editingDeckFlag decide which clicks and drags are accepted.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PlayFab;

public class CardsMenuManager : BaseMenu, ICardMenuManager
{
    public VarsDevice desktopVariables;
    public VarsDevice mobileVariables;
    public MenuSprites menuSprites;

    public CardListHolder cardListHolder;
    public CardListHeader deckHeader;
    public CardAlbumManager cardAlbum;
    public DeckListManager deckListManager;
    public ClickButtonNavigationSwitchable AllDecksButton;
    public ClickButtonNavigationSwitchable CollectionButton;
    public GameObject CollectionButtonObject;
    public AudioSource buttonAudioSource;

    public Shade menuShade;
    public DisplayCard bigCardDisplay;
    public CardListItemScript movableListItem;
    public CompleteDeckPopup completeDeckPopup;

    /// <summary>
    /// Tint passed to a list row's BeingDeleted while that row is dragged out of the deck list.
    /// </summary>
    public Color listItemBeingDeletedColor;
    /// <summary>
    /// Seconds for the fade of a removed single-copy row; RemoveDraggedListItem waits 1.5 times
    /// this before refreshing, so 0.4 gives a 0.6 s wait.
    /// </summary>
    public float timeToFade;

    /// <summary>
    /// World-space target position and scale multiplier that BigDisplayCardRoutine tweens the
    /// enlarged card to.
    /// </summary>
    public Vector2 bigDisplayCardPos;
    public float bigDisplayCardSize;
    BasicCardUI _movableCard;
    /// <summary>
    /// Lazily built proxy reused for every album-card drag: created from the card UI prefab on
    /// first access, parented to this menu, and put on the "Hand" sorting layer and layer 20.
    /// </summary>
    public BasicCardUI movableCard
    {
        get
        {
            // Unity's overloaded == also treats a destroyed object as null, so a destroyed proxy
            // is rebuilt here.
            if (_movableCard == null)
            {
                _movableCard = Instantiate(playerData.cardUiPrefab.Load() as BasicCardUI);
                _movableCard.transform.SetParent(transform);
                _movableCard.SetSortingLayer("Hand");
                _movableCard.SetLayer(20);
            }
            return _movableCard;
        }
    }

    /// <summary>
    /// Created from viewDeckManagerPrefab on the first OnClickViewDeck and reused after that.
    /// </summary>
    ViewDeckManager viewDeckManager;
    [DelayedAssetType(typeof(ViewDeckManager))]
    public DelayedAsset viewDeckManagerPrefab;

    [DelayedAssetType(typeof(TutorialPointer))]
    public DelayedAsset pointerPrefab;
    /// <summary>
    /// Created on the first DeckFullTipShow and reused after that.
    /// </summary>
    TutorialPointer pointer;
    public Transform pointerStartPosition;

    /// <summary>
    /// Working deck that drags change; CheckFinishEdit copies it into playerData.currentPlayerDeck
    /// and customDecks.
    /// </summary>
    CardDeck temporaryEditableDeck;
    /// <summary>
    /// Set by CreateNewDeck and ClickDuplicateDeck. It stops SetTemporaryDeck from overwriting the
    /// new deck, makes CheckFinishEdit append instead of replace, and forces an upload attempt. It
    /// is cleared after a save or a discard.
    /// </summary>
    bool creatingNewDeck = false;
    /// <summary>
    /// True while RejectDraggedCard tweens the proxy back; ClickEditDeck and ClickAllDecks ignore
    /// clicks meanwhile.
    /// </summary>
    bool animFlag = false;
    bool showingTipsFlag = false;
    /// <summary>
    /// Set by adds, removals and name edits. Together with creatingNewDeck it decides whether
    /// CheckFinishEdit uploads, and it is cleared only after a successful upload.
    /// </summary>
    bool changesMadeFlag = false;

    bool draggingCardFlag = false;
    AlbumCard draggedCard;
    /// <summary>
    /// Position and scale the album card had when the drag started; RejectDraggedCard tweens the
    /// proxy back to them.
    /// </summary>
    Vector2 draggedCardOriginalPos;
    Vector2 draggedCardOriginalScale;

    bool draggingListItemFlag = false;
    CardListItemScript draggedItem;

    /// <summary>
    /// World position of the last press, stored by ClickedListItem. Both drag starters wait until
    /// the pointer has moved at least 0.8 world units horizontally from it.
    /// </summary>
    Vector3 clickedItemPos;

    CardsAndDeckMenuManager parentManager;

    public CanvasGroup[] canvases;

    /// <summary>
    /// Returns null while playerData is unset.
    /// </summary>
    public VarsGlobal globalVars
    {
        get
        {
            if (playerData != null)
                return playerData.globalVars;
            return null;
        }
    }

    #region available heroes
    /// <summary>
    /// Concatenates the per-army lists in the order Enum.GetValues yields the armies, so the result
    /// is grouped by army and each group is sorted by rarity.
    /// </summary>
    public List<RawCardScript> GetAvailableHeroes()
    {
        List<RawCardScript> totalAvailableHeroes = new List<RawCardScript>();
        foreach (CardArmy army in System.Enum.GetValues(typeof(CardArmy)))
        {
            var armyAvailableHeroes = GetAvailableHeroesArmy(army);
            for (int i = 0; i < armyAvailableHeroes.Count; i++)
                totalAvailableHeroes.Add(armyAvailableHeroes[i]);
        }

        return totalAvailableHeroes;
    }

    /// <summary>
    /// Filters owned heroes by the army of their card script.
    /// </summary>
    private List<RawCardScript> GetAvailableHeroesArmy(CardArmy army)
    {
        List<RawCardScript> availableHeroes = new List<RawCardScript>();
        for (int i = 0; i < playerData.ownedCardsCollection.ownedHeroes.Count; i++)
        {
            if (playerData.ownedCardsCollection.ownedHeroes[i].cardScript.cardArmy != army)
                continue;

            availableHeroes.Add(playerData.ownedCardsCollection.ownedHeroes[i].cardScript);
        }

        // List.Sort is not stable, so heroes of equal rarity may come out in any order.
        availableHeroes.Sort((a, b) => { return a.cardRarity.CompareTo(b.cardRarity); });
        return availableHeroes;
    }
    #endregion

    public bool popupOpenFlag { get; set; }
    public bool editingDeckFlag { get; private set; }
    public bool changedDeckFlag { get; set; }

    /// <summary>
    /// Hides the drag proxies, big display and popup, then enters edit mode with a fresh copy of
    /// the current deck. It also clears the popup and changed-deck flags and starts the
    /// collection-button check.
    /// </summary>
    public override void SetupMenu()
    {
        menuTitle.SetTerm("MainMenu/MainButtons/ButtonLabel/Deck");

        GameMenuManager.currentScene = CurrentScene.DeckMenu;
        // Reading movableCard here also creates the proxy if it does not exist yet.
        movableCard.gameObject.SetActive(false);
        movableListItem.gameObject.SetActive(false);
        bigCardDisplay.gameObject.SetActive(false);
        completeDeckPopup.gameObject.SetActive(false);

        // Runs before changedDeckFlag is reset, so a pending deck change still reaches
        // playerData.UpdateCurrentDeck inside MoveToEditDeck.
        MoveToEditDeck();

        popupOpenFlag = false;
        changedDeckFlag = false;

        StartCoroutine(SetCollectionButton());
    }

    public void SetParentManager(CardsAndDeckMenuManager manager)
    {
        parentManager = manager;
    }

    /// <summary>
    /// Lighter re-entry than SetupMenu: it skips hiding the proxies and the collection-button
    /// check, and it leaves changedDeckFlag for MoveToEditDeck to act on.
    /// </summary>
    public void SetupMenuPost()
    {
        menuTitle.SetTerm("MainMenu/MainButtons/ButtonLabel/Deck");
        GameMenuManager.currentScene = CurrentScene.DeckMenu;
        MoveToEditDeck();
        popupOpenFlag = false;
    }

    public void CloseChooseAndOpenDeckList()
    {
        deckListManager.CloseChooseAndOpenDeckList();
    }

    #region show details
    /// <summary>
    /// Logs an error and stops for a null card or card data. While a popup or tip is showing it
    /// ignores the click; otherwise it plays the select sound and starts the enlarge animation.
    /// </summary>
    public void BigDisplayCard(AlbumCard card)
    {
        if (card == null || card.rawCardData == null)
        {
            CustomDebug.LogError("Trying to BigDisplayCard but card == null? " + (card == null));
            return;
        }
        CustomDebug.Log("Called BigDisplayCard " + card.cardName);

        //if popup open or tips showing, ignore click
        if (popupOpenFlag | showingTipsFlag)
            return;

        PlaySound(DeckSounds.SelectItem);
        StartCoroutine(BigDisplayCardRoutine(card));

    }
    /// <summary>
    /// Waits one frame, clears the "new" marker on the owned card, then starts the big card at the
    /// clicked card's position and scale 1. Over 0.2 s it tweens to bigDisplayCardPos and
    /// bigDisplayCardSize with OutBack overshoot, and the description appears only when the scale
    /// tween completes. The last log runs as soon as the tweens start, not when they end.
    /// </summary>
    IEnumerator BigDisplayCardRoutine(AlbumCard card)
    {
        CustomDebug.Log("starting coroutine to show bigDisplay for card " + card.cardName);
        float timeToMove = 0.2f;
        yield return 1;
        // Find returns null for a card the player does not own, and its new flags are then left
        // untouched.
        var ownedCard = playerData.ownedCardsCollection.ownedCards.Find(x => x.cardScript == card.rawCardData);
        if(ownedCard != null) {
            ownedCard.isNewCard = false;
            ownedCard.cardScript.isNew = false; 
            card.newText.SetActive(false);
        }
        menuShade.SwitchShade(true, true);
        bigCardDisplay.transform.localScale = Vector3.one;
        bigCardDisplay.transform.position = card.transform.position;

        bigCardDisplay.cardUi.SetRawCardData(card.rawCardData, cardSprites);
        bigCardDisplay.PrepareDisplay(card.numCopies);
        bigCardDisplay.gameObject.SetActive(true);
        CustomDebug.Log("Finished preparing bigDisplayCard");

        bigCardDisplay.transform.DOMove(bigDisplayCardPos, timeToMove).SetEase(Ease.OutBack);
        bigCardDisplay.transform.DOScale(Vector3.one * bigDisplayCardSize, timeToMove).SetEase(Ease.OutBack).OnComplete(ShowDisplayCardDescription);
        CustomDebug.Log("Finished moving bigDisplayCard into position");
    }

    void ShowDisplayCardDescription()
    {
        bigCardDisplay.FinishDisplaying();
    }
    #endregion

    #region drag and drop
    /// <summary>
    /// Returns true only when a drag really starts. The preconditions are: edit mode, no popup or
    /// tip, fewer copies in the deck than the player owns, and enough horizontal movement. For
    /// example, with 2 owned and 2 in the deck it returns false. With the press at x=-3.0, the
    /// pointer at -2.5 gives 0.5 &lt; 0.8 and no drag, while -2.1 gives 0.9 and the drag starts.
    /// </summary>
    public bool DraggingLibraryCard(AlbumCard card, Vector3 touchPosition)
    {
        if (popupOpenFlag)
            return false;
        if (!editingDeckFlag | showingTipsFlag)
            return false;
        if (temporaryEditableDeck.CardCopiesInDeck(card.rawCardData) >= card.numCopies)
            return false;

        if (Mathf.Abs(manager.mainCamera.ScreenToWorldPoint(touchPosition).x - clickedItemPos.x) < 0.8f)
            return false;

        CustomDebug.Log("Start dragging card: " + card.cardName);
        // The proxy copies the card's transform and keeps it as the return target for a rejected
        // drop.
        movableCard.transform.position = card.transform.position;
        draggedCardOriginalPos = movableCard.transform.position;
        movableCard.transform.localScale = card.transform.localScale;
        draggedCardOriginalScale = movableCard.transform.localScale;

        movableCard.SetRawCardData(card.rawCardData, cardSprites);
        movableCard.gameObject.SetActive(true);
        movableCard.transform.DOScale(Vector3.one * 1.05f, 0.15f).SetEase(Ease.OutSine);

        // Starting a drag closes any open big display and its shade.
        menuShade.SwitchShade(false);
        bigCardDisplay.gameObject.SetActive(false);
        draggingCardFlag = true;
        draggedCard = card;
        return true;
    }

    public void ClickedListItem(Vector3 touchPosition)
    {
        clickedItemPos = manager.mainCamera.ScreenToWorldPoint(touchPosition);
    }

    /// <summary>
    /// Same gating as DraggingLibraryCard, but rows without a rawCard can't be dragged. The proxy
    /// always shows one copy. The source row is tinted and list scrolling stays off until release.
    /// </summary>
    public bool DraggingListItem(CardListItemScript listItem, Vector3 touchPosition)
    {
        if (popupOpenFlag)
            return false;
        if (!editingDeckFlag | showingTipsFlag)
            return false;
        if (listItem.rawCard == null)
        {
            return false;
        }
        if (Mathf.Abs(manager.mainCamera.ScreenToWorldPoint(touchPosition).x - clickedItemPos.x) < 0.8f)
            return false;

        CustomDebug.Log("Start dragging item from list " + listItem.rawCard.cardName);
        movableListItem.transform.position = listItem.transform.position;
        movableListItem.transform.localScale = listItem.transform.localScale;

        movableListItem.SetupCard(listItem.rawCard, 1, cardSprites, listItem.rawCard.cardType == CardTypeOptions.Hero);
        movableListItem.gameObject.SetActive(true);
        movableListItem.transform.DOScale(Vector3.one * 1.1f, 0.2f);

        movableListItem.beingDraggedFlag = true;
        draggingListItemFlag = true;
        draggedItem = listItem;
        listItem.BeingDeleted(listItemBeingDeletedColor);

        cardListHolder.EnableListScroll(false);
        return true;
    }

    /// <summary>
    /// Converts the touch position to world space each frame. While button 0 is held, the active
    /// proxy follows it; on the first frame without the button, the drop is resolved.
    /// </summary>
    void Update()
    {
        Vector3 convertedScreenPos = manager.mainCamera.ScreenToWorldPoint(TouchInputManager.touchPosition);
        Vector2 worldPosVector2 = new Vector2(convertedScreenPos.x, convertedScreenPos.y);

        if (draggingCardFlag)
        {
            if (Input.GetMouseButton(0))
            {
                // Assigning a Vector2 to position sets z to 0.
                movableCard.transform.position = worldPosVector2;
            }
            else
            {
                // Flags are cleared first, so the drop is handled exactly once.
                draggingCardFlag = false;
                draggedCard.beingDraggedFlag = false;
                //if released over listTransform, success!!
                if (PosInCardListArea(worldPosVector2))
                {
                    CustomDebug.Log("Adding " + draggedCard.cardName + " to deck");
                    //check that the new card fits in the deck
                    bool legalAdd = true;
                    // Heroes skip the copy and slot checks, and AddHero alone decides whether they
                    // are accepted.
                    bool addingHero = movableCard.rawCardData.cardType == CardTypeOptions.Hero;

                    // The copy limit depends on rarity. If the limit for a rarity is 3 and the
                    // deck already holds 3, the card animates back to the album.
                    if (!addingHero && temporaryEditableDeck.CardCopiesInDeck(movableCard.rawCardData) >= GameStaticData.GetMaxCopiesInDeck(movableCard.rawCardData.cardRarity))
                    {//max copies
                        CustomDebug.Log("Max copies of " + draggedCard.cardName + " already in deck, rejecting it");
                        UpdateSelectedDeck(temporaryEditableDeck, movableCard.rawCardData);
                        legalAdd = false;
                        StartCoroutine(RejectDraggedCard());
                    }

                    if (!addingHero && temporaryEditableDeck.EmptySlotsCount() == 0)
                    {//too many cards
                        CustomDebug.Log("Deck full, rejecting new card");
                        deckHeader.HighlightCardCountText();
                        DeckFullTipShow();
                        legalAdd = false;
                        StartCoroutine(RejectDraggedCard());
                    }

                    if (legalAdd)
                    {
                        // Add returns false on refusal, and the card then animates back instead of
                        // staying in the deck.
                        bool operationResult = addingHero ? temporaryEditableDeck.AddHero(movableCard.rawCardData) : temporaryEditableDeck.AddCard(movableCard.rawCardData);

                        if (operationResult)
                        {
                            // On success the proxy is simply hidden, because the refreshed list
                            // now shows the card.
                            UpdateSelectedDeck(temporaryEditableDeck, movableCard.rawCardData);
                            movableCard.gameObject.SetActive(false);
                        }
                        else
                        {
                            CustomDebug.Log("Rejecting card " + draggedCard.cardName + " from deck for unknown reason");
                            StartCoroutine(RejectDraggedCard());
                        }
                    }
                }
                else
                {//return card to library
                    StartCoroutine(RejectDraggedCard());
                }
            }
        }

        // On release, scrolling is re-enabled and the proxy hidden. A drop outside the list
        // removes one copy; a drop inside redisplays the unchanged deck so the tinted row is
        // redrawn.
        if (draggingListItemFlag)
        {
            if (Input.GetMouseButton(0))
            {
                movableListItem.transform.position = worldPosVector2;
            }
            else
            {
                draggingListItemFlag = false;
                draggedItem.beingDraggedFlag = false;
                cardListHolder.EnableListScroll(true);
                movableListItem.gameObject.SetActive(false);

                if (!PosInCardListArea(worldPosVector2))
                {//removed a card from a deck
                    StartCoroutine(RemoveDraggedListItem());
                }
                else
                    UpdateSelectedDeck(temporaryEditableDeck);
            }
        }


        // Escape closes the big display first, or else dismisses the complete-deck popup. It is
        // ignored while the blocking overlay spins.
        if (Input.GetKeyDown(KeyCode.Escape) && !blockingOverlay.isSpinning)
        {
            if (bigCardDisplay.isActiveAndEnabled)
            {
                ClickCloseBigDisplay();
            }
            else if (completeDeckPopup.isActiveAndEnabled)
            {
                ClickContinueEditing();
            }
        }
    }
    #endregion

    #region tips
    /// <summary>
    /// Shows the localized deck-full tip and a click-and-drag pointer from pointerStartPosition
    /// with a (5, 0) offset. The pointer is created once on the "OverElements" sorting layer, and
    /// StopPointer ends its animation 5 s later.
    /// </summary>
    void DeckFullTipShow()
    {
        manager.ShowMenuTipPopup(I2.Loc.LocalizationManager.GetTranslation("MenuDeck/Tip/DeckFull"));

        if (pointer == null)
        {
            pointer = Instantiate(pointerPrefab.Load() as TutorialPointer);
            pointer.transform.parent = transform;
            GameStaticData.SetSortingLayerRecursively(pointer.gameObject, "OverElements");
        }
        pointer.gameObject.SetActive(true);
        pointer.StartPointer(TutorialPointerActions.clickAndDrag, pointerStartPosition, new Vector2(5f, 0f), PointerRelativePos.left);
        StartCoroutine(StopPointer());
    }

    IEnumerator StopPointer()
    {
        yield return new WaitForSeconds(5f);
        if (pointer != null)
            pointer.StopAnim();
    }
    #endregion

    /// <summary>
    /// Passes a null newCard, so a plain refresh never sets changesMadeFlag.
    /// </summary>
    public void UpdateSelectedDeck(CardDeck deckToDisplay)
    {
        UpdateSelectedDeck(deckToDisplay, null);
    }

    /// <summary>
    /// Refreshes the list, header and album. The album always reflects temporaryEditableDeck, even
    /// when another deck is displayed, as in ClickDiscardChanges.
    /// </summary>
    void UpdateSelectedDeck(CardDeck deckToDisplay, RawCardScript newCard)
    {
        cardListHolder.DisplayDeckInfo(deckToDisplay, newCard);

        deckHeader.deckData = deckToDisplay;
        cardAlbum.UpdateCardsInDeck(true, temporaryEditableDeck);

        if (newCard != null)
            changesMadeFlag = true;
    }

    /// <summary>
    /// An empty or null name falls back to the localized default. The deck starts with no cards,
    /// and ClickEditDeck, with creatingNewDeck set, keeps this deck instead of copying the current
    /// one. If ClickEditDeck returns early because of an animation or tip, the deck is stored but
    /// the view does not switch.
    /// </summary>
    public void CreateNewDeck(RawCardScript deckHero, string deckName)
    {
        creatingNewDeck = true;

        string totalDeckName = deckName;
        if (string.IsNullOrEmpty(totalDeckName))
            totalDeckName = I2.Loc.LocalizationManager.GetTranslation("MenuDeck/HUD/NewDeck");

        temporaryEditableDeck = new CardDeck(totalDeckName, deckHero, new List<RawCardScript>());
        ClickEditDeck();
    }

    public void ClickCloseBigDisplay()
    {
        menuShade.SwitchShade(false);
        bigCardDisplay.gameObject.SetActive(false);
    }

    /// <summary>
    /// The callback runs at once when not editing or when the save finishes without an upload, and
    /// after the upload result when one starts. If the deck is incomplete, it is parked on the
    /// popup so ClickDiscardChanges can run it.
    /// </summary>
    public void ClickBack(System.Action callback)
    {
        CheckFinishEdit((result) =>
        {
            if (result)
            {
                editingDeckFlag = false;
                callback();
            }
            else
            {
                completeDeckPopup.resultCallback = callback;
            }
        });
    }

    public void ClickEditDeck()
    {
        if (animFlag || showingTipsFlag)
            return;

        MoveToEditDeck();
    }

    /// <summary>
    /// Builds the working deck from currentPlayerDeck and copies its deckId, so CheckFinishEdit
    /// treats it as the same deck. While creatingNewDeck is set, the new deck is kept.
    /// </summary>
    public void SetTemporaryDeck()
    {
        if (!creatingNewDeck)
        {
            temporaryEditableDeck = new CardDeck(playerData.currentPlayerDeck.deckName, playerData.currentPlayerDeck);
            temporaryEditableDeck.deckId = playerData.currentPlayerDeck.deckId;
        }
    }

    /// <summary>
    /// SetTemporaryDeck must run before the album display because DisplayDeckAlbum reads the
    /// working deck's hero army.
    /// </summary>
    void MoveToEditDeck()
    {
        cardAlbum.gameObject.SetActive(true);
        AllDecksButton.pressedState = false;
        AllDecksButton.inactiveState = false;
        AllDecksButton.transform.parent.gameObject.SetActive(true);

        SetTemporaryDeck();
        editingDeckFlag = true;
        cardAlbum.DisplayDeckAlbum(temporaryEditableDeck.deckHero.cardArmy, cardSprites);
        cardAlbum.UpdateCardsInDeck(true, temporaryEditableDeck);
        // When the deck already holds every owned card, the All Decks button is made inactive.
        if (UsingAllcollection())
            AllDecksButton.inactiveState = true;

        deckListManager.gameObject.SetActive(false);
        cardAlbum.gameObject.SetActive(true);
        cardListHolder.gameObject.SetActive(true);
        UpdateSelectedDeck(temporaryEditableDeck);

        // Consumes a pending deck change by pushing the current deck through
        // playerData.UpdateCurrentDeck.
        if (changedDeckFlag)
        {
            playerData.UpdateCurrentDeck();
            changedDeckFlag = false;
        }
    }

    /// <summary>
    /// Hides the collection button when the player only owns cards of the three listed armies.
    /// Otherwise it shows the button and, if its tip is unseen, waits 0.3 s before showing the tip
    /// and highlight.
    /// </summary>
    IEnumerator SetCollectionButton()
    {
        if (OwnedJustInitialArmy())
        {
            CollectionButtonObject.SetActive(false);
        }
        else
        {
            CollectionButtonObject.SetActive(true);
            if (!manager.SeenTip("CollectionButton", playerData.tipsData.menusViewed))
            {
                yield return new WaitForSeconds(0.3f);
                manager.ShowCollectionButtonTip();
                HighlightCollectionButton();
            }
        }
    }

    DG.Tweening.Tweener collectionButtonHighlight;
    /// <summary>
    /// Fades the highlight from alpha 1 to 0 over 0.2 s with 20 yoyo loops, which is 10 blinks in
    /// about 4 s. It then restores alpha 1 and hides the highlight.
    /// </summary>
    public void HighlightCollectionButton()
    {
        CustomDebug.Log("HighlightCollectionButton");
        CollectionButton.pressedSpriteLight.gameObject.SetActive(true);
        CollectionButton.pressedSpriteLight.SetSpriteAlpha(1f);

        collectionButtonHighlight = CollectionButton.pressedSpriteLight.DOFade(0f, 0.2f)
            .SetLoops(20, LoopType.Yoyo).SetEase(Ease.InOutSine).OnComplete(() =>
            {
                CollectionButton.pressedSpriteLight.SetSpriteAlpha(1f);
                CollectionButton.pressedSpriteLight.gameObject.SetActive(false);
            });
    }

    /// <summary>
    /// Switches to the deck list only when CheckFinishEdit reports true. An incomplete deck leaves
    /// the popup open and the view unchanged.
    /// </summary>
    public void ClickAllDecks()
    {
        if (animFlag || showingTipsFlag)
            return;

        CheckFinishEdit((result) =>
        {
            if (result)
            {
                deckListManager.gameObject.SetActive(true);
                cardAlbum.gameObject.SetActive(false);
                cardListHolder.gameObject.SetActive(false);
                AllDecksButton.pressedState = true;
                AllDecksButton.transform.parent.gameObject.SetActive(false);
                editingDeckFlag = false;
                deckListManager.DisplayDeckCollection();
            }
        });
    }

    #region view deck
    /// <summary>
    /// Shows the read-only view of the working deck, creating the view manager at the menu's origin
    /// on first use.
    /// </summary>
    public void OnClickViewDeck()
    {
        if (viewDeckManager == null)
        {
            viewDeckManager = Instantiate(viewDeckManagerPrefab.Load() as ViewDeckManager);
            viewDeckManager.transform.parent = transform;
            viewDeckManager.transform.localPosition = Vector3.zero;
        }
        viewDeckManager.SetViewDeckData(gameObject, ViewDeckManager.ViewDeckOrigin.Collection, temporaryEditableDeck, cardSprites);
        SetDeckViewVisible(true);
    }
    public void OnClickDeckBack()
    {
        SetDeckViewVisible(false);
    }
    /// <summary>
    /// Toggles between the album/list and the deck view. The title is written directly as the deck
    /// name while the view is shown and returns to the localized term on back.
    /// </summary>
    void SetDeckViewVisible(bool value)
    {
        cardAlbum.gameObject.SetActive(!value);
        cardListHolder.gameObject.SetActive(!value);
        viewDeckManager.gameObject.SetActive(value);
        AllDecksButton.transform.parent.gameObject.SetActive(!value);
        parentManager.upperMask.SetActive(!value);

        if (value)
            manager.menuTitle.GetComponent<TMPro.TextMeshPro>().text = temporaryEditableDeck.deckName;
        else
            manager.menuTitle.SetTerm("MainMenu/MainButtons/ButtonLabel/Deck");
    }

    public void ShareDeck() {
        playerData.ShareScreenPicture(I2.Loc.LocalizationManager.GetTranslation("Sharing/FullDeckView"), ShareLocation.deck);
    }

    #endregion

    /// <summary>
    /// Shows the saved current deck and leaves edit mode. The next MoveToEditDeck copies a fresh
    /// working deck because creatingNewDeck is now false. Finally it runs any callback parked by
    /// ClickBack.
    /// </summary>
    public void ClickDiscardChanges()
    {
        UpdateSelectedDeck(playerData.currentPlayerDeck);

        editingDeckFlag = false;
        creatingNewDeck = false;
        CustomDebug.Log("deckBeingEdited changed to currentPlayerDeck; now has " + temporaryEditableDeck.CardCount());
        completeDeckPopup.gameObject.SetActive(false);
        manager.BlockRaycasts(true);
        menuShade.SwitchShade(false);
        popupOpenFlag = false;

        if(completeDeckPopup.resultCallback != null)
            completeDeckPopup.resultCallback();
    }

    #region save edited deck
    /// <summary>
    /// True only when the player owns fewer distinct cards with copies than the deck size and every
    /// one of them is in the working deck. For example, with deckSize 30 and 12 owned cards all
    /// present, it returns true; with 30 owned cards it returns false at once. Contains checks
    /// presence, not copy counts.
    /// </summary>
    bool UsingAllcollection()
    {
        bool usingAllCollection = true;

        var ownedCards = new List<OwnedCard>();
        for (int i = 0; i < playerData.ownedCardsCollection.ownedCards.Count; i++)
        {
            if (playerData.ownedCardsCollection.ownedCards[i].numberOfCopies > 0)
                ownedCards.Add(playerData.ownedCardsCollection.ownedCards[i]);
        }

        if (ownedCards.Count < globalVars.deckSize)
        {
            for (int i = 0; i < ownedCards.Count; i++)
            {
                if (!temporaryEditableDeck.cardLibrary.Contains(ownedCards[i].cardScript))
                {
                    usingAllCollection = false;
                    break;
                }
            }
        }
        else
            return false;

        return usingAllCollection;
    }

    /// <summary>
    /// True when every owned card with copies belongs to one of the three listed armies, and also
    /// when the player owns none.
    /// </summary>
    bool OwnedJustInitialArmy()
    {
        var ownedCards = new List<OwnedCard>();
        for (int i = 0; i < playerData.ownedCardsCollection.ownedCards.Count; i++)
        {
            if (playerData.ownedCardsCollection.ownedCards[i].numberOfCopies > 0)
                ownedCards.Add(playerData.ownedCardsCollection.ownedCards[i]);
        }
        for (int i = 0; i < ownedCards.Count; i++)
        {
            if (ownedCards[i].cardScript.cardArmy != CardArmy.SonsOfHorus && 
                ownedCards[i].cardScript.cardArmy != CardArmy.ImperialArmy && 
                ownedCards[i].cardScript.cardArmy != CardArmy.Chaos)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Not editing means success at once. An incomplete deck (no hero, or fewer than deckSize
    /// cards) is accepted only if it has a hero and uses the whole collection. For example, 25 of
    /// 30 cards with a hero passes when the player owns exactly those 25 distinct cards; otherwise
    /// the popup opens and false is reported.
    /// </summary>
    private void CheckFinishEdit(System.Action<bool> callback)
    {
        if (!editingDeckFlag)
        {
            callback(true);
            return;
        }

        //if deck not properly complete, show complete deck popup
        if (temporaryEditableDeck.deckHero == null || temporaryEditableDeck.CardCount() < globalVars.deckSize)
        {//unlock popup
            if (temporaryEditableDeck.deckHero == null || !UsingAllcollection())
            {
                CustomDebug.Log("Trying to exit edit mode with unfinished deck!!");
                completeDeckPopup.gameObject.SetActive(true);
                completeDeckPopup.SetUncompleteText(temporaryEditableDeck.deckHero == null);

                manager.BlockRaycasts(false);
                menuShade.SwitchShade(true, true);
                popupOpenFlag = true;
                callback(false);
                return;
            }
        }

        CustomDebug.Log("Save changes to deck");
        temporaryEditableDeck.syncedToServer = false;
        temporaryEditableDeck.lastEditTime = System.DateTime.Now; //updates modify date
        // The saved name comes from the list's name text, so renames made there are kept.
        temporaryEditableDeck.deckName = cardListHolder.deckNameText.text;

        if (!creatingNewDeck) {
            CustomDebug.Log("Replacing custom deck");
            // Replaces the current deck's slot in customDecks, or appends when the current deck is
            // not in the list and IndexOf returns -1.
            var index = playerData.customDecks.IndexOf(playerData.currentPlayerDeck);
            if (index >= 0 && index < playerData.customDecks.Count)
            {
                playerData.customDecks[index] = temporaryEditableDeck;
            }
            else
            {
                playerData.customDecks.Add(temporaryEditableDeck);
            }
        }
        else
            playerData.customDecks.Add(temporaryEditableDeck);

        // Ids are compared before currentPlayerDeck is reassigned on the next line.
        bool changedDecks = playerData.currentPlayerDeck.deckId != temporaryEditableDeck.deckId;
        playerData.currentPlayerDeck = temporaryEditableDeck;
        if (changedDecks || changedDeckFlag)
        {
            playerData.UpdateCurrentDeck();
            CustomDebug.Log("currentPlayerDeck updated");
            changedDeckFlag = false;
        }

        // An upload starts only for changed or new decks when logged in, and the callback then
        // waits for it. The callback reports true even when the upload fails; changesMadeFlag then
        // stays set, so the next exit uploads again.
        bool uploadStarted = false;
        //upload saved deck if player logged in and changes were made
        if (changesMadeFlag || creatingNewDeck)
        {
            if (playerData.IsLoggedIn)
            {
                uploadStarted = true;
                CustomDebug.Log("Starting deck upload");
                blockingOverlay.StartSpinning();
                playerData.UploadUnsyncedDeck(temporaryEditableDeck, (result, error) =>
                {
                    if (result)
                    {
                        CustomDebug.Log("Finished deck upload successfully");
                        changesMadeFlag = false;
                        //upload succeeded or already synced, good!
                    }
                    else
                    {
                        CustomDebug.Log("Finished deck upload with errors");
                        CustomDebug.LogError(error.ErrorMessage);
                        //something went wrong while uploading deck
                    }
                    creatingNewDeck = false;
                    blockingOverlay.StopSpinning();
                    callback(true);
                });
            }
        }

        // Without an upload the callback runs at once, before creatingNewDeck is cleared.
        if (!uploadStarted)
        {
            CustomDebug.Log("Finished deck, skipping upload");
            callback(true);
            creatingNewDeck = false;
        }
    }
    #endregion

    /// <summary>
    /// Closes the complete-deck popup and keeps all edits. Any parked callback stays on the popup.
    /// </summary>
    public void ClickContinueEditing()
    {
        completeDeckPopup.gameObject.SetActive(false);
        manager.BlockRaycasts(true);
        menuShade.SwitchShade(false, true);
        popupOpenFlag = false;
    }

    #region delete deck
    /// <summary>
    /// Refuses when only one custom deck remains. Otherwise it asks for confirmation and restores
    /// raycasts whatever the answer.
    /// </summary>
    public void ClickDeleteDeck()
    {
        CustomDebug.Log("ClickDeleteDeck, editingDeckFlag = " + editingDeckFlag);
        if (playerData.customDecks.Count <= 1)
        {
            CustomDebug.Log("Cant remove all decks");
            return;
        }

        manager.BlockRaycasts(false);
        manager.DisplayConfirmationMessage(I2.Loc.LocalizationManager.GetTermTranslation("MenuDeck/HUD/DeleteDeckCheck"), (ok) => {
            manager.BlockRaycasts(true);
            if (ok)
                AcceptDeleteDeck();
        });
    }

    /// <summary>
    /// The local list changes only after the server delete reports success. The first remaining
    /// deck then becomes current and is shown. The failure callback only logs.
    /// </summary>
    void AcceptDeleteDeck()
    {
        blockingOverlay.StartSpinning();
        playerData.DeleteDeck(playerData.currentPlayerDeck, (result) =>
        {
            blockingOverlay.StopSpinning();
            if (result)
            {
                playerData.customDecks.Remove(playerData.currentPlayerDeck);
                playerData.currentPlayerDeck = playerData.customDecks[0];
                UpdateSelectedDeck(playerData.currentPlayerDeck);
                temporaryEditableDeck = playerData.currentPlayerDeck;
                deckListManager.DisplayDeckCollection();
            }
        }, () =>
        {
            blockingOverlay.StopSpinning();
            CustomDebug.LogError("Failed to delete deck");
        });
    }

    /// <summary>
    /// Puts the menu in edit mode with changes pending, so leaving goes through the save and upload
    /// path.
    /// </summary>
    public void SetEditingDeckname()
    {
        editingDeckFlag = true;
        changesMadeFlag = true;
    }

    #endregion

    #region sounds
    /// <summary>
    /// Only SelectItem maps to a clip. Any other value logs an error and plays nothing, so the
    /// clickEmptyGround start value is never played.
    /// </summary>
    public void PlaySound(DeckSounds deckSound)
    {
        if (!GameStaticData.soundFxOn || soundCollection == null || buttonAudioSource == null)
            return;

        SoundAsset selectedSound = soundCollection.clickEmptyGround;
        switch (deckSound)
        {
            case DeckSounds.SelectItem:
                selectedSound = soundCollection.selectItem;
                break;
            default:
                CustomDebug.LogError("deckSound not found " + deckSound);
                return;
        }

        if (selectedSound != null) {
            CustomDebug.Log("Playing sound " + deckSound);
            buttonAudioSource.PlayOneShot(selectedSound.clip, selectedSound.volume);
        } else {
            CustomDebug.Log("Can't find sound file for deckSound " + deckSound);
        }
    }
    #endregion

    void FinishedAnim() { animFlag = false; }

    /// <summary>
    /// The list area in world space is x ≤ -1 and y ≤ 4.5. For example, (-2, 3) is inside and (0,
    /// 3) is outside.
    /// </summary>
    bool PosInCardListArea(Vector2 pos)
    {//detect if inside card list, return false if outside
        if (pos.x > -1f)
            return false;
        if (pos.y > 4.5f)
            return false;
        return true;
    }

    /// <summary>
    /// Tweens the proxy back over 0.1 s, polls animFlag every 0.05 s until the tween completes,
    /// then hides the proxy.
    /// </summary>
    IEnumerator RejectDraggedCard()
    {
        float timeToMoveBack = 0.1f;
        animFlag = true;
        movableCard.transform.DOMove(draggedCardOriginalPos, timeToMoveBack);
        movableCard.transform.DOScale(draggedCardOriginalScale, timeToMoveBack).OnComplete(FinishedAnim);
        while (animFlag)
            yield return new WaitForSeconds(0.05f);

        movableCard.gameObject.SetActive(false);
    }

    /// <summary>
    /// Removes one copy of the proxy's card. If the source row held a single copy, it fades out and
    /// the list refresh waits for it; otherwise the refresh is immediate.
    /// </summary>
    IEnumerator RemoveDraggedListItem()
    {
        temporaryEditableDeck.RemoveCard(movableListItem.rawCard);
        changesMadeFlag = true;
        CustomDebug.Log("Removed " + movableListItem.rawCard.cardName + " from deck");

        if (draggedItem != null && draggedItem.numberOfCopies <= 1)
        {
            draggedItem.ShowBeingRemoved(timeToFade);
            yield return new WaitForSeconds(timeToFade * 1.5f);
        }
        UpdateSelectedDeck(temporaryEditableDeck);
    }


    /// <summary>
    /// Appends the localized copy suffix to the name and copies the card list into a new List, so
    /// edits to the duplicate leave the original's list alone. The hero is shared.
    /// </summary>
    public void ClickDuplicateDeck()
    {
        creatingNewDeck = true;
        string duplicateName = playerData.currentPlayerDeck.deckName + I2.Loc.LocalizationManager.GetTranslation("MenuDeck/DeckName/Copy");
        List<RawCardScript> cardLibrary = new List<RawCardScript>();
        for (int i = 0; i < playerData.currentPlayerDeck.cardLibrary.Count; i++)
            cardLibrary.Add(playerData.currentPlayerDeck.cardLibrary[i]);

        temporaryEditableDeck = new CardDeck(duplicateName, 
            playerData.currentPlayerDeck.deckHero, 
            cardLibrary);
        ClickEditDeck();
    }

    /// <summary>
    /// Fixed answers for ICardMenuManager: this menu is always the album and never shows all cards.
    /// </summary>
    public bool IsInAlbum()
    {
        return true;
    }

    public bool ShowAllCards()
    {
        return false;
    }

    public bool isShowingMiniDescription()
    {
        return cardAlbum.showingMiniDescription;
    }
}
