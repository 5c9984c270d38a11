/*
 * Serializable settings for a board condition that CardAbility passes to BoardAnalysis. triggerIf
 * defaults to EqualTo.
 */
using UnityEngine;

[System.Serializable]
public class BoardCriteria
{
    public PlayersAffected playerTurn;
    public TargetCriteria countCriteria;
    public CountOptions countOptions;
    public int referenceValue;
    public StatFilterOptions triggerIf = StatFilterOptions.EqualTo;
}
