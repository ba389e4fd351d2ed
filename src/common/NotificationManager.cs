/*
 * Routes socket replies and in-program events to callbacks registered per action string; numeric
 * message ids are used as their decimal strings. sendSocketNotification stamps each request with
 * the next client id from a static counter, stores the caller's data under that id when given, and
 * sends the serialized message through the SocketConnection singleton. When
 * SocketConnection.update later dispatches the reply, the stored data is taken out of the table
 * and placed on the note's bodyData. Every 32 sends, entries more than 30 ids behind the counter
 * are dropped, so data for unanswered requests does not pile up. Callbacks run synchronously on
 * the thread that dispatches.
 */
using System;
using System.Collections.Generic;

namespace common
{
    public class NotificationManager
    {

        /// <summary>
        /// Created on first GetInstance; the constructor is public, so other instances have their
        /// own tables but share sClientId.
        /// </summary>
        private static NotificationManager sIns;
        /// <summary>
        /// Callbacks per action; a message id is stored as its decimal string, so
        /// AddSocketObserver(101, cb) and AddSocketObserver("101", cb) fill the same list.
        /// </summary>
        Dictionary<string, List<NotificationCallback>> mNotifications;
        /// <summary>
        /// Caller data waiting for its reply, keyed by the client id it was sent with.
        /// </summary>
        Dictionary<int, NotificationClientData> mReqClientDatas;
        /// <summary>
        /// Next client id to hand out; static, so ids rise across all instances. The first send
        /// uses 1, so a note whose mclientId is 0 never matches stored data.
        /// </summary>
        private static int sClientId = 1;   // must > 0
        /// <summary>
        /// Sends since the last prune; see sendSocketNotification.
        /// </summary>
        private int lastClientDataCheckpos = 0;

        public NotificationManager()
        {
            mNotifications = new Dictionary<string, List<NotificationCallback>>();
            mReqClientDatas = new Dictionary<int, NotificationClientData>();
        }

        public static NotificationManager GetInstance()
        {
            if (sIns == null)
            {
                sIns = new NotificationManager();                
            }
            return sIns;
        }

        public void AddSocketObserver(string action, NotificationCallback cb)
        {
            List<NotificationCallback> receivers = null;
            if (!mNotifications.TryGetValue(action, out receivers))
            {
                receivers = new List<NotificationCallback>();
                mNotifications.Add(action, receivers);
            }
            // Nothing prevents adding the same callback twice; it is then called twice per
            // dispatch.
            receivers.Add(cb);
        }

        public void AddSocketObserver(int msgId, NotificationCallback cb)
        {
            List<NotificationCallback> receivers = null;
            string action = msgId.ToString();
            if (!mNotifications.TryGetValue(action, out receivers))
            {
                receivers = new List<NotificationCallback>();
                mNotifications.Add(action, receivers);
            }
            receivers.Add(cb);
        }

        public void RemoveSocketObserver(string action, NotificationCallback cb)
        {
            List<NotificationCallback> receivers = null;
            if (mNotifications.TryGetValue(action, out receivers))
            {
                // List.Remove drops only the first match, so a callback added twice still fires
                // once afterwards. An emptied list stays in the table; dispatch skips it by its
                // Count.
                if (receivers.Contains(cb))
                {
                    receivers.Remove(cb);
                }
            }
        }

        /// <summary>
        /// clear all observers
        /// </summary>
        public void RemoveAllObservers()
        {
            // Dropping the stored data means replies to requests already sent arrive with bodyData
            // left null.
            mNotifications.Clear();
            mReqClientDatas.Clear();
        }


        public void sendSocketNotification<T>(int msgId, T msg, object data = null)
        {
            SocketConnection conn = SocketConnection.GetInstance();
            // Post-increment: this request gets the current value and the counter moves on, e.g. 7
            // is used and 8 is next.
            int clientId = sClientId++;

            // Without data nothing is stored, and the reply's bodyData stays null.
            if (data != null)
            {
                NotificationClientData clientData = new NotificationClientData(data, clientId);
                mReqClientDatas.Add(clientId, clientData);
            }

            // SocketConnection.Send returns without sending when it has no socket or is not
            // connected; stored data then waits until a prune removes it.
            conn.Send(msgId, clientId, ProtoMeditor.Serialize<T>(msg));

            // The old value is compared, so the prune runs when the counter has reached 31, i.e.
            // on every 32nd send, and then restarts from 0.
            if (lastClientDataCheckpos++ > 30)
            {
                lastClientDataCheckpos = 0;
                CheckingLongTimeClientData();
            }
        }

