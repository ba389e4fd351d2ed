// Stand-in for the line server that the program's DorvibexTcpConnection talks to; not the real
// server. It listens on 127.0.0.1, sends the lines a test or the host gives it as UTF-8 ending in
// CRLF, and keeps the bytes the program writes.
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace StubServer
{
    public class LineServer : LoopbackPeer
    {
        private readonly List<byte> received = new List<byte>();

        public LineServer(int port = 0) : base(port) { }

        public LineServer Start()
        {
            Listen();
            return this;
        }

        /// <summary>Bytes the clients wrote, in order.</summary>
        public byte[] Received { get { lock (received) return received.ToArray(); } }

        /// <summary>Sends one line (CRLF added) to every connected client.</summary>
        public void SendLine(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text + "\r\n");
            foreach (var client in Clients()) Write(client, bytes);
        }

        protected override void Serve(TcpClient client, Stream stream)
        {
            var buffer = new byte[256];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                lock (received) for (int i = 0; i < read; i++) received.Add(buffer[i]);
            }
        }
    }
}
