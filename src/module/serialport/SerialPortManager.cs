/*
 * Callback types the serial port module raises for key up, key down, click and command events.
 */
using cnComm;
using component;
using System;
using common;
namespace module.serialport
{
    /// <summary>
    /// 串口模块的回调
    /// </summary>
    /// <param name="keycode"></param>
    public delegate void OnSerialPortKeyUpHandler(int keycode);
    /// <summary>
    /// Key up and key down pass an int key code, while the once-click and interval handlers receive
    /// a SerialPortCommand.
    /// </summary>
    public delegate void OnSerialPortKeyDownHandler(int keycode);
    public delegate void OnSerialPortOnceClickHandler(SerialPortCommand command);
    public delegate void OnSerialPortIntervalKeyDownHandler(SerialPortCommand command);
    /// <summary>
    /// 模块发回的命令标准键报文
    /// </summary>
    public delegate void OnSerialPortClickHandler(Int32 keycode);
}
