using UnityEngine;

namespace BarcodeScanner
{
	/// <summary>
	/// The webcam size a scanner asks for and how often it tries to decode a frame.
	/// </summary>
	public class ScannerSettings
	{
		public int WebcamRequestedWidth = 1280;
		public int WebcamRequestedHeight = 720;
		public float ScannerDecodeInterval = 0.2f;
	}
}
