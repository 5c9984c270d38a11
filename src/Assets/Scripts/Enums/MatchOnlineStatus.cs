/// <summary>
/// How a match is connected, with Undefined as the zero default.
/// </summary>
public enum MatchOnlineStatus {
	Undefined = 0,
	fullOffline = 10,
	fullOnline = 20,
	onlineBot = 30,
}
