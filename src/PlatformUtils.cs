/*
 * Exposes the platform actions through one object that picks the implementation for the running
 * platform when it is constructed and forwards calls to it. Android and iOS reuse their own shared
 * instances, while Windows and any other platform get a new WindowsUtil. The forwarders add a null
 * check, and vibration is also gated by the audio settings.
 */
using UnityEngine;
using common;

/// <summary>
/// 平台相关工具类
/// </summary>
public class PlatformUtils : IPlatformUtil
{
    /// <summary>
    /// Created on the first call; the chosen implementation stays fixed for the life of this
    /// instance.
    /// </summary>
    public static PlatformUtils GetInstance()
    {
        if (instance == null)
        {
            instance = new PlatformUtils();
        }
        return instance;
    }
    public PlatformUtils()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                platformUtil = AndroidUtil.GetInstance();
                break;
            case RuntimePlatform.IPhonePlayer:
                platformUtil = IOSUtil.GetInstance();
                break;
            case RuntimePlatform.WindowsPlayer:
                platformUtil = new WindowsUtil();
                break;
            // The Editor, Mac and any other unlisted platform fall back to the Windows behaviour.
            default:
                platformUtil = new WindowsUtil();
                break;
        }
    }

    public void callPhone(string phone)
    {
        if (platformUtil != null)
        {
            platformUtil.callPhone(phone);
        }
        else
        {
            // Only callPhone tells the user when no implementation is set; the other forwarders do
            // nothing in that case.
            TipView.ShowTextTip(aa.a.bge(), 2f);
        }
    }

    public void callQQ(string qq)
    {
        if (platformUtil != null)
        {
            platformUtil.callQQ(qq);
        }
    }

    public void callWebchat(string acount)
    {
        if (platformUtil != null)
        {
            platformUtil.callWebchat(acount);
        }
    }

    public void setClipboard(string text)
    {
        if (platformUtil != null)
        {
            platformUtil.setClipboard(text);
        }
    }

    public void setVibrator()
    {
        // Vibrates only when AudioUtils reports isVibratorOpen.
        if (platformUtil != null && AudioUtils.getIntance().isVibratorOpen)
        {
            platformUtil.setVibrator();
        }
    }

    public bool isWin32
    {
        get{ return platformUtil != null && platformUtil.isWin32; }
    }

    public bool isMac
    {
        get { return platformUtil != null && platformUtil.isMac; }
    }

    public bool isIOS
    {
        get{ return platformUtil != null && platformUtil.isIOS;}
    }

    public bool isAndroid
    {
        get { return platformUtil != null && platformUtil.isAndroid; }
    }

    public bool isWebPlayer
    {
        get { return platformUtil != null && platformUtil.isWebPlayer; }
    }

    public bool isWebPlugin
    {
        get { return platformUtil != null && platformUtil.isWebPlugin; }
    }

    public void SetScreenAlwaysOn(bool keepAwake)
    {
        if (platformUtil != null && platformUtil.isWebPlugin)
        {
            platformUtil.SetScreenAlwaysOn(keepAwake);
        }
    }

    public void IsOrientationLandscape()
    {
        if (platformUtil != null)
        {
            platformUtil.IsOrientationLandscape();
        }
    }

    private static PlatformUtils instance;
    private IPlatformUtil platformUtil;
}
