/*
 * Decides when a loading indicator, drawn by an ILoadingProxy adapter, is shown for outstanding
 * requests, named "onConnect" or by message id. One request at a time is current: ReqBlocking
 * makes the first one current and records the others with their request time; ReqOver ends one and
 * promotes a waiting one, and ReqClose drops them all. The adapter's RequestHandle is called only
 * after the current request has waited mBlockTime, and a timer of mLoadingTimeout seconds ends in
 * adapter.Timeout. Everything is inactive until SetAdapter is called, and while openLoading is
 * false.
 */
using UnityEngine;

namespace common
{
    public class SocketLoadingProxy
    {
        private static SocketLoadingProxy sInstance = null;
        private ILoadingProxy mLoadingAdapter;
        private bool mEnableMode = false;

        /// <summary>
        /// Request currently driving the indicator; null when none.
        /// </summary>
        private string mNowProtoName;
        /// <summary>
        /// Seconds the current request has waited, counted from its ReqBlocking.
        /// </summary>
        private float mNowProtoTime;
        /// <summary>
        /// 0 when no timer runs.
        /// </summary>
        private int mTimerId;
        /// <summary>
        /// Tick length in seconds of the loading timer.
        /// </summary>
        private const float DEFAULT_INTERVAL = 0.05f;
        private float mBlockTime;
        private float mLoadingTimeout;
        private string[] mFilterProto;
        private string[] mIgnoreProto;

        public static SocketLoadingProxy GetInstance()
        {
            if (sInstance == null)
            {
                sInstance = new SocketLoadingProxy();
            }
            return sInstance;
        }

        /// <summary>
        /// 请求loading的适配器。
        /// </summary>
        /// <param name="adapter">Adapter.</param>
        public void SetAdapter(ILoadingProxy adapter)
        {
            // Setting an adapter also enables the proxy.
            mLoadingAdapter = adapter;
            mEnableMode = true;
            mBlockTime = adapter.PROPERTY_BLOCK_TIME;
            mLoadingTimeout = adapter.PROPERTY_TIMEOUT;
            mFilterProto = adapter.PROPERTY_FILTER;
            // The ignore list is read only when the filter list is empty; a non-empty filter
            // leaves mIgnoreProto as it was.
            if (mFilterProto == null || mFilterProto.Length == 0) {
                mFilterProto = null;
                mIgnoreProto = adapter.PROPERTY_IGNORE;
            }
            // A timeout of 0 or less becomes 10 seconds.
            if(mLoadingTimeout <= 0) {
                mLoadingTimeout = 10f;
            }
        }

        public bool openLoading
        {
            get { return mEnableMode; }

            set
            {
                // Turning it on without an adapter is ignored.
                if (value && mLoadingAdapter == null)
                {
                    return;
                }
                if (!value)
                {
                    // Closed before disabling because ReqClose does nothing while disabled.
                    ReqClose();
                }
                mEnableMode = value;
            }
        }

        public void ReqBlocking(string protoName)
        {
            // A name equal to the current one is ignored, so repeated requests do not restart its
            // timing.
            if (mNowProtoName == protoName || protoName == null || !mEnableMode)
            {
                return;
            }

            // With a filter list, only listed names count.
            if (mFilterProto != null) {
                bool match = false;
                foreach (var name in mFilterProto) {
                    if(name == protoName) {
                        match = true;
                        break;
                    }
                }
                if(!match) {
                    //filter mode on, not my dot
                    return;
                }
            }

            if (mIgnoreProto != null && mIgnoreProto.Length > 0) {
                foreach (var name in mIgnoreProto) {
                    if(name == protoName) {
                        //our dot
                        return;
                    }
                }
            }

            // Something is already current: this one waits, keeping the time of its first request;
            // a duplicate keeps the older time.
            if (mNowProtoName != null)
            {
                if (!mProtoRecords.ContainsKey(protoName))
                {
                    mProtoRecords.Add(protoName, Time.time);
                }
            }
            else
            {
                // Nothing current: this one becomes current with a wait of 0.
                ReqLoading(protoName);
            }
            return;
        }

