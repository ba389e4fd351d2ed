/*
 * Drives the lobby's cloud-game features against the cloud API served inside the test process, and
 * checks them through the API's recorded requests and the model's CloudData. Each test starts the
 * runtime in the constructor and may switch cloud mode on through CloudGameModel. It then steps
 * the engine with Until until the expected state appears, and xUnit fails the test when Until
 * returns false. CloudLobby and OpenFirstCloudGame carry the longer setups: a lobby with a paid
 * player holding a token and an instance code, and the first cloud game's info panel opened.
 * Dispose runs after every test, because xUnit makes one class instance per test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using StubServer;
using UnityEngine;
using Xunit;

namespace GameCenter.Tests
{
    public class CloudTests : IDisposable
    {
        /// <summary>
        /// Tests read this server's Requests log of "METHOD path" strings and its Bound count and
        /// Favourites, and set BindRefused before enabling cloud mode.
        /// </summary>
        readonly CloudApi api;
        /// <summary>
        /// Kept so that Dispose can write its file into the same folder that this test's
        /// Runtime.Start returned.
        /// </summary>
        readonly string folder;

        /// <summary>The lobby with its cloud objects and the stand-in cloud API, before the first frame.</summary>
        public CloudTests()
        {
            folder = Runtime.Start();
            api = Host.CloudScene.Server;
        }

        public void Dispose()
        {
            // Runs once per test, so every runtime folder receives an empty "exit" file when its
            // test ends.
            File.WriteAllText(Path.Combine(folder, "exit"), "");
        }

        /// <summary>Steps the loop until the condition holds, within real seconds (replies come in real time).</summary>
        static bool Until(Func<bool> condition, float seconds = 15)
        {
            // The limit is measured in wall-clock time, not engine time, so a slow machine gets
            // fewer 0.02 s steps inside the same 15 seconds. A condition that already holds
            // returns true before any step is taken.
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds) return false;
                Engine.Step(0.02f);
                // Yields between steps so that replies arriving in real time on other threads can
                // land before the next check.
                Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>
        /// Read through the singleton on every access, so a test always sees the model's current
        /// cloudData object.
        /// </summary>
        static CloudData Data { get { return CloudGameModel.GetInstance().cloudData; } }

        static int[] CloudIds()
        {
            // Sorted ascending, so the equality checks do not depend on the catalogue's arrival
            // order.
            return CloudGameModel.GetInstance().cloudGameSettings.Select(g => g.id).OrderBy(i => i).ToArray();
        }

        static Texture2D Image(string file)
        {
            // The 2x2 size is only a starting size, because LoadImage resizes the texture to the
            // file's own dimensions. The size checks therefore see the saved image's real width
            // and height.
            var texture = new Texture2D(2, 2);
            texture.LoadImage(File.ReadAllBytes(Path.Combine(GameIconCache.GameRes, file)));
            return texture;
        }

        /// <summary>The server's cloud flag on (read at the program's start) and a player who scanned and paid.</summary>
        static UIGameCenter CloudLobby()
        {
            Host.ServerScene.Server.Cloud = CommonModel.NormalState;
            var ui = UnityEngine.Object.FindObjectOfType<UIGameCenter>();
            // The lobby has to list Web Golf and report the service as connected before the scan
            // and payment are sent.
            Assert.True(Until(() => Names(ui).Contains("Web Golf") && CommonModel.Instance.serviceConnectedState));
            Host.ServerScene.Server.ScanAndPay("oCloudPlayer", 600, "Bo");
            // The helper returns only once both the identity token and the app instance code are
            // filled in, so the callers can launch at once.
            Assert.True(Until(() => !string.IsNullOrEmpty(Data.cloudidentitytoken) && !string.IsNullOrEmpty(Data.cloudappinstancecode)));
            return ui;
        }

        static string[] Names(UIGameCenter ui)
        {
            // Passing false skips inactive items, so the names follow the list exactly as shown.
            return ui.GetComponentsInChildren<GameItem>(false).Select(i => i.TextName.text).ToArray();
        }

        /// <summary>Clicks the first cloud game's item twice: selects it, then opens its info panel.</summary>
        static void OpenFirstCloudGame(UIGameCenter ui)
        {
            // First throws when no active item is a cloud game, which fails the calling test.
            var item = ui.GetComponentsInChildren<GameItem>(false).First(i => CommonModel.Instance.IsCloudGame(i.GameSetting.id));
            Host.Scenes.Click(Host.Scenes.PathOf(item.transform));
            Host.Scenes.Click(Host.Scenes.PathOf(item.transform));
            // Gives the info panel a tenth of an engine second to open before the callers inspect
            // it.
            Engine.Run(0.1f);
        }

        [Fact]
        public void LobbyListsTheCloudGamesAndTheInfoPanelShowsProviderIconAndJoystick()
        {
            var ui = CloudLobby();
            // Seven entries appear, including the cloud games; their order is the lobby's display
            // order.
            Assert.Equal(new[] { "Racing", "Boxing", "Football", "Puzzle Tomb", "Sky Racer", "Block Quest", "Web Golf" }, Names(ui));
            OpenFirstCloudGame(ui);
            var info = ui.GameInfo.GetComponent<UIGameInfo>();
            Assert.True(ui.GameInfo.activeSelf);
            Assert.Equal(StringUtils.GetGameMovieName(), info.TextCloudGameSource.text);
            // 885 is the width of the wide icon saved for game 2001 (885x490 in the icon test), so
            // the panel shows the wide icon.
            Assert.Equal(885, info.RawimgIcon.texture.width);
            // The joystick image is downloaded, shown and saved; the next opening reads the file.
            string joystick = Path.Combine(GameIconCache.GameJoystickCacheDir, string.Format(StringUtils.GetDownloadOldImageFileNameFormat(), 2001));
            // The file name comes from a format string filled with game id 2001. The test waits
            // until the file is saved and the joystick image is visible.
            Assert.True(Until(() => File.Exists(joystick) && info.RawimgJoytick.gameObject.activeSelf));
            Assert.Equal(256, info.RawimgJoytick.texture.width);
        }

        [Fact]
        public void IconsAreSavedAtBothSizesAndTheExtractorReportsProgress()
        {
            CloudGameModel.GetInstance().SetCloudGameEnabled(true);
            // Cloud mode makes the extractor run; its final progress message must appear before
            // the icon files are read.
            Assert.True(Until(() => CloudGameModel.GetInstance().ProgressMessage == aa.a.fa()));
            var small = Image(string.Format(aa.a.dp(), 2001));
            var wide = Image(string.Format(aa.a.dz(), 2001));
            // Both files for game 2001 must exist at their own sizes: 384x218 for the small icon
            // and 885x490 for the wide one.
            Assert.Equal((384, 218), (small.width, small.height));
            Assert.Equal((885, 490), (wide.width, wide.height));
        }

        [Fact]
        public void AnExtractorThatAsksForARestartAndExitsAtOnceIsFollowed()
        {
            // Places a shell script in the working directory under the extractor's name; it prints
            // one fixed line and exits at once.
            File.WriteAllText(Path.Combine(Directory.GetCurrentDirectory(), aa.a.ep()), "#!/bin/sh\necho '" + aa.a.fb() + "'\n");
            CloudGameModel.GetInstance().SetCloudGameEnabled(true);
            // The restart looks for the extractor's copy, which this install folder lacks.
            Assert.True(Until(() => CloudGameModel.GetInstance().ProgressMessage?.StartsWith(aa.a.ff()) == true));
        }

        [Fact]
        public void DepartmentRegistersAndBindsTheDeviceThenAUserGetsItsToken()
        {
            CloudGameModel.GetInstance().SetCloudGameEnabled(true);
            // Registering the department fills in the app instance code and the department name,
            // and binding the device follows.
            Assert.True(Until(() => !string.IsNullOrEmpty(Data.cloudappinstancecode)));
            Assert.Equal(CloudApi.DepartmentTitle, Data.DepartmentName);
            Assert.True(Until(() => api.Requests.Contains("POST /api/device/bind")));
            Assert.True(Until(() => api.Bound == 1));

            // The open id given here leads to a user token and a nonzero UserId.
            CloudGameModel.GetInstance().RequestSetOpenId("open-1");
            Assert.True(Until(() => !string.IsNullOrEmpty(Data.cloudidentitytoken)));
            Assert.NotEqual(0, Data.UserId);

            // Marking game 2003 as a favourite must reach the server without the device being
            // unbound along the way.
            CloudGameApi.I.SetFavGame(2003);
            Assert.True(Until(() => api.Favourites.Contains(2003)));
            Assert.DoesNotContain("POST /api/device/unbind", api.Requests);
        }

        [Fact]
        public void LaunchWithoutATokenRefreshesThenStartsTheClientWithTheArguments()
        {
            var ui = CloudLobby();
            OpenFirstCloudGame(ui);
            // The launch writes the client's arguments to a file named after the virtual drive
            // file plus ".args".
            string args = Path.GetFullPath(CloudGameModel.GetInstance().VirtualDrvFile) + ".args";
            // Past the token request's one-second throttle, the player's token is gone.
            Engine.Run(1f);
            Data.cloudidentitytoken = null;
            // Counts the token requests made so far, so the assertion below can prove that exactly
            // one more request was sent.
            int tokens = api.Requests.Count(r => r == "POST /api/user/getUserToken");
            Input.QueueKey(KeyCode.Return);
            // With the token missing, the first Return only fetches a new token: no loading screen
            // appears and no arguments file is written.
            Assert.True(Until(() => !string.IsNullOrEmpty(Data.cloudidentitytoken)));
            Assert.Equal(tokens + 1, api.Requests.Count(r => r == "POST /api/user/getUserToken"));
            Assert.False(ui.GameLoading.activeSelf);
            Assert.False(File.Exists(args));

            // With the token present, the second Return starts the client.
            Input.QueueKey(KeyCode.Return);
            Assert.True(Until(() => File.Exists(args) && File.ReadAllText(args).Length > 0));
            // The arguments file holds one line: the game URL, the token, the instance code, a
            // time of 180 and the action "set", each as an --app-hwc_ option, ending in a newline.
            Assert.Equal("--app-hwc_url=" + CloudGameModel.GetInstance().GetCloudGameUrl(2001) + " --app-hwc_token=" + Data.cloudidentitytoken
                + " --app-hwc_id=" + Data.cloudappinstancecode + " --app-hwc_time=180 --app-hwc_action=set\n", File.ReadAllText(args));
        }

        [Fact]
        public void ACloudClientThatCannotStartLeavesTheLobbyAsItWas()
        {
            var ui = CloudLobby();
            OpenFirstCloudGame(ui);
            // Leaves the client file with only user read and write permission, so it cannot be
            // executed.
            File.SetUnixFileMode(Path.GetFullPath(CloudGameModel.GetInstance().VirtualDrvFile), UnixFileMode.UserRead | UnixFileMode.UserWrite);
            // Remembers the log's current length, so that only the lines written after this launch
            // attempt are searched.
            var before = UnityEngine.Debug.Snapshot().Length;
            Input.QueueKey(KeyCode.Return);
            Engine.Run(0.5f);
            Assert.Contains(UnityEngine.Debug.Snapshot().Skip(before), l => l.Contains("进入游戏，启动：云游戏盘符"));
            Assert.False(ui.GameLoading.activeSelf);
            // The failed launch leaves no loading screen and puts the current game id back to 0.
            Assert.Equal(0, CommonModel.CurrentGameId);
        }

        [Fact]
        public void CatalogueKeepsEnabledGamesOfTheKeptProvidersAndOffTakesThemOut()
        {
            CloudGameModel.GetInstance().SetCloudGameEnabled(true);
            Assert.True(Until(() => CloudIds().Length > 0));
            // 2004 (another provider), 2005 (disabled) and 2006 (no paas data) are left out.
            Assert.Equal(new[] { 2001, 2002, 2003 }, CloudIds());
            Assert.True(CommonModel.Instance.IsCloudGame(2002));
            Assert.False(CommonModel.Instance.IsCloudGame(2004));
            CloudGameModel.GetInstance().SetCloudGameEnabled(false);
            // Switching cloud mode off empties the catalogue, and the lobby then lists four items.
            Assert.Empty(CloudIds());
            Assert.Equal(4, Names(UnityEngine.Object.FindObjectOfType<UIGameCenter>()).Length);
        }

        [Fact]
        public void ARefusedBindUnbinds()
        {
            // When the server refuses the bind, the model is expected to send an unbind request.
            api.BindRefused = true;
            CloudGameModel.GetInstance().SetCloudGameEnabled(true);
            Assert.True(Until(() => api.Requests.Contains("POST /api/device/unbind")));
        }

        [Fact]
        public void GameInfoAsksWithTheDeviceSerialAndTheGameId()
        {
            CloudGameModel.GetInstance().SetCloudGameEnabled(true);
            Assert.True(Until(() => !string.IsNullOrEmpty(Data.DepartmentId)));
            CloudGameApi.I.GetGameImage(2002);
            // The device serial is the Base64 of the department id's decimal text, and it is sent
            // in the query string together with the game id.
            string sn = CloudApi.Base64(CloudApi.DepartmentId.ToString());
            Assert.True(Until(() => api.Requests.Contains("GET /api/game/gameInfo?deviceSn=" + sn + "&gameId=2002")));
        }

        [Fact]
        public void CloudOnlyObjectsShowWhileTheCurrentGameIsACloudGame()
        {
            CloudGameModel.GetInstance().SetCloudGameEnabled(true);
            Assert.True(Until(() => CloudIds().Length > 0));
            // The in-game overlay holds the cloud-only part.
            var holder = UnityEngine.Object.FindObjectOfType<UIGameCenter>().GameHelp;
            // The first object that CloudGameOnly manages is the one whose visibility is checked.
            var part = holder.GetComponent<CloudGameOnly>().gameObjects[0];

            // The object is shown while a cloud game setting is current. Setting the plain id 1001
            // hides it again.
            CommonModel.Instance.SetGameSetting(CloudGameModel.GetInstance().cloudGameSettings[0]);
            // The holder is turned off and on again around each change, so the check is made each
            // time the holder is activated.
            holder.SetActive(true);
            Assert.True(part.activeSelf);
            holder.SetActive(false);
            CommonModel.Instance.SetGameSetting(new lo.GameSetting { id = 1001 });
            holder.SetActive(true);
            Assert.False(part.activeSelf);
        }
    }
}
