/*
 * Runs one camera-driven level. It loads the level's models, images and clips, picks a frame
 * source, waits until a blue area inside a template region holds for a moment, plays a reveal,
 * then starts a scrolling jump game scored on a sixty-second timer. Frames come from a local
 * webcam component or from ServerForCamera, which announces itself by UDP broadcast, accepts one
 * TCP client and decodes its image messages into a texture. SGGameManager19 copies its scene
 * references by reflection from a sibling component, starts coroutine loaders and drives detection
 * from Update. After the jdtModel animation reaches "over" and the model's reaches "yidong", it
 * adds WindmillModel, GroundCtrl and GameControl, and GameControl attaches ScoreMananger to the
 * game UI. These nested behaviours reach each other through the statics Instance,
 * GameControl.gameControl and ScoreMananger.Instance, and GameControl.isGameOver stops movement
 * and spawning.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using OpenCVForUnity;
using UnityEngine.UI;
using LitJson;
using UnityEngine.EventSystems;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Object = UnityEngine.Object;

public class SGGameManager19 : MonoBehaviour
{
    //游戏初始化的参数
    [HideInInspector]
    public static SGGameManager19 Instance;
    [HideInInspector]
    public OpenCVForUnitySample.WebCamTextureToMatSample quadQTMat;
    [HideInInspector]
    public Mat rgbMat;
    [HideInInspector]
    public AudioSource effectAS1;
    [HideInInspector]
    public AudioSource effectAS2;
    [HideInInspector]
    public AudioSource effectAS3;
    [HideInInspector]
    public AudioSource effectAS4;
    [HideInInspector]
    public AudioSource bgmAS;

    [Space(20)]
    //通用的参数
    private WWW resBundle;
    private Object resources;
    private Object modelPreb;
    /// <summary>
    /// Fixed at 19 in Start. It forms the Resources folder "SGGame/19/...", the bundle key "AB19"
    /// and the local bundle name "sggame19ab".
    /// </summary>
    private int openedLessonNum;//当前关卡号
    private int openedLevelNum;//当前该科目 游戏 的第几个游戏。
    /// <summary>
    /// The sibling component whose type name is GameObjMagSG. Its public fields supply every
    /// same-named public field of this class.
    /// </summary>
    private Component gameObjectManagerComp;
    private Texture2D texture;
    private Texture2D previewTexture;
    private Color32[] colors;
    /// <summary>
    /// Binary 160x90 mask built by SetTargetRect from the alpha channel of targetImgTexture[2].
    /// ColorTrack and DetectColor use it as a copy mask, so it must match the 160x90 size of the
    /// frames passed to them.
    /// </summary>
    private Mat targetMat;
    /// <summary>
    /// Set by ColorFoundedFunc. Once it is set, Update skips cropping and detection for the rest of
    /// the scene.
    /// </summary>
    private bool foundedTagetColor;
    /// <summary>
    /// Becomes true when modelAnimationContorl first sees the model's "yidong" state. Update uses
    /// it to start the game stage once.
    /// </summary>
    private bool isModelShowOver;
    private CascadeClassifier cascade;
    private MatOfRect faces;
    private OpenCVForUnity.Rect[] faceRects;
    private float faceFoundTime;
    private AnimatorStateInfo modelAniState;
    private AnimatorStateInfo jdtAniState;
    /// <summary>
    /// Seconds of sustained detection, capped shortly past 0.2. It rises by frame time while the
    /// colour is found, falls at twice that rate while it is not, and is floored at zero.
    /// </summary>
    private float foundedTime;

    [HideInInspector]
    public List<GameObject> Num_List = new List<GameObject>();


    [HideInInspector]
    public GameObject quitImg;
    [HideInInspector]
    public GameObject quitBtn;
    [HideInInspector]
    public GameObject cancelBtn;
    [HideInInspector]
    public GameObject modelCamera;
    [HideInInspector]
    public GameObject mcamPlane;
    [HideInInspector]
    public GameObject bgPlane;
    [HideInInspector]
    public GameObject previewPlane;
    [HideInInspector]
    public GameObject mainCamera;
    [HideInInspector]
    public GameObject targetPlane;
    [HideInInspector]
    public GameObject Quad;
    [HideInInspector]
    public GameObject jdtModel;
    [HideInInspector]
    public GameObject smkModel;

    [HideInInspector]
    public GameObject model;

    [HideInInspector]
    public GameObject wind;
    [HideInInspector]
    public GameObject ground;
    [HideInInspector]
    public Material[] materialArray;
    [HideInInspector]
    public Material randomMat;
    [HideInInspector]
    public GameObject Background;
    [HideInInspector]
    public GameObject loadingImg;
    [HideInInspector]
    public GameObject cameraLostImg;
    [HideInInspector]
    public GameObject gameUI;

    [HideInInspector]
    public GameObject effect1;
    [HideInInspector]
    public GameObject effect2;
    [HideInInspector]
    public GameObject effect3;
    [HideInInspector]
    public GameObject effect4;
    [HideInInspector]
    public Dictionary<string, AudioClip> audioDict = new Dictionary<string, AudioClip>();
    [HideInInspector]
    public Material faceMaterial;
    [HideInInspector]
    public Texture2D[] targetImgTexture = new Texture2D[10];
    [HideInInspector]
    public Texture2D[] huaTexture = new Texture2D[4];
    [HideInInspector]
    public JsonData aBURLJd;
    [HideInInspector]
    public bool abLocalDownload;
    [HideInInspector]
    public bool resourceDownload;
    [HideInInspector]
    public AudioSource gameAS;
    [HideInInspector]
    public Sprite objSprite;
    [HideInInspector]
    public Material hua1Material;
    [HideInInspector]
    public Material hua2Material;

    /// <summary>
    /// Created by initServerCamera when the webcam path is not taken. Update prefers its texture
    /// whenever a client is connected.
    /// </summary>
    public   ServerForCamera camServer;
    public   GameObject serverForCameraObj;
    public   GameObject broadCastObj;
    public   bool openCamServer  ;
    /// <summary>
    /// PlayerPrefs key holding the JSON bundle URL table. LoadingModelFromAssetBundle parses it
    /// when aBURLJd is still null.
    /// </summary>
    private string ABJdOfStrStr = "ABJdOfStr";

    private string openedLessonNumStr = "OpenedLessonNum";
    /// <summary>
    /// PlayerPrefs key whose value must be exactly "true" for the local webcam to be used.
    /// </summary>
    private string MelriTraCameraCheckStr = "IsMelritraCameraFound";
    /// <summary>
    /// UnloadResources sets this key to "true" just before loading the LevelSG scene.
    /// </summary>
    private string isGameBackToLevelStr = "IsGameBackToLevel";



    void Awake()
    {//电脑不休眠
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // Set in Awake so nested components added later can reach this manager through the static
        // field.
        Instance = this;
    }


    // Use this for initialization
    void Start()
    {
        // Fresh containers are made first; GetGameObjectFromManager may then replace any of them
        // with the manager's field of the same name.
        this.materialArray = new Material[4];
        targetImgTexture = new Texture2D[10];
        huaTexture = new Texture2D[4];
        audioDict = new Dictionary<string, AudioClip>();
        openedLessonNum = 19;

        // Must run before the lines below. It fills modelCamera, Quad, targetPlane and the other
        // scene references by reflection, and it starts the loading coroutines.
        GetGameObjectFromManager();
        gameAS = modelCamera.GetComponent<AudioSource>();
        rgbMat = new Mat();

		// The webcam path needs both a device and the stored preference. If either is missing, the
		// network camera server is started instead, so a device alone is not enough.
		if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(MelriTraCameraCheckStr) !="true")
		{
            initServerCamera();
            print( "camera not found !!!");

        }
		else
		{
            quadQTMat = Quad.AddComponent<OpenCVForUnitySample.WebCamTextureToMatSample>();
            print("camera found !!!");

        } 

        // Template starts unmirrored; it is switched to (-1,1) when a remote client's texture is
        // first shown.
        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1f, 1f);
    }

    void Update()
    {
        // Input is read even while loading, so Escape and confirm keys still work on the loading
        // and camera-lost screens.
        InputDetect();
        // Until a loader sets loadingOver, targetImgTexture[2] and the audio clips used below do
        // not exist yet.
        if (loadingOver == false)
        {
            return;
        }
 
        // Runs once, because setGameControl latches. After the model's "yidong" state is seen, it
        // plays the "try" clip, loops the background music and adds the game components.
        if (setGameControl == false && isModelShowOver == true)
        {
            setGameControl = true;
            gameAS.clip = audioDict["try"];
            gameAS.Play();
            bgmAS.loop = true;
            bgmAS.Play();
            AddComponentToModel();
        }

        // Goes on only when a source has produced something. camServer.texture exists from
        // initServer onward, so on the server path this holds even before any client connects.
        if ((quadQTMat != null && quadQTMat.rgbaMat != null)   || (camServer != null && camServer.texture != null)  )
        {
            if (camServer != null && camServer.clientConnected)
			{

                // The remote texture is converted into a temporary four-channel Mat sized from the
                // texture, copied into rgbMat and released, so rgbMat keeps its own data.
                Mat tmpMat = new Mat(camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);

                OpenCVForUnity.Utils.texture2DToMat(camServer.texture, tmpMat);
                tmpMat.copyTo(rgbMat);
                tmpMat.release();
             
                // Handles the first frame after a connection. It hides the camera-lost screen, and
                // if Quad has no texture yet it shows the remote texture there with both Quad and
                // template mirrored horizontally.
                if (cameraLostImg.activeSelf == true )
				{
                    cameraLostImg.SetActive( false );
                    mainCamera.GetComponent<Camera>().orthographicSize = 180;
 
                    if (Quad.GetComponent<MeshRenderer>().material.mainTexture == null)
                    {
                        Quad.GetComponent<MeshRenderer>().material.mainTexture = camServer.texture;
                        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1f, 1f);
                        Quad.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1f, 1f);
                    }
                }

                   
            }
            else if (WebCamTexture.devices.Length != 0 && PlayerPrefs.GetString(MelriTraCameraCheckStr) == "true")
            {
                // Webcam path: copies the webcam component's latest RGBA frame into rgbMat.
                quadQTMat.rgbaMat.copyTo(rgbMat);
            
            }
			else
			{
                // No frame source is available: show the camera-lost screen and skip detection and
                // animation checks for this frame.
                if (cameraLostImg.activeSelf == false)
                {
                    cameraLostImg.SetActive(true);
                }
                return;
            }

            // Flip code 1 mirrors the frame around its vertical axis, before any cropping.
            Core.flip(rgbMat, rgbMat, 1);
            // colors doubles as a one-time setup flag. Frames narrower than 160 pixels are skipped
            // until a wider one arrives; then both textures are sized to that frame and the
            // template mask is built.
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

                // The template plane's x and z scale become one tenth of the Quad's x and y scale.
                targetPlane.transform.localScale = new Vector3(Quad.transform.localScale.x / 10f, 1f, Quad.transform.localScale.y / 10f);

                // SetTargetRect reads targetImgTexture[2], which the loaders fill before setting
                // loadingOver, so calling it here keeps the needed order.
                SetTargetRect();
            }



            if (foundedTagetColor == false)
            {
                // Frames with a width-to-height ratio between 1.3 and 1.4 are first cut to a
                // centred 16:9 band. For 640x480 (ratio 1.333) the band is 0.5625 × 640 = 360
                // high, adviceSpace = (480 − 360) / 2 = 60, and the rect is (0, 60, 640, 360),
                // later resized to 160x90. Other frames are resized to 160x90 directly, whatever
                // their ratio.
                float TMPratio = (float)rgbMat.width() / rgbMat.height();

                Mat srcMat;
                if (TMPratio <= 1.4 && TMPratio >= 1.3)
                {
                    int adviceSpace = (int)(rgbMat.height() - 0.5625f * rgbMat.width()) / 2;

                    OpenCVForUnity.Rect tmpRect = new OpenCVForUnity.Rect(0, adviceSpace, rgbMat.width(), (int)(0.5625f * rgbMat.width()));

                    srcMat = new Mat(rgbMat, tmpRect);
                     Imgproc.resize(srcMat, srcMat, new Size(160, 90));
                }
				else
				{
                    srcMat = new Mat();
                    Imgproc.resize(rgbMat, srcMat, new Size(160, 90));

                }


                // Debounce. At 30 fps (0.033 s per frame) the seventh detected frame lifts
                // foundedTime to 0.231 and sets "found". Losing the colour then subtracts 0.066
                // per frame, so four frames bring it back to 0, which clears "found" and stops the
                // sound.
                if (DetectColor(srcMat, "blue"))
                {

                    if (foundedTime <= 0.2f)
                    {
                        foundedTime += Time.deltaTime;
                    }
                    print("found!!!!!!" + foundedTime);
                    if (foundedTime > 0.2f)
                    {
                        jdtModel.GetComponent<Animator>().SetBool("found", true);
                        if (jdtModel.GetComponent<AudioSource>().isPlaying == false)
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
                        if (jdtModel.GetComponent<AudioSource>().isPlaying == true)
                        {
                            jdtModel.GetComponent<AudioSource>().Stop();
                        }
                    }
                }

                    // Watches the jdtModel animator for its "over" state, which calls
                    // ColorFoundedFunc.
                    jdtModelAnimationContorl();
            } 
        }
 

        // Runs only on frames that did not return early above; it is what sets isModelShowOver.
        modelAnimationContorl();
    }



    /// <summary>
    /// Shows the phone-connection notice on the camera-lost screen and starts the TCP camera
    /// server. An existing child named noticeText_tongping is reused; otherwise a Text is built
    /// using the font of the first Text found under cameraLostImg, inactive ones included.
    /// </summary>
    void initServerCamera()
    {
        if (cameraLostImg.transform.Find("noticeText_tongping") != null)
        {
            cameraLostImg.transform.Find("noticeText_tongping").gameObject.SetActive(true);

        }
      else
        {

        GameObject textObj = new GameObject("noticeText");
        Text text = textObj.AddComponent<Text>();
         text.font = cameraLostImg.GetComponentsInChildren<Text>(true)[0].font;
        text.fontSize = 15;
        text.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
        text.transform.parent = cameraLostImg.transform;
        textObj.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-60f, -140f, 0f);
        textObj.GetComponent<RectTransform>().sizeDelta = new Vector2(317f, 75f);
        textObj.transform.localScale = new Vector3(1f, 1f, 1f);

        }

        // The server object is created at the scene root. Its own Awake and Start create the
        // broadcaster and open the listening socket.
        serverForCameraObj = new GameObject("ServerForCamera");
        camServer = serverForCameraObj.AddComponent<ServerForCamera>();
    }


    private void InputDetect()
    {

        // Escape does nothing while loading or while winImg under gameUI is shown. On the
        // camera-lost screen it leaves the level at once; otherwise it toggles the quit dialog and
        // selects cancel, so a remote can answer without a pointer.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (loadingImg.activeSelf == true) { return; }
            if (gameUI.transform.Find("winImg").gameObject.activeSelf == true) { return; }
            if (cameraLostImg .activeSelf == true)
			{
                quitBtnEneter(); return;
            }

            if (quitImg.activeSelf == false)
            {
                quitImg.SetActive(true);
                EventSystem.current.SetSelectedGameObject(cancelBtn);
            }
            else
            {
                quitImg.SetActive(false);
            }
        }

        // Confirm keys (key code 10, A or L) invoke the Button on whatever object the EventSystem
        // has selected. The selected object is expected to carry a Button.
        if (Input.GetKeyUp((KeyCode)10) || Input.GetKeyUp(KeyCode.A) || Input.GetKeyUp(KeyCode.L))
        {
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
            }
        }

    }

     

    /// <summary>
    /// Builds targetMat, the region where colour is checked. The alpha channel of
    /// targetImgTexture[2] is inverse-thresholded at 8, so alpha 0 to 8 becomes 255 and everything
    /// else 0. The same 16:9 crop rule as Update follows, then a resize to 160x90, so the mask
    /// lines up pixel for pixel with the detection frames.
    /// </summary>
    public void SetTargetRect()
    {

        Mat targetTmpMat = new Mat(targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
        Utils.texture2DToMat(targetImgTexture[2], targetTmpMat);

        List<Mat> targetMatRGB = new List<Mat>();
        Core.split(targetTmpMat, targetMatRGB);

        // Index 3 is the alpha channel of the four-channel Mat made from the texture.
        this.targetMat = targetMatRGB[3];
        Imgproc.threshold(this.targetMat, this.targetMat, 8, 255, Imgproc.THRESH_BINARY_INV);

        float TMPratio = (float)this.targetMat.width() / this.targetMat.height();
        Mat srcMat;

        if (TMPratio <= 1.4 && TMPratio >= 1.3)
        {
            int adviceSpace = (int)(this.targetMat.height() - 0.5625f * this.targetMat.width()) / 2;

            OpenCVForUnity.Rect tmpRect = new OpenCVForUnity.Rect(0, adviceSpace, this.targetMat.width(), (int)(0.5625f * this.targetMat.width()));

            print(adviceSpace + "  , " + 16f / 9 + "  ,  " + this.targetMat.width() + " , " + this.targetMat.height() + "  ,  " + tmpRect);
            srcMat = new Mat(this.targetMat, tmpRect);

        }
        else
        {
            srcMat = this.targetMat;
        }

        this.targetMat = srcMat;

        Imgproc.resize(this.targetMat, this.targetMat, new Size(160, 90));
    }


    /// <summary>
    /// Returns true only when a two-level contour search (RETR_CCOMP) finds more than one contour
    /// and an outer-only search finds exactly one. That means one outer outline enclosing at least
    /// one hole of zero pixels, either tracked-colour areas or gaps in the template region. maskMat
    /// is 255 where the region is not the tracked colour and 0 everywhere else.
    /// </summary>
    public bool DetectColor(Mat srcMat, string trackColor)
    {
        bool found = false;

        Mat trackMat = ColorTrack(srcMat, trackColor);

        Mat maskMat = new Mat();

        // The destination is newly allocated and starts zeroed, so pixels outside targetMat stay 0
        // and only the template region can form contours.
        trackMat.copyTo(maskMat, this.targetMat);


        Mat canny_dstMat = new Mat();
        // The outer-only search gets its own copy of the mask rather than the image the first
        // search ran on.
        maskMat.copyTo(canny_dstMat);

        List<MatOfPoint> maskResult = new List<MatOfPoint>();
        Mat mask_Hierarchy = new Mat();
        Imgproc.findContours(maskMat, maskResult, mask_Hierarchy, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);



        List<MatOfPoint> trackResult = new List<MatOfPoint>();
        Mat track_Hierarchy = new Mat();
        Imgproc.findContours(canny_dstMat, trackResult, track_Hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);





        if (maskResult.Count > 1 && trackResult.Count == 1)
        {

            found = true;
        }

        return found;
    }





    /// <summary>
    /// Generic variant. It resizes to setResize, converts from BGR to HSV, keeps pixels inside
    /// [minScalar, maxScalar], then closes with a 7x7 rectangle, erodes with 6x6, dilates with
    /// 14x14 and closes again. It applies neither targetMat nor inversion, so matching pixels stay
    /// 255.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar)
    {
        Mat srcRGBMat = new Mat();
        Mat redMat = new Mat();
        Mat srcHSVMat = new Mat();
        Mat dstMat = new Mat();
        Imgproc.resize(srcMat, srcRGBMat, setResize);
        Imgproc.cvtColor(srcRGBMat, srcHSVMat, Imgproc.COLOR_BGR2HSV);
        Core.inRange(srcHSVMat, minScalar, maxScalar, dstMat);


        Mat kernelOpen = new Mat();
        Mat kernelclose = new Mat();
        Mat kernelerode = new Mat();

        // Shape 0 is a rectangular element. Whatever the names say, kernelOpen is used for both
        // closings, kernelclose for the dilation and kernelerode for the erosion.
        kernelOpen = Imgproc.getStructuringElement(0, new Size(7, 7));
        kernelclose = Imgproc.getStructuringElement(0, new Size(14, 14));
        kernelerode = Imgproc.getStructuringElement(0, new Size(6, 6));

        Imgproc.morphologyEx(dstMat, dstMat, Imgproc.MORPH_CLOSE, kernelOpen);//闭运算
        Imgproc.erode(dstMat, dstMat, kernelerode);//腐蚀
        Imgproc.dilate(dstMat, dstMat, kernelclose);//膨胀


        Imgproc.morphologyEx(dstMat, dstMat, Imgproc.MORPH_CLOSE, kernelOpen);//闭运算

        return dstMat;
    }

    /// <summary>
    /// Colour-name variant used by DetectColor. The frame is masked by targetMat first, so pixels
    /// outside the template turn black and fail every range below, because each range requires a
    /// minimum saturation or value above zero. The result is converted to HSV, range-tested,
    /// cleaned by closing, erosion and dilation, and finally inverted.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, string trackColor)
    {

        Mat maskMat = new Mat();
        srcMat.copyTo(maskMat, this.targetMat);

        Mat maskedSrcMat = maskMat;

        Mat srcRGBMat = new Mat();
        Mat srcHSVMat = new Mat();
        Mat dstMat = new Mat();

        // Blue, yellow and the fallback read the Mat as RGB; orange, red and green read it as BGR.
        // Hue bounds use OpenCV's 0–180 scale, and any unknown name behaves like "blue".
        if (trackColor == "blue")
        {
            Imgproc.cvtColor(maskedSrcMat, srcHSVMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(srcHSVMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), dstMat);

        }
        else if (trackColor == "orange")
        {
            Imgproc.cvtColor(maskedSrcMat, srcHSVMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(srcHSVMat, new Scalar(49, 115, 164), new Scalar(117, 255, 255), dstMat);


        }
        else if (trackColor == "yellow")
        {
            Imgproc.cvtColor(maskedSrcMat, srcHSVMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(srcHSVMat, new Scalar(20, 55.78f, 239), new Scalar(60, 171.89f, 255), dstMat);


        }
        else if (trackColor == "red")
        {
            Imgproc.cvtColor(maskedSrcMat, srcHSVMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(srcHSVMat, new Scalar(115, 98, 0), new Scalar(141, 255, 255), dstMat);


        }
        else if (trackColor == "green")
        {
            Imgproc.cvtColor(maskedSrcMat, srcHSVMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(srcHSVMat, new Scalar(35.35f, 95.62f, 103.59f), new Scalar(56.62f, 255, 255), dstMat);


        }
        else
        {
            Imgproc.cvtColor(maskedSrcMat, srcHSVMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(srcHSVMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), dstMat);

        }


        Mat kernelOpen = new Mat();
        Mat kernelclose = new Mat();
        Mat kernelerode = new Mat();

        kernelOpen = Imgproc.getStructuringElement(0, new Size(7, 7));
        kernelclose = Imgproc.getStructuringElement(0, new Size(14, 14));
        kernelerode = Imgproc.getStructuringElement(0, new Size(7, 7));

        Imgproc.morphologyEx(dstMat, dstMat, Imgproc.MORPH_CLOSE, kernelOpen);//闭运算
        Imgproc.erode(dstMat, dstMat, kernelerode);//腐蚀
        Imgproc.dilate(dstMat, dstMat, kernelclose);//膨胀

        Imgproc.morphologyEx(dstMat, dstMat, Imgproc.MORPH_CLOSE, kernelOpen);//闭运算
        // With threshold 0 and THRESH_BINARY_INV, each nonzero pixel becomes 0 and each zero pixel
        // 255, so the tracked colour ends up as 0.
        Imgproc.threshold(dstMat, dstMat, 0, 255, Imgproc.THRESH_BINARY_INV);


        return dstMat;
    }


    /// <summary>
    /// Runs an outer-only contour search on a copy of src, fills contours, and reports the index
    /// and contourArea of the largest contour. With no contours, or only zero-area ones, both
    /// outputs stay 0, so maxIndex 0 does not by itself show that a contour exists. Because the
    /// comparison is strict, the first of several equal largest areas wins.
    /// </summary>
    public void FindMaxContours(Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea)
    {
        double maxArea1 = 0;

        double maxArea2 = 0;

        Mat Hierarchy1 = new Mat();

        Mat src2 = new Mat();

        src.copyTo(src2);

        int max_contours_index = 0;

        Imgproc.findContours(src2, contours, Hierarchy1, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);


        if (contours.Count > 0)

        {

            float[] radius = new float[1];

            Point center = new Point();



            //轮廓数过多时会造成卡顿

            List<MatOfPoint2f> convert_contours = new List<MatOfPoint2f>();



            for (int i = 0; i < contours.Count; i++)

            {

                MatOfPoint2f convert_Point2f = new MatOfPoint2f(contours[i].toArray());


                convert_contours.Add(convert_Point2f);


                maxArea1 = Imgproc.contourArea(contours[i]);

                if (maxArea1 > maxArea2)
                {
                    maxArea2 = maxArea1;

                    max_contours_index = i;
                }
            }

        }

        maxArea = maxArea2;
        maxIndex = max_contours_index;
    }


    public void PlayModelAnimation()
    {

    }


    /// <summary>
    /// Ends scanning and plays the reveal; jdtModelAnimationContorl calls it on the "over" state.
    /// The remote client is told "scan over" and the template hides. Timed coroutines then run:
    /// effect1 and modelCamera at 0 s, model at 1 s, effect2 at 2 s and effect4 at 3 s on, then
    /// effect4 off at 9 s and effect2 off at 9.5 s.
    /// </summary>
    public void ColorFoundedFunc()
    {
        if(camServer != null  ) {camServer.ScanOver(); };

        foundedTagetColor = true;
        targetPlane.SetActive(false);
        StartCoroutine(WaitForSetActive(effect1, true, 0));
        StartCoroutine(WaitForSetActive(effect2, true, 2));
        StartCoroutine(WaitForSetActive(effect4, true, 3));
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
    /// <summary>
    /// Each call waits on its own. When several calls target one object, the changes land in order
    /// of their delays, not the order the coroutines were started.
    /// </summary>
    IEnumerator WaitForSetActive(GameObject go, bool act, float second)
    {
        yield return new WaitForSeconds(second);
        go.SetActive(act);
    }


    /// <summary>
    /// Acts only on frames where the base-layer state hash differs from the last one recorded, so
    /// an unchanged state costs one comparison.
    /// </summary>
    public void modelAnimationContorl()
    {
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        if (modelAniStateIndex == modelAniState.fullPathHash)
        {
            return;
        }

        // Reaching "yidong" enables the game stage in Update; nothing here clears the flag.
        if (modelAniState.IsName("yidong") == true) { isModelShowOver = true; }

        modelAniStateIndex = modelAniState.fullPathHash;
    }

    int modelAniStateIndex = 1;
    int jdtAniStateIndex = 1;

    /// <summary>
    /// Same change detection for the jdtModel animator. ColorFoundedFunc runs once each time that
    /// animator enters "over".
    /// </summary>
    public void jdtModelAnimationContorl()
    {
        jdtAniState = jdtModel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        if (jdtAniStateIndex == jdtAniState.fullPathHash)
        {
            return;
        }

        if (jdtAniState.IsName("over") == true) { ColorFoundedFunc(); }

        jdtAniStateIndex = jdtAniState.fullPathHash;
    }

    /// <summary>
    /// Plays the clip stored under AudioName on gameAS. If a clip is already playing, justPlay true
    /// cuts it off and false leaves it playing and drops the request. The name must be a key in
    /// audioDict, which holds each loaded clip under its own asset name; otherwise the lookup
    /// throws.
    /// </summary>
    public void GameAudioPlay(string AudioName, bool justPlay)
    {
        if (gameAS.isPlaying)
        {
            if (justPlay == true)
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
    /// Each loader calls this once; the bundle loader calls it on both its failure and success
    /// paths. A second call would add the listeners again.
    /// </summary>
    public void SetBtnFunc()
    {
        quitBtn.GetComponent<Button>().onClick.AddListener(quitBtnEneter);
        cancelBtn.GetComponent<Button>().onClick.AddListener(cancelBtnEneter);
    }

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
    /// Leaves the level. The bundle is unloaded with Unload(false), which keeps objects already
    /// loaded from it, the cached asset reference is dropped, and Resources releases unused assets,
    /// with a frame yielded between steps. It then records the return flag and loads LevelSG.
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
    /// Copies each public field of the GameObjMagSG component into this class's public field of the
    /// same name, matching by name only; SetValue throws if the types are not assignable.
    /// ResDownLoadPath and ddGuideModelPath are copied only when their string form is not empty. A
    /// GameObjMagSG component must be on this object, and if there are several, the last one found
    /// is used.
    /// </summary>
    private void GetGameObjectFromManager()
    {
        foreach (Component comp in GetComponents<Component>())
        {
            if (comp.GetType().Name == "GameObjMagSG")
            {
                gameObjectManagerComp = comp;
            }
        }

        FieldInfo[] gameManagerFields = gameObjectManagerComp.GetType().GetFields();
        FieldInfo[] thisFields = GetType().GetFields();

        foreach (FieldInfo managerField in gameManagerFields)
        {
            foreach (FieldInfo thisField in thisFields)
            {
                if (managerField.Name == thisField.Name)
                {
                    if (managerField.Name == "ResDownLoadPath" || managerField.Name == "ddGuideModelPath")
                    {
                        if (managerField.GetValue(gameObjectManagerComp).ToString() != string.Empty)
                        {
                            thisField.SetValue(this, managerField.GetValue(gameObjectManagerComp));
                        }
                    }
                    else
                    {
                        thisField.SetValue(this, managerField.GetValue(gameObjectManagerComp));
                    }
                }
            }
        }

        // resourceDownload false selects the asset-bundle loader and true the Resources loader.
        // The UI loader is started second, so in bundle mode resBundle and aBURLJd are already set
        // when it runs.
        if (resourceDownload == false)
        {
            StartCoroutine(LoadingModelFromAssetBundle());
        }
        else
        {
            StartCoroutine(LoadingModelFromResource());
        }

        StartCoroutine(LoadingGameUIPrefab());
    }
    IEnumerator LoadingGameUIPrefab()
    {
        // This first yield lets the model loader assign resBundle and parse aBURLJd before the URL
        // lookup below.
        yield return null;
        if (resourceDownload == false)
        {

            string ResDownLoadPath = ((aBURLJd["GAMESG"]["GAMEUI"]).ToString());
            if (abLocalDownload == true)
            {
                ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/" + "sggameui";
            }
            // The download is cached under version 1. The URL comes from
            // aBURLJd["GAMESG"]["GAMEUI"], or from a local file under Application.dataPath when
            // abLocalDownload is set.
            WWW gameuiBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
            yield return gameuiBundle;
            // On failure it waits for the model bundle download to finish, then leaves the level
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
            // A local modelPreb, separate from the field of the same name.
            Object modelPreb = modelPrebReq.asset;
            gameUI = Instantiate(modelPreb) as GameObject;
            // The UI stays inactive until GameControl.InitGameUI adds ScoreMananger and activates
            // it, which holds back ScoreMananger's Awake until its gameManager field is set.
            gameUI.SetActive(false);
            yield return null;
            modelPreb = null;
            // Placed under the same parent as the quit dialog, with local position reset to zero
            // and scale to one.
            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0f, 0f, 0f);
            gameUI.transform.localScale = new Vector3(1f, 1f, 1f);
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
            gameUI.transform.localPosition = new Vector3(0f, 0f, 0f);
            gameUI.transform.localScale = new Vector3(1f, 1f, 1f);

        }

    }
    /// <summary>
    /// Loads the level from Resources under "SGGame/19/...": the main model under modelCamera, plus
    /// Background, the wind template and ground, which stay inactive. t1 becomes
    /// targetImgTexture[0], shown on the template plane, objImg becomes objSprite, and t3 becomes
    /// targetImgTexture[2], the mask source. Seven clips go into audioDict keyed by name.
    /// loadingOver is set only after all of this, and that flag is what lets Update start using
    /// these assets.
    /// </summary>
    IEnumerator LoadingModelFromResource()
    {
        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/fengc_1108", typeof(GameObject));
        model = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;
        model.transform.parent = modelCamera.transform;
        model.transform.localPosition = new Vector3(0f, -0.09f, 0.8f);
        model.transform.localEulerAngles = new Vector3(0f, -180f, 0f);
        model.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/BackGround", typeof(GameObject));
        Background = Instantiate(modelPreb) as GameObject;
        Background.SetActive(false);
        yield return null;
        modelPreb = null;
        Background.transform.parent = modelCamera.transform;
        Background.transform.localPosition = new Vector3(0f, 0.0f, 20f);
        Background.transform.localEulerAngles = new Vector3(90f, 180f, 0f);
        Background.transform.localScale = new Vector3(1.6f, 1f, 0.9f);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/fengc_x1", typeof(GameObject));
        // wind stays inactive as a template; GroundCtrl makes active copies of it every two
        // seconds.
        wind = Instantiate(modelPreb) as GameObject;
        wind.SetActive(false);
        yield return null;
        modelPreb = null;
        wind.transform.parent = modelCamera.transform;

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/fengc_x2", typeof(GameObject));
        ground = Instantiate(modelPreb) as GameObject;
        ground.SetActive(false);
        yield return null;
        modelPreb = null;
        ground.transform.parent = modelCamera.transform;
        ground.transform.localPosition = new Vector3(0f, -0.125f, 0.8f);
        ground.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
        ground.transform.localScale = new Vector3(1f, 1f, 1f);

        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        //----图片----
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/t1", typeof(Texture2D));
        yield return null;
        targetImgTexture[0] = (Texture2D)resources;
        resources = null;

        yield return null;
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/objImg", typeof(Sprite));
        yield return null;
        objSprite = (Sprite)resources;
        resources = null;



        yield return null;
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/t3", typeof(Texture2D));
        yield return null;
        targetImgTexture[2] = (Texture2D)resources;
        resources = null;






        //----音频----

        yield return null;
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/zhichulai", typeof(AudioClip));
        yield return null;
        AudioClip audio1 = (AudioClip)resources;
        resources = null;
        yield return null;
        // Dictionary.Add throws on a repeated key, so every clip name loaded here must differ.
        audioDict.Add(audio1.name, audio1);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/daojuchufa", typeof(AudioClip));
        yield return null;
        AudioClip daojuchufa = (AudioClip)resources;
        resources = null;
        yield return null;
        audioDict.Add(daojuchufa.name, daojuchufa);


        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/greatending", typeof(AudioClip));
        yield return null;
        AudioClip audio3 = (AudioClip)resources;
        resources = null;
        yield return null;
        audioDict.Add(audio3.name, audio3);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/yidong", typeof(AudioClip));
        yield return null;
        AudioClip audio5 = (AudioClip)resources;
        resources = null;
        yield return null;
        audioDict.Add(audio5.name, audio5);


        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/bgm", typeof(AudioClip));
        yield return null;
        AudioClip audio6 = (AudioClip)resources;
        resources = null;
        yield return null;
        audioDict.Add(audio6.name, audio6);



        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/try", typeof(AudioClip));
        yield return null;
        AudioClip audio7 = (AudioClip)resources;
        resources = null;
        yield return null;
        audioDict.Add(audio7.name, audio7);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/shibai", typeof(AudioClip));
        yield return null;
        AudioClip audio8 = (AudioClip)resources;
        resources = null;
        yield return null;
        audioDict.Add(audio8.name, audio8);



        // The bgm clip goes to the music source, and zhichulai is preloaded as the game source's
        // first clip.
        bgmAS.clip = audioDict[audio6.name];
        gameAS.clip = audioDict[audio1.name];



        SetBtnFunc();
        loadingOver = true;
        targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];
        loadingImg.SetActive(false);

    }

    IEnumerator LoadingModelFromAssetBundle()
    {

        // The URL table comes from the manager by reflection; if that left it null, it is parsed
        // from the JSON string stored in PlayerPrefs.
        if (aBURLJd == null)
        {
            aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));
        }

        print("openedLessonNum:  " + this.openedLessonNum);
        string ResDownLoadPath = ((aBURLJd["GAMESG"]["AB" + openedLessonNum]).ToString());
        if (abLocalDownload == true)
        {
            ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/" + "sggame" + openedLessonNum + "ab";
        }
        // Cached download under version 1. A local file path is used instead when abLocalDownload
        // is set.
        resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
        yield return resBundle;
        // On failure the buttons are still wired and the loading screen hidden, but loadingOver
        // stays false, so Update never gets past its loading check.
        if (resBundle.error != null)
        {
            Debug.Log("ab 加载 出错  !!!!!   " + resBundle.error);
            SetBtnFunc();
            loadingImg.SetActive(false);
            yield break;
        }
        if (resBundle.isDone)
        {
            // Loads the same assets as LoadingModelFromResource, by name from the bundle. Prefabs
            // load asynchronously; images and clips load synchronously, with frames yielded
            // between them.
            AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("fengc_1108", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            model = Instantiate(modelPreb) as GameObject;
            yield return null;
            modelPreb = null;
            model.transform.parent = modelCamera.transform;
            model.transform.localPosition = new Vector3(0f, -0.09f, 0.8f);
            model.transform.localEulerAngles = new Vector3(0f, -180f, 0f);
            model.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("BackGround", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            Background = Instantiate(modelPreb) as GameObject;
            Background.SetActive(false);
            yield return null;
            modelPreb = null;
            Background.transform.parent = modelCamera.transform;
            Background.transform.localPosition = new Vector3(0f, 0.0f, 20f);
            Background.transform.localEulerAngles = new Vector3(90f, 180f, 0f);
            Background.transform.localScale = new Vector3(1.6f, 1f, 0.9f);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("fengc_x1", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            wind = Instantiate(modelPreb) as GameObject;
            wind.SetActive(false);
            yield return null;
            modelPreb = null;

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("fengc_x2", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            ground = Instantiate(modelPreb) as GameObject;
            ground.SetActive(false);
            yield return null;
            modelPreb = null;
            ground.transform.parent = modelCamera.transform;
            ground.transform.localPosition = new Vector3(0f, -0.125f, 0.8f);
            ground.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
            ground.transform.localScale = new Vector3(1f, 1f, 1f);

            modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

            //----图片----
            resources = resBundle.assetBundle.LoadAsset("t1", typeof(Texture2D));
            yield return null;
            targetImgTexture[0] = (Texture2D)resources;
            resources = null;

            yield return null;
            resources = resBundle.assetBundle.LoadAsset("objImg", typeof(Sprite));
            yield return null;
            objSprite = (Sprite)resources;
            resources = null;



            yield return null;
            resources = resBundle.assetBundle.LoadAsset("t3", typeof(Texture2D));
            yield return null;
            targetImgTexture[2] = (Texture2D)resources;
            resources = null;
            yield return null;





            //----音频----
            resources = resBundle.assetBundle.LoadAsset("daojuchufa", typeof(AudioClip));
            yield return null;
            AudioClip audiodaoju1 = (AudioClip)resources;
            resources = null;
            yield return null;
            audioDict.Add(audiodaoju1.name, audiodaoju1);

            resources = resBundle.assetBundle.LoadAsset("zhichulai", typeof(AudioClip));
            yield return null;
            AudioClip audio1 = (AudioClip)resources;
            print("audio1: " + audio1);
            resources = null;
            yield return null;
            audioDict.Add(audio1.name, audio1);


            resources = resBundle.assetBundle.LoadAsset("greatending", typeof(AudioClip));
            yield return null;
            AudioClip audio3 = (AudioClip)resources;
            resources = null;
            yield return null;
            audioDict.Add(audio3.name, audio3);

            resources = resBundle.assetBundle.LoadAsset("yidong", typeof(AudioClip));
            yield return null;
            AudioClip audio5 = (AudioClip)resources;
            resources = null;
            yield return null;
            audioDict.Add(audio5.name, audio5);


            resources = resBundle.assetBundle.LoadAsset("bgm", typeof(AudioClip));
            yield return null;
            AudioClip audio6 = (AudioClip)resources;
            resources = null;
            yield return null;
            audioDict.Add(audio6.name, audio6);



            resources = resBundle.assetBundle.LoadAsset("try", typeof(AudioClip));
            yield return null;
            AudioClip audio7 = (AudioClip)resources;
            resources = null;
            yield return null;
            audioDict.Add(audio7.name, audio7);

            resources = resBundle.assetBundle.LoadAsset("shibai", typeof(AudioClip));
            yield return null;
            AudioClip audio8 = (AudioClip)resources;
            resources = null;
            yield return null;
            audioDict.Add(audio8.name, audio8);



            bgmAS.clip = audioDict[audio6.name];
            gameAS.clip = audioDict[audio1.name];

            SetBtnFunc();
            // From here Update may build the mask from targetImgTexture[2] and play the "try"
            // clip.
            loadingOver = true;
            targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];


            yield return null;
            loadingImg.SetActive(false);

            // Unload(false) keeps everything already loaded and instantiated from the bundle.
            resBundle.assetBundle.Unload(false);
            print("AB loadingOver");


        }
    }
    bool loadingOver = false;

    bool setGameControl = false;

    /// <summary>
    /// Starts the game stage; Update calls it once. The model gets jump control and gravity, ground
    /// gets scrolling and spawning, Background and ground are shown, and GameControl is added here
    /// to link the score UI. WindmillModel and GroundCtrl read GameControl.gameControl, which
    /// GameControl sets in its Start.
    /// </summary>
    public void AddComponentToModel()
    {
        model.AddComponent<WindmillModel>();
        model.GetComponent<Rigidbody>().useGravity = true;
        ground.AddComponent<GroundCtrl>();
        Background.SetActive(true);
        ground.SetActive(true);
        gameObject.AddComponent<GameControl>();
    }

    /// <summary>
    /// Jump control, falling and pickup scoring for the main model. Its checks read
    /// GameControl.gameControl.isGameOver every frame.
    /// </summary>
    public class WindmillModel : MonoBehaviour
    {
        bool isTimer = false;
        bool isDie = false;
        bool isjump = true;
        private void Update()
        {
            if (GameControl.gameControl.isGameOver) { return; }

            // The model counts as standing only while its local y is between −0.124 and −0.122 and
            // it is not dying; only then can a jump begin.
            if (transform.localPosition.y <= -0.122f && transform.localPosition.y >= -0.124f && isDie == false)
            {
                isjump = false;
            }
            else
            {
                isjump = true;
            }




            // Joystick button 0, key code 10, A and L start a jump; Space below does the same.
            if (Input.GetKeyUp(KeyCode.JoystickButton0) || Input.GetKeyUp((KeyCode)10) || Input.GetKeyUp(KeyCode.A) || Input.GetKeyUp(KeyCode.L))
            {
                if (isjump == false)
                {
                    gameObject.GetComponent<Rigidbody>().useGravity = false;
                    isTimer = true;

                }
            }

            if (Input.GetKeyUp(KeyCode.Space))
            {
                if (isjump == false)
                {
                    gameObject.GetComponent<Rigidbody>().useGravity = false;
                    isTimer = true;

                }
            }





            // Rise with gravity off: each frame moves up by frame time × (0.05 − y) × 5, easing
            // toward y = 0.05. From y = −0.123 at 0.02 s the first step is 0.02 × 0.173 × 5 ≈
            // 0.0173. Gravity returns once the gap to 0.05 drops below 0.04, that is, once y
            // passes 0.01.
            if (isTimer)
            {
                transform.Translate(0, Time.deltaTime * (0.05f - transform.localPosition.y) * 5, 0);
                if (0.05f - transform.localPosition.y < 0.04f)
                {
                    gameObject.GetComponent<Rigidbody>().useGravity = true;
                    isTimer = false;
                }
            }
            // Below −0.127 the model has fallen. The collider is turned off, and isDie keeps Die
            // from starting twice.
            if (transform.localPosition.y < -0.127f && isDie == false)
            {
                gameObject.GetComponent<SphereCollider>().enabled = false;
                isDie = true;
                isjump = true;
                StartCoroutine(Die());
            }

        }

        /// <summary>
        /// Costs a point and plays "shibai", cutting off other audio. Children hide for one second,
        /// the model goes back to (0, −0.125, 0.8), and the children blink four times in 0.05 s
        /// steps. Then the collider and jumping come back.
        /// </summary>
        IEnumerator Die()
        {
            ScoreMananger.Instance.subPoint();
            Instance.GameAudioPlay("shibai", true);
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }
            yield return new WaitForSeconds(1.0f);
            transform.localPosition = new Vector3(0, -0.125f, 0.8f);

            yield return new WaitForSeconds(0.05f);

            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(true);
            }
            yield return new WaitForSeconds(0.05f);

            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }

            yield return new WaitForSeconds(0.05f);
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(true);
            }
            yield return new WaitForSeconds(0.05f);

            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }

            yield return new WaitForSeconds(0.05f);
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(true);
            }
            yield return new WaitForSeconds(0.05f);

            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }

            yield return new WaitForSeconds(0.05f);
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(true);
            }

            gameObject.GetComponent<SphereCollider>().enabled = true;
            isDie = false;
            isjump = false;

        }

        public void OnTriggerEnter(Collider other)
        {
            // Instantiate appends "(Clone)" to names. The loaded template is "fengc_x1(Clone)",
            // and GroundCtrl's copies of it are "fengc_x1(Clone)(Clone)", so only spawned pickups
            // score. The collider is disabled first so a pickup counts once; its "eat" trigger
            // fires and it is destroyed after 0.5 s.
            if (other.name == "fengc_x1(Clone)(Clone)")
            {
                ScoreMananger.Instance.addPoint();
                Instance.GameAudioPlay("daojuchufa", false);
                other.gameObject.GetComponent<BoxCollider>().enabled = false;
                other.gameObject.GetComponent<Animator>().SetTrigger("eat");
                Destroy(other.gameObject, 0.5f);
            }

        }
    }




    /// <summary>
    /// Scrolls the background and ground and spawns pickups every physics step until the game is
    /// over.
    /// </summary>
    public class GroundCtrl : MonoBehaviour
    {
        float timer = 0;
        private void FixedUpdate()
        {
            if (GameControl.gameControl.isGameOver) { return; }


            // Inside FixedUpdate, Time.deltaTime is the fixed step. At 0.02 s the background
            // offset grows by 0.001 per step and is reset to 0 once it passes 1, about every 20 s.
            Instance.Background.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(Time.deltaTime / 20 + Instance.Background.GetComponent<Renderer>().material.mainTextureOffset.x, 0);
            if (Instance.Background.GetComponent<Renderer>().material.mainTextureOffset.x > 1)
            { Instance.Background.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0, 0); }


            // Ground is loaded turned 180° about y, so moving along its own +x carries it toward
            // the parent's negative x, by a sixth of the step each time.
            transform.Translate(Time.deltaTime / 6, 0, 0);
            timer += Time.deltaTime;
            // When more than two seconds have built up, a pickup is cloned from Instance.wind at x
            // 0.35 and height 0.01 or 0.09 with equal chance (Range(0, 2) returns 0 or 1). It is
            // turned 180°, scaled 1.5 and given WindMove. The timer goes back to zero and the
            // overshoot is dropped.
            if (timer > 2)
            {
                GameObject land = Instantiate(Instance.wind) as GameObject;
                land.SetActive(true);
                land.transform.parent = transform.parent;
                int rg = UnityEngine.Random.Range(0, 2);
                if (rg == 0)
                {
                    land.transform.localPosition = new Vector3(0.35f, 0.01f, 0.8f);
                }
                if (rg == 1)
                {
                    land.transform.localPosition = new Vector3(0.35f, 0.09f, 0.8f);
                }
                land.transform.localEulerAngles = new Vector3(0, 180, 0);
                land.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                land.AddComponent<WindMove>();

                timer = 0;

            }
        }
    }

    public class WindMove : MonoBehaviour
    {
        private void FixedUpdate()
        {
            // At game over every live pickup destroys itself; the move below still runs on that
            // step.
            if (GameControl.gameControl.isGameOver) { Destroy(gameObject); }

            // The 180° turn set by GroundCtrl makes its own +x point toward the parent's −x. At a
            // 0.02 s step it moves about 0.0033 per step, so starting at 0.35 it passes −0.4 after
            // roughly 225 steps (4.5 s) and is destroyed.
            transform.Translate(Time.deltaTime / 6, 0, 0);
            if (transform.localPosition.x < -0.4f)
            {
                Destroy(gameObject);
            }

        }

    }



    /// <summary>
    /// Score, countdown and results screen on the game UI; WindmillModel reaches it through the
    /// static Instance.
    /// </summary>
    public class ScoreMananger : MonoBehaviour
    {
        public static ScoreMananger Instance;
        [HideInInspector]
        public GameObject gameManager;
        [HideInInspector]
        public GameObject quitImg;
        [HideInInspector]
        public GameObject timeSlider;
        [HideInInspector]
        public GameObject rightTopImg;
        [HideInInspector]
        public GameObject winImg;
        [HideInInspector]
        public GameObject pointText;
        [HideInInspector]
        public GameObject win_quite;
        [HideInInspector]
        public GameObject win_again;

        [HideInInspector]
        public GameObject score;
        [HideInInspector]
        public GameObject objectImg;
        [HideInInspector]
        public GameObject objImg;
        [HideInInspector]
        public GameObject scoreText;

        [HideInInspector]
        public Sprite objSprite;
        [HideInInspector]
        public bool isGameStart = false;
        [HideInInspector]
        public int point = 0;
        bool greatEnding = false;

        /// <summary>
        /// Runs when GameControl activates the UI, after gameManager has been assigned; SetValue
        /// needs that field. The win buttons are then wired and the countdown allowed to run.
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
        /// Awake has already run when this is called, so the text fields are bound. Each activation
        /// resets the score to 0 and restarts the sixty-second countdown.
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

        IEnumerator CountDownTime()
        {
            // Every 0.1 s the slider loses 0.1 while isGameStart is true, so a full run takes
            // about 600 ticks, or 60 s. Slider clamps its value at minValue 0, which ends the loop
            // even if float steps leave a tiny remainder.
            while (timeSlider.GetComponent<Slider>().value > 0)
            {
                yield return new WaitForSeconds(0.1f);
                if (isGameStart == false) { continue; }
                timeSlider.GetComponent<Slider>().value -= 0.1f;
            }


            yield return null;
            // Only more than 10 points earns the great ending. SendMessage runs
            // GameControl.GreatEnding on the manager object, and a 5 s pause follows before
            // GameOver.
            if (point > 10) { greatEnding = true; }
            if (greatEnding == true) { gameManager.SendMessage("GreatEnding"); yield return new WaitForSeconds(5.0f); }

            GameOver();
        }

        public void GameOver()
        {
            // SendMessage reaches GameControl.GameOver on the manager object. The win screen then
            // shows the stars and focuses the again button.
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

        public void subPoint()
        {
            // point never goes below 0, so a fall at 0 points costs nothing.
            if (point > 0)
            {
                point--;
                pointText.GetComponent<Text>().text = point.ToString();
                scoreText.GetComponent<Text>().text = point.ToString();
            }

        }


        /// <summary>
        /// Stars by score: 0 gives 0, 1–5 give 1, 6–9 give 2, 10–13 give 3, 14–17 give 4, and 18 or
        /// more give 5. A score of 10 gives three stars but no great ending, which needs 11.
        /// </summary>
        public void showStar()
        {
            print("point: " + point);
            if (point == 0)
            {
                StartCoroutine(SetStar(0));
            }
            else if (point > 0 && point < 6)
            {
                StartCoroutine(SetStar(1));
            }
            else if (point >= 6 && point < 10)
            {
                StartCoroutine(SetStar(2));
            }
            else if (point >= 10 && point < 14)
            {
                StartCoroutine(SetStar(3));
            }
            else if (point >= 14 && point < 18)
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
            // Reloads the active scene, so loading, detection and the game all start over.
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);

        }

        void QuitBtnEnter()
        {
            gameManager.SendMessage("quitBtnEneter");
        }


        /// <summary>
        /// Hides every star child, then reveals the first level of them, one per second. score
        /// needs at least level children.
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
        /// Binds each public GameObject field to a descendant, inactive ones included, whose name
        /// equals the field name or the field name plus "(Clone)"; a later match overwrites an
        /// earlier one. objSprite is then taken from SGGameManager19 and quitImg from GameControl
        /// on the manager object, the latter replacing any child match.
        /// </summary>
        void SetValue()
        {
            Transform[] tf = gameObject.GetComponentsInChildren<Transform>(true);

            for (int i = 0; i < tf.Length; i++)
            {
                foreach (FieldInfo field in GetType().GetFields())
                {
                    if (field.FieldType == tf[i].gameObject.GetType())
                    {
                        if (tf[i].name == field.Name || tf[i].name == field.Name + "(Clone)")
                        {
                            field.SetValue(this, tf[i].gameObject);
                        }
                    }
                }
            }

            objSprite = gameManager.GetComponent<SGGameManager19>().objSprite;
            objectImg.GetComponent<Image>().sprite = objSprite;
            objImg.GetComponent<Image>().sprite = objSprite;
            quitImg = gameManager.GetComponent<GameControl>().quitImg;
        }
    }


    /// <summary>
    /// Bridges the manager and the score UI for the game stage: it holds the shared references and
    /// the isGameOver flag, and it receives the GreatEnding and GameOver messages.
    /// </summary>
    public class GameControl : MonoBehaviour
    {
        public static GameControl gameControl;

        private Point center = new Point(0.5, 0.5);

        public Mat rgbaMat;
        CascadeClassifier cascade;
        MatOfRect faces;
        OpenCVForUnity.Rect[] faceRects;
        Texture2D texture;
        Color32[] colors;
        Color32[] faceColors;

        [HideInInspector]
        public GameObject modelCamera;
        [HideInInspector]

        public GameObject model;
        [HideInInspector]

        public Material faceMaterial;
        [HideInInspector]
        public GameObject faceCube;
        [HideInInspector]
        public GameObject gameUI;
        [HideInInspector]
        public GameObject quitImg;
        [HideInInspector]
        public ScoreMananger scoreMananger;
        [HideInInspector]
        public Dictionary<string, AudioClip> audioDict;
        [HideInInspector]
        public Sprite objSprite;
        [HideInInspector]
        public AudioSource gameAS;

        Vector3 modelPos;

        AnimatorStateInfo gameAniState;
        private int tempAniStateInt = 0;
        int tempDirect;

        float rgTime;
        Component SGGameManager;
        bool inited = false;
        bool isModelMoving = false;

        public bool isGameOver = false;
        // Use this for initialization
        void Start()
        {
            // Set first, because WindmillModel and GroundCtrl read this static to check
            // isGameOver.
            gameControl = this;
            // Fills model, gameUI, quitImg, audioDict, objSprite, gameAS and other same-named
            // public fields from the manager component.
            GetGameObjectFromManager();
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            rgbaMat = new Mat();
            rgTime = 0f;
            StartCoroutine(InitGameUI());
        }
        // Update is called once per frame
        void Update()
        {
            if (inited == false) { return; }

        }

        /// <summary>
        /// Reached by SendMessage from ScoreMananger. It stops movement, puts the model back at its
        /// start point, triggers "shengli" and plays "greatending" directly on gameAS.
        /// </summary>
        void GreatEnding()
        {
            print("GreatEnding!!!!!!!");
            isGameOver = true;
            model.transform.localPosition = new Vector3(0f, -0.09f, 0.8f);
            model.GetComponent<Animator>().SetTrigger("shengli");
            gameAS.clip = audioDict["greatending"];
            gameAS.Play();
        }

        /// <summary>
        /// Reached by SendMessage. It stops movement and spawning, then hides the quit dialog and
        /// the model.
        /// </summary>
        void GameOver()
        {
            isGameOver = true;
            print("GameOver!!!!!!!!");
            quitImg.SetActive(false);
            model.SetActive(false);
        }

        IEnumerator InitGameUI()
        {
            yield return null;
            // gameManager is set before SetActive(true), so ScoreMananger's deferred Awake can
            // find it.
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

            if (gameAniState.IsName("chenggong") == true)
            {

            }

            tempAniStateInt = gameAniState.fullPathHash;
        }

        /// <summary>
        /// Alternates random values with a fixed 4. From 0 it draws, say, 1.3; the next call sees
        /// 1.3 ≥ 1.2 and returns 4. When called with 4, a first draw of 1.4 returns 4 again, while
        /// a first draw of 0.7 is below 1.2 and is replaced by a second draw, such as 1.25.
        /// </summary>
        public float GetInitTime()
        {
            if (rgTime == 4)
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

        /// <summary>
        /// Same reflection copy as the manager's version, but the source is any component whose
        /// type name contains "SGGameManager"; if several match, the last one is used.
        /// </summary>
        void GetGameObjectFromManager()
        {
            foreach (Component comp in GetComponents<Component>())
            {
                if (comp.GetType().Name.Contains("SGGameManager"))
                {
                    SGGameManager = comp;
                }
            }

            FieldInfo[] gameManagerFields = SGGameManager.GetType().GetFields();
            FieldInfo[] thisFields = GetType().GetFields();

            foreach (FieldInfo managerField in gameManagerFields)
            {
                foreach (FieldInfo thisField in thisFields)
                {
                    if (managerField.Name == thisField.Name)
                    {
                        if (managerField.Name == "ResDownLoadPath" || managerField.Name == "ddGuideModelPath")
                        {
                            if (managerField.GetValue(SGGameManager).ToString() != string.Empty)
                            {
                                thisField.SetValue(this, managerField.GetValue(SGGameManager));
                            }
                        }
                        else
                        {
                            thisField.SetValue(this, managerField.GetValue(SGGameManager));
                        }
                    }
                }
            }
        }
    }









    /// <summary>
    /// TCP camera server. A background broadcast announces it, a single client is stored under key
    /// 0, and frames are length-and-type prefixed, as PNG or JPEG images or as text commands.
    /// Update pumps the socket, parses messages and keeps texture current for SGGameManager19.
    /// </summary>
    public class ServerForCamera : MonoBehaviour
    {
        private Socket serverSocket;
        private Socket serverRevSocket;

        private byte[] result;

        private int nclientId;
        Dictionary<int, Socket> clients = new Dictionary<int, Socket>();

        /// <summary>
        /// Receive chunk size. tryRecv reads at most this many bytes per Receive call.
        /// </summary>
        public int maxSize = 1024;
        public int myProt =8885;
        public string host = "0.0.0.0";


        /// <summary>
        /// Watchdog counter. Each received image resets it to −200, and the client is dropped when
        /// it passes 100.
        /// </summary>
        private int time1 = -200;



        /// <summary>
        /// Raw received bytes; tryGetMsg removes whole messages from the front.
        /// </summary>
        public List<byte> que = new List<byte>();
        public GameObject serverBroadcast;
        public GameObject targetPlane;
        public GameObject GameManager;

        public float ctime;
        private bool needSend;
        public float sendingInterval;
        public RawImage rimg;
        public bool needShowShutterBtn = false;
        public bool realTimeSending;

        public InputField inputSendingInterval;

        private Texture2D newTexture;
        public Texture2D texture;
        bool _init = false;

        public bool  clientConnected= false;
        /// <summary>
        /// Set by Accept on a thread-pool thread and consumed by Update on the main thread.
        /// </summary>
        bool firstClientConnected;

        bool clientLost;

        bool getTexture;

        int checkingTime ;



        void Awake()
        {
 

            // The broadcaster child is created active, so its OnEnable starts announcing straight
            // away.
            serverBroadcast = new GameObject("broadcast");
            serverBroadcast.transform.parent = gameObject.transform;
            serverBroadcast.AddComponent<SvrBroadcast>();


            // Found by name; SendTargetImg sends this object's texture to the client.
            targetPlane = GameObject.Find("targetPlane");
        }


        // Use this for initialization
        void Start()
        {
            initServer();
        }
        public void initServer()
        {
            serverBroadcast.SetActive(true);
            // A 1x1 placeholder; LoadImage resizes it to each received image.
            texture = new Texture2D(1, 1);
            result = new byte[maxSize];

            IPAddress ip = IPAddress.Parse(host);
            //socket连接
            //ProtocolType.Tcp传输方式 tcp udp
            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Listens on every local interface at port 8885, with a backlog of 10 and one
            // asynchronous accept outstanding.
            serverSocket.Bind(new IPEndPoint(ip, myProt));//绑定ip地址
            serverSocket.Listen(10);

            serverSocket.BeginAccept(new AsyncCallback(Accept), serverSocket);//等待链接
            Debug.Log(string.Format("启动监听{0}成功", serverSocket.LocalEndPoint.ToString()));
        }



        void Update()
        {

            // Handshake on the main thread: the accepted client receives "ServerAccept" as a type
            // 1 message, and frame pumping starts.
            if (firstClientConnected == true)
            {
                firstClientConnected = false;

                sendAllClient(Encoding.Default.GetBytes("ServerAccept"), 1);

                clientConnected = true;

            }


            if (clientConnected == true)
            {
                checkingTime += 1;
                tryRecv();
                while (true)
                {
 
                    Msg msg = tryGetMsg();
                    if (msg == null)
                    {
                        // Counts frames that end with no queued message, but only after texture
                        // streaming was requested. Because each image resets time1 to −200, 301
                        // such frames since the last image (about five seconds at 60 fps) drop the
                        // client.
                        if (getTexture == true && clientLost == false)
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


                    // Type 0 carries image bytes; type 1 carries a command string in the platform
                    // default encoding.
                    if (msg.types == 0)
                    {
                        time1 = -200;
                        texture.LoadImage(msg.data);
                    }
                    else if (msg.types == 1)
                    {
                        string revString = Encoding.Default.GetString(msg.data);
                        print(Encoding.Default.GetString(msg.data));

                        switch (revString)
                        {
                            case "ClientReady":
                                // Acts only while the broadcaster is active, so it runs once per
                                // connection. Broadcasting stops, the client gets "ServerReady",
                                // streaming is requested and the shutter button's visibility is
                                // set.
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

                            // The client asks for the template image; SendTargetImg replies with
                            // it as a type 0 message.
                            case "GetTempletImg":
                                print("SendTargetImg!!!!");
                                SendTargetImg();
                                break;
                            case "clientClosed":
                                print("clientClosed!!!!");
                                // The client left cleanly: its socket is closed, key 0 is removed,
                                // broadcasting resumes and a new accept is started.
                                serverRevSocket.Close();
                                clients.Remove(0);
                                clientConnected = false;
                                serverBroadcast.SetActive(true);
                                ServerReAccept();
                                break;
                            case "ClientPause":
                                print("ClientPause!!!! ");
                                // CloseSocket already resets the watchdog; setting clientLost
                                // keeps it from counting until a new ClientReady.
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
            // The template plane's texture is sent as PNG, so it must be a readable Texture2D.
            Texture2D tempTexture = targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
            print(tempTexture.format);

            sendAllClient(tempTexture.EncodeToPNG(), 0);
        }

        public void GetTextureFromClient()
        {
            // Arms the watchdog in Update and asks the client to start sending frames.
            getTexture = true;

            sendAllClient(Encoding.Default.GetBytes("get texture"), 1);
        }

        public void ShowShutterBtn(bool needShowShutterBtn)
        {
            if (needShowShutterBtn == true)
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
            // Stops frame streaming and disarms the watchdog; ColorFoundedFunc calls this when
            // scanning ends.
            getTexture = false;

            sendAllClient(Encoding.Default.GetBytes("scan over"), 1);
        }


        void OnGUI()
        {
        }

        void Accept(IAsyncResult iar)
        {
            Socket serversocket = (Socket)iar.AsyncState; //获取服务器端的socket  
            Socket clientsocket;
            // Closing the listener ends a pending accept with ObjectDisposedException, which
            // returns quietly.
            try { clientsocket = serversocket.EndAccept(iar); } catch (ObjectDisposedException) { return; }//获取客户端连接的socket
            if (clientsocket != null)
            {
                lock (clients)
                {
                    // The client is always stored under key 0, so Dictionary.Add would throw if
                    // key 0 were still present.
                    clients.Add(0, clientsocket);
                }
                Debug.Log("a new client is come.");

                firstClientConnected = true ;
                serverRevSocket = clients[0];
            }
        }

        public void ServerReAccept()
        {
            serverSocket.BeginAccept(new AsyncCallback(Accept), serverSocket);
        }

        public void CheckClienStillOn(string str)
        {
            sendAllClient(Encoding.Default.GetBytes(str), 1);
        }

        /// <summary>
        /// Keeps reading while bytes are available, appending up to maxSize bytes per call to que.
        /// A receive error drops the client.
        /// </summary>
        private void tryRecv()
        {
            int num;
            while (serverRevSocket.Available > 0)
            {
                try
                {
                    num = serverRevSocket.Receive(result);
                    for (int i = 0; i < num; i++)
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
 
        public Msg tryGetMsg()
        {
            // A message is two ints, length then type, followed by length bytes. For example, 05
            // 00 00 00 | 01 00 00 00 | "hello" gives len 5 and type 1, and is returned once que
            // holds at least 13 bytes. The check needs more than 8 bytes, so a zero-length message
            // waits until at least one more byte arrives.
            if (que.Count > 8)//这里的que就是接收消息的时候储存字节流信息的万能队列
            {
                byte[] msgLen = que.GetRange(0, 4).ToArray();//可以从队首获取一个int  重点
                int len = BitConverter.ToInt32(msgLen, 0);
                byte[] msgTypes = que.GetRange(4, 4).ToArray();//可以从队首获取一个int  重点
                int types = BitConverter.ToInt32(msgTypes, 0);
                // A length below 0 or above 16 × 1024 × 1024 = 16,777,216 bytes drops the
                // connection, and with it the buffered bytes.
                if (len < 0 || len > 16 * 1024 * 1024)
                {
                    CloseSocket();
                    return null;
                }
                //允许超前读取消息的内容，如果查看int失败，不移动队首标签。
                if (len <= que.Count - 8)
                {
                    Msg r = new Msg();
                    r.len = len;
                    r.types = types;

                    // The payload is copied out, then the header and payload are removed together,
                    // so a partial message stays whole in the queue.
                    r.data = que.GetRange(8, len).ToArray();
                    que.RemoveRange(0, 8 + len);//移动队首标签
                    return r;
                }

            }
            //如果没有多余的消息，返回空
            return null;
        }


        /// <summary>
        /// 广播消息给所有客户端  
        /// </summary>  
        public void sendAllClient(string msg, int bytesType)
        {
            // Iterates over a copy, because a failed send can call CloseSocket, which removes key
            // 0 from clients.
            foreach (var client in new Dictionary<int, Socket>(clients))
            {
                // This overload encodes as ASCII; the callers shown pass bytes made with
                // Encoding.Default to the byte overload.
                sendMsg(client.Key, System.Text.Encoding.ASCII.GetBytes(msg), bytesType);
            }
        }

        /// <summary>
        /// 广播消息给所有客户端  
        /// </summary> 
        public void sendAllClient(byte[] msg, int bytesType)
        {
            foreach (var client in new Dictionary<int, Socket>(clients))
            {
                sendMsg(client.Key, msg, bytesType);
            }
        }

        /// <summary>
        /// 发送消息给指定客户端
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="bs"></param>
        void sendMsg(int cid, byte[] bs, int bytesType)
        {
            // Sends three blocking writes in the same layout tryGetMsg reads: payload length,
            // type, then payload. The ints use BitConverter's machine byte order.
            Socket myClientSocket = clients[cid];
            print("myClientSocket.Connected:  " + myClientSocket.Connected + " ,  Available: " + myClientSocket.Available);
            try
            {
                myClientSocket.Send(BitConverter.GetBytes(bs.Length));
                myClientSocket.Send(BitConverter.GetBytes(bytesType));
                myClientSocket.Send(bs);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
                // The client is dropped only if the socket reports it is no longer connected;
                // other send errors are just logged.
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



        public void CloseSocket()
        {
            print("CloseSocket!!!");
            // Does nothing before the first client has been accepted.
            if (serverRevSocket == null) { return; }


            // A Shutdown error is logged and the socket is still closed, so the rest of the reset
            // always runs.
            try { serverRevSocket.Shutdown(SocketShutdown.Both); } catch (Exception e) { Debug.LogException(e); }
            serverRevSocket.Close();
            clients.Remove(0);
            clientConnected = false;
            // Reactivating the broadcaster runs its OnEnable, which starts announcing again, and a
            // fresh accept waits for the next client.
            serverBroadcast.SetActive(true);
            ServerReAccept();

            // Clears bytes left by the old client so they cannot be read as the start of the new
            // client's stream.
            if (que.Count != 0) { que.Clear(); }

        }


        void OnApplicationPause(bool pauseStatus)
        {
            // Pausing drops the client. If a client was accepted while paused and Update never
            // handled it, that connection is discarded on resume and accepting restarts.
            if (pauseStatus == true)
            {
                CloseSocket();
            }
            else if (firstClientConnected == true)
            {
                firstClientConnected = false;
 
                serverRevSocket.Close();
                clients.Remove(0); 

                clientConnected = false;
                serverBroadcast.SetActive(true);
                ServerReAccept();
            }

        }


        private void OnDestroy()
        {
            print("OnDestroy!!!!!!!!!!");
            // Closing the listener ends any pending accept; Accept catches the resulting
            // exception.
            serverSocket.Close();
            if (serverRevSocket != null)
            {
                try { serverRevSocket.Shutdown(SocketShutdown.Both); } catch { }
                serverRevSocket.Close();
            }
        }
    }

    /// <summary>
    /// One parsed frame: payload length, type (0 image, 1 command) and payload bytes.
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
    /// Announces this device over UDP while enabled: the address text is sent once, then resent
    /// every two seconds from a background thread.
    /// </summary>
    public class SvrBroadcast : MonoBehaviour
    {
        Thread thread1;
        private Socket serverSocket;


        static Socket sock;
        static IPEndPoint iep1;
        static byte[] data;

        public string host = "0.0.0.0";

        private void OnEnable()
        {
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);

            string name = Dns.GetHostName();
            //本机所有ip地址 
            IPAddress[] addressList = Dns.GetHostAddresses(name);
            string tempStr = string.Empty;
            // Uses the first IPv4 address of this host that is not loopback.
            for (int i = 0; i < addressList.Length; i++)
            {
                if (addressList[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(addressList[i]))
                {
                    print(addressList[i].ToString());
                    tempStr = addressList[i].ToString();
                    break;
                }
            }
            // With no such address the method returns early, so nothing is sent and no thread
            // starts.
            if (tempStr == string.Empty) { return; }

            string deviceModel = SystemInfo.deviceModel;
            // Payload is the address, then "*DeviceName:*", then the device model, in the platform
            // default encoding.
            data = Encoding.Default.GetBytes(tempStr + "*DeviceName:*" + deviceModel);

            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);//设置socket广播模式
            sock.SendTo(data, iep1);           //广播出去

            startBroadcast = true;
            thread1 = new Thread(new ThreadStart(BroadcastMessage));
            thread1.Start();
        }

  
        /// <summary>
        /// Loop flag for the sender thread; StopBroadcast clears it, and the thread checks it
        /// between sends.
        /// </summary>
        bool startBroadcast;

        void BroadcastMessage()
        {
            while (startBroadcast==true)
            {
            sock.SendTo(data, iep1);
            Thread.Sleep(2000);
            print("send!!!!!!");
            }
        }

        /// <summary>
        /// Reached by SendMessage from ServerForCamera on ClientReady. It stops the loop and closes
        /// the socket.
        /// </summary>
        void StopBroadcast()
        {
            startBroadcast = false;

            sock.Close();
            print("StopBroadcast!!!!!!");
        }

        // Update is called once per frame
        void Update()
        {
 
        }

        void OnApplicationPause(bool pauseStatus)
        {
        }

        private void OnDisable()
        {
            // Disabling aborts a still-running sender thread and closes its socket; CloseSocket
            // later re-enables the component, which opens a new socket and thread.
            if (thread1 != null && thread1.IsAlive == true )
            {
                thread1.Abort();
                sock.Close();
                print("OnDisable!!!!!!");
            }
        }
    }
}
