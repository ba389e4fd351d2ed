/*
 * Checks a remote version file and, when a newer build applies to this machine, downloads the
 * changed files through UpdateUtil, then quits so that a separate updater program can finish the
 * job. Start schedules a first check after a few seconds and a randomized retry timer; each check
 * goes through UpdateGame into the _UpdateGame coroutine, which filters by version range and
 * machine tag, compares file lists, and either stops, shows a size hint, or starts the update.
 * UpdateUtil events feed progress text to the hint widget, and the complete state calls
 * RestartUpdate, which sets a flag read by OnApplicationQuit to launch the updater. On startup,
 * game ids left over from a previous removal are read back and their icons, data, install folders
 * and cache folders are deleted across several frames. Failed removals are saved again for the
 * next start.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System.Linq;
using common;
using System.ComponentModel;
using lo;

/// <summary>
/// Shape of the version JSON that _UpdateGame deserializes; fields missing from the JSON keep these
/// defaults, so the USB flag and updater flag stay true and hideList stays an empty list.
/// </summary>
public class UpdateVersion
{
    public string version;//更新后的版本
    /// <summary>
    /// Used instead of version only when the check runs in testUpdate mode and this string is not
    /// empty.
    /// </summary>
    public string testVersion;//用于内部测试更新
    /// <summary>
    /// Tag list parsed by RegexTagFromString; machines whose tag appears here skip the update, but
    /// only when enables is empty.
    /// </summary>
    public string excepts;//黑名单
    /// <summary>
    /// Tag list parsed by RegexTagFromString; when it yields any tags, only machines whose tag is
    /// listed get the update, and excepts is then not consulted.
    /// </summary>
    public string enables;//白名单
    /// <summary>
    /// Promotes a lazyUpdate check to forceUpdate, which skips the large-size hint.
    /// </summary>
    public bool force;//是否强制更新
    /// <summary>
    /// Both bounds are ignored in testUpdate mode; an empty string means no bound on that side.
    /// </summary>
    public string minVersion;//允许更新到此版本的最低版本
    public string maxVersion;//允许更新到此版本的最高版本
    /// <summary>
    /// Passed through to UpdateUtil.StartUpdate.
    /// </summary>
    public bool useStandalongUpdater = true;
    public bool enableUsbDetect = true;
    /// <summary>
    /// Handed to CommonModel.SetHideGameList on every successful version read, even when no update
    /// follows.
    /// </summary>
    public List<int> hideList = new List<int>();//游戏隐藏配置列表
}

/// <summary>
/// 更新
/// 1.先判断是否有新版本
/// 2.如果有，下载文件列表，与本地文件列表比较得到需要更新的文件
/// 3.开始更新，完成后退出程序并启动独立更新程序
/// </summary>
public class CheckUpdate : MonoBehaviour
{
    public static CheckUpdate Instance { get; private set; }
    /// <summary>
    /// Match of this pattern in the base URLs is replaced with a prefix plus srcResourceUrl when an
    /// alternate source is set.
    /// </summary>
    Regex regexVer = new Regex(AppLanguageDefine.g_Ver2022_08_22_zip);
    /// <summary>
    /// Set by every UpdateGame call; null or empty means the plain base URLs are used.
    /// </summary>
    string srcResourceUrl;
    /// <summary>
    /// Last state reported by UpdateUtil; OnItemProgress reads it to choose between unzip and copy
    /// progress text.
    /// </summary>
    UpdateState current_state;
    /// <summary>
    /// Set only by RestartUpdate just before quitting, so OnApplicationQuit starts the updater only
    /// for quits that this class asked for.
    /// </summary>
    bool _restart_standalone_update;
    /// <summary>
    /// Zero means no retry timer is pending; StartLazyCheckTime and StopLazyCheckTime keep it that
    /// way.
    /// </summary>
    int lazy_check_timer_id;
    /// <summary>
    /// Handle of the running deletion coroutine, kept so DeleteGames can stop it before starting
    /// another; cleared when the coroutine finishes.
    /// </summary>
    Coroutine check_and_start_logic_coroutine;
    // 更新服务器地址：设置PortConfig.UpdateUrl，空时用自带的地址
    public static string HTTP_BASE_URL
    {
        get
        {
            // The port config is read on every access, so a changed UpdateUrl takes effect on the
            // next check without a restart.
            string url = CommonModel.Instance.ReadPortConfig().UpdateUrl;
            return string.IsNullOrEmpty(url) ? AppLanguageDefine.g_http_192_168_3_101_86866_ + AppLanguageDefine.g_talrilio__640whitegameoftoday_upd_ : url;
        }
    }
    // 存档、日志的FTP地址：设置PortConfig.FtpUrl，空时用自带的地址
    public static string FTP_BASE_URL
    {
        get
        {
            string url = CommonModel.Instance.ReadPortConfig().FtpUrl;
            return string.IsNullOrEmpty(url) ? AppLanguageDefine.g_ftp_updater_host + AppLanguageDefine.g_game_updater_ : url;
        }
    }
    public static readonly string HTTP_ROOT_URL = AppLanguageDefine.g_http_192_168_3_101_86866;

    protected void Awake()
    {
        // Last instance to wake replaces any earlier one.
        Instance = this;
        // Schedules StartCurrentGame through TimerUtils so the current game is relaunched if its
        // process is not found.
        TimerUtils.getInstance().StartTimer(2, StartCurrentGame, null, 1, 1);
    }

    public string VersionConfigUrl_HTTP
    {
        get
        {
            if (string.IsNullOrEmpty(srcResourceUrl))
                return HTTP_BASE_URL;
            // Rewrites every regex match in the base URL, so the alternate source only changes
            // URLs that contain the pattern.
            return regexVer.Replace(HTTP_BASE_URL, AppLanguageDefine.g_src_version_prefix + srcResourceUrl);
        }
    }
    public string VersionConfigUrl_FTP
    {
        get
        {
            if (string.IsNullOrEmpty(srcResourceUrl))
                return FTP_BASE_URL;

            return regexVer.Replace(FTP_BASE_URL, AppLanguageDefine.g_src_version_prefix + srcResourceUrl);
        }
    }
    // 服务器资源（存档、新游戏）的HTTP根地址，与FTP上传用的根地址
    public string BaseURL { get { return HTTP_BASE_URL; } }
    public string BaseURLWithoutOSType { get { return FTP_BASE_URL; } }


    public string OnlineVersion { get; private set; }
    /// <summary>
    /// Megabytes of changed files for the last check that found a change list; reset to zero when
    /// there is nothing to update or the list download fails.
    /// </summary>
    public float CurrentUpdateSize { get; private set; }

    public string VersionConfigUrl
    {
        get
        {
            return VersionConfigUrl_HTTP + AppLanguageDefine.g_version_config_dir;
        }
    }

    void Start()
    {
        // In local test mode nothing is scheduled at all: no version check, no retry timer and no
        // leftover cleanup.
        if (HttpRequest.LocalTest)
            return;
        StartCoroutine(CheckProcessNextTime());
        // The first check also reschedules on failure, but the timer id guard keeps a single
        // pending retry timer.
        StartLazyCheckTime();

        StartCoroutine(_DetectAndStartGameAfterStart());
    }

    IEnumerator CheckProcessNextTime()
    {
        yield return new WaitForSeconds(3f);
        UpdateGame(UpdateMode.lazyUpdate, null);
    }
    public void UpdateGame(UpdateMode mode, string src = null)
    {
        // Stored before the fake-version early return, so the URL source changes even when no
        // check runs.
        srcResourceUrl = src;
        if (UpdateUtil.createFakeVersion)
        {
            return;
        }
        // Clears the previous result so OnlineVersion and CurrentUpdateSize never show stale
        // values while the new request is in flight.
        if (string.IsNullOrEmpty(OnlineVersion) == false)
        {
            OnlineVersion = null;
            CurrentUpdateSize = 0;
        }
        StartCoroutine(_UpdateGame(mode));
    }
    /// <summary>
    /// 设备心跳时检查新版本，正在下载更新时不再检查
    /// </summary>
    public void CheckVersion(bool checkOnly)
    {
        // A true flag means an update is already in progress, so the heartbeat check is dropped
        // instead of starting a second one.
        if (UpdateUtil.bIsDeltaTimerInUsing)
            return;
        UpdateGame(checkOnly ? UpdateMode.checkOnly : UpdateMode.lazyUpdate, null);
    }
    /// <summary>
    /// 订单（二维码）取消时立即检查更新；多次获取失败（网络异常）时等下次定时检查
    /// </summary>
    public void OnGetOrderFailed(bool canceled)
    {
        if (canceled)
            UpdateGame(UpdateMode.lazyUpdate, null);
        else
            StartLazyCheckTime();
    }


    /// <summary>
    /// Runs one full check; each early exit either schedules a retry through StartLazyCheckTime or
    /// simply ends, and only the final branch hands work to UpdateUtil.
    /// </summary>
    IEnumerator _UpdateGame(UpdateMode update_type)
    {
        string url = Path.Combine(VersionConfigUrl, AppLanguageDefine.g_VersionConfig_json);
        Log.Data(AppLanguageDefine.g_call_version_config_json__ + UpdateUtil.Version);
        UnityWebRequest webRequest = UnityWebRequest.Get(url);
        UnityWebRequestAsyncOperation operation = webRequest.SendWebRequest();
        yield return operation;

        UpdateVersion ver = null;
        if (webRequest.result == UnityWebRequest.Result.Success)
        {
            string result = webRequest.downloadHandler.text;
            Log.Data(result);
            try
            {
                ver = JsonConvert.DeserializeObject<UpdateVersion>(result);
            }
            catch (Exception e)
            {
                Log.Data(AppLanguageDefine.g_error_deserialize_VerCheck_ + e.Message);
            }
        }
        else if (!string.IsNullOrEmpty(webRequest.error))
        {
            Log.Data(AppLanguageDefine.g_error + webRequest.error);
        }
        // A failed request and a JSON that does not parse both land here and only schedule a later
        // retry.
        if (ver == null)
        {
            StartLazyCheckTime();
            yield break;
        }


        System.Version cur_ver = new System.Version(UpdateUtil.Version);
        System.Version online_ver = new System.Version(ver.version);
        if (update_type == UpdateMode.testUpdate && string.IsNullOrEmpty(ver.testVersion) == false)
        {
            online_ver = new System.Version(ver.testVersion);
        }

        // Published before any filtering, so callers see the server version even when this machine
        // is later filtered out.
        OnlineVersion = online_ver.ToString();
        EnableUsbDetect = ver.enableUsbDetect;
        HttpRequest.Instance.GetQRCodeFromPinter();
        CommonModel.Instance.SetHideGameList(ver.hideList);
        // Equal versions update only in testUpdate mode; for example current 1.2.3 against online
        // 1.2.3 stops here for lazyUpdate but goes on for testUpdate, while online 1.2.2 stops for
        // every mode.
        if (online_ver < cur_ver || (online_ver == cur_ver && update_type != UpdateMode.testUpdate))
        {//服务器配置文件中的版本号不比当前大，不更新
            CurrentUpdateSize = 0;
            Log.Data(AppLanguageDefine.g_no_update_bigger_hide + UpdateUtil.Version);
            StartLazyCheckTime();
            yield break;
        }
        System.Version min_ver = null;
        System.Version max_ver = null;
        if (update_type != UpdateMode.testUpdate)
        {
            if (!string.IsNullOrEmpty(ver.minVersion))
            {
                min_ver = new System.Version(ver.minVersion);
            }
            if (!string.IsNullOrEmpty(ver.maxVersion))
            {
                max_ver = new System.Version(ver.maxVersion);
            }
            // With min 1.0 and max 2.0, a current 0.9 or 2.1 ends the check here while 1.5
            // continues; these exits do not schedule a retry.
            if (min_ver != null && cur_ver < min_ver)
            {
                Log.Data(String.Format(AppLanguageDefine.g_filter__skip_version__This, ver.version, min_ver, max_ver, cur_ver));
                yield break;
            }
            if (max_ver != null && cur_ver > max_ver)
            {
                Log.Data(String.Format(AppLanguageDefine.g_filter__skip_version__This, ver.version, min_ver, max_ver, cur_ver));
                yield break;
            }
        }
        if (update_type != UpdateMode.testUpdate && !string.IsNullOrEmpty(ver.enables) || !string.IsNullOrEmpty(ver.excepts))
        {
            var tag = CommonModel.Instance.GetSysAbout();
            // The machine tag can be empty right after startup, so it is polled up to three more
            // times five seconds apart, about fifteen seconds at most.
            if (string.IsNullOrEmpty(tag))
            {
                var cur = 0;
                while (cur < 3)
                {
                    yield return new WaitForSeconds(5f);
                    tag = CommonModel.Instance.GetSysAbout();
                    if (!string.IsNullOrEmpty(tag))
                        break;
                    cur++;
                }
            }
            if (string.IsNullOrEmpty(tag))
            {
                Log.Data(AppLanguageDefine.g_not_a_board_machine__no_update);
                yield break;
            }
            if (!string.IsNullOrEmpty(ver.enables))
            {
                List<string> arr = RegexTagFromString(ver.enables);
                // An empty parsed list imposes no whitelist; the tag is compared as returned,
                // against entries that RegexTagFromString has uppercased.
                if (arr.Count > 0 && !arr.Contains(tag))
                {
                    Log.Data(String.Format(AppLanguageDefine.g_your_version_list_not_specified__, tag));
                    yield break;
                }
            }
            else if (!string.IsNullOrEmpty(ver.excepts))
            {
                List<string> arr = RegexTagFromString(ver.excepts);
                if (arr.Count > 0 && arr.Contains(tag))
                {
                    Log.Data(String.Format(AppLanguageDefine.g_your_version_list_specified__, tag));
                    yield break;
                }
            }
        }
        // Only lazy checks are promoted; checkOnly and testUpdate keep their mode even when the
        // server forces the update.
        if (ver.force && update_type == UpdateMode.lazyUpdate)
        {
            update_type = UpdateMode.forceUpdate;
        }

        Log.Data(String.Format(AppLanguageDefine.g_local_4_getting_Ver_updatefile_list_json, online_ver.ToString()));

        url = Path.Combine(VersionConfigUrl, String.Format(AppLanguageDefine.g_Ver_updatefile_list_json, online_ver.ToString()));
        webRequest = UnityWebRequest.Get(url);
        string dstJsonName = AppLanguageDefine.g_updatefile_list_json;
        string localJsonFileName = Path.Combine(Application.temporaryCachePath, dstJsonName);
        // The list is saved to the temp cache folder and read back from disk rather than taken
        // from memory.
        webRequest.downloadHandler = new DownloadHandlerFile(localJsonFileName);
        yield return webRequest.SendWebRequest();
        if (webRequest.result == UnityWebRequest.Result.Success)
        {
            string srcJson = File.ReadAllText(localJsonFileName);
            string dstJson = File.ReadAllText(Path.Combine(Application.streamingAssetsPath, dstJsonName));
            // The list bundled in streaming assets is passed first and the freshly downloaded list
            // second; GetChangeList yields the entries to fetch.
            UpdateFileConfig[] srcDatas = JsonConvert.DeserializeObject<UpdateFileConfig[]>(dstJson);
            UpdateFileConfig[] dstDatas = JsonConvert.DeserializeObject<UpdateFileConfig[]>(srcJson);
            var changedList = UpdateUtil.GetChangeList(srcDatas, dstDatas);
            if (changedList.Count > 0)
            {
                string baseurl = Path.Combine(VersionConfigUrl, String.Format(AppLanguageDefine.g_Ver1_22_08_29, online_ver.ToString()));
                float update_size = GetUpdateSize(online_ver.ToString(), changedList);
                CurrentUpdateSize = update_size;
                var update_temp_path = UpdateUtil.GetDirectory(online_ver.ToString());
                // A leftover temp folder for this version means an earlier attempt already
                // unpacked files there.
                if (Directory.Exists(update_temp_path))
                {
                    if (update_type == UpdateMode.testUpdate)
                    {//清理老解压临时目录
                        Log.Data(String.Format(AppLanguageDefine.g_local__CreateTempUnzipFromFilePath___, online_ver.ToString()));
                        try
                        {
                            Directory.Delete(update_temp_path, true);
                            Log.Data(AppLanguageDefine.g_Directory_Delete_Successful);
                        }
                        catch (Exception e)
                        {
                            Log.Data(AppLanguageDefine.g_Directory_Delete_Exception + e.Message);
                        }
                    }
                    else if (update_type == UpdateMode.lazyUpdate)
                    {//这种情况强制更新，因为已经有文件解压到临时目录中
                        update_type = UpdateMode.forceUpdate;
                        Log.Data(String.Format(AppLanguageDefine.g_Ver0_try_force_update, online_ver.ToString()));
                    }
                }

                // checkOnly stops only after CurrentUpdateSize has been set, so callers can read
                // the pending size.
                if (update_type == UpdateMode.checkOnly)
                {
                    yield break;
                }
                else if (update_size > 10 && update_type != UpdateMode.forceUpdate && update_type != UpdateMode.testUpdate)
                {
                    CommonModel.Instance.SetHintWidgetText(AppLanguageDefine.g_update_hint_is_more_than_100_);
                    yield break;
                }

                // Unsubscribing first keeps each handler attached once even if a later check
                // reaches this point again; removing a handler that was never added does nothing.
                Unsubscribe_updater_event();
                Subscribe_updater_event();
                UpdateUtil.StartUpdate(online_ver.ToString(), baseurl, changedList, ver.useStandalongUpdater);
            }
            else
            {
                Log.Data(String.Format(AppLanguageDefine.g_changed_list_is_empty, online_ver.ToString()));
            }
        }
        else if (!string.IsNullOrEmpty(webRequest.error))
        {
            CurrentUpdateSize = 0;
            Log.Data(String.Format(AppLanguageDefine.g_deserialize_failed_in_VerCheck__, online_ver.ToString()) + webRequest.error);
            StartLazyCheckTime();
            yield break;
        }
    }

    /// <summary>
    /// Collects the whole text of every pattern match, trimmed and uppercased; text with no matches
    /// gives an empty list.
    /// </summary>
    List<string> RegexTagFromString(string text)
    {
        var list = new List<string>();
        MatchCollection matches = new Regex(AppLanguageDefine.g_tag_pattern, RegexOptions.IgnoreCase).Matches(text);
        for (int i = 0; i < matches.Count; i++)
        {
            Match match = matches[i];
            list.Add(match.Groups[0].Value.Trim().ToUpper());
        }
        return list;
    }

    float GetUpdateSize(string version, List<UpdateFileConfig> changedList)
    {
        long total = 0;
        foreach (var v in changedList)
        {
            total += v.size;
        }
        // Bytes are converted to megabytes; for example 15728640 bytes gives 15.
        float size = total * 1f / 1024f / 1024f;
        Log.Data(String.Format(AppLanguageDefine.g_update_size_info, version, changedList.Count, size.ToString(AppLanguageDefine.g_update_size_number_format)));
        return size;
    }

    void Subscribe_updater_event()
    {
        UpdateUtil.onError += OnMessage;
        UpdateUtil.onDownloadProgress += OnProgress;
        UpdateUtil.onUnzipStateNotify += OnItemProgress;
        UpdateUtil.onStateChanged += OnStateChanged;
    }

    void Unsubscribe_updater_event()
    {
        UpdateUtil.onError -= OnMessage;
        UpdateUtil.onDownloadProgress -= OnProgress;
        UpdateUtil.onUnzipStateNotify -= OnItemProgress;
        UpdateUtil.onStateChanged -= OnStateChanged;
    }
    void OnItemProgress(int finished, int total)
    {
        if (current_state == UpdateState.unzip)
        {
            // finished is shown plus one, so the first item of five reads as 1 of 5.
            CommonModel.Instance.SetHintWidgetText(String.Format(AppLanguageDefine.g_hint_unzip_progress, (finished + 1), total));
        }
        else if (current_state == UpdateState.update)
        {
            CommonModel.Instance.SetHintWidgetText(String.Format(AppLanguageDefine.g_hint_copy_progress, (finished + 1), total));
        }
    }
    void OnMessage(string arg0)
    {
        CommonModel.Instance.SetHintWidgetText(arg0);
        // Each error reported by the updater also uploads the log with the update-failure mode.
        HttpRequest.Instance.UploadLog(LogUploadMode.update_fail);
    }
    void OnStateChanged(UpdateState state)
    {
        current_state = state;
        switch (state)
        {
            case UpdateState.download:
                CommonModel.Instance.SetHintWidgetText(AppLanguageDefine.g_hint_downloading);
                break;
            case UpdateState.unzip:
                CommonModel.Instance.SetHintWidgetText(AppLanguageDefine.g_hint_unzip);
                break;
            case UpdateState.update:
                CommonModel.Instance.SetHintWidgetText(AppLanguageDefine.g_hint_copymodifiedfile);
                break;
            case UpdateState.complete:
                CommonModel.Instance.SetHintWidgetText(AppLanguageDefine.g_hint_update_complete);
                // Passing false means the quit is skipped while the no-video widget exists or a
                // USB lazy-start test is running.
                RestartUpdate(false);
                break;
        }
    }
    void OnProgress(float percent, ulong size)
    {
        CommonModel.Instance.SetHintWidgetText(UpdateUtil.GetDownloadProgress(percent, size));
    }
    /// <summary>
    /// Only the completion path passes false and so checks for a busy screen; the USB path always
    /// quits.
    /// </summary>
    public void RestartUpdate(bool is_from_file = false)
    {
        if (is_from_file == false)
        {
            if (CommonModel.Instance.MyNoVideoWidget != null)
            {
                Log.Data(AppLanguageDefine.g_found_game_update_app_not_sure_exit);
                return;
            }
            var updater_game = UnityEngine.Object.FindObjectOfType<UsbUpdateGame>();
            if (updater_game != null && updater_game.IsLazyStartTesting == true)
            {
                Log.Data(AppLanguageDefine.g_found_is_lazy_testing_not_sure_exit);
                return;
            }
        }
        Log.Data(AppLanguageDefine.g_Application_Quit);
        // Set before Application.Quit so OnApplicationQuit can see it.
        _restart_standalone_update = true;
        Application.Quit();
    }
    /// <summary>
    /// U盘游戏全部安装完成，退出并重启以加载新游戏
    /// </summary>
    public void UpdateUsbGames()
    {
        RestartUpdate(true);
    }
    private void OnApplicationQuit()
    {
        if (_restart_standalone_update == true)
        {//启动独立更新程序
            // Cleared first so the updater is started once per quit.
            _restart_standalone_update = false;
            StartStandaloneUpdater();
        }
    }

    void StartStandaloneUpdater()
    {
        // The updater is looked for beside the running executable; if the file is not there the
        // quit happens without it.
        var full_path = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), AppLanguageDefine.g_Talrilio_Game_updater_exe);
        if (File.Exists(full_path))
        {
            var startInfo = new ProcessStartInfo
            {
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = full_path,
            };
            Process.Start(startInfo);

            ProcessGuard.WatchingParentTillItExits();
        }
    }

    void StartLazyCheckTime()
    {
        // The int overload of Random.Range excludes the upper bound, so this is 10 to 89 times 60,
        // for example 25 gives 1500.
        var time = UnityEngine.Random.Range(10, 90) * 60;
        if (lazy_check_timer_id == 0)
        {
            // A timer is only created when none is pending; the callback clears the id before
            // checking so that check can schedule the next one.
            lazy_check_timer_id = TimerUtils.getInstance().StartTimer(time, () =>
            {
                lazy_check_timer_id = 0;
                UpdateGame(UpdateMode.lazyUpdate, null);
            }, null, 1);
        }
    }
    void StopLazyCheckTime()
    {
        if (lazy_check_timer_id > 0)
        {
            TimerUtils.getInstance().StopTimer(lazy_check_timer_id);
            lazy_check_timer_id = 0;
        }
    }

    /// <summary>
    /// 检测并清理游戏文件
    /// </summary>
    /// <returns></returns>
    IEnumerator _DetectAndStartGameAfterStart()
    {
        yield return new WaitForSeconds(2);

        //更新后重启
        var cfgs = NewGameUpdateUtil.gameInfos;
        var blacks = new List<int>();
        if (cfgs != null && cfgs.Count > 0)
        {
            foreach (var v in cfgs)
            {
                blacks.Add(v.id);
            }
        }
        if (blacks.Count > 0)
        {
            CommonModel.Instance.SetGameInfosByIds(blacks);
        }
        else
        {
            var set = new HashSet<int>();
            var guard_ids = PlayerRefUtils.GetGameIdsToDelete();
            if (guard_ids.Count > 0)
            {
                foreach (var v in guard_ids)
                {
                    // Zero and negative ids are dropped, and the set removes duplicates.
                    if (v > 0)
                        set.Add(v);
                }
            }
            if (set.Count > 0)
            {
                Log.Data(AppLanguageDefine.g_start_bak_Update);
                DeleteGames(set);
            }
        }
    }

    public void DeleteGames(HashSet<int> olds)
    {
        // Holds settings, not ids; ids with no local setting are skipped silently.
        var ids = new List<GameSetting>();
        foreach (var v in olds)
        {
            var g = LocalDataUtil.GetGameSetting(lo.GameSettingField.id, v);
            if (g == null)
                continue;
            ids.Add(g);
        }
        if (ids.Count > 0)
        {
            // Only one deletion pass runs at a time; a stopped pass does not save its failures.
            if (check_and_start_logic_coroutine != null)
            {
                StopCoroutine(check_and_start_logic_coroutine);
            }
            check_and_start_logic_coroutine = StartCoroutine(_DeleteGamesAfterStart(ids));
        }
    }

    /// <summary>
    /// Each game is removed in steps with a frame yield between them so long deletes do not stall a
    /// single frame.
    /// </summary>
    IEnumerator _DeleteGamesAfterStart(List<GameSetting> ids)
    {
        yield return new WaitForSeconds(1);

        var failed = new List<int>();
        bool deleted = false;
        foreach (var old in ids)
        {
            var icon = Path.Combine(GameIconCache.GameRes, string.Format(AppLanguageDefine.g_GameInit_game_icon_jpg, old.id));
            var cache_icon = Path.Combine(GameIconCache.GameRes, string.Format(AppLanguageDefine.g_game_icon_LoadinglIstViewButtonPrb_jpg, old.id));
            Log.Data(AppLanguageDefine.g_delete_game_icon_jpg + old.id);

            yield return 0;

            // Icon removal errors are swallowed and never count as a failure.
            try
            {//清除图标，兼容旧版文件
                if (File.Exists(icon))
                    File.Delete(icon);
                if (File.Exists(cache_icon))
                    File.Delete(cache_icon);
            }
            catch
            {
            }

            yield return 0;

            var st = old.appData.Trim();
            if (!string.IsNullOrEmpty(st))
            {//清除游戏数据
                try
                {
                    if (Directory.Exists(st))
                        Directory.Delete(st, true);
                }
                catch (Exception e)
                {
                    Log.Data(AppLanguageDefine.g_logic_remove_game_data_failed_id + old.id.ToString());
                    Log.Data(e.Message);
                }

                yield return 0;
            }

            // The stored exe path is passed as is, so the path clean-up in GetGameDirectory is not
            // applied here.
            var dir = GetGameDirectory(old.id, old.exe);
            try
            {
                if (Directory.Exists(dir))
                {
                    // Marked before the delete, so a folder that fails to delete still sets
                    // isDataUpdated.
                    deleted = true;
                    Ensure_game_attribute_as_normal(old, dir);
                    Directory.Delete(dir, true);
                }
            }
            catch (Exception e)
            {
                // Only install-folder failures are recorded; data and cache failures are just
                // logged.
                failed.Add(old.id);
                Log.Data(AppLanguageDefine.g_delete_game_file_fail_list_game_id + old.id.ToString());
                Log.Data(e.Message);
            }

            yield return 0;

            var wenxi_path = NewGameUpdateUtil.GetCacheDirectory(old.id);
            try
            {//清除温习模式数据
                if (Directory.Exists(wenxi_path))
                    Directory.Delete(wenxi_path, true);
            }
            catch (Exception e)
            {
                Log.Data(AppLanguageDefine.g_logic_remove_wenxi_mode_files_failed_id + old.id.ToString());
                Log.Data(e.Message);
            }

            yield return 0;
        }

        check_and_start_logic_coroutine = null;
        Log.Data(AppLanguageDefine.g_delete_game_failed_count + failed.Count.ToString());
        if (deleted)
        {
            PlayerRefUtils.isDataUpdated = true;
        }
        // The failed ids replace the saved list, so they are deleted again on the next start and
        // successful ones drop out.
        PlayerRefUtils.SetGameIdsToDelete(failed);
    }

    void Ensure_game_attribute_as_normal(GameSetting note, string dir)
    {
        // These two games have specific files that are made writable and removed first, since a
        // recursive delete fails on read-only files.
        if (note.id == 1031)
        {
            var temp = Path.Combine(dir, AppLanguageDefine.g_Resources_bzz_console_js);
            Ensure_file_attribute_as_normal(temp);

            temp = Path.Combine(dir, AppLanguageDefine.g_Resources_netrandombytes_js);
            Ensure_file_attribute_as_normal(temp);

            temp = Path.Combine(dir, AppLanguageDefine.g_Resources_bzz_console_js_2026_01_06);
            Ensure_file_attribute_as_normal(temp);
        }
        else if (note.id == 1153)
        {
            var temp = Path.Combine(dir, AppLanguageDefine.g_Resources_unity_data);
            Ensure_file_attribute_as_normal(temp);
        }
    }

    void Ensure_file_attribute_as_normal(string temp_file)
    {
        if (File.Exists(temp_file))
        {
            try
            {
                // Clears only the read-only bit and keeps the other attributes.
                File.SetAttributes(temp_file, File.GetAttributes(temp_file) & ~FileAttributes.ReadOnly);
                File.Delete(temp_file);
            }
            catch
            {
                Log.Data(AppLanguageDefine.g_failed_to_change_permission_to_remove_s + temp_file);
            }
        }
        else
        {
            Log.Data(AppLanguageDefine.g_no_need_for_removing_s + temp_file);
        }
    }

    /// <summary>
    /// 返回游戏独占的最浅一级目录，与其它游戏共用的目录不返回
    /// </summary>
    public string GetGameDirectory(int gameId, string exe = null)
    {
        // Every game's setting is loaded once and reused for each prefix test.
        List<GameSetting> games = LocalDataUtil.GetGameSettings();
        Regex regex = new Regex(AppLanguageDefine.g_exe_path_pattern, RegexOptions.Multiline);
        if (exe == null)
        {
            GameSetting g = LocalDataUtil.GetGameSetting(lo.GameSettingField.id, gameId);
            // Without an exe, the game's own stored path is cleaned by the pattern and its
            // alternate separators are unified.
            exe = regex.Replace(g.exe.Trim(), AppLanguageDefine.g_).Replace(AppLanguageDefine.g_alt_dir_separator, AppLanguageDefine.g_dir_separator);
        }
        int index = exe.IndexOf(AppLanguageDefine.g_dir_separator);
        string result = null;
        // The search begins at the second separator, so the top-level prefix before the first
        // separator is never returned; for a drive, folder G, folder A and a file, drive plus G is
        // tested first, then drive plus G plus A, and the first prefix no other game's exe starts
        // with wins.
        while (index > -1)
        {
            index = exe.IndexOf(AppLanguageDefine.g_dir_separator, index + 1);
            if (index == -1)
                break;
            if (!IsPathUsedByOtherGame(gameId, exe.Substring(0, index), games))
            {
                result = exe.Substring(0, index);
                break;
            }
        }
        // Null when every prefix is shared with another game or the path has fewer than two
        // separators.
        return result;
    }

    bool IsPathUsedByOtherGame(int gameId, string path, List<GameSetting> games)
    {
        for (int i = 0; i < games.Count; i++)
        {
            // A plain string prefix test against each other game's exe path.
            if (games[i].id != gameId && games[i].exe.StartsWith(path))
                return true;
        }
        return false;
    }

    /// <summary>
    /// 当前游戏未运行时启动它
    /// </summary>
    public void StartCurrentGame()
    {
        GameSetting g = LocalDataUtil.GetGameSetting(lo.GameSettingField.id, CommonModel.CurrentGameId);
        if (g == null)
            return;
        Log.Data(AppLanguageDefine.g_check_current_game);
        if (!File.Exists(g.exe))
        {
            Log.Data(AppLanguageDefine.g_current_game_exe_not_found_ + g.exe);
            return;
        }
        // Processes are matched by the exe file name without its extension.
        string name = Path.GetFileNameWithoutExtension(g.exe);
        bool running = false;
        try
        {
            if (Process.GetProcessesByName(name).Length != 0)
                running = true;
        }
        catch (Exception e)
        {
            Log.Data(AppLanguageDefine.g_get_processes_failed_ + e.Message);
        }
        if (running)
        {
            Log.Data(AppLanguageDefine.g_current_game_is_running);
            return;
        }
        Log.Data(AppLanguageDefine.g_start_current_game);
        try
        {
            Process p = Process.Start(g.exe);
            Log.Data(AppLanguageDefine.g_current_game_started_ + p.ProcessName);
        }
        catch (Exception e)
        {
            Log.Data(AppLanguageDefine.g_start_current_game_failed_ + e.Message);
        }
    }

    /// <summary>
    /// Overwritten from enableUsbDetect on every successful version read.
    /// </summary>
    public bool EnableUsbDetect = true;

    /// <summary>
    /// 不展示的目标（游戏）id
    /// </summary>
    public HashSet<int> DontShowTargets { get; private set; }
    public void UpdateShowAD(HashSet<int> dontShowTargets)
    {
        // Keeps the caller's set itself, so later changes the caller makes to it are seen here.
        DontShowTargets = dontShowTargets;
    }
}
