/*
 * Talks to a cloud-game HTTP API from a Unity MonoBehaviour singleton and defines the JSON shapes
 * its replies are read into. Each public call starts a coroutine that builds a request body from a
 * dictionary, sends it signed through CreateRequest (or as a GET with its own signature or none),
 * parses the reply with Newtonsoft.Json, and hands the result to CloudGameModel.I. Some calls
 * chain: a returned device serial triggers BindDevice, a bind reply with success false triggers
 * UnbindDevice, and a fetched user id triggers GetUserToken. Identifiers sent to the server are
 * derived from the department held in CloudGameModel.I.CloudData, so calls that need the device
 * serial throw when no department id is set. Parse failures are logged and dropped rather than
 * raised.
 */
using UnityEngine;
using System;
using UnityEngine.Networking;
using Newtonsoft.Json;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Timers;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

/// <summary>
/// Common reply shape; when a reply has no success field, Newtonsoft leaves it at false.
/// </summary>
public class RespondDataBase
{
    public bool success;
}

public class DepartmentData
{
    public int id;
    public string title;
    public string director;
    public string location;
}

/// <summary>
/// Register reply; an empty or missing sn means no serial is stored and no bind follows.
/// </summary>
public class DeviceRegisterData : RespondDataBase
{
    public string sn;
}

public class DeviceBindData : RespondDataBase
{

}

public class UserData
{
    public int userid;
}

public class UserTokenData : RespondDataBase
{
    public string token;
}

public class GameData
{
    public List<TagInfo> tags { get; set; }
    public List<GameInfo> games { get; set; }
}

/// <summary>
/// One tag and the ids of its games, which are matched against GameInfo.id when the list is
/// filtered.
/// </summary>
public class TagInfo
{
    public string tag { get; set; }
    public List<int> games { get; set; }
}


public class GameInfo
{
    public int id { get; set; }
    public string status { get; set; }
    public string name { get; set; }
    public string subtitle { get; set; }
    public string introduction { get; set; }
    public GameImage image { get; set; }
    public List<string> tags { get; set; }
    public PaasInfo paas { get; set; }
}
public class CloudGameApi : MonoBehaviour
{
    //云游戏接口地址：PortConfig的CloudApiUrl，空时用代码自带的地址
    public static string Host
    {
        get
        {
            string url = CommonModel.Instance.ReadPortConfig().CloudApiUrl;
            // TrimEnd removes a trailing '/' from the configured value, so joining it with the
            // path constants, which all start with '/', gives a single slash.
            return string.IsNullOrEmpty(url) ? "https://api.cloudgame.example" : url.TrimEnd('/');
        }
    }
    private static readonly string AppSecret = "<APP_SECRET>";
    private static readonly string AppClientId = "<APP_CLIENT_ID>";
    private static readonly string GetDepartmentUrl = "/api/company/dpt";
    private static readonly string RegisterDeviceUrl = "/api/device/register";
    private static readonly string BindDeviceUrl = "/api/device/bind";
    private static readonly string UnbindDeviceUrl = "/api/device/unbind";
    private static readonly string GetUserIdUrl = "/api/user/getUserId";
    private static readonly string GetUserTokenUrl = "/api/user/getUserToken";
    private static readonly string SetFavGamesUrl = "/api/game/favorite";
    private static readonly string GetGameListUrl = "/api/game/listGames";
    private static readonly string GetGameInfoUrl = "/api/game/gameInfo?deviceSn={0}&gameId={1}";

    /// <summary>
    /// Set in Awake, so the instance that wakes last is the one other code reaches.
    /// </summary>
    public static CloudGameApi I { get; private set; }
    /// <summary>
    /// Time.time of the last RegisterDevice call that was let through; 0 means none yet.
    /// </summary>
    private float lastRegisterDevice;
    /// <summary>
    /// Time.time of the last GetUserToken call that was let through; 0 means none yet.
    /// </summary>
    private float lastGetUserToken;
    protected void Awake()
    {
        I = this;
    }
        
    // Start is called before the first frame update
    protected void Start()
    {
        
    }

