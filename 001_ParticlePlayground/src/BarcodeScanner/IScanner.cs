/*
 * Declares a scanner contract: it exposes status, parser, camera and settings, raises status and
 * ready events, and reports results through the callback passed to Scan.
 */
using System;
using BarcodeScanner.Scanner;
using UnityEngine;

namespace BarcodeScanner
{
	public interface IScanner
	{
		event EventHandler StatusChanged;
		event EventHandler OnReady;

		Scanner.ScannerStatus Status { get; }
		IParser Parser { get; }
		IWebcam Camera { get; }
		ScannerSettings Settings { get; }


		void Scan (Action<string, string> Callback);
		void Stop ();
		void Update ();
		void Destroy ();
	}
}
