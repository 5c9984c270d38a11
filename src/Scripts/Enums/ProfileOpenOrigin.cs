/// <summary>
/// Where a profile view was opened from; None is zero and the default.
/// </summary>
public enum ProfileOpenOrigin {
	None = 0,
	Guild = 10,
	BattleLog = 20,
	FriendList = 30
}
