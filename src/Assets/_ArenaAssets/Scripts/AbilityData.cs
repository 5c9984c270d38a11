/*
 * Carries the context an ability runs with: the owning card, the acting card, the target, whose
 * turn it is, damage details and a priority. The five-argument constructor sets only the cards,
 * turn and priority, so the remaining fields are set by assignment afterwards.
 */
using UnityEngine;

public class AbilityData {
	public CardScript thisCard;
	public CardScript actingCard;
	public CardScript targetCard;
	public bool isPlayerTurn;
	public DamageInfo damageInfo;
	public bool whileInPlay;
	public bool whileInPlayVariable;
	public int priority;

	public bool blockPlayerActions;
	
	public AbilityData() {
	}

	public AbilityData(CardScript thisCard, CardScript actingCard, CardScript targetCard, bool isPlayerTurn, int priority) {
		this.thisCard = thisCard;
		this.actingCard = actingCard;
		this.targetCard = targetCard;
		this.isPlayerTurn = isPlayerTurn;
		this.priority = priority;
	}

	/// <summary>
	/// Builds a new instance field by field; blockPlayerActions is not carried over, so it stays
	/// false on the result.
	/// </summary>
	public AbilityData GetAbilityInstance() {
		AbilityData result = new AbilityData();
		result.thisCard = this.thisCard;
		result.actingCard = this.actingCard;
		result.targetCard = this.targetCard;
		result.isPlayerTurn = this.isPlayerTurn;
		result.damageInfo = this.damageInfo;
		result.whileInPlay = this.whileInPlay;
		result.whileInPlayVariable = this.whileInPlayVariable;
		result.priority = this.priority;
		return result;
	}
}
