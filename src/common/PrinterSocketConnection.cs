/*
 * Talks to a printer over TCP: the printer's replies are read one byte at a time and each byte
 * reaches onPrinterReceive as an int. Socket callbacks run off the main thread and only queue
 * Notifications; update, called periodically from the main thread, drains the queue and invokes
 * the onConnect, onException, onPrinterReceive and onPrinterConnecting delegates. The constructor
 * subscribes OnPrinterConnect to onConnect, so each failure result that update delivers can start
 * a retry timer, and PrinterCounterRetryConn then reconnects to the last host with a growing
 * delay, for at most 50 retries. Each instance has its own socket, queue and retry state.
 */
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System;

namespace common
{
    public class PrinterSocketConnection
    {
        /// <summary>
        /// Synchronized because socket callbacks enqueue from background threads while update
        /// dequeues on the main thread.
        /// </summary>
        Queue mMessageQueue;
        public SocketConnectHandler onConnect;
        public SocketExceptionHandler onException;
        public OnPrinterReceive onPrinterReceive;
        public OnPrinterConnecting onPrinterConnecting;

        private Socket m_socket;
        byte[] buffer;//receive bytes pool
        /// <summary>
        /// Each frame from the printer is a single byte.
        /// </summary>
        private const int BUFFER_SIZE = 1;

        private int bufferExtendPointer;
        /// <summary>
        /// Bytes of the current frame received so far; reset to 0 once a byte has been delivered.
        /// </summary>
        private int haveReadedBytes;
        /// <summary>
        /// The last byte read, 0 to 255.
        /// </summary>
        private int readByte;

        private const string SOCKET_CONNECT = "onConnect";
        private const string SOCKET_EXCEPTION = "onException";
        private const string PRINTER_RECEIVE = "onReceive";
        private const string PRINTER_CONNECTING = "onConnecting";

        #region  ================ PUBLIC INTERFACE ================

        public PrinterSocketConnection()
        {
            buffer = new byte[1024];
            mMessageQueue = Queue.Synchronized(new Queue());

            // Added with +=; assigning onConnect with = elsewhere would drop this handler and with
            // it the automatic retries.
            onConnect += new SocketConnectHandler(OnPrinterConnect);
        }

        #region  ================ OBSERVER ================


        #endregion

        /// <summary>
        /// 是否连接
        /// </summary>
        public bool connected
        {
            // Socket.Connected reflects the last I/O operation, so a dropped link may still read
            // true until a read or send fails.
            get { return m_socket != null && m_socket.Connected; }
        }

        /// <summary>
        /// Attempt to reconnect to the latest host.
        /// </summary>
        public void ConnectInDelay()
        {
            // Nothing to reconnect to before the first Connect.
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
            // A second call during a pending attempt only logs; the pending attempt is kept.
            if (isConnecting)
            {
                Debug.Log(CL.GetL(400000011));
                return;
            }
            if (connected)
            {
                return;
            }

            // Closes any previous socket and stops a pending retry timer; since it leaves m_socket
            // null, a fresh socket is always created below.
            ClosePrinterConnect();

            if (m_socket == null)
            {
                m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                m_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.NoDelay, true);
            }

            mLatestHost = host;
            mLatestPort = port;
            isConnecting = true;

            string info = string.Format(CL.GetL(400000012), host, port);
            Debug.Log(info, null);

            try
            {
                // IPAddress.Parse accepts only a numeric address; a host name throws
                // FormatException, which is reported below as a failed connection.
                IPEndPoint endPoint = new IPEndPoint(IPAddress.Parse(host), port);
                m_socket.BeginConnect(endPoint, new AsyncCallback(OnPrinterBeginConnect), null);
            }
            catch (Exception e)
            {
                isConnecting = false;
                if (onConnect != null)
                {
                    // Queued rather than called, so onConnect and the retry logic run on the main
                    // thread in update.
                    EnqueueMsg(SOCKET_CONNECT, false);
                }
                else
                {
                    Debug.LogError(e.Message);
                }
                return;
            }
            // Only reached when the attempt was started.
            if (onPrinterConnecting != null)
            {
                EnqueueMsg(PRINTER_CONNECTING, null);
            }
        }

        void OnPrinterBeginConnect(IAsyncResult socket)
        {
            // Cleared before EndConnect so that a failed attempt still allows the next Connect.
            isConnecting = false;
            try
            {
                // Throws when the attempt failed; the catch queues the failure, which through
                // OnPrinterConnect schedules a retry.
                m_socket.EndConnect(socket);
                //receive bytes
                m_socket.BeginReceive(buffer, 0, BUFFER_SIZE, SocketFlags.None, new AsyncCallback(SP_ReceiveHead), m_socket);

                Debug.Log(CL.GetL(400000015), null);
                if (onConnect != null)
                {
                    EnqueueMsg(SOCKET_CONNECT, true);
                }
            }
            catch (Exception e)
            {
                if (onConnect != null)
                {
                    EnqueueMsg(SOCKET_CONNECT, false);
                }
                else
                {
                    Debug.LogError(e);
                }
            }
        }

