/// <summary>
/// Battle connection states, from searching through reconnecting to leaving; zero is undefined, the
/// default.
/// </summary>
public enum BattleConnectionStatus {
    undefined = 0,
    searchingRandomOponent,
    waitingRandomOpponent,
    waitingForFriend,
    practice,
    playingOffline,
    playingOfflinePvp,
    connected,
    tryingToReconnect,
    waitingOpponentReconnection,
    leavingBattle
}
