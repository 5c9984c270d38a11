/*
 * A single trait description box. It can be filled with a trait's localized name and description,
 * or with any given text, and then animated open. Awake records the box's resting local position.
 * ShowItem shrinks the box to a dot at a world start point, then after a delay tweens it to that
 * resting position, or to a given one, and to the open size. Each ShowItem call first kills the
 * previous move and scale tweens.
 */
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;

public class TraitDescItem : MonoBehaviour
{
	public TextMeshPro abilityName, abilityDesc;
	public SpriteRenderer bg;
	
	private Vector2 targetPos;
	private Tweener moveAnim;
	private Tweener scaleAnim;

	void Awake()
	{
		// Recorded before any animation moves the box, so it remains the layout position for later
		// ShowItem calls.
		targetPos = transform.localPosition;
	}

	public void LoadTrait(DefinedTrait ability)
	{
		abilityName.text = GameStaticData.TraitNameToString(ability);
		abilityDesc.text = GameStaticData.GetTraitDesc(ability);
	}
	
	public void LoadNonTrait(string titleString, string descString)
	{
		abilityName.text = titleString;
		abilityDesc.text = descString;
	}
	
	public void ShowItem(float timeToDisplay, float delay, Vector2 startPos, Vector3 openBoxSize)
	{
		StopItemAnim();
		ShowItemAnim(timeToDisplay, delay, startPos, targetPos, openBoxSize);
	}
	
	public void ShowItem(float timeToDisplay, float delay, Vector2 startPos, Vector2 targetPos, Vector3 openBoxSize)
	{
		StopItemAnim();
		ShowItemAnim(timeToDisplay, delay, startPos, targetPos, openBoxSize);
	}
	
	private void ShowItemAnim(float timeToDisplay, float delay, Vector2 startPos, Vector2 targetPos, Vector3 openBoxSize)
	{
		abilityName.gameObject.SetActive(true);
		abilityDesc.gameObject.SetActive(true);
		// Starts at 1% scale so the box appears to grow out of a point.
		transform.localScale = Vector3.one * 0.01f;
		// startPos is applied as a world position, while the move below targets a local position.
		transform.position = startPos;
		moveAnim = transform.DOLocalMove(targetPos, timeToDisplay).SetDelay(delay);
		scaleAnim = transform.DOScale(openBoxSize, timeToDisplay).SetDelay(delay);
	}

	private void StopItemAnim()
	{
		moveAnim.Kill(false);
		scaleAnim.Kill(false);
	}
}
