/// <summary>
/// Stat script names for event ratings.
/// </summary>
public enum EventStatNames {
	ClanEventRating = 0,
	ClanEventRatingA = 5,
	ClanEventRatingB = 10
}
