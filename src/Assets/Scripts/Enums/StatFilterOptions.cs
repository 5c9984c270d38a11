/// <summary>
/// Four ways to compare a stat; EqualTo is zero, the default.
/// </summary>
public enum StatFilterOptions {
    EqualTo,
    EqualOrHigher,
    EqualOrLower,
    EqualOrLowerToThisUnitAttack
}
