using UnityEngine;

/// <summary>
/// 平台相关的一些处理
/// </summary>
public interface IPlatformUtil
{
    /// <summary>
    /// 是否win32的某种平台
    /// </summary>
    bool isWin32 { get; }

    /// <summary>
    /// 是否mac某平台
    /// </summary>
    bool isMac { get; }

    /// <summary>
    /// 是否ios
    /// </summary>
    bool isIOS { get; }

    /// <summary>
    /// 是否android
    /// </summary>
    bool isAndroid { get; }

    /// <summary>
    /// 是否web player (包括unity player！)
    /// </summary>
    bool isWebPlayer { get; }

    /// <summary>
    /// 是否web client(native)
    /// </summary>
    bool isWebPlugin { get; }
    /// <summary>
    /// 呼叫电话
    /// </summary>
    void callPhone(string phone);
    /// <summary>
    /// The QQ account is passed as a string, so it reaches the platform exactly as entered.
    /// </summary>
    void callQQ(string qq);
    /// <summary>
    /// Takes the account as given and returns nothing, so callers get no sign of success or
    /// failure.
    /// </summary>
    void callWebchat(string acount);
    /// <summary>
    /// 设置文本到系统剪贴板
    /// </summary>
    /// <param name="text"></param>
    void setClipboard(string text);

    /// <summary>
    /// setVibrator has no parameters, so duration and pattern are left to each platform
    /// implementation.
    /// </summary>
    void setVibrator();
    /// <summary>
    /// 设置不熄灭
    /// </summary>
    void SetScreenAlwaysOn(bool keepAwake);
    /// <summary>
    /// 手机是否横屏
    /// </summary>
    void IsOrientationLandscape();
}
