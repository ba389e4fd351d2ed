/*
 * Turns hit points received over TCP into calls to the hit-test input callback. InitialDetectArea
 * subscribes handlers to the shared TcpHitTestConnection singleton and connects. A successful
 * connect triggers login, and login then sends the screen size. A failed connect schedules a
 * timer-driven reconnect, limited to 100 counted attempts. Each hit message is filtered to
 * on-screen points, mapped into the configured scan rectangle with y flipped, and handed to
 * OnCall. UnInitialDetectArea detaches the same handlers and closes the connection.
 */
using System.Collections.Generic;
using UnityEngine;
using common;

public class TcpCameraHitTestInput : IHitTestInput
{
    public HitTestInputCall OnCall { get; set; }
    public HitTestMsgCall OnPrint { get; set; }
    public bool IsPrint { get; set; }
    public string PrintStr { get; set; }
    private DetectAreaConfig _config = new DetectAreaConfig();
    private int screenWidth;
    private int screenHeight;
    private bool isResultIsPoint;
    /// <summary>
    /// The same list instance is reused for every message and passed to OnCall, then cleared when
    /// the next message arrives, so listeners must copy it to keep the points.
    /// </summary>
    private List<Vector2> temp_vs = new List<Vector2>();
    private int totalTryCount = 0;
    /// <summary>
    /// Id of the pending retry timer, or 0 when none; OnRetryTimer resets it to 0.
    /// </summary>
    private int retryTimerId = 0;
    public void InitialDetectArea()
    {
        screenWidth = RayHitTest.Width;
        screenHeight = RayHitTest.Height;
        PrintStr = "";

        TcpHitTestConnection.Instance().mOnConnectHandle += OnClientConnectHandler;
        TcpHitTestConnection.Instance().mOnExceptionHandle += OnClientExceptionHandler;
        TcpHitTestConnection.Instance().mOnHitTest += OnClientReceiveMessage;
        TcpHitTestConnection.Instance().mOnLogin += OnClientAfterLoginHandler;
        TcpHitTestConnection.Instance().mTestMsg += OnLogMessage;
        string ip = _config.ip;
        if (string.IsNullOrEmpty(ip))
        {
            ip = "127.0.0.1";
        }
        // The port is overwritten here, so the config's default port never reaches Connect.
        _config.port = 6666;
        TcpHitTestConnection.Instance().Connect(ip, _config.port);
        OnPrint?.Invoke(string.Format("尝试连接服务器{0}:{1}", ip, _config.port));
    }


    private void OnLogMessage(string msg)
    {
        OnPrint?.Invoke(msg);
    }

    private void OnClientAfterLoginHandler()
    {
        string msg = "登录服务器成功";
        OnPrint?.Invoke(msg);
        TcpHitTestConnection.Instance().ScreenSize(screenWidth, screenHeight);
    }

    private void OnClientReceiveMessage(m_hit_toc msg)
    {
        ProcessResult(msg);
    }

    public void UnInitialDetectArea()
    {
        TcpHitTestConnection.Instance().mOnConnectHandle -= OnClientConnectHandler;
        TcpHitTestConnection.Instance().mOnExceptionHandle -= OnClientExceptionHandler;
        TcpHitTestConnection.Instance().mOnHitTest -= OnClientReceiveMessage;
        TcpHitTestConnection.Instance().mOnLogin -= OnClientAfterLoginHandler;
        TcpHitTestConnection.Instance().mTestMsg -= OnLogMessage;
        TcpHitTestConnection.Instance().Close();
    }

    private void OnClientConnectHandler(bool success)
    {
        if (success)
        {
            totalTryCount = 0;
            if (!isResultIsPoint)
            {
                isResultIsPoint = true;
            }
            string msg = "连接服务器成功";
            OnPrint?.Invoke(msg);
            TcpHitTestConnection.Instance().Login("mivonex", "mivonex");
        }
        else
        {
            // Once 100 retries have been counted, failures stop scheduling reconnects.
            if (totalTryCount >= 100)
            {
                return;
            }
            // A nonzero retryTimerId means a retry timer is already pending, which keeps repeated
            // failures from stacking timers.
            if (retryTimerId == 0)
            {
                // The first argument cycles from 2 to 6 with the attempt count; for example, count
                // 7 gives 7 % 5 + 2 = 4.
                retryTimerId =TimerUtils.getInstance().StartTimer(totalTryCount % 5 + 2f, 
                    OnRetryTimer, null, 1f, 1);
            }
        }
    }

    private void OnRetryTimer()
    {
        retryTimerId = 0;
        if (TcpHitTestConnection.Instance().IsConnected==false)
        { 
            // The count only grows here and is reset to 0 on a successful connect.
            totalTryCount++;
            TcpHitTestConnection.Instance().Close();
            string msg = string.Format("第{0}次尝试连接 {1}:{2}", totalTryCount, TcpHitTestConnection.Instance().ConnectIP, TcpHitTestConnection.Instance().ConnectPort);
            Debug.Log(msg);
            OnPrint?.Invoke(msg);
            // Connect is called without arguments after Close; the log line reads the address from
            // ConnectIP and ConnectPort.
            TcpHitTestConnection.Instance().Connect();
        }
    }

    private void OnClientExceptionHandler(System.Exception ex)
    {
        Debug.Log("Exception:" + ex.StackTrace);
    }

    private void ProcessResult(m_hit_toc msg)
    {
        // Null or empty messages are ignored, and PrintStr keeps its previous text.
        if (msg == null || msg.points == null || msg.points.Length == 0)
        {
            return;
        }
        if (IsPrint)
        {
            // The camera index is shown 1-based.
            PrintStr = string.Format("摄像机{0}收到的命中点:", msg.camera+1);
            foreach (p_point p in msg.points)
            {
                PrintStr += string.Format("x:{0},y:{1}", p.x, p.y);
            }
        }

        // Scan-rectangle edges in pixels; the bottom is measured up from the screen's lower edge,
        // matching the y flip below.
        float oppositeLeft = screenWidth * _config.scan_rect_left;
        float oppositeBottom = screenHeight * (1 - _config.scan_rect_bottom);
        float oppositeWidth = screenWidth * (_config.scan_rect_right - _config.scan_rect_left);
        float oppositeHeight = screenHeight * (_config.scan_rect_bottom - _config.scan_rect_top);
        if (temp_vs.Count > 0)
        {
            temp_vs.Clear();
        }
        foreach (p_point finalP in msg.points)
        {
            // Points outside 0..screenWidth or 0..screenHeight are dropped; the edges themselves
            // are kept.
            if (finalP.x < 0 || finalP.x > screenWidth || finalP.y < 0 || finalP.y > screenHeight)
            {
                continue;
            }
            Vector2 v = new Vector2((finalP.x), finalP.y);
            // Example: width 1920 with left 0.25 and right 0.75 gives oppositeWidth 960 and
            // oppositeLeft 480, so x 960 maps to floor(480) + 480 = 960, plus screen_offset_x.
            v.x = (Mathf.FloorToInt(v.x / screenWidth * oppositeWidth) + oppositeLeft+ _config.screen_offset_x);
            // Example with defaults and height 1080: input y 0 maps to 1080 and input y 1080 maps
            // to 0, turning top-down input into bottom-up output.
            v.y = (Mathf.FloorToInt((1 - v.y / screenHeight) * oppositeHeight) + oppositeBottom+ _config.screen_offset_y);
            temp_vs.Add(v);
        }
        // OnCall fires only when at least one point survived filtering.
        if (temp_vs.Count > 0)
        {
            OnCall?.Invoke(temp_vs);
        }
    }
}
