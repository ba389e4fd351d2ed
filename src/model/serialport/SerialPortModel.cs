using System.Collections.Generic;
using common;

namespace model.serialport
{
    /// <summary>
    /// The sensor lights the serial module reports as entered (lit) or left. Each change is kept
    /// and announced, SENSOR_ENTER or SENSOR_LEAVE, with its index in LastSensorIndex.
    /// </summary>
    public class SerialPortModel : ModelBase
    {
        public const string SENSOR_ENTER = "SerialPortModel.SENSOR_ENTER";
        public const string SENSOR_LEAVE = "SerialPortModel.SENSOR_LEAVE";

        private static SerialPortModel _ins;
        private readonly HashSet<int> _sensorsOn = new HashSet<int>();

        public static SerialPortModel Instance
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new SerialPortModel();
                }
                return _ins;
            }
        }

        public int LastSensorIndex { get; private set; } = -1;

        public bool IsSensorOn(int index)
        {
            return _sensorsOn.Contains(index);
        }

        public void EventSensorEnter(int index)
        {
            _sensorsOn.Add(index);
            LastSensorIndex = index;
            Event(SENSOR_ENTER);
        }

        public void EventSensorLeave(int index)
        {
            _sensorsOn.Remove(index);
            LastSensorIndex = index;
            Event(SENSOR_LEAVE);
        }
    }
}
