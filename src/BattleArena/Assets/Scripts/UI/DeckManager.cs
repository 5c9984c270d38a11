/*
 * Shows one side's deck pile. It styles up to two stacked card-back sprites, turns them on by the
 * remaining card count, and shows a localized cards-left label through BattleManager while the
 * pile is touched. Both card backs are optional and are hidden at Start until SetupDeckDepth runs.
 */
using UnityEngine;
using TMPro;

public class DeckManager : MonoBehaviour {
    public BattleManager manager;
    public TextMeshPro deckSizeText;
    public bool isPlayer;
    public SpriteRenderer cardBack1;
    public SpriteRenderer cardBack2;

    private void Start () {
        if (cardBack1 != null) {
            cardBack1.gameObject.SetActive(false);
        }
        if (cardBack2 != null) {
            cardBack2.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Each card back that exists gets the same sprite, uniform scale and Euler rotation.
    /// </summary>
    public void SetupDeck (Sprite cardBack, float scale, Vector3 rotation) {
        if (cardBack1 != null) {
            cardBack1.sprite = cardBack;
            cardBack1.transform.localScale = Vector3.one * scale;
            cardBack1.transform.rotation = Quaternion.Euler(rotation);
        }
        if (cardBack2 != null) {
            cardBack2.sprite = cardBack;
            cardBack2.transform.localScale = Vector3.one * scale;
            cardBack2.transform.rotation = Quaternion.Euler(rotation);
        }
    }

    /// <summary>
    /// The first back shows with more than 1 card and the second with more than 15. For example, 10
    /// cards show only cardBack1.
    /// </summary>
    public void SetupDeckDepth (int cardsInDeck) {
        if (cardBack1 != null) {
            cardBack1.gameObject.SetActive(cardsInDeck > 1);
        }
        if (cardBack2 != null) {
            cardBack2.gameObject.SetActive(cardsInDeck > 15);
        }
    }

    private void OnTouchUp (Vector2 originalTouchPosition) {
        manager.StopShowingDeckSize();
    }

    private void OnTouchExit (Vector2 originalTouchPosition) {
        manager.StopShowingDeckSize();
    }

    /// <summary>
    /// Touch down asks the manager to show this side's count, and touch up or touch exit asks it to
    /// stop.
    /// </summary>
    private void OnTouchDown (Vector2 originalTouchPosition) {
        manager.ShowDeckSize(isPlayer);
    }

    public void DisplayDeckSize (bool showY, int cardsLeft) {
        // When the manager disallows it, nothing changes, not even hiding the label.
        if (!manager.CanDisplayDeckSize()) {
            return;
        }
        // The text is only set when the label turns on, so the count stays fixed while it is
        // visible.
        if (showY && !deckSizeText.gameObject.activeSelf) {
            deckSizeText.gameObject.SetActive(true);
            deckSizeText.text = I2.Loc.LocalizationManager.GetTermTranslation("Battle/HUD/CardsLeft")+": "+cardsLeft.ToString();
        }
        if (!showY) {
            deckSizeText.gameObject.SetActive(false);
        }
    }
}
