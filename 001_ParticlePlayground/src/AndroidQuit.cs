/*
 * Quits the app on Escape, at once when openErrorQuit is set, and otherwise after three Escape
 * releases within about two seconds of the first one.
 */
using UnityEngine;

public class AndroidQuit : MonoBehaviour
{
	//计时器
	float timeCount;
	//按下标志
	bool trigger = false;
	//第一次是否点击
	bool triggerTemp=false;
	//点击次数
	int clickCount;
	//点击时间
	float clickTime;
	// Use this for initialization
	void Start ()
	{
		timeCount = 0;
		trigger = false;
		triggerTemp = false;
	
	}
    public bool openErrorQuit;
	// Update is called once per frame
	void Update ()
	{
		if (Input.GetKeyUp (KeyCode.Escape)) 
		{

			if (openErrorQuit) 
			{
				openErrorQuit=false;
				
				print("Application Quit!!!");
				Application.Quit();
				return;

			} else {
				clickCount ++;
				if (!triggerTemp && trigger) {
					triggerTemp = true;
				}
				if (!trigger) {
					trigger = true;
				}
			}
		}
		//计时
		if (trigger) {

			timeCount += Time.deltaTime;
		}
		//小于2秒内点击键三次及以上，退出
		if (timeCount < 2 && timeCount > 0) {

			if (triggerTemp && clickCount >= 3) {

				Debug.Log ("quit!!!!!!!!!!!!!!!!!");
				
				triggerTemp = false;
			
				Application.Quit ();
			}
			
		} else {
			clickCount=0;
			timeCount=0;
			trigger=false;
			triggerTemp=false;
		
		}
	
	}
}
