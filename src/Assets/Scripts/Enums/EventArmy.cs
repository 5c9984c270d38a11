/// <summary>
/// Event armies that repeat CardArmy's numbers except Legion, and add Loyalist at one, outside the
/// tens pattern.
/// </summary>
public enum EventArmy {

	Neutral = 0,

	SonsOfHorus = 10,
	EmperorsChildren = 20,
	DeathGuard = 30,
	WorldEaters = 40,
	ImperialArmy = 50,
	Mechanicum = 60,
	Chaos = 70,
	Loyalist = 1,

	IronHands = 80,
	Salamanders = 90,
	RavenGuard = 100,
}
