/*
 * Runs batch asset loads one at a time from a first-in, first-out queue. Load, LoadWithProxy and
 * LoadOptions each build a MultiLoaderOption and queue it. The two path-based forms first look for
 * a running or queued batch with the same name and the same set of paths, and attach the new
 * callbacks to that batch instead. Check2ExecuteLoader starts the head of the queue when nothing
 * is loading, and ExecuteOption fetches its assets one after another through AssetLoaderUtils;
 * each finish or error appends to Results and triggers the next fetch. A proxy is told Start, and
 * later Complete, only once LoadTime passes its unpackProgress, which is timed through TimerUtils.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace common
{
    public class MultiLoaderUtils
    {
        public static MultiLoaderUtils GetInstance()
        {
            if(_instance == null)
            {
                _instance = new MultiLoaderUtils();
            }
            return _instance;
        }

        public void Load(string[] assetPaths, string name, OnMultiLoadComplete completeHandle, OnMultiLoadUpdate updateHandle = null, OnMultiLoadProgress progressHandle = null)
        {
            if(assetPaths == null || assetPaths.Length == 0)
            {
                throw new Exception(aa.a.cfq());
            }
            // A match merges instead of queuing, so two callers asking for the same name and paths
            // share one load, and both completion callbacks receive the same results list.
            MultiLoaderOption loader = GetLoaderByName(assetPaths,name);
            if(loader != null)
            {
                AddHandle(loader, completeHandle, updateHandle, progressHandle);
                return;
            }
            loader = new MultiLoaderOption(assetPaths, name);
            if (completeHandle!= null)
            {
                loader.CompleteHandle += completeHandle;
            }
            if (progressHandle != null)
            {
                loader.ProgressHandle += progressHandle;
            }
            if (updateHandle != null)
            {
                loader.UpdateHandle += updateHandle;
            }
            mLoaderOptions.Add(loader);
            Check2ExecuteLoader();
        }

        /// <summary>
        /// Same as Load, but progress and timing go through a proxy; the proxy is kept only if the
        /// matching loader has none yet.
        /// </summary>
        public void LoadWithProxy(string[] assetPaths,string name,OnMultiLoadComplete completeHandle,IMultiLoaderProxy proxy)
        {
            if (assetPaths == null || assetPaths.Length == 0)
            {
                throw new Exception(aa.a.cfq());
            }
            MultiLoaderOption loader = GetLoaderByName(assetPaths, name);
            if (loader != null)
            {
                UnityEngine.Debug.Log(aa.a.cfr() + name);
                AddHandle(loader, completeHandle,null,null, proxy);
                return;
            }
            loader = new MultiLoaderOption(assetPaths, name);
            if (completeHandle != null)
            {
                loader.CompleteHandle += completeHandle;
            }
            if (proxy != null)
            {
                loader.Proxy = proxy;
            }
            mLoaderOptions.Add(loader);
            Check2ExecuteLoader();
        }

        public void LoadOptions(AssetLoaderOption[] assetOptions,string name, OnMultiLoadComplete completeHandle, OnMultiLoadUpdate updateHandle = null, OnMultiLoadProgress progressHandle = null)
        {
            if (assetOptions == null || assetOptions.Length == 0)
            {
                throw new Exception(aa.a.cfq());
            }
            // There is no merge lookup here, so identical option arrays always queue a separate
            // batch.
            MultiLoaderOption loader = new MultiLoaderOption(assetOptions, name);
            if (completeHandle != null)
            {
                loader.CompleteHandle += completeHandle;
            }
            if (progressHandle != null)
            {
                loader.ProgressHandle += progressHandle;
            }
            if (updateHandle != null)
            {
                loader.UpdateHandle += updateHandle;
            }
            mLoaderOptions.Add(loader);
            Check2ExecuteLoader();
        }

        private void Check2ExecuteLoader()
        {
            // Only one batch is active at a time. A call made while one is loading leaves the new
            // batch queued until CompleteLoadingOption calls back here.
            if(onLoadingOption != null)
            {
                return;
            }
            if(mLoaderOptions.Count > 0)
            {
                onLoadingOption = mLoaderOptions[0];
                mLoaderOptions.RemoveAt(0);
                // The proxy check runs before the first fetch, against a LoadTime that already
                // includes any time spent queued.
                Check2Timeout();
                ExecuteOption(onLoadingOption);
            }
        }

        private void AddTimer(float delay)
        {
            // Only one timer id is tracked, so an earlier timer is stopped before a new one
            // starts.
            if(timerID > 0)
            {
                RemoveTimer();
            }
            timerID = TimerUtils.getInstance().StartTimer(delay, OnTimerDelayOver);
        }

        private void RemoveTimer()
        {
            if(timerID > 0)
            {
                TimerUtils.getInstance().StopTimer(timerID);
                timerID = 0;
            }
        }

        private void OnTimerDelayOver()
        {
            // The timer has already fired and removed itself, so the id is dropped without calling
            // StopTimer.
            timerID = 0;
            Check2Timeout();
        }

        /// <summary>
        /// Assumes onLoadingOption is set. Once LoadTime reaches unpackProgress the proxy gets Start once;
        /// otherwise the timer re-arms for the remainder, e.g. unpackProgress 2.0 at LoadTime 0.5 waits 1.5 s.
        /// </summary>
        private void Check2Timeout()
        {
            if(onLoadingOption.Proxy != null)
            {
                if(onLoadingOption.LoadTime >= onLoadingOption.Proxy.unpackProgress)
                {
                    onLoadingOption.Proxy.Start(onLoadingOption.Name);
                    return;
                }
                AddTimer(onLoadingOption.Proxy.unpackProgress - onLoadingOption.LoadTime);
            }
        }

        private void ExecuteOption(MultiLoaderOption option)
        {
            // Progress is the index of the next asset, because Results grows by one on every
            // finish or error. With 3 assets the fetches use indexes 0, 1 and 2, and the fourth
            // call sees 3 >= 3 and finishes.
            option.Progress = option.Results.Count;
            if(option.Progress >= option.Assets.Length)
            {
                OnLoadOptionFinish();
                return;
            }
            var assetOption = option.Assets[option.Progress];
            // The progress callback is passed only when a progress handle or a proxy will use it.
            if(option.ProgressHandle != null || option.Proxy != null)
            {
                AssetLoaderUtils.get().__loadAssetByOption(assetOption, OnLoadAssetFinish, OnLoadAssetProgress, OnLoadAssetError);
                return;
            }
            AssetLoaderUtils.get().__loadAssetByOption(assetOption, OnLoadAssetFinish, null, OnLoadAssetError);
        }

        private void OnLoadOptionFinish()
        {
            // If the proxy already passed unpackProgress, completion is held back another downloadProgress seconds, which
            // acts as a minimum display time.
            if(onLoadingOption.Proxy != null && onLoadingOption.Proxy.downloadProgress > 0 && onLoadingOption.LoadTime >= onLoadingOption.Proxy.unpackProgress)
            {
                // This timer's id is not stored in timerID, so RemoveTimer does not cancel it, and
                // CompleteLoadingOption still follows.
                TimerUtils.getInstance().StartTimer(onLoadingOption.Proxy.downloadProgress, CompleteLoadingOption);
                return;
            }
            CompleteLoadingOption();
        }
        /// <summary>
        /// The normal completion path, reached directly or after the downloadProgress
        /// delay.
        /// </summary>
        private void CompleteLoadingOption()
        {
            var mLoaderOption = onLoadingOption;
            List<object> results = mLoaderOption.Results;
            // The proxy gets Complete only when LoadTime has reached unpackProgress, the same test
            // that gates Start, so a batch that finishes sooner never reports to it.
            if(mLoaderOption.Proxy != null)
            {
                if(mLoaderOption.LoadTime >= mLoaderOption.Proxy.unpackProgress)
                {
                    mLoaderOption.Proxy.Complete(mLoaderOption.Name);
                }
            }
            // The loader and its timer are cleared before the callback runs, so a handler that
            // queues new work starts a fresh loader, with its own timer, rather than merging into this one.
            onLoadingOption.Results = null;
            onLoadingOption = null;
            RemoveTimer();
            if(mLoaderOption.CompleteHandle != null)
            {
                mLoaderOption.CompleteHandle(results, mLoaderOption.Name);
            }
            Check2ExecuteLoader();
        }

        private void OnLoadAssetError(AssetLoaderOption option, string error)
        {
            // A failed asset still takes its slot as null, so the batch goes on and Results stays
            // aligned with Assets.
            onLoadingOption.Results.Add(null);
            ExecuteOption(onLoadingOption);
        }

        private void OnLoadAssetProgress(AssetLoaderOption option, float progress)
        {
            if (onLoadingOption.ProgressHandle != null)
            {
                // Passes the fraction for the current asset together with its index and the total.
                // For example, halfway through the second of four assets the handler gets (0.5, 1,
                // 4, name).
                onLoadingOption.ProgressHandle(progress, onLoadingOption.Progress, onLoadingOption.Assets.Length, onLoadingOption.Name);
            }
            if (onLoadingOption.Proxy != null)
            {
                onLoadingOption.Proxy.Progress(progress, onLoadingOption.Progress, onLoadingOption.Assets.Length, onLoadingOption.Name);
            }
        }

        private void OnLoadAssetFinish(AssetLoaderOption option, object asset)
        {
            onLoadingOption.Results.Add(asset);
            if(onLoadingOption.UpdateHandle != null)
            {
                // Progress still holds the index set before this fetch, because ExecuteOption
                // recomputes it only afterward. So UpdateHandle gets the finished asset's index.
                onLoadingOption.UpdateHandle(asset, onLoadingOption.Progress, onLoadingOption.Name);
            }
            ExecuteOption(onLoadingOption);
        }

        private MultiLoaderOption GetLoaderByName(string[] paths,string name)
        {
            // Every queueing call starts the head at once, so the queue is normally empty when
            // nothing is loading. Inside a CompleteHandle, though, queued batches can exist while
            // this returns null, and a repeated request then queues a new batch.
            if(onLoadingOption == null)
            {
                return null;
            }
            bool check = onLoadingOption.Name == name && CheckIdentical(paths, onLoadingOption.Assets);
            if(check)
            {
                return onLoadingOption;
            }
            if(mLoaderOptions.Count > 0)
            {
                for(var i = 0; i < mLoaderOptions.Count; ++i)
                {
                    check = mLoaderOptions[i].Name == name && CheckIdentical(paths, mLoaderOptions[i].Assets);
                    if(check)
                    {
                        return mLoaderOptions[i];
                    }
                }
            }
            return null;
        }
        
        private bool CheckIdentical(string[] assetPaths, AssetLoaderOption[] options)
        {
            // Compares the two as multisets, ignoring order: each option url must claim a
            // still-unused path from a copy. Paths [a,b,a] match urls [b,a,a] by clearing slots 1,
            // 0 and 2, while urls [a,b,b] fail on the second b.
            if(assetPaths.Length != options.Length)
            {
                return false;
            }
            int length = assetPaths.Length;
            string[] temp = new string[length];
            assetPaths.CopyTo(temp, 0);
            for(var i = 0; i < length; ++i)
            {
                var index = Array.IndexOf(temp, options[i].url);
                if(index == -1)
                {
                    return false;
                }
                // Clearing the claimed slot stops a repeated path from being matched twice.
                temp[index] = null;
            }
            return true;
        }

        private void AddHandle(MultiLoaderOption loader,OnMultiLoadComplete completeHandle, OnMultiLoadUpdate updateHandle, OnMultiLoadProgress progressHandle, IMultiLoaderProxy proxy = null)
        {
            if (completeHandle!= null)
            {
                // Array.IndexOf uses delegate equality, so a newly created delegate for the same
                // method and target counts as already attached and is not added again.
                if(loader.CompleteHandle == null || Array.IndexOf(loader.CompleteHandle.GetInvocationList(),completeHandle) == -1)
                {
                    loader.CompleteHandle += completeHandle;
                }
            }
            if (progressHandle != null)
            {
                if (loader.ProgressHandle == null || Array.IndexOf(loader.ProgressHandle.GetInvocationList(), progressHandle) == -1)
                {
                    loader.ProgressHandle += progressHandle;
                }
            }
            if (updateHandle != null)
            {
                if (loader.UpdateHandle == null || Array.IndexOf(loader.UpdateHandle.GetInvocationList(), updateHandle) == -1)
                {
                    loader.UpdateHandle += updateHandle;
                }
            }
            if(proxy != null && loader.Proxy == null)
            {
                loader.Proxy = proxy;
            }
        }


        /// <summary>
        /// Waiting batches, oldest first. The running batch is held in onLoadingOption, not in this
        /// list.
        /// </summary>
        private List<MultiLoaderOption> mLoaderOptions = new List<MultiLoaderOption>();

        private static MultiLoaderUtils _instance;

        private MultiLoaderOption onLoadingOption;

        /// <summary>
        /// Id of the pending unpackProgress check timer; 0 means there is none.
        /// </summary>
        private int timerID;
    }
}
