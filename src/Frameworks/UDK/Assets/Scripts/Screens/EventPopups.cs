/*
 * Two popups for a timed event. Each is set up from the event data and the player's event data,
 * and reports the player's choice back to the EventActiveUI that owns it. SelectEventDeck either
 * lets the player pick one of three prebuilt decks or, if a deck id is already stored, shows that
 * deck with its faction and warlord. In both cases a deck view is created once and refreshed on
 * every choice. SelectEventWarlord offers four heroes, two per faction, and previews the selected
 * one in a card UI built on the first refresh. In both popups the option buttons mark the current
 * choice by making it inactive, and the confirm button disables itself before sending the choice.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

//Popup to select the event deck
public class SelectEventDeck : PopupMenu
{
    /// <summary>
    /// Receives the choice; its own manager field supplies player data, card sprites and popup
    /// closing.
    /// </summary>
    private EventActiveUI manager;

    /// <summary>
    /// Loaded and instantiated once, in RefreshDecks, the first time a deck view is needed.
    /// </summary>
    [DelayedAssetType (typeof(ViewDeckManager))]
    public DelayedAsset deckViewManagerPrefab;
    public Vector3 viewDeckPosition;
    public float viewDeckSize;
    private ViewDeckManager currentdeckViewManager;

    public GameObject selectObj; 
    public GameObject okObj;

    public ClickButtonNavigationSwitchable selectButton;
    public ClickButtonNavigationSwitchable okButton;

    public SpriteRenderer factionSpriteOwn;
    public GameObject selectDeckHolder;
    public TextMeshPro titleText;
    public TextMeshPro deckText;

    public TextMeshPro deck1;
    public TextMeshPro deck2;
    public TextMeshPro deck3;
    public ClickButtonNavigationSwitchableInt deck1Button;
    public ClickButtonNavigationSwitchableInt deck2Button;
    public ClickButtonNavigationSwitchableInt deck3Button;

    public GameObject warlordHolder;
    public SpriteRenderer warlordImage;

    /// <summary>
    /// Starts as the player's stored deck id, where an empty string means none has been chosen yet.
    /// </summary>
    private string currentDeckSelected;
    /// <summary>
    /// Filled only when no deck is stored; in the stored-deck case it stays empty.
    /// </summary>
    private List<PrebuiltDeck> availableDecks;

    //Setup options for the select the event deck popup
    public void Setup(EventActiveUI manager, TimedEventMainData eventData, PlayerTimedEventData playerEventData)
    {
        this.manager = manager;

        //if player has the own faction
        bool isOwnFaction1 = this.manager.manager.playerData.GetHeroFaction(playerEventData.PlayerHeroId);
        if(isOwnFaction1)
        {
            factionSpriteOwn.sprite = this.manager.manager.cardSprites.GetCardOverSpriteEventArmy(eventData.faction1Data.FactionArmy);
        }
        else
        {
            factionSpriteOwn.sprite = this.manager.manager.cardSprites.GetCardOverSpriteEventArmy(eventData.faction2Data.FactionArmy);
        }
        currentDeckSelected = playerEventData.PlayerDeckId;

        //if no deck selected setup deck selector
        selectObj.SetActive(currentDeckSelected == string.Empty);
        okObj.SetActive(currentDeckSelected != string.Empty);
        selectDeckHolder.SetActive(currentDeckSelected == string.Empty);
        factionSpriteOwn.gameObject.SetActive(currentDeckSelected != string.Empty);
        warlordHolder.SetActive(currentDeckSelected != string.Empty);
        titleText.gameObject.SetActive(currentDeckSelected == string.Empty);
        deckText.gameObject.SetActive(currentDeckSelected != string.Empty);

        //store available decks
        availableDecks = new List<PrebuiltDeck>();
        if (currentDeckSelected == string.Empty)
        {
            titleText.text = I2.Loc.LocalizationManager.GetTranslation("MainMenu/Events/SelectDeck");
            for(int i = 0; i < playerEventData.SelectableDecks.Count; i++)
            {
                availableDecks.Add(this.manager.manager.playerData.GetClosedDeckById(playerEventData.SelectableDecks[i]));
            }

            // Preselects the first deck. The three labels read indices 0 to 2, so SelectableDecks
            // needs at least three entries.
            currentDeckSelected = availableDecks[0].deckId;
            deck1.text = I2.Loc.LocalizationManager.GetTranslation("MenuDeck/ClosedDeck/" + availableDecks[0].deckId);
            deck2.text = I2.Loc.LocalizationManager.GetTranslation("MenuDeck/ClosedDeck/" + availableDecks[1].deckId);
            deck3.text = I2.Loc.LocalizationManager.GetTranslation("MenuDeck/ClosedDeck/" + availableDecks[2].deckId);
        }
        else
        {
            deckText.text = I2.Loc.LocalizationManager.GetTranslation("MenuDeck/ClosedDeck/" + currentDeckSelected);
            warlordImage.sprite = this.manager.manager.playerData.GetEventHeroCard(eventData, playerEventData.PlayerHeroId).eventHeroSprite;
        }

        // Runs in both layouts; in the stored-deck layout it only shows that deck.
        RefreshDecks();
    }

    //refresh decks in this popup
    private void RefreshDecks()
    {
        //refresh deck buttons for selection
        if(availableDecks.Count > 0)
        {
            // The button of the deck being shown becomes inactive. For example, after
            // OnClickOption(1), deck2Button is inactive and the other two are active.
            deck1Button.inactiveState = currentDeckSelected == availableDecks[0].deckId;
            deck2Button.inactiveState = currentDeckSelected == availableDecks[1].deckId;
            deck3Button.inactiveState = currentDeckSelected == availableDecks[2].deckId;
        }

        //get deck data
        CardDeck deck = new CardDeck(this.manager.manager.playerData.GetClosedDeckById(currentDeckSelected), this.manager.manager.playerData.fullCardCollection);

        //refresh deck view
        if (currentdeckViewManager == null)
        {
            currentdeckViewManager = Instantiate(deckViewManagerPrefab.Load() as ViewDeckManager);
            // Parented under the popup, so the position is local to it and the scale is a uniform
            // viewDeckSize.
            currentdeckViewManager.transform.SetParent(this.transform);
            currentdeckViewManager.transform.localPosition = viewDeckPosition;
            currentdeckViewManager.transform.localScale = viewDeckSize * Vector3.one;
        }

        currentdeckViewManager.SetViewDeckData(this.manager.gameObject, ViewDeckManager.ViewDeckOrigin.Event, deck, this.manager.manager.cardSprites);
    }

    //click to select deck
    public void OnClickOption(int option)
    {
        // option is a button index from 0 to 2, in the same order as availableDecks.
        currentDeckSelected = availableDecks[option].deckId;
        RefreshDecks();
    }

    //when select clicked, send to the manager the selected deck
    public void OnSelectClick()
    {
        // Disabled before sending, so the choice is sent only once from this button.
        selectButton.inactiveState = true;
        manager.SelectDeck(currentDeckSelected);
    }

    //click ok and close, no anymore options
    public void OnOkClick()
    {
        // Closing goes through the main manager's coroutine, passing this popup.
        StartCoroutine(manager.manager.ClosePopup(this));
    }
}

//Popup to select event warlord
public class SelectEventWarlord : PopupMenu
{
    public TextMeshPro warlord1;
    public TextMeshPro warlord2;
    public TextMeshPro warlord3;
    public TextMeshPro warlord4;
    public ClickButtonNavigationSwitchableInt warlord1Button;
    public ClickButtonNavigationSwitchableInt warlord2Button;
    public ClickButtonNavigationSwitchableInt warlord3Button;
    public ClickButtonNavigationSwitchableInt warlord4Button;
    public ClickButtonNavigationSwitchable selectButton;

    /// <summary>
    /// Each array needs at least two renderers, and both get the same faction army sprite.
    /// </summary>
    public SpriteRenderer[] faction1Sprite;
    public SpriteRenderer[] faction2Sprite;

    public float cardUiSize;
    public Vector3 cardUiPosition;

    private EventActiveUI manager;
    private List<RawCardScript> heroesF1;
    private List<RawCardScript> heroesF2;
    private RawCardScript heroSelected;
    private BasicCardUI cardUI;

    //setup the options for the warlrd select
    public void Setup(EventActiveUI manager, TimedEventMainData eventData, PlayerTimedEventData playerEventData)
    {
        this.manager = manager;

        faction1Sprite[0].sprite = manager.manager.cardSprites.GetCardOverSpriteEventArmy(eventData.faction1Data.FactionArmy);
        faction1Sprite[1].sprite = manager.manager.cardSprites.GetCardOverSpriteEventArmy(eventData.faction1Data.FactionArmy);
        faction2Sprite[0].sprite = manager.manager.cardSprites.GetCardOverSpriteEventArmy(eventData.faction2Data.FactionArmy);
        faction2Sprite[1].sprite = manager.manager.cardSprites.GetCardOverSpriteEventArmy(eventData.faction2Data.FactionArmy);

        heroesF1 = new List<RawCardScript>();
        heroesF2 = new List<RawCardScript>();

        // SelectableHeroes indices 0 and 1 fill faction 1 and indices 2 and 3 fill faction 2, so
        // at least four entries are needed.
        heroesF1.Add(manager.manager.playerData.GetEventHeroCard(eventData, playerEventData.SelectableHeroes[0]));
        heroesF1.Add(manager.manager.playerData.GetEventHeroCard(eventData, playerEventData.SelectableHeroes[1]));

        heroesF2.Add(manager.manager.playerData.GetEventHeroCard(eventData, playerEventData.SelectableHeroes[2]));
        heroesF2.Add(manager.manager.playerData.GetEventHeroCard(eventData, playerEventData.SelectableHeroes[3]));

        warlord1.text = heroesF1[0].GetLocalizedCardName();
        warlord2.text = heroesF1[1].GetLocalizedCardName();
        warlord3.text = heroesF2[0].GetLocalizedCardName();
        warlord4.text = heroesF2[1].GetLocalizedCardName();

        // Preselects the first hero of faction 1.
        heroSelected = heroesF1[0];

        RefreshButtonsAndUi();
    }

    //refresh warlords buttons and UI
    private void RefreshButtonsAndUi()
    {
        // Compares RawCardScript references, so only the selected hero's button goes inactive.
        warlord1Button.inactiveState = heroSelected == heroesF1[0];
        warlord2Button.inactiveState = heroSelected == heroesF1[1];
        warlord3Button.inactiveState = heroSelected == heroesF2[0];
        warlord4Button.inactiveState = heroSelected == heroesF2[1];

        // The card preview is created on the first refresh, parented to the popup, and scaled
        // uniformly by cardUiSize.
        if(cardUI == null)
        {
            cardUI = Instantiate(manager.manager.playerData.cardUiPrefab.Load() as BasicCardUI);
            cardUI.gameObject.transform.parent = this.gameObject.transform;
            cardUI.gameObject.transform.localScale = new Vector3(cardUiSize, cardUiSize, cardUiSize);
            cardUI.gameObject.transform.localPosition = cardUiPosition;
        }
        // Shows the selected hero's card with its description hidden.
        cardUI.SetRawCardData(heroSelected, manager.manager.cardSprites, false);
        cardUI.ShowDescriptionInmediate(false);
        cardUI.SetSortingLayer("GameFX"); //to avoid overlapping with the popup
    }

    //when clicked option, select and refresh info
    public void OnClickOption(int option)
    {
        // Options 0 to 3 map to the warlord1 to warlord4 buttons. Any other value keeps the
        // current hero but still refreshes.
        switch(option)
        {
            case 0:
                heroSelected = heroesF1[0];
                break;
            case 1:
                heroSelected = heroesF1[1];
                break;
            case 2:
                heroSelected = heroesF2[0];
                break;
            case 3:
                heroSelected = heroesF2[1];
                break;
            default:
                break;
        }

        RefreshButtonsAndUi();
    }

    //click select send data to the manager
    public void OnOkClick()
    {
        // Disabled so that the warlord is sent once.
        selectButton.inactiveState = true;
        manager.SelectWarlord(heroSelected);
    }
}
