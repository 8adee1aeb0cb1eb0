/*
 * Swaps from the main camera to the player camera when FullScreenPlay is called, and hands UI
 * focus to a given object.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ScreenButton : MonoBehaviour {

    EventSystem UIEventListener;

    public GameObject firstSelect;
    public GameObject mainCamera;
    public GameObject playerCamera;

	// Use this for initialization
	void Start () {
        // Needs a scene object named EventSystem before FullScreenPlay runs.
        UIEventListener = GameObject.Find("EventSystem").GetComponent<EventSystem>();
	}
	
	// Update is called once per frame
	void Update () {

	}

    public void FullScreenPlay()
    {
        playerCamera.SetActive(true);

        UIEventListener.SetSelectedGameObject(firstSelect);
        mainCamera.SetActive(false);

    }
}
