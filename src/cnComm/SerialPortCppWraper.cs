using System;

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
        private readonly System.IO.Ports.SerialPort _port;

        /// <summary>
        /// The callers pass no data bits; every link runs 8 data bits. The cnComm enums have the
        /// System.IO.Ports numbers, so they are cast.
        /// </summary>
        public SerialPortCppWraper(string portName, int baudRate, Parity parity, StopBits stopBits)
        {
            _port = new System.IO.Ports.SerialPort(portName, baudRate, (System.IO.Ports.Parity)parity, 8, (System.IO.Ports.StopBits)stopBits);
            _port.ReadTimeout = ReadWait;
        }

        public bool isOpen
        {
            get { return _port.IsOpen; }
        }

        /// <summary>
        /// Throws when the port can't be opened; the callers catch that and try again later.
        /// </summary>
        public void SerialOpen()
        {
            if (!_port.IsOpen)
            {
                _port.Open();
            }
        }

        public void SerialClose()
        {
            if (_port.IsOpen)
            {
                _port.Close();
            }
        }

        /// <summary>
        /// Reads at most count bytes into the start of buffer and returns how many came: 0 when
        /// the port is closed or nothing arrived within ReadWait ms.
        /// </summary>
        public int Read(byte[] buffer, int count)
        {
            if (!_port.IsOpen)
            {
                return 0;
            }
            try
            {
                return _port.Read(buffer, 0, Math.Min(count, buffer.Length));
            }
            catch (TimeoutException)
            {
                return 0;
            }
        }

        public void Write(byte[] data)
        {
            _port.Write(data, 0, data.Length);
        }
    }
}
