/*
 * Plays a two-stage panel transition. A mask image is created on the tip layer and faded in over
 * 0.2; on open, the first named background layer is scaled up at the same time. When the mask
 * fade-in ends, the display executor runs and the mask fades back out. If a layer was scaled, the
 * panel's source object also eases from 1.2 back to unit scale. After the fade-out the mask is
 * destroyed, the handler drops its references, and PanelEffectUtil is told to move on to the next
 * queued effect. Handle_Close runs the same mask sequence without any scaling.
 */
using System;
using System.Collections;
using UnityEngine;

public class PanelEffectBlurScaleHandler : PanelEffectHandlerBase
{
    private PanelDisplayExcutor panelDisplayExcutor;
    private PanelEffectOperation panelEffectOperation;
    private ResourceLoadOption resourceLoadOption;

    public PanelDisplayExcutor panelDisplayExcutor1 { get => panelDisplayExcutor; set => panelDisplayExcutor = value; }
    public PanelEffectOperation panelEffectOperation1 { get => panelEffectOperation; set => panelEffectOperation = value; }
    public ResourceLoadOption resourceLoadOption1 { get => resourceLoadOption; set => resourceLoadOption = value; }

    public void Handle_Open()
    {
        PlayBlurEffect();
        PlayPanelScaleEffect();
    }

    public void Handle_Close()
    {
        PlayBlurEffect();
    }


    /// <summary>
    /// Length of the mask fade in each direction; the scale tweens run 0.05 shorter.
    /// </summary>
    const float DURATION = 0.2f;

    /// <summary>
    /// Set only when PlayPanelScaleEffect found a layer to tween; it decides whether the source
    /// object gets its 1.2-to-1 restore tween after the mask fade-in.
    /// </summary>
    bool hasScaleEffect;
    /// <summary>
    /// Mask instance owned by this handler: created lazily, then destroyed and nulled when the
    /// fade-out finishes.
    /// </summary>
    RectTransform mMaskRawImage;


    void PlayBlurEffect()
    {
        if(mMaskRawImage == null)
        {
            CreateMaskRawImage();
        }
        else
        {
            // Any running fade on an existing mask is stopped so the new 0-to-1 tween does not run
            // alongside it.
            iTween.Stop(mMaskRawImage.gameObject);
        }

        Hashtable hash = GetAlphaTweenHash(0, 1);
        // On each tween step iTween passes the current value here, and Ontween_BlurEffect writes
        // it as the mask alpha.
        hash.Add(iTween.iTweenArgs.onupdate, (iTween.iTweenCallBack)Ontween_BlurEffect);
        hash.Add(iTween.iTweenArgs.oncomplete, (iTween.iTweenCallBack)OnTweenComplete_BlurEffect);
        iTween.ValueTo(mMaskRawImage.gameObject, hash);
    }

    void PlayPanelScaleEffect()
    {
        // Only the first layer name is used; a null or empty array means no scale effect and
        // leaves hasScaleEffect false.
        string[] _layerNames = resourceLoadOption1.LayerNames;
        if (_layerNames != null && _layerNames.Length > 0)
        {
            GameObject _gameObject = LayerManager.GetInstance().GetLayer(_layerNames[0]);
            if (_gameObject != null)
            {
                iTween.Stop(_gameObject);

                Hashtable hash = GetScaleTweenHash(_gameObject);
                hash.Add(iTween.iTweenArgs.oncomplete, (iTween.iTweenCallBack)OnTweenComplete_ScaleEffect);

                iTween.ScaleTo(_gameObject, hash);
                hasScaleEffect = true;
            }
        }
    }

