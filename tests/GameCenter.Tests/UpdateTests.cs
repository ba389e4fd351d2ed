using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using StubServer;
using UnityEngine;
using Xunit;

namespace GameCenter.Tests
{
    /// <summary>
    /// Self-update, new-game download and USB install, run from the lobby as the host builds it,
    /// against the stand-in update file host.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// Null until Start runs, which is why Dispose uses ?.
        /// </summary>
        UpdateServer server;
        /// <summary>
        /// The install folder Runtime.Start returns. Updates are copied into it.
        /// </summary>
        string folder;

        static Dictionary<string, byte[]> Files(params string[] pathAndText)
        {
            var files = new Dictionary<string, byte[]>();
            // Arguments come in path, text pairs. An odd count throws on the last i + 1, and a
            // repeated path keeps its last text.
            for (int i = 0; i < pathAndText.Length; i += 2) files[pathAndText[i]] = Encoding.UTF8.GetBytes(pathAndText[i + 1]);
            return files;
        }

        /// <summary>The lobby as the host starts it, its UpdateUrl pointing at a fresh update file host.</summary>
        void Start()
        {
            // Statics are cleared before the lobby starts, so the start's first check begins from
            // state none.
            FreshStatics();
            folder = Runtime.Start();
            var root = GameObject.Find("GameCenter");
            // Each is added only if the scene lacks it, so no second instance is created.
            if (CheckUpdate.Instance == null) Host.UpdateScene.Build(root);
            if (HttpRequest.Instance == null) root.AddComponent<HttpRequest>();
            // Served from update-site inside this run's folder, so every test starts with an empty
            // host.
            server = Host.UpdateScene.Serve(Path.Combine(folder, "update-site"));
        }

        /// <summary>The update classes' statics as a new process has them.</summary>
        static void FreshStatics()
        {
            UpdateUtil.onError = null;
            UpdateUtil.onDownloadProgress = null;
            UpdateUtil.onUnzipStateNotify = null;
            UpdateUtil.onStateChanged = null;
            // A field that is not found makes GetField return null and SetValue throw, so a
            // renamed static fails here.
            Set(typeof(UpdateUtil), "updateFlag", 0);
            Set(typeof(UpdateUtil), "state", UpdateState.none);
            NewGameUpdateUtil.showError = null;
            NewGameUpdateUtil.updateProgress = null;
            NewGameUpdateUtil.updateItemCount = null;
            NewGameUpdateUtil.updateStateChange = null;
            // The list of known games is emptied so earlier tests' games do not carry over.
            NewGameUpdateUtil.gameInfos.Clear();
            Set(typeof(NewGameUpdateUtil), "timerId", 0);
            Set(typeof(NewGameUpdateUtil), "updateState", UpdateState.none);
        }

        static void Set(Type type, string field, object value)
        {
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
        }

        /// <summary>Game time runs while the downloads and helper processes take real time.</summary>
        static bool RunUntil(Func<bool> condition, float seconds)
        {
            // Returns false if the condition is not met within the given seconds.
            return Runtime.Await(condition, seconds);
        }

        bool Requested(string part)
        {
            // Matches any recorded request line that contains the text, for example a range suffix
            // such as "bytes=1000-".
            return server.Requests.Any(r => r.Contains(part));
        }

        string Status { get { return CommonModel.Instance.gameStatusTxt; } }

        public void Dispose()
        {
            server?.Dispose();
        }

        [Fact]
        public void NewerVersionIsDownloadedUnzippedAndPutInPlace()
        {
            Start();
            server.PublishVersion("1.0.1", Files("Data/Managed/Lobby.dll", "lobby 1.0.1", "readme.txt", "read me"));
            // The lobby asks to quit once the new files are in place, so the quit request marks
            // the install as finished.
            Assert.True(RunUntil(() => Engine.QuitRequested, 120));
            Assert.Equal("lobby 1.0.1", File.ReadAllText(Path.Combine(folder, "Data", "Managed", "Lobby.dll")));
            Assert.Equal("read me", File.ReadAllText(Path.Combine(folder, "readme.txt")));
            Assert.Equal(AppLanguageDefine.g_hint_update_complete, Status);
            Assert.Equal("1.0.1", CheckUpdate.Instance.OnlineVersion);
        }

