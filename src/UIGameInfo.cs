/*
 * Shows the selected game's info page, with its description, remaining-time readout, and either
 * cloud-game details or local key labels with a preview video. OnEnable chooses the cloud or local
 * path from the current game setting. The cloud path loads a cached icon, marks the provider,
 * shows a joystick image from disk or downloads and caches it, and starts the cloud manager's ping
 * and reconnect. The local path writes key labels, points the video image at the shared player
 * texture and requests the game save download. A one-second timer redraws the remaining time until
 * disable, and model messages redo the video texture or the save request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using common;
using Model = lo;
using lo;
using MessageType = ModelMessageType;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class UIGameInfo : ModelMessageCarer
{
    [SerializeField] public GameObject GoCloudGameSourceIcon;
    [SerializeField] public Text TextCloudGameSource;

    [SerializeField] public GameObject GoJoytick;
    [SerializeField] public RawImage RawimgJoytick;
    
    [SerializeField] public Text TextKeyHelp;
    [SerializeField] public Text TextKeyDesc;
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

    [SerializeField] public RawImage RawimgVideo;
    [SerializeField] public Text TextTime;

    [SerializeField] public Text TextDesc;
    [SerializeField] public RawImage RawimgIcon;

    /// <summary>
    /// Id of the running countdown timer, where 0 means none started. It is used the same way by
    /// StartCountdown and ClearTimer.
    /// </summary>
    private int countdownTimerId;
    // Use this for initialization
    private void Start()
    {
        // These three labels have no setting fields, so they are set once to the no-need-key text.
        TextAxis2.text = TextAxis3.text = StringUtils.GetNoNeedKey();
        TextStart.text = StringUtils.GetNoNeedKey();
    }

    void OnEnable()
    {
        Model.GameSetting gs = CommonModel.Instance.gameSetting;
        bool isCloudGame = CommonModel.Instance.IsCloudGame(gs.id);
        // Clears the icon and hides the joystick image first, so a previous game's images do not
        // linger while new ones load or when no cloud entry is found.
        RawimgIcon.texture = null;
        RawimgJoytick.gameObject.SetActive(false);
        // The video and joystick panels are shown only for local games.
        RawimgVideo.gameObject.SetActive(!isCloudGame);
        GoJoytick.SetActive(!isCloudGame);
        if (isCloudGame)
        {
            UpdateCloudInfo(gs);
            CloudGameManager.Instance.StartRealtimePing();
            CloudGameManager.Instance.StartSseReconnect();
        }
        else
        {
            UpdateLocalInfo(gs);
        }
        UpdateDesc(gs.intro);
        StartCountdown();
    }

    void UpdateCloudInfo(GameSetting gs)
    {
        // Looks up the cloud catalogue entry by id. If there is none, the icon stays cleared and
        // the provider and joystick views are left untouched.
        GameInfo gameInfo = CloudGameModel.GetInstance().gameData.games.Find(_ => _.id == gs.id);
        if (gameInfo == null)
        {
            return;
        }
        // Both cache paths sit in the same directory and are built from the game id with different
        // name formats: one for the joystick image and one for the icon.
        string joystickIconUrl = Path.Combine(GameIconCache.GameJoystickCacheDir, String.Format(StringUtils.GetDownloadOldImageFileNameFormat(), gameInfo.id));
        string imgFilePath = Path.Combine(GameIconCache.GameJoystickCacheDir, String.Format(StringUtils.GetCloudGameIconNameFormat(), gameInfo.id));
        RawimgIcon.texture = GameIconCache.GetGameIconTex(gs.id, imgFilePath);

        // Children of the source-icon holder are matched by name against the provider, and only
        // matching children stay active. If none match, the text label's parent is shown with the
        // provider name instead, or with a fixed display name for one specific provider string.
        int max = GoCloudGameSourceIcon.transform.childCount;
        bool isSourceChildActive = false;
        for (int i = 0; i < max; i++)
        {
            var child = GoCloudGameSourceIcon.transform.GetChild(i);
            bool active = child.name == gameInfo.paas.provider;
            child.gameObject.SetActive(active);
            if (active)
            {
                isSourceChildActive = true;
            }
        }
        TextCloudGameSource.transform.parent.gameObject.SetActive(!isSourceChildActive);
        if (isSourceChildActive == false)
        {
            if (gameInfo.paas.provider == StringUtils.GetGameMovieCompanyName())
            {
                TextCloudGameSource.text = StringUtils.GetGameMovieName();
            }
            else
            {
                TextCloudGameSource.text = gameInfo.paas.provider;
            }
        }
        // A cached joystick file is reused when it exists. If loading it returns null, the image
        // stays hidden and no download is tried.
        if (File.Exists(joystickIconUrl))
        {
            Texture2D joystickTexture = GameIconCache.GetGameIconTex(gs.id, joystickIconUrl);
            if (joystickTexture != null)
            {
                RawimgJoytick.texture = joystickTexture;
                RawimgJoytick.gameObject.SetActive(true);
            }
        }
        else
        {
            // 请求摇杆图片服务器
            string imgUrl = gameInfo.image.gamepad2;
            // The image URL falls back from gamepad2 to gamepad3, then to the first introduction
            // image. If all are empty, nothing is downloaded.
            if (string.IsNullOrEmpty(imgUrl))
            {
                if (!string.IsNullOrEmpty(gameInfo.image.gamepad3))
                {
                    imgUrl = gameInfo.image.gamepad3;
                }
                else if (gameInfo.image.introduction != null && gameInfo.image.introduction.Count > 0)
                {
                    imgUrl = gameInfo.image.introduction[0];
                }
            }
            if (!string.IsNullOrEmpty(imgUrl))
            {
                StartCoroutine(DownloadJoystickImage(imgUrl, joystickIconUrl));
            }
        }
    }
    /// <summary>
    /// Coroutine that GETs the image. On success, and only if this object is still active, it
    /// decodes the image, shows it, and saves it as PNG to savePath, where the next enable finds it
    /// through File.Exists. If the object is inactive, the bytes are dropped. Errors are only
    /// logged.
    /// </summary>
    IEnumerator DownloadJoystickImage(string strUrl, string savePath)
    {
        UnityWebRequest request = UnityWebRequest.Get(strUrl);
        UnityEngine.Debug.Log(StringUtils.GetImageDownloadStartMessage() + strUrl);
        yield return request.SendWebRequest();
        if (string.IsNullOrEmpty(request.error))
        {
            byte[] bytes = request.downloadHandler.data;
            if(this.gameObject.activeSelf)
            {
                // 512x512 is only the starting size, because LoadImage resizes the texture to the
                // decoded image.
                Texture2D joystickTexture = new Texture2D(512, 512);
                joystickTexture.LoadImage(bytes);
                RawimgJoytick.texture = joystickTexture;
                RawimgJoytick.gameObject.SetActive(true);

                // Saving
                yield return 0;
                // Encoding and writing happen one frame after the image is first shown.
                byte[] bytesEncoded = joystickTexture.EncodeToPNG();
                File.WriteAllBytes(savePath, bytesEncoded);
                joystickTexture = null;
            }
            yield return 0;
        }
        else
        {
            UnityEngine.Debug.Log(request.error);
        }
    }

    void UpdateDesc(string intro)
    {
        // Replaces each match of the line-break marker pattern in the intro with the line-break
        // string before display.
        Regex regex = new Regex(StringUtils.GetChangeLineMatchStr());
        TextDesc.text = regex.Replace(intro, StringUtils.GetChangeLineStr());
    }

    void UpdateLocalInfo(GameSetting gs)
    {
        // Uses the same empty-key substitution as the help panel. Any label matching the pattern
        // shows the no-need-key text.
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

        // Only the local path sets the preview texture and requests the save file on enable.
        DownloadLocalGamePic();
        DownloadGameSave();
    }

    void OnDisable()
    {
        // Drops the preview texture and stops the timer, so a later enable starts from a clean
        // state.
        RawimgVideo.texture = null;
        ClearTimer();
    }

    private void StartCountdown()
    {
        if(countdownTimerId == 0)
        {
            // Uses float.MaxValue as the run length, so the one-second tick repeats until
            // ClearTimer.
            countdownTimerId = TimerUtils.getInstance().StartTimer(float.MaxValue, null, OnCountdownTick, 1f, 1);
        }
        // Ticks immediately so the time text is filled on enable.
        OnCountdownTick(0);
    }

    private void OnCountdownTick(float dt)
    {
        // Seconds are formatted as on the help panel, for example 3725 gives 1, 2, 5, but this
        // view has no shutdown handling.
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
    }

    private void ClearTimer()
    {
        if(countdownTimerId > 0)
        {
            TimerUtils.getInstance().StopTimer(countdownTimerId);
            countdownTimerId = 0;
        }
    }

    public override string[] interests
    {
        get
        {
            return new string[2] {
                MessageType.MESSAGE_TYPE_GAMEINFO,
                MessageType.MESSAGE_TYPE_RECENTGAMEPLAYLIST
            };
        }
    }

    /// <summary>
    /// Both handlers run whether the current game is cloud or local.
    /// </summary>
    public override void handleMessage(string messageType)
    {
        switch(messageType)
        {
            case MessageType.MESSAGE_TYPE_GAMEINFO:
                DownloadLocalGamePic();
                break;
            case MessageType.MESSAGE_TYPE_RECENTGAMEPLAYLIST:
                DownloadGameSave();
                break;
        }
    }

    /// <summary>
    /// Returns early with no setting, no save record, or a save already downloaded. Otherwise it
    /// hands the record to HttpRequest.
    /// </summary>
    void DownloadGameSave()
    {
        Model.GameSetting gs = CommonModel.Instance.gameSetting;
        if(gs == null)
        {
            return;
        }

        GameSaveName gameSaveName = GameModel.Instance.GetGameSaveInfo(gs.id);
        if(gameSaveName == null)
        {
            return;
        }
        if(gameSaveName.isDownload)
        {
            return;
        }
        HttpRequest.Instance.DownloadSaveFile(gameSaveName);
    }

    void DownloadLocalGamePic()
    {
        // The preview shows the shared video player's texture.
        RawimgVideo.texture = GameVideoPlayer.Instance.Texture;
    }
}
