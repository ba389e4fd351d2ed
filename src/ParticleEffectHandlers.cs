using System;
using UnityEngine;


/// <summary>
/// 关键帧回调
/// </summary>
/// <param name="self"></param>
public delegate void ParticleEffectKeyFrameHandler(ParticleEffect self, System.Object param);
/// <summary>
/// 结束回调
/// </summary>
/// <param name="self"></param>
public delegate void ParticleEffectCompleteHandler(ParticleEffect self);
