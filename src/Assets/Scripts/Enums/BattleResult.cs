/// <summary>
/// Six ways a battle can end, numbered from BattleVictory as zero.
/// </summary>
public enum BattleResult {
    BattleVictory,
    Forfeit,
    Disconnect,
    Cancelled,
    WinButton,
    DrawButton
}
