using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// 加载指定课程包下的AB包
/// </summary>
public class AssetBundleLoad : MonoBehaviour {

	#region 变量
	private string gasbFileUrl;
	private string ResDownLoadPath;
	private string ddGuideModelUrl;
	private string openedLessonNumStr = "OpenedLessonNum";
    private string isGameOutedStr = "IsGameOuted";
	private const int g_fileDownLoadVersion = 1;

    public string str;

	public CloudHandle cloudHandle;

	public GameObject scanPlane;

	public Text myAgeText;

	private bool gameScrBunUrlGeted = false;

   
    public bool scriptGetFromLocalPath;

    public GameObject loadingImg;
	#endregion

	#region 主要方法

	public void Awake()
	{
		// Asks for the table of the lesson stored in PlayerPrefs; an unset key reads as 0.
		cloudHandle.CheckGameTabel_new(PlayerPrefs.GetInt(openedLessonNumStr));
	}

	// Use this for initialization
	void Start () 
	{
        StartCoroutine("ablLoadingTimeOut");
	}

	// Update is called once per frame
	void Update () 
	{
		// Polls each frame until the script bundle URL arrives. The flag is set only after both
		// other URLs are also non-empty, so a partial result is retried next frame.
		if (cloudHandle.gameScriptBundleFileUrl != string.Empty && !gameScrBunUrlGeted)
		{
			gasbFileUrl = cloudHandle.gameScriptBundleFileUrl;
			if (cloudHandle.androidBundleFileUrl == string.Empty || cloudHandle.ddGuideModelBundleFileUrl==string.Empty)
			{
				print("androidBundleFileUrl||ddGuideModelUrl==null break!!!   ddGuideModelBundleFileUrl:"+cloudHandle.ddGuideModelBundleFileUrl);
				return;
			}
			// Cancels the timeout so a slow but successful load is not sent back to scene 0.
			StopCoroutine("ablLoadingTimeOut");
			StartCoroutine(GetGameScriptBundle());
			gameScrBunUrlGeted = true;
		}
	}
	#endregion

	#region 游戏场景加载

	//第一次使用 27秒以内没有连上服务器，提示网络连接超时
	//第一次使用 27秒以内连上服务器，流程继续
	IEnumerator ablLoadingTimeOut()
	{
		// Waits 27 seconds, shows the message, then waits 3 more. It returns to scene 0 only if
		// the loading image is still up.
		yield return new WaitForSeconds(27f);
		GameObject.Find("messageText").GetComponent<Text>().text = "网络连接超时，请稍后重试！";
		yield return new WaitForSeconds(3f);
		if (loadingImg.activeSelf)
		{
			PlayerPrefs.SetInt(isGameOutedStr, 1);
			SceneManager.LoadScene(0);
		}
	}

	/// <summary>
	/// 加载游戏脚本AssetBundle，替代场景方式
	/// </summary>
	IEnumerator GetGameScriptBundle()
	{
		if (gasbFileUrl == string.Empty)
		{
			yield break;
		}

		// For lesson 3 these are "game3managerdll" and "game3colorrecdll".
		string gameManagerStName = "game" + PlayerPrefs.GetInt(openedLessonNumStr) + "managerdll";
		string gameColorRecStName = "game" + PlayerPrefs.GetInt(openedLessonNumStr) + "colorrecdll";

		yield return new WaitForSeconds(0f);

		if (Application.platform == RuntimePlatform.WindowsEditor)
		{
			if (scriptGetFromLocalPath)
			{
				gasbFileUrl = "file://" + Application.dataPath + "/ABs/AndroidBundle/gamescriptdll";
			}
			ResDownLoadPath = cloudHandle.androidBundleFileUrl;
			ddGuideModelUrl = cloudHandle.ddGuideModelBundleFileUrl;
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			ResDownLoadPath = cloudHandle.androidBundleFileUrl;
			ddGuideModelUrl = cloudHandle.ddGuideModelBundleFileUrl;
		}

		// A cached copy with the same version number is reused instead of downloaded.
		WWW bundle = WWW.LoadFromCacheOrDownload(gasbFileUrl, g_fileDownLoadVersion);

		yield return bundle;

		//获取AssetBundle
        if (bundle.error != null)
        {
            PlayerPrefs.SetInt(isGameOutedStr, 1);
            SceneManager.LoadScene(0);
            yield break;
        }

		if (bundle.isDone)
		{
			AssetBundle ab = bundle.assetBundle;

			// Only the first type in each assembly is added. The colour recogniser goes on
			// scanPlane; the manager goes on this object.
			Assembly assScanColorRec = Assembly.Load(((TextAsset)(ab.LoadAsset(gameColorRecStName))).bytes);
			Component comp1 = scanPlane.AddComponent(assScanColorRec.GetTypes()[0]);

			Assembly assM = Assembly.Load(((TextAsset)(ab.LoadAsset(gameManagerStName))).bytes);
			Component comp = this.gameObject.AddComponent(assM.GetTypes()[0]);


			// The manager type must declare public fields with these exact names, or GetField
			// returns null.
			FieldInfo fi = comp.GetType().GetField("ResDownLoadPath");
			fi.SetValue(comp, ResDownLoadPath);
			fi = comp.GetType().GetField("ddGuideModelPath");
			fi.SetValue(comp, ddGuideModelUrl);
            
            // false keeps the TextAssets already loaded from the bundle.
            bundle.assetBundle.Unload(false);
            yield break;
		}
	}
	#endregion
}
