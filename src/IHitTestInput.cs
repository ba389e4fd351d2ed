using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// hit test输入插件
/// </summary>
public interface IHitTestInput
{
    /// <summary>
    /// 打开
    /// </summary>
    void InitialDetectArea();
    /// <summary>
    /// 关闭
    /// </summary>
    void UnInitialDetectArea();
    /// <summary>
    /// hit test的结果会传人点数组
    /// </summary>
    HitTestInputCall OnCall { get; set; }
    /// <summary>
    /// 有报文送回
    /// </summary>
    HitTestMsgCall OnPrint { get; set; }
    /// <summary>
    /// Whether the received points are also written out as text (PrintStr).
    /// </summary>
    bool IsPrint { get; set; }
    /// <summary>
    /// 与客户端的通讯报文，比如某debug报文
    /// </summary>
    string PrintStr { get; }



}
/// <summary>
/// hit test的一般信息，以string传过来
/// </summary>
public delegate void HitTestMsgCall(string msg);
/// <summary>
/// hit test的具体点信息
/// </summary>
public delegate void HitTestInputCall(List<Vector2> points);
