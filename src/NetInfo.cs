using System.IO;
using UnityEngine;

/// <summary>
/// 客户端更新用到的名字：更新临时目录名，更新助手（守护进程，替换文件时被关闭或带参数启动）的文件名
/// </summary>
public static class NetInfo
{
    /// <summary>
    /// 更新临时目录的父文件夹名（与 UpdateUtil.GetDirectory 一致）
    /// </summary>
    public static string publishPath
    {
        get { return Application.productName + "_debug"; }
    }

    /// <summary>
    /// 更新助手的文件名（不含扩展名），即守护进程
    /// </summary>
    public static string HelperName
    {
        get { return Path.GetFileNameWithoutExtension(aa.a.om()); }
    }

    /// <summary>
    /// 可执行文件扩展名
    /// </summary>
    public static string ExecutableName
    {
        get { return Path.GetExtension(aa.a.om()); }
    }

    /// <summary>
    /// 程序文件名的结尾
    /// </summary>
    public static string TermName
    {
        get { return ExecutableName; }
    }
}
