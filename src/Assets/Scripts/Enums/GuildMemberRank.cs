/// <summary>
/// Guild ranks numbered upward from Leader at zero to Legionary at ten.
/// </summary>
public enum GuildMemberRank {
	Leader = 0,
	Captain	= 1,
	Veteran	= 5,
	Legionary =10,
}
