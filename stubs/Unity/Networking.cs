// Stand-in for UnityEngine.Networking and WWWForm (Unity engine): UnityWebRequest does real HTTP with HttpClient on a
// background thread; the request's AsyncOperation is what a coroutine yields on.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>A form posted as application/x-www-form-urlencoded.</summary>
    public class WWWForm
    {
        readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => _fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());
        internal IReadOnlyList<KeyValuePair<string, string>> fields => _fields;
        public byte[] data
        {
            get
            {
                var sb = new StringBuilder();
                foreach (var f in _fields)
                    sb.Append(sb.Length > 0 ? "&" : "").Append(Uri.EscapeDataString(f.Key)).Append('=').Append(Uri.EscapeDataString(f.Value));
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
        public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = "application/x-www-form-urlencoded" };
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] _data;
        public byte[] data => _data;
        public string text => _data == null ? null : Encoding.UTF8.GetString(_data);
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>A blank texture (image decoding is not needed: the art is missing anyway).</summary>
        public static Texture2D GetContent(UnityWebRequest www) => www.isDone && www.error == null ? new Texture2D(128, 128) : null;
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient _http = new HttpClient();
        readonly Dictionary<string, string> _headers = new Dictionary<string, string>();
        byte[] _body;
        volatile bool _done;
        UnityWebRequestAsyncOperation _op;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; downloadHandler = new DownloadHandler(); }

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public bool isDone => _done;
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET");
        public static UnityWebRequest Post(string uri, WWWForm formData) =>
            new UnityWebRequest(uri, "POST") { _body = formData.data };

        public void SetRequestHeader(string name, string value) => _headers[name] = value;

        /// <summary>Starts the request on a background thread; the operation is done when the answer (or error) is in.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            _op = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(Run);
            return _op;
        }

        async Task Run()
        {
            try
            {
                using var msg = new HttpRequestMessage(new HttpMethod(method), url);
                if (_body != null)
                {
                    msg.Content = new ByteArrayContent(_body);
                    msg.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
                }
                foreach (var h in _headers) msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                // A timeout of zero or less falls back to 100 seconds in this stub. In Unity, a
                // timeout of 0 (the default) means no timeout is applied.
                using var cts = new System.Threading.CancellationTokenSource(timeout > 0 ? TimeSpan.FromSeconds(timeout) : TimeSpan.FromSeconds(100));
                using var resp = await _http.SendAsync(msg, cts.Token);
                responseCode = (long)resp.StatusCode;
                downloadHandler._data = await resp.Content.ReadAsByteArrayAsync();
                if (responseCode >= 400) { result = Result.ProtocolError; error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase; }
                else result = Result.Success;
            }
            catch (Exception e)
            {
                result = Result.ConnectionError;
                error = e is TaskCanceledException ? "Request timeout" : (e.InnerException ?? e).Message;
            }
            _done = true;
            // The operation is marked done directly, without Complete, so its completed event is
            // not raised for web requests in this stub. Unity invokes completed when the request
            // finishes.
            _op._isDone = true;
            _op._progress = 1f;
        }

        /// <summary>
        /// Dispose does nothing in this stub, while Unity's releases the request's native resources
        /// and aborts a request still running.
        /// </summary>
        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }
}
