/// <summary>
/// Command names that the loading view is given besides the request names.
/// </summary>
public class Notification_OfNotifiticationName
{
    /// <summary>
    /// A hide command that keeps the loading view up: LoadingView.tryHidLoading shows it again.
    /// </summary>
    public const string DO_NETWORK_GUANBI_HTTP_TIMEOUT = "DO_NETWORK_GUANBI_HTTP_TIMEOUT";
}
