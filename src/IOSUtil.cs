/*
 * Carries out the platform actions on iOS by forwarding each one to a native function linked into
 * the app, which DllImport("__Internal") binds to. Screen keep-awake is handled in C# through
 * Unity's sleep timeout instead, and the orientation check does nothing.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using common;

/// <summary>
/// IOS工具类
/// </summary>
public class IOSUtil : IPlatformUtil
{
	public static IOSUtil GetInstance()
	{
		if (instance == null)
		{
			instance = new IOSUtil();
		}
		return instance;
	}

	public void callPhone(string phone)
	{
		_callPhone(phone);
	}

	public void callQQ(string qq)
	{
		_callQQ(qq);
	}

	public void callWebchat(string account)
	{
		_callWeChat(account);
	}

	public void setClipboard(string text)
	{
		_copyTextToClipboard(text);
	}

	public void setVibrator()
	{
		_setVibrator();
	}

	public bool isWin32
	{
		get { return true; }
	}

	public bool isMac
	{
		get { return true; }
	}

	public bool isIOS
	{
		get { return true; }
	}

	public bool isAndroid
	{
		get { return true; }
	}
	
	public bool isWebPlayer
	{
		get { return true; }
	}
	
	public bool isWebPlugin
	{
		get { return true; }
	}

	public void SetScreenAlwaysOn(bool keepAwake)
	{
		if (keepAwake)
		{
			// NeverSleep keeps the display on; false hands control back to the device's own sleep
			// setting.
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}
		else
		{
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
		}
	}

	public void IsOrientationLandscape()
	{
	}

	public void cfu(string text)
	{
		TipView.ShowTextTip(aa.a.bgd(), 2f);
	}

	/// <summary>
	/// These native functions return nothing, so unlike the Android path no success or failure tip
	/// is shown from here.
	/// </summary>
	[DllImport("__Internal")]
	private static extern void _callPhone(string phone);

	[DllImport("__Internal")]
	private static extern void _callQQ(string qq);

	[DllImport("__Internal")]
	private static extern void _callWeChat(string text);

	[DllImport("__Internal")]
	private static extern void _copyTextToClipboard(string text);

	[DllImport("__Internal")]
	private static extern void _setVibrator();

	private static IOSUtil instance;
}
