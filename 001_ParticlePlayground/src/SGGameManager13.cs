/*
 * Runs a camera-driven mini game. Each frame it takes an image from either a local webcam
 * component or a phone that streams frames over TCP, mirrors it, crops and scales it to 160x90,
 * and checks whether a colored region fills a target shape; once that holds past a short delay,
 * animator states move the game into its second stage. At Start, fields are copied by reflection
 * from a sibling component, then coroutines load the model, textures, sprite and audio clips from
 * Resources or an asset bundle and set loadingOver, which gates Update. When the main model's
 * animator enters the "youdong" state, Update adds the nested GameControl, whose two xiaotou
 * copies slide across the screen and can be caught with the arrow keys while ScoreMananger counts
 * points over a 60-second slider. ServerForCamera exchanges length-and-type framed messages with
 * one phone client, and SvrBroadcast advertises this device's IP over UDP until that client is
 * ready.
 */
using UnityEngine;
using System;
using System.Collections;
using OpenCVForUnity;
using OpenCVForUnitySample;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LitJson;

/// <summary>
/// SG game manager13. ↓
/// </summary>
public class SGGameManager13 : MonoBehaviour
{
	/// <summary>
	/// Set only when a local webcam is used; in that case its rgbaMat is the frame source Update
	/// copies from, and it stays null on the phone path.
	/// </summary>
	public WebCamTextureToMatSample quadQTMat;

	/// <summary>
	/// Working frame shared across Update: filled from whichever source is active, mirrored in
	/// place, then cropped and scaled for detection.
	/// </summary>
	public Mat rgbMat;


	#region public----------------------------------------------------------------------------

	#region AudioSource--------------------------
	/// <summary>
	/// Like the other public fields, these can be overwritten at Start by GetGameObjectFromManager
	/// when the GameObjMagSG component has a public field with the same name and a compatible type.
	/// </summary>
	public AudioSource effectAS1;
	public AudioSource effectAS2;
	public AudioSource effectAS3;
	public AudioSource effectAS4;
	/// <summary>
	/// Gets the "bgm" clip when loading ends, and starts looping only when GameControl is added.
	/// </summary>
	public AudioSource bgmAS;

	#endregion
	#region Cube,plane--------------------------
	
	public GameObject quitImg;
	public GameObject quitBtn;
	public GameObject cancelBtn;
	/// <summary>
	/// The model camera.
	/// </summary>
	public GameObject modelCamera;
	/// <summary>
	/// mcamPlane and previewPlane receive textures sized to the first usable frame.
	/// </summary>
	public GameObject mcamPlane;
	public GameObject bgPlane;
	public GameObject previewPlane;
	public GameObject mainCamera;
	/// <summary>
	/// Shows the t1 image after loading and is hidden once the color is found; ServerForCamera
	/// looks up an object named "targetPlane" and sends its main texture to the phone as a PNG.
	/// </summary>
	public GameObject targetPlane; 
	/// <summary>
	/// Gets a WebCamTextureToMatSample on the local camera path; on the phone path it shows the
	/// streamed texture, mirrored.
	/// </summary>
	public GameObject Quad; 
	/// <summary>
	/// Its Animator has a bool "found" and a state "over"; entering "over" triggers
	/// ColorFoundedFunc.
	/// </summary>
	public GameObject jdtModel; 
	public GameObject smkModel;
	/// <summary>
	/// Replaced by the instantiated prefab, parented under modelCamera and kept inactive until
	/// ColorFoundedFunc turns it on after one second.
	/// </summary>
	public GameObject model;
	/// <summary>
	/// The loaded xt prefab instance; GameControl uses it as the left copy and clones it for the
	/// right one, and bgModel is a clone of it.
	/// </summary>
	public GameObject xtModel;
	public GameObject bgModel;
	/// <summary>
	/// Hidden when loading ends or the asset bundle fails; while it is visible, Escape is ignored.
	/// </summary>
	public GameObject loadingImg;
	/// <summary>
	/// Shown when a phone server exists but no client is connected; while it is visible, Escape
	/// quits at once.
	/// </summary>
	public GameObject cameraLostImg;
	/// <summary>
	/// Replaced by the instance created in LoadingGameUIPrefab, which must have a child named
	/// "winImg" for InputDetect.
	/// </summary>
	public GameObject gameUI;
	public GameObject effect1;
	public GameObject effect2;
	public GameObject effect3;
	public GameObject effect4;
	#endregion

	#region others-------------------------
	/// <summary>
	/// Keyed by each clip's asset name. Update, GameControl and xiaotou look up "try", "yidong",
	/// "xiahu", "xtchenggong" and "xttaopao", and Add throws if two clips share a name.
	/// </summary>
	public Dictionary<string,AudioClip> audioDict;
	public Material faceMaterial;
	/// <summary>
	/// The target image texture.
	/// </summary>
	public Texture2D[] targetImgTexture;
	/// <summary>
	/// The A URLJD.
	/// </summary>
	public JsonData aBURLJd;
	public bool abLocalDownload;
	/// <summary>
	/// Chooses Resources loading when true, asset bundle loading when false.
	/// </summary>
	public bool resourceDownload;
	/// <summary>
	/// The game AS.
	/// </summary>
	public AudioSource gameAS;

	/// <summary>
	/// The object sprite.
	/// </summary>
	public Sprite objSprite;

	/// <summary>
	/// Created only when no local camera is used; Update reads its texture and clientConnected.
	/// </summary>
	public ServerForCamera camServer;
	public GameObject serverForCameraObj;
	public GameObject broadCastObj;
	public bool openCamServer;


	#endregion

	#endregion---------------------------------------------------------


	#region private------------------------------------------------------------------------------------------------
	//--------------------------------------------
	string ABJdOfStrStr= "ABJdOfStr";
	/// <summary>
	/// PlayerPrefs keys used by this class.
	/// </summary>
	string openedLessonNumStr= "OpenedLessonNum";
	/// <summary>
	/// The stored value must be exactly "true", together with at least one webcam device, for the
	/// local camera path; any other value selects the phone server.
	/// </summary>
	string LeTVCameraCheckStr = "IsLetvCameraFound";
	/// <summary>
	/// Set to "true" just before the LevelSG scene is loaded.
	/// </summary>
	string isGameBackToLevelStr= "IsGameBackToLevel";
	//--------------------------------------------
	WWW resBundle;
	/// <summary>
	/// Temporary holder for each asset while it is loaded; cleared right after it is cast into its
	/// typed field.
	/// </summary>
	UnityEngine.Object resources;
	UnityEngine.Object modelPreb;
	/// <summary>
	/// The opened lesson number.
	/// </summary>
	private int openedLessonNum;
	/// <summary>
	/// The opened level number.
	/// </summary>
	private int openedLevelNum;
	/// <summary>
	/// The game object manager comp.
	/// </summary>
	Component gameObjectManagerComp;
	#endregion---------------------------------------------------------------------------------------------------


	#region openCV part--------------------

	// Texture
	Texture2D texture;
	Texture2D previewTexture;

	// Colors
	Color32[] colors;

	// Tagiet Mat
	private Mat targetMat;

	// bool set
	private bool foundedTagetColor;
	/// <summary>
	/// Set only at the end of a successful asset load; before that, Update only handles input.
	/// </summary>
	private bool loadingOver;
	/// <summary>
	/// Makes the GameControl setup in Update run once.
	/// </summary>
	private bool setGameControl;
	/// <summary>
	/// Set only by modelAnimationContorl when the model enters "youdong"; nothing here resets it.
	/// </summary>
	private bool faceDetect;
	/// <summary>
	/// Loaded in Start; if it comes back empty, an error is logged.
	/// </summary>
	private CascadeClassifier cascade;
	private MatOfRect faces;
	private OpenCVForUnity.Rect[] faceRects;
	private float faceFoundTime;
	//ANimatorStateInfo
	private AnimatorStateInfo modelAniState;
	private AnimatorStateInfo jdtAniState;
	/// <summary>
	/// Seconds of continuous detection; it grows only while at or below 0.2 and decays twice as
	/// fast on misses, clamped at 0.
	/// </summary>
	private float foundedTime;
	/// <summary>
	/// Last seen fullPathHash; it starts at 1, so the first real state read counts as a change.
	/// </summary>
	int modelAniStateIndex=1;
	int jdtAniStateIndex=1;
	#endregion------------------------------

	#region init something----------------------
	/// <summary>
	/// Keeps the screen from dimming while the game waits for camera input.
	/// </summary>
	private void Awake()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
		// Ten slots, but the loaders fill only index 0 (t1, shown on targetPlane) and index 2 (t3,
		// the mask source).
		targetImgTexture = new Texture2D[10];
		audioDict = new Dictionary<string, AudioClip>();
       // Fixed lesson number used in Resources paths ("SGGame/13/...") and in the bundle key
       // "AB13".
       openedLessonNum =13;
		//------------------------
		GetGameObjectFromManager();
		// The loaders later assign gameAS.clip; they yield many frames first, so this runs before
		// that.
		gameAS = modelCamera.GetComponent<AudioSource>();
		cascade = new CascadeClassifier();
		// Reads the cascade XML through the library's StreamingAssets path helper.
		cascade.load(Utils.getFilePath("lbpcascade_frontalface.xml", false));
		//Initial mat 
		rgbMat = new Mat ();
		if (cascade.empty())
		{
			Debug.LogError("cascade file is not loaded." + "Please copy from “OpenCVForUnity/StreamingAssets/” to “Assets/StreamingAssets/” folder. ");
		}
		// Uses the phone server if there is no webcam device or the PlayerPrefs flag is not
		// "true"; Update checks the same condition to pick its source.
		if(WebCamTexture.devices.Length==0||PlayerPrefs.GetString(LeTVCameraCheckStr)!= "true")
		{
			initServerCamera();
			MonoBehaviour.print("camera not found !!!");
		}

