// Stand-in for the cloud-game API that CloudGameApi calls (CloudGameApi.Host, the PortConfig setting
// CloudApiUrl); not the real thing. It answers on loopback from the request: the app's department,
// device register/bind/unbind, user id and token, favourite, the game list, a game's info and the
// images the list points at. It knows one client (the client id and secret the program sends) and
// checks every signature as SignatureGenerator makes it; an unknown client or a wrong signature
// gets 403. Its catalogue holds one enabled game of each provider the program keeps, one of
// another provider, one disabled and one without paas data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public class CloudApi : IDisposable
    {
        public const string ClientId = "<APP_CLIENT_ID>";
        public const string Secret = "<APP_SECRET>";
        public const int BusinessAppId = 3965;
        public const int DepartmentId = 7;
        public const string DepartmentTitle = "Arcade hall";
        public const string OtherProvider = "other";

        private readonly HttpListener listener = new HttpListener();
        private readonly object gate = new object();
        private readonly List<string> requests = new List<string>();
        private readonly Dictionary<string, string> devices = new Dictionary<string, string>();
        private readonly HashSet<string> bound = new HashSet<string>();
        private readonly Dictionary<string, int> users = new Dictionary<string, int>();
        private readonly List<int> favourites = new List<int>();
        private static readonly Dictionary<string, byte[]> images = new Dictionary<string, byte[]>();
        private readonly List<JObject> games = new List<JObject>();

        public string Url { get; private set; }

        /// <summary>The bind request is refused (success false), as for a business app with no free seat.</summary>
        public bool BindRefused { get; set; }

        public CloudApi Start()
        {
            // The stub takes whatever loopback port is free at this moment and builds Url from it,
            // unlike the real API at its fixed host, so a test must read Url after Start and point
            // the program at it; the probe listener is stopped first so the HttpListener can take
            // the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            AddGame(2001, "Sky Racer", "der", "enable");
            AddGame(2002, "Block Quest", "4399", "enable");
            AddGame(2003, "Web Golf", "web", "enable");
            AddGame(2004, "Far Away", OtherProvider, "enable");
            AddGame(2005, "Retired", "der", "disable");
            AddGame(2006, "No Paas", null, "enable");
            new Thread(Serve) { IsBackground = true }.Start();
            return this;
        }

        /// <summary>Every request so far as "METHOD /path?query".</summary>
        public string[] Requests { get { lock (gate) return requests.ToArray(); } }

        public int[] Favourites { get { lock (gate) return favourites.ToArray(); } }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch { }
        }

        void AddGame(int id, string name, string provider, string status)
        {
            string image = Url + "img/" + id + "/";
            var game = new JObject
            {
                ["id"] = id,
                ["status"] = status,
                ["name"] = name,
                ["subtitle"] = name,
                ["introduction"] = name + " in the cloud.",
                ["image"] = new JObject { ["wide"] = new JArray(image + "wide.png"), ["narrow"] = image + "narrow.png", ["gamepad2"] = image + "gamepad2.png" },
                ["tags"] = new JArray("all"),
                ["paas"] = provider == null ? null : new JObject { ["provider"] = provider, ["game"] = "paas-" + id, ["queue"] = "q-" + id, ["queueType"] = "normal", ["license"] = 1 },
            };
            games.Add(game);
        }

        /// <summary>The list's images: wide 16:9, narrow, gamepad; drawn on first request.</summary>
        static byte[] Image(string path)
        {
            var parts = path.Split('/');
            if (parts.Length != 3 || parts[0] != "img" || !int.TryParse(parts[1], out int id)) return null;
            lock (images)
            {
                if (!images.TryGetValue(path, out var png))
                {
                    if (parts[2] == "wide.png") png = Png(640, 360, (byte)id);
                    else if (parts[2] == "narrow.png") png = Png(320, 180, (byte)id);
                    else if (parts[2] == "gamepad2.png") png = Png(256, 128, (byte)id);
                    else return null;
                    images[path] = png;
                }
                return png;
            }
        }

        static byte[] Png(int width, int height, byte shade)
        {
            var texture = new UnityEngine.Texture2D(width, height);
            var pixels = new UnityEngine.Color32[width * height];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = new UnityEngine.Color32(shade, (byte)(i % width * 255 / width), 90, 255);
            texture.SetPixels32(pixels);
            return texture.EncodeToPNG();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath.TrimStart('/');
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            lock (gate) requests.Add(request.HttpMethod + " /" + path + request.Url.Query);
            int status = 200;
            byte[] reply;
            try
            {
                byte[] png = Image(path);
                if (png != null)
                {
                    reply = png;
                    context.Response.ContentType = "image/png";
                }
                else
                {
                    object answer = Route(request, path, body, out status);
                    reply = Encoding.UTF8.GetBytes(answer == null ? "" : JsonConvert.SerializeObject(answer));
                    context.Response.ContentType = "application/json;charset=utf-8";
                }
            }
            catch (Exception e)
            {
                status = 400;
                reply = Encoding.UTF8.GetBytes(e.Message);
            }
            context.Response.StatusCode = status;
            try
            {
                context.Response.OutputStream.Write(reply, 0, reply.Length);
                context.Response.Close();
            }
            catch { }
        }

        object Route(HttpListenerRequest request, string path, string body, out int status)
        {
            status = 200;
            if (request.HttpMethod == "GET" && path == "api/game/listGames")
            {
                var signed = new Dictionary<string, string> { { "clientId", request.Headers["client-id"] }, { "businessAppId", BusinessAppId.ToString() }, { "version", "1.0" } };
                if (request.Headers["client-id"] != ClientId || request.Headers["sign"] != SignSorted(signed)) { status = 403; return null; }
                return new { tags = new[] { new { tag = "all", games = games.Select(g => (int)g["id"]).ToArray() } }, games };
            }
            if (request.HttpMethod == "GET" && path == "api/game/gameInfo")
            {
                var game = games.Find(g => (string)g["id"] == request.QueryString["gameId"]);
                if (request.QueryString["deviceSn"] != Base64(DepartmentId.ToString()) || game == null) { status = 404; return null; }
                return game;
            }
            if (request.HttpMethod != "POST") { status = 404; return null; }
            if (request.Headers["client-id"] != ClientId || request.Headers["sign"] != Sign(body)) { status = 403; return null; }
            var json = JObject.Parse(body);
            string clientUserId = (string)json["clientUserId"];
            lock (gate)
            {
                switch (path)
                {
                    case "api/company/dpt":
                        if ((string)json["appId"] != CloudGameAppConfig.APP_ID || (string)json["ticket"] != CloudGameAppConfig.TICKET) { status = 403; return null; }
                        return new { id = DepartmentId, title = DepartmentTitle, director = "", location = "" };
                    case "api/device/register":
                        if (!devices.ContainsKey(clientUserId)) devices[clientUserId] = "SN" + (1000 + devices.Count);
                        return new { success = true, sn = devices[clientUserId] };
                    case "api/device/bind":
                        bool ok = devices.ContainsKey(clientUserId) && (int)json["businessAppId"] == BusinessAppId && !BindRefused;
                        if (ok) bound.Add(clientUserId);
                        return new { success = ok };
                    case "api/device/unbind":
                        return new { success = bound.Remove(clientUserId) || devices.ContainsKey(clientUserId) };
                    case "api/user/getUserId":
                        if ((string)json["deviceSn"] != Base64(DepartmentId.ToString())) { status = 404; return null; }
                        if (!users.ContainsKey(clientUserId)) users[clientUserId] = 500 + users.Count;
                        return new { userid = users[clientUserId] };
                    case "api/user/getUserToken":
                        bool known = users.ContainsKey(clientUserId) && (string)json["sn"] == Base64(DepartmentId.ToString());
                        return new { success = known, token = known ? "token-" + users[clientUserId] + "-" + requests.Count : null };
                    case "api/game/favorite":
                        favourites.Add((int)json["gameId"]);
                        return new { success = true };
                }
            }
            status = 404;
            return null;
        }

        /// <summary>Client users bound to the business app now.</summary>
        public int Bound { get { lock (gate) return bound.Count; } }

        /// <summary>MD5 of secret + content + secret (trimmed), each byte in the program's hex format.</summary>
        static string Sign(string content)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes((Secret + content + Secret).Trim())).Select(b => b.ToString(aa.a.gd())));
        }

        /// <summary>Keys with a value, sorted (culture order, as the program sorts), each key + trimmed value.</summary>
        static string SignSorted(Dictionary<string, string> values)
        {
            var keys = values.Keys.Where(k => !string.IsNullOrEmpty(values[k])).ToList();
            keys.Sort();
            return Sign(string.Concat(keys.Select(k => k + values[k].Trim())));
        }

        public static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
    }
}
