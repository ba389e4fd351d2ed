namespace common
{
    /// <summary>
    /// Caller data kept until its reply arrives. flag holds the client id it was stored under.
    /// </summary>
    public class NotificationClientData
    {
        public object data {get; private set;}
        public int flag {get; private set;}
        public NotificationClientData (object data, int flag)
        {
            this.data = data;
            this.flag = flag;
        }
    }
}
