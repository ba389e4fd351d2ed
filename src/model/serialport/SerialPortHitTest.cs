using UnityEngine;

namespace model.serialport
{
    /// <summary>
    /// Watches the serial module's link: Test runs for every frame the controller receives (also
    /// ones that fail their checks) and records that the module answered, and when.
    /// </summary>
    public class SerialPortHitTest
    {
        private static SerialPortHitTest _ins;

        public static SerialPortHitTest Instance
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new SerialPortHitTest();
                }
                return _ins;
            }
        }

        public int FrameCount { get; private set; }

        public float LastFrameTime { get; private set; } = -1f;

        public void Test()
        {
            FrameCount++;
            LastFrameTime = Time.realtimeSinceStartup;
        }
    }
}
