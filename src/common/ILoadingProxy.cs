namespace common
{
    /// <summary>
    /// 显示资源加载的状态
    /// </summary>
    public interface ILoadingProxy
    {
        /// <summary>
        /// 解包进度
        /// </summary>
        float PROPERTY_BLOCK_TIME { get; }
        /// <summary>
        /// 资源下载进度
        /// </summary>
        float PROPERTY_TIMEOUT { get; }
        /// <summary>
        /// 最小下载包
        /// </summary>
        string[] PROPERTY_FILTER { get;}
        /// <summary>
        /// 特殊下载包
        /// </summary>
        string[] PROPERTY_IGNORE { get; }

        /// <summary>
        /// 初始化开始了
        /// </summary>
        void RequestHandle(string reason);
        /// <summary>
        /// 资源装载成功
        /// </summary>
        /// <param name="manifest"></param>
        void Timeout(string manifest);
        /// <summary>
        /// 初始化错误（在资源下载不下来的情况下）
        /// </summary>
        void Close();
    }

}
