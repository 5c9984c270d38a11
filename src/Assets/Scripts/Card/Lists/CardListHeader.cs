/*
 * Shows a deck's card count out of 30, uses the "full" material at exactly 30 cards, and can pulse
 * the count text.
 */
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;

public class CardListHeader : MonoBehaviour
{
    public TextMeshPro deckCardCountText;

    public Material cardCountTextMatNormal;
    public Material cardCountTextMatFull;
    
    public float bumpSizeFactor;
    public float bumpDuration;
    
    Tweener bumpAnim;

    private CardDeck _deckData;


    public CardDeck deckData {
        get {
            return _deckData;
        }
        set {
            _deckData = value;
            // The value must not be null, because its count is read right away.
            int cCount = _deckData.CardCount();
            deckCardCountText.text = cCount + "/30";
            bool cardCountFull = (cCount == 30);
            deckCardCountText.fontMaterial = cardCountFull ? cardCountTextMatFull : cardCountTextMatNormal;
        }
    }

    public void HighlightCardCountText() {
        if (bumpAnim != null) {
            // Completing the old tween before killing it returns the text to its final scale
            // before a new pulse starts.
            bumpAnim.Kill(true);
        }
        
        // Four yoyo loops scale up, down, up and down, so the text ends at its starting scale.
        bumpAnim = deckCardCountText.transform.DOScale(Vector3.one * bumpSizeFactor, bumpDuration).SetLoops(4, LoopType.Yoyo);
    }
}
