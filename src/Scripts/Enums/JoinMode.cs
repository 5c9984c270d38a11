/// <summary>
/// Options on how a room/game should be joined.
/// </summary>
/// <remarks>
/// This is specific to a shared room.
/// The RejoinActor needs an existing Actor with UserId to re-join.
/// </remarks>
public enum JoinMode : byte
{
    /// <summary>
    /// Just Join (or Create) a room and use the JoinMode by implementation (Create, CreateOrJoin or just Join).
    /// </summary>
    Default = 0,

    /// <summary>Creates a room with the name you set in RoomOptions.</summary>
    CreateIfNotExists = 1,

    /// <summary>This mode will Join or re-Join a room. Use this to return from a room that did not close on leave. If the user wasn't in the room before, this will error.</summary>
    JoinOrRejoin = 2,

    /// <summary>Call RejoinRoom with a userID. If a player with that userID was already in the game, she gets back her actor with the properties prior to leaving (in case of shared room). Useful when you want to join without spectating.</summary>
    RejoinOnly = 3,
}
