/*
 * Keeps one process-wide registry that maps a message key to a list of handlers taking a string.
 * ModelBase.Event sends a key through the shared center, and each handler registered for that key
 * is called with the key itself. AddObserver adds handlers per key without repeats, and
 * RemoveObserver takes them out one at a time. A key's list stays in the dictionary even after it
 * becomes empty. The instance is created lazily on first access, and nothing locks it.
 */
using System;
using System.Collections.Generic;

namespace common
{
    public class ModelBase
    {
        /// <summary>
        /// Announces a change to the views that listen for the key.
        /// </summary>
        public void Event(string message)
        {
            // This goes through GetInstance, so a model that raises an event before any observer
            // exists still creates the center. If the key has no list, no handler is called.
            ModelMessageCenter.GetInstance().Dispatch(message);
        }
    }

    internal class ModelMessageCenter
    {
        /// <summary>
        /// Returns the same lazily created shared instance as GetInstance, as fyv and kbu do.
        /// </summary>
        public static ModelMessageCenter kcg()
        {
            if(_instance == null)
            {
                _instance = new ModelMessageCenter();
            }
            return _instance;
        }

        public static ModelMessageCenter fyv()
        {
            if (_instance == null)
            {
                _instance = new ModelMessageCenter();
            }
            return _instance;
        }

        public static ModelMessageCenter GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ModelMessageCenter();
            }
            return _instance;
        }

        public static ModelMessageCenter kbu()
        {
            if (_instance == null)
            {
                _instance = new ModelMessageCenter();
            }
            return _instance;
        }

        /// <summary>
        /// Removes handle from the key's list in the same way as RemoveObserver, bkz and iwr. An
        /// unknown key or a handle that is not in the list is ignored.
        /// </summary>
        public void kmq(string message, Action<string> handle)
        {
            List<Action<string>> list = null;
            if(_mMessages.TryGetValue(message,out list))
            {
                if(list.Contains(handle))
                {
                    list.Remove(handle);
                }
            }
        }

        /// <summary>
        /// Handlers run in the order they were registered. The list is walked by index and Count is
        /// read on each pass, so a handler added for the same key during a dispatch is also called
        /// in that dispatch.
        /// </summary>
        public void Dispatch(string message)
        {
            List<Action<string>> list = null;
            if (_mMessages.TryGetValue(message, out list))
            {
                if(list.Count > 0)
                {
                    for(var i = 0; i < list.Count; ++i)
                    {
                        list[i].Invoke(message);
                    }
                }
            }
        }

        public void bkz(string message, Action<string> handle)
        {
            List<Action<string>> list = null;
            if (_mMessages.TryGetValue(message, out list))
            {
                if (list.Contains(handle))
                {
                    list.Remove(handle);
                }
            }
        }

        public void RemoveObserver(string message, Action<string> handle)
        {
            List<Action<string>> list = null;
            if (_mMessages.TryGetValue(message, out list))
            {
                if (list.Contains(handle))
                {
                    list.Remove(handle);
                }
            }
        }

        /// <summary>
        /// Calls the key's handlers exactly as Dispatch does.
        /// </summary>
        public void lzm(string message)
        {
            List<Action<string>> list = null;
            if(_mMessages.TryGetValue(message,out list))
            {
                if(list.Count > 0)
                {
                    for (var i = 0; i < list.Count; ++i)
                    {
                        list[i].Invoke(message);
                    }
                }
            }
        }

        public void iwr(string message,Action<string> handle)
        {
            List<Action<string>> list = null;
            if (_mMessages.TryGetValue(message, out list))
            {
                if(list.Contains(handle))
                {
                    list.Remove(handle);
                }
            }
        }

        /// <summary>
        /// Creates the key's list on the first registration. Contains compares delegates by target
        /// and method. So two AddObserver("hp", view.OnHp) calls leave one entry, and
        /// Dispatch("hp") calls it once.
        /// </summary>
        public void AddObserver(string message,Action<string> handle)
        {
            List<Action<string>> list = null;
            if(!_mMessages.TryGetValue(message,out list))
            {
                list = new List<Action<string>>();
                _mMessages.Add(message, list);
            }
            if(!list.Contains(handle))
            {
                list.Add(handle);
            }
        }

        private static ModelMessageCenter _instance;
        /// <summary>
        /// Maps each key to its handlers. An entry is never removed, even when its list becomes
        /// empty.
        /// </summary>
        private Dictionary<string,List<Action<string>>> _mMessages;

        public ModelMessageCenter()
        {
            _mMessages = new Dictionary<string, List<Action<string>>>();
        }
    }
}
