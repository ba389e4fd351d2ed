// Stand-in for Unity's events (UnityEngine.Events): not Unity. Plain listener lists; no persistent (Inspector) calls.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    /// <summary>
    /// Unlike Unity's UnityEventBase, this stub has no RemoveAllListeners and nothing for
    /// persistent calls, so a listener can only be removed by passing the same delegate to
    /// RemoveListener.
    /// </summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        List<Delegate> calls = new List<Delegate>();

        protected void AddCall(Delegate call) { if (call != null) calls.Add(call); }
        protected void RemoveCall(Delegate call) { calls.RemoveAll(c => c.Equals(call)); }
        /// <summary>A copy of the listeners, so a listener may add or remove listeners while the event runs.</summary>
        protected Delegate[] Calls() { return calls.ToArray(); }

        public override string ToString() { return base.ToString() + " " + GetType().FullName; }

        /// <summary>The same kind of event without listeners: what a clone gets, as Unity's Instantiate drops runtime listeners.</summary>
        internal UnityEventBase CloneEmpty()
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.calls = new List<Delegate>();
            return copy;
        }

        /// <summary>Gives every UnityEvent field of a freshly cloned object its own, empty listener list.</summary>
        internal static void FreshenEvents(object clone, Type stopAt)
        {
            for (var t = clone.GetType(); t != null && t != stopAt; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && typeof(UnityEventBase).IsAssignableFrom(f.FieldType) && f.GetValue(clone) is UnityEventBase e)
                        f.SetValue(clone, e.CloneEmpty());
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { AddCall(call); }
        public void RemoveListener(UnityAction call) { RemoveCall(call); }
        public void Invoke() { foreach (UnityAction c in Calls()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in Calls()) c(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1> call) { RemoveCall(call); }
        public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> c in Calls()) c(arg0, arg1); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1, T2> call) { RemoveCall(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> c in Calls()) c(arg0, arg1, arg2); }
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) { AddCall(call); }
        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) { RemoveCall(call); }
        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) { foreach (UnityAction<T0, T1, T2, T3> c in Calls()) c(arg0, arg1, arg2, arg3); }
    }
}
