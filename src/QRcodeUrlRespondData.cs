/// <summary>
/// Response holder for ticket, expiry seconds, url, phone and cloud values.
/// </summary>
class QRcodeUrlRespondData
{
    public string ticket;
    public int expire_seconds;
    public string url;
    public string phone;
    public string cloud;
}
