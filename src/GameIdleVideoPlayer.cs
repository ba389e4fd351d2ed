/*
 * Idle overlay that, while enabled, pauses the main GameVideoPlayer and plays game videos one
 * after another, rotating through the local game settings. When a clip ends it moves on to the
 * next game that has a video file. Disabling the overlay resumes the main player. Frames go to a
 * temporary render texture sized to the clip and shown on a child RawImage.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.Experimental.Rendering;

/// <summary>
/// 无操作空闲一段时间后循环播放游戏视频资源
/// </summary>
public class GameIdleVideoPlayer : ModelMessageCarer
{

    public GameObject GoQrcode;
    public QRCodeGenerator QRCode;

    public Text TextDeviceId;

    VideoPlayer Video;
    RawImage Raw;
    public static GameIdleVideoPlayer Instance { get; private set; }
    public static GameIdleVideoPlayer Ins => Instance; // the lobby's other name

    protected override void Awake()
    {
        base.Awake();
        Instance = this;

        // Needs a VideoPlayer and an Image on this object and a RawImage among its children.
        Video = GetComponent<VideoPlayer>();
        Video.targetTexture = null;
        Video.started += OnStartedHandler;
        Video.loopPointReached += OnEndHandler;
        Raw = GetComponentInChildren<RawImage>();
        this.GetComponent<Image>().enabled = true;
        // Starts hidden; enabling it later runs OnEnable and starts the first clip.
        gameObject.SetActive(false);
    }


    void OnStartedHandler(VideoPlayer source)
    {
        RenderTexture newTexture = null;
        RenderTexture oldTexture = source.targetTexture;

        // A new temporary texture is taken only when none exists or the clip size differs, and the
        // old one is then released. For example, going from a 1920x1080 clip to a 1280x720 one
        // swaps textures, while two 1920x1080 clips share one.
        if (oldTexture == null || (source.width != oldTexture.width) || (source.height != oldTexture.height))
        {
            newTexture = RenderTexture.GetTemporary((int)source.width, (int)source.height, 2, GraphicsFormat.R8G8B8A8_UNorm);
        }

        if (newTexture != null)
        {
            source.targetTexture = newTexture;
            if (oldTexture != null)
            {
                RenderTexture.ReleaseTemporary(oldTexture);
            }
        }
        // Rebinds the RawImage on every start, since the texture may have been replaced above.
        Raw.texture = Video.targetTexture;
    }
    void OnEndHandler(VideoPlayer source)
    {
        UIEventPlayNext();
    }

    public override string[] interests
    {
        get { return new string[] { "GameIdleVideoPlayer" }; }
    }
    public override void handleMessage(string id)
    {
        if (id == "GameIdleVideoPlayer") OnCarerMe();
    }

    private void OnEnable()
    {
        OnCarerMe();

        // Requires GameVideoPlayer.Instance to be set before this overlay is enabled.
        GameVideoPlayer.Instance.PauseVideo();
        UIEventPlayNext();
    }
    private void OnDisable()
    {
        if (GameVideoPlayer.Instance != null)
            //如果介绍页回来后生成了新的实例
            GameVideoPlayer.Instance.PlayVideo();
    }

    void OnCarerMe()
    {

    }

    /// <summary>
    /// Index of the last game setting tried. It persists between calls, so the rotation resumes
    /// where it stopped.
    /// </summary>
    int recordIndex = -1;
    public void UIEventPlayNext()
    {
        // Allows up to 10 steps per call, and skipped games use up steps. If none of the next 10
        // games has a video, the url stays unchanged. For example, with 3 settings and recordIndex
        // 2, the next step wraps to 0.
        int maxTry = 10;
        var disabledGameIds = CommonModel.Instance.DisableGameIds;
        var gameSettings = LocalDataUtil.GetGameSettings();
        if (gameSettings == null || gameSettings.Count == 0)
        {
            Log.Debug("游戏列表为空");
            return;
        }

        while (maxTry > 0)
        {
            maxTry--;
            recordIndex += 1;

            if (recordIndex >= gameSettings.Count || recordIndex < 0) recordIndex = 0;

            var gameSetting = gameSettings[recordIndex];
            if (disabledGameIds != null && disabledGameIds.Contains(gameSetting.id)) continue;

            if (FindVideo(gameSetting.id)) break;
        }
    }

    public int CurPlayGameId { get; private set; }
    /// <summary>
    /// 根据游戏id查找视频并播放
    /// </summary>
    /// <param name="gameId"></param>
    /// <returns></returns>
    bool FindVideo(int gameId)
    {
        var tempFilePath = Path.Combine(GameIconCache.GameRes, string.Format(ConsUtils.PATH_GAME_CONTENT_VIDEO_MP4, gameId));
        // Set before the file check, so it names the last game tried even when that game's video
        // is missing.
        CurPlayGameId = gameId;

        if (Video.targetTexture != null)
        {
            // Clears the previous frame before switching clips.
            ClearRenderTexture(Video.targetTexture);
        }

        if (!File.Exists(tempFilePath))
        {
            Log.Debug("轮播视频文件不存在:" + tempFilePath);
            return false;
        }
        Log.Debug("正在播放视频文件:" + tempFilePath);
        Video.url = ConsUtils.PATH_FILE + tempFilePath;
        return true;

    }

    void ClearRenderTexture(RenderTexture renderTexture)
    {
        // Restores the previously active render texture afterwards so that other rendering is not
        // redirected.
        RenderTexture rt = RenderTexture.active;
        RenderTexture.active = renderTexture;
        GL.Clear(true, true, Color.clear);
        RenderTexture.active = rt;
    }

}