    /// <summary>
    /// Writes a request URL or message to the log with POST_PREFIX in front. When the text holds
    /// USER_ID_TAG with a USER_ID_TAG_PREFIX before it, only the part between them is logged: with
    /// the prefix at index 10 and the tag at 25, Substring(11, 14) keeps characters 11 to 24 and
    /// drops the rest.
    /// </summary>
    private void ShowLog(string str)
    {
        int startIndex = str.IndexOf(CloudGameAppConfig.USER_ID_TAG);
        int startTagIndex = -1;
        if (startIndex > -1)
        {
            startTagIndex = str.LastIndexOf(CloudGameAppConfig.USER_ID_TAG_PREFIX, startIndex);
        }
        if (startTagIndex > -1)
        {
            str = str.Substring(startTagIndex + 1, startIndex - startTagIndex - 1);
        }
        Log.I.V(CloudGameAppConfig.POST_PREFIX + str);
    }
    /// <summary>
    /// Builds the client user id sent with most requests: the department name plus a tag chosen by
    /// whether CommonModel holds a valid token, encoded with StringUtils.StringToBase64. With no
    /// department name it returns NULL_STRING instead of failing.
    /// </summary>
    private string GetUserId()
    {
        CloudData cloudData = CloudGameModel.I.CloudData;
        if (string.IsNullOrEmpty(cloudData.DepartmentName))
        {
            return CloudGameAppConfig.NULL_STRING;
        }
        
        string userName = CloudGameAppConfig.NULL_STRING;
        if (CommonModel.Instance._haveValidToken)
        {
            userName = cloudData.DepartmentName + CloudGameAppConfig.USER_LOGIN_TAG;
        }
        else
        {
            userName = cloudData.DepartmentName + CloudGameAppConfig.USER_NOT_LOGIN_TAG;
        }
        return StringUtils.StringToBase64(userName);
    }

    /// <summary>
    /// The same fixed value goes out as the business app id in the bind, user id, token and game
    /// list requests.
    /// </summary>
    private int GetAppId()
    {
        return 3965;
    }

    /// <summary>
    /// Device serial derived from the department id; throwing here ends the calling coroutine
    /// before any request is built.
    /// </summary>
    private string GetDeviceSn()
    {
        string department = CloudGameModel.I.CloudData.DepartmentId;
        if (string.IsNullOrEmpty(department))
        {
            throw new Exception(CloudGameAppConfig.DEPARTMENT_IS_NOT_SELECTED);
        }
        return StringUtils.StringToBase64(department);
    }

    /// <summary>
    /// The signature is computed over the exact JSON string that is then UTF-8 encoded as the body,
    /// so the body and signature must come from the same string. Any change to data after signing
    /// would break the match on the server.
    /// </summary>
    private UnityWebRequest CreateRequest(string url, string data)
    {
        string signature =  SignatureGenerator.Sign(data, AppSecret); 
        
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data);
        
        UnityWebRequest request = new UnityWebRequest(url, CloudGameAppConfig.POST_TAG)
        {
            uploadHandler = new UploadHandlerRaw(bytes),
            downloadHandler = new DownloadHandlerBuffer()
        };
        
