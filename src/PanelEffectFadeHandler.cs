/*
 * Fades a panel by tweening the alpha of every CanvasRenderer under its source object, including
 * inactive ones. Opening runs the display executor first and then plays the tween. Closing plays
 * the tween, then runs the executor in the completion callback and restores full alpha. Either way
 * the handler drops its references and notifies PanelEffectUtil so queued effects can continue.
 */
using System.Collections;
using UnityEngine;

public class PanelEffectFadeHandler : PanelEffectHandlerBase
{
    private PanelDisplayExcutor panelDisplayExcutor;

    private PanelEffectOperation panelEffectOperation;

    private ResourceLoadOption resourceLoadOption;


    public PanelDisplayExcutor panelDisplayExcutor1 { get => panelDisplayExcutor; set => panelDisplayExcutor = value; }
    public PanelEffectOperation panelEffectOperation1 { get => panelEffectOperation; set => panelEffectOperation = value; }
    public ResourceLoadOption resourceLoadOption1 { get => resourceLoadOption; set => resourceLoadOption = value; }

    public void Handle_Open()
    {
        if(resourceLoadOption1.srcObject != null)
        {
            // Earlier tweens on the panel are stopped so two alpha tweens never write to the same
            // renderers at once.
            iTween.Stop(resourceLoadOption1.srcObject);
        }
        panelDisplayExcutor1.Invoke(resourceLoadOption1);

        Hashtable hash = CreateTweenHashtable();
        hash.Add(iTween.iTweenArgs.onupdate, (iTween.iTweenCallBack)UpdateAlphaHandle);
        hash.Add(iTween.iTweenArgs.oncomplete, (iTween.iTweenCallBack)OnComplete);

        iTween.ValueTo(resourceLoadOption1.srcObject, hash);
    }

    public void Handle_Close()
    {
        if(resourceLoadOption1.srcObject != null)
        {
            iTween.Stop(resourceLoadOption1.srcObject);
        }
        Hashtable hash = CreateTweenHashtable();
        hash.Add(iTween.iTweenArgs.onupdate, (iTween.iTweenCallBack)UpdateAlphaHandle);
        hash.Add(iTween.iTweenArgs.oncomplete, (iTween.iTweenCallBack)OnComplete_Close);
        iTween.ValueTo(resourceLoadOption1.srcObject, hash);
    }


    Hashtable CreateTweenHashtable()
    {
        // The type comes from OpenEffect or CloseEffect depending on the operation, so the
        // direction follows the effect type: alphaFadeIn gives 0 to 1 and alphaFadeOut gives 1 to
        // 0, each over 0.2.
        var _panelEffectType = (panelEffectOperation1 == PanelEffectOperation.open ? resourceLoadOption1.OpenEffect : resourceLoadOption1.CloseEffect);
        Hashtable _hashtable = null;
        float _duration = 0.2f;
        if (_panelEffectType == PanelEffectType.alphaFadeIn)
        {
            _hashtable = iTween.Hash(iTween.iTweenArgs.from, 0f, iTween.iTweenArgs.to, 1f, iTween.iTweenArgs.time, _duration, iTween.iTweenArgs.easetype, iTween.EaseType.easeOutCubic);
            // Alpha is forced to 0 before the first tween step so the panel does not render at its
            // previous alpha for a frame.
            UpdateAlpha(0, true);
        }               
        else if (_panelEffectType == PanelEffectType.alphaFadeOut)
        {
            _hashtable = iTween.Hash(iTween.iTweenArgs.from, 1f, iTween.iTweenArgs.to, 0f, iTween.iTweenArgs.time, _duration, iTween.iTweenArgs.easetype, iTween.EaseType.easeOutCubic);
        }
        return _hashtable;
    }

    void UpdateAlpha(float a, bool includeInactive = true)
    {
        if (resourceLoadOption1 == null || resourceLoadOption1.srcObject == null)
        {
            return;
        }
        // Renderers are collected on every call, so ones added under the panel during the tween
        // are included too.
        CanvasRenderer[] canvasRenderers = resourceLoadOption1.srcObject.GetComponentsInChildren<CanvasRenderer>(includeInactive);
        foreach (var item in canvasRenderers)
        {
            item.SetAlpha(a);
        }
    }

    void UpdateAlphaHandle(GameObject gameObject, object obj)
    {
        UpdateAlpha((float)obj, true);
    }

    void OnComplete(GameObject gameObject, object obj)
    {
        resourceLoadOption1 = null;
        panelDisplayExcutor1 = null;
        PanelEffectUtil.Instance.OnComplete();
    }

    void OnComplete_Close(GameObject target, object obj = null)
    {
        if(panelDisplayExcutor1 != null)
        {
            panelDisplayExcutor1.Invoke(resourceLoadOption1);
        }
        // Alpha goes back to 1 after the executor runs, so the panel's renderers do not stay at
        // the 0 the fade-out left them at.
        UpdateAlpha(1);
        resourceLoadOption1 = null;
        panelDisplayExcutor1 = null;
        PanelEffectUtil.Instance.OnComplete();
    }
}
