/// <summary>
/// Streaming details per game; game is trimmed into the paas game id.
/// </summary>
public class PaasInfo
{
    public string provider { get; set; }

    public string game { get; set; }

    public string queue { get; set; }

    public string queueType { get; set; }

    public int license { get; set; }
}
