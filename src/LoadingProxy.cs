using aa;
using common;
using UnityEngine;

/// <summary>
/// UI加载Loading加载代理
/// </summary>
public class LoadingProxy : ILoadingProxy
{
    /// <summary>
    /// Loading命令event事件
    /// </summary>
    public const string CMD_INNER_DISCONNECT = "DISCONNECT";//网络断开

    private static LoadingProxy _instance;

    #region ILoadingLock
    /// <summary>
    /// 显示Loading周期最小时间
    /// </summary>
    public float PROPERTY_BLOCK_TIME
    {
        get
        {
            // A request shows the loading view once it has waited 0.1 seconds.
            return 0.1f;
        }
    }

    /// <summary>
    /// 最大显示Loading周期时间
    /// </summary>
    public float PROPERTY_TIMEOUT
    {
        get
        {
            // After 10 seconds of loading the caller should time it out.
            return 10f;
        }
    }
    /// <summary>
    /// 显示loading地址时排除触发的远程接口，不检测
    /// </summary>
    public string[] PROPERTY_FILTER
    {
        get
        {
            // Empty array: no URL is excluded from showing the loading panel.
            return new string[0];
        }
    }
    /// <summary>
    /// 关闭Loading的地址
    /// </summary>
    public string[] PROPERTY_IGNORE
    {
        get
        {
            // Null, unlike PROPERTY_FILTER, which returns an empty array.
            return null;
        }
    }


    /// <summary>
    /// 显示Loading
    /// </summary>
    /// <param name="cmd"></param>
    public void RequestHandle(string cmd)
    {
        LoadingView.createLoadingView().tryShowLoading(cmd);
    }

    /// <summary>
    /// 关闭Loading
    /// </summary>
    /// <param name="cmd"></param>
    public void Timeout(string cmd)
    {
        LoadingView.createLoadingView().tryHidLoading(cmd);
    }

    public void Close()
    {
        LoadingView.createLoadingView().forceHidLoading();
    }
    #endregion

    public static LoadingProxy getInstance()
    {
        if (_instance == null)
        {
            _instance = new LoadingProxy();
        }

        return _instance;
    }
}
