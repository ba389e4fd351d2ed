using UnityEngine;

namespace Host
{
    /// <summary>
    /// The serial area's part of the lobby: the top-up relay's port behaviour, and the stand-in for
    /// launcher.exe in the program's working folder (where the board's start/continue/stop calls
    /// look for it).
    /// </summary>
    public static class SerialScene
    {
        public static void Build()
        {
            new GameObject("ChargeSerialPort").AddComponent<ChargeSerialPort>();
            StubServer.SerialLauncher.Install(System.IO.Directory.GetCurrentDirectory());
        }
    }
}
