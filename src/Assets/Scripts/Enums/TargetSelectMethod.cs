/// <summary>
/// Four rules for picking a target; lastAdded is zero, the default.
/// </summary>
public enum TargetSelectMethod {
    lastAdded,
    highestAttack,
    highestValueInPlay,
    lowestValueInPlay
}
