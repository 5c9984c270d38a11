/// <summary>
/// Hero power states, implicitly numbered so that inactive is zero and the default.
/// </summary>
public enum HeroPowerStateOptions {
	inactive,
	active,
	used,
	waitingToResolve
}
