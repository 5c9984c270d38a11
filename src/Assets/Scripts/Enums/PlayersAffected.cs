/// <summary>
/// Which players an effect touches; Both is zero and the default.
/// </summary>
public enum PlayersAffected {
	Both	=	0,
	Self	=	10,
	Enemy	=	20,
}
