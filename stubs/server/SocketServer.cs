// Stand-in for the game's protobuf socket server (the peer of src/common/SocketConnection); not
// the real thing. It speaks the same frames on loopback and answers the login and role messages
// (1001-1004, 1098, 9001) from the request and from the roles a test signs up (AddRole): no role
// is known until then, so every login is refused with an error code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using proto;

namespace StubServer
{
    public class SocketServer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly Dictionary<string, p_role_info> roles = new Dictionary<string, p_role_info>();

        public string Host { get { return IPAddress.Loopback.ToString(); } }
        public int Port { get; private set; }

        /// <summary>Seconds each reply waits before it is sent, as a slow server would.</summary>
        public float ReplyDelay { get; set; }

        public SocketServer Start()
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
            return this;
        }

        /// <summary>Signs a role up under its login code (also its machine code for 1002).</summary>
        public p_role_info AddRole(string code, uint roleId, string nick, uint gold = 0, uint diamond = 0)
        {
            var info = new p_role_info { role_id = roleId, nick_name = nick, icon = "", gold = gold, diamond = diamond, openid = code, free_fish_num = 0 };
            lock (roles) roles[code] = info;
            return info;
        }

        /// <summary>Sends a frame of the server's own to every connected client (client id 0).</summary>
        public void Push(int msgId, int errorCode, byte[] body)
        {
            foreach (var client in Clients()) Send(client, msgId, errorCode, 0, body);
        }

        /// <summary>Closes every connection, as a server that goes away.</summary>
        public void DropClients()
        {
            foreach (var client in Clients())
            {
                lock (clients) clients.Remove(client);
                client.Close();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            DropClients();
        }

        private TcpClient[] Clients()
        {
            lock (clients) return clients.ToArray();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    lock (clients) clients.Add(client);
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        /// <summary>Request: u16 bodyLen | u8 flag | i32 clientId | u16 msgId, then the body.</summary>
        private void Serve(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                var head = new byte[9];
                while (ReadFully(stream, head))
                {
                    var body = new byte[BitConverter.ToUInt16(head, 0)];
                    if (!ReadFully(stream, body)) break;
                    int clientId = BitConverter.ToInt32(head, 3);
                    int msgId = BitConverter.ToUInt16(head, 7);
                    if (ReplyDelay > 0) Thread.Sleep(TimeSpan.FromSeconds(ReplyDelay));
                    int error;
                    byte[] reply;
                    try
                    {
                        reply = Answer(msgId, body, out error);
                    }
                    catch (ProtoBuf.ProtoException)
                    {
                        reply = null;
                        error = ErrorCodeType.ARGS_PARSE_ERROR;
                    }
                    // An error reply has no body.
                    Send(client, msgId, error, clientId, error == 0 ? reply : null);
                }
            }
            catch (Exception)
            {
                // the connection went away
            }
            lock (clients) clients.Remove(client);
            client.Close();
        }

        private byte[] Answer(int msgId, byte[] body, out int error)
        {
            error = 0;
            p_role_info info;
            switch (msgId)
            {
                case 1001:
                    var login = Parse<m_1001_tos>(body);
                    if (!TryRole(login.code, out info)) break;
                    return Encode(new m_1001_toc { info = info, id = login.machine_id });
                case 1002:
                    var byMachine = Parse<m_1002_tos>(body);
                    if (!TryRole(byMachine.machine_code, out info)) break;
                    return Encode(new m_1002_toc { info = info, id = 0 });
                case 1003:
                    var ask = Parse<m_1003_tos>(body);
                    info = FindRole(r => r.role_id == ask.role_id);
                    if (info == null)
                    {
                        error = ErrorCodeType.INVALID_ARGS;
                        return null;
                    }
                    return Encode(new m_1003_toc { info = info, id = ask.id });
                case 1004:
                    var again = Parse<m_1004_tos>(body);
                    if (!TryRole(again.code, out info)) break;
                    return Encode(new m_1004_toc { info = info, id = again.machine_id });
                case 1098:
                    return Encode(new m_1098_toc());
                case 9001:
                    var search = Parse<m_9001_tos>(body);
                    var found = new m_9001_toc { result = 0, error_info = new byte[0], search_nick = search.search_nick, client_type = search.client_type };
                    lock (roles)
                        foreach (var role in roles.Values)
                            if (role.nick_name.Contains(search.search_nick ?? ""))
                                found.player_list.Add(new p_player { game_nick = role.nick_name, uuid = role.openid, rank_title = "", sns_nick = role.nick_name, logo_url = role.icon, icon_id = 0, gametoken = new byte[0] });
                    return Encode(found);
                default:
                    error = ErrorCodeType.OPERATION_NOT_FOUND;
                    return null;
            }
            // A login with a code that no role was signed up under.
            error = ErrorCodeType.VERIFY_ERROR;
            return null;
        }

        private bool TryRole(string code, out p_role_info info)
        {
            lock (roles) return roles.TryGetValue(code ?? "", out info);
        }

        private p_role_info FindRole(Predicate<p_role_info> match)
        {
            lock (roles)
                foreach (var role in roles.Values)
                    if (match(role)) return role;
            return null;
        }

        private static T Parse<T>(byte[] body)
        {
            return ProtoBuf.Serializer.Deserialize<T>(new MemoryStream(body));
        }

        private static byte[] Encode<T>(T msg)
        {
            var stream = new MemoryStream();
            ProtoBuf.Serializer.Serialize(stream, msg);
            return stream.ToArray();
        }

        /// <summary>Reply: u16 errorCode | u16 bodyLen | u8 flag | i32 clientId | u16 msgId, then the body.</summary>
        private static void Send(TcpClient client, int msgId, int errorCode, int clientId, byte[] body)
        {
            body = body ?? new byte[0];
            var frame = new byte[11 + body.Length];
            BitConverter.GetBytes((ushort)errorCode).CopyTo(frame, 0);
            BitConverter.GetBytes((ushort)body.Length).CopyTo(frame, 2);
            BitConverter.GetBytes(clientId).CopyTo(frame, 5);
            BitConverter.GetBytes((ushort)msgId).CopyTo(frame, 9);
            body.CopyTo(frame, 11);
            try
            {
                lock (client) client.GetStream().Write(frame, 0, frame.Length);
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        private static bool ReadFully(Stream stream, byte[] buffer)
        {
            int read = 0;
            while (read < buffer.Length)
            {
                int n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0) return false;
                read += n;
            }
            return true;
        }
    }
}
