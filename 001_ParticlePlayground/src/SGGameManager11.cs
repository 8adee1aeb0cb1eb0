/*
 * Runs a camera-driven mini game in one Unity scene. SGGameManager11 loads the lesson's models,
 * images and audio from an asset bundle or from Resources. It takes frames either from a local
 * webcam component or from a phone connected through ServerForCamera, and watches a fixed template
 * region of each frame for a color. Once the progress model's animator reaches its end state, the
 * scan stops and timed coroutines bring in effects. When the main model then enters its yidong
 * state, GameControl, TigerController, StoueCreate and ScoreMananger run the play loop of falling
 * stoue clones, timed skill clones, points and a 60-second countdown. Nested components reach
 * shared state through the static SGGameManager11.Instance and GameControl.gameControl.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using OpenCVForUnitySample;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using System.Text;
using UnityEngine.UI;
using System.Reflection;

/// <summary>
/// Update does the per-frame capture and detection; all loading and staging happens in coroutines
/// it starts, and other components reach it through Instance.
/// </summary>
public class SGGameManager11 : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake so that nested components created later (TigerController, StoueCreate,
    /// StoueController, ScoreMananger) can read skill, stoue, modelCamera, objSprite and quitImg
    /// and call GameAudioPlay through it.
    /// </summary>
    public static SGGameManager11 Instance;

    /// <summary>
    /// Added to Quad in Start only on the local webcam path; its rgbaMat is copied into rgbMat
    /// every frame.
    /// </summary>
    public WebCamTextureToMatSample quadQTMat;

    /// <summary>
    /// Working frame for detection: refilled every frame from the phone texture or the webcam Mat,
    /// then mirrored in place before it is cropped and resized.
    /// </summary>
    public OpenCVForUnity.Mat rgbMat;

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

    public GameObject stoue;

    public GameObject CreatStoue;

    public GameObject skill;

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
    /// PlayerPrefs key whose stored JSON text is parsed into aBURLJd when the manager copy left
    /// aBURLJd null.
    /// </summary>
    private string ABJdOfStrStr = "ABJdOfStr";

    private string openedLessonNumStr = "OpenedLessonNum";

    /// <summary>
    /// PlayerPrefs key: the local webcam path needs the stored value to be exactly "true" and at
    /// least one WebCamTexture device; anything else selects the phone server.
    /// </summary>
    private string LeTVCameraCheckStr = "IsLetvCameraFound";

    /// <summary>
    /// PlayerPrefs key set to "true" by UnloadResources just before LevelSG is loaded.
    /// </summary>
    private string isGameBackToLevelStr = "IsGameBackToLevel";

    /// <summary>
    /// Clips keyed by each clip's own asset name. The loaders fill it with Dictionary.Add, so two
    /// clips with the same name throw. Lookups such as "try" or "shibai" throw KeyNotFoundException
    /// when no clip carries that name.
    /// </summary>
    public Dictionary<string, AudioClip> audioDict;
    //动画文字
    public Texture[] textures = new Texture[12];

    public List<GameObject> Num_List = new List<GameObject>();

    public Material faceMaterial;
    //今天的动画文字 图片
    public Texture2D[] targetImgTexture;
    //选择图片中花纹部分
    public Texture2D[] huaTexture;

    /// <summary>
    /// Model bundle request; UnloadResources unloads it, and LoadingGameUIPrefab waits on it after
    /// a failure of its own.
    /// </summary>
    private WWW resBundle;

    private UnityEngine.Object resources;

    /// <summary>
    /// Bundle URL table, read as aBURLJd["GAMESG"]["AB" + lesson] and aBURLJd["GAMESG"]["GAMEUI"].
    /// </summary>
    public JsonData aBURLJd;

    public bool abLocalDownload;

    /// <summary>
    /// Selects the loader: false reads from asset bundles, true reads from Resources under SGGame/.
    /// </summary>
    public bool resourceDownload;

    private UnityEngine.Object modelPreb;

    /// <summary>
    /// Set to 11 in Start; it forms the Resources folder SGGame/11/ and the bundle key AB11.
    /// </summary>
    private int openedLessonNum;

    private int openedLevelNum;

    public AudioSource gameAS;
    //分数sprite
    public Sprite objSprite;

    /// <summary>
    /// Sibling component whose type name is GameObjMagSG; its public fields seed this class's
    /// fields of the same names.
    /// </summary>
    private Component gameObjectManagerComp;

    public Material hua1Material;

    public Material hua2Material;

    ////////////////////////
    public ServerForCamera camServer;

    public GameObject serverForCameraObj;

    public GameObject broadCastObj;

    public bool openCamServer;

    private Texture2D texture;

    private Texture2D previewTexture;

    /// <summary>
    /// Null until the first usable frame arrives, so Update uses it as the flag for its one-time
    /// texture and mask setup.
    /// </summary>
    private Color32[] colors;

    /// <summary>
    /// Binary 160x90 mask built once by SetTargetRect. ColorTrack and DetectColor both copy through
    /// it, so only pixels inside the template region count.
    /// </summary>
    private OpenCVForUnity.Mat targetMat;

    /// <summary>
    /// Set by ColorFoundedFunc; once it is true, Update stops running detection for the rest of the
    /// scene.
    /// </summary>
    private bool foundedTagetColor;

    /// <summary>
    /// Raised at the end of a successful load; until then Update only handles keys.
    /// </summary>
    private bool loadingOver;

    /// <summary>
    /// Makes the game start in Update happen only once.
    /// </summary>
    private bool setGameControl;

    /// <summary>
    /// Set by modelAnimationContorl when the model's animator enters yidong; together with
    /// loadingOver it starts the game.
    /// </summary>
    private bool faceDetect;

    private OpenCVForUnity.CascadeClassifier cascade;

    private OpenCVForUnity.MatOfRect faces;

    private OpenCVForUnity.Rect[] faceRects;

    private float faceFoundTime;

    private AnimatorStateInfo modelAniState;

    private AnimatorStateInfo jdtAniState;

    /// <summary>
    /// Last animator state hashes seen. Starting at 1 means the first real state hash is treated as
    /// a change.
    /// </summary>
    private int modelAniStateIndex = 1;

    private int jdtAniStateIndex = 1;

    /// <summary>
    /// Detection hold timer in seconds. It rises while the color is seen and falls twice as fast
    /// while it is not.
    /// </summary>
    private float foundedTime;

    /////////////////////////

    void Awake()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Set in Awake, so it already exists when any Start or nested component reads it.
        Instance = this;
    }

    void Start()
    {
        // Created before GetGameObjectFromManager starts the loaders, which write indices 0 and 2.
        // A same-named public field on the manager would replace these arrays through the
        // reflection copy.
        targetImgTexture = new Texture2D[10];

        huaTexture = new Texture2D[4];

        audioDict = new Dictionary<string, AudioClip>();

        openedLessonNum = 11;

        // Copies the manager's fields (modelCamera, used on the next line, among them) and starts
        // the load coroutines, so it must come before modelCamera is dereferenced.
        GetGameObjectFromManager();

        gameAS = modelCamera.GetComponent<AudioSource>();

        cascade = new OpenCVForUnity.CascadeClassifier();

        // getFilePath resolves the cascade from StreamingAssets. If loading fails, empty() below
        // reports it and only an error is logged.
        cascade.load(OpenCVForUnity.Utils.getFilePath("lbpcascade_frontalface.xml"));

        rgbMat = new OpenCVForUnity.Mat();

        if (cascade.empty())
        {
            Debug.LogError("cascade file is not loaded.Please copy from “OpenCVForUnity/StreamingAssets/” to “Assets/StreamingAssets/” folder. ");
        }
        // Same two checks that Update uses to pick the webcam branch. When they fail, the
        // phone-camera server is created and frames arrive over TCP.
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
        // Starts unmirrored; it is switched to (-1,1) when the phone stream is first shown.
        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1, 1);

    }
    /// <summary>
    /// Each frame handles keys, then, after loading, does the one-time game start. It then takes a
    /// frame from the phone or webcam, does the one-time texture and mask setup, and runs color
    /// detection with a hold timer until the scan completes.
    /// </summary>
    void Update()
    {

        InputDetect();

        if (loadingOver)
        {
            // Runs once, after loading is over and the model's animator has reached yidong.
            if (!setGameControl && faceDetect)
            {
                setGameControl = true;

                gameAS.clip = audioDict["try"];

                gameAS.Play();

                bgmAS.loop = true;
                bgmAS.Play();

                // Adds GameControl, the spawner and the model controller, which begin the actual
                // play.
                AddComponentToModel();
            }

            // && binds tighter than ||, so this reads: the webcam Mat exists, or the phone texture
            // exists.
            if (quadQTMat != null && quadQTMat.rgbaMat != null || (camServer != null && camServer.texture != null))
            {
                // Phone path: decode the latest received texture into a new 4-channel Mat, copy it
                // into rgbMat, and release the temporary Mat so its native memory is not held
                // frame after frame.
                if (camServer != null && camServer.clientConnected)
                {
                    OpenCVForUnity.Mat camServerMat = new OpenCVForUnity.Mat(camServer.texture.height, camServer.texture.width, OpenCVForUnity.CvType.CV_8UC4);

                    OpenCVForUnity.Utils.texture2DToMat(camServer.texture, camServerMat);

                    camServerMat.copyTo(rgbMat);
                    camServerMat.release();

                    // First phone frame while the lost screen is up: hide it and set the main
                    // camera size. If Quad has no texture yet, show the phone texture mirrored on
                    // both Quad and targetPlane.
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
                    // No source: show the lost screen and return, which skips detection and
                    // modelAnimationContorl this frame.
                    if (!cameraLostImg.activeSelf)
                    {
                        cameraLostImg.SetActive(true);
                    }
                    return;
                }

                // Flip code 1 mirrors around the vertical axis, writing back into rgbMat.
                OpenCVForUnity.Core.flip(rgbMat, rgbMat, 1);

                if (colors == null)
                {
                    // Frames narrower than 160 pixels are skipped, so setup waits for a usable
                    // frame.
                    if (rgbMat.width() < 160) return;

                    colors = new Color32[rgbMat.width() * rgbMat.height()];

                    texture = new Texture2D(rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);

                    previewTexture = new Texture2D(rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);

                    mcamPlane.GetComponent<Renderer>().material.mainTexture = texture;

                    previewPlane.GetComponent<Renderer>().material.mainTexture = previewTexture;

                    print(Quad.transform.lossyScale);

                    // A Unity plane is ten times the size of a quad, so dividing Quad's x and y
                    // scale by 10 makes targetPlane cover the same area. Quad's y scale maps to
                    // the plane's z axis.
                    targetPlane.transform.localScale = new Vector3(Quad.transform.localScale.x / 10, 1, Quad.transform.localScale.y / 10);

                    // Builds targetMat from targetImgTexture[2], which both loaders fill before
                    // loadingOver is raised.
                    SetTargetRect();
                }

                if (!foundedTagetColor)
                {
                    // Width/height ratio of the frame; the range 1.3 to 1.4 catches 4:3 frames.
                    float whByte = (float)rgbMat.width() / (float)rgbMat.height();

                    OpenCVForUnity.Mat matToMethod;

                    if (whByte <= 1.4 && whByte >= 1.3)
                    {

                        // Center-crops a 4:3 frame to 16:9 before scaling. Example: 640x480 gives
                        // height 0.5625*640 = 360 and offset (480-360)/2 = 60, so rect
                        // (0,60,640,360). SetTargetRect crops the template the same way, so mask
                        // and frame line up at 160x90.
                        int addHeht = (int)(rgbMat.height() - 0.5625f * rgbMat.width()) / 2;

                        OpenCVForUnity.Rect rect = new OpenCVForUnity.Rect(0, addHeht, rgbMat.width(), (int)(0.5625f * rgbMat.width()));

                        matToMethod = new OpenCVForUnity.Mat(rgbMat, rect);
                        OpenCVForUnity.Imgproc.resize(matToMethod, matToMethod, new OpenCVForUnity.Size(160, 90));
                    }
                    else
                    {
                        matToMethod = new OpenCVForUnity.Mat();
                        // Any other ratio is scaled straight to 160x90, stretched if needed.
                        OpenCVForUnity.Imgproc.resize(rgbMat, matToMethod, new OpenCVForUnity.Size(160, 90));
                    }


                    // The match must last more than 0.2 s of frame time before found is set; at 60
                    // fps that is about 13 frames.
                    if (DetectColor(matToMethod, "orange"))
                    {

                        // Adds time only while the timer is at or below 0.2, so it tops out just
                        // above 0.2 and a miss can bring it back down quickly.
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
                        // Decays at double speed. found and the sound are cleared only when the
                        // timer reaches 0, so short dropouts keep the progress animation going.
                        // Example: from 0.21 at 60 fps, about 7 missed frames clear it.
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

                    // Ends the scan through ColorFoundedFunc once the progress model reaches its
                    // over state.
                    jdtModelAnimationContorl();
                }
            }

            // Runs every frame after loading, even after detection has stopped, so that the
            // model's yidong state is caught.
            modelAnimationContorl();
        }
    }

    /// <summary>
    /// Phone-camera setup. It shows the existing notice child or builds a new one, then creates
    /// ServerForCamera. That component's Awake starts the UDP broadcast and its Start opens the TCP
    /// listener.
    /// </summary>
    private void initServerCamera()
    {
        if (cameraLostImg.transform.Find("noticeText_tongping") != null)
        {
            cameraLostImg.transform.Find("noticeText_tongping").gameObject.SetActive(true);
        }
        else
        {
            // The runtime notice copies the font of the first Text under cameraLostImg (inactive
            // children included), so cameraLostImg must contain at least one Text.
            GameObject noticeText = new GameObject("noticeText");

            Text noticeTextText = noticeText.AddComponent<Text>();

            noticeTextText.font = cameraLostImg.GetComponentsInChildren<Text>(true)[0].font;

            noticeTextText.fontSize = 15;

            noticeTextText.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";

            noticeTextText.transform.parent = cameraLostImg.transform;

            noticeText.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-60, -140, 0);

            noticeText.GetComponent<RectTransform>().sizeDelta = new Vector2(317, 75);

            noticeText.transform.localScale = new Vector3(1, 1, 1);
        }

        serverForCameraObj = new GameObject("ServerForCamera");

        camServer = serverForCameraObj.AddComponent<ServerForCamera>();
    }

    /// <summary>
    /// Escape does nothing while loading or while the win image is up. On the lost-camera screen it
    /// quits directly; otherwise it toggles the quit dialog. The confirm keys click whichever UI
    /// object is selected.
    /// </summary>
    private void InputDetect()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (loadingImg.activeSelf)
            {
                return;
            }

            // The win screen is found as a child named winImg under the instantiated gameUI.
            if (gameUI.transform.Find("winImg").gameObject.activeSelf)
            {
                return;
            }

            if (cameraLostImg.activeSelf)
            {
                quitBtnEneter();
                return;
            }

            if (quitImg.activeSelf == true)
            {
                quitImg.SetActive(false);
            }
            else
            {
                quitImg.SetActive(true);

                // Focus goes to cancel, so a confirm key pressed next closes the dialog rather
                // than quitting.
                EventSystem.current.SetSelectedGameObject(cancelBtn);
            }
        }

        // Three keys act as confirm; two of them are given as raw KeyCode values.
        KeyCode keycodeEnter = (KeyCode)10;
        KeyCode KeyCodeAControl = (KeyCode)97;
        if (Input.GetKeyUp(keycodeEnter) || Input.GetKeyUp(KeyCodeAControl) || Input.GetKeyUp(KeyCode.L))
        {
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                // Invokes onClick on the selected object's Button directly, so every selectable
                // object reached here must carry a Button component.
                EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
            }
        }
    }

    /// <summary>
    /// Builds targetMat once, from Update on the first usable frame. The alpha channel of t3 is
    /// inverse-thresholded so that transparent pixels become 255 and the rest 0. A 4:3 template is
    /// then cropped like the frame, and the result is resized to 160x90.
    /// </summary>
    public void SetTargetRect()
    {
        OpenCVForUnity.Mat matRGBA = new OpenCVForUnity.Mat(targetImgTexture[2].height, targetImgTexture[2].width, OpenCVForUnity.CvType.CV_8UC4);

        OpenCVForUnity.Utils.texture2DToMat(targetImgTexture[2], matRGBA);

        List<OpenCVForUnity.Mat> listRGBA = new List<OpenCVForUnity.Mat>();

        OpenCVForUnity.Core.split(matRGBA, listRGBA);

        // Index 3 of the split RGBA channels is alpha.
        targetMat = listRGBA[3];

        // THRESH_BINARY_INV with threshold 8: alpha of 8 or less becomes 255, above 8 becomes 0.
        OpenCVForUnity.Imgproc.threshold(targetMat, targetMat, 8, 255, OpenCVForUnity.Imgproc.THRESH_BINARY_INV);

        float whByte = (float)targetMat.width() / (float)targetMat.height();

        OpenCVForUnity.Mat matToResOne;

        if (whByte <= 1.4 && whByte >= 1.3)
        {
            int addHeht = (int)(targetMat.height() - 0.5625f * targetMat.width()) / 2;

            OpenCVForUnity.Rect rect = new OpenCVForUnity.Rect(0, addHeht, targetMat.width(), (int)(0.5625f * targetMat.width()));

            print(addHeht + "  , " + 1.7777778f + "  ,  " + targetMat.width() + " , " + targetMat.height() + "  ,  " + rect);

            // A submatrix view of targetMat; the resize below writes a new 160x90 buffer into
            // targetMat.
            matToResOne = new OpenCVForUnity.Mat(targetMat, rect);
        }
        else
        {
            matToResOne = targetMat;
        }

        targetMat = matToResOne;

        OpenCVForUnity.Imgproc.resize(targetMat, targetMat, new OpenCVForUnity.Size(160, 90));
    }

    /// <summary>
    /// Returns true when the result is one outermost contour with at least one more contour inside
    /// it. The result is the inverted color mask, limited again to the template region. RETR_CCOMP
    /// lists both outer and hole contours, while RETR_EXTERNAL lists only outermost ones, so counts
    /// such as 2 and 1 mean one region with a hole.
    /// </summary>
    public bool DetectColor(OpenCVForUnity.Mat srcMat, string trackColor)
    {
        bool detected = false;

        OpenCVForUnity.Mat colorMat = ColorTrack(srcMat, trackColor);

        // copyTo with a mask leaves pixels outside targetMat at zero.
        OpenCVForUnity.Mat maskMat = new OpenCVForUnity.Mat();

        colorMat.copyTo(maskMat, targetMat);

        // A second copy gives each findContours call its own input Mat.
        OpenCVForUnity.Mat roiMat1 = new OpenCVForUnity.Mat();

        maskMat.copyTo(roiMat1);

        List<OpenCVForUnity.MatOfPoint> roiMatContours = new List<OpenCVForUnity.MatOfPoint>();

        OpenCVForUnity.Mat roiMatHireachy = new OpenCVForUnity.Mat();

        OpenCVForUnity.Imgproc.findContours(maskMat, roiMatContours, roiMatHireachy, OpenCVForUnity.Imgproc.RETR_CCOMP, OpenCVForUnity.Imgproc.CHAIN_APPROX_SIMPLE);

        List<OpenCVForUnity.MatOfPoint> roiMatContours2 = new List<OpenCVForUnity.MatOfPoint>();

        OpenCVForUnity.Mat roiMatHireachy2 = new OpenCVForUnity.Mat();


        OpenCVForUnity.Imgproc.findContours(roiMat1, roiMatContours2, roiMatHireachy2, OpenCVForUnity.Imgproc.RETR_EXTERNAL, OpenCVForUnity.Imgproc.CHAIN_APPROX_SIMPLE);

        print("roiMatContours.Count:  " + roiMatContours.Count + "       roiMatContours2.Count:  " + roiMatContours2.Count);

        if (roiMatContours.Count > 1 && roiMatContours2.Count == 1)
        {
            detected = true;
        }
        return detected;

    }

    /// <summary>
    /// Generic variant: it resizes to setResize and converts BGR to HSV. It then keeps pixels
    /// inside [minScalar, maxScalar] and cleans the mask with close 7x7, erode 6x6, dilate 14x14
    /// and close 7x7. Unlike the string overload, it does not apply targetMat and does not invert.
    /// </summary>
    public OpenCVForUnity.Mat ColorTrack(OpenCVForUnity.Mat srcMat, OpenCVForUnity.Size setResize, OpenCVForUnity.Scalar minScalar, OpenCVForUnity.Scalar maxScalar)
    {
        OpenCVForUnity.Mat ResizeImage = new OpenCVForUnity.Mat();

        OpenCVForUnity.Mat ResizeImage2 = new OpenCVForUnity.Mat();

        OpenCVForUnity.Mat maskImage = new OpenCVForUnity.Mat();

        OpenCVForUnity.Mat maskImage1 = new OpenCVForUnity.Mat();

        OpenCVForUnity.Imgproc.resize(srcMat, ResizeImage, setResize);

        OpenCVForUnity.Imgproc.cvtColor(ResizeImage, maskImage1, OpenCVForUnity.Imgproc.COLOR_BGR2HSV);

        OpenCVForUnity.Core.inRange(maskImage1, minScalar, maxScalar, maskImage);

        OpenCVForUnity.Mat Kernel1 = new OpenCVForUnity.Mat();

        OpenCVForUnity.Mat Kernel12 = new OpenCVForUnity.Mat();

        OpenCVForUnity.Mat Kernel2 = new OpenCVForUnity.Mat();

        Kernel1 = OpenCVForUnity.Imgproc.getStructuringElement(OpenCVForUnity.Imgproc.MORPH_RECT, new OpenCVForUnity.Size(7, 7));

        Kernel12 = OpenCVForUnity.Imgproc.getStructuringElement(OpenCVForUnity.Imgproc.MORPH_RECT, new OpenCVForUnity.Size(14, 14));

        Kernel2 = OpenCVForUnity.Imgproc.getStructuringElement(OpenCVForUnity.Imgproc.MORPH_RECT, new OpenCVForUnity.Size(6, 6));

        OpenCVForUnity.Imgproc.morphologyEx(maskImage, maskImage, OpenCVForUnity.Imgproc.MORPH_CLOSE, Kernel1);

        OpenCVForUnity.Imgproc.erode(maskImage, maskImage, Kernel2);

        OpenCVForUnity.Imgproc.dilate(maskImage, maskImage, Kernel12);

        OpenCVForUnity.Imgproc.morphologyEx(maskImage, maskImage, OpenCVForUnity.Imgproc.MORPH_CLOSE, Kernel1);

        return maskImage;

    }

    /// <summary>
    /// Masks the frame with targetMat, converts it to HSV and keeps pixels inside the named color's
    /// range; any unknown name uses the blue range. The mask is smoothed with morphology and
    /// finally inverted, so matched color becomes 0 and everything else, the area outside the
    /// template included, becomes 255.
    /// </summary>
    public OpenCVForUnity.Mat ColorTrack(OpenCVForUnity.Mat srcMat, string trackColor)
    {

        OpenCVForUnity.Mat maskMat = new OpenCVForUnity.Mat();

        // Outside the template the copy leaves black pixels, and the value or saturation minimums
        // of every range below reject black.
        srcMat.copyTo(maskMat, targetMat);

        OpenCVForUnity.Mat ResizeImage = maskMat;

        OpenCVForUnity.Mat ResizeImage2 = new OpenCVForUnity.Mat();

        OpenCVForUnity.Mat maskImage = new OpenCVForUnity.Mat();

        OpenCVForUnity.Mat maskImage1 = new OpenCVForUnity.Mat();

        // Each range is paired with its own conversion: blue, yellow and the default convert from
        // RGB, orange and red from BGR. The hue axis is OpenCV's 0..180 scale for 8-bit images.
        if (trackColor == "blue")
        {
            OpenCVForUnity.Imgproc.cvtColor(ResizeImage, maskImage1, OpenCVForUnity.Imgproc.COLOR_RGB2HSV);

            OpenCVForUnity.Core.inRange(
                maskImage1,
                new OpenCVForUnity.Scalar(100, 72, 165),
                new OpenCVForUnity.Scalar(122, 255, 255),
                maskImage);
        }
        else if (trackColor == "orange")
        {
            OpenCVForUnity.Imgproc.cvtColor(ResizeImage, maskImage1, OpenCVForUnity.Imgproc.COLOR_BGR2HSV);

            OpenCVForUnity.Core.inRange(
                maskImage1,
                new OpenCVForUnity.Scalar(49, 115, 164),
                new OpenCVForUnity.Scalar(117, 255, 255),
                maskImage);
        }
        else if (trackColor == "yellow")
        {
            OpenCVForUnity.Imgproc.cvtColor(ResizeImage, maskImage1, OpenCVForUnity.Imgproc.COLOR_RGB2HSV);
            OpenCVForUnity.Core.inRange(
                maskImage1,
                new OpenCVForUnity.Scalar(20, 55.779998779296875, 239),
                new OpenCVForUnity.Scalar(60, 171.88999938964844, 255),
                maskImage);
        }
        else if (trackColor == "red")
        {
            OpenCVForUnity.Imgproc.cvtColor(ResizeImage, maskImage1, OpenCVForUnity.Imgproc.COLOR_BGR2HSV);

            OpenCVForUnity.Core.inRange(
                maskImage1,
                new OpenCVForUnity.Scalar(115, 98, 0),
                new OpenCVForUnity.Scalar(141, 255, 255),
                maskImage);
        }
        else
        {
            OpenCVForUnity.Imgproc.cvtColor(ResizeImage, maskImage1, OpenCVForUnity.Imgproc.COLOR_RGB2HSV);

            OpenCVForUnity.Core.inRange(
                maskImage1,
                new OpenCVForUnity.Scalar(100, 72, 165),
                new OpenCVForUnity.Scalar(122, 255, 255),
                maskImage);
        }

        OpenCVForUnity.Mat Kernel1 = new OpenCVForUnity.Mat();

        OpenCVForUnity.Mat Kernel12 = new OpenCVForUnity.Mat();

        OpenCVForUnity.Mat Kernel2 = new OpenCVForUnity.Mat();

        Kernel1 = OpenCVForUnity.Imgproc.getStructuringElement(OpenCVForUnity.Imgproc.MORPH_RECT, new OpenCVForUnity.Size(7, 7));

        Kernel12 = OpenCVForUnity.Imgproc.getStructuringElement(OpenCVForUnity.Imgproc.MORPH_RECT, new OpenCVForUnity.Size(14, 14));

        Kernel2 = OpenCVForUnity.Imgproc.getStructuringElement(OpenCVForUnity.Imgproc.MORPH_RECT, new OpenCVForUnity.Size(7, 7));

        // Closing fills small gaps, the 7x7 erosion removes specks, the larger 14x14 dilation
        // regrows and merges what survives, and a final closing smooths the edges.
        OpenCVForUnity.Imgproc.morphologyEx(maskImage, maskImage, OpenCVForUnity.Imgproc.MORPH_CLOSE, Kernel1);

        OpenCVForUnity.Imgproc.erode(maskImage, maskImage, Kernel2);
        OpenCVForUnity.Imgproc.dilate(maskImage, maskImage, Kernel12);

        OpenCVForUnity.Imgproc.morphologyEx(maskImage, maskImage, OpenCVForUnity.Imgproc.MORPH_CLOSE, Kernel1);

        // Threshold 0 with BINARY_INV turns 0 into 255 and any nonzero value into 0, inverting the
        // binary mask.
        OpenCVForUnity.Imgproc.threshold(maskImage, maskImage, 0, 255, OpenCVForUnity.Imgproc.THRESH_BINARY_INV);
        return maskImage;

    }

    /// <summary>
    /// Finds the external contours of a copy of src, so src is left as it was, and puts them in the
    /// caller's list. Returns the index and contourArea of the largest one. A strict &gt; keeps the
    /// first index on ties. With no contours, or only contours of zero area, both outputs are 0.
    /// </summary>
    public void FindMaxContours(OpenCVForUnity.Mat src, List<OpenCVForUnity.MatOfPoint> contours, out int maxIndex, out double maxArea)
    {
        double area = 0;
        double maxAreaTemp = 0;

        OpenCVForUnity.Mat Hireachy = new OpenCVForUnity.Mat();

        OpenCVForUnity.Mat srcTemp = new OpenCVForUnity.Mat();

        src.copyTo(srcTemp);

        int num = 0;

        OpenCVForUnity.Imgproc.findContours(srcTemp, contours, Hireachy, OpenCVForUnity.Imgproc.RETR_EXTERNAL, OpenCVForUnity.Imgproc.CHAIN_APPROX_SIMPLE);

        if (contours.Count > 0)
        {
            float[] radius = new float[1];

            OpenCVForUnity.Point center = new OpenCVForUnity.Point();

            List<OpenCVForUnity.MatOfPoint2f> con_poly = new List<OpenCVForUnity.MatOfPoint2f>();

            for (int i = 0; i < contours.Count; i++)
            {
                OpenCVForUnity.MatOfPoint2f pointMat = new OpenCVForUnity.MatOfPoint2f(contours[i].toArray());

                con_poly.Add(pointMat);

                area = OpenCVForUnity.Imgproc.contourArea(contours[i]);

                if (area > maxAreaTemp)
                {
                    maxAreaTemp = area;
                    num = i;
                }
            }
        }

        maxArea = maxAreaTemp;
        maxIndex = num;
    }

    public void PlayModelAnimation()
    {
    }

    /// <summary>
    /// Ends the scan: it tells the phone client that scanning is over, stops detection in Update
    /// and hides the template plane. It then schedules effect1 and modelCamera at once, the model
    /// after 1 s, effect2 from 3.8 s to 11 s, and effect4 from 11 s. Each coroutine counts from
    /// this call independently.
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
        StartCoroutine(WaitForSetActive(effect2, true, 3.8f));

        StartCoroutine(WaitForSetActive(effect4, true, 11));
        StartCoroutine(WaitForSetActive(effect2, false, 11));

        StartCoroutine(WaitForSetActive(modelCamera, true, 0));

        StartCoroutine(WaitForSetActive(model, true, 1));

        print("ColorFoundedFunc !!!!!!!!!");
    }

    IEnumerator WaitForPlayAS(AudioSource audioSource, float second)
    {
        yield return new WaitForSeconds(second);
        audioSource.Play();
    }

    /// <summary>
    /// Waits the given seconds of scaled time, then sets the active state; a delay of 0 still
    /// defers the change to the next frame.
    /// </summary>
    IEnumerator WaitForSetActive(GameObject go, bool act, float second)
    {
        yield return new WaitForSeconds(second);
        go.SetActive(act);
    }

    /// <summary>
    /// Compares the base layer's fullPathHash with the last one seen, so the check acts once per
    /// state entry. Entering yidong sets faceDetect, which lets Update start the game.
    /// </summary>
    public void modelAnimationContorl()
    {
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        if (modelAniStateIndex == modelAniState.fullPathHash) return;

        if (modelAniState.IsName("yidong"))
        {

            faceDetect = true;
        }
        modelAniStateIndex = modelAniState.fullPathHash;
    }

    /// <summary>
    /// Same hash-change pattern on the progress model: entering its over state calls
    /// ColorFoundedFunc once.
    /// </summary>
    public void jdtModelAnimationContorl()
    {
        jdtAniState = jdtModel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        if (jdtAniStateIndex == jdtAniState.fullPathHash) return;

        if (jdtAniState.IsName("over"))
        {
            ColorFoundedFunc();
        }

        jdtAniStateIndex = jdtAniState.fullPathHash;
    }

    /// <summary>
    /// With justPlay false, a clip already playing is left alone, so repeated calls (yidong on
    /// every fixed step while an arrow is held) do not restart it. With justPlay true, the current
    /// clip is cut and the named one starts.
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
    /// Called by the loaders when they finish, and also on a model bundle failure, so the quit
    /// dialog's buttons work.
    /// </summary>
    public void SetBtnFunc()
    {
        quitBtn.GetComponent<Button>().onClick.AddListener(quitBtnEneter);
        cancelBtn.GetComponent<Button>().onClick.AddListener(cancelBtnEneter);
    }

    //游戏结束时调用，点击返回主界面
    public void quitBtnEneter()
    {
        // Also reached by SendMessage from ScoreMananger and by Escape on the lost-camera screen.
        StartCoroutine(UnloadResources());
    }
    //游戏结束时调用，点击再玩一次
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
    /// Unloads the model bundle but keeps the objects loaded from it, frees unreferenced assets,
    /// flags the return in PlayerPrefs and loads LevelSG. A frame is yielded between the steps.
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
    /// Finds the GameObjMagSG component on this GameObject and copies the manager's value into
    /// every public field whose name both classes share. ResDownLoadPath and ddGuideModelPath are
    /// copied only when their string form is not empty. It then starts the model loader chosen by
    /// resourceDownload, which may itself have just been copied, and the UI loader.
    /// </summary>
    private void GetGameObjectFromManager()
    {
        foreach (Component Comp in gameObject.GetComponents<Component>())
        {
            if (Comp.GetType().Name == "GameObjMagSG")
            {
                gameObjectManagerComp = Comp;
            }
        }

        foreach (System.Reflection.FieldInfo mgrfield in gameObjectManagerComp.GetType().GetFields())
        {
            foreach (System.Reflection.FieldInfo field in this.GetType().GetFields())
            {
                if (mgrfield.Name == field.Name)
                {
                    if (mgrfield.Name == "ResDownLoadPath" || mgrfield.Name == "ddGuideModelPath")
                    {
                        // ToString() is called on the value, so these two fields must be non-null
                        // on the manager.
                        if (mgrfield.GetValue(gameObjectManagerComp).ToString() != string.Empty)
                        {
                            field.SetValue(this, mgrfield.GetValue(gameObjectManagerComp));
                        }
                    }
                    else
                    {
                        field.SetValue(this, mgrfield.GetValue(gameObjectManagerComp));
                    }
                }
            }
        }

        if (!resourceDownload)
        {
            StartCoroutine(LoadingModelFromAssetBundle());
        }
        else
        {
            StartCoroutine(LoadingModelFromResource());
        }

        // Started after the bundle loader. StartCoroutine runs that loader up to its first yield,
        // which fills aBURLJd before this coroutine reads it.
        StartCoroutine(LoadingGameUIPrefab());
    }

    /// <summary>
    /// Waits a frame, then instantiates the gameUI prefab from its own bundle or from Resources.
    /// The copy is hidden, placed under quitImg's parent, and given zero position and unit scale.
    /// GameControl later adds ScoreMananger to it and activates it.
    /// </summary>
    IEnumerator LoadingGameUIPrefab()
    {
        yield return null;

        if (!resourceDownload)
        {
            string ResDownLoadPath = aBURLJd["GAMESG"]["GAMEUI"].ToString();

            if (abLocalDownload)
            {
                ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/"  + ("sggameui");
            }

            // LoadFromCacheOrDownload with version 1 reuses a cached copy stored under the same
            // URL and version.
            WWW gameuiBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);

            yield return gameuiBundle;

            // On failure it waits until the model bundle request finishes, then leaves the scene
            // through quitBtnEneter.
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

            // Kept inactive, so components added to it later do not run Awake or OnEnable until
            // GameControl activates it.
            gameUI.SetActive(false);

            yield return null;

            modelPreb = null;

            gameUI.transform.parent = quitImg.transform.parent;

            gameUI.transform.localPosition = new Vector3(0, 0, 0);
            gameUI.transform.localScale = new Vector3(1, 1, 1);

            // Unload(false) frees the bundle but keeps the instantiated UI.
            gameuiBundle.assetBundle.Unload(false);
        }
        else
        {
            modelPreb = Resources.Load("SGGame/GameUI/gameUI", typeof(GameObject));

            gameUI = Instantiate(modelPreb) as GameObject;

            gameUI.SetActive(false);

            yield return null;

            modelPreb = null;

            gameUI.transform.parent = quitImg.transform.parent;

            gameUI.transform.localPosition = new Vector3(0, 0, 0);
            gameUI.transform.localScale = new Vector3(1, 1, 1);
        }
    }

    /// <summary>
    /// Resources variant of the loader. It instantiates the model, the stoue and skill templates,
    /// Background and CreatStoue, and places them under modelCamera. It then loads the t1 and t3
    /// textures and objSprite and fills audioDict. Finally it sets the clips, wires the buttons,
    /// raises loadingOver and hides the loading image. The yields spread the work over frames.
    /// </summary>
    IEnumerator LoadingModelFromResource()
    {
        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/lhmj_1031", typeof(GameObject));
        model = Instantiate(modelPreb) as GameObject;
        yield return null;

        modelPreb = null;

        model.transform.parent = modelCamera.transform;
        model.transform.localPosition = new Vector3(0, -0.079f, 0.8f);
        model.transform.localEulerAngles = new Vector3(0, 180, 0);
        model.transform.localScale = new Vector3(1, 1, 1);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/lhmj_x1", typeof(GameObject));
        stoue = Instantiate(modelPreb) as GameObject;
        // This instance is a hidden template; StoueCreate clones it and activates the copies.
        stoue.SetActive(false);
        yield return null;

        modelPreb = null;

        stoue.transform.parent = modelCamera.transform;
        stoue.transform.localPosition = new Vector3(0, 0, 0);
        stoue.transform.localEulerAngles = new Vector3(0, 0, 0);
        stoue.transform.localScale = new Vector3(1, 1, 1);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/lhmj_x3", typeof(GameObject));
        skill = Instantiate(modelPreb) as GameObject;
        stoue.SetActive(false);
        yield return null;

        modelPreb = null;

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/Background", typeof(GameObject));
        Background = Instantiate(modelPreb) as GameObject;
        Background.SetActive(false);
        yield return null;

        modelPreb = null;

        Background.transform.parent = modelCamera.transform;
        Background.transform.localPosition = new Vector3(0, 0, 19);
        Background.transform.localEulerAngles = new Vector3(90, 180, 0);
        Background.transform.localScale = new Vector3(1.6f, 1, 0.9f);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/CreatStoue", typeof(GameObject));
        CreatStoue = Instantiate(modelPreb) as GameObject;
        CreatStoue.SetActive(false);
        yield return null;

        modelPreb = null;

        CreatStoue.transform.parent = modelCamera.transform;
        CreatStoue.transform.localPosition = new Vector3(0, 0.2f, 0.8f);
        // Scaled to 0.001, so the spawner object stays practically invisible after it is
        // activated.
        CreatStoue.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);

        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        // t1 is shown on targetPlane at the end; t3, stored at index 2, feeds SetTargetRect.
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

        // Keyed by the clip's asset name rather than its path; Add throws if that name is already
        // present.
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

        // audio6 is the bgm clip and audio1 the zhichulai clip, looked up under the names they
        // were stored with.
        bgmAS.clip = audioDict[audio6.name];

        gameAS.clip = audioDict[audio1.name];

        SetBtnFunc();
        // From here Update processes frames; targetImgTexture[2], which SetTargetRect needs, is
        // already set.
        loadingOver = true;

        targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];

        loadingImg.SetActive(false);
    }

    /// <summary>
    /// Asset-bundle variant of LoadingModelFromResource, with the same objects, transforms and
    /// audio. They are read from the bundle at aBURLJd["GAMESG"]["AB11"], or from a local file when
    /// abLocalDownload is set.
    /// </summary>
    IEnumerator LoadingModelFromAssetBundle()
    {
        if (aBURLJd == null)
        {
            // Falls back to the JSON stored in PlayerPrefs when the manager copy left aBURLJd
            // null; this runs before the first yield.
            aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));
        }
        print("openedLessonNum:  " + openedLessonNum);

        string ResDownLoadPath = aBURLJd["GAMESG"]["AB" + openedLessonNum].ToString();

        if (abLocalDownload)
        {
            ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/" + "sggame" + openedLessonNum + "ab";
        }

        resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);

        yield return resBundle;
        // On error only the buttons and the loading image are handled; loadingOver stays false, so
        // Update never processes frames.
        if (resBundle.error != null)
        {
            Debug.Log("ab 加载 出错  !!!!!   " + resBundle.error);
            SetBtnFunc();
            loadingImg.SetActive(false);
            yield break;
        }

        if (resBundle.isDone)
        {

            // The prefabs load asynchronously; the textures and clips further down use the
            // synchronous LoadAsset.
            AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("lhmj_1031", typeof(GameObject));

            yield return modelPrebReq;

            modelPreb = modelPrebReq.asset;

            model = Instantiate(modelPreb) as GameObject;
            yield return null;

            modelPreb = null;

            model.transform.parent = modelCamera.transform;
            model.transform.localPosition = new Vector3(0, -0.079f, 0.8f);
            model.transform.localEulerAngles = new Vector3(0, 180, 0);
            model.transform.localScale = new Vector3(1, 1, 1);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("lhmj_x1", typeof(GameObject));

            yield return modelPrebReq;

            modelPreb = modelPrebReq.asset;

            stoue = Instantiate(modelPreb) as GameObject;
            stoue.SetActive(false);
            yield return null;

            modelPreb = null;

            stoue.transform.parent = modelCamera.transform;
            stoue.transform.localPosition = new Vector3(0, 0, 0);
            stoue.transform.localEulerAngles = new Vector3(0, 0, 0);
            stoue.transform.localScale = new Vector3(1, 1, 1);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("lhmj_x3", typeof(GameObject));

            yield return modelPrebReq;

            modelPreb = modelPrebReq.asset;

            skill = Instantiate(modelPreb) as GameObject;
            stoue.SetActive(false);
            yield return null;

            modelPreb = null;

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("Background", typeof(GameObject));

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

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("CreatStoue", typeof(GameObject));

            yield return modelPrebReq;

            modelPreb = modelPrebReq.asset;

            CreatStoue = Instantiate(modelPreb) as GameObject;
            CreatStoue.SetActive(false);
            yield return null;

            modelPreb = null;

            CreatStoue.transform.parent = modelCamera.transform;
            CreatStoue.transform.localPosition = new Vector3(0, 0.2f, 0.8f);
            CreatStoue.transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);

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

            bgmAS.clip = audioDict[audio6.name];

            gameAS.clip = audioDict[audio1.name];

            SetBtnFunc();

            loadingOver = true;

            targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];

            yield return null;

            loadingImg.SetActive(false);

            // Unload(false) drops the bundle while keeping every instantiated object and loaded
            // asset.
            resBundle.assetBundle.Unload(false);
            print("AB loadingOver");
        }
    }

    /// <summary>
    /// Starts play. It adds GameControl to this object (its Start copies the shared fields by
    /// reflection), TigerController to the model and StoueCreate to the spawner. It then activates
    /// stoue, Background and CreatStoue.
    /// </summary>
    public void AddComponentToModel()
    {

        gameObject.AddComponent<GameControl>();

        model.AddComponent<TigerController>();

        CreatStoue.AddComponent<StoueCreate>();

        stoue.SetActive(true);

        Background.SetActive(true);

        CreatStoue.SetActive(true);

    }

    /// <summary>
    /// Runs in fixed steps until GameControl reports game over. Every 0.3 s it spawns a skill clone
    /// at the model's position, and the arrow keys move the model within about ±0.25 of local x.
    /// </summary>
    public class TigerController : MonoBehaviour
    {
        float timer;

        void FixedUpdate()
        {
            if (GameControl.gameControl.isGameOver) return;

            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so this counts fixed
            // time.
            timer += Time.deltaTime;

            if (timer > 0.3f)
            {
                GameObject GYHskill = Instantiate(SGGameManager11.Instance.skill);

                GYHskill.transform.SetParent(SGGameManager11.Instance.modelCamera.transform);

                GYHskill.transform.localPosition = transform.localPosition;

                SGGameManager11.Instance.GameAudioPlay("shibai", false);

                // Destroyed after half the length of the clip playing on its animator's layer 0;
                // the Animator must be playing a clip at once, or indexing [0] throws.
                Destroy(GYHskill, GYHskill.GetComponent<Animator>().GetCurrentAnimatorClipInfo(0)[0].clip.length * 0.5f);

                timer = 0;
            }



            // The model is rotated 180° about y, so Translate along its own +x lowers its
            // parent-local x. LeftArrow therefore moves it toward -0.25 and RightArrow toward
            // +0.25. The bound is checked before the 0.01 step, so x can pass it by up to one
            // step, e.g. -0.245 → -0.255.
            if (Input.GetKey(KeyCode.LeftArrow))
            {
                if (transform.localPosition.x > -0.25f)
                {
                    transform.Translate(0.01f, 0, 0);

                    SGGameManager11.Instance.GameAudioPlay("yidong", false);
                }
            }

            if (Input.GetKey(KeyCode.RightArrow))
            {
                if (transform.localPosition.x < 0.25f)
                {
                    transform.Translate(-0.01f, 0, 0);

                    SGGameManager11.Instance.GameAudioPlay("yidong", false);
                }
            }

        }

    }

    /// <summary>
    /// Every 0.5 s of fixed time, clones the stoue template, activates the copy under modelCamera
    /// at a random column and attaches StoueController.
    /// </summary>
    public class StoueCreate : MonoBehaviour
    {
        float timer;


        void FixedUpdate()
        {
            if (GameControl.gameControl.isGameOver) return;

            timer += Time.deltaTime;

            if (timer > 0.5f)
            {
                GameObject GYHstone = Instantiate(SGGameManager11.Instance.stoue);

                GYHstone.SetActive(true);

                GYHstone.transform.SetParent(SGGameManager11.Instance.modelCamera.transform);

                // Integer Random.Range excludes its max, giving -2..2, so x is one of -0.2, -0.1,
                // 0, 0.1 or 0.2, at height 0.2 and depth 0.8.
                GYHstone.transform.localPosition = new Vector3(UnityEngine.Random.Range(-2, 3) * 0.1f, 0.2f, 0.8f);

                GYHstone.AddComponent<StoueController>();

                timer = 0;
            }
        }
    }

    /// <summary>
    /// Moves each stone down 0.0025 local units per fixed step, which is 0.125 units/s at a 0.02 s
    /// step. A stone that is never hit is removed after 5 s.
    /// </summary>
    public class StoueController : MonoBehaviour
    {
        void Start()
        {
            Destroy(gameObject, 5f);
        }

        void FixedUpdate()
        {
            transform.Translate(0, -0.0025f, 0);
        }

        public void OnTriggerEnter(Collider other)
        {
            // Only a collider named pPlane230 counts. The BoxCollider is disabled at once, so each
            // stone scores at most once, and the break animation gets 0.3 s before the stone is
            // removed.
            if (other.name.Equals("pPlane230"))
            {
                SGGameManager11.Instance.GameAudioPlay("daojuchufa", true);

                GetComponent<Animator>().SetBool("stone_broken", true);

                GetComponent<BoxCollider>().enabled = false;

                Destroy(gameObject, 0.3f);

                ScoreMananger.Instance.addPoint();
            }
        }

    }

    /// <summary>
    /// Added to gameUI by GameControl. It binds its GameObject fields to children of the same names
    /// and runs a 60 s countdown while counting points. At the end it notifies gameManager and
    /// shows 0 to 5 stars.
    /// </summary>
    public class ScoreMananger : MonoBehaviour
    {
        [HideInInspector]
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
        /// Runs when gameUI is first activated, after GameControl has set gameManager. SetValue has
        /// to fill win_quite and win_again before the listeners are added.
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
        /// Every activation resets the score and starts a new countdown.
        /// </summary>
        void OnEnable()
        {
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

        /// <summary>
        /// Takes 0.1 off the slider every 0.1 s while isGameStart is true: about 600 ticks, or
        /// roughly 60 s. WaitForSeconds resumes on frame boundaries, so real time can run a little
        /// longer. Above 80 points, GreatEnding is sent and game over follows 5 s later.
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

            if (point > 80)
            {
                greatEnding = true;
            }

            if (greatEnding)
            {
                // SendMessage reaches every component on that GameObject that has a method of this
                // name, here GameControl.GreatEnding.
                gameManager.SendMessage("GreatEnding");

                yield return new WaitForSeconds(5f);
            }

            GameOver();
        }

        public void GameOver()
        {
            gameManager.SendMessage("GameOver");

            winImg.SetActive(true);

            showStar();

            EventSystem.current.SetSelectedGameObject(win_again);

        }

        /// <summary>
        /// Updates both score labels, the one shown during play and the one on the win screen.
        /// </summary>
        public void addPoint()
        {
            point++;
            pointText.GetComponent<Text>().text = point.ToString();

            scoreText.GetComponent<Text>().text = point.ToString();
        }

        public void subPoint()
        {
            point--;
            pointText.GetComponent<Text>().text = point.ToString();

            scoreText.GetComponent<Text>().text = point.ToString();
        }

        /// <summary>
        /// Star bands: 0 gives 0 stars, 1–9 gives 1, 10–39 gives 2, 40–79 gives 3, 80–89 gives 4,
        /// and any other count gives 5. Example: 85 points gives 4 stars, plus the great ending,
        /// which needs more than 80.
        /// </summary>
        public void showStar()
        {
            print("point: " + point);

            if (point == 0)
            {
                StartCoroutine(SetStar(0));
            }
            else if (point > 0 && point < 10)
            {
                StartCoroutine(SetStar(1));
            }
            else if (point >= 10 && point < 40)
            {
                StartCoroutine(SetStar(2));
            }
            else if (point >= 40 && point < 80)
            {
                StartCoroutine(SetStar(3));
            }
            else if (point >= 80 && point < 90)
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
            // Reloading the active scene rebuilds every manager and loads all assets again.
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }


        /// <summary>
        /// Routes to SGGameManager11.quitBtnEneter through SendMessage on gameManager.
        /// </summary>
        void QuitBtnEnter()
        {
            gameManager.SendMessage("quitBtnEneter");
        }

        /// <summary>
        /// Hides every child of score, then shows the first level children, one per second; score
        /// needs at least level children.
        /// </summary>
        IEnumerator SetStar(int level)
        {
            for (int i = 0; i < score.transform.childCount; i++)
            {
                score.transform.GetChild(i).gameObject.SetActive(false);
            }

            for (int j = 0; j < level; j++)
            {
                yield return new WaitForSeconds(1f);

                score.transform.GetChild(j).gameObject.SetActive(true);
            }


        }

        /// <summary>
        /// Checks each child transform (inactive ones included) against each public GameObject
        /// field. A child is assigned when its name equals the field name or the field name plus
        /// (Clone); a later match overwrites an earlier one. objSprite and quitImg are then taken
        /// from SGGameManager11.Instance.
        /// </summary>
        void SetValue()
        {
            Transform[] tf = gameObject.GetComponentsInChildren<Transform>(true);

            for (int i = 0; i < tf.Length; i++)
            {
                foreach (var filed in this.GetType().GetFields())
                {
                    if (filed.FieldType == tf[i].gameObject.GetType())
                    {
                        if (tf[i].name == filed.Name || tf[i].name == (filed.Name + "(Clone)"))
                        {
                            filed.SetValue(this, tf[i].gameObject);
                        }
                    }
                }
            }

            objSprite = SGGameManager11.Instance.objSprite;
            objectImg.GetComponent<Image>().sprite = objSprite;
            objImg.GetComponent<Image>().sprite = objSprite;
            quitImg = SGGameManager11.Instance.quitImg;
        }
    }

   /// <summary>
   /// Game-state holder added when play starts. It copies the manager's public fields and sets up
   /// ScoreMananger on gameUI. It also handles the GreatEnding and GameOver messages; isGameOver
   /// stops both spawners.
   /// </summary>
   public  class GameControl : MonoBehaviour
    {
        //声明脚本语句
        public static GameControl gameControl;

        public OpenCVForUnity.Mat rgbaMat;

        private OpenCVForUnity.CascadeClassifier cascade;

        private OpenCVForUnity.MatOfRect faces;

        private OpenCVForUnity.Rect[] faceRects;

        private OpenCVForUnity.Point center = new OpenCVForUnity.Point(0.5, 0.5);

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

        private Component SGGameManager;

        private bool inited;

        private bool isModelMoving;

        /// <summary>
        /// Read on every fixed step by TigerController and StoueCreate.
        /// </summary>
        public bool isGameOver;

        private int tempDirect;

        // Use this for initialization
        void Start()
        {
            // Static reference through which TigerController and StoueCreate read isGameOver.
            gameControl = this;

            GetGameObjectFromManager();

            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            rgbaMat = new OpenCVForUnity.Mat();

            rgTime = 0;

            StartCoroutine(InitGameUI());
        }

        // Update is called once per frame
        void Update()
        {
            if (!inited) return;
        }


        /// <summary>
        /// Stops the spawners, resets the model's position, fires its shengli trigger and plays the
        /// greatending clip.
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

        /// <summary>
        /// Sent by ScoreMananger after the countdown (and after the great-ending delay); hides the
        /// quit dialog and the model.
        /// </summary>
        void GameOver()
        {
            isGameOver = true;

            print("GameOver!!!!!!!!");

            quitImg.SetActive(false);

            model.SetActive(false);
        }

        /// <summary>
        /// Waits a frame, then adds ScoreMananger to the still inactive gameUI and sets gameManager
        /// before activating it. ScoreMananger's Awake and OnEnable therefore find gameManager
        /// already set.
        /// </summary>
        IEnumerator InitGameUI()
        {
            yield return null;

            scoreMananger = gameUI.AddComponent<ScoreMananger>();

            scoreMananger.gameManager = gameObject;

            gameUI.SetActive(true);
        }

        private void AniamtorCheck()
        {
            gameAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

            if (tempAniStateInt == gameAniState.fullPathHash) return;

            if (gameAniState.IsName("chenggong"))
            {

            }

            tempAniStateInt = gameAniState.fullPathHash;
        }

        /// <summary>
        /// Returns either 4 or a random value in [0, 1.5]. A draw below 1.2 is returned as is, and
        /// a value of 1.2 or more turns into 4. After a 4 the next call draws first: 4 → 1.3
        /// returns 4 again, while 4 → 0.7 returns a fresh draw.
        /// </summary>
        public float GetInitTime()
        {
            if (rgTime == 4)
            {
                rgTime = UnityEngine.Random.Range(0, 1.5f);
            }

            if (rgTime >= 1.2f)
            {
                rgTime = 4;
            }
            else
            {
                rgTime = UnityEngine.Random.Range(0, 1.5f);
            }
            print("rgTime:  " + rgTime);
            return rgTime;
        }

        /// <summary>
        /// Same reflection copy that SGGameManager11 uses, but its source is the component on this
        /// GameObject whose type name contains SGGameManager, such as SGGameManager11.
        /// </summary>
        private void GetGameObjectFromManager()
        {

            foreach (Component Comp in gameObject.GetComponents<Component>())
            {
                if (Comp.GetType().Name.Contains("SGGameManager"))
                {
                    SGGameManager = Comp;
                }
            }

            foreach (System.Reflection.FieldInfo mgrfield in SGGameManager.GetType().GetFields())
            {
                foreach (System.Reflection.FieldInfo field in this.GetType().GetFields())
                {

                    if (mgrfield.Name == field.Name)
                    {
                        if (mgrfield.Name == "ResDownLoadPath" || mgrfield.Name == "ddGuideModelPath")
                        {
                            if (mgrfield.GetValue(SGGameManager).ToString() != string.Empty)
                            {
                                field.SetValue(this, mgrfield.GetValue(SGGameManager));
                            }
                        }
                        else
                        {
                            field.SetValue(this, mgrfield.GetValue(SGGameManager));
                        }
                    }
                }
            }

        }

    }

    /// <summary>
    /// TCP server for a single phone client kept under key 0. Connections are accepted on a
    /// thread-pool callback and handed to Update through flags. Update reads length-prefixed
    /// frames, loads type-0 payloads into texture and handles type-1 text commands. The child
    /// SvrBroadcast advertises the device while no client is ready.
    /// </summary>
    public class ServerForCamera : MonoBehaviour
    {
        Socket serverSocket;

        Socket serverRevSocket;

        /// <summary>
        /// Receive buffer of maxSize bytes, reused by every tryRecv call.
        /// </summary>
        private byte[] result;

        /// <summary>
        /// clien id
        /// </summary>
        private int nclientId;

        private bool needSend = false;

        public GameObject serverBroadcast;

        public GameObject targetPlane;

        public GameObject GameManager;

        public float ctime;
        public float sendingInterval;

        public RawImage rimg;

        public bool needShowShutterBtn;

        public bool realTimeSending;

        public InputField inputSendingInterval;

        private Texture2D newTexture;

        public Texture2D texture;

        /// <summary>
        /// 客户端流字典
        /// </summary> 
        Dictionary<int, Socket> clients = new Dictionary<int, Socket>();
        /// <summary>
        /// The component is added at runtime, so these defaults apply: port 8885 on all IPv4
        /// interfaces.
        /// </summary>
        public int maxSize = 1024;
        public int myProt = 8885;
        public string host = "0.0.0.0";
        private bool _init = false;

        /// <summary>
        /// Set on the main thread in Update after a client has been accepted;
        /// SGGameManager11.Update reads it.
        /// </summary>
        public bool clientConnected;

        //是否第一次被服务的连接上
        bool firstClientConnected;
        //被服务的连接中断
        bool clientLost;

        /// <summary>
        /// True from GetTextureFromClient until ScanOver or StopGetTextureFromClient; enables the
        /// lost-client watchdog.
        /// </summary>
        bool getTexture;

        /// <summary>
        /// Received bytes not yet parsed into messages; used only on the main thread.
        /// </summary>
        public List<byte> que = new List<byte>();
        /// <summary>
        /// Watchdog counter: reset to -200 by every image and by every close, counted up on idle
        /// frames, and passing 100 declares the client lost.
        /// </summary>
        private int time1 = -200;
        //时间计算
        private int checkingTime;

        /// <summary>
        /// Creates an active child carrying SvrBroadcast, whose OnEnable starts broadcasting at
        /// once. targetPlane is found by name for SendTargetImg.
        /// </summary>
        void Awake()
        {
            serverBroadcast = new GameObject("broadcast");

            serverBroadcast.transform.parent = gameObject.transform;

            serverBroadcast.AddComponent<SvrBroadcast>();

            targetPlane = GameObject.Find("targetPlane");
        }

        void Start()
        {
            initServer();
        }

        /// <summary>
        /// 初始化本机服务器
        /// </summary>
        public void initServer()
        {
            // Sets up the server: broadcast child, receive buffer and a listener on host:myProt.
            // The SetActive call has no effect the first time, since Awake already activated the
            // child.
            serverBroadcast.SetActive(true);

            // A 1x1 placeholder; LoadImage resizes it to each received image.
            texture = new Texture2D(1, 1);

            result = new byte[maxSize];

            IPAddress ip = IPAddress.Parse(host);
            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp); //创建摄像头服务器socket
            serverSocket.Bind(new IPEndPoint(ip, myProt)); //绑定IP地址：端口 

            serverSocket.Listen(10);    //设定最多10个排队连接请求  
            // Accept runs on a thread-pool thread when a client connects.
            serverSocket.BeginAccept(new AsyncCallback(Accept), serverSocket);
            Debug.Log("启动监听" + serverSocket.LocalEndPoint.ToString() + "成功");   //打印服务端信息
        }

        /// <summary>
        /// Handles the accept flag on the main thread, then drains the socket and processes every
        /// complete message in the queue before returning.
        /// </summary>
        void Update()
        {
            if (firstClientConnected)
            {
                firstClientConnected = false;

                sendAllClient(Encoding.Default.GetBytes("ServerAccept"), 1);

                clientConnected = true;
            }

            if (clientConnected)        //网络连接正常时
            {
                checkingTime++;

                tryRecv();
                while (true)
                {
                    Msg a = tryGetMsg();
                    if (a == null)
                    {
                        // Idle frames are counted only while frames are requested and the client
                        // is not already lost. Every Update ends here at least once, so after an
                        // image (counter -199), about 300 further idle frames (counter 101) close
                        // the socket.
                        if (getTexture && !clientLost)
                        {
                            time1++;
                            if (time1 > 100)
                            {
                                clientLost = true;
                                time1 = -200;
                                CloseSocket();
                            }
                        }
                        break;
                    }
                    if (a.types == 0)
                    {


                        time1 = -200;


                        // LoadImage decodes PNG or JPG bytes and replaces the texture's size and
                        // contents; SGGameManager11.Update converts it to a Mat.
                        texture.LoadImage(a.data);

                    }
                    else if (a.types == 1)
                    {

                        string msg = Encoding.Default.GetString(a.data);

                        MonoBehaviour.print(Encoding.Default.GetString(a.data));


                        switch (msg)
                        {
                            // Acted on only while broadcasting: stops the broadcast, replies
                            // ServerReady, clears the lost flag, asks for frames and sets the
                            // shutter button.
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
                            // The client closed on purpose: drop socket key 0, resume broadcasting
                            // and accept the next connection.
                            case "clientClosed":
                                print("clientClosed!!!!");

                                serverRevSocket.Close();

                                clients.Remove(0);

                                clientConnected = false;

                                serverBroadcast.SetActive(true);

                                ServerReAccept();

                                break;

                            // Treated like a lost connection.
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

        /// <summary>
        /// Sends the texture shown on targetPlane as a PNG type-0 message; EncodeToPNG needs a
        /// readable Texture2D.
        /// </summary>
        public void SendTargetImg()
        {
            Texture2D targetTexture = targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
            print(targetTexture.format);

            sendAllClient(targetTexture.EncodeToPNG(), 0);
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
        /// Called from ColorFoundedFunc; stops the watchdog and tells the client that scanning is
        /// over.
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
        /// 异步接受客户端连接（摄像头服务器）  
        /// </summary>  
        private void Accept(IAsyncResult iar)
        {
            // Runs on a thread-pool thread. A listener closed by OnDestroy raises
            // ObjectDisposedException, which ends the callback. The client is stored under key 0,
            // and every disconnect path removes that key before accepting again; only flags are
            // set for Update to act on.
            Socket oldserver = (Socket)iar.AsyncState;

            Socket clientSocket;
            try { clientSocket = oldserver.EndAccept(iar); } catch (ObjectDisposedException) { return; }

            if (clientSocket != null)
            {
                lock (clients)       //用lock语句可以方便地锁定一个变量
                {
                    clients.Add(0, clientSocket);
                }

                Debug.Log("a new client is come.");

                firstClientConnected = true;

                // Update and the send methods use this socket; it is taken from the entry just
                // added.
                serverRevSocket = clients[0];
            }

        }

        /// <summary>
        /// Each accept ends the pending accept, so this is called after every disconnect to wait
        /// for the next client.
        /// </summary>
        public void ServerReAccept()
        {
            serverSocket.BeginAccept(new AsyncCallback(Accept), serverSocket);
        }

        public void CheckClienStillOn(string str)
        {
            sendAllClient(Encoding.Default.GetBytes(str), 1);
        }

        /// <summary>
        /// Reads everything currently available, without blocking, into que. A receive error marks
        /// the client lost and closes the socket.
        /// </summary>
        void tryRecv()
        {
            while (serverRevSocket.Available > 0)
            {
                try
                {
                    int bytesNum = serverRevSocket.Receive(result);

                    for (int i = 0; i < bytesNum; i++)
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

                    return;
                }
            }
        }

        /// <summary>
        /// Frame layout: 4-byte length, 4-byte type, then length bytes of payload, with integers in
        /// BitConverter's machine byte order. Returns null until a whole frame is buffered.
        /// Example: length 1200, type 0 waits until que holds 1208 bytes, returns the 1200-byte
        /// payload and removes all 1208. A length below 0 or above 16 MiB closes the connection.
        /// </summary>
        public Msg tryGetMsg()
        {
            if (que.Count > 8)
            {
                byte[] lenBytes = que.GetRange(0, 4).ToArray();

                int len = BitConverter.ToInt32(lenBytes, 0);

                byte[] typeBytes = que.GetRange(4, 4).ToArray();

                int types = BitConverter.ToInt32(typeBytes, 0);

                if (len < 0 || len > 16 * 1024 * 1024)
                {
                    CloseSocket();

                    return null;
                }

                if (que.Count - 8 >= len)
                {
                    Msg msg = new Msg();

                    msg.len = len;
                    msg.types = types;
                    msg.data = que.GetRange(8, len).ToArray();       //截取流中的某一段,类型转换为Byte[]  

                    que.RemoveRange(0, 8 + len);

                    return msg;

                }

            }
            return null;
        }

        /// <summary>
        /// This overload encodes the string as ASCII; the other callers pass bytes encoded with
        /// Encoding.Default.
        /// </summary>
        public void sendAllClient(string msg, int bytesType)
        {
            // Iterates a copy, so the dictionary can change during the loop, for example when a
            // failed send closes the socket.
            foreach (KeyValuePair<int, Socket> pair in new Dictionary<int, Socket>(clients))
            {
                sendMsg(pair.Key, Encoding.ASCII.GetBytes(msg), bytesType);
            }
        }

        public void sendAllClient(byte[] msg, int bytesType)
        {
            foreach (KeyValuePair<int, Socket> pair in new Dictionary<int, Socket>(clients))
            {
                sendMsg(pair.Key, msg, bytesType);
            }
        }

        /// <summary>  
        /// 发送数据给指定编号的客户端 
        /// </summary>  
        private void sendMsg(int cid, byte[] bs, int bytesType)
        {
            // Writes the frame layout that tryGetMsg reads (length, type, payload) as three Send
            // calls. After an exception the connection is closed only if the socket reports it is
            // no longer connected.
            Socket mysClientSocket = clients[cid];

            MonoBehaviour.print("myClientSocket.Connected:  " + mysClientSocket.Connected + " ,  Available: " + mysClientSocket.Available);

            try
            {
                mysClientSocket.Send(BitConverter.GetBytes(bs.Length));      //? 发送长度

                mysClientSocket.Send(BitConverter.GetBytes(bytesType));      //? 发送类型

                mysClientSocket.Send(bs);                                       //? 发送内容
            }
            catch (Exception e)
            {

                Debug.LogException(e);

                if (!mysClientSocket.Connected)
                {
                    clientLost = true;

                    CloseSocket();

                    time1 = -200;
                }
            }
        }

        /// <summary>
        /// 从字典集合中移出对应clientId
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
        /// 此线程退出：界面关闭时 
        /// </summary>  
        public void CloseSocket()
        {
            // Shuts down and closes the client socket and removes key 0. It restarts broadcasting
            // by reactivating the child, whose OnEnable runs again, waits for a new client and
            // discards buffered bytes. Returns early when no client has ever connected.
            print("CloseSocket!!!");


            if (serverRevSocket == null)
            {
                return;
            }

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

            if (que.Count != 0) que.Clear();
        }

        /// <summary>
        /// Pausing closes the client. On resume, a connection accepted during the pause that Update
        /// has not yet handled is dropped, and accepting starts again.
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
        /// 对象销毁时释放socket内容  
        /// </summary>  
        private void OnDestroy()
        {
            // Closes the listener, which ends any pending accept, then the client socket; Shutdown
            // errors are ignored.
            print("OnDestroy!!!!!!!!!!");

            serverSocket.Close();
            if (serverRevSocket != null)
            {

                try
                {
                    serverRevSocket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception)
                {

                }

                serverRevSocket.Close();

            }
        }


    }

    /// <summary>
    /// Each time it is enabled, it sends a UDP datagram with this device's first non-loopback IPv4
    /// address and model to port 9050. A background thread then repeats it every 2 s until it is
    /// stopped or disabled. Socket, endpoint and payload are static and shared by every instance.
    /// </summary>
    public class SvrBroadcast : MonoBehaviour
    {
        static Socket sock;
        static IPEndPoint iep1;
        
        public string host = "0.0.0.0";
        static byte[] data;
        Thread thread1;
        private Socket serverSocket;
        private bool startBroadcast;

        void OnEnable()
        {
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // The target comes from PlayerPrefs BroadcastAddress, defaulting to the limited
            // broadcast address 255.255.255.255.
            iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);

            string hostname = Dns.GetHostName();//本机名

            IPAddress[] ipadrlist = Dns.GetHostAddresses(hostname);

            string ipName = string.Empty;

            for (int i = 0; i < ipadrlist.Length; i++)
            {
                //如果为IP6地址，直接读取与IP4地址循环的第一个ip地址
                if (ipadrlist[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ipadrlist[i]))
                {
                    print(ipadrlist[i].ToString());

                    ipName = ipadrlist[i].ToString();
                    break;
                }
            }

            // Without a usable IPv4 address, nothing is sent and no thread is started.
            if (ipName == string.Empty)
            {
                return;
            }


            string model = SystemInfo.deviceModel;

            // Payload: the address, the literal *DeviceName:* separator, then
            // SystemInfo.deviceModel, encoded with Encoding.Default.
            data = Encoding.Default.GetBytes(ipName + "*DeviceName:*" + model);//定义要广播的字符串

            // The Broadcast option has to be set on the socket before sending to a broadcast
            // address.
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

            sock.SendTo(data, iep1);

            startBroadcast = true;

            thread1 = new Thread(BroadcastMessage);
            thread1.Start();
        }

        /// <summary>
        /// Background thread loop; startBroadcast is checked before each send, with a 2 s pause in
        /// between.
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
        /// Reached through SendMessage from ServerForCamera when ClientReady arrives.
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
        /// When the object is deactivated, a still-running broadcast thread is aborted and the
        /// socket closed.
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

    //信息结构体，相信大家在做网络消息传输的时候都做过这一步
    public class Msg
    {
        //维护int 类型的len 是为了计算传输信息的流长度
        public int len;

        /// <summary>
        /// 0 marks image bytes and 1 a text command; ServerForCamera logs any other value as an
        /// error.
        /// </summary>
        public int types;

        //维护byte[] 类型的data 数组来承载传输的信息,在做数据传输的时候需要先转换为byte类型 
        public byte[] data;

        public Msg()
        {
            len = 0;
            types = 0;
            data = null;

        }
    }
}
