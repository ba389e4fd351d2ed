/// <summary>
/// Plain field holder for a response with an int state and string isOpen.
/// </summary>
public class AdultVerifyRespondData
{
    public int state;
    public string isOpen;
}
