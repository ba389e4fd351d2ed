/// <summary>
/// Shared response fields status, msg and ok, inherited by GetUserSaveGamesRespond.
/// </summary>
public class BaseRespondData
{
    public int status;
    public string msg;
    public string ok;
}
