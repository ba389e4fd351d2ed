/*
 * Serial connection contract: connect, write bytes, read into an out array with a bool result,
 * shut down and dispose.
 */
namespace common
{
    /// <summary>
    /// 串口连接
    /// </summary>
    public interface ISerialConnection
    {
        bool isConnected { get; }
        void connect();
        void shutdown();
        void dispose();
        void write(byte[] data);
        bool read(out byte[] data);
    }
}
