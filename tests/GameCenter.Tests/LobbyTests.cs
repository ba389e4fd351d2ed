using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace GameCenter.Tests
{
    public class LobbyTests
    {
        static UIGameCenter Lobby()
        {
            Runtime.Start();
            Engine.Run(2.5f);
            return Object.FindObjectOfType<UIGameCenter>();
        }

        static string[] Names(UIGameCenter ui)
        {
            return ui.GetComponentsInChildren<GameItem>(false).Select(i => i.TextName.text).ToArray();
        }

        static int Selected(UIGameCenter ui)
        {
            var items = ui.GetComponentsInChildren<GameItem>(false);
            return System.Array.FindIndex(items, i => i.IsSelected);
        }

        static void Key(KeyCode key)
        {
            Input.QueueKey(key);
            Engine.Run(0.1f);
        }

        static void LogIn(int seconds)
        {
            Host.ServerScene.Server.ScanAndPay("player-1", seconds, "Ann");
            Assert.True(Engine.RunUntil(() => CommonModel.Instance.userInfo != null && CommonModel.Instance.serviceConnectedState, 10f));
        }

        [Fact]
        public void BootShowsVersionAndTheGridWithTheFirstGameSelected()
        {
            var ui = Lobby();
            Assert.Equal(new[] { "Racing", "Boxing", "Football", "Puzzle Tomb" }, Names(ui));
            Assert.Equal(0, Selected(ui));
            Assert.Contains(Host.Scenes.Show(), l => l.EndsWith("TextVersion: v" + UpdateUtil.Version));
        }

        [Fact]
        public void AxesMoveTheSelectionAndKeypadChangesCategory()
        {
            var ui = Lobby();
            Input.SetAxis("Vertical", 1);
            Engine.Step(0.02f);
            Input.SetAxis("Vertical", 0);
            Engine.Run(0.1f);
            Assert.Equal(1, Selected(ui));
            Key(KeyCode.Keypad5);
            Key(KeyCode.Keypad5);
            Assert.Equal(new[] { "Football" }, Names(ui));
        }

        [Fact]
        public void ClickSelectsAndASecondClickOpensTheInfoPanel()
        {
            var ui = Lobby();
            LogIn(600);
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
            Key(KeyCode.Return);
            Assert.False(ui.GameInfo.activeSelf);
            Assert.Null(CommonModel.Instance.gameSetting);
        }

        static string GameFolder(UIGameCenter ui)
        {
            return Path.GetDirectoryName(Path.Combine(ScreenSizeInit.LocalResDataPath, "Games/racing/racing.exe"));
        }

        [Fact]
        public void LaunchShowsTheLoadingBarAndTheLobbyComesBackWhenTheGameExits()
        {
            var ui = Lobby();
            LogIn(600);
            Key(KeyCode.Return);
            Key(KeyCode.Return);
            Assert.True(ui.GameLoading.activeSelf);
            Assert.Contains(Debug.Snapshot(), l => l.EndsWith("Games/racing/racing.exe"));
            File.WriteAllText(Path.Combine(GameFolder(ui), "exit"), "");
            Assert.True(Engine.RunUntil(() => ScreenHelper.Calls.Contains("RestoreMainWindow()"), 10f));
            Assert.Null(CommonModel.Instance.gameSetting);
        }

        [Fact]
        public void TimeUsedUpClosesTheGame()
        {
            var ui = Lobby();
            LogIn(5);
            Key(KeyCode.Return);
            Key(KeyCode.Return);
            Assert.True(ui.GameLoading.activeSelf);
            Assert.True(Engine.RunUntil(() => ScreenHelper.Calls.Contains("RestoreMainWindow()"), 10f));
            File.WriteAllText(Path.Combine(GameFolder(ui), "exit"), "");
        }

        [Fact]
        public void EscapeTwiceQuickQuits()
        {
            Lobby();
            Key(KeyCode.Escape);
            Engine.Run(1f);
            Key(KeyCode.Escape);
            Assert.False(Engine.QuitRequested);
            Key(KeyCode.Escape);
            Assert.True(Engine.QuitRequested);
        }
    }
}
