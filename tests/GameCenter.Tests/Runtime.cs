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
        public static string Start(string scene = Host.Scenes.Lobby, string folder = null)
        {
            ForgetSingletons();
            folder = folder ?? Path.Combine(Path.GetTempPath(), "gamecenter-tests", Guid.NewGuid().ToString("N"));
            Host.Scenes.Start(folder, scene);
            return folder;
        }

        /// <summary>
        /// Steps the loop until the condition holds; for waits on real peers the bound is both the
        /// loop's seconds and as many real ones. Past gameLimit the loop's frames take no game time.
        /// </summary>
        public static bool Await(Func<bool> condition, float seconds, float gameLimit = float.MaxValue)
        {
            var real = System.Diagnostics.Stopwatch.StartNew();
            var end = UnityEngine.Time.unscaledTime + seconds;
            while (!condition())
            {
                if (UnityEngine.Engine.QuitRequested) return false;
                var stepping = UnityEngine.Time.unscaledTime + 0.02f <= gameLimit;
                if ((UnityEngine.Time.unscaledTime >= end || !stepping) && real.Elapsed.TotalSeconds >= seconds) return false;
                UnityEngine.Engine.Step(stepping ? 0.02f : 0f);
                System.Threading.Thread.Sleep(1);
            }
            return true;
        }

        /// <summary>Steps the loop while sockets work in real time, for at most realSeconds.</summary>
        public static bool UntilReal(Func<bool> condition, double realSeconds)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > realSeconds) return false;
                UnityEngine.Engine.Step(0.02f);
                System.Threading.Thread.Sleep(5);
            }
            return true;
        }

        /// <summary>
        /// A new process would start with the program's singletons as their classes make them:
        /// every static field of a class that holds an instance of that class is dropped, or made
        /// anew where the class's static initializer makes it.
        /// </summary>
        static void ForgetSingletons()
        {
            foreach (var type in typeof(AppRoot).Assembly.GetTypes())
                foreach (var f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (f.FieldType == type && !f.IsLiteral && !f.IsInitOnly && !type.IsValueType)
                        f.SetValue(null, MadeEagerly(type) ? Activator.CreateInstance(type, true) : null);
            // The icon cache keeps its folder and textures in statics of other types.
            typeof(GameIconCache).GetField("gameResPath", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)?.SetValue(null, null);
            var icons = typeof(GameIconCache).GetField("gameIconCache", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            (icons?.GetValue(null) as System.Collections.IDictionary)?.Clear();
        }

        static bool MadeEagerly(Type type)
        {
            var il = type.TypeInitializer?.GetMethodBody()?.GetILAsByteArray();
            for (int i = 0; il != null && i + 4 < il.Length; i++)
            {
                if (il[i] != 0x73) continue;
                try { if (type.Module.ResolveMethod(BitConverter.ToInt32(il, i + 1))?.DeclaringType == type) return true; }
                catch (ArgumentException) { }
            }
            return false;
        }
    }
}
