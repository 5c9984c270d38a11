/// <summary>
/// Who takes the first turn; ChooseRandomly is zero and therefore the default.
/// </summary>
public enum FirstTurnPlayer {
	ChooseRandomly = 0,
	Player = 1,
	Enemy = 2
}