        request.SetRequestHeader(CloudGameAppConfig.SIGNATURE_CLIENT_ID_TAG, AppClientId);
        request.SetRequestHeader(CloudGameAppConfig.SIGNATURE_TAG, signature);
        request.SetRequestHeader(CloudGameAppConfig.CONTENT_TYPE_TAG, CloudGameAppConfig.JSON_UTF8_TAG);
        return request;
    }

    public void GetDepartment()
    {
        StartCoroutine(GetDepartmentCoroutine());
    }
    
    /// <summary>
    /// Asks for the department record and stores it through CloudGameModel.I.SetDepartment; a
    /// failed request or an unparseable reply leaves the stored department unchanged.
    /// </summary>
    private IEnumerator GetDepartmentCoroutine()
    {
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add(CloudGameAppConfig.NOW_TAG, DateUtil.GetTimeStamp(DateTime.Now));
        dic.Add(CloudGameAppConfig.APPID_TAG, CloudGameAppConfig.APP_ID);
        dic.Add(CloudGameAppConfig.TICKET_TAG, CloudGameAppConfig.TICKET);

        string jsonData = JsonConvert.SerializeObject(dic);

        UnityWebRequest request = CreateRequest( Host + GetDepartmentUrl, jsonData);
        ShowLog(request.url);
        yield return request.SendWebRequest();
        if (request.result == UnityWebRequest.Result.Success)
        {
            string json = request.downloadHandler.text;
            DepartmentData data = null;
            try
            {
                data = JsonConvert.DeserializeObject<DepartmentData>(json);
            }
            catch (Exception ex)
            {
                Debug.Log("解析数据失败" + ex.Message);
            }
            if (data != null)
            {
                CloudGameModel.I.SetDepartment(data);
            }
        }
        else
        {
            Log.I.V("GetDepartment failed: " + request.error);
        }    
    }

    public void RegisterDevice()
    {
        // Drops calls made less than one second after the last accepted one: accepted at 5.2, a
        // call at 5.9 returns here and a call at 6.3 goes through.
        if ((lastRegisterDevice > 0) && (Time.time - lastRegisterDevice < 1))
        {
            return;
        }
        lastRegisterDevice = Time.time;
        StartCoroutine(RegisterDeviceCoroutine());
    }

    /// <summary>
    /// Registers the device under the current client user id and, on a returned serial, saves it
    /// and starts the bind.
    /// </summary>
    private IEnumerator RegisterDeviceCoroutine()
    {
        CloudData cloudData = CloudGameModel.I.CloudData;
        // Captured before the request so the serial is saved under the department the request was
        // made for.
        string departmentName = cloudData.DepartmentName;
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add(CloudGameAppConfig.NOW_TAG, DateUtil.GetTimeStamp(DateTime.Now));
        dic.Add(CloudGameAppConfig.CLIENT_USER_ID_TAG, GetUserId());

        string jsonData = JsonConvert.SerializeObject(dic);

        UnityWebRequest request = CreateRequest(Host + RegisterDeviceUrl, jsonData);
        ShowLog(request.url);
        yield return request.SendWebRequest();
        if (request.result == UnityWebRequest.Result.Success)
        {
            string json = request.downloadHandler.text;
            DeviceRegisterData data = null;
            try
            {
                data = JsonConvert.DeserializeObject<DeviceRegisterData>(json);
            }
            catch (Exception ex)
            {
                Debug.Log("解析数据失败" + ex.Message);
            }

            if (data != null && !string.IsNullOrEmpty(data.sn))
            {
                CloudGameModel.I.SaveDeviceSn(departmentName, data.sn);
                // cloudData.DepartmentName is read again after the response; BindDevice runs only
                // when it still equals the captured name.
                if (cloudData.DepartmentName == departmentName)
                {
                    BindDevice();
                }
            }
        }
        else
        {
            Log.I.V("RegisterDevice failed: " + request.error);
        }
    }

    public void BindDevice()
    {
        StartCoroutine(BindDeviceCoroutine());
    }

    /// <summary>
    /// Binds the client user id to the app id; the reply is logged in full before parsing.
    /// </summary>
    private IEnumerator BindDeviceCoroutine()
    {
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add(CloudGameAppConfig.NOW_TAG, DateUtil.GetTimeStamp(DateTime.Now));
        dic.Add(CloudGameAppConfig.CLIENT_USER_ID_TAG, GetUserId());
        dic.Add(CloudGameAppConfig.BUSINESS_APP_ID_TAG, GetAppId());

        string jsonData = JsonConvert.SerializeObject(dic);

        UnityWebRequest request = CreateRequest(Host + BindDeviceUrl, jsonData);
        ShowLog(request.url);
        yield return request.SendWebRequest();
        if (request.result == UnityWebRequest.Result.Success)
        {
            string json = request.downloadHandler.text;
            Log.I.V("BindDevice: result=" + json);
            DeviceBindData data = null;
            try
            {
                data = JsonConvert.DeserializeObject<DeviceBindData>(json);
            }
            catch (Exception ex)
            {
                Debug.Log("解析数据失败" + ex.Message);
            }

            // Only an explicit success false unbinds; a reply that fails to parse leaves data null
            // and does nothing.
            if (data != null && !data.success)
            {
                UnbindDevice();
            }
        }
        else
        {
            Log.I.V("BindDevice failed: " + request.error);
        }
    }

    public void UnbindDevice()
    {
        StartCoroutine(UnbindDeviceCoroutine());
    }

    /// <summary>
    /// Unbinds the current client user id; the reply is logged and parsed but nothing is stored.
    /// </summary>
    private IEnumerator UnbindDeviceCoroutine()
    {
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add(CloudGameAppConfig.NOW_TAG, DateUtil.GetTimeStamp(DateTime.Now));
        dic.Add(CloudGameAppConfig.CLIENT_USER_ID_TAG, GetUserId());

        string jsonData = JsonConvert.SerializeObject(dic);

        UnityWebRequest request = CreateRequest(Host + UnbindDeviceUrl, jsonData);
        ShowLog(request.url);
        yield return request.SendWebRequest();
        if (request.result == UnityWebRequest.Result.Success)
        {
            string json = request.downloadHandler.text;
            Log.I.V("UnbindDevice: result=" + json);
            DeviceBindData data = null;
            try
            {
                data = JsonConvert.DeserializeObject<DeviceBindData>(json);
            }
            catch (Exception ex)
            {
                Debug.Log("解析数据失败" + ex.Message);
            }
        }
        else
        {
            Log.I.V("UnbindDevice failed: " + request.error);
        }
    }

    public void RequestUserId()
    {
        StartCoroutine(RequestUserIdCoroutine());
    }

    /// <summary>
    /// Asks for a numeric user id for this device and client user id, then saves it and starts the
    /// token request. The name, avatar and phone fields are sent as NULL_STRING and gender as 0.
    /// </summary>
    private IEnumerator RequestUserIdCoroutine()
    {
        CloudData cloudData = CloudGameModel.I.CloudData;
        // Captured before the request so the user id is saved under the department it was asked
        // for.
        string departmentId = cloudData.DepartmentId;
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add(CloudGameAppConfig.NOW_TAG, DateUtil.GetTimeStamp(DateTime.Now));
        dic.Add(CloudGameAppConfig.DEVICE_SN_TAG, GetDeviceSn());
        dic.Add(CloudGameAppConfig.USER_NAME_TAG, CloudGameAppConfig.NULL_STRING);
        dic.Add(CloudGameAppConfig.USER_AVATAR_TAG, CloudGameAppConfig.NULL_STRING);
        dic.Add(CloudGameAppConfig.USER_GENDER_TAG, 0);
        dic.Add(CloudGameAppConfig.USER_PHONE_TAG, CloudGameAppConfig.NULL_STRING);
        dic.Add(CloudGameAppConfig.CLIENT_USER_ID_TAG, GetUserId());
        dic.Add(CloudGameAppConfig.BUSINESS_APP_ID_TAG, GetAppId());

        string jsonData = JsonConvert.SerializeObject(dic);

        UnityWebRequest request = CreateRequest(Host + GetUserIdUrl, jsonData);
        ShowLog(request.url);
        yield return request.SendWebRequest();
        if (request.result == UnityWebRequest.Result.Success)
        {
            string json = request.downloadHandler.text;
            UserData data = null;
            try
            {
                data = JsonConvert.DeserializeObject<UserData>(json);
            }
            catch (Exception ex)
            {
                Debug.Log("解析数据失败" + ex.Message);
            }

            if (data != null)
            {
                CloudGameModel.I.SaveUserId(departmentId, data.userid);
                // The token request starts only when the department id read after the response
                // still equals the captured one.
                if (cloudData.DepartmentId == departmentId)
                {
                    GetUserToken();
                }
            }
        }
        else
        {
            Log.I.V("GetUserId failed: " + request.error);
        }
    }

    public void GetUserToken()
    {
        // Same one-second throttle as RegisterDevice, tracked with its own timestamp.
        if ((lastGetUserToken > 0) && (Time.time - lastGetUserToken < 1))
        {
            return;
        }
        lastGetUserToken = Time.time;
        StartCoroutine(GetUserTokenCoroutine());
    }

    private IEnumerator GetUserTokenCoroutine()
    {
        CloudData cloudData = CloudGameModel.I.CloudData;
        string departmentId = cloudData.DepartmentId;
        // UserId is read from CloudData; 0 is taken as no user id yet, and the coroutine stops
        // without sending anything.
        int userId = cloudData.UserId;
        if (userId == 0)
        {
            yield break;
        }
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add(CloudGameAppConfig.NOW_TAG, DateUtil.GetTimeStamp(DateTime.Now));
        dic.Add(CloudGameAppConfig.SN_TAG, GetDeviceSn());
        dic.Add(CloudGameAppConfig.CLIENT_USER_ID_TAG, GetUserId());
        dic.Add(CloudGameAppConfig.BUSINESS_APP_ID_TAG, GetAppId());

        string jsonData = JsonConvert.SerializeObject(dic);

        UnityWebRequest request = CreateRequest(string.Format(Host + GetUserTokenUrl), jsonData);
        ShowLog(request.url);
        yield return request.SendWebRequest();
        if (request.result == UnityWebRequest.Result.Success)
        {
            string json = request.downloadHandler.text;
            UserTokenData data = null;
            try
            {
                data = JsonConvert.DeserializeObject<UserTokenData>(json);
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }

            if (data != null)
            {
                // The department and user id captured before the request are passed with the
                // token, so it is stored against the values it was requested for.
                CloudGameModel.I.SaveUserToken(departmentId, userId, data.token);
            }
        }
        else
        {
            Log.I.V("GetUserToken failed: " + request.error);
        }
    }

    public void SetFavGame(int gameId)
    {
        StartCoroutine(SetFavGameCoroutine(gameId));
    }

    /// <summary>
    /// Marks a game as favorite for this device serial; the reply is logged and parsed, and nothing
    /// is stored.
    /// </summary>
    private IEnumerator SetFavGameCoroutine(int gameId)
    {
        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add(CloudGameAppConfig.NOW_TAG, DateUtil.GetTimeStamp(DateTime.Now));
        dic.Add(CloudGameAppConfig.SN_TAG, GetDeviceSn());
        dic.Add(CloudGameAppConfig.GAME_ID_TAG, gameId);

        string jsonData = JsonConvert.SerializeObject(dic);

        UnityWebRequest request = CreateRequest(string.Format(Host + SetFavGamesUrl), jsonData);
        ShowLog(request.url);
        Debug.Log(jsonData);
        yield return request.SendWebRequest();
        if (request.result == UnityWebRequest.Result.Success)
        {
            string json = request.downloadHandler.text;
            Log.I.V("SetFavGames: result=" + json);
            RespondDataBase data = null;
            try
            {
                data = JsonConvert.DeserializeObject<RespondDataBase>(json);
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }
        else
        {
            Log.I.V("SetFavGames failed: " + request.error);
        }
    }

    public void GetGameList()
    {
        StartCoroutine(GetGameListCoroutine());
    }
    /// <summary>
    /// Loads all games and keeps only enabled ones from the listed providers. Tags are then rebuilt
    /// to reference only the kept games, and the result replaces CloudGameModel.I.gameData as
    /// a whole.
    /// </summary>
    private IEnumerator GetGameListCoroutine()
    {
        // Values are strings here because GetSign2 takes a string dictionary, which is why the app
        // id is converted with ToString.
        Dictionary<string, string> dic = new Dictionary<string, string>();
        dic.Add(CloudGameAppConfig.CLIENT_ID_KEY, AppClientId);
        dic.Add(CloudGameAppConfig.BUSINESS_APP_ID_TAG, GetAppId().ToString());
        dic.Add(CloudGameAppConfig.API_VERSION_TAG, CloudGameAppConfig.API_VERSION);
        string sign = SignatureGenerator.GetSign2(dic, AppSecret);

        // The signature travels only in headers; the URL is the host plus the list path.
        UnityWebRequest request = UnityWebRequest.Get(string.Format( Host + string.Format(GetGameListUrl, dic[CloudGameAppConfig.CLIENT_ID_KEY], dic[CloudGameAppConfig.BUSINESS_APP_ID_TAG])));

        request.SetRequestHeader(CloudGameAppConfig.SIGNATURE_CLIENT_ID_TAG, AppClientId);
        request.SetRequestHeader(CloudGameAppConfig.SIGNATURE_TAG, sign);

        ShowLog(request.url);
        yield return request.SendWebRequest();
        // Success is judged by an empty error string here rather than by request.result as in the
        // POST calls.
        if (string.IsNullOrEmpty(request.error))
        {
            string json = request.downloadHandler.text;
            Log.I.V(CloudGameAppConfig.GET_GAME_LIST_SUCCESS);         
            GameData data =null;
            try
            {
                data = JsonConvert.DeserializeObject<GameData>(json);
            }
            catch (Exception ex)
            {
                Debug.Log("解析数据失败" + ex.Message);
            }

            if (data != null)
            {
                // Games whose paas provider is one of these three values and whose status equals
                // GAME_LIST_ENABLE_STATUS are kept; all others are dropped.
                List<string> providerList = new List<string>();
                providerList.Add(CloudGameAppConfig.PROVIDER_DER);
                providerList.Add(CloudGameAppConfig.PROVIDER_4399);
                providerList.Add(CloudGameAppConfig.PROVIDER_WEB);
                GameData gameData = new GameData();
                List<GameInfo> list = new List<GameInfo>();
                // Ids of kept games, used below to strip dropped games from the tag lists.
                List<int> bAppGames = new List<int>();
                gameData.games = list;
                List<TagInfo> tagList = new List<TagInfo>();
                gameData.tags = tagList;
                
                foreach (var game in data.games)
                {
                    // A game without a paas object has no provider and is left out. data.games or
                    // data.tags being null ends the coroutine before any data is stored.
                    var provider = game.paas?.provider;
                    if (providerList.Contains(provider) && game.status == CloudGameAppConfig.GAME_LIST_ENABLE_STATUS)
                    {
                        bAppGames.Add(game.id);
                        list.Add(game);
                    }
                }
                
                // For example, games 1, 2 and 3 where only 1 passes the filter turn a tag listing
                // [1, 2, 3] into [1]. A tag left with no games stays in the list with an empty
                // games list. A tag whose games list is null makes FindAll throw, which ends the
                // coroutine before gameData is set.
                foreach (var  tag in data.tags)
                {
                    TagInfo ta = new TagInfo();
                    ta.tag = tag.tag;
                    ta.games = tag.games.FindAll(x=> bAppGames.Contains(x));
                    tagList.Add(ta);
                }
                

               // Assigned only after both lists are complete, so readers of gameData never see a
               // half-built list.
               CloudGameModel.I.gameData = gameData;
            }


        }
        else
        {
            Log.I.V("GetGames failed: " + request.error);
        }
    }
    
    /// <summary>
    /// Queue data for the provider and paas game selected in CloudGameModel.cloudData, read from the
    /// paas data of the loaded game list, since the API has no queue call of its own. Does nothing
    /// until the list has arrived.
    /// </summary>
    public void UpdateQueueInfo()
    {
        CloudGameModel model = CloudGameModel.I;
        if (model.gameData == null || model.gameData.games == null)
        {
            return;
        }
        CloudData cloudData = model.cloudData;
        // Both checks run for every game with paas data, so one game can update both queues, and
        // each matching game makes its own update call.
        foreach (GameInfo game in model.gameData.games)
        {
            if (game.paas == null)
            {
                continue;
            }
            // An empty selected provider skips this check, so a game whose provider is also empty
            // or null is not matched.
            if (!string.IsNullOrEmpty(cloudData.provider) && game.paas.provider == cloudData.provider)
            {
                model.UpdateProviderQueue(cloudData.provider, game.paas.queue);
            }
            if (!string.IsNullOrEmpty(cloudData.paasGameId) && game.paas.game == cloudData.paasGameId)
            {
                model.UpdateGameServerQueue(cloudData.paasGameId, cloudData.state, game.paas.queue);
            }
        }
    }

    /// <summary>
    /// Logs when a cloud game goes online and when the player's remaining seconds end (ms).
    /// </summary>
    public void OnlineTimeStamp(int remainSeconds)
    {
        long onlineTime = DateUtil.GetTimeStamp(DateTime.Now);
        // remainSeconds * 1000L is done in long so large counts do not overflow int: with
        // onlineTime 1,000,000 and remainSeconds 90, the end logged is 1,090,000.
        ShowLog("OnlineTimeStamp: " + onlineTime + " end=" + (onlineTime + remainSeconds * 1000L));
    }

    public void GetGameImage(int gameId)
    {
        StartCoroutine(GetGameImageCoroutine(gameId));
    }
    
    /// <summary>
    /// Fetches one game's details as GameInfo for this device serial; the reply is logged in full
    /// and parsed, and nothing is passed to the model.
    /// </summary>
    private IEnumerator GetGameImageCoroutine(int gameId)
    {
        // The request is unsigned.
        UnityWebRequest request = UnityWebRequest.Get(string.Format( Host + GetGameInfoUrl , GetDeviceSn(), gameId));
        // GetDeviceSn runs while building the URL above, so with no department id the coroutine
        // throws before this log line.
        ShowLog(request.url);
        yield return request.SendWebRequest();
        if (string.IsNullOrEmpty(request.error))
        {
            string json = request.downloadHandler.text;
            Log.I.V(CloudGameAppConfig.GET_GAME_INFO_SUCCESS + json);         
            GameInfo data =null;
            try
            {
                data = JsonConvert.DeserializeObject<GameInfo>(json);
            }
            catch (Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }
        else
        {
            Log.I.V(CloudGameAppConfig.GET_GAME_INFO_FAILED + request.error);
        }
    }

    
}
