/*
 * Runs a camera-driven catch game for lesson 9. Models, textures and audio are loaded either from
 * an asset bundle or from Resources, and nothing else in Update runs until loadingOver is set.
 * Each frame is taken from a local webcam or from a phone streaming over TCP, mirrored, and
 * searched for a yellow object inside a masked target area. A stable detection drives the jdt
 * animator. When that animator reaches "over", the model and effects appear, and entering the
 * model's "tanshuzi" state attaches the gameplay components. The nested classes share state
 * through static Instance fields: WatchControl moves the model and picks the target texture,
 * NumberBorn spawns falling items that NumberControl scores, ScoreMananger runs a 60-second timer,
 * and ServerForCamera with SvrBroadcast handle the phone link.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using OpenCVForUnity;
using OpenCVForUnitySample;
using System;
using System.Linq;
using System.Reflection;
using LitJson;

using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;

public class SGGameManager9 : MonoBehaviour {
    /// <summary>
    /// Set in Awake. WatchControl, NumberControl and NumberBorn reach textures, model, Number,
    /// texture_name and GameAudioPlay through this field, so the scene should hold one manager.
    /// </summary>
    public static SGGameManager9 Instance;
    public WebCamTextureToMatSample quadQTMat;
    /// <summary>
    /// Working frame for each Update. It is copied from the phone texture or the webcam mat and
    /// then mirrored in place before detection.
    /// </summary>
    public Mat rgbMat;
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

    /// <summary>
    /// Created by initServerCamera only when the local camera path is not used; stays null
    /// otherwise, and Update checks it before use.
    /// </summary>
    public ServerForCamera camServer;
    public GameObject serverForCameraObj;
	public GameObject broadCastObj;
    public bool openCamServer;

    public GameObject model;
    public GameObject Number;
    public string texture_name;
    public GameObject Born;
    public GameObject Background;
    public GameObject loadingImg;
    public GameObject cameraLostImg;
    public GameObject gameUI;
    public GameObject effect1;
    public GameObject effect2;
    public GameObject effect3;
    public GameObject effect4;

    /// <summary>
    /// Twelve slots filled in order from shoub_s1 to shoub_s12. WatchControl picks one at random,
    /// and NumberBorn indexes it by the number parsed from that texture's name minus one.
    /// </summary>
    public Texture[] textures = new Texture[12];
    public Dictionary<string, AudioClip> audioDict;
    public Material faceMaterial;
    /// <summary>
    /// The loaders fill only slot 0, which is shown on targetPlane, and slot 2, whose alpha becomes
    /// the detection mask in SetTargetRect.
    /// </summary>
    public Texture2D[] targetImgTexture;
    public Texture2D[] huaTexture;
    public List<GameObject> Num_List = new List<GameObject>();
    private WWW resBundle;
    private UnityEngine.Object resources;
    private UnityEngine.Object modelPreb;
    private int openedLessonNum;
    private int openedLevelNum;
    /// <summary>
    /// PlayerPrefs key holding the JSON of bundle URLs; it is read when aBURLJd was not copied in
    /// from the manager component.
    /// </summary>
    private string ABJdOfStrStr = "ABJdOfStr";
    private string openedLessonNumStr = "OpenedLessonNum";
    /// <summary>
    /// PlayerPrefs key whose value must be exactly "true" for the local webcam to be used; any
    /// other value routes frames through the phone server.
    /// </summary>
    private string MelriTraCameraCheckStr = "IsMelritraCameraFound";
    private string isGameBackToLevelStr = "IsGameBackToLevel";
    private Component gameObjectManagerComp;
    private Texture2D texture;
    private Texture2D previewTexture;
    private Color32[] colors;
    /// <summary>
    /// Single-channel 160x90 mask from SetTargetRect: 255 where t3 is nearly transparent, 0
    /// elsewhere. ColorTrack and DetectColor both use it as a copy mask.
    /// </summary>
    private Mat targetMat;
    /// <summary>
    /// Set by ColorFoundedFunc; once true, Update stops running the yellow detection.
    /// </summary>
    private bool foundedTagetColor;
    /// <summary>
    /// Set at the end of either loader after every asset is in place; Update does nothing but input
    /// handling until then.
    /// </summary>
    private bool loadingOver;
    /// <summary>
    /// One-shot latch so the gameplay start block in Update runs a single time.
    /// </summary>
    private bool setGameControl;
    /// <summary>
    /// Set only by modelAnimationContorl when the model enters "tanshuzi"; Update uses it to start
    /// gameplay.
    /// </summary>
    private bool faceDetect;
    private CascadeClassifier cascade;
    private MatOfRect faces;
    private OpenCVForUnity.Rect[] faceRects;

    private float faceFoundTime;
    /// <summary>
    /// Last seen fullPathHash for the model and jdt animators, so each state-entry check fires once
    /// per transition rather than every frame; both start at 1.
    /// </summary>
    private int modelAniStateIndex = 1;
    private int jdtAniStateIndex = 1;
    private AnimatorStateInfo modelAniState;
    private AnimatorStateInfo jdtAniState;
    /// <summary>
    /// Debounce accumulator for the yellow detection, in seconds; see the trace in Update.
    /// </summary>
    private float foundedTime;
    /// <summary>
    /// Bundle URL table read as ["GAMESG"]["AB9"] for the lesson bundle and ["GAMESG"]["GAMEUI"]
    /// for the UI bundle.
    /// </summary>
    public LitJson.JsonData aBURLJd = null;
    public bool abLocalDownload = false;
    public bool resourceDownload = false;
    public AudioSource gameAS;
    public Sprite objSprite;

    public Material hua1Material;
    public Material hua2Material;

    void Awake() {
        // -1 is Unity's SleepTimeout.NeverSleep value, which keeps the screen on during camera
        // play.
        Screen.sleepTimeout = -1;
        Instance = this;
    }

    // Use this for initialization
    void Start() {
        // These are allocated before GetGameObjectFromManager starts the loader coroutines that
        // write into them. The reflection copy there may still replace any of these public fields
        // with same-named values from the manager component.
        targetImgTexture = new Texture2D[10];
        huaTexture = new Texture2D[4];
        audioDict = new Dictionary<string, AudioClip>();
        // Lesson number used in every Resources path, for example "SGGame/9/Model/Watch", and in
        // the bundle key "AB9".
        openedLessonNum = 9;
        GetGameObjectFromManager();

        // gameAS must exist before the loaders assign its clip at the end of loading.
        gameAS = modelCamera.GetComponent<AudioSource>();
        cascade = new CascadeClassifier();
        cascade.load(Utils.getFilePath("lbpcascade_frontalface.xml", false));
        rgbMat = new Mat();

        if (cascade.empty()) {
            Debug.LogError("cascade file is not loaded.Please copy from “OpenCVForUnity/StreamingAssets/” to “Assets/StreamingAssets/” folder. ");
        }

        // The local webcam is used only when a device exists and the flag string is exactly
        // "true"; otherwise the phone server is started and the camera-lost notice applies.
        if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(MelriTraCameraCheckStr) != "true") {
			initServerCamera();
            print("camera not found !!!");
        } else {
            // Added at runtime so its rgbaMat can be read each frame in Update.
            quadQTMat = Quad.AddComponent<WebCamTextureToMatSample>();
			print("camera found !!!");
        }

        // Reset to unmirrored; Update flips it to (-1, 1) when the first phone frame arrives.
        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1, 1);
    }

    void Update() {
        // Runs before the loading guard so keys work during loading; InputDetect ignores Escape
        // while loadingImg is showing.
        InputDetect();
        if (!loadingOver) {
            return;
        }

        // Starts gameplay once. The "try" and bgm clips must already be in audioDict under their
        // clip names, or the lookup throws KeyNotFoundException.
        if (!setGameControl && faceDetect) {
            setGameControl = true;
            gameAS.clip = audioDict["try"];
            gameAS.Play();
            bgmAS.loop = true;
            bgmAS.Play();
            AddComponentToModel();
        }
        // quadQTMat.rgbaMat 取到就代表收到图像了。

        if ((quadQTMat != null && quadQTMat.rgbaMat != null) || (camServer != null && camServer.texture != null)) {
            // The phone path converts the latest received texture into a temporary 4-channel Mat,
            // copies it into rgbMat, and releases the temporary Mat each frame.
            if (camServer != null && camServer.clientConnected) {
                Mat recMat = new Mat(camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
                Utils.texture2DToMat(camServer.texture, recMat);
                recMat.copyTo(rgbMat);
                recMat.release();
                // On the first phone frame after the camera-lost screen, the notice is hidden, the
                // main camera's orthographic size is set to 180, and the phone texture is bound to
                // Quad once, with both planes mirrored.
                if (cameraLostImg.activeSelf) {
                    cameraLostImg.SetActive(false);
                    mainCamera.GetComponent<Camera>().orthographicSize = 180;
                    if (Quad.GetComponent<MeshRenderer>().material.mainTexture == null) {
                        Quad.GetComponent<MeshRenderer>().material.mainTexture = camServer.texture;
                        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1, 1);
                        Quad.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1, 1);
                    }
                }
            } else {
                // Repeats the Start condition. Without a connected phone and without the local
                // camera, the lost notice is shown and the frame is skipped, including
                // modelAnimationContorl.
                if (WebCamTexture.devices.Length != 0 && PlayerPrefs.GetString(MelriTraCameraCheckStr) == "true") {
                    quadQTMat.rgbaMat.copyTo(rgbMat);
                } else {
                    if (!cameraLostImg.activeSelf) {
                        cameraLostImg.SetActive(true);
                    }
                    return;
                }
            }

            // Flip code 1 mirrors around the vertical axis, in place.
            Core.flip(rgbMat, rgbMat, 1);

            // One-time setup sized from the first frame at least 160 pixels wide. Smaller frames,
            // such as the phone server's initial 1x1 texture, are skipped until real data arrives.
            if (colors == null) {
                if (rgbMat.width() < 160) {
                    return;
                }
                colors = new Color32[rgbMat.width() * rgbMat.height()];
                texture = new Texture2D(rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);
                previewTexture = new Texture2D(rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);
                mcamPlane.GetComponent<Renderer>().material.mainTexture = texture;
                previewPlane.GetComponent<Renderer>().material.mainTexture = previewTexture;

                print(Quad.transform.lossyScale);
                // Scales targetPlane from Quad's local scale divided by 10 on x and z.
                targetPlane.transform.localScale = new Vector3(Quad.transform.localScale.x / 10, 1, Quad.transform.localScale.y / 10);
                // Needs targetImgTexture[2], which is guaranteed here because loadingOver is
                // already true.
                SetTargetRect();
            }

            if (!foundedTagetColor) {
                // 黄色算法


                float whsScale = (float)rgbMat.width() / (float)rgbMat.height();

                Mat srcColorTrackingMat;

                if (whsScale <= 1.4f && whsScale >= 1.3f) {
                    int toClipNum = (int)(rgbMat.height() - 0.5625f * rgbMat.width()) / 2;
                    OpenCVForUnity.Rect clipR = new OpenCVForUnity.Rect(0, toClipNum, rgbMat.width(), (int)(0.5625f * rgbMat.width()));
                    srcColorTrackingMat = new Mat(rgbMat, clipR);
                    Imgproc.resize(srcColorTrackingMat, srcColorTrackingMat, new Size(160, 90));
                } else {
                    srcColorTrackingMat = new Mat();
                    Imgproc.resize(rgbMat, srcColorTrackingMat, new Size(160, 90));
                }

                // Debounce: foundedTime grows while yellow is seen, and "found" is set after more
                // than 0.2 s. A miss decays it at twice the rate, and "found" clears only when it
                // reaches 0. At 60 fps that is about 13 consecutive hits to trigger, and about 0.1
                // s of misses from 0.21 to clear.
                if (DetectColor(srcColorTrackingMat, "yellow")) {
                    // Growth stops once past 0.2, so the value never exceeds 0.2 plus one frame's
                    // delta, which keeps the decay time short.
                    if (foundedTime <= 0.2f) {
                        foundedTime += Time.deltaTime;
                    }

                    print("found!!!!!!" + foundedTime);
                    if (foundedTime > 0.2f) {
                        jdtModel.GetComponent<Animator>().SetBool("found", true);
                        if (!jdtModel.GetComponent<AudioSource>().isPlaying) {
                            jdtModel.GetComponent<AudioSource>().Play();
                        }
                    }
                } else {
                    foundedTime -= Time.deltaTime * 2;
                    if (foundedTime <= 0) {
                        foundedTime = 0;
                        jdtModel.GetComponent<Animator>().SetBool("found", false);
                        if (jdtModel.GetComponent<AudioSource>().isPlaying) {
                            jdtModel.GetComponent<AudioSource>().Stop();
                        }
                    }
                }
                // Watches for the jdt animator reaching "over", which calls ColorFoundedFunc and
                // ends this detection branch.
                jdtModelAnimationContorl();
            } else {
                if (faceDetect) {

                }
            }

        }

        // Runs on every loaded frame unless a camera-lost return happened above; it is the path
        // that eventually sets faceDetect.
        modelAnimationContorl();

    }

	/// <summary>
	/// Shows an existing child notice with that name if present, otherwise builds a Text under
	/// cameraLostImg. It then creates the GameObject whose ServerForCamera component opens the
	/// sockets in its own Awake and Start.
	/// </summary>
	void initServerCamera(){
		if(cameraLostImg.transform.Find("noticeText_tongping")!=null){
			cameraLostImg.transform.Find("noticeText_tongping").gameObject.SetActive(true);
		}else{
			GameObject noticeTextObj = new GameObject("noticeText");
			Text noticeText = noticeTextObj.AddComponent<Text>();
			// Borrows the font of the first Text under cameraLostImg, including inactive ones, so
			// at least one Text child must exist.
			noticeText.font = cameraLostImg.GetComponentsInChildren<Text>(true)[0].font;
			noticeText.fontSize = 15;
			noticeText.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
			noticeText.transform.parent = cameraLostImg.transform;
			// Position and size are in the parent canvas's local units; the scale is reset because
			// reparenting through transform.parent keeps world scale.
			noticeTextObj.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-60, -140, 0);
			noticeTextObj.GetComponent<RectTransform>().sizeDelta = new Vector2(317, 75);
			noticeTextObj.transform.localScale = new Vector3(1, 1, 1);
		}
		serverForCameraObj = new GameObject("ServerForCamera");
		camServer = serverForCameraObj.AddComponent<ServerForCamera>();
	}

	/// <summary>
	/// Escape is ignored while loading or while the win image shows. On the camera-lost screen it
	/// quits straight to the level scene; otherwise it toggles the quit dialog and focuses the
	/// cancel button for key navigation.
	/// </summary>
	private void InputDetect(){
		if (Input.GetKeyUp(KeyCode.Escape)) {
			if (loadingImg.activeSelf) {
				return;
			}
			// gameUI must contain a child named "winImg", or Find returns null and this line
			// throws.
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
				EventSystem.current.SetSelectedGameObject(cancelBtn);
			}
		}
		// Any of these three keys clicks the currently selected UI object, which must carry a
		// Button; with nothing selected the keys do nothing.
		KeyCode keyA = (KeyCode)10;
		KeyCode keyBack = KeyCode.A;
		if (Input.GetKeyUp(keyA)  || Input.GetKeyUp(keyBack) || Input.GetKeyUp(KeyCode.L)) {
			if(EventSystem.current.currentSelectedGameObject!=null){
				EventSystem.current.currentSelectedGameObject.GetComponent<Button> ().onClick.Invoke();
			}
		}
	}

    /// <summary>
    /// Builds targetMat from t3's alpha channel. The inverse threshold at 8 makes pixels with alpha
    /// 8 or less become 255 and all others 0. The result then gets the same 4:3-to-16:9 crop as
    /// camera frames and is resized to 160x90 to match them pixel for pixel.
    /// </summary>
    public void SetTargetRect() {
        Mat mor = new Mat(targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
        Utils.texture2DToMat(targetImgTexture[2], mor);

        List<Mat> alphaMats = new List<Mat>();
        Core.split(mor, alphaMats);
        // Channel 3 is alpha because texture2DToMat fills a 4-channel RGBA Mat.
        targetMat = alphaMats[3];
        Imgproc.threshold(targetMat, targetMat, 8, 255, Imgproc.THRESH_BINARY_INV);

        float whsScale = (float)targetMat.width() / (float)targetMat.height();
        Mat destTargetMat;

        if (whsScale <= 1.4f && whsScale >= 1.3f) {
            int toClipNum = (int)(targetMat.height() - 0.5625f * targetMat.width()) / 2;
            OpenCVForUnity.Rect clipR = new OpenCVForUnity.Rect(0, toClipNum, targetMat.width(), (int)(0.5625f * targetMat.width()));
            print(toClipNum + "  , " + (1280.0f / 720.0f) + "  ,  " + targetMat.width() + " , " + targetMat.height() + "  ,  " + clipR);
            destTargetMat = new Mat(targetMat, clipR);
        } else {
            destTargetMat = targetMat;
        }
        targetMat = destTargetMat;

        Imgproc.resize(targetMat, targetMat, new Size(160, 90));
    }

    /// <summary>
    /// Returns true when the masked region holds a tracked-colour blob that is enclosed on all
    /// sides. ColorTrack returns the colour as 0 and everything else as 255. Copying through
    /// targetMat leaves a white target area with black holes where the colour is. Exactly one outer
    /// contour plus at least one more contour under RETR_CCOMP means a single white region with a
    /// hole. A blob touching the mask edge forms no hole, and a blob that splits the area gives two
    /// outer contours; both return false.
    /// </summary>
    public bool DetectColor(Mat srcMat, string trackColor) {
        bool foundedFlag = false;


        Mat colorFoundMat = ColorTrack(srcMat, trackColor);

        Mat foundedSomeThingMat = new Mat();
        // Pixels outside targetMat stay 0 in the fresh destination, so only the target area can
        // form contours.
        colorFoundMat.copyTo(foundedSomeThingMat, targetMat);
        Mat newFoundedSomeThingMat = new Mat();
        // Each findContours call gets its own copy of the same image.
        foundedSomeThingMat.copyTo(newFoundedSomeThingMat);

        List<MatOfPoint> contours = new List<MatOfPoint>();
        Mat hierarchy = new Mat();
        Imgproc.findContours(foundedSomeThingMat, contours, hierarchy, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);

        List<MatOfPoint> selectContours = new List<MatOfPoint>();
        Mat selectHierarchy = new Mat();
        Imgproc.findContours(newFoundedSomeThingMat, selectContours, selectHierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);
        if (contours.Count > 1 && selectContours.Count == 1) {
            foundedFlag = true;
        }

        return foundedFlag;
    }

    /// <summary>
    /// Resizes to setResize, converts BGR to HSV, keeps pixels within the given bounds, then cleans
    /// the mask. The sequence is a 7x7 close, a 6x6 erode, a 14x14 dilate and a final 7x7 close;
    /// shape 0 is a rectangle. Unlike the string overload, the tracked colour stays 255.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar) {
        Mat srcMatResizeToColorTracking = new Mat();
        Mat resultMat = new Mat();
        Mat hsvMat = new Mat();
        Mat threshMat = new Mat();
        Imgproc.resize(srcMat, srcMatResizeToColorTracking, setResize);
        Imgproc.cvtColor(srcMatResizeToColorTracking, hsvMat, Imgproc.COLOR_BGR2HSV);
        Core.inRange(hsvMat, minScalar, maxScalar, threshMat);

        Mat kernel01;
        Mat kernel02;
        Mat kernel03;
        kernel01 = Imgproc.getStructuringElement(0, new Size(2 * 3 + 1, 2 * 3 + 1));
        kernel02 = Imgproc.getStructuringElement(0, new Size(2 * 7, 2 * 7));
        kernel03 = Imgproc.getStructuringElement(0, new Size(2 * 3, 2 * 3));
        Imgproc.morphologyEx(threshMat, threshMat, Imgproc.MORPH_CLOSE, kernel01);
        Imgproc.erode(threshMat, threshMat, kernel03);
        Imgproc.dilate(threshMat, threshMat, kernel02);
        Imgproc.morphologyEx(threshMat, threshMat, Imgproc.MORPH_CLOSE, kernel01);
        return threshMat;
    }

    /// <summary>
    /// Masks the source by targetMat, then thresholds HSV with fixed per-colour bounds; an unknown
    /// colour name falls back to the blue bounds. OpenCV's 8-bit hue runs from 0 to 180, so yellow
    /// here means hue 20 to 60, saturation about 56 to 172 and value 239 to 255.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, string trackColor) {
        Mat cloneSrcMat = new Mat();
        srcMat.copyTo(cloneSrcMat, targetMat);
        Mat srcMatResizeToColorTracking = cloneSrcMat;
        Mat resultMat = new Mat();
        Mat hsvMat = new Mat();
        Mat threshMat = new Mat();

        if (trackColor == "blue") {
            Imgproc.cvtColor(srcMatResizeToColorTracking, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), threshMat);
        } else if (trackColor == "orange") {
            Imgproc.cvtColor(srcMatResizeToColorTracking, hsvMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(hsvMat, new Scalar(49, 115, 164), new Scalar(117, 255, 255), threshMat);
        } else if (trackColor == "yellow") {
            Imgproc.cvtColor(srcMatResizeToColorTracking, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(20, 55.78f, 239), new Scalar(60, 171.89f, 255), threshMat);
        } else if (trackColor == "red") {
            Imgproc.cvtColor(srcMatResizeToColorTracking, hsvMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(hsvMat, new Scalar(115, 98, 0), new Scalar(141, 255, 255), threshMat);
        } else {
            Imgproc.cvtColor(srcMatResizeToColorTracking, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), threshMat);
        }

        Mat kernel01;
        Mat kernel02;
        Mat kernel03;
        kernel01 = Imgproc.getStructuringElement(0, new Size(2 * 3 + 1, 2 * 3 + 1));
        kernel02 = Imgproc.getStructuringElement(0, new Size(2 * 7, 2 * 7));
        // The erode kernel here is 7x7, one pixel larger than in the Size-based overload.
        kernel03 = Imgproc.getStructuringElement(0, new Size(2 * 3 + 1, 2 * 3 + 1));

        Imgproc.morphologyEx(threshMat, threshMat, Imgproc.MORPH_CLOSE, kernel01);
        Imgproc.erode(threshMat, threshMat, kernel03);
        Imgproc.dilate(threshMat, threshMat, kernel02);
        Imgproc.morphologyEx(threshMat, threshMat, Imgproc.MORPH_CLOSE, kernel01);
        // Inverts the cleaned mask so the tracked colour is 0 and everything else is 255, which
        // DetectColor needs in order to see the object as a hole.
        Imgproc.threshold(threshMat, threshMat, 0, 255, Imgproc.THRESH_BINARY_INV);
        return threshMat;
    }

    /// <summary>
    /// Fills the caller's list with external contours and reports the largest by area. With no
    /// contours, maxIndex is 0 and maxArea is 0. Ties keep the earlier index because the comparison
    /// is strict.
    /// </summary>
    public void FindMaxContours(Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea) {
        double tmparea = 0;
        double maxtmparea = 0;
        Mat hierarchy = new Mat();
        Mat gray_mask = new Mat();
        src.copyTo(gray_mask);
        int m = 0;
        Imgproc.findContours(gray_mask, contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);
        if (contours.Count > 0) {
            float[] radius = new float[1];
            Point center = new Point();
            List<MatOfPoint2f> contours_poly = new List<MatOfPoint2f>();
            for (int i = 0; i < contours.Count; i++) {
                MatOfPoint2f MatOfPoint2f = new MatOfPoint2f(contours[i].toArray());
                contours_poly.Add(MatOfPoint2f);
                tmparea = Imgproc.contourArea(contours[i]);
                if (tmparea > maxtmparea) {
                    maxtmparea = tmparea;
                    m = i;
                }
            }
        }
        maxArea = maxtmparea;
        maxIndex = m;
    }

    public void PlayModelAnimation() {

    }

    /// <summary>
    /// Reached from jdtModelAnimationContorl when the jdt animator enters "over". It tells the
    /// phone the scan is over, stops further detection and schedules the reveal on independent
    /// timers: effect1 and modelCamera at once, model after 1 s, effect2 after 3.8 s, then at 22 s
    /// effect4 on and effect2 off.
    /// </summary>
    public void ColorFoundedFunc() {
        if (camServer != null) {
            camServer.ScanOver();
        }

        foundedTagetColor = true;
        targetPlane.SetActive(false);
        StartCoroutine(WaitForSetActive(effect1, true, 0));
        StartCoroutine(WaitForSetActive(effect2, true, 3.8f));
		StartCoroutine(WaitForSetActive(effect4, true, 22));
		StartCoroutine(WaitForSetActive(effect2, false, 22));
        StartCoroutine(WaitForSetActive(modelCamera, true, 0));
        StartCoroutine(WaitForSetActive(model, true, 1.0f));
        print("ColorFoundedFunc !!!!!!!!!");
    }

    IEnumerator WaitForPlayAS(AudioSource audioSource, float second) {
        yield return new WaitForSeconds(second);
        audioSource.Play();
    }

    /// <summary>
    /// Uses scaled time, so a zero timeScale would hold the change.
    /// </summary>
    IEnumerator WaitForSetActive(GameObject go, bool act, float second) {
        yield return new WaitForSeconds(second);
        go.SetActive(act);
    }

    /// <summary>
    /// Reads layer 0 and returns early while the state hash is unchanged, so the check runs once
    /// per state entry. Entering "tanshuzi" enables the gameplay start in Update.
    /// </summary>
    public void modelAnimationContorl() {
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        if (modelAniStateIndex == modelAniState.fullPathHash) {
            return;
        }
        if (modelAniState.IsName("tanshuzi")) {
            faceDetect = true;
        }
        modelAniStateIndex = modelAniState.fullPathHash;
    }

    /// <summary>
    /// Same once-per-entry pattern on the jdt animator; entering "over" triggers the reveal.
    /// </summary>
    public void jdtModelAnimationContorl() {
        jdtAniState = jdtModel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        if (jdtAniStateIndex == jdtAniState.fullPathHash) {
            return;
        }

        if (jdtAniState.IsName("over")) {
            ColorFoundedFunc();
        }
        jdtAniStateIndex = jdtAniState.fullPathHash;
    }

    /// <summary>
    /// With justPlay true, the current clip is interrupted. With false, the clip plays only when
    /// the source is idle, so per-frame movement calls with "yidong" do not restart it every frame.
    /// AudioName must be a key in audioDict.
    /// </summary>
    public void GameAudioPlay(string AudioName, bool justPlay) {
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

    /// <summary>
    /// Called once at the end of each loader, including the bundle error path, so the dialog
    /// buttons work even if loading failed.
    /// </summary>
    public void SetBtnFunc() {
		quitBtn.GetComponent<Button> ().onClick.AddListener (quitBtnEneter);
		cancelBtn.GetComponent<Button> ().onClick.AddListener (cancelBtnEneter);
    }

	public void quitBtnEneter(){
        StartCoroutine(UnloadResources());
    }

	public void againBtnEneter(){
		print("play again !!!!!");
	}

	public void backBtnEneter(){
		quitImg.SetActive(true);
	}

	public void cancelBtnEneter(){
		quitImg.SetActive(false);
	}

	/// <summary>
	/// Unload(false) frees the bundle while keeping objects already instantiated from it. After one
	/// more frame, a PlayerPrefs flag is set to "true" and LevelSG is loaded.
	/// </summary>
	IEnumerator UnloadResources() {
		if (resBundle != null) {
			if (resBundle.assetBundle != null) {
				resBundle.assetBundle.Unload (false);
				yield return null;
			}
		}
		resources = null;
		Resources.UnloadUnusedAssets();
		yield return null;
		PlayerPrefs.SetString(isGameBackToLevelStr,"true");
		SceneManager.LoadScene ("LevelSG");
	}

    /// <summary>
    /// Requires a component whose type name is exactly GameObjMagSG on this GameObject; the last
    /// match wins. Every public field with the same name on both types is copied by reflection, so
    /// the value types must be assignable. The two path fields are copied only when their text is
    /// non-empty.
    /// </summary>
    private void GetGameObjectFromManager() {
        foreach (Component comp in GetComponents(typeof(Component))) {
            if (comp.GetType().Name == "GameObjMagSG") {
                gameObjectManagerComp = comp;
            }
        }

		foreach (FieldInfo fi in gameObjectManagerComp.GetType().GetFields()) {
            foreach (FieldInfo fiSKB in GetType().GetFields()) {
                if (fi.Name == fiSKB.Name) {
					if (fi.Name == "ResDownLoadPath" || fi.Name == "ddGuideModelPath") {
						if (fi.GetValue(gameObjectManagerComp).ToString () != string.Empty) {
							fiSKB.SetValue (this, fi.GetValue (gameObjectManagerComp));
						}
					} else {
						fiSKB.SetValue (this, fi.GetValue (gameObjectManagerComp));
					}
                }
            }

        }
		// resourceDownload picks the loader: false uses the asset bundle, true uses Resources. The
		// model loader and the UI loader then run side by side as coroutines.
		if (!resourceDownload) {
			StartCoroutine (LoadingModelFromAssetBundle ());
		}else{
			StartCoroutine (LoadingModelFromResource ());
		}

		StartCoroutine (LoadingGameUIPrefab ());
    }

	/// <summary>
	/// The model bundle loader was started first and sets aBURLJd before its first yield, so the
	/// table is filled by the time it is read here.
	/// </summary>
	IEnumerator LoadingGameUIPrefab(){
		yield return null;
		if (!resourceDownload) {
			string ResDownLoadPath = aBURLJd["GAMESG"]["GAMEUI"].ToString();
			if (abLocalDownload) {
				ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggameui";
			}
			// Cached by URL and version 1, so changed bundle contents at the same URL need a new
			// version to be downloaded again.
			WWW gameuiBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
			yield return gameuiBundle;
			// On error, waits for the model bundle request to settle, then leaves for the level
			// scene.
			if (gameuiBundle.error != null) {
				Debug.Log ("gameuiBundle 加载 出错  !!!!!");
				while (!resBundle.isDone) yield return null;
				quitBtnEneter ();
				yield break;
			}
			AssetBundleRequest modelPrebReq = gameuiBundle.assetBundle.LoadAssetAsync ("gameUI", (typeof(GameObject)));
			yield return modelPrebReq;
			UnityEngine.Object modelPreb = modelPrebReq.asset;
			gameUI = Instantiate (modelPreb) as GameObject;
			// Kept hidden until GameControl.InitGameUI adds ScoreMananger and activates it.
			gameUI.SetActive (false);
			yield return null;
			modelPreb = null;
			// Placed under the quit dialog's parent so both share one canvas; position and scale
			// are reset because reparenting keeps world values.
			gameUI.transform.parent = quitImg.transform.parent;
			gameUI.transform.localPosition = new Vector3 (0, 0, 0);
			gameUI.transform.localScale = new Vector3 (1, 1, 1);
			// Unload(false) keeps the instantiated gameUI alive.
			gameuiBundle.assetBundle.Unload (false);
		} else {
			this.modelPreb = Resources.Load (@"SGGame/GameUI/gameUI", typeof(GameObject));
			gameUI = Instantiate (this.modelPreb) as GameObject;
			gameUI.SetActive (false);
			yield return null;
			this.modelPreb = null;
			gameUI.transform.parent = quitImg.transform.parent;
			gameUI.transform.localPosition = new Vector3 (0, 0, 0);
			gameUI.transform.localScale = new Vector3 (1, 1, 1);
		}
	}

	/// <summary>
	/// Loads lesson assets one per frame: the Watch, Born, BackGround and Number prefabs, twelve
	/// textures, t1, objImg, t3 and seven audio clips. It finishes by binding clips and buttons,
	/// setting loadingOver, showing t1 on targetPlane and hiding the loading image.
	/// </summary>
	IEnumerator LoadingModelFromResource()
	{
		modelPreb = (GameObject)Resources.Load("SGGame/"+openedLessonNum+"/Model/Watch", typeof(GameObject));
		model = Instantiate(modelPreb) as GameObject;
		yield return null;
		modelPreb = null;
		model.transform.parent = modelCamera.transform;
		// The model's resting pose under modelCamera; GreatEnding moves the model back to this
		// same local position.
		model.transform.localPosition = new Vector3(0, -0.09f, 0.8f);
		model.transform.localEulerAngles = new Vector3(0, 180, 0);
		model.transform.localScale = new Vector3(1, 1, 1f);

		modelPreb = (GameObject)Resources.Load("SGGame/"+openedLessonNum+"/Model/Born", typeof(GameObject));
		Born = Instantiate(modelPreb) as GameObject;
		// Born and Background stay inactive until AddComponentToModel turns them on.
		Born.SetActive(false);
		yield return null;
		modelPreb = null;
		Born.transform.parent = modelCamera.transform;
		Born.transform.localPosition = new Vector3(-0.26f, 0.21f, 0.8f);
		Born.transform.localEulerAngles = new Vector3(0, 180, 0);
		Born.transform.localScale = new Vector3(1, 1, 1);

		modelPreb = (GameObject)Resources.Load("SGGame/"+openedLessonNum+"/Model/BackGround", typeof(GameObject));
		Background = Instantiate(modelPreb) as GameObject;
		Background.SetActive(false);
		yield return null;
		modelPreb = null;
		Background.transform.parent = modelCamera.transform;
		Background.transform.localPosition = new Vector3(0, 0, 19);
		Background.transform.localEulerAngles = new Vector3(90, 180, 0);
		Background.transform.localScale = new Vector3(1.6f, 1, 0.9f);

		//Num
		modelPreb = (GameObject)Resources.Load("SGGame/"+openedLessonNum+"/Model/Number", typeof(GameObject));
		// Kept as the template that NumberBorn clones for each falling item.
		Number = Instantiate(modelPreb) as GameObject;
		yield return null;
		modelPreb = null;
		resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/shoub_s1", typeof(Texture2D));
		yield return null;
		textures[0] = resources as Texture2D;
		resources = null;
		yield return null;

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/shoub_s2", typeof(Texture2D));
		yield return null;
		textures[1] = resources as Texture2D;
		resources = null;
		yield return null;

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/shoub_s3", typeof(Texture2D));
		yield return null;
		textures[2] = resources as Texture2D;
		resources = null;
		yield return null;

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/shoub_s4", typeof(Texture2D));
		yield return null;
		textures[3] = resources as Texture2D;
		resources = null;
		yield return null;

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/shoub_s5", typeof(Texture2D));
		yield return null;
		textures[4] = resources as Texture2D;
		resources = null;
		yield return null;

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/shoub_s6", typeof(Texture2D));
		yield return null;
		textures[5] = resources as Texture2D;
		resources = null;
		yield return null;

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/shoub_s7", typeof(Texture2D));
		yield return null;
		textures[6] = resources as Texture2D;
		resources = null;
		yield return null;

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/shoub_s8", typeof(Texture2D));
		yield return null;
		textures[7] = resources as Texture2D;
		resources = null;
		yield return null;

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/shoub_s9", typeof(Texture2D));
		yield return null;
		textures[8] = resources as Texture2D;
		resources = null;
		yield return null;

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/shoub_s10", typeof(Texture2D));
		yield return null;
		textures[9] = resources as Texture2D;
		resources = null;
		yield return null;

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/shoub_s11", typeof(Texture2D));
		yield return null;
		textures[10] = resources as Texture2D;
		resources = null;
		yield return null;

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/shoub_s12", typeof(Texture2D));
		yield return null;
		textures[11] = resources as Texture2D;
		resources = null;
		yield return null;

		// Caches the model's first animator state; modelAnimationContorl re-reads it every frame.
		modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/t1", typeof(Texture2D));
		yield return null;
		targetImgTexture[0] = resources as Texture2D;

		resources = null;
		yield return null;
		resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/objImg", typeof(Sprite));
		yield return null;
		objSprite = resources as Sprite;
		resources = null;
		yield return null;

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/t3", typeof(Texture2D));
		yield return null;
		targetImgTexture[2] = resources as Texture2D;

		resources = null;
		yield return null;
		resources = Resources.Load("SGGame/"+openedLessonNum+"/Audio/zhichulai", typeof(AudioClip));
		yield return null;
		AudioClip audio1 = resources as AudioClip;
		resources = null;
		yield return null;
		// Clips are keyed by clip.name, so a duplicate name throws on Add. The lookups "try",
		// "yidong", "daojuchufa", "shibai" and "greatending" elsewhere depend on these names.
		audioDict.Add(audio1.name, audio1);

		//audio
		resources = Resources.Load("SGGame/"+openedLessonNum+"/Audio/daojuchufa", typeof(AudioClip));
		yield return null;
		AudioClip audiodaoju1 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add(audiodaoju1.name, audiodaoju1);

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Audio/greatending", typeof(AudioClip));
		yield return null;
		AudioClip audio3 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add(audio3.name, audio3);

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Audio/yidong", typeof(AudioClip));
		yield return null;
		AudioClip audio5 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add(audio5.name, audio5);

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Audio/bgm", typeof(AudioClip));
		yield return null;
		AudioClip audio6 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add(audio6.name, audio6);

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Audio/try", typeof(AudioClip));
		yield return null;
		AudioClip audio7 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add(audio7.name, audio7);

		resources = Resources.Load("SGGame/"+openedLessonNum+"/Audio/shibai", typeof(AudioClip));
		yield return null;
		AudioClip audio8 = resources as AudioClip;
		resources = null;
		yield return null;
		audioDict.Add(audio8.name, audio8);

		bgmAS.clip = audioDict[audio6.name];

		gameAS.clip = audioDict[audio1.name];

		SetBtnFunc();
		// Setting this is what unlocks Update, and it comes after every asset, including
		// targetImgTexture[2], is assigned.
		loadingOver = true;
		targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];
		loadingImg.SetActive(false);
	}

    /// <summary>
    /// The URL comes from the JSON table, or with abLocalDownload from the local file path ending
    /// in "sggame9ab". The assets then load as in the Resources loader, except that the first three
    /// prefabs load asynchronously and the rest synchronously.
    /// </summary>
    IEnumerator LoadingModelFromAssetBundle() {
        if (aBURLJd == null) {
            aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));
        }
        print("openedLessonNum:  " + openedLessonNum);
        string ResDownLoadPath = aBURLJd["GAMESG"]["AB" + openedLessonNum].ToString();
        if (abLocalDownload) {
            ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggame" + openedLessonNum + "ab";
        }
        resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
        yield return resBundle;
        print("url:  " + ResDownLoadPath);
        // On error, buttons are wired and the loading image hidden, but loadingOver is never set,
        // so Update only handles input from then on.
        if (resBundle.error != null) {
            Debug.Log("ab 加载 出错  !!!!!   " + resBundle.error);
            SetBtnFunc();
            loadingImg.SetActive(false);
            yield break;
        }

        if (resBundle.isDone) {
			AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("Watch", typeof(GameObject));
			yield return modelPrebReq;
			modelPreb = modelPrebReq.asset;
            model = Instantiate(modelPreb) as GameObject;
            yield return null;
            modelPreb = null;
            model.transform.parent = modelCamera.transform;
            model.transform.localPosition = new Vector3(0, -0.09f, 0.8f);
            model.transform.localEulerAngles = new Vector3(0, 180, 0);
            model.transform.localScale = new Vector3(1, 1, 1f);

			modelPrebReq = resBundle.assetBundle.LoadAssetAsync("Born", typeof(GameObject));
			yield return modelPrebReq;
			modelPreb = modelPrebReq.asset;
            Born = Instantiate(modelPreb) as GameObject;
            Born.SetActive(false);
            yield return null;
            modelPreb = null;
            Born.transform.parent = modelCamera.transform;
            Born.transform.localPosition = new Vector3(-0.26f, 0.21f, 0.8f);
            Born.transform.localEulerAngles = new Vector3(0, 180, 0);
            Born.transform.localScale = new Vector3(1, 1, 1);

			modelPrebReq = resBundle.assetBundle.LoadAssetAsync("BackGround", typeof(GameObject));
			yield return modelPrebReq;
			modelPreb = modelPrebReq.asset;
            Background = Instantiate(modelPreb) as GameObject;
            Background.SetActive(false);
            yield return null;
            modelPreb = null;
            Background.transform.parent = modelCamera.transform;
            Background.transform.localPosition = new Vector3(0, 0, 19);
            Background.transform.localEulerAngles = new Vector3(90, 180, 0);
            Background.transform.localScale = new Vector3(1.6f, 1, 0.9f);

			//Num
			resources = resBundle.assetBundle.LoadAsset("Number", typeof(GameObject));
            Number = Instantiate(resources) as GameObject;
            yield return null;
            modelPreb = null;
            resources = resBundle.assetBundle.LoadAsset("shoub_s1", typeof(Texture2D));
            yield return null;
            textures[0] = resources as Texture2D;
            resources = null;
            yield return null;

            resources = resBundle.assetBundle.LoadAsset("shoub_s2", typeof(Texture2D));
            yield return null;
            textures[1] = resources as Texture2D;
            resources = null;
            yield return null;

            resources = resBundle.assetBundle.LoadAsset("shoub_s3", typeof(Texture2D));
            yield return null;
            textures[2] = resources as Texture2D;
            resources = null;
            yield return null;

            resources = resBundle.assetBundle.LoadAsset("shoub_s4", typeof(Texture2D));
            yield return null;
            textures[3] = resources as Texture2D;
            resources = null;
            yield return null;

            resources = resBundle.assetBundle.LoadAsset("shoub_s5", typeof(Texture2D));
            yield return null;
            textures[4] = resources as Texture2D;
            resources = null;
            yield return null;

            resources = resBundle.assetBundle.LoadAsset("shoub_s6", typeof(Texture2D));
            yield return null;
            textures[5] = resources as Texture2D;
            resources = null;
            yield return null;

            resources = resBundle.assetBundle.LoadAsset("shoub_s7", typeof(Texture2D));
            yield return null;
            textures[6] = resources as Texture2D;
            resources = null;
            yield return null;

            resources = resBundle.assetBundle.LoadAsset("shoub_s8", typeof(Texture2D));
            yield return null;
            textures[7] = resources as Texture2D;
            resources = null;
            yield return null;

            resources = resBundle.assetBundle.LoadAsset("shoub_s9", typeof(Texture2D));
            yield return null;
            textures[8] = resources as Texture2D;
            resources = null;
            yield return null;

            resources = resBundle.assetBundle.LoadAsset("shoub_s10", typeof(Texture2D));
            yield return null;
            textures[9] = resources as Texture2D;
            resources = null;
            yield return null;

            resources = resBundle.assetBundle.LoadAsset("shoub_s11", typeof(Texture2D));
            yield return null;
            textures[10] = resources as Texture2D;
            resources = null;
            yield return null;

            resources = resBundle.assetBundle.LoadAsset("shoub_s12", typeof(Texture2D));
            yield return null;
            textures[11] = resources as Texture2D;
            resources = null;
            yield return null;

            modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

            resources = resBundle.assetBundle.LoadAsset("t1", typeof(Texture2D));
            yield return null;
            targetImgTexture[0] = resources as Texture2D;

            resources = null;
            yield return null;
            resources = resBundle.assetBundle.LoadAsset("objImg", typeof(Sprite));
            yield return null;
            objSprite = resources as Sprite;
            resources = null;
            yield return null;

            resources = resBundle.assetBundle.LoadAsset("t3", typeof(Texture2D));
            yield return null;
            targetImgTexture[2] = resources as Texture2D;

            resources = null;
            yield return null;
            resources = resBundle.assetBundle.LoadAsset("daojuchufa", typeof(AudioClip));
            yield return null;
            AudioClip audiodaoju1 = resources as AudioClip;
            resources = null;
            yield return null;
            audioDict.Add(audiodaoju1.name, audiodaoju1);

            resources = resBundle.assetBundle.LoadAsset("zhichulai", typeof(AudioClip));
            yield return null;
            AudioClip audio1 = resources as AudioClip;
			print("audio1: "+audio1);
            resources = null;
            yield return null;
            audioDict.Add(audio1.name, audio1);

            resources = resBundle.assetBundle.LoadAsset("greatending", typeof(AudioClip));
            yield return null;
            AudioClip audio3 = resources as AudioClip;
            resources = null;
            yield return null;
            audioDict.Add(audio3.name, audio3);

            resources = resBundle.assetBundle.LoadAsset("yidong", typeof(AudioClip));
            yield return null;
            AudioClip audio5 = resources as AudioClip;
            resources = null;
            yield return null;
            audioDict.Add(audio5.name, audio5);

            resources = resBundle.assetBundle.LoadAsset("bgm", typeof(AudioClip));
            yield return null;
            AudioClip audio6 = resources as AudioClip;
            resources = null;
            yield return null;
            audioDict.Add(audio6.name, audio6);

            resources = resBundle.assetBundle.LoadAsset("try", typeof(AudioClip));
            yield return null;
            AudioClip audio7 = resources as AudioClip;
            resources = null;
            yield return null;
            audioDict.Add(audio7.name, audio7);

            resources = resBundle.assetBundle.LoadAsset("shibai", typeof(AudioClip));
            yield return null;
            AudioClip audio8 = resources as AudioClip;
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
            // Unload(false) keeps every texture, clip and instance loaded from the bundle usable.
            resBundle.assetBundle.Unload(false);
			print("AB loadingOver");
        }
    }

    /// <summary>
    /// GameControl goes on this GameObject and later copies fields from the manager. WatchControl
    /// is added before Born is activated, and its Awake runs during AddComponent, so texture_name
    /// is set before NumberBorn.Start reads it.
    /// </summary>
    public void AddComponentToModel() {
        gameObject.AddComponent<GameControl>();
        model.AddComponent<WatchControl>();
        Born.AddComponent<NumberBorn>();
        Born.SetActive(true);
        Background.SetActive(true);

    }

    /// <summary>
    /// Awake finds the descendant named "pPlane184" (the last match wins) and gives it a random one
    /// of the twelve textures. It records that texture's name, and NumberBorn uses the name to
    /// decide which falling items match.
    /// </summary>
    public class WatchControl : MonoBehaviour {
        public Transform[] t_group;
        public Transform child_t;
        public Renderer render;
        private Animator my_animator;

        void Awake() {
            my_animator = GetComponent<Animator>();
            t_group = GetComponentsInChildren<Transform>(true);
            foreach (Transform child in t_group) {
                if (child.name == "pPlane184") {
                    Debug.Log(child.name);
                    child_t = child;
                    Debug.Log("pPlane184  :" + child_t.name);
                }
            }
            render = child_t.GetComponent<Renderer>();
            // The int overload of Range returns 0 to 11, so the float always holds a whole valid
            // index.
            float ran_index = UnityEngine.Random.Range(0, 12);

            render.material.mainTexture = SGGameManager9.Instance.textures[(int)ran_index];

            SGGameManager9.Instance.texture_name = render.material.mainTexture.name;
            Debug.Log("图片名 :" + SGGameManager9.Instance.texture_name);
            // Substring(7) drops the seven-character prefix, so "shoub_s5" yields "5" and
            // "shoub_s12" yields "12".
            Debug.Log("                 " + SGGameManager9.Instance.texture_name.Substring(7));

        }

        /// <summary>
        /// Moves 0.005 per frame, so the speed depends on frame rate; from x 0 to the 0.26 limit
        /// takes 52 frames. Because the model is rotated 180 degrees about Y and Translate works in
        /// self space, local left moves it toward positive parent x, which is why the right arrow
        /// uses Vector3.left.
        /// </summary>
        void Update() {
            if (GameControl.gameControl.isGameOver == false) {
                if (Input.GetKey(KeyCode.RightArrow)) {
                    if (this.transform.localPosition.x < 0.26f) {
                        this.transform.Translate(Vector3.left * 0.005f);
                        SGGameManager9.Instance.GameAudioPlay("yidong", false);
                    }

                }
                if (Input.GetKey(KeyCode.LeftArrow)) {
                    if (this.transform.localPosition.x > -0.26f) {
                        this.transform.Translate(Vector3.right * 0.005f);
                        SGGameManager9.Instance.GameAudioPlay("yidong", false);
                    }
                }
            }

        }
    }

    /// <summary>
    /// Each falling item descends 0.001 per physics step. Once its local y drops below -0.12, it
    /// scores at most once, when within 0.035 world units of the model. A match between its
    /// "pPlane186" texture and the model's texture adds a point with the success clip; a mismatch
    /// subtracts one with the failure clip.
    /// </summary>
    public class NumberControl : MonoBehaviour {
        private Transform[] t_group;
        private Transform child_t;
        public bool is_chufa;
        public Animator my_animator;
        public float distance;

        void Start() {
            my_animator = GetComponent<Animator>();
        }

        void FixedUpdate() {
            this.transform.Translate(Vector3.down * 0.001f);
        }

        void Update() {
            if (this.transform.localPosition.y < -0.12f) {
                distance = Vector3.Distance(this.transform.position, SGGameManager9.Instance.model.transform.position);
                Debug.Log("Distance :          " + distance);
                if (distance <= 0.035f) {
                    if (is_chufa == false) {
                        // is_chufa latches so an item that lingers near the model scores only
                        // once.
                        is_chufa = true;
                        SGGameManager9.Instance.model.GetComponent<Animator>().SetTrigger("chufa");
                        t_group = this.GetComponentsInChildren<Transform>(true);
                        foreach (Transform child in t_group) {
                            if (child.name == "pPlane186") {
                                child_t = child;
                                Debug.Log("aaa  :" + child_t.name);
                            }
                        }
                        if (child_t.GetComponent<Renderer>().material.mainTexture == SGGameManager9.Instance.model.GetComponent<WatchControl>().render.material.mainTexture) {
                            my_animator.SetTrigger("chufa");
                            ScoreMananger.Instance.addPoint();
                            SGGameManager9.Instance.GameAudioPlay("daojuchufa", true);
                        } else {
                            my_animator.SetTrigger("cuowu");
                            ScoreMananger.Instance.subPoint();
                            SGGameManager9.Instance.GameAudioPlay("shibai", true);
                        }
                    }
                }
            }
            // Items are destroyed below local y -0.42, whether or not they scored.
            if (this.transform.localPosition.y < -0.42f) {
                Destroy(this.gameObject);
            }
        }
    }

    /// <summary>
    /// The first spawn comes after 2 s and later ones every 1 s. Each clone of Number is placed at
    /// x = -0.125*ran_x, so ran_x from 0 to 4 gives 0, -0.125, -0.25, -0.375 or -0.5.
    /// </summary>
    public class NumberBorn : MonoBehaviour {
        private GameObject obj;
        public Transform[] t_group;
        private Transform child_t;
        public Renderer render;
        public string index;
        public int ran_index;
        private float time = 2f;

        void Start() {
            // Parsed into the target texture slot later. Example: "shoub_s5" gives "5", and
            // int.Parse minus 1 selects textures[4].
            index = SGGameManager9.Instance.texture_name.Substring(7);
            Debug.Log(index + "-----------------");

        }

        void Update() {
            time -= Time.deltaTime;

            if (time < 0) {
                ran_index = UnityEngine.Random.Range(0, 5);
                int ran_x = UnityEngine.Random.Range(0, 5);

                obj = Instantiate(SGGameManager9.Instance.Number);
                obj.transform.parent = this.transform;
                obj.transform.localPosition = new Vector3(0 - (ran_x * 0.125f), 0, 0);
                obj.transform.localEulerAngles = new Vector3(0, 0, 0);
                if (SGGameManager9.Instance.Num_List.Count > 5) {
                    SGGameManager9.Instance.Num_List.Clear();
                }
                SGGameManager9.Instance.Num_List.Add(obj);
                obj.AddComponent<NumberControl>();
                Debug.Log("******" + SGGameManager9.Instance.Num_List[0].name);

                // Given the Clear at the end of this block, a list filled only here holds just the
                // new item, so only index 0 is visited. A ran_index of 0 (one chance in five)
                // gives it a random texture; any other value gives it the player's target texture.
                for (int i = 0; i < SGGameManager9.Instance.Num_List.Count; i++) {
                    if (i != ran_index) {
                        t_group = SGGameManager9.Instance.Num_List[i].GetComponentsInChildren<Transform>(true);
                        foreach (Transform child in t_group) {
                            if (child.name == "pPlane186") {
                                child_t = child;
                                Debug.Log("aaa  :" + child_t.name);
                            }
                        }
                        render = child_t.GetComponent<Renderer>();
                        render.material.mainTexture = SGGameManager9.Instance.textures[int.Parse(index) - 1];
                    } else {
                        t_group = SGGameManager9.Instance.Num_List[ran_index].GetComponentsInChildren<Transform>(true);
                        foreach (Transform child in t_group) {
                            if (child.name == "pPlane186") {
                                child_t = child;
                                Debug.Log("aaa  :" + child_t.name);
                            }
                        }
                        render = child_t.GetComponent<Renderer>();
                        int ran = UnityEngine.Random.Range(0, 12);
                        if (ran == (int.Parse(index) - 1)) {
                            ran = UnityEngine.Random.Range(0, 12);
                        } else {
                            render.material.mainTexture = SGGameManager9.Instance.textures[ran];
                        }
                    }
                }
                SGGameManager9.Instance.Num_List.Clear();
                // Resets the timer to 1 s after the first spawn, which waited 2 s.
                time = 1f;
            }
        }
    }

    /// <summary>
    /// Added by GameControl.InitGameUI while gameUI is inactive. Awake therefore runs only when
    /// gameUI is activated, after gameManager has been assigned, which SetValue needs.
    /// </summary>
    public class ScoreMananger : MonoBehaviour {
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

        /// <summary>
        /// Binds UI fields by child name, then wires the win-screen buttons.
        /// </summary>
        void Awake() {
            Instance = this;
            SetValue();
            win_quite.GetComponent<Button>().onClick.AddListener(QuitBtnEnter);
            win_again.GetComponent<Button>().onClick.AddListener(AgainBtnEnter);
            isGameStart = true;
        }

        /// <summary>
        /// Each enable resets the score and starts a fresh countdown.
        /// </summary>
        void OnEnable() {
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

        /// <summary>
        /// Takes 0.1 from the slider every 0.1 s while isGameStart is true, about 600 ticks from
        /// 60. Above 20 points, GreatEnding is sent and the game waits 5 s before GameOver.
        /// </summary>
        IEnumerator CountDownTime() {
            while (timeSlider.GetComponent<Slider>().value > 0) {
                yield return new WaitForSeconds(0.1f);
                if (isGameStart) {
                    timeSlider.GetComponent<Slider>().value -= 0.1f;
                }
            }
            yield return null;
			if (point > 20) {
				greatEnding = true;
			}
            if (greatEnding) {
                // SendMessage reaches GameControl.GreatEnding because GameControl sits on the
                // manager GameObject.
                gameManager.SendMessage("GreatEnding");
                yield return new WaitForSeconds(5f);
            }
            GameOver();
        }

        /// <summary>
        /// Selecting win_again lets the manager's confirm keys restart through it.
        /// </summary>
        public void GameOver() {
            gameManager.SendMessage("GameOver");
            winImg.SetActive(true);
            showStar();
            EventSystem.current.SetSelectedGameObject(win_again);
        }

        public void addPoint() {
            point += 1;
            pointText.GetComponent<Text>().text = point.ToString();
            scoreText.GetComponent<Text>().text = point.ToString();
        }

        public void subPoint() {
            point -= 1;
            pointText.GetComponent<Text>().text = point.ToString();
            scoreText.GetComponent<Text>().text = point.ToString();
        }

        /// <summary>
        /// Star bands: 0 or less gives 0, 1 to 9 gives 1, 10 to 19 gives 2, 20 to 24 gives 3, 25 to
        /// 26 gives 4, and 27 or more gives 5. Example: 22 points gives 3 stars and also the great
        /// ending, since it is above 20.
        /// </summary>
        public void showStar() {
            print("point: " + point);
            if (point <= 0) {
                StartCoroutine(SetStar(0));
            } else if (point > 0 && point < 10) {
                StartCoroutine(SetStar(1));
            } else if (point >= 10 && point < 20) {
                StartCoroutine(SetStar(2));
            } else if (point >= 20 && point < 25) {
                StartCoroutine(SetStar(3));
            } else if (point >= 25 && point < 27) {
                StartCoroutine(SetStar(4));
            } else {
                StartCoroutine(SetStar(5));
            }
        }

        void AgainBtnEnter() {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        void QuitBtnEnter() {
            gameManager.SendMessage("quitBtnEneter");
        }

        /// <summary>
        /// Hides every child, then reveals the first level children one per second, so score needs
        /// at least five children for a five-star result.
        /// </summary>
        IEnumerator SetStar(int level) {
            for (int p = 0; p < score.transform.childCount; p++) {
                score.transform.GetChild(p).gameObject.SetActive(false);
            }
            for (int i = 0; i < level; i++) {
                yield return new WaitForSeconds(1f);
                score.transform.GetChild(i).gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Scans every descendant, including inactive ones, and assigns it to any public GameObject
        /// field whose name equals the child's name, with or without "(Clone)". Later matches
        /// overwrite earlier ones. The sprite and quitImg then come from the manager's components.
        /// </summary>
        void SetValue() {
            var allChildren = this.gameObject.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < allChildren.Length; i++) {
				foreach (var fi in this.GetType ().GetFields ()) {
					if (fi.FieldType != allChildren [i].gameObject.GetType ())
						continue;
					if (allChildren [i].name == fi.Name || allChildren [i].name == fi.Name + "(Clone)") {
						fi.SetValue (this, allChildren [i].gameObject);
                    }
				}

            }
            objSprite = gameManager.GetComponent<SGGameManager9>().objSprite;
            objectImg.GetComponent<Image>().sprite = objSprite;
            objImg.GetComponent<Image>().sprite = objSprite;
            quitImg = gameManager.GetComponent<GameControl>().quitImg;
        }
    }

    /// <summary>
    /// Start sets the static handle, copies the manager's same-named public fields (model, gameUI,
    /// quitImg, audioDict, gameAS and others), then activates the score UI a frame later.
    /// </summary>
    public class GameControl : MonoBehaviour {
        public static GameControl gameControl;
        public OpenCVForUnity.Mat rgbaMat;
        private OpenCVForUnity.CascadeClassifier cascade;
        private OpenCVForUnity.MatOfRect faces;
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
        private float rgTime = 0;
        private Component SGGameManager;

        private bool inited;
        private bool isModelMoving;
        public bool isGameOver;
        private int tempDirect;

        void Start() {
            gameControl = this;
            GetGameObjectFromManager();
            Screen.sleepTimeout = -1;
            rgbaMat = new Mat();
            rgTime = 0;
            StartCoroutine(InitGameUI());
        }

        void Update() {
            if (!inited) {
                return;
            }

        }

        /// <summary>
        /// isGameOver stops WatchControl's input. Deactivating Born halts spawning, since inactive
        /// objects get no Update. The model returns to its load pose for the "shengli" trigger.
        /// </summary>
        void GreatEnding() {
            print("GreatEnding!!!!!!!");
            isGameOver = true;
            model.transform.localPosition = new Vector3(0, -0.09f, 0.8f);
            model.GetComponent<Animator>().SetTrigger("shengli");
            SGGameManager9.Instance.Born.SetActive(false);
			gameAS.clip = audioDict["greatending"];
			gameAS.Play();
        }

        void GameOver() {
            isGameOver = true;
            print("GameOver!!!!!!!!");
            quitImg.SetActive(false);
            model.SetActive(false);
        }

        /// <summary>
        /// Waits one frame, then assigns gameManager before activation, so ScoreMananger's Awake
        /// can read the manager's components.
        /// </summary>
        IEnumerator InitGameUI() {
            yield return null;
            scoreMananger = gameUI.AddComponent<ScoreMananger>();
            scoreMananger.gameManager = this.gameObject;
            gameUI.SetActive(true);
        }

        void AniamtorCheck() {
            gameAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
            if (tempAniStateInt == gameAniState.fullPathHash) {
                return;
            }
            if (gameAniState.IsName("chenggong")) {
            }
            tempAniStateInt = gameAniState.fullPathHash;
        }

        /// <summary>
        /// Returns a random delay from 0 to 1.5. A previous value of 1.2 or more is followed by 4,
        /// and a previous 4 triggers a new draw. Trace from 0: a draw of 1.3, then 4, then a draw
        /// of 0.5, which is below 1.2, so a fresh random value is returned.
        /// </summary>
        public float GetInitTime() {
            if (rgTime == 4) {
                rgTime = UnityEngine.Random.Range(0f, 1.5f);
            }
            if (rgTime >= 1.2f) {
                rgTime = 4f;
            } else {
                rgTime = UnityEngine.Random.Range(0f, 1.5f);
            }
            print("rgTime:  " + rgTime);
            return rgTime;
        }

        void GetGameObjectFromManager() {
            foreach (Component comp in GetComponents(typeof(Component))) {
                // Contains matches any type whose name includes "SGGameManager", such as
                // SGGameManager9; the last match wins.
                if (comp.GetType().Name.Contains("SGGameManager")) {
                    SGGameManager = comp;
                }
            }

			foreach (FieldInfo fi in SGGameManager.GetType().GetFields()) {
                foreach (FieldInfo fiSKB in GetType().GetFields()) {
                    if (fi.Name == fiSKB.Name) {
						if (fi.Name == "ResDownLoadPath" || fi.Name == "ddGuideModelPath") {
							if (fi.GetValue (SGGameManager).ToString () != string.Empty) {
								fiSKB.SetValue (this, fi.GetValue (SGGameManager));
							}
						} else {
							fiSKB.SetValue (this, fi.GetValue (SGGameManager));
						}
                    }
                }
            }
        }
    }

    /// <summary>
    /// TCP server on port 8885 for one phone at a time, always stored at key 0. Accept runs on a
    /// pool thread and only sets a flag. Update, on the main thread, sends the handshake, drains
    /// the socket into que, splits it into Msg frames, and either loads image bytes into texture or
    /// acts on text commands.
    /// </summary>
    public class ServerForCamera : MonoBehaviour {
		private Socket serverSocket;
		private Socket serverRevSocket;
		Dictionary<int, Socket> clients = new Dictionary<int, Socket>();
		public int maxSize = 1024;
		public int myProt = 8885;
		public string host = "0.0.0.0";
		private byte[] result;
		private int nclientId = 0;
		public List<byte> que = new List<byte>();
		private bool needSend;
		public GameObject serverBroadcast;
		public GameObject targetPlane;
		public GameObject GameManager;
		public float ctime;
		public float sendingInterval;
		public RawImage rimg;
		public bool needShowShutterBtn;
		public bool realTimeSending;
		public InputField inputSendingInterval;

		/// <summary>
		/// Watchdog counter. It starts at -200 and goes up once per Update that finds no message
		/// while images are expected, so the link is dropped after it passes 100, about 300 empty
		/// frames, or roughly 5 s at 60 fps.
		/// </summary>
		int time1 = -200;
		private Texture2D newTexture;
		private bool _init = false;
		public Texture2D texture;
		public bool clientConnected;
		private bool firstClientConnected;
		private bool clientLost;
		private bool getTexture;
		private int checkingTime;

		/// <summary>
		/// The broadcast child starts announcing as soon as it is added, through
		/// SvrBroadcast.OnEnable, before Start opens the listener.
		/// </summary>
		void Awake() {
			serverBroadcast = new GameObject ("broadcast");
			serverBroadcast.transform.parent = this.gameObject.transform;
			serverBroadcast.AddComponent<SvrBroadcast> ();
			targetPlane = GameObject.Find ("targetPlane");
		}

		// Use this for initialization
		void Start () {
			initServer ();
		}

		public void initServer(){
			serverBroadcast.SetActive (true);
			// The 1x1 placeholder is skipped by the manager's width check until LoadImage replaces
			// its contents.
			texture = new Texture2D (1, 1);
			result = new byte[maxSize];
			IPAddress ip = IPAddress.Parse (host);
			//创建套接字
			serverSocket = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			//把ip和端口号绑定在套接字
			serverSocket.Bind (new IPEndPoint (ip, myProt));
			//设置监听数量为10
			serverSocket.Listen (10);
			//开始监听客户端的链接
			serverSocket.BeginAccept (new AsyncCallback (Accept), serverSocket);
			//打印日志
			Debug.Log (string.Format ("启动监听{0}成功", serverSocket.LocalEndPoint.ToString ()));
		}

		// Update is called once per frame
		void Update () {

			// The flag is set on the accept thread and consumed here, so the handshake send and
			// the state change happen on the main thread.
			if (firstClientConnected) {
				firstClientConnected = false;
				sendAllClient (System.Text.Encoding.Default.GetBytes ("ServerAccept"),1);
				clientConnected = true;
			}
			if (clientConnected) {
				checkingTime++;
				tryRecv ();
				while (true) {
					Msg m = tryGetMsg ();
					if (m == null) {
						// The watchdog counts only after frames were requested and before the link
						// is marked lost.
						if (getTexture && !clientLost) {
							time1++;
							if (time1 > 100) {
								print ("disconnect!!!!   " + time1);
								clientLost = true;
								time1 = -200;
								CloseSocket ();
							}
						}
						break;
					}
					// Type 0 is an encoded image; LoadImage resizes texture to fit, and receipt
					// resets the watchdog.
					if (m.types == 0) {
						time1 = -200;
						texture.LoadImage (m.data);
					} else if (m.types == 1) {
						string m1 = System.Text.Encoding.Default.GetString (m.data);
						print (System.Text.Encoding.Default.GetString (m.data));
						switch (m1) {
						// Acts only while broadcasting, so a repeated ready message is ignored. It
						// stops announcing, confirms readiness, requests frames and sends the
						// shutter setting.
						case "ClientReady":
							if (serverBroadcast.activeSelf) {
								serverBroadcast.SendMessage ("StopBroadcast");
								serverBroadcast.SetActive (false);
								sendAllClient (System.Text.Encoding.Default.GetBytes ("ServerReady"),1);
								clientLost = false;
								GetTextureFromClient ();
								ShowShutterBtn (needShowShutterBtn);
							}
							break;

						case "take photo":
							break;
						// Sends the target image as PNG with type 0; EncodeToPNG needs a readable
						// texture.
						case "GetTempletImg":
							print ("SendTargetImg!!!!");
							SendTargetImg ();
							break;
						// The receive socket is closed, the slot freed, and announcing and
						// accepting resume for the next phone.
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

		public void SendTargetImg(){
			Texture2D a = (targetPlane.GetComponent<MeshRenderer> ().material.mainTexture as Texture2D);
			print (a.format);
			sendAllClient (a.EncodeToPNG (), 0);
		}

		public void GetTextureFromClient(){
			getTexture = true;
			sendAllClient (System.Text.Encoding.Default.GetBytes("get texture"),1);
		}

		public void ShowShutterBtn(bool needShowShutterBtn){
			if (needShowShutterBtn) {
				sendAllClient (System.Text.Encoding.Default.GetBytes("show shutter button"),1);
			} else {
				sendAllClient (System.Text.Encoding.Default.GetBytes("hide shutter button"),1);
			}
		}

		public void StopGetTextureFromClient(){
			getTexture = false;
			sendAllClient (System.Text.Encoding.Default.GetBytes("stop get texture"),1);
		}

		/// <summary>
		/// Called by ColorFoundedFunc. It stops the watchdog by clearing getTexture and tells the
		/// phone to stop scanning.
		/// </summary>
		public void ScanOver(){
			getTexture = false;
			sendAllClient (System.Text.Encoding.Default.GetBytes("scan over"),1);
		}

		void OnGUI(){
		}

		//新加入的客户端连接回掉函数
		private void Accept(System.IAsyncResult iar) {
			//由异步操作返回套接字
			Socket s = (Socket)iar.AsyncState;
			Socket client;
			// ObjectDisposedException arrives when OnDestroy closes the listener while an accept
			// is pending.
			try { client = s.EndAccept (iar); } catch(ObjectDisposedException) { return; }
			if (client != null) {
				lock (clients) {
					// Add throws if key 0 is taken, so every disconnect path removes key 0 before
					// calling ServerReAccept.
					clients.Add (0, client);
				}
				Debug.Log ("a new client is come.");
				firstClientConnected = true;
				serverRevSocket = clients [0];
			}
		}

		public void ServerReAccept(){
			serverSocket.BeginAccept (new AsyncCallback (Accept), serverSocket);
		}

		public void CheckClienStillOn(string str){
			sendAllClient (System.Text.Encoding.Default.GetBytes(str),1);
		}

		/// <summary>
		/// Reads while bytes are available, up to maxSize per Receive, appending to que. A receive
		/// failure marks the link lost and resets it.
		/// </summary>
		void tryRecv(){
			while (serverRevSocket.Available > 0) {
				try{
					int num = serverRevSocket.Receive (result);
					for (int i = 0; i < num; i++) {
						que.Add (result [i]);
					}
				}catch(Exception e){
					Debug.LogException (e);
					clientLost = true;
					time1 = -200;
					CloseSocket ();
					break;
				}
			}
		}

		/// <summary>
		/// Frame layout: a 4-byte length, a 4-byte type, then the payload, with BitConverter's
		/// platform byte order on both sides. A frame is returned only when more than 8 bytes are
		/// queued and the full payload is present. A negative length or one over 16 MiB drops the
		/// connection. Example: 108 queued bytes with length 100 and type 1 return 100 data bytes
		/// and remove all 108.
		/// </summary>
		public Msg tryGetMsg(){
			if (que.Count > 8) {
				byte[] l = que.GetRange (0, 4).ToArray ();
				int llen = BitConverter.ToInt32 (l, 0);
				byte[] t = que.GetRange (4, 4).ToArray ();
				int tlen = BitConverter.ToInt32 (t, 0);
				if (llen < 0 || llen > 16 * 1024 * 1024) {
					print ("invalid message length: " + llen);
					CloseSocket ();
					return null;
				}
				if (que.Count >= 8 + llen) {
					Msg m = new Msg ();
					m.len = llen;
					m.types = tlen;
					m.data = que.GetRange (8, llen).ToArray ();
					que.RemoveRange (0, 8 + llen);
					return m;
				}
			}
			return null;
		}

		//向所有链接此服务器的客户端广播消息（string类型）
		public void sendAllClient(string msg,int bytesType)
		{
			// Iterates a copy because sendMsg can reach CloseSocket, which removes key 0 during
			// the loop. This string overload encodes as ASCII, while callers of the byte overload
			// use Encoding.Default.
			foreach (KeyValuePair<int, Socket> kvp in new Dictionary<int, Socket>(clients))
			{
				sendMsg (kvp.Key, Encoding.ASCII.GetBytes (msg),bytesType);
			}
		}

		//向所有链接此服务器的客户端广播消息（byte[]类型）
		public void sendAllClient(byte[] msg,int bytesType)
		{
			foreach (KeyValuePair<int, Socket> kvp in new Dictionary<int, Socket>(clients))
			{
				sendMsg (kvp.Key, msg,bytesType);
			}
		}

		//向客户端发送消息
		void sendMsg(int cid,byte[] bs,int bytesType){//需要客户端的id
			Socket try_client = clients [cid];
			print ("myClientSocket.Connected:  "+try_client.Connected +" ,  Available: "+try_client.Available);

			try{
				try_client.Send (BitConverter.GetBytes (bs.Length));
				try_client.Send (BitConverter.GetBytes (bytesType));//发送数据类型
				try_client.Send (bs);//发送数据
			}catch(Exception e){
				Debug.LogException (e);
				if (!try_client.Connected) {
					clientLost = true;
					CloseSocket ();
					time1 = -200;
				}
			}
		}

		//从列表中移除客户端
		public void removeClient(int cid){
			lock (clients) {
				clients.Remove (cid);
			}
		}

		/// <summary>
		/// Resets the client link and starts accepting again. The queue is cleared so a partial
		/// frame from the old client cannot corrupt the next client's stream. With no receive
		/// socket yet, it returns at once.
		/// </summary>
		public void CloseSocket(){
			print ("CloseSocket!!!");
			if (serverRevSocket == null) {
				return;
			}
			try{
				serverRevSocket.Shutdown (SocketShutdown.Both);
			}catch(Exception e){
				Debug.LogException (e);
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
		/// Pausing drops the client. On resume, a connection accepted during the pause, whose flag
		/// Update has not yet consumed, is discarded and accepting restarts.
		/// </summary>
		void OnApplicationPause(bool pauseStatus){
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
		/// Closing the listener makes any pending Accept callback return through its
		/// ObjectDisposedException handler.
		/// </summary>
		void OnDestroy(){
			print("OnDestroy!!!!!!!!!!");
			serverSocket.Close ();
			if (serverRevSocket != null) {
				try{
					serverRevSocket.Shutdown (SocketShutdown.Both);
				}catch{
				}

				serverRevSocket.Close ();
			}
		}

    }

    public class Msg{
		public int len;
		public int types;
		//	0 ----jpg
		//	1 ----string
		//	2----others
		public byte[] data;
		public Msg(){
			len = 0;
			types = 0;
			data = null;
		}
	}

	public class SvrBroadcast : MonoBehaviour {
		private static Socket sock;
		private static IPEndPoint iep1;
		private static byte[] data;
		private Thread thread1;
		private Socket serverSocket;
		public string host = "0.0.0.0";
		private bool startBroadcast;

		void OnEnable(){
			sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);
			string hostName = Dns.GetHostName();    //获取本机名
			IPAddress[] ipHostInfo = Dns.GetHostAddresses(hostName);
			string ipStr = string.Empty;
			for (int i = 0; i < ipHostInfo.Length; i++) {
				if (ipHostInfo [i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback (ipHostInfo [i])) {
					print (ipHostInfo [i].ToString ());
					ipStr = ipHostInfo [i].ToString ();
					break;
				}
			}
			// With no IPv4 address found, nothing is sent and no thread starts.
			if (ipStr == string.Empty) {
				return;
			}
			string deviceModel = SystemInfo.deviceModel;
			data = Encoding.Default.GetBytes(ipStr+"*DeviceName:*"+deviceModel);

			sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
			sock.SendTo(data, iep1);
			startBroadcast = true;
			thread1 = new Thread(BroadcastMessage);
			thread1.Start();
		}

		/// <summary>
		/// Runs on its own thread and checks startBroadcast between sends; StopBroadcast clears the
		/// flag and closes the socket.
		/// </summary>
		void BroadcastMessage(){
			while (startBroadcast) {
				sock.SendTo (data, iep1);
				Thread.Sleep (2000);
				print ("send!!!!!!");
			}
		}

		/// <summary>
		/// Invoked by ServerForCamera through SendMessage when the phone reports it is ready.
		/// </summary>
		void StopBroadcast(){
			startBroadcast = false;
			sock.Close ();
			print ("StopBroadcast!!!!!!");
		}

		// Update is called once per frame
		void Update () {
			
		}

		void OnApplicationPause(bool pauseStatus){
		}

		/// <summary>
		/// Aborts the sender thread when the broadcast object is deactivated, for example after
		/// StopBroadcast, if the thread is still alive.
		/// </summary>
		void OnDisable(){
			if (thread1 != null && thread1.IsAlive) {
				thread1.Abort ();
				sock.Close ();
				print ("OnDisable!!!!!!");
			}
		}
	}
}
