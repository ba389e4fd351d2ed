///数据资源加载器

using System.Collections.Generic;
using UnityEngine;

namespace common
{
    /// <summary>
    /// 资源管理器
    /// </summary>
    public class AssetLoaderUtils
    {
        /// <summary>
        /// 最大资源加载线程数
        /// </summary>
        public static int MAX_ASSET_LOADER_THREAD_COUNT = 2;

        /// <summary>
        /// 同一URL最大加载次数
        /// </summary>
        public static int MAX_ASSET_LOADER_COMMON_LOAD_COUNT = 3;

        /// <summary>
        /// 正在加载中的加载线程。
        /// </summary>
        private List<AssetLoader> listLoadingAssetLoader = new List<AssetLoader>();

        //等待加载中的加载线程。为了方便快速加载西，将这些预加载线程单独放入一个线程池，当真实加载线程完成后,自动从这个线程池中取先进先出的线程资源进行加载。
        private List<AssetLoader> listWaitingLoaderAssetLoader = new List<AssetLoader>();

        //加载完成的加载线程
        private List<LoadedAssetData> listLoadedAssetData = new List<LoadedAssetData>();

        //已经加载完成的资源对象列表(非线程)
        private Dictionary<string, LoadedAssetData> dicLoadedResource = new Dictionary<string, LoadedAssetData>();

        /// <summary>
        /// Id of the repeating timer that drives regresh. 0 means no timer is running:
        /// TimeDelayToLoadAsset checks for 0 before starting one, and stopLoadingAssetTimer sets it
        /// back to 0.
        /// </summary>
        private int countdown_assetLoader = 0;
        /// <summary>
        /// Seconds between regresh ticks. It is also the time step given to each running loader's
        /// update, so loaders advance by 0.04 per tick however much real time has passed.
        /// </summary>
        private const float TIME_DELAY_TIME = 0.04f;

        /// <summary>
        /// The one progress display being fed right now. Only one is active at a time, even when
        /// several running loaders carry a proxy in their options.
        /// </summary>
        private IAssetLoaderProxy assetLoaderProxy = null;
        /// <summary>
        /// The running loader whose progress drives assetLoaderProxy; the two are always set and
        /// cleared together.
        /// </summary>
        private AssetLoader assetLoaderProxyLoader = null;

        /// <summary>
        /// 单例
        /// </summary>
        private static AssetLoaderUtils intance = new AssetLoaderUtils();

        /// <summary>
        /// 获取实例
        /// </summary>
        /// <returns></returns>
        public static AssetLoaderUtils get()
        {
            // The static field is already set when the type loads, so the null branch only matters
            // if the field is reset to null.
            return intance ?? (intance = new AssetLoaderUtils());
        }

        #region 外部处理
        /// <summary>
        /// 加载资源
        /// 1.如果资源已加载过,并且当前资源不为空,则返会当前缓存的资源,设置资源缓存时间.
        /// 2.资源未加载过时,开始加载.
        /// </summary>
        /// <param name="url">Url.</param>
        /// <param name="assetLoaderHandler">Asset loader handler.</param>
        /// <returns>资源，没有加载过返回NULL</returns>
        public object loadAsset(string url, OnAssetLoadComplete assetLoaderHandler = null)
        {
            // On a cache hit, an entry with a non-null asset is returned at once and its last-use
            // time is refreshed. An entry that holds only failures has a null asset and falls
            // through to a new request.
            if (dicLoadedResource.ContainsKey(url))
            {
                LoadedAssetData loadedAssetData = dicLoadedResource[url];
                if (loadedAssetData.asset != null)
                {
                    loadedAssetData.savedLoadedTime = Time.time;
                    return loadedAssetData.asset;
                }
            }
            // On a miss the load is queued and the caller gets null now. The asset arrives later
            // through assetLoaderHandler, so callers must handle both the immediate and the
            // deferred result.
            loadAssetByUrl(url, assetLoaderHandler);
            return null;
        }

