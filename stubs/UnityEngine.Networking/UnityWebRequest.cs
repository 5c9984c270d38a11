// Stand-in for Unity's UnityEngine.Networking (UnityWebRequest for asset bundles and posts; a file URL is read from this machine, as Unity reads file:// URLs; the newsletter list's posts go to the list server's replacement; there is no CDN or other host here, so every other request ends with a network error; not the real Unity code).
using System;
using Mailchimp.Internal;
using UnityEngine;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        public bool isNetworkError { get; private set; }

        public string error { get; private set; }

        internal string uri;
        private string postData;

        public static UnityWebRequest Post(string uri, string postData)
        {
            return new UnityWebRequest { uri = uri, postData = postData };
        }

        public void SetRequestHeader(string name, string value)
        {
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (uri != null && new Uri(uri).Host == MailchimpServer.Host)
            {
                // An HTTP error status is not a network error; Unity names it by its status line.
                if (MailchimpServer.Post(new Uri(uri).AbsolutePath, postData) == 400) error = "HTTP/1.1 400 Bad Request";
                return new UnityWebRequestAsyncOperation();
            }
            if (uri != null && Uri.TryCreate(uri, UriKind.Absolute, out Uri file) && file.IsFile && System.IO.File.Exists(file.LocalPath))
                return new UnityWebRequestAsyncOperation();
            isNetworkError = true;
            error = "Cannot resolve destination host";
            return new UnityWebRequestAsyncOperation();
        }
    }

    public class UnityWebRequestAsyncOperation
    {
        // The request has ended (read, or failed) when it is sent.
        public bool isDone { get { return true; } }

        public float progress { get { return 1f; } }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc)
        {
            return new UnityWebRequest { uri = uri };
        }
    }

    public sealed class DownloadHandlerAssetBundle
    {
        public static AssetBundle GetContent(UnityWebRequest www)
        {
            return www.isNetworkError ? null : AssetBundle.LoadFromFile(new Uri(www.uri).LocalPath);
        }
    }
}
