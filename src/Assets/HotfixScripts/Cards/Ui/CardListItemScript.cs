/*
 * A Unity list row for a deck list: SetupCard fills in the name, mana cost and copy count, and a
 * warlord row uses a different background and hides the mana cost. A press records the time and
 * height. Update turns a press held over 0.3 seconds, without the row moving more than
 * heightThreshold, into a card preview through cardListHolder, and hides the preview once the
 * mouse button is released or the press is cleared. A drag is offered to the holder's
 * DraggingListItem, and the collider is switched so that only rows inside the y band take touches.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

public class CardListItemScript : MonoBehaviour
{
    public TextMeshPro cardNameText;
    public TextMeshPro manaCostText;
    public SpriteRenderer bg;
    public SpriteRenderer manaIcon;
    public TextMeshPro multipleCopiesText;
    public BoxCollider2D itemCollider;
    public CardListHolderBase cardListHolder{get; set;}
    /// <summary>
    /// Both bounds are exclusive: a row sitting exactly on a bound keeps whatever collider state it
    /// already has.
    /// </summary>
    public float yMinThreshold, yMaxThreshold;
    public RawCardScript rawCard{get; private set;}
    public int numberOfCopies{get; private set;}
    private bool clickedFlag;
    private float clickedTime;
    /// <summary>
    /// Largest vertical drift, in world units, allowed between press and hold check; for example,
    /// pressed at y=2.0 and scrolled to 2.6 gives 0.6, which cancels the press.
    /// </summary>
    private float heightThreshold = 0.5f;
    public bool beingDraggedFlag{get;set;}
    private float alphaWhileDragged = 0.8f;
    private bool displayingCardFlag;
    private float clickedHeight;
    public bool isHero { get; private set; }

    public void SetupCard(RawCardScript card, int copies, CardSprites cardSprites, bool _ishero =false)
    {
        rawCard = card;
        numberOfCopies = copies;
        bg.sprite = _ishero ? cardSprites.cardListBgWarlord : cardSprites.cardListBgCard;
        if (_ishero)
        {
          // isHero is set before UpdateDisplayData, which reads it for the name prefix and the
          // copy badge.
          isHero = _ishero;
          manaCostText.gameObject.SetActive(false);
          manaIcon.gameObject.SetActive(false);
          cardNameText.rectTransform.anchoredPosition = Vector2.zero;
          cardNameText.rectTransform.sizeDelta = new Vector2(4.7f, cardNameText.rectTransform.sizeDelta.y);
          // A null card here means no warlord has been chosen yet, so the prompt text is
          // left-aligned.
          cardNameText.alignment = card == null ? TextAlignmentOptions.Left : TextAlignmentOptions.Center;
        }
        UpdateDisplayData(rawCard, numberOfCopies, cardSprites);
        beingDraggedFlag = false;
        SetItemAlpha(1, Color.white); 
    }

    public void BeingDeleted(Color newColor)
    {
        SetItemAlpha(alphaWhileDragged, newColor);
    }

    public void ShowBeingRemoved(float timeToFade)
    {
        // Only the sprites fade over timeToFade; the texts are hidden at once.
        bg.DOFade(0,timeToFade);
        manaIcon.DOFade(0,timeToFade);
        cardNameText.gameObject.SetActive(false);
        manaCostText.gameObject.SetActive(false);
        multipleCopiesText.gameObject.SetActive(false);
    }

    void UpdateDisplayData(RawCardScript card, int copies, CardSprites cardSprites)
    {
        // The select-warlord prompt replaces the name, and the mana cost text is left as it was.
        if (card==null)
        {
            cardNameText.text = I2.Loc.LocalizationManager.GetTranslation("MenuDeck/HUD/SelectWarlord");
            multipleCopiesText.gameObject.SetActive(false);
            return;
        }
        cardNameText.text = isHero ? I2.Loc.LocalizationManager.GetTranslation("MenuDeck/HUD/Warlord") + ": " + card.GetLocalizedCardName() : card.GetLocalizedCardName() ;
        manaCostText.text = card.manaCost.ToString();
        multipleCopiesText.text = "x"+copies;
        // The badge shows only for two or more copies (3 shows "x3"), and never on a hero row.
        multipleCopiesText.gameObject.SetActive(copies>1 && !isHero);
    }

    private void OnTouchDown(Vector2 originalTouchPosition)
    {
        if (cardListHolder==null)
        {
            return;
        }
        clickedFlag = true;
        clickedTime = Time.time;
        clickedHeight = transform.position.y;
        cardListHolder.ClickedListItem((Vector3)originalTouchPosition);   
    }
    private void OnTouchUp(Vector2 originalTouchPosition)
    {
        if (cardListHolder==null)
        {
            return;
        }
        // Hero rows keep clickedFlag after release or exit; the mouse-button check in Update then
        // clears it once a preview has opened.
        if (isHero)
        {
            return;
        }
        clickedFlag = false;
    }
    private void OnTouchExit(Vector2 originalTouchPosition)
    {
        if (cardListHolder==null)
        {
            return;
        }
        if (isHero)
        {
            return;
        }
        clickedFlag = false;
    }
    private void OnTouchDrag(Vector2 originalTouchPosition)
    {
        if (cardListHolder == null || rawCard==null)
        {
            return;
        }

        if (!beingDraggedFlag)
        {
            // The holder decides whether a drag starts; if it does, the pending press and any open
            // preview are cancelled.
            beingDraggedFlag = cardListHolder.DraggingListItem(this, (Vector3)originalTouchPosition);
            if (beingDraggedFlag)
            {
                clickedFlag = false;
                displayingCardFlag = false;
                cardListHolder.DisplayCard(rawCard, false, 0);
            }
        }
    }

    void SetItemAlpha(float newAlpha, Color newColor)
    {
        bg.SetSpriteAlpha(newAlpha);
        bg.color = newColor;
        manaIcon.SetSpriteAlpha(newAlpha);
    }
    void Update()
    {
        // After 0.3 seconds this branch runs every frame, so DisplayCard is called again each
        // frame while the press is held.
        if (clickedFlag && Time.time-clickedTime>0.3f)
        {
            if (rawCard!=null)
            {
                if (Mathf.Abs(clickedHeight-transform.position.y) > heightThreshold)
                {
                    clickedFlag = false;
                }
                else
                {
                    displayingCardFlag = true;
                    cardListHolder.DisplayCard(rawCard, true, transform.position.y);
                }
            }
        }
        // The preview closes when the mouse button is up or the press was cleared, for example by
        // drifting past heightThreshold.
        if (displayingCardFlag && (!Input.GetMouseButton(0)|!clickedFlag))
        {
            if (rawCard!=null)
            {
                clickedFlag = false;
                displayingCardFlag = false;
                cardListHolder.DisplayCard(rawCard, false, 0);
            }
        }
        if (itemCollider.enabled)
        {
            if (transform.position.y<yMinThreshold | transform.position.y>yMaxThreshold)
            {
                itemCollider.enabled = false;
            }
        }
        // Runs in the same frame as the check above, so a row can only re-enable while strictly
        // inside the band.
        if (!itemCollider.enabled)
        {
            if (transform.position.y>yMinThreshold)
            {
                if (transform.position.y<yMaxThreshold)
                {
                    itemCollider.enabled=true;
                }
            }
        }
    }
}
