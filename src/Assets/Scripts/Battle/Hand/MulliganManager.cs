/*
 * Drives the mulligan screen around the player's hand: Setup hides the instruction text and
 * buttons, ActivateMulligan shows them and has the hand build its mulligan card UI, and
 * ClickMulliganDone or StopMulligan close the screen. While the hide button is held, the cards,
 * text and shade disappear and the non-player hero is displayed; releasing the button restores
 * them. The description toggle flips a local flag and forwards it to each mulligan card.
 */
using I2.Loc;
using UnityEngine;

public class MulliganManager : MonoBehaviour {
	[SerializeField]
	private BattleManager manager;
	[SerializeField]
	private ClickButtonNavigation mulliganButton;
	[SerializeField]
	private ClickButtonSwitchable showDescButton;
	[SerializeField]
	private ClickButtonInfo2 hideMulliganButton;
	[SerializeField]
	private Localize mulliganTextLocalize;
	[SerializeField]
	private GameObject buttonsGroup;
	private bool showingMiniDescription;

	public void Setup() {
		mulliganTextLocalize.gameObject.SetActive(false);
		buttonsGroup.SetActive(false);
	}

	/// <summary>
	/// Moves the text down and the button group up, each by twice startTextPosYAdj.
	/// </summary>
	public void SetupResolutionDependentElements(float handPosYAdj, float startTextPosYAdj) {
		mulliganTextLocalize.transform.position = new Vector2(mulliganTextLocalize.transform.position.x, mulliganTextLocalize.transform.position.y - 2f * startTextPosYAdj);
		buttonsGroup.transform.position = new Vector2(buttonsGroup.transform.position.x, buttonsGroup.transform.position.y + 2f * startTextPosYAdj);
	}

	public void ActivateMulligan() {
		buttonsGroup.gameObject.SetActive(true);
		mulliganTextLocalize.SetTerm("Battle/Mulligan/Instructions");
		mulliganTextLocalize.gameObject.SetActive(true);
		manager.playerHand.SetupMulliganCardsUi();
	}

	public void SetWaitingForEnemy() {
		mulliganTextLocalize.SetTerm("Battle/Mulligan/WaitEnemy");
		mulliganTextLocalize.gameObject.SetActive(true);
	}

	/// <summary>
	/// Restores anything hidden by holding the hide button before closing, then passes control to
	/// BattleManager.
	/// </summary>
	public void ClickMulliganDone() {
		ShowMulliganElements(true);
		buttonsGroup.gameObject.SetActive(false);
		mulliganTextLocalize.gameObject.SetActive(false);
		manager.ClickMulliganDone();
	}

	/// <summary>
	/// Closes the screen without notifying the manager, and turns the cards' mini descriptions off.
	/// </summary>
	public void StopMulligan() {
		ShowMulliganCards(true);
		buttonsGroup.gameObject.SetActive(false);
		mulliganTextLocalize.gameObject.SetActive(false);
		ShowMiniDescription(false);
	}

	/// <summary>
	/// Builds the label as "0:0" followed by the seconds; for example, 7 gives "0:07".
	/// </summary>
	public void SetMulliganTimer(int secondsLeftCounter) {
		mulliganButton.buttonText.text = "0:0" + secondsLeftCounter.ToString();
	}

	public void ClickHideMulligan() {
		ShowMulliganElements(false);
	}

	public void ClickReleaseHideMulligan() {
		ShowMulliganElements(true);
	}

	public void ClickMiniDescription() {
		showingMiniDescription = !showingMiniDescription;
		ShowMiniDescription(showingMiniDescription);
	}

	private void ShowMiniDescription(bool showY) {
		for (int i = 0; i < manager.playerHand.currentMulligan.Count; i++) {
			manager.playerHand.currentMulligan[i].ShowMiniDescription(showY);
		}
	}

	/// <summary>
	/// True shows the text, cards and shade and stops displaying the non-player hero; false does
	/// the reverse.
	/// </summary>
	private void ShowMulliganElements(bool showY) {
		mulliganTextLocalize.gameObject.SetActive(showY);
		ShowMulliganCards(showY);
		manager.shade.SwitchShade(showY, false);
		manager.DisplayCard(manager.GetHero(false), !showY, true);
	}

	private void ShowMulliganCards(bool showY) {
		for (int i = 0; i < manager.playerHand.currentMulligan.Count; i++) {
			manager.playerHand.currentMulligan[i].gameObject.SetActive(showY);
		}
	}
}
