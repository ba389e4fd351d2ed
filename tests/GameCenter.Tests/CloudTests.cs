using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using StubServer;
using UnityEngine;
using Xunit;

namespace GameCenter.Tests
{
    public class CloudTests : IDisposable
    {
        readonly CloudApi api;
        readonly string folder;

        /// <summary>The lobby with its cloud objects and the stand-in cloud API, before the first frame.</summary>
        public CloudTests()
        {
            folder = Runtime.Start();
            // GameIconCache keeps GameRes in statics that a new process would not have (needs/cloud.txt).
            typeof(GameIconCache).GetField("gameResPath", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            // Until the scene builder holds them (needs/cloud.txt), the same line here.
            if (CloudGameApi.I == null) Host.CloudScene.Build(GameObject.Find("GameCenter"));
            api = Host.CloudScene.Server;
        }

        public void Dispose()
        {
            File.WriteAllText(Path.Combine(folder, "exit"), "");
        }

        /// <summary>Steps the loop until the condition holds, within real seconds (replies come in real time).</summary>
        static bool Until(Func<bool> condition, float seconds = 15)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds) return false;
                Engine.Step(0.02f);
                Thread.Sleep(1);
            }
            return true;
        }

        static CloudData Data { get { return CloudGameModel.GetInstance().cloudData; } }

        static int[] CloudIds()
        {
            return CloudGameModel.GetInstance().cloudGameSettings.Select(g => g.id).OrderBy(i => i).ToArray();
        }

        static Texture2D Image(string file)
        {
            var texture = new Texture2D(2, 2);
            texture.LoadImage(File.ReadAllBytes(Path.Combine(GameIconCache.GameRes, file)));
            return texture;
        }

        [Fact]
        public void ServersCloudFlagListsTheKeptGamesAndOffClearsThem()
        {
            // The program's start asks for the QR code (E1); until the scene holds them, the same lines here.
            if (HttpRequest.Instance == null) Host.ServerScene.Build(GameObject.Find("GameCenter"));
            if (SSERequest.Instance == null) new GameObject("SSE").AddComponent<SSERequest>();
            Host.ServerScene.Server.Cloud = CommonModel.NormalState;
            Assert.True(Until(() => CloudIds().Length > 0));
            // 2004 (another provider), 2005 (disabled) and 2006 (no paas data) are left out.
            Assert.Equal(new[] { 2001, 2002, 2003 }, CloudIds());
            Assert.True(CommonModel.Instance.IsCloudGame(2002));
            Assert.False(CommonModel.Instance.IsCloudGame(2004));
            CloudGameModel.GetInstance().SetCloudGameEnabled(false);
            Assert.Empty(CloudIds());
        }

        [Fact]
        public void IconsAreSavedAtBothSizesAndTheExtractorReportsProgress()
        {
            CloudGameModel.GetInstance().SetCloudGameEnabled(true);
            Assert.True(Until(() => CloudGameModel.GetInstance().ProgressMessage == aa.a.fa()));
            var small = Image(string.Format(aa.a.dp(), 2001));
            var wide = Image(string.Format(aa.a.dz(), 2001));
            Assert.Equal((384, 218), (small.width, small.height));
            Assert.Equal((885, 490), (wide.width, wide.height));
        }

        [Fact]
        public void DepartmentRegistersAndBindsTheDeviceThenAUserGetsItsToken()
        {
            CloudGameModel.GetInstance().SetCloudGameEnabled(true);
            Assert.True(Until(() => !string.IsNullOrEmpty(Data.cloudappinstancecode)));
            Assert.Equal(CloudApi.DepartmentTitle, Data.DepartmentName);
            Assert.True(Until(() => api.Requests.Contains("POST /api/device/bind")));
            Assert.True(Until(() => api.Bound == 1));

            CloudGameModel.GetInstance().RequestSetOpenId("open-1");
            Assert.True(Until(() => !string.IsNullOrEmpty(Data.cloudidentitytoken)));
            Assert.NotEqual(0, Data.UserId);

            CloudGameApi.I.SetFavGame(2003);
            Assert.True(Until(() => api.Favourites.Contains(2003)));
            Assert.DoesNotContain("POST /api/device/unbind", api.Requests);
        }

        [Fact]
        public void ARefusedBindUnbinds()
        {
            api.BindRefused = true;
            CloudGameModel.GetInstance().SetCloudGameEnabled(true);
            Assert.True(Until(() => api.Requests.Contains("POST /api/device/unbind")));
        }

        [Fact]
        public void GameInfoAsksWithTheDeviceSerialAndTheGameId()
        {
            CloudGameModel.GetInstance().SetCloudGameEnabled(true);
            Assert.True(Until(() => !string.IsNullOrEmpty(Data.DepartmentId)));
            CloudGameApi.I.GetGameImage(2002);
            string sn = CloudApi.Base64(CloudApi.DepartmentId.ToString());
            Assert.True(Until(() => api.Requests.Contains("GET /api/game/gameInfo?deviceSn=" + sn + "&gameId=2002")));
        }

        [Fact]
        public void CloudOnlyObjectsShowWhileTheCurrentGameIsACloudGame()
        {
            CloudGameModel.GetInstance().SetCloudGameEnabled(true);
            Assert.True(Until(() => CloudIds().Length > 0));
            var holder = new GameObject("overlay");
            holder.SetActive(false);
            var only = holder.AddComponent<CloudGameOnly>();
            var part = new GameObject("cloud part");
            only.gameObjects = new[] { part };

            CommonModel.Instance.SetGameSetting(CloudGameModel.GetInstance().cloudGameSettings[0]);
            holder.SetActive(true);
            Assert.True(part.activeSelf);
            holder.SetActive(false);
            CommonModel.Instance.SetGameSetting(new lo.GameSetting { id = 1001 });
            holder.SetActive(true);
            Assert.False(part.activeSelf);
        }
    }
}
