using common;
using proto;
using UnityEngine;

namespace model.login
{
    /// <summary>
    /// The socket login: whether the socket is up, the role the server answered the login with,
    /// the last error code, and the phone number the licence panel signs in with.
    /// </summary>
    public class LoginModel : ModelBase
    {
        private const string PHONE_KEY = "LoginModel.phoneNumber";

        private static LoginModel _ins;

        public static LoginModel instance()
        {
            if (_ins == null)
            {
                _ins = new LoginModel();
            }
            return _ins;
        }

        /// <summary>
        /// Kept in PlayerPrefs, so the licence panel finds it filled in next time.
        /// </summary>
        public string phoneNumber
        {
            get { return PlayerPrefs.GetString(PHONE_KEY, ""); }
            set
            {
                PlayerPrefs.SetString(PHONE_KEY, value);
                PlayerPrefs.Save();
            }
        }

        public bool connected { get; private set; }

        /// <summary>
        /// The logged-in role, null until a login reply; the id the reply carried with it.
        /// </summary>
        public p_role_info roleInfo { get; private set; }
        public uint loginId { get; private set; }

        /// <summary>
        /// The error code of the last refused request or the server's last error message, 0 for none.
        /// </summary>
        public int errorCode { get; private set; }

        /// <summary>
        /// Up: SOCKET_CONNECTED. Down: SOCKET_DISCONNECTE when it was up, SOCKET_UN_CONNECTE when a
        /// connect failed.
        /// </summary>
        public void SetConnected(bool value)
        {
            bool was = connected;
            connected = value;
            if (value)
            {
                Event(ModelMessageType.SOCKET_CONNECTED);
            }
            else if (was)
            {
                Event(ModelMessageType.SOCKET_DISCONNECTE);
            }
            else
            {
                Event(ModelMessageType.SOCKET_UN_CONNECTE);
            }
        }

        /// <summary>
        /// A login reply: the role and id it carries; LOGIN.
        /// </summary>
        public void SetLogin(p_role_info info, uint id)
        {
            roleInfo = info;
            loginId = id;
            errorCode = 0;
            Event(ModelMessageType.LOGIN);
        }

        /// <summary>
        /// A later reply with the role's info: USER_INFO_UPDATE.
        /// </summary>
        public void SetRoleInfo(p_role_info info)
        {
            roleInfo = info;
            Event(ModelMessageType.USER_INFO_UPDATE);
        }

        public void SetError(int code)
        {
            errorCode = code;
        }
    }
}
