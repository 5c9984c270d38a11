using UnityEngine;

public class ScenarioVariables : ScriptableObject
{
    public int startingMana = 3;
    public int startingHand = 5;
    public int secondExtraCards = 1;
    public int maxMana = 10;
    public int maxCardsInHand = 10;

    public float clockTimeLimit = 60; //time in seconds to take an action
    public int clockCountdownSec = 10; //time in seconds when countdown sound is played
    public float clockPeriod1Percentage = 0.25f; //percentage of time spent when period 1 of battle music trigger
    public float clockPeriod2Percentage = 0.5f;
    public float clockPeriod3Percentage = 0.75f;

}
