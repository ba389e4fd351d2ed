using System;
using System.IO;
using StubServer;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The update area's part of the lobby scene: the behaviours Unity's scene holds (guard,
    /// self-update, new-game download, USB install on its own object, double-Escape exit), and the
    /// install folder they work in (the runtime folder): the lobby's executable, the updater
    /// helper / guard, the unzip tool and the installer (stand-in scripts from stubs/UpdateTools),
    /// the media folder, the file list a build ships, and a documents folder of its own.
    /// </summary>
    public static class UpdateScene
    {
        public static void Build(GameObject root)
        {
            Install(Directory.GetCurrentDirectory());
            root.AddComponent<CheckUpdate>();
            root.AddComponent<CheckUpdateNewGame>();
            root.AddComponent<GameExit>();
            // These two destroy their own objects (the guard when the updater closes it, the USB
            // install when it is done).
            new GameObject("ProcessGuard").AddComponent<ProcessGuard>().transform.SetParent(root.transform, false);
            new GameObject("UsbUpdateGame").AddComponent<UsbUpdateGame>().transform.SetParent(root.transform, false);
        }

        /// <summary>
        /// For a run: the update file host on loopback serving the folder, and the UpdateUrl setting
        /// pointing at it.
        /// </summary>
        public static UpdateServer Serve(string folder)
        {
            var server = new UpdateServer(folder).Start();
            var config = CommonModel.Instance.ReadPortConfig();
            config.UpdateUrl = server.Url;
            CommonModel.Instance.WritePortConfig(config);
            return server;
        }

        static void Install(string folder)
        {
            // Environment's documents folder (the update's download folder) under the runtime folder.
            var documents = Directory.CreateDirectory(Path.Combine(folder, "Documents")).FullName;
            var config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            if (!string.IsNullOrEmpty(config))
                File.WriteAllText(Path.Combine(Directory.CreateDirectory(config).FullName, "user-dirs.dirs"), "XDG_DOCUMENTS_DIR=\"" + documents + "\"\n");

            Tool("lobby.sh", Path.Combine(folder, Application.productName + ".exe"));
            Tool("lobby.sh", Path.Combine(folder, Application.productName + aa.a.fs()));
            Tool("helper.sh", Path.Combine(folder, aa.a.om()));
            Tool("unzip-tool.sh", Path.Combine(folder, aa.a.fj()));
            Tool("installer.sh", Path.Combine(folder, aa.a.ty()));

            // The guard and the USB unzip tool are looked for beside the running executable: the
            // host's own build gets them; a shared dotnet (the tests' host) is left alone.
            var exe = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            if (Path.GetFileNameWithoutExtension(exe) != "dotnet")
            {
                Tool("helper.sh", Path.Combine(Path.GetDirectoryName(exe), aa.a.om()));
                Tool("unzip-tool.sh", Path.Combine(Path.GetDirectoryName(exe), aa.a.fj()));
            }

            // The lobby's media folder, where USB installs copy the games' covers and videos.
            Directory.CreateDirectory(Path.Combine(folder, aa.a.jx()));

            var list = Path.Combine(Application.streamingAssetsPath, AppLanguageDefine.g_updatefile_list_json);
            if (!File.Exists(list)) File.WriteAllText(list, "[]");
        }

        static void Tool(string script, string target)
        {
            File.Copy(Path.Combine(ToolsFolder, script), target, true);
            File.SetUnixFileMode(target, File.GetUnixFileMode(target) | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
        }

        /// <summary>stubs/UpdateTools, copied beside the host.</summary>
        static string ToolsFolder
        {
            get { return Path.Combine(AppContext.BaseDirectory, "UpdateTools"); }
        }
    }
}
