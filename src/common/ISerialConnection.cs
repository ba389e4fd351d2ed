namespace common
{
    /// <summary>
    /// 串口连接
    /// </summary>
    public interface ISerialConnection
    {
        bool isOpen { get; }
        void Open();
        void Close();
        void Flush();
        void Write(byte[] data);
        /// <summary>
        /// Try pattern: check the return value before using data.
        /// </summary>
        bool TryRead(out byte[] data);
    }
}