        [Fact]
        public void VersionConfigSetsHiddenGamesAndUsbDetection()
        {
            Start();
            // The same version as the running app, so only the hide list and the USB switch take
            // effect.
            server.WriteVersionConfig(new UpdateVersion { version = Application.version, hideList = new List<int> { 1002, 1004 }, enableUsbDetect = false });
            Assert.True(RunUntil(() => CheckUpdate.Instance.OnlineVersion != null, 30));
            Assert.Equal(new[] { 1002, 1004 }, PlayerRefUtils.hideGamelds());
            var grid = UnityEngine.Object.FindObjectOfType<UIGameCenter>().GetComponentsInChildren<GameItem>(false);
            // The hidden games 1002 and 1004 are left out of the grid of shipped games.
            Assert.Equal(new[] { "Racing", "Football" }, grid.Select(i => i.TextName.text));
            Assert.False(CheckUpdate.Instance.EnableUsbDetect);
            // Not newer: the file list is not asked for.
            Engine.Run(5);
            Assert.False(Requested(AppLanguageDefine.g_Ver_updatefile_list_json));
        }

        [Theory]
        [InlineData("0.9.0", null)]
        [InlineData(null, "g_tag_pattern")]
        public void VersionConfigThatFiltersThisMachineOutIsNotFollowed(string maxVersion, string excepts)
        {
            Start();
            // The upper-case tag set here must still be caught by the lower-case excepts entry.
            CommonModel.Instance.GameVerShowStr = "G_TAG_PATTERN";
            server.PublishVersion("1.0.1", Files("readme.txt", "read me"));
            // Either a maxVersion of 0.9.0, which is below this version, or an excepts pattern
            // matching this machine's tag. Both keep the update from being followed.
            server.WriteVersionConfig(new UpdateVersion { version = "1.0.1", maxVersion = maxVersion, excepts = excepts });
            Assert.True(RunUntil(() => CheckUpdate.Instance.OnlineVersion != null, 30));
            // 20 seconds more: the file list is never asked for and nothing is copied.
            Engine.Run(20);
            Assert.False(Requested(AppLanguageDefine.g_Ver_updatefile_list_json));
            Assert.False(File.Exists(Path.Combine(folder, "readme.txt")));
        }

        [Fact]
        public void ForcedUpdateInstallsWhereTheHeartbeatCheckOnlyReportsTheSize()
        {
            Start();
            server.PublishVersion("1.0.1", Files("readme.txt", "read me"));
            server.WriteVersionConfig(new UpdateVersion { version = "1.0.1", force = true });
            // The serial heartbeat's check (mode 0) learns the version and size, downloads nothing,
            // even where an earlier download left its folder.
            Directory.CreateDirectory(Path.Combine(folder, "Documents", Application.productName + "_debug", "1.0.1"));
            // Both are checked before game time reaches the start's check, however long the host takes.
            var beforeStartCheck = Time.unscaledTime + 2.5f;
            CheckUpdate.Instance.CheckVersion(true);
            // Waits up to 10 real seconds, with game time held below the start's check.
            Assert.True(Runtime.Await(() => CheckUpdate.Instance.CurrentUpdateSize > 0, 10, beforeStartCheck));
            Assert.Equal("1.0.1", CheckUpdate.Instance.OnlineVersion);
            // The version folder must not be requested within one more real second. Only the size
            // was needed.
            Assert.False(Runtime.Await(() => Requested(AppLanguageDefine.g_Ver1_22_08_29), 1, beforeStartCheck));
            // The start's check at 3 s is forced by the server and installs it.
            Assert.True(RunUntil(() => Engine.QuitRequested, 120));
            Assert.Equal("read me", File.ReadAllText(Path.Combine(folder, "readme.txt")));
        }

