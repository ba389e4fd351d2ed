using common;
using model.login;
using proto;
using UnityEngine;

namespace module.login
{
    /// <summary>
    /// Login over the socket: the connection's state, the three logins (1001 by code, 1002 by
    /// machine, 1004 by code again), the heartbeat (1098) and the server's error message (1099).
    /// Replies land in LoginModel.
    /// </summary>
    public class LoginModuleController : ModuleBase
    {
        private static LoginModuleController sInstance;

        public LoginModuleController() : base(ModuleType.MODULE_USER)
        {
        }

        public static LoginModuleController Instance
        {
            get { return sInstance; }
        }

        /// <summary>
        /// Registers the module once; later calls keep the first.
        /// </summary>
        public static void Initial()
        {
            if (sInstance == null)
            {
                sInstance = new LoginModuleController();
            }
        }

        protected override void OnInit()
        {
            ErrorCodeUtil.LoadErrorCodeMaps();
            SocketConnection.GetInstance().onConnect = OnConnect;
            NotificationManager.GetInstance().AddSocketObserver(1001, OnLogin);
            NotificationManager.GetInstance().AddSocketObserver(1002, OnLogin);
            NotificationManager.GetInstance().AddSocketObserver(1004, OnLogin);
            NotificationManager.GetInstance().AddSocketObserver(1099, OnServerError);
        }

        public void Login(string code, uint machineId)
        {
            NotificationManager.GetInstance().sendSocketNotification(1001, new m_1001_tos { code = code, machine_id = machineId });
        }

        public void LoginByMachine(string machineCode, string machineNum)
        {
            NotificationManager.GetInstance().sendSocketNotification(1002, new m_1002_tos { machine_code = machineCode, machine_num = machineNum });
        }

        /// <summary>
        /// 1004 carries what 1001 does and is answered the same way.
        /// </summary>
        public void Relogin(string code, uint machineId)
        {
            NotificationManager.GetInstance().sendSocketNotification(1004, new m_1004_tos { code = code, machine_id = machineId });
        }

        /// <summary>
        /// An empty message; its reply only clears the loading indicator.
        /// </summary>
        public void Heartbeat()
        {
            NotificationManager.GetInstance().sendSocketNotification(1098, new m_1098_tos());
        }

        /// <summary>
        /// A dropped connection shows the disconnect view; a new one hides it.
        /// </summary>
        private void OnConnect(bool connected)
        {
            if (connected)
            {
                DisconnectView.hideDisconnect();
            }
            else if (LoginModel.instance().connected)
            {
                DisconnectView.showDisconnect();
            }
            LoginModel.instance().SetConnected(connected);
        }

        /// <summary>
        /// The replies to 1001, 1002 and 1004 all carry the role info and an id. A refused login
        /// (error code in the header) leaves the role as it was.
        /// </summary>
        private void OnLogin(Notification note)
        {
            if (note.mstatus != 0 || note.mdata == null)
            {
                Refused(note.maction, note.mstatus);
                return;
            }
            if (note.mdata is m_1001_toc)
            {
                var toc = (m_1001_toc)note.mdata;
                LoginModel.instance().SetLogin(toc.info, toc.id);
            }
            else if (note.mdata is m_1002_toc)
            {
                var toc = (m_1002_toc)note.mdata;
                LoginModel.instance().SetLogin(toc.info, toc.id);
            }
            else if (note.mdata is m_1004_toc)
            {
                var toc = (m_1004_toc)note.mdata;
                LoginModel.instance().SetLogin(toc.info, toc.id);
            }
        }

        private void OnServerError(Notification note)
        {
            var toc = note.mdata as m_1099_toc;
            Refused(note.maction, toc != null ? (int)toc.error_code : note.mstatus);
        }

        private void Refused(string msgId, int code)
        {
            LoginModel.instance().SetError(code);
            Debug.LogError(msgId + ": " + code + " " + ErrorCodeUtil.GetErrorCode(code));
        }
    }
}
