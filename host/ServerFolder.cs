// The stand-in servers' state kept in a folder (--server): one JSON file, read again when it changed on disk (an operator's
// edit, another device's run) and written after each request the client makes.
using System;
using System.Collections.Generic;
using System.IO;
using Firebase.Internal;
using Mailchimp.Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.Internal;

static class ServerFolder
{
    // What the file holds: one property per stand-in server.
    class Saved
    {
        public PlayFabState PlayFab { get { return PlayFabServer.State; } set { PlayFabServer.State = value; } }
        public JObject Firebase { get { return FirebaseServer.Root; } set { FirebaseServer.Root = value; } }
        public Dictionary<string, List<JObject>> Mailchimp { get { return MailchimpServer.Lists; } set { MailchimpServer.Lists = value; } }
    }

    static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };
    static string file;
    static DateTime seen;

    public static void Use(string folder)
    {
        Directory.CreateDirectory(folder);
        file = Path.Combine(folder, "server.json");
        PlayFabServer.BeforeRequest = Read;
        PlayFabServer.AfterRequest = Write;
        Read();
    }

    static void Read()
    {
        if (!File.Exists(file) || File.GetLastWriteTimeUtc(file) == seen) return;
        JsonConvert.DeserializeObject<Saved>(File.ReadAllText(file), Settings);
        seen = File.GetLastWriteTimeUtc(file);
    }

    static void Write()
    {
        File.WriteAllText(file, JsonConvert.SerializeObject(new Saved(), Formatting.Indented));
        seen = File.GetLastWriteTimeUtc(file);
    }
}
