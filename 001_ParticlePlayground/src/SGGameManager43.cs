/*
 * Runs one camera-driven lesson scene: on start it hides the main camera, copies matching public
 * fields from a sibling component by reflection, downloads the lesson asset bundle, loads two
 * clips and a background under modelCamera, wires the quit buttons and hides the loading image.
 * Update polls remote-control keys and, once loading ends, cycles the background's second
 * AudioSource. OpenCV helpers build a 160x90 mask from a target picture and test camera frames
 * against HSV colour ranges. Nested classes handle the 60-second scoring UI, copy the manager's
 * fields into game logic, run a TCP server fed by a phone camera, and announce that server by UDP
 * broadcast.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using OpenCVForUnity;
using System.Linq;
using DG.Tweening;
using System.IO;
using UnityEngine.SceneManagement;
using System.Security.Cryptography;
using LitJson;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Reflection;
using Rect = OpenCVForUnity.Rect;

public class SGGameManager43 : MonoBehaviour
{
    /// <summary>
    /// Download handle for the lesson bundle; UnloadResources unloads its assetBundle before
    /// leaving the scene.
    /// </summary>
    private WWW resBundle; // ab 
    /// <summary>
    /// Scratch slot for each synchronously loaded asset; every loader casts it and sets it back to
    /// null right after.
    /// </summary>
    private Object resources;
    /// <summary>
    /// Scratch slot for a prefab between its load and Instantiate.
    /// </summary>
    private Object modelPreb;

    /// <summary>
    /// Assigned in Awake, so it points at the most recently awakened instance.
    /// </summary>
    public static SGGameManager43 Instance; // 全局访问的场景脚本实例

    // 从ga_GameObjMag得到
    private int openedLessonNum; // 传入的课程号/编号
    private int openedLevelNum; // 进入课程的入口编号
    /// <summary>
    /// The sibling component whose type name is exactly "GameObjMagSG"; if none exists it stays
    /// null and the reflection copy throws a NullReferenceException.
    /// </summary>
    private Component gameObjectManagerComp;

    // material & shader
    [Header("Scipts")]
    public OpenCVForUnitySample.WebCamTextureToMatSample quadQTMat; // 隐藏在相机前的plane，播放视频，cv传出的图片进行判断
    public Mat rgbMat; // 和ququadQTMat进行指定规定

    // audio
    [Header("Audio")]
    public AudioSource effectAS1; // 音效1
    public AudioSource effectAS2;
    public AudioSource effectAS3;
    public AudioSource effectAS4;
    public AudioSource bgmAS; // 背景音乐

    // camera

    [Header("Camera")]
    public GameObject modelCamera;
    public GameObject mcamPlane; // modelCamera渲染到的plane
    public GameObject bgPlane;
    public GameObject previewPlane; // ququadQTMat播放视频的plane
    public GameObject mainCamera;

    // target plane

    [Header("Plane")]
    public GameObject targetPlane; // 播放目标图片的平面
    public GameObject Quad; // 用于判断的相机前渲染到的平面

    // model

    public GameObject jdtModel; // 进度条模型
    public GameObject smkModel;
    public GameObject model; // 主模型，《伙伴寻宝》中海盗王后
    public GameObject enemy; // 《伙伴寻宝》中无头骑士
    public GameObject gem; // 伙伴寻宝》中智慧之球吉姆

    // 背景图片
    public GameObject background;

    // loading

    public GameObject loadingImg;

    // 摄像头拔掉时的画面
    public GameObject cameraLostImg;

    // UI
    public GameObject gameUI; // 虚拟摄像机拍到的平面

    // effect
    
    public GameObject effect1;
    public GameObject effect2;
    public GameObject effect3;
    public GameObject effect4;
    /// <summary>
    /// Keyed by each clip's own name, not by the name used to load it; Add throws ArgumentException
    /// if two clips share a name.
    /// </summary>
    public Dictionary<string,AudioClip> audioDict; // 音频片段字典

    // 变色原理，用于替换模型材质
    public Material faceMaterial;
    /// <summary>
    /// Slot 0 holds the picture shown on targetPlane and slot 2 the picture whose alpha channel
    /// SetTargetRect turns into the detection mask.
    /// </summary>
    public Texture2D[] targetImgTexture; // 不同的猜对时模型出现所对应的颜色图片

    /// <summary>
    /// Expected to hold a "GAMESG" object with "AB" + lesson number and "GAMEUI" keys; when still
    /// null after the reflection copy it is parsed from PlayerPrefs.
    /// </summary>
    public JsonData aBURLJd; // ab包的地址 Josn解析后
    public bool abLocalDownload;
    /// <summary>
    /// Read by GetGameObjectFromManager to choose between Resources.Load and the asset-bundle
    /// loader.
    /// </summary>
    public bool resourceDownload; // true resource  false AB

    public AudioSource gameAS;

    public Texture2D[] gemTexture = new Texture2D[2]; // 两种flash素材

    public Sprite objSprite; // 完成画面所展现的对象

    public Texture2D[] scoreTexture = new Texture2D[3]; // 获取奖牌图片

    // 素材水彩
    // scoreUI 指针开启、结束
    public Material hua1Material;
    public Material hua2Material;

    // 跨平台摄像机传输
    public ServerForCamera camServer;
    /// <summary>
    /// Set by initServerCamera; ColorFoundedFunc tells this server the scan is over when it is not
    /// null.
    /// </summary>
    public GameObject serverForCameraObj;
    public GameObject broadCastObj;
    public bool openCamServer; // gameSceneControl runOpenCVDetect()
    /// <summary>
    /// Starts as two null slots; ChristmasPicLoad replaces it with the background's AudioSources
    /// before it hides loadingImg, and Update only indexes it after that, so the background prefab
    /// needs at least two AudioSources.
    /// </summary>
    private AudioSource[] allAS = new AudioSource[2];

    /// <summary>
    /// PlayerPrefs key whose value is the JSON text parsed into aBURLJd.
    /// </summary>
    private string ABJdOfStrStr = "ABJdOfStr";
    private string openedLessonNumStr = "OpenedLessonNum";
    private string LeTVCameraCheckStr = "IsLetvCameraFound";
    /// <summary>
    /// PlayerPrefs key set to "true" by UnloadResources just before the level scene loads.
    /// </summary>
    private string isGameBackToLevelStr = "IsGameBackToLevel";

    // camera
    private Texture2D texture; // 摄像机拍摄到的图片，作为光线范围内RawImg的显示
    /// <summary>
    /// Receives the mask-limited result in DetectColor, sized the same way as texture.
    /// </summary>
    private Texture2D previewTexture; // ququadQTMat播放视频的plane texture，用于cv进行判断
    /// <summary>
    /// Pixel buffer handed to Utils.matToTexture2D for both textures.
    /// </summary>
    private Color32[] colors; // 颜色，cv用，获取指定范围内的区域

    // cv 

    private Mat targetMat; //目标蒙版

    // rt
    private bool foundedTagetColor; // 是否读取到目标的颜色

    // bool
    private bool loadingOver; // 读取是否都完成
    private bool setGameControl; // 指针赋值
    private bool isModelShowOver; // 模型出现动画是否播放完毕

    // 变色原理

    #region
    private CascadeClassifier cascade;
    private MatOfRect faces;
    private Rect[] faceRects;
    private float faceFoundTime;
    #endregion

    // model anim
    private int modelAniStateIndex = 1;
    private int jdtAniStateIndex = 1;
    private AnimatorStateInfo modelAniState;
    private AnimatorStateInfo jdtAniState;

    // tag
    private float foundedTime;
    private int scanNum;

    private GameObject SelectPanel;
    /// <summary>
    /// Seconds since loading ended or since the last reset; drives the audio on/off cycle in
    /// Update.
    /// </summary>
    private float timer = 0;
    #region
    /// <summary>
    /// Keeps the display awake and publishes Instance before any Start runs, so other scripts can
    /// reach it from their own Start.
    /// </summary>
    void Awake()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Instance = this;
    }

    /// <summary>
    /// Deactivates whichever camera is tagged MainCamera; ChristmasPicLoad later activates
    /// modelCamera in its place.
    /// </summary>
    void Start()
    {
        // 首先关闭相机
        Camera.main.gameObject.SetActive(false);

        // The lesson number is fixed here; it builds the "AB43" key and the "SGGame/43/..."
        // Resources paths.
        openedLessonNum = 43;
        audioDict = new Dictionary<string, AudioClip>();
        StartCoroutine(ChristmasPicLoad());

    }
    #endregion
    /// <summary>
    /// Input is read every frame, even while loading, so the back key still works on the loading
    /// screen.
    /// </summary>
    void Update()
    {
        // Input Detection
        InputDetect();
        // While loading, allAS still holds nulls, so returning here keeps the cycle below from
        // touching them.
        if (loadingImg.activeSelf)
            return;
        // Example: from 0 to 8 s the second source stays enabled, from 8 to 13 s it is disabled,
        // then it is re-enabled and the timer resets, giving a 13-second loop with 5 silent
        // seconds.
        timer += Time.deltaTime;
        if (timer > 8f)

        {

            allAS[1].enabled = false;


        }
        if (timer > 13f)
        {
            allAS[1].enabled = true;
            timer = 0;

        }
    }

    // 初始化摄像头以及地图
    IEnumerator ChristmasPicLoad()
    {
        // 获得ga_GameObjMag脚本中被赋值过的变量，
        // 并且去匹配了本脚本SGGameMananger中的一些同名的变量，
        // 如果类型一样就把ga_GameObjMag中的变量值赋值给本脚本中的变量。
        foreach (Component c in GetComponents<Component>())
        {
            // Exact type-name match; if several components match, the last one found wins.
            if (c.GetType().Name == "GameObjMagSG")
            {
                gameObjectManagerComp = c;
            }
        }

        // ga_GameObjMag中的变量，并循环的转化为FieldInfo类型，方便进行反射操作
        foreach (FieldInfo fi1 in gameObjectManagerComp.GetType().GetFields())
        {
            // 本脚本中的变量
            foreach (FieldInfo fi2 in this.GetType().GetFields())
            {
                // 找到两者的变量名相同，或类型一样赋值
                if (fi1.Name == fi2.Name)
                {
                    // For these two names an empty-string value is not copied, so an existing
                    // value survives; ToString on a null value here would throw.
                    if (fi1.Name == "ResDownLoadPath" || fi1.Name == "ddGuideModelPath")
                    {
                        if (fi1.GetValue(gameObjectManagerComp).ToString() != string.Empty)
                        {
                            fi2.SetValue(this, fi1.GetValue(gameObjectManagerComp));
                        }
                    }
                    else
                    {
                        // 找到两者的变量名相同，或类型一样赋值
                        fi2.SetValue(this, fi1.GetValue(gameObjectManagerComp));
                    }
                }
            }
        }
        // Waits one frame after the field copy before the camera and bundle work begins.
        yield return null;

        // The model camera replaces the main camera that Start switched off.
        modelCamera.SetActive(true);
        if (aBURLJd == null)
        {
            // Fallback when the copied field was null: the JSON text saved in PlayerPrefs is
            // parsed instead.
            aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));
        }

        // 判断resorceDonwload值是否为true，加载不同方式的资源
        string ResDownLoadPath = aBURLJd["GAMESG"]["AB" + openedLessonNum].ToString();
        // Version 1 is fixed, so once a bundle is cached under this URL the cached copy is reused
        // until the version number changes.
        resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
        yield return resBundle;

        // 加载
        resources = resBundle.assetBundle.LoadAsset("mbgm", typeof(AudioClip));
        yield return null;
        AudioClip bgm_nogame = (resources) as AudioClip;
        resources = null;
        yield return null;
        // The clip's own name becomes the key; GameAudioPlay looks clips up by that key.
        audioDict.Add(bgm_nogame.name, bgm_nogame);
        resources = resBundle.assetBundle.LoadAsset("sdjtc1", typeof(AudioClip));
        yield return null;
        AudioClip Prompt = (resources) as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(Prompt.name, Prompt);
        // 加载背景
        AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("BackGround_NoBegin", typeof(GameObject));
        yield return modelPrebReq;
        modelPreb = modelPrebReq.asset;
        background = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;
        // Parented to the model camera so it moves with it; this loader places it at local z 18,
        // while the other two loaders use 20.
        background.transform.parent = modelCamera.transform;
        background.transform.localPosition = new Vector3(0f, 0f, 18f);
        background.transform.localEulerAngles = new Vector3(90f, -180f, 0f);
        background.transform.localScale = new Vector3(1.6f, 1f, 0.9f);

        // The background prefab supplies the AudioSources Update toggles; slot 0 loops and slot 1
        // is the one cycled on and off.
        allAS = background.GetComponents<AudioSource>();
        allAS[0].loop = true;
        yield return null;
        // 按钮功能赋值
        SetBtnFunc();
        loadingImg.SetActive(false);
    }
    /// <summary>
    /// Shows an existing notice child on the camera-lost screen or builds a Text notice in code,
    /// then creates the phone-camera server, whose Awake starts the UDP broadcast and whose Start
    /// opens the TCP listener.
    /// </summary>
    void initServerCamera()
    {
        // Looks the child up by name among direct children; only a match found here is reused.
        if (cameraLostImg.transform.Find("noticeText_tongping") != null)
        {
            cameraLostImg.transform.Find("noticeText_tongping").gameObject.SetActive(true);
        }

        else{
////////////////// 代码生成的
			GameObject noticeObj = new GameObject("noticeText"); // 新建一个空的物体
			Text noticeText = noticeObj.AddComponent<Text>();  // 给它添加一个Text组件

			// Borrows the font from the first Text under cameraLostImg, inactive ones included;
			// this throws if there is none.
			noticeText.font = cameraLostImg.GetComponentsInChildren<Text>(true)[0].font; // 把它的字体赋值为我们所需的字体
			noticeText.fontSize = 15;                                                       // 调整大小
            noticeText.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
			// Parenting first means the RectTransform values set next are relative to
			// cameraLostImg.
			noticeText.transform.parent = cameraLostImg.transform;                          // 让它成为摄像机丢失画面的子物体
			noticeObj.GetComponent<RectTransform> ().anchoredPosition3D = new Vector3(-60,-140,0);
			noticeObj.GetComponent<RectTransform> ().sizeDelta = new Vector2(317f,75f);         // 调整自己在UGUI中的位置和大小
			noticeObj.transform.localScale = new Vector3(1f,1f,1f);
 ////////////////           
        }

        // A new root object, so the server is independent of this script's GameObject.
        serverForCameraObj = new GameObject("ServerForCamera");
        camServer = serverForCameraObj.AddComponent<ServerForCamera>();
    }

    #region
    /// <summary>
    /// 获取用户输入 *************************************************
    /// </summary>
    void InputDetect()
    {
        // 按下android返回键
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            // Back is ignored while loading, so the loading screen cannot be left.
            if (loadingImg.activeSelf)
            {
                return;
            }
            else if (cameraLostImg.activeSelf)
            {
                // On the camera-lost screen, back quits straight away with no confirmation dialog.
                quitBtnEneter();
                return;
            }
            else
            {                   
                // Back toggles the quit dialog; a second press closes it.
                if (quitImg.activeSelf)
                {
                    quitImg.SetActive(false);
                    return;
                }
                else
                {
                    quitImg.SetActive(true);
                    // Cancel gets the focus, so an immediate confirm key press closes the dialog
                    // instead of quitting.
                    EventSystem.current.SetSelectedGameObject(cancelBtn);
                }
            }
        }
        // These three keys all act as a confirm press on the focused button.
        KeyCode k_Enter = (KeyCode)10;
        KeyCode k_A = KeyCode.A;

        if (Input.GetKeyUp(k_Enter) || Input.GetKeyUp(k_A) || Input.GetKeyUp(KeyCode.L))
        {
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                // Assumes the selected object has a Button; GetComponent returns null otherwise
                // and the Invoke call throws.
                EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
            }
        }
    }

    /// <summary>
    ///  targetPlane 判断的类型都是在矩阵的 startX=0  span=175 ，设置成矩形，去除多余部分
    /// </summary>
    public void SetTargetRect()

    {
        // Builds a 4-channel mat from target picture slot 2; that texture must be loaded and
        // readable first.
        Mat targetMat_4Channels = new Mat(targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
        Utils.texture2DToMat(targetImgTexture[2], targetMat_4Channels);

        List<Mat> targetMatList = new List<Mat>();
        Core.split(targetMat_4Channels, targetMatList);
        // Channel 3 is alpha, so the mask comes from the picture's transparency and not from its
        // colours.
        targetMat = targetMatList[3];

        // Inverse threshold at 8: alpha 0 to 8 becomes 255 and anything above becomes 0, so
        // see-through areas become the detection region.
        Imgproc.threshold(targetMat, targetMat, 8, 255, Imgproc.THRESH_BINARY_INV);

        // Width over height picks the crop: roughly 4:3 pictures are cut down to 16:9, anything
        // else is used whole.
        float whRatio = (float)targetMat.width() / (float)targetMat.height();

        Mat ROITemp;
        //setting the width and height of the targetPlane to (16,9);
        if (whRatio <= 1.4 && whRatio >= 1.3)
        {
            // Example: 1024x768 gives ratio 1.333, height = (768 - 0.5625*1024)/2 = (768 - 576)/2
            // = 96, so the rect is (0, 96, 1024, 576), a centred 16:9 band.
            int height = (int)(targetMat.height() - 0.5625f * (float)targetMat.width()) / 2;
            Rect targetRect = new Rect(0, height,
                                       targetMat.width(), (int)(9.0f / 16.0f * (float)targetMat.width()));
            print(height +"  , "+ (16.0f / 9.0f) + "  ,  " + targetMat.width() + " , " + targetMat.height() + "  ,  " + targetRect);
            ROITemp = new Mat(targetMat, targetRect);
        }
        else
        {
            // Ratios outside 1.3 to 1.4 are stretched to 16:9 by the resize below instead of
            // cropped.
            ROITemp = targetMat;
        }

        targetMat = ROITemp;

        // OpenCV copyTo needs the mask and source to share a size, so frames given to
        // ColorTrack(Mat, string) and DetectColor must be 160x90 as well.
        Imgproc.resize(targetMat, targetMat, new Size(160, 90)); // 加快cv的处理速度
    }

    /// <summary>
    /// 判断是否找到了目标颜色区域，找到返回true,没找到返回false *********************************
    /// </summary>
    /// <param name="srcMat"></param>
    /// <param name="trackColor"></param>
    /// <returns></returns>
    public bool DetectColor(Mat srcMat, string trackColor)
    {
        bool foundedColor = false;

        // Comes back inverted: tracked colour is 0 and everything else 255.
        Mat targetMat_1Channel = ColorTrack(srcMat, trackColor);

        Mat target_visualMat = new Mat();
        // Keeps only pixels that are both untracked and inside the target mask; the new Mat is
        // zero-filled, so pixels outside the mask read 0.
        targetMat_1Channel.copyTo(target_visualMat, targetMat);

        Mat target_sizeMat = new Mat();
        // A second copy is needed because both contour searches run on their own mat.
        target_visualMat.copyTo(target_sizeMat);

        // Scaled to the display texture's size only for display; contours are found on the 160x90
        // mats.
        Imgproc.resize(targetMat_1Channel, targetMat_1Channel, new Size(texture.width, texture.height));
        Utils.matToTexture2D(targetMat_1Channel, texture, colors);

        Imgproc.resize(target_visualMat, target_visualMat, new Size(previewTexture.width, previewTexture.height));
        Utils.matToTexture2D(target_visualMat, previewTexture, colors);

        List<MatOfPoint> targetVisualContour = new List<MatOfPoint>();
        Mat targetVisualcentchy = new Mat();
        // RETR_CCOMP lists outer boundaries and their holes, so a region with one hole yields two
        // contours.
        Imgproc.findContours(target_visualMat, targetVisualContour, targetVisualcentchy, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);

        List<MatOfPoint> targetContour4Size = new List<MatOfPoint>();
        Mat targetSizeCentChy = new Mat();
        // RETR_EXTERNAL counts only outer boundaries, giving the number of separate regions.
        Imgproc.findContours(target_sizeMat, targetContour4Size, targetSizeCentChy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

        // Example: the mask region is one solid blob with the coloured card forming a hole inside
        // it, so CCOMP finds 2 and EXTERNAL finds 1 and the result is true; two separate blobs
        // give EXTERNAL 2 and false.
        if (targetVisualContour.Count > 1 && targetContour4Size.Count == 1)
        {
            foundedColor = true;
        }
        return foundedColor;

    }

    /// <summary>
    /// 基于颜色识别 ， 得到指定范围的颜色区域矩阵 ——————————————————————————————————————
    /// </summary>
    /// <param name="srcMat"></param>
    /// <returns></returns>
    public Mat ColorTrack(Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar)
    {
        Mat setResizeMat = new Mat();
        Mat m3 = new Mat();
        Mat m2 = new Mat();
        Mat m1 = new Mat();

        // The resize comes first so every later step runs at the caller's size.
        Imgproc.resize(srcMat, setResizeMat, setResize);
        Imgproc.cvtColor(setResizeMat, m1, Imgproc.COLOR_BGR2HSV);
        Core.inRange(m1, minScalar, maxScalar, m2);

        Mat element10 = new Mat();
        Mat element20 = new Mat();
        Mat element30 = new Mat();
        //Mat大小为7,Mat大小越大越能分离出小的物品，在识别出最大区域是自动切换小的Mat
        element10 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        //Mat大小为14
        element20 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        //Mat大小为6
        element30 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(6, 6));

        // Close 7x7 fills small gaps, erode 6x6 removes specks, dilate 14x14 grows what is left
        // beyond its eroded size, and a final close smooths the edges.
        Imgproc.morphologyEx(m2, m2, Imgproc.MORPH_CLOSE, element10);
        Imgproc.erode(m2, m2, element30);
        Imgproc.dilate(m2, m2, element20);
        Imgproc.morphologyEx(m2, m2, Imgproc.MORPH_CLOSE, element10);

        return m2;
    }

    /// <summary>
    /// 基于颜色识别，在目标蒙版内得到需要追踪的颜色区域
    /// </summary>
    /// <param name="srcMat"></param>
    /// <param name="trackColor">需要追踪的颜色</param>
    public Mat ColorTrack(Mat srcMat, string trackColor)
    {
        Mat copyMat = new Mat();
        // Pixels outside targetMat become 0 in the zero-filled copy, which then convert to HSV
        // value 0 and fall outside every range below.
        srcMat.copyTo(copyMat, targetMat);
        Mat m = copyMat;

        Mat m3 = new Mat();
        Mat m1 = new Mat();
        Mat m2 = new Mat();

        // Any name not listed falls through to the last branch; the string match is
        // case-sensitive.
        if (trackColor == "blue")
        {
            // Branches differ in RGB and BGR channel order, and each branch's bounds apply only
            // under its own conversion; OpenCV's 8-bit hue runs 0 to 180.
            Imgproc.cvtColor(m, m1, Imgproc.COLOR_RGB2HSV);
            Core.inRange(m1, new Scalar(73, 72, 165), new Scalar(122, 255, 255), m2);
        }
        else if (trackColor == "orange")
        {
            Imgproc.cvtColor(m, m1, Imgproc.COLOR_BGR2HSV);
            Core.inRange(m1, new Scalar(49, 115, 164), new Scalar(117, 255, 255), m2);
        }
        else if (trackColor == "yellow")
        {
            Imgproc.cvtColor(m, m1, Imgproc.COLOR_RGB2HSV);
            Core.inRange(m1, new Scalar(20, 55.78f, 239), new Scalar(60, 171.89f, 255), m2);
        }
        else if (trackColor == "red")
        {
            Imgproc.cvtColor(m, m1, Imgproc.COLOR_BGR2HSV);
            Core.inRange(m1, new Scalar(115, 98, 0), new Scalar(141, 255, 255), m2);
        }
        else if (trackColor == "green")
        {
            Imgproc.cvtColor(m, m1, Imgproc.COLOR_BGR2HSV);
            Core.inRange(m1, new Scalar(35.35f, 95.62f, 103.59f), new Scalar(56.62f, 255, 255), m2);
        }
        else
        {
            Imgproc.cvtColor(m, m1, Imgproc.COLOR_RGB2HSV);
            Core.inRange(m1, new Scalar(100, 72, 165), new Scalar(122, 255, 255), m2);
        }
        Mat element10 = new Mat();
        Mat element20 = new Mat();
        Mat element30 = new Mat();
        //Mat大小为7,Mat大小越大越能分离出小的物品，在识别出最大区域是自动切换小的Mat
        element10 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        //Mat大小为14
        element20 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        //Mat大小为7
        element30 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));

        // Same clean-up sequence as the other overload, but erode uses 7x7 here.
        Imgproc.morphologyEx(m2, m2, Imgproc.MORPH_CLOSE, element10);
        Imgproc.erode(m2, m2, element30);
        Imgproc.dilate(m2, m2, element20);
        Imgproc.morphologyEx(m2, m2, Imgproc.MORPH_CLOSE, element10);
        // Threshold 0 with BINARY_INV maps every nonzero pixel to 0 and every 0 to 255, inverting
        // the mask.
        Imgproc.threshold(m2, m2, 0f, 255f, Imgproc.THRESH_BINARY_INV);

        return m2;
    }

    /// <summary>
    /// Finds the max contours. ，找到区域的最大矩阵，去除扰乱信息-
    /// /// </summary>
    public void FindMaxContours(Mat src, List<MatOfPoint> contours,
                                out int maxIndex, out double maxArea)
    {
        double MaxArea = 0.0f;
        double temp = 0.0f;


        Mat hierarchy = new Mat();
        Mat m = new Mat();
        // findContours runs on this copy, so src is not touched by it.
        src.copyTo(m);

        int contourIndex = 0;

        Imgproc.findContours(m, contours, hierarchy, Imgproc.RETR_EXTERNAL,
                             Imgproc.CHAIN_APPROX_SIMPLE);

        // With no contours, both outputs stay 0, so an area of 0 is how the caller tells there was
        // nothing found.
        if (contours.Count > 0)
        {
            float[] radius = new float[1];
            Point center = new Point();
            List<MatOfPoint2f> contours_poly = new List<MatOfPoint2f>();
            for (int i = 0; i < contours.Count; i++)
            {
                MatOfPoint2f tempMat = new MatOfPoint2f(contours[i].toArray());
                contours_poly.Add(tempMat);

                temp = Imgproc.contourArea(contours[i]);
                // Strict comparison keeps the first of several equal areas.
                if (temp > MaxArea)
                {
                    MaxArea = temp;
                    contourIndex = i;
                }
            }
        }

        //返回的结果
        maxArea = MaxArea;
        maxIndex = contourIndex;
    }
    #endregion

    /// <summary>
    /// 播放模型动画
    /// </summary>
    public void PlayModelAnimation()
    {
    }

    #region
    // 追踪到目标颜色后的执行函数
    public void ColorFoundedFunc()
    {
        // Tells the phone client to stop streaming before the reveal starts.
        if (camServer != null)
        {
            camServer.ScanOver();
        }

        // The target plane is hidden and the reveal is scheduled by delay: effect1 at 0 s, effect2
        // at 2 s, effect4 at 3 s, effect4 off at 9 s, effect2 off at 9.5 s, the model camera at 0
        // s and the model at 1 s.
        foundedTagetColor = true;
        targetPlane.SetActive(false);
        // These coroutines run on this component, so they stop if it is disabled or destroyed
        // before their delays pass.
        StartCoroutine(WaitForSetActive(effect1, true, 0f));
        StartCoroutine(WaitForSetActive(effect2, true, 2f));
        StartCoroutine(WaitForSetActive(effect4, true, 3f));
        StartCoroutine(WaitForSetActive(effect2, false, 9.5f));
        StartCoroutine(WaitForSetActive(effect4, false, 9f));

        StartCoroutine(WaitForSetActive(modelCamera,true,0f));
        StartCoroutine(WaitForSetActive(model,true,1f));
        print("ColorFoundedFunc !!!!!!!!!");
    }

    /// <summary>
    /// Plays the source after the given delay in seconds.
    /// </summary>
    IEnumerator WaitForPlayAS(AudioSource audioSource, float second) // 延时执行播放音效
    {
        yield return new WaitForSeconds(second);
        audioSource.Play();
    }

    /// <summary>
    /// Sets the object's active state after the given delay in seconds; the object must still exist
    /// by then.
    /// </summary>
    IEnumerator WaitForSetActive(GameObject go, bool act, float second) // 延时实现setActive方法
    {
        yield return new WaitForSeconds(second);
        go.SetActive(act);
    }
    #endregion

    // anim detect
    //模型播放动画**************
    public void modelAnimationContorl()
    {
        // Acts only when layer 0's state hash differs from the last one seen, so the check below
        // runs once per state entry, not every frame.
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        if (modelAniStateIndex == modelAniState.fullPathHash)
        {
            return;
        }
        // Entering the state named "yidong" marks the model's entrance as finished.
        if (modelAniState.IsName("yidong")) // 过场动画结束
        {
            isModelShowOver = true;
        }
        modelAniStateIndex = modelAniState.fullPathHash;
    }

    //模型播放动画**************
    public void jdtModelAnimationContorl()
    {
        // Same change-only pattern as modelAnimationContorl, applied to the progress-bar animator.
        jdtAniState = jdtModel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        if (jdtAniStateIndex == jdtAniState.fullPathHash)
        {
            return;
        }
        // Entering "over" runs the found-colour sequence once per entry into that state.
        if (jdtAniState.IsName("over")) // 把进度条过场动画结束
        {
            ColorFoundedFunc();
        }
        jdtAniStateIndex = jdtAniState.fullPathHash;
    }
    ///  *****************************************************

    /// <summary>
    ///  minigame 方法
    /// </summary>
    /// <param name="AudioName"></param>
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

    #region
    /// <summary>
    /// OnClick
    /// </summary>

    public GameObject quitImg;
    public GameObject quitBtn;
    /// <summary>
    /// Selected when the quit dialog opens, so cancel is the default action.
    /// </summary>
    public GameObject cancelBtn;

    /// <summary>
    /// Each call adds another listener; more than one call means a click runs the handler more than
    /// once.
    /// </summary>
    public void SetBtnFunc()
    {
        quitBtn.GetComponent<Button>().onClick.AddListener(quitBtnEneter);
        cancelBtn.GetComponent<Button>().onClick.AddListener(cancelBtnEneter);
    }
    public void quitBtnEneter()
    {
        // Runs as a coroutine because unloading yields between steps before the scene switch.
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
    #endregion
    /// <summary>
    /// Unload(false) frees the bundle but keeps objects already instantiated from it;
    /// UnloadUnusedAssets then frees anything no longer referenced, and only after that is the flag
    /// stored and the level scene loaded.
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


    #region
    // 获取Unity相关场景、资源变量 原类型
    void GetGameObjectFromManager()
    {
        // 获得ga_GameObjMag脚本中被赋值过的变量，并且去匹配了本脚本SGGameMananger中的一些同名的变
        // 量，如果类型一样就把ga_GameObjMag中的变量值赋值给本脚本中的变量。
        foreach (Component c in GetComponents<Component>())
        {
            if (c.GetType().Name == "GameObjMagSG")
            {
                gameObjectManagerComp = c;
            }
        }

        // ga_GameObjMag中的变量，并循环的转化为FieldInfo类型，方便进行反射操作
        foreach (FieldInfo fi1 in gameObjectManagerComp.GetType().GetFields())
        {
            // 本脚本中的变量
            foreach (FieldInfo fi2 in GetType().GetFields())
            {
                // 找到两者的变量名相同，或类型一样赋值
                if (fi1.Name == fi2.Name)
                {
                    if (fi1.Name == "ResDownLoadPath" || fi1.Name == "ddGuideModelPath")
                    {
                        if (fi1.GetValue(gameObjectManagerComp).ToString() != string.Empty)
                        {
                            fi2.SetValue(this, fi1.GetValue(gameObjectManagerComp));
                        }
                    }
                    else
                    {
                        // 找到两者的变量名相同，或类型一样赋值
                        fi2.SetValue(this, fi1.GetValue(gameObjectManagerComp));
                    }
                }
            }
        }

        // Picks the model loader from resourceDownload; the UI loader is started either way and
        // runs alongside it.
        if (!resourceDownload)
        {
            StartCoroutine(LoadingModelFromAssetBundle()); // 装载需要的模型

        }
        else
        {
            StartCoroutine(LoadingModelFromResource()); // 装载需要的模型
        }
        StartCoroutine(LoadingGameUIPrefab()); // 装载游戏的UI
    }
    /// <summary>
    /// 获取Unity相关场景、资源变量  结束
    /// </summary>
    #endregion

    // Prefab 预设体，实例化
    IEnumerator LoadingGameUIPrefab()
    {
        yield return null;

        /// 存储在AB包中
        string ResDownLoadPath = aBURLJd["GAMESG"]["GAMEUI"].ToString();
        // The local override uses the fixed bundle name "sggameui" under the project's data path.
        if (abLocalDownload == true)
        {
            ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/" + "sggameui";
        }
        WWW gameuiBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
        yield return gameuiBundle;

        // On a download error the coroutine stops and gameUI stays unset.
        if (gameuiBundle.error != null)
        {
            Debug.Log("gameuiBundle 加载 出错  !!!!!");
            yield break;
        }

        AssetBundleRequest modelPrebReq = gameuiBundle.assetBundle.LoadAssetAsync("gameUI", typeof(GameObject));
        yield return modelPrebReq;
        Object modelPreb = modelPrebReq.asset;
        gameUI = Instantiate(modelPreb) as GameObject;
        // Instantiated inactive, so components added later do not run Awake until it is activated.
        gameUI.SetActive(false);

        yield return null;


        modelPreb = null;
        // Placed under the same parent as the quit dialog so both share one canvas.
        gameUI.transform.parent = quitImg.transform.parent;
        gameUI.transform.localPosition = new Vector3(0f, 0f, 0f);
        gameUI.transform.localScale = new Vector3(1f, 1f, 1f);

        // Unload(false) keeps the instantiated UI alive while freeing the bundle.
        gameuiBundle.assetBundle.Unload(false);
    }

    // 资源装载方式为Resources

    IEnumerator LoadingModelFromResource()
    {
        // Example path for lesson 43: "SGGame/43/Model/SelectPanel"; every path below follows the
        // same pattern.
        modelPreb = Resources.Load("SGGame/" + this.openedLessonNum + "/Model/SelectPanel", typeof(GameObject));
        SelectPanel = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;
        // Detached to the scene root, unlike the model and background, which follow the model
        // camera.
        SelectPanel.transform.SetParent(null);

        modelPreb = Resources.Load("SGGame/" + this.openedLessonNum + "/Model/hj_1123", typeof(GameObject));
        model = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;
        model.transform.parent = modelCamera.transform;
        model.transform.localPosition = new Vector3(0f, -0.079f, 0.8f);
        model.transform.localEulerAngles = new Vector3(0f, -180f, 0f);
        model.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);


        modelPreb = Resources.Load("SGGame/" + this.openedLessonNum + "/Model/BackGround", typeof(GameObject));
        background = Instantiate(modelPreb) as GameObject;
        // The background starts hidden and appears only when something activates it later.
        background.SetActive(false);
        yield return null;
        modelPreb = null;
        background.transform.parent = modelCamera.transform;
        background.transform.localPosition = new Vector3(0f, 0f, 20f);
        background.transform.localEulerAngles = new Vector3(90f, -180f, 0f);
        background.transform.localScale = new Vector3(1.6f, 1f, 0.9f);

        // Reads the model's starting state so the animation checks have a baseline.
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        // texture2D
        resources = Resources.Load("SGGame/" + this.openedLessonNum + "/Image/t1", typeof(Texture2D));
        yield return null;
        // Slot 0 is the picture later shown on targetPlane.
        targetImgTexture[0] = resources as Texture2D;
        resources = null;

        // ai object

        yield return null;
        resources = Resources.Load("SGGame/" + this.openedLessonNum + "/Image/objImg", typeof(Sprite));
        yield return null;
        objSprite = resources as Sprite; // 通过image组件变换
        resources = null;

        yield return null;
        resources = Resources.Load("SGGame/" + this.openedLessonNum + "/Image/t3", typeof(Texture2D));
        yield return null;
        // Slot 2 is the picture SetTargetRect builds its mask from.
        targetImgTexture[2] = resources as Texture2D;
        resources = null;
        yield return null;

        // 音频片段
        resources = Resources.Load("SGGame/" + this.openedLessonNum + "/Audio/zhichulai", typeof(AudioClip));
        yield return null;
        AudioClip audio1 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio1.name, audio1);

        resources = Resources.Load("SGGame/" + this.openedLessonNum + "/Audio/greatending", typeof(AudioClip));
        yield return null;
        AudioClip audio3 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio3.name, audio3);

        resources = Resources.Load("SGGame/" + this.openedLessonNum + "/Audio/daojuchufa", typeof(AudioClip));
        yield return null;
        AudioClip daojuchufa = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(daojuchufa.name, daojuchufa);

        // bgManager
        resources = Resources.Load("SGGame/" + this.openedLessonNum + "/Audio/bgm", typeof(AudioClip));
        yield return null;
        AudioClip audio6 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio6.name, audio6);
        // miniGameManager

        resources = Resources.Load("SGGame/" + this.openedLessonNum + "/Audio/try", typeof(AudioClip));
        yield return null;
        AudioClip audio7 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio7.name, audio7);

        resources = Resources.Load("SGGame/" + this.openedLessonNum + "/Audio/shibai", typeof(AudioClip));
        yield return null;
        AudioClip audio8 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio8.name, audio8);


        // Looked up by each clip's own name, so these work whatever the asset is called inside.
        bgmAS.clip = audioDict[audio6.name];
        gameAS.clip = audioDict[audio1.name];

        SetBtnFunc();

        // Raises loadingOver, shows the target picture and then hides the loading image, which
        // releases Update.
        loadingOver = true;
        targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];
        loadingImg.SetActive(false);
    }

    // 资源装载方式为AB包
    IEnumerator LoadingModelFromAssetBundle()
    {
        if (aBURLJd == null)
        {
            aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));
        }

        print("openedLessonNum:  " + openedLessonNum);
        string ResDownLoadPath = aBURLJd["GAMESG"]["AB" + openedLessonNum].ToString();

        if (abLocalDownload == true)
        {
            // Example for lesson 43: ".../ABs/AndroidBundle/sggame43ab".
            ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/" + "sggame" + openedLessonNum + "ab";
        }
        resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
        yield return resBundle;

        // On a download error the coroutine ends and the loading image stays up, so the scene
        // keeps waiting.
        if (resBundle.error != null)
        {
            Debug.Log("ab 加载 出错  !!!!!   " + resBundle.error);
            yield break;
        }

        // After the yield above the request has finished, so this is true whenever there was no
        // error.
        if (resBundle.isDone)
        {
            // game object

            AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("htfj_1201", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            model = Instantiate(modelPreb) as GameObject;
            yield return null;
            modelPreb = null;
            model.transform.parent = modelCamera.transform;
            model.transform.localPosition = new Vector3(0f, -0.079f, 0.8f);
            model.transform.localEulerAngles = new Vector3(0f, -180f, 0f);
            model.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("BackGround", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            background = Instantiate(modelPreb) as GameObject;
            background.SetActive(false);
            yield return null;
            modelPreb = null;
            background.transform.parent = modelCamera.transform;
            background.transform.localPosition = new Vector3(0f, 0f, 20f);
            background.transform.localEulerAngles = new Vector3(90f, -180f, 0f);
            background.transform.localScale = new Vector3(1.6f, 1f, 0.9f);

            modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

            // texture2D
            resources = resBundle.assetBundle.LoadAsset("t1", typeof(Texture2D));
            yield return null;
            targetImgTexture[0] = resources as Texture2D;
            resources = null;

            // ai object

            yield return null;
            resources = resBundle.assetBundle.LoadAsset("objImg", typeof(Sprite));
            yield return null;
            objSprite = resources as Sprite; // 通过image组件变换
            resources = null;

            yield return null;
            resources = resBundle.assetBundle.LoadAsset("t3", typeof(Texture2D));
            yield return null;
            targetImgTexture[2] = resources as Texture2D;
            resources = null;
            yield return null;

            // 音频片段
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

            // bgManager
            resources = resBundle.assetBundle.LoadAsset("bgm", typeof(AudioClip));
            yield return null;
            AudioClip audio6 = resources as AudioClip;
            resources = null;
            yield return null;
            audioDict.Add(audio6.name, audio6);

            // miniGameManager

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

            // Unload(false) runs only after every asset has been instantiated or referenced, so
            // those objects stay alive.
            resBundle.assetBundle.Unload(false); // 使AB包中的内容和相应资源文件同时卸载(bool:true)
            print("AB loadingOver");
        }
    }

    public void AddComponentToModel() { }

    // 分数界面：倒计时、得分、星级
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
        /// <summary>
        /// Decides whether GreatEnding is sent when the countdown ends.
        /// </summary>
        private bool greatEnding;

        /// <summary>
        /// Binds child objects to fields by name first, so the button listeners and OnEnable find
        /// them set.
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
        /// Each activation resets the score and restarts the countdown.
        /// </summary>
        void OnEnable()
        {
            point = 0;
            pointText.GetComponent<Text>().text = point.ToString();
            scoreText.GetComponent<Text>().text = point.ToString();
            StartGame();
        }

        /// <summary>
        /// The slider doubles as the clock: 60 units equal 60 seconds.
        /// </summary>
        public void StartGame()
        {
            timeSlider.GetComponent<Slider>().minValue = 0f;
            timeSlider.GetComponent<Slider>().maxValue = 60f;
            timeSlider.GetComponent<Slider>().value = 60f;
            winImg.SetActive(false);
            StartCoroutine(CountDownTime());
        }

        // 倒计时
        IEnumerator CountDownTime()
        {
            // Each 0.1 s wait removes 0.1 while isGameStart is true, so about 600 steps empty the
            // slider; the slider clamps at its minimum of 0, which ends the loop.
            while (timeSlider.GetComponent<Slider>().value > 0f)
            {
                yield return new WaitForSeconds(0.1f);
                if (isGameStart)
                {
                    timeSlider.GetComponent<Slider>().value -= 0.1f;
                }
            }
            yield return null;
            // point starts at 0, rises by one in addPoint and drops only while above 0 in
            // subPoint, so it is never negative and this branch always runs.
            if (point >= 0)
            {
                greatEnding = true;
            }
            if (greatEnding)
            {
                // SendMessage reaches private methods too, so GameControl.GreatEnding on
                // gameManager runs; the 5-second wait lets its animation and clip play before the
                // results screen.
                gameManager.SendMessage("GreatEnding");
                yield return new WaitForSeconds(5f);
            }
            GameOver();
        }

        /// <summary>
        /// Stops game logic through gameManager, shows the results panel and puts focus on the
        /// again button.
        /// </summary>
        public void GameOver()
        {
            gameManager.SendMessage("GameOver");
            winImg.SetActive(true);
            showStar();
            EventSystem.current.SetSelectedGameObject(win_again);
        }

        /// <summary>
        /// Both texts show the same score: one during play and one on the results panel.
        /// </summary>
        public void addPoint()
        {
            point++;
            pointText.GetComponent<Text>().text = point.ToString();
            scoreText.GetComponent<Text>().text = point.ToString();
        }

        public void subPoint()
        {
            // The guard keeps the score from going below 0.
            if (point > 0)
            {
                point--;
                pointText.GetComponent<Text>().text = point.ToString();
                scoreText.GetComponent<Text>().text = point.ToString();
            }
        }

        // 根据分数显示星级
        public void showStar()
        {
            print("point: " + point);
            if (point == 0)
            {
                StartCoroutine(SetStar(0));
            }
            else if (point > 0 && point < 16)
            {
                StartCoroutine(SetStar(1));
            }
            else if (point >= 16 && point < 24)
            {
                StartCoroutine(SetStar(2));
            }
            else if (point >= 24 && point < 32)
            {
                StartCoroutine(SetStar(3));
            }
            else if (point >= 32 && point < 42)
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
            // Reloads the current scene by name, restarting the whole lesson.
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        void QuitBtnEnter()
        {
            // Routes quit through the manager's quit handler, which unloads the bundle and returns
            // to the level scene.
            gameManager.SendMessage("quitBtnEneter");
        }

        /// <summary>
        /// Hides every star, then reveals one per second up to level; score needs at least as many
        /// children as the level asked for.
        /// </summary>
        IEnumerator SetStar(int level)
        {
            for (int j = 0; j < score.transform.childCount; j++)
            {
                score.transform.GetChild(j).gameObject.SetActive(false);
            }
            for (int i = 0; i < level; i++)
            {
                yield return new WaitForSeconds(1f);
                score.transform.GetChild(i).gameObject.SetActive(true);
            }
        }

        // 按子物体名称给同名的GameObject变量赋值
        void SetValue()
        {
            Transform[] children = gameObject.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < children.Length; i++)
            {
                foreach (FieldInfo fi in GetType().GetFields())
                {
                    if (fi.FieldType == children[i].gameObject.GetType())
                    {
                        if (children[i].name == fi.Name || children[i].name == fi.Name + "(Clone)")
                        {
                            fi.SetValue(this, children[i].gameObject);
                        }
                    }
                }
            }
            // Needs gameManager set beforehand and carrying both SGGameManager43 and GameControl.
            objSprite = gameManager.GetComponent<SGGameManager43>().objSprite;
            objectImg.GetComponent<Image>().sprite = objSprite;
            objImg.GetComponent<Image>().sprite = objSprite;
            quitImg = gameManager.GetComponent<GameControl>().quitImg;
        }
    }

    #region
    // 变量汇总 GameControl.cs
    public class GameControl : MonoBehaviour
    {
        public static GameControl gameControl;
        // cv
        public Mat rgbaMat;
        private CascadeClassifier cascade; //脸部识别
        private MatOfRect faces;
        private Rect[] faceRects;

        private Texture2D texture;
        private Color32[] colors,faceColors;

        // 模型
        public GameObject modelCamera;
        public GameObject model;
        public Material faceMaterial;
        // cube 检测眨眼
        public GameObject faceCube;
        // 游戏UI
        public GameObject gameUI;
        // 退出画面
        public GameObject quitImg;
        //ScoreMananger
        public ScoreMananger scoreMananger;
        public Dictionary<string, AudioClip> audioDict;
        public Sprite objSprite;
        public AudioSource gameAS;

        private Vector3 modelPos;
        private AnimatorStateInfo gameAniState;
        private int tempAniStateInt;

        /// <summary>
        /// Centre point in normalised 0 to 1 coordinates.
        /// </summary>
        private Point center = new Point (.5, .5);
        // 外部环境变化变量
        private float rgTime;

        // bool变量
        private Component SGGameManager;
        private bool inited;
        private bool isModelMoving;
        public bool isGameOver;

        //伙伴位于上下左右的方向
        private int tempDirect;

        /// <summary>
        /// Copies the manager's fields first, because InitGameUI relies on gameUI coming from that
        /// copy.
        /// </summary>
        void Start()
        {
            gameControl = this;
            GetGameObjectFromManager();
            Screen.sleepTimeout = SleepTimeout.NeverSleep;//保持屏幕常亮
            rgbaMat = new Mat();
            rgTime = 0f;
            StartCoroutine(InitGameUI());
        }

        // Update is called once per frame
        void Update () {
            // Nothing runs per frame until inited is set.
            if (!inited)
                return;
        }

        /// <summary>
        /// GAME---start
        /// // 游戏部分  比赛  在指定的颜色区域  获取指定个数的黑色像素点，然后，颜色区域-像素点=模型奖励个数
        /// </summary>

        //胜利情况
        private void GreatEnding()
        {
            print("GreatEnding!!!!!!!");
            isGameOver = true;
            model.transform.localPosition = new Vector3(0f, -0.079f, 0.8f);
            model.transform.localEulerAngles = new Vector3(0f,180f,0f);
            model.transform.localScale = new Vector3(1f, 1f, 1f);
            model.GetComponent<Animator>().SetTrigger("shengli");
            // The dictionary key is the clip's own name, so a clip with another name throws here.
            gameAS.clip = audioDict["greatending"];
            gameAS.Play();
        }

        //输的情况
        private void GameOver()
        {
            isGameOver = true;

            print("GameOver!!!!!!!!");
            quitImg.SetActive(false);
            model.SetActive(false);


        }

        /// <summary>
        /// GAME---end
        /// </summary>

        /// <summary>
        /// 加载游戏UI
        /// </summary>
        IEnumerator InitGameUI()
        {
            yield return null;
            scoreMananger = gameUI.AddComponent<ScoreMananger>();
            // gameUI was instantiated inactive, so ScoreMananger.Awake has not yet run;
            // gameManager must be set before the activation below triggers Awake, whose SetValue
            // reads it.
            scoreMananger.gameManager = gameObject;

            gameUI.SetActive(true);
        }

        /// <summary>
        /// 动画机相关
        /// </summary>
        #region
        void AniamtorCheck()
        {
            gameAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
            if (tempAniStateInt == gameAniState.fullPathHash)
            {
                return;

            }
            else
            {
                tempAniStateInt = gameAniState.fullPathHash;
            }
        }
        #endregion

        /// <summary>
        /// Returns either 4 or a random value below 1.5; a previous value of 1.2 or more makes the
        /// next call return 4. Example: 1.3 is returned, the next call returns 4, the call after
        /// draws a new value.
        /// </summary>
        public float GetInitTime()
        {
            // From 4, a fresh draw is made and then tested against 1.2 like any other value.
            if (rgTime == 4f)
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

        /// **************************
        /// 和Unity相关变量收集
        /// *************************
        void GetGameObjectFromManager()
        {
            // 获得SGGameManager脚本中被赋值过的变量，并且去匹配了本脚本中的一些同名的变量，如果类型一样就把SGGameManager中的变量值赋值给本脚本中的变量。
            foreach (Component c in GetComponents<Component>())
            {
                if (c.GetType().Name.Contains("SGGameManager"))
                {
                    SGGameManager = c;
                }
            }

            // SGGameManager中的变量，并循环的转化为FieldInfo类型，方便进行反射操作
            foreach (FieldInfo fi1 in SGGameManager.GetType().GetFields())
            {
                // 本脚本中的变量
                foreach (FieldInfo fi2 in GetType().GetFields())
                {
                    // 找到两者的变量名相同，或类型一样赋值
                    if (fi1.Name == fi2.Name)
                    {
                        if (fi1.Name == "ResDownLoadPath" || fi1.Name == "ddGuideModelPath")
                        {
                            if (fi1.GetValue(SGGameManager).ToString() != string.Empty)
                            {
                                fi2.SetValue(this, fi1.GetValue(SGGameManager));
                            }
                        }
                        else
                        {
                            // 找到两者的变量名相同，或类型一样赋值
                            fi2.SetValue(this, fi1.GetValue(SGGameManager));
                        }
                    }
                }
            }
        }
    }
    #endregion

    // 使用跨平台
    #region
    public class ServerForCamera : MonoBehaviour {

	private Socket serverSocket;
	private Socket serverRevSocket;

	/// <summary>
	/// Only key 0 is ever used, so at most one client is tracked.
	/// </summary>
	private Dictionary<int,Socket> clients = new Dictionary<int, Socket> ();
	/// <summary>
	/// Receive buffer size; bigger messages arrive over several reads and are joined in que.
	/// </summary>
	public int maxSize = 1024;
	/// <summary>
	/// TCP port the server listens on.
	/// </summary>
	public int myProt = 8885;
	public string host = "0.0.0.0";
	byte[] result;
	/// <summary>
	/// Bytes received but not yet consumed as whole messages.
	/// </summary>
	public List<byte> que = new List<byte>();
		int nclientId;
	bool needSend;
    public GameObject serverBroadcast;
    public GameObject targetPlane;
    public GameObject GameManager;

    public float ctime;
    public float sendingInterval;
    public RawImage rimg;

    public bool needShowShutterBtn;

    public bool realTimeSending;

    public InputField inputSendingInterval;

        Texture2D newTexture;

		/// <summary>
		/// Latest frame from the phone; LoadImage resizes it to each incoming image.
		/// </summary>
		public Texture2D texture;

    private bool _init = false;

    /// <summary>
    /// Set on the main thread once the first connection is noticed; gates all receiving in Update.
    /// </summary>
    public bool clientConnected;
    /// <summary>
    /// Set on the accept callback's thread and read in Update, which moves the new connection onto
    /// the main thread.
    /// </summary>
    private bool firstClientConnected;
    private bool clientLost;

    /// <summary>
    /// While true, frames with no complete message count toward the disconnect timeout.
    /// </summary>
    private bool getTexture;

    private int checkingTime;

    void Awake()
    {
        // 创建局域网广播物体
        serverBroadcast = new GameObject("broadcast");
        serverBroadcast.transform.parent = this.gameObject.transform;
        serverBroadcast.AddComponent<SvrBroadcast>();

        // Found by object name; SendTargetImg reads its texture.
        targetPlane = GameObject.Find("targetPlane");
        
    }

    void Start()
    {
        initServer();
    }

    /// <summary>
    /// 服务器开始监听
    /// </summary>
    public void initServer(){
            serverBroadcast.SetActive(true);

            // A 1x1 placeholder; LoadImage replaces its size and pixels with each received image.
            texture = new Texture2D (1, 1); // 对mat进行转换

			result = new byte[maxSize];
            IPAddress ip = IPAddress.Parse(host);
			serverSocket = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			serverSocket.Bind(new IPEndPoint(ip,myProt));
			// Up to 10 pending connections are queued by the OS.
			serverSocket.Listen (10);
			// The accept callback runs on a thread-pool thread, so it only stores the socket and
			// sets flags for Update.
			serverSocket.BeginAccept (new System.AsyncCallback(Accept),serverSocket);
			Debug.Log(string.Format("启动监听{0}成功",serverSocket.LocalEndPoint.ToString()));
	}

    /// <summary>
    /// 判断客户端连接
    /// </summary>
    void Update() {

        // The first-connection handshake runs here on the main thread, replying "ServerAccept" as
        // a text message.
        if (firstClientConnected)
        {
            firstClientConnected = false;

            this.sendAllClient(Encoding.Default.GetBytes("ServerAccept"), 1);
            clientConnected = true;
        }

    if (clientConnected)
    {
        checkingTime++;

        // Drains the socket into que, then the loop pulls out every complete message before the
        // frame ends.
        tryRecv();
        while (true)
        {
            Msg msg = tryGetMsg();
            if (msg==null)
            {
                if (getTexture)
                {
                    if (!clientLost)
                    {
                        // Counts frames with no complete message; time1 restarts at -200, so 301
                        // empty frames in a row, about 5 seconds at 60 fps, close the connection.
                        time1 += 1;
                        print("time1:   " +time1);
                        if (time1 > 100)
                        {
                            print("disconnect!!!!   "+ time1);
                            clientLost = true;
                            time1 = -200;
                            CloseSocket();
                        }
                    }
                }
                break;
            }

            // Type 0 is image bytes; each one resets the timeout counter.
            if (msg.types == 0)
            {
                time1 = -200;

                texture.LoadImage(msg.data);
            }
            else if (msg.types == 1)
            {
                // Type 1 is a text command, read with the platform default encoding.
                string msgText = Encoding.Default.GetString(msg.data);
                print(Encoding.Default.GetString(msg.data));

                switch (msgText)
                {
                    case "ClientReady":
                        // 连接成功后停止UDP广播
                        if (serverBroadcast.activeSelf)
                        {
                            serverBroadcast.SendMessage("StopBroadcast");
                            serverBroadcast.SetActive(false);

                            sendAllClient(Encoding.Default.GetBytes("ServerReady"), 1);
                            clientLost = false;
                            GetTextureFromClient();
                            ShowShutterBtn(needShowShutterBtn); // 是否存在拍照按钮
                        }
                        break;
                    case "take photo":
                        break;
                    case "GetTempletImg":
                        print("SendTargetImg!!!!");
                        SendTargetImg(); // 把目标图片发送secondDevice
                        break;
                    // The client left normally: its socket is closed and dropped, then the
                    // broadcast and accept restart for a new client.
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

                        // A paused client is treated as lost: CloseSocket resets the connection
                        // and the timeout counter is reset.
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
    /// 把扫描的卡片发送到远程摄像头 
    /// </summary>
    public void SendTargetImg()
    {
        // The texture must be a readable Texture2D for EncodeToPNG; it goes out as a type 0
        // message.
        Texture2D t2d = targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
        print(t2d.format);
        sendAllClient(t2d.EncodeToPNG(),0);
    }

    /// <summary>
    /// Asks the client to start streaming frames and arms the timeout.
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

    /// <summary>
    /// Stops the stream and disarms the timeout.
    /// </summary>
    public void StopGetTextureFromClient()
    {
        getTexture = false;
        sendAllClient(Encoding.Default.GetBytes("stop get texture"), 1);
    }

    // 扫描完图片后的善后工作
    public void ScanOver()
    {
        getTexture = false;
        sendAllClient(Encoding.Default.GetBytes("scan over"), 1);
    }

    void OnGUI()
    {
    }
#region
    /// <summary>
    /// A closed listener makes EndAccept throw ObjectDisposedException, which ends the callback
    /// quietly.
    /// </summary>
    private void Accept(System.IAsyncResult iar){
            //结束挂起的异步接受，并返回一个新的 Socket 来处理与调用方的通信
			Socket  s = (Socket)iar.AsyncState;
			Socket myClientSocket;
			try { myClientSocket = s.EndAccept (iar); } catch (System.ObjectDisposedException) { return; }
			if (myClientSocket != null) {
				// Locked because this runs off the main thread; Add throws if key 0 is still
				// present.
				lock (clients) {
					clients.Add (0, myClientSocket);				
				}

                Debug.Log("a new client is come.");
                firstClientConnected = true;
                //クライアント処理
                serverRevSocket = clients[0];
            }
		}

    /// <summary>
    /// Accept does not re-arm itself, so a new client is accepted only after this is called.
    /// </summary>
    public void ServerReAccept()
    {
        serverSocket.BeginAccept(new System.AsyncCallback(Accept), serverSocket);

    }

    #endregion
    /// <summary>
    /// Sends any text as a type 1 message.
    /// </summary>
    public void CheckClienStillOn(string str)
    {
        sendAllClient(Encoding.Default.GetBytes(str), 1);
    }

    private void tryRecv()
    {
        // Reads only what is already buffered, so Update never blocks on the socket.
        while (serverRevSocket.Available > 0)
        {
            try
            {
                //接收数据
                int recv = serverRevSocket.Receive(result);
                for (int i = 0; i < recv; i++)
                {
                    que.Add(result[i]);
                }
            }
            catch (System.Exception e)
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
    /// Frame format: 4-byte length, 4-byte type, then the payload, with integers in the machine's
    /// byte order. Example: 12 queued bytes holding length 4 and type 1 yield a 4-byte text message
    /// and all 12 are removed.
    /// </summary>
    public Msg tryGetMsg()
    {
       // Needs more than 8 bytes, so a zero-length message waits until further bytes arrive.
       if (que.Count > 8)
       {
            byte[] lenBytes = que.GetRange(0, 4).ToArray();
            int len = System.BitConverter.ToInt32(lenBytes, 0);
            byte[] typeBytes = que.GetRange(4, 4).ToArray();
            int types = System.BitConverter.ToInt32(typeBytes, 0);

            // Lengths outside 0 to 16 MiB reset the connection; CloseSocket also clears que.
            if (len < 0 || len > 16 * 1024 * 1024)
            {
                CloseSocket();
                return null;
            }
            
            // A partial payload stays queued until a later read completes it.
            if (que.Count >= 8 + len)
            {
                Msg msg = new Msg();
                msg.len = len;
                msg.types = types;  //接收到的每一条Msg信息都有类型
                msg.data = que.GetRange(8, len).ToArray();
                que.RemoveRange(0, 8 + len);
				/*
				 * tcp 收发数据,图片过大导致接受方会把图片拆分接收    所以 如果不是在 Update 里面接受 将容易出现问题
		                 * 解决方法,在Msg 包,中添加长度消息头
		                 */ 
                return msg;
            }
        }
        return null;
    }
