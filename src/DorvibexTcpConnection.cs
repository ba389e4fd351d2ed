/*
 * Keeps one TCP link to a host and port, reads from it on a background thread and turns each line
 * ending in CR LF into a message. Connect resolves the address and starts an asynchronous connect.
 * Its callback, the read thread and the send path never call the handlers directly; instead they
 * put notifications into a synchronized queue. The owner must call update regularly: it drains
 * that queue on the calling thread and passes connect results, exceptions and received lines to
 * the handler delegates. Shutdown releases the read thread and closes the socket, and a later
 * Connect builds both again.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class DorvibexTcpConnection
{
    /// <summary>
    /// Filled by socket callbacks and the read thread, emptied by update; Queue.Synchronized makes
    /// each Enqueue and Dequeue call thread-safe.
    /// </summary>
    private Queue notificationQueue;
    public common.SocketConnectHandler ConnectionHandler;
    public common.SocketExceptionHandler ExceptionHandler;
    public common.SocketNotificationHandler NotificationHandler;
    public Action<string> MessageInvocation;

    private Socket sock;
    /// <summary>
    /// Holds the bytes of the line being read; bufIndex is how many are stored and where the next
    /// byte goes, and it is reset to 0 after each complete line.
    /// </summary>
    private byte[] buf;
    private int bufIndex;
    /// <summary>
    /// ReadLoop keeps running only while this field refers to its own thread, so setting it to null
    /// ends the loop.
    /// </summary>
    private Thread thr;

    public bool Connected {
        get {
            // Socket.Connected reflects the state as of the last send or receive, so a dropped
            // link can still show as connected until a read fails.
            return (sock != null) && sock.Connected;
        }
    }

    public bool Connecting { get; private set; }

    public string Address { get; private set; }

    public int Port { get; private set; }

    private static DorvibexTcpConnection Instance;

    public const string onConnect = "onConnect";

    private const string onException = "onException";

    public DorvibexTcpConnection()
    {
        buf = new byte[4096];
        notificationQueue = Queue.Synchronized(new Queue());
    }

    /// <summary>
    /// Creates one shared instance on the first call; the constructor stays public, so separate
    /// instances can still be made.
    /// </summary>
    public static DorvibexTcpConnection GetInstance()
    {
        if (Instance == null)
        {
            Instance = new DorvibexTcpConnection();
        }
        return Instance;
    }

    /// <summary>
    /// Reconnects to the address and port of the last Connect call. It does nothing before any
    /// Connect, while a connect is pending or while the link is up.
    /// </summary>
    public void ContinueConnect()
    {
        if (null == Address)
        {
            return;
        }
        if (Connecting || Connected)
        {
            return;
        }
        Connect(Address, Port);
    }

    public void Connect(string _address, int _port)
    {
        if (null == sock || !Connecting && !Connected)
        {
            // A socket whose connect failed or whose link dropped can't connect again: a new one
            // takes its place.
            if (null != sock)
            {
                sock.Close();
            }
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.NoDelay, true);
        }

        // One read thread serves every socket this object creates; it is only recreated after
        // Shutdown has cleared it.
        if (null == thr)
        {
            thr = new Thread(new ThreadStart(ReadLoop));
            thr.IsBackground = true;
            thr.Start();
        }

        if (Connecting)
        {
            Debug.Log("is Connecting");
            return;
        }

        if (Connected)
        {
            return;
        }

        // Address and Port are stored before the attempt, so ContinueConnect can retry the same
        // endpoint even if this attempt fails.
        Address = _address;
        Port = _port;
        Connecting = true;
        Debug.Log(string.Format(" Enter connect Address {0} Port {1}", _address, _port));

        try
        {
            
            IPAddress ipaddr = null;
            // A literal IP is used as is; any other string goes through a blocking DNS lookup, and
            // the first returned address is taken. If the lookup yields nothing, ipaddr stays null
            // and the IPEndPoint constructor throws, which lands in the catch below as a failed
            // connect.
            if (!IPAddress.TryParse(_address, out ipaddr))
            {
                IPHostEntry aIPHostEntry = Dns.GetHostEntry(_address);
                if (aIPHostEntry.AddressList != null && aIPHostEntry.AddressList.Length > 0)
                {
                    ipaddr = aIPHostEntry.AddressList[0];
                    Debug.Log("域名解析成功:" + ipaddr.ToString());
                }
                else
                {
                    Debug.Log("域名解析失败:" + _address);
                }
            }
            IPEndPoint ipe = new IPEndPoint(ipaddr, _port);
            // Returns at once; onConnectCB runs on a thread-pool thread when the attempt ends.
            sock.BeginConnect(ipe, onConnectCB, null);
        }
        catch (Exception ex)
        {
            Connecting = false;
            if (ConnectionHandler != null)
            {
                EnqueueNotification(onConnect, false);
            }
            else
            {
                Debug.LogError(ex.Message);
            }
        }
    }

    private void onConnectCB(IAsyncResult result)
    {
        // Cleared before EndConnect, so a later Connect or ContinueConnect can try again whether
        // or not this attempt succeeded.
        Connecting = false;
        try
        {
            sock.EndConnect(result);
            Debug.Log("connect OK", null);
            if (ConnectionHandler != null)
            {
                EnqueueNotification(onConnect, true);
            }
        }
        catch (Exception ex)
        {
            if (ConnectionHandler != null)
            {
                EnqueueNotification(onConnect, false);
            }
            else
            {
                Debug.LogError(ex);
            }
        }
    }

    private void ReadLoop()
    {
        bool overflow = false;
        // While not connected the loop polls every 50 ms; while data arrives it reads without
        // sleeping, since every path after a successful read continues.
        while (thr == Thread.CurrentThread)
        {
            if (Connected)
            {
                if (bufIndex >= buf.Length)
                {
                    // line longer than the buffer: drop it up to the next line end
                    buf[0] = buf[bufIndex - 1];
                    bufIndex = 1;
                    overflow = true;
                }
                int count = Receive();
                if (count > 0)
                {
                    bufIndex += count;
                    // A line end needs at least two bytes.
                    if (bufIndex < 2)
                    {
                        continue;
                    }
                    // Only CR LF completes a line; a lone LF keeps accumulating.
                    if (buf[bufIndex - 2] != '\r' || buf[bufIndex - 1] != '\n')
                    {
                        continue;
                    }
                    // This is the end of an overlong line, so its tail is discarded and reading
                    // starts fresh. Example: all 4096 bytes are filled and the last one is CR.
                    // buf[0] keeps that CR and bufIndex becomes 1. The next byte, LF, makes
                    // bufIndex 2, the CR LF test matches, and the line is dropped here.
                    if (overflow)
                    {
                        overflow = false;
                        bufIndex = 0;
                        continue;
                    }

                    // The string keeps its trailing CR LF. It is queued under an action name that
                    // update routes to MessageInvocation.
                    string s = System.Text.Encoding.UTF8.GetString(buf, 0, bufIndex);
                    bufIndex = 0;
                    EnqueueNotification("testTcpDiff", s);
                    continue;
                }
                // Nothing read: the peer closed the stream or the link failed. Unless Shutdown let
                // go of this thread, the socket is closed, so Connected turns false, and the owner
                // hears of it as a failed connection; a line cut off by the drop is dropped too.
                Socket closed = sock;
                if (closed != null && thr == Thread.CurrentThread)
                {
                    closed.Close();
                    bufIndex = 0;
                    overflow = false;
                    if (ConnectionHandler != null)
                    {
                        EnqueueNotification(onConnect, false);
                    }
                }
            }
            Thread.Sleep(50);
        }
    }

    /// <summary>
    /// A read that fails because the socket was closed or reset reads nothing, as a closed stream
    /// does; the loop ends once Shutdown has let go of its thread.
    /// </summary>
    private int Receive()
    {
        try
        {
            // Blocking read of exactly one byte at bufIndex, so each new byte can be checked for
            // the line end without scanning.
            return sock.Receive(buf, bufIndex, 1, 0);
        }
        catch (Exception)
        {
            return 0;
        }
    }

    public void Write(byte[] bytes)
    {
        if (sock == null)
        {
            return;
        }

        // No send is tried on a socket that is not connected; the owner hears of it as a failed
        // connection.
        if (!Connected)
        {
            if (ConnectionHandler != null)
            {
                EnqueueNotification(onConnect, false);
            }
            return;
        }
        // The data is sent from a private copy, so the caller may reuse its array while the
        // asynchronous send is still running.
        byte[] net_packet = new byte[bytes.Length];
        bytes.CopyTo(net_packet, 0);
        try
        {
            sock.BeginSend(net_packet, 0, net_packet.Length, 0, onWriteCB, null);
        }
        catch (Exception ex)
        {
            // With a ConnectionHandler, a send failure is reported as a lost connection; otherwise
            // it goes to ExceptionHandler, or to the log if neither is set.
            if (ConnectionHandler != null)
            {
                EnqueueNotification(onConnect, false);
            }
            else
            {
                if (ExceptionHandler != null)
                {
                    EnqueueNotification(onException, ex);
                }
                else
                {
                    Debug.LogError(ex);
                }
                return;
            }
        }
    }

    private void onWriteCB(IAsyncResult result)
    {
        try
        {
            sock.EndSend(result);
        }
        catch (Exception ex)
        {
            if (ConnectionHandler != null)
            {
                EnqueueNotification(onConnect, false);
            }
            else
            {
                if (ExceptionHandler != null)
                {
                    EnqueueNotification(onException, ex);
                }
                else
                {
                    Debug.LogError(ex);
                }
            }
        }
    }

    public void Shutdown()
    {
        // Clearing thr ends ReadLoop. Closing the socket below makes a blocked Receive fail and
        // return 0, and because thr no longer matches, the loop reports no failure and exits.
        if (thr != null)
        {
            thr = null;
        }
        if (sock == null)
        {
            return;
        }
        Debug.Log("   [Send] Shutdown ");
        try
        {
            sock.Close();
        }
        catch (Exception e)
        {
            Debug.Log(e);
        }
        Connecting = false;
        sock = null;
    }

    public void ClearNotification()
    {
        if (notificationQueue.Count > 0)
        {
            notificationQueue.Clear();
        }
    }

    public void update()
    {
        // Only the notifications present on entry are handled; ones queued meanwhile by handlers
        // or other threads wait for the next call.
        int count = notificationQueue.Count;
        while (count > 0)
        {
            common.Notification notification = (common.Notification)notificationQueue.Dequeue();
            // A null entry discards everything left in the queue.
            if (notification == null)
            {
                count = 0;
                notificationQueue.Clear();
                return;
            }
            count--;

            // The action name picks the handler: connect results carry a bool, exceptions carry an
            // Exception, and any other name, such as a received line, carries a string.
            if (notification.maction == onConnect)
            {
                ConnectionHandler((bool)notification.mdata);
            }
            else if (notification.maction == onException)
            {
                ExceptionHandler((Exception)notification.mdata);
            }
            else
            {
                if (MessageInvocation != null)
                {
                    MessageInvocation((string)notification.mdata);
                }
            }
        }
    }

    /// <summary>
    /// Also fills the status and client id fields, which the two-argument overload leaves at their
    /// defaults.
    /// </summary>
    private void EnqueueNotification(string name, int cmd, int seq, object obj)
    {
        common.Notification item = new common.Notification();
        item.maction = name;
        item.mstatus = cmd;
        item.mclientId = seq;
        item.mdata = obj;
        notificationQueue.Enqueue(item);
    }

    private void EnqueueNotification(string name, object obj)
    {
        common.Notification item = new common.Notification();
        item.mdata = obj;
        item.maction = name;
        notificationQueue.Enqueue(item);
    }

}
