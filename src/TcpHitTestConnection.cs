/*
 * Runs a TCP client that exchanges JSON messages, each framed by a three-byte header: a big-endian
 * payload length, then a one-byte protocol number. Socket callbacks read the header, then the
 * payload, parse it in GetRealVo and push a PackData onto a synchronized queue. Connect results
 * and exceptions go onto the same queue under the negative codes CONNECT_CODE and EXCEPTION_CODE.
 * update drains that queue on the caller's thread, invokes the registered delegates, answers
 * server heartbeats and closes the link after 10 seconds of silence. Sends go through SendPack,
 * which builds the same header.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Newtonsoft.Json;


public class TcpHitTestConnection
{

    // Singleton
    static private TcpHitTestConnection _instance = null;

    // queue
    private Queue _receiveQueue = null;

    // Receive回调事件
    public common.SocketConnectHandler mOnConnectHandle = null;
    /// <summary>
    /// Invoked from update with the Exception queued under EXCEPTION_CODE; the catch blocks queue
    /// to it only when mOnConnectHandle did not take the failure, and they log when both are null.
    /// </summary>
    public common.SocketExceptionHandler mOnExceptionHandle = null;
    /// <summary>
    /// Called from update with each protocol 3 message, so it runs on the thread that calls update
    /// rather than on a socket thread.
    /// </summary>
    public TcpHitTestCall mOnHitTest = null;
    // 登录Event
    public TcpLogin mOnLogin = null;

    /// <summary>
    /// Receives a text echo of sent (*SEND*) and received (*RECV*) login and resolution messages.
    /// </summary>
    public HitTestMsgCall mTestMsg; 

    // Socket连接相关
    private Socket _socket = null;
    /// <summary>
    /// Cleared by BlockReceivePack; while false, ReadCallBack drops each complete frame but keeps
    /// reading so the stream stays framed.
    /// </summary>
    private bool _isEnable = true;
    private bool _isUnlocked = false;
    /// <summary>
    /// Holds the frame being read, with the header at offsets 0 to 2 and the payload from offset
    /// Limit; ReceiveCallback swaps in a larger array when a payload does not fit.
    /// </summary>
    private byte[] _readBuffer = null;
    /// <summary>
    /// The constructor overwrites this with the buffer size minus RevLimit, the largest payload
    /// that fits after the header: 2048 - 3 = 2045 at start.
    /// </summary>
    private int _bufferLen = 3 + Limit;
    /// <summary>
    /// Header size in bytes: two bytes of big-endian payload length, then one protocol byte.
    /// </summary>
    private const int Limit = 3;
    private const int RevLimit = 3;
    /// <summary>
    /// Payload length read from the current header; 0 means a frame with no payload.
    /// </summary>
    private int _dataLength = 0;
    /// <summary>
    /// Bytes of the current frame received so far, header included, so the frame is complete at
    /// Limit + _dataLength.
    /// </summary>
    private int _currentDataLength = 0;
    /// <summary>
    /// Protocol number from header byte 2, from 0 to 255.
    /// </summary>
    private int _protocol_num;

    // 自己的信息
    private string _session;

    // 最后收包时间
    private float _lastPacketTime = 0.0f;
    /// <summary>
    /// Pseudo protocol numbers for queued control events, with a bool for CONNECT_CODE and an
    /// Exception for EXCEPTION_CODE; being negative, they never match a header protocol byte.
    /// </summary>
    public const int CONNECT_CODE = -1;
    private const int EXCEPTION_CODE = -2;

    public TcpHitTestConnection()
    {
        _readBuffer = new byte[2048];
        _bufferLen = _readBuffer.Length - RevLimit;
        // Synchronized so socket callback threads can enqueue while update dequeues.
        _receiveQueue = Queue.Synchronized(new Queue());
    }

    static public TcpHitTestConnection Instance()
    {
        if (_instance == null)
        {
            _instance = new TcpHitTestConnection();
        }
        return _instance;
    }

    public bool IsConnected
    {
        get
        {
            return (_socket != null && _socket.Connected);
        }
    }

    public bool IsConnecting
    {
        get;
        private set;
    }

    public string ConnectIP
    {
        get;
        private set;
    }

    public int ConnectPort
    {
        get;
        private set;
    }

    /// <summary>
    /// Reconnects to the endpoint of the last Connect(ip, port) call; does nothing before such a
    /// call or while a connect is pending or established.
    /// </summary>
    public void Connect()
    {
        if (ConnectIP == null)
            return;

        if (IsConnecting || IsConnected)
            return;

        Connect(ConnectIP, ConnectPort);
    }

    public void Connect(string ip, int port)
    {
        // The socket is created lazily and reused; Close sets it to null so the next connect
        // builds a fresh one with keep-alive on.
        if (_socket == null)
        {
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
        }

        if (IsConnecting)
        {
            Debug.Log("连接ted: 热点挖掘?");
            return;
        }

        if (IsConnected)
        {
            return;
        }

        // Stored before connecting so the parameterless Connect can retry the same endpoint.
        ConnectIP = ip;
        ConnectPort = port;
        IsConnecting = true;

        Debug.Log(string.Format("异步连接服务器 {0}:{1}", ip, port));

        // 异步连接
        try
        {
            // IPAddress.Parse needs a literal address, so a host name throws here and is reported
            // as a failed connect through the queue.
            IPEndPoint ep = new IPEndPoint(IPAddress.Parse(ip), port);
            _socket.BeginConnect(ep, new AsyncCallback(ConnectCallback), null);
        }
        catch (Exception e)
        {
            // Cleared so a later Connect is not refused as already in progress.
            IsConnecting = false;
            if (mOnConnectHandle != null)
            {
                CacheConPack(CONNECT_CODE, false);
            }
            else
            {
                Debug.LogError(e.Message);
            }
        }

    }

    private void ConnectCallback(IAsyncResult ar)
    {
        // Cleared first so that, on success or failure, a later Connect is not blocked.
        IsConnecting = false;

        try
        {
            _socket.EndConnect(ar);
            // A new stream starts with a header, whatever a dropped one left half read.
            _dataLength = 0;
            _currentDataLength = 0;
            // Starts the receive chain by reading the three header bytes into offset 0.
            _socket.BeginReceive(_readBuffer, 0, Limit, SocketFlags.None, ReceiveCallback, null);

            Debug.Log("热点挖掘连接成功？");
           

            if (mOnConnectHandle != null)
            {
                // Queued rather than invoked because this runs on a socket callback thread; update
                // delivers it.
                CacheConPack(CONNECT_CODE, true);
            }
        }
        catch (Exception e)
        {
            if (mOnConnectHandle != null)
            {
                CacheConPack(CONNECT_CODE, false);
            }
            else
            {
                Debug.LogError(e);
            }
        }
    }

    private void ReceiveCallback(IAsyncResult ar)
    {
        
        // EndReceive turns a closed or failed socket into 0.
        int nRead = EndReceive(ar);
        _currentDataLength += nRead;

        // On 0 no further read is started and nothing is queued; the link then stays silent until
        // update's 10-second check closes it and reports false.
        if (nRead == 0)
        {
            return;
        }
        try
        {
            // A header can arrive in pieces: with 2 of 3 bytes read, the next read asks for 1 byte
            // at offset 2.
            if (_currentDataLength < Limit)
            {
                _socket.BeginReceive(_readBuffer, _currentDataLength, Limit - _currentDataLength, SocketFlags.None, ReceiveCallback, null);
            }
            else
            {
                // The length is big-endian on the wire; swapping the two bytes lets BitConverter
                // read it on a little-endian host, so bytes 0x01 0x2C give 300.
                byte[] lenb = new byte[2] { _readBuffer[1], _readBuffer[0] };
                _dataLength = BitConverter.ToUInt16(lenb, 0);
                _protocol_num = _readBuffer[2];

                // An empty payload completes the frame at once; ReadCallBack still queues it with
                // a null object.
                if (_dataLength == 0)
                {
                    ReadCallBack();
                }
                else
                {
                    // Grows by doubling from twice the current size, capped at 65535, until header
                    // plus payload fits: a 5000-byte payload goes 4096, then 8192, leaving
                    // _bufferLen at 8189.
                    if (_dataLength > _bufferLen)
                    {
                        int bufferLen = _readBuffer.Length * 2;
                        while (bufferLen < Limit + _dataLength && bufferLen<65535)
                        {
                            bufferLen = Mathf.Min(65535, bufferLen * 2);
                        }
                        byte[] newBytes = new byte[bufferLen];
                        // The old contents, including the already parsed header, are copied into
                        // the new array.
                        _readBuffer.CopyTo(newBytes, 0);
                        _readBuffer = newBytes;
                        _bufferLen = bufferLen - Limit;
                    }
                    // The payload lands right after the header; a read may return fewer bytes than
                    // asked, and ReceivePayloadCallback handles that.
                    _socket.BeginReceive(_readBuffer, Limit, _dataLength, SocketFlags.None, ReceivePayloadCallback, null);
                }
            }
        }
        catch (Exception e)
        {
            // If the socket is no longer connected, the failure is reported as a lost connection,
            // otherwise as an exception.
            if (!IsConnected && mOnConnectHandle != null)
            {
                CacheConPack(CONNECT_CODE, false);
            }
            else if (mOnExceptionHandle != null)
            {
                CacheConPack(EXCEPTION_CODE, e);
            }
            else
            {
                Debug.LogError(e);
            }
        }

    }

    private void ReceivePayloadCallback(IAsyncResult ar)
    {
        int nRead = EndReceive(ar);
        if (nRead == 0)
            return;

        _currentDataLength += nRead;
        try
        {
            // Reads the remainder: with _dataLength 300 and 103 bytes read so far, the next read
            // asks for 200 bytes at offset 103.
            if (_currentDataLength < Limit + _dataLength)
            {
                _socket.BeginReceive(_readBuffer, _currentDataLength, Limit + _dataLength - _currentDataLength, SocketFlags.None, ReceivePayloadCallback, null);
            }
            else
            {
                // The whole frame is present; ReadCallBack parses it and starts the next header
                // read.
                ReadCallBack();
            }
        }
        catch (Exception e)
        {
            if (!IsConnected && mOnConnectHandle != null)
            {
                CacheConPack(CONNECT_CODE, false);
            }
            else if (mOnExceptionHandle != null)
            {
                CacheConPack(EXCEPTION_CODE, e);
            }
            else
            {
                Debug.LogError(e);
            }
        }

    }

    /// <summary>
    /// A read that fails because the socket was closed or reset counts as a closed stream (0), so
    /// reception stops as it does when the peer closes.
    /// </summary>
    private int EndReceive(IAsyncResult ar)
    {
        try
        {
            return _socket.EndReceive(ar);
        }
        catch (Exception)
        {
            return 0;
        }
    }

    void ReadCallBack()
    {
        // The frame is discarded, the counters reset and the next header read started, so later
        // frames still line up.
        if (!_isEnable)
        {
            _dataLength = 0;
            _currentDataLength = 0;
            _socket.BeginReceive(_readBuffer, 0, Limit, SocketFlags.None, ReceiveCallback, null);
            return;
        }

        byte[] buff=null;
        object p = null;
        if (_dataLength > 0)
        {
            buff = new byte[_dataLength];

            // The payload is copied out of the shared buffer, which the next read reuses.
            Buffer.BlockCopy(_readBuffer, Limit, buff, 0, _dataLength);

            try
            {
                p = GetRealVo(_protocol_num, buff);
            }
            catch (Exception ex)
            {
                // A parse failure is logged and p stays null, but the frame is still queued below.
                Debug.LogError("协议解析错误" + _protocol_num + "   " + ex.Message);
            }
        }

        // Queued even when p is null so update still sees the protocol number; for protocol 2 this
        // means an empty or unparsable heartbeat still gets a reply.
        CacheVo(_protocol_num, p);

        // The counters are reset before BeginReceive because its callback may run on another
        // thread right away and reads them.
        _dataLength = 0;
        _currentDataLength = 0;

        _socket.BeginReceive(_readBuffer, 0, Limit, SocketFlags.None, ReceiveCallback, null);
    }

    private void CacheVo(int p, object vo)
    {
        CacheConPack(p, vo);
    }

    // 统一发包
    public void SendPack(int p, byte[] buffer)
    {
        // Before the first Connect there is no socket, and the send is dropped without notice.
        if (_socket == null)
            return;

        // 需要断线重连的提示重连
        if (!IsConnected)
        {
            // Reported through the queue so the connect handler can react on the next update.
            if (mOnConnectHandle != null)
            {
                CacheConPack(CONNECT_CODE, false);
            }
            return;
        }

        int len = buffer != null ? buffer.Length : 0;

        // The frame layout mirrors the receive side: a 300-byte payload becomes 0x01 0x2C, the
        // protocol byte, then the 300 bytes.
        byte[] packBuff = new byte[len + Limit];
        byte[] lenBuff = BitConverter.GetBytes((ushort)len);
        // GetBytes gives host byte order; reversing it makes the length big-endian on a
        // little-endian host.
        Array.Reverse(lenBuff);
        lenBuff.CopyTo(packBuff, 0);
        // The protocol number is cast to one byte, so only values 0 to 255 keep their meaning.
        packBuff[2] = (byte)p;
        // 协议数据
        if (buffer != null && buffer.Length > 0)
        {
            buffer.CopyTo(packBuff, Limit);
        }

        try
        {
            // BeginSend returns without waiting; write errors surface in SendCallback.
            _socket.BeginSend(packBuff, 0, packBuff.Length, SocketFlags.None, SendCallback, null);
        }
        catch (Exception e)
        {
            // With a connect handler set, any send failure is reported as a lost connection.
            if (mOnConnectHandle != null)
            {
                CacheConPack(CONNECT_CODE, false);
            }
            else if (mOnExceptionHandle != null)
            {
                CacheConPack(EXCEPTION_CODE, e);
            }
            else
            {
                Debug.LogError(e);
            }
        }
    }

    private void SendCallback(IAsyncResult ar)
    {
        try
        {
            _socket.EndSend(ar);
        }
        catch (Exception e)
        {
            if (mOnConnectHandle != null)
            {
                CacheConPack(CONNECT_CODE, false);
            }
            else if (mOnExceptionHandle != null)
            {
                CacheConPack(EXCEPTION_CODE, e);
            }
            else
            {
                Debug.LogError(e);
            }
        }
    }

    public void Close()
    {
        if (_socket == null)
            return;

        Debug.Log("CLOSE SOCKET");

        try
        {
            // Pending reads then end with EndReceive returning 0, which stops the receive chain.
            _socket.Close();
        }
        catch (System.Exception e)
        {
            Debug.Log(e);
        }

        // Both are cleared so a later Connect creates a new socket and is not refused as in
        // progress.
        IsConnecting = false;
        _socket = null;
    }

    // 是否接收包
    public void BlockReceivePack()
    {
        _isEnable = false;
    }

    // 移除之前的包
    public void ClearPack()
    {
        // Drops queued messages and control events alike, including connect results not yet
        // delivered.
        if (_receiveQueue.Count > 0)
            _receiveQueue.Clear();
    }

    // 外部尽量不要调用
    public void update()
    {
        // 心跳
        int count = _receiveQueue.Count;
        // If the queue is empty and no protocol 1 to 3 packet has arrived for 10 seconds of
        // Time.time, the link is closed and the connect handler is told false; resetting
        // _lastPacketTime spaces these reports 10 seconds apart. Since it starts at 0, this also
        // fires 10 seconds into the game if no packet has come.
        if (count == 0 && Time.time - _lastPacketTime >= 10.0f)
        {
            _lastPacketTime = Time.time;
            if (IsConnected)
            {
                Close();
            }

            // Not reported while a connect is pending, because that connect's own result arrives
            // through the queue.
            if (!IsConnecting && mOnConnectHandle != null)
            {
                mOnConnectHandle.Invoke(false);
            }
        }
        // Only the count taken before the check is processed; entries added by socket threads
        // meanwhile wait for the next update.
        while (count > 0)
        {
            PackData tPack;

            tPack = (PackData)_receiveQueue.Dequeue();
            if (tPack == null)
            {
                // CacheConPack never queues null, but if a null appears, everything behind it is
                // discarded.
                _receiveQueue.Clear();
                return;
            }
            count--;

            if (tPack.pnum == CONNECT_CODE)
            {
                // CONNECT_CODE is only queued when mOnConnectHandle was set at that time; the
                // camera input may have let go of it since (UnInitialDetectArea).
                if (mOnConnectHandle != null)
                    mOnConnectHandle((bool)tPack.p);
            }
            else if (tPack.pnum == EXCEPTION_CODE)
            {
                if (mOnExceptionHandle != null)
                    mOnExceptionHandle((Exception)tPack.p);
            }

            else
            {
                // Protocols 1 to 3 refresh the silence timer; protocol 4 and unknown numbers do
                // not.
                switch (tPack.pnum)
                { 
                    case 1:
                        _lastPacketTime = Time.time;
                        // The cast gives null when parsing failed; the handlers skip a null vo.
                        LoginHandle((m_login_toc)tPack.p);
                        break;
                    case 2:
                        _lastPacketTime = Time.time;
                        HeartBeatHandle();
                        break;
                    case 3:
                        _lastPacketTime = Time.time;
                        HitHandle((m_hit_toc)tPack.p);
                        break;
                    case 4:
                        ScreenInform((m_resolution_toc)tPack.p);
                        break;
                    default:
                        break;
                }
            }
        }
    }

    // 解锁接收协议入口
    public void UnLock(bool hadConnect)
    {
        _isUnlocked = hadConnect;
        if (_isUnlocked)
        {
            ClearPack();
        }
    }

    // 接收Controller注册的pack事件
    private void CacheConPack(int p, object vo)
    {
        PackData data = new PackData();
        data.p = vo;
        data.pnum = p;
        _receiveQueue.Enqueue(data);
    }

    // 协议包
    public void Login(string name, string passwd)
    {
        // The name field carries the StringUtils.GetMd5 result for name@passwd, lowercased, so the
        // password itself is not sent.
        string login_tos = JsonUtility.ToJson(new m_login_tos { name = StringUtils.GetMd5(name + "@" + passwd).ToLower() });
        // Sent as UTF-8 JSON under protocol 1; the reply reaches LoginHandle through update.
        SendPack(1, System.Text.Encoding.UTF8.GetBytes(login_tos));

        if (mTestMsg!=null)
        {
            mTestMsg("*SEND*" + login_tos);
        }
    }

    public void LoginHandle(m_login_toc vo)
    {
        if (vo == null)
            return;
        // HeartBeatHandle and ScreenSize reuse this session; before a login reply it is null.
        _session = vo.session;

        if (mTestMsg != null)
        {
            mTestMsg("*RECV*" + vo.session);
        }


        if(mOnLogin!=null)
        {
            mOnLogin();
        }
    }

    /// <summary>
    /// Replies to each server heartbeat with protocol 2 and the stored session; it sends nothing on
    /// its own, so keep-alive relies on the server sending heartbeats.
    /// </summary>
    public void HeartBeatHandle()
    {
        string strHB = JsonUtility.ToJson(new m_heartbeat_tos { session = _session });

        SendPack(2, System.Text.Encoding.UTF8.GetBytes(strHB));
    }
    public void HitHandle(m_hit_toc vo)
    {
        if (mOnHitTest != null)
        {
            mOnHitTest(vo);
        }
    }



    /// <summary>
    /// Reports the client screen size under protocol 4; the server's reply comes back to
    /// ScreenInform.
    /// </summary>
    public void ScreenSize(int w,int h)
    {
        m_resolution_tos screen_change_tos = new m_resolution_tos();
        screen_change_tos.session = _session;
        screen_change_tos.screenSize = new p_resolution();
        
        screen_change_tos.screenSize.width = w;
        screen_change_tos.screenSize.height = h;
        string strHB = JsonUtility.ToJson(screen_change_tos);

        SendPack(4, System.Text.Encoding.UTF8.GetBytes(strHB));

        if (mTestMsg != null)
        {
            mTestMsg("*SEND*" + strHB);
        }
    }
    /// <summary>
    /// Only echoes the server's result number to mTestMsg.
    /// </summary>
    public void ScreenInform(m_resolution_toc vo)
    {
        if (vo == null)
            return;
        if (mTestMsg != null)
        {
            mTestMsg("*RECV*" + vo.result.ToString());
        }
    }
    
    public delegate void TcpHitTestCall(m_hit_toc hit);
    public delegate void TcpLogin();

    // 接收Pack
    public object GetRealVo(int p, byte[] buff)
    {
        // Payloads are UTF-8 JSON read with Unity's JsonUtility; an unknown protocol number gives
        // null, which update then ignores.
        string json = System.Text.Encoding.UTF8.GetString(buff);

        switch (p)
        {

            case 1:
                return JsonUtility.FromJson<m_login_toc>(json);
            case 2:
                // The heartbeat reply is parsed, but update answers it without reading the object.
                return JsonUtility.FromJson<m_heartbeat_toc>(json);
            case 3:
                return JsonUtility.FromJson<m_hit_toc>(json);
            case 4:
                return JsonUtility.FromJson<m_resolution_toc>(json);
            default:
                return null;
        }
    }


}

/// <summary>
/// One queue entry: pnum is a header protocol number, CONNECT_CODE or EXCEPTION_CODE, and p holds
/// the parsed message or null, the connect result or the Exception to match.
/// </summary>
public class PackData
{
    public object p;
    public int pnum;
}

/// <summary>
/// JsonUtility handles only Serializable classes with public fields; these field names are the JSON
/// keys, so renaming one changes the wire format.
/// </summary>
[Serializable]
public class m_login_tos
{
    public string name;
}

[Serializable]
public class m_login_toc
{
    public string session;
}

[Serializable]
public class m_heartbeat_tos
{
    public string session;
}

[Serializable]
public class m_heartbeat_toc
{
    public string session;
}


[Serializable]
public class m_resolution_tos
{
    public p_resolution screenSize;
    public string session;
}

[Serializable]
public class m_resolution_toc
{
    public int result;
}

[Serializable]
public class p_resolution
{
    public int width;
    public int height;
}

/// <summary>
/// Protocol 3 payload, passed unchanged to mOnHitTest: a camera number and its points.
/// </summary>
[Serializable]
public class m_hit_toc
{
    public int camera;
    public p_point[] points;
}

[Serializable]
public class p_point
{
    public float x;
    public float y;
}
public class ErrorCodeType
{
    // 参数不正确
    public const int INVALID_ARGS = 1;
    public const int NOT_LOGIN_YET = 2;
    public const int ALREADY_LOGIN = 3;
    public const int OPERATION_NOT_FOUND = 4;
    public const int INVALID_SESSION = 5;
    public const int OPERATION_NOT_SUPPORT = 6;
    public const int UNAVAILABLE_RESOLUTION = 7;
    public const int ARGS_PARSE_ERROR = 8;
    public const int PB_OPERATION_ERROR = 9;
    public const int INTERNAL_ERROR = 10;
    public const int VERIFY_ERROR = 11;
    public const int POST_URL_ERROR = 12;

    /// <summary>
    /// Builds a new dictionary on every call, mapping each code above to its message; Add would
    /// throw if two constants shared a value.
    /// </summary>
    public static Dictionary<int, string> ErrorDict()
    {
        Dictionary<int, string>  _dict = new Dictionary<int, string>();
        _dict.Add(INVALID_ARGS, "参数不正确");
        _dict.Add(NOT_LOGIN_YET, "未鉴权");
        _dict.Add(ALREADY_LOGIN, "重复鉴权");
        _dict.Add(OPERATION_NOT_FOUND, "未知client操作");
        _dict.Add(INVALID_SESSION, "未知session");
        _dict.Add(OPERATION_NOT_SUPPORT, "未知server操作");
        _dict.Add(UNAVAILABLE_RESOLUTION, "client屏幕尺寸不支持");
        _dict.Add(ARGS_PARSE_ERROR, "解析数据错误");
        _dict.Add(PB_OPERATION_ERROR, "pb操作失败");
        _dict.Add(INTERNAL_ERROR, "内部错误");
        _dict.Add(VERIFY_ERROR, "校验错误");
        _dict.Add(POST_URL_ERROR, "post地址不支持");

        return _dict;
    }

    
}
