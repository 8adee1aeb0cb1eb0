/*
 * Runs speech recognition through an Android activity method and turns recognized phrases into a
 * ManualTakePhoto message to GameManager. OnEnable starts listening. Result handles each
 * recognizer string and restarts listening after one second when an end-of-speech event is
 * followed by a finished or failed result. The log hook gathers log text into str while guiLogOpen
 * is set.
 */
using UnityEngine;
using System.Collections;

public class XFSpeechRecognizer : MonoBehaviour
{

    public GameObject GameManager;

    string scanMode;
	private string scanModeStr = "ScanMode";


	string showResult = string.Empty;

	string tempResultStr = string.Empty;

	public float buttonUpTime = 0;
	void Awake ()
	{
		Application.logMessageReceived += Application_logMessageReceived; //委托此函数
		PlayerPrefs.SetString ("OpenLog", "true");
	}

	const int timeLimit = 3600;


	public bool guiLogOpen;

	public string str;

	// 回调此函数
	void Application_logMessageReceived (string condition, string stackTrace, LogType type)
	{
		if (!guiLogOpen)
			str = string.Empty;
		else
			str += "\r\n" + condition;
	}
	void InputDetect()
	{
		if(Input.GetKey(KeyCode.End)||Input.GetKey(KeyCode.K))
		{
			if(buttonUpTime>1)
			{
				// A missing or "false" OpenLog flag becomes "true", and any other value becomes
				// "false". Resetting the timer limits toggling to once per second while a key is
				// held.
				if(PlayerPrefs.GetString("OpenLog")=="false"||PlayerPrefs.GetString("OpenLog")==string.Empty)
				{
					PlayerPrefs.SetString("OpenLog","true");
				}
				else
				{
					PlayerPrefs.SetString("OpenLog","false");
				}
				buttonUpTime=0;
			
			
			}	
		}
		buttonUpTime+=Time.deltaTime;
	}
	void FixedUpdate()
	{



	}

    bool reRecord;
	void Start ()
	{
     
		reRecord = true;         
	}

    void OnEnable()
    {
		StartCoroutine (StartRecIE (0)); 
    }

	public void StartRec()
	{
		reRecord = false;
     
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		
		// Android: Call static field.
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("startSpeechListener");
		
		print ("识别中。。。。。。。。。。"); 

	}

	public void Result (string recognizerResult)
	{
		bool photoTaken = false;
		// && binds tighter than ||, so 我 needs 好了 or 好啦 as well, while 画好了 or 画好啦 match on their
		// own. Any 吗 in the string vetoes the photo.
		if (recognizerResult.Contains("我") && (recognizerResult.Contains ("好了") || recognizerResult.Contains ("好啦")) || recognizerResult.Contains ("画好了") || recognizerResult.Contains ("画好啦"))
        {
			if(!recognizerResult.Contains ("吗"))
			{
				GameManager.SendMessage ("ManualTakePhoto");
				photoTaken = true;
			}
        }
		// Compares against the previous call's string, which is saved below. For example,
		// "onEndOfSpeech" followed by "onError" restarts listening.
		if (!photoTaken && tempResultStr == "onEndOfSpeech" && (recognizerResult.Contains ("。") || recognizerResult.Contains ("？") || recognizerResult.Contains ("onError") || recognizerResult.Contains ("result==null")))
		{
			StartCoroutine (StartRecIE (1));

		}
		tempResultStr = recognizerResult;

		print ("recognizerResult: " + recognizerResult);
		showResult += recognizerResult;
	}

	IEnumerator StartRecIE (float sec)
	{
		yield return new WaitForSeconds (sec);
		StartRec ();
	}
}
