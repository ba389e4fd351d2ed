/*
 * Loads one asset described by an AssetLoaderOption, and start picks one of three Unity requests
 * for it: Resources.LoadAsync for the asset type, AssetBundle.LoadFromFileAsync for the resource
 * type, and UnityWebRequest for every other type. Only one request field is ever set, and IsDone,
 * Progress and TakeAsset check the fields in the same order to find it. Each update reports
 * progress when it changes. Once the request is done, update fires either the complete or the
 * error callback, at most once, and then goes quiet. close ends the loader early and drops its
 * callbacks.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace common
{
    /// <summary>
    /// Loads one AssetLoaderOption. start begins the load; AssetLoaderUtils then calls update on
    /// every tick, which reports progress and, once the load is done, completion or the error.
    /// </summary>
    public class AssetLoader
    {
        /// <summary>
        /// Shared by all loaders and only incremented, so the first loader gets id 1, the next gets
        /// 2, and so on.
        /// </summary>
        private static int nextThreadID = 1;

        public AssetLoaderOption opt;
        /// <summary>
        /// Greater than 0 and unique, so it never clashes with AssetLoaderUtils' status codes.
        /// </summary>
        public int threadID;
        /// <summary>
        /// Progress of the load, 0 to 1.
        /// </summary>
        public float loadVal;
        /// <summary>
        /// Seconds of update time since start.
        /// </summary>
        public float loaderTime;
        /// <summary>
        /// True when the last update changed loadVal.
        /// </summary>
        public bool refreshVal;

        public OnAssetLoadComplete OnAssetLoaderComplete;
        public OnAssetLoadProgress OnAssetLoaderProgress;
        public OnAssetLoadError OnAssetLoaderError;

        private bool started;
        private bool finished;
        private ResourceRequest resourceRequest;
        private AssetBundleCreateRequest bundleRequest;
        private UnityWebRequest webRequest;

        public AssetLoader(AssetLoaderOption opt, bool autoStart)
        {
            this.opt = opt;
            threadID = nextThreadID++;
            // Without autoStart nothing is requested until start is called, and update does
            // nothing until then.
            if (autoStart)
            {
                start();
            }
        }

        public void start()
        {
            // A second call is ignored, so a loader never issues two requests.
            if (started)
            {
                return;
            }
            started = true;
            switch (opt.loaderType)
            {
                case AssetLoaderOption.LoaderType.asset:
                    resourceRequest = Resources.LoadAsync(opt.url);
                    break;
                case AssetLoaderOption.LoaderType.resource:
                    bundleRequest = AssetBundle.LoadFromFileAsync(opt.url);
                    break;
                default:
                    // Only the www type with texture data gets a texture handler. Every other web
                    // load, including wwwBundle and audio, downloads plain bytes, and FromDownload
                    // converts them.
                    webRequest = opt.loaderType == AssetLoaderOption.LoaderType.www && opt.dataType == AssetLoaderOption.DataType.texture
                        ? UnityWebRequestTexture.GetTexture(opt.url)
                        : UnityWebRequest.Get(opt.url);
                    webRequest.SendWebRequest();
                    break;
            }
        }

        public void update(float deltaTime)
        {
            // Returns before start, after the result has been delivered, and after close.
            if (!started || finished)
            {
                return;
            }
            loaderTime += deltaTime;
            float progress = Progress;
            // Compared with the previous tick's value, so the callback fires only on a change: for
            // example, 0.4, 0.4, 0.7 sends two callbacks.
            refreshVal = progress != loadVal;
            loadVal = progress;
            if (refreshVal && OnAssetLoaderProgress != null)
            {
                OnAssetLoaderProgress(opt, loadVal);
            }
            // Progress is still reported on the tick the load finishes, before the result
            // callback.
            if (!IsDone)
            {
                return;
            }
            // Set before the callbacks run, so the result is delivered once even if a callback
            // calls update again.
            finished = true;
            string error;
            object asset = TakeAsset(out error);
            // An error always wins over completion, and with no listener the result is simply
            // dropped.
            if (error != null)
            {
                if (OnAssetLoaderError != null)
                {
                    OnAssetLoaderError(opt, error);
                }
            }
            else if (OnAssetLoaderComplete != null)
            {
                OnAssetLoaderComplete(opt, asset);
            }
        }

        /// <summary>
        /// Drops the request and every listener; the loader reports nothing afterwards.
        /// </summary>
        public void close()
        {
            finished = true;
            OnAssetLoaderComplete = null;
            OnAssetLoaderProgress = null;
            OnAssetLoaderError = null;
            resourceRequest = null;
            bundleRequest = null;
            if (webRequest != null)
            {
                webRequest.Dispose();
                webRequest = null;
            }
        }

        private bool IsDone
        {
            get
            {
                if (resourceRequest != null) return resourceRequest.isDone;
                if (bundleRequest != null) return bundleRequest.isDone;
                // When no request is set at all, the load counts as done, with progress 1.
                return webRequest == null || webRequest.isDone;
            }
        }

        private float Progress
        {
            get
            {
                if (resourceRequest != null) return resourceRequest.progress;
                if (bundleRequest != null) return bundleRequest.progress;
                return webRequest == null ? 1f : webRequest.downloadProgress;
            }
        }

        private object TakeAsset(out string error)
        {
            error = null;
            object asset = null;
            if (resourceRequest != null)
            {
                asset = resourceRequest.asset;
            }
            else if (bundleRequest != null)
            {
                asset = bundleRequest.assetBundle;
            }
            else if (webRequest != null)
            {
                // A connection, HTTP or data failure passes on the request's error text and skips
                // conversion.
                if (webRequest.result != UnityWebRequest.Result.Success)
                {
                    error = webRequest.error;
                    return null;
                }
                asset = FromDownload(webRequest);
            }
            // The Object test uses Unity's equality, so a Unity object that failed to load counts
            // as missing, just as a plain null does.
            if (asset == null || (asset is Object unityObject && unityObject == null))
            {
                error = "no asset at " + opt.url;
                return null;
            }
            return asset;
        }

        private object FromDownload(UnityWebRequest request)
        {
            // A wwwBundle download always becomes a bundle made from its bytes, whatever dataType
            // says.
            if (opt.loaderType == AssetLoaderOption.LoaderType.wwwBundle)
            {
                return AssetBundle.LoadFromMemory(request.downloadHandler.data);
            }
            switch (opt.dataType)
            {
                case AssetLoaderOption.DataType.texture:
                    return DownloadHandlerTexture.GetContent(request);
                case AssetLoaderOption.DataType.audio:
                    // Sound is not decoded here; the clip carries the file's name.
                    return new AudioClip(Path.GetFileNameWithoutExtension(opt.url.Split('?')[0]), 0f);
                default:
                    // Any other data type gives the body as text, as the download handler decodes
                    // it.
                    return request.downloadHandler.text;
            }
        }
    }
}