        /// <summary>
        /// 是否已加载
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public bool isLoaded(string guid)
        {
            // True only for a cached entry whose asset is set; an entry that records nothing but
            // load failures counts as not loaded.
            if (dicLoadedResource.ContainsKey(guid) && dicLoadedResource[guid].asset != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 清空已加载资源池
        /// </summary>
        public void clearLoadAssetList()
        {
            // Only the cache is emptied. Running and waiting loaders are left alone and add their
            // results again when they finish.
            dicLoadedResource.Clear();
        }

        /// <summary>
        /// 清除缓存资源
        /// </summary>
        /// <param name="guid"></param>
        public void removeLoadedAsset(string guid)
        {
            // Unknown keys are ignored, so removing the same key twice is harmless.
            if (dicLoadedResource.ContainsKey(guid))
            {
                dicLoadedResource.Remove(guid);
            }
        }

        /// <summary>
        /// Load Texture
        /// </summary>
        /// <param name="_url"></param>
        /// <param name="_Handler"></param>
        /// <param name="_onProgressHandler"></param>
        /// <param name="_loaderErrorHandler"></param>
        /// <param name="_assetLoaderProxy"></param>
        /// <returns></returns>
        public int loadTexture(string _url, OnAssetLoadComplete _Handler, OnAssetLoadProgress _onProgressHandler = null, OnAssetLoadError _loaderErrorHandler = null, IAssetLoaderProxy _assetLoaderProxy = null)
        {
            // loadTexture, loadAudio and loadText differ only in the DataType set here. The
            // optional proxy is stored on the option so that checkIfNeedToLoadAssetProxy can pick
            // it up once this loader runs.
            AssetLoaderOption _op = new AssetLoaderOption(_url, AssetLoaderOption.DataType.texture, true);
            _op.assetLoaderProxy = _assetLoaderProxy;
            return __loadAssetByOption(_op, _Handler, _onProgressHandler, _loaderErrorHandler);
        }

        /// <summary>
        /// Load Audio
        /// </summary>
        /// <param name="_url"></param>
        /// <param name="_Handler"></param>
        /// <param name="_onProgressHandler"></param>
        /// <param name="_loaderErrorHandler"></param>
        /// <param name="_assetLoaderProxy"></param>
        /// <returns></returns>
        public int loadAudio(string _url, OnAssetLoadComplete _Handler, OnAssetLoadProgress _onProgressHandler = null, OnAssetLoadError _loaderErrorHandler = null, IAssetLoaderProxy _assetLoaderProxy = null)
        {
            AssetLoaderOption _op = new AssetLoaderOption(_url, AssetLoaderOption.DataType.audio, true);
            _op.assetLoaderProxy = _assetLoaderProxy;
            return __loadAssetByOption(_op, _Handler, _onProgressHandler, _loaderErrorHandler);
        }

        /// <summary>
        /// Load Text
        /// </summary>
        /// <param name="_url"></param>
        /// <param name="_Handler"></param>
        /// <param name="_onProgressHandler"></param>
        /// <param name="_loaderErrorHandler"></param>
        /// <param name="_assetLoaderProxy"></param>
        /// <returns></returns>
        public int loadText(string _url, OnAssetLoadComplete _Handler, OnAssetLoadProgress _onProgressHandler = null, OnAssetLoadError _loaderErrorHandler = null, IAssetLoaderProxy _assetLoaderProxy = null)
        {
            AssetLoaderOption _op = new AssetLoaderOption(_url, AssetLoaderOption.DataType.text, true);
            _op.assetLoaderProxy = _assetLoaderProxy;
            return __loadAssetByOption(_op, _Handler, _onProgressHandler, _loaderErrorHandler);
        }

        /// <summary>
        /// Load Asset Object By Url
        /// </summary>
        /// <param name="_url"></param>
        /// <param name="_Handler"></param>
        /// <param name="_onProgressHandler"></param>
        /// <param name="_loaderErrorHandler"></param>
        /// <param name="_assetLoaderProxy"></param>
        /// <returns></returns>
        public int loadAssetByUrl(string _url, OnAssetLoadComplete _Handler, OnAssetLoadProgress _onProgressHandler = null, OnAssetLoadError _loaderErrorHandler = null, IAssetLoaderProxy _assetLoaderProxy = null)
        {
            // Unlike the typed loaders, no DataType is given to the option here.
            AssetLoaderOption _op = new AssetLoaderOption(_url, true);
            _op.assetLoaderProxy = _assetLoaderProxy;
            return __loadAssetByOption(_op, _Handler, _onProgressHandler, _loaderErrorHandler);
        }

        /// <summary>
        /// Main request path. It returns -1 when the URL has already failed
        /// MAX_ASSET_LOADER_COMMON_LOAD_COUNT times, and -2 when a cached asset was handed over
        /// synchronously. It returns an existing loader's threadID when the handlers were attached
        /// to a loader already working on the same URL, and otherwise the threadID of a new loader.
        /// </summary>
        public int __loadAssetByOption(AssetLoaderOption _opt, OnAssetLoadComplete _Handler, OnAssetLoadProgress _onProgressHandler = null, OnAssetLoadError _loaderErrorHandler = null)
        {
            if (_opt.ifCacheAsset)
            {
                // A non-zero result means the request was answered from the cache or merged into a
                // loader already in flight, so no new loader is made. Zero covers an unknown URL
                // and also a URL that failed fewer times than the limit, which is then retried.
                int result = loadCacheAssetByOption(_opt, _Handler, _onProgressHandler, _loaderErrorHandler);
                if (result != 0)
                {
                    return result;
                }
            }
            // The pool's own handlers are added before the caller's, so every loader carries them.
            // abandonLoader depends on this when it resets the events to just these handlers.
            AssetLoader _loader = new AssetLoader(_opt, false);
            _loader.OnAssetLoaderComplete += assetLoaderComplete;
            _loader.OnAssetLoaderError += assetLoaderError;
            if (_Handler != null)
            {
                _loader.OnAssetLoaderComplete += _Handler;
            }
            if (_onProgressHandler != null)
            {
                _loader.OnAssetLoaderProgress += _onProgressHandler;
            }
            if (_loaderErrorHandler != null)
            {
                _loader.OnAssetLoaderError += _loaderErrorHandler;
            }
            // At most MAX_ASSET_LOADER_THREAD_COUNT loaders run at once. With the default of 2, a
            // third request made while two are running goes to the waiting list. regresh starts
            // it, first in first out, once a running loader finishes.
            if (listLoadingAssetLoader.Count < MAX_ASSET_LOADER_THREAD_COUNT)
            {
                listLoadingAssetLoader.Add(_loader);
                _loader.start();
            }
            else
            {
                listWaitingLoaderAssetLoader.Add(_loader);
            }
            // Starts the polling timer if it is not already running. Both branches need it,
            // because waiting loaders are only promoted inside regresh.
            TimeDelayToLoadAsset();
            // A newly started loader may carry a proxy, so the choice of display is checked again.
            checkIfNeedToLoadAssetProxy();
            return _loader.threadID;
        }

        /// <summary>
        /// Reports status with the same codes as loadCacheAssetByOption but has no side effects. It
        /// returns -1 for a URL that failed the maximum number of times and -2 for one cached
        /// without errors. It returns a loader's threadID when one is running or waiting for the
        /// URL, and 0 otherwise, including for a URL that failed fewer times than the limit.
        /// </summary>
        public int checkIfLoadingStatus(string _url)
        {
            //先从已加载资源池查找，并根据结果返回状态
            if (dicLoadedResource.ContainsKey(_url))
            {
                LoadedAssetData loadedAssetData = dicLoadedResource[_url];
                if (loadedAssetData.errorTimes > 0)
                {
                    if (loadedAssetData.errorTimes >= MAX_ASSET_LOADER_COMMON_LOAD_COUNT)
                    {
                        return -1;
                    }
                    return 0;
                }
                else
                {
                    return -2;
                }
            }
            // Running loaders are searched first, so if both lists hold the URL, the running
            // loader's ID is returned.
            if (listLoadingAssetLoader.Count > 0)
            {
                //先查找当前正在加载中的线程是否存在当前url
                foreach (AssetLoader _loader in listLoadingAssetLoader)
                {
                    if (_loader.opt.url == _url)
                    {
                        return _loader.threadID;
                    }
                }
            }
            if (listWaitingLoaderAssetLoader.Count > 0)
            {
                foreach (AssetLoader _loader in listWaitingLoaderAssetLoader)
                {
                    if (_loader.opt.url == _url)
                    {
                        return _loader.threadID;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// 废除当前加载操作(取消监听事件，防止业务方收到加载结果推送)
        /// </summary>
        /// <param name="threadID"></param>
        public void abandonLoader(int threadID)
        {
            // Values of 0 or less are the status codes the load methods return, not loader IDs, so
            // they are ignored.
            if (threadID <= 0)
            {
                return;
            }
            if (listLoadingAssetLoader.Count > 0)
            {
                foreach (AssetLoader _loader in listLoadingAssetLoader)
                {
                    if (_loader.threadID == threadID)
                    {
                        // The loader is not stopped. Its events are cut back to the pool's own
                        // handlers, so the result is still cached and the queue still advances,
                        // but no caller's handler or progress listener is told. An event that is
                        // null stays null.
                        if (_loader.OnAssetLoaderComplete != null)
                        {
                            _loader.OnAssetLoaderComplete = assetLoaderComplete;
                        }
                        if (_loader.OnAssetLoaderProgress != null)
                        {
                            _loader.OnAssetLoaderProgress = null;
                        }
                        if (_loader.OnAssetLoaderError != null)
                        {
                            _loader.OnAssetLoaderError = assetLoaderError;
                        }
                        return;
                    }
                }
            }
            // A waiting loader is treated the same way. It stays queued and is still started and
            // loaded later.
            if (listWaitingLoaderAssetLoader.Count > 0)
            {
                foreach (AssetLoader _loader in listWaitingLoaderAssetLoader)
                {
                    if (_loader.threadID == threadID)
                    {
                        if (_loader.OnAssetLoaderComplete != null)
                        {
                            _loader.OnAssetLoaderComplete = assetLoaderComplete;
                        }
                        if (_loader.OnAssetLoaderProgress != null)
                        {
                            _loader.OnAssetLoaderProgress = null;
                        }
                        if (_loader.OnAssetLoaderError != null)
                        {
                            _loader.OnAssetLoaderError = assetLoaderError;
                        }
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Load Asset and Delete unused Asset
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public object loadAssetAndDeleteUnused(string url)
        {
            // Same cache check as loadAsset; a hit refreshes the last-use time.
            if (dicLoadedResource.ContainsKey(url))
            {
                LoadedAssetData loadedAssetData = dicLoadedResource[url];
                if (loadedAssetData.asset != null)
                {
                    loadedAssetData.savedLoadedTime = Time.time;
                    return loadedAssetData.asset;
                }
            }

            // Local sources are loaded synchronously, chosen by the type getLoaderTypeByUrl
            // reports, and cached below. Network types go to the asynchronous path and return
            // null; their result reaches the cache only later.
            AssetLoaderOption.LoaderType _loaderType = AssetLoaderOption.getLoaderTypeByUrl(url);
            object tmpAsset = null;
            if (_loaderType == AssetLoaderOption.LoaderType.resource)
            {
                tmpAsset = AssetBundle.LoadFromFile(url);
            }
            else if (_loaderType == AssetLoaderOption.LoaderType.asset)
            {
                tmpAsset = Resources.Load(url);
            }
            else if (_loaderType == AssetLoaderOption.LoaderType.www || _loaderType == AssetLoaderOption.LoaderType.wwwBundle)
            {
                loadAssetByUrl(url, null);
                return null;
            }

            //当前资源加入资源池管理
            if (tmpAsset != null)
            {
                // A synchronous load has no loader, so loader stays null. The entry is not put in
                // listLoadedAssetData, so regresh never handles it.
                LoadedAssetData loadedAssetData = new LoadedAssetData();
                loadedAssetData.asset = tmpAsset;
                loadedAssetData.guid = url;
                loadedAssetData.savedBeginTime = loadedAssetData.savedLoadedTime = Time.time;

                checkLoadedAssetToAddInPool(loadedAssetData);
            }
            // Null when the load gave nothing or the loader type matched no branch. Nothing is
            // cached in that case, so no failure is counted against the URL.
            return tmpAsset;
        }

        #endregion

        /// <summary>
        /// 如果指定URL的资源已加载成功，则根据_assetLoaderOption的设置属性进行判断，然后立即返回结果。
        /// 如果指定URL的资源已加载失败，则根据_assetLoaderOption的设置属性进行判断，是否重新加载。
        /// </summary>
        /// <param name="_assetLoaderOption">Asset loader option.</param>
        /// <param name="_Handler">Handler.</param>
        /// <param name="_onProgressHandler">On progress handler.</param>
        /// <param name="_loaderErrorHandler">Loader error handler.</param>
        /// <returns>The cache asset by option.</returns>
        private int loadCacheAssetByOption(AssetLoaderOption _assetLoaderOption, OnAssetLoadComplete _Handler, OnAssetLoadProgress _onProgressHandler, OnAssetLoadError _loaderErrorHandler)
        {
            if (dicLoadedResource.ContainsKey(_assetLoaderOption.url))
            {
                LoadedAssetData loadedAssetData = dicLoadedResource[_assetLoaderOption.url];
                // An entry with failures below the limit takes neither branch and reaches the
                // final return 0, so the caller starts a fresh loader as a retry. Example:
                // errorTimes 2 with the limit 3 gives 0, a retry; errorTimes 3 gives -1.
                if (loadedAssetData.errorTimes > 0)
                {
                    if (loadedAssetData.errorTimes >= MAX_ASSET_LOADER_COMMON_LOAD_COUNT)
                    {
                        if (_loaderErrorHandler != null)
                        {
                            // The format string is given the URL and the limit as its two
                            // arguments.
                            _loaderErrorHandler(_assetLoaderOption, string.Format(Common.getText02(), loadedAssetData.guid, MAX_ASSET_LOADER_COMMON_LOAD_COUNT));
                        }
                        return -1;
                    }
                }
                else
                {
                    // For a cached success, the complete handler gets the asset right away.
                    // Progress is reported as 1 only when no complete handler was given. Both run
                    // synchronously, before the load method returns.
                    loadedAssetData.savedLoadedTime = Time.time;
                    if (_Handler != null)
                    {
                        _Handler(_assetLoaderOption, loadedAssetData.asset);
                    }
                    else if (_onProgressHandler != null)
                    {
                        _onProgressHandler(_assetLoaderOption, 1f);
                    }
                    return -2;
                }
            }
            else
            {
                // A URL that is not cached but is already running or waiting is joined, not loaded
                // twice: the new handlers go onto that loader and its ID is returned.
                if (listLoadingAssetLoader.Count > 0)
                {
                    foreach (AssetLoader _loader in listLoadingAssetLoader)
                    {
                        if (_loader.opt.url == _assetLoaderOption.url)
                        {
                            addLoadingOption(_loader, _Handler, _onProgressHandler, _loaderErrorHandler);
                            return _loader.threadID;
                        }
                    }
                }
                if (listWaitingLoaderAssetLoader.Count > 0)
                {
                    foreach (AssetLoader _loader in listWaitingLoaderAssetLoader)
                    {
                        if (_loader.opt.url == _assetLoaderOption.url)
                        {
                            addLoadingOption(_loader, _Handler, _onProgressHandler, _loaderErrorHandler);
                            return _loader.threadID;
                        }
                    }
                }
            }
            // 0 tells __loadAssetByOption to create a new loader.
            return 0;
        }

        /// <summary>
        /// 为指定加载线程添加事件监听
        /// </summary>
        /// <param name="_loader"></param>
        /// <param name="_Handler"></param>
        /// <param name="_onProgressHandler"></param>
        /// <param name="_loaderErrorHandler"></param>
        private void addLoadingOption(AssetLoader _loader, OnAssetLoadComplete _Handler, OnAssetLoadProgress _onProgressHandler, OnAssetLoadError _loaderErrorHandler)
        {
            // Each handler is added only if the same delegate is not already on the event, so
            // repeating a request with the same handler does not make it fire twice.
            if (_Handler != null)
            {
                if (_loader.OnAssetLoaderComplete == null || System.Array.IndexOf(_loader.OnAssetLoaderComplete.GetInvocationList(), _Handler) == -1)
                {
                    _loader.OnAssetLoaderComplete += _Handler;
                }
            }
            if (_onProgressHandler != null)
            {
                if (_loader.OnAssetLoaderProgress == null || System.Array.IndexOf(_loader.OnAssetLoaderProgress.GetInvocationList(), _onProgressHandler) == -1)
                {
                    _loader.OnAssetLoaderProgress += _onProgressHandler;
                }
            }
            if (_loaderErrorHandler != null)
            {
                if (_loader.OnAssetLoaderError == null || System.Array.IndexOf(_loader.OnAssetLoaderError.GetInvocationList(), _loaderErrorHandler) == -1)
                {
                    _loader.OnAssetLoaderError += _loaderErrorHandler;
                }
            }
        }

        /// <summary>
        /// 检测已加载资源是否需要加入到缓存池中
        /// </summary>
        /// <param name="loadedAssetData"></param>
        private void checkLoadedAssetToAddInPool(LoadedAssetData loadedAssetData)
        {
            // Merges a load result into the cache, keyed by URL.
            string _url = loadedAssetData.guid;

            if (dicLoadedResource.ContainsKey(_url))
            {
                LoadedAssetData tmp = dicLoadedResource[_url];
                // An entry that already records failures changes only when another failure
                // arrives: its count goes up by one and the new result object is dropped. Example:
                // errorTimes 2 plus a failed retry becomes 3, which reaches the default limit.
                if (tmp.errorTimes > 0)
                {
                    if (loadedAssetData.errorTimes > 0)
                    {
                        tmp.errorTimes += 1;
                    }
                }
                else
                {
                    // A cached success is replaced by a newer success. A failure that arrives for
                    // a URL that succeeded before is dropped, and the earlier asset is kept.
                    if (loadedAssetData.errorTimes == 0)
                    {
                        dicLoadedResource.Remove(_url);
                        dicLoadedResource.Add(_url, loadedAssetData);
                    }
                }
            }
            else
            {
                // The first result for a URL, success or failure, is stored as it is; a first
                // failure starts at errorTimes 1.
                dicLoadedResource.Add(_url, loadedAssetData);
            }
        }

        /// <summary>
        /// 资源加载完成
        /// </summary>
        /// <param name="_opt"></param>
        /// <param name="_asset"></param>
        private void assetLoaderComplete(AssetLoaderOption _opt, object _asset)
        {
            // Only running loaders are matched, by reference to their option object. The entry
            // goes into listLoadedAssetData whether or not it is cached, because regresh uses that
            // list to remove and close finished loaders.
            foreach (AssetLoader _loader in listLoadingAssetLoader)
            {
                if (_loader.opt == _opt)
                {
                    LoadedAssetData loadedAssetData = new LoadedAssetData();
                    loadedAssetData.asset = _asset;
                    loadedAssetData.guid = _opt.url;
                    loadedAssetData.savedBeginTime = loadedAssetData.savedLoadedTime = Time.time;
                    loadedAssetData.loader = _loader;
                    listLoadedAssetData.Add(loadedAssetData);

                    // With caching off, the result goes only to the listeners, but the finish is
                    // still queued so the loader's slot is freed.
                    if (!_opt.ifCacheAsset)
                    {
                        break;
                    }
                    checkLoadedAssetToAddInPool(loadedAssetData);
                    break;
                }
            }
        }

        /// <summary>
        /// 资源加载错误
        /// </summary>
        /// <param name="_opt"></param>
        /// <param name="text"></param>
        private void assetLoaderError(AssetLoaderOption _opt, string text)
        {
            // Failures are recorded like completions but with no asset and errorTimes 1. They
            // always go through the cache merge, so the URL's failure count grows.
            foreach (AssetLoader _loader in listLoadingAssetLoader)
            {
                if (_loader.opt == _opt)
                {
                    LoadedAssetData loadedAssetData = new LoadedAssetData();
                    loadedAssetData.guid = _opt.url;
                    loadedAssetData.loader = _loader;
                    loadedAssetData.errorTimes++;
                    listLoadedAssetData.Add(loadedAssetData);
                    checkLoadedAssetToAddInPool(loadedAssetData);
                    break;
                }
            }
        }

        /// <summary>
        /// The timer's duration is float.MaxValue and it calls regresh every TIME_DELAY_TIME
        /// seconds, so it keeps running until stopLoadingAssetTimer ends it once no loader is
        /// running.
        /// </summary>
        private void TimeDelayToLoadAsset()
        {
            if (countdown_assetLoader == 0)
            {
                countdown_assetLoader = TimerUtils.getInstance().StartTimer(float.MaxValue, null, regresh, TIME_DELAY_TIME);
            }
        }

        /// <summary>
        /// 停止资源加载计时器
        /// </summary>
        private void stopLoadingAssetTimer()
        {
            if (countdown_assetLoader > 0)
            {
                TimerUtils.getInstance().StopTimer(countdown_assetLoader);
                countdown_assetLoader = 0;
            }
        }

        /// <summary>
        /// 更新触发接口，返回加载结果
        /// </summary>
        /// <param name="leaveTime"></param>
        private void regresh(float leaveTime)
        {
            // The count is read before the loop, so a loader added by a handler during this loop
            // is first updated on the next tick.
            int numbers = listLoadingAssetLoader.Count;
            bool processLoaderThread = false;
            if (assetLoaderProxyLoader != null)
            {
                // Captured before update so the progress display can be told when this tick first
                // crosses unpackProgress.
                processLoaderThread = assetLoaderProxyLoader.loadVal >= assetLoaderProxy.unpackProgress;
            }

            //refresh every exist assetLoader resource file load data
            for (int i = 0; i < numbers; i++)
            {
                // Completions and failures are picked up further down through listLoadedAssetData,
                // which assetLoaderComplete and assetLoaderError fill from the loaders' events.
                listLoadingAssetLoader[i].update(TIME_DELAY_TIME);
            }

            // refresh proxy
            if (assetLoaderProxyLoader != null)
            {
                if (assetLoaderProxyLoader.refreshVal || !processLoaderThread)
                {
                    if (assetLoaderProxyLoader.loadVal >= assetLoaderProxy.unpackProgress)
                    {
                        assetLoaderProxy.AssetLoadProgress(assetLoaderProxyLoader.opt, assetLoaderProxyLoader.loadVal);
                    }
                }
                // A downloadProgress of 0 or less turns off early closing; otherwise the progress
                // display is closed once the loader reaches that value, and the loader, kept in the
                // running list without its proxy, loads on to its completion.
                if (assetLoaderProxy.downloadProgress > 0f && assetLoaderProxyLoader.loadVal >= assetLoaderProxy.downloadProgress)
                {
                    // The proxy is removed from the option first so that
                    // checkIfNeedToLoadAssetProxy cannot choose this loader again.
                    assetLoaderProxyLoader.opt.assetLoaderProxy = null;
                    assetLoaderProxy.AssetLoadComplete(assetLoaderProxyLoader.opt);
                    assetLoaderProxyLoader = null;
                    assetLoaderProxy = null;
                }
            }

            // Finished loaders are cleaned up, waiting loaders promoted and the timer stopped only
            // in ticks where something finished.
            if (listLoadedAssetData.Count > 0)
            {
                while (listLoadedAssetData.Count > 0)
                {
                    LoadedAssetData loadedAssetData = listLoadedAssetData[0];
                    AssetLoaderOption _option = loadedAssetData.loader.opt;
                    listLoadingAssetLoader.Remove(loadedAssetData.loader);
                    listLoadedAssetData.RemoveAt(0);
                    // If the finished loader was feeding the display, the display is released
                    // through AssetLoadError and both fields are cleared. This lets a new proxy be
                    // chosen at the end of this tick.
                    if (assetLoaderProxyLoader != null && assetLoaderProxyLoader == loadedAssetData.loader)
                    {
                        assetLoaderProxy.AssetLoadError(_option);
                        assetLoaderProxy = null;
                        assetLoaderProxyLoader = null;
                    }
                    if (loadedAssetData.loader != null)
                    {
                        // The same object may sit in dicLoadedResource, so clearing loader here
                        // also keeps the cache from holding a closed loader.
                        loadedAssetData.loader.close();
                        loadedAssetData.loader = null;
                    }
                }
                // Freed slots are refilled from the front of the waiting list. Example: two
                // running, three waiting, one finishes; the first waiting loader starts and the
                // running count is back to 2.
                while (listLoadingAssetLoader.Count < MAX_ASSET_LOADER_THREAD_COUNT && listWaitingLoaderAssetLoader.Count > 0)
                {
                    AssetLoader loader = listWaitingLoaderAssetLoader[0];
                    listWaitingLoaderAssetLoader.RemoveAt(0);
                    listLoadingAssetLoader.Add(loader);
                    loader.start();
                }

                if (listLoadingAssetLoader.Count == 0)
                {
                    // This resets countdown_assetLoader to 0, so the next request starts a fresh
                    // timer.
                    stopLoadingAssetTimer();
                }
                // Chooses a new display if the old one was released or a newly started loader
                // carries a proxy.
                checkIfNeedToLoadAssetProxy();
            }
        }

        /// <summary>
        /// 检测是否加载loading条，如果有则从线程池中选择最前面一个堆放进行展示
        /// </summary>
        private void checkIfNeedToLoadAssetProxy()
        {
            // Returns at once while a display is active, so a display stays on one loader until it
            // is released.
            if (assetLoaderProxy != null)
            {
                return;
            }
            int loadingCount = listLoadingAssetLoader.Count;
            if (loadingCount == 0)
            {
                return;
            }

            // Takes the first running loader, in start order, whose option carries a proxy.
            for (int i = 0; i < loadingCount; i++)
            {
                AssetLoader _loader = listLoadingAssetLoader[i];
                AssetLoaderOption _option = _loader.opt;
                if (_option.assetLoaderProxy != null)
                {
                    assetLoaderProxy = _option.assetLoaderProxy;
                    assetLoaderProxyLoader = _loader;
                    break;
                }
            }
            if (assetLoaderProxy == null)
            {
                return;
            }

            // AssetLoadStart happens only once the loader passes unpackProgress; otherwise regresh calls
            // AssetLoadProgress once the value is reached.
            if (assetLoaderProxyLoader.loadVal >= assetLoaderProxy.unpackProgress)
            {
                assetLoaderProxy.AssetLoadStart(assetLoaderProxyLoader.opt);
            }
        }

        /// <summary>
        /// LoadedAssetData
        /// </summary>
        private class LoadedAssetData
        {
            /// <summary>
            /// 资源对象类
            /// </summary>
            public object asset;

            /// <summary>
            /// 如果只是一个单纯的url路径，缓存当前url；如果是一个有guid的Assetbundle资源对象，缓存当前guid
            /// </summary>
            public string guid;

            /// <summary>
            /// Time.time when the entry was created.
            /// </summary>
            public float savedBeginTime;

            /// <summary>
            /// Time.time of the entry's creation or its last cache hit, refreshed by loadAsset,
            /// loadAssetAndDeleteUnused and loadCacheAssetByOption.
            /// </summary>
            public float savedLoadedTime;

            /// <summary>
            /// 对应的加载线程
            /// </summary>
            public AssetLoader loader;

            /// <summary>
            /// 只有加载失败时，这个值才会+=1；并且asset=NULL;
            /// </summary>
            public int errorTimes;
        }
    }
}
