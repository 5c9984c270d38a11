/*
 * Shows one card in the album or deck view and passes touches to its manager. SetCardCopies caps
 * the owned count at the rarity's deck limit, and SetCardInDeck stores the deck count. Both then
 * redraw the badge through UpdateNumCopies, which picks either a blue in-deck plaque (with a
 * complete variant and localized caption) or a grey "xN" count. Touch down records the card's Y
 * position. A release opens the big view only if the card stayed within 0.05 units and no drag
 * began, and dragging an owned card asks the manager to start a library drag.
 */
using UnityEngine;
using I2.Loc;
using TMPro;

public class AlbumCard : MonoBehaviour
{
    public ICardMenuManager manager;
    public BasicCardUI cardUI { get; set; }
    public bool beingDraggedFlag { get; set; }
    public bool cardOwned { get; set; }
    public int numCopies { get; private set; }
    public int deckCopies { get; private set; }

    public SpriteRenderer bgGrey;
    public SpriteRenderer bgBlue;
    public SpriteRenderer inDeckPlaqueBlue;
    public SpriteRenderer inDeckPlaqueBlueComplete;
    public TextMeshPro inDeckText;
    public TextMeshPro maxCopiesText;

    public GameObject newText;

    public RawCardScript rawCardData
    {
        get { return this.cardUI.rawCardData; }
    }

    public string cardName
    {
        get { return this.cardUI.cardName; }
    }

    /// <summary>
    /// World Y at touch down, compared on release to tell a tap from a scroll of the list.
    /// </summary>
    private float posDownY;

    /// <summary>
    /// Deck limit for this card's rarity; it stays 0 until SetCardCopies runs, and UpdateNumCopies
    /// relies on it.
    /// </summary>
    private int maxCopies;

    public void SetRawCardData(RawCardScript card, CardSprites cardSprites, bool albumcard = false)
    {
        cardUI.SetRawCardData(card, cardSprites, albumcard, false);
    }

    public void SetSortingOrder(int newOrder)
    {
        cardUI.SetSortingOrder(newOrder);
        // Backgrounds sit 9 above the card and the count text 11 above, with the plaques at 6; for
        // example, order 100 gives plaques 106, backgrounds 109 and text 111.
        bgGrey.sortingOrder = newOrder + 9;
        bgBlue.sortingOrder = newOrder + 9;
        inDeckPlaqueBlue.sortingOrder = newOrder + 6;
        inDeckPlaqueBlueComplete.sortingOrder = newOrder + 6;
        inDeckText.sortingOrder = newOrder + 11;
    }

    public void SetSortingLayer(string layerName)
    {
        cardUI.SetSortingLayer(layerName);
    }

    public void SetCardCopies(int numCopies, int rarity)
    {
        maxCopies = GameStaticData.GetMaxCopiesInDeck(rarity);
        // For example, owning 5 of a card whose limit is 3 stores and shows 3.
        this.numCopies = numCopies > maxCopies ? maxCopies : numCopies;
        this.cardUI.cardLight.gameObject.SetActive(false);
        this.UpdateNumCopies();
    }

    public void SetCardInDeck(int numInDeck, Material fontMat)
    {
        this.deckCopies = numInDeck;
        this.UpdateNumCopies();
        this.cardUI.descText.gameObject.SetActive(false);
    }

