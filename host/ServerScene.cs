using System.Collections.Generic;
using System.IO;
using StubServer;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The game server's part of the lobby scene: the HttpRequest behaviour, and for a run the
    /// stand-in server (stubs/server/GameServer) on loopback with the PortConfig settings ServerUrl
    /// and FtpUrl pointing at it.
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
            config.FtpUrl = Server.FtpUrl;
            CommonModel.Instance.WritePortConfig(config);
            root.AddComponent<HttpRequest>();
        }

        /// <summary>
        /// The QR codes on screen (the lobby draws the scan code into a RawImage), read back with
        /// ZXing.Net: "path: [QR] content".
        /// </summary>
        public static IEnumerable<string> QrCodes()
        {
            var reader = new ZXing.BarcodeReaderGeneric { Options = { PossibleFormats = new[] { ZXing.BarcodeFormat.QR_CODE } } };
            foreach (var root in Engine.RootObjects())
                foreach (var image in root.GetComponentsInChildren<RawImage>(false))
                {
                    var texture = image.texture as Texture2D;
                    if (!image.enabled || texture == null) continue;
                    int w = texture.width, h = texture.height;
                    Color32[] pixels = texture.GetPixels32();
                    var rgb = new byte[w * h * 3];
                    // The texture holds the bottom row first.
                    for (int y = 0; y < h; y++)
                        for (int x = 0; x < w; x++)
                        {
                            Color32 c = pixels[(h - 1 - y) * w + x];
                            int i = (y * w + x) * 3;
                            rgb[i] = c.r; rgb[i + 1] = c.g; rgb[i + 2] = c.b;
                        }
                    var result = reader.Decode(rgb, w, h, ZXing.RGBLuminanceSource.BitmapFormat.RGB24);
                    if (result != null) yield return Scenes.PathOf(image.transform) + ": [QR] " + result.Text;
                }
        }
    }
}
