using common;

/// <summary>
/// 加载器代理
/// </summary>
public class AssetLoaderProxy : IAssetLoaderProxy
{
    public float progress
    {
        get { return LoaderProxyView.Instance().progress; }
    }

    public float progressByStep
    {
        get { return LoaderProxyView.Instance().progressByStep; }
    }

    public void ChangeLoader(AssetLoaderOption opt, float rate)
    {
        LoaderProxyView.Instance().ChangeLoader(opt, rate);
    }
    public void AddLoader(AssetLoaderOption opt)
    {
        LoaderProxyView.Instance().AddLoader(opt);
    }
    public void RemoveLoader(AssetLoaderOption opt)
    {
        LoaderProxyView.Instance().RemoveLoader(opt);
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

    public void InitLoader(AssetLoaderOption opt)
    {

    }
}
