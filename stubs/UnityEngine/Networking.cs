// Stand-in for Unity's networking (UnityEngine.Networking, WWWForm): not Unity; real HTTP through HttpClient.
// The request runs on a worker task; its outcome is copied in on the main thread (at the start of the
// next frame, or when a state property is read after it finished), and only then is `completed` raised.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        readonly List<string> names = new List<string>(), fileNames = new List<string>(), types = new List<string>();
        readonly List<byte[]> values = new List<byte[]>();
        readonly string boundary;
        bool containsFiles;

        public WWWForm()
        {
            const string chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
            var rnd = new System.Random();
            boundary = new string(Enumerable.Range(0, 40).Select(_ => chars[rnd.Next(chars.Length)]).ToArray());
        }

        public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
        public void AddField(string fieldName, string value, Encoding e)
        {
            names.Add(fieldName); fileNames.Add(null);
            values.Add(e.GetBytes(value ?? ""));
            types.Add("text/plain; charset=\"" + e.WebName + "\"");
        }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            containsFiles = true;
            bool png = contents != null && contents.Length > 8 && contents[0] == 0x89 && contents[1] == 0x50 && contents[2] == 0x4e && contents[3] == 0x47;
            names.Add(fieldName);
            fileNames.Add(fileName ?? fieldName + (png ? ".png" : ".dat"));
            values.Add(contents ?? new byte[0]);
            types.Add(mimeType ?? (png ? "image/png" : "application/octet-stream"));
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string>
                {
                    ["Content-Type"] = containsFiles ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded"
                };
            }
        }

        /// <summary>url-encoded fields, or multipart/form-data laid out as Unity lays it out when there is binary data.</summary>
        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                void W(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                if (containsFiles)
                {
                    for (int i = 0; i < names.Count; i++)
                    {
                        W("\r\n--" + boundary + "\r\n");
                        W("Content-Type: " + types[i] + "\r\n");
                        W("Content-disposition: form-data; name=\"" + names[i] + "\"");
                        if (fileNames[i] != null) W("; filename=\"" + fileNames[i] + "\"");
                        W("\r\n\r\n");
                        ms.Write(values[i], 0, values[i].Length);
                    }
                    W("\r\n--" + boundary + "--\r\n");
                }
                else
                {
                    for (int i = 0; i < names.Count; i++)
                    {
                        if (i > 0) W("&");
                        W(WWWTranscoder.URLEncode(Encoding.UTF8.GetBytes(names[i])) + "=" + WWWTranscoder.URLEncode(values[i]));
                    }
                }
                return ms.ToArray();
            }
        }
    }

    /// <summary>Unity's URL escaping: '+' for space (or %20 for data), lower-case %xx for the rest it forbids.</summary>
    internal static class WWWTranscoder
    {
        const string forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";
        static string Encode(byte[] input, string space)
        {
            var sb = new StringBuilder(input.Length * 2);
            foreach (var b in input)
            {
                if (b == 32) sb.Append(space);
                else if (b < 32 || b > 126 || forbidden.IndexOf((char)b) >= 0) sb.Append('%').Append(b.ToString("x2"));
                else sb.Append((char)b);
            }
            return sb.ToString();
        }
        public static string URLEncode(byte[] input) { return Encode(input, "+"); }
        public static string URLEncode(string s) { return URLEncode(Encoding.UTF8.GetBytes(s ?? "")); }
        public static string DataEncode(string s) { return Encode(Encoding.UTF8.GetBytes(s ?? ""), "%20"); }
        public static string URLDecode(string s)
        {
            var bytes = new List<byte>();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '+') bytes.Add(32);
                else if (s[i] == '%' && i + 2 < s.Length && Uri.IsHexDigit(s[i + 1]) && Uri.IsHexDigit(s[i + 2]))
                {
                    bytes.Add(Convert.ToByte(s.Substring(i + 1, 2), 16)); i += 2;
                }
                else bytes.AddRange(Encoding.UTF8.GetBytes(s[i].ToString()));
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal bool finished;
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone { get { webRequest?.Poll(); return finished; } }
        public override float progress { get { return isDone ? 1f : Math.Max(0f, webRequest.downloadProgress) * 0.99f; } }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT",
            kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";

        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler
        {
            AllowAutoRedirect = true,
            MaxAutomaticRedirections = 32,
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
            UseCookies = false,
        }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        static readonly string[] forbiddenHeaders = { "accept-charset", "access-control-request-headers", "access-control-request-method",
            "connection", "date", "dnt", "expect", "host", "keep-alive", "origin", "referer", "te", "trailer", "transfer-encoding",
            "upgrade", "via", "x-unity-version", "content-length" };
        static readonly HashSet<string> contentHeaders = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        { "Content-Type", "Content-Encoding", "Content-Language", "Content-Disposition", "Content-Location", "Content-MD5", "Content-Range", "Expires", "Last-Modified", "Allow" };

        string urlValue;
        readonly List<KeyValuePair<string, string>> requestHeaders = new List<KeyValuePair<string, string>>();
        DownloadHandler download;
        UploadHandler upload;
        Task task;
        CancellationTokenSource cts;
        UnityWebRequestAsyncOperation operation;
        volatile bool aborted;
        bool sent, finished, disposed;
        // written by the worker, read once it finished
        long wCode; string wError; Result wResult; Dictionary<string, string> wHeaders;
        long received, expected = -1;
        Result resultValue = Result.InProgress;
        string errorValue;

        public string method = kHttpVerbGET;
        public int timeout;
        public bool disposeDownloadHandlerOnDispose = true;
        public bool disposeUploadHandlerOnDispose = true;
        public bool disposeCertificateHandlerOnDispose = true;
        /// <summary>
        /// This stub only disposes the handler and never consults it while a request runs, so HTTPS
        /// certificates are checked by HttpClient's defaults. Unity instead calls the handler's
        /// ValidateCertificate and rejects the connection when it returns false.
        /// </summary>
        public CertificateHandler certificateHandler;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) { this.uri = uri; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(Uri uri, string method) { this.uri = uri; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; download = downloadHandler; upload = uploadHandler;
        }
        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(uri?.OriginalString, method, downloadHandler, uploadHandler) { }

        // ---- factories, as Unity builds them ----
        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
        public static UnityWebRequest Get(Uri uri) { return Get(uri.OriginalString); }
        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }
        public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }
        public static UnityWebRequest Put(string uri, byte[] bodyData) { return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData)); }
        public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? "")); }
        /// <summary>As Unity 2021: the string is %-escaped and sent as application/x-www-form-urlencoded.</summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            var payload = string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(WWWTranscoder.DataEncode(postData));
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(payload) { contentType = "application/x-www-form-urlencoded" });
        }
        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var payload = string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(postData);
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(payload) { contentType = contentType });
        }
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var payload = formData?.data;
            if (payload != null && payload.Length == 0) payload = null;
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(payload));
            if (formData != null) foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
            return r;
        }
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var body = string.Join("&", (formFields ?? new Dictionary<string, string>()).Select(p => WWWTranscoder.URLEncode(p.Key) + "=" + WWWTranscoder.URLEncode(p.Value)));
            var payload = body.Length == 0 ? null : Encoding.UTF8.GetBytes(body);
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(payload) { contentType = "application/x-www-form-urlencoded" });
        }
        public static string EscapeURL(string s) { return s == null ? null : WWWTranscoder.URLEncode(s); }
        /// <summary>
        /// The encoding argument is ignored here and the string is always escaped as UTF-8, unlike
        /// Unity, which escapes with the given encoding.
        /// </summary>
        public static string EscapeURL(string s, Encoding e) { return EscapeURL(s); }
        public static string UnEscapeURL(string s) { return s == null ? null : WWWTranscoder.URLDecode(s); }
        /// <summary>
        /// The encoding argument is ignored here and %xx bytes are always decoded as UTF-8, unlike
        /// Unity, which decodes with the given encoding.
        /// </summary>
        public static string UnEscapeURL(string s, Encoding e) { return UnEscapeURL(s); }

        // ---- the request ----
        /// <summary>Unity's normalising: a missing scheme means http://, a rooted path means file://, the rest is escaped as System.Uri does.</summary>
        public string url
        {
            get { return urlValue; }
            set
            {
                if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent and its URL cannot be altered");
                if (value == null) { urlValue = null; return; }
                if (Uri.TryCreate(value, UriKind.Absolute, out var u) && u.Scheme != Uri.UriSchemeFile && value.Contains("://")) urlValue = u.AbsoluteUri;
                else if (value.StartsWith("file:", StringComparison.OrdinalIgnoreCase) || Path.IsPathRooted(value)) urlValue = value.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ? value : "file://" + value;
                else urlValue = Uri.TryCreate("http://" + value, UriKind.Absolute, out var h) ? h.AbsoluteUri : "http://" + value;
            }
        }
        public Uri uri { get { return urlValue == null ? null : new Uri(urlValue); } set { url = value?.OriginalString; } }

        public DownloadHandler downloadHandler
        {
            get { return download; }
            set { if (sent) throw new InvalidOperationException("Cannot modify the download handler of a request that has been sent"); download = value; }
        }
        public UploadHandler uploadHandler
        {
            get { return upload; }
            set { if (sent) throw new InvalidOperationException("Cannot modify the upload handler of a request that has been sent"); upload = value; }
        }

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            if (value == null) throw new ArgumentException("Cannot set a Request header with a null");
            if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot set request headers");
            if (forbiddenHeaders.Contains(name.ToLowerInvariant())) throw new ArgumentException("Cannot override system-specified headers");
            requestHeaders.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            requestHeaders.Add(new KeyValuePair<string, string>(name, value));
        }

        // ---- state (copied in on the main thread) ----
        public bool isDone { get { Poll(); return finished; } }
        public Result result { get { Poll(); return resultValue; } }
        public string error { get { Poll(); return errorValue; } }
        public ulong downloadedBytes { get { return (ulong)Interlocked.Read(ref received); } }
        public float downloadProgress
        {
            get
            {
                Poll();
                if (finished) return 1f;
                long total = Interlocked.Read(ref expected);
                return total > 0 ? Math.Min(1f, (float)Interlocked.Read(ref received) / total) : 0f;
            }
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (disposed) throw new ObjectDisposedException("UnityWebRequest");
            if (sent) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin request");
            sent = true;
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            cts = new CancellationTokenSource();
            var m = method ?? kHttpVerbGET;
            var u = urlValue;
            var headers = requestHeaders.ToList();
            var body = upload?.data;
            var bodyType = upload?.contentType;
            var handler = download;
            int seconds = timeout;
            var token = cts.Token;
            task = Task.Run(() => Run(m, u, headers, body, bodyType, handler, seconds, token));
            task.ContinueWith(_ => { lock (Engine.MainThread) Engine.MainThread.Enqueue(Poll); });
            return operation;
        }

        async Task Run(string m, string u, List<KeyValuePair<string, string>> headers, byte[] body, string bodyType,
            DownloadHandler handler, int seconds, CancellationToken token)
        {
            wResult = Result.ConnectionError;
            using var timer = seconds > 0 ? new CancellationTokenSource(seconds * 1000) : new CancellationTokenSource();
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(token, timer.Token);
            try
            {
                if (string.IsNullOrEmpty(u) || !Uri.TryCreate(u, UriKind.Absolute, out var target)) { wError = "Malformed URL"; return; }
                if (target.IsFile) { RunFile(target, handler); return; }
                if (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps) { wError = "Unsupported Protocol"; return; }

                using var msg = new HttpRequestMessage(new HttpMethod(m), target);
                if (body != null)
                {
                    msg.Content = new ByteArrayContent(body);
                    msg.Content.Headers.TryAddWithoutValidation("Content-Type", bodyType ?? "application/octet-stream");
                }
                if (msg.Content == null && m != kHttpVerbGET && m != kHttpVerbHEAD && headers.Any(h => contentHeaders.Contains(h.Key)))
                    msg.Content = new ByteArrayContent(new byte[0]);
                bool agent = false;
                foreach (var h in headers)
                {
                    if (contentHeaders.Contains(h.Key))
                    {
                        if (msg.Content == null) continue;
                        msg.Content.Headers.Remove(h.Key);
                        msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    else
                    {
                        msg.Headers.Remove(h.Key);
                        msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        agent |= string.Equals(h.Key, "User-Agent", StringComparison.OrdinalIgnoreCase);
                    }
                }
                if (!agent) msg.Headers.TryAddWithoutValidation("User-Agent", "UnityPlayer/" + Application.unityVersion + " (UnityWebRequest/1.0, libcurl/7.80.0-DEV)");
                if (!msg.Headers.Contains("Accept")) msg.Headers.TryAddWithoutValidation("Accept", "*/*");
                msg.Headers.TryAddWithoutValidation("X-Unity-Version", Application.unityVersion);

                using var response = await client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, linked.Token).ConfigureAwait(false);
                wCode = (long)response.StatusCode;
                var hs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var h in response.Headers.Concat(response.Content.Headers)) hs[h.Key] = string.Join(", ", h.Value);
                wHeaders = hs;
                var length = response.Content.Headers.ContentLength;
                if (length.HasValue) Interlocked.Exchange(ref expected, length.Value);
                if (handler != null && m != kHttpVerbHEAD)
                {
                    handler.Begin(length, response.Content.Headers.ContentType?.ToString());
                    using var stream = await response.Content.ReadAsStreamAsync(linked.Token).ConfigureAwait(false);
                    var buffer = new byte[81920];
                    int n;
                    while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, linked.Token).ConfigureAwait(false)) > 0)
                    {
                        handler.Receive(buffer, n);
                        Interlocked.Add(ref received, n);
                    }
                }
                else if (m != kHttpVerbHEAD)
                {
                    using var stream = await response.Content.ReadAsStreamAsync(linked.Token).ConfigureAwait(false);
                    var buffer = new byte[81920];
                    int n;
                    while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, linked.Token).ConfigureAwait(false)) > 0) Interlocked.Add(ref received, n);
                }
                if (wCode >= 400)
                {
                    wResult = Result.ProtocolError;
                    wError = "HTTP/" + response.Version.ToString(2) + " " + wCode + " " + response.ReasonPhrase;
                }
                else wResult = Result.Success;
            }
            catch (Exception) when (aborted || token.IsCancellationRequested) { wError = "Request aborted"; }
            catch (Exception) when (timer.IsCancellationRequested) { wError = "Request timeout"; }
            catch (HttpRequestException e)
            {
                var socket = e.InnerException as SocketException ?? e.InnerException?.InnerException as SocketException;
                if (socket != null && (socket.SocketErrorCode == SocketError.HostNotFound || socket.SocketErrorCode == SocketError.NoData || socket.SocketErrorCode == SocketError.TryAgain))
                    wError = "Cannot resolve destination host";
                else if (e.InnerException is System.Security.Authentication.AuthenticationException) wError = "Unable to complete SSL connection";
                else if (wHeaders != null) wError = "Receiving data failed";
                else wError = "Cannot connect to destination host";
            }
            catch (IOException) { wError = "Receiving data failed"; }
            catch (Exception e) { wError = e.Message; }
            finally
            {
                try { handler?.Finish(); } catch (Exception e) { if (wError == null) { wError = e.Message; wResult = Result.DataProcessingError; } }
            }
        }

        void RunFile(Uri target, DownloadHandler handler)
        {
            var path = target.LocalPath;
            if (!File.Exists(path)) { wError = "Cannot connect to destination host"; return; }
            var bytes = File.ReadAllBytes(path);
            Interlocked.Exchange(ref expected, bytes.Length);
            wHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (handler != null) { handler.Begin(bytes.Length, null); handler.Receive(bytes, bytes.Length); }
            Interlocked.Exchange(ref received, bytes.Length);
            wCode = 200;
            wResult = Result.Success;
        }

        /// <summary>Main thread: once the worker is done, copies its outcome in and raises `completed` (once).</summary>
        internal void Poll()
        {
            if (finished || task == null || !task.IsCompleted) return;
            finished = true;
            resultValue = wResult;
            errorValue = wError;
            if (download != null)
            {
                try { download.Complete(resultValue == Result.Success); }
                catch (Exception e) { download.error = e.Message; }
                download.isDone = true;
                if (resultValue == Result.Success && download.error != null)
                {
                    resultValue = Result.DataProcessingError;
                    errorValue = "Data Processing Error, see Download Handler error";
                }
            }
            operation.finished = true;
            operation.Complete();
        }

        public void Abort()
        {
            if (!sent || finished) return;
            aborted = true;
            cts.Cancel();
            try { task.Wait(2000); } catch { }
            Poll();
        }

        public void Dispose()
        {
            if (disposed) return;
            if (sent && !finished) Abort();
            disposed = true;
            if (disposeDownloadHandlerOnDispose) download?.Dispose();
            if (disposeUploadHandlerOnDispose) upload?.Dispose();
            if (disposeCertificateHandlerOnDispose) certificateHandler?.Dispose();
        }
    }

    /// <summary>
    /// In this stub the class has only an empty Dispose. Unity's class also has a virtual
    /// ValidateCertificate that decides whether a server certificate is accepted.
    /// </summary>
    public class CertificateHandler : IDisposable
    {
        public virtual void Dispose() { }
    }

    public class DownloadHandler : IDisposable
    {
        string contentType;
        public bool isDone { get; internal set; }
        public string error { get; internal set; }
        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }

        protected virtual byte[] GetData() { return null; }
        protected virtual string GetText()
        {
            var bytes = GetData();
            return bytes == null ? null : TextEncoding().GetString(bytes);
        }
        Encoding TextEncoding()
        {
            var charset = contentType?.Split(';').Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("charset=", StringComparison.OrdinalIgnoreCase));
            try { if (charset != null) return Encoding.GetEncoding(charset.Substring(8).Trim('"')); } catch { }
            return Encoding.UTF8;
        }

        // worker side
        internal virtual void Begin(long? length, string type) { contentType = type; }
        internal virtual void Receive(byte[] buffer, int count) { }
        internal virtual void Finish() { }
        // main thread, when the request finished
        internal virtual void Complete(bool success) { }
        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        readonly MemoryStream buffer = new MemoryStream();
        internal override void Receive(byte[] b, int count) { lock (buffer) buffer.Write(b, 0, count); }
        protected override byte[] GetData() { lock (buffer) return buffer.ToArray(); }
        public static string GetContent(UnityWebRequest www) { return www.downloadHandler?.text; }
    }

    /// <summary>Writes the body to a file as it arrives (appended when asked, for Range resumes).</summary>
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        readonly bool append;
        FileStream file;
        readonly object gate = new object();

        public DownloadHandlerFile(string path) : this(path, false) { }
        public DownloadHandlerFile(string path, bool append)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException(nameof(path));
            this.path = Path.GetFullPath(path);
            this.append = append;
        }
        internal override void Begin(long? length, string type)
        {
            base.Begin(length, type);
            lock (gate)
            {
                var dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                file = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
            }
        }
        internal override void Receive(byte[] b, int count) { lock (gate) file?.Write(b, 0, count); }
        internal override void Finish() { lock (gate) { file?.Dispose(); file = null; } }
        protected override byte[] GetData() { throw new NotSupportedException("Raw data access is not supported"); }
        protected override string GetText() { throw new NotSupportedException("String access is not supported"); }
        public override void Dispose() { Finish(); }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        readonly MemoryStream buffer = new MemoryStream();
        readonly bool readable = true;
        Texture2D tex;
        public DownloadHandlerTexture() { }
        public DownloadHandlerTexture(bool readable) { this.readable = readable; }
        internal override void Receive(byte[] b, int count) { lock (buffer) buffer.Write(b, 0, count); }
        protected override byte[] GetData() { lock (buffer) return buffer.ToArray(); }
        internal override void Complete(bool success)
        {
            if (!success) return;
            var t = new Texture2D(2, 2);
            if (t.LoadImage(GetData(), !readable)) tex = t;
            else error = "Failed to decode the downloaded data as an image";
        }
        public Texture2D texture { get { return tex; } }
        public static Texture2D GetContent(UnityWebRequest www) { return (www.downloadHandler as DownloadHandlerTexture)?.texture; }
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        /// <summary>
        /// This stub never sets the value, so it stays 0 during and after a request. In Unity it
        /// reports the share of the body uploaded so far and reaches 1 once the whole body is sent.
        /// </summary>
        public float progress { get; internal set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public sealed class UploadHandlerFile : UploadHandler
    {
        /// <summary>
        /// This stub reads the whole file into memory in the constructor, so a missing or
        /// unreadable file throws here. Unity's UploadHandlerFile instead reads the file from disk
        /// while the upload runs, without loading it all into memory.
        /// </summary>
        public UploadHandlerFile(string filePath) { data = File.ReadAllBytes(filePath); contentType = "application/octet-stream"; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return GetTexture(uri, false); }
        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
        }
        public static UnityWebRequest GetTexture(Uri uri) { return GetTexture(uri.OriginalString); }
    }
}
