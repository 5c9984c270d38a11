/// <summary>
/// Unit keywords with none at zero; this is not a flags enum, so values are not combined.
/// </summary>
public enum Keyword{
	none		=	0,
	Infantry	=	5,
	Vehicle		=	10,
	Structure	=	20,
	Daemon		=	30,
	Astartes	=	40,
	Summoned	=	50,
}
