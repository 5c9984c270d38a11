/// <summary>
/// Board and UI anchor positions numbered from none at -1, so self, not none, is the zero default.
/// The two decks jump to 50 and 55, leaving 19 through 49 unused.
/// </summary>
public enum PositionOption {
	none = -1,
	self = 0,
	cardTarget = 1,
	abilityTarget = 2,
	friendlyHero = 3,
	enemyHero = 4,
	boardCenter = 5,
	cemetery = 6,

	friendlyPower = 7,
	enemyPower = 8,

	nextToCemetery = 9,
	nextToClock = 10,

	friendlyMana = 11,
	enemyMana = 12,

	nextFriendlyMinionSpot = 13,
	nextEnemyMinionSpot= 14,

	secondFriendlyMinionSpot = 15,
	thirdFriendlyMinionSpot = 16,

	friendlyHand = 17,
	enemyHand = 18,

	playerDeck = 50,
	enemyDeck = 55,
}
