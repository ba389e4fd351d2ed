// Stand-in for the hit-test camera service that the program's TcpHitTestConnection talks to; not
// the real service, and there is no camera. It listens on 127.0.0.1, port 6666 where the program
// connects; frames are a big-endian u16 payload length, a protocol byte and UTF-8 JSON. It checks
// the login (the lowercase MD5 of "user@password" of the account it is given) and hands out a
// session, takes the screen size, counts the heartbeat replies, and sends the heartbeats and hit
// points that a test or the host gives it, in the camera's pixels (origin top-left), to the clients
// that have logged in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public class CameraService : LoopbackPeer
    {
        public const int DefaultPort = 6666;
        public const int Login = 1, Heartbeat = 2, HitPoints = 3, ScreenSize = 4;
        // the result codes the program's ErrorCodeType names
        public const int Ok = 0, InvalidSession = 5, UnavailableResolution = 7;

        private readonly string loginName;
        private readonly Dictionary<TcpClient, string> sessions = new Dictionary<TcpClient, string>();
        private readonly List<string> issued = new List<string>();
        private readonly List<(int width, int height)> screenSizes = new List<(int, int)>();
        private int heartbeatReplies;

        public CameraService(string user = "mivonex", string password = "mivonex", int port = DefaultPort) : base(port)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(user + "@" + password));
                loginName = string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        public CameraService Start()
        {
            Listen();
            return this;
        }

        /// <summary>Sessions handed out, one per accepted login.</summary>
        public string[] Sessions { get { lock (issued) return issued.ToArray(); } }

        /// <summary>Screen sizes the clients sent with a valid session.</summary>
        public (int width, int height)[] ScreenSizes { get { lock (issued) return screenSizes.ToArray(); } }

        /// <summary>Heartbeat replies that carried the client's session.</summary>
        public int HeartbeatReplies { get { lock (issued) return heartbeatReplies; } }

        /// <summary>Sends a heartbeat to every client that has logged in.</summary>
        public void SendHeartbeat()
        {
            foreach (var (client, session) in LoggedIn())
                Write(client, Frame(Heartbeat, JsonConvert.SerializeObject(new { session })));
        }

        /// <summary>Reports points the camera saw as hits, in its pixels with the origin top-left.</summary>
        public void SendHit(int camera, params (float x, float y)[] points)
        {
            var json = JsonConvert.SerializeObject(new { camera, points = points.Select(p => new { p.x, p.y }) });
            foreach (var (client, _) in LoggedIn()) Write(client, Frame(HitPoints, json));
        }

        /// <summary>Sends one frame as given to every client (a payload the program may not parse).</summary>
        public void SendRaw(int protocol, string payload)
        {
            foreach (var client in Clients()) Write(client, Frame(protocol, payload));
        }

        protected override void Serve(TcpClient client, Stream stream)
        {
            var header = new byte[3];
            while (ReadExactly(stream, header, 3))
            {
                var payload = new byte[(header[0] << 8) | header[1]];
                if (!ReadExactly(stream, payload, payload.Length)) return;
                JObject body;
                try
                {
                    body = payload.Length == 0 ? new JObject() : JObject.Parse(Encoding.UTF8.GetString(payload));
                }
                catch (JsonException)
                {
                    continue; // not JSON: nothing to answer
                }
                switch (header[2])
                {
                    case Login:
                        if ((string)body["name"] != loginName)
                            return; // a wrong account is not served
                        var session = Guid.NewGuid().ToString("N");
                        lock (issued) { sessions[client] = session; issued.Add(session); }
                        Write(client, Frame(Login, JsonConvert.SerializeObject(new { session })));
                        break;
                    case Heartbeat:
                        lock (issued) if (HasSession(client, body)) heartbeatReplies++;
                        break;
                    case ScreenSize:
                        int result;
                        lock (issued)
                        {
                            int width = (int?)body["screenSize"]?["width"] ?? 0, height = (int?)body["screenSize"]?["height"] ?? 0;
                            if (!HasSession(client, body)) result = InvalidSession;
                            else if (width <= 0 || height <= 0) result = UnavailableResolution;
                            else { screenSizes.Add((width, height)); result = Ok; }
                        }
                        Write(client, Frame(ScreenSize, JsonConvert.SerializeObject(new { result })));
                        break;
                }
            }
        }

        private bool HasSession(TcpClient client, JObject body)
        {
            return sessions.TryGetValue(client, out var session) && (string)body["session"] == session;
        }

        private (TcpClient, string)[] LoggedIn()
        {
            var live = Clients();
            lock (issued) return sessions.Where(s => live.Contains(s.Key)).Select(s => (s.Key, s.Value)).ToArray();
        }

        private static byte[] Frame(int protocol, string json)
        {
            var payload = Encoding.UTF8.GetBytes(json);
            var frame = new byte[payload.Length + 3];
            frame[0] = (byte)(payload.Length >> 8);
            frame[1] = (byte)payload.Length;
            frame[2] = (byte)protocol;
            payload.CopyTo(frame, 3);
            return frame;
        }
    }
}