        [Fact]
        public void ResumedDownloadAsksOnlyForTheRest()
        {
            Start();
            var content = new byte[200000];
            // Seeded random bytes barely compress, so the served zip is well over 1000 bytes long.
            new System.Random(7).NextBytes(content);
            server.PublishVersion("1.0.1", new Dictionary<string, byte[]> { ["readme.txt"] = content });
            // A download the last run left half done.
            var served = File.ReadAllBytes(Path.Combine(server.VersionFolder, AppLanguageDefine.g_Ver1_22_08_29, "readme.txt.zip"));
            // The partial file goes in the download folder for 1.0.1, under
            // Documents/<product>_debug.
            var partial = Path.Combine(folder, "Documents", Application.productName + "_debug", "1.0.1", "readme.txt.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(partial));
            // Only the first 1000 bytes are left behind.
            File.WriteAllBytes(partial, served.Take(1000).ToArray());

            Assert.True(RunUntil(() => Engine.QuitRequested, 120));
            // The resumed request asks only from byte 1000 on.
            Assert.True(Requested("readme.txt.zip bytes=1000-"));
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(folder, "readme.txt")));
        }

        [Fact]
        public void DownloadsThatFinishTogetherAreAllTakenInOneTick()
        {
            Start();
            var states = new List<UpdateState>();
            int notified = 0;
            UpdateUtil.onStateChanged += s => states.Add(s);
            UpdateUtil.onDownloadProgress += (p, bytes) => notified++;
            // Slows every reply, so all three downloads are open at once.
            server.ResponseDelay = 300;
            server.PublishVersion("1.0.1", Files("a.txt", "a", "b.txt", "b", "c.txt", "c"));
            // Wait until all three zips have been requested.
            Assert.True(RunUntil(() => server.Requests.Count(r => r.Contains(".txt.zip")) == 3, 30));
            // All three finish while the loop waits; the next tick sees them all done and unzips.
            Thread.Sleep(1500);
            var before = notified;
            // Within one second of game time, a progress notification reports the finished
            // downloads, and the unzip state follows.
            Assert.True(Engine.RunUntil(() => notified > before, 1));
            Assert.Contains(UpdateState.unzip, states);
            Assert.True(RunUntil(() => Engine.QuitRequested, 120));
        }

        [Fact]
        public void EmptyFilesGiveAProgressOfOneNotNaN()
        {
            Start();
            var progress = new List<float>();
            UpdateUtil.onDownloadProgress += (p, bytes) => progress.Add(p);
            // An empty, unzipped file means zero bytes in total.
            server.PublishVersion("1.0.1", Files("empty.txt", ""), zip: false);
            Assert.True(RunUntil(() => Engine.QuitRequested, 120));
            Assert.True(File.Exists(Path.Combine(folder, "empty.txt")));
            // Exactly one progress report, equal to 1, and not the 0/0 that an empty total would
            // give.
            Assert.Equal(new[] { 1f }, progress);
        }

        [Fact]
        public void MissingUpdaterHelperShowsTheErrorAndKeepsTheLobbyRunning()
        {
            Start();
            File.Delete(Path.Combine(folder, aa.a.om()));
            server.PublishVersion("1.0.1", Files("readme.txt", "read me"));
            Assert.True(RunUntil(() => Status == NetInfo.HelperName + " 没找到", 120));
            // Two more seconds: the lobby keeps running and nothing is copied.
            Engine.Run(2);
            Assert.False(Engine.QuitRequested);
            Assert.False(File.Exists(Path.Combine(folder, "readme.txt")));
        }

        [Fact]
        public void AFailedCopyShowsTheErrorAndKeepsTheLobbyRunning()
        {
            Start();
            // A file stands where the update puts a folder.
            File.WriteAllText(Path.Combine(folder, "sub"), "");
            server.PublishVersion("1.0.1", Files("sub/readme.txt", "read me"));
            // The error status names the blocked path.
            Assert.True(RunUntil(() => Status?.Contains(Path.Combine(folder, "sub")) == true, 120));
            Engine.Run(2);
            Assert.False(Engine.QuitRequested);
        }

        [Fact]
        public void NewGameOfferedByDataJsonIsDownloaded()
        {
            Start();
            server.PublishGame(1005, Files(aa.a.tu(), "app data", aa.a.bgt() + "/game.zip", "game"));
            var cache = Path.Combine(folder, aa.a.bgq(), "1005");
            // Both the game archive and the app data file must land in the cache folder for game
            // 1005.
            Assert.True(RunUntil(() => File.Exists(Path.Combine(cache, aa.a.bgt(), "game.zip")) && File.Exists(Path.Combine(cache, aa.a.tu())), 60));
            Assert.Equal("app data", File.ReadAllText(Path.Combine(cache, aa.a.tu())));
            // The new game becomes the last selected game.
            Assert.Equal(1005, PlayerRefUtils.LastSelectGameId);
        }

        [Fact]
        public void DataJsonWithAWrongHashIsRefused()
        {
            Start();
            server.PublishGame(1005, Files(aa.a.tu(), "app data"));
            var index = Path.Combine(server.Folder, UpdateServer.GameResource, "data.json");
            var json = JObject.Parse(File.ReadAllText(index));
            // A different 32-hex-digit hash, so the downloaded index does not match it.
            json["hash"] = "0123456789abcdef0123456789abcdef";
            File.WriteAllText(index, json.ToString());
            Assert.True(RunUntil(() => Requested("data.json"), 30));
            Engine.Run(20);
            // After the index is refused, the file list is never fetched and no update is marked
            // as running.
            Assert.False(Requested("file.json"));
            Assert.False(NewGameUpdateUtil.isUpdate);
        }

        [Fact]
        public void UsbDriveWithTheMarkerCopiesItsFilesAndRestarts()
        {
            Start();
            // A unique folder name, so parallel runs do not share a mount point.
            var drive = Path.Combine(Path.GetTempPath(), "gamecenter-usb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(drive);
            if (!Mount(drive))
                return; // this machine lets no test mount a drive (see README)
            try
            {
                var mediaFolder = Directory.CreateDirectory(Path.Combine(drive, aa.a.ts(), aa.a.tt())).FullName;
                File.WriteAllText(Path.Combine(mediaFolder, "1001.jpg"), "cover");
                File.WriteAllText(Path.Combine(drive, aa.a.ur()), "");
                Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<UsbUpdateGame>()?.IsLazyStartTesting != false, 40));
                File.Delete(Path.Combine(drive, aa.a.ur())); // other lobbies on this machine see the drive too
                Assert.True(RunUntil(() => Engine.QuitRequested, 60));
                Assert.Equal("cover", File.ReadAllText(Path.Combine(folder, aa.a.jx(), "1001.jpg")));
            }
            finally
            {
                // Unmounted and deleted even when an assertion fails.
                Run("umount", drive);
                Directory.Delete(drive, true);
            }
        }

        static bool Mount(string dir)
        {
            // Succeeds only when mount exits with 0.
            return Run("mount", "-t tmpfs gamecenter-usb " + dir) == 0;
        }

        static int Run(string program, string args)
        {
            try
            {
                // Standard error is redirected, so mount failures stay out of the test output.
                using (var p = Process.Start(new ProcessStartInfo(program, args) { RedirectStandardError = true, UseShellExecute = false }))
                {
                    p.WaitForExit(10000);
                    // If the process has not exited after 10 seconds, ExitCode throws. The catch
                    // then turns that into −1, as it does for a process that cannot start.
                    return p.ExitCode;
                }
            }
            catch
            {
                return -1;
            }
        }

        [Fact]
        public void EscapeTwiceQuitsTheLobby()
        {
            Start();
            // One step first, so the lobby is running before any key.
            Engine.Step(0.02f);
            Input.QueueKey(KeyCode.Escape);
            Engine.Run(1);
            // A single Escape, followed by a second of game time, does not quit.
            Assert.False(Engine.QuitRequested);
            Input.QueueKey(KeyCode.Escape);
            Engine.Step(0.02f);
            Input.QueueKey(KeyCode.Escape);
            Engine.Run(0.1f);
            // Two Escapes one 0.02 s frame apart quit the lobby.
            Assert.True(Engine.QuitRequested);
        }
    }
}
