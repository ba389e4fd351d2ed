using System.Collections.Generic;
using System;
using System.IO;
using lo;

public class CloudGameUserToken
{
    public string userId;
    public string accessToken;
    public string expireTime;
}

public class CloudGameDevice
{
    public string deviceId;
    public string deviceType;
}

public class GameImageLoadFail
{
    public string file;
    public GameImageLoadFail(string file)
    {
        this.file = file;
    }
}

/// <summary>
/// Lazy singleton created on first GetInstance, without locking.
/// </summary>
public class CloudGameModel : common.ModelBase
{
    private static CloudGameModel instance;
    /// <summary>
    /// 手机游戏数据
    /// </summary>
    public CloudData cloudData { get; private set; } = new CloudData();
    public CloudData CloudData => cloudData; // the callers' other name

    public bool cloudGameEnabled { get; private set; }

    public GameData gameData;

    public List<GameSetting> cloudGameSettings = new List<GameSetting>();

    public CloudGameModel()
    {
    }

    public static CloudGameModel GetInstance()
    {
        if (instance == null)
        {
            instance = new CloudGameModel();
        }
        return instance;
    }
    public static CloudGameModel I => GetInstance(); // the callers' other name

    /// <summary>
    /// Keeps the device's valid login token; a new one registers the device with the cloud API once a
    /// department is selected and cloud gaming is on.
    /// </summary>
    public void TrySetDeviceToken(string token)
    {
        if (string.IsNullOrEmpty(token) || token == cloudData.DeviceToken)
        {
            return;
        }
        cloudData.DeviceToken = token;
        if (cloudGameEnabled && !string.IsNullOrEmpty(cloudData.DepartmentName) && CloudGameApi.I != null)
        {
            CloudGameApi.I.RegisterDevice();
        }
    }

    /// <summary>
    /// Keeps the logged-in user's openid and, once a department is selected and cloud gaming is on,
    /// asks the cloud API for that user's id (and then a token). Sent again for the same user too.
    /// </summary>
    public void RequestSetOpenId(string openId)
    {
        if (string.IsNullOrEmpty(openId))
        {
            return;
        }
        cloudData.OpenId = openId;
        if (cloudGameEnabled && !string.IsNullOrEmpty(cloudData.DepartmentId) && CloudGameApi.I != null)
        {
            CloudGameApi.I.RequestUserId();
        }
    }

    /// <summary>
    /// Stores the serial the cloud API registered the device under, per department.
    /// </summary>
    public void SaveDeviceSn(string departmentName, string sn)
    {
        UnityEngine.PlayerPrefs.SetString("CloudGameDeviceSn_" + departmentName, sn);
        UnityEngine.PlayerPrefs.Save();
        if (cloudData.DepartmentName == departmentName)
        {
            cloudData.cloudappinstancecode = sn;
        }
    }

    /// <summary>
    /// Stores the cloud user id per department; it becomes the current one if that department is
    /// still selected.
    /// </summary>
    public void SaveUserId(string departmentId, int userId)
    {
        UnityEngine.PlayerPrefs.SetInt("CloudGameUserId_" + departmentId, userId);
        UnityEngine.PlayerPrefs.Save();
        if (cloudData.DepartmentId == departmentId)
        {
            cloudData.UserId = userId;
        }
    }

    /// <summary>
    /// Stores the cloud user token per department and user id.
    /// </summary>
    public void SaveUserToken(string departmentId, int userId, string token)
    {
        UnityEngine.PlayerPrefs.SetString("CloudGameUserToken_" + departmentId + "_" + userId, token ?? string.Empty);
        UnityEngine.PlayerPrefs.Save();
        if (cloudData.DepartmentId == departmentId && cloudData.UserId == userId)
        {
            cloudData.cloudidentitytoken = token;
        }
    }

    /// <summary>
    /// The department the cloud API answered for this app: its saved device serial, user id and
    /// token become current, then the device registers (and binds) and a known user asks for its id.
    /// </summary>
    public void SetDepartment(DepartmentData department)
    {
        cloudData.DepartmentId = department.id.ToString();
        cloudData.DepartmentName = department.title;
        cloudData.cloudappinstancecode = UnityEngine.PlayerPrefs.GetString("CloudGameDeviceSn_" + cloudData.DepartmentName);
        cloudData.UserId = UnityEngine.PlayerPrefs.GetInt("CloudGameUserId_" + cloudData.DepartmentId);
        cloudData.cloudidentitytoken = UnityEngine.PlayerPrefs.GetString("CloudGameUserToken_" + cloudData.DepartmentId + "_" + cloudData.UserId);
        CloudGameApi.I.RegisterDevice();
        if (!string.IsNullOrEmpty(cloudData.OpenId))
        {
            CloudGameApi.I.RequestUserId();
        }
    }

    /// <summary>
    /// The client program that mounts a cloud game (the self-extracted program).
    /// </summary>
    public string VirtualDrvFile { get { return SelfExtractorPath; } }

