// Description: Classes for storing important information about match results after the battle has ended

using UnityEngine;

public class MatchResultData
{
    public bool newResult;
    public MatchType matchType;
    public BattleWinner battleWinner;
    public bool showAdAfterMatch;
    public bool showAdPopupDirectly;
    public int grantedCurrency;
    public int playedLocation; // Now based on division instead of NetworkController.RankedTier
    public long battleElapsedTime; // Duration in Milliseconds
    public int endXp; // XP the player has after this match
    public SpecificPlayerResult playerResultData;
    public SpecificPlayerResult enemyResultData;

    public MatchResultData() { }
    /// <summary>
    /// newResult is set true here, while the parameterless constructor leaves it false and both
    /// side results null.
    /// </summary>
    public MatchResultData(BattleManager manager, BattleWinner battleWinner)
    {
        this.newResult = true;
        this.matchType = manager.matchType;
        this.battleWinner = battleWinner;
        // Both sides are built the same way, and the bool picks the player's or the enemy's raw
        // data, badge, warcry and stats.
        this.playerResultData = new SpecificPlayerResult(manager, true);
        this.enemyResultData = new SpecificPlayerResult(manager, false);
        // The division comes from the player's Elo as it stands when this object is made, not from
        // the enemy's.
        playedLocation = manager.globalVars.GetPlayerDivision(manager.playerData.currentEloRating);
        // Elapsed time is the manager's clock minus the stored battle start; for example 185000
        // minus 65000 gives 120000, which is two minutes.
        battleElapsedTime = manager.playerData.currentMillis() - manager.battleStartMillis;
    }
}

public class SpecificPlayerResult
{
    public RawCardScript heroUsed;
    public int startRank;
    public int endRank;
    public Sprite playerBadge;
    public Sprite guildBadge;
    public string playerName;
    public string playerClanName;
    public string playerWarcry;
    public PlayerBattleStats playerStats;

    public SpecificPlayerResult() { }
    public SpecificPlayerResult(BattleManager manager, bool isPlayer)
    {
        // isPlayer selects one side for every source below, so one result never mixes the two
        // players' data.
        DeckAndWarlordData rawData = isPlayer ? manager.playerRawBattleData : manager.enemyRawBattleData;
        heroUsed = rawData.deckWarlord;
        playerName = rawData.deckName;
        playerClanName = rawData.clanName;
        playerBadge = manager.GetBadge(isPlayer);
        playerWarcry = manager.GetWarcry(isPlayer);
        // The guild badge is held as a number in the raw data and is turned into a sprite through
        // the manager's guild sprite lookup.
        guildBadge = manager.guildSprites.GetGuildBadge(rawData.guildBadge);
        playerStats = isPlayer ? manager.playerBattleStats : manager.enemyBattleStats;
    }
}
