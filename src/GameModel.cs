/*
 * Declares the JSON-mapped settings classes (PlayConfig and PortConfig, which CommonModel reads
 * and writes) and GameModel, a lazily created singleton. GameModel holds the current player's game
 * saves and the room code they belong to. The two-argument UpdateGameSaveInfo replaces the whole
 * list and raises CHANGE_GAME_TYPE. The four-argument overload patches or appends a single entry,
 * and only when its room code matches the stored one. CommonModel clears the list when the player
 * changes or logs out, and matchcode validates a code's last character against a character list
 * built once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using common;
using proto;
using EventID = ModelMessageType;

//游戏继续参数
public class GameContinueSetting
{
    //自动倍率金额
    public float autoRateMoney = 120;

    //自动倍率时间
    public float autoRateTimer = 10;
}

/// <summary>
/// The field initializers are the defaults CommonModel uses when the play config file is missing or
/// unreadable.
/// </summary>
public class PlayConfig
{
    public int openBinHai = 0;      //开启滨海赛事
    public int laserCost = 1;       // 激光炮每发消耗
    public int exp = 3;             //每挡升级经验
    /// <summary>
    /// Seconds of help track, read by CommonModel.showHelpTime.
    /// </summary>
    public int trackTime = 60;      //轨迹时间
    public int replacementFire = 3;     //切换玩家连发模式
    public int defensePkRate = 10;  //御剑对决
    public int replacementRuleTime = 10;          //倍率切换规则的持续时间
    public int openAuto = 0;        //开启自动模式
    public int openActivity = 0;    //开启活动
    public int openCharge = 0;      //开启充值
    public int openCloudSalvo = 0;  //开启云策略
    public int openLogSwitch = 0;  //开启日志开关
    public int openJdq = 0;  //开启聚金契
    public int openLfz = 0;  //开启灵犀盏
	
    public int openExp = 0;         //开启经验
    public int openBet = 0;         //开启倍率
    public int defaultSceneId = 0; // 默认场景id
    public int LogLevel = 0;        // 日志输出级别
    public int priority;            // 水池分组
    public int openJackpot = 0;     //开启存档进入捕鱼聚宝珠鱼

    public int waitTime;     
}

/// <summary>
/// When no file is found, CommonModel.ReadPortConfig writes these defaults to disk.
/// </summary>
public class PortConfig
{
    public int ChargePort;
    public int KeyPort;
    /// <summary>
    /// Any positive value enables CommonModel.SerialDataLog.
    /// </summary>
    public int Log;
    public int Port = 1;
    public string Logo = string.Empty;
    public string GameRes = string.Empty;
    //串口协议与接线
    public bool SerialUseOldProtocol;
    public bool SerialUseVALLALIN;
    public bool DeviceStyleS;
    public bool ConnectCJ;
    public bool ConnectLYY1;
    //服务器、云游戏接口、更新服务器地址，空时用代码自带的地址
    public string ServerUrl;
    public string CloudApiUrl;
    public string UpdateUrl;
    //长连接服务器，空时不连接
    public string SocketHost;
    public int SocketPort;
    //充值继电器接在机台串口板上
    public bool ChargeViaModule;
    public bool ChargeNegativeViaModule;
    //存档、日志的FTP地址，空时用代码自带的地址
    public string FtpUrl;
}

//游戏存档名字
public class GameSaveName
{
    //游戏通道号
    public string openId;

    //游戏ID
    public int gameId;

    //游戏名称
    public string saveName;

    //true显示，false小锁隐藏
    public bool isDownload;
}

public class GameModel : ModelBase
{
    private static GameModel _ins;

    //本场游戏实体
    public const string GAME_ENTITY = "Game";

    /// <summary>
    /// Filled on the first read of roomCodeList and reused afterwards.
    /// </summary>
    private List<string> _matchCodeList;
    private const string SEPARATOR = "-";

    public GameModel()
    {
        _gameSaveNames = new List<GameSaveName>();
    }

    public static GameModel Instance
    {
        get
        {
            if (_ins == null)
            {
                _ins = new GameModel();
            }
            return _ins;
        }
    }

    //房间代码
    public List<string> roomCodeList
    {
        get
        {
            if (_matchCodeList != null)
                return _matchCodeList;
            string matchCodeArray = "abcdefghijklmnopqrstuvwxyzy";
            List<string> codeList = new List<string>();
            // The list holds "-", then the digits, then each letter of the string in lower and
            // upper case; matchcode only tests membership, so order does not matter.
            codeList.Add("-");
            for (int i = 0; i <= 9; i++)
            {
                codeList.Add(i + "");
            }
            for (int i = 0; i < matchCodeArray.Length; i++)
            {
                codeList.Add(matchCodeArray[i] + "");
                codeList.Add((matchCodeArray[i] + "").ToUpper());
            }
            _matchCodeList = codeList;
            return _matchCodeList;
        }
    }

    //获取符合匹配的字符
    public string matchcode(string code)
    {
        // Null or empty codes yield "-", as does a last character outside the list: "room7" gives
        // "7", and "ab#" gives "-".
        if (string.IsNullOrEmpty(code))
            return "-";
        string last = code.Substring(code.Length - 1);
        if (roomCodeList.Contains(last))
            return last;
        return "-";
    }

    public bool isGameListLoading { get; private set; }

    //上传存档前先检查服务器目录
    public bool CheckSaveDirectoryFirst { get; set; }

    public string roomCode { get; private set; }

    public List<GameSaveName> _gameSaveNames { get; private set; }

    public void UpdateGameSaveInfo(string roomCode, List<GameSaveName> gameNames)
    {
        this.roomCode = roomCode;
        this._gameSaveNames = gameNames;
        // An empty list keeps the model in the loading state.
        this.isGameListLoading = gameNames.Count == 0;
        Event(EventID.CHANGE_GAME_TYPE);
    }

    public void ClearAllGameSaveInfo()
    {
        this.roomCode = null;
        this.isGameListLoading = true;
        // Empties, in place, the list object last passed to UpdateGameSaveInfo, so a caller still
        // holding that list sees it emptied. No event is raised.
        this._gameSaveNames.Clear();
    }

    public GameSaveName GetGameSaveInfo(int gameId)
    {
        // Returns the first entry with the id, or null.
        for (int i = 0; i < _gameSaveNames.Count; i++)
        {
            if (_gameSaveNames[i].gameId == gameId)
            {
                return _gameSaveNames[i];
            }
        }
        return null;
    }

    public void UpdateGameSaveInfo(string roomCode, int gameId, string gameName, bool enter)
    {
        // Updates are ignored before a room code is known, for example after ClearAllGameSaveInfo,
        // or when they come from another room.
        if (string.IsNullOrEmpty(this.roomCode) || roomCode != this.roomCode) return;
        if (enter)
            this.isGameListLoading = false;
        for (int i = 0; i < _gameSaveNames.Count; i++)
        {
            // A known game is updated in place and the method returns, so each game id appears
            // once as long as adds come only through this overload.
            if (_gameSaveNames[i].gameId == gameId)
            {
                _gameSaveNames[i].saveName = gameName;
                _gameSaveNames[i].isDownload = enter;
                return;
            }
        }
        // New entries take isDownload from the argument, as updates to known entries do.
        _gameSaveNames.Add(new GameSaveName()
        {
            openId = roomCode,
            gameId = gameId,
            saveName = gameName,
            isDownload = enter
        });
    }
}
