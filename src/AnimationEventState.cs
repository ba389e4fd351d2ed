/*
 * Forwards string-parameter calls, such as Unity animation events raised on this GameObject, to
 * two assignable delegates. AnimationEndHandler goes to animationEndHandler, and
 * AnimationSpellEventHandler goes to animationEventHandler. A call with no delegate assigned does
 * nothing.
 */
using UnityEngine;

/// <summary>
/// 动画状态
/// </summary>
public class AnimationEventState : MonoBehaviour
{
    public delegate void AnimationEventHandler(string param);
    /// <summary>
    /// 动画结束回调
    /// </summary>
    public AnimationEventHandler animationEndHandler;

    /// <summary>
    /// 动画时间点回调
    /// </summary>
    public AnimationEventHandler animationEventHandler;

    /// <summary>
    /// 动画结束回调
    /// </summary>
    public void AnimationEndHandler(string param = null)
    {
        if (animationEndHandler != null)
        {
            animationEndHandler(param);
        }
    }

    /// <summary>
    /// 动画时间点回调
    /// </summary>
    public void AnimationSpellEventHandler(string param = null)
    {
        if (animationEventHandler != null)
        {
            animationEventHandler(param);
        }
    }

    /// <summary>
    /// 销毁时清理回调
    /// </summary>
    void OnDestroy()
    {
        // Both delegates are cleared on destroy, so the component keeps no references to its
        // subscribers afterwards.
        if (animationEndHandler != null)
        {
            animationEndHandler = null;
        }
        if (animationEventHandler != null)
        {
            animationEventHandler = null;
        }
    }
}
