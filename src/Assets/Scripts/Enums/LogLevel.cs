/// <summary>
/// Logging detail levels rising by ten, from none at zero to verbose.
/// </summary>
public enum LogLevel {
	none = 0,
	normal = 10,
	verbose = 20,
}
