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

    /// <summary>
    /// Enabling calls CloudGameManager.Instance, so a manager must already have run Awake.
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
            CloudGameManager.Instance.CheckAllGamesIcon(); // 加载游戏
            CloudGameManager.Instance.CheckCloudInfo(); // 加载云端数据
            CloudGameManager.Instance.CheckGameServerData(); // 加载游戏服数据
        }
        else
        {
            // 关闭云游戏
            cloudGameSettings.Clear();
            eug(aa.a.dt());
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
        eug(aa.a.gb());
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
}
