/// <summary>
/// Three targeting reasons: Attack zero, CardFromHand one, ActiveAbility two.
/// </summary>
public enum TargetingReason {
    Attack,
    CardFromHand,
    ActiveAbility
}
