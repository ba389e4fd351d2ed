/*
 * Runs the game-selection screen of a kiosk-style launcher. It builds category toggles and a grid
 * of game items from local and cloud game settings, moves a selection with keypad, axes, mouse and
 * clicks, and starts the chosen game either as a local process or through a cloud-game launcher
 * executable. A one-second repeating timer drives CountdownUpdate, which refreshes remaining time,
 * clock, logout countdown and shutdown warnings and pulls the main window back to the front.
 * Update counts idle time, reports play time and reads input only while no game runs. Game state
 * is shared through _isInGame, _gameProcess and CommonModel.Ins.gameSetting: EnterGame stores a
 * setting and shows GameInfo, a second confirm calls ShowGameInfo to launch, and CloseGame undoes
 * all of it. A timed overlay coroutine shows GameHelp above a running game in help, renew or
 * shutdown mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using common;
using lo;
using module.serialport;
using Debug = UnityEngine.Debug;
using Process = System.Diagnostics.Process;
using MsgNames = ModelMessageType;

/// <summary>
/// 游戏列表界面
/// </summary>
public class UIGameCenter : ModelMessageCarer, IPointerClickHandler
{
    /// <summary>
    /// 空闲状态播放的游戏视频背景
    /// </summary>
    public VideoPlayer VideoBg;

    /// <summary>
    /// 云游戏环境状态显示
    /// </summary>
    public Text TextCloudGameStatus;

    /// <summary>
    /// 客服图片
    /// </summary>
    public RawImage RawimageContact;

    /// <summary>
    /// 客服微信号
    /// </summary>
    public Text TextService;


    /// <summary>
    /// 日期
    /// </summary>
    public Text TextDate;

    /// <summary>
    /// 系统时间
    /// </summary>
    public Text TextSystemTime;

    /// <summary>
    /// 游戏信息面板
    /// </summary>
    public GameObject GameInfo;

    /// <summary>
    /// Activated when a game process is started and deactivated in CloseGame; while it is active,
    /// play-time reporting, the in-game time reminder, shutdown overlay and help hook are held
    /// back.
    /// </summary>
    public GameObject GameLoading;

    /// <summary>
    /// Overlay panel shown above a running game by IE_ShowHelpInGame and hidden again when that
    /// coroutine's span ends or HideGameHelpView runs.
    /// </summary>
    public GameObject GameHelp;

    /// <summary>
    /// Panel switched on by CheckShutdownTime inside the last five minutes before shutdown when no
    /// game is in front.
    /// </summary>
    public GameObject GameShutdown;

    /// <summary>
    /// 版本号
    /// </summary>
    public Text TextVersion;

    /// <summary>
    /// 连接状态
    /// </summary>
    public Text TextStatus;

    /// <summary>
    /// 登出倒计时
    /// </summary>
    public Text TextLogoutCountdown;

    /// <summary>
    /// 离线显示面板
    /// </summary>
    public GameObject GoOffline;

    /// <summary>
    /// 设备ID
    /// </summary>
    public Text TextDeviceId;

    /// <summary>
    /// 测试-增加时长
    /// </summary>
    public Button BtnTestAddTime;

    /// <summary>
    /// Only shown in the debug environment; clicking it starts a test update and disables the
    /// button so it can't be pressed twice.
    /// </summary>
    public Button BtnTestUpdate;

    /// <summary>
    /// 玩家头像
    /// </summary>
    public RawImage RawimageHead;


    /// <summary>
    /// 游戏列表宫格
    /// </summary>
    public ScrollRect ScrollViewList;

    /// <summary>
    /// 游戏列表项
    /// </summary>
    public GameItem[] GameItems;

    /// <summary>
    /// 剩余时长
    /// </summary>
    public Text TextRemainsTime;

    /// <summary>
    /// 二维码
    /// </summary>
    public QRCodeGenerator QrCode;

    /// <summary>
    /// 已登录面板
    /// </summary>
    public GameObject GoPlayerInfo;

    /// <summary>
    /// 玩家昵称
    /// </summary>
    public Text TextPlayerName;

    /// <summary>
    /// 未登录时登录提示语
    /// </summary>
    public GameObject GoLoginTip;

    /// <summary>
    /// Its parent holds the category toggles; LoadGameTypes reuses that parent's existing children
    /// by index.
    /// </summary>
    public Toggle ToggleRecomment;

    /// <summary>
    /// Template cloned by LoadGameTypes when the parent has fewer children than there are category
    /// names.
    /// </summary>
    public Toggle ToggleOther;

    /// <summary>
    /// 宫格布局组件
    /// </summary>
    private GridLayoutGroup _grildLayout;

    /// <summary>
    /// 游戏项列表
    /// </summary>
    private List<GameItem> _itemList;


    /// <summary>
    /// Position in this list equals the game type value; each toggle is also named with that index
    /// so ClickBtnGameType can parse it back.
    /// </summary>
    private List<Toggle> _toggleList = new List<Toggle>();

    //当前选择的游戏类型，0为全部游戏
    private int _gameType;

    private float _startTime;
    /// <summary>
    /// Handle of this application's window, found by product name in Awake or, failing that, the
    /// active window; CountdownUpdate re-activates it when another window takes focus outside a
    /// game.
    /// </summary>
    private IntPtr _mainWindow;
    /// <summary>
    /// Starts at 50 instead of 0, so the first minute-level work in CountdownUpdate (shutdown
    /// check, cloud manager check) runs after 10 timer ticks rather than 60.
    /// </summary>
    private int _minuteRefreshTick = Mathf.Max(0, 50);

    //倒计时定时器
    private int _countdownTimerId;

    /// <summary>
    /// Indexed by the integer value of DayOfWeek, where Sunday is 0, matching this array's order.
    /// </summary>
    private string[] _weeksEn =
        { "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };

    private string[] _weeksCn = { "周日", "周一", "周二", "周三", "周四", "周五", "周六" };

    //检测活动窗口的轮数
    private const int CheckCountdownRounds = 10;
    /// <summary>
    /// Counts timer ticks; on every CheckCountdownRounds-th tick the main-window focus check runs
    /// and the counter restarts.
    /// </summary>
    private int _windowCheckTick;

    //游戏类型名称
    private string[] _gameTypeStr;

    /// <summary>
    /// Also used for the 3-minute idle limits (3 * 60 s) and for splitting seconds into hours,
    /// minutes and seconds.
    /// </summary>
    private const int MinuteSeconds = 60;

    /// <summary>
    /// Starts at 0, so an unforced prompt within the first 3 s after startup is dropped by
    /// PlayBusyPrompt.
    /// </summary>
    private float _lastBusyPromptTime;

    /// <summary>
    /// Index into both _gameList and _itemList; UpdateSelection clamps it to the list range.
    /// </summary>
    private int _selectIndex;

    /// <summary>
    /// The filtered list last built by UpdateItems; entry i is shown by _itemList[i].
    /// </summary>
    private List<GameSetting> _gameList;

    /// <summary>
    /// Throttles ScreenHelper.TrySetActiveWindow in Update to at most one call per 0.5 s.
    /// </summary>
    private float _lastActiveWindowTime;

    /// <summary>
    /// Seconds spent without a logged-in user outside a game; at 180 s Update opens the idle video.
    /// Selection changes, logins and closing the idle video reset it.
    /// </summary>
    private float _noPlayerIdleTime;

    /// <summary>
    /// Seconds a logged-in user with a positive saveTime spends outside a game; at 180 s Update
    /// requests OrderCanceled. Selection changes and remaining-time updates reset it.
    /// </summary>
    private float _playerIdleTime;

    /// <summary>
    /// Seconds during which Update skips AppShortcutKey; CloseGame sets it to 0.5 so the key press
    /// that ended a game doesn't also act on the list.
    /// </summary>
    private float lockChangeSelect;

    /// <summary>
    /// Time of the last forwarded mouse-wheel step, used to limit forwarding to one step per 0.1 s.
    /// </summary>
    private float _lastMouseTime;

    /// <summary>
    /// Minimum seconds between two selection moves on the same axis while the stick or key is held.
    /// </summary>
    private readonly float repeatTime = 0.35f;

    /// <summary>
    /// Dead zone: axis values with a magnitude below 0.2 move nothing.
    /// </summary>
    private readonly float moveChange = 0.2f;

    /// <summary>
    /// Separate timestamps for the vertical and horizontal handlers, so each axis repeats on its
    /// own schedule.
    /// </summary>
    private float _lastMoveTime;

    private float _lastMoveRightTime;

    /// <summary>
    /// Time.time at game start; the in-game time reminder waits until the game's configured time
    /// plus 10 s has passed since this.
    /// </summary>
    private float _enterGametime;

    /// <summary>
    /// The running game process, or null when none; CloseGame and OnApplicationQuit kill it if it
    /// is still alive.
    /// </summary>
    private Process _gameProcess;

    /// <summary>
    /// Set at local game start when the game's id is a key of _gameLaunchNoUac; makes
    /// UpdateGameViewLoop run ShowCorrectWindow up to three times.
    /// </summary>
    private bool _launch4J;

    /// <summary>
    /// Only the keys are read, through ContainsKey; the string values are not used by this class.
    /// </summary>
    private Dictionary<int, string> _gameLaunchNoUac = new Dictionary<int, string>
    {
        { 1109, string.Empty },
        { 1114, string.Empty }
    };

    /// <summary>
    /// How long the overlay stays up, in real-time seconds from _enterHelpTime: 0.5 for help, 60
    /// for renew, 15 for shutdown.
    /// </summary>
    private float _helpCountdownTime;

    /// <summary>
    /// The overlay loop reads this each frame, so setting it again while the overlay is visible
    /// moves the end of the running span.
    /// </summary>
    private float _enterHelpTime;

    /// <summary>
    /// True while IE_ShowHelpInGame is running; callers only start a new coroutine when it is
    /// false.
    /// </summary>
    private bool _gameHelpView;

    /// <summary>
    /// Kept so HideGameHelpView can stop the overlay coroutine early.
    /// </summary>
    private Coroutine _ieShowHelpInGame;

    /// <summary>
    /// Index i of the name array becomes toggle i and game type i in LoadGameTypes and UpdateItems.
    /// </summary>
    public UIGameCenter()
    {
        _gameTypeStr = new[] { "其它游戏", "休闲游戏", "计划游戏", "益智游戏", "动作游戏", "格斗游戏", "竞技游戏" };
    }

    protected override void Awake()
    {
        base.Awake();
        _startTime = Time.time;

        // _itemList starts as a copy of the inspector items and grows with clones in UpdateItems;
        // it must exist before Start calls UpdateItems.
        _itemList = new List<GameItem>(GameItems);

        _grildLayout = ScrollViewList.content.GetComponent<GridLayoutGroup>();
        LocalDataUtil.InitResourcesVersion();
        UpdateGoLoginState();
        // The literal command-line argument test switches on the debug environment and its test
        // buttons.
        if (Array.IndexOf(Environment.GetCommandLineArgs(), "test") > -1)
        {
            DebugEnv();
        }

        // Windows lookup by title; when it fails, the window active during Awake is taken as the
        // main window.
        _mainWindow = ScreenHelper.FindWindowByName(Application.productName);
        Log.Ins.Info("MainWindow = " + _mainWindow);
        Log.Ins.Info("ActiveWindow = " + ScreenHelper.GetActiveWindow());
        if (_mainWindow == IntPtr.Zero)
        {
            _mainWindow = ScreenHelper.GetActiveWindow();
        }

        // Runs the cloud game manager check through TimerUtils a few seconds after start-up, in
        // addition to the once-a-minute check in CountdownUpdate.
        TimerUtils.getInstance().StartTimer(3f, DelayLaunchCloudGameManager, null, 1f, 1);
    }

    /// <summary>
    /// Enables CommonModel debug mode and shows both test buttons with their own click handlers.
    /// </summary>
    private void DebugEnv()
    {
        CommonModel.Ins.isDebug = true;
        BtnTestAddTime.gameObject.SetActive(true);
        BtnTestAddTime.onClick.AddListener(() => { HttpRequest.Ins.BuyGameTime(120); });
        BtnTestUpdate.gameObject.SetActive(true);
        BtnTestUpdate.onClick.AddListener(() =>
        {
            CheckUpdate.Instance.UpdateGame(UpdateMode.testUpdate, null);
            BtnTestUpdate.interactable = false;
        });
    }


    // Start is called before the first frame update
    void Start()
    {
        // The SSE component gets its own GameObject, created only when HttpRequest is set to use
        // SSE.
        if (HttpRequest.Ins.UseSSE)
        {
            var sse = new GameObject("SSE");
            sse.AddComponent<SSERequest>();
        }

        TextVersion.text = string.Format("v{0}", UpdateUtil.Version);
        TextDeviceId.text = "";
        TextService.text = "";
        UpdateDateView();
        // Order matters: the toggles must exist before selection, UpdateItems fills _gameList, and
        // UpdateSelection reads _gameList.
        LoadGameTypes();
        UpdateItems();
        UpdateSelection();
        // Despite its name this starts the one-second CountdownUpdate timer.
        LoadQrCode();
        InitServiceInfo();
        // In debug mode the pay type and QR token are overridden and user info is requested at
        // once.
        if (CommonModel.Ins.isDebug)
        {
            CommonModel.Ins.serverPayType = PayType.weimaqi;
            CommonModel.Ins.gameQrcodeUrl = "TEST-QRCODE-TOKEN";
            HttpRequest.Ins.GetUserInfo();
        }
    }

    /// <summary>
    /// A configured phone text wins over the help image; the image is hidden when the phone is
    /// shown or no help texture exists.
    /// </summary>
    private void InitServiceInfo()
    {
        var txt = CommonModel.Ins.Phone;
        if (!string.IsNullOrEmpty(txt))
        {
            TextService.text = txt;
            RawimageContact.gameObject.SetActive(false);
        }
        else
        {
            var img = CommonModel.Ins.HelpTexture();
            if (img != null)
            {
                RawimageContact.texture = img;
            }
            else
            {
                RawimageContact.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Starts the repeating one-second timer only when none is recorded, so a second call doesn't
    /// create a second ticker.
    /// </summary>
    private void LoadQrCode()
    {
        if (_countdownTimerId == 0)
        {
            _countdownTimerId = TimerUtils.getInstance()
                .StartTimer(float.MaxValue, null, CountdownUpdate, 1f, 1);
        }
    }

    /// <summary>
    /// Called once per timer tick and directly on PlayerLogin; the direct call also advances the
    /// minute and window tick counters by one.
    /// </summary>
    private void CountdownUpdate(float remainTime)
    {
        int remainSeconds = CommonModel.Ins._saveRemainingTime;
        if (remainSeconds <= 0)
        {
            TextRemainsTime.text = "时长已用完";
        }
        else
        {
            // Example: 3725 s gives 3725 / 3600 = 1 h, 3725 % 3600 / 60 = 2 min, 3725 % 60 = 5 s,
            // shown as 时长 1:02:05.
            TextRemainsTime.text = string.Format("时长 {0}:{1:00}:{2:00}", remainSeconds / 3600,
                remainSeconds % 3600 / MinuteSeconds, remainSeconds % MinuteSeconds);
        }

        RefreshLogoutCountdown();
        UpdateDateView();
        // With no time left, a free server and an SSE connection time of at least 20, the pay type
        // is refreshed and the throttled busy prompt plays.
        if (remainSeconds == 0 && CommonModel.Ins.serverIsFree && CommonModel.Ins.sseConnectTime >= 20)
        {
            CommonModel.Ins.UpdateServerPayTypeNotify();
            PlayBusyPrompt(false);
        }

        // Local time hit zero while the model flags a missing logout, so the client asks for the
        // order to be cancelled itself.
        if (remainSeconds == 0 && CommonModel.Ins.isDirtyNotLogout)
        {
            Log.Ins.Info("【网络不稳定】本地时间显示用完时长，判断未下登出通知，主动玩家下线");
            HttpRequest.Ins.OrderCanceled();
        }

        // Fires every 60 ticks; because the counter starts at 50, the first time is the 10th tick.
        _minuteRefreshTick++;
        if (_minuteRefreshTick >= MinuteSeconds)
        {
            _minuteRefreshTick = 0;
            CheckShutdownTime();
            //拉起云游戏管理器
            LaunchCloudGameManager();
        }

        // The in-game time reminder is shown only after the game has been running for its
        // configured time plus 10 s. The remainTimeReminderPending flag is cleared in ShowHelpInGame and set
        // again in ShowGameInfo, so it shows once a game.
        if (!GameLoading.activeSelf && _isInGame && CommonModel.Ins.remainTimeReminderPending)
        {
            // Example: helpReminderSeconds 300, remaining 240, game time 30 and 45 s since start:
            // 240 is within (0, 300] and 45 > 40, so the reminder opens.
            var s = CommonModel.Ins.helpReminderSeconds;
            if (remainSeconds > 0 && remainSeconds <= s)
            {
                var gm = CommonModel.Ins.gameSetting;
                if (Time.time - _enterGametime > gm.time + 10)
                {
                    ShowHelpInGame();
                }
            }
        }


        // Every 10th tick, when no game runs and another window is active, focus is forced back to
        // the main window.
        _windowCheckTick++;
        if (_windowCheckTick >= CheckCountdownRounds)
        {
            _windowCheckTick = 0;
            if (!_isInGame)
            {
                IntPtr handle = _mainWindow;
                IntPtr activeWin = ScreenHelper.GetActiveWindow();
                if (handle != IntPtr.Zero && handle != activeWin)
                {
                    ScreenHelper.SetActiveWindow(handle);
                    ScreenHelper.SetFocus(handle);
                    ScreenHelper.SetForegroundWindow(handle);
                    Log.Ins.Info("出现意外切出窗口，游戏窗口ID => " + handle);
                }
            }
        }
    }

    /// <summary>
    /// True from the moment a game is launched until CloseGame; gates input, idle timers, window
    /// refocusing and overlay paths.
    /// </summary>
    private bool _isInGame;

    private void UpdateDateView()
    {
        DateTime now = DateTime.Now;
        // GetHashCode on an enum returns its integer value, so Sunday maps to index 0 of _weeksEn.
        TextDate.text = _weeksEn[now.DayOfWeek.GetHashCode()];
        TextSystemTime.text = now.ToString("HH:mm");
    }

    /// <summary>
    /// 游戏中提示下机时间
    /// </summary>
    private void CheckShutdownTime()
    {
        // Runs once a minute from CountdownUpdate, so the warning below is raised again each
        // minute inside the five-minute window.
        if (CommonModel.Ins.isShutdown)
        {
            DateTime target = CommonModel.Ins.shutdownTime;
            DateTime now = DateTime.Now;
            if (now.Ticks >= target.Ticks)
            {
                SerialPortModuleController.DEKA_Controller.TryRestartSerialPort();
                return;
            }

            if (CommonModel.Ins.userInfo == null)
            {
                return;
            }

            long diffTicks = target.Ticks - now.Ticks;
            // Example: shutdown at 22:00, now 21:57: the difference is 3 minutes, under 5, so the
            // warning is shown.
            if (diffTicks < 5 * TimeSpan.TicksPerMinute)
            {
                if (!GameLoading.activeSelf && _isInGame)
                {
                    ShowGameShutdown();
                }
                else
                {
                    GameShutdown.SetActive(true);
                }
            }
        }
    }

    private void HideHelpInGame()
    {
        if (_countdownTimerId > 0)
        {
            TimerUtils.getInstance().StopTimer(_countdownTimerId);
            _countdownTimerId = 0;
        }
    }

    /// <summary>
    /// Unless force is true, prompts closer than 3 s apart are dropped; e.g. a prompt at 10.0 s
    /// blocks one at 11.5 s but not one at 13.0 s.
    /// </summary>
    private void PlayBusyPrompt(bool force = false)
    {
        if (!force)
        {
            if (_lastBusyPromptTime >= 0 && (Time.time - _lastBusyPromptTime < 3))
            {
                return;
            }

            _lastBusyPromptTime = Time.time;
        }

        AudioPlayer.instance.PlayAnnouncement("对不起，正在为玩家提供服务！");
    }

    /// <summary>
    /// Message names this carer subscribes to; handleMessage dispatches on the same names.
    /// </summary>
    public override string[] interests
    {
        get
        {
            // The array is built anew on every read; the last two entries are not constants, which
            // is why handleMessage checks them with if before the switch.
            return new string[]
            {
                MsgNames.UpdateQrCode,
                MsgNames.UpdateOfflineState,
                MsgNames.PlayerLogin,
                MsgNames.PlayerAvatar,
                MsgNames.ExitGame,
                MsgNames.PlayerLogout,
                MsgNames.ServerFreeChanged,
                MsgNames.UpdateDevId,
                MsgNames.UpdateRemainTime,
                MsgNames.UpdateLogoutCountdown,
                MsgNames.UpdateGameStatus,
                MsgNames.UpdateSystemStatus,
                MsgNames.GameUseLog,
                MsgNames.HourTipState,
                MsgNames.UpdateJoinMoreGame,
                MsgNames.UpdateResources,
                MsgNames.UpdateQrcodUrl,
                MsgNames.UpdateServiceVideo,
                aa.a.dt(),
                aa.a.gb(),
            };
        }
    }

    /// <summary>
    /// Both the if chain and the switch run for each message; a switch case must be a constant, so
    /// computed keys can't appear there.
    /// </summary>
    public override void handleMessage(string proto)
    {
        // The cloud models announce their rows and status under hidden keys.
        if (proto == aa.a.dt())
        {
            UpdateItems();
            UpdateSelection();
        }
        else if (proto == aa.a.gb())
        {
            UpdateSystemStatus();
        }
        // UpdateJoinMoreGame and UpdateResources share one handler, and ExitGame goes through
        // OnGoHelpClick, which closes the running game.
        switch (proto)
        {
            case MsgNames.UpdateQrCode:
                UpdateRechargeQrCode();
                UpdateServiceInfo();
                break;
            case MsgNames.UpdateOfflineState:
                UpdateOfflineView();
                break;
            case MsgNames.PlayerLogin:
                UpdateGoLoginState();
                // Refreshes the remaining-time text right away instead of waiting for the next
                // timer tick.
                CountdownUpdate(0f);
                break;
            case MsgNames.PlayerAvatar:
                UpdatePlayerAvatarComplete();
                break;
            case MsgNames.ExitGame:
                OnGoHelpClick();
                break;
            case MsgNames.PlayerLogout:
                UpdateNoLoginView();
                break;
            case MsgNames.ServerFreeChanged:
                UpdateServerFreeView();
                break;
            case MsgNames.UpdateDevId:
                UpdateServiceInfo();
                break;
            case MsgNames.UpdateRemainTime:
                UpdateRemainTimeView();
                break;
            case MsgNames.UpdateLogoutCountdown:
                CountdownLogoutUpdate();
                break;
            case MsgNames.UpdateGameStatus:
                UpdateGameStatus();
                break;
            case MsgNames.UpdateSystemStatus:
                UpdateSystemStatus();
                break;
            case MsgNames.GameUseLog:
                SendGameUseLog();
                break;
            case MsgNames.HourTipState:
                UpdateRechargeQrCodeHourTipState();
                break;
            case MsgNames.UpdateJoinMoreGame:
                UpdateJoinMoreGame();
                break;
            case MsgNames.UpdateResources:
                UpdateJoinMoreGame();
                break;
            case MsgNames.UpdateQrcodUrl:
                UpdateGameServiceInfo();
                break;
            case MsgNames.UpdateServiceVideo:
                UpdateVideoView();
                break;
        }
    }

    /// <summary>
    /// Plays only from a paused state and pauses only while playing, following enableServiceVideo.
    /// </summary>
    private void UpdateVideoView()
    {
        if (CommonModel.Ins.enableServiceVideo)
        {
            if (VideoBg.isPaused)
            {
                VideoBg.Play();
            }
        }
        else
        {
            if (VideoBg.isPlaying)
            {
                VideoBg.Pause();
            }
        }
    }

    /// <summary>
    /// 游戏网关二维码更新
    /// </summary>
    private void UpdateGameServiceInfo()
    {
        // The device id is shown in red with a suffix and the QR code points to the gateway URL
        // instead of the recharge URL.
        string qrCodeUrl = CommonModel.Ins.gatewayQrcodeUrl;
        string deviceId = CommonModel.Ins.MachineID;
        TextDeviceId.text = deviceId + ":不计时";
        TextDeviceId.color = Color.red;
        QrCode.Create(qrCodeUrl);
    }

    /// <summary>
    /// Reloads resource data and reuses the toggle handler, which rebuilds the list for the current
    /// category and resets the selection to the first item.
    /// </summary>
    private void UpdateJoinMoreGame()
    {
        //更新游戏数据
        LocalDataUtil.InitResourcesVersion();
        // Passing true bypasses the off-event check; the toggle that is on decides the category.
        ClickBtnGameType(true);
    }

    /// <summary>
    /// Device id colour mirrors the service connection: white when connected, red when not.
    /// </summary>
    private void UpdateServiceInfo()
    {
        bool gameStatus = CommonModel.Ins.serviceConnectedState;
        //更新设备ID显示
        TextDeviceId.text = CommonModel.Ins.MachineID;
        if (gameStatus)
        {
            TextDeviceId.color = Color.white;
        }
        else
        {
            TextDeviceId.color = Color.red;
        }
    }

    /// <summary>
    /// The QR code is only regenerated when connected and the URL is non-empty; otherwise the
    /// previous code stays on screen.
    /// </summary>
    private void UpdateRechargeQrCode()
    {
        string qrCodeUrl = CommonModel.Ins.ScanQRcodeUrl;
        bool gameStatus = CommonModel.Ins.serviceConnectedState;
        string serviceContact = CommonModel.Ins.Phone;
        if (gameStatus && !string.IsNullOrEmpty(qrCodeUrl))
        {
            QrCode.Create(qrCodeUrl);
        }

        // An empty phone text leaves the text and image as they are, so the image is not shown
        // again here.
        if (!string.IsNullOrEmpty(serviceContact))
        {
            TextService.text = serviceContact;
            RawimageContact.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Games whose ids are in gHourTimeTipIds are closed if running, deselected if only chosen, and
    /// skipped by the idle video; the list is then rebuilt.
    /// </summary>
    private void UpdateRechargeQrCodeHourTipState()
    {
        HashSet<int> ids = CommonModel.Ins.gHourTimeTipIds;
        if (ids != null)
        {
            GameSetting gm = CommonModel.Ins.gameSetting;
            if (gm != null && ids.Contains(gm.id))
            {
                if (_isInGame)
                {
                    CloseGame();
                }
                else
                {
                    CommonModel.Ins.SetGameSetting(null);
                    GameInfo.SetActive(false);
                }
            }
        }

        // With a null id set only the list rebuild below takes effect.
        if (GameIdleVideoPlayer.Ins.gameObject.activeSelf)
        {
            if (ids != null && ids.Contains(GameIdleVideoPlayer.Ins.CurPlayGameId))
            {
                GameIdleVideoPlayer.Ins.UIEventPlayNext();
            }
        }

        UpdateJoinMoreGame();
    }

    private void UpdateGameStatus()
    {
        TextStatus.text = CommonModel.Ins.gameStatusTxt;
    }

    private void UpdateSystemStatus()
    {
        TextCloudGameStatus.text = CloudGameModel.GetInstance().ProgressMessage;
    }

    /// <summary>
    /// 登出倒计时刷新
    /// </summary>
    private void CountdownLogoutUpdate()
    {
        // triggerLogout of 0 means no pending logout and hides the countdown text; any other value
        // shows it.
        float ttime = CommonModel.Ins.triggerLogout;
        if (ttime == 0)
        {
            if (TextLogoutCountdown.gameObject.activeSelf)
            {
                TextLogoutCountdown.gameObject.SetActive(false);
            }
        }
        else
        {
            if (!TextLogoutCountdown.gameObject.activeSelf)
            {
                TextLogoutCountdown.gameObject.SetActive(true);
            }

            RefreshLogoutCountdown();
        }
    }

    /// <summary>
    /// triggerLogout holds a Time.time stamp; while positive, the seconds left are ceil(175 -
    /// elapsed), never below 0.
    /// </summary>
    private void RefreshLogoutCountdown()
    {
        float t1 = CommonModel.Ins.triggerLogout;
        if (t1 > 0)
        {
            // Example: triggered at 100 s, now 160.3 s: ceil(175 - 60.3) = 115, so 115 seconds are
            // shown.
            float countdown = Mathf.Max(0, Mathf.Ceil(175f - (Time.time - t1)));
            TextLogoutCountdown.text = string.Format("{0}秒将自动下线", countdown);
            // Called every timer tick, so OrderCanceled is requested again each tick while
            // triggerLogout stays set and the countdown is 0.
            if (countdown <= 0)
            {
                Log.Ins.Info("[健康检查主动玩家下线]已下线");
                HttpRequest.Ins.OrderCanceled();
            }
        }
    }

    /// <summary>
    /// 剩余时长变化后关闭游戏中的提醒
    /// </summary>
    private void UpdateRemainTimeView()
    {
        // Any remaining-time change counts as player activity, so the idle timer restarts before
        // the help-mode check.
        _playerIdleTime = 0;
        if (CommonModel.Ins.gameHelpMode == GameHelpMode.none)
        {
            return;
        }

        // Once time rises above the reminder limit, for example after buying more, any visible
        // overlay is closed, whatever its mode.
        int remain = CommonModel.Ins._saveRemainingTime;
        int limit = CommonModel.Ins.helpReminderSeconds;
        if (_gameHelpView && remain > limit)
        {
            HideGameHelpView();
        }
    }

    /// <summary>
    /// The offline panel only appears once a machine id is known and the service is not connected.
    /// </summary>
    private void UpdateOfflineView()
    {
        bool show = CommonModel.Ins.MachineID != null && !CommonModel.Ins.serviceConnectedState;
        GoOffline.SetActive(show);
    }

    /// <summary>
    /// A free server ends the idle video and restarts its idle counter.
    /// </summary>
    private void UpdateServerFreeView()
    {
        if (CommonModel.Ins.serverIsFree && GameIdleVideoPlayer.Ins.gameObject.activeSelf)
        {
            _noPlayerIdleTime = 0;
            GameIdleVideoPlayer.Ins.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Logout refreshes the login panels and ends any running game, including its process.
    /// </summary>
    private void UpdateNoLoginView()
    {
        UpdateGoLoginState();
        CloseGame();
    }

    /// <summary>
    /// Switches between the player-info and login-tip panels and ends the idle video when a user is
    /// present.
    /// </summary>
    private void UpdateGoLoginState()
    {
        UserInfo user = CommonModel.Ins.userInfo;
        if (user != null)
        {
            GoPlayerInfo.SetActive(true);
            GoLoginTip.SetActive(false);
            TextPlayerName.text = user.nickname;
            // When LoadPlayerAvatar returns true the old head texture is cleared;
            // UpdatePlayerAvatarComplete later copies CommonModel's avatarTexture into it.
            if (HttpRequest.Ins.LoadPlayerAvatar(user.headimgurl))
            {
                RawimageHead.texture = null;
            }

            if (GameIdleVideoPlayer.Ins.gameObject.activeSelf)
            {
                _noPlayerIdleTime = 0;
                GameIdleVideoPlayer.Ins.gameObject.SetActive(false);
            }
        }
        else
        {
            GoPlayerInfo.SetActive(false);
            GoLoginTip.SetActive(true);
        }

        // The test add-time button is only usable while someone is logged in.
        if (BtnTestAddTime.gameObject.activeSelf)
        {
            BtnTestAddTime.interactable = user != null;
        }
    }

    /// <summary>
    /// 更新玩家头像
    /// </summary>
    private void UpdatePlayerAvatarComplete()
    {
        RawimageHead.texture = CommonModel.Ins.avatarTexture;
    }

    /// <summary>
    /// Registers the two test button handlers; removeToplistenersEvent removes the same delegates.
    /// </summary>
    protected override void initVar()
    {
        BtnTestUpdate.onClick.AddListener(OnClickBtnTestUpdate);
        BtnTestAddTime.onClick.AddListener(OnClickBtnTestAddTime);
    }

    protected override void removeToplistenersEvent()
    {
        BtnTestUpdate.onClick.RemoveListener(OnClickBtnTestUpdate);
        BtnTestAddTime.onClick.RemoveListener(OnClickBtnTestAddTime);
    }

    private void OnClickBtnTestUpdate()
    {
    }

    private void OnClickBtnTestAddTime()
    {
    }

    private void OnClickClearSleepMode(bool ison)
    {
    }

    private void OnClickSchoolMode(bool ison)
    {
    }

    #region 游戏列表

    /// <summary>
    /// Creates one toggle per category name, reusing the parent's children in order and cloning
    /// ToggleOther for the rest; every toggle reports to ClickBtnGameType.
    /// </summary>
    private void LoadGameTypes()
    {
        List<string> type = new List<string>(_gameTypeStr);

        Transform parent = ToggleRecomment.transform.parent;

        for (int i = 0; i < type.Count; i++)
        {
            Toggle t = null;
            if (parent.childCount <= i)
            {
                t = Instantiate(ToggleOther, parent);
            }
            else
            {
                t = parent.GetChild(i).GetComponent<Toggle>();
            }

            t.name = i.ToString();
            //游戏类型选择
            t.onValueChanged.AddListener(ClickBtnGameType);
            t.GetComponentInChildren<Text>().text = type[i];
            _toggleList.Add(t);
            // The toggle whose index equals the integer value of GameType.KongBuYouXi is hidden;
            // keypad category cycling skips inactive toggles.
            if (i == GameType.KongBuYouXi.GetHashCode())
            {
                t.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Ignores a toggle switching off, takes the category from the first toggle that is on, and
    /// resets the selection to the first item.
    /// </summary>
    private void ClickBtnGameType(bool ison)
    {
        if (!ison)
        {
            return;
        }

        Toggle t = _toggleList.Find(x => x.isOn);
        if (t == null)
        {
            return;
        }

        // The toggle's name is its index, set in LoadGameTypes, so this yields the game type
        // value.
        int index = int.Parse(t.name);
        _gameType = index;
        _selectIndex = 0;
        UpdateItems();
        UpdateSelection();
    }

    /// <summary>
    /// 根据游戏类型，更新游戏列表显示
    /// </summary>
    private void UpdateItems()
    {
        // Game type 0 takes all local settings; any other value filters local settings by type,
        // and cloud settings are filtered the same way.
        List<GameSetting> gameList;

        if (_gameType == 0)
        {
            gameList = LocalDataUtil.GetGameSettings();
        }
        else
        {
            GameType type = (GameType)_gameType;
            gameList = LocalDataUtil.GetMultiGameSettings(GameSettingField.type, type);
        }

        // Cloud games are listed beside the local ones (their rows have no category: "all" only);
        // the version config's hidden games are left out.
        gameList = new List<GameSetting>(gameList);
        gameList.AddRange(CloudGameModel.GetInstance().cloudGameSettings.FindAll(g => _gameType == 0 || (int)g.type == _gameType));
        // Works on the copy made above, so the list returned by LocalDataUtil is not changed by
        // the added cloud rows or the removals.
        List<int> hidden = PlayerRefUtils.hideGamelds();
        gameList.RemoveAll(g => hidden.Contains(g.id));

        _gameList = gameList;
        // The item pool only grows: clones of the first inspector item are added under the same
        // parent, so the grid layout places them.
        var count = gameList.Count;
        //先提取已有的游戏按钮列表数量
        if (_itemList.Count < count)
        {
            //如果提取出来的游戏按钮列表数量不足
            //复制第一个列表项作为模板，并讲新的列表像添加到列表中
            GameItem firstItem = GameItems[0];
            while (_itemList.Count < count)
            {
                GameItem newItem = Instantiate(firstItem, firstItem.transform.parent);
                _itemList.Add(newItem);
            }
        }

        int index = 0;
        for (; index < count; index++)
        {
            GameItem item = _itemList[index];
            if (!item.gameObject.activeSelf)
            {
                item.gameObject.SetActive(true);
            }

            // Clears any old highlight; UpdateSelection sets the highlight again for the current
            // index.
            if (item.IsSelected)
            {
                item.IsSelected = false;
            }

            item.InitGameItem(gameList[index]);
        }

        // Items beyond the list are hidden rather than destroyed and are reused by the next
        // rebuild.
        for (; index < _itemList.Count; index++)
        {
            GameItem item = _itemList[index];
            if (item.gameObject.activeSelf)
            {
                item.gameObject.SetActive(false);
            }
        }

        //刷新滚动范围
        ScrollViewList.verticalNormalizedPosition = 1;
    }


    /// <summary>
    /// 更新选择状态
    /// </summary>
    private void UpdateSelection()
    {
        // Clamps the index into range; with an empty list Count - 1 is -1, so the index becomes
        // -1, no item is highlighted and EnterGame later rejects it.
        _noPlayerIdleTime = 0;
        _playerIdleTime = 0;
        // Selection changes count as activity, so both idle counters restart.
        if (_selectIndex < 0)
        {
            _selectIndex = 0;
        }
        else if (_selectIndex > _gameList.Count - 1)
        {
            _selectIndex = _gameList.Count - 1;
        }

        //设置游戏项状态
        for (int i = 0; i < _gameList.Count; i++)
        {
            _itemList[i].IsSelected = _selectIndex == i;
        }

        // Items in the first row scroll the grid to the top.
        if (_selectIndex < _grildLayout.constraintCount)
        {
            ScrollViewList.verticalNormalizedPosition = 1;
            return;
        }

        //总行数 = 总列数/单行列数（向上取整）
        int rows = Mathf.CeilToInt(_gameList.Count * 1f / _grildLayout.constraintCount);
        //最后一行的起始下标 = 一行列数*（总行数-1）
        int rline = Mathf.Max(0, _grildLayout.constraintCount * (rows - 1));

        // Example: 14 games in 4 columns gives ceil(3.5) = 4 rows, the last row starts at 4 * 3 =
        // 12, so indexes 12 and 13 scroll to the bottom.
        if (_selectIndex >= rline)
        {
            ScrollViewList.verticalNormalizedPosition = 0;
            return;
        }

        //content内容实际高度
        var contentHeight = ScrollViewList.content.rect.height;
        //viewport可视区域高度
        var viewportHeight = ScrollViewList.viewport.rect.height;
        // When everything fits in the viewport there is nothing to scroll.
        if (contentHeight <= viewportHeight)
        {
            return;
        }

        //可滚动区域，高度相差就是内容可滚动区域 = 实际内容高度 - 容器高度
        float rsheight = contentHeight - viewportHeight;
        //单个游戏项高度
        float itemHeight = _grildLayout.cellSize.y;
        //间距高度
        float spaceHeight = _grildLayout.spacing.y;
        //对应行的行数
        int currRow = _selectIndex / _grildLayout.constraintCount;

        //上边界到底部滚动到顶部方向的移动距离 = 
        float ulength = (itemHeight + spaceHeight) * currRow;
        //下边界到底部滚动到顶部的移动距离 = 上边界 - （可视区高度-游戏项高度）
        float dlength = ulength - (viewportHeight - itemHeight);

        // Normalized position 1 is the top. up puts the selected row's top at the viewport top and
        // dt puts its bottom at the viewport bottom, both from cell size and spacing only.
        // Example: content 1200, viewport 500, cell 200, spacing 20, index 5 in 4 columns is row
        // 1: up = 1 - 220 / 700 ≈ 0.69, dt = 1 + 80 / 700 ≈ 1.11, clamped to 1.
        float up = 1 - (ulength / rsheight);
        float dt = 1 - (dlength / rsheight);
        if (up < 0)
        {
            up = 0;
        }
        else if (up > 1)
        {
            up = 1;
        }

        if (dt < 0)
        {
            dt = 0;
        }
        else if (dt > 1)
        {
            dt = 1;
        }

        //实时位置
        var v = ScrollViewList.verticalNormalizedPosition;

        //实时位置在区间
        if (v >= up && v <= dt)
        {
            return;
        }

        //实时位置更加接近上边界往下滚动
        if (Mathf.Abs(v - up) < Mathf.Abs(v - dt))
        {
            // Outside [up, dt] the view snaps to the nearer bound, the smallest move that brings
            // the row into view.
            ScrollViewList.verticalNormalizedPosition = up;
        }
        else
        {
            ScrollViewList.verticalNormalizedPosition = dt;
        }
    }

    /// <summary>
    /// Time in seconds during which Update ignores shortcut keys.
    /// </summary>
    private void SetLockChangeSelect(float time)
    {
        lockChangeSelect = time;
    }

    /// <summary>
    /// Per frame: play-time reporting, idle counters, then, only when no game runs, window focus,
    /// idle video dismissal and shortcut keys.
    /// </summary>
    private void Update()
    {
        // Play time is only accumulated while the loading panel is hidden.
        if (!GameLoading.activeSelf)
        {
            ReportPlayTime();
        }

        UserInfo user = CommonModel.Ins.userInfo;

        if (user == null)
        {
            // Example: after 180 s with nobody logged in and no game, the idle video opens and the
            // counter restarts.
            if (!_isInGame && !GameIdleVideoPlayer.Ins.gameObject.activeSelf)
            {
                _noPlayerIdleTime += Time.deltaTime;
                if (_noPlayerIdleTime >= 3 * MinuteSeconds)
                {
                    _noPlayerIdleTime = 0;
                    Log.Ins.Info("玩家长时间离线了，打开游戏视频");
                    GameIdleVideoPlayer.Ins.gameObject.SetActive(true);
                }
            }

            _playerIdleTime = 0;
        }
        else
        {
            _noPlayerIdleTime = 0;
            // A logged-in player with a positive saveTime who stays outside a game for 180 s
            // triggers an OrderCanceled request.
            if (_isInGame == false && user.saveTime > 0)
            {
                _playerIdleTime += Time.deltaTime;
                if (_playerIdleTime >= 3 * MinuteSeconds)
                {
                    _playerIdleTime = 0;
                    Log.Ins.Info("[健康检查]玩家长时间异常了，尝试主动获取下线状态");
                    HttpRequest.Ins.OrderCanceled();
                }
            }
        }

        // While a game runs, input and window handling below are skipped entirely.
        if (_isInGame)
        {
            return;
        }

        //检测活动窗口
        if (Time.time - _lastActiveWindowTime > 0.5f && ScreenSizeInit.IsCheckActiveWindow)
        {
            //更新焦点窗口
            _lastActiveWindowTime = Time.time;
            // Only checked every 0.5 s and only when ScreenSizeInit enables active-window
            // checking.
            ScreenHelper.TrySetActiveWindow();
        }

        // While the idle video plays, any key closes it, and that key is not passed on to the
        // shortcuts in the same frame.
        if (GameIdleVideoPlayer.Ins.gameObject.activeSelf)
        {
            if (Input.anyKeyDown || Input.GetKeyDown(KeyCode.Keypad0) || Input.GetKeyDown(KeyCode.Keypad1)
                || Input.GetKeyDown(KeyCode.Keypad2) || Input.GetKeyDown(KeyCode.Keypad3))
            {
                _noPlayerIdleTime = 0;
                GameIdleVideoPlayer.Ins.gameObject.SetActive(false);
            }
        }
        else
        {
            // The lock counts down in real frame time; shortcut keys resume once it reaches 0 or
            // less.
            if (lockChangeSelect > 0)
            {
                lockChangeSelect -= Time.deltaTime;
            }
            else
            {
                AppShortcutKey();
            }
        }
    }

    /// <summary>
    /// 累计并上报玩家的游戏时长
    /// </summary>
    private void ReportPlayTime()
    {
        // Accumulates frame time into CommonModel.lastGameTimeRequest; this method never resets
        // that value.
        UserInfo user = CommonModel.Ins.userInfo;
        if (user != null)
        {
            if (user.saveTime > 0)
            {
                // The value passed first to CostTime is the current game's id when in a game,
                // otherwise 0.
                float saveTime = CommonModel.Ins.lastGameTimeRequest;
                int startTime = 0;
                saveTime += Time.deltaTime;
                CommonModel.Ins.lastGameTimeRequest = saveTime;
                // Reaching the user's saveTime reports exactly saveTime; below it, reaching
                // diffSaveInSeconds reports the whole multiples of that step.
                if (saveTime >= user.saveTime)
                {
                    if (_isInGame)
                    {
                        GameSetting gm = CommonModel.Ins.gameSetting;
                        startTime = gm != null ? gm.id : 0;
                    }

                    HttpRequest.Ins.CostTime(startTime, user.saveTime);
                }
                else if (saveTime >= CommonModel.Ins.diffSaveInSeconds)
                {
                    if (_isInGame)
                    {
                        GameSetting gm = CommonModel.Ins.gameSetting;
                        startTime = gm != null ? gm.id : 0;
                    }

                    // Example: step 30 and 67.4 s accumulated: 67.4 - 7.4 = 60, so 60 is reported.
                    HttpRequest.Ins.CostTime(startTime, Mathf.FloorToInt(saveTime -
                        (saveTime % CommonModel.Ins.diffSaveInSeconds)));
                }

                // Once the accumulated time reaches saveTime the game is closed; CloseGame only
                // clears panels and selection when no game runs.
                if (user.saveTime <= saveTime)
                {
                    CloseGame();
                }
            }
        }
    }

    /// <summary>
    /// Two modes: with a game chosen (GameInfo shown) keys cancel or confirm; with none, keys
    /// select, change category, move and scroll.
    /// </summary>
    private void AppShortcutKey()
    {
        var user = CommonModel.Ins.userInfo;
        // Keypad1 or Backspace drops the choice; Keypad0 or Return launches it when logged in with
        // time left, otherwise plays the busy prompt.
        if (CommonModel.Ins.gameSetting != null)
        {
            if (Input.GetKeyDown(KeyCode.Keypad1) || Input.GetKeyDown(KeyCode.Backspace))
            {
                CommonModel.Ins.SetGameSetting(null);
                GameInfo.SetActive(false);
            }
            else if (Input.GetKeyDown(KeyCode.Keypad0) || Input.GetKeyDown(KeyCode.Return))
            {
                if (user != null && CommonModel.Ins._saveRemainingTime != 0)
                {
                    ShowGameInfo();
                }
                else
                {
                    PlayBusyPrompt(false);
                }
            }
        }
        else
        {
            // First confirm only chooses the highlighted game and shows its info panel; a second
            // confirm launches it.
            if (Input.GetKeyDown(KeyCode.Keypad0) || Input.GetKeyDown(KeyCode.Return))
            {
                EnterGame(_selectIndex);
                return;
            }

            // Keypad4 steps to the previous category, wrapping from 0 to the last; e.g. from 0
            // with 7 toggles it goes to 6.
            if (Input.GetKeyDown(KeyCode.Keypad4))
            {
                if (_gameType > 0)
                {
                    _gameType--;
                }
                else
                {
                    _gameType = _toggleList.Count - 1;
                }

                // Keeps stepping backwards, wrapping, until it reaches a toggle that is active.
                for (;;)
                {
                    if (_toggleList[_gameType].gameObject.activeSelf)
                    {
                        break;
                    }

                    _gameType--;
                    if (_gameType < 0)
                    {
                        _gameType = _toggleList.Count - 1;
                    }
                }

                // Turning the toggle on fires its listener, which rebuilds the list through
                // ClickBtnGameType.
                _toggleList[_gameType].isOn = true;
                return;
            }

            // Keypad5 does the same forwards, wrapping from the last category back to 0.
            if (Input.GetKeyDown(KeyCode.Keypad5))
            {
                if (_gameType < _toggleList.Count - 1)
                {
                    _gameType++;
                }
                else
                {
                    _gameType = 0;
                }

                for (;;)
                {
                    if (_toggleList[_gameType].gameObject.activeSelf)
                    {
                        break;
                    }

                    _gameType++;
                    if (_gameType >= _toggleList.Count)
                    {
                        _gameType = 0;
                    }
                }

                _toggleList[_gameType].isOn = true;
                return;
            }

            var move = Input.GetAxis("Vertical");
            var mover = Input.GetAxis("Horizontal");

            // Only the axis with the larger magnitude is handled: Vertical through MoveUp, which
            // steps by one item, Horizontal through MoveRight, which steps by a row.
            bool change = false, changer = false;

            //上下或者左右滚动触发判断
            if (Mathf.Abs(move) > Mathf.Abs(mover))
            {
                change = MoveUp(move);
            }
            else
            {
                changer = MoveRight(mover);
            }

            // Non-short-circuit OR on two flags, of which at most one can be true.
            if (change | changer)
            {
                UpdateSelection();
            }

            // The wheel is forwarded as system wheel input rather than scrolling the list
            // directly.
            var scroll = Input.GetAxis("Mouse ScrollWheel");
            if (scroll != 0)
            {
                OnMouseMove(scroll);
            }
        }
    }

    /// <summary>
    /// 鼠标滚动功能
    /// </summary>
    /// <param name="direction">滚动方向</param>
    private void OnMouseMove(float direction = 0f)
    {
        // Throttles forwarding to one wheel step per 0.1 s; a negative value sends wheel-down,
        // anything else wheel-up.
        if (Time.time - _lastMouseTime < 0.1f)
        {
            return;
        }

        _lastMouseTime = Time.time;
        if (direction < 0)
        {
            ScreenHelper.MouseWheelDown();
        }
        else
        {
            ScreenHelper.MouseWheelUp();
        }
    }

    /// <summary>
    /// Steps the index by one: a negative axis goes back unless at index 0, a positive one forward
    /// unless at the last item.
    /// </summary>
    private bool MoveUp(float dir)
    {
        // The timestamp below is updated even when the index is at an edge, so the repeat delay
        // still applies.
        if (Time.time - _lastMoveTime < repeatTime)
        {
            return false;
        }

        //判断偏移量与最小偏移量，不达到不判定
        if (Mathf.Abs(dir) < moveChange)
        {
            return false;
        }

        _lastMoveTime = Time.time;
        if (dir < 0)
        {
            //第一个不可以向左
            if (_selectIndex > 0)
            {
                _selectIndex -= 1;
                return true;
            }
        }
        else if (dir > 0)
        {
            //最右边界不可以向右
            if (_selectIndex < _gameList.Count - 1)
            {
                _selectIndex += 1;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Steps the index by one grid row: a positive axis goes back a row unless in the first row, a
    /// negative one goes forward.
    /// </summary>
    private bool MoveRight(float dir)
    {
        //判断时间
        if (Time.time - _lastMoveRightTime < repeatTime)
        {
            return false;
        }

        //判断偏移量与最小偏移量，不达到不判定
        if (Mathf.Abs(dir) < moveChange)
        {
            return false;
        }

        _lastMoveRightTime = Time.time;
        //换行数量
        int width = _grildLayout.constraintCount;
        if (dir > 0)
        {
            //第一行不可以向上
            if (_selectIndex >= width)
            {
                _selectIndex -= width;
                return true;
            }
        }
        else if (dir < 0)
        {
            //最后一个不可以向下
            if (_selectIndex < _gameList.Count - 1)
            {
                // Example: 4 columns, 10 games, index 7: min(9, 11) = 9, so a short last row lands
                // on its last item.
                _selectIndex = Mathf.Min(_gameList.Count - 1, _selectIndex + width);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 检测到游戏项被点击
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerClick(PointerEventData eventData)
    {
        // Only objects tagged GameItem that carry a GameItem component react; the first click
        // selects an item and a click on the selected item enters it.
        GameObject tapObject = eventData.pointerCurrentRaycast.gameObject;
        if (tapObject.CompareTag("GameItem"))
        {
            GameItem target = tapObject.GetComponent<GameItem>();
            if (target == null)
            {
                return;
            }

            // An item not in _itemList gives -1, which UpdateSelection then clamps to 0.
            int index = _itemList.IndexOf(target);
            if (index == _selectIndex)
            {
                EnterGame(index);
            }
            else
            {
                _selectIndex = index;
                UpdateSelection();
            }
        }
    }

    #endregion


    /// <summary>
    /// 选中游戏并显示游戏信息
    /// </summary>
    /// <param name="clickIndex">选中游戏下标</param>
    private void EnterGame(int clickIndex = 0)
    {
        // Resets idle counters, rejects out-of-range indexes, and needs a logged-in user with
        // non-zero time, otherwise only the busy prompt plays.
        _noPlayerIdleTime = 0;
        _playerIdleTime = 0;
        if (clickIndex < 0 || clickIndex >= _gameList.Count)
        {
            return;
        }

        if (CommonModel.Ins.userInfo == null || CommonModel.Ins._saveRemainingTime == 0)
        {
            PlayBusyPrompt(false);
            return;
        }

        // Storing the setting switches AppShortcutKey into confirm mode; ShowGameInfo launches it
        // on the next confirm.
        CommonModel.Ins.SetGameSetting(_gameList[clickIndex]);
        GameInfo.SetActive(true);
    }

    /// <summary>
    /// 启动选中的游戏
    /// </summary>
    private void ShowGameInfo()
    {
        // Marks the time reminder as pending for this game, then launches through the cloud or
        // local path depending on the game id.
        var setting = CommonModel.Ins.gameSetting;
        CommonModel.Ins.remainTimeReminderPending = true;
        if (CommonModel.Ins.IsCloudGame(setting.id))
        {
            RunCloudGame();
        }
        else
        {
            RunGameStandAlone();
        }
    }

    private void HideGameWindow()
    {
    }

    /// <summary>
    /// Needs a service connection, the cloud launcher file, an identity token, an instance code and
    /// a URL for this game; each missing piece logs and returns.
    /// </summary>
    private void RunCloudGame()
    {
        var setting = CommonModel.Ins.gameSetting;
        //无网关不替换信息
        if (!CommonModel.Ins.serviceConnectedState)
        {
            return;
        }

        var appPath = CloudGameModel.GetInstance().VirtualDrvFile;
        if (!File.Exists(appPath))
        {
            Log.Ins.Info("1privateCloudGameManager执行失败，没有找到程序文件=》" + appPath);
            return;
        }

        // Missing token or code are requested first; the check below reads the same data again, so
        // launch only continues if both are filled by then.
        CloudData data = CloudGameModel.GetInstance().cloudData;
        if (string.IsNullOrEmpty(data.cloudidentitytoken))
        {
            CloudGameManager.Instance.TryGetCloudGameIdentityToken();
            Log.Ins.Info("3尝试更新云游戏登录Token");
        }

        if (string.IsNullOrEmpty(data.cloudappinstancecode))
        {
            CloudGameManager.Instance.TryGetCloudGameAppCode();
            Log.Ins.Info("4尝试更新云游戏实例编码");
        }

        if (string.IsNullOrEmpty(data.cloudidentitytoken) ||
            string.IsNullOrEmpty(data.cloudappinstancecode))
        {
            Log.Ins.Info("5云游戏信息不完整，无法拉取云游戏：" + setting.id);
            return;
        }

        string resinfo = CloudGameModel.GetInstance().GetCloudGameUrl(setting.id);
        if (string.IsNullOrEmpty(resinfo))
        {
            Log.Ins.Info("6找不到需要启用的云游戏信息，id为" + setting.id);
            return;
        }

        // Remaining seconds are passed to CloudGameApi before the launcher starts.
        int remain = CommonModel.Ins._saveRemainingTime;
        CloudGameApi.I.OnlineTimeStamp(remain);
        StartCloudGame(resinfo, data.cloudidentitytoken, data.cloudappinstancecode);
    }


    /// <summary>
    /// Builds the launcher arguments, enters in-game state and starts the launcher, then monitors
    /// it; a call while a game runs is ignored.
    /// </summary>
    private void StartCloudGame(string gameurl, string token, string instanceid)
    {
        if (_isInGame == true)
        {
            return;
        }

        List<string> internalCmds = new List<string>();
        internalCmds.Add("--app-hwc_url=" + gameurl);
        internalCmds.Add("--app-hwc_token=" + token);
        internalCmds.Add("--app-hwc_id=" + instanceid);
        internalCmds.Add("--app-hwc_time=" + 180);
        internalCmds.Add("--app-hwc_action=set");

        // The joined options are wrapped in one pair of quotes with inner quotes escaped, so the
        // launcher receives a single argument, e.g. "--app-hwc_url=X --app-hwc_token=Y ...".
        ProcessStartInfo pinfo = new ProcessStartInfo
        {
            FileName = CloudGameModel.GetInstance().VirtualDrvFile,
            Arguments = "\"" + string.Join(" ", internalCmds).Replace("\"", "\\\"") + "\"",
            UseShellExecute = false
        };

        // In-game state is set before Start so StartGameProcess can undo it through CloseGame if
        // Start throws.
        _enterGametime = Time.time;
        _isInGame = true;
        CommonModel.CurrentGameId = CommonModel.Ins.gameSetting.id;
        GameLoading.SetActive(true);
        //隐藏已选择游戏信息
        if (GameInfo.activeSelf)
        {
            GameInfo.SetActive(false);
        }

        Log.Ins.Info("进入游戏，启动：云游戏盘符" + gameurl);
        FileInfo finfo = new FileInfo(pinfo.FileName);
        pinfo.WorkingDirectory = finfo.DirectoryName;
        _gameProcess = new Process();
        _gameProcess.StartInfo = pinfo;
        if (!StartGameProcess())
        {
            return;
        }
        Log.Ins.Info(pinfo.FileName);
        StartCoroutine(UpdateGameViewLoop());
    }

    /// <summary>
    /// Resolves the game exe path, requires a service connection and the exe on disk, then starts
    /// the game.
    /// </summary>
    private void RunGameStandAlone()
    {
        var setting = CommonModel.Ins.gameSetting;

        // Matches a drive-letter prefix such as D: at the start of the path.
        Regex reg2 = new Regex(@"^[a-zA-Z]:");
        Match m = reg2.Match(setting.exe);
        //单机游戏盘符不拼接~~~
        if (!m.Success && !Path.IsPathRooted(setting.exe))
        {
            // Writes the joined path back into the shared GameSetting, so a later launch of the
            // same setting sees a rooted path and doesn't prefix it again.
            setting.exe = ScreenSizeInit.LocalResDataPath + setting.exe;
        }

        //无网关不替换信息
        if (!CommonModel.Ins.serviceConnectedState)
        {
            return;
        }

        if (File.Exists(setting.exe))
        {
            StandAloneGameStart();
        }
        else
        {
            Log.Ins.Info("0privateCloudGameManager执行失败，没有找到程序文件=》" + setting.exe);
        }
    }

    /// <summary>
    /// Restores or resets the game's save file, then starts the exe with in-game state set; a call
    /// while a game runs is ignored.
    /// </summary>
    private void StandAloneGameStart()
    {
        if (_isInGame == true)
        {
            return;
        }

        GameSetting setting = CommonModel.Ins.gameSetting;
        Log.Ins.Info(string.Format("启动单机游戏<{0}>{1}", setting.id, setting.name));
        //1使用系统统一存档路径，还原玩家存档
        GameSaveName gamesave = GameModel.Instance.GetGameSaveInfo(setting.id);
        // Only games with a gameData path take part: a stored save is copied over it, and with no
        // stored save or no save record the existing file is deleted.
        if (!string.IsNullOrEmpty(setting.gameData))
        {
            if (gamesave != null)
            {
                //2获取上次游戏时保存的存档
                string dataPath =
                    System.IO.Path.Combine(Application.persistentDataPath, ScreenSizeInit.SaveDataRootDir);
                // Stored saves live in persistentDataPath/SaveDataRootDir under the save record's
                // name.
                string srcFile = Path.Combine(dataPath, gamesave.saveName);
                if (File.Exists(srcFile))
                {
                    try
                    {
                        // Overwrites the game's save file; a failed copy is logged and the launch
                        // still continues.
                        File.Copy(srcFile, setting.gameData, true);
                        Log.Ins.Info(string.Format("<{0}>=>游戏存档还原<{1}>", dataPath, setting.gameData));
                    }
                    catch (Exception e)
                    {
                        Log.Ins.Info("<CopyError>游戏存档还原失败，目标目录为" + dataPath);
                        Log.Ins.Info(e.Message);
                    }
                }
                else
                {
                    //清空文件
                    try
                    {
                        // Deleting makes the game start from its default state; errors are ignored
                        // and the launch goes on.
                        if (File.Exists(setting.gameData))
                        {
                            File.Delete(setting.gameData);
                        }

                        Log.Ins.Info("<Copy>上次没有存档，初始化为默认存档");
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                try
                {
                    if (File.Exists(setting.gameData))
                    {
                        File.Delete(setting.gameData);
                    }
                }
                catch
                {
                }
            }
        }

        //开始启动游戏
        var pinfo = new ProcessStartInfo
        {
            UseShellExecute = false
        };
        // FileName stays unset when the exe is missing; the start then fails and the game closes
        // again.
        if (File.Exists(setting.exe))
        {
            pinfo.FileName = setting.exe;
        }

        // Same state changes as the cloud path, made before the process starts so a failed start
        // can be undone.
        _enterGametime = Time.time;
        _isInGame = true;
        CommonModel.CurrentGameId = CommonModel.Ins.gameSetting.id;
        GameLoading.SetActive(true);
        //隐藏已选择游戏信息
        if (GameInfo.activeSelf)
        {
            GameInfo.SetActive(false);
        }

        Log.Ins.Info("进入游戏，启动主程序");
        // With FileName unset the working directory is null too, and Start throws into
        // StartGameProcess's catch.
        pinfo.WorkingDirectory = Path.GetDirectoryName(pinfo.FileName);
        // Only games whose id is a key of _gameLaunchNoUac get the repeated window-focus helper.
        _launch4J = _gameLaunchNoUac.ContainsKey(setting.id);
        _gameProcess = new Process();
        _gameProcess.StartInfo = pinfo;
        if (!StartGameProcess())
        {
            return;
        }
        Log.Ins.Info(pinfo.FileName);
        StartCoroutine(UpdateGameViewLoop());
    }

    /// <summary>
    /// Starts _gameProcess; a game that can't be started is closed again, so the loading panel and
    /// the in-game state don't stay behind.
    /// </summary>
    private bool StartGameProcess()
    {
        try
        {
            _gameProcess.Start();
            return true;
        }
        catch (Exception e)
        {
            Log.Ins.Info(e.Message);
            // Cleared before CloseGame so it doesn't query or kill a process that never started.
            _gameProcess = null;
            CloseGame();
            return false;
        }
    }

    /// <summary>
    /// 游戏运行期间的监视循环，游戏进程退出后关闭游戏
    /// </summary>
    /// <returns></returns>
    private IEnumerator UpdateGameViewLoop()
    {
        // Waits one frame, then checks once per frame whether the game process is still alive and
        // closes the game when it is gone.
        float time = Time.time;
        int showCount = 0;
        yield return 1;
        while (_isInGame && _gameProcess != null)
        {
            // The started process itself has exited: close and stop monitoring.
            if (_gameProcess.HasExited)
            {
                CloseGame();
                break;
            }

            bool check = false;
            try
            {
                // Also closes when no process with the started process's name remains.
                Process[] ps = Process.GetProcessesByName(_gameProcess.ProcessName);
                if (ps.Length == 0)
                {
                    CloseGame();
                    break;
                }
            }
            catch (Exception)
            {
                // A failed lookup is not treated as exit; the loop waits 0.1 s and tries again.
                check = true;
            }

            if (_launch4J && !check)
            {
                if (Time.time - time >= 3)
                {
                    GameSetting setting = CommonModel.Ins.gameSetting;
                    time = Time.time;
                    showCount++;
                    // Example: focus helper runs at about 3, 6 and 9 s; at the fourth 3-second
                    // mark, or once loading is hidden or no setting exists, _launch4J turns off.
                    if (GameLoading.activeSelf && showCount <= 3 && setting != null)
                    {
                        ShowCorrectWindow(setting.id);
                    }
                    else
                    {
                        _launch4J = false;
                        UnityEngine.Debug.Log("停止聚焦windows窗口");
                    }
                }
            }

            // Normal checks run every frame; after a failed lookup the loop backs off to 0.1 s.
            if (check)
            {
                yield return new WaitForSeconds(0.1f);
            }
            else
            {
                yield return 1;
            }
        }
    }

    /// <summary>
    /// Starts GameUikey.exe from the application folder if present; the id argument is not used.
    /// </summary>
    private void ShowCorrectWindow(int id)
    {
        // Same helper launch as in LaunchCloudGameManager.
        string startPath = GetRootPath();
        string appFile = Path.Combine(startPath, "GameUikey.exe");
        if (File.Exists(appFile))
        {
            Log.Ins.Info("SCW=>" + appFile);
            Process.Start(new ProcessStartInfo
            {
                WorkingDirectory = startPath,
                FileName = appFile,
                UseShellExecute = false
            });
        }
        else
        {
            Log.Ins.Info("没有找到聚焦脚本");
        }
    }

    /// <summary>
    /// 检索云游戏盘符管理器窗口，存在时启动聚焦程序
    /// </summary>
    private void LaunchCloudGameManager()
    {
        // Only acts when a window with this exact title exists; then starts the same GameUikey.exe
        // helper.
        IntPtr gameWindow = ScreenHelper.FindWindow(null, "云游戏盘符管理器");
        if (gameWindow == IntPtr.Zero)
        {
            return;
        }

        string startPath = GetRootPath();
        string appFile = Path.Combine(startPath, "GameUikey.exe");
        if (File.Exists(appFile))
        {
            Log.Ins.Info("SCW=>" + appFile);
            Process.Start(new ProcessStartInfo
            {
                WorkingDirectory = startPath,
                FileName = appFile,
                UseShellExecute = false
            });
        }
        else
        {
            Log.Ins.Info("没有找到聚焦脚本");
        }
    }

    /// <summary>
    /// 获取Exe路径
    /// </summary>
    /// <returns></returns>
    private string GetRootPath()
    {
        // Prefers the current directory when it contains the product exe, then the folder of the
        // running module, else null.
        string productName = Application.productName;
        string standalonePath = Environment.CurrentDirectory;
        string startPath = Path.Combine(standalonePath, productName + ".exe");
        if (File.Exists(startPath))
        {
            return standalonePath;
        }

        using (Process curr = Process.GetCurrentProcess())
        {
            string path = curr.MainModule.FileName;
            if (File.Exists(path))
            {
                return Path.GetDirectoryName(path);
            }
        }

        return null;
    }

    /// <summary>
    /// 游戏开始发送使用记录
    /// </summary>
    private void SendGameUseLog()
    {
        // Uploads a usage record only while a game runs with both a setting and a user.
        GameSetting setting = CommonModel.Ins.gameSetting;
        UserInfo user = CommonModel.Ins.userInfo;
        if (_isInGame && setting != null && user != null)
        {
            HttpRequest.Ins.UploadGameSave(user.openid, setting.id);
        }
    }

    /// <summary>
    /// 关闭游戏
    /// </summary>
    private void CloseGame()
    {
        // Hides both panels and clears the chosen game even when no game runs, so it also serves
        // as a plain cancel.
        if (GameLoading.activeSelf)
        {
            GameLoading.SetActive(false);
        }

        if (GameInfo.activeSelf)
        {
            GameInfo.SetActive(false);
        }

        //发送游戏关闭
        SendGameUseLog();
        // SendGameUseLog must run before the setting is cleared and before _isInGame turns false,
        // since it checks both.
        CommonModel.Ins.SetGameSetting(null);

        // Everything below only runs when a game was actually running.
        if (_isInGame == false)
        {
            return;
        }

        _isInGame = false;
        CommonModel.CurrentGameId = 0;
        // Switches the service video back on after a game ends.
        GameVideoPlayer.Instance.PlayVideo();
        CommonModel.Ins.enableServiceVideo = true;
        // Kills the game if it is still running; monitoring then stops because _isInGame is false
        // and the process is null.
        if (_gameProcess != null && !_gameProcess.HasExited)
        {
            _gameProcess.Kill();
            _gameProcess.Close();
        }

        _gameProcess = null;
        Log.Ins.Info("退出游戏");
        HideGameHelpView();
        // Blocks shortcut keys for 0.5 s after a game ends.
        SetLockChangeSelect(0.5f);
        // Window restoration is spread over several frames in a coroutine.
        StartCoroutine(ExecDelayTopWindow());
    }

    /// <summary>
    /// Restores the main window and brings the window manager to the top a frame at a time, with a
    /// second pass after 0.1 s, then reopens Explorer.
    /// </summary>
    IEnumerator ExecDelayTopWindow()
    {
        ScreenHelper.RestoreMainWindow();
        yield return 1;
        ScreenHelper.SetWindowManagerTop();
        yield return 1;
        ScreenHelper.CloseExplorer();
        yield return new WaitForSeconds(0.1f);
        // The second pass is skipped if a new game started in the meantime.
        if (!_isInGame)
        {
            ScreenHelper.SetWindowManagerTop();
            ScreenHelper.CloseExplorer();
        }

        yield return new WaitForSeconds(0.1f);
        ScreenHelper.OpenExplorer();
    }

    /// <summary>
    /// Public entry also used for the ExitGame message: ends the idle video if shown, then closes
    /// the game.
    /// </summary>
    public void OnGoHelpClick()
    {
        if (GameIdleVideoPlayer.Ins.gameObject.activeSelf)
        {
            _noPlayerIdleTime = 0;
            GameIdleVideoPlayer.Ins.gameObject.SetActive(false);
        }

        CloseGame();
        Log.Ins.Info("玩家手动点击了帮助按钮");
    }

    /// <summary>
    /// Public entry that opens the help overlay for 0.5 s during a running, fully loaded game that
    /// allows overlays.
    /// </summary>
    public void HookCatchHelp()
    {
        if (_isInGame == false)
        {
            return;
        }

        if (GameLoading.activeSelf)
        {
            return;
        }

        if (IsIgnoreGame)
        {
            return;
        }

        GameHelpMode mode = CommonModel.Ins.gameHelpMode;
        // A renew overlay younger than 20 s or a shutdown overlay younger than 5 s is not replaced
        // by help.
        if (_gameHelpView)
        {
            if (mode == GameHelpMode.renew)
            {
                if (Time.realtimeSinceStartup - _enterHelpTime < 20)
                {
                    return;
                }
            }
            else if (mode == GameHelpMode.shutdown)
            {
                if (Time.realtimeSinceStartup - _enterHelpTime < 5)
                {
                    return;
                }
            }
        }

        // If the overlay is already visible, these values shorten the running coroutine; e.g. a
        // renew overlay 25 s in ends 0.5 s after this call.
        _helpCountdownTime = 0.5f;
        _enterHelpTime = Time.realtimeSinceStartup;
        CommonModel.Ins.gameHelpMode = GameHelpMode.help;
        if (!_gameHelpView)
        {
            _ieShowHelpInGame = StartCoroutine(IE_ShowHelpInGame());
        }
    }

    /// <summary>
    /// Shows the remaining-time overlay for 60 s in renew mode; the pending flag is cleared even
    /// when no user is logged in.
    /// </summary>
    private void ShowHelpInGame()
    {
        if (IsIgnoreGame)
        {
            return;
        }

        // Clearing the flag stops CountdownUpdate from calling this again for the same game.
        CommonModel.Ins.remainTimeReminderPending = false;
        if (CommonModel.Ins.userInfo == null)
        {
            return;
        }

        _helpCountdownTime = 60;
        _enterHelpTime = Time.realtimeSinceStartup;
        CommonModel.Ins.gameHelpMode = GameHelpMode.renew;
        if (!_gameHelpView)
        {
            _ieShowHelpInGame = StartCoroutine(IE_ShowHelpInGame());
        }
        else
        {
            Log.Ins.Info("重复显示取消");
        }

        Log.Ins.Info("时间提醒");
    }

    /// <summary>
    /// Shows the shutdown overlay for 15 s; CheckShutdownTime calls this each minute inside the
    /// final five minutes.
    /// </summary>
    private void ShowGameShutdown()
    {
        if (IsIgnoreGame)
        {
            return;
        }

        if (CommonModel.Ins.userInfo == null)
        {
            return;
        }

        // When the overlay is already visible only the mode and timing change; the running
        // coroutine keeps showing it.
        _helpCountdownTime = 15;
        _enterHelpTime = Time.realtimeSinceStartup;
        CommonModel.Ins.gameHelpMode = GameHelpMode.shutdown;
        if (!_gameHelpView)
        {
            _ieShowHelpInGame = StartCoroutine(IE_ShowHelpInGame());
        }
        else
        {
            Log.Ins.Info("重复显示取消");
        }

        Log.Ins.Info("机台侠机通知");
    }

    /// <summary>
    /// True while loading is shown or when the chosen game's setting disables overlays; overlay
    /// paths then do nothing.
    /// </summary>
    private bool IsIgnoreGame
    {
        get
        {
            if (GameLoading.activeSelf)
            {
                return true;
            }

            GameSetting gamesetting = CommonModel.Ins.gameSetting;
            //当前游戏可覆盖机台小侠
            if (gamesetting != null && gamesetting.overlayDisable)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Stops the overlay coroutine early and undoes its display changes itself, because a stopped
    /// coroutine doesn't run its closing code.
    /// </summary>
    private void HideGameHelpView()
    {
        if (!_gameHelpView)
        {
            return;
        }

        _gameHelpView = false;
        // Window-manager top state is only removed while a game runs.
        if (_ieShowHelpInGame != null)
        {
            StopCoroutine(_ieShowHelpInGame);
            _ieShowHelpInGame = null;
        }

        if (_isInGame)
        {
            ScreenHelper.RemoveWindowManageTop();
        }

        Camera.main.GetComponent<TransparencyCamera>().enabled = false;
        transform.parent.GetComponent<Canvas>().enabled = true;
        GameHelp.SetActive(false);
    }

    /// <summary>
    /// 游戏中才有的帮助功能
    /// </summary>
    /// <returns></returns>
    IEnumerator IE_ShowHelpInGame()
    {
        // Swaps the normal canvas for the transparency camera and shows GameHelp, keeps it up for
        // _helpCountdownTime of real time, then restores everything and refocuses the game.
        _gameHelpView = true;
        Log.Ins.Info("启动游戏置顶主程序");
        TransparencyCamera transparencyCamera = Camera.main.GetComponent<TransparencyCamera>();
        transparencyCamera.enabled = true;
        Canvas canvas = transform.parent.GetComponent<Canvas>();
        canvas.enabled = false;
        GameHelp.SetActive(true);

        // Pushes the window to the top only on the first three frames, then just waits.
        int topCount = 0;
        do
        {
            if (topCount < 3)
            {
                topCount++;
                ScreenHelper.SetWindowManagerTop();
                ScreenHelper.TrySetActiveWindow();
            }

            yield return 1;
        } while (Time.realtimeSinceStartup - _enterHelpTime < _helpCountdownTime);

        // Restores the normal canvas and panel once the span has passed.
        _gameHelpView = false;
        ScreenHelper.RemoveWindowManageTop();
        transparencyCamera.enabled = false;
        canvas.enabled = true;
        GameHelp.SetActive(false);
        _ieShowHelpInGame = null;
        // Focus goes back to the game by looking up a window titled with the game's process name.
        if (_isInGame && _gameProcess != null && !_gameProcess.HasExited)
        {
            IntPtr handle = ScreenHelper.FindWindow(null, _gameProcess.ProcessName);
            if (handle != IntPtr.Zero)
            {
                ScreenHelper.SetActiveWindow(handle);
                ScreenHelper.SetFocus(handle);
                ScreenHelper.SetForegroundWindow(handle);
                Log.Ins.Info("启动游戏窗口间隔 => " + handle);
            }
        }
    }

    /// <summary>
    /// Kills a still-running game when the application quits; any error while doing so is ignored.
    /// </summary>
    private void OnApplicationQuit()
    {
        try
        {
            if (_gameProcess != null)
            {
                if (!_gameProcess.HasExited)
                {
                    _gameProcess.Kill();
                    _gameProcess.Close();
                }

                _gameProcess = null;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Callback for the start-up timer set in Awake.
    /// </summary>
    private void DelayLaunchCloudGameManager()
    {
        LaunchCloudGameManager();
    }
}
