/*
 * Desktop fallback for the platform actions: contact, clipboard and orientation requests show one
 * shared two-second tip, vibration and keep-awake do nothing, and every platform flag reads false.
 */
using UnityEngine;

/// <summary>
/// 平台相关工具类
/// </summary>
public class WindowsUtil : IPlatformUtil
{
	public bool isWin32
	{
		get { return false; }
	}

	public bool isMac
	{
		get { return false; }
	}

	public bool isIOS
	{
		get { return false; }
	}

	public bool isAndroid
	{
		get { return false; }
	}

	public bool isWebPlayer
	{
		get { return false; }
	}
	
	public bool isWebPlugin
	{
		get { return false; }
	}

	public void IsOrientationLandscape()
	{
		TipView.ShowTextTip(aa.a.bgd(), 2f);
	}

	public void callPhone(string phone)
	{
		TipView.ShowTextTip(aa.a.bgd(), 2f);
	}

	public void callQQ(string qq)
	{
		TipView.ShowTextTip(aa.a.bgd(), 2f);
	}

	public void callWebchat(string acount)
	{
		TipView.ShowTextTip(aa.a.bgd(), 2f);
	}

	public void setClipboard(string text)
	{
		TipView.ShowTextTip(aa.a.bgd(), 2f);
	}

	/// <summary>
	/// Left empty, so vibrate and keep-awake calls do nothing on desktop.
	/// </summary>
	public void setVibrator()
	{
	}

	public void SetScreenAlwaysOn(bool keepAwake)
	{
	}

	public void cfw(string text)
	{
		TipView.ShowTextTip(aa.a.bgd(), 2f);
	}
}
