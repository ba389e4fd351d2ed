/*
 * Covers the screen with a full-screen black image that fades in over 0.2 seconds, runs the panel
 * display step at full black, then fades out and removes the image. Handle_Open and Handle_Close
 * behave the same, and callers set panelDisplayExcutor1 and resourceLoadOption1 before either.
 * OnTweenShowComplete invokes the executor and starts the fade-out; OnTweenCompleteBack destroys
 * the image, clears the references and reports to PanelEffectUtil.Instance.OnComplete.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PanelEffectBlackFadeInOutHandler : PanelEffectHandlerBase
{
    private RectTransform mBlack;
    public PanelDisplayExcutor panelDisplayExcutor1 { get; set; }
    public PanelEffectOperation panelEffectOperation1 { get; set; }
    public ResourceLoadOption resourceLoadOption1 { get; set; }

    public void Handle_Close()
    {
        Fade();
    }

    public void Handle_Open()
    {
        Fade();
    }

    /// <summary>
    /// Reuses an image still on screen after stopping its tweens, so a repeated call restarts the
    /// fade-in from 0 instead of stacking tweens.
    /// </summary>
    void Fade()
    {
        if (mBlack == null)
        {
            CreateBlack();
        }
        else
        {
            iTween.Stop(mBlack.gameObject);
        }

        // OnUpdateFade receives each tweened value as a float and turns it into the image alpha.
        Hashtable args = CreateHashTable(0f, 1f);
        args.Add(AA_BK.AA.sx(), new iTween.iTweenCallBack(OnUpdateFade));
        args.Add(AA_BK.AA.sy(), new iTween.iTweenCallBack(OnTweenShowComplete));
        iTween.ValueTo(mBlack.gameObject, args);
    }

    Hashtable CreateHashTable(float from, float to)
    {
        float time = 0.2f;
        return iTween.Hash(
            AA_BK.AA.sz(), from,
            AA_BK.AA.ta(), to,
            AA_BK.AA.tb(), time,
            AA_BK.AA.tc(), iTween.EaseType.easeOutCubic
        );
    }

    void OnUpdateAlpha(float alpha)
    {
        if (mBlack == null) { return; }
        mBlack.GetComponent<CanvasRenderer>().SetAlpha(alpha);
    }

    /// <summary>
    /// Runs at full black so the panel change happens out of sight; the fade-out starts only after
    /// the executor returns.
    /// </summary>
    private void OnTweenShowComplete(GameObject gameObject, object arg2)
    {
        panelDisplayExcutor1.Invoke(resourceLoadOption1);

        Hashtable args = CreateHashTable(1f, 0f);
        args.Add(AA_BK.AA.sx(), new iTween.iTweenCallBack(OnUpdateFade));
        args.Add(AA_BK.AA.sy(), new iTween.iTweenCallBack(OnTweenCompleteBack));
        iTween.ValueTo(mBlack.gameObject, args);
    }

    private void OnUpdateFade(GameObject gameObject, object arg2)
    {
        OnUpdateAlpha((float)arg2);
    }

    private void OnTweenCompleteBack(GameObject gameObject, object arg2)
    {
        // Hide process
        var blackGo = mBlack.gameObject;
        // blackGo was taken before mBlack is cleared so it can still be destroyed; with mBlack
        // null, the next Fade builds a fresh image.
        resourceLoadOption1 = null;
        mBlack = null;
        panelDisplayExcutor1 = null;
        Object.Destroy(blackGo);

        PanelEffectUtil.Instance.OnComplete();
    }



    void CreateBlack()
    {
        GameObject blackgo = new GameObject(AA_BK.AA.tt(), typeof(RectTransform));
        blackgo.hideFlags = HideFlags.HideInHierarchy;
        mBlack = blackgo.transform as RectTransform;
        mBlack.anchorMin = new Vector2(0f, 0f);
        mBlack.anchorMax = new Vector2(1f, 1f);
        mBlack.pivot = new Vector2(0.5f, 0.5f);
        Image blackImage = blackgo.AddComponent<Image>();
        blackImage.color = Color.black;
        // Alpha is set to 0 before the image is placed on the tip layer, so it does not show as
        // solid black before the first tween step.
        OnUpdateAlpha(0f);

        LayerManager.GetInstance().MoveToLayer(mBlack, LayerType.LAYER_TIP);
        // With anchors stretched to the parent, setting the size to the parent's width and height
        // gives a sizeDelta of 0, e.g. 1920 − 1920, so the image fills the layer; the parent must
        // be a RectTransform after the move.
        mBlack.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ((RectTransform)mBlack.parent).rect.width);
        mBlack.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ((RectTransform)mBlack.parent).rect.height);
    }
}
