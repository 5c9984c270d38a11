/// <summary>
/// Card army affiliations with Neutral as zero; explicit steps of ten keep each value fixed.
/// </summary>
public enum CardArmy {

		Neutral = 0,

		SonsOfHorus = 10,
		EmperorsChildren = 20,
		DeathGuard = 30,
		WorldEaters = 40,
		ImperialArmy = 50,
		Mechanicum = 60,
		Chaos = 70,

		IronHands = 80,
		Salamanders = 90,
		RavenGuard = 100,

		Legion = 110,
}
