using System;
using System.IO;
using StubServer;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The serial area's part of the lobby: the top-up relay's port behaviour, and the stand-ins
    /// the settings call for in the program's working folder: launcher.exe (which the board's
    /// start/continue/stop calls run), the relay on the line the program opens when ChargePort is
    /// set, and the cabinet board on COM(Port) when a board protocol is set.
    /// </summary>
    public static class SerialScene
    {
        public static SerialRelay Relay { get; private set; }
        public static SerialBoard Board { get; private set; }

        public static void Build()
        {
            new GameObject("ChargeSerialPort").AddComponent<ChargeSerialPort>();
            string folder = Directory.GetCurrentDirectory();
            SerialLauncher.Install(folder);
            Relay?.Dispose();
            Board?.Dispose();
            Relay = null;
            Board = null;
            PortConfig config = CommonModel.Instance.ReadPortConfig();
            string relayPort = Path.Combine(folder, aa.a.gl() + config.ChargePort);
            if (config.ChargePort > 0 && !File.Exists(relayPort))
            {
                Relay = new SerialRelay(relayPort);
            }
            string boardPort = Path.Combine(folder, "COM" + config.Port);
            if ((config.SerialUseOldProtocol || config.SerialUseVALLALIN) && config.Port > 0 && !File.Exists(boardPort))
            {
                Board = new SerialBoard(boardPort, config.SerialUseVALLALIN ? BoardProtocol.Vallalin : config.ConnectCJ ? BoardProtocol.OldCJ : BoardProtocol.Old);
            }
            AppDomain.CurrentDomain.ProcessExit -= End;
            AppDomain.CurrentDomain.ProcessExit += End;
        }

        static void End(object sender, EventArgs e)
        {
            Relay?.Dispose();
            Board?.Dispose();
        }
    }
}
