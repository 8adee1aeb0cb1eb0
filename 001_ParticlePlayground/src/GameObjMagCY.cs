/*
 * Attaches a lesson-specific game manager at runtime. Start applies the cache and lesson settings,
 * then InitSence loads the URL table JSON. It reads either the bundled resource (saving a copy to
 * PlayerPrefs) or the copy PlayerPrefs already holds. DownLoadScriptFile takes the GAMECY URL for
 * the lesson, fetches that asset bundle, loads a TextAsset from it as an assembly and adds a type
 * from it as a component on this object.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;
using System.Reflection;
using OpenCVForUnitySample;
using OpenCVForUnity;
using LitJson;

public class GameObjMagCY : MonoBehaviour {

	public WebCamTextureToMatSample quadQTMat;

	public Mat rgbMat;
	public AudioClip[] modelAudioClip;

	public AudioSource effectAS1;
	public AudioSource effectAS2;
	public AudioSource effectAS3;
	public AudioSource effectAS4;

	public AudioSource bgmAS;

	public GameObject quitImg;
	public GameObject quitBtn;
	public GameObject cancelBtn;

	public GameObject modelCamera;

	public GameObject mcamPlane;
	public GameObject bgPlane;

	public GameObject previewPlane;

	public GameObject mainCamera;

	public GameObject targetPlane;

	public GameObject Quad;


	public GameObject jdtModel;
	public GameObject smkModel;
	public GameObject model;
	public GameObject loadingImg;
	public GameObject cameraLostImg;

	public Texture2D imgTexture;

	public  bool isSptDownFromLocal;

	public bool isAddedSptToTest;

	public bool isABDownFromLocal;

	public bool isLoaclJson;

	public bool cleanCache;

	public int setLesson;

	/// <summary>
	/// Read from PlayerPrefs in Start. GetInt returns 0 when the key was never stored.
	/// </summary>
	public int openLessonNum = 0;

	public JsonData aBURLJd;

	private string ABJdOfStrStr = "ABJdOfStr";

	private string  openedLessonNumStr ="OpenedLessonNum";

	private string LeTVCameraCheckStr = "IsLetvCameraFound";


	void Start () {
		if(cleanCache){
			Caching.CleanCache();
		}

		// A non-zero setLesson is written to PlayerPrefs, so it also applies on later runs. A
		// value of 0 keeps the stored lesson.
		if(setLesson != 0){
			PlayerPrefs.SetInt (openedLessonNumStr, setLesson);
		}

		openLessonNum = PlayerPrefs.GetInt (openedLessonNumStr);
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		StartCoroutine (InitSence ());
	}

	void Update () {
	}

	IEnumerator InitSence()
	{
		if(isLoaclJson){
			aBURLJd = JsonMapper.ToObject(Resources.Load("ABURLJson/ABURL").ToString()); 
			PlayerPrefs.SetString(ABJdOfStrStr,Resources.Load("ABURLJson/ABURL").ToString());
		}else{
			aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr)); 
		}

		yield return null;

		StartCoroutine (DownLoadScriptFile ());
	}

	IEnumerator DownLoadScriptFile ()
	{
		// For lesson 2, this reads GAMECY / GameManagerScriptURL2 and looks for an asset named
		// CYGameManagerDLL2.
		string Url = aBURLJd ["GAMECY"] ["GameManagerScriptURL" + openLessonNum].ToString();
		string className = "CYGameManagerDLL"+  openLessonNum;

		if (Application.platform == RuntimePlatform.Android) {
			if (isSptDownFromLocal) {
				Url = "file://" + Application.dataPath + "/ABs/AndroidBundle/cygamemagdll";
			}
		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
		}

		// With version 1, a cached bundle for the same URL is reused. cleanCache in Start clears
		// the cache and forces a fresh download.
		WWW getUIHandleScriptWWW = WWW.LoadFromCacheOrDownload (Url, 1);
		yield return getUIHandleScriptWWW;

		if (getUIHandleScriptWWW.error != null) {
			print (getUIHandleScriptWWW.error);
			yield break;

		} else if (getUIHandleScriptWWW.isDone) {

			if (!isAddedSptToTest) {

				AssetBundle ab = getUIHandleScriptWWW.assetBundle;
				Assembly aly1 = Assembly.Load (ab.LoadAsset<TextAsset> (className).bytes);

				print ("aly1:  "+aly1.GetTypes () [0]);

				// Uses the first type GetTypes returns, so the type order inside the assembly
				// decides which component is added.
				Component c = this.gameObject.AddComponent (aly1.GetTypes () [0]);
			}
		}
		yield return null;

		getUIHandleScriptWWW.assetBundle.Unload (false);

		print ("over!!!!!   "+Time.time);
	}
}
