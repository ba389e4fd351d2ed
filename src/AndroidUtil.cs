/*
 * Bridges platform actions to Java on Android through Unity's JNI wrappers. Each action opens the
 * Java class named by aa.a.bfm(), reads a static object from it and calls one Java method on that
 * object by name, passing the caller's string or flag. Calls that return a bool treat false, or
 * any exception, as failure and then show a short tip for two seconds. The void calls give no
 * feedback, except locate, which shows the exception text. The single instance is created lazily
 * by GetInstance and holds no other state.
 */
using System;
using UnityEngine;
using AndroidJNIHelper = UnityEngine.AndroidJNIHelper;
using common;

/// <summary>
/// 安卓工具类
/// </summary>
public class AndroidUtil : IPlatformUtil
{
    
    /// <summary>
    /// Creates the shared instance on the first call and returns that same object on every later
    /// call.
    /// </summary>
    public static AndroidUtil GetInstance()
    {
        if (instance == null)
        {
            instance = new AndroidUtil();
        }
        return instance;
    }

    public void callPhone(string phone)
    {
        // Starts false so that both a false return from Java and a swallowed exception lead to the
        // failure tip below.
        bool isCall = false;
        // The using block disposes the class handle even when the Java call throws.
        using (AndroidJavaClass jc = new AndroidJavaClass(aa.a.bfm()))
        {
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>(aa.a.bfn());
            try
            {
                isCall = jo.Call<bool>(aa.a.bfo(), phone);
            }
            catch (Exception)
            {
            }
        }
        if (!isCall)
        {
            TipView.ShowTextTip(aa.a.bfp(), 2f);
        }
    }

    public void callQQ(string qq)
    {
        bool isCall = false;
        using (AndroidJavaClass jc = new AndroidJavaClass(aa.a.bfm()))
        {
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>(aa.a.bfn());
            try
            {
                isCall = jo.Call<bool>(aa.a.bfq(), qq);
            }
            catch (Exception)
            {
            }
        }
        if (!isCall)
        {
            TipView.ShowTextTip(aa.a.bfr(), 2f);
        }
    }

    public void callWebchat(string acount)
    {
        bool isCall = false;
        using (AndroidJavaClass jc = new AndroidJavaClass(aa.a.bfm()))
        {
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>(aa.a.bfn());
                try
                {
                    isCall = jo.Call<bool>(aa.a.bfs(), acount);
                }
                catch (Exception)
                {
                }
        }
        if(!isCall)
        {
            TipView.ShowTextTip(aa.a.bft(), 2f);
        }
    }

    public void setClipboard(string text)
    {
        bool isCall = false;
        using (AndroidJavaClass jc = new AndroidJavaClass(aa.a.bfm()))
        {
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>(aa.a.bfn());
                try
                {
                    isCall = jo.Call<bool>(aa.a.bfu(), text);
                }
                catch(Exception e)
                {
                    // A Java exception shows its own message and skips both the success tip and
                    // the failure tip.
                    TipView.ShowTextTip(e.Message, 2f);
                    return;
                }
        }
        // The success tip appears only for a true result; a false result shows a different tip.
        if (isCall)
        {
            TipView.ShowTextTip(aa.a.bfv(), 2f);
        }
        else
        {
            TipView.ShowTextTip(aa.a.bfw(), 2f);
        }
    }

    public void setVibrator()
    {
        using (AndroidJavaClass jc = new AndroidJavaClass(aa.a.bfm()))
        {
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>(aa.a.bfn());
            try
            {
                // No result is read, so a failed vibration is silent.
                jo.Call(aa.a.bfx());
            }
            catch (Exception)
            {
            }
        }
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
        using (AndroidJavaClass jc = new AndroidJavaClass(aa.a.bfm()))
        {
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>(aa.a.bfn());
            try
            {
                // The flag is passed straight to Java and errors are swallowed, so the caller
                // cannot tell whether it took effect.
                jo.Call(aa.a.bfy(), keepAwake);
            }
            catch (Exception)
            {
            }
        }
    }

    public void IsOrientationLandscape()
    {
        bool isCall = false;
        using (AndroidJavaClass jc = new AndroidJavaClass(aa.a.bfm()))
        {
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>(aa.a.bfn());
            try
            {
                // Unlike the other actions, an exception here returns with no tip; only a false
                // result shows one.
                isCall = jo.Call<bool>(aa.a.bfz(), aa.a.bga());
            }
            catch (Exception)
            {
                return;
            }

        }
        if (!isCall)
        {
            TipView.ShowTextTip(aa.a.bgb(), 2f);
        }

    }
    
    public void locate()
    {
        using (AndroidJavaClass jc = new AndroidJavaClass(aa.a.bfm()))
        {
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>(aa.a.bfn());
            try
            {
                jo.Call(aa.a.bgc());
            }
            catch(Exception e)
            {
                // The exception text itself is shown to the user.
                TipView.ShowTextTip(e.Message, 2f);
                return;
            }

        }
        
    }

    private static AndroidUtil instance;
    private const string UnityPlayerClassName = "com.unity3d.player.UnityPlayer";
    private const string CurrentActivityField = "currentActivity";
}
