/*
 * Declares how a camera frame's pixels, with its width and height, are decoded into a parser
 * result.
 */
using BarcodeScanner.Scanner;
using UnityEngine;

namespace BarcodeScanner
{
	public interface IParser
	{
		BarcodeScanner.Parser.ParserResult Decode(Color32[] colors, int width, int height);
	}
}
