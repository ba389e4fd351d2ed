using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using common;
using model.login;
using model.serialport;
using module.login;
using module.role;
using module.serialport;
using StubServer;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The devices example (`-- devices`), for the clients that nothing in the program starts: the
    /// stand-in printer, line server, detector library and socket server on this machine, the
    /// program's own clients pointed at them and each used once, what came back printed, then the end;
    /// then the serial framings and the board's requests and lights that nothing makes, on socat lines.
    /// </summary>
    public static class DevicesScene
    {
        public static void Build()
        {
            // The server is started first so that its Host and Port can go into the settings
            // before the root object and its components are created below.
            var socket = new SocketServer().Start();
            var config = CommonModel.Instance.ReadPortConfig();
            config.SocketHost = socket.Host;
            config.SocketPort = socket.Port;
            // The event log writes from 2 up.
            config.Log = 2;
            CommonModel.Instance.WritePortConfig(config);
            SocketScene.Register();
            var root = new GameObject("Devices");
            root.AddComponent<Log>();
            root.AddComponent<AppRoot>();
            // The socket server is handed to Example, which disposes of it only after every step
            // in Start has finished.
            root.AddComponent<Example>().socket = socket;
        }

        static void Print(string line)
        {
            Debug.Log("[devices] " + line);
        }

        /// <summary>Waits on the player loop for the peers, which answer in real time (10 s at most).</summary>
        static IEnumerator Until(System.Func<bool> condition)
        {
            // A Stopwatch measures real seconds, so the 10-second cap holds however the frames are
            // stepped. The condition is checked before any frame is waited, so a condition that is
            // already true costs no frame.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition() && clock.Elapsed.TotalSeconds < 10) yield return null;
        }

        /// <summary>The points a detector's callback hands on.</summary>
        public static (int x, int y)[] Points(ExternalCall.detectAreaPoints points)
        {
            // The native struct gives two pointers, each to length ints. For example, length 2
            // with x {10,300} and y {20,400} gives (10,20),(300,400).
            var xs = new int[points.length];
            var ys = new int[points.length];
            // When the length is 0 the pointers are left untouched, and the result is an empty
            // array.
            if (points.length > 0)
            {
                Marshal.Copy(points.x, xs, 0, points.length);
                Marshal.Copy(points.y, ys, 0, points.length);
            }
            // The i-th x is paired with the i-th y.
            return xs.Select((x, i) => (x, ys[i])).ToArray();
        }

        static string Hex(byte[] bytes)
        {
            return StringUtils.ToHexString(bytes, " ");
        }

        /// <summary>A serial line whose device end keeps every byte the program sends.</summary>
        class Wire : SerialLine
        {
            /// <summary>
            /// Every access to the list takes its lock, so Bytes returns a snapshot copy that later
            /// bytes do not change.
            /// </summary>
            readonly List<byte> bytes = new List<byte>();

            public Wire(string programEnd) : base(programEnd)
            {
            }

            public byte[] Bytes { get { lock (bytes) return bytes.ToArray(); } }

            /// <summary>
            /// This is SerialLine's per-byte hook for the device end, and each byte is appended in
            /// the order it arrived.
            /// </summary>
            protected override void Received(byte b)
            {
                lock (bytes) bytes.Add(b);
            }
        }

        class Example : MonoBehaviour
        {
            public SocketServer socket;
            PrinterSocketConnection printer;

            void Update()
            {
                // The printer client is pumped once per frame only while Printer holds it. Printer
                // sets the field back to null after it closes the connection.
                if (printer != null) printer.update();
            }

            /// <summary>
            /// The steps run strictly in order. Detectors is synchronous, so it takes no frame. For
            /// each Framing call, the first array is what the device end sends and the second is
            /// what the program writes.
            /// </summary>
            IEnumerator Start()
            {
                yield return Printer();
                yield return Line();
                Detectors();
                yield return EventLog();
                yield return Socket();
                yield return Framing("SerialConnection", end => new SerialConnection(end, 9600, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One, 5),
                    new byte[] { 0xDA, 0xB7, 0x02, 0x01, 0x00 }, new byte[] { 0xDA, 0xB7, 0x01, 0x01 });
                yield return Framing("SerialConnectionCharge", end => new SerialConnectionCharge(end, 9600, cnComm.Parity.None, 8, cnComm.StopBits.One, 8),
                    new byte[] { 0x01, 0x06, 0x00, 0x01, 0x00, 0x01, 0x19, 0xCA }, new byte[] { 0x01, 0x06, 0x00, 0x02, 0x00, 0x00, 0x28, 0x0A });
                yield return Framing("SerialConnectionIOKey", end => new SerialConnectionIOKey(end, 9600, cnComm.Parity.None, 8, cnComm.StopBits.One, 4),
                    new byte[] { 0xDA, 0xB7, 0x03, 0x01 }, new byte[] { 0xDA, 0xB7, 0x07, 0x01, 0x00 });
                yield return Board();
                socket.Dispose();
                Application.Quit();
            }

            /// <summary>A ticket fed, the battery factor set and asked for; the status byte comes back.</summary>
            IEnumerator Printer()
            {
                using (var peer = new PrinterPeer().Start())
                {
                    printer = new PrinterSocketConnection();
                    printer.onPrinterReceive = (sender, status) => Print("printer status byte " + status);
                    printer.Connect(peer.Host, peer.Port);
                    yield return Until(() => printer.connected);
                    var commands = PrinterCommand.getInstance();
                    foreach (var command in new[] { commands.open, commands.getPaperFeedCommand(1), commands.setBattrayFactor(5), commands.queryBattrayFactor })
                    {
                        // The peer's command count is taken before each send. The wait ends once
                        // one more command is recorded, so each command goes out only after the
                        // one before it has been taken, or after 10 seconds.
                        int sent = peer.Commands.Length;
                        printer.SP_Send(command);
                        yield return Until(() => peer.Commands.Length > sent);
                    }
                    // The half-second pause gives status bytes that arrive late time to reach
                    // onPrinterReceive before the summary prints.
                    yield return new WaitForSeconds(0.5f);
                    Print("printer took " + string.Join(" ", peer.Commands) + "; tickets fed " + peer.Fed);
                    printer.ClosePrinterConnect();
                    printer = null;
                }
            }

            /// <summary>A line each way through the line client.</summary>
            IEnumerator Line()
            {
                using (var server = new LineServer().Start())
                {
                    // GetInstance returns the client's shared instance, and this step shuts it
                    // down at the end.
                    var line = DorvibexTcpConnection.GetInstance();
                    line.MessageInvocation = text => Print("line client received " + text.TrimEnd());
                    line.Connect(server.Host, server.Port);
                    yield return Until(() => line.Connected);
                    line.Write(System.Text.Encoding.UTF8.GetBytes("hello\r\n"));
                    server.SendLine("welcome");
                    // 7 is the byte length of "hello\r\n" in UTF-8, so the wait ends once the
                    // whole line has reached the server.
                    yield return Until(() => server.Received.Length >= 7);
                    yield return new WaitForSeconds(0.5f);
                    Print("line server received " + System.Text.Encoding.UTF8.GetString(server.Received).TrimEnd());
                    line.Shutdown();
                }
            }

            /// <summary>The radar opened over its area; the points it sees reach the callback.</summary>
            void Detectors()
            {
                NativeDetectors.Install();
                // The delegate is held in a local, and GC.KeepAlive keeps it alive until after the
                // close, so the native side is not left with a collected delegate while the radar
                // is open.
                ExternalCall.pCallbackDetectedMoving moved = points =>
                    Print("radar " + points.devId + " saw " + string.Join(" ", Points(points).Select(p => "(" + p.x + "," + p.y + ")")));
                Print("radar opened: " + ExternalCall.wh_kem_OpenRadarDetectMove(1, moved));
                ExternalCall.wh_kem_SetRadarDetectArg(1, 0, 0, 100, 0, 100, 80, 0, 80, 1024, 768);
                NativeDetectors.Detect(NativeDetectors.Radar, 1, (10, 20), (300, 400));
                ExternalCall.wh_kem_CloseRadarDetectMove(1);
                System.GC.KeepAlive(moved);
            }

            /// <summary>A click written to the event log's day folder.</summary>
            IEnumerator EventLog()
            {
                var log = new GameObject("PayCoinLog").AddComponent<PayCoinLog>();
                // One frame is waited so that the new component has started before the click.
                yield return null;
                log.OnClick(4);
                // The day folder is named by today's date, for example 2024-05-01 for the format
                // yyyy-MM-dd. The newest file by write time is taken, and its last line is
                // printed.
                var folder = Path.Combine(Config.FilePath, System.DateTime.Now.ToString("yyyy-MM-dd"));
                var file = Directory.GetFiles(folder).OrderBy(File.GetLastWriteTimeUtc).Last();
                Print("event log " + file + ": " + File.ReadLines(file).Last());
            }

            /// <summary>The socket login and search, whose answers land in the models.</summary>
            IEnumerator Socket()
            {
                yield return Until(() => LoginModel.instance().connected);
                LoginModuleController.Instance.Login("code-1", 1);
                // The wait ends on either an error code or role info, so a refused login is
                // printed as well.
                yield return Until(() => LoginModel.instance().errorCode != 0 || LoginModel.instance().roleInfo != null);
                Print("socket login: role " + (LoginModel.instance().roleInfo != null ? LoginModel.instance().roleInfo.nick_name : "none") + ", error code " + LoginModel.instance().errorCode);
                // found stays null until the search callback runs. A null player list counts as 0
                // players.
                int? found = null;
                RoleModuleController.Instance.SearchPlayers("Tom", 1, players => found = players != null ? players.Count : 0);
                yield return Until(() => found != null);
                Print("socket search found " + found + " players");
            }

            /// <summary>A framing on its own line: a stray byte then a frame read, a frame written.</summary>
            IEnumerator Framing(string name, System.Func<string, ISerialConnection> open, byte[] frame, byte[] written)
            {
                using (var line = new Wire(name))
                {
                    var connection = open(line.ProgramEnd);
                    connection.connect();
                    // The stray byte and the frame reach the program in a single write.
                    line.Write(new byte[] { 0x00 }.Concat(frame).ToArray());
                    byte[] read = null;
                    // read is polled once per frame until it reports a complete frame, and read
                    // then holds that frame.
                    yield return Until(() => connection.read(out read));
                    connection.write(written);
                    // The wait ends once the device end holds at least as many bytes as were
                    // written. The printed hex shows every byte it received.
                    yield return Until(() => line.Bytes.Length >= written.Length);
                    Print(name + " read " + Hex(read) + "; wrote " + Hex(line.Bytes));
                    connection.shutdown();
                }
            }

            /// <summary>
            /// The board's requests on its line, first in the old protocol, then in VALLALIN (the
            /// settings the program holds are switched, not written); then the lights' sensor
            /// events and the launcher's calls. HttpRequest is there for the QR code that
            /// continuing asks for and the version upload that the board's answer to 10 makes.
            /// </summary>
            IEnumerator Board()
            {
                string folder = Directory.GetCurrentDirectory();
                var config = CommonModel.Instance.ReadPortConfig();
                // The same controller serves both protocol passes and the light and launcher calls
                // after them.
                var controller = SerialPortModuleController.DEKA_Controller;
                using (var server = new GameServer(Path.Combine(folder, "server")).Start())
                {
                    config.ServerUrl = server.BaseUrl;
                    gameObject.AddComponent<HttpRequest>();
                    gameObject.AddComponent<SSERequest>();
                    SerialLauncher.Install(folder);
                    // Launcher calls are counted beforehand, so the final wait and print only see
                    // the calls this step adds.
                    int launched = SerialLauncher.Calls(folder).Length;
                    // The observer prints the sensor index for each enter and leave message.
                    new ModelMessageObserver(new[] { SerialPortModel.SENSOR_ENTER, SerialPortModel.SENSOR_LEAVE },
                        m => Print("sensor event " + m + " " + SerialPortModel.Instance.LastSensorIndex)).IsListening = true;
                    // The old protocol is selected by setting both flags on the in-memory
                    // settings, and they are cleared before the VALLALIN pass.
                    config.SerialUseOldProtocol = config.ConnectLYY1 = true;
                    yield return OnBoard(BoardProtocol.Old, 2, () => { controller.ReqWoken(); controller.ReqLogUpload(); });
                    config.SerialUseOldProtocol = config.ConnectLYY1 = false;
                    config.SerialUseVALLALIN = true;
                    yield return OnBoard(BoardProtocol.Vallalin, 3, () => { controller.ReqGameStart(); controller.ReqProcessOver(); controller.ResetContinueState(); controller.CancelContinueGame(); });
                    config.SerialUseVALLALIN = false;
                    controller.LightForLevel(5);
                    controller.LightListTiaoGanGame(4);
                    // The step waits until sensor 3 reads off before the continue and stop calls.
                    yield return Until(() => !SerialPortModel.Instance.IsSensorOn(3));
                    controller.ContinueGameProcessOnce();
                    controller.StopGameProcess();
                    // The continue call and the stop call are expected to add two launcher calls
                    // between them.
                    yield return Until(() => SerialLauncher.Calls(folder).Length >= launched + 2);
                    Print("launcher calls: " + string.Join(", ", SerialLauncher.Calls(folder).Skip(launched)));
                }
            }

            IEnumerator OnBoard(BoardProtocol protocol, int frames, System.Action calls)
            {
                // The board opens on the COM name built from the Port setting, before
                // TryRestartSerialPort, so the program's reopen finds it already there.
                using (var board = new SerialBoard("COM" + CommonModel.Instance.ReadPortConfig().Port, protocol))
                {
                    SerialPortModuleController.DEKA_Controller.TryRestartSerialPort();
                    calls();
                    // frames is the number of replies the board must record before the summary
                    // prints: Board passes 2 for the old protocol and 3 for VALLALIN.
                    yield return Until(() => board.Replies.Length >= frames);
                    yield return new WaitForSeconds(0.5f);
                    Print(protocol + " board received " + string.Join(", ", board.Replies.AsEnumerable()) + "; bad frames " + board.BadFrames);
                    // The program's serial port is shut before the using block disposes the board.
                    SerialPortUtils.Instance.shutdown();
                }
            }
        }
    }
}
