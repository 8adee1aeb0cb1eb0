/*
 * Runs one lesson's scan-and-color game. On wake it reads the opened lesson number from
 * PlayerPrefs and downloads that lesson's asset bundle, then fills the model, sprites, audio,
 * materials, template textures and talk clips from it. Each frame Update reads the model
 * Animator's current state; when the state changes it plays the matching talk clip, fires a mode
 * trigger at "crossroad", and shows or selects UI buttons through delayed coroutines. The mode
 * flags advance each time the "out" animation ends, and they pick the template the scan plane uses
 * and the material that GetTexture fills with the scanned texture. BackButtonEnter frees textures
 * and sends play time and play count to GameCloudHandle.
 */
using UnityEngine;
using System.Collections;
using System;
using LitJson;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;


public class Leeson1GameManager : MonoBehaviour
{
	/// <summary>
	/// Stays null until LoadingModelFromAssetBundle instantiates it, so GameAnimatorControll skips
	/// its state handling until the download has finished.
	/// </summary>
	GameObject model;
	GameObject ddGuideModel;

	public GameObject startBtn;
	public GameObject scanBtn;
	public GameObject scanCamera;

	/// <summary>
	/// Hash of the last Animator state already handled, so the per-state actions in
	/// GameAnimatorControll run once when a state is entered, not on every frame.
	/// </summary>
	int tempAniStateInt = 0;

	public GameObject againBtn;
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

	public AudioSource bgmAudioSource;
	public AudioSource gameStartAudioSource;
	public AudioSource scanOutAudioSource;
	AudioClip tempAudioClip;

	public Sprite[] selectImgSprite;//Game 2

	public Material modeMat1;//TargetTexture
	public Material modeMat2;//TargetTexture
	public Material modeMat3;//TargetTexture
	public Material modeMat4;//TargetTexture

	public Material wallMat1;//wall
	public Material wallMat2;//wall
	public Material wallMat3;//wall
	public Material wallMat4;//wall
	public Material targetColorMat;

	AsyncOperation op;

	/// <summary>
	/// The texture each mode material had before GetTexture first replaced it. OnDisable restores
	/// it, and UnloadResources treats a non-null value as a sign that the material now holds a
	/// scanned texture.
	/// </summary>
	Texture Mat1Texture;
	Texture Mat2Texture;
	Texture Mat3Texture;
	Texture Mat4Texture;

	/// <summary>
	/// Filled from the bundle in order, stopping at the first missing entry. The chain in
	/// GameAnimatorControll uses index 0 for mode2 up to index 3 for mode5.
	/// </summary>
	public Texture[] templetTexture;
	/// <summary>
	/// Parallel to aniMotions: the clip at index i plays when the Animator enters the state named
	/// aniMotions[i]. It is filled from the bundle entries "Talk{i+1}_{lesson}".
	/// </summary>
	public AudioClip[] aniSounds;
	public string[] aniMotions;

	UnityEngine.Object resources;
	UnityEngine.Object modelPreb;
	Texture2D tex;
	public GameObject camerLostImg;
	public GameObject scanTechmode;
	public GameObject guideImg;

	public AudioSource pastEffectAS;
	public AudioSource NextBtnAudio;
	public AudioSource SelectBtnAudio;

	private GameCloudHandle gameCloudHandle;
	private AudioSource aniAudioPlayer;
	/// <summary>
	/// The three confirm keys that InputDetect checks on release.
	/// </summary>
	KeyCode DPAD_CENTER = (KeyCode)10;
	KeyCode SharpDPAD_CENTER = KeyCode.A;
	/// <summary>
	/// The if/else chains test these from mode1 upward, so the lowest flag that is set decides the
	/// trigger and the template.
	/// </summary>
	bool mode1, mode2, mode3, mode4, mode5;

	/// <summary>
	/// PlayerPrefs keys. The lesson number read with the first key selects every asset name and the
	/// lesson-specific branches.
	/// </summary>
	string openedLessonNumStr = "OpenedLessonNum";
	string openedLevelNumStr = "OpenedLevelNum";
	string isGameOutedStr = "IsGameOuted";
	int order = 0;
	int gamePlayTimes = 0;
	int openedLessonNum= 0;
	int openedLevelNum = 0;
	DateTime startPlayTime;
	TimeSpan durTimes;
	/// <summary>
	/// Seconds since the last accepted confirm key. A press counts only after more than one second,
	/// which debounces repeated key-up events.
	/// </summary>
	float buttonUpTime;
	bool isFirstPlay = false;
	bool isGame2FristPlay = false;

	WebCamTexture cameraTexture;
	/// <summary>
	/// Selection seen at the end of the previous BtnAudioPlay, used to detect that the selection
	/// has moved.
	/// </summary>
	GameObject tempSelectGoForAudio;
	/// <summary>
	/// Selection from just before the quit page opened, restored when the page is cancelled.
	/// </summary>
	GameObject tempSelectGoForQuit;
	/// <summary>
	/// Selection from the last frame, put back by Update whenever the EventSystem has none.
	/// </summary>
	GameObject tempSelectGoForSharpTV;

	public	Text t1;
	AnimatorStateInfo gameAniState;
	EventSystem es;

