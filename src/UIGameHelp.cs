/*
 * Fills a help panel with the current game's button labels, a remaining-time readout and a QR
 * code, and swaps the QR code for a shutdown countdown during the last five minutes before a
 * scheduled shutdown. OnEnable writes the labels, starts a repeating one-second timer and lays out
 * the panel. Each tick redraws the remaining time, then either refreshes the shutdown countdown or
 * checks whether the countdown should appear. Model messages rebuild the QR code on a version
 * change and rerun the layout on a shutdown change. OnDisable stops the timer, so the next enable
 * starts a fresh one.
 */
using System;
using System.Text.RegularExpressions;
using common;
using module.serialport;
using UnityEngine;
using UnityEngine.UI;
using Model = lo;
using MessageType = ModelMessageType;

public class UIGameHelp : ModelMessageCarer
{
    [SerializeField] public GameObject goShutdown;
    [SerializeField] public Text TextShutdown;
    [SerializeField] public Text TextKeyHelp;
    [SerializeField] public GameObject goKeyDesc;

    [SerializeField] public GameObject goQrcode;
    [SerializeField] public Text TextRT;
    [SerializeField] public Text TextRB;
    [SerializeField] public Text TextY;
    [SerializeField] public Text TextB;
    [SerializeField] public Text TextA;
    [SerializeField] public Text TextX;
    [SerializeField] public Text TextStart;
    [SerializeField] public Text TextLT;
    [SerializeField] public Text TextLB;
    [SerializeField] public Text TextAxis1;
    [SerializeField] public Text TextAxis2;
    [SerializeField] public Text TextAxis3;
    [SerializeField] public Text TextKeyDesc;

    [SerializeField] public QRCodeGenerator QRCode;
    [SerializeField] public Text TextTime;

    /// <summary>
    /// Id of the running countdown timer, where 0 means none. StartCountdown relies on this to
    /// avoid starting a second timer, and ClearTimer resets it after stopping the timer.
    /// </summary>
    private int countdownTimerId;
    // Use this for initialization
    private void Start()
    {
    }

    void OnEnable()
    {
        // key
        Model.GameSetting gs = CommonModel.Instance.gameSetting;
        // Key labels are written only when a game setting exists. The countdown, QR code and
        // layout are set up either way.
        if (gs != null)
        {
            // Each configured label passes through the empty-key pattern, so any match is shown as
            // the no-need-key text.
            Regex r = new Regex(StringUtils.GetEmptyKeyPattern());
            TextA.text = r.Replace(gs.A, StringUtils.GetNoNeedKey());
            TextB.text = r.Replace(gs.B, StringUtils.GetNoNeedKey());
            TextX.text = r.Replace(gs.X, StringUtils.GetNoNeedKey());
            TextY.text = r.Replace(gs.Y, StringUtils.GetNoNeedKey());
            TextLB.text = r.Replace(gs.LB, StringUtils.GetNoNeedKey());
            TextLT.text = r.Replace(gs.LT, StringUtils.GetNoNeedKey());
            TextRB.text = r.Replace(gs.RB, StringUtils.GetNoNeedKey());
            TextRT.text = r.Replace(gs.RT, StringUtils.GetNoNeedKey());
            TextAxis1.text = r.Replace(gs.LS, StringUtils.GetNoNeedKey());

            TextKeyDesc.text = r.Replace(gs.KeyDesc, StringUtils.GetNoNeedKey());
            TextKeyHelp.text = StringUtils.GetKeyDescription();

            // Axis 2, axis 3 and Start have no setting fields, so they always show the no-need-key
            // text.
            TextAxis2.text = TextAxis3.text = StringUtils.GetNoNeedKey();
            TextStart.text = StringUtils.GetNoNeedKey();
        }
        StartCountdown();

        // QRCode
        QRCode.Create(CommonModel.Instance.softVersion);
        // This runs after the first countdown tick may already have toggled the shutdown panel,
        // and it decides the QR and shutdown panels again from the current activation and shutdown
        // state.
        UpdateLayout();
    }

    void OnDisable()
    {
        ClearTimer();
    }

    /// <summary>
    /// Message types delivered to handleMessage. The game-info case is received but does nothing
    /// here.
    /// </summary>
    public override string[] interests
    {
        get
        {
            return new string[3] {
                MessageType.MESSAGE_TYPE_VERSION_CODE,
                MessageType.MESSAGE_TYPE_GAMEINFO,
                MessageType.MESSAGE_TYPE_SHUTDOWN_CHANGE
            };
        }
    }

