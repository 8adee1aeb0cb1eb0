/*
 * Runs a camera-driven mini game in which a coloured object shown to the camera unlocks a model
 * and then a short score game. Frames come from a local webcam through WebCamTextureToMatSample or
 * from a phone that connects over TCP to ServerForCamera. Each frame is mirrored, cropped to 16:9
 * when it is 4:3, shrunk to 160x90 and tested for a colour blob inside a mask made from the alpha
 * channel of the lesson's target image. Models, textures and audio load by coroutine from an
 * AssetBundle or from Resources, and loadingOver holds Update back until they are ready. Animator
 * state changes drive the flow: "over" reveals the model and effects, and "yidong" adds the
 * Gongji, CreatChongziCtrl and GameControl components that run the scored round. ScoreMananger
 * counts down and rates the round, and SvrBroadcast announces the host address over UDP so a phone
 * can find the server.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System;
using OpenCVForUnity;
using OpenCVForUnitySample;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LitJson;

/// <summary>
/// Scene controller reached through the static Instance. Start copies configuration by reflection
/// and starts the loading coroutines. Update then handles input every frame, and once loadingOver
/// is true it also captures frames, runs detection and checks animator states. The nested
/// components below call back through Instance for chongzi, gameAS and GameAudioPlay.
/// </summary>
public class SGGameManager1 : MonoBehaviour {
    
    /// <summary>
    /// Assigned in Awake. The nested CreatChongziCtrl and Chongzi read it without checking it, so
    /// it must be set before they run.
    /// </summary>
    public static SGGameManager1 Instance;
    

    /// <summary>
    /// Added in Start only when a webcam exists and the stored camera flag equals "true". Otherwise
    /// it stays null and camServer supplies the frames.
    /// </summary>
    public WebCamTextureToMatSample quadQTMat;
    /// <summary>
    /// Holds the current frame and is overwritten every Update from whichever source is active. It
    /// is then mirrored in place before detection reads it.
    /// </summary>
    public Mat rgbMat;

    //音乐播放器
    public AudioSource effectAS1, effectAS2, effectAS3, effectAS4, bgmAS;
    
    public GameObject quitImg;
    public GameObject quitBtn, cancelBtn;

    public GameObject modelCamera, mcamPlane, bgPlane, previewPlane;
    public GameObject mainCamera;
    public GameObject targetPlane;
    public GameObject Quad;
    public GameObject jdtModel,smkModel;
    public GameObject model;
    public GameObject chongzi;
    public GameObject background;
    public GameObject loadingImg, cameraLostImg, gameUI;
    public GameObject effect1, effect2, effect3, effect4;

    /// <summary>
    /// Kept as a field so that UnloadResources can unload the same bundle when the scene is left.
    /// </summary>
    private WWW resBundle;  //模型的AssetBundle
    private UnityEngine.Object resources;  //模型的preb
    private UnityEngine.Object modelPreb;  //模型的preb

    /// <summary>
    /// Fixed to 1 in Start. It builds the Resources paths "SGGame/&lt;n&gt;/..." and the bundle key
    /// "AB&lt;n&gt;", so lesson 1 reads aBURLJd["GAMESG"]["AB1"].
    /// </summary>
    private int openedLessonNum;   //进入的课程
    private int openedLevelNum;  //进入的关卡

    Component gameObjectManagerComp;
    /// <summary>
    /// The loaders key each clip by its own asset name. Dictionary.Add throws if two clips share a
    /// name, and lookups such as audioDict["try"] throw KeyNotFoundException when a clip was never
    /// loaded.
    /// </summary>
    public Dictionary<string, AudioClip> audioDict;

  
    // 模型材质
    public Material faceMaterial;

    // target纹理
    public Texture2D[] targetImgTexture;


    
    Texture2D texture;
    Texture2D previewTexture;
    /// <summary>
    /// Key of the PlayerPrefs entry whose JSON string is parsed into aBURLJd when the reflection
    /// copy left that field null.
    /// </summary>
    private string ABJdOfStrStr = "ABJdOfStr";  //保存json<string>的 key   
    /// <summary>
    /// Read as aBURLJd["GAMESG"]["AB&lt;n&gt;"] for the lesson bundle and
    /// aBURLJd["GAMESG"]["GAMEUI"] for the UI bundle. Both lookups run even when abLocalDownload
    /// later replaces the path.
    /// </summary>
    public JsonData aBURLJd;                       //读取保存的assetbundle jason本地文件
    public bool abLocalDownload;                     //true:本地测试; false:下载online

    /// <summary>
    /// Chooses the loader: true uses Resources.Load under "SGGame/", false uses the lesson
    /// AssetBundle. LoadingGameUIPrefab follows the same choice.
    /// </summary>
    public bool resourceDownload;                  //标记 从资源 加载

    public AudioSource gameAS;                    //游戏中 音频

    private string openedLessonNumStr = "OpenedLessonNum";      //进入的课程

    /// <summary>
    /// Stays null until the first frame at least 160 pixels wide arrives. Its null check therefore
    /// doubles as the one-time setup flag for the textures, targetPlane scale and targetMat.
    /// </summary>
    Color32[] colors;
    /// <summary>
    /// A 160x90 single-channel mask built by SetTargetRect. It is 255 where the template t3 is
    /// transparent and 0 elsewhere, and it limits both ColorTrack and DetectColor.
    /// </summary>
    Mat targetMat;

    

    /// <summary>
    /// Set by ColorFoundedFunc, after which Update stops running colour detection.
    /// </summary>
    bool foundedTagetColor;
    
    /// <summary>
    /// Set only at the end of a successful load. Until then Update returns right after InputDetect.
    /// </summary>
    bool loadingOver;                          //打开课程的资源已经加载完成
    bool setGameControl;
    /// <summary>
    /// Set when the model animator enters "yidong". Update then runs its one-time start block,
    /// guarded by setGameControl.
    /// </summary>
    bool isModelShowOver;
    

    //加载目标检测
    CascadeClassifier cascade;
    MatOfRect faces;
    OpenCVForUnity.Rect[] faceRects;

    private float faceFoundTime;
    public Sprite objSprite;

    private AnimatorStateInfo modelAniState;
    /// <summary>
    /// Fullpath hash of the state handled last. The starting value of 1 makes the first observed
    /// state count as a change.
    /// </summary>
    private int modelAniStateIndex = 1;
    private AnimatorStateInfo jdtAniState;
    private int jdtAniStateIndex = 1;
    /// <summary>
    /// Seconds of continuous detection. It rises by frame time and falls twice as fast when the
    /// colour is lost.
    /// </summary>
    float foundedTime;

    public Material hua1Material, hua2Material;

    public ServerForCamera camServer;
    public GameObject serverForCameraObj, broadCastObj;
    public bool openCamServer;
    public GameObject cameraLostImg_abc;
    public GameObject cameraLost_aBtn,cameraLost_bBtn,cameraLost_cBtn,cameraLost_erweimaImg;

    /// <summary>
    /// PlayerPrefs keys. The camera flag is compared with the string "true", and the other three
    /// are written before leaving the scene.
    /// </summary>
    string LeTVCameraCheckStr = "IsLetvCameraFound";      //乐开机存储 乐摄像头是否连接上了pc的
    string isGameBackToLevelStr = "IsGameBackToLevel";    //游戏首页在战斗中 是否退出了
    string isGameOutedStr = "IsGameOuted";    //战斗中是否退出
    string gameOutedToSelectStr = "GameOutedToSelect";    //游戏首页退出后 加载的选择界面


    void Awake(){
        // A value of -1 is Unity's SleepTimeout.NeverSleep, so the screen stays on during play.
        Screen.sleepTimeout =-1;
        Instance = this;
    }
    void Start () {
        // These are allocated before GetGameObjectFromManager starts the loaders, which write into
        // them. A same-named public field on GameObjMagSG would replace them during the reflection
        // copy.
        targetImgTexture = new Texture2D[10];
        audioDict = new Dictionary<string, AudioClip>();

        openedLessonNum = 1;

        GetGameObjectFromManager();

        // Read after the reflection copy, which can supply modelCamera.
        gameAS = modelCamera.GetComponent<AudioSource>();
        rgbMat = new Mat();

        // Uses the phone server when there is no webcam or when the stored flag is anything but
        // "true", including a missing key, which reads as an empty string.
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

        // Unmirrored texture scale for the local camera. The first phone frame switches it and the
        // Quad to (-1,1).
        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1,1);

        
    }
	
    void Update () {
        InputDetect();

        if (loadingOver == false)
        {
            return;
        }
        // One-time start, reached after the model animation reports "yidong". It plays the "try"
        // clip, loops background music and adds the gameplay components.
        if (setGameControl == false && isModelShowOver)
        {
            setGameControl = true;
            gameAS.clip = audioDict["try"];
            gameAS.Play();
            bgmAS.loop = true;
            bgmAS.Play();
            AddComponentToModel();
        }
        // Continues only when one of the sources has data. Before that, only modelAnimationContorl
        // below runs.
        if ((quadQTMat != null && quadQTMat.rgbaMat != null) || (camServer != null && camServer.texture != null))
        {
           
            // A connected phone wins over a local webcam. Its JPEG or PNG frame, decoded into
            // camServer.texture by ServerForCamera.Update, is converted through a temporary RGBA
            // Mat that is released at once.
            if (camServer !=null && camServer.clientConnected )    //使用手机摄像头的情况
            {
                Mat tempMat = new Mat(camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
                Utils.texture2DToMat(camServer.texture, tempMat);

                tempMat.copyTo(rgbMat);
                tempMat.release();
                // The first phone frame hides the camera-lost panel and sets the orthographic size
                // to 180. It binds the Quad to the phone texture only once, mirrored horizontally
                // with targetPlane to match.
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
            else if (WebCamTexture.devices.Length != 0 && PlayerPrefs.GetString(LeTVCameraCheckStr) == "true")    //条件允许连pc的摄像头
            {
                // Local webcam path. The sample component's RGBA Mat is copied so that the
                // in-place flip below does not touch its buffer.
                quadQTMat.rgbaMat.copyTo(rgbMat);
            }
            else
            {
                // A phone server exists but no client is connected. The lost panel is shown and
                // the whole frame is skipped, including modelAnimationContorl.
                if (!cameraLostImg.activeSelf)
                {
                    cameraLostImg.SetActive(true);
                }
                return;
            }

            // A flip code of 1 mirrors around the vertical axis, so the picture behaves like a
            // mirror for the player.
            Core.flip(rgbMat, rgbMat, 1);

            if (colors == null)
            {
                // Frames narrower than 160 are ignored. An example is the 1x1 placeholder texture
                // that ServerForCamera creates before any image arrives.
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
                // A Unity Plane mesh is 10 units wide while a Quad is 1, so dividing the Quad's
                // scale by 10 makes targetPlane cover the same area.
                targetPlane.transform.localScale = new Vector3(Quad.transform.localScale.x / 10, 1, Quad.transform.localScale.y / 10);

                // Needs targetImgTexture[2], which is loaded before loadingOver becomes true. This
                // method is only reached after that point.
                SetTargetRect();

            }
            if (!foundedTagetColor)
            {
                // A 4:3 frame (ratio 1.333) gets a centred 16:9 band cut out. Any other ratio is
                // squeezed straight to 160x90, matching the cropping SetTargetRect applies to the
                // mask.
                float ratio = (float)rgbMat.width() / (float)rgbMat.height();
                Mat tempMat;
                if (ratio <= 1.4 && ratio >= 1.3)
                {
                    // Worked example for 640x480: the band height is 0.5625*640 = 360, y =
                    // (480-360)/2 = 60, and the rect is (0,60,640,360), which is then resized to
                    // 160x90.
                    int y = (int)(rgbMat.height() - 0.5625f * rgbMat.width()) / 2;
                    OpenCVForUnity.Rect rect = new OpenCVForUnity.Rect(0, y, rgbMat.width(), (int)(0.5625f * rgbMat.width()));
                    tempMat = new Mat(rgbMat, rect);
                    Imgproc.resize(tempMat, tempMat, new Size(160, 90));
                   

                }
                else
                {
                    tempMat = new Mat();
                    Imgproc.resize(rgbMat, tempMat, new Size(160, 90));
                }
                // Colour detection must hold for more than 0.2 s before the animator's "found"
                // flag is set. At 60 fps that is about 13 frames.
                if (DetectColor(tempMat, "orange"))
                {
                    // Growth stops once past 0.2, so the total stays just above the threshold and
                    // takes only a short loss to fall back.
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
                    // Loss drains at double rate, so 0.21 s of detection empties in about 0.1 s.
                    // "found" is cleared and the sound stopped only when the total reaches 0.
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
                // Watches the progress model's animator, whose "over" state calls ColorFoundedFunc
                // and ends detection.
                jdtModelAnimationContorl();
            }
        }

        // Runs every frame after loading, so "yidong" and the later states are caught even after
        // detection has ended.
        modelAnimationContorl();
    }
    //使用 server camera的话 做连接手机摄像头的设置
    void initServerCamera()
    {
        // Three layouts of the camera-lost panel are tried in order: the a/b/c button variant,
        // then a prebuilt notice text, and otherwise a notice Text built at runtime. A server is
        // started in every case.
        if (cameraLostImg.transform.Find("cameraLostImg_abc") != null)
        {
            cameraLostImg_abc = cameraLostImg.transform.Find("cameraLostImg_abc").gameObject;
            cameraLostImg_abc.SetActive(true);
            cameraLost_aBtn = cameraLostImg_abc.transform.Find("cameraLost_aBtn").gameObject;
            cameraLost_bBtn = cameraLostImg_abc.transform.Find("cameraLost_bBtn").gameObject;
            cameraLost_cBtn = cameraLostImg_abc.transform.Find("cameraLost_cBtn").gameObject;
            cameraLost_erweimaImg = cameraLostImg_abc.transform.Find("cameraLost_erweimaImg").gameObject;
            cameraLost_aBtn.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(ShowPurchasePage);
            cameraLost_bBtn.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(quitBtnEneter);
            cameraLost_cBtn.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(ShowErWeiMa);

            // Selecting the first button lets the confirm keys handled in InputDetect click it
            // without a pointer.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(cameraLost_aBtn);
        }
        else if (cameraLostImg.transform.Find("noticeText_tongping") != null)
        {
            cameraLostImg.transform.Find("noticeText_tongping").gameObject.SetActive(true);
        }
        else
        {
            GameObject noticeText = new GameObject("noticeText");
            UnityEngine.UI.Text noticeContent = noticeText.AddComponent<UnityEngine.UI.Text>();
            // The font is borrowed from the first Text under the panel. The true argument includes
            // inactive children.
            noticeContent.font = cameraLostImg.GetComponentsInChildren<UnityEngine.UI.Text>(true)[0].font;
            noticeContent.fontSize = 15;
            noticeContent.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
            noticeContent.transform.parent = cameraLostImg.transform;
            noticeText.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-60, -140, 0);
            noticeText.GetComponent<RectTransform>().sizeDelta = new Vector2(317f, 75f);

            noticeText.transform.localScale = new Vector3(1, 1, 1);
        }

        // The server runs on its own GameObject. Its Awake creates the UDP broadcaster child, and
        // its Start opens the TCP listener.
        serverForCameraObj = new GameObject("ServerForCamera");
        camServer = serverForCameraObj.AddComponent<ServerForCamera>();
    }
    void InputDetect()
    {
        // Escape is ignored while loading or on the win screen. On the camera-lost panel it leaves
        // the game at once, and otherwise it toggles the quit dialog with focus on Cancel.
        if(Input.GetKeyUp(KeyCode.Escape))      
        {
            if (loadingImg.activeSelf)  //加载场景过程中按返回 不起作用 
            {
                return;
            }
            if (gameUI.transform.Find("winImg").gameObject.activeSelf)  //成功时 返回无用
            {
                return;
            }
            if (cameraLostImg.gameObject.activeSelf)  //无摄影机时
            {
               
                quitBtnEneter();
                return;
            }

            if (quitImg.activeSelf)
            {
                quitImg.SetActive(false);
            }
            else
            {
                quitImg.SetActive(true);
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(cancelBtn);
            }
        }

        // Key code 10, A and L all act as confirm and click whatever button the EventSystem has
        // selected. A selected object without a Button component makes the call throw.
        if (Input.GetKeyUp((KeyCode)10) || Input.GetKeyUp(KeyCode.A) || Input.GetKeyUp(KeyCode.L))
        {
            if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null)
            {
                UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            }
           
        }


    }
    public void SetTargetRect()
    {
        // The template t3 is converted to a four-channel Mat, and split keeps only the alpha
        // channel, index 3, as the mask source.
        Mat tempGrayMat = new Mat(targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
        Utils.texture2DToMat(targetImgTexture[2], tempGrayMat);
        List<Mat> tempGrayList = new List<Mat>();
        Core.split(tempGrayMat, tempGrayList);
        targetMat = tempGrayList[3];
        // With the inverted binary threshold at 8, alpha 0..8 becomes 255 and alpha 9..255 becomes
        // 0. The mask therefore marks the template's transparent area.
        Imgproc.threshold(targetMat, targetMat, 8, 255, Imgproc.THRESH_BINARY_INV);

        float ratio = (float)targetMat.width() / (float)targetMat.height();
        Mat tempMat;
        // Applies the same 4:3 to 16:9 crop as Update so that the mask lines up with the camera
        // frame. For a 640x480 template the band is (0,60,640,360).
        if (ratio <= 1.4 && ratio >= 1.3)
        {
            int x = (int)(targetMat.height() - 0.5625f * targetMat.width()) / 2;
            OpenCVForUnity.Rect rect = new OpenCVForUnity.Rect(0, x, targetMat.width(), (int)(0.5625f * targetMat.width()));
            print(x + "  , " + (16 / 9f) + "  ,  " + targetMat.width() + " , " + targetMat.height() + "  ,  " + rect);
            tempMat = new Mat(targetMat, rect);

        }
        else
        {
            tempMat = targetMat;
        }
        targetMat = tempMat;

        // Resizes to 160x90 so that the mask matches the reduced frame. ColorTrack and DetectColor
        // both use it as a copyTo mask, which requires equal sizes.
        Imgproc.resize(targetMat, targetMat, new Size(160, 90));
    }
    /// <summary>
    /// The result is true only when the masked, inverted colour image has exactly one outer region
    /// and more than one contour in all. That shape is one light region with at least one dark
    /// hole, where the tracked colour sits inside the transparent window.
    /// </summary>
    public bool DetectColor(Mat srcMat, string trackColor)
    {
        bool isDeteced = false;

        Mat trackMat = ColorTrack(srcMat, trackColor);
        //保存移动体与目标区域交集所有颜色
        Mat maskMat = new Mat();
        // Pixels outside targetMat come out 0, so only the template's transparent window is
        // considered.
        trackMat.copyTo(maskMat, targetMat);

        Mat tempMat = new Mat();
        maskMat.copyTo(tempMat);

        List<MatOfPoint> trackContours = new List<MatOfPoint>();
        Mat hierarchy = new Mat();
        // RETR_CCOMP returns outer contours together with their holes. RETR_EXTERNAL on the copy
        // returns outer contours only, and comparing the two counts detects holes.
        Imgproc.findContours(maskMat, trackContours, hierarchy, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);

        List<MatOfPoint> contours = new List<MatOfPoint>();
        Mat maskHierarchy = new Mat();
        Imgproc.findContours(tempMat, contours, maskHierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

        // Example: a clear window with one orange patch inside it gives one outer contour and one
        // hole, so the counts are 2 and 1 and the result is true. Two separate light regions fail
        // because the outer count is 2.
        if (trackContours.Count > 1 && contours.Count == 1)
        {
            isDeteced = true;
        }
        return isDeteced;
    }
    /// <summary>
    /// General form of the colour mask. It resizes, converts BGR to HSV, keeps pixels inside
    /// [minScalar,maxScalar], then closes (7x7), erodes (6x6), dilates (14x14) and closes again.
    /// The result is not inverted.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar)
    {
        Mat resizeMat = new Mat();
        Mat hsvMat = new Mat();
        Mat outMat = new Mat();
		Mat brightnessMat = new Mat();
        Imgproc.resize(srcMat, resizeMat, setResize);

        Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_BGR2HSV);

        Core.inRange(hsvMat, minScalar, maxScalar, outMat);
        Mat eroElement = new Mat();
        Mat diaElement = new Mat();
        Mat diaElement2 = new Mat();
        eroElement = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7d, 7d));
        diaElement = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14d, 14d));
        diaElement2 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(6d, 6d));
        // Closing fills small gaps inside the colour region, the small erode drops specks, and the
        // larger dilate grows what is left. The final close smooths the enlarged outline.
        Imgproc.morphologyEx(outMat, outMat, Imgproc.MORPH_CLOSE, eroElement);
        Imgproc.erode(outMat, outMat, diaElement2);
        Imgproc.dilate(outMat, outMat, diaElement);
        Imgproc.morphologyEx(outMat, outMat, Imgproc.MORPH_CLOSE, eroElement);
        return outMat;

    }
    /// <summary>
    /// Returns a 160x90 mask that is 255 where the named colour is absent and 0 where it is
    /// present. DetectColor reads the colour as dark holes in that mask.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, string trackColor)
    {
        Mat sizeResize = new Mat();
        // srcMat is copied through targetMat, so pixels outside the template window become black.
        // Black has zero saturation and falls outside every range below.
        srcMat.copyTo(sizeResize, targetMat);
        Mat resizeMat = sizeResize;

        Mat brightnessMat = new Mat();
        Mat hsvMat = new Mat();
        Mat outMat = new Mat();
        // The branches differ in the channel order assumed by cvtColor as well as in their ranges.
        // An unknown colour name uses the blue settings.
        if (trackColor == "blue")
        {
            Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(100f, 72, 165), new Scalar(122f, 255, 255), outMat);
        }
        else if (trackColor == "orange")
        {

            Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(hsvMat, new Scalar(49,115,164), new Scalar(117,255,255), outMat);
        }
        else if (trackColor == "yellow")
        {
            Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(20, 55.78f, 239), new Scalar(60, 171.89f, 255), outMat);
        }
        else if (trackColor == "red")
        {
            Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_BGR2HSV);      //十字绣上下 颜色
            Core.inRange(hsvMat, new Scalar(115, 98, 0), new Scalar(141, 255, 255), outMat);
        }
        else if (trackColor == "green")
        {
            Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(hsvMat, new Scalar(35.35f,95.62f,103.59f), new Scalar(56.62f,255,255), outMat);
        }
        else
        {
            Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(100f, 72, 165), new Scalar(122f, 255, 255), outMat);
        }
        Mat eroElement = new Mat();
        Mat diaElement = new Mat();
        Mat smallEroElement = new Mat();

        eroElement = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7d, 7d));
        diaElement = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14d, 14d));
        smallEroElement = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7d, 7d));

        // Same morphology sequence as the other overload, except that the erode element here is
        // 7x7.
        Imgproc.morphologyEx(outMat, outMat, Imgproc.MORPH_CLOSE, eroElement);
        Imgproc.erode(outMat, outMat, smallEroElement);
        Imgproc.dilate(outMat, outMat, diaElement);
        Imgproc.morphologyEx(outMat, outMat, Imgproc.MORPH_CLOSE, eroElement);

        // The threshold at 0 with inversion maps 0 to 255 and anything above 0 to 0, so the colour
        // pixels become the zero-valued holes counted by DetectColor.
        Imgproc.threshold(outMat, outMat, 0, 255, Imgproc.THRESH_BINARY_INV);

        return outMat;

    }
    /// <summary>
    /// Finds the external contours of a copy of src, appends them to the caller's contours list and
    /// reports the index and area of the largest one. With no contours the result is index 0 and
    /// area 0.
    /// </summary>
    public void FindMaxContours(Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea)
    {
        double tempArea = 0;
        double tempMaxArea = 0;
        Mat hierarchy = new Mat();
        Mat tempMat = new Mat();
        src.copyTo(tempMat);
        int tempIndex = 0;
        Imgproc.findContours(tempMat, contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);
        if (contours.Count > 0)
        {
            float[] radius = new float[1];
            Point center = new Point();
            List<MatOfPoint2f> contours_poly = new List<MatOfPoint2f>();
            for (int i = 0; i < contours.Count; i++)
            {
                MatOfPoint2f temp = new MatOfPoint2f(contours[i].toArray());
                contours_poly.Add(temp);

                tempArea = Imgproc.contourArea(contours[i]);
                // The strict comparison keeps the first contour on ties, and a contour of zero
                // area never replaces the default index 0.
                if (tempArea > tempMaxArea)
                {
                    tempMaxArea = tempArea;
                    tempIndex = i;
                }
            }
        }
        maxArea = tempMaxArea;
        maxIndex = tempIndex;
    }

    public void PlayModelAnimation(){

    }
    /// <summary>
    /// Runs once when the progress animation reaches "over". It tells a connected phone that
    /// scanning is over, stops detection, hides the target and starts the reveal sequence.
    /// </summary>
    public void ColorFoundedFunc()
    {
        if(camServer !=null)
        {
            camServer.ScanOver();
        }
        foundedTagetColor = true;
        targetPlane.SetActive(false);
        // Timing of the reveal: modelCamera and effect1 at once, model after 1 s, effect2 at 2 s
        // and effect4 at 3 s. effect4 goes away at 9 s and effect2 at 30 s, and all delays are in
        // scaled time.
        StartCoroutine(WaitForSetActive(effect1, true, 0));
        StartCoroutine(WaitForSetActive(effect2, true, 2));
        StartCoroutine(WaitForSetActive(effect4, true, 3));
        StartCoroutine(WaitForSetActive(effect2, false, 30f));
        StartCoroutine(WaitForSetActive(effect4, false, 9f));
        StartCoroutine(WaitForSetActive(modelCamera, true, 0f));
        StartCoroutine(WaitForSetActive(model, true,1f));
        print("ColorFoundedFunc !!!!!!!!!");
    }
    IEnumerator WaitForPlayAS(AudioSource audioSource, float second)
    {
        yield return new WaitForSeconds(second);
        audioSource.Play();
    }
    /// <summary>
    /// Applies SetActive after the delay. Delays measured from the same call keep their order.
    /// </summary>
    IEnumerator WaitForSetActive(GameObject go,bool act, float second)
    {
        yield return new WaitForSeconds(second);
        go.SetActive(act);
    } 

    //模型的动画预设
    public void modelAnimationContorl()
    {
        // The state is handled only when its fullpath hash changes, so each entry into a state
        // acts once.
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        if (modelAniStateIndex == modelAniState.fullPathHash)
        {
            return;
        }
        if (modelAniState.IsName("yidong"))
        {
            // Unlocks the one-time game start in Update.
            isModelShowOver = true;
        }
        if (modelAniState.IsName("bianshentiaoqi"))
        {
            // Shifts background by +100 on x and shows it. The matching -100 on "luoruhaiyang"
            // puts it back, so the two states are expected in that order.
            background.transform.localPosition = new Vector3(background.transform.localPosition.x + 100f, background.transform.localPosition.y, background.transform.localPosition.z);
            background.SetActive(true);
            background.GetComponent<Animator>().SetTrigger("bg");
        }
        if (modelAniState.IsName("luoruhaiyang"))
        {
            // Hides effect2 early and two named children of bgPlane's first child, then shows
            // bgPlane.
            effect2.SetActive(false);
            bgPlane.transform.GetChild(0).Find("Water 2D Material 0").gameObject.SetActive(false);
            bgPlane.transform.GetChild(0).Find("oceanbg").gameObject.SetActive(false);
            bgPlane.SetActive(true);
            background.transform.localPosition = new Vector3(background.transform.localPosition.x - 100f, background.transform.localPosition.y, background.transform.localPosition.z);
        }
        modelAniStateIndex = modelAniState.fullPathHash;
    }
    //模型的动画预设
    public void jdtModelAnimationContorl()
    {
        // Same change detection as modelAnimationContorl. Entering "over" triggers the reveal
        // exactly once for each entry.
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


    //游戏中 音频播放 是否打断
    public void GameAudioPlay(string AudioName,bool justPlay)
    {
        // With justPlay true the current clip is cut off and replaced. With false the request is
        // dropped while something is playing, so a "shibai" miss never interrupts a "daojuchufa"
        // hit.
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
    //对按钮添加 功能
    public void SetBtnFunc()
    {
        // Called once by whichever loader finishes, including the bundle-error path. Calling it
        // again would add a second listener to each button.
        quitBtn.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(quitBtnEneter);
        cancelBtn.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(cancelBtnEneter);
    }


    /// <summary>
    /// Shared exit path. It is reached from the quit button, the camera-lost b button, Escape on
    /// the lost panel and ScoreMananger's quit via SendMessage.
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


    #region 无摄像头弹窗
    public void ShowPurchasePage()
    {
        StartCoroutine(ShowPurchasePageIE());
    }
    IEnumerator ShowPurchasePageIE()
    {
        // The two PlayerPrefs entries are written before leaving, then scene index 0 is loaded.
        PlayerPrefs.SetInt(isGameOutedStr, 2);  //标记返回到 商品详情页
        PlayerPrefs.SetString(gameOutedToSelectStr, "toolkitBtn");
        loadingImg.SetActive(true);             //加载提示
        // Yielding a frame lets the loading image render before the blocking unload and scene
        // load.
        yield return null;

        Resources.UnloadUnusedAssets();  //卸载内存中不用的资源
        yield return null;
        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
    }
    public void ShowErWeiMa()
    {
        // Focus moves to the image's first child so that the confirm keys act on it.
        cameraLost_erweimaImg.SetActive(true);
       UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(cameraLost_erweimaImg.transform.GetChild(0).gameObject);
    }
    #endregion


    //退出游戏界面时 加载游戏选择界面
    IEnumerator UnloadResources()   //Loading Levels with Scene Numbers
	{
        // Unload(false) frees the bundle data but keeps instantiated objects. The frame yield lets
        // that settle before assets are released.
        if(resBundle!=null && resBundle.assetBundle != null)
        {
            resBundle.assetBundle.Unload(false);
            yield return null;
        }
        resources = null;
        Resources.UnloadUnusedAssets();  //卸载内存中不用的资源
        yield return null;
        // Marks the return under isGameBackToLevelStr, then loads the "LevelSG" scene by name.
        PlayerPrefs.SetString(isGameBackToLevelStr, "true");
        UnityEngine.SceneManagement.SceneManager.LoadScene("LevelSG");
    }

    private void GetGameObjectFromManager()
    {
        // Finds the component on this GameObject whose type name is exactly "GameObjMagSG". It is
        // required, because the reflection loop below dereferences it.
        foreach (Component sgcomp in GetComponents<Component>())
        {
            if (sgcomp.GetType().Name == "GameObjMagSG")
            {
                gameObjectManagerComp = sgcomp;
            }
        }
        // Copies every public field whose name also exists here, whatever its type match. A value
        // of the wrong type makes SetValue throw.
        foreach (FieldInfo inf in (gameObjectManagerComp).GetType().GetFields())
        {
            foreach (FieldInfo tf in (this).GetType().GetFields())
            {
                if (inf.Name == tf.Name)
                {
                    // These two fields are copied only when their string form is non-empty. A null
                    // value would throw on ToString.
                    if (inf.Name == "ResDownLoadPath" || inf.Name == "ddGuideModelPath")
                    {
                        if (inf.GetValue(gameObjectManagerComp).ToString() != string.Empty)
                        {
                            tf.SetValue(this, inf.GetValue(gameObjectManagerComp));
                        }
                    }
                    else
                    {
                        tf.SetValue(this, inf.GetValue(gameObjectManagerComp));
                    }

                }

            }
        }
        // The model loader starts first. LoadingModelFromAssetBundle parses aBURLJd before its
        // first yield, so the UI loader started next can read it.
        if (!resourceDownload)  //Assetbundle 形式
        {
            StartCoroutine(LoadingModelFromAssetBundle());
        }
        else  //资源形式
        {
            StartCoroutine(LoadingModelFromResource());
        }
        StartCoroutine(LoadingGameUIPrefab());
    }

    //加载 游戏界面 
    IEnumerator LoadingGameUIPrefab()
    {
        // Waits one frame before loading the UI.
        yield return null; //为了 加载 游戏界面 

        if (!resourceDownload)  //Assetbundle 形式
        {
            string ResDownLoadPath = ((aBURLJd["GAMESG"]["GAMEUI"])).ToString();
            // Local testing reads a fixed "sggameui" file instead of the JSON URL.
            if (abLocalDownload == true)
            {
                ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggameui";
            }

            // Version 1 is the cache key, so an already cached copy of the same URL is reused
            // without downloading.
            WWW gameuiBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
            yield return gameuiBundle;
            // On a UI bundle failure the game leaves through quitBtnEneter after the model bundle
            // has finished.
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
            //生成模型
            gameUI = Instantiate(modelPreb) as GameObject;
            // The UI is kept inactive until GameControl.InitGameUI attaches ScoreMananger and
            // activates it.
            gameUI.SetActive(false);
            yield return null;
            modelPreb = null;

            // The UI is placed beside quitImg under the same parent and reset to the parent's
            // origin at unit scale.
            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0, 0, 0);
            gameUI.transform.localScale = new Vector3(1, 1, 1);

            // Unload(false) keeps the instantiated UI while freeing the bundle.
            gameuiBundle.assetBundle.Unload(false);
        }
        else //资源形式
        {
            // Same UI set-up from Resources, without the cache or error handling.
            this.modelPreb = Resources.Load("SGGame/GameUI/gameUI", typeof(GameObject));
            gameUI = Instantiate(this.modelPreb) as GameObject;
            gameUI.SetActive(false);
            yield return null;
            this.modelPreb = null;

            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0, 0, 0);
            gameUI.transform.localScale = new Vector3(1, 1, 1);
        }
    }

    
    //下载游戏资源
    IEnumerator LoadingModelFromResource()
    {
        //union
        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/BigFish", typeof(GameObject));
        // Each prefab from SGGame/<lesson>/Model is instantiated and parented under modelCamera
        // with a fixed local pose. Lesson 1 starts with SGGame/1/Model/BigFish.
        model = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;
        model.transform.parent = modelCamera.transform;
        model.transform.localPosition = new Vector3(0f, -0.075f, 0.8f);
        model.transform.localEulerAngles = new Vector3(0, -180, 0);
        model.transform.localScale = new Vector3(1, 1, 1);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/BackGround", typeof(GameObject));
        background = Instantiate(modelPreb) as GameObject;
        background.SetActive(false);
        yield return null;
        modelPreb = null;
        background.transform.parent = modelCamera.transform;
        background.transform.localPosition = new Vector3(0f, -1.4f, 18.63f);
        background.transform.localEulerAngles = new Vector3(0, 180, 0);
        background.transform.localScale = new Vector3(20f, 20f, 1f);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/SmallFish", typeof(GameObject));
        // Kept inactive as a template. CreatChongziCtrl clones and activates it every three
        // seconds.
        chongzi = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;
        chongzi.transform.parent = modelCamera.transform;
        chongzi.SetActive(false);

        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        //纹理
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/t1", typeof(Texture2D));
        yield return null;
        // Index 0 (t1) becomes the visible target texture, and index 2 (t3) is the source of the
        // detection mask in SetTargetRect.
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

        //audio
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/zhichulai", typeof(AudioClip));
        yield return null;
        AudioClip audio1 = resources as AudioClip;
        resources = null;
        yield return null;
        // Clips are keyed by asset name, so later lookups of "try", "daojuchufa", "shibai" and
        // "greatending" depend on those names matching.
        audioDict.Add(audio1.name, audio1);
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/greatending", typeof(AudioClip));
        yield return null;
        AudioClip audio3 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio3.name, audio3);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/daojuchufa", typeof(AudioClip));
        yield return null;
        AudioClip daojuchufa = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(daojuchufa.name, daojuchufa);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/shibai", typeof(AudioClip));
        yield return null;
        AudioClip shibai = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(shibai.name, shibai);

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

        // Background music and the opening clip are assigned here. Update later switches gameAS to
        // "try".
        bgmAS.clip = audioDict[audio6.name];
        gameAS.clip = audioDict[audio1.name];

        SetBtnFunc();

        // Set before the loading image is hidden, so Update starts processing from the next frame.
        loadingOver = true;

        // Shows t1 on the target plane. The phone's "GetTempletImg" request sends this texture.
        targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];

        loadingImg.SetActive(false);
    }
    IEnumerator LoadingModelFromAssetBundle()
    {
      
        // Used only when the reflection copy left aBURLJd empty. An empty or invalid stored string
        // makes JsonMapper throw.
        if (aBURLJd == null)
        {
            aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));
        }

        print("openedLessonNum:  " + openedLessonNum);
        string ResDownLoadPath = ((aBURLJd["GAMESG"]["AB" + openedLessonNum])).ToString();
        if (abLocalDownload == true)
        {
            ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggame" + openedLessonNum + "ab";
        }

        // Cached under version 1, so the same URL is downloaded only once.
        resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);    //用 WWW.LoadFromCacheOrDownload  加载：  .assetBundle.LoadAssetAsync();
        yield return resBundle;
        // On failure the buttons are wired and the loading image is hidden, but loadingOver stays
        // false. Update then handles input only, so Escape still reaches the quit dialog.
        if (resBundle.error != null)
        {
            Debug.Log("ab 加载 出错  !!!!!   " + resBundle.error);
            SetBtnFunc();
            loadingImg.SetActive(false);
            yield break;
        }

        // Same sequence as LoadingModelFromResource, except that assets come from the bundle by
        // name and prefabs load asynchronously.
        if (resBundle.isDone)
        {
            //union 通用处理
            AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("BigFish", typeof(GameObject));
            yield return modelPrebReq;

            modelPreb = modelPrebReq.asset;
            model = Instantiate(modelPreb) as GameObject;
            yield return null;
            modelPreb = null;
            model.transform.parent = modelCamera.transform;
            model.transform.localPosition = new Vector3(0f, -0.075f, 0.8f);
            model.transform.localEulerAngles = new Vector3(0, -180, 0);
            model.transform.localScale = new Vector3(1, 1, 1);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("BackGround", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            background = Instantiate(modelPreb) as GameObject;
            background.SetActive(false);
            yield return null;
            modelPreb = null;
            background.transform.parent = modelCamera.transform;
            background.transform.localPosition = new Vector3(0f, -1.4f, 18.63f);
            background.transform.localEulerAngles = new Vector3(0, 180, 0);
            background.transform.localScale = new Vector3(20f, 20f, 1f);
            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("SmallFish", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            chongzi = Instantiate(modelPreb) as GameObject;
            chongzi.SetActive(false);
            yield return null;
            modelPreb = null;

            modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

            //纹理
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

            resources = resBundle.assetBundle.LoadAsset("shibai", typeof(AudioClip));
            yield return null;
            AudioClip shibai = resources as AudioClip;
            resources = null;
            yield return null;
            audioDict.Add(shibai.name, shibai);

            resources = resBundle.assetBundle.LoadAsset("daojuchufa", typeof(AudioClip));
            yield return null;
            AudioClip  audiodaoju1 = resources as AudioClip;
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

            bgmAS.clip = audioDict[audio6.name];
            gameAS.clip = audioDict[audio1.name];

            SetBtnFunc();

            // From here Update starts capturing frames.
            loadingOver = true;

            targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];

            yield return null;
            loadingImg.SetActive(false);

            // Unload(false) keeps the loaded textures, clips and instances usable after the bundle
            // data is released.
            resBundle.assetBundle.Unload(false);
            print("AB loadingOver");
        }
    }             

    public void AddComponentToModel()
    {
        // Gongji lets the player move the model, CreatChongziCtrl spawns the moving targets and
        // GameControl activates the score UI. All three check GameControl.gameControl.isGameOver.
        model.AddComponent<Gongji>();
        background.AddComponent<CreatChongziCtrl>();
        gameObject.AddComponent<GameControl>();
    }
    IEnumerator StartGameCoroutine()
    {
        // Waits for the length of the current gameAS clip and does nothing after that.
        yield return new WaitForSeconds(Instance.gameAS.clip.length);
    }

    /// <summary>
    /// Player-controlled model. It publishes a static instance that Chongzi measures distances
    /// against, and it moves vertically with the arrow keys until the game is over.
    /// </summary>
    public class Gongji : MonoBehaviour
    {
        public static Gongji instance;
        void Start()
        {

            instance = this;
            // Zeroes the rotation of any object named "Directional Light".
            if (GameObject.Find("Directional Light") != null)
            {
                GameObject.Find("Directional Light").transform.localEulerAngles = new Vector3(0, 0, 0);
            }

            // The model shrinks to 0.6 and moves left to x = -0.1, the column that passing Chongzi
            // instances are tested against.
            gameObject.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
            gameObject.transform.localPosition = new Vector3(-0.1f, 0, 0.8f);
        }

        void Update()
        {
            if (GameControl.gameControl.isGameOver)
            {
                return;
            }
            // Each held frame moves 0.005 units along the local y axis. The bounds are checked
            // before the move, so the top can overshoot slightly: y = 0.048 goes to 0.053.
            if (Input.GetKey(KeyCode.UpArrow))
            {
                if (transform.localPosition.y < 0.05f)
                {
                    transform.Translate(Vector3.up * 0.01f / 2);
                }
            }
            if (Input.GetKey(KeyCode.DownArrow))
            {
                if (transform.localPosition.y > -0.120f)
                {
                    transform.Translate(Vector3.down * 0.01f / 2);
                }
            }

        }


        /// <summary>
        /// After 0.4 s, deactivates and destroys the grandparent of go, then adds a point.
        /// </summary>
        IEnumerator waitforfalse(GameObject go)
        {
            yield return new WaitForSeconds(0.4f);
            go.transform.parent.transform.parent.gameObject.SetActive(false);
            Destroy(go.transform.parent.transform.parent.gameObject);
            ScoreMananger.Instance.addPoint();
        }
    }
    /// <summary>
    /// Spawner attached to background. It clones SGGameManager1.Instance.chongzi into background's
    /// parent every three seconds of fixed-step time until the game ends.
    /// </summary>
    public class CreatChongziCtrl : MonoBehaviour
    {
        void Start()
        {

        }

        private float timer;
        void FixedUpdate()
        {
            if (GameControl.gameControl.isGameOver)
            {
                return;
            }
            // Inside FixedUpdate, Time.deltaTime is the fixed step, so with the default 0.02 s a
            // spawn happens on about the 151st step.
            timer += Time.deltaTime;
            if (timer > 3f)
            {
                GameObject go = GameObject.Instantiate(SGGameManager1.Instance.chongzi) as GameObject;
                go.SetActive(true);
                go.transform.parent = this.transform.parent;
                go.transform.localEulerAngles = new Vector3(0, 180f, 0);
                go.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);

                // The integer overload of Random.Range excludes its maximum, so the choice is 0 or
                // 1. That picks the lower lane (y -0.09) or the upper lane (y 0.05), both
                // reachable by Gongji's movement range.
                switch (UnityEngine.Random.Range(0, 2))
                {
                    case 0:
                        go.transform.localPosition = new Vector3(0.35f, -0.09f, 0.6f);
                        break;
                    case 1:
                        go.transform.localPosition = new Vector3(0.35f, 0.05f, 0.6f);
                        break;
                }
                // Each clone receives its own Chongzi behaviour, which moves and scores it.
                go.AddComponent<Chongzi>();

                timer = 0;
            }


        }

    }
    /// <summary>
    /// One moving target. It drifts past Gongji, scores a point once if caught and loses a point
    /// once if it gets past uncaught, then destroys itself.
    /// </summary>
    public class Chongzi : MonoBehaviour
    {
        /// <summary>
        /// saved and outed make each outcome fire at most once per instance.
        /// </summary>
        bool saved = false, outed = false;
        void FixedUpdate()
        {
            // Ending the game removes every remaining target.
            if (GameControl.gameControl.isGameOver)
            {
                Destroy(this.gameObject);
                return;
            }
            // The 180° yaw makes local +x point toward the parent's -x, so the target moves left
            // at about 0.094 units per second. From x 0.35 it reaches the miss line at -0.12 after
            // about 5 s.
            transform.Translate(Time.deltaTime / 10.6f, 0.0f, 0.0f);

            // Only x and y of local positions are compared. This works because the target and
            // Gongji share modelCamera as parent, and anything closer than 0.06 counts as a catch.
            if (Vector2.Distance(this.transform.localPosition, Gongji.instance.transform.localPosition) < 0.06f)
            {
                if (!saved)
                {
                    Gongji.instance.gameObject.GetComponent<Animator>().SetTrigger("hit");
                    this.gameObject.GetComponent<Animator>().SetTrigger("saved");
                    SGGameManager1.Instance.GameAudioPlay("daojuchufa", true);
                    ScoreMananger.Instance.addPoint();
                    saved = true;
                }
            }
            // Past x -0.12 without a catch, the target is counted as missed once. It plays
            // "shibai" without interrupting other audio and removes a point.
            if (this.transform.localPosition.x < -0.12f)
            {
                if (!saved && !outed)
                {
                    outed = true;
                    this.gameObject.GetComponent<Animator>().SetTrigger("catched");
                    SGGameManager1.Instance.GameAudioPlay("shibai", false);
                    ScoreMananger.Instance.subPoint();
                }

            }

            // Destroyed once well off screen at x -0.4.
            if (this.transform.localPosition.x < -0.4f)
            {
                Destroy(this.gameObject);

            }

        }


    }

    /// <summary>
    /// Score and countdown UI. It is added to gameUI while gameUI is inactive, so its Awake and
    /// OnEnable run only when GameControl activates it after setting gameManager.
    /// </summary>
    public class ScoreMananger : MonoBehaviour
    {
        public static ScoreMananger Instance;

        public GameObject gameManager, quitImg, timeSlider, rightTopImg, winImg, pointText, win_quite, win_again;
        public GameObject score, objectImg, objImg, scoreText;
        public Sprite objSprite;

        public bool isGameStart;

        /// <summary>
        /// Never negative, because subPoint only decrements above zero.
        /// </summary>
        public int point;

        bool greatEnding;
        // Use this for initialization
        void Awake()
        {
            // SetValue must run first, because it fills the button, text and slider fields used
            // below and in OnEnable.
            Instance = this;
            SetValue();
            win_quite.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(QuitBtnEnter);
            win_again.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(AgainBtnEnter);
            isGameStart = true;
        }


        /// <summary>
        /// Every activation resets the score and starts a new countdown.
        /// </summary>
        void OnEnable()
        {
            point = 0;
            pointText.GetComponent<UnityEngine.UI.Text>().text = point.ToString();
            scoreText.GetComponent<UnityEngine.UI.Text>().text = point.ToString();

            StartGame();
        }

        /// <summary>
        /// The round lasts 60 slider units and starts full.
        /// </summary>
        public void StartGame()
        {
            timeSlider.GetComponent<UnityEngine.UI.Slider>().minValue = 0;
            timeSlider.GetComponent<UnityEngine.UI.Slider>().maxValue = 60;
            timeSlider.GetComponent<UnityEngine.UI.Slider>().value = 60;
            winImg.SetActive(false);
            StartCoroutine(CountDownTime());
        }

        IEnumerator CountDownTime()
        {
            // Each 0.1 s step removes 0.1 while isGameStart is true, so a full round takes about
            // 600 steps, roughly 60 s plus frame slack. The slider clamps its value at minValue 0,
            // which ends the loop.
            while (timeSlider.GetComponent<UnityEngine.UI.Slider>().value > 0)
            {
                yield return new WaitForSeconds(0.1f);
                if (isGameStart)
                {
                    timeSlider.GetComponent<UnityEngine.UI.Slider>().value -= 0.1f;
                }

            }
            yield return null;

            // A score of 10 or more earns the great ending: GameControl.GreatEnding is called
            // through SendMessage and given 5 s before GameOver.
            if (point >= 10)
            {
                greatEnding = true;
            }
            if (greatEnding)
            {
                gameManager.SendMessage("GreatEnding");
                yield return new WaitForSeconds(5);
            }
            GameOver();
        }

        public void GameOver()
        {
            // SendMessage reaches GameControl.GameOver on the manager's GameObject. The win screen
            // then opens with Again selected for the confirm keys.
            gameManager.SendMessage("GameOver");
            winImg.SetActive(true);
            showStar();
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(win_again);
        }


        public void addPoint()
        {
            point++;
            pointText.GetComponent<UnityEngine.UI.Text>().text = point.ToString();
            scoreText.GetComponent<UnityEngine.UI.Text>().text = point.ToString();
        }
        public void subPoint()
        {
            // Guarded so that the score never goes below zero.
            if (point > 0)
            {
                point--;
                pointText.GetComponent<UnityEngine.UI.Text>().text = point.ToString();
                scoreText.GetComponent<UnityEngine.UI.Text>().text = point.ToString();
            }
        }

        public void showStar()
        {
            print("point: " + point);
            // Star bands: 0 points give 0 stars, 1–4 give 1, 5–9 give 2, 10–14 give 3, 15–19 give
            // 4 and 20 or more give 5. For example, 12 points show 3 stars.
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
        /// <summary>
        /// Replaying reloads the active scene by name, which rebuilds everything.
        /// </summary>
        void AgainBtnEnter()
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }
        void QuitBtnEnter()
        {
            // Delegates to SGGameManager1.quitBtnEneter on the manager's GameObject.
            gameManager.SendMessage("quitBtnEneter");
        }
        IEnumerator SetStar(int level)
        {
            // All star children are hidden first, then the first `level` of them appear one per
            // second. score needs at least `level` children.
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
        ///函數名字左右相同
        /// </summary>
        void SetValue()
        {
            // Includes inactive children and gameUI itself, so hidden panels such as winImg are
            // found.
            Transform[] children = gameObject.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < children.Length; i++)
            {
                foreach (FieldInfo field in (this).GetType().GetFields())
                {
                    // Only GameObject-typed fields match, so the Sprite, bool and int fields are
                    // never filled from children.
                    if (field.FieldType == (children[i]).gameObject.GetType())
                    {
                        // A child called "winImg" or "winImg(Clone)" fills the field winImg. When
                        // names repeat, the last child in traversal order wins.
                        if (children[i].name == field.Name || children[i].name == field.Name + "(Clone)")
                        {
                            field.SetValue(this, (children[i]).gameObject);
                        }
                    }
                }
            }

            // The sprite loaded by SGGameManager1 is shown on both object images.
            objSprite = gameManager.GetComponent<SGGameManager1>().objSprite;
            objectImg.GetComponent<UnityEngine.UI.Image>().sprite = objSprite;
            objImg.GetComponent<UnityEngine.UI.Image>().sprite = objSprite;
            // Overrides any child named quitImg with the dialog known to GameControl, which must
            // already be on gameManager.
            quitImg = gameManager.GetComponent<GameControl>().quitImg;
        }
    }

    /// <summary>
    /// Game-round state added to the manager's GameObject. It copies shared references from
    /// SGGameManager1 by reflection, activates the score UI and owns the isGameOver flag that stops
    /// the moving parts.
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

        private Vector3 modelPos;
        public Dictionary<string, AudioClip> audioDict;
        public Sprite objSprite;

        public AudioSource gameAS;

        private Point center = new Point(0.5, 0.5);

        AnimatorStateInfo gameAniState;
        int tempAniStateInt;
        // Use this for initialization
        private float rgTime;

        Component SGGameManager;
        bool inited;
        void Start()
        {
            // Published before anything else so that the other nested components can read
            // isGameOver.
            gameControl = this;

            // Fills modelCamera, model, faceMaterial, gameUI, quitImg, audioDict, objSprite and
            // gameAS from the same-named public fields of SGGameManager1.
            GetGameObjectFromManager();
            Screen.sleepTimeout =-1;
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

        bool isModelMoving;
        /// <summary>
        /// Set by GreatEnding or GameOver. Gongji, CreatChongziCtrl and Chongzi all stop, or
        /// destroy themselves, once it is true.
        /// </summary>
        public bool isGameOver;
        void GreatEnding()
        {
            print("GreatEnding!!!!!!!");
            isGameOver = true;
            model.transform.localPosition = new Vector3(0, -0.09f, 0.8f);
            model.transform.localScale = new Vector3(1,1,1);
            model.GetComponent<Animator>().SetTrigger("shengli");
            gameAS.clip = audioDict["greatending"];
            gameAS.Play();
        }

        void GameOver()
        {
            isGameOver = true;
            print("GameOver!!!!!!!!");
            // Closes the quit dialog and hides the model. The win screen is shown by ScoreMananger
            // right after this.
            quitImg.SetActive(false);
            model.SetActive(false);
        }
        int tempDirect;

        IEnumerator InitGameUI()
        {

            yield return null;
            // gameManager must be set before SetActive(true), because activation runs
            // ScoreMananger.Awake, whose SetValue reads gameManager.
            scoreMananger = gameUI.AddComponent<ScoreMananger>();  //在 添加 gameControl
            scoreMananger.gameManager = this.gameObject;
            gameUI.SetActive(true);

        }
        void AniamtorCheck()
        {
            // Same once-per-state check used by SGGameManager1. The "chenggong" branch has no
            // action.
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

        public float GetInitTime()
        {
            // Alternates delays. A draw of 1.2 or more is followed by 4, and after a 4 a fresh
            // draw is taken. Example: 0.5 → new draw 1.3 → 4 → new draw.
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

        void GetGameObjectFromManager()
        {
            foreach (Component sgcomp in GetComponents<Component>())
            {
                // Matches any component whose type name contains "SGGameManager". If several
                // match, the last one wins.
                if (sgcomp.GetType().Name.Contains("SGGameManager"))
                {
                    SGGameManager = sgcomp;
                }
            }
            foreach (FieldInfo inf in (SGGameManager).GetType().GetFields())
            {
                foreach (FieldInfo tf in (this).GetType().GetFields())
                {
                    if (inf.Name == tf.Name)
                    {
                        if (inf.Name == "ResDownLoadPath" || inf.Name == "ddGuideModelPath")
                        {
                            if (inf.GetValue(SGGameManager).ToString() != string.Empty)
                            {
                                tf.SetValue(this, inf.GetValue(SGGameManager));
                            }
                        }
                        else
                        {
                            tf.SetValue(this, inf.GetValue(SGGameManager));
                        }

                    }

                }
            }
        }
    }
    

    
    /// <summary>
    /// Single-client TCP server for phone frames and commands. Every message is framed as a 4-byte
    /// length, a 4-byte type and the payload, with 0 for image bytes and 1 for text. The accept
    /// callback runs off the main thread and only sets flags that Update acts on.
    /// </summary>
    public class ServerForCamera : MonoBehaviour
    {
        /// <summary>
        /// Only key 0 is used. A new accept is begun only after slot 0 is removed, so Add in Accept
        /// does not collide.
        /// </summary>
        private Dictionary<int, Socket> clients = new Dictionary<int, Socket>();   //保存已连接的socket
        private Socket serverSocket;
        private Socket serverRevSocket;
        /// <summary>
        /// Size of the receive buffer. A larger message simply arrives over several Receive calls
        /// into que.
        /// </summary>
        public int maxSize = 1024;
        /// <summary>
        /// TCP listen port, bound on all IPv4 interfaces through host.
        /// </summary>
        public int myProt = 8885;  //监听端口
        public string host = "0.0.0.0"; // IP地址
        /// <summary>
        /// Bytes received but not yet parsed. tryGetMsg removes whole frames from its front.
        /// </summary>
        public List<byte> que = new List<byte>();   // 传输队列
        private byte[] result;          //传输接受
        private int nclientId;
        private bool needSend = false;

        public GameObject serverBroadcast;
        public GameObject targetPlane;
        public GameObject GameManager;

        public float ctime, sendingInterval; //发送截图的间隔时间
        // test other canvas
        public UnityEngine.UI.RawImage rimg;
        public bool needShowShutterBtn, realTimeSending;

        public UnityEngine.UI.InputField inputSendingInterval;

        private Texture2D newTexture;
        public Texture2D texture;

        void Awake()
        {
            serverBroadcast = new GameObject("broadcast");
            serverBroadcast.transform.parent = this.gameObject.transform;
            serverBroadcast.AddComponent<SvrBroadcast>();
            // targetPlane is looked up by name, so an object called "targetPlane" must exist in
            // the scene.
            targetPlane = GameObject.Find("targetPlane");
        }
        void Start()
        {
            initServer();       //start server            
        }
        public void initServer()
        {
            serverBroadcast.SetActive(true);
            // A 1x1 placeholder until the first image arrives. SGGameManager1.Update skips frames
            // narrower than 160.
            texture = new Texture2D(1, 1);
            result = new byte[maxSize];
            var ipadr = IPAddress.Parse(host);
            this.serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            this.serverSocket.Bind(new IPEndPoint(ipadr, myProt));
            //开启监听
            this.serverSocket.Listen(10);//不写的话系统推荐的最大数量是200
            // Accept runs on a worker thread when a phone connects.
            this.serverSocket.BeginAccept(new AsyncCallback(Accept), this.serverSocket); //开始安全接受传入的连接尝试
            Debug.Log(string.Format("启动监听{0}成功", serverSocket.LocalEndPoint.ToString()));

        }
        private bool _init;
        /// <summary>
        /// Set in Update after the first connection, cleared by CloseSocket and "clientClosed".
        /// SGGameManager1 reads it to choose the phone feed.
        /// </summary>
        public bool clientConnected;
        private bool firstClientConnected;

        private bool clientLost;

        private bool getTexture;

        private int checkingTime;

        void Update()
        {
            // Set by Accept on a worker thread. The reply and the connected state are applied here
            // on the main thread.
            if (firstClientConnected)
            {
                firstClientConnected = false;

                sendAllClient(Encoding.Default.GetBytes("ServerAccept"), 1);
                clientConnected = true;

            }

            if (clientConnected)
            {
                checkingTime++;
                this.tryRecv();
                // Drains every complete frame received this Update. The loop ends on the first
                // null from tryGetMsg.
                while (true)
                {
                    SGGameManager1.Msg msg = tryGetMsg();
                    if (msg == null)
                    {
                        // While images are expected, each Update without a complete message adds 1
                        // to time1, which restarts at -200 whenever an image arrives. Example: 301
                        // empty frames in a row, about 5 s at 60 fps, push time1 past 100 and drop
                        // the connection.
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
                    else if (msg.types == 0)
                    {
                        // A received image resets the watchdog.
                        time1 = -200;
                        // LoadImage decodes PNG or JPEG bytes and resizes the texture to the
                        // image's size.
                        texture.LoadImage(msg.data);
                    }
                    else if (msg.types == 1)
                    {
                        // Text commands are decoded with Encoding.Default and matched as exact
                        // strings.
                        string str = Encoding.Default.GetString(msg.data);
                        print(Encoding.Default.GetString(msg.data));
                        switch (str)
                        {
                            case "ClientReady":
                                // Acts only while the broadcaster is active. It stops
                                // broadcasting, confirms readiness, starts requesting frames and
                                // sets the shutter button visibility.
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
                            // Replies with the visible target texture as PNG under type 0.
                            case "GetTempletImg":           //手机端获取模板图像 bitmap
                                print("SendTargetImg!!!!");
                                SendTargetImg();
                                break;
                            // An orderly disconnect from the phone. The socket is closed, slot 0
                            // is freed, broadcasting resumes and a new accept begins.
                            case "clientClosed":            //处理 断开连接
                                print("clientClosed!!!!");
                                this.serverRevSocket.Close();
                                clients.Remove(0);
                                clientConnected = false;
                                serverBroadcast.SetActive(true);

                                ServerReAccept();
                                break;
                            // Treated like a lost connection: the socket is torn down and the
                            // watchdog reset.
                            case "ClientPause":             //后台被销毁，this.serverRevSocket会有异常--- 处理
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

        public void SendTargetImg()
        {
            // Reads whatever texture targetPlane currently shows, which is t1 after loading.
            // EncodeToPNG requires that texture to be readable.
            Texture2D tempt2d = targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
            print(tempt2d.format);
            sendAllClient(tempt2d.EncodeToPNG(), 0);
        }
        public void GetTextureFromClient()
        {
            // Enables the watchdog in Update and asks the client to start sending frames.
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
            // Called from ColorFoundedFunc. It stops the watchdog and tells the client scanning is
            // finished.
            getTexture = false;
            sendAllClient(Encoding.Default.GetBytes("scan over"), 1);
        }

        void OnGUI()
        {

        }

        private void Accept(IAsyncResult iar)
        {
            Socket sktemp = (Socket)iar.AsyncState;
            Socket clientSocket;
            // ObjectDisposedException means the listener was closed, as in OnDestroy, and the
            // callback simply ends.
            try { clientSocket = sktemp.EndAccept(iar); } catch (ObjectDisposedException) { return; }
            if (clientSocket != null)
            {
                lock (clients)
                    clients.Add(0, clientSocket);   //客户端从 编号0开始分配
                Debug.Log("a new client is come.");
                firstClientConnected = true;

                // Stored for tryRecv and CloseSocket. Update sees firstClientConnected on its next
                // run.
                serverRevSocket = clients[0];
            }

        }

        public void ServerReAccept()
        {
            // Needed after every disconnect, because each accept handles one connection.
            serverSocket.BeginAccept(new AsyncCallback(Accept), this.serverSocket);
        }

        public void CheckClienStillOn(string str)
        {
            sendAllClient(Encoding.Default.GetBytes(str), 1);
        }

        private void tryRecv()
        {

            // Reads only what is already buffered, so the main thread never blocks waiting for
            // data.
            while (serverRevSocket.Available > 0)
            {

                int re = 0;
                try
                {
                    // Receive may return fewer bytes than a frame holds. Only the first re bytes
                    // of result are valid and are appended in order.
                    re = serverRevSocket.Receive(result);//在，相当于，result是装有字符转化后的字节组
                    for (int i = 0; i < re; i++)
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

        public SGGameManager1.Msg tryGetMsg()
        {
            //判断是什么类型的byte
            if (que.Count > 8)
            {

                // The length and type are read with BitConverter in the host's byte order.
                // Example: "ClientReady" arrives as length 11, type 1 and 11 bytes, and it is
                // parsed once que holds 19 bytes.
                byte[] bs1 = que.GetRange(0, 4).ToArray();
                int len = System.BitConverter.ToInt32(bs1, 0);

                byte[] bs2 = que.GetRange(4, 4).ToArray();
                int type = System.BitConverter.ToInt32(bs2, 0);

                // A negative length or one above 16 MiB (16,777,216 bytes) drops the connection
                // and discards the buffer instead of waiting for a frame that cannot be trusted.
                if (len < 0 || len > 16 * 1024 * 1024)
                {
                    Debug.Log("invalid message length: " + len);
                    CloseSocket();
                    que.Clear();
                    return null;
                }

                // Incomplete frames stay in que for a later Update. A complete one is removed with
                // its 8-byte header.
                if (que.Count >= 8 + len)
                {
                    SGGameManager1.Msg msg = new SGGameManager1.Msg();
                    msg.len = len;
                    msg.types = type;
                    msg.data = que.GetRange(8, len).ToArray();
                    que.RemoveRange(0, 8 + len);
                    return msg;
                }
            }
            return null;

        }
        public void sendAllClient(string msg, int bytesType)
        {

            // Iterates over a copy because a failed send can call CloseSocket, which removes the
            // entry during the loop.
            foreach (KeyValuePair<int, Socket> kvp in new Dictionary<int, Socket>(clients))
            {
                sendMsg(kvp.Key, Encoding.ASCII.GetBytes(msg), bytesType);
            }
        }
        public void sendAllClient(byte[] msg, int bytesType)
        {

            foreach (KeyValuePair<int, Socket> kvp in new Dictionary<int, Socket>(clients))
            {
                sendMsg(kvp.Key, msg, bytesType);
            }
        }

        private void sendMsg(int cid, byte[] bs, int bytesType)
        {
            Socket myClientSocket = clients[cid];
            print("myClientSocket.Connected:  " + myClientSocket.Connected + " ,  Available: " + myClientSocket.Available);
            try
            {
                // Three separate sends: length, type and payload, the same framing tryGetMsg
                // expects.
                myClientSocket.Send(System.BitConverter.GetBytes(bs.Length));//数据前面加字节长度
                myClientSocket.Send(System.BitConverter.GetBytes(bytesType));//数据前面加类型
                myClientSocket.Send(bs);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // A send error only drops the client when the socket reports it is no longer
                // connected.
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
                clients.Remove(cid);
        }
        /// <summary>
        /// Watchdog counter. -200 is the reset value, and Update disconnects once it passes 100.
        /// </summary>
        private int time1 = -200;

        public void CloseSocket()
        {
            print("CloseSocket!!!");
            // Nothing to do before the first connection.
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

            // Freeing slot 0 and re-enabling the broadcaster, whose OnEnable starts announcing
            // again, prepares for the next phone.
            clients.Remove(0);
            clientConnected = false;
            serverBroadcast.SetActive(true);

            ServerReAccept();

            // Leftover partial bytes are dropped so the next connection starts at a frame
            // boundary.
            if (que.Count != 0)
            {
                que.Clear();
            }
        }

        /// <summary>
        /// Pausing drops the connection.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)  //多任务处理---后台时被销毁，this.serverRevSocket会有异常
        {
            if (pauseStatus)
            {
                CloseSocket();
            }
            else
            {
                // On resume, a connection accepted during the pause but not yet handled by Update
                // is discarded and accepting restarts.
                if (firstClientConnected)
                {
                    firstClientConnected = false;
                    this.serverRevSocket.Close();

                    clients.Remove(0);
                    clientConnected = false;
                    serverBroadcast.SetActive(true);

                    ServerReAccept();
                }
            }
        }
        void OnDestroy()
        {
            print("OnDestroy!!!!!!!!!!");
            // Closing the listener makes a pending accept end with ObjectDisposedException, which
            // Accept ignores.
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
    //收到消息类。 
    public class Msg
    {
        /// <summary>
        /// len is the payload length from the header, types is 0 for an image or 1 for text, and
        /// data is the payload bytes.
        /// </summary>
        public int len;
        public int types;//类型
        public byte[] data;
        public Msg()
        {
            len = 0;
            types = 0;
            data = null;
        }
    }

    /// <summary>
    /// Announces the host's IPv4 address and device model over UDP so that a phone can find the TCP
    /// server. It starts on enable and stops on StopBroadcast or disable.
    /// </summary>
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
        private bool startBroadcast;

        public string host = "0.0.0.0";                    // IP地址
        void OnEnable()
        {
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);
             string name = Dns.GetHostName();

            IPAddress[] ipadrlist = Dns.GetHostAddresses(name);
            string ipAddress=string .Empty ;
            // Picks the first non-loopback IPv4 address of the host.
            for (int i = 0; i < ipadrlist.Length; i++)
            {
                if (ipadrlist[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ipadrlist[i]))
                {
                    print(ipadrlist[i].ToString());
                    ipAddress = ipadrlist[i].ToString();
                    break;
                }
            }
            // Without such an address nothing is sent and no thread starts.
            if (ipAddress == string.Empty)
            {
                return;
            }

            string deviceModel = SystemInfo.deviceModel;

            // Payload form: address, then "*DeviceName:*", then SystemInfo.deviceModel.
            data = Encoding.Default.GetBytes(ipAddress+"*DeviceName:*"+deviceModel);

            // The Broadcast option must be set before sending to a broadcast address.
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

            sock.SendTo(data, iep1);
            startBroadcast = true;
            // After one immediate send, a background thread repeats it every 2 s while
            // startBroadcast is true.
            thread1 = new Thread(BroadcastMessage);
            thread1.Start();

        }

        /// <summary>
        /// Runs off the main thread. It checks the flag once per cycle, so a stop takes effect
        /// within about 2 s.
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
        /// Called by ServerForCamera through SendMessage when the phone reports ready. It clears
        /// the loop flag and closes the socket.
        /// </summary>
        void StopBroadcast()
        {
            startBroadcast = false;
            sock.Close();
            print("StopBroadcast!!!!!!");
        }

        void Update() { }

        void OnApplicationPause(bool pauseStatus)
        {
        }

        /// <summary>
        /// Disabling the object (ServerForCamera does this once a client is ready) ends a
        /// still-running thread and closes the socket. OnEnable opens a new socket next time.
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
