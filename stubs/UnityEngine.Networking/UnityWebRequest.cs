// Stand-in for Unity's UnityEngine.Networking (UnityWebRequest for asset bundles and posts; there is no CDN here, so every request ends with a network error; not the real Unity code).
using UnityEngine;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        public bool isNetworkError { get; private set; }

        public string error { get; private set; }

        public static UnityWebRequest Post(string uri, string postData)
        {
            return new UnityWebRequest();
        }

        public void SetRequestHeader(string name, string value)
        {
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            isNetworkError = true;
            error = "Cannot resolve destination host";
            return new UnityWebRequestAsyncOperation();
        }
    }

    public class UnityWebRequestAsyncOperation
    {
        // The request has already failed when it is sent.
        public bool isDone { get { return true; } }

        public float progress { get { return 1f; } }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
        {
            return new UnityWebRequest();
        }
    }

    public sealed class DownloadHandlerAssetBundle
    {
        public static AssetBundle GetContent(UnityWebRequest www)
        {
            return null;
        }
    }
}
