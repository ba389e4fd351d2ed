// Stand-in for the program's window helper over Windows itself (user32: window find, focus,
// top-most, mouse wheel, explorer, input lock): not Windows. Windows is a host here: this keeps a
// list of named windows and the active one (from the start, the program's own window, titled
// Application.productName), and records every call so runs and tests can see what was asked.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ScreenHelper
{
    static readonly Dictionary<string, IntPtr> windows = new Dictionary<string, IntPtr>();
    static IntPtr active;
    static int nextHandle = 100;

    /// <summary>Every call made, as "Name(args)".</summary>
    public static readonly List<string> Calls = new List<string>();

    /// <summary>Opens a window with that title (the host's or a test's call); answers its handle.</summary>
    public static IntPtr OpenWindow(string title)
    {
        lock (Calls)
        {
            if (!windows.TryGetValue(title, out var handle)) windows[title] = handle = new IntPtr(nextHandle++);
            return handle;
        }
    }

    static void Record(string call) { lock (Calls) Calls.Add(call); }

    public static IntPtr FindWindowByName(string name) { return FindWindow(null, name); }
    public static IntPtr FindWindow(string className, string title)
    {
        Record("FindWindow(" + title + ")");
        lock (Calls) return title != null && windows.TryGetValue(title, out var h) ? h : IntPtr.Zero;
    }
    public static IntPtr GetActiveWindow() { return active; }
    public static void SetActiveWindow(IntPtr handle) { active = handle; Record("SetActiveWindow(" + handle + ")"); }
    public static void SetFocus(IntPtr handle) { Record("SetFocus(" + handle + ")"); }
    public static void SetForegroundWindow(IntPtr handle) { active = handle; Record("SetForegroundWindow(" + handle + ")"); }
    public static void TrySetActiveWindow() { Record("TrySetActiveWindow()"); }
    public static void RestoreMainWindow() { Record("RestoreMainWindow()"); }
    public static void SetWindowManagerTop() { Record("SetWindowManagerTop()"); }
    public static void RemoveWindowManageTop() { Record("RemoveWindowManageTop()"); }
    public static void CloseExplorer() { Record("CloseExplorer()"); }
    public static void OpenExplorer() { Record("OpenExplorer()"); }
    public static void MouseWheelUp() { Record("MouseWheelUp()"); }
    public static void MouseWheelDown() { Record("MouseWheelDown()"); }
    public static void SetInputEnable(bool enable) { Record("SetInputEnable(" + enable + ")"); }
    public static void UpdateInputEnableTime() { Record("UpdateInputEnableTime()"); }
    public static void SetResolution(int width, int height) { Screen.SetResolution(width, height, Screen.fullScreen); Record("SetResolution(" + width + "," + height + ")"); }
    public static void SetScreen(int width, int height) { Screen.SetResolution(width, height, Screen.fullScreen); Record("SetScreen(" + width + "," + height + ")"); }

    internal static void Reset() { lock (Calls) { windows.Clear(); Calls.Clear(); } active = OpenWindow(Application.productName); }
}
