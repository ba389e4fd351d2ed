using System.IO;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The cloud-game part of the lobby scene: the CloudGameApi and CloudGameManager behaviours, the
    /// settings that point the cloud API at the stand-in, and the cloud client and extractor that the
    /// install folder holds, as stand-in scripts under the names the program asks for.
    /// </summary>
    public static class CloudScene
    {
        /// <summary>The cloud client (VirtualDrvFile): writes its arguments to "&lt;its path&gt;.args",
        /// then runs until a file named "exit" appears beside it.</summary>
        public const string StandInClient = "#!/bin/sh\n# Stand-in for the cloud game client (VirtualDrvFile); not the client.\nprintf '%s\\n' \"$@\" > \"$0.args\"\ncd \"$(dirname \"$0\")\"\nrm -f exit\ni=0\nwhile [ ! -f exit ] && [ $i -lt 6000 ]; do sleep 0.1; i=$((i+1)); done\n";

        /// <summary>The stand-in cloud API of this runtime folder (a new runtime folder starts with empty books).</summary>
        public static StubServer.CloudApi Server { get; private set; }
        static string serverFolder;

        public static void Build(GameObject root)
        {
            root.AddComponent<CloudGameApi>();
            root.AddComponent<CloudGameManager>();

            if (Server == null || serverFolder != Engine.RuntimeFolder)
            {
                Server?.Dispose();
                Server = new StubServer.CloudApi().Start();
                serverFolder = Engine.RuntimeFolder;
            }
            PortConfig config = CommonModel.Instance.ReadPortConfig();
            config.CloudApiUrl = Server.Url;
            if (string.IsNullOrEmpty(config.GameRes)) config.GameRes = Path.Combine(Engine.RuntimeFolder, "GameRes");
            CommonModel.Instance.WritePortConfig(config);

            Script(CloudGameModel.GetInstance().VirtualDrvFile, StandInClient);
            // The install folder: the lobby's own executable (a marker here) beside the extractor,
            // which prints one line of the form the program reads as progress (the stand-in's
            // hidden strings make that form) and exits 0.
            string install = Directory.GetCurrentDirectory();
            File.WriteAllText(Path.Combine(install, Application.productName + aa.a.fs()), "# stand-in marker: the lobby's executable\n");
            Script(Path.Combine(install, aa.a.ep()), "#!/bin/sh\n# Stand-in for the game update extractor; not the extractor.\nsleep 0.3\necho '" + aa.a.ex() + " " + aa.a.ey() + "'\n");
        }

        static void Script(string path, string text)
        {
            path = Path.GetFullPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        }
    }
}
