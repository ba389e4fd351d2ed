using System;
using System.Collections.Generic;

namespace common
{
    /// <summary>
    /// 显示资源加载的状态
    /// </summary>
    public interface IMultiLoaderProxy
    {
        /// <summary>
        /// 解包进度
        /// </summary>
        float unpackProgress { get; }
        /// <summary>
        /// 资源下载进度
        /// </summary>
        float downloadProgress { get; }

        /// <param name="s"></param>
        void Start(string s);
        /// <param name="progress"></param>
        /// <param name="currentIndex"></param>
        /// <param name="totalCount"></param>
        /// <param name="name"></param>
        void Progress(float progress, int currentIndex, int totalCount, string name);
        /// <param name="name"></param>
        void Complete(string name);
    }
    /// <summary>
    /// Fires with the whole list of loaded assets; entries are untyped objects, so each handler
    /// casts them.
    /// </summary>
    public delegate void OnMultiLoadComplete(List<System.Object> assets, string name);
    /// <summary>
    /// currentIndex and total let a caller show position within the batch, alongside the overall
    /// progress value.
    /// </summary>
    public delegate void OnMultiLoadProgress(float progress, int currentIndex, int total, string name);
    /// <summary>
    /// Per-asset callback: index identifies one asset's slot, while the complete callback receives
    /// the full list.
    /// </summary>
    public delegate void OnMultiLoadUpdate(System.Object asset, int index, string name);
}
