/*
 * Defines display layers, panel effect operations and effect types, plus a resize callback and the
 * interface a panel effect player exposes.
 */
using UnityEngine;

/// <summary>
/// 显示层级
/// </summary>
public enum LayerType
{
    /// <summary>
    /// Values rise in the listed order, from base at 0 to tip at 3.
    /// </summary>
    LAYER_BASE = 0,
    LAYER_SECOND = 1,
    LAYER_MODAL = 2,
    LAYER_TIP = 3,
}

/// <summary>
/// panel特效的操作
/// </summary>
public enum PanelEffectOperation
{
    open = 0,
    close = 1,
}

/// <summary>
/// panel特效的类型
/// </summary>
public enum PanelEffectType
{
    /// <summary>
    /// none is 0, and the effect kinds follow without gaps up to blur at 15.
    /// </summary>
    none = 0,
    alphaFadeOut = 1,
    alphaFadeIn = 2,
    scaleUp = 3,
    scaleDown = 4,
    blackFadeInOut = 5,
    blurScale = 6,
    movebottom = 7,
    movetop = 8,
    moveleft = 9,
    moveright = 10,
    slidetop = 11,
    slidebottom = 12,
    slideleft = 13,
    slideright = 14,
    blur = 15,
}

/// <summary>
/// 界面大小变化的回调
/// </summary>
/// <param name="transform"></param>
public delegate void OnResize(Transform transform);

/// <summary>
/// panel显示特效的播放接口
/// </summary>
internal interface IPanelEffectPlayer
{
    /// <summary>
    /// The load option, executor and operation are all settable, and Play and Stop take no
    /// arguments.
    /// </summary>
    ResourceLoadOption loadOption { get; set; }
    PanelDisplayExcutor excutor { get; set; }
    PanelEffectOperation operation { get; set; }
    void Play();
    void Stop();
}
