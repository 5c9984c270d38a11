// Stand-in for Unity's UnityEngine.AssetBundle and Caching (engine asset bundles; not the real Unity code).
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        // Stand-in only: the bundle's assets by name, each as the JSON it is loaded from.
        readonly Dictionary<string, string> assets = new Dictionary<string, string>();

        // A bundle for an existing file or folder; null when nothing is there. A file in the stand-in's plain bundle format
        // (a JSON object: each asset's name and its fields) holds those assets; an empty file or a folder holds none.
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path) && !Directory.Exists(path)) return null;
            AssetBundle bundle = new AssetBundle { name = Path.GetFileName(path) };
            string text = File.Exists(path) ? File.ReadAllText(path) : "";
            if (text.Trim().Length > 0)
                foreach (var asset in Newtonsoft.Json.Linq.JObject.Parse(text)) bundle.assets[asset.Key] = asset.Value.ToString();
            return bundle;
        }

        // An asset is loaded as SceneFill loads a ScriptableObject from its JSON.
        public T LoadAsset<T>(string name) where T : Object =>
            assets.TryGetValue(name, out string json) && typeof(ScriptableObject).IsAssignableFrom(typeof(T)) ? (T)(Object)SceneFill.Load(typeof(T), json, name) : null;

        public string[] GetAllAssetNames() => assets.Keys.ToArray();

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) assets.Clear();
            Destroy(this);
        }
    }

    public static class Caching
    {
        public static bool ready => true;

        public static bool ClearAllCachedVersions(string assetBundleName) => true;
    }
}
