/// <summary>
/// Mulligan variants spaced by ten, with normal as the zero default.
/// </summary>
public enum MulliganOptions {
	normal = 0,
	secondTurn = 10,
	extraWarlord = 20,
	whispersOfChaos = 30
}