	void Awake()
	{
		// Keeps the screen on while the game waits on animations and camera input.
		Screen.sleepTimeout = UnityEngine.SleepTimeout.NeverSleep;
		openedLessonNum = PlayerPrefs.GetInt (openedLessonNumStr);
		openedLevelNum = PlayerPrefs.GetInt (openedLevelNumStr);

		// Lessons 2 and 5 rename the motion states. This must run before the loading coroutine,
		// because its talk-clip loop walks aniMotions.Length and each clip index pairs with a name
		// here.
		if (PlayerPrefs.GetInt (openedLessonNumStr) == 2) {
			aniMotions [0] = "jieshao";
			aniMotions [1] = "saochu1";
			aniMotions [2] = "dengdaisaomiao2";
			aniMotions [3] = "weiba";
			aniMotions [4] = "yanjing";
			aniMotions [5] = "shenti";
			aniMotions [6] = "qi";
			aniMotions [7] = "saochuzhihou";
		}
		if (PlayerPrefs.GetInt (openedLessonNumStr) == 5) {
			aniMotions [0] = "jieshao";
			aniMotions [1] = "saochuzhihou";
			aniMotions [2] = string.Empty;
			aniMotions [3] = string.Empty;
			aniMotions [4] = string.Empty;
		} 


		// Starts the download. Everything that needs model waits on its completion.
		StartCoroutine (LoadingModelFromAssetBundle ());
	}

	// Use this for initialization
	void Start()
	{
		// Update uses es on every frame, so a GameObject named "EventSystem" must exist in the
		// scene.
		es = GameObject.Find ("EventSystem").GetComponent<EventSystem> ();
		aniAudioPlayer = this.gameObject.GetComponent<AudioSource> ();
		// Starts the mode sequence at its first step.
		mode1 = true;

		if (GameObject.Find ("GameCloudHandle") != null) {
			gameCloudHandle = GameObject.Find ("GameCloudHandle").GetComponent<GameCloudHandle> ();
		}
		// Background music starts after a 5-second delay.
		StartCoroutine (BGMAudioSourcePlay ());

		isFirstPlay = true;
	}

	// Update is called once per frame
	void Update()
	{
		GameAnimatorControll ();
		InputDetect ();
		// Selection sounds play only while the quit page, the again page or the selection panel is
		// visible.
		if (quitPage.activeSelf || againPage.activeSelf||selectBtn.activeSelf) {
			BtnAudioPlay ();
		}
		// Puts back last frame's selection when nothing is selected, so keys always have a target.
		// The selection is recorded only after this restore.
		if (es.currentSelectedGameObject == null) {
			es.SetSelectedGameObject (tempSelectGoForSharpTV);
		}
		tempSelectGoForSharpTV = es.currentSelectedGameObject;
	}

	public void StartButtonEnter()
	{
		// Cancels the 6-second auto-start from the "dengdaikaishi" state. It was started by name,
		// so it can be stopped by name, and a manual press and the timeout do not both fire.
		StopCoroutine ("WaitForStartGame");
		model.GetComponent<Animator>().SetTrigger("startButtonEnter");
		game1Logo.SetActive (false);
		startImg.SetActive (false);
		// Start of the play time that BackButtonEnter reports.
		startPlayTime = DateTime.Now;
		if (gameCloudHandle != null) {
			gameCloudHandle.GetGamePlayTimes ();
		}
	}

	public void ScanButtonEnter()
	{
		// Without any camera, shows and selects camerLostImg; Escape then leaves through
		// BackButtonEnter.
		if (WebCamTexture.devices.Length == 0) {
			SetActiveAndSelected(camerLostImg, true, true);
		} 
		else {
			guideImg.SetActive (false);
			// Once the "out" state has played through, GameAnimatorControll hides the model and
			// advances the mode.
			model.GetComponent<Animator>().SetTrigger("out");
			aniAudioPlayer.Stop ();
			scanCamera.SetActive(true);
			scanBtn.SetActive(false);
		}
	}
	public void CancelBtnEnter()
	{
		// Later checks override earlier ones: the scan button wins over the start button, and if
		// neither is visible the selection from before the quit page comes back.
		if (startImg.activeSelf) {
			es.SetSelectedGameObject (startBtn);
		}
		if (scanBtn.activeSelf) {
			es.SetSelectedGameObject (scanBtn);

		}
		if (!scanBtn.activeSelf && !startImg.activeSelf) {
			es.SetSelectedGameObject (tempSelectGoForQuit);	
		}
		quitPage.SetActive (false);
		againPage.SetActive (false);
	}

	public void AgainButtonEnter()
	{
		againPage.SetActive (false);
		// Clears mode4 and sets mode1. Because the chains test mode1 first, the next "crossroad"
		// fires "mode1" whatever other flag is still set.
		mode4 = false;
		mode1 = true;
		gamePlayTimes++;
		model.GetComponent<Animator> ().SetTrigger ("again");
	}

	public void BackButtonEnter()
	{
		// All coroutines stop first and UnloadResources starts after that; in the other order the
		// unload coroutine would itself be stopped.
		StopAllCoroutines ();
		PlayerPrefs.SetInt (isGameOutedStr, 1);

		StartCoroutine (UnloadResources ());

		// The webcam texture is only stopped if scanning is in progress.
		if (scanCamera.activeSelf) {
		WebCamTexture cameraTexture = scanPlane.GetComponent<MeshRenderer> ().material.mainTexture as WebCamTexture;
		cameraTexture.Stop ();
		scanPlane.SetActive (false);
		}

		quitPage.SetActive(false);
		// With loadingImg visible, InputDetect ignores Escape, so leaving cannot be triggered
		// twice.
		loadingImg.SetActive(true);
		// Measured from startPlayTime, which StartButtonEnter sets.
		durTimes = (DateTime.Now - startPlayTime);


		gamePlayTimes++;
		t1.text = "durTimes:  " + durTimes + "gamePlayTimes:   " + gamePlayTimes + "openedLevelNum:   " + PlayerPrefs.GetInt (openedLevelNumStr) + "isGameOuted:   " + PlayerPrefs.GetInt (isGameOutedStr);

		// Payload order is lesson number, duration, play count, delivered by SendMessage to the
		// handle's "OutGameAndUpdateGamePlayTime".
		object[] gamePlayData = new object[] {
			openedLessonNum,
			durTimes,
			gamePlayTimes
		};

		if (gameCloudHandle != null) {
			gameCloudHandle.gameObject.SendMessage ("OutGameAndUpdateGamePlayTime", gamePlayData);
		}
	}


