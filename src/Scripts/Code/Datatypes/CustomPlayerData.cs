/*
 * Holds serializable player data: decks keyed by string, a current deck string, tips, ads, daily
 * counters, guild group data, active timed events keyed by string, and the current event.
 */
using System;
using System.Collections.Generic;


[Serializable]
public class CustomPlayerData
{
    public Dictionary<String, OnlineDeckData> Decks { get; set; }
    public string currentDeck { get; set; }
    public TipsData tipsData { get; set; }
    public AdsPlayerData adsPlayerData { get; set; }
    public DailyCounters dailyCounters { get; set; }
    public SharedGroupData guildGroupData { get; set; }
    public Dictionary<string, PlayerTimedEventData> activeEvents { get; set; }
    public CurrentEvent currentEvent { get; set; }
}
