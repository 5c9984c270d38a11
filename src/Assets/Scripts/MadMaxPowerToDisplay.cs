/*
 * Fills a card-style panel with the name, description, cost and image of a passive skill, hero
 * trait or active ability read from a RawCardScript, and fades the whole panel. Each Setup method
 * overwrites the text fields and picks a sprite. The power's own sprite is shown at unit scale,
 * while a fallback image is scaled up 2.3 times. FadePower can be called repeatedly: it first
 * kills any fade still running on the six renderers, so the latest call decides the final alpha.
 */
using UnityEngine;
using TMPro;
using I2.Loc;
using DG.Tweening;


public class PowerToDisplay : MonoBehaviour
{	
	public SpriteRenderer powerImage;
	public SpriteRenderer cardFrame;
	public TextMeshPro nameText;
	public TextMeshPro costText;	
	public TextMeshPro descText;	
	public SpriteRenderer manaIcon;
	
	/// <summary>
	/// Handles to the fades started by FadePower, kept so the next call can stop them first; they
	/// stay null until the first fade.
	/// </summary>
	private Tweener powerImageTween;
	private Tweener cardFrameTween;
	private Tweener nameTextTween;
	private Tweener costTextTween;
	private Tweener descTextTween;	
	private Tweener manaIconTween;
	
	public void SetupPassiveSkill(RawCardScript skillCard)
	{
		nameText.text = skillCard.GetLocalizedCardName();
		costText.gameObject.SetActive(false);
		descText.text = skillCard.GetLocalizedCardDesc();
		powerImage.sprite = skillCard.cardSprite;
		powerImage.transform.localScale = Vector3.one;
	}

	public void SetupTrait(RawCardScript heroTrait, RawCardScript warlord, CardSprites cardSprites)
	{
		nameText.text = heroTrait.GetLocalizedCardName();
		// Falls back to the warlord's description when the trait's own localized description is
		// null or empty.
		descText.text = string.IsNullOrEmpty(heroTrait.GetLocalizedCardDesc()) ? warlord.GetLocalizedCardDesc() : heroTrait.GetLocalizedCardDesc();
		costText.gameObject.SetActive(false);
		if (heroTrait.cardSprite != null)
		{
			powerImage.sprite = heroTrait.cardSprite;
			powerImage.transform.localScale = Vector3.one;		
		} else
		{
			// Without a trait sprite, the warlord's cemetery sprite is shown, or the shared
			// unavailable placeholder if there is none, scaled up 2.3 times.
			powerImage.sprite = warlord.cemeterySprite != null ? warlord.cemeterySprite : cardSprites.nonAvailableCemeteryCard;
			powerImage.transform.localScale = Vector3.one * 2.3f;
		}
	}
	
	public void SetupActiveAbility(RawCardScript warlord, CardSprites cardSprites)
	{
		// The warlord needs both the ability flag and an ability object; if either is missing,
		// this logs an error and leaves the panel unchanged.
		if (!warlord.hasActiveAbility || warlord.activeAbility == null)
			{
				Debug.LogError("Trying to SetupActiveAbility that doesn't exist for " + warlord.cardName);
				return;
			}
		nameText.text = warlord.GetLocalizedAbilityName();
		// The cost is re-enabled because the other setups hide it, and the image because an
		// earlier call here may have hidden it.
		costText.gameObject.SetActive(true);
		powerImage.gameObject.SetActive(true);
		costText.text = warlord.activeAbility.manaCost.ToString();
		descText.text = warlord.GetLocalizedAbilityDesc(string.Empty);
		
		if (warlord.activeAbility.abilitySprite != null)
		{
			powerImage.sprite = warlord.activeAbility.abilitySprite;
			powerImage.transform.localScale = Vector3.one;	
		} else
		{
			if (warlord.cemeterySprite != null)
			{
				powerImage.sprite = warlord.cemeterySprite;
			} else if (cardSprites != null)
			{
				powerImage.sprite = cardSprites.nonAvailableCemeteryCard;
			} else
			{
				// With no cardSprites supplied, the image is hidden rather than shown empty; the
				// scale below is still applied.
				powerImage.gameObject.SetActive(false);
			}
			powerImage.transform.localScale = Vector3.one * 2.3f;
		}
	}
	
	public void FadePower(float targetAlpha, float fadeTime)
	{
		// Kill(false) stops the old tween where it is, without jumping to its end value, so the
		// new fade starts from the current alpha.
		if (powerImageTween != null)
		{
			powerImageTween.Kill(false);
        }

		if (cardFrameTween != null)
		{
			cardFrameTween.Kill(false);
		}

		if (nameTextTween != null)
		{
			nameTextTween.Kill(false);
		}

		if (costTextTween != null)
		{
			costTextTween.Kill(false);
		}

		if (descTextTween != null)
		{
			descTextTween.Kill(false);
		}

		if (manaIconTween != null)
		{
			manaIconTween.Kill(false);
		}
		
		powerImageTween = powerImage.DOFade(targetAlpha, fadeTime);
		cardFrameTween = cardFrame.DOFade(targetAlpha, fadeTime);
		nameTextTween = nameText.DOFade(targetAlpha, fadeTime);
		costTextTween = costText.DOFade(targetAlpha, fadeTime);
		descTextTween = descText.DOFade(targetAlpha, fadeTime);
		manaIconTween = manaIcon.DOFade(targetAlpha, fadeTime);
	}
}