    public override void handleMessage(string messageType)
    {
        switch(messageType)
        {
            case MessageType.MESSAGE_TYPE_VERSION_CODE:
                QRCode.Create(CommonModel.Instance.softVersion);
                break;
            case MessageType.MESSAGE_TYPE_GAMEINFO:
                break;
            case MessageType.MESSAGE_TYPE_SHUTDOWN_CHANGE:
                UpdateLayout();
                break;
        }
    }

    void UpdateLayout()
    {
        // Trial activation also shows the key description. The QR panel is switched on in both
        // branches, and UpdateShutdown may hide it again.
        if(CommonModel.Instance.activationType == Activation.ActivationType.ACT_TYPE_TRIAL)
        {
            goKeyDesc.SetActive(true);
            goQrcode.SetActive(true);
        }
        else
        {
            goKeyDesc.SetActive(false);
            goQrcode.SetActive(true);
        }
        UpdateShutdown();
    }

    void UpdateShutdown()
    {
        if (CommonModel.Instance.isShutdown)
        {
            DateTime dtShutdown = CommonModel.Instance.shutdownTime;
            DateTime now = DateTime.Now;
            // If the shutdown time has already passed, this only hides the panel. Power-off is
            // done in RefreshShutdownTime.
            if (now.Ticks >= dtShutdown.Ticks)
            {
                goShutdown.SetActive(false);
            }
            else
            {
                // For example, 210 seconds left is under the 300-second limit, so the countdown
                // replaces the QR code. With 360 seconds left, the QR code stays and the countdown
                // is hidden.
                if (dtShutdown.Ticks - now.Ticks < 5 * TimeSpan.TicksPerMinute)
                {
                    goQrcode.SetActive(false);
                    goShutdown.SetActive(true);
                    RefreshShutdownTime();
                }
                else
                {
                    goQrcode.SetActive(true);
                    goShutdown.SetActive(false);
                }
            }
        }
        else
        {
            goShutdown.SetActive(false);
        }
    }

    private void StartCountdown()
    {
        if(countdownTimerId == 0)
        {
            // A run length of float.MaxValue keeps the timer going until ClearTimer stops it,
            // calling OnCountdownTick every 1 second.
            countdownTimerId = TimerUtils.getInstance().StartTimer(float.MaxValue, null, OnCountdownTick, 1f, 1);
        }
        // Ticks once right away so the time text is filled on enable rather than a second later.
        OnCountdownTick(0);
    }

    private void OnCountdownTick(float dt)
    {
        // The remaining time is in seconds. For example, 3725 uses the hour format and gives 1, 2,
        // 5. A value of 125 uses the minute format and gives 2, 5.
        int timeValue = CommonModel.Instance._saveRemainingTime;
        if (timeValue <= 0)
        {
            TextTime.text = StringUtils.GetZeroTimeDescription();
        }
        else if (timeValue < 3600)
        {
            TextTime.text = string.Format(StringUtils.GetMinuteSecondFormat(), timeValue / 60, timeValue % 60);
        }
        else
        {
            TextTime.text = string.Format(StringUtils.GetHourMinuteSecondFormat(), timeValue / 3600, (timeValue % 3600) / 60, timeValue % 60);
        }
        // The shutdown text is refreshed while its panel is visible, and the power-off check runs
        // on that path; otherwise the panel is shown once the last 5 minutes begin.
        if (goShutdown.activeSelf)
        {
            RefreshShutdownTime();
        }
        else
        {
            UpdateShutdown();
        }
    }

    private void RefreshShutdownTime()
    {
        DateTime dtShutdown = CommonModel.Instance.shutdownTime;
        DateTime now = DateTime.Now;
        if (now.Ticks < dtShutdown.Ticks)
        {
            TimeSpan timeSpan = dtShutdown - now;
            // Minutes and Seconds are components of the span, not totals. For example, 4 minutes
            // 7.6 seconds shows 4 and 7.
            TextShutdown.text = string.Format(StringUtils.GetMinuteSecondFormat(), timeSpan.Minutes, timeSpan.Seconds);
        }
        else
        {
            // Once the shutdown time is reached, this shows zero time and switches power off
            // through the serial-port controller.
            TextShutdown.text = StringUtils.GetZeroTimeDescription();
            SerialPortModuleController.DEKA_Controller.DoClosePower();
        }
    }

    private void ClearTimer()
    {
        // The positive-id guard means a second disable, or a disable without a started timer,
        // stops nothing.
        if(countdownTimerId > 0)
        {
            TimerUtils.getInstance().StopTimer(countdownTimerId);
            countdownTimerId = 0;
        }
    }
}