        void SP_ReceiveHead(IAsyncResult result)
        {
            int read = EndReceive(result);
            // The count is updated before the zero check. A closed stream ends reception: the
            // socket that read it, unless Connect or a close already replaced it, is closed so
            // connected turns false, and the failure is queued, which starts the reconnect.
            haveReadedBytes += read;
            if (read == 0)
            {
                Socket socket = (Socket)result.AsyncState;
                if (socket == m_socket)
                {
                    socket.Close();
                    EnqueueMsg(SOCKET_CONNECT, false);
                }
                return;
            }
            try
            {

                // With BUFFER_SIZE 1 and the count reset per frame, any non-zero read completes
                // the frame.
                if (haveReadedBytes < BUFFER_SIZE)
                {
                    m_socket.BeginReceive(buffer, haveReadedBytes, (BUFFER_SIZE - haveReadedBytes), SocketFlags.None, new AsyncCallback(SP_ReceiveHead), m_socket);
                    return;
                }

                //Deserialize head
                bufferExtendPointer = 0;
                // The frame is the byte itself; nothing further is decoded.
                readByte = buffer[0];

                SP_OnReceivedBody();

            }
            catch (Exception e)
            {
                // If the socket has gone, the error becomes a connection failure so a retry
                // starts; otherwise it is reported through onException when set.
                if (this.connected == false && onConnect != null)
                {
                    EnqueueMsg(SOCKET_CONNECT, false);
                }
                else if (onException != null)
                {
                    EnqueueMsg(SOCKET_EXCEPTION, e);
                }
                else
                {
                    Debug.LogError(e);
                }
            }
        }

        void SP_ReceiveBody(IAsyncResult result)
        {
            int read = m_socket.EndReceive(result);
            if (read == 0)
            {
                return;
            }
            haveReadedBytes += read;
            try
            {
                if (haveReadedBytes < BUFFER_SIZE + bufferExtendPointer)
                {
                    m_socket.BeginReceive(buffer, haveReadedBytes, (BUFFER_SIZE + bufferExtendPointer - haveReadedBytes), SocketFlags.None, new AsyncCallback(SP_ReceiveBody), null);
                }
                else
                {
                    SP_OnReceivedBody();
                }
            }
            catch (Exception e)
            {
                if (this.connected == false && onConnect != null)
                {
                    EnqueueMsg(SOCKET_CONNECT, false);
                }
                else if (onException != null)
                {
                    EnqueueMsg(SOCKET_EXCEPTION, e);
                }
                else
                {
                    Debug.LogError(e);
                }
            }
        }

        /// <summary>
        /// Ends a read on the socket that began it (its state); a read that fails because the socket
        /// was closed or reset counts as a closed stream (0).
        /// </summary>
        int EndReceive(IAsyncResult result)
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

        void SP_OnReceivedBody()
        {
            // The byte is logged in binary, e.g. 5 becomes "101".
            Debug.LogFormat(CL.GetL(400000242), Convert.ToString(readByte, 2));
            // Boxed as int, which update unboxes for onPrinterReceive.
            EnqueueMsg(PRINTER_RECEIVE, readByte);

            bufferExtendPointer = 0;
            haveReadedBytes = 0;
            // Only one read is outstanding; the next byte is requested after this one is handled.
            m_socket.BeginReceive(buffer, 0, BUFFER_SIZE, SocketFlags.None, new AsyncCallback(SP_ReceiveHead), m_socket);
        }


