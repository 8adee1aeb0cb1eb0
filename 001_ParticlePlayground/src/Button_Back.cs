/*
 * Sets the optional preference to 0 at start; a click sends Show to ARManager, sets optional to 1,
 * and loads scene 0.
 */
using UnityEngine;

public class Button_Back : MonoBehaviour {
   


	// Use this for initialization
	void Start () {
        PlayerPrefs.SetInt("optional", 0);
	}
	

    void OnClick()
    {
        GameObject.Find("ARManager").SendMessage("Show");//显示ar部分的标题
        PlayerPrefs.SetInt("optional", 1);
        Application.LoadLevel(0);
    }
}