	void GameAnimatorControll()
	{
		// Ducks the music to 0.1 while a talk clip plays. Afterwards it rises 0.001 per frame
		// until just above 0.25; going from 0.1 to 0.25 takes about 150 frames, about 2.5 s at 60
		// fps.
		if (aniAudioPlayer.isPlaying) {
			bgmAudioSource.volume = 0.1f;	
		} 
		else {
			if (bgmAudioSource.volume <= 0.25f) {
				bgmAudioSource.volume += 0.001f;
			}
		} 
		if (model == null) {
			return;
		}

		gameAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);

		// "out" is checked on every frame, before the hash check, because it waits on
		// normalizedTime. A value above 1.1 means the state has played past its end by a tenth of
		// its length.
		if (gameAniState.IsName (("out"))) {
			if (ddGuideModel.activeSelf) {
				ddGuideModel.SetActive (false);
			}
			if (gameAniState.normalizedTime > 1.1f) {
				model.SetActive (false);
				// Each finished "out" moves one step. For example, the first one sets mode2, shows
				// templetTexture[0] on the target plane and tells the scan plane "0".
				if (mode1 == true) {
					mode1 = false;
					mode2 = true;
					if (templetTexture [0] != null) {
						targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = templetTexture [0];
						scanPlane.SendMessage ("TempletTextureChanged", "0");
					}
				} else if (mode2) {
					mode2 = false;
					mode3 = true;
					if (templetTexture [1] != null) {
						targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = templetTexture [1];
						scanPlane.SendMessage ("TempletTextureChanged", "1");
					}
				} else if (mode3) {
					mode3 = false;
					mode4 = true;
					if (templetTexture [2] != null) {
						targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = templetTexture [2];
						scanPlane.SendMessage ("TempletTextureChanged", "2");
					}
				} else if (mode4) {
					mode4 = false;
					mode5 = true;
					if (templetTexture [3] != null) {
						targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = templetTexture [3];
						scanPlane.SendMessage ("TempletTextureChanged", "3");
					}
				}
			}
		}
		// The rest runs only on the frame the state changes.
		if (tempAniStateInt == gameAniState.fullPathHash) {
			return;
		} 

		// No break, so the last name that matches sets order. A null clip leaves the previous clip
		// unplayed.
		for (int i = 0; i < aniMotions.Length; i++) {	
			if (gameAniState.IsName (aniMotions [i])) {
				order = i;
				if (aniSounds [order] != null) {
					aniAudioPlayer.clip = aniSounds [order];
					aniAudioPlayer.Play ();
				}
			} 
		}

		// The "crossroad" state branches on the trigger named after the lowest mode flag that is
		// set.
		if (gameAniState.IsName ("crossroad")) {
			if (mode1) {
				model.GetComponent<Animator> ().SetTrigger ("mode1");
			} else if (mode2) {
				model.GetComponent<Animator> ().SetTrigger ("mode2");
			} else if (mode3) {
				model.GetComponent<Animator> ().SetTrigger ("mode3");
			} else if (mode4) {
				model.GetComponent<Animator> ().SetTrigger ("mode4");

			} else if (mode5) {
				model.GetComponent<Animator> ().SetTrigger ("mode5");
			}
		}

		if (gameAniState.IsName ("dengdaikaishi")) {
			// Started by name so StartButtonEnter can stop it.
			StartCoroutine ("WaitForStartGame",6f);
		}

		// The first intro shows scanTechmode. Each intro brings up and selects the scan button
		// after 1 second.
		if (gameAniState.IsName ("jieshao")) {
			if (isFirstPlay) {
				scanTechmode.SetActive (true);
				isFirstPlay = false;
			}
			if (!bgmAudioSource.isPlaying) {
				bgmAudioSource.Play ();
			}
			StartCoroutine (ButtonAriseIE (1, scanBtn, true));
		}
			
		// Lesson 2 handles its own states here, saves the hash and returns, so the general
		// handling below never runs for it.
		if (openedLessonNum == 2) {

			if (gameAniState.IsName ("saochu1")) {
				// The first "saochu1" entry fires "fristplay"; later entries fire "moreplay".
				if (!isGame2FristPlay) {
					model.GetComponent<Animator>().SetTrigger("fristplay");
					isGame2FristPlay = true;		
				} else if (isGame2FristPlay) {
					model.GetComponent<Animator>().SetTrigger("moreplay");
				}
				scanTechmode.SetActive (false);
			}

			if (gameAniState.IsName ("dengdaisaomiao2") || gameAniState.IsName ("dengdaisaomiao3")) {
				selectBtn.SetActive (true);
				// The first sprite is set only while the image has none. The image then turns on
				// through a zero-delay coroutine, a frame later.
				if (selectImg.GetComponent<Image> ().sprite == null) {
					selectImg.GetComponent<Image> ().sprite = selectImgSprite [0];
					StartCoroutine (WaitForGoActiveOrInactive (selectImg, true, 0f));
				} 
				else {
					selectImg.SetActive (true);
				}
				// With no remembered button, the fourth Button under selectBtn (index 3) is
				// selected. A remembered Btn1–Btn4 is cleared and selected again so its selection
				// takes effect anew.
				if (tempSelectGoForAudio == null) {
					es.SetSelectedGameObject (selectBtn.GetComponentsInChildren<Button> () [3].gameObject);
				} else if (tempSelectGoForAudio.name == "Btn1" || tempSelectGoForAudio.name == "Btn2" || tempSelectGoForAudio.name == "Btn3" || tempSelectGoForAudio.name == "Btn4") {
					es.SetSelectedGameObject (null);
					es.SetSelectedGameObject (tempSelectGoForAudio);
				}
			}

			// The scan-out sound plays 1.5 s after any "saochu" state begins.
			if (gameAniState.IsName ("saochu1") || gameAniState.IsName ("saochu2") || gameAniState.IsName ("saochu3") || gameAniState.IsName ("saochu4")) {
				StartCoroutine (ScanOutAudioSourcePlay (1.5f));
			}

			if (gameAniState.IsName ("dengdaisaomiao1") || gameAniState.IsName ("dengdaisaomiao2") || gameAniState.IsName ("dengdaisaomiao3")) {
				guideImg.SetActive (true);
				if (gameAniState.IsName ("dengdaisaomiao1")) {
					ddGuideModel.SetActive (true);
				}
				if (gameAniState.IsName ("dengdaisaomiao2") || gameAniState.IsName ("dengdaisaomiao3")) {
					guideImg.GetComponent<Animator> ().SetTrigger ("arrowguide");
				}

			}
			tempAniStateInt = gameAniState.fullPathHash;			
			return;
		}

