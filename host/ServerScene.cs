using System.IO;
using StubServer;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The game server's part of the lobby scene: the HttpRequest behaviour, and for a run the
    /// stand-in server (stubs/server/GameServer) on loopback with the PortConfig setting ServerUrl
    /// pointing at it.
    /// </summary>
    public static class ServerScene
    {
        /// <summary>The stand-in of this runtime folder (a new runtime folder starts with empty books).</summary>
        public static GameServer Server { get; private set; }

        /// <summary>
        /// filesFolder: the folder whose files the FTP host takes in; the program reads the saves
        /// back over HTTP from the update host (CheckUpdate.BaseURL), so a run passes its folder.
        /// </summary>
        public static void Build(GameObject root, string filesFolder = null)
        {
            string folder = Path.Combine(Engine.RuntimeFolder, "server");
            if (Server == null || Server.Root != Path.GetFullPath(folder))
            {
                Server?.Dispose();
                Server = new GameServer(folder, filesFolder).Start();
            }
            PortConfig config = CommonModel.Instance.ReadPortConfig();
            config.ServerUrl = Server.BaseUrl;
            CommonModel.Instance.WritePortConfig(config);
            root.AddComponent<HttpRequest>();
        }
    }
}
