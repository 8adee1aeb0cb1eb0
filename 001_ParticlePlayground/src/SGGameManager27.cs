/*
 * Runs a scene in two stages: a camera-based color check against a template, then a short
 * button-driven mini game. Frames come from a local webcam or from a phone that streams images
 * over TCP to ServerForCamera, which SvrBroadcast announces over UDP. Start copies shared fields
 * by reflection and starts coroutines that load assets from a bundle or from Resources, and Update
 * idles until loadingOver is set. Each frame is mirrored, cut to 160x90 and tested against a
 * template mask; a sustained match drives the jdtModel animator toward the reveal in
 * ColorFoundedFunc. When the model reaches "yidong", ParrotCtrl, CreatFruitCtrl, GameControl and
 * ScoreMananger run a 60-second scored round.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using OpenCVForUnity;
using OpenCVForUnitySample;
using DG.Tweening;
using LitJson;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System.Net;
using System.Net.Sockets;
using System;
using System.Text;
using System.Threading;

public class SGGameManager27 : MonoBehaviour {

    /// <summary>
    /// Static handle to the most recently awakened manager. ParrotCtrl, CreatFruitCtrl and
    /// ScoreMananger's siblings reach gameAS, GameAudioPlay, cloud, fruit and fruitTexture through
    /// it, so only that one manager is reachable from them.
    /// </summary>
    public static SGGameManager27 Instance;

    /// <summary>
    /// Webcam frame source, added in Start when a local camera is used; its rgbaMat is copied into
    /// rgbMat every frame. It stays null when frames come from ServerForCamera.
    /// </summary>
    public OpenCVForUnitySample.WebCamTextureToMatSample quadQTMat;
    /// <summary>
    /// Per-frame working image. It is filled from whichever frame source is active, then flipped in
    /// place before any detection step reads it.
    /// </summary>
    public OpenCVForUnity.Mat rgbMat;

    public AudioSource effectAS1;
    public AudioSource effectAS2;
    public AudioSource effectAS3;
    public AudioSource effectAS4;
    public AudioSource bgmAS;

    public GameObject quitImg, quitBtn, cancelBtn;
    public GameObject modelCamera, mcamPlane, bgPlane, previewPlane, mainCamera, targetPlane, Quad;
    public GameObject jdtModel, smkModel, model, cloud, fruit;
    public Material[] materialArray;
    public Material randomMat;
    public GameObject Background, loadingImg, cameraLostImg, gameUI;

    public GameObject effect1, effect2, effect3, effect4;

    /// <summary>
    /// Clips keyed by AudioClip.name and filled by the loading coroutines. Update, GameAudioPlay
    /// and GameControl look up "try", "shibai", "daojuchufa" and "greatending", so those clips must
    /// keep those names. GameControl receives a reference to this same dictionary through its
    /// reflective copy.
    /// </summary>
    public Dictionary<string, AudioClip> audioDict;

    /// <summary>
    /// Download handle for the lesson bundle. It is kept so that UnloadResources can unload it and
    /// so that the UI loader can wait on it after its own failure.
    /// </summary>
    private WWW resBundle;

    public Material faceMaterial;
    /// <summary>
    /// Three textures, filled from yw_sg4, yw_sg5 and yw_sg6. Each spawned fruit clone gets one of
    /// them at random.
    /// </summary>
    public Texture[] fruitTexture = new Texture[3];
    /// <summary>
    /// Slot 0 of targetImgTexture (t1) is shown on targetPlane and sent to the phone. Slot 2 (t3)
    /// supplies the alpha channel that becomes the detection mask.
    /// </summary>
    public Texture2D[] targetImgTexture, huaTexture;
    public List<GameObject> Num_List = new List<GameObject>();

    /// <summary>
    /// JSON map of bundle URLs, read as ["GAMESG"]["AB" + lesson] and ["GAMESG"]["GAMEUI"]. It is
    /// either copied from the manager component or parsed from PlayerPrefs in
    /// LoadingModelFromAssetBundle.
    /// </summary>
    public JsonData aBURLJd;
    /// <summary>
    /// abLocalDownload replaces the bundle URLs with file paths under Application.dataPath.
    /// resourceDownload selects Resources loading instead of bundles.
    /// </summary>
    public bool abLocalDownload, resourceDownload;

    /// <summary>
    /// Voice channel taken from modelCamera's AudioSource. The length of its current clip also sets
    /// the intro delays in StartGameCoroutine and ParrotCtrl.BeginAS.
    /// </summary>
    public AudioSource gameAS;

    /// <summary>
    /// Scratch holders for the asset being loaded. Each is nulled right after use, so the loaded
    /// object ends up referenced only by its final field.
    /// </summary>
    private UnityEngine.Object resources;
    private UnityEngine.Object modelPreb;
    /// <summary>
    /// Lesson number built into the Resources paths and the bundle key. Start sets it to 27 before
    /// any loader runs.
    /// </summary>
    private int openedLessonNum;
    private int openedLevelNum;
    private Texture2D texture;
    private Texture2D previewTexture;
    /// <summary>
    /// Doubles as the one-time setup flag in Update. It stays null until the first frame at least
    /// 160 pixels wide allocates the textures and builds targetMat.
    /// </summary>
    private Color32[] colors;
    /// <summary>
    /// 160x90 single-channel mask from SetTargetRect, nonzero where the template is nearly
    /// transparent. Every masked copyTo in ColorTrack and DetectColor uses it, so frames must be
    /// resized to exactly 160x90 before they are tested.
    /// </summary>
    private Mat targetMat;

    private Component gameObjectManagerComp;
    /// <summary>
    /// PlayerPrefs key holding the bundle URL JSON as a string. It is used when aBURLJd was not
    /// copied in from the manager component.
    /// </summary>
    private string ABJdOfStrStr = "ABJdOfStr";
    private string openedLessonNumStr = "OpenedLessonNum";

    public Sprite objSprite;

    /// <summary>
    /// Set once, by ColorFoundedFunc. After that, Update skips both color detection and jdt
    /// animation tracking.
    /// </summary>
    private bool foundedTagetColor;
    /// <summary>
    /// Set only at the end of a successful load. Until then Update does nothing but key handling,
    /// so a failed bundle load leaves the scene idle.
    /// </summary>
    private bool loadingOver;
    /// <summary>
    /// Makes the game-start block in Update run a single time.
    /// </summary>
    private bool setGameControl;
    /// <summary>
    /// Set when the model animator enters "yidong". Together with setGameControl it gates the
    /// switch into the mini game.
    /// </summary>
    private bool isModelShowOver;

    /// <summary>
    /// Last seen fullPathHash for each animator's base layer. Starting at 1 makes the first check
    /// treat the current state as new, unless that state's hash happens to be 1.
    /// </summary>
    private int modelAniStateIndex = 1;
    private int jdtAniStateIndex = 1;

    private CascadeClassifier cascade;
    private MatOfRect faces;
    private OpenCVForUnity.Rect[] faceRects;
    private AnimatorStateInfo modelAniState;
    private AnimatorStateInfo jdtAniState;
    private float faceFoundTime;
    /// <summary>
    /// Seconds of accumulated color matches. It rises by deltaTime while matching and falls twice
    /// as fast otherwise. The jdt "found" flag turns on when it crosses 0.2 and off when it reaches
    /// 0.
    /// </summary>
    private float foundedTime;

    public Material hua1Material, hua2Material;

    /// <summary>
    /// Created by initServerCamera when no usable local camera exists. Update reads its texture and
    /// clientConnected.
    /// </summary>
    public ServerForCamera camServer;

    public GameObject serverForCameraObj;
    public GameObject broadCastObj;

    /// <summary>
    /// PlayerPrefs key whose value must be "true" for the local webcam path to be taken.
    /// </summary>
    private string LeTVCameraCheckStr = "IsLetvCameraFound";
    /// <summary>
    /// PlayerPrefs flag set to "true" just before returning to the level scene.
    /// </summary>
    private string isGameBackToLevelStr = "IsGameBackToLevel";

    public bool openCamServer;

    /// <summary>
    /// Instance is set in Awake so that components created later can use it. The sleep timeout
    /// keeps the screen on during camera play.
    /// </summary>
    private void Awake()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Instance = this;
    }

    /// <summary>
    /// Allocates the asset arrays before GetGameObjectFromManager starts the loaders that fill
    /// them. gameAS is read from modelCamera after the reflective copy, so modelCamera must arrive
    /// from the manager component.
    /// </summary>
    void Start () {
        materialArray = new Material[4];

        targetImgTexture = new Texture2D[10];
        huaTexture = new Texture2D[4];

        audioDict = new Dictionary<string, AudioClip>();

        openedLessonNum = 27;

        // Copies the shared fields and starts the load coroutines. Each coroutine runs up to its
        // first yield right here, before gameAS below is assigned.
        GetGameObjectFromManager();

        gameAS = modelCamera.GetComponent<AudioSource>();

        rgbMat = new Mat();

        // The local webcam is used only when a device exists and the PlayerPrefs camera flag is
        // "true". Otherwise a TCP server waits for a phone to stream frames.
        if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(LeTVCameraCheckStr) != "true")
        {
            initServerCamera();
            print("camera not found !!!");
        }
        else
        {
            quadQTMat = Quad.AddComponent<OpenCVForUnitySample.WebCamTextureToMatSample>();
            print("camera found !!!");
        }

        // Template plane starts unmirrored. It is switched to -1 on x when the first streamed
        // frame arrives, matching the mirrored Quad.
        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1f, 1f);
    }

    /// <summary>
    /// Frame loop. Key handling comes first so Escape works during loading, then a one-time switch
    /// into the mini game, then capture and detection, and finally main-model state tracking. The
    /// early returns for a lost camera or a narrow frame also skip that tracking for the frame.
    /// </summary>
    private void Update()
    {
        InputDetect();

        if (!loadingOver)
            return;

        // Runs once, after the model animator has reached "yidong". It plays the "try" clip, loops
        // the background music and hands the model over to the mini game.
        if (!setGameControl && isModelShowOver)
        {
            setGameControl = true;

            gameAS.clip = audioDict["try"];
            gameAS.Play();

            bgmAS.loop = true;
            bgmAS.Play();

            AddComponentToModel();
        }

        // The streamed texture is non-null once ServerForCamera.initServer has run. So in server
        // mode this block is entered even before a phone connects, and it ends in the camera-lost
        // branch.
        if ((quadQTMat != null && quadQTMat.rgbaMat != null) || (camServer != null && camServer.texture != null))
        {
            if (camServer != null && camServer.clientConnected)
            {
                // Decodes the latest streamed image into a temporary 8-bit RGBA Mat of the
                // texture's current size, copies it into rgbMat and releases the temporary at
                // once.
                Mat tempMat = new Mat(camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
                Utils.texture2DToMat(camServer.texture, tempMat);
                tempMat.copyTo(rgbMat);
                tempMat.release();

                // First streamed frame after a loss. Hide the notice and set the orthographic
                // size. If the Quad has no texture yet, bind the stream texture to it and mirror
                // both the Quad and the template horizontally.
                if (cameraLostImg.activeSelf)
                {
                    cameraLostImg.SetActive(false);
                    mainCamera.GetComponent<Camera>().orthographicSize = 180f;
                    if (Quad.GetComponent<MeshRenderer>().material.mainTexture == null)
                    {
                        Quad.GetComponent<MeshRenderer>().material.mainTexture = camServer.texture;
                        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1f, 1f);
                        Quad.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1f, 1f);
                    }
                }

            }
            else if (WebCamTexture.devices.Length != 0 && PlayerPrefs.GetString(LeTVCameraCheckStr) == "true")
                quadQTMat.rgbaMat.copyTo(rgbMat);
            else
            {
                // Server mode without a connected phone: the two conditions above are exact
                // opposites of the Start test, so this is the only remaining case. Show the notice
                // and end the frame, which also skips model tracking.
                if (!cameraLostImg.activeSelf)
                    cameraLostImg.SetActive(true);
                return;
            }

            // Mirrors rgbMat around its vertical axis (flip code 1) in place, before setup or
            // detection read it.
            Core.flip(rgbMat, rgbMat, 1);

            if (colors == null)
            {
                // Frames narrower than 160 pixels are skipped. colors stays null, so setup is
                // retried on a later frame.
                if (rgbMat.width() < 160)
                    return;

                // colors, texture and previewTexture are sized from the first usable frame and are
                // never reallocated afterwards.
                colors = new Color32[rgbMat.width() * rgbMat.height()];
                texture = new Texture2D(rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);
                previewTexture = new Texture2D(rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);
                mcamPlane.GetComponent<Renderer>().material.mainTexture = texture;
                previewPlane.GetComponent<Renderer>().material.mainTexture = previewTexture;

                print(Quad.transform.lossyScale);
                targetPlane.transform.localScale = new Vector3(Quad.transform.localScale.x / 10, 1, Quad.transform.localScale.y / 10);

                // Builds targetMat now. This point is reached only after loadingOver, so
                // targetImgTexture[2] is already loaded.
                SetTargetRect();
            }

            if (!foundedTagetColor)
            {
                // Aspect ratio of the frame. A ratio between 1.3 and 1.4 takes the cropping
                // branch; a 4:3 frame gives 1.333.
                float temp = (float)rgbMat.width() / rgbMat.height();

                Mat tempMat;
                if (temp <= 1.4f && temp >= 1.3f)
                {
                    // Crops a centered band 0.5625 times the width tall, which is a 16:9 strip.
                    // Example: 640x480 gives band height 360 and offsetY (480-360)/2 = 60, so the
                    // rect is (0, 60, 640, 360), then resized to 160x90. SetTargetRect crops the
                    // same way, so frame and mask line up pixel for pixel.
                    int offsetY = (int)((rgbMat.height() - (0.5625f * rgbMat.width())) / 2);
                    OpenCVForUnity.Rect tempRect = new OpenCVForUnity.Rect(0, offsetY, rgbMat.width(), (int)(0.5625f * rgbMat.width()));
                    tempMat = new Mat(rgbMat, tempRect);
                    Imgproc.resize(tempMat, tempMat, new Size(160, 90));
                }
                else
                {
                    // Any other ratio is squeezed straight to 160x90 without cropping.
                    tempMat = new Mat();
                    Imgproc.resize(rgbMat, tempMat, new Size(160, 90));
                }

                // Hysteresis on detection. foundedTime stops growing once past 0.2 and decays at
                // double speed. At 60 fps a match must hold for about 12 to 13 frames to raise
                // "found", and from there about 7 missed frames clear it.
                if (DetectColor(tempMat, "red"))
                {
                    if (foundedTime <= 0.2f)
                        foundedTime += Time.deltaTime;
                    UnityEngine.MonoBehaviour.print("found!!!!!!" + foundedTime);
                    if (foundedTime > 0.2f)
                    {
                        // Raises the jdt animator's "found" flag and starts its own AudioSource if
                        // idle. Both are reversed once foundedTime drains to 0.
                        jdtModel.GetComponent<Animator>().SetBool("found", true);
                        if (!jdtModel.GetComponent<AudioSource>().isPlaying)
                            jdtModel.GetComponent<AudioSource>().Play();
                    }
                }
                else
                {
                    // Misses drain twice as fast as hits accumulate. Clamping at 0 keeps a long
                    // run of misses from delaying the next detection.
                    foundedTime -= Time.deltaTime * 2;
                    if (foundedTime <= 0)
                    {
                        foundedTime = 0;
                        jdtModel.GetComponent<Animator>().SetBool("found", false);
                        if (jdtModel.GetComponent<AudioSource>().isPlaying)
                            jdtModel.GetComponent<AudioSource>().Stop();
                    }
                }

                // Entering the jdt animator's "over" state is what ends detection, through
                // ColorFoundedFunc.
                jdtModelAnimationContorl();
            }
        }

        modelAnimationContorl();
    }

    /// <summary>
    /// Prepares the camera-lost notice for a phone connection and starts the TCP frame server. A
    /// child named "noticeText_tongping" is reused if present. Otherwise a Text is built under
    /// cameraLostImg using the font of its first Text child, inactive ones included, so
    /// cameraLostImg must contain at least one Text.
    /// </summary>
    private void initServerCamera()
    {
        if (cameraLostImg.transform.Find("noticeText_tongping") != null)
        {
            cameraLostImg.transform.Find("noticeText_tongping").gameObject.SetActive(true);
        }
        else
        {
            var noticeTextObj = new GameObject("noticeText");
            Text noticeText = noticeTextObj.AddComponent<Text>();
            noticeText.font = cameraLostImg.GetComponentsInChildren<Text>(true)[0].font;
            noticeText.fontSize = 15;
            noticeText.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
            noticeText.transform.parent = cameraLostImg.transform;
            noticeTextObj.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-60f, -140f, 0);
            noticeTextObj.GetComponent<RectTransform>().sizeDelta = new Vector2(317, 75);
            noticeTextObj.transform.localScale = new Vector3(1, 1, 1);
        }

        // ServerForCamera's Awake creates its broadcast child, and its Start opens the listening
        // socket on the next frame.
        serverForCameraObj = new GameObject("ServerForCamera");
        camServer = serverForCameraObj.AddComponent<ServerForCamera>();
    }

    /// <summary>
    /// Escape is ignored while loading or after the win panel shows. With the camera-lost notice up
    /// it leaves the scene at once; otherwise it toggles the quit dialog. Confirm keys press
    /// whichever Button is currently selected in the EventSystem.
    /// </summary>
    private void InputDetect()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (loadingImg.activeSelf)
                return;

            // gameUI must exist by this point. During loading, the loadingImg check above returns
            // first.
            if (gameUI.transform.Find("winImg").gameObject.activeSelf)
                return;

            if (cameraLostImg.activeSelf)
            {
                quitBtnEneter(); ;
                return;
            }

            if (quitImg.activeSelf == true)
            {
                quitImg.SetActive(false);
                return;
            }
            else
            {
                quitImg.SetActive(true);
                // Selecting cancelBtn makes the confirm keys below dismiss the dialog by default.
                EventSystem.current.SetSelectedGameObject(cancelBtn);
            }
        }

        // Key code 10, A and L act as confirm. The selected object must carry a Button, because
        // its onClick is invoked directly.
        if (Input.GetKeyUp((KeyCode)10) || Input.GetKeyUp(KeyCode.A) || Input.GetKeyUp(KeyCode.L))
        {
            if (EventSystem.current.currentSelectedGameObject != null)
                EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
        }
    }

    /// <summary>
    /// Builds the detection mask from the alpha channel of targetImgTexture[2]. After the RGBA
    /// split, channel 3 is thresholded with THRESH_BINARY_INV at 8, so alpha 0..8 becomes 255 and
    /// anything more opaque becomes 0. The mask then gets the same 4:3 crop and 160x90 resize as
    /// camera frames.
    /// </summary>
    public void SetTargetRect()
    {
        Mat gamePicTexture = new Mat(targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
        Utils.texture2DToMat(targetImgTexture[2], gamePicTexture);
        List<Mat> gamePicList = new List<Mat>();
        Core.split(gamePicTexture, gamePicList);
        targetMat = gamePicList[3];
        Imgproc.threshold(targetMat, targetMat, 8, 255, Imgproc.THRESH_BINARY_INV);

        float temp = (float)targetMat.width() / targetMat.height();

        Mat tempMatMat;
        if (temp <= 1.4f && temp >= 1.3f)
        {
            // Example: a 1024x768 template has a band height of 576 and offsetY (768-576)/2 = 96.
            // It is cropped to (0, 96, 1024, 576) before the resize.
            int offsetY = (int)((targetMat.height() - (0.5625f * targetMat.width())) / 2);
            OpenCVForUnity.Rect tempRect = new OpenCVForUnity.Rect(0, offsetY, targetMat.width(), (int)(0.5625f * targetMat.width()));
            print(offsetY + "  , " + 16f / 9f + "  ,  " + targetMat.width() + " , " + targetMat.height() + "  ,  " + tempRect);
            tempMatMat = new Mat(targetMat, tempRect);
        }
        else
        {
            tempMatMat = targetMat;
        }

        targetMat = tempMatMat;
        Imgproc.resize(targetMat, targetMat, new Size(160, 90));
    }

    /// <summary>
    /// Returns true when the out-of-range area inside the mask forms exactly one outer region that
    /// encloses at least one hole. ColorTrack gives 255 where a pixel is outside the color range,
    /// and copying through targetMat zeros everything outside the template region. RETR_CCOMP
    /// counts outer contours plus holes while RETR_EXTERNAL counts only outer ones, so a total
    /// above 1 with one external contour means one region with holes.
    /// </summary>
    public bool DetectColor(Mat srcMat, string trackColor)
    {
        bool findedResult = false;

        Mat colorTrackMat = ColorTrack(srcMat, trackColor);
        Mat whitePicMat = new Mat();
        colorTrackMat.copyTo(whitePicMat, targetMat);
        Mat whitePicMatRealtime = new Mat();
        // The separate copies give each contour search its own untouched input.
        whitePicMat.copyTo(whitePicMatRealtime);

        List<MatOfPoint> contours = new List<MatOfPoint>();
        Mat hierarchy = new Mat();
        Imgproc.findContours(whitePicMat, contours, hierarchy, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);

        List<MatOfPoint> contours2 = new List<MatOfPoint>();
        Mat hierarchy2 = new Mat();
        Imgproc.findContours(whitePicMatRealtime, contours2, hierarchy2, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

        if (contours.Count > 1 && contours2.Count == 1)
        {
            findedResult = true;
        }

        return findedResult;
    }

    /// <summary>
    /// General form of ColorTrack. It resizes to setResize, converts with COLOR_BGR2HSV, keeps
    /// pixels between minScalar and maxScalar, then applies close 7x7, erode 6x6, dilate 14x14 and
    /// close 7x7. Unlike the named-color form it uses no template mask and no inversion, so matched
    /// pixels come out as 255.
    /// </summary>
    public OpenCVForUnity.Mat ColorTrack(OpenCVForUnity.Mat srcMat, OpenCVForUnity.Size setResize, OpenCVForUnity.Scalar minScalar, OpenCVForUnity.Scalar maxScalar)
    {
        Mat resizeMat = new Mat();
        Mat blurMat = new Mat();
        Mat temp = new Mat();
        Mat processedMat = new Mat();

        Imgproc.resize(srcMat, resizeMat, setResize);

        Imgproc.cvtColor(resizeMat, temp, Imgproc.COLOR_BGR2HSV);
        Core.inRange(temp, minScalar, maxScalar, processedMat);

        Mat kernel1 = new Mat();
        Mat kernel2 = new Mat();
        Mat kernel3 = new Mat();
        kernel1 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        kernel2 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        kernel3 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(6, 6));
        Imgproc.morphologyEx(processedMat, processedMat, Imgproc.MORPH_CLOSE, kernel1);
        Imgproc.erode(processedMat, processedMat, kernel3);
        Imgproc.dilate(processedMat, processedMat, kernel2);
        Imgproc.morphologyEx(processedMat, processedMat, Imgproc.MORPH_CLOSE, kernel1);

        return processedMat;
    }

    /// <summary>
    /// Masks srcMat by targetMat, converts to HSV and keeps the fixed range for the named color; an
    /// unknown name falls back to the "blue" range. After the morphology, an inverse threshold
    /// flips the mask. Pixels zeroed by the template mask have hue 0, which is below every lower
    /// hue bound here, so they also end up 255.
    /// </summary>
    public OpenCVForUnity.Mat ColorTrack(OpenCVForUnity.Mat srcMat, string trackColor)
    {
        Mat rgbMat11 = new Mat();
        // copyTo with a mask into a freshly allocated Mat leaves every unmasked pixel at zero.
        srcMat.copyTo(rgbMat11, targetMat);

        Mat rgbMat1 = rgbMat11;
        Mat rgbMat2 = new Mat();
        Mat blurMat = new Mat();
        Mat processedMat = new Mat();

        // Some branches convert with COLOR_RGB2HSV and others with COLOR_BGR2HSV. Each range only
        // holds meaning together with the conversion on its branch, so edit the two as a pair.
        if (trackColor == "blue")
        {
            Imgproc.cvtColor(rgbMat1, blurMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(blurMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), processedMat);
        }
        else if (trackColor == "orange")
        {
            Imgproc.cvtColor(rgbMat1, rgbMat2, Imgproc.COLOR_BGR2HSV);
            Core.inRange(rgbMat2, new Scalar(49, 115, 164), new Scalar(117, 255, 255), processedMat);
        }
        else if (trackColor == "yellow")
        {
            Imgproc.cvtColor(rgbMat1, blurMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(blurMat, new Scalar(20, 55.78f, 239), new Scalar(60, 171.89f, 255), processedMat);
        }
        else if (trackColor == "red")
        {
            Imgproc.cvtColor(rgbMat1, rgbMat2, Imgproc.COLOR_BGR2HSV);
            Core.inRange(rgbMat2, new Scalar(115, 98, 0), new Scalar(141, 255, 255), processedMat);
        }
        else if (trackColor == "green")
        {
            Imgproc.cvtColor(rgbMat1, rgbMat2, Imgproc.COLOR_BGR2HSV);
            Core.inRange(rgbMat2, new Scalar(35.35f, 95.62f, 103.59f), new Scalar(56.62f, 255, 255), processedMat);
        }
        else
        {
            Imgproc.cvtColor(rgbMat1, blurMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(blurMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), processedMat);
        }

        Mat kernel1 = new Mat();
        Mat kernel2 = new Mat();
        Mat kernel3 = new Mat();
        kernel1 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        kernel2 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        kernel3 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        // Closing fills small gaps and erosion drops specks smaller than the 7x7 kernel. The
        // larger 14x14 dilation then grows what survives, before a final close.
        Imgproc.morphologyEx(processedMat, processedMat, Imgproc.MORPH_CLOSE, kernel1);
        Imgproc.erode(processedMat, processedMat, kernel3);
        Imgproc.dilate(processedMat, processedMat, kernel2);
        Imgproc.morphologyEx(processedMat, processedMat, Imgproc.MORPH_CLOSE, kernel1);
        // Inverse threshold at 0: every nonzero pixel becomes 0 and every zero pixel becomes 255.
        Imgproc.threshold(processedMat, processedMat, 0, 255, Imgproc.THRESH_BINARY_INV);

        return processedMat;
    }

    //查找面积最大的轮廓    
    public void FindMaxContours(Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea)
    {
        // Fills contours with the external contours of a copy of src and reports the index and
        // area of the largest. The strict comparison keeps the first of equal areas. With no
        // contours, both outputs are 0.
        double tempArea = 0;
        double maxContersArea = 0;
        Mat hierarchy = new Mat();
        Mat dst_canny = new Mat();
        src.copyTo(dst_canny);
        int iIndex = 0;
        Imgproc.findContours(dst_canny, contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);
        if (contours.Count > 0)
        {
            float[] radius = new float[1];
            Point center = new Point();
            List<MatOfPoint2f> approx = new List<MatOfPoint2f>();
            for (int i = 0; i < contours.Count; i++)
            {
                MatOfPoint2f dst = new MatOfPoint2f(contours[i].toArray());
                approx.Add(dst);
                tempArea = Imgproc.contourArea(contours[i]);
                if (tempArea > maxContersArea)
                {
                    maxContersArea = tempArea;
                    iIndex = i;
                }
            }
        }
        maxArea = maxContersArea;
        maxIndex = iIndex;
    }

    public void PlayModelAnimation()
    {

    }

    /// <summary>
    /// Ends detection and starts the reveal: it tells a streaming phone to stop, hides the template
    /// plane and schedules the effects. Timeline in seconds: effect1 and modelCamera at 0, model at
    /// 1, effect2 at 2, effect4 at 3, effect4 off at 9 and effect2 off at 9.5. It runs once,
    /// because jdt tracking stops as soon as foundedTagetColor is set.
    /// </summary>
    public void ColorFoundedFunc()
    {
        if (camServer != null)
        {
            camServer.ScanOver();
        }
        foundedTagetColor = true;
        targetPlane.SetActive(false);
        StartCoroutine(WaitForSetActive(effect1, true, 0));
        StartCoroutine(WaitForSetActive(effect2, true, 2f));
        StartCoroutine(WaitForSetActive(effect4, true, 3f));
        StartCoroutine(WaitForSetActive(effect2, false, 9.5f));
        StartCoroutine(WaitForSetActive(effect4, false, 9f));
        StartCoroutine(WaitForSetActive(modelCamera, true, 0));
        StartCoroutine(WaitForSetActive(model, true, 1f));

        print("ColorFoundedFunc !!!!!!!!!");
    }

    IEnumerator WaitForPlayAS(AudioSource audioSource, float second)
    {
        yield return new WaitForSeconds(second);
        audioSource.Play();
    }

    IEnumerator WaitForSetActive(GameObject go, bool act, float second)
    {
        yield return new WaitForSeconds(second);
        go.SetActive(act);
    }

    /// <summary>
    /// Detects changes in the model's base-layer state. It acts only on frames where fullPathHash
    /// differs from the stored value, and sets isModelShowOver when the new state is "yidong".
    /// Staying in "yidong" does not fire again, and nothing in this class clears the flag.
    /// </summary>
    public void modelAnimationContorl()
    {
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        if (modelAniStateIndex == modelAniState.fullPathHash)
        {
            return;
        }
        else
        {
            if (modelAniState.IsName("yidong"))
            {
                isModelShowOver = true;
            }
        }

        modelAniStateIndex = modelAniState.fullPathHash;
    }

    /// <summary>
    /// Same change detection for the jdt animator. Entering its "over" state triggers
    /// ColorFoundedFunc.
    /// </summary>
    public void jdtModelAnimationContorl()
    {
        jdtAniState = jdtModel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        if (jdtAniStateIndex == jdtAniState.fullPathHash)
        {
            return;
        }
        else
        {
            if (jdtAniState.IsName("over"))
            {
                ColorFoundedFunc();
            }
        }

        jdtAniStateIndex = jdtAniState.fullPathHash;
    }

    /// <summary>
    /// Plays a named clip on gameAS. While something is playing, justPlay true interrupts it and
    /// justPlay false drops the request; when gameAS is idle the clip plays either way. The name
    /// must be a key in audioDict, otherwise the dictionary lookup throws.
    /// </summary>
    public void GameAudioPlay(string AudioName, bool justPlay)
    {
        if (gameAS.isPlaying)
        {
            if (justPlay)
            {
                gameAS.Stop();

                gameAS.clip = audioDict[AudioName];
                gameAS.Play();
            }
        }
        else
        {
            gameAS.clip = audioDict[AudioName];
            gameAS.Play();
        }
    }

    /// <summary>
    /// Wires the quit dialog buttons. Whichever loader finishes or fails calls it, so the listeners
    /// are added once per scene load.
    /// </summary>
    public void SetBtnFunc()
    {
        quitBtn.GetComponent<Button>().onClick.AddListener(quitBtnEneter);
        cancelBtn.GetComponent<Button>().onClick.AddListener(cancelBtnEneter);
    }

    /// <summary>
    /// Leaves the scene through UnloadResources. It is also reached by SendMessage from
    /// ScoreMananger's quit button, and directly on Escape while the camera-lost notice is up.
    /// </summary>
    public void quitBtnEneter()
    {
        StartCoroutine(UnloadResources());
    }

    public void againBtnEneter()
    {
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
    /// Unloads the lesson bundle with Unload(false), so objects already taken from it stay alive,
    /// and frees unused assets. It then flags the return in PlayerPrefs and loads "LevelSG". The
    /// single-frame yields spread this work across frames.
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
    /// Copies each public field of the sibling component whose type name is "GameObjMagSG" into the
    /// same-named public field here. Fields are matched by name only, so a type mismatch makes
    /// SetValue throw. "ResDownLoadPath" and "ddGuideModelPath" are copied only when their string
    /// form is non-empty. The component must be present, or the field loop dereferences null.
    /// </summary>
    private void GetGameObjectFromManager()
    {
        foreach (var comp in GetComponents<Component>())
        {
            if (comp.GetType().Name == "GameObjMagSG")
            {
                gameObjectManagerComp = comp;
            }
        }

        foreach (var fFrom in gameObjectManagerComp.GetType().GetFields())
        {
            foreach (var fTo in this.GetType().GetFields())
            {
                if (fFrom.Name == fTo.Name)
                {
                    if (fFrom.Name == "ResDownLoadPath" || fFrom.Name == "ddGuideModelPath")
                    {
                        if (fFrom.GetValue(gameObjectManagerComp).ToString() != string.Empty)
                            fTo.SetValue(this, fFrom.GetValue(gameObjectManagerComp));
                    }
                    else
                    {
                        fTo.SetValue(this, fFrom.GetValue(gameObjectManagerComp));
                    }
                }
            }
        }

        // The model loader starts first. In bundle mode its synchronous part parses aBURLJd, which
        // LoadingGameUIPrefab reads only after its first yield.
        if (!resourceDownload)
            StartCoroutine(LoadingModelFromAssetBundle());
        else
            StartCoroutine(LoadingModelFromResource());

        StartCoroutine(LoadingGameUIPrefab());
    }

    /// <summary>
    /// Loads and instantiates the gameUI prefab, inactive, under quitImg's parent with zero local
    /// position and unit scale. It stays inactive until GameControl adds ScoreMananger and
    /// activates it.
    /// </summary>
    IEnumerator LoadingGameUIPrefab()
    {
        yield return null;

        // Bundle mode takes the URL from aBURLJd, or a local file path when abLocalDownload is
        // set. Version 1 lets LoadFromCacheOrDownload reuse a cached copy.
        if (!resourceDownload)
        {
            string ResDownLoadPath = aBURLJd["GAMESG"]["GAMEUI"].ToString();
            if (abLocalDownload)
                ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/" + "sggameui";
            WWW gameuiBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
            yield return gameuiBundle;
            // On failure the scene is left, but only after the lesson bundle request is done, so
            // that UnloadResources can unload what it holds.
            if (gameuiBundle.error != null)
            {
                Debug.Log("gameuiBundle 加载 出错  !!!!!");
                while (!resBundle.isDone) yield return null;
                quitBtnEneter();
                yield break;
            }

            var modelPrebReq = gameuiBundle.assetBundle.LoadAssetAsync("gameUI", typeof(GameObject));

            yield return modelPrebReq;
            UnityEngine.Object uiPreb = modelPrebReq.asset;
            gameUI = Instantiate(uiPreb) as GameObject;
            gameUI.SetActive(false);

            yield return null;

            uiPreb = null;
            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0, 0, 0);
            gameUI.transform.localScale = new Vector3(1f, 1f, 1f);

            // Unload(false) frees the bundle while keeping the instantiated UI.
            gameuiBundle.assetBundle.Unload(false);
        }
        else
        {
            modelPreb = Resources.Load("SGGame/GameUI/" + "gameUI", typeof(GameObject));
            gameUI = Instantiate(modelPreb) as GameObject;
            gameUI.SetActive(false);

            yield return null;

            modelPreb = null;
            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0, 0, 0);
            gameUI.transform.localScale = new Vector3(1f, 1f, 1f);
        }
    }

    /// <summary>
    /// Resources counterpart of LoadingModelFromAssetBundle. It loads the same assets, sets the
    /// same poses and ends the same way, using paths "SGGame/27/&lt;folder&gt;/&lt;name&gt;". The
    /// single-frame yields spread the loading across many frames.
    /// </summary>
    IEnumerator LoadingModelFromResource()
    {
        #region Model

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/" + "yw_1106", typeof(GameObject));

        model = Instantiate(modelPreb) as GameObject;

        yield return null;

        modelPreb = null;
        // Pose under modelCamera during the reveal. AddComponentToModel later moves the model to
        // (-0.2, 0, 0.8) at scale 0.8.
        model.transform.parent = modelCamera.transform;
        model.transform.localPosition = new Vector3(0, -0.075f, 0.8f);
        model.transform.localEulerAngles = new Vector3(0, -180, 0);
        model.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/" + "BackGround", typeof(GameObject));

        Background = Instantiate(modelPreb) as GameObject;
        Background.SetActive(false);

        yield return null;

        modelPreb = null;
        Background.transform.parent = modelCamera.transform;
        Background.transform.localPosition = new Vector3(0, 0, 18f);
        Background.transform.localEulerAngles = new Vector3(90, 180, 0);
        Background.transform.localScale = new Vector3(1.6f, 1f, 0.9f);

        // The yw_x1 and yw_x2 instances stay inactive and serve as templates that CreatFruitCtrl
        // clones. The clones are re-parented, and their names keep "yw_x1" or "yw_x2", which
        // ParrotCtrl's collision test relies on.
        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/" + "yw_x1", typeof(GameObject));

        fruit = Instantiate(modelPreb) as GameObject;

        yield return null;

        modelPreb = null;
        fruit.transform.parent = modelCamera.transform;
        fruit.SetActive(false);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/" + "yw_x2", typeof(GameObject));

        cloud = Instantiate(modelPreb) as GameObject;

        yield return null;

        modelPreb = null;
        cloud.transform.parent = modelCamera.transform;
        cloud.SetActive(false);
        #endregion

        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);


        #region Image
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/" + "t1", typeof(Texture2D));

        yield return null;

        // t1 in slot 0 is the template shown on targetPlane. t3 in slot 2 feeds the detection
        // mask.
        targetImgTexture[0] = resources as Texture2D;
        resources = null;

        #region diamond

        yield return null;

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/" + "objImg", typeof(Sprite));

        yield return null;

        objSprite = resources as Sprite;
        resources = null;

        #endregion

        yield return null;

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/" + "t3", typeof(Texture2D));

        yield return null;

        targetImgTexture[2] = resources as Texture2D;
        resources = null;

        yield return null;

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/" + "yw_sg4", typeof(Texture2D));

        yield return null;

        fruitTexture[0] = resources as Texture2D;
        resources = null;

        yield return null;

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/" + "yw_sg5", typeof(Texture2D));

        yield return null;

        fruitTexture[1] = resources as Texture2D;
        resources = null;

        yield return null;

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/" + "yw_sg6", typeof(Texture2D));

        yield return null;

        fruitTexture[2] = resources as Texture2D;
        resources = null;

        #endregion

        #region Audio

        yield return null;

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/" + "zhichulai", typeof(AudioClip));

        yield return null;

        AudioClip audio1 = resources as AudioClip;
        resources = null;

        yield return null;

        // Keys come from clip.name, and Dictionary.Add throws if two clips share a name.
        audioDict.Add(audio1.name, audio1);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/" + "daojuchufa", typeof(AudioClip));

        yield return null;

        AudioClip daojuchufa_Apple = resources as AudioClip;
        resources = null;

        yield return null;

        audioDict.Add(daojuchufa_Apple.name, daojuchufa_Apple);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/" + "greatending", typeof(AudioClip));

        yield return null;

        AudioClip audio3 = resources as AudioClip;
        resources = null;

        yield return null;

        audioDict.Add(audio3.name, audio3);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/" + "yidong", typeof(AudioClip));

        yield return null;

        AudioClip audio5 = resources as AudioClip;
        resources = null;

        yield return null;

        audioDict.Add(audio5.name, audio5);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/" + "bgm", typeof(AudioClip));

        yield return null;

        AudioClip audio6 = resources as AudioClip;
        resources = null;

        yield return null;

        audioDict.Add(audio6.name, audio6);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/" + "try", typeof(AudioClip));

        yield return null;

        AudioClip audio7 = resources as AudioClip;
        resources = null;

        yield return null;

        audioDict.Add(audio7.name, audio7);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/" + "shibai", typeof(AudioClip));

        yield return null;

        AudioClip audio8 = resources as AudioClip;
        resources = null;

        yield return null;

        audioDict.Add(audio8.name, audio8);

        // bgmAS gets the clip loaded as "bgm" and gameAS the one loaded as "zhichulai". Update
        // later switches gameAS to "try".
        bgmAS.clip = audioDict[audio6.name];
        gameAS.clip = audioDict[audio1.name];
        #endregion

        SetBtnFunc();

        // From here on Update runs capture and detection. SetBtnFunc has already run, so the
        // dialog buttons work as soon as Escape is usable.
        loadingOver = true;

        targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];

        loadingImg.SetActive(false);
    }

    /// <summary>
    /// Downloads the lesson bundle, or takes it from the cache, and pulls the same model, images
    /// and clips as the Resources loader. On a load error it only wires the buttons and hides the
    /// loading image. loadingOver stays false, so Update never gets past its early return and the
    /// Escape quit dialog is the way out.
    /// </summary>
    IEnumerator LoadingModelFromAssetBundle()
    {
        // aBURLJd may already hold the manager's copy. Otherwise it is parsed from the JSON string
        // saved in PlayerPrefs.
        if (aBURLJd == null)
            aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));

        print("openedLessonNum:  " + openedLessonNum);
        // The bundle key is "AB" plus the lesson number, "AB27" here.
        string ResDownLoadPath = aBURLJd["GAMESG"]["AB" + openedLessonNum].ToString();

        if (abLocalDownload)
            ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/" + "sggame" + openedLessonNum + "ab";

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
            #region 模型加载

            var modelPrebReq = resBundle.assetBundle.LoadAssetAsync("yw_1106", typeof(GameObject));

            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;

            model = Instantiate(modelPreb) as GameObject;

            yield return null;

            modelPreb = null;
            model.transform.parent = modelCamera.transform;
            model.transform.localPosition = new Vector3(0, -0.075f, 0.8f);
            model.transform.localEulerAngles = new Vector3(0, -180, 0);
            model.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("BackGround", typeof(GameObject));

            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;

            Background = Instantiate(modelPreb) as GameObject;
            Background.SetActive(false);

            yield return null;

            modelPreb = null;
            Background.transform.parent = modelCamera.transform;
            Background.transform.localPosition = new Vector3(0, 0, 18f);
            Background.transform.localEulerAngles = new Vector3(90, 180, 0);
            Background.transform.localScale = new Vector3(1.6f, 1f, 0.9f);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("yw_x1", typeof(GameObject));

            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;

            fruit = Instantiate(modelPreb) as GameObject;
            fruit.SetActive(false);

            yield return null;

            modelPreb = null;

            // yw_x2 is loaded synchronously, unlike the other prefabs. The yield after it only
            // spaces out the work.
            modelPreb = resBundle.assetBundle.LoadAsset("yw_x2", typeof(GameObject));
            yield return null;

            cloud = Instantiate(modelPreb) as GameObject;

            cloud.SetActive(false);

            yield return null;

            modelPreb = null;

            #endregion

            modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

            #region 图片加载
            resources = resBundle.assetBundle.LoadAsset("t1", typeof(Texture2D));

            yield return null;

            targetImgTexture[0] = resources as Texture2D;
            resources = null;

            #region diamond

            yield return null;

            resources = resBundle.assetBundle.LoadAsset("objImg", typeof(Sprite));

            yield return null;

            objSprite = resources as Sprite;
            resources = null;

            #endregion

            yield return null;

            resources = resBundle.assetBundle.LoadAsset("t3", typeof(Texture2D));

            yield return null;

            targetImgTexture[2] = resources as Texture2D;
            resources = null;

            yield return null;

            resources = resBundle.assetBundle.LoadAsset("yw_sg4", typeof(Texture2D));

            yield return null;

            fruitTexture[0] = resources as Texture2D;
            resources = null;

            yield return null;

            resources = resBundle.assetBundle.LoadAsset("yw_sg5", typeof(Texture2D));

            yield return null;

            fruitTexture[1] = resources as Texture2D;
            resources = null;

            yield return null;

            resources = resBundle.assetBundle.LoadAsset("yw_sg6", typeof(Texture2D));

            yield return null;

            fruitTexture[2] = resources as Texture2D;
            resources = null;
            #endregion

            #region 音频加载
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
            print("audio1: " + audio1);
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
            #endregion
            bgmAS.clip = audioDict[audio6.name];
            gameAS.clip = audioDict[audio1.name];

            SetBtnFunc();

            loadingOver = true;

            targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];

            yield return null;

            loadingImg.SetActive(false);

            // Unload(false) releases the bundle but keeps the instantiated objects and the loaded
            // textures and clips in use.
            resBundle.assetBundle.Unload(false);

            print("AB loadingOver");
        }
    }

    /// <summary>
    /// Turns the revealed model into the player. It gets a Rigidbody with rotation frozen, drag 30
    /// and gravity off until ParrotCtrl's intro wait ends, then ParrotCtrl, a new pose, the visible
    /// Background, the delayed spawner and GameControl. GameControl's Start later copies same-named
    /// fields from this component, so model, gameUI, audioDict and gameAS must be set by then.
    /// </summary>
    public void AddComponentToModel()
    {
        #region 添加组件
        model.AddComponent<Rigidbody>();
        model.GetComponent<Rigidbody>().freezeRotation = true;
        model.GetComponent<Rigidbody>().drag = 30;
        model.GetComponent<Rigidbody>().mass = 0;
        model.GetComponent<Rigidbody>().useGravity = false;
        model.AddComponent<ParrotCtrl>();

        model.transform.localPosition = new Vector3(-0.2f, 0f, 0.8f);
        model.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
        #endregion

        Background.SetActive(true);

        StartCoroutine(StartGameCoroutine());

        gameObject.AddComponent<GameControl>();
    }

    /// <summary>
    /// Waits for the length of gameAS's current clip, which Update has just set to "try", so
    /// spawning begins when that clip ends.
    /// </summary>
    IEnumerator StartGameCoroutine()
    {
        yield return new WaitForSeconds(Instance.gameAS.clip.length);

        Background.AddComponent<CreatFruitCtrl>();
    }

    /// <summary>
    /// Player control attached to the model. After the intro clip it enables gravity and starts the
    /// countdown. Confirm keys give a short upward burst. Touching a yw_x2 clone scores and
    /// touching a yw_x1 clone plays a failure cue. Dropping below local y -0.25 costs up to five
    /// points, followed by a blinking respawn.
    /// </summary>
    public class ParrotCtrl : MonoBehaviour
    {

        bool isDie = false;
        bool isBeginTimer = false;
        /// <summary>
        /// Seconds since the last flap. Lift is applied while it is between 0 and 0.5.
        /// </summary>
        float timer = 0;
        /// <summary>
        /// b is set when the intro wait ends. Flaps and the slow upward drift stay off until then.
        /// </summary>
        bool b = false;

        /// <summary>
        /// b2 makes the fall penalty apply once per fall, until Effect re-arms it.
        /// </summary>
        bool b2 = false;

        void Start()
        {
            StartCoroutine(BeginAS());

        }

        /// <summary>
        /// Reads Instance.gameAS.clip when it starts, so the wait matches whatever clip is assigned
        /// at that moment, normally "try". Setting isGameStart lets ScoreMananger's countdown begin
        /// subtracting.
        /// </summary>
        IEnumerator BeginAS()
        {
            print(Instance.gameAS.clip.name);

            yield return new WaitForSeconds(Instance.gameAS.clip.length);
            gameObject.GetComponent<Rigidbody>().useGravity = true;
            b = true;

            ScoreMananger.Instance.isGameStart = true;
        }


        /// <summary>
        /// Per frame: stop at game over, flap on a confirm key, apply flap lift for 0.5 s, drift
        /// slowly upward and check for a fall. A flap needs local y below 0.075 and the intro to be
        /// over.
        /// </summary>
        void Update()
        {

            if (GameControl.gameControl.isGameOver)
            {
                gameObject.GetComponent<Rigidbody>().useGravity = false;
                return;
            }

            if ((Input.GetKeyUp(KeyCode.JoystickButton0) || Input.GetKeyUp((KeyCode)10) || Input.GetKeyUp(KeyCode.A) || Input.GetKeyUp(KeyCode.L)) && (transform.localPosition.y < 0.075f && b))
            {

                // The timer is reset here and incremented on the same frame, so lift begins
                // immediately. Adding Time.deltaTime/4 per frame over 0.5 s comes to about 0.125
                // units along the model's own y axis.
                gameObject.GetComponent<Animator>().SetTrigger("fly");
                isBeginTimer = true;
                timer = 0;

            }

            if (isBeginTimer)
            {
                timer += Time.deltaTime;
            }

            if (timer > 0 && timer < 0.5f)
            {
                transform.Translate(0, Time.deltaTime / 4, 0);
            }

            if (timer >= 0.5f)
            {
                timer = 0;
                isBeginTimer = false;
            }

            if (!isDie && b)
                transform.Translate(0, Time.deltaTime / 80, 0);

            // Fall penalty: subPoint runs five times and each call stops at 0, so a score of 3
            // drops to 0. Removing the Rigidbody freezes the body until Effect adds a new one.
            if (transform.localPosition.y < -0.25f && !b2)
            {
                b2 = true;
                ScoreMananger.Instance.subPoint();
                ScoreMananger.Instance.subPoint();
                ScoreMananger.Instance.subPoint();
                ScoreMananger.Instance.subPoint();
                ScoreMananger.Instance.subPoint();
                Instance.GameAudioPlay("shibai", true);
                isDie = true;
                Destroy(gameObject.GetComponent<Rigidbody>());
                StartCoroutine("Effect");

            }
        }

        /// <summary>
        /// After 1 s it resets the model to its start position and blinks every child off and on
        /// three times at 0.06 s steps. It then adds a fresh Rigidbody with the same drag, mass and
        /// frozen rotation. A newly added Rigidbody uses gravity by default, so falling resumes,
        /// and clearing b2 last re-arms the penalty.
        /// </summary>
        IEnumerator Effect()
        {
            yield return new WaitForSeconds(1f);
            transform.localPosition = new Vector3(-0.2f, 0f, 0.8f);
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }
            yield return new WaitForSeconds(0.06f);
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(true);
            }
            yield return new WaitForSeconds(0.06f);
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }
            yield return new WaitForSeconds(0.06f);
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(true);
            }
            yield return new WaitForSeconds(0.06f);
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }
            yield return new WaitForSeconds(0.06f);
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(true);
            }

            isDie = false;

            gameObject.AddComponent<Rigidbody>();

            gameObject.GetComponent<Rigidbody>().freezeRotation = true;
            gameObject.GetComponent<Rigidbody>().drag = 30;
            gameObject.GetComponent<Rigidbody>().mass = 0;
            b2 = false;
        }

        /// <summary>
        /// Names are matched by substring because spawned objects are clones of clones, named like
        /// "yw_x2(Clone)(Clone)". A yw_x2 hit adds one point. A yw_x1 hit plays the failure clip
        /// and the "jianfen" trigger without changing the score. Either way the hit object is
        /// destroyed.
        /// </summary>
        public void OnCollisionEnter(Collision other)
        {
            print(other.gameObject.name);
            if (other.gameObject.name.Contains("yw_x2"))
            {
                ScoreMananger.Instance.addPoint();
                gameObject.GetComponent<Animator>().SetTrigger("daojuchufa");
                Instance.GameAudioPlay("daojuchufa", true);
                Destroy(other.gameObject);
            }

            if (other.gameObject.name.Contains("yw_x1"))
            {
                Instance.GameAudioPlay("shibai", true);
                gameObject.GetComponent<Animator>().SetTrigger("jianfen");
                Destroy(other.gameObject);
            }
        }
    }

    /// <summary>
    /// Runs on Background once the intro ends. It scrolls Background's texture horizontally and
    /// spawns an obstacle about every two seconds, until the game is over.
    /// </summary>
    public class CreatFruitCtrl : MonoBehaviour
    {
        float timer;

        private void FixedUpdate()
        {
            if (GameControl.gameControl.isGameOver)
            {
                return;
            }

            // In FixedUpdate, Time.deltaTime is the fixed step, so the offset grows by 1/8 per
            // second. It wraps to 0 after passing 1, giving roughly one cycle every 8 s.
            gameObject.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(gameObject.GetComponent<Renderer>().material.mainTextureOffset.x + Time.deltaTime / 8, 0);

            if (gameObject.GetComponent<Renderer>().material.mainTextureOffset.x > 1)
                gameObject.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0, 0);

            timer += Time.deltaTime;
            // Once the timer passes 2 s, integer Random.Range(0, 3) yields 0, 1 or 2. So a cloud
            // (yw_x2) spawns two times in three and a fruit (yw_x1) one time in three, at x 0.35
            // and a random y within ±0.125 under Background's parent.
            if (timer > 2)
            {
                int ran = UnityEngine.Random.Range(0, 3);
                if (ran != 0)
                {
                    GameObject goo = Instantiate(Instance.cloud) as GameObject;
                    goo.SetActive(true);
                    goo.transform.parent = transform.parent;
                    goo.transform.localPosition = new Vector3(0.35f, UnityEngine.Random.Range(-0.125f, 0.125f), 0.8f);
                    goo.transform.localEulerAngles = new Vector3(0, 180f, 0);
                    goo.transform.localScale = new Vector3(1f, 1f, 1f);
                    goo.AddComponent<FruitCtrl>();
                    timer = 0;
                }
                else
                {
                    GameObject go = Instantiate(Instance.fruit) as GameObject;
                    go.SetActive(true);
                    go.transform.parent = transform.parent;
                    go.transform.localPosition = new Vector3(0.35f, UnityEngine.Random.Range(-0.125f, 0.125f), 0.8f);
                    go.transform.localEulerAngles = new Vector3(90f, 180f, 0f);
                    go.transform.localScale = new Vector3(8, 8, 8);
                    // Each fruit clone gets one of the three fruitTexture entries at random.
                    go.GetComponentInChildren<Renderer>().material.mainTexture = Instance.fruitTexture[UnityEngine.Random.Range(0, 3)];
                    go.AddComponent<FruitCtrl>();
                    timer = 0;

                }
            }

        }
    }

    /// <summary>
    /// Moves each spawned object along its own x axis by deltaTime/10.6 per fixed step. With the
    /// 180-degree Y turn given at spawn, that axis points toward decreasing parent x, so objects
    /// travel from 0.35 toward the -0.35 cull line. Game over destroys all of them.
    /// </summary>
    public class FruitCtrl : MonoBehaviour
    {

        void FixedUpdate()
        {
            if (GameControl.gameControl.isGameOver)
            {
                Destroy(gameObject);
                return;
            }


            transform.Translate(Time.deltaTime / 10.6f, 0, 0);
            if (transform.localPosition.x < -0.35f)
            {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Round UI logic on gameUI. It binds child objects by name, runs a 60 s countdown slider that
    /// only ticks after isGameStart, tracks points, and at time-out messages the manager object and
    /// shows 0 to 5 stars. It is added while gameUI is inactive, so Awake runs only on activation,
    /// after gameManager has been assigned.
    /// </summary>
    public class ScoreMananger : MonoBehaviour
    {
        /// <summary>
        /// Static handle that ParrotCtrl uses for scoring and for starting the countdown.
        /// </summary>
        public static ScoreMananger Instance;

        public GameObject gameManager;
        public GameObject quitImg;
        public GameObject timeSlider;
        public GameObject rightTopImg;
        public GameObject winImg;
        public GameObject pointText;
        public GameObject win_quite, win_again;

        public GameObject score;
        public GameObject objectImg;
        public GameObject objImg;
        public GameObject scoreText;
        public Sprite objSprite;

        /// <summary>
        /// Set by ParrotCtrl after its intro wait. The countdown loop keeps running but subtracts
        /// nothing until then.
        /// </summary>
        public bool isGameStart;

        public int point;

        private bool greatEnding;
        #region Awake、Start

        /// <summary>
        /// SetValue must run before the listeners are added, because it fills win_quite and
        /// win_again.
        /// </summary>
        void Awake()
        {
            Instance = this;
            SetValue();
            win_quite.GetComponent<Button>().onClick.AddListener(QuitBtnEnter);
            win_again.GetComponent<Button>().onClick.AddListener(AgainBtnEnter);
        }

        /// <summary>
        /// Each activation resets the score in both text fields and restarts the countdown.
        /// </summary>
        void OnEnable()
        {
            point = 0;
            pointText.GetComponent<Text>().text = point.ToString();
            scoreText.GetComponent<Text>().text = point.ToString();

            StartGame();
        }
        #endregion

        #region Public function

        public void StartGame()
        {
            timeSlider.GetComponent<Slider>().minValue = 0;
            timeSlider.GetComponent<Slider>().maxValue = 60;
            timeSlider.GetComponent<Slider>().value = 60;
            winImg.SetActive(false);

            StartCoroutine(CountDownTime());
        }


        /// <summary>
        /// Polls every 0.1 s and subtracts 0.1 only once isGameStart is set, so about 600 ticks
        /// empty the slider. The Slider clamps its value at minValue 0, which ends the loop. Six or
        /// more points gives the great ending, with a 5 s pause before GameOver.
        /// </summary>
        IEnumerator CountDownTime()
        {
            while (timeSlider.GetComponent<Slider>().value > 0)
            {
                yield return new WaitForSeconds(0.1f);
                if (isGameStart)
                {
                    timeSlider.GetComponent<Slider>().value -= 0.1f;
                }
            }

            yield return null;

            if (point >= 6)
            {
                greatEnding = true;
            }

            if (greatEnding)
            {
                // SendMessage reaches every component on the manager object. GameControl is the
                // one that defines GreatEnding and GameOver.
                gameManager.SendMessage("GreatEnding");
                yield return new WaitForSeconds(5);
            }

            GameOver();
        }

        /// <summary>
        /// The GameOver message sets isGameOver and hides the model. That stops ParrotCtrl and the
        /// spawner, and every obstacle destroys itself.
        /// </summary>
        public void GameOver()
        {
            gameManager.SendMessage("GameOver");
            winImg.SetActive(true);

            showStar();
        }

        public void addPoint()
        {
            point++;
            pointText.GetComponent<Text>().text = point.ToString();
            scoreText.GetComponent<Text>().text = point.ToString();
        }

        /// <summary>
        /// Never goes below 0, so repeated penalties stop at an empty score.
        /// </summary>
        public void subPoint()
        {
            if (point > 0)
            {
                point--;
                pointText.GetComponent<Text>().text = point.ToString();
                scoreText.GetComponent<Text>().text = point.ToString();
            }
        }

        /// <summary>
        /// Maps points to stars: 0 gives 0, 1-3 gives 1, 4-5 gives 2, 6-7 gives 3, 8-9 gives 4, and
        /// 10 or more gives 5. Example: 7 points gives 3 stars. point cannot be negative, because
        /// subPoint stops at 0.
        /// </summary>
        public void showStar()
        {
            print("point: " + point);

            if (point == 0)
            {
                StartCoroutine(SetStar(0));
            }
            else if (point > 0 && point < 4)
            {
                StartCoroutine(SetStar(1));
            }
            else if (point >= 4 && point < 6)
            {
                StartCoroutine(SetStar(2));
            }
            else if (point >= 6 && point < 8)
            {
                StartCoroutine(SetStar(3));
            }
            else if (point >= 8 && point < 10)
            {
                StartCoroutine(SetStar(4));
            }
            else
            {
                StartCoroutine(SetStar(5));
            }
        }


        void AgainBtnEnter()
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// SendMessage runs SGGameManager27.quitBtnEneter on the manager object, which leaves for
        /// the level scene.
        /// </summary>
        void QuitBtnEnter()
        {
            gameManager.SendMessage("quitBtnEneter");
        }
        #endregion

        #region IEnumerator

        /// <summary>
        /// Hides every star under score, then shows the first level children one per second, so
        /// score needs at least level children; 5 stars take 5 s. Selecting win_again at the end
        /// gives the confirm keys a target.
        /// </summary>
        IEnumerator SetStar(int level)
        {
            for (int i = 0; i < score.transform.childCount; i++)
            {
                score.transform.GetChild(i).gameObject.SetActive(false);
            }
            for (int i = 0; i < level; i++)
            {
                yield return new WaitForSeconds(1);
                score.transform.GetChild(i).gameObject.SetActive(true);
            }
            EventSystem.current.SetSelectedGameObject(win_again);
        }
        #endregion

        #region Private Function

        /// <summary>
        /// Fills each public GameObject field whose name equals a descendant's name, or that name
        /// plus "(Clone)", searching inactive descendants too; later matches overwrite earlier
        /// ones. It then takes objSprite from the manager's SGGameManager27 and quitImg from its
        /// GameControl, so gameManager must already be set.
        /// </summary>
        void SetValue()
        {
            Transform[] parent;
            parent = gameObject.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < parent.Length; i++)
            {
                foreach (var f in this.GetType().GetFields())
                {
                    if (f.FieldType == parent[i].gameObject.GetType())
                    {
                        if (parent[i].name == f.Name || parent[i].name == f.Name + "(Clone)")
                        {
                            f.SetValue(this, parent[i].gameObject);
                        }
                    }
                }
            }

            objSprite = gameManager.GetComponent<SGGameManager27>().objSprite;
            objectImg.GetComponent<Image>().sprite = objSprite;
            objImg.GetComponent<Image>().sprite = objSprite;
            quitImg = gameManager.GetComponent<GameControl>().quitImg;
        }
        #endregion
    }

    /// <summary>
    /// Round state added to the manager object. It copies shared references from the SGGameManager
    /// component and, one frame later, adds ScoreMananger to gameUI and activates it. It answers
    /// the GreatEnding and GameOver messages by setting isGameOver, which ParrotCtrl,
    /// CreatFruitCtrl and FruitCtrl poll.
    /// </summary>
    public class GameControl : MonoBehaviour
    {
        /// <summary>
        /// Static handle, set in Start and polled by ParrotCtrl, CreatFruitCtrl and FruitCtrl.
        /// </summary>
        public static GameControl gameControl;

        public Mat rgbaMat;
        private CascadeClassifier cascade;
        OpenCVForUnity.MatOfRect faces;
        private OpenCVForUnity.Rect[] faceRects;
        private Texture2D texture;
        private Color32[] colors;
        private Color32[] faceColors;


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

        private Point center = new Point(0.5, 0.5);

        Component SGGameManager;

        bool inited;
        bool isModelMoving;

        public bool isGameOver;

        int tempDirect;

        void Start()
        {
            gameControl = this;

            GetGameObjectFromManager();

            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            rgbaMat = new Mat();

            rgTime = 0;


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
        /// Sets isGameOver first, so ParrotCtrl turns gravity off and stops reacting. It then poses
        /// the model, fires "shengli" and plays the "greatending" clip.
        /// </summary>
        void GreatEnding()
        {
            print("GreatEnding!!!!!!!");
            isGameOver = true;
            model.transform.localPosition = new Vector3(0, -0.09f, 0.8f);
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
        /// Waits one frame, adds ScoreMananger while gameUI is still inactive, assigns gameManager,
        /// then activates gameUI. Activation runs ScoreMananger's Awake and OnEnable, which depend
        /// on gameManager, so the assignment must come first.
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
            if (tempAniStateInt == gameAniState.fullPathHash)
            {
                return;
            }
            else
            {

                if (gameAniState.IsName("chenggong"))
                {



                }
            }

            tempAniStateInt = gameAniState.fullPathHash;

        }

        /// <summary>
        /// Returns either a random delay in [0, 1.5) or the value 4. If the previous value,
        /// re-rolled first when it was 4, is at least 1.2, the call returns 4; otherwise it returns
        /// a fresh roll. Trace: 0 rolls 1.3; the next call sees 1.3 ≥ 1.2 and returns 4; the next
        /// call re-rolls 4 to 0.5, which is below 1.2, so it returns a fresh roll.
        /// </summary>
        public float GetInitTime()
        {
            if (rgTime == 4)
                rgTime = UnityEngine.Random.Range(0.0f, 1.5f);

            if (rgTime >= 1.2f)
                rgTime = 4;
            else
                rgTime = UnityEngine.Random.Range(0.0f, 1.5f);

            print("rgTime:  " + rgTime);
            return rgTime;

        }

        /// <summary>
        /// Same reflective copy as in SGGameManager27, taking the last component whose type name
        /// contains "SGGameManager". Only same-named public fields match, such as modelCamera,
        /// model, gameUI, quitImg, audioDict and gameAS. Reference values such as the dictionary
        /// end up shared, not duplicated.
        /// </summary>
        private void GetGameObjectFromManager()
        {
            foreach (var comp in GetComponents<Component>())
            {
                if (comp.GetType().Name.Contains("SGGameManager"))
                {
                    SGGameManager = comp;
                }
            }

            foreach (var fFrom in SGGameManager.GetType().GetFields())
            {
                foreach (var fTo in this.GetType().GetFields())
                {
                    if (fFrom.Name == fTo.Name)
                    {
                        if (fFrom.Name == "ResDownLoadPath" || fFrom.Name == "ddGuideModelPath")
                        {
                            if (fFrom.GetValue(SGGameManager).ToString() != string.Empty)
                                fTo.SetValue(this, fFrom.GetValue(SGGameManager));
                        }
                        else
                        {
                            fTo.SetValue(this, fFrom.GetValue(SGGameManager));
                        }
                    }
                }
            }

        }

    }

    /// <summary>
    /// Single-client TCP server for phone frames. It accepts one socket, stored under key 0, and
    /// exchanges messages framed as a 4-byte length, a 4-byte type and the payload. Type 0 carries
    /// an image and type 1 a text command. Every disconnect path ends in CloseSocket or similar
    /// code that reopens accept and restarts the UDP announcement.
    /// </summary>
    public class ServerForCamera : MonoBehaviour                            //服务端
    {
        private Socket serverSocket;      //监听连接方
        private Dictionary<int, Socket> clients = new Dictionary<int, Socket>();    // 客户端通讯dict

        private Socket serverRevSocket;
        /// <summary>
        /// Receive buffer size; each Receive in tryRecv reads at most this many bytes.
        /// </summary>
        public int maxSize = 1024;
        public int myProt = 8885;       //端口号
        public string host = "0.0.0.0";

        private byte[] result;//1024
        /// <summary>
        /// Received bytes wait here until tryGetMsg can cut whole messages from the front.
        /// </summary>
        public List<byte> que = new List<byte>();
        private int nclientId;

        private bool needSend;
        public GameObject serverBroadcast;
        public GameObject targetPlane;
        public GameObject GameManager;

        public float ctime = 0;       //时间计数
        public float sendingInterval;      //每帧计时触发间隔

        /// <summary>
        /// Count of frames without an image. It starts at -200 and trips a disconnect once above
        /// 100, about 300 frames after the last image.
        /// </summary>
        private int time1 = -200;

        public UnityEngine.UI.RawImage rimg;
        public bool needShowShutterBtn;
        public bool realTimeSending;
        public UnityEngine.UI.InputField inputSendingInterval;

        private Texture2D newTexture;
        /// <summary>
        /// Latest decoded image from the phone. LoadImage resizes it from its initial 1x1 to the
        /// incoming image's size.
        /// </summary>
        public Texture2D texture;

        private bool _init = false;
        /// <summary>
        /// Set on the main thread in Update once Accept signals a connection.
        /// SGGameManager27.Update reads it.
        /// </summary>
        public bool clientConnected;

        /// <summary>
        /// Written by the accept callback, which runs off the main thread, and consumed by Update.
        /// </summary>
        private bool firstClientConnected = false;
        private bool clientLost = false;
        private bool getTexture;
        private int checkingTime;

        /// <summary>
        /// The broadcast child exists before initServer activates it. targetPlane is found by name
        /// so that SendTargetImg can read its current texture.
        /// </summary>
        private void Awake()
        {
            serverBroadcast = new GameObject("broadcast");
            serverBroadcast.transform.parent = this.gameObject.transform;
            serverBroadcast.AddComponent<SvrBroadcast>();

            targetPlane = GameObject.Find("targetPlane");
        }

        void Start()
        {
            initServer();
        }

        /// <summary>
        /// Binds host:myProt with a listen backlog of 10 and starts one asynchronous accept. Bind
        /// throws if the port is already in use.
        /// </summary>
        public void initServer()
        {
            serverBroadcast.SetActive(true);

            texture = new Texture2D(1, 1);

            result = new byte[maxSize];

            IPAddress ip = IPAddress.Parse(host);

            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            serverSocket.Bind(new IPEndPoint(ip, myProt));  //绑定IP地址：端口  
            serverSocket.Listen(10);

            serverSocket.BeginAccept(new AsyncCallback(Accept), (object)serverSocket);

            Debug.Log(string.Format("启动监听{0}成功", serverSocket.LocalEndPoint.ToString()));
        }

        /// <summary>
        /// Main-thread side of the protocol. It acknowledges a new connection, drains the socket
        /// and handles every complete message queued this frame. time1 rises by one per frame once
        /// the queue empties, and any image resets it to -200, so with streaming on about 300
        /// frames without an image count as a lost client.
        /// </summary>
        void Update()
        {
            if (firstClientConnected)
            {
                firstClientConnected = false;

                // First reply to a new client, sent as a text message of type 1.
                sendAllClient(Encoding.Default.GetBytes("ServerAccept"), 1);

                clientConnected = true;
            }

            if (clientConnected)
            {
                checkingTime++;

                {
                    tryRecv();
                    while (true)
                    {
                        Msg msg = tryGetMsg();
                        if (msg == null)
                        {
                            if (getTexture && !clientLost)
                            {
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
                            break;
                        }
                        // Type 0 is an encoded image. LoadImage decodes it into texture, which
                        // SGGameManager27 then reads.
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
                                // Acts only while the broadcast child is active, so repeated
                                // ClientReady messages within one session are ignored. It stops
                                // the announcement, replies ServerReady, asks for frames and sets
                                // the shutter button.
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

                                // Client-initiated close. It drops the socket and key 0 so the
                                // next Accept can add a new client under the same key.
                                case "clientClosed":
                                    print("clientClosed!!!!");
                                    serverRevSocket.Close();
                                    clients.Remove(0);
                                    clientConnected = false;

                                    serverBroadcast.SetActive(true);

                                    ServerReAccept();
                                    break;

                                // A pause from the phone is handled as a loss: the socket is
                                // closed and the loss counter is reset.
                                case "ClientPause":
                                    print("ClientPause!!!! ");

                                    CloseSocket();
                                    clientLost = true;
                                    time1 = -200;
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
        }

        /// <summary>
        /// Sends targetPlane's current texture as PNG in a type 0 message. That texture must be a
        /// Texture2D that EncodeToPNG can read.
        /// </summary>
        public void SendTargetImg()
        {
            Texture2D temp = targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;

            print(temp.format);
            sendAllClient(temp.EncodeToPNG(), 0);
        }

        /// <summary>
        /// getTexture arms the loss counter in Update. StopGetTextureFromClient and ScanOver disarm
        /// it while telling the phone to stop sending.
        /// </summary>
        public void GetTextureFromClient()
        {
            getTexture = true;
            sendAllClient(Encoding.Default.GetBytes("get texture"), 1);
        }

        public void ShowShutterBtn(bool needShowShutterBtn)
        {
            if (needShowShutterBtn)
                sendAllClient(Encoding.Default.GetBytes("show shutter button"), 1);
            else
                sendAllClient(Encoding.Default.GetBytes("hide shutter button"), 1);
        }

        public void StopGetTextureFromClient()
        {
            getTexture = false;
            sendAllClient(Encoding.Default.GetBytes("stop get texture"), 1);
        }

        public void ScanOver()
        {
            getTexture= false;
            sendAllClient(Encoding.Default.GetBytes("scan over"), 1);
        }

        void OnGUI()
        {

        }

        /// <summary>
        /// Runs on a thread-pool thread when BeginAccept completes. If EndAccept throws
        /// ObjectDisposedException, the listener was closed and the callback just returns. The
        /// client is recorded under key 0, which Dictionary.Add rejects if already present, so
        /// every re-accept path removes key 0 first. The reply is left to Update through
        /// firstClientConnected.
        /// </summary>
        private void Accept(System.IAsyncResult iar)
        {
            //还原传入的原始套接字  
            Socket MyServerSocket = (Socket)iar.AsyncState;
            Socket socketSend;
            try { socketSend = MyServerSocket.EndAccept(iar); } catch (ObjectDisposedException) { return; }
            if (socketSend != null)
            {
                lock (clients)
                {
                    clients.Add(0, socketSend);
                }
                UnityEngine.Debug.Log("a new client is come.");

                firstClientConnected = true;

                serverRevSocket = clients[0];

            }
        }

        /// <summary>
        /// Starts one further asynchronous accept; called after each client is dropped.
        /// </summary>
        public void ServerReAccept()
        {
            serverSocket.BeginAccept(new System.AsyncCallback(Accept), (object)serverSocket); //继续监听
        }

        public void CheckClienStillOn(string str)
        {
            sendAllClient(Encoding.Default.GetBytes(str), 1);
        }

        /// <summary>
        /// Moves all bytes the socket reports as available into que. A receive error counts as a
        /// lost client and stops the draining.
        /// </summary>
        private void tryRecv()
        {
            while (serverRevSocket.Available > 0)
            {
                try
                {
                    int length = serverRevSocket.Receive(result);

                    for (int i = 0; i < length; i++)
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
        /// Returns the message at the front of que, or null when no whole message is buffered. It
        /// needs more than 8 bytes, so a zero-length message alone waits for more data. Length and
        /// type use BitConverter's native byte order. Lengths below 0 or above 16 MiB close the
        /// connection. Example: header 5, type 1, then five payload bytes makes 13 bytes, returned
        /// as a type 1 message.
        /// </summary>
        public Msg tryGetMsg()
        {
            if (que.Count > 8)
            {
                byte[] bs = que.GetRange(0, 4).ToArray();
                int count = System.BitConverter.ToInt32(bs, 0);
                if (count < 0 || count > 16 * 1024 * 1024)
                {
                    print("invalid message length: " + count);
                    CloseSocket();
                    clientLost = true;
                    time1 = -200;
                    return null;
                }
                byte[] bt = que.GetRange(4, 4).ToArray();
                int mytype = System.BitConverter.ToInt32(bt, 0);
                if (que.Count >= 8 + count)
                {
                    Msg me = new Msg();
                    me.len = count;
                    me.types = mytype;
                    me.data = que.GetRange(8, count).ToArray();
                    que.RemoveRange(0, 8 + count);
                    return me;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Iterates over a snapshot of clients, so removing an entry during a send cannot break the
        /// loop. This overload encodes the text as ASCII; the byte overload sends the bytes as
        /// given.
        /// </summary>
        public void sendAllClient(string msg, int bytesType)
        {
            foreach (KeyValuePair<int, Socket> keyValue in new List<KeyValuePair<int, Socket>>(clients))
            {
                sendMsg(keyValue.Key, Encoding.ASCII.GetBytes(msg), bytesType);
            }
        }
        public void sendAllClient(byte[] msg, int bytesType)
        {
            foreach (KeyValuePair<int, Socket> keyValue in new List<KeyValuePair<int, Socket>>(clients))
            {
                sendMsg(keyValue.Key, msg, bytesType);
            }
        }
        /// <summary>
        /// Writes the 4-byte length, the 4-byte type and the payload as three blocking sends. On an
        /// exception the client is dropped only if the socket no longer reports itself connected.
        /// </summary>
        private void sendMsg(int cid, byte[] bs, int bytesType)
        {
            Socket MyServerSocket = clients[cid];

            print("myClientSocket.Connected:  " + MyServerSocket.Connected + " ,  Available: " + MyServerSocket.Available);
            try
            {
                MyServerSocket.Send(System.BitConverter.GetBytes(bs.Length));
                MyServerSocket.Send(System.BitConverter.GetBytes(bytesType));//表示为字符串
                MyServerSocket.Send(bs);
            }

            catch (Exception e)
            {
                Debug.LogException(e);

                if (!MyServerSocket.Connected)
                {
                    clientLost = true;
                    CloseSocket();
                    time1 = -200;
                }
            }
        }

        public void removeClient(int cid)
        {
            lock (clients) { clients.Remove(cid); }
        }

        /// <summary>
        /// Shared teardown for the client. It shuts the socket down with errors logged, closes it,
        /// removes key 0, clears clientConnected, restarts the broadcast by reactivating its object
        /// and reopens accept. que is cleared so that leftover partial bytes cannot be read as the
        /// header of the next client's first message.
        /// </summary>
        public void CloseSocket()
        {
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

            if (que.Count != 0)
            {
                que.Clear();
            }
        }

        /// <summary>
        /// Pausing drops the client. On resume, a connection accepted but not yet acknowledged by
        /// Update is closed and accept is reopened, so that client starts over.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                CloseSocket();
            }
            else
            {
                if (firstClientConnected == true)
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
        /// Closing the listener makes any pending accept callback hit ObjectDisposedException,
        /// which Accept catches. The client socket is then shut down with any errors ignored.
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
    /// One message cut by tryGetMsg: payload length, type (0 for image, 1 for text) and payload
    /// bytes.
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
    /// Announces this device over UDP while enabled. It takes the first non-loopback IPv4 address
    /// and sends "&lt;ip&gt;*DeviceName:*&lt;device model&gt;" to port 9050, once immediately and
    /// then every 2 s from a background thread, until StopBroadcast or OnDisable.
    /// </summary>
    public class SvrBroadcast : MonoBehaviour
    {
        /// <summary>
        /// Static fields, so the socket, endpoint and payload are shared by every instance. The
        /// worker thread uses whatever the latest OnEnable set.
        /// </summary>
        private static Socket sock;
        private static IPEndPoint iep1;
        public string host = "0.0.0.0";
        private static byte[] data;

        Thread thread1;

        Socket serverSocket;

        bool startBroadcast;

        void OnEnable()
        {
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // The target address comes from the PlayerPrefs key "BroadcastAddress", defaulting to
            // the limited broadcast address 255.255.255.255.
            iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);

            string hostName = Dns.GetHostName();   // 获取主机名称
            IPAddress[] addresses = Dns.GetHostAddresses(hostName); // 解析主机IP地址
            string serverIPAdd = string.Empty;
            for (int i = 0; i < addresses.Length; i++)
            {
                if (addresses[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(addresses[i]))
                {
                    print(addresses[i].ToString());
                    serverIPAdd = addresses[i].ToString();
                    break;
                }
            }

            // Without a usable IPv4 address, nothing is sent and no thread is started.
            if (serverIPAdd == string.Empty)
                return;

            string serverName = SystemInfo.deviceModel;

            data = Encoding.Default.GetBytes(serverIPAdd + "*DeviceName:*" +
                serverName);

            // Broadcast must be enabled on the socket before sending to a broadcast address, or
            // SendTo fails.
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

            sock.SendTo(data, iep1);

            startBroadcast = true;
            thread1 = new Thread(BroadcastMessage);
            thread1.Start();
        }

        /// <summary>
        /// Worker loop. startBroadcast is checked after each send and sleep, so StopBroadcast ends
        /// the loop within one 2 s sleep.
        /// </summary>
        private void BroadcastMessage()
        {
            while (startBroadcast)
            {
                sock.SendTo(data, iep1);
                Thread.Sleep(2000);
                print("send!!!!!!");
            }
        }

        /// <summary>
        /// Reached through SendMessage from ServerForCamera on ClientReady. It clears the loop flag
        /// and closes the socket.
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
        /// Disabling the object, as ServerForCamera does after StopBroadcast, aborts a thread that
        /// is still alive and closes the socket. The next OnEnable builds a new socket and thread.
        /// </summary>
        void OnDisable()
        {
            if (thread1 != null)
            {
                if (thread1.IsAlive)
                {
                    thread1.Abort();
                    sock.Close();
                    print("OnDisable!!!!!!");
                }
            }
        }
    }

}
