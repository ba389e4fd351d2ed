/*
 * Maintains one server-sent-events connection to the HTTP service's base URL and signs each open
 * with headers from HttpRequest's signature parameters. Open builds the source on first use or
 * after teardown, cancels any pending reconnect, opens it only from the Closed or Initial state,
 * and starts a periodic ping check. Messages and open or close events refresh _lastPingTime. After
 * 35 silent seconds, or when the stream closes, the source is disposed, CommonModel is marked
 * disconnected, and a reconnect timer calls Open again. Opening marks the service connected and
 * refreshes user info; parsed push messages go to HttpRequest.HandlePushState.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

public class SSERequest : MonoBehaviour
{
    public static SSERequest Instance { get; private set; }

    /// <summary>
    /// Null until the first Open and again after every teardown, so Open recreates it and
    /// reattaches both handlers.
    /// </summary>
    private Best.ServerSentEvents.EventSource m_Source;
    /// <summary>
    /// Id of the pending one-shot reconnect; 0 means none, which stops BeginReconnectTimer from
    /// stacking them.
    /// </summary>
    private int _timer = 0;
    
    /// <summary>
    /// Time.time of the last message, open or close, which OnCheckPing measures silence against.
    /// </summary>
    private float _lastPingTime = 0;
    private int _pingTimer = 0;

    void Awake()
    {
        Instance = this;
    }

    public void Open()
    {
        if (this.m_Source == null)
        {
            this.m_Source = new Best.ServerSentEvents.EventSource(new Uri(HttpRequest.Instance.URL_BASE + aa.a.ou()));
            this.m_Source.OnStateChanged += this.OnStateChangedHandler;
            this.m_Source.OnMessage += this.OnMessageHandler;
        }

        // Any pending reconnect is cancelled, since this call already reconnects.
        EndReconnectTimer();

        // A source that is connecting or open is left running, so calling Open again while
        // connected does not restart it.
        if (this.m_Source.State == Best.ServerSentEvents.States.Closed || this.m_Source.State == Best.ServerSentEvents.States.Initial)
        {
            string deviceId;
            string timestamp;
            string nonce;
            string sign;
            
            // Signature values are fetched again for every open attempt, so the headers are
            // rebuilt each time.
            HttpRequest.Instance.GetSignatureParams (out deviceId, out timestamp, out nonce, out sign);
            
            this.m_Source.InternalRequest.SetHeader(aa.a.ov(), deviceId);
            this.m_Source.InternalRequest.SetHeader(aa.a.ow(), timestamp);
            this.m_Source.InternalRequest.SetHeader(aa.a.ox(), nonce);
            this.m_Source.InternalRequest.SetHeader(aa.a.oy(), sign);
            this.m_Source.Open();
        }

        // Started only once; later Open calls find _pingTimer set and keep the existing check.
        BeginCheckPing();
    }

    void BeginReconnectTimer()
    {
        if (_timer == 0) 
        {
            _timer = common.TimerUtils.getInstance().StartTimer(3.0f, OnReconnectionOver, null);
        }
    }

    void EndReconnectTimer()
    {
        if (_timer > 0) 
        {
            common.TimerUtils.getInstance().StopTimer(_timer);
            _timer = 0;
        }
    }

    void OnReconnectionOver()
    {
        // The one-shot timer has fired, so clearing its id before Open lets a later failure arm a
        // new one.
        _timer = 0;
        Log.Instance.Print(aa.a.oz());
        Open();
    }

    void BeginCheckPing()
    {
        if (_pingTimer == 0) 
        {
            _pingTimer = common.TimerUtils.getInstance().StartTimer(int.MaxValue, null, OnCheckPing, 5.0f);
        }
    }

    void EndCheckPing()
    {
        if (_pingTimer > 0) 
        {
            common.TimerUtils.getInstance().StopTimer(_pingTimer);
            _pingTimer = 0;
        }
    }

    void OnCheckPing(float deltaTime)
    {
        // Example: with the last ping at 100 s, a check at 130 s does nothing, and one at 135 s or
        // later tears down and resets the clock, so the next teardown needs another 35 silent
        // seconds.
        if (Time.time - _lastPingTime >= 35.0f) 
        {
            _lastPingTime = Time.time;
            Log.Instance.Print(aa.a.pa());
            try
            {
                // Errors while closing are swallowed so the disconnected flag and reconnect timer
                // are still set.
                if ( this.m_Source != null)
                {
                    this.m_Source.Close();
                    this.m_Source.Dispose();
                    this.m_Source = null;
                }
            }
            catch {}
            CommonModel.Instance.serviceConnectedState = false;
            BeginReconnectTimer();
        }
    }

    void OnApplicationQuit()
    {
        if (this.m_Source != null)
        {
            // Only an active source is closed and disposed; a Closed or Initial one is just
            // dropped.
            if( this.m_Source.State != Best.ServerSentEvents.States.Closed && this.m_Source.State != Best.ServerSentEvents.States.Initial )
            {
                this.m_Source.Close();// 主动断开
                this.m_Source.Dispose();
            }

            this.m_Source = null;
        }
    }
    
    private void OnStateChangedHandler(Best.ServerSentEvents.EventSource source, Best.ServerSentEvents.States oldState, Best.ServerSentEvents.States newState)
    {
        Log.Instance.Print(aa.a.pb() + newState.ToString());
        // After a close the source is disposed and set to null, so Open builds a new one. A source
        // already torn down by the ping check is no longer the field and is left alone.
        if (newState == Best.ServerSentEvents.States.Closed && source == this.m_Source)
        {
            this.m_Source.Dispose();
            this.m_Source = null;

            _lastPingTime = Time.time;
            CommonModel.Instance.serviceConnectedState = false;
            BeginReconnectTimer();
        }
        else if (newState == Best.ServerSentEvents.States.Open)
        {
            // Every successful open, reconnects included, re-fetches user info.
            HttpRequest.Instance.GetUserInfo();
            _lastPingTime = Time.time;
            CommonModel.Instance.serviceConnectedState = true;
        }
    }

    private void OnMessageHandler(Best.ServerSentEvents.EventSource source, Best.ServerSentEvents.Message message)
    {
        Log.Instance.Print(aa.a.pc() + message.Data);
        // Any message counts as a ping, even one that fails to parse.
        _lastPingTime = Time.time;
        PushRespondData pushData = null;
        try
        {
            pushData = JsonConvert.DeserializeObject<PushRespondData>(message.Data);
        }
        catch (Exception e)
        {
            // Malformed JSON is only logged, which leaves pushData null and skips handling.
            Debug.Log(e.Message);
        }
        
        if (pushData != null)
        {
            // Messages whose trimmed state equals this fixed value are dropped; all others go to
            // HandlePushState.
            if (pushData.state.Trim() == aa.a.pd())
            {
                return;
            }

            HttpRequest.Instance.HandlePushState(pushData);
        }
    }
}
