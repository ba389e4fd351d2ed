using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using StubServer;
using UnityEngine;
using Xunit;

namespace GameCenter.Tests
{
    public class ServerTests
    {
        /// <summary>
        /// The player id that ScanAndPay pays for. Balances, saves and GameModel.roomCode are all
        /// compared against it.
        /// </summary>
        const string Player = "oPlayer1";

        /// <summary>
        /// Read live from the singleton, so it gives the current run's machine id. Push counts,
        /// UserOn, GameOn, GameIdsOf and RealNameOf on the server are keyed by it.
        /// </summary>
        static string Machine { get { return CommonModel.Instance.MachineID; } }
        /// <summary>
        /// Log length at the latest Start. UserReplies and the update-check counter skip that many
        /// lines, so lines logged before this run are not counted.
        /// </summary>
        static int logStart;

        /// <summary>The lobby as the host builds it, with its stand-in server; before runs ahead of the first frame.</summary>
        static GameServer Start(Action<GameServer> before = null)
        {
            // Taken before Runtime.Start, so the start's own log lines fall inside the counted
            // range.
            logStart = Debug.Snapshot().Length;
            Runtime.Start();
            // The callback gets the server before the lobby's first frame. A failure set up here,
            // such as the unparseable QR reply, therefore meets the very first request.
            before?.Invoke(Host.ServerScene.Server);
            return Host.ServerScene.Server;
        }

        /// <summary>
        /// Game time runs ahead of real time; the wait allows as many real seconds for the loopback
        /// replies, and game time stops at gameLimit.
        /// </summary>
        static void Until(Func<bool> condition, float seconds = 60, float gameLimit = float.MaxValue)
        {
            // On timeout the message carries the last 30 log lines in their logged order: the log
            // is reversed, 30 are taken, and they are reversed back.
            Assert.True(Runtime.Await(condition, seconds, gameLimit),
                "timed out:\n" + string.Join("\n", Debug.Snapshot().Reverse().Take(30).Reverse()));
        }

        static int UserReplies()
        {
            // Counts log lines since Start that carry the user-info reply marker. LoggedIn
            // compares this with the server's getCacheUser.action calls, so that every request
            // sent has been answered.
            return Debug.Snapshot().Skip(logStart).Count(l => l.Contains("收到获取用户信息返回"));
        }

        static string Shown(string path)
        {
            // Gives the whole shown line "Canvas/GameCenter/<path>: <text>", or null when nothing
            // at that path is shown. Callers either match its end or test it against null.
            return Host.Scenes.Show().FirstOrDefault(l => l.StartsWith("Canvas/GameCenter/" + path + ": "));
        }

        /// <summary>Shown QR code and open push channel, then a scan that pays.</summary>
        static GameServer LoggedIn(int seconds)
        {
            var server = Start();
            // The user asked for after the QR code and when the push channel opened is answered (none) before the scan.
            Until(() => CommonModel.Instance.serviceConnectedState && UserReplies() >= 2 && UserReplies() == server.Calls("weixin/getCacheUser.action"));
            // The second argument is the paid time in seconds, and "Alice" is the name the lobby
            // later shows.
            server.ScanAndPay(Player, seconds, "Alice");
            // A non-null NewUserInfo marks the login as applied on the lobby side.
            Until(() => CommonModel.Instance.NewUserInfo != null);
            return server;
        }

        [Fact]
        public void StartFetchesTheQrCodeAndOpensThePushChannel()
        {
            var server = Start();
            Until(() => !string.IsNullOrEmpty(CommonModel.Instance.ScanQRcodeUrl) && CommonModel.Instance.serviceConnectedState);
            Assert.StartsWith(server.BaseUrl, CommonModel.Instance.ScanQRcodeUrl);
            Assert.Equal(server.Phone, CommonModel.Instance.Phone);
            // Exactly one push connection is counted for this machine after start-up.
            Assert.Equal(1, server.PushCount(Machine));
            // No scan, no user and no time.
            Assert.Null(CommonModel.Instance.NewUserInfo);
            Assert.Equal(0, CommonModel.Instance._saveRemainingTime);
        }

