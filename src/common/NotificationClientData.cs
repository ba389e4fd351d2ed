namespace common
{
    /// <summary>
    /// Caller data kept until its reply arrives, with the client id it was stored under.
    /// </summary>
    public class NotificationClientData
    {
        public object data {get; private set;}
        public int clientId {get; private set;}
        public NotificationClientData (object data, int clientId)
        {
            this.data = data;
            this.clientId = clientId;
        }
    }
}
