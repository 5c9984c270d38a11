/*
 * Runs the deck-list screen: a grid of slots for the player's custom decks, one "new deck" slot,
 * and a warlord picker for creating a deck. DisplayDecks creates slot objects on demand up to
 * GameStaticData.totalCustomDecks and refreshes each one from playerData.customDecks, highlighting
 * the current deck and showing its cosmetics. Clicking a filled slot makes that deck current and
 * notifies CardsMenuManager. Clicking a slot past the filled range opens hero selection, and
 * choosing a warlord there returns to the list and asks the manager to create a deck for that
 * hero.
 */
using UnityEngine;
using System.Collections.Generic;

public class DeckListManager : MonoBehaviour
{
    public CardsMenuManager manager;
    public ClickButtonSwitchable DuplicateButton;
    public ClickButtonNavigationSwitchable EraseButton;

    public ViewHeroManager viewHeroManager;
    public GameObject decksObject;

    public RectTransform listTransform;
    private List<DeckHeaderScript> deckSlots = new List<DeckHeaderScript>();

    [DelayedAssetType(typeof(DeckHeaderScript))]
    public DelayedAsset deckHeaderPrefab;

    /// <summary>
    /// Read live from playerData on each access, so decks the manager adds or removes appear on the
    /// next DisplayDecks.
    /// </summary>
    private List<CardDeck> customDecks
    {
        get
        {
            return manager.playerData.customDecks;
        }
    }

    public void DisplayDeckCollection()
    {
        DisplayDecks();
    }

    /// <summary>
    /// slotClicked is the slot index that CreateDeckSlot set as the click parameter. An index below
    /// the deck count selects that deck; any other index, such as the new-deck slot, opens hero
    /// selection.
    /// </summary>
    public void ClickDeckSelectButton(int slotClicked)
    {
        if (slotClicked < customDecks.Count)
        {
            manager.changedDeckFlag = true;
            manager.playerData.currentPlayerDeck = customDecks[slotClicked];
            manager.UpdateSelectedDeck(manager.playerData.currentPlayerDeck);
            // Redraws so the highlight and cosmetics move to the newly selected deck.
            DisplayDecks();
            manager.SetTemporaryDeck();
        }
        else
        {
            ShowHeroSelection();
        }
    }

    public void ClickCloseChooseWarlord()
    {
        manager.menuTitle.SetTerm("MainMenu/MainButtons/ButtonLabel/Deck");
        manager.CloseChooseAndOpenDeckList();
    }

    public void ClickSelectWarlord()
    {
        // Does nothing until the picker reports it is ready, and logs and stops if no warlord is
        // current.
        if (!viewHeroManager.IsReady())
        {
            return;
        }
        if (viewHeroManager.GetCurrentWarlord() == null)
        {
            CustomDebug.LogError("No warlord available");
            return;
        }
        manager.menuTitle.SetTerm("MainMenu/MainButtons/ButtonLabel/Deck");
        manager.CloseChooseAndOpenDeckList();
        manager.CreateNewDeck(viewHeroManager.GetCurrentWarlord(), viewHeroManager.GetCurrentWarlord().GetLocalizedCardName());
    }

    private void ShowHeroSelection()
    {
        viewHeroManager.gameObject.SetActive(true);
        decksObject.gameObject.SetActive(false);
        viewHeroManager.manager = manager;
        viewHeroManager.DisplayViewHeroPopup(manager.GetAvailableHeroes(), manager.playerData.currentPlayerDeck.deckHero);
        viewHeroManager.SetLayer(20);
    }