        /// <summary>
        /// Sends raw bytes with no framing.
        /// </summary>
        public void SP_Send(byte[] bytes)
        {
            if (m_socket == null)
            {
                return;
            }

            // When not connected nothing is sent; the queued failure triggers the retry logic.
            if (!connected)
            {
                if (onConnect != null)
                {
                    EnqueueMsg(SOCKET_CONNECT, false);
                }
                return;
            }
            if (null == bytes || 0 == bytes.Length)
                return;
            // The caller's array is copied, so changing it after this call does not affect the
            // bytes sent.
            byte[] buffer = new byte[bytes != null ? bytes.Length : 0];
            bytes.CopyTo(buffer, 0);

            //async send
            try
            {
                m_socket.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, new AsyncCallback(OnBeginSendGameData), null);
            }
            catch (Exception e)
            {
                if (onConnect != null)
                {
                    EnqueueMsg(SOCKET_CONNECT, false);
                }
                else if (onException != null)
                {
                    EnqueueMsg(SOCKET_EXCEPTION, e);
                }
                else
                {
                    Debug.LogError(e);
                }
                return;
            }
        }

        private void OnBeginSendGameData(IAsyncResult result)
        {
            try
            {
                // A failed send is handled like a lost connection when onConnect is set, which
                // starts the retry cycle.
                m_socket.EndSend(result);
            }
            catch (Exception e)
            {
                if (onConnect != null)
                {
                    EnqueueMsg(SOCKET_CONNECT, false);
                }
                else if (onException != null)
                {
                    EnqueueMsg(SOCKET_EXCEPTION, e);
                }
                else
                {
                    Debug.LogError(e);
                }
            }
        }

        public void ClosePrinterConnect()
        {
            if (m_socket == null)
            {
                return;
            }
            if (m_socket != null)
            {
                try
                {
                    m_socket.Close();
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
            }
            // Stopping the timer here ends the retry cycle when the connection is closed on
            // purpose; a retry already firing also returns because m_socket is null.
            if (reconnectTimerId > 0)
            {
                TimerUtils.getInstance().StopTimer(reconnectTimerId);
                reconnectTimerId = 0;
            }
            // Cleared so that a Connect after a close is not refused as already connecting.
            isConnecting = false;
            m_socket = null;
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
            // More than 50 pending messages are all dropped unread, including any connection
            // results among them.
            int count = mMessageQueue.Count;
            if (count > 50)
            {
                count = 0;
                mMessageQueue.Clear();
                return;
            }
            // Only the messages present at the start are handled; ones queued meanwhile wait for
            // the next call.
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

                if (note.maction == SOCKET_CONNECT)
                {
                    // onConnect holds OnPrinterConnect from the constructor, so this also drives
                    // the retry logic.
                    onConnect((bool)note.mdata);
                }
                else if (note.maction == SOCKET_EXCEPTION)
                {
                    // An exception message is only queued while onException is set.
                    onException((Exception)note.mdata);
                }
                else if (note.maction.Equals(PRINTER_RECEIVE))
                {
                    // The handler receives this instance and the byte as an int, e.g. 5.
                    if (onPrinterReceive != null)
                        onPrinterReceive(this, (int)note.mdata);
                }
                else if (note.maction.Equals(PRINTER_CONNECTING))
                {
                    if (onPrinterConnecting != null)
                        onPrinterConnecting();
                }

            }
        }

        #endregion

        /// <summary>
        /// Called from socket callbacks and from main-thread code; the queue is synchronized.
        /// </summary>
        private void EnqueueMsg(string action, object data)
        {
            Notification msg = new Notification();
            msg.mdata = data;
            msg.maction = action;

            mMessageQueue.Enqueue(msg);
        }

        /// <summary>
        /// Retry state. reconnectTimerId is 0 when no retry timer runs.
        /// </summary>
        int reContTimes = 0;
        int reconnectTimerId = 0;
        bool sureConnected = false;

        void OnPrinterConnect(bool success)
        {
            if (success)
            {
                // A success restarts the delay sequence at its shortest step.
                reContTimes = 0;
                if (!sureConnected)
                {
                    sureConnected = true;
                }
            }
            else
            {
                // After 50 retries no further timer is started; only a successful connect through
                // a direct Connect call resets the count.
                if (reContTimes >= 50)
                {
                    return;
                }
                // Only one retry waits at a time; failures reported while a timer runs are
                // ignored.
                if (reconnectTimerId == 0)
                {
                    // The delay grows by 3 seconds per retry and is capped at 60: 2 s before the
                    // first retry, 5 s before the second, 59 s at reContTimes 19 and 60 s from 20
                    // on.
                    reconnectTimerId = TimerUtils.getInstance().StartTimer(Mathf.Min(reContTimes * 3 + 2f, 60f), PrinterCounterRetryConn, null, 1f, 1);
                }
            }
        }

        void PrinterCounterRetryConn()
        {
            // Cleared first so a failure from the attempt started here can schedule the next
            // timer.
            reconnectTimerId = 0;
            // A null socket means ClosePrinterConnect ran, so retries stop.
            if (m_socket == null)
            {
                return;
            }
            if (!connected)
            {
                // Counted before connecting, so the number logged is this retry's own number: 1
                // for the first.
                reContTimes++;
                if (reContTimes == 1)
                {
                    ClosePrinterConnect();
                }
                Debug.LogFormat(CL.GetL(400000230), reContTimes, mLatestHost);
                // Does nothing when an attempt is already running or the link came back.
                ConnectInDelay();
            }
        }
    }

}
