using UnityEngine;

/// <summary>
/// Message type names sent between model and views; each value equals its constant name, so
/// renaming one changes what listeners match.
/// </summary>
public class ModelMessageType
{
    #region  账号

    /// <summary>
    /// 玩家登录
    /// </summary>
    public const string LOGIN = "LOGIN";
    /// <summary>
    /// 强制退出居游戏界面
    /// </summary>
    public const string FORCE_LOGOUT = "FORCE_LOGOUT";
    /// <summary>
    /// 长链接未连接
    /// </summary>
    public const string SOCKET_UN_CONNECTE = "SOCKET_UN_CONNECTE";
    /// <summary>
    ///  长链接断开连接
    /// </summary>
    public const string SOCKET_DISCONNECTE = "SOCKET_DISCONNECTE";
    /// <summary>
    /// 长链接已连接
    /// </summary>
    public const string SOCKET_CONNECTED = "SOCKET_CONNECTED";
    /// <summary>
    /// 用户重连
    /// </summary>
    public const string USER_RECONNECTE = "USER_RECONNECTE";

    #endregion 账号

    #region 系统设置

    /// <summary>
    /// 进入全屏
    /// </summary>
    public const string FULLSCREEN_ENTER = "FULLSCREEN_ENTER";
    /// <summary>
    /// 退出全屏
    /// </summary>
    public const string FULLSCREEN_EXIT = "FULLSCREEN_EXIT";

    #endregion 系统设置

    #region 游戏相关

    /// <summary>
    /// 游戏分数更新
    /// </summary>
    public const string GAME_SCORE_UPDATE = "GAME_SCORE_UPDATE";

    /// <summary>
    /// 游戏左边计分更新
    /// </summary>
    public const string GAME_SCORE_LEFT_SIDE_UPDATE = "GAME_SCORE_LEFT_SIDE_UPDATE";

    /// <summary>
    /// 游戏右边计分更新
    /// </summary>		
    public const string GAME_SCORE_RIGHT_SIDE_UPDATE = "GAME_SCORE_RIGHT_SIDE_UPDATE";

    /// <summary>
    /// 游戏选择
    /// </summary>
    public const string GAME_SELECT = "GAME_SELECT";

    /// <summary>
    /// BOSS Hp更新
    /// </summary>
    public const string GAME_BOSS_HP_UPDATE = "GAME_BOSS_HP_UPDATE";

    /// <summary>
    /// BOSS离场
    /// </summary>
    public const string GAME_BOSS_LEAVE = "GAME_BOSS_LEAVE";

    /// <summary>
    ///  BOSS来临
    /// </summary>
    public const string GAME_BOSS_COMING = "GAME_BOSS_COMING";

    /// <summary>
    /// 游戏开始
    /// </summary>
    public const string GAME_START = "GAME_START";

    /// <summary>
    /// 游戏结束
    /// </summary>
    public const string GAME_OVER = "GAME_OVER";

    /// <summary>
    /// 游戏结果
    /// </summary>
    public const string GAME_RESULT = "GAME_RESULT";

    /// <summary>
    /// 游戏指标
    /// </summary>
    public const string GAME_STATICS = "GAME_STATICS";

    /// <summary>
    /// 游戏失败
    /// </summary>
    public const string GAME_FAIL = "GAME_FAIL";

    /// <summary>
    /// 游戏中退出
    /// </summary>
    public const string GAME_TEST_QUIT = "GAME_TEST_QUIT";

    /// <summary>
    /// 游戏中单次连击
    /// </summary>
    public const string GAME_COMBO_HIT = "GAME_COMBO_HIT";

    /// <summary>
    /// 游戏中爆炸弹个数
    /// </summary>
    public const string GAME_COMBO_BOMB = "GAME_COMBO_BOMB";

    /// <summary>
    /// 游戏设置之自动设置更新
    /// </summary>
    public const string GAME_AUTO_UPDATE = "GAME_AUTO_UPDATE";

