using System;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameCenter.Tests
{
    /// <summary>Starts the program as the host does, in a fresh runtime folder.</summary>
    static class Runtime
    {
        public static string Start(string scene = Host.Scenes.Lobby)
        {
            ForgetSingletons();
            var folder = Path.Combine(Path.GetTempPath(), "gamecenter-tests", Guid.NewGuid().ToString("N"));
            Host.Scenes.Start(folder, scene);
            return folder;
        }

        /// <summary>
        /// A new process would start without the program's singletons: drop every static field
        /// of a class that holds an instance of that class.
        /// </summary>
        static void ForgetSingletons()
        {
            foreach (var type in typeof(AppRoot).Assembly.GetTypes())
                foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (f.FieldType == type && !f.IsLiteral && !f.IsInitOnly && !type.IsValueType)
                        f.SetValue(null, null);
        }
    }
}
