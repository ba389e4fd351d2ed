/*
 * Base UI behaviour that subclasses configure by overriding interests, messageActions and
 * handleMessage, plus helpers that set, read and fade the alpha of child UI renderers. Awake runs
 * the MonoBase initialisation first and then creates an observer for itself only when interests is
 * non-empty. A subclass that declares interests must therefore also override handleMessage, whose
 * base version throws.
 */
using common;
using UnityEngine;
using UnityEngine.UI;

public class ModelMessageCarer : MonoBase, IModelMessageCare
{
    protected ModelMessageObserver observer;

    public ModelMessageCarer()
    {
    }

    override protected void Awake()
    {
        base.Awake();
        if (interests != null && interests.Length > 0)
        {
            observer = new ModelMessageObserver(this);
        }
    }

    public virtual MessageAction[] messageActions
    {
        get { return null; }
    }
    public virtual string[] interests
    {
        get { return null; }
    }
    public virtual void handleMessage(string msgType)
    {
        throw new System.Exception("需要重写handleMessageUpdate");
    }

    /// <summary>
    /// 设置透明度
    /// </summary>
    /// <param name="alpha"></param>
    /// <param name="includeInactive"></param>
    public void SetAlpha(float alpha, bool includeInactive = false) 
    {
        var renders = this.GetComponentsInChildren<CanvasRenderer>(includeInactive);
        foreach (var render in renders)
        {
            render.SetAlpha(alpha);
        }
    }

    /// <summary>
    /// 获取透明度
    /// </summary>
    /// <returns></returns>
    public float GetAlpha() 
    {
        // Inactive children are included, and the alpha of the first renderer found is returned,
        // or 1 when there are none.
        var renders = this.GetComponentsInChildren<CanvasRenderer>(true);
        for (int i = 0; i < renders.Length; i++)
        {
            return renders[i].GetAlpha();
        }
        return 1.0f;
    }

    /// <summary>
    /// 渐变透明
    /// </summary>
    /// <param name="targetAlpha"></param>
    /// <param name="duration"></param>
    public void doAlpha(float fromAlpha, float targetAlpha, float duration)
    {
        // Only active renderers are reset to fromAlpha; each one that has a Graphic then fades
        // toward targetAlpha over duration seconds, ignoring time scale.
        var renders = this.GetComponentsInChildren<CanvasRenderer>(false);
        foreach (CanvasRenderer render in renders)
        {
            render.SetAlpha(fromAlpha);
            Graphic graphic = render.GetComponent<Graphic>();
            if (graphic != null)
            {
                graphic.CrossFadeAlpha(targetAlpha, duration, true);
            }
        }
    }

    /// <summary>
    /// 渐变透明2
    /// </summary>
    /// <param name="targetAlpha"></param>
    /// <param name="duration"></param>
    public void doAlpha(float targetAlpha, float duration)
    {
        // Unlike the overload above, this includes inactive children and fades from each graphic's
        // current alpha.
        var graphics = this.GetComponentsInChildren<Graphic>(true);
        foreach (Graphic graphic in graphics)
        {
            graphic.CrossFadeAlpha(targetAlpha, duration, true);
        }
    }
}
