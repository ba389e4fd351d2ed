// Stand-in for the game's server (the peer of src/HttpRequest.cs and src/SSERequest.cs); not the
// real thing. On loopback it answers the weixin/*, gamesprogress/* and gameidlist/* calls from the
// request and its own books, keeps the push channel at the path the program asks for, serves the
// files under its folder over HTTP (saves, avatars) and over FTP (GameServer.Ftp.cs), and checks
// every signature as the program makes it. Billing and sign-in: no user and no time until a test's
// own call (ScanAndPay) scans a code and pays.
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

namespace StubServer
{
    public partial class GameServer : IDisposable
    {
        // The program's own key as it reads it (HttpRequest.Awake); a signature uses its first 11 characters.
        static readonly string SignKey = Encoding.UTF8.GetString(StringUtils.DecodeBytes("<ENCODED_SIGN_KEY>")).Substring(0, 11);

        class Account
        {
            public string OpenId, Nickname;
            public int Balance;
        }

        class Machine
        {
            public string Id, Ticket, RealName = "0", GameIds;
            public Account User;
            public int GameId;
            public readonly List<HttpListenerResponse> Push = new List<HttpListenerResponse>();
        }

        readonly HttpListener listener = new HttpListener();
        readonly object gate = new object();
        readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        readonly Dictionary<string, Machine> machines = new Dictionary<string, Machine>();
        readonly Dictionary<string, Dictionary<int, string>> saves = new Dictionary<string, Dictionary<int, string>>();
        readonly Dictionary<string, Queue<KeyValuePair<int, string>>> faults = new Dictionary<string, Queue<KeyValuePair<int, string>>>();
        readonly List<string> calls = new List<string>();
        Machine lastShown;
        Timer keepAlive;

        /// <summary>Folder of the files served over HTTP (avatar/, and Files when it is the same).</summary>
        public string Root { get; }
        /// <summary>Folder the FTP host takes files into (游戏存档/…, record/, version/…), also served over HTTP.</summary>
        public string Files { get; }
        public string BaseUrl { get; private set; }
        public string Phone { get; set; } = "400-000-0000";
        /// <summary>The QR reply's cloud field: cloud gaming is on when it is the push state NormalState.</summary>
        public string Cloud { get; set; } = string.Empty;
        static readonly TimeSpan KeepAliveInterval = TimeSpan.FromSeconds(2);

        public GameServer(string root, string files = null)
        {
            Root = Directory.CreateDirectory(root).FullName;
            Files = Directory.CreateDirectory(files ?? root).FullName;
        }

        public GameServer Start()
        {
            for (int tries = 0; ; tries++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                BaseUrl = string.Format("http://127.0.0.1:{0}/", port);
                listener.Prefixes.Clear();
                listener.Prefixes.Add(BaseUrl);
                try { listener.Start(); break; }
                catch (HttpListenerException) { if (tries > 5) throw; }
            }
            new Thread(Accept) { IsBackground = true, Name = "GameServer" }.Start();
            keepAlive = new Timer(_ => SendToAll("{\"state\":\"" + aa.a.pd() + "\"}"), null, KeepAliveInterval, KeepAliveInterval);
            StartFtp();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Dispose();
            return this;
        }

        public void Dispose()
        {
            keepAlive?.Dispose();
            DropPush();
            try { listener.Close(); } catch (ObjectDisposedException) { }
            StopFtp();
        }

        // ---- a test's own calls ----

