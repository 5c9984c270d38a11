/// <summary>
/// activeAbility1 to activeAbility3, numbered zero to two in that order.
/// </summary>
public enum BalanceChangeType {
    activeAbility1,
    activeAbility2,
    activeAbility3
}
