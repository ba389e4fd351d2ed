/*
 * Shows a shutdown countdown for up to 15 seconds and then hides itself. A timer started on enable
 * ticks every second into RefreshShutdownTime and calls OnTipClose when its 15-second run ends. If
 * the shutdown time passes while the tip is shown, the timer is stopped, the tip hides and power
 * is switched off. OnDisable stops the timer.
 */
using System;
using common;
using module.serialport;
using UnityEngine;
using UnityEngine.UI;

public class UIShutdownTip : MonoBase
{
    [SerializeField] public Text TextShutdown;

    private int countdownTimerId;
    // Use this for initialization
    private void Start()
    {
    }

    private void OnEnable()
    {
        StartCountdown();
    }

    void OnDisable()
    {
        ClearTimer();
    }

    private void StartCountdown()
    {
        if (countdownTimerId == 0)
        {
            countdownTimerId = TimerUtils.getInstance()
                .StartTimer(15, OnTipClose, OnCountdownTick, 1f, 1);
        }
        OnCountdownTick(0);
    }
    private void OnCountdownTick(float dt)
    {
        RefreshShutdownTime();
    }
    void RefreshShutdownTime()
    {
        DateTime dtShutdown = CommonModel.Instance.shutdownTime;
        DateTime now = DateTime.Now;
        if(now.Ticks < dtShutdown.Ticks)
        {
            TimeSpan timeSpan = dtShutdown - now;
            // Minutes and Seconds are span components, so 4 minutes 7.6 seconds shows 4 and 7.
            TextShutdown.text = string.Format(StringUtils.GetMinuteSecondFormat(), timeSpan.Minutes, timeSpan.Seconds);
        }
        else
        {
            TextShutdown.text = StringUtils.GetZeroTimeDescription();
            // Stops the timer before hiding, so the timer does not tick again after the tip is
            // hidden.
            ClearTimer();
            OnTipClose();
            SerialPortModuleController.DEKA_Controller.DoClosePower();
        }
    }
    void ClearTimer()
    {
        if (countdownTimerId > 0)
        {
            TimerUtils.getInstance().StopTimer(countdownTimerId);
            countdownTimerId = 0;
        }
    }
    void OnTipClose()
    {
        // Resets the id without StopTimer, because this is reached when the timer's run has ended
        // or after ClearTimer has already stopped it.
        countdownTimerId = 0;
        gameObject.SetActive(false);
    }
}
