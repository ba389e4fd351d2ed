using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using common;
using module.serialport;
using StubServer;
using UnityEngine;
using Xunit;

namespace GameCenter.Tests
{
    /// <summary>
    /// The top-up relay and the cabinet board on socat pty pairs, driven
    /// from the lobby's own start. The ports are polled by threads in real time, so the player
    /// loop is stepped at about twice real speed.
    /// </summary>
    public class SerialTests : IDisposable
    {
        static readonly byte[] On = SerialRelay.Command(true);
        static readonly byte[] Off = SerialRelay.Command(false);

        string folder;
        readonly List<IDisposable> devices = new List<IDisposable>();

        /// <summary>The lobby with these port settings, before its first frame.</summary>
        void StartLobby(Action<PortConfig> settings)
        {
            folder = Runtime.Start();
            var config = CommonModel.Instance.ReadPortConfig();
            settings(config);
            CommonModel.Instance.WritePortConfig(config);
            SerialLauncher.Install(folder);
        }

        static void OldProtocol(PortConfig c)
        {
            c.SerialUseOldProtocol = true;
            c.ConnectLYY1 = true;
        }

        static bool Run(Func<bool> until, float seconds)
        {
            return Engine.RunUntil(() => { Thread.Sleep(10); return until(); }, seconds);
        }

        static void Run(float seconds)
        {
            Run(() => false, seconds);
        }

        string RelayPort { get { return Path.Combine(folder, aa.a.gl() + "1"); } }
        string BoardPort { get { return Path.Combine(folder, "COM1"); } }

        static BoardFrame Reply(SerialBoard board, byte code, float seconds = 5)
        {
            BoardFrame frame = null;
            Run(() => (frame = board.Replies.LastOrDefault(r => r.Code == code)) != null, seconds);
            return frame;
        }

        bool Launched(string args)
        {
            return Run(() => SerialLauncher.Calls(folder).Contains(args), 20);
        }

        /// <summary>A stand-in device, ended after the program has closed its ports.</summary>
        T Device<T>(T device) where T : IDisposable
        {
            devices.Add(device);
            return device;
        }

        public void Dispose()
        {
            Application.Quit();
            SerialPortUtils.Instance.shutdown();
            foreach (var device in devices) device.Dispose();
        }

        [Fact]
        public void RelayIsSwitchedOffThenOnConfirmedByItsEchoesAndOffAtQuit()
        {
            StartLobby(c => c.ChargePort = 1);
            var relay = Device(new SerialRelay(RelayPort));
            Assert.True(Run(() => relay.IsOn() == true, 15));
            // Confirmed commands are not sent again.
            Run(3);
            Assert.Equal(new[] { Off, On }, relay.Frames);
            Application.Quit();
            Assert.True(SpinWait.SpinUntil(() => relay.IsOn() == false, 2000));
        }

        [Fact]
        public void UnansweredRelayCommandIsResentAndTheLineReopened()
        {
            StartLobby(c => c.ChargePort = 1);
            var relay = Device(new SerialRelay(RelayPort) { Answering = false });
            // Five tries a second apart, then the port is reopened and the tries go on.
            Assert.True(Run(() => relay.Frames.Length >= 7, 15));
            Assert.All(relay.Frames, f => Assert.Equal(Off, f));
            relay.Answering = true;
            Assert.True(Run(() => relay.IsOn() == true, 15));
        }

        [Fact]
        public void MissingOrLostPortsAreOpenedAgainWhenTheDevicesAppear()
        {
            StartLobby(c => { OldProtocol(c); c.ChargePort = 1; });
            Run(3);
            var relay = Device(new SerialRelay(RelayPort));
            var board = Device(new SerialBoard(BoardPort));
            Run(6);
            board.Send(0x01, Encoding.ASCII.GetBytes("V2.1"));
            Assert.NotNull(Reply(board, 0x01));
            Assert.True(Run(() => relay.IsOn() == true, 20));

            // The board goes away and comes back: its port is opened again.
            board.Dispose();
            Run(1);
            board = Device(new SerialBoard(BoardPort));
            Run(6);
            board.Send(0x01, Encoding.ASCII.GetBytes("V2.1"));
            Assert.NotNull(Reply(board, 0x01));

            // The relay goes away: the off at quit can't go out, and quitting is not held up.
            relay.Dispose();
            Assert.True(System.Threading.Tasks.Task.Run(() => Application.Quit()).Wait(5000));
        }

        [Fact]
        public void BoardVersionShutdownTimeAndStartKeyReachTheProgram()
        {
            StartLobby(c => { OldProtocol(c); c.ConnectCJ = true; c.DeviceStyleS = true; });
            var board = Device(new SerialBoard(BoardPort, BoardProtocol.OldCJ));
            Run(0.5f);

            board.Send(0x01, Encoding.ASCII.GetBytes("V2.1"));
            Assert.Equal(new byte[] { 0x43, 0x15 }, Reply(board, 0x01).Data);

            board.Send(0x34, 22, 30, 1);
            Assert.Equal(new byte[] { 22, 30, 1 }, Reply(board, 0x34).Data);
            Assert.Equal(new DateTime(1, 1, 1, 22, 30, 0).TimeOfDay, CommonModel.Instance.shutdownTime.TimeOfDay);
            board.Send(0x33);
            Assert.Equal(new byte[] { 22, 30, 1 }, Reply(board, 0x33).Data);

            board.Send(0x30);
            Assert.Empty(Reply(board, 0x30).Data);
            Assert.True(Launched("start 3"));

            // The start key held for 8 s starts game 1.
            board.SendKey(0x04, 0x01);
            Run(5);
            Assert.DoesNotContain("start 1", SerialLauncher.Calls(folder));
            Assert.True(Launched("start 1"));
            board.SendKey(0x04, 0x00);
        }

