/*
 * Runs one camera-driven game round. Start picks a frame source, either a local webcam read
 * through WebCamTextureToMatSample on Quad or a TCP ServerForCamera that receives encoded images
 * from a network client, while coroutines load the rope model, bead template, materials, target
 * images and audio from an asset bundle or from Resources. After loading, each Update copies the
 * newest frame into rgbMat, mirrors it, shrinks it to 160x90 and looks for the colour inside a
 * mask built from a target image's alpha; steady detection sets the jdtModel animator's found
 * flag, and when that animator enters over, ColorFoundedFunc stops detection and reveals the
 * model. When the model animator reaches yidong, GameControl and RopeControl are added here:
 * RopeControl spawns beads through BeadBorn, and ScoreMananger on the UI runs a 60-second
 * countdown and awards stars. The nested components reach each other through static Instance
 * fields, SendMessage and reflection that copies same-named public fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using OpenCVForUnity;
using OpenCVForUnitySample;
using System;
using DG.Tweening;
using System.Linq;
using LitJson;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// Instance is set in Awake so the nested components added later can read model, Born, Bead,
/// materials and audio from it; the GameObject must also carry a component whose type is named
/// GameObjMagSG, because GetGameObjectFromManager searches only this object's components.
/// </summary>
public class SGGameManager10 : MonoBehaviour {

	public static SGGameManager10 Instance;
	/// <summary>
	/// Stays null unless Start finds a webcam; Update then copies its rgbaMat into rgbMat each
	/// frame.
	/// </summary>
	public WebCamTextureToMatSample quadQTMat;

	/// <summary>
	/// Reused every frame as the working copy of the camera image and flipped in place, so earlier
	/// frames are overwritten.
	/// </summary>
	public Mat rgbMat;
	public Texture[] textures = new Texture[12];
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
	public GameObject Bead;
	public Material[] materialArray;
	public Material randomMat;
	public GameObject Born;
	public GameObject Background;
	public GameObject loadingImg;
	public GameObject cameraLostImg;
	public GameObject gameUI;
	public GameObject effect1;
	public GameObject effect2;
	public GameObject effect3;
	public GameObject effect4;
	public List<GameObject> Num_List = new List<GameObject>();

	/// <summary>
	/// Keyed by AudioClip.name, so the clip asset names must match the strings used below (try,
	/// yidong, daojuchufa, shibai, greatending), and a duplicate name makes Dictionary.Add throw
	/// during loading.
	/// </summary>
	public Dictionary<string, AudioClip> audioDict;
	public Material faceMaterial;
	/// <summary>
	/// Sized to 10 in Start, but only slot 0 (shown on targetPlane and sent to the network client)
	/// and slot 2 (whose alpha becomes the detection mask) are filled by the loaders.
	/// </summary>
	public Texture2D[] targetImgTexture;
	public Texture2D[] huaTexture;
	/// <summary>
	/// Holds the bundle URLs under GAMESG, keyed AB plus the lesson number and GAMEUI; if the
	/// manager copy leaves it null, the bundle loader parses it from a PlayerPrefs string.
	/// </summary>
	public JsonData aBURLJd;
	public bool abLocalDownload;
	/// <summary>
	/// True selects Resources.Load for models and UI; false selects asset bundles.
	/// </summary>
	public bool resourceDownload;
	public AudioSource gameAS;
	public Sprite objSprite;

	public Material hua1Material;
	public Material hua2Material;
	public ServerForCamera camServer;
	public GameObject serverForCameraObj;
	public GameObject broadCastObj;
	public bool openCamServer;

	private WWW resBundle;
	private UnityEngine.Object resources;
	private UnityEngine.Object modelPreb;
	/// <summary>
	/// Fixed at 10 in Start; it becomes part of every Resources path and the bundle key, e.g.
	/// SGGame/10/Model/Rope and AB10.
	/// </summary>
	private int openedLessonNum;
	private int openedLevelNum;
	private Component gameObjectManagerComp;
	private Texture2D texture;
	private Texture2D previewTexture;
	/// <summary>
	/// Stays null until the first frame at least 160 pixels wide arrives, and doubles as the flag
	/// that the preview textures and the mask have been built.
	/// </summary>
	private Color32[] colors;
	/// <summary>
	/// A 160x90 binary mask from SetTargetRect; DetectColor and ColorTrack pass it to copyTo, which
	/// treats any nonzero pixel as inside.
	/// </summary>
	private Mat targetMat;
	/// <summary>
	/// Set once by ColorFoundedFunc; after that Update skips colour detection for good.
	/// </summary>
	private bool foundedTagetColor;
	private bool loadingOver;
	private bool setGameControl;
	private bool isModelShowOver;

	private string ABJdOfStrStr = "ABJdOfStr";
	private string openedLessonNumStr = "OpenedLessonNum";
	private string LeTVCameraCheckStr = "IsLetvCameraFound";
	private string isGameBackToLevelStr = "IsGameBackToLevel";

	private CascadeClassifier cascade;
	private MatOfRect faces;
	private OpenCVForUnity.Rect[] faceRects;
	private float faceFoundTime;
	private AnimatorStateInfo modelAniState;
	private AnimatorStateInfo jdtAniState;

	/// <summary>
	/// Starting at 1 makes the first real state hash count as a change, so the first state seen is
	/// processed.
	/// </summary>
	private int modelAniStateIndex = 1;
	private int jdtAniStateIndex = 1;
	/// <summary>
	/// Grows by deltaTime while the colour is seen and shrinks twice as fast while it is not,
	/// floored at 0. At 30 fps (deltaTime about 0.033) it passes 0.2 after about seven detected
	/// frames, and from 0.23 it falls back to 0 in four missed frames.
	/// </summary>
	private float foundedTime;

	//初始化
	private void Awake() {
		// Keeps the display awake during play, since input may come only from the camera for long
		// stretches.
		Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
		Instance = this;
	}

	private void Start() {
		// Writing true here makes the PlayerPrefs comparisons in Start and Update pass, so the
		// source choice rests on WebCamTexture.devices alone.
		PlayerPrefs.SetString(LeTVCameraCheckStr,"true");
		materialArray = new Material[4];
		targetImgTexture = new Texture2D[10];
		huaTexture = new Texture2D[4];
		audioDict = new Dictionary<string, AudioClip>();
		// These collections are allocated before the manager copy below, so a same-named public
		// field on the manager replaces them, and before the loading coroutines that fill them.
		openedLessonNum = 10;

		//从manager初始化一些参数
		GetGameObjectFromManager();

		// Loaders assign gameAS.clip at their end, after several yields, so this assignment is in
		// place by then.
		gameAS = modelCamera.GetComponent<AudioSource>();
		cascade = new CascadeClassifier();
		// Utils.getFilePath resolves the file inside StreamingAssets; a missing file leaves the
		// classifier empty, which the check below only logs.
		cascade.load(Utils.getFilePath("lbpcascade_frontalface.xml"));
		rgbMat = new Mat();
		if (cascade.empty()) {
			Debug.LogError("cascade file is not loaded." +
				"Please copy from “OpenCVForUnity/StreamingAssets/” to “Assets/StreamingAssets/” folder. ");
		}

		// With no webcam the game waits for a network client instead: the notice is shown and a
		// listening ServerForCamera is created.
		if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(LeTVCameraCheckStr)!="true") {
			initServerCamera();
			print("camera not found !!!");
		} else {
			// The sample component is added at runtime, so it starts producing rgbaMat only from a
			// later frame.
			quadQTMat = Quad.AddComponent<WebCamTextureToMatSample>();
			print("camera found !!!");
		}
		targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1, 1);	
	}

	/// <summary>
	/// Input is handled before the loading check so Escape and button keys work while assets load.
	/// </summary>
	private void Update() {
		InputDetect();
		if (!loadingOver) { return;}
		// Runs once: after the model animator has reached yidong, play the try clip, loop the
		// background music and add the gameplay components.
		if (setGameControl==false && isModelShowOver) {
			setGameControl = true;
			gameAS.clip = audioDict["try"];
			gameAS.Play();
			bgmAS.loop = true;
			bgmAS.Play ();
			AddComponentToModel();
		}
		// && binds tighter than ||, so this passes when either the webcam mat or the server
		// texture exists.
		if (quadQTMat != null && quadQTMat.rgbaMat != null || camServer != null && camServer.texture != null) {
			// A connected network client wins over a webcam; its decoded texture is converted into
			// a temporary Mat that is copied and released every frame.
			if (camServer != null && camServer.clientConnected) {
				Mat m = new Mat (camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
				Utils.texture2DToMat (camServer.texture, m);
				m.copyTo (rgbMat);
				m.release ();
				// The first frame after a client connects hides the camera-lost image, sets the
				// orthographic size, and if Quad has no texture yet, shows the server texture
				// mirrored on x on both planes.
				if (cameraLostImg.activeSelf) {
					cameraLostImg.SetActive (false);
					mainCamera.GetComponent<Camera>().orthographicSize = 180;
					if (Quad.GetComponent<MeshRenderer> ().material.mainTexture == null) {
						Quad.GetComponent<MeshRenderer> ().material.mainTexture = camServer.texture;
						targetPlane.GetComponent<MeshRenderer> ().material.mainTextureScale = new Vector2 (-1, 1);
						Quad.GetComponent<MeshRenderer> ().material.mainTextureScale = new Vector2 (-1, 1);
					}
				}
			} else if (WebCamTexture.devices.Length != 0 && PlayerPrefs.GetString(LeTVCameraCheckStr)=="true") {
				// Webcam path: copy the sample's latest RGBA frame.
				quadQTMat.rgbaMat.copyTo (rgbMat);
			} else {
				// No source is available: show the camera-lost image and skip detection and the
				// model animation check this frame.
				if (!cameraLostImg.activeSelf) {
					cameraLostImg.SetActive (true);
				}
				return;
			}
			// Flip code 1 mirrors around the vertical axis, so the view behaves like a mirror.
			Core.flip (rgbMat, rgbMat, 1);
			// One-time setup waits for a real frame; the server texture starts as 1x1, so frames
			// narrower than 160 are skipped until images arrive.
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
				// A Unity plane mesh is ten times a quad's size, so dividing Quad's scale by 10
				// makes targetPlane cover the same area.
				targetPlane.transform.localScale = new Vector3 (Quad.transform.localScale.x / 10, 1, Quad.transform.localScale.y / 10);
				// Builds the mask here, once the loaders have filled targetImgTexture[2].
				SetTargetRect ();
			}
			if (foundedTagetColor == false) {
				// Frames near 4:3 are cut to a centred 16:9 band before scaling. For 640x480 the
				// ratio is 1.333, y = (480 - 0.5625*640)/2 = 60, and the band is 640x360 from row
				// 60. Other ratios are scaled straight to 160x90.
				float wDivH = (float)rgbMat.width () / (float)rgbMat.height ();
				Mat roi;
				if (wDivH <= 1.4d && wDivH >= 1.3d) {
					int y = (int)(rgbMat.height () - 0.5625f * rgbMat.width ()) / 2;
					OpenCVForUnity.Rect screenRect = new OpenCVForUnity.Rect (0, y, rgbMat.width (), (int)(0.5625f * rgbMat.width ()));
					// roi starts as a view into rgbMat, but resizing into a different size
					// reallocates it, so rgbMat itself is not shrunk.
					roi = new Mat (rgbMat, screenRect);
					Imgproc.resize (roi, roi, new Size (160, 90));
				} else {
					roi = new Mat ();
					Imgproc.resize (rgbMat, roi, new Size (160, 90));
				}
				// The frame and the mask are both 160x90 here, which copyTo with a mask requires.
				if (DetectColor (roi, "orange")) {
					// The cap keeps foundedTime just above 0.2, so a lost colour is reported
					// within a few frames.
					if (foundedTime <= 0.2f) {
						foundedTime += Time.deltaTime;
					}
					print ("found!!!!!!" + foundedTime);
					if (foundedTime > 0.2f) {
						jdtModel.GetComponent<Animator> ().SetBool ("found", true);
						if (!jdtModel.GetComponent<AudioSource>().isPlaying) {
							jdtModel.GetComponent<AudioSource> ().Play ();
						}
					}
				} else {
					foundedTime -= Time.deltaTime * 2;
					if (foundedTime <= 0) {
						foundedTime = 0;
						jdtModel.GetComponent<Animator> ().SetBool ("found", false);
						if (jdtModel.GetComponent<AudioSource>().isPlaying) {
							jdtModel.GetComponent<AudioSource> ().Stop ();
						}
					}
				}
				// Polled only while detection runs; the jdtModel animator reaching over is what
				// ends the scan.
				jdtModelAnimationContorl ();
			}
		}
		// Runs on every loaded frame that did not return early above, to catch the model reaching
		// yidong.
		modelAnimationContorl ();
	}


	private void initServerCamera() {
		// An existing notice child is reused; otherwise a Text is built under cameraLostImg using
		// the font of its first Text child, inactive ones included.
		if (cameraLostImg.transform.Find ("noticeText_tongping") != null) {
			cameraLostImg.transform.Find ("noticeText_tongping").gameObject.SetActive (true);
		} else {
			GameObject noticeObj = new GameObject ("noticeText");
			Text t = noticeObj.AddComponent<Text> ();
			t.font = cameraLostImg.GetComponentsInChildren<Text> (true) [0].font;
			t.fontSize = 15;
			t.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
			// Setting transform.parent keeps the world transform, so position, size and scale are
			// set after reparenting.
			t.transform.parent = cameraLostImg.transform;
			noticeObj.GetComponent<RectTransform> ().anchoredPosition3D = new Vector3 (-60, -140, 0);
			noticeObj.GetComponent<RectTransform> ().sizeDelta = new Vector2 (317, 75);
			noticeObj.transform.localScale = new Vector3 (1, 1, 1);			
		}
		// The new component's Awake creates the UDP broadcaster and its Start opens the TCP
		// listener.
		serverForCameraObj = new GameObject ("ServerForCamera");
		camServer = serverForCameraObj.AddComponent<ServerForCamera> ();
	}

	private void InputDetect() {
		// Escape is ignored while loading or on the result screen, quits to the level scene while
		// the camera-lost image shows, and otherwise toggles the quit dialog with the cancel
		// button focused.
		if (Input.GetKeyUp(KeyCode.Escape)) {
			if (loadingImg.activeSelf) {
				return;
			}
			if (gameUI.transform.Find ("winImg").gameObject.activeSelf) {
				return;
			}
			if (cameraLostImg.activeSelf) {
				quitBtnEneter ();
				return;
			}
			if (quitImg.activeSelf == false) {
				quitImg.SetActive(true);
				EventSystem.current.SetSelectedGameObject(cancelBtn);
			} else {
				quitImg.SetActive(false);
			}
		}

		// These keys click the selected UI object; that object must carry a Button, since
		// GetComponent is used without a check.
		KeyCode enter = (KeyCode)10;
		KeyCode kcL = KeyCode.L;
		KeyCode k = KeyCode.A;
		if (Input.GetKeyUp (enter) || Input.GetKeyUp (k) || Input.GetKeyUp (kcL)) {
			if(EventSystem.current.currentSelectedGameObject != null) {
				EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
			}
		}
	}

	/// <summary>
	/// Builds the detection mask from the alpha channel of targetImgTexture[2]: with
	/// THRESH_BINARY_INV, alpha 0 to 8 becomes 255 and alpha 9 to 255 becomes 0, so the transparent
	/// part of the image is where colour is looked for.
	/// </summary>
	public void SetTargetRect() {
		Mat originMat = new Mat(targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
		Utils.texture2DToMat(targetImgTexture[2], originMat);
		List<Mat> rgbaList = new List<Mat>();
		Core.split(originMat, rgbaList);
		targetMat = rgbaList[3];
		Imgproc.threshold(targetMat, targetMat, 8, 255, Imgproc.THRESH_BINARY_INV);

		float wDivH = (float)targetMat.width () / (float)targetMat.height ();
		Mat roi;
		// Applies the same 4:3-to-16:9 crop as Update so the mask lines up with the frame band
		// pixel for pixel after both become 160x90.
		if (wDivH <= 1.4d && wDivH >= 1.3d) {
			int y = (int)(targetMat.height () - 0.5625f * targetMat.width ()) / 2;
			OpenCVForUnity.Rect screenRect = new OpenCVForUnity.Rect (0, y, targetMat.width (), (int)(0.5625f * targetMat.width ()));
			print (y+"  , "+(1920f/1080f)+"  ,  "+targetMat.width ()+" , "+ targetMat.height ()+"  ,  "+screenRect);
			roi = new Mat (targetMat, screenRect);
		} else {
			roi = targetMat;
		}
		targetMat = roi;
		// Default interpolation can leave in-between values along edges; copyTo still treats them
		// as inside because they are nonzero.
		Imgproc.resize(targetMat, targetMat, new Size(160, 90));
	}

	/// <summary>
	/// Detection requires, inside the mask, exactly one outer region of non-matching pixels that
	/// has at least one hole: RETR_CCOMP counts outer contours plus holes (more than one), and
	/// RETR_EXTERNAL counts outer contours alone (exactly one).
	/// </summary>
	public bool DetectColor(Mat srcMat, string trackColor) {
		bool detected = false;
		Mat tmpMat = ColorTrack(srcMat, trackColor);
		Mat tmpMat1 = new Mat ();
		// Re-applies the mask, because ColorTrack's inversion turns everything that was not a
		// match white.
		tmpMat.copyTo (tmpMat1, targetMat);

		Mat tmp = new Mat();
		// findContours is run on a separate copy for the second pass, so the two searches do not
		// share an input image.
		tmpMat1.copyTo(tmp);
		List<MatOfPoint> contours = new List<MatOfPoint>();
		Mat hierarchyB = new Mat();
		//找到轮廓
		Imgproc.findContours(tmpMat1, contours, hierarchyB, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);

		List<MatOfPoint> contours1 = new List<MatOfPoint>();
		Mat hierarchyB1 = new Mat();
		//找到轮廓
		Imgproc.findContours(tmp, contours1, hierarchyB1, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

			if (contours.Count > 1 && contours1.Count == 1) {
				detected = true;
			}
				
		return detected;

	}

	/// <summary>
	/// Variant with explicit HSV bounds and target size: resize, convert from BGR to full-range HSV
	/// (hue 0 to 255), keep pixels in range, then close, erode, dilate and close again to remove
	/// specks and fill gaps; unlike the string overload, the result is not inverted.
	/// </summary>
	public Mat ColorTrack(Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar) {
		Mat resizeMat = new Mat();
		Mat gMat = new Mat();
		Mat hsvMat = new Mat();
		Mat dstMat = new Mat();

		Imgproc.resize(srcMat, resizeMat, setResize);

		Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_BGR2HSV_FULL);
		Core.inRange(hsvMat, minScalar, maxScalar, dstMat);

		Mat MatElement = new Mat();	//开闭操作的卷积核
		Mat dilate_element = new Mat();
		Mat erode_element = new Mat();
		MatElement = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
		dilate_element = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));    //膨胀
		erode_element = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(6, 6));	//腐蚀
		// Closing first merges nearby matches; the 6x6 erosion then removes small noise, and the
		// larger 14x14 dilation grows the surviving regions back wider than before.
		Imgproc.morphologyEx(dstMat, dstMat, Imgproc.MORPH_CLOSE, MatElement);
		Imgproc.erode(dstMat, dstMat, erode_element);
		Imgproc.dilate(dstMat, dstMat, dilate_element);
		Imgproc.morphologyEx(dstMat, dstMat, Imgproc.MORPH_CLOSE, MatElement);

		return dstMat;
	}

	public Mat ColorTrack(Mat srcMat, string trackColor) {
		Mat tmepMat = new Mat ();
		// Masks the frame first so only pixels inside the target area take part in the colour
		// test.
		srcMat.copyTo (tmepMat, targetMat);
		Mat a =tmepMat;
		Mat resizeMat = new Mat();
		Mat hsvMat = new Mat();
		Mat dstMat = new Mat();

		// Each named colour has its own HSV range and its own conversion order, RGB or BGR; any
		// other name falls back to the same settings as blue.
		if (trackColor == "blue") {
			Imgproc.cvtColor (a, hsvMat, Imgproc.COLOR_RGB2HSV_FULL);
			Core.inRange (hsvMat, new Scalar (100, 72, 165), new Scalar (122, 255, 255), dstMat);
		} else if (trackColor == "orange") {
			Imgproc.cvtColor (a, hsvMat, Imgproc.COLOR_BGR2HSV_FULL);
			Core.inRange (hsvMat, new Scalar (49, 115, 164), new Scalar (117, 255, 255), dstMat);
		} else if (trackColor == "yellow") {
			Imgproc.cvtColor (a, hsvMat, Imgproc.COLOR_RGB2HSV_FULL);
			Core.inRange (hsvMat, new Scalar (20, 55.78f, 239), new Scalar (60, 171.89f, 255), dstMat);	
		} else if (trackColor == "red") {
			Imgproc.cvtColor (a, hsvMat, Imgproc.COLOR_BGR2HSV_FULL);
			Core.inRange (hsvMat, new Scalar (115, 98, 0), new Scalar (141, 255, 255), dstMat);
		} else {
			Imgproc.cvtColor (a, hsvMat, Imgproc.COLOR_RGB2HSV_FULL);
			Core.inRange (hsvMat, new Scalar (100, 72, 165), new Scalar (122, 255, 255), dstMat);
		}
		Mat MatElement = new Mat();	//开闭操作的卷积核
		Mat dilate_element = new Mat();
		Mat erode_element = new Mat();
		MatElement = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
		dilate_element = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));    //膨胀
		erode_element = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));	//腐蚀
		Imgproc.morphologyEx(dstMat, dstMat, Imgproc.MORPH_CLOSE, MatElement);
		Imgproc.erode(dstMat, dstMat, erode_element);
		Imgproc.dilate(dstMat, dstMat, dilate_element);
		Imgproc.morphologyEx(dstMat, dstMat, Imgproc.MORPH_CLOSE, MatElement);
		// Threshold 0 with INV maps 0 to 255 and any nonzero to 0, so matching pixels come out
		// black and the rest white.
		Imgproc.threshold(dstMat, dstMat, 0, 255, Imgproc.THRESH_BINARY_INV);

		return dstMat;
	}

	/// <summary>
	/// Returns the index and area of the largest outer contour found on a copy of src; with no
	/// contours, or only zero-area ones, both outputs are 0, and on equal areas the earlier contour
	/// is kept.
	/// </summary>
	public void FindMaxContours(Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea) {
		double totalAcr = 0;
		double maxRrc = 0;
		Mat hierarchy = new Mat();
		Mat tmp = new Mat();
		src.copyTo(tmp);
		int iCurrentIndex = 0;
		Imgproc.findContours(tmp, contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);		//找到轮廓，外轮廓
		if (contours.Count > 0) {
			float[] radius = new float[1];
			Point center = new Point();

			//找出最大的面积
			List<MatOfPoint2f> contours_poly = new List<MatOfPoint2f>();    //多边形轮廓
			for (int i = 0; i < contours.Count; i++) {
				MatOfPoint2f tempCont = new MatOfPoint2f(contours[i].toArray());
				contours_poly.Add(tempCont);

				//获取轮廓面积
				totalAcr = Imgproc.contourArea(contours[i]);
				if (totalAcr > maxRrc) {
					maxRrc = totalAcr;
					iCurrentIndex = i;
				} 
			}
		}
		maxArea = maxRrc;
		maxIndex = iCurrentIndex;
	}

	public void PlayModelAnimation() {
		
	}

	//颜色找到的时候调用
	public void ColorFoundedFunc() {
		// Tells a connected client the scan is over, which also stops the frame watchdog by
		// clearing getTexture.
		if (camServer != null) {
			camServer.ScanOver ();
		}
		foundedTagetColor = true;
		targetPlane.SetActive(false);
		// All delays are counted from this call and run in parallel: effect1 and modelCamera at
		// once, model at 1 s, effect2 at 3.8 s, effect4 on at 30 s and off at 33 s, and effect2
		// off at 30 s.
		StartCoroutine(WaitForSetActive(effect1,true, 0));
		StartCoroutine(WaitForSetActive(effect2,true,3.8f));
		StartCoroutine (WaitForSetActive(effect4,true,30));
		StartCoroutine (WaitForSetActive(effect4, false, 33));
		StartCoroutine (WaitForSetActive(effect2,false,30));
		StartCoroutine(WaitForSetActive(modelCamera, true, 0));
		StartCoroutine(WaitForSetActive(model, true, 1));
		print("ColorFoundedFunc !!!!!!!!!");
	}

	private IEnumerator WaitForPlayAS(AudioSource audioSource, float second) {
		yield return new WaitForSeconds(second);
		audioSource.Play();
	}

	/// <summary>
	/// Delays a SetActive call, so several show and hide steps can be scheduled at once.
	/// </summary>
	private IEnumerator WaitForSetActive(GameObject go, bool act, float second) {
		yield return new WaitForSeconds(second);
		go.SetActive(act);
	}

	public void modelAnimationContorl() {
		// Acts only when the state hash changes, so each state is handled once per entry;
		// isModelShowOver is set on entering yidong and never cleared.
		modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
		if (modelAniStateIndex == modelAniState.fullPathHash) {
			return;
		}
		if (modelAniState.IsName("yidong")) {
			isModelShowOver = true;
		}
		modelAniStateIndex = modelAniState.fullPathHash;
	}

	public void jdtModelAnimationContorl() {
		// Entering over calls ColorFoundedFunc, which sets foundedTagetColor, so Update stops
		// calling this method afterwards.
		jdtAniState = jdtModel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
		if (jdtAniStateIndex == jdtAniState.fullPathHash) {
			return;
		}
		if (jdtAniState.IsName ("over")) {
			ColorFoundedFunc ();
		}
		jdtAniStateIndex = jdtAniState.fullPathHash;
	}

	//播放音频
	public void GameAudioPlay(string AudioName, bool justPlay) {
		// justPlay true cuts off the current clip; false plays only when nothing is playing.
		// RopeControl calls yidong with false every frame a key is held, so that clip is not
		// restarted each frame.
		if (gameAS.isPlaying) {
			if (justPlay) {
				gameAS.Stop();
				gameAS.clip = audioDict[AudioName];
				gameAS.Play();
			}
		} else {
			gameAS.clip = audioDict[AudioName];
			gameAS.Play();
		}
	}

	public void SetBtnFunc() {
		// Called once, at the end of loading or on a bundle error; a second call would add the
		// listeners again and run each handler twice.
		quitBtn.GetComponent<Button>().onClick.AddListener(delegate { quitBtnEneter(); });
		cancelBtn.GetComponent<Button>().onClick.AddListener(delegate { cancelBtnEneter(); });
	}

	public void quitBtnEneter() {
		StartCoroutine(UnloadResources());
	}

	public void againBtnEneter() {
		print("play again !!!!!");
	}

	public void backBtnEneter() {
		quitImg.SetActive(true);
	}

	public void cancelBtnEneter() {
		quitImg.SetActive(false);
	}

	IEnumerator UnloadResources() {
		// Unload(false) drops the bundle but keeps objects already instantiated from it; then
		// unused assets are freed before the level scene loads.
		if (resBundle != null && resBundle.assetBundle != null) {
			resBundle.assetBundle.Unload(false);
			yield return null;
		}
		resources = null;
		Resources.UnloadUnusedAssets();
		yield return null;
		// Tells the level scene that play is returning from a game.
		PlayerPrefs.SetString(isGameBackToLevelStr, "true");
		SceneManager.LoadScene("LevelSG");
	}

	//从 GameObManager 获取游戏信息
	private void GetGameObjectFromManager() {
		// Finds the manager component by type name; the last match wins, and one must exist
		// because the loop below reads its fields.
		foreach (Component comp in GetComponents<Component>()) {
			if (comp.GetType().Name == "GameObjMagSG") {
				gameObjectManagerComp = comp;
			}
		}
		// Copies every public field of the manager whose name matches a public field here; the two
		// path fields are skipped when their text is empty. Types must be assignable or SetValue
		// throws.
		foreach (System.Reflection.FieldInfo fieldInfo in gameObjectManagerComp.GetType().GetFields()) {
			foreach (System.Reflection.FieldInfo fieldInfo1 in this.GetType().GetFields()) {
				if (fieldInfo.Name == fieldInfo1.Name) {
					if (fieldInfo.Name == "ResDownLoadPath" || fieldInfo.Name == "ddGuideModelPath") {
						if (fieldInfo.GetValue(gameObjectManagerComp).ToString() != string.Empty) {
							fieldInfo1.SetValue(this, fieldInfo.GetValue(gameObjectManagerComp));
						}
					} else {
						fieldInfo1.SetValue(this, fieldInfo.GetValue(gameObjectManagerComp));
					}
				}
			}
		}

		// One model loader and the UI loader run side by side; each sets up its own part.
		if (!resourceDownload) {
			StartCoroutine(LoadingModelFromAssetBundle());
		} else {
			StartCoroutine(LoadingModelFromResource());
		}
		StartCoroutine(LoadingGameUIPrefab());
	}


	//初始化游戏画面
	private IEnumerator LoadingGameUIPrefab() {
		// aBURLJd is already set by now, because the bundle loader was started first and parses it
		// before its first yield.
		yield return null;
		if (!resourceDownload) {
			string ResDownLoadPath = aBURLJd["GAMESG"]["GAMEUI"].ToString();
			if (abLocalDownload) {
				ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggameui";
			}
			// Version 1 lets a later run reuse a cached bundle with the same URL.
			WWW gameuiBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
			yield return gameuiBundle;
			//  检查是否在加载中出现错误
			if (gameuiBundle.error != null) {
				print("gameuiBundle 加载 出错  !!!!!");
				while (!resBundle.isDone) yield return null;
				quitBtnEneter();
				yield break;
			}

			//读取模型preb
			AssetBundleRequest modelPrebReq = gameuiBundle.assetBundle.LoadAssetAsync("gameUI", typeof(UnityEngine.GameObject));
			yield return modelPrebReq;
			UnityEngine.Object modelPreb = modelPrebReq.asset;
			gameUI = Instantiate(modelPreb) as GameObject;
			// Kept inactive so the ScoreMananger that GameControl adds later runs Awake only after
			// its gameManager field is set.
			gameUI.SetActive(false);
			yield return null;
			modelPreb = null;
			// Reparented under the quit dialog's parent UI; local position and scale are reset
			// because reparenting keeps world values.
			gameUI.transform.parent = quitImg.transform.parent;
			gameUI.transform.localPosition = new Vector3(0, 0, 0);
			gameUI.transform.localScale = new Vector3(1, 1, 1);
			// Keeps the instantiated UI alive while releasing the bundle.
			gameuiBundle.assetBundle.Unload(false);
		} else {
			modelPreb = Resources.Load("SGGame/GameUI/gameUI", typeof(GameObject));
			gameUI = Instantiate(modelPreb) as GameObject;
			gameUI.SetActive(false);
			yield return null;
			modelPreb = null;
			gameUI.transform.parent = quitImg.transform.parent;
			gameUI.transform.localPosition = new Vector3(0, 0, 0);
			gameUI.transform.localScale = new Vector3(1, 1, 1);
		}
	}

	//从Resource初始化游戏
	private IEnumerator LoadingModelFromResource() {
		// Loads in a fixed order, yielding a frame between assets: rope model, hidden Born
		// spawner, hidden background, bead template, target material xl_zhuzi0, then xl_zhuzi1, 2,
		// 3 and 5 into materialArray 0 to 3, then images and audio.
		modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/Rope", typeof(GameObject));
		model = Instantiate(modelPreb) as GameObject;
		yield return null;
		modelPreb = null;
		model.transform.parent = modelCamera.transform;
		// Poses are relative to modelCamera and match the bundle loader's values, so both paths
		// look the same.
		model.transform.localPosition = new Vector3(0, -0.079f, 0.8f);
		model.transform.localEulerAngles = new Vector3(0, 180, 0);
		model.transform.localScale = new Vector3(1, 1, 1);

		modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/Born", typeof(GameObject));
		Born = Instantiate(modelPreb) as GameObject;
		Born.SetActive(false);
		yield return null;
		modelPreb = null;
		Born.transform.parent = modelCamera.transform;
		Born.transform.localPosition = new Vector3(0.35f, 0.125f, 0.8f);
		Born.transform.localEulerAngles = new Vector3(0, 180, 0);
		Born.transform.localScale = new Vector3(1, 1, 1);

		modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/BackGround", typeof(GameObject));
		Background = Instantiate(modelPreb) as GameObject;
		Background.SetActive(false);
		yield return null;
		modelPreb = null;
		Background.transform.parent = modelCamera.transform;
		Background.transform.localPosition = new Vector3(0, 0, 19);
		Background.transform.localEulerAngles = new Vector3(90, 180, 0);
		Background.transform.localScale = new Vector3(1.6f, 1, 0.9f);

		modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/Bead", typeof(GameObject));
		Bead = Instantiate(modelPreb) as GameObject;
		yield return null;
		modelPreb = null;

		modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Material/xl_zhuzi0", typeof(Material));
		randomMat = (modelPreb as Material);
		yield return null;
		modelPreb = null;

		modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Material/xl_zhuzi1", typeof(Material));
		materialArray[0] = (modelPreb as Material);
		yield return null;
		modelPreb = null;

		modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Material/xl_zhuzi2", typeof(Material));
		materialArray[1] = (modelPreb as Material);
		yield return null;
		modelPreb = null;

		modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Material/xl_zhuzi3", typeof(Material));
		materialArray[2] = (modelPreb as Material);
		yield return null;
		modelPreb = null;

		modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Material/xl_zhuzi5", typeof(Material));
		materialArray[3] = (modelPreb as Material);
		yield return null;
		modelPreb = null;
		modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);


		// t1 goes to slot 0 for display, t3 to slot 2 for the mask.
		resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/t1", typeof(Texture2D));
		yield return null;
		targetImgTexture[0] = (resources as Texture2D);
		resources = null;
		yield return null;

		resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/objImg", typeof(Sprite));
		yield return null;
		objSprite = (resources as Sprite);
		resources = null;
		yield return null;

		resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/t3", typeof(Texture2D));
		yield return null;
		targetImgTexture[2] = (resources as Texture2D);
		resources = null;
		yield return null;


		// Clips are added by their own names, which must equal the keys used by GameAudioPlay
		// callers.
		resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/zhichulai", typeof(AudioClip));
		yield return null;
		AudioClip audio1 = (resources as AudioClip);
		resources = null;
		yield return null;
		audioDict.Add(audio1.name, audio1);

		resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/daojuchufa", typeof(AudioClip));
		yield return null;
		AudioClip audiodaoju1 = (resources as AudioClip);
		resources = null;
		yield return null;
		audioDict.Add(audiodaoju1.name, audiodaoju1);

		resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/greatending", typeof(AudioClip));
		yield return null;
		AudioClip audio3 = (resources as AudioClip);
		resources = null;
		yield return null;
		audioDict.Add(audio3.name, audio3);

		resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/yidong", typeof(AudioClip));
		yield return null;
		AudioClip audio5 = (resources as AudioClip);
		resources = null;
		yield return null;
		audioDict.Add(audio5.name, audio5);

		resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/bgm", typeof(AudioClip));
		yield return null;
		AudioClip audio6 = (resources as AudioClip);
		resources = null;
		yield return null;
		audioDict.Add(audio6.name, audio6);

		resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/try", typeof(AudioClip));
		yield return null;
		AudioClip audio7 = (resources as AudioClip);
		resources = null;
		yield return null;
		audioDict.Add(audio7.name, audio7);

		resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/shibai", typeof(AudioClip));
		yield return null;
		AudioClip audio8 = (resources as AudioClip);
		resources = null;
		yield return null;
		audioDict.Add(audio8.name, audio8);
		// bgm is prepared for Update to loop later; zhichulai is the first game clip.
		bgmAS.clip = audioDict[audio6.name];
		gameAS.clip = audioDict[audio1.name];

		SetBtnFunc();
		// Set only after every asset is assigned, because Update reads the model, textures and
		// clips once this is true.
		loadingOver = true;
		targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];
		loadingImg.SetActive(false);
	}

	//从AssetBundle初始化游戏
	private IEnumerator LoadingModelFromAssetBundle() {
		if (aBURLJd == null) {
			// The stored string must be valid JSON with a GAMESG object; with openedLessonNum 10
			// the key read is AB10.
			aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));
		}
		print("openedLessonNum:  " + openedLessonNum);
		string ResDownLoadPath = aBURLJd["GAMESG"]["AB" + openedLessonNum].ToString();
		if (abLocalDownload) {
			// The local path ends in sggame plus the lesson number plus ab, e.g. sggame10ab.
			ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggame" + openedLessonNum + "ab";
		}
		resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
		yield return resBundle;
		//  检查是否在加载中出现错误
		if (resBundle.error != null) {
			Debug.Log("ab 加载 出错  !!!!!   " + resBundle.error);
			SetBtnFunc();
			loadingImg.SetActive(false);
			yield break;
		}

		// After the yield the request has finished, so this branch holds the whole setup, ending
		// with the bundle's unload.
		if (resBundle.isDone) {
			//读取模型preb
			AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("Rope", typeof(UnityEngine.GameObject));
			yield return modelPrebReq;
			modelPreb = modelPrebReq.asset;
			model = Instantiate(modelPreb) as GameObject;
			yield return null;
			modelPreb = null;
			model.transform.parent = modelCamera.transform;
			model.transform.localPosition = new Vector3(0, -0.079f, 0.8f);
			model.transform.localEulerAngles = new Vector3(0, 180, 0);
			model.transform.localScale = new Vector3(1,1,1);


		modelPrebReq = resBundle.assetBundle.LoadAssetAsync("Born", typeof(UnityEngine.GameObject));
		yield return modelPrebReq;
		modelPreb = modelPrebReq.asset;
		Born = Instantiate(modelPreb) as GameObject;
		Born.SetActive (false);
		yield return null;
		modelPreb = null;
		Born.transform.parent = modelCamera.transform;
		Born.transform.localPosition = new Vector3(0.35f, 0.125f, 0.8f);
		Born.transform.localEulerAngles = new Vector3 (0, 180, 0);
		Born.transform.localScale = new Vector3 (1, 1, 1);



		modelPrebReq = resBundle.assetBundle.LoadAssetAsync("BackGround", typeof(UnityEngine.GameObject));
		yield return modelPrebReq;
		modelPreb = modelPrebReq.asset;
		Background = Instantiate(modelPreb) as GameObject;
		Background.SetActive (false);
		yield return null;
		modelPreb = null;
		Background.transform.parent = modelCamera.transform;
		Background.transform.localPosition = new Vector3(0, 0, 19);
		Background.transform.localEulerAngles = new Vector3 (90, 180, 0);
		Background.transform.localScale = new Vector3 (1.6f, 1, 0.9f);

		// Smaller assets are read with blocking LoadAsset; the prefabs above use LoadAssetAsync.
		modelPreb = resBundle.assetBundle.LoadAsset("Bead", typeof(UnityEngine.GameObject));
		Bead  = Instantiate(modelPreb) as GameObject;
		yield return null;
		modelPreb = null;
			
		modelPreb = resBundle.assetBundle.LoadAsset("xl_zhuzi0", typeof(Material));
		randomMat = (modelPreb as Material);
		yield return null;
		modelPreb = null;

		modelPreb = resBundle.assetBundle.LoadAsset("xl_zhuzi1", typeof(Material));
		materialArray[0] = (modelPreb as Material);
		yield return null;
		modelPreb = null;

		modelPreb = resBundle.assetBundle.LoadAsset("xl_zhuzi2", typeof(Material));
		materialArray[1] = (modelPreb as Material);
		yield return null;
		modelPreb = null;

		modelPreb = resBundle.assetBundle.LoadAsset("xl_zhuzi3", typeof(Material));
		materialArray[2] = (modelPreb as Material);
		yield return null;
		modelPreb = null;

		modelPreb = resBundle.assetBundle.LoadAsset("xl_zhuzi5", typeof(Material));
		materialArray[3] = (modelPreb as Material);
		yield return null;
		modelPreb = null;
		// The model animator state is read once here, before Update begins its per-frame polling.
		modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);


		resources = resBundle.assetBundle.LoadAsset("t1", typeof(Texture2D));
		yield return null;
		targetImgTexture[0] = (resources as Texture2D);
		resources = null;
		yield return null;

		resources = resBundle.assetBundle.LoadAsset("objImg", typeof(Sprite));
		yield return null;
		objSprite = (resources as Sprite);
		resources = null;
		yield return null;

		resources = resBundle.assetBundle.LoadAsset("t3", typeof(Texture2D));
		yield return null;
		targetImgTexture[2] = (resources as Texture2D);
		resources = null;
		yield return null;


		resources = resBundle.assetBundle.LoadAsset("daojuchufa", typeof(AudioClip));
		yield return null;
		AudioClip audiodaoju1 = (resources as AudioClip);
		resources = null;
		yield return null;
		audioDict.Add(audiodaoju1.name, audiodaoju1);

		resources = resBundle.assetBundle.LoadAsset("zhichulai", typeof(AudioClip));
		yield return null;
		AudioClip audio1 = (resources as AudioClip);
		print("audio1: "+audio1);
		resources = null;
		yield return null;
		audioDict.Add(audio1.name, audio1);

		resources = resBundle.assetBundle.LoadAsset("greatending", typeof(AudioClip));
		yield return null;
		AudioClip audio3 = (resources as AudioClip);
		resources = null;
		yield return null;
		audioDict.Add(audio3.name, audio3);


		resources = resBundle.assetBundle.LoadAsset("yidong", typeof(AudioClip));
		yield return null;
		AudioClip audio5 = (resources as AudioClip);
		resources = null;
		yield return null;
		audioDict.Add(audio5.name, audio5);

		resources = resBundle.assetBundle.LoadAsset("bgm", typeof(AudioClip));
		yield return null;
		AudioClip audio6 = (resources as AudioClip);
		resources = null;
		yield return null;
		audioDict.Add(audio6.name, audio6);

		resources = resBundle.assetBundle.LoadAsset("try", typeof(AudioClip));
		yield return null;
		AudioClip audio7 = (resources as AudioClip);
		resources = null;
		yield return null;
		audioDict.Add(audio7.name, audio7);

		resources = resBundle.assetBundle.LoadAsset("shibai", typeof(AudioClip));
		yield return null;
		AudioClip audio8 = (resources as AudioClip);
		resources = null;
		yield return null;
		audioDict.Add(audio8.name, audio8);
		bgmAS.clip = audioDict[audio6.name];
		gameAS.clip = audioDict[audio1.name];


			SetBtnFunc();
			loadingOver = true;
			targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];
			yield return null;
			loadingImg.SetActive(false);
			// Released after all assets are read; Unload(false) keeps them and the objects made
			// from them.
			resBundle.assetBundle.Unload(false);
			print("AB loadingOver");
		}
	}

	/// <summary>
	/// Both components go on this GameObject: GameControl copies fields from this manager by name,
	/// and RopeControl reads its objects through Instance.
	/// </summary>
	public void AddComponentToModel() {
		gameObject.AddComponent<GameControl>();
		gameObject.AddComponent<RopeControl>();
		Background.SetActive(true);
	}


	//角色
	public class RopeControl : MonoBehaviour {

		/// <summary>
		/// Read by BeadControl and BeadBorn to reach the rope, bead template and texture palette.
		/// </summary>
		public static RopeControl Instance;
		public GameObject Rope;
		public GameObject born;
		public GameObject bead;
		public int randomNum;
		public Material[] materialArray;
		public Texture[] textureGroup;
		public Texture[] textarr;
		public Material randomMat;
		public Animator my_animator;


		void Awake() {
			Instance = this;
		}
		// Use this for initialization
		void Start() {

			// Shares the manager's material array, so texture changes made here show on the
			// model's materials.
			materialArray = SGGameManager10.Instance.materialArray;
			Rope = SGGameManager10.Instance.model;
			born = SGGameManager10.Instance.Born;
			bead = SGGameManager10.Instance.Bead;
			randomMat = SGGameManager10.Instance.randomMat;
			// Activating the spawner object lets beads appear once BeadBorn is attached below.
			born.SetActive (true);

			// textureGroup is the fixed four-texture palette beads choose from; textarr is a
			// rolling copy that Chufa shifts.
			textureGroup = new Texture[4];
			for (int i = 0; i < materialArray.Length; i++) {
				textureGroup [i] = materialArray [i].mainTexture;
			}
			textarr = new Texture[4];
			for (int i = 0; i < textarr.Length; i++) {
				textarr[i] = materialArray[i].mainTexture;
			}
			my_animator = Rope.GetComponent<Animator>();
			// The target is chosen before the spawner is attached, so the first beads can already
			// favour it.
			RandomATexture ();
			born.AddComponent<BeadBorn> ();

		}

		//随机材质
		void RandomATexture() {
			// Integer Range excludes the upper bound, giving 0 to 3, one per palette slot.
			randomNum = UnityEngine.Random.Range (0, 4);
			// randomMat is the shared target material, so setting its texture shows the player
			// which bead to catch.
			randomMat.mainTexture = textureGroup [randomNum];
			print (randomMat.mainTexture);
		}

		// Update is called once per frame
		void Update() {
			// Input stops once GameControl marks the game over.
			if (GameControl.gameControl.isGameOver) {
				return;
			}
			// Each held frame moves 0.005 units in the rope's local space; the limit is checked
			// before the step, so from y 0 the top (0.065) is passed after 13 frames, and the
			// range runs down to -0.21.
			if (Input.GetKey(KeyCode.UpArrow) && Rope.transform.localPosition.y < 0.065f) {
					SGGameManager10.Instance.GameAudioPlay("yidong", false);
					Rope.transform.Translate(Vector3.up * 0.01f/2);
					my_animator.SetBool("up", true);
			} else if (Input.GetKeyUp(KeyCode.UpArrow)) {
				my_animator.SetBool("up", false);
			}
			if (Input.GetKey(KeyCode.DownArrow) && Rope.transform.localPosition.y > -0.21f) {
					SGGameManager10.Instance.GameAudioPlay("yidong", false);
					Rope.transform.Translate(Vector3.down* 0.01f/2);
					my_animator.SetBool("down", true);
			} else if (Input.GetKeyUp(KeyCode.DownArrow)) {
				my_animator.SetBool("down", false);
			}
		}

		//改变角色贴图
		public void Chufa(Texture tt) {
			// Pushes the caught texture into slot 0 and drops the oldest, so the four materials
			// show the last four catches, newest first.
			textarr[3] = textarr[2];
			textarr[2] = textarr[1];
			textarr[1] = textarr[0];
			textarr[0] = tt;
			for (int i = 0; i < textarr.Length; i++) {
				materialArray[i].mainTexture = textarr[i];
			}
			// Compares texture references with the target: a match plays a sound, scores a point
			// and picks a new target; a miss plays shibai and takes a point away, never below
			// zero.
			if (tt == randomMat.mainTexture) {
				Debug.Log ("+++  " + randomMat.mainTexture + "   " + tt);
				SGGameManager10.Instance.GameAudioPlay ("daojuchufa", true);
				ScoreMananger.Instance.addPoint();
				RandomATexture ();
			} else {
				Debug.Log ("---  " + randomMat.mainTexture + "   " + tt);
				SGGameManager10.Instance.GameAudioPlay ("shibai", true);
				ScoreMananger.Instance.subPoint();
			}


		}
	}

	/// <summary>
	/// Attached to each spawned bead: moves it sideways, checks how close it is to the rope's catch
	/// point, and gives it a texture that favours the current target.
	/// </summary>
	public class BeadControl : MonoBehaviour {

		float distance;
		Renderer render;
		Material mat;
		// Use this for initialization
		void Start() {
			// Renderer.material returns a per-renderer copy, so changing this bead's texture
			// leaves other beads unchanged.
			mat = GetComponentInChildren<MeshRenderer> ().material;
			SetTexture ();

		}

		void FixedUpdate() {
			// Moves a fixed 0.003 units per physics step along the bead's local right axis.
			transform.Translate(Vector3.right * 0.003f);
		}

		// Update is called once per frame
		void Update() {
			// The catch point sits 0.1 left of and 0.08 above the rope's world position; a bead
			// within 0.04 units is caught and destroyed the same frame.
			distance = Vector3.Distance (transform.position, new Vector3 (RopeControl.Instance.Rope.transform.position.x - 0.1f, RopeControl.Instance.Rope.transform.position.y + 0.08f, RopeControl.Instance.Rope.transform.position.z));
			if (distance < 0.04f) {
				RopeControl.Instance.Chufa (mat.mainTexture);
				RopeControl.Instance.my_animator.SetTrigger ("eat");

				Destroy (gameObject);
			}
			// Beads that travel past local x 0.7 under the spawner are removed uncaught.
			if (transform.localPosition.x >0.7f) {
				Destroy (gameObject);
			}
		}

		public void  SetTexture() {
			// Range gives 0 to 39; values 1 to 24 (24 of 40) use the target texture, the other 16
			// pick any of four, so a bead matches the target with chance 0.6 + 0.4 * 0.25 = 0.7.
			int num1 = UnityEngine.Random.Range (0, 40);
			if (num1 > 0 && num1 < 25) {
				mat.mainTexture = RopeControl.Instance.textureGroup [RopeControl.Instance.randomNum];
			} else {
				int num = UnityEngine.Random.Range (0, 4);
				mat.mainTexture = RopeControl.Instance.textureGroup [num];
			}
		}
	}



	public class BeadBorn : MonoBehaviour {

		GameObject obj;
		/// <summary>
		/// The first bead comes after 2 s and then one per second, since the timer resets to 1 and
		/// drops any overshoot.
		/// </summary>
		float time =2f;
		public int ran_index;
		void Start() {
		}

		// Update is called once per frame
		void Update() {
			time -= Time.deltaTime;
			if (time < 0) {
				// Lane index 0 to 2 places beads at local y 0, -0.12 or -0.24 under the spawner.
				int index = UnityEngine.Random.Range (0, 3);
				obj = Instantiate(RopeControl.Instance.bead);
				obj.SetActive(true);
				obj.transform.parent = transform;
				obj.transform.localPosition = new Vector3(0,-index*0.12f,0);
				obj.transform.localEulerAngles = new Vector3(0,0,0);
				obj.AddComponent<BeadControl> ();
				time = 1f;
			}
		}
	}



	//控制分数
	public class ScoreMananger : MonoBehaviour {

		/// <summary>
		/// Set in Awake, which runs when GameControl activates the UI after setting gameManager.
		/// </summary>
		public static ScoreMananger Instance;
		public GameObject gameManager;
		public GameObject quitImg;
		public GameObject timeSlider;
		public GameObject rightTopImg;
		public GameObject winImg;
		public GameObject pointText;
		public GameObject win_quite;
		public GameObject win_again;
		public GameObject score;
		public GameObject objectImg;
		public GameObject objImg;
		public GameObject scoreText;
		public Sprite objSprite;
		public bool isGameStart;
		public int point;
		private bool greatEnding;

		void Awake() {

			Instance = this;
			// SetValue must run first because it fills the button and text fields used next.
			SetValue();
			win_quite.GetComponent<Button>().onClick.AddListener(delegate { QuitBtnEnter(); });
			win_again.GetComponent<Button>().onClick.AddListener(delegate { AgainBtnEnter(); });
			isGameStart = true;
		}

		void OnEnable() {
			// Each enable resets the score and starts a fresh countdown.
			point = 0;
			pointText.GetComponent<Text>().text = point.ToString();
			scoreText.GetComponent<Text>().text = point.ToString();
			StartGame();
		}

		public void StartGame() {
			timeSlider.GetComponent<Slider>().minValue = 0;
			timeSlider.GetComponent<Slider>().maxValue = 60;
			timeSlider.GetComponent<Slider>().value = 60;
			winImg.SetActive(false);
			StartCoroutine(CountDownTime());
		}

		IEnumerator CountDownTime() {
			// Takes 0.1 from a 60 slider every 0.1 s while isGameStart is true, so a round lasts
			// about 60 s.
			while (timeSlider.GetComponent<Slider>().value > 0) {
				yield return new WaitForSeconds(0.1f);
				if (isGameStart) {
					timeSlider.GetComponent<Slider>().value -= 0.1f;
				}
			}
			yield return null;
			// A score of 15 or more gives the great ending, which plays 5 s before GameOver runs.
			if (point > 14) {
				greatEnding = true;
			}
			if (greatEnding) {
				gameManager.SendMessage("GreatEnding");
				yield return new WaitForSeconds(5);
			} 
			GameOver();
		}

		public void GameOver() {
			// SendMessage reaches the private GameOver in GameControl on the manager GameObject.
			gameManager.SendMessage("GameOver");
			winImg.SetActive(true);
			showStar();
			EventSystem.current.SetSelectedGameObject(win_again);
		}

		public void addPoint() {
			point++;
			pointText.GetComponent<Text>().text = point.ToString();
			scoreText.GetComponent<Text>().text = point.ToString();
		}

		public void subPoint() {
			if (point > 0) {
				point--;
				pointText.GetComponent<Text>().text = point.ToString();
				scoreText.GetComponent<Text>().text = point.ToString();
			}
		}

		public void showStar() {
			print("point: " + point);
			// Stars by score: 0 gives 0, 1 to 9 give 1, 10 to 13 give 2, 14 to 16 give 3, 17 to 19
			// give 4, 20 and up give 5; e.g. 15 points give 3 stars.
			if (point == 0) {
				StartCoroutine(SetStar(0));
			} else if (point > 0 && point < 10) {
				StartCoroutine(SetStar(1));
			} else if (point >= 10 && point < 14) {
				StartCoroutine(SetStar(2));
			} else if (point >= 14 && point < 17) {
				StartCoroutine(SetStar(3));
			} else if (point >= 17 && point < 20) {
				StartCoroutine(SetStar(4));
			} else {
				StartCoroutine(SetStar(5));
			}
		}

		private void AgainBtnEnter() {
			// Replaying reloads the current scene, so the whole loading sequence runs again.
			Scene scene = SceneManager.GetActiveScene();
			SceneManager.LoadScene(scene.name);
		}

		private void QuitBtnEnter() {
			// Quit goes through SendMessage to the manager's quitBtnEneter, which unloads and
			// returns to the level scene.
			gameManager.SendMessage("quitBtnEneter");
		}

		IEnumerator SetStar(int level) {
			// Hides every star, then shows the first level children one per second; score needs at
			// least level children.
			for (int i = 0; i < score.transform.childCount; i++) {
				score.transform.GetChild(i).gameObject.SetActive(false);
			}
			for (int i = 0; i < level; i++) {
				yield return new WaitForSeconds(1);
				score.transform.GetChild(i).gameObject.SetActive(true);
			}
		}

		void SetValue() {
			// Fills each public GameObject field from a descendant, inactive ones included, whose
			// name equals the field name or the field name plus (Clone).
			Transform[] fieldInfos = this.gameObject.GetComponentsInChildren<Transform>(true);
			for (int j = 0; j < fieldInfos.Length; j++) {
				foreach (System.Reflection.FieldInfo fieldInfo in this.GetType().GetFields()) {
					if (fieldInfo.FieldType == fieldInfos[j].gameObject.GetType()) {
						if (fieldInfos[j].name == fieldInfo.Name || fieldInfos[j].name == fieldInfo.Name + "(Clone)") {
							fieldInfo.SetValue(this, fieldInfos[j].gameObject);
						}
					}
				}
			}
			objSprite = gameManager.GetComponent<SGGameManager10>().objSprite;
			objectImg.GetComponent<Image>().sprite = objSprite;
			objImg.GetComponent<Image>().sprite = objSprite;
			// GameControl got quitImg from the manager by name, so this ends up as the manager's
			// dialog.
			quitImg = gameManager.GetComponent<GameControl>().quitImg;
		}
	}


	//相机效果、颜色判定
	public class GameControl : MonoBehaviour {

		/// <summary>
		/// Read by RopeControl each frame for isGameOver.
		/// </summary>
		public static GameControl gameControl;
		public Mat rgbaMat;
		private CascadeClassifier cascade;
		private MatOfRect faces;
		private OpenCVForUnity.Rect[] faceRects;
		private Texture2D texture;
		private Color32[] colors;
		private Color32[] faceColors;
		private Point center = new Point(0.5, 0.5);
		public GameObject modelCamera;
		public GameObject model;
		public Material faceMaterial;
		public GameObject faceCube;
		public GameObject gameUI;
		public GameObject quitImg;
		public ScoreMananger scoreMananger;
		public Dictionary<string, AudioClip> audioDict;
		public Sprite objSprite;
		public AudioSource gameAS;

		private Vector3 modelPos;
		private AnimatorStateInfo gameAniState;
		private int tempAniStateInt;
		private float rgTime;
		private Component SGGameManager;
		private bool inited;
		private bool isModelMoving;
		public bool isGameOver;
		private int tempDirect;




		//初始化
		void Start() {
			// Set first so RopeControl can read it; the copy then takes same-named public fields
			// from the manager, such as model, gameUI, quitImg, audioDict and gameAS.
			gameControl = this;
			GetGameObjectFromManager();
			Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
			rgbaMat = new Mat();
			rgTime = 0;

			// Waits a frame before setting up the UI.
			StartCoroutine(InitGameUI());
		}

		void Update() {
			if (!inited) { return;}
		}

		/// <summary>
		/// Reached by SendMessage from ScoreMananger: freezes input, moves the model to a fixed
		/// pose, triggers shengli, hides the spawner and plays greatending.
		/// </summary>
		void GreatEnding() {
			print("GreatEnding!!!!!!!");
			isGameOver = true;
			model.transform.localPosition = new UnityEngine.Vector3(0, -0.09f, 0.8f);
			model.GetComponent<Animator>().SetTrigger("shengli");
			SGGameManager10.Instance.Born.SetActive(false);
			gameAS.clip = audioDict["greatending"];
			gameAS.Play();
		}

		void GameOver() {
			isGameOver = true;
			print("GameOver!!!!!!!!");
			quitImg.SetActive(false);
			// Hiding the model and the spawner ends play before the result screen appears.
			model.SetActive(false);
			SGGameManager10.RopeControl.Instance.born.SetActive(false);
		}

		private IEnumerator InitGameUI() {
			yield return null;
			// The component is added while gameUI is inactive, so its Awake waits for
			// SetActive(true) below, after gameManager is set.
			scoreMananger = gameUI.AddComponent<ScoreMananger>();
			scoreMananger.gameManager = gameObject;
			gameUI.SetActive(true);
		}

		//检查当前角色动画
		private void AniamtorCheck() {
			// Like the manager's checks, reacts only when the state hash changes.
			gameAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
			if (tempAniStateInt == gameAniState.fullPathHash) {
				return;
			}
			if (gameAniState.IsName("chenggong")) {
			}

			tempAniStateInt = gameAniState.fullPathHash;
		}

		//得到初始角色运动时间
		public float GetInitTime() {
			// Returns a random 0 to 1.5, except that any value of 1.2 or more is followed by 4.
			// E.g. 1.3 is returned, the next call returns 4, and the call after that starts over
			// with a fresh random value.
			if (rgTime == 4) {
				rgTime = UnityEngine.Random.Range(0, 1.5f);
			}
			if (rgTime >= 1.2f) {
				rgTime = 4;
			} else {
				rgTime = UnityEngine.Random.Range(0, 1.5f);
			}
			print("rgTime:  " + rgTime);
			return rgTime;
		}

		void GetGameObjectFromManager() {
			
			foreach (Component comp in GetComponents<Component>()) {
				// Matches by name fragment, so SGGameManager10 is found; the last match wins.
				if (comp.GetType().Name.Contains("SGGameManager")) {
					SGGameManager = comp;
				}
			}
			foreach (System.Reflection.FieldInfo fieldInfo in SGGameManager.GetType().GetFields()) {
				foreach (System.Reflection.FieldInfo fieldInfo1 in this.GetType().GetFields()) {
					if (fieldInfo.Name == fieldInfo1.Name) {
						if (fieldInfo.Name == "ResDownLoadPath" || fieldInfo.Name == "ddGuideModelPath") {
							if (fieldInfo.GetValue(SGGameManager).ToString() != string.Empty) {
								fieldInfo1.SetValue(this, fieldInfo.GetValue(SGGameManager));
							}
						} else {
							fieldInfo1.SetValue(this, fieldInfo.GetValue(SGGameManager));
						}
					}
				}
			}
		}
	}


	/// <summary>
	/// TCP server for one camera client stored under key 0. Each message has a 4-byte length, a
	/// 4-byte type and a payload, in host byte order; type 0 carries encoded image bytes and type 1
	/// a text command.
	/// </summary>
	public class ServerForCamera : MonoBehaviour{

		//创建Socket
		private Socket serverSocket ;
		/// <summary>
		/// The connected client socket, also stored as clients[0].
		/// </summary>
		private Socket serverRevSocket;
		private byte[] result;

		private int nclientId;
		bool needSend;
		public GameObject serverBroadcast;
		public GameObject targetPlane;
		public GameObject GameManager;
		public float ctime;
		public float sendingInterval;

		public RawImage rimg;
		public bool needShowShutterBtn;
		public bool realTimeSending;
		public InputField inputSendingInterval;

		private Texture2D newTexture;
		public Texture2D texture;

		/// <summary>
		/// Only key 0 is added, so one client is served at a time.
		/// </summary>
		private Dictionary<int, Socket> clients = new Dictionary<int, Socket>();

		//记录是否初始化成功
		private bool _init = false;
		//设置网口大小，缓存
		public int maxSize = 1024;
		//设置端口8885
		public int myProt = 8885;
		//设置本地地址
		public string host = "0.0.0.0";
		//信息队列
		public List<byte> que = new List<byte>();
		/// <summary>
		/// Read by SGGameManager10.Update to pick this server as the frame source.
		/// </summary>
		public bool clientConnected;
		/// <summary>
		/// Set by the accept callback on another thread and consumed in Update, where sending and
		/// Unity calls happen.
		/// </summary>
		private bool firstClientConnected;
		private bool clientLost;
		private bool getTexture;
		private int checkingTime;

		/// <summary>
		/// Counts frames with no message while frames are expected. Starting from -200, a
		/// disconnect needs more than 100, i.e. 301 empty frames (about 5 s at 60 fps); each
		/// received image resets it.
		/// </summary>
		private int time1 = -200;

		void  Awake() {
			// The broadcaster starts advertising as soon as it is enabled, before any client
			// connects.
			serverBroadcast = new GameObject("broadcast");
			serverBroadcast.transform.parent = gameObject.transform;
			serverBroadcast.AddComponent<SvrBroadcast> ();

			targetPlane = GameObject.Find ("targetPlane");
		}

		void Start() {
			initServer ();
		}

		public void initServer() {
			serverBroadcast.SetActive (true);
			// A 1x1 placeholder; LoadImage resizes it to each received image.
			texture = new Texture2D (1, 1);
			result = new byte[maxSize];
			// Listens on every local interface at myProt with a backlog of 10; BeginAccept takes
			// one connection per call.
			IPAddress ip = IPAddress.Parse(host);

			//初始化Socket
			serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			//连接ip和port
			serverSocket.Bind(new IPEndPoint(ip, myProt));
			//设置最大连接数
			serverSocket.Listen(10);
			//开始监听
			serverSocket.BeginAccept(new AsyncCallback(Accept), serverSocket);
			Debug.Log(string.Format("启动监听{0}成功", serverSocket.LocalEndPoint.ToString()));
		}
			

		void Update() {
			// Sends ServerAccept once per new connection, then marks the client as connected.
			if (firstClientConnected) {
				firstClientConnected = false;
				sendAllClient (Encoding.Default.GetBytes("ServerAccept"), 1);
				clientConnected = true;
			} 
			if (clientConnected) {
				checkingTime++;
				// Moves all bytes that have arrived into que, then parses every complete message
				// buffered this frame.
				tryRecv ();
				while (true) {
					Msg msg = tryGetMsg ();
					if (msg == null) {
						// No complete message this frame: once frames have been requested, count
						// toward a disconnect.
						if (getTexture && !clientLost) {
							time1++;
							print ("time1:   " + time1);
							if (time1 > 100) {
								print ("disconnect!!!!   "+time1);
								clientLost = true;
								time1 = -200;
								CloseSocket ();
							}
						}
						break;
					}
					if (msg.types == 0) {
						time1 = -200;
						// Decodes the payload straight into the shared texture, which the manager
						// reads next frame.
						texture.LoadImage (msg.data);
					} else if (msg.types == 1) {
						string str = Encoding.Default.GetString (msg.data);
						print(Encoding.Default.GetString (msg.data));
						switch (str) {
						// Handled while broadcasting is active: stops advertising, replies
						// ServerReady, requests frames and sets the shutter button.
						case "ClientReady":
							if (serverBroadcast.activeSelf) {
								serverBroadcast.SendMessage ("StopBroadcast");
								serverBroadcast.SetActive (false);
								sendAllClient (Encoding.Default.GetBytes ("ServerReady"), 1);
								clientLost = false;
								GetTextureFromClient ();
								ShowShutterBtn (needShowShutterBtn);
							}
							break;
						case "take photo":
							break;
						// Sends the image currently on targetPlane as a PNG, using the image
						// message type.
						case "GetTempletImg":
							print ("SendTargetImg!!!!");
							SendTargetImg ();
							break;
						// The client ends the session: drop it, resume broadcasting and accept the
						// next client.
						case "clientClosed":
							print ("clientClosed!!!!");
							serverRevSocket.Close ();
							clients.Remove (0);
							clientConnected = false;
							serverBroadcast.SetActive (true);
							ServerReAccept ();
							break;
						case "ClientPause":
							print ("ClientPause!!!! ");
							CloseSocket ();
							clientLost = true;
							time1 = -200;
							break;
						default:
							break;
						}
					} else {
						print ("error!!!!!");
					}
				}
			}
			if (_init) {
			}
		}

		public void SendTargetImg() {
			// After loading, targetPlane shows targetImgTexture[0].
			Texture2D tg1 = targetPlane.GetComponent<MeshRenderer> ().material.mainTexture as Texture2D;
			print (tg1.format);
			sendAllClient (tg1.EncodeToPNG(), 0);
		}

		public void GetTextureFromClient() {
			getTexture = true;
			sendAllClient (Encoding.Default.GetBytes ("get texture"), 1); 
		}

		public void ShowShutterBtn(bool needShowShutterBtn) {
			// The command text decides which shutter button state the client shows.
			if (needShowShutterBtn) {
				sendAllClient (Encoding.Default.GetBytes ("show shutter button"), 1);
			} else {
				sendAllClient (Encoding.Default.GetBytes ("hide shutter button"), 1); 
			}
		}
		public void StopGetTextureFromClient() {
			getTexture = false;
			sendAllClient (Encoding.Default.GetBytes ("stop get texture"), 1); 
		}

		public void ScanOver() {
			getTexture = false;
			sendAllClient (Encoding.Default.GetBytes ("scan over"), 1); 
		}

		void OnGUI() {
		}

		//监听客户端连接
		void Accept(IAsyncResult iar) {

			//将回调传回的IAsyncResult对象还原成Socket对象
			Socket s = (Socket)iar.AsyncState;
			Socket c;
			// Runs on a thread-pool thread; closing the listener makes EndAccept throw
			// ObjectDisposedException, which ends the callback.
			try { c = s.EndAccept(iar); } catch (ObjectDisposedException) { return; }//获取连接到服务器的连接
			if (c != null) {
				// Locked because the main thread also changes clients; a second client before the
				// key is removed makes Add throw.
				lock (clients) { clients.Add(0, c); }
				Debug.Log("a new client is come.");
				firstClientConnected = true;
				serverRevSocket = clients[0];
			}
		}
			
		/// <summary>
		/// Needed after every disconnect, since each BeginAccept accepts a single connection.
		/// </summary>
		public void ServerReAccept() {
			//继续监听
			serverSocket.BeginAccept(new AsyncCallback(Accept), serverSocket);
		}

		public void CheckClienStillOn(string str) {
			sendAllClient (Encoding.Default.GetBytes (str), 1);
		}


		//尝试收信息
		void tryRecv() {
			// Reads in chunks of up to maxSize; on a receive error the client is treated as lost
			// and the socket is closed.
			while (serverRevSocket.Available > 0) {
				try {
					int c = serverRevSocket.Receive(result);
					for (int i = 0; i < c; i++) {
						que.Add(result[i]);
					}
				} catch (Exception e) {
					Debug.LogException(e);
					clientLost = true;
					time1 = -200;
					CloseSocket();
					break;
				}
			}
		}

		//截出信息整合
		public Msg tryGetMsg() {
			// Parses one message once more than 8 bytes are buffered. With header length 1000 and
			// type 0, the method returns null until 1008 bytes are present, then removes those
			// 1008. Lengths below 0 or above 16 MiB close the connection.
			if (que.Count > 8) {
				byte[] arr0 =que.GetRange(0,4).ToArray();
				int len = System.BitConverter.ToInt32(arr0, 0);
				byte[] arr1 =que.GetRange(4,4).ToArray();
				int types = System.BitConverter.ToInt32(arr1, 0);
				if (len < 0 || len > 16 * 1024 * 1024) {
					print ("invalid message length:   " + len);
					CloseSocket ();
					return null;
				}
				if (que.Count >= 8 + len) {
					Msg msg = new Msg();
					msg.len = len;
					msg.types = types;
					msg.data = que.GetRange (8, len).ToArray();
					que.RemoveRange(0, 8 + len);
					return msg;
				}
			} else {
				return null;
			}
			return null;
		}

		/// <summary>
		/// This overload encodes text as ASCII; the byte overload below sends bytes as given.
		/// </summary>
		public void sendAllClient(string msg, int bytesType) {
			foreach (int clientId in new List<int>(clients.Keys)) {
				sendMsg(clientId, System.Text.Encoding.ASCII.GetBytes(msg), bytesType);
			}
		}

		public void sendAllClient(byte[] msg, int bytesType) {
			foreach (int clientId in new List<int>(clients.Keys)) {
				sendMsg(clientId, msg, bytesType);
			}
		}

		/// <summary>
		/// Writes length, type and payload as three sends, matching the header tryGetMsg reads; on
		/// error it closes only if the socket reports it is no longer connected.
		/// </summary>
		private void sendMsg(int cid, byte[] bs, int bytesType) {
			var myClientSocket = clients[cid];
			print("myClientSocket.Connected:  "+myClientSocket.Connected+" ,  Available: "+myClientSocket.Available);
			try {
				myClientSocket.Send(System.BitConverter.GetBytes(bs.Length));
				myClientSocket.Send (System.BitConverter.GetBytes (bytesType));
				myClientSocket.Send(bs);
			} catch (Exception e) {
				Debug.LogException(e);
				if (!myClientSocket.Connected) {
					clientLost = true;
					CloseSocket ();
					time1 = -200;
				}
			}
		}

		public void removeClient(int cid) {
			lock (clients) {
				clients.Remove(cid);
			}
		}

		//当程序暂停时主动断开连接
		public void CloseSocket() {
			print ("CloseSocket!!!");
			// Nothing to close if no client has connected yet.
			if (serverRevSocket == null) { return;}
			try {
				serverRevSocket.Shutdown (SocketShutdown.Both);
			} catch (Exception e) {
				Debug.LogException(e);
			}
			serverRevSocket.Close ();
			// Resets to the waiting state: remove the client, resume broadcasting, listen again,
			// and clear que so leftover partial data is not read as the next client's header.
			clients.Remove (0);
			clientConnected = false;
			serverBroadcast.SetActive (true);
			ServerReAccept ();
			if (que.Count != 0) {
				que.Clear ();
			}
		}

		void OnApplicationPause(bool pauseStatus) {
			// Pausing drops the client; on resume, a connection accepted during the pause whose
			// flag was not yet handled is dropped, and listening starts again.
			if (pauseStatus) {
				CloseSocket ();
			} else {
				if (firstClientConnected) {
					firstClientConnected = false;
					serverRevSocket.Close ();
					clients.Remove (0);
					clientConnected = false;
					serverBroadcast.SetActive (true);
					ServerReAccept ();
				}
			}
		}

		void OnDestroy() {
			print ("OnDestroy!!!!!!!!!!");
			// Closing the listener ends any pending BeginAccept; Accept then returns on
			// ObjectDisposedException.
			serverSocket.Close ();
			if (serverRevSocket != null) {
				try {
					serverRevSocket.Shutdown (SocketShutdown.Both);
				} catch {
				}
				serverRevSocket.Close ();
			}
		}
	}




	//发送Socket的类
	public class Msg {
		/// <summary>
		/// Mirrors the wire header: payload length, message type (0 image, 1 text) and payload
		/// bytes.
		/// </summary>
		public int len;
		public int types;
		public byte[] data;
		public Msg() {
			len = 0;
			types = 0;
			data = null;
		}
	}

	/// <summary>
	/// Advertises this device over UDP port 9050 every 2 s on a background thread until
	/// ServerForCamera sends StopBroadcast; the target address comes from the BroadcastAddress
	/// pref, or the limited broadcast address by default.
	/// </summary>
	public class SvrBroadcast : MonoBehaviour {

		/// <summary>
		/// Static, so these fields are shared by every SvrBroadcast instance.
		/// </summary>
		private static Socket sock;
		private static IPEndPoint iep1;
		private static byte[] data;
		private Thread thread1;
		private Socket serverSocket;
		public string host = "0.0.0.0";
		private bool startBroadcast;

		void OnEnable() {
			sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);
			string hostName = Dns.GetHostName();
			IPAddress[] address = Dns.GetHostAddresses(hostName);

			string ip = string.Empty;
			// Uses the first IPv4 address that is not loopback; with none found, it returns and no
			// broadcast starts.
			for (int i = 0; i < address.Length; i++) {
				if (address[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address[i])) {
					print (address [i].ToString());
					ip = address [i].ToString();
					break;
				}
			}
			if (ip == string.Empty) {
				return;
			}
			string deviceName = SystemInfo.deviceModel;
			// The payload is the IP text, the separator *DeviceName:* and the device model.
			data = Encoding.Default.GetBytes(ip+ "*DeviceName:*" +deviceName);
			sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
			// One packet is sent at once, so clients need not wait for the first 2 s interval.
			sock.SendTo(data, iep1);
			startBroadcast = true;
			thread1 = new Thread(BroadcastMessage);
			thread1.Start();
		}

		void BroadcastMessage() {
			// Loops on a worker thread, sending every 2 s while startBroadcast is true.
			while (startBroadcast) {
				sock.SendTo(data, iep1);
				Thread.Sleep (2000);
				print ("send!!!!!!");
			}
		}
			

		void StopBroadcast() {
			// Clearing the flag ends the loop after its current sleep; the socket is closed right
			// away.
			startBroadcast = false;
			sock.Close ();
			print ("StopBroadcast!!!!!!");
		}

		void Update() {

		}


		void OnApplicationPause(bool pauseStatus) {
		}

		void OnDisable() {
			// If the thread is still running when the object is disabled, it is aborted and the
			// socket closed.
			if (thread1!=null && thread1.IsAlive) {
				thread1.Abort();
				sock.Close ();
				print ("OnDisable!!!!!!");
			}
		}
	}

}
