/// <summary>
/// The licence's activation state; nothing here activates it, so the machine stays on trial.
/// </summary>
public class Activation
{
    public enum ActivationType
    {
        ACT_TYPE_TRIAL = 0,
    }
}
