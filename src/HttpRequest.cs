/*
 * A Unity component kept as a singleton that runs a vending machine's side of a backend: signed
 * HTTP GET calls fetch the order QR code, the scanning user, purchases, time use, order cancels
 * and save lists, while FTP uploads carry save files, logs and the version marker. Control usually
 * starts at GetQRCodeFromPinter, which requests user info and then opens a push channel (SSE here,
 * or the polling loop KeepLinkToPushNoSE). Push replies go through HandlePushState, which changes
 * CommonModel or triggers updates, log uploads, order cancels and device commands. Awake must run
 * before any signed or FTP call, because it fills the sign key and FTP password. Retry counters,
 * the in-flight poll and its coroutine handle are fields shared across coroutines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
using System.Text;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class HttpRequest : MonoBehaviour
{
    public static readonly bool LocalTest = false;
    
    //扫码间隔获取二维码 orderURL：用户在客户端显示的订单二维码url version：游戏客户端版本 timestamp：时间戳
    private const string URL_scan_GetQRcode = "weixin/getQRcode.action?orderURL={0}&version={1}&timestamp={2}";
    
    //扫码间隔拉取用户信息
    private const string URL_scan_GetUserInfo = "weixin/getCacheUser.action?machineId={0}&timestamp={1}&nonce={2}&signature={3}";
    
    //扫码间隔推送结果
    private const string URL_scan_PushResult = "weixin/unifiedQuery.action?machineId={0}&timestamp={1}&nonce={2}&signature={3}";
    
    //购买游戏时间
    private const string URL_UpdateTime = "weixin/buyGame.action?machineId={0}&gameTime={1}&timestamp={2}&nonce={3}&signature={4}";
    
    //消费游戏时间
    private const string URL_CostTime = "weixin/costTime.action?machineId={0}&gameId={1}&time={2}&timestamp={3}&nonce={4}&signature={5}";
    
    //退出游戏时缓存游戏时间
    private const string URL_SaveTime = "weixin/saveTime.action?machineId={0}&timestamp={1}&nonce={2}&signature={3}";
    
    //外部机器扫码成功的实名查询开关
    private const string URL_RealName_Switch = "weixin/openRealNameCheck.action?machineId={0}&isOpen={1}&timestamp={2}&nonce={3}&signature={4}";

    //新存档进度相关请求
    //新增修改存档名称
    private const string URL_Save_AddorUpdateSave = "gamesprogress/addorupdate.action?machineId={0}&timestamp={1}&nonce={2}&signature={3}&openId={4}&gameId={5}&saveName={6}";
    //获取用户存档信息
    private const string URL_Save_GetUserSave = "gamesprogress/list.action?machineId={0}&timestamp={1}&nonce={2}&signature={3}&openId={4}";
    //发送游戏id列表接口地址
    private const string URL_Save_GameId_List = "gameidlist/add.action";
    
    //请求更新测试
    private const string URL_pushUpdateTest = "weixin/pushUpdateTest.action?deviceName={0}&timestamp={1}&nonce={2}&signature={3}";

    /// <summary>
    /// GetRandom indexes this 36-character alphabet with a random byte modulo 36; for example byte
    /// 200 gives 200 % 36 = 20, which is 'k'.
    /// </summary>
    private const string RandomChars = "0123456789abcdefghijklmnopqrstuvwxyz";
    
    /// <summary>
    /// Set in Awake; if several instances wake, the last one to run Awake becomes the one that
    /// static callers reach.
    /// </summary>
    public static HttpRequest Instance { get; private set; }
    public static HttpRequest Ins => Instance; // the callers' other name
    //服务器地址：PortConfig的ServerUrl，空时用代码自带的地址
    public string URL_BASE
    {
        get
        {
            // The config is read again on every access, so a changed ServerUrl takes effect on the
            // next request without restarting this component.
            string url = CommonModel.Instance.ReadPortConfig().ServerUrl;
            // Endpoint paths are appended with no separator, so a configured ServerUrl must end
            // with '/' to produce a valid path; a null or empty value falls back to the built-in
            // address.
            return string.IsNullOrEmpty(url) ? "http://server.example:9001/" : url;
        }
    }
    /// <summary>
    /// Used by every FTP request in this class: save checks, save uploads, log uploads and the
    /// version upload.
    /// </summary>
    private string _ftpUserName = "<FTP_USER_NAME>";
    /// <summary>
    /// Empty until Awake decodes it, so FTP calls made before Awake would send an empty password.
    /// </summary>
    private string _ftpPassword = string.Empty;
    /// <summary>
    /// Supplies the last element of every GenerateSignature input; it is filled in Awake.
    /// </summary>
    private string _signKey = string.Empty;

    /// <summary>
    /// Counts consecutive QR-code failures of either kind (transport error or unparsable body); a
    /// success resets it, and at 10 retrying stops.
    /// </summary>
    private int _orderRequestFailedTimes = 0;
    /// <summary>
    /// The poll currently in flight; non-null means KeepLinkToPushNoSE is still waiting on the
    /// server, which ResetKeepLinkToPush(false) uses to avoid starting a second poll.
    /// </summary>
    private UnityWebRequest _request;
    /// <summary>
    /// Handle of the running poll coroutine, kept so it can be stopped by ResetKeepLinkToPush(true)
    /// and StopCheckTimer.
    /// </summary>
    private Coroutine _keepLinkToPush;
    /// <summary>
    /// Set when a poll fails at the transport level. While set, ReqUserInfo does not retry itself;
    /// the next successful poll clears it and fetches the QR code again, which in turn refreshes
    /// user info.
    /// </summary>
    private bool _isRetry = false;
    /// <summary>
    /// Consecutive poll bodies that failed to parse; a raw body is logged only when this is 0 or 1,
    /// which keeps a stream of bad replies from flooding the log.
    /// </summary>
    private int _pushUnmatchedCount = 0;
    /// <summary>
    /// Consecutive failures of the cost-time report. It is shared across calls and reset only by a
    /// parsed cost reply or by a push that brings a user; once it exceeds 50, the user is logged
    /// out.
    /// </summary>
    private int _requestUpdateTimeFailCount = 0;
    private bool _orderCanceling = false; // 取消订单请求进行中(失败重发)，不再另发
    /// <summary>
    /// Time.time at which the last poll was sent; 0 turns off the watchdog in Update, and
    /// StopCheckTimer sets it to 0.
    /// </summary>
    public float lastRequestTime { get; private set; } // 加这个为了方便手动查询上一次请求的时间

    /// <summary>
    /// Always true, so GetQRCodePrinter opens SSE, and in this class polling only runs when
    /// ResetKeepLinkToPush is called directly.
    /// </summary>
    public bool UseSSE
    {
        get
        {
            return true;
        }
    }

    #region 初始化

    /// <summary>
    /// Registers the singleton and decodes both secrets into UTF-8 strings before any coroutine can
    /// sign a request or open FTP.
    /// </summary>
    protected void Awake()
    {
        Instance = this;
        _ftpPassword = System.Text.Encoding.UTF8.GetString(StringUtils.DecodeBytes("<ENCODED_FTP_PASSWORD>"));
        _signKey = System.Text.Encoding.UTF8.GetString(StringUtils.DecodeBytes("<ENCODED_SIGN_KEY>"));
    }

    private void Update()
    {
        // 疑似长连接没有超时，判断超过一定时间没有请求，就重置连接
        if (lastRequestTime > 0 && Time.time - lastRequestTime > 60)
        {
            ResetKeepLinkToPush(true);            
            Log.LogUtilityAF.LogInfo("Update重置长连接为新的，因为上次请求时间太久");
        }
    }

    private void PrintURL(string url)
    {
        // URLs without "weixin" (image, save-list and save-name calls) are logged whole; otherwise
        // only the text between the last '/' before "weixin" and "weixin" itself is kept, so the
        // signed query string is left out of the log.
        int remote = url.IndexOf("weixin");
        int last = -1;
        if (remote > -1)
        {
            last = url.LastIndexOf("/", remote);
        }
        if (last > -1)
        {
            url = url.Substring(last + 1, remote - last - 1);
        }
        Log.LogUtilityAF.LogInfo("请求服务器：" + url);
    }

    /// <summary>
    /// 给url签名
    /// </summary>
    /// <param name="args"></param>
    /// <returns></returns>
    private string GenerateSignature(string[] args)
    {
        //除了sin之外的参数字母排序并加密
        string waitForHash = args[args.Length - 1];
        args[args.Length - 1] = waitForHash.Substring(0, 11);
        string url = ArrangeUrl(args);
        return StringUtils.ToHexString(StringUtils.Md5Hash(System.Text.Encoding.UTF8.GetBytes(url)), string.Empty).ToLower();
    }

    /// <summary>
    /// 随机数
    /// </summary>
    /// <param name="length"></param>
    /// <returns></returns>
    private static string GetRandom(int length)
    {
        string res = string.Empty;
        using (System.Security.Cryptography.RandomNumberGenerator ro = System.Security.Cryptography.RandomNumberGenerator.Create())
        {
            byte[] randomByte = new byte[1];
            for (int i = 0; i < length; i++)
            {
                ro.GetBytes(randomByte);
                res = res + RandomChars.Substring(randomByte[0] % RandomChars.Length, 1);
            }
        }
        return res;
    }

    /// <summary>
    /// Url按字母排序
    /// </summary>
    /// <returns></returns>
    private string ArrangeUrl(string[] items)
    {
        if (items.Length > 1)
        {
            Array.Sort(items);
        }

        if (items == null || items.Length == 0)
        {
            return string.Empty;
        }
        
        return string.Join(string.Empty, items);
    }

    /// <summary>
    /// 向包含长连接的服务器发起http请求获取二维码并转到设备购买界面
    /// </summary>
    public void GetQRCodeFromPinter()
    {
        StartCoroutine(GetQRCodePrinter());
    }
    private IEnumerator GetQRCodePrinter()
    {
        string orderUrl = CommonModel.Instance.OrderURL;
        // With no order URL the attempt ends without counting a failure and without a retry.
        if (string.IsNullOrEmpty(orderUrl))
        {
            Debug.Log("设备号为空");
            yield break;
        }
        string time = DateUtil.ConvertDateTimeToInt(System.DateTime.Now).ToString();
        // The QR request carries only the order URL, client version and timestamp, with no
        // signature.
        UnityWebRequest request = UnityWebRequest.Get(string.Format(URL_BASE + URL_scan_GetQRcode, orderUrl, UpdateUtil.Version, time));
        PrintURL(request.url);
        yield return request.SendWebRequest();
        if (string.IsNullOrEmpty(request.error))
        {
            string res = request.downloadHandler.text;
            Log.LogUtilityAF.LogInfo(res);
            QRcodeUrlRespondData qrcode = null;
            // A body that is not valid JSON leaves qrcode null and is treated like a failed
            // request below.
            try
            {
                qrcode = JsonConvert.DeserializeObject<QRcodeUrlRespondData>(res);
            }
            catch
            {

            }
            if (qrcode != null)
            {
                _orderRequestFailedTimes = 0;
                CommonModel.Instance.Phone = qrcode.phone;
                CommonModel.Instance.ScanQRcodeUrl = qrcode.url;
                // Only turns cloud games on; any other value leaves the current setting as it was.
                if (qrcode.cloud == CommonModel.NormalState)
                {
                    CloudGameModel.GetInstance().SetCloudGameEnabled(true);
                }
                // An empty QR url ends the attempt after Phone and ScanQRcodeUrl are stored. No
                // failure is counted, and neither user info nor the push channel is started.
                if (string.IsNullOrEmpty(qrcode.url))
                {
                    yield break;
                }
                // User info is requested before the push channel opens, so a user who has already
                // scanned is picked up without waiting for a push.
                GetUserInfo();

                //收到二维码链接后与服务器建立长连接
                if (UseSSE)
                {
                    SSERequest.Instance.Open();
                }
                else
                {
                    ResetKeepLinkToPush(true);
                }
            }
            else
            {
                // Example: with the counter at 9, one more failure makes it 10, reports the
                // failure with false and stops. Because only a success resets it, every later
                // failure stops at once; below 10, the next attempt starts after 2 s.
                _orderRequestFailedTimes += 1;
                if (_orderRequestFailedTimes >= 10)
                {
                    Log.LogUtilityAF.LogInfo("请求二维码失败达上限，请检查网络");
                    CheckUpdate.Instance.OnGetOrderFailed(false);
                    yield break;
                }
                Log.LogUtilityAF.LogInfo("请求二维码失败，等待后重试");
                yield return new WaitForSeconds(2);
                GetQRCodeFromPinter();
            }
        }
        else
        {
            // Transport errors share the same counter and limit as unparsable replies, so a mix of
            // the two also stops at 10.
            _orderRequestFailedTimes += 1;
            if (_orderRequestFailedTimes >= 10)
            {
                Log.LogUtilityAF.LogInfo("请求二维码失败达上限，请检查网络");
                CheckUpdate.Instance.OnGetOrderFailed(false);
                yield break;
            }
            Log.LogUtilityAF.LogInfo("请求二维码失败，等待后重试" + request.error);
            yield return new WaitForSeconds(2);
            GetQRCodeFromPinter();
        }
    }

    /// <summary>
    /// 向服务器拉取扫码用户的昵称头像
    /// </summary>
    public void GetUserInfo()
    {
        StartCoroutine(ReqUserInfo());
    }

    /// <summary>
    /// Signs machine ID, time and nonce, matching the polling request, so both reach the same
    /// signed cache of the scanning user.
    /// </summary>
    private IEnumerator ReqUserInfo()
    {
        string machineId = CommonModel.Instance.MachineID;
        string time = DateUtil.ConvertDateTimeToInt(System.DateTime.Now).ToString();
        string nonce = GetRandom(UnityEngine.Random.Range(8, 11));
        string signature = GenerateSignature(new string[] { machineId, time, nonce, _signKey });
        UnityWebRequest request = UnityWebRequest.Get(string.Format(URL_BASE + URL_scan_GetUserInfo, machineId, time, nonce, signature));
        PrintURL(request.url);
        yield return request.SendWebRequest();
        if (string.IsNullOrEmpty(request.error))
        {
            string res = request.downloadHandler.text;
            Log.LogUtilityAF.LogInfo("收到获取用户信息返回：" + res);
            PushRespondData respondData = null;
            try 
            {
                respondData = JsonConvert.DeserializeObject<PushRespondData>(res);
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
            if (respondData != null)
            {
                // 是扫码成功的数据
                if (respondData.state == CommonModel.NormalState)
                {
                    if (respondData.user != null)
                    {
                        respondData.user.saveTime = respondData.saveTime;
                        CommonModel.Instance.NewUserInfo = respondData.user;
                    }
                    else
                    {
                        CommonModel.Instance.NewUserInfo = null;
                    }
                }
            }
            else
            {
                CommonModel.Instance.NewUserInfo = null;
            }
        }
        else
        {
            Log.LogUtilityAF.LogInfo("请求获取用户信息失败，等待后重试" + request.error);
            // While a poll failure is pending, the retry is left to the poll loop, whose recovery
            // calls GetQRCodeFromPinter and so GetUserInfo; otherwise this retries every 3 s with
            // no limit.
            if (!_isRetry)
            {
                yield return new WaitForSeconds(3);
                GetUserInfo();
            }
        }
    }

    /// <summary>
    /// 下载图片并缓存，已缓存同一地址时不再下载
    /// </summary>
    public bool LoadPlayerAvatar(string url)
    {
        string cachedUrl = CommonModel.Instance.avatarURL;
        if (CommonModel.Instance.avatarTexture != null && cachedUrl == url)
        {
            return false;
        }
        StartCoroutine(ReqDownloadImage(url));
        return true;
    }

    private IEnumerator ReqDownloadImage(string url)
    {
        UnityWebRequest request = UnityWebRequest.Get(url);
        PrintURL(request.url);
        yield return request.SendWebRequest();
        if (string.IsNullOrEmpty(request.error))
        {
            byte[] data = request.downloadHandler.data;
            // LoadImage replaces the 512×512 placeholder size with the size of the decoded image.
            Texture2D texture = new Texture2D(512, 512);
            texture.LoadImage(data);
            CommonModel.Instance.avatarURL = url;
            CommonModel.Instance.avatarTexture = texture;
        }
        else
        {
            Debug.Log(request.error);
        }
    }

    /// <summary>
    /// 操作长连接获取扫码状态递归 true 重置
    /// </summary>
    public void ResetKeepLinkToPush(bool reset)
    {
        if (reset)
        {
            if (_request != null)
            {
                // Errors from Abort or Dispose are ignored, so a request that is already finished
                // or disposed cannot block the restart.
                try
                {
                    _request.Abort();
                    _request.Dispose();
                }
                catch
                {

                }
                _request = null;
            }
            
            if (_keepLinkToPush != null)
            {
                StopCoroutine(_keepLinkToPush);
                _keepLinkToPush = null;
            }
        }
        else
        {
            // 如果没有重置，且还在请求中，就继续等待当前请求返回（不返回真会有问题）
            if (_request != null)
                return;
        }
        // StartCoroutine runs the new loop up to its first yield at once, so _request and
        // lastRequestTime are already set when this returns.
        _keepLinkToPush = StartCoroutine(KeepLinkToPushNoSE());
    }

    /// <summary>
    /// 停止长连接及其超时检查（重启前调用），之后Update不再重置长连接
    /// </summary>
    public void StopCheckTimer()
    {
        // Setting this to 0 keeps Update from restarting the loop after it has been stopped here.
        lastRequestTime = 0;
        if (_keepLinkToPush != null)
        {
            StopCoroutine(_keepLinkToPush);
            _keepLinkToPush = null;
        }
        if (_request != null)
        {
            _request.Abort();
            _request = null;
        }
    }

    /// <summary>
    /// One poll cycle: a signed long-held GET, then handling of the reply, a 2 s pause, and a call
    /// to ResetKeepLinkToPush(true), which starts the next cycle as a new coroutine. The loop
    /// therefore runs until it is stopped from outside.
    /// </summary>
    private IEnumerator KeepLinkToPushNoSE()
    {
        string machineId = CommonModel.Instance.MachineID;
        string timestamp = DateUtil.ConvertDateTimeToInt(System.DateTime.Now).ToString();
        string nonce = GetRandom(UnityEngine.Random.Range(8, 11)); 
        string signature = GenerateSignature(new string[] { machineId, timestamp, nonce, _signKey });

        _request = UnityWebRequest.Get(string.Format(URL_BASE + URL_scan_PushResult, machineId, timestamp, nonce, signature));
        // 25 s is kept under the 60 s watchdog in Update, so a normal timeout ends a cycle before
        // the watchdog steps in.
        _request.timeout = 25;
        lastRequestTime = Time.time;
        PrintURL(_request.url);
        yield return _request.SendWebRequest();

        if (string.IsNullOrEmpty(_request.error))
        {
            string res = _request.downloadHandler.text;
            PushRespondData respondData = null;
            try
            {
                respondData = JsonConvert.DeserializeObject<PushRespondData>(res);
                // Reset whenever deserialization does not throw, even if the result is null, so
                // only malformed JSON counts toward the limit of 10.
                _pushUnmatchedCount = 0;
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
                _pushUnmatchedCount += 1;
            }
            if (_pushUnmatchedCount <= 1)
            {
                Log.LogUtilityAF.LogInfo("收到长连接返回：" + res);
            }
            if (respondData != null)
            {
                HandlePushState(respondData);
                // After a failed poll, the first successful one fetches the QR code again, which
                // also restarts user info and reopens the push channel.
                if (_isRetry)
                {
                    _isRetry = false; 
                    GetQRCodeFromPinter();
                }
            }
            else if (_pushUnmatchedCount >= 10)
            {
                _pushUnmatchedCount = 0;
                Log.LogUtilityAF.LogInfo("极低概率多次返回异常，且解析json都异常，疑似机器相关的异常如断网引起，停止request");
                CheckUpdate.Instance.OnGetOrderFailed(false);
            }
        }
        else
        {
            Log.LogUtilityAF.LogInfo("长连接获取扫码状态失败，等待后重试" + _request.error);
            // Marks the failure so ReqUserInfo stops retrying on its own and the next good poll
            // refreshes the QR code.
            _isRetry = true;
        }
        // Cleared before the pause, so during the 2 s wait no poll counts as in flight.
        _request = null;
        
        yield return new WaitForSeconds(2);
        // Clearing the handle also keeps the reset below from calling StopCoroutine on the
        // coroutine that is making the call.
        _keepLinkToPush = null;//因为开启新线程改为null，协程最后必须要把协程对象置为null，否则会出现极为诡异的bug
        ResetKeepLinkToPush(true);
    }

    /// <summary>
    /// 生成一组签名参数
    /// </summary>
    public void GetSignatureParams(out string machineId, out string timestamp, out string nonce, out string signature)
    {
        machineId = CommonModel.Instance.MachineID;
        timestamp = DateUtil.ConvertDateTimeToInt(System.DateTime.Now).ToString();
        nonce = GetRandom(UnityEngine.Random.Range(8, 11));
        signature = GenerateSignature(new string[] { machineId, timestamp, nonce, _signKey });
    }
    
    /// <summary>
    /// 长链接返回后,处理状态,目前会发生在push和sse里面
    /// </summary>
    /// <param name="respondData"></param>
    public void HandlePushState(PushRespondData respondData)
    {
        // 是扫码成功的数据
        if (respondData.state == CommonModel.NormalState)
        {
            if (respondData.user != null)
            {
                // A new user starts with a clean cost-report failure count, so failures from the
                // previous session cannot log them out early.
                _requestUpdateTimeFailCount = 0;
                respondData.user.saveTime = respondData.saveTime;
                CommonModel.Instance.NewUserInfo = respondData.user;
            }
            return;
        }
        // 取消状态
        if (respondData.state == CommonModel.CanceledState)
        {
            Log.LogUtilityAF.LogInfo("收到订单取消状态，清除购买信息");
            CommonModel.Instance.LogOut();
            return;
        }

        switch (respondData.state)
        {
            case CommonModel.OrderPushForceCheckUpdate:
                //强更机器
                Log.LogUtilityAF.LogInfo("OrderPushForceCheckUpdate 收到强更指令，不检测是否在游戏中");
                CheckUpdate.Instance.UpdateGame(UpdateMode.forceUpdate, null);
                break;
            case CommonModel.OrderPushTestCheckUpdate:
                //更新测试机器
                Log.LogUtilityAF.LogInfo("OrderPushTestCheckUpdate 收到测试环境服务器强更指令，不检测是否在游戏中");
                CheckUpdate.Instance.UpdateGame(UpdateMode.testUpdate, null);
                break;
            case CommonModel.PushUploadCurrentLog: // 发起设备日志请求
                Log.LogUtilityAF.LogInfo("收到发起日志请求，开启上传当前运行数据");
                UploadLog(LogUploadMode.current);
                break;
            case CommonModel.PushUploadAllPreLogs: // 之前运行日志重传
                Log.LogUtilityAF.LogInfo("收到要求重传之前运行数据，开启传输");
                UploadLog(LogUploadMode.all);
                break;
            // With no user present, OrderCanceled would return at its first check, so the cancel
            // coroutine is started directly here.
            case CommonModel.PushCancelOrderIfIdle:
                if (CommonModel.Instance.NewUserInfo != null)
                {
                    Log.LogUtilityAF.LogInfo("当前有用户，忽略取消订单指令");
                    return;
                }
                Log.LogUtilityAF.LogInfo("当前无用户，取消订单");
                StartCoroutine(ReqOrderCanceled());
                CheckUpdate.Instance.OnGetOrderFailed(true);
                break;
            // OrderCanceled does nothing when there is no user or a cancel is already running, but
            // the failed-order report with true is made in every case.
            case CommonModel.PushCancelOrder:
                Log.LogUtilityAF.LogInfo("收到取消订单指令");
                Instance.OrderCanceled();
                CheckUpdate.Instance.OnGetOrderFailed(true);
                break;
            case CommonModel.PushRestartIfIdle:
                if (CommonModel.Instance.NewUserInfo != null)
                {
                    Log.LogUtilityAF.LogInfo("当前有用户，跳过关机/重启指令");
                    return;
                }
                Log.LogUtilityAF.LogInfo("当前无用户，执行关机/重启指令");
                // Both restart codes call CloseCoinOrBillDevice(3), while PushShutdown below calls
                // OpenCoinOrBillDevice(3).
                module.serialport.SerialPortModuleController.DEKA_Controller.CloseCoinOrBillDevice(3);
                break;
            case CommonModel.PushRestart:
                Log.LogUtilityAF.LogInfo(string.Format("收到关机/重启指令，参数：{0}", 3));
                module.serialport.SerialPortModuleController.DEKA_Controller.CloseCoinOrBillDevice(3);
                break;
            case CommonModel.PushShutdown:
                Log.LogUtilityAF.LogInfo(string.Format("收到设备指令，参数：{0}", 3));
                module.serialport.SerialPortModuleController.DEKA_Controller.OpenCoinOrBillDevice(3);
                break;
            default:
                Log.LogUtilityAF.LogInfo(string.Format("收到 {0} ,异常start Push状态", respondData.state));
                break;
        }
    }

    /// <summary>
    /// 购买游戏时间
    /// </summary>
    public void BuyGameTime(int gameTime)
    {
        StartCoroutine(ReqBuyGameTime(gameTime));
    }

    /// <summary>
    /// The signature covers gameTime as well, so the purchased amount is part of the signed query.
    /// </summary>
    private IEnumerator ReqBuyGameTime(int gameTime)
    {
        string machineId = CommonModel.Instance.MachineID;
        string timestamp = DateUtil.ConvertDateTimeToInt(System.DateTime.Now).ToString();
        string nonce = GetRandom(UnityEngine.Random.Range(8, 11));
        string signature = GenerateSignature(new string[] { machineId, gameTime.ToString(), timestamp, nonce, _signKey });
        UnityWebRequest request = UnityWebRequest.Get(string.Format(URL_BASE + URL_UpdateTime, machineId, gameTime, timestamp, nonce, signature));
        PrintURL(request.url);
        yield return request.SendWebRequest();
        if (string.IsNullOrEmpty(request.error))
        {
            string res = request.downloadHandler.text;
            Log.LogUtilityAF.LogInfo("购买游戏时间返回：" + res);
            BuyTimeRespondData respondData = null;
            try
            {
                respondData = JsonConvert.DeserializeObject<BuyTimeRespondData>(res);
            }
            catch
            {

            }
            // Time is added only for a parsed reply with errorCode 0; failures are logged and not
            // retried.
            if (respondData != null && respondData.errorCode == 0)
            {
                CommonModel.Instance.AddUserFreeTime(respondData);
            }
        }
        else
        {
            Log.LogUtilityAF.LogInfo("购买游戏时间失败：" + request.error);
        }
    }

    /// <summary>
    /// CommonModel.RequestCostTimeTime works as a busy flag: 0 means idle, and a value under 10 s
    /// old means a report is running, so the call is dropped. Example: a report marked at 100 s
    /// blocks calls at 105 s, but a call at 111 s treats the mark as stale and starts a new report.
    /// Without a user nothing is sent.
    /// </summary>
    public void CostTime(int gameId, int time)
    {
        if (CommonModel.Instance.NewUserInfo == null)
        {
            return;
        }
        float t = CommonModel.Instance.RequestCostTimeTime;
        if (t > 0 && Time.time - t >= 10)
        {
            t = 0;
        }
        if (t == 0)
        {
            CommonModel.Instance.RequestCostTimeTime = Time.time;
            StartCoroutine(ReqCostTimeUntil(gameId, time));
        }
    }

    private IEnumerator ReqCostTimeUntil(int gameId, int time)
    {
        string machineId = CommonModel.Instance.MachineID;
        string timestamp = DateUtil.ConvertDateTimeToInt(System.DateTime.Now).ToString();
        string nonce = GetRandom(UnityEngine.Random.Range(8, 11));
        string signature = GenerateSignature(new string[] { machineId, gameId.ToString(), time.ToString(), timestamp, nonce, _signKey });
        UnityWebRequest request = UnityWebRequest.Get(string.Format(URL_BASE + URL_CostTime, machineId, gameId, time, timestamp, nonce, signature));
        // 10 s timeout, kept within the 10 s busy window in CostTime.
        request.timeout = 10;
        PrintURL(request.url);
        yield return request.SendWebRequest();
        if (string.IsNullOrEmpty(request.error))
        {
            string res = request.downloadHandler.text;
            Log.LogUtilityAF.LogInfo(res);
            CostTimeRespondData respondData = null;
            try
            {
                respondData = JsonConvert.DeserializeObject<CostTimeRespondData>(res);
            }
            catch
            {

            }
            if (respondData != null)
            {
                _requestUpdateTimeFailCount = 0;
                if (respondData.errorCode == 0)
                {
                    // Remaining time is applied only for errorCode 0. Any parsed reply still
                    // counts as contact and resets the failure count above.
                    CommonModel.Instance.UpdateTime(respondData.remainsTime, time);
                }
            }
        }
        else
        {
            Log.LogUtilityAF.LogInfo("上传消耗游戏时间失败，等待后重试" + request.error);
            _requestUpdateTimeFailCount += 1;
            // The count is not reset when a report starts, so failures add up across reports. The
            // 51st consecutive failure logs the user out and falls through to the cleanup below
            // without retrying.
            if (_requestUpdateTimeFailCount > 50)
            {
                Log.LogUtilityAF.LogInfo("上传消耗游戏时间失败次数太多，判定订单取消");
                CommonModel.Instance.LogOut();
            }
            else
            {
                yield return new WaitForSeconds(2);
                // Refreshing the mark keeps CostTime treating the report as busy while it retries.
                CommonModel.Instance.RequestCostTimeTime = Time.time;
                // The retry runs nested inside this coroutine, and yield break keeps the cleanup
                // below from running once for every level.
                yield return ReqCostTimeUntil(gameId, time);
                yield break;
            }
        }

        // Keeps the busy mark for 3 s more if it was set less than 3 s ago. Example: a report
        // marked at 50 s that finishes at 51 s waits 3 s and clears the mark at 54 s, so reports
        // are spaced out.
        float time2 = CommonModel.Instance.RequestCostTimeTime;
        if (Time.time - time2 < 3)
        {
            yield return new WaitForSeconds(3);
        }
        CommonModel.Instance.RequestCostTimeTime = 0;
    }

    /// <summary>
    /// 游戏加载中定时上报所玩的游戏id：消耗0秒的扣时请求，服务器记下游戏并返回剩余时长
    /// </summary>
    public void SendPlayGameIdRequest(int gameId)
    {
        // Goes through CostTime, so it is subject to the same user check and busy window as real
        // time reports.
        CostTime(gameId, 0);
    }

    public void OrderCanceled()
    {
        if (CommonModel.Instance.NewUserInfo == null)
        {
            return;
        }
        // Only one cancel runs at a time; ReqOrderCanceled sets the flag and clears it when it
        // succeeds or before it retries.
        if (_orderCanceling)
        {
            return;
        }
        StartCoroutine(ReqOrderCanceled());
    }

    // 订单取消
    private IEnumerator ReqOrderCanceled()
    {
        _orderCanceling = true;
        string machineId = CommonModel.Instance.MachineID;
        string timestamp = DateUtil.ConvertDateTimeToInt(System.DateTime.Now).ToString();
        string nonce = GetRandom(UnityEngine.Random.Range(8, 11));
        string signature = GenerateSignature(new string[] { machineId, timestamp, nonce, _signKey });
        UnityWebRequest request = UnityWebRequest.Get(string.Format(URL_BASE + URL_SaveTime, machineId, timestamp, nonce, signature));
        PrintURL(request.url);
        yield return request.SendWebRequest();
        if (string.IsNullOrEmpty(request.error))
        {
            string res = request.downloadHandler.text;
            Log.LogUtilityAF.LogInfo(res);
            Log.LogUtilityAF.LogInfo("OrderCanceled ClearBuyOrderInfo");
            _orderCanceling = false;
            CommonModel.Instance.LogOut();
        }
        else
        {
            Log.LogUtilityAF.LogInfo("上传消耗游戏时间失败，等待后重试" + request.error);
            yield return new WaitForSeconds(2);
            _orderCanceling = false;
            OrderCanceled();
        }
    }
    
    public void UseridVerify(AdultVerifyType type) 
    {
        if (string.IsNullOrEmpty(CommonModel.Instance.MachineID)) 
        {
            return;
        }
        StartCoroutine(ReqRealNameSwitch(type));
    }
    
    private IEnumerator ReqRealNameSwitch(AdultVerifyType type) 
    {
        string machineId = CommonModel.Instance.MachineID;
        string timestamp = DateUtil.ConvertDateTimeToInt(System.DateTime.Now).ToString();
        string nonce = GetRandom(UnityEngine.Random.Range(8, 11));
        // Values other than Y and N send, and sign, an empty isOpen.
        string isOpen = "";
        switch (type)
        {
            case AdultVerifyType.Y:
                isOpen = "1";
                break;
            case AdultVerifyType.N:
                isOpen = "0";
                break;
        }
        string signature = GenerateSignature(new string[] { machineId, isOpen, timestamp, nonce, _signKey });
        UnityWebRequest request = UnityWebRequest.Get(string.Format(URL_BASE + URL_RealName_Switch, machineId, isOpen, timestamp, nonce, signature));
        PrintURL(request.url);
        yield return request.SendWebRequest();
        if (string.IsNullOrEmpty(request.error))
        {
            string res = request.downloadHandler.text;
            Log.LogUtilityAF.LogInfo("请求修改实名认证开关信息返回：" + res);
            AdultVerifyRespondData respondData = null;
            try
            {
                respondData = JsonConvert.DeserializeObject<AdultVerifyRespondData>(res);
            }
            catch
            {

            }
            // Only state 1 is applied; isOpen "1" gives Y and any other value gives N.
            if (respondData != null && respondData.state == 1)
            {
                if (respondData.isOpen == "1")
                {
                    CommonModel.Instance.customAdultVerify = AdultVerifyType.Y;
                }
                else
                {
                    CommonModel.Instance.customAdultVerify = AdultVerifyType.N;
                }
            }
        }
        else
        {
            Log.LogUtilityAF.LogInfo("请求修改实名认证开关信息返回：" + request.error);
        }
    }

    /// <summary>
    /// 请求更新测试
    /// </summary>
    public void PushUpdateTest(string deviceName)
    {
        StartCoroutine(ReqPushUpdateTest(deviceName));
    }

    private IEnumerator ReqPushUpdateTest(string deviceName)
    {
        string timestamp = DateUtil.ConvertDateTimeToInt(System.DateTime.Now).ToString();
        string nonce = GetRandom(UnityEngine.Random.Range(8, 11));
        // Signed with the device name in place of the machine ID; the result is only logged.
        string signature = GenerateSignature(new string[] { deviceName, timestamp, nonce, _signKey });
        UnityWebRequest request = UnityWebRequest.Get(string.Format(URL_BASE + URL_pushUpdateTest, deviceName, timestamp, nonce, signature));
        PrintURL(request.url);
        yield return request.SendWebRequest();
        if (string.IsNullOrEmpty(request.error))
        {
            string res = request.downloadHandler.text;
            Log.LogUtilityAF.LogInfo(res);
            Log.LogUtilityAF.LogInfo("请求更新测试已发送，设备：" + deviceName);
        }
        else
        {
            Log.LogUtilityAF.LogInfo("请求更新测试失败：" + request.error);
        }
    }

    #endregion

    #region 存档游戏进度相关服务器接口

    /// <summary>
    /// 获取用户游戏存档列表
    /// </summary>
    public void GetUserSaveGames(string openId)
    {
        StartCoroutine(ReqGetUserSaveGames(openId));
    }

    /// <summary>
    /// 获取用户游戏存档列表
    /// </summary>
    /// <param name="openId"></param>
    /// <returns></returns>
    private IEnumerator ReqGetUserSaveGames(string openId)
    {
        string machineId = CommonModel.Instance.MachineID;
        string timestamp = DateUtil.ConvertDateTimeToInt(System.DateTime.Now).ToString();
        string nonce = GetRandom(UnityEngine.Random.Range(8, 11));
        // The signature covers openId, so the list request is tied to one user.
        string signature = GenerateSignature(new string[] { machineId, openId, timestamp, nonce, _signKey });
        UnityWebRequest request = UnityWebRequest.Get(string.Format(URL_BASE + URL_Save_GetUserSave, machineId, timestamp, nonce, signature, openId));
        PrintURL(request.url);
        yield return request.SendWebRequest();
        if (string.IsNullOrEmpty(request.error))
        {
            string res = request.downloadHandler.text;

            Log.LogUtilityAF.LogInfo("获取用户游戏存档列表返回/是否存在存档Push请求收到response" + res);
            GetUserSaveGamesRespond respondData = null;

            try
            {
                respondData = JsonConvert.DeserializeObject<GetUserSaveGamesRespond>(res);
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }

            if (respondData != null)
            {
                if (respondData.status == 200)
                {
                    List<GameSaveName> gameSaveNameList = new List<GameSaveName>();
                    if (respondData.data != null && respondData.data.Count > 0)
                    {
                        foreach (var data in respondData.data)
                        {
                            gameSaveNameList.Add(new GameSaveName()
                            {
                                gameId = int.Parse(data.gameId),
                                saveName = data.saveName,
                                openId = data.openId
                            });

                        }
                    }
                    //判断是否为当前用户
                    if (CommonModel.Instance.NewUserInfo != null && CommonModel.Instance.NewUserInfo.openid == openId)
                    {
                        GameModel.Instance.UpdateGameSaveInfo(openId, gameSaveNameList);
                        //获取存档游戏后自动下载存档
                        if (gameSaveNameList.Count > 0)
                        {
                            // GetRange gives the downloader its own list to empty, so the list
                            // already passed to UpdateGameSaveInfo keeps its entries; the
                            // GameSaveName objects are shared, so their isDownload flags are
                            // visible in both.
                            DownloadingSaveFile(gameSaveNameList.GetRange(0, gameSaveNameList.Count));
                        }
                    }
                }
            }


        }
        else
        {
            Log.LogUtilityAF.LogInfo("） (ﾉ°益°)ﾉ ┻━┻ ┬─┬获取用户游戏存档列表失败：" + request.error);
            yield return new WaitForSeconds(2);
            // Retries every 2 s with no limit while someone is logged in, using the current user's
            // openid, which may differ from the openId that failed.
            UserInfo userInfo = CommonModel.Instance.NewUserInfo;
            if (userInfo != null)
            {

                GetUserSaveGames(userInfo.openid);

            }

        }

    }

    private void DownloadingSaveFile(List<GameSaveName> gameSaveNameList)
    {
        StartCoroutine(DownloadingSaveFileAsync(gameSaveNameList));
    }

    /// <summary>
    /// True only when path resolves strictly below baseFolder, compared by ordinal value after both
    /// are made absolute. Example: a saveName of "../x" resolves beside the folder and is rejected,
    /// and an empty saveName resolves to the folder itself, which is rejected because it is no
    /// longer than the base with its trailing separator.
    /// </summary>
    private static bool IsInsideFolder(string baseFolder, string path)
    {
        string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(path);
        return fullPath.StartsWith(fullBase, StringComparison.Ordinal) && fullPath.Length > fullBase.Length;
    }
    /// <summary>
    /// Downloads the queued saves one by one, removing each from the front of the list before
    /// handling it, and pauses 0.1 s between files.
    /// </summary>
    private IEnumerator DownloadingSaveFileAsync(List<GameSaveName> gameSaveNameList)
    {
        yield return new WaitForSeconds(0.2f);
        while (gameSaveNameList.Count > 0) 
        {
            GameSaveName gameSaveName = gameSaveNameList[0];
            //移除当前 存档游戏,防止下非当前用户的存档游戏
            gameSaveNameList.RemoveAt(0);
            string strLocalPath = Path.Combine(Application.persistentDataPath, "游戏存档");
            string localSave = Path.Combine(strLocalPath, gameSaveName.saveName);
            if (!IsInsideFolder(strLocalPath, localSave))
            {
                Log.LogUtilityAF.LogInfo("存档名称无效：" + gameSaveName.saveName);
                continue;
            }
            Log.LogUtilityAF.LogInfo("下载存档" + gameSaveName.saveName);
            //对比文件是否存在、存档是否存在
            if (File.Exists(localSave))
            {
                Log.LogUtilityAF.LogInfo("本地存档文件已存在" + gameSaveName.saveName);
                continue;
            }

            //下载存档
            string name = gameSaveName.saveName;
            string type = GameModel.Instance.matchcode(gameSaveName.openId);
            string game = Path.Combine("游戏存档", type, gameSaveName.openId);
            string actualFileName = name;
            // Path.Combine joins with the platform's directory separator, giving BaseURL, then
            // 游戏存档, then the type from matchcode, the openId and the file name.
            string url = Path.Combine(CheckUpdate.Instance.BaseURL, game, actualFileName);
            string saveLocation = Path.GetTempFileName();

            UnityWebRequest req = UnityWebRequest.Get(url);
            req.downloadHandler = new DownloadHandlerFile(saveLocation, false);
            yield return req.SendWebRequest();

            // The check runs after the download. If roomCode is empty or belongs to another user,
            // the whole remaining queue is dropped (yield break), not just this file.
            string gameOpenId = GameModel.Instance.roomCode;
            if (string.IsNullOrEmpty(gameOpenId))
            {
                yield break;
            }
            if (gameOpenId != gameSaveName.openId)
            {
                yield break;
            }
            if (req.result == UnityWebRequest.Result.Success)
            {
                try
                {
                    if (!Directory.Exists(strLocalPath))
                    {
                        Directory.CreateDirectory(strLocalPath);
                    }
                    if (gameSaveName.saveName == actualFileName)
                    {
                        // actualFileName is set to saveName, so the copy runs whenever the
                        // download succeeded; it overwrites any file that appeared in the
                        // meantime.
                        File.Copy(saveLocation, localSave, true);
                    }

                    //存档下载成功，下载状态改为true
                    gameSaveName.isDownload = true;
                    Log.LogUtilityAF.LogInfo("存档文件已下载至：" + localSave);
                }
                catch (Exception e)
                {
                    Log.LogUtilityAF.LogInfo("存档文件拷贝失败：" + e.Message);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(req.error))
                {
                    Log.LogUtilityAF.LogInfo("存档文件下载异常：" + req.error);
                }
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// 下载单个存档
    /// </summary>
    public void DownloadSaveFile(GameSaveName gameSaveName)
    {
        StartCoroutine(ReqDownloadSaveFile(gameSaveName));
    }

    /// <summary>
    /// Downloads one save with the same checks as the queued downloader. Because this handles a
    /// single file, a roomCode mismatch only abandons this one.
    /// </summary>
    private IEnumerator ReqDownloadSaveFile(GameSaveName gameSaveName)
    {
        string strLocalPath = Path.Combine(Application.persistentDataPath, "游戏存档");
        string localSave = Path.Combine(strLocalPath, gameSaveName.saveName);
        if (!IsInsideFolder(strLocalPath, localSave))
        {
            Log.LogUtilityAF.LogInfo("存档名称无效：" + gameSaveName.saveName);
            yield break;
        }
        Log.LogUtilityAF.LogInfo("下载存档" + gameSaveName.saveName);
        if (File.Exists(localSave))
        {
            Log.LogUtilityAF.LogInfo("本地存档文件已存在" + gameSaveName.saveName);
            yield break;
        }

        string actualFileName = gameSaveName.saveName;
        string type = GameModel.Instance.matchcode(gameSaveName.openId);
        string game = Path.Combine("游戏存档", type, gameSaveName.openId);
        string url = Path.Combine(CheckUpdate.Instance.BaseURL, game, actualFileName);
        string saveLocation = Path.GetTempFileName();

        UnityWebRequest req = UnityWebRequest.Get(url);
        req.downloadHandler = new DownloadHandlerFile(saveLocation, false);
        yield return req.SendWebRequest();

        string gameOpenId = GameModel.Instance.roomCode;
        if (string.IsNullOrEmpty(gameOpenId))
        {
            yield break;
        }
        if (gameOpenId != gameSaveName.openId)
        {
            yield break;
        }
        if (req.result == UnityWebRequest.Result.Success)
        {
            try
            {
                if (!Directory.Exists(strLocalPath))
                {
                    Directory.CreateDirectory(strLocalPath);
                }
                if (gameSaveName.saveName == actualFileName)
                {
                    File.Copy(saveLocation, localSave, true);
                }
                gameSaveName.isDownload = true;
                Log.LogUtilityAF.LogInfo("存档文件已下载至：" + localSave);
            }
            catch (Exception e)
            {
                Log.LogUtilityAF.LogInfo("存档文件拷贝失败：" + e.Message);
            }
        }
        else if (!string.IsNullOrEmpty(req.error))
        {
            Log.LogUtilityAF.LogInfo("存档文件下载异常：" + req.error);
        }
    }

    /// <summary>
    /// 发送本机游戏id列表
    /// </summary>
    public void SendGameIdList()
    {
        // The flag stays set until the server answers with status 200, so the list is sent again
        // on later calls until it is accepted.
        if (PlayerRefUtils.NeedSendGameIdList)
        {
            StartCoroutine(ReqSendGameIdList());
        }
    }

    private IEnumerator ReqSendGameIdList()
    {
        string machineId = CommonModel.Instance.MachineID;
        if (string.IsNullOrEmpty(machineId))
        {
            yield break;
        }
        List<lo.GameSetting> gameSettings = LocalDataUtil.GetGameSettings();
        // The read is tried a second time when the first returns null.
        if (gameSettings == null)
        {
            gameSettings = LocalDataUtil.GetGameSettings();
        }
        List<int> gameIds = new List<int>();
        foreach (lo.GameSetting gameSetting in gameSettings)
        {
            gameIds.Add(gameSetting.id);
        }
        WWWForm form = new WWWForm();
        form.AddField("machineId", machineId);
        // IDs are sent comma-separated, for example ids 3, 7 and 12 as "3,7,12", in an unsigned
        // POST form.
        form.AddField("gameIds", string.Join(",", gameIds));
        UnityWebRequest request = UnityWebRequest.Post(URL_BASE + URL_Save_GameId_List, form);
        Log.LogUtilityAF.LogInfo(string.Format("发送游戏Id列表，数量：{0}", gameIds.Count));
        yield return request.SendWebRequest();
        if (string.IsNullOrEmpty(request.error))
        {
            string res = request.downloadHandler.text;
            Log.LogUtilityAF.LogInfo("发送游戏Id列表返回：" + res);
            BaseRespondData respondData = null;
            try
            {
                respondData = JsonConvert.DeserializeObject<BaseRespondData>(res);
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
            if (respondData != null && respondData.status == 200)
            {
                PlayerRefUtils.NeedSendGameIdList = false;
            }
        }
        else
        {
            Log.LogUtilityAF.LogInfo("） (ﾉ°益°)ﾉ ┻━┻ ┬─┬发送游戏Id列表失败：" + request.error);
        }
    }

    /// <summary>
    /// 上传用户游戏存档，成功后发送存档名称
    /// </summary>
    public void UploadGameSave(string openId, int gameId)
    {
        // Needs an openId, a known game and a configured save path; if any is missing, nothing is
        // uploaded.
        if (string.IsNullOrEmpty(openId))
        {
            return;
        }
        lo.GameSetting gameSetting = LocalDataUtil.GetGameSetting(lo.GameSettingField.id, gameId);
        if (gameSetting == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(gameSetting.gameData))
        {
            return;
        }
        StartCoroutine(ReqUploadGameSave(openId, gameId));
    }

    /// <summary>
    /// Sends a changed save to FTP under a name derived from its content, then reports that name to
    /// the server. Only a file that passes the existence and size checks and differs from the last
    /// known save is uploaded.
    /// </summary>
    private IEnumerator ReqUploadGameSave(string openId, int gameId)
    {
        lo.GameSetting gameSetting = LocalDataUtil.GetGameSetting(lo.GameSettingField.id, gameId);
        bool checkDirectoryFirst = GameModel.Instance.CheckSaveDirectoryFirst;
        GameSaveName lastSave = GameModel.Instance.GetGameSaveInfo(gameId);
        string gameData = gameSetting.gameData;
        FileInfo fileInfo = new FileInfo(gameData);
        if (!fileInfo.Exists)
        {
            yield break;
        }
        // 10485760 bytes is 10 × 1024 × 1024, so the limit is 10 MiB; the log shows whole MiB, for
        // example 15 for a 15.4 MiB file.
        if (fileInfo.Length > 10485760L)
        {
            Log.LogUtilityAF.LogInfo(string.Format("存档文件过大，不上传：{0}MB", fileInfo.Length / 1024L / 1024L));
            yield break;
        }
        // Yielding a frame between stages spreads the file reads and copies over several frames.
        yield return 0;

        // The name is the game id, an underscore and the hex of the checksum bytes (in
        // BitConverter's machine byte order). Identical content always gets the same name, which
        // makes the comparison below a change check.
        string hash = StringUtils.ToHexString(BitConverter.GetBytes(StringUtils.ComputeChecksum(File.ReadAllBytes(gameData))), string.Empty).ToLower();
        string saveName = gameId.ToString() + "_" + hash;
        string strLocalPath = Path.Combine(Application.persistentDataPath, "游戏存档");
        string localSave = Path.Combine(strLocalPath, saveName);
        if (lastSave != null && lastSave.saveName == saveName)
        {
            Log.LogUtilityAF.LogInfo("存档未变化，不重复上传：" + saveName);
            yield break;
        }
        if (!Directory.Exists(strLocalPath))
        {
            Directory.CreateDirectory(strLocalPath);
        }
        // A local copy under the new name is what gets uploaded, so later edits to the game's own
        // save file cannot change the bytes in transit.
        File.Copy(gameData, localSave, true);
        string type = GameModel.Instance.matchcode(openId);
        string remoteDir = Path.Combine("游戏存档", type, openId);
        string remoteFile = Path.Combine(CheckUpdate.Instance.BaseURLWithoutOSType, remoteDir, saveName);
        // Recorded as the latest save with isDownload false before the upload, so a repeated call
        // with the same content is skipped even if this upload fails.
        GameModel.Instance.UpdateGameSaveInfo(openId, gameId, saveName, false);
        yield return 0;

        Action<bool> onUploaded = uploaded =>
        {
            if (uploaded)
            {
                SendGameSaveName(openId, gameId, saveName);
            }
        };
        Action<bool> uploadAfterCheck = usable =>
        {
            if (usable)
            {
                StartCoroutine(ReqUploadFtpFile(localSave, remoteFile, onUploaded));
            }
        };
        // Two orders are used. With the check first, the directory is checked and then the file is
        // uploaded once. Otherwise the upload is tried directly, and if it fails, the directory is
        // checked and one more upload is made. In both cases a successful upload sends the save
        // name, and a failed last upload is not retried.
        if (checkDirectoryFirst)
        {
            StartCoroutine(ReqCheckFtpConnection(remoteDir, uploadAfterCheck));
        }
        else
        {
            StartCoroutine(ReqUploadFtpFile(localSave, remoteFile, uploaded =>
            {
                if (uploaded)
                {
                    SendGameSaveName(openId, gameId, saveName);
                    return;
                }
                StartCoroutine(ReqCheckFtpConnection(remoteDir, uploadAfterCheck));
            }));
        }
    }

    /// <summary>
    /// 发送游戏存档名称
    /// </summary>
    /// <param name="openId"></param>
    /// <param name="gameId"></param>
    /// <param name="saveName"></param>
    public void SendGameSaveName(string openId, int gameId, string saveName)
    {

        StartCoroutine(ReqSendGameSaveName(openId, gameId, saveName));
    }

    private IEnumerator ReqSendGameSaveName(string openId, int gameId, string saveName)
    {
        string machineId = CommonModel.Instance.MachineID;
        string timestamp = DateUtil.ConvertDateTimeToInt(System.DateTime.Now).ToString();
        string nonce = GetRandom(UnityEngine.Random.Range(8, 11));
        string signature = GenerateSignature(new string[] { machineId, openId, gameId.ToString(), saveName, timestamp, nonce, _signKey });
        UnityWebRequest request = UnityWebRequest.Get(string.Format(URL_BASE + URL_Save_AddorUpdateSave, machineId, timestamp, nonce, signature, openId, gameId, saveName));
        PrintURL(request.url);
        yield return request.SendWebRequest();
        if (string.IsNullOrEmpty(request.error))
        {
            string res = request.downloadHandler.text;
            Log.LogUtilityAF.LogInfo("发送游戏存档名称返回1111：" + res);

        }
        else
        {
            Log.LogUtilityAF.LogInfo("）ﾉ°益°)ﾉ ┻━┻ ┬─┬发送游戏存档名称失败：" + request.error);
        }
    }

    /// <summary>
    /// 检测ftp服务器上的目录是否可访问
    /// </summary>
    /// <param name="parameter"></param>
    /// <param name="callback"></param>
    /// <returns></returns>
    private IEnumerator ReqCheckFtpConnection(string parameter, Action<bool> callback = null)
    {
        NetworkCredential credentials = new NetworkCredential(_ftpUserName, _ftpPassword);
        FtpWebRequest ftpWebRequest = WebRequest.Create(new Uri(CheckUpdate.Instance.BaseURLWithoutOSType + parameter)) as FtpWebRequest;
        if (ftpWebRequest == null)
        {
            callback?.Invoke(false);
            yield break;
        }
        ftpWebRequest.Credentials = credentials;
        // Proxy is set to null so the request goes straight to the server instead of through a
        // system proxy.
        ftpWebRequest.Proxy = null;
        ftpWebRequest.Method = WebRequestMethods.Ftp.ListDirectory;
        ftpWebRequest.KeepAlive = false;
        ftpWebRequest.UseBinary = true;
        FtpWebResponse ftpWebResponse = null;
        try
        {
            ftpWebResponse = ftpWebRequest.GetResponse() as FtpWebResponse;
        }
        catch (Exception exception)
        {
            Log.LogUtilityAF.LogInfo("Ftp上传失败，不能创建FtpWebResponse对象：" + parameter);
            Log.LogUtilityAF.LogInfo(exception.Message);
            if (exception.Message.IndexOf("(550)") > -1)
            {
                callback?.Invoke(true);
                yield break;
            }
        }
        if (ftpWebResponse == null)
        {
            callback?.Invoke(false);
            yield break;
        }
        ftpWebResponse.Close();
        Log.LogUtilityAF.LogInfo("Ftp目录可访问：" + parameter);
        callback?.Invoke(true);
    }

    /// <summary>
    /// 上传本地文件到ftp服务器
    /// </summary>
    private IEnumerator ReqUploadFtpFile(string localFile, string remoteFile, Action<bool> callback = null)
    {
        FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(new Uri(remoteFile));
        ftpRequest.UseBinary = true;
        ftpRequest.Credentials = new NetworkCredential(_ftpUserName, _ftpPassword);
        ftpRequest.KeepAlive = false;
        ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;

        Log.LogUtilityAF.LogInfo("开始上传存档：" + localFile);
        Stream writeFileStream = null;
        try
        {
            writeFileStream = ftpRequest.GetRequestStream();
        }
        catch (Exception e)
        {
            Log.LogUtilityAF.LogInfo("存档上传失败，不能获取上传流：" + localFile);
            Log.LogUtilityAF.LogInfo(e.Message);
            callback?.Invoke(false);
            yield break;
        }
        byte[] buffer;
        using (FileStream fs = new FileStream(localFile, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            buffer = new byte[4096];
            int readCount = fs.Read(buffer, 0, buffer.Length);
            while (readCount > 0)
            {
                writeFileStream.Write(buffer, 0, readCount);
                readCount = fs.Read(buffer, 0, buffer.Length);
                yield return 0;
            }
            buffer = null;
        }
        writeFileStream.Close();
        Log.LogUtilityAF.LogInfo("存档上传成功：" + localFile);
        callback?.Invoke(true);
    }
    #endregion

    #region 上传日志功能

    /// <summary>
    /// The date string becomes part of the uploaded file name. Mode all uploads the current log and
    /// then the previous run's log; every other mode uploads one file.
    /// </summary>
    public void UploadLog(LogUploadMode mode)
    {
        string time = System.DateTime.Now.ToString("yyyy-MM-dd");
        if (mode == LogUploadMode.all)
        {
            StartCoroutine(PreUploadLog(time));
            return;
        }
        StartCoroutine(OneUploadLog(mode, time));
    }

    IEnumerator PreUploadLog(string time)
    {
        // Waiting on each upload keeps the two FTP transfers from overlapping.
        yield return StartCoroutine(OneUploadLog(LogUploadMode.current, time));
        yield return StartCoroutine(OneUploadLog(LogUploadMode.pre, time));
    }

    /// <summary>
    /// These four addresses are folders under the OS-independent base URL; each ends in '/' so a
    /// file name can be appended directly.
    /// </summary>
    private string ConsoleLogUploadWebAddress
    {
        get { return CheckUpdate.Instance.BaseURLWithoutOSType + "record/"; }
    }

    private string OrderLogUploadWebAddress
    {
        get { return CheckUpdate.Instance.BaseURLWithoutOSType + "orderLog/"; }
    }

    private string InnerUpdateLogWebAddress
    {
        get { return CheckUpdate.Instance.BaseURLWithoutOSType + "innerUpdateLog/"; }
    }

    private string VersionUploadWebAddress
    {
        get { return CheckUpdate.Instance.BaseURLWithoutOSType + "version/"; }
    }
    
    IEnumerator OneUploadLog(LogUploadMode mode, string time)
    {
        // The pay, update_fail and download_game_fail modes wait before reading the log, so lines
        // written just after the event are included.
        if (mode == LogUploadMode.pay)
        {
            Log.LogUtilityAF.LogInfo("支付日志，先等个三秒，等服务器发送回调指令，执行回调，上传");
            yield return new WaitForSeconds(3);
        }
        else if (mode == LogUploadMode.update_fail)
        {
            Log.LogUtilityAF.LogInfo("更新失败日志，等两秒后上传");
            yield return new WaitForSeconds(2);
        }
        else if (mode == LogUploadMode.download_game_fail)
        {
            Log.LogUtilityAF.LogInfo("下载游戏失败日志，等两秒后上传");
            yield return new WaitForSeconds(2);
        }

        // Falls back to the locally stored MAC address in lowercase, and then to a fixed Chinese
        // label, so a log always has a name even when the machine has no ID yet.
        string macAddress = CommonModel.Instance.MachineID;
        if (string.IsNullOrEmpty(macAddress))
        {
            macAddress = PlayerRefUtils.MacAddressLocal;
            if (string.IsNullOrEmpty(macAddress))
            {
                macAddress = "空设备码";
            }
            else
            {
                macAddress = macAddress.ToLower();
            }
        }
        string consoleLogPath = Application.consoleLogPath;
        string logFileName = string.Format("{0}账户_{1}日志.txt", time, macAddress);
        if (mode == LogUploadMode.pre)
        {
            // The previous run's log is read from preLog.txt next to the current console log, and
            // its upload name ends in previousRun.txt.
            consoleLogPath = Path.Combine(Path.GetDirectoryName(consoleLogPath), "preLog.txt");
            logFileName = string.Format("账户_{0}_{1}previousRun.txt", time, macAddress);
        }
        
        // If the chosen log file does not exist, nothing is uploaded and no error is logged.
        if (!System.IO.File.Exists(consoleLogPath))
        {
            yield break;
        }
        yield return 1;

        string uploadLogPathFile = ConsoleLogUploadWebAddress + logFileName;
        if (mode == LogUploadMode.pay)
        {
            uploadLogPathFile = OrderLogUploadWebAddress + logFileName;
        }
        else if (mode == LogUploadMode.update_fail)
        {
            // The failure modes add a globalLog/fail_ or globalLog/failGame_ prefix to the name
            // and go to the inner update log folder; pay goes to the order log folder, and every
            // other mode to the record folder.
            logFileName = "globalLog/fail_" + logFileName;
            uploadLogPathFile = InnerUpdateLogWebAddress + logFileName;
        }
        else if (mode == LogUploadMode.download_game_fail)
        {
            logFileName = "globalLog/failGame_" + logFileName;
            uploadLogPathFile = InnerUpdateLogWebAddress + logFileName;
        }
        
        System.Net.FtpWebRequest ftpRequest = (System.Net.FtpWebRequest) FtpWebRequest.Create(new Uri(uploadLogPathFile));
        ftpRequest.UseBinary = true;
        ftpRequest.Credentials = new System.Net.NetworkCredential(_ftpUserName, _ftpPassword);
        ftpRequest.KeepAlive = false;
        ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;

        Log.LogUtilityAF.LogInfo("正在上传日志：" + consoleLogPath);
        Stream writeFileStream = ftpRequest.GetRequestStream();

        // Reads from a temporary copy rather than from the live console log.
        string temp = System.IO.Path.Combine(Path.GetTempPath(), Path.GetFileName(consoleLogPath));
        System.IO.File.Copy(consoleLogPath, temp, true); 
        byte[] buffer;
        using (FileStream fs = new FileStream(temp, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            buffer = new byte[4096];
            int readCount = fs.Read(buffer, 0, buffer.Length);
            while (readCount > 0)
            {
                writeFileStream.Write(buffer, 0, readCount);
                readCount = fs.Read(buffer, 0, buffer.Length);
                yield return 0;
            }
            buffer = null;
        }
        writeFileStream.Close();
        Log.LogUtilityAF.LogInfo("日志上传成功：" + logFileName);
    }

    /// <summary>
    /// 上传当前版本信息，同一版本只上传一次
    /// </summary>
    public void UploadGuiVersion()
    {
        if (PlayerRefUtils.UploadedVersion == UpdateUtil.Version)
        {
            return;
        }
        StartCoroutine(ReqUploadVersion());
    }

    IEnumerator ReqUploadVersion()
    {
        int tryCount = 0;
        string machineId = null;
        // Waits 5, 10, 15, 20 and then 25 s before each look at the machine ID, up to 75 s in
        // total. Example: an ID that appears at 12 s is found on the second check, 15 s after the
        // start.
        while (++tryCount <= 5)
        {
            yield return new WaitForSeconds(5 * tryCount);
            machineId = CommonModel.Instance.MachineID;
            if (!string.IsNullOrEmpty(machineId))
            {
                break;
            }
        }
        if (string.IsNullOrEmpty(machineId))
        {
            yield break;
        }
        yield return 1;

        // The remote file is named after the machine and placed in a folder named after the
        // version, and its content is the version string written to a temporary file below.
        FtpWebRequest ftpRequest = (FtpWebRequest)FtpWebRequest.Create(new Uri(Path.Combine(VersionUploadWebAddress, UpdateUtil.Version, machineId)));
        ftpRequest.UseBinary = true;
        ftpRequest.Credentials = new NetworkCredential(_ftpUserName, _ftpPassword);
        ftpRequest.KeepAlive = false;
        ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;

        Log.LogUtilityAF.LogInfo("上传LOG：" + machineId);
        Stream writeFileStream = ftpRequest.GetRequestStream();
        string temp = System.IO.Path.Combine(Path.GetTempPath(), machineId);
        System.IO.File.WriteAllText(temp, UpdateUtil.Version, System.Text.Encoding.UTF8);
        byte[] buffer;
        using (FileStream fs = new FileStream(temp, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            buffer = new byte[1024];
            int readCount = fs.Read(buffer, 0, buffer.Length);
            while (readCount > 0)
            {
                writeFileStream.Write(buffer, 0, readCount);
                readCount = fs.Read(buffer, 0, buffer.Length);
                yield return 0;
            }
            buffer = null;
        }
        writeFileStream.Close();
        Log.LogUtilityAF.LogInfo("已上传到服务器：" + machineId);
        PlayerRefUtils.UploadedVersion = UpdateUtil.Version;
    }

    #endregion
}
