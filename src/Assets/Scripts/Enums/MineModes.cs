/// <summary>
/// Selection states for a mine entry, numbered zero to four from Locked.
/// </summary>
public enum MineModes {
	Locked					=	0,
	Available				=	1,
	NotSelected				=	2,
	Selected				=	3,
	Completed				=	4,
}
