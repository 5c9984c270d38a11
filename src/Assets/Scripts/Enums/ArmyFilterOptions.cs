/// <summary>
/// Four army filters; AnyArmy is zero, so it is the default.
/// </summary>
public enum ArmyFilterOptions {
    AnyArmy,
    OnlyChosenArmy,
    OnlyChosenArmyOrNeutral,
    ExcludeChosenArmy
}
