/*
 * DisplaySign is a coroutine: the sign fades in, stays, fades out and is hidden, which takes 2 ×
 * fadeDuration + showDuration in all, 1.5 s with the defaults.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

// The "your turn" sign shown at the start of the player's turn.
public class YourTurnUI : MonoBehaviour
{
    public SpriteRenderer sign;
    public float showDuration = 1f;
    public float fadeDuration = 0.25f;

    public void Setup()
    {
        sign.gameObject.SetActive(false);
    }

    public IEnumerator DisplaySign()
    {
        sign.gameObject.SetActive(true);
        sign.SetSpriteAlpha(0f);
        sign.DOFade(1f, fadeDuration);
        // The wait includes the fade-in, so the sign stays fully shown for showDuration.
        yield return new WaitForSeconds(fadeDuration + showDuration);
        sign.DOFade(0f, fadeDuration);
        yield return new WaitForSeconds(fadeDuration);
        sign.gameObject.SetActive(false);
    }
}