    private void UpdateNumCopies()
    {
        // The blue layout applies only in album mode with at least one copy in the deck; every
        // other case falls to the grey owned-count layout.
        if (manager.IsInAlbum() && deckCopies > 0)
        {
            this.bgBlue.gameObject.SetActive(true);
            this.bgGrey.gameObject.SetActive(false);
            this.inDeckText.gameObject.SetActive(true);

            // Complete when the deck holds the limit or every owned copy. With a limit of 3,
            // owning 2 with both in the deck gives AllCopiesInDeck, and owning 5 (capped to 3)
            // with 3 in the deck gives MaxInDeck.
            if (this.deckCopies == maxCopies || this.deckCopies >= this.numCopies)
            {
                this.inDeckPlaqueBlue.gameObject.SetActive(false);
                this.inDeckPlaqueBlueComplete.gameObject.SetActive(true);
                this.inDeckText.gameObject.SetActive(this.cardUI.rawCardData.cardType != CardTypeOptions.Hero);
                this.inDeckText.gameObject.transform.localPosition = new Vector3(0f, -1.69f, 0f);
                Localize maxCopiesDesc = this.maxCopiesText.gameObject.GetComponent<Localize>();
                if (this.deckCopies == maxCopies)
                {
                    maxCopiesDesc.SetTerm("MenuDeck/HUD/MaxInDeck");
                }
                else
                {
                    maxCopiesDesc.SetTerm("MenuDeck/HUD/AllCopiesInDeck");
                }
                // The hero check runs last, so its term replaces either term above, and its count
                // text was hidden earlier.
                if (this.cardUI.rawCardData.cardType == CardTypeOptions.Hero)
                {
                    maxCopiesDesc.SetTerm("MenuDeck/HUD/Warlord");
                }
                maxCopiesDesc.gameObject.SetActive(true);
            }
            else
            {
                this.inDeckPlaqueBlue.gameObject.SetActive(true);
                this.inDeckPlaqueBlueComplete.gameObject.SetActive(false);

                this.inDeckText.gameObject.transform.localPosition = new Vector3(0f, -1.95f, 0f);
            }
            // Shows deck over owned, for example "2/3".
            this.inDeckText.text = this.deckCopies + "/" + this.numCopies;
        }
        else
        {
            this.bgBlue.gameObject.SetActive(false);
            this.bgGrey.gameObject.SetActive(true);
            this.inDeckText.text = "x" + this.numCopies;
            this.inDeckText.gameObject.transform.localPosition = new Vector3(0f, -1.9f, 0f);

            // One copy shows no "x1" unless outside album mode with all cards shown; zero copies
            // never show a count.
            this.inDeckText.gameObject.SetActive(this.numCopies > 1 || (this.numCopies > 0 && !manager.IsInAlbum() && manager.ShowAllCards()));
            this.inDeckPlaqueBlue.gameObject.SetActive(false);
            this.inDeckPlaqueBlueComplete.gameObject.SetActive(false);
        }
    }

    public void SetCardTransparency(float newAlpha)
    {
        cardUI.SetCardTransparency(newAlpha);
    }

    void OnTouchDown(Vector2 originalTouchPosition)
    {
        if (this.cardUI.cardLight != null)
        {
            this.cardUI.cardLight.gameObject.SetActive(true);
        }
        manager.ClickedListItem(originalTouchPosition);
        this.posDownY = transform.position.y;
    }

    void OnTouchUpAsButton(Vector2 originalTouchPosition)
    {
        if (this.rawCardData == null)
        {
            return;
        }
        if (!this.beingDraggedFlag)
        {
            // Both bounds must hold. A touch down at Y 1.00 opens the big view if released at 1.03
            // but not at 1.06, so a list that scrolled under the finger does not open it.
            if (this.posDownY + .05f > transform.position.y)
            {
                if (this.posDownY - .05f < transform.position.y)
                {
                    manager.BigDisplayCard(this);
                }
            }
        }

        if (this.cardUI.cardLight != null)
        {
            this.cardUI.cardLight.gameObject.SetActive(false);
        }
    }

    void OnTouchExit(Vector2 originalTouchPosition)
    {
        if (this.cardUI.cardLight != null)
        {
            this.cardUI.cardLight.gameObject.SetActive(false);
        }
    }

    void OnTouchDrag(Vector2 originalTouchPosition)
    {
        if (!this.beingDraggedFlag && this.cardOwned)
        {
            // If the manager declines, the flag stays false and later drag events ask again; once
            // it is true, a release no longer opens the big view.
            this.beingDraggedFlag = manager.DraggingLibraryCard(this, originalTouchPosition);
        }
    }
}
