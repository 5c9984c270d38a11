/// <summary>
/// Counting modes: AllTargets is zero and the default, and EnemiesMinusAllies is ten.
/// </summary>
public enum CountOptions {
	AllTargets,
	EnemiesMinusAllies = 10,
}
