/*
 * Tests the lobby's device links against local servers from StubServer: the camera's hit-test TCP
 * link and the taps it feeds through RayHitTest into canvases, the printer's socket protocol, the
 * line-based TCP client, the event log files and the native motion detectors. The sockets work on
 * their own threads in real time while the scene only moves when the test steps it, so waits go
 * through Until and RunReal, which step frames and sleep in turn. Each link's owner has to tick
 * it, which is why Pump calls printer.update every frame. Exception lines are counted before and
 * after each step, because the log holds the whole run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using common;
using StubServer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace GameCenter.Tests
{
    public class PeripheralTests
    {
        /// <summary>The printer's owner ticks it (AppRoot ticks the camera link and the line client).</summary>
        class Pump : MonoBehaviour
        {
            public PrinterSocketConnection printer;
            void Update()
            {
                // Without these update calls the printer connection would never handle its
                // incoming data or its reconnects.
                if (printer != null) printer.update();
            }
        }

        /// <summary>
        /// A canvas of the scene that takes the taps CanvasRaycastSystem hands it: it clicks the
        /// front-most graphic under the tap (what the program's canvases override CheckClick for).
        /// </summary>
        class TapCanvas : CanvasRaycaster
        {
            public override bool CheckClick()
            {
                GameObject hit;
                // Takes the tap point RayHitTest saved for this frame and sends a pointer click up
                // the hierarchy from the graphic hit, so a Button receives onClick.
                if (!HitTest(RayHitTest.OccasionalPoint, out hit)) return false;
                var data = new PointerEventData(EventSystem.current) { position = RayHitTest.OccasionalPoint };
                ExecuteEvents.ExecuteHierarchy(hit, data, ExecuteEvents.pointerClickHandler);
                return true;
            }
        }

        /// <summary>Steps the loop while the sockets work in real time; bounded.</summary>
        static bool Until(Func<bool> condition, double realSeconds = 10)
        {
            return Runtime.UntilReal(condition, realSeconds);
        }

        /// <summary>Game seconds stepped at a quarter of real speed, so socket work keeps up.</summary>
        static void RunReal(float seconds)
        {
            var end = Time.time + seconds;
            // Steps 0.02 s of game time and sleeps 5 ms each turn, so game timers and real socket
            // time move forward together.
            while (Time.time < end)
            {
                Engine.Step(0.02f);
                Thread.Sleep(5);
            }
        }

        static Pump StartLobby()
        {
            Runtime.Start();
            return new GameObject("pump").AddComponent<Pump>();
        }

        /// <summary>The lobby (with its RayHitTest and CanvasRaycastSystem) and a canvas with the buttons Left (x 200) and Right (x 700) at y 200; clicks are recorded.</summary>
        static List<string> StartHitTestLobby()
        {
            StartLobby();
            // Taps reach the canvases while a game is being played.
            CommonModel.Instance.gameStartPlaying = true;
            var clicks = new List<string>();
            var canvas = new GameObject("TapCanvas");
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<GraphicRaycaster>();
            canvas.AddComponent<TapCanvas>();
            // Worked example: with the canvas centred on the screen, y 200 becomes 200 − height /
            // 2, which is −184 on a screen 768 pixels high.
            foreach (var (name, x) in new[] { ("Left", 200f), ("Right", 700f) })
            {
                var button = new GameObject(name);
                var rect = button.AddComponent<RectTransform>();
                rect.SetParent(canvas.transform, false);
                rect.sizeDelta = new Vector2(200, 100);
                rect.localPosition = new Vector3(x - Screen.width / 2f, 200 - Screen.height / 2f, 0);
                button.AddComponent<Image>();
                button.AddComponent<Button>().onClick.AddListener(() => clicks.Add(name));
            }
            Engine.Step(0.02f);
            return clicks;
        }

        /// <summary>The camera input as the launcher's TCP path makes it (that path is off in the program): hits go to RayHitTest.</summary>
        static TcpCameraHitTestInput OpenCamera()
        {
            // Every hit sent by the camera becomes RayHitTest's tap points for the next frames.
            var input = new TcpCameraHitTestInput { OnCall = RayHitTest.Instance.SetOcasionalPoints };
            input.InitialDetectArea();
            return input;
        }

        static bool LoggedIn(CameraService camera, int sessions = 1)
        {
            // Logged in means the service has recorded as many logins and screen size reports as
            // asked for.
            return Until(() => camera.Sessions.Length >= sessions && camera.ScreenSizes.Length >= sessions);
        }

        /// <summary>Logged lines that contain the text (the log holds the whole run's lines).</summary>
        static int Logged(string text)
        {
            return UnityEngine.Debug.Snapshot().Count(l => l.Contains(text));
        }

        [Fact]
        public void CameraHitPointsBecomeClicksOnTheButtonUnderThem()
        {
            using (var camera = new CameraService().Start())
            {
                var clicks = StartHitTestLobby();
                OpenCamera();
                Assert.True(LoggedIn(camera));
                // At login the input reports RayHitTest's width and height to the camera.
                Assert.Equal((RayHitTest.Width, RayHitTest.Height), camera.ScreenSizes[0]);
                // Camera pixels have their origin top-left: y 568 of 768 is 200 from the bottom.
                camera.SendHit(0, (700f, 568f));
                Assert.True(Until(() => clicks.Count > 0));
                Engine.Run(0.1f);
                // The click arrives a frame after the hit, so 0.1 s more is run to show that
                // exactly one click happened, on Right.
                Assert.Equal(new[] { "Right" }, clicks);
            }
        }

        [Fact]
        public void TapsComeOnePerFrameTheMouseWinsAndOvertimeBlocks()
        {
            var clicks = StartHitTestLobby();
            RayHitTest.Instance.SetOcasionalPoints(new List<Vector2> { new Vector2(200, 200), new Vector2(700, 200) });
            Engine.Step(0.02f);
            Engine.Step(0.02f);
            // Two points queued together give one tap per frame: nothing on the first step, Left
            // on the second and Right on the third.
            Assert.Equal(new[] { "Left" }, clicks);
            Engine.Step(0.02f);
            Assert.Equal(new[] { "Left", "Right" }, clicks);

            clicks.Clear();
            RayHitTest.Instance.SetOcasionalPoints(new List<Vector2> { new Vector2(700, 200) });
            Engine.Step(0.02f);
            Input.mousePosition = new Vector3(200, 200, 0);
            Input.QueueKey(KeyCode.Mouse0);
            Engine.Step(0.02f);
            // A camera tap and a mouse click pending in the same frame give only the mouse click,
            // at Left.
            Assert.Equal(new[] { "Left" }, clicks);

            clicks.Clear();
            RayHitTest.SetOvertime(1f);
            RayHitTest.Instance.SetOcasionalPoints(new List<Vector2> { new Vector2(700, 200) });
            Engine.Run(0.5f);
            // During the 1 s overtime, taps are blocked.
            Assert.Empty(clicks);
            Engine.Run(0.6f);
            RayHitTest.Instance.SetOcasionalPoints(new List<Vector2> { new Vector2(700, 200) });
            Engine.Run(0.1f);
            // Once the overtime has passed, a new point gives a click again.
            Assert.Equal(new[] { "Right" }, clicks);
        }

        [Fact]
        public void EscapeEndsTheCameraLinkWhichComesBackAfterTheSilence()
        {
            using (var camera = new CameraService().Start())
            {
                StartHitTestLobby();
                OpenCamera();
                Assert.True(LoggedIn(camera));
                var loggedInAt = Time.time;
                int exceptions = Logged("[exception]");
                Input.QueueKey(KeyCode.Escape);
                // Closing with a read pending used to throw on the socket's thread.
                Assert.True(Until(() => camera.ClientCount == 0));
                // Runs up to 9 s after login, so the link has been silent for some time but has
                // not come back yet.
                Engine.Run(loggedInAt + 9f - Time.time);
                Assert.Single(camera.Sessions);
                // The second login comes after the silence, with no extra exception lines on the
                // socket's thread.
                Assert.True(LoggedIn(camera, 2));
                Assert.Equal(exceptions, Logged("[exception]"));
            }
        }

        [Fact]
        public void HeartbeatsKeepTheLinkAndTenSilentSecondsCloseIt()
        {
            using (var camera = new CameraService().Start())
            {
                StartHitTestLobby();
                OpenCamera();
                Assert.True(LoggedIn(camera));
                // A heartbeat every 3 s, four times (12 s in all), is answered each time and keeps
                // the one link open.
                for (int i = 1; i <= 4; i++)
                {
                    Engine.Run(3f);
                    camera.SendHeartbeat();
                    Assert.True(Until(() => camera.HeartbeatReplies == i));
                }
                Assert.Equal(1, camera.ClientCount);
                Engine.Run(10.1f);
                // After 10.1 s without a heartbeat the link closes, and the check also passes if
                // the reconnect has already been accepted.
                Assert.True(Until(() => camera.ClientCount == 0 || camera.Accepted == 2));
                Assert.True(LoggedIn(camera, 2));
            }
        }

        [Fact]
        public void ARefusedOrDroppedCameraLinkIsRetried()
        {
            StartHitTestLobby();
            OpenCamera();
            // The input starts with no server listening, so its first attempts are refused before
            // the service starts.
            RunReal(1f);
            using (var camera = new CameraService().Start())
            {
                Assert.True(LoggedIn(camera));
                // Dropping the link from the server side also leads to a new login after about 10
                // s.
                camera.DropClients();
                Engine.Run(10.1f);
                Assert.True(LoggedIn(camera, 2));
            }
        }

        [Fact]
        public void AnUnreadableLoginReplyIsSkipped()
        {
            using (var camera = new CameraService().Start())
            {
                StartHitTestLobby();
                OpenCamera();
                Assert.True(LoggedIn(camera));
                int exceptions = Logged("[exception]"), unreadable = Logged("协议解析错误");
                // A malformed login and an empty screen-size reply each log one parse-error line,
                // giving unreadable + 2, and throw nothing.
                camera.SendRaw(CameraService.Login, "{ not json");
                camera.SendRaw(CameraService.ScreenSize, "[]");
                Assert.True(Until(() => Logged("协议解析错误") == unreadable + 2));
                Engine.Run(0.1f);
                Assert.Equal(exceptions, Logged("[exception]"));
            }
        }

        [Fact]
        public void TheCameraInputLetsGoOfTheLinkWhenItIsClosed()
        {
            using (var camera = new CameraService().Start())
            {
                StartHitTestLobby();
                int calls = 0;
                var input = new TcpCameraHitTestInput { OnCall = points => calls++ };
                input.InitialDetectArea();
                Assert.True(LoggedIn(camera));
                // After UnInitialDetectArea, only the new link reaches the input, so a single hit
                // gives exactly one call even though two sessions were made.
                input.UnInitialDetectArea();
                input.InitialDetectArea();
                Assert.True(LoggedIn(camera, 2));
                camera.SendHit(0, (700f, 568f));
                Assert.True(Until(() => calls > 0));
                Engine.Run(0.1f);
                Assert.Equal(1, calls);
                Assert.Equal(2, camera.Sessions.Length);
            }
        }

        [Fact]
        public void ACameraLinkDroppedMidPacketLeavesNothingBehindForTheNextOne()
        {
            StartLobby();
            var connection = TcpHitTestConnection.Instance();
            var hits = new List<m_hit_toc>();
            connection.mOnHitTest += hits.Add;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            connection.Connect("127.0.0.1", port);
            using (var first = listener.AcceptTcpClient())
            {
                // A header that announces 100 bytes, then 50 of them, then the link drops.
                first.GetStream().Write(new byte[] { 0, 100, 3 }.Concat(new byte[50]).ToArray());
                Thread.Sleep(300);
            }
            connection.Close();
            connection.Connect("127.0.0.1", port);
            using (var second = listener.AcceptTcpClient())
            {
                var payload = System.Text.Encoding.UTF8.GetBytes("{\"camera\":0,\"points\":[{\"x\":700.0,\"y\":568.0}]}");
                // The frame is the same three-byte header followed by the payload; the first write
                // sends the header and 10 payload bytes, 13 in all.
                var frame = new byte[] { 0, (byte)payload.Length, 3 }.Concat(payload).ToArray();
                // The packet comes in two pieces.
                second.GetStream().Write(frame, 0, 13);
                Thread.Sleep(300);
                second.GetStream().Write(frame, 13, frame.Length - 13);
                Assert.True(Until(() => hits.Count > 0, 2));
                // The full hit parses with x 700, so none of the first link's leftover bytes were
                // read as part of the new packet.
                Assert.Equal(700f, hits[0].points[0].x);
            }
            listener.Stop();
            connection.Close();
        }

        [Fact]
        public void APrinterOrLineServerThatClosesTheLinkIsConnectedAgain()
        {
            using (var printer = new PrinterPeer().Start())
            using (var server = new LineServer().Start())
            {
                var connection = ConnectPrinter(StartLobby(), printer, new List<int>());
                Assert.True(Until(() => connection.connected));
                printer.DropClients();
                // After the printer drops its client, the connection reconnects on its own, and
                // the peer has accepted twice.
                Assert.True(Until(() => printer.Accepted == 2 && connection.connected));
                connection.ClosePrinterConnect();

                var line = DorvibexTcpConnection.GetInstance();
                var states = new List<bool>();
                var lines = new List<string>();
                line.ConnectionHandler = states.Add;
                line.MessageInvocation = lines.Add;
                line.Connect(server.Host, server.Port);
                Assert.True(Until(() => states.Count == 1));
                server.DropClients();
                Assert.True(Until(() => states.Count == 2));
                Assert.False(states[1]);
                Assert.False(line.Connected);
                // The line client does not reconnect by itself after a drop: ContinueConnect has
                // to be called, and the handler then reports true again.
                line.ContinueConnect();
                Assert.True(Until(() => states.Count == 3));
                Assert.Equal(new[] { true, false, true }, states);
                server.SendLine("again");
                Assert.True(Until(() => lines.Count == 1));
                // Each delivered line keeps its CRLF ending.
                Assert.Equal("again\r\n", lines[0]);
                line.Shutdown();
            }
        }

        static PrinterSocketConnection ConnectPrinter(Pump pump, PrinterPeer printer, List<int> statuses)
        {
            var connection = new PrinterSocketConnection();
            // Each status byte the printer sends back is recorded as an int through the
            // onPrinterReceive callback.
            connection.onPrinterReceive = (sender, status) => statuses.Add(status);
            pump.printer = connection;
            connection.Connect(printer.Host, printer.Port);
            return connection;
        }

        [Fact]
        public void PrinterCommandsArriveAsTheProtocolSaysAndStatusBytesComeBack()
        {
            using (var printer = new PrinterPeer().Start())
            {
                var statuses = new List<int>();
                var connection = ConnectPrinter(StartLobby(), printer, statuses);
                int exceptions = Logged("[exception]");
                Assert.True(Until(() => connection.connected));
                var commands = PrinterCommand.getInstance();
                var sent = new[]
                {
                    commands.getPaperFeedCommand(3), commands.open, commands.close, commands.reset, commands.setBattrayFactor(5),
                    commands.queryBattrayFactor, commands.queryPaperLeft(255), commands.setHeaderRestTimeC(40), commands.setPrintLevel(3),
                };
                foreach (var command in sent)
                {
                    int before = printer.Commands.Length;
                    connection.SP_Send(command);
                    Assert.True(Until(() => printer.Commands.Length > before));
                }
                // In order, the strings the PrinterPeer recorded for the nine commands; for
                // example queryPaperLeft(255) arrives as "Mff".
                Assert.Equal(new[] { "d=3", "1", "0", "Z", "K665", "J", "Mff", "H40", "S34" }, printer.Commands);
                Assert.True(Until(() => statuses.Count == 1));
                // queryBattrayFactor is answered with one status byte, 5, and a later status of
                // 0x81 is passed through as 0x81.
                Assert.Equal(5, statuses[0]);
                printer.SendStatus(0x81);
                Assert.True(Until(() => statuses.Count == 2));
                Assert.Equal(0x81, statuses[1]);
                connection.ClosePrinterConnect();
                Assert.True(Until(() => printer.ClientCount == 0));
                Assert.Equal(exceptions, Logged("[exception]"));
            }
        }

        [Fact]
        public void ARefusedPrinterIsRetriedAfterTwoSecondsThenFive()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The port is taken from a listener that is then stopped, so connecting to it is
            // refused until PrinterPeer listens there.
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var pump = StartLobby();
            var connection = new PrinterSocketConnection();
            pump.printer = connection;
            connection.Connect("127.0.0.1", port);
            // Up between the first retry (2 s after the refusal is handled) and the next, 5 s later.
            RunReal(4.5f);
            Assert.False(connection.connected);
            using (var printer = new PrinterPeer(port).Start())
            {
                RunReal(2f);
                // Worked example: the refusal is handled near 0 s and retried at 2 s, which fails,
                // so the next retry is due about 5 s later; at 6.5 s nothing has been accepted,
                // and by 8 s the printer is connected.
                Assert.Equal(0, printer.Accepted);
                RunReal(1.5f);
                Assert.True(Until(() => connection.connected));
            }
        }

        [Fact]
        public void LinesFromTheLineServerAreDeliveredAndBytesGoOut()
        {
            using (var server = new LineServer().Start())
            {
                StartLobby();
                var connection = DorvibexTcpConnection.GetInstance();
                var lines = new List<string>();
                bool connected = false;
                connection.ConnectionHandler = ok => connected = ok;
                connection.MessageInvocation = lines.Add;
                connection.Connect(server.Host, server.Port);
                Assert.True(Until(() => connected));
                server.SendLine("第一行 one");
                server.SendLine(new string('x', 5000));
                server.SendLine("after");
                Assert.True(Until(() => lines.Count == 2));
                // The 5000-character line is not delivered, while the lines before and after it
                // are delivered whole, Chinese text included.
                Assert.Equal(new[] { "第一行 one\r\n", "after\r\n" }, lines);
                connection.Write(new byte[] { 0x01, 0xFF, 0x0D });
                Assert.True(Until(() => server.Received.Length == 3));
                // Write sends the bytes exactly as given, including 0xFF and a lone carriage
                // return.
                Assert.Equal(new byte[] { 0x01, 0xFF, 0x0D }, server.Received);
                connection.Shutdown();
                Assert.True(Until(() => server.ClientCount == 0));
                Assert.False(connection.Connected);
            }
        }

        [Fact]
        public void EventLogGoesToTheDayFolderUnderTheTwentyFourHourClock()
        {
            StartLobby();
            var config = CommonModel.Instance.ReadPortConfig();
            // Log level 2 turns the event log on for the next PayCoinLog that is created.
            config.Log = 2;
            CommonModel.Instance.WritePortConfig(config);
            var before = DateTime.Now;
            var log = new GameObject("PayCoinLog").AddComponent<PayCoinLog>();
            Engine.Step(0.02f);
            var after = DateTime.Now;
            // Application.Quit flushes and closes the log before its file is read.
            log.OnClick(4);
            Application.Quit();
            var file = Directory.GetFiles(Path.Combine(Config.FilePath, before.ToString("yyyy-MM-dd"))).Single();
            // The file is named by the HH.mm.ss time of creation, which may be the second before
            // or after the step, so both names are accepted.
            var names = new[] { before, after }.Select(t => t.ToString("HH.mm.ss") + ".log");
            Assert.Contains(Path.GetFileName(file), names);
            var lines = File.ReadAllLines(file);
            Assert.Equal(3, lines.Length);
            // OnClick(4) is written on the second of three lines, with the id shown as 5.
            Assert.EndsWith("点击id：5", lines[1]);

            // A fresh start has the default setting (Log 0): nothing is written.
            StartLobby();
            new GameObject("PayCoinLog").AddComponent<PayCoinLog>();
            Engine.Step(0.02f);
            Assert.False(Directory.Exists(Path.Combine(Config.FilePath, before.ToString("yyyy-MM-dd"))));
        }

        [Fact]
        public void NativeDetectorsHandMovingPointsToTheCallback()
        {
            NativeDetectors.Install();
            var seen = new List<(int dev, int x, int y)>();
            ExternalCall.pCallbackDetectedMoving callback = points =>
                seen.AddRange(Host.DevicesScene.Points(points).Select(p => (points.devId, p.x, p.y)));
            Assert.Equal(0, ExternalCall.wh_kem_OpenRadarDetectMove(1, callback));
            Assert.Equal(0, ExternalCall.wh_kem_SetRadarDetectArg(1, 0, 0, 100, 0, 100, 80, 0, 80, 1024, 768));
            // The area is stored as the ten values passed in: four corner points, then the 1024 ×
            // 768 size.
            Assert.Equal(new[] { 0, 0, 100, 0, 100, 80, 0, 80, 1024, 768 }, NativeDetectors.Area(NativeDetectors.Radar, 1));
            // Of the two points, (10, 20) lies inside the 100 × 80 area and (2000, 5) does not, so
            // Detect counts 1 and only (1, 10, 20) reaches the callback.
            Assert.Equal(1, NativeDetectors.Detect(NativeDetectors.Radar, 1, (10, 20), (2000, 5)));
            Assert.Equal(new[] { (1, 10, 20) }, seen);
            Assert.Equal(0, ExternalCall.wh_kem_CloseRadarDetectMove(1));
            // Once the radar device is closed, Detect returns -1.
            Assert.Equal(-1, NativeDetectors.Detect(NativeDetectors.Radar, 1, (10, 20)));
            // The IR camera is its own library: opening it does not open the radar's device.
            Assert.Equal(0, ExternalCall.wh_kem_OpenIrCamDetectMove(1, callback));
            // Only the IR camera is open, so setting radar arguments on device 1 fails with -1.
            Assert.Equal(-1, ExternalCall.wh_kem_SetRadarDetectArg(1, 0, 0, 1, 0, 1, 1, 0, 1, 10, 10));
            Assert.Equal(0, ExternalCall.wh_kem_CloseIrCamDetectMove(1));
            // Keeps the delegate alive until the native side has stopped using it, so it is not
            // collected mid-test.
            GC.KeepAlive(callback);
        }

        [Fact]
        public void SelectorOverlayIsMadeOnceBehindTheCanvasThenHiddenAndShown()
        {
            StartLobby();
            var canvas = new GameObject("Canvas").AddComponent<Canvas>();
            new GameObject("Top").transform.SetParent(canvas.transform, false);
            var prefab = new GameObject("VideoSelector");
            var selector = new GameObject("Selector").AddComponent<AndroidCallSelector>();
            selector.SelectorRootCanvas = canvas;
            selector.VideoSelectorPrefab = prefab;
            selector.CallSelector("");
            var overlay = canvas.transform.GetChild(0).gameObject;
            // The overlay is made from the prefab as the canvas's first child, behind Top, and its
            // name starts with the prefab's name.
            Assert.StartsWith("VideoSelector", overlay.name);
            selector.CloseSelector("");
            Assert.False(overlay.activeSelf);
            selector.CallSelector("");
            Assert.True(overlay.activeSelf);
            // The second CallSelector shows the same overlay again, so the canvas still has only
            // the overlay and Top.
            Assert.Equal(2, canvas.transform.childCount);
        }
    }
}
