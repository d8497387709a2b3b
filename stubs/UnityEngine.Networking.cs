// Stand-in for Unity's web requests (UnityEngine.Networking, UnityEngine.WWW): real HTTP through HttpClient (files for other paths), completion seen on the main thread at frame steps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine.Networking
{
    internal sealed class HttpAnswer
    {
        public long code;
        public string reason, failure;
        public byte[] body;
        public readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    internal static class Http
    {
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false }) { Timeout = Timeout.InfiniteTimeSpan };
        public static int InFlight;

        public static void Send(string method, string url, byte[] body, Dictionary<string, string> headers, int timeout, Action<HttpAnswer> done)
        {
            Interlocked.Increment(ref InFlight);
            Task.Run(async () =>
            {
                var a = new HttpAnswer();
                try
                {
                    if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                    {
                        a.body = File.ReadAllBytes(url.StartsWith("file://") ? new Uri(url).LocalPath : url);
                        a.code = 200;
                    }
                    else
                    {
                        using (var req = new HttpRequestMessage(new HttpMethod(method), url))
                        using (var cts = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource())
                        {
                            if (body != null)
                                req.Content = new ByteArrayContent(body);
                            foreach (var h in headers)
                                if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
                                {
                                    req.Content.Headers.Remove(h.Key);
                                    req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                                }
                            using (var resp = await client.SendAsync(req, cts.Token))
                            {
                                a.code = (long)resp.StatusCode;
                                a.reason = resp.ReasonPhrase;
                                a.body = await resp.Content.ReadAsByteArrayAsync(cts.Token);
                                foreach (var h in resp.Headers.Concat(resp.Content.Headers))
                                    a.headers[h.Key] = string.Join(", ", h.Value);
                                a.headers["STATUS"] = "HTTP/1.1 " + a.code + " " + a.reason;
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    a.failure = "Request timeout";
                }
                catch (Exception e)
                {
                    a.failure = e.Message;
                }
                EngineLoop.Post(() => done(a));
                Interlocked.Decrement(ref InFlight);
            });
        }

        public static string Error(HttpAnswer a) => a.failure ?? (a.code >= 400 ? "HTTP/1.1 " + a.code + " " + a.reason : null);
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        /// <summary>
        /// Empty in this stub; in Unity this frees the handler's native buffer.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; private set; }
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);
        public bool isDone { get; private set; }
        internal void Receive(byte[] bytes)
        {
            data = bytes;
            isDone = true;
        }
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> responseHeaders = new Dictionary<string, string>();
        public string url, method = "GET";
        public DownloadHandler downloadHandler;
        public UploadHandler uploadHandler;
        public int timeout;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public Result result { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;
        /// <summary>
        /// Jumps from 0 to 1 at completion; Unity reports a fraction as data arrives.
        /// </summary>
        public float downloadProgress => isDone ? 1f : 0f;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) : this(url, "GET") { }
        public UnityWebRequest(string url, string method) : this(url, method, null, null) { }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, "DELETE");
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData));
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Post(string uri, string postData)
            => new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData)) { contentType = "application/x-www-form-urlencoded" });
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
            => Post(uri, string.Join("&", formFields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));

        public void SetRequestHeader(string name, string value) => headers[name] = value;
        public string GetResponseHeader(string name) => responseHeaders.TryGetValue(name, out var v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => responseHeaders;

        public UnityWebRequestAsyncOperation Send() => SendWebRequest();
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            var all = new Dictionary<string, string>(headers, StringComparer.OrdinalIgnoreCase);
            if (uploadHandler != null && !all.ContainsKey("Content-Type"))
                all["Content-Type"] = uploadHandler.contentType ?? "application/octet-stream";
            Http.Send(method, url, uploadHandler?.data, all, timeout, a =>
            {
                responseCode = a.code;
                responseHeaders = a.headers;
                error = Http.Error(a);
                result = a.failure != null ? Result.ConnectionError : a.code >= 400 ? Result.ProtocolError : Result.Success;
                downloadHandler?.Receive(a.body);
                isDone = true;
                op.Finish();
            });
            return op;
        }

        /// <summary>
        /// Does nothing in this stub; Unity's Dispose aborts a request still in flight and releases
        /// it, by default disposing its handlers too.
        /// </summary>
        public void Dispose() { }
    }
}

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        Texture2D tex;
        public string url { get; }
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; }
        public string text => bytes == null ? "" : Encoding.UTF8.GetString(bytes);
        public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();
        public float progress => isDone ? 1f : 0f;
        public override bool keepWaiting => !isDone;
        public Texture2D texture
        {
            get
            {
                // Decodes once and returns the cached texture; Unity's WWW builds a new Texture2D
                // on every read of this property.
                if (tex == null)
                {
                    tex = new Texture2D(2, 2);
                    tex.LoadImage(bytes);
                }
                return tex;
            }
        }

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            var all = new Dictionary<string, string>(headers ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
            if (postData != null && !all.ContainsKey("Content-Type"))
                all["Content-Type"] = "application/x-www-form-urlencoded";
            Http.Send(postData == null ? "GET" : "POST", url, postData, all, 0, a =>
            {
                bytes = a.body;
                responseHeaders = a.headers;
                error = Http.Error(a);
                isDone = true;
            });
        }

        public void Dispose() { }
    }
}