        [Fact]
        public void LobbyShowsTheCodeThenThePaidPlayerWhoseTimeRunsDownWithTheServerUntilLogout()
        {
            // Only 60 seconds are paid, so the time runs out inside the test's game-time budget.
            var server = LoggedIn(60);
            // The connected state does not redraw the code itself.
            CommonModel.Instance.UpdateServerPayTypeNotify();
            Assert.Contains(Host.ServerScene.QrCodes(), l => l.EndsWith("[QR] " + CommonModel.Instance.ScanQRcodeUrl));
            var ui = UnityEngine.Object.FindObjectOfType<UIGameCenter>();
            Until(() => ui.GoPlayerInfo.activeSelf);
            Assert.EndsWith("Alice", Shown("TextPlayerName"));
            // A few seconds may already have passed since the payment, so 1:00 and 0:50 to 0:59
            // are all accepted.
            Assert.Matches("时长 0:0(1:00|0:5[0-9])$", Shown("TextRemainsTime"));
            // A game runs; at diffSaveInSeconds the used time goes to the server, whose remaining time the lobby keeps.
            Input.QueueKey(KeyCode.Return);
            Engine.Run(0.1f);
            Input.QueueKey(KeyCode.Return);
            Engine.Run(30, 0.25f);
            // About 30 of the 60 seconds are used by now, so the display may read anywhere from
            // 0:00:20 to 0:00:39.
            Assert.Matches("时长 0:00:[23][0-9]$", Shown("TextRemainsTime"));
            Engine.Run(20, 0.25f);
            // 20 more seconds bring the total to about 50. The wait then runs until the server's
            // balance and the lobby's saved time both reach zero.
            Until(() => server.Balance(Player) == 0 && CommonModel.Instance.NewUserInfo.saveTime == 0);
            // Time used up: the game closes and the logout countdown runs out.
            Until(() => Shown("TextLogoutCountdown") != null);
            // 170 s of game time in 0.5 s steps lets the logout countdown run out.
            Engine.Run(170, 0.5f);
            Until(() => CommonModel.Instance.NewUserInfo == null);
            // After logout the server has no user recorded on this machine.
            Assert.Null(server.UserOn(Machine));
            Until(() => !ui.GoPlayerInfo.activeSelf && ui.GoLoginTip.activeSelf);
        }

        [Fact]
        public void AvatarIsFetchedOnceAndAPlayerWithoutSavesGetsAnEmptyList()
        {
            LoggedIn(600);
            var user = CommonModel.Instance.NewUserInfo;
            // The lobby fetches the avatar on login; the same url is not fetched again.
            Until(() => CommonModel.Instance.avatarTexture != null);
            // The url is already loaded, so asking for it again returns false and starts no new
            // fetch.
            Assert.False(HttpRequest.Instance.LoadPlayerAvatar(user.headimgurl));
            // The player's saves are asked for; a player without saves gets no list and none is kept.
            Until(() => GameModel.Instance.roomCode == Player);
            // roomCode equal to Player shows that the save query has been answered. Nothing is
            // added to the list.
            Assert.Empty(GameModel.Instance._gameSaveNames);
        }

        [Fact]
        public void SpentBoughtAndSavedTimeAgreesWithTheServersBooks()
        {
            var server = LoggedIn(600);
            // Reports 60 seconds played on game 1001. Both sides must then hold 600 − 60 = 540.
            HttpRequest.Instance.CostTime(1001, 60);
            Until(() => server.Balance(Player) == 540 && CommonModel.Instance.NewUserInfo.saveTime == 540);
            // The cost report also records which game this machine is running.
            Assert.Equal(1001, server.GameOn(Machine));
            // Buying 120 seconds brings both sides to 540 + 120 = 660.
            HttpRequest.Instance.BuyGameTime(120);
            Until(() => CommonModel.Instance.NewUserInfo.saveTime == 660);
            Assert.Equal(660, server.Balance(Player));
            // A failed save of the order is sent again, once at a time, until the server has it.
            server.Fail("weixin/saveTime.action");
            HttpRequest.Instance.OrderCanceled();
            HttpRequest.Instance.OrderCanceled();
            Until(() => CommonModel.Instance.NewUserInfo == null);
            // Two calls in all: the failed one and one resend. The second OrderCanceled adds no
            // third call while a send is pending.
            Assert.Equal(2, server.Calls("weixin/saveTime.action"));
            Assert.Null(server.UserOn(Machine));
            // Cancelling the order logs the player out without touching the balance, which stays
            // at 660.
            Assert.Equal(660, server.Balance(Player));
        }

