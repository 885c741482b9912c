// Stand-in for the Unity engine: web requests over real HTTP (HttpClient), run in the background.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        public string url, method;
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        readonly List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
        volatile bool done;
        bool networkError, httpError;
        long code;
        string message;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        }

        // The string is sent form-encoded, as the engine does.
        public static UnityWebRequest Post(string uri, string postData)
        {
            var upload = new UploadHandlerRaw(Encoding.UTF8.GetBytes(Uri.EscapeDataString(postData ?? "")));
            upload.contentType = "application/x-www-form-urlencoded";
            return new UnityWebRequest(uri, "POST") { uploadHandler = upload, downloadHandler = new DownloadHandlerBuffer() };
        }

        public bool isDone { get { return done; } }
        public bool isNetworkError { get { return done && networkError; } }
        public bool isHttpError { get { return done && httpError; } }
        public long responseCode { get { return done ? code : 0; } }
        public string error { get { return done ? message : null; } }

        public void SetRequestHeader(string name, string value) { headers.Add(new KeyValuePair<string, string>(name, value)); }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // The request runs on a thread-pool task, so the result fields are set off the
            // caller's thread. A second call sends the request again, where Unity throws because a
            // request can be sent only once.
            Task.Run(Send);
            return new UnityWebRequestAsyncOperation(this);
        }

        async Task Send()
        {
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(method), url);
                if (uploadHandler != null)
                {
                    request.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                    if (uploadHandler.contentType != null) request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType);
                }
                foreach (var h in headers)
                {
                    if (!h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    else if (request.Content != null) request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
                }
                using (var response = await client.SendAsync(request))
                {
                    code = (long)response.StatusCode;
                    byte[] body = await response.Content.ReadAsByteArrayAsync();
                    if (downloadHandler != null) downloadHandler.data = body;
                    if (code >= 400)
                    {
                        httpError = true;
                        message = "HTTP/1.1 " + code + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception e)
            {
                networkError = true;
                message = e.Message;
            }
            done = true;
        }

        /// <summary>
        /// Dispose does nothing in this stub. Unity's Dispose frees the request and, by default,
        /// its upload and download handlers.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

        public override bool isDone { get { return webRequest.isDone; } }
    }

    public class UploadHandler
    {
        public byte[] data { get; protected set; }
        public string contentType;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; contentType = "application/octet-stream"; }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text { get { return data == null ? "" : Encoding.UTF8.GetString(data); } }
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class DownloadHandlerTexture : DownloadHandler
    {
        public static Texture2D GetContent(UnityWebRequest www) { return new Texture2D { bytes = www.downloadHandler.data }; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
        }
    }
}
