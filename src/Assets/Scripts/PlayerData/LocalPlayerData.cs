using UnityEngine;
using PlayFab.ClientModels;

[System.Serializable]
public class LocalPlayerData
{
    public bool musicOn = true;
    public bool soundFxOn = true;

    public string playFabId = string.Empty;
    public string loginName;
    public string loginPassword;
    // This is used to know which device the local data comes from. Only accept data saved from same device
    public string deviceId;
	public int languageVersion;
    public bool disableParticles;
    public bool notificationsOn;
    public bool crateNotificationsOn;
    public bool chatInvisibleModeOn;
    public bool friendlyBattle;
    public bool loginWithGoogle;
}
