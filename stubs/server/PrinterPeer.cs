// Stand-in for the ticket printer on the network that the program's PrinterSocketConnection and
// PrinterCommand talk to; not a printer. It listens on 127.0.0.1 and takes the ASCII commands as
// the program sends them, one command a write with nothing added: feed "d=<n>", close "0" / open
// "1", reset "Z", battery factor "K66<v>" and its query "J", paper left "M<hex>", head "H<v>",
// level "S<n>". It keeps their effect, answers the battery-factor query with the factor it holds
// (one status byte), and sends the status bytes a test or the host gives it, as the printer reports
// paper, door or battery.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace StubServer
{
    public class PrinterPeer : LoopbackPeer
    {
        private readonly List<string> commands = new List<string>();

        public PrinterPeer(int port = 0) : base(port) { }

        public PrinterPeer Start()
        {
            Listen();
            return this;
        }

        /// <summary>Commands received, in order, as text.</summary>
        public string[] Commands { get { lock (commands) return commands.ToArray(); } }

        public bool IsOpen { get; private set; }
        public int Fed { get; private set; }
        public int BatteryFactor { get; private set; }
        public int PaperLeftAsked { get; private set; }
        public int Head { get; private set; }
        public int Level { get; private set; }

        /// <summary>Sends a status byte to every connected client.</summary>
        public void SendStatus(byte status)
        {
            foreach (var client in Clients()) Write(client, new[] { status });
        }

        protected override void Serve(TcpClient client, Stream stream)
        {
            var buffer = new byte[256];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                var command = Encoding.ASCII.GetString(buffer, 0, read);
                lock (commands) commands.Add(command);
                if (command == "J") Write(client, new[] { (byte)BatteryFactor });
                else Apply(command);
            }
        }

        /// <summary>A command the printer does not know, or with a bad number, changes nothing.</summary>
        private void Apply(string command)
        {
            int n;
            switch (command[0])
            {
                case '0': IsOpen = false; break;
                case '1': IsOpen = true; break;
                case 'Z': IsOpen = false; Fed = 0; BatteryFactor = 0; Head = 0; Level = 0; break;
                case 'd': if (command.StartsWith("d=") && int.TryParse(command.Substring(2), out n)) Fed += n; break;
                case 'K': if (command.StartsWith("K66") && int.TryParse(command.Substring(3), out n)) BatteryFactor = n; break;
                case 'M': if (int.TryParse(command.Substring(1), NumberStyles.HexNumber, null, out n)) PaperLeftAsked = n; break;
                case 'H': if (int.TryParse(command.Substring(1), out n)) Head = n; break;
                case 'S': if (int.TryParse(command.Substring(1), out n)) Level = n; break;
            }
        }
    }
}