        /// <summary>
        /// Like dispatchSocketNotification, but the note is built here from the arguments; its
        /// mclientId is left 0, while clientId is still used to take out stored data.
        /// </summary>
        public void dispatchSocketNotificationDirectly(string action, int status, int clientId, object data)
        {
            List<NotificationCallback> receivers = null;

            NotificationClientData clientData = null;
            // Stored data is removed even when nobody listens, so it is delivered at most once.
            if (mReqClientDatas.TryGetValue(clientId, out clientData))
            {
                mReqClientDatas.Remove(clientId);
            }

            if (mNotifications.TryGetValue(action, out receivers) && receivers.Count > 0)
            {
                Notification note = new Notification();
                note.maction = action;
                note.mdata = data;
                note.mstatus = status;
                if (clientData != null)
                {
                    note.bodyData = clientData.data;
                }
                // Callbacks are called in the order they were added, from a copy of the list, so a
                // callback may add or remove observers.
                foreach (NotificationCallback cb in receivers.ToArray())
                {
                    cb(note);
                }
            }
        }

        /// <summary>
        /// Used by SocketConnection.update for replies and by notifyCommonEvent. The caller's note
        /// is changed in place: bodyData is overwritten only when stored data exists for its
        /// mclientId.
        /// </summary>
        public void dispatchSocketNotification(Notification note)
        {
            List<NotificationCallback> receivers = null;

            NotificationClientData clientData = null;
            if (mReqClientDatas.TryGetValue(note.mclientId, out clientData))
            {
                mReqClientDatas.Remove(note.mclientId);
            }

            if (mNotifications.TryGetValue(note.maction, out receivers) && receivers.Count > 0)
            {
                if (clientData != null)
                {
                    note.bodyData = clientData.data;
                }
                // As in the direct dispatch, a copy of the list is walked so a callback can add or
                // remove observers.
                foreach (NotificationCallback cb in receivers.ToArray())
                {
                    cb(note);
                }
            }
        }

        /// <summary>
        /// Dispatches evt_id to its observers inside the program, without the socket: param is
        /// the note's data and handler its bodyData.
        /// </summary>
        public void notifyCommonEvent<T>(int evt_id, T handler, object param = null)
        {
            // mclientId stays 0, which sClientId never issues, so dispatch leaves handler in
            // bodyData.
            Notification note = new Notification();
            note.maction = evt_id.ToString();
            note.mdata = param;
            note.bodyData = handler;
            // Runs synchronously; every callback has returned when this returns.
            dispatchSocketNotification(note);
        }

        /// <summary>
        /// 检查等待超过30次请求的数据
        /// </summary>
        private void CheckingLongTimeClientData()
        {
            if (mReqClientDatas.Count == 0)
            {
                return;
            }
            // Created only when something must go, so a pass that removes nothing allocates
            // nothing.
            List<int> removingKeys = null;
            //尽量不产生垃圾，垃圾回收事件是主要风险，其次是遍历效率
            foreach (var key in mReqClientDatas.Keys)
            {
                NotificationClientData v = null;
                mReqClientDatas.TryGetValue(key, out v);
                // sClientId is the next id to hand out, so an entry is dropped once more than 30
                // ids were issued after it: with sClientId 40, id 5 (gap 35) goes and id 10 (gap
                // 30) stays.
                if (v == null || (sClientId - v.clientId) > 30)
                {
                    if (removingKeys == null)
                    {
                        removingKeys = new List<int>();
                    }
                    removingKeys.Add(key);
                }
            }
            // Keys are collected first because a Dictionary may not be changed while its Keys are
            // being enumerated.
            if (removingKeys != null)
            {
                while (removingKeys.Count > 0)
                {
                    mReqClientDatas.Remove(removingKeys[0]);
                    removingKeys.RemoveAt(0);
                }
            }
        }
    }
}
