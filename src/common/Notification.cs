/*
 * Carries one message to observers: an action key, a payload, a status code, stored caller data
 * and a client id.
 */
namespace common
{
    public class Notification
    {
        public const string SERIAL_PORT_RECEIVE_DATA = "SERIAL_PORT_RECEIVE_DATA";
        public object mdata;
        public string maction;
        public int mstatus; //errorcode
        public object bodyData;
        public int mclientId;
    }
}
