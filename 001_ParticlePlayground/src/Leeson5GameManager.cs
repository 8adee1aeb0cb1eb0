/*
 * Drives a scan-and-show lesson scene from its model's Animator. Each frame, AniSoundsControll
 * reads the current animation state; on entering a state it plays that state's clip, fires the
 * trigger for the active mode, or reveals buttons after a delay. The mode1 to mode4 flags record
 * how many scans have happened, and GetTexture uses them to choose which material gets the scanned
 * picture. InputDetect maps pad and Escape input onto the UI, and BackButtonEnter reports play
 * time before leaving.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

public class Leeson5GameManager : MonoBehaviour {

	public GameObject model;
	public GameObject startBtn;
	public GameObject game1Logo;
	public GameObject scanBtn;
	public GameObject scanCamera;

	/// <summary>
	/// Hash of the state handled on the previous frame, so that on-entry work runs only once per
	/// state change.
	/// </summary>
	private int tempAniStateInt;

	public AudioClip[] aniSounds;
	public string[] aniMotions;

	public GameObject againBtn;
	public GameObject backBtn;
	public GameObject cancelBtn;
	public GameObject scanPlane;

	public GameObject quitImg;
	public GameObject loadingImg;
	public GameObject startImg;
	public GameObject camerLostImg;

	public AudioSource bgmAudioSource;
	public AudioSource pastEffectAS;
	public AudioSource NextBtnAudio;

	private GameCloudHandle gameCloudHandle;
	private AudioSource aniAudioPlayer;
	private bool mode1;
	private bool mode2;
	private bool mode3;
	private bool mode4;
	/// <summary>
	/// Index into aniMotions and aniSounds of the state whose sound was played last.
	/// </summary>
	private int order;
	private int gamePlayTimes;
	private int startPlayTime;
	private int endPlayTime;
	/// <summary>
	/// Seconds since the last confirm press; it grows every frame in InputDetect.
	/// </summary>
	private float buttonUpTime;
	private WebCamTexture cameraTexture;
	private GameObject tempSelectGoForAudio;

	public Material modeMat1;
	public Material modeMat2;
	public Material modeMat3;

	public Material wallMat;

	private AnimatorStateInfo gameAniState;

	private EventSystem es; 		//UI触发管理；
	private string openedLessonNumStr = "OpenedLessonNum";
	private string openedLevelNumStr = "OpenedLevelNum";
	
	/// <summary>
	/// Key code 10, a confirm key besides joystick button 0.
	/// </summary>
	private KeyCode DPAD_CENTER = (KeyCode)10;
	void Start () {
		es = GameObject.Find ("EventSystem").GetComponent<EventSystem> ();
		
		aniAudioPlayer = gameObject.GetComponent<AudioSource>();

		mode1 = true;

		if(GameObject.Find("GameCloudHandle") != null)
		{
			gameCloudHandle = GameObject.Find("GameCloudHandle").GetComponent<GameCloudHandle>();
		}

		StartCoroutine(BGMAudioSourcePlay());
	}

	void Update () {

		AniSoundsControll ();

		InputDetect ();

		if(quitImg.activeSelf)
		{
			BtnAudioPlay ();
		}
	}

	public void StartButtonEnter()
	{
		model.GetComponent<Animator>().SetTrigger("startButtonEnter");
		game1Logo.SetActive (false);
		startImg.SetActive (false);
		// Whole seconds since startup. BackButtonEnter uses a value of 0 to mean Start was never
		// pressed.
		startPlayTime = (int)Time.realtimeSinceStartup;
		if(gameCloudHandle != null)
		{
			 gameCloudHandle.GetGamePlayTimes();
		}		
	}

	public void ScanButtonEnter()
	{
		// With no camera, only the camera-lost notice is shown and selected. The "out" trigger and
		// the later scan step are skipped.
		if(WebCamTexture.devices.Length == 0)
		{
			SetActiveAndSelected(camerLostImg,true,true);
		}
		else
		{
			model.GetComponent<Animator>().SetTrigger("out");
			aniAudioPlayer.Stop();
			scanBtn.SetActive (false);
		}
	}

	public void CancelBtnEnter()
	{
		quitImg.SetActive (false);
		againBtn.SetActive (true);
		if(startBtn.activeSelf)
		{
			es.SetSelectedGameObject (startBtn);
		}
		if(scanBtn.activeSelf)
		{
			es.SetSelectedGameObject(scanBtn);
		}
	}

	public void AgainButtonEnter()
	{
		quitImg.SetActive (false);
		againBtn.SetActive (true);
		backBtn.SetActive (true);
		mode4 = false;
		mode1 = true;
		gamePlayTimes ++;
		model.GetComponent<Animator> ().SetTrigger ("again");
	}

	public void BackButtonEnter()
	{
		if(scanCamera.activeSelf)
		{
			// Stops the live camera feed shown on the scan plane before the scene is left.
			WebCamTexture cameraTexture = scanPlane.GetComponent<MeshRenderer>().material.mainTexture as WebCamTexture;
			cameraTexture.Stop();
			scanPlane.SetActive(false);
		}

		quitImg.SetActive (false);
		loadingImg.SetActive (true);
		// For example, Start pressed at 12.7 s is stored as 12, and Back at 80.2 s gives 80 - 12 =
		// 68 seconds of play.
		endPlayTime = (int)Time.realtimeSinceStartup - startPlayTime;
		if(startPlayTime == 0)
		{
			SceneManager.LoadScene(0,LoadSceneMode.Single);
		}
		else
		{
			gamePlayTimes ++;
			if(gameCloudHandle != null)
			{
				gameCloudHandle.OutGameAndUpdateGamePlayTime (PlayerPrefs.GetInt (openedLevelNumStr), endPlayTime, gamePlayTimes);
			}
			else
			{
				SceneManager.LoadScene(0,LoadSceneMode.Single);
			}
		}
	}

	private void AniSoundsControll()
	{
		gameAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
		// This check comes before the same-state return, so it runs every frame while "out" plays.
		// A normalizedTime above 1.1 means the clip has played once plus a tenth, and then the
		// scan camera replaces the model.
		if(gameAniState.IsName("out"))
		{
			if(gameAniState.normalizedTime > 1.1f)
			{
				scanCamera.SetActive(true);
				model.SetActive(false);
				// Each finished "out" moves the mode on by one step, from 1 to 2 to 3 to 4.
				if(mode1)
				{
					mode1 = false;
					mode2 = true;
				}
				else if(mode2)
				{
					mode2 = false;
					mode3 = true;
				}
				else if(mode3)
				{
					mode3 = false;
					mode4 = true;
				}
			}
		}

		if(tempAniStateInt == gameAniState.fullPathHash)
		{
			return;
		}

		// aniSounds is read with the same index as aniMotions, so it needs at least as many
		// entries.
		for(int i=0;i<aniMotions.Length;i++)
		{
			if(gameAniState.IsName(aniMotions[i]))
			{
				order = i;
				aniAudioPlayer.clip = aniSounds[order];
				aniAudioPlayer.Play();
			}
		}

		// The crossroad state branches the Animator to the mode that matches the number of scans
		// done so far.
		if(gameAniState.IsName("crossroad"))
		{
			if(mode1)
			{
				model.GetComponent<Animator>().SetTrigger("mode1");
				
			}
			else if(mode2)
			{
				model.GetComponent<Animator>().SetTrigger("mode2");
			}
			else if(mode3)
			{
				model.GetComponent<Animator>().SetTrigger("mode3");
			}
			else if(mode4)
			{
				model.GetComponent<Animator>().SetTrigger("mode4");
			}
		}

		if(gameAniState.IsName("dengdaikaishi"))
		{

		}

		if(gameAniState.IsName("jieshao"))
		{
			StartCoroutine(ButtonAriseIE(1f, scanBtn, true));
			// After the intro, the start button's click is rebound to begin scanning.
			startBtn.GetComponent<Button>().onClick.RemoveAllListeners();
			startBtn.GetComponent<Button>().onClick.AddListener(ScanButtonEnter);
		}

		if(gameAniState.IsName("saochudiyige"))
		{
			StartCoroutine(ButtonAriseIE(1f, scanBtn, true));
		}

		if(gameAniState.IsName("saochudierge"))
		{
			StartCoroutine(ButtonAriseIE(1f, scanBtn, true));
		}

		// At the end, the quit panel and again button appear after 15 s. Back then navigates left
		// and right only to again.
		if(gameAniState.IsName("jieshu"))
		{
			StartCoroutine(ButtonAriseIE(15f, quitImg , false));
			cancelBtn.SetActive(false);
			StartCoroutine(ButtonAriseIE(15f, againBtn , true));
			Navigation nav = backBtn.GetComponent<Button>().navigation;
			nav.mode = Navigation.Mode.Explicit;
			nav.selectOnLeft = againBtn.GetComponent<Button>();
			nav.selectOnRight = againBtn.GetComponent<Button>();
			backBtn.GetComponent<Button>().navigation = nav;
		}
		tempAniStateInt = gameAniState.fullPathHash;
	}

	void InputDetect()
	{
		// && binds tighter than ||. Joystick button 0 clicks on every release, while key 10 also
		// needs more than 0.1 s since the last press.
		if(Input.GetKeyUp(KeyCode.JoystickButton0)||(Input.GetKeyUp(DPAD_CENTER))&&buttonUpTime>0.1f)
		{
			buttonUpTime = 0;
			es.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
		}
		if(Input.GetKeyUp(KeyCode.Escape))
		{
			quitImg.SetActive(true);
			cancelBtn.SetActive(true);
			againBtn.SetActive(false);
			es.SetSelectedGameObject(cancelBtn);
			// While the quit panel is open, Back steers left and right only to Cancel.
			Navigation nav = backBtn.GetComponent<Button>().navigation;
			nav.mode = Navigation.Mode.Explicit;
			nav.selectOnLeft = cancelBtn.GetComponent<Button>();
			nav.selectOnRight = cancelBtn.GetComponent<Button>();
			backBtn.GetComponent<Button>().navigation = nav;
		}
		buttonUpTime += Time.deltaTime;
	}

	void BtnAudioPlay()
	{
		// Plays the move sound only when the selection changes. The first frame is skipped because
		// nothing was selected before.
		if((tempSelectGoForAudio != es.currentSelectedGameObject) && (tempSelectGoForAudio != null))
		{
			NextBtnAudio.Play();
		}
		tempSelectGoForAudio = es.currentSelectedGameObject;
	}

	public void GetTexture(Texture2D wt)
	{
		Texture2D canvasTexture = wt as Texture2D;
		// By the time a texture arrives, the mode has already moved past the scan that made it. So
		// mode2 stores the first scan in modeMat1, and the wall always gets the latest scan.
		if(mode2)
		{
			modeMat1.mainTexture = canvasTexture;
			wallMat.mainTexture = canvasTexture;
		}
		else if(mode3)
		{
			modeMat2.mainTexture = canvasTexture;
			wallMat.mainTexture = canvasTexture;
		}
		else if(mode4)
		{
			modeMat3.mainTexture = canvasTexture;
			wallMat.mainTexture = canvasTexture;
		}
		StartCoroutine(CapTarget());
	}

	private IEnumerator ButtonAriseIE(float sec, GameObject go, bool set)
	{
		yield return new WaitForSeconds(sec);
		// The quit panel is closed unless the object being revealed belongs to that panel.
		if(quitImg.activeSelf)
		{
			if(go != quitImg && go != cancelBtn && go != againBtn)
				quitImg.SetActive(false);
		}
		go.SetActive(true);
		if(set && es.currentSelectedGameObject != go)
		{
			es.SetSelectedGameObject(go);
		}
	}

	private void SetActiveAndSelected(GameObject go, bool isActive,bool isSelected)
	{
		go.SetActive(isActive);
		if(isSelected && go.activeSelf)
		{
			es.SetSelectedGameObject(go);
		}
	}

	public void CaputrueTarget()
	{
		StartCoroutine(CapTarget());
	}

	/// <summary>
	/// Shows the model again, plays the paste sound 0.3 s later, and hides the scan camera after
	/// one more second.
	/// </summary>
	private IEnumerator CapTarget()
	{
		model.SetActive(true);
		yield return new WaitForSeconds(0.3f);
		pastEffectAS.Play();
		yield return new WaitForSeconds(1);
		scanCamera.SetActive(false);
	}

	private IEnumerator BGMAudioSourcePlay()
	{
		// Background music starts 5 s after the scene loads.
		yield return new WaitForSeconds(5);
		bgmAudioSource.Play();
	}
}
