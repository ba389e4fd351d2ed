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
    void Open();
    /// <summary>
    /// 关闭
    /// </summary>
    void Close();
    /// <summary>
    /// hit test的结果会传人点数组
    /// </summary>
    HitTestInputCall onHittest { get; set; }
    /// <summary>
    /// 有报文送回
    /// </summary>
    HitTestMsgCall onMsg { get; set; }
    /// <summary>
    /// Settable as well as readable, so whoever sets it directly must keep it consistent with Open
    /// and Close.
    /// </summary>
    bool isOpen { get; set; }
    /// <summary>
    /// 与客户端的通讯报文，比如某debug报文
    /// </summary>
    string msg { get; }



}
/// <summary>
/// hit test的一般信息，以string传过来
/// </summary>
public delegate void HitTestMsgCall(string msg);
/// <summary>
/// hit test的具体点信息
/// </summary>
public delegate void HitTestInputCall(List<Vector2> points);
