/// <summary>
/// Push message that SSERequest parses, filters by state and forwards with user info.
/// </summary>
public class PushRespondData
{
    public string state;
    public int saveTime;
    public long? time;
    public UserInfo user;
}
