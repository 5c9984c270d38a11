/// <summary>
/// Two factions spaced by ten, with none as the zero default.
/// </summary>
public enum Faction {
	none   = 0,
	Chaos  = 10,
	Loyalist = 20,
}
