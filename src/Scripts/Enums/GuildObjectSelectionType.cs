/// <summary>
/// Guild badge and region selection modes, each with an edit variant ten higher.
/// </summary>
public enum GuildObjectSelectionType {
	NoType = 0,
	Badge = 10,
	BadgeEdit = 20,
	Region = 30,
	RegionEdit = 40,
}