    private void DisplayDecks()
    {
        // Reads customDecks[0], so at least one deck is expected here.
        CustomDebug.Log("DisplayDecks. Count " + customDecks.Count + ". First deck " + customDecks[0].deckName);
        for (int i = 0; i < GameStaticData.totalCustomDecks; i++)
        {
            // Each slot is created the first time it is needed and reused on later calls.
            if (deckSlots.Count <= i)
            {
                deckSlots.Add(CreateDeckSlot(i));
            }
            if (i < customDecks.Count)
            {
                deckSlots[i].DeckData = customDecks[i];
                deckSlots[i].SetArmy(manager.cardSprites.GetCardOverSprite(customDecks[i].deckHero));
                deckSlots[i].gameObject.SetActive(true);
                // Only the current deck's slot gets the background light.
                deckSlots[i].bgLight.gameObject.SetActive(customDecks[i] == manager.playerData.currentPlayerDeck);
                // Default scale for the hero art; a badge sprite below replaces it at 0.25.
                deckSlots[i].raceImage.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

                if (customDecks[i] == manager.playerData.currentPlayerDeck)
                {
                    // For the current deck, the badge and cardback come from ownedCosmetics,
                    // matched by uniqueId; an empty id keeps the hero art or leaves the cardback
                    // unchanged.
                    if (!string.IsNullOrEmpty(customDecks[i].badgeId))
                    {
                        CosmeticItem badgeData = manager.playerData.ownedCosmetics.Find(x => x.uniqueId == customDecks[i].badgeId);
                        deckSlots[i].SetArmy(badgeData.cosmeticSprite);
                        deckSlots[i].raceImage.transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
                    }
                    if (!string.IsNullOrEmpty(customDecks[i].cardbackId))
                    {
                        CosmeticItem cardback = manager.playerData.ownedCosmetics.Find(x => x.uniqueId == customDecks[i].cardbackId);
                        deckSlots[i].SetCardback(cardback.cosmeticSprite);
                    }
                }
                else
                {
                    // Decks that are not current lose any cardback animation.
                    deckSlots[i].RemoveCardbackAnimation();
                }

                deckSlots[i].SetMidVisible(true);
                deckSlots[i].SetLayer(i);
            }
            else
            {
                // The slot right after the last deck becomes the new-deck slot, and later slots
                // only have their middle part hidden. Example: with 3 decks and 6 slots, slot 3 is
                // the new-deck slot and slots 4 and 5 are hidden.
                if (i == customDecks.Count)
                {
                    deckSlots[i].DeckData = null;
                    deckSlots[i].SetAsNew();
                    deckSlots[i].gameObject.SetActive(true);
                    deckSlots[i].SetMidVisible(true);
                }
                else
                {
                    deckSlots[i].SetMidVisible(false);
                }
                deckSlots[i].RemoveCardbackAnimation();
                deckSlots[i].SetLayer(i);
            }
        }
        // The list height grows by 0.7 per slot, whatever the number of existing decks.
        listTransform.sizeDelta = new Vector2(listTransform.sizeDelta.x, GameStaticData.totalCustomDecks * 0.7f);
        // Duplicating is offered only while a free slot remains; erasing is disabled when one deck
        // or none is left.
        DuplicateButton.gameObject.SetActive(customDecks.Count < GameStaticData.totalCustomDecks);
        EraseButton.inactiveState = customDecks.Count <= 1;
    }

    private DeckHeaderScript CreateDeckSlot(int index)
    {
        // The prefab is loaded through DelayedAsset, and the click message targets this object
        // with the slot index as its parameter.
        DeckHeaderScript deckSlot = Instantiate(deckHeaderPrefab.Load() as DeckHeaderScript);
        deckSlot.clickMessage.messageParam = index;
        deckSlot.clickMessage.target = this.gameObject;
        deckSlot.clickMessage.clickAudioSource = manager.GetComponent<AudioSource>();
        deckSlot.transform.parent = listTransform;

        // Six slots per row, 2.6 apart horizontally and 3.4 apart between rows. For example, index
        // 7 gives 7 % 6 = 1 and 7 / 6 = 1, so x = 2.6 and y = -0.15 - 3.4 = -3.55.
        float xValue = ((index % 6) * 2.6f);
        float yValue = -0.15f + (index / 6) * -3.4f;
        deckSlot.transform.localPosition = new Vector3(xValue, yValue, 0f);

        return deckSlot;
    }

    public void CloseChooseAndOpenDeckList()
    {
        viewHeroManager.gameObject.SetActive(false);
        decksObject.gameObject.SetActive(true);
    }
}
