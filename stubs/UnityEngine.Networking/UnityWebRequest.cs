// Stand-in for Unity's UnityEngine.Networking (UnityWebRequest for asset bundles and posts; there is no CDN here, so every request ends with a network error, except the newsletter list's, which the list server's replacement answers; not the real Unity code).
using System;
using Mailchimp.Internal;
using UnityEngine;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        public bool isNetworkError { get; private set; }

        public string error { get; private set; }

        private string uri, postData;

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
            isNetworkError = true;
            error = "Cannot resolve destination host";
            return new UnityWebRequestAsyncOperation();
        }
    }

    public class UnityWebRequestAsyncOperation
    {
        // The request has already been answered when it is sent.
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
