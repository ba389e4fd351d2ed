/*
 * Builds the app's data paths under the user's ApplicationData folder, in a subfolder named
 * AppFolderName that holds three further subfolders. The setting and play configs live in the
 * first, the port config in the second, and the event logs in the third. Each property builds its
 * path again on every read, and none of them creates a folder.
 */
using System;
using System.IO;

public class Config
{
    public static readonly string AppFolderName = aa.a.gh();
    /// <summary>
    /// Fixed file names that the path properties below join to a subfolder.
    /// </summary>
    public const string SettingConfigFile = "config_setting.json";
    public const string PlayConfigFile = "config_play.json";
    public const string PortConfigFile = "config_port.json";
    public static readonly string ConfigTag = aa.a.gi();

    public static string FirstAppDataPath
    {
        get
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppFolderName, aa.a.ge());
        }
    }

    public static string SecondAppDataPath
    {
        get
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppFolderName, aa.a.gf());
        }
    }

    public static string ThirdAppDataPath
    {
        get
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppFolderName, aa.a.gg());
        }
    }

    public static string GameSettingPath
    {
        get { return Path.Combine(FirstAppDataPath, SettingConfigFile); }
    }

    public static string PlayConfigPath
    {
        get { return Path.Combine(FirstAppDataPath, PlayConfigFile); }
    }

    public static string PortConfigPath
    {
        get { return Path.Combine(SecondAppDataPath, PortConfigFile); }
    }

    /// <summary>
    /// Folder of the event logs.
    /// </summary>
    public static string FilePath
    {
        get { return ThirdAppDataPath; }
    }
}
