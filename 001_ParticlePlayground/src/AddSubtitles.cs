/*
 * Hides its own object on any frame where a level is loading. readJson can fill this object's Text
 * with the entry in the JsonTest resource whose key is the targetName held by the
 * Button_VoiceGuide on Button_EN.
 */
using UnityEngine;
using LitJson;
using UnityEngine.UI;

public class AddSubtitles : MonoBehaviour {
	private string strPath;
	private string targetName;
	private Text _label;
	private JsonData jd;
	private JsonData value;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if (Application.isLoadingLevel) {
			this.gameObject.SetActive (false);
		}
	}

	private void readJson(){
		_label = this.gameObject.GetComponent<Text> ();
		jd = JsonMapper.ToObject (Resources.Load("YolkWorld\\JsonTest").ToString());
		targetName = GameObject.Find ("Button_EN").GetComponent<Button_VoiceGuide> ().targetName;
		// The JSON is indexed only when a target name is set; otherwise the label keeps its text.
		if (targetName != null) {
			value = jd [targetName];
			_label.text = value.ToString ();
		}
	}
}