        [Fact]
        public void ServerErrorOnACostReportKeepsTheTime()
        {
            var server = LoggedIn(600);
            server.Fail("weixin/costTime.action");
            HttpRequest.Instance.CostTime(1001, 60);
            // The report is sent twice: once failed and once booked. The 60 seconds are taken only
            // once, giving 540, not 480.
            Until(() => server.Calls("weixin/costTime.action") == 2 && CommonModel.Instance.NewUserInfo.saveTime == 540);
            Assert.Equal(540, server.Balance(Player));
        }

        [Fact]
        public void LoadingReportsThePlayedGame()
        {
            var server = LoggedIn(600);
            HttpRequest.Instance.SendPlayGameIdRequest(1002);
            // Within the lobby's first second of the player's time, however long the server takes.
            Until(() => server.GameOn(Machine) == 1002, 60, Time.unscaledTime + 0.5f);
            // Reporting the game costs no time, so both the server and the lobby still hold 600.
            Assert.Equal(600, server.Balance(Player));
            Assert.Equal(600, CommonModel.Instance._saveRemainingTime);
        }

        [Fact]
        public void NoUserNoTime()
        {
            var server = Start();
            Until(() => CommonModel.Instance.serviceConnectedState);
            // Neither call has a logged-in user behind it.
            HttpRequest.Instance.BuyGameTime(120);
            HttpRequest.Instance.GetUserInfo();
            // Waits for the buy request and for a second user fetch beyond the one made at start.
            // One more second then lets their replies be applied.
            Until(() => server.Calls("weixin/buyGame.action") == 1 && server.Calls("weixin/getCacheUser.action") >= 2);
            Engine.Run(1);
            Assert.Null(CommonModel.Instance.NewUserInfo);
            // A buy with no user books nothing on the server.
            Assert.Equal(0, server.Balance(Player));
        }

        [Fact]
        public void UnparseableQrReplyIsRetried()
        {
            // An HTTP 200 reply whose HTML body cannot be read as the expected answer.
            var server = Start(s => s.Fail("weixin/getQRcode.action", 200, "<html>busy</html>"));
            Until(() => !string.IsNullOrEmpty(CommonModel.Instance.ScanQRcodeUrl));
            // Two requests: the unreadable one and one retry that succeeds.
            Assert.Equal(2, server.Calls("weixin/getQRcode.action"));
        }

        [Fact]
        public void DroppedPushChannelReconnectsAndCarriesPushes()
        {
            var server = LoggedIn(600);
            server.DropPush();
            // Waits first for the lobby to notice the drop. The next wait could otherwise be met
            // by the old connection.
            Until(() => !CommonModel.Instance.serviceConnectedState);
            Until(() => CommonModel.Instance.serviceConnectedState && server.PushCount(Machine) == 1);
            // The cancel push travels over the reconnected channel and logs the player out.
            server.Push(Machine, CommonModel.PushCancelOrder);
            Until(() => CommonModel.Instance.NewUserInfo == null);
            Assert.Null(server.UserOn(Machine));
        }

        [Fact]
        public void IdleCancelOrderPushReachesTheServer()
        {
            var server = Start();
            Until(() => CommonModel.Instance.serviceConnectedState);
            // Even with no user logged in, the idle cancel push leads to one saveTime call.
            server.Push(Machine, CommonModel.PushCancelOrderIfIdle);
            Until(() => server.Calls("weixin/saveTime.action") == 1);
        }

        [Fact]
        public void UpdatePushChecksForAnUpdate()
        {
            var server = Start();
            // Counts log lines since Start that name the version config file, one per update
            // check.
            Func<int> checks = () => Debug.Snapshot().Skip(logStart).Count(l => l.Contains(AppLanguageDefine.g_call_version_config_json__));
            // After the start's own check the next comes in 10 minutes or more.
            Until(() => CommonModel.Instance.serviceConnectedState && checks() == 1);
            // One more second settles the start's check before the baseline is taken.
            Engine.Run(1);
            int before = checks();
            server.Push(Machine, CommonModel.OrderPushForceCheckUpdate);
            // A rise in the count shows the push triggered a check well before the 10-minute
            // interval.
            Until(() => checks() > before);
        }

