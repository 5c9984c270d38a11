/// <summary>
/// Where an inbox message came from: News at zero or Lodge at one.
/// </summary>
public enum InboxMessageOrigin {
	News = 0,
	Lodge = 1
}
