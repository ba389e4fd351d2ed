/*
 * Runs panel open and close effects one at a time. Each request builds a new handler for the
 * panel's OpenEffect or CloseEffect and fills in its executor, operation and load options. The
 * handler either starts at once or is appended to a first-in, first-out list when another handler
 * is running. A handler calls OnComplete when done, and the next queued one starts after a 0.1
 * delay. The HandlerBase setter sets LayerManager.isPlayEffect to true when a handler becomes
 * current and to false when the slot is cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using common;

public class PanelEffectUtil
{
    /// <summary>
    /// Created lazily on first access to Instance.
    /// </summary>
    static PanelEffectUtil _instance;

    PanelEffectHandlerBase currentHandler;
    /// <summary>
    /// Pending handlers in arrival order; index 0 runs next.
    /// </summary>
    List<PanelEffectHandlerBase> panelEffectHandlers = new List<PanelEffectHandlerBase>();

    public static PanelEffectUtil Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new PanelEffectUtil();
            }
            return _instance;
        }
    }

    private PanelEffectHandlerBase HandlerBase
    {
        get => currentHandler;
        // isPlayEffect is written only on null/non-null transitions, so replacing one handler
        // directly with another keeps it true.
        set
        {
            if (currentHandler == null && value != null)
            {
                LayerManager.GetInstance().isPlayEffect = true;
            }
            else if (currentHandler != null && value == null)
            {
                LayerManager.GetInstance().isPlayEffect = false;
            }
            currentHandler = value;
        }
    }

    /// <summary>
    /// 打开面板的特效模块
    /// </summary>
    /// <param name="resourceLoadOption"></param>
    /// <param name="displayExcutor"></param>
    public void DoPanelHandler_Open(ResourceLoadOption resourceLoadOption, PanelDisplayExcutor displayExcutor)
    {
        // An open for a prefab that is already opening, whether running or queued, is dropped. If
        // the running handler for that prefab is closing, the check returns false and the open
        // queues behind it.
        if(CheckPanelResourceLoadOpOf(resourceLoadOption.PrefabName,true))
        {
            return;
        }
        var _panelEffectHandlerBase = ActivatePanelEffectHandlerBase(resourceLoadOption.OpenEffect);
        _panelEffectHandlerBase.panelDisplayExcutor1 = displayExcutor;
        _panelEffectHandlerBase.panelEffectOperation1 = PanelEffectOperation.open;
        _panelEffectHandlerBase.resourceLoadOption1 = resourceLoadOption;
        ExcuteCurrentHandler(_panelEffectHandlerBase);
    }

    void ExcuteCurrentHandler(PanelEffectHandlerBase panelEffectHandlerBase)
    {
        // While any handler is current, new requests are queued and never interrupt it.
        if(HandlerBase != null)
        {
            panelEffectHandlers.Add(panelEffectHandlerBase);
        }
        else
        {
            HandlerBase = panelEffectHandlerBase;
            HandlerBase.Handle_Open();
        }
    }

    /// <summary>
    /// 面板关闭时的特效模块
    /// </summary>
    /// <param name="resourceLoadOption"></param>
    /// <param name="displayExcutor"></param>
    public void DoPanelHandler_Close(ResourceLoadOption resourceLoadOption, PanelDisplayExcutor displayExcutor)
    {
        // Closes are not de-duplicated, so repeated closes for the same prefab all queue.
        var _panelEffectHandlerBase = ActivatePanelEffectHandlerBase(resourceLoadOption.CloseEffect);
        _panelEffectHandlerBase.resourceLoadOption1 = resourceLoadOption;
        _panelEffectHandlerBase.panelDisplayExcutor1 = displayExcutor;
        _panelEffectHandlerBase.panelEffectOperation1 = PanelEffectOperation.close;
        ExcuteCurrentHandler_Close(_panelEffectHandlerBase);
    }

    void ExcuteCurrentHandler_Close(PanelEffectHandlerBase panelEffectHandlerBase)
    {
        if (HandlerBase != null)
        {
            panelEffectHandlers.Add(panelEffectHandlerBase);
        }
        else
        {
            HandlerBase = panelEffectHandlerBase;
            HandlerBase.Handle_Close();
        }
    }

    PanelEffectHandlerBase ActivatePanelEffectHandlerBase(PanelEffectType type)
    {
        PanelEffectHandlerBase _panelEffectHandlerBase = null;
        // Each call returns a new instance, so no tween state is shared between requests; types
        // not listed give null.
        switch (type)
        {
            case PanelEffectType.alphaFadeOut:
            case PanelEffectType.alphaFadeIn:
                {
                    _panelEffectHandlerBase = new PanelEffectFadeHandler();
                }
                break;
            case PanelEffectType.scaleUp:
            case PanelEffectType.scaleDown:
                {
                    _panelEffectHandlerBase = new PanelEffectScaleHandler();
                }
                break;
            case PanelEffectType.blackFadeInOut:
                {
                    _panelEffectHandlerBase = new PanelEffectBlackFadeInOutHandler();
                }
                break;
            case PanelEffectType.blurScale:
                {
                    _panelEffectHandlerBase = new PanelEffectBlurScaleHandler();
                }
                break;
            case PanelEffectType.blur:
                {
                    _panelEffectHandlerBase = new PanelEffectBlurHandler();
                }
                break;
            case PanelEffectType.movebottom:
            case PanelEffectType.movetop:
            case PanelEffectType.moveleft:
            case PanelEffectType.moveright:
                {
                    _panelEffectHandlerBase = new PanelEffectMoveHandler();
                }
                break;
            case PanelEffectType.slidetop:
            case PanelEffectType.slidebottom:
            case PanelEffectType.slideleft:
            case PanelEffectType.slideright:
                {
                    _panelEffectHandlerBase = new PanelEffectSlideHandler();
                }
                break;
            default:
                break;
        }
        return _panelEffectHandlerBase;
    }

    public void OnComplete()
    {
        // HandlerBase stays set during the 0.1 delay, so requests arriving in that gap queue
        // behind the existing entries instead of starting at once.
        if(panelEffectHandlers.Count > 0)
        {
            TimerUtils.getInstance().StartTimer(0.1f, CheckNextHandlerBase, null, 1, 1);
        }
        else
        {
            // With nothing queued the current slot is cleared, which also resets isPlayEffect.
            HandlerBase = null;
        }
    }

    void CheckNextHandlerBase()
    {
        if(panelEffectHandlers.Count > 0)
        {
            HandlerBase = panelEffectHandlers[0];
            panelEffectHandlers.RemoveAt(0);

            if (HandlerBase.panelEffectOperation1 == PanelEffectOperation.open)
            {
                HandlerBase.Handle_Open();
            }
            else
            {
                GameObject srcObject = HandlerBase.resourceLoadOption1.srcObject;

                // A queued close whose panel is gone or inactive is skipped. Its references are
                // cleared, and OnComplete moves on to the next entry or clears the slot.
                if(srcObject == null || !srcObject.activeSelf)
                {
                    HandlerBase.panelDisplayExcutor1 = null;
                    HandlerBase.resourceLoadOption1 = null;
                    OnComplete();
                }
                else
                {
                    HandlerBase.Handle_Close();
                }
            }            
        }
        else
        {
            HandlerBase = null;
        }
    }

    /// <summary>
    /// 移除所有指定的资源队列加载参数
    /// </summary>
    /// <param name="path"></param>
    public void RemoveAllPanelResourceLoadOption(string path)
    {
        if(panelEffectHandlers.Count > 0)
        {
            // Removing at i and stepping i and length back keeps the scan on the element that
            // shifted into the removed slot, so adjacent matches are all removed. Queued closes
            // for the prefab are kept.
            for(int i = 0, length = panelEffectHandlers.Count; i < length; i++)
            {
                var _handlerBase = panelEffectHandlers[i];
                if(_handlerBase.resourceLoadOption1.PrefabName == path && _handlerBase.panelEffectOperation1 == PanelEffectOperation.open)
                {
                    panelEffectHandlers.RemoveAt(i);
                    i--;
                    length--;
                }
            }
        }
    }

    public bool CheckPanelResourceLoadOpOfCloseState(string path)
    {
        // Looks only at the running handler, not the queue; the null-conditional access covers a
        // handler whose options were already cleared.
        return HandlerBase != null && HandlerBase.resourceLoadOption1?.PrefabName == path && HandlerBase.panelEffectOperation1 == PanelEffectOperation.close;
    }

    public bool CheckPanelResourceLoadOpOf(string path, bool isCheckList = false)
    {
        // If the running handler belongs to the prefab, its operation decides the answer and the
        // queue is not scanned, even when isCheckList is set.
        if(HandlerBase != null && HandlerBase.resourceLoadOption1?.PrefabName == path)
        {
            return HandlerBase.panelEffectOperation1 == PanelEffectOperation.open;
        }
        if(isCheckList && panelEffectHandlers.Count > 0)
        {
            for (int i = 0, length = panelEffectHandlers.Count; i < length; i++)
            {
                var _handlerBase = panelEffectHandlers[i];
                if (_handlerBase.resourceLoadOption1.PrefabName == path && _handlerBase.panelEffectOperation1 == PanelEffectOperation.open)
                {
                    return true;                   
                }
            }
        }
        return false;
    }
}



/// <summary>
/// PanelEffectUtil sets all three properties on a new handler before calling Handle_Open or
/// Handle_Close. It reads panelEffectOperation1 and resourceLoadOption1 back while the handler is
/// queued or running.
/// </summary>
public interface PanelEffectHandlerBase
{
    PanelDisplayExcutor panelDisplayExcutor1 { get; set; }
    PanelEffectOperation panelEffectOperation1 { get; set; }
    ResourceLoadOption resourceLoadOption1 { get; set; }

    void Handle_Open();
    void Handle_Close();
}
