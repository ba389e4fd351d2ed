/// <summary>
/// One save entry linking an openId and gameId to a save name.
/// </summary>
public class UserSaveGameData
{
    public string openId;
    public string gameId;
    public string saveName;
}