		if (gameAniState.IsName ("dengdaisaomiao1") || gameAniState.IsName ("dengdaisaomiao2") || gameAniState.IsName ("dengdaisaomiao3")) {
			guideImg.SetActive (true);
			if (gameAniState.IsName ("dengdaisaomiao1")) {
				// The guide model appears only for lessons 1, 4 and 5.
				if (openedLessonNum == 1 || openedLessonNum == 4 || openedLessonNum == 5) {
					ddGuideModel.SetActive (true);
				}
			} 
		}


		if (gameAniState.IsName ("saochu1") || gameAniState.IsName ("saochu2") || gameAniState.IsName ("saochu3") || gameAniState.IsName ("saochu4")) {
				scanTechmode.SetActive (false);
				// The scan button returns after the state's length; a 3-second clip brings it back
				// 3 s after entry.
				StartCoroutine (ButtonAriseIE (gameAniState.length, scanBtn, true));
		}
		if (gameAniState.IsName ("jieshu")) {
			scanBtn.SetActive (false);
			// The again page appears unselected and againBtn is selected, both after the clip
			// length. Quit's left and right navigation both lead to againBtn.
			StartCoroutine (ButtonAriseIE (gameAniState.length, againPage, false));
			StartCoroutine (ButtonAriseIE (gameAniState.length, againBtn, true));
			Navigation nav = quitBtn.GetComponent<Button> ().navigation;
			nav.mode = Navigation.Mode.Explicit;
			nav.selectOnLeft = againBtn.GetComponent<Button> ();
			nav.selectOnRight = againBtn.GetComponent<Button> ();
			quitBtn.GetComponent<Button> ().navigation = nav;
		}


