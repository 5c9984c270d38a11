/*
 * Drives the collection screen: it shows the album for one army at a time, switches between owned
 * and all cards, and enlarges a tapped card in a separate display. SetupMenu resets the screen to
 * the current deck hero's army with the owned filter on, and SetupMenuAfterAnims then highlights
 * the matching army button. Army and filter clicks do nothing while the menu manager reports that
 * a popup is open; otherwise they update selectedArmy or selectedOwned and ask cardAlbum to
 * redraw. BigDisplayCard plays a sound and starts a coroutine that clears the card's new flags,
 * shades the menu and tweens bigCardDisplay from the card's position to a fixed position and size,
 * then shows the description when the scale tween finishes.
 */
using System.Collections;
using TMPro;
using DG.Tweening;
using UnityEngine;

public class CollectionmenuManager : BaseMenu, ICardMenuManager
{
    public DisplayCard bigCardDisplay;
    public Vector2 bigDisplayCardPos;
    public float bigDisplayCardSize;

    public Shade menuShade;
    public AudioSource buttonAudioSource;

    public CardCollectionManager cardAlbum;

    public ClickButtonNavigationSwitchableInt[] armyButtons;

    public ClickButtonNavigationSwitchable ownedButton;
    public ClickButtonNavigationSwitchable allButton;

    public TextMeshPro ownedText;
    public TextMeshPro allText;

    public GameObject[] cardsObjects;
    public GameObject[] heroesObjects;

    public CanvasGroup[] canvases;

    public CardsAndDeckMenuManager deckManager { get; set; }

    /// <summary>
    /// Army whose album is shown; SetCurrentTitle also reads it to build the title term.
    /// </summary>
    private CardArmy selectedArmy;
    /// <summary>
    /// True while only owned cards are shown; ShowAllCards reports the inverse to the album.
    /// </summary>
    private bool selectedOwned;

    public override void SetupMenu()
    {
        GameMenuManager.currentScene = CurrentScene.CollectionMenu;

        SetAllCardsButtons(true);

        bigCardDisplay.gameObject.SetActive(false);

        selectedArmy = playerData.currentPlayerDeck.deckHero.cardArmy;

        selectedOwned = true;

        cardAlbum.DisplayDeckAlbum(selectedArmy, cardSprites);
    }


    public void SetupMenuPost()
    {
        GameMenuManager.currentScene = CurrentScene.CollectionMenu;
    }

    /// <summary>
    /// With true, ownedButton stays active and ownedText is at full alpha, while allButton is
    /// hidden and allText is dimmed to 0.5; false swaps the two sides.
    /// </summary>
    private void SetAllCardsButtons(bool value)
    {
        ownedButton.gameObject.SetActive(value);
        allButton.gameObject.SetActive(!value);

        SupportMethods.SetTextAlpha(ownedText, value ? 1f : 0.5f);
        SupportMethods.SetTextAlpha(allText, value ? 0.5f : 1f);
    }

    public override void SetupMenuAfterAnims()
    {
        setArmyButton(playerData.currentPlayerDeck.deckHero.cardArmy);
    }

    public void ClickEditDeck()
    {
        if (deckManager != null)
        {
            deckManager.ClickCardsDeck();
        }
    }

    /// <summary>
    /// Resets every army button to full alpha and unpressed, then dims to 0.2 and presses each
    /// button whose messageParam equals the army's integer value.
    /// </summary>
    private void setArmyButton(CardArmy cardArmy)
    {
        for (int i = 0; i < armyButtons.Length; i++)
        {
            armyButtons[i].SetElementAlpha(1, 0);
            armyButtons[i].pressedState = false;
            if (armyButtons[i].messageParam == (int)cardArmy)
            {
                armyButtons[i].SetElementAlpha(0.2f, 0);
                armyButtons[i].pressedState = true;
            }
        }
        // The title term ends with the enum member's name.
        menuTitle.SetTerm("MainMenu/Collection/ArmyName/" + cardArmy);
    }
    public void OnClickArmy(int param)
    {
        if (!manager.CanOpenNewPopup("Can't select army because popup is open"))
        {
            return;
        }
        CardArmy cardArmy = (CardArmy)param;
        selectedArmy = cardArmy;
        setArmyButton(cardArmy);
        cardAlbum.DisplayDeckAlbum(cardArmy, cardSprites);
    }

    public void SetCurrentTitle()
    {
        manager.menuTitle.SetTerm("MainMenu/General/ArmyName/" + selectedArmy);
    }

