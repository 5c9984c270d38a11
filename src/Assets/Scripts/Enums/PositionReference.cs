/// <summary>
/// Thirteen board and interface positions, from Center as zero to ActiveAbility as twelve.
/// </summary>
public enum PositionReference {
    Center,
    EnemyWarlord,
    PlayerWarlord,
    EnemyMinion,
    PlayerMinion,
    EnemyCardInHand,
    PlayerCardInHand,
    EnemyMana,
    PlayerMana,
    ChatButton,
    Cemetery,
    EndTurn,
    ActiveAbility
}
