/*
 * Shows progress for a multi-file load in a panel that LayerManager opens on the modal layer.
 * Through IMultiLoaderProxy, start opens the panel and completion closes it. Each progress report
 * combines the current file's progress with the number of loaded files into one overall fraction,
 * shown as a percent. createLoaderProxyView returns the panel's component, opening and at once
 * closing the panel if it was not found.
 */
using UnityEngine;
using UnityEngine.UI;
using aa;
using common;
/// <summary>
/// UI界面
/// </summary>
public class MultiLoaderProxyView : MonoBehaviour, IMultiLoaderProxy
{
    private Text txt;
    /// <summary>
    /// 显示百分比
    /// </summary>
    void Awake()
    {
        txt = this.transform.Find("text").GetComponent<Text>();

        // Refreshes at once so the text shows the stored progress, 0 at first.
        this.onUpdateProgress();
    }

    /// <summary>
    /// 加载进度条最小进度
    /// </summary>
    public float minProgress { get { return 0.1f; } }
    /// <summary>
    /// 加载进度条最小进度显示时间>
    /// </summary>
    public float minProgressShowTime { get { return 0.3f; } }
    private void onUpdateProgress()
    {
        if(null != this.txt)
        {
            this.txt.text = string.Format(StringConst.LOADING_TEXT,Mathf.Round(progress*100));
        }
    }

    private static void showAssetLoader()
    {
        LayerManager.GetInstance().OpenPanel(new PanelOpenOption(StringConst.UI_PANEL_LOADERASSET, null, false, PanelEffectType.none, PanelEffectType.none), null, LayerType.LAYER_MODAL);
    }

    private static void hideAssetLoader()
    {
        LayerManager.GetInstance().ClosePanelByName(StringConst.UI_PANEL_LOADERASSET,false);
    }

    public static MultiLoaderProxyView createLoaderProxyView()
    {
        MultiLoaderProxyView view = 
            LayerManager.GetInstance().GetPanelComponent<MultiLoaderProxyView>(StringConst.UI_PANEL_LOADERASSET);

        if (null == view)
        {
            view = LayerManager.GetInstance().OpenPanel<MultiLoaderProxyView>(
                new PanelOpenOption(StringConst.UI_PANEL_LOADERASSET, null, false, PanelEffectType.none, PanelEffectType.none), 
                null, 
                LayerType.LAYER_MODAL);


            // Closed straight after opening, so the panel is not shown until onPreLoad opens it.
            LayerManager.GetInstance().ClosePanelByName(StringConst.UI_PANEL_LOADERASSET,false);
        }
        return view;
    }

    private float progress;

    #region IMultiLoaderProxy api
    public void onPreLoad(string url)
    {
        showAssetLoader();
    }

    public void onLoadding(float progress, int loaded, int total, string url)
    {
        // The last file reporting 1 shows exactly 100%. Otherwise overall = (loaded + progress) /
        // total: file 1 of 4 at 0.4 gives (1 + 0.4) / 4 = 0.35, shown as 35.
        if (loaded + 1 == total && progress == 1)
        {

            this.progress = 1f;

        }
        else
        {
            this.progress = (progress / total + (float)loaded / total);
        }

        this.onUpdateProgress();
    }

    public void onLoaded(string url)
    {
        hideAssetLoader();
    }

    // The interface's names, joined explicitly: a public Start(string) would be taken for Unity's
    // Start message.
    float IMultiLoaderProxy.unpackProgress { get { return minProgress; } }
    float IMultiLoaderProxy.downloadProgress { get { return minProgressShowTime; } }
    void IMultiLoaderProxy.Start(string s) { onPreLoad(s); }
    void IMultiLoaderProxy.Progress(float progress, int currentIndex, int totalCount, string name) { onLoadding(progress, currentIndex, totalCount, name); }
    void IMultiLoaderProxy.Complete(string name) { onLoaded(name); }
    #endregion
}
