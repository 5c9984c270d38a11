/*
 * Shows a localized pre-battle tip in a panel whose background scales open along X while the text
 * fades in, with optional open and close sounds. DisplayTips stores the player data, and each
 * later tap asks GetNextTip for another random tip. If a tip is already showing, RenewTip runs
 * CloseTip to completion and then OpenTip. animFlag drops new requests while an open or close is
 * running, and HideTips closes the panel before deactivating the object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using I2.Loc;
using DG.Tweening;

public class TipPrebattle : MonoBehaviour
{
	// the bg goes from 0 to this value when opened
	public float openBgWidth = 1.8f;
	public float timeToOpenBg = 0.3f;
	public SpriteRenderer bg;
	public TextMeshPro tipText;
	public AudioSource audioSource;
	
	private bool showingTip;
	private string newTip;
	private Tweener textFadeAnim;
	private Tweener bgMoveAnim;
	private PlayerDataManager playerData;
	private bool animFlag;
	
	public void SetupClosed()
	{
		bg.transform.localScale = new Vector2(0f, bg.transform.localScale.y);
		tipText.SetTextAlpha(0f);
	}
	
	public void DisplayTip(string newTip)
	{
		// Requests that arrive during an animation are dropped, not queued.
		if (animFlag) return; // anti spam processing
		this.newTip = newTip;
		// if opened, close it to reopen
		if (showingTip)
		{			
			StartCoroutine("RenewTip");
		} else
			{ // if not open, open it
				StartCoroutine("OpenTip");
			}
	}

	public void DisplayTips(PlayerDataManager playerData)
	{
		this.playerData = playerData;

		DisplayTip(GetNextTip());
	}

	private string GetNextTip()
	{
		string returnTip = LocalizationManager.GetTranslation("PrebattleTips/" + playerData.GetRandomTip());
		const int maxTries = 5;
		// The loop starts at 5 and runs while i >= 0, so it rerolls up to six more times when the
		// translation is empty or matches the current tip. After that it may still return an empty
		// or repeated tip.
		for(int i = maxTries; (string.IsNullOrEmpty(returnTip) || returnTip == newTip) && i >= 0; --i)
		{
			returnTip = LocalizationManager.GetTranslation("PrebattleTips/" + playerData.GetRandomTip());
		}
		return returnTip;
	}

	void OnTouchUpAsButton(Vector2 originalTouchPosition)
	{
		// Taps before DisplayTips has run are ignored, because GetNextTip needs playerData.
		if (playerData == null) return;
		DisplayTip(GetNextTip());
	}

	public void HideTips()
	{
		if (!gameObject.activeSelf) return;
		StopCoroutine("OpenTip");//stop tip from opening
		if (textFadeAnim != null)
		{
			textFadeAnim.Kill(false);
		}
		if (bgMoveAnim != null)
		{
			bgMoveAnim.Kill(false);
		}
		StartCoroutine("CloseTip");
		// The close takes half of timeToOpenBg, and deactivation waits the full time. With 0.3,
		// the close ends at 0.15s and the object hides at 0.3s.
		StartCoroutine(DeactivateTip());
	}

	IEnumerator OpenTip()
	{
		animFlag = true;
		showingTip = true;
		SetupClosed();
		
		if (audioSource != null && GameStaticData.soundFxOn)
		{
			SoundAsset sound = GameStaticData.GetStaticSound(ButtonSounds.prebattleTipOpen);
			if (sound != null && sound.clip != null){
				audioSource.PlayOneShot(sound.clip, sound.volume);
				}
		}
		
		bgMoveAnim = bg.transform.DOScaleX(openBgWidth, timeToOpenBg).SetEase(Ease.Linear);
		// With 0.3, the text appears at 0.15s and fades in over 0.3s, so animFlag clears at 0.45s.
		yield return new WaitForSeconds(timeToOpenBg/2f);
		tipText.text = this.newTip;
		textFadeAnim = tipText.DOFade(1f, timeToOpenBg);
		yield return new WaitForSeconds(timeToOpenBg);
		animFlag = false;
	}
	
	IEnumerator CloseTip()
	{
		animFlag = true;
        tipText.DOFade(0f, timeToOpenBg / 2f);
		
		if (audioSource != null && GameStaticData.soundFxOn)
		{
			SoundAsset sound = GameStaticData.GetStaticSound(ButtonSounds.prebattleTipClose);
			if (sound != null && sound.clip != null){
				audioSource.PlayOneShot(sound.clip, sound.volume);
				}
		}
		
		bg.transform.DOScaleX(0f, timeToOpenBg/2f).SetEase(Ease.Linear);
		yield return new WaitForSeconds(timeToOpenBg/2f);
		showingTip = false;
		animFlag = false;
	}
	
	/// <summary>
	/// When the user clicks a new tip, close the current one then open it again
	/// </summary>
	IEnumerator RenewTip()
	{
		yield return StartCoroutine("CloseTip");
		// A coroutine cannot be started on an inactive object.
		if (!gameObject.activeSelf) yield break;//can happen while u are messaging u r opponent
		StartCoroutine("OpenTip");
	}

	IEnumerator DeactivateTip()
	{
		yield return new WaitForSeconds(timeToOpenBg);
		gameObject.SetActive(false);
	}
}
