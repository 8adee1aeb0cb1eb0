using UnityEngine;
using UnityEngine.SceneManagement;


public class SceneSend : MonoBehaviour {

    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}


    public void ChangeSc(int index)
    {
        // SendMessage looks up ChangeScenes by name, so renaming that method breaks this call
        // without a compile error.
        MainMenuControl.Instance.SendMessage("ChangeScenes",index);
    }

   
}
