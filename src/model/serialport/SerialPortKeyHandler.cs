using module.serialport;

namespace model.serialport
{
    /// <summary>
    /// Key events from the serial module. The controller calls OnSingleKeyClick with the 1-based
    /// key number for each click of a held key (first at 0.5 s, then every 0.1 s); a view sets it.
    /// </summary>
    public class SerialPortKeyHandler
    {
        private static SerialPortKeyHandler _ins;

        public OnSerialPortClickHandler OnSingleKeyClick;

        public static SerialPortKeyHandler Instance
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new SerialPortKeyHandler();
                }
                return _ins;
            }
        }
    }
}
