/// <summary>
/// Defines the behavior of a lobby.
/// </summary>
public enum LobbyType : byte
{
    /// <summary>This is the default lobby which is used if no lobby name and type is passed on join. Room lists are sent to the client.</summary>
    Default = 0,

    /// <summary>
    /// This lobby type lists rooms like Default but adds a SQL-like "where" clause for filtering room names.
    /// This type is available when hosting with Photon Server SDK version 3.5 and up.
    /// </summary>
    SqlLobby = 2,

    /// <summary>
    /// This lobby type does not send lists of games. On Master Server it will return a randomly picked room name from all existing rooms (that match filters, if any).
    /// This room name can be used to join the room which is cheaper than sending room lists (that due to their size usually get compressed as well).
    /// This type is available when hosting with Photon Server SDK version 3.5 and up.
    /// </summary>
    AsyncRandomLobby = 3,
}
