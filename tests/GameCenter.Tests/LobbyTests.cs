/*
 * Drives the game lobby end to end through the test runtime: it starts the scene, steps simulated
 * time with Engine.Run, Step and RunUntil, feeds keys and axes through Input, and checks the UI
 * state, the shared CommonModel singleton, the captured Debug log and the calls recorded by
 * ScreenHelper. Most tests first log a player in through the server scene, because launching a
 * game needs a paying player. A launched game is ended by writing an "exit" file into its folder,
 * and the lobby then restores its window and clears the game state. Log checks take a Snapshot
 * length first, so that only lines written afterwards are searched.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Xunit;

namespace GameCenter.Tests
{
    public class LobbyTests
    {
        /// <summary>
        /// Starts a fresh runtime and runs 2.5 simulated seconds so the lobby can build its grid
        /// before the UIGameCenter is looked up.
        /// </summary>
        static UIGameCenter Lobby()
        {
            Runtime.Start();
            Engine.Run(2.5f);
            return Object.FindObjectOfType<UIGameCenter>();
        }

        static string[] Names(UIGameCenter ui)
        {
            // Passing false to GetComponentsInChildren skips inactive items, so the array lists
            // only the games shown under the current category filter.
            return ui.GetComponentsInChildren<GameItem>(false).Select(i => i.TextName.text).ToArray();
        }

        static int Selected(UIGameCenter ui)
        {
            var items = ui.GetComponentsInChildren<GameItem>(false);
            // Array.FindIndex returns -1 when no item is selected, so a test expecting 0 fails
            // rather than passing on an empty grid.
            return System.Array.FindIndex(items, i => i.IsSelected);
        }

        static void Key(KeyCode key)
        {
            // One queued key press plus 0.1 s of frames, which is enough for the lobby's Update to
            // read the key and react to it.
            Input.QueueKey(key);
            Engine.Run(0.1f);
        }

        static void LogIn(int seconds)
        {
            // With the push channel open first, the player's time starts only as this wait ends.
            Assert.True(Runtime.Await(() => !string.IsNullOrEmpty(CommonModel.Instance.ScanQRcodeUrl) && CommonModel.Instance.serviceConnectedState, 10f));
            // The server scene pays for the given number of seconds, so LogIn(600) gives ten
            // minutes of play and LogIn(5) runs out almost at once.
            Host.ServerScene.Server.ScanAndPay("player-1", seconds, "Ann");
            // Only once userInfo is set and the connection is still up does the lobby count as
            // having a player, and the launch tests depend on that.
            Assert.True(Runtime.Await(() => CommonModel.Instance.userInfo != null && CommonModel.Instance.serviceConnectedState, 10f));
        }

        [Fact]
        public void BootShowsVersionAndTheGridWithTheFirstGameSelected()
        {
            var ui = Lobby();
            Assert.Equal(new[] { "Racing", "Boxing", "Football", "Puzzle Tomb" }, Names(ui));
            Assert.Equal(0, Selected(ui));
            // Host.Scenes.Show lists the scene's text lines, and one of them must end with the
            // version read from UpdateUtil.
            Assert.Contains(Host.Scenes.Show(), l => l.EndsWith("TextVersion: v" + UpdateUtil.Version));
        }

        [Fact]
        public void AxesMoveTheSelectionAndKeypadChangesCategory()
        {
            var ui = Lobby();
            // Holding the axis for a single 0.02 s step moves the selection by exactly one item,
            // from index 0 to 1, before the axis is released.
            Input.SetAxis("Vertical", 1);
            Engine.Step(0.02f);
            Input.SetAxis("Vertical", 0);
            Engine.Run(0.1f);
            Assert.Equal(1, Selected(ui));
            // Pressing Keypad5 twice changes category twice and leaves only Football in the grid.
            Key(KeyCode.Keypad5);
            Key(KeyCode.Keypad5);
            Assert.Equal(new[] { "Football" }, Names(ui));
        }

        [Fact]
        public void ClickSelectsAndASecondClickOpensTheInfoPanel()
        {
            var ui = Lobby();
            LogIn(600);
            // Clicking an item that is not selected only selects it, and clicking it again opens
            // the info panel, which Keypad1 then closes.
            Host.Scenes.Click("Canvas/GameCenter/ScrollViewList/Viewport/Content/GameItem2");
            Assert.Equal(2, Selected(ui));
            Host.Scenes.Click("Canvas/GameCenter/ScrollViewList/Viewport/Content/GameItem2");
            Assert.True(ui.GameInfo.activeSelf);
            Key(KeyCode.Keypad1);
            Assert.False(ui.GameInfo.activeSelf);
        }

        [Fact]
        public void WithoutAPlayerReturnPlaysTheBusyLineAndOpensNothing()
        {
            var ui = Lobby();
            Engine.Run(1f);
            // The log length is taken after an extra second of settling, so the check at the end
            // of the test sees only lines caused by the Return press.
            var before = Debug.Snapshot().Length;
            Key(KeyCode.Return);
            Assert.False(ui.GameInfo.activeSelf);
            Assert.Null(CommonModel.Instance.gameSetting);
            // With no player logged in, Return only starts an audio clip, leaves gameSetting null
            // and keeps the info panel shut.
            Assert.True(AudioPlayer.instance.GetComponent<AudioSource>().isPlaying);
            Assert.DoesNotContain(Debug.Snapshot().Skip(before), l => l.StartsWith("[exception]") || l.StartsWith("[error]"));
        }

        static string GameFolder(UIGameCenter ui)
        {
            // The folder holding racing.exe under LocalResDataPath; the running game looks for its
            // "exit" file there.
            return Path.GetDirectoryName(Path.Combine(ScreenSizeInit.LocalResDataPath, "Games/racing/racing.exe"));
        }

        [Fact]
        public void LaunchShowsTheLoadingBarAndTheLobbyComesBackWhenTheGameExits()
        {
            var ui = Lobby();
            LogIn(600);
            // The first Return opens the selected game's info panel and the second launches the
            // game, so every launch in these tests takes two presses.
            Key(KeyCode.Return);
            Key(KeyCode.Return);
            Assert.True(ui.GameLoading.activeSelf);
            // The launcher logs the executable path, and the test matches its tail to confirm
            // which program was started.
            Assert.Contains(Debug.Snapshot(), l => l.EndsWith("Games/racing/racing.exe"));
            File.WriteAllText(Path.Combine(GameFolder(ui), "exit"), "");
            // RestoreMainWindow is the ScreenHelper call the lobby makes once the game process has
            // ended, so waiting for it shows the lobby is back.
            Assert.True(Engine.RunUntil(() => ScreenHelper.Calls.Contains("RestoreMainWindow()"), 10f));
            Assert.Null(CommonModel.Instance.gameSetting);
            Assert.Equal(0, CommonModel.CurrentGameId);
            // The same game a second time in the run, once the keys are taken again.
            Engine.Run(1f);
            // Clearing the recorded calls keeps the second RunUntil from being met by the first
            // game's RestoreMainWindow.
            ScreenHelper.Calls.Clear();
            var before = Debug.Snapshot().Length;
            Key(KeyCode.Return);
            Key(KeyCode.Return);
            Assert.True(ui.GameLoading.activeSelf);
            Assert.Contains(Debug.Snapshot().Skip(before), l => l.EndsWith(Path.Combine(ScreenSizeInit.LocalResDataPath, "Games/racing/racing.exe")));
            // The second launch must find the executable again, so the not-found line that the
            // launcher can log must not appear among the new lines.
            Assert.DoesNotContain(Debug.Snapshot().Skip(before), l => l.Contains("没有找到程序文件"));
            File.WriteAllText(Path.Combine(GameFolder(ui), "exit"), "");
            Assert.True(Engine.RunUntil(() => ScreenHelper.Calls.Contains("RestoreMainWindow()"), 10f));
        }

        [Fact]
        public void AGameThatCannotStartLeavesTheLobbyAsItWas()
        {
            var ui = Lobby();
            LogIn(600);
            // Leaving only the owner's read and write bits takes away execute permission, so the
            // process start fails even though the file is there.
            File.SetUnixFileMode(Path.Combine(GameFolder(ui), "racing.exe"), UnixFileMode.UserRead | UnixFileMode.UserWrite);
            Key(KeyCode.Return);
            Key(KeyCode.Return);
            // The launch attempt is logged, yet the loading bar stays hidden and CurrentGameId
            // stays 0, so a failed start leaves no game state behind.
            Assert.Contains(Debug.Snapshot(), l => l.Contains("进入游戏，启动主程序"));
            Assert.False(ui.GameLoading.activeSelf);
            Assert.Equal(0, CommonModel.CurrentGameId);
        }

        [Fact]
        public void TimeUsedUpClosesTheGame()
        {
            var ui = Lobby();
            LogIn(5);
            Key(KeyCode.Return);
            Key(KeyCode.Return);
            Assert.True(ui.GameLoading.activeSelf);
            // With only 5 paid seconds the lobby closes the game on its own and restores its
            // window within the 10 s wait.
            Assert.True(Engine.RunUntil(() => ScreenHelper.Calls.Contains("RestoreMainWindow()"), 10f));
            // The exit file is still written so that the game process started by this test ends.
            File.WriteAllText(Path.Combine(GameFolder(ui), "exit"), "");
        }

        [Fact]
        public void EscapeTwiceQuickQuits()
        {
            Lobby();
            Key(KeyCode.Escape);
            // After a one second pause the next Escape counts as a first press again, so only the
            // third press, 0.1 s after the second, quits.
            Engine.Run(1f);
            Key(KeyCode.Escape);
            Assert.False(Engine.QuitRequested);
            Key(KeyCode.Escape);
            Assert.True(Engine.QuitRequested);
        }
    
        [Fact]
        public void ToastShowsItsTextOnTheTipLayerThenFades()
        {
            Lobby();
            // The toast is asked for one second, and the test then waits up to 5 s for its text
            // line to leave the scene listing.
            TipView.ShowTextTip("toast text", 1f);
            Engine.Run(0.2f);
            Assert.Contains(Host.Scenes.Show(), l => l.EndsWith(": toast text"));
            Assert.True(Engine.RunUntil(() => !Host.Scenes.Show().Any(l => l.EndsWith(": toast text")), 5f));
        }

        // ---- while playing and idle ----

        [Fact]
        public void RemainingTimeCountsDownOnScreen()
        {
            var ui = Lobby();
            LogIn(600);
            Engine.Run(1.5f);
            var before = ui.TextRemainsTime.text;
            Engine.Run(3f);
            // 600 paid seconds shows as 0:10:00, and after about 4.5 more simulated seconds the
            // text has dropped into 0:09:xx.
            Assert.StartsWith("时长 0:09:", ui.TextRemainsTime.text);
            Assert.NotEqual(before, ui.TextRemainsTime.text);
        }

        [Fact]
        public void InGameOverlayOpensAtTheReminder()
        {
            var ui = Lobby();
            // 70 seconds of play is little enough that the in-game help overlay opens within 30 s
            // of the launch.
            LogIn(70);
            var before = Debug.Snapshot().Length;
            Key(KeyCode.Return);
            Key(KeyCode.Return);
            Assert.True(Engine.RunUntil(() => ui.GameHelp.activeSelf, 30f));
            // No shutdown set: no countdown and nothing sent to the board.
            Engine.Run(1.5f);
            // Without a configured shutdown time the help screen's shutdown block stays hidden and
            // no power-off line is logged after the launch.
            Assert.False(ui.GameHelp.GetComponent<UIGameHelp>().goShutdown.activeSelf);
            Assert.DoesNotContain(Debug.Snapshot().Skip(before), l => l.Contains("【关闭电源】"));
            File.WriteAllText(Path.Combine(GameFolder(ui), "exit"), "");
            // Both the help overlay and the loading bar must close once the game exits before the
            // second launch is tried.
            Assert.True(Engine.RunUntil(() => !ui.GameHelp.activeSelf && !ui.GameLoading.activeSelf, 10f));
            Engine.Run(1f);
            // A second game with little time left gets the reminder again.
            Key(KeyCode.Return);
            Key(KeyCode.Return);
            Assert.True(Engine.RunUntil(() => ui.GameHelp.activeSelf, 30f));
            File.WriteAllText(Path.Combine(GameFolder(ui), "exit"), "");
        }

        [Fact]
        public void HelpScreenShowsTheShutdownCountdownAtTheFiveMinuteMark()
        {
            var ui = Lobby();
            // A power-off time is saved first, and the shutdown time is then replaced through
            // reflection, since the test sets the property's value straight on the instance.
            CommonModel.Instance.SaveGuiOffTime(22, 0);
            // Five minutes and two seconds ahead, so the countdown starts within the 5 s wait and,
            // counting down from 4:59 or so, begins with "4".
            typeof(CommonModel).GetProperty("shutdownTime").SetValue(CommonModel.Instance, DateTime.Now.AddMinutes(5).AddSeconds(2));
            ui.GameHelp.SetActive(true);
            var help = ui.GameHelp.GetComponent<UIGameHelp>();
            Assert.False(help.goShutdown.activeSelf);
            Assert.True(Runtime.Await(() => help.goShutdown.activeSelf, 5));
            Assert.StartsWith("4", help.TextShutdown.text);
        }

        [Fact]
        public void AGameRunningWhenTheLobbyQuitsIsStartedAgainAtItsNextStart()
        {
            var ui = Lobby();
            LogIn(600);
            Key(KeyCode.Return);
            Key(KeyCode.Return);
            // Quitting the application while the game runs ends the game along with the lobby, as
            // the comment below says.
            Application.Quit();
            // The game ended with the lobby; the lobby starts anew in the same folder.
            System.Threading.Thread.Sleep(300);
            var before = Debug.Snapshot().Length;
            // The restart reuses the same RuntimeFolder, so whatever the lobby left there about
            // the running game is read again at start.
            Runtime.Start(Host.Scenes.Lobby, Engine.RuntimeFolder);
            Engine.Run(3f);
            // The new lobby logs its start-current-game line, showing that it relaunched the game
            // that was running when it quit.
            Assert.Contains(Debug.Snapshot().Skip(before), l => l.EndsWith(AppLanguageDefine.g_start_current_game));
            // Started from the lobby's folder, the game looks for its exit file there.
            File.WriteAllText(Path.Combine(Engine.RuntimeFolder, "exit"), "");
        }

        [Fact]
        public void TheLobbyTakesTheFocusBackFromAnotherWindow()
        {
            Lobby();
            var own = ScreenHelper.GetActiveWindow();
            // Another window is opened and made active, and the lobby has up to 12 s to make its
            // own window active again.
            ScreenHelper.SetActiveWindow(ScreenHelper.OpenWindow("another program"));
            Assert.True(Engine.RunUntil(() => ScreenHelper.GetActiveWindow() == own, 12f));
            // Checked after the wait, so the assertion fails if the lobby never had a real window
            // handle to give back.
            Assert.NotEqual(System.IntPtr.Zero, own);
        }

        [Fact]
        public void IdleVideoOpensAfterThreeMinutesWithoutAPlayerAndAKeyClosesIt()
        {
            Lobby();
            // Three minutes without a player is 180 s; the 185 s limit leaves a margin, and
            // stepping 0.1 s at a time keeps the long wait short to run.
            Assert.True(Engine.RunUntil(() => GameIdleVideoPlayer.Instance.gameObject.activeSelf, 185f, 0.1f));
            Key(KeyCode.Space);
            Assert.False(GameIdleVideoPlayer.Instance.gameObject.activeSelf);
        }

        [Fact]
        public void ShutdownFiveMinutesAheadShowsTheCountdown()
        {
            var ui = Lobby();
            LogIn(600);
            // SaveGuiOffTime takes only hour and minute, so the seconds are dropped and the
            // shutdown falls a little under four minutes ahead, inside the five minute mark.
            var at = DateTime.Now.AddMinutes(4);
            CommonModel.Instance.SaveGuiOffTime(at.Hour, at.Minute);
            Assert.True(Engine.RunUntil(() => ui.GameShutdown.activeSelf, 70f, 0.1f));
            Engine.Run(1f);
            // The countdown text is minutes, a colon and two digits of seconds, for example 3:58.
            Assert.Matches(@"^\d+:\d\d$", ui.GameShutdown.GetComponent<UIShutdownTip>().TextShutdown.text);
        }

        [Fact]
        public void HostRunsTheLobbyAndTheGuardStandInReceivesHeartbeats()
        {
            var bin = AppContext.BaseDirectory;
            var log = Path.Combine(bin, "guard.log");
            File.Delete(log);
            // Runs the separately built Host program with redirected pipes, so the test can script
            // it and read what it prints.
            var host = Process.Start(new ProcessStartInfo(Path.Combine(bin, "Host"))
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
            });
            var shown = new System.Collections.Concurrent.ConcurrentQueue<string>();
            host.OutputDataReceived += (s, e) => { if (e.Data != null) shown.Enqueue(e.Data); };
            host.BeginOutputReadLine();
            // Commands are written in one go and stdin is then closed; Host waits 20 s, prints the
            // scene and quits.
            host.StandardInput.Write("wait 20\nshow\nquit\n");
            host.StandardInput.Close();
            Assert.True(host.WaitForExit(60000));
            // The last lines may still be on their way from the pipe.
            Func<bool> listed = () => shown.Any(l => l.StartsWith("[show] Canvas/GameCenter/ScrollViewList") && l.EndsWith("Racing"));
            // Output is read asynchronously, so after the exit the test polls up to 50 × 100 ms =
            // 5 s for the Racing listing line.
            for (int i = 0; i < 50 && !listed(); i++) System.Threading.Thread.Sleep(100);
            Assert.True(listed(),
                string.Join("\n", shown.Reverse().Take(40).Reverse()));
            // The guard log was deleted before the run, so a non-empty file shows heartbeats were
            // written during this run.
            Assert.True(File.Exists(log) && File.ReadAllText(log).Length > 0);
        }
    }
}