    /// <summary>
    /// The lobby's rows of the kept cloud games, listed beside the local ones while cloud gaming is on.
    /// </summary>
    public void UpdateCloudGameSettings()
    {
        cloudGameSettings.Clear();
        if (!cloudGameEnabled || gameData == null)
        {
            return;
        }
        foreach (GameInfo game in gameData.games)
        {
            cloudGameSettings.Add(new GameSetting { id = game.id, name = game.name, intro = game.introduction ?? string.Empty, status = GameStatus.cloud, sort = cloudGameSettings.Count });
        }
    }

    /// <summary>
    /// Enabling calls CloudGameManager.Instance and CloudGameApi.I, so both must already have run Awake.
    /// </summary>
    public void SetCloudGameEnabled(bool status)
    {
        if (status == cloudGameEnabled)
        {
            return;
        }
        cloudGameEnabled = status;
        if (status)
        {
            // 启用云游戏
            CloudGameApi.I.GetDepartment(); // 设备与用户
            CloudGameManager.Instance.CheckAllGamesIcon(); // 加载游戏
            CloudGameManager.Instance.CheckCloudInfo(); // 加载云端数据
            CloudGameManager.Instance.CheckGameServerData(); // 加载游戏服数据
        }
        else
        {
            // 关闭云游戏
            cloudGameSettings.Clear();
            Event(aa.a.dt());
        }
    }

    public string GetPaasGameId(int gameID)
    {
        if (gameData == null)
        {
            return null;
        }
        // Throws if the found game has no paas data or paas game id.
        GameInfo item = gameData.games.Find(o=>o.id ==gameID);
        if (item != null)
        {
            return item.paas.game.Trim();
        }
        return null;
    }

    public string GetCloudGameUrl(int gameID)
    {
        string paasGameId = GetPaasGameId(gameID);
        if (string.IsNullOrEmpty(paasGameId))
        {
            return null;
        }
        return string.Format(aa.a.fw(),
            CloudGameApi.Host,
            gameID, paasGameId);
    }
    
    public string GetCloudGameUrl(int gameID, string paasGameId)
    {
        return string.Format(aa.a.fw(),
            CloudGameApi.Host,
            gameID, paasGameId);
    }

    /// <summary>
    /// Path.Combine on a URL uses the platform separator, which is why callers replace it.
    /// </summary>
    public string GetUpdateUrl(string filename = null)
    {
        return Path.Combine(CheckUpdate.HTTP_ROOT_URL, aa.a.fx(), filename ?? aa.a.fy());
    }

    public string SelfExtractorPath { get { return aa.a.fz(); } }
    public string SelfExtractionResultPath { get { return aa.a.ga(); } }
    public string ProgressMessage { get; private set; }

    public void SetProgressMessage(string message)
    {
        ProgressMessage = message;
        Event(aa.a.gb());
    }

    /// <summary>
    /// 更新手机在线数据
    /// </summary>
    /// <param name="paasGameId"></param>
    public void UpdatePaasGame(string paasGameId)
    {
        if (!cloudGameEnabled)
        {
            return;
        }
        if (cloudData.paasGameId == paasGameId)
        {
            return;
        }
        cloudData.paasGameId = paasGameId;
        cloudData.state = 0;
        cloudData.queue = aa.a.m();
        CloudGameManager.Instance.CheckGameServerData();
        CloudGameManager.Instance.CheckCloudInfo();
    }

    /// <summary>
    /// 更新云用户数据
    /// </summary>
    /// <param name="paasProvider"></param>
    public void UpdateProvider(string paasProvider)
    {
        if (cloudData.provider == paasProvider)
        {
            return;
        }
        cloudData.provider = paasProvider;
        cloudData.providerQueue = aa.a.m();
        if (!cloudGameEnabled)
        {
            return;
        }
        CloudGameManager.Instance.CheckCloudInfo();
    }

    /// <summary>
    /// 更新云端用户数据
    /// </summary>
    /// <param name="paasProvider"></param>
    public void UpdateProviderQueue(string paasProvider, string queue)
    {
        if (cloudData.provider == paasProvider)
        {
            cloudData.providerQueue = queue;
        }
    }

    /// <summary>
    /// 更新手机在服数据
    /// </summary>
    /// <param name="paasGameId"></param>
    /// <param name="state"></param>
    public void UpdateGameServerState(string paasGameId, int state)
    {
        if (cloudData.paasGameId == paasGameId)
        {
            cloudData.state = state;
        }
    }

    /// <summary>
    /// The queue is kept only if both game id and state still match, so late replies don't
    /// overwrite newer data.
    /// </summary>
    public void UpdateGameServerQueue(string paasGameId, int state, string queue)
    {
        if (cloudData.paasGameId == paasGameId && cloudData.state == state)
        {
            cloudData.queue = queue;
        }
    }
}

public class CloudData
{
    public string paasGameId;
    public int state;
    public string queue;
    public string provider;
    public string providerQueue;
    public string DepartmentName;
    public string DepartmentId;
    public int UserId;
    public string DeviceToken;
    public string OpenId;
    public string cloudidentitytoken;
    public string cloudappinstancecode;
}
