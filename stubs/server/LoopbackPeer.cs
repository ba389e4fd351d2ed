// Shared part of the peripheral stand-ins (hit-test camera service, ticket printer, line server):
// a TCP listener on 127.0.0.1 that serves each client on a thread of its own. Not a device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace StubServer
{
    public abstract class LoopbackPeer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();

        protected LoopbackPeer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        }

        public string Host { get { return IPAddress.Loopback.ToString(); } }
        public int Port { get; private set; }

        /// <summary>Clients connected now.</summary>
        public int ClientCount { get { lock (clients) return clients.Count; } }

        /// <summary>Clients accepted since the start.</summary>
        public int Accepted { get; private set; }

        protected void Listen()
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>Closes every connection, as a device that goes away (it keeps listening).</summary>
        public void DropClients()
        {
            foreach (var client in Clients()) Drop(client);
        }

        public void Dispose()
        {
            listener.Stop();
            DropClients();
        }

        protected TcpClient[] Clients()
        {
            lock (clients) return clients.ToArray();
        }

        protected void Drop(TcpClient client)
        {
            lock (clients) clients.Remove(client);
            client.Close();
        }

        /// <summary>Writes to one client; a client that is gone is dropped.</summary>
        protected void Write(TcpClient client, byte[] bytes)
        {
            try
            {
                lock (client) client.GetStream().Write(bytes, 0, bytes.Length);
            }
            catch (Exception)
            {
                Drop(client);
            }
        }

        /// <summary>Serves one client until it closes; runs on the client's own thread.</summary>
        protected abstract void Serve(TcpClient client, Stream stream);

        /// <summary>Reads exactly n bytes; false when the stream ended first.</summary>
        protected static bool ReadExactly(Stream stream, byte[] buffer, int n)
        {
            int read = 0;
            while (read < n)
            {
                int got = stream.Read(buffer, read, n - read);
                if (got <= 0) return false;
                read += got;
            }
            return true;
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    lock (clients) { clients.Add(client); Accepted++; }
                    new Thread(() => Run(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        private void Run(TcpClient client)
        {
            try
            {
                Serve(client, client.GetStream());
            }
            catch (Exception)
            {
                // the connection was closed by either side
            }
            Drop(client);
        }
    }
}