        [Fact]
        public void RealNameSwitchFollowsTheServer()
        {
            var server = Start();
            Until(() => CommonModel.Instance.serviceConnectedState);
            HttpRequest.Instance.UseridVerify(AdultVerifyType.Y);
            // The lobby's switch follows the server's reply, and the server records "1" for this
            // machine.
            Until(() => CommonModel.Instance.customAdultVerify == AdultVerifyType.Y);
            Assert.Equal("1", server.RealNameOf(Machine));
            HttpRequest.Instance.UseridVerify(AdultVerifyType.N);
            Until(() => CommonModel.Instance.customAdultVerify == AdultVerifyType.N);
        }

        [Fact]
        public void StartSendsTheGameIdListOnce()
        {
            // The lobby reads the table in its Awake, before the start sends the list.
            var server = Start(s => LocalDataUtil.Awake());
            // The wait needs both the server to hold the list and the lobby to have cleared its
            // need-to-send flag.
            Until(() => server.GameIdsOf(Machine) != null && !PlayerRefUtils.NeedSendGameIdList);
            // The list is the table's game ids in table order, joined by commas with no spaces.
            Assert.Equal(string.Join(",", LocalDataUtil.GetGameSettings().Select(g => g.id)), server.GameIdsOf(Machine));
            // With the flag cleared, asking again sends nothing: add.action stays at one call.
            HttpRequest.Instance.SendGameIdList();
            Engine.Run(1);
            Assert.Equal(1, server.Calls("gameidlist/add.action"));
        }

        [Fact]
        public void RegisteredSaveIsListedAndDownloaded()
        {
            var server = LoggedIn(600);
            Until(() => GameModel.Instance.roomCode == Player);
            // The save as an earlier upload left it on the file host, which serves the HTTP side too.
            var config = CommonModel.Instance.ReadPortConfig();
            config.UpdateUrl = server.BaseUrl;
            CommonModel.Instance.WritePortConfig(config);
            // Remote layout: 游戏存档/<matchcode(Player)>/<Player>/<save name>.
            string folder = Directory.CreateDirectory(Path.Combine(server.Files, "游戏存档", GameModel.Instance.matchcode(Player), Player)).FullName;
            // The name has the "<game id>_<8 hex digits>" form that an upload produces.
            File.WriteAllBytes(Path.Combine(folder, "1001_0a0b0c0d"), new byte[] { 1, 2, 3 });
            HttpRequest.Instance.SendGameSaveName(Player, 1001, "1001_0a0b0c0d");
            Until(() => server.SaveOf(Player, 1001) == "1001_0a0b0c0d");
            HttpRequest.Instance.GetUserSaveGames(Player);
            // The local copy is stored flat under persistentDataPath/游戏存档, without the matchcode
            // and player folders.
            string local = Path.Combine(Application.persistentDataPath, "游戏存档", "1001_0a0b0c0d");
            Until(() => File.Exists(local) && GameModel.Instance.GetGameSaveInfo(1001) != null);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(local));
        }

        [Fact]
        public void SaveInfoKeepsTheDownloadFlagItIsGiven()
        {
            LoggedIn(600);
            Until(() => GameModel.Instance.roomCode == Player);
            // The same game id is updated twice, and each call's isDownload flag is kept as given.
            GameModel.Instance.UpdateGameSaveInfo(Player, 1002, "1002_01", false);
            Assert.False(GameModel.Instance.GetGameSaveInfo(1002).isDownload);
            GameModel.Instance.UpdateGameSaveInfo(Player, 1002, "1002_02", true);
            Assert.True(GameModel.Instance.GetGameSaveInfo(1002).isDownload);
        }

