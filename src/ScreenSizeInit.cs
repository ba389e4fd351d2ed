using System.IO;
using UnityEngine;

/// <summary>
/// Where the lobby's games and saves sit, beside the program, and whether the kiosk keeps its
/// window in front.
/// </summary>
public static class ScreenSizeInit
{
    public static bool IsCheckActiveWindow = true;

    /// <summary>
    /// Folder, with its trailing separator, that a game's exe path without a drive letter is
    /// relative to.
    /// </summary>
    public static string LocalResDataPath
    {
        get { return Path.GetDirectoryName(Application.dataPath) + Path.DirectorySeparatorChar; }
    }

    /// <summary>
    /// Saves folder under the persistent data path.
    /// </summary>
    public const string SaveDataRootDir = "游戏存档";
}
