/*
 * Slides a panel between its resting position and a point just outside its parent along one edge,
 * using a 0.3 local-position tween. Open runs the display executor, then moves the panel from
 * off-screen to OriginalPosition. Close moves it from its current position to off-screen, runs the
 * executor when the tween ends, and puts the panel back at OriginalPosition. GetTweenHash places
 * the object at the tween's start point before returning the tween settings.
 */
using System.Collections;
using UnityEngine;

public class PanelEffectMoveHandler : PanelEffectHandlerBase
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
            iTween.Stop(resourceLoadOption1.srcObject);
        }
        panelDisplayExcutor1.Invoke(resourceLoadOption1);

        Hashtable hash = GetTweenHash();
        hash.Add(iTween.iTweenArgs.oncomplete, (iTween.iTweenCallBack)OnComplete);
        iTween.MoveTo(resourceLoadOption1.srcObject, hash);
    }

    public void Handle_Close()
    {
        if(resourceLoadOption1.srcObject != null)
        {
            iTween.Stop(resourceLoadOption1.srcObject);
        }
        Hashtable hash = GetTweenHash();
        hash.Add(iTween.iTweenArgs.oncomplete, (iTween.iTweenCallBack)OnComplete_Close);
        iTween.MoveTo(resourceLoadOption1.srcObject, hash);
    }


    Hashtable GetTweenHash()
    {
        GameObject _srcObject = resourceLoadOption1.srcObject;
        float _duration = 0.3f;
        Vector3 _fromPos, _toPosition;
        var _rect = (resourceLoadOption1.srcObject.transform as RectTransform).rect;
        var _parentRect = ((resourceLoadOption1.srcObject.transform.parent as RectTransform).rect);
        iTween.EaseType _easeType;
        PanelEffectType _panelEffectType;
        float overshootDis = 0;//原画标出屏幕的范围大小
        // Open eases in and out toward the stored OriginalPosition; close accelerates away from
        // wherever the panel currently is.
        if (panelEffectOperation1 == PanelEffectOperation.open)
        {
            _panelEffectType = resourceLoadOption1.OpenEffect;
            _easeType = iTween.EaseType.easeInOutCubic;
            _toPosition = resourceLoadOption1.OriginalPosition;
        }
        else
        {
            _panelEffectType = resourceLoadOption1.CloseEffect;
            _easeType = iTween.EaseType.easeInCubic;
            _toPosition = _srcObject.transform.localPosition;
        }
        // The offset cancels the resting coordinate, so the start point depends only on the sizes.
        // For movebottom with parent height 1000 and panel height 400, y = -(400 + 600/2) = -700
        // whatever the resting y is, the same as -(1000 + 400) / 2. The other branches mirror this
        // upward, to the right, and, for moveleft or any other type, to the left.
        if (_panelEffectType == PanelEffectType.movebottom)
        {           
            _fromPos = new Vector3(_toPosition.x, _toPosition.y - ((_rect.height + (_parentRect.height - _rect.height) / 2) + _toPosition.y) + overshootDis, 0);
        }
        else if (_panelEffectType == PanelEffectType.movetop)
        {
            _fromPos = new Vector3(_toPosition.x, _toPosition.y + ((_rect.height + (_parentRect.height - _rect.height) / 2) - _toPosition.y) - overshootDis, 0);
        }
        else if (_panelEffectType == PanelEffectType.moveright)
        {
            _fromPos = new Vector3(_toPosition.x + ((_rect.width + (_parentRect.width - _rect.width) / 2) - _toPosition.x) - overshootDis, _toPosition.y, 0);
        }
        else
        {
            _fromPos = new Vector3(_toPosition.x - ((_rect.width + (_parentRect.width - _rect.width) / 2) + _toPosition.x) + overshootDis, _toPosition.y, 0);
        }


        // For close the endpoints are swapped, so the tween starts at the current position and
        // ends off-screen.
        if(panelEffectOperation1 == PanelEffectOperation.close)
        {
            Vector3 temp = _fromPos;
            _fromPos = _toPosition;
            _toPosition = temp;
        }

        // Placing the object at the start point makes the MoveTo tween begin there; on close the
        // start point is the current position, so nothing jumps.
        if (_srcObject.transform.localPosition.x != _fromPos.x || _srcObject.transform.localPosition.y != _fromPos.y)
        {
            _srcObject.transform.localPosition = _fromPos;
        }
        

        return iTween.Hash(iTween.iTweenArgs.position, _toPosition, iTween.iTweenArgs.islocal, true, iTween.iTweenArgs.time, _duration, iTween.iTweenArgs.easetype, _easeType);
    }

    void OnComplete(GameObject gameObject, object obj)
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
            // Returning to OriginalPosition after the executor leaves the panel at its resting
            // place instead of off-screen.
            target.transform.localPosition = resourceLoadOption1.OriginalPosition;
        }
        resourceLoadOption1 = null;
        panelDisplayExcutor1 = null;
        PanelEffectUtil.Instance.OnComplete();
    }
}
