/*
 * Static bridge to the Android side, with methods that make no Android calls. Many return null,
 * false, -1 or nothing. isDebugMode turns CheckIExpression to 0 and StartTcpCamera to true, so
 * callers take their success paths. Camera width and height are cached in static fields and
 * refreshed through InitCameraParameter while still zero.
 */
using UnityEngine;
using UnityEngine.UI;


public class AndroidInterface
{
    /// <summary>
    /// Public switch read by ActiveLicensePanel's debug route and by the checks in this class.
    /// </summary>
    public static bool isDebugMode = false;

    public static void ShowToast(string msg)
    {
    }

    public static void OpenCamera()
    {
        if (isDebugMode) return;
    }

    public static void InitCamera()
    {
        if (isDebugMode) return;
    }

    public static void ShowLog(string msg = "")
    {
    }

    public static void CloseCamera()
    {
    }

    public static string[] GetCameraNames()
    {
        return null;
    }

    /// <summary>
    /// Zero means not yet known, and each getter retries InitCameraParameter on every call while
    /// its value stays zero.
    /// </summary>
    static int cameraWidth = 0;
    static int cameraHeight = 0;
    public static int GetAndroidCameraWidth()
    {
        if (cameraWidth > 0) return cameraWidth;
        InitCameraParameter();
        return cameraWidth;
    }

    public static int GetAndroidCameraHeight()
    {
        if (cameraHeight > 0) return cameraHeight;
        InitCameraParameter();
        return cameraHeight;
    }

    static void InitCameraParameter()
    {
    }

    public static int SetCameraWidthHeight()
    {
        return 1;
    }

    public static string GetAndroidCameraFormat()
    {
        return null;
    }

    public static string GetAndroidCameraAspectRatioForUnity()
    {
        return null;
    }

    public static string AndroidSwitchCamera()
    {
        return Language.switch_camera();
    }

    public static string AndroidGetCameraName()
    {
        return Language.empty();
    }

    public static int[] GetCameraInfo()
    {
        return null;
    }

    public static long CheckIExpression(string expire, int check)
    {
        // Only debug mode decides the result: 0, which ActiveLicensePanel treats as success,
        // otherwise -1.
        if (isDebugMode) return 0;
        return -1;
    }

    public static long NetCheckIExpression(string expire)
    {
        return -1;
    }

	public static bool ApplicationCheck()
	{
        return false;
	}

    public static void StopTcpCamera()
	{
        
    }
    
    public static bool StartTcpCamera(int portNumber, int portNumber2)
    {
        // In debug mode both AndroidHitTestLauncher coroutines proceed instead of toasting and
        // exiting.
        if (isDebugMode) return true;
        return false;
    }

    public static void ExitApplication()
    {
    }

    /// <summary>
    /// Ends the program (the trial timer's end). ExitApplication, the Android app's exit, does
    /// nothing off a device.
    /// </summary>
    public static void Exit()
    {
        Application.Quit();
    }
}
