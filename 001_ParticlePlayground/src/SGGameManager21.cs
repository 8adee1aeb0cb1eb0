using System.Collections;
using System.Collections.Generic;
using OpenCVForUnity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System;
using OpenCVForUnitySample;
using LitJson;

using System.Reflection;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using DG.Tweening;

using Rect = OpenCVForUnity.Rect;

public class SGGameManager21 : MonoBehaviour
{
    //给 游戏管理类 一个静态实例变量
    public static SGGameManager21 Instance;

    /// <summary>
    /// Added to Quad in Start only when a webcam is listed and the camera-check preference reads
    /// "true"; otherwise it stays null and frames come from camServer. Like every public field
    /// here, it can also be overwritten in Start by the reflection copy from a same-named public
    /// field on GameObjMagSG.
    /// </summary>
    public WebCamTextureToMatSample quadQTMat;
    /// <summary>
    /// Working frame: Update copies each new camera image into it, mirrors it in place, and then
    /// cuts and shrinks it for colour detection.
    /// </summary>
    public Mat rgbMat;
    public List<GameObject> Num_List = new List<GameObject>();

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
    public GameObject jdtModel;         //结界台
    public GameObject smkModel;         //flashico_smk
    /// <summary>
    /// Replaced during loading by the instantiated fb_1110 prefab under modelCamera; it later
    /// carries DartsController and is watched by modelAnimationContorl.
    /// </summary>
    public GameObject model;
    public GameObject dartModel;       //飞镖模型
    /// <summary>
    /// thief and dartModel hold loaded prefab instances that DartsController clones through
    /// Instance, so they act as templates rather than as gameplay objects.
    /// </summary>
    public GameObject thief;
    public GameObject dartThief;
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

    //媒体资源存取字典
    public Dictionary<string, AudioClip> audioDict;

    public Material faceMaterial;
    /// <summary>
    /// Sized to 10 in Start, but the loaders fill only indices 0 and 2: index 0 is shown on
    /// targetPlane, and index 2 supplies the alpha mask in SetTargetRect.
    /// </summary>
    public Texture2D[] targetImgTexture;
    public Texture2D[] huaTexture;

    //AssetBundle URL JsonData 
    public JsonData aBURLJd;
    //ab 是否从本地下载
    public bool abLocalDownload;
    //是否是从资源文件夹中直接加载资源
    public bool resourceDownload;

    /// <summary>
    /// Taken in Start from modelCamera's AudioSource, so modelCamera must already be assigned by
    /// then; GameAudioPlay and the start-of-game block play clips through it.
    /// </summary>
    public AudioSource gameAS;
    public Sprite objSprite;

    public Material hua1Material;
    public Material hua2Material;

    //服务器广播
    public ServerForCamera camServer;
    /// <summary>
    /// Created by initServerCamera to host the ServerForCamera component when no local webcam is
    /// used.
    /// </summary>
    public GameObject serverForCameraObj;

    public GameObject broadCastObj;
    public bool openCamServer;

    #region private variable

    /// <summary>
    /// Request for the lesson AssetBundle; LoadingGameUIPrefab waits on it before quitting on a UI
    /// bundle error, and UnloadResources unloads its bundle.
    /// </summary>
    private WWW resBundle;
    private UnityEngine.Object resources;
    /// <summary>
    /// Reused as a one-shot holder: each loader step stores a prefab here, instantiates it and sets
    /// the field back to null.
    /// </summary>
    private UnityEngine.Object modelPreb;   //加载的模型的预制件对象

    /// <summary>
    /// Fixed at 21 in Start; it builds the Resources paths such as SGGame/21/Model/fb_1110 and the
    /// bundle key AB21.
    /// </summary>
    private int openedLessonNum;
    private int openedLevelNum;

    //获取游戏预设物体管理类
    private Component gameObjectManagerComp;

    /// <summary>
    /// PlayerPrefs key whose string value is parsed as the bundle URL JSON when aBURLJd is null.
    /// </summary>
    private string ABJdOfStrStr = "ABJdOfStr";
    private string openedLessonNumStr = "OpenedLessonNum";

    private Texture2D texture;
    private Texture2D previewTexture;
    private Color32[] colors;
    /// <summary>
    /// Binary 160×90 mask built once by SetTargetRect from the alpha channel of
    /// targetImgTexture[2]. DetectColor and ColorTrack use it as a copy mask, so it must exist
    /// before detection runs and must match the 160×90 frame size.
    /// </summary>
    private Mat targetMat;  //除底面外的四个表面
    /// <summary>
    /// Set by ColorFoundedFunc; once true, Update skips colour detection and the jdt animation
    /// check for the rest of the scene.
    /// </summary>
    private bool foundedTagetColor;
    /// <summary>
    /// Set by either loader only after every asset is in place; until then Update handles input
    /// only.
    /// </summary>
    private bool loadingOver;
    /// <summary>
    /// Makes the start-of-game block in Update run a single time after isModelShowOver turns true.
    /// </summary>
    private bool setGameControl;
    private bool isModelShowOver;

    //摄像机是否存在的标志
    private string MelriTraCameraCheckStr = "IsMelritraCameraFound";

    //返回情况的标志字段
    private string isGameBackToLevelStr = "IsGameBackToLevel";

    private CascadeClassifier cascade;
    private MatOfRect faces;
    private Rect[] faceRects;

    private float faceFoundTime;

    /// <summary>
    /// Last seen state hash of the model's layer 0; starting at 1 lets the first real hash count as
    /// a change.
    /// </summary>
    private int modelAniStateIndex = 1;         //联盟2017
    private int jdtAniStateIndex = 1;           //联盟2017
    //动画控制的变量
    private AnimatorStateInfo modelAniState;    //联盟2017
    private AnimatorStateInfo jdtAniState;      //联盟2017

    //找到五色颜色的时间
    private float foundedTime;
    #endregion

    void Awake()
    {
        //让这个实例就是我自己
        //也就是让管理器对象管理自己
        Screen.sleepTimeout = -1;
        Instance = this;

    }

    // Use this for initialization
    void Start()
    {
        // Arrays and the clip dictionary are created before GetGameObjectFromManager runs, so the
        // loaders it starts can write into them; a same-named public field on GameObjMagSG would
        // replace them during the reflection copy.
        materialArray = new Material[4];
        targetImgTexture = new Texture2D[10];
        huaTexture = new Texture2D[4];
        audioDict = new Dictionary<string, AudioClip>();

        openedLessonNum = 21;

        //加载AB  一个一个逐个加载资源
        GetGameObjectFromManager();

        // GetGameObjectFromManager runs first, so modelCamera may come from the reflection copy
        // before its AudioSource is read.
        gameAS = modelCamera.GetComponent<AudioSource>();

        rgbMat = new Mat();
        if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(MelriTraCameraCheckStr) != "true")
        {
            // Reached when no webcam is listed or the preference flag is anything but "true"; the
            // game then waits for a remote client through ServerForCamera. The else-if below
            // covers exactly the opposite case.
            initServerCamera();
            print("camera not found !!!");
        }
        else if (WebCamTexture.devices.Length > 0 && PlayerPrefs.GetString(MelriTraCameraCheckStr) == "true")
        {
            quadQTMat = Quad.AddComponent<WebCamTextureToMatSample>();
            print("camera found !!!");
        }

