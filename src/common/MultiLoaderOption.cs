/*
 * Holds the state of one batch load. This covers the assets to fetch in order, the callbacks and
 * optional proxy to notify, the results gathered so far, and the construction time from which
 * LoadTime is measured.
 */
using System.Collections.Generic;
using UnityEngine;

namespace common
{
    public class MultiLoaderOption
    {
        public MultiLoaderOption(string[] paths,string name)
        {
            Assets = new AssetLoaderOption[paths.Length];
            Name = name;
            // The start time is taken at construction, so time spent waiting in the queue counts
            // toward LoadTime.
            startTime = Time.realtimeSinceStartup;
            for (var i = 0; i < paths.Length; ++i)
            {
                Assets[i] = new AssetLoaderOption(paths[i], true);
            }
        }

        public MultiLoaderOption(AssetLoaderOption[] assetOptions, string name)
        {
            Assets = assetOptions;
            Name = name;
            startTime = Time.realtimeSinceStartup;
        }

        public string Name { private set; get; }
        public AssetLoaderOption[] Assets { private set; get; }

        public OnMultiLoadProgress ProgressHandle;

        public OnMultiLoadComplete CompleteHandle;

        public OnMultiLoadUpdate UpdateHandle;

        public IMultiLoaderProxy Proxy;

        /// <summary>
        /// Gets one entry per asset in Assets order, with null for an asset that failed to load.
        /// </summary>
        public List<object> Results = new List<object>();

        public int Progress;

        private float startTime;

        public float LoadTime
        {
            get
            {
                return Time.realtimeSinceStartup - startTime;
            }
        }
    }
}
