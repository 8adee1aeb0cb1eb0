/*
 * Runs one camera-driven craft mini-game. It loads the lesson's model, scrolling background,
 * traffic and coin prefabs, textures and audio from an asset bundle or from Resources, then reads
 * frames from a local webcam or from a phone streaming over TCP. Each frame is flipped, cut to a
 * 16:9 band, shrunk to 160x90 and tested for a colour patch inside a mask taken from a target
 * image; a steady detection drives a progress model whose "over" state reveals the main model.
 * When that model reaches its "yidong" state the manager attaches the nested MainCar,
 * BackgroundCtrl and GameControl components, which spawn lane traffic and coins, steer the player
 * car and keep a 60-second score through ScoreMananger on the game UI. ServerForCamera and
 * SvrBroadcast handle the phone link: a UDP announcement of the device address and one TCP client
 * exchanging length-and-type framed messages.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using System;
using UnityEngine;
using OpenCVForUnity;
using OpenCVForUnitySample;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;


/// <summary>
/// Scene manager whose scene references are mostly filled at Start by copying same-named public
/// fields from a sibling component; gameplay waits until a loader coroutine sets loadingOver.
/// </summary>
public class SGGameManager20 : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. BackgroundCtrl, MainCar and EnemyCar reach the car and coin templates, car
    /// textures, model and GameAudioPlay through it, so the last manager to wake is the one they
    /// see.
    /// </summary>
    public static SGGameManager20 Instance;
    /// <summary>
    /// Added in Start only when a webcam exists and the camera-check preference is "true"; its
    /// rgbaMat is copied into rgbMat every frame.
    /// </summary>
    public WebCamTextureToMatSample quadQTMat;
    /// <summary>
    /// Working frame, overwritten each Update from the phone texture or the webcam and then
    /// mirrored in place before detection.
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

    /// <summary>
    /// Progress model for detection: Update sets its Animator "found" bool and starts or stops its
    /// AudioSource, and entering its "over" state triggers ColorFoundedFunc.
    /// </summary>
    public GameObject jdtModel;
    public GameObject smkModel;

    /// <summary>
    /// Created by the loaders under modelCamera; its Animator state drives isModelShowOver, and
    /// EnemyCar compares its local y with traffic to detect hits.
    /// </summary>
    public GameObject model;
    public GameObject coin;
    public GameObject enemyCar;
    public Material[] materialArray;
    public Material randomMat;
    public GameObject Background;
    public GameObject loadingImg;
    public GameObject cameraLostImg;
    public GameObject gameUI;

    public GameObject effect1;
    public GameObject effect2;
    public GameObject effect3;
    public GameObject effect4;
    /// <summary>
    /// Keyed by each AudioClip's name as the loaders add them, so the string lookups ("try",
    /// "yidong", "shibai", "daojuchufa", "greatending") depend on the asset names; Dictionary.Add
    /// throws if the same name is added twice.
    /// </summary>
    public Dictionary<string, AudioClip> audioDict;

    /// <summary>
    /// Five slots filled by the loaders; BackgroundCtrl paints each spawned car with a random one
    /// of them.
    /// </summary>
    public Texture[] carTexture = new Texture[5];
    public List<GameObject> Num_List = new List<GameObject>();
    public Material faceMaterial;
    /// <summary>
    /// Replaced with a ten-slot array in Start; the loaders fill slot 0, shown on targetPlane and
    /// sent to the phone, and slot 2, whose alpha becomes the detection mask in SetTargetRect.
    /// </summary>
    public Texture2D[] targetImgTexture;
    public Texture2D[] huaTexture;

    /// <summary>
    /// Request for the lesson bundle; UnloadResources unloads its asset bundle if one is still
    /// attached.
    /// </summary>
    private WWW resBundle;

    /// <summary>
    /// PlayerPrefs key whose JSON text is parsed into aBURLJd when field copying left it null.
    /// </summary>
    string ABJdOfStrStr = "ABJdOfStr";
    /// <summary>
    /// JSON with a "GAMESG" object whose "GAMEUI" and "AB" plus lesson number entries hold the
    /// download paths for the two bundles.
    /// </summary>
    public JsonData aBURLJd;
    string openedLessonNumStr = "OpenedLessonNum";
    public bool abLocalDownload;
    /// <summary>
    /// When true, every asset comes from Resources; when false, from the two asset bundles.
    /// </summary>
    public bool resourceDownload;

    /// <summary>
    /// Temporary holders for each loaded asset, cleared right after the asset is stored in its
    /// field.
    /// </summary>
    UnityEngine.Object resources;
    UnityEngine.Object modelPreb;

    public AudioSource gameAS;
    public Sprite objSprite;
    public Material hua1Material;
    public Material hua2Material;
    /// <summary>
    /// Created by initServerCamera when no usable webcam exists; Update reads its texture and
    /// clientConnected, and ColorFoundedFunc tells it scanning is over.
    /// </summary>
    public ServerForCamera camServer;
    public GameObject serverForCameraObj;
    public GameObject broadCastObj;
    /// <summary>
    /// Private, so the reflection copy in GetGameObjectFromManager (public fields only) never
    /// overwrites it; it becomes a path segment such as "SGGame/20/Model/xqc_1103" or the "AB20"
    /// key.
    /// </summary>
    private int openedLessonNum;
    private int openedLevelNum;
    /// <summary>
    /// Sibling component whose type name is "GameObjMagSG"; its public fields seed this manager's
    /// same-named fields.
    /// </summary>
    private Component gameObjectManagerComp;
    private Texture2D texture;
    private Texture2D previewTexture;
    /// <summary>
    /// Null until the first frame at least 160 pixels wide arrives, so it doubles as the flag for
    /// one-time texture and mask setup.
    /// </summary>
    private Color32[] colors;
    public bool openCamServer;
    /// <summary>
    /// 160x90 single-channel mask from the target image's alpha, 255 where the image is
    /// see-through; ColorTrack and DetectColor use it as a copy mask, so SetTargetRect must run
    /// before either.
    /// </summary>
    private Mat targetMat;
    /// <summary>
    /// Set by ColorFoundedFunc; once true, Update stops all colour detection.
    /// </summary>
    private bool foundedTagetColor;

    /// <summary>
    /// PlayerPrefs key; the webcam is used only when its stored value is exactly "true".
    /// </summary>
    string MelriTraCameraCheckStr = "IsMelritraCameraFound";

    /// <summary>
    /// Set to "true" just before returning to the "LevelSG" scene.
    /// </summary>
    string isGameBackToLevelStr = "IsGameBackToLevel";

    /// <summary>
    /// Set only at the end of a successful model load; until then Update does nothing except handle
    /// keys.
    /// </summary>
    bool loadingOver;
    /// <summary>
    /// One-shot latch so the gameplay start block in Update runs once.
    /// </summary>
    bool setGameControl;
    /// <summary>
    /// Set by modelAnimationContorl when the model's Animator enters "yidong".
    /// </summary>
    bool isModelShowOver;

    CascadeClassifier cascade;
    MatOfRect faces;

    OpenCVForUnity.Rect[] faceRects;

    float faceFoundTime;
    /// <summary>
    /// Last seen state hash; the starting value 1 makes the first observed state count as a change
    /// unless its hash happens to equal 1.
    /// </summary>
    int modelAniStateIndex = 1;

    int jdtAniStateIndex = 1;
    AnimatorStateInfo modelAniState;
    AnimatorStateInfo jdtAniState;
    /// <summary>
    /// Debounced detection time: grows by deltaTime while the colour is seen, shrinks twice as fast
    /// while it is not, and is floored at zero.
    /// </summary>
    float foundedTime;

    /// <summary>
    /// Runs before any Start, so Instance is set before the nested components and loaders use it;
    /// NeverSleep keeps the screen on during the camera game.
    /// </summary>
    void Awake ()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Instance = this;
    }

    // Use this for initialization
    void Start ()
    {
        // These allocations replace inspector values and fix the slot counts the loaders index
        // into; the field copy that follows can still replace them if the sibling component has
        // same-named public fields.
        materialArray = new Material[4];
        targetImgTexture = new Texture2D[10];
        huaTexture = new Texture2D[4];
        audioDict = new Dictionary<string, AudioClip> ();

        //Once Each Lesson Should To Change This !!!!!  ------   do not in GameObj Manager ，must in here
        openedLessonNum = 20;
        // Must follow the lesson number and audioDict setup: it starts the loader coroutines,
        // which build paths from openedLessonNum and add clips to audioDict.
        GetGameObjectFromManager ();
        // gameAS plays the voice clips through GameAudioPlay and the gameplay start block.
        gameAS = modelCamera.GetComponent<AudioSource> ();
        rgbMat = new Mat ();

        // The webcam is used only when both a device exists and the preference is "true"; for
        // example a device with the preference unset still falls back to the phone server.
        if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString (MelriTraCameraCheckStr) != "true") {
            
            initServerCamera (); 
            print ("camera not found !!!");
        } else {
            quadQTMat = Quad.AddComponent<WebCamTextureToMatSample> ();
            print ("camera found !!!");
        }

        // Starts unmirrored; Update switches it to (-1, 1) when the phone texture is first shown.
        targetPlane.GetComponent<MeshRenderer> ().material.mainTextureScale = new Vector2 (1, 1);

    }

// Update is called once per frame
    void Update ()
    {
        // Runs before the loading gate so Escape and button keys work while assets load.
        InputDetect ();
        if (!loadingOver) {
            return;
        }
        // Fires once, after loading and after the model reached "yidong": plays "try", loops the
        // background music and attaches the gameplay components.
        if (!setGameControl && isModelShowOver) {
            setGameControl = true;
            gameAS.clip = audioDict ["try"];
            gameAS.Play ();
            bgmAS.loop = true;
            bgmAS.Play ();
            AddComponentToModel ();
        }
        // camServer.texture is created as a 1x1 placeholder when the server starts, so this passes
        // before any phone image arrives; the width check further down filters that case.
        if ((quadQTMat != null && quadQTMat.rgbaMat != null) || (camServer != null && camServer.texture != null)) {
            // Phone path: the received texture is decoded into a temporary four-channel Mat of the
            // same size, copied into rgbMat and released.
            if (camServer != null && camServer.clientConnected) {

                Mat tempMat = new Mat (camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
                Utils.texture2DToMat (camServer.texture, tempMat);
                tempMat.copyTo (rgbMat);
                tempMat.release ();

                // First phone frame after the lost-camera notice: hides the notice, sets the
                // orthographic size to 180 and, if the quad has no texture yet, shows the phone
                // texture mirrored on both the quad and targetPlane.
                if (cameraLostImg.activeSelf) {
                    cameraLostImg.SetActive (false);
                    mainCamera.GetComponent<Camera> ().orthographicSize = 180;
                    if (Quad.GetComponent<MeshRenderer> ().material.mainTexture == null) {
                        Quad.GetComponent<MeshRenderer> ().material.mainTexture = camServer.texture;
                        targetPlane.GetComponent<MeshRenderer> ().material.mainTextureScale = new Vector2 (-1, 1);
                        Quad.GetComponent<MeshRenderer> ().material.mainTextureScale = new Vector2 (-1, 1);
                    }
                }

            } else if (WebCamTexture.devices.Length != 0 && PlayerPrefs.GetString (MelriTraCameraCheckStr) == "true") {
                quadQTMat.rgbaMat.copyTo (rgbMat);
            } else {
                if (!cameraLostImg.activeSelf) {
                    cameraLostImg.SetActive (true);
                }
                return;
            }
            // Flip code 1 mirrors around the vertical axis, so left and right swap.
            Core.flip (rgbMat, rgbMat, 1);

            

            // One-time setup, delayed until the frame is at least 160 wide; the phone's 1x1
            // placeholder, for example, is skipped until a real image has been decoded into it.
            if (colors == null) {

                if (rgbMat.width () < 160) {
                    return;
                }
                // Buffers are sized from this first frame only, so later frames are assumed to
                // keep the same size.
                colors = new Color32[rgbMat.width () * rgbMat.height ()];
                texture = new Texture2D (rgbMat.width (), rgbMat.height (), TextureFormat.RGBA32, false);
                previewTexture = new Texture2D (rgbMat.width (), rgbMat.height (), TextureFormat.RGBA32, false);
                mcamPlane.GetComponent<Renderer> ().material.mainTexture = texture;
                previewPlane.GetComponent<Renderer> ().material.mainTexture = previewTexture;
                print (Quad.transform.lossyScale);
                // The target plane is sized from the quad's local scale divided by ten.
                targetPlane.transform.localScale = new Vector3 (Quad.transform.localScale.x / 10, 1, Quad.transform.localScale.y / 10);
                // Built here because targetImgTexture[2] is loaded by now and the mask only needs
                // making once.
                SetTargetRect ();
            }
            // Detection runs only until ColorFoundedFunc sets the flag.
            if (!foundedTagetColor) {
                // Frames with a width-to-height ratio between 1.3 and 1.4 are cut to a centred
                // 16:9 band before shrinking; others are resized directly to 160x90, stretching
                // them. SetTargetRect applies the same rule so frame and mask line up.
                float tempWH = rgbMat.width () / (float)rgbMat.height ();
                Mat tempMat;
                if (tempWH <= 1.4 && tempWH >= 1.3) {
                    // 0.5625 is 9/16; for a 640x480 frame the band height is 360 and the start row
                    // is (480 - 360) / 2 = 60, giving the rectangle (0, 60, 640, 360).
                    int tempRectStart = (int)(rgbMat.height () - 0.5625f * rgbMat.width ()) / 2;
                    OpenCVForUnity.Rect tempRect = new OpenCVForUnity.Rect (0, tempRectStart, rgbMat.width (),
                        (int)(0.5625f * rgbMat.width ()));
                    tempMat = new Mat (rgbMat, tempRect);
                    Imgproc.resize (tempMat, tempMat, new Size (160, 90));
                } else {
                    tempMat = new Mat ();
                    Imgproc.resize (rgbMat, tempMat, new Size (160, 90));
                }
                if (DetectColor(tempMat,"red")) {
                    // Accumulation stops just past 0.2 s, so at 60 fps about 13 detected frames in
                    // a row set "found" and start the sound.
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
                    // Decay is twice as fast: from about 0.217 the value reaches zero after
                    // roughly 0.11 s without detection, and only then is "found" cleared and the
                    // sound stopped.
                    foundedTime -= Time.deltaTime * 2;
                    if (foundedTime <= 0) {
                        foundedTime = 0;
                        jdtModel.GetComponent<Animator> ().SetBool ("found", false);
                        if (jdtModel.GetComponent<AudioSource> ().isPlaying) {
                            jdtModel.GetComponent<AudioSource> ().Stop ();
                        }
                    }
                }
                // Watches the progress model for its "over" state, which ends detection.
                jdtModelAnimationContorl ();
            }
        }
        // Polls the main model's state so isModelShowOver can release the gameplay start block.
        modelAnimationContorl ();

    }

    /// <summary>
    /// Shows a notice under cameraLostImg, reusing a child named "noticeText_tongping" when present
    /// and otherwise building a Text whose font comes from the first Text child (inactive ones
    /// included), so at least one must exist.
    /// </summary>
    void initServerCamera ()
    {
        if (cameraLostImg.transform.Find ("noticeText_tongping") != null) {
            cameraLostImg.transform.Find ("noticeText_tongping").gameObject.SetActive (true);
        } else {
            GameObject tempGameObj = new GameObject ("noticeText");
            Text tempText = tempGameObj.AddComponent<Text> ();

            tempText.font = cameraLostImg.GetComponentsInChildren<Text> (true) [0].font;
            tempText.fontSize = 15;
            tempText.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
            tempText.transform.parent = cameraLostImg.transform;
            tempGameObj.GetComponent<RectTransform> ().anchoredPosition3D = new Vector3 (-60, -140, 0);
            tempGameObj.GetComponent<RectTransform> ().sizeDelta = new Vector2 (317, 75);
            tempGameObj.transform.localScale = new Vector3 (1, 1, 1);
        }
        // ServerForCamera's Awake starts the UDP announcement and its Start opens the TCP
        // listener.
        serverForCameraObj = new GameObject ("ServerForCamera");
        camServer = serverForCameraObj.AddComponent<ServerForCamera> ();
    }

    void InputDetect ()
    {
        
        // Escape is ignored during loading and on the win screen, leaves the game from the
        // lost-camera notice, and otherwise toggles the quit dialog, putting focus on cancel when
        // it opens.
        if (Input.GetKeyUp (KeyCode.Escape)) {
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

            if (quitImg.activeSelf) {
                quitImg.SetActive (false);
                return;
            } else {
                quitImg.SetActive (true);
                EventSystem.current.SetSelectedGameObject (cancelBtn);
            }
        }

        // Any of three keys (raw key code 10, A or L) clicks the currently selected UI object
        // through its Button's onClick, which lets a remote or keyboard drive the menus.
        KeyCode keycodeA = (KeyCode)10;
        KeyCode keycodeB = KeyCode.A;
        if (Input.GetKeyUp (keycodeA) || Input.GetKeyUp (keycodeB) || Input.GetKeyUp (KeyCode.L)) {
            if (EventSystem.current.currentSelectedGameObject != null) {
                EventSystem.current.currentSelectedGameObject.GetComponent<Button> ().onClick.Invoke ();
            }
        }
    }

    /// <summary>
    /// Builds targetMat from the alpha channel of targetImgTexture[2]: threshold 8 with the inverse
    /// flag maps alpha 0 to 255 and alpha 200 to 0, marking see-through pixels as the region to
    /// check. The result is cropped and resized exactly like the frames in Update.
    /// </summary>
    public void SetTargetRect ()
    {       
        Mat tempMat = new OpenCVForUnity.Mat (targetImgTexture [2].height, targetImgTexture [2].width, CvType.CV_8UC4);
        Utils.texture2DToMat (targetImgTexture [2], tempMat);    
        List<Mat> mats=new List<Mat>();
        Core.split (tempMat,mats);     
        // Channel 3 of the four-channel Mat is the alpha channel.
        targetMat = mats [3];
        Imgproc.threshold (targetMat, targetMat, 8, 255, Imgproc.THRESH_BINARY_INV);

        float tempWH = targetMat.width() / (float)targetMat.height();
        Mat tempMat1;
        if (tempWH <= 1.4 && tempWH >= 1.3) {
            int tempRectStart = (int)(targetMat.height() - 0.5625f * targetMat.width()) / 2;
            OpenCVForUnity.Rect tempRect = new OpenCVForUnity.Rect(0, tempRectStart, targetMat.width(),
                (int)(0.5625f * targetMat.width()));
            print(tempRectStart + "  , " + 16 / 9f + "  ,  " + targetMat.width() + " , " + targetMat.height() + "  ,  " + tempRect);
            tempMat1 = new Mat(targetMat, tempRect);          
        } else {
            tempMat1 = targetMat;
        }
        targetMat = tempMat1;
        Imgproc.resize(targetMat, targetMat, new Size(160, 90));
    }

    /// <summary>
    /// Finds the colour as a hole: ColorTrack yields 255 where the colour is absent, masked to the
    /// target region. Found means that region is one outer piece (one external contour) containing
    /// a hole (more than one two-level contour). Example: a red patch inside a white area gives 1
    /// and 2, found; no red gives 1 and 1, not found; red cutting the area in two gives 2 external
    /// contours, not found.
    /// </summary>
    public bool DetectColor (Mat srcMat, string trackColor)
    {
        bool founded = false;
        Mat colorMat = ColorTrack (srcMat, trackColor);

        Mat tempMat = new Mat ();
        colorMat.copyTo (tempMat, targetMat);

        Mat tempMat2 = new Mat ();
        // findContours gets its own copy each time, so both calls see the same image.
        tempMat.copyTo (tempMat2);

        List<MatOfPoint> contours = new List<MatOfPoint> ();
        Mat hierarchy = new Mat ();
        Imgproc.findContours (tempMat, contours, hierarchy, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);

        List<MatOfPoint> contours2 = new List<MatOfPoint> ();
        Mat hierarchy2 = new Mat ();
        Imgproc.findContours (tempMat2, contours2, hierarchy2, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

        if (contours.Count > 1 && contours2.Count == 1) {
            founded = true;
        }
        return founded;
    }


    /// <summary>
    /// Resizes, converts to HSV and keeps pixels inside the given range as 255, then cleans the
    /// mask: close with 7x7 fills small gaps, erode with 6x6 removes specks, dilate with 14x14
    /// grows regions past their eroded size, and a final close smooths them.
    /// </summary>
    public Mat ColorTrack (Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar)
    {  
        Mat resizeMat = new Mat (); ;
        Mat blurMat = new Mat ();
        Mat hsvMat = new Mat ();
        Mat thresholdMat = new Mat ();
        Imgproc.resize (srcMat, resizeMat, setResize);
        Imgproc.cvtColor (resizeMat, hsvMat, Imgproc.COLOR_BGR2HSV);
        Core.inRange (hsvMat, minScalar, maxScalar, thresholdMat);

        Mat element = new Mat ();
        Mat element1 = new Mat ();
        Mat element2 = new Mat ();

        element = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (7, 7));
        element1 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (14, 14));
        element2 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (6, 6));
        Imgproc.morphologyEx (thresholdMat, thresholdMat, Imgproc.MORPH_CLOSE, element);
        Imgproc.erode (thresholdMat, thresholdMat, element2);
        Imgproc.dilate (thresholdMat, thresholdMat, element1);
        Imgproc.morphologyEx (thresholdMat, thresholdMat, Imgproc.MORPH_CLOSE, element);
        return thresholdMat;
    }

    /// <summary>
    /// Masks the frame with targetMat first, so pixels outside the target region are black, then
    /// thresholds one named colour in HSV; any unknown name uses the blue ranges.
    /// </summary>
    public Mat ColorTrack (Mat srcMat, string trackColor)
    {
        Mat srcMatR = new Mat ();
        srcMat.copyTo (srcMatR, targetMat);
        Mat srcMat1 = srcMatR;

        Mat resizeMat = new Mat (); ;
        Mat hsvMat = new Mat ();
        Mat thresholdMat = new Mat ();

        if (trackColor == "blue") {
            Imgproc.cvtColor (srcMat1, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange (hsvMat, new Scalar (100, 72, 165), new Scalar (122, 255, 255), thresholdMat);
        } else if (trackColor == "orange") {
            Imgproc.cvtColor (srcMat1, hsvMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange (hsvMat, new Scalar (49, 115, 164), new Scalar (117, 255, 255), thresholdMat);
        } else if (trackColor == "yellow") {
            Imgproc.cvtColor (srcMat1, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange (hsvMat, new Scalar (20, 55.78, 239), new Scalar (60, 171.89, 255), thresholdMat);
        } else if (trackColor == "red") {
            // The frames come from Unity textures in RGBA order, so the BGR conversion swaps red
            // and blue and red pixels land near hue 120 on OpenCV's 0 to 180 scale, inside the 115
            // to 141 window.
            Imgproc.cvtColor (srcMat1, hsvMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange (hsvMat, new Scalar (115, 98, 0), new Scalar (141, 255, 255), thresholdMat);
        } else {
            Imgproc.cvtColor (srcMat1, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange (hsvMat, new Scalar (100, 72, 165), new Scalar (122, 255, 255), thresholdMat);
        }
        Mat element = new Mat ();
        Mat element1 = new Mat ();
        Mat element2 = new Mat ();
        // Same clean-up sequence as the other overload, but with a 7x7 erosion.
        element = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (7, 7));
        element1 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (14, 14));
        element2 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (7, 7));
        Imgproc.morphologyEx (thresholdMat, thresholdMat, Imgproc.MORPH_CLOSE, element);
        Imgproc.erode (thresholdMat, thresholdMat, element2);
        Imgproc.dilate (thresholdMat, thresholdMat, element1);
        Imgproc.morphologyEx (thresholdMat, thresholdMat, Imgproc.MORPH_CLOSE, element);

        // Inverts the mask: matched pixels become 0 and everything else 255, which is what
        // DetectColor expects.
        Imgproc.threshold (thresholdMat, thresholdMat, 0, 255, Imgproc.THRESH_BINARY_INV);
        return thresholdMat;
    }


    /// <summary>
    /// Finds outer contours on a copy, leaving src untouched, and reports the largest one by area,
    /// keeping the first on ties. With no contours it returns index 0 and area 0, so callers must
    /// check the area or count before using the index; found contours are appended to the caller's
    /// list.
    /// </summary>
    public void FindMaxContours (Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea)
    {
        double tempArea = 0;
        double resultArea = 0;
        Mat hierarchy = new Mat ();
        Mat srcMat1 = new Mat ();
        src.copyTo (srcMat1);
        int resultIndex = 0;
        Imgproc.findContours (srcMat1, contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);
        if (contours.Count > 0) {
            float[] radius = new float[1];
            Point center = new Point ();
            List<MatOfPoint2f> contours_poly = new List<MatOfPoint2f> ();
            for (int i = 0; i < contours.Count; i++) {
                MatOfPoint2f b = new MatOfPoint2f (contours [i].toArray ());
                contours_poly.Add (b);
                tempArea = Imgproc.contourArea (contours [i]);
                if (tempArea > resultArea) {
                    resultArea = tempArea;
                    resultIndex = i;
                }
            }
        }
        maxArea = resultArea;
        maxIndex = resultIndex;
    }







    public void PlayModelAnimation ()
    {

    }

    /// <summary>
    /// Runs once, when the progress model reaches "over": the phone is told to stop sending,
    /// detection stops, the target plane hides and effects are scheduled from now: effect1 at 0 s,
    /// effect2 from 2 to 9.5 s, effect4 from 3 to 9 s, the model camera at once and the model at 1
    /// s.
    /// </summary>
    public void ColorFoundedFunc ()
    {
        if (camServer != null) {
            camServer.ScanOver ();
        }
        foundedTagetColor = true;
        targetPlane.SetActive (false);
        StartCoroutine (WaitForSetActive (effect1, true, 0));
        StartCoroutine (WaitForSetActive (effect2, true, 2f));
        StartCoroutine (WaitForSetActive (effect4, true, 3f));
        StartCoroutine (WaitForSetActive (effect2, false, 9.5f));
        StartCoroutine (WaitForSetActive (effect4, false, 9));
        StartCoroutine (WaitForSetActive (modelCamera, true, 0));
        StartCoroutine (WaitForSetActive (model, true, 1f));
        print ("ColorFoundedFunc !!!!!!!!!");

    }

    IEnumerator WaitForPlayAS (AudioSource audioSource, float second)
    {
        yield return new WaitForSeconds (second);
        audioSource.Play ();
    }

    /// <summary>
    /// Waits in scaled time, then sets the object's active state; several of these run in parallel
    /// from ColorFoundedFunc.
    /// </summary>
    IEnumerator WaitForSetActive (GameObject go, bool act, float second)
    {
        yield return new WaitForSeconds (second);
        go.SetActive (act);
    }

    /// <summary>
    /// Reacts only when the Animator's state hash changes, so the "yidong" check is made once per
    /// state entry rather than every frame.
    /// </summary>
    public void modelAnimationContorl ()
    {
        modelAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);
        if (modelAniStateIndex == modelAniState.fullPathHash) {
            return;
        }

        if (modelAniState.IsName ("yidong")) {
            isModelShowOver = true;
        }

        modelAniStateIndex = modelAniState.fullPathHash;
    }

    /// <summary>
    /// Same change check for the progress model; because Update stops calling it once
    /// foundedTagetColor is set, ColorFoundedFunc runs at most once.
    /// </summary>
    public void jdtModelAnimationContorl ()
    {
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
    /// While a clip is playing, a new request replaces it only when justPlay is true; otherwise it
    /// is dropped, as when "yidong" is asked with false during "shibai". The name must be a key in
    /// audioDict.
    /// </summary>
    public void GameAudioPlay (string AudioName, bool justPlay)
    {
        if (gameAS.isPlaying) {
            if (justPlay) {
                gameAS.Stop ();
                gameAS.clip = audioDict [AudioName];
                gameAS.Play ();
            }
        } else {
            gameAS.clip = audioDict [AudioName];
            gameAS.Play ();
        }
    }

    /// <summary>
    /// AddListener appends, so each call adds another listener to both buttons.
    /// </summary>
    public void SetBtnFunc ()
    {
        quitBtn.GetComponent<Button> ().onClick.AddListener (quitBtnEneter);
        cancelBtn.GetComponent<Button> ().onClick.AddListener (cancelBtnEneter);

    }


    /// <summary>
    /// Leaves through UnloadResources, which frees assets before loading the level scene.
    /// </summary>
    public void quitBtnEneter ()
    {    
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
    /// Unload(false) frees the bundle but keeps objects already taken from it; a frame passes
    /// between steps, then unused assets are released, the return flag is stored and "LevelSG" is
    /// loaded.
    /// </summary>
    IEnumerator UnloadResources ()
    {
        if (resBundle != null && resBundle.assetBundle != null) {
            resBundle.assetBundle.Unload (false);
            yield return null;
            
        }
        resources = null;
        Resources.UnloadUnusedAssets ();    
        yield return null;
        PlayerPrefs.SetString (isGameBackToLevelStr, "true");
        SceneManager.LoadScene ("LevelSG");
    }


    #region    Load prefabAB
    /// <summary>
    /// Copies every public field of the "GameObjMagSG" component into this manager's public field
    /// of the same name; the two path fields are copied only when their text is not empty.
    /// Afterwards the model loader and the game UI loader are started.
    /// </summary>
    void GetGameObjectFromManager ()
    {

        foreach (Component comp in GetComponents<Component>()) {
            if (comp.GetType ().Name == "GameObjMagSG") {
                gameObjectManagerComp = comp;
            }
        }

        // GetFields with no binding flags returns public fields only, so private state such as
        // openedLessonNum is never copied.
        foreach (System.Reflection.FieldInfo fieldGM in gameObjectManagerComp.GetType().GetFields()) {
            foreach (System.Reflection.FieldInfo field in this.GetType().GetFields()) {
                if (fieldGM.Name == field.Name) {
                    if (fieldGM.Name == "ResDownLoadPath" || fieldGM.Name == "ddGuideModelPath") {
                        if (fieldGM.GetValue (gameObjectManagerComp).ToString () != string.Empty) {    
                            field.SetValue (this, fieldGM.GetValue (gameObjectManagerComp));
                        }
                    } else {
                        field.SetValue (this, fieldGM.GetValue (gameObjectManagerComp));
                    }
                }
            }
        }
        if (!resourceDownload) {
            StartCoroutine (LoadingModelFromAssetBundle ());
        } else {            
            StartCoroutine (LoadingModelFromResource ());
        }
        StartCoroutine (LoadingGameUIPrefab ());

    }

    /// <summary>
    /// Loads the "gameUI" prefab inactive and places it next to the quit dialog under the same
    /// parent; GameControl later activates it after adding ScoreMananger.
    /// </summary>
    IEnumerator LoadingGameUIPrefab ()
    {
        yield return null;
        if (!resourceDownload) {
            // aBURLJd is already parsed here, because the model loader started first and parses it
            // before its first yield.
            string ResDownLoadPath = aBURLJd ["GAMESG"] ["GAMEUI"].ToString ();
            if (abLocalDownload) {
                ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggameui";
            }
            // Version 1 makes the cache key fixed per path.
            WWW gameuiBundle = WWW.LoadFromCacheOrDownload (ResDownLoadPath, 1);
            yield return gameuiBundle;
            // On failure it waits for the model bundle request to finish, since UnloadResources
            // reads that request, and then leaves the game.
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
            gameUI.SetActive (false);
            yield return null;
            modelPreb = null;

            // Assigning transform.parent keeps the world transform, so local position and scale
            // are reset afterwards.
            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3 (0, 0, 0);
            gameUI.transform.localScale = new Vector3 (1, 1, 1);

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
    /// Loads every lesson asset from Resources in a fixed order, yielding a frame after each step
    /// to spread the work; loadingOver is set only after the last one, so Update never sees a
    /// partial set.
    /// </summary>
    IEnumerator LoadingModelFromResource ()
    {
        modelPreb = Resources.Load ("SGGame/" + openedLessonNum + "/Model/xqc_1103", typeof(GameObject));
        model = Instantiate (modelPreb) as GameObject;
        yield return null;
        modelPreb = null;

        model.transform.parent = modelCamera.transform;
        // Starts in the middle lane (y -0.075), one of the three exact heights MainCar tests.
        model.transform.localPosition = new Vector3 (0, -0.075f, 0.75f);
        model.transform.localEulerAngles = new Vector3 (0, -180, 0);
        model.transform.localScale = new Vector3 (1.09f, 1.09f, 1f);
        modelPreb = Resources.Load ("SGGame/" + openedLessonNum + "/Model/BackGround", typeof(GameObject));
        Background = Instantiate (modelPreb) as GameObject;
        // Kept hidden until AddComponentToModel attaches BackgroundCtrl and shows it.
        Background.SetActive (false);
        yield return null;
        modelPreb = null;

        Background.transform.parent = modelCamera.transform;
        Background.transform.localPosition = new Vector3 (0, 0, 0);
        Background.transform.localEulerAngles = new Vector3 (0, 0, 0);
        Background.transform.localScale = new Vector3 (1f, 1, 1f);

        modelPreb = Resources.Load ("SGGame/" + openedLessonNum + "/Model/xqc_x2", typeof(GameObject));
        // enemyCar and coin are templates that BackgroundCtrl copies; they sit under modelCamera.
        enemyCar = Instantiate (modelPreb) as GameObject;      
        yield return null;
        modelPreb = null;

        enemyCar.transform.parent = modelCamera.transform;

        modelPreb = Resources.Load ("SGGame/" + openedLessonNum + "/Model/xqc_x1", typeof(GameObject));
        coin = Instantiate (modelPreb) as GameObject;
        yield return null;
        modelPreb = null;
        coin.transform.parent = modelCamera.transform;

        modelAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);

        // Slot 0 becomes the visible target image and slot 2 the mask source; the order matters
        // only in that both must be set before loadingOver.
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

        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/xqc_qc1", typeof(Texture2D));
        yield return null;
        carTexture [0] = resources as Texture2D;
        resources = null;
        yield return null;

        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/xqc_qc2", typeof(Texture2D));
        yield return null;
        carTexture [1] = resources as Texture2D;
        resources = null;
        yield return null;

        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/xqc_qc3", typeof(Texture2D));
        yield return null;
        carTexture [2] = resources as Texture2D;
        resources = null;
        yield return null;

        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/xqc_qc4", typeof(Texture2D));
        yield return null;
        carTexture [3] = resources as Texture2D;
        resources = null;
        yield return null;

        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/xqc_qc5", typeof(Texture2D));
        yield return null;
        carTexture [4] = resources as Texture2D;
        resources = null;
        yield return null;



        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/zhichulai", typeof(AudioClip));
        yield return null;
        AudioClip audio1 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add (audio1.name, audio1);

        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/daojuchufa", typeof(AudioClip));
        yield return null;
        AudioClip audiodaoju1 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add (audiodaoju1.name, audiodaoju1);

        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/greatending", typeof(AudioClip));
        yield return null;
        AudioClip audio3 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add (audio3.name, audio3);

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

        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/shibai", typeof(AudioClip));
        yield return null;
        AudioClip audio8 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add (audio8.name, audio8);


        // Clips are fetched back by name, so "bgm" becomes the music and "zhichulai" the first
        // voice clip.
        bgmAS.clip = audioDict [audio6.name];
        gameAS.clip = audioDict [audio1.name];

        SetBtnFunc ();

        // Set before targetPlane gets its image and the loading screen hides, releasing Update's
        // gate.
        loadingOver = true;
        targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = targetImgTexture [0];
        loadingImg.SetActive (false);

    }

    /// <summary>
    /// Downloads (or reads from cache) the lesson bundle named by the "AB" plus lesson number
    /// entry, or a local file when abLocalDownload is set, then loads the same assets as
    /// LoadingModelFromResource from it.
    /// </summary>
    IEnumerator LoadingModelFromAssetBundle ()
    {
        if (aBURLJd == null) {
            // Falls back to the JSON stored in PlayerPrefs when field copying provided no table.
            aBURLJd = JsonMapper.ToObject (PlayerPrefs.GetString (ABJdOfStrStr));        
        }        

        print ("openedLessonNum:  " + openedLessonNum);
        string ResDownLoadPath = aBURLJd ["GAMESG"] ["AB" + openedLessonNum].ToString ();
        if (abLocalDownload) {
            ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggame" + openedLessonNum + "ab";
        }
        resBundle = WWW.LoadFromCacheOrDownload (ResDownLoadPath, 1);
        yield return resBundle;
        // On failure the buttons are still wired and the loading screen hidden so the player can
        // leave, but loadingOver stays false and the game never starts.
        if (resBundle.error != null) {
            Debug.Log ("ab 加载 出错  !!!!!   " + resBundle.error);
            SetBtnFunc ();
            loadingImg.SetActive (false);
            yield break;
        }
        if (resBundle.isDone) {

            AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync ("xqc_1103", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            model = Instantiate (modelPreb) as GameObject;
            yield return null;
            modelPreb = null;

            model.transform.parent = modelCamera.transform;
            model.transform.localPosition = new Vector3 (0, -0.075f, 0.75f);
            model.transform.localEulerAngles = new Vector3 (0, -180, 0);
            model.transform.localScale = new Vector3 (1.09f, 1.09f, 1f);
             
            modelPrebReq = resBundle.assetBundle.LoadAssetAsync ("BackGround", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            Background = Instantiate (modelPreb) as GameObject;
            Background.SetActive (false);
            yield return null;
            modelPreb = null;



            Background.transform.parent = modelCamera.transform;
            Background.transform.localPosition = new Vector3 (0, 0, 0);
            Background.transform.localEulerAngles = new Vector3 (0, 0, 0);
            Background.transform.localScale = new Vector3 (1, 1, 1);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync ("xqc_x1", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            coin = Instantiate (modelPreb) as GameObject;
            // The coin and car templates are deactivated; BackgroundCtrl activates each copy it
            // makes.
            coin.SetActive (false);
            yield return null;
            modelPreb = null;

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync ("xqc_x2", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            enemyCar = Instantiate (modelPreb) as GameObject;
            enemyCar.SetActive(false);
            yield return null;
            modelPreb = null;

            modelAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);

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

            resources = resBundle.assetBundle.LoadAsset ("xqc_qc1", typeof(Texture2D));
            yield return null;
            carTexture [0] = resources as Texture2D;
            resources = null;
            yield return null;

            resources = resBundle.assetBundle.LoadAsset ("xqc_qc2", typeof(Texture2D));
            yield return null;
            carTexture [1] = resources as Texture2D;
            resources = null;
            yield return null;

            resources = resBundle.assetBundle.LoadAsset ("xqc_qc3", typeof(Texture2D));
            yield return null;
            carTexture [2] = resources as Texture2D;
            resources = null;
            yield return null;

            resources = resBundle.assetBundle.LoadAsset ("xqc_qc4", typeof(Texture2D));
            yield return null;
            carTexture [3] = resources as Texture2D;
            resources = null;
            yield return null;

            resources = resBundle.assetBundle.LoadAsset ("xqc_qc5", typeof(Texture2D));
            yield return null;
            carTexture [4] = resources as Texture2D;
            resources = null;
            yield return null;



            resources = resBundle.assetBundle.LoadAsset ("daojuchufa", typeof(AudioClip));
            yield return null;
            AudioClip audiodaoju1 = resources as AudioClip;
            resources = null;
            yield return null;
            audioDict.Add (audiodaoju1.name, audiodaoju1);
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

            resources = resBundle.assetBundle.LoadAsset ("shibai", typeof(AudioClip));
            yield return null;
            AudioClip audio8 = resources as AudioClip;
            resources = null;
            yield return null;
            audioDict.Add (audio8.name, audio8);


            bgmAS.clip = audioDict [audio6.name];
            gameAS.clip = audioDict [audio1.name];
    
            SetBtnFunc ();

            // Set before a yielded frame so Update can begin while the loading image is still up
            // for that frame.
            loadingOver = true;
            targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = targetImgTexture [0];
            yield return null;

            loadingImg.SetActive (false);
            // Unload(false) frees the bundle while keeping the instantiated objects and loaded
            // textures and clips.
            resBundle.assetBundle.Unload (false);

            print ("AB loadingOver");
        }
    }

    /// <summary>
    /// Starts gameplay: MainCar steers the model, BackgroundCtrl scrolls and spawns, and
    /// GameControl on this object copies the manager's fields and builds the score UI. The model's
    /// z is moved to 0.79 and the background shown, which begins spawning.
    /// </summary>
    public void AddComponentToModel ()
    {
        model.AddComponent<MainCar> ();
        Background.AddComponent<BackgroundCtrl> ();
        gameObject.AddComponent<GameControl> ();
        model.transform.localPosition = new Vector3 (0, -0.075f, 0.79f);
        Background.SetActive (true);
    }

    #endregion




    /// <summary>
    /// On the background object: scrolls two child textures and spawns one traffic car every 6 s
    /// and one coin at alternating gaps, each copied from the manager's templates and placed under
    /// the background's parent.
    /// </summary>
    public class BackgroundCtrl : MonoBehaviour
    {

        float timer = 6;
        float timerOfCoin = 1.5f; 
        float timeSpacing = 4;

        int x = 1;



        void FixedUpdate ()
        {
            // Only the x offsets grow, by 1/15 and 1/3 per second, so child 1 scrolls five times
            // faster than child 0.
            transform.GetChild (0).GetComponent<Renderer> ().material.mainTextureOffset = new Vector2 
                                                                                              (transform.GetChild (0).GetComponent<Renderer> ().material.mainTextureOffset.x 
                                                                                              + Time.deltaTime / 15, 0);
            transform.GetChild (1).GetComponent<Renderer> ().material.mainTextureOffset = new Vector2
                                                                                              (transform.GetChild (1).GetComponent<Renderer> ().material.mainTextureOffset.x
                                                                                              + Time.deltaTime / 3, 0);

            // timer starts at 6, so the first car appears on the first physics step and later ones
            // 6 s apart.
            timer += Time.deltaTime;
            if (timer > 6) {
                // The integer Random.Range excludes 3, giving lane 0, 1 or 2, and the loop creates
                // a car only for the matching index.
                int m = UnityEngine.Random.Range (0, 3);

                for (int i = 0; i < 3; i++) {
                    if (m == i) {
                        GameObject tempCar = Instantiate (SGGameManager20.Instance.enemyCar);
                        tempCar.AddComponent<EnemyCar> ();
                        tempCar.GetComponent<EnemyCar> ().IsCoin = false;
                        tempCar.GetComponent<EnemyCar> ().NumWay = i;
                        // X is the lane the car moves to later: lane 0 picks 1 or 2, lane 2 picks
                        // 0 or 1, and lane 1 picks 0, 1 or 2, where 1 means staying put.
                        if (i == 0) {
                            tempCar.GetComponent<EnemyCar> ().X = UnityEngine.Random.Range (1, 3);
                        } else if (i == 1) {
                            tempCar.GetComponent<EnemyCar> ().X = UnityEngine.Random.Range (0, 3);
                        } else {
                            tempCar.GetComponent<EnemyCar> ().X = UnityEngine.Random.Range (0, 2);
                        }

                        tempCar.transform.GetChild (1).transform.GetComponent<Renderer> ().material.mainTexture = SGGameManager20.Instance.carTexture [UnityEngine.Random.Range (0, 5)];
                        tempCar.transform.SetParent (transform.parent);
                        tempCar.SetActive (true);
                        tempCar.transform.localEulerAngles = new Vector3 (0, 180, 0);
                        // Lane i sits at y = -0.075 * i and z = 0.8 - 0.02 * i, so lane 2 is at y
                        // -0.15 and z 0.76; every spawn starts at x 0.41.
                        tempCar.transform.localPosition = new Vector3
                                                              (0.41f, 
                                                              -0.075f * i, 
                                                              0.8f - i * 0.02f);
                        tempCar.transform.localScale = new Vector3 (1, 1, 1);
                    }
                }
                timer = 0;
            }

            timerOfCoin += Time.deltaTime;
            if (timerOfCoin > timeSpacing) {
            
                timerOfCoin = 0;

                // x flips sign each time, so the gap alternates: 4 becomes 2, then 4 again. With
                // timerOfCoin starting at 1.5, the first coin comes after about 2.5 s, then gaps
                // of 2 s and 4 s alternate.
                timeSpacing = timeSpacing - 2 * x;
                x = -x;

                int n = UnityEngine.Random.Range (0, 3);
                for (int j = 0; j < 3; j++) {
                    if (n == j) {
                        // Coins use the same lane formula and EnemyCar with IsCoin set, which
                        // skips the lane change; NumWay stays at its default 0.
                        GameObject tempCar = Instantiate (SGGameManager20.Instance.coin);
                        tempCar.AddComponent<EnemyCar> ();
                        tempCar.GetComponent<EnemyCar> ().IsCoin = true;
                        tempCar.transform.SetParent (transform.parent);                 
                        tempCar.SetActive (true);
                        tempCar.transform.localEulerAngles = new Vector3 (0, 180, 0);
                        tempCar.transform.localPosition = new Vector3
                                                              (0.41f, 
                                                              -0.075f * j, 
                                                              0.8f - j * 0.02f);
                        tempCar.transform.localScale = new Vector3 (1, 1, 1);
                    }
                }
            }
                   
                    
        }
    }

    /// <summary>
    /// Player car on the model: Update reads the arrow keys and picks a target, FixedUpdate eases
    /// toward it, and both stop once GameControl reports game over.
    /// </summary>
    public class MainCar : MonoBehaviour
    {
        private bool isUpMove = false;
        private bool isDownMove = false;
        private Vector3 tempPos;
        float timer;


        void Update ()
        {
            if (GameControl.gameControl.isGameOver) {
                return;
            }
            if (Input.GetKeyDown (KeyCode.UpArrow)) {
                SGGameManager20.Instance.GameAudioPlay ("yidong", false);
                // Lanes are recognised by exact y values; FixedUpdate snaps onto the target when
                // it gets close, so these tests succeed only when the car is settled, and presses
                // during a move play the sound but change nothing.
                if (transform.localPosition.y == -0.15f) {
                    isUpMove = true;
                    GetComponent<Animator> ().SetTrigger ("up");
                    // Each target sets both height and depth, so the depth changes along with the
                    // lane.
                    tempPos = new Vector3 (0, -0.075f, 0.77f);
                } else if (transform.localPosition.y == -0.075f) {
                    isUpMove = true;
                    GetComponent<Animator> ().SetTrigger ("up");
                    tempPos = new Vector3 (0, 0f, 0.79f);
                }
            }
            if (Input.GetKeyDown (KeyCode.DownArrow)) {
                SGGameManager20.Instance.GameAudioPlay ("yidong", false);
                if (transform.localPosition.y == 0f) {
                    isDownMove = true;
                    GetComponent<Animator> ().SetTrigger ("down");
                    tempPos = new Vector3 (0, -0.075f, 0.79f);
                } else if (transform.localPosition.y == -0.075f) {
                    isDownMove = true;
                    GetComponent<Animator> ().SetTrigger ("down");
                    tempPos = new Vector3 (0, -0.15f, 0.77f);
                }
            }

        }

        void FixedUpdate ()
        {
            if (GameControl.gameControl.isGameOver) {
                return;
            }

            // Each step covers 10% of the remaining distance, so a 0.075 lane change drops below
            // the 0.001 snap distance after about 41 steps, roughly 0.8 s at a 0.02 s fixed step.
            if (isUpMove) {
                transform.localPosition = Vector3.Lerp (transform.localPosition, tempPos, 0.1f);
                if (Vector3.Distance (transform.localPosition, tempPos) < 0.001f) {
                    transform.localPosition = tempPos;
                    isUpMove = false;
                }
            }
            if (isDownMove) {
                transform.localPosition = Vector3.Lerp (transform.localPosition, tempPos, 0.1f);
                if (Vector3.Distance (transform.localPosition, tempPos) < 0.001f) {
                    transform.localPosition = tempPos;
                    isDownMove = false;
                }
            }
        }

    }


    /// <summary>
    /// Moving traffic car or coin: drives across the screen, may change lane once, and on reaching
    /// the player's lane in the hit zone scores, plays sound and triggers animations before being
    /// destroyed.
    /// </summary>
    public class EnemyCar : MonoBehaviour
    {
        public bool IsCoin {
            get {
                return isCoin;
            }
            set {
                isCoin = value;
            }
        }

        public int NumWay {
            get {
                return numWay;
            }
            set {
                numWay = value;
            }
        }

        public int X {
            get {
                return x;
            }
            set {
                x = value;
            }
        }

        private bool isCoin;
        private int numWay;
        private int x;
        private bool toggleWay;
        /// <summary>
        /// Makes the lane change start only once, the first step the car passes x 0.25.
        /// </summary>
        private bool fristToggle = true;

        void FixedUpdate ()
        {
            // Game over removes every remaining car and coin on its next physics step.
            if (GameControl.gameControl.isGameOver) {
                Destroy (gameObject);
                return;
            }
            // Destroy takes effect at the end of the frame, so the rest of this step still runs.
            if (transform.localPosition.x < -0.39f) {
                Destroy (gameObject);
            }
            // Coins never change lane.
            if (transform.localPosition.x < 0.25f && fristToggle && !IsCoin) {
                toggleWay = true;
                fristToggle = false; 
            } 

            // Moves along local y toward the target lane X and snaps y and z onto that lane's
            // values once it passes it; lane 0 moves down, lane 2 up.
            if (toggleWay) {
                if (NumWay == 0) {
                    transform.Translate (0, -Time.deltaTime / 10, 0);
                    if (transform.localPosition.y < -0.075f * X) {
                        transform.localPosition = new Vector3 (transform.localPosition.x,
                            -0.075f * X,
                            0.8f - X * 0.02f);
                        toggleWay = false;
                    } 

                }
                // In the middle lane the speed is scaled by X - 1: X 2 moves down, X 0 moves up
                // (the two negatives cancel), and X 1 stays put and never ends the change.
                if (NumWay == 1) {
                    Debug.Log (X);
                    transform.Translate (0, -Time.deltaTime / 10 * (X - 1), 0);
                    if (transform.localPosition.y < -0.075f * X && X - 1 > 0) {
                        transform.localPosition = new Vector3 (transform.localPosition.x,
                            -0.075f * X,
                            0.8f - X * 0.02f);
                        toggleWay = false;
                    } 
                    if (transform.localPosition.y > -0.075f * X && X - 1 < 0) {
                        transform.localPosition = new Vector3 (transform.localPosition.x,
                            -0.075f * X,
                            0.8f - X * 0.02f);
                        toggleWay = false;
                    }
                }
                if (NumWay == 2) {
                    transform.Translate (0, Time.deltaTime / 10, 0);
                    if (transform.localPosition.y > -0.075f * X) {
                        transform.localPosition = new Vector3 (transform.localPosition.x,
                            -0.075f * X,
                            0.8f - X * 0.02f);
                        toggleWay = false;
                    }
                }
                
                
            }
            // The car is yawed 180 degrees, so positive movement on its own x axis lowers its
            // local x: at 0.1 units per second it crosses from 0.41 to -0.39 in about 8 s.
            transform.Translate (Time.deltaTime / 10, 0, 0);
            if (!IsCoin) {
                if (transform.localPosition.x > -0.245f) {
                    if (transform.localPosition.x < -0.03f) {
                        // Lanes are 0.075 apart, so the 0.025 tolerance matches only the player's
                        // lane or a player caught mid-move near it.
                        if (Math.Abs (transform.localPosition.y - SGGameManager20.Instance.model.transform.localPosition.y) <= 0.025f) {
                            ScoreMananger.Instance.subPoint ();
                            SGGameManager20.Instance.GameAudioPlay ("shibai", false);
                            SGGameManager20.Instance.model.GetComponent<Animator> ().SetTrigger ("collision");
                            GetComponent<Animator> ().SetTrigger ("collision");
                            // Disabling this component stops further FixedUpdate calls, so a hit
                            // counts once while the collision animation plays before destruction.
                            gameObject.GetComponent<EnemyCar> ().enabled = false;
                            Destroy (gameObject, 1.5f);
                            return;
                        }
                    }
                }
            } else {
                // Coins use a narrower window, -0.12 to -0.03 in x, than traffic does.
                if (transform.localPosition.x > -0.12f) {
                    if (transform.localPosition.x < -0.03f) {
                        if (Math.Abs (transform.localPosition.y - SGGameManager20.Instance.model.transform.localPosition.y) <= 0.025f) {
                            SGGameManager20.Instance.GameAudioPlay ("daojuchufa", false);
                            ScoreMananger.Instance.addPoint ();
                            SGGameManager20.Instance.model.GetComponent<Animator> ().SetTrigger ("money");
                            GetComponent<Animator> ().SetTrigger ("money");
                            gameObject.GetComponent<EnemyCar> ().enabled = false;
                            Destroy (gameObject, 0.8f);
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// Added to the inactive game UI by GameControl, so its Awake and OnEnable run only when the UI
    /// is activated, after gameManager has been assigned; it runs the 60-second countdown, the
    /// score text and the star result.
    /// </summary>
    public class ScoreMananger : MonoBehaviour
    {
        public static ScoreMananger Instance;


        /// <summary>
        /// GameObject holding SGGameManager20 and GameControl; messages are sent to both through
        /// SendMessage.
        /// </summary>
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

        /// <summary>
        /// Countdown pauses while false; Awake sets it true.
        /// </summary>
        public bool isGameStart;
        public int point;

        private bool greatEnding;

        void Awake ()
        {            
            Instance = this;
            // SetValue must run before the listeners are added, because it binds win_quite and
            // win_again from the children.
            SetValue ();
            win_quite.GetComponent<Button> ().onClick.AddListener (QuitBtnEnter);
            win_again.GetComponent<Button> ().onClick.AddListener (AgainBtnEnter);
            isGameStart = true;
        }

        /// <summary>
        /// Every activation resets the score and restarts the countdown.
        /// </summary>
        void OnEnable ()
        {
            point = 0;
            pointText.GetComponent<Text> ().text = point.ToString ();
            scoreText.GetComponent<Text> ().text = point.ToString ();
            StartGame ();
        }

        public void StartGame ()
        {
            timeSlider.GetComponent<Slider> ().minValue = 0;
            timeSlider.GetComponent<Slider> ().maxValue = 60;
            timeSlider.GetComponent<Slider> ().value = 60;
            winImg.SetActive (false);
            StartCoroutine (CountDownTime ());
        }

        /// <summary>
        /// Takes 0.1 from the slider every 0.1 s, so a full run lasts about 60 s plus frame
        /// overshoot.
        /// </summary>
        IEnumerator CountDownTime ()
        {
            while (timeSlider.GetComponent<Slider> ().value > 0) {       
                yield return new WaitForSeconds (0.1f);
                if (isGameStart) {
                    timeSlider.GetComponent<Slider> ().value -= 0.1f;
                }
            }
            yield return null;
            // More than 12 points, for example 13, sends "GreatEnding" and waits 5 s before the
            // result; 12 goes straight to GameOver.
            if (point > 12) {
                greatEnding = true;
            }
            if (greatEnding) {
                gameManager.SendMessage ("GreatEnding");
                yield return new WaitForSeconds (5f);
            }
            GameOver ();
        }

        public void GameOver ()
        {
            gameManager.SendMessage ("GameOver");
            winImg.SetActive (true);
            showStar ();
            EventSystem.current.SetSelectedGameObject (win_again);
        }

        public void addPoint ()
        {
            point++;
            pointText.GetComponent<Text> ().text = point.ToString ();
            scoreText.GetComponent<Text> ().text = point.ToString ();
        }

        /// <summary>
        /// The score never drops below zero.
        /// </summary>
        public void subPoint ()
        {
            if (point > 0) {
                point--;
                pointText.GetComponent<Text> ().text = point.ToString ();
                scoreText.GetComponent<Text> ().text = point.ToString ();
            }
        }

        /// <summary>
        /// Stars by score: 0 gives 0, 1 to 3 gives 1, 4 to 7 gives 2, 8 to 11 gives 3, 12 to 14
        /// gives 4, and 15 or more gives 5.
        /// </summary>
        public void showStar ()
        {
            print ("point: " + point);
            if (point == 0) {
                StartCoroutine (SetStar (0));
            } else if (point > 0 && point < 4) {
                StartCoroutine (SetStar (1));
            } else if (point >= 4 && point < 8) {
                StartCoroutine (SetStar (2));
            } else if (point >= 8 && point < 12) {
                StartCoroutine (SetStar (3));
            } else if (point >= 12 && point < 15) {
                StartCoroutine (SetStar (4));
            } else {
                StartCoroutine (SetStar (5));
            }
        }

        private void AgainBtnEnter ()
        {
            // Reloads the current scene, which rebuilds the manager and reloads all assets.
            SceneManager.LoadScene (SceneManager.GetActiveScene ().name);
        }

        private void QuitBtnEnter ()
        {
            gameManager.SendMessage ("quitBtnEneter");
        }

        /// <summary>
        /// Hides every child of score, then shows the first level of them one per second; score
        /// needs at least as many children as the level.
        /// </summary>
        private IEnumerator SetStar (int level)
        {
            for (int i = 0; i < score.transform.childCount; i++) {
                score.transform.GetChild (i).gameObject.SetActive (false);
            }

            for (int i = 0; i < level; i++) {
                yield return new WaitForSeconds (1);
                score.transform.GetChild (i).gameObject.SetActive (true);
            }
        }

        /// <summary>
        /// Binds each public GameObject field to the child (inactive ones included) whose name
        /// equals the field name or the field name plus "(Clone)"; if several match, the last one
        /// wins.
        /// </summary>
        private void SetValue ()
        {
            Transform[] objs = gameObject.GetComponentsInChildren<Transform> (true);
            for (int i = 0; i < objs.Length; i++) {
                foreach (System.Reflection.FieldInfo field in this.GetType().GetFields()) {
                    if (field.FieldType == objs [i].gameObject.GetType ()) {
                        if (objs [i].name == field.Name || objs [i].name == field.Name + "(Clone)") {
                            field.SetValue (this, (objs [i].gameObject));
                        }
                    }
                }
            }

            // Reads the sprite and quit dialog from components on gameManager, so those must
            // already hold them.
            objSprite = gameManager.GetComponent<SGGameManager20> ().objSprite;
            objectImg.GetComponent<Image> ().sprite = objSprite;
            objImg.GetComponent<Image> ().sprite = objSprite;
            quitImg = gameManager.GetComponent<GameControl> ().quitImg;
        }


    }

    /// <summary>
    /// Added to the manager's object when gameplay starts; copies the manager's public fields by
    /// name, owns the game-over flag that MainCar and EnemyCar read, and receives the GreatEnding
    /// and GameOver messages from ScoreMananger.
    /// </summary>
    public class GameControl : MonoBehaviour
    {
        /// <summary>
        /// Set in Start; MainCar and EnemyCar read isGameOver through it on every step.
        /// </summary>
        public static GameControl gameControl;
        public Mat rgbaMat;
        CascadeClassifier cascade;
        MatOfRect faces;
        OpenCVForUnity.Rect[] faceRects;
        Texture2D texture;
        Color32[] colors;
        Color32[] faceColors;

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
        Vector3 modelPos;
        AnimatorStateInfo gameAniState;
        int tempAniStateInt;
        float rgTime;

        Component SGGameManager;
        Point center = new Point (0.5, 0.5);
        bool inited;
        bool isModelMoving = false;
        /// <summary>
        /// Once true, MainCar ignores input and movement and every EnemyCar destroys itself.
        /// </summary>
        public bool isGameOver;
        int tempDirect;




        void Start ()
        {
            gameControl = this;
            // Copies model, gameUI, quitImg, audioDict, gameAS and the other same-named public
            // fields from the manager before the UI is built.
            GetGameObjectFromManager ();

            Screen.sleepTimeout = SleepTimeout.NeverSleep;        
            rgbaMat = new Mat ();
            rgTime = 0;
            StartCoroutine (InitGameUI ());
        }

        void Update ()
        {
            if (!inited) {
                return;
            }
        }

        /// <summary>
        /// Stops play, moves the model to a fixed pose, triggers "shengli" and plays the
        /// "greatending" clip during ScoreMananger's 5 s wait.
        /// </summary>
        void GreatEnding ()
        {
            print ("GreatEnding!!!!!!!");
            isGameOver = true;
            model.transform.localPosition = new Vector3 (0, -0.09f, 0.8f);
            model.GetComponent<Animator>().SetTrigger ("shengli");
            gameAS.clip = audioDict ["greatending"];
            gameAS.Play ();

        }

        /// <summary>
        /// Hides the quit dialog and the model while the win screen is shown.
        /// </summary>
        void GameOver ()
        {
            isGameOver = true;
            print ("GameOver!!!!!!!!");
            quitImg.SetActive (false);
            model.SetActive (false);

        }



        /// <summary>
        /// Waits one frame, then adds ScoreMananger and sets gameManager before activating the UI,
        /// because ScoreMananger's Awake reads gameManager.
        /// </summary>
        private IEnumerator InitGameUI ()
        {
            
            yield return null;
            scoreMananger = gameUI.AddComponent<ScoreMananger> ();
            scoreMananger.gameManager = gameObject;
            gameUI.SetActive (true);
        }


        /// <summary>
        /// Records the model's state hash so any checks run only on a change of state.
        /// </summary>
        void AniamtorCheck ()
        {
            gameAniState = model.GetComponent<Animator> ().GetCurrentAnimatorStateInfo (0);
            if (tempAniStateInt == gameAniState.fullPathHash) {
                return;
            }

            if (gameAniState.IsName ("chenggong")) {
            }
            tempAniStateInt = gameAniState.fullPathHash;
        }

        /// <summary>
        /// Returns a random value from 0 to 1.5, but a value of at least 1.2 is followed by 4, and
        /// after 4 a fresh value is drawn: 1.3 gives 4 on the next call, then a new random number.
        /// </summary>
        public float GetInitTime ()
        {
            if (rgTime == 4) {
                rgTime = UnityEngine.Random.Range (0, 1.5f);
            }

            if (rgTime >= 1.2f) {
                rgTime = 4;
            } else {
                rgTime = UnityEngine.Random.Range (0, 1.5f);
            }
            print ("rgTime:  " + rgTime);
            return rgTime;
        }



        void GetGameObjectFromManager ()
        {
            foreach (Component comp in GetComponents<Component>()) {
                // Any component whose type name contains "SGGameManager" qualifies; the last one
                // found is used.
                if (comp.GetType ().Name.Contains ("SGGameManager")) {
                    SGGameManager = comp;
                }
            }

            foreach (System.Reflection.FieldInfo fieldGM in SGGameManager.GetType().GetFields()) {
                foreach (System.Reflection.FieldInfo field in this.GetType().GetFields()) {
                    if (fieldGM.Name == field.Name) {
                        if (fieldGM.Name == "ResDownLoadPath" || fieldGM.Name == "ddGuideModelPath") {
                            if (fieldGM.GetValue (SGGameManager).ToString () != string.Empty) {    
                                field.SetValue (this, fieldGM.GetValue (SGGameManager));
                            }
                        } else {
                            field.SetValue (this, fieldGM.GetValue (SGGameManager));
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Serves one phone client over TCP: Awake starts the UDP announcement, Start listens, the
    /// accept callback hands the socket to Update, and Update parses framed messages, decodes
    /// images into texture and answers text commands.
    /// </summary>
    public class ServerForCamera : MonoBehaviour
    {
        Socket serverSocket;
        Socket serverRevSocket;
        byte[] result;
        private int nclientId;
        private bool needSend;
        /// <summary>
        /// Only key 0 is used, so at most one client is held; the key is removed before each new
        /// accept.
        /// </summary>
        Dictionary<int, Socket> clients = new Dictionary<int, Socket> ();
        public GameObject serverBroadcast;
        public GameObject targetPlane;
        public GameObject GameManager;
        public float ctime;
        public float sendingInterval;

        public int maxSize = 1024;
        public int myProt = 8885;
        public string host = "0.0.0.0";
        /// <summary>
        /// Received bytes waiting to be parsed into messages.
        /// </summary>
        public List<byte> que = new List<byte> ();
        public RawImage rimg;
        public bool needShowShutterBtn;
        public bool realTimeSending;
        public InputField inputSendingInterval;

        private Texture2D newTexture;
        public Texture2D texture;
        /// <summary>
        /// Frames without a message while images are expected; reset to -200, it passes 100 after
        /// 301 such frames, about 5 s at 60 fps.
        /// </summary>
        private int time1 = -200;
        bool _init = false;
        public bool clientConnected = false;
        /// <summary>
        /// Set on the accept callback's thread and consumed by Update, so the Unity-side work runs
        /// on the main thread.
        /// </summary>
        bool firstClientConnected;
        bool clientLost = false;
        bool getTexture;

        int checkingTime;

        /// <summary>
        /// The broadcaster is active as soon as it is added, so its OnEnable starts announcing
        /// right away.
        /// </summary>
        void Awake ()
        {
            serverBroadcast = new GameObject ("broadcast");
            serverBroadcast.transform.parent = gameObject.transform;
            serverBroadcast.AddComponent<SvrBroadcast> ();
            targetPlane = GameObject.Find ("targetPlane");
        }

        // Use this for initialization
        void Start ()
        {
            initServer ();
        }

        public void initServer ()
        {
            serverBroadcast.SetActive (true);
            // A 1x1 placeholder that LoadImage later resizes to each received image.
            texture = new Texture2D (1, 1);
            result = new byte[maxSize];
            IPAddress ip = IPAddress.Parse (host);
            serverSocket = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Binds to every local interface on the port in myProt; the listen backlog is 10.
            serverSocket.Bind (new IPEndPoint (ip, myProt));
            //accepting start
            serverSocket.Listen (10);
            serverSocket.BeginAccept (new AsyncCallback (Accept), serverSocket);

            Debug.Log (string.Format ("启动监听{0}成功", serverSocket.LocalEndPoint.ToString ()));

        }
        // Update is called once per frame
        void Update ()
        {
            // First Update after a connection: greets the client and turns on receiving.
            if (firstClientConnected) {
                firstClientConnected = false;
                sendAllClient (Encoding.Default.GetBytes ("ServerAccept"), 1);

                clientConnected = true;
            }


            if (clientConnected) {
                checkingTime += 1;
                // Drains the socket into que, then the loop below takes out every complete
                // message.
                tryRecv ();
                while (true) {
                    Msg msg = tryGetMsg ();
                    if (msg == null) {
                        // The silence timeout counts only while images are expected and the client
                        // is not already marked lost.
                        if (getTexture && !clientLost) {
                            time1 = time1 + 1;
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
                    // Type 0 carries encoded image bytes; each one resets the silence counter.
                    if (msg.types == 0) {                    
                        time1 = -200;
                        texture.LoadImage (msg.data);
                    } else if (msg.types == 1) {
                        string str = Encoding.Default.GetString (msg.data);
                        print (Encoding.Default.GetString (msg.data));
                        switch (str) {
                        case "ClientReady":
                            
                            // Acts only while the broadcaster is active, so a repeated
                            // "ClientReady" is ignored until the link resets.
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
                        // Sends the image shown on targetPlane back to the phone.
                        case "GetTempletImg":
                            print ("SendTargetImg!!!!");
                            SendTargetImg ();

                            break;
                        // Same reset as CloseSocket without the shutdown step: drop the client,
                        // restart the announcement and wait for a new connection.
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
                            // CloseSocket clears que, so the next tryGetMsg returns null and the
                            // loop ends.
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

        public void SendTargetImg ()
        {
            // The target plane's texture must be a readable Texture2D for EncodeToPNG.
            Texture2D a = targetPlane.GetComponent<MeshRenderer> ().material.mainTexture as Texture2D;
            print (a.format);
            sendAllClient (a.EncodeToPNG (), 0);
        }

        public void GetTextureFromClient ()
        {
            getTexture = true;

            sendAllClient (Encoding.Default.GetBytes ("get texture"), 1);

        }

        public void ShowShutterBtn (bool needShowShutterBtn)
        {
            if (needShowShutterBtn) {
                sendAllClient (Encoding.Default.GetBytes ("show shutter button"), 1);
            } else {
                sendAllClient (Encoding.Default.GetBytes ("hide shutter button"), 1);
            }

        }

        public void StopGetTextureFromClient ()
        {
            getTexture = false;

            sendAllClient (Encoding.Default.GetBytes ("stop get texture"), 1);
        }

        /// <summary>
        /// Stops image polling, which also turns off the silence timeout, and tells the phone
        /// scanning is done.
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
        /// Runs on a pool thread; closing the listener ends a pending accept with
        /// ObjectDisposedException, which is swallowed.
        /// </summary>
        void Accept (IAsyncResult iar)
        {
            Socket sSocket = (Socket)iar.AsyncState;

            Socket client;
            try { client = sSocket.EndAccept (iar); } catch (ObjectDisposedException) { return; }
            if (client != null) {
                lock (clients) {
                    // Add throws if key 0 is still taken, so every reset removes it before
                    // accepting again.
                    clients.Add (0, client);
                }
                Debug.Log ("a new client is come.");

                firstClientConnected = true;

                serverRevSocket = clients [0];
            }
        }

        public void ServerReAccept ()
        {
            serverSocket.BeginAccept (new AsyncCallback (Accept), serverSocket);
        }

        public void CheckClienStillOn (string str)
        {
            sendAllClient (Encoding.Default.GetBytes (str), 1);
        }

        /// <summary>
        /// Reads up to maxSize bytes per call while data is waiting and appends them to que; any
        /// receive error marks the client lost and resets the link.
        /// </summary>
        void tryRecv ()
        {
            while (serverRevSocket.Available > 0) {
                try {
                    int count = serverRevSocket.Receive (result);
                    for (int i = 0; i < count; i++) {
                        que.Add (result [i]);
                    }
                } catch (Exception ex) {
                    UnityEngine.Debug.LogException (ex);
                    clientLost = true;
                    time1 = -200;
                    CloseSocket ();
                    break;
                }
            }
        }

        /// <summary>
        /// Frame layout: 4-byte length, 4-byte type, then payload, read with BitConverter in host
        /// byte order. A 1000-byte payload needs 1008 bytes buffered; then those bytes are removed
        /// and the message is returned.
        /// </summary>
        public Msg tryGetMsg ()
        {
            if (que.Count > 8) {
                byte[] intByte = que.GetRange (0, 4).ToArray ();
                int len = BitConverter.ToInt32 (intByte, 0);//读取长度

                byte[] typeBst = que.GetRange (4, 4).ToArray ();
                int types = BitConverter.ToInt32 (typeBst, 0);//读取类型
                // Lengths below zero or above 16 MiB reset the link and drop all buffered bytes.
                if (len < 0 || len > 16 * 1024 * 1024) {
                    print ("invalid message length: " + len);
                    CloseSocket ();
                    que.Clear ();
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
            }
            return null;

        }

        public void sendAllClient (string msg, int bytesType)
        {
            // Keys are copied first because sendMsg can call CloseSocket, which removes a client
            // during the loop.
            foreach (var item in new List<int> (clients.Keys)) {
                sendMsg (item, Encoding.ASCII.GetBytes (msg), bytesType);
            }
        }

        public void sendAllClient (byte[] msg, int bytesType)
        {
            foreach (var item in new List<int> (clients.Keys)) {
                sendMsg (item, msg, bytesType);
            }
        }

        void sendMsg (int cid, byte[] bs, int bytesType)
        {
            Socket c = clients [cid];
            Debug.Log ("myClientSocket.Connected:  " + c.Connected + " ,  Available: " + c.Available);
            try {
                // Writes the same length, type and payload layout that tryGetMsg reads.
                c.Send (BitConverter.GetBytes (bs.Length));
                c.Send (BitConverter.GetBytes (bytesType));
                c.Send (bs);
            } catch (Exception ex) {
                UnityEngine.Debug.LogException (ex);
                // A send error counts as a lost client only if the socket reports it is no longer
                // connected.
                if (!c.Connected) {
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
        /// Resets to waiting: shut down and close the client, free key 0, turn the announcement
        /// back on, accept again and drop buffered bytes.
        /// </summary>
        public void CloseSocket ()
        {
            print ("CloseSocket!!!");
            if (serverRevSocket == null) {
                return;
            }
            // Shutdown can throw on a socket that is already disconnected; the error is logged and
            // closing continues.
            try {
                serverRevSocket.Shutdown (SocketShutdown.Both);
            } catch (Exception ex) {
                UnityEngine.Debug.LogException (ex);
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
        /// Pausing drops the client. On resume, a connection accepted but not yet handled by Update
        /// is closed and accepting restarts.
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

        void OnDestroy ()
        {
            print ("OnDestroy!!!!!!!!!!");
            // Closing the listener ends any pending accept, which Accept handles.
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
    /// One framed message: payload length, type (0 image, 1 text) and payload bytes.
    /// </summary>
    public class Msg
    {
        public int len;
        public int types;
        public byte[] data;

        public Msg ()
        {
            len = 0;
            types = 0;
            data = null;
        }
    }

    /// <summary>
    /// Announces this device over UDP every 2 s from a worker thread until StopBroadcast, so the
    /// phone can find the server.
    /// </summary>
    public class SvrBroadcast : MonoBehaviour
    {
        /// <summary>
        /// Static, so every instance shares the same socket, target and payload.
        /// </summary>
        private static Socket sock;
        private static IPEndPoint iep1;
        private static byte[] data;
        Thread thread1;
        private Socket serverSocket;

        public string host = "0.0.0.0";
        bool startBroadcast;

        void OnEnable ()
        {
            sock = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            iep1 = new IPEndPoint (IPAddress.Parse (PlayerPrefs.GetString ("BroadcastAddress", IPAddress.Broadcast.ToString ())), 9050);
            string hostName = Dns.GetHostName ();//获取主机名

            IPAddress[] address = Dns.GetHostAddresses (hostName);
            string ipAddress = string.Empty;
            // Uses the first non-loopback IPv4 address; with none, nothing is sent and no thread
            // starts.
            for (int i = 0; i < address.Length; i++) {
                if (address [i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback (address [i])) {
                    print (address [i].ToString ());
                    ipAddress = address [i].ToString ();
                    break;
                }
            }
            if (ipAddress == string.Empty) {
                return;
            }
            string deviceName = SystemInfo.deviceModel;
            // Payload is the address, the "*DeviceName:*" marker and the device model.
            data = Encoding.Default.GetBytes (ipAddress + "*DeviceName:*" + deviceName);
            sock.SetSocketOption (SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            sock.SendTo (data, iep1);
            startBroadcast = true;
            // The loop runs on its own thread so the 2 s sleep never blocks the game.
            thread1 = new Thread (BroadcastMessage);
            thread1.Start ();

        }

        void BroadcastMessage ()
        {
            while (startBroadcast) {
                sock.SendTo (data, iep1);
                Thread.Sleep (2000);
                print ("send!!!!!!");
            }
        }

        /// <summary>
        /// Called by name through SendMessage; clearing the flag ends the loop and closing the
        /// socket stops sending.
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
        /// Deactivating the object stops a running thread and closes the socket; reactivating it
        /// runs OnEnable again with a fresh socket and thread.
        /// </summary>
        void OnDisable ()
        {
            if (thread1 != null && thread1.IsAlive) {
                thread1.Abort ();
                sock.Close ();
                print ("OnDisable!!!!!!");
            }
        }
    }
}
