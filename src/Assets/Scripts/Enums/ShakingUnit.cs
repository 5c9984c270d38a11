/// <summary>
/// Shake targets whose names echo PositionOption but whose numbers differ, so the two enums do not
/// cast into each other.
/// </summary>
public enum ShakingUnit {

	undefined = 0,

	self = 10,

	cardTarget = 20,
	abilityTarget = 30,

	friendlyHero = 40,
	enemyHero = 50,
}
