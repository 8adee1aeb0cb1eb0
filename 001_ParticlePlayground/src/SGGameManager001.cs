/*
 * Runs a camera-driven mini game. Frames from a local webcam, or from a phone streaming over TCP,
 * are cropped and shrunk to 160x90, then tested against a transparent template mask until a
 * colored object fills it. After that a model intro plays and a timed catch game starts.
 * SGGameManager001 loads assets from Resources or an AssetBundle, drives detection each frame, and
 * at the end of the intro adds the nested Gongji, CreatChongziCtrl and GameControl components.
 * GameControl copies shared references from the manager and attaches ScoreMananger to the game UI,
 * which runs a countdown and reports results back with SendMessage. ServerForCamera accepts one
 * phone client on a length-prefixed protocol, while SvrBroadcast announces the device address over
 * UDP until that client is ready.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using LitJson;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System;
using OpenCVForUnitySample;
using OpenCVForUnity;
using System.IO;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// Scene controller; Awake sets the static Instance, which the nested game classes reach as
/// Instance or SGGameManager001.Instance. Until a loading coroutine sets loadingOver, Update does
/// nothing beyond input handling. The detection branch stops for good once ColorFoundedFunc sets
/// foundedTagetColor, since nothing shown resets it.
/// </summary>
public class SGGameManager001 : MonoBehaviour {

	public static SGGameManager001 Instance;

	public WebCamTextureToMatSample quadQTMat;

	/// <summary>
	/// PlayerPrefs key holding a JSON string of bundle URLs; LoadingModelFromAssetBundle parses it
	/// when aBURLJd was not copied in from the GameObjMagSG component.
	/// </summary>
	private string ABJdOfStrStr = "ABJdOfStr";
	/// <summary>
	/// URL table read as aBURLJd["GAMESG"][key]. The UI bundle uses key "GAMEUI"; the lesson bundle
	/// uses "AB" plus openedLessonNum.
	/// </summary>
	public JsonData aBURLJd;
	public bool abLocalDownload;
	/// <summary>
	/// Chooses the asset source in GetGameObjectFromManager: false loads from AssetBundles, true
	/// loads with Resources.Load.
	/// </summary>
	public bool resourceDownload;
    private string openedLessonNumStr = "OpenedLessonNum";

    /// <summary>
    /// PlayerPrefs key whose value must be the string "true" for the local webcam to be used. Any
    /// other value, or no webcam device at all, switches the scene to the phone camera server.
    /// </summary>
    string LeTVCameraCheckStr = "IsLetvCameraFound";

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
	public GameObject chongzi;
	public GameObject background;
	public GameObject loadingImg;
	public GameObject gameUI;
	public GameObject effect1;
	public GameObject effect2;
	public GameObject effect3;
	public GameObject effect4;
	/// <summary>
	/// Clips keyed by their asset name, filled by the loading coroutines and shared by reference
	/// with GameControl. Looking up a name that was never added throws KeyNotFoundException.
	/// </summary>
	public Dictionary<string,AudioClip> audioDict;
	public Material faceMaterial;
	/// <summary>
	/// The loaders fill index 0, which is shown on targetPlane as the guide image, and index 2,
	/// whose alpha channel becomes the detection mask.
	/// </summary>
	public Texture2D[] targetImgTexture;

	WWW resBundle;
	UnityEngine.Object resources;
	UnityEngine.Object modelPreb;

	int openedLessonNum;
	int openedLevelNum;

	Texture2D texture;
    Texture2D previewTexture;
	Color32[] colors;
	public Mat rgbMat;
	/// <summary>
	/// Binary 160x90 mask built by SetTargetRect: 255 where the template is transparent, 0
	/// elsewhere. DetectColor and ColorTrack both mask with it, so it must exist, at that size,
	/// before detection runs.
	/// </summary>
	Mat targetMat;
	public AudioSource gameAS;
	/// <summary>
	/// Set once by ColorFoundedFunc; afterwards Update skips the whole detection block.
	/// </summary>
	bool foundedTagetColor;
	/// <summary>
	/// Set at the end of a successful load; until then Update returns right after InputDetect.
	/// </summary>
	bool loadingOver;
	/// <summary>
	/// Guards the one-time game start in Update, so the start audio plays and the game components
	/// are added only once.
	/// </summary>
	bool setGameControl;
	/// <summary>
	/// Set by modelAnimationContorl when the model animator enters its "yidong" state.
	/// </summary>
	bool isModelShowOver;

	Component gameObjectManagerComp;

	CascadeClassifier cascade;
	MatOfRect faces;
	OpenCVForUnity.Rect[] faceRects;

    float faceFoundTime;

    /// <summary>
    /// Detection confidence timer in seconds. It rises by frame time while the color is found,
    /// stopping once it passes 0.2, and falls twice as fast while the color is not found.
    /// </summary>
    float foundedTime;
	public Sprite objSprite;
	public Material hua1Material;
	public Material hua2Material;

    public ServerForCamera camServer;
    public GameObject serverForCameraObj;
    /// <summary>
    /// Last seen fullPathHash of layer 0 of the model and jdtModel animators. Each frame compares
    /// against these, so the state handlers run once per state entry rather than every frame.
    /// </summary>
    private int modelAniStateIndex=1;
    private int jdtAniStateIndex=1;
    AnimatorStateInfo modelAniState;
    AnimatorStateInfo jdtAniState;

    public GameObject broadCastObj;

    public bool openCamServer;
    public GameObject cameraLostImg;
    public GameObject cameraLostImg_abc;
    public GameObject cameraLost_aBtn;
    public GameObject cameraLost_bBtn;
    public GameObject cameraLost_cBtn;
    public GameObject cameraLost_erweimaImg;
	/// <summary>
	/// PlayerPrefs keys written before leaving the scene: the back-to-level flag is written by
	/// UnloadResources, the other two by ShowPurchasePageIE.
	/// </summary>
	private string isGameBackToLevelStr = "IsGameBackToLevel";
    private string isGameOutedStr = "IsGameOuted";
    private string gameOutedToSelectStr = "GameOutedToSelect";

	void Awake(){
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Instance = this;
	}
	// Use this for initialization
	void Start () {
		
		targetImgTexture = new Texture2D[10];
		audioDict = new Dictionary<string,AudioClip>();
		// openedLessonNum is private, and the reflection copy below only touches public fields, so
		// it stays 100. Every asset path and bundle key therefore uses 100.
		openedLessonNum = 100;

		// Must run before the next line. It copies modelCamera and the other scene references in
		// from GameObjMagSG, and it starts the loading coroutines.
		GetGameObjectFromManager();
		gameAS = modelCamera.GetComponent<AudioSource>();
		rgbMat = new Mat();

        // Without a webcam device or the "true" flag, the phone server and the camera-lost notice
        // are set up. Otherwise a WebCamTextureToMatSample added to Quad supplies frames through
        // its rgbaMat.
        if((WebCamTexture.devices.Length == 0) || PlayerPrefs.GetString(LeTVCameraCheckStr)!="true")
        {
            initServerCamera();
            print("camera not found !!!");
        }
        else{
            quadQTMat = Quad.AddComponent<WebCamTextureToMatSample>();

            print("camera found !!!");
        }


        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2 (1, 1);

	}
	
	// Update is called once per frame
	void Update () {
		
		// Input is handled even during loading, so the Escape handling checks its own guards for
		// that phase.
		InputDetect ();

		if(!loadingOver){
			return;
		}

		// One-time game start after the intro animation finishes; audioDict must contain a clip
		// named "try" here.
		if (!setGameControl && isModelShowOver) {

			setGameControl = true;
			gameAS.clip = audioDict ["try"];
			gameAS.Play ();
			bgmAS.loop = true;
			bgmAS.Play ();
			AddComponentToModel();
		}


        // camServer.texture exists from the moment the server starts, as a 1x1 placeholder. So in
        // server mode this block runs every frame, and the branches below decide whether the frame
        // is usable.
        if ((quadQTMat != null && quadQTMat.rgbaMat != null) || (camServer != null && camServer.texture != null)) {
            if (camServer != null && camServer.clientConnected){
                // The phone image is decoded into a temporary RGBA Mat, copied into rgbMat and
                // then released, so rgbMat keeps its own pixel data across frames.
                Mat TcamMat = new Mat (camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
                Utils.texture2DToMat(camServer.texture, TcamMat);
                TcamMat.copyTo(rgbMat);
                TcamMat.release();


                // First frame after a connection: hides the notice and changes the camera zoom. If
                // Quad has no texture yet, it shows the phone image on Quad, with both Quad and
                // targetPlane mirrored horizontally by an x scale of -1.
                if(cameraLostImg.activeSelf){
                    cameraLostImg.SetActive(false);

                    mainCamera.GetComponent<Camera>().orthographicSize = 180f;

                    if( Quad.GetComponent<MeshRenderer>().material.mainTexture == null){
                        Quad.GetComponent<MeshRenderer>().material.mainTexture = camServer.texture;

                        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2 (-1, 1);
                        Quad.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2 (-1, 1);
                    }
                }
            }else if((WebCamTexture.devices.Length != 0) && PlayerPrefs.GetString(LeTVCameraCheckStr)=="true")
            {
                // Local webcam path; only reached when no phone client is connected.
                quadQTMat.rgbaMat.copyTo(rgbMat);
            }else{
                // No usable source: show the camera-lost panel and leave Update early, which also
                // skips modelAnimationContorl for this frame.
                if(!cameraLostImg.activeSelf){
                    cameraLostImg.SetActive(true);
                }
                return;
            }
			// Mirrors the frame around its vertical axis (flip code 1).
			Core.flip (rgbMat, rgbMat, 1);

			// Lazy setup on the first frame at least 160 pixels wide; narrower frames are skipped
			// entirely. SetTargetRect needs targetImgTexture[2], which the loaders fill before
			// loadingOver turns true.
			if (colors == null) {
                if(rgbMat.width() < 160){
                    return;
                }
				colors = new Color32[rgbMat.width() * rgbMat.height ()];
				texture = new Texture2D (rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32,false);
                previewTexture = new Texture2D (rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32,false);
				mcamPlane.GetComponent<Renderer>().material.mainTexture = texture;
                previewPlane.GetComponent<Renderer>().material.mainTexture = previewTexture;
				print(Quad.transform.lossyScale);
				targetPlane.transform.localScale = new Vector3(Quad.transform.localScale.x/10,1,Quad.transform.localScale.y/10);
                SetTargetRect();
			}

			if (!foundedTagetColor) {

                // A 4:3 frame (ratio 1.3 to 1.4) is cropped to a centered 16:9 band before
                // shrinking. Example: 640x480 gives a band height of 0.5625*640 = 360 and an
                // offset of (480-360)/2 = 60. The rect (0,60,640,360) then resizes to 160x90
                // without stretching. SetTargetRect crops the template the same way, so the mask
                // lines up.
                float whRate = (float)rgbMat.width()/(float)rgbMat.height();
                Mat resizeMat;
                if(whRate<=1.4 && whRate>=1.3 ){
                    int underBlackHeigt = (int)(rgbMat.height()-0.5625f*rgbMat.width())/2;
                    OpenCVForUnity.Rect subMatRect = new OpenCVForUnity.Rect(0,underBlackHeigt,rgbMat.width(),(int)(0.5625f*rgbMat.width()));
                    resizeMat = new Mat(rgbMat,subMatRect);
                    Imgproc.resize(resizeMat, resizeMat, new Size(160, 90));             
                }else{
                    resizeMat = new Mat();
                    Imgproc.resize(rgbMat, resizeMat, new Size(160, 90));
                }

                // Example with 0.03 s frames: the timer reads 0.03, 0.06 … 0.18, then 0.21 on the
                // seventh detected frame. That passes 0.2 and sets "found", and nothing more is
                // added after that. Once the color is lost it drops 0.06 per frame: 0.15, 0.09,
                // 0.03, then below zero on the fourth frame. There it is clamped to 0, "found" is
                // cleared and the sound stops.
                if (DetectColor (resizeMat, "orange")) {
                    if (foundedTime <= 0.2f ){
                       foundedTime += Time.deltaTime;
                    }
                    print("found!!!!!!"+foundedTime);
                    if(foundedTime>0.2f){
						jdtModel.GetComponent<Animator>().SetBool ("found",true);
                        if(!jdtModel.GetComponent<AudioSource>().isPlaying){
                            jdtModel.GetComponent<AudioSource>().Play();
                        }
					}
				}else{
                    foundedTime -= Time.deltaTime*2f;
					if(foundedTime<=0)
                    {
                        foundedTime = 0;
    					jdtModel.GetComponent<Animator>().SetBool ("found",false);
                        if(jdtModel.GetComponent<AudioSource>().isPlaying){
                            jdtModel.GetComponent<AudioSource>().Stop();
                        }
                    }
				}

                // Watches the jdtModel animator; entering its "over" state ends detection through
                // ColorFoundedFunc.
                jdtModelAnimationContorl();
			}
		}

		// Also runs after detection has ended, so the model's intro state changes keep driving
		// scene changes.
		modelAnimationContorl ();

	}

    /// <summary>
    /// Sets up phone-camera mode. It uses whichever notice layout cameraLostImg contains: a button
    /// panel, a prepared text, or a new Text built from the panel's first font. It then creates the
    /// ServerForCamera object that listens for the phone.
    /// </summary>
    private void initServerCamera()
    {
        if(cameraLostImg.transform.Find("cameraLostImg_abc") != null)
        {
            cameraLostImg_abc = cameraLostImg.transform.Find("cameraLostImg_abc").gameObject;
            cameraLostImg_abc.SetActive(true);
            cameraLost_aBtn = cameraLostImg_abc.transform.Find("cameraLost_aBtn").gameObject;
            cameraLost_bBtn = cameraLostImg_abc.transform.Find("cameraLost_bBtn").gameObject;
            cameraLost_cBtn = cameraLostImg_abc.transform.Find("cameraLost_cBtn").gameObject;
            cameraLost_erweimaImg = cameraLostImg_abc.transform.Find("cameraLost_erweimaImg").gameObject;
            // The three buttons open the purchase scene, leave the game, and reveal
            // cameraLost_erweimaImg. Focus starts on the first button so that key presses can
            // drive the panel.
            cameraLost_aBtn.GetComponent<Button>().onClick.AddListener(ShowPurchasePage);
            cameraLost_bBtn.GetComponent<Button>().onClick.AddListener(quitBtnEneter);
            cameraLost_cBtn.GetComponent<Button>().onClick.AddListener(ShowErWeiMa);

            EventSystem.current.SetSelectedGameObject(cameraLost_aBtn);
        }else if(cameraLostImg.transform.Find("noticeText_tongping") != null)
        {
            cameraLostImg.transform.Find("noticeText_tongping").gameObject.SetActive(true);
        }
        else{
            GameObject textGo = new GameObject("noticeText");
            Text text = textGo.AddComponent<Text>();
            // Reuses the font of the first Text under cameraLostImg, inactive ones included; the
            // panel must contain at least one Text.
            text.font = cameraLostImg.GetComponentsInChildren<Text>(true)[0].font;
            text.fontSize = 15;
            text.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
            text.transform.parent = cameraLostImg.transform;
            textGo.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-60f,-140f,0);
            textGo.GetComponent<RectTransform>().sizeDelta = new Vector2(317f,75f);
            textGo.transform.localScale = new Vector3(1f,1f,1f);
        }

        serverForCameraObj = new GameObject("ServerForCamera");
        camServer = serverForCameraObj.AddComponent<ServerForCamera>();
    }


    /// <summary>
    /// Escape is ignored while loading or while the win screen shows. On the camera-lost panel it
    /// leaves the game. Otherwise it toggles the quit dialog and focuses the cancel button.
    /// </summary>
    void InputDetect()
    {
		if (Input.GetKeyUp (KeyCode.Escape)) {
            if(loadingImg.activeSelf)
            {
                return;
            }
            // Assumes gameUI has been created and has a child named winImg.
            if(gameUI.transform.Find("winImg").gameObject.activeSelf)
            {
                return;
            }
            if(cameraLostImg.activeSelf)
            {
                this.quitBtnEneter();
                return;
            }

			if (quitImg.activeSelf) {
				quitImg.SetActive (false);
				return;
			} else {
				quitImg.SetActive (true);

                EventSystem.current.SetSelectedGameObject(cancelBtn);
			}

		} 

        // The Start key (cast from 10), A and L press the Button on the currently selected UI
        // object. Whatever is selected must carry a Button component.
        KeyCode KeyCode_Start = (KeyCode)10;
        KeyCode KeyCode_A = KeyCode.A;


        if (Input.GetKeyUp (KeyCode_Start) || Input.GetKeyUp (KeyCode_A) || Input.GetKeyUp (KeyCode.L) ) {
			if (EventSystem.current.currentSelectedGameObject != null) {
				EventSystem.current.currentSelectedGameObject.GetComponent<Button> ().onClick.Invoke ();
			}
		}

    }

    /// <summary>
    /// Builds targetMat from the alpha plane of targetImgTexture[2]. THRESH_BINARY_INV at 8 turns
    /// pixels with alpha 8 or less into 255 and all others into 0, so the mask marks the template's
    /// transparent area. A 4:3 template gets the same 16:9 crop as camera frames before the 160x90
    /// resize.
    /// </summary>
    public void SetTargetRect(){
        Mat targetMatOrigin = new Mat (targetImgTexture[2].height,targetImgTexture[2].width, CvType.CV_8UC4);
        Utils.texture2DToMat(targetImgTexture[2], targetMatOrigin);

        List<Mat> mRgbaPlanes = new List<Mat>();
        Core.split(targetMatOrigin, mRgbaPlanes);
        targetMat = mRgbaPlanes[3];
        Imgproc.threshold(targetMat, targetMat, 8, 255, Imgproc.THRESH_BINARY_INV);

        float whRate = (float)targetMat.width()/(float)targetMat.height();

        if(whRate<=1.4 && whRate>=1.3 ){
            int underBlackHeigt = (int)(targetMat.height()-0.5625f*targetMat.width())/2;
            OpenCVForUnity.Rect subMatRect = new OpenCVForUnity.Rect(0,underBlackHeigt,targetMat.width(),(int)(0.5625f*targetMat.width()));
			print (underBlackHeigt+"  , "+ 16.0f/9.0f +"  ,  "+targetMat.width ()+" , "+targetMat.height ()+"  ,  "+subMatRect);

            targetMat = new Mat(targetMat,subMatRect); 
        }


        Imgproc.resize(targetMat, targetMat, new Size(160.0,90.0));


    }


	/// <summary>
	/// Returns true when, inside the mask, the non-matching area forms exactly one outer region
	/// with at least one hole. ColorTrack yields 255 where the color is absent, and copying through
	/// targetMat zeroes everything outside the template. RETR_CCOMP counts outer contours plus
	/// holes, while RETR_EXTERNAL counts only outer ones. So counts above 1 and exactly 1 mean one
	/// blob with colored patches punched into it. Two blobs, or one blob with no hole, fail.
	/// </summary>
	public Boolean DetectColor(Mat srcMat,string trackColor){

		bool foundedTragetColor = false;

		Mat trackMat = ColorTrack (srcMat,trackColor);

		Mat subMat = new Mat();
		// copyTo with a mask leaves zeros outside targetMat; srcMat and targetMat must both be
		// 160x90.
		trackMat.copyTo (subMat, targetMat);

		Mat subMat_v = new Mat();
		subMat.copyTo(subMat_v);

		List<MatOfPoint> contours = new List<MatOfPoint>();
		Mat hierarchy = new Mat();

		// The two contour passes read separate copies of the same masked image.
		Imgproc.findContours(subMat,contours,hierarchy,Imgproc.RETR_CCOMP,Imgproc.CHAIN_APPROX_SIMPLE);

		List<MatOfPoint> contours_v = new List<MatOfPoint>();
		Mat hierarchy2 = new Mat();

		Imgproc.findContours(subMat_v,contours_v,hierarchy2,Imgproc.RETR_EXTERNAL,Imgproc.CHAIN_APPROX_SIMPLE);

		if (contours.Count>1 && contours_v.Count==1) {
			foundedTragetColor = true;
		}

		return foundedTragetColor;
	}

	/// <summary>
	/// General variant: resizes to setResize, converts from BGR to HSV and keeps pixels within the
	/// given bounds. It then closes, erodes, dilates and closes again. Unlike the string overload
	/// it neither masks nor inverts, so matching pixels come out as 255.
	/// </summary>
	public Mat ColorTrack(Mat srcMat,Size setResize,Scalar minScalar, Scalar maxScalar){
		Mat resizeMat = new Mat();
		Mat hsvMat = new Mat();
		Mat trackMat = new Mat();
		Mat trackResizeMat = new Mat();

		Imgproc.resize(srcMat, resizeMat, setResize);
		Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_BGR2HSV);

		Core.inRange(hsvMat, minScalar, maxScalar, trackResizeMat);

		//先闭运算再开运算
		Mat kernel1 = new Mat();
		Mat kernel2 = new Mat();
		Mat kernel3 = new Mat();
		kernel1 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (7, 7));
		kernel2 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (14, 14));
		kernel3 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (6, 6));
		Imgproc.morphologyEx (trackResizeMat, trackResizeMat, Imgproc.MORPH_CLOSE, kernel1);
		Imgproc.erode(trackResizeMat, trackResizeMat, kernel3);
		Imgproc.dilate(trackResizeMat, trackResizeMat, kernel2);
		Imgproc.morphologyEx (trackResizeMat, trackResizeMat, Imgproc.MORPH_CLOSE, kernel1);

		return trackResizeMat;
	}
    /// <summary>
    /// Masks srcMat to the template area and converts to HSV with a per-color channel order. It
    /// keeps pixels within that color's fixed bounds and cleans the result with close, erode (7x7),
    /// dilate (14x14) and close. Finally it inverts, so in-range pixels become 0 and all others
    /// 255. Color names not listed use the same bounds as "blue".
    /// </summary>
    public Mat ColorTrack(Mat srcMat,string trackColor){
        Mat mySrcMat = new Mat();
        srcMat.copyTo (mySrcMat, targetMat);
        Mat subMat = mySrcMat;

        Mat hsvMat = new Mat();
        Mat trackMat = new Mat();
        Mat trackResizeMat = new Mat();

        if (trackColor == "blue") {
            Imgproc.cvtColor(subMat, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), trackResizeMat);
        } else if (trackColor == "orange") {
            Imgproc.cvtColor(subMat, hsvMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(hsvMat, new Scalar(49, 115, 164), new Scalar(117, 255, 255), trackResizeMat);
        } else if (trackColor == "yellow") {
            Imgproc.cvtColor(subMat, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(20, 55.78f, 239), new Scalar(60, 171.89f, 255), trackResizeMat);
        } else if (trackColor == "red") {
            Imgproc.cvtColor(subMat, hsvMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(hsvMat, new Scalar(115, 98, 0), new Scalar(141, 255, 255), trackResizeMat);
        } else if (trackColor == "green") {
            Imgproc.cvtColor(subMat, hsvMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(hsvMat, new Scalar(35.35f, 95.62f, 103.59f), new Scalar(56.62f, 255, 255), trackResizeMat);
        } else{
            Imgproc.cvtColor(subMat, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), trackResizeMat);
        }

        //先闭运算再开运算
        Mat kernel1 = new Mat();
        Mat kernel2 = new Mat();
        Mat kernel3 = new Mat();
        kernel1 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (7, 7));
        kernel2 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (14, 14));
        kernel3 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (7, 7));
        Imgproc.morphologyEx (trackResizeMat, trackResizeMat, Imgproc.MORPH_CLOSE, kernel1);
        Imgproc.erode(trackResizeMat, trackResizeMat, kernel3);
        Imgproc.dilate(trackResizeMat, trackResizeMat, kernel2);
        Imgproc.morphologyEx (trackResizeMat, trackResizeMat, Imgproc.MORPH_CLOSE, kernel1);
        // Threshold 0 with BINARY_INV maps 0 to 255 and every nonzero pixel to 0.
        Imgproc.threshold(trackResizeMat, trackResizeMat, 0, 255, Imgproc.THRESH_BINARY_INV);

        return trackResizeMat;
    }

	/// <summary>
	/// Finds the external contour with the largest area in a copy of src and appends all external
	/// contours to the caller's list. With no contours, or only zero-area ones, both outputs are 0.
	/// </summary>
	public void FindMaxContours(Mat src,List<MatOfPoint> contours,out int maxIndex,out double maxArea){
		double tempMaxArea = 0;
		double temparea = 0;

		Mat hierarchy = new Mat();
		Mat srclocal = new Mat();

		src.copyTo (srclocal);

		int maxAreaIndex = 0;

		Imgproc.findContours(srclocal,contours,hierarchy,Imgproc.RETR_EXTERNAL,Imgproc.CHAIN_APPROX_SIMPLE);

		if (contours.Count > 0) {
			float[] radius = new float[1];
			var  center = new OpenCVForUnity.Point ();
			        
			var contours_poly = new List<MatOfPoint2f>();

			for (int i = 0; i < contours.Count; i++) {

				MatOfPoint2f curve = new MatOfPoint2f(contours[i].toArray());
				contours_poly.Add(curve);

				temparea = Imgproc.contourArea(contours[i]);

				if (temparea > tempMaxArea) {
					tempMaxArea = temparea;
					maxAreaIndex = i;
				}


			}
		} 

		maxArea = tempMaxArea;
		maxIndex = maxAreaIndex;
	}

	public void PlayModelAnimation(){
		
	}

	/// <summary>
	/// Called when jdtModel enters "over". It tells the phone to stop streaming, stops detection
	/// and hides the target overlay. It then schedules by delay in seconds: effect1 and modelCamera
	/// at 0, the model at 1, effect2 on at 2 and off at 30, effect4 on at 3 and off at 9.
	/// </summary>
	public void ColorFoundedFunc(){
	
        if(camServer!=null)
        {
            camServer.ScanOver();
        }

		foundedTagetColor = true;
		targetPlane.SetActive (false);

		StartCoroutine(WaitForSetActive(effect1,true,0));
		StartCoroutine (WaitForSetActive (effect2,true,2));

		StartCoroutine (WaitForSetActive (effect4,true,3));
		StartCoroutine (WaitForSetActive (effect2,false,30));
		StartCoroutine (WaitForSetActive (effect4,false,9));



        StartCoroutine(WaitForSetActive(modelCamera,true,0));
		StartCoroutine(WaitForSetActive(model,true,1));
        print("ColorFoundedFunc !!!!!!!!!");

	}

	IEnumerator WaitForPlayAS(AudioSource audioSource ,float second)
	{
		yield return new WaitForSeconds(second);

		audioSource.Play ();
	}

	/// <summary>
	/// Coroutine helper for the staged reveal in ColorFoundedFunc. Several calls can target the
	/// same object; whichever fires last decides its final state.
	/// </summary>
	IEnumerator WaitForSetActive(GameObject go,bool act ,float second)
	{
		yield return new WaitForSeconds(second);

		go.SetActive (act);
	}

    /// <summary>
    /// Acts only when the layer 0 state changes. Entering "yidong" lets Update start the game.
    /// "bianshentiaoqi" moves the background +100 along local x, activates it and fires its "bg"
    /// trigger. "luoruhaiyang" hides effect2 and two children under bgPlane's first child, shows
    /// bgPlane and moves the background back by 100.
    /// </summary>
    public void modelAnimationContorl(){

        modelAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo(0);

		if (modelAniStateIndex == modelAniState.fullPathHash) {
			return;
		}

        if(modelAniState.IsName("yidong"))
        {
			//发射动画播放完毕
            isModelShowOver = true;
        }

        if(modelAniState.IsName("bianshentiaoqi"))
        {
            background.transform.localPosition = new Vector3(background.transform.localPosition.x+100,
                                                     background.transform.localPosition.y,
                                                     background.transform.localPosition.z);
            background.SetActive(true);
            background.GetComponent<Animator>().SetTrigger("bg");
        }
        if(modelAniState.IsName("luoruhaiyang"))
        {
            effect2.SetActive(false);
            bgPlane.transform.GetChild(0).Find("Water 2D Material 0").gameObject.SetActive(false);
            bgPlane.transform.GetChild(0).Find("oceanbg").gameObject.SetActive(false);
            bgPlane.SetActive(true);
            background.transform.localPosition = new Vector3(background.transform.localPosition.x-100,
                                                     background.transform.localPosition.y,
                                                     background.transform.localPosition.z);
        }
		modelAniStateIndex = modelAniState.fullPathHash;

	}

    /// <summary>
    /// Entering the "over" state of jdtModel calls ColorFoundedFunc; the hash check limits this to
    /// once per state entry.
    /// </summary>
    public void jdtModelAnimationContorl(){
        jdtAniState = jdtModel.GetComponent<Animator> ().GetCurrentAnimatorStateInfo(0);

		if (jdtAniStateIndex == jdtAniState.fullPathHash) {
			return;
		}

		if (jdtAniState.IsName ("over")) {

			ColorFoundedFunc ();
        }

		jdtAniStateIndex = jdtAniState.fullPathHash;

	}

	/// <summary>
	/// justPlay true interrupts the current clip; false plays only when gameAS is idle. So the
	/// "shibai" miss sound, sent with false, does not cut off a "daojuchufa" hit sound.
	/// </summary>
	public void GameAudioPlay(string AudioName,bool justPlay){
		if (gameAS.isPlaying) {
			if (justPlay) {
				gameAS.Stop ();
				gameAS.clip = audioDict[AudioName];
				gameAS.Play ();
			}
		} else {
			gameAS.clip = audioDict[AudioName];
			gameAS.Play ();
		}
	}

	/// <summary>
	/// Wires the quit dialog: quit leaves for the level scene, cancel closes the dialog. Called
	/// once by whichever loader finishes or fails.
	/// </summary>
	public void SetBtnFunc(){
		quitBtn.GetComponent<Button> ().onClick.AddListener (quitBtnEneter);
		cancelBtn.GetComponent<Button> ().onClick.AddListener (cancelBtnEneter);
	}

    public void quitBtnEneter(){//游戏结束
        StartCoroutine(UnloadResources());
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

    public void ShowPurchasePage(){
        StartCoroutine(ShowPurchasePageIE());
    }

    /// <summary>
    /// Stores where the menu should return to (isGameOuted 2, button "toolkitBtn") and shows the
    /// loading image. It then waits one frame, unloads unused assets, waits another frame and loads
    /// scene 0.
    /// </summary>
    IEnumerator ShowPurchasePageIE(){
        PlayerPrefs.SetInt(isGameOutedStr,2);
        PlayerPrefs.SetString(gameOutedToSelectStr,"toolkitBtn");
        loadingImg.SetActive(true);

        yield return null;

        Resources.UnloadUnusedAssets ();

        yield return null;

        SceneManager.LoadScene(0);
    }
    /// <summary>
    /// Shows cameraLost_erweimaImg and moves UI focus to its first child.
    /// </summary>
    public void ShowErWeiMa(){
        cameraLost_erweimaImg.SetActive(true);
        EventSystem.current.SetSelectedGameObject(cameraLost_erweimaImg.transform.GetChild(0).gameObject);
    }

	/// <summary>
	/// Unloads the lesson bundle with false, which keeps instantiated objects, and drops the cached
	/// asset reference. It then frees unused assets, flags the return for the level scene and loads
	/// "LevelSG".
	/// </summary>
	IEnumerator UnloadResources(){

		if (resBundle != null && resBundle.assetBundle != null) {

			resBundle.assetBundle.Unload (false);
			yield return null;
		}


		resources = null;

		Resources.UnloadUnusedAssets ();

		yield return null;

        PlayerPrefs.SetString(isGameBackToLevelStr,"true");
		SceneManager.LoadScene("LevelSG");
    }

	/// <summary>
	/// Takes the component whose type name is GameObjMagSG (the last one, if several) and copies
	/// every public field whose name matches one here. ResDownLoadPath and ddGuideModelPath are
	/// copied only when their text is non-empty. It then starts one model loader and the UI loader.
	/// That component must be on this GameObject.
	/// </summary>
	void GetGameObjectFromManager ()
	{
		foreach (Component comp in GetComponents<Component>()) {
			if (comp.GetType ().Name == "GameObjMagSG") {
				gameObjectManagerComp = comp;
			}
		}
	
		foreach (FieldInfo gomField in gameObjectManagerComp.GetType().GetFields()) {
			foreach (FieldInfo myField in this.GetType().GetFields()) {
				if (gomField.Name == myField.Name) {
					if (gomField.Name == "ResDownLoadPath" || gomField.Name == "ddGuideModelPath") {
						if (gomField.GetValue (gameObjectManagerComp).ToString() != string.Empty) {
							myField.SetValue (this, gomField.GetValue (gameObjectManagerComp));
						}
					} else {
						myField.SetValue (this, gomField.GetValue (gameObjectManagerComp));
					}
				}
			}
		}

		// StartCoroutine runs LoadingModelFromAssetBundle up to its first yield immediately. So
		// aBURLJd is already parsed when LoadingGameUIPrefab reads it after its own first yield.
		if (!resourceDownload) {
			StartCoroutine (LoadingModelFromAssetBundle ());
		} else {
			StartCoroutine (LoadingModelFromResource ());
		}
        StartCoroutine(LoadingGameUIPrefab());

	}

    /// <summary>
    /// Loads the gameUI prefab and instantiates it inactive under quitImg's parent, at local
    /// position zero and scale one; GameControl.InitGameUI activates it later. In bundle mode, a
    /// load error waits for the lesson bundle request to finish and then leaves the scene.
    /// </summary>
    IEnumerator LoadingGameUIPrefab()
    {
        yield return null;

		if (!resourceDownload) {
	        string ResDownLoadPath = aBURLJd ["GAMESG"] ["GAMEUI"].ToString();
			if (abLocalDownload) {

				ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggameui";
			}
			// With version 1, a cached copy stored under that version is reused instead of
			// downloading again.
			WWW gameuiBundle = WWW.LoadFromCacheOrDownload (ResDownLoadPath, 1);
			yield return gameuiBundle;

			if (gameuiBundle.error != null) {

				Debug.Log ("gameuiBundle 加载 出错  !!!!!");
				while (!resBundle.isDone) yield return null;
				quitBtnEneter ();
				yield break;
			}
			AssetBundleRequest modelPrebReq = gameuiBundle.assetBundle.LoadAssetAsync ("gameUI", typeof(GameObject));
			yield return modelPrebReq;

			modelPreb = modelPrebReq.asset;
			gameUI = Instantiate (modelPreb) as GameObject;
            gameUI.SetActive(false);
			yield return null;

			modelPreb = null;
			gameUI.transform.parent = quitImg.transform.parent;
			gameUI.transform.localPosition = new Vector3 (0f,0f,0f);
			gameUI.transform.localScale = new Vector3 (1f,1f,1f);

			// Unload(false) frees the bundle but keeps the instantiated UI.
			gameuiBundle.assetBundle.Unload (false);
		} else {
			modelPreb = Resources.Load("SGGame/GameUI/gameUI",typeof(GameObject));
			gameUI = Instantiate (modelPreb) as GameObject;
            gameUI.SetActive(false);
			yield return null;

			modelPreb = null;
            gameUI.transform.parent = quitImg.transform.parent;

			gameUI.transform.localPosition = new Vector3 (0f,0f,0f);
			gameUI.transform.localScale = new Vector3 (1f,1f,1f);
		}
    }

	/// <summary>
	/// Resource-mode loader; with openedLessonNum 100, every path starts with "SGGame/100/". Each
	/// step yields a frame. The model goes under modelCamera, the background and SmallFish template
	/// stay inactive, and t1 and t3 fill slots 0 and 2. Six clips enter audioDict keyed by clip
	/// name, so a repeated name would make Add throw.
	/// </summary>
	IEnumerator LoadingModelFromResource()
	{

		modelPreb = Resources.Load ("SGGame/" + openedLessonNum + "/Model/BigFish", typeof(GameObject));
		model = Instantiate (modelPreb) as GameObject;
		yield return null;

		modelPreb = null;
		model.transform.parent = modelCamera.transform;
		model.transform.localPosition = new Vector3 (0f, -0.075f, 0.8f);
		model.transform.localEulerAngles = new Vector3 (0f, -180f, 0f);
		model.transform.localScale = new Vector3 (1f, 1f, 1f);

		modelPreb = Resources.Load ("SGGame/" + openedLessonNum + "/Model/BackGround", typeof(GameObject));
		background = Instantiate (modelPreb) as GameObject;
		background.SetActive (false);
		yield return null;

		modelPreb = null;
		background.transform.parent = modelCamera.transform;
		background.transform.localPosition = new Vector3 (0f, -1.4f, 18.63f);
		background.transform.localEulerAngles = new Vector3 (0f, 180f, 0f);
		background.transform.localScale = new Vector3 (20f, 20f, 1f);
		
		modelPreb = Resources.Load ("SGGame/" + openedLessonNum + "/Model/SmallFish", typeof(GameObject));
		chongzi = Instantiate (modelPreb) as GameObject;
		yield return null;
		
		modelPreb = null;
		chongzi.transform.parent = modelCamera.transform;
		// Kept inactive as the template that CreatChongziCtrl clones for every spawn.
		chongzi.SetActive (false);

		modelAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);

		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/t1", typeof(Texture2D));
		yield return null;
		targetImgTexture[0] = resources as Texture2D;
		resources = null;

        yield return null;

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/objImg", typeof(Sprite));
        yield return null;
        objSprite = resources as Sprite;
        resources = null;

		yield return null;
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/t3", typeof(Texture2D));
		yield return null;
		targetImgTexture[2] = resources as Texture2D;
		resources = null;
//----------------------------  如上为图片 


		yield return null;
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/zhichulai", typeof(AudioClip));
		yield return null;
		AudioClip audio1 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add(audio1.name,audio1);


		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/greatending", typeof(AudioClip));
		yield return null;
		AudioClip audio3 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add(audio3.name,audio3);

		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/daojuchufa", typeof(AudioClip));
		yield return null;
		AudioClip daojuchufa = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add(daojuchufa.name,daojuchufa);



		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/shibai", typeof(AudioClip));
		yield return null;
		AudioClip shibai = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add(shibai.name,shibai);
		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/bgm", typeof(AudioClip));
		yield return null;
		AudioClip audio6 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add(audio6.name,audio6);

		resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/try", typeof(AudioClip));
		yield return null;
		AudioClip audio7 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add(audio7.name,audio7);
		// Presets the bgm and zhichulai clips; Update later switches gameAS to "try" when the game
		// starts.
		bgmAS.clip = audioDict[audio6.name];
		gameAS.clip = audioDict[audio1.name];


		SetBtnFunc ();

		// From here Update may proceed, and targetPlane shows t1 as the on-screen guide.
		loadingOver = true;
		targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = targetImgTexture [0];
		loadingImg.SetActive (false);
	}

	
	/// <summary>
	/// Bundle-mode loader. It reads the URL under key "AB" + openedLessonNum ("AB100"), or the
	/// local sggame100ab file, and loads it through the cache. It then instantiates gjgj_1115 as
	/// the model, BackGround, and gjgj_x1 as the inactive spawn template. It loads the same images
	/// and six clips as the resource loader.
	/// </summary>
	IEnumerator LoadingModelFromAssetBundle()
	{
		if (aBURLJd == null) {
			aBURLJd = JsonMapper.ToObject (PlayerPrefs.GetString (ABJdOfStrStr));
		}
	
        print("openedLessonNum:  " + openedLessonNum);
        string ResDownLoadPath = aBURLJd ["GAMESG"] ["AB"+openedLessonNum].ToString();
		if (abLocalDownload) {

			ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggame"+openedLessonNum+"ab";
		}
		resBundle = WWW.LoadFromCacheOrDownload (ResDownLoadPath, 1);
		yield return resBundle;

		// On error it wires the quit dialog and hides the loading image, but loadingOver stays
		// false. Update then only handles input, and the player can still leave.
		if (resBundle.error != null) {

			Debug.Log ("ab 加载 出错  !!!!!   " + resBundle.error);
			SetBtnFunc ();
			loadingImg.SetActive (false);
			yield break;
		}

		if (resBundle.isDone) {
			AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync ("gjgj_1115", typeof(GameObject));
			yield return modelPrebReq;
			modelPreb = modelPrebReq.asset;
			model = Instantiate (modelPreb) as GameObject;
			yield return null;

			modelPreb = null;
			model.transform.parent = modelCamera.transform;
			model.transform.localPosition = new Vector3 (0f, -0.075f, 0.8f);
			model.transform.localEulerAngles = new Vector3 (0f, -180f, 0f);
			model.transform.localScale = new Vector3 (1f, 1f, 1f);

			modelPrebReq = resBundle.assetBundle.LoadAssetAsync ("BackGround", typeof(GameObject));
			yield return modelPrebReq;
			modelPreb = modelPrebReq.asset;
			background = Instantiate (modelPreb) as GameObject;
            background.SetActive (false);
			yield return null;

			modelPreb = null;
			background.transform.parent = modelCamera.transform;
			background.transform.localPosition = new Vector3 (0f, -0.08f, 0.77f);
			background.transform.localEulerAngles = new Vector3 (0f, -180f, 0f);
			background.transform.localScale = new Vector3 (1f, 1f, 1f);

			modelPrebReq = resBundle.assetBundle.LoadAssetAsync ("gjgj_x1", typeof(GameObject));
			yield return modelPrebReq;
			modelPreb = modelPrebReq.asset;
			chongzi = Instantiate (modelPreb) as GameObject;
			chongzi.SetActive (false);
			yield return null;

			modelPreb = null;
			modelAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);

			resources = resBundle.assetBundle.LoadAsset ("t1", typeof(Texture2D));
			yield return null;
			targetImgTexture[0] = resources as Texture2D;
			resources = null;

            yield return null;

            resources = resBundle.assetBundle.LoadAsset("objImg", typeof(Sprite));
            yield return null;
            objSprite = resources as Sprite;
            resources = null;


			yield return null;
			resources = resBundle.assetBundle.LoadAsset ("t3", typeof(Texture2D));
			yield return null;
			targetImgTexture[2] = resources as Texture2D;
			resources = null;


			yield return null;
			resources = resBundle.assetBundle.LoadAsset ("shibai", typeof(AudioClip));
			yield return null;
			AudioClip shibai = resources as AudioClip;
			resources = null;
			yield return null;
			audioDict.Add(shibai.name,shibai);

			resources = resBundle.assetBundle.LoadAsset ("daojuchufa", typeof(AudioClip));
			yield return null;
			AudioClip audiodaoju1 = resources as AudioClip;
			resources = null;
			yield return null;
			audioDict.Add(audiodaoju1.name,audiodaoju1);


			resources = resBundle.assetBundle.LoadAsset ("zhichulai", typeof(AudioClip));
			yield return null;
			AudioClip audio1 = resources as AudioClip;
            print("audio1: "+audio1);
			resources = null;
			yield return null;
			audioDict.Add(audio1.name,audio1);


			resources = resBundle.assetBundle.LoadAsset ("greatending", typeof(AudioClip));
			yield return null;
			AudioClip audio3 = resources as AudioClip;
			resources = null;
			yield return null;
			audioDict.Add(audio3.name,audio3);


			resources = resBundle.assetBundle.LoadAsset ("bgm", typeof(AudioClip));
			yield return null;
			AudioClip audio6 = resources as AudioClip;
			resources = null;
			yield return null;
			audioDict.Add(audio6.name,audio6);

			resources = resBundle.assetBundle.LoadAsset ("try", typeof(AudioClip));
			yield return null;
			AudioClip audio7 = resources as AudioClip;
			resources = null;
			yield return null;
			audioDict.Add(audio7.name,audio7);
			bgmAS.clip = audioDict[audio6.name];
			gameAS.clip = audioDict[audio1.name];


			SetBtnFunc ();

			loadingOver = true;
			targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = targetImgTexture [0];

			yield return null;

			loadingImg.SetActive (false);

			// Assets already loaded from the bundle stay usable after Unload(false).
			resBundle.assetBundle.Unload (false);

			print ("AB loadingOver");
		}
	}

	/// <summary>
	/// Called once from Update after the intro. Gongji makes the model player-controlled,
	/// CreatChongziCtrl on the background spawns targets, and GameControl on this object copies
	/// shared references and starts the UI.
	/// </summary>
	public void AddComponentToModel(){
		model.AddComponent<Gongji> ();
		background.AddComponent<CreatChongziCtrl> ();
		this.gameObject.AddComponent<GameControl> ();
	}
		
	IEnumerator StartGameCoroutine()
	{

		yield return new WaitForSeconds (Instance.gameAS.clip.length);
	}

		
	/// <summary>
	/// Player model: the Up and Down arrows move it while the game is not over. Start sets the
	/// static instance that Chongzi measures against, and shrinks and repositions the model.
	/// </summary>
	public class Gongji :MonoBehaviour{

		public static Gongji instance;
			
		void Start(){
			instance = this;
            if(GameObject.Find("Directional Light") != null){
                GameObject.Find("Directional Light").transform.localEulerAngles = new Vector3(0f,0f,0f);
            }

			gameObject.transform.localScale = new Vector3(0.6f,0.6f,0.6f);
			gameObject.transform.localPosition = new Vector3(-0.1f,0f,0.8f);
		
		}
			
		void Update(){

			if (GameControl.gameControl.isGameOver) {
				return;
			}

			// Limits are checked before each 0.005 step along the model's own up axis, so
			// localPosition.y can end up to one step past 0.05 or -0.12 before movement in that
			// direction stops.
			if (Input.GetKey (KeyCode.UpArrow)) {
				if (transform.localPosition.y < 0.05f) {
					transform.Translate (Vector3.up*0.01f/2);
				}
			} 


			if (Input.GetKey (KeyCode.DownArrow)) {
				if (transform.localPosition.y > -0.12f) {
					transform.Translate (Vector3.down*0.01f/2);
				}
			} 
		}

		private IEnumerator waitforfalse(GameObject go){
			yield return new WaitForSeconds (0.4f);
			go.transform.parent.transform.parent.gameObject.SetActive (false);
			Destroy (go.transform.parent.transform.parent.gameObject);
			ScoreMananger.Instance.addPoint ();
		}
	}

	/// <summary>
	/// Spawns a clone of the manager's chongzi template every 3 s, under the background's parent.
	/// The lane is picked with Random.Range(0,2), which returns 0 or 1 for the lower or upper lane.
	/// Spawning stops once the game is over.
	/// </summary>
	public class CreatChongziCtrl : MonoBehaviour{

		float timer;

		void Start () {
		
		}

		void FixedUpdate () {
			if (GameControl.gameControl.isGameOver) {
				return;
			}

			// Inside FixedUpdate, Time.deltaTime returns the fixed timestep, so the timer counts
			// physics time.
			timer += Time.deltaTime;

			if (timer > 3f) {
				GameObject chongziGo = Instantiate( SGGameManager001.Instance.chongzi );
				chongziGo.SetActive (true);
				chongziGo.transform.parent = transform.parent ;
				chongziGo.transform.localEulerAngles = new Vector3 (0f, 180f, 0f);
				chongziGo.transform.localScale = new Vector3 (0.6f,0.6f,0.6f);
				switch(UnityEngine.Random.Range(0,2)){
				case 0:
					chongziGo.transform.localPosition = new Vector3 (0.35f,-0.09f,0.6f);
					break;
				case 1:
					chongziGo.transform.localPosition = new Vector3 (0.35f,0.05f,0.6f);
					break;
				}
					
				chongziGo.AddComponent<Chongzi> ();

				timer = 0;
			}
		}
	}

	/// <summary>
	/// Moving target: each fixed step moves it along its own x axis. With the 180 degree yaw set by
	/// the spawner, this lowers its x in the parent's space, toward the player at x = -0.1. Coming
	/// within 0.06 of the player scores once. Passing x = -0.12 unsaved costs one point once.
	/// Beyond -0.4 it is destroyed, and it also destroys itself when the game ends.
	/// </summary>
	public class Chongzi : MonoBehaviour {

		bool saved;
		bool outed;

		void FixedUpdate () {
			if (GameControl.gameControl.isGameOver) {
				Destroy (gameObject);
				return;
			}

			transform.Translate (Time.deltaTime/10.6f, 0f, 0f);

			// Vector2.Distance keeps only x and y, so the z gap between targets at 0.6 and the
			// player at 0.8 does not count.
			if (Vector2.Distance (transform.localPosition, Gongji.instance.transform.localPosition) < 0.06f && !saved) {
				Gongji.instance.gameObject.GetComponent<Animator> ().SetTrigger("hit");
				gameObject.GetComponent<Animator> ().SetTrigger ("saved");
				Instance.GameAudioPlay ("daojuchufa", true);
				ScoreMananger.Instance.addPoint ();
				saved = true;
			}

			// A saved target never triggers the miss, and outed limits the penalty to one.
			if (transform.localPosition.x <  -0.12f && !saved && !outed) {
				outed = true;
				gameObject.GetComponent<Animator> ().SetTrigger ("catched");
				Instance.GameAudioPlay ("shibai", false);
				ScoreMananger.Instance.subPoint ();
			}

			if (transform.localPosition.x < -0.4f ) {

				Destroy (gameObject);
			}
		}
	}

	/// <summary>
	/// Score and timer UI, added to gameUI by GameControl.InitGameUI while gameUI is inactive.
	/// Awake and OnEnable therefore run only on activation, after gameManager has been set, and
	/// SetValue depends on it.
	/// </summary>
	public class ScoreMananger : MonoBehaviour{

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
		bool greatEnding;

		void Awake(){

			// SetValue must come before the listener lines, which use the GameObjects it finds by
			// name.
			Instance = this;
			SetValue ();
			win_quite.GetComponent<Button> ().onClick.AddListener (QuitBtnEnter);
			win_again.GetComponent<Button> ().onClick.AddListener (AgainBtnEnter);
			isGameStart = true;
		}

		/// <summary>
		/// Each activation resets the score to 0 and restarts the 60-second countdown.
		/// </summary>
		void OnEnable(){

			point = 0;
			pointText.GetComponent<Text> ().text = point.ToString ();
            scoreText.GetComponent<Text> ().text = point.ToString ();
			StartGame ();
		}
		public void StartGame(){
			timeSlider.GetComponent<Slider> ().minValue = 0;
			timeSlider.GetComponent<Slider> ().maxValue = 60;
			timeSlider.GetComponent<Slider> ().value = 60;

			winImg.SetActive (false);


			StartCoroutine (CountDownTime ());
		}
		/// <summary>
		/// Subtracts 0.1 every 0.1 s while isGameStart is set, so the 60 s bar takes about 600
		/// steps. At the end, 10 or more points send GreatEnding and wait 5 s before GameOver.
		/// GameControl receives both through SendMessage.
		/// </summary>
		IEnumerator CountDownTime() {

			while (timeSlider.GetComponent<Slider> ().value > 0) {
				yield return new WaitForSeconds(0.1f);
				
				if(isGameStart){
					timeSlider.GetComponent<Slider> ().value -= 0.1f;
				}
			}
			yield return null;

			if (point >= 10) {
				greatEnding = true;
			}
			if (greatEnding) {
				gameManager.SendMessage("GreatEnding");

				yield return new WaitForSeconds (5f);

			}

			GameOver ();
		}
		/// <summary>
		/// Focus goes to win_again, so a confirm key restarts the scene.
		/// </summary>
		public void GameOver(){
			gameManager.SendMessage("GameOver");
			winImg.SetActive (true);

			showStar ();

            EventSystem.current.SetSelectedGameObject(win_again);

		}

		public void addPoint(){
			
			point++;
			pointText.GetComponent<Text> ().text = point.ToString ();
			scoreText.GetComponent<Text> ().text = point.ToString ();


		}

		/// <summary>
		/// The score never goes below 0; a miss at 0 changes nothing.
		/// </summary>
		public void subPoint(){
			if (point > 0) {
				point--;
				pointText.GetComponent<Text> ().text = point.ToString ();
                scoreText.GetComponent<Text> ().text = point.ToString ();
			}


		}

		/// <summary>
		/// Stars from points: 0 gives 0, 1–4 gives 1, 5–9 gives 2, 10–14 gives 3, 15–19 gives 4,
		/// and anything else gives 5.
		/// </summary>
		public void showStar(){
			
			print ("point: "+point);
			if (point == 0) {
				StartCoroutine (SetStar (0));
			} else if (point > 0 && point < 5) {
				StartCoroutine (SetStar (1));
			} else if (point >= 5 && point < 10) {
				StartCoroutine (SetStar (2));
			} else if (point >= 10 && point < 15) {
				StartCoroutine (SetStar (3));
			} else if (point >= 15 && point < 20) {
				StartCoroutine (SetStar (4));
			} else{
				StartCoroutine (SetStar (5));
			}
		}

		/// <summary>
		/// Reloading the active scene restarts the whole lesson, loading included.
		/// </summary>
		void AgainBtnEnter(){
			SceneManager.LoadScene (SceneManager.GetActiveScene().name);
		}

		void QuitBtnEnter(){
			gameManager.SendMessage ("quitBtnEneter");
		}

		/// <summary>
		/// Hides every child of score, then shows the first level children one per second; score
		/// needs at least level children.
		/// </summary>
		IEnumerator SetStar(int level){
			
			for (int ii = 0; ii < score.transform.childCount; ii++) {
				score.transform.GetChild (ii).gameObject.SetActive (false);
			}

			for (int i = 0; i < level; i++) {
				yield return new WaitForSeconds (1f);
				score.transform.GetChild (i).gameObject.SetActive (true);
			}
		}

		/// <summary>
		/// Fills each public GameObject field from a descendant, inactive ones included, named
		/// exactly like the field or with "(Clone)" appended; later matches overwrite earlier ones.
		/// It then takes objSprite from the manager and quitImg from GameControl.
		/// </summary>
		void SetValue(){

			Transform[] gos = gameObject.GetComponentsInChildren<Transform> (true);

			for (int i = 0; i < gos.Length; i++) {
				foreach (FieldInfo field in GetType().GetFields()) {
					if (field.FieldType == gos [i].gameObject.GetType ()) {
						if (gos [i].name == field.Name
							|| gos [i].name == field.Name + "(Clone)") {

							field.SetValue (this, gos [i].gameObject);
						}
					}
				}
			}
            objSprite = gameManager.GetComponent<SGGameManager001>().objSprite;

            objectImg.GetComponent<Image>().sprite = objSprite;
            objImg.GetComponent<Image>().sprite = objSprite;


			quitImg = gameManager.GetComponent<GameControl> ().quitImg;
		}

	}

    /// <summary>
    /// Game-phase controller added beside SGGameManager001. Start sets the static gameControl that
    /// Gongji, the spawner and the targets poll for isGameOver. It copies same-named public fields
    /// from the manager, then activates the UI with a ScoreMananger attached.
    /// </summary>
    public class GameControl : MonoBehaviour{

        public static GameControl gameControl;

		public Mat rgbaMat;
        CascadeClassifier cascade;
        MatOfRect faces;
        OpenCVForUnity.Rect[] faceRects;

		Texture2D texture;
		Color32[] colors;
		Color32[] faceColors;
        Point center = new Point(.5, .5);

        public GameObject modelCamera;
        public GameObject model;
		public Material faceMaterial;
		public GameObject faceCube;

		public GameObject gameUI;
		public GameObject quitImg;
        public ScoreMananger scoreMananger;

		public Dictionary<string,AudioClip> audioDict;
        public Sprite objSprite;
        public AudioSource gameAS;

        Vector3 modelPos;
        AnimatorStateInfo gameAniState;
        int tempAniStateInt;

        float rgTime;

		Component SGGameManager;

        bool inited;
        bool isModelMoving;
		public bool isGameOver;

        int tempDirect;
        void Start () {

            gameControl = this;

			GetGameObjectFromManager ();
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
            rgbaMat = new Mat();
            rgTime = 0;
            StartCoroutine(InitGameUI());
        }
        void Update () {
			if (!inited) {
				return;
			}
        }

        /// <summary>
        /// Reached by SendMessage from ScoreMananger when the score is at least 10. It ends play,
        /// restores the model's position and scale, and plays the "shengli" trigger and the
        /// "greatending" clip.
        /// </summary>
        void GreatEnding(){
			print ("GreatEnding!!!!!!!");
			isGameOver = true;
			model.transform.localPosition = new Vector3(0f,-0.09f,0.8f);
			model.transform.localScale = new Vector3(1f,1f,1f);
			model.GetComponent<Animator> ().SetTrigger ("shengli");

			gameAS.clip = audioDict ["greatending"];
			gameAS.Play ();
        }
		/// <summary>
		/// Reached by SendMessage after the countdown, and after the 5 s wait on a great ending;
		/// hides the quit dialog and the model.
		/// </summary>
		void GameOver(){

			isGameOver = true;
			print ("GameOver!!!!!!!!");


			quitImg.SetActive (false);
			model.SetActive (false);

		}

        /// <summary>
        /// gameManager is set before SetActive(true), so ScoreMananger.Awake can already read it.
        /// </summary>
        IEnumerator InitGameUI(){
            yield return null;
            scoreMananger = gameUI.AddComponent<ScoreMananger>();
			scoreMananger.gameManager = this.gameObject;
			gameUI.SetActive (true);

        }
			
        void AniamtorCheck(){
            gameAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo(0);

			if (tempAniStateInt == gameAniState.fullPathHash) {
				return;
			}

			if(gameAniState.IsName ("chenggong"))
            {
            }

			tempAniStateInt = gameAniState.fullPathHash;

        }

        /// <summary>
        /// Trace: from 0, the first call returns a random value between 0 and 1.5. Any returned
        /// value of 1.2 or more makes the next call return 4. After a 4 a new value is drawn and
        /// the same rule applies, so 4 can repeat.
        /// </summary>
        public float GetInitTime(){

			if (rgTime == 4) {
				rgTime = UnityEngine.Random.Range (0, 1.5f);
			}
			
            if(rgTime>=1.2f){
                rgTime =4f;
            }else{
                rgTime = UnityEngine.Random.Range(0,1.5f);
            }
            print("rgTime:  "+rgTime);
            return rgTime;
        }

        /// <summary>
        /// Same reflection copy as the manager's, taking the component whose type name contains
        /// SGGameManager. Reference-typed fields such as the audio dictionary end up shared, not
        /// duplicated.
        /// </summary>
        void GetGameObjectFromManager ()
        {
            foreach (Component comp in GetComponents<Component>()) {
                if (comp.GetType ().Name.Contains ("SGGameManager")) {
                    SGGameManager = comp;
                }
            }

            foreach (FieldInfo gomField in SGGameManager.GetType().GetFields()) {
                foreach (FieldInfo myField in this.GetType().GetFields()) {
                    if (gomField.Name == myField.Name) {
                        if (gomField.Name == "ResDownLoadPath" || gomField.Name == "ddGuideModelPath") {
                            if (gomField.GetValue (SGGameManager).ToString() != string.Empty) {
                                myField.SetValue (this, gomField.GetValue (SGGameManager));
                            }
                        } else {
                            myField.SetValue (this, gomField.GetValue (SGGameManager));
                        }
                    }
                }
            }
        }


    }

    /// <summary>
    /// Phone camera server on TCP port myProt (8885), all interfaces. It keeps a single client
    /// under key 0 and reads frames made of a 4-byte length, a 4-byte type and a payload. Type 0
    /// payloads are images decoded into texture; type 1 payloads are text commands. While no client
    /// is ready, the SvrBroadcast child announces the address.
    /// </summary>
    public class ServerForCamera : MonoBehaviour {
        private Socket serverSocket;
        private Socket serverRevSocket;
        public GameObject serverBroadcast;

        private byte[] result;
        public int maxSize = 1024;
        public int myProt = 8885;
        private int nclientId = 0;

        public List<byte> que = new List<byte>();
        private Dictionary<int, Socket> clients = new Dictionary<int, Socket>();
        public float ctime;
        public float sendingInterval;
        public UnityEngine.UI.RawImage rimg;

        private bool needSend;
        public bool needShowShutterBtn = false;

        public bool realTimeSending = false;
        public UnityEngine.UI.InputField inputSendingInterval;
        public string host = "0.0.0.0";
        /// <summary>
        /// Watchdog counter; -200 is the reset value, and the link is dropped once it passes 100.
        /// </summary>
        private int time1 = -200;

        public GameObject targetPlane;
        public GameObject GameManager;
        private Texture2D newTexture;
		public Texture2D texture;
		bool _init;
        /// <summary>
        /// Set in the first Update after Accept, which runs on a thread-pool thread, has raised
        /// firstClientConnected.
        /// </summary>
        public bool clientConnected;
        bool firstClientConnected;
        bool clientLost;
        private bool getTexture;
        int checkingTime;

        void Awake()
        {
            serverBroadcast = new GameObject("broadcast");
            serverBroadcast.transform.parent = gameObject.transform;
            serverBroadcast.AddComponent<SvrBroadcast>();

            // Looked up by name; SendTargetImg reads this object's texture.
            targetPlane = GameObject.Find("targetPlane");
        }

        void Start()
        {
            initServer();
        }
        public void initServer()
        {
            serverBroadcast.SetActive(true);

			// Placeholder until the first image frame; LoadImage then resizes it to the decoded
			// image.
			texture = new Texture2D (1,1);
			result = new byte[maxSize];

			IPAddress ip = IPAddress.Parse (host);
			serverSocket = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			serverSocket.Bind (new IPEndPoint (ip, myProt));
			// Listen backlog of 10; after each accept, a new one is only started through
			// ServerReAccept.
			serverSocket.Listen (10);

			serverSocket.BeginAccept (Accept, serverSocket);
			Debug.Log(string.Format("启动监听{0}成功",serverSocket.LocalEndPoint.ToString()));
        }

        // Update is called once per frame
        void Update()
        {
            // Hands the connection from the accept thread to the main thread: sends "ServerAccept"
            // to the client and starts processing messages.
            if (firstClientConnected)
            {
                firstClientConnected = false;
                sendAllClient(Encoding.Default.GetBytes("ServerAccept"),1);
                clientConnected = true;
            }

            if (clientConnected)
            {
                checkingTime++;
                tryRecv();
                // Drains every complete frame queued this frame. When none remain and a texture
                // stream is expected, the watchdog counts. From -200, 301 message-free frames
                // bring time1 to 101, about 5 s at 60 fps, and the socket is closed. Any image
                // frame resets the count.
                while (true)
                {
                    Msg msg = tryGetMsg();
                    if (msg == null)
                    {
                        if (getTexture && !clientLost)
                        {
                            time1++;
                            print("time1:   " + time1);
                            if (time1 > 100)
                            {
                                print("disconnect!!!!   " + time1);
                                clientLost = true;
                                time1 = -200;
                                CloseSocket();
                            }
                        }
                        break;
                    }

                    if (msg.types == 0)
                    {
                        time1 = -200;
                        texture.LoadImage(msg.data);
                    }
                    else if (msg.types == 1)
                    {
                        string codeStr = System.Text.Encoding.Default.GetString(msg.data);
                        print(System.Text.Encoding.Default.GetString(msg.data));

                        switch (codeStr)
                        {
                            // Handled only while the broadcast object is active. It stops
                            // announcing, answers "ServerReady", asks for the texture stream and
                            // sets the shutter button.
                            case "ClientReady":
                                if (serverBroadcast.activeSelf)
                                {
                                    serverBroadcast.SendMessage("StopBroadcast");
                                    serverBroadcast.SetActive(false);
                                    sendAllClient(Encoding.Default.GetBytes("ServerReady"), 1);
                                    clientLost = false;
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

                            // Client-initiated close: drop the socket and key 0, resume
                            // broadcasting, and wait for the next client.
                            case "clientClosed":

                                print("clientClosed!!!!");
                                serverRevSocket.Close();
                                clients.Remove(0);
                                clientConnected = false;
                                serverBroadcast.SetActive(true);
                                ServerReAccept();
                                break;

                            case "ClientPause":
                                print("ClientPause!!!! " );
                                CloseSocket();
                                clientLost = true;
                                time1 = -200;

                                break;

                            default:
                                break;
                        }
                    }else{
                        print("error!!!!!");
                    }
                }
            }
            if (_init)
            {
            }

        }

        /// <summary>
        /// Sends the texture currently on targetPlane to the client as a PNG in a type 0 frame.
        /// </summary>
        public void SendTargetImg()
        {
            Texture2D tempImgTexture = targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
            print(tempImgTexture.format);

            sendAllClient(tempImgTexture.EncodeToPNG(), 0);
        }

        public void GetTextureFromClient()
        {
            getTexture = true;
            sendAllClient(Encoding.Default.GetBytes("get texture"), 1);
        }

        public void ShowShutterBtn(bool needShowShutterBtn)
        {
            if (needShowShutterBtn)
            {
                sendAllClient(Encoding.Default.GetBytes("show shutter button"), 1);
            }
            else
            {
                sendAllClient(Encoding.Default.GetBytes("hide shutter button"), 1);
            }
        }

        public void StopGetTextureFromClient()
        {
            getTexture = false;

            sendAllClient(Encoding.Default.GetBytes("stop get texture"), 1);

        }

        /// <summary>
        /// Called by ColorFoundedFunc: ends the stream request and tells the client scanning is
        /// done.
        /// </summary>
        public void ScanOver()
        {
            getTexture = false;

            sendAllClient(Encoding.Default.GetBytes("scan over"), 1);

        }

        void OnGUI()
        {
        }

        /// <summary>
        /// Runs on a thread-pool thread. A closed listener makes EndAccept throw
        /// ObjectDisposedException, which ends the accept chain quietly. clients.Add(0) throws if
        /// key 0 is still present, so each disconnect path shown removes it before ServerReAccept.
        /// </summary>
        void Accept(IAsyncResult iar)
        {
            Socket socket = (Socket)iar.AsyncState;
            Socket myClientSocket;
            try { myClientSocket = socket.EndAccept(iar); } catch (ObjectDisposedException) { return; }

            if (myClientSocket != null)
            {
                lock (clients)
                {
                    clients.Add(0, myClientSocket);
                }
                Debug.Log("a new client is come.");
                firstClientConnected = true;

                serverRevSocket = clients[0];
            }
        }

        public void ServerReAccept()
        {
            serverSocket.BeginAccept(Accept, serverSocket);
        }

        
        public void CheckClienStillOn(string str)
        {
            sendAllClient(Encoding.Default.GetBytes(str),1);
        }
        
        /// <summary>
        /// Moves all currently available bytes into que, at most maxSize per Receive; a receive
        /// error drops the client.
        /// </summary>
        void tryRecv()
        {
            while (serverRevSocket.Available > 0)
            {
                try
                {
                    var readCount = serverRevSocket.Receive(result);
                    for (int i = 0; i < readCount; i++)
                    {
                        que.Add(result[i]);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    clientLost = true;
                    time1 = -200;
                    CloseSocket();

                    break;
                }
            }
        }

        /// <summary>
        /// Parses one frame from the front of que, reading integers in the machine's byte order.
        /// Example: an 11-byte type 1 command arrives as 19 bytes; once que holds all 19, the frame
        /// is removed and returned. A length below 0 or above 16,777,216 drops the connection. A
        /// partial frame returns null and waits for more bytes.
        /// </summary>
        public Msg tryGetMsg()
        {
            if (que.Count > 8)
            {
                byte[] lenBytes = que.GetRange(0, 4).ToArray();
                int packLen = BitConverter.ToInt32(lenBytes, 0);

                byte[] typeBytes = que.GetRange(4, 4).ToArray();
                int packId = BitConverter.ToInt32(typeBytes, 0);
                if (packLen < 0 || packLen > 16 * 1024 * 1024)
                {
                    CloseSocket();
                    return null;
                }
                if (que.Count >= 8 + packLen)
                {
                    Msg msg = new Msg();
                    msg.len = packLen;
                    msg.types = packId;
                    msg.data = que.GetRange(8, packLen).ToArray();

                    que.RemoveRange(0, 8 + packLen);
                    return msg;
                }
            }
            return null;
        }

        /// <summary>
        /// Both overloads loop over a copy of clients, so a failed send that calls CloseSocket and
        /// removes key 0 does not break the loop.
        /// </summary>
        public void sendAllClient(string msg, int bytesType)
        {
            foreach (var client in new Dictionary<int, Socket>(clients))
            {
                sendMsg(client.Key, Encoding.ASCII.GetBytes(msg), bytesType);
            }
        }
        public void sendAllClient(byte[] msg, int bytesType)
        {
            foreach (var client in new Dictionary<int, Socket>(clients))
            {
                sendMsg(client.Key, msg, bytesType);
            }
        }

        /// <summary>
        /// Sends the length and the type, each as a 4-byte BitConverter integer, then the payload,
        /// in three Send calls. On failure the client is dropped only if the socket reports it is
        /// no longer connected.
        /// </summary>
        void sendMsg(int cid, byte[] bs, int bytesType)
        {
            var client = clients[cid];
            print("myClientSocket.Connected:  " + client.Connected+ " ,  Available: "+ client.Available);
			try {
				client.Send (BitConverter.GetBytes (bs.Length));
				client.Send (BitConverter.GetBytes (bytesType));
				client.Send (bs);
			} catch (Exception ex) {
                Debug.LogException(ex);

                if (!client.Connected)
                {
                    clientLost = true;
                    CloseSocket();
                    time1 = -200;

                }
			}


        }

        public void removeClient(int cid)
        {
            lock (clients)
            {
                clients.Remove(cid);
            }
        }

        /// <summary>
        /// Shared disconnect path: shuts down and closes the client and forgets key 0. It
        /// reactivates broadcasting, which reruns SvrBroadcast.OnEnable, and starts a new accept.
        /// It also clears que so leftover bytes are not parsed as the next client's frames.
        /// </summary>
        public void CloseSocket()
        {
            print("CloseSocket!!!");
            if (serverRevSocket == null)
            {
                return;
            }
            try
            {
                serverRevSocket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            serverRevSocket.Close();

            clients.Remove(0);
            clientConnected = false;
            serverBroadcast.SetActive(true);
            ServerReAccept();

            if (que.Count != 0)
            {
                que.Clear();

            }
        }

        /// <summary>
        /// Pausing drops the client. On resume, a connection that was accepted but not yet handed
        /// to Update is closed and a new accept begins.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                CloseSocket();

            }
            else
            {
                if (firstClientConnected)
                {
                    firstClientConnected = false;

                    serverRevSocket.Close();

                    clients.Remove(0);
                    clientConnected = false;
                    serverBroadcast.SetActive(true);
                    ServerReAccept();
                }

            }

        }



        /// <summary>
        /// Closing the listener ends any pending BeginAccept through the ObjectDisposedException
        /// path in Accept.
        /// </summary>
        void OnDestroy()
        {
            print("OnDestroy!!!!!!!!!!");
            serverSocket.Close();
            if (serverRevSocket != null)
            {
                try
                {
                    serverRevSocket.Shutdown(SocketShutdown.Both);
                }
                catch
                {

                }
                serverRevSocket.Close();
            }

        }
    }

	/// <summary>
	/// Holder for one parsed frame; len equals the length of data.
	/// </summary>
	public class Msg
    {
        public int len;
        public int types;
        public byte[] data;
        public Msg()
        {
            len = 0;
            types = 0;
            data = null;
        }
    }

    public class SvrBroadcast : MonoBehaviour
    {
		static Socket sock = null;
		static IPEndPoint iep1 = null;
		static byte[] data = null;
		Thread thread1;
        Socket serverSocket;
        public string host = "0.0.0.0";
		bool startBroadcast;

		void OnEnable()
		{
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);
            
			string hostName = Dns.GetHostName();
			IPAddress[] IpList = Dns.GetHostAddresses(hostName);
			string ipAddress = string.Empty;
			for (int i = 0; i < IpList.Length; i++)
			{
                if(IpList[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(IpList[i])){
					print(IpList[i].ToString());
					ipAddress = IpList[i].ToString();
					break;
                }
			}

			// With no usable IPv4 address, nothing is sent and no thread starts.
			if (ipAddress==string.Empty)
			{
				return;
			}
            
            string deviceModelStr = SystemInfo.deviceModel;

			// Payload: the address, the literal "*DeviceName:*", then SystemInfo.deviceModel.
			data = Encoding.Default.GetBytes(ipAddress + "*DeviceName:*" + deviceModelStr);
			sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
			sock.SendTo(data, iep1);

			startBroadcast = true;
			thread1 = new Thread(BroadcastMessage);
			thread1.Start();


		}

        void BroadcastMessage(){
            while(startBroadcast){
                sock.SendTo(data, iep1);
                Thread.Sleep(2000);
                print("send!!!!!!");
            }
        }

		/// <summary>
		/// Called through SendMessage by ServerForCamera when the client is ready. It clears the
		/// loop flag and closes the socket; the object is deactivated right after, so OnDisable
		/// runs as well.
		/// </summary>
		void StopBroadcast(){
			startBroadcast = false;
			sock.Close();
			print("StopBroadcast!!!!!!");
		}

		void Update()
		{
		}

		void OnApplicationPause(bool pauseStatus){
		}

		/// <summary>
		/// Runs on each deactivation, including right after StopBroadcast. A thread still running
		/// or sleeping is aborted, and the socket is closed.
		/// </summary>
		void OnDisable()
		{
			if (thread1 != null && thread1.IsAlive)
			{
				thread1.Abort();
				sock.Close();
				print("OnDisable!!!!!!");
			}
		}
    }
}
