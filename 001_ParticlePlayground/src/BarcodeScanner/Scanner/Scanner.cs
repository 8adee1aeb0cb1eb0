/*
 * Waits for the webcam to report ready, then, while a callback is set, decodes a frame no more
 * often than the settings' interval and passes each result's format and text to that callback.
 * Scan and Stop called before the camera is ready only store or clear the callback; the first
 * ready Update then chooses Running or Paused from it.
 */
using System;
using BarcodeScanner.Parser;
using BarcodeScanner.Webcam;
using UnityEngine;

namespace BarcodeScanner.Scanner
{
	/// <summary>
	/// Reads the camera frame at the settings' interval while scanning and reports the first decoded
	/// code through the Scan callback. Update must be called every frame.
	/// </summary>
	public class Scanner : IScanner
	{
		public event EventHandler StatusChanged;
		public event EventHandler OnReady;

		ScannerStatus status;
		public ScannerStatus Status
		{
			get { return status; }
			private set
			{
				status = value;
				// Raised on every assignment, even when the value does not change.
				if (StatusChanged != null) StatusChanged(this, EventArgs.Empty);
			}
		}

		public IParser Parser { get; private set; }
		public IWebcam Camera { get; private set; }
		public ScannerSettings Settings { get; private set; }

		Action<string, string> callback;
		Color32[] pixels;
		bool ready;
		float nextDecodeTime;

		public Scanner() : this(null, null, null) { }

		public Scanner(ScannerSettings settings, IParser parser, IWebcam webcam)
		{
			Settings = settings ?? new ScannerSettings();
			Parser = parser ?? new ZXingParser();
			Camera = webcam ?? new UnityWebcam(Settings);
			// Set on the field, so no StatusChanged event fires before anyone can subscribe.
			status = ScannerStatus.Initialize;
		}

		public void Scan(Action<string, string> Callback)
		{
			callback = Callback;
			if (ready)
			{
				Status = ScannerStatus.Running;
			}
		}

		public void Stop()
		{
			callback = null;
			if (ready)
			{
				Status = ScannerStatus.Paused;
			}
		}

		public void Update()
		{
			if (!ready)
			{
				if (!Camera.IsReady())
				{
					return;
				}
				ready = true;
				// Width and Height stay at their defaults until this runs, and Decode relies on
				// them matching the frame.
				Camera.SetSize();
				if (OnReady != null) OnReady(this, EventArgs.Empty);
				Status = callback != null ? ScannerStatus.Running : ScannerStatus.Paused;
			}

			if (status != ScannerStatus.Running || Time.time < nextDecodeTime)
			{
				return;
			}
			// With the default 0.2 seconds this allows at most five decodes a second.
			nextDecodeTime = Time.time + Settings.ScannerDecodeInterval;

			// The same array is passed back each time so the frame buffer can be reused.
			pixels = Camera.GetPixels(pixels);
			ParserResult result = Parser.Decode(pixels, Camera.Width, Camera.Height);
			// Nothing stops scanning after a result, so the callback runs again at the next
			// interval while a code stays in view.
			if (result != null && callback != null)
			{
				callback(result.Type, result.Value);
			}
		}

		public void Destroy()
		{
			callback = null;
			Camera.Destroy();
			ready = false;
			// Set on the field, so listeners hear nothing; ready is false, so the next Update
			// waits for the camera again.
			status = ScannerStatus.Paused;
		}
	}
}
