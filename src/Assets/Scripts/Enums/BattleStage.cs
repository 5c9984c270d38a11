/// <summary>
/// Battle stages: Undefined zero, then Mulligan, MatchProper and PostBattle in order.
/// </summary>
public enum BattleStage {
    Undefined = 0,
    Mulligan,
    MatchProper,
    PostBattle
}
