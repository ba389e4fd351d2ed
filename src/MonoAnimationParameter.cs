using UnityEngine;

/// <summary>
/// mono动画停止后的回调，在动画停止时会收到这个object发出的动画
/// </summary>
/// <param name="sender">这个object发出的动画</param>
public delegate void MonoStateCallback(GameObject sender);

/// <summary>
/// 动化停止后的回调
/// </summary>
/// <param name="gameOject"></param>
public delegate void AnimationEndCallback(GameObject gameOject);
