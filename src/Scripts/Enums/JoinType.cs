/// <summary>
/// Names four ways of entering a room: create, join, join a random one, or join-or-create.
/// </summary>
enum JoinType
{
    CreateRoom,
    JoinRoom,
    JoinRandomRoom,
    JoinOrCreateRoom
}
