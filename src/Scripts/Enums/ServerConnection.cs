/// <summary>
/// Server kinds a client connects to, implicitly numbered from MasterServer at zero.
/// </summary>
public enum ServerConnection
{
    MasterServer,
    GameServer,
    NameServer
}
