/// <summary>
/// Response holder for an error code and a remaining time value.
/// </summary>
public class CostTimeRespondData
{
    public int errorCode;
    public int remainsTime;
}
