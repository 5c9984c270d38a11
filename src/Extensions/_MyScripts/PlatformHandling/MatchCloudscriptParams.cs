/*
 * Each class is a [Serializable] bundle of public fields for one kind of call, filled in one go by
 * its constructor, which copies its arguments unchecked, nulls included. The match-end classes
 * share matchWon, held as a float, and differ in what else they carry: a player name, the
 * MatchInfo, the opponent and hero ids, or a campaign stage index. MatchStartedParams and
 * MatchResultParams carry the MatchInfo of the match.
 */
using System;

// Parameters of the CloudScript calls about matches and events (sent as the "param" of the call).

[Serializable]
public class EmptyParams
{
}

/// <summary>
/// Holds only the id of the deck; the constructor takes it as given.
/// </summary>
[Serializable]
public class DeckPurchaseParams
{
    public string deckId;

    public DeckPurchaseParams(string deckId)
    {
        this.deckId = deckId;
    }
}

[Serializable]
public class MatchStartedParams
{
    public MatchInfo matchInfo;

    public MatchStartedParams(MatchInfo matchInfo)
    {
        this.matchInfo = matchInfo;
    }
}

[Serializable]
public class MatchResultParams
{
    /// <summary>
    /// A float, not a bool; whatever value the caller passes is stored as it is.
    /// </summary>
    public float matchWon;
    public MatchInfo matchInfo;

    public MatchResultParams(float matchWon, MatchInfo matchInfo)
    {
        this.matchWon = matchWon;
        this.matchInfo = matchInfo;
    }
}

/// <summary>
/// Carries the record's name, its BattleRecordData and a flag saying whether the match was
/// cancelled.
/// </summary>
[Serializable]
public class MatchRecordParams
{
    public string recordName;
    public BattleRecordData battleRecord;
    public bool matchCancelled;

    public MatchRecordParams(string recordName, BattleRecordData battleRecord, bool matchCancelled)
    {
        this.recordName = recordName;
        this.battleRecord = battleRecord;
        this.matchCancelled = matchCancelled;
    }
}

/// <summary>
/// Names a record together with a player id.
/// </summary>
[Serializable]
public class RecoverRecordingData
{
    public string recordName;
    public string playerId;

    public RecoverRecordingData(string recordName, string playerId)
    {
        this.recordName = recordName;
        this.playerId = playerId;
    }
}

/// <summary>
/// The smallest match-end set: the result and the player's name.
/// </summary>
[Serializable]
public class EventMatchFinishedParams
{
    public float matchWon;
    public string playerName;

    public EventMatchFinishedParams(float matchWon, string playerName)
    {
        this.matchWon = matchWon;
        this.playerName = playerName;
    }
}

/// <summary>
/// Adds the opponent's id and name and both hero ids to the result and player name.
/// </summary>
[Serializable]
public class PracticeMatchFinishedParams
{
    public float matchWon;
    public string playerName;
    public string opponentId;
    public string opponentName;
    public string opponentHeroId;
    public string playerHeroId;

    public PracticeMatchFinishedParams(float matchWon, string playerName, string opponentId, string opponentName, string opponentHeroId, string playerHeroId)
    {
        this.matchWon = matchWon;
        this.playerName = playerName;
        this.opponentId = opponentId;
        this.opponentName = opponentName;
        this.opponentHeroId = opponentHeroId;
        this.playerHeroId = playerHeroId;
    }
}

/// <summary>
/// The same values as EventMatchFinishedParams, with the MatchInfo added last.
/// </summary>
[Serializable]
public class RankedMatchFinishedParams
{
    public float matchWon;
    public string playerName;
    public MatchInfo matchInfo;

    public RankedMatchFinishedParams(float matchWon, string playerName, MatchInfo matchInfo)
    {
        this.matchWon = matchWon;
        this.playerName = playerName;
        this.matchInfo = matchInfo;
    }
}

/// <summary>
/// Holds the values of PracticeMatchFinishedParams plus matchInfo. matchInfo comes second in the
/// constructor, so arguments cannot be passed in the same order as for that class.
/// </summary>
[Serializable]
public class UnrankedMatchFinishedParams
{
    public float matchWon;
    public MatchInfo matchInfo;
    public string playerName;
    public string opponentId;
    public string opponentName;
    public string opponentHeroId;
    public string playerHeroId;

    public UnrankedMatchFinishedParams(float matchWon, MatchInfo matchInfo, string playerName, string opponentId, string opponentName, string opponentHeroId, string playerHeroId)
    {
        this.matchWon = matchWon;
        this.matchInfo = matchInfo;
        this.playerName = playerName;
        this.opponentId = opponentId;
        this.opponentName = opponentName;
        this.opponentHeroId = opponentHeroId;
        this.playerHeroId = playerHeroId;
    }
}

/// <summary>
/// Holds no player name, only the result and an int stage index.
/// </summary>
[Serializable]
public class CampaignMatchFinishedParams
{
    public float matchWon;
    public int campaignStageIndex;

    public CampaignMatchFinishedParams(float matchWon, int campaignStageIndex)
    {
        this.matchWon = matchWon;
        this.campaignStageIndex = campaignStageIndex;
    }
}

/// <summary>
/// Holds only the opponent's id.
/// </summary>
[Serializable]
public class MatchCancelParams
{
    public string opponentId;

    public MatchCancelParams(string opponentId)
    {
        this.opponentId = opponentId;
    }
}
