/*
 * Fills a progress bar over the game's configured loading time, then starts the game video,
 * re-enables input and hides itself. OnEnable records the start time, empties the bar and starts
 * two coroutines: the progress loop, and a loop that reports the current game id at a configured
 * interval.
 */
using System.Collections;
using common;
using Model = lo;
using UnityEngine;

public class UIGameLoading : MonoBase
{
    [SerializeField] public RectTransform tProgress;
    private float tProgressWidth;
    private float startTime;

    protected override void Awake()
    {
        base.Awake();
        // Full bar width is read once in Awake, before OnEnable shrinks the bar, and is used as
        // 100%.
        tProgressWidth = tProgress.rect.width;
    }
    // Use this for initialization
    void Start()
    {
    }

    void OnEnable()
    {
        startTime = Time.time;
        tProgress.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
        StartCoroutine(UpdateProgress());
        StartCoroutine(SendPlayGameIdRequest());
    }

    IEnumerator UpdateProgress()
    {
        Model.GameSetting gs = CommonModel.Instance.gameSetting;
        int maxTime = gs.time;
        int lastSec = -1;
        while(true)
        {
            float passedTime = Time.time - startTime;
            // For example, with a time of 10 and 2.5 seconds passed, percent is 0.25 and the bar
            // is a quarter wide.
            float percent = passedTime / maxTime;
            int currentSec = Mathf.FloorToInt(passedTime);
            // The input-enable time is refreshed once per whole second of loading, not every
            // frame.
            if(currentSec != lastSec)
            {
                lastSec = Mathf.FloorToInt(passedTime);
                ScreenHelper.UpdateInputEnableTime();
            }
            tProgress.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, percent * tProgressWidth);
            if(passedTime >= maxTime)
            {
                GameVideoPlayer.Instance.PlayVideo();
                CommonModel.Instance.isEnter = false;
                ScreenHelper.SetInputEnable(true);
                yield return 1;
                gameObject.SetActive(false);
                break;
            }
            yield return 1;
        }
    }

    IEnumerator SendPlayGameIdRequest()
    {
        while (true)
        {
            yield return new WaitForSeconds(CommonModel.Instance.playGameSendInterval);
            Model.GameSetting gs = CommonModel.Instance.gameSetting;
            // A missing game setting reports id 0.
            int gameId = gs != null ? gs.id : 0;
            HttpRequest.Instance.SendPlayGameIdRequest(gameId);
        }
    }
}
