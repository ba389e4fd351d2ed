/*
 * Fetches a remote game index, applies any deletions the server asks for, checks the index by
 * recomputing its hash, then picks the first enabled game that is not installed and whose file
 * manifest lists files, and passes it to NewGameUpdateUtil for download. Start waits 8 seconds
 * before the first check and also arms a long retry timer. Failed or disabled checks arm that
 * timer again, and each time it fires it runs a fresh check. While an update runs, this component
 * subscribes to NewGameUpdateUtil's static events and turns them into hint text. It keeps the last
 * reported phase in a field so that item-count messages can be worded for that phase.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using common;

public class CheckUpdateNewGame : MonoBehaviour
{
    /// <summary>
    /// Last delete hash that was verified and acted on, null at first. Deletion is skipped while
    /// the server's hashDelete equals it, so one delete list is applied only once for the life of
    /// this instance.
    /// </summary>
    string latestMd5;

    /// <summary>
    /// Last phase reported through updateStateChange. The item-count handler reads it to choose its
    /// message.
    /// </summary>
    UpdateState state;
    /// <summary>
    /// Id of the pending retry timer, or 0 when none is pending. CheckErrorRetry arms a timer only
    /// when this is 0, so repeated failures never stack timers.
    /// </summary>
    int gameTimerId;
    public static CheckUpdateNewGame Instance { get; private set; }
    protected void Awake()
    {
        // The last instance to wake becomes the static Instance.
        Instance = this;
    }
    private void Start()
    {
        // When HttpRequest.LocalTest is set, neither the first check nor the retry timer is
        // started.
        if (HttpRequest.LocalTest) return;
        StartCoroutine(CheckStart());
        // Arms the long retry timer at once, whatever the first check turns out to be.
        CheckErrorRetry();
    }


    IEnumerator CheckStart()
    {
        yield return new WaitForSeconds(8);
        CheckUpdateGame();
    }

    /// <param name="gameId">重试id 如果>0则只检查指定的游戏数据</param>
    public void CheckUpdateGame(int gameId = 0)
    {
        //当前检查文件正在更新 or 更新游戏正在更新
        if (UpdateUtil.bIsDeltaTimerInUsing || NewGameUpdateUtil.isUpdate)
        {
            // The request is dropped while either updater is busy, and no retry is armed for it.
            return;
        }
        StartCoroutine(CheckUpdate_IE(gameId));
    }

    /// <summary>
    /// Runs one check pass. Deletion is handled before the games hash is checked, so a deletion can
    /// be applied even when that hash later fails. A retry is armed on network or parse failure,
    /// hash mismatch, the global switch being off, or an empty list. No retry is armed when a
    /// retried id is unknown, when an update starts, or when every game is current.
    /// </summary>
    IEnumerator CheckUpdate_IE(int gameId)
    {
        /*
         1.先判断删除 2.再检查更新
         先判断配置的hash, 在判断md5
         */

        var ftpUrl = System.IO.Path.Combine(CheckUpdate.HTTP_BASE_URL, "lorlebex-game-resource", "data.json");
        UnityWebRequest request = UnityWebRequest.Get(ftpUrl);
        yield return request.SendWebRequest();
        GameFtpConfig gameFtpConfig = null;
        if (request.result == UnityWebRequest.Result.Success)
        {
            string jsonData = request.downloadHandler.text;
            try
            {
                gameFtpConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<GameFtpConfig>(jsonData);
            }
            catch (Exception ex)
            {
                Log.Debug("解析Json数据出错了:" + ex.Message);
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(request.error))
            {
                Log.Debug("网络错误:" + request.error);
            }
        }
        // A network failure and a JSON parse failure both leave the config null, and both end this
        // pass with a retry.
        if (gameFtpConfig == null)
        {
            CheckErrorRetry();
            yield break;
        }

        //删除配置
        if (gameFtpConfig.deletes != null && gameFtpConfig.deletes.Count > 0 && gameFtpConfig.hashDelete != latestMd5)
        {
            // The delete list is hashed locally and must equal the server's hashDelete before
            // deletion runs. latestMd5 changes only on a match, so a mismatch is looked at again
            // on every later check.
            var delHash = GetDeleteHash(gameFtpConfig.deletes);
            if (gameFtpConfig.hashDelete == delHash)
            {
                latestMd5 = delHash;
                CommonModel.Instance.OnServerDeleteGames(gameFtpConfig.deletes);
            }
            else
            {
                Log.Debug("配置指定需要删除游戏,但是服务器返回的hash和客户端计算的hash不一致");
            }
        }

        // GetGamesHash returns an empty string for a null or empty game list. Such a config passes
        // here only if the server hash is also empty, and it then stops at the empty-list check
        // below.
        var hash = GetGamesHash(gameFtpConfig.games);
        if (gameFtpConfig.hash != hash)
        {
            Log.Debug("服务器返回的hash和客户端计算的hash不一致");
            Log.Debug("服务器返回的hash:" + gameFtpConfig.hash);
            Log.Debug("客户端计算的hash:" + hash);
            CheckErrorRetry();
            yield break;
        }
        // A call for a specific gameId bypasses the server's global enable switch.
        if (!gameFtpConfig.enable && gameId == 0) //服务器配置关闭检查更新
        {
            Log.Debug("服务器配置关闭检查更新");
            CheckErrorRetry();
            yield break;
        }
        if (gameFtpConfig.games == null || gameFtpConfig.games.Count == 0)
        {
            Log.Debug("服务器配置没有需要检查游戏");
            CheckErrorRetry();
            yield break;
        }
        List<int> gameIds = new List<int>();
        for (int i = 0; i < gameFtpConfig.games.Count; i++)
        {
            // Only games flagged enabled go into the default list.
            if (!gameFtpConfig.games[i].enable) continue;
            gameIds.Add(gameFtpConfig.games[i].id);
        }
        Log.Debug($"服务器配置的游戏数量{gameFtpConfig.games.Count} 需要跟新的数量:{gameIds.Count} ");

        //重试
        if (gameId > 0)
        {
            // A retry for one game looks it up among all games, enabled or not. A found id
            // replaces the whole list, while an unknown id ends the pass without arming a retry.
            var findGame = gameFtpConfig.games.Find(p => p.id == gameId);
            if (findGame != null)
            {
                gameIds.Clear();
                gameIds.Add(gameId);
            }
            else
            {
                yield break;
            }
        }
        else
        {
            //我的游戏优先检查更新
            int playerInDevice = PlayerRefUtils.LastSelectGameId;
            // Moves the last selected game to the front. For example, enabled ids [3, 7, 9] with
            // last selection 9 become [9, 3, 7]. A last selection that is not in the list leaves
            // the order unchanged.
            if (playerInDevice > 0 && gameIds.Contains(playerInDevice))
            {
                gameIds.Remove(playerInDevice);
                gameIds.Insert(0, playerInDevice);
            }
        }

        //检查需要更新的游戏
        for (int i = 0; i < gameIds.Count; i++)
        {
            var id = gameIds[i];
            // Installed games are skipped, so manifests are fetched only for games missing from
            // the downloaded list or missing their executable.
            if (IsGameInstalled(id)) continue;

            var gameFileEtagUrl = System.IO.Path.Combine(CheckUpdate.HTTP_BASE_URL, "lorlebex-game-resource", id.ToString(), "file.json");
            UnityWebRequest requestFiles = UnityWebRequest.Get(gameFileEtagUrl);
            yield return requestFiles.SendWebRequest();
            if (requestFiles.result == UnityWebRequest.Result.Success)
            {
                string jsonData = requestFiles.downloadHandler.text;
                GameFileData gameFileManifest = null;
                try
                {
                    gameFileManifest = Newtonsoft.Json.JsonConvert.DeserializeObject<GameFileData>(jsonData);
                }
                catch (Exception ex)
                {
                    Log.Debug("解析Json数据出错了:" + ex.Message);
                }

                // Only a manifest with at least one file starts an update. An empty, unparsable or
                // failed manifest moves on to the next id.
                if (gameFileManifest != null && gameFileManifest.files != null && gameFileManifest.files.Count > 0)
                {

                    // Unsubscribing before subscribing keeps the handlers from being attached
                    // twice to the static events across several updates.
                    UnRegisterNewUpdateNewMsg();
                    RegisterNewUpdateNewMsg();
                    // Recording the id makes this game the first one checked on later passes.
                    PlayerRefUtils.LastSelectGameId = id;

                    Log.Debug($"检测到游戏id为 {id} 数据源，开始更新游戏");

                    NewGameUpdateUtil.StartUpdateGame(id, gameFileManifest.files);
                    // Only one game is updated per pass; the others wait for a later check.
                    yield break;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(requestFiles.error))
                {
                    Log.Debug($"请求游戏id为 {id} 数据源,发生了异常" + requestFiles.error);
                }
            }
        }
        // This path arms no retry timer itself.
        Log.Debug("所有的游戏数据都是最新的,跳过跟新操作...");
    }

    /// <summary>
    /// Appends each game's id times 99, size times 9 and enable flag in list order, then passes the
    /// string through GetMD5HashFromString. For example, id 2, size 10, enabled appends
    /// "19890True". Order and every field count.
    /// </summary>
    string GetGamesHash(List<GameFtpItem> games)
    {
        if (games == null || games.Count == 0) return string.Empty;

        string hash = string.Empty;
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < games.Count; i++)
        {
            sb.Append(games[i].id * 99);
            sb.Append(games[i].size * 9);
            sb.Append(games[i].enable);
        }
        hash = sb.ToString().GetMD5HashFromString();
        return hash;
    }
    /// <summary>
    /// Wraps each id times 999 in braces and appends the count, so [1, 2] gives "{999}{1998}2"
    /// before hashing. A null or empty list gives an empty string.
    /// </summary>
    string GetDeleteHash(List<int> dels)
    {
        if (dels == null || dels.Count == 0) return string.Empty;
        string hash = string.Empty;
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < dels.Count; i++)
        {
            sb.Append("{");
            sb.Append(dels[i] * 999);
            sb.Append("}");
        }
        sb.Append(dels.Count.ToString());
        hash = sb.ToString().GetMD5HashFromString();
        return hash;
    }

    /// <summary>
    /// True only when the id is in the downloaded list and the executable path from its local game
    /// setting exists on disk.
    /// </summary>
    public bool IsGameInstalled(int id)
    {
        if (!PlayerRefUtils.downloadedGameIds().Contains(id)) return false;
        if (!System.IO.File.Exists(LocalDataUtil.GetGameSetting(lo.GameSettingField.id, id).exe)) return false;
        return true;
    }

    /// <summary>
    /// 设备询问游戏：已安装过但程序文件不在（游戏损坏待下载）时返回true，并重新检查下载该游戏
    /// </summary>
    public bool ManualAudit_PC_POP(int gameId)
    {
        // Returns true only for a game that was downloaded before but whose executable is gone.
        // Ids ≤ 0, games never downloaded and intact installs return false with no check. True
        // only means a check was requested, since CheckUpdateGame may still drop it while an
        // updater is busy.
        if (gameId <= 0 || !PlayerRefUtils.downloadedGameIds().Contains(gameId) || IsGameInstalled(gameId)) return false;
        CheckUpdateGame(gameId);
        return true;
    }

    /// <summary>
    /// 设备提示新游戏上架：检查并下载该游戏
    /// </summary>
    public void ManualAudit_PC_POP_NEW(int gameId)
    {
        // Forces a check limited to this id, which also bypasses the global enable switch.
        CheckUpdateGame(gameId);
    }

    /// <summary>
    /// 跟新出来的文件大小
    /// </summary>
    /// <returns>大小</returns>
    float CheckNeedUpdateFilesSize(int id, List<FileItem> fileItems)
    {
        // Sums the file sizes in a long and turns bytes into megabytes by dividing by 1024 twice.
        // For example, 3145728 bytes gives 3.00.
        long fileSize = 0;
        foreach (var item in fileItems)
        {
            fileSize += item.size;
        }
        float allSize = (fileSize * 1f) / 1024 / 1024;
        Log.Debug("游戏文件数量:" + id + " 需要更新全部文件数量:" + fileItems.Count + " 文件大小:" + allSize.ToString("0.00"));
        return allSize;
    }

    #region 新版本监听
    void RegisterNewUpdateNewMsg()
    {
        // The handlers stay attached after an update ends and are removed only by the unregister
        // call at the start of the next update.
        NewGameUpdateUtil.showError += NewGameUpdateUtil_showError;
        NewGameUpdateUtil.updateProgress += NewGameUpdateUtil_progress;
        NewGameUpdateUtil.updateItemCount += NewGameUpdateUtil_UpdateItemCount;
        NewGameUpdateUtil.updateStateChange += NewGameUpdateUtil_updateStateChange;
    }

    void UnRegisterNewUpdateNewMsg()
    {
        NewGameUpdateUtil.showError -= NewGameUpdateUtil_showError;
        NewGameUpdateUtil.updateProgress -= NewGameUpdateUtil_progress;
        NewGameUpdateUtil.updateItemCount -= NewGameUpdateUtil_UpdateItemCount;
        NewGameUpdateUtil.updateStateChange -= NewGameUpdateUtil_updateStateChange;
    }


    /// <summary>
    /// During unzip the index is shown as it is, and during download it is shown counting from one,
    /// so curIndex 0 of 5 reads 1/5. Other phases show nothing.
    /// </summary>
    void NewGameUpdateUtil_UpdateItemCount(int curIndex, int allCount)
    {
        if (state == UpdateState.unzip)
        {
            CommonModel.Instance.SetHintWidgetText($"正在解压第 {curIndex} 个游戏 ......");

        }
        else if (state == UpdateState.update)
        {
            CommonModel.Instance.SetHintWidgetText($"正在下载游戏数据资源 ……{curIndex + 1}/{allCount}");
        }
    }

    /// <summary>
    /// Besides showing the message, each error uploads a log tagged as a failed game download.
    /// </summary>
    void NewGameUpdateUtil_showError(string msg)
    {
        CommonModel.Instance.SetHintWidgetText(msg);
        HttpRequest.Instance.UploadLog(LogUploadMode.download_game_fail);
    }

    void NewGameUpdateUtil_updateStateChange(UpdateState state)
    {
        // Stored before the switch so that item-count messages that follow use the new phase.
        this.state = state;
        switch (state)
        {
            case UpdateState.download:
                CommonModel.Instance.SetHintWidgetText("正在检查补丁更新 ~~~");
                break;
            case UpdateState.unzip:
                CommonModel.Instance.SetHintWidgetText("正在进行本地解压操作 ~~~");
                break;
            case UpdateState.update:
                CommonModel.Instance.SetHintWidgetText("正在下载补丁资源 ~~~");
                break;
            // Completion only sets the restart sign; nothing here restarts the game.
            case UpdateState.complete:
                CommonModel.Instance.SetHintWidgetText("游戏更新资源完成,重启游戏");
                UpdateSuccessfulNewGame();
                break;
        }
    }

    void NewGameUpdateUtil_progress(float progress, ulong fileSize)
    {
        CommonModel.Instance.SetHintWidgetText(NewGameUpdateUtil.GetDownloadProgress(progress, fileSize));
    }

    void UpdateSuccessfulNewGame()
    {
        CommonModel.Instance.SetRestartGameSign("游戏资源更新完成,重启游戏");
    }
    #endregion

    #region Retry
    void CheckErrorRetry()
    {
        // Integer UnityEngine.Random.Range excludes its upper bound, so the delay is 30 to 119
        // minutes, which is 1800 to 7140 seconds.
        int seconds = UnityEngine.Random.Range(30, 120) * 60; //30m - 120m
        // If a timer is already pending it is kept, and the new delay is discarded.
        if (gameTimerId == 0)
        {
            gameTimerId = TimerUtils.getInstance().StartTimer(seconds, OnRetryTimer);
        }
    }
    void ClearRetryTimer()
    {
        // Stops the pending timer and clears the id so that a later failure can arm a new one.
        if (gameTimerId > 0)
        {
            TimerUtils.getInstance().StopTimer(gameTimerId);
            gameTimerId = 0;
        }
    }

    void OnRetryTimer()
    {
        // Cleared before the check runs so that a failure in that check can arm a fresh timer.
        gameTimerId = 0;
        CheckUpdateGame();
    }

    #endregion
}

#region Api
/// <summary>
/// Shape of data.json: a global enable switch, the game list with its hash, and the delete list
/// with its own hash. Newtonsoft.Json fills these by field name.
/// </summary>
class GameFtpConfig
{
    public bool enable;

    public List<GameFtpItem> games = new List<GameFtpItem>();

    //游戏服务器返回资源索引hash
    public string hash = "";

    /// <summary>
    /// 请求服务器,需要删除的游戏ID
    /// </summary>
    public List<int> deletes = new List<int>();
    /// <summary>
    /// 手动删除游戏时,检查md5
    /// </summary>
    public string hashDelete;
}

/// <summary>
/// One entry of the games list in data.json; its id, size and enable fields feed the index hash.
/// </summary>
class GameFtpItem
{
    public int id;
    public int index;
    public bool enable;
    public long size;
}
/// <summary>
/// Shape of a game's file.json; only files is read here.
/// </summary>
class GameFileData
{
    public long totalSize;
    public int id;
    public List<FileItem> files = new List<FileItem>();
}
/// <summary>
/// A file to download, given by its path relative to the game and its size in bytes.
/// </summary>
public class FileItem
{
    public string relativePath;
    public long size;
}
#endregion
