// Stand-in for Unity's UnityEngine.AssetBundle and Caching (engine asset bundles; not the real Unity code).
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        // Stand-in only: the bundle's assets by name, filled by whoever builds the bundle (host, tests, the web-request stand-in).
        public readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        // A bundle for an existing file or folder, holding no assets; null when nothing is there.
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path) && !Directory.Exists(path)) return null;
            return new AssetBundle { name = Path.GetFileName(path) };
        }

        public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out Object o) ? o as T : null;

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