        [Fact]
        public void FramesFailingTheirChecksAreDroppedAndTheLineResyncs()
        {
            StartLobby(OldProtocol);
            var board = Device(new SerialBoard(BoardPort));
            Run(0.5f);
            // 34 [22 30 01] with a wrong XOR byte.
            board.Write(0xAA, 0x06, 0x02, 0x34, 22, 30, 1, 0x00, 0xDD);
            Run(2);
            Assert.Empty(board.Replies);
            Assert.False(CommonModel.Instance.isShutdown);
            // A frame cut short, then a quiet line: the next whole frame still gets through.
            board.Write(0xAA, 0x06, 0x02, 0x34);
            Run(2);
            board.Send(0x34, 21, 15, 1);
            Assert.Equal(new byte[] { 21, 15, 1 }, Reply(board, 0x34).Data);
        }

        [Fact]
        public void StandbyTimeIsCachedAndAKeyHeaderOfNoLengthIsSkipped()
        {
            StartLobby(c => { OldProtocol(c); c.ConnectCJ = true; c.DeviceStyleS = true; });
            var board = Device(new SerialBoard(BoardPort, BoardProtocol.OldCJ));
            Run(0.5f);
            // Standby: 10 minutes at price 30; the minutes are what the cache keeps.
            board.Send(0x03, 0, 10, 0, 30, 0);
            Assert.NotNull(Reply(board, 0x03));
            Assert.Equal(10, CommonModel.Instance.ConsumeSpanCache);

            // Noise on the key channel: a D3 B7 header whose length is 0; the next key frame still counts.
            board.Write(0xA1, 0xD3, 0xA1, 0xB7, 0xA1, 0x00);
            board.SendKey(0x06, 100, 1);
            Assert.True(Run(() => Debug.Snapshot().Any(l => l.EndsWith("继续游戏状态100:1")), 3));
        }

        [Fact]
        public void PowerOffGoesToTheBoardsPowerRelay()
        {
            StartLobby(OldProtocol);
            var board = Device(new SerialBoard(BoardPort));
            Run(0.5f);
            SerialPortModuleController.DEKA_Controller.DoClosePower();
            Assert.True(SpinWait.SpinUntil(() => board.Relays.Length > 0, 2000));
            Assert.Equal(SerialRelay.Command(false, 3), board.Relays[0]);
        }

        [Fact]
        public void VallalinFramesAreAnsweredEncryptedAndTheirTextsAreGB2312()
        {
            // No server answers the real-name request.
            StartLobby(c => { c.SerialUseVALLALIN = true; c.ServerUrl = "http://127.0.0.1:9/"; });
            var board = Device(new SerialBoard(BoardPort, BoardProtocol.Vallalin));
            Run(0.5f);
            Encoding gb2312 = Encoding.GetEncoding("GB2312");

            board.Send(0x04, 0x01);
            Assert.Equal(new byte[] { 0x01, 0xEB, 0x27, 0x00, 0x00 }, Reply(board, 0x84).Data);

            board.Send(0x04, new byte[] { 0xFF }.Concat(gb2312.GetBytes("游戏退出 V1.2")).ToArray());
            Assert.True(Run(() => CommonModel.Instance.GameVerShowStr == "游戏退出 V1.2", 2));

            // A check order whose version starts with its V; the update's status follows in three
            // 10-byte fields.
            board.Send(0x04, 0x07, 0x00, (byte)'V', (byte)'3', (byte)'.', (byte)'0');
            Assert.True(Run(() => Debug.Snapshot().Any(l => l.EndsWith("：V3.0")), 2));
            BoardFrame status = null;
            Assert.True(Run(() => (status = board.Replies.FirstOrDefault(r => r.Data.Length == 30)) != null, 8));
            Assert.Equal("V" + UpdateUtil.Version, Encoding.ASCII.GetString(status.Data, 0, 10).TrimEnd('\0'));

            // No real-name answer within 5 s: the default user text, cut to its 10-byte field.
            int before = board.Replies.Length;
            board.Send(0x04, 0x0D, 0x01);
            BoardFrame text = null;
            Assert.True(Run(() => (text = board.Replies.Skip(before).FirstOrDefault(r => r.Data.Length == 10)) != null, 8));
            Assert.Equal(gb2312.GetBytes("默认实名制"), text.Data);
        }

        [Fact]
        public void ConsumedSecondsReportedByTheBoardAreAskedOfTheServerAsSeconds()
        {
            StartLobby(c => c.SerialUseVALLALIN = true);
            var board = Device(new SerialBoard(BoardPort, BoardProtocol.Vallalin));
            var server = Host.ServerScene.Server;
            Assert.True(Run(() => server.Calls("weixin/getQRcode.action") > 0, 5));
            server.ScanAndPay("player", 600);
            Assert.True(Run(() => CommonModel.Instance.userInfo != null, 10));

            board.Send(0x05, 120, 0);
            Assert.Equal(new byte[] { 120, 0 }, Reply(board, 0x85).Data);
            int balance = server.Balance("player");
            board.Send(0x85);
            Assert.True(Run(() => server.Calls("weixin/buyGame.action") > 0, 5));
            Assert.True(Run(() => server.Balance("player") != balance, 5));
            Assert.Equal(balance + 120, server.Balance("player"));
        }
    }
}
