using UnityEngine;

/// <summary>
/// 平台相关工具类
/// </summary>
public class WindowsUtil : IPlatformUtil
{
	public bool jhr
	{
		get { return false; }
	}

	public bool jhs
	{
		get { return false; }
	}

	public bool jht
	{
		get { return false; }
	}

	public bool jhu
	{
		get { return false; }
	}

	public bool jhv
	{
		get { return false; }
	}
	
	public bool jhw
	{
		get { return false; }
	}

	public void cfs()
	{
		TipView.cnx(aa.a.bgd(), 2f);
	}

	public void callPhone(string phone)
	{
		TipView.cnx(aa.a.bgd(), 2f);
	}

	public void callQQ(string qq)
	{
		TipView.cnx(aa.a.bgd(), 2f);
	}

	public void callWebchat(string acount)
	{
		TipView.cnx(aa.a.bgd(), 2f);
	}

	public void setClipboard(string text)
	{
		TipView.cnx(aa.a.bgd(), 2f);
	}

	public void setVibrator()
	{
	}

	public void cfr(bool keepAwake)
	{
	}

	public void cfw(string text)
	{
		TipView.cnx(aa.a.bgd(), 2f);
	}
}
