/*
 * One entry in a game list. It shows a game's name, cached icon and four flag badges. While
 * selected, it asks the shared GameVideoPlayer to play that game's video and shows the video
 * texture once the player reports that this game's clip started.
 */
using UnityEngine;
using lo;
using UnityEngine.UI;
using UnityEngine.Video;

public class GameItem : MonoBase
{
    public Transform tFlag;
    public RawImage RawimgVideo;
    public RawImage RawimgIcon;

    public GameObject GoSelected;
    public Text TextName;

    private GameObject go_double;
    private GameObject go_save;
    private GameObject go_update;
    private GameObject go_myGame;

    public GameSetting GameSetting { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        GoSelected.SetActive(false);
        // Badges are found by position, so tFlag needs at least four children in this order:
        // two-player, save, new, my game.
        go_double = tFlag.GetChild(0).gameObject;
        go_save = tFlag.GetChild(1).gameObject;
        go_update = tFlag.GetChild(2).gameObject;
        go_myGame = tFlag.GetChild(3).gameObject;
    }

    void Start()
    {
    }

    /// <summary>
    /// 初始化游戏选项卡
    /// </summary>
    /// <param name="setting">游戏选项卡参数</param>
    public void InitGameItem(GameSetting setting)
    {
        this.GameSetting = setting;
        TextName.text = setting.name;
        RawimgIcon.texture = GameIconCache.GetGameIconTex(setting.id);

        go_update.SetActive(setting.isNewGame);//是否最新
        go_save.SetActive(!string.IsNullOrEmpty(setting.gameData));//有存档
        go_double.SetActive(setting.doubleplayer);//双机
        go_myGame.SetActive(CommonModel.Instance.IsMyGames(setting.id)); //我的游戏
    }

    bool isSelected;
    /// <summary>
    /// 游戏选项卡是否选中
    /// </summary>
    public bool IsSelected
    {
        get => isSelected;
        set
        {
            // Setting the same value does nothing, so playback is not restarted.
            if (isSelected == value) return;
            isSelected = value;
            GoSelected.SetActive(value);
            // The handler is always removed first, so each item holds at most one subscription
            // whatever order the changes come in.
            GameVideoPlayer.Instance.OnGameVideoStarted -= OnGameVideoStarted;
            if (value)
            {
                GameVideoPlayer.Instance.OnGameVideoStarted += OnGameVideoStarted;

                // If the game has no video file, the player returns false and the started event
                // never fires for it, so the video image stays hidden.
                GameVideoPlayer.Instance.PlayVideo(GameSetting.id);
            }
            else
            {
                RawimgVideo.texture = null;
                RawimgVideo.gameObject.SetActive(false);
            }
        }
    }

    private void OnDisable()
    {
        RawimgVideo.texture = null;
        RawimgVideo.gameObject.SetActive(false);
        // Unsubscribing here stops a hidden item from reacting to later start events.
        GameVideoPlayer.Instance.OnGameVideoStarted -= OnGameVideoStarted;
    }

    void OnGameVideoStarted(int id)
    {
        // The started event reaches every subscribed item, and this id check shows the texture
        // only on the item whose game started.
        if (GameSetting == null || GameSetting.id != id) return;
        RawimgVideo.texture = GameVideoPlayer.Instance.Texture;
        RawimgVideo.gameObject.SetActive(true);
    }
}