		else
		{
			// The added component fills rgbaMat only later, so Update checks it for null before
			// use.
			quadQTMat=Quad.AddComponent<WebCamTextureToMatSample>();
			MonoBehaviour.print("camera found !!!");
		}
		// Resets the target texture scale; the phone path flips it to (-1,1) when the first client
		// frame arrives.
		targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale=new Vector2(1,1);
	}
	#endregion----------------------------

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		// Runs before the loadingOver check, so Escape and button keys work during loading.
		InputDetect();
		//if game not start or start over,return
		if(!loadingOver) return;

		//------initGameControl
		if(!setGameControl && faceDetect)
		{
			// One-time setup after the model reaches "youdong": play the "try" clip, add
			// GameControl (whose Start copies fields from this component), and start the looping
			// background music.
			setGameControl=true;
			gameAS.clip=audioDict["try"];
			gameAS.Play();
			gameObject.AddComponent<GameControl>();
			bgmAS.loop=true;
			bgmAS.Play();
		}
		//------------------------
		if((quadQTMat!=null&&(quadQTMat.rgbaMat!=null))||(camServer!=null&&camServer.texture!=null))
		{
			// A source exists if the webcam mat is ready or a server texture exists; a connected
			// phone client takes priority and its texture is decoded into a new 4-channel Mat of
			// the texture's size, copied into rgbMat, then released.
			if(camServer!=null&&camServer.clientConnected)
			{
				Mat _srcMat=new Mat (camServer.texture.height,camServer.texture.width,CvType.CV_8UC4);
				Utils.texture2DToMat(camServer.texture,_srcMat);
				_srcMat.copyTo(rgbMat);
				_srcMat.release();
				// First frame after the lost-camera overlay: hide it, set the orthographic size,
				// and if Quad has no texture yet, show the phone texture mirrored on both Quad and
				// targetPlane.
				if(cameraLostImg.activeSelf)
				{
					cameraLostImg.SetActive(false);	
					mainCamera.GetComponent<Camera>().orthographicSize=180;
					if(Quad.GetComponent<MeshRenderer>().material.mainTexture==null)
					{
						Quad.GetComponent<MeshRenderer>().material.mainTexture=camServer.texture;
						targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale=new Vector2(-1,1);
						Quad.GetComponent<MeshRenderer>().material.mainTextureScale=new Vector2(-1,1);
					}
				}
			}
			else if(WebCamTexture.devices.Length!=0 && PlayerPrefs.GetString(LeTVCameraCheckStr)== "true")
			{
				// Same condition Start used to add the webcam component, so quadQTMat is set here.
				quadQTMat.rgbaMat.copyTo (rgbMat);
			}
			else 
			{
				// A server exists but has no client: show the overlay and return, skipping
				// detection and modelAnimationContorl for this frame.
				if(!cameraLostImg.activeSelf)
				{
					cameraLostImg.SetActive(true);
				}
				return;
			}

			// flipCode 1 mirrors around the vertical axis, in place.
			Core.flip(rgbMat, rgbMat, 1);
			//1.1 init something
			if (colors == null){
				// Setup on the first frame at least 160 pixels wide; narrower frames end Update
				// early. SetTargetRect, called below, needs targetImgTexture[2], which loadingOver
				// guarantees.
				if(rgbMat.width()<160)return;
				colors = new Color32[rgbMat.width()*rgbMat.height()];
				texture=new Texture2D(rgbMat.width(),rgbMat.height(),TextureFormat.RGBA32, false);
				previewTexture=new Texture2D(rgbMat.width(),rgbMat.height(),TextureFormat.RGBA32, false);
				mcamPlane.GetComponent<Renderer>().material.mainTexture=texture;
				previewPlane.GetComponent<Renderer>().material.mainTexture=previewTexture;
				MonoBehaviour.print(Quad.transform.lossyScale);
				// A Unity plane spans 10 units where a quad spans 1, so dividing by 10 matches
				// sizes; for example a Quad scale of (320,180) gives a plane scale of (32,1,18).
				targetPlane.transform.localScale= new Vector3(Quad.transform.localScale.x/10,1,Quad.transform.localScale.y/10);
				//1.2 create target mat
				SetTargetRect();
			}
			//check Target ,唯一目的为设置 targetMat
			if(!foundedTagetColor)
			{
				// Frames with an aspect between 1.3 and 1.4 (4:3 is 1.333) are cropped to a
				// centered 16:9 band first. For 640x480, the band height is 0.5625*640=360,
				// offsetY=(480-360)/2=60, the ROI is (0,60,640,360), then it is scaled to 160x90.
				// Other frames, such as 1280x720, are scaled straight to 160x90.
				float tmpScale=(float)rgbMat.width()/(float)rgbMat.height();
				Mat tmpMat;
				if(tmpScale<=1.4 && tmpScale>=1.3)
				{
					int offsetY=(int)((rgbMat.height()-0.5625f*rgbMat.width()))/2;
					OpenCVForUnity.Rect roi1=new OpenCVForUnity.Rect(0,offsetY,(int)(rgbMat.width()),(int)(0.5625f*rgbMat.width()));
					tmpMat=new Mat(rgbMat,roi1);
					// The destination size differs from the ROI, so resize gives tmpMat new
					// storage and rgbMat itself is not altered.
					Imgproc.resize(tmpMat,tmpMat,new Size(160,90f));
				}
				else
				{
					tmpMat=new Mat();
					Imgproc.resize(rgbMat,tmpMat,new Size(160,90));
				}
				//Detect Color 来改变red red 配对完成情况
				if(DetectColor(tmpMat,"orange"))
				{
					// DetectColor with "orange" picks that branch's HSV range in ColorTrack. At 60
					// fps, about 13 consecutive hits push foundedTime past 0.2, which sets "found"
					// and starts the jdt audio if it is not playing.
					if(foundedTime<=0.2f)
					{
						foundedTime+=Time.deltaTime;
					}
					print("found!!!!!!"+foundedTime);
					if(foundedTime>0.2f)
					{
						jdtModel.GetComponent<Animator>().SetBool("found",true);
						if(!jdtModel.GetComponent<AudioSource>().isPlaying)
						{
							jdtModel.GetComponent<AudioSource>().Play();
						}
					}
				}
				else
				{
					// Misses subtract twice the frame time; "found" stays true until the counter
					// reaches 0, so brief dropouts do not reset the animation.
					// jdtModelAnimationContorl then watches for the "over" state.
					foundedTime-=Time.deltaTime*2;
					if(foundedTime <=0)
					{
						foundedTime=0;
						jdtModel.GetComponent<Animator>().SetBool("found",false);
						if(jdtModel.GetComponent<AudioSource>().isPlaying)
						{
							jdtModel.GetComponent<AudioSource>().Stop();
						}
					}
				}
				//jdt被发现，开始第二阶段
				jdtModelAnimationContorl();
			}
		}
		// Runs every frame after loading unless an early return happened above, so the "youdong"
		// check continues after detection stops.
		modelAnimationContorl();
	}
	/// <summary>
	/// Inits the server camera.
	/// </summary>
	private void initServerCamera()
	{
		// Reuses an existing "noticeText_tongping" child if there is one; otherwise it builds a
		// Text using the font of the overlay's first Text child, including inactive ones, so at
		// least one must exist.
		if(cameraLostImg.transform.Find("noticeText_tongping")!=null)
		{
			cameraLostImg.transform.Find("noticeText_tongping").gameObject.SetActive(true);
		}
		else
		{
			GameObject newGo=new GameObject("noticeText");
			Text mytext=newGo.AddComponent<Text>();
			mytext.font=cameraLostImg.GetComponentsInChildren<Text>(true)[0].font;
			mytext.fontSize=15;
			mytext.text="当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
			// Reparenting keeps the world scale, so the local scale is reset to 1 below.
			mytext.transform.parent=cameraLostImg.transform;
			newGo.GetComponent<RectTransform>().anchoredPosition3D=new Vector3(-60,-140,0);
			newGo.GetComponent<RectTransform>().sizeDelta=new Vector2(317,75);
			newGo.transform.localScale=new Vector3(1,1,1);
		}
		//
		serverForCameraObj=new GameObject("ServerForCamera");
		// ServerForCamera's Awake creates the UDP broadcaster and its Start opens the TCP
		// listener.
		camServer=serverForCameraObj.AddComponent<ServerForCamera>();
	}

	#region GameManager method---------------------------------------------------------- 
	/// <summary>
	/// Set some key btn setting
	/// </summary>
	private void InputDetect()
	{
		// Escape is ignored while loading or when the win image shows; with the lost-camera
		// overlay it quits straight away; otherwise it toggles the quit dialog and focuses the
		// cancel button when the dialog opens.
		if (Input.GetKeyUp (KeyCode.Escape)) {
			//esc 顯示退出畫面
			if(loadingImg.activeSelf)return;
			if(gameUI.transform.Find("winImg").gameObject.activeSelf)return;
			if(cameraLostImg.activeSelf){quitBtnEneter();return;}
			if(quitImg.activeSelf){quitImg.SetActive(false);return;}
			quitImg.SetActive(true);
			EventSystem.current.SetSelectedGameObject(cancelBtn);
		}

		KeyCode kc=(KeyCode)10;
		KeyCode kc2=KeyCode.A;
		// Any of these key releases clicks the currently selected UI object, which must have a
		// Button component.
		if(Input.GetKeyUp(kc)||Input.GetKeyUp(kc2)||Input.GetKeyUp(KeyCode.L))
		{
			if(EventSystem.current.currentSelectedGameObject!=null)
			EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
		}
	}
	/// <summary>
	/// Sets the target rect.根据大小用来创建 target color 匹配 区域
	/// </summary>
	public void SetTargetRect()
	{
		// Builds the 160x90 mask from the alpha channel of t3: split gives four channels and index
		// 3 is alpha; the inverse threshold at 8 makes alpha ≤ 8 into 255 and the rest into 0, so
		// transparent areas become the search region.
		Mat srcMat=new Mat (targetImgTexture[2].height,targetImgTexture[2].width,CvType.CV_8UC4);
		Utils.texture2DToMat(targetImgTexture[2],srcMat);
		List<Mat> yuvMats= new List<Mat>();
		Core.split(srcMat,yuvMats);
		targetMat=yuvMats[3];
		Imgproc.threshold(targetMat, targetMat, 8, 255, Imgproc.THRESH_BINARY_INV);
		// Same 4:3 crop as Update, so the mask and the frame share framing; for 1024x768, the band
		// height is 576 and offsetY is 96.
		float tmpScale=(float)targetMat.width()/(float)targetMat.height();
		Mat tmpMat;
		if(tmpScale<=1.4 && tmpScale>=1.3)
		{
			int offsetY=(int)((targetMat.height()-0.5625f*targetMat.width()))/2;
			OpenCVForUnity.Rect roi1=new OpenCVForUnity.Rect(0,offsetY,(int)(targetMat.width()),(int)(0.5625f*targetMat.width()));
			print(offsetY+"  , "+(float)1.7777778f+"  ,  "+targetMat.width()+" , "+targetMat.height()+"  ,  "+roi1);
			tmpMat=new Mat(targetMat,roi1);
		}
		else
		{
			tmpMat=targetMat;
		}
		targetMat=tmpMat;
		// The result must be 160x90 to act as a mask for the frames DetectColor receives.
		Imgproc.resize(targetMat,targetMat,new Size(160,90));
	}	

	/// <summary>
	/// 取出红色区域(targetColor:"red","green","blue",)
	/// </summary>
	/// <returns>The color.</returns>
	/// <param name="srcMat">Source mat.</param>
	public bool DetectColor(Mat srcMat,string trackColor)
	{
		// Returns true only when the masked, inverted color map forms exactly one outer region
		// (RETR_EXTERNAL count 1) with more than one contour overall (RETR_CCOMP), meaning that
		// region has at least one hole. A ring gives 1 and 2, so true; two blobs give 2 outer, so
		// false; a solid blob gives 1 total, so false.
		bool  isFounded=false;
		Mat thresholdMat = ColorTrack(srcMat,trackColor);
		Mat newMat=new Mat();
		// Keeps only pixels inside targetMat; both mats must be the same size, which is 160x90
		// here.
		thresholdMat.copyTo(newMat,targetMat);
		Mat newMatEP=new Mat();//for mask new mat
		newMat.copyTo(newMatEP);
		//find count
		List<MatOfPoint> contours = new List<MatOfPoint>();
		Mat hierarchy = new Mat();
		// Each findContours call gets its own copy of the masked image.
		Imgproc.findContours(newMat,contours,hierarchy,Imgproc.RETR_CCOMP ,Imgproc.CHAIN_APPROX_SIMPLE);
		//blank hole count
		List<MatOfPoint> contours2 = new List<MatOfPoint>();
		Mat hierarchy2 = new Mat();
		Imgproc.findContours(newMatEP,contours2,hierarchy2,Imgproc.RETR_EXTERNAL ,Imgproc.CHAIN_APPROX_SIMPLE);
		if(contours.Count>1&&contours2.Count==1){isFounded=true;}
		return isFounded;
	}


	/// <summary>
	/// 取出红色区域
	/// </summary>
	/// <returns>The track.</returns>
	/// <param name="srcMat">Source mat.</param>
	/// <param name="setResize">Set resize.</param>
	/// <param name="minScalar">Minimum scalar.</param>
	/// <param name="maxScalar">Max scalar.</param>
	public Mat ColorTrack(Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar)
	{
		//set resize
		Mat srcMat1 = new Mat();
		// Resizes, converts as BGR to HSV and applies inRange, then cleans up the mask: close with
		// 7x7 to fill gaps, erode with 6x6 to drop specks, dilate with 14x14 to grow what remains,
		// then close again.
		Mat srYUVMat = new Mat();
		Mat srcHSVMat = new Mat();
		Mat thresholdMat = new Mat();
		Imgproc.resize(srcMat, srcMat1, setResize); 
		//Change to HSV
        Imgproc.cvtColor(srcMat1, srcHSVMat, Imgproc.COLOR_BGR2HSV);
		//Got thresholdMat between(minScalar,maxScalar)
		Core.inRange(srcHSVMat, minScalar, maxScalar, thresholdMat);
		//腐蚀与膨胀
		//创建结构元素
		Mat element = new Mat();
		Mat element9 = new Mat();
		Mat element10 = new Mat();
		element = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
		element9 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
		element10 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(6, 6));
		Imgproc.morphologyEx(thresholdMat, thresholdMat, Imgproc.MORPH_CLOSE, element);
		Imgproc.erode(thresholdMat, thresholdMat, element10);
		Imgproc.dilate(thresholdMat, thresholdMat, element9);
		Imgproc.morphologyEx(thresholdMat, thresholdMat, Imgproc.MORPH_CLOSE, element);

		return thresholdMat;
	}

	/// <summary>
	/// 取出红色区域
	/// </summary>
	/// <returns>The track.</returns>
	/// <param name="srcMat">Source mat.</param>
	/// <param name="trackColor">Track color.</param>
	public Mat ColorTrack(Mat srcMat,string trackColor)
	{
		Mat srcMat1 = new Mat();
		// Pixels outside targetMat become black; black has V=0, which is below every range's
		// minimum, so those pixels end up 255 after the inversion below.
		srcMat.copyTo(srcMat1,targetMat);
		Mat tmpMat = srcMat1;
		Mat srYUVMat = new Mat();
		Mat srcHSVMat = new Mat();
		Mat thresholdMat = new Mat();
		//Change to HSV
		if(trackColor=="blue")
		{
			// OpenCV 8-bit hue runs 0–180. "orange" converts as BGR while the other names convert
			// as RGB, and any unknown name uses the same range as "blue".
			Imgproc.cvtColor ( tmpMat, srcHSVMat, Imgproc.COLOR_RGB2HSV);
			//Got thresholdMat between(minScalar,maxScalar)
			Core.inRange (srcHSVMat, new Scalar(100,72,165), new Scalar(122,255,255),thresholdMat);

		}
		else if(trackColor=="orange")
		{
			Imgproc.cvtColor ( tmpMat, srcHSVMat, Imgproc.COLOR_BGR2HSV);
			Core.inRange (srcHSVMat, new Scalar(49,115,164), new Scalar(117,255,255),thresholdMat);
		}
		else if(trackColor=="yellow")
		{
			Imgproc.cvtColor ( tmpMat, srcHSVMat, Imgproc.COLOR_RGB2HSV);
			Core.inRange (srcHSVMat, new Scalar(20,55.78f,239), new Scalar(60,171.89f,255),thresholdMat);
		}
		else
		{
			Imgproc.cvtColor ( tmpMat, srcHSVMat, Imgproc.COLOR_RGB2HSV);
			Core.inRange (srcHSVMat, new Scalar(100,72,165), new Scalar(122,255,255),thresholdMat);
		}


		//腐蚀与膨胀
		//创建结构元素
		Mat element = new Mat();
		Mat element9 = new Mat();
		Mat element10 = new Mat();
		element = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7,7));
		element9 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14,14));
		element10 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7,7));
		// Same close, erode, dilate, close cleanup as the other overload, but with a 7x7 erode.
		Imgproc.morphologyEx(thresholdMat, thresholdMat, Imgproc.MORPH_CLOSE, element);
		Imgproc.erode(thresholdMat, thresholdMat, element10);
		Imgproc.dilate(thresholdMat, thresholdMat, element9);
		Imgproc.morphologyEx(thresholdMat, thresholdMat, Imgproc.MORPH_CLOSE, element);

		// Inverse threshold at 0: matched pixels (nonzero) become 0 and all others 255, so in
		// DetectColor the matched color shows up as holes inside the unmatched part of the mask.
		Imgproc.threshold(thresholdMat, thresholdMat, 0, 255, Imgproc.THRESH_BINARY_INV);

		return thresholdMat;
	}
	/// <summary>
	/// 找出最大轮廓
	/// </summary>
	/// <param name="src"></param>
	/// <param name="contours"></param>
	/// <param name="maxIndex"></param>
	/// <param name="maxArea"></param>
	public void FindMaxContours(Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea)
	{
		// Finds outer contours on a copy of src into the caller's list and reports the index and
		// area of the largest by contourArea; with no contours, both outputs are 0, and on ties
		// the first contour is kept.
		double tempArea = 0;
		double maxContourArea = 0;
		Mat hierarchy = new Mat();
		Mat Srctemp = new Mat();
		src.copyTo(Srctemp);
		int index = 0;
		//find contour
		Imgproc.findContours(Srctemp, contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);
		// minRectlist, radius and center are built but do not affect the outputs.
		if (contours.Count > 0)
		{
			float[] radius = new float[1];
			Point center = new Point();
			//convert
			List<MatOfPoint2f> minRectlist = new List<MatOfPoint2f>();
			for (int i = 0; i < contours.Count; i++)
			{
				MatOfPoint2f Convert_Point2f = new MatOfPoint2f(contours[i].toArray());
				minRectlist.Add(Convert_Point2f);
				tempArea = Imgproc.contourArea(contours[i]);
				if (tempArea > maxContourArea)
				{
					maxContourArea = tempArea;
					index = i;
				}
			}
		}
		maxArea = maxContourArea;
		maxIndex = index;
	}

	public void PlayModelAnimation()
	{
	}

	/// <summary>
	/// 检测到颜色时执行的函数
	/// </summary>
	public void ColorFoundedFunc()
	{
		// Tells the phone client "scan over", which also clears getTexture and so stops the idle
		// timeout.
		if (camServer != null) {
			camServer.ScanOver ();
		}
		// Stops all further color checks in Update.
		foundedTagetColor=true;
		targetPlane.SetActive(false);
		// Timeline from now: effect1 and modelCamera at 0 s, model at 1 s, effect2 at 3.8 s,
		// effect4 at 25 s, effect2 hidden at 33 s.
		StartCoroutine(WaitForSetActive(effect1,true,0f));
		StartCoroutine(WaitForSetActive(effect2,true,3.8f));
		StartCoroutine(WaitForSetActive(effect4,true,25f));
		StartCoroutine(WaitForSetActive(effect2,false,33f));
		StartCoroutine(WaitForSetActive(modelCamera,true,0f));
		StartCoroutine(WaitForSetActive(model,true,1f));
		print("ColorFoundedFunc !!!!!!!!!");
	}

	/// <summary>
	/// Waits for P.
	/// </summary>
	/// <returns>The for P.</returns>
	IEnumerator WaitForPlayAS(AudioSource audioSource,float second)
	{
		// WaitForSeconds follows Time.timeScale.
		yield return new WaitForSeconds(second);
		audioSource.Play();
	}
	/// <summary>
	/// Waits for S.
	/// </summary>
	/// <returns>The for S.</returns>
	IEnumerator WaitForSetActive(GameObject go,bool act,float second)
	{
		// Delays a SetActive call; ColorFoundedFunc uses it to stage the reveal.
		yield return new WaitForSeconds(second);
		go.SetActive(act);
	}

	/// <summary>
	/// Models the animation contorl.
	/// </summary>
	public void modelAnimationContorl()
	{
		// Acts only when layer 0's state hash changes, and sets faceDetect when the new state is
		// "youdong".
		modelAniState = model.GetComponent<Animator>()
			.GetCurrentAnimatorStateInfo(0);
		//if ani state is not changed,exit
		if (modelAniStateIndex == modelAniState.fullPathHash)
		{
			return;
		}
		if (modelAniState.IsName("youdong"))
		{
			faceDetect=true;
		}
		modelAniStateIndex=modelAniState.fullPathHash;
	}
	public void jdtModelAnimationContorl()
	{
		// Called only while the color is not yet found, and ColorFoundedFunc sets that flag, so
		// entering "over" triggers it once.
		jdtAniState = jdtModel.GetComponent<Animator>()
			.GetCurrentAnimatorStateInfo(0);
		//if ani state is not changed,exit
		if (jdtAniStateIndex == jdtAniState.fullPathHash)
		{
			return;
		}
		if (jdtAniState.IsName("over"))
		{
			ColorFoundedFunc();
		}
		jdtAniStateIndex=jdtAniState.fullPathHash;
	}

	#endregion---------------------------------------------------------
	#region GUi methods

	/// <summary>
	/// Sets the button func.
	/// </summary>
	public void SetBtnFunc()
	{
		//quit btn
		quitBtn.GetComponent<Button>().onClick.AddListener(new UnityEngine.Events.UnityAction(quitBtnEneter));
		//cancel btn
		cancelBtn.GetComponent<Button>().onClick.AddListener(new UnityEngine.Events.UnityAction(cancelBtnEneter));
	}
	/// <summary>
	/// Quits the button eneter.
	/// </summary>
	public void quitBtnEneter()
	{
		// Every quit route (button, Escape on the overlay, win screen, bundle error) ends here.
		StartCoroutine(UnloadResources());
	}
	/// <summary>
	/// Agains the button eneter.
	/// </summary>
	public void againBtnEneter()
	{
		MonoBehaviour.print("play again !!!!!");
	}
	/// <summary>
	/// Backs the button eneter.
	/// </summary>
	public void backBtnEneter()
	{
		quitImg.SetActive(true);
	}
	/// <summary>
	/// Cancels the button eneter.
	/// </summary>
	public void cancelBtnEneter()
	{
		quitImg.SetActive(false);
	}
	#endregion
	#region system setting Coroutine---------------------------------------------------- 

	IEnumerator UnloadResources()
	{
		if(resBundle!=null&&resBundle.assetBundle!=null)
		{
			// Unload(false) drops the bundle but keeps objects already loaded from it.
			resBundle.assetBundle.Unload(false);
			yield return null;
		}

		resources=null;
		// Frees assets with no remaining references before changing scenes.
		Resources.UnloadUnusedAssets();
		yield return null;
		// Marks the return so the LevelSG scene can see it came from a game.
		PlayerPrefs.SetString(isGameBackToLevelStr,"true");
		SceneManager.LoadScene("LevelSG");
	}
	#endregion

	#region get some things from gameObjectManager-----------------------------------------------
	/// <summary>
	/// Gets the game object from manager.
	/// </summary>
	void GetGameObjectFromManager()
	{
		// Requires a component whose type name is exactly GameObjMagSG on this GameObject; if
		// there are several, the last one found wins.
		foreach(Component comp1 in GetComponents<Component>())
		{
			if(comp1.GetType().Name=="GameObjMagSG")
			{
				gameObjectManagerComp=comp1;
			}
		}

		// Copies each public field of that component into the public field of the same name here;
		// a value of the wrong type makes SetValue throw.
		foreach(System.Reflection.FieldInfo aInTransform in gameObjectManagerComp.GetType().GetFields())
		{
			foreach(var bInSelfGM in GetType().GetFields())
			{
				if(aInTransform.Name==bInSelfGM.Name)
				{
					// For these two names, a source value whose string form is empty is skipped,
					// so the current value stays.
					if(aInTransform.Name=="ResDownLoadPath"||aInTransform.Name=="ddGuideModelPath")
					{
						if(aInTransform.GetValue(gameObjectManagerComp).ToString()!=string.Empty)
						{
							bInSelfGM.SetValue(this,aInTransform.GetValue(gameObjectManagerComp));
						}
					}
					else
					{
						bInSelfGM.SetValue(this,aInTransform.GetValue(gameObjectManagerComp));
					}
				}
			}
		}
		//open from assetbundle
		if(!resourceDownload)
		{
			// Started before the UI loader, so on the bundle path aBURLJd is already parsed when
			// LoadingGameUIPrefab reads it after its first yield.
			StartCoroutine(LoadingModelFromAssetBundle());
		}
		else
		{
			StartCoroutine(LoadingModelFromResource());
		}
		// Runs alongside the model loader.
		StartCoroutine(LoadingGameUIPrefab());
	}

	#region load assets---------------------------------------------------- 
	IEnumerator LoadingGameUIPrefab()
	{
		string ResDownLoadPath;
		// The one-frame wait lets the model loader fill aBURLJd from PlayerPrefs first.
		yield return null;
		if(!resourceDownload)
		{
			// The URL comes from the JSON path GAMESG → GAMEUI; aBURLJd must hold that key.
			ResDownLoadPath=((JsonData)aBURLJd["GAMESG"]["GAMEUI"]).ToString();
			if(abLocalDownload)
			{
				ResDownLoadPath="file://"+Application.dataPath+"/ABs/AndroidBundle/sggameui";
			}
			// Version 1: a bundle already cached for this URL at version 1 is reused without
			// downloading.
			WWW gameuiBundle=WWW.LoadFromCacheOrDownload(ResDownLoadPath,1);
			yield return gameuiBundle;
			// On failure it waits for the model bundle request to finish, then goes back to the
			// level scene.
			if(gameuiBundle.error!=null)
			{
				Debug.Log("gameuiBundle 加载 出错  !!!!!");
				while(!resBundle.isDone) yield return null;
				quitBtnEneter();
				yield break;
			}
			// Instantiates "gameUI" inactive, places it beside quitImg under the same parent with
			// zeroed position and unit scale, then unloads the bundle while keeping the instance.
			AssetBundleRequest modelPrebReq=gameuiBundle.assetBundle.LoadAssetAsync("gameUI",typeof(GameObject));

			yield return modelPrebReq;
			UnityEngine.Object modelPreb=modelPrebReq.asset;
			gameUI=Instantiate(modelPreb) as GameObject;
			gameUI.SetActive(false);
			yield return null;
			modelPreb=null;
			gameUI.transform.parent=quitImg.transform.parent;
			gameUI.transform.localPosition=new Vector3(0,0,0);
			gameUI.transform.localScale=new Vector3(1,1,1);
			gameuiBundle.assetBundle.Unload(false);
		}
		else
		{
			// Same setup as the bundle branch, loading from a Resources path.
			modelPreb=Resources.Load("SGGame/GameUI/gameUI",typeof(GameObject));
			gameUI=Instantiate(modelPreb) as GameObject;
			gameUI.SetActive(false);
			yield return null;
			modelPreb=null;
			gameUI.transform.parent=quitImg.transform.parent;
			gameUI.transform.localPosition=new Vector3(0,0,0);
			gameUI.transform.localScale=new Vector3(1,1,1);
		}
	}

	/// <summary>
	/// Loads the resource.
	/// </summary>
	/// <returns>The resource.</returns>
	IEnumerator LoadingModelFromResource()
	{
		// Loads the model and places it under modelCamera at a fixed local offset.
		modelPreb=Resources.Load("SGGame/"+openedLessonNum+"/model/xgj_0927",typeof(GameObject));
		model=Instantiate(modelPreb) as GameObject;
		model.SetActive(false);
		yield return null;
		modelPreb=null;
		model.transform.parent=modelCamera.transform;
		model.transform.localPosition=new Vector3(-0.031f,-0.157f,1.765f);
		modelAniState = model.GetComponent<Animator>()
			.GetCurrentAnimatorStateInfo(0);
		modelPreb=Resources.Load("SGGame/"+openedLessonNum+"/model/xgj_x1",typeof(GameObject));
		xtModel=Instantiate(modelPreb) as GameObject;
		xtModel.SetActive(false);
		yield return null;
		modelPreb=null;
		xtModel.transform.parent=modelCamera.transform;
		xtModel.transform.localPosition=new Vector3(0.14f,-0.081f,2.319f);
		// bgModel is cloned from the xt instance, not from the prefab.
		bgModel=Instantiate(xtModel);
		bgModel.SetActive(false);
		yield return null;
		modelPreb=null;
		bgModel.transform.parent=modelCamera.transform;
		//loading texture
		resources=Resources.Load("SGGame/"+openedLessonNum+"/Image/t1",typeof(Texture2D));
		yield return null;
		targetImgTexture[0]=resources as Texture2D;
		resources=null;
		yield return null;
		//loading objSprite
		resources=Resources.Load("SGGame/"+openedLessonNum+"/Image/objImg",typeof(Sprite));
		yield return null;
		objSprite=resources as Sprite;
		resources=null;
		yield return null;
		//
		resources=Resources.Load("SGGame/"+openedLessonNum+"/Image/t3",typeof(Texture2D));
		yield return null;
		targetImgTexture[2]=resources as Texture2D;
		resources=null;
		yield return null;
		//loading audio
		resources=Resources.Load("SGGame/"+openedLessonNum+"/Audio/zhichulai",typeof(AudioClip));
		yield return null;
		AudioClip audio1=resources as AudioClip;
		resources =null;
		yield return null;
		// Keyed by clip.name; a missing asset leaves audio1 null and this line throws.
		audioDict.Add(audio1.name,audio1);
		//
		resources=Resources.Load("SGGame/"+openedLessonNum+"/Audio/xtchenggong",typeof(AudioClip));
		yield return null;
		AudioClip audio2=resources as AudioClip;
		resources=null;
		yield return null;
		audioDict.Add(audio2.name,audio2);
		//
		resources=Resources.Load("SGGame/"+openedLessonNum+"/Audio/xttaopao",typeof(AudioClip));
		yield return null;
		AudioClip audio3=resources as AudioClip;
		resources=null;
		yield return null;
		audioDict.Add(audio3.name,audio3);
		//
		resources=Resources.Load("SGGame/"+openedLessonNum+"/Audio/xiahu",typeof(AudioClip));
		yield return null;
		AudioClip audio4=resources as AudioClip;
		resources=null;
		yield return null;
		audioDict.Add(audio4.name,audio4);
		//
		resources=Resources.Load("SGGame/"+openedLessonNum+"/Audio/yidong",typeof(AudioClip));
		yield return null;
		AudioClip audio5=resources as AudioClip;
		resources=null;
		yield return null;
		audioDict.Add(audio5.name,audio5);
		//
		resources=Resources.Load("SGGame/"+openedLessonNum+"/Audio/bgm",typeof(AudioClip));
		yield return null;
		AudioClip audio6=resources as AudioClip;
		resources=null;
		yield return null;
		audioDict.Add(audio6.name,audio6);
		//
		resources=Resources.Load("SGGame/"+openedLessonNum+"/Audio/try",typeof(AudioClip));
		yield return null;
		AudioClip audio7=resources as AudioClip;
		resources=null;
		yield return null;
		audioDict.Add(audio7.name,audio7);
		//
		bgmAS.clip=audioDict[audio6.name];
		gameAS.clip=audioDict[audio1.name];
		SetBtnFunc();
		// Lets Update start camera processing; this must come after targetImgTexture[2] is set,
		// because the first frame calls SetTargetRect.
		loadingOver=true;
		targetPlane.GetComponent<MeshRenderer>().material.mainTexture=targetImgTexture[0];
		loadingImg.SetActive(false);
	}
	/// <summary>
	/// Loads the ab.
	/// </summary>
	/// <returns>The ab.</returns>
	IEnumerator LoadingModelFromAssetBundle()
	{
		// Parses the JSON URL table from PlayerPrefs unless reflection already supplied one.
		if(aBURLJd==null)
		{
			aBURLJd=JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));
		}
		MonoBehaviour.print("openedLessonNum:  "+openedLessonNum);
		// Key "AB" plus the lesson number, so "AB13" under "GAMESG".
		string ResDownLoadPath=((JsonData)aBURLJd["GAMESG"]["AB"+openedLessonNum]).ToString();
		if(abLocalDownload)
		{
			ResDownLoadPath="file://"+Application.dataPath+"/ABs/AndroidBundle/"+"sggame"+openedLessonNum+"ab";
		}
		resBundle=WWW.LoadFromCacheOrDownload(ResDownLoadPath,1);
		yield return resBundle;
		// On a download error, buttons are wired and the loader is hidden, but loadingOver stays
		// false, so no camera processing runs.
		if(resBundle.error!=null)
		{
			Debug.Log("ab 加载 出错  !!!!!");
			SetBtnFunc();
			loadingImg.SetActive(false);
			yield break;
		}
		if(resBundle.isDone)
		{
			// Loads the same assets by name as the Resources path, in the same order.
			AssetBundleRequest modelPrebReq=resBundle.assetBundle.LoadAssetAsync("xgj_0927",typeof(GameObject));
			yield return modelPrebReq;
			modelPreb=modelPrebReq.asset;
			model=Instantiate(modelPreb) as GameObject;
			model.SetActive(false);
			yield return null;
			modelPreb=null;
			model.transform.parent=modelCamera.transform;
			model.transform.localPosition=new Vector3(-0.031f,-0.157f,1.765f);
			modelAniState = model.GetComponent<Animator>()
				.GetCurrentAnimatorStateInfo(0);
			modelPrebReq=resBundle.assetBundle.LoadAssetAsync("xgj_x1",typeof(GameObject));
			yield return modelPrebReq;
			modelPreb=modelPrebReq.asset;
			xtModel=Instantiate(modelPreb)as GameObject;
			xtModel.transform.parent=modelCamera.transform;
			xtModel.transform.localPosition=new Vector3(0.14f,-0.081f,2.319f);
			// bgModel is cloned from the xt instance, as in the Resources path.
			bgModel=Instantiate(xtModel);
			bgModel.SetActive(false);
			yield return null;
			modelPreb=null;
			bgModel.transform.parent=modelCamera.transform;
			resources=resBundle.assetBundle.LoadAsset("t1",typeof(Texture2D));
			yield return null;
			targetImgTexture[0]=resources as Texture2D;
			resources=null;
			yield return null;
			//loading objSprite
			resources=resBundle.assetBundle.LoadAsset("objImg",typeof(Sprite));
			yield return null;
			objSprite=resources as Sprite;
			resources=null;
			yield return null;
			//
			resources=resBundle.assetBundle.LoadAsset("t3",typeof(Texture2D));
			yield return null;
			targetImgTexture[2]=resources as Texture2D;
			resources=null;
			yield return null;
			//loading audio
			resources=resBundle.assetBundle.LoadAsset("zhichulai",typeof(AudioClip));
			yield return null;
			AudioClip audio1=resources as AudioClip;
			MonoBehaviour.print("audio1: "+audio1);
			resources =null;
			yield return null;
			audioDict.Add(audio1.name,audio1);
			//
			resources=resBundle.assetBundle.LoadAsset("xtchenggong",typeof(AudioClip));
			yield return null;
			AudioClip audio2=resources as AudioClip;
			resources=null;
			yield return null;
			audioDict.Add(audio2.name,audio2);
			//
			resources=resBundle.assetBundle.LoadAsset("xttaopao",typeof(AudioClip));
			yield return null;
			AudioClip audio3=resources as AudioClip;
			resources=null;
			yield return null;
			audioDict.Add(audio3.name,audio3);
			//
			resources=resBundle.assetBundle.LoadAsset("xiahu",typeof(AudioClip));
			yield return null;
			AudioClip audio4=resources as AudioClip;
			resources=null;
			yield return null;
			audioDict.Add(audio4.name,audio4);
			//
			resources=resBundle.assetBundle.LoadAsset("yidong",typeof(AudioClip));
			yield return null;
			AudioClip audio5=resources as AudioClip;
			resources=null;
			yield return null;
			audioDict.Add(audio5.name,audio5);
			//
			resources=resBundle.assetBundle.LoadAsset("bgm",typeof(AudioClip));
			yield return null;
			AudioClip audio6=resources as AudioClip;
			resources=null;
			yield return null;
			audioDict.Add(audio6.name,audio6);
			//
			resources=resBundle.assetBundle.LoadAsset("try",typeof(AudioClip));
			yield return null;
			AudioClip audio7=resources as AudioClip;
			resources=null;
			yield return null;
			audioDict.Add(audio7.name,audio7);
			//
			bgmAS.clip=audioDict[audio6.name];
			gameAS.clip=audioDict[audio1.name];
			SetBtnFunc();
			// Same finishing steps as the Resources path; afterwards the bundle is unloaded and
			// the loaded assets are kept.
			loadingOver=true;
			targetPlane.GetComponent<MeshRenderer>().material.mainTexture=targetImgTexture[0];
			yield return null;
			loadingImg.SetActive(false);
			resBundle.assetBundle.Unload(false);
		
		}
	}
	#endregion


	#region other object Class--------------------------------------
	/// <summary>
	/// GameControl class.
	/// </summary>
	public class GameControl:MonoBehaviour
	{
		#region openCV part--------------------


		/// <summary>
		/// Allocated empty in Start.
		/// </summary>
		public Mat rgbaMat;
		#region detect users face-------------
		//Cube cordinates setting with head position
		private OpenCVForUnity.CascadeClassifier cascade;
		private MatOfRect faces;
		private OpenCVForUnity.Rect[] faceRects;
		#endregion---------------------
		// Texture
		Texture2D texture;

		// Colors
		Color32[] colors;
		Color32[] faceColors;
		#endregion------------------------------

		/// <summary>
		/// These public fields are filled in Start by copying from SGGameManager13's same-named
		/// public fields.
		/// </summary>
		public GameObject modelCamera;
		/// <summary>
		/// The model.
		/// </summary>
		public GameObject model;

		/// <summary>
		/// Not copied from the manager; InitGameModel sets them to the loaded xt instance and its
		/// clone.
		/// </summary>
		public GameObject xtModel_l;
		public GameObject xtModel_r;
		
		/// <summary>
		/// Copied from the manager; used as the left copy.
		/// </summary>
		public GameObject xtModel;
		public GameObject bgModel;

		/// <summary>
		/// The face material.
		/// </summary>
		public Material faceMaterial;
		/// <summary>
		/// The face cube.
		/// </summary>
		public GameObject faceCube;

		/// <summary>
		/// The UI instance that gets a ScoreMananger in InitGameUI.
		/// </summary>
		public GameObject gameUI;
		public GameObject quitImg;
		/// <summary>
		/// Added to gameUI in InitGameUI.
		/// </summary>
		public ScoreMananger scoreMananger;
		public Dictionary<string,AudioClip> audioDict;
		/// <summary>
		/// The object sprite.
		/// </summary>
		public Sprite objSprite;

		//############       game base   ######################
		//--------init----------
		/// <summary>
		/// The model position.
		/// </summary>
		private Vector3 modelPos;
		/// <summary>
		/// The game state of the ANI.
		/// </summary>
		private AnimatorStateInfo gameAniState;
		/// <summary>
		/// The temp ANI state int.
		/// </summary>
		private int tempAniStateInt;
		
		#region someVessel-----------------
		/// <summary>
		/// The rg time.
		/// </summary>
		private float rgTime;
		/// <summary>
		/// The S game manager.
		/// </summary>
		private Component SGGameManager;
		/// <summary>
		/// The inited.
		/// </summary>
		private bool inited;
		/// <summary>
		/// The is model moving.
		/// </summary>
		private bool isModelMoving;
		/// <summary>
		/// The is game over.
		/// </summary>
		private bool isGameOver;
		/// <summary>
		/// The temporary direct.
		/// </summary>
		private int tempDirect;
		#endregion------------------------

		OpenCVForUnity.Point center = new OpenCVForUnity.Point(0.5,0.5);

		//###############   game basic logic (game logic) ##########################
		#region game logic-----------------------------
		public float GetInitTime()
		{
			// Returns the next wait before a xiaotou sets off; both copies share this value. A
			// value of 1.2 or more is followed by 4, and after 4 a new draw in [0,1.5] is made,
			// which itself becomes 4 if it is 1.2 or more. For example, 0.5 → draw 1.3 → next call
			// returns 4 → draw 0.7 → that is below 1.2, so draw again, say 1.1, which is returned.
			if(rgTime==4)
			{
				rgTime=UnityEngine.Random.Range(0f,1.5f);
			}
			if(rgTime>=1.2f)
			{
				rgTime=4;
			}
			else
			{
				rgTime=UnityEngine.Random.Range(0f,1.5f);
			}
			print("rgTime:  "+rgTime);
			return rgTime;

		}
		#endregion

		#region local method----------------------------------
		/// <summary>
		/// Checks the model animator state.
		/// </summary>
		private void AniamtorCheck()
		{

			// Only records layer 0's latest state hash.
			gameAniState=model.GetComponent<Animator>()
				.GetCurrentAnimatorStateInfo(0);
			if(tempAniStateInt == gameAniState.fullPathHash) return;
			tempAniStateInt = gameAniState.fullPathHash;
		}
		/// <summary>
		/// Gets the game object from manager.
		/// </summary>
		void GetGameObjectFromManager()
		{
			// Picks the last component whose type name contains "SGGameManager", then copies
			// same-named public fields from it, like the manager's own loader. It runs after
			// loading, so model, audioDict and the rest are already set.
			foreach(Component comp1 in GetComponents<Component>())
			{
				if(comp1.GetType().Name.Contains("SGGameManager"))
				{
					SGGameManager=comp1;
				}
			}

			foreach(System.Reflection.FieldInfo aInTransform in SGGameManager.GetType().GetFields())
			{
				foreach(var bInSelfGM in GetType().GetFields())
				{
					if(aInTransform.Name==bInSelfGM.Name)
					{
						if(aInTransform.Name=="ResDownLoadPath"||aInTransform.Name=="ddGuideModelPath")
						{
							if(aInTransform.GetValue(SGGameManager).ToString()!=string.Empty)
							{
								bInSelfGM.SetValue(this,aInTransform.GetValue(SGGameManager));
							}
						}
						else
						{
							bInSelfGM.SetValue(this,aInTransform.GetValue(SGGameManager));
						}
					}
				}
			}
		}

		#endregion--------------------------

		#region unity auto function---------
		/// <summary>
		/// Start this instance.
		/// </summary>
		void Start () {
			//initPrefabs
			GetGameObjectFromManager();
			//cascade
			cascade = new OpenCVForUnity.CascadeClassifier ();
			// Loads the cascade like the manager does and logs an error if it is empty.
			cascade.load(OpenCVForUnity.Utils.getFilePath("lbpcascade_frontalface.xml",false));
			if (cascade.empty ()) 
			{
				Debug.LogError ("cascade file is not loaded." + "Please copy from “OpenCVForUnity/StreamingAssets/” to “Assets/StreamingAssets/” folder. ");
			}
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			rgbaMat = new Mat ();
			// Seeds GetInitTime with 0, which is below 1.2, so the first call draws a random
			// value.
			rgTime=0;
			// Requires model, xtModel, bgModel, modelCamera and audioDict from the reflection copy
			// above.
			InitGameModel();
			//------------------------
			StartCoroutine(InitGameUI());
		}
		/// <summary>
		/// Update this instance.
		/// </summary>
		void Update () {
			// Input is ignored until InitGameModel has run.
			if(!inited)return;
			inputDectect();
			AniamtorCheck();
		}
		#endregion

		private void inputDectect()
		{
			// On arrow release, unless the game is over or the quit dialog is open, plays the
			// first AudioSource ("yidong") and heads toward 0.4 times the current x of the right
			// copy for Left or the left copy for Right. For example, a right-copy x of -0.062
			// gives a target x of -0.0248. Left wins if both are released in the same frame.
			if(Input.GetKeyUp(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.RightArrow))
			{
				//检测到玩家输入后 让model向特定方向平衡
				if(!isGameOver && !quitImg.activeSelf)
				{
					model.GetComponents<AudioSource>()[0].Play();
					//先判断方向
					if(Input.GetKeyUp(KeyCode.LeftArrow))//玩家按下方向左
					{
						
						print("left enter !!!!!   "+xtModel_r.transform.localPosition.x+" ,   "+xtModel_r.transform.localPosition.x*0.1f);
						float tmp1=xtModel_r.transform.localPosition.x*0.4f;
						StartCoroutine(foundXiaotou(new Vector3(tmp1,modelPos.y,modelPos.z)));
					}
					else
					{
						print("right enter !!!!!  "+xtModel_l.transform.localPosition);
						float tmp1=xtModel_l.transform.localPosition.x*0.4f;
						StartCoroutine(foundXiaotou(new Vector3(tmp1,modelPos.y,modelPos.z)));
					}
				}
			}
		}

		IEnumerator foundXiaotou(Vector3 distPos)
		{
			// Presses during a move are dropped.
			if(isModelMoving)yield break;
			isModelMoving=true;
			int direct=0;
			print("localPosition.x:  "+model.transform.localPosition+"   distPos: "+distPos);
			// A positive target x gives direction -1 and mirrors the model with a negative x
			// scale; a negative target gives 1; exactly 0 reuses the last direction, which is 0 on
			// the first move.
			if(distPos.x>0)
			{
				direct=-1;
				model.transform.localScale=new Vector3(-2.5f,2.5f,2.5f);
			}
			else if(distPos.x<0)
			{
				direct=1;
				model.transform.localScale=new Vector3(2.5f,2.5f,2.5f);
			}
			else
			{
				direct=tempDirect;
			}
			tempDirect=direct;
			// Steps 0.01 units per fixed update along the model's own x axis until within 0.01 of
			// the target or |local x| reaches 0.8, then snaps to the target.
			while(Vector3.Distance(model.transform.localPosition,distPos)>0.01f&&Mathf.Abs(model.transform.localPosition.x)<0.8f)
			{
				yield return new WaitForFixedUpdate();
				model.transform.Translate(new Vector3(0.01f,0,0)*direct);
				print(Vector3.Distance(model.transform.localPosition,distPos)+"        "+model.transform.localPosition.x+"         "+distPos.x+"           "+Mathf.Abs(model.transform.localPosition.x));
			}
			model.transform.localPosition=distPos;
			print("move over!!!");
			isModelMoving=false;
			// The second AudioSource holds "xiahu", following the order in which InitGameModel
			// added them.
			model.GetComponents<AudioSource>()[1].Play();
			//--------play animation
			print(direct.ToString());
			// The trigger name becomes "fanyin-1", "fanyin1" or "fanyin0".
			model.GetComponent<Animator>().SetTrigger("fanyin"+direct);
			yield return new WaitForSeconds(0.1f);
			// After 0.1 s, direction -1 notifies the left copy and otherwise the right copy, only
			// if it is active; xiaotou.BeFound decides whether the catch counts.
			if(direct==-1)
			{
				if(xtModel_l.activeSelf)
				{
					xtModel_l.SendMessage("BeFound");
				}
			}
			else
			{
				if(xtModel_r.activeSelf)
				{
					xtModel_r.SendMessage("BeFound");
				}
			}
		}
		#region InitGameModel method

		void InitGameModel()
		{
			// The starting y and z are reused for every move target.
			modelPos=model.transform.localPosition;
			// Adds two AudioSources; index 0 is "yidong" and index 1 is "xiahu", and foundXiaotou
			// depends on this order.
			model.AddComponent<AudioSource>().clip=audioDict["yidong"];
			model.AddComponent<AudioSource>().clip=audioDict["xiahu"];
			xtModel_l=xtModel;
			bgModel.transform.parent=modelCamera.transform;
			bgModel.transform.localScale=new Vector3(3.74f,4.63f,3);
			bgModel.transform.localPosition=new Vector3(0.056f,-0.6f,2.258f);
			bgModel.SetActive(true);
			// The background copy is placed under modelCamera, activated and started with the "bg"
			// trigger.
			bgModel.GetComponent<Animator>().SetTrigger("bg");
			// Cloned before xiaotou is added, so the clone has no xiaotou of its own and each copy
			// gets exactly one below.
			xtModel_r=Instantiate(xtModel_l);
			xtModel_r.transform.parent=modelCamera.transform;
			// The world position copy is overridden by the local position set two lines later.
			xtModel_r.transform.position=xtModel_l.transform.position;
			xtModel_r.transform.localScale=new Vector3(2.5f,2.5f,2f);
			xtModel_r.transform.localPosition=new Vector3(-0.062f,-0.081f,2.319f);
			// Enables Update's input handling.
			inited=true;
			xtModel_l.SetActive(true);
			xtModel_r.SetActive(true);
			// Both xiaotou scripts get audioDict and this GameControl before their Start runs on a
			// later frame, which needs both.
			xtModel_l.AddComponent<xiaotou>().audioDict=audioDict;
			xtModel_r.AddComponent<xiaotou>().audioDict=audioDict;
			xtModel_l.GetComponent<xiaotou>().gameControl=this;
			xtModel_r.GetComponent<xiaotou>().gameControl=this;
		}

		#endregion

		#region Game UI part--------
		//
		void GameOver()
		{
			// Reached through SendMessage from ScoreMananger; blocks arrow input and hides the
			// dialog and all three models.
			isGameOver=true;
			print("GameOver!!!!!!!!");
			quitImg.SetActive(false);
			xtModel_r.SetActive(false);
			xtModel_l.SetActive(false);
			model.SetActive(false);
		}
		IEnumerator InitGameUI()
		{
			// Waits one frame before building the UI.
			yield return null;
			// gameUI is inactive, so ScoreMananger's Awake is delayed until the activation below,
			// after gameManager is set, which SetValue needs.
			scoreMananger=gameUI.AddComponent<ScoreMananger>();
			scoreMananger.gameManager=gameObject;
			// Activation runs Awake (field binding and button wiring) and then OnEnable, which
			// starts the countdown.
			gameUI.SetActive(true);
		}

		private void rModelMove()
		{
			// Moves the left copy 0.001 along its x only while its local x is at or below -0.38.
			if(xtModel_l.transform.localPosition.x>-0.38f)
			{
				return;
			}
			xtModel_l.transform.Translate(new Vector3(-0.001f,0,0));
		}
		#endregion

		#region cls
		/// <summary>
		/// ScoreMananger class.
		/// </summary>
		public class ScoreMananger:MonoBehaviour
		{
			/// <summary>
			/// Set by InitGameUI to the manager GameObject; SendMessage calls for "GameOver" and
			/// "quitBtnEneter" go there.
			/// </summary>
			public GameObject gameManager;

			/// <summary>
			/// Public GameObject fields are bound by SetValue from children with the same name, or
			/// the name plus "(Clone)".
			/// </summary>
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
			//
			public GameObject scoreText;
			public Sprite objSprite;

			/// <summary>
			/// Raised only by addPoint, which xiaotou calls through SendMessage.
			/// </summary>
			public int point;

				#region init
				void Awake()
				{
					// Must run before the button lookups, since win_quite and win_again come from
					// SetValue.
					SetValue();
					win_quite.GetComponent<Button>().onClick.AddListener(new UnityEngine.Events.UnityAction(QuitBtnEnter));
					win_again.GetComponent<Button>().onClick.AddListener(new UnityEngine.Events.UnityAction(AgainBtnEnter));
				}
				void OnEnable()
				{
					// Runs every time gameUI is enabled: resets the score display and restarts the
					// countdown.
					point=0;
					pointText.GetComponent<Text>().text=point.ToString();
					scoreText.GetComponent<Text>().text=point.ToString();
					StartGame();
				}
				/// <summary>
				/// Starts the game.
				/// </summary>
				public void StartGame()
				{
					// The slider holds seconds left, from 60 down to 0.
					timeSlider.GetComponent<Slider>().minValue=0;
					timeSlider.GetComponent<Slider>().maxValue=60f;
					timeSlider.GetComponent<Slider>().value=60;
					winImg.SetActive(false);
					StartCoroutine(CountDownTime());
				}
				/// <summary>
				/// Counts down time.
				/// </summary>
				/// <returns>The down time.</returns>
				IEnumerator CountDownTime()
				{
					// Removes 0.1 every 0.1 s wait, so it lasts at least about 60 s, since each
					// wait ends on a frame boundary.
					while(timeSlider.GetComponent<Slider>().value>0)
					{
						yield return new WaitForSeconds(0.1f);
						// Slider clamps at its minimum, so the loop ends at 0.
						timeSlider.GetComponent<Slider>().value-=0.1f;
					}
					yield return null;
					GameOver(); 
				}
				/// <summary>
				/// Games over.
				/// </summary>
				public void GameOver()
				{
					
					// Runs GameControl.GameOver on the manager object, then shows the win screen,
					// stars and focus.
					gameManager.SendMessage("GameOver");
					winImg.SetActive(true);
					showStar();
					EventSystem.current.SetSelectedGameObject(win_again);
				}
				/// <summary>
				/// Adds the point.
				/// </summary>
				public void addPoint()
				{
					// Both score labels are kept in step.
					point++;
					pointText.GetComponent<Text>().text=point.ToString();
					scoreText.GetComponent<Text>().text=point.ToString();
				}
				/// <summary>
				/// Shows the star.
				/// </summary>
				public void showStar()
				{
					print("point: "+point);
					// Stars by score: 0 → 0, 1–9 → 1, 10–19 → 2, 20–24 → 3, 25–29 → 4, 30 or more
					// → 5.
					if(point==0)
					{
						StartCoroutine(SetStar(0));
					}
					else	if(point>0 && point<10)
					{
						StartCoroutine(SetStar(1));
					}
					else	if(point>=10 && point<20)
					{
						StartCoroutine(SetStar(2));
					}
					else	if(point>=20 && point<25)
					{
						StartCoroutine(SetStar(3));
					}
					else	if(point>=25 && point<30)
					{
						StartCoroutine(SetStar(4));
					}
					else
					{
						StartCoroutine(SetStar(5));
					}

				}

				#endregion
					

				#region Btn enter-----------
				/// <summary>
				/// Reloads the current scene, which restarts the whole game.
				/// </summary>
				void AgainBtnEnter()
				{
					//React btn
					SceneManager.LoadScene(SceneManager.GetActiveScene().name);
				}
				#endregion

				/// <summary>
				/// Quits the button enter.
				/// </summary>
				void QuitBtnEnter()
				{
					// Routes to the manager's quit path, which unloads assets and loads LevelSG.
					gameManager.SendMessage("quitBtnEneter");
				}
				IEnumerator SetStar(int level)
				{
					// Hides every star child, then shows the first `level` ones one second apart;
					// score needs at least that many children.
					for(int i1=0;i1<score.transform.childCount;i1++)
					{
						score.transform.GetChild(i1).gameObject.SetActive(false);
					}
					for(int i1=0;i1<level;i1++)
					{	
						yield return new WaitForSeconds(1);
						score.transform.GetChild(i1).gameObject.SetActive(true);
					}

				}
				#region  some setting method
				void SetValue()
				{
					// Includes inactive children and gameUI itself.
					Transform[] allChildren=gameObject.GetComponentsInChildren<Transform>(true);
					for(int i=0;i<allChildren.Length;i++)
					{
						foreach(var bb in this.GetType().GetFields())
						{
							// Matches only GameObject-typed public fields, by name or by name plus
							// "(Clone)".
							if(bb.FieldType==allChildren[i].gameObject.GetType())
							{
								// If two children share a name, the later one in hierarchy order
								// wins.
								if(allChildren[i].name==bb.Name||allChildren[i].name==bb.Name+"(Clone)")
								{
									bb.SetValue(this,allChildren[i].gameObject);
								}
							}
						}
					}
					// Both images show the manager's loaded sprite.
					objSprite=gameManager.GetComponent<SGGameManager13>().objSprite;
					objectImg.GetComponent<Image>().sprite=objSprite;
					objImg.GetComponent<Image>().sprite=objSprite;
					// quitImg comes from GameControl, replacing any child match.
					quitImg=gameManager.GetComponent<SGGameManager13.GameControl>().quitImg;
				}
				#endregion-----------
			}
		/// <summary>
		/// xiaotou class.
		/// </summary>
		public class xiaotou:MonoBehaviour
		{
			/// <summary>
			/// Set by BeFound and read in the move loop; cleared at each new run and each reset.
			/// </summary>
			private bool beifaxian;
			Animator ani;
			private AnimatorStateInfo gameAniState;
			private int tempAniStateInt;


			private Vector3 xtmodelPos;
			private AudioSource modelAS1;
			private AudioSource modelAS2;
			public GameControl gameControl;
			public GameObject gameUI;
			public Dictionary<string,AudioClip> audioDict;

			void Start()
			{
				// Requires a GameObject named "GameManager" that has GameControl, and uses its
				// gameUI for addPoint.
				gameUI=GameObject.Find("GameManager").GetComponent<GameControl>().gameUI;
				ani=GetComponent<Animator>();
				xtmodelPos=transform.localPosition;
				// Two sources: one for the "xtchenggong" clip, played when the run ends uncaught,
				// and one for "xttaopao", played when caught.
				modelAS1=gameObject.AddComponent<AudioSource>();
				modelAS1.clip=audioDict["xtchenggong"];
				modelAS1.playOnAwake=false;
				modelAS2=gameObject.AddComponent<AudioSource>();
				modelAS2.clip=audioDict["xttaopao"];
				modelAS2.playOnAwake=false;
				// First run starts after a random 0–6 s delay, so the two copies are staggered.
				StartCoroutine(RestPosition(UnityEngine.Random.Range(0f,6f),xtmodelPos));
			} 

			void Update()
			{
				AniamtorCheck();
			}
			public void TouDongxi()
			{
				// Starts a run fresh: clears the caught flag and stops both sounds.
				beifaxian=false;
				if(modelAS1.isPlaying)
				{
					modelAS1.Stop();
				}
				if(modelAS2.isPlaying)
				{
					modelAS2.Stop();
				}
				StartCoroutine(xtModelMove());
				
			} 
			void AniamtorCheck()
			{
				// On entering "beizhuang" or "taozou", schedules a reset after half that state's
				// length, which restarts the cycle: reset → wait GetInitTime → run.
				gameAniState=ani.GetCurrentAnimatorStateInfo(0);
				if(tempAniStateInt == gameAniState.fullPathHash) return;
				if(gameAniState.IsName("beizhuang")||gameAniState.IsName("taozou"))
				{
					StartCoroutine(RestPosition(gameAniState.length*0.5f,xtmodelPos));
				}
				tempAniStateInt = gameAniState.fullPathHash;
			}

			IEnumerator xtModelMove()
			{
				Vector3 distPos;
				int direct=0;
				Vector3 pos = this.transform.localPosition;
				// A positive x scale runs toward x=-1; a negative one runs toward +1.
				if(transform.localScale.x>0)
				{
					direct=1;
					distPos=new Vector3(-1,this.transform.localPosition.y,this.transform.localPosition.z);
				}
				else//-1代表右边出发
				{
					direct=-1;
					distPos=new Vector3(1,this.transform.localPosition.y,this.transform.localPosition.z);
				}
				// Runs until |local x| reaches 1.
				while (Mathf.Abs(transform.localPosition.x) < 1f)
				{
					yield return new WaitForFixedUpdate ();
					// Each fixed update moves 0.6% of the start-to-target vector in world space,
					// so a full start-to-target trip takes about 167 steps.
					transform.Translate((distPos - pos)*0.006f,Space.World);
					// A catch during the run scores a point, plays the escape animation and sound,
					// and ends the run.
					if (beifaxian)
					{
						gameUI.SendMessage("addPoint");
						ani.SetTrigger("taozou");
						print("beifaxian!!");
						modelAS2.Play();
						break;
					}
				}
				// The run finished uncaught.
				if(!beifaxian)
				{
					GetComponent<Animator>().SetTrigger("chenggong");
					modelAS1.Play();
				}
			}
			IEnumerator RestPosition(float sec,Vector3 resV3)
			{
				// After the delay, snaps back to the starting position and clears the caught flag.
				yield return new WaitForSeconds(sec);
				print("RestPosition !!!!!!!");
				transform.localPosition=resV3;
				beifaxian=false;
				// The shared timer from GameControl sets the pause before the next run.
				float time=gameControl.GetInitTime();
				print(gameObject+"  ,  wait: "+time);
				yield return new WaitForSeconds(time);
				print(gameObject+"  ,  out: "+time);
				TouDongxi();
			}
			void OnTriggerEnter (Collider collider)
			{
			}
			/// <summary>
			/// Bes the found.
			/// </summary>
			void BeFound()
			{
				print(gameObject.name+"  be found !!!!!");
				// Reached through SendMessage from foundXiaotou; a catch counts only while |local
				// x| is below 0.9.
				if(Mathf.Abs(gameObject.transform.localPosition.x)<0.9f)
				beifaxian=true;
			}
		}

		#endregion---------
	}
	#endregion---------

	#region ServerForCamera class----------------------------------
	/// <summary>
	/// ServerForCamera class.
	/// 用于 client 拍摄目标图
	/// </summary>
	public class ServerForCamera : MonoBehaviour
	{
		/// <summary>
		/// serverSocket listens; serverRevSocket is the one connected client, also stored under key
		/// 0.
		/// </summary>
		Socket  serverSocket;
		Socket  serverRevSocket;
		public GameObject serverBroadcast;
		public GameObject targetPlane;
		/// <summary>
		/// Receive buffer of maxSize bytes, allocated in initServer.
		/// </summary>
		byte[] result;

		int nclientId=0;

		bool needSend;  // 接受数据

		public GameObject GameManager;
		/// <summary>
		/// The ctime.
		/// </summary>
		public float ctime;
		/// <summary>
		/// The sending interval.
		/// </summary>
		public float sendingInterval;
		/// <summary>
		/// The rimg.
		/// </summary>
		public RawImage rimg;
		/// <summary>
		/// The need show shutter button.
		/// </summary>
		public bool needShowShutterBtn;
		/// <summary>
		/// The real time sending.
		/// </summary>
		public bool realTimeSending;
		//GUiobjs
		/// <summary>
		/// The input sending interval.
		/// </summary>
		public InputField inputSendingInterval;
		/// <summary>
		/// The new texture.
		/// </summary>
		//texture2D
		private Texture2D newTexture;
		/// <summary>
		/// The texture.
		/// </summary>
		public Texture2D texture;
		//bool
		private bool _init;
		/// <summary>
		/// The client connected.
		/// </summary>
		public bool clientConnected = false;
		/// <summary>
		/// Set on the thread-pool Accept callback and handled on the main thread in Update.
		/// </summary>
		private bool firstClientConnected = false;
		private bool clientLost = false;
		/// <summary>
		/// Set when frames are requested; while set, idle frames count toward a disconnect.
		/// </summary>
		private bool getTexture = false;
		private int checkingTime = 0;
		/// <summary>
		/// Accept stores each client under key 0, and CloseSocket removes key 0.
		/// </summary>
		private Dictionary<int,Socket> clients=new Dictionary<int, Socket>();
		public int maxSize=1024;
		/// <summary>
		/// TCP port, bound on all IPv4 interfaces through host.
		/// </summary>
		public int myProt=8885;
		public string host="0.0.0.0";
		/// <summary>
		/// Byte queue that tryGetMsg cuts framed messages from.
		/// </summary>
		public List<byte> que=new List<byte>();
		/// <summary>
		/// Idle counter that restarts at -200; Update adds 1 for each frame with no complete
		/// message while frames are expected, so 301 such frames in a row (reaching 101) drop the
		/// client. Every image resets it.
		/// </summary>
		private int time1=-200;
		#region function
		void Awake()
		{
			// Adding SvrBroadcast to an active object runs its OnEnable at once, so broadcasting
			// starts here.
			serverBroadcast=new GameObject("broadcast");
			serverBroadcast.transform.parent=gameObject.transform;
			serverBroadcast.AddComponent<SvrBroadcast>();
			// Looked up by name; SendTargetImg reads its texture.
			targetPlane=GameObject.Find("targetPlane");
		}
		//start
		void Start()
		{
			initServer();
		}
		//init server
		public void initServer()
		{
			serverBroadcast.SetActive(true);
			// 1x1 placeholder; LoadImage resizes it to each received image.
			texture=new Texture2D (1, 1);
			result=new byte[maxSize];

			IPAddress ip = IPAddress.Parse(host);
			serverSocket =new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp );
			serverSocket.Bind(new IPEndPoint(ip,myProt));  //绑定IP地址：端口  
			// Backlog of 10 pending connections.
			serverSocket.Listen(10);    //设定最多10个排队连接请求  

			// Accept runs on a thread-pool thread when a client connects.
			serverSocket.BeginAccept(Accept,serverSocket);

			Debug.Log(string.Format("启动监听{0}成功", serverSocket.LocalEndPoint.ToString()));  
		}

		// Update is called once per frame
		void Update ()
		{
			//是否有第一个client进入
			if (firstClientConnected) {
				// First main-thread frame after a connection: greet the client with a type-1
				// "ServerAccept" and mark it connected.
				firstClientConnected = false;
				sendAllClient (Encoding.Default.GetBytes("ServerAccept"),1);
				clientConnected = true;

			}
			if(clientConnected)
			{
				checkingTime++;
				// Moves all available bytes into que, then handles every complete message in it.
				tryRecv ();//判断是否收到消息
				while(true)
				{
					Msg msg=tryGetMsg();//拿到一个数据进行处理
					if (msg == null) {
						// Only counts idleness while frames are expected and the client has not
						// already been dropped.
						if (getTexture && !clientLost) {
							time1++;
							if(time1>100)
							{
								print("disconnect!!!!   "+time1);
								clientLost = true;
								time1=-200;
								CloseSocket();
							}
						}
						break;
					}
					// Type 0 is an encoded image (PNG or JPG for LoadImage) and type 1 is a text
					// command.
					if(msg.types==0)//纯图片信息
					{
						time1=-200;
						texture.LoadImage(msg.data);
					}
					else if(msg.types==1)
					{
						string str = Encoding.Default.GetString(msg.data);
						print(Encoding.Default.GetString(msg.data));
						// Commands are compared as exact strings decoded with Encoding.Default.
						switch(str)
						{
						case "ClientReady":
							// Handled only while broadcasting is on, so a repeated "ClientReady"
							// is ignored: broadcasting stops, "ServerReady" is sent, frames are
							// requested and the shutter setting is sent.
							if(serverBroadcast.activeSelf)
							{
								serverBroadcast.SendMessage ("StopBroadcast");
								serverBroadcast.SetActive(false);
								sendAllClient (Encoding.Default.GetBytes("ServerReady"),1);
								clientLost = false;
								GetTextureFromClient ();
								ShowShutterBtn (needShowShutterBtn);
							}
							break;
						case "take photo":
							break;
						case "GetTempletImg":
							print("SendTargetImg!!!!");
							// Sends the target image back as a type-0 PNG.
							SendTargetImg();
							break;
						// Client left on purpose: close its socket, resume broadcasting and accept
						// again.
						case "clientClosed":
							print("clientClosed!!!!");
							serverRevSocket.Close();
							clients.Remove(0);
							clientConnected = false;
							serverBroadcast.SetActive(true);
							ServerReAccept();
							break;
						// Client paused: drop it through CloseSocket, which also re-broadcasts and
						// accepts again.
						case "ClientPause":
							print("ClientPause!!!! ");
							CloseSocket();
							clientLost = true;
							time1=-200;
							break;
						default:
							break;
						}	
					}
					else
					{
						print("error!!!!!");
					}
				}
			}
		}
		/// <summary>
		/// Sends the target image.
		/// </summary>
		public void SendTargetImg()
		{
			// EncodeToPNG needs a readable Texture2D, so the target texture must be importable as
			// one.
			Texture2D tempTex=targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
			print(tempTex.format);
			// Payload is PNG bytes.
			sendAllClient (tempTex.EncodeToPNG(),0);
		}
		#region SomeModelCaller
		/// <summary>
		/// Gets the texture from client.
		/// </summary>
		public void GetTextureFromClient()
		{
			// Starts the idle timeout and asks the client to stream frames.
			getTexture = true;
			sendAllClient ( Encoding.Default.GetBytes( "get texture"),1);//"get texture"
		}

		public void ShowShutterBtn(bool needShowShutterBtn)
		{
			if (needShowShutterBtn)
			{
				sendAllClient ( Encoding.Default.GetBytes( "show shutter button"),1);
			}
			else 
			{
				sendAllClient ( Encoding.Default.GetBytes( "hide shutter button"),1);
			}
		}

		/// <summary>
		/// Stops the get texture from client.
		/// </summary>
		public void StopGetTextureFromClient()
		{
			getTexture = false;
			sendAllClient ( Encoding.Default.GetBytes( "stop get texture"),1);//"stop get texture"
		}
		public void ScanOver()
		{
			// Sent when the color is found; clearing getTexture stops the idle timeout.
			getTexture = false;
			sendAllClient ( Encoding.Default.GetBytes( "scan over"),1);
		}
		#endregion

		private void OnGUI() {
		}
		#region Init something?
		private void Accept(System.IAsyncResult iar)
		{
			// EndAccept throws ObjectDisposedException after OnDestroy closes the listener, and
			// that case returns quietly.
			Socket s = (Socket)iar.AsyncState;
			Socket newclient;
			try { newclient = s.EndAccept(iar); } catch(ObjectDisposedException) { return; } //接受一个传入连接请求  
			if(newclient!=null)  
			{  
				// Key 0 must be free here, since Dictionary.Add throws on a duplicate key.
				lock(clients)  
				{  
					//现在都用 里面的第一个 来搞定 相应客户端
					clients.Add(0,newclient);   //添加socket  
				}  
				UnityEngine.Debug.Log("a new client is come.");               
				// Only flags the connection; the handshake happens in Update on the main thread.
				firstClientConnected = true;
				serverRevSocket = clients[0];     
			}  
		}

		// Called every time a client is accepted（再次开始接受新的客户端）
		public void ServerReAccept()
		{
			// Needed after each drop, because each BeginAccept takes one connection.
			serverSocket.BeginAccept(Accept,serverSocket);
		}

		/// <summary>
		/// Sends any text as a type-1 message.
		/// </summary>
		public void CheckClienStillOn(string str)
		{
			sendAllClient (Encoding.Default.GetBytes (str),1);
		}


		//Accept over==============


		private void tryRecv()
		{
			//连续收图片
			while(serverRevSocket.Available > 0)
			{
				try 
				{
					// Appends exactly the count received; a receive error drops the client.
					int count = serverRevSocket.Receive(result);//取出接收到的数据
					for(int i=0;i<count;++i)
					{
						que.Add(result[i]);
					} 
				}
				catch(Exception e)
				{
					Debug.LogException(e);
					clientLost = true;
					time1=-200;
					CloseSocket();
					break;
				}
			}
		}
		//尝试取出消息处理
		public Msg tryGetMsg()
		{
			// Frame layout: 4-byte length, 4-byte type, then the payload, with integers in
			// BitConverter's machine byte order. At least 9 bytes are needed before parsing, so a
			// header with an empty payload waits for more data.
			if (que.Count > 8) {
				byte[] len= que.GetRange(0,4).ToArray();
				int x=BitConverter.ToInt32(len,0);
				byte[] types= que.GetRange(4,4).ToArray();
				int y=BitConverter.ToInt32(types,0);
				// A length below 0 or over 16 MiB drops the client.
				if (x < 0 || x > 16 * 1024 * 1024) {
					CloseSocket();
					return null;
				}
				// For example, 05 00 00 00 | 01 00 00 00 | "hello" yields length 5 and type 1, and
				// 13 bytes are removed.
				if (que.Count - 8 >= x) {
					Msg msg = new Msg();
					msg.len = x;
					msg.types=y;
					// Removes exactly header plus payload, leaving later messages queued.
					msg.data = que.GetRange(8, x).ToArray();
					que.RemoveRange(0, 8 + x);
					return msg;
				}
			}
			return null;
		}
		public void sendAllClient(string msg,int bytesType)
		{
			// Iterates over a copy, because a failed send can call CloseSocket, which removes key
			// 0 during the loop.
			foreach(KeyValuePair<int, Socket> d in new Dictionary<int, Socket>(clients))
			{
				sendMsg(d.Key, Encoding.ASCII.GetBytes(msg),bytesType);
			}
		}
		/// <summary>
		/// Sends all client.
		/// </summary>
		/// <param name="msg">Message.</param>
		public void sendAllClient(byte[] msg,int bytesType)
		{
			// Same copy-then-send pattern for raw bytes.
			foreach(KeyValuePair<int, Socket> d in new Dictionary<int, Socket>(clients))
			{
				sendMsg(d.Key, msg,bytesType);
			}
		}

		private void sendMsg(int cid,byte[] bs,int bytesType)
		{
			Socket myClientSocket = clients[cid];
			print("myClientSocket.Connected:  "+myClientSocket.Connected+" ,  Available: "+myClientSocket.Available);
			try 
			{
				// Three Send calls write the same header and payload layout that tryGetMsg reads.
				myClientSocket.Send(BitConverter.GetBytes(bs.Length));
				myClientSocket.Send(BitConverter.GetBytes(bytesType));
				myClientSocket.Send(bs); 
			} 
			catch(Exception e)
			{
				Debug.LogException(e);
				// Only drops the client if the socket reports it is no longer connected.
				if(!myClientSocket.Connected)
				{
					clientLost = true;
					CloseSocket();
					time1=-200;
				}
			}
		}

		public void removeClient(int cid)
		{
			lock(clients)
			{
				clients.Remove(cid);
			}
		}
		//close socket
		public void CloseSocket()
		{
			print("CloseSocket!!!");
			// Nothing to do before any client has connected.
			if(serverRevSocket==null)
			{
				return;
			}
			try 
			{
				// Shutdown errors are only logged, so Close still runs.
				serverRevSocket.Shutdown (SocketShutdown.Both);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			serverRevSocket.Close();
			// Resets state for a new client: removes key 0, clears the connected flag, resumes
			// broadcasting, accepts again and clears buffered bytes.
			clients.Remove(0);
			clientConnected = false;
			serverBroadcast.SetActive(true);
			//撤销连接一次号，重新监听一次
			ServerReAccept();
			if (que.Count != 0) 
			{
				que.Clear ();
			}
		}

		private void OnApplicationPause(bool pauseStatus) {
			// Pausing drops the client; resuming with a connection that Update has not yet handled
			// drops it too and accepts again.
			if(pauseStatus)
			{
				CloseSocket();
			}
			else if(firstClientConnected)
			{
				firstClientConnected = false;
				serverRevSocket.Close();
				clients.Remove(0);
				clientConnected = false;
				serverBroadcast.SetActive(true);
				//撤销连接一次号，重新监听一次
				ServerReAccept();
			}
		}

		void OnDestroy() {
			print("OnDestroy!!!!!!!!!!");
			// Closing the listener makes any pending Accept callback take its
			// ObjectDisposedException path.
			serverSocket.Close();
			if(serverRevSocket != null) {
				try {
					// Shutdown errors are ignored so the client socket is still closed.
					serverRevSocket.Shutdown(SocketShutdown.Both);
				}
				catch {}
				serverRevSocket.Close();
			}
		}
		#endregion
		#endregion
	}	
	#endregion
	#region Msg class------------------------------------
	public class Msg
	{
		public int len=0;
		/// <summary>
		/// 0,CAMDATA,1 stringmsg
		/// </summary>
		public int types=0;
		/// <summary>
		/// Payload bytes, whose meaning depends on types.
		/// </summary>
		public byte[] data=null;
	}

	#endregion................
	#region SvrBroadcast class-------------------------------
	/// <summary>
	/// SvrBroadcast class.
	/// </summary>
	public class SvrBroadcast:MonoBehaviour
	{

		/// <summary>
		/// Not used by the broadcast itself.
		/// </summary>
		public string host="0.0.0.0";
		/// <summary>
		/// Static, so every SvrBroadcast instance shares one socket, target and payload.
		/// </summary>
		private static Socket sock;
		private static IPEndPoint iep1;
		private static byte[] data;
		private Thread thread1;

		private Socket serverSocket;
		private bool startBroadcast;
		void OnEnable()
		{
			// Each enable creates a new UDP socket, so ServerForCamera reactivating this object
			// restarts broadcasting.
			sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);
			#region 能得到ip地址
			string hostName=System.Net.Dns .GetHostName ();
			IPAddress[] ipAdrList = System.Net.Dns.GetHostAddresses (hostName);
			string myip=String.Empty;
			for(int i=0;i<ipAdrList.Length;i++)
			{
				// Takes the first IPv4 address that is not loopback.
				if(ipAdrList[i].AddressFamily==AddressFamily.InterNetwork && !IPAddress.IsLoopback(ipAdrList[i]))
				{
					print(ipAdrList[i].ToString());
					myip	= ipAdrList[i].ToString();
					break;
				}
			}
			#endregion

			// Without such an address, nothing is sent and no thread starts.
			if(myip==String.Empty)
				return;
			string myDeviceName=SystemInfo.deviceModel;
			// Payload is "<ip>*DeviceName:*<device model>".
			data = Encoding.Default.GetBytes(myip+"*DeviceName:*"+myDeviceName);
			sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
			// One packet goes out at once; the thread then repeats it every 2 s.
			sock.SendTo(data, iep1);

			startBroadcast=true;
			// Background thread; it stops when startBroadcast turns false or the thread is
			// aborted.
			thread1=new Thread(BroadcastMessage);
			thread1.Start();
		}
		 void BroadcastMessage()
		{
			while(startBroadcast)
			{
				// Sends, sleeps 2 s, then checks the flag again.
				sock.SendTo(data, iep1);
				Thread.Sleep(2000);
				print("send!!!!!!");
			}
		} 
		void StopBroadcast()
		{
			// Called through SendMessage before ServerForCamera deactivates this object.
			startBroadcast=false;
			sock.Close();
			print("StopBroadcast!!!!!!");
		}
		void Update()
		{
		}
		private void OnApplicationPause(bool pauseStatus) {
		}
		void OnDisable()
		{
			// If the thread is still running, for example asleep between sends, it is aborted and
			// the socket closed.
			if(thread1!=null&&thread1.IsAlive)
			{
				thread1.Abort();
				sock.Close();
				print("OnDisable!!!!!!");
			}
		}
	}
	#endregion
	#endregion
	//===================================================================================
}
