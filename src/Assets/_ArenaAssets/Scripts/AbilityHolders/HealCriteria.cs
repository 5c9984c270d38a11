/*
 * Holds a serialized heal range, averaged by the same AbilityLogic.GetAverageValue call that
 * DamageCriteria uses.
 */
using UnityEngine;

[System.Serializable]
public class HealCriteria {
	public int minValue = 1;
	public int maxValue = 1;
	public ChooseValueOptions valueOptions;

	public int GetAverageValue(CardScript thisCard, CardScript targetCard, int multiplierFactor) {
		return AbilityLogic.GetAverageValue(valueOptions, minValue, maxValue, thisCard, targetCard, multiplierFactor);
	}
}
