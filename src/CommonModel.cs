/*
 * Holds the lobby and cabinet state in one lazily created singleton. It covers the payment mode,
 * the player's token and login, the scanned player's remaining game time, adult-verification
 * flags, the ad and shutdown schedules, match mode, and JSON config files found next to the
 * executable or at configured paths. Most setters store the value and then raise a model event
 * through Event so that views can refresh; some raise it only when the value really changes.
 * Stored timestamps use Unity's Time.time, and 0 means "not started". Because the constructor does
 * the file and preference reads, the first access to Instance performs I/O.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Newtonsoft.Json;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using lo;
using LocalData = lo;
using EventID = ModelMessageType;
using MsgNames = ModelMessageType;

public class CommonModel : common.ModelBase
{
    /// <summary>
    /// Created on the first read of Instance and never replaced afterwards.
    /// </summary>
    private static CommonModel _ins;

    /// <summary>
    /// Kept non-negative by the coin setter. ClearMatchMode writes it directly, so that reset
    /// raises no CHANGE_COIN.
    /// </summary>
    private int _coin;

    //设备ID
    private string _deviceID;

    //玩家token
    private string _playerToken;

    //玩家ID
    private string _playerId;

    //游戏版本
    private string _gameVersion;

    //是否启用旋转抖动
    private bool _enableRotateShake;

    //游戏启动时间
    private float _gameStartTime;

    //微信用户信息
    private UserInfo _userInfo;

    //上次更新存档时间
    private float _lastUpdateSaveTime;

    //剩余时间计时
    private float _saveProcessPush;
    
    //上次游戏时间
    public float lastGameTimeRequest;
    /// <summary>
    /// lastGameTimeRequest, above, is subtracted from userInfo.saveTime in _saveRemainingTime and
    /// is reduced by the paid amount in UpdateTime. It is zeroed when the player changes or logs
    /// out, and lastGameTime is zeroed only in LogOut.
    /// </summary>
    public float lastGameTime;

    //灵力帮助提示模式
    private GameHelpMode _gameHelpMode;

    //本次游戏时间是否有变化
    private bool _gameTimeChanged;

    //玩家头像
    public string avatarURL;
    /// <summary>
    /// Written through avatarTexture, whose setter raises CHANGE_AVATAR_TEXTURE on every
    /// assignment.
    /// </summary>
    private Texture2D _avatarTexture;

    //成人认证更新时间
    private float _adultVerifyUpdateTime;

    //成人认证状态
    public AdultVerifyType customAdultVerify;

    //帮助轨迹计时
    private float _showHelpUpdateTime;

    //游戏表格是否加载完成
    private bool _gameTableLoadFinish;

    //场景规则序号
    private int _machSceneRule;

    //机器人参数
    private PlayConfig playConfig;

    //端口配置
    private PortConfig portConfig;

    /// <summary>
    /// These three caches are filled on the first successful read by LogoTexture, HelpTexture and
    /// TestCode and are reused afterwards.
    /// </summary>
    private Texture2D defaultLogoTexture;
    private Texture2D defaultHelpTexture;
    private string _testCode;

    //支付方式
    private PayType _payType = PayType.weimaqi;

    /// <summary>
    /// Group 1 captures the word characters after "player/" and becomes the weimaqi token once
    /// upper-cased.
    /// </summary>
    private Regex MfPlayerRegex = new Regex(@"player/(\w+)");

    public readonly int minInterval = 5;
    public readonly int maxInterval = 300;
	
	//该次游戏没有产生一条鱼
    private bool _notCreateFish = true;

    //成人认证记录
    private Dictionary<int, bool> _adultVerifyPlayers = new Dictionary<int, bool>();

    //生成鱼的规则记录
    private int[] arrSceneRule = { 1, 2, 3 };

    //点击记录
    private List<ClickRecord> _clickRecords = new List<ClickRecord>();

    /// <summary>
    /// ReadPlayConfig runs first so that playConfig is never null afterwards; laserCost and
    /// showHelpTime read it without a null check.
    /// </summary>
    public CommonModel()
    {
        ReadPlayConfig();
        InitPayType();
        InitADTime();
    }

    // The lobby's other name for the instance.
    public static CommonModel Ins => Instance;

    /// <summary>
    /// Lazily creates the single instance, which runs the constructor's file and preference reads.
    /// </summary>
    public static CommonModel Instance
    {
        get
        {
            if (_ins == null)
            {
                _ins = new CommonModel();
            }
            return _ins;
        }
    }

    /// <summary>
    /// Payment mode defaults to weimaqi and switches to dorvibex only when a file with that name
    /// sits next to the executable. Any error while checking keeps the default.
    /// </summary>
    private void InitPayType()
    {
        string path = "dorvibex";
        // Resolved against the directory of the running executable, not the current working
        // directory, so the marker is found wherever the process is started from.
        path = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), path);
        try
        {
            if (File.Exists(path))
            {
                _payType = PayType.dorvibex;
            }
        }
        catch (Exception)
        {
        }
        // Logs the chosen mode even when the check failed and the default was kept.
        Debug.Log("支付方式:" + payType.ToString());
    }

    public PayType payType
    {
        get => _payType;
        set => _payType = value;
    }

    public bool isDorvibex
    {
        get { return payType == PayType.dorvibex; }
    }

    public bool isDorvibexSdk
    {
        get { return payType == PayType.dorvibex_sdk; }
    }

    public bool isHuanQuLe
    {
        get
        {
            return false;
        }
    }

    public bool isWeimaqi
    {
        get { return payType == PayType.weimaqi; }
    }

    //检测器
    public bool isDetector { get; set; }

    private bool _isMatchMode;
    private bool _isRankMatchMode;

    /// <summary>
    /// Resets both match flags, the coin count and the help-track timer without raising any events.
    /// </summary>
    public void ClearMatchMode()
    {
        _isMatchMode = false;
        _isRankMatchMode = false;
        _coin = 0;
        _showHelpUpdateTime = 0;
    }
    
    public bool isMatchMode
    {
        get => _isMatchMode;
        private set => _isMatchMode = value;
    }
    
    public bool isRankMatchMode
    {
        get => _isRankMatchMode;
        private set => _isRankMatchMode = value;
    }

    public void EnterMatchMode()
    {
        isMatchMode    = true;
        // Starts the help-track clock that trackShowHelpTime counts down from and
        // trackShowHelpInitTime counts up from.
        _showHelpUpdateTime = Time.time;
        Event(EventID.ENTER_MATCH);
    }
    
    public void EnterRankMatchMode()
    {
        isRankMatchMode = true;
        // Goes through the _gameLoadFinish setter, so TABLE_LOAD_FINISH fires when the flag was
        // set, and then FORCE, the same event ForceGameOver raises.
        if (_gameLoadFinish)
            _gameLoadFinish = false;
        Event(EventID.FORCE);
    }
    
    //返回主场景
    public void BackToMainScene()
    {
        // Loads build scene 0 through UpdateGameType, which does nothing if gameType is already 0.
        UpdateGameType(0);
    }

    public int coin
    {
        get => _coin;
        set
        {
            // Negative amounts clamp to 0, for example setting -5 stores 0. CHANGE_COIN fires even
            // when the stored value did not change.
            if (value >= 0)
                _coin = value;
            else
                _coin = 0;
            Event(EventID.CHANGE_COIN);
        }
    }

    public bool IsOverLimit(int value)
    {
        // The comparison is strict: 10000 is within the limit and 10001 is over it.
        return value > 10000;
    }

    public LocalData.GameSetting currentGame { get; private set; }

    public void SetCurrentGame(LocalData.GameSetting setting)
    {
        currentGame = setting;
        // A null setting is accepted: it is logged as empty and CHANGE_CURRENT_GAME still fires.
        if (setting != null)
            Log.instance.LogInformation(string.Format("当前游戏:{0},{1}", setting.id, setting.name));
        else
            Log.instance.LogInformation("当前游戏为空");
        Event(EventID.CHANGE_CURRENT_GAME);
    }

    public void CloseGame()
    {
        Event(EventID.CLOSE_GAME);
    }

    //玩家token
    public string PlayerToken
    {
        get => _playerToken;
        set
        {
            // The raw value is stored first, and the derived token and validity are reset, so a
            // value that fails to match leaves the player with no valid token.
            _playerToken = value;
            _haveToken = null;
            _haveValidToken = false;
            if (isDorvibex)
            {
                // For dorvibex the whole match is kept as the token, starting at "token/player/".
                var matchResult = new Regex(@"token/player/(.*){32}").Match(value);
                if (matchResult.Success)
                {
                    _haveValidToken = true;
                    _haveToken = matchResult.Groups[0].Value;
                }
                else
                {
                    Log.instance.LogInformation("未匹配出乐遥遥token");
                }
            }
            else if (isWeimaqi)
            {
                // For "abc/player/ab12/x", group 0 is "player/ab12" and group 1 is "ab12".
                var matchResult = MfPlayerRegex.Match(value);
                if (matchResult.Success)
                {
                    var res = matchResult.Groups[1].Value.ToUpper();
                    var fullPath = matchResult.Groups[0].Value;
                    // The token is the player code after "player/", upper-cased: for "player/ab12"
                    // it is "AB12". The weimaqi key stores that same string.
                    _haveToken = res;
                    _haveValidToken = true;
                    PlayerRefUtils.weimaqi_player_key = _haveToken;
                }
                else
                {
                    Log.instance.LogInformation("未匹配出维摩诘tokencode");
                }
            }
            // A token that was extracted but not validated still counts as valid if local device
            // settings exist for it.
            if (!_haveValidToken && !string.IsNullOrEmpty(_haveToken))
            {
                LocalData.DeviceSetting setting = LocalDataUtil.GetDeviceSettingPrimary(_haveToken);
                _haveValidToken = setting != null;
            }

            // Only a validated token is passed on to CloudGameModel.
            if (_haveValidToken)
            {
                CloudGameModel.GetInstance().TrySetDeviceToken(_haveToken);
            }
            
            // CHANGE fires on every assignment, including ones where nothing matched.
            Event(EventID.CHANGE);
        }
    }

    //login token
    public string _haveToken { get; set; } = null;
    
    //have valid login token
    public bool _haveValidToken { get; private set; } = false;

    //设备ID
    public string DeviceID
    {
        get => _deviceID;
        set => _deviceID = value;
    }
    
    //玩家ID
    public string PlayerId
    {
        get => _playerId;
        set
        {
            _playerId = value;
            // A non-empty player id marks the login valid on its own; clearing the id marks it
            // invalid, whatever the token state.
            _haveValidToken = !string.IsNullOrEmpty(value);
            Event(EventID.CHANGE_USER_INFO);
        }
    }

    //游戏版本
    public string GameVersion
    {
        get => _gameVersion;
        set
        {
            _gameVersion = value;
            Event(EventID.CHANGE_GAME_VERSION);
        }
    }
    
    //是否启用倾斜震动
    public bool isOpenRotateShake
    {
        get => _enableRotateShake;
        set
        {
            // Repeated assignments of the same value raise no OPEN event.
            if (_enableRotateShake == value) return;
              
            _enableRotateShake = value;
            Event(EventID.OPEN);
        }
    }
    
    //本次玩游戏时间
    public int NowGameTime { get; set; }

    //本次游戏时间
    public float nowGameTime
    {
        get
        {
            // Seconds since _gameStartTime, which LogOut and the clearing of userInfo set. For a
            // start at 100 and Time.time 130 this gives 30; it is 0 before any start.
            if (_gameStartTime > 0)
                return Time.time - _gameStartTime;
            else
                return 0;
        }
    }

    //微信玩家信息
    public UserInfo userInfo
    {
        get => _userInfo;
        set
        {
            // The requested-time offset survives only when the same player (same openid) is
            // assigned again; clearing or switching players resets it.
            if (value == null)
                lastGameTimeRequest = 0;
            else if (_userInfo != null && _userInfo.openid != value.openid)
                lastGameTimeRequest = 0;

            //玩家信息有变化
            if (value != null)
            {
                // Marks the game time as changed for a first player or a different player, not for
                // a refresh of the same one.
                if (_userInfo == null || _userInfo.openid != value.openid)
                {
                    gameTimeChanged = true;
                }
            }

            if (value != null)
            {
                if (_userInfo == null || _userInfo.openid != value.openid)
                {
                    // A new player with no saved time gets a timestamp here; one who has time gets
                    // 0. The _remainingTime setter raises ADD_CHARGE when this changes.
                    if (value.saveTime == 0)
                        _remainingTime = Time.time;
                    else
                        _remainingTime = 0;
                    // The old player's save list is dropped before the new player's saves are
                    // requested by openid.
                    GameModel.Instance.ClearAllGameSaveInfo();
                    HttpRequest.Instance.GetUserSaveGames(value.openid);
                }

                // Runs on every non-null assignment, even for the same player.
                CloudGameModel.GetInstance().RequestSetOpenId(value.openid);
            }
            else
            {
                _remainingTime = 0;
                // When a logged-in player is cleared, the game clock restarts and their save list
                // is dropped.
                if (_userInfo != null)
                {
                    _gameStartTime = Time.time;
                    GameModel.Instance.ClearAllGameSaveInfo();
                }
            }

            // Assigned only after the comparisons above, which need the previous player.
            _userInfo = value;
            // With saved time, the 30-second activity tick is disarmed (0). Otherwise it is armed
            // from now, and isTickActivity starts reporting once the player has no time left.
            if (value != null && value.saveTime > 0)
            {
                _lastUpdateSaveTime = 0;
            }
            else
            {
                _lastUpdateSaveTime = Time.time;
            }
            Event(EventID.CHANGE_GAME_TIME);
        }
    }

    //获得免费游戏时间
    public void AddUserFreeTime(BuyTimeRespondData data)
    {
        // Ignored when no player is present or when the grant's openId belongs to someone else.
        if (_userInfo == null)
        {
            Log.instance.LogInformation("获得免费游戏时间公众号Id错误，Nil!");
            return;
        }

        //个人信息
        if (_userInfo.openid != data.openId)
        {
            Log.instance.LogInformation($"玩家个人信息错误,{_userInfo.nickname}, {_userInfo.openid}!={data.openId}");
            return;
        }

        // The granted time replaces the saved time rather than being added to it.
        _userInfo.saveTime = data.gameTime;
        // Cancels any logout countdown and disarms the activity tick, because the player has time
        // again.
        triggerLogout = 0;
        _lastUpdateSaveTime = _remainingTime = 0;
        gameTimeChanged = true;

        Event(EventID.ADD_FREE);
        Log.instance.LogInformation($"{_userInfo.nickname}获得免费时间{data.gameTime}，免费时间结束，重新请求免费时间");
    }
    
    //pay
    public void UpdateTime(int total, int paid)
    {
        if (_userInfo == null)
        {
            return;
        }

        // Worked case: request 50, saveTime 300, paid 30, total 270 gives request 20 and saveTime
        // 270, which stays as is. With total 200 instead, the drift of 70 is at least 1, so
        // saveTime becomes 200 and the server's total wins.
        lastGameTimeRequest -= paid;
        if (lastGameTimeRequest < 0)
            lastGameTimeRequest = 0;
        _userInfo.saveTime -= paid;
        if (_userInfo.saveTime < 0)
            _userInfo.saveTime = 0;
        if (Mathf.Abs(_userInfo.saveTime - total) >= 1.0f)
            _userInfo.saveTime = total;
        // Exhausted time re-arms the activity tick and stamps _remainingTime with now.
        if (_userInfo.saveTime == 0)
            _lastUpdateSaveTime = _remainingTime = Time.time;
        // Time used up starts the logout countdown.
        triggerLogout = _userInfo.saveTime == 0 ? Time.time : 0;
        Event(EventID.ADD_CHARGE);
    }

    //定时用户活动状态
    public bool isTickActivity
    {
        get
        {
            // Reading this has a side effect: a true result re-arms the timer, so each read
            // consumes the tick. Armed at 100, a read at 125 gives false, a read at 131 gives true
            // and re-arms at 131, and the next true comes after 161. It only ticks while a player
            // is present with no remaining time.
            if (_userInfo != null && _saveRemainingTime == 0 && _lastUpdateSaveTime > 0)
            {
                if (Time.time - _lastUpdateSaveTime > 30)
                {
                    _lastUpdateSaveTime = Time.time;
                    return true;
                }
            }
            return false;
        }
    }

    //存档剩余时间
    public float _remainingTime
    {
        // Holds either 0 or a Time.time stamp. The private setter raises ADD_CHARGE only when the
        // value changes.
        get => _saveProcessPush;
        private set
        {
            if (_saveProcessPush == value) return;
            _saveProcessPush = value;
            Event(EventID.ADD_CHARGE);
        }
    }

    //退出登录
    public void LogOut()
    {
        // CLOSE is raised before anything is cleared, so handlers still see the old player;
        // USER_LOGOUT follows after the reset.
        Event(EventID.CLOSE);
        if (_userInfo != null)
            GameModel.Instance.ClearAllGameSaveInfo();
        // Assigns the field directly and bypasses the userInfo setter, so no openid is sent to the
        // cloud model and no CHANGE_GAME_TIME fires.
        _userInfo = null;
        _gameStartTime = Time.time;
        lastGameTimeRequest = 0;
        lastGameTime = 0;
        _lastUpdateSaveTime = 0;
        _remainingTime = 0;
        triggerLogout = 0;
        Event(EventID.USER_LOGOUT);
    }

    //剩余多少秒游戏时间
    public int _saveRemainingTime
    {
        get
        {
            if (_userInfo != null)
            {
                // Rounds up and floors at 0: saveTime 100 with request 30.5 gives ceil(69.5) = 70,
                // and request 120 gives 0.
                return Mathf.Max(0, Mathf.CeilToInt(_userInfo.saveTime - lastGameTimeRequest));
            }
            else
            {
                return 0;
            }
        }
    }

    public GameHelpMode gameHelpMode
    {
        get => _gameHelpMode;
        set
        {
            // Raises UPDATE_HELP_MODE only on an actual change.
            if (_gameHelpMode == value) return;
            _gameHelpMode = value;
            Event(EventID.UPDATE_HELP_MODE);
        }
    }

    public bool gameTimeChanged
    {
        get => _gameTimeChanged;
        set
        {
            // Raises CHANGE_GAME_TIME_CHANGED only on an actual change; the userInfo setter and
            // AddUserFreeTime set it to true.
            if (_gameTimeChanged == value) return;
            _gameTimeChanged = value;
            Event(EventID.CHANGE_GAME_TIME_CHANGED);
        }
    }

    public Texture2D avatarTexture
    {
        get => _avatarTexture;
        set
        {
            _avatarTexture = value;
            Event(EventID.CHANGE_AVATAR_TEXTURE);
        }
    }

    //是否生成鱼记录
    public bool GetNotCreateFish
    {
        get => _notCreateFish;
        set
        {
            // Raises CHANGE_NOT_CREATE_FISH on every assignment.
            _notCreateFish = value;
            Event(EventID.CHANGE_NOT_CREATE_FISH);
        }
    }

    #region 成人认证

    public bool customAdultVerifyStatus { get; private set; }
    
    public float AdultVerifyUpdateTime
    {
        get
        {
            // Elapsed seconds since StartAdultVerify or the last flip of the combined status, or 0
            // if neither has happened.
            if (_adultVerifyUpdateTime > 0)
                return Time.time - _adultVerifyUpdateTime;
            else
                return 0;
        }
    }

    public void StartAdultVerify()
    {
        _adultVerifyUpdateTime = Time.time;
    }

    public void SetAdultVerify(int topicID, bool status)
    {
        // Each topic keeps its own status, and the combined status is true if any topic is true.
        // With {1: true}, setting 2 to false leaves it true with no event; setting 1 to false then
        // flips it to false, stamps the time and raises ADD_CHANGE_FIRST.
        _adultVerifyPlayers[topicID] = status;
        bool newStatus = false;
        foreach (bool value in _adultVerifyPlayers.Values)
        {
            if (value)
            {
                newStatus = true;
                break;
            }
        }
        if (customAdultVerifyStatus != newStatus)
        {
            customAdultVerifyStatus = newStatus;
            _adultVerifyUpdateTime = Time.time;
            Event(EventID.ADD_CHANGE_FIRST);
        }
    }

    //夜间成人认证链接
    public string nightAdultVerifyURL { get; set; }

    //启用夜间成人验证
    public void EnableNightAdultVerify(string url)
    {
        nightAdultVerifyURL = url;
        // Raises the event even when the same URL is set again.
        Event(EventID.CHANGE_CUSTOM_ADULT_VERIFY_URL);
    }

    public bool requestADTime { get; private set; }
    public DateTime adNextTime { get; private set; }

    private void InitADTime()
    {
        int oEnableHour;
        int oEnableMinute;
        requestADTime = PlayerRefUtils.TryGetEnableRequestADTime(out oEnableHour, out oEnableMinute);
        if (requestADTime)
        {
            // An out-of-range saved time disables the ad request and leaves adNextTime at its
            // default.
            if (oEnableHour < 0 || oEnableHour > 23 || oEnableMinute < 0 || oEnableMinute > 59)
            {
                this.requestADTime = false;
                Log.instance.LogInformation("广告时间设置错误,hour=" + oEnableHour + ",minute=" + oEnableMinute);
                return;
            }

            SetADTime(oEnableHour, oEnableMinute);
            Log.instance.LogInformation("加载用户历史广告时间:" + oEnableHour + ":" + oEnableMinute);
        }
    }

    public void SetPlayerADTime(int hour, int minute)
    {
        // Invalid input is ignored silently and keeps the previous schedule. Valid input is both
        // scheduled and saved to preferences.
        if (hour < 0 || hour > 23 || minute < 0 || minute > 59) return;
        requestADTime = true;
        SetADTime(hour, minute);
        PlayerRefUtils.EnableRequestADTime(hour, minute);
    }

    private void SetADTime(int hour, int minute)
    {
        var now = DateTime.Now;
        var nextTime = new DateTime(now.Year, now.Month, now.Day, hour, minute, 0);
        // Picks the next occurrence in local time. At 14:30, a setting of 18:00 gives today 18:00,
        // while 09:00 or 14:30 itself gives tomorrow, because an equal time counts as passed.
        if (now.Ticks >= nextTime.Ticks)
        {
            nextTime = nextTime.AddDays(1);
        }

        adNextTime = nextTime;
    }
    
    public HashSet<int> dontShowTargets { get; private set; }
    
    public void SetDontShowTargets(List<int> targetIndexs)
    {
        // An empty list changes nothing, so dontShowTargets keeps its previous value, which is
        // null if never set.
        if(targetIndexs.Count == 0) return;
        var soreTarget = PlayerRefUtils.hideGamelds();
        var hasTartget = new HashSet<int>();
        soreTarget.AddRange(targetIndexs);
        // Merges the stored ids from hideGamelds with the new ones; the HashSet removes duplicates
        // and ids of 0 or below are dropped. Stored [3, 0] plus new [3, 5] gives {3, 5}. The
        // result is stored, persisted, passed to CheckUpdate and announced, in that order.
        foreach (var target in soreTarget)
        {
            if (target > 0)
                hasTartget.Add(target);
        }
        dontShowTargets = hasTartget;
        PlayerRefUtils.hideGameIds(hasTartget);
        CheckUpdate.Instance.UpdateShowAD(hasTartget);
        Event(EventID.UPDATE_DONT_SHOW_TARGETS);
    }

    public void PutUserContrbuteIds(List<int> userContrbuteIds)
    {
        var lastIds = PlayerRefUtils.GetLastUserContributeIds();
        // A null list from either side counts as empty, so null and [] compare equal and nothing
        // is written.
        if (userContrbuteIds == null) userContrbuteIds = new List<int>();
        if (lastIds == null) lastIds = new List<int>();

        // The comparison depends on order: [1, 2] against a stored [2, 1] counts as a change and
        // is persisted with UPDATE_USER_CONTRIBUTE.
        if (userContrbuteIds.Count == lastIds.Count)
        {
            bool isSame = true;
            for (int i = 0; i < userContrbuteIds.Count; i++)
            {
                if (userContrbuteIds[i] != lastIds[i])
                {
                    isSame = false;
                    break;
                }
            }
            if (isSame) return;
        }
        
        PlayerRefUtils.SetLastUserContributeIds(userContrbuteIds);
        Event(EventID.UPDATE_USER_CONTRIBUTE);
    }

    #endregion


    #region 帮助

    public float showHelpTime
    {
        // The track length comes from PlayConfig.trackTime, which defaults to 60 seconds.
        get { return ReadPlayConfig().trackTime; }
    }

    //轨迹消失时间
    public float trackShowHelpTime
    {
        get
        {
            // Before the clock starts this is the full track time. After that it is the rounded
            // remainder, floored at 0: a track of 60 started at 10 gives round(34.6) = 35 at
            // Time.time 35.4.
            if (_showHelpUpdateTime == 0)
                return showHelpTime;
            else
            {
                return Mathf.Max(0, Mathf.Round(showHelpTime - (Time.time - _showHelpUpdateTime)));
            }
        }
    }

    //轨迹消失时间
    public float trackShowHelpInitTime
    {
        get
        {
            if (_showHelpUpdateTime == 0)
                return 0;
            // Rounded seconds since the help clock started, or 0 before it starts.
            return Mathf.Round(Time.time - _showHelpUpdateTime);
        }
    }

    public bool _gameLoadFinish
    {
        get { return _gameTableLoadFinish; }
        set
        {
            // Raises TABLE_LOAD_FINISH only on an actual change.
            if (_gameTableLoadFinish == value) return;
            _gameTableLoadFinish = value;
            Event(EventID.TABLE_LOAD_FINISH);
        }
    }

    //强制结束游戏
    public void ForceGameOver()
    {
        Event(EventID.FORCE);
    }

    //退出比赛房间
    public void ExitRoomMatch()
    {
        Event(EventID.EXIT_ROOM);
    }

    #endregion

    #region Logo

    //是否需要刷新logo
    public void RefreshLogo()
    {
        Event(EventID.LOGO);
    }
    
    public void EnableHepelText()
    {
        Event(EventID.HELP);
    }

    #endregion

    //首页游戏类型
    public int sceneType { get; set; }

    //游戏类型
    public int gameType { get; private set; }
    
    public void UpdateGameType(int gameType = 0)
    {
        // Skips reloading when the index is unchanged. The index is a build scene index, and
        // Single mode unloads the scenes currently open.
        if (this.gameType == gameType) return;
        this.gameType = gameType;
        UnityEngine.SceneManagement.SceneManager.LoadScene(gameType, UnityEngine.SceneManagement.LoadSceneMode.Single);
    }

    //是否退出游戏
    public bool exitGame { get; private set; }

    public void StartExitGame()
    {
        // Nothing in this class sets exitGame back to false, so CanStartGame stays false from here
        // on.
        exitGame = true;
        Event(EventID.START_EXIT);
    }

    private void LoadExitScene()
    {
        // Each call advances the scene rotation, because the MachGameSceneId getter mutates
        // _machSceneRule.
        UnityEngine.SceneManagement.SceneManager.LoadScene(MachGameSceneId);
    }

    public int MachGameSceneId
    {
        get
        {
            // Cycles through arrSceneRule on every read: starting from 0 the reads return 1, 2, 3,
            // then wrap to 1 once the counter passes 3. step exposes the counter's position.
            _machSceneRule++;
            if (_machSceneRule > arrSceneRule.Length)
                _machSceneRule = 1;
            return arrSceneRule[_machSceneRule - 1];
        }
    }

    //是否在短时间内重复点击同一位置
    public bool IsRepeatClick(Vector3 position, float distance = 100f, float interval = 1f)
    {
        ClickRecord record;
        if (_clickRecords.Count > 0)
        {
            // Once more than 20 records accumulate, the oldest 10 are discarded before the scan.
            if (_clickRecords.Count > 20)
                _clickRecords.RemoveRange(0, 10);
            for (int i = 0; i < _clickRecords.Count; i++)
            {
                record = _clickRecords[i];
                // Records outside the interval, or with time 0, are removed during the scan, and
                // i-- keeps the loop on the element that moved into the slot. A click at (0,0) at
                // t=5 makes one at (50,0) at t=5.5 a repeat; at t=6.2 the old record expires and
                // the new click is recorded.
                if (record.time > 0 && Time.time - record.time < interval)
                {
                    // A repeat returns early, so the repeated click itself is not recorded.
                    if (Vector3.Distance(record.position, position) < distance)
                        return true;
                }
                else
                {
                    _clickRecords.RemoveAt(i);
                    i--;
                }
            }
        }
        record = new ClickRecord { time = Time.time, position = position };
        _clickRecords.Add(record);
        return false;
    }

    //获取不与已有元素重叠的随机位置
    public Vector3 GetRandomPosition<T>(Rect itemRect, Rect areaRect, List<T> items = null)
    {
        Vector3 position = default(Vector3);
        float minX = itemRect.width;
        float minY = itemRect.height;
        int count = 0;
        int tryCount = 0;
        bool valid = true;
        if (items != null)
            count = items.Count;
        while (true)
        {
            // Each axis is drawn so that the item stays inside an area centred on 0: for an area
            // 500 wide and an item 100 wide, x falls in [-200, 200]. z stays 0.
            position.x = (areaRect.width - itemRect.width) / 2f * Random.Range(-1f, 1f);
            position.y = (areaRect.height - itemRect.height) / 2f * Random.Range(-1f, 1f);
            valid = true;
            for (int i = 0; i < count; i++)
            {
                // Each element of items is cast to Component and its local position is used, so
                // items are expected to be components.
                Component item = items[i] as Component;
                // Positions count as overlapping only when they are closer than the item size on
                // both axes.
                if (Mathf.Abs(item.transform.localPosition.x - position.x) < minX &&
                    Mathf.Abs(item.transform.localPosition.y - position.y) < minY)
                {
                    valid = false;
                    break;
                }
            }
            if (valid)
                break;
            tryCount++;
            // After every 20 failed tries the required spacing shrinks by 1.5 (90, then 60, then
            // 40), so a crowded area accepts closer positions instead of retrying at the same
            // spacing.
            if (tryCount >= 20)
            {
                tryCount = 0;
                minX /= 1.5f;
                minY /= 1.5f;
            }
        }
        return position;
    }

    //在线玩家数
    public int onlinePlayers { get; private set; }

    //进入游戏的玩家数
    public int onlinePlayersEnterGame { get; private set; }

    public int laserCost
    {
        get { return playConfig.laserCost; }
    }

    //获取在线玩家数
    public void UpdatePlayers(int fireCZID, int fireCNICK)
    {
        // fireCZID 0 updates the online count and any other value updates the entered-game count.
        // The second argument is added, not assigned.
        if (fireCZID == 0)
        {
            onlinePlayers += fireCNICK;
            Event(EventID.ADD);
        }
        else
        {
            onlinePlayersEnterGame += fireCNICK;
            Event(EventID.UPDATE_ENTER_PLAYERS);
        }
    }
    
    //配置
    public GameSetting ReadGameSetting()
    {
        FileInfo file = new FileInfo(Config.GameSettingPath);
        try
        {
            // A missing file returns a new default GameSetting. Read errors are shown as a toast
            // and also fall back to defaults, and nothing is cached between calls.
            if (file.Exists)
            {
                JsonTextReader reader = new JsonTextReader(File.OpenText(Config.GameSettingPath));
                JsonSerializer serializer = new JsonSerializer();
                GameSetting data = serializer.Deserialize<GameSetting>(reader);
                reader.Close();
                reader.Close();
                return data;
            }
        }
        catch (Exception e)
        {
            AndroidInterface.ShowToast("读取配置文件失败，" + e.Message);
        }

        return new GameSetting();
    }

    public void WriteGameSetting(GameSetting data)
    {
        FileInfo file = new FileInfo(Config.GameSettingPath);
        // Creates the folder first so that CreateText can write the file; an existing file is
        // overwritten with the JSON followed by a newline.
        if (!file.Directory.Exists)
        {
            file.Directory.Create();
        }

        try
        {
            StreamWriter writer = file.CreateText();
            JsonTextWriter writer1 = new JsonTextWriter(writer);
            JsonSerializer serializer = new JsonSerializer();
            serializer.Serialize(writer1, data);
            writer.WriteLine();
            writer.Close();
            writer.Dispose();
            writer1.Close();
        }
        catch (Exception e)
        {
            AndroidInterface.ShowToast("写入本地配置文件失败，" + e.Message);
        }
    }

    public GameSetting gameSetting { get; private set; }
    
    public void SetGameSetting(GameSetting gameSetting)
    {
        this.gameSetting = gameSetting;
        Event(EventID.UPDATE_GAME_SETTING);
    }

    public PlayConfig ReadPlayConfig()
    {
        // The result is cached after the first call, including a default object, so later calls
        // never reread the file.
        if (playConfig != null) return playConfig;

        FileInfo file = new FileInfo(Config.PlayConfigPath);        
        try
        {
            if (file.Exists)
            {
                JsonTextReader reader = new JsonTextReader(File.OpenText(Config.PlayConfigPath));
                JsonSerializer serializer = new JsonSerializer();
                playConfig = serializer.Deserialize<PlayConfig>(reader);
                reader.Close();
                reader.Close();
                return playConfig;

            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message + "\n" + e.StackTrace);
        }

        // Defaults come from PlayConfig's field initializers and are not written to disk here.
        playConfig = new PlayConfig();
        return playConfig;
    }

    public void WritePlayConfig()
    {
        // Writes the cached object; there is nothing to write before ReadPlayConfig has run, which
        // the constructor already does.
        if (playConfig == null) return;

        FileInfo file = new FileInfo(Config.PlayConfigPath);
        if (!file.Directory.Exists)
        {
            file.Directory.Create();
        }

        try
        {
            StreamWriter writer = File.CreateText(Config.PlayConfigPath);
            JsonTextWriter writer1 = new JsonTextWriter(writer);
            JsonSerializer serializer = new JsonSerializer();
            serializer.Serialize(writer1, playConfig);
            writer.WriteLine();
            writer.Close();
            writer.Dispose();
            writer1.Close();
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }
    }
    
    public PortConfig ReadPortConfig()
    {
        if (portConfig != null) return portConfig;
        var filePath = Config.PortConfigPath;
        // Relative paths resolve against the executable's folder; Path.Combine returns an absolute
        // PortConfigPath unchanged.
        filePath = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), filePath);
        try
        {
            if (File.Exists(filePath))
            {
                JsonTextReader reader = new JsonTextReader(File.OpenText(filePath));
                JsonSerializer serializer = new JsonSerializer();
                portConfig = serializer.Deserialize<PortConfig>(reader);
                reader.Close();
                reader.Close();
                return portConfig;

            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message + "\n" + e.StackTrace);
        }

        // A missing or unreadable file is replaced by a file of defaults, so the next read finds a
        // complete file to edit. Every serial and charge flag below reads through this cache.
        portConfig = new PortConfig();
        WritePortConfig(portConfig);
        return portConfig;
    }

    public void WritePortConfig(PortConfig value)
    {
        var filePath = Config.PortConfigPath;
        filePath = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), filePath);

        FileInfo file = new FileInfo(filePath);
        if (!file.Directory.Exists)
        {
            file.Directory.Create();
        }

        try
        {
            StreamWriter writer = File.CreateText(filePath);
            JsonTextWriter writer1 = new JsonTextWriter(writer);
            JsonSerializer serializer = new JsonSerializer();
            serializer.Serialize(writer1, value);
            writer.WriteLine();
            writer.Close();
            writer.Dispose();
            writer1.Close();
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }
    }    

    //Logo
    public Texture2D LogoTexture()
    {
        // Only a successful load is cached. A missing file or a failure returns null and is
        // retried on the next call.
        if (defaultLogoTexture != null)
            return defaultLogoTexture;
        var imagePath = "Logo.png";
        imagePath = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), imagePath);
        if (File.Exists(imagePath))
        {
            try
            {
                FileStream fileStream = new FileStream(imagePath, FileMode.Open, FileAccess.Read);
                fileStream.Seek(0, SeekOrigin.Begin);
                byte[] fileBytes = new byte[fileStream.Length];
                fileStream.Read(fileBytes, 0, fileBytes.Length);
                fileStream.Close();
                fileStream.Dispose();
                // LoadImage resizes the texture to the image's own dimensions, so the 1024 by 1024
                // size only applies until the image is loaded.
                Texture2D texture = new Texture2D(1024, 1024);
                texture.LoadImage(fileBytes);
                defaultLogoTexture = texture;
                return defaultLogoTexture;
            }
            catch (Exception e)
            {
                Debug.Log(e.Message + "\n" + e.StackTrace);
            }
        }
        return null;
    }

    public Texture2D HelpTexture()
    {
        if (defaultHelpTexture != null)
            return defaultHelpTexture;
        var imagePath = "Help.png";
        imagePath = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), imagePath);
        if (File.Exists(imagePath))
        {
            try
            {
                FileStream fileStream = new FileStream(imagePath, FileMode.Open, FileAccess.Read);
                fileStream.Seek(0, SeekOrigin.Begin);
                byte[] fileBytes = new byte[fileStream.Length];
                fileStream.Read(fileBytes, 0, fileBytes.Length);
                fileStream.Close();
                fileStream.Dispose();
                // As with the logo, the 512 by 512 size is replaced by the image's dimensions once
                // LoadImage succeeds.
                Texture2D texture = new Texture2D(512, 512);
                texture.LoadImage(fileBytes);
                defaultHelpTexture = texture;
                return defaultHelpTexture;
            }
            catch (Exception e)
            {
                Debug.Log(e.Message + "\n" + e.StackTrace);
            }
        }
        return null;
    }

    public string TestCode()
    {
        // Only non-empty content is cached; an empty file is read again on every call, and a
        // missing file returns null.
        if (!string.IsNullOrEmpty(_testCode))
            return _testCode;
        var imagePath = "TestCode.txt";
        imagePath = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), imagePath);
        if (File.Exists(imagePath))
        {
            try
            {
                // The whole file text is returned as it is, including any trailing newline.
                _testCode = File.ReadAllText(imagePath);
                return _testCode;

            }
            catch (Exception e)
            {
                Debug.Log(e.Message + "\n" + e.StackTrace);
            }
        }
        return null;
    }

    //比赛间隔时间
    public static readonly int DelayChargeTime = 1169;

    #region 大厅

    //网络是否可用
    public bool HasNetwork
    {
        // Reflects only whether the device reports a network route, not whether a server can be
        // reached.
        get { return Application.internetReachability != NetworkReachability.NotReachable; }
    }

    //串口上报的消耗时长缓存
    public int ConsumeSpanCache { get; set; }

    //机台按键状态
    private Dictionary<int, bool> _machineKeyStates = new Dictionary<int, bool>();

    public void SetMachineKeyState(int key, bool down)
    {
        // Keeps the last reported state for each key and raises no event.
        _machineKeyStates[key] = down;
    }

    //机台上报的版本
    public string GameVerShowStr { get; set; }

    //下载任务数
    public int DownloadTaskCount { get; set; }

    //定时关机
    public bool isShutdown { get; private set; }
    public DateTime shutdownTime { get; private set; }

    /// <summary>
    /// Keeps the cabinet's daily shutdown time and the next moment it falls on.
    /// </summary>
    public void SaveGuiOffTime(int hour, int minute)
    {
        // Invalid input clears isShutdown and returns, keeping the previous shutdownTime, saving
        // nothing and raising no event.
        isShutdown = hour >= 0 && hour <= 23 && minute >= 0 && minute <= 59;
        if (!isShutdown) return;
        PlayerRefUtils.saveShutDownTimeHourAndMin(hour, minute);
        var now = DateTime.Now;
        shutdownTime = new DateTime(now.Year, now.Month, now.Day, hour, minute, 0);
        // Picks the next occurrence, as SetADTime does: a time equal to now or earlier moves to
        // tomorrow.
        if (shutdownTime <= now) shutdownTime = shutdownTime.AddDays(1);
        Event(MsgNames.HourTipState);
    }

    //机台租用的游戏
    public List<int> MachineRentGames { get; private set; } = new List<int>();

    public void SaveMachineRentGames(List<int> gameIds)
    {
        // A null list is stored as an empty list.
        MachineRentGames = gameIds ?? new List<int>();
    }

    //串口数据日志
    public bool SerialDataLog
    {
        // Any positive Log value in the port config turns the serial data log on.
        get { return ReadPortConfig().Log > 0; }
    }

    //串口协议与接线
    public bool IsSerialUseOldProtocol { get { return ReadPortConfig().SerialUseOldProtocol; } }
    public bool IsSerialUseVALLALIN { get { return ReadPortConfig().SerialUseVALLALIN; } }
    public bool IsDeviceStyle_S { get { return ReadPortConfig().DeviceStyleS; } }
    public bool IsConnectCJ { get { return ReadPortConfig().ConnectCJ; } }
    public bool IsConnectLYY1 { get { return ReadPortConfig().ConnectLYY1; } }

    //机台是否激活
    public bool IsMachineActive { get; set; }

    //充值继电器经由机台串口板
    public bool IsChargeViaModule { get { return ReadPortConfig().ChargeViaModule; } }
    public bool IsChargeNegativeViaModule { get { return ReadPortConfig().ChargeNegativeViaModule; } }

    //游戏菜单可以开始游戏(没有正在退出)
    public bool CanStartGame { get { return !exitGame; } }

    //场景规则轮次
    public int step { get { return _machSceneRule; } }

    /// <summary>
    /// After the licence check: the built-in game's menu.
    /// </summary>
    public void LoginToLoadingScene()
    {
        // Loads the scene by name, so a scene called "menu" must be in the build.
        UnityEngine.SceneManagement.SceneManager.LoadScene("menu");
    }

    //状态提示
    public string gameStatusTxt { get; private set; }

    /// <summary>
    /// Shows an update, download or install status line in the lobby.
    /// </summary>
    public void SetHintWidgetText(string text)
    {
        // Raises UpdateGameStatus on every call, even when the text is unchanged.
        gameStatusTxt = text;
        Event(MsgNames.UpdateGameStatus);
    }

    /// <summary>
    /// A sign for the player (a new game is in place, a preview plays) in the status line.
    /// </summary>
    public void SetRestartGameSign(string msg)
    {
        SetHintWidgetText(msg);
    }

    //机台标签(串口上报的版本)
    public string GetSysAbout()
    {
        // Returns an empty string, not null, before any version has been reported.
        return GameVerShowStr ?? string.Empty;
    }

    //正在显示、不可打断的窗口
    public GameObject MyNoVideoWidget { get; set; }

    //更新后新装的游戏
    public List<int> NewGameIds { get; private set; } = new List<int>();

    public void SetGameInfosByIds(List<int> ids)
    {
        // The list is stored as given and shares UpdateJoinMoreGame with SetHideGameList.
        NewGameIds = ids;
        Event(MsgNames.UpdateJoinMoreGame);
    }

    /// <summary>
    /// The server's hidden games; the lobby lists the rest.
    /// </summary>
    public void SetHideGameList(List<int> hideList)
    {
        // A null list is treated as empty. Unlike SetDontShowTargets, this does not merge with
        // stored ids, does not drop ids of 0 or below, and does not update dontShowTargets.
        PlayerRefUtils.hideGameIds(hideList ?? new List<int>());
        Event(MsgNames.UpdateJoinMoreGame);
    }

    /// <summary>
    /// Games the server removed: their files are deleted at the next start.
    /// </summary>
    public void OnServerDeleteGames(List<int> ids)
    {
        if (ids == null || ids.Count == 0) return;
        // The ids are appended to the stored list without removing duplicates.
        var all = PlayerRefUtils.GetGameIdsToDelete();
        all.AddRange(ids);
        PlayerRefUtils.SetGameIdsToDelete(all);
    }

    public void GotoPage(string pageName)
    {
        // The page name itself is passed to Event as the event id.
        Event(pageName);
    }

    /// <summary>
    /// The game launched and not yet closed, kept in preferences, so that a lobby restarted while
    /// it ran starts it again (CheckUpdate.StartCurrentGame).
    /// </summary>
    public static int CurrentGameId
    {
        // Reads 0 when nothing is stored. The setter saves preferences at once, so the value
        // survives an abrupt exit.
        get { return PlayerPrefs.GetInt(PlayerRefType.CURRENT_GAME_ID, 0); }
        set { PlayerPrefs.SetInt(PlayerRefType.CURRENT_GAME_ID, value); PlayerPrefs.Save(); }
    }

    //服务器推送状态
    public const string NormalState = "NormalState";
    public const string CanceledState = "CanceledState";
    public const string OrderPushForceCheckUpdate = "OrderPushForceCheckUpdate";
    public const string OrderPushTestCheckUpdate = "OrderPushTestCheckUpdate";
    public const string PushUploadCurrentLog = "PushUploadCurrentLog";
    public const string PushUploadAllPreLogs = "PushUploadAllPreLogs";
    public const string PushCancelOrderIfIdle = "PushCancelOrderIfIdle";
    public const string PushCancelOrder = "PushCancelOrder";
    public const string PushRestartIfIdle = "PushRestartIfIdle";
    public const string PushRestart = "PushRestart";
    public const string PushShutdown = "PushShutdown";

    //机器ID(DeviceID)
    public string MachineID
    {
        // Shares its storage with DeviceID; only assignments through MachineID raise UpdateDevId.
        get => DeviceID;
        set
        {
            DeviceID = value;
            Event(MsgNames.UpdateDevId);
        }
    }

    //下单二维码地址
    public string OrderURL { get; set; }

    //客服电话
    public string Phone { get; set; }

    //扫码二维码地址
    private string _scanQRcodeUrl;
    public string ScanQRcodeUrl
    {
        get => _scanQRcodeUrl;
        set
        {
            _scanQRcodeUrl = value;
            Event(MsgNames.UpdateQrCode);
        }
    }

    //扫码登录的玩家(userInfo)
    public UserInfo NewUserInfo
    {
        // Goes through the userInfo setter, so the full player-change logic runs.
        get => userInfo;
        set => userInfo = value;
    }

    //进行中的扣时请求的时间
    public float RequestCostTimeTime { get; set; }

    //与游戏服务器的连接状态
    private bool _serviceConnectedState;
    public bool serviceConnectedState
    {
        get => _serviceConnectedState;
        set
        {
            // Both events fire on every assignment, even when the state is unchanged.
            _serviceConnectedState = value;
            Event(MsgNames.UpdateOfflineState);
            // The QR code is drawn only while connected.
            Event(MsgNames.UpdateQrCode);
        }
    }

    //服务器空闲(无人下单)
    private bool _serverIsFree;
    public bool serverIsFree
    {
        get => _serverIsFree;
        set
        {
            _serverIsFree = value;
            Event(MsgNames.ServerFreeChanged);
        }
    }

    //推送连接的时长
    public float sseConnectTime { get; set; }

    //本地时间用完但未收到登出通知
    public bool isDirtyNotLogout { get; set; }

    //登出倒计时开始的时间(Time.time)，0为无
    private float _triggerLogout;
    public float triggerLogout
    {
        get => _triggerLogout;
        set
        {
            // Raises UpdateLogoutCountdown on every set. UpdateTime sets it, and AddUserFreeTime
            // and LogOut clear it.
            _triggerLogout = value;
            Event(MsgNames.UpdateLogoutCountdown);
        }
    }

    //游戏中提醒剩余时长
    public bool remainTimeReminderPending { get; set; } = true;
    public int helpReminderSeconds { get; set; } = 60;

    //扣时上报间隔(秒)
    public int diffSaveInSeconds { get; set; } = 60;

    //进入游戏后上报游戏id的间隔(秒)
    public float playGameSendInterval { get; set; } = 5f;
    public bool isEnter { get; set; }

    //客服视频
    private bool _enableServiceVideo;
    public bool enableServiceVideo
    {
        get => _enableServiceVideo;
        set
        {
            _enableServiceVideo = value;
            Event(MsgNames.UpdateServiceVideo);
        }
    }

    //整点提示的游戏
    public HashSet<int> gHourTimeTipIds { get; set; } = new HashSet<int>();

    //测试环境
    public bool isDebug { get; set; }
    public PayType serverPayType { get; set; }
    public string gameQrcodeUrl { get; set; }

    //云游戏网关二维码
    private string _gatewayQrcodeUrl;
    public string gatewayQrcodeUrl
    {
        get => _gatewayQrcodeUrl;
        set
        {
            _gatewayQrcodeUrl = value;
            // Raises UpdateQrcodUrl, a different event from the UpdateQrCode used elsewhere here.
            Event(MsgNames.UpdateQrcodUrl);
        }
    }

    //软件版本
    public string softVersion
    {
        get { return UpdateUtil.Version; }
    }

    //激活类型
    public Activation.ActivationType activationType { get; private set; }

    /// <summary>
    /// The pay type the server asks for may have changed while idle: refresh the QR code.
    /// </summary>
    public void UpdateServerPayTypeNotify()
    {
        Event(MsgNames.UpdateQrCode);
    }

    //游戏进行中、暂停(命中检测只在游戏进行中生效)
    public bool gameStartPlaying { get; set; }
    public bool isPause { get; set; }

    /// <summary>
    /// Escape on the hit-test screen: ends the camera link (it reconnects as after a drop).
    /// </summary>
    public void EndConnect()
    {
        TcpHitTestConnection.Instance().Close();
    }

    //有存档的游戏
    public bool IsMyGames(int gameId)
    {
        // Returns false while the save list is cleared, for example right after a player change or
        // a logout.
        return GameModel.Instance.GetGameSaveInfo(gameId) != null;
    }

    public bool IsCloudGame(int gameId)
    {
        // Searches the cloud model's settings for a matching id.
        return CloudGameModel.GetInstance().cloudGameSettings.Exists(g => g.id == gameId);
    }

    //不播放待机视频的游戏
    public List<int> DisableGameIds
    {
        // Rebuilt from the local game settings on every read.
        get { return LocalDataUtil.GetGameSettings().FindAll(g => !g.idleVideo).ConvertAll(g => g.id); }
    }

    #endregion

    /// <summary>
    /// Holds one click for IsRepeatClick; a time of 0 counts as expired.
    /// </summary>
    internal class ClickRecord
    {
        public Vector3 position;
        public float time;
    }
}