    /// <summary>
    /// 游戏设置之游戏模式设置更新
    /// </summary>
    public const string GAME_MODE_UPDATE = "GAME_MODE_UPDATE";

    /// <summary>
    /// 游戏设置之老虎机礼物图标自动显示与掉落更新
    /// </summary>
    public const string GAME_AUTO_LOOP_GIFT_FISH_ICON_VISIBLE = "GAME_AUTO_LOOP_GIFT_FISH_ICON_VISIBLE";

    /// <summary>
    /// 游戏设置之游戏授权更新
    /// </summary>
    public const string GAME_LICENSE_VIRIFY = "GAME_LICENSE_VIRIFY";

    /// <summary>
    /// 游戏垃圾回收
    /// </summary>
    public const string GAME_GC = "GAME_GC";

    /// <summary>
    /// 游戏声音调整
    /// </summary>
    public const string GAME_VOLUMN_CHANGE = "GAME_VOLUMN_CHANGE";

    /// <summary>
    /// 游戏参数调整
    /// </summary>
    public const string GAME_SETTING_ADJUST_UPDATE = "GAME_SETTING_ADJUST_UPDATE";
    #endregion 游戏相关

    #region 串口相关

    /// <summary>
    /// 串口按下
    /// </summary>
    public const string SERIAL_PORT_KEY_DOWN = "SERIAL_PORT_KEY_DOWN";

    /// <summary>
    /// 串口弹起
    /// </summary>
    public const string SERIAL_PORT_KEY_UP = "SERIAL_PORT_KEY_UP";

    /// <summary>
    /// 串口按键刷新
    /// </summary>
    public const string SERIAL_PORT_ALL_KEY_REFRESH = "SERIAL_PORT_ALL_KEY_REFRESH";

    /// <summary>
    /// 串口按压
    /// </summary>
    public const string SERIAL_PORT_KEY_PRESS = "SERIAL_PORT_KEY_PRESS";

    /// <summary>
    /// 串口投币1
    /// </summary>
    public const string SERIAL_PORT_PAY_COIN_1 = "SERIAL_PORT_PAY_COIN_1";

    /// <summary>
    /// 串口投币2
    /// </summary>
    public const string SERIAL_PORT_PAY_COIN_2 = "SERIAL_PORT_PAY_COIN_2";

    #endregion 串口相关

    #region 客户端相关

    /// <summary>
    /// 投币更新（投币+充值）
    /// </summary>
    public const string PAY_COIN_UPDATE = "PAY_COIN_UPDATE";

    /// <summary>
    /// 服务端设置的语言改变
    /// </summary>
    public const string LANGUAGE_UPDATE = "LANGUAGE_UPDATE";

    /// <summary>
    /// 对战更新
    /// </summary>
    public const string ROUND_VS_UPDATE = "ROUND_VS_UPDATE";

    /// <summary>
    /// 轮次游戏开始
    /// </summary>
    public const string ROUND_GAME_START = "ROUND_GAME_START";

    /// <summary>
    /// bull进球换飞机门票礼物
    /// </summary> 
    public const string BULL_GOAL_UPDATE = "BULL_GOAL_UPDATE";

    /// <summary>
    /// 左边座位投币
    /// </summary>
    public const string LEFT_PAY_COIN = "LEFT_PAY_COIN";

    /// <summary>
    /// 右边座位投币
    /// </summary>
    public const string Right_PAY_COIN = "Right_PAY_COIN";

    /// <summary>
    /// 游戏空闲
    /// </summary>
    public const string GAME_IDLE = "GAME_IDLE";

    /// <summary>
    /// 游戏激活
    /// </summary>
    public const string GAME_ACTIVE = "GAME_ACTIVE";

    /// <summary>
    /// 游戏设置打开
    /// </summary>
    public const string GAME_SETTING_OPEN = "GAME_SETTING_OPEN";

