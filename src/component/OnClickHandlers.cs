/*
 * Groups callback types: menu selection, panel display taking a ResourceLoadOption, and common
 * countdown, delayed call, socket, sound and RSA handlers.
 */
using System;

namespace component
{
    /// <param name="index"></param>
    /// <param name="option"></param>
    public delegate void OnMenuSelected (int index,MenuOption option );
}

/// <summary>
/// Declared outside any namespace, so it needs no using directive.
/// </summary>
public delegate void PanelDisplayExcutor(ResourceLoadOption option);

namespace common
{
    /// <summary>
    /// Countdown updates pass the remaining seconds as a float.
    /// </summary>
    public delegate void CountdownUpdateHandler(float remainSeconds);
    public delegate void CountdownOverHandler();
    public delegate void DelayCallHandler();
    public delegate void SocketConnectHandler(bool connected);
    public delegate void SocketNotificationHandler(Notification note);
    public delegate void SocketExceptionHandler(Exception ex);
    public delegate void MultiSoundCompleteCallback();
    public delegate void OnRSAGenerateHandler();
    public delegate void OnRSADecryptHandler(byte[] data, object param);
}
