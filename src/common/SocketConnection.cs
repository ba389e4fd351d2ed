/*
 * Keeps one TCP connection to a server and exchanges binary frames with it; GetInstance hands out
 * a shared instance. Connect accepts an IP address or a host name, shows a loading state through
 * SocketLoadingProxy and starts an asynchronous connect; on success a chain of receive callbacks
 * reads each frame's 11-byte header and then its body into one shared buffer, decodes the body
 * with ProtoMeditor and queues a Notification. update, called periodically from the main thread,
 * drains the queue: connection results go to onConnect, exceptions to onException, and replies end
 * their loading entry and go to NotificationManager. Outgoing frames have a 9-byte header; all
 * integers use BitConverter's machine byte order.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using System.Text;
using System.Collections.Generic;
using System.Collections;

namespace common
{

    public class SocketConnection
    {
        /// <summary>
        /// Synchronized: receive callbacks enqueue from background threads while update dequeues on
        /// the main thread.
        /// </summary>
        private Queue mMessageQueue;
        /// <summary>
        /// Largest body that still fits after the header: 2048 - 11 = 2037 at first, raised when
        /// the buffer grows.
        /// </summary>
        private int inBufferSizeLimit;
        public SocketConnectHandler onConnect;
        public SocketExceptionHandler onException;
        public SocketNotificationHandler onNotification;

        private Socket m_socket;

        //receive bytes pool
        private byte[] buffer;

        //headder size
        private const int BUFFER_SIZE = 11;

        /// <summary>
        /// Outgoing header: body size (2), flag (1), client id (4), message id (2) = 9; it has no
        /// error code.
        /// </summary>
        private const int ORIGIN_BUFFER_LENGTH = 9;

        /// <summary>
        /// Body size from the current header; 0 means the frame has no body.
        /// </summary>
        private int headBodySize;
        /// <summary>
        /// Bytes of the current frame in the buffer, header included.
        /// </summary>
        private int mHaveReadedBytes;

        private int mFlag;//rsa, compress flag
        private int mClientId;
        private int mErrorCode;
        private int mMsgId;

        private Thread mPeriodicsThread;


        private static SocketConnection sSocketConnection;

        public const string NOTIFICATION_CONNECT = "onConnect";
        private const string NOTIFICATION_EXCEPTION = "onException";

        /// <summary>
        /// When false, every frame is read and then dropped; only DisableProto changes it.
        /// </summary>
        private bool isProtoEnable = true;

        #region ================ PUBLIC INTERFACE ================

        public SocketConnection()
        {
            buffer = new byte[2048];
            inBufferSizeLimit = buffer.Length - BUFFER_SIZE;
            mMessageQueue = Queue.Synchronized(new Queue());
        }


        #region  ================ OBSERVER ================

        public static SocketConnection GetInstance()
        {
            if (sSocketConnection == null)
            {
                sSocketConnection = new SocketConnection();
            }
            return sSocketConnection;
        }

        #endregion

        /// <summary>
        /// 是否连接
        /// </summary>
        public bool connected
        {
            get { return m_socket != null && m_socket.Connected; }
        }

        /// <summary>
        /// Attempt to reconnect to the latest host.
        /// </summary>
        public void ConnectInDelay()
        {
            if (mLatestHost == null)
            {
                return;
            }
            if (isConnecting || connected)
            {
                //already have connected
                return;
            }
            Connect(mLatestHost, mLatestPort);
        }

        public bool isConnecting { get; private set; }

        public string mLatestHost { get; private set; }

        public int mLatestPort { get; private set; }

        /// <summary>
        /// Connect to the host.
        /// </summary>
        /// <param name="host">the host to connect</param>
        /// <param name="port">port of the host</param>
        public void Connect(string host, int port)
        {
            // One socket is kept until Close or LostConnection sets m_socket to null; the next
            // Connect then makes a new one.
            if(m_socket == null)
            {
                m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                m_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.NoDelay, true);
            }

            // Checked after the socket is created, so a repeated call while connecting
            // only logs and leaves the pending attempt alone.
            if (isConnecting)
            {
                Debug.Log(CL.GetL(400000011));
                return;
            }
            else if (connected)
            {
                return;
            }
            // Remembered for ConnectInDelay, which retries the same address.
            mLatestHost = host;
            mLatestPort = port;
            isConnecting = true;
            string info = string.Format(CL.GetL(400000012), host, port);
            Debug.Log(info, null);
            // The connect attempt shows the loading state under "onConnect"; update ends it with
            // ReqOver on success or closes it with ReqClose on failure.
            SocketLoadingProxy.GetInstance().ReqBlocking(NOTIFICATION_CONNECT);
            try
            {
                //允许域名形式的host
                IPAddress ip = null;
                // A host name is resolved with a blocking DNS lookup on the calling thread; the
                // first returned address is used.
                if (!IPAddress.TryParse(host, out ip))
                {
                    IPHostEntry hostInfo = Dns.GetHostEntry(host);
                    if (hostInfo.AddressList != null && hostInfo.AddressList.Length > 0)
                    {
                        ip = hostInfo.AddressList[0];
                        Debug.Log(CL.GetL(400000013) + ip.ToString());
                    }
                    else
                    {
                        // ip stays null here, so the IPEndPoint constructor throws and the catch
                        // reports a failed connection.
                        Debug.Log(CL.GetL(400000014) + host);
                    }
                }
                IPEndPoint endPoint = new IPEndPoint(ip, port);
                m_socket.BeginConnect(endPoint, new AsyncCallback(OnConnect), null);
            }
            catch (Exception e)
            {
                // Reset so that a later Connect is not refused as already connecting.
                isConnecting = false;
                if (onConnect != null)
                {
                    // Queued, so onConnect runs later on the main thread in update.
                    EnqueueMsg(NOTIFICATION_CONNECT, false);
                }
                else
                {
                    Debug.LogError(e.Message);
                }
            }
        }

        void OnConnect(IAsyncResult socket)
        {
            // Cleared before EndConnect so that a failed attempt still allows the next Connect.
            isConnecting = false;
            try
            {
                // Throws when the attempt failed; the catch queues the failure.
                m_socket.EndConnect(socket);
                // A new stream starts with a header, whatever an earlier one left half read.
                headBodySize = 0;
                mHaveReadedBytes = 0;
                //receive bytes
                m_socket.BeginReceive(buffer, 0, BUFFER_SIZE, SocketFlags.None, new AsyncCallback(ReceiveHead), m_socket);

                Debug.Log(CL.GetL(400000015), null);
                if (onConnect != null)
                {
                    EnqueueMsg(NOTIFICATION_CONNECT, true);
                }
            }
            catch (Exception e)
            {
                if (onConnect != null)
                {
                    EnqueueMsg(NOTIFICATION_CONNECT, false);
                }
                else
                {
                    Debug.LogError(e);
                }
            }
        }

        void ReceiveHead(IAsyncResult result)
        {
            int read = EndReceive(result);
            mHaveReadedBytes += read;
            // A zero-byte read means the peer closed the stream: reported as a lost connection.
            if (read == 0)
            {
                LostConnection(result);
                return;
            }
            try
            {
                if (mHaveReadedBytes < BUFFER_SIZE)
                {
                    // Continues a partial header: with 4 bytes in, the next read asks for 7 more
                    // at offset 4.
                    m_socket.BeginReceive(buffer, mHaveReadedBytes, (BUFFER_SIZE - mHaveReadedBytes), SocketFlags.None, new AsyncCallback(ReceiveHead), m_socket);
                    return;
                }

                //Deserialize head
                mErrorCode = BitConverter.ToUInt16(buffer, 0);
                // Header offsets: error code 0-1, body size 2-3, flag 4, client id 5-8, message id
                // 9-10.
                headBodySize = BitConverter.ToUInt16(buffer, 2);
                mFlag = buffer[4];
                mClientId = BitConverter.ToInt32(buffer, 5);
                mMsgId = BitConverter.ToUInt16(buffer, 9);

                //if no body BeatMessage
                if (headBodySize == 0)
                {
                    // A header without a body is delivered at once.
                    OnReceivedBody();
                }
                else
                {
                    //extend dynamicly
                    if (headBodySize > inBufferSizeLimit)
                    {
                        // The buffer doubles until header plus body fit, capped at
                        // ushort.MaxValue: a 3000-byte body needs 3011 bytes, so 2048 grows to
                        // 4096 and the limit becomes 4085. The header already read is copied
                        // along; the buffer never shrinks.
                        int length = buffer.Length * 2;
                        for (; length < (headBodySize + BUFFER_SIZE) && length < ushort.MaxValue; length = Mathf.Min(ushort.MaxValue, length * 2))
                        {
                        }
                        byte[] newBuffer = new byte[length];
                        buffer.CopyTo(newBuffer, 0);
                        buffer = newBuffer;
                        inBufferSizeLimit = length - BUFFER_SIZE;
                    }

                    // The body goes right after the header, where mHaveReadedBytes (11) already
                    // points.
                    m_socket.BeginReceive(buffer, BUFFER_SIZE, headBodySize, SocketFlags.None, new AsyncCallback(ReceiveBody), m_socket);
                }
            }
            catch (Exception e)
            {
                // If the socket is gone, the error becomes a failed connection; otherwise it is
                // reported through onException when set.
                if (this.connected == false && onConnect != null)
                {
                    EnqueueMsg(NOTIFICATION_CONNECT, false);
                }
                else if (onException != null)
                {
                    EnqueueMsg(NOTIFICATION_EXCEPTION, e);
                }
                else
                {
                    Debug.LogError(e);
                }
            }
        }

        void ReceiveBody(IAsyncResult result)
        {
            int read = EndReceive(result);
            if (read == 0)
            {
                LostConnection(result);
                return;
            }
            mHaveReadedBytes += read;
            try
            {
                // Keeps reading until header and body are complete: with a 500-byte body and 300
                // body bytes read, 311 are in and the next read asks for 200 at offset 311.
                if (mHaveReadedBytes < (BUFFER_SIZE + headBodySize))
                {
                    m_socket.BeginReceive(buffer, mHaveReadedBytes, (BUFFER_SIZE + headBodySize - mHaveReadedBytes), SocketFlags.None, new AsyncCallback(ReceiveBody), m_socket);
                }
                else
                {
                    OnReceivedBody();
                }
            }
            catch (Exception e)
            {
                if (this.connected == false && onConnect != null)
                {
                    EnqueueMsg(NOTIFICATION_CONNECT, false);
                }
                else if (onException != null)
                {
                    EnqueueMsg(NOTIFICATION_EXCEPTION, e);
                }
                else
                {
                    Debug.LogError(e);
                }
            }
        }

        /// <summary>
        /// Ends a receive on the socket that began it (its state); a connection that was reset or
        /// closed reads as 0 bytes.
        /// </summary>
        private int EndReceive(IAsyncResult result)
        {
            try
            {
                return ((Socket)result.AsyncState).EndReceive(result);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// The connection is gone: the socket is dropped, so a later Connect makes a new one, and
        /// update() reports it as a failed connection (clearing the loading indicator). A socket
        /// that Close() already replaced is left alone.
        /// </summary>
        private void LostConnection(IAsyncResult result)
        {
            Socket socket = (Socket)result.AsyncState;
            if (socket != m_socket)
            {
                return;
            }
            m_socket = null;
            socket.Close();
            Debug.Log(CL.GetL(400000016));
            EnqueueMsg(NOTIFICATION_CONNECT, false);
        }

        void OnReceivedBody()
        {

            // Decoding off: the frame is dropped and the next header requested.
            if (!isProtoEnable)
            {
                //clear buffer
                headBodySize = 0;
                mHaveReadedBytes = 0;
                m_socket.BeginReceive(buffer, 0, BUFFER_SIZE, SocketFlags.None, new AsyncCallback(ReceiveHead), m_socket);
                return;
            }

            byte[] data = null;
            object result = null;
            // An error reply's body is read, to stay in step, but not decoded.
            if (headBodySize > 0 && mErrorCode == 0)
            {
                //dynamicly alloc receiving memory
                data = new byte[headBodySize];
                // The body is copied out so the shared buffer can take the next frame.
                Buffer.BlockCopy(buffer, BUFFER_SIZE, data, 0, headBodySize);
                try
                {
                    // The message id selects the type to decode.
                    result = ProtoMeditor.Deserialize(mMsgId, data);
                }
                catch (Exception e)
                {
                    Debug.LogError(CL.GetL(700000137) + mMsgId.ToString() + CL.GetL(3) + e.Message);
                }
                if (result == null)
                {
                    Debug.LogError(CL.GetL(700000137) + mMsgId.ToString() + CL.GetL(700000292));
                }
            }
            // result stays null for an empty body, an error reply or a failed decode; listeners
            // get the id as a decimal string, the error code as mstatus and the client id that
            // NotificationManager uses to find stored data.
            EnqueueMsg(Convert.ToString(mMsgId), mErrorCode, mClientId, result);

            //clear buffer
            headBodySize = 0;
            // Reset before the next read so ReceiveHead starts at offset 0; only one read is ever
            // outstanding.
            mHaveReadedBytes = 0;
            m_socket.BeginReceive(buffer, 0, BUFFER_SIZE, SocketFlags.None, new AsyncCallback(ReceiveHead), m_socket);
        }


        public void Send(int msgId, int clientId, byte[] data)
        {
            // Without a socket nothing is sent and nothing is reported.
            if (m_socket == null)
            {
                return;
            }

            // Not connected: nothing is sent and a failed connection is queued.
            if (!connected)
            {
                if (onConnect != null)
                {
                    EnqueueMsg(NOTIFICATION_CONNECT, false);
                }
                return;
            }

            // A null body sends the header alone with length 0.
            int dataLen = data != null ? data.Length : 0;
            int flag = 0;
            byte[] buffer = new byte[dataLen + ORIGIN_BUFFER_LENGTH];
            // Length and message id are written as 16 bits, so only their low 16 bits go out; the
            // flag is always 0 here.
            byte[] dataLengthBs = BitConverter.GetBytes((ushort)dataLen);
            byte[] flagBs = new byte[] { (byte)flag };
            byte[] clientBs = BitConverter.GetBytes(clientId);
            byte[] msgIdBs = BitConverter.GetBytes((ushort)msgId);

            dataLengthBs.CopyTo(buffer, 0);
            flagBs.CopyTo(buffer, 2);
            clientBs.CopyTo(buffer, 3);
            // A 5-byte body with client id 7 and message id 101 becomes 14 bytes: [5,0] [0]
            // [7,0,0,0] [101,0] then the body, on a little-endian machine.
            msgIdBs.CopyTo(buffer, 7);

            if (data != null && data.Length > 0)
            {
                data.CopyTo(buffer, ORIGIN_BUFFER_LENGTH);
            }

            //async send
            try
            {
                m_socket.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(OnSendComplete), null);
            }
            catch (Exception e)
            {
                if (onConnect != null)
                {
                    EnqueueMsg(NOTIFICATION_CONNECT, false);
                }
                else if (onException != null)
                {
                    EnqueueMsg(NOTIFICATION_EXCEPTION, e);
                }
                else
                {
                    Debug.LogError(e);
                }
                return;
            }


            // Shown only once the send started; update calls ReqOver with the same id string when
            // a reply with that message id arrives.
            SocketLoadingProxy.GetInstance().ReqBlocking(msgId.ToString());
        }

        /// <summary>
        /// Sends the UTF-8 bytes as they are, without a header; if there is no socket, the
        /// exception is caught and logged.
        /// </summary>
        public void Send(string msg)
        {
            try
            {
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(msg);
                m_socket.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(OnSendComplete), null);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        private void OnSendComplete(IAsyncResult result)
        {
            try
            {
                // A failed send is queued as a failed connection when onConnect is set.
                m_socket.EndSend(result);
            }
            catch (Exception e)
            {
                if (onConnect != null)
                {
                    EnqueueMsg(NOTIFICATION_CONNECT, false);
                }
                else if (onException != null)
                {
                    EnqueueMsg(NOTIFICATION_EXCEPTION, e);
                }
                else
                {
                    Debug.LogError(e);
                }
            }
        }

        public void Close()
        {
            if (mPeriodicsThread != null)
            {
                mPeriodicsThread.Abort();
                mPeriodicsThread = null;
            }
            if (m_socket == null)
            {
                return;
            }

            // Ends the connect entry in the loading state, if it is still pending.
            SocketLoadingProxy.GetInstance().ReqOver(NOTIFICATION_CONNECT);

            Debug.Log(CL.GetL(400000016));
            try
            {
                m_socket.Close();
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
            isConnecting = false;
            m_socket = null;
        }

        public void DisableProto()
        {
            // No call turns decoding back on.
            isProtoEnable = false;
        }

        /// <summary>
        /// flush all queue
        /// </summary>
        public void ClearMessageQueue()
        {
            if (mMessageQueue.Count > 0)
            {
                mMessageQueue.Clear();
            }
        }

        /// <summary>
        /// periodics call this to deliver message,for main thread
        /// </summary>
        public void update()
        {
            // Only messages present at the start are handled; those queued meanwhile wait for the
            // next call.
            int count = mMessageQueue.Count;
            while (count > 0)
            {
                Notification note = (Notification)mMessageQueue.Dequeue();
                // A null entry clears the rest of the queue.
                if (note == null)
                {
                    count = 0;
                    mMessageQueue.Clear();
                    break;
                }

                count--;

                if (note.maction == NOTIFICATION_CONNECT)
                {
                    // A failure closes the loading state entirely, dropping every waiting request;
                    // a success ends only the connect entry.
                    if (!(bool)note.mdata)
                    {
                        SocketLoadingProxy.GetInstance().ReqClose();
                    }
                    else
                    {
                        SocketLoadingProxy.GetInstance().ReqOver(NOTIFICATION_CONNECT);
                    }
                    if (onConnect != null) onConnect((bool)note.mdata);
                }
                else if (note.maction == NOTIFICATION_EXCEPTION)
                {
                    if (onException != null) onException((Exception)note.mdata);
                }
                else
                {
                    // Any other action is a message id as a decimal string, written by
                    // OnReceivedBody.
                    int intMsgId = Convert.ToInt32(note.maction);
                    if (intMsgId > 0)
                    {
                        // Ends the loading entry that Send opened under the same id string;
                        // non-positive ids are skipped.
                        SocketLoadingProxy.GetInstance().ReqOver(intMsgId.ToString());
                    }
                    // Runs the observers now, on the thread calling update.
                    NotificationManager.GetInstance().dispatchSocketNotification(note);
                }
            }
        }

        bool queueMessage = false;
        public void SetQueueMessage(bool vMode)
        {
            queueMessage = vMode;
            // Turning it on drops any messages still waiting.
            if (queueMessage)
                ClearMessageQueue();
        }

        #endregion

        /// <summary>
        /// Reply form: carries the error code and client id along with the decoded body.
        /// </summary>
        private void EnqueueMsg(string action, int errorcode, int clientId, object data)
        {
            Notification msg = new Notification();
            msg.maction = action;
            msg.mstatus = errorcode;
            msg.mclientId = clientId;
            msg.mdata = data;

            mMessageQueue.Enqueue(msg);
        }

        private void EnqueueMsg(string action, object data)
        {
            Notification msg = new Notification();
            msg.mdata = data;
            msg.maction = action;

            mMessageQueue.Enqueue(msg);
        }
    }

}
