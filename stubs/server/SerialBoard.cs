// Stand-in for the cabinet's serial board (the cabinet's MCU: keys, version, shutdown time, rental
// list, power relay), speaking its old and its VALLALIN protocol. Not the real board: it sends the
// frames a test or run asks for, answers the program's version query, and keeps and checks every
// frame the program sends back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace StubServer
{
    public enum BoardProtocol
    {
        /// <summary>The old protocol: AA LEN 02 PID DATA XOR DD, key frames D3 B7 LEN CMD DATA XOR.</summary>
        Old,
        /// <summary>The old protocol over the CJ wiring: every byte after a channel byte, A2 for AA frames, A1 for the rest.</summary>
        OldCJ,
        /// <summary>VALLALIN: AA Lc DES(CODE n PAYLOAD SUM16) SUM16 AB.</summary>
        Vallalin,
    }

    /// <summary>A frame from the program: its PID, key command or VALLALIN code, and its data.</summary>
    public class BoardFrame
    {
        public byte Code;
        public byte[] Data;

        public override string ToString()
        {
            return Code.ToString("X2") + " [" + BitConverter.ToString(Data) + "]";
        }
    }

    public class SerialBoard : SerialLine
    {
        /// <summary>The VALLALIN key: the source's placeholder, first 8 bytes for DES key and iv.</summary>
        public static readonly byte[] Key = Encoding.ASCII.GetBytes("YOUR_SERIAL_KEY").Take(8).ToArray();

        readonly BoardProtocol protocol;
        readonly List<BoardFrame> replies = new List<BoardFrame>();
        readonly List<BoardFrame> keyCommands = new List<BoardFrame>();
        readonly List<byte[]> relays = new List<byte[]>();
        // One stream per CJ channel (A1, A2); without CJ everything is in the first.
        readonly List<byte>[] streams = { new List<byte>(), new List<byte>() };
        int channel = -1;
        int badFrames;

        public string Version = "V2.1";

        public SerialBoard(string programEnd, BoardProtocol protocol = BoardProtocol.Old) : base(programEnd)
        {
            this.protocol = protocol;
        }

        /// <summary>Old-protocol frames (PID, data) or VALLALIN messages (code, payload) from the program.</summary>
        public BoardFrame[] Replies { get { lock (replies) return replies.ToArray(); } }
        /// <summary>Key board commands (D5 B9 LEN CMD DATA XOR) from the program.</summary>
        public BoardFrame[] KeyCommands { get { lock (replies) return keyCommands.ToArray(); } }
        /// <summary>Relay frames (A0 relay state sum) the program sends through the board.</summary>
        public byte[][] Relays { get { lock (replies) return relays.ToArray(); } }
        /// <summary>Frames from the program that failed their checks.</summary>
        public int BadFrames { get { lock (replies) return badFrames; } }

        /// <summary>An old-protocol frame (PID, data) or a VALLALIN message (code, payload) to the program.</summary>
        public void Send(byte code, params byte[] data)
        {
            if (protocol == BoardProtocol.Vallalin)
            {
                Write(Outer(Encrypt(Inner(code, data))));
                return;
            }
            var frame = new List<byte> { 0xAA, (byte)(data.Length + 3), 0x02, code };
            frame.AddRange(data);
            frame.Add(Xor(frame, 1, frame.Count));
            frame.Add(0xDD);
            WireOut(frame, 0xA2);
        }

        /// <summary>A key frame D3 B7 LEN CMD DATA XOR (LEN counts the whole frame).</summary>
        public void SendKey(byte command, params byte[] data)
        {
            var frame = new List<byte> { 0xD3, 0xB7, (byte)(data.Length + 5), command };
            frame.AddRange(data);
            frame.Add(Xor(frame, 0, frame.Count));
            WireOut(frame, 0xA1);
        }

        void WireOut(List<byte> frame, byte cjChannel)
        {
            Write(protocol == BoardProtocol.OldCJ ? frame.SelectMany(b => new[] { cjChannel, b }).ToArray() : frame.ToArray());
        }

        protected override void Received(byte b)
        {
            if (protocol == BoardProtocol.OldCJ && channel < 0)
            {
                if (b == 0xA1 || b == 0xA2) channel = b - 0xA1;
                return;
            }
            var stream = streams[Math.Max(channel, 0)];
            channel = -1;
            stream.Add(b);
            Parse(stream);
        }

        void Parse(List<byte> s)
        {
            byte head = s[0];
            if (head != 0xAA && head != 0xD5 && head != 0xA0)
            {
                s.Clear();
                return;
            }
            int size = head == 0xA0 ? 4 : s.Count < 3 ? int.MaxValue
                : head == 0xD5 ? s[2] : protocol == BoardProtocol.Vallalin ? s[1] + 5 : s[1] + 3;
            if (s.Count < size) return;
            byte[] frame = s.ToArray();
            s.Clear();
            lock (replies)
            {
                if (head == 0xA0)
                {
                    if ((byte)(frame[0] + frame[1] + frame[2]) == frame[3]) relays.Add(frame);
                    else badFrames++;
                }
                else if (head == 0xD5)
                {
                    if (frame[1] == 0xB9 && Xor(frame, 0, size - 1) == frame[size - 1]) keyCommands.Add(new BoardFrame { Code = frame[3], Data = frame.Skip(4).Take(size - 5).ToArray() });
                    else badFrames++;
                }
                else if (protocol == BoardProtocol.Vallalin)
                {
                    BoardFrame message = FromOuter(frame);
                    if (message != null) replies.Add(message);
                    else badFrames++;
                }
                else if (frame[2] == 0x02 && frame[size - 1] == 0xDD && Xor(frame, 1, size - 2) == frame[size - 2])
                {
                    replies.Add(new BoardFrame { Code = frame[3], Data = frame.Skip(4).Take(size - 6).ToArray() });
                    // The program's version query: the board answers with its version text.
                    if (frame[3] == 0x10) Send(0x10, Encoding.ASCII.GetBytes(Version));
                }
                else badFrames++;
            }
        }

        static byte Xor(IList<byte> bytes, int from, int to)
        {
            byte x = 0;
            for (int i = from; i < to; i++) x ^= bytes[i];
            return x;
        }

        static ushort Sum(IEnumerable<byte> bytes)
        {
            return (ushort)bytes.Sum(b => b);
        }

        static byte[] Inner(byte code, byte[] payload)
        {
            var inner = new List<byte> { code, (byte)payload.Length };
            inner.AddRange(payload);
            inner.AddRange(BitConverter.GetBytes(Sum(inner)));
            return inner.ToArray();
        }

        static byte[] Outer(byte[] cipher)
        {
            var outer = new List<byte> { 0xAA, (byte)cipher.Length };
            outer.AddRange(cipher);
            outer.AddRange(BitConverter.GetBytes(Sum(outer.Skip(1))));
            outer.Add(0xAB);
            return outer.ToArray();
        }

        static BoardFrame FromOuter(byte[] frame)
        {
            int length = frame[1];
            if (frame[frame.Length - 1] != 0xAB || BitConverter.ToUInt16(frame, length + 2) != Sum(frame.Skip(1).Take(length + 1))) return null;
            byte[] inner;
            try
            {
                inner = Decrypt(frame.Skip(2).Take(length).ToArray());
            }
            catch (CryptographicException)
            {
                return null;
            }
            int n = inner.Length - 2;
            if (n < 2 || BitConverter.ToUInt16(inner, n) != Sum(inner.Take(n))) return null;
            return new BoardFrame { Code = inner[0], Data = inner.Skip(2).Take(n - 2).ToArray() };
        }

        static byte[] Encrypt(byte[] data)
        {
            using (var des = DES.Create()) return des.CreateEncryptor(Key, Key).TransformFinalBlock(data, 0, data.Length);
        }

        static byte[] Decrypt(byte[] data)
        {
            using (var des = DES.Create()) return des.CreateDecryptor(Key, Key).TransformFinalBlock(data, 0, data.Length);
        }
    }
}
