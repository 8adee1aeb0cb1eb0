/*
 * Enumerates three scanner states, numbered 0, 1 and 2 by default.
 */
using BarcodeScanner;
using UnityEngine;

namespace BarcodeScanner.Scanner
{
	public enum ScannerStatus
	{
		Initialize,
		Running,
		Paused
	}
}
