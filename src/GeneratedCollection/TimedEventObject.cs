/*
 * Serializable data that describes a timed event and a player's progress in it. TimedEventObject
 * is an asset that wraps one offline TimedEventMainData. Its private fields are saved by Unity and
 * exposed through properties, several of which turn enum fields into names and parse names back.
 * Stage, prize, guild prize and faction classes nest inside that data. PlayerTimedEventData holds
 * one player's state, DisplayedEvent pairs it with an event definition, and WinPrize records a
 * crate id with a quantity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TimedEventObject : ScriptableObject {

	#region members

	public TimedEventMainData offlineEvent;

	#endregion

};

[Serializable]
public class TimedEventMainData {

	#region editor visible variables

	/// <summary>
	/// SerializeField lets Unity save and show private fields in the inspector while code goes
	/// through the properties.
	/// </summary>
	[SerializeField]
	private string uniqueId;

	public string UniqueId {
		get { return uniqueId; }
		set { uniqueId = value; }
	}

	[SerializeField]
	private string factionStat;

	public string FactionStat {
		get { return factionStat; }
		set { factionStat = value; }
	}

	[SerializeField]
	private string minClientVersion;

	public string MinClientVersion {
		get { return minClientVersion; }
		set { minClientVersion = value; }
	}

	[SerializeField]
	private EventStatNames eventStatName;

	/// <summary>
	/// The setter maps a null or empty name to ClanEventRating; any other name goes through
	/// Enum.Parse, which is case-sensitive and throws on an unknown name.
	/// </summary>
	public string EventStatName {
		get {
			if(string.IsNullOrEmpty(eventStatName.ToString())) {
				return EventStatNames.ClanEventRating.ToString();
			}
			return eventStatName.ToString();
		}
		set {
			if(string.IsNullOrEmpty(value)) {
				eventStatName = EventStatNames.ClanEventRating;
			}
			else {
				eventStatName = (EventStatNames)Enum.Parse(typeof(EventStatNames), value);
			}
		}
	}

	[SerializeField]
	private TimedEventType eventType;

	/// <summary>
	/// Round-trips the enum by name; for example, setting the name of a defined TimedEventType
	/// stores that value, while an unknown name makes Enum.Parse throw.
	/// </summary>
	public string EventType {
		get { return eventType.ToString(); }
		set { eventType = (TimedEventType)Enum.Parse(typeof(TimedEventType), value); }
	}


	[SerializeField]
	private int costInGems;

	[SerializeField]
	private int initialChances;

	[SerializeField]
	private EventBattleBg introSprite;

	[SerializeField]
	private string eventTextFrom;

	[SerializeField]
	private bool canPlayMultipleTimesFlag;

	[SerializeField]
	private string blockingEventID;

	[SerializeField]
	private int xpPerVictory;

	[SerializeField]
	private int xpPerDefeat;

	[SerializeField]
	private CrappyDate startDate;

	[SerializeField]
	private CrappyDate endDate;

	/// <summary>
	/// Of the three version fields, only eventVersionLive has a property in this class.
	/// </summary>
	[SerializeField]
	private int eventVersion;

	[SerializeField]
	private int eventVersionPreprod;

	[SerializeField]
	private int eventVersionLive;

	/// <summary>
	/// The stage, prize, guild prize and faction lists are public fields, so Unity serializes them
	/// directly without properties.
	/// </summary>
	public List<TimedEventStageData> stageData;

	public List<TimedEventPrizeData> prizesData;

	public List<GuildPrizes> guildPrizesData;

	public FactionData faction1Data;

	public FactionData faction2Data;
	
	/// <summary>
	/// Readable only through IsTestEvent; this class has no setter for it.
	/// </summary>
	[SerializeField]
	private bool testEvent;

	#endregion

	#region properties

	public EventBattleBg IntroSprite {
		get { return introSprite; }
		set { introSprite = value; }
	}

	public string EventTextFrom {
		get { return eventTextFrom; }
		set { eventTextFrom = value; }
	}

	public int CostInGems {
		get { return costInGems; }
		set { costInGems = value; }
	}

	public int InitialChances {
		get { return initialChances; }
		set { initialChances = value; }
	}

	public bool CanPlayMultipleTimesFlag {
		get { return canPlayMultipleTimesFlag; }
		set { canPlayMultipleTimesFlag = value; }
	}

	public string BlockingEventID {
		get { return blockingEventID; }
		set { blockingEventID = value; }
	}

	public int XpPerVictory {
		get { return xpPerVictory; }
		set { xpPerVictory = value; }
	}

	public int XpPerDefeat {
		get { return xpPerDefeat; }
		set { xpPerDefeat = value; }
	}

	/// <summary>
	/// Reads and writes only eventVersionLive.
	/// </summary>
	public int CurrentEventVersion {
		get {return eventVersionLive; }
		set { eventVersionLive = value; }
	}

	public CrappyDate StartDate {
		get { return startDate; }
		set { startDate = value; }
	}

	public CrappyDate EndDate {
		get { return endDate; }
		set { endDate = value; }
	}

	#endregion

	#region methods

	/// <summary>
	/// Returns the enum value itself, while EventType returns its name.
	/// </summary>
	public TimedEventType GetEventType() {
		return eventType;
	}

	public EventBattleBg GetEventIntroSprite() {
		return introSprite;
	}

	public bool IsTestEvent() {
		return testEvent;
	}

	#endregion
};


/// <summary>
/// One stage of an event: its type, enemy deck id, background and prize, with the type and
/// background exposed as enum names.
/// </summary>
[Serializable]
public class TimedEventStageData {
	[SerializeField]
	private TimedEventStageType stageType;

	public string StageType {
		get { return stageType.ToString(); }
		set { stageType = (TimedEventStageType)Enum.Parse(typeof(TimedEventStageType), value); }
	}

	[SerializeField]
	private string enemyDeckID;

	public string EnemyDeckID {
		get { return enemyDeckID; }
		set { enemyDeckID = value; }
	}

	[SerializeField]
	private EventBattleBg stageBg;

	/// <summary>
	/// Setting an unknown background name makes Enum.Parse throw.
	/// </summary>
	public string StageBg {
		get { return stageBg.ToString(); }
		set { stageBg = (EventBattleBg)Enum.Parse(typeof(EventBattleBg), value); }
	}

	[SerializeField]
	private EventPrizeData prizeData;

	public EventPrizeData PrizeData {
		get { return prizeData; }
		set { prizeData = value; }
	}

	#region methods

	public TimedEventStageType GetStageType() {
		return stageType;
	}

	public EventBattleBg GetStageBg() {
		return stageBg;
	}
	#endregion
}


[Serializable]
public class TimedEventPrizeData {
	[SerializeField]
	private int stage;

	/// <summary>
	/// Wraps the field named stage, which gives the stage this prize belongs to.
	/// </summary>
	public int StagePrize {
		get { return stage; }
		set { stage = value; }
	}

	[SerializeField]
	private EventPrizeData prizeData;

	public EventPrizeData PrizeData {
		get { return prizeData; }
		set { prizeData = value; }
	}
}

[Serializable]
public class GuildPrizes {
	[SerializeField]
	private int position;

	public int Position {
		get { return position; }
		set { position = value; }
	}
	[SerializeField]
	private int topPosition;

	public int TopPosition {
		get { return topPosition; }
		set { topPosition = value; }
	}

	[SerializeField]
	private string prize;

	public string Prize {
		get { return prize; }
		set { prize = value; }
	}
	[SerializeField]
	private CratePrizeSprite prizeSprite;

	public int PrizeSprite {
		// Exposes the sprite as its integer value; the setter casts any int without checking that
		// it names a defined sprite.
		get { return (int)prizeSprite; }
		set { prizeSprite = (CratePrizeSprite)value; }
	}

	public CratePrizeSprite GetPrizeSprite() {
		return prizeSprite;
	}
}

[Serializable]
public class FactionData {

	[SerializeField]
	private EventArmy army;

	[SerializeField]
	private string rewardCardId;

	[SerializeField]
	private List<string> decks;

	public List<string> Decks {
		get { return decks; }
		set { decks = value; }
	}

	public EventArmy FactionArmy {
		get { return army; }
		set { army = value; }
	}
	public string FactionRewardCardId {
		get { return rewardCardId; }
		set { rewardCardId = value; }
	}
	
}

[Serializable]
public class EventPrizeData {

	[SerializeField]
	private CratePrizeSprite prizeSprite;

	public string PrizeSprite {
		get { return prizeSprite.ToString(); }
		// Unlike the other name setters, an unknown name falls back to CrateBlue instead of
		// throwing; the match is case-sensitive.
		set { prizeSprite = Enum.IsDefined(typeof(CratePrizeSprite), value) ? (CratePrizeSprite)Enum.Parse(typeof(CratePrizeSprite), value) : CratePrizeSprite.CrateBlue; }
	}

	[SerializeField]
	private string catalogItem;

	public string CatalogItem {
		get { return catalogItem; }
		set { catalogItem = value; }
	}

	#region methods

	public CratePrizeSprite GetPrizeSprite() {
		return prizeSprite;
	}
	#endregion
}

/// <summary>
/// One player's progress in a timed event, held in auto-properties.
/// </summary>
[Serializable]
public class PlayerTimedEventData {

	/// <summary>
	/// Leaves every property at its default value.
	/// </summary>
	public PlayerTimedEventData() {

	}

	/// <summary>
	/// Starts fresh progress for an event: copies its id and zeroes the counters and flags, while
	/// StagesLost and the lists stay null.
	/// </summary>
	public PlayerTimedEventData(TimedEventMainData timedEventData) {
		TimedEventID = timedEventData.UniqueId;
		EventCompletedFlag = false;
		CurrentStage = 0;
		AttemptsLeft = 0;
		RankedScore = 0;
		NonRankedScore = 0;
		AmountPaid = 0;
	}

	public string TimedEventID { get; set; }

	public bool AlreadySeenFlag { get; set; }

	public bool EventCompletedFlag { get; set; }

	public bool EventCompletedOnceFlag { get; set; }

	public int CurrentStage { get; set; }

	public int AttemptsLeft { get; set; }

	public int RankedScore { get; set; }

	public int NonRankedScore { get; set; }

	public int[] StagesLost { get; set; }

	public int AmountPaid { get; set; }

	public int EventVersion {get; set;}
	
	public string PlayerHeroId {get; set;}
	public string PlayerDeckId {get; set;}
	public List<WinPrize> PrizeArray { get; set; }
	public int PrizeQty { get; set; }
	
	public int Faction { get; set; }
	public List<string> SelectableHeroes { get; set; }
	public List<string> SelectableDecks { get; set; }

	#region methods

	/// <summary>
	/// Copies most fields from the temporary record; list references are shared, not cloned.
	/// AlreadySeenFlag, RankedScore, NonRankedScore, StagesLost and PrizeQty are left unchanged.
	/// </summary>
	public void CopyDataFromTempEvent(PlayerTimedEventData tempData) {
		TimedEventID = tempData.TimedEventID;
		AttemptsLeft = tempData.AttemptsLeft;
		CurrentStage = tempData.CurrentStage;
		EventVersion = tempData.EventVersion;
		EventCompletedFlag = tempData.EventCompletedFlag;
		EventCompletedOnceFlag = tempData.EventCompletedOnceFlag;
		AmountPaid = tempData.AmountPaid;
		PlayerHeroId = tempData.PlayerHeroId;
		PlayerDeckId = tempData.PlayerDeckId;
		SelectableHeroes = tempData.SelectableHeroes;
		SelectableDecks = tempData.SelectableDecks;
		Faction = tempData.Faction;
		PrizeArray = tempData.PrizeArray;
	}

	#endregion
}


/// <summary>
/// Pairs a player's progress with the event definition it belongs to.
/// </summary>
public class DisplayedEvent {
	public PlayerTimedEventData eventPlayerData;
	public TimedEventMainData eventMainData;
}


/// <summary>
/// A crate id together with the number of crates won.
/// </summary>
public class WinPrize {
	public string CrateId;
	public int PrizeQty;
}
