/// <summary>
/// Response holder pairing an error code with machine id, open id and game time.
/// </summary>
public class BuyTimeRespondData
{
    public int errorCode;
    public string machineId;
    public string openId;
    public int gameTime;
}
