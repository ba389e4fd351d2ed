using UnityEngine;

/// <summary>
/// Keys for values stored in PlayerPrefs; changing a value orphans settings already saved under it.
/// </summary>
public class PlayerRefType
{
    /// <summary>
    /// 玩家账号
    /// </summary>
	public const string ACOUNT = "ACOUNT";
    /// <summary>
    /// 音乐开关
    /// </summary>
	public const string MUSIC = "MUSIC";
    /// <summary>
    /// 音效开关
    /// </summary>
	public const string SOUND = "SOUND";
    /// <summary>
    /// 音乐音量
    /// </summary>
    public const string MUSIC_VOLUMN = "MUSIC_VOLUMN";
    /// <summary>
    /// 音效音量
    /// </summary>
    public const string SOUND_VOLUMN = "SOUND_VOLUMN";
    /// <summary>
    /// 震动开关
    /// </summary>
	public const string VIBRATOR = "VIBRATOR";

    /// <summary>
    /// 游戏模式
    /// </summary>
    public const string GAMEMODE = "GAMEMODE";
    /// <summary>
    /// 游戏声音大小
    /// </summary>
    public const string GAME_VOLUMN = "GAME_VOLUMN";

    /// <summary>
    /// 自动出老虎机的礼物
    /// </summary>
    public const string AUTO_LOOP_GIFT_FISH = "AUTO_LOOP_GIFT_FISH";

    /// <summary>
    /// 授权key
    /// </summary>
    public const string LICENSE_KEY = "LICENSE_KEY";

    /// <summary>
    /// 检查授权是否过期
    /// </summary>
    public const string LICENSE_ACTIVE = "LICENSE_ACTIVE";

    /// <summary>
    /// 备用url
    /// </summary>
    public const string BACK_UP_URL = "BACK_UP_URL";

    /// <summary>
    /// 自动检测升级
    /// </summary>
    public const string AUTO_CHECK_UPDATE = "AUTO_CHECK_UPDATE";

    /// <summary>
    /// 网页语言版本
    /// </summary>
    public const string LANG = "LANG";

    /// <summary>
    /// 机器关机时间
    /// </summary>
    public const string SHUTDOWN_TIME = "SHUTDOWN_TIME";

    /// <summary>
    /// 币换算的money
    /// </summary>
    public const string COIN_VALUE = "COIN_VALUE";

    /// <summary>
    /// 无效的game 包, 无法启动, 需重新下载
    /// </summary>
    public const string INVALID_IDS = "INVALID_IDS";

    /// <summary>
    /// 隐藏的游戏ids
    /// </summary>
    public const string HIDE_IDS = "HIDE_IDS";

    /// <summary>
    /// 客户端上报版本
    /// </summary>
    public const string REPORT_VERSION = "REPORT_VERSION";

    /// <summary>
    /// 设备id
    /// </summary>
    public const string DEVICE_ID = "DEVICE_ID";

    /// <summary>
    /// 下载中的游戏id
    /// </summary>
    public const string DOWNLOADING_GAME_ID = "DOWNLOADING_GAME_ID";

    /// <summary>
    /// 已下载游戏的id
    /// </summary>
    public const string DOWNLOADED_GAMES = "DOWNLOADED_GAMES";

    /// <summary>
    /// 游戏列表刷新状态
    /// </summary>
    public const string GAME_LIST_DIRTY = "GAME_LIST_DIRTY";

    /// <summary>
    /// 支付类型
    /// </summary>
    public const string PAY_TYPE = "PAY_TYPE";

    /// <summary>
    /// 维摩诘玩家token
    /// </summary>
    public const string WEIMAQI_PLAYER_KEY = "WEIMAQI_PLAYER_KEY";

    /// <summary>
    /// 广告请求时间
    /// </summary>
    public const string REQUEST_AD_TIME = "REQUEST_AD_TIME";

    /// <summary>
    /// 上次用户贡献id
    /// </summary>
    public const string LAST_USER_CONTRIBUTE_IDS = "LAST_USER_CONTRIBUTE_IDS";

    /// <summary>
    /// 游戏id列表待上报
    /// </summary>
    public const string NEED_SEND_GAME_ID_LIST = "NEED_SEND_GAME_ID_LIST";

    /// <summary>
    /// 本机MAC地址
    /// </summary>
    public const string MAC_ADDRESS = "MAC_ADDRESS";

    /// <summary>
    /// 已上报的版本
    /// </summary>
    public const string UPLOADED_VERSION = "UPLOADED_VERSION";

    /// <summary>
    /// 已启动未关闭的游戏
    /// </summary>
    public const string CURRENT_GAME_ID = "CURRENT_GAME_ID";
}
