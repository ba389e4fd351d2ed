using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameCenter.Tests
{
    /// <summary>Starts the program as the host does, in a fresh runtime folder.</summary>
    static class Runtime
    {
        public static string Start(string scene = Host.Scenes.Lobby)
        {
            var folder = Path.Combine(Path.GetTempPath(), "gamecenter-tests", Guid.NewGuid().ToString("N"));
            Host.Scenes.Start(folder, scene);
            return folder;
        }
    }
}