#region
    public void sendAllClient(string msg, int bytesType)
    {
        // Iterates over a copy because a failed send can call CloseSocket, which removes the
        // client during the loop.
        foreach (KeyValuePair<int,Socket> client in new List<KeyValuePair<int,Socket>>(clients))
        {
            // This overload encodes as ASCII, while the byte overload's callers use the platform
            // default encoding.
            sendMsg(client.Key, Encoding.ASCII.GetBytes(msg), bytesType);
        }
    }

    public void sendAllClient(byte[] msg, int bytesType)
	{
		foreach (KeyValuePair<int,Socket> client in new List<KeyValuePair<int,Socket>>(clients))
		{
		    sendMsg(client.Key, msg,bytesType);
		}
	}

    /// <summary>
    /// Timeout frame counter; -200 is its reset value, and Update closes the connection once it
    /// passes 100.
    /// </summary>
    int time1 = -200;

    private void sendMsg(int cid,byte[] bs,int bytesType)
    {
        Socket myClientSocket = clients[cid];
        print("myClientSocket.Connected:  " + myClientSocket.Connected + " ,  Available: " +myClientSocket.Available);

        try
        {
            // Length, type and payload go out as three sends in the same order tryGetMsg reads
            // them.
            myClientSocket.Send(System.BitConverter.GetBytes(bs.Length));
            myClientSocket.Send(System.BitConverter.GetBytes(bytesType));
            myClientSocket.Send(bs);
        }
        catch (System.Exception ex)
        {
            Debug.LogException(ex);
            // The connection is reset only when the socket reports it is no longer connected.
            if (!myClientSocket.Connected)
            {
                clientLost = true;
                CloseSocket();

                time1 = -200;
            }
        }
    }

    #endregion
    /// <summary>
    /// 关闭socket
    /// </summary>
    public void removeClient(int cid){
			lock (clients) { 
				clients.Remove (cid);
			}
				
		}


    /// <summary>
    /// Does nothing before a client ever connected; otherwise it closes the client socket, drops it
    /// and restarts discovery and accept for the next client.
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
            // Shutdown can throw on a socket that is already broken; the error is logged and
            // closing goes ahead.
            serverRevSocket.Shutdown(SocketShutdown.Both);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
        serverRevSocket.Close();
        clients.Remove(0);
        clientConnected = false;
        // 服务器重新打开
        serverBroadcast.SetActive(true);
        ServerReAccept();

        // Leftover bytes from the old connection are dropped so they are not read as the next
        // client's header.
        if (que.Count!=0)
        {
            que.Clear();
        }
        
    }

    // 按下回退键或者视频运行中进行切换 程序处于aplicationPaused状态时，断开和服务器的连接
    void OnApplicationPause(bool pauseStatus)
    {
        // Pausing drops the client, which the phone must reconnect to after resume.
        if (pauseStatus)
        {
            CloseSocket();
        }
        else
        {
            // A connection accepted but not yet handed to Update is discarded on resume and
            // accepting restarts.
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
    /// 关闭服务器
    /// </summary>
    void OnDestroy()
    {
        print("OnDestroy!!!!!!!!!!");
        // Closing the listener ends any pending accept, which Accept catches as
        // ObjectDisposedException.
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

    #region
    /// <summary>
    /// One framed message: len is the payload size, types is 0 for image bytes or 1 for text, data
    /// is the payload.
    /// </summary>
    public class Msg {
		public int len;
		public int types;
		public byte[] data;
		public Msg(){len = 0;types = 0;data = null;}
	}
#endregion


//////////////////////////////////////////////////广播服务器
#region

    public class SvrBroadcast : MonoBehaviour
    {

        /// <summary>
        /// Static, so the socket, target and payload are shared by every instance.
        /// </summary>
        private static Socket sock;
        private static IPEndPoint iep1;
        private static byte[] data;

        private Thread thread1;
        private Socket serverSocket;

        public string host = "0.0.0.0";

        private bool startBroadcast;


        void OnEnable()
        {
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            //　广播地址（如此填写所有人都能收到)                 
            iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);

            // 获取Dns的IP列表
            string strHostName = Dns.GetHostName(); //得到本机的主机名
            IPAddress[] addressList = Dns.GetHostAddresses(strHostName);
            string hostIP = string.Empty;
            // Takes the first non-loopback IPv4 address of this host.
            for (int i = 0; i < addressList.Length; i++)
            {
                if (addressList[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(addressList[i]))
                {
                    print(addressList[i].ToString());
                    hostIP = addressList[i].ToString();
                    break;
                }
            }

            // With no such address nothing is sent and no thread starts.
            if (hostIP == string.Empty)
            {
                return;
            }


            string deviceName = SystemInfo.deviceModel;
            // Payload is the IP, a separator and the device model, for example
            // "<ip>*DeviceName:*<model>".
            data = Encoding.Default.GetBytes(hostIP + "*DeviceName:*" + deviceName);
            // 报文头设置
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            // 布报文
            sock.SendTo(data, iep1);
            startBroadcast = true;
            // The loop below runs on its own thread and keeps sending until startBroadcast turns
            // false.
            thread1 = new Thread(new ThreadStart(BroadcastMessage));
            thread1.Start();
        }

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
        /// Reached through SendMessage from ServerForCamera; clears the loop flag and closes the
        /// shared socket.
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
        /// Aborts the sender thread if it is still alive, for example while it sleeps between
        /// sends.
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
#endregion
#endregion
}
