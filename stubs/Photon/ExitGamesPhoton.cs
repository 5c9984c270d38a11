// Stand-in for Photon's ExitGames.Client.Photon types (DebugLevel, Hashtable; not the real Photon code).
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public enum DebugLevel : byte
    {
    }

    public class Hashtable : Dictionary<object, object>
    {
    }
}
