// Stand-in only (no Firebase counterpart): the game's Firebase Realtime Database as one JSON tree in process, which the game's
// server (the PlayFab stand-in's CloudScript) writes and the Firebase.Database stand-in reads.
using Newtonsoft.Json.Linq;

namespace Firebase.Internal
{
    public static class FirebaseServer
    {
        // guilds/{guild id}: the guild's GuildDataFirebase record; chat/{channel}/{key}: a chat line, as the client sent it;
        // factions/{event id}/{faction}: the faction's points.
        public static JObject Root = new JObject();

        public static void Reset()
        {
            Root = new JObject();
        }

        // The node at a path of keys joined by '/', or null.
        public static JToken Get(string path)
        {
            JToken node = Root;
            foreach (string key in path.Split('/')) node = (node as JObject)?[key];
            return node;
        }

        public static void Set(string path, JToken value)
        {
            string[] keys = path.Split('/');
            JObject node = Root;
            for (int i = 0; i < keys.Length - 1; i++) node = (JObject)(node[keys[i]] ?? (node[keys[i]] = new JObject()));
            node[keys[keys.Length - 1]] = value;
        }
    }
}
