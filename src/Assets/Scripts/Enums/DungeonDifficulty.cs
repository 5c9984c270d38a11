/// <summary>
/// Difficulty tiers numbered upward from Easy at one, with Default at zero below them.
/// </summary>
public enum DungeonDifficulty {
	Default		=	0,
	Easy		= 	1,
	Normal		=	2,
	Hard		=	3,
	Legendary	=	4,
	Myth		=	5,
	Absurd		=	6,
}
