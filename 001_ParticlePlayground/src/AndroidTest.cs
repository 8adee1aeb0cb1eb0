using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AndroidTest : MonoBehaviour { 

    // Use this for initialization
    public Text t1;
    public EventSystem es;
    public Button btn1;
    private int t;
	void Start () {
        t = 0;
        // Gives remote or joystick navigation a starting focus.
        es.SetSelectedGameObject(btn1.gameObject);
	
	}
	
	// Update is called once per frame
	void Update () {
	    if(Input.GetKeyUp(KeyCode.JoystickButton0))
        {
        }
	}
    public void BtnShwMessage()
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");

        // The current activity's Java class must define StartActivity0 taking one string.
        jo.Call("StartActivity0", "第一个Activity");
    }
}
