/*
 * Connects an object to the shared message center by registering or unregistering all of its
 * handlers together whenever IsListening changes. The IModelMessageCare form takes keyed
 * MessageActions, plus interests that all share one handleMessage. When that object is a
 * MonoBehaviour, the observer hooks a MonoStateListener, so enable turns listening on, disable
 * turns it off, and destroy disposes the observer. The string-array form only stores keys for one
 * handler and waits for IsListening to be set. Dispose unsubscribes and then drops every
 * reference.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace common
{
    public class ModelMessageObserver
    {
        /// <summary>
        /// Keyed pairs; each one goes to the center with its own handler.
        /// </summary>
        private MessageAction[] messages;
        /// <summary>
        /// Keys whose messages all go to updateData.
        /// </summary>
        private List<string> simpleMessages;
        private Action<string> updateData;
        /// <summary>
        /// Backing flag for IsListening; true means the handlers are currently registered in the
        /// center.
        /// </summary>
        private bool ismInMap;

        public ModelMessageObserver(IModelMessageCare messageCare)
        {
            if(messageCare == null)
            {
                throw new Exception(aa.a.cft());
            }

            messages = messageCare.messageActions;
            // Throws if interests is null, because the List constructor needs a collection.
            simpleMessages = new List<string>(messageCare.interests);
            updateData = messageCare.handleMessage;
            // With no keyed actions and no interests there is nothing to subscribe, so no listener
            // component is added and the observer stays idle.
            if (messages == null || messages.Length == 0)
            {
                if (simpleMessages.Count == 0)
                {
                    return;
                }
            }
            // Only MonoBehaviours get automatic on/off; other callers set IsListening themselves.
            if(messageCare is MonoBehaviour)
            {
                var mono = messageCare as MonoBehaviour;
                // An existing MonoStateListener is reused, so several observers on one GameObject
                // share it, and each attaches its own handlers.
                var msl = mono.GetComponent<MonoStateListener>();
                if(msl == null)
                {
                    msl = mono.gameObject.AddComponent<MonoStateListener>();
                }
                msl.OnEnableHandle += OnMonoEnable;
                msl.OnDisableHandle += OnMonoDisable;
                msl.OnDestroyHandle += OnMonoDestory;
                // The listener may have been enabled before these handlers were attached, so an
                // enabled listener starts listening here instead of waiting for its next enable.
                if(msl.enabled)
                {
                    OnMonoEnable();
                }
            }
        }

        private void OnMonoEnable()
        {
            IsListening = true;
        }

        private void OnMonoDisable()
        {
            IsListening = false;
        }

        /// <summary>
        /// Destroy unsubscribes and releases the handlers through Dispose.
        /// </summary>
        private void OnMonoDestory()
        {
            Dispose();
        }

        /// <summary>
        /// This form never subscribes by itself; set IsListening to true to start listening.
        /// </summary>
        public ModelMessageObserver(string[] messages, Action<string> updateData)
        {
            simpleMessages = new List<string>();
            this.updateData = updateData;
            if(messages != null && messages.Length != 0)
            {
                foreach(var s in messages)
                {
                    simpleMessages.Add(s);
                }
            }
        }

        public bool IsListening
        {
            get
            {
                return ismInMap;
            }
            set
            {
                // Setting the current value again returns early, so a handler is not added or
                // removed twice for the same state.
                if(ismInMap == value)
                {
                    return;
                }
                ismInMap = value;

                // simpleMessages is null after Dispose, and this check covers that case.
                if (simpleMessages != null && simpleMessages.Count > 0)
                {
                    if (value)
                    {
                        foreach (var s in simpleMessages)
                        {
                            // AddObserver skips a handler that is already in a key's list, so a
                            // key repeated in interests registers once, and the first removal for
                            // it takes it out.
                            ModelMessageCenter.GetInstance().AddObserver(s, updateData);
                        }
                    }
                    else
                    {
                        foreach (var s in simpleMessages)
                        {
                            ModelMessageCenter.GetInstance().RemoveObserver(s, updateData);
                        }
                    }
                }

                if (messages != null && messages.Length != 0)
                {
                    if (value)
                    {
                        foreach (var s in messages)
                        {
                            ModelMessageCenter.GetInstance().AddObserver(s.Message, s.Action);
                        }
                    }
                    else
                    {
                        foreach (var s in messages)
                        {
                            ModelMessageCenter.GetInstance().RemoveObserver(s.Message, s.Action);
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
            // Listening is switched off first, while the lists still exist, so every handler
            // leaves the center before the references are cleared.
            IsListening = false;
            messages = null;
            simpleMessages.Clear();
            simpleMessages = null;
            updateData = null;
        }
    }
}
