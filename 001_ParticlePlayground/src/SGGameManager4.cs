/*
 * Runs a camera-driven mini game. The manager loads a lesson's models, images and clips from an
 * asset bundle or from Resources. It takes frames from a local webcam or from a phone that streams
 * image bytes over TCP, and waits until a yellow blob sits enclosed in the template's open region
 * long enough to finish a progress animation, then reveals the model. When the model's animator
 * enters a given state, GameControl is added to the same GameObject; it copies the manager's
 * same-named public fields, spawns two mirrored xiaotou thieves and moves the model with the arrow
 * keys to catch them. ScoreMananger on the loaded UI counts catches over a 60-second slider and
 * awards stars, while ServerForCamera and SvrBroadcast announce the device over UDP and exchange
 * length-prefixed messages with one client. State passes through reflection-copied fields,
 * SendMessage and flags polled in Update, so loadingOver must be set before any frame is
 * processed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using OpenCVForUnity;
using System.Threading;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Reflection;
using LitJson;

using UnityEngine.UI;
using OpenCVForUnitySample;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using DG.Tweening;

/// <summary>
/// Expects a component whose type is named GameObjMagSG on the same GameObject, since Start copies
/// its same-named public fields; GameControl is later added to this same GameObject.
/// </summary>
public class SGGameManager4 : MonoBehaviour {

	/// <summary>
	/// Set only in webcam mode, when Start adds it to Quad; Update reads its rgbaMat each frame.
	/// </summary>
	public WebCamTextureToMatSample quadQTMat;
	/// <summary>
	/// Working frame shared by both camera sources: filled from the phone texture or the webcam
	/// Mat, then mirrored in place before color detection.
	/// </summary>
	public Mat rgbMat;

	/// <summary>
	/// PlayerPrefs key holding the JSON of bundle URLs; read only when aBURLJd was not supplied by
	/// the manager component.
	/// </summary>
	private string ABJdOfStrStr="ABJdOfStr";
	private string openedLessonNumStr = "OpenedLessonNum";
	/// <summary>
	/// PlayerPrefs key whose value must be exactly "true" for the webcam to be used; a missing key
	/// reads as an empty string and selects the phone server.
	/// </summary>
	private string LeTVCameraCheckStr = "IsLetvCameraFound";
	/// <summary>
	/// PlayerPrefs key set to "true" just before returning to the level scene.
	/// </summary>
	private string isGameBackToLevelStr = "IsGameBackToLevel";

	public AudioSource effectAS1, effectAS2, effectAS3, effectAS4, bgmAS;
	public GameObject quitImg, quitBtn, cancelBtn;
	public GameObject modelCamera,mcamPlane, bgPlane, previewPlane,mainCamera, targetPlane,Quad;
	public GameObject jdtModel,smkModel, model, xtModel, bgModel;
	public GameObject loadingImg,cameraLostImg, gameUI;
	public GameObject effect1, effect2, effect3, effect4;
	/// <summary>
	/// Clips keyed by their asset name; GameControl and xiaotou look up "try", "yidong", "xiahu",
	/// "xtchenggong", "xttaopao" and "greatending", so the loaded clip names must match these.
	/// </summary>
	public Dictionary<string, AudioClip> audioDict;
	public Material faceMaterial;
	/// <summary>
	/// Ten slots, but the loaders fill only index 0 (t1, shown on targetPlane) and index 2 (t3,
	/// whose alpha channel becomes the detection mask).
	/// </summary>
	public Texture2D[] targetImgTexture;

	/// <summary>
	/// Kept as a field so UnloadResources and LoadingGameUIPrefab's error path can reach the lesson
	/// bundle request.
	/// </summary>
	private WWW resBundle;
	private UnityEngine.Object resources;
	private int openedLessonNum;
	private int openedLevelNum;
	private Component gameObjectManagerComp;
	public JsonData aBURLJd;
	/// <summary>
	/// abLocalDownload swaps the JSON URL for a file path under Application.dataPath;
	/// resourceDownload true makes both the model and UI loaders use Resources.Load instead of
	/// bundles.
	/// </summary>
	public bool abLocalDownload,resourceDownload;

	private Texture2D texture,previewTexture;
	private Color32[] colors;
	private Mat targetMat;
	/// <summary>
	/// foundedTagetColor stops the per-frame color search once ColorFoundedFunc runs; loadingOver
	/// gates Update; setGameControl makes GameControl get added once; faceDetect is set only by
	/// modelAnimationContorl.
	/// </summary>
	private bool foundedTagetColor,loadingOver,setGameControl,faceDetect;

	private CascadeClassifier cascade;
	private MatOfRect faces;
	private OpenCVForUnity.Rect[] faceRects;

	public AudioSource gameAS;
	public Sprite objSprite;
	public ServerForCamera camServer;
	public GameObject serverForCameraObj,broadCastObj;
	public bool openCamServer;
	/// <summary>
	/// Seconds of accumulated yellow detection; rises with frame time while detected and falls at
	/// twice that rate otherwise.
	/// </summary>
	private float foundedTime,faceFoundTime;
	private UnityEngine.Object modelPreb;
	private AnimatorStateInfo modelAniState,jdtAniState;
	/// <summary>
	/// Last seen animator state hashes; starting at 1 makes the first check treat the current state
	/// as new.
	/// </summary>
	private int modelAniStateIndex=1,jdtAniStateIndex=1;

	void Awake(){
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}
	/// <summary>
	/// Order matters here. GetGameObjectFromManager starts the loading coroutines, which run
	/// synchronously up to their first yield, and gameAS is assigned right after that. The loaders
	/// set gameAS.clip only after many yields, so gameAS is ready by then.
	/// </summary>
	void Start () {
		targetImgTexture = new Texture2D[10];
		audioDict = new Dictionary<string, AudioClip>();
		// Lesson number used to build Resources paths, bundle JSON keys and local bundle file
		// names, e.g. "SGGame/4/model/ggj_1010".
		openedLessonNum=4;
		GetGameObjectFromManager();
		gameAS = modelCamera.GetComponent<AudioSource>();

		cascade = new CascadeClassifier ();
		// Loads the face cascade from StreamingAssets; empty() is true when the file was not
		// found.
		cascade.load (Utils.getFilePath ("lbpcascade_frontalface.xml", false));

		rgbMat = new Mat ();
		if (cascade.empty()) {
			Debug.LogError ("cascade file is not loaded.Please copy from “OpenCVForUnity/StreamingAssets/” to “Assets/StreamingAssets/” folder. ");
		}

		// Phone-stream mode is chosen when there is no webcam device or the PlayerPrefs check is
		// not "true"; Update re-tests the same condition every frame to pick its frame source.
		if (WebCamTexture.devices.Length == 0||PlayerPrefs.GetString(LeTVCameraCheckStr) != "true") {
			initServerCamera();
			print ("camera not found !!!");
		} else {
			// Added at runtime so the webcam component exists only in webcam mode.
			quadQTMat = Quad.AddComponent<WebCamTextureToMatSample>();
			print ("camera found !!!");
		}
		// Starts unmirrored; set to -1 on x once a phone client connects.
		targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2 (1, 1);
	}

	/// <summary>
	/// Per-frame pipeline: handle input, wait for loading, start the game once faceDetect is set,
	/// then grab and mirror a frame. Until the target is found, it runs yellow detection on a
	/// 160x90 copy that drives the progress model.
	/// </summary>
	void Update () {
		InputDetect ();
		if (!loadingOver) {
			return;
		}
		// Runs once. It adds GameControl, which copies this component's public fields, so model,
		// xtModel, audioDict and gameUI must already be loaded.
		if (!setGameControl) {
			if (faceDetect) {
				setGameControl = true;
				gameAS.clip = audioDict["try"];
				gameAS.Play();
				gameObject.AddComponent<GameControl>();
				bgmAS.loop = true;
				bgmAS.Play();
			}
		}
		// Proceeds when either source has produced something; the phone texture exists from
		// ServerForCamera.initServer as a 1x1 placeholder.
		if (((quadQTMat!=null && quadQTMat.rgbaMat !=null) ||
			(camServer!= null && camServer.texture != null))) {
			// Phone frames take priority while a client is connected; ServerForCamera decodes the
			// latest type-0 message into this texture.
			if (camServer != null && camServer.clientConnected) {
				// A fresh Mat sized to the current texture each frame, since LoadImage can change
				// the texture size between messages.
				Mat tm = new Mat (camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
				Utils.texture2DToMat (camServer.texture, tm);
				tm.copyTo (rgbMat);
				tm.release ();
				// First connected frame only: hide the camera-lost panel, set the camera size and
				// show the phone texture on Quad mirrored on x.
				if (cameraLostImg.activeSelf) {
					cameraLostImg.SetActive (false);
					mainCamera.GetComponent<Camera> ().orthographicSize = 180;
					if (Quad.GetComponent<MeshRenderer> ().material.mainTexture == null) {
						Quad.GetComponent<MeshRenderer>().material.mainTexture = (Texture2D)camServer.texture;
						targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2 (-1, 1);
						Quad.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2 (-1, 1);
					}
				}
			} else if ((WebCamTexture.devices.Length != 0) && (PlayerPrefs.GetString(LeTVCameraCheckStr) == "true")) {
				quadQTMat.rgbaMat.copyTo (rgbMat);
			} else {
				// Neither source is usable: show the camera-lost panel and skip detection for this
				// frame.
				if (!cameraLostImg.activeSelf) {
					cameraLostImg.SetActive (true);
				}
				return;
			}
			// Mirrors the frame around the vertical axis (flip code 1).
			Core.flip (rgbMat, rgbMat, 1);

			// Lazy setup on the first usable frame. Frames narrower than 160 pixels, such as the
			// 1x1 placeholder, are skipped until a real frame arrives.
			if (colors == null) {
				if (rgbMat.width () < 160) {
					return ;
				}
				colors = new Color32[rgbMat.width () * rgbMat.height ()];
				texture = new Texture2D (rgbMat.width (), rgbMat.height (), TextureFormat.RGBA32, false);
				previewTexture = new Texture2D (rgbMat.width (), rgbMat.height (), TextureFormat.RGBA32, false);
				mcamPlane.GetComponent<Renderer>().material.mainTexture = texture;
				previewPlane.GetComponent<Renderer>().material.mainTexture = previewTexture;
				print (Quad.transform.lossyScale.ToString ());
				// A Unity plane mesh is 10 units across and a quad 1, so dividing by 10 makes
				// targetPlane cover Quad; quad y maps to plane z.
				targetPlane.transform.localScale = new Vector3 (Quad.transform.localScale.x / 10, 1, Quad.transform.localScale.y / 10);
				// Builds the 160x90 mask from targetImgTexture[2], which loadingOver guarantees is
				// loaded.
				SetTargetRect ();
			}
			if (!foundedTagetColor) {//找到目标前,这个if语句一直在执行,
				// Frames with aspect 1.3 to 1.4 are cropped to a centered 16:9 band before
				// resizing. SetTargetRect does the same to the mask, so both stay aligned.
				float aspect= (float)rgbMat.width()/(float)rgbMat.height();
				Mat dstRgb;
				if (aspect <=1.4 && aspect >=1.3) {
					// Example: 640x480 gives (480 - 360) / 2 = 60, so the crop is rows 60..419 at
					// full width, then resized to 160x90.
					int statchHeight=(int)(rgbMat.height () -0.5625f * rgbMat.width ()) / 2;
					OpenCVForUnity.Rect cropRect = new OpenCVForUnity.Rect (0, statchHeight, rgbMat.width(), (int)(0.5625f * rgbMat.width ()));
					dstRgb = new Mat (rgbMat, cropRect);
					Imgproc.resize (dstRgb, dstRgb, new OpenCVForUnity.Size (160, 90));
				} else {
					// Other aspects are resized straight to 160x90, stretching if needed.
					dstRgb = new Mat ();
					Imgproc.resize (rgbMat, dstRgb, new OpenCVForUnity.Size (160, 90));
				}
				// Example at 30 fps: about 7 detected frames push foundedTime past 0.2 s, after
				// which the progress model's found flag is set and its sound plays; each miss
				// removes two frames' worth.
				if (DetectColor (dstRgb, "yellow")) {
					// Growth stops just above 0.2, so the decay after losing the object stays
					// short.
					if (foundedTime <= 0.2f) {
						foundedTime +=Time.deltaTime;
					}
					print ("found!!!!!!" + foundedTime);
					if (foundedTime>0.2f) {
						jdtModel.GetComponent<Animator>().SetBool("found",true);
						if(!jdtModel.GetComponent<AudioSource>().isPlaying){
							jdtModel.GetComponent<AudioSource>().Play();
						}
					}
				}else{
					// The found flag is cleared and the sound stopped only when this reaches zero,
					// so brief misses do not reset progress.
					foundedTime-=Time.deltaTime*2;
					if (foundedTime <= 0) {
						foundedTime=0;
						jdtModel.GetComponent<Animator>().SetBool("found",false);
						if(jdtModel.GetComponent<AudioSource>().isPlaying){
							jdtModel.GetComponent<AudioSource>().Stop();
						}
					}
				}
				// Polls the progress model's animator; entering its over state ends the search
				// through ColorFoundedFunc.
				jdtModelAnimationContorl ();
			}
		}
		// Runs every frame, even before a frame source exists, so faceDetect can be raised
		// whenever the model animator changes state.
		modelAnimationContorl ();
	}
	/// <summary>
	/// Phone-stream setup: shows or builds a notice on the camera-lost panel, then creates the
	/// ServerForCamera object, which starts listening and broadcasting.
	/// </summary>
	void initServerCamera(){
		// An existing child notice is reused if the panel has one; otherwise a Text is created.
		if (cameraLostImg.transform.Find ("noticeText_tongping") != null) {
			cameraLostImg.transform.Find ("noticeText_tongping").gameObject.SetActive (true);
		} else {

		GameObject notice = new GameObject ("noticeText");
		Text nt = notice.AddComponent<Text> ();
		// Borrows the font of the panel's first Text child, inactive ones included, so the panel
		// must contain at least one Text.
		nt.font = cameraLostImg.GetComponentsInChildren<Text>(true)[0].font;
		nt.fontSize = 15;
		nt.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
		notice.transform.parent = cameraLostImg.transform;
		notice.GetComponent<RectTransform>().anchoredPosition3D = new Vector3 (-60, -140, 0);
		notice.GetComponent<RectTransform>().sizeDelta = new Vector2 (317,75);
		notice.transform.localScale = new Vector3 (1,1,1);
		}
		// Update and ColorFoundedFunc check whether camServer is non-null to decide on the phone
		// path.
		serverForCameraObj = new GameObject ("ServerForCamera");
		camServer = serverForCameraObj.AddComponent<ServerForCamera> ();
	}
	/// <summary>
	/// Escape is ignored while loading or after the win panel shows. On the camera-lost panel it
	/// quits straight to the level scene; otherwise it toggles the quit dialog and focuses the
	/// cancel button.
	/// </summary>
	void InputDetect(){
		if (Input.GetKeyUp (KeyCode.Escape)) {
			if (loadingImg.activeSelf) {
				return;
			}
			if (gameUI.transform.Find("winImg").gameObject.activeSelf) {
				return;
			}
			if (cameraLostImg.activeSelf) {
				quitBtnEneter ();
				return;
			}
			if (quitImg.activeSelf) {
				quitImg.SetActive (false);
			} else {
				quitImg.SetActive (true);
				EventSystem.current.SetSelectedGameObject (cancelBtn);
			}
		}

		// Two raw key codes plus L act as confirm keys, clicking whatever UI object the
		// EventSystem has selected.
		KeyCode keyCode1 = (KeyCode)10;
		KeyCode keyCode2 = (KeyCode)97;
		if (Input.GetKeyUp (keyCode1) || Input.GetKeyUp(keyCode2) || Input.GetKeyUp(KeyCode.L)) {
			// The selected object must carry a Button, as the quit, cancel and win buttons do.
			if (EventSystem.current.currentSelectedGameObject != null) {
				EventSystem.current.currentSelectedGameObject.GetComponent<Button> ().onClick.Invoke ();
			}
		}
	}
	/// <summary>
	/// Builds the detection mask from the alpha channel of the t3 template, inverted so transparent
	/// pixels become 255, then cropped and resized exactly like camera frames to 160x90.
	/// </summary>
	public void SetTargetRect(){
		Mat trColorMat = new Mat (targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
		Utils.texture2DToMat (targetImgTexture[2], trColorMat);
		List<Mat> trMats = new List<Mat> ();
		Core.split (trColorMat, trMats);
		// Channel 3 of the RGBA split is alpha.
		targetMat = trMats [3];

		// THRESH_BINARY_INV at 8: alpha 0..8 becomes 255, alpha 9..255 becomes 0.
		Imgproc.threshold (targetMat, targetMat, 8, 255, Imgproc.THRESH_BINARY_INV);
		float aspect= (float)targetMat.width()/(float)targetMat.height();
		Mat tempMat;
		if (aspect <=1.4 && aspect >=1.3) {
			int statchHeight=(int)(targetMat.height () -0.5625f * targetMat.width ()) / 2;
			OpenCVForUnity.Rect cropRect = new OpenCVForUnity.Rect (0, statchHeight, targetMat.width(),(int)(0.5625f * targetMat.width ()));
			print(statchHeight+"  , "+ 1.7777778f+"  ,  "+targetMat.width()+" , "+targetMat.height()+"  ,  "+cropRect);
			tempMat = new Mat (targetMat, cropRect);
		}else{
			tempMat = targetMat;
		}
		targetMat = tempMat;
		// Must end at 160x90 because it is the copyTo mask for the 160x90 frames.
		Imgproc.resize (targetMat, targetMat, new OpenCVForUnity.Size (160, 90));
	}
	/// <summary>
	/// True when, inside the mask, the area without the target color forms exactly one outer
	/// contour that has at least one hole, i.e. a blob of the tracked color sits enclosed in the
	/// template's open region.
	/// </summary>
	public bool DetectColor (Mat srcMat, string trackColor)
	{
		bool hasBlock = false;
		var trackMat = ColorTrack (srcMat, trackColor);

		Mat dstMat = new Mat ();
		// Restricts the inverted color mask to the template region; pixels outside stay 0.
		trackMat.copyTo (dstMat, targetMat);
		Mat subMat = new Mat ();
		dstMat.copyTo (subMat);//备份用以检测目标范围内的噪点

		List<MatOfPoint> contours0 = new List<MatOfPoint> ();
		Mat hierarchy0 = new Mat ();
		// RETR_CCOMP lists outer boundaries and holes, so its count exceeds the external count
		// whenever a hole exists.
		Imgproc.findContours (dstMat, contours0, hierarchy0, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);

		List<MatOfPoint> contours1 = new List<MatOfPoint> ();
		Mat hierarchy1 = new Mat ();
		Imgproc.findContours (subMat, contours1, hierarchy1, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

		// Example: one region holding one yellow blob gives 2 and 1 contours, so true. A blob
		// touching the region's edge leaves no hole (1 and 1), and one cutting the region apart
		// gives several outer contours; both give false.
		if (contours0.Count>1&&contours1.Count==1) {
			hasBlock = true;
		}

		return hasBlock;
	}
	/// <summary>
	/// General color mask: resizes to setResize, converts assuming BGR order, keeps pixels inside
	/// the HSV bounds, then applies morphology. Unlike the string overload, the result is neither
	/// masked nor inverted.
	/// </summary>
	public Mat ColorTrack (Mat srcMat, OpenCVForUnity.Size setResize, Scalar minScalar, Scalar maxScalar)
	{
		Mat resizeMat = new Mat ();
		Mat dstMat = new Mat ();

		Mat hsvMat = new Mat ();
		Mat dstHMat = new Mat ();

		Imgproc.resize (srcMat, resizeMat, setResize);

		Imgproc.cvtColor (resizeMat, hsvMat, Imgproc.COLOR_BGR2HSV);

		Core.inRange (hsvMat, minScalar, maxScalar, dstMat);
		Mat element = new Mat ();
		Mat element1 = new Mat ();
		Mat element2 = new Mat ();

		element = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new OpenCVForUnity.Size (7, 7));
		element1 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new OpenCVForUnity.Size (14, 14));
		element2 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new OpenCVForUnity.Size (6, 6));

		// The 7x7 close fills small gaps, the 6x6 erode removes specks, the 14x14 dilate grows
		// what survives, and a final close smooths the result.
		Imgproc.morphologyEx (dstMat, dstMat, Imgproc.MORPH_CLOSE, element);
		Imgproc.erode (dstMat, dstMat, element2);
		Imgproc.dilate (dstMat, dstMat, element1);
		Imgproc.morphologyEx (dstMat, dstMat, Imgproc.MORPH_CLOSE, element);

		return dstMat;
	}
	/// <summary>
	/// Returns an inverted mask for a named color: 0 where the color is found, 255 elsewhere. The
	/// input is first masked by targetMat, so it must be a 160x90 frame.
	/// </summary>
	public Mat ColorTrack (Mat srcMat,string trackColor )
	{
		Mat dstt =new Mat();
		// Pixels outside the template region are zeroed first; black has value 0 in HSV and so is
		// never inside any range used here.
		srcMat.copyTo(dstt,targetMat);
		Mat rgbMat = dstt;
		Mat hsvMat = new Mat ();
		Mat dstMat = new Mat ();

		Mat element = new Mat ();
		Mat element1 = new Mat ();
		Mat element2 = new Mat ();

		// Bounds use OpenCV's 8-bit HSV scale (hue 0..180, saturation and value 0..255); any
		// unknown name falls back to the blue bounds.
		if (trackColor == "blue") {
			Imgproc.cvtColor (rgbMat, dstMat, Imgproc.COLOR_RGB2HSV);
			Core.inRange (dstMat, new Scalar (100, 72, 165), new Scalar (122, 255, 255), hsvMat);
		}else if (trackColor == "orange") {
			Imgproc.cvtColor (rgbMat, dstMat, Imgproc.COLOR_BGR2HSV);
			Core.inRange (dstMat, new Scalar (49, 115, 164), new Scalar (117, 255, 255), hsvMat);
		} else if (trackColor == "yellow") {
			Imgproc.cvtColor (rgbMat, dstMat, Imgproc.COLOR_RGB2HSV);
			Core.inRange (dstMat, new Scalar (20, 55.78f, 239), new Scalar (60, 171.89f, 255), hsvMat);
		} else {
			Imgproc.cvtColor (rgbMat, dstMat, Imgproc.COLOR_RGB2HSV);
			Core.inRange (dstMat, new Scalar (100, 72, 165), new Scalar (122, 255, 255), hsvMat);
		}

		// The erode kernel here is 7x7, not 6x6 as in the other overload.
		element = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new OpenCVForUnity.Size (7, 7));
		element1 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new OpenCVForUnity.Size (14, 14));
		element2 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new OpenCVForUnity.Size (7, 7));

		Imgproc.morphologyEx (hsvMat, hsvMat, Imgproc.MORPH_CLOSE, element);
		Imgproc.erode (hsvMat, hsvMat, element2);
		Imgproc.dilate (hsvMat, hsvMat, element1);
		Imgproc.morphologyEx (hsvMat, hsvMat, Imgproc.MORPH_CLOSE, element);
		// Threshold 0 with BINARY_INV maps 0 to 255 and any nonzero value to 0, inverting the
		// mask.
		Imgproc.threshold (hsvMat, hsvMat, 0, 255, Imgproc.THRESH_BINARY_INV);
		return hsvMat;
	}
	/// <summary>
	/// Finds external contours on a copy of src, fills the caller's list and reports the index and
	/// area of the largest. With no contours both outputs are 0, and on equal areas the first wins.
	/// </summary>
	public void FindMaxContours (Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea)
	{
		double temp_area = 0;
		double maxArea0 = 0;

		Mat hierarchy0 = new Mat ();
		Mat src1 = new Mat ();
		// Copy so findContours cannot alter the caller's Mat.
		src.copyTo (src1);
		int index = 0;

		Imgproc.findContours (src1, contours, hierarchy0, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

		if (contours.Count > 0) {
			float[] radius = new float[1];
			Point center = new Point ();
			var contours_poly = new List<MatOfPoint2f> ();

			for (int i = 0; i < contours.Count; i++) {
				var thisContour2f = new MatOfPoint2f (contours [i].toArray ());
				contours_poly.Add (thisContour2f);

				temp_area = Imgproc.contourArea (contours [i]);

				if (temp_area > maxArea0) {
					maxArea0 = temp_area;
					index = i;
				}
			}
		}

		maxArea = maxArea0;
		maxIndex = index;
	}
	public void PlayModelAnimation(){
	}
	/// <summary>
	/// Ends the search phase: stops the phone stream, hides the target image and schedules the
	/// effects and the model. All delays count from this call because the coroutines start
	/// together.
	/// </summary>
	public void ColorFoundedFunc(){
		// Sends "scan over" and clears getTexture, which stops the server's silence timeout.
		if (camServer != null) {
			camServer.ScanOver ();
		}
		foundedTagetColor = true;

		targetPlane.SetActive (false);
		// Timeline: effect1 and modelCamera at 0 s, model at 1 s, effect2 at 3.8 s; at 22 s
		// effect4 appears and effect2 hides.
		StartCoroutine (WaitForSetActive (effect1, true, 0));
		StartCoroutine (WaitForSetActive (effect2, true, 3.8f));
		StartCoroutine (WaitForSetActive (effect4, true, 22));
		StartCoroutine (WaitForSetActive (effect2, false, 22));
		StartCoroutine (WaitForSetActive (modelCamera, true, 0));
		StartCoroutine (WaitForSetActive (model, true, 1));

		print ("ColorFoundedFunc !!!!!!!!!");
	}
	IEnumerator WaitForPlayAS(AudioSource audioSource,float second){
		yield return new WaitForSeconds (second);
		audioSource.Play ();
	}
	/// <summary>
	/// Sets go's active state after the delay; a delay of 0 still yields at least one frame.
	/// </summary>
	IEnumerator WaitForSetActive(GameObject go,bool act,float second){
		yield return new WaitForSeconds (second);
		go.SetActive (act);
	}
	/// <summary>
	/// Acts only when the model animator's state hash changes; entering "youdong" sets faceDetect,
	/// which makes Update add GameControl.
	/// </summary>
	public void modelAnimationContorl(){
		modelAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);
		if (modelAniStateIndex == modelAniState.fullPathHash) {
			return;
		}
		if (modelAniState.IsName ("youdong")) {
			faceDetect = true;
		}
		modelAniStateIndex = modelAniState.fullPathHash;
	}
	/// <summary>
	/// Same change detection on the progress model; entering "over" calls ColorFoundedFunc, after
	/// which Update no longer calls this.
	/// </summary>
	public void jdtModelAnimationContorl(){
		jdtAniState = jdtModel.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);
		if (jdtAniStateIndex == jdtAniState.fullPathHash) {
			return;
		}
		if (jdtAniState.IsName ("over")) {
			ColorFoundedFunc ();
		}
		jdtAniStateIndex = jdtAniState.fullPathHash;
	}
	/// <summary>
	/// Called once at the end of each loader path; every call adds another listener to each button.
	/// </summary>
	public void SetBtnFunc(){
		quitBtn.GetComponent<Button> ().onClick.AddListener(delegate() {
			quitBtnEneter();
		});
		cancelBtn.GetComponent<Button> ().onClick.AddListener(delegate() {
			cancelBtnEneter();
		});

	}
	/// <summary>
	/// Quits to the level scene after releasing the bundle and assets; ScoreMananger also reaches
	/// it via SendMessage.
	/// </summary>
	public void quitBtnEneter(){
		StartCoroutine (UnloadResources ());
	}
	public void againBtnEneter(){
		print ("play again !!!!!");
	}
	public void backBtnEneter(){
		quitImg.SetActive (true);
	}
	public void cancelBtnEneter(){
		quitImg.SetActive (false);
	}
	/// <summary>
	/// Unload(false) drops the bundle but keeps objects already loaded from it. UnloadUnusedAssets
	/// then frees unreferenced assets before the flag is set and LevelSG loads.
	/// </summary>
	IEnumerator UnloadResources(){
		if (resBundle != null) {
			if (resBundle.assetBundle != null) {
				resBundle.assetBundle.Unload (false);
				yield return 0;
			}
		}
		resources = null;
		Resources.UnloadUnusedAssets ();
		yield return 0;
		PlayerPrefs.SetString(isGameBackToLevelStr,"true");
		SceneManager.LoadScene ("LevelSG");
	}

	/// <summary>
	/// Copies every public field of the GameObjMagSG component into the same-named public field
	/// here via reflection, then starts the model loader chosen by resourceDownload and the UI
	/// loader.
	/// </summary>
	void GetGameObjectFromManager(){
		foreach (Component comp in GetComponents<Component>()) {
			// Matched by type-name string; if several components match, the last one wins.
			if (comp.GetType ().Name == "GameObjMagSG") {
				gameObjectManagerComp = comp;
			}
		}
		System.Reflection.FieldInfo[] fArray = gameObjectManagerComp.GetType ().GetFields ();
		foreach (System.Reflection.FieldInfo field in fArray) {
			System.Reflection.FieldInfo[] fObject = GetType ().GetFields ();
			foreach (System.Reflection.FieldInfo field2 in fObject) {
				if (field.Name == field2.Name) {
					// These two names are copied only when the source value's text is non-empty,
					// so an empty manager value keeps this object's own.
					if (field.Name == "ResDownLoadPath" || field.Name == "ddGuideModelPath")			
					{
						if (field.GetValue (gameObjectManagerComp).ToString () != string.Empty) {
							field2.SetValue (this, field.GetValue (gameObjectManagerComp));
						}
					}else {
						field2.SetValue (this, field.GetValue (gameObjectManagerComp));
					}
				}
			}
		}
		if (!resourceDownload) {
			StartCoroutine (LoadingModelFromAssetBundle ());
		} else {
			StartCoroutine (LoadingModelFromResource ());
		}
		// The UI loader yields a frame first; by then the bundle loader has already filled aBURLJd
		// before its own first yield.
		StartCoroutine (LoadingGameUIPrefab ());
	}
	/// <summary>
	/// Loads the gameUI prefab and instantiates it inactive under the quit dialog's parent;
	/// GameControl activates it later.
	/// </summary>
	IEnumerator LoadingGameUIPrefab(){

		yield return 0;
		if (!resourceDownload) {
			string ResDownLoadPath = aBURLJd ["GAMESG"] ["GAMEUI"].ToString ();
			if (abLocalDownload) {
				ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggameui";
			}
			// Cached under version 1: once cached, the same URL is served from the cache instead
			// of being downloaded again.
			WWW gameuiBundle = WWW.LoadFromCacheOrDownload (ResDownLoadPath, 1);
			yield return gameuiBundle;
			// On failure it waits for the lesson bundle request to finish and then leaves the
			// scene; in Resources mode this branch never runs.
			if (gameuiBundle.error != null) {
				Debug.Log("gameuiBundle 加载 出错  !!!!!");
				while (!resBundle.isDone) yield return null;
				quitBtnEneter ();
				yield break;
			}
			AssetBundleRequest modelPrebReq = gameuiBundle.assetBundle.LoadAssetAsync ("gameUI", typeof(GameObject));
			yield return modelPrebReq;
			UnityEngine.Object modelPreb = modelPrebReq.asset;

			gameUI = Instantiate (modelPreb) as GameObject;
			// Kept inactive so ScoreMananger's Awake and OnEnable run only when GameControl
			// activates it, after gameManager is set.
			gameUI.SetActive (false);
			yield return 0;
			modelPreb = null;
			gameUI.transform.parent = quitImg.transform.parent;
			gameUI.transform.localPosition = new Vector3 (0, 0, 0);
			gameUI.transform.localScale = new Vector3 (1, 1, 1);
			// Unload(false) keeps the instantiated UI alive.
			gameuiBundle.assetBundle.Unload (false);
		} else {
			modelPreb = Resources.Load ("SGGame/GameUI/gameUI",typeof(GameObject));

			gameUI = Instantiate (modelPreb) as GameObject;
			gameUI.SetActive (false);
			yield return 0;
			modelPreb = null;
			gameUI.transform.parent = quitImg.transform.parent;
			gameUI.transform.localPosition = new Vector3 (0, 0, 0);
			gameUI.transform.localScale = new Vector3 (1, 1, 1);

		}

	}
	/// <summary>
	/// Loads lesson assets from Resources across frames: the main model, the thief model plus a
	/// clone used as background, images t1 and t3, the object sprite and eight clips. It finishes
	/// by setting loadingOver, which lets Update run.
	/// </summary>
	IEnumerator LoadingModelFromResource()
	{
		print("openedLessonNum:  "+openedLessonNum);
		// Paths follow SGGame/<lesson>/model, Image or Audio, then the asset name.
		modelPreb = Resources.Load("SGGame/"+openedLessonNum+"/model/ggj_1010",typeof(GameObject));

			model = Instantiate (modelPreb) as GameObject;
			model.SetActive (false);
			yield return 0;
			modelPreb = null;
			model.transform.parent = modelCamera.transform;
			model.transform.localPosition = new Vector3(-0.035f,-0.148f,1.527f);
			modelAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);

			modelPreb = Resources.Load("SGGame/"+openedLessonNum+"/model/ggj_x1",typeof(GameObject));

			xtModel = Instantiate (modelPreb) as GameObject;
			xtModel.SetActive (false);
			yield return 0;
			modelPreb = null;
			xtModel.transform.parent = modelCamera.transform;
			xtModel.transform.localPosition = new Vector3 (0, -0.213f, 1.527f);
			// bgModel is a copy of the thief model; GameControl repositions it and triggers its
			// "bg" animation.
			bgModel = Instantiate (xtModel);
			bgModel.SetActive (false);
			yield return 0;
			modelPreb = null;
			bgModel.transform.parent = modelCamera.transform;

			resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/t1", typeof(Texture2D));

			yield return 0;
			targetImgTexture [0] = resources as Texture2D;
			resources = null;
			yield return 0;

			resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/objImg",typeof(Sprite));

			yield return 0;

			objSprite = resources as Sprite;
			resources = null;
			yield return 0;

			resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/t3", typeof(Texture2D));

			yield return 0;

			targetImgTexture [2] = resources as Texture2D;
			resources = null;
			yield return 0;

			resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/zhichulai", typeof(AudioClip));

			yield return 0;

			AudioClip audio1 = resources as AudioClip;
			resources = null;
			yield return 0;
			// Dictionary.Add throws on a duplicate key, so every clip must have a distinct name.
			audioDict.Add (audio1.name, audio1);
			resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/xtchenggong", typeof(AudioClip));

			yield return 0;

			AudioClip audio2 = resources as AudioClip;
			resources = null;
			yield return 0;
			audioDict.Add (audio2.name, audio2);
			resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/xttaopao", typeof(AudioClip));

			yield return 0;

			AudioClip audio3 = resources as AudioClip;
			resources = null;
			yield return 0;
			audioDict.Add (audio3.name, audio3);
			resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/xiahu", typeof(AudioClip));

			yield return 0;

			AudioClip audio4 = resources as AudioClip;
			resources = null;
			yield return 0;
			audioDict.Add (audio4.name, audio4);
			resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/yidong", typeof(AudioClip));

			yield return 0;

			AudioClip audio5 = resources as AudioClip;
			resources = null;
			yield return 0;
			audioDict.Add (audio5.name, audio5);
			resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/bgm", typeof(AudioClip));

			yield return 0;

			AudioClip audio6 = resources as AudioClip;
			resources = null;
			yield return 0;
			audioDict.Add (audio6.name, audio6);
			resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/try", typeof(AudioClip));

			yield return 0;

			AudioClip audio7 = resources as AudioClip;
			resources = null;
			yield return 0;
			audioDict.Add (audio7.name, audio7);
			resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/greatending", typeof(AudioClip));

			yield return 0;

			AudioClip audio8 = resources as AudioClip;
			resources = null;
			yield return 0;
			audioDict.Add (audio8.name, audio8);
			// Background music and the first game clip are set from the loaded names; Update later
			// switches gameAS.clip to "try".
			bgmAS.clip = audioDict [audio6.name];
			gameAS.clip = audioDict [audio1.name];
			SetBtnFunc ();

			// Set only after every asset is in place, because Update's detection and SetTargetRect
			// need targetImgTexture[2].
			loadingOver = true;

			targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = targetImgTexture [0];
		loadingImg.SetActive(false);

	}
	/// <summary>
	/// Bundle version of the loader. It fetches the lesson bundle from the JSON URL or a local
	/// file, loads the same assets by name, then unloads the bundle while keeping the loaded
	/// objects.
	/// </summary>
	IEnumerator LoadingModelFromAssetBundle()
	{

		// Falls back to the JSON stored in PlayerPrefs when the manager supplied none; this runs
		// before the first yield.
		if (aBURLJd == null) {
			aBURLJd = LitJson.JsonMapper.ToObject (PlayerPrefs.GetString (ABJdOfStrStr));
		}
		print("openedLessonNum:  "+openedLessonNum);
			// JSON key is "AB" plus the lesson number, e.g. AB4, under GAMESG.
			string ResDownLoadPath = aBURLJd ["GAMESG"] ["AB" + openedLessonNum].ToString ();
		if (abLocalDownload) {
			ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggame" + openedLessonNum + "ab";
		}
		resBundle = WWW.LoadFromCacheOrDownload (ResDownLoadPath, 1);

			yield return resBundle;
		// On error the buttons are wired and the loading image hidden, but loadingOver stays
		// false, so Update only handles input and the player can only quit.
		if (resBundle.error != null) {
			Debug.Log ("ab 加载 出错  !!!!!");
			SetBtnFunc ();
			loadingImg.SetActive (false);
			yield break;
		}
			if (resBundle.isDone) {
				AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync ("ggj_1010", typeof(GameObject));

				yield return modelPrebReq;

			modelPreb = modelPrebReq.asset;
			model = Instantiate (modelPreb) as GameObject;
				model.SetActive (false);
				yield return 0;
				modelPreb = null;
			model.transform.parent = modelCamera.transform;
			model.transform.localPosition = new Vector3(-0.035f,-0.148f,1.527f);
			modelAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);

				modelPrebReq = resBundle.assetBundle.LoadAssetAsync ("ggj_x1", typeof(GameObject));
				yield return modelPrebReq;
			modelPreb = modelPrebReq.asset;
				// Spawn the object once loaded
				xtModel = Instantiate (modelPreb) as GameObject;
			xtModel.transform.parent = modelCamera.transform;
			xtModel.transform.localPosition = new Vector3 (0, -0.213f, 1.527f);
			bgModel = Instantiate (xtModel);
			bgModel.SetActive (false);
				yield return 0;
			modelPreb = null;
			bgModel.transform.parent = modelCamera.transform;

				resources = resBundle.assetBundle.LoadAsset ("t1", typeof(Texture2D));

				yield return 0;
			targetImgTexture [0] = resources as Texture2D;
				resources = null;
				yield return 0;

			resources = resBundle.assetBundle.LoadAsset("objImg",typeof(Sprite));

			yield return 0;

			objSprite = resources as Sprite;
				resources = null;
				yield return 0;

				resources = resBundle.assetBundle.LoadAsset ("t3", typeof(Texture2D));

				yield return 0;

			targetImgTexture [2] = resources as Texture2D;
				resources = null;
				yield return 0;

			resources = resBundle.assetBundle.LoadAsset ("zhichulai", typeof(AudioClip));

			yield return 0;

			AudioClip audio1 = resources as AudioClip;
			print ("audio1: "+audio1);
				resources = null;
				yield return 0;
				audioDict.Add (audio1.name, audio1);
				resources = resBundle.assetBundle.LoadAsset ("xtchenggong", typeof(AudioClip));

				yield return 0;

				AudioClip audio2 = resources as AudioClip;
				resources = null;
				yield return 0;
				audioDict.Add (audio2.name, audio2);
				resources = resBundle.assetBundle.LoadAsset ("xttaopao", typeof(AudioClip));

				yield return 0;

				AudioClip audio3 = resources as AudioClip;
				resources = null;
				yield return 0;
				audioDict.Add (audio3.name, audio3);
				resources = resBundle.assetBundle.LoadAsset ("xiahu", typeof(AudioClip));

				yield return 0;

				AudioClip audio4 = resources as AudioClip;
				resources = null;
				yield return 0;
				audioDict.Add (audio4.name, audio4);
				resources = resBundle.assetBundle.LoadAsset ("yidong", typeof(AudioClip));

				yield return 0;

			AudioClip audio5 = resources as AudioClip;
				resources = null;
				yield return 0;
				audioDict.Add (audio5.name, audio5);
				resources = resBundle.assetBundle.LoadAsset ("bgm", typeof(AudioClip));

				yield return 0;

				AudioClip audio6 = resources as AudioClip;
				resources = null;
				yield return 0;
				audioDict.Add (audio6.name, audio6);
				resources = resBundle.assetBundle.LoadAsset ("try", typeof(AudioClip));

				yield return 0;

				AudioClip audio7 = resources as AudioClip;
				resources = null;
				yield return 0;
				audioDict.Add (audio7.name, audio7);
				resources = resBundle.assetBundle.LoadAsset ("greatending", typeof(AudioClip));

				yield return 0;

				AudioClip audio8 = resources as AudioClip;
				resources = null;
				yield return 0;
				audioDict.Add (audio8.name, audio8);
				bgmAS.clip = audioDict [audio6.name];
				gameAS.clip = audioDict [audio1.name];
				SetBtnFunc ();

				// Same gate as in the Resources loader.
				loadingOver = true;

				targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = targetImgTexture [0];
			yield return 0;
			loadingImg.SetActive(false);

				// Unload(false) keeps instantiated models and loaded textures, sprites and clips
				// usable.
				resBundle.assetBundle.Unload (false);

			}
	}
	/// <summary>
	/// Game-phase component that SGGameManager4.Update adds. It copies the manager's same-named
	/// public fields, sets up the main model and two thieves, moves the model on arrow keys, and
	/// handles GreatEnding and GameOver sent by ScoreMananger.
	/// </summary>
	public class GameControl:MonoBehaviour{
		public Mat rgbaMat;
		private OpenCVForUnity.CascadeClassifier cascade;
		private MatOfRect faces;
		private OpenCVForUnity.Rect[] faceRects;
		private Texture2D texture;
		private Color32[] colors;
		private Color32[] faceColors;
		public GameObject modelCamera;
		public GameObject model,xtModel_l,xtModel_r,xtModel;
		public GameObject bgModel;
		public Material faceMaterial;
		public GameObject faceCube;

		public GameObject gameUI;
		public GameObject quitImg;
		public ScoreMananger scoreMananger;
		public Dictionary<string,AudioClip> audioDict;
		public Sprite objSprite;
		/// <summary>
		/// Last animator state hash seen by AniamtorCheck.
		/// </summary>
		int tempAniStateInt;
		private AnimatorStateInfo gameAniState;
		public AudioSource gameAS,bgmAS;
		/// <summary>
		/// Shared wait state for both thieves' GetInitTime calls; 4 marks that the previous wait
		/// was the long one.
		/// </summary>
		private float rgTime;
		private Vector3 modelPos;
		private Component SGGameManager;
		/// <summary>
		/// inited gates Update until InitGameModel completes; isModelMoving blocks overlapping
		/// moves; isGameOver ends arrow input.
		/// </summary>
		private bool inited,isModelMoving,isGameOver;
		private int tempDirect;
		private OpenCVForUnity.Point center=new OpenCVForUnity.Point(0.5,0.5);
		void Start () {
			// Must run first, because InitGameModel reads model, xtModel, bgModel, modelCamera and
			// audioDict copied here.
			GetGameObjectFromManager ();
			cascade = new OpenCVForUnity.CascadeClassifier ();
			cascade.load (Utils.getFilePath ("lbpcascade_frontalface.xml", false));
			if (cascade.empty()) {
				Debug.LogError ("cascade file is not loaded.Please copy from “OpenCVForUnity/StreamingAssets/” to “Assets/StreamingAssets/” folder. ");
			}
			Screen.sleepTimeout = SleepTimeout.NeverSleep;			
			rgbaMat = new Mat ();
			rgTime = 0;
			InitGameModel ();
			// The UI turns on one frame later, after ScoreMananger is attached.
			StartCoroutine (InitGameUI ());
		}
		void Update () {
			if (!inited) {
				return;
			}
			inputDectect ();

		AniamtorCheck ();

		}
		void inputDectect()
		{
			// Arrow release while playing and with no quit dialog open: plays the model's first
			// AudioSource and walks toward half the x of the thief on that side.
			if (Input.GetKeyUp (KeyCode.RightArrow) || Input.GetKeyUp (KeyCode.LeftArrow)) {
				if (!isGameOver) {
					if (!quitImg.activeSelf) {
						model.GetComponents<AudioSource> () [0].Play ();
						if (Input.GetKeyUp (KeyCode.LeftArrow)) {
							print("left enter !!!!!   "+xtModel_r.transform.localPosition.x+" ,   "+ xtModel_r.transform.localPosition.x*0.1f);
							// Example: left thief at x = -0.6 gives a target of (-0.3, modelPos.y,
							// modelPos.z).
							float temp=xtModel_l.transform.localPosition.x * 0.5f;
							StartCoroutine (foundXiaotou(new Vector3 (temp,modelPos.y,modelPos.z)));
						} else {
							print("right enter !!!!!  "+xtModel_l.transform.localPosition);

							float temp=xtModel_r.transform.localPosition.x*0.5f;
							StartCoroutine (foundXiaotou(new Vector3 (temp,modelPos.y,modelPos.z)));
						}
					}
				}
			}
		}
		/// <summary>
		/// Moves the main model toward distPos, then triggers a catch animation and tells the thief
		/// on the facing side it was found.
		/// </summary>
		IEnumerator foundXiaotou(Vector3 distPos)
		{
			// New requests are ignored while a move is running.
			if (isModelMoving) {
				yield break;
			}
			isModelMoving = true;
			int direct=0;
			print("localPosition.x:  "+model.transform.localPosition+"   distPos: "+ distPos);
			// A positive target gives direct -1 with a mirrored scale, a negative one direct 1.
			// Exactly 0 leaves direct 0, so the model does not step and the left thief is
			// signalled.
			if (distPos.x > 0) {
				direct = -1;
				model.transform.localScale = new Vector3 (-2.5f, 2.5f, 2.5f);
			} else if (distPos.x < 0) {
				direct = 1;
				model.transform.localScale = new Vector3 (2.5f, 2.5f, 2.5f);
			}
			tempDirect = direct;
			// Steps 0.02 units per physics step until within 0.01 of the target or until the
			// model's |x| reaches 0.8; targets with |x| of 0.2 or less skip the loop.
			while (Vector3.Distance (model.transform.localPosition, distPos) > 0.01f
				&&(Mathf.Abs(model.transform.localPosition.x)<0.8f)&&(Mathf.Abs(distPos.x) >0.2f)) {
				yield return new WaitForFixedUpdate ();
					model.transform.Translate (new Vector3 (0.02f, 0, 0) * direct);
				print (Vector3.Distance (model.transform.localPosition, distPos)+"        "+model.transform.localPosition.x+"         "+distPos.x+"           "+Mathf.Abs(model.transform.localPosition.x));
			}
			// Snaps to the target whatever ended the loop.
			model.transform.localPosition = distPos;
			print ("move over!!!");
			isModelMoving = false;
			model.GetComponents<AudioSource> () [1].Play ();
			print (direct.ToString ());
			// The trigger name is "fanyin" followed by -1, 0 or 1.
			model.GetComponent<Animator> ().SetTrigger ("fanyin" + direct.ToString ());
			yield return new WaitForSeconds (0.1f);
			// direct -1 signals the right thief, any other value the left; BeFound counts only if
			// that thief is within 0.64 of the center.
			if (direct == -1) {
				if (xtModel_r.activeSelf) {
					xtModel_r.SendMessage ("BeFound");
				}
			} else {
				if (xtModel_l.activeSelf) {
					xtModel_l.SendMessage ("BeFound");
				}
			}
		}

		/// <summary>
		/// Sets up the play field: saves the model's start position, adds two AudioSources
		/// ("yidong" then "xiahu", at indices 0 and 1 when the model has no others), places the
		/// background and builds a mirrored right thief.
		/// </summary>
		void InitGameModel(){
			modelPos = model.transform.localPosition;
			model.AddComponent<AudioSource >().clip = audioDict ["yidong"];
			model.AddComponent<AudioSource >().clip = audioDict ["xiahu"];
				// The left thief is the loaded xtModel itself, with a positive x scale.
				xtModel_l=xtModel;
				xtModel_l.transform.localScale=new Vector3(2.5f,2.5f,2.5f);
			bgModel.transform.parent = modelCamera.transform;
			bgModel.transform.localScale = new Vector3 (2f, 2f, 2f);
			bgModel.transform.localPosition = new Vector3 (0f,-0.153f,1.52f);
			bgModel.SetActive (true);
			bgModel.GetComponent<Animator> ().SetTrigger ("bg");

			// Cloned before xiaotou is added, so the clone gets its own xiaotou below rather than
			// a copied one.
			xtModel_r =Instantiate (xtModel_l);
				xtModel_r.transform.parent = modelCamera.transform;
					xtModel_r.transform.position = xtModel_l.transform.position;
					// The negative x scale mirrors the right thief; xiaotou reads this sign to run
					// toward +1 instead of -1.
					xtModel_r.transform.localScale = new Vector3 (-2.5f, 2.5f, 2.5f);
					xtModel_r.transform.localPosition = new Vector3 (0f, -0.213f, 1.527f);
					inited = true;

					xtModel_l.SetActive (true);
					xtModel_r.SetActive (true);
			// xiaotou.Start runs later, so audioDict, gameControl and mainModel assigned here are
			// in place when it reads them.
			xtModel_l.AddComponent<xiaotou> ().audioDict=audioDict;
			xtModel_r.AddComponent<xiaotou> ().audioDict=audioDict;
			xtModel_l.GetComponent<xiaotou> ().gameControl=this;
			xtModel_r.GetComponent<xiaotou> ().gameControl=this;
			xtModel_l.GetComponent<xiaotou> ().mainModel=model;
			xtModel_r.GetComponent<xiaotou> ().mainModel=model;
	}
	/// <summary>
	/// Victory path, sent by ScoreMananger when more than 9 points were scored: returns the model
	/// to its start, plays the ending clip instead of the music and hides both thieves.
	/// </summary>
	void GreatEnding()
	{
		print ("GreatEnding!!!!!!!");
		isGameOver = true;
		model.transform.localPosition = modelPos;
		model.GetComponent<Animator>().SetTrigger("shengli");
		gameAS.clip = audioDict ["greatending"];
		bgmAS.Stop ();
		gameAS.Play ();
		bgModel.GetComponent<Animator> ().SetTrigger ("shengli");
		xtModel_r.SetActive (false);
		xtModel_l.SetActive (false);
	}
	/// <summary>
	/// Sent by ScoreMananger when time is up, after the 5 s victory pause if there was one; hides
	/// the quit dialog, thieves and model and blocks arrow input.
	/// </summary>
	void GameOver()
	{
		isGameOver = true;
		print ("GameOver!!!!!!!!");
		quitImg.SetActive (false);
		xtModel_r.SetActive (false);
		xtModel_l.SetActive (false);
		model.SetActive (false);
	}
	/// <summary>
	/// Waits a frame and sets ScoreMananger.gameManager before activating gameUI, because its Awake
	/// reads gameManager.
	/// </summary>
	IEnumerator InitGameUI(){
		yield return 0;
		scoreMananger = gameUI.AddComponent<ScoreMananger> ();
		scoreMananger.gameManager = gameObject;

		gameUI.SetActive (true);
	}
	/// <summary>
	/// Moves the left thief 0.001 further left per call, but only when it is already at x -0.38 or
	/// further left.
	/// </summary>
	void rModelMove(){
		if (xtModel_l.transform.localPosition.x > -0.38f) {
			return;
		}
		xtModel_l.transform.Translate(new Vector3(-0.001f,0,0));
	}
	void AniamtorCheck(){
		gameAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);
		if (tempAniStateInt == gameAniState.fullPathHash) {
			return;
		}
		tempAniStateInt = gameAniState.fullPathHash;
	}
	/// <summary>
	/// Picks the next thief wait in seconds: a stored value of 1.2 or more yields 4, otherwise a
	/// fresh random in [0, 1.5], and a stored 4 is rerolled first. Example: stored 0.5 returns a
	/// new roll, say 1.3; the next call returns 4; the one after rerolls and returns 4 again only
	/// if that roll is 1.2 or more.
	/// </summary>
	public float GetInitTime(){
		if (rgTime == 4) {
			rgTime = UnityEngine.Random.Range (0, 1.5f);
		}
		if (rgTime >= 1.2f) {
			rgTime = 4;
		} else {
			rgTime = UnityEngine.Random.Range (0, 1.5f);
		}
		print ("rgTime:  "+rgTime);
		return rgTime;
	}
	/// <summary>
	/// Same reflection copy as the manager's, taken from the last component whose type name
	/// contains SGGameManager, which includes SGGameManager4.
	/// </summary>
	void GetGameObjectFromManager(){
		foreach (Component comp in GetComponents<Component>()) {
			if (comp.GetType ().Name.Contains ("SGGameManager")) {
				SGGameManager = comp;
			}
		}
		System.Reflection.FieldInfo[] fArray = SGGameManager.GetType ().GetFields ();
		foreach (System.Reflection.FieldInfo field in fArray) {
			System.Reflection.FieldInfo[] fObject = GetType ().GetFields ();
			foreach (System.Reflection.FieldInfo field2 in fObject) {
				if (field.Name == field2.Name) {
					if (field.Name == "ResDownLoadPath" || field.Name == "ddGuideModelPath")			
					{
						if (field.GetValue (SGGameManager).ToString () != string.Empty) {
							field2.SetValue (this, field.GetValue (SGGameManager));
						}
					}else {
						field2.SetValue (this, field.GetValue (SGGameManager));
					}
				}
			}
		}
	}
/// <summary>
/// Score and timer logic on the gameUI prefab: wires the win buttons, counts catches reported by
/// xiaotou, runs a 60-second countdown and shows 0 to 5 stars.
/// </summary>
public class ScoreMananger : MonoBehaviour{
	public GameObject gameManager;
	public GameObject quitImg,timeSlider,rightTopImg,winImg,pointText,win_quite,win_again,score,objectImg,objImg,scoreText;
	public Sprite objSprite;
	public int point;
	bool greatEnding;
/// <summary>
/// Runs when GameControl activates gameUI, so gameManager is already set.
/// </summary>
void Awake(){
	// Must come before the listener setup, which uses win_quite and win_again found by SetValue.
	SetValue ();
			win_quite.GetComponent<Button> ().onClick.AddListener(delegate() {
				QuitBtnEnter();
			});
			win_again.GetComponent<Button> ().onClick.AddListener(delegate() {
				AgainBtnEnter();
			});

}
		/// <summary>
		/// Each activation resets the score and restarts the countdown.
		/// </summary>
		void OnEnable (){
			point = 0;
			pointText.GetComponent<Text> ().text = point.ToString ();
			scoreText.GetComponent<Text> ().text = point.ToString ();
			StartGame ();
		}
public void StartGame(){
	timeSlider.GetComponent<Slider>().minValue=0;
	// The slider counts from 60 down to 0 seconds.
	timeSlider.GetComponent<Slider> ().maxValue = 60;
	timeSlider.GetComponent<Slider> ().value = 60;
	winImg.SetActive (false);
	StartCoroutine (CountDownTime ());
}
		IEnumerator CountDownTime(){

			// Removes 0.1 every 0.1 s, at least 60 s in total since waits end on frame boundaries;
			// the slider clamps at its minimum of 0, which ends the loop.
			while (timeSlider.GetComponent<Slider> ().value > 0) {
				yield return new WaitForSeconds (0.1f);
				timeSlider.GetComponent<Slider> ().value -= 0.1f;
			}
			yield return 0;
			// With 10 or more points the victory sequence plays for 5 s before the game-over
			// panel.
			if (greatEnding) {
			gameManager.SendMessage ("GreatEnding");
				yield return new WaitForSeconds (5f);
			}
			GameOver ();
		}
		public void GameOver(){
			gameManager.SendMessage ("GameOver");
		winImg.SetActive (true);
			showStar ();
			// Focuses the again button so the confirm keys can press it.
			EventSystem.current.SetSelectedGameObject (win_again);
		}
		public void addPoint(){
			point++;
			pointText.GetComponent<Text> ().text = point.ToString ();

			scoreText.GetComponent<Text> ().text = point.ToString ();
			// Example: the tenth catch makes point 10 and arms the victory ending.
			if (point > 9) {
				greatEnding = true;
			}
		}
		#region star
		/// <summary>
		/// Stars by score: 0 gives 0, 1-4 give 1, 5-9 give 2, 10-11 give 3, 12-14 give 4, 15 or
		/// more give 5; score needs at least that many children.
		/// </summary>
		public void showStar(){
			print ("point: " + point);
			if (point == 0) {
				StartCoroutine (SetStar(0));
			} else if (point > 0 && point < 5) {
				StartCoroutine (SetStar(1));
			} else if (point >= 5 && point < 10) {
				StartCoroutine (SetStar(2));
			} else if (point >= 10 && point < 12) {
				StartCoroutine (SetStar(3));
			} else if (point >= 12 && point < 15) {
				StartCoroutine (SetStar(4));
			} else {
				StartCoroutine (SetStar(5));
			}
		}
		/// <summary>
		/// Reloads the current scene from scratch.
		/// </summary>
		void AgainBtnEnter(){
				SceneManager.LoadScene(SceneManager.GetActiveScene().name);
		}
		/// <summary>
		/// Reaches SGGameManager4.quitBtnEneter on the manager object through SendMessage.
		/// </summary>
		void QuitBtnEnter(){
			gameManager.SendMessage ("quitBtnEneter");
		}

		/// <summary>
		/// Hides every star, then reveals the first level children one per second.
		/// </summary>
		IEnumerator SetStar(int level) {
			for (int i = 0; i < score.transform.childCount; i++) {
				score.transform.GetChild (i).gameObject.SetActive (false);
			}
			for (int i = 0; i < level; i++) {
				yield return new WaitForSeconds (1f);
				score.transform.GetChild (i).gameObject.SetActive (true);
			}
		}
		#endregion
		/// <summary>
		/// Fills each GameObject-typed public field from a descendant, inactive ones included,
		/// named like the field or the field plus "(Clone)"; the last match wins. It then copies
		/// the object sprite and replaces quitImg with GameControl's.
		/// </summary>
		void SetValue(){
			Transform[] childTrans = gameObject.GetComponentsInChildren<Transform> (true);
			for (int i = 0; i < childTrans.Length; i++) {
				foreach (FieldInfo fi in GetType().GetFields()) {
					if (fi.FieldType == childTrans[i].gameObject.GetType()) {
					if (childTrans [i].name == fi.Name||childTrans [i].name == (fi.Name+"(Clone)")) {
						fi.SetValue (this, childTrans [i].gameObject);
							}
					}
				}
			}
		objSprite = gameManager.GetComponent<SGGameManager4> ().objSprite;
		objectImg.GetComponent<Image> ().sprite = objSprite;
		objImg.GetComponent<Image> ().sprite = objSprite;
		quitImg = gameManager.GetComponent<GameControl> ().quitImg;
	}
		}
		/// <summary>
		/// Thief behaviour: waits, then runs outward toward x -1 or +1 depending on its scale sign.
		/// It either escapes with the success animation and clip or, if BeFound arrived near the
		/// center, scores a point and walks back to x 0; certain animator states restart the cycle.
		/// </summary>
		public class xiaotou:MonoBehaviour
		{
			/// <summary>
			/// Set by BeFound and read each physics step of xtModelMove; cleared at each reset and
			/// at each new run.
			/// </summary>
			bool beifaxian ;
			Animator ani;
			AnimatorStateInfo gameAniState;
			int tempAniStateInt;
			Vector3 xtmodelPos;
			AudioSource modelAS1,modelAS2;
			public GameObject mainModel;
			public GameControl gameControl;
			public GameObject gameUI;
			public Dictionary<string, AudioClip> audioDict;
			void Start () {
				// Requires an active GameObject named GameManager that carries the GameControl.
				gameUI = GameObject.Find ("GameManager").GetComponent<GameControl> ().gameUI;
				ani = GetComponent<Animator> ();
				xtmodelPos =transform.localPosition;
				modelAS1 = gameObject.AddComponent<AudioSource> ();
				modelAS1.clip = audioDict ["xtchenggong"];
				modelAS1.playOnAwake = false;
				modelAS2 = gameObject.AddComponent<AudioSource> ();
				modelAS2.clip = audioDict ["xttaopao"];
				modelAS2.playOnAwake = false;
				// The first run starts after a random 0-6 s, plus the wait from GetInitTime inside
				// RestPosition.
				StartCoroutine (RestPosition (UnityEngine.Random.Range (0f, 6f),xtmodelPos));
			}
			void Update () {
				AniamtorCheck ();
			}
			/// <summary>
			/// Starts one run: clears the found flag and stops both clips so they restart cleanly.
			/// </summary>
			public void TouDongxi()
			{
				beifaxian=false;
			if (modelAS1.isPlaying) {
			modelAS1.Stop ();
			}
			if (modelAS2.isPlaying) {
				modelAS2.Stop ();
			}
				StartCoroutine (xtModelMove ());
			}
			void AniamtorCheck(){
				gameAniState = ani.GetCurrentAnimatorStateInfo (0);
				if (tempAniStateInt == gameAniState.fullPathHash) {
					return;
				}
				// Entering "beizhuang" or "taozou" schedules a reset at 90% of that state's
				// length, which starts the next run.
				if (gameAniState.IsName ("beizhuang")||gameAniState.IsName ("taozou")) {
					StartCoroutine (RestPosition (gameAniState.length *0.9f,xtmodelPos));
				}
				tempAniStateInt = gameAniState.fullPathHash;
			}
			/// <summary>
			/// The step is 0.6% of the start-to-goal vector along the thief's own axes; from x 0
			/// that is 0.006 units each physics step.
			/// </summary>
			IEnumerator xtModelMove(){
				
				Vector3 distPos=new Vector3(),pos=transform.localPosition;
				int direct=0;
				if (transform.localScale.x > 0) {
					direct = 1;
					distPos=new Vector3(-1f,transform.localPosition.y,transform.localPosition.z);
				} else {
					direct = -1;
						distPos=new Vector3(1f,transform.localPosition.y,transform.localPosition.z);
				}
				while( Mathf.Abs(transform.localPosition.x)<1){
					yield return new WaitForFixedUpdate ();
					transform.Translate ((distPos-pos)*0.006f);
					// Once found: add a point on the UI, fire the escape trigger, wait 0.5 s, then
					// close 10% of the remaining gap to x 0 each step until within 0.02.
					if (beifaxian) {
						gameUI.SendMessage ("addPoint");
						ani.SetTrigger ("taozou");
						yield return new WaitForSeconds (0.5f);
						Vector3 ydV3=new Vector3(0,transform.localPosition.y,transform.localPosition.z);
						// Vector2.Distance drops z, so only x and y are compared.
						while( Vector2.Distance(gameObject.transform.localPosition,ydV3)>0.02f){
							yield return new WaitForFixedUpdate ();
							transform.Translate ((ydV3-transform.localPosition)*0.1f);

						}
							Debug.Log ("beifaxian!!");
						modelAS2.Play();
						break;
					}
				}

				// Reaching |x| 1 without being found fires the success trigger and plays the first
				// clip.
				if (!beifaxian) {
					GetComponent<Animator> ().SetTrigger ("chenggong");
					modelAS1.Play ();
				}
			}
			/// <summary>
			/// Returns to resV3 after sec seconds, then waits GetInitTime before starting another
			/// run.
			/// </summary>
			IEnumerator RestPosition(float sec,Vector3 resV3){
				yield return new WaitForSeconds (sec);
				Debug.Log ("RestPosition !!!!!!!");
				transform.localPosition=resV3;
				beifaxian=false;
				float time=gameControl.GetInitTime();
				Debug.Log (gameObject+"  ,  wait: "+time);
				yield return new WaitForSeconds (time);
				Debug.Log (gameObject+"  ,  out: "+time);
				TouDongxi ();

			}
			private void OnTriggerEnter(Collider collider)
			{
			}
			/// <summary>
			/// Counts only while |x| is under 0.64; beyond that the run continues unaffected.
			/// </summary>
			void BeFound(){
				Debug.Log (gameObject.name+"  be found !!!!!");
				if (Mathf.Abs (gameObject.transform.localPosition.x) < 0.64f) {
					beifaxian = true;
				}
			}
		}
	}
	/// <summary>
	/// TCP server for one phone client, listening on port 8885 and keeping the client under key 0.
	/// Frames are a 4-byte length, a 4-byte type and the payload; type 0 carries image bytes and
	/// type 1 text commands. Accept runs on a callback thread and hands over through
	/// firstClientConnected, which Update consumes on the main thread.
	/// </summary>
	public class ServerForCamera:MonoBehaviour{
		private Socket serverSocket,serverRevSocket;
		private byte[] result;

		public GameObject serverBroadcast,targetPlane,GameManager;
		public float ctime,sendingInterval;
		public UnityEngine.UI.RawImage rimg;
		public bool needShowShutterBtn,realTimeSending;
		public UnityEngine.UI.InputField inputSendingInterval;
		private int nclientId,checkingTime;
		private bool _init,needSend;
		/// <summary>
		/// Only key 0 is used, so there is at most one client; the lock guards Add from the accept
		/// callback thread.
		/// </summary>
		private Dictionary<int, Socket> clients = new Dictionary<int, Socket>();
		public int maxSize =1024;
		public int myProt = 8885;
		public string host = "0.0.0.0";
		/// <summary>
		/// Raw received bytes; tryGetMsg removes complete frames from the front.
		/// </summary>
		public List<byte> que = new List<byte>();
		private Texture2D newTexture;
		public Texture2D texture;
		public bool clientConnected;
		private bool getTexture;
		private bool firstClientConnected,clientLost;
		/// <summary>
		/// Silence counter reset to -200 on each image, so 301 frames with no message after
		/// streaming began close the connection.
		/// </summary>
		int time1 = -200;
		/// <summary>
		/// The broadcast child is created active, so SvrBroadcast starts announcing as soon as it
		/// is added; GameObject.Find only sees active objects, so targetPlane must be active here.
		/// </summary>
		void Awake(){
			serverBroadcast = new GameObject ("broadcast");
			serverBroadcast.transform.parent = this.gameObject.transform;
			serverBroadcast.AddComponent<SvrBroadcast>();
			targetPlane = GameObject.Find ("targetPlane");
		}
		void Start () {
			initServer ();
		}
		public void initServer(){
			serverBroadcast.SetActive (true);
			// A 1x1 placeholder; LoadImage resizes it to each received image.
			texture = new Texture2D (1, 1);
			result = new byte[maxSize ];
			IPAddress adress = IPAddress.Parse (host);
			serverSocket = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			serverSocket.Bind (new IPEndPoint (adress, myProt));
			// Backlog of 10 pending connections; BeginAccept waits for the first one
			// asynchronously.
			serverSocket.Listen (10);
			serverSocket.BeginAccept (new AsyncCallback (Accept), serverSocket);
			UnityEngine.Debug.Log (string.Format ("启动监听{0}成功", serverSocket.LocalEndPoint.ToString ()));
		}
		void Update () {
			// Main-thread half of Accept: greets the client and starts polling.
			if (firstClientConnected) {
				firstClientConnected = false;
				sendAllClient (Encoding.Default.GetBytes ("ServerAccept"), 1);
				clientConnected = true;
			}
			if (clientConnected) {
				checkingTime += 1;
				tryRecv ();
				while (true) {
					Msg msg = tryGetMsg ();
					if (msg == null) {
						// Silence is counted only after streaming was requested and while the
						// client is not already marked lost.
						if (getTexture && !clientLost) {
							time1 += 1;
							print ("time1:   " + time1);
							if (time1 > 100) {
								Debug.Log ("disconnect!!!!   " + time1);
								clientLost = true;
								time1 = -200;
								CloseSocket ();
							}
						}
						break;
					}
					// Type 0 decodes the payload as an image into texture, which
					// SGGameManager4.Update copies into rgbMat.
					if (msg.types == 0) {
						time1 = -200;
						texture.LoadImage (msg.data);
					} else if (msg.types == 1) {
						String str = Encoding.Default.GetString (msg.data);
						print (Encoding.Default.GetString (msg.data));
						switch (str) {
						case "ClientReady":
							// Handled only while broadcasting, i.e. once per connection: stop
							// announcing, reply ServerReady, request the stream and set the
							// shutter button.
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
						// Sends targetPlane's image back as PNG with type 0; EncodeToPNG needs a
						// readable texture.
						case "GetTempletImg":
							print ("SendTargetImg!!!!");
							SendTargetImg ();
							break;
						// The client left cleanly: drop it, resume broadcasting and accept the
						// next one.
						case "clientClosed":
							print ("clientClosed!!!!");
							serverRevSocket.Close ();
							clients.Remove (0);
							clientConnected = false;
							serverBroadcast.SetActive (true);
							ServerReAccept ();
							break;
						// CloseSocket resumes broadcasting and accepting, so a paused client can
						// reconnect.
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
		}

		public void SendTargetImg(){
			Texture2D targetTex = targetPlane.GetComponent<MeshRenderer> ().material.mainTexture as Texture2D;
			print (targetTex.format);
			sendAllClient (targetTex.EncodeToPNG (),0);
		}
		/// <summary>
		/// Enables the silence timeout and asks the client to start sending images.
		/// </summary>
		public void GetTextureFromClient(){
			getTexture = true;
			sendAllClient (Encoding.Default.GetBytes ("get texture"), 1);
		}
		public void ShowShutterBtn(bool needShowShutterBtn){
			if (needShowShutterBtn) {
				sendAllClient (Encoding.Default.GetBytes ("show shutter button"), 1);
			}else {
				sendAllClient (Encoding.Default.GetBytes ("hide shutter button"), 1);				
			}
		}
		public void StopGetTextureFromClient(){
			getTexture = false;
			sendAllClient (Encoding.Default.GetBytes ("stop get texture"), 1);
		}
		/// <summary>
		/// Called from ColorFoundedFunc; clearing getTexture stops the silence timeout.
		/// </summary>
		public void ScanOver(){
			getTexture = false;
			sendAllClient(Encoding.Default.GetBytes("scan over"), 1);
		}
		void OnGUI(){
		}
		private void Accept(IAsyncResult iar)
		{
			Socket socket = (Socket)iar.AsyncState;
			Socket client;
			// EndAccept throws ObjectDisposedException once OnDestroy has closed the listener,
			// which ends the accept chain.
			try { client = socket.EndAccept (iar); } catch (ObjectDisposedException) { return; }
			if (client != null) {
				// Add throws if key 0 is still present, so a new accept must follow removal of the
				// old client.
				lock (clients) {
					clients.Add (0, client);
				}

				UnityEngine.Debug.Log ("a new client is come.");
				firstClientConnected = true;
				serverRevSocket = clients [0];
			}
		}
		/// <summary>
		/// Starts one more asynchronous accept; each call accepts a single connection.
		/// </summary>
		public void ServerReAccept(){
			serverSocket.BeginAccept (new AsyncCallback (Accept), serverSocket);

		}
		public void CheckClienStillOn(string str){
			sendAllClient (Encoding.Default.GetBytes (str), 1);
		}
		/// <summary>
		/// Drains everything currently readable into que without blocking; a receive error marks
		/// the client lost and closes it.
		/// </summary>
		private void tryRecv()
		{
			while(serverRevSocket.Available>0){
				try {
					int array = serverRevSocket.Receive (result); 
					for (int i = 0; i < array; i++) {
						que.Add (result [i]);
					}
				} catch (Exception e) {

					UnityEngine.Debug.LogException (e);
					clientLost = true;
					time1 = -200;
					CloseSocket ();
					break;
				}
			}
		}
		/// <summary>
		/// Parses one frame. Example: header length 1000 and type 0 waits until 1008 bytes are
		/// queued, returns bytes 8..1007 and removes all 1008. Nothing is read until more than the
		/// 8 header bytes are queued.
		/// </summary>
		public Msg tryGetMsg(){
			if (que.Count > 8) {
				byte[] lenByte = que.GetRange (0, 4).ToArray ();
				int len = BitConverter.ToInt32 (lenByte,0);
				byte[] typeByte = que.GetRange (4, 4).ToArray ();
				int types = BitConverter.ToInt32 (typeByte, 0);

				// Negative lengths or lengths over 16 MiB count as a broken stream and close the
				// connection.
				if (len < 0 || len > 16 * 1024 * 1024) {
					Debug.Log ("invalid message length: " + len);
					CloseSocket ();
					return null;
				}

				if (que.Count >= 8 + len) {
					Msg msg = new Msg ();
					msg.len = len;
					msg.types = types;
					msg.data = que.GetRange (8, len).ToArray ();
					que.RemoveRange (0, 8 + len);

					return msg;
				} 
			}return null;
		}
		public void sendAllClient(string msg ,int bytesType){
			// Iterates a copy because a failed send can call CloseSocket, which removes the client
			// from clients.
			foreach (KeyValuePair<int, Socket> item in new Dictionary<int, Socket>(clients)) {
				sendMsg (item.Key, Encoding.ASCII.GetBytes (msg),bytesType);
			}
		}
		public void sendAllClient(byte[] msg,int bytesType){
			foreach (KeyValuePair<int, Socket> item in new Dictionary<int, Socket>(clients)) {
				sendMsg (item.Key, msg , bytesType);
			}
		}
		/// <summary>
		/// 向指定客户端发送消息
		/// </summary>
		/// <param name="cid">客户端id</param>
		/// <param name="bs">字节</param>
		private void sendMsg(int cid , byte[] bs,int bytesType)
		{
			// Writes the same framing the client sends: length, type, then payload, each int via
			// BitConverter in the machine's byte order.
			Socket proxy = clients [cid];
			print ("myClientSocket.Connected:  "+proxy.Connected+" ,  Available: "+proxy.Available);

			try {
				proxy.Send (BitConverter.GetBytes (bs.Length));
				proxy.Send (BitConverter.GetBytes (bytesType));
				proxy.Send(bs);
			} catch (Exception e) {
				UnityEngine.Debug.LogException (e);
				// Only a disconnected socket is torn down; other send errors are just logged.
				if (!proxy.Connected) {
					clientLost = true;
					CloseSocket ();
					time1 =-200;
				}
			}
		}
		public void removeClient(int cid){
			lock (clients) { 
				clients.Remove(cid);
			}
		}
		/// <summary>
		/// Returns to the waiting state: shuts down and closes the client, removes key 0, resumes
		/// broadcasting and accepting, and clears que so leftover bytes cannot corrupt the next
		/// client's stream.
		/// </summary>
		public void CloseSocket(){
			print ("CloseSocket!!!");
			if (serverRevSocket == null) {
				return;
			}
			try {
				serverRevSocket.Shutdown (SocketShutdown.Both);
			} catch (Exception e) {
				UnityEngine.Debug.LogException (e);
			}

			serverRevSocket.Close ();
			clients.Remove (0);
			clientConnected = false;
			serverBroadcast.SetActive (true);
			ServerReAccept ();
			if (que.Count != 0) {
				que.Clear ();
			}
		}
		/// <summary>
		/// Pausing drops the client; on resume, a connection accepted but not yet greeted by Update
		/// is dropped and accepting restarts.
		/// </summary>
		void OnApplicationPause(bool pauseStatus){
			if (pauseStatus) {
				CloseSocket ();
			} else {
				if(firstClientConnected){
					firstClientConnected = false;
					serverRevSocket.Close ();
					clients.Remove (0);
					clientConnected = false;
					serverBroadcast.SetActive (true);
					ServerReAccept ();
				}
			}
		}
		void OnDestroy(){
			print ("OnDestroy!!!!!!!!!!");
			// Closing the listener ends any pending BeginAccept through the exception handled in
			// Accept.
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
	/// <summary>
	/// socket消息
	/// </summary>
	public class Msg {
		/// <summary>
		/// Payload length in bytes as read from the header.
		/// </summary>
		public int len;
		/// <summary>
		/// 0 for image bytes, 1 for text commands.
		/// </summary>
		public int types;
		public byte[] data;
		public Msg(){
			len = 0;
			types = 0;
			data = null;
		}
	}
	/// <summary>
	/// Announces this device over UDP on port 9050 every 2 s from a worker thread while enabled;
	/// ServerForCamera toggles it with SetActive and StopBroadcast.
	/// </summary>
	public class SvrBroadcast:MonoBehaviour{
		/// <summary>
		/// Static, so the socket, endpoint and payload are shared by all instances.
		/// </summary>
		private static Socket sock;
		private static IPEndPoint iep1;
		private static byte[] data;
		private Thread thread1;
		private Socket serverSocket;
		private bool startBroadcast;
		public string host = "0.0.0.0";
		void OnEnable(){
			sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			// The destination comes from the BroadcastAddress preference and defaults to the
			// limited broadcast address.
			iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);

			string hotsName =Dns.GetHostName();
			IPAddress[] ipAdrList = Dns.GetHostAddresses(hotsName);
			string myIpStr = string.Empty;
			// Uses the first non-loopback IPv4 address; if none is found, nothing is sent and no
			// thread starts.
			for (int i = 0; i < ipAdrList.Length; i++) {
				if (ipAdrList [i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback (ipAdrList [i])) {
					Debug.Log (ipAdrList [i].ToString ());
					myIpStr = ipAdrList [i].ToString ();
					break;
				}
			}
			if (myIpStr == string.Empty) {
				return;
			}
			string onlineDeviceName = SystemInfo.deviceModel;
			// The payload is the address, the literal "*DeviceName:*" and SystemInfo.deviceModel,
			// encoded with Encoding.Default.
			data = Encoding.Default.GetBytes(myIpStr+"*DeviceName:*"+onlineDeviceName);

			// Broadcast must be enabled on the socket before sending to a broadcast address.
			sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
			sock.SendTo(data, iep1);
			startBroadcast = true;
			thread1 = new Thread(BroadcastMessage);   
			thread1.Start();  
		}
		private void BroadcastMessage()
		{

			// Loops until StopBroadcast clears the flag, which is checked only once every 2 s.
			while(startBroadcast){
			sock.SendTo(data, iep1);
			Thread.Sleep(2000);
			Debug.Log("send!!!!!!");
			}
		}
		/// <summary>
		/// Called through SendMessage from ServerForCamera just before this object is deactivated.
		/// </summary>
		private void StopBroadcast()
		{
			startBroadcast = false;
			sock.Close ();
			Debug.Log ("StopBroadcast!!!!!!");
		}
		void Update(){

		}
		void OnApplicationPause(bool pauseStatus){
		}
		/// <summary>
		/// Aborts a thread that is still alive and closes the socket; after StopBroadcast the
		/// thread may still be sleeping, so it is aborted here too.
		/// </summary>
		void OnDisable(){
			if (thread1 != null && thread1.IsAlive == true)
			{
				thread1.Abort();
				sock.Close ();
				Debug.Log ("OnDisable!!!!!!");
			}
		}
	}
}
