/// <summary>
/// Card kinds spaced by ten, with Minion as the zero default.
/// </summary>
public enum CardTypeOptions {
	Minion = 0,
	Hero = 10,
	Tactic = 20,
    HeroTrait = 30,
    Whispers = 40,
}
