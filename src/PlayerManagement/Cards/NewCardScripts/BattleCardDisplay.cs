/*
 * Places a display card beside a battle card and fills it with that card's state.
 * PositionDisplayCard reads the shared cardDisplayed, which must be set first, and picks a spot on
 * the side away from minX. SetPositionAndJam then places this object, shows the jammed label, and
 * hides the effect slots and the created-by text. DisplayCardEffects must run after that call to
 * show the slots again.
 */
using TMPro;
using UnityEngine;

public class BattleCardDisplay : MonoBehaviour {
    //cached references
    public BasicCardUI cardUI;
    public TextMeshPro jammedText;
    public TextMeshPro createdByText;
    public Transform cardEffectsGroup;
    public CardEffectItem[] cardEffectSlots;
    public CardScript cardDisplayed { get; set; }
    public float offsetPerEffect = 0.3f;

    public Vector2 PositionDisplayCard(float minX, float xOffset, bool isPlayer) {
        // Example: card at x=2, minX=0, xOffset=3 gives x=5; a card at x=-1 gives x=-4.
        float finalXOffset = RightHandDisplay(minX) ? xOffset : -xOffset;
        float finalY = isPlayer ? 0f : 1.5f;//default display card in the center of the field for summoning
        return new Vector2(cardDisplayed.transform.position.x + finalXOffset, finalY);
    }

    public bool RightHandDisplay(float minX) {
        // Strictly greater, so a card exactly at minX gets the negative offset.
        return cardDisplayed.transform.position.x > minX ? true : false;
    }

    public bool IsCardDisplayed(CardScript card) {
        if (cardDisplayed != null && cardDisplayed == card) {
            return true;
        }

        return false;
    }

    //uses effects to position the card
    public void SetPositionAndJam(CardScript thisCard, Vector2 targetPos, bool leftMove) {
        //decide what it needs to be higher
        int additionalBoardSlots = thisCard.isPlayer ? 0 : 4; // the enemy has more space for showing active effects, adjust
        // Example: enemy card with 6 effects rises 0.3*(6-4)=0.6, a player card 1.8; Max stops
        // fewer than 4 enemy effects from lowering it.
        float extraYPosition = offsetPerEffect * Mathf.Max(0, thisCard.activeEffects.Count - additionalBoardSlots);
        transform.localPosition = new Vector2(targetPos.x, targetPos.y + extraYPosition);
        // Heroes never show the jammed label.
        ShowJam(thisCard.jammed && thisCard.cardType != CardTypeOptions.Hero);
        createdByText.gameObject.SetActive(false);

        //move left
        float effectsGroupX = leftMove == true ? -1.01f : 1.01f;//to avoid big scale
        cardEffectsGroup.localPosition = new Vector2(effectsGroupX, cardEffectsGroup.localPosition.y);
        //hide effects
        for (int i = 0; i < cardEffectSlots.Length; i++) {
            cardEffectSlots[i].gameObject.SetActive(false);
        }
    }

    //displays effects
    public void DisplayCardEffects(CardScript thisCard) {
        // Effects beyond the slot count are not shown.
        for (int i = 0; i < cardEffectSlots.Length; i++) {
            if (i < thisCard.activeEffects.Count) {
                cardEffectSlots[i].gameObject.SetActive(true);
                cardEffectSlots[i].LoadEffect(thisCard.activeEffects[i]);
            } else {
                cardEffectSlots[i].gameObject.SetActive(false);
            }
        }

        // Text stays hidden from SetPositionAndJam when there is no creator.
        if (thisCard.createdBy != null) {
            string text = SupportMethods.GetCreatedByText(thisCard.createdBy.rawCardData.GetLocalizedCardName());
            CustomDebug.Log("Set card description created by text " + text);
            createdByText.text = text;
            createdByText.gameObject.SetActive(true);
        }
    }

    private void ShowJam(bool showY) {
        if (jammedText != null) {
            jammedText.gameObject.SetActive(showY);
        }
    }
}