    void OnTweenComplete_ScaleEffect(GameObject target, object obj)
    {
        // Snaps the layer straight back to unit scale as soon as its tween toward 1.5 ends.
        if(target.transform.localScale.x != 1 || target.transform.localScale.y != 1)
        {
            target.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// 背景层特效hash
    /// </summary>
    /// <param name="go"></param>
    /// <returns></returns>
    Hashtable GetScaleTweenHash(GameObject go)
    {
        float _originalScale = 1;
        // 0.2 - 0.05 = 0.15s keeps the scale shorter than the 0.2s mask fade.
        float _duration = DURATION - 0.05f;
        Hashtable hashtable = iTween.Hash(iTween.iTweenArgs.scale,Vector3.one * 1.5f, iTween.iTweenArgs.time, _duration, iTween.iTweenArgs.easetype, iTween.EaseType.easeInOutCubic);
        // The layer is reset to unit scale first, so the tween always runs from 1 to 1.5 even if
        // an earlier tween was interrupted.
        if (go.transform.localScale.x != _originalScale || go.transform.localScale.y != _originalScale)
        {
            go.transform.localScale = Vector3.one * _originalScale;
        }
        return hashtable;
    }

    /// <summary>
    /// 还原缩放hash
    /// </summary>
    /// <returns></returns>
    Hashtable GetScaleTweenHash_Original()
    {
        // Snaps the panel's source object to 1.2 so the returned tween eases it down to 1 over
        // 0.15.
        GameObject target = resourceLoadOption1.srcObject;
        float _originalScale = 1.2f;
        float _duration = DURATION - 0.05f;
        Hashtable hashtable = iTween.Hash(iTween.iTweenArgs.scale, Vector3.one, iTween.iTweenArgs.time, _duration, iTween.iTweenArgs.easetype, iTween.EaseType.easeInOutCubic);
        if (target.transform.localScale.x != _originalScale || target.transform.localScale.y != _originalScale)
        {
            target.transform.localScale = Vector3.one * _originalScale;
        }
        return hashtable;
    }

    Hashtable GetAlphaTweenHash(float fValue, float tValue)
    {
        float v = DURATION;
        return iTween.Hash(iTween.iTweenArgs.from, fValue, iTween.iTweenArgs.to, tValue, iTween.iTweenArgs.time, v, iTween.iTweenArgs.easetype, iTween.EaseType.easeOutCubic);
    }

    void UpdateAlpha(float a)
    {
        if(mMaskRawImage == null)
        {
            return;
        }
        // Only the mask root's CanvasRenderer is changed; renderers on its children keep their own
        // alpha.
        CanvasRenderer canvasRenderer = mMaskRawImage.GetComponent<CanvasRenderer>();
        canvasRenderer.SetAlpha(a);
    }

    void OnTweenComplete_BlurEffect(GameObject target, object arg)
    {
        // The executor runs at the peak of the mask fade, when the mask alpha has just reached 1.
        panelDisplayExcutor1.Invoke(resourceLoadOption1);


        Hashtable hash = GetAlphaTweenHash(1, 0);
        hash.Add(iTween.iTweenArgs.onupdate, (iTween.iTweenCallBack)Ontween_BlurEffect);
        hash.Add(iTween.iTweenArgs.oncomplete, (iTween.iTweenCallBack)OnTweenComplete_BlurEffect_Close);
        iTween.ValueTo(mMaskRawImage.gameObject, hash);

        if (hasScaleEffect)
        {
            iTween.ScaleTo(resourceLoadOption1.srcObject, GetScaleTweenHash_Original());
        }
    }

    void Ontween_BlurEffect(GameObject e, object o)
    {
        UpdateAlpha((float)o);
    }

    void OnTweenComplete_BlurEffect_Close(GameObject target, object arg)
    {
        // The GameObject is captured before the field is nulled so it can still be destroyed
        // afterwards.
        GameObject _gameObject = mMaskRawImage.gameObject;
        resourceLoadOption1 = null;
        mMaskRawImage = null;
        panelDisplayExcutor1 = null;
        UnityEngine.Object.Destroy(_gameObject);
        PanelEffectUtil.Instance.OnComplete();
    }

    void CreateMaskRawImage()
    {
        string _resPathPanelEffectUtil = "ART_Commons/Bg/Pant_V2/PRE_PantV2_BG_MaskBg";
        GameObject go = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load<GameObject>(_resPathPanelEffectUtil), Vector3.zero, Quaternion.identity);
        // Hidden from the hierarchy view, it starts at alpha 0 so it does not show before the
        // fade, and LayerManager then moves it under LAYER_TIP.
        go.hideFlags = HideFlags.HideInHierarchy;
        mMaskRawImage = go.transform as RectTransform;
        UpdateAlpha(0);
        LayerManager.GetInstance().MoveToLayer(mMaskRawImage, LayerType.LAYER_TIP);
    }
}
