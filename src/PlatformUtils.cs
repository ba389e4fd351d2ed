using UnityEngine;
using common;

/// <summary>
/// 平台相关工具类
/// </summary>
public class PlatformUtils : IPlatformUtil
{
    public static PlatformUtils cfv()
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
                platformUtil = AndroidUtil.cfk();
                break;
            case RuntimePlatform.IPhonePlayer:
                platformUtil = IOSUtil.cft();
                break;
            case RuntimePlatform.WindowsPlayer:
                platformUtil = new WindowsUtil();
                break;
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
            TipView.cnx(aa.a.bge(), 2f);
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
        if (platformUtil != null && AudioUtils.erb().iky)
        {
            platformUtil.setVibrator();
        }
    }

    public bool jhr
    {
        get{ return platformUtil != null && platformUtil.jhr; }
    }

    public bool jhs
    {
        get { return platformUtil != null && platformUtil.jhs; }
    }

    public bool jht
    {
        get{ return platformUtil != null && platformUtil.jht;}
    }

    public bool jhu
    {
        get { return platformUtil != null && platformUtil.jhu; }
    }

    public bool jhv
    {
        get { return platformUtil != null && platformUtil.jhv; }
    }

    public bool jhw
    {
        get { return platformUtil != null && platformUtil.jhw; }
    }

    public void cfr(bool keepAwake)
    {
        if (platformUtil != null && platformUtil.jhw)
        {
            platformUtil.cfr(keepAwake);
        }
    }

    public void cfs()
    {
        if (platformUtil != null)
        {
            platformUtil.cfs();
        }
    }

    private static PlatformUtils instance;
    private IPlatformUtil platformUtil;
}
