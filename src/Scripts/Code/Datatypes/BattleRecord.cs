/*
 * Records one match as plain data: match type, random numbers, opponent id, both decks in
 * serialized form, who went first, both action logs, both mulligans and a server timestamp in ts.
 */
using System.Collections.Generic;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using System.IO;
using PlayFab.CloudScriptModels;
using PlayFab.Json;
using DarkTonic.MasterAudio;

public class BattleRecordData
{
    public MatchType type { get; set; }

    public int[] rngNum { get; set; }

    public string oppId { get; set; }
    public SerializedPlayerDeckData oppData { get; set; }
    public SerializedPlayerDeckData playerData { get; set; }
    public bool first { get; set; }

    public List<PlayerAction> playerLog { get; set; }
    public List<PlayerAction> enemyLog { get; set; }

    public int[] playerMulligan { get; set; }
    public int[] enemyMulligan { get; set; }

    public long ts;

    /// <summary>
    /// The parameterless constructor lets serializers create an empty record and then fill its
    /// properties.
    /// </summary>
    public BattleRecordData() { }

    public BattleRecordData(MatchData matchData, long currentServerTime)
    {
        this.type = matchData.matchType;
        this.rngNum = matchData.randomNumbers;
        this.oppId = matchData.opponentId;
        this.oppData = matchData.enemyRawBattleData.GetSerializedDeckData();
        this.playerData = matchData.playerRawBattleData.GetSerializedDeckData();
        this.first = matchData.firstPlayerInPvProom;
        // The logs and mulligan arrays are the same instances held by matchData, so changes made
        // to them afterwards also show in this record.
        this.playerLog = matchData.playerActionsLog;
        this.enemyLog = matchData.enemyActionsLog;
        this.playerMulligan = matchData.playerMulligan;
        this.enemyMulligan = matchData.enemyMulligan;
        this.ts = currentServerTime;
    }
}
