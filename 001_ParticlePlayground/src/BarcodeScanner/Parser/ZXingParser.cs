using UnityEngine;
using ZXing;

namespace BarcodeScanner.Parser
{
	/// <summary>
	/// Decodes a frame with ZXing.Net's barcode reader; null when the frame holds no code.
	/// </summary>
	public class ZXingParser : IParser
	{
		readonly BarcodeReaderGeneric reader = new BarcodeReaderGeneric { AutoRotate = true };

		public ParserResult Decode(Color32[] colors, int width, int height)
		{
			if (colors == null || colors.Length < width * height)
			{
				return null;
			}

			// Unity's rows run bottom-up; ZXing reads the image top-down.
			var rgba = new byte[width * height * 4];
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					Color32 c = colors[(height - 1 - y) * width + x];
					int i = (y * width + x) * 4;
					rgba[i] = c.r;
					rgba[i + 1] = c.g;
					rgba[i + 2] = c.b;
					rgba[i + 3] = c.a;
				}
			}

			Result result = reader.Decode(rgba, width, height, RGBLuminanceSource.BitmapFormat.RGBA32);
			return result == null ? null : new ParserResult(result.BarcodeFormat.ToString(), result.Text);
		}
	}
}
