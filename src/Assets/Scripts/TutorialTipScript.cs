/*
 * Shows a tip from SmallTipData. ShowTip resets the box through SetupTip, places it, fades the
 * background and text in, and starts StopTip. StopTip waits the tip's duration, fades everything
 * out, tells the BattleManager when the tip was waited on, and hides the box. Subclasses override
 * FadeElements and StopAnims to fade more parts.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;

// The small tutorial tip box (and, through RadioMessageScript, the radio message): fades in, stays, fades out.
public class TutorialTipScript : MonoBehaviour
{
    public BattleManager manager;
    public SpriteRenderer bg;
    public TextMeshPro tipText;
    public GameObject leftArrow;
    public GameObject rightArrow;
    public float fadeDuration = 0.3f;

    protected Tweener bgFade;
    private Tweener textFade;
    private bool waitForTip;

    public IEnumerator ShowTip(SmallTipData smallTipData)
    {
        SetupTip(smallTipData);
        transform.position = smallTipData.tipPosition;
        tipText.text = smallTipData.tipText;
        bgFade = bg.DOFade(1f, fadeDuration);
        FadeElements(1f);
        // Started by name so that SetupTip's StopCoroutine("StopTip") can cancel it when a new tip
        // comes first; in Unity, stopping by name only reaches coroutines started by name.
        StartCoroutine("StopTip", smallTipData.tipDuration);
        // Ends at once, so a caller yielding on ShowTip does not wait for the tip to show or hide.
        yield break;
    }

    protected void SetupTip(SmallTipData smallTipData)
    {
        StopCoroutine("StopTip");
        StopAnims();
        gameObject.SetActive(true);
        waitForTip = smallTipData.waitForTip;
        if (leftArrow != null) leftArrow.SetActive(smallTipData.showLeftArrow);
        if (rightArrow != null) rightArrow.SetActive(smallTipData.showRightArrow);
        bg.SetSpriteAlpha(0f);
        tipText.SetTextAlpha(0f);
    }

    protected virtual void FadeElements(float targetAlpha)
    {
        textFade = tipText.DOFade(targetAlpha, fadeDuration);
    }

    protected virtual void StopAnims()
    {
        // Kill(false) leaves each part at its current alpha instead of jumping to the tween's end
        // value.
        if (bgFade != null) bgFade.Kill(false);
        if (textFade != null) textFade.Kill(false);
    }

    IEnumerator StopTip(float tipDuration)
    {
        yield return new WaitForSeconds(tipDuration);
        StopAnims();
        bgFade = bg.DOFade(0f, fadeDuration);
        FadeElements(0f);
        // Waits out the fade before hiding, so deactivation does not cut it short; with a
        // tipDuration of 3 and a fadeDuration of 0.3, the box is gone 3.3 s after StopTip starts.
        yield return new WaitForSeconds(fadeDuration);
        if (waitForTip && manager != null)
        {
            manager.FinishWaitingForTutorialTip();
        }
        gameObject.SetActive(false);
    }
}
