/*
 * Runs a camera-driven car game. Each frame, Update takes an image from a local webcam or from a
 * phone streaming over TCP through ServerForCamera, mirrors it, and tests it for an orange shape
 * inside a mask built from the t3 image. After 0.2 s of matches the jdt animator reaches "over"
 * and ColorFoundedFunc reveals the car model. When the model animator enters "yidong",
 * AddComponentToModel starts the round: BackgroundCtrl spawns EnemyCar cars and coins across three
 * lanes, MainCar switches lanes, and ScoreMananger counts down 60 s. Nested classes share state
 * through the static Instance, and loadingOver gates Update until all assets are loaded.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Text;
using OpenCVForUnity;
using OpenCVForUnitySample;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using LitJson;
using DG.Tweening.Core;
using UnityEngine.SceneManagement;
using System.Threading;

public class SGGameManager15 : MonoBehaviour
{
    /// <summary>
    /// Set in Awake. BackgroundCtrl, MainCar and EnemyCar read shared state such as isCollision,
    /// model, coin, enemyCar and carTexture through this handle, so one manager is expected per
    /// scene.
    /// </summary>
    public static SGGameManager15 Instance;
    /// <summary>
    /// PlayerPrefs key holding a JSON string of bundle URLs. LoadingModelFromAssetBundle parses it
    /// only when aBURLJd was not already filled by the reflection copy.
    /// </summary>
    private string ABJdOfStrStr = "ABJdOfStr";
    private string openedLessonNumStr = "OpenedLessonNum";
    /// <summary>
    /// PlayerPrefs key for the camera flag. Start writes "true" to it just before testing it, so
    /// within Start the local-or-phone choice rests on the webcam device count alone.
    /// </summary>
    private string LeTVCameraCheckStr = "IsLetvCameraFound";
    /// <summary>
    /// Set to "true" by UnloadResources right before loading the LevelSG scene.
    /// </summary>
    private string isGameBackToLevelStr = "IsGameBackToLevel";

    /// <summary>
    /// Webcam adapter added to Quad at runtime, only when a local camera is present. Its rgbaMat is
    /// then the frame source in Update.
    /// </summary>
    public WebCamTextureToMatSample quadQTMat;
    /// <summary>
    /// Working frame for the current Update. It is filled from the phone texture or the webcam and
    /// then mirrored in place, so its contents change every frame.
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

    public GameObject model;
    public GameObject coin;
    public GameObject enemyCar;
    /// <summary>
    /// True during the one-second pause after hitting an enemy car. EnemyCar sets it and MainCar
    /// clears it; while it is set, the background stops scrolling, spawned objects stop moving and
    /// lane input is ignored.
    /// </summary>
    public bool isCollision;
    public List<GameObject> Num_List = new List<GameObject>();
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
    /// Clips keyed by AudioClip.name, filled by the loaders. Add throws if two clips share a name,
    /// and lookups such as "try", "yidong", "shibai" and "greatending" throw KeyNotFoundException
    /// when the key is absent.
    /// </summary>
    public Dictionary<string, AudioClip> audioDict;

    public Material faceMaterial;

    /// <summary>
    /// Has ten slots, but the loaders fill only index 0 (t1, shown on targetPlane) and index 2 (t3,
    /// whose alpha channel becomes the detection mask).
    /// </summary>
    public Texture2D[] targetImgTexture;
    public Texture2D[] huaTexture;
    /// <summary>
    /// Five car skins. BackgroundCtrl assigns one at random to each spawned enemy car.
    /// </summary>
    public Texture[] carTexture = new Texture[5];

    /// <summary>
    /// Parsed bundle URL table, indexed as ["GAMESG"]["AB" + lesson] for the model bundle and
    /// ["GAMESG"]["GAMEUI"] for the UI bundle.
    /// </summary>
    public JsonData aBURLJd;
    public bool abLocalDownload;
    /// <summary>
    /// Selects the loader. True loads from Resources; false loads from asset bundles.
    /// </summary>
    public bool resourceDownload;

    /// <summary>
    /// Kept after loading so UnloadResources can unload the model bundle when the scene is left.
    /// </summary>
    private WWW resBundle;
    private UnityEngine.Object resources;
    private UnityEngine.Object modelPreb;
    public AudioSource gameAS;

    public Sprite objSprite;

    public Material hua1Material;
    public Material hua2Material;

    /// <summary>
    /// Created only when no local webcam is found. Update null-checks it before reading its texture
    /// or connection flag.
    /// </summary>
    public ServerForCamera camServer;
    public GameObject serverForCameraObj;
    public GameObject broadCastObj;
    public bool openCamServer;

    /// <summary>
    /// Fixed to 15 in Start. It forms both the Resources folder path and the bundle key "AB15".
    /// </summary>
    private int openedLessonNum;
    private int openedLevelNum;
    /// <summary>
    /// The component on this object whose type name is "GameObjMagSG". Its public fields are copied
    /// onto same-named fields here.
    /// </summary>
    private Component gameObjectManagerComp;

    private Texture2D texture;
    private Texture2D previewTexture;
    /// <summary>
    /// Allocated on the first frame that is at least 160 pixels wide. Null means the one-time size
    /// setup in Update has not run yet.
    /// </summary>
    private Color32[] colors;

    /// <summary>
    /// 160x90 binary mask derived from the alpha channel of t3. ColorTrack and DetectColor use it
    /// as the copyTo mask, so SetTargetRect must run before the first detection.
    /// </summary>
    private Mat targetMat;
    /// <summary>
    /// Set by ColorFoundedFunc. From then on Update skips detection and the jdt animation check
    /// entirely.
    /// </summary>
    private bool foundedTagetColor;
    /// <summary>
    /// Set at the end of a successful load. Until then Update only handles input.
    /// </summary>
    private bool loadingOver;
    /// <summary>
    /// Guards the one-time game start sequence in Update.
    /// </summary>
    private bool setGameControl;

    /// <summary>
    /// Last seen fullPathHash of the model animator. It starts at 1 so the first real state differs
    /// from it and gets examined.
    /// </summary>
    private int modelAniStateIndex = 1;
    /// <summary>
    /// Same role for the jdt animator; it also starts at 1 for the same reason.
    /// </summary>
    private int jdtAniStateIndex = 1;

    /// <summary>
    /// Set when the model animator enters "yidong". Update waits for it before starting the round.
    /// </summary>
    private bool isModelShowOver;

    CascadeClassifier cascade;
    MatOfRect faces;
    OpenCVForUnity.Rect[] faceRects;
    float faceFoundTime = 0f;

    private AnimatorStateInfo modelAniState;
    private AnimatorStateInfo jdtAniState;
    /// <summary>
    /// Seconds of accumulated detection. It climbs while frames match and drains at twice that rate
    /// while they do not, so short gaps do not reset progress.
    /// </summary>
    private float foundedTime = 0.0f;

    void Awake()
    {
        // Keeps the screen awake, since play is driven by the camera and remote keys rather than
        // by touch.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // Forces the camera flag to "true", so the checks in Start and Update read it as set.
        PlayerPrefs.SetString(LeTVCameraCheckStr, "true");

        materialArray = new Material[4];
        targetImgTexture = new Texture2D[10];
        huaTexture = new Texture2D[4];
        audioDict = new Dictionary<string, AudioClip>();

        openedLessonNum = 15;

        // Copies public fields from GameObjMagSG and starts the loader coroutines. It runs before
        // the GetComponent below because it can supply fields such as modelCamera.
        GetGameObjectFromManager();

        gameAS = modelCamera.GetComponent<AudioSource>();

        rgbMat = new Mat();

        // With no local webcam, the phone path is used: a notice is shown and the TCP server is
        // created.
        if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(LeTVCameraCheckStr) != "true")
        {
            initServerCamera();
            print("camera not found !!!");
        }
        else
        {
            // The webcam adapter lives on Quad, and Update reads frames from its rgbaMat.
            quadQTMat = Quad.AddComponent<WebCamTextureToMatSample>();
            print("camera found !!!");
        }

        // Starts targetPlane unmirrored. Update switches it to a -1 x scale once a phone texture
        // is attached.
        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1, 1);
    }

    // Update is called once per frame
    void Update()
    {
        // Input is handled every frame, even while loading, so Escape still works before assets
        // are ready.
        InputDetect();
        if (!loadingOver)
            return;

        // Runs once, the first frame after the model's show animation ends. It swaps gameAS to the
        // "try" clip, starts looping background music and attaches the gameplay components.
        if (!setGameControl && isModelShowOver)
        {
            setGameControl = true;
            gameAS.clip = audioDict["try"];
            gameAS.Play();
            bgmAS.loop = true;
            bgmAS.Play();
            AddComponentToModel();
        }


        // Continues only if a frame source exists. camServer.texture is created as a 1x1
        // placeholder in initServer, so it is non-null as soon as the server starts.
        if ((quadQTMat != null && quadQTMat.rgbaMat != null) || (camServer != null && camServer.texture != null))
        {

            // Phone path. The decoded texture is converted through a temporary Mat sized to the
            // texture each frame, because LoadImage in ServerForCamera can change the texture's
            // size.
            if (camServer != null && camServer.clientConnected)
            {
                Mat tmpMat = new Mat(camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
                Utils.texture2DToMat(camServer.texture, tmpMat);
                tmpMat.copyTo(rgbMat);
                tmpMat.release();
                // First phone frame after the lost screen. It hides the notice, sets the
                // orthographic size to 180, and attaches the phone texture to Quad once, mirroring
                // both Quad and targetPlane with a -1 x scale.
                if (cameraLostImg.activeSelf)
                {
                    cameraLostImg.SetActive(false);
                    mainCamera.GetComponent<Camera>().orthographicSize = 180;
                    if (Quad.GetComponent<MeshRenderer>().material.mainTexture == null)
                    {
                        Quad.GetComponent<MeshRenderer>().material.mainTexture = camServer.texture;
                        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1, 1);
                        Quad.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1, 1);
                    }

                }
            }
            else if (WebCamTexture.devices.Length != 0 && PlayerPrefs.GetString(LeTVCameraCheckStr) == "true")
            {
                quadQTMat.rgbaMat.copyTo(rgbMat);
            }
            else
            {
                if (!cameraLostImg.activeSelf)
                {
                    cameraLostImg.SetActive(true);
                }
                return;
            }

            // Flip code 1 mirrors around the vertical axis, so the image behaves like a mirror for
            // the player.
            Core.flip(rgbMat, rgbMat, 1);


            // One-time setup sized to the first usable frame. Frames narrower than 160 pixels are
            // skipped, for example the server's initial 1x1 texture before any image has arrived.
            if (colors == null)
            {
                if (rgbMat.width() < 160)
                    return;
                colors = new Color32[rgbMat.width() * rgbMat.height()];
                texture = new Texture2D(rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);
                previewTexture = new Texture2D(rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);
                mcamPlane.GetComponent<Renderer>().material.mainTexture = texture;
                previewPlane.GetComponent<Renderer>().material.mainTexture = previewTexture;

                print(Quad.transform.lossyScale);
                // targetPlane takes one tenth of Quad's local x and y scale, applied on its x and
                // z axes.
                targetPlane.transform.localScale = new Vector3(Quad.transform.localScale.x / 10, 1f, Quad.transform.localScale.y / 10);
                // The mask is built here, after loading has set targetImgTexture[2], which is
                // guaranteed by the loadingOver gate above.
                SetTargetRect();
            }

            if (!foundedTagetColor) {
                // 4:3 frames are center-cropped to 16:9 before shrinking. For example, 640x480 has
                // a ratio of 1.333, so the crop height is 0.5625*640 = 360, cutHeight =
                // (480-360)/2 = 60, the rect is (0,60,640,360), and the result is resized to
                // 160x90. Any other ratio, such as 1280x720, is resized directly.
                float proportion = (float)rgbMat.width() / (float)rgbMat.height();

                Mat newMat;
                if (proportion <= 1.4 && proportion >= 1.3) {
                    int cutHeight = (int)(rgbMat.height() - 0.5625f * rgbMat.width()) / 2;

                    OpenCVForUnity.Rect newRect = new OpenCVForUnity.Rect(0, cutHeight, rgbMat.width(), (int)(0.5625f * rgbMat.width()));
                    newMat = new Mat(rgbMat, newRect);
                    Imgproc.resize(newMat, newMat, new Size(160, 90));
                } else {
                    newMat = new Mat();
                    Imgproc.resize(rgbMat, newMat, new Size(160, 90));
                }

                // The frame is now the same 160x90 size as targetMat, which ColorTrack and
                // DetectColor require for masking.
                if (DetectColor(newMat, "orange"))
                {
                    // The counter stops growing once above 0.2. For example, at 60 fps (deltaTime
                    // of about 0.0167) it takes 13 matching frames to pass 0.2, and it then stays
                    // near 0.2 plus one frame.
                    if (foundedTime <= 0.2f)
                    {
                        foundedTime += Time.deltaTime;
                    }
			        print ("found!!!!!!" + foundedTime);

                    // Past the threshold, the jdt animator's "found" flag is set and its sound is
                    // started if it is not already playing.
                    if (foundedTime > 0.2f)
                    {
                        jdtModel.GetComponent<Animator>().SetBool("found", true);
                        if (!jdtModel.GetComponent<AudioSource>().isPlaying)
                        {
                            jdtModel.GetComponent<AudioSource>().Play();
                        }
                    }
                }
                else {
                    // A miss drains twice as fast as a match fills. From about 0.21, roughly 0.105
                    // s of misses reach 0, which clears "found" and stops the sound.
                    foundedTime -= Time.deltaTime * 2f;
                    if (foundedTime <= 0)
                    {
                        foundedTime = 0;
                        jdtModel.GetComponent<Animator>().SetBool("found", false);
                        if (jdtModel.GetComponent<AudioSource>().isPlaying)
                        {
                            jdtModel.GetComponent<AudioSource>().Stop();
                        }
                    }
                }
                 // Watches for the jdt animator entering "over", which calls ColorFoundedFunc and
                 // ends detection.
                 jdtModelAnimationContorl();
            }
        }

        // Runs every frame after loading, unless the early return for a missing camera was taken.
        modelAnimationContorl();
    }

    /// <summary>
    /// Prepares the phone-camera path. It shows the child named "noticeText_tongping" if it exists,
    /// or else builds a notice Text under cameraLostImg, then creates the ServerForCamera object,
    /// whose Awake and Start begin UDP broadcasting and TCP listening.
    /// </summary>
    void initServerCamera() {

        if (cameraLostImg.transform.Find("noticeText_tongping") != null)
        {
            cameraLostImg.transform.Find("noticeText_tongping").gameObject.SetActive(true);
        }
        else {
            GameObject noticeTextObj = new GameObject("noticeText");
            Text txt = noticeTextObj.AddComponent<Text>();
            // Borrows the font of the first Text under cameraLostImg, counting inactive ones. This
            // requires at least one Text child there, or indexing throws.
            txt.font = cameraLostImg.GetComponentsInChildren<Text>(true)[0].font;
            txt.fontSize = 15;
            txt.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
            txt.transform.parent = cameraLostImg.transform;
            noticeTextObj.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-60, -140, 0);
            noticeTextObj.GetComponent<RectTransform>().sizeDelta = new Vector2(317, 75);
            noticeTextObj.transform.localScale = new Vector3(1f, 1f, 1f);
        }

        serverForCameraObj = new GameObject("ServerForCamera");
        camServer = serverForCameraObj.AddComponent<ServerForCamera>();
    }

    /// <summary>
    /// Escape is handled in priority order: ignored while loading or while the win image shows; on
    /// the camera-lost screen it leaves the scene; with the quit dialog open it closes the dialog;
    /// otherwise it opens the dialog. Confirm keys press whatever button is currently selected.
    /// </summary>
    void InputDetect()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (loadingImg.activeSelf)
            {
                return;
            }
            else if (gameUI.transform.Find("winImg").gameObject.activeSelf)
            {
                return;
            }
            else if (cameraLostImg.activeSelf)
            {
                quitBtnEneter();
                return;
            }
            else if (quitImg.activeSelf)
            {
                quitImg.SetActive(false);
                return;
            }
            else
            {
                quitImg.SetActive(true);
            }
            // Reached only after opening the dialog. Selecting cancel makes a following confirm
            // press close the dialog rather than quit.
            EventSystem.current.SetSelectedGameObject(cancelBtn);
        }

        // The raw KeyCode value 10, A and L all act as confirm keys.
        KeyCode KC1 = (KeyCode)10;
        KeyCode KC2 = KeyCode.A;
        if (Input.GetKeyUp(KC1) || Input.GetKeyUp(KC2) || Input.GetKeyUp(KeyCode.L))
        {

            if (EventSystem.current.currentSelectedGameObject != null)
            {
                // The selected object must carry a Button; GetComponent returns null otherwise and
                // the Invoke throws.
                EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
            }
        }
    }

    /// <summary>
    /// Builds targetMat from t3's alpha channel (split index 3). With threshold 8 and
    /// THRESH_BINARY_INV, alpha values of 8 or below become 255 and higher values become 0, so for
    /// example alpha 0 maps to 255 and alpha 200 maps to 0. The transparent area becomes the region
    /// where detection happens. The image is then cropped like the camera frames and resized to
    /// 160x90 so the mask lines up with them.
    /// </summary>
    public void SetTargetRect()
    {
        Mat tmpTargetMat = new Mat(targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
        Utils.texture2DToMat(targetImgTexture[2], tmpTargetMat);
        List<Mat> list_src = new List<Mat>();
        Core.split(tmpTargetMat, list_src);
        targetMat = list_src[3];
        Imgproc.threshold(targetMat, targetMat, 8,255, Imgproc.THRESH_BINARY_INV);
        float proportion = (float)targetMat.width() / (float)targetMat.height();


        Mat newMat;
        if (proportion <= 1.4 && proportion >= 1.3)
        {
            int cutHeight = (int)(targetMat.height() - 0.5625f * targetMat.width()) / 2;

            OpenCVForUnity.Rect newRect = new OpenCVForUnity.Rect(0, cutHeight, targetMat.width(), (int)(0.5625f * targetMat.width()));
            print(cutHeight + "  , " + (16.0f / 9f)+ "  ,  " + targetMat.width() + " , " + targetMat.height()+"  ,  " + newRect );
            newMat = new Mat(targetMat, newRect);
        }
        else {
            // Non-4:3 images are used whole and stretched to 160x90.
            newMat = targetMat;
        }
        targetMat = newMat;
        Imgproc.resize(targetMat, targetMat, new Size(160, 90));
    }

    /// <summary>
    /// 检测颜色
    /// </summary>
    public bool DetectColor(Mat srcMat,string trackColor)
    {
        bool returnBool = false;
        Mat match_fishMat =ColorTrack(srcMat, trackColor);
        Mat match_fishMask = new Mat();
        match_fishMat.copyTo(match_fishMask, targetMat);
        Mat imageMat = new Mat();
        // A separate copy is made because each findContours call gets its own input image.
        match_fishMask.copyTo(imageMat);

        //生成黑色模板Mat
        List<MatOfPoint> contours1 = new List<MatOfPoint>();
        Mat hierarchy1 = new Mat();
        Imgproc.findContours(match_fishMask, contours1, hierarchy1, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);
        //生成白色实际图Mat
        List<MatOfPoint> contours2 = new List<MatOfPoint>();
        Mat hierarchy2 = new Mat();
        Imgproc.findContours(imageMat, contours2, hierarchy2, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);
        if (contours1.Count > 1 && contours2.Count == 1)
        {
            returnBool = true;
        }

        return returnBool;
    }

    /// <summary>
    /// 获取减法
    /// </summary>
    public Mat ColorTrack(Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar)
    {
        #region ***颜色跟踪***

        Mat imgMat = new Mat();
        //对Hue图像进行二值化处理，设置处于bue和woot之间的为白色，不在其之间的为黑色
        Mat dstMat = new Mat();
        Mat dst1 = new Mat();
        Mat dst2 = new Mat();
        //压缩图像（加快检测速度）
        Imgproc.resize(srcMat, imgMat, setResize);
        Imgproc.cvtColor(imgMat, dstMat, Imgproc.COLOR_BGR2HSV);
        Core.inRange(dstMat, minScalar, maxScalar, dst1);
        Mat element = new Mat ();
        Mat element1 = new Mat ();
        Mat element2 = new Mat ();
        element = Imgproc.getStructuringElement (Imgproc.CV_SHAPE_RECT, new Size (7, 7));  
        element1 = Imgproc.getStructuringElement (Imgproc.CV_SHAPE_RECT, new Size (14, 14));  
        element2 = Imgproc.getStructuringElement (Imgproc.CV_SHAPE_RECT, new Size (6, 6));  
        //先腐蚀后膨胀，去除白点，再填充
        Imgproc.morphologyEx (dst1, dst1, Imgproc.MORPH_CLOSE, element);      
        Imgproc.erode(dst1, dst1, element2);  
        Imgproc.dilate(dst1, dst1, element1);  
        Imgproc.morphologyEx (dst1, dst1, Imgproc.MORPH_CLOSE, element); 
        #endregion
        return dst1;
    }

    /// <summary>
    /// 设置颜色追踪范围
    /// </summary>
    public Mat ColorTrack(Mat srcMat,string trackColor)
    {
        //复件副本Mat
        Mat newMat = new Mat();
        srcMat.copyTo(newMat,targetMat);
        Mat imgMat = newMat;

        Mat hsvMat = new Mat();
        Mat dst1 = new Mat();
        Mat hierarchy1 = new Mat();

        // Each color has its own conversion code and HSV bounds, with 8-bit OpenCV hue running 0
        // to 180. Unrecognised names fall back to the blue range.
        if (trackColor == "blue")
        {
            Imgproc.cvtColor(imgMat, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), dst1);
        }
        else if (trackColor == "orange")
        {
            Imgproc.cvtColor(imgMat, hsvMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(hsvMat, new Scalar(49, 115, 164), new Scalar(117, 255, 255), dst1);
        }
        else if (trackColor == "yellow")
        {
            Imgproc.cvtColor(imgMat, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(20, 55.78f, 239), new Scalar(60, 171.89f, 255), dst1);
        }
        else if (trackColor == "red")
        {
            Imgproc.cvtColor(imgMat, hsvMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(hsvMat, new Scalar(115, 98, 0), new Scalar(141, 255, 255), dst1);
        }
        else
        {
            Imgproc.cvtColor(imgMat, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), dst1);
        }

        //形态学膨胀腐蚀去噪
        Mat element = new Mat ();
        Mat element1 = new Mat ();
        Mat element2 = new Mat ();
        element = Imgproc.getStructuringElement (Imgproc.CV_SHAPE_RECT, new Size (7, 7));  
        element1 = Imgproc.getStructuringElement (Imgproc.CV_SHAPE_RECT, new Size (14, 14));  
        element2 = Imgproc.getStructuringElement (Imgproc.CV_SHAPE_RECT, new Size (7, 7));  
        // The close fills small holes, the 7x7 erode removes specks, the 14x14 dilate grows blobs
        // beyond their size after erosion, and the final close smooths edges.
        Imgproc.morphologyEx (dst1, dst1, Imgproc.MORPH_CLOSE, element);      
        Imgproc.erode(dst1, dst1, element2);  
        Imgproc.dilate(dst1, dst1, element1);  
        Imgproc.morphologyEx (dst1, dst1, Imgproc.MORPH_CLOSE, element); 
        // Threshold 0 with THRESH_BINARY_INV turns every nonzero pixel to 0 and every zero pixel
        // to 255.
        Imgproc.threshold(dst1, dst1, 0, 255, Imgproc.THRESH_BINARY_INV);
        return dst1;
    }

    /// <summary>
    /// 找到最大轮廓
    /// </summary>
    public void FindMaxContours(Mat src, List<MatOfPoint> contours,out int maxIndex, out double maxArea)
    {
        // find the max area and index
        double area = 0;
        double maxArea1 = 0;
        int maxAreaIdx = 0;

        // two mat needed
        Mat hierarchy = new Mat();
        Mat srcTemp = new Mat();

        src.copyTo(srcTemp);
        Imgproc.findContours(srcTemp, contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

        // find the max area 
        if (contours.Count > 0)
        {
            float[] temp_float = new float[1];
            Point cc = new Point();
            // contours.Count is the amount of the contours. Use index to distinguish the different contours
            List<MatOfPoint2f> contours_Poly = new List<MatOfPoint2f>();
            for (int i = 0; i < contours.Count; i++)
            {
                MatOfPoint2f mop2f = new MatOfPoint2f(contours[i].toArray());
                contours_Poly.Add(mop2f);
                area = Imgproc.contourArea(contours[i]);
                if (area > maxArea1)
                {
                    maxArea1 = area;
                    maxAreaIdx = i;
                }
            }
        }

        maxArea = maxArea1;
        maxIndex = maxAreaIdx;
    }

    public void PlayModelAnimation()
    {

    }

    /// <summary>
    /// Called once from jdtModelAnimationContorl, since that check stops once foundedTagetColor is
    /// set. It tells a connected phone "scan over" and hides the target. Independent coroutines
    /// then time the effects, each delay counted from this call: effect1 and modelCamera at 0 s,
    /// model at 1 s, effect2 on at 2 s and off at 9.5 s, effect4 on at 3 s and off at 9 s.
    /// </summary>
    public void ColorFoundedFunc() {
        if (camServer != null) {
            camServer.ScanOver();
        }
        foundedTagetColor = true;
        targetPlane.SetActive(false);
        StartCoroutine(WaitForSetActive(effect1, true, 0f));
        StartCoroutine(WaitForSetActive(effect2, true, 2f));
        StartCoroutine(WaitForSetActive(effect4, true, 3f));
        StartCoroutine(WaitForSetActive(effect2, false, 9.5f));
        StartCoroutine(WaitForSetActive(effect4, false, 9f));
        StartCoroutine(WaitForSetActive(modelCamera, true, 0f));
        StartCoroutine(WaitForSetActive(model, true, 1f));
        print("ColorFoundedFunc !!!!!!!!!");
    }

    IEnumerator WaitForPlayAS(AudioSource audioSource, float second) {
        yield return new WaitForSeconds(second);
        audioSource.Play();
    }

    /// <summary>
    /// Toggles a GameObject after a delay. Several can run at once, and the last one to finish
    /// decides the object's final state.
    /// </summary>
    IEnumerator WaitForSetActive(GameObject go, bool act, float second) {
        yield return new WaitForSeconds(second);
        go.SetActive(act);
    }

    /// <summary>
    /// Compares the current state hash with the last one seen, so it reacts only on state changes.
    /// Entering "yidong" marks the show as over, which lets Update start the round.
    /// </summary>
    public void modelAnimationContorl() {
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        if (modelAniStateIndex != modelAniState.fullPathHash)
        {
            if (modelAniState.IsName("yidong"))
            {
                isModelShowOver = true;         
            }
            modelAniStateIndex = modelAniState.fullPathHash;
        }
    }

    /// <summary>
    /// Same change detection for the jdt animator. Entering "over" after the "found" flag has
    /// driven it there calls ColorFoundedFunc.
    /// </summary>
    public void jdtModelAnimationContorl() {
        jdtAniState = jdtModel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        if (jdtAniStateIndex != jdtAniState.fullPathHash)
        {
            if (jdtAniState.IsName("over"))
            {
                ColorFoundedFunc();
            }
            jdtAniStateIndex = jdtAniState.fullPathHash;
        }
    }

    /// <summary>
    /// If gameAS is idle, the clip plays. If it is busy, justPlay true interrupts the current clip
    /// and justPlay false drops the request. For example, a "yidong" request with false while
    /// "shibai" plays is skipped.
    /// </summary>
    public void GameAudioPlay(string AudioName, bool justPlay) {
        if (gameAS.isPlaying)
        {
            if (justPlay)
            {
                gameAS.Stop();
                gameAS.clip = audioDict[AudioName];
                gameAS.Play();
            }
        }
        else {
            gameAS.clip = audioDict[AudioName];
            gameAS.Play();
        }
    }

    /// <summary>
    /// Called on successful load and also on a failed bundle load, so the quit dialog's buttons
    /// work either way.
    /// </summary>
    public void SetBtnFunc()
    {
        quitBtn.GetComponent<Button>().onClick.AddListener(quitBtnEneter);
        cancelBtn.GetComponent<Button>().onClick.AddListener(cancelBtnEneter);
    }

    /// <summary>
    /// Leaving the scene goes through UnloadResources so the bundle and unused assets are released
    /// first.
    /// </summary>
    public void quitBtnEneter()
    {
        StartCoroutine(UnloadResources());
    }

    public void againBtnEneter() {
        print("play again !!!!!");
    }

    public void backBtnEneter()
    {
        quitImg.SetActive(true);
    }

    public void cancelBtnEneter()
    {
        quitImg.SetActive(false);
    }

    /// <summary>
    /// Unload(false) frees the bundle's files but keeps objects already instantiated from it. A
    /// frame passes between steps before the return flag is set and LevelSG loads.
    /// </summary>
    IEnumerator UnloadResources()
    {
        if (resBundle != null && resBundle.assetBundle != null)
        {
            resBundle.assetBundle.Unload(false);
            yield return null;
        }
        resources = null;
        Resources.UnloadUnusedAssets();
        yield return null;
        PlayerPrefs.SetString(isGameBackToLevelStr, "true");
        SceneManager.LoadScene("LevelSG");
    }

    /// <summary>
    /// Finds the component whose type name is "GameObjMagSG", keeping the last match, then copies
    /// every public field whose name exists on both types. "ResDownLoadPath" and "ddGuideModelPath"
    /// are copied only when their string form is non-empty. SetValue throws if same-named fields
    /// have incompatible types. Finally it starts the model loader chosen by resourceDownload and
    /// the UI loader, which run in parallel.
    /// </summary>
    private void GetGameObjectFromManager()
    {
        Component[] tmpComps = GetComponents<Component>();

        foreach (Component comp in tmpComps)
        {
            if (comp.GetType().Name == "GameObjMagSG")
            {
                gameObjectManagerComp = comp;
            }
        }

        foreach (System.Reflection.FieldInfo info1 in gameObjectManagerComp.GetType().GetFields())
        {
            foreach (System.Reflection.FieldInfo info2 in this.GetType().GetFields())
            {
                if (info1.Name == info2.Name)
                {
                    if (info1.Name == "ResDownLoadPath" || info1.Name == "ddGuideModelPath")
                    {
                        if (info1.GetValue(gameObjectManagerComp).ToString() != string.Empty)
                        {
                            info2.SetValue(this, info1.GetValue(gameObjectManagerComp));
                        }
                    }
                    else
                        info2.SetValue(this, info1.GetValue(gameObjectManagerComp));
                }
            }
        }

        // The model loader starts first and runs up to its first yield before LoadingGameUIPrefab
        // begins, so resBundle is already assigned when the UI loader reads it.
        if (!resourceDownload)
        {
            StartCoroutine(LoadingModelFromAssetBundle());
        }
        else
        {
            StartCoroutine(LoadingModelFromResource());
        }
        StartCoroutine(LoadingGameUIPrefab());
    }

    /// <summary>
    /// Waits one frame, then instantiates the "gameUI" prefab from a bundle or from Resources. It
    /// keeps it inactive, parents it next to quitImg and resets its local transform.
    /// GameControl.InitGameUI later adds ScoreMananger and activates it.
    /// </summary>
    IEnumerator LoadingGameUIPrefab()
    {
        yield return null;
        if (!resourceDownload)
        {
            string ResDownLoadPath = aBURLJd["GAMESG"]["GAMEUI"].ToString();

            if (abLocalDownload)
            {
                ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggameui";
            }

            // Version 1 lets the cache return an earlier download with the same URL and version.
            WWW gameuiBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
            yield return gameuiBundle;
            // On a UI bundle error, it waits for the model bundle request to finish and then
            // leaves the scene.
            if (gameuiBundle.error != null)
            {
                Debug.Log("gameuiBundle 加载 出错  !!!!!");
                while (!resBundle.isDone) yield return null;
                quitBtnEneter();
                yield break;
            }
            AssetBundleRequest modelPrebReq = gameuiBundle.assetBundle.LoadAssetAsync("gameUI", typeof(GameObject));
            yield return modelPrebReq;
            UnityEngine.Object modelPreb = modelPrebReq.asset;
            gameUI = Instantiate(modelPreb) as GameObject;
            gameUI.SetActive(false);
            yield return null;
            modelPreb = null;
            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0f, 0f, 0f);
            gameUI.transform.localScale = new Vector3(1f, 1f, 1f);
            // Unload(false) after instantiation keeps the gameUI instance alive.
            gameuiBundle.assetBundle.Unload(false);
        }
        else {
            this.modelPreb = Resources.Load("SGGame/GameUI/gameUI", typeof(GameObject));
            gameUI = Instantiate(this.modelPreb) as GameObject;
            gameUI.SetActive(false);
            yield return null;
            this.modelPreb = null;
            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0f, 0f, 0f);
            gameUI.transform.localScale = new Vector3(1f, 1f, 1f);
        }
    }

    /// <summary>
    /// Loads every asset from Resources/SGGame/15, yielding a frame between steps. Order: car
    /// model, hidden background, enemy and coin templates, target images, sprite, five car skins,
    /// then seven audio clips. It ends by priming the bgm and "zhichulai" clips, wiring buttons,
    /// setting loadingOver, showing t1 on targetPlane and hiding the loading image.
    /// </summary>
    IEnumerator LoadingModelFromResource()
    {
        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/xqc_1103", typeof(GameObject));
        model = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;
        model.transform.parent = modelCamera.transform;
        // y of -0.075 is the middle of the three lane heights (0, -0.075, -0.15) that MainCar
        // compares against, so the first up or down press is accepted.
        model.transform.localPosition = new Vector3(0, -0.075f, 0.75f);
        model.transform.localEulerAngles = new Vector3(0, -180, 0);
        model.transform.localScale = new Vector3(1.09f, 1.09f, 1);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/BackGround", typeof(GameObject));
        Background = Instantiate(modelPreb) as GameObject;
        Background.SetActive(false);
        yield return null;
        modelPreb = null;
        Background.transform.parent = modelCamera.transform;
        Background.transform.localPosition = new Vector3(0, 0, 0);
        Background.transform.localEulerAngles = new Vector3(0, 0, 0);
        Background.transform.localScale = new Vector3(1, 1, 1);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/xqc_x2", typeof(GameObject));
        enemyCar = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;
        enemyCar.transform.parent = modelCamera.transform;

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/xqc_x1", typeof(GameObject));
        coin = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;
        coin.transform.parent = modelCamera.transform;

        // The first state read here is assigned before Update's modelAnimationContorl begins
        // comparing hashes.
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/t1", typeof(Texture2D));
        yield return null;
        targetImgTexture[0] = resources as Texture2D;
        resources = null;
        yield return null;

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/objImg", typeof(Sprite));
        yield return null;
        objSprite = resources as Sprite;
        resources = null;
        yield return null;

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/t3", typeof(Texture2D));
        yield return null;
        targetImgTexture[2] = resources as Texture2D;
        resources = null;
        yield return null;
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/xqc_qc1", typeof(Texture2D));
        yield return null;
        carTexture[0] = resources as Texture2D;
        resources = null;
        yield return null;
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/xqc_qc2", typeof(Texture2D));
        yield return null;
        carTexture[1] = resources as Texture2D;
        resources = null;
        yield return null;
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/xqc_qc3", typeof(Texture2D));
        yield return null;
        carTexture[2] = resources as Texture2D;
        resources = null;
        yield return null;
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/xqc_qc4", typeof(Texture2D));
        yield return null;
        carTexture[3] = resources as Texture2D;
        resources = null;
        yield return null;
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/xqc_qc5", typeof(Texture2D));
        yield return null;
        carTexture[4] = resources as Texture2D;
        resources = null;
        yield return null;

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/zhichulai", typeof(AudioClip));
        yield return null;
        AudioClip audio1 = resources as AudioClip;
        resources = null;
        yield return null;
        // Keys come from the clip asset names, so "try", "yidong", "shibai", "daojuchufa" and
        // "greatending" must match the names used by Update, MainCar, EnemyCar and GameControl.
        audioDict.Add(audio1.name, audio1);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/daojuchufa", typeof(AudioClip));
        yield return null;
        AudioClip audiodaoju1 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audiodaoju1.name, audiodaoju1);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/greatending", typeof(AudioClip));
        yield return null;
        AudioClip audio3 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio3.name, audio3);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/yidong", typeof(AudioClip));
        yield return null;
        AudioClip audio5 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio5.name, audio5);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/bgm", typeof(AudioClip));
        yield return null;
        AudioClip audio6 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio6.name, audio6);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/try", typeof(AudioClip));
        yield return null;
        AudioClip audio7 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio7.name, audio7);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/shibai", typeof(AudioClip));
        yield return null;
        AudioClip audio8 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio8.name, audio8);
        // bgm loops later from Update. gameAS starts on "zhichulai" until Update swaps it to
        // "try".
        bgmAS.clip = audioDict[audio6.name];
        gameAS.clip = audioDict[audio1.name];

        SetBtnFunc();
        // Set only after every asset above is in place, because Update, SetTargetRect and the
        // gameplay classes read them.
        loadingOver = true;
        targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];
        loadingImg.SetActive(false);
    }

    /// <summary>
    /// Reads the bundle URL for lesson 15 from aBURLJd, or from the PlayerPrefs JSON when aBURLJd
    /// is unset, or uses the local file path, then downloads through the cache. On error it wires
    /// the buttons and hides the loading image but leaves loadingOver false, so the player can only
    /// quit. On success it loads the same assets as the Resources loader and unloads the bundle
    /// while keeping loaded objects.
    /// </summary>
    IEnumerator LoadingModelFromAssetBundle()
    {
        if (aBURLJd == null)
        {
            // JsonMapper.ToObject parses the stored string. An empty or malformed value makes it
            // throw and ends this coroutine.
            aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));
        }
        print("openedLessonNum:  " + openedLessonNum);
        string ResDownLoadPath = aBURLJd["GAMESG"]["AB" + openedLessonNum].ToString();

        if (abLocalDownload)
        {
            ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggame" + openedLessonNum + "ab";
        }

        resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);

        yield return resBundle;
        if (resBundle.error != null)
        {
            Debug.Log("ab 加载 出错  !!!!!   " + resBundle.error);
            SetBtnFunc();
            loadingImg.SetActive(false);
            yield break;
        }

        if (resBundle.isDone)
        {
            AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("xqc_1103", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            model = Instantiate(modelPreb) as GameObject;
            yield return null;
            modelPreb = null;
            model.transform.parent = modelCamera.transform;
            model.transform.localPosition = new Vector3(0, -0.075f, 0.75f);
            model.transform.localEulerAngles = new Vector3(0, -180, 0);
            model.transform.localScale = new Vector3(1.09f, 1.09f, 1);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("BackGround", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            Background = Instantiate(modelPreb) as GameObject;
            Background.SetActive(false);
            yield return null;
            modelPreb = null;
            Background.transform.parent = modelCamera.transform;
            Background.transform.localPosition = new Vector3(0, 0, 0);
            Background.transform.localEulerAngles = new Vector3(0, 0, 0);
            Background.transform.localScale = new Vector3(1, 1, 1);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("xqc_x1", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            coin = Instantiate(modelPreb) as GameObject;
            // The coin and enemy templates are kept inactive. BackgroundCtrl activates each clone
            // it creates.
            coin.SetActive(false);
            yield return null;
            modelPreb = null;

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("xqc_x2", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            enemyCar = Instantiate(modelPreb) as GameObject;
            enemyCar.SetActive(false);
            yield return null;
            modelPreb = null;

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
            resources = resBundle.assetBundle.LoadAsset("xqc_qc1", typeof(Texture2D));
            yield return null;
            carTexture[0] = resources as Texture2D;
            resources = null;
            yield return null;
            resources = resBundle.assetBundle.LoadAsset("xqc_qc2", typeof(Texture2D));
            yield return null;
            carTexture[1] = resources as Texture2D;
            resources = null;
            yield return null;
            resources = resBundle.assetBundle.LoadAsset("xqc_qc3", typeof(Texture2D));
            yield return null;
            carTexture[2] = resources as Texture2D;
            resources = null;
            yield return null;
            resources = resBundle.assetBundle.LoadAsset("xqc_qc4", typeof(Texture2D));
            yield return null;
            carTexture[3] = resources as Texture2D;
            resources = null;
            yield return null;
            resources = resBundle.assetBundle.LoadAsset("xqc_qc5", typeof(Texture2D));
            yield return null;
            carTexture[4] = resources as Texture2D;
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
            // From here Update starts its per-frame camera and detection work.
            loadingOver = true;
            targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];
            yield return null;
            loadingImg.SetActive(false);

            // Unload(false) keeps the instantiated models, textures and clips already taken from
            // the bundle.
            resBundle.assetBundle.Unload(false);
            print("AB loadingOver");
        }
    }

    /// <summary>
    /// Called once when the show animation ends. It attaches lane control to the model, scrolling
    /// and spawning to the background, and GameControl to this object. GameControl then copies
    /// fields from here and builds the score UI. The model moves to z 0.79, the z used by MainCar's
    /// top lane and by the middle lane when moving down.
    /// </summary>
    public void AddComponentToModel() {
        model.AddComponent<MainCar>();
        Background.AddComponent<BackgroundCtrl>();
        gameObject.AddComponent<GameControl>();
        model.transform.localPosition = new Vector3(0,-0.075f,0.79f);
        Background.SetActive(true);
    }

    /// <summary>
    /// Scrolls the background and spawns obstacles. The spawn timer starts at 7 s, so the first
    /// wave appears on the first fixed step, and the coin timer starts at 3 s, so single coins
    /// arrive about 3 s after each wave. Both timers keep running during a collision pause; only
    /// scrolling stops.
    /// </summary>
    public class BackgroundCtrl : MonoBehaviour {
        float timer = 7f;
        float timerOfCoin = 3f;
        void FixedUpdate() {
            if (!Instance.isCollision)
            {
                // Child 0 scrolls at deltaTime/15 and child 1 at deltaTime/3 per step, so the
                // second layer moves five times faster.
                transform.GetChild(0).GetComponent<Renderer>().material.mainTextureOffset = new Vector2(
                transform.GetChild(0).GetComponent<Renderer>().material.mainTextureOffset.x + Time.deltaTime / 15f, 0);
                transform.GetChild(1).GetComponent<Renderer>().material.mainTextureOffset = new Vector2(
                transform.GetChild(1).GetComponent<Renderer>().material.mainTextureOffset.x + Time.deltaTime / 3f, 0);
            }
            timer += Time.deltaTime;
            if (timer > 6f)
            {
                // Every 6 s one random lane is left free and the other two are filled alternately.
                // obsCarIndex picks what goes first: for example, lineIndex 1 with obsCarIndex 0
                // puts an enemy in lane 0 and a coin in lane 2, while obsCarIndex 1 reverses them.
                int lineIndex = UnityEngine.Random.Range(0, 3);
                int obsCarIndex = UnityEngine.Random.Range(0, 2);
                for (int i = 0; i < 3; i++)
                {

                    if (i == lineIndex)
                    {
                        continue;
                    }
                    else
                    {
                        GameObject tempEnemyCar;
                        if (obsCarIndex == 0)
                        {
                            tempEnemyCar = Instantiate(Instance.enemyCar);
                            tempEnemyCar.AddComponent<EnemyCar>();
                            tempEnemyCar.GetComponent<EnemyCar>().IsCoin = false;

                            tempEnemyCar.transform.GetChild(1).transform.GetComponent<Renderer>().material.mainTexture = Instance.carTexture[UnityEngine.Random.Range(0, 5)];
                            // Clones are parented to the background's parent, the model camera, so
                            // their local positions share the car's lane coordinates.
                            tempEnemyCar.transform.SetParent(transform.parent);
                            tempEnemyCar.SetActive(true);
                            tempEnemyCar.transform.localEulerAngles = new Vector3(0, 180, 0);
                            // Spawned at x 0.41 in lane i. y is -0.075*i (0, -0.075 or -0.15) and
                            // z steps back by 0.02 per lane.
                            tempEnemyCar.transform.localPosition = new Vector3(0.41f, -0.075f * i, 0.8f - i * 0.02f);
                            tempEnemyCar.transform.localScale = new Vector3(1f, 1f, 1f);
                            // Toggling makes the next filled lane get the other kind of object.
                            obsCarIndex++;
                        }
                        else
                        {
                            tempEnemyCar = Instantiate(Instance.coin);
                            tempEnemyCar.AddComponent<EnemyCar>();
                            tempEnemyCar.GetComponent<EnemyCar>().IsCoin = true;
                            tempEnemyCar.transform.SetParent(transform.parent);
                            tempEnemyCar.SetActive(true);
                            tempEnemyCar.transform.localEulerAngles = new Vector3(0, 180, 0);
                            tempEnemyCar.transform.localPosition = new Vector3(0.41f, -0.075f * i, 0.8f - i * 0.02f);
                            tempEnemyCar.transform.localScale = new Vector3(1f, 1f, 1f);
                            obsCarIndex--;
                        }
                    }
                }
                timer = 0;
            }
            timerOfCoin += Time.deltaTime;
            // Every 6 s a single coin is dropped into one random lane, which may coincide with a
            // lane used by the last wave.
            if (timerOfCoin > 6f)
            {
                timerOfCoin = 0;
                int lineIndex = UnityEngine.Random.Range(0, 3);

                for (int i = 0; i < 3; i++)
                {

                    if (i == lineIndex)
                    {
                        GameObject tempEnemyCar;
                        tempEnemyCar = Instantiate(Instance.coin);
                        tempEnemyCar.AddComponent<EnemyCar>();
                        tempEnemyCar.GetComponent<EnemyCar>().IsCoin = true;
                        tempEnemyCar.transform.SetParent(transform.parent);
                        tempEnemyCar.SetActive(true);
                        tempEnemyCar.transform.localEulerAngles = new Vector3(0, 180, 0);
                        tempEnemyCar.transform.localPosition = new Vector3(0.41f, -0.075f * i, 0.8f - i * 0.02f);
                        tempEnemyCar.transform.localScale = new Vector3(1f, 1f, 1f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves the car between three lanes at exactly y 0, -0.075 and -0.15. Update turns arrow
    /// presses into a target position, and FixedUpdate eases toward it and snaps onto it. The snap
    /// keeps the exact float comparisons valid; while the car is between lanes, presses match no
    /// lane and are ignored.
    /// </summary>
    public class MainCar : MonoBehaviour
    {
        private bool isUpMove;
        private bool isDownMove;
        private Vector3 tempPos;
        private float timer = 0;

        void Update() {
            // GameControl.gameControl is the static set in GameControl.Start.
            if (GameControl.gameControl.isGameOver)
            {
                return;
            }
            // After a hit, input is blocked for just over one second. Then the shared flag is
            // cleared so movement and scrolling resume.
            if (Instance.isCollision) {
                timer += Time.deltaTime;
                if (timer > 1f) {
                    Instance.isCollision = false;
                    timer = 0f;
                }
                return;
            }
            if (Input.GetKeyDown(KeyCode.UpArrow) && !Instance.isCollision)
            {
                Instance.GameAudioPlay("yidong", false);
                // Up from the bottom lane targets the middle (z 0.77), and up from the middle
                // targets the top (z 0.79). At the top, nothing happens.
                if (transform.localPosition.y == -0.15f) {
                    isUpMove = true;
                    gameObject.GetComponent<Animator>().SetTrigger("up");
                    tempPos = new Vector3(0,-0.075f,0.77f);
                }
                else if (transform.localPosition.y == -0.075f)
                {
                    isUpMove = true;
                    gameObject.GetComponent<Animator>().SetTrigger("up");
                    tempPos = new Vector3(0, 0f, 0.79f);
                }
            }

            if (Input.GetKeyDown(KeyCode.DownArrow) && !Instance.isCollision)
            {
                Instance.GameAudioPlay("yidong", false);
                // Down from the top targets the middle (z 0.79), and down from the middle targets
                // the bottom (z 0.77). At the bottom, nothing happens.
                if (transform.localPosition.y == 0)
                {
                    isDownMove = true;
                    gameObject.GetComponent<Animator>().SetTrigger("down");
                    tempPos = new Vector3(0f, -0.075f, 0.79f);
                }
                else if (transform.localPosition.y == -0.075f)
                {
                    isDownMove = true;
                    gameObject.GetComponent<Animator>().SetTrigger("down");
                    tempPos = new Vector3(0f, -0.15f, 0.77f);
                }
            }
        }

        void FixedUpdate()
        {
            if (GameControl.gameControl.isGameOver)
            {
                return;
            }
            if (isUpMove && !Instance.isCollision)
            {
                // Each fixed step covers 10% of the remaining distance. A 0.075 lane gap shrinks
                // by 0.9 per step and falls below 0.001 after about 41 steps, about 0.82 s at a
                // 0.02 s fixed step, and then the car snaps onto the target.
                transform.localPosition = Vector3.Lerp(transform.localPosition, tempPos, 0.1f);
                if (Vector3.Distance(transform.localPosition, tempPos) < 0.001f)
                {
                    transform.localPosition = tempPos;
                    isUpMove = false;
                }
            }

            if (isDownMove && !Instance.isCollision)
            {
                transform.localPosition = Vector3.Lerp(transform.localPosition, tempPos, 0.1f);
                if (Vector3.Distance(transform.localPosition, tempPos) < 0.001f)
                {
                    transform.localPosition = tempPos;
                    isDownMove = false;
                }
            }

        }
    }

    /// <summary>
    /// Moves a spawned car or coin toward the player and checks it against the car once it is in
    /// range. Because the clone is rotated 180 degrees about y, Translate along its own +x lowers
    /// its local x. At 0.1 units per second it takes about 4.1 s to travel from 0.41 to 0. Hits
    /// require the same lane within 0.025, which with lanes 0.075 apart matches only the car's
    /// current lane.
    /// </summary>
    public class EnemyCar : MonoBehaviour
    {
        bool isCoin;
        public bool IsCoin
        {
            get
            {
                return isCoin;
            }

            set
            {
                isCoin = value;
            }
        }

        void FixedUpdate()
        {
            // Game over, from GreatEnding or GameOver, clears every remaining obstacle.
            if (GameControl.gameControl.isGameOver)
            {
                Destroy(gameObject);
                return;
            }
            // Past x = -0.39 the object has left the view and is removed.
            if (transform.localPosition.x < -0.39f)
            {
                Destroy(gameObject);
            }
            if (!Instance.isCollision)
            {
                transform.Translate(Time.deltaTime / 10f, 0, 0);
            }
            if (!isCoin)
            {
                // An enemy is hit anywhere in x from -0.245 to 0. At 0.1 units per second that
                // window lasts about 2.45 s.
                if (transform.localPosition.x > -0.245f && transform.localPosition.x < 0)
                {
                    if (Math.Abs(transform.localPosition.y - Instance.model.transform.localPosition.y) <= 0.025f)
                    {
                        ScoreMananger.Instance.subPoint();
                        Instance.GameAudioPlay("shibai", false);
                        Instance.isCollision = true;
                        Instance.model.GetComponent<Animator>().SetTrigger("collision");
                        gameObject.GetComponent<Animator>().SetTrigger("collision");
                        // Disabling this component stops further checks, so one object scores only
                        // once before its delayed Destroy.
                        gameObject.GetComponent<EnemyCar>().enabled = false;
                        Destroy(gameObject, 1.5f);
                    }
                }
            }
            else
            {
                // A coin uses a narrower window, x from -0.12 to 0.
                if (transform.localPosition.x > -0.12f && transform.localPosition.x < 0)
                {
                    if (Math.Abs(transform.localPosition.y - Instance.model.transform.localPosition.y) <= 0.025f)
                    {
                        Instance.GameAudioPlay("daojuchufa", false);
                        ScoreMananger.Instance.addPoint();
                        Instance.model.GetComponent<Animator>().SetTrigger("money");
                        gameObject.GetComponent<Animator>().SetTrigger("money");
                        gameObject.GetComponent<EnemyCar>().enabled = false;
                        Destroy(gameObject, 0.8f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Timer and score UI component, added to the gameUI object by GameControl.InitGameUI. It
    /// counts down 60 s, tracks points, and on time-up sends GreatEnding and GameOver to the
    /// manager object, then shows 0 to 5 stars. Its GameObject fields are filled by matching child
    /// names in SetValue.
    /// </summary>
    public class ScoreMananger : MonoBehaviour
    {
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
        /// Runs when gameUI is activated, after gameManager has been assigned, because SetValue
        /// reads components from gameManager.
        /// </summary>
        void Awake()
        {
            Instance = this;
            SetValue();
            win_quite.GetComponent<Button>().onClick.AddListener(QuitBtnEnter);
            win_again.GetComponent<Button>().onClick.AddListener(AgainBtnEnter);
            isGameStart = true;
        }

        /// <summary>
        /// Each activation resets the points and restarts the countdown.
        /// </summary>
        void OnEnable()
        {
            point = 0;
            pointText.GetComponent<Text>().text = (point).ToString();
            scoreText.GetComponent<Text>().text = (point).ToString();
            StartGame();
        }

        public void StartGame()
        {
            timeSlider.GetComponent<Slider>().minValue = 0f;
            timeSlider.GetComponent<Slider>().maxValue = 60f;
            timeSlider.GetComponent<Slider>().value = 60f;
            winImg.SetActive(false);
            StartCoroutine(CountDownTime());
        }

        /// <summary>
        /// Lowers the slider by 0.1 every 0.1 s while isGameStart is true, so 60 takes about 600
        /// ticks, roughly 60 s. Above 12 points, GreatEnding plays for 5 s before GameOver. For
        /// example, 13 points gives the great ending followed by 4 stars.
        /// </summary>
        IEnumerator CountDownTime()
        {
            while (timeSlider.GetComponent<Slider>().value > 0)
            {
                yield return new WaitForSeconds(0.1f);
                if (isGameStart)
                {
                    timeSlider.GetComponent<Slider>().value -= 1 * 0.1f;
                }
            }
            yield return null;
            if (point > 12) {
                greatEnding = true;
            }

            if (greatEnding)
            {
                gameManager.SendMessage("GreatEnding");
                yield return new WaitForSeconds(5);
            }
            GameOver();
        }

        /// <summary>
        /// SendMessage reaches GameControl.GameOver on the manager object, which stops play and
        /// hides the model.
        /// </summary>
        public void GameOver()
        {
            gameManager.SendMessage("GameOver");
            winImg.SetActive(true);
            showStar();
            EventSystem.current.SetSelectedGameObject(win_again);
        }

        public void addPoint()
        {
            point += 1;
            pointText.GetComponent<Text>().text = point.ToString();
            scoreText.GetComponent<Text>().text = point.ToString();
        }

        /// <summary>
        /// Points never drop below 0; a hit at 0 points changes nothing.
        /// </summary>
        public void subPoint()
        {
            if (point > 0)
            {
                point -= 1;
                pointText.GetComponent<Text>().text = point.ToString();
                scoreText.GetComponent<Text>().text = point.ToString();
            }
        }

        /// <summary>
        /// Stars by points: 0 gives 0, 1–3 give 1, 4–7 give 2, 8–11 give 3, 12–14 give 4, and 15 or
        /// more give 5.
        /// </summary>
        public void showStar()
        {
            print("point: "+point);
            if (point == 0)
            {
                StartCoroutine(SetStar(0));
            }
            else if (point > 0 && point < 4)
            {
                StartCoroutine(SetStar(1));
            }
            else if (point >= 4 && point < 8)
            {
                StartCoroutine(SetStar(2));
            }
            else if (point >= 8 && point < 12)
            {
                StartCoroutine(SetStar(3));
            }
            else if (point >= 12 && point < 15)
            {
                StartCoroutine(SetStar(4));
            }
            else {
                StartCoroutine(SetStar(5));
            }
        }

        /// <summary>
        /// Restarts by reloading the active scene, so every runtime-added component is rebuilt from
        /// scratch.
        /// </summary>
        void AgainBtnEnter()
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// Routes through the manager's quitBtnEneter so resources are unloaded before returning to
        /// the level scene.
        /// </summary>
        void QuitBtnEnter()
        {
            gameManager.SendMessage("quitBtnEneter");
        }

        /// <summary>
        /// Hides every star, then reveals the first `level` children one per second. The score
        /// object needs at least `level` children.
        /// </summary>
        IEnumerator SetStar(int level)
        {
            for (int i = 0; i < score.transform.childCount; i++)
            {
                score.transform.GetChild(i).gameObject.SetActive(false);
            }

            for (int i = 0; i < level; i++)
            {
                yield return new WaitForSeconds(1f);
                score.transform.GetChild(i).gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// For each child Transform, including inactive ones, every public field of type GameObject
        /// whose name equals the child's name, or the name plus "(Clone)", receives that child. A
        /// later child with the same name overwrites an earlier one. Afterwards the manager's
        /// sprite is shown on both object images and quitImg is taken from GameControl.
        /// </summary>
        void SetValue()
        {
            Transform[] trasforms = gameObject.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < trasforms.Length; i++)
            {
                foreach (System.Reflection.FieldInfo info1 in this.GetType().GetFields())
                {
                    if (info1.FieldType == trasforms[i].gameObject.GetType())
                    {
                        if (trasforms[i].name == info1.Name || trasforms[i].name == info1.Name + "(Clone)")
                        {
                            info1.SetValue(this, trasforms[i].gameObject);
                        }
                    }
                }
            }
            objSprite = gameManager.GetComponent<SGGameManager15>().objSprite;
            objectImg.GetComponent<Image>().sprite = objSprite;
            objImg.GetComponent<Image>().sprite = objSprite;
            quitImg = gameManager.GetComponent<GameControl>().quitImg;
        }
    }

    /// <summary>
    /// Gameplay state added to the manager object at round start. It copies same-named public
    /// fields (model, gameUI, quitImg, audioDict, gameAS and others) from the SGGameManager
    /// component, exposes isGameOver through the static gameControl, and receives the GreatEnding
    /// and GameOver messages.
    /// </summary>
    public class GameControl : MonoBehaviour
    {

        /// <summary>
        /// Set in Start. MainCar and EnemyCar read isGameOver through it.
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

        Vector3 modelPos;
        public GameObject gameUI;
        public GameObject quitImg;

        AnimatorStateInfo gameAniState;
        int tempAniStateInt = 0;

        public ScoreMananger scoreMananger;

        public Dictionary<string, AudioClip> audioDict;
        public Sprite objSprite;
        Point center = new Point(0.5, 0.5);

        public AudioSource gameAS;
        float rgTime = 0f;
        bool inited = false;

        bool isModelMoving = false;

        Component SGGameManager;
        /// <summary>
        /// Once true, MainCar stops reacting and every EnemyCar destroys itself on its next fixed
        /// step.
        /// </summary>
        public bool isGameOver;
        int tempDirect = 0;

        void Start()
        {
            gameControl = this;

            GetGameObjectFromManager();

            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            rgbaMat = new Mat();

            rgTime = 0f;
            StartCoroutine(InitGameUI());
        }

        void Update()
        {
            if (!inited)
            {
                return;
            }
        }

        /// <summary>
        /// Sent by ScoreMananger when the score is above 12. It freezes play, places the model at a
        /// fixed pose, triggers "shengli" and plays the "greatending" clip.
        /// </summary>
        void GreatEnding()
        {
            print("GreatEnding!!!!!!!");
            isGameOver = true;
            model.transform.localPosition = new Vector3(0f,-0.09f,0.8f);
            model.GetComponent<Animator>().SetTrigger("shengli");
            gameAS.clip = audioDict["greatending"];
            gameAS.Play();
        }

        void GameOver()
        {
            isGameOver = true;
            print("GameOver!!!!!!!!");
            quitImg.SetActive(false);
            model.SetActive(false);
        }

        /// <summary>
        /// A frame later, ScoreMananger is added to the inactive gameUI and given gameManager
        /// before activation, so its Awake and OnEnable run with that reference set.
        /// </summary>
        IEnumerator InitGameUI()
        {
            yield return null;
            scoreMananger = gameUI.AddComponent<ScoreMananger>();
            scoreMananger.gameManager = gameObject;
            gameUI.SetActive(true);
        }

        void AniamtorCheck()
        {
            gameAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
            if (tempAniStateInt != gameAniState.fullPathHash)
            {
                if (gameAniState.IsName("chenggong"))
                {

                }
                tempAniStateInt = gameAniState.fullPathHash;
            }
        }

        //初始化
        public float GetInitTime()
        {
            if (rgTime == 4)
            {
                rgTime = UnityEngine.Random.Range(0f, 1.5f);
            }

            if (rgTime >= 1.2f)
            {
                rgTime = 4;
            }
            else
            {
                rgTime = UnityEngine.Random.Range(0f, 1.5f);
            }
            print("rgTime:  " + rgTime);
            return rgTime;
        }

        /// <summary>
        /// Same reflection copy as the manager's version, but the source is any component whose
        /// type name contains "SGGameManager", keeping the last match.
        /// </summary>
        private void GetGameObjectFromManager()
        {
            Component[] tmpComps = GetComponents<Component>();

            foreach (Component comp in tmpComps)
            {
                if (comp.GetType().Name.Contains("SGGameManager"))
                {
                    SGGameManager = comp;
                }
            }

            foreach (System.Reflection.FieldInfo info1 in SGGameManager.GetType().GetFields())
            {
                foreach (System.Reflection.FieldInfo info2 in this.GetType().GetFields())
                {
                    if (info1.Name == info2.Name)
                    {
                        if (info1.Name == "ResDownLoadPath" || info1.Name == "ddGuideModelPath")
                        {
                            if (info1.GetValue(SGGameManager).ToString() != string.Empty)
                            {
                                info2.SetValue(this, info1.GetValue(SGGameManager));
                            }
                        }
                        else {
                            info2.SetValue(this, info1.GetValue(SGGameManager));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Phone camera server. Awake adds a UDP broadcaster child, and Start listens on TCP port
    /// myProt. Accept runs on a socket callback thread and only records the client and raises
    /// firstClientConnected; Update on the main thread does all sending and parsing. Messages in
    /// both directions are a 4-byte length, a 4-byte type and a payload, with type 0 for PNG/JPEG
    /// image bytes and type 1 for text commands. Only one client slot, key 0, is used.
    /// </summary>
    public class ServerForCamera : MonoBehaviour
    {
        private Socket serverSocket;
        private Socket serverRevSocket;

        public GameObject serverBroadcast;
        public GameObject targetPlane = null;

        /// <summary>
        /// Receive buffer of maxSize bytes, allocated in initServer.
        /// </summary>
        private byte[] result = null;
        private int nclientId = 0;
        //————————启动服务器、接受客户端连接—————————————————————
        private Dictionary<int, Socket> clients = new Dictionary<int, Socket>();
        //不同客户端对象的区分 传入字典值，和客户端对象
        public int maxSize = 1024;
        public int myProt = 8885;
        public string host = "0.0.0.0";
        public GameObject GameManager;
        /// <summary>
        /// 发送消息的间隔
        /// </summary>
        public float ctime;
        /// <summary>
        /// 界面的显示发送间隔秒
        /// </summary>
        public float sendingInterval;
        public UnityEngine.UI.RawImage rimg;
        public bool needShowShutterBtn = false;
        public bool realTimeSending = false;
        public UnityEngine.UI.InputField inputSendingInterval;
        bool needSend = false;
        Texture2D newTexture = null;
        /// <summary>
        /// Starts as a 1x1 texture. LoadImage replaces its contents and size with each received
        /// image, and SGGameManager15 reads it every frame.
        /// </summary>
        public Texture2D texture = null;

        bool _init = false;
        public bool clientConnected = false;
        bool firstClientConnected = false;
        bool clientLost = false;
        /// <summary>
        /// Watchdog counter. Reset to -200 on every image, it rises once per frame without a full
        /// message while streaming; past 100 the connection is closed.
        /// </summary>
        int time1 = -200;
        bool getTexture = false;
        int checkingTime = 0;

        /// <summary>
        /// Byte queue that keeps partial messages across frames until tryGetMsg can cut a complete
        /// one.
        /// </summary>
        public List<byte> que = new List<byte>();

        void Awake()
        {
            serverBroadcast = new GameObject("broadcast");
            serverBroadcast.transform.parent = gameObject.transform;
            serverBroadcast.AddComponent<SvrBroadcast>();
            // Finds the scene object named "targetPlane", whose texture SendTargetImg encodes.
            targetPlane = GameObject.Find("targetPlane");
        }

        // Use this for initialization
        void Start()
        {
            initServer();
        }

        #region main methodg
        /// <summary>
        /// Creates the placeholder texture and receive buffer, binds to host:myProt with a backlog
        /// of 10, and starts an asynchronous accept.
        /// </summary>
        public void initServer()
        {
            serverBroadcast.SetActive(true);
            texture = new Texture2D(1, 1);
            result = new byte[maxSize];
            IPAddress ip = IPAddress.Parse(host);
            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            //socket绑定IP地址的端口
            serverSocket.Bind(new IPEndPoint(ip, myProt));
            //设置监听，并设置阻塞值
            serverSocket.Listen(10);
            //开启线程接收客户端的连接
            serverSocket.BeginAccept(new AsyncCallback(Accept), serverSocket);

            Debug.Log(string.Format("启动监听{0}成功", serverSocket.LocalEndPoint.ToString()));
        }

        void Update()
        {
            // The accept callback only sets this flag, so the "ServerAccept" reply and
            // clientConnected are set here on the main thread.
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
                // Drains every complete message queued this frame. When none remains and frames
                // are being requested, the watchdog counts one frame; for example, from -200 it
                // takes 301 frames without an image, about 5 s at 60 fps, to close the link.
                while (true)
                {
                    Msg msg = tryGetMsg();
                    if (msg == null)
                    {
                        if (getTexture)
                        {
                            if (!clientLost) {
                                time1 += 1;
                                print("time1:   " + time1);
                                if (time1 > 100)
                                {
                                    print("disconnect!!!!   " + time1);
                                    clientLost = true;
                                    time1 = -200;
                                    CloseSocket();
                                }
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
                        string str = Encoding.Default.GetString(msg.data);
                        print(Encoding.Default.GetString(msg.data));
                        switch (str)
                        {
                            // Handled only while broadcasting. It stops the broadcast, replies
                            // "ServerReady", requests frames and tells the phone whether to show
                            // its shutter button.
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
                            // Sends the texture currently on targetPlane (t1 once loading
                            // finishes) as PNG with type 0.
                            case "GetTempletImg":
                                print("SendTargetImg!!!!");
                                SendTargetImg();
                                break;
                            // An orderly close by the phone frees slot 0, resumes broadcasting and
                            // accepts a new connection.
                            case "clientClosed":
                                print("clientClosed!!!!");
                                serverRevSocket.Close();
                                clients.Remove(0);
                                clientConnected = false;
                                serverBroadcast.SetActive(true);
                                ServerReAccept();
                                break;
                            case "ClientPause":
                                print("ClientPause!!!! ");
                                CloseSocket();
                                clientLost = true;
                                time1 = -200;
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
        /// EncodeToPNG needs the texture to be readable; the cast yields null if the material's
        /// texture is not a Texture2D.
        /// </summary>
        public void SendTargetImg() {
            Texture2D tmpTexture = targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
            print(tmpTexture.format);
            sendAllClient(tmpTexture.EncodeToPNG(),0);
        }

        public void GetTextureFromClient() {
            getTexture = true;
            sendAllClient(Encoding.Default.GetBytes("get texture"),1);
        }

        public void ShowShutterBtn(bool needShowShutterBtn)
        {
            if (needShowShutterBtn)
            {
                sendAllClient(Encoding.Default.GetBytes("show shutter button"),1);
            }
            else {
                sendAllClient(Encoding.Default.GetBytes("hide shutter button"),1);
            }
        }

        public void StopGetTextureFromClient() {
            getTexture = false;
            sendAllClient(Encoding.Default.GetBytes("stop get texture"),1);
        }

        /// <summary>
        /// Called from ColorFoundedFunc. It stops watchdog counting and tells the phone detection
        /// is done.
        /// </summary>
        public void ScanOver() {
            getTexture = false;
            sendAllClient(Encoding.Default.GetBytes("scan over"),1);
        }

        #endregion

        #region other methods
        void OnGUI()
        {
        }
        #endregion

        #region 服务端连接相关
        /// <summary>
        /// 接受客户端连接
        /// </summary>
        /// <param name="iar"></param>
        private void Accept(IAsyncResult iar)
        {
            Socket serverScoket = (Socket)iar.AsyncState;
            Socket client;
            try { client = serverScoket.EndAccept(iar); } catch (ObjectDisposedException) { return; }

            if (client != null)
            {
                //把获取到的客户端对象存储到clients字典中
                lock (clients)
                {
                    clients.Add(0, client);
                }
                UnityEngine.Debug.Log("a new client is come.");
                firstClientConnected = true;
                serverRevSocket = clients[0];

            }
        }

        /// <summary>
        /// Re-arms a single asynchronous accept on the listening socket.
        /// </summary>
        public void ServerReAccept() {
            serverSocket.BeginAccept(new AsyncCallback(Accept), serverSocket);
        }

        public void CheckClienStillOn(string str)
        {
            sendAllClient(System.Text.Encoding.Default.GetBytes(str),1);
        }

        /// <summary>
        /// Reads everything currently available in chunks of up to maxSize bytes into que. Any
        /// receive error logs, marks the client lost and closes the connection.
        /// </summary>
        private void tryRecv()
        {
            while (serverRevSocket.Available > 0)
            {
                int count = 0;
                try
                {

                    count = serverRevSocket.Receive(result);
                    for (int i = 0; i < count; i++)
                    {
                        que.Add(result[i]);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    clientLost = true;
                    time1 = -200;
                    CloseSocket();
                    break;
                }
            }
        }

        /// <summary>
        /// Peeks the 8-byte header using BitConverter's byte order for this machine. A length
        /// outside 0 to 16 MiB drops the connection and the queue. For example, a header with len
        /// 1000 and 500 payload bytes queued returns null and waits; once 1008 bytes are queued, it
        /// returns the message and removes those 1008 bytes.
        /// </summary>
        public Msg tryGetMsg()
        {
            if (que.Count > 8)
            {
                byte[] lenBytes = que.GetRange(0, 4).ToArray();
                int len = BitConverter.ToInt32(lenBytes, 0);
                byte[] typeBytes = que.GetRange(4, 4).ToArray();
                int type = BitConverter.ToInt32(typeBytes, 0);
                if (len < 0 || len > 16 * 1024 * 1024)
                {
                    Debug.Log("invalid message length: " + len);
                    CloseSocket();
                    que.Clear();
                    return null;
                }
                if (que.Count - 8 >= len)
                {
                    Msg msg = new Msg();
                    msg.len = len;
                    msg.types = type;
                    msg.data = que.GetRange(8, len).ToArray();
                    que.RemoveRange(0, 8 + len);
                    return msg;
                }
            }
            return null;
        }
        /// <summary>
        /// The string overload encodes as ASCII. Both overloads iterate a copy of clients, because
        /// a failed send can call CloseSocket, which removes key 0.
        /// </summary>
        public void sendAllClient(string msg,int bytesType)
        {
            foreach (KeyValuePair<int, Socket> kvp in new Dictionary<int, Socket>(clients))
            {
                sendMsg(kvp.Key, System.Text.Encoding.ASCII.GetBytes(msg),bytesType);
            }
        }

        public void sendAllClient(byte[] msg, int bytesType)
        {
            foreach (KeyValuePair<int, Socket> kvp in new Dictionary<int, Socket>(clients))
            {
                sendMsg(kvp.Key, msg, bytesType);
            }
        }

        /// <summary>
        /// Writes the length, the type and then the payload, matching the framing tryGetMsg
        /// expects. After a failed send, the connection is closed only if the socket reports it is
        /// no longer connected.
        /// </summary>
        private void sendMsg(int cid, byte[] bs, int bytesType)
        {
            Socket myClientSocket = clients[cid];
            print("myClientSocket.Connected:  " + myClientSocket.Connected + " ,  Available: "+myClientSocket.Available);
            try
            {
                myClientSocket.Send(BitConverter.GetBytes(bs.Length));
                myClientSocket.Send(BitConverter.GetBytes(bytesType));
                myClientSocket.Send(bs);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                if (!myClientSocket.Connected)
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
        /// Does nothing if no client was ever accepted. Shutdown errors are logged and closing
        /// continues: slot 0 is freed, broadcasting and accepting resume, and leftover bytes are
        /// discarded so they cannot mix with the next connection's stream.
        /// </summary>
        public void CloseSocket() {
            print("CloseSocket!!!");
            if (serverRevSocket == null)
                return;

            try
            {
                serverRevSocket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            serverRevSocket.Close();
            clients.Remove(0);
            clientConnected = false;
            serverBroadcast.SetActive(true);
            ServerReAccept();

            if (que.Count != 0) {
                que.Clear();
            }
        }
        #endregion

        #region OnApplicationPause

        /// <summary>
        /// Pausing closes the phone connection. On resume, a connection accepted during the pause
        /// but not yet announced is dropped and the server waits for a fresh one.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                CloseSocket();
            }
            else {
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
        #endregion

        #region default
        /// <summary>
        /// Closing the listener ends any pending BeginAccept, which Accept handles through its
        /// ObjectDisposedException catch.
        /// </summary>
        private void OnDestroy()
        {
            print("OnDestroy!!!!!!!!!!");
            serverSocket.Close();
            if (serverRevSocket != null)
            {
                try {
                    serverRevSocket.Shutdown(SocketShutdown.Both);
                }catch{}
                serverRevSocket.Close();
            }
        }
        #endregion
    }

    /// <summary>
    /// One framed message: payload length, type (0 for an image, 1 for text) and payload bytes.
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

    /// <summary>
    /// Announces this device over UDP so the phone can find the server. Each enable sends once and
    /// starts a background thread that resends every 2 s until StopBroadcast or OnDisable.
    /// ServerForCamera sends StopBroadcast when a client reports ready and reactivates this object
    /// after a disconnect.
    /// </summary>
    public class SvrBroadcast : MonoBehaviour
    {

        static Socket sock;
        static IPEndPoint iep1;
        static byte[] data;
        Socket serverSocket;
        public string host = "0.0.0.0";
        bool startBroadcast = false;
        Thread thread1;

        void OnEnable()
        {
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // The target address comes from PlayerPrefs "BroadcastAddress", defaulting to the IPv4
            // broadcast address, on port 9050.
            iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);

            string hostname = Dns.GetHostName();
            IPAddress[] addressList = Dns.GetHostAddresses(hostname);
            string ipAdress = string.Empty;
            // Takes the first non-loopback IPv4 address of this host. With none found, OnEnable
            // returns without broadcasting or starting the thread.
            for (int i = 0; i < addressList.Length; i++)
            {
                if (addressList[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(addressList[i]))
                {
                    print(addressList[i].ToString());
                    ipAdress = addressList[i].ToString();
                    break;
                }
            }

            if (ipAdress == string.Empty)
            {
                return;
            }

            string deviceName = SystemInfo.deviceModel;

            // The payload is the address, the marker "*DeviceName:*" and SystemInfo.deviceModel.
            data = Encoding.Default.GetBytes(ipAdress + "*DeviceName:*" + deviceName);
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            sock.SendTo(data, iep1);
            startBroadcast = true;
            thread1 = new Thread(BroadcastMessage);
            thread1.Start();
        }

        /// <summary>
        /// Runs on the background thread, resending while startBroadcast stays true.
        /// </summary>
        void BroadcastMessage()
        {
            while (startBroadcast)
            {
                sock.SendTo(data, iep1);
                Thread.Sleep(2000);
                print("send!!!!!!");
            }
        }

        /// <summary>
        /// Reached through SendMessage from ServerForCamera. Clearing the flag ends the loop, and
        /// closing the socket frees the port.
        /// </summary>
        void StopBroadcast()
        {
            startBroadcast = false;
            sock.Close();
            print("StopBroadcast!!!!!!");
        }

        void Update()
        {

        }

        void OnApplicationPause(bool pauseStatus)
        {
        }

        /// <summary>
        /// Aborts the thread only if it is still running, then closes the socket.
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
