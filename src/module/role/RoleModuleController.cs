using System.Collections.Generic;
using common;
using model.login;
using proto;
using UnityEngine;

namespace module.role
{
    /// <summary>
    /// Called back with the players a search found; an empty list when the search failed.
    /// </summary>
    public delegate void SearchPlayersHandler(List<p_player> players);

    /// <summary>
    /// The role over the socket: its info by role id (1003, into LoginModel) and the player
    /// search (9001, answered to the caller that asked).
    /// </summary>
    public class RoleModuleController : ModuleBase
    {
        private static RoleModuleController sInstance;

        public RoleModuleController() : base(ModuleType.MODULE_USER)
        {
        }

        public static RoleModuleController Instance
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
                sInstance = new RoleModuleController();
            }
        }

        protected override void OnInit()
        {
            NotificationManager.GetInstance().AddSocketObserver(1003, OnRoleInfo);
            NotificationManager.GetInstance().AddSocketObserver(9001, OnSearchPlayers);
        }

        public void RequestRoleInfo(uint roleId, uint id)
        {
            NotificationManager.GetInstance().sendSocketNotification(1003, new m_1003_tos { role_id = roleId, id = id });
        }

        /// <summary>
        /// The handler travels with the request as its caller data and comes back with the reply.
        /// </summary>
        public void SearchPlayers(string nick, uint clientType, SearchPlayersHandler handler)
        {
            NotificationManager.GetInstance().sendSocketNotification(9001, new m_9001_tos { search_nick = nick, client_type = clientType }, handler);
        }

        private void OnRoleInfo(Notification note)
        {
            var toc = note.mdata as m_1003_toc;
            if (note.mstatus != 0 || toc == null)
            {
                LoginModel.instance().SetError(note.mstatus);
                Debug.LogError(note.maction + ": " + note.mstatus + " " + ErrorCodeUtil.GetErrorCode(note.mstatus));
                return;
            }
            LoginModel.instance().SetRoleInfo(toc.info);
        }

        /// <summary>
        /// A non-zero result in the reply is a failed search, with its reason in error_info.
        /// </summary>
        private void OnSearchPlayers(Notification note)
        {
            var toc = note.mdata as m_9001_toc;
            var players = new List<p_player>();
            if (note.mstatus != 0 || toc == null || toc.result != 0)
            {
                string reason = toc != null && toc.error_info != null ? System.Text.Encoding.UTF8.GetString(toc.error_info) : ErrorCodeUtil.GetErrorCode(note.mstatus);
                Debug.LogError(note.maction + ": " + reason);
            }
            else
            {
                players.AddRange(toc.player_list);
            }
            var handler = note.bodyData as SearchPlayersHandler;
            if (handler != null)
            {
                handler(players);
            }
        }
    }
}
