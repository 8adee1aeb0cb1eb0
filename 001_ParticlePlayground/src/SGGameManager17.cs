/*
 * Runs one level of a camera-based craft game. It loads the level's models, textures and sounds,
 * takes frames from a local webcam component or from a phone streaming over TCP, and looks for red
 * inside a masked template region. Red held for just over 0.2 s drives a progress animator, and
 * that animator's "over" state starts the reveal. The revealed model's "yidong" state then starts
 * a 60-second mini-game: the Up arrow lifts the model, scrolling fruit scores 1 to 3 points, and a
 * fall costs five. The nested components share state through the static Instance, gameControl and
 * ScoreMananger.Instance fields.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System;
using System.Linq;
using System.Reflection;
using OpenCVForUnity;
using OpenCVForUnitySample;
using LitJson;

using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Net.NetworkInformation;

/// <summary>
/// Lives on the same GameObject as a GameObjMagSG component and copies that component's matching
/// public fields in Start. GameControl is later added beside it and copies fields from this class
/// the same way.
/// </summary>
public class SGGameManager17 : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the nested components can reach the manager from their Start and Update; a
    /// second instance would replace it.
    /// </summary>
    public static SGGameManager17 Instance;

    /// <summary>
    /// Added in Start only on the local webcam path; it stays null on the phone path, so Update
    /// checks it before reading rgbaMat.
    /// </summary>
    public WebCamTextureToMatSample quadQTMat;
    /// <summary>
    /// Per-frame working image shared by both camera paths; it is overwritten each frame and
    /// mirrored in place before any analysis.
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
    public GameObject lose5;
    public GameObject fruit;

    /// <summary>
    /// Start replaces this with a fresh four-slot array before the manager copy, so a same-named
    /// field on the manager would win.
    /// </summary>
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
    /// Keyed by each AudioClip's own asset name, such as "try" or "shibai". Looking up a name that
    /// was never loaded throws KeyNotFoundException, and loading two clips with the same name
    /// throws on Add.
    /// </summary>
    public Dictionary<string, AudioClip> audioDict;
    public Material faceMaterial;

    /// <summary>
    /// Index i holds the fruit texture worth i+1 points. ParrotCtrl identifies fruit by these
    /// textures' names and then shows numTexture[i] for the same fruit.
    /// </summary>
    public Texture[] fruitTexture = new Texture[3];
    public Texture[] numTexture = new Texture[3];

    public List<GameObject> Num_List = new List<GameObject>();

    /// <summary>
    /// The loaders fill only slots 0 and 2. Slot 0 is shown on targetPlane and sent to the phone;
    /// slot 2's alpha channel becomes the detection mask.
    /// </summary>
    public Texture2D[] targetImgTexture;
    public Texture2D[] huaTexture;

    /// <summary>
    /// Bundle URL table, indexed under GAMESG. It is parsed from PlayerPrefs only when neither the
    /// manager copy nor the inspector supplied it.
    /// </summary>
    public JsonData aBURLJd;
    /// <summary>
    /// When set, bundles are read from the project's local ABs folder instead of from the URLs in
    /// aBURLJd.
    /// </summary>
    public bool abLocalDownload;
    /// <summary>
    /// True selects Resources loading and false selects asset bundle loading, for both the models
    /// and the game UI.
    /// </summary>
    public bool resourceDownload;

    public AudioSource gameAS;

    public Sprite objSprite;
    public Material hua1Material;
    public Material hua2Material;

    /// <summary>
    /// PlayerPrefs keys. ABJdOfStr holds the URL JSON, IsMelritraCameraFound must equal "true" for
    /// the webcam path, and IsGameBackToLevel is set to "true" before returning to the level scene.
    /// </summary>
    private string ABJdOfStrStr = "ABJdOfStr";
    private string openedLessonNumStr = "OpenedLessonNum";
    private string MelriTraCameraCheckStr = "IsMelritraCameraFound";
    private string isGameBackToLevelStr = "IsGameBackToLevel";

    /// <summary>
    /// Created only when the webcam path is not taken; Update reads its texture and clientConnected
    /// flag every frame.
    /// </summary>
    public ServerForCamera camServer;
    public GameObject serverForCameraObj;
    public GameObject broadCastObj;
    public bool openCamServer;

    /// <summary>
    /// Level bundle request, kept so that UnloadResources and the UI loader's error path can reach
    /// it.
    /// </summary>
    private WWW resBundle;
    private UnityEngine.Object resources;
    private UnityEngine.Object modelPreb;

    /// <summary>
    /// Fixed at 17 in Start. It builds both the Resources paths and the bundle key "AB" + 17.
    /// </summary>
    private int openedLessonNum ;
    private int openedLevelNum ;
    /// <summary>
    /// Last seen animator state hashes. The control methods act only when the current fullPathHash
    /// differs, so each entry into a state is handled once.
    /// </summary>
    private int modelAniStateIndex = 1;
    private int jdtAniStateIndex = 1;
    private Component gameObjectManagerComp;
    private Texture2D texture;
    private Texture2D previewTexture;
    private Color32[] colors;
    
    private Mat targetMat;
    /// <summary>
    /// Set by ColorFoundedFunc; from then on Update skips the whole detection block.
    /// </summary>
    private bool foundedTagetColor;
    /// <summary>
    /// Set at the end of a successful load. Until then Update only handles keys.
    /// </summary>
    private bool loadingOver;
    /// <summary>
    /// Latches the one-time game start in Update.
    /// </summary>
    private bool setGameControl;
    /// <summary>
    /// Set when the revealed model enters its "yidong" state and never cleared.
    /// </summary>
    private bool isModelShowOver;

    private CascadeClassifier cascade;

    private MatOfRect faces;
    private OpenCVForUnity.Rect[] faceRects;

    private float faceFoundTime;
    private AnimatorStateInfo modelAniState;
    private AnimatorStateInfo jdtAniState;
    /// <summary>
    /// Detection accumulator in seconds. It grows while red is seen, shrinks at double speed
    /// without it, and is floored at zero.
    /// </summary>
    private float foundedTime;
    
    /// <summary>
    /// Awake runs before any Start, so Instance is ready when other components start; the screen is
    /// also kept awake for camera play.
    /// </summary>
    void Awake()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // These arrays are allocated before GetGameObjectFromManager copies fields, so manager
        // values with the same names replace them. The loaders then write into whichever arrays
        // are in place.
        materialArray = new Material[4];
        targetImgTexture = new Texture2D[10];
        huaTexture = new Texture2D[4];
        audioDict = new Dictionary<string, AudioClip>();

        openedLessonNum = 17;
        // Must run before the next line: modelCamera may come from the manager copy. The loading
        // coroutines started inside this call also use modelCamera, bgmAS and other copied
        // references in their first synchronous steps.
        GetGameObjectFromManager();

        gameAS = modelCamera.GetComponent<AudioSource>();

        rgbMat = new Mat();

        // The phone path is taken unless a webcam exists and the stored flag is exactly "true".
        // Update uses the same test to pick its frame source, so the two tests must change
        // together.
        if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(MelriTraCameraCheckStr) != "true")
        {
            initServerCamera();
            print("camera not found !!!");
        }
        else
        {
            // The webcam component lives on Quad and exposes its latest frame as rgbaMat.
            quadQTMat = Quad.AddComponent<WebCamTextureToMatSample>();
            print("camera found !!!");
        }
       
        // Sets an unmirrored template overlay for the webcam path. The phone path switches it to
        // (-1, 1) when its first frame is bound.
        targetPlane.GetComponent<
			MeshRenderer>().material.mainTextureScale = new Vector2(1,1);
    }
   
    // Update is called once per frame
    void Update()
    {
        // Runs before the loading check so that Escape is handled during loading (where it is
        // ignored) and on the bundle error path.
        InputDetect();
        if (!loadingOver)
        {
            return;
        }
        // One-time start of the mini-game after the reveal animation. gameAS.clip becomes "try"
        // here, so the delays in StartGameCoroutine and ParrotCtrl.BeginAS both wait for that
        // clip's length.
        if (!setGameControl && isModelShowOver)
        {
            setGameControl = true;
            gameAS.clip = audioDict["try"];
            gameAS.Play();
            bgmAS.loop = true;
            bgmAS.Play();
            AddComponentToModel();
        }

        // Proceeds once either source exists and has data. The phone texture is a 1x1 placeholder
        // until images arrive, and the width check below filters that out.
        if ((quadQTMat != null && quadQTMat.rgbaMat != null)||(camServer!= null && camServer.texture!= null))
        {
            if (camServer != null && camServer.clientConnected)
            {
                // A new Mat is sized to the phone texture on every frame, so a change in phone
                // resolution is followed. It is released after being copied into rgbMat.
                Mat tempMat = new Mat(camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
                Utils.texture2DToMat(camServer.texture, tempMat);
                tempMat.copyTo(rgbMat);
                tempMat.release();

                // Runs on the first connected frame after the lost screen was shown. It hides that
                // screen and sets the camera size. If Quad has no texture yet, it binds the phone
                // texture and mirrors both Quad and the template plane horizontally.
                if (cameraLostImg.activeSelf)
                {
                    cameraLostImg.SetActive(false);
                    mainCamera.GetComponent<Camera>().orthographicSize = 180.0f;
                    if ( Quad.GetComponent<MeshRenderer>().material.mainTexture == null)
                    {
                        Quad.GetComponent<MeshRenderer>().material.mainTexture = camServer.texture;
                        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1, 1);
                        Quad.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1, 1);
                    }
                }

            }
            else if (WebCamTexture.devices.Length != 0 && PlayerPrefs.GetString(MelriTraCameraCheckStr) == "true")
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

            // Flip code 1 mirrors around the vertical axis, so the image reads like a mirror.
            Core.flip(rgbMat , rgbMat, 1);

            // Lazy setup on the first frame that is at least 160 pixels wide. Narrower frames,
            // such as the 1x1 phone placeholder, leave colors null and are retried on the next
            // frame.
            if (colors == null)
            {
                if (rgbMat.width() < 160)
                {
                    return;
                }
                colors = new Color32[rgbMat.width() * rgbMat.height()];
                texture = new Texture2D(rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);
                previewTexture = new Texture2D(rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);
                mcamPlane.GetComponent<Renderer>().material.mainTexture = texture;
                previewPlane.GetComponent<Renderer>().material.mainTexture = previewTexture;
                
                print(Quad.transform.lossyScale);
                // A default plane mesh spans 10 units, so dividing Quad's local x and y scale by
                // 10 makes the template plane cover the same area. The plane's z axis matches the
                // quad's y axis.
                targetPlane.transform.localScale = new Vector3(Quad.transform.localScale.x / 10f,
                                                                1f,
                                                                Quad.transform.localScale.y / 10f); 
                // The mask is built here, after loading, because it needs targetImgTexture[2].
                SetTargetRect();
 
            }

            // Detection runs only until the reveal starts.
            if (!foundedTagetColor)
            {
                // Frames with a width/height ratio between 1.3 and 1.4 (4:3 is 1.333) are cut to a
                // centered 16:9 band before the 160x90 resize. Example, 640x480: band height
                // 0.5625*640 = 360 and y = (480-360)/2 = 60, so rows 60..419 are kept. Other
                // ratios are resized whole and stretched. SetTargetRect crops the template the
                // same way, so mask and frame line up pixel for pixel.
                float destScale = (float)(rgbMat.width()) / (float)(rgbMat.height());
                Mat tempMat;

                if (destScale <= 1.4 && destScale >= 1.3)
                {
                    int y = (int)(rgbMat.height() - ((float)9f / 16f) * (float)rgbMat.width()) / 2;
                    OpenCVForUnity.Rect rect = new OpenCVForUnity.Rect(0, y, rgbMat.width(), (int)(((float)9f / 16f) * (float)rgbMat.width()));
                    tempMat = new Mat(rgbMat, rect);
                    Imgproc.resize(tempMat, tempMat, new Size(160.0, 90.0));
                }
                else
                {
                    tempMat = new Mat();
                    Imgproc.resize(rgbMat, tempMat, new Size(160.0, 90.0));
                }

                // A match means the template region is one connected piece with red holes inside
                // it; see DetectColor.
                if (DetectColor(tempMat, "red"))
                {

                    // The accumulator grows only while it is at or below 0.2, so it stops one
                    // frame past the threshold. At 60 fps, about 13 frames of red are needed (13 x
                    // 0.0167 = 0.217).
                    if (foundedTime <= 0.2f)
                    {         
                        foundedTime += Time.deltaTime;
                    }

                    print("found!!!!!!" + foundedTime);
                    // Past 0.2 s, the progress animator's "found" flag is set and its sound is
                    // started if idle. The animator itself decides when to reach "over".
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
                    // Without red the accumulator drains twice as fast: from 0.217 it reaches zero
                    // after about 0.11 s. Only then is "found" cleared and the sound stopped, so
                    // short misses do not reset progress.
                    foundedTime -= Time.deltaTime*2;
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
                // Watches the progress animator for its "over" state, which calls ColorFoundedFunc
                // and ends detection.
                jdtModelAnimationContorl();
            }
           
        }
        // Runs on every loaded frame whatever the camera state, unless an earlier return fires.
        modelAnimationContorl();
    }
   
    /// <summary>
    /// Phone fallback. It shows or creates the connection notice under the lost screen, then starts
    /// the TCP server, whose Awake also begins UDP broadcasting. The lost screen itself is shown
    /// only by Update.
    /// </summary>
    void initServerCamera()
    {
        if (cameraLostImg.transform.Find("noticeText_tongping") != null)
        {
            cameraLostImg.transform.Find("noticeText_tongping").gameObject.SetActive(true);
        }
        else
        {
            GameObject gm = new GameObject("noticeText");
            Text textCom = gm.AddComponent<Text>();
            // Borrows the font of the first Text under the lost screen, inactive ones included, so
            // the lost screen needs at least one Text child.
            textCom.font = cameraLostImg.GetComponentsInChildren<Text>(true)[0].font;
            textCom.fontSize = 15;
            textCom.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";

            // Assigning parent keeps the world transform, so the anchored position, size and scale
            // are reset afterwards.
            textCom.transform.parent = cameraLostImg.transform;
            gm.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-60.0f, -140.0f, 0.0f);
            gm.GetComponent<RectTransform>().sizeDelta = new Vector2(317.0f, 75.0f);

            gm.transform.localScale = new Vector3(1f, 1f, 1f);
        }

        serverForCameraObj = new GameObject("ServerForCamera");
        camServer = serverForCameraObj.AddComponent<ServerForCamera>();

    }

    /// <summary>
    /// Escape is handled in priority order. It is ignored while loading or on the win screen, and
    /// on the camera-lost screen it leaves the level. Otherwise it toggles the quit dialog and
    /// focuses the dialog's cancel button for keyboard navigation.
    /// </summary>
    void InputDetect()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (loadingImg.activeSelf)
            {
                return;
            }
            if (gameUI.transform.Find("winImg").gameObject.activeSelf)
            {
                return;
            }
            if (cameraLostImg.activeSelf)
            {
                quitBtnEneter();
                return;
            }
            if (quitImg.activeSelf)
            {
                quitImg.SetActive(false);
                return;
            }
            quitImg.SetActive(true);
            EventSystem.current.SetSelectedGameObject(cancelBtn);
        }

        // Key code 10, A and L each click whatever button currently has focus; this is how the
        // dialogs work without a pointer.
        KeyCode keyCode = (KeyCode)10;
        KeyCode keyCode2 = KeyCode.A;
        if (Input.GetKeyUp(keyCode) || Input.GetKeyUp(keyCode2) || Input.GetKeyUp(KeyCode.L))
        {
            if (EventSystem.current.currentSelectedGameObject != null)
            {
               // The focused object is expected to carry a Button, and its onClick runs as if the
               // button were clicked.
               EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
            }

        }
    }

    /// <summary>
    /// Builds the 160x90 detection mask from the template's alpha. After splitting RGBA, channel 3
    /// goes through an inverted threshold at 8: alpha 0..8 becomes 255 (inside the mask) and alpha
    /// 9..255 becomes 0. So a fully transparent window in the template becomes the white area where
    /// red is searched for. The same 4:3 crop as Update keeps the mask aligned with the frames.
    /// </summary>
    public void SetTargetRect()
    {
        Mat targetImgShowMat = new Mat(targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
        Utils.texture2DToMat(targetImgTexture[2], targetImgShowMat);
        List<Mat> temList = new List<Mat>();
        Core.split(targetImgShowMat, temList);

        targetMat = temList[3];
        Imgproc.threshold(targetMat, targetMat, 8, 255.0, Imgproc.THRESH_BINARY_INV);
        
        float destScale = (float)(targetMat.width()) / (float)(targetMat.height());
        Mat tempMat;

        if (destScale <= 1.4 && destScale >= 1.3)
        {
            int y = (int)(targetMat.height() - ((float)9f / 16f) * (float)targetMat.width()) / 2;
            OpenCVForUnity.Rect rect = new OpenCVForUnity.Rect(0, y, targetMat.width(), (int)(((float)9f / 16f) * (float)targetMat.width()));
            print(y +"  , "+ (16.0f / 9.0f) +"  ,  "+  targetMat.width() +" , "+ targetMat.height() +"  ,  "+ rect);
            tempMat = new Mat(targetMat, rect);
        }
        else
        {
            // Other ratios are resized whole, matching the uncropped frame path in Update.
            tempMat = targetMat;
        }
        targetMat = tempMat;
        Imgproc.resize(targetMat, targetMat, new Size(160.0, 90.0));
    }

    /// <summary>
    /// ColorTrack returns the masked region as white with the matched color black, and copying
    /// through the mask zeroes everything outside. RETR_CCOMP counts outer contours and holes,
    /// while RETR_EXTERNAL counts only outer ones. The result is true when the white area is one
    /// piece with at least one hole. Examples: a red patch wholly inside the window gives counts of
    /// 2 and 1, true; no red gives 1 and 1, false; red cutting the window in two gives 2 external
    /// contours, false.
    /// </summary>
    public bool DetectColor(Mat srcMat , string trackColor)
    {
        bool detected = false;

        Mat colorTrackedMat = ColorTrack(srcMat, trackColor);

        Mat temp1Mat = new Mat(); colorTrackedMat.copyTo(temp1Mat, targetMat);
        // The copy is taken before the first findContours call, which may alter its source image.
        Mat temp2Mat = new Mat(); temp1Mat.copyTo(temp2Mat);

        List<MatOfPoint> contours = new List<MatOfPoint>();
        Mat hierarchy = new Mat();
        Imgproc.findContours(temp1Mat, contours, hierarchy, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);

        List<MatOfPoint> contours2 = new List<MatOfPoint>();
        Mat hierarchy2 = new Mat();
        Imgproc.findContours(temp2Mat, contours2, hierarchy2, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

        if (contours.Count > 1 && contours2.Count == 1)
        {
            detected = true;
        }

        return detected;
    }

    /// <summary>
    /// General helper: resize, convert to HSV from BGR order, range test, then morphology. The mask
    /// it returns is white where the color matches, the opposite polarity to the string overload.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, Size setResize,Scalar minScalar,Scalar maxScalar)
    {
        Mat RGBMat = new Mat();
        Mat tempMat = new Mat();
        Mat resultMat = new Mat();
        Mat tempMat2 = new Mat();

        Imgproc.resize(srcMat, RGBMat, setResize);
        Imgproc.cvtColor(RGBMat, resultMat, Imgproc.COLOR_BGR2HSV);//将图像转为 HSV 图像 

        Core.inRange(resultMat, minScalar, maxScalar, tempMat2);

        Mat element = new Mat();
        Mat element2 = new Mat();
        Mat element3 = new Mat();

        // Close 7x7 fills small gaps, erode 6x6 removes specks narrower than the kernel, dilate
        // 14x14 grows the surviving blobs, and a final close smooths them.
        element = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        element2 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        element3 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(6, 6));

        Imgproc.morphologyEx(tempMat2, tempMat2, Imgproc.MORPH_CLOSE, element);
        Imgproc.erode(tempMat2, tempMat2, element3);
        Imgproc.dilate(tempMat2, tempMat2, element2);
        Imgproc.morphologyEx(tempMat2, tempMat2, Imgproc.MORPH_CLOSE, element);

        return tempMat2;
    }

    /// <summary>
    /// Masks the frame first so that pixels outside the template turn black. It then thresholds in
    /// OpenCV's 8-bit HSV (hue 0..179, saturation and value 0..255). Each color uses its own
    /// conversion order, RGB or BGR, and its range is tied to that order, so changing one without
    /// the other moves the match. Unknown color names use the blue settings.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, string trackColor)
    {
        Mat openningMat = new Mat();
        srcMat.copyTo(openningMat, targetMat);
        Mat tempMat = openningMat;

        Mat resultMat = new Mat();
        Mat tempMat2 = new Mat();
        Mat tempMat3 = new Mat();

        if (trackColor == "blue")
        {
            Imgproc.cvtColor(tempMat, tempMat2, Imgproc.COLOR_RGB2HSV);//将图像转为 HSV 图像 
            Core.inRange(tempMat2, new Scalar(100, 72, 165), new Scalar(122, 255, 255), tempMat3);
        }
        else if (trackColor == "orange")
        {
            Imgproc.cvtColor(tempMat, tempMat2, Imgproc.COLOR_BGR2HSV);//将图像转为 HSV 图像 
            Core.inRange(tempMat2, new Scalar(49, 115, 164), new Scalar(117, 255, 255), tempMat3);
        }
        else if (trackColor == "yellow")
        {
            Imgproc.cvtColor(tempMat, tempMat2, Imgproc.COLOR_RGB2HSV);//将图像转为 HSV 图像 
            Core.inRange(tempMat2, new Scalar(20, 55.78f, 205+34), new Scalar(60, 171.89f, 255), tempMat3);
        }
        else if (trackColor == "red")
        {
            Imgproc.cvtColor(tempMat, tempMat2, Imgproc.COLOR_BGR2HSV);//将图像转为 HSV 图像 
            Core.inRange(tempMat2, new Scalar(115, 98, 0), new Scalar(141, 255, 255), tempMat3);
        }
        else if (trackColor == "green")
        {
            Imgproc.cvtColor(tempMat, tempMat2, Imgproc.COLOR_BGR2HSV);//将图像转为 HSV 图像 
            Core.inRange(tempMat2, new Scalar(35.35f, 95.62f, 103.59f), new Scalar(56.62f, 255, 255), tempMat3);
        }
        else
        {
            Imgproc.cvtColor(tempMat, tempMat2, Imgproc.COLOR_RGB2HSV);//将图像转为 HSV 图像 
            Core.inRange(tempMat2, new Scalar(100, 72, 165), new Scalar(122, 255, 255), tempMat3);
        }

        // Same morphology as the other overload, except that the erosion is 7x7.
        Mat element = new Mat();
        Mat element2 = new Mat();
        Mat element3 = new Mat();

        element = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        element2 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        element3 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));

        Imgproc.morphologyEx(tempMat3, tempMat3, Imgproc.MORPH_CLOSE, element);
        Imgproc.erode(tempMat3, tempMat3, element3);
        Imgproc.dilate(tempMat3, tempMat3, element2);
        Imgproc.morphologyEx(tempMat3, tempMat3, Imgproc.MORPH_CLOSE, element);

        // Inverts polarity: matched pixels become 0 and everything else becomes 255. That includes
        // the blacked-out surroundings, since every range has a hue minimum above 0.
        Imgproc.threshold(tempMat3, tempMat3, 0.0, 255.0, Imgproc.THRESH_BINARY_INV);

        return tempMat3;
    }

    /// <summary>
    /// Appends the external contours of a copy of src to the caller's list and reports the largest
    /// one by area. With no contours, or only zero-area ones, it returns index 0 and area 0, so
    /// callers should test maxArea before using the index. Ties keep the earlier contour.
    /// </summary>
    public void FindMaxContours(Mat src , List<MatOfPoint> contours , out int maxIndex, out double maxArea)
    {
        double tmpArea = 0;
        double maxAreas = 0;

        Mat hierarchy = new Mat();
        Mat tempMat2 = new Mat(); src.copyTo(tempMat2);

        int maxAreaSub = 0;

        Imgproc.findContours(tempMat2, contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

        if (contours.Count > 0)
        {
            float[] radius = new float[1];
            Point center = new Point();
            List<MatOfPoint2f> contours_poly = new List<MatOfPoint2f>();
            for (int i = 0; i < contours.Count; i++)
            {
                MatOfPoint2f mMatOfPoint2f = new MatOfPoint2f(contours[i].toArray());
                contours_poly.Add(mMatOfPoint2f);

                tmpArea = Imgproc.contourArea(contours[i]);
                if (tmpArea > maxAreas)
                {
                    maxAreas = tmpArea;
                    maxAreaSub = i;

                }
            }
        }
        maxArea = maxAreas;
        maxIndex = maxAreaSub;

    }

    public void PlayModelAnimation()
    {

    }

    /// <summary>
    /// Reveal sequence, reached once from jdtModelAnimationContorl. It tells the phone to stop
    /// streaming, ends detection, hides the template and schedules objects by delay in seconds:
    /// effect1 and modelCamera at 0, model at 1, effect2 from 2 to 9.5, and effect4 from 3 to 9.
    /// </summary>
    public void ColorFoundedFunc()
    {
        if (camServer != null)
        {
            // Only the phone path has a server; ScanOver also clears that server's watchdog flag.
            camServer.ScanOver();
        }

        foundedTagetColor = true;
        targetPlane.SetActive(false);
        StartCoroutine(WaitForSetActive(effect1, true, 0));
        StartCoroutine(WaitForSetActive(effect2, true, 2));
        StartCoroutine(WaitForSetActive(effect4, true, 3));
        StartCoroutine(WaitForSetActive(effect2, false, 9.5f));
        StartCoroutine(WaitForSetActive(effect4, false, 9f));
        StartCoroutine(WaitForSetActive(modelCamera, true, 0));
        StartCoroutine(WaitForSetActive(model, true, 1.0f));  
        print("ColorFoundedFunc !!!!!!!!!");
    }

    IEnumerator WaitForPlayAS(AudioSource audioSource, float second)
    {
        yield return new WaitForSeconds(second);
        audioSource.Play();
    }

    /// <summary>
    /// The delay uses scaled time, and the coroutine dies with this component, so a scheduled
    /// change is dropped if the manager is destroyed first.
    /// </summary>
    IEnumerator WaitForSetActive(GameObject go, bool act, float second)
    {
        yield return new WaitForSeconds(second);
        go.SetActive(act);
    }
    
    /// <summary>
    /// Called on every loaded frame, but only a state change is examined. Reaching "yidong"
    /// releases the one-time game start in Update.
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
            isModelShowOver = true;
        }

        modelAniStateIndex = modelAniState.fullPathHash;
    }

    /// <summary>
    /// ColorFoundedFunc sets foundedTagetColor, after which Update stops calling this method, so
    /// "over" triggers the reveal once.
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
    /// With justPlay true, the current clip is interrupted. With false, the clip plays only when
    /// gameAS is idle, and the request is dropped otherwise. AudioName must be a key of audioDict.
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
    /// Each call adds another listener, so it runs once per load path: at the end of a successful
    /// load or on the bundle error path.
    /// </summary>
    public void SetBtnFunc()
    {
        quitBtn.GetComponent<Button>().onClick.AddListener(quitBtnEneter);
        cancelBtn.GetComponent<Button>().onClick.AddListener(cancelBtnEneter);
    }
   
    /// <summary>
    /// Reached from the quit button, from Escape on the lost screen, and by SendMessage from
    /// ScoreMananger's quit button.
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
    /// Unload(false) frees the bundle but keeps objects already instantiated from it. The scene
    /// change waits a frame after UnloadUnusedAssets, and the PlayerPrefs flag is stored before the
    /// scene changes.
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
    /// Uses reflection to copy every public field of the GameObjMagSG component on this GameObject
    /// into the public field of the same name here, then starts loading. Field types must be
    /// assignable, or SetValue throws ArgumentException. If several such components exist, the last
    /// one is used.
    /// </summary>
    void GetGameObjectFromManager()
    {
        Component[] ComponentList = GetComponents<Component>();

        foreach (Component comp in ComponentList)
        {
            if (comp.GetType().Name == "GameObjMagSG")
            {
                gameObjectManagerComp = comp;
            }
        }

        FieldInfo[] FieldInfoOfGameObjectMagArr = gameObjectManagerComp.GetType().GetFields();

        foreach (FieldInfo componentForgameObjectMag in FieldInfoOfGameObjectMagArr)
        {
            foreach (FieldInfo subFieldInfo in this.GetType().GetFields())
            {
                if (componentForgameObjectMag.Name == subFieldInfo.Name)
                {
                    if (componentForgameObjectMag.Name == "ResDownLoadPath" || componentForgameObjectMag.Name == "ddGuideModelPath")
                    {
                        if (componentForgameObjectMag.GetValue(gameObjectManagerComp).ToString() != string.Empty)
                        {
                            subFieldInfo.SetValue(this, componentForgameObjectMag.GetValue(gameObjectManagerComp));
                        }
                    }
                    else
                    {
                        subFieldInfo.SetValue(this, componentForgameObjectMag.GetValue(gameObjectManagerComp));
                    }
                }
            }
        }

        // resourceDownload may itself have just been copied, so this choice follows the manager's
        // setting.
        if (!resourceDownload)
        {
            StartCoroutine(LoadingModelFromAssetBundle());
        }
        else
        {
            StartCoroutine(LoadingModelFromResource());
        }

        // The UI loads alongside the models and stays inactive until GameControl activates it.
        StartCoroutine(LoadingGameUIPrefab());

    }

    /// <summary>
    /// On the bundle path, aBURLJd is already filled: the model loader started earlier and parses
    /// the table before its first yield.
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

            // With version 1, LoadFromCacheOrDownload reuses a cached bundle for the same URL and
            // version instead of downloading it again.
            WWW gameuiBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
            yield return gameuiBundle;

            // On failure it waits for the level bundle request to finish before leaving, so
            // UnloadResources finds that request settled.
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

            // Instantiated inactive, so the ScoreMananger added later runs its Awake only when
            // GameControl activates the UI.
            gameUI = UnityEngine.Object.Instantiate(modelPreb) as GameObject;
            gameUI.SetActive(false);

            yield return null;
            modelPreb = null;

            // Assigning parent keeps world values, so local position and scale are reset to place
            // the UI under the same parent as quitImg.
            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            gameUI.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            // Unload(false) keeps the instantiated UI.
            gameuiBundle.assetBundle.Unload(false);
        }
        else
        {
            modelPreb = Resources.Load("SGGame/GameUI/gameUI", typeof(GameObject));

            gameUI = UnityEngine.Object.Instantiate(modelPreb) as GameObject;
            gameUI.SetActive(false);
            yield return null;
            modelPreb = null;

            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            gameUI.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }


    }

    /// <summary>
    /// Loads level 17 from Resources one asset at a time, with a yield between steps to spread the
    /// work over frames. Models go under modelCamera; Background, fruit and lose5 stay inactive as
    /// templates until the game uses them. It ends by selecting the music and intro clips, wiring
    /// buttons and setting loadingOver, which releases Update.
    /// </summary>
    IEnumerator LoadingModelFromResource()
    {
        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/yw_1106", typeof(GameObject));

        model = UnityEngine.Object.Instantiate(modelPreb) as GameObject;

        yield return null;
        modelPreb = null;

        model.transform.parent = modelCamera.transform;
        // Model pose in front of modelCamera, turned 180 degrees to face it. AddComponentToModel
        // later moves it to x -0.2 for the game.
        model.transform.localPosition = new Vector3(0.0f, -0.075f, 0.8f);
        model.transform.localEulerAngles = new Vector3(0.0f, -180.0f, 0.0f);
        model.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/BackGround", typeof(GameObject));

        Background = UnityEngine.Object.Instantiate(modelPreb) as GameObject;
        Background.SetActive(false);
        yield return null;
        modelPreb = null;

        Background.transform.parent = modelCamera.transform;
        Background.transform.localPosition = new Vector3(0.0f, 0.0f, 18.0f);
        Background.transform.localEulerAngles = new Vector3(90.0f, 180.0f, 0.0f);
        Background.transform.localScale = new Vector3(1.6f, 1f, 0.9f);
   
        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/yw_x1", typeof(GameObject));

        // Template only: CreatFruitCtrl clones it every two seconds and gives each clone a fruit
        // texture.
        fruit = UnityEngine.Object.Instantiate(modelPreb) as GameObject;

        yield return null;
        modelPreb = null;

        fruit.transform.parent = modelCamera.transform;
        fruit.SetActive(false);


        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/yw_x2", typeof(GameObject));

        // Fall marker; ParrotCtrl moves it to the fall point and shows it for one second.
        lose5 = UnityEngine.Object.Instantiate(modelPreb) as GameObject; 

        yield return null;
        modelPreb = null;

        lose5.transform.parent = modelCamera.transform;
        lose5.SetActive(false);

        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        // Slot 0 is the visible template; slot 2 (t3) is the mask source for SetTargetRect.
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

        // ParrotCtrl compares against the texture asset names yw_sg4, yw_sg5 and yw_sg6 on
        // collision, so renaming one of these assets changes scoring.
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/yw_sg4", typeof(Texture2D));
        yield return null;
        fruitTexture[0] = resources as Texture2D;
        resources = null;
        yield return null;
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/yw_sg5", typeof(Texture2D));
        yield return null;
        fruitTexture[1] = resources as Texture2D;
        resources = null;
        yield return null;
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/yw_sg6", typeof(Texture2D));
        yield return null;
        fruitTexture[2] = resources as Texture2D;
        resources = null;
        yield return null;

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/shoub_+1", typeof(Texture2D));
        yield return null;
        numTexture[0] = resources as Texture2D;
        resources = null;
        yield return null;
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/shoub_+2", typeof(Texture2D));
        yield return null;
        numTexture[1] = resources as Texture2D;
        resources = null;
        yield return null;
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/shoub_+3", typeof(Texture2D));
        yield return null;
        numTexture[2] = resources as Texture2D;
        resources = null;
        yield return null;

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/zhichulai", typeof(AudioClip));
        yield return null;
        AudioClip audio1 = resources as AudioClip;
        resources = null;
        yield return null;
        // Dictionary keys are the clips' own names, so lookups such as "try" and "shibai" depend
        // on the asset names.
        audioDict.Add(audio1.name, audio1);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/daojuchufa_Apple", typeof(AudioClip));
        yield return null;
        AudioClip daojuchufa_Apple = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(daojuchufa_Apple.name, daojuchufa_Apple);
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/daojuchufa_Banana", typeof(AudioClip));
        yield return null;
        AudioClip daojuchufa_Banana = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(daojuchufa_Banana.name, daojuchufa_Banana);
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/daojuchufa_Orange", typeof(AudioClip));
        yield return null;
        AudioClip daojuchufa_Orange = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(daojuchufa_Orange.name, daojuchufa_Orange);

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

        // bgm starts looping at the game start in Update. gameAS begins with zhichulai loaded and
        // is switched to "try" later.
        bgmAS.clip = audioDict[audio6.name];
        gameAS.clip = audioDict[audio1.name];

        SetBtnFunc();
        // Set only after every asset is in place, which lets Update start its frame work.
        // targetImgTexture[2] must exist by then for SetTargetRect.
        loadingOver = true;
        targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];
        loadingImg.SetActive(false);

      
    }

    /// <summary>
    /// Bundle counterpart of the Resources loader for level 17. On a download error it wires the
    /// buttons and hides the loading image without setting loadingOver, leaving the level idle
    /// apart from the quit controls.
    /// </summary>
    IEnumerator LoadingModelFromAssetBundle()
    {

        if (aBURLJd == null)
        {
            // Parsed from PlayerPrefs only when no table was copied or assigned.
            aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));
        }
        
        print("openedLessonNum:  " + openedLessonNum);
        
        // The key is "AB" plus the lesson number, here AB17.
        string ResDownLoadPath = aBURLJd["GAMESG"]["AB"+openedLessonNum].ToString();

        if (abLocalDownload)
        {
            // Local file URL under Application.dataPath, used instead of the table when
            // abLocalDownload is set.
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
            AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("yw_1106", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;

            model = UnityEngine.Object.Instantiate(modelPreb) as GameObject;

            yield return null;
            modelPreb = null;

            model.transform.parent = modelCamera.transform;
            model.transform.localPosition = new Vector3(0.0f, -0.075f, 0.8f);
            model.transform.localEulerAngles = new Vector3(0.0f, -180.0f, 0.0f);
            model.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);


            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("BackGround", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;

            Background = UnityEngine.Object.Instantiate(modelPreb) as GameObject;
            Background.SetActive(false);
            yield return null;
            modelPreb = null;

            Background.transform.parent = modelCamera.transform;
            Background.transform.localPosition = new Vector3(0.0f, 0.0f, 18.0f);
            Background.transform.localEulerAngles = new Vector3(90.0f, 180.0f, 0.0f);
            Background.transform.localScale = new Vector3(1.6f, 1f, 0.9f);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("yw_x1", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;

            fruit = UnityEngine.Object.Instantiate(modelPreb) as GameObject;
            fruit.SetActive(false);
            yield return null;
            modelPreb = null;

            // Loaded synchronously, unlike the async requests above; the yield that follows still
            // spreads the work.
            modelPreb = resBundle.assetBundle.LoadAsset("yw_x2", typeof(GameObject));

            yield return null;
            lose5 = UnityEngine.Object.Instantiate(modelPreb) as GameObject;
            lose5.SetActive(false);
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

            resources = resBundle.assetBundle.LoadAsset("shoub_+1", typeof(Texture2D));
            yield return null;
            numTexture[0] = resources as Texture2D;
            resources = null;
            yield return null;
            resources = resBundle.assetBundle.LoadAsset("shoub_+2", typeof(Texture2D));
            yield return null;
            numTexture[1] = resources as Texture2D;
            resources = null;
            yield return null;
            resources = resBundle.assetBundle.LoadAsset("shoub_+3", typeof(Texture2D));
            yield return null;
            numTexture[2] = resources as Texture2D;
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
            yield return null;

            // The bundle list adds a plain daojuchufa clip that the Resources loader does not
            // load. Both loaders provide the three fruit clips used on collision.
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

            resources = resBundle.assetBundle.LoadAsset("daojuchufa_Apple", typeof(AudioClip));
            yield return null;
            AudioClip daojuchufa_Apple2 = resources as AudioClip;
            resources = null;
            yield return null;
            audioDict.Add(daojuchufa_Apple2.name, daojuchufa_Apple2);

            resources = resBundle.assetBundle.LoadAsset("daojuchufa_Banana", typeof(AudioClip));
            yield return null;
            AudioClip daojuchufa_Banana2 = resources as AudioClip;
            resources = null;
            yield return null;
            audioDict.Add(daojuchufa_Banana2.name, daojuchufa_Banana2);

            resources = resBundle.assetBundle.LoadAsset("daojuchufa_Orange", typeof(AudioClip));
            yield return null;
            AudioClip daojuchufa_Orange2 = resources as AudioClip;
            resources = null;
            yield return null;
            audioDict.Add(daojuchufa_Orange2.name, daojuchufa_Orange2);

            bgmAS.clip = audioDict[audio6.name];
            gameAS.clip = audioDict[audio1.name];

            SetBtnFunc();
            // Set before the loading image is hidden and the bundle is unloaded, so Update can
            // start processing on the next frame.
            loadingOver = true;
            targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];
          
            yield return null;
            loadingImg.SetActive(false);
            // Unload(false) keeps everything already loaded or instantiated, including the
            // textures and clips stored above.
            resBundle.assetBundle.Unload(false);
            print("AB loadingOver");
        }
        
    }

    /// <summary>
    /// Prepares the model for the mini-game, once. It adds a Rigidbody with rotation frozen, heavy
    /// drag (30) so falls are slow, and gravity off until ParrotCtrl enables it after the intro
    /// clip. It then shows the scrolling Background, schedules fruit spawning and adds GameControl,
    /// whose Start copies fields from this manager.
    /// </summary>
    public void AddComponentToModel()
    {
        
        model.AddComponent<Rigidbody>();
        model.GetComponent<Rigidbody>().freezeRotation = true;
        model.GetComponent<Rigidbody>().drag = 30;
        model.GetComponent<Rigidbody>().mass = 0;
        model.GetComponent<Rigidbody>().useGravity = false;

        model.AddComponent<ParrotCtrl>();

        
        // Starting point of each run; ParrotCtrl.Effect returns the model here after a fall.
        model.transform.localPosition = new Vector3(-0.2f, 0, 0.8f);
        Background.SetActive(true);
        StartCoroutine(StartGameCoroutine());
        
        gameObject.AddComponent<GameControl>();
    }

    /// <summary>
    /// Waits for the length of gameAS's current clip, the "try" clip set in Update, before starting
    /// the scrolling and spawning.
    /// </summary>
    IEnumerator StartGameCoroutine()
    {
        yield return new WaitForSeconds(Instance.gameAS.clip.length);
        Background.AddComponent<CreatFruitCtrl>();
       
    }

    /// <summary>
    /// Player control on the model. Gravity pulls it down through heavy drag, the Up arrow gives a
    /// 0.5 s lift, and a slight constant rise is applied while it is alive. Falling below y -0.25
    /// costs five points once, after which Effect respawns it blinking. Touching fruit adds points
    /// according to the fruit's texture name.
    /// </summary>
    public class ParrotCtrl : MonoBehaviour
    {
        /// <summary>
        /// isDie stops the constant rise while respawning. b becomes true once the intro wait has
        /// ended. b2 latches the fall penalty until Effect finishes.
        /// </summary>
        private bool isDie = false;
        private bool isBeginTimer = false;
        private float timer = 0;
        private bool b;
        private bool b2;
        private void Start()
        {
            StartCoroutine(BeginAS());

        }

        /// <summary>
        /// Gravity and input start only after the intro clip that was playing when this component
        /// started.
        /// </summary>
        IEnumerator BeginAS()
        {
            yield return new WaitForSeconds(SGGameManager17.Instance.gameAS.clip.length);
            gameObject.GetComponent<Rigidbody>().useGravity = true; 
            b = true;
        }

        private void Update()
        {

            // At game over, gravity is turned off and all movement and input stop.
            if (GameControl.gameControl.isGameOver)
            {
                gameObject.GetComponent<Rigidbody>().useGravity = false;
                return;
            }

            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                // A press counts only while the model is below y 0.075 and the intro wait is over.
                // Each accepted press restarts the 0.5 s lift.
                if (transform.localPosition.y < 0.075f && b)
                {
                    gameObject.GetComponent<Animator>().SetTrigger("fly");         
                    isBeginTimer = true;
                    timer = 0;
                }
            }

            // The timer advances in the same frame as the press, so movement starts at once.
            // deltaTime/4 per frame over 0.5 s lifts the model about 0.125 units.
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

            // Slow constant rise of 1/80 unit per second, about 0.75 units over the 60 s game.
            if (!isDie && b)
            {
                transform.Translate(0, Time.deltaTime / 80, 0);
            }
          
            // Calls subPoint five times, and each call is floored at zero: 3 points become 0, and
            // 12 become 7. Removing the Rigidbody stops the fall until Effect restores it.
            if (transform.localPosition.y < (-0.125f * 2) && !b2)
            {
                b2 = true;
                ScoreMananger.Instance.subPoint();
                ScoreMananger.Instance.subPoint();
                ScoreMananger.Instance.subPoint();
                ScoreMananger.Instance.subPoint();
                ScoreMananger.Instance.subPoint();
                SGGameManager17.Instance.GameAudioPlay("shibai", true);
                isDie = true;
                Destroy(gameObject.GetComponent<Rigidbody>());
                SGGameManager17.Instance.lose5.transform.localPosition = new Vector3(transform.localPosition.x, -0.15f, 0.8f);
                SGGameManager17.Instance.lose5.SetActive(true);
                StartCoroutine("Effect");
            }
        }

        /// <summary>
        /// After one second it hides lose5, puts the model back at its start, and blinks the
        /// model's children off and on three times in 0.06 s steps. It then re-adds the Rigidbody.
        /// A fresh Rigidbody has gravity on by default, so falling resumes at once. b2 is cleared
        /// last, so a new fall is penalised again.
        /// </summary>
        IEnumerator Effect()
        {
           
            yield return new WaitForSeconds(1);
            SGGameManager17.Instance.lose5.SetActive(false);
            transform.localPosition = new Vector3(-0.2f, 0, 0.8f);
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
        /// Fruit is recognised by the mainTexture name of the first Renderer found on the collided
        /// object or its children: yw_sg4 gives 1 point, yw_sg5 gives 2 and yw_sg6 gives 3. The
        /// matching numTexture is shown on the model's child at path 1/1, and the fruit is
        /// destroyed. Reading .material returns an instance, but its texture keeps the asset name.
        /// </summary>
        public void OnCollisionEnter(Collision other)
        {
            if (other.gameObject.GetComponentInChildren<Renderer>().material.mainTexture.name == "yw_sg4")
            {
                ScoreMananger.Instance.addPoint();
                gameObject.GetComponent<Animator>().SetTrigger("daojuchufa");
                SGGameManager17.Instance.GameAudioPlay("daojuchufa_Apple", true);
                transform.GetChild(1).GetChild(1).gameObject.GetComponent<Renderer>().material.mainTexture = SGGameManager17.Instance.numTexture[0];
                Destroy(other.gameObject);
            }
            if (other.gameObject.GetComponentInChildren<Renderer>().material.mainTexture.name == "yw_sg5")
            {
                ScoreMananger.Instance.addPoint();
                ScoreMananger.Instance.addPoint();
                SGGameManager17.Instance.GameAudioPlay("daojuchufa_Banana", true);
                transform.GetChild(1).GetChild(1).gameObject.GetComponent<Renderer>().material.mainTexture = SGGameManager17.Instance.numTexture[1];
                gameObject.GetComponent<Animator>().SetTrigger("daojuchufa");
                Destroy(other.gameObject);
            }
            if (other.gameObject.GetComponentInChildren<Renderer>().material.mainTexture.name == "yw_sg6")
            {
                ScoreMananger.Instance.addPoint();
                ScoreMananger.Instance.addPoint();
                ScoreMananger.Instance.addPoint();
                SGGameManager17.Instance.GameAudioPlay("daojuchufa_Orange", true);
                transform.GetChild(1).GetChild(1).gameObject.GetComponent<Renderer>().material.mainTexture = SGGameManager17.Instance.numTexture[2];
                gameObject.GetComponent<Animator>().SetTrigger("daojuchufa");
                Destroy(other.gameObject);
            }
        }
    }

    /// <summary>
    /// Added to Background after the intro. It scrolls Background's texture and spawns a fruit
    /// every two seconds until game over. Inside FixedUpdate, Time.deltaTime returns the fixed
    /// step, so the per-second rates hold.
    /// </summary>
    public class CreatFruitCtrl : MonoBehaviour
    {
        
        private float timer = 0;
        private void FixedUpdate()
        {
            if (GameControl.gameControl.isGameOver)
            {
                return;
            }

            // The offset grows by 1/8 per second, one full texture width every 8 s, and wraps to 0
            // once it passes 1.
            gameObject.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(gameObject.GetComponent<Renderer>().material.mainTextureOffset.x + Time.deltaTime / 8, 0);
            if (gameObject.GetComponent<Renderer>().material.mainTextureOffset.x > 1)
            {
                gameObject.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0, 0);
            }
            timer += Time.deltaTime;
            // Each spawn appears at x 0.35 at a random height in [-0.125, 0.125]. The integer
            // Random.Range(0, 3) excludes 3, so texture slot 0, 1 or 2 is picked.
            if (timer > 2)
            {
                GameObject go = Instantiate(SGGameManager17.Instance.fruit);

                go.SetActive(true);

                go.transform.parent = transform.parent;
                go.transform.localPosition = new Vector3(0.35f, UnityEngine.Random.Range(-0.125f, 0.125f), 0.8f);
                go.transform.localEulerAngles = new Vector3(0, 180, 0);
                go.transform.localScale = new Vector3(1, 1, 1);

                go.GetComponentInChildren<Renderer>().material.mainTexture = SGGameManager17.Instance.fruitTexture[UnityEngine.Random.Range(0, 3)];
                // FruitCtrl moves the clone and removes it at the far side or at game over.
                go.AddComponent<FruitCtrl>();

                timer = 0;
            }
        }
    }

    /// <summary>
    /// With the 180-degree yaw given at spawn, local +x points along the parent's -x. The fruit
    /// therefore travels from x 0.35 toward -0.35 at 1/10.6 units per second, about 7.4 s across.
    /// It is destroyed past -0.35 or at game over.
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

            transform.Translate(Time.deltaTime/10.6f, 0, 0);

            if (transform.localPosition.x < -0.35f)
            {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Score, timer and end screen on the game UI; GameControl adds this component while the UI is
    /// inactive. SetValue binds its fields to same-named children. gameManager must be set before
    /// activation, because SetValue and the SendMessage calls use it.
    /// </summary>
    public class ScoreMananger: MonoBehaviour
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

        /// <summary>
        /// Pauses the countdown when false; the countdown still waits in 0.1 s steps.
        /// </summary>
        public bool isGameStart ;
        public int point = 0;
        public Sprite objSprite;

        private bool greatEnding;


        /// <summary>
        /// Runs when the UI is activated, before OnEnable, so the children are bound before
        /// OnEnable writes the score texts.
        /// </summary>
        private void Awake()
        {
            Instance = this;

            SetValue();

            win_quite.GetComponent<Button>().onClick.AddListener(QuitBtnEnter);
            win_again.GetComponent<Button>().onClick.AddListener(AgainBtnEnter);
            isGameStart = true;
        }

        /// <summary>
        /// Each activation resets the score and restarts the 60 s countdown.
        /// </summary>
        private void OnEnable()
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
        /// Lowers the slider by 0.1 every 0.1 s while isGameStart is true, so 60 s takes about 600
        /// steps. The slider clamps values below minValue to 0, which ends the loop. With a
        /// non-negative score, the model's victory plays for 5 s before GameOver.
        /// </summary>
        IEnumerator CountDownTime()
        {
            while (timeSlider.GetComponent<Slider>().value > 0)
            {
                yield return new WaitForSeconds(0.1f);
                if (isGameStart)
                {
                    timeSlider.GetComponent<Slider>().value = timeSlider.GetComponent<Slider>().value - 0.1f;
                }
            }
            yield return null;

            // subPoint keeps point at zero or above.
            if (point >= 0)
            {
                greatEnding = true;
            }
            if (greatEnding)
            {
                // SendMessage reaches GameControl.GreatEnding on the manager GameObject; private
                // methods are found by name.
                gameManager.SendMessage("GreatEnding");
                yield return new WaitForSeconds(5);
            }

            GameOver();
        }

        /// <summary>
        /// Stops the game through GameControl.GameOver, shows the result screen with stars, and
        /// focuses the again button for key navigation.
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
            point++;
            pointText.GetComponent<Text>().text = point.ToString();
            scoreText.GetComponent<Text>().text = point.ToString();
        }

        /// <summary>
        /// Floors at zero, so a penalty at 0 points changes nothing.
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
        /// Star bands: 0 points gives 0 stars, 1-17 one, 18-31 two, 32-41 three, 42-49 four, and 50
        /// or more five. Example: 35 points gives three stars.
        /// </summary>
        public void showStar()
        {
            print("point: " + point);
            if (point == 0)
            {
                StartCoroutine(SetStar(0));
            }
            else if (point > 0 && point < 18)
            {
                StartCoroutine(SetStar(1));
            }
            else if (point >= 18 && point < 32)
            {
                StartCoroutine(SetStar(2));
            }
            else if (point >= 32 && point < 42)
            {
                StartCoroutine(SetStar(3));
            }
            else if (point >= 42 && point < 50)
            {
                StartCoroutine(SetStar(4));
            }
            else
            {
                StartCoroutine(SetStar(5));
            }
        }

      
        /// <summary>
        /// Reloads the active scene, which restarts the level and loads everything again.
        /// </summary>
        void AgainBtnEnter()
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// Leaves through SGGameManager17.quitBtnEneter on the manager GameObject.
        /// </summary>
        void QuitBtnEnter()
        {
            gameManager.SendMessage("quitBtnEneter");
        }

        /// <summary>
        /// Hides every star child, then reveals the first `level` children, one per second. score
        /// needs at least five children for the top band.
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
        }

        /// <summary>
        /// Binds every public GameObject field to a child, inactive ones included, whose name
        /// equals the field name or the field name plus "(Clone)". Later matches in hierarchy order
        /// win. It then takes objSprite from the manager and quitImg from GameControl, which must
        /// already exist beside the manager.
        /// </summary>
        private void SetValue()
        {
            Transform[] TransformOfChilde = this.gameObject.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < TransformOfChilde.Length; i++)
            {
                foreach (FieldInfo fi in this.GetType().GetFields())
                {
                    if (fi.FieldType == TransformOfChilde[i].gameObject.GetType()                                                                                                                                    )
                    {
                        if (TransformOfChilde[i].name == fi.Name || TransformOfChilde[i].name == fi.Name + "(Clone)")
                        {
                            fi.SetValue(this, TransformOfChilde[i].gameObject);
                        }
                    }
                }
            }

            objSprite = gameManager.GetComponent<SGGameManager17>().objSprite;
            objectImg.GetComponent<Image>().sprite = objSprite;
            objImg.GetComponent<Image>().sprite = objSprite;

            quitImg = gameManager.GetComponent<GameControl>().quitImg;


        }

    }

    /// <summary>
    /// Added by AddComponentToModel. It holds the game-over flag that the model, spawner and fruit
    /// read through the static gameControl. In Start it copies same-named public fields from the
    /// SGGameManager component, such as model, gameUI, quitImg, gameAS and audioDict, then
    /// activates the UI with a ScoreMananger.
    /// </summary>
    public class GameControl : MonoBehaviour
    {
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
        private Point center = new Point(0.5, 0.5);
        private float rgTime = 0;

        private Component SGGameManager ;
        private bool inited;
        private bool isModelMoving = false;
        public  bool isGameOver = false;

        private int tempDirect = 0;

        /// <summary>
        /// Sets the static handle before anything else, so the game objects that read isGameOver
        /// find it in place.
        /// </summary>
        private void Start()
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
        /// Called by SendMessage when time runs out. It stops play, centres the model, triggers its
        /// victory animation and plays the ending clip.
        /// </summary>
        void GreatEnding()
        {
            print("GreatEnding!!!!!!!");
            isGameOver = true;
            model.transform.localPosition = new Vector3(0,-0.09f,0.8f);
            model.GetComponent<Animator>().SetTrigger("shengli");
            gameAS.clip = audioDict["greatending"];
            gameAS.Play();

        }

        /// <summary>
        /// Called by SendMessage five seconds after GreatEnding. It hides the quit dialog and the
        /// model; isGameOver also stops spawning and removes the fruit.
        /// </summary>
        void GameOver()
        {
            isGameOver = true;
            print("GameOver!!!!!!!!");
            quitImg.SetActive(false);
            model.SetActive(false);
        }

        /// <summary>
        /// Waits a frame, adds ScoreMananger to the inactive UI, and sets gameManager before
        /// activation. Activation runs ScoreMananger's Awake, which needs gameManager.
        /// </summary>
        IEnumerator InitGameUI()
        {
            yield return null;
            scoreMananger = gameUI.AddComponent<ScoreMananger>();
            scoreMananger.gameManager = gameObject;
            gameUI.SetActive(true);
    
        }

        /// <summary>
        /// State-change check like the manager's; no action is attached to "chenggong".
        /// </summary>
        void AniamtorCheck()
        {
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
        /// Random delay generator. After a value of at least 1.2, the next call returns 4.0. A call
        /// after 4.0 rerolls: a reroll of 1.2 or more returns 4.0 again, otherwise a second reroll
        /// is returned. Example: 0 -&gt; 1.3 stored and returned, next call 4.0, next call 0.7
        /// rerolled to 0.4, which is returned.
        /// </summary>
        public float GetInitTime()
        {
            if (rgTime == 4.0f)
            {
                rgTime = UnityEngine.Random.Range(0.0f, 1.5f);
            }
            if (rgTime >= 1.2f)
            {
                rgTime = 4.0f;
            }
            else
            {
                rgTime = UnityEngine.Random.Range(0.0f, 1.5f);
            }
            print("rgTime:  " + rgTime);
            return rgTime;
        }
           
        /// <summary>
        /// Same reflection copy as the manager's, but the source is the last component whose type
        /// name contains SGGameManager.
        /// </summary>
        void GetGameObjectFromManager()
        {
            Component[] ComponentList = GetComponents<Component>();

            foreach (Component comp in ComponentList)
            {
                if (comp.GetType().Name.Contains("SGGameManager"))
                {
                    SGGameManager = comp;
                }
            }

            FieldInfo[] FieldInfoOfGameObjectMagArr = SGGameManager.GetType().GetFields();

            foreach (FieldInfo componentForgameObjectMag in FieldInfoOfGameObjectMagArr)
            {
                foreach (FieldInfo subFieldInfo in this.GetType().GetFields())
                {
                    if (componentForgameObjectMag.Name == subFieldInfo.Name)
                    {
                        if (componentForgameObjectMag.Name == "ResDownLoadPath" || componentForgameObjectMag.Name == "ddGuideModelPath")
                        {
                            if (componentForgameObjectMag.GetValue(SGGameManager).ToString() != string.Empty)
                            {
                                subFieldInfo.SetValue(this, componentForgameObjectMag.GetValue(SGGameManager));
                            }
                        }
                        else
                        {
                            subFieldInfo.SetValue(this, componentForgameObjectMag.GetValue(SGGameManager));
                        }
                    }
                }
            }
        }
    }

    //手机连接的脚本

    public class ServerForCamera : MonoBehaviour
    {
        /// <summary>
        /// Listening socket bound to host:myProt, which by default is all IPv4 interfaces on port
        /// 8885. One accepted client is kept both as serverRevSocket and under key 0 in clients.
        /// Frames in both directions are a 4-byte length, a 4-byte type and the payload, with
        /// integers in the machine's byte order from BitConverter.
        /// </summary>
        private Socket serverSocket;
        private Socket serverRevSocket;
        /// <summary>
        /// Receive buffer of maxSize bytes, allocated in initServer.
        /// </summary>
        private byte[] result;
        private int nclientId;
        private bool needSend = false;
        private Dictionary<int, Socket> clients = new Dictionary<int, Socket>();
        public int maxSize = 1024;
        public int myProt = 8885;
        public string host = "0.0.0.0";
        /// <summary>
        /// Received bytes waiting to form whole frames; tryGetMsg removes each complete frame from
        /// the front.
        /// </summary>
        public List<byte> que = new List<byte>();   //消息队列
        public GameObject serverBroadcast;
        public GameObject targetPlane;
        public GameObject GameManager;
        public float ctime = 0;
        public float sendingInterval = 0;
        public RawImage rimg;
        private Texture2D newTexture;
        /// <summary>
        /// Latest phone frame, decoded from each type-0 payload; it starts as a 1x1 placeholder.
        /// </summary>
        public Texture2D texture;
        private bool _init = false;

        /// <summary>
        /// Watchdog counter. It is reset to -200 after each received image and incremented on
        /// Update frames with no pending message while streaming. Above 100, which takes about 300
        /// idle frames (roughly five seconds at 60 fps), the client is treated as lost.
        /// </summary>
        int time1 = -200;

        public bool needShowShutterBtn = false;
        public bool realTimeSending = false;

        /// <summary>
        /// Set on the main thread in Update after the Accept callback raises firstClientConnected;
        /// cleared whenever the client socket is closed.
        /// </summary>
        public bool clientConnected = false;
        /// <summary>
        /// Written by the Accept callback on a thread-pool thread and consumed by Update, which
        /// keeps socket work on the main thread.
        /// </summary>
        private bool firstClientConnected = false;
        private bool clientLost = false;
        private bool getTexture = false;

        public InputField inputSendingInterval;

        private int checkingTime;

        /// <summary>
        /// Adding SvrBroadcast to an active child runs its OnEnable at once, so broadcasting starts
        /// here. targetPlane is found by name for SendTargetImg.
        /// </summary>
        private void Awake()
        {
            serverBroadcast = new GameObject("broadcast");
            serverBroadcast.transform.parent = gameObject.transform;
            serverBroadcast.AddComponent<SvrBroadcast>();
            targetPlane = GameObject.Find("targetPlane");
        }

        private void Start()
        {
            initServer();
        }

        /// <summary>
        /// Starts listening with a backlog of 10 pending connections and queues one asynchronous
        /// accept. A port that is already in use makes Bind throw.
        /// </summary>
        public void initServer()
        {
            serverBroadcast.SetActive(true);
            texture = new Texture2D(1, 1);
            result = new byte[maxSize];
            IPAddress ip = IPAddress.Parse(host);
            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            serverSocket.Bind(new IPEndPoint(ip, myProt));       //绑定IP地址：端口  
            serverSocket.Listen(10);                    //设定最多10个排队连接请求  
            serverSocket.BeginAccept(new AsyncCallback(Accept), serverSocket);        //异步监听客户端 
            Debug.Log(string.Format("启动监听{0}成功", serverSocket.LocalEndPoint.ToString()));
           
        }

        private void Update()
        {
            // On the first main-thread frame after a connection, the client is greeted with a
            // ServerAccept text frame and polling begins.
            if (firstClientConnected)
            {
                firstClientConnected = false;
                sendAllClient(Encoding.Default.GetBytes("ServerAccept"), 1);
                clientConnected = true;
            }

            if (clientConnected)
            {
                checkingTime++;

                // Drains the socket, then parses every complete frame already queued.
                tryRecv();
                while (true)
                {
                    Msg m = tryGetMsg();
                    if (m == null)
                    {
                        // No more frames this Update: while streaming, count toward the watchdog.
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
                    // Type 0 is an encoded image. LoadImage resizes texture to fit it, and Update
                    // copies it into rgbMat.
                    if (m.types == 0)
                    {
                        time1 = -200;
                        //如果要对图片做加工，需要修改m.data
                        texture.LoadImage(m.data);
                    }
                    else if (m.types == 1)
                    {
                        // Type 1 frames are commands. ClientReady stops broadcasting and starts
                        // streaming; GetTempletImg returns the template as a PNG; clientClosed and
                        // ClientPause drop the client and accept the next one.
                        string str = Encoding.Default.GetString(m.data);
                        print(Encoding.Default.GetString(m.data));
                        switch (str)
                        {
                            case "ClientReady":
                                // Only the first ClientReady after a broadcast acts: the broadcast
                                // object is turned off here and turned on again only after a
                                // disconnect.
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
                            case "clientClosed":
                                print("clientClosed!!!!");
                                // Same teardown as CloseSocket but without Shutdown or queue
                                // clearing. Key 0 must be removed before re-accepting, because
                                // Accept adds it again.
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


            if (_init)
            {
            }

        }

        /// <summary>
        /// Sends the visible template (targetImgTexture[0]) as a PNG; EncodeToPNG needs a readable
        /// texture.
        /// </summary>
        public void SendTargetImg()
        {
            Texture2D temp = targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
            print(temp.format);
            sendAllClient(temp.EncodeToPNG(), 0);
        }

        /// <summary>
        /// Sets the watchdog flag and asks the phone to stream frames.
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
        /// Ends streaming after detection. Setting getTexture false stops the watchdog, so silence
        /// no longer counts as a disconnect.
        /// </summary>
        public void ScanOver()
        {
            getTexture = false;
            sendAllClient(Encoding.Default.GetBytes("scan over"), 1);
        }

        private void OnGUI()
        {
        }

        //回调函数,一旦监听到客户端发来的Accept请求，就执行这个方法
        private void Accept(IAsyncResult iar)
        {
            // Runs on a thread-pool thread. EndAccept throws ObjectDisposedException once the
            // listening socket is closed, which ends the accept chain quietly. The new socket is
            // stored under key 0, where Dictionary.Add throws if the key is still present, and the
            // main thread is signalled through firstClientConnected.
            Socket temp = (Socket)iar.AsyncState;
            Socket clientSocket;
            try { clientSocket = temp.EndAccept(iar); } catch (ObjectDisposedException) { return; }
            if (clientSocket != null)
            {
                lock (clients)
                {
                    clients.Add(0, clientSocket);
                }
                Debug.Log("a new client is come.");
                firstClientConnected = true;
                serverRevSocket = clients[0];
            }
        }

        /// <summary>
        /// Queues one more accept; called after each disconnect so that the next phone can connect.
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
        /// 从客户端收消息
        /// </summary>
        private void tryRecv()
        {
            // Reads every byte available right now, up to maxSize per Receive, without waiting for
            // more; any error drops the client.
            while( serverRevSocket.Available > 0)
            {
                try
                {
                    int n = serverRevSocket.Receive(result);
                    for (int i = 0; i < n; i++)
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
        /// Parses one frame from the front of que, but only once more than 8 bytes are queued.
        /// Example: a header giving len 5 and type 1, with 13 bytes queued, yields a 5-byte message
        /// and removes 13 bytes; with 10 bytes queued it returns null and waits. Lengths outside
        /// 0..16 MiB drop the connection.
        /// </summary>
        public Msg tryGetMsg()
        {
            if (que.Count > 8)
            {
                byte[] arr = que.GetRange(0, 4).ToArray();
                int len = BitConverter.ToInt32(arr, 0);
                //判断消息类型是否为图片类型，方便以后向服务器发送其他类型文件
                byte[] arr2 = que.GetRange(4, 4).ToArray();
                int types = BitConverter.ToInt32(arr2, 0);

                if (len < 0 || len > 16 * 1024 * 1024)
                {
                    CloseSocket();
                    return null;
                }

                if (que.Count - 8 >= len)
                {
                    Msg m = new Msg();
                    m.len = len;
                    m.types = types;//存储传来的消息类型
                    m.data = que.GetRange(8, len).ToArray();
                    que.RemoveRange(0, 8 + len);

                    return m;
                }
            }
            return null;
        }


        /// <summary>
        /// 向客户端发送文字数据
        /// </summary>
        /// <param name="msg"></param>
        public void sendAllClient(string msg, int bytesType)
        {
            // Iterates over a copy, so CloseSocket can remove the client during a failed send.
            // This overload encodes with ASCII, while the callers of the byte overload use
            // Encoding.Default.
            foreach (var i in new Dictionary<int, Socket>(clients))
            {
                sendMsg(i.Key, System.Text.Encoding.ASCII.GetBytes(msg), bytesType);
            }

        }

        /// <summary>
        /// 向客户端发送图片数据
        /// </summary>
        /// <param name="msg"></param>
        public void sendAllClient(byte[] msg, int bytesType)
        {
            // Sends the same bytes to every client listed in a copied dictionary.
            foreach (var i in new Dictionary<int, Socket>(clients))
            {
                sendMsg(i.Key, msg, bytesType);
            }

        }

        /// <summary>
        /// 真正的向客户端发送数据
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="bs"></param>
        /// <param name="bytesType"></param>
        private void sendMsg(int cid, byte[] bs, int bytesType)
        {
            // Writes the header and payload as three blocking Sends. A failure with Connected
            // false counts as a disconnect and closes the client.
            Socket socket = clients[cid];
            print("myClientSocket.Connected:  " + socket.Connected +" ,  Available: " + socket.Available);

            try
            {
                //先发送要发送消息的长度
                socket.Send(BitConverter.GetBytes(bs.Length));
                //发送文件类型
                socket.Send(BitConverter.GetBytes(bytesType));
                //再发送消息内容
                socket.Send(bs);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                //发送失败时判断是否为客户端断开了连接
                //	暂时无法检测如何在tcp连接中止的情况下立刻判断出来。如果客户端强制关程序，服务器端无法立刻知道，
                //	当尝试Send()的时候才会收到socket error 10053: Software caused connection abort
                //   算是通过tcp通信尝试发送失败之后后发现同时socket.Connected也变为false
                if (!socket.Connected)
                {
                    //这个client的id可以作为唯一标识，我们可以分辨出谁下线了
                    clientLost = true;
                    //这里必须要释放socket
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
        /// Drops the current client: Shutdown errors are only logged, the socket is closed, key 0
        /// is removed, broadcasting is re-enabled, a new accept is queued, and any half-received
        /// frame is discarded. It returns at once if no client was ever accepted.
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

        //手机一旦转入后台，服务端可能收不到客户端那边停止摄像头的消息
        private void OnApplicationPause(bool pauseStatus)
        {
            // On pause the client is closed, since the phone may never report that it stopped its
            // camera. On resume, a connection accepted during the pause but not yet greeted by
            // Update is discarded and accepting restarts.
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
            // Closing the listening socket makes the pending accept callback fail with
            // ObjectDisposedException, which Accept handles.
            serverSocket.Close();
            if (serverRevSocket != null)
            {
                try
                {
                    serverRevSocket.Shutdown(SocketShutdown.Both);              
                }
                catch { }
                serverRevSocket.Close();
            }
        }


    }
    //for sending image and notice message
    public class Msg
    {
        /// <summary>
        /// Payload length in bytes, as read from the header.
        /// </summary>
        public int len = 0;
        public int types = 0; //types为0 binary image数据,为1 文字提示或其他数据
        /// <summary>
        /// Payload bytes, with the header already removed.
        /// </summary>
        public byte[] data = null;
    }

    /// <summary>
    /// UDP announcer for the phone. From OnEnable until StopBroadcast or OnDisable, it sends this
    /// device's IPv4 address and model name to port 9050 every two seconds from a background
    /// thread. The static socket, endpoint and data are shared by all instances.
    /// </summary>
    public class SvrBroadcast : MonoBehaviour
    {
        private static Socket sock;
        private static IPEndPoint iep1;

        private static byte[] data;
        Thread thread1;
        private Socket serverSocket;
        private bool startBroadcast = false;
        public string host = "0.0.0.0";

        void OnEnable()
        {
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // The target is the PlayerPrefs BroadcastAddress, which defaults to the limited
            // broadcast address 255.255.255.255.
            iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);
            string hostName = Dns.GetHostName(); //得到主机名
            IPAddress[] addressList = Dns.GetHostAddresses(hostName);
            string ipAdress = string.Empty;
            // Uses the first non-loopback IPv4 address. With none, the method returns before the
            // broadcast option is set, and no thread is started.
            for (int i = 0; i < addressList.Length; ++i)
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

            string deviceModel = SystemInfo.deviceModel;
            // The payload is the address, the separator *DeviceName:* and SystemInfo.deviceModel,
            // encoded with Encoding.Default.
            data = Encoding.Default.GetBytes(ipAdress + "*DeviceName:*" + deviceModel);
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            sock.SendTo(data, iep1);
            startBroadcast = true;
            thread1 = new Thread(new ThreadStart(BroadcastMessage));
            thread1.Start();
        }

        /// <summary>
        /// Background loop that sends once every 2000 ms until startBroadcast is cleared.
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
        /// Invoked by name through SendMessage from ServerForCamera on ClientReady. Closing the
        /// socket ends the loop's sends.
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

        private void OnApplicationPause(bool pauseStatus)
        {

        }

        /// <summary>
        /// Aborts the sending thread and closes the socket when the object is turned off, as
        /// ServerForCamera does after ClientReady. Re-enabling creates a fresh socket and thread in
        /// OnEnable.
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
