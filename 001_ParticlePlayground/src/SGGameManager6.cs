/*
 * Runs a camera-driven lesson scene. Assets load from an asset bundle or from Resources. Each
 * frame then takes an image from a local webcam component or from a phone streaming over TCP,
 * mirrors it and scales it to 160x90. Blue seen inside a mask cut from a template image for 0.2
 * seconds plays a progress animation, and that animation's "over" state starts timed effects and
 * the model. Once the model reaches its "yidong" state, GameControl and ElephantControl start a
 * 60-second round in which arrow keys strike two sliding side copies for points. Components reach
 * each other through static Instance fields and through reflection that copies public fields with
 * matching names.
 */
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using OpenCVForUnity;
using OpenCVForUnitySample;
using DG.Tweening;
using UnityEngine.SceneManagement;

/// <summary>
/// Scene controller that owns the camera pipeline and asset loading. Awake publishes it as
/// Instance, which ElephantControl, the Dandan controls and GameControl read, so the last instance
/// to wake is the one they use.
/// </summary>
public class SGGameManager6: MonoBehaviour {

    public static SGGameManager6 Instance;
    public Material hua1Material;
    public Material hua2Material;

    /// <summary>
    /// Set only when a webcam device exists and the stored camera-check preference equals "true";
    /// otherwise it stays null and frames come from camServer instead.
    /// </summary>
    public WebCamTextureToMatSample quadQTMat;
    /// <summary>
    /// Working frame shared across Update: each frame's source image is copied into it and then
    /// mirrored in place, so its size follows whichever source is active.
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
    public GameObject bgModel;
    public GameObject dandan_Left;
    public GameObject dandan_Right;
    public GameObject loadingImg;
    public GameObject cameraLostImg;
    public GameObject gameUI;

    public GameObject effect1;
    public GameObject effect2;
    public GameObject effect3;
    public GameObject effect4;

    public ServerForCamera camServer;
    public GameObject serverForCameraObj;

    public GameObject broadCastObj;

    public Vector3 L_position = new Vector3(-0.45f,-0.02f,0.82f);
    public Vector3 R_position = new Vector3(0.39f, -0.02f, 0.82f);

    public bool openCamServer;

    /// <summary>
    /// Keyed by AudioClip.name and filled by the loaders; GameAudioPlay and GameControl look clips
    /// up by those names, so a missing name throws KeyNotFoundException at lookup and two clips
    /// with the same name make Add throw during loading.
    /// </summary>
    public Dictionary<string, AudioClip> audioDict;
    public Material faceMaterial;
    /// <summary>
    /// Ten slots, but the loaders fill only index 0 (shown on targetPlane and sent to the phone)
    /// and index 2 (the source of the detection mask built in SetTargetRect).
    /// </summary>
    public Texture2D[] targetImgTexture;
    public Texture2D[] huaTexture;

    /// <summary>
    /// JSON whose "GAMESG" object holds bundle URLs under "GAMEUI" and under "AB" plus the lesson
    /// number; when reflection does not supply it, the bundle loader parses it from PlayerPrefs.
    /// </summary>
    public JsonData aBURLJd;

    public bool abLocalDownload = false;
    /// <summary>
    /// Chooses the loader for both the model set and the game UI: true reads from Resources, false
    /// from asset bundles.
    /// </summary>
    public bool resourceDownload = false;

    public AudioSource gameAS;

    public Sprite objSprite;

    /// <summary>
    /// Model bundle request, kept so UnloadResources can unload it when leaving and so the UI
    /// loader can wait on it after an error.
    /// </summary>
    private WWW resBundle;
    /// <summary>
    /// Scratch reference to the most recently loaded asset; it is nulled after each use and again
    /// before Resources.UnloadUnusedAssets.
    /// </summary>
    private UnityEngine.Object resources ;
    private UnityEngine.Object modelPreb;

    /// <summary>
    /// Set to 6 in Start; it forms both the Resources paths ("SGGame/6/...") and the bundle key
    /// "AB6".
    /// </summary>
    private int openedLessonNum;
    private int openedLevelNum;

    private string ABJdOfStrStr = "ABJdOfStr";
    private string openedLessonNumStr = "OpenedLessonNum";
    /// <summary>
    /// PlayerPrefs key whose stored value must be exactly "true", together with at least one webcam
    /// device, for the local webcam path to be used.
    /// </summary>
    private string LeTVCameraCheckStr = "IsLetvCameraFound";
    /// <summary>
    /// Set to "true" just before the level-select scene is loaded.
    /// </summary>
    private string isGameBackToLevelStr = "IsGameBackToLevel";

    private Component gameObjectManagerComp;

    private Texture2D texture;
    private Texture2D previewTexture;
    /// <summary>
    /// Doubles as a first-frame flag: while it is null, Update allocates the textures, sizes
    /// targetPlane and builds the mask.
    /// </summary>
    private Color32[] colors;
    /// <summary>
    /// Binary 160x90 mask taken from the template's alpha channel, 255 where alpha is 8 or less and
    /// 0 elsewhere; it masks both the input frame and the color result.
    /// </summary>
    private Mat targetMat;
    /// <summary>
    /// Set to true by ColorFoundedFunc; from then on Update skips all color scanning.
    /// </summary>
    private bool foundedTagetColor;
    /// <summary>
    /// Set by whichever loader finishes; until then Update handles input only.
    /// </summary>
    private bool loadingOver;
    /// <summary>
    /// Guards the play-phase setup in Update so it runs once.
    /// </summary>
    private bool setGameControl;

    /// <summary>
    /// Set by modelAnimationContorl when the model animator enters "yidong"; Update uses it to
    /// start the play phase, and nothing in this code clears it.
    /// </summary>
    private bool faceDetect;
    private CascadeClassifier cascade;
    private MatOfRect faces;
    private OpenCVForUnity.Rect[] faceRects;
    private float faceFoundTime;

    /// <summary>
    /// Last seen fullPathHash. Starting at 1 makes the first state read count as a change unless
    /// its hash happens to be 1.
    /// </summary>
    private int modelAniStateIndex = 1;
    private AnimatorStateInfo modelAniState;

    private int jdtAniStateIndex = 1;
    private AnimatorStateInfo jdtAniState;

    /// <summary>
    /// Accumulated detection time: it rises by deltaTime while blue is seen (stopping just past 0.2
    /// s), falls at twice that rate while it is not, and is clamped at 0.
    /// </summary>
    private float foundedTime;

    private void Awake()
    {
        // -1 is SleepTimeout.NeverSleep, so the device screen does not dim during play.
        Screen.sleepTimeout = -1;
        // Assigned in Awake so helper components that read Instance in their own Start or Update
        // find it set.
        Instance = this;
    }

    // Use this for initialization
    void Start () {

        targetImgTexture = new Texture2D[10];
        audioDict = new Dictionary<string, AudioClip>();
        openedLessonNum = 6;
        // Runs after audioDict and targetImgTexture exist because it starts the loader coroutines
        // that fill them; the reflection copy can also overwrite any public field here, including
        // those two, if the manager component has a field with the same name.
        GetGameObjectFromManager();
        // Read after the reflection copy, because modelCamera is one of the copied fields.
        gameAS = modelCamera.GetComponent<AudioSource>();

        cascade = new CascadeClassifier();
        // Loads the LBP frontal-face cascade; if loading fails, the empty() check below logs an
        // error and the classifier stays empty.
        cascade.load(Utils.getFilePath("lbpcascade_frontalface.xml", false));
        rgbMat =new Mat();

        if (cascade.empty())
        {
            Debug.LogError("cascade file is not loaded.Please copy from “OpenCVForUnity/StreamingAssets/” to “Assets/StreamingAssets/” folder. ");
        }

        // The phone stream is used when there is no webcam or when the stored check string is
        // anything other than "true"; otherwise a webcam component is added to Quad.
        if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(LeTVCameraCheckStr) != "true")
        {
            initServerCamera();
            print("camera not found !!!");
        }
        else
        {
            quadQTMat = Quad.AddComponent<WebCamTextureToMatSample>();
            print("camera found !!!");
        }
            

