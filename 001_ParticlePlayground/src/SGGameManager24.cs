/*
 * Runs one camera-driven lesson scene: it loads a model, clips and target images from the
 * Resources folder or an asset bundle, takes frames from a local webcam or from a phone streaming
 * over TCP, and checks a fixed template region of each frame with the "red" color setting. When
 * detection has held long enough and the jdtModel animator reaches its over state, effects and the
 * model are shown; once the model's animator reaches yidong, music starts and CatchBall and
 * GameControl are attached. CatchBall moves the model with the arrow keys and spawns BallMove
 * clones, and BallMove scores through ScoreMananger. ScoreMananger runs a 60-second countdown,
 * then messages GameControl to end the round and reveals stars. Fields pass between components by
 * public field name through reflection, so a field keeps its value only while its name matches on
 * both sides.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using OpenCVForUnity;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System;
using System.Text;
using System.Reflection;
using UnityEngine.EventSystems;
using OpenCVForUnitySample;
using LitJson;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;
using Rect = OpenCVForUnity.Rect;

/// <summary>
/// Must share its GameObject with the GameObjMagSG component it copies from, and later also hosts
/// GameControl, so SendMessage calls aimed at this object reach both; the nested classes reach back
/// through the static Instance.
/// </summary>
public class SGGameManager24 : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; CatchBall and BallMove read ball and model and call GameAudioPlay through
    /// it, so the most recently awakened manager is the one they use.
    /// </summary>
    public static SGGameManager24 Instance;

    public WebCamTextureToMatSample quadQTMat;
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
    public GameObject ball;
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
    /// Keyed by each AudioClip's own asset name, not by its load path; GameControl receives this
    /// same dictionary object by reflection, and looking up a name that was never loaded throws
    /// KeyNotFoundException.
    /// </summary>
    public Dictionary<string, AudioClip> audioDict;
    public Material faceMaterial;
    public Texture2D[] targetImgTexture;
    public Texture2D[] huaTexture;
    public List<GameObject> Num_List = new List<GameObject>();
    private WWW resBundle;
    private Object resources;
    private Object modelPreb;
    /// <summary>
    /// Set to 24 in Start and spliced into every Resources path and bundle key, e.g.
    /// SGGame/24/Model/zq_1114 and AB24.
    /// </summary>
    private int openedLessonNum = 0;
    private int openedLevelNum = 0;
    public JsonData aBURLJd;
    /// <summary>
    /// PlayerPrefs key holding the JSON text of the bundle URL table, parsed into aBURLJd when no
    /// manager supplied one.
    /// </summary>
    private string ABJdOfStrStr = "ABJdOfStr";
    private string openedLessonNumStr = "OpenedLessonNum";
    /// <summary>
    /// PlayerPrefs key whose value must be exactly "true", together with at least one webcam, for
    /// the local webcam path; any other value selects the phone stream server.
    /// </summary>
    private string LeTVCameraCheckStr = "IsLetvCameraFound";
    /// <summary>
    /// PlayerPrefs key set to "true" just before the scene returns to LevelSG.
    /// </summary>
    private string isGameBackToLevelStr = "IsGameBackToLevel";
    public bool abLocalDownload;
    /// <summary>
    /// Selects the loader: true loads from the Resources folder, false from asset bundles.
    /// </summary>
    public bool resourceDownload;
    private Component gameObjectManagerComp;
    private Texture2D texture;
    private Texture2D previewTexture;
    private Color32[] colors;
    /// <summary>
    /// 160x90 binary region mask built once by SetTargetRect; every color check is restricted to
    /// its nonzero pixels, so frames given to DetectColor must have the same size.
    /// </summary>
    private Mat targetMat;
    /// <summary>
    /// Set by ColorFoundedFunc; once true, Update stops running color detection for the rest of the
    /// scene.
    /// </summary>
    private bool foundedTagetColor = false;
    /// <summary>
    /// Set only at the end of a successful loader; until then Update handles keys and nothing else,
    /// so frame processing never touches model, audioDict or targetImgTexture early.
    /// </summary>
    private bool loadingOver = false;
    /// <summary>
    /// Guards the one-time start of music and gameplay in Update.
    /// </summary>
    private bool setGameControl = false;
    /// <summary>
    /// Set by modelAnimationContorl when the model's animator enters the yidong state.
    /// </summary>
    private bool isModelShowOver;
    public AudioSource gameAS;
    public Sprite objSprite;
    public Material hua1Material;
    public Material hua2Material;


    public ServerForCamera camServer;
    public GameObject serverForCameraObj;
    public GameObject broadCastObj;
    public bool openCamServer;

    // opencv camera find target face.
    private CascadeClassifier cascade;
    private MatOfRect faces;
    private Rect[] faceRects;
    private float faceFoundTime;

    private AnimatorStateInfo modelAniState;
    /// <summary>
    /// Hash of the last model animator state handled; modelAnimationContorl acts only when the
    /// current hash differs from it.
    /// </summary>
    private int modelAniStateIndex = 1;

    private AnimatorStateInfo jdtAniState;

    /// <summary>
    /// Same change-detection role for jdtModel's animator, used by jdtModelAnimationContorl.
    /// </summary>
    private int jdtAniStateIndex = 1;

    /// <summary>
    /// Seconds of accumulated detection, rising on detecting frames and falling twice as fast
    /// otherwise; the jdtModel animation is triggered only above 0.2.
    /// </summary>
    private float foundedTime;
    /// <summary>
    /// Keeps the screen awake for the whole scene and publishes the singleton before any Start
    /// runs.
    /// </summary>
    void Awake()
    {
        Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;

        Instance = this;
    }

    // Use this for initialization   .
    void Start()
    {
        // These are allocated before GetGameObjectFromManager copies fields, so a same-named
        // public field on GameObjMagSG replaces them; the loaders fill only slots 0 and 2 of
        // targetImgTexture.
        materialArray = new Material[4];
        targetImgTexture = new Texture2D[10];
        huaTexture = new Texture2D[4];
        audioDict = new Dictionary<string, AudioClip>();

        openedLessonNum = 24;

        GetGameObjectFromManager();

        // modelCamera must already be assigned here, from the inspector or from the reflective
        // copy just above.
        gameAS = modelCamera.GetComponent<AudioSource>();
        rgbMat = new Mat();

        // The server path is taken when there is no webcam or when the PlayerPrefs flag is
        // anything but "true"; Update repeats this same test each frame when choosing its frame
        // source.
        if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(LeTVCameraCheckStr) != "true")
        {
            initServerCamera();
            print("camera not found !!!");
        }
        else
        {

            // The webcam component is attached to Quad at runtime; Update reads its rgbaMat once
            // that is non-null.
            quadQTMat = Quad.AddComponent<WebCamTextureToMatSample>();
            print("camera found !!!");

        }
        // Unmirrored to begin with; the phone branch in Update switches this and Quad to -1 on x
        // when the first phone frame arrives.
        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1, 1);
    }

    // Update is called once per frame
    void Update()
    {

        // Keys are handled even while loading, so Escape works before any asset exists.
        InputDetect();

        // Everything below uses loaded assets, so it waits for a loader to finish.
        if (!loadingOver) return;
        // Runs once, on the first frame after the model's yidong state has been reached: plays the
        // try clip, starts looping music and hands control to CatchBall and GameControl.
        if (!setGameControl && isModelShowOver)
        {
            setGameControl = true;
            gameAS.clip = audioDict["try"];
            gameAS.Play();
            bgmAS.loop = true;
            bgmAS.Play();
            AddComponentToModel();
        }


        // Proceeds when any frame source exists; the camServer texture is a 1x1 placeholder
        // created in initServer, so this test passes as soon as the server has started.
        if ((quadQTMat != null && quadQTMat.rgbaMat != null) || (camServer != null && camServer.texture != null))
        {

            // Phone frames are used only while a client is connected; otherwise the webcam test
            // below decides, and with no webcam the lost-camera screen is shown.
            if (camServer != null && camServer.clientConnected)
            {
                // The temporary Mat is sized from the texture on every frame, because each image
                // loaded into camServer.texture resizes it.
                Mat frame = new Mat(this.camServer.texture.height, this.camServer.texture.width, CvType.CV_8UC4);
                Utils.texture2DToMat(camServer.texture, frame);
                frame.copyTo(rgbMat);
                frame.release();
                // First phone frame after the lost-camera screen: hide it, set the main camera
                // zoom and, when Quad has no texture yet, show the phone texture mirrored on x on
                // both Quad and targetPlane.
                if (cameraLostImg.activeSelf)
                {
                    cameraLostImg.SetActive(false);
                    mainCamera.GetComponent<Camera>().orthographicSize = 180;
                    if (Quad.GetComponent<MeshRenderer>().material.mainTexture == null)
                    {
                        Quad.GetComponent<MeshRenderer>().material.mainTexture = camServer.texture as Texture2D;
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
                // No usable source: show the lost-camera screen and leave Update, which also skips
                // modelAnimationContorl for this frame.
                if (!cameraLostImg.activeSelf)
                {
                    cameraLostImg.SetActive(true);
                }
                return;
            }
            // Mirrors the frame in place around the vertical axis (flip code 1) before any size or
            // color work.
            Core.flip(rgbMat, rgbMat, 1);


            // One-time setup on the first usable frame; the 160-pixel minimum rejects the 1x1
            // placeholder the stream server starts with, so setup waits for a real image.
            if (colors == null)
            {
                if (rgbMat.width() < 160)
                {
                    return;
                }
                // The buffers and display textures take their size from this first frame and are
                // not resized later.
                colors = new Color32[rgbMat.width() * rgbMat.height()];
                texture = new Texture2D(rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);
                previewTexture = new Texture2D(rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);
                mcamPlane.GetComponent<Renderer>().material.mainTexture = texture;
                previewPlane.GetComponent<Renderer>().material.mainTexture = previewTexture;
                print(Quad.transform.lossyScale);
                // A Unity Plane mesh is ten times the size of a Quad mesh, so dividing Quad's x
                // and y scale by 10 makes targetPlane cover the same area, with plane z matching
                // quad y.
                targetPlane.transform.localScale = new Vector3(Quad.transform.localScale.x / 10, 1, Quad.transform.localScale.y / 10);
                // Builds targetMat; loadingOver is already true here, so targetImgTexture[2] has
                // been loaded.
                SetTargetRect();
            }


            // image color part
            if (foundedTagetColor == false)
            {


                // Frames are brought to 160x90 to match targetMat. A frame whose aspect ratio lies
                // between 1.3 and 1.4 is first cropped to a centered 16:9 band: for 640x480, ratio
                // 1.333, the band height is 9/16 of 640 = 360 and the top offset is (480 - 360) /
                // 2 = 60, so rows 60 to 419 are kept before resizing. Other ratios are resized
                // directly and may be stretched.
                float width = (float)rgbMat.width();
                float height = (float)rgbMat.height();
                float ratio = width / height;
                Mat rgbaMat1;

                if (ratio <= 1.40f && ratio >= 1.3f)
                {
                    int height1 = (int)(rgbMat.height() - (9f / 16f) * rgbMat.width()) / 2;
                    Rect mRect = new Rect(0, height1, rgbMat.width(), (int)((9f / 16f) * rgbMat.width()));
                    rgbaMat1 = new Mat(rgbMat, mRect);
                    Imgproc.resize(rgbaMat1, rgbaMat1, new Size(160, 90));

                }
                else
                {
                    rgbaMat1 = new Mat();
                    Imgproc.resize(rgbMat, rgbaMat1, new Size(160, 90));
                }
                // Each detecting frame adds its frame time until the total passes 0.2 s, about a
                // dozen consecutive frames at 60 fps; growth stops once above 0.2, which keeps the
                // later decay short.
                if (DetectColor(rgbaMat1, "red") == true)
                {
                    if (foundedTime <= 0.2f)
                    {
                        foundedTime += Time.deltaTime;
                    }
                    print("found!!!!!!" + foundedTime);
                    // Above the threshold the jdtModel found flag is held true and its audio kept
                    // playing.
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
                    // Without detection the total drains at twice real time, e.g. from 0.21 s it
                    // hits zero after about 0.105 s; only then is the found flag cleared and the
                    // audio stopped, so short dropouts do not cancel the animation.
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

                // Polled each frame during detection; when jdtModel's animator enters over it
                // calls ColorFoundedFunc, which ends this block.
                jdtModelAnimationContorl();
            }
        }
        // Runs every frame after loading unless a return above skipped it, so the switch into
        // yidong can be noticed.
        modelAnimationContorl();
    }

    /// <summary>
    /// Prepares the phone-camera path: shows or builds a notice under cameraLostImg, then creates
    /// the ServerForCamera object, whose Awake and Start open the TCP listener and the UDP
    /// broadcast.
    /// </summary>
    void initServerCamera()
    {
        // A child named noticeText_tongping is preferred; otherwise a Text is built that borrows
        // the font of the first Text under cameraLostImg, inactive ones included.
        if (cameraLostImg.transform.Find("noticeText_tongping") != null)
        {
            cameraLostImg.transform.Find("noticeText_tongping").gameObject.SetActive(true);
        }
        else
        {
            GameObject noteText = new GameObject("noticeText");
            Text uiText1 = noteText.AddComponent<Text>();
            uiText1.font = cameraLostImg.GetComponentsInChildren<Text>(true)[0].font;
            uiText1.fontSize = 15;
            uiText1.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
            uiText1.transform.parent = cameraLostImg.transform;
            noteText.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-60, -140, 0f);
            noteText.GetComponent<RectTransform>().sizeDelta = new Vector2(317, 75);
            noteText.transform.localScale = new Vector3(1, 1, 1);
        }

        serverForCameraObj = new GameObject("ServerForCamera");
        camServer = serverForCameraObj.AddComponent<ServerForCamera>();
    }

    void InputDetect()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            // Escape is ignored while the loading screen or the win screen is showing.
            if (loadingImg.activeSelf)
            {
                return;
            }
            if (gameUI.transform.Find("winImg").gameObject.activeSelf)
            {
                return;
            }
            // With the lost-camera screen up, Escape leaves the lesson at once instead of opening
            // the quit dialog.
            if (cameraLostImg.activeSelf)
            {
                quitBtnEneter();
                return;
            }
            // Otherwise Escape toggles the quit dialog; on opening, cancelBtn becomes the selected
            // object, so the confirm keys below act on it until focus moves.
            if (quitImg.activeSelf)
            {
                quitImg.SetActive(false);
            }
            else
            {
                quitImg.SetActive(true);
                EventSystem.current.SetSelectedGameObject(cancelBtn);
            }
        }



        KeyCode right1 = (KeyCode)10;//right trigger1
        KeyCode right2 = KeyCode.A;//right trigger2

        KeyCode enter = KeyCode.L;

        // Any of the three confirm keys clicks whatever UI object is currently selected; that
        // object needs a Button component.
        if (Input.GetKeyUp(right1) || Input.GetKeyUp(right2) || Input.GetKeyUp(enter))
        {
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
            }
        }

    }

    /// <summary>
    /// Builds the 160x90 region mask from the alpha channel of targetImgTexture[2]. After the
    /// inverted threshold, pixels with alpha 8 or less become 255 and more opaque ones 0, so the
    /// transparent part of the template is where detection looks. The same 16:9 crop rule as in
    /// Update keeps mask and frame aligned pixel for pixel.
    /// </summary>
    public void SetTargetRect()
    {
        // the alpha channel has the outline of the 
        // shape of the note, so we use it

        Mat targetTemplateMat1 = new Mat(targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
        Utils.texture2DToMat(targetImgTexture[2], targetTemplateMat1);// ARGB
        List<Mat> rgba = new List<Mat>();
        Core.split(targetTemplateMat1, rgba); // Android环境下 
        // Index 3 of the split is the fourth channel, the alpha of the RGBA Mat.
        Mat targetTemplateMat = rgba[3];
        Imgproc.threshold(targetTemplateMat, targetTemplateMat, 8, 255, Imgproc.THRESH_BINARY_INV);

        float width = (float)targetTemplateMat.width();
        float height = (float)targetTemplateMat.height();
        float ratio = width / height;
        Mat rgbaMat1;

        if (ratio <= 1.40f && ratio >= 1.3f)
        {
            int height1 = (int)(targetTemplateMat.height() - (9f / 16f) * targetTemplateMat.width()) / 2;
            Rect mRect = new Rect(0, height1, targetTemplateMat.width(), (int)((9f / 16f) * targetTemplateMat.width()));
            print(height1 + "  , " + (16f / 9) + "  ,  " + targetTemplateMat.width() + " , " + targetTemplateMat.height() + "  ,  " + mRect);
            rgbaMat1 = new Mat(targetTemplateMat, mRect);
        }
        else
        {
            rgbaMat1 = targetTemplateMat;
        }

        targetMat = rgbaMat1;
        // Update also resizes frames to 160x90, so this size must stay in step with those calls.
        Imgproc.resize(targetMat, targetMat, new Size(160, 90));

    }

    /// <summary>
    /// Reports true when the non-matching area inside the mask forms exactly one outer shape with
    /// at least one hole. ColorTrack marks pixels 255 where the color is absent, so a colored patch
    /// surrounded by non-matching pixels shows up as a hole. RETR_CCOMP counts outer contours and
    /// holes, RETR_EXTERNAL only outer ones. Example: one shape with one colored patch gives 2 and
    /// 1, true; two separate shapes give at least 2 and 2, false.
    /// </summary>
    public bool DetectColor(Mat srcMat, string trackColor)
    {
        bool foundedBoolean = false;

        Mat colorThresholdMat = ColorTrack(srcMat, trackColor);
        Mat AndMat = new Mat();
        // Using targetMat as the copy mask keeps only pixels inside the template region.
        colorThresholdMat.copyTo(AndMat, targetMat);
        Mat AndMat2 = new Mat();
        // Each findContours call below gets its own copy of the masked image.
        AndMat.copyTo(AndMat2);
        List<MatOfPoint> contouers2 = new List<MatOfPoint>();
        Mat hierarchy2 = new Mat();
        Imgproc.findContours(AndMat, contouers2, hierarchy2, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);
        List<MatOfPoint> contours = new List<MatOfPoint>();
        Mat hierarchy = new Mat();
        Imgproc.findContours(AndMat2, contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);
        if (contouers2.Count > 1 && contours.Count == 1)
        {
            foundedBoolean = true;

        }
        else
        {
            foundedBoolean = false;

        }
        return foundedBoolean;
    }

    /// <summary>
    /// General form: resizes to the given size, converts BGR to HSV, keeps pixels inside the given
    /// HSV bounds, then cleans the mask with a 7x7 close, a 6x6 erode, a 14x14 dilate and another
    /// 7x7 close. It applies no region mask and no inversion, so matches come out as 255.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar)
    {

        Mat resizeMat = new Mat();
        Mat blurMat = new Mat();
        Mat hsvMat = new Mat();
        Mat fgColorMask = new Mat();


        Imgproc.resize(srcMat, resizeMat, setResize);

        Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_BGR2HSV);

        Core.inRange(hsvMat, minScalar, maxScalar, fgColorMask);

        Mat structureMat1 = new Mat();
        Mat structureMat2 = new Mat();
        Mat structureMat = new Mat();
        structureMat1 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        structureMat2 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        structureMat = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(6, 6));

        Imgproc.morphologyEx(fgColorMask, fgColorMask, Imgproc.MORPH_CLOSE, structureMat1);
        Imgproc.erode(fgColorMask, fgColorMask, structureMat);
        Imgproc.dilate(fgColorMask, fgColorMask, structureMat2);
        Imgproc.morphologyEx(fgColorMask, fgColorMask, Imgproc.MORPH_CLOSE, structureMat1);
        return fgColorMask;
    }

    /// <summary>
    /// Returns a mask that is 255 where the named color is absent and 0 where it is present, within
    /// targetMat. An unrecognised name uses the same bounds and conversion as blue; each case's
    /// bounds are paired with that case's own conversion order.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, string trackColor)
    {
        Mat srcMat1 = new Mat();
        // Only pixels inside targetMat are copied from the frame.
        srcMat.copyTo(srcMat1, targetMat);

        Mat resizeMat = srcMat1;
        Mat hsvMat = new Mat();
        Mat fgColorMask = new Mat();
        if (trackColor == "blue")
        {
            Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_RGB2HSV); // always convert image to HSV
            Core.inRange(hsvMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), fgColorMask); //extract each color
        }
        else if (trackColor == "orange")
        {
            Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_BGR2HSV); // always convert image to HSV
            Core.inRange(hsvMat, new Scalar(49, 115, 164), new Scalar(117, 255, 255), fgColorMask); //extract each color

        }
        else if (trackColor == "yellow")
        {
            Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_RGB2HSV); // always convert image to HSV
            Core.inRange(hsvMat, new Scalar(20, 55.78, 239), new Scalar(60, 171.89, 255), fgColorMask); //extract each color
        }
        else if (trackColor == "red")
        {
            Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(hsvMat, new Scalar(115, 98, 0), new Scalar(141, 255, 255), fgColorMask); //extract each color
        }
        else if (trackColor == "green")
        {
            Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_BGR2HSV); // always convert image to HSV
            Core.inRange(hsvMat, new Scalar(35.35, 95.62, 103.59), new Scalar(56.62, 255, 255), fgColorMask); //extract each color	
        }
        else
        {
            Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_RGB2HSV); // always convert image to HSV
            Core.inRange(hsvMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), fgColorMask); //extract each color
        }


        // Close fills small gaps, erode removes specks, the larger dilate regrows and merges what
        // survives, and the last close smooths the result.
        Mat structureMat1 = new Mat();
        Mat structureMat2 = new Mat();
        Mat structureMat = new Mat();
        structureMat1 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        structureMat2 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        structureMat = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));

        Imgproc.morphologyEx(fgColorMask, fgColorMask, Imgproc.MORPH_CLOSE, structureMat1);
        Imgproc.erode(fgColorMask, fgColorMask, structureMat);
        Imgproc.dilate(fgColorMask, fgColorMask, structureMat2);
        Imgproc.morphologyEx(fgColorMask, fgColorMask, Imgproc.MORPH_CLOSE, structureMat1);
        // Threshold 0 with inversion sends each zero pixel to 255 and each nonzero pixel to 0,
        // swapping match and non-match.
        Imgproc.threshold(fgColorMask, fgColorMask, 0, 255, Imgproc.THRESH_BINARY_INV);
        return fgColorMask;
    }

    /// <summary>
    /// Finds the outer contours of a copy of src, fills the caller's list with them and reports the
    /// index and area of the largest. With no contours, or all of zero area, both outputs are 0, so
    /// maxArea must be checked before maxIndex is used. Ties keep the earlier contour because the
    /// test is strictly greater.
    /// </summary>
    public void FindMaxContours(Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea)
    {
        double tempArea;
        double maxArea1 = 0;
        Mat hierarchy = new Mat();
        Mat dst = new Mat();
        src.copyTo(dst);
        int maxIndex1 = 0;
        Imgproc.findContours(dst, contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);
        if (contours.Count > 0)
        {
            float[] radius = new float[1];
            Point center = new Point();
            List<MatOfPoint2f> list = new List<MatOfPoint2f>();
            for (int i = 0; i < contours.Count; i++)
            {
                MatOfPoint2f mp2f = new MatOfPoint2f(contours[i].toArray());
                list.Add(mp2f);
                tempArea = Imgproc.contourArea(contours[i]);
                if (tempArea > maxArea1)
                {
                    maxArea1 = tempArea;
                    maxIndex1 = i;
                }
            }

        }
        maxArea = maxArea1;
        maxIndex = maxIndex1;
    }

    public void PlayModelAnimation()
    {
    }
    /// <summary>
    /// Reached from jdtModelAnimationContorl: tells the phone scanning is over, stops detection,
    /// hides targetPlane and schedules effects and the model. All coroutines start now, so delays
    /// count from this call: effect1 and modelCamera at 0 s, model at 1 s, effect2 at 2 s, effect4
    /// at 3 s, effect4 off at 9 s, effect2 off at 9.5 s.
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
        StartCoroutine(WaitForSetActive(effect2, true, 2));
        StartCoroutine(WaitForSetActive(effect4, true, 3));
        StartCoroutine(WaitForSetActive(effect2, false, 9.5f));
        StartCoroutine(WaitForSetActive(effect4, false, 9f));

        StartCoroutine(WaitForSetActive(modelCamera, true, 0f));
        StartCoroutine(WaitForSetActive(model, true, 1));
        print("ColorFoundedFunc !!!!!!!!!");
    }
    /// <summary>
    /// Plays a source after the given delay in seconds.
    /// </summary>
    IEnumerator WaitForPlayAS(AudioSource audioSource, float second)
    {
        yield return new WaitForSeconds(second);
        audioSource.Play();
    }
    /// <summary>
    /// Sets a GameObject's active state after a delay; several can run for the same object, and the
    /// one with the longest delay decides the final state.
    /// </summary>
    IEnumerator WaitForSetActive(GameObject go, bool act, float second)
    {
        yield return new WaitForSeconds(second);
        go.SetActive(act);
    }

    /// <summary>
    /// Change detector on base layer 0: the body runs only when the state hash differs from the
    /// last one handled, so entering yidong sets isModelShowOver once per entry rather than on
    /// every frame spent there.
    /// </summary>
    public void modelAnimationContorl()
    {
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        if (modelAniStateIndex == modelAniState.fullPathHash)
        {
            return;
        }
        if (modelAniState.IsName("yidong"))
        {
            isModelShowOver = true;;
        }
        modelAniStateIndex = modelAniState.fullPathHash;

    }


    /// <summary>
    /// Same change detector for jdtModel; entering over triggers ColorFoundedFunc.
    /// </summary>
    public void jdtModelAnimationContorl()
    {
        jdtAniState = jdtModel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        if (jdtAniStateIndex == jdtAniState.fullPathHash)
        {
            return;
        }
        if (jdtAniState.IsName("over"))
        {
            ColorFoundedFunc();
        }
        jdtAniStateIndex = jdtAniState.fullPathHash;

    }

    /// <summary>
    /// Plays a clip from audioDict on gameAS. With justPlay true it cuts off whatever is playing;
    /// with false it plays only when gameAS is idle, so CatchBall's yidong requests, made every
    /// frame an arrow key is held, do not restart the clip.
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
    /// Wires the quit dialog buttons; the loaders call it on success and on bundle failure, so the
    /// dialog works in both cases.
    /// </summary>
    public void SetBtnFunc()
    {
        quitBtn.GetComponent<Button>().onClick.AddListener(quitBtnEneter);
        cancelBtn.GetComponent<Button>().onClick.AddListener(cancelBtnEneter);

    }

    /// <summary>
    /// Leaves the lesson; also reached from Escape on the lost-camera screen, from a failed UI
    /// bundle, and by name through SendMessage from ScoreMananger.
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
    ///  unload the all resources about this lesson , and backToLevelScene. 
    /// </summary>
    /// <returns>The resources.</returns>
    IEnumerator UnloadResources()
    {
        // Unload(false) frees the bundle while keeping objects already loaded from it.
        if (resBundle != null && resBundle.assetBundle != null)
        {
            resBundle.assetBundle.Unload(false);
            yield return null;
        }
        resources = null;

        // With resources cleared, assets nothing refers to can be released; a frame passes between
        // each step.
        Resources.UnloadUnusedAssets();
        yield return null;
        // The flag is stored before LoadScene so it is already set when LevelSG starts.
        PlayerPrefs.SetString(isGameBackToLevelStr, "true");
        SceneManager.LoadScene("LevelSG");

    }


    //=================LoadAssest=================

    private void GetGameObjectFromManager()
    {
        // Picks the component whose type name is exactly GameObjMagSG; with several the last wins,
        // and with none the field loop below fails on null.
        Component[] allComponents = GetComponents<Component>();
        foreach (Component comp in allComponents)
        {
            if (comp.GetType().Name == "GameObjMagSG")
            {
                gameObjectManagerComp = comp;
            }
        }
        // Copies each public field of that component into the public field of this class with the
        // same name; the value must be assignable or SetValue throws. The two path fields are
        // copied only when non-empty, so an empty value leaves this object's own value in place.
        FieldInfo[] allFiledInfo = gameObjectManagerComp.GetType().GetFields();
        foreach (FieldInfo f in allFiledInfo)
        {
            FieldInfo[] allFiledInfo1 = this.GetType().GetFields();
            foreach (FieldInfo f1 in allFiledInfo1)
            {
                if (f.Name == f1.Name)
                {
                    if (f.Name == "ResDownLoadPath" || f.Name == "ddGuideModelPath")
                    {
                        if (f.GetValue(gameObjectManagerComp).ToString() != string.Empty)//m_ResDownLoadPath只有用资源服务器时有值
                        {
                            f1.SetValue(this, f.GetValue(gameObjectManagerComp));
                        }
                    }
                    else
                    {
                        f1.SetValue(this, f.GetValue(gameObjectManagerComp));
                    }
                }
            }
        }
        // The model loader starts first and runs up to its first yield, which in the bundle case
        // has parsed aBURLJd; the UI loader then runs alongside it.
        if (!resourceDownload)
        {
            StartCoroutine(LoadingModelFromAssetBundle());
        }
        else
        {
            StartCoroutine(LoadingModelFromResource());
        }

        //  必须等UI,model 加载完成后再开启游戏 ;

        StartCoroutine(LoadingGameUIPrefab());
    }

    /// <summary>
    /// Loads and instantiates the gameUI prefab, inactive, under the same parent as quitImg;
    /// GameControl.InitGameUI later adds ScoreMananger and activates it.
    /// </summary>
    IEnumerator LoadingGameUIPrefab()
    {

        // By this point the model loader has parsed aBURLJd, which it does before its own first
        // yield.
        yield return null;

        if (!resourceDownload)
        {
            string ResDownLoadPath = aBURLJd["GAMESG"]["GAMEUI"].ToString();
            if (abLocalDownload)
            {
                ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggameui";
            }
            // Version 1 lets a cached copy for this URL be reused instead of downloaded again.
            WWW gameuiBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);

            yield return gameuiBundle;
            // On failure it waits for the model bundle request to finish, then leaves the lesson.
            if (gameuiBundle.error != null)
            {
                Debug.Log("gameuiBundle 加载 出错  !!!!!");
                while (!resBundle.isDone) yield return null;
                quitBtnEneter();
                yield break;
            }
            if (gameuiBundle.isDone)
            {
                AssetBundleRequest modelPrebReq = gameuiBundle.assetBundle.LoadAssetAsync("gameUI", typeof(GameObject));
                yield return modelPrebReq;
                modelPreb = modelPrebReq.asset;
                gameUI = Instantiate(modelPreb) as GameObject;
                // Left inactive so the Awake of the ScoreMananger that GameControl adds later is
                // deferred until gameManager is assigned and the UI is activated.
                gameUI.SetActive(false);
                yield return null;
                modelPreb = null;
                // Reparenting keeps world values, so local position and scale are reset
                // afterwards.
                gameUI.transform.parent = quitImg.transform.parent;

                gameUI.transform.localPosition = new Vector3(0, 0, 0);
                gameUI.transform.localScale = new Vector3(1, 1, 1);
                gameuiBundle.assetBundle.Unload(false);
            }

        }
        else
        {
            // Resources path used when resourceDownload is true: SGGame/GameUI/gameUI.
            modelPreb = Resources.Load("SGGame/" + "GameUI" + "/" + "gameUI", typeof(GameObject)) as GameObject;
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
    /// Resources-folder loader: each asset comes from SGGame/24/..., with a frame wait between
    /// steps, and loadingOver is set only at the end. The model is parented to modelCamera at a
    /// fixed offset; Background and ball stay inactive.
    /// </summary>
    IEnumerator LoadingModelFromResource()
    {
        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/" + "Model" + "/" + "zq_1114", typeof(GameObject)) as GameObject;
        model = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;
        model.transform.parent = modelCamera.transform;
        model.transform.localPosition = new Vector3(0f, -0.075f, 0.8f);
        model.transform.localEulerAngles = new Vector3(0, -180, 0);
        model.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/" + "Model" + "/" + "BackGround", typeof(GameObject)) as GameObject;
        Background = Instantiate(modelPreb) as GameObject;
        Background.SetActive(false);
        yield return null;
        modelPreb = null;
        Background.transform.parent = modelCamera.transform;
        Background.transform.localPosition = new Vector3(0f, -0.075f, 0.79f);
        Background.transform.localEulerAngles = new Vector3(0, 180, 0);
        Background.transform.localScale = new Vector3(1f, 1f, 1f);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/" + "Model" + "/" + "zq_x1", typeof(GameObject)) as GameObject;
        ball = Instantiate(modelPreb) as GameObject;
        // Kept inactive as a template; CatchBall instantiates it and activates each clone.
        ball.SetActive(false);
        yield return null;
        modelPreb = null;
        ball.transform.parent = modelCamera.transform;



        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        //targetImage == targetImgTexture[0]

        resources = Resources.Load("SGGame/" + openedLessonNum + "/" + "Image" + "/" + "t1", typeof(Texture2D));
        yield return null;
        targetImgTexture[0] = resources as Texture2D;
        resources = null;
        yield return null;


        //objSprite

        resources = Resources.Load("SGGame/" + openedLessonNum + "/" + "Image" + "/" + "objImg", typeof(Sprite));
        yield return null;
        objSprite = resources as Sprite;
        resources = null;
        yield return null;

        resources = Resources.Load("SGGame/" + openedLessonNum + "/" + "Image" + "/" + "t3", typeof(Texture2D));
        yield return null;
        // Slot 2 is the alpha template read by SetTargetRect; slot 0 is the image shown on
        // targetPlane.
        targetImgTexture[2] = resources as Texture2D;
        resources = null;
        yield return null;


        resources = Resources.Load("SGGame/" + openedLessonNum + "/" + "Audio" + "/" + "zhichulai", typeof(AudioClip));
        yield return null;
        AudioClip audio1 = resources as AudioClip;
        resources = null;
       
        
        
        yield return null;
        // Clips are stored under their asset names; Update, GameAudioPlay and GameControl look up
        // try, yidong, daojuchufa and greatending, and a name already in the dictionary makes Add
        // throw.
        audioDict.Add(audio1.name, audio1);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/" + "Audio" + "/" + "greatending", typeof(AudioClip));
        yield return null;
        AudioClip audio3 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio3.name, audio3);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/" + "Audio" + "/" + "yidong", typeof(AudioClip));
        yield return null;
        AudioClip audio5 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio5.name, audio5);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/" + "Audio" + "/" + "daojuchufa", typeof(AudioClip));
        yield return null;
        AudioClip daojuchufa = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(daojuchufa.name, daojuchufa);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/" + "Audio" + "/" + "bgm", typeof(AudioClip));
        yield return null;
        AudioClip audio6 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio6.name, audio6);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/" + "Audio" + "/" + "try", typeof(AudioClip));
        yield return null;
        AudioClip audio7 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio7.name, audio7);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/" + "Audio" + "/" + "shibai", typeof(AudioClip));
        yield return null;
        AudioClip audio8 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio8.name, audio8);



        // bgm and the zhichulai clip are preassigned; Update later replaces gameAS's clip with
        // try.
        bgmAS.clip = audioDict[audio6.name];
        gameAS.clip = audioDict[audio1.name];

        SetBtnFunc();

        // Opens the gate in Update; frame processing and animation checks begin on the next frame.
        loadingOver = true;
        targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];
        loadingImg.SetActive(false);

    }

    /// <summary>
    /// Asset bundle loader producing the same objects as the Resources loader. aBURLJd comes from
    /// PlayerPrefs when no manager supplied one, and the URL is read as GAMESG then AB24.
    /// </summary>
    IEnumerator LoadingModelFromAssetBundle()
    {
        if (aBURLJd == null)
        {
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
        // On failure the buttons are wired and the loading screen hidden, but loadingOver stays
        // false, so Update handles only keys and Escape remains the way out.
        if (resBundle.error != null)
        {
            Debug.Log("ab 加载 出错  !!!!!   " + resBundle.error);
            SetBtnFunc();
            loadingImg.SetActive(false);
            yield break;
        }

        if (resBundle.isDone)
        {
            //model
            AssetBundleRequest modelPrebReq = null;
            // Asset names match the Resources loader; only the order of the clip loads differs.
            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("zq_1114", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            model = Instantiate(modelPreb) as GameObject;
            yield return null;
            modelPreb = null;
            model.transform.parent = modelCamera.transform;
            model.transform.localPosition = new Vector3(0f, -0.075f, 0.8f);
            model.transform.localEulerAngles = new Vector3(0, -180, 0);
            model.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

            //bg
            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("BackGround", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            Background = Instantiate(modelPreb) as GameObject;
            Background.SetActive(false);
            yield return null;
            modelPreb = null;
            Background.transform.parent = modelCamera.transform;
            Background.transform.localPosition = new Vector3(0f, -0.075f, 0.79f);
            Background.transform.localEulerAngles = new Vector3(0, 180, 0);
            Background.transform.localScale = new Vector3(1f, 1f, 1f);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("zq_x1", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            ball = Instantiate(modelPreb) as GameObject;
            ball.SetActive(false);
            yield return null;
            modelPreb = null;
            ball.transform.parent = modelCamera.transform;

            modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

            // image

            //targetImage == targetImgTexture[0]
            resources = resBundle.assetBundle.LoadAsset("t1", typeof(Texture2D));
            yield return null;
            targetImgTexture[0] = resources as Texture2D;
            resources = null;
            yield return null;


            //objSprite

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

            //audio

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
            // Unload(false) frees the bundle while keeping the loaded model, textures and clips.
            resBundle.assetBundle.Unload(false);
            print("AB loadingOver");
        }
    }


    /// <summary>
    /// Starts gameplay: places the model at its play position, attaches CatchBall to it and
    /// GameControl to this object, and shows the background. GameControl.Start then copies model,
    /// gameUI and the other shared fields from this manager.
    /// </summary>
    public void AddComponentToModel()
    {
        model.transform.localPosition = new Vector3(0, 0.05f, 0.8f);
        model.transform.localScale = new Vector3(1, 1, 1);
        model.AddComponent<CatchBall>();

        gameObject.AddComponent<GameControl>();

        Background.SetActive(true);
    }



    // Control the model.
    public class CatchBall : MonoBehaviour
    {
        private float timer;

        /// <summary>
        /// Arrow keys move the model within -0.15 to 0.15 on local x. The loader turned it 180
        /// degrees about y, so a positive Translate along its own x lowers localPosition.x, which
        /// is why LeftArrow checks the lower bound. At 1/6 unit per second, crossing the 0.3 range
        /// takes 1.8 s.
        /// </summary>
        void Update()
        {
            // Input stops once GameControl marks the round over.
            if (GameControl.gameControl.isGameOver)
            {
                return;
            }
            if (Input.GetKey(KeyCode.LeftArrow))
            {
                if (transform.localPosition.x > -0.15f)
                {
                    transform.Translate(Time.deltaTime / 6, 0, 0);
                    transform.localScale = new Vector3(1, 1, 1);
                    gameObject.GetComponent<Animator>().SetTrigger("left");
                    SGGameManager24.Instance.GameAudioPlay("yidong", false);

                }
            }
            if (Input.GetKey(KeyCode.RightArrow))
            {
                if (transform.localPosition.x < 0.15f)
                {
                    transform.Translate(-Time.deltaTime / 6, 0, 0);
                    // Negative x scale mirrors the model to face the other way while reusing the
                    // left trigger.
                    transform.localScale = new Vector3(-1, 1, 1);
                    gameObject.GetComponent<Animator>().SetTrigger("left");

                    SGGameManager24.Instance.GameAudioPlay("yidong", false);
                }
            }
        }

        /// <summary>
        /// Spawns a ball clone about every 1.5 s of fixed time; inside FixedUpdate, Time.deltaTime
        /// is the fixed step. Spawning also stops when the round is over.
        /// </summary>
        void FixedUpdate()
        {
            if (GameControl.gameControl.isGameOver)
            {
                return;
            }
            timer += Time.deltaTime;
            if (timer > 1.5f)
            {
                GameObject ball = Instantiate<GameObject>(SGGameManager24.Instance.ball);
                ball.transform.SetParent(transform.parent);
                ball.SetActive(true);
                // The clone shares modelCamera as parent with the model, so their positions
                // compare in the same local space; it starts at y -0.21 with a random x between
                // -0.2 and 0.2.
                ball.transform.localPosition = new Vector3(UnityEngine.Random.Range(-0.2f, 0.2f), -0.21f, 0.8f);
                ball.AddComponent<BallMove>();
                timer = 0;
            }
        }
    }

    /// <summary>
    /// Moves one ball clone upward with a sideways drift until it is caught near the model or
    /// passes the top.
    /// </summary>
    public class BallMove : MonoBehaviour
    {
        private float speed;
        private bool stop;
        // Use this for initialization
        void Start()
        {
            // Sideways speed is the spawn x, so balls drift away from the center; values within
            // 0.05 of center are scaled by 2.5, e.g. x 0.02 gives 0.05 while x 0.15 stays 0.15.
            speed = transform.localPosition.x;
            if (speed < 0.05f && speed > -0.05f)
            {
                speed *= 2.5f;
            }

        }

        void FixedUpdate()
        {
            // When the round ends each ball destroys itself on its next fixed step.
            if (GameControl.gameControl.isGameOver)
            {
                Destroy(gameObject);
                return;
            }
            if (!stop)
            {

                // Per second it rises 0.2 and moves speed/4 sideways, so from y -0.21 it reaches
                // the catch height 0.04 after 1.25 s and the limit 0.124 after about 1.67 s.
                transform.Translate(Time.deltaTime * speed/4f , Time.deltaTime / 5, 0);
            }
            // Catch test: above y 0.04 and within 0.05 of the model's local position. A catch adds
            // one point, plays daojuchufa over any other clip, triggers jieqiu on the model and
            // sends the ball back down; stop keeps it from counting twice.
            if (!stop && transform.localPosition.y > 0.04f && Vector3.Distance(transform.localPosition, SGGameManager24.Instance.model.transform.localPosition) < 0.05f)
            {
                stop = true;

                SGGameManager24.Instance.model.GetComponent<Animator>().SetTrigger("jieqiu");
                ScoreMananger.Instance.addPoint();
                SGGameManager24.Instance.GameAudioPlay("daojuchufa", true);
                print("jie qiu ...............");
                StartCoroutine(moveOut());

            }
            // A ball rising past 0.124 uncaught plays jieqiu on its own animator and is destroyed
            // 0.75 s later, with no change to the score.
            if (transform.localPosition.y > 0.124f && !stop)
            {
                stop = true;
                gameObject.GetComponent<Animator>().SetTrigger("jieqiu");
                Destroy(gameObject, 0.75f);
            }

        }
        /// <summary>
        /// Reverses the vertical motion each fixed step until the ball is back at spawn height,
        /// then destroys it.
        /// </summary>
        IEnumerator moveOut()
        {
            while (transform.localPosition.y > -0.21f)
            {
                yield return new WaitForFixedUpdate();
                transform.Translate(Time.deltaTime * speed/4f, -Time.deltaTime / 5, 0);
            }
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Score and timer for one round, added to gameUI by GameControl; its public GameObject fields
    /// are filled by matching child names, and it talks to the game object through SendMessage.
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
        /// Runs when gameUI is activated, after GameControl has set gameManager, which SetValue
        /// reads.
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
        /// Runs on each activation, after Awake the first time: clears the score display and starts
        /// the countdown.
        /// </summary>
        void OnEnable()
        {
            point = 0;
            pointText.GetComponent<Text>().text = point.ToString();
            scoreText.GetComponent<Text>().text = point.ToString();
            StartGame();
        }

        /// <summary>
        /// The slider runs from 60 down to 0, and winImg stays hidden while the round runs.
        /// </summary>
        public void StartGame()
        {
            timeSlider.GetComponent<Slider>().minValue = 0;
            timeSlider.GetComponent<Slider>().maxValue = 60;
            timeSlider.GetComponent<Slider>().value = 60;
            winImg.SetActive(false);
            StartCoroutine(CountDownTime());
        }
        /// <summary>
        /// Takes 0.1 off the slider per wait of at least 0.1 s, so a round lasts at least 60 s; the
        /// slider clamps at its minimum 0, which ends the loop. While isGameStart is false the time
        /// is held.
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
            // Above 19 points, i.e. 20 or more, GreatEnding runs and the result screen waits 5 s.
            if (point > 19)
            {
                greatEnding = true;
            }
            if (greatEnding)
            {
                // SendMessage reaches GreatEnding on GameControl, which shares gameManager's
                // GameObject.
                gameManager.SendMessage("GreatEnding");
                yield return new WaitForSeconds(5f);
            }
            GameOver();
        }

        /// <summary>
        /// Marks the round over through GameControl, shows the result screen and reveals stars.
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
        /// Keeps the score from going below zero.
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
        /// Star bands: 0 points gives 0 stars, 1 to 8 gives 1, 9 to 13 gives 2, 14 to 18 gives 3,
        /// 19 to 23 gives 4, 24 or more gives 5; e.g. 20 points earns 4 stars together with the
        /// great ending.
        /// </summary>
        public void showStar()
        {
            print("point: " + point);
            if (point == 0)
            {
                StartCoroutine(SetStar(0));
            }
            else if (point > 0 && point < 9)
            {
                StartCoroutine(SetStar(1));
            }
            else if (point >= 9 && point < 14)
            {
                StartCoroutine(SetStar(2));
            }
            else if (point >= 14 && point < 19)
            {
                StartCoroutine(SetStar(3));
            }
            else if (point >= 19 && point < 24)
            {
                StartCoroutine(SetStar(4));
            }
            else
            {
                StartCoroutine(SetStar(5));
            }
        }
        /// <summary>
        /// Reloads the current scene, so the lesson restarts from loading.
        /// </summary>
        void AgainBtnEnter()
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// Reaches SGGameManager24.quitBtnEneter on the manager's GameObject.
        /// </summary>
        void QuitBtnEnter()
        {
            gameManager.SendMessage("quitBtnEneter");
        }
        /// <summary>
        /// Hides every star child, then reveals the first level children one per second, so score
        /// needs at least level children; afterwards win_again is selected for key navigation.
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

        /// <summary>
        /// For each Transform in the hierarchy, root and inactive children included, assigns its
        /// GameObject to any public GameObject field whose name equals the object's name or that
        /// name plus (Clone); later matches overwrite earlier ones. The sprites then come from the
        /// manager, so a loader must have set objSprite.
        /// </summary>
        private void SetValue()
        {
            Transform[] allTrans = gameObject.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < allTrans.Length; i++)
            {
                FieldInfo[] allFieldInfos = this.GetType().GetFields();
                foreach (FieldInfo f in allFieldInfos)
                {
                    if (f.FieldType == allTrans[i].gameObject.GetType())
                    {
                        if (allTrans[i].name == f.Name || allTrans[i].name == (f.Name + "(Clone)"))
                        {
                            f.SetValue(this, allTrans[i].gameObject);
                        }
                    }
                }
            }

            objSprite = gameManager.GetComponent<SGGameManager24>().objSprite;

            objectImg.GetComponent<Image>().sprite = objSprite;
            objImg.GetComponent<Image>().sprite = objSprite;

            // quitImg comes from GameControl, which copied it from SGGameManager24.
            quitImg = gameManager.GetComponent<GameControl>().quitImg;
        }
    }

    /// <summary>
    /// Round controller added to the manager's GameObject at game start; it receives GreatEnding
    /// and GameOver by SendMessage and exposes isGameOver through the static gameControl, which
    /// CatchBall and BallMove read every step.
    /// </summary>
    public class GameControl : MonoBehaviour
    {
        public static GameControl gameControl;
        public Mat rgbaMat;

        // opencv camera find target face. 
        private CascadeClassifier cascade;
        private MatOfRect faces;
        private Rect[] faceRects;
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
        // Change model position
        Vector3 modelPos;
        private AnimatorStateInfo gameAniState;
        private int tempAniStateInt;

        private float rgTime;
        Component SGGameManager;
        private Point center = new Point(0.5, 0.5);


        private bool inited;
        private bool isModelMoving;
        public bool isGameOver;

        private int tempDirect;

        // Use this for initialization
        void Start()
        {

            gameControl = this;
            // Fills model, gameUI, quitImg, audioDict, gameAS and the other same-named public
            // fields from the manager; reference values such as audioDict point at the same
            // objects the manager holds.
            GetGameObjectFromManager();
            Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
            rgbaMat = new Mat();
            rgTime = 0;
            StartCoroutine(InitGameUI());

        }

        // Update is called once per frame
        void Update()
        {

            if (!inited)
            {

                return;
            }

        }




        /// <summary>
        /// Ends play with the great ending: isGameOver stops input, spawning and balls, the model
        /// is moved and given the shengli trigger, and the greatending clip plays.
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
        /// Called after the great ending's 5 s wait or directly when time runs out; hides the quit
        /// dialog and the model.
        /// </summary>
        void GameOver()
        {
            isGameOver = true;
            print("GameOver!!!!!!!!");
            quitImg.SetActive(false);
            model.SetActive(false);
        }


        /// <summary>
        /// Adds ScoreMananger to the still-inactive gameUI and sets gameManager before activating
        /// it, so ScoreMananger's Awake and OnEnable run with gameManager already set; gameUI must
        /// be loaded by then.
        /// </summary>
        IEnumerator InitGameUI()
        {
            yield return null;
            scoreMananger = gameUI.AddComponent<ScoreMananger>();
            scoreMananger.gameManager = gameObject;
            gameUI.SetActive(true);
        }

        /// <summary>
        /// Same hash change detector as in SGGameManager24, on the model's base layer.
        /// </summary>
        void AniamtorCheck()
        {
            //if not using layer , then index = 0; otherwise , index = 1;
            gameAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
            if (tempAniStateInt == gameAniState.fullPathHash)
            {
                return;
            }
            if (gameAniState.IsName("chenggong"))
            {
            }
            tempAniStateInt = gameAniState.fullPathHash;
        }

        /// <summary>
        /// Returns a delay that mixes random values in [0, 1.5) with a fixed 4: any returned value
        /// of 1.2 or more is followed by 4. From 4 a value is drawn, and if it is 1.2 or more 4 is
        /// returned again, otherwise a second draw is returned. E.g. 0 leads to a draw of 1.3, then
        /// 4, then a draw of 0.7 replaced by a second draw such as 0.4.
        /// </summary>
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
        /// Finds the manager as any component whose type name contains SGGameManager, the last
        /// match winning, then copies same-named public fields the way SGGameManager24 copies from
        /// GameObjMagSG.
        /// </summary>
        private void GetGameObjectFromManager()
        {
            Component[] allComponents = GetComponents<Component>();
            foreach (Component comp in allComponents)
            {
                if (comp.GetType().Name.Contains("SGGameManager"))
                {
                    SGGameManager = comp;
                }
            }
            FieldInfo[] allFiledInfo = SGGameManager.GetType().GetFields();
            foreach (FieldInfo f in allFiledInfo)
            {
                FieldInfo[] allFiledInfo1 = this.GetType().GetFields();
                foreach (FieldInfo f1 in allFiledInfo1)
                {
                    if (f.Name == f1.Name)
                    {
                        if (f.Name == "ResDownLoadPath" || f.Name == "ddGuideModelPath")
                        {
                            if (f.GetValue(SGGameManager).ToString() != string.Empty)//m_ResDownLoadPath只有用资源服务器时有值
                            {
                                f1.SetValue(this, f.GetValue(SGGameManager));
                            }
                        }
                        else
                        {
                            f1.SetValue(this, f.GetValue(SGGameManager));
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// TCP server for one phone client streaming camera images. Accept runs on a socket callback
    /// thread and only fills the client slot and a flag; Update on the main thread drains the
    /// socket into que, cuts it into framed messages, loads images into texture and reacts to text
    /// commands. Losing the client returns to broadcasting and accepting.
    /// </summary>
    public class ServerForCamera : MonoBehaviour
    {
        private Socket serverSocket;
        private Socket serverRevSocket;

        /// <summary>
        /// One slot only, key 0; it must be emptied before Accept adds the next client.
        /// </summary>
        private Dictionary<int, Socket> clients = new Dictionary<int, Socket>();

        public int maxSize = 1024;
        /// <summary>
        /// TCP port the server listens on, on the interfaces given by host.
        /// </summary>
        public int myProt = 8885;
        public string host = "0.0.0.0";
        private byte[] result;
        private int nclientId;
        private bool needSend;
        public GameObject serverBroadcast;
        public List<byte> que = new List<byte>();

        public GameObject targetPlane;
        public GameObject GameManager;
        public float ctime;
        public float sendingInterval;
        public RawImage rimg;

        public bool needShowShutterBtn;
        public bool realTimeSending;
        public InputField inputSendingInterval;
        private Texture2D newTexture;
        /// <summary>
        /// No-image counter: reset to -200 by each image and on disconnect, raised once per frame
        /// that ends without a message while images are expected, and the client is dropped above
        /// 100, i.e. after 301 such frames, about 5 s at 60 fps.
        /// </summary>
        private int time1 = -200;
        private bool _init;

        /// <summary>
        /// Set by Update once an accepted client has been greeted and cleared whenever the socket
        /// is closed; SGGameManager24 reads it to choose the phone frame.
        /// </summary>
        public bool clientConnected;
        public Texture2D texture;
        private bool firstClientConnected;
        private bool clientLost;
        private bool getTexture;
        private int checkingTime;

        /// <summary>
        /// Creates the broadcast child, whose SvrBroadcast starts sending when it becomes active,
        /// and finds targetPlane by name for SendTargetImg.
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
        /// Starts listening: the 1x1 texture is a placeholder that LoadImage resizes, the receive
        /// buffer holds maxSize bytes, and up to 10 pending connections are queued.
        /// </summary>
        public void initServer()
        {
            serverBroadcast.SetActive(true);
            texture = new Texture2D(1, 1);
            result = new byte[maxSize];
            IPAddress address = IPAddress.Parse(host);
            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            serverSocket.Bind(new IPEndPoint(address, myProt));
            serverSocket.Listen(10);
            serverSocket.BeginAccept(new AsyncCallback(Accept), serverSocket);
            Debug.Log(string.Format("启动监听{0}成功", serverSocket.LocalEndPoint.ToString()));
        }

        void Update()
        {
            // The flag is set on the accept thread; the greeting goes out here on the main thread.
            if (firstClientConnected)
            {

                firstClientConnected = false;
                sendAllClient(Encoding.Default.GetBytes("ServerAccept"), 1);
                clientConnected = true;
            }
            if (clientConnected)
            {


                checkingTime++;


                // Moves all bytes already available into que, then handles messages until none is
                // complete.
                tryRecv();
                while (true)
                {
                    Msg msgg = tryGetMsg();
                    if (msgg == null)
                    {
                        // The counter runs only while images are expected and the client has not
                        // been marked lost.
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

                    // Type 0 carries an encoded image, loaded into texture and resetting the
                    // no-image counter; type 1 carries a text command.
                    if (msgg.types == 0)
                    {
                        time1 = -200;
                        texture.LoadImage(msgg.data);

                    }
                    else if (msgg.types == 1)
                    {
                        // Commands are decoded with Encoding.Default and matched exactly, case
                        // included.
                        string str = Encoding.Default.GetString(msgg.data);
                        print(Encoding.Default.GetString(msgg.data));
                        switch (str)
                        {
                            // Acted on only while broadcasting is active, so a repeated
                            // ClientReady is ignored: stops broadcasting, answers ServerReady,
                            // asks for images and sends the shutter button setting.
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
                            // The phone asks for the template and receives the targetPlane texture
                            // as PNG, framed as type 0.
                            case "GetTempletImg":
                                print("SendTargetImg!!!!");
                                SendTargetImg();
                                break;
                            // The phone closed cleanly: free the slot, broadcast again and wait
                            // for a new connection.
                            case "clientClosed":
                                print("clientClosed!!!!");
                                serverRevSocket.Close();
                                clients.Remove(0);
                                clientConnected = false;
                                serverBroadcast.SetActive(true);
                                ServerReAccept();
                                break;
                            // The phone paused: CloseSocket drops it and returns to accepting, and
                            // clientLost stops the no-image count.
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

            if (_init)
            {

            }
        }

        /// <summary>
        /// Sends targetPlane's main texture as PNG; EncodeToPNG needs a readable Texture2D.
        /// </summary>
        public void SendTargetImg()
        {

            Texture2D tex = targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
            print(tex.format);
            sendAllClient(tex.EncodeToPNG(), 0);
        }

        /// <summary>
        /// getTexture turns on the no-image counter in Update; the command asks the phone to start
        /// sending images.
        /// </summary>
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
        /// Called by ColorFoundedFunc; stops the no-image counter and tells the phone scanning is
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
        /// 异步 接收回调函数
        /// </summary>
        /// <param name="iar"></param>
        private void Accept(IAsyncResult iar)
        {
            // Runs on a socket callback thread; a closed listener makes EndAccept throw
            // ObjectDisposedException, which ends the accept chain quietly.
            Socket server = (Socket)iar.AsyncState;
            //异步 接收 会话请求，返回负责当前与客户端会话的socket
            Socket client;
            try { client = server.EndAccept(iar); } catch (ObjectDisposedException) { return; }
            if (client != null)
            {
                // Adding under key 0 needs the slot to be empty; CloseSocket and the clientClosed
                // command remove it before ServerReAccept.
                lock (clients)
                {
                    clients.Add(0, client);
                }
                Debug.Log("a new client is come.");
                firstClientConnected = true;
                serverRevSocket = clients[0];
            }
        }
        /// <summary>
        /// Starts one more asynchronous accept; Accept handles a single connection and does not
        /// start another by itself.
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
        /// Reads while the socket reports available bytes, up to maxSize at a time, appending to
        /// que; a receive error marks the client lost and closes the socket.
        /// </summary>
        private void tryRecv()
        {
            while (serverRevSocket.Available > 0)
            {
                try
                {
                    int len = serverRevSocket.Receive(result);
                    for (int i = 0; i < len; i++)
                    {
                        que.Add(result[i]);
                    }
                }
                catch (Exception e)
                {
                    //客户端 网络终端/崩溃，
                    Debug.LogException(e);
                    clientLost = true;
                    time1 = -200;
                    CloseSocket();
                    break;
                }
            }
        }

        /// <summary>
        /// Frame layout: 4-byte length, 4-byte type, then the payload, both ints in machine byte
        /// order via BitConverter. Nothing is parsed until que holds more than 8 bytes. Example:
        /// length 11 and type 1 followed by an 11-byte payload such as ClientReady need 19 bytes;
        /// with 19 or more the message is returned and those 19 removed, with fewer que waits for
        /// the next frame.
        /// </summary>
        public Msg tryGetMsg()
        {
            if (que.Count > 8)
            {
                //前4位转 Int 消息长度（字节数）
                byte[] bs = que.GetRange(0, 4).ToArray();
                int bytesLen = BitConverter.ToInt32(bs, 0);
                // Lengths below 0 or above 16 * 1024 * 1024 = 16,777,216 bytes drop the
                // connection.
                if (bytesLen < 0 || bytesLen > 16 * 1024 * 1024)
                {
                    Debug.Log("invalid message length: " + bytesLen);
                    CloseSocket();
                    return null;
                }
                //后4位转int 消息类型
                byte[] bs1 = que.GetRange(4, 4).ToArray();
                int bytesType = BitConverter.ToInt32(bs1, 0);
                //看是否 足够一个消息长度资料

                if (que.Count >= 8 + bytesLen)
                {
                    Msg msg = new Msg();
                    msg.len = bytesLen;
                    msg.types = bytesType;
                    msg.data = que.GetRange(8, bytesLen).ToArray();
                    que.RemoveRange(0, 8 + bytesLen);
                    return msg;
                }

            }
            return null;
        }

        /// <summary>
        /// The string form encodes text as ASCII; both forms loop over a copy of clients, because
        /// sendMsg can close the socket and remove the entry during the loop.
        /// </summary>
        public void sendAllClient(string msg, int bytesType)
        {
            foreach (KeyValuePair<int, Socket> item in new Dictionary<int, Socket>(clients))
            {
                sendMsg(item.Key, Encoding.ASCII.GetBytes(msg), bytesType);
            }
        }

        public void sendAllClient(byte[] msg, int bytesType)
        {
            foreach (KeyValuePair<int, Socket> item in new Dictionary<int, Socket>(clients))
            {
                sendMsg(item.Key, msg, bytesType);
            }
        }

        /// <summary>
        /// 内部管理的函数，即  消亡的链接 在管理清单中 筛选清除
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="bs"></param>
        /// <param name="bytesType"></param>
        private void sendMsg(int cid, byte[] bs, int bytesType)
        {

            // Writes the layout tryGetMsg reads, as three Sends: length, type, payload. A failed
            // send closes the socket only when it reports itself disconnected.
            Socket myClientSocket = clients[cid];
            print("myClientSocket.Connected:  " + myClientSocket.Connected + " ,  Available: " + myClientSocket.Available);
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
                    //client 退出/error
                    CloseSocket();
                    time1 = -200;
                }
            }
        }

        /// <summary>
        /// 内部管理的函数，即  服务器端Socket主动中断，将其清单中删除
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
        /// Drops the current client and returns to discovery: shut down and close the socket, free
        /// slot 0, clear clientConnected, reactivate broadcasting, start a new accept, and discard
        /// buffered bytes so a partial frame is not read as the next client's header. Returns at
        /// once while no client has been accepted yet.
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
            // Reactivating the broadcast child runs SvrBroadcast.OnEnable again, restarting the
            // announcements.
            serverBroadcast.SetActive(true);
            ServerReAccept();
            if (que.Count != 0)
            {
                que.Clear();
            }
        }

        /// <summary>
        /// Going to the background drops the client; on resume, a client accepted during the pause
        /// but not yet greeted by Update is dropped too, and accepting starts again.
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
        /// Closing the listener ends any pending accept through ObjectDisposedException in Accept;
        /// the client socket is shut down and closed with errors ignored.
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
    /// One decoded frame from que: payload length, type (0 image, 1 text, as handled in Update) and
    /// payload bytes.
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
    /// Announces this device's address on the local network over UDP so the phone can find the
    /// server; repeats are sent from a background thread while startBroadcast is true.
    /// </summary>
    public class SvrBroadcast : MonoBehaviour
    {

        /// <summary>
        /// Static, so these are shared by every SvrBroadcast instance.
        /// </summary>
        static Socket sock;
        static IPEndPoint iep1;
        static byte[] data;
        Thread thread1;
        Socket serverSocket;
        bool startBroadcast;
        public string host = "0.0.0.0";

        void OnEnable()
        {

            sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp); // create a socket
            iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);// define the host to broadcast
            string hostName = Dns.GetHostName(); // get local name
            IPAddress[] localIPs = Dns.GetHostAddresses(hostName);
            string broadcastMsg = string.Empty;
            // Uses the first non-loopback IPv4 address; with none found it returns without sending
            // or starting the thread.
            for (int i = 0; i < localIPs.Length; i++)
            {
                if (localIPs[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(localIPs[i]))
                {
                    print(localIPs[i].ToString());
                    broadcastMsg = localIPs[i].ToString();
                    break;
                }
            }

            if (broadcastMsg == string.Empty)
            {
                return;
            }
            string phoneModel = SystemInfo.deviceModel;
            // Payload is the address, the marker *DeviceName:* and SystemInfo.deviceModel.
            data = Encoding.Default.GetBytes(broadcastMsg + "*DeviceName:*" + phoneModel);// data will be sent to the host
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

            // One send right away; the thread repeats it afterwards.
            sock.SendTo(data, iep1); // send the info
            startBroadcast = true;
            thread1 = new Thread(BroadcastMessage);
            thread1.Start();
        }

        /// <summary>
        /// Sends once every 2 s while startBroadcast is true.
        /// </summary>
        void BroadcastMessage()
        {

            while (startBroadcast)
            {
                sock.SendTo(data, iep1); // send the info
                Thread.Sleep(2000);
                print("send!!!!!!");
            }
        }


        /// <summary>
        /// Reached by SendMessage from ServerForCamera on ClientReady: clears the loop flag and
        /// closes the socket.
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
        /// Runs when ServerForCamera deactivates the child; aborts a still-running send thread and
        /// closes the socket.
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
