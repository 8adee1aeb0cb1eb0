using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using LitJson;
using UnityEngine.SceneManagement;
using OpenCVForUnity;
using OpenCVForUnitySample;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public class SGGameManager5 : MonoBehaviour {
		//<string>
		string ABJdOfStrStr = "ABJdOfStr";
		string openedLessonNumStr = "OpenedLessonNum";
		/// <summary>
		/// PlayerPrefs key whose value must be exactly "true" (together with at least one
		/// WebCamTexture device) for the local webcam to be used instead of the phone server.
		/// </summary>
		string LeTVCameraCheckStr = "IsLetvCameraFound";
		/// <summary>
		/// PlayerPrefs key set to "true" by UnloadResources just before the LevelSG scene is
		/// loaded.
		/// </summary>
		string isGameBackToLevelStr = "IsGameBackToLevel";

		//<Bool>
		bool foundedTagetColor = false;
		/// <summary>
		/// Set true only at the end of a successful loading coroutine, after every clip is in
		/// audioDict; until then Update does nothing but input handling.
		/// </summary>
		bool loadingOver = false;
		/// <summary>
		/// Guards the one-time game setup block in Update so components are added only once.
		/// </summary>
		bool setGameControl = false;
		/// <summary>
		/// Set true by modelAnimationContorl when the model's Animator enters "youdong"; Update
		/// reads it to start the game.
		/// </summary>
		bool faceDetect = false;

		/// <summary>
		/// Last fullPathHash seen on the model's layer 0, so the state checks run once per state
		/// change instead of every frame.
		/// </summary>
		int modelAniStateIndex = 1;
		/// <summary>
		/// Same change tracking as modelAniStateIndex, for jdtModel's Animator.
		/// </summary>
		int jdtAniStateIndex = 1;
	   
		// ------------------------  Define Field  ------------------------ //

		//<WWW>
		WWW resBundle;
		//<Object>
		Object resources = null;
		//<SGGameManager5>
		public static SGGameManager5 Instance;
		//<Object>
		Object modelPreb;
		//<int> openedLessonNum
		int openedLessonNum;
		//<int> openedLevelNum
		int openedLevelNum;
		//<Component>
		Component gameObjectManagerComp;
		//<WebCamTextureToMatSample>
		public OpenCVForUnitySample.WebCamTextureToMatSample quadQTMat;
		//<Mat>
		public Mat rgbMat;
		//<Texture2D>
		Texture2D texture;
		/// <summary>
		/// texture and previewTexture are created once, on the first frame at least 160 pixels
		/// wide, at the frame's size, and shown on mcamPlane and previewPlane.
		/// </summary>
		Texture2D previewTexture;
		//<Color32>
		Color32[] colors;
		//<CascadeClassifier>
		CascadeClassifier cascade;
		MatOfRect faces;
		OpenCVForUnity.Rect[] faceRects;
		//<float>
		float faceFoundTime;
		/// <summary>
		/// Seconds of continuous yellow detection; it climbs only while at or below 0.2 and falls
		/// twice as fast when detection fails.
		/// </summary>
		float foundedTime;
		//<GameObject>
		public GameObject quitImg;
		//<GameObject> quitBtn
		public GameObject quitBtn;
		//<GameObject> cancelBtn
		public GameObject cancelBtn;
		//<GameObject>  modelCamera
		public GameObject modelCamera;
		//<GameObject> mcamPlane
		public GameObject mcamPlane;
		//<GameObject> bgPlane
		public GameObject bgPlane;
		//<GameObject> previewPlane
		public GameObject previewPlane;
		//<GameObject> mainCamera
		public GameObject mainCamera;
		//<GameObject> targetPlane
		public GameObject targetPlane;
		//<GameObject> Quad
		public GameObject Quad;
		//<GameObject>
		public GameObject jdtModel;
		//<GameObject>
		public GameObject smkModel;

		//<GameObject> model
		public GameObject model;
		//<GameObject> ball
		public GameObject ball;
		//<GameObject> mouse_group
		public GameObject mouse_group;
		//<GameObject> catBgPlane
		public GameObject catBgPlane;
		//<GameObject> r_wall
		public GameObject r_wall;
		//<GameObject> l_wall
		public GameObject l_wall;
		//<GameObject> t_wall
		public GameObject t_wall;
		//<GameObject> Mouse
		public GameObject Mouse;
		//<Vector3> ball_position
		public Vector3 ball_position;
		//<GameObject> loadingImg
		public GameObject loadingImg;
		//<GameObject>
		public GameObject cameraLostImg;
		//<GameObject>
		public GameObject gameUI;
		//<GameObject> effect1-4 
		public GameObject effect1, effect2, effect3, effect4;
		//<ServerForCamera>
		public ServerForCamera camServer;
		//<GameObject>
		public GameObject serverForCameraObj;
		//<GameObject>
		public GameObject broadCastObj;
		//<bool>
		public bool openCamServer = false;

		//<Dictionary>
		public Dictionary<string, AudioClip> audioDict;
		//<Material> faceMaterial
		public Material faceMaterial;
		//<Texture2D> targetImgTexture
		public Texture2D[] targetImgTexture;
		//<Texture2D> huaTexture
		public Texture2D[] huaTexture;

		//<JsonData> aBURLJd
		public JsonData aBURLJd;

		//<bool>
		public bool abLocalDownload = false, resourceDownload = false;
		//<AudioSource>
		public AudioSource effectAS1, effectAS2, effectAS3, effectAS4;
		public AudioSource bgmAS, gameAS;
	   
		//<Sprite>
		public Sprite objSprite;

		//<Material> hua1Material, hua2Material
		public Material hua1Material;
		public Material hua2Material;

	/// <summary>
	/// Instance is set in Awake so the nested components that reach ball, ball_position,
	/// mouse_group and GameAudioPlay through it find it before any of their Start or Update methods
	/// run.
	/// </summary>
	private void Awake() {
		Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
		Instance = this;
	}

	// Use this for initialization
	void Start () {
		// Ten slots are allocated; the loaders write t1 into slot 0 and t3 into slot 2, and
		// SetTargetRect reads slot 2.
		targetImgTexture = new Texture2D[10];
		audioDict = new Dictionary<string, AudioClip>();
		//============ 根据上个关卡传递的第几个关卡值 打开对应的游戏，用于游戏换皮 ========//
		openedLessonNum = 5;
		// openedLessonNum is private, so the reflection copy (which sees public fields only)
		// cannot change the value 5 set above; it selects the Resources folder "SGGame/5/" and the
		// bundle key "AB5". The loading coroutines started inside run to their first yield at
		// once, so on the Resources path the model is already instantiated when this call returns.
		GetGameObjectFromManager();

		// The AudioSource on modelCamera replaces any copied gameAS; GameAudioPlay, the "try" clip
		// and GameControl (which copies this reference) all play through it.
		gameAS = modelCamera.GetComponent<AudioSource>();

		// Loads the LBP frontal-face cascade from StreamingAssets; an empty classifier only logs
		// an error and Start goes on.
		cascade = new CascadeClassifier();
		cascade.load(Utils.getFilePath ("lbpcascade_frontalface.xml"));

		rgbMat = new Mat ();
		if (cascade.empty ()) {
			Debug.LogError ("cascade file is not loaded.Please copy from “OpenCVForUnity/StreamingAssets/” to “Assets/StreamingAssets/” folder. ");
		}

		// Without a device or without the "true" flag, a ServerForCamera is created and frames
		// come from a phone client over TCP instead.
		if(WebCamTexture.devices.Length != 0 && PlayerPrefs.GetString (LeTVCameraCheckStr) =="true"){
			// quadQTMat
			quadQTMat = Quad.AddComponent<WebCamTextureToMatSample> ();
			print ("camera found !!!");

		}else{
			initServerCamera ();
			print ("camera not found !!!");
		}

		// Resets the target texture to unmirrored; the reconnect branch in Update flips it to (-1,
		// 1) when the phone texture is bound.
		targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2 (1, 1);
	}
		
	// Update is called once per frame
	void Update () {
		// Input is polled before the loadingOver check, so the menu keys work during loading;
		// Escape itself is ignored while loadingImg is shown.
		InputDetect ();
		if (!loadingOver) {
			return;
		}
		// faceDetect is raised by modelAnimationContorl at the end of an earlier Update, so this
		// setup runs on the frame after the model reaches "youdong". It needs the "try" key in
		// audioDict, moves the model to its play position and shows the ball and background.
		if (!setGameControl && faceDetect) {
			setGameControl = true;
			gameAS.clip = audioDict ["try"];
			gameAS.Play ();
			model.transform.localPosition = new Vector3 (model.transform.localPosition.x, -0.853f, 3.5f);
			ball.SetActive (true);
			catBgPlane.SetActive (true);
			ball.SetActive (true);
			model.AddComponent<CatCollision> ();
			ball.AddComponent<BallCollision> ();
			// Captured after the ball is placed and shown; BallCollision.Ball_Reset puts the ball
			// back here after every miss.
			ball_position = ball.transform.position;
			// MouseBorn's Start runs later than this AddComponent call, so assigning its Mouse
			// template on the same line is seen by the grid builder.
			mouse_group.AddComponent<MouseBorn> ().Mouse = Mouse;
			// GameControl's Start copies this component's public fields by name, so model, gameUI,
			// quitImg, audioDict, objSprite and gameAS must already hold their final values.
			this.gameObject.AddComponent<GameControl> ();

			bgmAS.loop = true;
			bgmAS.Play ();

		}
		// Continues only if the webcam has produced a Mat or the server owns a texture; the server
		// branch wins while a phone client is connected.
		if ((quadQTMat != null && quadQTMat.rgbaMat != null) || (camServer != null && camServer.texture != null)) {
			if (camServer != null && camServer.clientConnected) {
				// Converts the received Texture2D into a temporary 4-channel Mat of the same size,
				// copies it into rgbMat and releases the temporary.
				Mat camMat = new Mat (camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
				Utils.texture2DToMat (camServer.texture, camMat);
				camMat.copyTo (rgbMat);
				camMat.release ();

				// 断线重连
				if (cameraLostImg.activeSelf) {
					// A frame arriving while the camera-lost overlay is shown counts as a
					// reconnect: the overlay is hidden, the orthographic size set, and, on the
					// first connection only, the phone texture is bound to Quad with both planes
					// mirrored on x.
					cameraLostImg.SetActive (false);
					mainCamera.GetComponent<Camera> ().orthographicSize = 180;
					if (Quad.GetComponent<MeshRenderer>().material.mainTexture == null) {
						Quad.GetComponent<MeshRenderer> ().material.mainTexture = camServer.texture;
						targetPlane.GetComponent<MeshRenderer> ().material.mainTextureScale = new Vector2 (-1, 1);
						Quad.GetComponent<MeshRenderer> ().material.mainTextureScale = new Vector2 (-1, 1);
					}
				}
			
			} else if (WebCamTexture.devices.Length != 0 && PlayerPrefs.GetString (LeTVCameraCheckStr) =="true") {
				// Reached only when no phone client is connected and the same webcam condition as
				// in Start holds, so quadQTMat exists here.
				quadQTMat.rgbaMat.copyTo (rgbMat);

			}else {
				// With no usable source the overlay is shown and the frame ends early, so
				// modelAnimationContorl is skipped too.
				if (!cameraLostImg.activeSelf) {
					cameraLostImg.SetActive (true);
				}
				return;
			}
			// color detect 逻辑  找到色块
			Core.flip (rgbMat, rgbMat, 1);
			// The frame has just been mirrored left-right in place. Buffers are sized on the first
			// frame only; frames narrower than 160 pixels, such as the server's initial 1x1
			// texture, end the whole Update until a real image arrives.
			if (colors == null) {
				if (rgbMat.width () < 160) {
					return;
				}
				colors = new Color32[rgbMat.width () * rgbMat.height ()];
				texture = new Texture2D (rgbMat.width (), rgbMat.height (), TextureFormat.RGBA32, false);
				previewTexture = new Texture2D (rgbMat.width (), rgbMat.height (), TextureFormat.RGBA32, false);
				mcamPlane.GetComponent<Renderer> ().material.mainTexture = texture;
				previewPlane.GetComponent<Renderer> ().material.mainTexture = previewTexture;
				print (Quad.transform.lossyScale);
				// 目标板适应手机画面比例
				targetPlane.transform.localScale =new Vector3(Quad.transform.localScale.x / 10.0f, 1, Quad.transform.localScale.y / 10.0f);
				// Builds targetMat from t3, which the loading coroutines stored before loadingOver
				// became true.
				SetTargetRect ();
			}
			// set game
			if (!foundedTagetColor) {
				// Width-to-height ratio of the mirrored frame; the same 1.3 to 1.4 window is used
				// in SetTargetRect so the frame and the mask are cut the same way.
				float screenRatio = rgbMat.width()/(float)rgbMat.height();
				Mat setResize;
				// 固定分辨率
				if (screenRatio <= 1.4 && screenRatio >= 1.3) {
					// 160x90
					int yOffset = (int)(rgbMat.height()-(9.0f/16) * rgbMat.width())/2;
					// A ratio between 1.3 and 1.4 gets a centred 16:9 band before resizing.
					// Example: 640x480 has ratio 1.333, the band is 9/16*640 = 360 rows, yOffset =
					// (480-360)/2 = 60, so the crop is (0, 60, 640, 360), then 160x90.
					OpenCVForUnity.Rect crop = new OpenCVForUnity.Rect (0, yOffset, rgbMat.width(), (int)((9.0f / 16) * rgbMat.width()));
					setResize = new Mat (rgbMat, crop);
					Imgproc.resize (setResize, setResize, new Size (160, 90));
				}else{
					// 非固定比例: 只缩放到 160x90
					setResize = new Mat ();
					// Any other ratio is scaled straight to 160x90, stretching it if it is not
					// 16:9.
					Imgproc.resize (rgbMat, setResize, new Size (160, 90));
				}

				// setResize must be 160x90 because targetMat, used as the copy mask inside
				// ColorTrack and DetectColor, has that size.
				if (DetectColor (setResize, "yellow")) {
					// found

					if(foundedTime <= 0.2f){
						// The increment stops once foundedTime passes 0.2. At 60 fps, 13 hits in a
						// row give about 0.217 and set "found"; from there about 7 misses at
						// -0.033 each bring it to 0 and clear it, while any partial drop keeps
						// "found" set.
						foundedTime += Time.deltaTime;
					}
					print ("found!!!!!!" + foundedTime);
					if (foundedTime > 0.2f) {
						jdtModel.GetComponent<Animator> ().SetBool ("found",true);
						if (!jdtModel.GetComponent<AudioSource> ().isPlaying) {
							jdtModel.GetComponent<AudioSource> ().Play ();
						}
					}
				}else{
					// A miss subtracts twice the frame time; "found" is cleared and the jdtModel
					// audio stopped only when the value reaches 0, which is then clamped to 0.
					foundedTime -= Time.deltaTime*2;
					if(foundedTime <= 0.0f){
						foundedTime = 0;
						jdtModel.GetComponent<Animator> ().SetBool ("found",false);
						if (jdtModel.GetComponent<AudioSource> ().isPlaying) {
							jdtModel.GetComponent<AudioSource> ().Stop ();
						}
					}
				}
				// Watches jdtModel for its "over" state, which calls ColorFoundedFunc; once that
				// sets foundedTagetColor, this branch and the call stop.
				jdtModelAnimationContorl ();
			 } else if (faceDetect) {
			}
		}
		// Runs on every loaded frame that did not end early, watching the model's state to raise
		// faceDetect.
		modelAnimationContorl ();
	}

	/// <summary>
	/// Shows or builds the notice text on the camera-lost overlay and then creates the
	/// ServerForCamera GameObject, whose Awake adds the UDP broadcaster and finds "targetPlane" by
	/// name.
	/// </summary>
	void initServerCamera(){
		// set lostUi noticetxt active
		if (cameraLostImg.transform.Find ("noticeText_tongping") != null) {
			cameraLostImg.transform.Find ("noticeText_tongping").gameObject.SetActive (true);
		} else {
			// tongping camera lost
			GameObject noticeText = new GameObject ("noticeText");
			Text noticeTx = noticeText.AddComponent<Text> ();
			// Borrows the font of the first Text under cameraLostImg, inactive ones included, so
			// the overlay needs at least one Text child.
			noticeTx.font = cameraLostImg.GetComponentsInChildren<Text> (true) [0].font;
			noticeTx.fontSize = 15;
			noticeTx.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
			noticeText.transform.parent = cameraLostImg.transform;
			noticeText.GetComponent<RectTransform>().anchoredPosition3D = new Vector3 (-60, -140, 0);
			noticeText.GetComponent<RectTransform> ().sizeDelta = new Vector2 (317, 75);
			// Setting transform.parent keeps the world scale, so the local scale is reset to 1
			// after reparenting.
			noticeText.transform.localScale = new Vector3 (1, 1, 1);
		}

		// The component's Start opens the TCP listener; SGGameManager5 then reads clientConnected
		// and texture from camServer in Update.
		serverForCameraObj = new GameObject ("ServerForCamera");
		camServer = serverForCameraObj.AddComponent<ServerForCamera> ();
	}

	/// <summary>
	/// Escape ignores the loading screen and the win image, quits at once from the camera-lost
	/// overlay, and otherwise toggles quitImg, selecting cancelBtn when it opens.
	/// </summary>
	private void InputDetect () {
		// 键盘ESC
		if (Input.GetKeyUp(KeyCode.Escape)) {
			if (loadingImg.activeSelf){
				return;
			}
			if (gameUI.transform.Find ("winImg").gameObject.activeSelf) {
				return;
			}
			if (cameraLostImg.activeSelf) {
				quitBtnEneter ();
				return;
			}

			if(quitImg.activeSelf){
				quitImg.SetActive (false);
				return;
			}else{
				quitImg.SetActive (true);
				// Selecting cancelBtn makes the confirm keys below act on it by default.
				EventSystem.current.SetSelectedGameObject (cancelBtn);
				
			}
				
		}
			
		// 乐视手柄
		KeyCode kc1 = (KeyCode)10, kc2 = KeyCode.A, kc3 = KeyCode.L;
		// On release of KeyCode 10, A or L the selected UI object's Button is clicked; the
		// selected object must carry a Button.
		if (Input.GetKeyUp (kc1) || Input.GetKeyUp (kc2) ||Input.GetKeyUp (kc3)) {
			if (EventSystem.current.currentSelectedGameObject != null) {
				EventSystem.current.currentSelectedGameObject.GetComponent <Button>().onClick.Invoke ();
			}
		}


	}

	/// <summary>
	/// Single-channel 160x90 mask built from t3's alpha; non-zero pixels mark where the color is
	/// searched.
	/// </summary>
	Mat targetMat;
	// targetPlane 的尺寸为 10X10 的魔方体
	public void  SetTargetRect(){
		// Splits t3 into RGBA and keeps the alpha channel. The inverse threshold at 8 turns alpha
		// 0 into 255 and alpha 200 into 0, so the transparent part of the picture becomes the
		// search area.
		Mat createImgMat = new Mat (targetImgTexture [2].height, targetImgTexture [2].width, CvType.CV_8UC4);
		Utils.texture2DToMat (targetImgTexture [2], createImgMat);
		List<Mat> channel = new List<Mat>();
		Core.split(createImgMat, channel);
		targetMat = channel [3];
		Imgproc.threshold (targetMat, targetMat, 8, 255, Imgproc.THRESH_BINARY_INV); 
		float screenRatio = targetMat.width()/(float)targetMat.height();
		Mat setResize;
		// 固定分辨率
		if (screenRatio <= 1.4 && screenRatio >= 1.3) {
			// 160x90
			int yOffset = (int)(targetMat.height()-(9.0f/16) * targetMat.width())/2;
			// Same centred 16:9 band as in Update; other aspect ratios keep the whole image and
			// are only resized.
			OpenCVForUnity.Rect crop = new OpenCVForUnity.Rect (0, yOffset, targetMat.width(), (int)((9.0f / 16) * targetMat.width()));
			print (yOffset+"  , "+(16.0f / 9)+"  ,  "+targetMat.width()+" , "+targetMat.height()+"  ,  "+crop);
			setResize = new Mat (targetMat, crop);
			
		}else{
			// 非固定为素材下镜头分辨率
			setResize = targetMat;
		}
		targetMat = setResize;
		// The mask is always scaled to 160x90 to match the resized camera frame.
		Imgproc.resize (targetMat, targetMat, new Size (160, 90));
	}

	// 颜色识别函数 基于  color track +  opencv for unity 的 fround contours
	public bool DetectColor (Mat srcMat, string trackColor) {
		// Returns true when, within the mask, the non-yellow area forms exactly one outer region
		// and at least one hole exists, which is what a yellow patch fully enclosed by that region
		// produces.
		bool colorFound = false;
		// colorFound 需要满足识别区域只有一个色块 
		Mat trackMat = ColorTrack (srcMat, trackColor);
		Mat targetColorMat = new Mat ();
		// ColorTrack leaves yellow pixels at 0 and others at 255; copying through targetMat also
		// zeroes everything outside the search area.
		trackMat.copyTo (targetColorMat, targetMat);

		Mat firstMat = new Mat ();
		// A copy is kept because findContours can alter its input, and a second contour search is
		// run on the same image.
		targetColorMat.copyTo (firstMat);

		// targetColorMat
		List<MatOfPoint> outerContours = new List<MatOfPoint>();
		Mat hierarchy0 = new Mat();
		// RETR_CCOMP returns outer boundaries and their holes, so each enclosed yellow patch adds
		// one contour.
		Imgproc.findContours(targetColorMat, outerContours, hierarchy0, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);

		// targetMat
		List<MatOfPoint> innerContours = new List<MatOfPoint>();
		Mat hierarchy1 = new Mat();
		// RETR_EXTERNAL returns outer boundaries only, counting separate white regions.
		Imgproc.findContours(firstMat, innerContours, hierarchy1, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE); //Imgproc.RETR_EXTERNAL 这种类型只连接外轮廓
		// 确认targetMat 中颜色区域只有一个
		if (outerContours.Count > 1 && innerContours.Count == 1) {
			// Example: one open region with one yellow patch inside gives 2 CCOMP contours and 1
			// external, so true; a patch touching the region's edge leaves no hole (1 and 1), and
			// a patch splitting it gives 2 external contours, both false.
			colorFound = true;

		}
		
		return colorFound;
	}
		
		// 颜色跟踪
	public Mat ColorTrack (Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar) {

		// Resizes to the given size, converts BGR to HSV and keeps pixels inside the bounds;
		// unlike the string overload it uses a 6x6 erode and does not invert the result.
		Mat resizeMat = new Mat ();
		// mat resize
		Imgproc.resize (srcMat, resizeMat, setResize);
		//transform to HSV
		Mat hsvMat = new Mat ();
		Mat mask = new Mat ();
		Imgproc.cvtColor (resizeMat, hsvMat, Imgproc.COLOR_BGR2HSV);
		Core.inRange (hsvMat, minScalar, maxScalar, mask);
		
		// matriix for cut noise
		Mat openStruct0 = new Mat ();
		Mat closeStruct = new Mat ();
		Mat erodeStruct = new Mat ();
		
		openStruct0 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (7, 7));
		closeStruct = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (14, 14));
		// mat erode 
		erodeStruct = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (6, 6));
		// Closing with 7x7 fills small gaps, the erode removes specks, the 14x14 dilate grows the
		// survivors back larger, and a last close smooths the edges.
		Imgproc.morphologyEx (mask, mask, Imgproc.MORPH_CLOSE, openStruct0);
		Imgproc.erode (mask, mask, erodeStruct);
		Imgproc.dilate (mask, mask, closeStruct);
		Imgproc.morphologyEx (mask, mask, Imgproc.MORPH_CLOSE, openStruct0);
		return mask;
	}

	/// <summary>
	/// Masks the frame by targetMat, converts it to HSV and keeps pixels inside the bounds for the
	/// named color, then cleans and inverts the mask.
	/// </summary>
	public Mat ColorTrack (Mat srcMat, string trackColor) {

		// set ROI
		Mat ROIMat = new Mat ();
		// copyTo with a mask into a new Mat zero-fills it first, so pixels outside the search area
		// are black.
		srcMat.copyTo (ROIMat, targetMat);

		// No resizing happens here; the caller already passes a 160x90 frame.
		Mat resizeMat = ROIMat;
		Mat hsvMat = new Mat ();
		Mat mask = new Mat ();

		// "blue", "yellow" and any unknown name use RGB-to-HSV, while "orange" and "red" use
		// BGR-to-HSV; unknown names fall back to the blue bounds.
		if (trackColor == "blue") {
			// blue
			Imgproc.cvtColor (resizeMat, hsvMat, Imgproc.COLOR_RGB2HSV);
			// 颜色识别范围
			Core.inRange (hsvMat, new Scalar (100, 72, 165), new Scalar (122, 255, 255), mask);  
		} else if (trackColor == "orange") {
			// orange
			Imgproc.cvtColor (resizeMat, hsvMat, Imgproc.COLOR_BGR2HSV);
			Core.inRange (hsvMat, new Scalar (49, 115, 164), new Scalar (117, 255, 255), mask);
		}else if (trackColor == "yellow") {
			// yellow
			Imgproc.cvtColor (resizeMat, hsvMat, Imgproc.COLOR_RGB2HSV);
			Core.inRange(hsvMat,new Scalar(20,55.78f,239),new Scalar(60,171.89f,255),mask);
		} else if (trackColor == "red") {
			// red
			Imgproc.cvtColor (resizeMat, hsvMat, Imgproc.COLOR_BGR2HSV);
			Core.inRange (hsvMat, new Scalar (115, 98, 0), new Scalar (141, 255, 255), mask);
		}else{
			// blue
			Imgproc.cvtColor (resizeMat, hsvMat, Imgproc.COLOR_RGB2HSV);
			// 颜色识别范围
			Core.inRange (hsvMat, new Scalar (100, 72, 165), new Scalar (122, 255, 255), mask);  
		}
		// matriix for cut noise
		Mat openStruct0 = new Mat ();
		Mat closeStruct = new Mat ();
		Mat erodeStruct = new Mat ();

		openStruct0 = Imgproc.getStructuringElement 
				(Imgproc.MORPH_RECT, new Size (7, 7));
		closeStruct = Imgproc.getStructuringElement 
				(Imgproc.MORPH_RECT, new Size (14, 14));
		// mat erode 
		erodeStruct = Imgproc.getStructuringElement 
				(Imgproc.MORPH_RECT, new Size (7, 7));
		Imgproc.morphologyEx (mask, mask, Imgproc.MORPH_CLOSE, openStruct0);
		Imgproc.erode (mask, mask, erodeStruct);
		Imgproc.dilate (mask, mask, closeStruct);
		Imgproc.morphologyEx (mask, mask, Imgproc.MORPH_CLOSE, openStruct0);
		// After inversion matched pixels are 0 and everything else is 255; DetectColor depends on
		// this polarity.
		Imgproc.threshold(mask, mask, 0, 255, Imgproc.THRESH_BINARY_INV);
	
		return mask;
	}

	/// <summary>
	/// Finds the external contours of a copy of src, appends them to the caller's list and reports
	/// the index and area of the largest one.
	/// </summary>
	public void FindMaxContours (Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea) {
		double area = 0;
		double area1 = 0;
		Mat countrous = new Mat ();
		Mat srcClone = new Mat ();
		src.copyTo (srcClone);
		int indexMax = 0;
		// A copy is searched so the caller's Mat is not altered by findContours.
		Imgproc.findContours (srcClone, contours, countrous, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);
		if (contours.Count > 0) {
			float[] radius = new float[1];
			Point cente = new Point ();
			List<MatOfPoint2f> NewMtp2f = new List<MatOfPoint2f> () { };
			for (int i = 0; i < contours.Count; i++) {
				MatOfPoint2f newPoint2f = new MatOfPoint2f (contours [i].toArray ());
				NewMtp2f.Add (newPoint2f);
				area = Imgproc.contourArea (contours [i]);
				// The strict comparison keeps the first of equal areas: areas 5, 12, 12 give index
				// 1 and area 12.
				if (area > area1) {
					area1 = area;
					indexMax = i;
				}
			}
		}
		// With no contours, or only zero-area ones, the results are index 0 and area 0, so callers
		// must check the area or the list count.
		maxArea = area1;
		maxIndex = indexMax;
	}

	// model's animation
	public void PlayModelAnimation () {
	}

	// found color do
	public void ColorFoundedFunc () {
		// Tells the phone client "scan over" and clears its texture flag, then marks the target
		// found, which stops color detection in Update.
		if (camServer != null) {
			camServer.ScanOver ();
		}
		foundedTagetColor = true;
		targetPlane.SetActive (false);
		// 播放模型动画，播放音乐效果
		StartCoroutine (WaitForSetActive (effect1,true, 0));
		// Timeline after the call: effect1 and modelCamera turn on after a zero wait (at least one
		// frame), the model after 1 s, effect2 at 3.8 s and off at 27 s, and effect4 at 28 s.
		StartCoroutine (WaitForSetActive (effect2,true,3.80f));
		StartCoroutine (WaitForSetActive (effect4,true,28.0f));
		StartCoroutine (WaitForSetActive (effect2,false,27.0f));
		StartCoroutine(WaitForSetActive (modelCamera, true, 0));
		StartCoroutine(WaitForSetActive (model, true, 1));
		print ("ColorFoundedFunc !!!!!!!!!");
	}

	/// <summary>
	/// Plays the AudioSource after the given delay.
	/// </summary>
	IEnumerator WaitForPlayAS (AudioSource audioSource, float second) {
		yield return new WaitForSeconds (second);
		audioSource.Play ();
	}

	/// <summary>
	/// Sets the GameObject's active state after the given delay in seconds.
	/// </summary>
	IEnumerator WaitForSetActive (GameObject go, bool act, float second) {
		yield return new WaitForSeconds (second);
	
		go.SetActive (act);
	}

	private AnimatorStateInfo modelAniState;
	// 页面动画播放状态检测
	public void modelAnimationContorl () {
		// Reads layer 0 every call but acts only when the state hash changes; entering "youdong"
		// raises faceDetect, which starts the game in Update.
		modelAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);
		if (modelAniStateIndex == modelAniState.fullPathHash) {
			return;
		}
		if (modelAniState.IsName("youdong")) {
			faceDetect = true;
		}

		modelAniStateIndex = modelAniState.fullPathHash;
	}

	private AnimatorStateInfo jdtAniState;
	// 页面动画播放状态检测
	public void jdtModelAnimationContorl () {
		// Entering "over" calls ColorFoundedFunc once; this check runs only while the target is
		// not yet found, so it does not repeat afterwards.
		jdtAniState = jdtModel.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);
		if (jdtAniStateIndex == jdtAniState.fullPathHash) {
			return;
		}
		if (jdtAniState.IsName("over")) {
			// 播放模型动画，播放音乐效果
			ColorFoundedFunc ();
		}

		jdtAniStateIndex = jdtAniState.fullPathHash;
	}

	/// <summary>
	/// A clip already playing is interrupted only when justPlay is true; otherwise the call is
	/// ignored. The name must be a key in audioDict, meaning the clip asset's own name, or the
	/// lookup throws.
	/// </summary>
	public void GameAudioPlay(string AudioName, bool justPlay) {
		if (gameAS.isPlaying) {
			if (justPlay) {
				gameAS.Stop ();
				gameAS.clip = audioDict [AudioName];
				gameAS.Play ();
			}
		}else {
			gameAS.clip = audioDict [AudioName];
			gameAS.Play ();
		}
	}

	/// <summary>
	/// Called once at the end of each loading path; AddListener appends, so a second call would
	/// register each handler twice.
	/// </summary>
	public void SetBtnFunc () {
		quitBtn.GetComponent<Button> ().onClick.AddListener (quitBtnEneter);
		cancelBtn.GetComponent<Button>().onClick.AddListener(cancelBtnEneter);
	}

	/// <summary>
	/// Also reached by SendMessage from ScoreMananger and from Escape while the camera-lost overlay
	/// is shown.
	/// </summary>
	public void quitBtnEneter () {
		StartCoroutine (UnloadResources ());
	}
	public void againBtnEneter () {
		print ("play again !!!!!");
	}

	public void backBtnEneter () {
		quitImg.SetActive (true);
	}

	public void cancelBtnEneter () {
		quitImg.SetActive (false);
	}

	IEnumerator UnloadResources () {
		// Unload(false) frees the bundle file but keeps objects already instantiated from it; the
		// yields spread the unloading over frames before the scene change.
		if (resBundle != null && resBundle.assetBundle != null) {
			resBundle.assetBundle.Unload(false);
			yield return null;
		}
		resources = null;
		Resources.UnloadUnusedAssets();
		yield return null;
		// The flag is written before LoadScene so the level scene can read it when it starts.
		PlayerPrefs.SetString (isGameBackToLevelStr, "true");
		SceneManager.LoadScene ("LevelSG");
	}

	void GetGameObjectFromManager () {
		// Takes the component whose type name is exactly GameObjMagSG, the last one if several;
		// without such a component the GetType call below throws.
		foreach (Component co in GetComponents<Component> ()) {
			if (co.GetType ().Name == "GameObjMagSG") {
				gameObjectManagerComp = co;
			}
		}
		// GetFields without binding flags returns public fields only, so private state such as
		// openedLessonNum is never overwritten.
		FieldInfo[] ManagerFieldInfo = gameObjectManagerComp.GetType ().GetFields ();
		FieldInfo[] currentFieldInfo = this.GetType ().GetFields ();
		foreach (FieldInfo manageField in ManagerFieldInfo) {
				foreach (FieldInfo curField in currentFieldInfo) {
					// fliter
					if (manageField.Name == curField.Name) {
						// For these two names the value is copied only when its text is non-empty;
						// a field of the same name but another type makes SetValue throw.
						if (manageField.Name == "ResDownLoadPath" || manageField.Name == "ddGuideModelPath") {
							if (manageField.GetValue (gameObjectManagerComp).ToString () != string.Empty) {
								curField.SetValue (this, manageField.GetValue (gameObjectManagerComp));
							}
						} else {
							curField.SetValue (this, manageField.GetValue (gameObjectManagerComp));
						}
					}
				}
		}

		// resourceDownload and abLocalDownload are read after the copy, so their values come from
		// the manager component.
		if (!resourceDownload) {
			StartCoroutine (LoadingModelFromAssetBundle ());
		} else {
			StartCoroutine (LoadingModelFromResource ());
		}

		// Started after the model loader, which on the bundle path fills aBURLJd from PlayerPrefs
		// before its first yield, so aBURLJd is set when this coroutine reads it a frame later.
		StartCoroutine (LoadingGameUIPrefab ());

	}

	IEnumerator LoadingGameUIPrefab () {
		yield return null;
		if (!resourceDownload) {
			// The GAMEUI entry is read even when the local path replaces it, so the JSON must
			// still contain that key.
			string ResDownLoadPath = aBURLJd ["GAMESG"] ["GAMEUI"].ToString ();
			if (abLocalDownload) {
				ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggameui";
			}
			// Version 1 for LoadFromCacheOrDownload means a cached copy is reused rather than
			// downloaded again.
			WWW gameuiBundle = WWW.LoadFromCacheOrDownload (ResDownLoadPath, 1);
			yield return gameuiBundle;
			// On error the coroutine waits for the model bundle to finish and then leaves the
			// scene through quitBtnEneter.
			if (gameuiBundle.error != null) {
				Debug.Log ("gameuiBundle 加载 出错  !!!!!");
				while (!resBundle.isDone) yield return null;
				quitBtnEneter ();
				yield break;
			}
			AssetBundleRequest modelPrebReq = gameuiBundle.assetBundle.LoadAssetAsync ("gameUI", typeof(GameObject));
			yield return modelPrebReq;
			Object modelPreb = modelPrebReq.asset;

			// gameUI is left inactive; GameControl.InitGameUI activates it, which is when
			// ScoreMananger's Awake and OnEnable run.
			gameUI = Instantiate (modelPreb) as GameObject;
			gameUI.SetActive (false);
			yield return null;
			modelPreb = null;
			// Parented next to quitImg, with local position and scale reset, so it sits in the
			// same UI canvas.
			gameUI.transform.parent = quitImg.transform.parent;
			gameUI.transform.localPosition = new Vector3 (0, 0, 0);
			gameUI.transform.localScale = new Vector3 (1, 1, 1);
			gameuiBundle.assetBundle.Unload (false);
		}else {
			// Resources path: the prefab is loaded synchronously from "SGGame/GameUI/gameUI" and
			// placed the same way.
			this.modelPreb = Resources.Load ("SGGame/GameUI/gameUI", typeof(GameObject));
			gameUI = Instantiate (this.modelPreb) as GameObject;
			gameUI.SetActive (false);
			yield return null;
			this.modelPreb = null;
			gameUI.transform.parent = quitImg.transform.parent;
			gameUI.transform.localPosition = new Vector3 (0, 0, 0);
			gameUI.transform.localScale = new Vector3 (1, 1, 1);
		}
	}

	IEnumerator LoadingModelFromResource () {
		// Loads each prefab from "SGGame/<lesson>/model/", instantiates it inactive (mouse_group
		// stays active) and parents it under modelCamera at fixed local positions; a yield between
		// steps spreads the work over frames.
		modelPreb = Resources.Load ("SGGame/" + openedLessonNum + "/model/Cat", typeof(GameObject));
		model = Instantiate (modelPreb) as GameObject;
		model.SetActive (false);
		yield return null;
		modelPreb = null;
		model.transform.parent = modelCamera.transform;
		model.transform.localPosition = new Vector3 (0, -0.18f, 1.857f);
		modelAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);

		modelPreb = Resources.Load ("SGGame/" + openedLessonNum + "/model/Ball", typeof(GameObject));
		ball = Instantiate (modelPreb) as GameObject;
		ball.transform.parent = modelCamera.transform;
		ball.transform.localPosition = new Vector3 (0, -0.46f, 3.5f);
		ball.SetActive (false);
		yield return null;
		modelPreb = null;

		modelPreb = Resources.Load ("SGGame/" + openedLessonNum + "/model/Mouse", typeof(GameObject));
		// Mouse is not parented and stays inactive; it serves only as the template MouseBorn
		// copies.
		Mouse = Instantiate (modelPreb) as GameObject;
		Mouse.SetActive (false);
		yield return null;
		modelPreb = null;

		modelPreb = Resources.Load ("SGGame/" + openedLessonNum + "/model/catBgtPlane", typeof(GameObject));
		catBgPlane = Instantiate (modelPreb) as GameObject;
		catBgPlane.transform.parent = modelCamera.transform;
		catBgPlane.transform.localPosition = new Vector3 (0, 0, 4.05f);
		catBgPlane.SetActive (false);
		yield return null;
		modelPreb = null;

		modelPreb = Resources.Load ("SGGame/" + openedLessonNum + "/model/M_Group", typeof(GameObject));
		mouse_group = Instantiate (modelPreb) as GameObject;
		mouse_group.transform.parent = modelCamera.transform;
		mouse_group.transform.localPosition = new Vector3 (-1.226f, 0.611f, 3.5f);
		mouse_group.transform.localScale = new Vector3 (2.5f, 2.5f, 2.5f);
		yield return null;
		modelPreb = null;

		// t1 is the picture shown on targetPlane, objImg the sprite ScoreMananger shows, and t3
		// the source of the detection mask.
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/t1", typeof(Texture2D));
		yield return null;
		targetImgTexture [0] = resources as Texture2D;
		resources = null;
		yield return null;
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/objImg", typeof(Sprite));
		yield return null;
		objSprite = resources as Sprite;
		resources = null;
		yield return null;
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/t3", typeof(Texture2D));
		yield return null;
		targetImgTexture [2] = resources as Texture2D;
		resources = null;
		yield return null;

		// zhichu
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/zhichulai", typeof(AudioClip));
		yield return null;
		AudioClip audio1 = resources as AudioClip;
		resources = null;
		yield return null;
		// Clips are keyed by their asset name; a missing asset gives null and throws on .name, and
		// a duplicate name makes Dictionary.Add throw.
		audioDict.Add (audio1.name, audio1);
		// daojuchufa
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/daojuchufa", typeof(AudioClip));
		yield return null;
		AudioClip audiodaoju1 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add (audiodaoju1.name, audiodaoju1);
		// greatending
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/greatending", typeof(AudioClip));
		yield return null;
		AudioClip audio3 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add (audio3.name, audio3);
		// audio5
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/yidong", typeof(AudioClip));
		yield return null;
		AudioClip audio5 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add (audio5.name, audio5);

		// bgm
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/bgm", typeof(AudioClip));
		yield return null;
		AudioClip audio6 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add (audio6.name, audio6);
		// try
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/try", typeof(AudioClip));
		yield return null;
		AudioClip audio7 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add (audio7.name, audio7);

		// bgmAS gets the bgm clip and gameAS the zhichulai clip, looked up by the names the assets
		// carry.
		bgmAS.clip = audioDict [audio6.name];
		gameAS.clip = audioDict [audio1.name];

		// Buttons are wired and loadingOver raised only after every asset is in place, which is
		// what lets Update start detection.
		SetBtnFunc ();
		loadingOver = true;
		targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = targetImgTexture [0];
		loadingImg.SetActive (false);

	}

	IEnumerator LoadingModelFromAssetBundle () {
		// aBURLJd is parsed from the PlayerPrefs JSON only when the reflection copy left it null.
		if (aBURLJd == null) {
			aBURLJd = JsonMapper.ToObject (PlayerPrefs.GetString (ABJdOfStrStr));
		}
		print ("openedLessonNum:  "+openedLessonNum);
		// The bundle URL key is "AB" plus the lesson number, "AB5" here; with abLocalDownload a
		// file URL under the project's ABs folder is used instead.
		string ResDownLoadPath = aBURLJd ["GAMESG"] ["AB"+openedLessonNum].ToString();
		if (abLocalDownload) {
			ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggame"+openedLessonNum+"ab";
		}
		resBundle = WWW.LoadFromCacheOrDownload (ResDownLoadPath, 1);
		yield return resBundle;
		// On a download error buttons are wired and the loading image hidden, but loadingOver
		// stays false, so Update only handles input and Escape opens quitImg.
		if (resBundle.error != null) {
			Debug.Log ("ab 加载 出错  !!!!!");
			SetBtnFunc ();
			loadingImg.SetActive (false);
			yield break;
		}
		if (resBundle.isDone) {
			// Same assets and placements as the Resources path; only the model is loaded
			// asynchronously, the rest with LoadAsset.
			AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("Cat", typeof(GameObject));
			yield return modelPrebReq;
			modelPreb = modelPrebReq.asset;

			model = Instantiate (modelPreb) as GameObject;
			model.SetActive (false);
			yield return null;
			modelPreb = null;
			model.transform.parent = modelCamera.transform;
			model.transform.localPosition = new Vector3 (0, -0.18f, 1.857f);
			modelAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);

			modelPreb = resBundle.assetBundle.LoadAsset ("Ball", typeof(GameObject));
			ball = Instantiate (modelPreb) as GameObject;
			ball.transform.parent = modelCamera.transform;
			ball.transform.localPosition = new Vector3 (0, -0.46f, 3.5f);
			ball.SetActive (false);
			yield return null;
			modelPreb = null;

			modelPreb = resBundle.assetBundle.LoadAsset ("Mouse", typeof(GameObject));
			Mouse = Instantiate (modelPreb) as GameObject;
			Mouse.SetActive (false);
			yield return null;
			modelPreb = null;

			modelPreb = resBundle.assetBundle.LoadAsset ("catBgtPlane", typeof(GameObject));
			catBgPlane = Instantiate (modelPreb) as GameObject;
			catBgPlane.transform.parent = modelCamera.transform;
			catBgPlane.transform.localPosition = new Vector3 (0, 0, 4.05f);
			catBgPlane.SetActive (false);
			yield return null;
			modelPreb = null;

			modelPreb = resBundle.assetBundle.LoadAsset ("M_Group", typeof(GameObject));
			mouse_group = Instantiate (modelPreb) as GameObject;
			mouse_group.transform.parent = modelCamera.transform;
			mouse_group.transform.localPosition = new Vector3 (-1.226f, 0.611f, 3.5f);
			mouse_group.transform.localScale = new Vector3 (2.5f, 2.5f, 2.5f);
			yield return null;
			modelPreb = null;

			resources = resBundle.assetBundle.LoadAsset ("t1", typeof(Texture2D));
			yield return null;
			targetImgTexture [0] = resources as Texture2D;
			resources = null;
			// Sprite
			yield return null;
			resources = resBundle.assetBundle.LoadAsset ("objImg", typeof(Sprite));
			yield return null;
			objSprite = resources as Sprite;
			resources = null;
			yield return null;
			resources = resBundle.assetBundle.LoadAsset ("t3", typeof(Texture2D));
			yield return null;
			targetImgTexture [2] = resources as Texture2D;
			resources = null;
			yield return null;

			// daojuchufa
			resources = resBundle.assetBundle.LoadAsset ("daojuchufa", typeof(AudioClip));
			yield return null;
			AudioClip audiodaoju1 = resources as AudioClip;
			resources = null;
			yield return null;
			audioDict.Add (audiodaoju1.name, audiodaoju1);
			// zhichu
			resources = resBundle.assetBundle.LoadAsset ("zhichulai", typeof(AudioClip));
			yield return null;
			AudioClip audio1 = resources as AudioClip;
			print ("audio1: " + audio1);
			resources = null;
			yield return null;
			audioDict.Add (audio1.name, audio1);
			// greatending
			resources = resBundle.assetBundle.LoadAsset ("greatending", typeof(AudioClip));
			yield return null;
			AudioClip audio3 = resources as AudioClip;
			resources = null;
			yield return null;
			audioDict.Add (audio3.name, audio3);
			// audio5
			resources = resBundle.assetBundle.LoadAsset ("yidong", typeof(AudioClip));
			yield return null;
			AudioClip audio5 = resources as AudioClip;
			resources = null;
			yield return null;
			audioDict.Add (audio5.name, audio5);

			// bgm
			resources = resBundle.assetBundle.LoadAsset ("bgm", typeof(AudioClip));
			yield return null;
			AudioClip audio6 = resources as AudioClip;
			resources = null;
			yield return null;
			audioDict.Add (audio6.name, audio6);

			resources = resBundle.assetBundle.LoadAsset ("try", typeof(AudioClip));
			yield return null;
			AudioClip audio7 = resources as AudioClip;
			resources = null;
			yield return null;
			audioDict.Add (audio7.name, audio7);

			bgmAS.clip = audioDict [audio6.name];
			gameAS.clip = audioDict [audio1.name];

			SetBtnFunc ();
			loadingOver = true;
			targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = targetImgTexture [0];
			yield return null;
			loadingImg.SetActive (false);
			// The bundle is unloaded with false, keeping every object already taken from it.
			resBundle.assetBundle.Unload (false);

			print ("AB loadingOver");
		}
	}

	/// <summary>
	/// Moves the model as a paddle with the arrow keys and resets the ball when the model leaves
	/// its allowed box.
	/// </summary>
	public class CatCollision : MonoBehaviour {

		void Start () {
		}

		// Update is called once per frame
		void Update () {
			MoveControl ();
		}

		void MoveControl () {
			// GameControl.gameControl is set in GameControl's Start; after GreatEnding or GameOver
			// the paddle stops responding.
			if (GameControl.gameControl.isGameOver) {
				return;
			}
			// Outside y -2..1 or x -1.3..1.3 the ball's Rigidbody is put to sleep and
			// BallCollision.Ball_Reset puts it back at its start point.
			if (transform.localPosition.y < -2 || transform.localPosition.y > 1 || transform.localPosition.x > 1.3f || transform.localPosition.x < -1.3f) {
				SGGameManager5.Instance.ball.GetComponent<Rigidbody> ().Sleep ();
				SGGameManager5.BallCollision.ballCollision.Ball_Reset ();
			}

			
			// The first arrow press starts the countdown in ScoreMananger and gives the ball one
			// upward push of 50.
			if (Input.GetKey (KeyCode.LeftArrow) || Input.GetKey (KeyCode.RightArrow)) {
				if (!ScoreMananger.Instance.isGameStart) {
					ScoreMananger.Instance.isGameStart = true;
					SGGameManager5.Instance.ball.GetComponent<Rigidbody> ().AddForce (Vector2.up * 50f);
				}
			}
			// Steps are 0.2 along the model's own axis per frame, not scaled by Time.deltaTime;
			// LeftArrow moves along +x while local x is at least -1.149, RightArrow along -x while
			// it is at most 1.149.
			if (Input.GetKey(KeyCode.LeftArrow)) {
				if (transform.localPosition.x >= -1.149f) {
					transform.Translate (Vector3.right * 0.2f, Space.Self);

				}
			}
			if (Input.GetKey (KeyCode.RightArrow)) {
				if (transform.localPosition.x <= 1.149f) {
					transform.Translate (Vector3.left * 0.2f, Space.Self);
				}
			}

		}
	}

	/// <summary>
	/// Handles the ball's trigger hits: scoring mice, bouncing off the boards and resetting after
	/// the bottom board.
	/// </summary>
	public class BallCollision : MonoBehaviour {
		public static BallCollision ballCollision;

		void Start () {
			// The static reference is what CatCollision uses to call Ball_Reset; it exists only
			// after this component's Start.
			ballCollision = this;
		}

		// Update is called once per frame
		void Update () {
		}

		void OnTriggerEnter(Collider col){
			// Velocity is cleared so the force added below sets the new direction alone.
			gameObject.GetComponent<Rigidbody> ().velocity = Vector3.zero;
			// Positions are cast to Vector2, so z is dropped; dir points from the collider to the
			// ball.
			Vector2 dir = transform.position - col.transform.position;

			dir = dir.normalized;
			Vector2 reflectDir =col.transform.position-transform.position ;
			reflectDir = reflectDir.normalized;
			// Each grid copy is named "mouse" by MouseBorn; a hit plays its "chufa" trigger,
			// destroys it a second later, plays "daojuchufa" and scores one point.
			if (col.name == "mouse") {
				col.gameObject.GetComponent<Animator>().SetTrigger ("chufa");
				StartCoroutine(D(col.transform.gameObject));
				SGGameManager5.Instance.GameAudioPlay ("daojuchufa", true);
				ScoreMananger.Instance.addPoint ();
			}

			if (col.name == "TopDangban") {
				// Mirrors the direction about the vertical: dir (0.6, -0.8) gives -dir (-0.6,
				// 0.8), the dot with down is -0.8, 1.6*(0, -1) minus dir is (-0.6, -0.8), so only
				// x flips.
				dir = -2 * Vector2.Dot(Vector2.down, -dir)*Vector2.down - dir;
			} if (col.name == "RightDangban" || col.name == "LeftDangban") {
				Debug.Log ("Right");
				// For the side boards the offset from board to ball with y negated, doubled and
				// not normalised, so the push grows with the distance between their centres.
				Vector2 b = (Vector2)transform.position-(Vector2)col.transform.position;
				b.y =  -b.y;
				dir = new Vector2(b.x,b.y )*2;
			}

			// Force is 25 times dir for every trigger, the bottom board included, before the sleep
			// below.
			gameObject.GetComponent<Rigidbody> ().AddForce (dir * 25f);
			// After the bottom board the ball sleeps and Ball_Reset runs two seconds later through
			// Invoke.
			if (col.name == "BottomDangban") {
				SGGameManager5.Instance.ball.GetComponent<Rigidbody> ().Sleep ();
				Invoke ("Ball_Reset", 2f);
			}
		}

		/// <summary>
		/// Destroys the hit mouse one second after its trigger was set.
		/// </summary>
		IEnumerator D(GameObject obj){
			Debug.Log (obj.name+"11");
			yield return new WaitForSeconds (1.0f);
			Destroy (obj);
		}

		/// <summary>
		/// Returns the ball to the position stored at game setup, wakes it and pushes it up with
		/// force 25, half of the first push.
		/// </summary>
		public void Ball_Reset(){
			SGGameManager5.Instance.ball.transform.position = SGGameManager5.Instance.ball_position;
			SGGameManager5.Instance.ball.GetComponent<Rigidbody> ().WakeUp();
			SGGameManager5.Instance.ball.GetComponent<Rigidbody>().AddForce(Vector2.up * 25f);
		}
	}

	/// <summary>
	/// Fills its own transform with a Row x Column grid of copies of the Mouse template, 8x4 = 32
	/// by default.
	/// </summary>
	public class MouseBorn : MonoBehaviour {
		public Vector3 topLeftPos;
		//一行8个小猫
		public int Row = 8;
		//一列4个
		public int Column = 4;
		//列宽
		public float columnWidth = 0.14f;
		//行高
		public float rowHeight = 0.08f;
		// 小猫
		public GameObject Mouse;

		void Start () {
			if (Mouse == null) {
				Debug.LogError ("没有Mouse！");
				return;
			}

			// Each step of i moves a copy columnWidth left and each step of j rowHeight down; with
			// topLeftPos at zero, i = 7 and j = 3 give (-0.98, -0.24).
			for (int i = 0; i < Row; i++){
				for (int j = 0; j < Column; j++){
					//根据i和j变化的偏移量产生最终的位置
					Vector3 pos = Vector3.zero;
					// pos is used as the local position after reparenting, so the grid is laid out
					// in mouse_group's own space, including its 2.5 scale.
					pos.x = topLeftPos.x - i * columnWidth;
					pos.y = topLeftPos.y - j * rowHeight;
					//生成实例
					GameObject littleCat = Instantiate(Mouse,pos,Quaternion.identity);
					//将其放在自己的子节点中
					littleCat.transform.parent = transform;
					// A negative x scale mirrors each copy; the template is inactive, so every
					// copy is activated and renamed "mouse" for BallCollision.
					littleCat.transform.localScale = new Vector3 (-1, 1, 1);
					littleCat.transform.localPosition = new Vector3 (pos.x, pos.y, 0);
					littleCat.SetActive (true);
					littleCat.name = "mouse";
				}
			}
		}
	
		// Update is called once per frame
		void Update () {
		
		}
	}

	/// <summary>
	/// Runs the game UI: a 60-second countdown slider, the point counters, the star rating and the
	/// win buttons.
	/// </summary>
	public class ScoreMananger : MonoBehaviour {

		// 外部组件实例
		// final script Instance
		public static ScoreMananger Instance; 
		// 全局GameManager
		public GameObject gameManager;

		// 本组件引用
		public GameObject quitImg, timeSlider, rightTopImg, winImg, pointText, win_quite, win_again,
			score, objectImg, objImg, scoreText;

		public bool isGameStart = false;
		public int point = 0;
		bool greatEnding = false;
	
		public Sprite objSprite;

		/// <summary>
		/// Attached by GameControl while gameUI is inactive, so Awake runs only when gameUI is
		/// activated, after gameManager has been set; SetValue depends on that.
		/// </summary>
		void Awake () {
			Instance = this; //scoreMananger 强引用
			SetValue ();
			win_quite.GetComponent<Button> ().onClick.AddListener (QuitBtnEnter);
			win_again.GetComponent<Button> ().onClick.AddListener (AgainBtnEnter);
		}

		/// <summary>
		/// Every activation resets the points and starts a fresh countdown.
		/// </summary>
		void OnEnable () {
			point = 0;
			pointText.GetComponent<Text> ().text = point.ToString ();
			scoreText.GetComponent<Text> ().text = point.ToString ();
			StartGame ();
		}

		/// <summary>
		/// The slider runs from 60 down to 0 and the win image stays hidden during play.
		/// </summary>
		public void StartGame () {
			timeSlider.GetComponent<Slider> ().minValue = 0;
			timeSlider.GetComponent<Slider> ().maxValue = 60;
			timeSlider.GetComponent<Slider> ().value = 60;
			winImg.SetActive (false);
		
			StartCoroutine (CountDownTime ());
		}

		IEnumerator CountDownTime () {
			// Each 0.1 s tick subtracts 0.1 only after the first arrow press, so 600 ticks give
			// about 60 s of play and waiting before the first move costs nothing.
			while (timeSlider.GetComponent<Slider> ().value > 0) {

				yield return new WaitForSeconds (0.1f);
				if (isGameStart) {
					timeSlider.GetComponent<Slider> ().value -= 0.1f;
				}
			}
			yield return null;
			// Above 20 points the manager object first receives GreatEnding, which GameControl
			// handles, and the game over follows 5 s later.
			if (greatEnding) {
				gameManager.SendMessage ("GreatEnding");
				yield return new WaitForSeconds (5f);
			}
			GameOver ();
		}

		/// <summary>
		/// SendMessage reaches GameControl.GameOver on the manager object; win_again is selected so
		/// the remote keys can press it.
		/// </summary>
		public void GameOver () {
			gameManager.SendMessage ("GameOver");
			winImg.SetActive (true);
			showStar ();
			EventSystem.current.SetSelectedGameObject (win_again);

		}

		// game win controller
		public void addPoint () {
			// Both counters show the same value; the 21st point sets greatEnding, which is never
			// cleared.
			++point;
			pointText.GetComponent<Text> ().text = point.ToString ();
			scoreText.GetComponent<Text> ().text = point.ToString ();
			if (point > 20) {
				greatEnding = true;
			}
		}

		public void showStar () {
			print ("point: " + point);
			// Stars by points: 0 gives 0, 1-9 give 1, 10-19 give 2, 20-24 give 3, 25-26 give 4 and
			// 27 or more give 5; for example 22 points give 3 stars.
			if (point == 0) {
				StartCoroutine (SetStar(0));
			} else if (point > 0 && point < 10) {
				StartCoroutine (SetStar(1));
			} else if (point >= 10 && point < 20) {
				StartCoroutine (SetStar(2));
			}
			else if (point >= 20 && point < 25) {
				StartCoroutine (SetStar(3));
			}
			else if (point >= 25 && point < 27) {
				StartCoroutine (SetStar(4));
			}
			else{
				StartCoroutine (SetStar(5));
			}
		}

		/// <summary>
		/// Reloading the active scene restarts everything, loading included.
		/// </summary>
		private void AgainBtnEnter () {
			SceneManager.LoadScene (SceneManager.GetActiveScene().name);
		}

		private void QuitBtnEnter () {
			gameManager.SendMessage ("quitBtnEneter");
		}

		/// <summary>
		/// Hides every child of score, then reveals the first level children one per second; score
		/// needs at least level children or GetChild throws.
		/// </summary>
		IEnumerator SetStar (int level) {
			for (int i = 0; i < score.transform.childCount; i++) {
				score.transform.GetChild (i).gameObject.SetActive (false);
			}
			for (int i = 0; i < level; i++) {
				yield return new WaitForSeconds (1.0f);
				score.transform.GetChild (i).gameObject.SetActive (true);
			}
		}

		void SetValue () {
			// Fills public GameObject fields from children, inactive ones included, whose names
			// equal the field name or the field name plus "(Clone)"; a later match overwrites an
			// earlier one.
			Transform[] allChild = gameObject.GetComponentsInChildren<Transform> (true); 
			for (int i = 0;i < allChild.Length;i++) {
				foreach (FieldInfo mif in GetType ().GetFields ()) {
					if (mif.FieldType == allChild [i].gameObject.GetType ()) {
						if (allChild [i].name == mif.Name || allChild [i].name == mif.Name + "(Clone)") {
							// 确保引用正确
							mif.SetValue (this, allChild [i].gameObject);
						}
					}
				}
			}
			// The sprite comes from SGGameManager5 and quitImg from GameControl, both on the
			// manager object.
			objSprite = gameManager.GetComponent<SGGameManager5> ().objSprite;
			objectImg.GetComponent<Image> ().sprite = objSprite;
			objImg.GetComponent<Image> ().sprite = objSprite;
			quitImg = gameManager.GetComponent<GameControl>().quitImg;
		}
	}

	/// <summary>
	/// Added by SGGameManager5 when play begins; copies the manager's references, shows the game UI
	/// and answers the GreatEnding and GameOver messages.
	/// </summary>
	public class GameControl : MonoBehaviour {

		// --------------------- gameControl 的组件声明 ------------------ //
		// game Control 的实例
		public static GameControl gameControl;
		// 处理后单帧图片
		public Mat rgbaMat;
		// 脸部追踪检测
		CascadeClassifier cascade;
		// 脸部
		MatOfRect faces;
		// 脸部方框
		OpenCVForUnity.Rect[] faceRects;
		// 色彩
		Texture2D texture;
		// 颜色
		Color32[] colors;
		// 人脸色彩
		private Color32[] faceColors;

		public GameObject modelCamera;
		public GameObject model, faceCube;
		public Material faceMaterial;

		public GameObject gameUI;

		public GameObject quitImg;

		public ScoreMananger scoreMananger;
		public Dictionary<string, AudioClip> audioDict;
		public Sprite objSprite;
		public AudioSource gameAS;
		private Vector3 modelPos;
		// animatorState
		private AnimatorStateInfo gameAniState;
		//彩蛋状态
		private int tempAniStateInt = 0;

		// expectedPixel to screenRatio
		private OpenCVForUnity.Point center = new OpenCVForUnity.Point(0.5, 0.5);
		// time
		private float rgTime = 0;

		// SGGameManager
		private Component SGGameManager;
		private bool inited = false, isModelMoving = false;
		/// <summary>
		/// Read every frame by CatCollision to stop the paddle; set by GreatEnding and GameOver.
		/// </summary>
		public bool isGameOver = false;
		int tempDirect = 0;

		void Start () {
			gameControl = this;
			// Copies same-named public fields from the manager, including model, gameUI, quitImg,
			// audioDict and gameAS, so it shares the manager's AudioSource and clips.
			GetGameObjectFromManager ();
			cascade = new CascadeClassifier();
			cascade.load(Utils.getFilePath ("lbpcascade_frontalface.xml"));
			if (cascade.empty ()) {
				Debug.LogError ("cascade file is not loaded.Please copy from “OpenCVForUnity/StreamingAssets/” to “Assets/StreamingAssets/” folder. ");
			}
			Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
			rgbaMat = new Mat ();
			rgTime = 0;
			// gameUI is activated a frame later from InitGameUI.
			StartCoroutine (InitGameUI ());
		}


		// Update is called once per frame
		void Update () {
			if (!inited) {
				return;
			}
		}
		

		/// <summary>
		/// Invoked by SendMessage from ScoreMananger; moves the model to its ending pose, sets
		/// "shengli", hides the ball and mice and plays "greatending".
		/// </summary>
		void GreatEnding () {
			print ("GreatEnding!!!!!!!");
			isGameOver = true;
			model.transform.localPosition = new Vector3 (0, -0.283f, 2.624f);
			model.GetComponent<Animator> ().SetTrigger ("shengli");
			SGGameManager5.Instance.ball.SetActive (false);
			SGGameManager5.Instance.mouse_group.SetActive (false);
			gameAS.clip = audioDict ["greatending"];
			gameAS.Play ();
		}

		/// <summary>
		/// Invoked by SendMessage from ScoreMananger; hides the quit dialog, the model, the ball
		/// and the mice.
		/// </summary>
		void GameOver () {
			isGameOver = true;
			print ("GameOver!!!!!!!!");
			quitImg.SetActive (false);
			model.SetActive (false);
			SGGameManager5.Instance.ball.SetActive (false);
			SGGameManager5.Instance.mouse_group.SetActive (false);
		}
		
		IEnumerator InitGameUI () {
			yield return null;
			// AddComponent on the inactive gameUI defers ScoreMananger's Awake and OnEnable until
			// the SetActive below, after gameManager is assigned.
			scoreMananger = gameUI.AddComponent<ScoreMananger> ();
			scoreMananger.gameManager = gameObject;
			gameUI.SetActive (true);
		}

		// 动画状态检测
		void AniamtorCheck () {
			gameAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);
			if (tempAniStateInt == gameAniState.fullPathHash) {
				return;
			}
			// 成功
			if (gameAniState.IsName("chenggong")) {
			}
			tempAniStateInt = gameAniState.fullPathHash;
		}
		

		// 获取相机初始化对比时间 0～1.5
		public float GetInitTime () {
			// Returns 4 or a value in 0..1.5: from 0 a draw of 1.3 is returned, the next call sees
			// 1.3 and returns 4, and the call after that draws twice and returns the second draw.
			if (rgTime == 4) {
				rgTime = Random.Range (0f, 1.5f);
			}
			if (rgTime >= 1.2f) {
				rgTime = 4;
			} else {
				rgTime = Random.Range (0f, 1.5f);
			} 
			print ("rgTime:  " + rgTime);

			return rgTime;
		}

		void GetGameObjectFromManager () {
			// Matches any component whose type name contains "SGGameManager", keeping the last
			// one; the copy then works like the manager's own version.
			foreach (Component co in GetComponents<Component> ()) {
				if (co.GetType ().Name.Contains ("SGGameManager")){
					SGGameManager = co;
				}
			}
			FieldInfo[] ManagerFieldInfo = SGGameManager.GetType ().GetFields ();
			FieldInfo[] currentFieldInfo = this.GetType ().GetFields ();
			foreach (FieldInfo manageField in ManagerFieldInfo) {
				foreach (FieldInfo curField in currentFieldInfo) {
					// fliter
					if (manageField.Name == curField.Name) {
						if (manageField.Name == "ResDownLoadPath" || manageField.Name == "ddGuideModelPath") {
							if (manageField.GetValue (SGGameManager).ToString () != string.Empty) {
								curField.SetValue (this, manageField.GetValue (SGGameManager));
							}
						} else {
							curField.SetValue (this, manageField.GetValue (SGGameManager));
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// TCP server for one phone client, stored under key 0. Every message is a 4-byte length, a
	/// 4-byte type and a payload; type 0 carries image bytes and type 1 a text command.
	/// </summary>
	public class ServerForCamera :  MonoBehaviour {
		private Socket serverSocket;
		private Socket serverRevSocket;
		private byte[] result;
		private Dictionary<int, Socket> clients = new Dictionary<int, Socket> ();
		int nclientId = 0;
		/// <summary>
		/// Size of the receive buffer filled by each Receive call.
		/// </summary>
		public int maxSize = 1024;
		public int myProt = 8885;
		public string host = "0.0.0.0";

		//server broadcast
		public GameObject serverBroadcast;
		public GameObject targetPlane, GameManager;
		public float ctime;
		public float sendingInterval =0;
		private bool needSend = false;
		public RawImage rimg;
		public bool needShowShutterBtn;
		public bool realTimeSending;//是否实时传输
		public InputField inputSendingInterval;

		/// <summary>
		/// Received bytes waiting to be parsed; tryRecv appends to it and tryGetMsg removes whole
		/// messages from its front.
		/// </summary>
		public List<byte> que = new List<byte> ();

		/// <summary>
		/// Idle counter: every image resets it to -200 and it rises by one per frame; text messages
		/// do not reset it. Above 100, about 301 frames without an image, the client is treated as
		/// lost.
		/// </summary>
		int time1 = -200;
		private Texture2D newTexture;
		public Texture2D texture;
		private bool _init = false;
		public bool clientConnected;
		/// <summary>
		/// Set by the accept callback on another thread and handled in Update, so the greeting is
		/// sent from the main thread.
		/// </summary>
		private bool firstClientConnected;
		private bool clientLost;
		private bool getTexture;
		private int checkingTime;

	
		/// <summary>
		/// The broadcaster child is active when the component is added, so broadcasting starts
		/// immediately; GameObject.Find sees only active objects, so targetPlane must still be
		/// active here.
		/// </summary>
		private void Awake () {
			serverBroadcast = new GameObject ("broadcast");
			serverBroadcast.transform.parent = this.gameObject.transform;
			serverBroadcast.AddComponent<SvrBroadcast> ();
			targetPlane = GameObject.Find ("targetPlane");
		}

		void Start () {
			initServer ();
		}



		public void initServer () {
			serverBroadcast.SetActive (true);
			// A 1x1 placeholder; LoadImage resizes it in place, and SGGameManager5 skips frames
			// under 160 pixels wide until a real image arrives.
			texture = new Texture2D (1, 1);
			result = new byte[maxSize];
			IPAddress ip = IPAddress.Parse (host);
			serverSocket = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			serverSocket.Bind (new IPEndPoint (ip, myProt));                               
			serverSocket.Listen (10);                                                 
			// One pending accept; ServerReAccept must be called again after each client leaves.
			serverSocket.BeginAccept (new AsyncCallback (Accept), serverSocket);
			Debug.Log (string.Format ("启动监听{0}成功", serverSocket.LocalEndPoint.ToString ()));
		}

		void Update () {
			// The first Update after a connection sends "ServerAccept" and marks the client
			// connected.
			if (firstClientConnected) {
				// client最先connected
				firstClientConnected = false;
				// send all msg test
				sendAllClient(System.Text.Encoding.Default.GetBytes("ServerAccept"),1);
				clientConnected = true;
			}
			// Each frame drains the socket into que and handles every complete message before
			// ending the frame.
			if (clientConnected) {
				checkingTime ++ ;
				tryRecv ();
				while (true) {
					Msg msg = tryGetMsg ();
					if (msg == null) {
						// Idle counting happens only while images are requested and the client is
						// not already marked lost.
						if (getTexture && !clientLost) {
							time1++;
							print ("time1:   " + time1);
							if (time1 > 100) {
								print ("disconnect!!!!   " + time1);
								clientLost = true;
								time1 = -200;
								CloseSocket ();
							}
						
						}
						break;
					}
					if (msg.types == 0) {
						time1 = -200;
						// LoadImage replaces the same Texture2D object, so materials already
						// showing it update without being reassigned.
						texture.LoadImage (msg.data);
					} else if(msg.types == 1){
						string msgData = Encoding.Default.GetString (msg.data);
						print (Encoding.Default.GetString (msg.data));
						switch (msgData) {
						// Handled only while broadcasting: stops the UDP broadcast, answers
						// "ServerReady", asks for images and tells the client whether to show its
						// shutter button.
						case "ClientReady":
							if (serverBroadcast.activeSelf) {
								serverBroadcast.SendMessage ("StopBroadcast");
								serverBroadcast.SetActive (false);
								sendAllClient (System.Text.Encoding.Default.GetBytes ("ServerReady"), 1);
								clientLost = false;
								GetTextureFromClient ();
								ShowShutterBtn (needShowShutterBtn);
							}
							break;
						case "take photo":
							break;
				        // Sends the picture currently on targetPlane, t1 after loading, as PNG
				        // with type 0.
				        case "GetTempletImg":
							print ("SendTargetImg!!!!");
							SendTargetImg ();
							break;
				        // Closes the client socket, frees key 0 for the next Accept, turns
				        // broadcasting back on and waits for a new client.
				        case "clientClosed":
							print ("clientClosed!!!!");
							serverRevSocket.Close ();
							clients.Remove (0);
							clientConnected = false;
							serverBroadcast.SetActive (true);
							ServerReAccept ();
							break;
				        // CloseSocket already frees the slot and re-accepts; the idle counter is
				        // reset.
				        case "ClientPause":
							print ("ClientPause!!!! ");
							CloseSocket ();
							clientLost = true;
							time1 = - 200;
							break;

						default:
							break;
						}
					} else {
						print ("error!!!!!");
					}
				}
			} 
		}

		/// <summary>
		/// EncodeToPNG needs the texture to be readable from script.
		/// </summary>
		public void SendTargetImg () {
			Texture2D targetTexture = targetPlane.GetComponent<MeshRenderer> ().material.mainTexture as Texture2D;
			print (targetTexture.format);
			sendAllClient (targetTexture.EncodeToPNG (), 0);

		}

		/// <summary>
		/// getTexture also enables the idle timeout in Update.
		/// </summary>
		public void GetTextureFromClient () {
			getTexture = true;
			sendAllClient (System.Text.Encoding.Default.GetBytes ("get texture"), 1);
		}
		public void ShowShutterBtn (bool needShowShutterBtn) {
			if (needShowShutterBtn) {
				sendAllClient (System.Text.Encoding.Default.GetBytes ("show shutter button"), 1);
			} else {
				sendAllClient (System.Text.Encoding.Default.GetBytes ("hide shutter button"), 1);
			}


		}
		public void StopGetTextureFromClient () {
			getTexture = false;
			sendAllClient (System.Text.Encoding.Default.GetBytes ("stop get texture"), 1);
		}

		/// <summary>
		/// Called from ColorFoundedFunc; clearing getTexture stops the idle timeout.
		/// </summary>
		public void ScanOver () {
			getTexture = false; 
			sendAllClient (System.Text.Encoding.Default.GetBytes ("scan over"), 1);
		}

		void OnGUI()
		{
		}

		/// <summary>
		/// Runs on a thread-pool thread; an ObjectDisposedException means the listener was closed,
		/// as in OnDestroy. Key 0 must be free, since Dictionary.Add throws on a duplicate key.
		/// </summary>
		private void Accept (System.IAsyncResult iar) {
			Socket tserver = (Socket)iar.AsyncState;
			Socket clientSocket;
			try { clientSocket = tserver.EndAccept (iar); } catch (ObjectDisposedException) { return; }
			if (clientSocket != null) {
				lock (clients) {
					clients.Add (0, clientSocket);
				}
				Debug.Log ("a new client is come.");
				firstClientConnected = true;
				serverRevSocket = clients[0];

			}
		}

		/// <summary>
		/// Starts one more asynchronous accept on the same listening socket.
		/// </summary>
		public void ServerReAccept () {
			serverSocket.BeginAccept (new AsyncCallback (Accept), serverSocket);
		}

		public void CheckClienStillOn (string str) {
			sendAllClient (System.Text.Encoding.Default.GetBytes (str),1);
		}
		
		/// <summary>
		/// Reads only while bytes are available, so Receive does not block the main thread; any
		/// error marks the client lost and closes its socket.
		/// </summary>
		private void tryRecv () {
			int bytesRev;
			while (serverRevSocket.Available > 0) {

				try {
					bytesRev = serverRevSocket.Receive (result);
					for (int i = 0; i < bytesRev; i++) {
						que.Add (result [i]);
					}

				} catch (Exception ex) {
					Debug.LogException (ex);
					clientLost = true;
					time1 = -200;
					CloseSocket ();
					break;
				}
			}
		}

		public Msg tryGetMsg () {
			// Parses only when more than 8 bytes are queued; a bare header of exactly 8 bytes
			// waits for more data.
			if (que.Count > 8) {
				byte[] lenBytes = que.GetRange (0, 4).ToArray ();
				int len = System.BitConverter.ToInt32 (lenBytes, 0);
				// Lengths below 0 or above 16 MiB drop the connection, since a corrupt header
				// would otherwise stall parsing.
				if (len < 0 || len > 16 * 1024 * 1024) {
					CloseSocket ();
					clientLost = true;
					time1 = -200;
					return null;
				}
				byte[] typeBytes = que.GetRange (4, 4).ToArray ();
				int types = System.BitConverter.ToInt32 (typeBytes, 0);
				// Example: 8 + 100 bytes queued with length 100 return the payload and remove 108
				// bytes; with only 50 payload bytes, null is returned and the bytes wait.
				if (que.Count - 8 >= len) {
					Msg t = new Msg ();
					t.len = len;
					t.types = types;
					t.data = que.GetRange (8, len).ToArray ();
					que.RemoveRange (0, 8 + len);
					return t;
				}
			}


			return null;
		}

		/// <summary>
		/// Text is encoded as ASCII here, while the byte overload callers use Encoding.Default.
		/// </summary>
		public void sendAllClient (string msg, int bytesType) {
			// Iterates over a copy because sendMsg can call CloseSocket, which removes key 0
			// during the loop.
			foreach (KeyValuePair<int,Socket> cs in new Dictionary<int, Socket> (clients)) {
				sendMsg (cs.Key, System.Text.Encoding.ASCII.GetBytes (msg), bytesType);
			}
		}
		public void sendAllClient (byte[] msg, int bytesType) {
			foreach (KeyValuePair<int,Socket> cs in new Dictionary<int, Socket> (clients)) {
				sendMsg (cs.Key, msg, bytesType);
			}
		}
		
		/// <summary>
		/// BitConverter writes the length and type in the machine's byte order; the client must
		/// read them the same way.
		/// </summary>
		private void sendMsg (int cid, byte[] bs, int bytesType) {
			Socket tempSocket = clients [cid];
			print ("myClientSocket.Connected:  " + tempSocket.Connected + " ,  Available: " + tempSocket.Available);

			try
			{
				// form : [L,T,DATA]
				tempSocket.Send (System.BitConverter.GetBytes (bs.Length));    
				tempSocket.Send (System.BitConverter.GetBytes (bytesType));   
				tempSocket.Send (bs);    
			}    
			catch (Exception ex)
			{    
				Debug.LogException (ex);    
				// A failed send drops the client only when the socket reports it is no longer
				// connected.
				if (!tempSocket.Connected) {
					clientLost = true;
					CloseSocket ();
					time1 = - 200;
				}

			}    

		}
		// Remove disconnect client
		public void removeClient (int cid) {
			lock (clients) {
				clients.Remove (cid);
			}
		}

		/// <summary>
		/// Ends the current client, frees key 0, shows the broadcast again, re-accepts and clears
		/// que so leftover bytes are not read as the next client's messages.
		/// </summary>
		public void CloseSocket () {
			print ("CloseSocket!!!");

			if (serverRevSocket == null) {
				return;
			}
			try {
				serverRevSocket.Shutdown (SocketShutdown.Both);    
			} catch (Exception ex) {
				Debug.LogException (ex);
			}
			serverRevSocket.Close ();
			clients.Remove (0);
			clientConnected = false;
			// Re-enabling the broadcaster runs its OnEnable again, opening a new UDP socket and
			// thread.
			serverBroadcast.SetActive (true);


			ServerReAccept ();
			if (que.Count != 0) {
				que.Clear ();
			}

		}
		
		/// <summary>
		/// Pausing drops the client; on resume, a connection accepted but not yet greeted is closed
		/// and the server waits for a new one.
		/// </summary>
		void OnApplicationPause (bool pauseStatus) {
			if (pauseStatus) {
				CloseSocket ();
			} else if (firstClientConnected) {
				firstClientConnected = false;
				serverRevSocket.Close ();
				clients.Remove (0);
				clientConnected = false;
				serverBroadcast.SetActive (true);
				ServerReAccept ();
			}
		}
		
		void OnDestroy()
		{
			print ("OnDestroy!!!!!!!!!!");
			// Closing the listener ends any pending BeginAccept, which Accept handles as
			// ObjectDisposedException.
			serverSocket.Close ();
			if (serverRevSocket != null) {
				try {
					serverRevSocket.Shutdown(SocketShutdown.Both); 

				}
				catch { 

				}       
				serverRevSocket.Close ();

			}
		}
	}

	/// <summary>
	/// One decoded message: payload length, type code and payload bytes.
	/// </summary>
	public class Msg {

		public int len;
		public int types;
		public byte[] data;

		public Msg () {
			len = 0;
			types = 0;
			data = null;
		}

	}

	/// <summary>
	/// Announces this device on UDP port 9050 every 2 s as "&lt;IPv4
	/// address&gt;*DeviceName:*&lt;model&gt;" so the phone can find the TCP server.
	/// </summary>
	public class SvrBroadcast : MonoBehaviour {
	
		private static Socket sock;
		static IPEndPoint iep1 ;
		// 广播
		private Thread thread1;//执行广播线程
		private static byte[] data;
		private Socket serverSocket;
		private bool startBroadcast;

		public string host = "0.0.0.0";

		private void OnEnable () {
			sock = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			// The target address comes from PlayerPrefs "BroadcastAddress", defaulting to
			// 255.255.255.255.
			iep1 = new IPEndPoint (IPAddress.Parse (PlayerPrefs.GetString ("BroadcastAddress", IPAddress.Broadcast.ToString ())), 9050);
			string localHostname = Dns.GetHostName ();
			IPAddress[] IpInfos = Dns.GetHostAddresses (localHostname);
			string ipWifi = string.Empty;
			for (int i = 0; i < IpInfos.Length; i++){
				// Takes the first IPv4 address that is not loopback; without one, OnEnable returns
				// and nothing is sent or started.
				if (IpInfos [i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback (IpInfos [i])) {
					print (IpInfos [i].ToString ());
					ipWifi = IpInfos [i].ToString ();
					break;
				}
			}
			if (ipWifi == string.Empty) {
				return;
			}
			string deviceName = SystemInfo.deviceModel;
			data = Encoding.Default.GetBytes (ipWifi + "*DeviceName:*" + deviceName);

			// The broadcast option must be set before SendTo can reach a broadcast address; one
			// packet goes out at once, then the thread repeats it.
			sock.SetSocketOption (SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
			sock.SendTo (data, iep1);
			startBroadcast = true;
			thread1 = new Thread (BroadcastMessage);
			thread1.Start ();
		}

		void BroadcastMessage () {
			// Runs on its own thread until startBroadcast is cleared, checking the flag once per
			// 2-second cycle.
			while (startBroadcast) {
				sock.SendTo (data, iep1);
				Thread.Sleep (2000);
				print ("send!!!!!!");
			}
		}

		/// <summary>
		/// Called through SendMessage by ServerForCamera on "ClientReady"; the thread leaves its
		/// loop on its next check.
		/// </summary>
		void StopBroadcast () {
			startBroadcast = false;
			sock.Close ();
			print ("StopBroadcast!!!!!!");
		}

		// Update is called once per frame
		void Update () {

		}

		void OnApplicationPause (bool pauseStatus) {
		}

		void OnDisable () {
			// Aborts the thread and closes the socket only if the thread is still running; after
			// StopBroadcast the socket is already closed.
			if (thread1 != null && thread1.IsAlive) {
				thread1.Abort ();
				sock.Close ();
				print ("OnDisable!!!!!!");
			}
		}
	}
}
