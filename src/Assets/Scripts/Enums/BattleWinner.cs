/// <summary>
/// Battle winner: Undefined is zero, then Player, Enemy and Draw.
/// </summary>
public enum BattleWinner {
    Undefined = 0,
    Player,
    Enemy,
    Draw
}
