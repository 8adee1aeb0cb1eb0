using UnityEngine;
using UnityEngine.UI;


public class Controller : MonoBehaviour {

	public GameObject Scene_CoraFish;
	public GameObject Scene_Ape;
	public GameObject Scene_Bee;

	public Animator Animator_CoralFish;

	// Use this for initialization
	void Start () {
		
	}

    void SceneController()
    {
		Scene_CoraFish.SetActive (true);
		// The scene is activated first because an Animator on an inactive object does not play.
		Animator_CoralFish.Play ("Start");

	}

	// Update is called once per frame
	void Update () {
	
	}
}
