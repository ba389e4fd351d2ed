/*
 * Resolves the game media folder once from the port config, then loads game icon images from it
 * into Texture2D objects. Each texture is cached by file name so that repeat requests reuse it.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 管理游戏图片 资源ID 海报 长图 缩略图
/// </summary>
public class GameIconCache
{
    static string gameResPath;
    public static string GameRes
    {
        get
        {
            // Read only on first access, so later config changes are not picked up. An empty
            // setting falls back to a fixed path.
            if (gameResPath == null)
            {
                PortConfig config = CommonModel.Instance.ReadPortConfig();
                if (string.IsNullOrEmpty(config.GameRes))
                {
                    gameResPath = "/StreamingAssets/GameRes";
                }
                else
                {
                    gameResPath = config.GameRes;
                }
            }
            return gameResPath;
        }
    }

    /// <summary>
    /// Cloud games' icons and joystick images, cached beside the other game media.
    /// </summary>
    public static string GameJoystickCacheDir
    {
        get
        {
            // Creates the folder on each access; Directory.CreateDirectory does nothing when the
            // folder already exists.
            Directory.CreateDirectory(GameRes);
            return GameRes;
        }
    }

    static Dictionary<string, Texture2D> gameIconCache = new Dictionary<string, Texture2D>();

    /// <param name="path">读取路径 为空时使用gameId加载</param>
    public static Texture2D GetGameIconTex(int gameId, string path = null)
    {
        var videoPath = path;
        if (string.IsNullOrEmpty(path))
        {
            videoPath = Path.Combine(GameRes, string.Format(ConsUtils.PATH_GAME_CONTENT_ICON_JPG, gameId));
        }
        var fileName = Path.GetFileName(videoPath);
        // Keyed by file name alone, so two paths ending in the same file name share one cached
        // texture.
        if (gameIconCache.ContainsKey(fileName))
        {
            return gameIconCache[fileName];
        }

        if (File.Exists(videoPath))
        {
            try
            {
                FileStream fs = new FileStream(videoPath, FileMode.Open, FileAccess.Read);
                fs.Seek(0, SeekOrigin.Begin);
                byte[] bytes = new byte[fs.Length];
                fs.Read(bytes, 0, bytes.Length);
                fs.Close();
                fs.Dispose();

                // LoadImage replaces this starting size with the image's own dimensions when it
                // succeeds.
                Texture2D texSave = new Texture2D(384, 216);
                texSave.LoadImage(bytes);

                gameIconCache[fileName] = texSave;
                return texSave;
            }
            catch (System.Exception ex)
            {
                Debug.Log(ex.Message + " " + ex.StackTrace);
            }
        }
        // Missing files and read failures return null and are not cached, so a later call reads
        // the disk again.
        return null;
    }
}
