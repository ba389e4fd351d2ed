/// <summary>
/// User profile fields, carried as the user member of PushRespondData.
/// </summary>
public class UserInfo
{
    public string headimgurl;
    public string nickname;
    public string openid;
    public int saveTime;
}
