// Stand-in for the Unity build of ZXing's BarcodeWriter (Write returns Color32 pixels): not that
// build. It hands on to ZXing.Net's BarcodeWriter<T> with a renderer that turns the module matrix
// into black and white Color32 pixels, bottom row first as a Texture2D holds them.
using UnityEngine;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing
{
    public class BarcodeWriter : BarcodeWriter<Color32[]>
    {
        public BarcodeWriter()
        {
            Renderer = new Color32Renderer();
        }
    }

    public class Color32Renderer : IBarcodeRenderer<Color32[]>
    {
        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content)
        {
            return Render(matrix, format, content, null);
        }

        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            var pixels = new Color32[matrix.Width * matrix.Height];
            var black = new Color32(0, 0, 0, 255);
            var white = new Color32(255, 255, 255, 255);
            for (int y = 0; y < matrix.Height; y++)
                for (int x = 0; x < matrix.Width; x++)
                    pixels[(matrix.Height - 1 - y) * matrix.Width + x] = matrix[x, y] ? black : white;
            return pixels;
        }
    }
}
