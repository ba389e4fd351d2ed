using System;
using UnityEngine;


/// <summary>
/// 关键帧回调
/// </summary>
/// <param name="self"></param>
public delegate void SpriteEffectKeyFrameHandler(SpriteEffectWithCallback self, System.Object param);
/// <summary>
/// 结束回调
/// </summary>
/// <param name="self"></param>
public delegate void SpriteEffectCompleteHandler(SpriteEffectWithCallback self);
