/// <summary>
/// Chat message kinds numbered from -1; Intro, not Undefined, is the zero default.
/// </summary>
public enum ChatMessage {
	Undefined = -1,
	Intro = 0,
	MirrorMatch = 1,
	Concede = 2,
	Greet = 3,
	Threat = 4,
	WellPlayed = 5,
	Common = 6,
	Rare = 7,
	Epic = 8,
	Unusued = 9,
}
