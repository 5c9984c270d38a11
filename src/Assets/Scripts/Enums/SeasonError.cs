/// <summary>
/// Season check results; NoError is zero, so a default value means no error.
/// </summary>
public enum SeasonError {
	NoError = 0,
	NoSeasonData = 1,
	InTheSameSeason = 2,
	LessELOThanBronze = 3
}
