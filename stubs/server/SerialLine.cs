// Stand-in for a serial cable between the PC and a device: a pty pair made by Debian's socat. Not a
// real line: the program opens one end under the name it builds, the stand-in device the other.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace StubServer
{
    /// <summary>
    /// A socat pty pair. The program's end is a link at ProgramEnd (the program opens it by the name
    /// it builds, relative to its working folder); the device's end (ProgramEnd + ".device") is read
    /// on a thread and each byte handed to Received.
    /// </summary>
    public abstract class SerialLine : IDisposable
    {
        readonly Process socat;
        readonly SerialPort port;
        readonly Thread reader;
        volatile bool running = true;

        public string ProgramEnd { get; }

        protected SerialLine(string programEnd)
        {
            ProgramEnd = Path.GetFullPath(programEnd);
            string deviceEnd = ProgramEnd + ".device";
            socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={ProgramEnd} pty,raw,echo=0,link={deviceEnd}") { UseShellExecute = false });
            var until = DateTime.UtcNow.AddSeconds(5);
            while (!File.Exists(ProgramEnd) || !File.Exists(deviceEnd))
            {
                if (socat.HasExited || DateTime.UtcNow > until) throw new InvalidOperationException("socat made no pty pair at " + ProgramEnd);
                Thread.Sleep(10);
            }
            port = new SerialPort(deviceEnd, 9600) { ReadTimeout = 50 };
            port.Open();
            reader = new Thread(Read) { IsBackground = true, Name = GetType().Name };
            reader.Start();
        }

        void Read()
        {
            var buffer = new byte[256];
            while (running)
            {
                int count;
                try
                {
                    count = port.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    continue;
                }
                catch (Exception) when (running)
                {
                    Thread.Sleep(10);
                    continue;
                }
                catch (Exception)
                {
                    break;
                }
                for (int i = 0; i < count; i++) Received(buffer[i]);
            }
        }

        /// <summary>One byte from the program, on the line's reader thread.</summary>
        protected abstract void Received(byte b);

        /// <summary>Bytes to the program.</summary>
        public void Write(params byte[] bytes)
        {
            lock (port) port.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            running = false;
            reader.Join(2000);
            try { port.Close(); } catch (IOException) { }
            try { socat.Kill(); socat.WaitForExit(2000); } catch (InvalidOperationException) { }
            File.Delete(ProgramEnd);
            File.Delete(ProgramEnd + ".device");
        }
    }
}
