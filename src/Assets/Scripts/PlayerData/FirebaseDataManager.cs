using System;
using System.Collections.Generic;
using UnityEngine;

// The game's reads from its Firebase database: chat history, the guild list for searches, faction values and the deep-link code.
// No Firebase app runs in this build, so isFirebaseAvailable stays false and the database holds no data:
// chat channels start without history, the guild list is empty and the faction values stay as they are.
public class FirebaseDataManager : MonoBehaviour
{
    public static bool isFirebaseAvailable => false;

    public string deeplinkCode = string.Empty;

    public List<GuildDataFirebase> allGuildData = new List<GuildDataFirebase>();

    public void GetChatHistory(string channel, Action<bool> callback)
    {
        CustomDebug.Log("GetChatHistory " + channel + ": no stored history");
        if (callback != null)
        {
            callback(true);
        }
    }

    public List<ChatMessageData> GetChatLines(string channel)
    {
        return new List<ChatMessageData>();
    }

    public void GetGuildsData(Action<bool> callback)
    {
        CustomDebug.Log("GetGuildsData: no guild data");
        allGuildData.Clear();
        if (callback != null)
        {
            callback(true);
        }
    }

    public void GetFactionValues(string eventId, Action callback)
    {
        CustomDebug.Log("GetFactionValues " + eventId + ": no faction data");
        if (callback != null)
        {
            callback();
        }
    }
}
