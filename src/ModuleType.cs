/// <summary>
/// Module numbers that VoTransfer compares against a message key divided by 100.
/// </summary>
public class ModuleType
{
    public const int MODULE_USER = 10;
    public const int MODULE_SERVER = 11;
    public const int MODULE_CLIENT = 90;
}
