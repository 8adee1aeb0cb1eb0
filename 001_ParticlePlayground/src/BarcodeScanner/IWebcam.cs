/*
 * Declares a camera source contract: size, readiness and playback control, pixel copying into a
 * caller's buffer, orientation queries (rotation, mirroring, euler angles, scale) and a checksum.
 */
using BarcodeScanner.Scanner;
using UnityEngine;

namespace BarcodeScanner
{
	public interface IWebcam
	{
		Texture Texture { get; }
		int Width { get; }
		int Height { get; }


		void SetSize ();
		bool IsReady ();
		bool IsPlaying ();
		void Play ();
		void Stop ();
		void Destroy ();
		Color32[] GetPixels (Color32[] data);
		float GetRotation ();
		bool IsVerticalyMirrored ();
		Vector3 GetEulerAngles ();
		Vector3 GetScale ();
		int GetChecksum ();
	}
}
