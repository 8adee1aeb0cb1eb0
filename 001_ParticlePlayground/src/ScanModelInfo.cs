/*
 * Holds an image target name for each object, set in the editor.
 */
using UnityEngine;

public class ScanModelInfo : MonoBehaviour {

	public string imageTargetName;
}
