/*
 * Builds and drives the deck-editing card list: one row for the deck hero, then one row per
 * distinct card with its copy count, ordered by mana cost. DisplayDeckInfo stores the deck and
 * rebuilds the rows. Rebuilding also starts a scroll tween when the newly added card is in the
 * list. Rows call back into this holder for clicks and drags, which it forwards to the manager. A
 * single lazily created enlarged card preview is shown or hidden through DisplayCard. The
 * deck-name input field writes its text back to the stored deck when editing ends.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardListHolder : MonoBehaviour, CardListHolderBase
{
    public CardsMenuManager manager;
    public RectTransform listTransform;
    public ScrollRect scrollerTransform;
    public GameObject cardListItemPrefab;
    public GameObject cardsSlots;
    public TextMeshPro dragCardsText;
    public TextMeshPro deckNameText;
    public TMP_InputField deckNameInputField;

    private BasicCardUI _cardToDisplay;
    /// <summary>
    /// Created on first access, not in the inspector, so Start's access makes sure the preview
    /// exists, hidden, before any DisplayCard call.
    /// </summary>
    public BasicCardUI cardToDisplay
    {
        get
        {
            if (_cardToDisplay == null)
            {
                _cardToDisplay = Instantiate((manager.playerData.cardUiPrefab.Load() as BasicCardUI));
                _cardToDisplay.transform.SetParent(transform);
                _cardToDisplay.transform.localScale = 1.6f*Vector3.one;
                _cardToDisplay.transform.position = new Vector2(-1f, 0);
                _cardToDisplay.SetSortingLayer("Hand");
                _cardToDisplay.SetLayer(20);
            }
            return _cardToDisplay;
        }
    }
    private CardDeck cardDeck;
    private List<GameObject> itemList;
    private List<GameObject> itemDeckList;
    /// <summary>
    /// Vertical distance between rows in list-local units; the list height and the highlight scroll
    /// bounds both use it.
    /// </summary>
    private float ySeparation = 0.65f;
    private float yOffset = -0.4f;

    private bool _showDeckInfo;
    public bool showDeckInfo
    {
        get
        {
            return _showDeckInfo;
        }
        set
        {
            CustomDebug.Log("Setting showDeckInfo to "+value);
            _showDeckInfo = value;
        }
    }

    void Start()
    {
        showDeckInfo = false;
        cardToDisplay.gameObject.SetActive(false);
        if (dragCardsText != null)
        {
            dragCardsText.gameObject.SetActive(false);  
        }
        if (deckNameInputField != null)
        {
            // The lambda ignores its argument's role: StopDeckNameEditInput reads the field's text
            // directly.
            deckNameInputField.onEndEdit.AddListener(delegate (string value) {StopDeckNameEditInput(value);} );
        }
    }

    /// <summary>
    /// Must run before OnDeckNameChange, OnDeckNameEndEdit or StopDeckNameEditInput are useful,
    /// since they read the stored deck.
    /// </summary>
    public void DisplayDeckInfo(CardDeck cardDeck, RawCardScript newCard)
    {
        deckNameInputField.text = cardDeck.deckName;
        deckNameText.text = cardDeck.deckName;
        this.cardDeck = cardDeck;
        DisplayCardList(cardDeck, newCard);
    }

    void DisplayCardList(CardDeck cardDeck, RawCardScript newCard)
    {
        cardsSlots.SetActive(true);
        scrollerTransform.gameObject.SetActive(true);
        CustomDebug.Log("DisplayCardList for deck "+cardDeck.deckName+", primary army "+cardDeck.deckArmy);
        // Clearing first also resets itemList, so index 0 is always the hero row and card row i
        // sits at index i+1.
        ClearList();
        GameObject item = Instantiate(cardListItemPrefab);
        item.transform.parent = listTransform;
        item.transform.localPosition = new Vector3(0, yOffset, 0);
        CardListItemScript itemScript = item.GetComponent<CardListItemScript>();
        itemScript.SetupCard(cardDeck.deckHero, 1, manager.cardSprites, true);
        itemScript.cardListHolder = this;
        item.transform.localScale = Vector3.one;
        itemList.Add(item);
        List<CardListItemData> listOfItemData = CreateItemDataList(cardDeck.cardLibrary, cardDeck.deckArmy);

        float listWidth = listTransform.sizeDelta.x;
        // One slot per card entry plus the hero row, plus padding: three distinct cards give
        // (3+1)*0.65+0.5 = 3.1.
        float listHeight = (listOfItemData.Count+1)*ySeparation+0.5f;
        listTransform.sizeDelta = new Vector2(listWidth ,listHeight);

        CardListItemScript newItemScript = null;
        for (int i = 0; i < listOfItemData.Count; i++)
        {
            GameObject newItem = Instantiate(cardListItemPrefab);
            newItem.transform.parent = listTransform;
            // Rows step down from the hero at yOffset: first card at -1.05, second at -1.7, and so
            // on.
            newItem.transform.localPosition = new Vector3(0, yOffset - ySeparation * (1+i), 0);
            CardListItemScript newItemScript2 = newItem.GetComponent<CardListItemScript>();
            newItemScript2.SetupCard(listOfItemData[i].rawCard, listOfItemData[i].numberOfCopies, manager.cardSprites, false);
            newItemScript2.cardListHolder = this;

            itemList.Add(newItem);
            newItem.transform.localScale = Vector3.one;

            // Reference match against the card just added, so the coroutine can scroll to its row.
            if (listOfItemData[i].rawCard == newCard)
            {
                newItemScript = newItemScript2;
            }
        }
        if (newCard != null)
        {
            if (newItemScript != null)
            {
                StartCoroutine(HighlightItem(newItemScript));
            }
        }
        // The drag hint shows only for a deck with no cards at all.
        dragCardsText.gameObject.SetActive(cardDeck.cardLibrary.Count == 0);
    }
    /// <summary>
    /// Tweens the list so its local y falls between bounds derived from the row index. For index
    /// 10: minHeight = 4*0.65 = 2.6 and maxHeight = 9*0.65 = 5.85. A list at y 1.0 moves up to 2.6,
    /// and one at 7.0 moves down to 5.85. Both checks use the position read before any tween.
    /// </summary>
    IEnumerator HighlightItem(CardListItemScript itemToHighlight)
    {
        int indexOfItemToHighlight = itemList.IndexOf(itemToHighlight.gameObject);
        CustomDebug.Log("highlighting item "+indexOfItemToHighlight);
        float minHeight = Mathf.Max(0,indexOfItemToHighlight-6)*ySeparation;
        float maxHeight = Mathf.Max(0,indexOfItemToHighlight-1)*ySeparation;
        
        Vector2 scrollerLocalPos = listTransform.transform.localPosition;
        CustomDebug.Log("scrollerLocalPos: "+scrollerLocalPos + ", minHeight "+minHeight + ", maxHeight "+maxHeight);
        float timeToMove = 0.3f;
        if (scrollerLocalPos.y < minHeight)
        {
            listTransform.DOLocalMoveY(minHeight, timeToMove);
            yield return new WaitForSeconds(timeToMove);
        }
        if (scrollerLocalPos.y > maxHeight)
        {
            listTransform.DOLocalMoveY(maxHeight, timeToMove);
            yield return new WaitForSeconds(timeToMove);
        }
        else
        {
            yield return null;
        }
    }
    public void DisplayCard(RawCardScript card, bool displayY, float yPos)
    { 
        // Nothing changes when both the requested visibility and the card already match, so
        // repeated calls from the same row are cheap.
        if (displayY==cardToDisplay.gameObject.activeSelf && cardToDisplay.rawCardData==card)
        {
            return;
        }
        if (!displayY && !cardToDisplay.gameObject.activeSelf && cardToDisplay.rawCardData!=null && cardToDisplay.rawCardData==card)
        {
            return;
        }
        cardToDisplay.gameObject.SetActive(displayY);
        manager.menuShade.SwitchShade(displayY,displayY);
        if (displayY)
        {
            cardToDisplay.SetRawCardData(card, manager.cardSprites, false, false);
            cardToDisplay.HideDescription();
            float currentX = cardToDisplay.transform.position.x;
            // Clamped to [-2, 2]: a requested y of 3.5 places the preview at 2, keeping its height
            // in range while its x stays fixed.
            yPos = Mathf.Max(yPos, -2);
            yPos = Mathf.Min(yPos, 2);
            cardToDisplay.transform.position = new Vector2(currentX, yPos);
            // The description is hidden before positioning and shown again afterward, with the
            // card already at its final place.
            cardToDisplay.ShowDescription(false,true,null);
        }
    }

    public void EnableListScroll(bool enableScroll)
    {
        scrollerTransform.vertical = enableScroll;
        CustomDebug.Log("scrollerTransform asked to stop moving");
    }

    /// <summary>
    /// Flags the manager only when the typed text differs from the stored name; typing the same
    /// name back does not notify it.
    /// </summary>
    public void OnDeckNameChange()
    {
        if (cardDeck!=null)
        {
            if (deckNameInputField.text != cardDeck.deckName)
            {
                manager.SetEditingDeckname();
            }
        }
    }

    public void OnDeckNameEndEdit()
    {
        // An emptied field is refilled with the current deck name, so the label driven from Update
        // never goes blank.
        if (deckNameInputField.text == string.Empty)
        {
            deckNameInputField.text = cardDeck.deckName;
        }
    }

    void ClearList()
    {
        if (itemList!=null)
        {
            if (itemList.Count>0)
            {
                for (int i = 0; i < itemList.Count; i++)
                {
                    // Immediate destruction removes the old rows in the same frame the new ones
                    // are instantiated.
                    DestroyImmediate(itemList[i]);
                }
            }
        }
        itemList = new List<GameObject>();
        dragCardsText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Drops nulls, sorts by name, and keeps one entry per distinct card, with copies counted from
    /// the full list. [B, A, B, null] becomes A×1, B×2. The final OrderBy on mana cost is stable,
    /// so cards with equal cost stay in name order.
    /// </summary>
    List<CardListItemData> CreateItemDataList(List<RawCardScript> cardList, CardArmy mainArmy)
    {
        List<RawCardScript> filteredList = cardList.Where(x=>x!=null).ToList();
        List<RawCardScript> sortedRawDataList = new List<RawCardScript>();
        sortedRawDataList = filteredList.OrderBy(x => x.cardName).Distinct().ToList();
        List<CardListItemData> newItemDataList = new List<CardListItemData>();
        for (int i = 0; i < sortedRawDataList.Count; i++)
        {
            int copies = cardList.Count(n => n == sortedRawDataList[i]);
            newItemDataList.Add(new CardListItemData(sortedRawDataList[i], copies));
        }
        newItemDataList = newItemDataList.OrderBy(x=>x.adjustedManaCost).ToList();
        return newItemDataList;
    }

    public void StopDeckNameEditInput(string newDeckName)
    {
        // An empty field leaves the deck name unchanged.
        if (deckNameInputField.text.Length>0)
        {
            cardDeck.deckName = deckNameInputField.text;
            // The deck collection view is refreshed only while it is active, so it shows the new
            // name.
            if (manager.deckListManager.gameObject.activeSelf)
            {
                manager.deckListManager.DisplayDeckCollection();
            }
        }
    }

    public void ClickedListItem(Vector3 touchPosition)
    {
        manager.ClickedListItem(touchPosition);
    }

    public bool DraggingListItem(CardListItemScript item, Vector3 touchPosition)
    {
        return manager.DraggingListItem(item, touchPosition);
    }
    void Update()
    {
        // Mirrors the input text into the label every frame while the field is active, so the
        // label tracks typing before editing ends.
        if (deckNameInputField.gameObject.activeSelf)
        {
            deckNameText.text = deckNameInputField.text;
        }
    }

    public void FilterByMana(int currentManaFilter)
    {
    }
}
