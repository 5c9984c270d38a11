/*
 * Plays a one-off animation for a fatigue draw: a tiny card grows at the deck, flies to the draw
 * position while flipping from back to front at its edge-on midpoint, shows the damage number,
 * then shrinks away. DrawFatigue is a coroutine, so a caller yielding on it waits the whole 1.7
 * seconds.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using DG.Tweening;

public class FatigueCard : MonoBehaviour
{
    public SpriteRenderer fatigueImage;
    public SpriteRenderer cardBack;
    public TextMeshPro descText;
    public TextMeshPro damageText;
    /// <summary>
    /// Seconds: 0.2 growing, 0.3 moving and flipping, 1.0 on show, then 0.2 shrinking, for 1.7 in
    /// total.
    /// </summary>
    private float creationTime = 0.2f;
    private float timeToDraw = 0.3f;
    private float timeToShow = 1.0f;

    public IEnumerator DrawFatigue(Vector2 deckPos, Vector2 cardDrawnPos, int damageValue, Sprite cardbackSprite)
    {
        //init
        transform.localScale = Vector3.one * 0.01f;
        transform.position = deckPos;
        damageText.text = damageValue.ToString();
        cardBack.sprite = cardbackSprite;

        //start by showing card back
        SetVisibility(false);

        //show card back
        transform.DOScale(new Vector3(0.65f,0.65f,0.65f), creationTime);

        //movement of card to hand
        transform.DOScale(Vector3.one, timeToDraw).SetEase(Ease.OutQuart).SetDelay(creationTime);
        transform.DOMove(cardDrawnPos, timeToDraw).SetEase(Ease.OutQuart).SetDelay(creationTime);

        //show front
        transform.DORotate(new Vector3(0f, 90f, 0f), timeToDraw/2f).SetEase(Ease.Linear).SetDelay(creationTime).OnComplete(() => FinishCardDrawRotation());
        transform.DORotate(new Vector3(0f,0f,0f), timeToDraw/2f).SetEase(Ease.Linear).SetDelay(timeToDraw/2f + creationTime);
        
        //wait to hide
        yield return new WaitForSeconds(timeToDraw + creationTime + timeToShow);

        //hide
        transform.DOScale(Vector3.zero, creationTime);

        yield return new WaitForSeconds(creationTime);
    }

    //visibility
    private void SetVisibility(bool frontSide)
    {
        // Shows either the front elements or the card back, never both.
        fatigueImage.gameObject.SetActive(frontSide);
        descText.gameObject.SetActive(frontSide);
        damageText.gameObject.SetActive(frontSide);

        cardBack.gameObject.SetActive(!frontSide);
    }

    //effects
    private void FinishCardDrawRotation()
    {
        SetVisibility(true);
    }

}
