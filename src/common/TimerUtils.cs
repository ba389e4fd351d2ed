using System;
using System.Collections.Generic;
using UnityEngine;

namespace common
{
    /// <summary>
    /// Countdown timers advanced by calls to Tick; nothing here advances them on its own.
    /// </summary>
    public class TimerUtils
    {
        public static TimerUtils getInstance()
        {
            if(instance == null)
            {
                instance = new TimerUtils();
            }
            return instance;
        }

        /// <summary>
        /// Creates a countdown of duration seconds. updateHandle fires every delay seconds, at most
        /// number times per tick. Returns an id greater than 0.
        /// </summary>
        public int StartTimer(float duration,CountdownOverHandler overHandle,CountdownUpdateHandler updateHandle = null,float delay = 1,int number = 1)
        {
            Countdown tme = new Countdown(duration, overHandle, updateHandle, delay, number);
            // While Tick iterates, new timers wait in pendingCountdowns so the dictionary is not
            // changed during enumeration.
            if(lockTimeline)
            {
                pendingCountdowns.Add(tme);
            }
            else
            {
                countdowns.Add(tme.Id, tme);
            }
            return tme.Id;
        }

        public void StopTimer(int id)
        {
            // During a tick a running timer is cleared and queued for removal instead of being
            // removed from the dictionary.
            if(lockTimeline)
            {
                if(countdowns.TryGetValue(id,out Countdown currentTime))
                {
                    currentTime.Clear();
                    removedIds.Add(id);
                    return;
                }
                var count = pendingCountdowns.Count;
                if(count > 0)
                {
                    for(var i = 0; i < count; ++i)
                    {
                        if(pendingCountdowns[i].Id == id)
                        {
                            pendingCountdowns.RemoveAt(i);
                            return;
                        }
                    }
                }
                return;
            }
            else
            {
                if(countdowns.ContainsKey(id))
                {
                    countdowns.Remove(id);
                }
            }
        }

        /// <summary>
        /// Queues a call for the next Tick; a delegate already queued is not added again.
        /// </summary>
        public void delayCall(DelayCallHandler call)
        {
            // Worker threads queue calls too (RSAUtils), so the queue is locked.
            lock(delayCalls)
            {
                if(!delayCalls.ContainsKey(call))
                {
                    delayCalls.Add(call, Countdown.NextId);
                }
            }
        }

        public void Tick()
        {
            if(delayCalls.Count > 0)
            {
                var keys = delayCalls.Keys;
                // The keys are copied and cleared first because a call may queue another through
                // delayCall; that one then runs on the next Tick.
                DelayCallHandler[] calls;
                lock(delayCalls)
                {
                    calls = new DelayCallHandler[delayCalls.Count];
                    keys.CopyTo(calls, 0);
                    delayCalls.Clear();
                }
                foreach(var dh in calls)
                {
                    dh.Invoke();
                }
            }
            if(countdowns.Count == 0)
            {
                return;
            }
            // Uses fixedDeltaTime, so Tick is expected once per fixed step.
            var deltaTime = Time.fixedDeltaTime;
            lockTimeline = true;
            foreach(var cdown in countdowns.Values)
            {
                cdown.Elapsed += deltaTime;
                if(cdown.HasUpdateHandle)
                {
                    // Rounded to whole milliseconds so float drift does not delay an interval.
                    // With 0.02 steps and a 1 s interval, 50 ticks reach exactly 1.000.
                    cdown.IntervalElapsed = Mathf.Round((cdown.IntervalElapsed + deltaTime) * 1000f) * 0.001f;
                    if( cdown.IntervalElapsed >= cdown.Interval)
                    {
                        float remainTime = Mathf.Max(cdown.Duration - cdown.Elapsed,0);
                        if(cdown.Repeat > 1)
                        {
                            // With Repeat > 1 a large step catches up on several missed intervals,
                            // up to Repeat calls; each call gets the same remaining time.
                            // A handler that stops its own timer clears UpdateHandle, which ends the loop.
                            for(var i = cdown.Repeat; cdown.HasUpdateHandle && cdown.IntervalElapsed >= cdown.Interval && i > 0; --i)
                            {
                                cdown.IntervalElapsed -= cdown.Interval;
                                cdown.UpdateHandle.Invoke(remainTime);
                            }
                            cdown.IntervalElapsed %= cdown.Interval;
                        }
                        else
                        {
                            cdown.IntervalElapsed %= cdown.Interval;
                            cdown.UpdateHandle.Invoke(remainTime);
                        }
                        
                    }
                }
                if(cdown.Elapsed >= cdown.Duration)
                {
                    removedIds.Add(cdown.Id);
                    if(cdown.HasOverHandle)
                    {
                        var t = cdown.OverHandle;
                        // Cleared before invoking, so a handler that calls StopTimer on its own id does
                        // no harm.
                        cdown.Clear();
                        t.Invoke();
                    }
                    else
                    {
                        cdown.Clear();
                    }
                }
            }
            // Removals run before pending adds, so a timer created and removed in the same tick is
            // already gone from pendingCountdowns.
            lockTimeline = false;
            if(removedIds.Count > 0)
            {
                var count = removedIds.Count;
                for(var i = 0; i < count; ++i)
                {
                    countdowns.Remove(removedIds[i]);
                }
                removedIds.Clear();
            }
            if(pendingCountdowns.Count > 0)
            {
                var count = pendingCountdowns.Count;
                for(var i = 0; i < count; ++i)
                {
                    countdowns.Add(pendingCountdowns[i].Id, pendingCountdowns[i]);
                }
                pendingCountdowns.Clear();
            }
        }

