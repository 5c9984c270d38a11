/// <summary>
/// Placement relative to a reference: Exact at zero, then LeftOf and RightOf.
/// </summary>
public enum PositionRelation {
	Exact	=	0,
	LeftOf	=	10,
	RightOf	=	20,
}
