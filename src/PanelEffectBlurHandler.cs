/*
 * Blurs the view during a panel transition with a BlurOptimized component on a scene object: blur
 * strength tweens linearly from 0 to 1 over 0.2 seconds, the panel display step runs at full blur,
 * then the blur tweens back and the component is destroyed. On open it can also scale the object
 * at the first camera path to 1.2 and, after the panel step, scale resourceLoadOption1.UIRoot from
 * 1.2 back to 1. panelDisplayExcutor1 and resourceLoadOption1 must be set before Handle_Open or
 * Handle_Close.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class PanelEffectBlurHandler : PanelEffectHandlerBase
{
    public PanelDisplayExcutor panelDisplayExcutor1 { get; set; }
    public PanelEffectOperation panelEffectOperation1 { get; set; }
    public ResourceLoadOption resourceLoadOption1 { get; set; }
    /// <summary>
    /// Length of each blur tween in seconds; the scale tweens use this minus 0.05, i.e. 0.15
    /// seconds.
    /// </summary>
    private float time = 0.2f;
    /// <summary>
    /// Scale reached on open; a value of exactly 1 skips the camera scaling.
    /// </summary>
    private float targetScaleFactor = 1.2f;
    /// <summary>
    /// True only when a camera object was found and scaled, which tells OnTweenShowComplete to
    /// scale the UI root back.
    /// </summary>
    private bool haveTransform;
    private BlurOptimized mBlurEffect;

    public void Handle_Open()
    {
        Fade();

        if (targetScaleFactor != 1f)
        {
            ScaleCamera();
        }
    }

    public void Handle_Close()
    {
        Fade();
    }

    /// <summary>
    /// 模糊处理
    /// </summary>
    void Fade()
    {
        // Stopping existing tweens on the blur object makes a repeated call restart from zero
        // blur.
        if (mBlurEffect == null)
        {
            CreateBlur();
        }
        else
        {
            iTween.Stop(mBlurEffect.gameObject);
        }

        Hashtable args = CreateFadeHashtable(0f, 1f);
        args.Add(AA_BK.AA.sx(), new iTween.iTweenCallBack(OnUpdateFade));
        args.Add(AA_BK.AA.sy(), new iTween.iTweenCallBack(OnTweenShowComplete));
        iTween.ValueTo(mBlurEffect.gameObject, args);
    }

    /// <summary>
    /// 1.2f * targetScale
    /// </summary>
    void ScaleCamera()
    {
        string[] cameraPath = resourceLoadOption1.CameraPath;
        if (cameraPath == null || cameraPath.Length == 0)
        {
            return;
        }

        // Only the first path is used; if no object is found, nothing scales and haveTransform
        // stays false.
        var mainCamera = LayerManager.GetInstance().FindGameObject(cameraPath[0]);
        if (mainCamera != null)
        {
            iTween.Stop(mainCamera);
            var args = GetToScaleHashTable(mainCamera);
            args.Add(AA_BK.AA.sy(), new iTween.iTweenCallBack(CallbackAfterScaleToTargetScale));
            iTween.ScaleTo(mainCamera, args);
            // Cleared when the effect completes, so a later Hide on this instance does not tween the
            // UI root.
            haveTransform = true;
        }
    }

    /// <summary>
    /// Runs when the camera object reaches the target scale and snaps it straight back to 1, so the
    /// enlarged scale lasts only until the tween ends.
    /// </summary>
    void CallbackAfterScaleToTargetScale(GameObject go, object param)
    {
        Vector3 scale = go.transform.localScale;
        if (scale.x != 1f || scale.y != 1f)
        {
            go.transform.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// 正向
    /// </summary>
    Hashtable GetToScaleHashTable(GameObject mainCamera)
    {
        float initSacale = 1f;
        float targetTime = this.time - 0.05f;
        var args = iTween.Hash(
            AA_BK.AA.td(), Vector3.one * targetScaleFactor,
            AA_BK.AA.tc(), iTween.EaseType.easeInCubic,
            AA_BK.AA.tb(), targetTime
        );

        // The camera object is reset to scale 1 before the tween starts, so every zoom begins at 1
        // even if an earlier one was interrupted.
        if (mainCamera.transform.localScale.x != initSacale || mainCamera.transform.localScale.y != initSacale)
        {
            mainCamera.transform.localScale = Vector3.one * initSacale;
        }
        return args;
    }

    Hashtable GetFromScaleHashTable()
    {
        var obj = resourceLoadOption1.UIRoot;
        float initSacale = targetScaleFactor;
        float targetTime = this.time - 0.05f;
        var args = iTween.Hash(
            AA_BK.AA.td(), Vector3.one,
            AA_BK.AA.tc(), iTween.EaseType.easeOutCubic,
            AA_BK.AA.tb(), targetTime
        );

        // The UI root is first set to targetScaleFactor, so the shrink always runs from 1.2 to 1.
        if (obj.transform.localScale.x != initSacale || obj.transform.localScale.y != initSacale)
        {
            obj.transform.localScale = Vector3.one * initSacale;
        }
        return args;
    }

    /// <summary>
    /// 模糊动效曲线
    /// </summary>
    Hashtable CreateFadeHashtable(float from, float to)
    {
        float time = this.time;
        return iTween.Hash(
            AA_BK.AA.sz(), from,
            AA_BK.AA.ta(), to,
            AA_BK.AA.tb(), time,
            AA_BK.AA.tc(), iTween.EaseType.linear
        );
    }

    /// <summary>
    /// 模糊范围设置
    /// </summary>
    void OnUpdateBlur(float factor)
    {
        if (mBlurEffect == null) { return; }
        // Maps the tweened factor to blur settings: factor 0.5 gives blurSize 5 and min(4, 2 + 1)
        // = 3 iterations; factor 1 gives size 10 and min(4, 5) = 4; factor 0 gives size 0 and 1
        // iteration.
        mBlurEffect.blurSize = factor * 10;
        mBlurEffect.blurIterations = Math.Min(4, ((int)Math.Round(factor * 4)) + 1);
    }

    void OnTweenShowComplete(GameObject gameObject, object arg2)
    {
        panelDisplayExcutor1.Invoke(resourceLoadOption1);

        Hashtable args = CreateFadeHashtable(1f, 0f);
        args.Add(AA_BK.AA.sx(), new iTween.iTweenCallBack(OnUpdateFade));
        args.Add(AA_BK.AA.sy(), new iTween.iTweenCallBack(OnTweenCompleteBack));
        iTween.ValueTo(mBlurEffect.gameObject, args);

        // The UI root shrink runs alongside the blur fade-out, both started here.
        if (haveTransform)
        {
            iTween.ScaleTo(resourceLoadOption1.UIRoot, GetFromScaleHashTable());
        }
    }

    private void OnUpdateFade(GameObject gameObject, object arg2)
    {
        OnUpdateBlur((float)arg2);
    }

    private void OnTweenCompleteBack(GameObject gameObject, object arg2)
    {
        resourceLoadOption1 = null;
        panelDisplayExcutor1 = null;
        haveTransform = false;
        // Destroy removes the BlurOptimized component whether CreateBlur found it or added it,
        // while the GameObject it sits on stays.
        if (mBlurEffect != null)
        {
            UnityEngine.Object.Destroy(mBlurEffect);
            mBlurEffect = null;
        }

        PanelEffectUtil.Instance.OnComplete();
    }

    void CreateBlur()
    {
        if (mBlurEffect == null)
        {
            // The host object is found by name and must exist; an existing BlurOptimized is reused
            // with its own settings, and only a newly added one gets the shader, downsample 2,
            // size 0 and one iteration.
            var go = GameObject.Find(AA_BK.AA.tg());
            mBlurEffect = go.GetComponent<BlurOptimized>();
            if (mBlurEffect == null)
            {
                // 添加模糊效果
                mBlurEffect = go.AddComponent<BlurOptimized>();
                mBlurEffect.blurShader = Shader.Find(AA_BK.AA.th());
                mBlurEffect.downsample = 2;
                mBlurEffect.blurSize = 0;
                mBlurEffect.blurIterations = 1;
            }
        }
    }
}
