/*
 * Implements IAssetLoaderProxy by forwarding every progress query and load notification to the
 * view returned by LoaderProxyView.createLoaderProxyView(). That view is fetched on each access
 * rather than stored in a field. One shared instance is created lazily through Instance().
 */
using common;

/// <summary>
/// 加载器代理
/// </summary>
public class AssetLoaderProxy : IAssetLoaderProxy
{
    public float unpackProgress
    {
        get { return View.unpackProgress; }
    }

    public float downloadProgress
    {
        get { return View.downloadProgress; }
    }

    public void AssetLoadProgress(AssetLoaderOption opt, float rate)
    {
        View.AssetLoadProgress(opt, rate);
    }
    public void AssetLoadStart(AssetLoaderOption opt)
    {
        View.AssetLoadStart(opt);
    }
    public void AssetLoadComplete(AssetLoaderOption opt)
    {
        View.AssetLoadComplete(opt);
    }

    // The loader view, through the loader interface it implements.
    static IAssetLoaderProxy View
    {
        get { return LoaderProxyView.createLoaderProxyView(); }
    }

    static AssetLoaderProxy _instance;

    public static AssetLoaderProxy Instance()
    {
        if (_instance == null)
        {
            _instance = new AssetLoaderProxy();
        }
        return _instance;
    }

    public void AssetLoadError(AssetLoaderOption opt)
    {
        // An error reaches the view as an ordinary completion, so the view receives no separate
        // error event.
        AssetLoadComplete(opt);
    }
}
