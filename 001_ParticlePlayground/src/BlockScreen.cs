/*
 * Counts play time across scene loads and, once it passes 1800 seconds, shows the blocking screen
 * and button and restarts the count from zero. The running total is saved to PlayerPrefs when a
 * level starts loading and read back in Start.
 */
using UnityEngine;

public class BlockScreen : MonoBehaviour {

	public GameObject screen;
	public GameObject button;

	private float timeCount;
	private bool trigger_LoadLevel;
	private const float timeEnd = 1800f;

	// Use this for initialization
	void Start () {
		screen.SetActive(false);
		button.SetActive (false);
		// A stored value is resumed only if it is strictly between 0 and timeEnd; any other value
		// leaves the count at 0.
		if (PlayerPrefs.GetFloat ("timeCount") == 0) {
			timeCount = 0;
		}else if(PlayerPrefs.GetFloat ("timeCount") > 0 && PlayerPrefs.GetFloat ("timeCount") < timeEnd){
			timeCount = PlayerPrefs.GetFloat ("timeCount");
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (timeCount <= timeEnd) {
			timeCount += Time.deltaTime;
		} else { 
			timeCount = 0;
			PlayerPrefs.SetFloat ("timeCount", 0);
			ShowScreen ();
		}
		// The flag limits the save to one write for the life of this object.
		if (Application.isLoadingLevel && !trigger_LoadLevel) {
			trigger_LoadLevel = true;
			PlayerPrefs.SetFloat ("timeCount", timeCount);
		}
	}
	private void ShowScreen(){
		screen.SetActive (true);
		button.SetActive (true);
	}
	private void CloseButton(){
		screen.SetActive (false);
		button.SetActive (false);
	}
}
