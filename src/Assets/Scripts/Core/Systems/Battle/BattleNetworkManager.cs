/*
 * Drives the online side of a match through one status value, battleConnectionStatus.
 * MoveToBattleRoom sets it from the match type in the shared GameMenuManager.matchData, and the
 * Event methods, called back by NetworkCustomManager, branch on it to join, leave, hide or retry
 * rooms. Random matchmaking starts in ConnectToBattleRoom with a narrow rating or win window and
 * widens it on each EventRandomJoinFailed until it creates its own room. Disconnects move the
 * status to tryingToReconnect or waitingOpponentReconnection, and the matching join events restore
 * connected. BattleManager or SearchOpponentManager must be registered through the Setup methods
 * for the battle and search callbacks to reach them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
 
public class BattleNetworkManager : MonoBehaviour
{
    // Active public for the moment; review
    public static BattleNetworkManager singletonManager;
    /// <summary>
    /// Source of the local player's rating, event stage, ids, guild, login state and server time
    /// read during matchmaking.
    /// </summary>
    public PlayerDataManager playerData;
 
    /// <summary>
    /// Set by SetupBattleManager; when non-null it takes precedence over searchManager in the leave
    /// paths, and several callbacks check it for null before using it.
    /// </summary>
    private BattleManager battleManager;
    /// <summary>
    /// Set by SetupSearchOpponentManager; receives start-battle, leave and cancel calls while an
    /// opponent is being looked for.
    /// </summary>
    private SearchOpponentManager searchManager;
    [SerializeField] private NetworkCustomManager networkManager;
 
    /// <summary>
    /// Counts TryReconnecting calls; it is only read by that method's log line.
    /// </summary>
    private int reconnectionAttempts = 0;
    
    /// <summary>
    /// Current half-width of the rating window, shared by ranked and unranked searches;
    /// ConnectToBattleRoom resets it to the first step of the matching table and
    /// EventRandomJoinFailed widens it.
    /// </summary>
    private int currentRatingDiff = (int)RatingDifference.firstStep;
    /// <summary>
    /// Current half-width of the closed-deck win window, reset and widened the same way.
    /// </summary>
    private int currentArenaWinsDiff = (int)ArenaWinsDifference.firstStep;
    
    /// <summary>
    /// Players rated below this keep their first-step lower bound when the window widens, and
    /// ranked players at or below it stop widening once the step reaches secondStep.
    /// </summary>
    private int secondRatingThreshold = 1000;
    
    public bool firstPlayerInPvProom { get; set; }
    /// <summary>
    /// Only this class writes it; each Event callback reads it to decide what a room event means.
    /// </summary>
    public BattleConnectionStatus battleConnectionStatus { get; private set; }

    /// <summary>
    /// Reads and writes the static GameMenuManager.matchData, so match type, opponent id and room
    /// name are shared with the menu code.
    /// </summary>
    MatchData matchData { get => GameMenuManager.matchData; set => GameMenuManager.matchData = value; }

    /// <summary>
    /// Ranked rating half-widths, tried in order; reaching thirdStep makes the next failed join
    /// create a room.
    /// </summary>
    private enum RatingDifference { firstStep = 80, secondStep = 150, thirdStep = 280 }
    /// <summary>
    /// Unranked half-widths; the unranked search stops only at thirdStep.
    /// </summary>
    private enum RatingDifferenceFriendly { firstStep = 240, secondStep = 450, thirdStep = 840 }
    /// <summary>
    /// Closed-deck win-count half-widths; reaching thirdStep makes the next failure create a room.
    /// </summary>
    private enum ArenaWinsDifference { firstStep = 2, secondStep = 4, thirdStep = 5 }
    
    void Start ()
    {
        // Keeps the first instance: a second one destroys its own GameObject and returns before it
        // can overwrite the network manager's back-reference.
        if (singletonManager != null) // To avoid loosing GM
        {
            DestroyImmediate(this.gameObject);
            return;
        }
        else
        {
            singletonManager = this;
        }
        
        // Registers this instance so NetworkCustomManager can deliver the Event callbacks below.
        networkManager.SetBattleNetworkManager(this);
        battleConnectionStatus = BattleConnectionStatus.undefined;
    }
 
    #region Awake and Start
	 
	 
    public void SetupBattleManager (BattleManager manager)
    {
        battleManager = manager;
    }
 
    public void SetupSearchOpponentManager (SearchOpponentManager manager)
    {
        searchManager = manager;
    }
    public void MoveToBattleRoom()
    {
        // Maps the match type to a status before connecting, because the lobby and room callbacks
        // that the connection triggers branch on that status.
        CustomDebug.Log($"MoveToBattleRoom, with battleConnectionStatus {battleConnectionStatus}, playMode {matchData.matchType}");
        
        switch (matchData.matchType)
        {
            case MatchType.Ranked:
            case MatchType.ClosedDeck:
            case MatchType.Unranked:
                battleConnectionStatus = BattleConnectionStatus.searchingRandomOponent;
            break;
            case MatchType.Practice:
            case MatchType.Duel:
                battleConnectionStatus = BattleConnectionStatus.practice;
            break;
            case MatchType.PracticeOffline:
            case MatchType.EventAI:
            case MatchType.Tutorial:
            case MatchType.Campaign:
            case MatchType.TutorialReplay:
                battleConnectionStatus = BattleConnectionStatus.playingOffline;
            break;
            case MatchType.RankedBot:
            case MatchType.ClosedDeckBot:
            case MatchType.UnrankedBot:
                // Bot modes get playingOfflinePvp, so they still pass the check below, though
                // ConnectToBattleRoom does nothing for them; in EventJoinedLobby this status calls
                // the search manager's FinishedLeavingBattleSearchRoom.
                battleConnectionStatus = BattleConnectionStatus.playingOfflinePvp;
            break;
            default:
                CustomDebug.LogError("Unhandled battleConnectionStatus in MoveToBattleRoom: " + battleConnectionStatus);
                battleConnectionStatus = BattleConnectionStatus.playingOffline;
            break;
        }
        // Matchmaking starts here only on a true result with an online status; EventJoinedLobby
        // also calls ConnectToBattleRoom for searching and practice statuses, so the search can
        // start from the lobby callback as well.
        bool connected = networkManager.PrepareToConnectToBattleRoom();
        if (connected && battleConnectionStatus != BattleConnectionStatus.playingOffline)
        {
            ConnectToBattleRoom(matchData.matchType);
        }
    }
    #endregion
 
    #region Main Functions
 
    public void LeaveBattleRoom()
    {
        // Set first so the join, lobby and disconnect callbacks caused by leaving are treated as
        // part of leaving. A registered battleManager takes precedence: for a networked battle the
        // room is removed and then left; a networked search room is left only when no
        // battleManager exists, and non-networked games leave no room.
        battleConnectionStatus = BattleConnectionStatus.leavingBattle;
        if(battleManager != null)
        {
            if (battleManager.IsNetworkedGame())
            {
                networkManager.RemoveRoomAfterLeaving();
                networkManager.LeaveRoom(); // Leaves room locally
            }
        }
        else if (searchManager != null)
        {
            if (searchManager.IsNetworkedGame())
            {
                networkManager.LeaveRoom(); // Leaves room locally
            }       
            
            
        }
    }
 
    // For when player goes back to menu, or during tutorial
    public void LeaveBattle()
    {
        // Leaves any room first, then tells whichever manager is registered, battle first, that
        // leaving has finished; the leavingBattle branches in EventJoinedRoom and EventJoinedLobby
        // finish the network side.
        LeaveBattleRoom();
 
        battleConnectionStatus = BattleConnectionStatus.leavingBattle;
        
        if (battleManager != null)
        {
            battleManager.FinishedLeavingBattle(); // May be beginning game
        }
        else if (searchManager != null)
        {
            searchManager.FinishedLeavingSearch();
        }
    }
 
    public void CancelBattleSearch()
    {
        // Cleared so a later room join outside a battle is left instead of started; the room is
        // only left when the player is logged in.
        battleConnectionStatus = BattleConnectionStatus.undefined;
        
        if (playerData.IsLoggedIn)
        {
            networkManager.LeaveCurrentRoom();
        }
    }
 
    public void FoundOpponent ()
    {
        // Marks the match as live, which is the status EventDisconnected and
        // EventPlayerDisconnected treat as an in-battle loss of connection.
        battleConnectionStatus = BattleConnectionStatus.connected;
    }
 
    public void TryReconnecting(bool skipReconnectAttempt = false)
    {
        // Expects tryingToReconnect and logs an error otherwise, but still proceeds. With
        // skipReconnectAttempt true only the counter moves; EventDisconnected passes true, and the
        // rejoin then comes from EventJoinedLobby calling ReconnectToBattleRoom while the status
        // is tryingToReconnect.
        if(battleConnectionStatus != BattleConnectionStatus.tryingToReconnect)
        {
            CustomDebug.LogError("TryReconnecting when battleConnectionStatus " + battleConnectionStatus);
        }
        CustomDebug.LogWarning("TryReconnecting attempt " + reconnectionAttempts);
        if (!skipReconnectAttempt)
        {
            networkManager.ReconnectToBattleRoom();
        }
        reconnectionAttempts++;
    }
       
    public static string GetPracticeRoomName(string firstPlayerId)
    {
        // Prefixes the given player id, so "p1" gives "Practice_p1".
        return "Practice_" + firstPlayerId;
    }
    #endregion
 
    #region Matchmaking Functions
 
    // For when you want to play a battle of any type online
    private void ConnectToBattleRoom (MatchType matchType)
    {
        CustomDebug.Log("Called ConnectToBattleRoom with playMode = " + matchType + " and battleConnectionStatus " + battleConnectionStatus);
        
        // Each random search restarts from the first step of its table, so a new search never
        // inherits the widened window of an earlier one. The upper bound is passed first: rating
        // 1200 asks ranked for 1120 to 1280 and unranked for 960 to 1440, and closed deck at stage
        // 3 asks for 1 to 5 wins.
        switch (matchType)
        {
            case MatchType.Ranked:
                int playersRating = playerData.currentEloRating;
                currentRatingDiff = (int) BattleNetworkManager.RatingDifference.firstStep;
 
                networkManager.DoJoinRandomRankedRoom(playersRating + currentRatingDiff, playersRating - currentRatingDiff, playerData.notMatchWithPlayer);
            break;
            
            case MatchType.Unranked:
                playersRating = playerData.currentEloRating;
                currentRatingDiff = (int) BattleNetworkManager.RatingDifferenceFriendly.firstStep;
 
                networkManager.DoJoinRandomUnrankedRoom(playersRating + currentRatingDiff, playersRating - currentRatingDiff, playerData.notMatchWithPlayer, playerData.playerGuildId);
            break;
                
            case MatchType.ClosedDeck:
                int wins = playerData.playerEventData.CurrentStage;
                currentArenaWinsDiff = (int) BattleNetworkManager.ArenaWinsDifference.firstStep;
             
                networkManager.DoJoinRandomClosedDeckRoom(wins + currentArenaWinsDiff, wins - currentArenaWinsDiff, playerData.notMatchWithPlayer, playerData.playerGuildId);

                CustomDebug.Log("ConnectToBattleRoom with MatchType ClosedDeck; victories: " + wins);
            break;
            
            // Practice and duel join the named room stored in matchData instead of searching.
            case MatchType.Practice:
            case MatchType.Duel:
                networkManager.DoJoinCasualGameRoom(GameMenuManager.matchData.matchRoomName);
            break;
                
            // Bot and offline modes need no room here.
            case MatchType.RankedBot:
            case MatchType.PracticeOffline:
            case MatchType.EventAI:
            case MatchType.ClosedDeckBot:
            case MatchType.Campaign:
            case MatchType.UnrankedBot:
            break;
                
            default:
                CustomDebug.LogError("Unhandled playMode in ConnectToBattleRoom: "+matchType);
            break;
        }        
    }

    private void HideCurrentRoom ()
    {
        CustomDebug.Log("HideCurrentRoom");
        // Called once a second player has joined a search or practice room, or on a further join
        // while connected against an online bot.
        networkManager.HideCurrentRoom();
    }
    #endregion
 
    #region Network EventCallbacks
    // Events called by NetworkCustomManager
 
    // Was in lobby
    public void EventJoinedRoom (List<string> playersInRoom, string roomName, int numberOfRooms)
    {
        CustomDebug.Log("EventJoinedRoom, with battleConnectionStatus " + battleConnectionStatus + ", playersInRoom " + playersInRoom.Count);
        switch (battleConnectionStatus)
        {
            // After a local reconnect the room counts as the right one only if the saved opponent
            // id is among its players or the battle is against an online bot; anything else is
            // treated as the opponent having left, which moves the status to
            // waitingOpponentReconnection.
            case BattleConnectionStatus.tryingToReconnect:
                for (int playerIdx = 0; playerIdx < playersInRoom.Count; playerIdx++)
                {
                    CustomDebug.Log("Found player " + playersInRoom[playerIdx]);
                    if (playersInRoom[playerIdx] == matchData.opponentId)
                    {
                        CustomDebug.Log("SuccessfulReconnection with player " + matchData.opponentId);
                        if (battleManager != null)
                        {
                            // true marks the local side as the one that reconnected;
                            // EventOtherPlayerJoinedRoom passes false when the opponent returns.
                            battleManager.SuccessfulReconnection(true);
                        }
 
                        battleConnectionStatus = BattleConnectionStatus.connected;
                        return;
                    }
                }
                if (battleManager != null && battleManager.IsAgainstOnlineBot())
                {
                    CustomDebug.Log("SuccessfulReconnection with online bot opponent");
                    battleManager.SuccessfulReconnection(true);
                    battleConnectionStatus = BattleConnectionStatus.connected;
                    return;
                }
                else // Opponent isn't here
                {
                    CustomDebug.LogError("Failed to find correct opponent on reconnection. Was looking for " + matchData.opponentId);               
                    SetOpponentDisconnected();
                }
            break;
            case BattleConnectionStatus.searchingRandomOponent:
                // While searching, a room whose name equals the local Photon user id is left at
                // once; any other room is kept, and the game starts when
                // EventOtherPlayerJoinedRoom reports a second player.
                if (roomName == PhotonNetwork.AuthValues.UserId) // We leave the room we just joined
                {
                    networkManager.LeaveRoom();
                }
            break;
            case BattleConnectionStatus.leavingBattle:
                // A join that lands while leaving is undone and the status cleared.
                networkManager.LeaveRoom();
                battleConnectionStatus = BattleConnectionStatus.undefined;
            break;
            case BattleConnectionStatus.practice:
                // A non-empty opponentId means this side joined the other player's practice room;
                // if the only player there is itself, the other player is not present, so it
                // leaves and cancels the menu's practice preparation.
                if (!string.IsNullOrEmpty(matchData.opponentId) && playersInRoom.Count == 1 && playersInRoom[0] == playerData.playFabId)
                {
                    CustomDebug.LogWarning("Joined other player practice room, but it's empty! Leaving");
                    battleConnectionStatus = BattleConnectionStatus.undefined;
                    networkManager.LeaveRoom();
                    
                    var gameMenuManager = GameObject.Find("GameMenuManager").GetComponent<GameMenuManager>();
                    if (gameMenuManager != null)
                    {
                        gameMenuManager.CancelPracticeMatchPreparation();
                    }
                }
            break;
            case BattleConnectionStatus.connected:
            // Here is were the problems begin with multiple rooms: you can get a second reconnect while you're in a good reconnected room
            // it should just dismiss, because you already left or joined the room.
            if (battleManager.IsAgainstOnlineBot())
            {
                // A further join while connected against an online bot only hides the room; with a
                // human opponent nothing happens.
                HideCurrentRoom();
            }
            break;
            case BattleConnectionStatus.undefined:
                // it's ok for tutorial in special cases, but we expect it to happen under unintended circumstances
                if(battleManager != null)
                {
                    CustomDebug.LogWarning("EventJoinedRoom in battle with battleConnectionStatus " + battleConnectionStatus);
                    return;
                }
                // With no battle running, a join in undefined status has no use, so the room is
                // left.
                CustomDebug.Log("EventJoinedRoom out of battle. Leaving");
                networkManager.LeaveRoom();
            break;
            case BattleConnectionStatus.playingOfflinePvp:
            case BattleConnectionStatus.playingOffline:
                CustomDebug.LogWarning("EventJoinedRoom with battleConnectionStatus " + battleConnectionStatus);
            break;
            default:
                CustomDebug.LogError("Unhandled battleConnectionStatus in EventJoinedRoom: "+battleConnectionStatus);
            break;
        }
    }
 
    public void EventJoinedLobby ()
    {
        CustomDebug.Log("EventJoinedLobby, with battleConnectionStatus " + battleConnectionStatus);
        // Reaching the lobby is where several flows continue: a reconnect asks for the battle room
        // again, a search or practice starts matchmaking, and leaving finishes by clearing the
        // status and telling the battle manager.
        switch (battleConnectionStatus)
        {
            case BattleConnectionStatus.undefined:
            case BattleConnectionStatus.playingOffline:
                //Nothing to do here
            break;
            case BattleConnectionStatus.tryingToReconnect:
                networkManager.ReconnectToBattleRoom();
            break;
            case BattleConnectionStatus.searchingRandomOponent:
            case BattleConnectionStatus.practice:
                ConnectToBattleRoom(GameMenuManager.matchData.matchType);
            break;
            case BattleConnectionStatus.leavingBattle:
                battleConnectionStatus = BattleConnectionStatus.undefined;
                if (battleManager != null)
                {
                    battleManager.FinishedLeavingBattle(); // May be beginning game
                }
            break;
            case BattleConnectionStatus.playingOfflinePvp:
                if (searchManager != null)
                {
                    searchManager.FinishedLeavingBattleSearchRoom(); // May be beginning game
                }
            break;
            case BattleConnectionStatus.connected:
                //Nothing to do here
            break;
            default:
                CustomDebug.LogError("Unhandled battleConnectionStatus in EventJoinedLobby: " + battleConnectionStatus);
            break;
        }
    }
 
    // Other player joined
    public void EventOtherPlayerJoinedRoom (string playerName)
    {
        CustomDebug.Log("EventPlayerJoinedRoom, with battleConnectionStatus " + battleConnectionStatus + ", playerName " + playerName + ", opponent " + matchData.opponentId);
        // Compares the joining player's id with matchData.opponentId and the local playFabId to
        // decide whether the join belongs to this match.
        switch (battleConnectionStatus)
        {
            // Only the expected opponent resumes the battle; any other joiner is sent the
            // wrong-room message through the battle's comms manager, and the status stays at
            // waitingOpponentReconnection.
            case BattleConnectionStatus.waitingOpponentReconnection:
                if(battleManager == null)
                {
                    CustomDebug.LogError("Other Player Joined while waitingOpponentReconnection but battle manager is null");
                    return;
                }
                if (playerName == matchData.opponentId) // Expected player connected
                {
                    CustomDebug.Log("Opponent reconnected; continuing game");
                    battleManager.SuccessfulReconnection(false);
                    battleConnectionStatus = BattleConnectionStatus.connected;
                }
                else // OTHER player joined the room while you were waiting...
                {
                    battleManager.commsManager.SendWrongRoomMessage(); // Sends wrong room message, triggered when player receives
                }
            break;
            // The first player to join a search room becomes the opponent: the search manager
            // starts the battle with that id and the room is hidden.
            case BattleConnectionStatus.searchingRandomOponent:
                CustomDebug.Log("Second player connected; starting game");
                searchManager.RemoteStartBattle(playerName, true);
                HideCurrentRoom();
            break;
            case BattleConnectionStatus.practice:
                // Only the waiting side starts the game: it has no opponentId yet and the joiner
                // is not itself; the side that joined, whose opponentId is set, does nothing here.
                if (playerName != playerData.playFabId  && string.IsNullOrEmpty(matchData.opponentId))
                {
                    CustomDebug.Log("Friend connected while waiting; starting game");
                    searchManager.RemoteStartBattle(playerName, true);
                    HideCurrentRoom();
                }
            break;
            // Any join after the match is live comes from a player who does not belong and gets
            // the wrong-room message.
            case BattleConnectionStatus.connected:
                CustomDebug.LogWarning("Wrong player connected that shouldn't be in this room " + playerName + ", sending him 'wrong neighborhood' msg");
                battleManager.commsManager.SendWrongRoomMessage(); // Sends wrong room message, triggered when player receives
            break;
            case BattleConnectionStatus.playingOfflinePvp:
            case BattleConnectionStatus.playingOffline:
            case BattleConnectionStatus.leavingBattle:
                //Nothing to do here
            break;
            default:
                CustomDebug.LogError("Unhandled battleConnectionStatus in EventPlayerJoinedRoom: "+battleConnectionStatus);
            break;
        }
    }
    
    public void EventFailedToConnectToServer ()
    {
        CustomDebug.Log("EventFailedToConnectToServer, with battleConnectionStatus " + battleConnectionStatus);
        // Every listed status ignores a failed server connection; only statuses outside the list
        // are logged as errors.
        switch (battleConnectionStatus)
        {
            case BattleConnectionStatus.undefined:
                //Nothing to do here
            break;
            case BattleConnectionStatus.searchingRandomOponent:

                break;
            case BattleConnectionStatus.tryingToReconnect:
                break;
            case BattleConnectionStatus.playingOfflinePvp:
            case BattleConnectionStatus.playingOffline:
            case BattleConnectionStatus.leavingBattle:
                //Nothing to do here
            break;
            default:
                CustomDebug.LogError("Unhandled battleConnectionStatus in EventFailedToConnectToServer: "+battleConnectionStatus);
            break;
        }
    }
    
    public void EventFailedToJoinRoom (bool roomDoesNotExist)
    {
        CustomDebug.Log("EventFailedToJoinRoom, with battleConnectionStatus " + battleConnectionStatus);
        // Statuses other than practice and tryingToReconnect ignore the failure without logging.
        switch (battleConnectionStatus)
        {
            // A failed practice join clears the status, leaves and cancels the menu's practice
            // preparation, the same path as joining an empty practice room.
            case BattleConnectionStatus.practice:
                CustomDebug.LogWarning("Failed to join practice room. Leaving");
                battleConnectionStatus = BattleConnectionStatus.undefined;
                networkManager.LeaveRoom();

                var gameMenuManager = GameObject.Find("GameMenuManager").GetComponent<GameMenuManager>();
                if (gameMenuManager != null)
                {
                    gameMenuManager.CancelPracticeMatchPreparation();
                }
            break;
            case BattleConnectionStatus.tryingToReconnect:
                // A failed rejoin is reported only when the room no longer exists; any other
                // failure leaves the status at tryingToReconnect.
                if (battleManager != null && roomDoesNotExist)
                {
                    CustomDebug.LogWarning("Failed to reconnect because room doesn't exist");
                    battleManager.FailedToReconnectAfterDisconnect(true);
                }
            break;
        }
    }
    
    public void EventDisconnected ()
    {
        CustomDebug.LogWarning("EventDisconnected, with battleConnectionStatus " + battleConnectionStatus);
        switch (battleConnectionStatus)
        {
            // An in-battle drop switches to tryingToReconnect before notifying anyone, so the next
            // lobby join asks for the battle room again; without a battle only an attempt is
            // counted.
            case BattleConnectionStatus.connected: // Disconnected in-battle
                battleConnectionStatus = BattleConnectionStatus.tryingToReconnect;
                if (battleManager != null)
                {
                    battleManager.DisconnectedDuringBattle(true);
                }
                else // no battle
                {
                    TryReconnecting(true);
                }
            break;
            case BattleConnectionStatus.leavingBattle:
                if(battleManager != null)
                {
                    battleManager.FinishedLeavingBattle(); // End game on player disconnect
                }
            break;
            case BattleConnectionStatus.tryingToReconnect:
                // Each further disconnect while reconnecting adds one to the attempt counter.
                TryReconnecting(true);
            break;
            case BattleConnectionStatus.waitingRandomOpponent:
            case BattleConnectionStatus.waitingForFriend:
            case BattleConnectionStatus.waitingOpponentReconnection:
                // Disconnecting while waiting for an opponent abandons the match through
                // LeaveBattle.
                LeaveBattle();
            break;
            case BattleConnectionStatus.searchingRandomOponent:
            case BattleConnectionStatus.playingOfflinePvp:
                if (searchManager != null)
                {
                    // Search and bot matches hand cancellation to the search manager.
                    searchManager.CancelSearchForDisconnect(); // End game if player disconnects while searching
                }
            break;
            case BattleConnectionStatus.undefined:
            case BattleConnectionStatus.practice:
            case BattleConnectionStatus.playingOffline:
                //Nothing to do here
            break;
            default:
                CustomDebug.LogError("Unhandled battleConnectionStatus in EventDisconnected: "+battleConnectionStatus);
            break;
        }
    }
    
    public void EventRandomJoinFailed ()
    {
        CustomDebug.Log("EventRandomJoinFailed, with battleConnectionStatus " + battleConnectionStatus);
        // Called when no open room fits the current window; it branches on the match type rather
        // than the status, and each failure either widens the window one step or, once the stop
        // rule holds, creates a room for others to find.
        switch (matchData.matchType)
        {
            case MatchType.Ranked:
                int playersRating = playerData.currentEloRating;
                
                // Rating 1200, assuming it is not above maxRating: 1120-1280 fails, window 150
                // gives 1050-1350, window 280 gives 920-1480, and the next failure creates a room.
                // At 800 the lower bound stays 720 while the upper rises to 950, then a room is
                // created; at 500 or below the first failure creates one.
                if (StopSearchingRankedRoom(playersRating, currentRatingDiff))
                {
                    networkManager.DoCreateRankedRoom(playersRating, playerData.playFabId, playerData.currentServerTime);
                    break;
                }

                // Advances 80 to 150 and any other value to 280.
                currentRatingDiff = currentRatingDiff == (int)RatingDifference.firstStep ? (int)RatingDifference.secondStep : (int)RatingDifference.thirdStep;

                // Reference rating: the last divisionsValues entry plus 1000.
                int maxRating = playerData.globalVars.divisionsValues[playerData.globalVars.divisionsValues.Length-1] + 1000;
                int minRating = playersRating - currentRatingDiff;
                // Above that reference at the last step, the window opens upward to 15000 and the
                // lower bound becomes the smaller of the reference and the rating minus 280.
                if (playersRating > maxRating && currentRatingDiff == (int)RatingDifference.thirdStep) {
                    minRating = Math.Min(maxRating, playersRating - currentRatingDiff);
                }
                else if (playersRating < secondRatingThreshold)
                {
                    // Below 1000 the lower bound stays at the first step, so only the upper bound
                    // widens.
                    minRating = playersRating - (int)RatingDifference.firstStep;
                }

                int maxRatingForAll = playersRating + currentRatingDiff;
                if (playersRating > maxRating && currentRatingDiff == (int)RatingDifference.thirdStep) {
                    maxRatingForAll = 15000; //Max rating for all
                }
                
                CustomDebug.Log($"Try to join room with min rating {minRating}, max rating {maxRatingForAll} and base max rating difference {currentRatingDiff}");
                networkManager.DoJoinRandomRankedRoom(maxRatingForAll, minRating, playerData.notMatchWithPlayer);
                
            break;
                
            case MatchType.Unranked:
                playersRating = playerData.currentEloRating;
                
                // Unranked keeps widening until 840 whatever the rating: 1200 tries 960-1440, then
                // 750-1650, then 360-2040, then creates a room; below 1000 the lower bound stays
                // at rating minus 240.
                if (StopSearchingUnRankedRoom(playersRating, currentRatingDiff))
                {
                    networkManager.DoCreateUnrankedRoom(playersRating, playerData.playFabId, playerData.playerGuildId, playerData.currentServerTime);
                    break;
                }
                // 240 becomes 450 and any other value 840; the value lives in currentRatingDiff,
                // shared with ranked and reset by ConnectToBattleRoom.
                currentRatingDiff = currentRatingDiff == (int) RatingDifferenceFriendly.firstStep ? (int) RatingDifferenceFriendly.secondStep : (int) RatingDifferenceFriendly.thirdStep;
                
                maxRating = playerData.globalVars.divisionsValues[playerData.globalVars.divisionsValues.Length-1] + 1000;
                minRating = playersRating - currentRatingDiff;
                if (playersRating > maxRating && currentRatingDiff == (int)RatingDifferenceFriendly.thirdStep) {
                    minRating = Math.Min(maxRating, playersRating - currentRatingDiff);
                }
                else if (playersRating < secondRatingThreshold)
                {
                    minRating = playersRating - (int) RatingDifferenceFriendly.firstStep;
                }
                
                maxRatingForAll = playersRating + currentRatingDiff;
                if (playersRating > maxRating && currentRatingDiff == (int)RatingDifferenceFriendly.thirdStep) {
                    maxRatingForAll = 15000; //Max rating for all
                }
                
                CustomDebug.Log($"Try to join room with min rating {minRating}, max rating {maxRatingForAll} and base max rating difference {currentRatingDiff}");

                networkManager.DoJoinRandomUnrankedRoom(maxRatingForAll, minRating, playerData.notMatchWithPlayer, playerData.playerGuildId);
                
            break;
                
            case MatchType.ClosedDeck:
                int wins = playerData.playerEventData.CurrentStage;
                
                // Stage 3 tries 1-5 wins, then -1 to 7, then -2 to 8, and the next failure creates
                // a closed-deck room.
                if (currentArenaWinsDiff >= (int) ArenaWinsDifference.thirdStep) {
                    networkManager.DoCreateClosedDeckRoom(wins, playerData.playFabId, playerData.playerGuildId, playerData.currentServerTime);
                    break;
                }
                currentArenaWinsDiff = currentArenaWinsDiff == (int) ArenaWinsDifference.firstStep ? (int) ArenaWinsDifference.secondStep : (int) ArenaWinsDifference.thirdStep;
                
                networkManager.DoJoinRandomClosedDeckRoom(wins + currentArenaWinsDiff, wins - currentArenaWinsDiff, playerData.notMatchWithPlayer, playerData.playerGuildId);
            break;

            case MatchType.RankedBot:
                // A failed random join in a bot mode falls back to offline play.
                battleConnectionStatus = BattleConnectionStatus.playingOffline;
            break;
            case MatchType.UnrankedBot:
                battleConnectionStatus = BattleConnectionStatus.playingOffline;
            break;
            default:
                CustomDebug.LogError("Unhandled matchType in EventRandomJoinFailed: "+matchData.matchType);
            break;
        }
    }
        
    private bool StopSearchingRankedRoom(int playerRating, int currentSearchDiff)
    {
        // True when ranked searching should end and a room be created: the window has reached 280,
        // the rating is 500 or less, or the rating is at most 1000 and the window has reached 150.
        if (currentSearchDiff >= (int) RatingDifference.thirdStep)
        {
            return true;
        }
        
        if (playerRating <= 500) {
            return true;
        }

        if (playerRating <= secondRatingThreshold && currentSearchDiff >= (int)RatingDifference.secondStep)
        {
            return true;
        }

        return false;
    }
    
    private bool StopSearchingUnRankedRoom(int playerRating, int currentSearchDiff)
    {
        // Unranked stops only once the window reaches 840, regardless of rating.
        if (currentSearchDiff >= (int) RatingDifferenceFriendly.thirdStep)
        {
            return true;
        }
        return false;
    }

    public void EventCreatedRoom ()
    {
    }
        
    public void EventPlayerDisconnected (string playerName)
    {
        CustomDebug.Log("EventPlayerDisconnected, with battleConnectionStatus " + battleConnectionStatus + ", playerName " + playerName);
        switch (battleConnectionStatus)
        {
            case BattleConnectionStatus.connected:
                // Only the saved opponent leaving counts; other names are ignored while connected.
                if (playerName == matchData.opponentId)
                {
                    SetOpponentDisconnected();
                }
            break;
            case BattleConnectionStatus.practice:
                // UnityEngine.Object's bool conversion makes this false for a missing or destroyed
                // battle manager.
                if (battleManager)
                {
                    battleManager.CancelMatchWithoutResult("EventPlayerDisconnected while searchingFriend");
                }
            break;
            case BattleConnectionStatus.undefined:
            case BattleConnectionStatus.waitingOpponentReconnection:
            case BattleConnectionStatus.playingOfflinePvp:
            case BattleConnectionStatus.playingOffline:
            case BattleConnectionStatus.leavingBattle:
                //Nothing to do here
            break;
            default:
            CustomDebug.LogError("Unhandled battleConnectionStatus in EventPlayerDisconnected: "+battleConnectionStatus);
            break;
        }
    }
    #endregion
 
    #region Other Network Methods
 
    #endregion
 
    // Opponent got disconnected
    private void SetOpponentDisconnected ()
    {
        // Passes false to mark the opponent, not the local player, as the side that dropped; the
        // new status lets EventOtherPlayerJoinedRoom resume the battle when that opponent rejoins.
        CustomDebug.LogWarning("Opponent disconnected");
        if(battleManager != null)
        {
            battleManager.DisconnectedDuringBattle(false);
        }
        battleConnectionStatus = BattleConnectionStatus.waitingOpponentReconnection;
    }
}
