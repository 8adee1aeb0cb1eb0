/*
 * Runs a camera-driven craft game for lesson 18. It loads the lesson's model, sounds and template
 * images from an asset bundle or from Resources. Each frame it takes a camera image, from a local
 * webcam or from a phone streaming over TCP, and checks the area under the template's transparent
 * pixels for orange. When a match lasts long enough and a progress animation ends, effects and the
 * model appear, and after the model's intro the nested Lion, HunterCtrl and GameControl components
 * run a 60-second arrow-key round scored by ScoreMananger. The nested classes reach the manager
 * through static Instance fields and copy its public fields by name through reflection, so
 * matching names must stay aligned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LitJson;
using OpenCVForUnity;
using OpenCVForUnitySample;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Singleton scene driver. Start chooses the frame source and starts loading. Update does nothing
/// beyond input until loadingOver is set. It then runs colour detection until foundedTagetColor is
/// set, and starts gameplay once isModelShowOver becomes true.
/// </summary>
public class SGGameManager18 : MonoBehaviour
{
    public static SGGameManager18 Instance;
    public OpenCVForUnitySample.WebCamTextureToMatSample quadQTMat;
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
    public GameObject hunter;
    public GameObject monkey;
    /// <summary>
    /// Lion.Start fills all four slots with monkey clones. HunterCtrl hides slot 0 or 1 when a
    /// hunter strikes and animates slots 0 to 3 when one is driven off, so the array must keep four
    /// entries.
    /// </summary>
    public GameObject[] monkeys = new GameObject[4];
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
    public List<GameObject> Num_List = new List<GameObject>();
    /// <summary>
    /// Keys are the clip asset names added by the loaders. Lookups such as "try", "shibai" or
    /// "greatending" throw KeyNotFoundException if that clip was not loaded.
    /// </summary>
    public Dictionary<string, AudioClip> audioDict;
    public Material faceMaterial;
    /// <summary>
    /// Start allocates ten slots, but the loaders fill only slot 0, which is shown on targetPlane,
    /// and slot 2, whose alpha channel becomes the detection mask.
    /// </summary>
    public Texture2D[] targetImgTexture;
    public Texture2D[] huaTexture;
    /// <summary>
    /// Download request for the lesson bundle. UnloadResources checks it before leaving the scene.
    /// </summary>
    private WWW resBundle;
    private UnityEngine.Object resources;
    private UnityEngine.Object modelPreb;
    private int openedLessonNum;
    private int openedLevelNum;
    private Component gameObjectManagerComp;
    /// <summary>
    /// URL table read as aBURLJd["GAMESG"][key]. It may arrive from the manager component through
    /// reflection; if it is still null, LoadingModelFromAssetBundle parses it from PlayerPrefs.
    /// </summary>
    public JsonData aBURLJd;
    private string ABJdOfStrStr = "ABJdOfStr";
    private string openedLessonNumStr = "OpenedLessonNum";
    private string LeTVCameraCheckStr = "IsLetvCameraFound";
    public bool abLocalDownload;
    /// <summary>
    /// Chooses the loader: true reads every asset from Resources, false reads from the asset
    /// bundles.
    /// </summary>
    public bool resourceDownload;
    public AudioSource gameAS;
    public Sprite objSprite;
    public Material hua1Material;
    public Material hua2Material;
    private string isGameBackToLevelStr = "IsGameBackToLevel";
    private Texture2D texture;
    private Texture2D previewTexture;
    private Color32[] colors;
    /// <summary>
    /// A 160x90 single-channel mask built by SetTargetRect. It is nonzero where the template's
    /// alpha is at most 8, and DetectColor and ColorTrack use it as the copyTo mask, so it must
    /// exist and match the 160x90 frame size before the first detection.
    /// </summary>
    private Mat targetMat;
    /// <summary>
    /// Set once by ColorFoundedFunc. After that, Update skips all detection.
    /// </summary>
    private bool foundedTagetColor;
    /// <summary>
    /// Raised as the last step of a successful loader. Until then, Update only polls input.
    /// </summary>
    private bool loadingOver;
    /// <summary>
    /// Guards the one-time switch to gameplay in Update.
    /// </summary>
    private bool setGameControl;
    /// <summary>
    /// Set by modelAnimationContorl when the model's animator enters "yidong".
    /// </summary>
    private bool isModelShowOver;
    private CascadeClassifier cascade;
    private MatOfRect faces;
    private OpenCVForUnity.Rect[] faceRects;
    private float faceFoundTime;
    /// <summary>
    /// Holds the last base-layer state hash seen on model. It starts at 1 so that the first real
    /// hash counts as a change.
    /// </summary>
    private int modelAniStateIndex = 1;
    private AnimatorStateInfo modelAniState;
    private int jdtAniStateIndex = 1;
    private AnimatorStateInfo jdtAniState;
    /// <summary>
    /// Seconds of accumulated detection, used as hysteresis before the progress model reacts.
    /// </summary>
    private float foundedTime;
    public bool openCamServer;
    public ServerForCamera camServer;
    public GameObject serverForCameraObj;
    public GameObject broadCastObj;

    private void Awake()
    {
        // -1 is Unity's SleepTimeout.NeverSleep, so the display stays on during play.
        Screen.sleepTimeout = -1;
        // Set in Awake so the nested components, which are all created later, can always read it.
        Instance = this;
    }
    void Start () {
        materialArray = new Material[4];
        targetImgTexture = new Texture2D[10];
        huaTexture = new Texture2D[4];
        audioDict = new Dictionary<string, AudioClip>();
        // Fixes the lesson to 18, which selects the "SGGame/18/..." Resources paths and the "AB18"
        // bundle key.
        openedLessonNum = 18;
        // Must run before the next line. It copies same-named public fields, such as modelCamera,
        // from the manager component, and it starts the loading coroutines.
        GetGameObjectFromManager();
        gameAS = modelCamera.GetComponent<AudioSource>();

        // Starts empty; each copyTo into it reallocates it to the incoming frame size.
        rgbMat = new Mat ();
	    // The local webcam is used only when a device exists and the camera-check PlayerPrefs flag
	    // reads exactly "true". In every other case the phone server path is opened.
	    if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(LeTVCameraCheckStr) != "true"){
    	    initServerCamera();
            print("camera not found !!!");
	    }
        else
        {
            // AR Game Use
            quadQTMat = Quad.AddComponent<OpenCVForUnitySample.WebCamTextureToMatSample>();
            print("camera found !!!");
        }
		// An unmirrored overlay for the local camera. The phone path later switches it to -1.
		targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1,1);
    }

    // Update is called once per frame
    void Update () {
        // Input is polled even while loading. InputDetect itself ignores Escape while the loading
        // image is showing.
        InputDetect();
        if(!loadingOver)
        {
            return;
        }
        // Runs once, on the first frame after the model has reached "yidong". It plays the "try"
        // voice, loops the background music and attaches the gameplay components.
        if(!setGameControl && isModelShowOver)
        {
            setGameControl = true;
            gameAS.clip = audioDict["try"];
            gameAS.Play();
            bgmAS.loop = true;
            bgmAS.Play();
            AddComponentToModel();
        }
        // 游戏开始
        if(((quadQTMat != null && quadQTMat.rgbaMat != null ) || (camServer!=null && camServer.texture!=null)))
        {
            // Phone frames take priority. The received texture is decoded into a 4-channel Mat at
            // its current size and copied into rgbMat, so rgbMat follows the stream's resolution.
            if(camServer!=null && camServer.clientConnected)
            {
            Mat mat1 = new Mat(camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
		    Utils.texture2DToMat(camServer.texture, mat1);
            mat1.copyTo (rgbMat);
            mat1.release ();
            // The first frame after the camera-lost notice hides it and sets the orthographic size
            // to 180. If Quad has no texture yet, Quad shows the phone texture with a horizontal
            // scale of -1, and targetPlane is mirrored the same way so the overlay lines up.
            if(cameraLostImg.activeSelf)
            {
                cameraLostImg.SetActive(false);
                mainCamera.GetComponent<Camera>().orthographicSize = 180;
                if(Quad.GetComponent<MeshRenderer>().material.mainTexture == null)
                {
                    Quad.GetComponent<MeshRenderer>().material.mainTexture = camServer.texture;
                    targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1,1);
                    Quad.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1,1);
                }
            }
            } 
            else if(WebCamTexture.devices.Length !=0 && PlayerPrefs.GetString(LeTVCameraCheckStr) == "true") 
            {
                quadQTMat.rgbaMat.copyTo (rgbMat);
            }
            else
            {
                if(!cameraLostImg.activeSelf)
                {
                    cameraLostImg.SetActive(true);
                }
                return;
            }
            // flipCode 1 mirrors around the vertical axis, so detection always works on the
            // mirrored image.
            Core.flip (rgbMat, rgbMat, 1);
            // Textures, the plane scale and the target mask are built once, from the first frame
            // at least 160 pixels wide. Narrower frames return without detection, and later size
            // changes do not rebuild them.
            if (colors == null) {
			    if(rgbMat.width() < 160)
                {
                    return;
                }
			    colors = new Color32[rgbMat.width () * rgbMat.height ()];
			    texture = new Texture2D (rgbMat.width (), rgbMat.height (), TextureFormat.RGBA32, false);
                previewTexture = new Texture2D (rgbMat.width (), rgbMat.height (), TextureFormat.RGBA32, false);
                mcamPlane.GetComponent<Renderer>().material.mainTexture = texture;
                previewPlane.GetComponent<Renderer>().material.mainTexture = previewTexture;
                print(Quad.transform.lossyScale);
                // Unity's built-in plane is 10 units across and a quad is 1 unit, so dividing by
                // 10 makes targetPlane cover Quad.
                targetPlane.transform.localScale = new Vector3(Quad.transform.localScale.x/10, 1f ,Quad.transform.localScale.y/10);
                SetTargetRect();
            }
            // Detection continues only until ColorFoundedFunc sets foundedTagetColor.
            if (!foundedTagetColor) {
                // 标准图片分离通道,并resize为8,5的Mat
                float targetRate = (float)rgbMat.width () / (float)rgbMat.height();
                Mat srcMat;
                if(targetRate <=1.4 && targetRate >=1.3)
                {
                    int yPos = (int)(rgbMat.height() - 0.5625f*rgbMat.width())/2;
                    OpenCVForUnity.Rect rect = new OpenCVForUnity.Rect(0,yPos,rgbMat.width(),(int)(0.5625f*rgbMat.width()));
                    // The rect Mat is a view into rgbMat. Because the resize changes its size, the
                    // result goes to a new buffer and rgbMat is left as it was.
                    srcMat = new Mat (rgbMat, rect);
                    Imgproc.resize(srcMat,srcMat,new Size(160,90));
                }   
                else
                {
                    srcMat = new Mat();
                    Imgproc.resize(rgbMat,srcMat,new Size(160,90));
                }
                
                // While orange is found, foundedTime grows by the frame time until it passes 0.2
                // s; then the "found" flag is set and the progress sound starts. On a miss it
                // falls at double rate and clears the flag only at zero. At 60 fps, about 13 hit
                // frames (about 0.217 s) trigger it, and about 7 miss frames reset it.
                if(DetectColor(srcMat,"orange"))
                {
                    if(foundedTime<= 0.2f)
                    {
                        foundedTime += Time.deltaTime;
                    }
                    print("found!!!!!!"+foundedTime);
                    if(foundedTime>0.2f)
                    {
                        jdtModel.GetComponent<Animator>().SetBool("found",true);
                        if(!jdtModel.GetComponent<AudioSource>().isPlaying)
                        {
                            jdtModel.GetComponent<AudioSource>().Play();
                        }
                        
                    }
                }
                else
                {
                    foundedTime -= Time.deltaTime*2;
                    if( foundedTime <=0)
                    {
                        foundedTime = 0;
                        jdtModel.GetComponent<Animator>().SetBool("found",false);
                        if(jdtModel.GetComponent<AudioSource>().isPlaying)
                        {
                            jdtModel.GetComponent<AudioSource>().Stop();
                        }
                    }
                }
                // Called only while detecting. When the progress animation reaches "over", it
                // calls ColorFoundedFunc, which ends detection.
                jdtModelAnimationContorl();
            }
        }

        // Runs every frame after loading unless an earlier return skipped it, so isModelShowOver
        // is picked up as soon as the model reaches "yidong".
        modelAnimationContorl();
    }

    void initServerCamera()
    {
        // Reuses the phone-camera notice child if cameraLostImg has one. Otherwise it builds a
        // Text in the font of cameraLostImg's first Text child; inactive children count, but at
        // least one must exist or the indexer throws.
        if(cameraLostImg.transform.Find("noticeText_tongping")!=null)
        {
            cameraLostImg.transform.Find("noticeText_tongping").gameObject.SetActive(true);
        }
        else
        {
        GameObject noticeText = new GameObject("noticeText");
        Text text = noticeText.AddComponent<Text>();
        text.font = cameraLostImg.GetComponentsInChildren<Text>(true)[0].font;
        text.fontSize = 15;
        text.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
        // Reparenting keeps the world pose, so anchored position, size and scale are set
        // afterwards in cameraLostImg's local space.
        text.transform.parent = cameraLostImg.transform;
        noticeText.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-60f,-140f,0f);
        noticeText.GetComponent<RectTransform>().sizeDelta = new Vector2(317f, 75f);
        noticeText.transform.localScale = new Vector3(1,1,1);
        }

        // ServerForCamera's Awake adds the UDP broadcaster and its Start opens the TCP listener.
        // SGGameManager18 then polls camServer.texture and clientConnected each frame.
        serverForCameraObj = new GameObject("ServerForCamera");
        camServer = serverForCameraObj.AddComponent<ServerForCamera>();
    }

    private void InputDetect()
    {
        // 返回键检测
        if (Input.GetKeyUp(KeyCode.Escape))
        {
		    // Escape is checked in priority order: ignored while loading or while the end screen
		    // "winImg" is up; leaves the scene from the camera-lost notice; otherwise toggles the
		    // quit dialog.
		    if(loadingImg.activeSelf)
		    {
			    return;
		    }
		    else if(gameUI.transform.Find ("winImg").gameObject.activeSelf)
		    {
			    return;
		    }
		    else if(cameraLostImg.activeSelf)
		    {
                // 直接按返回退出程序
                quitBtnEneter();
		    }
            else if(quitImg.activeSelf)
            {
                quitImg.SetActive(false);
            }
            else 
            {
            // Focus goes to cancel, so a confirm press right after opening the dialog closes it
            // rather than quitting.
            quitImg.SetActive(true);
            EventSystem.current.SetSelectedGameObject (cancelBtn);
            }
        }

        // (KeyCode)10, A and L act as confirm by invoking onClick on the focused object. That
        // object is expected to carry a Button.
        if(Input.GetKeyUp((KeyCode)10) ||Input.GetKeyUp(KeyCode.A) ||Input.GetKeyUp(KeyCode.L))
        {
            if(EventSystem.current.currentSelectedGameObject != null)
            {
                EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
            }
        }
    }

    // 设置target
    public void SetTargetRect()
    {
            // 生成Mat
            Mat targetMatOriginal = new Mat (targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
		    // Builds the detection mask from targetImgTexture[2], which both loaders set before
		    // loadingOver is raised. The texture becomes an RGBA Mat, which is then split into
		    // channels.
		    Utils.texture2DToMat (targetImgTexture[2], targetMatOriginal);
            List<Mat> ll = new List<Mat>();
            Core.split (targetMatOriginal, ll);
            // Keeps the alpha channel. THRESH_BINARY_INV at 8 turns alpha 0 to 8 into 255 and
            // anything higher into 0; for example, alpha 0 becomes 255 and alpha 200 becomes 0.
            // The mask is therefore the template's transparent area.
            targetMat = ll[3];
            // 从透明通道threshold出来
            Imgproc.threshold(targetMat, targetMat, 8, 255, Imgproc.THRESH_BINARY_INV);
            
            // 目标图片往下截取，保证1.7777778比例
            float targetRate = (float)targetMat.width () / (float)targetMat.height();
            Mat srcMat;
            // The same 4:3 crop as in Update. For example, a 1024x768 template gives a band height
            // of 576 at yPos 96.
            if(targetRate <=1.4 && targetRate >=1.3)
            {
                int yPos = (int)(targetMat.height() - 0.5625f*targetMat.width())/2;
                OpenCVForUnity.Rect rect = new OpenCVForUnity.Rect(0,yPos,targetMat.width(),(int)(0.5625f*targetMat.width()));
                print(yPos+"  , "+(1920f/1080f)+"  ,  "+targetMat.width()+" , "+targetMat.height()+"  ,  "+rect);
                srcMat = new Mat (targetMat, rect);
            }   
            else
            {
                // Templates of any other ratio are used whole and stretched in the resize below.
                srcMat = targetMat;
            }
            targetMat = srcMat;
            // Must end at 160x90, the size Update gives srcMat, because copyTo with a mask needs
            // both Mats to be the same size.
            Imgproc.resize(targetMat,targetMat,new Size(160,90));
    }
    // 颜色检测
    public bool DetectColor(Mat srcMat, string trackColor)
    {
        bool isFound = false;      
            // ColorTrack returns 255 where a pixel is not in the colour range. copyTo with
            // targetMat then zeroes everything outside the mask, so track1 is 255 only on
            // non-matching pixels inside the template's transparent area.
            Mat track = ColorTrack (srcMat,trackColor);
            
            Mat track1 = new Mat ();
            track.copyTo( track1, targetMat);

            Mat testMat = new Mat ();
            // findContours can modify its input image, so each of the two calls gets its own copy.
            track1.copyTo (testMat);

            List<MatOfPoint> colorContours = new List<MatOfPoint>();
            Mat colorRes1 = new Mat ();
            // RETR_CCOMP returns outer boundaries together with the holes inside them.
            Imgproc.findContours( track1, colorContours, colorRes1, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);

            List<MatOfPoint> colorContours2 = new List<MatOfPoint>();
            Mat colorRes2 = new Mat ();
            // RETR_EXTERNAL counts outer boundaries only.
            Imgproc.findContours( testMat, colorContours2, colorRes2, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

            // A match needs exactly one outer white region plus at least one further contour,
            // meaning a hole inside that region. For example, one region enclosing a coloured
            // patch gives CCOMP 2 and EXTERNAL 1, so it is found; two separate regions give
            // EXTERNAL 2, so it is not.
            if(colorContours.Count > 1 && colorContours2.Count == 1)
            {
                isFound = true;
            }

        return isFound;
    }
    
    // 颜色提取
    public Mat ColorTrack(Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar)
    {
            // Resizes to setResize, converts BGR to HSV and keeps pixels between minScalar and
            // maxScalar. Unlike the string overload, it applies no mask and no inversion, so 255
            // marks in-range pixels.
            Mat det = new Mat ();
            Mat thMono = new Mat ();
            Mat tempgary = new Mat ();
            Mat threshold = new Mat ();
            Imgproc.resize (srcMat, det, setResize);
            Imgproc.cvtColor(det, tempgary, Imgproc.COLOR_BGR2HSV);                    
                
            Core.inRange( tempgary , minScalar , maxScalar , threshold);    

            Mat strelDilateSmall = new Mat ();
            Mat strelDilateBig = new Mat ();
            Mat strelErodeSmall = new Mat ();

            // Shape 0 is OpenCV's MORPH_RECT, so these are rectangular kernels.
            strelDilateSmall = Imgproc.getStructuringElement (0,new Size (7, 7));
            strelDilateBig = Imgproc.getStructuringElement (0,new Size (14, 14));
            strelErodeSmall = Imgproc.getStructuringElement (0,new Size (6, 6));

            //膨胀除噪
            Imgproc.morphologyEx (threshold, threshold, 3, strelDilateSmall);
            // Operation 3 is MORPH_CLOSE. The order matters: the first close fills small gaps, the
            // 6x6 erode removes specks, the 14x14 dilate grows what is left beyond its original
            // size, and the last close smooths the result.
            Imgproc.erode (threshold, threshold, strelErodeSmall);
            Imgproc.dilate (threshold, threshold, strelDilateBig);
            Imgproc.morphologyEx (threshold, threshold, 3, strelDilateSmall);

            return threshold;
    }

    public Mat ColorTrack(Mat srcMat, string trackColor)
    {
            // The input is masked by targetMat first, so pixels outside the template's transparent
            // area become black and only the template area is judged.
            Mat det = new Mat ();
            srcMat.copyTo(det, targetMat);
            
            Mat fMat = det;
            
            // 格式转换
            Mat blur = new Mat ();
            Mat threshold = new Mat ();
           
            
            // Each colour name has its own HSV bounds; OpenCV's 8-bit hue runs from 0 to 179.
            // "blue", "yellow" and unknown names convert as RGB, while "orange", "red" and "green"
            // convert as BGR. Each range is set against its own conversion, so change the two
            // together. Unknown names reuse the blue bounds.
            if(trackColor == "blue")
            {
                Imgproc.cvtColor(fMat, blur, Imgproc.COLOR_RGB2HSV);
                Core.inRange( blur , new Scalar (100, 72, 165) , new Scalar (122, 255, 255) , threshold);    
            }
            else if(trackColor == "orange")
            {
                Imgproc.cvtColor(fMat, blur, Imgproc.COLOR_BGR2HSV);
                Core.inRange( blur , new Scalar (49, 115, 164) , new Scalar (117, 255, 255) , threshold);
            }
            else if(trackColor == "yellow")
            {   
                Imgproc.cvtColor(fMat, blur, Imgproc.COLOR_RGB2HSV);
                Core.inRange( blur , new Scalar (20, 55.78f, 239) , new Scalar (60, 171.89f, 255) , threshold);   
            }
            else if(trackColor == "red")
            {   
                Imgproc.cvtColor(fMat, blur, Imgproc.COLOR_BGR2HSV);
                Core.inRange( blur , new Scalar (115, 98, 0) , new Scalar (141, 255, 255) , threshold);   
            }
            else if(trackColor == "green")
            {   
                Imgproc.cvtColor(fMat, blur, Imgproc.COLOR_BGR2HSV);
                Core.inRange( blur , new Scalar (35.35f, 95.62f, 103.59f) , new Scalar (56.62f, 255, 255) , threshold);   
            }
            else
            {
                Imgproc.cvtColor(fMat, blur, Imgproc.COLOR_RGB2HSV);
                Core.inRange( blur , new Scalar (100, 72, 165) , new Scalar (122, 255, 255) , threshold);   
            }
            

            // 开闭操作
            Mat strelDilateSmall = new Mat ();
            Mat strelDilateBig = new Mat ();
            Mat strelErodeSmall = new Mat ();

            strelDilateSmall = Imgproc.getStructuringElement (0,new Size (7, 7));
            strelDilateBig = Imgproc.getStructuringElement (0,new Size (14, 14));
            // The erode kernel here is 7x7, one step larger than the 6x6 used by the Size-based
            // overload.
            strelErodeSmall = Imgproc.getStructuringElement (0,new Size (7, 7));

            //膨胀除噪
            Imgproc.morphologyEx (threshold, threshold, 3, strelDilateSmall);
            Imgproc.erode (threshold, threshold, strelErodeSmall);
            Imgproc.dilate (threshold, threshold, strelDilateBig);
            Imgproc.morphologyEx (threshold, threshold, 3, strelDilateSmall);

            // Inverts the result: in-range pixels become 0 and everything else 255, because
            // threshold 0 treats any nonzero pixel as a hit. DetectColor depends on this polarity.
            Imgproc.threshold (threshold, threshold, 0, 255, Imgproc.THRESH_BINARY_INV);   

            return threshold;
    }

    // 最大面积
    public void FindMaxContours(Mat src, List<MatOfPoint> contours, out int maxIndex,out double maxArea)
    {
        // Finds external contours on a copy of src, adds them to the caller's list, and returns
        // the index and area of the largest by contourArea. With no contours, or all areas zero,
        // both outputs stay 0. Ties keep the first, because the comparison is strict; for example,
        // areas [12, 40, 40] give maxIndex 1 and maxArea 40.
        double temparea = 0;
        double maxarea = 0;
        Mat srcMatf = new Mat ();
        Mat length = new Mat ();
        src.copyTo(srcMatf);
        int sign = 0;
        Imgproc.findContours(srcMatf, contours, length, Imgproc.RETR_EXTERNAL,Imgproc.CHAIN_APPROX_SIMPLE);
        if (contours.Count > 0)
        {
            float[] radius = new float[1];
            Point center = new Point();
            List<MatOfPoint2f> contours_poly = new List<MatOfPoint2f>( contours.Count );
            for( int i = 0; i< contours.Count; i++ )
            {
                MatOfPoint2f matp2f = new MatOfPoint2f(contours[i].toArray());
                contours_poly.Add(matp2f);
                temparea = Imgproc.contourArea ((Mat)contours[i]);
                //判断面积最大的边框并获取索引
                if(temparea > maxarea)
                {
                    maxarea =temparea;
                    sign = i;
                }
            }
        }
        maxArea = maxarea;
        maxIndex = sign;
    }

    // 模型行为 
    public void PlayModelAnimation()
    {

    }

    public void ColorFoundedFunc()
    {
        // With a phone connected, sends "scan over" so the phone stops streaming and the server's
        // watchdog is turned off.
        if(camServer!=null)
        {
            camServer.ScanOver();
        }
        // Ends the detection block in Update. Since jdtModelAnimationContorl is called only inside
        // that block, this runs once.
        foundedTagetColor = true;
        targetPlane.SetActive(false);
        // Each step is its own delayed coroutine, so the order follows the delays rather than the
        // line order. The timeline is: effect1 and modelCamera at 0 s, model at 1 s, effect2 at 2
        // s, effect4 at 3 s, effect4 hidden at 9 s and effect2 hidden at 9.5 s.
        StartCoroutine(WaitForSetActive(effect1,true,0f));
        StartCoroutine(WaitForSetActive(effect2,true,2f));
        StartCoroutine(WaitForSetActive(effect4,true,3f));
        StartCoroutine(WaitForSetActive(effect2,false,9.5f));
        StartCoroutine(WaitForSetActive(effect4,false,9f));
        StartCoroutine(WaitForSetActive(modelCamera,true,0f));
        StartCoroutine(WaitForSetActive(model,true,1f));
        print("ColorFoundedFunc !!!!!!!!!");
    }

    IEnumerator WaitForPlayAS(AudioSource audioSource,float second)
    {
        // WaitForSeconds uses scaled time, so Time.timeScale stretches or pauses these delays.
        yield return new WaitForSeconds(second);
        audioSource.Play();
    }

    IEnumerator WaitForSetActive(GameObject go, bool act, float second)
    {
        yield return new WaitForSeconds(second);
        go.SetActive(act);
    }

    public void modelAnimationContorl()
    {
        // Reads the base-layer state every frame but acts only when fullPathHash differs from the
        // stored value. Entering "yidong" sets isModelShowOver, which nothing here clears.
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        if(modelAniStateIndex == modelAniState.fullPathHash)
        {
            return;
        }

        if(modelAniState.IsName("yidong"))
        {
            isModelShowOver = true;
        }
        modelAniStateIndex = modelAniState.fullPathHash;
    }

    public void jdtModelAnimationContorl()
    {
        // The same change detection for the progress model. Entering "over" calls ColorFoundedFunc
        // once.
        jdtAniState = jdtModel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        if(jdtAniStateIndex == jdtAniState.fullPathHash)
        {
            return;
        }

        if(jdtAniState.IsName("over"))
        {
            ColorFoundedFunc();
        }
        jdtAniStateIndex = jdtAniState.fullPathHash;
    }
    // 声音控制
    public void GameAudioPlay(string AudioName, bool justPlay)
    {
        // When gameAS is busy, justPlay true interrupts it and switches clips, while false drops
        // the request. When it is idle, the clip always plays. AudioName must be a key in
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
        else{
            gameAS.clip = audioDict[AudioName];
            gameAS.Play();
        }
    }

    public void SetBtnFunc()
    {
        // Called when a loader finishes or the bundle fails. AddListener does not remove earlier
        // listeners, so a second call would make each click fire twice.
        quitBtn.GetComponent<Button>().onClick.AddListener(quitBtnEneter);
        cancelBtn.GetComponent<Button>().onClick.AddListener(cancelBtnEneter);
    }


    public void quitBtnEneter()
    {
        // Also reached through SendMessage from the end screen's quit button and through Escape on
        // the camera-lost notice.
        StartCoroutine ("UnloadResources");
        
    }
    public void againBtnEneter()
    {
        print("play again !!!!!");
    }
    public void backBtnEneter()
    {
	    quitImg.SetActive (true);
    }

    public void cancelBtnEneter()
    {
	    quitImg.SetActive (false);
    }

    IEnumerator UnloadResources(){
        // Unload(false) releases the bundle but keeps objects already taken from it. The method
        // then frees unused assets, stores "true" under IsGameBackToLevel for the level scene, and
        // loads "LevelSG", with a yielded frame between steps.
        if(resBundle !=null && resBundle.assetBundle !=null)
        {
            resBundle.assetBundle.Unload(false);
            yield return null;
        }
        resources = null;

	    Resources.UnloadUnusedAssets ();
        yield return null;
        PlayerPrefs.SetString (isGameBackToLevelStr, "true");
        SceneManager.LoadScene("LevelSG");
    }


    // 从游戏物体管理器中获取数据
    private void GetGameObjectFromManager(){

        // Picks the component on this GameObject whose type name is exactly "GameObjMagSG". If
        // several match, the last wins; if none match, the loop below throws
        // NullReferenceException.
        foreach(var tempcmp in this.GetComponents<Component>())
        {
            if(tempcmp.GetType().Name == "GameObjMagSG")
            {
                gameObjectManagerComp = tempcmp;
            }
        }
        // Copies every public field of that component into the public field of the same name here,
        // so their types must be compatible or SetValue throws. ResDownLoadPath and
        // ddGuideModelPath are copied only when not an empty string; every other match is copied
        // even when null.
        foreach(var tempfd1 in gameObjectManagerComp.GetType().GetFields())
        {
            foreach(var tempfd2 in this.GetType().GetFields())
            {
                if(tempfd1.Name == tempfd2.Name)
                {
                    if(tempfd1.Name == "ResDownLoadPath" || tempfd1.Name == "ddGuideModelPath")
                    {
                        if(tempfd1.GetValue(gameObjectManagerComp).ToString() != string.Empty)
                        {
                            tempfd2.SetValue(this,tempfd1.GetValue(gameObjectManagerComp));
                        }
                    }
                    else
                    {
                        tempfd2.SetValue(this,tempfd1.GetValue(gameObjectManagerComp));
                    }
                }
            }
        }
        // Both coroutines start in this frame. The model loader runs synchronously up to its first
        // yield, so aBURLJd is filled before LoadingGameUIPrefab resumes from its opening yield.
        if(!resourceDownload)
        {
        StartCoroutine ("LoadingModelFromAssetBundle");
        }
        else
        {
        StartCoroutine ("LoadingModelFromResource");
        }
        StartCoroutine ("LoadingGameUIPrefab");
    }

    // 从GameUI包中获取物体
    IEnumerator LoadingGameUIPrefab(){
        yield return null;
        if(!resourceDownload)
        {
        // This URL is read only after the one-frame wait above, by which point the bundle loader
        // has filled aBURLJd if it was null.
        string ResDownLoadPath = aBURLJd["GAMESG"]["GAMEUI"].ToString();
        if(abLocalDownload)
        {
            ResDownLoadPath = "file://"+Application.dataPath+"/ABs/AndroidBundle/sggameui";
        }
        // Version 1 means a cached copy with that version is reused, so new bundle content at the
        // same URL needs a higher number.
        WWW gameuiBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath,1);// 1是版本号
        yield return gameuiBundle;

        // On failure it waits for the lesson bundle request to finish, then leaves the scene
        // through quitBtnEneter.
        if(gameuiBundle.error != null){
                Debug.Log("gameuiBundle 加载 出错  !!!!!");
                while(!resBundle.isDone) yield return null;
                quitBtnEneter();
                yield break;
        }
        AssetBundleRequest modelPrebReq = gameuiBundle.assetBundle.LoadAssetAsync("gameUI",typeof(GameObject));
        yield return modelPrebReq;
        UnityEngine.Object modelPreb = modelPrebReq.asset;
        // Left inactive. GameControl.InitGameUI later adds ScoreMananger and then activates it,
        // which is what runs ScoreMananger's Awake.
        gameUI = Instantiate(modelPreb) as GameObject;
        gameUI.SetActive(false);
        yield return null;
        modelPreb = null;
        // Placed under the same parent as quitImg, with a reset local pose, because reparenting
        // keeps the world transform.
        gameUI.transform.parent = quitImg.transform.parent;
        gameUI.transform.localPosition = new Vector3(0,0,0);
        gameUI.transform.localScale = new Vector3(1,1,1);
        gameuiBundle.assetBundle.Unload(false);
        }
        else
        {
        // The Resources path mirrors the bundle path: the same "gameUI" prefab, also left
        // inactive.
        this.modelPreb = Resources.Load("SGGame/GameUI/gameUI",typeof(GameObject));
        gameUI = Instantiate(this.modelPreb) as GameObject;
        gameUI.SetActive(false);
        yield return null;
        this.modelPreb = null;
        gameUI.transform.parent = quitImg.transform.parent;
        gameUI.transform.localPosition = new Vector3(0,0,0);
        gameUI.transform.localScale = new Vector3(1,1,1);
        }

    }
    // 从Resource中获取当前模型文件
    IEnumerator LoadingModelFromResource(){
        // Loads Resources/SGGame/18/... with a frame yielded between steps. model is placed under
        // modelCamera at the same local pose GameControl.GreatEnding restores later.
        modelPreb = Resources.Load("SGGame/"+openedLessonNum+"/Model/sz_1113",typeof(GameObject));
        model = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;
        model.transform.parent = modelCamera.transform;
        model.transform.localPosition = new Vector3(0,-0.09f,0.8f);
        model.transform.localEulerAngles = new Vector3(0,-180,0);
        model.transform.localScale = new Vector3(1.1f,1.1f,1.1f);

        modelPreb = Resources.Load("SGGame/"+openedLessonNum+"/Model/BackGround",typeof(GameObject));
        // Stays inactive until AddComponentToModel shows it when gameplay begins.
        Background = Instantiate(modelPreb) as GameObject;
        Background.SetActive(false);
        yield return null;
        modelPreb = null;
        Background.transform.parent = modelCamera.transform;
        Background.transform.localPosition = new Vector3(0,0,20);
        Background.transform.localEulerAngles = new Vector3(90,180,0);
        Background.transform.localScale = new Vector3(1.6f,1,0.9f);

        // hunter and monkey are inactive templates. Lion clones them, and AddComponentToModel
        // gives the hunter template a HunterCtrl, so every clone carries one.
        modelPreb = Resources.Load("SGGame/"+openedLessonNum+"/Model/sz_x1",typeof(GameObject));
        hunter = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;
        hunter.transform.parent = modelCamera.transform;
        hunter.SetActive(false);

        modelPreb = Resources.Load("SGGame/"+openedLessonNum+"/Model/sz_x2",typeof(GameObject));
        monkey = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;
        monkey.transform.parent = modelCamera.transform;
        monkey.SetActive(false);
        

        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);


        
///////////贴图，照片等///////////

//////初始贴图
        resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/t1",typeof(Texture2D));
        // Slot 0 is the picture placed on targetPlane when loading ends.
        yield return null;
        targetImgTexture[0]= resources as Texture2D;
        resources = null;
        yield return null;

    //生成目好奖赏图片
        resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/objImg",typeof(Sprite));
        yield return null;
        objSprite= resources as Sprite;
        resources = null;
        yield return null;
    
//////目标图片
        resources = Resources.Load("SGGame/"+openedLessonNum+"/Image/t3",typeof(Texture2D));
        yield return null;
        // Slot 2 is the template whose alpha SetTargetRect turns into the detection mask.
        targetImgTexture[2]= resources as Texture2D;
        resources = null;
        yield return null;

        
        ///////////////// 音频 ///////////////////////
        resources = Resources.Load("SGGame/"+openedLessonNum+"/Audio/zhichulai",typeof(AudioClip));
        yield return null;
        AudioClip audio1 = resources as AudioClip;
        resources = null;
        yield return null;
        // The key is the clip's asset name, for example "zhichulai". Dictionary.Add throws if a
        // name repeats.
        audioDict.Add(audio1.name,audio1);

        resources = Resources.Load("SGGame/"+openedLessonNum+"/Audio/daojuchufa",typeof(AudioClip));
        yield return null;
        AudioClip daojuchufa = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(daojuchufa.name,daojuchufa);

        resources = Resources.Load("SGGame/"+openedLessonNum+"/Audio/greatending",typeof(AudioClip));
        yield return null;
        AudioClip audio3 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio3.name,audio3);


        resources = Resources.Load("SGGame/"+openedLessonNum+"/Audio/yidong",typeof(AudioClip));
        yield return null;
        AudioClip audio5 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio5.name,audio5);

        resources = Resources.Load("SGGame/"+openedLessonNum+"/Audio/bgm",typeof(AudioClip));
        yield return null;
        AudioClip audio6 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio6.name,audio6);

        resources = Resources.Load("SGGame/"+openedLessonNum+"/Audio/try",typeof(AudioClip));
        yield return null;
        AudioClip audio7 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio7.name,audio7);

        resources = Resources.Load("SGGame/"+openedLessonNum+"/Audio/shibai",typeof(AudioClip));
        yield return null;
        AudioClip audio8 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio8.name,audio8);
       
       // Clips are assigned but nothing plays until the gameplay switch in Update.
       bgmAS.clip = audioDict[audio6.name];
        gameAS.clip = audioDict[audio1.name];
        
        SetBtnFunc();
        // Raised only after every asset is in place, which releases Update's gate. The target
        // picture and hidden loading image follow.
        loadingOver = true;
	    targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = targetImgTexture [0];
        loadingImg.SetActive(false);
}

    // 从AB中获取当前模型文件
    IEnumerator LoadingModelFromAssetBundle(){
        if(aBURLJd == null)
        {
            // Parsed from PlayerPrefs only when reflection did not provide a table.
            aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));
        }
        print("openedLessonNum:  "+openedLessonNum);
        // The key is "AB" plus the lesson number, so "AB18" here, or "sggame18ab" for the local
        // file.
        string ResDownLoadPath = aBURLJd["GAMESG"]["AB"+openedLessonNum].ToString();
        if(abLocalDownload)
        {
            ResDownLoadPath = "file://"+Application.dataPath+"/ABs/AndroidBundle/sggame"+openedLessonNum+"ab";
        }
        resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath,1);// 1是版本号
        yield return resBundle;

        if(resBundle.error != null){
                Debug.Log("ab 加载 出错  !!!!!   "+resBundle.error);
                // On a failed download the buttons are wired and the loading image hidden, but
                // loadingOver stays false. Update then only handles input, so the player can still
                // leave.
                SetBtnFunc();
                loadingImg.SetActive(false);
                yield break;
        }
        // 打包的是 整个目录，不要直接打prefab
        if(resBundle.isDone)
        {
        // Asset names match the Resources file names, so both loaders yield the same objects and
        // audioDict keys.
        AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("sz_1113",typeof(GameObject));
        yield return modelPrebReq;
        modelPreb = modelPrebReq.asset;
        model = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;
        model.transform.parent = modelCamera.transform;
        model.transform.localPosition = new Vector3(0,-0.09f,0.8f);
        model.transform.localEulerAngles = new Vector3(0,-180,0);
        model.transform.localScale = new Vector3(1.1f,1.1f,1.1f);



        modelPrebReq = resBundle.assetBundle.LoadAssetAsync("BackGround",typeof(GameObject));
        yield return modelPrebReq;
        modelPreb = modelPrebReq.asset;
        Background = Instantiate(modelPreb) as GameObject;
        Background.SetActive(false);
        yield return null;
        modelPreb = null;
        Background.transform.parent = modelCamera.transform;
        Background.transform.localPosition = new Vector3(0,0,20);
        Background.transform.localEulerAngles = new Vector3(90,180,0);
        Background.transform.localScale = new Vector3(1.6f,1,0.9f);


        modelPrebReq = resBundle.assetBundle.LoadAssetAsync("sz_x1",typeof(GameObject));
        yield return modelPrebReq;
        modelPreb = modelPrebReq.asset;
        hunter = Instantiate(modelPreb) as GameObject;
        hunter.SetActive(false);
        yield return null;
        modelPreb = null;

        // A synchronous load, unlike the async requests above. It still yields a frame before
        // instantiating.
        modelPreb = resBundle.assetBundle.LoadAsset("sz_x2",typeof(GameObject));
        yield return null;
        monkey = Instantiate(modelPreb) as GameObject;
        monkey.SetActive(false);
        yield return null;
        modelPreb = null;

        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);


        
///////////贴图，照片等///////////

//////初始贴图
        resources = resBundle.assetBundle.LoadAsset("t1",typeof(Texture2D));
        yield return null;
        targetImgTexture[0]= resources as Texture2D;
        resources = null;
        yield return null;

    //生成目好奖赏图片
        resources = resBundle.assetBundle.LoadAsset("objImg",typeof(Sprite));
        yield return null;
        objSprite= resources as Sprite;
        resources = null;
        yield return null;
    
//////目标图片
        resources = resBundle.assetBundle.LoadAsset("t3",typeof(Texture2D));
        yield return null;
        targetImgTexture[2]= resources as Texture2D;
        resources = null;
        yield return null;
        ///////////////// 音频 ///////////////////////
        resources = resBundle.assetBundle.LoadAsset("daojuchufa",typeof(AudioClip));
        yield return null;
        AudioClip audiodaoju1 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audiodaoju1.name,audiodaoju1);

        resources = resBundle.assetBundle.LoadAsset("zhichulai",typeof(AudioClip));
        yield return null;
        AudioClip audio1 = resources as AudioClip;
        print("audio1: "+audio1);
        resources = null;
        yield return null;
        audioDict.Add(audio1.name,audio1);

        resources = resBundle.assetBundle.LoadAsset("greatending",typeof(AudioClip));
        yield return null;
        AudioClip audio3 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio3.name,audio3);

        resources = resBundle.assetBundle.LoadAsset("yidong",typeof(AudioClip));
        yield return null;
        AudioClip audio5 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio5.name,audio5);

        resources = resBundle.assetBundle.LoadAsset("bgm",typeof(AudioClip));
        yield return null;
        AudioClip audio6 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio6.name,audio6);

        resources = resBundle.assetBundle.LoadAsset("try",typeof(AudioClip));
        yield return null;
        AudioClip audio7 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio7.name,audio7);

        resources = resBundle.assetBundle.LoadAsset("shibai",typeof(AudioClip));
        yield return null;
        AudioClip audio8 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio8.name,audio8);

       bgmAS.clip = audioDict[audio6.name];
        gameAS.clip = audioDict[audio1.name];
        SetBtnFunc();
        loadingOver = true;
	    targetPlane.GetComponent<MeshRenderer> ().material.mainTexture = targetImgTexture [0];
        yield return null;
        loadingImg.SetActive(false);
        // Releases the bundle after everything has been taken from it. Loaded assets and instances
        // stay alive because of Unload(false).
        resBundle.assetBundle.Unload(false);
        print("AB loadingOver");
        }
    }


    public void AddComponentToModel()
    {
        // Called once from Update. Lion starts spawning, the hunter template gets HunterCtrl for
        // its clones, and GameControl is added to this GameObject, where its reflection copy finds
        // this component.
        model.AddComponent<Lion>();
        hunter.AddComponent<HunterCtrl>();
        Background.SetActive(true);
        this.gameObject.AddComponent<GameControl>();
    }

    /// <summary>
    /// Attached to model. Start places four monkey clones and fills Instance.monkeys. Update turns
    /// the model with the arrow keys, and FixedUpdate spawns a hunter every 4.5 s from a random
    /// side. Everything stops once GameControl.gameControl.isGameOver is set.
    /// </summary>
    public class Lion : MonoBehaviour
    {
        private Vector3[] hunterPos = new Vector3[2];
        private float timer = 0;
        private bool isInput = false;
        private float creatTimer = 0;

        private void Start()
        {
            // Hunter spawn points at local x of -0.45 and +0.45. HunterCtrl's stop lines at -0.15
            // and +0.15 lie inside these.
            hunterPos[0] = new Vector3(-0.45f, -0.15f, 0.8f);
            hunterPos[1] = new Vector3(0.45f, -0.15f, 0.8f);

            Vector3[] monkeysPos = new Vector3[4];
            // Slots 0 and 1 are the lower pair at x -0.11 and 0.11. A left hunter's strike hides
            // slot 0 and a right hunter's hides slot 1.
            monkeysPos[0] = new Vector3(-0.11f,0.02f,0.8f);
            monkeysPos[1] = new Vector3(0.11f,0.02f,0.8f);

            monkeysPos[3] = new Vector3(-0.055f,0.1f,0.8f);
            monkeysPos[2] = new Vector3(0.055f,0.1f,0.8f);

            for(int i =0; i<4;i++)
            {
                // Clones of the inactive template are switched on and parented to the model's
                // parent, modelCamera.
                var monkeyClone = Instantiate(SGGameManager18.Instance.monkey);
                monkeyClone.SetActive(true);
                monkeyClone.transform.parent = transform.parent;
                monkeyClone.transform.localPosition = monkeysPos[i];
                monkeyClone.transform.localEulerAngles = new Vector3(0,180,0);
                monkeyClone.transform.localScale = new Vector3(1,1,1);
                SGGameManager18.Instance.monkeys[i] = monkeyClone;
            }
        }

        private void Update()
        {
            if(SGGameManager18.GameControl.gameControl.isGameOver)
            {
                return;
            }
            
            // Both arrows play "daojuchufa", interrupting any voice, and fire the same "left"
            // trigger. The direction comes only from the sign of the x scale: -1.1 for the left
            // arrow and 1.1 for the right.
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                SGGameManager18.Instance.GameAudioPlay("daojuchufa", true);
                isInput = true;
                gameObject.GetComponent<Animator>().SetTrigger("left");
                transform.localScale = new Vector3(-1.1f,1.1f,1.1f);
            }
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                SGGameManager18.Instance.GameAudioPlay("daojuchufa", true);
                isInput = true;
                gameObject.GetComponent<Animator>().SetTrigger("left");
                transform.localScale = new Vector3(1.1f,1.1f,1.1f);
            }
        }

        // 人和猴子生成
        private void FixedUpdate()
        {
            if(SGGameManager18.GameControl.gameControl.isGameOver)
            {
                return;
            }

            // In FixedUpdate, Time.deltaTime returns the fixed step. With a 0.02 s step, a hunter
            // appears about every 226 steps (just over 4.5 s), and the timer then restarts at 0.
            creatTimer += Time.deltaTime;
            if(creatTimer > 4.5f)
            {
                var hunterClone = Instantiate(SGGameManager18.Instance.hunter);
                hunterClone.SetActive(true);
                hunterClone.transform.SetParent(this.transform.parent);
                // The integer Range excludes its maximum, so side is 0 or 1 and exactly one branch
                // runs.
                int side = UnityEngine.Random.Range(0,2);
                if(side == 0)
                {
                    hunterClone.transform.localPosition = hunterPos[0];
                    hunterClone.transform.localScale = new Vector3(-1.1f,1.1f,1.1f);
                    hunterClone.transform.localEulerAngles = new Vector3(0,180,0);
                    hunterClone.GetComponent<HunterCtrl>().isLeft = true;
                }
                if(side == 1)
                {
                    hunterClone.transform.localPosition = hunterPos[1];
                    hunterClone.transform.localScale = new Vector3(1.1f,1.1f,1.1f);
                    hunterClone.transform.localEulerAngles = new Vector3(0,180,0);
                    hunterClone.GetComponent<HunterCtrl>().isRight = true;
                }
                creatTimer = 0;
            }
        }
    }

    /// <summary>
    /// Controls one hunter clone. It walks in from its side to a stop line, then gives the player
    /// 1.5 s. Without a hit it strikes: two points lost, a monkey hidden for a second, and the
    /// hunter removed. A trigger hit from the collider named "polySurface799" removes it with two
    /// points gained.
    /// </summary>
    public class HunterCtrl : MonoBehaviour
    {
        public bool isLeft = false;
        public bool isRight = false;
        public bool isSky = false;
        private float timer = 0;
        private bool isTrue = false;
        private bool stopTimer =false;
        /// <summary>
        /// Multiplies the walk step. Setting it to 0 at the stop line freezes the hunter.
        /// </summary>
        private float speed = -1;

        private void FixedUpdate()
        {
            // At game over every hunter destroys itself at once, even mid-strike.
            if(SGGameManager18.GameControl.gameControl.isGameOver)
            {
                Destroy(this.gameObject);
                return;
            }

            if (isLeft)
            {
                // Steps a fifth of speed per second along the hunter's own x axis. The check below
                // freezes it once localPosition.x passes -0.15 and starts the strike timer.
                this.transform.Translate(Time.deltaTime/5 * speed, 0, 0);//摄像头左右相反，调过来
                if(this.transform.localPosition.x > -0.15f)
                {
                    speed = 0;
                    isTrue = true;
                }
                if(isTrue)
                {
                    timer += Time.deltaTime;
                    // Fires once, guarded by stopTimer, after 1.5 s at the line with no hit. Each
                    // subPoint stops at 0, so 1 point drops to 0. The collider is disabled so a
                    // late hit cannot score, and monkey 0 is hidden for 1 s before the hunter is
                    // destroyed 3 s later.
                    if(timer > 1.5f && !stopTimer)
                    {
                        SGGameManager18.ScoreMananger.Instance.subPoint();
                        SGGameManager18.ScoreMananger.Instance.subPoint();
                        SGGameManager18.Instance.GameAudioPlay("shibai", true);
                        gameObject.GetComponent<Animator>().SetTrigger("zhua1");
                        gameObject.GetComponent<BoxCollider>().enabled = false;
                        StartCoroutine(DieMonkey(0));
                        Destroy(this.gameObject,3);
                        timer = 0;
                        isTrue = false;
                        stopTimer = true;
                    }
                }
            }

            if (isRight)
            {
                // Mirror of the left branch with the step sign reversed. It freezes once
                // localPosition.x drops below 0.15.
                this.transform.Translate(-Time.deltaTime/5 * speed, 0, 0);
                if(this.transform.localPosition.x < 0.15f)
                {
                    speed = 0;
                    isTrue = true;
                }

                if(isTrue)
                {
                    timer += Time.deltaTime;
                    if(timer > 1.5f && !stopTimer)
                    {
                        SGGameManager18.ScoreMananger.Instance.subPoint();
                        SGGameManager18.ScoreMananger.Instance.subPoint();
                        SGGameManager18.Instance.GameAudioPlay("shibai", true);
                        gameObject.GetComponent<Animator>().SetTrigger("zhua1");
                        gameObject.GetComponent<BoxCollider>().enabled = false;
                        // The same strike for the right side, hiding monkey 1 and destroying the
                        // hunter after 4 s.
                        StartCoroutine("DieMonkey",1);
                        Destroy(this.gameObject,4);
                        timer = 0;
                        isTrue = false;
                        stopTimer = true;
                    }
                }
            }
        }

        public IEnumerator DieMonkey(int num)
        {
            // Runs on this hunter. Destroying the hunter would stop the coroutine, and the 3 or 4
            // s destroy delays exceed this 1 s wait, so the monkey always comes back.
            SGGameManager18.Instance.monkeys[num].SetActive(false);
            yield return new WaitForSeconds(1);
            SGGameManager18.Instance.monkeys[num].SetActive(true);
        }

        public void OnTriggerEnter(Collider other)
        {
            // Only a collider whose GameObject is named "polySurface799" counts. The hit cancels a
            // pending strike through stopTimer, adds two points, makes all four monkeys play
            // "huanhu", and disables the collider so the hunter cannot score twice before it is
            // destroyed after 1 s.
            if (other.name == "polySurface799")
            {
                Debug.Log(1);
                stopTimer = true;
                SGGameManager18.ScoreMananger.Instance.addPoint();
                SGGameManager18.ScoreMananger.Instance.addPoint();
                for(int i =0; i<4; ++i)
                {
                    SGGameManager18.Instance.monkeys[i].GetComponent<Animator>().SetTrigger("huanhu");
                }
                gameObject.GetComponent<Animator>().SetTrigger("beihou");
                gameObject.GetComponent<BoxCollider>().enabled = false;
                Destroy(this.gameObject,1);
            }
        }
    }

    public class ScoreMananger : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; HunterCtrl calls addPoint and subPoint through it.
        /// </summary>
        public static SGGameManager18.ScoreMananger Instance;
        /// <summary>
        /// Must be assigned while gameUI is still inactive, because Awake and SetValue read it.
        /// </summary>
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

        /// <summary>
        /// Pauses the countdown when false. Awake sets it to true.
        /// </summary>
        public bool isGameStart = false;

        public int point = 0;

        private bool greatEnding = false;

        private void Awake()
        {
            // SetValue runs first because it fills win_quite, win_again and the other GameObject
            // fields used right after.
            Instance = this;
            SetValue();
            win_quite.GetComponent<Button>().onClick.AddListener(QuitBtnEnter);
            win_again.GetComponent<Button>().onClick.AddListener(AgainBtnEnter);
            isGameStart = true;
        }

        private void OnEnable()
        {
            // Each activation resets the score and restarts the countdown.
            point = 0;
            pointText.GetComponent<Text>().text = point.ToString();
            scoreText.GetComponent<Text>().text = point.ToString();
            StartGame();
        }

        // 开始游戏
        public void StartGame()
        {
            // The slider represents 60 seconds and starts full.
            timeSlider.GetComponent<Slider>().minValue = 0;
            timeSlider.GetComponent<Slider>().maxValue = 60;
            timeSlider.GetComponent<Slider>().value = 60;
            winImg.SetActive(false);
            
            StartCoroutine(CountDownTime());
        }

        // 计时器
        private IEnumerator CountDownTime()
        {
            // Ticks every 0.1 s of scaled time, subtracting 0.1 only while isGameStart is true, so
            // a full round takes about 600 ticks (60 s). Slider clamps its value at minValue, so
            // the loop ends at 0.
            while (timeSlider.GetComponent<Slider>().value > 0)
            {
                yield return new WaitForSeconds(0.1f);
                if(isGameStart)
                {
                    timeSlider.GetComponent<Slider>().value -= 0.1f;
                }
            }
            yield return null;
            // More than 10 points (11 or more) sends "GreatEnding" and waits 5 s before the end
            // screen. Otherwise the end screen follows at once.
            if(point > 10)
            {
                greatEnding = true;
            }
            if(greatEnding)
            {
                gameManager.SendMessage("GreatEnding");
                yield return new WaitForSeconds(5);
            }
            GameOver();
        }
        
        // 游戏结束
        public void GameOver()
        {
            // The "GameOver" message reaches GameControl on the manager GameObject, which sets
            // isGameOver, stopping Lion and destroying hunters, and hides the quit dialog and
            // model. Focus then goes to the again button.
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
            // The score never goes below 0.
            if(point >0)
            {
            point--;
            pointText.GetComponent<Text>().text = point.ToString();
            scoreText.GetComponent<Text>().text = point.ToString();
            }
        }

        public void showStar()
        {
            print("point: "+point);
            // Star bands: 0 points give 0 stars, 1–5 give 1, 6–9 give 2, 10–13 give 3, 14–17 give
            // 4 and 18 or more give 5. For example, 12 points give 3 stars.
            if (point == 0)
            {
                StartCoroutine (SetStar (0));
            
            }
            else if (point > 0 && point < 6)
            {
                StartCoroutine (SetStar (1));
            }
            else if (point >= 6 && point < 10)
            {
                StartCoroutine (SetStar (2));
            }
            else if (point >= 10 && point < 14)
            {
                StartCoroutine (SetStar (3));
            }
            else if (point >= 14 && point < 18)
            {
                StartCoroutine (SetStar (4));
            }
            else 
            {
                StartCoroutine (SetStar (5));
            }
        }

        private void AgainBtnEnter()
        {
            // Reloads the active scene, which repeats loading and detection from the start.
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        private void QuitBtnEnter()
        {
            // Leaves through SGGameManager18.quitBtnEneter by way of SendMessage.
            gameManager.SendMessage("quitBtnEneter");
        }

        IEnumerator SetStar (int level)
        {
            // Hides every child, then reveals the first level children one per second. score needs
            // at least five children for the top band.
            for (int i = 0; i < score.transform.childCount; i++) {
                score.transform.GetChild (i).gameObject.SetActive (false);
            }
            for (int i = 0; i < level; i++) {
                yield return new WaitForSeconds (1);
                score.transform.GetChild (i).gameObject.SetActive (true);
            }
        }

        private void SetValue()
        {
            // Fills each public GameObject field from a descendant, inactive ones included, whose
            // name equals the field name or the name plus "(Clone)". If names repeat, the last in
            // hierarchy order wins.
            var transArray = this.gameObject.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < transArray.Length; i++)
            {
                foreach (var tempfd2 in GetType().GetFields())
                {
                    // Matching on field type limits this to GameObject fields. Instance,
                    // objSprite, point and the flags are left alone.
                    if (tempfd2.FieldType == transArray[i].gameObject.GetType())
                    {
                        if (transArray[i].name == tempfd2.Name|| transArray[i].name == tempfd2.Name + "(Clone)")
                        {
                            tempfd2.SetValue (this, transArray[i].gameObject);
                        }
                    }
                }
            }
            // Reads objSprite from SGGameManager18 and quitImg from GameControl on gameManager.
            // Both components exist there before InitGameUI activates gameUI.
            objSprite = gameManager.GetComponent<SGGameManager18>().objSprite;
            objectImg.GetComponent<Image>().sprite = objSprite;
            objImg.GetComponent<Image>().sprite = objSprite;
            quitImg = gameManager.GetComponent<SGGameManager18.GameControl>().quitImg;

        }
    }

    /// <summary>
    /// Added to the manager's GameObject when gameplay starts. It copies the manager's public
    /// fields by name, exposes itself through the static gameControl for Lion and HunterCtrl,
    /// activates gameUI with a ScoreMananger, and receives the GreatEnding and GameOver messages.
    /// </summary>
    public class GameControl : MonoBehaviour
    {
        public static SGGameManager18.GameControl gameControl;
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
        public GameObject gameUI;
        public GameObject quitImg;
        public ScoreMananger scoreMananger;
        Point center = new OpenCVForUnity.Point (0.5, 0.5);
        public Dictionary<string,AudioClip> audioDict;
        public Sprite objSprite;
        public AudioSource gameAS;

        private Vector3 modelPos;
        private AnimatorStateInfo gameAniState;
        private int tempAniStateInt;
        private float rgTime = 0;
        private Component SGGameManager;
        private bool inited = false;
        private bool isModelMoving =false;
        /// <summary>
        /// Read by Lion and HunterCtrl every step; once true, spawning and input stop and hunters
        /// are destroyed.
        /// </summary>
        public bool isGameOver = false;
        private int tempDirect = 0;
        private void Start()
        {
            // Lion and HunterCtrl dereference this static, so it is set before anything else.
            gameControl = this;
            // model, modelCamera, gameUI, quitImg, audioDict, gameAS, objSprite and faceMaterial
            // share names with SGGameManager18's public fields and receive the same references.
            GetGameObjectFromManager();

            Screen.sleepTimeout = -1;// 屏幕常亮
            rgbaMat = new Mat ();
            rgTime = 0;
            // Runs a frame later, after Start has finished.
            StartCoroutine ("InitGameUI");
        }

        // Update is called once per frame
        void Update () {
            if(!inited)
            {
                return;
            }

        }

        private void GreatEnding()
        {
            print("GreatEnding!!!!!!!");
            isGameOver = true;
            // Moves the model back to its load-time pose before the "shengli" animation and the
            // "greatending" clip.
            model.transform.localPosition = new Vector3(0,-0.09f,0.8f);
            model.GetComponent<Animator>().SetTrigger("shengli");
            gameAS.clip = audioDict["greatending"];
            gameAS.Play();
        }

        private void GameOver()
        {
            isGameOver = true;
            print("GameOver!!!!!!!!");
            // Hides the quit dialog and the model before ScoreMananger shows winImg.
            quitImg.SetActive(false);
            model.SetActive(false);
        }

        private IEnumerator InitGameUI()
        {
            yield return null;
            // AddComponent on an inactive object delays Awake until activation. That is why
            // gameManager is set before SetActive(true), since Awake's SetValue reads it.
            scoreMananger = gameUI.AddComponent<ScoreMananger>();
            scoreMananger.gameManager = this.gameObject;
            gameUI.SetActive(true);
        }

        private void AniamtorCheck()
        {
            // Change detection on the model's state hash, in the same style as SGGameManager18.
            // The "chenggong" branch does nothing.
            gameAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
            if(tempAniStateInt == gameAniState.fullPathHash)
            {
                return;
            }

            if(gameAniState.IsName("chenggong"))
            {
            }
            tempAniStateInt = gameAniState.fullPathHash;
        }


        public float GetInitTime()
        {
            // Alternates random values in [0, 1.5) with 4. For example, if the last value was 1.3
            // (at least 1.2), this returns 4. If the last value was 4, a new random r is drawn,
            // and r is returned unless r is at least 1.2, in which case 4 comes back again.
            if(rgTime == 4)
            {
                rgTime = UnityEngine.Random.Range(0,1.5f);
            }
            if(rgTime >=1.2f)
            {
                rgTime = 4;
            }
            else
            {
                rgTime = UnityEngine.Random.Range(0,1.5f);
            } 
            print("rgTime:  "+rgTime);
            return rgTime;
        }

        // 从游戏物体管理器中获取数据
        private void GetGameObjectFromManager(){

            foreach(var tempcmp in this.GetComponents<Component>())
            {
                // Matches any component whose type name contains "SGGameManager", so
                // SGGameManager18 qualifies. If several match, the last wins.
                if(tempcmp.GetType().Name.Contains("SGGameManager"))
                {
                    SGGameManager = tempcmp;
                }
            }
            foreach(var tempfd1 in SGGameManager.GetType().GetFields())
            {
                foreach(var tempfd2 in this.GetType().GetFields())
                {
                    if(tempfd1.Name == tempfd2.Name)
                    {
                        // The same copy rules as the manager's own reflection copy: the two path
                        // fields are skipped when their value is an empty string, and every other
                        // same-named field is copied.
                        if(tempfd1.Name == "ResDownLoadPath" || tempfd1.Name == "ddGuideModelPath")
                        {
                            if(tempfd1.GetValue(SGGameManager).ToString() != string.Empty)
                            {
                                tempfd2.SetValue(this,tempfd1.GetValue(SGGameManager));
                            }
                        }
                        else
                        {
                            tempfd2.SetValue(this,tempfd1.GetValue(SGGameManager));
                        }
                    }
                }
            }

        }
    }

/// <summary>
/// TCP endpoint for a phone camera. Start listens on host:myProt and keeps one client under key 0
/// in clients. The accept callback runs off the main thread and only raises firstClientConnected;
/// Update finishes the handshake, drains the socket, splits frames into Msg objects and reacts.
/// Type 0 frames replace texture, and type 1 strings drive the protocol.
/// </summary>
public class ServerForCamera : MonoBehaviour
{
    private Socket serverSocket;
    private Socket serverRevSocket;
    /// <summary>
    /// Only key 0 is used. Accept adds it, and every close path removes it before accepting again.
    /// </summary>
    Dictionary<int, Socket> clients = new Dictionary<int, Socket>();
    /// <summary>
    /// The size of each Receive chunk, not a message limit.
    /// </summary>
    public int maxSize = 1024;
    public int myProt = 8885;//this is port  
    public string host = "0.0.0.0";
    private byte[] result;
    /// <summary>
    /// Bytes received but not yet parsed. tryGetMsg removes whole frames from the front.
    /// </summary>
    public List<byte> que = new List<byte>();

    private int nclientId = 0;

    public GameObject serverBroadcast;
    public GameObject targetPlane;
    public GameObject GameManager;

    public float ctime;
    public float sendingInterval;
    public RawImage rimg;
    public bool needShowShutterBtn;
    public bool realTimeSending = false;
    public InputField inputSendingInterval;

    private Texture2D newTexture;
    /// <summary>
    /// Starts as a 1x1 texture and is resized by each decoded image. SGGameManager18 reads it every
    /// frame.
    /// </summary>
    public Texture2D texture;

    private bool needSend= false,_init=false;
    public bool clientConnected = false;
    private bool firstClientConnected=false;
    private bool clientLost = false, getTexture = false;
    private int checkingTime = 0;
    /// <summary>
    /// Watchdog counter. Each texture resets it to -200 and it counts idle frames upward.
    /// </summary>
    private int time1 = -200;

    void Awake()
    {
        // Adding SvrBroadcast to an active object runs its OnEnable at once, so announcements
        // start here.
        serverBroadcast = new GameObject("broadcast");
        serverBroadcast.transform.parent = this.gameObject.transform;
        serverBroadcast.AddComponent<SGGameManager18.SvrBroadcast>();
        // GameObject.Find returns only an active object with this exact name.
        targetPlane = GameObject.Find("targetPlane");
    }

    void Start()
    {
        initServer();
        
    }
    
    // 初始化Socket
    public void initServer()
    {
        serverBroadcast.SetActive(true);
        texture = new Texture2D(1,1);
        result = new byte[maxSize];
        IPAddress ip = IPAddress.Parse (host);
        serverSocket = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        serverSocket.Bind(new IPEndPoint(ip,myProt));
        serverSocket.Listen(10); 
        // The callback runs on a thread-pool thread, which is why Accept only sets flags.
        serverSocket.BeginAccept (new AsyncCallback (Accept),serverSocket);
        Debug.Log (string.Format ("启动监听{0}成功", serverSocket.LocalEndPoint.ToString ()));
    }

    void Update()
    {
        // Completes the connection on the main thread by sending "ServerAccept" as a type 1
        // string.
        if(firstClientConnected)
        {
            firstClientConnected = false;
            sendAllClient(Encoding.Default.GetBytes("ServerAccept"), 1);
            clientConnected = true;
        }
        if (clientConnected)
        {
            checkingTime++;
            tryRecv ();
            // Parses every complete frame already buffered, leaving partial frames for later.
            while (true)
            {
                Msg msg = tryGetMsg ();

                if (msg == null)
                {
                    // While textures are expected, each frame without a pending message raises
                    // time1. Counting from -200 past 100 takes about 301 silent frames, roughly 5
                    // s at 60 fps, before the connection is closed.
                    if(getTexture && !clientLost)
                    {
                        time1 ++;
                        print("time1:   "+time1);
                        if(time1 >100)
                        {
                            print("disconnect!!!!   "+time1);
                            clientLost = true;
                            time1 = -200;
                        CloseSocket();
                        }
                    }
                    break;
                }
                if (msg.types == 0)   //textures    
                {
                    time1 = -200;
                        // LoadImage decodes PNG or JPEG bytes and resizes texture to the image.
                        texture.LoadImage(msg.data);
                }
                else if (msg.types == 1)   //String   
                {
                            // Both directions use Encoding.Default for commands, apart from the
                            // string overload of sendAllClient, which uses ASCII.
                            string tempStr = Encoding.Default.GetString(msg.data);
                            print(Encoding.Default.GetString(msg.data));
                            switch(tempStr)
                            {
                                case "ClientReady":
                                    // Handled only while broadcasting, so a repeated "ClientReady"
                                    // is ignored. The order is: stop announcing, reply
                                    // "ServerReady", request textures, then set the shutter
                                    // button.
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

                                // Key 0 is removed before ServerReAccept because Accept adds key 0
                                // again.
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
        if(_init)
        {
        }
    }

        public void SendTargetImg()
        {
            // targetPlane's main texture must be a readable Texture2D for EncodeToPNG. It is sent
            // as a type 0 frame.
            Texture2D tempTex = targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
            print(tempTex.format);
            sendAllClient(tempTex.EncodeToPNG (), 0);
        }

    public void GetTextureFromClient()
    {
        // Setting getTexture arms the watchdog in Update.
        getTexture = true;
        sendAllClient(Encoding.Default.GetBytes("get texture"), 1);
    }

    public void ShowShutterBtn(bool needShowShutterBtn)
    {
        if(needShowShutterBtn)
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
        // Clearing getTexture disarms the watchdog, so a quiet phone after scanning is not
        // dropped.
        getTexture = false;
        sendAllClient(Encoding.Default.GetBytes("scan over"), 1);
    }
    
    void OnGUI()
    {
    }
        
    void Accept(IAsyncResult iar)
    {
        Socket s = (Socket)iar.AsyncState;
        Socket client;
        // Closing the listener in OnDestroy completes the pending accept with
        // ObjectDisposedException, which ends the callback quietly.
        try { client = s.EndAccept(iar); } catch(ObjectDisposedException) { return; }
        if(client!=null)//添加连接客户端  
        {
            lock(clients)
            {
                // Dictionary.Add throws if key 0 is still present, so each close path clears it
                // before calling ServerReAccept.
                clients.Add(0, client);
            }
            UnityEngine.Debug.Log("a new client is come.");
            // Picked up by the next Update on the main thread.
            firstClientConnected = true;
            serverRevSocket = clients[0];           
        }
    }

    public void ServerReAccept()
    {
            // Posts a single accept, so at most one new client is taken per call.
            serverSocket.BeginAccept (new AsyncCallback (Accept),serverSocket);
    }

        public void CheckClienStillOn(string str)
        {
            sendAllClient(Encoding.Default.GetBytes(str), 1);
        }
    //接收消息
        void tryRecv()
        {
            // Drains everything available into que in maxSize chunks. Receive is called only when
            // Available is above 0, so it returns without waiting. Any exception marks the client
            // lost and closes it.
            while(serverRevSocket.Available>0)
            {
                try
                {
                    int count = serverRevSocket.Receive(result); 
                    for(int i=0;i<count;i++)//挨个存入字节池  
                    {
                        que.Add(result[i]);
                    }
                }
                catch(Exception e)
                {
                    Debug.LogException(e);
                    clientLost = true;
                    time1 = -200;
                    CloseSocket();
                    break;
                }
                
            }
        }
        public Msg tryGetMsg()//解包  
        {
            // Each frame is a 4-byte length, a 4-byte type and the body, read with BitConverter in
            // machine byte order, the same order sendMsg writes. For example, header len 5 and
            // type 1 followed by 5 body bytes needs 13 bytes in que; then those 13 are removed.
            if(que.Count>8)
            {
                byte[] sizeByte = que.GetRange(0, 4).ToArray();   //消息长度
                int len = BitConverter.ToInt32(sizeByte, 0);

                byte[] typeByte = que.GetRange(4, 4).ToArray();   //消息类型
                int types = BitConverter.ToInt32(typeByte, 0);

                // Lengths outside 0 to 16,777,216 bytes (16 MiB) close the client and drop the
                // buffer.
                if(len < 0 || len > 16 * 1024 * 1024)
                {
                    Debug.Log("invalid message length: " + len);
                    CloseSocket();
                    que.Clear();
                    return null;
                }

                if(que.Count>=(8+len))  
                {
                    Msg res = new Msg();
                    res.len = len;
                    res.types = types;
                    res.data = que.GetRange(8, len).ToArray();  //把字节池交给 Msg
                    que.RemoveRange(0, 8+len);  //存完之后再把字节池删掉
                    return res;
                }
                
            }
            return null;
        } 
        //发消息  
        public void sendAllClient(string msg, int bytesType) 
        {
            // Iterates over a copy, because a failed send can call CloseSocket and remove the
            // entry mid-loop.
            foreach(var s in new List<KeyValuePair<int, Socket>>(clients))
            {
                sendMsg(s.Key,Encoding.ASCII.GetBytes(msg), bytesType);
            }
        } 

        public void sendAllClient(byte[] msg, int bytesType) 
        {
            foreach(var s in new List<KeyValuePair<int, Socket>>(clients))
            {
                sendMsg(s.Key,msg, bytesType);
            }
        }  
        //发消息具体实现   
        void sendMsg(int cid,byte[] bs, int bytesType)
        {    
            // Sends length, type and body as three separate Send calls. On an exception the client
            // is closed only if the socket reports it is no longer connected; otherwise the error
            // is just logged.
            Socket myClientSocket = clients[cid];
            print("myClientSocket.Connected:  "+myClientSocket.Connected+" ,  Available: "+myClientSocket.Available);
            try
            {
                myClientSocket.Send(BitConverter.GetBytes(bs.Length)); //消息长度(4字节)  
                myClientSocket.Send(BitConverter.GetBytes(bytesType));          //消息类型(4字节)  
                myClientSocket.Send(bs);    //消息主体  
            }
            catch(Exception e)
            {
                Debug.LogException(e);
                if(!myClientSocket.Connected)
                {
                    clientLost = true;
                    CloseSocket();
                    time1 = -200;
                }
            }
        }
       // 移除客户端
       public void removeClient(int cid)
       {   
            lock(clients) 
            {
                clients.Remove(cid);
            }
        }

        public void CloseSocket()
        {
            print("CloseSocket!!!");
            // Returns early when no client was ever accepted.
            if(serverRevSocket == null)
            {
                return;
            }
            try
            {
                // A failed shutdown is logged and closing continues.
                serverRevSocket.Shutdown(SocketShutdown.Both);
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
            serverRevSocket.Close();
            // Clears the connection and reactivates the broadcaster, whose OnEnable restarts
            // announcements. It then posts a new accept and empties que, so the next client starts
            // on a frame boundary.
            clients.Remove(0);
            clientConnected = false;
            serverBroadcast.SetActive(true);
            ServerReAccept();
            if(que.Count!= 0)
            {
                que.Clear();
            }
        }

        void OnApplicationPause(bool pauseStatus)
        {
            // Pausing closes the client. On resume, a client accepted while paused that Update had
            // not yet handled is dropped, and accepting starts again.
            if(pauseStatus)
            {
                CloseSocket();
            }
            // 回来
            else
            {
                if(firstClientConnected)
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

        void OnDestroy()
        {    
            print("OnDestroy!!!!!!!!!!");
            // Closing the listener first ends any pending accept before the client socket is shut
            // down.
            serverSocket.Close();
            if(serverRevSocket != null)
            {
            try
            {    
            serverRevSocket.Shutdown(SocketShutdown.Both);
            } catch{}
            serverRevSocket.Close();
            }     
        }
}

    /// <summary>
    /// One parsed frame: len is the body length, types is 0 for an image or 1 for a string, and
    /// data is the body.
    /// </summary>
    public class Msg
    {
		public int len, types;
		public byte[] data;
		public Msg()
		{
            len = 0;
            types = 0;
			data = null;
		}
	}

public class SvrBroadcast : MonoBehaviour
{
    /// <summary>
    /// Static fields, so every instance shares one socket, endpoint and payload, and each OnEnable
    /// replaces them.
    /// </summary>
    private static Socket sock;
    private static IPEndPoint iep1;
    
    private static byte[] data;

    Thread thread1;
    Socket serverSocket;
    private bool startBroadcast;

    public string host = "0.0.0.0";
//异步广播消息
    void OnEnable()
    {
        sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);

        string myHost = Dns.GetHostName(); 
        IPAddress[] ips = Dns.GetHostAddresses(myHost); 
        string myIp = string.Empty;
        // Uses the first non-loopback IPv4 address of this host. If there is none, it returns
        // before any packet or thread, and nothing is announced.
        for (int i = 0; i < ips.Length; i++)
        {
            if(ips[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ips[i]))
            {
                print(ips[i].ToString());
                myIp = ips[i].ToString();
                break;
            }
        }
        if(myIp == string.Empty)
        {
            return;
        }

        string myDeviceName = SystemInfo.deviceModel;//设备名称

        // Fields in the payload are separated by '*'.
        data = Encoding.Default.
                GetBytes(myIp +"*DeviceName:*"+ myDeviceName);// <- segmentation is '*'

        // The Broadcast option must be on for SendTo to reach a broadcast address.
        sock.SetSocketOption(SocketOptionLevel.Socket,
                                SocketOptionName.Broadcast, 1);//option for enable broad cast

        // One packet goes out here, and the thread sends again straight away, so the first two
        // arrive back to back and then one follows every 2 s.
        sock.SendTo(data, iep1);
        startBroadcast = true;
        thread1 = new Thread(BroadcastMessage);
        thread1.Start();
    }
    private void BroadcastMessage()
    {    
        // Checked once per 2 s cycle, so a stop takes effect after the current sleep.
        while(startBroadcast)
        {
            sock.SendTo(data, iep1);
            Thread.Sleep(2000); 
            print("send!!!!!!");
        }
    }

    private void StopBroadcast()
    {
        // Invoked through SendMessage from ServerForCamera on "ClientReady". ServerForCamera
        // deactivates this object right after, which runs OnDisable.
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

    void OnDisable()
    {
        // Stops a still-running announcer thread and closes the shared socket when the object is
        // disabled.
        if(thread1!=null && thread1.IsAlive)
        {
            thread1.Abort();
            sock.Close();
            print("OnDisable!!!!!!");
        }
    }

}
}
