/*
 * Runs one paper-craft game scene: each frame comes either from a local webcam component on Quad
 * or from a phone that streams images over TCP through ServerForCamera, and is stored in rgbMat.
 * While the target is not yet found, Update mirrors the frame, cuts it to 16:9, shrinks it to
 * 160x90 and checks it against a mask made from the t3 target image. When the "red" pattern holds
 * for more than 0.2 s, jdtModel's animator plays "found"; reaching its "over" state calls
 * ColorFoundedFunc, which starts the effects and the main model. When the model's animator enters
 * "youdong", Update adds GameControl, which runs a 60-second catch game with two xiaotou objects
 * and a ScoreMananger. Models, textures and clips load by coroutine from an AssetBundle or
 * Resources, and Update does nothing past key input until loadingOver is set. Shared objects move
 * between components by copying public fields that have the same name.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using OpenCVForUnity;
using UnityEngine.EventSystems;
using OpenCVForUnitySample;
using UnityEngine.SceneManagement;
using System.Text;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using LitJson;

/// <summary>
/// Top-level component of the scene; GameControl, ServerForCamera, Msg and SvrBroadcast are nested
/// inside it, and GameControl is added to this same GameObject at runtime.
/// </summary>
public class SGGameManager25 : MonoBehaviour
{
	/// <summary>
	/// Created in Start only when a local webcam is used; it stays null in phone-stream mode, and
	/// Update checks it before reading rgbaMat.
	/// </summary>
	public WebCamTextureToMatSample quadQTMat;
	/// <summary>
	/// Working frame for the current Update, overwritten from whichever source is active and then
	/// flipped in place.
	/// </summary>
	public Mat rgbMat;

	public AudioSource effectAS1, effectAS2, effectAS3, effectAS4, bgmAS;

	public GameObject quitImg, quitBtn, cancelBtn;
	public GameObject modelCamera, mcamPlane, bgPlane, previewPlane, mainCamera;
	public GameObject targetPlane;
	public GameObject Quad;
	public GameObject jdtModel, smkModel;
	public GameObject gameUI;
	public GameObject model, xtModel, bgModel;

	public GameObject effect1, effect2, effect3, effect4;

	// 摄像头
	public ServerForCamera camServer;
	public GameObject serverForCameraObj, broadCastObj;
	public bool openCamServer;

	/// <summary>
	/// Keys are the clip asset names ("try", "yidong", "xiahu", "greatending", ...), because the
	/// loaders add each clip under clip.name; GameControl and xiaotou look clips up by those same
	/// strings.
	/// </summary>
	public Dictionary<string, AudioClip> audioDict = new Dictionary<string, AudioClip>();
	public Material faceMaterial;
	public Texture2D[] targetImgTexture, huaTexture;
	public GameObject loadingImg, cameraLostImg;
	public JsonData aBURLJd;
	public bool abLocalDownload, resourceDownload;

	/// <summary>
	/// PlayerPrefs keys: the stored AssetBundle URL JSON, the lesson number, the camera-check flag
	/// that must read "true" for the local webcam path, and the flag set before returning to the
	/// level scene.
	/// </summary>
	private string ABJdOfStrStr ="ABJdOfStr";
	private string openedLessonNumStr="OpenedLessonNum";
	private string LeTVCameraCheckStr="IsLetvCameraFound";
	private string isGameBackToLevelStr = "IsGameBackToLevel";
	[HideInInspector]
	public AudioSource gameAS;

	private WWW resBundle;
	private Object resources, modelPreb;
	public Sprite objSprite;
	private int openedLessonNum;
	private int openedLevelNum;
	private Component gameObjectManagerComp;

	// opencv
	private Texture2D texture, previewTexture;
	private Color32[] colors;
	private Mat targetMat;
	/// <summary>
	/// foundedTagetColor ends target detection for good; loadingOver gates Update; setGameControl
	/// makes sure GameControl is added only once; faceDetect is set when the model reaches its
	/// "youdong" state.
	/// </summary>
	private bool foundedTagetColor, loadingOver, setGameControl, faceDetect;
	private CascadeClassifier cascade;
	private MatOfRect faces;
	private OpenCVForUnity.Rect[] faceRects;
	[HideInInspector]
	public Material hua1Material, hua2Material;
	/// <summary>
	/// Last seen animator state hashes, used to react only on a state change; they start at 1, so
	/// the first real state hash counts as a change.
	/// </summary>
	private int modelAniStateIndex = 1, jdtAniStateIndex = 1;
	private AnimatorStateInfo modelAniState, jdtAniState;
	private float faceFoundTime = 0f;
	/// <summary>
	/// Detection timer in seconds: it rises while the pattern is seen, falls at double speed while
	/// it is not, and is kept at 0 or above.
	/// </summary>
	private float foundedTime = 0.0f;



	void Awake ()
	{
		// Stops the device display from sleeping, since play relies on the camera rather than on
		// touch input.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}
	// Use this for initialization
	void Start ()
	{
		// Ten slots each, though only targetImgTexture[0] (t1), targetImgTexture[2] (t3) and
		// huaTexture[0..3] are filled by the loaders.
		huaTexture = new Texture2D[10];
		targetImgTexture = new Texture2D[10];
		audioDict = new Dictionary<string, AudioClip> ();
		// Lesson number used to build the Resources paths and the bundle key; with 25 the main
		// model path becomes "SGGame/25/model/hua_0929" and the bundle key "AB25".
		openedLessonNum = 25;
		// Must run before the next line: it copies same-named public fields from the GameObjMagSG
		// component, which can fill modelCamera and the other scene references, and it starts the
		// loading coroutines.
		GetGameObjectFromManager ();
		gameAS = modelCamera.GetComponent<AudioSource> ();
		cascade = new CascadeClassifier ();
		// The face cascade is loaded from the streaming assets path; a failed load is only logged
		// and play goes on.
		cascade.load (Utils.getFilePath ("lbpcascade_frontalface.xml", false));
		rgbMat = new Mat ();

		if (cascade.empty ()) {
			Debug.LogError ("cascade file is not loaded.Please copy from “OpenCVForUnity/StreamingAssets/” to “Assets/StreamingAssets/” folder. ");
		}
		// Uses the local webcam only when a device exists and the stored camera-check flag is
		// exactly "true"; in any other case a TCP server is started so a phone can supply frames.
		if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString (LeTVCameraCheckStr) != "true") {
			initServerCamera ();
			print ("camera not found !!!");

		} else {
			quadQTMat = (WebCamTextureToMatSample)Quad.AddComponent<WebCamTextureToMatSample> ();
			print ("camera found !!!");
		}
		targetPlane.GetComponent<MeshRenderer> ().material.mainTextureScale = new Vector2 (1, 1);
	}

	void Update ()
	{
		// Key input is handled every frame, even during loading, so Escape keeps working.
		InputDetect ();
		if (!loadingOver)
			return;
		// Runs once, the first frame after the model animator has entered "youdong": plays the
		// "try" clip, adds the GameControl component that runs the game, and starts the looping
		// background music.
		if (!setGameControl && faceDetect) {
			setGameControl = true;
			gameAS.clip = audioDict ["try"];
			gameAS.Play ();
			this.gameObject.AddComponent<GameControl> ();
			bgmAS.loop = true;
			bgmAS.Play ();
		}
		// Proceeds only when some frame source exists; if neither does, the detection block is
		// skipped and only the model animation check runs.
		if ((((quadQTMat != null) && (quadQTMat.rgbaMat != null)) || ((camServer != null) && (camServer.texture != null)))) {
			if ((camServer != null) && camServer.clientConnected) {
				// Converts the streamed texture into a 4-channel Mat at the texture's own size,
				// copies it into rgbMat and releases the temporary Mat.
				Mat tempMat = new Mat (camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
				Utils.texture2DToMat (camServer.texture, tempMat);
				tempMat.copyTo (rgbMat);
				tempMat.release ();
				// On the first frame after the stream comes back, hides the "camera lost" image,
				// sets the orthographic size to 180 and, if Quad has no texture yet, shows the
				// stream on Quad.
				if (cameraLostImg.activeSelf) {
					cameraLostImg.SetActive (false);
					mainCamera.GetComponent<Camera> ().orthographicSize = 180f;
					if (Quad.GetComponent<MeshRenderer> ().material.mainTexture == null) {
						Quad.GetComponent<MeshRenderer> ().material.mainTexture = camServer.texture;
						// A negative x texture scale mirrors both planes so that they match the
						// horizontally flipped frame used for detection.
						targetPlane.GetComponent<MeshRenderer> ().material.mainTextureScale = new Vector2 (-1, 1);
						Quad.GetComponent<MeshRenderer> ().material.mainTextureScale = new Vector2 (-1, 1);
					}
				}
			} else if (WebCamTexture.devices.Length != 0 && PlayerPrefs.GetString (LeTVCameraCheckStr) == "true") {
				quadQTMat.rgbaMat.copyTo (rgbMat);
			} else {
				// Phone mode without a connected client: shows the "camera lost" image and
				// returns, which skips detection and the model animation check for this frame.
				if (!cameraLostImg.activeSelf) {
					cameraLostImg.SetActive (true);
				}
				return;
			}
			// Flip code 1 mirrors the frame around the vertical axis, so the picture acts like a
			// mirror.
			Core.flip (rgbMat, rgbMat, 1);

			// initialize
			if (colors == null) {
				// Waits for a real frame, because ServerForCamera starts with a 1x1 placeholder
				// texture; frames narrower than 160 pixels never set up the buffers.
				if (rgbMat.width () < 160) {
					return;
				}
				// The pixel buffer and both textures take the frame size; DetectColor scales its
				// images back up to this size before writing into them with this shared buffer.
				colors = new Color32[rgbMat.width () * rgbMat.height ()];
				texture = new Texture2D (rgbMat.width (), rgbMat.height (), TextureFormat.RGBA32, false);
				previewTexture = new Texture2D (rgbMat.width (), rgbMat.height (), TextureFormat.RGBA32, false);
				mcamPlane.GetComponent<Renderer> ().material.mainTexture = texture;
				previewPlane.GetComponent<Renderer> ().material.mainTexture = previewTexture;
				print (Quad.transform.lossyScale);
				// Unity's Plane mesh spans 10 units and a Quad spans 1, so dividing by 10 lets the
				// target plane cover the Quad.
				targetPlane.transform.localScale = new Vector3 (Quad.transform.localScale.x / 10f, 1f, Quad.transform.localScale.y / 10f);
				// Builds the 160x90 mask once; t3 has been loaded by now because Update returns
				// early until loadingOver is set.
				SetTargetRect ();
			}

			if (!foundedTagetColor) {
				float fRat = rgbMat.width () / (float)rgbMat.height ();
				Mat tempMat;
				// A width-to-height ratio from 1.3 to 1.4 (for example 4:3) is cut to a centred
				// 16:9 band: with 640x480 the band height is 0.5625*640 = 360, tempY = (480-360)/2
				// = 60, giving Rect(0, 60, 640, 360).
				if (fRat <= 1.4 && fRat >= 1.3) {
					int tempY = (int)(rgbMat.height () - 0.5625f * rgbMat.width ()) / 2;
					OpenCVForUnity.Rect rect = new OpenCVForUnity.Rect (0, tempY, rgbMat.width (), (int)(0.5625f * rgbMat.width ()));
					tempMat = new Mat (rgbMat, rect);
					// Every frame is shrunk to 160x90 so its size matches targetMat, which
					// ColorTrack and DetectColor use as a copy mask.
					Imgproc.resize (tempMat, tempMat, new Size (160, 90));
				} else {
					tempMat = new Mat ();
					Imgproc.resize (rgbMat, tempMat, new Size (160, 90));
				}
				if (DetectColor (tempMat, "red")) {
					// Hysteresis: at 60 fps (dt of about 0.0167) about 13 matching frames push the
					// timer past 0.2 and set "found"; the timer then stops growing, and about 7
					// missed frames at 2*dt bring it back to 0 and clear "found".
					if (foundedTime <= 0.2f) {
						foundedTime += Time.deltaTime;
					}
					print ("found!!!!!!" + foundedTime);
					if (foundedTime > 0.2f) {
						jdtModel.GetComponent<Animator> ().SetBool ("found", true);
						if (!jdtModel.GetComponent<AudioSource> ().isPlaying) {					
							jdtModel.GetComponent<AudioSource> ().Play ();
						}
					}
				} else {
					// While the timer falls but is still above 0, "found" stays true and the audio
					// keeps playing, so a few missed frames do not reset progress.
					foundedTime -= Time.deltaTime * 2;
					if (foundedTime <= 0f) {
						foundedTime = 0f;
						jdtModel.GetComponent<Animator> ().SetBool ("found", false);
						if (jdtModel.GetComponent<AudioSource> ().isPlaying) {
							jdtModel.GetComponent<AudioSource> ().Stop ();
						}
					}
				}
				// Watches jdtModel's animator only while detection is active; its "over" state
				// ends detection through ColorFoundedFunc.
				jdtModelAnimationContorl ();
			}
		}
		modelAnimationContorl ();
	}

	/// <summary>
	/// Phone-camera setup: if the camera-lost image has a child named "noticeText_tongping" it is
	/// shown, otherwise a notice Text is built at runtime; then a ServerForCamera object is
	/// created, which begins listening in its own Start.
	/// </summary>
	void initServerCamera ()
	{
		if (cameraLostImg.transform.Find ("noticeText_tongping") != null) {
			cameraLostImg.transform.Find ("noticeText_tongping").gameObject.SetActive (true);
		} else {
			GameObject noticeTextObj = new GameObject ("noticeText");
			Text noticeText = noticeTextObj.AddComponent<Text> ();
			// Takes the font from the first Text under the camera-lost image, inactive ones
			// included, so the new notice looks like the existing UI.
			noticeText.font = cameraLostImg.GetComponentsInChildren<Text> (true) [0].font;
			noticeText.fontSize = 15;
			noticeText.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
			noticeText.transform.parent = cameraLostImg.transform;
			noticeTextObj.GetComponent<RectTransform> ().anchoredPosition3D = new Vector3 (-60f, -140f, 0f);
			noticeTextObj.GetComponent<RectTransform> ().sizeDelta = new Vector2 (317, 75);
			noticeTextObj.transform.localScale = new Vector3 (1, 1, 1);
		}

		serverForCameraObj = new GameObject ("ServerForCamera");
		camServer = serverForCameraObj.AddComponent<ServerForCamera> ();
	}

	void InputDetect ()
	{
		if (Input.GetKeyUp (KeyCode.Escape)) {
			if (loadingImg.activeSelf)
				return;
			// Escape is ignored while loading or while the win screen is up; with the camera-lost
			// image showing, it quits to the level scene right away.
			if (gameUI.transform.Find ("winImg").gameObject.activeSelf)
				return;
			if (cameraLostImg.activeSelf) {
				quitBtnEneter ();
				return;
			}
			// Otherwise Escape toggles the quit dialog and, on opening, selects the cancel button
			// so the confirm keys press cancel by default.
			if (quitImg.activeSelf) {
				quitImg.SetActive (false);
			} else {
				quitImg.SetActive (true);
				EventSystem.current.SetSelectedGameObject (cancelBtn);
			}
		}
		// Key code 10, A and L all act as "confirm" and invoke onClick on the selected UI object's
		// Button.
		if (Input.GetKeyUp ((KeyCode)10) || Input.GetKeyUp (KeyCode.A) || Input.GetKeyUp (KeyCode.L)) {			
			if (EventSystem.current.currentSelectedGameObject != null) {
				EventSystem.current.currentSelectedGameObject.GetComponent<Button> ().onClick.Invoke ();
			}
		}
	}

	/// <summary>
	/// Builds targetMat, the 160x90 mask where the target image t3 is transparent.
	/// </summary>
	public void SetTargetRect ()
	{
		Mat tempMat = new Mat (targetImgTexture [2].height, targetImgTexture [2].width, CvType.CV_8UC4);
		Utils.texture2DToMat (targetImgTexture [2], tempMat);

		List<Mat> listdata = new List<Mat> ();
		// Splits the RGBA texture into channels and keeps the alpha channel (index 3).
		Core.split (tempMat, listdata);
		targetMat = listdata [3];
		// BINARY_INV with threshold 8: alpha 8 or less becomes 255 and anything above becomes 0,
		// so the mask is white only in the see-through parts of t3.
		Imgproc.threshold (targetMat, targetMat, 8, 255, Imgproc.THRESH_BINARY_INV);

		float fRat = targetMat.width () / (float)targetMat.height ();
		Mat tempMat1;
		// Same 16:9 crop as the camera frames, so mask and frame line up after both are resized to
		// 160x90.
		if (fRat <= 1.4 && fRat >= 1.3) {
			int tempY = (int)(targetMat.height () - 0.5625f * targetMat.width ()) / 2;
			OpenCVForUnity.Rect rect = new OpenCVForUnity.Rect (0, tempY, targetMat.width (), (int)(0.5625f * targetMat.width ()));
			print (tempY + "  , " + (1280f / 720f) + "  ,  " + targetMat.width () + " , " + targetMat.height () + "  ,  " + rect);
			tempMat1 = new Mat (targetMat, rect);
		} else {
			tempMat1 = targetMat;
		}
		targetMat = tempMat1;
		Imgproc.resize (targetMat, targetMat, new Size (160, 90));
	}

	/// <summary>
	/// Returns true when the masked result forms exactly one outer region with at least one hole in
	/// it; it also writes the colour mask and the masked preview into the on-screen textures as a
	/// side effect.
	/// </summary>
	public bool DetectColor (Mat srcMat, string trackColor)
	{
		bool needCtrlV = false;
		Mat hsvMat = ColorTrack (srcMat, trackColor);		
		Mat extractedMat = new Mat ();
		// Keeps the colour result only inside the transparent area of t3; everything outside the
		// mask becomes 0.
		hsvMat.copyTo (extractedMat, targetMat);
		Mat extractedMat1 = new Mat ();
		// The copy keeps the 160x90 version, because extractedMat is enlarged for the preview
		// before its own contour search.
		extractedMat.copyTo (extractedMat1);

		// Both images are scaled up to the frame-sized textures; the shared colors buffer has
		// exactly width*height entries for that size.
		Imgproc.resize (hsvMat, hsvMat, new Size (texture.width, texture.height));
		Utils.matToTexture2D (hsvMat, texture, colors);

		Imgproc.resize (extractedMat, extractedMat, new Size (previewTexture.width, previewTexture.height));
		Utils.matToTexture2D (extractedMat, previewTexture, colors);
		List<MatOfPoint> contours = new List<MatOfPoint> ();
		Mat hierarchy = new Mat ();
		// RETR_CCOMP returns outer boundaries and holes, while the RETR_EXTERNAL search on the
		// copy counts outer boundaries only.
		Imgproc.findContours (extractedMat, contours, hierarchy, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);

		List<MatOfPoint> contours1 = new List<MatOfPoint> ();
		Mat hierarchy1 = new Mat ();
		Imgproc.findContours (extractedMat1, contours1, hierarchy1, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

		// For example, one white region with one enclosed hole gives 2 CCOMP contours and 1
		// external contour, so it passes; two separate regions give 2 external contours and fail.
		if ((contours.Count > 1) && (contours1.Count == 1)) {
			needCtrlV = true;
		}
		return needCtrlV;
	}

	/// <summary>
	/// Plain colour mask: resize to setResize, convert BGR to HSV, keep pixels inside [minScalar,
	/// maxScalar], then close, erode, dilate and close again. The result is not inverted, unlike
	/// the string overload.
	/// </summary>
	public Mat ColorTrack (Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar)
	{
		Mat resizeMat = new Mat ();
		Mat hsvMat = new Mat ();
		Mat toHsvMat = new Mat ();
		Mat valGaussMat = new Mat ();

		Imgproc.resize (srcMat, resizeMat, setResize);
		Imgproc.cvtColor (resizeMat, toHsvMat, Imgproc.COLOR_BGR2HSV);
		Core.inRange (toHsvMat, minScalar, maxScalar, valGaussMat);

		Mat morSpot = new Mat ();
		Mat morGrow = new Mat ();
		Mat morShrink = new Mat ();
		morSpot = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (7, 7));
		morGrow = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (14, 14));
		morShrink = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (6, 6));
		// Closing with 7x7 fills small gaps, the 6x6 erode removes specks, and the 14x14 dilate
		// grows what is left, so the result is slightly larger than the raw match.
		Imgproc.morphologyEx (valGaussMat, valGaussMat, Imgproc.MORPH_CLOSE, morSpot);
		Imgproc.erode (valGaussMat, valGaussMat, morShrink);
		Imgproc.dilate (valGaussMat, valGaussMat, morGrow);
		Imgproc.morphologyEx (valGaussMat, valGaussMat, Imgproc.MORPH_CLOSE, morSpot);
		return valGaussMat;
	}

	/// <summary>
	/// Colour mask for a named colour on a 160x90 frame: pixels outside targetMat are cleared
	/// first, then an HSV range is applied and the morphology cleanup runs; any unknown name uses
	/// the "blue" range.
	/// </summary>
	public Mat ColorTrack (Mat srcMat, string trackColor)
	{
		Mat tempImg = new Mat ();
		// Masking with targetMat needs srcMat and targetMat to be the same size, which is why
		// frames are cut to 160x90 before this call.
		srcMat.copyTo (tempImg, targetMat);
		Mat resizeMat = tempImg;
		Mat hsvMat = new Mat ();
		Mat toHsvMat = new Mat ();
		Mat valGaussMat = new Mat ();
		// Hue values are on OpenCV's 0–180 scale for 8-bit images; "orange" and "red" convert with
		// BGR2HSV while the others use RGB2HSV, so each range applies to the hue as that
		// conversion computes it.
		if (trackColor == "blue") {
			Imgproc.cvtColor (resizeMat, toHsvMat, Imgproc.COLOR_RGB2HSV);
			Core.inRange (toHsvMat, new Scalar (100, 72, 165), new Scalar (122, 255, 255), valGaussMat);
		} else if (trackColor == "orange") {
			Imgproc.cvtColor (resizeMat, toHsvMat, Imgproc.COLOR_BGR2HSV);
			Core.inRange (toHsvMat, new Scalar (49, 115, 164), new Scalar (117, 255, 255), valGaussMat);
		} else if (trackColor == "yellow") {
			Imgproc.cvtColor (resizeMat, toHsvMat, Imgproc.COLOR_RGB2HSV);
			Core.inRange (toHsvMat, new Scalar (20, 55.78f, 239), new Scalar (60, 171.89f, 255), valGaussMat);
		} else if (trackColor == "red") {
			Imgproc.cvtColor (resizeMat, toHsvMat, Imgproc.COLOR_BGR2HSV);
			Core.inRange (toHsvMat, new Scalar (115, 98, 0), new Scalar (141, 255, 255), valGaussMat);
		} else {
			Imgproc.cvtColor (resizeMat, toHsvMat, Imgproc.COLOR_RGB2HSV);
			Core.inRange (toHsvMat, new Scalar (100, 72, 165), new Scalar (122, 255, 255), valGaussMat);
		}
		Mat morSpot = new Mat ();
		Mat morGrow = new Mat ();
		Mat morShrink = new Mat ();
		morSpot = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (7, 7));
		morGrow = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (14, 14));
		morShrink = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (7, 7));
		Imgproc.morphologyEx (valGaussMat, valGaussMat, Imgproc.MORPH_CLOSE, morSpot);
		Imgproc.erode (valGaussMat, valGaussMat, morShrink);
		Imgproc.dilate (valGaussMat, valGaussMat, morGrow);
		Imgproc.morphologyEx (valGaussMat, valGaussMat, Imgproc.MORPH_CLOSE, morSpot);
		// Inverts the mask: matched pixels become 0 and the rest 255, so in DetectColor the colour
		// shows up as holes in the white region.
		Imgproc.threshold (valGaussMat, valGaussMat, 0, 255, Imgproc.THRESH_BINARY_INV);
		return valGaussMat;
	}

	/// <summary>
	/// Runs an external-contour search on a copy of src, fills the caller's list, and returns the
	/// index and area of the largest contour; with no contours both outputs are 0.
	/// </summary>
	public void FindMaxContours (Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea)
	{
		double tempArea = 0;
		double maxTempArea = 0;
		Mat hierarchy = new Mat ();
		Mat findContourMat = new Mat ();
		src.copyTo (findContourMat);
		int maxColorIndex = 0;
		Imgproc.findContours (findContourMat, contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);
		if (contours.Count > 0) {
			float[] radius = new float[1];
			Point center = new Point ();
			List<MatOfPoint2f> contours_poly = new List<MatOfPoint2f> ();

			for (int i = 0; i < contours.Count; i++) {
				MatOfPoint2f contours_poly_temp = new MatOfPoint2f (contours [i].toArray ());
				contours_poly.Add (contours_poly_temp);
				tempArea = Imgproc.contourArea (contours [i]);
				// A strict comparison keeps the first contour when several have the same largest
				// area.
				if (tempArea > maxTempArea) {
					maxTempArea = tempArea;
					maxColorIndex = i;
				}
			}
		}
		maxArea = maxTempArea;
		maxIndex = maxColorIndex;
	}

	public void PlayModelAnimation ()
	{

	}

	/// <summary>
	/// Ends target detection: tells a connected phone to stop sending frames, hides the target
	/// plane and schedules the reveal effects.
	/// </summary>
	public void ColorFoundedFunc ()
	{
		if (camServer != null) {
			camServer.ScanOver ();
		}
		foundedTagetColor = true;
		targetPlane.SetActive (false);
		// All delays count from this call and the coroutines run on their own: effect1 and
		// modelCamera at once, model at 1 s, effect2 at 3.8 s, effect2 off again at 27 s, effect4
		// at 28 s.
		StartCoroutine (WaitForSetActive (effect1, true, 0f));
		StartCoroutine (WaitForSetActive (effect2, true, 3.8f));
		StartCoroutine (WaitForSetActive (effect4, true, 28f));		
		StartCoroutine (WaitForSetActive (effect2, false, 27f));
		StartCoroutine (WaitForSetActive (modelCamera, true, 0f));
		StartCoroutine (WaitForSetActive (model, true, 1.0f));
		print ("ColorFoundedFunc !!!!!!!!!");
	}

	IEnumerator WaitForPlayAS (AudioSource audioSource, float second)
	{
		yield return new WaitForSeconds (second);
		audioSource.Play ();
	}

	IEnumerator WaitForSetActive (GameObject go, bool act, float second)
	{
		yield return new WaitForSeconds (second);
		go.SetActive (act);
	}

	/// <summary>
	/// Called every Update once loading is done; it acts only when the model's state hash changes,
	/// and entering "youdong" sets faceDetect, which makes Update add GameControl.
	/// </summary>
	public void modelAnimationContorl ()
	{
		modelAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);
		if (modelAniStateIndex == modelAniState.fullPathHash)
			return;
		if (modelAniState.IsName ("youdong")) {
			faceDetect = true;
		}
		modelAniStateIndex = modelAniState.fullPathHash;
	}

	/// <summary>
	/// Only called while detection is active; entering "over" calls ColorFoundedFunc exactly once,
	/// because that sets foundedTagetColor and detection stops.
	/// </summary>
	public void jdtModelAnimationContorl ()
	{
		jdtAniState = jdtModel.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);
		if (jdtAniStateIndex == jdtAniState.fullPathHash)
			return;
		if (jdtAniState.IsName ("over")) {
			ColorFoundedFunc ();
		}
		jdtAniStateIndex = jdtAniState.fullPathHash;
	}

	// button function
	public void SetBtnFunc ()
	{
		// Called at the end of whichever loader ran, including the AssetBundle error path, so the
		// quit dialog still works after a failed download.
		quitBtn.GetComponent<Button> ().onClick.AddListener (quitBtnEneter);
		cancelBtn.GetComponent<Button> ().onClick.AddListener (cancelBtnEneter);
	}

	public void quitBtnEneter ()
	{
		// Leaves the scene through UnloadResources; ScoreMananger's quit button reaches this
		// method by SendMessage.
		StartCoroutine (UnloadResources ());
	}

	public void againBtnEneter ()
	{
		print ("play again !!!!!");
	}

	public void backBtnEneter ()
	{
		quitImg.SetActive (true);
	}

	public void cancelBtnEneter ()
	{
		quitImg.SetActive (false);
	}

	/// <summary>
	/// Unloads the model bundle (false keeps the objects already made from it), frees unused
	/// assets, sets the "back to level" flag to "true" and loads the "LevelSG" scene.
	/// </summary>
	IEnumerator UnloadResources ()
	{
		if ((resBundle != null) && (resBundle.assetBundle != null)) {
			resBundle.assetBundle.Unload (false);
			yield return null;
		}
		resources = null;
		Resources.UnloadUnusedAssets ();
		yield return null;
		// The flag is written before the scene change so the next scene can read it.
		PlayerPrefs.SetString (isGameBackToLevelStr, "true");
		SceneManager.LoadScene ("LevelSG");
	}

	// catch gameobject from gamemanager
	private void GetGameObjectFromManager ()
	{
		// Takes the last component on this GameObject whose type name is exactly "GameObjMagSG";
		// the loop below uses it, so that component must be present.
		foreach (Component com in GetComponents<Component>()) {
			if (com.GetType ().Name == "GameObjMagSG") {
				gameObjectManagerComp = com;
			}
		}
		// Copies each public field whose name is the same in both types; a field named
		// ResDownLoadPath or ddGuideModelPath is copied only when its string form is not empty, so
		// an empty value there does not overwrite this component's own.
		foreach (System.Reflection.FieldInfo fi1 in gameObjectManagerComp.GetType().GetFields()) {
			foreach (System.Reflection.FieldInfo fi2 in this.GetType().GetFields()) {
				if (fi1.Name == fi2.Name) {
					if ((fi1.Name == "ResDownLoadPath") || (fi1.Name == "ddGuideModelPath")) {
						if (fi1.GetValue (gameObjectManagerComp).ToString () != string.Empty) {
							fi2.SetValue (this, fi1.GetValue (gameObjectManagerComp));
						}
					} else {
						fi2.SetValue (this, fi1.GetValue (gameObjectManagerComp));
					}
				}
			}
		}
		// resourceDownload selects Resources over the AssetBundle. Each StartCoroutine runs at
		// once up to its first yield, so the bundle loader has read aBURLJd before the UI loader
		// needs it.
		if (!resourceDownload) {
			StartCoroutine (LoadingModelFromAssetBundle ());
		} else {
			StartCoroutine (LoadingModelFromResource ());
		}
		// load gameUI
		StartCoroutine (LoadingGameUIPrefab ());
	}

	IEnumerator LoadingGameUIPrefab ()
	{
		// Waits one frame before reading aBURLJd, so the model loader has already parsed it from
		// PlayerPrefs.
		yield return null;
		// loading gameUI
		if (!resourceDownload) {
			// The bundle URL comes from the JSON entry GAMESG.GAMEUI; abLocalDownload replaces it
			// with a file path under the project's ABs/AndroidBundle folder.
			string ResDownLoadPath = ((JsonData)aBURLJd ["GAMESG"] ["GAMEUI"]).ToString ();			
			if (abLocalDownload) {
				ResDownLoadPath = "file://" + Application.dataPath + "/ABs/" + "AndroidBundle/" + "sggameui"; // PC模式
			}
			// Version 1 is passed to the cache, so a cached copy is reused whenever one is
			// present.
			WWW gameuiBundle = WWW.LoadFromCacheOrDownload (ResDownLoadPath, 1); 	
			yield return gameuiBundle;
			// On a download error it waits until the model bundle request is done, then leaves the
			// scene through quitBtnEneter.
			if (gameuiBundle.error != null) {

				Debug.Log ("gameuiBundle 加载 出错  !!!!!");
				while (!resBundle.isDone) yield return null;
				quitBtnEneter ();
				yield break;
			}
			// Instantiates the "gameUI" prefab inactive; it stays hidden until GameControl adds
			// ScoreMananger and turns it on.
			AssetBundleRequest modelPrebReq = gameuiBundle.assetBundle.LoadAssetAsync ("gameUI", typeof(GameObject));
			yield return modelPrebReq;
			Object modelPreb = modelPrebReq.asset;
			gameUI = Instantiate (modelPreb) as GameObject;
			gameUI.SetActive (false);
			yield return null;
			modelPreb = null;
			// Makes it a sibling of the quit dialog under the same canvas parent, then resets its
			// local position and scale to 0 and 1.
			gameUI.transform.parent = quitImg.transform.parent;
			gameUI.transform.localPosition = new Vector3 (0, 0, 0);
			gameUI.transform.localScale = new Vector3 (1, 1, 1);

			// Unloading with false frees the bundle data but keeps the gameUI object just created.
			gameuiBundle.assetBundle.Unload (false);
		} else {
			modelPreb = Resources.Load ("SGGame/GameUI/gameUI", typeof(GameObject));
			gameUI = Instantiate (modelPreb) as GameObject;
			gameUI.SetActive (false);
			yield return null;
			modelPreb = null;
			gameUI.transform.parent = quitImg.transform.parent;
			gameUI.transform.localPosition = new Vector3 (0, 0, 0);
			gameUI.transform.localScale = new Vector3 (1, 1, 1);
		}
	}

	/// <summary>
	/// Loads every asset for lesson openedLessonNum from Resources, yielding a frame between steps;
	/// loadingOver is set only after the last one, which is what lets Update start detection.
	/// </summary>
	IEnumerator LoadingModelFromResource ()
	{
		//loading model
		modelPreb = Resources.Load ("SGGame/" + openedLessonNum + "/model/hua_0929", typeof(GameObject));
		// The main model goes under modelCamera, inactive, and ColorFoundedFunc shows it later.
		model = Instantiate (modelPreb) as GameObject;
		model.SetActive (false);
		yield return null;
		modelPreb = null;
		model.transform.parent = modelCamera.transform;
		model.transform.localPosition = new Vector3 (0, -0.18f, 1.857f);
		// Reads the starting animator state once; the value is only stored here.
		modelAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);

		modelPreb = Resources.Load ("SGGame/" + openedLessonNum + "/model/hua_x", typeof(GameObject));
		xtModel = Instantiate (modelPreb) as GameObject;
		xtModel.SetActive (false);
		yield return null;
		modelPreb = null;
		xtModel.transform.parent = modelCamera.transform;
		xtModel.transform.localPosition = new Vector3 (-0.352f, 0.50f, 1.78f);

		// bgModel is a copy of the thief model; GameControl later places it, scales it and turns
		// it on.
		bgModel = Instantiate (xtModel);
		bgModel.SetActive (false);
		yield return null;
		modelPreb = null;
		bgModel.transform.parent = modelCamera.transform;

		//target
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/t1", typeof(Texture2D));
		yield return null;
		// t1 goes to slot 0 and is shown on the target plane; t3 goes to slot 2 and becomes the
		// detection mask.
		targetImgTexture [0] = resources as Texture2D;
		resources = null;
		yield return null;

		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/objImg", typeof(Sprite));
		yield return null;
		objSprite = resources as Sprite;
		resources = null;
		yield return null;

		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/hua1_1", typeof(Texture2D));
		yield return null;
		Texture2D tempT0 = resources as Texture2D;
		huaTexture [0] = tempT0;
		resources = null;
		yield return null;
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/hua1_2", typeof(Texture2D));
		yield return null;
		Texture2D tempT1 = resources as Texture2D;
		huaTexture [1] = tempT1;
		resources = null;
		yield return null;
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/hua1_3", typeof(Texture2D));
		yield return null;
		Texture2D tempT2 = resources as Texture2D;
		huaTexture [2] = tempT2;
		resources = null;
		yield return null;
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/hua1_4", typeof(Texture2D));
		yield return null;
		Texture2D tempT3 = resources as Texture2D;
		huaTexture [3] = tempT3;
		resources = null;
		yield return null;
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Material/hua1_1", typeof(Material));
		yield return null;
		hua1Material = resources as Material;
		// hua2Material is a new material on the same shader, so the two thieves can show different
		// textures at the same time.
		hua2Material = new Material (hua1Material.shader);
		resources = null;
		yield return null;

		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/t3", typeof(Texture2D));
		yield return null;
		targetImgTexture [2] = resources as Texture2D;
		resources = null;
		yield return null;
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/zhichulai", typeof(AudioClip));
		yield return null;
		AudioClip audio1 = resources as AudioClip;
		resources = null;
		yield return null;
		// Each clip is stored under its asset name; a second clip with the same name would make
		// Dictionary.Add throw and stop the coroutine before loadingOver is set.
		audioDict.Add (audio1.name, audio1);
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/greatending", typeof(AudioClip));
		yield return null;
		AudioClip audio3 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add (audio3.name, audio3);
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/xiahu", typeof(AudioClip));
		yield return null;
		AudioClip audio4 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add (audio4.name, audio4);
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/yidong", typeof(AudioClip));
		yield return null;
		AudioClip audio5 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add (audio5.name, audio5);
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/bgm", typeof(AudioClip));
		yield return null;
		AudioClip audio6 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add (audio6.name, audio6);
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/try", typeof(AudioClip));
		yield return null;
		AudioClip audio7 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add (audio7.name, audio7);
		// The background track and the first game clip are set here, and Update plays them later.
		bgmAS.clip = audioDict [audio6.name];
		gameAS.clip = audioDict [audio1.name];

		// btn

		SetBtnFunc ();
		// Set before the target texture and loading image change, which opens the rest of Update
		// from the next frame.
		loadingOver = true;
		targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = targetImgTexture [0];
		loadingImg.SetActive (false);
	}

	/// <summary>
	/// Same asset set as LoadingModelFromResource, but taken from a downloaded AssetBundle whose
	/// URL is stored in PlayerPrefs as JSON.
	/// </summary>
	IEnumerator LoadingModelFromAssetBundle ()
	{
		if (aBURLJd == null) {
			// Parses the stored JSON only if the field copy from GameObjMagSG did not already
			// supply it.
			aBURLJd = JsonMapper.ToObject (PlayerPrefs.GetString (ABJdOfStrStr));
		}

		print ("openedLessonNum:  " + openedLessonNum);

		// Example: with openedLessonNum 25 the URL is read from GAMESG.AB25, and the local path
		// ends in "sggame25ab".
		string ResDownLoadPath = ((JsonData)aBURLJd ["GAMESG"] ["AB" + openedLessonNum]).ToString ();
		if (abLocalDownload) {
			ResDownLoadPath = "file://" + Application.dataPath + "/ABs/" + "AndroidBundle/" + "sggame" + openedLessonNum + "ab";			
		}
		resBundle = WWW.LoadFromCacheOrDownload (ResDownLoadPath, 1); 	
		yield return resBundle;
		// On error the buttons are set up and the loading image is hidden, but loadingOver stays
		// false, so Update never goes past key input.
		if (resBundle.error != null) {

			Debug.Log ("ab 加载 出错  !!!!!");
			SetBtnFunc ();
			loadingImg.SetActive (false);
			yield break;
		}
		if (resBundle.isDone) {			
			AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync ("hua_0929", typeof(GameObject));
			yield return modelPrebReq;
			modelPreb = modelPrebReq.asset;
			model = Instantiate (modelPreb) as GameObject;
			model.SetActive (false);
			yield return null;
			modelPreb = null;
			model.transform.parent = modelCamera.transform;
			model.transform.localPosition = new Vector3 (0, -0.18f, 1.857f);
			modelAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);

			//xtModel
			modelPrebReq = resBundle.assetBundle.LoadAssetAsync ("hua_x", typeof(GameObject));
			yield return modelPrebReq;
			modelPreb = modelPrebReq.asset;
			xtModel = Instantiate (modelPreb) as GameObject;
			xtModel.transform.parent = modelCamera.transform;
			xtModel.transform.localPosition = new Vector3 (-0.352f, 0.50f, 1.78f);

			// bgModel is copied from the xtModel instance itself, so it starts with xtModel's
			// current transform.
			bgModel = Instantiate (xtModel);
			bgModel.SetActive (false);
			yield return null;
			modelPreb = null;
			bgModel.transform.parent = modelCamera.transform;

			resources = resBundle.assetBundle.LoadAsset ("hua1_1", typeof(Texture2D));
			yield return null;
			Texture2D tempT0 = resources as Texture2D;
			huaTexture [0] = tempT0;
			resources = null;
			yield return null;

			resources = resBundle.assetBundle.LoadAsset ("hua1_2", typeof(Texture2D));
			yield return null;
			Texture2D tempT1 = resources as Texture2D;
			huaTexture [1] = tempT1;
			resources = null;
			yield return null;

			resources = resBundle.assetBundle.LoadAsset ("hua1_3", typeof(Texture2D));
			yield return null;
			Texture2D tempT2 = resources as Texture2D;
			huaTexture [2] = tempT2;
			resources = null;
			yield return null;

			resources = resBundle.assetBundle.LoadAsset ("hua1_4", typeof(Texture2D));
			yield return null;
			Texture2D tempT3 = resources as Texture2D;
			huaTexture [3] = tempT3;
			resources = null;
			yield return null;
			resources = resBundle.assetBundle.LoadAsset ("hua1_1", typeof(Material));
			yield return null;
			hua1Material = resources as Material;
			// Same split as the Resources path: a separate material shares the shader so each
			// thief keeps its own texture.
			hua2Material = new Material (hua1Material.shader);
			resources = null;
			yield return null;

			//target
			resources = resBundle.assetBundle.LoadAsset ("t1", typeof(Texture2D));
			yield return null;
			targetImgTexture [0] = resources as Texture2D;
			resources = null;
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

			resources = resBundle.assetBundle.LoadAsset ("zhichulai", typeof(AudioClip));
			yield return null;
			AudioClip audio1 = resources as AudioClip;
			print ("audio1: " + audio1);
			resources = null;
			yield return null;
			audioDict.Add (audio1.name, audio1);
			resources = resBundle.assetBundle.LoadAsset ("greatending", typeof(AudioClip));
			yield return null;
			AudioClip audio3 = resources as AudioClip;
			resources = null;
			yield return null;
			audioDict.Add (audio3.name, audio3);
			resources = resBundle.assetBundle.LoadAsset ("xiahu", typeof(AudioClip));
			yield return null;
			AudioClip audio4 = resources as AudioClip;
			resources = null;
			yield return null;
			audioDict.Add (audio4.name, audio4);
			resources = resBundle.assetBundle.LoadAsset ("yidong", typeof(AudioClip));
			yield return null;
			AudioClip audio5 = resources as AudioClip;
			resources = null;
			yield return null;
			audioDict.Add (audio5.name, audio5);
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
			// The bundle is unloaded only after every asset has been taken out; false keeps those
			// objects alive.
			loadingOver = true;
			targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = targetImgTexture [0];
			yield return null;
			loadingImg.SetActive (false);
			resBundle.assetBundle.Unload (false);
			print ("AB loadingOver");
		}
	}

	/// <summary>
	/// Runs the catch game once detection and the intro are done: the player moves the main model
	/// left or right with the arrow keys, and a thief that comes close to it gives a point.
	/// </summary>
	public class GameControl : MonoBehaviour
	{
		public Mat rgbaMat;
		private CascadeClassifier cascade;
		private MatOfRect faces;
		private OpenCVForUnity.Rect[] faceRects;
		private Texture2D texture;
		private Color32[] colors, faceColors;
		public GameObject modelCamera;
		public GameObject model, xtModel_l, xtModel_r, xtModel, bgModel;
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
		private int tempAniStateInt = 0;
		private float rgTime;
		private Component SGGameManager;
		private Point center = new Point (0.5, 0.5);

		/// <summary>
		/// Update does nothing until InitGameModel has set this.
		/// </summary>
		private bool inited = false;
		private bool isModelMoving = false;
		private bool isGameOver = false;
		private int tempDirect;

		// Use this for initialization
		void Start ()
		{
			// Must run first: the public fields copied from the SGGameManager component (model,
			// xtModel, bgModel, modelCamera, gameUI, quitImg, audioDict, gameAS and others with
			// the same names) are used by InitGameModel just below.
			GetGameObjectFromManager ();
			cascade = new CascadeClassifier ();
			cascade.load (Utils.getFilePath ("lbpcascade_frontalface.xml", false));
			if (cascade.empty ()) {
				Debug.LogError ("cascade file is not loaded.Please copy from “OpenCVForUnity/StreamingAssets/” to “Assets/StreamingAssets/” folder. ");
			}
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			rgbaMat = new Mat ();
			rgTime = 0.0f;
			InitGameModel ();
			StartCoroutine (InitGameUI ());
		}

		// Update is called once per frame
		void Update ()
		{
			// Input and the animator check run only after InitGameModel has finished.
			if (!inited)
				return;
			inputDectect ();
			AniamtorCheck ();
		}

		void inputDectect ()
		{
			if (Input.GetKeyUp (KeyCode.RightArrow) || Input.GetKeyUp (KeyCode.LeftArrow)) {
				if (!isGameOver && !quitImg.activeSelf) {
					// AudioSource index 0 is the "yidong" clip, because InitGameModel adds that
					// source first.
					model.GetComponents<AudioSource> () [0].Play ();
					if (Input.GetKeyUp (KeyCode.LeftArrow)) {
						print ("left enter !!!!!   " + xtModel_r.transform.localPosition.x + " ,   " + xtModel_r.transform.localPosition.x * 0.1f);
						float xPos = xtModel_l.transform.localPosition.x;
						// The target x is the thief's current local x, with the model's home y and
						// z, so the model only slides sideways.
						StartCoroutine (foundXiaotou (new Vector3 (xPos, modelPos.y, modelPos.z)));
					} else {
						print ("right enter !!!!!  " + xtModel_l.transform.localPosition);
						float xPos = xtModel_r.transform.localPosition.x;
						StartCoroutine (foundXiaotou (new Vector3 (xPos, modelPos.y, modelPos.z)));
					}
				}
			}

		}

		/// <summary>
		/// Moves the model sideways to distPos, then triggers a "fanyin" animation and tells the
		/// thief on that side it was found.
		/// </summary>
		IEnumerator foundXiaotou (Vector3 distPos)
		{
			// isModelMoving blocks a second move while one is running; extra key presses in that
			// time are dropped.
			if (isModelMoving)
				yield break;
			isModelMoving = true;
			int direct = 0;
			print ("localPosition.x:  " + model.transform.localPosition + "   distPos: " + distPos);
			// A positive target x gives direct -1 and a mirrored x scale of -2.5; a negative one
			// gives direct 1 and scale 2.5; x exactly 0 reuses the last direction.
			if (distPos.x > 0) {
				direct = -1;
				model.transform.localScale = new Vector3 (-2.5f, 2.5f, 2.5f);
			} else if (distPos.x < 0) {
				direct = 1;
				model.transform.localScale = new Vector3 (2.5f, 2.5f, 2.5f);
			} else {
				direct = tempDirect;
			}
			tempDirect = direct;

			// Steps 0.04 units along the model's own x axis each fixed update until its distance
			// from centre reaches the target's; game over moves it home and leaves the loop.
			while (Mathf.Abs (model.transform.localPosition.x) < Mathf.Abs (distPos.x)) {
				yield return new WaitForFixedUpdate ();
				model.transform.Translate (new Vector3 (0.04f, 0, 0) * direct);
				if (isGameOver) {
					model.transform.localPosition = modelPos;
					break;
				}
				print (Vector3.Distance (model.transform.localPosition, distPos) + "        " + model.transform.localPosition.x + "         " + distPos.x + "           " + Mathf.Abs (model.transform.localPosition.x));
			}
			// After the loop, whether it ended by distance or by game over, the model is put at
			// the target plus 0.01 in the move direction.
			model.transform.localPosition = (distPos + (new Vector3 (0.01f, 0, 0) * direct));
			print ("move over!!!");
			isModelMoving = false;
			print (direct.ToString ());
			// The trigger name includes the sign, so it is "fanyin-1" or "fanyin1".
			model.GetComponent<Animator> ().SetTrigger ("fanyin" + direct.ToString ());
			yield return new WaitForSeconds (0.1f);
			// direct -1 sends BeFound to xtModel_l and any other value to xtModel_r, and only
			// while that thief is active.
			if (direct == -1) {
				if (xtModel_l.activeSelf)
					xtModel_l.SendMessage ("BeFound");
			} else {
				if (xtModel_r.activeSelf)
					xtModel_r.SendMessage ("BeFound");
			}
		}

		/// <summary>
		/// Places the player model and records modelPos as its home, sets up the background, makes
		/// a second thief and gives both thieves their xiaotou logic.
		/// </summary>
		void InitGameModel ()
		{
			model.transform.localPosition = new Vector3 (0f, -0.27f, 1.838f);
			modelPos = model.transform.localPosition;
			// Adds two AudioSources in order, so index 0 holds "yidong" and index 1 holds "xiahu";
			// xiaotou plays index 1 when it is caught.
			model.AddComponent<AudioSource> ().clip = audioDict ["yidong"];
			model.AddComponent<AudioSource> ().clip = audioDict ["xiahu"];
			xtModel_l = xtModel;


			//bg
			bgModel.transform.parent = modelCamera.transform;
			bgModel.transform.localScale = new Vector3 (2.5f, 2.5f, 2.5f);
			bgModel.transform.localPosition = new Vector3 (0f, -0.175f, 1.838f);
			bgModel.SetActive (true);
			bgModel.GetComponent<Animator> ().SetTrigger ("bg");

			// The right thief is copied before any xiaotou is added, so the copy does not get a
			// second one; it sits at x 0.352, the mirror of the left thief's -0.352.
			xtModel_r = Instantiate (xtModel_l);
			xtModel_r.transform.parent = modelCamera.transform;
			xtModel_r.transform.position = xtModel_l.transform.position;
			xtModel_r.transform.localScale = new Vector3 (2f, 2f, 2f);
			xtModel_r.transform.localPosition = new Vector3 (0.352f, 0.50f, 1.78f);
			inited = true;
			xtModel_l.SetActive (true);
			xtModel_r.SetActive (true);
			// Each xiaotou gets its references right after AddComponent; its Start runs later and
			// already finds them set.
			xtModel_l.AddComponent<xiaotou> ().audioDict = audioDict;
			xtModel_r.AddComponent<xiaotou> ().audioDict = audioDict;
			xtModel_l.GetComponent<xiaotou> ().gameControl = this;
			xtModel_r.GetComponent<xiaotou> ().gameControl = this;
			xtModel_l.GetComponent<xiaotou> ().mainModel = model;
			xtModel_r.GetComponent<xiaotou> ().mainModel = model;
		}

		/// <summary>
		/// Reached by SendMessage from ScoreMananger when time runs out with more than 20 points:
		/// the model goes home and plays "shengli", the ending clip plays, and the thieves and one
		/// background child are hidden.
		/// </summary>
		void GreatEnding ()
		{
			print ("GreatEnding!!!!!!!");
			isGameOver = true;
			model.transform.localPosition = modelPos;
			model.GetComponent<Animator> ().SetTrigger ("shengli");
			gameAS.clip = audioDict ["greatending"];
			gameAS.Play ();
			bgModel.transform.Find ("tuzi1:group37").gameObject.SetActive (false);
			xtModel_r.SetActive (false);
			xtModel_l.SetActive (false);
		}

		/// <summary>
		/// Reached by SendMessage from ScoreMananger.GameOver: sets the game-over flag, closes the
		/// quit dialog and hides both thieves and the model.
		/// </summary>
		void GameOver ()
		{
			isGameOver = true;
			print ("GameOver!!!!!!!!");
			quitImg.SetActive (false);
			xtModel_r.SetActive (false);
			xtModel_l.SetActive (false);
			model.SetActive (false);
		}

		/// <summary>
		/// Turns on the score UI one frame after Start.
		/// </summary>
		IEnumerator InitGameUI ()
		{
			yield return null;
			// gameUI is inactive here, so ScoreMananger's Awake is held back until SetActive(true)
			// below, by which point gameManager is already set for SetValue to use.
			scoreMananger = gameUI.AddComponent<ScoreMananger> ();
			scoreMananger.gameManager = gameObject;
			// Activation runs ScoreMananger.Awake and then OnEnable, which starts the 60-second
			// countdown.
			gameUI.SetActive (true);
		}

		/// <summary>
		/// Moves the left thief 0.001 units further left per call, but only while its x is already
		/// at or below -0.38.
		/// </summary>
		void rModelMove ()
		{
			if (xtModel_l.transform.localPosition.x > -0.38)
				return;
			xtModel_l.transform.Translate (new Vector3 (-0.001f, 0, 0));
		}

		/// <summary>
		/// Records the main model's current state hash each frame and ignores frames where it has
		/// not changed.
		/// </summary>
		void AniamtorCheck ()
		{
			gameAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);
			if (tempAniStateInt == gameAniState.fullPathHash)
				return;
			tempAniStateInt = gameAniState.fullPathHash;
		}

		/// <summary>
		/// Wait time before a thief comes out, with state shared by both thieves: a result of 1.2
		/// or more is replaced by 4.0, and after a 4.0 a fresh draw is made. Example: 0 gives a
		/// random 1.3; the next call returns 4.0; the next draws 0.5, which is below 1.2, so it
		/// draws again and returns that value.
		/// </summary>
		public float GetInitTime ()
		{
			if (rgTime == 4.0f)
				rgTime = UnityEngine.Random.Range (0f, 1.5f);
			if (rgTime >= 1.2f)				
				rgTime = 4.0f;
			else
				rgTime = UnityEngine.Random.Range (0f, 1.5f);
			print ("rgTime:  " + rgTime);
			return rgTime;
		}



		/// <summary>
		/// Finds the component whose type name contains "SGGameManager" on this GameObject and
		/// copies same-named public fields from it, with the same rule for non-empty
		/// ResDownLoadPath or ddGuideModelPath.
		/// </summary>
		private void GetGameObjectFromManager ()
		{
			foreach (Component com in GetComponents<Component>()) {
				if (com.GetType ().Name.Contains ("SGGameManager")) {
					SGGameManager = com;
				}
			}
			foreach (System.Reflection.FieldInfo fi1 in SGGameManager.GetType().GetFields()) {
				foreach (System.Reflection.FieldInfo fi2 in this.GetType().GetFields()) {
					if (fi1.Name == fi2.Name) {
						if ((fi1.Name == "ResDownLoadPath") || (fi1.Name == "ddGuideModelPath")) {
							if (fi1.GetValue (SGGameManager).ToString () != string.Empty) {
								fi2.SetValue (this, fi1.GetValue (SGGameManager));
							}
						} else {
							fi2.SetValue (this, fi1.GetValue (SGGameManager));
						}
					}
				}
			}
		}

		// ScoreManager
		public class ScoreMananger : MonoBehaviour
		{
			/// <summary>
			/// UI GameObjects found by name under the score UI by SetValue; gameManager is the
			/// GameObject holding SGGameManager25 and GameControl, and it receives the SendMessage
			/// calls.
			/// </summary>
			public GameObject gameManager,
			quitImg,
			timeSlider, rightTopImg, winImg, pointText,
			win_quite, win_again, score,
			objectImg, objImg, scoreText;

			public Sprite objSprite;
			public int point;
			private bool greatEnding;

			/// <summary>
			/// Runs when gameUI is first activated; buttons are wired after SetValue so win_quite
			/// and win_again are already found.
			/// </summary>
			void Awake ()
			{
				
				SetValue ();
				win_quite.GetComponent<Button> ().onClick.AddListener (QuitBtnEnter);
				win_again.GetComponent<Button> ().onClick.AddListener (AgainBtnEnter);
			}

			/// <summary>
			/// Each time the UI is turned on, points and both score texts go back to 0 and a new
			/// countdown starts.
			/// </summary>
			void OnEnable ()
			{
				point = 0;
				pointText.GetComponent<Text> ().text = point.ToString ();				
				scoreText.GetComponent<Text> ().text = point.ToString ();
				StartGame ();
			}

			/// <summary>
			/// The slider runs from 60 down to 0 seconds and starts full; the win image is hidden
			/// until the countdown ends.
			/// </summary>
			public void StartGame ()
			{
				timeSlider.GetComponent<Slider> ().minValue = 0;
				timeSlider.GetComponent<Slider> ().maxValue = 60;
				timeSlider.GetComponent<Slider> ().value = 60;
				winImg.SetActive (false);
				StartCoroutine (CountDownTime ());
			}

			IEnumerator CountDownTime ()
			{
				// Takes 0.1 off every 0.1 s wait, about 600 steps for 60 s; Slider clamps its
				// value at minValue 0, so the loop ends.
				while (timeSlider.GetComponent<Slider> ().value > 0) {
					yield return new WaitForSeconds (0.1f);
					timeSlider.GetComponent<Slider> ().value -= 0.1f;
				}
				yield return null;
				// With the bonus ending, the GreatEnding animation gets 5 seconds before the
				// result screen.
				if (greatEnding) {
					gameManager.SendMessage ("GreatEnding");
					yield return new WaitForSeconds (5f);
					GameOver ();
				} else {
					GameOver ();
				}
			}

			/// <summary>
			/// Tells GameControl to end play, shows the win image and stars, and selects the
			/// "again" button so the confirm keys restart.
			/// </summary>
			public void GameOver ()
			{
				gameManager.SendMessage ("GameOver");
				winImg.SetActive (true);
				showStar ();
				EventSystem.current.SetSelectedGameObject (win_again);
			}

			/// <summary>
			/// Called by SendMessage from a caught thief; the bonus ending needs more than 20
			/// points, so 21 catches.
			/// </summary>
			public void addPoint ()
			{
				point++;
				pointText.GetComponent<Text> ().text = point.ToString ();
				scoreText.GetComponent<Text> ().text = point.ToString ();
				if (point > 20)
					greatEnding = true;
			}

			/// <summary>
			/// Star counts: 0 points gives 0 stars, 1–9 give 1, 10–19 give 2, 20–24 give 3, 25–26
			/// give 4, and 27 or more give 5.
			/// </summary>
			public void showStar ()
			{
				print ("point: " + point);
				if (point == 0) {
					StartCoroutine (SetStar (0));
				} else if (point > 0 && point < 10) {
					StartCoroutine (SetStar (1));
				} else if (point >= 10 && point < 20) {
					StartCoroutine (SetStar (2));
				} else if (point >= 20 && point < 25) {
					StartCoroutine (SetStar (3));
				} else if (point >= 25 && point < 27) {
					StartCoroutine (SetStar (4));
				} else {
					StartCoroutine (SetStar (5));
				}
			}

			/// <summary>
			/// Reloads the current scene, which starts the whole flow again from loading.
			/// </summary>
			void AgainBtnEnter ()
			{
				SceneManager.LoadScene (SceneManager.GetActiveScene ().name);
			}

			/// <summary>
			/// Sends quitBtnEneter to the manager's GameObject, which unloads and goes back to the
			/// level scene.
			/// </summary>
			void QuitBtnEnter ()
			{
				gameManager.SendMessage ("quitBtnEneter");
			}

			/// <summary>
			/// Hides every star child first, then shows the first level children one per second;
			/// score needs at least level children.
			/// </summary>
			IEnumerator SetStar (int level)
			{
				for (int i = 0; i < score.transform.childCount; i++) {
					score.transform.GetChild (i).gameObject.SetActive (false);
				}
				for (int i = 0; i < level; i++) {
					yield return new WaitForSeconds (1f);
					score.transform.GetChild (i).gameObject.SetActive (true);
				}
			}
			//catch gameobject
			void SetValue ()
			{
				// Searches all children, inactive ones included, for each public GameObject field
				// and fills it with the child of the same name or the same name plus "(Clone)".
				Transform[] trs = gameObject.GetComponentsInChildren<Transform> (true);
				for (int i = 0; i < trs.Length; i++) {
					foreach (System.Reflection.FieldInfo fi in GetType().GetFields()) {
						if (fi.FieldType == trs [i].gameObject.GetType ()) {
							if (trs [i].name == fi.Name || trs [i].name == (fi.Name + "(Clone)")) {
								fi.SetValue (this, trs [i].gameObject);
							}
						}
					}
				}
				//win Setting
				objSprite = gameManager.GetComponent<SGGameManager25> ().objSprite;
				// The result screen shows the sprite loaded by the manager, so objSprite has to be
				// loaded before gameUI is turned on.
				objectImg.GetComponent<Image> ().sprite = objSprite;
				objImg.GetComponent<Image> ().sprite = objSprite;
				// quitImg comes from GameControl, so the child search does not decide this one.
				quitImg = gameManager.GetComponent<GameControl> ().quitImg;
			}
		}
		//  xiaotou
		public class xiaotou : MonoBehaviour
		{
			/// <summary>
			/// Set by GameControl.InitGameModel; GetInitTime is called on it for wait times shared
			/// by both thieves.
			/// </summary>
			public GameControl gameControl;
			public GameObject gameUI;
			public GameObject GameManager;
			public GameObject mainModel;
			/// <summary>
			/// True while this thief is within 0.18 units of the main model in x and y; checked
			/// every fixed step while it moves, it decides whether it is caught.
			/// </summary>
			private bool beifaxian;
			private Animator ani;
			private AnimatorStateInfo gameAniState;
			private int tempAniStateInt = 0;
			private Vector3 xtmodelPos;
			public Texture2D[] huaTexture;
			public Material hua1Material, hua2Material, huaMaterial;
			public Dictionary<string, AudioClip> audioDict;
			// Use this for initialization
			void Start ()
			{				
				// Finds the manager by the GameObject name "GameManager", so the scene object must
				// have that name.
				GameManager = GameObject.Find ("GameManager");					
				huaTexture = GameManager.GetComponent<SGGameManager25> ().huaTexture;
				hua1Material = GameManager.GetComponent<SGGameManager25> ().hua1Material;
				hua2Material = GameManager.GetComponent<SGGameManager25> ().hua2Material;
				// The thief on the positive-x side uses hua1Material and the other uses
				// hua2Material; its texture is changed on each reset.
				if (transform.localPosition.x > 0) {
					transform.Find ("group152").GetChild (0).GetComponent<MeshRenderer> ().material = hua1Material;
					huaMaterial = hua1Material;
				} else {
					transform.Find ("group152").GetChild (0).GetComponent<MeshRenderer> ().material = hua2Material;
					huaMaterial = hua2Material;
				}
				gameUI = GameManager.GetComponent<GameControl> ().gameUI;
				ani = GetComponent<Animator> ();
				xtmodelPos = transform.localPosition;
				// The first start comes after a random 0–6 s wait, so the two thieves do not start
				// together.
				StartCoroutine (RestPosition (UnityEngine.Random.Range (0f, 6f), xtmodelPos));
			}
	
			// Update is called once per frame
			void Update ()
			{
				AniamtorCheck ();
				// Converting to Vector2 drops z, so only the sideways and vertical gap counts.
				if (Vector2.Distance (gameObject.transform.localPosition, mainModel.transform.localPosition) < 0.18f) {
					beifaxian = true;
				} else {
					beifaxian = false;
				}
			}

			/// <summary>
			/// Starts one trip; the flag is cleared first so a catch left from the last trip does
			/// not count.
			/// </summary>
			public void TouDongxi ()
			{
				beifaxian = false;
				StartCoroutine (xtModelMove ());
			}

			void AniamtorCheck ()
			{
				gameAniState = ani.GetCurrentAnimatorStateInfo (0);
				if (tempAniStateInt == gameAniState.fullPathHash)
					return;
				// Entering "chenggong" (after an escape) or "chufa" schedules a reset after half
				// that state's length, which begins the next trip.
				if (gameAniState.IsName ("chenggong") || gameAniState.IsName ("chufa")) {
					StartCoroutine (RestPosition (gameAniState.length * 0.5f, xtmodelPos));
				}
				tempAniStateInt = gameAniState.fullPathHash;
			}

			/// <summary>
			/// Moves the thief from its home y to the mirrored y and scores a point if the main
			/// model reaches it on the way.
			/// </summary>
			IEnumerator xtModelMove ()
			{
				Vector3 distPos = new Vector3 ();
				int direct = 0;
				Vector3 pos = this.transform.localPosition;
				if (this.transform.localScale.x > 0) {
					direct = 1;
					// Both branches give the same target: same x and z with y negated, so with
					// home y 0.50 the thief heads for -0.50.
					distPos = new Vector3 (this.transform.localPosition.x, -this.transform.localPosition.y, this.transform.localPosition.z);
				} else {
					direct = -1;
					distPos = new Vector3 (this.transform.localPosition.x, -this.transform.localPosition.y, this.transform.localPosition.z);
				}
				// Each fixed step moves 0.8% of the full offset: for y 0.50 to -0.50 that is 0.008
				// per step, about 125 steps, or 2.5 s with Unity's default 0.02 s fixed step.
				while (this.transform.localPosition.y > distPos.y) {
					yield return new WaitForFixedUpdate ();
					this.transform.Translate ((distPos - pos) * 0.008f);
					// On a catch: a point through gameUI, the main model's "fanyin" trigger, one
					// fixed step later the thief's "taozou" trigger and the "xiahu" sound.
					if (beifaxian) {
						gameUI.SendMessage ("addPoint");
						mainModel.GetComponent<Animator> ().SetTrigger ("fanyin");
						yield return new WaitForFixedUpdate ();
						ani.SetTrigger ("taozou");						
						mainModel.GetComponents<AudioSource> () [1].Play ();
						// Each step closes 10% of the remaining gap to the main model until it is
						// within 0.02, then the trip loop ends.
						while (Vector2.Distance (gameObject.transform.localPosition, mainModel.transform.localPosition) > 0.02f) {
							yield return new WaitForFixedUpdate ();
							this.transform.Translate ((new Vector3 (mainModel.transform.localPosition.x, mainModel.transform.localPosition.y, mainModel.transform.localPosition.z) - this.transform.localPosition) * 0.1f);
						}
						print ("beifaxian!!");
						break;
					}
				}
				yield return new WaitForFixedUpdate ();
				
				// With no catch and the thief still in "yidong", "chenggong" is triggered, and
				// AniamtorCheck then schedules the next reset.
				if ((!beifaxian) && gameAniState.IsName ("yidong")) {
					this.GetComponent<Animator> ().SetTrigger ("chenggong");
				}
			}

			/// <summary>
			/// After sec seconds the thief goes back to resV3 with a new random texture, waits for
			/// GetInitTime and starts the next trip.
			/// </summary>
			IEnumerator RestPosition (float sec, Vector3 resV3)
			{
				yield return new WaitForSeconds (sec);
				print ("RestPosition !!!!!!!");
				transform.localPosition = resV3;	
				// The integer form of Random.Range excludes the upper bound, so indices are 0–3,
				// which are the four loaded textures.
				huaMaterial.mainTexture = huaTexture [UnityEngine.Random.Range (0, 4)];
				beifaxian = false;
				float time = gameControl.GetInitTime ();		
				print (this.gameObject + "  ,  wait: " + time);
				yield return new WaitForSeconds (time);
				print (this.gameObject + "  ,  out: " + time);
				TouDongxi ();
			}

			void OnTriggerEnter (Collider collider)
			{
			}

			void BeFound ()
			{				
				print (this.gameObject.name + "  be found !!!!!");
			}
		}

	}

	/// <summary>
	/// TCP server for a single phone client: it announces itself by UDP broadcast, accepts one
	/// connection under key 0, reads length-prefixed messages, shows received images in texture and
	/// answers text commands.
	/// </summary>
	public class ServerForCamera : MonoBehaviour
	{
		#region AboutServerSocket

		/// <summary>
		/// Size of each receive buffer; larger messages come in over several reads and are put back
		/// together in que.
		/// </summary>
		public int maxSize = 1024;
		Socket serverSocket, serverRevSocket;
		byte[] result;
		public int myProt = 8885;
		private int nclientId = 0;
		public GameObject serverBroadcast;
		public GameObject targetPlane, GameManager;
		/// <summary>
		/// Received bytes waiting to be read as messages; tryGetMsg takes whole messages from the
		/// front.
		/// </summary>
		public List<byte> que = new List<byte> ();
		/// <summary>
		/// Only key 0 is ever used, so at most one client is handled at a time.
		/// </summary>
		private Dictionary<int ,Socket> clients = new Dictionary<int, Socket> ();
		public string host = "0.0.0.0";
		bool needSend = false;
		private Texture2D newTexture;
		public Texture2D texture;  
		public float ctime;
		public float sendingInterval;
		public RawImage rimg;
		public bool needShowShutterBtn;
		public bool realTimeSending;
		public InputField inputSendingInterval;
		/// <summary>
		/// Accept runs on a thread-pool thread and only sets firstClientConnected; Update picks
		/// that up on the main thread. clientLost and getTexture control the frame timeout.
		/// </summary>
		private bool _init = false, firstClientConnected, clientLost, getTexture;
		public bool clientConnected;
		/// <summary>
		/// Frame-timeout counter, reset to -200 on each received image.
		/// </summary>
		private int time1 = -200;
		private int checkingTime = 0;

		private void Awake ()
		{
			// The broadcast child is switched on and off during the session, and each activation
			// makes SvrBroadcast start announcing again.
			serverBroadcast = new GameObject ("broadcast");
			serverBroadcast.transform.parent = gameObject.transform;
			serverBroadcast.AddComponent<SvrBroadcast> ();
			targetPlane = GameObject.Find ("targetPlane");
		}

		void Start ()
		{
			initServer ();
		}

		public void initServer ()
		{				
			serverBroadcast.SetActive (true);
			// 1x1 placeholder until the first image arrives; the manager ignores frames narrower
			// than 160 pixels.
			texture = new Texture2D (1, 1);
			result = new byte[maxSize];

			IPAddress ip = IPAddress.Parse (host);
			serverSocket = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			serverSocket.Bind (new IPEndPoint (ip, myProt)); 
			serverSocket.Listen (10);
			// Binds all local interfaces on port 8885 with a backlog of 10 and starts an
			// asynchronous accept.
			serverSocket.BeginAccept (Accept, serverSocket);

			Debug.Log (string.Format ("启动监听{0}成功", serverSocket.LocalEndPoint.ToString ()));
		}
		// Update is called once per frame
		void Update ()
		{
			// Runs once per new connection: replies "ServerAccept" and turns on receiving.
			if (firstClientConnected) {
				firstClientConnected = false;
				sendAllClient (Encoding.Default.GetBytes ("ServerAccept"), 1);
				clientConnected = true;
			}
			// Each frame reads what the socket has, then handles every complete message in the
			// queue before going on.
			if (clientConnected) {
				checkingTime++;
				tryRecv ();
				while (true) {
					Msg msg = tryGetMsg ();
					if (msg == null) {
						if (getTexture && !clientLost) {
							// While images are expected, each frame with no complete message
							// raises time1; from -200 it takes about 301 such frames (about 5 s at
							// 60 fps) to pass 100 and drop the client.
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
					// Type 0 is an encoded image loaded into texture; type 1 is a text command;
					// any other type is only logged.
					if (msg.types == 0) {
						time1 = -200;
						texture.LoadImage (msg.data);					
					} else if (msg.types == 1) {
						string tempStr = Encoding.Default.GetString (msg.data);	
						print (Encoding.Default.GetString (msg.data));

						switch (tempStr) {
						// The handshake runs only while broadcasting: stop the broadcast, reply
						// "ServerReady", ask for frames and tell the phone whether to show its
						// shutter button.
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
						// Sends the target plane's current texture as PNG, with type 0.
						case "GetTempletImg":
							print ("SendTargetImg!!!!");
							SendTargetImg (); 
							break;
						// A clean disconnect from the phone: close the socket, go back to
						// broadcasting and wait for a new connection.
						case "clientClosed":
							print ("clientClosed!!!!");
							serverRevSocket.Close ();
							clients.Remove (0);
							clientConnected = false;
							serverBroadcast.SetActive (true);
							ServerReAccept ();
							break;
						// A paused phone is handled as a lost client, which closes the connection
						// and waits for a new one.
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

		/// <summary>
		/// Encodes the texture on the target plane (t1 once loading has finished) as PNG and sends
		/// it with type 0.
		/// </summary>
		public void SendTargetImg ()
		{
			Texture2D tempT = targetPlane.GetComponent<MeshRenderer> ().material.mainTexture as Texture2D;
			print (tempT.format);	
			sendAllClient (tempT.EncodeToPNG (), 0);
		}

		/// <summary>
		/// getTexture turns on the frame timeout in Update.
		/// </summary>
		public void GetTextureFromClient ()
		{
			getTexture = true;	
			sendAllClient (Encoding.Default.GetBytes ("get texture"), 1);
		}

		public void ShowShutterBtn (bool needShowShutterBtn)
		{
			if (needShowShutterBtn)
				sendAllClient (Encoding.Default.GetBytes ("show shutter button"), 1);
			else
				sendAllClient (Encoding.Default.GetBytes ("hide shutter button"), 1);			
		}

		public void StopGetTextureFromClient ()
		{
			getTexture = false;
			sendAllClient (Encoding.Default.GetBytes ("stop get texture"), 1);
		}

		/// <summary>
		/// Called by ColorFoundedFunc; turning off getTexture stops the timeout, since the phone
		/// stops sending frames after "scan over".
		/// </summary>
		public void ScanOver ()
		{
			getTexture = false;
			sendAllClient (Encoding.Default.GetBytes ("scan over"), 1);
		}

		void OnGUI ()
		{
		}

		/// <summary>
		/// 接收连接
		/// </summary>
		/// <param name="iar"></param>
		void Accept (System.IAsyncResult iar)
		{
			// The state object is the listening socket; EndAccept throws ObjectDisposedException
			// once that socket has been closed, for example in OnDestroy, and the callback then
			// just returns.
			Socket s = (Socket)iar.AsyncState;
			Socket client;
			try { client = s.EndAccept (iar); } catch (System.ObjectDisposedException) { return; }
			if (client != null) {    
				// The client is stored under key 0; while key 0 is still taken, Add throws, so the
				// old client must be removed before the next accept completes.
				lock (clients) {
					clients.Add (0, client);
				}
				Debug.Log ("a new client is come.");
				firstClientConnected = true;
				serverRevSocket = clients [0];
			}
		}

		/// <summary>
		/// Starts another asynchronous accept after a disconnect; only one is started each time.
		/// </summary>
		public void ServerReAccept ()
		{
			serverSocket.BeginAccept (Accept, serverSocket); 
		}

		public void CheckClienStillOn (string str)
		{
			sendAllClient (Encoding.Default.GetBytes (str), 1);
		}

		/// <summary>
		/// Moves all bytes the client socket has ready into que in chunks of up to 1024; a receive
		/// error drops the client and starts listening again.
		/// </summary>
		private void tryRecv ()
		{
			while (serverRevSocket.Available > 0) {
				try {
					int cnt = serverRevSocket.Receive (result);
					for (int i = 0; i < cnt; i++) {
						que.Add (result [i]);
					}
				
				} catch (System.Exception e) {
					Debug.LogException (e);
					clientLost = true;
					time1 = -200;
					CloseSocket ();
					break;

				}
			}
		}

		/// <summary>
		/// Message layout: a 4-byte length, a 4-byte type, then that many payload bytes, with the
		/// integers in BitConverter byte order. Example: "ServerAccept" gives length 12, type 1, 20
		/// bytes in all.
		/// </summary>
		public Msg tryGetMsg ()
		{
			if (que.Count > 4 + 4) {
				byte[] len = que.GetRange (0, 4).ToArray ();
				int ilen = System.BitConverter.ToInt32 (len, 0);
				byte[] type = que.GetRange (4, 4).ToArray (); 
				int itype = System.BitConverter.ToInt32 (type, 0);

				// A length below 0 or above 16 MiB (16,777,216 bytes) is refused, and the
				// connection is closed rather than buffering it.
				if (ilen < 0 || ilen > 16 * 1024 * 1024) {
					CloseSocket ();
					clientLost = true;
					time1 = -200;
					return null;
				}


				// An incomplete message is left in the queue until later reads finish it.
				if (que.Count >= (4 + 4 + ilen)) {
					Msg msg = new Msg ();
					msg.len = ilen;
					msg.types = itype;
					msg.data = que.GetRange (4 + 4, ilen).ToArray ();
					que.RemoveRange (0, 4 + 4 + ilen);
					return msg;
				}
			}
			return null;
		}

		/// <summary>
		/// The string overload encodes as ASCII, while the byte overload sends bytes already
		/// encoded, such as Encoding.Default text or PNG data.
		/// </summary>
		public void sendAllClient (string msg, int bytesType)
		{
			// Loops over a copy because a failed send calls CloseSocket, which removes the client
			// from the dictionary.
			foreach (var item in new List<KeyValuePair<int, Socket>> (clients)) {
				sendMsg (item.Key, Encoding.ASCII.GetBytes (msg), bytesType);
			}
		}

		public void sendAllClient (byte[] msg, int bytesType)
		{
			foreach (var item in new List<KeyValuePair<int, Socket>> (clients)) {
				sendMsg (item.Key, msg, bytesType);
			}
		}

		/// <summary>
		/// Sends the header fields and the payload as three separate Send calls; the receiver
		/// builds the message from the byte stream.
		/// </summary>
		private void sendMsg (int cid, byte[] bs, int bytesType)
		{
			Socket myClientSocket = clients [cid];
			print ("myClientSocket.Connected:  " + myClientSocket.Connected + " ,  Available: " + myClientSocket.Available);
			try {
				myClientSocket.Send (System.BitConverter.GetBytes (bs.Length));
				myClientSocket.Send (System.BitConverter.GetBytes (bytesType));
				myClientSocket.Send (bs);     
			} catch (System.Exception e) {
				Debug.LogException (e);
				// After a send error the client is dropped only if the socket reports it is no
				// longer connected.
				if (!myClientSocket.Connected) {
					clientLost = true;
					CloseSocket ();
					time1 = -200;
				}
			}
		}

		public void removeClient (int cid)		
		{
			lock (clients) {
				clients.Remove (cid);  
			}
		}

		/// <summary>
		/// Drops the current client and returns to waiting: shut down and close, free key 0, turn
		/// broadcasting back on, accept again and clear the queue so half-read bytes are not used
		/// for the next client.
		/// </summary>
		public void CloseSocket ()
		{
			print ("CloseSocket!!!");
			if (serverRevSocket == null)
				return;
			try {
				serverRevSocket.Shutdown (SocketShutdown.Both);
			} catch (System.Exception e) {
				Debug.LogException (e);
			}
			serverRevSocket.Close ();
			clients.Remove (0);
			clientConnected = false;
			serverBroadcast.SetActive (true);
			ServerReAccept ();
			if (que.Count != 0)
				que.Clear ();
		}

		/// <summary>
		/// On pause the connection is closed. On resume, a connection accepted during the pause but
		/// not yet announced is dropped, and the server accepts again.
		/// </summary>
		void OnApplicationPause (bool pauseStatus)
		{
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

		/// <summary>
		/// Closing the listening socket ends any pending accept, which Accept handles by catching
		/// ObjectDisposedException.
		/// </summary>
		void OnDestroy ()
		{
			print ("OnDestroy!!!!!!!!!!");
			serverSocket.Close ();
			if (serverRevSocket != null) {
				try {
					serverRevSocket.Shutdown (SocketShutdown.Both);
				} catch {
				}
				serverRevSocket.Close ();
			}
		}

		#endregion
	}

	/// <summary>
	/// One parsed message: payload length, type (0 image, 1 text) and the payload bytes.
	/// </summary>
	public class Msg
	{
		public int len;  // data length
		public int types; //  data types
		public byte[] data; //message
		public Msg ()
		{
			len = 0;
			types = 0;
			data = null;
		}
	}

	/// <summary>
	/// Announces this device on the local network by UDP so a phone can find the TCP server; a
	/// background thread repeats the announcement every 2 s while the object is active.
	/// </summary>
	public class SvrBroadcast : MonoBehaviour
	{
		/// <summary>
		/// Static fields, so every instance shares one socket, target and payload.
		/// </summary>
		private static System.Net.Sockets.Socket sock;
		private static System.Net.IPEndPoint iep1;
		private static byte[] data;
		private System.Threading.Thread thread1;
		Socket serverSocket;
		bool startBroadcast;
		public string host = "0.0.0.0";

		void OnEnable ()
		{
			sock =
                new System.Net.Sockets.Socket (System.Net.Sockets.AddressFamily.InterNetwork,
			                              System.Net.Sockets.SocketType.Dgram,
			                              System.Net.Sockets.ProtocolType.Udp);// 新建套接字
			
			// Sends to the address stored under "BroadcastAddress", defaulting to the broadcast
			// address, on UDP port 9050.
			iep1 = new System.Net.IPEndPoint (System.Net.IPAddress.Parse (PlayerPrefs.GetString ("BroadcastAddress", System.Net.IPAddress.Broadcast.ToString ())), 9050);// 广播域地址

			string name = System.Net.Dns.GetHostName();//获取本机名
			IPAddress[] addressList = System.Net.Dns.GetHostAddresses(name);
			string tempString = string.Empty;
			// Uses the first IPv4 address of this host that is not loopback; without one, nothing
			// is sent and no thread is started.
			for (int i = 0; i < addressList.Length; i++) {
				if (addressList [i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback (addressList [i])) {
					print (addressList [i].ToString ());
					tempString = addressList [i].ToString ();
					break;
				}
			}
			if (tempString == string.Empty)
				return;
			string deviceString = SystemInfo.deviceModel;
			// Payload is the IP address, then the "*DeviceName:*" separator, then the device
			// model, encoded with Encoding.Default.
			data = System.Text.Encoding.Default.GetBytes (tempString + "*DeviceName:*" + deviceString);

			// The socket's Broadcast option must be on before sending to a broadcast address.
			sock.SetSocketOption (System.Net.Sockets.SocketOptionLevel.Socket,
			                      System.Net.Sockets.SocketOptionName.Broadcast, 1);
			sock.SendTo (data, iep1);
			startBroadcast = true;
			// Sends once right away, then starts the background thread for the repeats.
			thread1 = new System.Threading.Thread (BroadcastMessage);
			thread1.Start ();
		}

		/// <summary>
		/// Runs on the background thread and loops until StopBroadcast clears startBroadcast.
		/// </summary>
		void BroadcastMessage ()
		{
			while (startBroadcast) {
				sock.SendTo (data, iep1);
				System.Threading.Thread.Sleep (2000);		
				print ("send!!!!!!");
			}
		}

		/// <summary>
		/// Reached by SendMessage from ServerForCamera when a client is ready; it clears the loop
		/// flag and closes the shared socket.
		/// </summary>
		void StopBroadcast ()
		{
			startBroadcast = false;
			sock.Close ();
			print ("StopBroadcast!!!!!!");
		}

		void Update ()
		{
		}

		void OnApplicationPause (bool pauseStatus)
		{
		}

		/// <summary>
		/// Deactivation ends a running broadcast thread and closes the socket; the next OnEnable
		/// creates both again.
		/// </summary>
		void OnDisable ()
		{
			if ((thread1 != null) && thread1.IsAlive) {
				thread1.Abort ();			
				sock.Close ();
				print ("OnDisable!!!!!!");
			} 
		}
	}
}
