/*
 * Shows the shade by tweening its sprite's alpha. SwitchShade picks shadeAlpha or 0, and the black
 * calls pick 1. All of them go through FadeTo, which keeps the object active while the target
 * alpha is above 0 and deactivates it once it reaches 0.
 */
using DG.Tweening;
using UnityEngine;

// The dark screen behind popups and scene changes; while shown, its collider swallows touches.
public class Shade : MonoBehaviour
{
    public SpriteRenderer shadeSprite;
    public float shadeAlpha = 0.7f;
    public float defaultTimeToSwitch = 0.3f;
    private Tweener fadeTween;

    public void SwitchShade(bool show, bool animate = false, float timeToSwitch = -1f)
    {
        // Without animate the time is 0. With it, a negative timeToSwitch (the default -1) means
        // defaultTimeToSwitch, so SwitchShade(true, true) fades to 0.7 in 0.3 s.
        float time = animate ? (timeToSwitch < 0f ? defaultTimeToSwitch : timeToSwitch) : 0f;
        FadeTo(show ? shadeAlpha : 0f, time);
    }

    public void SwitchBlack()
    {
        FadeTo(1f, 0f);
    }

    public void SwitchBlackAnim()
    {
        FadeTo(1f, defaultTimeToSwitch);
    }

    private void FadeTo(float alpha, float time)
    {
        if (fadeTween != null)
        {
            fadeTween.Kill();
            fadeTween = null;
        }
        // Activated before the tween so the sprite can be seen while it fades in; on a fade to 0
        // it stays active until OnComplete.
        if (alpha > 0f)
        {
            gameObject.SetActive(true);
        }
        if (time <= 0f)
        {
            shadeSprite.SetSpriteAlpha(alpha);
            gameObject.SetActive(alpha > 0f);
            return;
        }
        fadeTween = shadeSprite.DOFade(alpha, time);
        if (alpha <= 0f)
        {
            fadeTween.OnComplete(() => gameObject.SetActive(false));
        }
    }
}
