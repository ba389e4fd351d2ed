using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using common;
using model.login;
using module.login;
using module.role;
using proto;
using StubServer;
using UnityEngine;
using Xunit;

namespace GameCenter.Tests
{
    public class SocketTests : IDisposable
    {
        /// <summary>
        /// Starts listening when the test instance is created, before any test code runs.
        /// </summary>
        readonly SocketServer server = new SocketServer().Start();

        public void Dispose()
        {
            server.Dispose();
        }

        class Pump : MonoBehaviour
        {
            /// <summary>
            /// The socket connection is advanced once per frame. The tests' waits step frames so
            /// that this runs.
            /// </summary>
            void Update() { SocketConnection.GetInstance().update(); }
        }

        /// <summary>
        /// The lobby, then the start-up calls that AppRoot and Scenes.cs make too (LayerManager.Init
        /// among them; repeating them is harmless), and the connect to the stand-in server.
        /// </summary>
        static void Start(SocketServer server)
        {
            Runtime.Start();
            Host.SocketScene.Register();
            LayerManager.GetInstance().Init(1920, 1080);
            ProtoMeditor.register(new VoTransfer());
            ModuleInitor.Init();
            SocketLoadingProxy.GetInstance().SetAdapter(LoadingProxy.getInstance());
            new GameObject("socket pump").AddComponent<Pump>();
            SocketConnection.GetInstance().Connect(server.Host, server.Port);
            // A connect that fails within 5 real seconds fails the test right here.
            Assert.True(Until(() => LoginModel.instance().connected));
        }

        /// <summary>Steps the loop while the socket works in real time; bounded.</summary>
        static bool Until(Func<bool> condition, double realSeconds = 5)
        {
            // Defaults to 5 real seconds and returns false on timeout. Callers assert on the
            // result.
            return Runtime.UntilReal(condition, realSeconds);
        }

        static bool SpinnerShown()
        {
            // Counts only views active in the hierarchy, so a hidden spinner is not counted as
            // shown.
            return UnityEngine.Object.FindObjectsOfType<LoadingView>().Any(v => v.gameObject.activeInHierarchy);
        }

        static bool DisconnectShown()
        {
            return UnityEngine.Object.FindObjectsOfType<DisconnectView>().Any(v => v.isActiveAndEnabled);
        }

        [Fact]
        public void LoginPutsTheRoleIntoTheModel()
        {
            server.AddRole("code-7", 7, "Tom", 100, 5);
            Start(server);
            LoginModuleController.Instance.Login("code-7", 3);
            Assert.True(Until(() => LoginModel.instance().roleInfo != null));
            var role = LoginModel.instance().roleInfo;
            // The AddRole arguments map, in order, to role id, nick name, gold and diamond.
            Assert.Equal((7u, "Tom", 100u, 5u), (role.role_id, role.nick_name, role.gold, role.diamond));
            Assert.Equal(3u, LoginModel.instance().loginId);
        }

        [Fact]
        public void SearchAnswersTheCallerWithThePlayersFound()
        {
            server.AddRole("a", 1, "Tom");
            server.AddRole("b", 2, "Tomas");
            server.AddRole("c", 3, "Ann");
            Start(server);
            List<p_player> found = null;
            RoleModuleController.Instance.SearchPlayers("Tom", 1, players => found = players);
            Assert.True(Until(() => found != null));
            // "Tom" matches Tom and Tomas but not Ann. The names are sorted first because the
            // reply order is not fixed.
            Assert.Equal(new[] { "Tom", "Tomas" }, found.Select(p => p.game_nick).OrderBy(n => n));
        }

        [Fact]
        public void SpinnerShowsWhileARequestWaitsAndClearsOnItsReply()
        {
            server.AddRole("code-7", 7, "Tom");
            Start(server);
            // Holds replies back, so the spinner is still up 0.2 s after the login is sent.
            server.ReplyDelay = 1;
            LoginModuleController.Instance.Login("code-7", 3);
            Engine.Run(0.2f);
            Assert.True(SpinnerShown());
            Assert.True(Until(() => LoginModel.instance().roleInfo != null));
            Assert.False(SpinnerShown());
        }

        [Fact]
        public void SpinnerGivesUpOnARequestThatTimesOut()
        {
            server.AddRole("code-7", 7, "Tom");
            Start(server);
            // Builds the panels where the timeout text is shown.
            Host.PanelScene.Build();
            server.ReplyDelay = 3;
            LoginModuleController.Instance.Login("code-7", 3);
            Engine.Run(0.2f);
            Assert.True(SpinnerShown());
            // 10 s of game time passes the spinner's timeout before the delayed reply arrives. The
            // timeout text is then shown.
            Engine.Run(10f);
            Assert.False(SpinnerShown());
            Assert.Contains(Host.Scenes.Show(), text => text.EndsWith(aa.StringConst.LOADING_TIMEOUT));
        }

        [Fact]
        public void HttpTimeoutCommandClosesTheSpinner()
        {
            Runtime.Start();
            Host.SocketScene.Register();
            var view = LoadingView.createLoadingView();
            view.tryShowLoading("request");
            Assert.True(SpinnerShown());
            // The HTTP timeout notification also hides the spinner.
            view.tryHidLoading(Notification_OfNotifiticationName.DO_NETWORK_GUANBI_HTTP_TIMEOUT);
            Assert.False(SpinnerShown());
        }

        [Fact]
        public void ErrorRepliesLeaveTheStreamInStep()
        {
            server.AddRole("code-7", 7, "Tom");
            Start(server);
            // An error reply with a body, then one without (unknown code), then a good login.
            server.Push(1001, ErrorCodeType.INTERNAL_ERROR, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13 });
            LoginModuleController.Instance.Login("no such code", 3);
            // An unknown code gets a body-less error. roleInfo stays null.
            Assert.True(Until(() => LoginModel.instance().errorCode == ErrorCodeType.VERIFY_ERROR));
            Assert.Null(LoginModel.instance().roleInfo);
            LoginModuleController.Instance.Login("code-7", 3);
            Assert.True(Until(() => LoginModel.instance().roleInfo != null));
            Assert.Equal("Tom", LoginModel.instance().roleInfo.nick_name);
        }

        [Fact]
        public void DroppedConnectionIsReportedAndCanBeMadeAgain()
        {
            server.AddRole("code-7", 7, "Tom");
            Start(server);
            server.ReplyDelay = 1;
            LoginModuleController.Instance.Login("code-7", 3);
            Engine.Run(0.2f);
            // Drops the connection while the login reply is still held back.
            server.DropClients();
            Assert.True(Until(() => !LoginModel.instance().connected));
            // The spinner is cleared and the disconnect view is shown instead.
            Assert.False(SpinnerShown());
            Assert.True(DisconnectShown());
            server.ReplyDelay = 0;
            // Reconnection is made by hand. The disconnect view goes away once the model reports a
            // connection.
            SocketConnection.GetInstance().Connect(server.Host, server.Port);
            Assert.True(Until(() => LoginModel.instance().connected));
            Assert.False(DisconnectShown());
            LoginModuleController.Instance.Login("code-7", 3);
            Assert.True(Until(() => LoginModel.instance().roleInfo != null));
        }
    }
}
