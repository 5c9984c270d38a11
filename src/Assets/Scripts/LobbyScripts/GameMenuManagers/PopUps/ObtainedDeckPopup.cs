/*
 * Shows a deck the player has just obtained: its name, hero, army sprite, cardback and a card list
 * drawn by a ViewDeckManager that is created once and reused. When the deck comes from the shop,
 * the cardback replaces the hero and the gems summed from reward changes are shown if nonzero.
 * Closing is allowed at once for shop decks, otherwise only after a timed delay.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

public class ObtainedDeckPopup : PopupMenu
{
    private GameMenuManager manager;
    public TextMeshPro warlordnameText;
    public SpriteRenderer deckHeroImage;
    public SpriteRenderer deckArmyImage;
    public SpriteRenderer deckCardbackImage;
    public SpriteRenderer[] deckCardbackImages;
    public GameObject deckHeroObj;
    public TextMeshPro changedCardsText;
    /// <summary>
    /// Loaded and instantiated on the first Setup only; later Setup calls reuse that instance.
    /// </summary>
    [DelayedAssetType(typeof(ViewDeckManager))]
    public DelayedAsset deckViewManagerPrefab = null;
    public Vector3 viewDeckPosition;
    public float viewDeckSize;

    private ViewDeckManager currentdeckViewManager;
    private PrebuiltDeck currentDeckSelected;
    /// <summary>
    /// Gate for ClickClosePopup; set true directly for shop decks or by the delayed AllowClosing
    /// call.
    /// </summary>
    private bool canBeClosed;
    
    public void Setup(GameMenuManager mgr, PrebuiltDeck deck, bool fromShop, System.Collections.Generic.List<ObtainableItemReward> rewards)
    {
        this.manager = mgr;
        System.Collections.Generic.List<RawCardScript> listCards = new System.Collections.Generic.List<RawCardScript>();
        listCards.AddRange(deck.GetCardLibrary(mgr.playerData.fullCardCollection));

        // Shop decks show the cardback image, other decks show the hero object; exactly one of the
        // two is active.
        deckHeroObj.SetActive(!fromShop);
        deckCardbackImage.gameObject.SetActive(fromShop);
        CosmeticItem currentCardback = this.manager.playerData.GetCosmeticItem(deck.cardbackId);
        // A cardback id with no matching cosmetic leaves every cardback renderer without a sprite.
        deckCardbackImage.sprite = currentCardback != null ? currentCardback.cosmeticSprite : null;
        for (int i = 0; i < deckCardbackImages.Length; i++)
        {
            deckCardbackImages[i].sprite = currentCardback != null ? currentCardback.cosmeticSprite : null;
        }
        this.currentDeckSelected = deck;
        this.warlordnameText.text = LocalizationManager.GetTranslation("MenuDeck/DeckName/" + currentDeckSelected.deckId);
        this.deckHeroImage.sprite = currentDeckSelected.deckHero.cardSprite;
        this.deckArmyImage.sprite = manager.cardSprites.GetCardOverSprite(currentDeckSelected.deckHero);

        CardDeck parsedDeck = new CardDeck(currentDeckSelected, mgr.playerData.fullCardCollection);

        // Only created once; position and scale are applied at creation and not reset on later
        // Setup calls.
        if (currentdeckViewManager == null)
        {
            currentdeckViewManager = Instantiate(deckViewManagerPrefab.Load() as ViewDeckManager);
            currentdeckViewManager.transform.SetParent(this.transform);
            currentdeckViewManager.transform.localPosition = viewDeckPosition;
            currentdeckViewManager.transform.localScale = viewDeckSize * Vector3.one;
        }

        currentdeckViewManager.SetViewDeckData(this.manager.gameObject, ViewDeckManager.ViewDeckOrigin.Shop, parsedDeck, manager.cardSprites);

        // Sums changedAmount over all rewards; e.g. amounts 3 and 5 give "+8"; a null list gives 0
        // and hides the text.
        int changed = 0;
        if (rewards != null)
        {
            for(int i = 0; i < rewards.Count; i++)
            {
                changed += rewards[i].changedAmount;
            }
        }

        changedCardsText.text = LocalizationManager.GetTranslation("MainMenu/General/AlreadyOwnedDeck") + "\n+" + changed + " <sprite name=Gems>";
        changedCardsText.gameObject.SetActive(fromShop && changed != 0);

        if (fromShop)
        {
            canBeClosed = true;
        }
        else
        {
            // Invoke looks the method up by its name string and counts the delay in seconds, so
            // renaming AllowClosing would silently stop the popup from ever closing.
            Invoke("AllowClosing", GameStaticData.TimeToClosePopups);
        }
    }

    private void AllowClosing()
    {
        canBeClosed = true;
    }
    
    public void ClickClosePopup()
    {
        if (!canBeClosed) return;
        manager.CloseObtainedDeckpopup();
    }
    
}
