/*
 * Shows a localized label on a mulligan card only when the card's mulligan option is not normal. A
 * whispersOfChaos card picks its term by faction, Loyalist or none, and other non-normal cases
 * append the option's enum name to the mulligan term path.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

public class MulliganFrame : MonoBehaviour {
	[SerializeField]
	private TextMeshPro mulliganText;

	private CardScript targetCard { get; set; }

	public void SetupMulligan(CardScript targetCard) {
		this.targetCard = targetCard;
		mulliganText.gameObject.SetActive(targetCard.mulliganOption != MulliganOptions.normal);
		if (targetCard.mulliganOption == MulliganOptions.whispersOfChaos && targetCard.rawCardData.faction == Faction.Loyalist) {
			mulliganText.text = LocalizationManager.GetTranslation("Battle/Mulligan/Reckoning");
		} else if (targetCard.mulliganOption == MulliganOptions.whispersOfChaos && targetCard.rawCardData.faction == Faction.none) {
			mulliganText.text = LocalizationManager.GetTranslation("Battle/Mulligan/extraWarlord");
		} else if (targetCard.mulliganOption != MulliganOptions.normal) {
			mulliganText.text = LocalizationManager.GetTranslation("Battle/Mulligan/" + targetCard.mulliganOption);
		}
	}
}
