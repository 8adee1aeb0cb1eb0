/*
 * Shows a live webcam feed on this object's mesh and decides, frame by frame, when to capture a
 * photo of a sheet of paper with a drawing on it. While the scan mode is automatic, Update calls
 * CheckPaper, which tests eight fixed sample points for brightness to find the paper. CheckPaper
 * then uses CheckRightPixelCount to count the template check points whose color matches the
 * current lesson's color. Those counts drive shared timers (scanTime, tempTime, lockTime,
 * tempTimeOfcenter) across frames. Once the counts hold long enough, CaputrueTarget runs a
 * countdown, renders screenShotCam through CaptureCamera and sends the texture to gameManager's
 * GetTexture.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using System.Reflection;



public class Game5ColorRec : MonoBehaviour {

	/// <summary>
	/// Set in Awake to the ScanPlaneObjManager component on this GameObject; its public fields are
	/// copied into this class's public fields of the same name.
	/// </summary>
	Component gameObjectManagerComp;

	WebCamTexture goTex ;
	Texture2D pixSetTex;
	int posX;
	int posY;
	Color posColor;
	Color tempColor;
	ColorHSV posColorHSV;
	float H;
	float S;
	float V;
	bool stopScan;
	float scaleRatio;
	int pixelCount;
	int rightPixelCount;
	int rightCenterPixelCount;
	int tempRightCenterPixelCount;
	/// <summary>
	/// Grid divisors for the no-argument SetPixelPlane: the texture is cut into 30 columns and 25
	/// rows, so a 1280x960 texture steps 42 pixels across and 38 down.
	/// </summary>
	int wS = 30,hS = 25;

	bool cameraFound;
	public RenderTexture cameraRt;
	public GameObject pixelSetPlane,canvas,checkPlane,adjustText1,adjustText2,gameManager,screenShotCam,
	camerLostImg,shotPlane,targetPlane,focusUI,countdownText;
	public AudioSource captrueAudioSource;
	public AudioClip[] countDownClip;
	public AudioClip focusClip,screenShotClip;
	WebCamTexture cameraTexture;
	WebCamTexture webcamTexture;

	bool isManualCapt;
	string scanMode;
	string openedLessonNumStr = "OpenedLessonNum";
	string openedLevelNumStr = "OpenedLevelNum";
	/// <summary>
	/// Indexed with openedLessonNum - 1, so the stored lesson number must be 1 to 10. A missing
	/// PlayerPrefs key reads as 0, which gives index -1 and throws.
	/// </summary>
	string[] colorArray = {"red","green","blue","green","red","green","green","green","green","green"};

	float recognizability;
	string scanModeStr = "ScanMode";
	int openedLessonNum,openedLevelNum;
	/// <summary>
	/// Fractions of the texture size that place the eight paper sample points in CheckPaper.
	/// CheckPaper changes hRatio to 0.87 when the plane's z scale is not 1.
	/// </summary>
	float wRatio = 0.3f,hRatio=0.8f;
	int screenPartition = 25;

	//颜色识别检测多点
	bool isSetedCenterPixPlane = true;


	public Text t1;
	List<GameObject>findIconList = new List<GameObject>();
	float pointDis;
	float tempTime;
	float tempTimeOfcenter;
	float lockTime,scanTime,unlockTime;
	bool firstLock,secLock;
	bool foudTarget,foudPaper,exmpleAniEnd;
	bool isSetedOutPixPlane;
	float timeCountToCapture;
	bool isPlaneScaleSeted;
	int tempCountTime;
	string colorState;
	bool setCenterPixPlane,setOutPixPlane;
	/// <summary>
	/// Holds one list of webcam-space check points for each template slot 0 to 3, each filled once
	/// by CheckTempletPoint. checkPointList refers to the slot chosen last.
	/// </summary>
	List<List<Vector2>> checkPointLisList;
	List<Vector2> checkPointList;

	/// <summary>
	/// The reflection copy runs first so that references filled from the manager exist before
	/// OnEnable and Update use them. The four empty lists are created up front because
	/// TempletTextureChanged indexes slots 0 to 3 directly and keeps a reference to a list that its
	/// coroutine fills later.
	/// </summary>
	void Awake () {

		GetGameObjectFromManager ();
		checkPointList = new List<Vector2> ();
		checkPointLisList = new List<List<Vector2>> ();
		checkPointLisList.Add(new List<Vector2>());
		checkPointLisList.Add(new List<Vector2>());
		checkPointLisList.Add(new List<Vector2>());
		checkPointLisList.Add(new List<Vector2>());
	}

	// Use this for initialization
	void Start () {
		// Start runs only once per component, so these values are not read again when the object
		// is disabled and re-enabled.
		openedLessonNum = PlayerPrefs.GetInt (openedLessonNumStr);
		openedLevelNum = PlayerPrefs.GetInt (openedLevelNumStr);
	}


	/// <summary>
	/// With no camera the method returns after showing camerLostImg and leaves webcamTexture unset.
	/// Update tolerates this because its device-count test comes first and short-circuits before
	/// webcamTexture.isPlaying is read.
	/// </summary>
	void OnEnable()
	{
		targetPlane.SetActive (true);
		if (WebCamTexture.devices.Length != 0) {
			cameraFound = true;
		} else {
			camerLostImg.SetActive (true);
			return;
		}
		// A stored value other than "Auto" or "Manual" leaves scanMode unchanged. A null scanMode
		// counts as automatic in Update, because only "Manual" and "Stop" switch scanning off.
		if (PlayerPrefs.GetString (scanModeStr) == "Auto") {
			scanMode = "Auto";
		} else if (PlayerPrefs.GetString (scanModeStr) == "Manual") {
			scanMode = "Manual";
		}


		scanTime = 0;
		tempTime = 0 ;
		lockTime = 0 ;
		unlockTime =0;
		firstLock = false;
		secLock = false;
		foudTarget = false;
		isManualCapt = false;
		timeCountToCapture = 0;
		tempTimeOfcenter = 0;
		focusUI.SetActive (true);
		//摄像头分辨率
		if (webcamTexture != null) {
			webcamTexture.Stop ();
			Destroy (webcamTexture);
		}
		webcamTexture = new WebCamTexture(1280,960);
		gameObject.GetComponent<MeshRenderer> ().material.mainTexture = webcamTexture as Texture;
		pixSetTex = gameObject.GetComponent<MeshRenderer> ().material.mainTexture as Texture2D;
		goTex = gameObject.GetComponent<MeshRenderer> ().material.mainTexture as WebCamTexture;
		webcamTexture.Play();

		// Update waits for exmpleAniEnd, which is set one second from now. The flag is never
		// cleared, so only the first enable gets this delay.
		StartCoroutine (WaitForSecToCheck ());
	}


	// Update is called once per frame
	void Update () {
		// SetPlaneScale acts only once. Nothing is scanned after a capture (foudTarget), while the
		// camera is stopped, or before exmpleAniEnd is set.
		SetPlaneScale ();
		if (WebCamTexture.devices.Length == 0 || foudTarget == true || !webcamTexture.isPlaying || !exmpleAniEnd) {
			return;
		}
		// Switching to "Manual" or "Stop" hides the guide UI and clears all timers a single time,
		// guarded by focusUI being active. Returning to automatic mode then begins a fresh lock.
		if (scanMode != "Manual" && scanMode != "Stop") {
			if (focusUI.activeSelf == false ) {
				focusUI.SetActive (true);
				adjustText1.SetActive (true);
				adjustText2.SetActive (true);
			}
			CheckPaper ();

		} else {
			if (focusUI.activeSelf == true ) {
				focusUI.SetActive (false);
				adjustText1.SetActive (false);
				adjustText2.SetActive (false);

				timeCountToCapture = 0;
				countdownText.GetComponent<Text> ().text = string.Empty;
				scanTime = 0;tempTime = 0 ;
				lockTime = 0 ;unlockTime =0;
				firstLock = false;secLock = false;foudTarget = false;
				timeCountToCapture = 0;tempTimeOfcenter = 0;

			}
		}

		scanTime += Time.deltaTime;

	}

	/// <summary>
	/// "Manual" or "Stop" turns automatic scanning off in Update; any other string turns it on.
	/// </summary>
	public void SetScanMode(string str) {
		scanMode = str;
	}

	/// <summary>
	/// Waits until webcamTexture reports more than 16 pixels of width, since a WebCamTexture
	/// reports a placeholder size before its first frame. A 1280x720 feed gives a ratio near 1.78
	/// and a scaleRatio of 2, so the plane's z scale becomes 0.75. A 1280x960 feed gives about 1.33
	/// and leaves the scale alone. The z scale later selects branches in CheckPaper and
	/// CheckTempletPoint.
	/// </summary>
	public void SetPlaneScale() {
		if (isPlaneScaleSeted == false && webcamTexture != null && webcamTexture.width > 16) {
			isPlaneScaleSeted = true;
			print (webcamTexture.width + "   ,   " + webcamTexture.height);
			float webRatio = (float)webcamTexture.width/(float)webcamTexture.height;
			scaleRatio = webcamTexture.width / 640.0f;
			if (1.6f < webRatio&&webRatio < 1.8f) {
				print ("ratio1.7777:  " + webRatio + " ,  " + scaleRatio);
				transform.localScale = new Vector3 (transform.localScale.x, transform.localScale.y, 0.75f);
			} else if (1.2f < webRatio && webRatio < 1.4f) {
			}
		}
	}


	/// <summary>
	/// str must be "0" to "3": int.Parse throws on other text, and larger numbers fall outside
	/// checkPointLisList. A slot's points are built only on its first request. checkPointList then
	/// refers to that slot's list object, which the coroutine fills later, so the first call prints
	/// 0.
	/// </summary>
	public void TempletTextureChanged(string str)
	{
		Texture goTex = targetPlane.GetComponent<MeshRenderer> ().material.mainTexture;
		if (goTex == null) {
			return;
		}
		// A second call for the same slot before building ends starts another coroutine; the Count
		// check at the end of CheckTempletPoint keeps the first result that arrives.
		if(checkPointLisList[int.Parse(str)].Count == 0 ) {
			StartCoroutine(CheckTempletPoint(goTex,int.Parse(str)));
		}

		switch (str)
		{
		case "0":
			checkPointList = checkPointLisList [0];
			break;
		case "1":
			checkPointList = checkPointLisList [1];
			break;
		case "2":
			checkPointList = checkPointLisList [2];
			break;
		case "3":
			checkPointList = checkPointLisList [3];
			break;

		}
		if( setCenterPixPlane == true  ) {
			StartCoroutine (SetPixelPlane (checkPointList));
			setCenterPixPlane = false;
		}


		print(checkPointList.Count);

	}

	/// <summary>
	/// Samples the webcam frame at every check point of the current template. Only the "red" lesson
	/// color has a test here: a hue above 330, or a hue between 0 and 30 with S between 43 and 255
	/// and V between 46 and 255, all exclusive. For any other lesson color the count stays 0.
	/// </summary>
	public int CheckRightPixelCount() {
		int tempCount = 0;
		if (checkPointList == null) {
			return 0;
		}
		for (int i= 0;i < checkPointList.Count;i++) {
			posColor = goTex.GetPixel((int)checkPointList[i].x ,(int)checkPointList[i].y);
			posColorHSV = new ColorHSV (posColor);
			H = posColorHSV.H;
			S = posColorHSV.S;
			V = posColorHSV.V;
			if (colorArray [openedLessonNum-1] == "red") {
				if (posColorHSV.H > 330 || (posColorHSV.H < 30 && posColorHSV.H>0 && posColorHSV.S<255 && posColorHSV.S >43 && posColorHSV.V>46 && posColorHSV.V< 255))
				{
					tempCount++;
				}
			}
		}
		print ("rightCount: " + tempCount);
		return tempCount;
	}

	/// <summary>
	/// Paints a red grid onto pixSetTex, skipping 8 steps in from each side and 5 steps in from top
	/// and bottom. For a 1280-wide texture the step is 42, so x runs through multiples of 42
	/// strictly between 336 and 944.
	/// </summary>
	void SetPixelPlane () {

		int tempCount = 0;

		int wdivi = (int)pixSetTex.width/wS;
		int hdivi = (int)pixSetTex.height/hS;

		for (int i = 0;i <= (pixSetTex.height-hdivi);i = i + hdivi) {
			for (int j = 0;j <= (pixSetTex.width-wdivi);j += wdivi ) {
				if (i != 0 && j != 0 && j > (wdivi*8) && j < pixSetTex.width-(wdivi*8) && i > (hdivi*5) && i < pixSetTex.height-(hdivi*5)) {
					tempCount += 1;
					tempColor = pixSetTex.GetPixel (j,i);

					posColorHSV = new ColorHSV (tempColor);

					pixSetTex.SetPixel (j, i, Color.red);
				}
			}
		}
		pixSetTex.Apply ();


	}

	/// <summary>
	/// Called every frame in automatic mode, in two phases. While scanTime is below 1.7, it only
	/// checks the camera aim. After that, it plays the focus animation and, once the paper has been
	/// held for over a second, waits for enough matching template points.
	/// </summary>
	public void CheckPaper () {
		rightPixelCount = 0;
		pixelCount = 0;

		// Points 1 to 4 sit at 30% and 70% across; points 5 to 8 sit at 43% and 57% across but
		// further out vertically. On a 1280-wide frame, wp1 = 384, wp2 = 896, wp5 = 550 and wp6 =
		// 729.
		int wp1 = (int)(goTex.width*wRatio);
		int hp1;

		int wp2 = (int)(goTex.width*(1-wRatio));
		int hp2;

		int wp3 = (int)(goTex.width*wRatio);
		int hp3;

		int wp4 = (int)(goTex.width*(1-wRatio));
		int hp4;

		int wp5 = (int)(goTex.width*(1-wRatio*1.9f));
		int hp5;

		int wp6 = (int)(goTex.width*wRatio*1.9f);
		int hp6;

		int wp7 = (int)(goTex.width*(1-wRatio*1.9f));
		int hp7;

		int wp8 = (int)(goTex.width*(wRatio*1.9f));
		int hp8;

		// This branch stores 0.87 into hRatio, so from the next call on hp1 to hp4 also use 0.87
		// in either branch. With a 960-high frame, hp1 is 345 on the first call and 375
		// afterwards.
		if (transform.localScale.z != 1f) {
			hp1 = (int)(goTex.height*(0.45f*hRatio));
			hp2 = (int)(goTex.height*(0.45f*hRatio));
			hp3 = (int)(goTex.height*(1-0.45f*hRatio));
			hp4 = (int)(goTex.height*(1-0.45f*hRatio));
			hRatio = 0.87f;
			hp5 = (int)(goTex.height*hRatio);
			hp6 = (int)((1-hRatio)*goTex.height);
			hp7 = (int)((1-hRatio)*goTex.height);
			hp8 = (int)(hRatio*goTex.height);
		}
		else {
			hp1 = (int)(goTex.height*(0.45f*hRatio));
			hp2 = (int)(goTex.height*(0.45f*hRatio));
			hp3 = (int)(goTex.height*(1-0.45f*hRatio));
			hp4 = (int)(goTex.height*(1-0.45f*hRatio));
			hp5 = (int)(goTex.height*hRatio);
			hp6 = (int)((1-hRatio)*goTex.height);
			hp7 = (int)((1-hRatio)*goTex.height);
			hp8 = (int)(hRatio*goTex.height);
		}
			// Marks the eight points blue once. Apply runs here only when no center marking is
			// pending.
			if ( setOutPixPlane == true ) {
			pixSetTex.SetPixel (wp1, hp1, Color.blue);
			pixSetTex.SetPixel (wp2, hp2, Color.blue);
			pixSetTex.SetPixel (wp3, hp3, Color.blue);
			pixSetTex.SetPixel (wp4, hp4, Color.blue);
			pixSetTex.SetPixel (wp5, hp5, Color.blue);
			pixSetTex.SetPixel (wp6, hp6, Color.blue);
			pixSetTex.SetPixel (wp7, hp7, Color.blue);
			pixSetTex.SetPixel (wp8, hp8, Color.blue);
			setOutPixPlane = false;


			if (setCenterPixPlane == false) {
					pixSetTex.Apply ();	
			}

		}
		Color col1 = goTex.GetPixel (wp1, hp1);
		Color col2 = goTex.GetPixel (wp2, hp2);
		Color col3 = goTex.GetPixel (wp3, hp3);
		Color col4 = goTex.GetPixel (wp4, hp4);
		Color col5 = goTex.GetPixel (wp5, hp5);
		Color col6 = goTex.GetPixel (wp6, hp6);
		Color col7 = goTex.GetPixel (wp7, hp7);
		Color col8 = goTex.GetPixel (wp8, hp8);

		ColorHSV TestHSV_1 = new ColorHSV (col1);
		ColorHSV TestHSV_2 = new ColorHSV (col2);
		ColorHSV TestHSV_3 = new ColorHSV (col3);
		ColorHSV TestHSV_4 = new ColorHSV (col4);
		ColorHSV TestHSV_5 = new ColorHSV (col5);
		ColorHSV TestHSV_6 = new ColorHSV (col6);
		ColorHSV TestHSV_7 = new ColorHSV (col7);
		ColorHSV TestHSV_8 = new ColorHSV (col8);

		float H_1 = TestHSV_1.H;
		float S_1 = TestHSV_1.S;
		float V_1 = TestHSV_1.V;

		float H_2 = TestHSV_2.H;
		float S_2 = TestHSV_2.S;
		float V_2 = TestHSV_2.V;

		float H_3 = TestHSV_3.H;
		float S_3 = TestHSV_3.S;
		float V_3 = TestHSV_3.V;

		float H_4 = TestHSV_4.H;
		float S_4 = TestHSV_4.S;
		float V_4 = TestHSV_4.V;

		float H_5 = TestHSV_5.H;
		float S_5 = TestHSV_5.S;
		float V_5 = TestHSV_5.V;

		float H_6 = TestHSV_6.H;
		float S_6 = TestHSV_6.S;
		float V_6 = TestHSV_6.V;

		float H_7 = TestHSV_7.H;
		float S_7 = TestHSV_7.S;
		float V_7 = TestHSV_7.V;

		float H_8 = TestHSV_8.H;
		float S_8 = TestHSV_8.S;
		float V_8 = TestHSV_8.V;
		// Paper counts as found when points 1 to 4 are all brighter than the threshold (40 for
		// green lessons, 50 otherwise). If any of them fails, the count is redone over points 5 to
		// 8 alone. Example: 3 bright corners but 4 bright inner points gives rightPixelCount 4.
		if (colorArray [openedLessonNum-1] == "green" ) {
			if (V_1 > 40)
				rightPixelCount += 1;
			if (V_2 > 40)
				rightPixelCount += 1;
			if (V_3 > 40)
				rightPixelCount += 1;
			if (V_4 > 40)
				rightPixelCount += 1;
			if(rightPixelCount < 4) {
				rightPixelCount = 0;
				if (V_5 > 40)
					rightPixelCount += 1;
				if (V_6 > 40)
					rightPixelCount += 1;
				if (V_7 > 40)
				 	rightPixelCount += 1;
				if (V_8 > 40)
					rightPixelCount += 1;
			}
		} else {
			if (V_1 > 50)
				rightPixelCount += 1;
			if (V_2 > 50)
				rightPixelCount += 1;
			if (V_3 > 50)
				rightPixelCount += 1;
			if (V_4 > 50)
				rightPixelCount += 1;
			if(rightPixelCount < 4) {
				rightPixelCount = 0;
				if (V_5 > 50)
					rightPixelCount += 1;
				if (V_6 > 50)
					rightPixelCount += 1;
				if (V_7 > 50)
				 	rightPixelCount += 1;
				if (V_8 > 50)
					rightPixelCount += 1;
			}
		}

		// tempTime is a one-second grace period: it is refilled on each frame with paper and
		// drained on frames without, so a brief loss of the paper does not reset lockTime.
		if (rightPixelCount >= 4) {
			tempTime = 1.0f;
			rightCenterPixelCount = CheckRightPixelCount ();
			// In the early phase, three or more matches show the adjust prompt and restart
			// scanTime. A large change in the match count ends the phase: a previous count of 25
			// and a new count of 12 qualifies, since 25 > 22. The return skips lockTime.
			if (scanTime < 1.7f && rightPixelCount >= 4 ) {
				if (rightCenterPixelCount >= 3) {
					adjustText1.GetComponent<Text> ().text = "请稍微调整一下摄像头或者移动一下画面";
					adjustText1.SetActive (true);
					scanTime = 0f;
					if (countdownText.activeSelf == true) {
						countdownText.SetActive (false);
						checkPlane.SetActive (false);
						timeCountToCapture = 0;
					}
				}
				if (tempRightCenterPixelCount != 0) {
					if (tempRightCenterPixelCount > (rightCenterPixelCount + 10) ||((10*tempRightCenterPixelCount) < rightCenterPixelCount) ) {	
						scanTime = 1.8f;
						adjustText1.GetComponent<Text> ().text = "可以了，请对着白纸扫描吧";
						StartCoroutine (WaitForSecondsToInactive (2.0f,adjustText1));
					}
				}
				tempRightCenterPixelCount = rightCenterPixelCount;
				return;
			} else {
				// "play" is sent only outside FindPaperAnim, so the animation is not restarted
				// every frame.
				if (focusUI.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0).IsName ("FindPaperAnim") == false) {
					focusUI.GetComponent<Animator> ().SetTrigger ("play");
					StartCoroutine (FocusAudioPlay ());
				}
			}
		} else {
			// Losing the paper between 0.5 and 1.7 seconds into the scan while the prompt shows
			// also ends the early phase.
			if (adjustText1.activeSelf == true &&scanTime>0.5f && scanTime < 1.7f) {
				scanTime = 1.8f;
				adjustText1.GetComponent<Text> ().text = "可以了，请对着白纸扫描吧";
				StartCoroutine (WaitForSecondsToInactive (2.0f,adjustText1));
			}
			if (tempTime >= 0f) {
				tempTime -= Time.deltaTime;
			} else {
				if (focusUI.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0).IsName ("FindPaperAnim") == true) {
					focusUI.GetComponent<Animator> ().SetTrigger ("stop");
				}
				if (countdownText.activeSelf == true) {
					countdownText.SetActive (false);
					checkPlane.SetActive (false);
					timeCountToCapture = 0;
				}
				adjustText2.SetActive (false);
				lockTime = 0f;
			}
		}
		lockTime += Time.deltaTime; 

		//姿勢正確拍照
		if (lockTime > 1.0f && scanTime > 1.2) {
			// Six matches are required. The first such frame only arms tempTimeOfcenter, and each
			// later frame advances CaputrueTarget. Below six, a one-second grace drains before the
			// countdown is cancelled and the color prompt appears.
			if (rightCenterPixelCount >= 6) {
				if (tempTimeOfcenter > 0.0f) {
					adjustText2.SetActive (false);
					CaputrueTarget ();

				}
				tempTimeOfcenter = 1f;
			} else if(tempTimeOfcenter > 0f) {
				tempTimeOfcenter -= Time.deltaTime;
			}else{
				if (countdownText.activeSelf == true) {
					countdownText.SetActive (false);
					timeCountToCapture = 0;
				}
				// A lesson color other than red, blue or green gets black text and a generic word.
				if (colorArray[openedLessonNum-1] == "red") {
					colorState = "红色";
					adjustText2.GetComponent<Text> ().color = Color.red;

				} else if (colorArray[openedLessonNum-1] == "blue") {
					colorState = "蓝色";
					adjustText2.GetComponent<Text> ().color = Color.blue;
				}else if (colorArray[openedLessonNum-1] == "green") {
					colorState = "绿色";
					adjustText2.GetComponent<Text> ().color = Color.green;
				} else {
					colorState = "颜色";
					adjustText2.GetComponent<Text> ().color = Color.black;
				}
				adjustText2.GetComponent<Text> ().text = colorState + "画的不够多哦";
				adjustText2.SetActive (true);
				checkPlane.SetActive (false);

			}

		}

		t1.text = rightPixelCount.ToString()+"   ,  " + rightCenterPixelCount.ToString()+","+H_1+","+V_1+","+H_2+","+V_2+","+H_3+","+V_3+","+H_4+","+V_4 ;
	}

	/// <summary>
	/// Stores the hue, saturation and value of the center pixel of the current frame in H, S and V.
	/// </summary>
	public void ColorTest() {
		goTex = gameObject.GetComponent<MeshRenderer> ().material.mainTexture as WebCamTexture;
		posColor = goTex.GetPixel((int)(webcamTexture.width*0.5f) ,(int)(webcamTexture.height*0.5f));
		posColorHSV = new ColorHSV (posColor);
		H = posColorHSV.H;
		S = posColorHSV.S;
		V = posColorHSV.V;
	}

	/// <summary>
	/// Runs at half speed, so each shown number lasts two seconds. The shown value (int)(4 -
	/// timeCountToCapture) is 3 at the start, 2 from 1.0 and 1 from 2.0. Each change to 3, 2 or 1
	/// plays countDownClip[value - 1] once, which needs three clips. Past 3.0 (six seconds) the
	/// capture happens unless a manual capture already ran.
	/// </summary>
	void CaputrueTarget() {
		timeCountToCapture += Time.deltaTime*0.5f;
		if ((int)(4-timeCountToCapture) == 1 || (int)(4-timeCountToCapture) == 2 || (int)(4-timeCountToCapture) == 3) {
			if (tempCountTime != (int)(4-timeCountToCapture)) {
				StartCoroutine (CountDownAudioPlay (countDownClip[(int)(4-timeCountToCapture)-1]));
			}
		}
		countdownText.GetComponent<Text> ().text = ((int)(4-timeCountToCapture)).ToString();
		countdownText.SetActive (true);
		if (timeCountToCapture > 0.1f ) {
				if (timeCountToCapture > 3.0f && isManualCapt == false) {
					focusUI.SetActive (false);
					foudTarget = true;
					webcamTexture.Stop ();
					checkPlane.SetActive (false);
					countdownText.SetActive (false);
					targetPlane.SetActive (false);
					// Setting foudTarget and stopping the camera halt Update until OnEnable runs
					// again.
					gameManager.SendMessage ("GetTexture", CaptureCamera (screenShotCam.GetComponent<Camera> (), new Rect (0, 0, 640, 360)));
					StartCoroutine (ScreenShotAudioPlay ());
				}
		}
		tempCountTime = (int)(4-timeCountToCapture);
	}

	/// <summary>
	/// Captures immediately, with no countdown. isManualCapt keeps CaputrueTarget from capturing
	/// again.
	/// </summary>
	public void YaoKongQiEnter ()
	{
		isManualCapt = true;
		timeCountToCapture = 0;
		focusUI.SetActive (false);
		foudTarget = true;
		webcamTexture.Stop ();
		checkPlane.SetActive (false);
		countdownText.SetActive (false);
		targetPlane.SetActive (false);
		adjustText1.GetComponent<Text> ().text = string.Empty;
		adjustText2.GetComponent<Text> ().text = string.Empty;
		gameManager.SendMessage ("GetTexture", CaptureCamera (screenShotCam.GetComponent<Camera> (), new Rect (0, 0, 640, 360)));
		StartCoroutine (ScreenShotAudioPlay ());
	}




	/// <summary>
	/// The returned texture is discarded; only the render and the shotPlane flash happen.
	/// </summary>
	public void takePhotoes()
	{
		CaptureCamera(screenShotCam.GetComponent<Camera>(), new Rect(0, 0, 640, 360));
	}


	/// <summary>
	/// Requires a component of type ScanPlaneObjManager on this GameObject; without one the field
	/// loop throws on null. If several match, the last one is used. Names must match exactly, and
	/// types must be assignable or SetValue throws.
	/// </summary>
	void GetGameObjectFromManager() {
		foreach (Component compo in GetComponents<Component> ()) {
			if (compo.GetType().Name == "ScanPlaneObjManager") {
				gameObjectManagerComp = compo;
			}
		}

		foreach (FieldInfo fieldName in gameObjectManagerComp.GetType().GetFields()) {
			foreach (FieldInfo fieldNameIn in this.GetType().GetFields()) {
				if (fieldName.Name == fieldNameIn.Name ){
					fieldNameIn.SetValue (this, fieldName.GetValue (gameObjectManagerComp));
				}
			}
		}
	}



	/// <summary>
	/// ReadPixels copies from RenderTexture.active, so active is set before the read and cleared
	/// afterwards along with the camera target. Each call returns a new Texture2D.
	/// ScreenShotAudioPlay hides shotPlane again.
	/// </summary>
	Texture2D CaptureCamera(Camera camera, Rect rect)
	{
		// The output size is fixed at 640x360, so every caller reads a 640x360 rect.
		RenderTexture rt = new RenderTexture(640, 360, 24);

		camera.targetTexture = rt;
		camera.Render();

		RenderTexture.active = rt;

		Texture2D screenShot = new Texture2D(640, 360, TextureFormat.RGB24, false);
		screenShot.ReadPixels(rect, 0, 0);
		screenShot.Apply();

		camera.targetTexture = null;
		RenderTexture.active = null;
		GameObject.Destroy(rt);
		shotPlane.SetActive (true);

		return screenShot;
	}

	IEnumerator WaitForSecToCheck () {
		yield return new WaitForSeconds (1.0f);
		exmpleAniEnd = true;

	}

	IEnumerator ScreenShotAudioPlay () {
		captrueAudioSource.clip = screenShotClip;
		captrueAudioSource.Play ();
		yield return new WaitForSeconds (0.01f);
		shotPlane.SetActive (false);
	}

	/// <summary>
	/// Leaves a clip that is already playing alone, so the focus sound never cuts off a countdown
	/// clip.
	/// </summary>
	IEnumerator FocusAudioPlay () {
		if (captrueAudioSource.isPlaying == false) {
			captrueAudioSource.clip = focusClip;
			captrueAudioSource.Play ();
		}
		yield return null;
	}

	/// <summary>
	/// A different clip always replaces the current one. The same clip restarts only if it has
	/// stopped.
	/// </summary>
	IEnumerator CountDownAudioPlay (AudioClip cdClip) {

		if (captrueAudioSource.clip != cdClip && captrueAudioSource.isPlaying == true) {
				captrueAudioSource.Stop ();
			    captrueAudioSource.clip = cdClip;
			    captrueAudioSource.Play ();
		}
		else if (captrueAudioSource.clip != cdClip && captrueAudioSource.isPlaying == false) {
				captrueAudioSource.Stop ();
				captrueAudioSource.clip = cdClip;
				captrueAudioSource.Play ();
		} else if (captrueAudioSource.isPlaying == false && captrueAudioSource.clip == cdClip) {
				captrueAudioSource.Play ();
		}
		yield return null;
	}

	/// <summary>
	/// Deactivates the object only if it is still active.
	/// </summary>
	IEnumerator WaitForSecondsToInactive (float sec,GameObject go) {
		yield return new WaitForSeconds (sec);
		if (go.activeSelf == true)
			go.SetActive (false);
	}


	/// <summary>
	/// Builds the sample grid for template `order` from its transparent pixels (alpha 0). A point
	/// is taken roughly every 20 transparent columns, on every 10th row, and at least 9 rows below
	/// the last accepted row. x is mirrored as width - j. Each add yields a frame, so a large
	/// template is spread over many frames. The points reach the shared list only once scaled.
	/// </summary>
	IEnumerator CheckTempletPoint (Texture tep,int order) {
		// dvidH resets after reaching 10, so only rows 9, 19, 29 and so on can yield points. dvidW
		// counts consecutive transparent pixels in the row, and tempI starts at 1.
		yield return null;
		int tempI = 1 ;
		int tempJ = 1 ;
		int dvidW = 0;
		int dvidH = 0;
		int setdvidW =20 ,setdvidH =10;
		int	setdvidWt = 9;

		Texture2D tep2D = tep as Texture2D;
		List<Vector2> pts = new List<Vector2> ();
		for (int i = 0; i < tep2D.height; i++) {

			dvidH++;
			for (int j = 0; j < tep2D.width; j++) {

				Color posColor = tep2D.GetPixel (j, i);
				if (posColor.a == 0) {
					if (dvidW == setdvidW || (dvidW == 0 && (i - tempI) > setdvidWt)) {
						if (dvidH == setdvidH) {
							tempI = i;
							if (dvidW != 0) {
								dvidW = 0;
							}
							yield return null;
							pts.Add (new Vector2 (tep2D.width - j, i));
						}
					}
					dvidW++;
				} else {
					// A run end after more than 10 transparent pixels also adds a point.
					if (dvidW != 0 && dvidW > setdvidW / 2 && dvidH == setdvidH && (i - tempI) > setdvidWt) {
						dvidW = 0;
						yield return null;
						pts.Add (new Vector2 (tep2D.width - j, i));
					}
					dvidW = 0;

				}
			}
			if (dvidH == setdvidH) {
				dvidH = 0;
			}
		}


		// With a z scale of 1, the template is centered vertically: a 640x360 template on a
		// 1280x960 feed gives scaleTimes 2 and a 120-pixel offset.
		float scaleTimes = (float)webcamTexture.width / (float)tep2D.width;
		if (transform.localScale.z == 1) {
			for (int i = 0; i < pts.Count; i++) {
				pts [i] = new Vector2 ((int)(pts [i].x * scaleTimes), (int)(pts [i].y * scaleTimes +( webcamTexture.height -tep2D.height *scaleTimes)/2));
			}
		} else {
			for (int i = 0; i < pts.Count; i++) {
				pts [i] = new Vector2 ((int)(pts [i].x * scaleTimes), (int)(pts [i].y * scaleTimes));
			}
		}

		if (checkPointLisList [order].Count == 0) {
			checkPointLisList [order].AddRange (pts);
		}

	}




	/// <summary>
	/// Waits ten seconds, then uploads whatever has been written to pixSetTex.
	/// </summary>
	IEnumerator SetPixelPlane (List<Vector2> Lvt2) {
		yield return new WaitForSeconds (10);
		Debug.Log ("pixSetTex!!!!!");

		pixSetTex.Apply ();	
	}


}