        private Dictionary<int, Countdown> countdowns= new Dictionary<int, Countdown>();
        private List<int> removedIds = new List<int>();
        private List<Countdown> pendingCountdowns = new List<Countdown>();
        private Dictionary<DelayCallHandler, int> delayCalls = new Dictionary<DelayCallHandler, int>();
        private static TimerUtils instance;
        private bool lockTimeline;
    }

    /// <summary>
    /// State for one timer; the handler pointers are dropped by Clear once the timer is done.
    /// </summary>
    class Countdown
    {
        public Countdown(float target,CountdownOverHandler overHandle,CountdownUpdateHandler updateHandle,float delay,int number)
        {
            // Ids come from a shared counter that delayCall also uses, so values skip.
            Id = NextId;
            Duration = target;
            if(overHandle != null)
            {
                OverHandle = overHandle;
                HasOverHandle = true;
            }
            if(updateHandle != null)
            {
                UpdateHandle = updateHandle;
                Interval = delay;
                Repeat = number;
                HasUpdateHandle = true;
                // A non-positive interval would make the catch-up loop in Tick spin, so it throws;
                // the check comes after the fields are set.
                if(delay <= 0)
                {
                    throw new Exception(aa.a.cfs());
                }
            }
        }

        private static int nextId = 1;

        public bool HasOverHandle
        {
            private set;
            get;
        }

        public void Stop()
        {
            HasUpdateHandle = false;
            HasOverHandle = false;
            if(OverHandle != null)
            {
                OverHandle = null;
            }
            if(UpdateHandle != null)
            {
                UpdateHandle = null;
            }
        }

        public bool HasUpdateHandle
        {
            get;
            private set;
        }

        public void Reset()
        {
            HasUpdateHandle = false;
            HasOverHandle = false;
            if (OverHandle != null)
            {
                OverHandle = null;
            }
            if (UpdateHandle != null)
            {
                UpdateHandle = null;
            }
        }

        public void Clear()
        {
            HasUpdateHandle = false;
            HasOverHandle = false;
            if (OverHandle != null)
            {
                OverHandle = null;
            }
            if (UpdateHandle != null)
            {
                UpdateHandle = null;
            }
        }

        internal static int NextId
        {
            get
            {
                return nextId++;
            }
        }

        public int Id
        {
            private set;
            get;
        }

        public CountdownOverHandler OverHandle;

        public CountdownUpdateHandler UpdateHandle;

        public float Interval;

        public int Repeat;

        public float Duration;

        public float Elapsed;

        public float IntervalElapsed;
    }
}
