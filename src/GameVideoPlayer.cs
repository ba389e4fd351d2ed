/*
 * Single shared player for game preview videos. PlayVideo(int) points the VideoPlayer at a game's
 * local video file. When playback starts, a render texture sized to the clip is ensured and
 * subscribers are told which game id started, and the end of a clip is reported the same way.
 * Other components read Texture to show frames and can pause or resume playback.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.Experimental.Rendering;

/// <summary>
/// 游戏视频播放器
/// </summary>
public class GameVideoPlayer : MonoBehaviour
{

    VideoPlayer videoPlayer;
    public static GameVideoPlayer Instance { get; private set; }
    private void Awake()
    {
        Instance = this;

        videoPlayer = GetComponent<VideoPlayer>();
        videoPlayer.targetTexture = null;
        videoPlayer.started += OnStartedHandler;
        videoPlayer.loopPointReached += OnEndHandler;
    }

    void OnStartedHandler(VideoPlayer source)
    {
        RenderTexture newTexture = null;
        RenderTexture oldTexture = source.targetTexture;

        // A new temporary texture is taken only when none exists or the clip size differs, and the
        // old one is then released.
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

        // Raised after the texture is in place, so handlers that read Texture get the current one.
        OnGameVideoStarted?.Invoke(playingGameId);
        CommonModel.Instance.SetRestartGameSign("游戏视频正在播放中...");
    }
    void OnEndHandler(VideoPlayer source)
    {
        OnGameVideoEnded?.Invoke(playingGameId);
    }
    public GameVideoState OnGameVideoStarted;
    public GameVideoState OnGameVideoEnded;
    /// <summary>
    /// Game id of the last clip that was successfully requested; both events report it.
    /// </summary>
    int playingGameId;

    /// <summary>
    /// 播放指定游戏的视频
    /// </summary>
    /// <param name="gameId">游戏ID</param>
    public bool PlayVideo(int gameId)
    {
        var tempFilePath = Path.Combine(GameIconCache.GameRes, string.Format(ConsUtils.PATH_GAME_CONTENT_VIDEO_MP4, gameId));
        // A missing file returns false before any state changes, so the current clip and
        // playingGameId are kept.
        if (!File.Exists(tempFilePath))
        {
            Log.Debug("轮播视频文件不存在:" + tempFilePath);
            return false;
        }

        if (videoPlayer.targetTexture != null)
        {
            ClearRenderTexture(videoPlayer.targetTexture);
        }

        playingGameId = gameId;
        videoPlayer.url = ConsUtils.PATH_FILE + tempFilePath;

        return true;
    }
    public RenderTexture Texture
    {
        get { return videoPlayer.targetTexture; }
    }
    public void PauseVideo()
    {
        videoPlayer.Pause();
    }
    public void PlayVideo()
    {
        // Resumes only a paused player; one that is stopped or already playing is left alone.
        if (videoPlayer.isPaused)
        {
            videoPlayer.Play();
        }
    }

    void ClearRenderTexture(RenderTexture renderTexture)
    {
        RenderTexture rt = RenderTexture.active;
        RenderTexture.active = renderTexture;
        GL.Clear(true, true, Color.clear);
        RenderTexture.active = rt;
    }
}

