/*
 * Wraps a WebCamTexture for the scanner: it reports readiness once real frames arrive, fixes the
 * frame size, hands out pixels, and gives the rotation and flip needed to show the picture
 * upright.
 */
using UnityEngine;

namespace BarcodeScanner.Webcam
{
	/// <summary>
	/// The device camera through Unity's WebCamTexture.
	/// </summary>
	public class UnityWebcam : IWebcam
	{
		readonly WebCamTexture webcam;

		public Texture Texture { get { return webcam; } }
		public int Width { get; private set; }
		public int Height { get; private set; }

		public UnityWebcam(ScannerSettings settings)
		{
			// The width and height are only requests; the device may give another size, which
			// SetSize reads.
			webcam = new WebCamTexture(settings.WebcamRequestedWidth, settings.WebcamRequestedHeight);
		}

		public void SetSize()
		{
			// Captured once; a later change in the device's frame size is not picked up.
			Width = webcam.width;
			Height = webcam.height;
		}

		// Until its first frame arrives a WebCamTexture reports a 16x16 size.
		public bool IsReady()
		{
			return webcam.isPlaying && webcam.didUpdateThisFrame && webcam.width > 16;
		}

		public bool IsPlaying() { return webcam.isPlaying; }
		public void Play() { webcam.Play(); }
		public void Stop() { webcam.Stop(); }

		public void Destroy()
		{
			webcam.Stop();
			Object.Destroy(webcam);
		}

		public Color32[] GetPixels(Color32[] data)
		{
			return webcam.GetPixels32(data);
		}

		/// <summary>
		/// Negated so that applying it as a z rotation undoes the camera's rotation.
		/// </summary>
		public float GetRotation() { return -webcam.videoRotationAngle; }
		public bool IsVerticalyMirrored() { return webcam.videoVerticallyMirrored; }

		public Vector3 GetEulerAngles()
		{
			return new Vector3(0f, 0f, GetRotation());
		}

		public Vector3 GetScale()
		{
			return new Vector3(1f, IsVerticalyMirrored() ? -1f : 1f, 1f);
		}

		// Changes when the size or the shown picture changes.
		public int GetChecksum()
		{
			int sum = Width * 31 + Height;
			Color32[] px = webcam.GetPixels32();
			// Samples every 97th pixel; a 1280x720 frame has 921600 pixels, so 9502 are read. The
			// sum may overflow, and in unchecked int arithmetic it wraps.
			for (int i = 0; i < px.Length; i += 97)
			{
				sum = sum * 31 + px[i].r + px[i].g + px[i].b;
			}
			return sum;
		}
	}
}
