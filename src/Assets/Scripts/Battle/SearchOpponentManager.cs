/*
 * Runs the player-versus-player matchmaking handshake over Photon RPCs, with a fallback to a bot
 * if no human arrives. SearchOpponent validates the local deck, moves to the battle room and
 * starts the WaitForHumanOpponent timeout. Once an opponent is found, RemoteStartBattle makes one
 * side send ReceiveStartGame; the other side answers with ReceiveAckStartGame. The first side then
 * sends its random numbers, the second stores them and confirms, and both sides exchange
 * serialized deck data. Each received deck is validated in ProcessEnemyDeck before the battle
 * starts. The searchStage field and the shared MatchData decide which incoming RPCs are still
 * accepted.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class SearchOpponentManager : MonoBehaviour
{
    public PhotonView photonView;

    public GameMenuManager manager;

    /// <summary>
    /// Gates the RPC handlers. ReceiveStartGame is only honored while SearchingOpponent, and the
    /// random-number and deck handlers only while LoadingOpponent, so stale or repeated messages
    /// are dropped.
    /// </summary>
    public SearchStage searchStage = SearchStage.Undefined;
    /// <summary>
    /// Read through the singleton on every access; nothing is cached on this component.
    /// </summary>
    public PlayerDataManager playerData { get { return PlayerDataManager.singletonManager; } }
    public bool firstPlayerInPvProom { get; set; } = false;
    private CosmeticsData cosmeticsData { get { return manager.playerData.cosmeticsData; } }
    private MatchData matchData { get { return GameMenuManager.matchData; } }

    /// <summary>
    /// Undefined keeps the implicit value 0, so a defaulted field reads as Undefined until
    /// SearchOpponent sets it.
    /// </summary>
    public enum SearchStage
    {
        Undefined,          // Error version
        ChooseMode = 10,    // Manager choosing the mode for the battle, all init visuals are set to this mode
        SearchingOpponent = 20,      // search opponent state
        LoadingOpponent = 30,
    }

    /// <summary>
    /// Returns true for exactly the five listed match types; any other type falls to the default
    /// branch and returns false.
    /// </summary>
    public bool IsNetworkedGame()
    {
        switch(matchData.matchType)
        {
            case MatchType.Ranked:
            case MatchType.Practice:
            case MatchType.ClosedDeck:
            case MatchType.Duel:
            case MatchType.Unranked:
                return true;
            default:
                return false;

        }
    }
    public void SendStartBattle(string opponentName)
    {
        CustomDebug.Log("RemoteStartBattle with challenger: " + opponentName);
        // The play mode travels as its enum name so the receiver can compare it string-to-string
        // with its own in ReceiveStartGame.
        photonView.RPC("ReceiveStartGame", PhotonTargets.All, opponentName, matchData.playMode.ToString());
    }

    public void AckStartBattle(string opponentName)
    {
        CustomDebug.Log("AckStartBattle with challenger: " + opponentName);
        photonView.RPC("ReceiveAckStartGame", PhotonTargets.All, opponentName);
    }

    private void SendRandomNumbers()
    {
        CustomDebug.Log("SendRandomNumbers with challenger: " + matchData.opponentId);
        // Sends this client's index and array; the receiving opponent overwrites its own copies
        // with them, so both clients hold the same sequence.
        photonView.RPC("ReceiveRandomNumbers", PhotonTargets.All, matchData.randomNumbersIndex, matchData.randomNumbers);
    }

    private void RandomNumbersReceived()
    {
        CustomDebug.Log("SendRandomNumbersReceived with challenger: " + matchData.opponentId);
        photonView.RPC("ReceivedRandomNumbers", PhotonTargets.All);
    }

    public void SendPlayerData()
    {
        CustomDebug.Log("SendPlayerData to challenger: " + matchData.opponentId);

        // The outgoing blob is the local player's deck and warlord data; the opponent rebuilds it
        // in ProcessEnemyDeck.
        string playerDataBlob = matchData.playerRawBattleData.GetSerializedData();

        photonView.RPC("ReceiveDeckData", PhotonTargets.All, playerDataBlob);
    }

    public void SearchOpponent(PlayModes mode, string roomName = "")
    {
        matchData.matchRoomName = roomName;
        // The stage changes before the asynchronous deck check returns. If validation fails, the
        // stage stays SearchingOpponent and the manager cancels the search.
        searchStage = SearchStage.SearchingOpponent;

        ValidateDeck(playerData.playFabId, matchData.playerRawBattleData, (success) =>
        {
            if (success)
            {
                BattleNetworkManager.singletonManager.MoveToBattleRoom();
                // Started by its string name so that CancelBattleSearch can stop it with
                // StopCoroutine using the same string.
                StartCoroutine("WaitForHumanOpponent");
            }
            else
            {
                manager.CancelSearchAfterOpponent();
            }
        });
    }

    // Called on Player 1 by the first and second player trying to enter a new room. RPC sent to all clients in the room, we look if they are the actual target and we connect.
    public void RemoteStartBattle(string opponentName, bool firstPlayerInRoom)
    {
        CustomDebug.Log("RemoteStartBattle with challenger: " + opponentName + ", battleStage " + searchStage + ", firstPlayerInRoom "+ firstPlayerInRoom);

        manager.RemoveCancelButton();

        BattleNetworkManager.singletonManager.FoundOpponent();

        CustomDebug.Log("New challenger: " + opponentName);
        matchData.opponentId = opponentName;
        playerData.notMatchWithPlayer = matchData.opponentId;

        // From here on only ReceiveAckStartGame, the random-number RPCs and ReceiveDeckData are
        // accepted on this client.
        searchStage = SearchStage.LoadingOpponent;

        // The first player in the room starts the handshake; the second, reached through
        // ReceiveStartGame with false, only acknowledges it.
        if (firstPlayerInRoom)
        {
            matchData.firstPlayerInPvProom = true;
            SendStartBattle(opponentName);
        }
        else
        {
            matchData.firstPlayerInPvProom = false;
            AckStartBattle(opponentName);
        }
    }

    public void ProcessEnemyDeck(string deckDataBlob)
    {
        // The enemy data is stored before validation, so WaitForHumanOpponent stops looping as
        // soon as it is set, whatever the validation result.
        matchData.enemyRawBattleData = new DeckAndWarlordData(deckDataBlob,playerData);

        ValidateDeck(matchData.opponentId, matchData.enemyRawBattleData, (success) =>
        {
            CustomDebug.Log("Finished validating player deck. Success? " + success);
            if (success)
            {
                CustomDebug.Log("Finished preparing opponent data");
                StartCoroutine(manager.StartBattle());
            }
            else
            {
                ErrorValidatingEnemyDeck();
            }
        });
    }

    /// <summary>
    /// Builds a count per card uniqueId from the shuffled library. For example, cards a, a, b give
    /// {a: 2, b: 1}. The counts and the warlord id go to the player data's ValidatePlayerDeck,
    /// which receives the callback.
    /// </summary>
    void ValidateDeck(string playerId, DeckAndWarlordData deckData, Action<bool> callback)
    {
        // Play modes that do not require owned cards skip validation and report success at once.
        if(!MatchData.ShouldOwnCards(matchData.playMode))
        {
            CustomDebug.Log("No need to validate deck in play mode " + matchData.playMode);
            callback(true);
            return;
        }
        var cardBalance = new Dictionary<string, int>();
        var warlordId = deckData.deckWarlord.uniqueId;
        for (int i = 0; i < deckData.shuffledCardLibrary.Count; i++)
        {
            var id = deckData.shuffledCardLibrary[i].uniqueId;
            if (cardBalance.ContainsKey(id))
            {
                cardBalance[id]++;
            }
            else
            {
                cardBalance.Add(id, 1);

            }

        }

        manager.playerData.ValidatePlayerDeck(playerId, new { Cards = cardBalance, WarlordId = warlordId }, callback);

    }

    public void ErrorValidatingEnemyDeck()
    {
        CustomDebug.LogError("Enemy deck failed to be validated. Enemy player: " + matchData.opponentId);
        manager.CancelSearchAfterOpponent();
    }

    public void FinishedLeavingSearch()
    {
        CustomDebug.Log("FinishedLeavingSearch");
        manager.CancelSearch();
    }

    float GetTimeToWaitForOpponent()
    {
        // Time to wait (sec) before selecting an IA opponent
        if(matchData.matchType == MatchType.Practice)
        {
            // About a billion seconds, so in practice Practice and Duel searches never time out
            // into a bot match.
            return 1000000000;
        }

        if(matchData.matchType == MatchType.Duel)
        {
            return 1000000000;
        }

        float waitTime = manager.globalVars.waitForHumanBeforeAI;
        // In the editor, a static development value replaces the global wait time.
        if (Application.isEditor)
            waitTime = GameStaticData.devWaitForHumanSec;
        return waitTime;
    }
    
    // Coroutine that waits for a human opponent as part of the matchmaking; if nobody shows up before the timeout, switches to a bot.
    public IEnumerator WaitForHumanOpponent()
    {

        var startTime = System.DateTime.UtcNow;
        float waitTime = GetTimeToWaitForOpponent();
        CustomDebug.Log("Start WaitForHumanOpponent, sec wait " + waitTime);
        // Ends on timeout or as soon as an opponent deck has been received.
        while (System.DateTime.UtcNow.Subtract(startTime).TotalSeconds < waitTime  &&  matchData.enemyRawBattleData == null)
        {
            // A UI state equal to the enum's default value ends the coroutine without falling back
            // to a bot.
            if (manager.UIstate == default(UIstateOptions))
            {
                yield break;
            }
            
            yield return null;
        }
        CustomDebug.Log("Finished waiting for human opponent");
        
        // `this != null` uses Unity's destroyed-object check. The bot fallback runs only if the
        // screen is still waiting for an opponent.
        if (this != null && manager.UIstate == UIstateOptions.waitForOpponent)
        {
            // A recorded opponent id means a handshake began, so no bot is started even if the
            // timeout expired.
            if (!string.IsNullOrEmpty(matchData.opponentId))  // if no ws connection after time, player is AI
            {
                CustomDebug.Log("Human opponent was found!");
                yield break;
            }
            else
            {
                CustomDebug.Log("$$$ No human opponent was found!");

                manager.ChangeToBotBattle();
            }
        }
    }

    #region RemoteProcedureCalls

    //Sent by the first player to the second that was waiting for his challenger, telling him that he is starting the battle. Now both players have to synchronize random numbers.
    [PunRPC]
    void ReceiveStartGame(string opponentDesired, string playMode, PhotonMessageInfo mi)
    {
        CustomDebug.Log("ReceiveStartGame with opponentDesired " + opponentDesired + " and this player is " + PhotonNetwork.player.NickName + "; from sender " + mi.sender.NickName + ", battleStage " + searchStage+", playMode "+ playMode);

        // RPCs go to PhotonTargets.All, so every client in the room receives them; only the named
        // target continues.
        if (opponentDesired != PhotonNetwork.player.NickName)
            return;

        if (searchStage != SearchStage.SearchingOpponent)
        {
            return;
        }
        
        // Mismatched play modes are reported back to the sender, who then leaves the battle in
        // ReceiveWrongPlayMode.
        if(playMode != matchData.playMode.ToString())
        {
            CustomDebug.LogError("Received start game with wrong playmode "+ playMode + ", vs expected "+matchData.playMode);
            photonView.RPC("ReceiveWrongPlayMode", PhotonTargets.All, mi.sender.NickName, matchData.playMode.ToString());
            return;
        }
        
        manager.RemoveCancelButton();

        CustomDebug.Log("Processing ReceiveStartGame");
        // Passing false makes this client the acknowledging side and records the sender as the
        // opponent.
        RemoteStartBattle(mi.sender.NickName, false);
    }
    
    // Sent by the second player that was waiting for his challenger to the first, telling him that he is joining the battle. Now both players have to synchronize random numbers.
    [PunRPC]
    void ReceiveAckStartGame(string opponentDesired, PhotonMessageInfo mi)
    {
        CustomDebug.Log("ReceiveAckStartGame with opponentDesired " + opponentDesired + " and this player is " + PhotonNetwork.player.NickName + "; from sender " + mi.sender.NickName + ", battleStage " + searchStage);

        if (opponentDesired != PhotonNetwork.player.NickName)
            return;

        if (searchStage != SearchStage.LoadingOpponent)
        {
            return;
        }
        CustomDebug.Log("Processing ReceiveAckStartGame");


        // Acknowledgement received, so the first player now pushes its random numbers.
        SendRandomNumbers();
    }
    [PunRPC]
    void ReceiveWrongPlayMode(string opponentDesired, string playMode, PhotonMessageInfo mi)
    {
        CustomDebug.Log("ReceiveWrongPlayMode with opponentDesired " + opponentDesired + " and this player is " + PhotonNetwork.player.NickName + "; from sender " + mi.sender.NickName + ", battleStage " + searchStage+". Play mode "+playMode+" vs expected "+matchData.playMode);

        if (opponentDesired != PhotonNetwork.player.NickName)
            return;

        // battle is ending because of wrong settings, disconnect from now
        BattleNetworkManager.singletonManager.LeaveBattle();
        manager.CancelSearchAfterOpponent();
    }

    [PunRPC]
    void ReceiveRandomNumbers(int arrayIndex, int[] receivedRandomNumbers, PhotonMessageInfo mi)
    {
        CustomDebug.Log("ReceiveRandomNumbers with opponentName " + matchData.opponentId + " from sender " + mi.sender.NickName + ", battleStage " + searchStage);

        // Messages from any sender other than the recorded opponent are ignored.
        if (matchData.opponentId != mi.sender.NickName)
            return;

        if (searchStage != SearchStage.LoadingOpponent)
        {
            return;
        }

        matchData.randomNumbersIndex = arrayIndex;
        matchData.randomNumbers = receivedRandomNumbers;
        // The confirmation is sent before the deck data. The first player sends its own deck only
        // after it receives that confirmation in ReceivedRandomNumbers.
        RandomNumbersReceived();
        SendPlayerData();
    }

    [PunRPC]
    void ReceivedRandomNumbers(PhotonMessageInfo mi)
    {
        CustomDebug.Log("ReceivedRandomNumbers with opponentName " + matchData.opponentId + " from sender " + mi.sender.NickName + ", battleStage " + searchStage);

        if (matchData.opponentId != mi.sender.NickName)
            return;

        if (searchStage != SearchStage.LoadingOpponent)
        {
            return;
        }


        // Completes the exchange on the first player's side; both players have now sent their deck
        // data.
        SendPlayerData();
    }

    [PunRPC]
    void ReceiveDeckData(string deckDataBlob, PhotonMessageInfo mi)
    {
        CustomDebug.Log("ReceiveDeckData with opponentName " + matchData.opponentId + " from sender " + mi.sender.NickName + ", battleStage " + searchStage);

        if (matchData.opponentId != mi.sender.NickName)
            return;

        if (searchStage != SearchStage.LoadingOpponent)
        {
            return;
        }

        // Runs on both clients, each validating the deck the other one sent.
        ProcessEnemyDeck(deckDataBlob);
        
    }
    #endregion


    public void CancelBattleSearch()
    {
        CustomDebug.Log("Cancel battle search");
        // Stops the timeout coroutine first so it cannot switch to a bot battle while the search
        // is being cancelled.
        StopCoroutine("WaitForHumanOpponent");
        BattleNetworkManager.singletonManager.CancelBattleSearch();
    }

    public void CancelSearchForDisconnect()
    {
        manager.CancelSearchForDisconnect();
    }

    public void FinishedLeavingBattleSearchRoom()
    {
        manager.StartBotBattle();
    }

}
