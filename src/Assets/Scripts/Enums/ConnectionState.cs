/// <summary>
/// Connection lifecycle states, implicitly numbered so that Disconnected is zero and the default.
/// </summary>
public enum ConnectionState {
	Disconnected,
	Connecting,
	Connected,
	Disconnecting,
	InitializingApplication
}
