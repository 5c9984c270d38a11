/// <summary>
/// Initiative levels spaced by ten above Undefined at zero.
/// </summary>
public enum Initiative{
	Undefined		=	0,

	Low			=	10,
	Medium			=	20,
	High			=	30,
}
