/*
 * Reads two text files shipped in StreamingAssets, dlc.txt and lua.txt, through one helper that
 * returns the trimmed content, or an empty string when the file is missing.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// 发布配置：StreamingAssets 下随包发布的 dlc、lua 版本文本
/// </summary>
public static class PublishConfiger
{
    public static string GetDlcTxt()
    {
        return ReadText("dlc.txt");
    }

    public static string GetLuaTxt()
    {
        return ReadText("lua.txt");
    }

    static string ReadText(string fileName)
    {
        string path = Path.Combine(Application.streamingAssetsPath, fileName);
        if (!File.Exists(path))
        {
            return string.Empty;
        }
        return File.ReadAllText(path).Trim();
    }
}
