using System;
using UnityEngine;
using common;

namespace common
{
    /// <summary>
    /// 显示资源加载的状态
    /// </summary>
    public interface IAssetLoaderProxy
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
        /// 资源装载加载中
        /// </summary>
        /// <param name="a"></param>
        void AssetLoadStart(AssetLoaderOption a);
        /// <summary>
        /// 资源装载加载进度更新
        /// </summary>
        void AssetLoadProgress(AssetLoaderOption a, float f);
        /// <summary>
        /// 资源装载成功
        /// </summary>
        /// <param name="a"></param>
        void AssetLoadComplete(AssetLoaderOption a);
        /// <summary>
        /// 	资源装载错误
        /// </summary>
        /// <param name="a"></param>
        void AssetLoadError(AssetLoaderOption a);
    }
    /// <summary>
    /// 自定义的回调
    /// </summary>
    /// <param name="loaderOption"></param>
    /// <param name="assetObject"></param>
    public delegate void OnAssetLoadComplete(AssetLoaderOption loaderOption, System.Object assetObject);
    /// <summary>
    /// 报错
    /// </summary>
    /// <param name="loaderOption"></param>
    /// <param name="error"></param>
    /// <returns></returns>
    public delegate void OnAssetLoadError(AssetLoaderOption loaderOption, string error);
    /// <summary>
    /// 加载进度
    /// </summary>
    /// <param name="loaderOption"></param>
    /// <param name="progress"></param>
    public delegate void OnAssetLoadProgress(AssetLoaderOption loaderOption, float progress);
}
