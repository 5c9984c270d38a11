/*
 * Holds a serialized damage range and type; GetAverageDamage hands the range, value options, both
 * cards and multiplier unchanged to AbilityLogic.GetAverageValue.
 */
using UnityEngine;

[System.Serializable]
public class DamageCriteria {
	public int minDamage = 1;
	public int maxDamage = 1;
	public ChooseValueOptions valueOptions;
	public DamageType damageType;

	public int GetAverageDamage(CardScript thisCard, CardScript targetCard, int multiplierFactor) {
		return AbilityLogic.GetAverageValue(valueOptions, minDamage, maxDamage, thisCard, targetCard, multiplierFactor);
	}
}
