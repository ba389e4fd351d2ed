/*
 * Provides a single scene-wide logger. The last Log component to run Awake becomes Instance. Every
 * alias property returns that instance, and every wrapper method forwards to Print, which prefixes
 * a formatted timestamp and writes to the Unity console.
 */
using UnityEngine;

public class Log : MonoBehaviour
{
    public static Log Instance { get; private set; }

    // The other names the callers use for the same log.
    public static Log Ins => Instance;
    public static Log I => Instance;
    public static Log instance => Instance;
    public static Log LogUtilityAF => Instance;
    /// <summary>
    /// The static wrappers dereference Instance, so calling them before any Log has run Awake
    /// throws; str + "" turns any object, null included, into a string.
    /// </summary>
    public static void Data(object str) { Instance.Print(str + ""); }
    public static void Debug(object str) { Instance.Print(str + ""); }
    public void Info(object str) { Print(str + ""); }
    public void V(object str) { Print(str + ""); }
    public void LogInformation(object str) { Print(str + ""); }
    public void LogGreen(object str) { Print(str + ""); }
    public void LogInfo(object str) { Print(str + ""); }

    protected void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        Print(aa.a.oi() + UpdateUtil.binaryPath);
    }

    public void Print(string str)
    {
        UnityEngine.Debug.Log(string.Format(aa.a.oj(), System.DateTime.Now.ToString(aa.a.ok())) + str);
    }
}