    public void OnClickAll()
    {
        if (!manager.CanOpenNewPopup("Can't navigate to all cards cause popup is open"))
        {
            return;
        }
        SetAllCardsButtons(false);
        selectedOwned = false;
        // The album redraws with the new filter, and ShowAllCards reports the same state from now
        // on.
        cardAlbum.ToggleOwnedCards(selectedOwned);
    }

    public void OnClickOwned()
    {
        if (!manager.CanOpenNewPopup("Can't navigate to owned cards cause popup is open"))
        {
            return;
        }
        SetAllCardsButtons(true);
        selectedOwned = true;
        cardAlbum.ToggleOwnedCards(selectedOwned);
    }

    public void BigDisplayCard(AlbumCard card)
    {
        // Rejects a null card or a card without raw data; the log only shows which of the two
        // cases it was.
        if (card == null || card.rawCardData == null)
        {
            CustomDebug.LogError("Trying to BigDisplayCard but card == null? " + (card == null));
            return;
        }

        CustomDebug.Log("Called BigDisplayCard " + card.cardName);
        PlaySound(DeckSounds.SelectItem);
        StartCoroutine(BigDisplayCardRoutine(card));
    }

    public void PlaySound(DeckSounds deckSound)
    {
        if (!GameStaticData.soundFxOn || soundCollection == null || buttonAudioSource == null)
        {
            return;
        }
        // clickEmptyGround is only a starting value: every case other than SelectItem returns
        // before playback, so selectItem is the only clip this method can play.
        SoundAsset clip = soundCollection.clickEmptyGround;

        switch (deckSound)
        {
            case DeckSounds.SelectItem:
                clip = soundCollection.selectItem;
                break;
            default:
                CustomDebug.LogError("deckSound not found " + deckSound);
                return;
        }

        if (clip != null)
        {
            CustomDebug.Log("Playing sound " + deckSound);
            buttonAudioSource.PlayOneShot(clip.clip, clip.volume);
        }
        else
        {
            CustomDebug.Log("Can't find sound file for deckSound " + deckSound);
        }
    }

    private IEnumerator BigDisplayCardRoutine(AlbumCard card)
    {
        CustomDebug.Log("starting coroutine to show bigDisplay for card " + card.cardName);
        float timeToMove = 0.2f;

        // Waits one frame before touching the owned collection and starting the tweens.
        yield return null;
        // Matches by reference on the raw card data; a card the player doesn't own skips the
        // clearing of its new flags.
        OwnedCard ownedCard = playerData.ownedCardsCollection.ownedCards.Find(x => x.cardScript == card.rawCardData);
        if (ownedCard != null)
        {
            ownedCard.isNewCard = false;
            ownedCard.cardScript.isNew = false;
            card.newText.SetActive(false);
        }

        menuShade.SwitchShade(true);

        // Resets the scale and starts at the tapped card's world position, so the tween grows the
        // card out of its album slot.
        bigCardDisplay.transform.localScale = Vector3.one;
        bigCardDisplay.transform.position = card.transform.position;

        bigCardDisplay.cardUi.SetRawCardData(card.rawCardData, cardSprites, false);
        bigCardDisplay.PrepareDisplay(card.numCopies);
        bigCardDisplay.cardUi.HideDescription();
        bigCardDisplay.gameObject.SetActive(true);

        CustomDebug.Log("Finished preparing bigDisplayCard");

        // Both tweens run for 0.2 s with linear easing. Only the scale tween's completion reveals
        // the description, and the coroutine ends at once without waiting for either tween.
        bigCardDisplay.transform.DOMove(bigDisplayCardPos, timeToMove).SetEase(Ease.Linear);
        bigCardDisplay.transform.DOScale(Vector3.one * bigDisplayCardSize, timeToMove).SetEase(Ease.Linear)
            .OnComplete(ShowDisplayCardDescription);

        CustomDebug.Log("Finished moving bigDisplayCard into position");
    }

    private void ShowDisplayCardDescription()
    {
        bigCardDisplay.FinishDisplaying();
    }

    public void ClickCloseBigDisplay()
    {
        // Hides the display at once, with no reverse tween.
        menuShade.SwitchShade(false, false);
        bigCardDisplay.gameObject.SetActive(false);
    }

    /// <summary>
    /// These interface members are fixed here: dragging and the in-album check always return false,
    /// and list clicks do nothing.
    /// </summary>
    public bool DraggingLibraryCard(AlbumCard albumCard, Vector3 touchPosition)
    {
        return false;
    }
    public void ClickedListItem(Vector3 touchPosition)
    {

    }

    public bool IsInAlbum()
    {
        return false;
    }

    public bool ShowAllCards()
    {
        return !selectedOwned;
    }

    public bool isShowingMiniDescription()
    {
        return cardAlbum.showingMiniDescription;
    }
}
