/*
 * Shows one shared loading panel with a percentage text while assets load. Through
 * IAssetLoaderProxy, start and progress store the option and progress, show the panel and rewrite
 * the text. Complete and error hide it. createLoaderProxyView creates the panel hidden from
 * Resources on the tip layer, and it is turned on only when loading begins.
 */
using UnityEngine;
using UnityEngine.UI;
using aa;
using common;
// UI界面
public class LoaderProxyView : MonoBehaviour,IAssetLoaderProxy
{
    private Text txt;

    //显示百分比
    void Awake()
    {
        txt = this.transform.Find("text").GetComponent<Text>();

        // Awake refreshes the text only when a load has already started, since option is set by
        // onBeginLoadAssets.
        if (option != null)
        {
            onUpdateProgress();
        }
    }

    /// <summary>
    /// 加载进度条最小进度
    /// </summary>
    public float minProgress { get { return 0f; } }
    /// <summary>
    /// 加载进度条最小进度显示时间>
    /// </summary>
    public float minProgressShowTime { get { return 60f; } }

    private AssetLoaderOption option;
    private float progress;
    private void onUpdateProgress()
    {
        if (null != this.txt)
        {
            // Progress in 0..1 is shown as a rounded percent: 0.456 becomes 46.
            this.txt.text = string.Format(aa.StringConst.LOADING_TEXT,Mathf.Round(progress*100));
        }
    }
#region IAssetLoaderProxy api
    public void onBeginLoadAssets(AssetLoaderOption option, float progress)
    {
        this.option = option;
        this.progress = progress;
        // Shows the shared instance, creating it if needed, while the text update below uses this
        // object's own text.
        LoaderProxyView.showAssetLoader();
        onUpdateProgress();
    }

    public void onFinishedAssets(AssetLoaderOption option)
    {
        LoaderProxyView.hideAssetLoader();
    }

    public void onErrorAssets(AssetLoaderOption option)
    {
        LoaderProxyView.hideAssetLoader();
    }

    // The interface's names, joined explicitly as in MultiLoaderProxyView: a start shows the panel
    // at 0 and each progress shows it again with the new value.
    float IAssetLoaderProxy.unpackProgress { get { return minProgress; } }
    float IAssetLoaderProxy.downloadProgress { get { return minProgressShowTime; } }
    void IAssetLoaderProxy.AssetLoadStart(AssetLoaderOption a) { onBeginLoadAssets(a, 0f); }
    void IAssetLoaderProxy.AssetLoadProgress(AssetLoaderOption a, float f) { onBeginLoadAssets(a, f); }
    void IAssetLoaderProxy.AssetLoadComplete(AssetLoaderOption a) { onFinishedAssets(a); }
    void IAssetLoaderProxy.AssetLoadError(AssetLoaderOption a) { onErrorAssets(a); }
#endregion

    private static LoaderProxyView _instance;
    private static void showAssetLoader()
    {
        if(LoaderProxyView._instance == null)
        {
            LoaderProxyView.createLoaderProxyView();
        }

        if (!LoaderProxyView._instance.gameObject.activeSelf)
        {
            LoaderProxyView._instance.gameObject.SetActive(true);
        }
    }

    private static void hideAssetLoader()
    {
        if (LoaderProxyView._instance != null && LoaderProxyView._instance.gameObject.activeSelf)
        {
            LoaderProxyView._instance.gameObject.SetActive(false);
        }
    }

    public static LoaderProxyView createLoaderProxyView()
    {
        if (LoaderProxyView._instance == null)
        {
            GameObject loaderUI = GameObject.Instantiate(Resources.Load<GameObject>("ui/load_assets_panel"), Vector3.zero, Quaternion.identity);
            LayerManager.GetInstance().MoveToLayer(loaderUI.transform, LayerType.LAYER_TIP);

            LoaderProxyView._instance = loaderUI.GetComponent<LoaderProxyView>();

            // Created hidden; showAssetLoader turns it on when a load begins.
            loaderUI.SetActive(false);
        }

        return _instance;
    }

    /// <summary>
    /// Cancelling leaves the panel in whatever state it is in.
    /// </summary>
    public void onCancelAssets(AssetLoaderOption option)
    {
    }
}
