// Stand-in for Photon PUN Classic's players, rooms, options and settings (global namespace; not the real Photon code).
using ExitGames.Client.Photon;

public class PhotonPlayer
{
    public string NickName { get; set; } = string.Empty;
}

public class Room
{
    public Room(string name, RoomOptions options)
    {
        Name = name;
        IsOpen = options == null || options.IsOpen;
        IsVisible = options == null || options.IsVisible;
    }

    public string Name { get; }

    public bool IsOpen { get; set; }

    public bool IsVisible { get; set; }
}

public class RoomOptions
{
    public byte MaxPlayers { get; set; }

    public bool IsOpen { get; set; } = true;

    public bool IsVisible { get; set; } = true;

    public Hashtable CustomRoomProperties { get; set; }

    public string[] CustomRoomPropertiesForLobby { get; set; }
}

public class TypedLobby
{
    /// <summary>
    /// This stub ignores both arguments and keeps neither, unlike PUN's TypedLobby, which stores
    /// them in its Name and Type fields.
    /// </summary>
    public TypedLobby(string name, LobbyType type)
    {
    }
}

public enum CustomAuthenticationType : byte
{
    None = byte.MaxValue
}

public class AuthenticationValues
{
    public string UserId { get; set; }

    public CustomAuthenticationType AuthType { get; set; }
}

public enum DisconnectCause
{
}

public class ServerSettings
{
    public string ChatAppID = string.Empty;
}

public class PhotonStream
{
}