        // Unmirrored scale at start; the phone path switches x to -1 when the first phone frame
        // arrives.
        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1f, 1f);
    }
	
	// Update is called once per frame
	void Update () {

        // Input is polled before the loading gate, so Escape is handled even while loading
        // (InputDetect ignores it while loadingImg is visible).
        InputDetect();

        if (!loadingOver)
        {
            return;
        }
        // Runs once, on the first frame after loading has finished and the model has reached
        // "yidong"; audioDict["try"] throws if that clip was not loaded.
        if (!setGameControl&&faceDetect)
        {
            setGameControl = true;
            gameAS.clip = audioDict["try"];
            gameAS.Play();
            model.AddComponent<ElephantControl>();
            bgModel.SetActive(true);
            bgModel.GetComponent<Animator>().SetTrigger("bg");
            // Adding GameControl starts the round. Its Start copies same-named public fields from
            // this component, so model, gameUI, audioDict and gameAS must already be set by then.
            gameObject.AddComponent<GameControl>();
            bgmAS.loop = true;
            bgmAS.Play();
        }

        // Proceeds when either source exists. camServer.texture is created as a 1x1 texture by
        // initServer, so this is true even before any phone connects.
        if ((quadQTMat != null && quadQTMat.rgbaMat != null) || (camServer != null && camServer.texture != null) )
        {
            if(camServer!=null && camServer.clientConnected)
            {
                // The phone texture is converted each frame into a new 4-channel Mat of the
                // texture's size, copied into rgbMat and released, so rgbMat takes the phone
                // image's size.
                Mat tempMat = new Mat(camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
                Utils.texture2DToMat(camServer.texture, tempMat);
                tempMat.copyTo(rgbMat);
                tempMat.release();
                // On the first phone frame after the lost-camera notice was shown, this hides the
                // notice and sets orthographic size 180; if Quad has no texture yet, it also binds
                // the phone texture to Quad, mirrored with scale (-1,1), and mirrors targetPlane
                // the same way.
                if (cameraLostImg.activeSelf)
                {
                    cameraLostImg.SetActive(false);
                    mainCamera.GetComponent<Camera>().orthographicSize = 180f;
                    if (Quad.GetComponent<MeshRenderer>().material.mainTexture == null)
                    {
                        Quad.GetComponent<MeshRenderer>().material.mainTexture = camServer.texture;
                        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1, 1);
                        Quad.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1, 1);
                    }
                }
            }
            else
            {
                // The webcam path again requires both a device and the stored check. Without them
                // the lost-camera notice is shown and the frame ends before modelAnimationContorl
                // runs.
                if (WebCamTexture.devices.Length != 0 && PlayerPrefs.GetString(LeTVCameraCheckStr) == "true")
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
            }
            
            // Flip code 1 mirrors around the vertical axis, so the player sees a mirror view.
            Core.flip(rgbMat, rgbMat, 1);
            if (colors == null)
            {
                // Frames narrower than 160 px are skipped until a wider one arrives, because
                // everything is scaled to 160x90; the phone's 1x1 placeholder texture before its
                // first image is such a frame.
                if(rgbMat.width()<160)
                    return;
                colors = new Color32[rgbMat.width()  * rgbMat.height() ];
                texture = new Texture2D(rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);
                previewTexture = new Texture2D(rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);

                mcamPlane.GetComponent<Renderer>().material.mainTexture = texture;
                previewPlane.GetComponent<Renderer>().material.mainTexture = previewTexture;

                print(Quad.transform.lossyScale);
                // Sizes targetPlane from Quad's X and Y local scale, each divided by 10.
                targetPlane.transform.localScale = new Vector3(Quad.transform.localScale.x / 10, 1, Quad.transform.localScale.y / 10);
                // 设置目标框切片
                SetTargetRect();
            }

            // Scanning runs only until ColorFoundedFunc sets the flag.
            if (!foundedTagetColor)
            {

                float tempRatio = ((float)rgbMat.width() / (float)rgbMat.height());
                // 当纵横比约为4:3时，将rgbMat裁剪成16:9
                Mat tempMat;
                // Ratios from 1.3 to 1.4 (4:3 is 1.333) are center-cropped to 16:9 before scaling,
                // the same crop SetTargetRect applies to the mask. Example: 640x480 gives crop
                // height 0.5625*640=360 and offset (480-360)/2=60, so the rect is (0,60,640,360).
                if (tempRatio <= 1.4 && tempRatio >= 1.3)
                {
                    int tempOY = (int)(rgbMat.height() - 0.5625f * rgbMat.width()) / 2;
                    OpenCVForUnity.Rect tempRect = new OpenCVForUnity.Rect(0, tempOY, rgbMat.width(), (int)(0.5625f * rgbMat.width()));
                    tempMat = new Mat(rgbMat, tempRect);
                    Imgproc.resize(tempMat, tempMat, new Size(160, 90));
                }
                else
                {
                    // Any other aspect ratio is scaled straight to 160x90, stretching it if
                    // needed.
                    tempMat = new Mat();
                    Imgproc.resize(rgbMat, tempMat, new Size(160, 90));
                }


                // Hysteresis example at 30 fps (deltaTime about 0.033): seven consecutive hits
                // raise foundedTime to about 0.231 and set "found". Misses then subtract about
                // 0.067 each (0.165, 0.099, 0.033, then below 0), so "found" clears and the sound
                // stops only on the fourth miss.
                if (DetectColor(tempMat, "blue"))
                {
                    if (foundedTime <= 0.2f)
                    {
                        foundedTime += Time.deltaTime;
                    }
                    print("found!!!!!!" + foundedTime);

                    if (foundedTime > 0.2f)
                    {
                        jdtModel.GetComponent<Animator>().SetBool("found", true);
                        if (!jdtModel.GetComponent<AudioSource>().isPlaying)
                        {
                            jdtModel.GetComponent<AudioSource>().Play();
                        }
                    }
                }

                else
                {
                    foundedTime -= Time.deltaTime * 2;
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
                // Watches the progress animation; reaching its "over" state calls
                // ColorFoundedFunc, which ends scanning.
                jdtModelAnimationContorl();
            }

        }
        // Runs even when no camera frame was processed, so entering "yidong" is still noticed;
        // only the early returns above skip it.
        modelAnimationContorl();
    }

    // 有些平板敢没有摄像头时，手机摄像头连接失败或强制连接后用户中断游戏连接时的处理
    private void initServerCamera()
    {
        // Shows an existing child notice if one is there; otherwise it builds a Text child under
        // cameraLostImg using the font of its first Text child (inactive children included). Then
        // it creates the TCP server object.
        if(cameraLostImg.transform.Find("noticeText_tongping") != null)
        {
            cameraLostImg.transform.Find("noticeText_tongping").gameObject.SetActive(true);
        }
        else
        {
            // 连接摄像头过程中加载提示文字
            var titleTextGo = new GameObject("noticeText");
            var titleText = titleTextGo.AddComponent<Text>();
            titleText.font = cameraLostImg.GetComponentsInChildren<Text>(true)[0].font;
            titleText.fontSize = 15;
            titleText.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
            titleText.transform.parent = cameraLostImg.transform;
            titleTextGo.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-60, -140, 0);
            titleTextGo.GetComponent<RectTransform>().sizeDelta = new Vector2(317, 75);
            titleTextGo.transform.localScale = new Vector3(1, 1, 1);
        }
        // AddComponent runs ServerForCamera.Awake at once, which creates the broadcaster; its
        // Start, which opens the listening socket, runs before its first Update.
        serverForCameraObj = new GameObject("ServerForCamera");
        camServer = serverForCameraObj.AddComponent<ServerForCamera>();
    }

    private void InputDetect()
    {
        // Escape is handled in priority order: ignored while loading or while the win screen is
        // up, quits from the lost-camera screen, closes the quit dialog if it is open, and
        // otherwise opens it with cancel focused.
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
                EventSystem.current.SetSelectedGameObject(cancelBtn);
            }
        }
        KeyCode key1 = (KeyCode)10;
        // Confirm keys click whichever UI object the EventSystem has selected, so remote or
        // keyboard navigation works like a pointer click.
        if (Input.GetKeyUp(key1) || Input.GetKeyUp(KeyCode.A) || Input.GetKeyUp(KeyCode.L))
        {
            if(EventSystem.current.currentSelectedGameObject != null)
            {
                EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke() ;
            }
        }
    }

    // Set目标切片
    public void SetTargetRect()
    {
        // Builds the 160x90 mask from targetImgTexture[2]. It splits RGBA, takes alpha (index 3),
        // and THRESH_BINARY_INV with threshold 8 yields 255 where alpha is 8 or less and 0
        // elsewhere.
        Mat srcMat = new Mat(targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
        Utils.texture2DToMat(targetImgTexture[2], srcMat);
        // 取蒙版通道
        List<Mat> InimageMatChannels = new List<Mat>();
        Core.split(srcMat, InimageMatChannels);
        targetMat = InimageMatChannels[3];
        Imgproc.threshold(targetMat, targetMat,8,255, Imgproc.THRESH_BINARY_INV);

        // 当宽高比约为4:3时，裁剪成16:9
        float tempRatio = ((float)targetMat.width() / (float)targetMat.height());
        // Same 4:3-to-16:9 crop as the frames, so mask pixels line up with the scaled frame.
        // Example: a 1024x768 template gives height 0.5625*1024=576 and offset (768-576)/2=96.
        if (tempRatio <= 1.4 && tempRatio >= 1.3)
        {
            int tempOY = (int)(targetMat.height() - 0.5625f * targetMat.width()) / 2;
            OpenCVForUnity.Rect tempRect = new OpenCVForUnity.Rect(0, tempOY, targetMat.width(), (int)(0.5625f * targetMat.width()));
            print(tempOY + "  , " + 16f / 9f + "  ,  " + targetMat.width() + " , " + targetMat.height() + "  ,  " + tempRect);
            targetMat = new Mat(targetMat, tempRect);
        }

        // The mask must end at exactly 160x90, because copyTo with a mask requires the mask to
        // match the source size.
        Imgproc.resize(targetMat, targetMat, new Size(160, 90));
    }
    // 识别颜色
    public bool DetectColor(Mat srcMat, string trackColor)
    {
        // ColorTrack marks blue as 0 and everything else as 255, and masking leaves a white region
        // shaped like the mask with blue areas cut out of it. Found therefore means that region is
        // still one piece (one outer contour) while at least one more contour, such as a blue
        // hole, exists.
        bool foundedTargetColor = false;
        // 颜色识别
        Mat ColorMat = ColorTrack(srcMat, trackColor);
        Mat tempColorMat = new Mat();
        // Keeps the ColorTrack result only where targetMat is nonzero.
        ColorMat.copyTo(tempColorMat, targetMat);

        // 切片后的识别颜色
        Mat trackMat = new Mat();
        tempColorMat.copyTo(trackMat);

        // 全局系的轮廓检测
        List<MatOfPoint> contours = new List<MatOfPoint>();
        Mat tempHierarchy = new Mat();
        // RETR_CCOMP returns outer contours and hole contours, so it counts holes too; the second
        // pass runs on its own copy.
        Imgproc.findContours(tempColorMat, contours, tempHierarchy, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);

        // 局部的轮廓检测
        List<MatOfPoint> contours1 = new List<MatOfPoint>();
        Mat tempHierarchy1 = new Mat();
        // RETR_EXTERNAL returns outer boundaries only, one per separate white region.
        Imgproc.findContours(trackMat, contours1, tempHierarchy1, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);
        // 当局部出现足够数量的轮廓并且有且只有一个连通物时，表示目标颜色识别成功
        if (contours.Count > 1 && contours1.Count == 1)
        {
            foundedTargetColor = true;
        }
        return foundedTargetColor;
    }
    // 颜色识别算法
    public Mat ColorTrack(Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar)
    {
        Mat resizeMat = new Mat();
        Mat HSVMat = new Mat(); ;
        Mat inRangMat = new Mat(); ;

        Imgproc.resize(srcMat, resizeMat, setResize);
        Imgproc.cvtColor(resizeMat, HSVMat, Imgproc.COLOR_BGR2HSV);
        Core.inRange(HSVMat, minScalar, maxScalar, inRangMat);

        Mat element = new Mat();
        Mat element1 = new Mat();
        Mat element2 = new Mat();
        element = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        element1 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        element2 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(6, 6));

        Imgproc.morphologyEx(inRangMat, inRangMat, Imgproc.MORPH_CLOSE, element);
        Imgproc.erode(inRangMat, inRangMat, element2);
        Imgproc.dilate(inRangMat, inRangMat, element1);
        Imgproc.morphologyEx(inRangMat, inRangMat, Imgproc.MORPH_CLOSE, element);

        return inRangMat;
    }

    /// <summary>
    /// Masks the frame with targetMat first, then thresholds an HSV range chosen by color name; any
    /// unknown name falls back to the blue range. For 8-bit images OpenCV hue runs 0 to 179, so 100
    /// to 122 spans about 200 to 244 degrees.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, string trackColor)
    {
        Mat tempMat = new Mat();
        srcMat.copyTo(tempMat, targetMat);
        Mat resizeMat = tempMat;
        Mat HSVMat = new Mat();
        Mat inRangMat = new Mat();
        // 蓝色 
        if (trackColor == "blue")
        {
            Imgproc.cvtColor(resizeMat, HSVMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(HSVMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), inRangMat);
        }
        // 橙色
        else if (trackColor == "orange")
        {
            Imgproc.cvtColor(resizeMat, HSVMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(HSVMat, new Scalar(49, 115, 164), new Scalar(117, 255, 255), inRangMat);
        }
        // 黄色
        else if (trackColor == "yellow")
        {
            Imgproc.cvtColor(resizeMat, HSVMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(HSVMat, new Scalar(20, 55.78f, 239), new Scalar(60, 171.89f, 255), inRangMat);
        }
        // 红色
        else if (trackColor == "red")
        {
            Imgproc.cvtColor(resizeMat, HSVMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(HSVMat, new Scalar(115, 98, 0), new Scalar(141, 255, 255), inRangMat);
        }

        else
        {
            Imgproc.cvtColor(resizeMat, HSVMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(HSVMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), inRangMat);
        }

        Mat element = new Mat();
        Mat element1 = new Mat();
        Mat element2 = new Mat();
        element = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        element1 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        // Here the erode kernel is 7x7, one pixel larger than in the other overload.
        element2 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));

        Imgproc.morphologyEx(inRangMat, inRangMat, Imgproc.MORPH_CLOSE, element);
        Imgproc.erode(inRangMat, inRangMat, element2);
        Imgproc.dilate(inRangMat, inRangMat, element1);


        Imgproc.morphologyEx(inRangMat, inRangMat, Imgproc.MORPH_CLOSE, element);
        // Inverts the result so matching pixels become 0 and all others 255; DetectColor's contour
        // test depends on this polarity.
        Imgproc.threshold(inRangMat, inRangMat, 0, 255, Imgproc.THRESH_BINARY_INV);

        return inRangMat;
    }

    // 寻找轮廓
    public void FindMaxContours(Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea)
    {
        // Returns the index and area of the largest outer contour by contourArea, with ties kept
        // at the first. With no contours both outputs are 0, so index 0 comes back even for an
        // empty list; callers must check maxArea or contours.Count.
        double tmp = 0;//临时面积  
        double max = 0;
        Mat hierarchy = new Mat();
        Mat tempMat = new Mat();
        src.copyTo(tempMat);
        int j = 0;
        Imgproc.findContours(tempMat, contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);
        if (contours.Count > 0)
        {
            float[] radius = new float[1];
            Point circle = new Point();

            List<MatOfPoint2f> contours2f = new List<MatOfPoint2f>();
            for (int i = 0; i < contours.Count; i++)
            {
                //convert contours[i] from MatOfPoint to MatOfPoint2f
                MatOfPoint2f point2f = new MatOfPoint2f(contours[i].toArray());
                //processing on MatOfPoint2f which is fit only contours[i]
                contours2f.Add(point2f);

                tmp = Imgproc.contourArea(contours[i]);
                if (tmp > max)
                {
                    max = tmp;
                    j = i;
                }
            }
        }
        maxArea = max;
        maxIndex = j;
    }

    // 播放模型动画
    public void PlayModelAnimation() 
    {
    }
    // 目标色块识别成功
    public void ColorFoundedFunc()
    {
        // Ends scanning: tells the phone to stop streaming and hides the target frame. It then
        // schedules effect1 and modelCamera at 0 s, the model at 1 s, effect2 from 3.8 s until 35
        // s, and effect4 at 34.2 s. It runs once, because the flag set here stops the scan that
        // calls it.
        if(camServer!=null)
        {
            camServer.ScanOver();
        }
        foundedTagetColor = true;
        targetPlane.SetActive(false);
        // Each step is a separate coroutine on this component, so deactivating this GameObject
        // cancels the steps still pending.
        StartCoroutine(WaitForSetActive(effect1, true, 0.0f));
        StartCoroutine(WaitForSetActive(effect2, true, 3.8f));
        StartCoroutine(WaitForSetActive(effect4, true, 34.2f));
        StartCoroutine(WaitForSetActive(effect2, false, 35.0f));
        StartCoroutine(WaitForSetActive(modelCamera, true, 0.0f));
        StartCoroutine(WaitForSetActive(model, true, 1.0f));

        print("ColorFoundedFunc !!!!!!!!!");
    }
    #region  协程

    IEnumerator WaitForPlayAS(AudioSource audioSource,float second)
    {
        yield return new WaitForSeconds(second);
        audioSource.Play();
    }

    IEnumerator WaitForSetActive(GameObject go, bool act, float second)
    {
        // WaitForSeconds uses scaled time, so these delays stretch or shrink with Time.timeScale.
        yield return new WaitForSeconds(second);
        go.SetActive(act);
    }
    #endregion  协程

    // 模型动画控制
    public void modelAnimationContorl()
    {
        // Edge detector on the model animator's layer 0: it acts only when fullPathHash changes,
        // so entering "yidong" sets faceDetect once per entry.
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        if (modelAniStateIndex == modelAniState.fullPathHash) { return; }

        if (modelAniState.IsName("yidong"))
        {
            faceDetect = true;
        }

        modelAniStateIndex = modelAniState.fullPathHash;
    }
    // 检测模型动画
    public void jdtModelAnimationContorl()
    {
        // Same edge detection for the progress model; reaching "over" fires ColorFoundedFunc once
        // per entry into that state.
        jdtAniState = jdtModel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        if (jdtAniStateIndex == jdtAniState.fullPathHash) { return; }

        if (jdtAniState.IsName("over"))
        {
            ColorFoundedFunc();
        }

        jdtAniStateIndex = jdtAniState.fullPathHash;
    }

    // 播放游戏音频（背景音乐）
    public void GameAudioPlay(string AudioName , bool justPlay)
    {
        // With justPlay true the current clip is cut off and the named one starts; with false the
        // request is dropped while something is already playing. The name must be a key in
        // audioDict.
        if(gameAS.isPlaying)
        {
            if(justPlay)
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


    #region UIManager

    public void SetBtnFunc()
    {
        // Called by whichever loader ends, including the bundle error path, so the quit dialog
        // still works after a failed load.
        quitBtn.GetComponent<Button>().onClick.AddListener(quitBtnEneter);
        cancelBtn.GetComponent<Button>().onClick.AddListener(cancelBtnEneter);
    }



    public void quitBtnEneter()
    {
        // Also invoked by name through SendMessage from ScoreMananger's win screen and from the
        // Escape handler on the lost-camera screen.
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
    #endregion UIManager
    private IEnumerator UnloadResources()
    {
        // Unload(false) keeps already instantiated objects alive. One frame is yielded after
        // unloading and another after Resources.UnloadUnusedAssets, then the back-to-level key is
        // stored as "true" and "LevelSG" is loaded.
        if(resBundle != null && resBundle.assetBundle != null)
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

    // 获取数据
    private void GetGameObjectFromManager()
    {
        // Takes the component whose type name is exactly "GameObjMagSG" (the last match wins) and
        // copies every public field value whose name matches one of this class's public fields.
        foreach (Component item in GetComponents<Component>())
        {
            if (item.GetType().Name == "GameObjMagSG")
            {
                gameObjectManagerComp = item;
            }
        }
        foreach (var field in gameObjectManagerComp.GetType().GetFields())
        {
            foreach (var myfield in this.GetType().GetFields())
            {
                if(field.Name == myfield.Name)
                {
                    // For these two names the copy is skipped when the value's text is empty.
                    // Types are not compared, so a same-named field of an incompatible type makes
                    // SetValue throw.
                    if(field.Name == "ResDownLoadPath" || field.Name == "ddGuideModelPath")
                    {
                        if(field.GetValue(gameObjectManagerComp).ToString() != string.Empty)
                        {
                            myfield.SetValue(this, field.GetValue(gameObjectManagerComp));
                        }
                    }
                    else
                    {
                        myfield.SetValue(this, field.GetValue(gameObjectManagerComp));
                    }
                }
            }
        }
        // The model loader is chosen by resourceDownload as it stands after the copy; the UI
        // loader is started right after it.
        if(!resourceDownload)
        {
            StartCoroutine(LoadingModelFromAssetBundle());
        }
        else
        {
            StartCoroutine(LoadingModelFromResource());
        }
        StartCoroutine(LoadingGameUIPrefab());
    }

    private IEnumerator LoadingGameUIPrefab()
    {
        // Starts one frame after the model loader.
        yield return null;
        if (!resourceDownload)
        {

            // aBURLJd is set by now even when it was not copied in: LoadingModelFromAssetBundle
            // started first and parses it before reaching its first yield.
            string ResDownLoadPath = aBURLJd["GAMESG"]["GAMEUI"].ToString();
            if (abLocalDownload)
            {
                ResDownLoadPath = ("file://" + Application.dataPath + "/ABs/AndroidBundle/sggameui");
            }
            // Cache version 1: a bundle already cached for this URL with version 1 is reused
            // rather than downloaded again.
            WWW gameuiBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);//应用程序缓存  
            yield return gameuiBundle;
            // On a UI bundle error it waits for the model bundle request to finish, then leaves
            // for the level scene through quitBtnEneter.
            if (gameuiBundle.error != null)
            {
                Debug.Log("gameuiBundle 加载 出错  !!!!!");
                while (!resBundle.isDone) yield return null;
                quitBtnEneter();
                yield break;
            }
            //加载ab包里面名为“gameUI”的资源  
            AssetBundleRequest modelPrebReq = gameuiBundle.assetBundle.LoadAssetAsync("gameUI", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;

            gameUI = GameObject.Instantiate(modelPreb) as GameObject;
            // Kept inactive. GameControl.InitGameUI later adds ScoreMananger and activates it, so
            // ScoreMananger.Awake runs only then.
            gameUI.SetActive(false);
            yield return null;
            modelPreb = null;

            // Reparented beside quitImg; local position and scale are reset afterwards because
            // assigning transform.parent keeps world values.
            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0f, 0f, 0f);
            gameUI.transform.localScale = new Vector3(1f, 1f, 1f);

            // Unload(false) releases the bundle but keeps the instantiated UI.
            gameuiBundle.assetBundle.Unload(false);
        }
        else
        {
            modelPreb = Resources.Load<GameObject>("SGGame/GameUI/gameUI");
            gameUI = GameObject.Instantiate(modelPreb) as GameObject;
            gameUI.SetActive(false);
            yield return null;
            modelPreb = null;

            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0f, 0f, 0f);
            gameUI.transform.localScale = new Vector3(1f, 1f, 1f);
        }
        
    }

    // 通过resource加载资源
    private IEnumerator LoadingModelFromResource()
    {
        // Loads the model, one "dandan" prefab plus two clones, the t1 and t3 textures, the objImg
        // sprite and six audio clips from "SGGame/<lesson>/...", yielding a frame between most
        // loads.
        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/model/dx_1020", typeof(GameObject));
        model = GameObject.Instantiate(modelPreb) as GameObject;
        model.SetActive(false);
        yield return null;
        modelPreb = null;

        model.transform.parent = modelCamera.transform;
        model.transform.localPosition = new Vector3(0f, -0.147f, 1.5f);
        model.transform.localScale = new Vector3(2, 2, 2f);

        // Reads the model's initial animator state right after it is placed.
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/model/dandan", typeof(GameObject));
        bgModel = GameObject.Instantiate(modelPreb) as GameObject;
        bgModel.transform.parent = modelCamera.transform;
        bgModel.transform.localPosition = new Vector3(0f, -0.15f, 1.5f);
        bgModel.transform.localScale = new Vector3(2, 2, 2f);
        bgModel.SetActive(false);
        yield return null;
        modelPreb = null;
        // The side copies are clones of the configured bgModel, so they start inactive; their
        // controllers set their own positions and scales in Start.
        dandan_Left = GameObject.Instantiate(bgModel);
        dandan_Left.transform.parent = modelCamera.transform;
        dandan_Left.transform.localPosition = new Vector3(0f, -0.46f, 3.5f);
        dandan_Left.SetActive(false);
        yield return null;
        modelPreb = null;
        dandan_Right = GameObject.Instantiate(bgModel);
        dandan_Right.transform.parent = modelCamera.transform;
        dandan_Right.transform.localPosition = new Vector3(0f, -0.46f, 3.5f);
        dandan_Right.SetActive(false);
        yield return null;
        modelPreb = null;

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

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/zhichulai", typeof(AudioClip));
        yield return null;
        AudioClip audio1 = resources as AudioClip;
        resources = null;
        yield return null;
        // The key is the clip's own name, which must match the lookups used elsewhere ("try",
        // "chufa", "dj_shibai", "greatending"); if a load returns null, reading .name throws here.
        audioDict.Add(audio1.name, audio1);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/dj_shibai", typeof(AudioClip));
        yield return null;
        AudioClip audiodaoju1 = resources as AudioClip;
        resources = null;
        yield return null;
        print("audiodaoju1:  " + audiodaoju1);
        audioDict.Add(audiodaoju1.name, audiodaoju1);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/greatending", typeof(AudioClip));
        yield return null;
        AudioClip audio3 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio3.name, audio3);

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

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/chufa", typeof(AudioClip));
        yield return null;
        AudioClip audio8 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio8.name, audio8);

        // Preassigns background music and the first voice clip; Update later switches gameAS to
        // "try" when play starts.
        bgmAS.clip = audioDict[audio6.name];
        gameAS.clip = audioDict[audio1.name];

        SetBtnFunc();

        // loadingOver lets Update begin using the camera, and the first frame's SetTargetRect
        // depends on targetImgTexture[2] loaded above.
        loadingOver = true;
        // t1 goes on targetPlane; SendTargetImg later encodes this same texture as PNG for the
        // phone.
        targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];
        loadingImg.SetActive(false);
    }

    #region model

    /// <summary>
    /// Same sequence as the Resources loader but from the lesson's bundle. On a download error it
    /// only wires buttons and hides the loading image, leaving loadingOver false so Update never
    /// gets past input handling.
    /// </summary>
    private IEnumerator LoadingModelFromAssetBundle()
    {
        // 解析Json数组
        if (aBURLJd == null)
        {
            // Falls back to the JSON stored in PlayerPrefs under "ABJdOfStr" when reflection did
            // not supply it.
            aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));
        }
        print("openedLessonNum:  " + openedLessonNum);
        // The key is "AB" plus the lesson number, so "AB6" here.
        string ResDownLoadPath = aBURLJd["GAMESG"]["AB" + openedLessonNum].ToString();
        if (abLocalDownload)
        {
            ResDownLoadPath = ("file://" + Application.dataPath + "/ABs/AndroidBundle/sggame" + openedLessonNum + "ab");
        }

        resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);//应用程序缓存            
        yield return resBundle;
        if (resBundle.error != null)
        {
            Debug.Log("ab 加载 出错  !!!!!   " + resBundle.error);
            SetBtnFunc();
            loadingImg.SetActive(false);
            yield break;
        }
        // After yielding the WWW the request is done, so this block runs whenever there was no
        // error.
        if (resBundle.isDone)
        {
            //加载ab包里面名为“dx_1020”的资源  
            AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("dx_1020", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            model = GameObject.Instantiate(modelPreb) as GameObject;
            model.SetActive(false);
            yield return null;
            modelPreb = null;

            model.transform.parent = modelCamera.transform;
            model.transform.localPosition = new Vector3(0f, -0.147f, 1.5f);
            model.transform.localScale = new Vector3(2, 2, 2f);

            modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

            // This load is synchronous, unlike the asynchronous model load above.
            modelPreb = resBundle.assetBundle.LoadAsset("dandan", typeof(GameObject));
            bgModel = GameObject.Instantiate(modelPreb) as GameObject;
            bgModel.transform.parent = modelCamera.transform;
            bgModel.transform.localPosition = new Vector3(0f , -0.15f, 1.5f);
            bgModel.transform.localScale = new Vector3(2 ,2,2f);
            bgModel.SetActive(false);
            yield return null;
            modelPreb = null;

            dandan_Left = GameObject.Instantiate(bgModel);
            dandan_Left.transform.parent = modelCamera.transform;
            dandan_Left.transform.localPosition = new Vector3(0f, -0.46f, 3.5f);
            dandan_Left.SetActive(false);
            yield return null;
            modelPreb = null;

            dandan_Right = GameObject.Instantiate(bgModel);
            dandan_Right.transform.parent = modelCamera.transform;
            dandan_Right.transform.localPosition = new Vector3(0f, -0.46f, 3.5f);
            dandan_Right.SetActive(false);
            yield return null;
            modelPreb = null;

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

            resources = resBundle.assetBundle.LoadAsset("zhichulai", typeof(AudioClip));
            yield return null;
            AudioClip audio1 = resources as AudioClip;
            resources = null;
            yield return null;
            audioDict.Add(audio1.name, audio1);

            resources = resBundle.assetBundle.LoadAsset("dj_shibai", typeof(AudioClip));
            yield return null;
            AudioClip audiodaoju1 = resources as AudioClip;
            resources = null;
            yield return null;
            print("audiodaoju1:  " + audiodaoju1);
            audioDict.Add(audiodaoju1.name, audiodaoju1);

            resources = resBundle.assetBundle.LoadAsset("greatending", typeof(AudioClip));
            yield return null;
            AudioClip audio3 = resources as AudioClip;
            resources = null;
            yield return null;
            audioDict.Add(audio3.name, audio3);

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

            resources = resBundle.assetBundle.LoadAsset("chufa", typeof(AudioClip));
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
            // Unload(false) releases the bundle while keeping every instantiated object and every
            // loaded texture and clip.
            resBundle.assetBundle.Unload(false);
            print("AB loadingOver");
        }
    }
    #endregion model

    /// <summary>
    /// Added to the model when play starts. Only while its animator is in "yidong" and the round is
    /// not over, a held arrow starts the timer, and a pressed arrow sets the facing by the sign of
    /// X scale (-2 for right, 2 for left), triggers "chufa" and restarts the "chufa" clip. The side
    /// controls read that sign to decide which side scores.
    /// </summary>
    public class ElephantControl : MonoBehaviour
    {
        //Animator对象
        private Animator my_animator;
        private bool is_play;
        // Use this for initialization
        void Start()
        {
            my_animator = GetComponent<Animator>();
        }

        // Update is called once per frame
        void Update()
        {
            if (my_animator.GetCurrentAnimatorStateInfo(0).IsName("yidong"))
            {
                // GameControl.gameControl is assigned in GameControl.Start, which is added in the
                // same frame as this component.
                if(GameControl.gameControl.isGameOver)
                {
                    return;
                }
                if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.LeftArrow))
                {
                    if (!ScoreMananger.Instance.isGameStart)
                    {
                        ScoreMananger.Instance.isGameStart = true;
                    }
                }
                if (Input.GetKeyDown(KeyCode.RightArrow))
                {
                    gameObject.transform.localScale = new Vector3(-2, 2, 2f);
                    my_animator.SetTrigger("chufa");
                    SGGameManager6.Instance.GameAudioPlay("chufa", true);
                }
                if (Input.GetKeyDown(KeyCode.LeftArrow))
                {

                    gameObject.transform.localScale = new Vector3(2, 2, 2f);
                    my_animator.SetTrigger("chufa");

                    SGGameManager6.Instance.GameAudioPlay("chufa", true);
                }
            }
        }
    }

    /// <summary>
    /// Left side copy. Start places it at x -0.81 with scale 2. It scores when the model is in
    /// "chufa", this copy was in one of "yidong0" to "yidong3", |x| is below 0.43, the model faces
    /// left (X scale above 0) and it has not already been hit.
    /// </summary>
    public class Dandan_L_Control : MonoBehaviour
    {
        //Animator对象
        private Animator my_animator;
        private AnimatorStateInfo modelAniState;
        private int jdtAniStateIndex ;

        private bool isChufa;

        // Use this for initialization
        void Start()
        {
            transform.localPosition = new Vector3(-0.81f, -0.01f, 1.55f);
            transform.localScale = new Vector3(2, 2, 2);
            my_animator = GetComponent<Animator>();
        }

        void Update()
        {
            if (SGGameManager6.Instance.model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("chufa"))
            {
                // modelAniState is refreshed at the end of Update by ModelAnimationContorl, so
                // this test sees the state from the previous frame (default on the very first
                // frame).
                if (modelAniState.IsName("yidong0")
                    || modelAniState.IsName("yidong1")
                    || modelAniState.IsName("yidong2")
                    || modelAniState.IsName("yidong3"))
                {
                    if (Mathf.Abs(transform.localPosition.x) < 0.43f)
                    {
                        if (SGGameManager6.Instance.model.transform.localScale.x > 0 && !isChufa)
                        {
                            // isChufa blocks repeated scoring until W clears it after the reset
                            // delay.
                            isChufa = true;
                            my_animator.SetTrigger("chufa");
                            print("lllll  chufa !!!!!!!!!!!!!!");
                            ScoreMananger.Instance.addPoint();

                            // After 3 s Wait puts it back at the start position; then, after a
                            // random 0 to 2 s, W triggers "back" and allows hits again.
                            StartCoroutine(Wait(3));
                        }
                    }
                }
            }

            // Translates 0.004 units per frame along its local left axis while localPosition.x
            // lies in [-0.81, -0.4).
            if (transform.localPosition.x < -0.4f)
            {
                if (transform.localPosition.x >= -0.81f)
                {
                    transform.Translate(Vector3.left * 0.004f);
                }
            }

            ModelAnimationContorl();
        }


        // 检测模型动画
        public void ModelAnimationContorl()
        {
            modelAniState = my_animator.GetCurrentAnimatorStateInfo(0);

            // Edge detector: entering "shibai" plays the fail clip only if gameAS is idle and
            // schedules the same reset as a hit, 2.1 s later.
            if (jdtAniStateIndex == modelAniState.fullPathHash) { return; }

            if (modelAniState.IsName("shibai"))
            {
                SGGameManager6.Instance.GameAudioPlay("dj_shibai", false);
                StartCoroutine(Wait(2.1f));
            }

            jdtAniStateIndex = modelAniState.fullPathHash;
        }

        IEnumerator Wait(float t)
        {
            yield return new WaitForSeconds(t);
            transform.localPosition = new Vector3(-0.81f, -0.01f, 1.55f);

            // Random.Range with floats includes both ends, so the extra wait is between 0 and 2 s.
            float tempFloat = UnityEngine.Random.Range(0f,2f);
            print("lllllllllll:   r  " + tempFloat);
            StartCoroutine(W(tempFloat));
        }

        IEnumerator W(float t)
        {
            yield return new WaitForSeconds(t);
            isChufa = false;
            my_animator.SetTrigger("back");
        }
    }
    /// <summary>
    /// Right side copy, mirrored: it starts at x 0.81 with X scale -2, scores only while the model
    /// faces right (X scale below 0), and drifts along its local right axis while x lies in (0.4,
    /// 0.81].
    /// </summary>
    public class Dandan_R_Control : MonoBehaviour
    {
        //Animator对象
        private Animator my_animator;
        private AnimatorStateInfo modelAniState;
        private int jdtAniStateIndex;

        private bool isChufa;

        // Use this for initialization
        void Start()
        {
            transform.localPosition = new Vector3(0.81f, -0.01f, 1.55f);
            transform.localScale = new Vector3(-2, 2, 2);
            my_animator = GetComponent<Animator>();
        }

        void Update()
        {
            if (SGGameManager6.Instance.model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("chufa"))
            {
                if (modelAniState.IsName("yidong0")
                    || modelAniState.IsName("yidong1")
                    || modelAniState.IsName("yidong2")
                    || modelAniState.IsName("yidong3"))
                {
                    if (Mathf.Abs(transform.localPosition.x) < 0.43f)
                    {
                        if (SGGameManager6.Instance.model.transform.localScale.x < 0 && !isChufa)
                        {
                            isChufa = true;
                            my_animator.SetTrigger("chufa");
                            ScoreMananger.Instance.addPoint();
                            // Invoke finds Wait by its name string, so renaming Wait stops the
                            // reset without any compile error.
                            Invoke("Wait",3f);
                        }
                    }
                }
            }

            if (transform.localPosition.x > 0.4f)
            {
                if (transform.localPosition.x <= 0.81f)
                {
                    transform.Translate(Vector3.right * 0.004f);
                }
            }

            ModelAnimationContorl();
        }


        // 检测模型动画
        public void ModelAnimationContorl()
        {
            modelAniState = my_animator.GetCurrentAnimatorStateInfo(0);

            if (jdtAniStateIndex == modelAniState.fullPathHash) { return; }

            if (modelAniState.IsName("shibai"))
            {
                SGGameManager6.Instance.GameAudioPlay("dj_shibai", false);
                Invoke("Wait",2.1f);
            }

            jdtAniStateIndex = modelAniState.fullPathHash;
        }

        /// <summary>
        /// Public method called through Invoke after a hit or a fail; it resets the position and
        /// schedules W after a random 0 to 2 s.
        /// </summary>
        public void Wait()
        {
            transform.localPosition = new Vector3(0.81f, -0.01f, 1.55f);

            float tempFloat = UnityEngine.Random.Range(0f,2f);
            StartCoroutine(W(tempFloat));
        }

        IEnumerator W(float t)
        {
            yield return new WaitForSeconds(t);
            isChufa = false;
            my_animator.SetTrigger("back");
        }

    }

    /// <summary>
    /// Added to the game UI by GameControl.InitGameUI. Awake binds public GameObject fields to
    /// same-named children, and OnEnable resets the score and starts a 60-second countdown that
    /// ticks only after the first arrow key sets isGameStart.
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
        void Awake()
        {
            Instance = this;
            // SetValue must come first: win_quite and win_again are only bound by it.
            SetValue();
            win_quite.GetComponent<Button>().onClick.AddListener(QuitBtnEnter);
            win_again.GetComponent<Button>().onClick.AddListener(AgainBtnEnter);
        }

        void OnEnable()
        {
            // OnEnable runs after Awake when the UI is activated; each re-enable resets the score
            // and starts another countdown.
            point = 0;
            pointText.GetComponent<Text>().text = point.ToString();
            scoreText.GetComponent<Text>().text = point.ToString();

            StartGame();
        }

        public void StartGame()
        {
            timeSlider.GetComponent<Slider>().minValue = 0;
            timeSlider.GetComponent<Slider>().maxValue = 60;
            timeSlider.GetComponent<Slider>().value = 60;
            winImg.SetActive(false);

            StartCoroutine(CountDownTime());
        }

        IEnumerator CountDownTime()
        {
            // Removes 0.1 every 0.1 s of scaled time while isGameStart, so 60 takes 600 ticks,
            // about 60 s of play; float rounding can leave a tiny positive value that needs one
            // more tick, and the Slider clamps below 0.
            while (timeSlider.GetComponent<Slider>().value > 0)
            {
                yield return new WaitForSeconds(0.1f);
                if (isGameStart)
                {
                    timeSlider.GetComponent<Slider>().value -= 0.1f;
                }
            }
            yield return null;
            // A score above 10 first sends GreatEnding and waits 5 s for the celebration before
            // GameOver.
            if (greatEnding)
            {
                gameManager.SendMessage("GreatEnding");
                yield return new WaitForSeconds(5f);
            }
            GameOver();
        }


        // Game Over
        public void GameOver()
        {
            // SendMessage reaches every component on gameManager with that method name, here
            // GameControl.GameOver.
            gameManager.SendMessage("GameOver");
            winImg.SetActive(true);
            showStar();
            EventSystem.current.SetSelectedGameObject(win_again);
        }


        // 游戏进行过程中加分
        public void addPoint()
        {
            point++;
            pointText.GetComponent<Text>().text = point.ToString();
            scoreText.GetComponent<Text>().text = point.ToString();
            // greatEnding is set from the 11th point on (point > 10), while three stars already
            // need only 10.
            if(point>10)
            {
                greatEnding = true;
            }
        }

        public void showStar()
        {
            print("point: " + point);
            // Star bands: 0 points gives 0 stars, 1 to 4 gives 1, 5 to 9 gives 2, 10 to 14 gives
            // 3, 15 to 19 gives 4, 20 or more gives 5; for example, 12 points yields 3 stars.
            if (point == 0)
            {
                StartCoroutine(SetStar(0));
            }
            else if (point > 0 && point < 5)
            {
                StartCoroutine(SetStar(1));
            }
            else if (point >= 5 && point < 10)
            {
                StartCoroutine(SetStar(2));
            }
            else if (point >= 10 && point < 15)
            {
                StartCoroutine(SetStar(3));
            }
            else if (point >= 15 && point < 20)
            {
                StartCoroutine(SetStar(4));
            }
            else
            {
                StartCoroutine(SetStar(5));
            }
        }

        #region UIbtns

        private void AgainBtnEnter()
        {
            // Restarts by reloading the active scene, which rebuilds every component from scratch.
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        private void QuitBtnEnter()
        {
            
            // Routed by name to SGGameManager6.quitBtnEneter on the manager object, which unloads
            // and returns to the level scene.
            gameManager.SendMessage("quitBtnEneter");
        }
        IEnumerator SetStar(int level)
        {
            // Hides every star child, then reveals the first level children one per second; level
            // must not exceed the child count or GetChild throws.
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
        #endregion UIbtns
        private void SetValue()
        {
            // For every descendant, inactive ones included, assigns it to each public GameObject
            // field whose name equals the child's name or that name plus "(Clone)"; later matches
            // overwrite earlier ones.
            Transform[] tempTransforms = gameObject.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < tempTransforms.Length; i++)
            {
                foreach (var item in GetType().GetFields())
                {
                    if (item.FieldType == tempTransforms[i].gameObject.GetType())
                    {
                        if (tempTransforms[i].name == item.Name || tempTransforms[i].name == item.Name + "(Clone)")
                            item.SetValue(this, tempTransforms[i].gameObject);
                    }
                }
            }
            // Needs gameManager already set and a GameControl on it; InitGameUI assigns
            // gameManager before activating the UI, which is when this Awake runs.
            objSprite = gameManager.GetComponent<SGGameManager6>().objSprite;
            objectImg.GetComponent<Image>().sprite = objSprite;
            objImg.GetComponent<Image>().sprite = objSprite;
            quitImg = gameManager.GetComponent<GameControl>().quitImg;
        }

    }

    /// <summary>
    /// Added when play starts. Start copies same-named public fields from the SGGameManager6 on the
    /// same object, adds and activates the two side controllers, and a frame later attaches
    /// ScoreMananger to the UI. GreatEnding and GameOver are reached through SendMessage from
    /// ScoreMananger.
    /// </summary>
    public class GameControl : MonoBehaviour {
        public static GameControl gameControl;

        public Mat rgbaMat;

        private CascadeClassifier cascade;
        private MatOfRect faces;
        private OpenCVForUnity.Rect[] faceRects;

        private Texture2D texture;
        private Color32[] colors;
        private Color32[] faceColors;

        public GameObject modelCamera;
        public GameObject model;
        public Material faceMaterial;
        public GameObject faceCube ;
        public GameObject gameUI;
        public GameObject quitImg;

        public ScoreMananger scoreMananger;
        public Dictionary<string, AudioClip> audioDict;
        
        public Sprite objSprite;
        public AudioSource gameAS;

        private Vector3 modelPos;
        //大象
        private AnimatorStateInfo gameAniState;
        private int tempAniStateInt;
        private float rgTime;

        private Component SGGameManager;

        private bool inited;
        private bool isModelMoving;

        private bool isGameStart;

        /// <summary>
        /// Read by ElephantControl each frame; once true, arrow input no longer moves the model.
        /// </summary>
        public bool isGameOver;

        private Point center = new Point(0.5, 0.5);

        // 当前方向记录
        private int tempDirect = 0;

        // Use this for initialization 
        void Start()
        {
            gameControl = this;
            GetGameObjectFromManager();
            Screen.sleepTimeout = -1;
            rgbaMat = new Mat();
            rgTime = 0;
            StartCoroutine(InitGameUI());

            // The controllers are added while the copies are inactive, so their Start runs after
            // SetActive(true) below and places them at x -0.81 and 0.81.
            SGGameManager6.Instance.dandan_Left.AddComponent<Dandan_L_Control>();
            SGGameManager6.Instance.dandan_Right.AddComponent<Dandan_R_Control>();

            SGGameManager6.Instance.dandan_Left.SetActive(true);
            SGGameManager6.Instance.dandan_Right.SetActive(true);
        }

        // Update is called once per frame
        void Update()
        {
            if (!inited)
            {
                return;
            }
            if(ScoreMananger.Instance.isGameStart && !isGameStart)
            {
                isGameStart = true;

            }
        }


        void GreatEnding()
        {
            print("GreatEnding!!!!!!!");
            // Sets isGameOver, moves the model, triggers "shengli", hides both side copies and
            // plays "greatending"; the model stays visible until GameOver hides it 5 s later.
            isGameOver = true;

            // 大象开心
            model.transform.localPosition = new Vector3(0f, -0.166f, 1.401f);
            model.GetComponent<Animator>().SetTrigger("shengli");

            SGGameManager6.Instance.dandan_Left.SetActive(false);
            SGGameManager6.Instance.dandan_Right.SetActive(false);

            gameAS.clip = audioDict["greatending"];
            gameAS.Play();
        }

        // Game Over
        void GameOver()
        {
            // Sets isGameOver, then hides the quit dialog, the model and both side copies; the win
            // screen itself is shown by ScoreMananger.
            isGameOver = true;

            print("GameOver!!!!!!!!");
            quitImg.SetActive(false);
            model.SetActive(false);

            SGGameManager6.Instance.dandan_Left.SetActive(false);
            SGGameManager6.Instance.dandan_Right.SetActive(false);
        }

        IEnumerator InitGameUI()
        {
            yield return null;
            // ScoreMananger is added while gameUI is inactive, so its Awake runs at
            // SetActive(true), after gameManager has been assigned.
            scoreMananger = gameUI.AddComponent<ScoreMananger>();
            scoreMananger.gameManager = this.gameObject;
            gameUI.SetActive(true);
        }

        // 模型动画控制
        private void AniamtorCheck()
        {
            gameAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

            if (tempAniStateInt == gameAniState.fullPathHash) { return; }

            tempAniStateInt = gameAniState.fullPathHash;
        }

        public float GetInitTime()
        {
            // Alternates between a short random wait and a 4 s wait. Starting from 0 it returns a
            // random value below 1.5. If that value is 1.2 or more (say 1.3), the next call
            // returns 4, and the call after that draws fresh. Otherwise it keeps drawing.
            if (rgTime == 4.0f)
            {
                rgTime = UnityEngine.Random.Range(0f, 1.5f);
            }
            if (rgTime >= 1.2f)
            {
                rgTime = 4f;
            }
            else
            {
                rgTime = UnityEngine.Random.Range(0f, 1.5f);
            }
            print("rgTime:  " + rgTime);
            return rgTime;
        }

        private void GetGameObjectFromManager()
        {
            foreach (Component item in GetComponents<Component>())
            {
                // Matches any component whose type name contains "SGGameManager", then copies
                // same-named public fields as the manager does; here that covers model,
                // modelCamera, gameUI, quitImg, audioDict, objSprite, gameAS and faceMaterial.
                if (item.GetType().Name.Contains("SGGameManager"))
                {
                    SGGameManager = item;
                }
            }
            foreach (var field in SGGameManager.GetType().GetFields())
            {
                foreach (var myfield in this.GetType().GetFields())
                {
                    if (field.Name == myfield.Name)
                    {
                        if (field.Name == "ResDownLoadPath" || field.Name == "ddGuideModelPath")
                        {
                            if (field.GetValue(SGGameManager).ToString() != string.Empty)
                            {
                                myfield.SetValue(this, field.GetValue(SGGameManager));
                            }
                        }
                        else
                        {
                            myfield.SetValue(this, field.GetValue(SGGameManager));
                        }
                    }
                }
            }
        }

    }


    #region 局域网搜索、服务器反控

    // 初始化本端程序为服务器
    public class ServerForCamera : MonoBehaviour
    {
        /// <summary>
        /// serverSocket listens on myProt; serverRevSocket is the single accepted client, which is
        /// also stored under key 0 in clients.
        /// </summary>
        private Socket serverSocket;
        private Socket serverRevSocket;
        /// <summary>
        /// Holds at most one client, always under key 0; it is removed on every close path before a
        /// new accept is started, and Add throws if key 0 is still present.
        /// </summary>
        private Dictionary<int, Socket> clients = new Dictionary<int, Socket>();
        private byte[] result ;

        private int nclientId;
        private bool needSend = false;
        public GameObject serverBroadcast ;
        public GameObject targetPlane ;
        public GameObject GameManager ;
        /// <summary>
        /// Bytes read per Receive call and the size of the result buffer.
        /// </summary>
        public int maxSize = 1024;
        public int myProt = 8885;
        public string host = "0.0.0.0";

        public float ctime;
        public float sendingInterval;
        public RawImage rimg;
        public bool needShowShutterBtn;
        public bool realTimeSending;
        public InputField inputSendingInterval;

        private Texture2D newTexture;
        public Texture2D texture;
        private bool _init = false;

        /// <summary>
        /// Raised by Update after "ServerAccept" is sent; the manager polls it to decide whether
        /// frames come from this stream.
        /// </summary>
        public bool clientConnected;
        /// <summary>
        /// Set on the accept callback's thread-pool thread and consumed in Update on the main
        /// thread.
        /// </summary>
        private bool firstClientConnected;
        private bool clientLost;
        private bool getTexture;

        /// <summary>
        /// Raw receive queue; tryGetMsg peels complete frames off its front.
        /// </summary>
        public List<byte> que = new List<byte>();
        private int checkingTime;

        /// <summary>
        /// Silence counter. It starts at -200 and counts Update frames with no message while
        /// streaming, so a disconnect is declared after 301 empty frames (from -200 up to 101);
        /// each received image resets it.
        /// </summary>
        private int time1 = -200;

        void Awake()
        {
            serverBroadcast = new GameObject("broadcast");
            serverBroadcast.transform.parent = this.gameObject.transform;
            serverBroadcast.AddComponent<SvrBroadcast>();

            // GameObject.Find only finds an active object named "targetPlane", so that plane must
            // be active when this component is added.
            targetPlane = GameObject.Find("targetPlane");
        }

        void Start()
        {
            initServer();
        }

        public void initServer()
        {
            serverBroadcast.SetActive(true);
            // Starts as 1x1; LoadImage resizes it to the first received image.
            texture = new Texture2D(1, 1);

            result = new byte[maxSize];
            IPAddress ip = IPAddress.Parse(host);
            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            serverSocket.Bind(new IPEndPoint(ip, myProt));

            serverSocket.Listen(10);

            serverSocket.BeginAccept(new AsyncCallback(Accept), serverSocket);
            UnityEngine.Debug.Log(string.Format("启动监听{0}成功", serverSocket.LocalEndPoint.ToString()));
        }

        void Update()
        {
            // Main-thread side of the protocol: sends "ServerAccept" once per accept, then each
            // frame drains available bytes and handles every complete frame, where type 0 replaces
            // the texture from encoded image bytes and type 1 is a text command.
            if(firstClientConnected)
            {
                firstClientConnected = false;
                sendAllClient(Encoding.Default.GetBytes("ServerAccept"), 1);
                clientConnected = true;
            }
            if (clientConnected)
            {
                checkingTime++;
                tryRecv();
                while (true)
                {
                    Msg message = tryGetMsg();
                    if (message == null)
                    {
                        // Time-outs count only while images are requested and the link is not
                        // already marked lost.
                        if (getTexture && !clientLost)
                        {
                            time1 ++;
                            print("time1:   "+time1);
                            if (time1 >100)
                            {
                                print("disconnect!!!!   " + time1);
                                clientLost = true;
                                time1 = -200;
                                CloseSocket();
                                
                            }
                        }
                        break;
                    }
                    else if (message.types == 0)
                    {
                        time1 = -200;
                        // The same texture object is shown on Quad and read by the manager each
                        // frame, so replacing its pixels here updates both.
                        texture.LoadImage(message.data);
                    }
                    else if (message.types == 1)
                    {
                        string temp = Encoding.Default.GetString(message.data);
                        print(Encoding.Default.GetString(message.data));

                        switch (temp)
                        {
                            // The handshake is answered only while the broadcaster is active: it
                            // stops broadcasting, replies "ServerReady", requests images and sends
                            // the shutter-button choice.
                            case "ClientReady":
                                if(serverBroadcast.activeSelf)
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
                            // Closes without Shutdown, re-enables broadcasting and waits for the
                            // next connection.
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

        public void SendTargetImg()
        {
            // Sends whatever texture is on targetPlane (t1 after loading) as PNG in a type 0
            // frame; EncodeToPNG needs that texture to be readable.
            Texture2D tpTexture2D = (targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D);
            print(tpTexture2D.format);
            sendAllClient(tpTexture2D.EncodeToPNG(), 0);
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

        public void ScanOver()
        {
            // Sent once detection succeeds; after it, silence no longer counts toward a disconnect
            // because getTexture is false.
            getTexture = false;
            sendAllClient(Encoding.Default.GetBytes("scan over"), 1);
        }


        void OnGUI()
        {

        }

        /// <summary>
        /// 处理连接后的情况
        /// 1、判断当前客户端列表内是否含有此用户
        /// 2、加进当前客户端列表
        /// 3、为本客户端开启一个线程来接收数据
        /// 4、刷新客户端列表
        /// </summary>
        /// <param name="iar"></param>
        void Accept(IAsyncResult iar)
        {
            // Runs on a thread-pool thread. EndAccept throws ObjectDisposedException when the
            // listener was closed with an accept pending (as OnDestroy does), which ends the
            // callback quietly.
            Socket severSocket = (Socket)iar.AsyncState;

            Socket workSocket;
            try { workSocket = severSocket.EndAccept(iar); } catch (ObjectDisposedException) { return; }
             
            if (workSocket != null)
            {
                lock (clients)
                {
                    clients.Add(0 , workSocket);
                }
                UnityEngine.Debug.Log("a new client is come.");
                // Only a flag is set here; all Unity calls happen later in Update on the main
                // thread.
                firstClientConnected = true;
                serverRevSocket = clients[0];
            }
        }

        // 服务器端重连
        public void ServerReAccept()
        {
            serverSocket.BeginAccept(new AsyncCallback(Accept), serverSocket);
        }

        public void CheckClienStillOn(string str)
        {
            sendAllClient(Encoding.Default.GetBytes(str) , 1);
        }

        private void tryRecv()
        {
            // Reads only while Available > 0, so Update never blocks; any receive error marks the
            // link lost and closes it.
            while (serverRevSocket.Available > 0)
            {
                try
                {
                    int count = serverRevSocket.Receive(result);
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

        ///尝试获取消息命令，返回null为没有可解析的命令
        public Msg tryGetMsg()
        {
            // Frame layout: a 4-byte payload length, a 4-byte type, then the payload, with both
            // integers in BitConverter's machine byte order. More than 8 bytes must be queued, so
            // a frame with an empty payload waits for a later byte. Example: length 5 and type 1
            // followed by 5 bytes yields a type 1 message, and 13 bytes are removed.
            if (que.Count > 8)//大于命令头解析
            {
                byte[] l = que.GetRange(0, 4).ToArray();
                //占用4个字节，只相对于在命令中数据的长度，不包括头4位的命令长度
                int len = System.BitConverter.ToInt32(l, 0);

                byte[] t = que.GetRange(4, 4).ToArray();
                //占用4个字节
                int types1 = System.BitConverter.ToInt32(t, 0);

                // Lengths below 0 or above 16,777,216 bytes close the connection, and CloseSocket
                // also clears the queue.
                if (len < 0 || len > 16 * 1024 * 1024)
                {
                    // 命令长度无效，断开当前连接
                    CloseSocket();
                    clientLost = true;
                    time1 = -200;
                    return null;
                }

                if (que.Count >= 8 + len)//总数据长度是够完整命令
                {
                    Msg msg = new Msg();
                    msg.len = len;
                    msg.types = types1;
                    msg.data = que.GetRange(8, len).ToArray();
                    que.RemoveRange(0, 8 + len);//移除que中被msg占用的数据

                    return msg;
                }
            }
            return null;//不发生数据，等待下次的到来
        }


        // 发送信息的地方
        public void sendAllClient(string msg, int bytesType)
        {
            // Iterates a copy, because a failed send can call CloseSocket, which removes key 0
            // during the loop.
            foreach (var item in new Dictionary<int, Socket>(clients))
            {
                sendMsg(item.Key, System.Text.Encoding.ASCII.GetBytes(msg) , bytesType);
            }
        }

        public void sendAllClient(byte[] msg, int bytesType)
        {
            foreach (var item in new Dictionary<int, Socket>(clients))
            {
                sendMsg(item.Key, msg, bytesType);
            }
        }

        /// <summary>
        /// 发送协议号分为3个部分，可修改自适应协议号个数
        /// 命令长度 + 协议号 + 数据包
        /// 命令长度:4 ,协议号:4,数据包:不定长
        /// 
        /// 个人的IO操作应该靠自己检查，IO操作有很明确的异常检查机制
        /// C++的操作系统经过多年的积攒，处理异常有长足的经验，但mono则需要自行检查
        /// </summary>
        /// <param name="cid">cid</param>
        /// <param name="bs">bs</param>
        /// <param name="bytesType">bytesType</param>
        private void sendMsg(int cid, byte[] bs, int bytesType)
        {
            // Sends the same 8-byte header and then the payload in three Send calls. On an
            // exception the link is closed only if the socket reports it is no longer connected.
            Socket client = clients[cid];
            print("myClientSocket.Connected:  " + client.Connected + " ,  Available: "+client.Available);
            try
            {
                client.Send(System.BitConverter.GetBytes(bs.Length));
                client.Send(System.BitConverter.GetBytes(bytesType));
                client.Send(bs);
            }
            catch (Exception e)
            {
                //断开连接
                UnityEngine.Debug.LogException(e);
                if (!client.Connected)
                {
                    clientLost = true;
                    CloseSocket();
                    time1 = -200;
                }
            }

        }

        /// <summary>
        /// 移除客户端
        /// </summary>
        /// <param name="cid"></param>
        public void removeClient(int cid)
        {
            lock (clients)
            {
                clients.Remove(cid);
            }
        }

        /// <summary>
        /// 关闭服务端程序
        /// </summary>
        public void CloseSocket()
        {
            // Shuts down and closes the client, removes key 0, re-activates the broadcaster (whose
            // OnEnable starts broadcasting again), starts a new accept and clears queued bytes. It
            // returns early only while serverRevSocket is still null, that is before any client
            // was accepted.
            print("CloseSocket!!!");
            if(serverRevSocket == null)
            {
                return;
            }
            try
            {
                serverRevSocket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
            serverRevSocket.Close();
            clients.Remove(0);
            clientConnected = false;
            serverBroadcast.SetActive(true);
            ServerReAccept();
            if (que.Count != 0) { que.Clear(); }
        }

        /// <summary>
        /// Pausing drops the link; on resume, a connection accepted but not yet announced by Update
        /// is discarded and accepting restarts.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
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

        private void OnDestroy()
        {
            print("OnDestroy!!!!!!!!!!");
            // 关闭服务器端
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

    public class Msg
    {
        /// <summary>
        /// len is the payload length; in Update, types 0 carries image bytes and 1 a text command.
        /// </summary>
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

    //服务器广播类
    public class SvrBroadcast : MonoBehaviour
    {

        /// <summary>
        /// Static, so every instance shares one socket, endpoint and payload.
        /// </summary>
        static Socket sock;
        static IPEndPoint iep1;
        static byte[] data;
        private Thread thread1;
        private Socket serverSocket;

        public string host = "0.0.0.0";
        private bool startBroadcast;

        private void OnEnable()
        {
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);

            string host = Dns.GetHostName();
            IPAddress[] addressList = Dns.GetHostAddresses(host);

            string ipA1 = string.Empty;
            for (int i = 0; i < addressList.Length; i++)
            {
                if (addressList[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(addressList[i]))
                {
                    print(addressList[i].ToString());
                    ipA1 = addressList[i].ToString();
                    break;
                }
            }
            if (ipA1 == string.Empty)
            {
                return;
            }



            string name = SystemInfo.deviceModel;
            data = Encoding.Default.GetBytes(ipA1 + "*DeviceName:*" + name);
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            sock.SendTo(data, iep1);
            startBroadcast = true;
            thread1 = new Thread(new ThreadStart(BroadcastMessage));
            thread1.Start();
        }

        void BroadcastMessage()
        {
            // Runs until StopBroadcast or OnDisable ends it, sleeping 2000 ms between packets.
            while (startBroadcast)
            {
                sock.SendTo(data, iep1);
                Thread.Sleep(2000);
                print("send!!!!!!");
            }
        }

        /// <summary>
        /// Private, so it is reached only by name through SendMessage from ServerForCamera.
        /// </summary>
        private void StopBroadcast()
        {
            startBroadcast = false;
            sock.Close();
            print("StopBroadcast!!!!!!");
        }

        void Update()
        {
        }

        /// <summary>
        /// 监听游戏是否暂停或开始来判断网络连接状态
        /// </summary>
        /// <param name="pauseStatus"></param>
        private void OnApplicationPause(bool pauseStatus)
        {
        }
        private void OnDisable()
        {
            // Aborts the broadcast thread and closes the socket only if the thread is still
            // running, which covers deactivation without a prior StopBroadcast.
            if (thread1 != null && thread1.IsAlive)
            {
                thread1.Abort();
                sock.Close();
                print("OnDisable!!!!!!");
            }
        }

    }
    #endregion
}