        // Starts unmirrored; the network camera path later sets the X scale to -1 on both
        // targetPlane and Quad.
        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1, 1);

    }

    // Update is called once per frame
    void Update()
    {
        // Runs before the loadingOver gate, so the quit dialog keys work during loading as well.
        InputDetect();

        if (!loadingOver)
        {
            return;
        }

        // Runs once, after loading and after the model animator has reached yidong: it plays the
        // try clip, starts looping music and attaches the gameplay components.
        if (!setGameControl && isModelShowOver)
        {
            setGameControl = true;
            gameAS.clip = audioDict["try"];
            gameAS.Play();
            bgmAS.loop = true;
            bgmAS.Play();
            AddComponentToModel();
        }
        // Detection needs either a local webcam frame or a server texture; otherwise only the
        // model animation check below runs.
        if ((quadQTMat != null && quadQTMat.rgbaMat != null) || (camServer != null && camServer.texture != null))
        {
            

            // A connected remote client takes priority over the local webcam.
            if (camServer != null && camServer.clientConnected)
            {
                //将camServer的texture转换成 mat给背景显示；
                //将camServer的texture转换成Mat给颜色识别；
                Mat matTemp = new Mat(camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
                
                // A 4-channel Mat of the texture's height × width receives the pixels and is
                // released right after the copy, so no native buffer is kept from frame to frame.
                Utils.texture2DToMat(camServer.texture, matTemp);
                matTemp.copyTo(rgbMat);
                matTemp.release();
                // On the first frame after connecting, the camera-lost image is hidden and the
                // orthographic size set to 180. If Quad has no texture yet, it is given the server
                // texture, mirrored by an X scale of -1.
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
            }else if(WebCamTexture.devices.Length > 0 && PlayerPrefs.GetString(MelriTraCameraCheckStr) == "true")
            {
                quadQTMat.rgbaMat.copyTo(rgbMat);
            }
            else
            {
                // With no image source, the camera-lost image is shown and Update returns, which
                // also skips modelAnimationContorl for this frame.
                if (!cameraLostImg.activeSelf)
                {
                    cameraLostImg.SetActive(true);
                }
                return;
            }

            // Flip code 1 mirrors the frame around the vertical axis, left to right, before
            // detection.
            Core.flip(rgbMat, rgbMat, 1);

            // First usable frame only: allocates the display textures at the frame size and builds
            // the target mask. Frames narrower than 160 pixels are skipped, for example the 1×1
            // server texture before the first image arrives.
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
                // Quad's local X and Y scale divided by 10 sizes targetPlane, since a Unity plane
                // mesh spans 10 units.
                targetPlane.transform.localScale = new Vector3(Quad.transform.localScale.x/10f, 1, Quad.transform.localScale.y/10f);
                
                SetTargetRect();
            }
            if (!foundedTagetColor)
            {
                // Frames with an aspect ratio between 1.3 and 1.4 are cut to a centred 16:9 band
                // before shrinking, so the mask regions line up. For 640×480 the ratio is 1.333,
                // the band height is 0.5625 × 640 = 360 and the offset is (480 − 360) / 2 = 60,
                // giving rect (0, 60, 640, 360) resized to 160×90. A 1280×720 frame (ratio 1.78)
                // is resized directly.
                float pRatio = (float)rgbMat.width() / (float)rgbMat.height();
                Mat face16_9Mat;
                if (pRatio <= 1.4 && pRatio >= 1.3)
                {
                    int heightOffset = (int)(rgbMat.height() - 0.5625f * rgbMat.width()) / 2;
                    Rect faceSrc16_9Rect = new Rect(0, heightOffset, rgbMat.width(), (int)(0.5625f * rgbMat.width()));
                    face16_9Mat = new Mat(rgbMat, faceSrc16_9Rect);
                    Imgproc.resize(face16_9Mat, face16_9Mat, new Size(160, 90));
                }
                else
                {
                    face16_9Mat = new Mat();
                    Imgproc.resize(rgbMat, face16_9Mat, new Size(160, 90));
                }

                // Both the frame and targetMat are 160×90 here, which the masked copies in
                // DetectColor and ColorTrack rely on.
                if (DetectColor(face16_9Mat,"blue"))
                {
                    // foundedTime grows by the frame time only until it passes 0.2 and, on a miss,
                    // falls twice as fast, clamped at 0. At 60 fps about 13 matching frames (13 ×
                    // 0.0167 ≈ 0.217) pass the threshold, while one miss takes back about 0.033.
                    // Capping the growth keeps a long match from delaying the release.
                    if (foundedTime <= 0.2f)
                    {
                        foundedTime += Time.deltaTime;
                    }
                    print("found!!!!!!" + foundedTime);
                    // After the hold threshold, found=true lets the jdt animator play;
                    // jdtModelAnimationContorl then calls ColorFoundedFunc when that animator
                    // enters over.
                    if (foundedTime > 0.2f)
                    {
                        //通知结界台  开始表演结界
                        jdtModel.GetComponent<Animator>().SetBool("found", true);
                        //播放结界吸入的声音
                        if (!jdtModel.GetComponent<AudioSource>().isPlaying)
                        {
                            jdtModel.GetComponent<AudioSource>().Play();
                        }
                    }
                }
                else
                {                    
                    // found is cleared and the sound stopped only once the hold time has drained
                    // to zero, so brief detection gaps do not reset the animation.
                    foundedTime -= Time.deltaTime * 2f;
                    if (foundedTime <= 0)
                    {
                        foundedTime = 0f;
                        jdtModel.GetComponent<Animator>().SetBool("found", false);
                        if (jdtModel.GetComponent<AudioSource>().isPlaying)
                        {
                            jdtModel.GetComponent<AudioSource>().Stop();
                        }
                    }
                    
                }
                // Checked every frame while the colour is not yet found, since ColorFoundedFunc is
                // only reached through it.
                jdtModelAnimationContorl();
            }
        }


        // Runs each frame after loading, except when the camera-lost branch returned early.
        modelAnimationContorl();
    }

    /// <summary>
    /// Resolves Escape in priority order: it is ignored while loading or while the win image shows,
    /// quits when the camera is lost, closes an open quit dialog, and otherwise opens the dialog
    /// with focus on the cancel button.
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
        // Key code 10, A and L each click the currently selected UI object, which is expected to
        // carry a Button.
        KeyCode enterKey = (KeyCode)10;
        KeyCode aKey = KeyCode.A;
        if (Input.GetKeyUp(enterKey) || Input.GetKeyUp(aKey) || Input.GetKeyUp(KeyCode.L))
        {
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
            }
        }
    }

    /// <summary>
    /// Builds targetMat from the alpha channel of targetImgTexture[2]. Threshold type 1 is inverse
    /// binary, so pixels with alpha of 8 or less become 255 and the rest become 0. A 4:3 image is
    /// then cut to its centred 16:9 band, as in Update, and resized to 160×90; for a 1024×768
    /// image, the band is 576 rows starting at row 96.
    /// </summary>
    public void SetTargetRect()
    {
        Mat srcMat = new Mat(targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
        Utils.texture2DToMat(targetImgTexture[2], srcMat);

        List<Mat> mats=new List<Mat>();
        Core.split(srcMat, mats);
        targetMat = mats[3];
        Imgproc.threshold(targetMat, targetMat, 8, 255, 1);
        //由于目标图片是16：9的形式，测量时画面不一定是16：9，而且所测量的范围内一致；16：9缩放时，会导致画面缩放色块标注不精确
        //所以需要对 targetMat和rgbMap做 center在16：9的裁剪。
        //然后再缩小，这样可以保证区域内色块恒定
        float pRatio = (float)targetMat.width() / (float)targetMat.height();
        
        Mat face16_9Mat;
        if (pRatio <= 1.4 && pRatio >= 1.3)
        {
            int heightOffset = (int)(targetMat.height() - 0.5625f * targetMat.width()) / 2;
            Rect faceSrc16_9Rect = new Rect(0, heightOffset, targetMat.width(), (int)(0.5625f * targetMat.width()));
            print(heightOffset+"  , "+16f / 9f+"  ,  "+targetMat.width()+" , "+targetMat.height()+"  ,  "+faceSrc16_9Rect);
            face16_9Mat = new Mat(targetMat, faceSrc16_9Rect);                      
        }
        else
        {
            face16_9Mat = targetMat;
        }
        targetMat = face16_9Mat;
        Imgproc.resize(targetMat, targetMat, new Size(160, 90));
    }

    /// <summary>
    /// ColorTrack returns the masked region with the tracked colour at 0 and other pixels at 255,
    /// and copying it through targetMat zeroes everything outside the mask. It counts as a match
    /// when the non-colour area inside the mask forms exactly one outer contour (RETR_EXTERNAL)
    /// while the two-level search (RETR_CCOMP) finds more than one contour. In other words, the
    /// colour must appear as at least one hole inside that area.
    /// </summary>
    public bool DetectColor(Mat srcMat,string trackColor)
    {
        //1、进行色块检测、获取颜色中心矩形；
        //2、createMask，进行按位与运算，去掉其他无关颜色；
        //4、轮廓检测，
        //5、计数，轮廓数目
        bool x = false;
        Mat bfMat = ColorTrack(srcMat,trackColor);
        Mat bf2Mat = new Mat();
        bfMat.copyTo(bf2Mat, targetMat);

        // A separate copy gives the second contour search the same input as the first.
        Mat bf3Mat = new Mat();
        bf2Mat.copyTo(bf3Mat);

        List<MatOfPoint> greenPointList = new List<MatOfPoint>();
        Mat greenMat = new Mat();
        Imgproc.findContours(bf2Mat, greenPointList, greenMat, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);

        List<MatOfPoint> redPointList = new List<MatOfPoint>();
        Mat redMat = new Mat();
        Imgproc.findContours(bf3Mat, redPointList, redMat, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

        if(greenPointList.Count > 1 && redPointList.Count == 1)
        {
            x = true;
        }
        return x;
    }

    /// <summary>
    /// Size-and-range overload: resizes, converts BGR to HSV and keeps in-range pixels. It then
    /// smooths the mask with a 7×7 close, a 6×6 erode, a 14×14 dilate and a 7×7 close. Unlike the
    /// colour-name overload, it applies no targetMat mask and returns the colour as white.
    /// </summary>
    public Mat ColorTrack(Mat srcMat,Size setResize,Scalar minScalar,Scalar maxScalar)
    {
        //保存图像变量
        Mat resizeMat = new Mat();
        Mat threshMat = new Mat();
        Mat hsvMat = new Mat();
        Mat colorMat = new Mat();

        //设置图像的尺寸
        Imgproc.resize(srcMat, resizeMat, setResize);

        Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_BGR2HSV);
        Core.inRange(hsvMat, minScalar, maxScalar, colorMat);

        //创建结构单元
        Mat elementStruct1 = new Mat();
        Mat elementStruct2 = new Mat();
        Mat elementStruct3 = new Mat();

        elementStruct1 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        elementStruct2 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        elementStruct3 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(6, 6));
        Imgproc.morphologyEx(colorMat, colorMat, Imgproc.MORPH_CLOSE, elementStruct1);
        Imgproc.erode(colorMat, colorMat, elementStruct3);
        Imgproc.dilate(colorMat, colorMat, elementStruct2);
        Imgproc.morphologyEx(colorMat, colorMat, Imgproc.MORPH_CLOSE, elementStruct1);
        return colorMat;
    }

    /// <summary>
    /// The frame is first copied through targetMat, leaving zeros outside the mask, so srcMat must
    /// match targetMat's 160×90 size. Each colour picks an HSV range on OpenCV's 0–179 hue scale.
    /// Blue, yellow and any unknown name convert as RGB, while orange and red convert as BGR, so
    /// each hue range is relative to that channel order.
    /// </summary>
    public Mat ColorTrack(Mat srcMat,string trackColor)
    {
        //保存图像变量
        Mat resizeMat = new Mat();
        srcMat.copyTo(resizeMat, targetMat);

        Mat resizeMat2=resizeMat;
        
        Mat hsvMat = new Mat();
        Mat threshMat=new Mat();        
        Mat colorMat = new Mat();

        //设置颜色
        if (trackColor=="blue")
        {
            Imgproc.cvtColor(resizeMat2, threshMat,Imgproc.COLOR_RGB2HSV);
            Core.inRange(threshMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), colorMat);
        }else if (trackColor == "orange")
        {
            Imgproc.cvtColor(resizeMat2, threshMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(threshMat, new Scalar(49, 115, 164), new Scalar(117, 255, 255), colorMat);
        }
        else if (trackColor == "yellow")
        {
            Imgproc.cvtColor(resizeMat2, threshMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(threshMat, new Scalar(20, 55.78f, 239), new Scalar(60, 171.89f, 255), colorMat);
        }
        else if (trackColor== "red")
        {
            Imgproc.cvtColor(resizeMat2, threshMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(threshMat, new Scalar(115, 98, 0), new Scalar(141, 255, 255), colorMat);
        }
        else
        {
            Imgproc.cvtColor(resizeMat2, threshMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(threshMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), colorMat);
        }
        

        //创建结构单元
        Mat elementStruct1 = new Mat();
        Mat elementStruct2 = new Mat();
        Mat elementStruct3 = new Mat();

        elementStruct1 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        elementStruct2 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        elementStruct3 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        // Close fills small gaps, erode drops specks, dilate with the larger 14×14 element regrows
        // the kept regions, and a final close smooths the edges.
        Imgproc.morphologyEx(colorMat, colorMat, Imgproc.MORPH_CLOSE, elementStruct1);
        Imgproc.erode(colorMat, colorMat, elementStruct3);
        Imgproc.dilate(colorMat, colorMat, elementStruct2);
        Imgproc.morphologyEx(colorMat, colorMat, Imgproc.MORPH_CLOSE, elementStruct1);
        // Inverse threshold at 0: any nonzero pixel becomes 0 and every zero pixel becomes 255, so
        // the tracked colour ends up black.
        Imgproc.threshold(colorMat, colorMat, 0, 255, 1);
        return colorMat;
    }

    /// <summary>
    /// Finds the outer contours of a copy of src, leaving the caller's Mat unchanged, appends them
    /// to contours and reports the index and area of the largest. Equal areas keep the earlier
    /// index. With no contours, or only zero-area ones, maxIndex is 0 and maxArea is 0, so callers
    /// must check maxArea or the list count before indexing.
    /// </summary>
    public void FindMaxContours(Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea)
    {
        double area = 0;
        double maxarea = 0;
        Mat hierarchy = new Mat();

        Mat result = new Mat();
        src.copyTo(result);

        int temp = 0;

        Imgproc.findContours(result, contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);
        if (contours.Count > 0)
        {
            float[] radius = new float[1];
            Point c = new Point();
            List<MatOfPoint2f> conPoly = new List<MatOfPoint2f>();

            for (int i = 0; i < contours.Count; i++)
            {
                MatOfPoint2f conPoly2f = new MatOfPoint2f(contours[i].toArray());
                conPoly.Add(conPoly2f);

                area = Imgproc.contourArea(contours[i]);
                if (area > maxarea)
                {
                    maxarea = area;
                    temp = i;
                }
            }
        }
        maxArea = maxarea;
        maxIndex = temp;
    }

    public void PlayModelAnimation()
    {
    }

    //匹配到颜色后调用的方法
    public void ColorFoundedFunc()
    {
        // Runs when the jdt animator enters over; this flag then stops detection, so this path
        // fires once per scene. Each coroutine times from this call: effect1 and modelCamera at 0
        // s, model at 1 s, effect2 on at 2 s and off at 9.5 s, effect4 on at 3 s and off at 9 s.
        foundedTagetColor = true;
        targetPlane.SetActive(false);
        StartCoroutine(WaitForSetActive(effect1, true, 0));
        StartCoroutine(WaitForSetActive(effect2, true, 2));

        StartCoroutine(WaitForSetActive(effect4, true, 3));
        StartCoroutine(WaitForSetActive(effect2, false, 9.5f));
        StartCoroutine(WaitForSetActive(effect4, false, 9f));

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
    /// The toggle happens after the delay, measured in scaled game time by WaitForSeconds.
    /// </summary>
    IEnumerator WaitForSetActive(GameObject go, bool act, float second)
    {
        yield return new WaitForSeconds(second);
        go.SetActive(act);
    }
    /// <summary>
    /// 模型动画逻辑控制 
    /// </summary>
    public void modelAnimationContorl()
    {
        // Reads layer 0 every frame but acts only when the state hash changes; entering yidong
        // sets isModelShowOver, which lets Update start the game.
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

    public void jdtModelAnimationContorl()
    {
        // Same change-only check on the jdt animator: entering over calls ColorFoundedFunc once
        // per entry.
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
    /// With the source idle, the clip always plays; while it plays, justPlay true restarts it with
    /// the new clip and false drops the request. For example, DartsController passes yidong with
    /// false on each physics step a key is held, so the step sound is not restarted, while a hit
    /// passes daojuchufa with true and cuts in.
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
    /// Called once per load path, when the assets are ready or the bundle has failed; another call
    /// would add duplicate listeners.
    /// </summary>
    public void SetBtnFunc()
    {
        quitBtn.GetComponent<Button>().onClick.AddListener(quitBtnEneter);
        cancelBtn.GetComponent<Button>().onClick.AddListener(cancelBtnEneter);
    }

    /// <summary>
    /// Reached from the quit button, from Escape on the camera-lost screen, from a UI bundle error,
    /// and from the win screen's quit button via SendMessage.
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
    IEnumerator UnloadResources()
    {
        // Unload(false) frees the bundle but keeps objects already instantiated from it. A frame
        // passes between steps before unused assets are released and the LevelSG scene loads with
        // the return flag set.
        if (resBundle != null && resBundle.assetBundle != null)
        {
            // 释放资源文件
            resBundle.assetBundle.Unload(false);
            yield return null;
        }
        resources = null;

        //释放编辑器Assets文件夹中的没有使用的资源
        Resources.UnloadUnusedAssets();
        yield return null;

        PlayerPrefs.SetString(isGameBackToLevelStr, "true");

        SceneManager.LoadScene("LevelSG");

    }
    /// <summary>
    /// 获得游戏物体管理器 装配需要在游戏中加载的资源的地址和图片地址等，物体和资源的对象都存在这个类中
    /// 之后从这个类中遍历变量 匹配游戏物体管理类中的属性
    /// </summary>
    void GetGameObjectFromManager()
    {

        //遍历出 gameManager 上的所有 MonoBehaviour
        Component[] mbss = GetComponents<Component>();

        // Finds the component whose type name is exactly GameObjMagSG. With several, the last one
        // wins; with none, the GetType call below throws, so the manager GameObject must carry
        // one.
        for (int i = 0; i < mbss.Length; i++)
        {
            if (mbss[i].GetType().Name == "GameObjMagSG")
            {
                gameObjectManagerComp = mbss[i];
            }
        }

        //给变量赋值
        FieldInfo[] objectManageFields = gameObjectManagerComp.GetType().GetFields();
        // Public fields with the same name are copied from that component onto this one, so their
        // types must be compatible or SetValue throws. ResDownLoadPath and ddGuideModelPath are
        // copied only when their string form is non-empty; otherwise the local value is kept.
        FieldInfo[] flowerManageFields = GetType().GetFields();
        //双层循环遍历 两个类的字段共有的部分 并给其赋值
        for (int i = 0; i < objectManageFields.Length; i++)
        {

            for (int j = 0; j < flowerManageFields.Length; j++)
            {
                if (objectManageFields[i].Name == flowerManageFields[j].Name)
                {
                    //如果游戏需要联网并且是联网模式
                    if (objectManageFields[i].Name == "ResDownLoadPath" || objectManageFields[i].Name == "ddGuideModelPath")
                    {
                        if (objectManageFields[i].GetValue(gameObjectManagerComp).ToString() != string.Empty)
                        {
                            flowerManageFields[j].SetValue(this, objectManageFields[i].GetValue(gameObjectManagerComp));
                        }
                    }
                    else
                    {
                        flowerManageFields[j].SetValue(this, objectManageFields[i].GetValue(gameObjectManagerComp));
                    }

                }
            }
        }

        // resourceDownload, possibly set by the copy above, picks the model loader; the UI loader
        // starts alongside it either way.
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
    /// 加载游戏 UI
    /// </summary>
    /// <returns></returns>
    IEnumerator LoadingGameUIPrefab()
    {
        // Waiting one frame lets LoadingModelFromAssetBundle, started just before, fill aBURLJd
        // from PlayerPrefs before it is read below.
        yield return null;

        if (!resourceDownload)
        {
            string ResDownLoadPath = aBURLJd["GAMESG"]["GAMEUI"].ToString();
            if (abLocalDownload)
            {
                ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggameui";
            }

            //执行此句代表 在用 ab包文件的方式加载预设体 
            WWW gameuiBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);

            //加载过程中 可以对资源的其他内容进行检查，如果资源不完整，可以给予玩家一定提示
            yield return gameuiBundle;

            // On failure it waits until the lesson bundle request completes, then leaves for the
            // level scene.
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

            // The UI is kept inactive so that ScoreMananger, added later by
            // GameControl.InitGameUI, has gameManager set before its Awake runs on activation.
            gameUI = Instantiate(modelPreb) as GameObject;
            gameUI.SetActive(false);

            yield return null;

            modelPreb = null;

            // Setting parent keeps the world transform, so local position and scale are reset
            // afterwards to sit at the origin of quitImg's parent.
            gameUI.transform.parent = quitImg.transform.parent;

            //继续拼装游戏物体
            //左侧游戏的主角
            gameUI.transform.localPosition = new Vector3(0, 0, 0);
            //左侧游戏的角度

            gameUI.transform.localScale = new Vector3(1, 1, 1);

            // The UI bundle is released once its prefab is instantiated; the instance stays.
            gameuiBundle.assetBundle.Unload(false);
        }
        else
        {
            // Loads from the Resources path SGGame/GameUI/gameUI, with the same inactive setup as
            // the bundle branch.
            modelPreb = Resources.Load("SGGame/GameUI/gameUI", typeof(GameObject));

            gameUI = Instantiate(modelPreb) as GameObject;
            gameUI.SetActive(false);

            yield return null;

            modelPreb = null;

            gameUI.transform.parent = quitImg.transform.parent;

            //继续拼装游戏物体
            //左侧游戏的主角
            gameUI.transform.localPosition = new Vector3(0, 0, 0);
            //左侧游戏的角度

            gameUI.transform.localScale = new Vector3(1, 1, 1);

        }
    }

    IEnumerator LoadingModelFromResource()
    {
        // Builds the scene from Resources under SGGame/21. fb_1110 becomes model under modelCamera
        // at (0, -0.075, 0.8), turned 180°. Background stays hidden until AddComponentToModel, and
        // fb_x1 and fb_x3 become the thief and dart templates.
        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/fb_1110", typeof(GameObject));

        model = Instantiate(modelPreb) as GameObject;

        yield return null;

        modelPreb = null;

        model.transform.parent = modelCamera.transform;

        //继续拼装游戏物体
        //左侧游戏的主角
        model.transform.localPosition = new Vector3(0, -0.075f, 0.8f);
        //左侧游戏的角度
        model.transform.localEulerAngles = new Vector3(0, -180, 0);
        model.transform.localScale = new Vector3(1, 1, 1);


        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/Background", typeof(GameObject));

        Background = Instantiate(modelPreb) as GameObject;
        Background.SetActive(false);

        yield return null;

        modelPreb = null;

        Background.transform.parent = modelCamera.transform;
        //继续拼装游戏物体
        //左侧游戏的主角
        Background.transform.localPosition = new Vector3(0, 0, 20f);
        //左侧游戏的角度
        Background.transform.localEulerAngles = new Vector3(90, 180, 0);
        Background.transform.localScale = new Vector3(1.6f, 1, 0.9f);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/fb_x1", typeof(GameObject));

        thief = Instantiate(modelPreb) as GameObject;

        yield return null;

        modelPreb = null;

        thief.transform.parent = modelCamera.transform;

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/fb_x3", typeof(GameObject));

        dartModel = Instantiate(modelPreb) as GameObject;

        yield return null;

        modelPreb = null;
        dartModel.transform.parent = modelCamera.transform;


        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);


        //开始加载资源

        //Resources,Load加载的方式
        resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/t1", typeof(Texture2D));
        // Each asset is loaded and stored, and its holder is cleared, with a frame yielded in
        // between so the loading spreads over several frames.
        yield return null;

        targetImgTexture[0] = resources as Texture2D;

        resources = null;

        yield return null;

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/objImg", typeof(Sprite));
        yield return null;

        objSprite = resources as Sprite;

        resources = null;

        yield return null;

        //平板端的识别图会有光影反射的情况而不好识别，这是没有设置苹果摄像头的白平衡导致的
        //需求：使用t3识别图代替t1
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

        // Clips are keyed by their own asset names, which lookups such as try, yidong and
        // daojuchufa depend on. Dictionary.Add throws on a second clip with the same name, and a
        // lookup of a name that was never loaded throws as well.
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

        // bgm and zhichulai become the default clips of the music source and the game source.
        bgmAS.clip = audioDict[audio6.name];
        gameAS.clip = audioDict[audio1.name];

        SetBtnFunc();
        // loadingOver is set only after targetImgTexture[2] and the try clip exist, since Update
        // reads both once it passes its gate.
        loadingOver = true;


        targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];

        loadingImg.SetActive(false);
    }

    IEnumerator LoadingModelFromAssetBundle()
    {
        
        if (aBURLJd == null)
        {
            // Fallback for when the reflection copy left the JSON null.
            aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));
        }
        print("openedLessonNum:  " + openedLessonNum);
        // The JSON must hold a GAMESG object with a GAMEUI key and an AB-plus-lesson key, here
        // AB21. A local bundle is read instead from sggame21ab under the data folder.
        string ResDownLoadPath = aBURLJd["GAMESG"]["AB" + openedLessonNum].ToString();
        if (abLocalDownload)
        {
            ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggame" + openedLessonNum + "ab";
        }
        //执行此句代表 在用 ab包文件的方式加载预设体 
        resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);


        //加载过程中 可以对资源的其他内容进行检查，如果资源不完整，可以给予玩家一定提示
        yield return resBundle;

        // On a failed download the buttons are wired and the loading image hidden so the player
        // can quit, but loadingOver stays false and Update only handles input.
        if (resBundle.error != null)
        {
            Debug.Log("ab 加载 出错  !!!!!   " + resBundle.error);
            SetBtnFunc();
            loadingImg.SetActive(false);
            yield break;
        }
        if (resBundle.isDone)
        {
            // The model and Background get the same placement as in the Resources loader; the
            // smaller assets that follow are loaded synchronously from the bundle, with frame
            // yields between them.
            AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("fb_1110", typeof(GameObject));

            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;

            model = Instantiate(modelPreb) as GameObject;

            yield return null;

            modelPreb = null;

            model.transform.parent = modelCamera.transform;

            //继续拼装游戏物体
            //左侧游戏的主角
            model.transform.localPosition = new Vector3(0, -0.075f, 0.8f);
            //左侧游戏的角度
            model.transform.localEulerAngles = new Vector3(0, -180, 0);
            model.transform.localScale = new Vector3(1, 1, 1);


            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("Background", typeof(GameObject));

            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;

            Background = Instantiate(modelPreb) as GameObject;
            Background.SetActive(false);

            yield return null;

            modelPreb = null;

            Background.transform.parent = modelCamera.transform;
            //继续拼装游戏物体
            //左侧游戏的主角
            Background.transform.localPosition = new Vector3(0, 0, 20f);
            //左侧游戏的角度
            Background.transform.localEulerAngles = new Vector3(90, 180, 0);
            Background.transform.localScale = new Vector3(1.6f, 1, 0.9f);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("fb_x1", typeof(GameObject));

            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;

            thief = Instantiate(modelPreb) as GameObject;

            yield return null;

            modelPreb = null;

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("fb_x3", typeof(GameObject));

            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;

            dartModel = Instantiate(modelPreb) as GameObject;

            yield return null;

            modelPreb = null;


            modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);


            //开始加载资源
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

            //平板端的识别图会有光影反射的情况而不好识别，这是没有设置苹果摄像头的白平衡导致的
            //需求：使用t3识别图代替t1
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

            // The bundle is unloaded with false only after every asset has been taken out, which
            // keeps all loaded objects alive.
            resBundle.assetBundle.Unload(false);

            print("AB loadingOver");

        }
    }

    public void AddComponentToModel()
    {
        // Called once from Update's start block. The model gets DartsController and drops to y
        // -0.125, Background appears, and GameControl is added to this GameObject; its Start
        // copies same-named fields from this component.
        model.AddComponent<DartsController>();
        model.transform.localPosition = new Vector3(0,-0.125f,0.8f);
        Background.SetActive(true);
        gameObject.AddComponent<GameControl>();
    }

    /// <summary>
    /// 如果没有找到摄像头，在游戏界面上提示，并且输入键盘上浮动，一直等待摄像头的输入
    /// </summary>
    void initServerCamera()
    {
        // Shows the prepared notice child when there is one. Otherwise it builds a notice Text
        // about connecting a phone as the camera, using the font of the first Text under
        // cameraLostImg, which must have one.
        if (cameraLostImg.transform.Find("noticeText_tongping") != null)
        {
            cameraLostImg.transform.Find("noticeText_tongping").gameObject.SetActive(true);
        }
        else
        {
            GameObject innerTextGo = new GameObject("noticeText");
            Text innerText = innerTextGo.AddComponent<Text>();
            innerText.font = cameraLostImg.GetComponentsInChildren<Text>(true)[0].font;
            innerText.fontSize = 15;
            innerText.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
            innerText.transform.parent = cameraLostImg.transform;
            innerTextGo.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-60, -140, 0);
            innerTextGo.GetComponent<RectTransform>().sizeDelta = new Vector2(317, 75);
            innerTextGo.transform.localScale = new Vector3(1, 1, 1);
        }

        // ServerForCamera's Awake creates the UDP broadcaster, and its Start opens the TCP
        // listener.
        serverForCameraObj = new GameObject("ServerForCamera");
        camServer = serverForCameraObj.AddComponent<ServerForCamera>();

    }

    /// <summary>
    /// Attached to the player model. On each physics step, unless the game is over, it spawns a
    /// dart after more than 0.7 s, moves the model with the arrow keys within ±0.25 on local X, and
    /// spawns a thief after more than 2 s at one of four points. Time.deltaTime inside FixedUpdate
    /// equals the fixed step.
    /// </summary>
    public class DartsController : MonoBehaviour
    {
        /// <summary>
        /// Spawn points: indices 0 and 2 on the left, 1 and 3 on the right, with 2 and 3 placed
        /// higher at y 0.2.
        /// </summary>
        Vector3[] thiefCreatPos;
        float[] thiefTargetPos = {-0.4f,0.4f};

        float timerDart;
        float timerThief;
        private void Start()
        {
            thiefCreatPos = new Vector3[4];
            thiefCreatPos[0] = new Vector3(-0.4f, 0.1f, 0.8f);
            thiefCreatPos[1] = new Vector3(0.4f, 0.1f, 0.8f);
            thiefCreatPos[2] = new Vector3(-0.16f, 0.2f, 0.8f);
            thiefCreatPos[3] = new Vector3(0.16f, 0.2f, 0.8f);

        }
        private void FixedUpdate()
        {
            // Spawning and movement stop for good once GameControl sets isGameOver.
            if (GameControl.gameControl.isGameOver)
            {
                return;
            }
            timerDart += Time.deltaTime;

            if (timerDart > 0.7f)
            {
                GameObject dart = Instantiate(SGGameManager21.Instance.dartModel);
                dart.transform.SetParent(transform.parent);
                dart.transform.localPosition = transform.localPosition;
                // Each dart clone is removed after 80% of the length of the clip its animator is
                // playing at spawn, so that animator must have a current clip.
                Destroy(dart, dart.GetComponent<Animator>().GetCurrentAnimatorClipInfo(0)[0].clip.length * 0.8f);
                timerDart = 0;
            }

            if (Input.GetKey(KeyCode.LeftArrow))
            {
                

                // The model is turned 180° about Y, so Translate by +0.01 in its own space lowers
                // its parent-local X. The left arrow works while X is above -0.25, the right arrow
                // while X is below 0.25.
                if (this.transform.localPosition.x > -0.25f)
                {
                    Instance.GameAudioPlay("yidong", false);
                    this.transform.Translate(0.01f, 0, 0);
                }
            }
            if (Input.GetKey(KeyCode.RightArrow))
            {
                

                if (this.transform.localPosition.x < 0.25f)
                {
                    Instance.GameAudioPlay("yidong", false);
                    this.transform.Translate(-0.01f, 0, 0);
                }
            }

            timerThief += Time.deltaTime;
            
            if (timerThief > 2f)
            {
                GameObject thief = Instantiate(SGGameManager21.Instance.thief);
                thief.transform.SetParent(transform.parent);
                // The integer overload of Range excludes the upper bound, giving 0 to 3.
                int i = UnityEngine.Random.Range(0, 4);
                thief.transform.localPosition = thiefCreatPos[i];
                thief.AddComponent<ThiefMove>();
                // thiefTargetPos[0] is -0.4 and its negation is 0.4, so posX is 0.4 in both
                // branches; the heading differs through rotation. Right-side spawns get zero local
                // rotation and a mirrored Z scale, so ThiefMove sends them toward negative X,
                // while left-side spawns keep the prefab's rotation.
                if (i % 2 == 0)//起始点在左侧，指向右侧
                {
                    thief.GetComponent<ThiefMove>().posX = thiefTargetPos[1];
                }else
                {
                    thief.GetComponent<ThiefMove>().posX = -thiefTargetPos[0];
                    thief.transform.localEulerAngles = new Vector3(0, 0, 0);
                    thief.transform.localScale = new Vector3(1, 1, -1);
                }

                // The higher spawn points get the steeper drop: a slope of 0.16/0.4, about 22°,
                // against 0.05/0.4, about 7°, for the lower ones.
                if(i > 1)//最终方向向下5度左右
                {
                    thief.GetComponent<ThiefMove>().posY = -0.16f;
                }
                else
                {
                    thief.GetComponent<ThiefMove>().posY = -0.05f;
                }
                

                timerThief = 0;
            }
        }

    }

    /// <summary>
    /// Moves the thief on each physics step along the normalized (-posX, posY), in its own space,
    /// at 0.2 units per second, and destroys it once its local Y falls below 0. A right-side top
    /// spawn at y 0.2 with posY -0.16 has a Y component of about -0.37 and falls 0.074 per second,
    /// so it lasts about 2.7 s; a low one at y 0.1 with posY -0.05 lasts about 4 s.
    /// </summary>
    public class ThiefMove : MonoBehaviour
    {
        public float posX;
        public float posY;
        bool isLaunch;
        bool b= true;

        private void FixedUpdate()
        {
            transform.Translate(Vector3.Normalize(new Vector3(-posX, posY, 0))* Time.deltaTime/5f);

            if(transform.localPosition.y < 0)
            {
                Destroy(gameObject);
            }
        }

        public void OnTriggerEnter(Collider other)
        {
            // A hit by the collider named polySurface769 scores one point, cuts in with the hit
            // sound and plays die. Removing the Rigidbody and disabling the SphereCollider, which
            // the prefab must have, keeps the same thief from scoring twice before it is destroyed
            // 1.5 s later.
            if (other.name == "polySurface769")
            {

                ScoreMananger.Instance.addPoint();
                SGGameManager21.Instance.GameAudioPlay("daojuchufa", true);
                gameObject.GetComponent<Animator>().SetTrigger("die");
                Destroy(gameObject.GetComponent<Rigidbody>());
                gameObject.GetComponent<SphereCollider>().enabled = false;
                transform.localEulerAngles = new Vector3(0, 180, 0);
                transform.localScale = new Vector3(1, 1, 1);
                Destroy(gameObject,1.5f);
            }
        }
    }


    /// <summary>
    /// Score and timer for the game UI, added at runtime by GameControl.InitGameUI while the UI is
    /// inactive. Activation runs Awake, which resolves the GameObject fields by child name and
    /// wires the win buttons. It then runs OnEnable, which zeroes the score and starts the 60 s
    /// countdown.
    /// </summary>
    public class ScoreMananger : MonoBehaviour
    {
        /// <summary>
        /// Read by ThiefMove to add points on each hit.
        /// </summary>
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

        public bool isGameStart = false;
        public int point;
        public Sprite objSprite;    //从游戏管理器中获取需要加载的图片List
        bool greatEnding = false;

        private void Awake()
        {
            Instance = this;
            // SetValue reads gameManager, which InitGameUI assigns before activating the UI.
            SetValue();
            win_quite.GetComponent<Button>().onClick.AddListener(QuitBtnEnter);
            win_again.GetComponent<Button>().onClick.AddListener(AgainBtnEnter);
            isGameStart = true;
        }


        void OnEnable()
        {
            // Every enable resets the score display and restarts the countdown.
            point = 0;
            pointText.GetComponent<Text>().text = point.ToString();
            scoreText.GetComponent<Text>().text = point.ToString();
            StartGame();
        }

        public void StartGame()
        {
            // The slider runs from 60 down to 0, one unit per second of play.
            timeSlider.GetComponent<Slider>().minValue = 0;
            timeSlider.GetComponent<Slider>().maxValue = 60;
            timeSlider.GetComponent<Slider>().value = 60;

            winImg.SetActive(false);


            StartCoroutine(CountDownTime());


        }
        /// <summary>
        /// Lowers the slider by 0.1 every 0.1 s while isGameStart holds, about 600 steps for 60 s.
        /// Afterwards, more than 12 points sends GreatEnding to the manager and waits 5 s before
        /// GameOver. For example, 13 points gives the great ending and then, through showStar, 4
        /// stars.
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
            if(point > 12)
            {
                greatEnding = true;
            }
            if (greatEnding)
            {
                // SendMessage reaches any component on the manager GameObject with a method of
                // that name, here GameControl's private GreatEnding.
                gameManager.SendMessage("GreatEnding");
                yield return new WaitForSeconds(5f);
            }
            GameOver();
        }

        public void GameOver()
        {
            // GameControl.GameOver sets isGameOver and hides the quit dialog and the model; the
            // win image then shows, with stars and with focus on the play-again button.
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
            // The score never drops below 0.
            if (point > 0)
            {
                point--;
                pointText.GetComponent<Text>().text = point.ToString();
                scoreText.GetComponent<Text>().text = point.ToString();
            }
        }

        public void showStar()
        {
            print("point: " + point);
            // Stars by score: 0 gives 0, 1–3 give 1, 4–7 give 2, 8–11 give 3, 12–14 give 4, and 15
            // or more give 5.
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
            else
            {
                StartCoroutine(SetStar(5));
            }
        }

        private void AgainBtnEnter()
        {
            // Reloading the active scene restarts the whole level, including asset loading.
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        private void QuitBtnEnter()
        {
            gameManager.SendMessage("quitBtnEneter");
        }

        IEnumerator SetStar(int level)
        {
            // All star children are hidden first; then the first level children appear, one per
            // second, so score needs at least level children.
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
        void SetValue()
        {
            // Fills each public GameObject field from a descendant, inactive ones included, whose
            // name equals the field name or that name plus (Clone). With several matches, the last
            // one in hierarchy order wins.
            Transform[] trans = gameObject.GetComponentsInChildren<Transform>(true);

            for (int i = 0; i < trans.Length; i++)
            {
                foreach (var filed in this.GetType().GetFields())
                {
                    // The type check limits matches to fields typed GameObject.
                    if (filed.FieldType == (trans[i].gameObject).GetType())
                    {
                        //获取子物体的名称 
                        if (trans[i].name == filed.Name || trans[i].name == filed.Name + "(Clone)")
                        {
                            filed.SetValue(this, trans[i].gameObject);
                        }
                    }
                }
            }

            // objSprite comes from the manager's SGGameManager21 and quitImg from its GameControl,
            // so both components must already be on gameManager.
            objSprite = gameManager.GetComponent<SGGameManager21>().objSprite;
            objectImg.GetComponent<Image>().sprite = objSprite;
            objImg.GetComponent<Image>().sprite = objSprite;

            quitImg = gameManager.GetComponent<GameControl>().quitImg;
        }

    }
    /// <summary>
    /// Added to the manager GameObject when play starts. Start publishes it as gameControl, copies
    /// same-named public fields (model, gameUI, quitImg, audioDict, gameAS and others) from the
    /// SGGameManager component, and attaches the score UI. ScoreMananger invokes GreatEnding and
    /// GameOver by name through SendMessage.
    /// </summary>
    public class GameControl : MonoBehaviour
    {
        public static GameControl gameControl;
        public Mat rgbaMat;
        private OpenCVForUnity.Point center = new Point(0.5, 0.5);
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

        //模型位置
        private Vector3 modelPos;

        private AnimatorStateInfo gameAniState;
        private int tempAniStateInt;

        private float rgTime;

        //用这个组件管理游戏
        private Component SGGameManager;

        bool inited;

        bool isModelMoving;

        /// <summary>
        /// Read by DartsController on every physics step; set by GreatEnding or GameOver.
        /// </summary>
        public bool isGameOver;

        private int tempDirect;

        // Use this for initialization
        void Start()
        {
            gameControl = this;
            GetGameObjectFromManager();
            Screen.sleepTimeout = -1;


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

        void GreatEnding()
        {
            print("GreatEnding!!!!!!!");
            isGameOver = true;
            // Plays the victory: the model is lowered to y -0.09, shengli is triggered and the
            // greatending clip is played. isGameOver stops spawning during the 5 s ScoreMananger
            // waits.
            model.transform.localPosition = new Vector3(0, -0.09f, 0.8f);
            model.GetComponent<Animator>().SetTrigger("shengli");
            gameAS.clip = audioDict["greatending"];
            gameAS.Play();
        }

        void GameOver()
        {
            // Also stops spawning when no great ending was reached.
            isGameOver = true;
            print("GameOver!!!!!!!!");

            quitImg.SetActive(false);
            model.SetActive(false);
        }

        //初始化游戏UI
        IEnumerator InitGameUI()
        {
            // After one frame, ScoreMananger is added while gameUI is still inactive and is given
            // gameManager, so its Awake on the following SetActive can read it.
            yield return null;

            scoreMananger = gameUI.AddComponent<ScoreMananger>();
            scoreMananger.gameManager = gameObject;

            gameUI.SetActive(true);
        }

        void AniamtorCheck()
        {
            gameAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

            //防止重入
            if (tempAniStateInt == gameAniState.fullPathHash)
            {
                return;
            }

            if (gameAniState.IsName("chenggong"))
            {
            }
            tempAniStateInt = gameAniState.fullPathHash;
        }
        //计算游戏步骤的变量
        public bool isStep1Over;
        public float outInTime;

        /// <summary>
        /// Returns 4 right after a value of at least 1.2, otherwise a fresh random value in [0,
        /// 1.5]. When the last value was 4, it rerolls first and may return 4 again if that roll is
        /// 1.2 or more. Example: after 1.3 the next call returns 4; the call after that rolls 0.6,
        /// which is below 1.2, so it rolls once more and returns that roll.
        /// </summary>
        public float GetInitTime()
        {
            //当第一次播放时是 0 ，如果不给赋值下面的判断语句会执行 Random【0.1】之内的随机数字，时间会达不到 1.5 秒；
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

            print("rgTime:  "+rgTime);
            return rgTime;
        }

        /// <summary>
        /// 获得游戏物体管理器 装配需要在游戏中加载的资源的地址和图片地址等，物体和资源的对象都存在这个类中
        /// 之后从这个类中遍历变量 匹配游戏物体管理类中的属性
        /// </summary>
        void GetGameObjectFromManager()
        {
            // Takes the last component whose type name contains SGGameManager; without one, the
            // GetType call below throws.
            Component[] mbss = GetComponents<Component>();

            for (int i = 0; i < mbss.Length; i++)
            {
                if (mbss[i].GetType().Name.Contains("SGGameManager"))
                {
                    SGGameManager = mbss[i];
                }
            }

            //给变量赋值
            FieldInfo[] objectManageFields = SGGameManager.GetType().GetFields();
            // Same copy rules as the manager's version: matching public field names, compatible
            // types, and the two path fields only when non-empty.
            FieldInfo[] gameControlFields = GetType().GetFields();
            //双层循环遍历 两个类的字段共有的部分 并给其赋值
            for (int i = 0; i < objectManageFields.Length; i++)
            {

                for (int j = 0; j < gameControlFields.Length; j++)
                {
                    if (objectManageFields[i].Name == gameControlFields[j].Name)
                    {

                        //如果游戏需要联网并且是联网模式
                        if (objectManageFields[i].Name == "ResDownLoadPath" || objectManageFields[i].Name == "ddGuideModelPath")
                        {
                            if (objectManageFields[i].GetValue(SGGameManager).ToString() != string.Empty)
                            {
                                gameControlFields[j].SetValue(this, objectManageFields[i].GetValue(SGGameManager));
                            }
                        }
                        else
                        {
                            gameControlFields[j].SetValue(this, objectManageFields[i].GetValue(SGGameManager));
                        }

                    }
                }
            }
        }
    }

    //ServerForCamera
    public class ServerForCamera : MonoBehaviour
    {
        #region 设置变量
        /// <summary>
        /// Receive buffer size in bytes for each Receive call; longer messages are assembled in
        /// que.
        /// </summary>
        public int maxSize = 1024;
        //设置socket 通信传输双方的端口
        public int myProt = 8885;

        //socket 通信传输双方的ip地址，测试时，传入本机局域网IP即可 ；Mac下终端中输入“ifconfig”获得ip地址。
        //Windows中使用ipconfig 获得 ip地址
        public string host = "0.0.0.0";

        /// <summary>
        /// Listening TCP socket bound in initServer. OnDestroy closes it, which makes a pending
        /// accept end with ObjectDisposedException, caught in Accept.
        /// </summary>
        private Socket serverSocket;

        //关联了PC端发送过来的 socket 信号；
        //socket 可以被看作是两个程序之间双向通信链路的一个端点。Socket 实际上就是一个文件描述符 fd，在Linux中一切皆文件，everything is file，
        //socket属于网络文件，占用了一个文件描述符 fd，完成数据连接后，关联了进行通信的两台电脑程序的Socket。

        private Socket serverRevSocket = null;

        //存放客户端的socket；
        private Dictionary<int, Socket> clients = new Dictionary<int, Socket>();

        //接收缓存区；
        private byte[] result;

        /// <summary>
        /// Received bytes not yet parsed; tryGetMsg consumes them message by message, and
        /// CloseSocket clears them.
        /// </summary>
        public List<byte>que=new List<byte>();      //用作输送协议的模型数据来源；

        int nclientId;

        //是否需要发送数据；
        private bool needSend;
        #endregion
        //关联的服务器广播的游戏物体
        public GameObject serverBroadcast;

        public GameObject targetPlane;

        public GameObject GameManager;

        /// <summary>
        /// Idle counter: reset to -200 on each image and raised on each frame that ends without a
        /// complete message while textures are requested. Above 100, after about 301 idle frames
        /// (roughly 5 s at 60 fps), the client counts as lost.
        /// </summary>
        int time1 = -200;

        public float ctime;

        public float sendingInterval;

        public RawImage rimg;

        public bool needShowShutterBtn;

        public bool realTimeSending;

        public InputField inputSendingInterval;

        Texture2D newTexture;
        /// <summary>
        /// Starts as 1×1 and is resized by LoadImage to each received image; the manager's Update
        /// reads it as the camera frame.
        /// </summary>
        public Texture2D texture;

        private bool _init = false;

        /// <summary>
        /// True from the first frame after an accept until the client closes or is dropped; it
        /// gates receiving in Update.
        /// </summary>
        public bool clientConnected;

        /// <summary>
        /// Set by the accept callback, which runs off the main thread, and handled in Update on the
        /// main thread.
        /// </summary>
        private bool firstClientConnected;

        /// <summary>
        /// Keeps the idle timeout from firing again until the next ClientReady.
        /// </summary>
        private bool clientLost;

        private bool getTexture;

        private int checkingTime;

        private void Awake()
        {
            // The broadcaster is a child object; adding SvrBroadcast to it while active runs its
            // OnEnable, which starts announcing this host.
            serverBroadcast = new GameObject("broadcast");
            serverBroadcast.transform.parent = gameObject.transform;
            serverBroadcast.AddComponent<SvrBroadcast>();

            // SendTargetImg reads the texture of the object named targetPlane.
            targetPlane = GameObject.Find("targetPlane");
        }
        void Start()
        {
            initServer();
        }

        public void initServer()
        {
            serverBroadcast.SetActive(true);
            texture = new Texture2D(1, 1);
            result = new byte[maxSize];
            //获取本机IP对象
            IPAddress ip = IPAddress.Parse(host);
            
            // 创建套接字Socket
            //套接字 (Socket)概念：套接字是支持TCP/IP的网络通信的基本操作单元，可以看做是不同主机之间的进程进行双向通信
            //的端点，简单的理解就是 两个 ip地址和端口号组合得到的
            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            //向系统注册socket ，咨询目标主机的地址和端口；
            //服务端 向本机进行注册，绑定 本机对应的ip 和 端口即向系统注册（绑定）服务器的ip地址和端口
            serverSocket.Bind(new IPEndPoint(ip, myProt));
            //设置阻塞队列为10 ，即 接收到的消息 先以10条 为上限    
            serverSocket.Listen(10);

            // 开启异步的接受客户端的请求
            serverSocket.BeginAccept(Accept, serverSocket);
            Debug.Log(string.Format("启动监听{0}成功", serverSocket.LocalEndPoint.ToString()));
        }

        void Update()
        {
            // The first frame after an accept greets the client with ServerAccept as a type-1 text
            // message and enables receiving.
            if (firstClientConnected)
            {
                firstClientConnected = false;
                
                /*
                 * 远程连接操作的指令
                 * 
                 * "ServerAccept"   建立了socket 连接；
                 * "ClientReady"    电视端已经成功解析出模型数据；
                 * "ServerReady"    服务端已经通知关闭广播，并且准备接收特征图像；                     
                 * "GetTempletImg"
                 * "clientClosed"  发给客户端，请求客户端重新开始监听广播——必须转到 广播操作上；
                 */
                sendAllClient(Encoding.Default.GetBytes("ServerAccept"), 1);

                clientConnected = true;
            }
            if (clientConnected)
            {
                checkingTime++;
                
                // Drains the socket into que, then extracts every complete message before the
                // frame ends.
                tryRecv();
                while (true)
                {
                    Msg msg = tryGetMsg();
                    if (msg == null)
                    {
                        
                         // Frames without a message count toward the idle timeout only while
                         // textures are requested.
                         if (getTexture && !clientLost)
                        {
                            time1 ++;
                            print("time1:   " + time1);
                            if (time1 > 100)
                            {
                                print("disconnect!!!!   " + time1);
                                clientLost = true;
                                time1 = -200;
                                //目标客户端已经失去连接 关闭socket
                                
                                CloseSocket();
                            }
                         }
                        break;
                    }
                    // Type 0 carries encoded image bytes that LoadImage decodes into texture; each
                    // one also resets the idle counter.
                    if (msg.types == 0)//图片数据
                    {
                        time1 = -200;
                        texture.LoadImage(msg.data);
                    }
                    else if (msg.types == 1)//字符串
                    {
                        // Type 1 carries a command string in the platform's default encoding.
                        string sss = Encoding.Default.GetString(msg.data);
                        print(Encoding.Default.GetString(msg.data));

                        //发送 连接后 等待老师再进行协议的发送；
                        switch (sss)
                        {
                            // ClientReady acts only while the broadcaster is active: it stops and
                            // hides the broadcast, answers ServerReady, asks for textures and sets
                            // the shutter button.
                            case "ClientReady":
                                //检测收到 clientReady 信号后，通知关闭广播 入口函数 ；
                                if (serverBroadcast.activeSelf)
                                {

                                    serverBroadcast.SendMessage("StopBroadcast");
                                    //发送后立即
                                    serverBroadcast.SetActive(false);
                                    //此时客户端 只能收到 ServerReady 相关的信号 告知双方已经开始了socket连接
                                    sendAllClient(Encoding.Default.GetBytes("ServerReady"), 1);
                                    clientLost = false;
                                    //开始请求客户端将texture Encode成png 并上传发送
                                    GetTextureFromClient();
                                    ShowShutterBtn(needShowShutterBtn);

                                }
                                break;
                            case "take photo":
                                break;
                            // The client asks for the target image, which is sent as a PNG in a
                            // type-0 message.
                            case "GetTempletImg":
                                //开始发送图片
                                print("SendTargetImg!!!!");
                                SendTargetImg();
                                break;
                            // A client that closes itself is dropped without a shutdown call; the
                            // broadcast resumes and a new accept starts.
                            case "clientClosed":
                                print("clientClosed!!!!");
                                serverRevSocket.Close();
                                clients.Remove(0);
                                clientConnected = false;

                                serverBroadcast.SetActive(true);
                                ServerReAccept();
                                break;
                            // On a client pause, the client is dropped the same way as on a
                            // timeout.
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
        /// 发送服务器二次轮回模型图
        /// </summary>
        public void SendTargetImg()
        {

            // The target plane's texture must be a readable Texture2D, as EncodeToPNG requires.
            Texture2D tex = targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
            print(tex.format);
            

            sendAllClient(tex.EncodeToPNG(), 0);
        }

        /// <summary>
        /// 通知客户端发送测量的图片
        /// </summary>
        public void GetTextureFromClient()
        {
            // Setting getTexture arms the idle timeout in Update.
            getTexture = true;
            sendAllClient(Encoding.Default.GetBytes("get texture"),1);

        }
        /// <summary>
        /// 是否显示截取按钮
        /// </summary>
        /// <param name="needShowShutterBtn"></param>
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
        /// 停止发送
        /// </summary>
        public void StopGetTextureFromClient()
        {
            getTexture = false;
            sendAllClient(Encoding.Default.GetBytes("stop get texture"), 1);
        }

        /// <summary>
        /// 测试完成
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
        /// iar参数就是Asynchronous异步，Invoke调用，表示异步调用Socket的Accept方法
        /// </summary>
        /// <param name="iar"></param>
        private void Accept(IAsyncResult iar)
        {
            //从参数中取出之前传进来的socket可以转换为 serverSocket 类型的变量；
            Socket serverSocket = (Socket)iar.AsyncState;
            //通过传进来的socket的到客户端传进来的socket，即目标客户端的socket
            Socket clientSocket;
            // Runs on a thread-pool thread when a connection arrives or the listener closes; a
            // closed listener ends the callback quietly.
            try { clientSocket = serverSocket.EndAccept(iar); } catch (ObjectDisposedException) { return; }
            // Only one client is kept, always under key 0. Every shown path that re-accepts first
            // removes key 0, so Add never meets a duplicate key.
            if (clientSocket != null)
            {
                //加入到已存在的队列中
                lock (clients)
                {
                    //目标客户端的socket导入到serverSocket，关联了PC端发送过来的 socket 信号；
                    //及 dictionary 包含服务端与 套接PC端的引用传递信息；
                    clients.Add(0, clientSocket);
                }
                
                Debug.Log("a new client is come.");

                //线程循环 更新数据服务端 和客户端的socket连接，
                firstClientConnected = true;
                //设置全局变量
                serverRevSocket = clients[0];
            }
        }

        public void ServerReAccept()
        {
            // Posts one more asynchronous accept; each accept handles a single connection.
            serverSocket.BeginAccept(Accept, serverSocket);
        }

        public void CheckClienStillOn(string str)
        {
            sendAllClient(Encoding.Default.GetBytes(str), 1);
        }

        private void tryRecv()
        {
            //客户端Socket不活动数据

            while (serverRevSocket.Available > 0)//只要有数据
            {
                try
                {
                    // Reads up to maxSize bytes at a time while data is waiting and appends them
                    // to que; a receive error drops the client and leaves the loop.
                    int num = serverRevSocket.Receive(result);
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
            // Frame layout: a 4-byte length and a 4-byte type in BitConverter's native byte order,
            // then the payload. Parsing starts only once more than 8 bytes are queued, so an
            // empty-payload message is taken only when another byte follows it. Example: 05 00 00
            // 00, 01 00 00 00, hello gives a type-1 message of 5 bytes and removes 13 bytes.
            if (que.Count > 8)
            {
                byte[] lenBytes = que.GetRange(0,4).ToArray();
                int msgLen = BitConverter.ToInt32(lenBytes, 0);
                byte[] typeBytes = que.GetRange(4,4).ToArray();
                int msgType = BitConverter.ToInt32(typeBytes, 0);
                // A length below 0 or above 16 × 1024 × 1024 = 16,777,216 bytes drops the client,
                // which also clears que.
                if (msgLen < 0 || msgLen > 16 * 1024 * 1024)
                {
                    //长度字段无效，断开当前客户端并清空缓存
                    CloseSocket();
                    return null;
                }
                // An incomplete payload stays queued until later receives complete it.
                if (msgLen <= que.Count - 8)
                {
                    Msg msg = new Msg();
                    msg.len = msgLen;
                    msg.types = msgType;
                    msg.data = que.GetRange(8, msgLen).ToArray();
                    que.RemoveRange(0, 8 + msgLen);
                    return msg;
                }
            }
            return null;
        }

        public void sendAllClient(string msg, int bytesType)
        {
            // This overload encodes the string as ASCII, while the byte-array callers use the
            // default encoding. Iterating over a copy lets CloseSocket, called from sendMsg,
            // remove key 0 mid-loop without breaking the enumeration.
            foreach (KeyValuePair<int, Socket> item in new List<KeyValuePair<int, Socket>>(clients))
            {
                sendMsg(item.Key, Encoding.ASCII.GetBytes(msg), bytesType);
            }
        }
        public void sendAllClient(byte[] msg, int bytesType)
        {
            
            foreach (KeyValuePair<int, Socket> item in new List<KeyValuePair<int, Socket>>(clients))
            {
                sendMsg(item.Key, msg, bytesType);
            }
        }
        private void sendMsg(int cid, byte[] bs, int bytesType)
        {
            Socket s = clients[cid];
            print("myClientSocket.Connected:  "+s.Connected+" ,  Available: "+s.Available);

            try
            {
                // Length, type and payload go out as three Send calls, in the same layout that
                // tryGetMsg parses.
                s.Send(BitConverter.GetBytes(bs.Length));
                s.Send(BitConverter.GetBytes(bytesType));
                s.Send(bs);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // Only a socket that is no longer connected is dropped; other send errors are
                // logged and ignored.
                if (!s.Connected)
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
            // There is nothing to close before the first client arrives.
            if (serverRevSocket == null)
            {
                return;
            }

            try
            {
                // Shutdown errors are only logged, so the close and the re-accept below still
                // happen.
                serverRevSocket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            serverRevSocket.Close();

            // Returns to listening: key 0 is removed, receiving stops, the broadcast resumes, a
            // new accept is posted and leftover bytes are discarded.
            clients.Remove(0);
            clientConnected = false;

            serverBroadcast.SetActive(true);
            ServerReAccept();

            if (que.Count != 0)
            {
                que.Clear();

            }
        }
        private void OnApplicationPause(bool pauseStatus)
        {
            // Pausing drops the client. On resume, a client that was accepted but not yet greeted
            // is closed and a new accept is posted.
            if (pauseStatus)
            {
                CloseSocket();
            }
            else if (firstClientConnected)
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
            // Closing the listener ends any pending accept; the client socket is shut down and
            // closed, with shutdown errors ignored.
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


    //Msg
    public class Msg
    {
        /// <summary>
        /// len is the payload length, types is 0 for image bytes and 1 for text, and data is the
        /// payload.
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
    /// <summary>
    /// 本服务器会通过广播发送IP 开启Tcp请求等待Tcp连接
    /// </summary>
    public class SvrBroadcast : MonoBehaviour
    {
        #region 设置变量
        /// <summary>
        /// Static, so the send thread and StopBroadcast share the same socket, target and payload.
        /// </summary>
        static Socket sock;//发送信号的套接字
        static IPEndPoint iep1;
        static byte[] data;
        Thread thread1;
        
        public string host = "0.0.0.0";

        private Socket serverSocket;



        //面板是否要开始广播
        bool startBroadcast;

        #endregion

        void OnEnable()
        {
            
            // Runs on every activation, so resuming the broadcast after a client leaves opens a
            // new UDP socket and thread.
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);

            string strHostName = Dns.GetHostName(); //得到本机名
            IPAddress[] addressList = Dns.GetHostAddresses(strHostName);//得到本机IP

            string address = string.Empty;

            // The first non-loopback IPv4 address is announced; with none, OnEnable returns before
            // broadcasting and no thread starts.
            for (int i = 0; i < addressList.Length; i++)
            {
                if (addressList[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(addressList[i]))
                {
                    print(addressList[i].ToString());
                    address = addressList[i].ToString();
                    break;
                }
            }
            if (address == string.Empty)
            {
                return;
            }
            string deviceName = SystemInfo.deviceModel;
            // Payload: the address, the marker *DeviceName:*, then the device model.
            data = Encoding.Default.GetBytes(address + "*DeviceName:*" + deviceName);

            //发送设置选项单播与广播的
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            // Broadcast is enabled on the socket and one announcement goes out at once; the thread
            // then repeats it.
            sock.SendTo(data, iep1);

            startBroadcast = true;

            thread1 = new Thread(new ThreadStart(BroadcastMessage));
            thread1.Start();
        }

        //每隔给定的时间间隔 广播一次数据
        void BroadcastMessage()
        {
            // Loops every 2 s on its own thread until StopBroadcast clears the flag.
            while (startBroadcast)
            {
                sock.SendTo(data, iep1);
                Thread.Sleep(2000);//每2秒发送一次
                print("send!!!!!!");
            }
        }
        //关闭广播
        void StopBroadcast()
        {
            // Invoked by name from ServerForCamera when ClientReady arrives.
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
        //游戏关闭时，关闭广播监测线程并关闭广播 socket
        void OnDisable()
        {

            // Disabling aborts a send thread that is still running and closes the socket.
            if (thread1 != null && thread1.IsAlive)
            {
                thread1.Abort();
                sock.Close();
                print("OnDisable!!!!!!");
            }
        }

    }
}
