/*
 * Scales a panel's source object with a 0.3 tween. scaleUp snaps it to 0.4 and overshoots into
 * unit scale; scaleDown starts at 1 and shrinks with a back ease to 0.6. Opening runs the display
 * executor before the tween, while closing runs it in the completion callback and then resets the
 * scale to 1. Completion clears the handler's references and notifies PanelEffectUtil.
 */
using System.Collections;
using UnityEngine;

public class PanelEffectScaleHandler : PanelEffectHandlerBase
{
    private PanelDisplayExcutor panelDisplayExcutor;
    private PanelEffectOperation panelEffectOperation;
    private ResourceLoadOption resourceLoadOption;

    public PanelDisplayExcutor panelDisplayExcutor1 { get => panelDisplayExcutor; set => panelDisplayExcutor = value; }
    public PanelEffectOperation panelEffectOperation1 { get => panelEffectOperation; set => panelEffectOperation = value; }
    public ResourceLoadOption resourceLoadOption1 { get => resourceLoadOption; set => resourceLoadOption = value; }

    public void Handle_Open()
    {
        if (resourceLoadOption1.srcObject != null)
        {
            iTween.Stop(resourceLoadOption1.srcObject);
        }
        panelDisplayExcutor1.Invoke(resourceLoadOption1);
        Hashtable hash = GetTweenHash();
        hash.Add(iTween.iTweenArgs.oncomplete, (iTween.iTweenCallBack)OnComplete);
        iTween.ScaleTo(resourceLoadOption1.srcObject, hash);
    }

    public void Handle_Close()
    {     
        if (resourceLoadOption1.srcObject != null)
        {
            iTween.Stop(resourceLoadOption1.srcObject);
        }
        Hashtable hash = GetTweenHash();
        hash.Add(iTween.iTweenArgs.oncomplete, (iTween.iTweenCallBack)OnComplete_Close);
        iTween.ScaleTo(resourceLoadOption1.srcObject, hash);
    }


    Hashtable GetTweenHash()
    {
        GameObject target = resourceLoadOption1.srcObject;
        // The type follows OpenEffect or CloseEffect by operation; any type other than scaleUp or
        // scaleDown leaves the hashtable null and the start scale at 1.
        var _panelEffectType = (panelEffectOperation1 == PanelEffectOperation.open ? resourceLoadOption1.OpenEffect : resourceLoadOption1.CloseEffect);
        Hashtable _hashtable = null;
        float _current = 1;
        float _duration = 0.3f;
        if (_panelEffectType == PanelEffectType.scaleUp)
        {
            _current = 0.4f;
            _hashtable = iTween.Hash(iTween.iTweenArgs.scale, Vector3.one, iTween.iTweenArgs.time, _duration, iTween.iTweenArgs.easetype, iTween.EaseType.easeOutBack);
        }
        else if (_panelEffectType == PanelEffectType.scaleDown)
        {
            _current = 1f;
            _hashtable = iTween.Hash(iTween.iTweenArgs.scale, Vector3.one * 0.6f, iTween.iTweenArgs.time, _duration, iTween.iTweenArgs.easetype, iTween.EaseType.easeInBack);
        }
        // Only x and y are compared, but the reset writes all three axes, so z also takes the
        // start value.
        if (target.transform.localScale.x != _current || target.transform.localScale.y != _current)
        {
            target.transform.localScale = Vector3.one * _current;
        }

        return _hashtable;
    }

    void OnComplete(GameObject target, object obj)
    {
        resourceLoadOption1 = null; 
        panelDisplayExcutor1 = null;
        PanelEffectUtil.Instance.OnComplete();
    }

    void OnComplete_Close(GameObject target, object obj = null)
    {
        if (panelDisplayExcutor1 != null)
        {
            panelDisplayExcutor1.Invoke(resourceLoadOption1);
        }

        if (target != null)
        {
            // The scaleDown tween leaves the object at 0.6; resetting it after the executor means
            // a later open does not start from the shrunken size.
            if (target.transform.localScale.x != 1 || target.transform.localScale.y != 1)
            {
                target.transform.localScale = Vector3.one;
            }
        }

        resourceLoadOption1 = null;
        panelDisplayExcutor1 = null;
        PanelEffectUtil.Instance.OnComplete();
    }
}