    /// <summary>
    /// 游戏设置关闭
    /// </summary>
    public const string GAME_SETTING_CLOSE = "GAME_SETTING_CLOSE";

    /// <summary>
    /// 关闭游戏
    /// </summary>
    public const string CLOSE_GAME = "CLOSE_GAME";

    /// <summary>
    /// qrcode link更新
    /// </summary>
    public const string QRCODE_URL_UPDATE = "QRCODE_URL_UPDATE";

    /// <summary>
    /// 设备id更新
    /// </summary>
    public const string DEVICE_ID_UPDATE = "DEVICE_ID_UPDATE";

    /// <summary>
    /// 设备绑定请求
    /// </summary>
    public const string DEVICE_BIND_REQUEST = "DEVICE_BIND_REQUEST";

    /// <summary>
    /// qrcode在线状态更新
    /// </summary>
    public const string QRCODE_ONLINE_STATE_UPDATE = "QRCODE_ONLINE_STATE_UPDATE";


    /// <summary>
    /// 用户信息更新
    /// </summary>
    public const string USER_INFO_UPDATE = "USER_INFO_UPDATE";

    /// <summary>
    /// 用户头像加载完成
    /// </summary>
    public const string USER_HEAD_LOADED = "USER_HEAD_LOADED";

    /// <summary>
    /// 用户增加时间
    /// </summary>
    public const string USER_ADD_TIME = "USER_ADD_TIME";

    /// <summary>
    /// 用户消费时间
    /// </summary>
    public const string USER_COST_TIME = "USER_COST_TIME";

    /// <summary>
    /// 用户退出游戏
    /// </summary>
    public const string USER_LOGOUT = "USER_LOGOUT";
    /// <summary>
    /// 用户退出游戏事件
    /// </summary>
    public const string USER_LOGOUT_BEFORE = "USER_LOGOUT_BEFORE";
    /// <summary>
    /// help文字展示模式更新
    /// </summary>
    public const string HELP_MODE_UPDATE = "HELP_MODE_UPDATE";

    /// <summary>
    /// 续费状态更新
    /// </summary>
    public const string RENEW_STATE_UPDATE = "RENEW_STATE_UPDATE";

    /// <summary>
    /// 创建视频之后
    /// </summary>
    public const string VIDEO_PLAYER_START = "VIDEO_PLAYER_START";

    /// <summary>
    /// 座位状态更新
    /// </summary>
    public const string SEAT_STATE_UPDATE = "SEAT_STATE_UPDATE";

    /// <summary>
    /// 用户退出倒计时更新
    /// </summary>
    public const string USER_LOGOUT_COUNTDOWN_UPDATE = "USER_LOGOUT_COUNTDOWN_UPDATE";

    /// <summary>
    /// 自动升级状态更新
    /// </summary>
    public const string AUTO_UPDATE_STATE = "AUTO_UPDATE_STATE";

    /// <summary>
    /// 游戏下载状态更新
    /// </summary>
    public const string CLOUD_GAME_UPDATE_STATE = "CLOUD_GAME_UPDATE_STATE";

    /// <summary>
    /// 游戏保存列表更改
    /// </summary>
    public const string GAME_SAVE_LIST_UPDATE = "GAME_SAVE_LIST_UPDATE";

    /// <summary>
    /// 游戏删除
    /// </summary>
    public const string DELETE_GAME = "DELETE_GAME";

    /// <summary>
    /// 游戏增加
    /// </summary>
    public const string ADD_GAME = "ADD_GAME";

    /// <summary>
    /// 游戏隐藏
    /// </summary>
    public const string HIDE_GAME = "HIDE_GAME";

    /// <summary>
    /// 游戏视频背景是否支持播放
    /// </summary>
    public const string BG_VIDEO_PLAYABLE = "BG_VIDEO_PLAYABLE";

    #endregion 客户端相关

    #region 公共模型

