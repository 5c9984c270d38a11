/// <summary>
/// Chat presence of a player; Default is zero and therefore the initial value.
/// </summary>
public enum ChatPlayerStatus {
	Default		=	0,
	Disconnected	=	1,
	Away		=	2,
	Connected	=	3,
}
