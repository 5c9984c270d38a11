/// <summary>
/// Deck menu sound cues; SelectItem is forty, and Undefined is zero and the default.
/// </summary>
public enum DeckSounds
{
	Undefined		=	0,

	SelectItem		=	40,
}
