// Builds and drives the stand-in for the vendor detector libraries (Detectors/mivonex.c, not the
// real ones): Install compiles it with gcc, once, into the program's folder under both names the
// program loads (libmivonex_radar.so, libmivonex_irdetect.so); Detect reports movement to a device
// the program has opened, as the radar or the IR camera would.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace StubServer
{
    public static class NativeDetectors
    {
        public const string Radar = "mivonex_radar", IrCamera = "mivonex_irdetect";

        public static void Install()
        {
            var source = FindSource();
            foreach (var name in new[] { Radar, IrCamera })
            {
                var target = Path.Combine(AppContext.BaseDirectory, "lib" + name + ".so");
                if (File.Exists(target) && File.GetLastWriteTimeUtc(target) >= File.GetLastWriteTimeUtc(source)) continue;
                var gcc = Process.Start(new ProcessStartInfo("gcc", "-shared -fPIC -O2 -o \"" + target + "\" \"" + source + "\"")
                {
                    UseShellExecute = false,
                    RedirectStandardError = true,
                });
                var errors = gcc.StandardError.ReadToEnd();
                gcc.WaitForExit();
                if (gcc.ExitCode != 0) throw new InvalidOperationException("gcc failed: " + errors);
            }
        }

        /// <summary>Movement at these points (output coordinates) seen by device index of that library.</summary>
        public static int Detect(string library, int index, params (int x, int y)[] points)
        {
            var xs = new int[points.Length];
            var ys = new int[points.Length];
            for (int i = 0; i < points.Length; i++) { xs[i] = points[i].x; ys[i] = points[i].y; }
            return library == Radar ? RadarDetect(index, xs.Length, xs, ys) : IrDetect(index, xs.Length, xs, ys);
        }

        /// <summary>The detect area device index was given: four corners, then output width and height; null if not open.</summary>
        public static int[] Area(string library, int index)
        {
            var area = new int[10];
            return (library == Radar ? RadarArea(index, area) : IrArea(index, area)) == 0 ? area : null;
        }

        private static string FindSource()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var path = Path.Combine(dir.FullName, "stubs", "server", "Detectors", "mivonex.c");
                if (File.Exists(path)) return path;
            }
            throw new FileNotFoundException("stubs/server/Detectors/mivonex.c not found above " + AppContext.BaseDirectory);
        }

        [DllImport(Radar, EntryPoint = "stub_detect")]
        private static extern int RadarDetect(int index, int count, int[] xs, int[] ys);
        [DllImport(IrCamera, EntryPoint = "stub_detect")]
        private static extern int IrDetect(int index, int count, int[] xs, int[] ys);
        [DllImport(Radar, EntryPoint = "stub_area")]
        private static extern int RadarArea(int index, int[] area);
        [DllImport(IrCamera, EntryPoint = "stub_area")]
        private static extern int IrArea(int index, int[] area);
    }
}