        public void ReqOver(string protoName)
        {
            if (!mEnableMode)
            {
                return;
            }
            // A waiting request is just removed.
            if (mProtoRecords.ContainsKey(protoName))
            {
                mProtoRecords.Remove(protoName);
            }
            // The current request ended: the next waiting one is promoted, or the adapter is
            // closed when none waits.
            if (mNowProtoName == protoName)
            {
                mNowProtoName = null;
                mNowProtoTime = 0;
                CancelTimer();
                ReqLoading(null);
            }
        }

        public void ReqClose()
        {
            if (!mEnableMode)
            {
                return;
            }
            if (mProtoRecords.Count > 0)
            {
                mProtoRecords.Clear();
            }
            if (mTimerId > 0)
            {
                CancelTimer();
            }
            if (mNowProtoName != null)
            {
                mNowProtoName = null;
                mNowProtoTime = 0;
                // The adapter is closed only when a request was current.
                mLoadingAdapter.Close();
            }
        }

        private void ReqLoading(string protoName = null)
        {
            if (protoName != null)
            {
                mNowProtoName = protoName;
                mNowProtoTime = 0;
            }
            else if (mProtoRecords.Count > 0)
            {
                //in delay mode, choosing the first record
                foreach (var key in mProtoRecords.Keys)
                {
                    // Takes whichever key the dictionary enumerates first, not necessarily the
                    // oldest.
                    mNowProtoName = key;
                    break;
                }
                // The promoted request keeps the time it already waited: requested at 10.0 and
                // promoted at 10.8 with mBlockTime 0.5, it starts at 0.8 and is shown at once.
                mNowProtoTime = Time.time - mProtoRecords[mNowProtoName];
                // A negative difference counts as no wait.
                if(mNowProtoTime < 0) {
                    mNowProtoTime = 0;
                }
            }
            else
            {
                mNowProtoName = null;
            }
            if (mNowProtoName != null)
            {
                // Already waited long enough: shown now, and the timer only watches for the
                // timeout.
                if (mNowProtoTime >= mBlockTime)
                {//instant mode
                    mLoadingAdapter.RequestHandle(mNowProtoName);
                    StartTimer(false);
                }
                else
                {//delay mode
                    // Not yet: the timer's ticks count the wait up to mBlockTime.
                    StartTimer(true);
                }
            }
            else
            {
                mLoadingAdapter.Close();
            }
        }

        private void StartTimer(bool delayMode)
        {
            // A previous timer is stopped, so the timeout always runs the full mLoadingTimeout
            // from the latest promotion.
            if (mTimerId > 0)
            {
                TimerUtils.getInstance().StopTimer(mTimerId);
            }

            if (delayMode)
            {
                mTimerId = TimerUtils.getInstance().StartTimer(mLoadingTimeout, OnTimeOverCallback, OnTimerUpdateCallback, DEFAULT_INTERVAL, 1);
            }
            else
            {
                mTimerId = TimerUtils.getInstance().StartTimer(mLoadingTimeout, OnTimeOverCallback, null, DEFAULT_INTERVAL, 1);
            }
        }

        private void OnTimerUpdateCallback(float leftTime)
        {
            float oldTime = mNowProtoTime;
            mNowProtoTime += DEFAULT_INTERVAL;
            // Fires on the tick that carries the wait across mBlockTime, and only then: with
            // mBlockTime 0.2 and a start of 0, about the fourth tick.
            if (oldTime < mBlockTime && mNowProtoTime >= mBlockTime)
            {
                mLoadingAdapter.RequestHandle(mNowProtoName);
            }
        }
        private void OnTimeOverCallback()
        {
            // The timer has ended, so its id is cleared without stopping it.
            mTimerId = 0;
            // A timeout drops the waiting requests too, so later ReqOver calls for them find
            // nothing.
            mProtoRecords.Clear();
            mLoadingAdapter.Timeout(mNowProtoName);
            mNowProtoName = null;
            mNowProtoTime = 0;
        }
        private void CancelTimer()
        {
            if (mTimerId > 0)
            {
                TimerUtils.getInstance().StopTimer(mTimerId);
                mTimerId = 0;
            }
        }

        /// <summary>
        /// Waiting requests, each with the Time.time of its first ReqBlocking.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, float> mProtoRecords = new System.Collections.Generic.Dictionary<string, float>();
    }
}
