/*
 * Runs a five-card carousel for browsing a hero list: one centre card and two cards on each side,
 * with the centre entry held in heroListIndex. DisplayViewHeroPopup picks the start index, creates
 * the card objects once and fades them in; UpdateHeroImages then lays out and fills every slot
 * from that index. Clicking a side card or arrow starts RotateForward or RotateBack, which tween
 * each card into its neighbour's slot while animFlag blocks further clicks. The completion
 * callback shifts the index and lays everything out again, so each card object stays tied to its
 * slot and only its data changes.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class ViewHeroManager : MonoBehaviour
{

	public ICardMenuManager manager;

	public float timeToMoveOnce = 0.3f;
	/// <summary>
	/// Slot positions and scales for the centre, inner and outer cards; the alphas give the inner
	/// and outer cards their faded look.
	/// </summary>
	[SerializeField] private Vector2 mainPos, left1Pos, left2Pos, right1Pos, right2Pos;
	[SerializeField] private float mainScale, nextCardScale, lastCardScale, nextCardAlpha, lastCardAlpha;
	public float fadeTime;

	public GameObject rightButton, leftButton;

	// CARD COLLECTION AND INDEX
	protected List<RawCardScript> heroCollection;
	/// <summary>
	/// Index of the centre hero in heroCollection; the side slots show the entries one and two
	/// steps away from it.
	/// </summary>
	protected int heroListIndex;

	// ANIM BOOL
	protected bool animFlag;

	// CARDS IN SCREEN
	private BasicCardUI warlordMain, warlordLeft1, warlordLeft2, warlordRight1, warlordRight2;

	// ANIM TWEENS
	private Tween moveAnim1, moveAnim2, moveAnim3, moveAnim4;
	

	// METHODS
	public void DisplayViewHeroPopup(List<RawCardScript> heroList, RawCardScript currentHero)
	{
		CustomDebug.Log("Opening choose hero window");
		// set collection
		heroCollection = heroList; 

		// set starting position
		for (int i = 0; i < heroList.Count; i++) {
			// If currentHero is not in the list, heroListIndex keeps its value from the last
			// opening; if it appears more than once, the last match wins.
			if (currentHero == heroList[i]) {
				heroListIndex = i; 
			}
		}

		// create the 5 cards if missing
		if (warlordMain == null) {
			// Card objects are kept between openings, so reopening the popup reuses them instead
			// of spawning new ones.
			warlordMain = CreateCard();
		} 
		if (warlordLeft1 == null) {
			warlordLeft1 = CreateCard();
		}
		if (warlordLeft2 == null) {
			warlordLeft2 = CreateCard();
		} 
		if (warlordRight1 == null) {
			warlordRight1 = CreateCard();
		}
		if (warlordRight2 == null) {
			warlordRight2 = CreateCard();
		}


		// assign data and make sure its visible, fade in
		FadeOutAll();
		// Cards are cleared to transparent before being filled, then faded toward their slot alpha
		// over fadeTime.
		UpdateHeroImages();
		warlordMain.FadeCard(1f, fadeTime);
		warlordLeft1.FadeCard(nextCardAlpha, fadeTime);
		warlordLeft2.FadeCard(lastCardAlpha, fadeTime);
		warlordRight1.FadeCard(nextCardAlpha, fadeTime);
		warlordRight2.FadeCard(lastCardAlpha, fadeTime);
	}

	public bool IsReady()
	{
		return !animFlag;
	}

	public RawCardScript GetCurrentWarlord()
	{
		if (heroCollection == null) {
			CustomDebug.LogError("hero collection doesn't exist");
			return null;
		} 

		// An out-of-range or null entry at the stored index falls back to the first hero and
		// resets the index to 0.
		if (heroListIndex < heroCollection.Count && heroCollection[heroListIndex] != null) {
			return heroCollection[heroListIndex];
		} 

		// otherwise fall back to the first warlord
		if (heroCollection.Count > 0 && heroCollection[0] != null) {
			heroListIndex = 0;
			return heroCollection[heroListIndex];
		} else {
			CustomDebug.LogError("No warlord available");
			return null;
		}
	}

	public void SetLayer(int newLayer)
	{
		warlordMain.SetLayer(newLayer);
		warlordLeft1.SetLayer(newLayer);
		warlordLeft2.SetLayer(newLayer);
		warlordRight1.SetLayer(newLayer);
		warlordRight2.SetLayer(newLayer);
	}

	// HELP METHODS
	private BasicCardUI CreateCard() {
		BasicCardUI copy = Instantiate(manager.playerData.cardUiPrefab.Load() as BasicCardUI);
		copy.transform.SetParent(transform);
		return copy;
	}
	private void PrepareCard(ref BasicCardUI card, float scale, Vector2 pos) {
		card.transform.localScale = scale * Vector3.one;
		card.transform.localPosition = pos;
	}
	// fade out all of them
	private void FadeOutAll() {
		warlordMain.SetCardTransparency(0);
		warlordLeft1.SetCardTransparency(0);
		warlordLeft2.SetCardTransparency(0);
		warlordRight1.SetCardTransparency(0);
		warlordRight2.SetCardTransparency(0);
	}

	// change sprites after moving
	private void UpdateHeroImages() {
		CustomDebug.Log("UpdateHeroImages with index " + heroListIndex);
		// Sorting orders 40, 25 and 10 draw the centre card above the inner cards, and the inner
		// cards above the outer ones.
		SetupWarlordData(ref warlordMain, heroListIndex, 40, 1f);
		warlordMain.SetupCollider(ClickChosenHero,true);
		// Both arrow buttons are hidden first, and each is shown again only when its inner
		// neighbour exists, so they disappear at the ends of the list.
		rightButton.gameObject.SetActive(false);
		leftButton.gameObject.SetActive(false);
		PrepareCard(ref warlordMain, mainScale, mainPos);

		if (Left1Available()) {
			SetupWarlordData(ref warlordLeft1, heroListIndex - 1, 25, nextCardAlpha);
			warlordLeft1.SetupCollider(ClickPreviousHero,true);
			leftButton.gameObject.SetActive(true);
			PrepareCard(ref warlordLeft1, nextCardScale, left1Pos);
		} else {
			warlordLeft1.gameObject.SetActive(false);
		}

		if (Left2Available()) {
			SetupWarlordData(ref warlordLeft2, heroListIndex - 2, 10, lastCardAlpha);
			// Outer cards are for display only; just the centre and inner cards respond to clicks.
			warlordLeft2.DisableCollider();
			PrepareCard(ref warlordLeft2, lastCardScale, left2Pos);
		} else {
			warlordLeft2.gameObject.SetActive(false);
		}

		if (Right1Available()) {
			SetupWarlordData(ref warlordRight1, heroListIndex + 1, 25, nextCardAlpha);
			warlordRight1.SetupCollider(ClickNextHero,true);
			rightButton.gameObject.SetActive(true);
			PrepareCard(ref warlordRight1, nextCardScale, right1Pos);
		} else {
			warlordRight1.gameObject.SetActive(false);
		}

		if (Right2Available()) {
			SetupWarlordData(ref warlordRight2, heroListIndex + 2, 10, lastCardAlpha);
			warlordRight2.DisableCollider();
			PrepareCard(ref warlordRight2, lastCardScale, right2Pos);
		} else {
			warlordRight2.gameObject.SetActive(false);
		}
	}
	private void SetupWarlordData(ref BasicCardUI cardUI, int warlordIndex, int sortingOrder, float alpha) {
		// A missing entry hides the slot instead of throwing, and the log records the index.
		if (heroCollection == null || heroCollection.Count <= warlordIndex || heroCollection[warlordIndex] == null) {
			CustomDebug.LogError("Missing warlord data. index " + warlordIndex + "; hero collection == null " + (heroCollection == null));
			cardUI.gameObject.SetActive(false);
			return;
		}
		cardUI.SetRawCardData(heroCollection[warlordIndex], manager.cardSprites, false, true);
		cardUI.gameObject.SetActive(true);
		cardUI.SetCardTransparency(alpha);
		cardUI.SetSortingOrder(sortingOrder);
	}

	// Clicking on Card
	public void ClickChosenHero(GameObject from = null) {
		if (animFlag) {
			return;
		}
		// debug
		CustomDebug.Log("ClickChosenHero. current index " + heroListIndex);

		if (warlordMain.descriptionHolder.gameObject.activeSelf) {
			warlordMain.HideDescription();
		} else {
			warlordMain.ShowDescription(false, true, null);
		}
	}

	public void ClickNextHero(GameObject from = null) {
		if (animFlag) {
			return;
		}
		// The click is ignored mid-rotation or when the centre card is already the last hero.
		if (!Right1Available()) {
			return;
		}
		// debug
		CustomDebug.Log("ClickNextHero. current index " + heroListIndex);
		warlordMain.HideDescription();
		// tween 
		RotateForward(timeToMoveOnce);
	}
	public void ClickRight() { ClickNextHero(); }

	public void ClickPreviousHero(GameObject from = null) {
		if (animFlag) {
			return;
		}
		if (!Left1Available()) {
			return;
		}
		// debug
		CustomDebug.Log("ClickPreviousHero. current index " + heroListIndex);
		warlordMain.HideDescription();
		// tween
		RotateBack(timeToMoveOnce);
	}
	public void ClickLeft() { ClickPreviousHero(); }

	// AVAILABLE OR NOT
	private bool Left1Available() {
		return heroListIndex > 0;
	}
	private bool Left2Available() {
		return heroListIndex > 1;
	}
	/// <summary>
	/// With five heroes and index 3, Right1Available is true (3 &lt; 4) but Right2Available is
	/// false (3 &lt; 3 fails), so only one right card shows.
	/// </summary>
	private bool Right1Available() {
		return heroListIndex < heroCollection.Count-1;
	}
	private bool Right2Available() {
		return heroListIndex < heroCollection.Count-2;
	}

	// rotate with a tween, two rotations forward and back
	private void RotateForward(float timeToMove) {
		// Setting the flag first makes every click handler return early until FinishRotateForward
		// clears it.
		animFlag = true;
		// become visible/ invisible
		warlordRight2.FadeCard(nextCardAlpha, timeToMove);
		warlordRight1.FadeCard(1, timeToMove);
		warlordMain.FadeCard(nextCardAlpha, timeToMove);
		warlordLeft1.FadeCard(lastCardAlpha, timeToMove);
		// The outgoing outer-left card only fades to nothing; the other four each take the slot to
		// their left, along with its scale and alpha.
		warlordLeft2.FadeCard(0f, timeToMove);

		//scale down and up
		warlordRight2.transform.DOScale(nextCardScale * Vector3.one, timeToMove).SetEase(Ease.InOutSine);
		warlordRight1.transform.DOScale(mainScale * Vector3.one, timeToMove).SetEase(Ease.InOutSine);
		warlordMain.transform.DOScale(nextCardScale * Vector3.one, timeToMove).SetEase(Ease.InOutSine);
		warlordLeft1.transform.DOScale(lastCardScale * Vector3.one, timeToMove).SetEase(Ease.InOutSine);

		// move forward
		moveAnim1 = warlordRight2.transform.DOMove(right1Pos, timeToMove).SetEase(Ease.InOutSine);
		moveAnim2 = warlordRight1.transform.DOMove(mainPos, timeToMove).SetEase(Ease.InOutSine);
		moveAnim3 = warlordMain.transform.DOMove(left1Pos, timeToMove).SetEase(Ease.InOutSine);
		// Only the last move carries the completion callback; all the tweens share timeToMove, so
		// it marks the end of the whole rotation.
		moveAnim4 = warlordLeft1.transform.DOMove(left2Pos, timeToMove).SetEase(Ease.InOutSine)
		.OnComplete(FinishRotateForward);
	}
	private void FinishRotateForward() {
		// The index moves by one only after the tween ends; UpdateHeroImages then puts each card
		// object back in its own slot and refills it from the shifted index.
		heroListIndex++;
		KillAnims();
		FinishedAnim();
		UpdateHeroImages();
	}
	private void RotateBack(float timeToMove) {
		// Mirror of RotateForward: the cards move one slot right and the outer-right card fades
		// out.
		animFlag = true;
		// become visible/ invisible
		warlordLeft2.FadeCard(nextCardAlpha, timeToMove);
		warlordLeft1.FadeCard(1, timeToMove);
		warlordMain.FadeCard(nextCardAlpha, timeToMove);
		warlordRight1.FadeCard(lastCardAlpha, timeToMove);
		warlordRight2.FadeCard(0f, timeToMove);

		//scale down and up
		warlordLeft2.transform.DOScale(nextCardScale * Vector3.one, timeToMove).SetEase(Ease.InOutSine);
		warlordLeft1.transform.DOScale(mainScale * Vector3.one, timeToMove).SetEase(Ease.InOutSine);
		warlordMain.transform.DOScale(nextCardScale * Vector3.one, timeToMove).SetEase(Ease.InOutSine);
		warlordRight1.transform.DOScale(lastCardScale * Vector3.one, timeToMove).SetEase(Ease.InOutSine);

		// move back
		moveAnim1 = warlordLeft2.transform.DOMove(left1Pos, timeToMove).SetEase(Ease.InOutSine);
		moveAnim2 = warlordLeft1.transform.DOMove(mainPos, timeToMove).SetEase(Ease.InOutSine);
		moveAnim3 = warlordMain.transform.DOMove(right1Pos, timeToMove).SetEase(Ease.InOutSine);
		moveAnim4 = warlordRight1.transform.DOMove(right2Pos, timeToMove).SetEase(Ease.InOutSine)
		.OnComplete(FinishRotateBack);
	}
	private void FinishRotateBack() {
		// Same steps as FinishRotateForward, with the index moving down by one.
		heroListIndex--;
		KillAnims();
		FinishedAnim();
		UpdateHeroImages();
	}
	private void FinishedAnim() {
		animFlag = false;
	}

	// kill old anims
	private void KillAnims() {
		// Stops each of the four stored move tweens that has been set; they are still null before
		// the first rotation.
		if (moveAnim1 != null) {
			moveAnim1.Kill();
		}
		if (moveAnim2 != null) {
			moveAnim2.Kill();
		}
		if (moveAnim3 != null) {
			moveAnim3.Kill();
		}
		if (moveAnim4 != null) {
			moveAnim4.Kill();
		}
	}
}
