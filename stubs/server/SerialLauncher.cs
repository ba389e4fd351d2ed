// Stand-in for launcher.exe, the cabinet's Windows program that starts, continues and stops the
// game when the serial board asks (SerialPortModuleController.RunLauncher). Not the real thing: a
// tiny script that only records the arguments of each call.
using System;
using System.IO;

namespace StubServer
{
    public static class SerialLauncher
    {
        public const string FileName = "launcher.exe";
        public const string LogName = "launcher.log";

        const string Script = "#!/bin/sh\n"
            + "# Stand-in for launcher.exe (the cabinet's game launcher): not the real thing.\n"
            + "# Each call's arguments become one line of launcher.log beside this script.\n"
            + "echo \"$*\" >> \"$(dirname \"$0\")/" + LogName + "\"\n";

        /// <summary>
        /// Puts the script where the program starts launcher.exe from (its working folder).
        /// </summary>
        public static void Install(string folder)
        {
            string path = Path.Combine(folder, FileName);
            File.WriteAllText(path, Script);
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute | UnixFileMode.GroupRead | UnixFileMode.GroupExecute | UnixFileMode.OtherRead | UnixFileMode.OtherExecute);
        }

        /// <summary>The arguments of each call so far, oldest first.</summary>
        public static string[] Calls(string folder)
        {
            string path = Path.Combine(folder, LogName);
            return File.Exists(path) ? File.ReadAllLines(path) : Array.Empty<string>();
        }
    }
}