    public const string ADD = "ADD";
    public const string ADD_CHANGE_FIRST = "ADD_CHANGE_FIRST";
    public const string ADD_CHARGE = "ADD_CHARGE";
    public const string ADD_FREE = "ADD_FREE";
    public const string CHANGE = "CHANGE";
    public const string CHANGE_AVATAR_TEXTURE = "CHANGE_AVATAR_TEXTURE";
    public const string CHANGE_COIN = "CHANGE_COIN";
    public const string CHANGE_CURRENT_GAME = "CHANGE_CURRENT_GAME";
    public const string CHANGE_CUSTOM_ADULT_VERIFY_URL = "CHANGE_CUSTOM_ADULT_VERIFY_URL";
    public const string CHANGE_GAME_TIME = "CHANGE_GAME_TIME";
    public const string CHANGE_GAME_TIME_CHANGED = "CHANGE_GAME_TIME_CHANGED";
    public const string CHANGE_GAME_TYPE = "CHANGE_GAME_TYPE";
    public const string CHANGE_GAME_VERSION = "CHANGE_GAME_VERSION";
    public const string CHANGE_NOT_CREATE_FISH = "CHANGE_NOT_CREATE_FISH";
    public const string CHANGE_USER_INFO = "CHANGE_USER_INFO";
    public const string CLOSE = "CLOSE";
    public const string ENTER_MATCH = "ENTER_MATCH";
    public const string EXIT_ROOM = "EXIT_ROOM";
    public const string FORCE = "FORCE";
    public const string HELP = "HELP";
    public const string LOGO = "LOGO";
    public const string OPEN = "OPEN";
    public const string START_EXIT = "START_EXIT";
    public const string TABLE_LOAD_FINISH = "TABLE_LOAD_FINISH";
    public const string UPDATE_DONT_SHOW_TARGETS = "UPDATE_DONT_SHOW_TARGETS";
    public const string UPDATE_ENTER_PLAYERS = "UPDATE_ENTER_PLAYERS";
    public const string UPDATE_GAME_SETTING = "UPDATE_GAME_SETTING";
    public const string UPDATE_HELP_MODE = "UPDATE_HELP_MODE";
    public const string UPDATE_USER_CONTRIBUTE = "UPDATE_USER_CONTRIBUTE";


    #endregion 公共模型

    #region 大厅

    // The lobby's names; where a model already announces the same change, the lobby's key is that key.
    public const string ExitGame = CLOSE_GAME;
    public const string GameUseLog = "GameUseLog";
    public const string HourTipState = "HourTipState";
    public const string PlayerAvatar = CHANGE_AVATAR_TEXTURE;
    public const string PlayerLogin = CHANGE_GAME_TIME;
    public const string PlayerLogout = USER_LOGOUT;
    public const string ServerFreeChanged = "ServerFreeChanged";
    public const string UpdateDevId = "UpdateDevId";
    public const string UpdateGameStatus = "UpdateGameStatus";
    public const string UpdateJoinMoreGame = "UpdateJoinMoreGame";
    public const string UpdateLogoutCountdown = "UpdateLogoutCountdown";
    public const string UpdateOfflineState = "UpdateOfflineState";
    public const string UpdateQrCode = "UpdateQrCode";
    public const string UpdateQrcodUrl = "UpdateQrcodUrl";
    public const string UpdateRemainTime = ADD_CHARGE;
    public const string UpdateResources = "UpdateResources";
    public const string UpdateServiceVideo = "UpdateServiceVideo";
    public const string UpdateSystemStatus = "UpdateSystemStatus";
    public const string MESSAGE_TYPE_GAMEINFO = UPDATE_GAME_SETTING;
    public const string MESSAGE_TYPE_RECENTGAMEPLAYLIST = CHANGE_GAME_TYPE;
    public const string MESSAGE_TYPE_SHUTDOWN_CHANGE = HourTipState;
    public const string MESSAGE_TYPE_VERSION_CODE = CHANGE_GAME_VERSION;

    #endregion 大厅
}
