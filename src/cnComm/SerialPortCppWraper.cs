using System;
using System.IO;
using System.Threading.Tasks;

namespace cnComm
{
    /// <summary>
    /// The program's serial port wrapper, over System.IO.Ports (it stood over a native cnComm
    /// library before). The port is opened under the name the caller builds. Read waits at most
    /// ReadWait ms and returns 0 when no byte came, so the callers' poll loops stay idle.
    /// </summary>
    public class SerialPortCppWraper
    {
        private const int ReadWait = 20;
        private const int WriteWait = 500;
        private const int CloseWait = 500;
        private readonly string _portName;
        private readonly int _baudRate;
        private readonly Parity _parity;
        private readonly StopBits _stopBits;
        private System.IO.Ports.SerialPort _port;
        // Set when the line is gone under an open port (an unplugged adapter, a pty whose far end
        // ended): isOpen turns false, so the callers' retries open it again.
        private bool _lost;

        /// <summary>
        /// The callers pass no data bits; every link runs 8 data bits. The cnComm enums have the
        /// System.IO.Ports numbers, so they are cast.
        /// </summary>
        public SerialPortCppWraper(string portName, int baudRate, Parity parity, StopBits stopBits)
        {
            _portName = portName;
            _baudRate = baudRate;
            _parity = parity;
            _stopBits = stopBits;
            _port = NewPort();
        }

        private System.IO.Ports.SerialPort NewPort()
        {
            var port = new System.IO.Ports.SerialPort(_portName, _baudRate, (System.IO.Ports.Parity)_parity, 8, (System.IO.Ports.StopBits)_stopBits);
            port.ReadTimeout = ReadWait;
            port.WriteTimeout = WriteWait;
            return port;
        }

        public bool isOpen
        {
            get { return _port.IsOpen && !_lost; }
        }

        /// <summary>
        /// Throws when the port can't be opened; the callers catch that and try again later.
        /// </summary>
        public void SerialOpen()
        {
            if (_lost)
            {
                SerialClose();
            }
            if (!_port.IsOpen)
            {
                _port.Open();
            }
        }

        /// <summary>
        /// On a line whose far end has gone, SerialPort.Close can block for good: the caller waits
        /// at most CloseWait ms, and the next open uses a fresh port.
        /// </summary>
        public void SerialClose()
        {
            System.IO.Ports.SerialPort port = _port;
            _port = NewPort();
            _lost = false;
            if (port.IsOpen)
            {
                Task.Run(() => port.Close()).Wait(CloseWait);
            }
        }

        /// <summary>
        /// Reads at most count bytes into the start of buffer and returns how many came: 0 when
        /// the port is closed or lost or nothing arrived within ReadWait ms.
        /// </summary>
        public int Read(byte[] buffer, int count)
        {
            System.IO.Ports.SerialPort port = _port;
            if (!port.IsOpen || _lost)
            {
                return 0;
            }
            try
            {
                return port.Read(buffer, 0, Math.Min(count, buffer.Length));
            }
            catch (TimeoutException)
            {
                return 0;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                _lost = port == _port;
                return 0;
            }
        }

        /// <summary>
        /// Throws when the port is closed or the bytes can't go out within WriteWait ms.
        /// </summary>
        public void Write(byte[] data)
        {
            _port.Write(data, 0, data.Length);
        }
    }
}
