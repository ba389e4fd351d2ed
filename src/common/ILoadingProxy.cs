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
        float unpackProgress { get; }
        /// <summary>
        /// 资源下载进度
        /// </summary>
        float downloadProgress { get; }
        /// <summary>
        /// 最小下载包
        /// </summary>
        string[] semaphores { get;}
        /// <summary>
        /// 特殊下载包
        /// </summary>
        string[] ignoresemaphores { get; }

        /// <summary>
        /// 初始化开始了
        /// </summary>
        void InitStart(string reason);
        /// <summary>
        /// 资源装载成功
        /// </summary>
        /// <param name="manifest"></param>
        void InitComplete(string manifest);
        /// <summary>
        /// 初始化错误（在资源下载不下来的情况下）
        /// </summary>
        void InitError();
    }

}
