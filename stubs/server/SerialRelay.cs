// Stand-in for the top-up (coin/bill) relay board on its own serial line. Not the real board: it
// switches on the frames it is sent and echoes each one, which is how the program learns that a
// command arrived.
using System.Collections.Generic;
using System.Linq;

namespace StubServer
{
    /// <summary>
    /// Takes 4-byte frames A0, relay, state (1 on, 0 off), sum of the three; bytes before A0 and
    /// frames with a wrong sum are dropped. Each good frame is kept, switches its relay and, while
    /// Answering, goes back to the program unchanged.
    /// </summary>
    public class SerialRelay : SerialLine
    {
        readonly List<byte> frame = new List<byte>();
        readonly List<byte[]> frames = new List<byte[]>();
        readonly Dictionary<int, bool> relays = new Dictionary<int, bool>();

        /// <summary>False: frames still switch the relay but nothing is echoed (a reply lost on the line).</summary>
        public volatile bool Answering = true;

        public SerialRelay(string programEnd) : base(programEnd)
        {
        }

        /// <summary>Every good frame received, oldest first.</summary>
        public byte[][] Frames
        {
            get { lock (frames) return frames.ToArray(); }
        }

        /// <summary>The relay's state: null before any command.</summary>
        public bool? IsOn(int relay = 1)
        {
            lock (frames) return relays.TryGetValue(relay, out bool on) ? on : (bool?)null;
        }

        protected override void Received(byte b)
        {
            if (frame.Count == 0 && b != 0xA0) return;
            frame.Add(b);
            if (frame.Count < 4) return;
            byte[] command = frame.ToArray();
            frame.Clear();
            if ((byte)(command[0] + command[1] + command[2]) != command[3]) return;
            lock (frames)
            {
                frames.Add(command);
                relays[command[1]] = command[2] == 1;
            }
            if (Answering) Write(command);
        }

        public static byte[] Command(bool on, int relay = 1)
        {
            var command = new byte[] { 0xA0, (byte)relay, (byte)(on ? 1 : 0), 0 };
            command[3] = (byte)(command.Take(3).Sum(x => x));
            return command;
        }
    }
}
