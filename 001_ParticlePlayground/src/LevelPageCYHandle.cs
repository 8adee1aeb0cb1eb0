/*
 * Drives a level-select page. On Start, SetValue binds fields to child objects and collects pages
 * and buttons. It then copies the first button's animator to the other buttons and wires the first
 * button's click, and only after all that does it raise loadCount. Until then, Update does
 * nothing. After that, each frame it watches the EventSystem selection, and when a new lesson
 * button gets focus it scrolls levelContent vertically to that button's page and shows the arrow
 * on every page but the last. The click handlers either record PlayerPrefs and load another scene,
 * or hand a video URL to the Android activity.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class LevelPageCYHandle : MonoBehaviour {

	public GameObject levelContent;
	
	
	public List<GameObject> btnList;
	public List<GameObject> lockImgList;
	public List<GameObject> levelObjList;

	public GameObject arrowImg;

	GameObject currentSelectObj;
	GameObject lastSelectObj;

	/// <summary>
	/// Reaches 1 only at the end of SetValue, so selection handling never runs on half-filled
	/// lists.
	/// </summary>
	int loadCount;

	int lessonNum;
	int levelNum;





	
	string isGameOutedStr="IsGameOuted";
	string gameOutedToSelectStr="GameOutedToSelect";

	float leveltargetPos;
	float startTime;

	AsyncOperation op;
	void Start () 
	{

		StartCoroutine(SetValue());
	}	
	void Update()
	{
		if(loadCount<1)return;

		updatePageMove();

	}
	void updatePageMove()
	{
		currentSelectObj=UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
		if(UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject!=lastSelectObj && currentSelectObj!=null && currentSelectObj.name.Contains("lessonBtn"))
		{	
			// Strips the nine characters of "lessonBtn". For example, "lessonBtn13" gives 13, then
			// x = 12/6 = 2, so page 3 and target y 2160: six lessons per 1080-unit page.
			lessonNum=int.Parse(currentSelectObj.name.Remove(0,9));
			int x=(lessonNum-1)/6;
			levelNum=x+1;
			leveltargetPos= x*1080;
			print("lessonNum:  "+lessonNum+"  levelNum:  "+levelNum+"  ,  leveltargetPos: "+leveltargetPos);
			
			if(levelContent.GetComponent<RectTransform>().anchoredPosition.y!=leveltargetPos)
			{
				StartCoroutine(ModulesHztlMoveIE(levelContent));
			}
			
			
			// levelNum equals the page count only on the last page, where the arrow is hidden.
			if(levelNum==levelObjList.Count)
			{
				if(arrowImg.activeSelf)
				{
					arrowImg.SetActive(false);
				}
			}
			else{
				if(!arrowImg.activeSelf)
				{
					arrowImg.SetActive(true);
				}
			}

		}
	
		// Remembering the selection makes the block above run only when focus changes.
		lastSelectObj=currentSelectObj;
	}

	IEnumerator ModulesHztlMoveIE(GameObject go)
	{

		bool endMove=false;
		while(!endMove)
		{
			// startTime persists across frames, so the lerp factor startTime*0.8 reaches 1 after
			// 1.25 seconds, when Lerp lands exactly on the target.
			startTime+=Time.deltaTime;

			yield return null;
			go.GetComponent<RectTransform>().anchoredPosition=new Vector2(go.GetComponent<RectTransform>().anchoredPosition.x,Mathf.Lerp(go.GetComponent<RectTransform>().anchoredPosition.y,leveltargetPos,startTime*0.8f));

			// The loop ends only once y is within 0.01 of the target on either side; otherwise it
			// continues next frame.
			if(go.GetComponent<RectTransform>().anchoredPosition.y<=leveltargetPos && go.GetComponent<RectTransform>().anchoredPosition.y>=leveltargetPos-0.01f)
			{
				
			}
			else if(go.GetComponent<RectTransform>().anchoredPosition.y>=leveltargetPos)
			{
				if(go.GetComponent<RectTransform>().anchoredPosition.y<=leveltargetPos+0.01f)
				{
					
				}
				else continue;
			}
			else continue;

			// Snaps to the exact target and resets startTime so the next scroll starts from a zero
			// factor.
			go.GetComponent<RectTransform>().anchoredPosition =new Vector2(go.GetComponent<RectTransform>().anchoredPosition.x,leveltargetPos);
			startTime=0;
			endMove=true;
		}

	}

	IEnumerator SetValue()
	{


		// Passing true includes inactive children and this object itself.
		Transform[] tf=gameObject.GetComponentsInChildren<Transform>(true);

		for(int i=0;i<tf.Length;i++)
		{
			foreach (System.Reflection.FieldInfo thisField in this.GetType().GetFields())
			{
				// A public GameObject field takes any object whose name matches the field name,
				// with or without "(Clone)"; later matches overwrite earlier ones.
				if(thisField.FieldType==tf[i].gameObject.GetType())
				{
					if(tf[i].name==thisField.Name || tf[i].name==(thisField.Name+"(Clone)"))
					{
						thisField.SetValue(this,tf[i].gameObject);
					}
				}
			}
			if(tf[i].name=="lockImg" || tf[i].name=="lockImg(Clone)")
			{
				lockImgList.Add(tf[i].gameObject);
			}
		}

		yield return null;

		// Each direct child of levelContent is one page, and its children with "Btn" in the name
		// become buttons, in hierarchy order.
		foreach (Transform obj in levelContent.transform)
		{
			levelObjList.Add (obj.gameObject);
			foreach (Transform btn in obj.transform) 
			{
				if(btn.name.Contains("Btn"))
				{
					btnList.Add (btn.gameObject);
				}
			}
		}
		yield return null;

		// btnList must not be empty, and its first button supplies the Animator controller that
		// every other button receives.
		Animator amt=btnList[0].GetComponent <Animator>();	

		if(gameObject.name=="levelPageSG(Clone)")
		{
			print(gameObject.name+"  add");
			btnList[0].GetComponent<Button>().onClick.AddListener(DzyBtn);
		}
		else if(gameObject.name=="levelPageCY(Clone)")
		{
			print(gameObject.name+"  add");
			btnList[0].GetComponent<Button>().onClick.AddListener(VidoePlay);
		}

		for(int i=1;i<btnList.Count;i++)
		{

			Animator tmp=btnList[i].AddComponent <Animator>();
			tmp.runtimeAnimatorController=amt.runtimeAnimatorController;
		}


		loadCount++;
	}
	void DzyBtn()
	{
		PlayerPrefs.SetInt(isGameOutedStr,1);
		PlayerPrefs.SetString(gameOutedToSelectStr,"preBtn9");

		StartCoroutine(Loading(7));

	}

	IEnumerator Loading(int scene)
	{

		// Destroys every sibling of this page, one per frame; a thrown exception stops the loop.
		foreach (Transform child in transform.parent) 
		{
			if(child!=transform)
			{
				try{
					Destroy(child.gameObject);
					print(child.gameObject+"  destroyed!!!!!");
				}catch {break;}
			}
			yield return null;
		}		
		yield return null;

		Resources.UnloadUnusedAssets();

		yield return null;
		
		// The integer is a scene build index.
		Application.LoadLevel(scene);
		
	}

	void VidoePlay()
	{
		print("play video");

		string url="http://video.example/CY_gougouxiaohuoban.f4v";

		// Gets the current Android activity from UnityPlayer and calls its StartActivity2 method
		// with the URL.
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("StartActivity2",url);
	}
}