        /// <summary>
        /// A player scans the QR code last shown and pays: the seconds go onto the player's account,
        /// the player signs in on that machine and the machine is told over the push channel, at
        /// the scan and again when the payment is confirmed (half a second later), so that a reply
        /// to a user query the machine sent before the scan can't leave it without the player.
        /// </summary>
        public void ScanAndPay(string openId, int seconds, string nickname = null)
        {
            Machine m;
            lock (gate)
            {
                m = lastShown ?? throw new InvalidOperationException("no QR code has been shown yet");
                Account a = AccountOf(openId);
                if (nickname != null) a.Nickname = nickname;
                a.Balance += seconds;
                m.User = a;
            }
            WriteAvatar(openId);
            Action tell = () =>
            {
                string state;
                lock (gate) state = m.User != null && m.User.OpenId == openId ? UserState(m) : null;
                if (state != null) PushJson(m.Id, state);
            };
            tell();
            System.Threading.Tasks.Task.Delay(500).ContinueWith(_ => tell());
        }

        /// <summary>Sends a push state (CommonModel's push constants) to the machine.</summary>
        public void Push(string machineId, string state)
        {
            PushJson(machineId, JsonConvert.SerializeObject(new { state }));
        }

        /// <summary>Closes every push stream, as a server that restarts.</summary>
        public void DropPush()
        {
            List<HttpListenerResponse> all;
            lock (gate)
            {
                all = machines.Values.SelectMany(m => m.Push).ToList();
                foreach (var m in machines.Values) m.Push.Clear();
            }
            foreach (var r in all) try { r.Abort(); } catch { }
        }

        /// <summary>The next calls of that action (e.g. "weixin/costTime.action") answer this instead.</summary>
        public void Fail(string action, int status = 500, string body = "server error", int times = 1)
        {
            lock (gate)
            {
                if (!faults.ContainsKey(action)) faults[action] = new Queue<KeyValuePair<int, string>>();
                for (int i = 0; i < times; i++) faults[action].Enqueue(new KeyValuePair<int, string>(status, body));
            }
        }

        /// <summary>Seconds left on the player's account.</summary>
        public int Balance(string openId) { lock (gate) return accounts.TryGetValue(openId, out var a) ? a.Balance : 0; }
        /// <summary>The player signed in on the machine, null for none.</summary>
        public string UserOn(string machineId) { lock (gate) return machines.TryGetValue(machineId, out var m) && m.User != null ? m.User.OpenId : null; }
        public int GameOn(string machineId) { lock (gate) return machines.TryGetValue(machineId, out var m) ? m.GameId : 0; }
        public string GameIdsOf(string machineId) { lock (gate) return machines.TryGetValue(machineId, out var m) ? m.GameIds : null; }
        public string RealNameOf(string machineId) { lock (gate) return machines.TryGetValue(machineId, out var m) ? m.RealName : null; }
        public string SaveOf(string openId, int gameId) { lock (gate) return saves.TryGetValue(openId, out var s) && s.TryGetValue(gameId, out var n) ? n : null; }
        public int PushCount(string machineId) { lock (gate) return machines.TryGetValue(machineId, out var m) ? m.Push.Count : 0; }
        /// <summary>How many requests reached that action (bad signatures included), e.g. "weixin/saveTime.action".</summary>
        public int Calls(string action) { lock (gate) return calls.Count(c => c == action); }

        // ---- the server ----

