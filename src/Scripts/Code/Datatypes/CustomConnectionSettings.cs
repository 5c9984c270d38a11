/*
 * Holds serializable connection options; the constructor sets the defaults: 3 quick resends, 7
 * maximum resends, a background timeout of 20, and all four flags false.
 */
using System;


[Serializable]
public class ConnectionSettingsData
{
    public ConnectionSettingsData()
    {
        QuickResends = 3;
        MaxResends = 7;
        BgTimout = 20;
        DisconnectOnPause = false;
        PauseChat = false;
        AltPorts = false;
        CrcCheck = false;
    }

    public int QuickResends { get; set; }
    public int MaxResends { get; set; }
    public int BgTimout { get; set; }
    public bool DisconnectOnPause { get; set; }
    public bool PauseChat { get; set; }
    public bool AltPorts { get; set; }
    public bool CrcCheck { get; set; }
}
