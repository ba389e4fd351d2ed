/*
 * Slides a panel in while pushing its background layer out, and slides the panel out on close, all
 * over 0.8 with cubic easing. On open, the first layer named in LayerNames moves from where it
 * stands to just outside its parent. Meanwhile the panel moves from just outside its entry edge to
 * OriginalPosition, and when its tween ends the named layers are revoked through LayerManager. On
 * close, the panel moves from its current position off-screen along CloseEffect. The executor then
 * runs and the panel is placed back at OriginalPosition.
 */
using System.Collections;
using UnityEngine;

public class PanelEffectSlideHandler : PanelEffectHandlerBase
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

        string[] _layerNames = resourceLoadOption1.LayerNames;
        // LayerNames is cleared for the executor call and restored right after, so the executor
        // sees no layer names while OnComplete can still read them to revoke the layers.
        resourceLoadOption1.LayerNames = null;

        panelDisplayExcutor1.Invoke(resourceLoadOption1);

        // A null array skips the background slide entirely; an empty one only logs.
        if (_layerNames != null)
        {
            resourceLoadOption1.LayerNames = _layerNames;

            if (_layerNames.Length > 0)
            {
                GameObject _gameObject = LayerManager.GetInstance().GetLayer(_layerNames[0]);
                if (_gameObject != null)
                {
                    // Earlier tweens on the layer are stopped so its slide-out does not compete
                    // with them.
                    iTween.Stop(_gameObject);

                    Hashtable hashtable1 = GetSlideTweenHash(_gameObject);
                    iTween.MoveTo(_gameObject, hashtable1);
                }
            }
            else
            {
                Debug.Log("layername len == 0");
            }
        }

        // Only the panel tween carries a completion callback; the layer tween ends at the same
        // moment because both use slideDuration.
        Hashtable hash = GetTweenHash(resourceLoadOption1.srcObject);
        hash.Add(iTween.iTweenArgs.oncomplete, (iTween.iTweenCallBack)OnComplete);
        iTween.MoveTo(resourceLoadOption1.srcObject, hash);
    }

    public void Handle_Close()
    {
        if(resourceLoadOption1.srcObject != null)
        {
            iTween.Stop(resourceLoadOption1.srcObject);
        }

        Hashtable hash = GetTweenHash2(resourceLoadOption1.srcObject);
        hash.Add(iTween.iTweenArgs.oncomplete, (iTween.iTweenCallBack)OnComplete_Close);
        iTween.MoveTo(resourceLoadOption1.srcObject, hash);
    }

    /// <summary>
    /// The slide duration in seconds (0.8) shared by all three tweens.
    /// </summary>
    float slideDuration = 0.8f;
    /// <summary>
    /// 幻灯片显示面板的特效
    /// </summary>
    /// <param name="target"></param>
    /// <returns></returns>
    Hashtable GetTweenHash(GameObject target)
    {
        float _duration = slideDuration;

        Vector3 _fromPos, _toPosition;

        var _rect = (target.transform as RectTransform).rect;

        var _parentRect = ((target.transform.parent as RectTransform).rect);

        iTween.EaseType _easeType = iTween.EaseType.easeInOutCubic;
        PanelEffectType _panelEffectType = resourceLoadOption1.OpenEffect;
        float _overshootDis = 0;//原画标出屏幕的范围大小

        _toPosition = resourceLoadOption1.OriginalPosition;

        if (_panelEffectType == PanelEffectType.slidebottom)
        {
            // The resting y cancels out. With parent height 1000 and panel height 400, slidebottom
            // starts at y = -(400 + 600/2) = -700 for any resting y, so the panel rises from below
            // the parent. slidetop gives +700, slideright the matching +x side, and slideleft or
            // any other type the -x side.
            _fromPos = new Vector3(_toPosition.x, _toPosition.y - ((_rect.height + (_parentRect.height - _rect.height) / 2) + _toPosition.y) + _overshootDis, 0);
        }
        else if (_panelEffectType == PanelEffectType.slidetop)
        {
            _fromPos = new Vector3(_toPosition.x, _toPosition.y + ((_rect.height + (_parentRect.height - _rect.height) / 2) - _toPosition.y) - _overshootDis, 0);
        }
        else if (_panelEffectType == PanelEffectType.slideright)
        {
            _fromPos = new Vector3(_toPosition.x + ((_rect.width + (_parentRect.width - _rect.width) / 2) - _toPosition.x) - _overshootDis, _toPosition.y, 0);
        }
        else
        {
            _fromPos = new Vector3(_toPosition.x - ((_rect.width + (_parentRect.width - _rect.width) / 2) + _toPosition.x) + _overshootDis, _toPosition.y, 0);
        }

        if (target.transform.localPosition.x != _fromPos.x || target.transform.localPosition.y != _fromPos.y)
        {
            target.transform.localPosition = _fromPos;
        }

        return iTween.Hash(iTween.iTweenArgs.position, _toPosition, iTween.iTweenArgs.islocal, true, iTween.iTweenArgs.time, _duration, iTween.iTweenArgs.easetype, _easeType);
    }

    /// <summary>
    /// 幻灯片背景层特效
    /// </summary>
    /// <param name="go"></param>
    /// <returns></returns>
    Hashtable GetSlideTweenHash(GameObject go)
    {
        float _duration = slideDuration;
        Vector3 _fromPos, _toPosition;
        var _rect = (go.transform as RectTransform).rect;
        var _parentRect = ((go.transform.parent as RectTransform).rect);
        iTween.EaseType _easeType = iTween.EaseType.easeInOutCubic;
        PanelEffectType _panelEffectType = resourceLoadOption1.OpenEffect;
        float _overshootDis = 0;//原画标出屏幕的范围大小

        // The layer's current position is the start of the returned tween, not its end.
        _toPosition = go.transform.localPosition;

        // Directions are mirrored against the panel's: slidetop sends the layer below, slidebottom
        // above, slideleft to the right, and anything else to the left. The layer therefore leaves
        // in the same direction the panel travels.
        if (_panelEffectType == PanelEffectType.slidetop)
        {
            _fromPos = new Vector3(_toPosition.x, _toPosition.y - ((_rect.height + (_parentRect.height - _rect.height) / 2) + _toPosition.y) + _overshootDis, 0);
        }
        else if (_panelEffectType == PanelEffectType.slidebottom)
        {
            _fromPos = new Vector3(_toPosition.x, _toPosition.y + ((_rect.height + (_parentRect.height - _rect.height) / 2) - _toPosition.y) - _overshootDis, 0);
        }
        else if (_panelEffectType == PanelEffectType.slideleft)
        {
            _fromPos = new Vector3(_toPosition.x + ((_rect.width + (_parentRect.width - _rect.width) / 2) - _toPosition.x) - _overshootDis, _toPosition.y, 0);
        }
        else
        {
            _fromPos = new Vector3(_toPosition.x - ((_rect.width + (_parentRect.width - _rect.width) / 2) + _toPosition.x) + _overshootDis, _toPosition.y, 0);
        }


        // The layer is only ever set to its own current position here, so this step never moves
        // it.
        if (go.transform.localPosition.x != _fromPos.x || go.transform.localPosition.y != _fromPos.y)
        {
            go.transform.localPosition = _toPosition;
        }
        

        // The tween ends at the off-screen point, so the layer moves out while the panel moves in.
        return iTween.Hash(iTween.iTweenArgs.position, _fromPos, iTween.iTweenArgs.islocal, true, iTween.iTweenArgs.time, _duration, iTween.iTweenArgs.easetype, _easeType);
    }

    Hashtable GetTweenHash2(GameObject target)
    {
        float _duration = slideDuration;

        Vector3 _fromPos, _toPosition;

        var _rect = (target.transform as RectTransform).rect;

        var _parentRect = ((target.transform.parent as RectTransform).rect);

        iTween.EaseType _easeType = iTween.EaseType.easeInOutCubic;
        PanelEffectType _panelEffectType = resourceLoadOption1.CloseEffect;
        float _overshootDis = 0;//原画标出屏幕的范围大小

        // For close the current position is the start and the computed off-screen point is the
        // end, reversing the open path.
        _toPosition = target.transform.localPosition;

        if (_panelEffectType == PanelEffectType.slidebottom)
        {
            _fromPos = new Vector3(_toPosition.x, _toPosition.y - ((_rect.height + (_parentRect.height - _rect.height) / 2) + _toPosition.y) + _overshootDis, 0);
        }
        else if (_panelEffectType == PanelEffectType.slidetop)
        {
            _fromPos = new Vector3(_toPosition.x, _toPosition.y + ((_rect.height + (_parentRect.height - _rect.height) / 2) - _toPosition.y) - _overshootDis, 0);
        }
        else if (_panelEffectType == PanelEffectType.slideright)
        {
            _fromPos = new Vector3(_toPosition.x + ((_rect.width + (_parentRect.width - _rect.width) / 2) - _toPosition.x) - _overshootDis, _toPosition.y, 0);
        }
        else
        {
            _fromPos = new Vector3(_toPosition.x - ((_rect.width + (_parentRect.width - _rect.width) / 2) + _toPosition.x) + _overshootDis, _toPosition.y, 0);
        }

        // This writes back the current position, so the slide-out starts from wherever the panel
        // is.
        if (target.transform.localPosition.x != _fromPos.x || target.transform.localPosition.y != _fromPos.y)
        {
            target.transform.localPosition = _toPosition;
        }


        return iTween.Hash(iTween.iTweenArgs.position, _fromPos, iTween.iTweenArgs.islocal, true, iTween.iTweenArgs.time, _duration, iTween.iTweenArgs.easetype, _easeType);
    }

    void OnComplete(GameObject target, object obj)
    {
        // Layers are revoked only after the panel has arrived, so the background stays until the
        // slide-in completes.
        if(resourceLoadOption1.LayerNames != null)
        {
            LayerManager.GetInstance().RevokeLayers(resourceLoadOption1.LayerNames, true);
        }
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
            // Restoring OriginalPosition after the executor leaves the panel at rest instead of
            // off-screen.
            target.transform.localPosition = resourceLoadOption1.OriginalPosition;
        }
        resourceLoadOption1 = null;
        panelDisplayExcutor1 = null;
        PanelEffectUtil.Instance.OnComplete();
    }
}