        void Accept()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch { return; }
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try { Answer(context); }
                    catch (Exception e) { Reply(context.Response, 500, e.Message); }
                });
            }
        }

        void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            string action = Uri.UnescapeDataString(request.Url.AbsolutePath.TrimStart('/'));
            var q = request.QueryString;
            lock (gate) calls.Add(action);
            KeyValuePair<int, string> fault = default;
            lock (gate) if (faults.TryGetValue(action, out var f) && f.Count > 0) fault = f.Dequeue();
            if (fault.Key != 0)
            {
                Reply(context.Response, fault.Key, fault.Value);
                return;
            }
            switch (action)
            {
                case "weixin/getQRcode.action":
                    Reply(context.Response, 200, ShowQrCode(q["orderURL"]));
                    return;
                case "gameidlist/add.action":
                    string form = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                    var fields = form.Split('&').Select(p => p.Split('=')).ToDictionary(p => Uri.UnescapeDataString(p[0].Replace('+', ' ')), p => p.Length > 1 ? Uri.UnescapeDataString(p[1].Replace('+', ' ')) : "");
                    lock (gate) MachineOf(fields["machineId"]).GameIds = fields["gameIds"];
                    Reply(context.Response, 200, JsonConvert.SerializeObject(new { status = 200, msg = "ok", ok = true }));
                    return;
            }
            if (action == aa.a.ou())
            {
                OpenPush(context);
                return;
            }
            if (!action.EndsWith(".action"))
            {
                ServeFile(context.Response, action);
                return;
            }
            var signed = q.AllKeys.Where(k => k != "signature").Select(k => q[k]).ToArray();
            if (q["signature"] != Sign(signed))
            {
                Reply(context.Response, 403, JsonConvert.SerializeObject(new { errorCode = 403, msg = "bad signature" }));
                return;
            }
            Reply(context.Response, 200, Signed(action, q));
        }

        string ShowQrCode(string orderUrl)
        {
            lock (gate)
            {
                // The order code names this machine: the device id the program sends as its order url.
                Machine m = MachineOf(orderUrl);
                m.Ticket = Guid.NewGuid().ToString("N");
                lastShown = m;
                return JsonConvert.SerializeObject(new { ticket = m.Ticket, expire_seconds = 600, url = BaseUrl + "weixin/scan.action?ticket=" + m.Ticket, phone = Phone, cloud = Cloud });
            }
        }

        string Signed(string action, System.Collections.Specialized.NameValueCollection q)
        {
            lock (gate)
            {
                Machine m = q["machineId"] != null ? MachineOf(q["machineId"]) : null;
                Account user = m != null ? m.User : null;
                switch (action)
                {
                    case "weixin/getCacheUser.action":
                        return UserState(m);
                    case "weixin/buyGame.action":
                        if (user == null) return JsonConvert.SerializeObject(new { errorCode = 1, machineId = m.Id, msg = "no user" });
                        user.Balance += int.Parse(q["gameTime"]);
                        return JsonConvert.SerializeObject(new { errorCode = 0, machineId = m.Id, openId = user.OpenId, gameTime = user.Balance });
                    case "weixin/costTime.action":
                        if (user == null) return JsonConvert.SerializeObject(new { errorCode = 1, remainsTime = 0, msg = "no user" });
                        m.GameId = int.Parse(q["gameId"]);
                        user.Balance = Math.Max(0, user.Balance - int.Parse(q["time"]));
                        return JsonConvert.SerializeObject(new { errorCode = 0, remainsTime = user.Balance });
                    case "weixin/saveTime.action":
                        // The order closes: the time left stays on the player's account.
                        m.User = null;
                        return JsonConvert.SerializeObject(new { errorCode = 0 });
                    case "weixin/openRealNameCheck.action":
                        if (q["isOpen"] == "1" || q["isOpen"] == "0") m.RealName = q["isOpen"];
                        return JsonConvert.SerializeObject(new { state = 1, isOpen = m.RealName });
                    case "weixin/pushUpdateTest.action":
                        return JsonConvert.SerializeObject(new { errorCode = 0 });
                    case "gamesprogress/list.action":
                        // A player without saves gets no data list at all.
                        saves.TryGetValue(q["openId"], out var list);
                        var data = list == null ? null : list.Select(s => new { openId = q["openId"], gameId = s.Key.ToString(), saveName = s.Value }).ToList();
                        return JsonConvert.SerializeObject(new { status = 200, msg = "ok", ok = true, data });
                    case "gamesprogress/addorupdate.action":
                        if (!saves.ContainsKey(q["openId"])) saves[q["openId"]] = new Dictionary<int, string>();
                        saves[q["openId"]][int.Parse(q["gameId"])] = q["saveName"];
                        return JsonConvert.SerializeObject(new { status = 200, msg = "ok", ok = true });
                }
                return JsonConvert.SerializeObject(new { errorCode = 404, msg = "unknown action" });
            }
        }

        string UserState(Machine m)
        {
            Account a = m.User;
            var user = a == null ? null : new { headimgurl = BaseUrl + "avatar/" + a.OpenId + ".png", nickname = a.Nickname, openid = a.OpenId, saveTime = a.Balance };
            return JsonConvert.SerializeObject(new { state = CommonModel.NormalState, saveTime = a == null ? 0 : a.Balance, user });
        }

        /// <summary>The push channel: the headers carry machine id, time, nonce and their signature.</summary>
        void OpenPush(HttpListenerContext context)
        {
            var h = context.Request.Headers;
            string machineId = h[aa.a.ov()];
            if (machineId == null || h[aa.a.oy()] != Sign(new[] { machineId, h[aa.a.ow()], h[aa.a.ox()] }))
            {
                Reply(context.Response, 403, "bad signature");
                return;
            }
            var response = context.Response;
            response.ContentType = "text/event-stream";
            response.SendChunked = true;
            response.StatusCode = 200;
            // A comment line sends the headers now: the stream is open before the first event.
            byte[] open = Encoding.UTF8.GetBytes(": open\n\n");
            response.OutputStream.Write(open, 0, open.Length);
            response.OutputStream.Flush();
            lock (gate) MachineOf(machineId).Push.Add(response);
        }

        void PushJson(string machineId, string json)
        {
            List<HttpListenerResponse> streams;
            lock (gate) streams = machines.TryGetValue(machineId, out var m) ? m.Push.ToList() : new List<HttpListenerResponse>();
            foreach (var r in streams) Write(machineId, r, json);
        }

        void SendToAll(string json)
        {
            List<string> ids;
            lock (gate) ids = machines.Keys.ToList();
            foreach (var id in ids) PushJson(id, json);
        }

        void Write(string machineId, HttpListenerResponse r, string json)
        {
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes("data: " + json + "\n\n");
                lock (r)
                {
                    r.OutputStream.Write(bytes, 0, bytes.Length);
                    r.OutputStream.Flush();
                }
            }
            catch
            {
                lock (gate) if (machines.TryGetValue(machineId, out var m)) m.Push.Remove(r);
            }
        }

        void ServeFile(HttpListenerResponse response, string path)
        {
            string file = new[] { Root, Files }.Select(folder => Path.GetFullPath(Path.Combine(folder, path)))
                .FirstOrDefault(f => (f.StartsWith(Root + Path.DirectorySeparatorChar) || f.StartsWith(Files + Path.DirectorySeparatorChar)) && File.Exists(f));
            if (file == null)
            {
                Reply(response, 404, "not found");
                return;
            }
            byte[] bytes = File.ReadAllBytes(file);
            response.StatusCode = 200;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        void WriteAvatar(string openId)
        {
            string file = Path.Combine(Root, "avatar", openId + ".png");
            if (File.Exists(file)) return;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var texture = new UnityEngine.Texture2D(8, 8);
            File.WriteAllBytes(file, UnityEngine.ImageConversion.EncodeToPNG(texture));
        }

        static void Reply(HttpListenerResponse response, int status, string body)
        {
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                response.StatusCode = status;
                response.ContentType = "application/json; charset=utf-8";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
            catch { }
        }

        Machine MachineOf(string id)
        {
            id = id ?? string.Empty;
            if (!machines.TryGetValue(id, out var m)) machines[id] = m = new Machine { Id = id };
            return m;
        }

        Account AccountOf(string openId)
        {
            if (!accounts.TryGetValue(openId, out var a)) accounts[openId] = a = new Account { OpenId = openId, Nickname = openId };
            return a;
        }

        /// <summary>As HttpRequest.GenerateSignature: the values and the key, sorted, joined, MD5 in lower-case hex.</summary>
        static string Sign(string[] values)
        {
            string[] items = values.Concat(new[] { SignKey }).ToArray();
            Array.Sort(items);
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(string.Join(string.Empty, items))).Select(b => b.ToString("x2")));
        }
    }
}
