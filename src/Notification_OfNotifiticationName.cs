/// <summary>
/// Command names that the loading view is given besides the request names.
/// </summary>
public class Notification_OfNotifiticationName
{
    /// <summary>
    /// A hide command that closes the loading view: LoadingView.tryHidLoading hides it without the timeout tip.
    /// </summary>
    public const string DO_NETWORK_GUANBI_HTTP_TIMEOUT = "DO_NETWORK_GUANBI_HTTP_TIMEOUT";
}
