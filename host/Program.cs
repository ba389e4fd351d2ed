using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Builds the scene, runs the player loop in real time and takes typed lines on stdin:
    /// key KEYCODE, click PATH, axis NAME VALUE, wait SECONDS, show, quit.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var scene = args.Length > 0 ? args[0] : Scenes.Lobby;
            Scenes.Start(Path.Combine(AppContext.BaseDirectory, "runtime"), scene);
            UpdateScene.Serve(Path.Combine(AppContext.BaseDirectory, "runtime", "update-site"));
            // A run shows the cloud games too: the stand-in server's cloud switch is on.
            if (ServerScene.Server != null) ServerScene.Server.Cloud = CommonModel.NormalState;
            var lines = new Queue<string>();
            bool ended = false;
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lock (lines) lines.Enqueue(line);
                lock (lines) ended = true;
            }) { IsBackground = true };
            reader.Start();

            var clock = Stopwatch.StartNew();
            double last = 0;
            float resumeAt = 0;
            while (!Engine.QuitRequested)
            {
                while (Time.unscaledTime >= resumeAt && !Engine.QuitRequested)
                {
                    string line = null;
                    lock (lines)
                    {
                        if (lines.Count > 0) line = lines.Dequeue();
                        else if (ended) Application.Quit();
                    }
                    if (line == null) break;
                    resumeAt = Time.unscaledTime + Commands.Run(line);
                }
                Thread.Sleep(15);
                var now = clock.Elapsed.TotalSeconds;
                Engine.Step((float)Math.Min(now - last, 0.1));
                last = now;
            }
            return 0;
        }
    }

    /// <summary>The typed lines, shared by the host's loop and the tests.</summary>
    public static class Commands
    {
        /// <summary>Runs one line; answers the seconds to wait before the next.</summary>
        public static float Run(string line)
        {
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return 0;
            switch (parts[0])
            {
                case "key":
                    Input.QueueKey((KeyCode)Enum.Parse(typeof(KeyCode), parts[1], true));
                    return 0;
                case "axis":
                    Input.SetAxis(parts[1], float.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture));
                    return 0;
                case "click":
                    Scenes.Click(line.Trim().Substring(6).Trim());
                    return 0;
                case "wait":
                    return float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture);
                case "show":
                    foreach (var text in Scenes.Show()) Console.WriteLine("[show] " + text);
                    return 0;
                case "quit":
                    Application.Quit();
                    return 0;
                default:
                    Console.WriteLine("[host] unknown command: " + line);
                    return 0;
            }
        }
    }
}
