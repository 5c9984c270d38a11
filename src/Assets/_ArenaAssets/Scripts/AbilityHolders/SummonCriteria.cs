/*
 * Serialized summon settings: the candidate units, which side receives them, and the positions
 * they are created at and moved to.
 */
using UnityEngine;

[System.Serializable]
public class SummonCriteria {
	[Header("Only one will be created each time")]
	public bool isForEnemy;
	[Tooltip("If >1, one will be chosen at random")]
	public RawCardScript[] unitsToSummon;
	public PositionOption createAtPos;
	public PositionOption moveToPos;
	public bool summonAllTargets;
	public bool chooseCardInPlay;
	public bool keepEffects;
}
