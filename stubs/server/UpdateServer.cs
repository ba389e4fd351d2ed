// Stand-in for the update file host (the HTTP server the lobby's self-update and new-game download
// read from); not the real thing. It serves the files of one folder at the paths the program
// requests, with byte ranges ("Range: bytes=N-") for resumed downloads, and lays that folder out as
// the publishing side does: the version config, the version's file list and (zipped) files, and the
// new-game index data.json (with the hashes the program checks) with each game's file.json and files.
// Path parts the program builds from hidden strings are built here from the same calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;

namespace StubServer
{
    public class UpdateServer : IDisposable
    {
        public const string GameResource = "lorlebex-game-resource";

        readonly HttpListener listener = new HttpListener();
        readonly List<string> requests = new List<string>();
        readonly List<GameEntry> games = new List<GameEntry>();
        readonly List<int> deletes = new List<int>();

        /// <summary>The folder served at the root of Url.</summary>
        public string Folder { get; private set; }
        public int Port { get; private set; }
        /// <summary>The base address the program's UpdateUrl setting takes ("http://127.0.0.1:port/").</summary>
        public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

        /// <summary>Milliseconds each answer waits before it is sent, as a slow server would.</summary>
        public int ResponseDelay { get; set; }

        /// <summary>Every request served so far: "GET /path" plus " bytes=N-" when a range was asked.</summary>
        public string[] Requests { get { lock (requests) return requests.ToArray(); } }

        public UpdateServer(string folder)
        {
            Folder = Directory.CreateDirectory(folder).FullName;
        }

        public UpdateServer Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            return this;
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
            var response = context.Response;
            try
            {
                var path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
                var range = context.Request.Headers["Range"];
                lock (requests) requests.Add(context.Request.HttpMethod + " /" + path + (range == null ? "" : " " + range));
                var file = Path.GetFullPath(Path.Combine(Folder, path));
                if (context.Request.HttpMethod != "GET" || !file.StartsWith(Folder + Path.DirectorySeparatorChar) || !File.Exists(file))
                {
                    response.StatusCode = 404;
                    return;
                }
                if (ResponseDelay > 0) Thread.Sleep(ResponseDelay);
                var bytes = File.ReadAllBytes(file);
                long from = 0;
                if (range != null && range.StartsWith("bytes=") && range.EndsWith("-") && long.TryParse(range.Substring(6, range.Length - 7), out from))
                {
                    if (from >= bytes.Length)
                    {
                        response.StatusCode = 416;
                        response.AddHeader("Content-Range", "bytes */" + bytes.Length);
                        return;
                    }
                    response.StatusCode = 206;
                    response.AddHeader("Content-Range", "bytes " + from + "-" + (bytes.Length - 1) + "/" + bytes.Length);
                }
                response.ContentLength64 = bytes.Length - from;
                response.OutputStream.Write(bytes, (int)from, (int)(bytes.Length - from));
            }
            catch
            {
                try { response.StatusCode = 500; } catch { }
            }
            finally
            {
                try { response.Close(); } catch { }
            }
        }

        // ---- the publishing side ----

        /// <summary>The folder (under Folder) that the program's VersionConfigUrl names.</summary>
        public string VersionFolder { get { return Path.Combine(Folder, AppLanguageDefine.g_version_config_dir); } }

        /// <summary>
        /// Publishes a client version: its files (each zipped alone, served as relativePath + ".zip",
        /// when zip), the file list (relativePath, hash, size of the served object, zip) and the version
        /// config naming it. Answers the file list, which is also what a client of that version ships.
        /// </summary>
        public string PublishVersion(string version, IDictionary<string, byte[]> files, bool zip = true)
        {
            var list = new List<UpdateFileConfig>();
            var dir = Path.Combine(VersionFolder, string.Format(AppLanguageDefine.g_Ver1_22_08_29, version));
            foreach (var f in files)
            {
                var served = zip ? Zip(Path.GetFileName(f.Key), f.Value) : f.Value;
                var target = Path.Combine(dir, f.Key + (zip ? ".zip" : ""));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.WriteAllBytes(target, served);
                list.Add(new UpdateFileConfig { relativePath = f.Key, hash = Md5(f.Value), size = served.Length, zip = zip });
            }
            var json = JsonConvert.SerializeObject(list);
            File.WriteAllText(Path.Combine(VersionFolder, string.Format(AppLanguageDefine.g_Ver_updatefile_list_json, version)), json);
            WriteVersionConfig(new UpdateVersion { version = version });
            return json;
        }

        /// <summary>Writes the version config as given (fields of UpdateVersion).</summary>
        public void WriteVersionConfig(UpdateVersion config)
        {
            Directory.CreateDirectory(VersionFolder);
            File.WriteAllText(Path.Combine(VersionFolder, AppLanguageDefine.g_VersionConfig_json), JsonConvert.SerializeObject(config));
        }

        /// <summary>
        /// Offers a new game: its files under the game's download folder, its file.json, and the
        /// index data.json listing every game offered so far with the hash the program checks.
        /// </summary>
        public void PublishGame(int id, IDictionary<string, byte[]> files, bool enable = true)
        {
            var dir = Path.Combine(Folder, aa.a.jc(), id.ToString());
            var items = new List<object>();
            long total = 0;
            foreach (var f in files)
            {
                var target = Path.Combine(dir, f.Key);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.WriteAllBytes(target, f.Value);
                items.Add(new { relativePath = f.Key, size = (long)f.Value.Length });
                total += f.Value.Length;
            }
            var manifest = Path.Combine(Folder, GameResource, id.ToString(), "file.json");
            Directory.CreateDirectory(Path.GetDirectoryName(manifest));
            File.WriteAllText(manifest, JsonConvert.SerializeObject(new { totalSize = total, id, files = items }));
            games.Add(new GameEntry { id = id, index = games.Count, enable = enable, size = total });
            WriteGameIndex();
        }

        void WriteGameIndex()
        {
            var sb = new StringBuilder();
            foreach (var g in games) sb.Append(g.id * 99).Append(g.size * 9).Append(g.enable ? "True" : "False");
            var del = new StringBuilder();
            foreach (var id in deletes) del.Append("{").Append(id * 999).Append("}");
            del.Append(deletes.Count);
            var index = new
            {
                enable = true,
                games,
                hash = games.Count == 0 ? "" : Md5(Encoding.UTF8.GetBytes(sb.ToString())),
                deletes,
                hashDelete = deletes.Count == 0 ? "" : Md5(Encoding.UTF8.GetBytes(del.ToString())),
            };
            var path = Path.Combine(Folder, GameResource, "data.json");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(index));
        }

        class GameEntry
        {
            public int id;
            public int index;
            public bool enable;
            public long size;
        }

        static byte[] Zip(string entryName, byte[] content)
        {
            var ms = new MemoryStream();
            using (var zip = new ZipOutputStream(ms))
            {
                zip.PutNextEntry(new ZipEntry(entryName));
                zip.Write(content, 0, content.Length);
                zip.CloseEntry();
            }
            return ms.ToArray();
        }

        static string Md5(byte[] data)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch { }
        }
    }
}