        [Fact]
        public void SaveUploadedAtTheEndOfAGameIsDownloadedAtTheNextLogin()
        {
            var server = LoggedIn(600);
            // The update host as the host's run serves it.
            using var files = Host.UpdateScene.Serve(Path.Combine(Engine.RuntimeFolder, "update-site"));
            Until(() => GameModel.Instance.roomCode == Player);
            // Two Return presses start game 1001, whose data file is then written.
            Input.QueueKey(KeyCode.Return);
            Engine.Run(0.1f);
            Input.QueueKey(KeyCode.Return);
            Engine.Run(0.5f);
            string gameData = LocalDataUtil.GetGameSetting(lo.GameSettingField.id, 1001).gameData;
            File.WriteAllBytes(gameData, new byte[] { 4, 2 });
            // An "exit" file beside the game data ends the game, and the save upload follows.
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(gameData), "exit"), "");
            Until(() => server.SaveOf(Player, 1001) != null);
            string local = Path.Combine(Application.persistentDataPath, "游戏存档", server.SaveOf(Player, 1001));
            // Deleting the local copy forces the next login to download it from the server.
            File.Delete(local);
            HttpRequest.Instance.OrderCanceled();
            Until(() => CommonModel.Instance.NewUserInfo == null);
            server.ScanAndPay(Player, 600, "Alice");
            Until(() => File.Exists(local));
            Assert.Equal(new byte[] { 4, 2 }, File.ReadAllBytes(local));
        }

        [Fact]
        public void GameSaveIsUploadedOverFtpThenRegistered()
        {
            var server = LoggedIn(600);
            Until(() => GameModel.Instance.roomCode == Player);
            // The table names no save file for its games: game 1001 gets one here.
            string save = Path.Combine(Directory.GetCurrentDirectory(), "Boxing.sav");
            File.WriteAllBytes(save, new byte[] { 7, 7, 7 });
            // Sets gameData on the object the table returns, so the upload reads this file.
            LocalDataUtil.GetGameSetting(lo.GameSettingField.id, 1001).gameData = save;
            HttpRequest.Instance.UploadGameSave(Player, 1001);
            Until(() => server.SaveOf(Player, 1001) != null);
            string name = server.SaveOf(Player, 1001);
            // The registered name is "1001_" followed by eight lowercase hex digits.
            Assert.Matches("^1001_[0-9a-f]{8}$", name);
            // The uploaded bytes sit under the same 游戏存档/<matchcode>/<player> layout that the
            // download test uses.
            Assert.Equal(new byte[] { 7, 7, 7 }, File.ReadAllBytes(Path.Combine(server.Files, "游戏存档", GameModel.Instance.matchcode(Player), Player, name)));
        }

        [Fact]
        public void PushedLogUploadAndVersionGoOverFtp()
        {
            var server = Start();
            Directory.CreateDirectory(Path.GetDirectoryName(Application.consoleLogPath));
            // The log push uploads this file, so its text is what the record folder must hold.
            File.WriteAllText(Application.consoleLogPath, "player log\n");
            Until(() => CommonModel.Instance.serviceConnectedState);
            server.Push(Machine, CommonModel.PushUploadCurrentLog);
            HttpRequest.Instance.UploadGuiVersion();
            string record = Path.Combine(server.Files, "record");
            string version = Path.Combine(server.Files, "version", UpdateUtil.Version, Machine);
            // The record folder must hold exactly one file with the log text. The version file
            // under version/<Version>/<Machine> must hold the version string.
            Until(() => PlayerRefUtils.UploadedVersion == UpdateUtil.Version && Directory.Exists(record)
                && Directory.GetFiles(record).Length == 1 && File.ReadAllText(Directory.GetFiles(record)[0]) == "player log\n");
            Assert.Equal(UpdateUtil.Version, File.ReadAllText(version));
        }

        [Fact]
        public void SignatureIsTheSortedValuesAndKeyInMd5()
        {
            Start();
            HttpRequest.Instance.GetSignatureParams(out var machineId, out var timestamp, out var nonce, out var signature);
            Assert.Equal(Machine, machineId);
            // The nonce is 8 to 10 lowercase letters or digits.
            Assert.Matches("^[0-9a-z]{8,10}$", nonce);
            var items = new[] { machineId, timestamp, nonce, Encoding.UTF8.GetString(StringUtils.DecodeBytes("<ENCODED_SIGN_KEY>")).Substring(0, 11) };
            // Array.Sort on strings uses the default comparer, so the lobby must order the four
            // values the same way. The sorted values are joined with no separator.
            Array.Sort(items);
            using (var md5 = MD5.Create())
                Assert.Equal(string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(string.Concat(items))).Select(b => b.ToString("x2"))), signature);
        }
    }
}
