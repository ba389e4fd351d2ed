/// <summary>
/// Names and fixed values of the cloud-game API (CloudGameApi): JSON body keys, header names, the
/// app's ids, the providers and game status kept from the game list, and log texts.
/// </summary>
public static class CloudGameAppConfig
{
    // request
    public const string POST_TAG = "POST";
    public const string CONTENT_TYPE_TAG = "Content-Type";
    public const string JSON_UTF8_TAG = "application/json;charset=utf-8";
    public const string SIGNATURE_CLIENT_ID_TAG = "client-id";
    public const string SIGNATURE_TAG = "sign";

    // JSON body keys
    public const string NOW_TAG = "timestamp";
    public const string APPID_TAG = "appId";
    public const string TICKET_TAG = "ticket";
    public const string CLIENT_USER_ID_TAG = "clientUserId";
    public const string BUSINESS_APP_ID_TAG = "businessAppId";
    public const string DEVICE_SN_TAG = "deviceSn";
    public const string SN_TAG = "sn";
    public const string USER_NAME_TAG = "name";
    public const string USER_AVATAR_TAG = "avatar";
    public const string USER_GENDER_TAG = "gender";
    public const string USER_PHONE_TAG = "phone";
    public const string GAME_ID_TAG = "gameId";

    // keys signed for the game list (a GET, signed over these instead of a body)
    public const string CLIENT_ID_KEY = "clientId";
    public const string API_VERSION_TAG = "version";
    public const string API_VERSION = "1.0";

    // the app's own ids, kept out of the source like the keys in CloudGameApi
    public const string APP_ID = "<APP_ID>";
    public const string TICKET = "<APP_TICKET>";

    // client user id: department name plus a login state tag
    public const string NULL_STRING = "null";
    public const string USER_LOGIN_TAG = "_login";
    public const string USER_NOT_LOGIN_TAG = "_notlogin";

    // game list filter
    public const string PROVIDER_DER = "der";
    public const string PROVIDER_4399 = "4399";
    public const string PROVIDER_WEB = "web";
    public const string GAME_LIST_ENABLE_STATUS = "enable";

    // log masking of user ids in URLs (the prefix is one character)
    public const string USER_ID_TAG = "userId=";
    public const string USER_ID_TAG_PREFIX = "/";

    // log and error texts
    public const string POST_PREFIX = "CloudGameApi: ";
    public const string DEPARTMENT_IS_NOT_SELECTED = "Department is not selected";
    public const string GET_GAME_LIST_SUCCESS = "GetGames success";
    public const string GET_GAME_INFO_SUCCESS = "GetGameInfo: result=";
    public const string GET_GAME_INFO_FAILED = "GetGameInfo failed: ";
}
