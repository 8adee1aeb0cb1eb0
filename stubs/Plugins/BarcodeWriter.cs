// Stand-in for ZXing.Net's Unity BarcodeWriter: ZXing.Net's BarcodeWriter<Color32[]> with a renderer that writes Color32[] (rows bottom-up, as Unity textures).
using UnityEngine;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing
{
    public class BarcodeWriter : BarcodeWriter<Color32[]>
    {
        public BarcodeWriter() { Renderer = new Color32Renderer(); }

        class Color32Renderer : IBarcodeRenderer<Color32[]>
        {
            /// <summary>
            /// Colours are fixed here, while ZXing.Net's Color32Renderer lets Foreground and
            /// Background be set.
            /// </summary>
            static readonly Color32 Foreground = new Color32(0, 0, 0, 255), Background = new Color32(255, 255, 255, 255);

            public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content) => Render(matrix, format, content, null);

            public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
            {
                var result = new Color32[matrix.Width * matrix.Height];
                for (int y = 0; y < matrix.Height; y++)
                    for (int x = 0; x < matrix.Width; x++)
                        result[matrix.Width * (matrix.Height - 1 - y) + x] = matrix[x, y] ? Foreground : Background;
                return result;
            }
        }
    }
}
