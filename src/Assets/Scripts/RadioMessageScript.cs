/*
 * Shows a radio-style tutorial message. It sets up the base tip and a speaker portrait, fades the
 * background in and waits textDelay seconds. It then fades every element in, types the text out
 * one character at a time, and schedules StopTip with the tip's duration. FadeElements and
 * StopAnims extend the base versions so the portrait fades and stops together with the rest.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class RadioMessageScript : TutorialTipScript
{
	public SpriteRenderer cardImage;
	private Tweener cardImageFade;
	/// <summary>
	/// Count of characters revealed so far; it is reset to zero when a reveal finishes, and
	/// DisplayTipText checks it to decide whether to stop a running reveal.
	/// </summary>
	private int visibleCount;
	public float textDelay = 0.3f;


    public IEnumerator ShowRadioMessage(SmallTipData smallTipData, Sprite speakerSprite)
    {
        Debug.Log("ShowRadioMessage");
        SetupTip(smallTipData);
        SetupCardImage(speakerSprite);
		bgFade = bg.DOFade(1f, fadeDuration);
        yield return new WaitForSeconds(textDelay);
		DisplayTipText(smallTipData.tipText);
		StartCoroutine("StopTip", smallTipData.tipDuration);
	}

	private void SetupCardImage(Sprite speakerSprite)
	{
		if (cardImage != null)
		{
			cardImage.sprite = speakerSprite;
			// The portrait starts fully transparent and is faded in later by FadeElements.
			cardImage.SetSpriteAlpha(0f);
        }
	}

	protected override void FadeElements(float targetAlpha)
	{
		base.FadeElements(targetAlpha);
		if (cardImage != null)
        {
            cardImageFade = cardImage.DOFade(targetAlpha, fadeDuration);
		}
	}

	protected override void StopAnims()
	{
		base.StopAnims();
		if (cardImageFade != null)
		{
			cardImageFade.Kill(false);
        }
	}

	private void DisplayTipText(string tipLocalizedText)
	{
	    tipText.text = tipLocalizedText;
		if (visibleCount > 0)
		{
			this.StopCoroutine("AnimateText");
		}
		FadeElements(1f);
			StartCoroutine("AnimateText");
	}

	IEnumerator AnimateText()
	{
		visibleCount = 0;
		tipText.maxVisibleCharacters = visibleCount;
		yield return new WaitForSeconds(GameStaticData.timeBetweenCharsTypewriter);
		// The total is read once, after the first wait; with 40 characters the loop then reveals
		// one character per wait, taking 40 more waits.
		int totalVisibleChars = tipText.textInfo.characterCount;
		while (visibleCount < totalVisibleChars)
		{
			visibleCount += 1;
			tipText.maxVisibleCharacters = visibleCount;
			yield return new WaitForSeconds(GameStaticData.timeBetweenCharsTypewriter);
		}
		visibleCount = 0;
	}
}
