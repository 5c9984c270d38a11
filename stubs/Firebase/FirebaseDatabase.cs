// Stand-in for the Firebase Realtime Database client (Firebase.Database; not the real Firebase code): reads the in-process
// tree that the game's server writes (Firebase.Internal.FirebaseServer).
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Firebase.Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    public class FirebaseDatabase
    {
        public static FirebaseDatabase DefaultInstance { get; } = new FirebaseDatabase();

        public DatabaseReference GetReference(string path)
        {
            return new DatabaseReference(path);
        }
    }

    public class DatabaseReference
    {
        private readonly string path;

        internal DatabaseReference(string path)
        {
            this.path = path;
        }

        public DatabaseReference Child(string pathString)
        {
            return new DatabaseReference(path + "/" + pathString);
        }

        // The node as it stands when read.
        public Task<DataSnapshot> GetValueAsync()
        {
            return Task.FromResult(new DataSnapshot(path.Substring(path.LastIndexOf('/') + 1), FirebaseServer.Get(path)?.DeepClone()));
        }
    }

    public class DataSnapshot
    {
        private readonly JToken value;

        internal DataSnapshot(string key, JToken value)
        {
            Key = key;
            this.value = value;
        }

        public string Key { get; }

        /// <summary>
        /// An object node gives null here, while Firebase's Value gives the node as nested
        /// dictionaries and lists.
        /// </summary>
        public object Value { get { return (value as JValue)?.Value; } }

        public IEnumerable<DataSnapshot> Children
        {
            get { return (value as JObject)?.Properties().Select(p => new DataSnapshot(p.Name, p.Value)) ?? Enumerable.Empty<DataSnapshot>(); }
        }

        public DataSnapshot Child(string path)
        {
            // The whole string is one key here, so "a/b" finds nothing, unlike Firebase, which
            // follows a multi-level path.
            return new DataSnapshot(path, (value as JObject)?[path]);
        }

        public string GetRawJsonValue()
        {
            return value?.ToString(Formatting.None);
        }
    }
}
