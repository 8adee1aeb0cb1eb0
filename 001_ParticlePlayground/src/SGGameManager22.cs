/*
 * Runs a camera-driven craft game. It loads a lesson's models, target images, material and audio
 * clips from Resources or from an asset bundle, and takes frames from a local webcam or from a
 * phone that streams images over a TCP socket. It then watches a masked region of each mirrored
 * frame for a yellow shape until a guide animation finishes. When the guide reaches its "over"
 * state, timed coroutines reveal effects and the main model. When that model reaches "youdong", a
 * GameControl component is added; it runs a left/right guessing game against two xiaotou copies
 * that sneak toward the centre. ServerForCamera exchanges length-and-type framed messages with one
 * client and advertises itself through SvrBroadcast's UDP broadcasts whenever no client is
 * attached. Public fields are filled by name through reflection from a sibling component, so field
 * names must match across these classes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

using OpenCVForUnity;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LitJson;

using Object = UnityEngine.Object;
using Rect = OpenCVForUnity.Rect;

/// <summary>
/// Scene controller for lesson 22. Start must pull its scene references from the GameObjMagSG
/// component before anything else, and Update does no frame work until a load coroutine sets
/// loadingOver.
/// </summary>
public class SGGameManager22 : MonoBehaviour {
	/// <summary>
	/// Set only on the webcam path; it stays null when the socket server supplies frames.
	/// </summary>
	public OpenCVForUnitySample.WebCamTextureToMatSample	quadQTMat;
	/// <summary>
	/// Working frame: each Update copies the current camera image into it and mirrors it in place
	/// before detection.
	/// </summary>
	public Mat																rgbMat;

	public AudioSource										effectAS1;
	public AudioSource										effectAS2;
	public AudioSource										effectAS3;
	public AudioSource										effectAS4;
	public AudioSource										bgmAS;
	
	public GameObject										quitImg;
	public GameObject										quitBtn;
	public GameObject										cancelBtn;

	public GameObject										modelCamera;
	public GameObject										mcamPlane;
	public GameObject										bgPlane;
	public GameObject										previewPlane;
	public GameObject										mainCamera;
	public GameObject										targetPlane;
	public GameObject										Quad;
	public GameObject										jdtModel;
	public GameObject										smkModel;
	public GameObject										model;
	public GameObject										xtModel;
	public GameObject										bgModel;
	public GameObject										loadingImg;
	public GameObject										cameraLostImg;
	
	public GameObject										effect1;
	public GameObject										effect2;
	public GameObject										effect3;
	public GameObject										effect4;
	
	/// <summary>
	/// Created only by initServerCamera, so it is null whenever the local webcam is used.
	/// </summary>
	public ServerForCamera									camServer;
	public GameObject										serverForCameraObj;

	public GameObject										broadCastObj;

	public bool												openCamServer;
	
	string													ABJdOfStrStr					=	"ABJdOfStr";
	string													openedLessonNumStr				=	"OpenedLessonNum";
	/// <summary>
	/// Only the exact string "true" stored under this key, together with at least one webcam
	/// device, selects the local webcam; any other value selects the socket server.
	/// </summary>
	string													LeTVCameraCheckStr				=	"IsLetvCameraFound";
	string													isGameBackToLevelStr			=	"IsGameBackToLevel";
	
	public Dictionary<string, AudioClip>					audioDict;
	
	public Material											faceMaterial;
	public Texture2D[]										targetImgTexture;

	/// <summary>
	/// May arrive through the reflection copy in GetGameObjectFromManager; if it is still null,
	/// LoadingModelFromAssetBundle parses it from PlayerPrefs.
	/// </summary>
	public JsonData											aBURLJd;
	public bool												abLocalDownload;
	public bool												resourceDownload;

	public AudioSource										gameAS;
	
	private WWW												resBundle;
	private Object											resources;
	private Object											modelPreb;

	private int												openedLessonNum;
	private int												openedLevelNum;
	
	private Component										gameObjectManagerComp;
	
	private Texture2D										texture;
	private Texture2D										previewTexture;
	private Color32[]										colors;
	/// <summary>
	/// A 160x90 single-channel mask built by SetTargetRect. It is 255 where the template image is
	/// transparent. It must match the size of every frame passed to ColorTrack, because copyTo uses
	/// it as a mask.
	/// </summary>
	private Mat												targetMat;
	/// <summary>
	/// Once set by ColorFoundedFunc, yellow detection stops for the rest of the scene.
	/// </summary>
	private bool											foundedTagetColor;
	/// <summary>
	/// Set as the last step of a successful load, so Update never sees half-loaded assets. It stays
	/// false on a bundle error.
	/// </summary>
	private bool											loadingOver;
	
	private bool											setGameControl;
	
	private bool											faceDetect;
	private CascadeClassifier								cascade;
	private MatOfRect										faces;
	private Rect[]											faceRects;
	private float											faceFoundTime;
	
	private AnimatorStateInfo								modelAniState;
	/// <summary>
	/// Last seen state hash, so modelAnimationContorl reacts only when the Animator state changes.
	/// </summary>
	private int												modelAniStateIndex			=	1;
	
	private AnimatorStateInfo								jdtAniState;
	private int												jdtAniStateIndex			=	1;
	/// <summary>
	/// Seconds of detection accumulated with hysteresis. It grows while yellow is seen and is
	/// clamped at 0 when it decays.
	/// </summary>
	private float											foundedTime					=	0;

	
	void Awake(){
		
	}
	
	// Use this for initialization
	void Start () {		
		// Only indices 0 and 2 are filled by the loaders: 0 is shown on targetPlane and sent to
		// phone clients, and 2 supplies the alpha mask.
		targetImgTexture		=	new Texture2D[10];
		audioDict				=	new Dictionary<string, AudioClip>();
		
		// Becomes the path part in "SGGame/22/..." and the JSON key "AB22".
		openedLessonNum			=	22;
				
		// Must run before the GetComponent on modelCamera, since modelCamera arrives through the
		// reflection copy. It also starts the load coroutine, which runs synchronously up to its
		// first yield inside this call.
		GetGameObjectFromManager();

		gameAS				=	modelCamera.GetComponent<AudioSource>();

		// The classifier is loaded from the StreamingAssets path; an empty cascade is only logged,
		// and start-up continues.
		cascade				=	new CascadeClassifier ();
		cascade.load (Utils.getFilePath ("lbpcascade_frontalface.xml", false));
		
		rgbMat				=	new Mat ();

		if (cascade.empty ()) {
			Debug.LogError ("cascade file is not loaded.Please copy from “OpenCVForUnity/StreamingAssets/” to “Assets/StreamingAssets/” folder. ");
		}
		
		// No webcam device, or the PlayerPrefs flag not being "true", routes all frames through
		// the socket server.
		if(WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(LeTVCameraCheckStr) != "true"){
			initServerCamera();
			print("camera not found !!!");
		}else{
			quadQTMat			=	Quad.AddComponent<OpenCVForUnitySample.WebCamTextureToMatSample>();	
			print("camera found !!!");
		}
		
		// Unmirrored scale for the webcam path; Update switches to (-1, 1) when a phone texture is
		// first shown.
		targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale	=	new Vector2(1, 1);
	}


	// Update is called once per frame
	void Update () {
		// Runs before the loading gate so Escape and the Enter keys work while assets load.
		InputDetect ();
		
		if(!loadingOver){
			return;
		}
		
		// One-time transition into the game, triggered when modelAnimationContorl sees the model
		// enter "youdong". setGameControl keeps it from repeating.
		if(!setGameControl && faceDetect){
			setGameControl	=	true;
			gameAS.clip		=	audioDict["try"];
			gameAS.Play ();	
			
			// Added to this same GameObject, so GameControl's reflection lookup for a type name
			// containing "SGGameManager" finds this component.
			gameObject.AddComponent<GameControl>();
			
			bgmAS.loop		=	true;
			bgmAS.Play();
		}


		// On the server path, camServer.texture exists from initServer on, so this block runs
		// every frame and the inner branches decide between a phone frame and the camera-lost
		// screen.
		if((quadQTMat != null && quadQTMat.rgbaMat != null) || (camServer != null && camServer.texture != null)){
			if( camServer != null && camServer.clientConnected){
				// Rows and columns come from the texture's height and width, with 4 channels to
				// hold RGBA pixels.
				Mat	originMat	=	new Mat (camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
				Utils.texture2DToMat (camServer.texture, originMat);
				originMat.copyTo(rgbMat);
				originMat.release();
				
				// The camera-lost image is visible only before a first connection or after a
				// disconnect, so this setup runs once per (re)connection. The Quad texture is
				// assigned only if none is set yet.
				if(cameraLostImg.activeSelf){
					cameraLostImg.SetActive(false);
					mainCamera.GetComponent<Camera>().orthographicSize	=	180f;
					if(Quad.GetComponent<MeshRenderer>().material.mainTexture == null){
						Quad.GetComponent<MeshRenderer>().material.mainTexture				=	camServer.texture;
						targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale	=	new Vector2 (-1, 1);
						Quad.GetComponent<MeshRenderer>().material.mainTextureScale			=	new Vector2 (-1, 1); 
					}
				}
			}else if(WebCamTexture.devices.Length != 0 && PlayerPrefs.GetString(LeTVCameraCheckStr) =="true"){
				// Webcam path: WebCamTextureToMatSample keeps rgbaMat updated, and copyTo resizes
				// rgbMat as needed.
				quadQTMat.rgbaMat.copyTo(rgbMat);
			}else{
				// Neither source has a frame: the camera-lost image is shown and model animation
				// checks are skipped for this frame.
				if(!cameraLostImg.activeSelf){
					cameraLostImg.SetActive(true);
				}
				return;
			}
			
			
			// Flip code 1 mirrors around the vertical axis, so the image behaves like a mirror.
			Core.flip(rgbMat, rgbMat, 1);

			// colors stays null until the first usable frame, so this allocation and SetTargetRect
			// run once.
			if (colors == null) {
				// Frames narrower than 160 are skipped and retried next frame; for example, the
				// server's 1x1 placeholder texture before the first image arrives.
				if(rgbMat.width()<160){
					return;
				}
				
				colors 						= new Color32[rgbMat.width () * rgbMat.height ()];
				texture 						= new Texture2D (rgbMat.width (), rgbMat.height (), TextureFormat.RGBA32, false);
				previewTexture 				= new Texture2D (rgbMat.width (), rgbMat.height (), TextureFormat.RGBA32, false);
				
				mcamPlane.GetComponent<Renderer>().material.mainTexture		=	texture;
				previewPlane.GetComponent<Renderer>().material.mainTexture	=	previewTexture;
				
				print (Quad.transform.lossyScale);
				// The plane's x and z scale follow the Quad's x and y scale divided by 10.
				targetPlane.transform.localScale 	= new Vector3(Quad.transform.localScale.x/10,
																  1,
																  Quad.transform.localScale.y/10);
				
				SetTargetRect();
			}
			
			// Detection continues until ColorFoundedFunc sets the flag.
			if(!foundedTagetColor){
				float	imgRatio			=	(float)rgbMat.width () /(float)rgbMat.height();
				Mat		targetImgMat;
				// A roughly 4:3 frame gets a centred 16:9 band cut out. For example, 640x480 gives
				// partHeight (480 - 360) / 2 = 60 and a rectangle of 640x360 starting at row 60.
				if(imgRatio <= 1.4 && imgRatio >=1.3){
					int	partHeight			=	(int)(rgbMat.height () - 0.5625f*rgbMat.width()) / 2;
					Rect srcRect			=	new Rect (0, partHeight, rgbMat.width (), (int)(0.5625f* rgbMat.width ()));
					targetImgMat			=	new Mat (rgbMat, srcRect);
					// Shrunk to 160x90 to match targetMat exactly; the mask would not line up
					// otherwise.
					Imgproc.resize (targetImgMat, targetImgMat, new Size (160, 90));
				}else{
					targetImgMat			=	new Mat ();
					// Frames of any other ratio are stretched to 160x90 without cropping.
					Imgproc.resize (rgbMat, targetImgMat, new Size (160, 90));
				}
				print("go to DetectColor!!!!!!!!!!");
				
				if(DetectColor(targetImgMat, "yellow")){
					// Growth stops once the value passes 0.2, so it never exceeds 0.2 by more than
					// one frame's deltaTime.
					if(foundedTime <= 0.2f){
						foundedTime			+=	Time.deltaTime;
					}
					
					print("found!!!!!!"+foundedTime);
					// About 0.2 s of continuous detection starts the guide's "found" animation and
					// its looping check on the AudioSource.
					if(foundedTime > 0.2f){
						jdtModel.GetComponent<Animator>().SetBool("found", true);

						if (!jdtModel.GetComponent<AudioSource> ().isPlaying) {
							jdtModel.GetComponent<AudioSource> ().Play ();
						}
					}
				}else{
					// Decay runs at twice the rate of growth, so a full 0.2 s total is lost after
					// about 0.1 s without detection. Only when it reaches 0 is "found" cleared and
					// the sound stopped.
					foundedTime				-=	Time.deltaTime * 2;
					if(foundedTime <= 0){
						foundedTime			=	0;
						print("lost!!!!!!");
						
						jdtModel.GetComponent<Animator>().SetBool("found", false);
						
						if (jdtModel.GetComponent<AudioSource> ().isPlaying) {
							jdtModel.GetComponent<AudioSource> ().Stop ();
						}
					}
				}
				
				// Watches the guide Animator for its "over" state, which ends detection through
				// ColorFoundedFunc.
				jdtModelAnimationContorl();
				
			}
		}
		
		// Runs every frame after loading, even when no camera frame was processed, so the game can
		// start from the model's animation alone.
		modelAnimationContorl ();
	}
	
	/// <summary>
	/// Shows the hint text under cameraLostImg, creating it if the named child is missing, then
	/// creates the socket server. The created text copies the font of the first Text child,
	/// inactive ones included, so cameraLostImg must hold at least one Text.
	/// </summary>
	void initServerCamera(){
		
		if(cameraLostImg.transform.Find("noticeText_tongping") != null){
			cameraLostImg.transform.Find("noticeText_tongping").gameObject.SetActive(true);
		}else{
			GameObject	noticeTextObj	=	new GameObject("noticeText");
			Text		noticeText		=	noticeTextObj.AddComponent<Text>();
			noticeText.font				=	cameraLostImg.GetComponentsInChildren<Text>(true)[0].font;
			noticeText.fontSize			=	15;
			noticeText.text				=	"当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
			noticeText.transform.parent	=	cameraLostImg.transform;
			noticeTextObj.GetComponent<RectTransform>().anchoredPosition3D	=	new Vector3 (-60, -140, 0);
			noticeTextObj.GetComponent<RectTransform>().sizeDelta			=	new Vector2 (317, 75);
			noticeTextObj.transform.localScale	=	new Vector3 (1,1,1);
		}
		
		// The server object is unparented. Its Awake creates the broadcast child and looks up
		// "targetPlane" by name.
		serverForCameraObj		=	new GameObject("ServerForCamera");
		camServer				=	serverForCameraObj.AddComponent<ServerForCamera> ();
	}
	
	void InputDetect(){
		if(Input.GetKeyUp(KeyCode.Escape)){
			// Escape is ignored while the loading image is up.
			if(loadingImg.activeSelf){
				return;
			}
			// With no camera connected, Escape quits to the level scene at once instead of opening
			// the dialog.
			if(cameraLostImg.activeSelf){
				quitBtnEneter();
				return;
			}
			if(quitImg.activeSelf){
				quitImg.SetActive(false);
			}else{
				quitImg.SetActive(true);
				// Selecting Cancel means an immediate Enter press dismisses the dialog rather than
				// quitting.
				EventSystem.current.SetSelectedGameObject(cancelBtn);
			}
		}
		
										
		// Raw key code 10 is cast directly, alongside A and L, as accepted confirm keys.
		KeyCode	enterKeyCodeSamsung		=	(KeyCode)10;
		KeyCode enterKeyCodeOther		=	KeyCode.A;
		if(Input.GetKeyUp(enterKeyCodeSamsung) ||
		   Input.GetKeyUp(enterKeyCodeOther)  ||
		   Input.GetKeyUp(KeyCode.L)){
			
			// The selected object must carry a Button, since its onClick is invoked directly.
			if(EventSystem.current.currentSelectedGameObject != null){
				EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
			}
		}
	}
	
	public void SetTargetRect(){
		// Builds the detection mask from targetImgTexture[2], so that texture must be loaded
		// before the first frame is processed; loadingOver guarantees this.
		Mat targetTex	=	new Mat (targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
		Utils.texture2DToMat(targetImgTexture[2],		targetTex);
		
		List<Mat>	texSplit =	new List<Mat>();
		Core.split(targetTex, texSplit);
		// Keeps only the alpha channel. THRESH_BINARY_INV with 8 turns alpha above 8 into 0 and
		// alpha of 8 or less into 255, so the mask opens only over transparent template pixels.
		targetMat	=	texSplit[3];
		Imgproc.threshold(targetMat, targetMat, 8, 255, Imgproc.THRESH_BINARY_INV);
		
		float	imgRatio			=	(float)targetMat.width () /(float)targetMat.height();
		
		Mat		targetImgMat;
		
		// The same 4:3 crop rule as in Update, so mask and frame cover the same region.
		if(imgRatio <= 1.4 && imgRatio >=1.3){
			int	partHeight			=	(int)(targetMat.height () - 0.5625f*targetMat.width()) / 2;
			Rect srcRect			=	new Rect (0, partHeight, targetMat.width (), (int)(0.5625f* targetMat.width ()));
			print(partHeight + "  , " + (16f/9f) + "  ,  " + targetMat.width () + " , " + targetMat.height() + "  ,  " + srcRect);
			targetImgMat		=	new Mat (targetMat, srcRect);
		}else{
			targetImgMat		=	targetMat;
		}
		
		targetMat	=	targetImgMat;
		// Resized to 160x90, the size every frame is reduced to before ColorTrack.
		Imgproc.resize (targetMat, targetMat, new Size (160, 90));
		
	}
	
	// 判断轨迹颜色 -----------------------------------------------------
	public	bool DetectColor(Mat srcMat, string trackColor){
		// Returns true when the colour mask, limited to the template's open area, forms exactly
		// one outer region that encloses at least one hole.
		bool for_return									=	false;
		
		// ColorTrack returns 255 where the colour is not in range, within the template mask.
		Mat	trackMat	=	ColorTrack(srcMat, trackColor);
		
		//遮罩层处理
		Mat	newSrcMat	=	new Mat();
		// Pixels outside targetMat are left at 0 in the new matrix.
		trackMat						.copyTo(newSrcMat, targetMat);
		Mat	secSrcMat								=	new Mat ();
		// Each findContours call gets its own copy of the image.
		newSrcMat						.copyTo (secSrcMat);

		
		List<MatOfPoint>	matOfPoints				=	new List<MatOfPoint>();
		Mat	thirdSrcMat									=	new Mat();
		// RETR_CCOMP lists outer boundaries and their holes.
		Imgproc.findContours (newSrcMat, matOfPoints, thirdSrcMat, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);

		List<MatOfPoint>	matOfPoints2			=	new List<MatOfPoint>();
		Mat	fourthSrcMat								=	new Mat();
		// RETR_EXTERNAL lists only outer boundaries.
		Imgproc.findContours (secSrcMat, matOfPoints2, fourthSrcMat, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

		// For example, one ring-shaped region gives two CCOMP contours (outer edge and hole) and
		// one external contour, so it passes. Two separate blobs give two external contours and
		// fail.
		if(matOfPoints.Count > 1 && matOfPoints2.Count == 1){
			for_return				=	true;
		}
		
		return for_return;
	}

	/// <summary>
	/// Colors the track.
	/// </summary>
	/// <returns>The track.</returns>
	/// <param name="srcMat">Source mat.</param>
	/// <param name="setResize">Set resize.</param>
	/// <param name="minScalar">Minimum scalar.</param>
	/// <param name="maxScalar">Max scalar.</param>
	public	Mat ColorTrack(Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar){
		Mat	reSrcMat					=	new Mat ();
		Mat	gausBlurMat					=	new Mat ();
		Mat	hsvMat						=	new Mat ();
		Mat	trackMat						=	new Mat ();

		Imgproc.resize (srcMat, reSrcMat, setResize);
		Imgproc.cvtColor (reSrcMat, hsvMat, Imgproc.COLOR_BGR2HSV);
		Core.inRange (hsvMat, minScalar, maxScalar, trackMat);

		Mat	eleMat1				=	new Mat();
		Mat	eleMat2				=	new Mat();
		Mat	eleMat3				=	new Mat();
		
		eleMat1					=	Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (7, 7));
		eleMat2					=	Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (14, 14));
		eleMat3					=	Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (6, 6));
		
		Imgproc.morphologyEx (trackMat, trackMat, Imgproc.MORPH_CLOSE, eleMat1);
		Imgproc.erode (trackMat, trackMat, eleMat3);
		Imgproc.dilate (trackMat, trackMat, eleMat2);
		Imgproc.morphologyEx (trackMat, trackMat, Imgproc.MORPH_CLOSE, eleMat1);
		
		return trackMat;
	}

	/// <summary>
	/// Masks srcMat by targetMat, thresholds a colour range in HSV, cleans the result with
	/// morphology and inverts it. srcMat must be the same size as targetMat (160x90).
	/// </summary>
	public	Mat ColorTrack(Mat srcMat, string trackColor){
		Mat	newSrcMat						=	new Mat();
		
		srcMat							.copyTo(newSrcMat, targetMat);
		Mat	reSrcMat					=	newSrcMat;
		Mat	gausBlurMat					=	new Mat ();
		Mat	hsvMat						=	new Mat ();
		Mat	trackMat						=	new Mat ();
		
		// OpenCV's 8-bit hue runs 0 to 180. "orange" converts with BGR channel order and the other
		// colours with RGB. Any unrecognised name falls back to the blue range.
		if(trackColor	==	"blue"){
			Imgproc.cvtColor (reSrcMat, hsvMat, Imgproc.COLOR_RGB2HSV);
			Core.inRange (hsvMat, new Scalar (100, 72, 165), new Scalar (122, 255, 255), trackMat);
		}else if(trackColor	==	 "orange"){
			Imgproc.cvtColor (reSrcMat, hsvMat, Imgproc.COLOR_BGR2HSV);
			Core.inRange (hsvMat, new Scalar (49, 115, 164), new Scalar (117, 255, 255), trackMat);
		}else if(trackColor ==	"yellow"){
			Imgproc.cvtColor (reSrcMat, hsvMat, Imgproc.COLOR_RGB2HSV);
			
			// Yellow keeps hue 20 to 60, saturation about 56 to 172 and value 239 to 255, which
			// selects bright, lightly saturated pixels.
			Core.inRange (hsvMat, new Scalar (20, 55.78f, 239), new Scalar (60, 171.89f, 255), trackMat);
		}else{
			Imgproc.cvtColor (reSrcMat, hsvMat, Imgproc.COLOR_RGB2HSV);
			Core.inRange (hsvMat, new Scalar (100, 72, 165), new Scalar (122, 255, 255), trackMat);
		}
		
		Mat	eleMat1				=	new Mat();
		Mat	eleMat2				=	new Mat();
		Mat	eleMat3				=	new Mat();
		
		eleMat1					=	Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (7, 7));
		eleMat2					=	Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (14, 14));
		eleMat3					=	Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (7, 7));
		
		// Closing fills small gaps, erosion drops specks, and the larger dilation then regrows and
		// merges what remains before a final close.
		Imgproc.morphologyEx (trackMat, trackMat, Imgproc.MORPH_CLOSE, eleMat1);
		Imgproc.erode (trackMat, trackMat, eleMat3);
		Imgproc.dilate (trackMat, trackMat, eleMat2);
		Imgproc.morphologyEx (trackMat, trackMat, Imgproc.MORPH_CLOSE, eleMat1);
		// Threshold 0 with BINARY_INV turns in-range pixels (255) into 0 and everything else into
		// 255.
		Imgproc.threshold(trackMat, trackMat,  0, 255, Imgproc.THRESH_BINARY_INV);
		
		return trackMat;
	}
	
	//寻找最大连通域
	public	void FindMaxContours(Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea){
		// Finds the outer contours of a copy of src and reports the index and area of the largest
		// one. With no contours, both outputs are 0.
		double area					=	0;
		double maxarea				=	0;
		Mat	hierarchyMat			=	new Mat ();
		Mat	newSrc					=	new Mat ();
		src						.copyTo(newSrc);
		
		int	maxAreaIndex			=	0;
		
		// Contours are added to the caller's list, so the list should be empty on entry for
		// maxIndex to match.
		Imgproc.findContours (newSrc, contours, hierarchyMat, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);
		
		if(contours.Count > 0){
			float[] radius 						= new float[1];
			Point center 							= new Point ();
			
			List<MatOfPoint2f> contours_poly 		= new List<MatOfPoint2f>();
			for( int i = 0; i < contours.Count; i++ ){
				MatOfPoint2f contour_pointf_matrix 	=	new MatOfPoint2f(contours[i].toArray());
				
				contours_poly.Add(contour_pointf_matrix);
				area 							= 	Imgproc.contourArea(contours[i]);
				// A strict comparison keeps the first contour when areas tie.
				if(area > maxarea){
					maxarea							=	area;
					maxAreaIndex					=	i;
				}
			}
		}
		
		maxArea										=	maxarea;
		maxIndex									=	maxAreaIndex;
	}
	
	public	void PlayModelAnimation(){
		
	}
	
	//颜色识别匹配后的方法 -------
	public	void ColorFoundedFunc(){
		// Tells the phone client to stop sending frames, then ends detection and hides the target
		// overlay.
		if(camServer != null){
			camServer.ScanOver();
		}
		
		
		foundedTagetColor	=	true;
		targetPlane.SetActive (false);

		// Timeline from this call: effect1 and modelCamera at 0 s, model at 1 s, effect2 at 3.8 s,
		// effect4 at 18 s, and effect2 hidden again at 20 s. The coroutines belong to this
		// component, so they stop if it is disabled or destroyed.
		StartCoroutine(WaitForSetActive (effect1, true, 0f));
		StartCoroutine(WaitForSetActive (effect2, true, 3.8f));
		StartCoroutine(WaitForSetActive (effect4, true, 18f));
		StartCoroutine(WaitForSetActive (effect2, false, 20f));
		StartCoroutine(WaitForSetActive (modelCamera, true, 0f));
		StartCoroutine(WaitForSetActive (model, true, 1f));

		print("ColorFoundedFunc !!!!!!!!!");
	}
	
	/// <summary>
	/// Plays the given source after the delay.
	/// </summary>
	IEnumerator WaitForPlayAS (AudioSource audioSource, float	second){
		yield return new WaitForSeconds(second);
		
		audioSource.Play();
	}
	
	/// <summary>
	/// Sets the object's active state after waiting the given seconds.
	/// </summary>
	IEnumerator WaitForSetActive (GameObject go, bool act, float	second){
		yield return new WaitForSeconds(second);
		
		go.SetActive(act);
	}
	
	/// <summary>
	/// Compares the current state hash with the cached one, so the state check runs only on
	/// transitions. Entering "youdong" sets faceDetect, which Update uses to start the game.
	/// </summary>
	public	void modelAnimationContorl(){
		modelAniState	=	model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
		
		if(modelAniStateIndex == modelAniState.fullPathHash){
			return;
		}
		
		if(modelAniState.IsName("youdong")){
			faceDetect	=	true;
		}
		
		modelAniStateIndex		= modelAniState.fullPathHash;
	}
	
	/// <summary>
	/// Same change detection for the guide model; entering "over" calls ColorFoundedFunc.
	/// </summary>
	public	void jdtModelAnimationContorl(){
		jdtAniState	=	jdtModel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
		
		if(jdtAniStateIndex == jdtAniState.fullPathHash){
			return;
		}
		
		if(jdtAniState.IsName("over")){
			ColorFoundedFunc();
		}
		
		jdtAniStateIndex		= jdtAniState.fullPathHash;
	}
	
	public	void SetBtnFunc(){
		// Called once from whichever load path finishes; each further call would add duplicate
		// listeners.
		quitBtn.GetComponent<Button>().onClick.AddListener((quitBtnEneter));
		cancelBtn.GetComponent<Button>().onClick.AddListener((cancelBtnEneter));
	}
	
	public	void quitBtnEneter(){
		// Quitting goes through the coroutine so assets are released before the scene changes.
		StartCoroutine(UnloadResources());
	}
	
	public	void backBtnEneter(){
		quitImg.SetActive(true);
	}
	
	public	void cancelBtnEneter(){
		quitImg.SetActive(false);
	}
	
	IEnumerator UnloadResources(){
		// Unload(false) drops the bundle's file data but keeps already loaded objects; the extra
		// frame lets that settle.
		if(resBundle != null && resBundle.assetBundle != null){
			resBundle.assetBundle.Unload(false);
			yield return null;
		}
		
		resources			=	null;
		
		// Clearing the reference first lets UnloadUnusedAssets reclaim the last loaded asset.
		Resources.UnloadUnusedAssets();		
		
		yield return null;
		
		// Written before the scene switch, so the flag is already stored when LevelSG loads.
		PlayerPrefs.SetString(isGameBackToLevelStr, "true");
		
		SceneManager.LoadScene("LevelSG");
		
	}
	
	/// <summary>
	/// Copies values from the sibling GameObjMagSG component into same-named public fields here,
	/// then starts one of the two loaders.
	/// </summary>
	void GetGameObjectFromManager(){
		Component[] components			=	GetComponents<Component>();
		
		foreach(Component comp in components){
			// Exact type-name match. If several match, the last one wins; if none is attached, the
			// GetType call below throws.
			if(comp.GetType().Name == "GameObjMagSG")	{
				gameObjectManagerComp				=	comp;
			}
		}
		
		
		// GetFields without flags returns public fields only, so private state here is never
		// overwritten.
		FieldInfo[] gomFieldInfos		=	gameObjectManagerComp.GetType().GetFields();		
		FieldInfo[] myFieldInfos		=	this.GetType().GetFields();
		
		foreach(FieldInfo gomFieldInfo in gomFieldInfos){
			foreach(FieldInfo myFieldInfo in myFieldInfos){
				if(gomFieldInfo.Name == myFieldInfo.Name){			//	第i个值相同，取出值，使用
					if(gomFieldInfo.Name == "ResDownLoadPath" ||
					   gomFieldInfo.Name == "ddGuideModelPath"	){
						// For these two names, an empty string keeps this component's own value.
						// The source field must not be null, because ToString is called on it.
						if(gomFieldInfo.GetValue(gameObjectManagerComp).ToString() != ""){
							myFieldInfo.SetValue(this, gomFieldInfo.GetValue(gameObjectManagerComp));
						}
					}else{
						// The value must be assignable to this field's type, or SetValue throws.
						myFieldInfo.SetValue(this, gomFieldInfo.GetValue(gameObjectManagerComp));
					}
				}
			}
		}
		
		
		// resourceDownload true loads from the Resources folder; false loads from the asset
		// bundle.
		if(!resourceDownload){
			StartCoroutine(LoadingModelFromAssetBundle());
		}else{
			StartCoroutine(LoadingModelFromResource());
		}
	}
	
	IEnumerator LoadingModelFromResource() {
		// Paths have the form "SGGame/22/model/dyg_0929"; a missing asset leaves modelPreb null
		// and Instantiate throws.
		modelPreb									=	Resources.Load ("SGGame/"+openedLessonNum+"/model/dyg_0929", typeof(GameObject));
		model										=	Instantiate(modelPreb) as GameObject;
		// Kept inactive until ColorFoundedFunc's 1 s timer turns it on.
		model.SetActive(false);
		yield return null;		modelPreb										=	null;
		// The parent is set first, so the following localPosition is relative to modelCamera.
		model.transform.parent						=	modelCamera.transform;
		model.transform.localPosition				=	new Vector3 (0, -0.27f, 1.857f);
		modelAniState								=	model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
		
		modelPreb									=	Resources.Load ("SGGame/"+openedLessonNum+"/model/dyg_x1", typeof(GameObject));
		
		xtModel										=	Instantiate(modelPreb) as GameObject;
		xtModel.SetActive(false);
		yield return null;		modelPreb										=	null;
		xtModel.transform.parent					=	modelCamera.transform;
		xtModel.transform.localPosition				=	new Vector3 (-1, -0.3f, 1.97f);
		
		// bgModel is a clone of xtModel; GameControl.InitGameModel later rescales and repositions
		// it.
		bgModel										=	Instantiate(xtModel);
		bgModel.SetActive(false);
		yield return null;		modelPreb										=	null;
		bgModel.transform.parent					=	modelCamera.transform;
		
		
		resources									=	Resources.Load ("SGGame/"+openedLessonNum+"/Image/dyg1", typeof(Texture2D));
		yield return null;
		// Each yield spreads the loads over frames instead of stalling a single one.
		targetImgTexture[0]							=	resources as Texture2D;
		resources									=	null;
		
		yield return null;
		resources									=	Resources.Load ("SGGame/"+openedLessonNum+"/Image/dyg3", typeof(Texture2D));
		yield return null;
		targetImgTexture[2]							=	resources as Texture2D;
		resources									=	null;
		
		
		yield return null;
		resources									=	Resources.Load ("SGGame/"+openedLessonNum+"/Material/lambert55", typeof(Material));
		yield return null;
		faceMaterial								=	resources as Material;
		resources									=	null;
		
		
		yield return null;
		resources									=	Resources.Load ("SGGame/"+openedLessonNum+"/Audio/zhichulai", typeof(AudioClip));
		yield return null;
		AudioClip	audio1							=	resources as AudioClip;
		resources									=	null;
		yield return null;
		// Clips are keyed by their own asset names. Update, GameControl and xiaotou look them up
		// as "try", "yidong", "xiahu", "xtchenggong" and "xttaopao", and a duplicate name would
		// make Add throw.
		audioDict.Add(audio1.name, audio1);
		
		resources									=	Resources.Load ("SGGame/"+openedLessonNum+"/Audio/xtchenggong", typeof(AudioClip));
		yield return null;
		AudioClip	audio2							=	resources as AudioClip;
		resources									=	null;
		yield return null;
		audioDict.Add(audio2.name, audio2);
		
		resources									=	Resources.Load ("SGGame/"+openedLessonNum+"/Audio/xttaopao", typeof(AudioClip));
		yield return null;
		AudioClip	audio3							=	resources as AudioClip;
		resources									=	null;
		yield return null;
		audioDict.Add(audio3.name, audio3);
		
		resources									=	Resources.Load ("SGGame/"+openedLessonNum+"/Audio/xiahu", typeof(AudioClip));
		yield return null;
		AudioClip	audio4							=	resources as AudioClip;
		resources									=	null;
		yield return null;
		audioDict.Add(audio4.name, audio4);
		
		resources									=	Resources.Load ("SGGame/"+openedLessonNum+"/Audio/yidong", typeof(AudioClip));
		yield return null;
		AudioClip	audio5							=	resources as AudioClip;
		resources									=	null;
		yield return null;
		audioDict.Add(audio5.name, audio5);
		
		resources									=	Resources.Load ("SGGame/"+openedLessonNum+"/Audio/bgm", typeof(AudioClip));
		yield return null;
		AudioClip	audio6							=	resources as AudioClip;
		resources									=	null;
		yield return null;
		audioDict.Add(audio6.name, audio6);
		
		resources									=	Resources.Load ("SGGame/"+openedLessonNum+"/Audio/try", typeof(AudioClip));
		yield return null;
		AudioClip	audio7							=	resources as AudioClip;
		resources									=	null;
		yield return null;
		audioDict.Add(audio7.name, audio7);
		
		bgmAS.clip									=	audioDict[audio6.name];
		
		gameAS.clip									=	audioDict[audio1.name];
		
		SetBtnFunc();
		// Set only after every asset is in place; Update starts frame processing on the next
		// frame.
		loadingOver									=	true;
		// The first template image becomes the overlay that guides where the shape is held.
		targetPlane.GetComponent<MeshRenderer>().material.mainTexture =	targetImgTexture[0];
		loadingImg.SetActive (false);
	}
	
	IEnumerator LoadingModelFromAssetBundle() {	
		if( aBURLJd == null ){
			// Used only when the reflection copy did not supply the JSON.
			aBURLJd			=	JsonMapper.ToObject( PlayerPrefs.GetString (ABJdOfStrStr) );
		}
		
		
		print("openedLessonNum:  "+openedLessonNum );
		// The bundle URL is read from the path GAMESG → AB22 in the JSON.
		string	ResDownLoadPath	=	aBURLJd["GAMESG"]["AB"+openedLessonNum].ToString();
		
		// The local flag replaces the URL with a file path under the application's data folder.
		if(abLocalDownload){
			ResDownLoadPath			=	"file://"+Application.dataPath+"/ABs/AndroidBundle/sggame2ab";
		}
		
		// Version 1 lets the cache serve a bundle already downloaded from the same URL instead of
		// downloading it again.
		resBundle			=	WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
		
		yield return resBundle;
		
		// On error, the buttons are wired and the loading image hidden, but loadingOver stays
		// false, so the only way forward is to quit.
		if(resBundle.error != null){
			Debug.Log("ab 加载 出错  !!!!!");
			SetBtnFunc();
			loadingImg.SetActive (false);
			yield break;
		}
		
		if(resBundle.isDone){
			// The prefabs load asynchronously and the rest synchronously; the positions and the
			// inactive start match LoadingModelFromResource.
			AssetBundleRequest	modelPrebReq		=	resBundle.assetBundle.LoadAssetAsync("dyg_0929", typeof(GameObject));
			
			yield return modelPrebReq;
			
			modelPreb										=	modelPrebReq.asset;
			model											=	Instantiate(modelPreb) as GameObject;
			model.SetActive(false);
			yield return null;		modelPreb										=	null;
			model.transform.parent							=	modelCamera.transform;
			model.transform.localPosition					=	new Vector3 (0, -0.27f, 1.857f);
			modelAniState									=	model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
			
			modelPrebReq									=	resBundle.assetBundle.LoadAssetAsync("dyg_x1", typeof(GameObject));
			yield return modelPrebReq;
			modelPreb										=	modelPrebReq.asset;
			
			xtModel											=	Instantiate(modelPreb) as GameObject;
			xtModel.SetActive(false);
			yield return null;		modelPreb										=	null;
			xtModel.transform.parent						=	modelCamera.transform;
			xtModel.transform.localPosition					=	new Vector3 (-1, -0.3f, 1.97f);
			
			bgModel											=	Instantiate(xtModel);
			bgModel.SetActive(false);
			yield return null;		modelPreb										=	null;
			bgModel.transform.parent						=	modelCamera.transform;
			
			resources										=	resBundle.assetBundle.LoadAsset ("dyg1", typeof(Texture2D));
			yield return null;
			targetImgTexture[0]								=	resources as Texture2D;
			resources										=	null;
			
			yield return null;
			resources	=	resBundle.assetBundle.LoadAsset ("dyg3", typeof(Texture2D));
			yield return null;
			targetImgTexture[2]								=	resources as Texture2D;
			resources										=	null;
			
			
			yield return null;
			resources	=	resBundle.assetBundle.LoadAsset ("lambert55", typeof(Material));
			yield return null;
			faceMaterial									=	resources as Material;
			resources										=	null;
			
			
			yield return null;
			resources	=	resBundle.assetBundle.LoadAsset ("zhichulai", typeof(AudioClip));
			yield return null;
			AudioClip	audio1								=	resources as AudioClip;
			print("audio1: "+ audio1);
			resources										=	null;
			yield return null;
			audioDict.Add(audio1.name, audio1);
			
			resources	=	resBundle.assetBundle.LoadAsset ("xtchenggong", typeof(AudioClip));
			yield return null;
			AudioClip	audio2								=	resources as AudioClip;
			resources										=	null;
			yield return null;
			audioDict.Add(audio2.name, audio2);			
			
			resources	=	resBundle.assetBundle.LoadAsset ("xttaopao", typeof(AudioClip));
			yield return null;
			AudioClip	audio3								=	resources as AudioClip;
			resources										=	null;
			yield return null;
			audioDict.Add(audio3.name, audio3);
			
			resources	=	resBundle.assetBundle.LoadAsset ("xiahu", typeof(AudioClip));
			yield return null;
			AudioClip	audio4								=	resources as AudioClip;
			resources										=	null;
			yield return null;
			audioDict.Add(audio4.name, audio4);
			
			resources	=	resBundle.assetBundle.LoadAsset ("yidong", typeof(AudioClip));
			yield return null;
			AudioClip	audio5								=	resources as AudioClip;
			resources										=	null;
			yield return null;
			audioDict.Add(audio5.name, audio5);
			
			resources	=	resBundle.assetBundle.LoadAsset ("bgm", typeof(AudioClip));
			yield return null;
			AudioClip	audio6								=	resources as AudioClip;
			resources										=	null;
			yield return null;
			audioDict.Add(audio6.name, audio6);

			resources	=	resBundle.assetBundle.LoadAsset ("try", typeof(AudioClip));
			yield return null;
			AudioClip	audio7								=	resources as AudioClip;
			resources										=	null;
			yield return null;
			audioDict.Add(audio7.name, audio7);
			
			bgmAS.clip										=	audioDict[audio6.name];
			
			gameAS.clip										=	audioDict[audio1.name];
			
			SetBtnFunc();
			loadingOver										=	true;
			targetPlane.GetComponent<MeshRenderer>().material.mainTexture	=	targetImgTexture[0];
			yield return null;
			loadingImg.SetActive (false);
			
			// Loaded objects survive this Unload(false), so the instances and clips stay usable.
			resBundle.assetBundle.Unload (false);		
		}
	}
	
	
	
	
	
	/// .......................................................................   ⚿ ⚿ ⚿ GAME !!! 0.0
	public	class	GameControl:MonoBehaviour{
		/// <summary>
		/// The public fields here receive the manager's same-named fields in
		/// GetGameObjectFromManager, so renaming one on either side breaks the copy silently.
		/// </summary>
		public OpenCVForUnitySample.WebCamTextureToMatSample	quadQTMat;
		
		public GameObject	Quad;
		public Mat			rgbaMat;
		
		private CascadeClassifier		cascade;
		private MatOfRect				faces;
		private Rect[]					faceRects;
		
		private Point			center		=	new Point (0.5, 0.5);
		private Texture2D		texture;
		private	Texture2D		faceTexture;
		private	Color32[]		colors;
		private Color32[]		faceColors;
		
		public GameObject		modelCamera;
		
		public GameObject		model;
		public GameObject		xtModel_l;
		public GameObject		xtModel_r;
		public GameObject		xtModel;
		public GameObject		bgModel;
		
		public Material			faceMaterial;
		public GameObject		faceCube;
		
		public	Dictionary<string, AudioClip>	audioDict;
		
		
		/// <summary>
		/// The model's start position; the left/right targets keep its y and z.
		/// </summary>
		private	Vector3							modelPos;
		
		private AnimatorStateInfo				gameAniState;
		private int								tempAniStateInt;
		
		
		private Component						SGGameManager;
		
		/// <summary>
		/// Set at the end of InitGameModel; Update does nothing until then.
		/// </summary>
		private	bool							inited;
		/// <summary>
		/// Blocks overlapping move coroutines so only one move runs at a time.
		/// </summary>
		private	bool							isModelMoving;
		// Use this for initialization
		void Start () {
			// Fields must be copied before InitGameModel reads model, xtModel, bgModel and
			// audioDict.
			GetGameObjectFromManager();
			
			InitGameModel();
		}
		
		// Update is called once per frame
		void Update () {
			
			if(!inited){
				return;
			}
			
			inputDectect();
			
			AniamtorCheck();
		}
		
		void inputDectect(){
			
			if( Input.GetKeyUp(KeyCode.LeftArrow)	||
			    Input.GetKeyUp(KeyCode.RightArrow)	){
				
				// Index 0 is the "yidong" source added first in InitGameModel.
				model.GetComponents<AudioSource>()[0].Play();
				
				if(Input.GetKeyUp(KeyCode.LeftArrow)){
					print("left enter !!!!!");
					// The targets are x = -0.2 for left and 0.2 for right, with y and z from the
					// start position.
					StartCoroutine(foundXiaotou(new Vector3(-0.2f, modelPos.y, modelPos.z)));
				}else{
					print("right enter !!!!!");
					StartCoroutine(foundXiaotou(new Vector3(0.2f, modelPos.y, modelPos.z)));
				}
			}
		}
		
		/// <summary>
		/// Moves the model to distPos, plays a sound, sets "fanyin", then tells the thief on that
		/// side it was found.
		/// </summary>
		IEnumerator foundXiaotou(Vector3	distPos){
			// A press while already moving starts no second move.
			if(isModelMoving){
				yield break;
			}
			
			isModelMoving	=	true;
			int				direct			=	0;
			
			print("distPos: " + distPos);
			// direct is -1 when the target lies toward smaller x, and picks both the step sign and
			// which thief is notified.
			if(model.transform.localPosition.x > distPos.x){
				direct	=	-1;
			}else{
				direct	=	1;
			}
			
			// The y and z of the target equal modelPos, so only the x gap counts. From x = 0 to
			// 0.2, this takes about 20 steps of 0.01 until the gap is within 0.01.
			while(Vector3.Distance(model.transform.localPosition, distPos)	>	0.01f){
				yield return new WaitForFixedUpdate();
				model.transform.Translate(new Vector3(-0.01f, 0, 0)	*	(float)direct);
			}
			
			print("move over!!!");
			// Cleared before the 0.1 s wait, so a new press can start another move during it.
			isModelMoving	=	false;

			model.GetComponents<AudioSource>()[1].Play();
			model.GetComponent<Animator>().SetBool("fanyin", true);
			
			// The short delay lets "fanyin" start before the thief reacts.
			yield return new WaitForSeconds(0.1f);	
			
			// direct -1 notifies the left thief and 1 the right. BeFound only counts if that thief
			// is near the centre.
			if(direct == -1){
				xtModel_l.SendMessage("BeFound");
			}else{
				xtModel_r.SendMessage("BeFound");
			}
		}
		
		/// <summary>
		/// Maps normalised coordinates (0 to 1) to offsets from the Quad's centre in its scaled
		/// mesh size, mirroring x.
		/// </summary>
		Vector2	transformCord(float x, float y){
			float	sizeX			=	Quad.GetComponent<MeshFilter>().mesh.bounds.size.x * Quad.transform.localScale.x;
			float	sizeY			=	Quad.GetComponent<MeshFilter>().mesh.bounds.size.y * Quad.transform.localScale.y;
			
			// For example, with a scaled width of 4, x = 0.75 gives (0.25) * -4 = -1, and x = 0.5
			// gives 0.
			float	distX			=	(x-0.5f) * -sizeX;
			float	distY			=	(y-0.5f) *  sizeY;
			
			return	new Vector2(distX, distY);
		}
		
		void InitGameModel(){
			// Recorded before any movement, as the base for the left and right targets.
			modelPos								=	model.transform.localPosition;
			
			// The order matters: the first added source becomes index 0 ("yidong") and the second
			// index 1 ("xiahu") for GetComponents.
			model.gameObject.AddComponent<AudioSource>().clip	=	audioDict["yidong"];
			model.gameObject.AddComponent<AudioSource>().clip	=	audioDict["xiahu"];
			
			// The loaded xtModel serves as the left thief; a mirrored copy becomes the right one.
			xtModel_l								=	xtModel;
			
			bgModel.transform.parent				=	modelCamera.transform;
			// The cloned background is stretched and pushed behind the thieves before its "bg"
			// trigger fires.
			bgModel.transform.localScale			=	new Vector3 (4.4f, 5.14f, 2);
			bgModel.transform.localPosition			=	new Vector3 (0, -0.09f, 2.258f);
			bgModel.SetActive(true);
			
			bgModel.GetComponent<Animator>().SetTrigger("bg");
			
			
			
			xtModel_r								=	Instantiate(xtModel_l);
			xtModel_r.transform.parent				=	modelCamera.transform;
			xtModel_r.transform.position			=	xtModel_l.transform.position;
			// A negative x scale mirrors the copy, and x = 1 places it opposite the left thief at
			// -1. Its local y and z come from the left thief because both share modelCamera as
			// parent.
			xtModel_r.transform.localScale			=	new Vector3 (-2, 2, 2);
			xtModel_r.transform.localPosition		=	new Vector3 (1, xtModel_r.transform.localPosition.y, xtModel_r.transform.localPosition.z);
			
			// Set before activation, so Update's input handling starts next frame with both
			// thieves present.
			inited									=	true;
			
			xtModel_l.SetActive(true);
			xtModel_r.SetActive(true);
			
			// xiaotou.Start runs later than AddComponent, so audioDict assigned in the same
			// statement is already set when Start reads it.
			xtModel_l.AddComponent<xiaotou>().audioDict	=	audioDict;
			xtModel_r.AddComponent<xiaotou>().audioDict	=	audioDict;
		}
		
		void rModelMove(){
			if(xtModel_l.transform.localPosition.x > -0.38f){
				return;
			}
			
			xtModel_l.transform.Translate(new Vector3 (-0.001f, 0 ,0));
		}
		
		/// <summary>
		/// Only tracks the current state hash; no state triggers any action here.
		/// </summary>
		void AniamtorCheck(){
			gameAniState		=	model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
			
			if(tempAniStateInt == gameAniState.fullPathHash){
				return;
			}
			
			tempAniStateInt		= gameAniState.fullPathHash;
		}
		
		void GetGameObjectFromManager(){
			Component[] components			=	GetComponents<Component>();
			
			foreach(Component comp in components){
				// Contains matches SGGameManager22 on the same GameObject; otherwise the same
				// name-matched copy as the manager's own version.
				if(comp.GetType().Name.Contains("SGGameManager"))	{
					SGGameManager				=	comp;
				}
			}
			
			
			FieldInfo[] gomFieldInfos		=	SGGameManager.GetType().GetFields();		
			FieldInfo[] myFieldInfos		=	this.GetType().GetFields();
			
			foreach(FieldInfo gomFieldInfo in gomFieldInfos){
				foreach(FieldInfo myFieldInfo in myFieldInfos){
					if(gomFieldInfo.Name == myFieldInfo.Name){			//	第i个值相同，取出值，使用
						if(gomFieldInfo.Name == "ResDownLoadPath" ||
						   gomFieldInfo.Name == "ddGuideModelPath"	){
							if(gomFieldInfo.GetValue(SGGameManager).ToString() != ""){
								myFieldInfo.SetValue(this, gomFieldInfo.GetValue(SGGameManager));
							}
						}else{
							myFieldInfo.SetValue(this, gomFieldInfo.GetValue(SGGameManager));
						}
					}
				}
			}
		}


	
		/// <summary>
		/// A thief that slides toward the centre, then either succeeds or is caught and flees. It
		/// resets to its start after either animation and starts again after a random delay.
		/// </summary>
		public	class	xiaotou:MonoBehaviour{
			/// <summary>
			/// Set by BeFound, read only inside the move loop, and cleared by TouDongxi and
			/// RestPosition.
			/// </summary>
			private bool			beifaxian		=	false;
			
			private Animator		ani;
			private AnimatorStateInfo	gameAniState;
			private int					tempAniStateInt	=	0;
			
			/// <summary>
			/// The start position every RestPosition returns to.
			/// </summary>
			private	Vector3				xtmodelPos;
			
			private AudioSource			modelAS1;
			private AudioSource			modelAS2;
			
			private Component						SGGameManager;
			public Dictionary<string, AudioClip>	audioDict;


			// Use this for initialization
			void Start () {
				// The Animator and start position must be captured before the first move begins.
				ani					=	GetComponent<Animator>();
				xtmodelPos			=	transform.localPosition;
				
				// Two separate sources, one for success and one for escape, so either can be
				// stopped independently in TouDongxi.
				modelAS1			=	gameObject.AddComponent<AudioSource>();
				modelAS1.clip		=	audioDict["xtchenggong"];
				modelAS1.playOnAwake	=	false;
				
				modelAS2			=	gameObject.AddComponent<AudioSource>();
				modelAS2.clip		=	audioDict["xttaopao"];
				modelAS2.playOnAwake	=	false;
				
				TouDongxi();
			}
			
			// Update is called once per frame
			void Update () {
				AniamtorCheck ();
			}
			
			/// <summary>
			/// Starts one sneak attempt: clears the found flag, silences both sounds and heads for
			/// x = 0 at the thieves' y and z.
			/// </summary>
			public	void TouDongxi(){
				beifaxian		=	false;
				if(modelAS1.isPlaying){
					modelAS1.Stop();
				}
				if(modelAS2.isPlaying){
					modelAS2.Stop();
				}
				
				StartCoroutine (xtModelMove(new Vector3(0, -0.3f, 1.97f) ) );
			}
			
			
			/// <summary>
			/// Name-matched copy from a component on this object whose type name contains
			/// "SGGameManager".
			/// </summary>
			void GetGameObjectFromManager(){
				Component[] components			=	GetComponents<Component>();
				
				foreach(Component comp in components){
					if(comp.GetType().Name.Contains("SGGameManager"))	{
						SGGameManager				=	comp;
					}
				}
				
				
				FieldInfo[] gomFieldInfos		=	SGGameManager.GetType().GetFields();		
				FieldInfo[] myFieldInfos		=	this.GetType().GetFields();
				
				foreach(FieldInfo gomFieldInfo in gomFieldInfos){
					foreach(FieldInfo myFieldInfo in myFieldInfos){
						if(gomFieldInfo.Name == myFieldInfo.Name){			//	第i个值相同，取出值，使用
							if(gomFieldInfo.Name == "ResDownLoadPath" ||
							   gomFieldInfo.Name == "ddGuideModelPath"	){
								if(gomFieldInfo.GetValue(SGGameManager).ToString() != ""){
									myFieldInfo.SetValue(this, gomFieldInfo.GetValue(SGGameManager));
								}
							}else{
								myFieldInfo.SetValue(this, gomFieldInfo.GetValue(SGGameManager));
							}
						}
					}
				}
			}
			
			/// <summary>
			/// Acts only on state changes. Entering either end state schedules the reset 0.3 s
			/// before that state's length runs out.
			/// </summary>
			void AniamtorCheck(){
				gameAniState		=	ani.GetCurrentAnimatorStateInfo(0);
				
				if(tempAniStateInt == gameAniState.fullPathHash){
					return;
				}
				
				if(gameAniState.IsName ("xiaotouchenggong")  ||
				   gameAniState.IsName ("taozou") ){
					StartCoroutine (RestPosition (gameAniState.length-0.3f, xtmodelPos));	
				}
				
				tempAniStateInt = gameAniState.fullPathHash;
			}
			
			/// <summary>
			/// Steps 0.002 per fixed update until within 0.4 of distPos, or until found.
			/// </summary>
			IEnumerator xtModelMove(Vector3	distPos){
				int		direct							=	0;
				
				if(transform.localPosition.x > distPos.x){
					direct	=	-1;
				}else{
					direct	=	1;
				}
				
				// Start and target share y and z, so only the x gap counts. From x = -1, the loop
				// ends near x = -0.4 after about 300 steps.
				while(Vector3.Distance(transform.localPosition, distPos)	>	0.4f){
					yield return new WaitForFixedUpdate();
					transform.Translate(new Vector3(-0.002f, 0, 0)	*	(float)direct);
					
					// Being found mid-move triggers "taozou", plays the escape sound and abandons
					// the move.
					if(beifaxian){
						
						ani.SetTrigger("taozou");
						
						print("beifaxian!!");
						
						modelAS2.Play ();
						
						break;
					}
				}
				
				// One more frame, then the outcome is decided from the flag.
				yield return null;
				
				// Reaching the stop distance without being found counts as success.
				if(!beifaxian){
					print("move over !!!!!!");
					GetComponent<Animator>().SetTrigger("chenggong");
					
					modelAS1.Play();
				}
			}
			
			/// <summary>
			/// After the animation delay, snaps back to the start, clears the flag and waits 0 to 3
			/// s (the sum of two random spans) before the next attempt.
			/// </summary>
			IEnumerator	RestPosition(float sec, Vector3 resV3){
				yield return new WaitForSeconds(sec);
				
				transform.localPosition			=	resV3;
				beifaxian						=	false;
				
				float	waitTime					=	UnityEngine.Random.Range(0f, 2f);
				float	waitTime2					=	UnityEngine.Random.Range(0f, 1f);
				yield return new WaitForSeconds(waitTime+waitTime2);
				
				TouDongxi();
			}
			
			void OnTriggerEnter(Collider collider){
			}
			
			/// <summary>
			/// Called by GameControl through SendMessage.
			/// </summary>
			void BeFound(){
				print(gameObject.name+"  be found !!!!!");
				// Only counts when the thief is within 0.77 of the centre. Starting from x = ±1,
				// it must have covered at least 0.23 (about 115 steps). A hit after the move loop
				// has ended has no effect until the next reset.
				if(Mathf.Abs(gameObject.transform.localPosition.x) < 0.77f){
					beifaxian	=	true;
				}
			}
		}
	}




	/// <summary>
	/// TCP server for one phone client. Images arrive as type-0 messages and text commands as
	/// type-1. Every disconnect path removes client key 0, closes the socket, re-enables the
	/// broadcast and accepts again.
	/// </summary>
	public class ServerForCamera : MonoBehaviour
	{
		Socket serverSocket;
		Socket serverRevSocket;
		
		/// <summary>
		/// Receive buffer, allocated with maxSize bytes in initServer.
		/// </summary>
		byte[]	result;
		int nclientId;
		bool needSend;
		
		public GameObject serverBroadcast;
		
		public GameObject targetPlane;
		
		public GameObject GameManager;
		
		public float ctime;
		public float sendingInterval;
		
		public RawImage rimg;
		public bool needShowShutterBtn;
		public bool realTimeSending;
		
		// 手动输入发送频率
		public InputField inputSendingInterval;
		
		public int maxSize           = 1024;
		
		public int myProt = 8885;
		public string host                 = "0.0.0.0";			//127.0.0.1 or 0.0.0.0
		/// <summary>
		/// Holds at most the single client under key 0. Add in Accept would throw if key 0 were
		/// still present, which is why each close path removes it first.
		/// </summary>
		Dictionary<int, Socket> clients = new Dictionary<int, Socket>();
		/// <summary>
		/// Received bytes waiting to be split into framed messages.
		/// </summary>
		public List<byte>	que   = new List<byte>();
		Texture2D newTexture;
		public Texture2D texture;
		private bool _init;
		
		public bool clientConnected;
		private bool firstClientConnected;
		private	bool clientLost;
		private	bool getTexture;
		
		
		private	int				checkingTime;
		/// <summary>
		/// Frame counter for the missing-image timeout, reset to -200 by each image and each
		/// disconnect.
		/// </summary>
		private	int				time1				=	-200;
		
		/// <summary>
		/// Adding SvrBroadcast to the active child runs its OnEnable at once, so broadcasting
		/// starts here.
		/// </summary>
		void Awake(){
			serverBroadcast		=	new GameObject ("broadcast");
			serverBroadcast.transform.parent	=	this.gameObject.transform;
			serverBroadcast.AddComponent<SvrBroadcast>();
			
			// Found by name; SendTargetImg reads its texture.
			targetPlane			=	GameObject.Find("targetPlane");
		}
		
		// Use this for initialization
		void Start ()
		{
			initServer ();
		}
		
		public	void	initServer(){
			serverBroadcast.SetActive(true);
			// A 1x1 placeholder that LoadImage resizes when the first image arrives; the manager
			// skips frames narrower than 160.
			texture = new Texture2D(1, 1);
			
			result = new byte[maxSize];
			
			IPAddress ip = IPAddress.Parse(host);
			
			
			serverSocket	=	new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			serverSocket.Bind (new IPEndPoint (ip, myProt));
			// Backlog 10; only one accepted client is kept.
			serverSocket.Listen (10);
			
			// The callback runs on a thread-pool thread, so Accept only sets fields and Update
			// does the Unity work.
			serverSocket.BeginAccept(new AsyncCallback(Accept), serverSocket);
			Debug.Log(string.Format("启动监听{0}成功", serverSocket.LocalEndPoint.ToString()));
		}
		// Update is called once per frame
		void Update ()
		{
			// Picks up Accept's flag on the main thread, answers "ServerAccept", then treats the
			// client as connected.
			if (firstClientConnected)
			{
				firstClientConnected			=	false;
				sendAllClient (Encoding.Default.GetBytes("ServerAccept"), 1);
				clientConnected			=	true;
			}
			
			if (clientConnected)
			{
				checkingTime++;
				// Drains the socket into que before parsing.
				tryRecv ();
				while (true)
				{
					// Parses every complete message queued this frame.
					Msg msg = tryGetMsg ();
					if (msg == null)
					{
						// Counts frames without a complete message only while images are being
						// requested and the link is not already marked lost.
						if(getTexture){
							if(!clientLost){
								time1++;
								print("time1:   "+ time1);
								
								// Starting from -200, the link counts as lost after 301 frames
								// without any message, about 5 s at 60 frames per second.
								if(time1 > 100){
									print("disconnect!!!!   "+time1);
									clientLost	=	true;
									
									
									time1		=	-200;
									
									CloseSocket();
								}
							}
						}
						
						break;
					}
					
					// Type 0 carries encoded image bytes; decoding replaces the texture the
					// manager reads.
					if (msg.types == 0)
					{
						time1	=	-200;
						
						texture.LoadImage (msg.data);
					}
					else if (msg.types == 1)
					{
						string recvMsg		=	Encoding.Default.GetString (msg.data);
						
						print ( Encoding.Default.GetString (msg.data));
						
						switch (recvMsg){
						case "ClientReady":
							// Handled only while broadcasting, so a repeated ready message from
							// the same connection is ignored. The reply stops the broadcast,
							// starts image requests and sets shutter visibility.
							if(serverBroadcast.activeSelf){
								serverBroadcast.SendMessage("StopBroadcast");
								
								serverBroadcast.SetActive(false);
								
								sendAllClient (Encoding.Default.GetBytes("ServerReady"), 1);
								clientLost			=	false;
								
								GetTextureFromClient();
								ShowShutterBtn(needShowShutterBtn);
							}
							break;
						case "take photo":
							break;	
						case "GetTempletImg":
							print("SendTargetImg!!!!");
							
							SendTargetImg();
							break;
						// The client closing: its socket is dropped and the server waits for the
						// next connection.
						case "clientClosed":
							
							print("clientClosed!!!!");
							serverRevSocket.Close();	
							clients.Remove(0);
							clientConnected		=	false;
							
							serverBroadcast.SetActive(true);
							ServerReAccept();
							break;
						// CloseSocket already re-enables the broadcast and re-accepts; the timeout
						// is reset.
						case "ClientPause":
							print("ClientPause!!!! ");
							
							CloseSocket();
							
							clientLost	=	true;
							time1		=	-200;
							break;
						default:
							break;
						}
					}
					else {
						print("error!!!!!");
					}
				}
			}
		}
		
		/// <summary>
		/// Sends the current overlay texture as PNG with type 0. EncodeToPNG needs a readable
		/// Texture2D.
		/// </summary>
		public	void SendTargetImg(){
			Texture2D			tongpingTex		=	targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;	
			print(tongpingTex.format);
			
			sendAllClient(tongpingTex.EncodeToPNG(), 0);
		}
		
		/// <summary>
		/// getTexture enables the missing-image timeout in Update.
		/// </summary>
		public	void GetTextureFromClient(){
			getTexture		=	true;
			
			sendAllClient (Encoding.Default.GetBytes("get texture"), 1);
		}
		
		public	void ShowShutterBtn(bool needShowShutterBtn){
			if(needShowShutterBtn){
				sendAllClient (Encoding.Default.GetBytes("show shutter button"), 1);
			}else{
				sendAllClient (Encoding.Default.GetBytes("hide shutter button"), 1);
			}
		}
		
		
		/// <summary>
		/// Turns the timeout off and asks the client to stop sending.
		/// </summary>
		public	void StopGetTextureFromClient(){
			getTexture		=	false;
			
			sendAllClient (Encoding.Default.GetBytes("stop get texture"), 1);
		}
		
		/// <summary>
		/// Called from ColorFoundedFunc once detection succeeds.
		/// </summary>
		public	void ScanOver(){
			getTexture		=	false;
			sendAllClient (Encoding.Default.GetBytes("scan over"), 1);
		}
		
		
		void OnGUI()
		{
		}
		
		
		// 接收客户端链接
		void Accept(IAsyncResult iar)
		{
			// AsyncState carries the listening socket passed to BeginAccept.
			Socket serverSocket	=	(Socket)iar.AsyncState;
			
			Socket	AccepedClinet;
			// EndAccept throws ObjectDisposedException after the listener is closed in OnDestroy;
			// that ends the callback quietly.
			try { AccepedClinet	=	serverSocket.EndAccept (iar); } catch (ObjectDisposedException) { return; }
			
			if (AccepedClinet != null)
			{
				lock (clients)
				{
					// Locked because this runs off the main thread.
					clients.Add (0, AccepedClinet);
				}

				Debug.Log("a new client is come.");
				
				// Update on the main thread reads this flag to finish the handshake.
				firstClientConnected		=	true;
				
				serverRevSocket				=	clients[0];
			}
		}
		
		
		/// <summary>
		/// Starts one more asynchronous accept on the same listener.
		/// </summary>
		public	void	ServerReAccept(){
			serverSocket.BeginAccept(new AsyncCallback(Accept), serverSocket);
		}
		
		public	void	CheckClienStillOn(string	str){
			sendAllClient(Encoding.Default.GetBytes(str), 1);
		}

		/// <summary>
		/// Copies whatever bytes are already available into que without blocking. A receive error
		/// marks the link lost and closes it.
		/// </summary>
		private void tryRecv ()
		{
			while (serverRevSocket.Available > 0)
			{
				try
				{
					
					// Reads at most maxSize bytes per call; the loop repeats while more is
					// available.
					int count		=	serverRevSocket.Receive (result);
					
					for (var i = 0; i < count; i++)
					{
						que.Add (result[i]);
					}
				}
				catch (Exception e)
				{
						Debug.LogException (e);
					clientLost	=	true;
					time1		=	-200;
					CloseSocket();
					break;
				}
			}
		}
		
		
		/// <summary>
		/// Frame layout: 4-byte length, 4-byte type, then length bytes of payload. Returns null
		/// until a whole frame is queued.
		/// </summary>
		public Msg tryGetMsg ()
		{
			// At least 9 bytes are needed, so a frame with an empty payload waits for one more
			// byte to arrive.
			if (que.Count > 8)
			{
				byte[] datasenjing		=	que.GetRange(0, 4).ToArray();
				// BitConverter uses the machine's byte order, so the client must send headers in
				// the same order.
				int length				=	BitConverter.ToInt32 (datasenjing, 0);

				// A length below 0 or above 16 MiB drops the connection, and CloseSocket clears
				// que.
				if (length < 0 || length > 16 * 1024 * 1024)
				{
					CloseSocket();
					return null;
				}

				byte[] types			=	que.GetRange(4, 4).ToArray();
				int msgTypes			=	BitConverter.ToInt32(types, 0);

				// For example, length 5 and type 1 need 13 queued bytes; with 12, nothing is
				// returned and the bytes stay.
				if (que.Count >= 8 + length)
				{
					Msg msg		= new Msg ();

					msg.len				=	length;
					msg.types			=	msgTypes;
					
					msg.data			=	que.GetRange (8, length).ToArray ();
					
					// Removes exactly one frame, leaving any following bytes for the next call.
					que.RemoveRange (0, 8 + length);
						
					return msg;
				}
				
			}
			
			return null;
		}
		
		/// <summary>
		/// Encodes the text as ASCII, unlike the byte[] callers, which use Encoding.Default.
		/// </summary>
		public void sendAllClient (string msg, int bytesType)
		{
			// Iterates a copy, because a failed send can call CloseSocket, which removes from
			// clients.
			foreach (KeyValuePair<int, Socket> keyValuePar in new List<KeyValuePair<int, Socket>>(clients))
			{
				sendMsg (keyValuePar.Key, Encoding.ASCII.GetBytes (msg), bytesType);
			}
		}
		
		public void sendAllClient (byte[] msg, int bytesType)
		{
			foreach (KeyValuePair<int, Socket> keyValuePar in new List<KeyValuePair<int, Socket>>(clients))
			{
				sendMsg (keyValuePar.Key, msg, bytesType);
			}
		}

		/// <summary>
		/// Writes the same frame layout tryGetMsg reads: length, type, then payload.
		/// </summary>
		void sendMsg (int cid, byte[] bs, int bytesType)
		{
			Socket myClientSocket				=	clients[cid];
			
			print("myClientSocket.Connected:  " +myClientSocket.Connected+ " ,  Available: "+myClientSocket.Available );
			
			try
			{
				// Three separate Send calls: the 4-byte length, the 4-byte type, and the data.
				myClientSocket.Send (BitConverter.GetBytes (bs.Length));
				myClientSocket.Send (BitConverter.GetBytes (bytesType));
				
				myClientSocket.Send (bs);
			}
			catch (Exception e)
			{
				Debug.LogException (e);
				// A send error closes the link only when the socket reports itself disconnected;
				// otherwise it is just logged.
				if (!myClientSocket.Connected) {
						clientLost			=	true;
						CloseSocket();
					
					time1		=	-200;
				}
			}
		}
		
		public void removeClient (int cid)
		{
			lock (clients)
			{
				clients.Remove (cid);
			}
		}
		
		/// <summary>
		/// Tears down the client link and returns the server to waiting: close, forget key 0,
		/// broadcast again and accept again.
		/// </summary>
		public void CloseSocket ()
		{
			print("CloseSocket!!!");
			if(serverRevSocket	== null){
				return;
			}
			
			try
			{
				//Shutdown后不能再继续进行数据的读写操作
				serverRevSocket.Shutdown (SocketShutdown.Both);
			}
			
			catch (Exception e)
			{
				Debug.LogException (e);
			}
			
			// Closed even if Shutdown threw.
			serverRevSocket.Close ();
			
			clients.Remove (0);
			clientConnected		=	false;
			
			// Re-enabling runs SvrBroadcast.OnEnable, which starts a new broadcast thread.
			serverBroadcast.SetActive(true);
			
			ServerReAccept();
			
			// Leftover bytes from a cut-off frame would corrupt the next client's stream.
			if(que.Count != 0){
				que.Clear();
			}
		}
		
		void	OnApplicationPause(bool pauseStatus)
		{
			// On pause, the client link is closed.
			if(pauseStatus){
				CloseSocket();
			}else{
				// On resume, a connection that Accept completed but Update has not yet processed
				// is dropped and accepting restarts.
				if(firstClientConnected){
					firstClientConnected		=	false;
					serverRevSocket.Close();
					clients.Remove(0);
					clientConnected		=	false;
					
					serverBroadcast.SetActive(true);
					ServerReAccept();
				}
			}
		}
		
		void OnDestroy ()
		{
			print("OnDestroy!!!!!!!!!!");
			
			// Closing the listener ends any pending BeginAccept through the exception Accept
			// catches.
			serverSocket.Close();
			if(serverRevSocket != null){
				
				try{
					serverRevSocket.Shutdown(SocketShutdown.Both);
				}catch{}
				
				serverRevSocket.Close ();
			}
		}
		
	}
	
	
	
	
	
	
	/// <summary>
	/// One parsed frame: payload length, type (0 image, 1 text here) and payload bytes.
	/// </summary>
	public	class Msg
	{
		public int len;
		public int types;
		public byte[] data;
		
		public	Msg ()
		{
			len     = 0;
			types       = 0;
			data    = null;
		}
		
	}
	
	
	/// <summary>
	/// Repeatedly sends this device's local IPv4 address and model name by UDP so a client can find
	/// the server.
	/// </summary>
	public class SvrBroadcast : MonoBehaviour{
		/// <summary>
		/// Socket, target and payload are static, so all instances share them and each OnEnable
		/// replaces them.
		/// </summary>
		private static Socket sock;
		private static IPEndPoint iep1;
		private static byte[] data;
		
		private	Thread		thread1;
		
		
		Socket serverSocket;
		
		private	bool		startBroadcast;
		
		public string host                 = "0.0.0.0";			//127.0.0.1 or 0.0.0.0
		void OnEnable () {
			sock 				=	new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			// The target address comes from PlayerPrefs "BroadcastAddress", with the limited
			// broadcast address as default, on port 9050.
			iep1 				=	new IPEndPoint(System.Net.IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", System.Net.IPAddress.Broadcast.ToString())), 9050);
			
			String hostname		=	Dns.GetHostName();  
			IPAddress[] arr		=	Dns.GetHostAddresses(hostname);
			
			string localip		=	string.Empty;
			
			// Takes the first non-loopback IPv4 address of this host; IPv6 addresses are skipped.
			for(int i=0;i<arr.Length;i++)  
				//屏蔽IPV6  
				if(arr[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(arr[i]))  
				{
					print(arr[i].ToString());
					localip			=	arr[i].ToString();
					break;  
				}  
			
			// With no such address, nothing is sent and no thread starts.
			if(localip == string.Empty){
				return;
			}
			
			//获取设备名称
			string	deviceName	=	SystemInfo.deviceModel;
			
			
			// The payload is the IP, then "*DeviceName:*", then the device model.
			data				=	Encoding.Default.GetBytes(localip+ "*DeviceName:*"+deviceName);
			
			// Broadcast permission is required before sending to a broadcast address. One packet
			// goes out immediately.
			sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
			sock.SendTo ( data , iep1 );
			
			startBroadcast		=	true;
			// A background thread then repeats the send every 2 s until startBroadcast is cleared.
			thread1				=	new Thread (BroadcastMessage);
			thread1.Start();
		}
		
		private	void	BroadcastMessage(){
			while(startBroadcast){
				sock.SendTo ( data , iep1 );
				Thread.Sleep(2000);
				print("send!!!!!!");
			}
		}
		
		/// <summary>
		/// Invoked through SendMessage from ServerForCamera on "ClientReady"; clearing the flag
		/// ends the thread's loop.
		/// </summary>
		void StopBroadcast(){
			startBroadcast	=	false;
			
			sock.Close();
			print("StopBroadcast!!!!!!");
		}
		
		
		// Update is called once per frame
		void Update () {
			
		}
		
		
		void OnApplicationPause(bool pauseStatus){
		}
		
		/// <summary>
		/// Disabling the object aborts a still-running thread and closes the socket.
		/// </summary>
		void OnDisable(){
			if(thread1 != null){
				if(thread1.IsAlive){
					thread1.Abort();
					sock.Close();
					print("OnDisable!!!!!!");
				}
			}
		}
	}
}
