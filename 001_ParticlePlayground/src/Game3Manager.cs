/*
 * Runs one lesson of a camera-scan mini-game. Start reads lesson progress from PlayerPrefs, copies
 * same-named public fields from a sibling GameObjectManager component by reflection, and loads the
 * lesson's assets, either from Resources or from two asset bundles loaded one after the other.
 * Update then drives a loading slider, and once loadingFinished is set it reads the lesson model's
 * Animator state each frame. Entering a named state plays talk clips, fires mode triggers and
 * shows buttons, and finishing the "out" state moves the mode1..mode5 flags on and swaps the
 * target template. Captured photos arrive through GetTexture, and leaving goes through
 * BackButtonEnter, which unloads assets and reports play time to the GameCloudHandle component.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using System.Collections.Generic;
using LitJson;


public class Game3Manager : MonoBehaviour {
	
	/// <summary>
	/// Holds the component on this GameObject whose runtime type name is GameObjectManager; it is
	/// the source of the reflection copy in GetGameObjectFromManager.
	/// </summary>
	private Component gameObjectManagerComp;
	/// <summary>
	/// Holds the third component (index 2) of the object named GameCloudHandle, or null when that
	/// object is absent; each SendMessage to it checks for null first.
	/// </summary>
	private Component gameCloudHandle;

	#region 玩家需要点击的部分
	/// <summary>
	/// Public fields in this and the following regions can be overwritten at Start by
	/// GetGameObjectFromManager whenever GameObjectManager has a public field of the same name, so
	/// inspector values here may not be the ones used.
	/// </summary>
	public GameObject canvas;
	public GameObject startBtn;
	public GameObject particleSys;
	public GameObject scanBtn;
	public GameObject scanCamera;
	public GameObject againBtn;
	public GameObject againPage_BackBtn;
	public GameObject quitBtn;
	public GameObject cancelBtn;
	public GameObject scanPlane;
	public GameObject quitPage;
	public GameObject againPage;
	public GameObject selectImg;
	public GameObject loadingImg;
	public GameObject selectBtn;
	public GameObject startImg;
	public GameObject game1Logo;
	public GameObject targetPlane;
	#endregion

	#region 游戏资源
	public AudioSource bgmAudioSource;
	public AudioSource gameStartAudioSource;
	public AudioSource scanOutAudioSource;
	/// <summary>
	/// InitialGameObject replaces this array, and templetTexture and aniSounds, with new empty
	/// arrays (6, 6 and 3 slots), so whatever the inspector or the reflection copy put in them is
	/// discarded.
	/// </summary>
	public Sprite[] selectImgSprite;
	public Material modeMat1;
	public Material modeMat2;
	public Material modeMat3;
	public Material modeMat4;
	public Material wallMat1;
	public Material wallMat2;
	public Material wallMat3;
	public Material wallMat4;
	public Material targetColorMat;
	/// <summary>
	/// Slots 0..3 hold the templates put on targetPlane as the mode flags advance; a null slot
	/// leaves the current target texture in place.
	/// </summary>
	public Texture[] templetTexture;
	/// <summary>
	/// aniSounds and aniMotions are parallel: clip i is played when the model's Animator enters the
	/// state named aniMotions[i].
	/// </summary>
	public AudioClip[] aniSounds;
	public string[] aniMotions;
	#endregion

	#region 测试相机丢失
	public GameObject camerLostImg;
	#endregion

	#region 乐视相关
    public GameObject scanTechmode;
    #endregion

    #region  向导部分
    public GameObject  guideImg;
    #endregion

	#region 关卡拍照照片快门及按钮音效
	public AudioSource pastEffectAS;
	public AudioSource NextBtnAudio;
	public AudioSource SelectBtnAudio;
	#endregion

	#region AssetBundle下载资源路径
	/// <summary>
	/// Copied from GameObjectManager only when its value there is non-empty; an empty path makes
	/// LoadingModelFromAssetBundle stop without loading anything.
	/// </summary>
	public string ResDownLoadPath;
	#endregion

	#region 蛋蛋向导引导模型资源包路径
	/// <summary>
	/// Same copy rule as ResDownLoadPath; used by LoadingDDModelFromAssetBundle as the first bundle
	/// to fetch.
	/// </summary>
	public string ddGuideModelPath;
	#endregion

	#region 扫描模式切换按钮及图标
	public GameObject scanModeBtn;
	public GameObject scanTipsImg; 
	public Sprite[] scanModeImgSprite;
	#endregion

	#region 游戏资源加载完成判断
	/// <summary>
	/// Set by a loading coroutine; until then Update only advances the loading slider and ignores
	/// animation and input.
	/// </summary>
	public bool loadingFinished;
	#endregion

	#region 私有部分
	private GameObject[] gameObjArray;
	private GameObject model;
	private GameObject ddGuideModel;//蛋蛋指引模型
	private Animator ddGuideAnimator;
	/// <summary>
	/// Full-path hash of the last Animator state whose entry actions ran, so each state's sounds,
	/// triggers and buttons fire once per state change rather than every frame.
	/// </summary>
	private int tempAniStateInt;
	/// <summary>
	/// Raw key codes, checked together with KeyCode.L (and JoystickButton0 in the first check) as
	/// confirm keys in InputDetect.
	/// </summary>
	private KeyCode DPAD_CENTER = (KeyCode)10;
	private KeyCode SharpDPAD_CENTER = (KeyCode)97; 
	/// <summary>
	/// PlayerPrefs key names; flags stored under them are compared as the strings "true", "Auto" or
	/// "Manual", or as the int 1 for the exit marker.
	/// </summary>
	private string openedLessonNumStr = "OpenedLessonNum";
	private string openedLevelNumStr = "OpenedLevelNum";
	private string isGameOutedStr = "IsGameOuted";
	private string isVideoToGameStr = "IsVideoToGame";
	private string isGameOutNeedToVideoStr = "IsGameOutNeedToVideo";
	private string videoPartBUrlStr = "VideoPartBUrl";
	private string scanModeStr = "ScanMode";
	private string LeTVCameraCheckStr = "IsLetvCameraFound";
	#endregion

	private AudioClip tempAudioClip;
	/// <summary>
	/// Async scene load; only Loading assigns it, and while it is non-null LoadingSliderChange
	/// tracks it instead of the bundle downloads.
	/// </summary>
	private AsyncOperation op;
	/// <summary>
	/// Original textures of modeMat1..4 saved before the first photo replaces them; OnDisable
	/// restores them, and UnloadResources treats a non-null value as "this material now holds a
	/// photo".
	/// </summary>
	private Texture Mat1Texture;
	private Texture Mat2Texture;
	private Texture Mat3Texture;
	private Texture Mat4Texture;
	/// <summary>
	/// Scratch holders for each loaded asset; the loaders null them right after use.
	/// </summary>
	private Object resources;
	private Object modelPreb;
	private Texture2D tex;
	private AudioSource aniAudioPlayer;

	/// <summary>
	/// Progress flags. GameAnimatorControll moves the set flag from mode1 toward mode5 each time
	/// the "out" state finishes, the crossroad state fires the trigger named after the set flag,
	/// and GetTexture uses it to pick which materials receive the photo.
	/// </summary>
	private bool mode1 = false;
	private bool mode2 = false;
	private bool mode3 = false;
	private bool mode4 = false;
	private bool mode5 = false;
	private int order;//触发声音播放

	/// <summary>
	/// Incremented on each Again press and once more on exit, then sent to the cloud handle.
	/// </summary>
	private int gamePlayTimes;
	private int openedLessonNum;//记录已经开放到第几课
	private int openedLevelNum;//记录已经进行到盖讲的哪个关卡
	private bool isVideoToGame;
	private System.DateTime startPlayTime;//记录进入游戏的时间
	private System.TimeSpan durTimes;//记录游戏过程中所花费的时间

	/// <summary>
	/// Seconds since the last accepted confirm press; InputDetect adds Time.deltaTime each frame
	/// and accepts a confirm key only once this exceeds 1, and the button handlers reset it to 0.
	/// </summary>
	private  float buttonUpTime; //遥控器确认键响应时间 丢失焦点——点击 影响响应速度问题解决
	private bool isFirstPlay;//是否为第一次游戏
	private bool isGame2FristPlay;//是否Game2第一次运行
	private WebCamTexture cameraTexture;
	private GameObject tempSelectGoForAudio;
	/// <summary>
	/// Selection saved when the quit page opens, so cancelling or Escape can put focus back where
	/// it was.
	/// </summary>
	private GameObject tempSelectGoForQuit;
	/// <summary>
	/// Last non-null EventSystem selection; Update re-selects it whenever the selection becomes
	/// null.
	/// </summary>
	private GameObject tempSelectGoForSharpTV;
	public Slider loadingSlider;

	#region get
	AnimatorStateInfo gameAniState;
	EventSystem es;
	#endregion

	#region AssetBundle加载模型的方法采用
	/// <summary>
	/// True loads every asset from Resources through LoadingGameResource; false downloads the two
	/// asset bundles.
	/// </summary>
	public bool test;
	WWW resBundle;
	WWW ddGMbundle;
	private float ResLoadingProgress;
	#endregion
	/// <summary>
	/// The copy from GameObjectManager must run before either loader or InitialGameObject, since
	/// both use the copied fields. The arrays allocated by InitialGameObject are first touched by
	/// the loaders only after their first yield, so allocating them after StartCoroutine still
	/// works.
	/// </summary>
	void Start () {

		// Keeps the device screen from sleeping while the game runs.
		Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;

		openedLessonNum = PlayerPrefs.GetInt(openedLessonNumStr);
		openedLevelNum = PlayerPrefs.GetInt(openedLevelNumStr);
		startPlayTime = System.DateTime.Now;

		// Video-to-game mode is on only when the stored string is exactly "true"; otherwise mode1
		// starts set. In video mode every mode flag starts false, and the first finished "out"
		// state sets mode2 through the isVideoToGame branch.
		if (PlayerPrefs.GetString(isVideoToGameStr) == "true")
		{
			isVideoToGame = true;
		}
		else
		{
			mode1 = true;
		}
		es = GameObject.Find("EventSystem").GetComponent<EventSystem>();
		if (test)
		{
			GetGameObjectFromManager();
			StartCoroutine(LoadingGameResource());
		}
		else
		{
			GetGameObjectFromManager();
			StartCoroutine(LoadingDDModelFromAssetBundle());
		}
		InitialGameObject();

		aniAudioPlayer = gameObject.GetComponent<AudioSource>();
		if (GameObject.Find("GameCloudHandle") != null)
		{
			// Index 2 assumes the component order on that object; GetComponents returns them in
			// inspector order, so reordering components there changes what receives the messages.
			gameCloudHandle = GameObject.Find("GameCloudHandle").GetComponents<Component>()[2];
		}

		StartCoroutine(BGMAudioSourcePlay());
		isFirstPlay = true;

        scanTechmode.SetActive(false);

		// Started by name so the loaders and BackButtonEnter's StopAllCoroutines can cancel it;
		// StopCoroutine with a string only stops coroutines started with a string.
		StartCoroutine("LoadingTimeOut");
	}		
	
	void Update () {

		// The slider runs every frame, even before loading finishes; everything after the return
		// needs the loaded model and UI.
		LoadingSliderChange();
		if (loadingFinished == false) return;

		GameAnimatorControll();

		InputDetect();

		if (quitPage.activeSelf || againPage.activeSelf)
		{
			BtnAudioPlay();
		}

		#region 乐视退出焦点问题

		// When focus is lost, for example by a pointer click on empty space, the previous
		// selection is restored so remote-control navigation keeps working.
		if (es.currentSelectedGameObject == null)
		{
			es.SetSelectedGameObject(tempSelectGoForSharpTV);
		}

		tempSelectGoForSharpTV = es.currentSelectedGameObject;

		#endregion
	}

	#region 更新加载进度条
	void LoadingSliderChange()
	{
		// Two modes: while a scene load is pending the slider follows op, otherwise it follows the
		// two bundle downloads.
		if (loadingSlider == null) return;
		if (op!=null)
		{
			if (op.isDone == false)
			{
				// While op is not done, the slider climbs one unit per second up to op.progress
				// until it passes 0.9, then climbs freely to 1, and only then is scene activation
				// allowed. An async load with activation held reports progress 0.9, so the slider
				// catches up to about 0.9 before finishing the last stretch.
				if (loadingSlider.value <= 0.9f)
				{
					if (loadingSlider.value <= op.progress)
					{
						loadingSlider.value += Time.deltaTime;
					}	
				}
				else if (loadingSlider.value < 1)
				{
					loadingSlider.value += Time.deltaTime;
				}
				else
				{
					op.allowSceneActivation = true;
				}
			}	
		}
		else
		{
			if (test == false && resBundle != null && ddGMbundle != null)
			{
				// The slider climbs three units per second while it is at or below the sum of both
				// download progresses plus one, capped at maxValue. For example, with both at 0.5
				// the threshold is 2.0. resBundle exists only after the guide bundle succeeded, so
				// this branch runs only during the second download.
				if (loadingSlider.value <= resBundle.progress + ddGMbundle.progress + 1 && loadingSlider.value < loadingSlider.maxValue)
				{
					loadingSlider.value += Time.deltaTime * 3f;
				}
			}
		}
	}
	#endregion

	#region 按钮部分触发方法
	public void StartButtonEnter()
	{
		// Cancels the six-second auto-start from the dengdaikaishi state, since this method is
		// also what WaitForStartGame calls when the timer runs out.
		StopCoroutine("WaitForStartGame");
		model.GetComponent<Animator>().SetTrigger("startButtonEnter");

		game1Logo.SetActive(false);
		startImg.SetActive(false);

		// Resets the start time, so exit duration is measured from here rather than from scene
		// entry.
		startPlayTime = System.DateTime.Now;
		if (gameCloudHandle != null)
		{
			gameCloudHandle.gameObject.SendMessage("GetGamePlayTimes");
		}
	}

	public void ScanButtonEnter()
	{
		buttonUpTime = 0;

		// With no webcam, or with the flag under LeTVCameraCheckStr not exactly "true", the
		// camera-lost image is shown and selected and nothing else happens; its button leads to
		// BackButtonEnter.
		if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(LeTVCameraCheckStr) != "true")
		{
			SetActiveAndSelected(camerLostImg,true,true);
			return;
		}

		guideImg.SetActive(false);
		// Both the lesson model and the guide model play their "out" animation;
		// GameAnimatorControll later sees the finished "out" state and advances the mode.
		model.GetComponent<Animator>().SetTrigger("out");
		ddGuideAnimator.SetTrigger("out");
		aniAudioPlayer.Stop();
		OpenCamera();
	}

	public void OpenCamera()
	{
		guideImg.SetActive(false);//小乐版 部分关卡在出扫描界面引导消失
		// An unset scan mode defaults to Auto. Sprite 0 is shown for Auto and sprite 1 for Manual,
		// and the button's Animator runs only in Auto mode.
		if (PlayerPrefs.GetString(scanModeStr) == string.Empty)		
		{
			PlayerPrefs.SetString(scanModeStr, "Auto");
		}
		scanModeBtn.SetActive(true);
		scanModeBtn.GetComponent<Animator>().enabled = false;
		scanModeBtn.GetComponentsInChildren<Text>()[0].enabled = true;
		if (PlayerPrefs.GetString(scanModeStr) == "Manual")
		{
			scanModeBtn.GetComponent<Image>().sprite = scanModeImgSprite[1];
		}
		else if (PlayerPrefs.GetString(scanModeStr) == "Auto")
		{
			scanModeBtn.GetComponent<Image>().sprite = scanModeImgSprite[0];
			scanModeBtn.GetComponent<Animator>().enabled = true;
		}
		scanCamera.SetActive(true);
		scanBtn.SetActive(false);
	} 

	/// <summary>
	/// Focus goes back to startBtn if the start image is showing, then to scanBtn if it is visible
	/// (that check overrides the first), and otherwise to the selection saved when the quit page
	/// opened.
	/// </summary>
	public void CancelBtnEnter()
	{
		buttonUpTime = 0f;
		if (startImg.activeSelf)
		{
			es.SetSelectedGameObject(startBtn);
		}

		if (scanBtn.activeSelf)
		{
			es.SetSelectedGameObject(scanBtn);
		}

		if (!scanBtn.activeSelf && !startImg.activeSelf)
		{
			es.SetSelectedGameObject(tempSelectGoForQuit);
		}	

		quitPage.SetActive(false);
		againPage.SetActive(false);

	}

	/// <summary>
	/// Restarts the sequence from mode1 and counts a play before firing the Animator's "again"
	/// trigger.
	/// </summary>
	public void AgainButtonEnter()
	{
		buttonUpTime = 0f;
		againPage.SetActive(false);
		mode4=false;
		mode1=true;
		gamePlayTimes++;
		model.GetComponent<Animator>().SetTrigger("again");
	}
	//退出按钮
	public void BackButtonEnter()
	{
		// Stops every coroutine on this component, including LoadingTimeOut and any pending
		// auto-start, before marking the game as exited in PlayerPrefs.
		StopAllCoroutines();
		buttonUpTime = 0f;
		PlayerPrefs.SetInt(isGameOutedStr, 1);

		//退出之前应该做内存处理
		StartCoroutine(UnloadResources());

		if (scanCamera.activeSelf)
		{
			// The live camera feed is the WebCamTexture on scanPlane's material; it is stopped
			// before the plane is hidden.
			WebCamTexture wt = scanPlane.GetComponent<MeshRenderer>().material.mainTexture as WebCamTexture;
			wt.Stop();
			scanPlane.SetActive(false);
		}
		quitPage.SetActive(false);
		// The loading image is shown without its slider while the exit runs; InputDetect ignores
		// Escape while this image is active.
		loadingImg.SetActive(true);
		loadingSlider.gameObject.SetActive(false);
		StartCoroutine(OutGameAndUpdateGamePlayTime());
	}
	#endregion
	/// <summary>
	/// Outs the game and update game play time.
	/// </summary>
	/// <returns>The game and update game play time.</returns>
	private IEnumerator OutGameAndUpdateGamePlayTime()
	{
		// Waits for all unloading to finish before measuring the duration, so the reported time
		// includes the unload frames.
		yield return StartCoroutine(UnloadResources());
		durTimes = System.DateTime.Now - startPlayTime;
		gamePlayTimes++;
		// Duration is measured from the Start button press, or from entering the game if it was
		// never pressed.
		object []msgValue = { openedLessonNum, durTimes, gamePlayTimes};
		if (gameCloudHandle != null)
			gameCloudHandle.gameObject.SendMessage("OutGameAndUpdateGamePlayTime", msgValue);
	}

	#region 扫描界面左下解角扫描模式按钮响应
	private void scanModeBtnEnter()
	{
		// The first press stops the button's hint animation. Any stored value other than "Manual",
		// including an unset one, switches to Manual, and scanPlane is told the new mode.
		if (scanModeBtn.GetComponent<Animator>().enabled)
		{
			scanModeBtn.GetComponent<Animator>().enabled = false;
		}

		if (PlayerPrefs.GetString(scanModeStr) == "Manual")
		{
			PlayerPrefs.SetString(scanModeStr, "Auto");
			scanPlane.SendMessage("SetScanMode", "Auto");
			scanModeBtn.GetComponent<Image>().sprite = scanModeImgSprite[0];
		}
		else
		{
			PlayerPrefs.SetString(scanModeStr, "Manual");
			scanPlane.SendMessage("SetScanMode", "Manual");
			scanModeBtn.GetComponent<Image>().sprite = scanModeImgSprite[1];
		}
	}
	#endregion

	#region 游戏动画控制
	private void GameAnimatorControll()
	{
		// Background music ducks to 0.1 while a talk clip plays, then rises 0.001 per frame until
		// it passes 0.25. For example, going from 0.1 to 0.251 takes 151 frames, about 2.5 seconds
		// at 60 fps.
		if (aniAudioPlayer.isPlaying)//保证模型说话语音可以听清楚
		{
			bgmAudioSource.volume = 0.1f;
		}
		else if (bgmAudioSource.volume <= 0.25f)
		{
			bgmAudioSource.volume = bgmAudioSource.volume + 0.001f;
		}

		// The model is null until a loader instantiates it; the bundle loaders can set
		// loadingFinished first.
		if (model == null) return;
		gameAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

		// Past 1.1 the "out" clip has fully played. The model is hidden here and shown again by
		// CapTarget when a photo arrives.
		if (gameAniState.IsName("out") && gameAniState.normalizedTime > 1.1f)
		{
			if (ddGuideModel.activeSelf)
			{
				ddGuideModel.SetActive(false);
			}
			
			model.SetActive(false);

			// Each finish moves the flag one step on and puts the next template on targetPlane:
			// leaving mode1 shows template 0, leaving mode2 shows template 1, and so on, so the
			// new mode number minus 2 is the template index. Only the mode1 and video branches
			// tell scanPlane that the template changed.
			if (mode1)
			{
				mode1 = false;
				mode2 = true;
				if (templetTexture[0] != null)
				{
					targetPlane.GetComponent<MeshRenderer>().material.mainTexture = templetTexture[0];	
					scanPlane.SendMessage("TempletTextureChanged", "0");
				}
			}
			else if (mode2)
			{
				mode2 = false;
				mode3 = true;	
				if (templetTexture[1] != null)
				{
					targetPlane.GetComponent<MeshRenderer>().material.mainTexture = templetTexture[1];
				}
			}
			else if (mode3)
			{
				mode3 = false;
				mode4 = true;
				if (templetTexture[2] != null)
				{
					targetPlane.GetComponent<MeshRenderer>().material.mainTexture = templetTexture[2];
				}
			}
			else if (mode4)
			{
				mode4 = false;
				mode5 = true;
				if (templetTexture[3] != null)
				{
					targetPlane.GetComponent<MeshRenderer>().material.mainTexture = templetTexture[3];	
				}
			}
			else if (isVideoToGame)
			{
				mode2 = true;
				if (templetTexture[0] != null)
				{
					targetPlane.GetComponent<MeshRenderer>().material.mainTexture = templetTexture[0];
					scanPlane.SendMessage("TempletTextureChanged", "0");
				}
			}
		}
		

		// Entry actions run only when the state hash differs from the last recorded one.
		if (tempAniStateInt != gameAniState.fullPathHash)
		{
			// A state matching aniMotions[i] plays aniSounds[i]; a slot left empty by loading is
			// skipped silently.
			for (int i = 0; i < aniMotions.Length; i++)
			{
				if (gameAniState.IsName(aniMotions[i]))
				{
					order = i;
					if (aniSounds[order] != null)
					{
						aniAudioPlayer.clip = aniSounds[order];
						aniAudioPlayer.Play();
					}
				}
			}


			// "crossroad" branches the Animator by firing the trigger named after the current mode
			// flag; with no flag set nothing fires.
			if (gameAniState.IsName("crossroad"))
			{
				if (mode1)
				{
					model.GetComponent<Animator>().SetTrigger("mode1");
				}
				else if (mode2)
				{
					model.GetComponent<Animator>().SetTrigger("mode2");
				}
				else if (mode3)
				{
					model.GetComponent<Animator>().SetTrigger("mode3");
				}
				else if (mode4)
				{
					model.GetComponent<Animator>().SetTrigger("mode4");
				}
				else if (mode5)
				{
					model.GetComponent<Animator>().SetTrigger("mode5");
				}
			}
			if (gameAniState.IsName("dengdaikaishi"))
			{
				// Started by name, so StartButtonEnter can cancel it if the player presses Start
				// within six seconds.
				StartCoroutine("WaitForStartGame", 6f);
			}
			if (gameAniState.IsName("jieshao"))
			{
				if (isFirstPlay)
				{
					isFirstPlay = false;
				}
						
				if (!bgmAudioSource.isPlaying)
				{
					bgmAudioSource.Play();
				}
				// The scan button appears and takes focus one second after the introduction state
				// begins.
				StartCoroutine (ButtonAriseIE (1.0f, scanBtn, true));
			}
			if (gameAniState.IsName("dengdaisaomiao1") || gameAniState.IsName("dengdaisaomiao2") || gameAniState.IsName("dengdaisaomiao3"))
			{
				guideImg.SetActive(true);
				if (gameAniState.IsName("dengdaisaomiao1"))
				{
					ddGuideModel.SetActive(true);
					// The guide model's trigger is the lesson number as text; for example, lesson
					// 3 fires trigger "3".
					ddGuideAnimator.SetTrigger(openedLessonNum.ToString());
				}
			}
			if (gameAniState.IsName("jieshu"))
			{
				// In video mode the game leaves for the video after twice the end state's length;
				// otherwise the scan button hides and the again page and button (focused) appear
				// after one state length.
				if (isVideoToGame)
				{
					StartCoroutine(WaitForLoadingOutGame(gameAniState.length * 2));
				}
				else
				{
					scanBtn.SetActive(false);
					StartCoroutine(ButtonAriseIE(gameAniState.length, againPage, false));
					StartCoroutine(ButtonAriseIE(gameAniState.length, againBtn, true));
				}
			}
			tempAniStateInt = gameAniState.fullPathHash;
		}							
	}
	#endregion

	#region 玩家遥控器输入监控 使用Input.GetKeyUp(); 取代输入状态只在Update周期发生变化的问题
	private void InputDetect()
	{
		// Confirm while the camera view is up, with no quit page and more than one second since
		// the last accepted press: in Manual mode, with the tips image hidden, it takes a photo.
		// In either mode the press is consumed and the timer reset. Within the first second the
		// press falls through to the checks below.
		if (Input.GetKeyUp(KeyCode.JoystickButton0) || Input.GetKeyUp(KeyCode.L) || Input.GetKeyUp(DPAD_CENTER) || Input.GetKeyUp(SharpDPAD_CENTER))
		{
			if (buttonUpTime > 1f)
			{
				if (scanCamera.activeSelf && !quitPage.activeSelf)
				{
					if (PlayerPrefs.GetString(scanModeStr) == "Manual" && !scanTipsImg.activeSelf)
					{
						scanModeBtn.SetActive(false);
						scanPlane.SendMessage("YaoKongQiEnter");						
					}
					buttonUpTime = 0;
					return;
				}	
			}
		}
		// Left or right toggles the scan mode through the button's own onClick, but only while the
		// camera view is up and the quit page is closed.
		if (Input.GetKeyUp(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.RightArrow))
		{
			if (PlayerPrefs.GetString(scanModeStr) == "Auto" && scanCamera.activeSelf && !quitPage.activeSelf)
			{
       			scanModeBtn.GetComponent<Button>().onClick.Invoke();
				return;
			}
			else if (PlayerPrefs.GetString(scanModeStr) == "Manual" && scanCamera.activeSelf && !quitPage.activeSelf)
			{
				scanModeBtn.GetComponent<Button>().onClick.Invoke();
				return;
			}
		}
		else if (Input.GetKeyUp(DPAD_CENTER) || Input.GetKeyUp(SharpDPAD_CENTER) || Input.GetKeyUp(KeyCode.L))
		{
			
			if (buttonUpTime > 1f)
			{
				if (scanCamera.activeSelf && !quitPage.activeSelf)
				{
					return;
				}
				buttonUpTime = 0;
				if (es.currentSelectedGameObject != null)
				{
					if (es.currentSelectedGameObject.activeSelf && es.currentSelectedGameObject.transform.parent.gameObject.activeSelf)
					{
						es.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
					}
				}
			}
		}
		// Escape is handled in priority order: ignored during loading, exits from the camera-lost
		// image, closes an open quit page, is ignored on the again page, and otherwise opens the
		// quit page with focus on cancel.
		if (Input.GetKeyUp(KeyCode.Escape))
		{
			if (loadingImg.activeSelf)
			{
				return;
			}

			if (camerLostImg.activeSelf)
			{
				BackButtonEnter();
				return;
			}

			if (quitPage.activeSelf)
			{
				quitPage.SetActive(false);
				es.SetSelectedGameObject(tempSelectGoForQuit);
			}
			else
			{
				if (againPage.activeSelf)
				{
					return;
				}
				tempSelectGoForQuit = es.currentSelectedGameObject;
				quitPage.SetActive(true);
				es.SetSelectedGameObject(cancelBtn);
			}
		}
		// Runs only once loading has finished, because Update returns before calling InputDetect
		// until then.
		buttonUpTime += Time.deltaTime;
	}         
	#endregion

	#region 手动扫描按钮回调
	/// <summary>
	/// Same photo path as the manual confirm key, but without the scan-mode check or the one-second
	/// timer.
	/// </summary>
	public void ManualTakePhoto()
	{
		if (scanCamera.activeSelf)
		{
			if (!quitPage.activeSelf)
			{
				if (!scanTipsImg.activeSelf)
				{
					scanModeBtn.SetActive(false);
					scanPlane.SendMessage("YaoKongQiEnter");
				}
			}		
		}
	}
	#endregion

	#region 关卡确认/返回按钮音效控制
	private void BtnAudioPlay()
	{
		// Plays the navigation sound each time the selection changes while the quit or again page
		// is open.
		if (tempSelectGoForAudio != es.currentSelectedGameObject)
		{
			NextBtnAudio.Play();
		}
		tempSelectGoForAudio = es.currentSelectedGameObject;
	}

	#endregion

	/// <summary>
	/// Receives a captured photo. The current mode picks the materials: mode2 paints modeMat1 and
	/// wallMat1, mode3 to mode5 paint modeMat2..4 and wallMat2..4, and a missing wall material
	/// falls back to wallMat1. Each original texture is saved only the first time and only if there
	/// was one. With no mode2..5 flag set, the photo is only stored. CapTarget then runs.
	/// </summary>
	public void GetTexture(Texture2D  wt)
	{
		tex = wt;
		if (mode2)
		{
			if(Mat1Texture == null && modeMat1.mainTexture != null)//记录原始贴图，更改背景后方便还原贴图
			{
				Mat1Texture = modeMat1.mainTexture;
			}
			modeMat1.mainTexture = tex;
			wallMat1.mainTexture = tex;
		}
		else if (mode3)
		{
			if (Mat2Texture == null && modeMat2.mainTexture != null)
			{
				Mat2Texture = modeMat2.mainTexture;
			}
			modeMat2.mainTexture = tex;
			if (wallMat2 == null)
			{
				wallMat1.mainTexture = tex;
			}
			else
			{
				wallMat2.mainTexture = tex;
			}
		}
		else if (mode4)
		{
			if (Mat3Texture == null && modeMat3.mainTexture != null)
			{
				Mat3Texture = modeMat3.mainTexture;
			}
			modeMat3.mainTexture = tex;
			if (wallMat3 == null)
			{
				wallMat1.mainTexture = tex;
			}
			else
			{
				wallMat3.mainTexture = tex;
			}
		}
		else if (mode5)
		{
			if (Mat4Texture == null && modeMat4.mainTexture != null)
			{
				Mat4Texture = modeMat4.mainTexture;
			}
			modeMat4.mainTexture = tex;
			if (wallMat4 == null)
			{
				wallMat1.mainTexture = tex;
			}
			else
			{
				wallMat4.mainTexture = tex;
			}
		}
		StartCoroutine(CapTarget());
	}
	#region 一些方法
	/// <summary>
	/// Before showing the object, an open quit page is closed unless the object is that page, its
	/// cancel button, or againBtn; focus moves to the object only when asked and only if it is not
	/// already selected.
	/// </summary>
	private IEnumerator ButtonAriseIE(float sec, GameObject go, bool set)
	{
		yield return new WaitForSeconds(sec);
		
		
		if (quitPage.activeSelf && go != quitPage && go != cancelBtn && go != againBtn)
		{
			quitPage.SetActive(false);	
		}
		
		go.SetActive(true);
		if (set)
		{
			if (es.currentSelectedGameObject != go)
			{
				es.SetSelectedGameObject(go);
			}	
		}
		
	}
	
	private void SetActiveAndSelected(GameObject go, bool isActive, bool isSelected)
	{
		// Focus is given only if the object is active after the call, so passing isActive false
		// never selects it.
		go.SetActive(isActive);
		if (isSelected)
		{
			if (go.activeSelf)
			{
				es.SetSelectedGameObject(go);
			}	
		}
	}
	
	public void CaputrueTarget()
	{
		StartCoroutine(CapTarget());
	}
	
	/// <summary>
	/// Puts each saved original texture back, so the materials no longer show photos once this
	/// component is disabled.
	/// </summary>
	void OnDisable()
	{
		//还原原始贴图
		if (Mat1Texture != null)
			modeMat1.mainTexture = Mat1Texture;
		if (Mat2Texture != null)
			modeMat2.mainTexture = Mat2Texture;
		if (Mat3Texture != null)
			modeMat3.mainTexture = Mat3Texture;
		if (Mat4Texture != null)
			modeMat4.mainTexture = Mat4Texture;
	}

	private void PlayingMovieOnUnityMoviePlayer()
	{
		string   FOUND;
		// Reads the text of the Resources asset Video/VideoURL as JSON and takes the key
		// "FOUNDURL" plus the lesson number; for example, lesson 2 reads "FOUNDURL2".
		JsonData jd1 = JsonMapper.ToObject(Resources.Load("Video/VideoURL").ToString());
		FOUND = jd1["FOUNDURL" + PlayerPrefs.GetInt(openedLessonNumStr)].ToString();
		Handheld.PlayFullScreenMovie(FOUND,Color.black, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFit);
	}

	private void GetGameObjectFromManager()
	{
		// Requires a component whose runtime type name is GameObjectManager on this GameObject; if
		// there are several, the last one wins.
		foreach (var component in GetComponents<Component>())
		{
			if (component.GetType().Name == "GameObjectManager")
			{
				gameObjectManagerComp = component;
			}
		}
		// Every public instance field with the same name on both components is copied, so
		// same-named fields must have assignable types. The two path fields are copied only when
		// the manager's value is non-empty, so this component keeps its own path otherwise.
		foreach (var field in gameObjectManagerComp.GetType().GetFields())
		{
			foreach (var myField in this.GetType().GetFields())
			{
				if (field.Name == myField.Name)
				{
					if (field.Name == "ResDownLoadPath" || field.Name == "ddGuideModelPath")
					{
						if (field.GetValue(gameObjectManagerComp).ToString() != string.Empty)
						{
							myField.SetValue(this, field.GetValue(gameObjectManagerComp));
						}
					}
					else
					{
						myField.SetValue(this, field.GetValue(gameObjectManagerComp)); 
					}
				}
			}
		}
	}
	private void InitialGameObject()
	{
		// Quit, the again page's back button and the camera-lost image all lead to
		// BackButtonEnter.
		startBtn.GetComponent<Button>().onClick.AddListener(StartButtonEnter);
		scanBtn.GetComponent<Button>().onClick.AddListener(ScanButtonEnter);
		againBtn.GetComponent<Button>().onClick.AddListener(AgainButtonEnter);
		quitBtn.GetComponent<Button>().onClick.AddListener(BackButtonEnter);
		cancelBtn.GetComponent<Button>().onClick.AddListener(CancelBtnEnter);
		againPage_BackBtn.GetComponent<Button>().onClick.AddListener(BackButtonEnter);
		camerLostImg.GetComponent<Button>().onClick.AddListener(BackButtonEnter);
		templetTexture = new Texture[6];
		selectImgSprite = new Sprite[6];
		aniSounds = new AudioClip[3];
		// These three state names line up with Talk1..Talk3, the clips loaded into aniSounds slots
		// 0..2.
		aniMotions = new string[3]//播放完成所有声音的动作标记
		{
			"jieshao",
			"saochu1",
			"jieshu"
		};
	}
	public void BtnToAndroidVideoViwe(string Url)
	{
		// Unless the app version is exactly "1.0", this object's name is appended after a
		// "*objname*" marker; for example, URL "a" on an object named "Game3" becomes
		// "a*objname*Game3".
		if (Application.version != "1.0")
		{
			Url = Url + "*objname*" + gameObject.name;
		}
		// Calls the Java method StartActivity1 on the current Unity activity, which works only on
		// Android.
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");//加载unity  class类
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");//泛型，调用当前类
		jo.Call("StartActivity1", Url);
	}
	#endregion

	#region 协程方法
	private IEnumerator Loading(int scene)
	{
		// Holds scene activation for one second after starting an async load; LoadingSliderChange
		// also releases it once the slider reaches 1.
		if (scene != 1)
		{
			op = SceneManager.LoadSceneAsync(scene);
			op.allowSceneActivation = false;
		}
		yield return new WaitForSeconds(1.0f);
		op.allowSceneActivation = true;
	}

	private IEnumerator CapTarget()
	{
		// Shows the model again, plays the shutter sound after 0.3 s, then after one more frame
		// hides the camera view and the scan-mode button.
		model.SetActive(true);
		yield return new WaitForSeconds(0.3f);
		pastEffectAS.Play();
		yield return new WaitForSeconds(0f);
		scanCamera.SetActive(false);
        scanModeBtn.SetActive(false);
	}        

	private IEnumerator BGMAudioSourcePlay()
	{
		yield return new WaitForSeconds(5f);
		bgmAudioSource.Play();
	}

	/// <summary>
	/// Plays only if a scan-out clip was loaded; only the Resources loader assigns one.
	/// </summary>
	private IEnumerator ScanOutAudioSourcePlay(float sec)
	{
		yield return new WaitForSeconds(sec);
		if (scanOutAudioSource.clip != null)
		{
			scanOutAudioSource.Play();
		}
	}	

	private IEnumerator WaitForChangeSelectBtn(GameObject go, int sec)
	{
		// Clears the focus for the given seconds before selecting the object.
		es.SetSelectedGameObject(null);
		yield return new WaitForSeconds(sec);
		es.SetSelectedGameObject(go);
	}	

	private IEnumerator LoadingModel()
	{
		modelPreb = Resources.Load("Game/DanDanGuide/DanDanGuideModel", typeof(GameObject));
		ddGuideModel = Instantiate(modelPreb) as GameObject;
		modelPreb = null;
		yield return new WaitForSeconds(0);
		// The path pattern is Game/<n>/model/game<n>model; for example, lesson 2 loads
		// Game/2/model/game2model.
		modelPreb = Resources.Load("Game/" + openedLessonNum + "/model/" + "game" + openedLessonNum + "model", typeof(GameObject));
		model = Instantiate(modelPreb) as GameObject;
		modelPreb = null;
	}
	#endregion




	#region 如果加载游戏资源采用AssetBundle读取则采用：
	private IEnumerator LoadingDDModelFromAssetBundle()
	{
		// Downloads or reuses the cached copy under version 1. On any error the game is marked as
		// exited and scene 0 loads, and the lesson bundle is never requested.
		ddGMbundle = WWW.LoadFromCacheOrDownload(ddGuideModelPath, 1); 
		yield return ddGMbundle;
		if (ddGMbundle.error != null)
		{
			Debug.Log("加载 出错");
			PlayerPrefs.SetInt(isGameOutedStr, 1);
			SceneManager.LoadScene(0);
		}
		else if (ddGMbundle.isDone == true)
		{
			modelPreb = ddGMbundle.assetBundle.LoadAsset("DanDanGuideModel", typeof(GameObject));
			ddGuideModel = Instantiate(modelPreb) as GameObject;
			ddGuideAnimator = ddGuideModel.GetComponent<Animator>();
			modelPreb = null;
			// Each yield spreads one asset's load and instantiation over its own frame.
			yield return null;
			modelPreb = ddGMbundle.assetBundle.LoadAsset("scanmodebtn", typeof(GameObject));
			scanModeBtn = Instantiate(modelPreb) as GameObject;
			modelPreb = null;
			// The button is placed under the canvas at sibling index 7 to set its draw order, with
			// a fixed anchored position and unit scale; the Resources loader uses the same
			// placement.
			scanModeBtn.transform.parent = canvas.transform;
			scanModeBtn.transform.SetSiblingIndex(7);
			scanModeBtn.GetComponent<RectTransform>().anchoredPosition = new Vector3(267.9f, -115.9f, 0);
			scanModeBtn.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
			scanModeBtn.GetComponent<Button>().onClick.AddListener(scanModeBtnEnter);
			yield return null;
			modelPreb = ddGMbundle.assetBundle.LoadAsset("scantips", typeof(GameObject));
			scanTipsImg = Instantiate(modelPreb) as GameObject;
			modelPreb = null;
			scanTipsImg.transform.parent = canvas.transform;
			scanTipsImg.transform.SetSiblingIndex(7);
			scanTipsImg.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0, 0);
			scanTipsImg.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);	
			yield return null;
			scanModeImgSprite = new Sprite[2];
			// The "off" sprite goes in slot 1 (Manual) and the "on" sprite in slot 0 (Auto),
			// matching how OpenCamera and scanModeBtnEnter index them.
			resources = ddGMbundle.assetBundle.LoadAsset("scanModebtn_off", typeof(Sprite));
			scanModeImgSprite[1] = resources as Sprite;
			resources = null;
			yield return null;
			resources = ddGMbundle.assetBundle.LoadAsset("scanModebtn_on", typeof(Sprite));
			scanModeImgSprite[0] = resources as Sprite;
			resources = null;
			yield return null;
			// Unload(false) frees the bundle but keeps the instantiated and loaded assets alive;
			// only then does the lesson bundle load begin.
			ddGMbundle.assetBundle.Unload(false);
			StartCoroutine(LoadingModelFromAssetBundle());
		}
	}

	private IEnumerator LoadingModelFromAssetBundle()
	{
		if (ResDownLoadPath == string.Empty)
		{
			yield break;
		}
		resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1); 
		yield return resBundle; 
		if (resBundle.error != null)
		{
			Debug.Log("加载 出错");
			PlayerPrefs.SetInt(isGameOutedStr, 1);
			SceneManager.LoadScene(0);
		}
		else if (resBundle.isDone == true)
		{
			

			// Asset names append the lesson number; for example, lesson 4 loads "Start4",
			// "game_bg4", "Talk1_4", "templet1_4" and "game4model". The start image and the
			// loadingFinished flag come before the model loads, and the BGM, Mat1, WallMat1, Talk2
			// and Talk3 keep loading in the background while the start screen is up.
			if (isVideoToGame == false)
			{
				resources = resBundle.assetBundle.LoadAsset("Start" + openedLessonNum, typeof(AudioClip));
				gameStartAudioSource.clip = resources as AudioClip;
				resources = null;
                yield return null;
                resources = resBundle.assetBundle.LoadAsset("game_bg" + openedLessonNum, typeof(Sprite));
                startImg.GetComponent<Image>().sprite = resources as Sprite;
				resources = null;
				yield return null;
				resources = resBundle.assetBundle.LoadAsset("game_logo" + openedLessonNum, typeof(Sprite));
				game1Logo.GetComponent<Image>().sprite = resources as Sprite;
				resources = null;
				yield return null;
				AssetBundleRequest modelPrebReq1 = resBundle.assetBundle.LoadAssetAsync("Talk1_" + openedLessonNum, typeof(AudioClip));
				yield return modelPrebReq1; 
				resources = modelPrebReq1.asset;
				aniSounds[0] = resources as AudioClip;
				resources = null;
				yield return null;
				resources = resBundle.assetBundle.LoadAsset("templet1_" + openedLessonNum, typeof(Texture));
				yield return null;
				templetTexture[0] = resources as Texture;
				resources = null;
				yield return null;
				targetPlane.GetComponent<MeshRenderer>().material.mainTexture = templetTexture[0];
				startImg.SetActive(true);
				gameStartAudioSource.Play();

				yield return null;
				// From here Update runs with the model possibly still null; GameAnimatorControll
				// returns early until the instantiation below completes.
				loadingFinished = true;

				yield return null;
				loadingImg.SetActive(false);
				StopCoroutine("LoadingTimeOut");

				AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("game" + openedLessonNum + "model", typeof(GameObject));
				yield return modelPrebReq; 
				modelPreb = modelPrebReq.asset;
				model = Instantiate(modelPreb) as GameObject;
				yield return null;
				modelPreb = null;

				AssetBundleRequest modelPrebReqbmg = resBundle.assetBundle.LoadAssetAsync("BGM" + openedLessonNum, typeof(AudioClip));
				yield return modelPrebReqbmg; 
				resources = modelPrebReqbmg.asset;
				bgmAudioSource.clip = resources as AudioClip;
				resources = null;
				yield return null;
				resources = resBundle.assetBundle.LoadAsset("Mat1_" + openedLessonNum, typeof(Material));
				modeMat1 = resources as Material;
				resources = null;
				yield return null;
				resources = resBundle.assetBundle.LoadAsset("WallMat1_" + openedLessonNum, typeof(Material));
				wallMat1 = resources as Material;
				resources = null;
				yield return null;

				AssetBundleRequest modelPrebReq2 = resBundle.assetBundle.LoadAssetAsync("Talk2_" + openedLessonNum, typeof(AudioClip));
				yield return modelPrebReq2; 
				resources = modelPrebReq2.asset;
				aniSounds[1] = resources as AudioClip;
				resources = null;
				yield return null;
				AssetBundleRequest modelPrebReq3 = resBundle.assetBundle.LoadAssetAsync("Talk3_" + openedLessonNum, typeof(AudioClip));
				yield return modelPrebReq3; 
				resources = modelPrebReq3.asset;
				aniSounds[2] = resources as AudioClip;
				resources = null;
				yield return null;
			}
			else
			{

				// Video mode skips the start screen. The camera check comes first and the camera
				// opens at once, and the model is instantiated and its IsVideoToGame bool set
				// before loadingFinished.
				if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(LeTVCameraCheckStr) != "true")
				{
					SetActiveAndSelected(camerLostImg,true,true);
					yield break;
				}
				OpenCamera();
				AssetBundleRequest modelPrebReq1 = resBundle.assetBundle.LoadAssetAsync("Talk1_" + openedLessonNum, typeof(AudioClip));
				yield return modelPrebReq1; 
				resources = modelPrebReq1.asset;
				aniSounds[0] = resources as AudioClip;
				resources = null;
				yield return null;
				resources = resBundle.assetBundle.LoadAsset("templet1_" + openedLessonNum, typeof(Texture));
				yield return null;
				templetTexture[0] = resources as Texture;
				resources = null;
				yield return null;
				targetPlane.GetComponent<MeshRenderer>().material.mainTexture = templetTexture[0];
				resources = resBundle.assetBundle.LoadAsset("Mat1_" + openedLessonNum, typeof(Material));
				modeMat1 = resources as Material;
				resources = null;
				yield return null;
				resources = resBundle.assetBundle.LoadAsset("WallMat1_" + openedLessonNum, typeof(Material));
				wallMat1 = resources as Material;
				resources = null;
				yield return null;
				
				AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("game" + openedLessonNum + "model", typeof(GameObject));
				yield return modelPrebReq; 
				modelPreb = modelPrebReq.asset;
				model = Instantiate(modelPreb) as GameObject;
				yield return null;
				modelPreb = null;
				model.GetComponent<Animator>().SetBool(isVideoToGameStr, true);

				loadingFinished = true;

				yield return null;
				loadingImg.SetActive(false);
				StopCoroutine("LoadingTimeOut");

				AssetBundleRequest modelPrebReqbmg = resBundle.assetBundle.LoadAssetAsync("BGM" + openedLessonNum, typeof(AudioClip));
				yield return modelPrebReqbmg; 
				resources = modelPrebReqbmg.asset;
				bgmAudioSource.clip = resources as AudioClip;
				resources = null;
				yield return null;

				AssetBundleRequest modelPrebReq2 = resBundle.assetBundle.LoadAssetAsync("Talk2_" + openedLessonNum, typeof(AudioClip));
				yield return modelPrebReq2; 
				resources = modelPrebReq2.asset;
				aniSounds[1] = resources as AudioClip;
				resources = null;
				yield return null;

				AssetBundleRequest modelPrebReq3 = resBundle.assetBundle.LoadAssetAsync("Talk3_" + openedLessonNum, typeof(AudioClip));
				yield return modelPrebReq3; 
				resources = modelPrebReq3.asset;
				aniSounds[2] = resources as AudioClip;
				resources = null;
				yield return null;
			}
			// The BGM starts here if nothing started it yet.
			if (!bgmAudioSource.isPlaying)
			{
				bgmAudioSource.Play();
			}
				// Unload(false) keeps the loaded clips, textures and materials in use while
				// releasing the bundle itself.
				resBundle.assetBundle.Unload(false);
		}
	}

	#endregion

	#region 如果加载游戏资源采用Resources中的资源则采用：
	private IEnumerator LoadingGameResource()
	{
		
		modelPreb = Resources.Load("Game/DanDanGuide/DanDanGuideModel", typeof(GameObject));
		ddGuideModel = Instantiate(modelPreb) as GameObject;
		modelPreb = null;
		ddGuideAnimator = ddGuideModel.GetComponent<Animator>();
		yield return new WaitForSeconds(0);
		// Resources paths follow Game/<n>/<folder>/<name><n>; for example, lesson 3's background
		// sprite is Game/3/Image/game_bg3.
		modelPreb = Resources.Load("Game/" + openedLessonNum + "/model/" + "game" + openedLessonNum + "model", typeof(GameObject));
		model = Instantiate(modelPreb) as GameObject;
		modelPreb = null;
		yield return new WaitForSeconds(0);
		resources = Resources.Load("Game/" + openedLessonNum + "/Image/" + "game_bg" + openedLessonNum, typeof(Sprite));
		startImg.GetComponent<Image>().sprite = resources as Sprite;
		resources = null;
		resources = Resources.Load("Game/" + openedLessonNum + "/Image/" + "game_logo" + openedLessonNum, typeof(Sprite));
		game1Logo.GetComponent<Image>().sprite = resources as Sprite;
		resources = null;
		resources = Resources.Load("Game/" + openedLessonNum + "/Audio/" + "BGM" + openedLessonNum, typeof(AudioClip));
		bgmAudioSource.clip = resources as AudioClip;
		resources = null;
		resources = Resources.Load("Game/" + openedLessonNum + "/Audio/" + "Start" + openedLessonNum, typeof(AudioClip));
		gameStartAudioSource.clip = resources as AudioClip;
		resources = null;
		resources = Resources.Load("Game/" + openedLessonNum + "/Audio/" + "ScanOutAudio" + openedLessonNum, typeof(AudioClip));
		scanOutAudioSource.clip = resources as AudioClip;
		resources = null;
		//mat
		resources = Resources.Load("Game/" + openedLessonNum + "/Material/" + "Mat1_" + openedLessonNum, typeof(Material));
		modeMat1 = resources as Material;
		resources = null;
		resources = Resources.Load("Game/" + openedLessonNum + "/Material/" + "Mat2_" + openedLessonNum, typeof(Material));
		modeMat2 = resources as Material;
		resources = null;
		resources = Resources.Load("Game/" + openedLessonNum + "/Material/" + "Mat3_" + openedLessonNum, typeof(Material));
		modeMat3 = resources as Material;
		resources = null;
		resources = Resources.Load("Game/" + openedLessonNum + "/Material/" + "Mat4_" + openedLessonNum, typeof(Material));
		modeMat4 = resources as Material;
		resources = null;
		resources = Resources.Load("Game/" + openedLessonNum + "/Material/" + "WallMat1_" + openedLessonNum, typeof(Material));
		wallMat1 = resources as Material;
		resources = null;
		resources = Resources.Load("Game/" + openedLessonNum + "/Material/" + "WallMat2_" + openedLessonNum, typeof(Material));
		wallMat2 = resources as Material;
		resources = null;
		resources = Resources.Load("Game/" + openedLessonNum + "/Material/" + "WallMat3_" + openedLessonNum, typeof(Material));
		wallMat3 = resources as Material;
		resources = null;
		resources = Resources.Load("Game/" + openedLessonNum + "/Material/" + "WallMat4_" + openedLessonNum, typeof(Material));
		wallMat4 = resources as Material;
		resources = null;

		resources = Resources.Load("Game/" + openedLessonNum + "/Image/" + "targetcolor" + openedLessonNum, typeof(Texture));
		targetColorMat.mainTexture = resources as Texture;
		resources = null;		
		// Templates load until the first missing one. For example, if templet1_5 and templet2_5
		// exist but templet3_5 does not, only slots 0 and 1 are filled, and later modes keep the
		// previous target texture.
		for (int i = 0; i < 4; i ++)
		{
			int num = i + 1;
			resources = Resources.Load("Game/" + openedLessonNum + "/Image/" + "templet" + num + "_" + openedLessonNum, typeof(Texture));
			if (resources != null)
			{
				templetTexture[i] = resources as Texture;
				resources = null;
			}
			else
				
				break;
		}		
		// Unlike the template and select loops, a missing talk clip is skipped rather than ending
		// the loop, leaving that slot null.
		for (int i = 0; i < aniMotions.Length; i++)
		{
			int num = i + 1;
			resources = Resources.Load("Game/" + openedLessonNum + 
			                           "/Audio/" + "Talk" + num + "_" + openedLessonNum, typeof(AudioClip));
			if (resources != null)
			{
				aniSounds[i] = resources as AudioClip;
				resources = null;
			}
		}
		// Up to six select sprites, stopping at the first one missing.
		for (int i = 0; i < 6; i++)
		{
			int num = i + 1;
			resources = Resources.Load("Game/" + openedLessonNum + "/Image/select" + num + "_" + openedLessonNum, typeof(Sprite));
			if (resources != null)
			{
				selectImgSprite[i] = resources as Sprite;
				resources = null;
			}
			else
				
				break;
		}
		scanModeBtn = Instantiate(Resources.Load("Game/DanDanGuide/scanModeBtn", typeof(GameObject))) as GameObject;
		scanModeBtn.transform.parent = canvas.transform;
		scanModeBtn.transform.SetSiblingIndex(7);
		scanModeBtn.GetComponent<RectTransform>().anchoredPosition = new Vector3(267.9f, -115.9f, 0);
		scanModeBtn.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
		scanModeBtn.GetComponent<Button>().onClick.AddListener(scanModeBtnEnter);
		scanTipsImg = Instantiate(Resources.Load("Game/DanDanGuide/scanTips", typeof(GameObject))) as GameObject;
		scanTipsImg.transform.parent = canvas.transform;
		scanTipsImg.transform.SetSiblingIndex(7);
		scanTipsImg.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0, 0);
		scanTipsImg.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
		scanModeImgSprite = new Sprite[2];
		resources = Resources.Load("Game/DanDanGuide/scanModebtn_off", typeof(Sprite));
		scanModeImgSprite[1] = resources as Sprite;
		resources = null;
		resources = Resources.Load("Game/DanDanGuide/scanModebtn_on", typeof(Sprite));
		scanModeImgSprite[0] = resources as Sprite;
		resources = null;
		// The normal path shows the start screen and its audio. The video path sets the Animator
		// bool, runs the camera check, and shows the camera view directly; a failed camera check
		// returns before loadingFinished is set and before LoadingTimeOut is stopped.
		if (isVideoToGame == false)
		{
			startImg.SetActive(true);
			gameStartAudioSource.Play();
		}
		else
		{
			model.GetComponent<Animator>().SetBool(isVideoToGameStr, true);
			if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(LeTVCameraCheckStr) != "true")
			{
				SetActiveAndSelected(camerLostImg,true,true);
				yield break;
			}
			guideImg.SetActive(false);
			scanCamera.SetActive(true);
		}
		loadingFinished = true;
		loadingImg.SetActive(false);
		StopCoroutine("LoadingTimeOut");
	}	
	#endregion

	/// <summary>
	/// After the delay, the object is set active or inactive according to act.
	/// </summary>
	private IEnumerator WaitForGoActiveOrInactive(GameObject go, bool act, float sec)
	{
		yield return new WaitForSeconds(sec);
		if (act)
		{
			go.SetActive(true);
		}
		else
		{
			go.SetActive(false);
		}
	}

	private IEnumerator UnloadResources()//移除物体资源
	{
		// A mode material's texture is destroyed only when an original was saved, which means a
		// photo replaced it. Each step yields one frame, and the lesson bundle, the photo and the
		// model go last, followed by UnloadUnusedAssets.
		if (modeMat1 != null && Mat1Texture!= null)
		{
			Destroy(modeMat1.mainTexture);
			yield return null;		
		}
		if (modeMat2 != null && Mat2Texture!= null)
		{
			Destroy(modeMat2.mainTexture);
			yield return null;
		}
		if (modeMat3 != null && Mat3Texture!= null)
		{
			Destroy(modeMat3.mainTexture);
			yield return null;
		}
		if (modeMat4 != null && Mat4Texture!= null)
		{
			Destroy(modeMat4.mainTexture);
			yield return null;
		}
		if (wallMat1 != null)
		{
			Destroy(wallMat1.mainTexture);
			yield return null;
		}
		if (wallMat2 != null)
		{
			Destroy(wallMat2.mainTexture);
			yield return null;
		}
		if (wallMat3 != null)
		{
			Destroy(wallMat3.mainTexture);
			yield return null;
		}
		if (wallMat4 != null)
		{
			Destroy(wallMat4.mainTexture);
			yield return null;
		}
		if (resBundle != null && resBundle.assetBundle != null)
		{
			resBundle.assetBundle.Unload(false);
			yield return null;
		}

		Destroy(tex);
		yield return null;
		Destroy(model);
		yield return null;
		resources = null;
		Resources.UnloadUnusedAssets();
	}

	private IEnumerator WaitForStartGame(float sec)
	{
		yield return new WaitForSeconds(sec);
		StartButtonEnter();
	}

	private IEnumerator WaitForPlayVideo(float sec)
	{
		yield return new WaitForSeconds(sec);
		PlayingMovieOnUnityMoviePlayer();
	}

	private IEnumerator WaitForLoadingOutGame(float sec)
	{
		// Sets the Animator bool, waits, launches the Android video with the URL stored under
		// videoPartBUrlStr, and after the frame ends marks that the game should return to video
		// before exiting through BackButtonEnter.
		if (isVideoToGame)
		{
			model.GetComponent<Animator>().SetBool(isVideoToGameStr, true);
		}
		yield return new WaitForSeconds(sec); 
		BtnToAndroidVideoViwe(PlayerPrefs.GetString(videoPartBUrlStr));
		yield return new WaitForEndOfFrame();
		if (isVideoToGame)
		{
			PlayerPrefs.SetString(isGameOutNeedToVideoStr, "true");
		}
		BackButtonEnter();
	}

	private IEnumerator LoadingTimeOut()
	{
		// After 117 s a timeout message is shown in the object named messageText, and 3 s later,
		// for 120 s in all, a still-visible loading image sends the player back to scene 0. Every
		// loader that finishes stops this coroutine by name.
		yield return new WaitForSeconds(117f);
		GameObject.Find("messageText").GetComponent<Text>().text = "网络连接超时，请稍后重试！";
		yield return new WaitForSeconds(3f);
		if (loadingImg.activeSelf)
		{
			PlayerPrefs.SetInt(isGameOutedStr, 1);
			StartCoroutine(UnloadResources());
			SceneManager.LoadScene(0);
		}
	}
}
