using UnityEngine;

public class CameraFocus : MonoBehaviour {
	bool focusModeSet;
	
	// Use this for initialization
	void Start () {
	
	}
}