		tempAniStateInt = gameAniState.fullPathHash;

	}
		
	void InputDetect()
	{
		// Confirm acts on key release and only after more than 1 s since the last accepted press.
		// During scanning it is ignored unless the quit page is open, and in that case the timer
		// is not reset.
		if (Input.GetKeyUp(DPAD_CENTER) || Input.GetKeyUp(SharpDPAD_CENTER) || Input.GetKeyUp(KeyCode.L)) {
			if (buttonUpTime > 1f) {
				if(scanCamera.activeSelf && !quitPage.activeSelf){
					return;
				}
				// The timer is reset before the selection check, so a press with no usable
				// selection still starts a new 1-second window.
				buttonUpTime = 0;
				// The selected object and its parent must be active. The object must also carry a
				// Button, because its onClick is invoked directly.
				if (es.currentSelectedGameObject == null || !es.currentSelectedGameObject.activeSelf || !es.currentSelectedGameObject.transform.parent.gameObject.activeSelf) {
					return;
				}
				es.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke ();
			}
		}
		// Escape priority: ignored while loading; leaves the game if the camera-lost image is
		// showing; closes an open quit page; ignored on the again page; otherwise opens the quit
		// page with cancel selected.
		if (Input.GetKeyUp(KeyCode.Escape)) {
			if(loadingImg.activeSelf){
				return;
			}
			if (camerLostImg.activeSelf) {
				BackButtonEnter ();
				return;
			}
			if(quitPage.activeSelf){
				quitPage.SetActive(false);
				es.SetSelectedGameObject (tempSelectGoForQuit);
				return;
			}

			else if (againPage.activeSelf) {
				return;
			} 

			else {
				tempSelectGoForQuit = es.currentSelectedGameObject;
				quitPage.SetActive (true);

				es.SetSelectedGameObject (cancelBtn);
			}
		}

		// Accumulates on every frame, including frames with no key.
		buttonUpTime += Time.deltaTime;
	}

	void BtnAudioPlay()
	{
		
	
			// Sounds play only when the selection has moved since the last call.
			if (tempSelectGoForAudio != es.currentSelectedGameObject) {
				if (openedLessonNum == 2) {
					// In lesson 2 the first change only caches NextBtnAudio's clip and plays
					// nothing.
					if (tempAudioClip == null) {
						tempAudioClip = NextBtnAudio.clip;
					} else {
						// Btn1 counts only when arriving from Btn2–Btn4. Arriving at it from any
						// other button falls through to the plain navigation sound at the end.
						if (es.currentSelectedGameObject.name == "Btn1" && (tempSelectGoForAudio.name == "Btn1" || tempSelectGoForAudio.name == "Btn2" || tempSelectGoForAudio.name == "Btn3" || tempSelectGoForAudio.name == "Btn4")) {
								selectImg.GetComponent<Image>().sprite = selectImgSprite[0];
								selectImg.SetActive (true);
								// Each option button pairs a sprite with a talk clip: Btn1 uses
								// sprite 0 and clip 4, Btn2 sprite 1 and clip 5, Btn3 sprite 2 and
								// clip 6, Btn4 sprite 3 and clip 3.
								SelectBtnAudio.clip = aniSounds [4];
								SelectBtnAudio.Play ();
						}
						else if (es.currentSelectedGameObject.name == "Btn2") {
						selectImg.GetComponent<Image>().sprite = selectImgSprite[1];
							selectImg.SetActive (true);
						SelectBtnAudio.clip = aniSounds [5];
						SelectBtnAudio.Play ();
					} else if (es.currentSelectedGameObject.name == "Btn3") {
						selectImg.GetComponent<Image>().sprite = selectImgSprite[2];
							selectImg.SetActive (true);
						SelectBtnAudio.clip = aniSounds [6];
						SelectBtnAudio.Play ();
					} else if (es.currentSelectedGameObject.name == "Btn4") {
						selectImg.GetComponent<Image>().sprite = selectImgSprite[3];
							selectImg.SetActive (true);
						SelectBtnAudio.clip = aniSounds [3];
						SelectBtnAudio.Play ();
					} else if (tempSelectGoForAudio != null) {
						if (tempAudioClip != null) {
							NextBtnAudio.clip = tempAudioClip;
							NextBtnAudio.Play ();
						} else {
							NextBtnAudio.Play ();
						}
					}
					}
				} else {
					NextBtnAudio.Play ();
				}

			}

		tempSelectGoForAudio = es.currentSelectedGameObject;
	}

	public void GetTexture(Texture2D wt)
	{
		// Kept in tex so UnloadResources can destroy it.
		tex = wt;
		// Lesson 5 always writes to the first material pair, then picks a random mode and shows
		// the model.
		if (openedLessonNum == 5) {
			// The original texture is saved only once, so a restore brings back the bundle's
			// texture and not an earlier scan.
			if (Mat1Texture == null && modeMat1.mainTexture != null) {
				Mat1Texture = modeMat1.mainTexture;
			}
				modeMat1.mainTexture = tex;
				wallMat1.mainTexture = tex;
				Game5ModeSelect ();
				StartCoroutine (CapTarget ());
				return;
			}

			// Because "out" has already advanced the flags, mode2 means the first scan and fills
			// material 1, and so on up to mode5 and material 4.
			if (mode2) {
				if (Mat1Texture == null && modeMat1.mainTexture != null) {
					Mat1Texture = modeMat1.mainTexture;
				}
				modeMat1.mainTexture = tex;
				wallMat1.mainTexture = tex;
			} else if (mode3) {
				if (Mat2Texture == null && modeMat2.mainTexture != null) {
					Mat2Texture = modeMat2.mainTexture;
				}
				modeMat2.mainTexture = tex;
				// A missing wall material for this step falls back to the first wall material.
				if (wallMat2 == null) {
					wallMat1.mainTexture = tex;
				} else {
					wallMat2.mainTexture = tex;
				}
			} else if (mode4) {
				if (Mat3Texture == null && modeMat3.mainTexture != null) {
					Mat3Texture = modeMat3.mainTexture;
				}
				modeMat3.mainTexture = tex;
				if (wallMat3 == null) {
					wallMat1.mainTexture = tex;
				} else {
					wallMat3.mainTexture = tex;
				}
			} else if (mode5) {
				if (Mat4Texture == null && modeMat4.mainTexture != null) {
					Mat4Texture = modeMat4.mainTexture;
				}
				modeMat4.mainTexture = tex;
				if (wallMat4 == null) {
					wallMat1.mainTexture = tex;
				} else {
					wallMat4.mainTexture = tex;
				}
			}

			// Shows the model wearing the new texture and closes the camera.
			StartCoroutine (CapTarget ());
		}

		public void Game2SelectBtn(int selectNum)
		{
		// Same camera check as ScanButtonEnter.
		if (WebCamTexture.devices.Length == 0) {
			SetActiveAndSelected(camerLostImg, true, true);

		} 
		else {
			guideImg.SetActive (false);
			model.GetComponent<Animator>().SetTrigger("out");
			aniAudioPlayer.Stop ();
			scanCamera.SetActive (true);

			// Each choice sets exactly one flag and a template: 1 uses index 1, 2 uses 0, 3 uses
			// 1, 4 uses 2 and 5 uses 3. Any other number leaves the flags as they were.
			switch (selectNum) {
			case 1:

				mode1 = true;
				mode2 = false;
				mode3 = false;
				mode4 = false;
				mode5 = false;
				targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = templetTexture [1];
				scanPlane.SendMessage ("TempletTextureChanged", "1");
				break;
			case 2:
				mode1 = false;
				mode2 = true;
				mode3 = false;
				mode4 = false;
				mode5 = false;
				targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = templetTexture [0];
				scanPlane.SendMessage ("TempletTextureChanged", "0");
				break;
			case 3:
				mode1 = false;
				mode2 = false;
				mode3 = true;
				mode4 = false;
				mode5 = false;
				targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = templetTexture [1];
				scanPlane.SendMessage ("TempletTextureChanged", "1");
				break;
			case 4:
				mode1 = false;
				mode2 = false;
				mode3 = false;
				mode4 = true;
				mode5 = false;
				targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = templetTexture [2];
				scanPlane.SendMessage ("TempletTextureChanged", "2");
				break;
			case 5:
				mode1 = false;
				mode2 = false;
				mode3 = false;
				mode4 = false;
				mode5 = true;
				targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = templetTexture [3];
				scanPlane.SendMessage ("TempletTextureChanged", "3");
				break;
			}

			selectBtn.SetActive (false);
			selectImg.SetActive (false);
			model.SetActive (false);
		}
	}

	public void Game5ModeSelect()
	{
		targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = templetTexture [0];
		scanPlane.SendMessage ("TempletTextureChanged", "0");
		int mode = 6;
		// The integer Random.Range excludes its upper bound, so this returns 2 to 5 and sets
		// exactly one of mode2 to mode5.
		mode = UnityEngine.Random.Range (2,6);
		switch (mode) {
		case 1:
			mode1 = true;
			mode2 = false;
			mode3 = false;
			mode4 = false;
			mode5 = false;
			break;
		case 2:
			mode1 = false;
			mode2 = true;
			mode3 = false;
			mode4 = false;
			mode5 = false;
			break;
		case 3:
			mode1 = false;
			mode2 = false;
			mode3 = true;
			mode4 = false;
			mode5 = false;
			break;
		case 4:
			mode1 = false;
			mode2 = false;
			mode3 = false;
			mode4 = true;
			mode5 = false;
			break;
		case 5:
			mode1 = false;
			mode2 = false;
			mode3 = false;
			mode4 = false;
			mode5 = true;
			break;
		}


	}

	IEnumerator ButtonAriseIE(float sec, GameObject go, bool set)
	{
		yield return new WaitForSeconds (sec);
		// After the delay, an open quit page is closed unless the item is the quit page itself,
		// cancelBtn or againBtn. This keeps a timed button from appearing under the page.
		if (quitPage.activeSelf && go!=quitPage && go!=cancelBtn && go!=againBtn) {
			quitPage.SetActive (false);
		}
		go.SetActive (true);
		if (set && es.currentSelectedGameObject!=go) {
			es.SetSelectedGameObject (go);
		}
	}

	void SetActiveAndSelected(GameObject go, bool isActive, bool isSelected)
	{
		go.SetActive (isActive);
		// Selects only if the object ended up active.
		if (isSelected && go.activeSelf) {
			es.SetSelectedGameObject (go);
		}
	}

	public void CaputrueTarget()
	{
		StartCoroutine (CapTarget ());
	}

	/// <summary>
	/// Restores each material's saved original texture.
	/// </summary>
	void OnDisable()
	{
		if (Mat1Texture != null) {
			modeMat1.mainTexture = Mat1Texture;
		}
		if (Mat2Texture != null) {
			modeMat2.mainTexture = Mat2Texture;
		}
		if (Mat3Texture != null) {
			modeMat3.mainTexture = Mat3Texture;
		}
		if (Mat4Texture != null) {
			modeMat4.mainTexture = Mat4Texture;
		}
	}

	void PlayingMovieOnUnityMoviePlayer() 
	{
		string movieUrl;
		// Reads the text resource "Video/VideoURL" as JSON and picks the key "FOUNDURL" followed
		// by the lesson number.
		JsonData urlList= JsonMapper.ToObject ((Resources.Load ("Video/VideoURL")).ToString());
		movieUrl = (urlList ["FOUNDURL" + PlayerPrefs.GetInt (openedLessonNumStr).ToString ()]).ToString ();

		Handheld.PlayFullScreenMovie (movieUrl, Color.black, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFit);
	}

	IEnumerator Loading(int scene)
	{
		// For any scene but 1, starts an async load held back from activating. After 1 second it
		// activates whatever operation op holds.
		if (scene != 1) {
			op = SceneManager.LoadSceneAsync (scene);
			op.allowSceneActivation = false;
		} 
		yield return new WaitForSeconds(1);
		op.allowSceneActivation = true;

	}

	IEnumerator CapTarget()
	{
		// The model shows first; 0.3 s later the paste sound plays; then a zero-second wait gives
		// one more frame before the scan camera closes.
		model.SetActive (true);
		yield return new WaitForSeconds(0.3f);
		pastEffectAS.Play ();
		yield return new WaitForSeconds(0f);
		scanCamera.SetActive(false);
	}

	IEnumerator BGMAudioSourcePlay()
	{
		yield return new WaitForSeconds (5);
		bgmAudioSource.Play ();
	}


	IEnumerator ScanOutAudioSourcePlay(float sec)
	{
		yield return new WaitForSeconds (sec);
		// Plays only if the bundle supplied a scan-out clip.
		if (scanOutAudioSource.clip != null) {
			scanOutAudioSource.Play ();
		} 
	}

	IEnumerator WaitForChangeSelectBtn(GameObject go, int sec)
	{
		// Clears the selection for sec seconds, then selects go.
		es.SetSelectedGameObject (null);
		yield return new WaitForSeconds (sec);
		es.SetSelectedGameObject (go);
	}
	

	IEnumerator LoadingModel()
	{
		modelPreb = Resources.Load("Game/DanDanGuide/DanDanGuideModel", typeof(GameObject));
		ddGuideModel = (GameObject)Instantiate (modelPreb);
		modelPreb = null;
		yield return new WaitForSeconds(0);
		// The lesson number is part of both the folder and the name; lesson 3 loads
		// "Game/3/model/game3model".
		modelPreb = Resources.Load("Game/" + openedLessonNum + "/model/game"+openedLessonNum+"model", typeof(GameObject));
		model = (GameObject)Instantiate (modelPreb);
		modelPreb = null;
	}
		

	IEnumerator LoadingModelFromAssetBundle()
	{
		modelPreb = Resources.Load("Game/DanDanGuide/DanDanGuideModel", typeof(GameObject));
		ddGuideModel = (GameObject)Instantiate (modelPreb);
		modelPreb = null;
		// Lessons 1–5 each have their own bundle; any other number uses a default bundle.
		string path = string.Empty;
		if (openedLessonNum==1) {
			path = "http://cdn.example/2017/03/28/d8e0f27e4028f15d800157250fddb31b.unity3d";
		} else if (openedLessonNum==2) {
			path = "http://cdn.example/2017/03/28/39f651c4401b3d7780fbea4267a25dd5.unity3d";
		} else if (openedLessonNum==3) {
			path = "http://cdn.example/2017/03/28/95e3311f40a0fc9680f7508bd7df30f1.unity3d";
		} else if (openedLessonNum==4) {
			path = "http://cdn.example/2017/03/28/0f5978cb40f0d84a80fed39ba3cf3364.unity3d";
		} else if (openedLessonNum==5) {
			path = "http://cdn.example/2017/03/28/721c72dd40b1662680d8412dd859e531.unity3d";
		} else {
			path = "http://cdn.example/2017/03/27/3a518fbc407dc838805d1b1054792d1b.unity3d";
		}
		// Version 1: a cached copy with this version is reused instead of downloading again.
		WWW bundle = WWW.LoadFromCacheOrDownload(path, 1);  
		yield return bundle;
		// On a download error or missing bundle the game returns to scene 0. model stays null and
		// loadingImg stays up.
		if (!string.IsNullOrEmpty (bundle.error) || bundle.assetBundle == null) {
			SceneManager.LoadScene (0);
			yield break;
		}
		// Asset names carry the lesson number as a suffix; lesson 2 loads "game2model", "Mat1_2",
		// "WallMat1_2" and so on.
		modelPreb = bundle.assetBundle.LoadAsset("game"+openedLessonNum+"model", typeof(GameObject));
		model = (GameObject)Instantiate (modelPreb);
		modelPreb = null;
		resources = bundle.assetBundle.LoadAsset("game_bg"+openedLessonNum, typeof(Sprite));
		startImg.GetComponent<Image>().sprite=resources as Sprite;
		resources = null;
		resources = bundle.assetBundle.LoadAsset("game_logo"+openedLessonNum, typeof(Sprite));
		game1Logo.GetComponent<Image>().sprite=resources as Sprite;
		resources = null;
		resources = bundle.assetBundle.LoadAsset("BGM"+openedLessonNum, typeof(AudioClip));
		bgmAudioSource.clip = resources as AudioClip;
		resources = null;
		resources = bundle.assetBundle.LoadAsset("Start"+openedLessonNum, typeof(AudioClip));
		gameStartAudioSource.clip = resources as AudioClip;
		resources = null;
		gameStartAudioSource.Play ();
		resources = bundle.assetBundle.LoadAsset( "ScanOutAudio"+openedLessonNum, typeof(AudioClip));
		scanOutAudioSource.clip=resources as AudioClip;
		resources = null;

		// These replace the materials set in the Inspector, so GetTexture and OnDisable work on
		// the bundle's materials.
		resources = bundle.assetBundle.LoadAsset("Mat1_"+openedLessonNum, typeof(Material));
		modeMat1 = resources as Material;
		resources = null;
		resources = bundle.assetBundle.LoadAsset("Mat2_"+openedLessonNum, typeof(Material));
		modeMat2 = resources as Material;
		resources = null;
		resources = bundle.assetBundle.LoadAsset("Mat3_"+openedLessonNum, typeof(Material));
		modeMat3 = resources as Material;
		resources = null;
		resources = bundle.assetBundle.LoadAsset("Mat4_"+openedLessonNum, typeof(Material));
		modeMat4 = resources as Material;
		resources = null;

		resources = bundle.assetBundle.LoadAsset("WallMat1_"+openedLessonNum, typeof(Material));
		wallMat1 = resources as Material;
		resources = null;
		resources = bundle.assetBundle.LoadAsset("WallMat2_"+openedLessonNum, typeof(Material));
		wallMat2 = resources as Material;
		resources = null;
		resources = bundle.assetBundle.LoadAsset("WallMat3_"+openedLessonNum, typeof(Material));
		wallMat3 = resources as Material;
		resources = null;
		resources = bundle.assetBundle.LoadAsset("WallMat4_"+openedLessonNum, typeof(Material));
		wallMat4 = resources as Material;
		resources = null;

		resources = bundle.assetBundle.LoadAsset("targetcolor"+openedLessonNum, typeof(Texture));
		targetColorMat.mainTexture =resources as Texture;
		resources = null;

		// Stops at the first missing template. Slots after it keep their Inspector values, and the
		// array needs as many slots as templates found.
		for (int i = 0; i < 4; i++) {
			int temp = i + 1;
			resources = bundle.assetBundle.LoadAsset("templet"+temp+"_"+openedLessonNum,typeof(Texture));
			if (resources != null) {
				templetTexture[i] = resources as Texture;
				resources = null;
			} else {
				break;
			}
		}

		// Does not stop on a gap; a missing clip leaves that slot unchanged. aniSounds must be at
		// least as long as aniMotions.
		for (int i = 0; i < aniMotions.Length; i++) {
			int temp = i + 1;
			resources = bundle.assetBundle.LoadAsset("Talk"+temp+"_"+openedLessonNum, typeof(AudioClip));
			if (resources != null) {
				aniSounds[i]=resources as AudioClip;
				resources = null;	
			}
		}

		// Up to six selection sprites, stopping at the first missing one.
		for (int i = 0; i < 6; i++) {
			int temp = i + 1;
			resources = bundle.assetBundle.LoadAsset("select"+temp+"_"+openedLessonNum, typeof(Sprite));
			if (resources != null) {
				selectImgSprite[i] = resources as Sprite;
				resources = null;
			} else {
				break;
			}
		}
		loadingImg.SetActive (false);
		// With false, the bundle is released but the assets loaded from it stay usable.
		bundle.assetBundle.Unload (false);
	}


	/// <summary>
	/// Resources-folder version of the bundle loader, using "Game/{lesson}/Image", "Audio" and
	/// "Material" subfolders with the same asset names.
	/// </summary>
	IEnumerator LoadingGameResource()
	{
		yield return new WaitForSeconds(0);
		resources = Resources.Load("Game/" + openedLessonNum + "/Image/game_bg"+openedLessonNum, typeof(Sprite));
		startImg.GetComponent<Image>().sprite=resources as Sprite;
		resources = null;
		resources = Resources.Load("Game/" + openedLessonNum + "/Image/game_logo"+openedLessonNum, typeof(Sprite));
		game1Logo.GetComponent<Image>().sprite=resources as Sprite;
		resources = null;
		resources = Resources.Load("Game/" + openedLessonNum + "/Audio/BGM"+openedLessonNum, typeof(AudioClip));
		bgmAudioSource.clip = resources as AudioClip;
		resources = null;
		resources = Resources.Load("Game/" + openedLessonNum + "/Audio/Start"+openedLessonNum, typeof(AudioClip));
		gameStartAudioSource.clip = resources as AudioClip;
		resources = null;
		gameStartAudioSource.Play ();
		resources = Resources.Load( "Game/" + openedLessonNum + "/Audio/ScanOutAudio"+openedLessonNum, typeof(AudioClip));
		scanOutAudioSource.clip=resources as AudioClip;
		resources = null;

		resources = Resources.Load("Game/" + openedLessonNum + "/Material/Mat1_"+openedLessonNum, typeof(Material));
		modeMat1 = resources as Material;
		resources = null;
		resources = Resources.Load("Game/" + openedLessonNum + "/Material/Mat2_"+openedLessonNum, typeof(Material));
		modeMat2 = resources as Material;
		resources = null;
		resources = Resources.Load("Game/" + openedLessonNum + "/Material/Mat3_"+openedLessonNum, typeof(Material));
		modeMat3 = resources as Material;
		resources = null;
		resources = Resources.Load("Game/" + openedLessonNum + "/Material/Mat4_"+openedLessonNum, typeof(Material));
		modeMat4 = resources as Material;
		resources = null;

		resources = Resources.Load("Game/" + openedLessonNum + "/Material/WallMat1_"+openedLessonNum, typeof(Material));
		wallMat1 = resources as Material;
		resources = null;
		resources = Resources.Load("Game/" + openedLessonNum + "/Material/WallMat2_"+openedLessonNum, typeof(Material));
		wallMat2 = resources as Material;
		resources = null;
		resources = Resources.Load("Game/" + openedLessonNum + "/Material/WallMat3_"+openedLessonNum, typeof(Material));
		wallMat3 = resources as Material;
		resources = null;
		resources = Resources.Load("Game/" + openedLessonNum + "/Material/WallMat4_"+openedLessonNum, typeof(Material));
		wallMat4 = resources as Material;
		resources = null;

		resources = Resources.Load("Game/" + openedLessonNum + "/Image/targetcolor"+openedLessonNum, typeof(Texture));
		targetColorMat.mainTexture =resources as Texture;
		resources = null;

		for (int i = 0; i < 4; i++) {
			int temp = i + 1;
			resources = Resources.Load("Game/" + openedLessonNum + "/Image/templet" + temp + "_" + openedLessonNum, typeof(Texture));
			if (resources != null) {
				templetTexture[i] = resources as Texture;
				resources = null;
			} else {
				break;
			}
		}

		for (int i = 0; i < aniMotions.Length; i++) {
			int temp = i + 1;
			resources = Resources.Load("Game/" + openedLessonNum + "/Audio/Talk"+temp+"_"+openedLessonNum, typeof(AudioClip));
			if (resources != null) {
				aniSounds[i]=resources as AudioClip;
				resources = null;	
			}
		}

		for (int i = 0; i < 6; i++) {
			int temp = i + 1;
			resources = Resources.Load("Game/" + openedLessonNum + "/Image/select" + temp + "_" + openedLessonNum, typeof(Sprite));
			if (resources != null) {
				selectImgSprite[i] = resources as Sprite;
				resources = null;
			} else {
				break;
			}
		}
		loadingImg.SetActive (false);
	}

	IEnumerator WaitForGoActiveOrInactive(GameObject go, bool act, float sec)
	{
		yield return new WaitForSeconds (sec);
		if (act) {
			go.SetActive (true);
		} else {
			go.SetActive (false);
		}
	}

	IEnumerator UnloadResources()
	{
		// A mode texture is destroyed only when an original was saved, meaning the material holds
		// a scanned texture. Wall textures are destroyed whenever the material exists.
		if (modeMat1!=null && Mat1Texture!=null) {
			Destroy (modeMat1.mainTexture);
		}
		if (modeMat2!=null && Mat2Texture!=null) {
			Destroy (modeMat2.mainTexture);
		}
		if (modeMat3!=null && Mat3Texture!=null) {
			Destroy (modeMat3.mainTexture);
		}
		if (modeMat4!=null && Mat4Texture!=null) {
			Destroy (modeMat4.mainTexture);
		}
		if (wallMat1!=null) {
			Destroy (wallMat1.mainTexture);
		}
		if (wallMat2!=null) {
			Destroy (wallMat2.mainTexture);
		}
		if (wallMat3!=null) {
			Destroy (wallMat3.mainTexture);
		}
		if (wallMat4!=null) {
			Destroy (wallMat4.mainTexture);
		}
		Destroy (tex);
		// One-second waits separate texture destruction, model destruction and the final
		// unused-asset sweep.
		yield return new WaitForSeconds(1);

		Destroy (model);
		yield return new WaitForSeconds(1);

		resources = null;
		Resources.UnloadUnusedAssets ();
	}
	IEnumerator WaitForStartGame(float sec)
	{
		// Runs 6 s after "dengdaikaishi" is entered unless StartButtonEnter stops it first.
		yield return new WaitForSeconds (sec);
		StartButtonEnter ();
	}

	IEnumerator WaitForPlayVideo(float sec)
	{
		// Waits sec seconds, then plays the lesson's movie.
		yield return new WaitForSeconds (sec);
		PlayingMovieOnUnityMoviePlayer ();
	}


}
