/*
 * Runs one camera-driven craft lesson in Unity. Frames come either from a local webcam, through an
 * OpenCV sample component on Quad, or from a phone that connects over TCP. Each frame is searched
 * for a blue blob, compared against a target mask, and a sustained match plays effects and starts
 * a catch game. Loader coroutines fill prefabs, textures and clips, then set loadingOver, which
 * gates FixedUpdate. Nested behaviours reach the shared state through the static Instance, and the
 * round is driven by GameControl and ScoreMananger through SendMessage. ServerForCamera exchanges
 * length, type and payload frames while SvrBroadcast advertises the device address over UDP.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using LitJson;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using OpenCVForUnity;
using OpenCVForUnitySample;
using DG.Tweening;
using UnityEngine.UI;

/// <summary>
/// Must sit on the same GameObject as a component whose runtime type name is GameObjMagSG. Start
/// copies that component's same-named public fields into this one, so most scene references arrive
/// through reflection rather than being assigned here.
/// </summary>
public class SGGameManager12 : MonoBehaviour {

    /// <summary>
    /// Assigned in Awake. modelControl, CandyControl and WitchControl read the model, Candy
    /// template, textures and audio through it, so only one manager should be live per scene.
    /// </summary>
    public static SGGameManager12 Instance;

    public OpenCVForUnitySample.WebCamTextureToMatSample quadQTMat;
    /// <summary>
    /// Holds the current frame. Each step it is overwritten from the phone texture or the webcam
    /// mat, then mirrored in place, and it is reused across frames rather than reallocated.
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

    public ServerForCamera camServer;
    public GameObject serverForCameraObj ;
    public GameObject broadCastObj;
    public bool openCamServer;

    public GameObject model;
    public GameObject Candy;
    public Texture2D[] textures;
    public GameObject Witch;
    public GameObject Background;

    public GameObject loadingImg;
    public GameObject cameraLostImg;
    public GameObject gameUI;

    public GameObject effect1;
    public GameObject effect2;
    public GameObject effect3;
    public GameObject effect4;

    /// <summary>
    /// Keyed by each clip's asset name as loaded, not by its path. Lookups such as "try", "yidong",
    /// "daojuchufa", "shibai" and "greatending" need a clip with exactly that name, and Add throws
    /// if two clips share a name.
    /// </summary>
    public Dictionary<string, AudioClip> audioDict;

    public Material faceMaterial;
    public Texture2D[] targetImgTexture;
    public Texture2D[] huaTexture;

    /// <summary>
    /// JSON whose "GAMESG" object maps keys such as "AB12" and "GAMEUI" to bundle URLs. It is read
    /// from PlayerPrefs when the reflection copy leaves it null.
    /// </summary>
    public JsonData aBURLJd;
    /// <summary>
    /// When true, both bundle loaders read from a file path under Application.dataPath instead of
    /// the URL in aBURLJd.
    /// </summary>
    public bool abLocalDownload;
    /// <summary>
    /// Chooses the loader: true loads from Resources, false loads from an asset bundle. The value
    /// normally comes from the reflection copy.
    /// </summary>
    public bool resourceDownload;
    private WWW resBundle;
    private UnityEngine.Object resources;
    private UnityEngine.Object modelPreb;
    /// <summary>
    /// Forced to 12 in Start. It builds the Resources paths such as "SGGame/12/Model/Model", the
    /// bundle key "AB12" and the local bundle name "sggame12ab".
    /// </summary>
    private int openedLessonNum;
    private int openedLevelNum;
    private Component gameObjectManagerComp;

    public AudioSource gameAS;

    public Sprite objSprite;
    public Material hua1Material;
    public Material hua2Material;

    /// <summary>
    /// PlayerPrefs keys. The camera-check value must be exactly the string "true" for the local
    /// webcam to be used.
    /// </summary>
    private string ABJdOfStrStr = "ABJdOfStr";
    private string openedLessonNumStr = "OpenedLessonNum";
    private string LeTVCameraCheckStr = "IsLetvCameraFound";
    private string isGameBackToLevelStr = "IsGameBackToLevel";

    private Texture2D texture;
    private Texture2D previewTexture;
    /// <summary>
    /// Allocated once, on the first frame at least 160 pixels wide. Its being non-null also marks
    /// that the preview textures and targetMat have been set up.
    /// </summary>
    private Color32[] colors;
    /// <summary>
    /// 160x90 single-channel 0/255 mask built by SetTargetRect from the alpha of
    /// targetImgTexture[2]. DetectColor uses it as the copy mask.
    /// </summary>
    private Mat targetMat;

    /// <summary>
    /// Set by ColorFoundedFunc. From then on FixedUpdate skips colour detection entirely.
    /// </summary>
    private bool foundedTagetColor;
    /// <summary>
    /// Set only at the end of a successful loader run. Until then FixedUpdate handles keys and
    /// nothing else.
    /// </summary>
    private bool loadingOver;
    /// <summary>
    /// One-shot guard so the game start block runs a single time.
    /// </summary>
    private bool setGameControl;

    /// <summary>
    /// Turned on by modelAnimationContorl when the model's animator enters the "yidong" state. It
    /// is not turned off anywhere in this class.
    /// </summary>
    private bool faceDetect;
    private CascadeClassifier cascade;
    private MatOfRect faces;
    private OpenCVForUnity.Rect[] faceRects;
    private float faceFoundTime;
    //------------------------------
    private AnimatorStateInfo modelAniState;
    /// <summary>
    /// Last seen fullPathHash for each animator. The polling methods act only when the hash
    /// changes, so each state entry is handled once rather than every step.
    /// </summary>
    private int modelAniStateIndex=1;
    private AnimatorStateInfo jdtAniState;
    private int jdtAniStateIndex=1;
    /// <summary>
    /// Hysteresis timer for the blue match. It grows by deltaTime per matching step up to just over
    /// 0.2, and falls twice as fast when a step does not match.
    /// </summary>
    private float foundedTime;


    void Awake() {
        // -1 is the value of SleepTimeout.NeverSleep, so the display stays on during long camera
        // sessions.
        Screen.sleepTimeout = -1;

        // Set in Awake rather than Start, so components that run their own Start later can rely on
        // it.
        Instance = this;
    }


    void Start(){
        // Loaders fill textures[0..5] and targetImgTexture[0] and [2]. WitchControl and
        // CandyControl index textures by these fixed slots.
        textures = new Texture2D[10];
        targetImgTexture = new Texture2D[10];
        huaTexture = new Texture2D[4];

        audioDict = new Dictionary<string, AudioClip>();

        openedLessonNum = 12 ;
        // Must run before the next line, because modelCamera, bgmAS and the other references are
        // filled by the reflection copy this call performs. It also starts the loader coroutines.
        GetGameObjectFromManager();
        gameAS = modelCamera.GetComponent<AudioSource>();

        rgbMat = new Mat ();
        // The same two-part test appears in FixedUpdate to pick the frame source, so both must
        // change together. Without a device or the "true" flag, the phone server is started
        // instead of the webcam component.
        if(WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(LeTVCameraCheckStr)!="true" ){
            initServerCamera();
            print("camera not found !!!");
        }else{
            quadQTMat = Quad.AddComponent<WebCamTextureToMatSample>();
            print("camera found !!!");
        }
        // Resets the target overlay to unmirrored. It is flipped to (-1, 1) later, when the phone
        // texture is first attached to Quad.
        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1f, 1f);;

    }

    /// <summary>
    /// Runs every physics step in this order: key handling, the loading gate, a one-time game
    /// start, frame acquisition and mirroring, blue detection until a match is confirmed, then
    /// model animation polling. The early return for a missing camera also skips that polling.
    /// </summary>
    void FixedUpdate(){
        InputDetect ();
        // Model, targetPlane texture and audioDict may not exist yet, so everything after this
        // depends on the loader having finished.
        if(!loadingOver)
            return ;
        // The trigger is the model entering "yidong". From then on it plays the "try" clip, loops
        // the background music and attaches the game behaviours exactly once.
        if(!setGameControl && faceDetect){
            setGameControl = true ;
            gameAS.clip = audioDict["try"];
            gameAS.Play();
            bgmAS.loop = true;
            bgmAS.Play();
            AddComponentToModel();
        }
        // The phone server's texture exists from initServer onward as a 1x1 placeholder, so this
        // passes as soon as the server is running. Real image size is checked further down.
        if( ( quadQTMat != null && quadQTMat.rgbaMat != null ) || ( camServer != null && camServer.texture != null )){
            if(camServer != null && camServer.clientConnected ){
                // The phone image is converted to a fresh 4-channel Mat each step, copied into
                // rgbMat, then released so native memory does not accumulate per frame.
                Mat frame = new Mat (camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
                Utils.texture2DToMat (camServer.texture, frame);
                frame.copyTo(rgbMat);
                frame.release();
                // Runs on the first phone frame after the camera-lost screen. It hides the notice
                // and sets the orthographic size to 180. If Quad has no texture yet, it binds the
                // live phone texture and mirrors both Quad and targetPlane with an x scale of -1.
                if(cameraLostImg.activeSelf){
                    cameraLostImg.SetActive(false);
                    mainCamera.GetComponent<Camera>().orthographicSize = 180;
                    if(Quad.GetComponent<MeshRenderer>().material.mainTexture == null){
                        Quad.GetComponent<MeshRenderer>().material.mainTexture = camServer.texture;
                        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1f, 1f);
                        Quad.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1f, 1f);
                    }
                }
            }else if(WebCamTexture.devices.Length != 0 && PlayerPrefs.GetString(LeTVCameraCheckStr)=="true" ){
                // Webcam path: copies the OpenCV sample's latest RGBA mat into rgbMat.
                quadQTMat.rgbaMat.copyTo(rgbMat);
            }else{
                // No phone client and no usable webcam: the lost-camera notice is shown and the
                // step ends before detection and animation polling.
                if(!cameraLostImg.activeSelf){
                    cameraLostImg.SetActive(true);
                }
                return ;
            }
            // Flip code 1 mirrors around the vertical axis, in place, so the frame reads like a
            // mirror for the player.
            Core.flip(rgbMat,rgbMat,1);

                if(colors == null){
                    // The phone texture starts at 1x1 and only grows when LoadImage decodes a real
                    // picture. Frames narrower than 160 are skipped, so buffers are never sized to
                    // the placeholder.
                    if(rgbMat.width()<160){
                        return ;
                    }
                    colors = new Color32[rgbMat.width() * rgbMat.height()];
                    texture = new Texture2D (rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);
                    previewTexture = new Texture2D (rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);
                        mcamPlane.GetComponent<Renderer> ().material.mainTexture = texture;
                        previewPlane.GetComponent<Renderer> ().material.mainTexture = previewTexture;
                        print(Quad.transform.lossyScale);
                        // Sizes the target overlay from Quad's local scale divided by ten. For
                        // example, a Quad scaled (1280, 720) gives targetPlane (128, 1, 72).
                        targetPlane.transform.localScale = new Vector3(Quad.transform.localScale.x/10,1,Quad.transform.localScale.y/10 );
                        // Built only now, once a real frame exists. It needs targetImgTexture[2],
                        // which the loader set before loadingOver.
                        SetTargetRect();
                }
                if(!foundedTagetColor){
                    // Frames with a width/height ratio between 1.3 and 1.4, such as 4:3, are
                    // cropped to a centred band with the 160:90 shape. For 640x480 the band height
                    // is 0.5625*640 = 360, the padding is (480-360)/2 = 60 and the rect is (0, 60,
                    // 640, 360). Other ratios are resized whole, so the mask and frame stay
                    // aligned only through the same rule in SetTargetRect.
                    float temp_width_height_bi = ((float)rgbMat.width()/(float)rgbMat.height());
                    Mat downsizeMat;
                    if(temp_width_height_bi <= 1.4  && temp_width_height_bi >= 1.3)
                    {
                        int vertical_padding = (int)(rgbMat.height() - 0.5625f * rgbMat.width()) / 2;
                        OpenCVForUnity.Rect blackframe = new OpenCVForUnity.Rect(0, vertical_padding, rgbMat.width(),(int)( 0.5625f * rgbMat.width()));
                        // downsizeMat starts as a view into rgbMat. Resizing it to 160x90 gives it
                        // its own buffer because the size differs, so rgbMat keeps the full frame.
                        downsizeMat = new Mat(rgbMat,blackframe);
                        Imgproc.resize(downsizeMat,downsizeMat,new Size(160,90));
                    }else{
                        downsizeMat = new Mat();
                        Imgproc.resize(rgbMat,downsizeMat,new Size(160,90));
                    }
                    double contourMaxArea;
                    if(DetectColor(downsizeMat,"blue",out contourMaxArea)){
                    //更新界面ui 现实检查到目标颜色

                        if(foundedTime <= 0.2f){
                            foundedTime += Time.deltaTime;
                        }
                        if(foundedTime > 0.2f){
                            jdtModel.GetComponent<Animator>().SetBool("found",true);
                            if(!jdtModel.GetComponent<AudioSource>().isPlaying){
                                jdtModel.GetComponent<AudioSource>().Play();
                            }
                        }
                    }else{
                        // Misses subtract 2*deltaTime. From 0.22 it takes six missed steps at 0.02
                        // s to reach zero, which clears "found" and stops the sound, so brief
                        // dropouts do not reset progress.
                        foundedTime -= (Time.deltaTime * 2f);
                        if(foundedTime <= 0f){
                            foundedTime = 0f;
                            jdtModel.GetComponent<Animator>().SetBool("found",false);
                            if(jdtModel.GetComponent<AudioSource>().isPlaying){
                                jdtModel.GetComponent<AudioSource>().Stop();
                            }
                        }
                    }
                    // Polls jdtModel's animator. When it enters "over", ColorFoundedFunc runs,
                    // sets foundedTagetColor and ends this detection branch for good.
                    jdtModelAnimationContorl();
                }else if(faceDetect){
                }
        }

        // Polls the model animator. This is what turns faceDetect on and so starts the game block
        // above.
        modelAnimationContorl();

    }
    /// <summary>
    /// Shows the phone-connection notice under cameraLostImg, building it if the named child is
    /// absent, then creates the ServerForCamera object. Building the notice needs at least one
    /// Text, active or not, under cameraLostImg to borrow its font.
    /// </summary>
    private void initServerCamera(){

        if(cameraLostImg.transform.Find("noticeText_tongping")!= null){
            cameraLostImg.transform.Find("noticeText_tongping").gameObject.SetActive(true);
        }else{
            GameObject noticeTextObj = new GameObject("noticeText");
            Text noticeText = noticeTextObj.AddComponent<Text>();
            noticeText.font = cameraLostImg.GetComponentsInChildren<Text>(true)[0].font ;
            noticeText.fontSize = 15;
            // The notice asks the user to leave the TV on this screen and enable sync on the phone
            // app to use the phone's camera.
            noticeText.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
            noticeText.transform.parent = cameraLostImg.transform;
            // Placed relative to cameraLostImg after parenting. localScale is reset because
            // reparenting keeps the world scale.
            noticeTextObj.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-60f, -140f, 0f);
            noticeTextObj.GetComponent<RectTransform>().sizeDelta = new Vector2(317f, 75f);
            noticeTextObj.transform.localScale = new Vector3(1f, 1f, 1f);
        }
        // ServerForCamera's Awake creates the UDP broadcaster, and its Start opens the TCP
        // listener on the configured port.
        serverForCameraObj = new GameObject("ServerForCamera");
        camServer = serverForCameraObj.AddComponent<ServerForCamera>();
    }

    /// <summary>
    /// Escape does nothing during loading or on the win screen. On the camera-lost screen it leaves
    /// the scene; otherwise it toggles the quit dialog. The confirm keys click whichever UI element
    /// is selected.
    /// </summary>
    private void InputDetect(){
        if (Input.GetKeyUp(KeyCode.Escape)){
            // The || order matters: while loadingImg is active, gameUI, which may still be
            // loading, is not dereferenced.
            if(loadingImg.activeSelf || gameUI.transform.Find("winImg").gameObject.activeSelf ){
                return ;
            }
            if (cameraLostImg.activeSelf){
                quitBtnEneter();
                return ;
            }
            if (quitImg.activeSelf == true)
            {
                quitImg.SetActive(false);
                return;
            }
            quitImg.SetActive(true);
            //按取消按钮的时候先将他置为activeSelf  === false; 然后再执行按其他按钮时或报错（ EventSystem: Attempting to select SelectableEmpty when the EventSystem is inactive. ）。
            EventSystem.current.SetSelectedGameObject(cancelBtn);
        }
        // Releasing key code 10, A or L invokes the onClick of the selected object. That object
        // must carry a Button, because GetComponent is dereferenced directly.
        KeyCode intentionKey = (KeyCode)10;
        KeyCode aKey = KeyCode.A ;
        if (Input.GetKeyUp(intentionKey) || Input.GetKeyUp(aKey) || Input.GetKeyUp(KeyCode.L)){
            if(EventSystem.current.currentSelectedGameObject != null ){
                EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
            }
        }
    }

    /// <summary>
    /// Derives targetMat from targetImgTexture[2]: it splits RGBA, keeps channel 3 (alpha) and
    /// binarises it. It then applies the same 4:3 crop rule as FixedUpdate and shrinks the result
    /// to 160x90, so the mask lines up pixel for pixel with each downsized frame.
    /// </summary>
    public void SetTargetRect(){
        Mat imgMat = new Mat (targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
        Utils.texture2DToMat (targetImgTexture[2],imgMat);
        List<Mat> matList = new List<Mat> ();
        Core.split (imgMat,matList);
        targetMat = matList[3];
        // Alpha 9..255 becomes 255 and 0..8 becomes 0, so near-transparent edge pixels fall
        // outside the mask.
        Imgproc.threshold(targetMat,targetMat,8,255,Imgproc.THRESH_BINARY);

        float temp_width_height_bi = ((float)targetMat.width()/(float)targetMat.height());
        Mat downsizeMat;
        if(temp_width_height_bi <= 1.4  && temp_width_height_bi >= 1.3)
        {
            int vertical_padding = (int)(targetMat.height() - 0.5625f * targetMat.width()) / 2;
            OpenCVForUnity.Rect blackframe = new OpenCVForUnity.Rect(0, vertical_padding, targetMat.width(), (int)(0.5625f * targetMat.width()));
            // Same arithmetic as the frame crop. For a 640x480 source the band is rows 60 to 420.
            print(vertical_padding+"  , "+(16f/9f)+"  ,  "+ targetMat.width() +" , "+  targetMat.height()+"  ,  "+blackframe);
            downsizeMat = new Mat(targetMat,blackframe);
        }else{
            // Non-4:3 templates are used whole. The resize below then stretches them to 160x90.
            downsizeMat = targetMat;
        }
        targetMat = downsizeMat;
        Imgproc.resize(targetMat,targetMat,new Size(160,90));
        
    }

    /// <summary>
    /// Returns true only when the colour mask has at least one blob and none of the largest blob's
    /// filled pixels lie where targetMat is non-zero. contourMaxArea always receives the largest
    /// blob's area, or 0 when there is none. srcMat must be the 160x90 frame so the intermediate
    /// canvases match targetMat's size.
    /// </summary>
    public bool DetectColor(Mat srcMat , string trackColor , out double contourMaxArea   ){
        // targetExistFunc 检测到目标颜色
        bool targetExistFunc = false;
        double maxArea = 0f;
        double targetArea = 0f ;
        // 8-bit mask with 255 where the pixel falls in the blue HSV range, after morphological
        // cleanup.
        Mat recTImg = ColorTrack(srcMat, trackColor);

        List<MatOfPoint> contours1 = new List<MatOfPoint>();
        int index1;
        FindMaxContours(recTImg,contours1,out index1,out maxArea);
        if(contours1.Count > 0 ){

            // All zeros, so only its final size matters. After the resize it is 90 rows by 160
            // columns with four channels, the same size as targetMat.
            Mat showTempTargetImg = new Mat(new Size(480,640),CvType.CV_8UC4,new Scalar(0,0,0,0));
            Imgproc.resize(showTempTargetImg,showTempTargetImg,new Size(160,90));
            // Thickness -1 fills the interior of the largest contour instead of drawing its
            // outline.
            Imgproc.drawContours (showTempTargetImg, contours1,index1, new Scalar(0,255,255,255), -1);
            // Any filled pixel becomes non-zero grey, and threshold 0 maps every non-zero value to
            // 255, giving a clean binary blob image.
            Imgproc.cvtColor(showTempTargetImg,showTempTargetImg,Imgproc.COLOR_RGB2GRAY);
            Imgproc.threshold(showTempTargetImg,showTempTargetImg,0,255,Imgproc.THRESH_BINARY);

            Mat j = new Mat();
            // Copies blob pixels only where targetMat is non-zero. A newly allocated destination
            // is zero-filled first, so everything outside the mask stays black.
            showTempTargetImg.copyTo(j,targetMat);
            List<MatOfPoint> contours2 = new List<MatOfPoint>();
            int index2;
            FindMaxContours(j,contours2,out index2,out targetArea);
            // No contour in the masked image means the blob and the target mask share no pixels.
            if(contours2.Count <= 0){
                //识别到目标颜色，并输出结果
                targetExistFunc = true;
            }
        }

        contourMaxArea = maxArea;
        return targetExistFunc;
    }
        
        /// <summary>
        /// Resizes to setResize, converts BGR to HSV and keeps pixels between the two HSV bounds.
        /// Morphology then runs: a 7x7 close fills pinholes, a 6x6 erode removes specks, a 14x14
        /// dilate regrows blobs wider than the erosion took, and a final 7x7 close smooths edges.
        /// </summary>
        public Mat ColorTrack (Mat srcMat, Size setResize , Scalar minScalar ,Scalar maxScalar)
        {
            Mat resize_image = new Mat ();
            Mat hsv_image = new Mat();
            Mat hsv_image2 = new Mat();
            Mat hsv_image3 = new Mat();
            Imgproc.resize (srcMat, resize_image, setResize);
            Imgproc.cvtColor (resize_image, hsv_image3, Imgproc.COLOR_BGR2HSV);
            Core.inRange (hsv_image3, minScalar, maxScalar, hsv_image);

           //形态学--start--
            Mat Kernel1= new Mat();
            Mat Kernel2= new Mat();
            Mat Kernel3= new Mat();
            Kernel1 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (7, 7));
            Kernel2 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (14, 14));
            Kernel3 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (6, 6));
            Imgproc.morphologyEx (hsv_image, hsv_image, Imgproc.MORPH_CLOSE, Kernel1);
            Imgproc.erode (hsv_image, hsv_image, Kernel3);
            Imgproc.dilate (hsv_image, hsv_image, Kernel2);
            Imgproc.morphologyEx (hsv_image, hsv_image, Imgproc.MORPH_CLOSE, Kernel1);
            return hsv_image;
        }

        /// <summary>
        /// Picks a colour conversion and HSV range by name. "blue", "yellow" and any unknown name
        /// use RGB2HSV, while "orange" and "red" use BGR2HSV. Unknown names get blue's range. The
        /// result is an 8-bit 0/255 mask the same size as srcMat, cleaned with the same morphology
        /// sequence as the other overload but with a 7x7 erode.
        /// </summary>
        public Mat ColorTrack (Mat srcMat , string trackColor)
        {
            Mat resize_image1 = new Mat ();
            Mat resize_image2 = new Mat ();
            Mat hsv_image = new Mat ();
            Mat image = srcMat;

            if(trackColor == "blue"){
                            Imgproc.cvtColor (image, resize_image2, Imgproc.COLOR_RGB2HSV);
                Core.inRange (resize_image2, new Scalar (100, 72, 165), new Scalar (122, 255, 255), hsv_image);
            }else if(trackColor == "orange"){
                            Imgproc.cvtColor (image, resize_image2, Imgproc.COLOR_BGR2HSV);
                Core.inRange (resize_image2, new Scalar (49, 115, 164), new Scalar (117, 255, 255), hsv_image);
            }else if(trackColor == "yellow"){
                            Imgproc.cvtColor (image, resize_image2, Imgproc.COLOR_RGB2HSV);
                Core.inRange (resize_image2, new Scalar (20, 55.78f, 239), new Scalar (60, 171.89f, 255), hsv_image);
            }else if(trackColor == "red"){
                            Imgproc.cvtColor (image, resize_image2, Imgproc.COLOR_BGR2HSV);
                Core.inRange (resize_image2, new Scalar (115, 98, 0), new Scalar (141, 255, 255), hsv_image);
            }else{
                            Imgproc.cvtColor (image, resize_image2, Imgproc.COLOR_RGB2HSV);
                Core.inRange (resize_image2, new Scalar (100, 72, 165), new Scalar (122, 255, 255), hsv_image);
            }

            //形态学--start--
            Mat Kernel1= new Mat();
            Mat Kernel2= new Mat();
            Mat Kernel3= new Mat();
            Kernel1 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (7, 7));
            Kernel2 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (14, 14));
            Kernel3 = Imgproc.getStructuringElement (Imgproc.MORPH_RECT, new Size (7, 7));
            Imgproc.morphologyEx (hsv_image, hsv_image, Imgproc.MORPH_CLOSE, Kernel1);
            Imgproc.erode (hsv_image, hsv_image, Kernel3);
            Imgproc.dilate (hsv_image, hsv_image, Kernel2);
            Imgproc.morphologyEx (hsv_image, hsv_image, Imgproc.MORPH_CLOSE, Kernel1);
            return hsv_image;
        }

        /// <summary>
        /// Finds outer contours only and reports the index and area of the largest. The work is
        /// done on a copy, so the caller's mask is left as it was. With no contours, maxIndex and
        /// maxArea are both 0, so callers must check contours.Count before using the index.
        /// </summary>
        public void FindMaxContours (Mat src, List<MatOfPoint> contours, out int maxIndex , out double maxArea)
        {
            double sumArea = 0;
            double maxContourArea = 0;
            Mat hie = new Mat ();
            Mat src1 = new Mat ();     
            src.copyTo(src1);
            int index = 0;
            Imgproc.findContours (src1, contours, hie, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);
            if (contours.Count > 0)
            {

                            float[] radius = new float[1];
                            Point center = new Point ();
                List<MatOfPoint2f> contoursPoly1 = new List<MatOfPoint2f> ();
                for (int i = 0; i < contours.Count; i++)
                {
                    MatOfPoint2f NewMatOfPoint2f = new MatOfPoint2f (contours[i].toArray ());
                    contoursPoly1.Add (NewMatOfPoint2f);
                    // Holds this contour's own area. Strict greater-than means the first of
                    // several equal areas wins.
                    sumArea = OpenCVForUnity.Imgproc.contourArea (contours[i]);
                    if (sumArea > maxContourArea)
                    {
                        maxContourArea = sumArea;
                        index = i;
                    }

                }

            }
            maxArea  = maxContourArea;
            maxIndex = index ;
        }

        public void PlayModelAnimation(){

        }
        //-----------------------
        public void ColorFoundedFunc(){
            if(camServer != null){
                camServer.ScanOver();
            }
            foundedTagetColor = true;
            targetPlane.SetActive(false);
            StartCoroutine(WaitForSetActive(effect1,true,0f));
            StartCoroutine(WaitForSetActive(effect2,true,3.8f));
            StartCoroutine(WaitForSetActive(effect4,true,7.2f));
            StartCoroutine(WaitForSetActive(effect2,false,18f));
            StartCoroutine(WaitForSetActive(effect4,false,17f));
            StartCoroutine(WaitForSetActive(modelCamera,true,0f));
            StartCoroutine(WaitForSetActive(model,true,1f));
            print("ColorFoundedFunc !!!!!!!!!");
        }
        /// <summary>
        /// Plays the given source after a delay measured in scaled game time.
        /// </summary>
        private IEnumerator WaitForPlayAS(AudioSource audioSource , float second){
            yield return new WaitForSeconds(second);
            audioSource.Play();
        }
        /// <summary>
        /// Sets active state after a delay. Several can be queued for the same object, and the last
        /// to finish decides its final state.
        /// </summary>
        private IEnumerator WaitForSetActive(GameObject go , bool act ,float second){
            yield return new WaitForSeconds(second);
            go.SetActive(act);
        }
        //-----------------
        public void modelAnimationContorl () {
            modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

            if( modelAniStateIndex == modelAniState.fullPathHash){
                return ;
            }
            if(modelAniState.IsName("yidong") ){
                faceDetect = true;
            }

            modelAniStateIndex = modelAniState.fullPathHash;
        }
        /// <summary>
        /// Same change-detection pattern on jdtModel. Each entry into "over" calls
        /// ColorFoundedFunc, but after the first call FixedUpdate stops polling this animator.
        /// </summary>
        public void jdtModelAnimationContorl () {
            jdtAniState = jdtModel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
            if( jdtAniStateIndex == jdtAniState.fullPathHash){
                return ;
            }
            if(jdtAniState.IsName("over") ){
                ColorFoundedFunc();
            }


            jdtAniStateIndex = jdtAniState.fullPathHash;
        }
    //----------------
    //audio-----------
        public void GameAudioPlay(string AudioName , bool justPlay ){
            if(gameAS.isPlaying){
                if(justPlay){
                    gameAS.Stop();
                    gameAS.clip = audioDict[AudioName];
                    gameAS.Play();
                }
            }else{
                gameAS.clip = audioDict[AudioName];
                gameAS.Play();
            }
        }
    //----------------

    public void SetBtnFunc(){
        quitBtn.GetComponent<Button>().onClick.AddListener(quitBtnEneter);
        cancelBtn.GetComponent<Button>().onClick.AddListener(cancelBtnEneter);
    }

    /// <summary>
    /// Also reached by name through SendMessage from ScoreMananger's quit button, so renaming it
    /// breaks that path.
    /// </summary>
    public void quitBtnEneter(){
        StartCoroutine(UnloadResources());
    }

    public void againBtnEneter () {
        print("play again !!!!!");
    }

    public void backBtnEneter(){
        quitImg.SetActive(true);
    }

    public void cancelBtnEneter(){
        quitImg.SetActive(false);

    }

    /// <summary>
    /// Unloads the model bundle if it is still loaded, keeping instantiated objects (false). It
    /// then drops the cached asset reference and frees unreferenced assets, yielding a frame
    /// between steps. Finally it records "false" under the back-to-level key and loads the
    /// "LevelSG" scene.
    /// </summary>
    IEnumerator UnloadResources () {
        if (resBundle != null && resBundle.assetBundle != null) {
            resBundle.assetBundle.Unload(false);
            yield return null;
        } 
        resources = null;
        Resources.UnloadUnusedAssets ();
        yield return null;

        PlayerPrefs.SetString (isGameBackToLevelStr,"false");
        SceneManager.LoadScene("LevelSG");
    }

    /// <summary>
    /// Takes the last component whose type name is exactly "GameObjMagSG" and copies each of its
    /// public fields into this class's public field of the same name. Such a component must exist
    /// and matching fields must have assignable types, or SetValue throws. ResDownLoadPath and
    /// ddGuideModelPath are copied only when their string form is non-empty. It then starts one
    /// model loader and, alongside it, the UI loader.
    /// </summary>
    private void GetGameObjectFromManager(){
        foreach (Component compTemp in GetComponents<Component>())
        {
            if(compTemp.GetType().Name== "GameObjMagSG"){
                gameObjectManagerComp = compTemp;
            }
        }
        // GetFields() returns public fields only, so private state such as openedLessonNum is
        // never overwritten by the copy.
        FieldInfo[] fieldInfos = gameObjectManagerComp.GetType().GetFields () ;
        FieldInfo[] fieldInfos2 = (this.GetType()).GetFields () ;
        foreach(FieldInfo field1 in fieldInfos){
            foreach(FieldInfo field2 in fieldInfos2){
                if(field1.Name == field2.Name ){
                    if(field1.Name == "ResDownLoadPath" || field1.Name == "ddGuideModelPath" ){
                        if(field1.GetValue(gameObjectManagerComp).ToString() != String.Empty){
                            field2.SetValue(this,field1.GetValue(gameObjectManagerComp));
                        }
                    }else{
                            field2.SetValue(this,field1.GetValue(gameObjectManagerComp));
                    }
                }
            }
        }
        // The model loader starts first and runs synchronously up to its first yield, so in bundle
        // mode aBURLJd is filled before LoadingGameUIPrefab, which waits a frame, reads it.
        if(!resourceDownload)
            StartCoroutine(LoadingModelFromAssetBundle());
        else
            StartCoroutine(LoadingModelFromResource());

        StartCoroutine(LoadingGameUIPrefab());
    }


    /// <summary>
    /// Loads the game UI prefab either from a bundle (URL at GAMESG.GAMEUI or a local file) or from
    /// Resources. It instantiates it inactive under quitImg's parent. On a bundle error it waits
    /// for the model bundle request to finish and then leaves the scene.
    /// </summary>
    IEnumerator LoadingGameUIPrefab () {
        yield return null;
        if(!resourceDownload){
                string ResDownLoadPath = aBURLJd["GAMESG"]["GAMEUI"].ToString();
                if(abLocalDownload){
                    ResDownLoadPath = "file://"+Application.dataPath+"/ABs/AndroidBundle/sggameui";
                }
                // Version 1 is fixed, so a cached copy of the bundle is reused rather than
                // downloaded again.
                WWW gameuiBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
                yield return gameuiBundle;
                if (gameuiBundle.error != null) {
                    Debug.Log ("gameuiBundle 加载 出错  !!!!!");
                    while (!resBundle.isDone) yield return null;
                    quitBtnEneter ();
                    yield break;
                }
                AssetBundleRequest modelPrebReq = gameuiBundle.assetBundle.LoadAssetAsync ("gameUI", typeof(GameObject));
                yield return modelPrebReq;
                UnityEngine.Object modelPreb = modelPrebReq.asset;
                gameUI = Instantiate (modelPreb) as GameObject;
                // Kept inactive so ScoreMananger, added later by GameControl, does not run its
                // Awake and start the round timer until the game actually begins.
                gameUI.SetActive(false);
                yield return null;
                modelPreb = null;
                // Setting transform.parent keeps the world transform, so local position and scale
                // are reset to sit exactly in the parent.
                gameUI.transform.parent = quitImg.transform.parent;
                gameUI.transform.localPosition = new Vector3(0f, 0f, 0f);
                gameUI.transform.localScale = new Vector3(1f, 1f, 1f);
                // false keeps the instantiated gameUI and its assets alive while freeing the
                // bundle itself.
                gameuiBundle.assetBundle.Unload(false);
        }else{
            modelPreb = Resources.Load ("SGGame/GameUI/gameUI", typeof (GameObject));
            gameUI = Instantiate (modelPreb) as GameObject;
            gameUI.SetActive(false);
            yield return null;
            modelPreb = null;
            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0f, 0f, 0f);
            gameUI.transform.localScale = new Vector3(1f, 1f, 1f);
        }
    }

    /// <summary>
    /// Loads every lesson asset from Resources under "SGGame/12/". The model, Witch, Background and
    /// Candy go under modelCamera, with all but the model inactive. Textures go into fixed slots
    /// and clips into audioDict. Each listed asset must exist, because the results are instantiated
    /// or dereferenced without checks. The yields spread the loads across frames.
    /// </summary>
    IEnumerator LoadingModelFromResource ()
    { 
        modelPreb = Resources.Load ("SGGame/" + openedLessonNum + "/Model/Model", typeof (GameObject));
        model = Instantiate (modelPreb) as GameObject;
        yield return null;
        modelPreb = null;
        model.transform.parent = modelCamera.transform;
        // Places the model in front of modelCamera and turned 180 degrees. modelControl's x limits
        // of ±0.26 are measured in this same local space.
        model.transform.localPosition = new Vector3(0f, -0.09f, 0.81f);
        model.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
        model.transform.localScale = new Vector3(1f, 1f, 1f);

        modelPreb = Resources.Load ("SGGame/" + openedLessonNum + "/Model/Witch", typeof (GameObject));
        Witch = Instantiate (modelPreb) as GameObject;
        Witch.SetActive(false);
        yield return null;
        modelPreb = null;
        Witch.transform.parent = modelCamera.transform;
        Witch.transform.localPosition = new Vector3(-0.25f, 0.108f, 0.8f);
        Witch.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
        // Witch starts at the left spawn slot (-0.25). WitchControl later moves it among five x
        // positions at this same height and depth.
        Witch.transform.localScale = new Vector3(.5f, .5f, .5f);

        modelPreb = Resources.Load ("SGGame/" + openedLessonNum + "/Model/BackGround", typeof (GameObject));
        Background = Instantiate (modelPreb) as GameObject;
        Background.SetActive(false);
        yield return null;
        modelPreb = null;
        Background.transform.parent = modelCamera.transform;
        Background.transform.localPosition = new Vector3(0f, 0f, 15.5f);
        Background.transform.localEulerAngles = new Vector3(90f, 180f, 0f);
        Background.transform.localScale = new Vector3(1.6f,1,.9f);

        modelPreb = Resources.Load ("SGGame/" + openedLessonNum + "/Model/Candy", typeof (GameObject));
        // Stays inactive as a template. WitchControl clones it for every drop, so it is never
        // shown itself.
        Candy = Instantiate (modelPreb) as GameObject;
        Candy.SetActive(false);
        yield return null;
        modelPreb = null;

        // textures[0..4] are the catchable candy faces and textures[5] is "shi". WitchControl
        // assigns by these slot numbers, and CandyControl compares texture names against them.
        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/nglz_tang1", typeof (Texture2D));
        yield return null;
        textures[0] = resources as Texture2D;
        resources = null;
        yield return null;

        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/nglz_tang2", typeof (Texture2D));
        yield return null;
        textures[1] = resources as Texture2D;
        resources = null;
        yield return null;

        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/nglz_tang3", typeof (Texture2D));
        yield return null;
        textures[2] = resources as Texture2D;
        resources = null;
        yield return null;

        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/nglz_tang4", typeof (Texture2D));
        yield return null;
        Debug.Log(resources);
        textures[3] = resources as Texture2D;
        resources = null;
        yield return null;

        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/nglz_tang5", typeof (Texture2D));
        yield return null;
        textures[4] = resources as Texture2D;
        resources = null;
        yield return null;

        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/shi", typeof (Texture2D));
        yield return null;
        textures[5] = resources as Texture2D;
        resources = null;
        yield return null;

        //------------
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/t1", typeof (Texture2D));
        yield return null;
        targetImgTexture[0] = resources as Texture2D;
        print(targetImgTexture[0]+"----------------------");
        resources = null;
        yield return null;

        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/objImg", typeof (Sprite));
        yield return null;
        objSprite = resources as Sprite;
        resources = null;
        yield return null;

        // Source of the detection mask built in SetTargetRect, while t1 in slot 0 is what
        // targetPlane displays.
        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/t3", typeof (Texture2D));
        yield return null;
        targetImgTexture[2] = resources as Texture2D;
        resources = null;
        yield return null;

        //Audio 
        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/zhichulai", typeof (AudioClip));
        yield return null;
        AudioClip audio1 = resources as AudioClip;
        resources = null;
        yield return null;
        // The key is the clip's own name. A renamed asset would break lookups such as "try" even
        // though the load path still works.
        audioDict.Add(audio1.name, audio1);
        //-----
        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/daojuchufa", typeof (AudioClip));
        yield return null;
        AudioClip audiodaoju1 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audiodaoju1.name, audiodaoju1);
        //-----
        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/greatending", typeof (AudioClip));
        yield return null;
        AudioClip audio3 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio3.name, audio3);
        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/yidong", typeof (AudioClip));
        yield return null;
        AudioClip audio5 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio5.name, audio5);
        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/bgm", typeof (AudioClip));
        yield return null;
        AudioClip audio6 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio6.name, audio6);
        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/try", typeof (AudioClip));
        yield return null;
        AudioClip audio7 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio7.name, audio7);
        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Audio/shibai", typeof (AudioClip));
        yield return null;
        AudioClip audio8 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio8.name, audio8);

        // Background music and the initial game clip are bound here. FixedUpdate switches gameAS
        // to "try" when play starts.
        bgmAS.clip = audioDict[audio6.name];
        gameAS.clip = audioDict[audio1.name];

        SetBtnFunc();
        // Set only after audioDict is complete, because FixedUpdate reads audioDict["try"] as soon
        // as the game starts.
        loadingOver = true;
        // The phone requests this texture through SendTargetImg, so it is also what the phone
        // shows as the target.
        targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];

        loadingImg.SetActive(false);
    }




    /// <summary>
    /// Same asset set as the Resources loader but from one bundle: the URL comes from GAMESG.AB12,
    /// or a local file when abLocalDownload is set. On a download error the buttons are wired and
    /// loading is hidden, but loadingOver stays false, so only key handling runs.
    /// </summary>
    IEnumerator LoadingModelFromAssetBundle () { 
            if (aBURLJd == null)
            {
                // The JSON is cached in PlayerPrefs under "ABJdOfStr" and parsed only when the
                // reflection copy supplied none.
                aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString (ABJdOfStrStr));
            }
            print("openedLessonNum:  "+ openedLessonNum);
            string ResDownLoadPath = aBURLJd["GAMESG"]["AB"+openedLessonNum].ToString();
            if(abLocalDownload){
                ResDownLoadPath = "file://"+Application.dataPath+"/ABs/AndroidBundle/sggame"+openedLessonNum+"ab";
            }
            resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
            yield return resBundle;
            print("url:  "+ResDownLoadPath);
            if (resBundle.error != null) {
                Debug.Log ("ab 加载 出错  !!!!!   "+ resBundle.error);
                SetBtnFunc();
                loadingImg.SetActive(false);
                yield break;
            }
            // After yielding on the WWW request it has finished, so this block runs whenever there
            // was no error.
            if(resBundle.isDone){
                AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync ("Model", typeof(GameObject));
                yield return modelPrebReq;
                modelPreb = modelPrebReq.asset;
                model = Instantiate (modelPreb) as GameObject;
                yield return null;
                modelPreb = null;
                model.transform.parent = modelCamera.transform;
                model.transform.localPosition = new Vector3(0f, -0.09f, 0.81f);
                model.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
                model.transform.localScale = new Vector3(1f, 1f, 1f);
        //---------------------------------------------
                modelPrebReq = resBundle.assetBundle.LoadAssetAsync ("Witch", typeof (GameObject));
                yield return modelPrebReq;
                modelPreb = modelPrebReq.asset;
                Witch = Instantiate (modelPreb) as GameObject;
                Witch.SetActive(false);
                yield return null;
                modelPreb = null;
                Witch.transform.parent = modelCamera.transform;
                Witch.transform.localPosition = new Vector3(-0.25f, 0.108f, 0.8f);
                Witch.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
                Witch.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        //---------------------------------------
                modelPrebReq = resBundle.assetBundle.LoadAssetAsync ("BackGround", typeof(GameObject));
                yield return modelPrebReq;
                modelPreb = modelPrebReq.asset;
                Background = Instantiate (modelPreb) as GameObject;
                Background.SetActive(false);
                yield return null;
                modelPreb = null;
                Background.transform.parent = modelCamera.transform;
                Background.transform.localPosition = new Vector3(0f, 0f, 15.5f);
                Background.transform.localEulerAngles = new Vector3(90f, 180f, 0f);
                Background.transform.localScale = new Vector3(1.6f,1,.9f);
        //----------------------------------
                resources = resBundle.assetBundle.LoadAsset ("Candy", typeof (GameObject));
                Candy = Instantiate (resources) as GameObject;
                Candy.SetActive(false);
                yield return null;
                modelPreb = null;
        //------------------------------
                resources = resBundle.assetBundle.LoadAsset ("nglz_tang1", typeof (Texture2D));
                yield return null;
                textures[0] = resources as Texture2D;
                resources = null;
                yield return null;

                // Loaded in a different order than the Resources path, but into the same slots,
                // which is what WitchControl and CandyControl depend on.
                resources = resBundle.assetBundle.LoadAsset ("nglz_tang3", typeof (Texture2D));
                yield return null;
                textures[2] = resources as Texture2D;
                resources = null;
                yield return null;

                resources = resBundle.assetBundle.LoadAsset ("nglz_tang2", typeof (Texture2D));
                yield return null;
                textures[1] = resources as Texture2D;
                resources = null;
                yield return null;

                resources = resBundle.assetBundle.LoadAsset ("shi", typeof (Texture2D));
                yield return null;
                textures[5] = resources as Texture2D;
                resources = null;
                yield return null;

                resources = resBundle.assetBundle.LoadAsset ("nglz_tang4", typeof (Texture2D));
                yield return null;
                textures[3] = resources as Texture2D;
                resources = null;
                yield return null;

                resources = resBundle.assetBundle.LoadAsset ("nglz_tang5", typeof (Texture2D));
                yield return null;
                textures[4] = resources as Texture2D;
                resources = null;
                yield return null;

                //-------------
                
                modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
                resources = resBundle.assetBundle.LoadAsset ("t1", typeof (Texture2D));
                yield return null;
                targetImgTexture[0] = resources as Texture2D;
                resources = null;
                yield return null;

                resources = resBundle.assetBundle.LoadAsset ("objImg", typeof (Sprite));
                yield return null;
                objSprite = resources as Sprite;
                resources = null;
                yield return null;

                resources = resBundle.assetBundle.LoadAsset ("t3", typeof (Texture2D));
                yield return null;
                targetImgTexture[2] = resources as Texture2D;
                resources = null;
                yield return null;

        //------------
        //AudioClip reading
                resources = resBundle.assetBundle.LoadAsset ("daojuchufa", typeof (AudioClip));
                yield return null;
                AudioClip audiodaoju1 = resources as AudioClip;
                resources = null;
                yield return null;
                audioDict.Add(audiodaoju1.name, audiodaoju1);

                resources = resBundle.assetBundle.LoadAsset ("zhichulai", typeof (AudioClip));
                yield return null;
                AudioClip audio1 = resources as AudioClip;
                print("audio1: "+ audio1);
                resources = null;
                yield return null;
                audioDict.Add(audio1.name, audio1);
                resources = resBundle.assetBundle.LoadAsset ("greatending", typeof (AudioClip));
                yield return null;
                AudioClip audio3 = resources as AudioClip;
                resources = null;
                yield return null;
                audioDict.Add(audio3.name, audio3);
                resources = resBundle.assetBundle.LoadAsset ("yidong", typeof (AudioClip));
                yield return null;
                AudioClip audio5 = resources as AudioClip;
                resources = null;
                yield return null;
                audioDict.Add(audio5.name, audio5);
                resources = resBundle.assetBundle.LoadAsset ("bgm", typeof (AudioClip));
                yield return null;
                AudioClip audio6 = resources as AudioClip;
                resources = null;
                yield return null;
                audioDict.Add(audio6.name, audio6);
                resources = resBundle.assetBundle.LoadAsset ("try", typeof (AudioClip));
                yield return null;
                AudioClip audio7 = resources as AudioClip;
                resources = null;
                yield return null;
                audioDict.Add(audio7.name, audio7);
                resources = resBundle.assetBundle.LoadAsset ("shibai", typeof (AudioClip));
                yield return null;
                AudioClip audio8 = resources as AudioClip;
                resources = null;
                yield return null;
                audioDict.Add(audio8.name, audio8);
        //-----------

                bgmAS.clip = audioDict[audio6.name];
                gameAS.clip = audioDict[audio1.name];

                SetBtnFunc();
                loadingOver = true;
                targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];
                yield return null;

                loadingImg.SetActive(false);
                // false keeps everything already loaded or instantiated from the bundle, so
                // textures, clips and instances stay valid after the bundle is released.
                resBundle.assetBundle.Unload (false);
                print("AB loadingOver");
            }


    }

    //增加和游戏有关的组件
    public void AddComponentToModel(){
        gameObject.AddComponent<GameControl>();
        model.AddComponent<modelControl>();
        Witch.AddComponent<WitchControl>();
        Witch.SetActive(true);
        Background.SetActive(true);
    }

    /// <summary>
    /// Moves the model sideways with the arrow keys until GameControl reports game over. Each step
    /// moves 0.01/3 ≈ 0.0033 local units while x is inside ±0.26. The bound is checked before
    /// moving, so x can end up to one step past it, for example 0.259 becomes about 0.2623.
    /// </summary>
    public class modelControl : MonoBehaviour{
        private Animator my_animator;
        void Awake(){
            my_animator = GetComponent<Animator> ();
        }
        void FixedUpdate(){
            if(!GameControl.gameControl.isGameOver){
                if (Input.GetKey (KeyCode.RightArrow)) {
                    if (transform.localPosition.x < 0.26f) {
                        // Translate uses the model's own axes. The model is yawed 180 degrees, so
                        // its left points to the camera's right, which is why RightArrow moves
                        // along Vector3.left.
                        transform.Translate (Vector3.left * 0.01f / 3f);
                        // Passing false lets a playing move sound finish instead of restarting it
                        // every physics step.
                        Instance.GameAudioPlay ("yidong" , false);
                    }
                }
                if (Input.GetKey (KeyCode.LeftArrow) ){
                    if (transform.localPosition.x > -0.26f) {
                        transform.Translate (Vector3.right * 0.01f / 3f);
                        Instance.GameAudioPlay ("yidong" , false);
                    }
                }
            }
        }
    }
//-----------------------------
    public class CandyControl : MonoBehaviour{
        Transform[] t_group;
        Transform child_t;
        public bool is_chufa;
        public float distance;

        void Start(){
        }
        void FixedUpdate(){
            transform.Translate (Vector3.down * 0.001f);
            if(transform.localPosition.y < -0.026f){
                if(transform.localPosition.y > -0.10f){
                    if(transform.localPosition.x > Instance.model.transform.localPosition.x - 0.045f){
                        if(transform.localPosition.x < Instance.model.transform.localPosition.x + 0.045f){
                            is_chufa = true;

                            // Finds the child named "pPlane240" whose material texture identifies
                            // the candy. The last match wins, so the prefab should have exactly
                            // one such child.
                            t_group = GetComponentsInChildren<Transform>(true);
                            foreach (Transform t in t_group)
                            {
                                if (t.name == "pPlane240")
                                {
                                    child_t = t;
                                    Debug.Log("aaa  :" + child_t.name);
                                }
                            }
                            // For a normal candy, the loop reaches the slot whose texture name
                            // matches and awards a point. A "shi" candy mismatches slot 0 first,
                            // so the else branch fires on the first iteration and applies the
                            // penalty before slot 5 is reached.
                            for (int i = 0; i < Instance.textures.Length; i++) {
                                if (child_t.GetComponent<Renderer>().material.mainTexture.name == Instance.textures[i].name)
                                {
                                    Instance.model.GetComponent<Animator>().SetTrigger("eat_yes");
                                    gameObject.GetComponent<Animator>().SetTrigger("eat_yezi");
                                    // Disabling this behaviour stops further catch checks during
                                    // the 0.5 s the eat animation gets before the object is
                                    // destroyed.
                                    gameObject.GetComponent<CandyControl>().enabled = false;
                                    Destroy (gameObject, 0.5f);
                                    ScoreMananger.Instance.addPoint();
                                    Instance.GameAudioPlay("daojuchufa" ,true);
                                    break;
                                }else if(child_t.GetComponent<Renderer>().material.mainTexture.name == "shi"){
                                    Instance.model.GetComponent<Animator>().SetTrigger("eat_no");
                                    gameObject.GetComponent<Animator>().SetTrigger("eat_shi");
                                    gameObject.GetComponent<CandyControl>().enabled = false;
                                    Destroy (gameObject, 0.5f);
                                    // The score is lowered only while positive, so these penalties
                                    // never push it below zero.
                                    if(ScoreMananger.Instance.point >0){
                                        ScoreMananger.Instance.subPoint();
                                    }
                                    Instance.GameAudioPlay("shibai" ,true );
                                    break;
                                }
                            }
                        }
                        }
                }
            }
            // Missed candies are cleaned up once they fall past -0.42.
            if(transform.localPosition.y < -0.42f){
                Destroy(gameObject);
            }
            if(GameControl.gameControl.isGameOver){
                Destroy(gameObject);
            }
        }

        
    }
//------------
    public class WitchControl : MonoBehaviour{
        private GameObject obj;
        public Transform[] t_group;
        Transform child_t;
        public Renderer render;
        float time = 2;
        private Animator my_animator;

        public int rander_index;

        private int b_location;



        void Start(){
            my_animator = GetComponent<Animator> ();
        }
        void FixedUpdate() {
            // Game over hides the witch, which also stops spawning because FixedUpdate no longer
            // runs on an inactive object.
            if(GameControl.gameControl.isGameOver){
                gameObject.SetActive(false);
                return ;
            }
            time -= Time.deltaTime;
            if(time < 0) {
                b_location = UnityEngine.Random.Range(0,5);
                transform.localPosition = new Vector3((float)( -0.25 + 0.125 * b_location  ) , 0.108f , 0.8f);
                my_animator.SetTrigger("chufa");

                rander_index = UnityEngine.Random.Range(0,13);
                // The clone of the inactive template is inactive too, so it is activated
                // explicitly before being placed under modelCamera.
                obj = (GameObject)GameObject.Instantiate (Instance.Candy);
                obj.SetActive(true);
                obj.transform.parent = Instance.modelCamera.transform;
                // Drops from the witch's current x at y 0.08, so the candy falls in one of the
                // five lanes the model can reach.
                obj.transform.localPosition = new Vector3(transform.localPosition.x , 0.08f, 0.8f);
                obj.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
                obj.transform.localScale = new Vector3(.7f,.7f,.7f);
                obj.AddComponent<CandyControl>();

                t_group = obj.GetComponentsInChildren<Transform>(true);
                foreach (Transform t in t_group)
                {
                    if (t.name == "pPlane240")
                    {
                        child_t = t;
                        Debug.Log("aaa  :" + child_t.name);
                    }
                }

                // Relies on the clone containing a "pPlane240" child. Otherwise child_t keeps the
                // previous candy's plane or is null.
                render = child_t.GetComponent<Renderer>();
                if(rander_index >= 0 && rander_index < 2){
                    render.material.mainTexture = Instance.textures [0];
                }else if(rander_index >= 2 && rander_index < 4){
                    render.material.mainTexture = Instance.textures [1];
                }else if(rander_index >= 4 && rander_index < 6){
                    render.material.mainTexture =  Instance.textures [3];
                }else if(rander_index >= 6 && rander_index < 8){
                    render.material.mainTexture = Instance.textures [4];
                }else if(rander_index >= 8 && rander_index < 10){
                    render.material.mainTexture = Instance.textures [2];
                }else{
                    render.material.mainTexture = Instance.textures [5];
                }
            
                // Resetting to 1 rather than adding 1 discards any overshoot, so the interval is
                // at least one second.
                time = 1 ;
            }
        }
    }
    //-----------------------------------
    public class ScoreMananger : MonoBehaviour {
        /// <summary>
        /// Read by CandyControl to add and remove points.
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

        public Sprite objSprite;

        /// <summary>
        /// The countdown subtracts only while this is true. Here it is set true in Awake and not
        /// changed.
        /// </summary>
        public bool isGameStart;

        public int point;

        private bool greatEnding ;

                
        /// <summary>
        /// SetValue must run before the listeners are attached, because win_quite, win_again and
        /// the other references are null until it binds them by name. It also reads gameManager,
        /// which GameControl sets before activating gameUI.
        /// </summary>
        void Awake(){
            Instance = this;
            SetValue();

            win_quite.GetComponent<Button> ().onClick.AddListener(QuitBtnEnter);

            win_again.GetComponent<Button> ().onClick.AddListener(AgainBtnEnter);

            isGameStart = true;
        }
        /// <summary>
        /// Each enable resets the score and restarts the timer, so re-enabling gameUI starts a
        /// fresh round.
        /// </summary>
        void OnEnable() {
            point = 0;
            pointText.GetComponent<Text>().text = point.ToString ();
            scoreText.GetComponent<Text>().text = point.ToString ();
            StartGame ();
        }
        public void StartGame(){
            timeSlider.GetComponent<Slider>().minValue = 0;
            timeSlider.GetComponent<Slider>().maxValue = 60;
            timeSlider.GetComponent<Slider>().value = 60;
            winImg.SetActive (false);
            StartCoroutine (CountDownTime ());
        }

        /// <summary>
        /// Every 0.1 s of game time the slider drops by 0.1, so a full round from 60 takes about
        /// 600 ticks. At the end, 20 or more points (point &gt; 19) sends GreatEnding and waits 5 s
        /// for its animation; then GameOver runs either way.
        /// </summary>
        IEnumerator CountDownTime () {
            while (timeSlider.GetComponent<Slider>().value > 0) {
                yield return new WaitForSeconds (0.1f);
                if (isGameStart) {
                    timeSlider.GetComponent<Slider>().value -= 0.1f;
                }
            }
            yield return null;
            //检查得分进度
            if(point > 19 ){
                greatEnding = true;
            }
            if(greatEnding){

                gameManager.SendMessage ("GreatEnding");
                yield return new WaitForSeconds (5f);
            }
            GameOver ();
        }

        /// <summary>
        /// SendMessage reaches GameControl.GameOver, which sets isGameOver. Candies, witch and
        /// movement all stop on it. The win panel and stars then show, and focus goes to the replay
        /// button for remote navigation.
        /// </summary>
        public void GameOver () {
            gameManager.SendMessage ("GameOver");
            //--------------------
            winImg.SetActive (true);
                showStar();    

            EventSystem.current.SetSelectedGameObject(win_again);
        }

        public void addPoint () {

            point = point + 1 ;
            pointText.GetComponent<Text>().text = point.ToString ();
            scoreText.GetComponent<Text>().text = point.ToString ();
        }
        public void subPoint () {

            point = point - 1 ;
            pointText.GetComponent<Text>().text = point.ToString ();
            scoreText.GetComponent<Text>().text = point.ToString ();
        }
        //显示评价星星
        public void showStar(){
            print("point: "+point);

            if(point ==0){
                StartCoroutine(SetStar(0));
            }else if(point > 0 && point <10){
                StartCoroutine(SetStar(1));
            }else if(point >= 10 && point <14){
                StartCoroutine(SetStar(2));
            }else if(point >= 14 && point <19){
                StartCoroutine(SetStar(3));
            }else if(point >= 19 && point <23){
                StartCoroutine(SetStar(4));
            }else{
                StartCoroutine(SetStar(5));
            }
        }
        /// <summary>
        /// Reloads the active scene, so every object and static Instance is rebuilt from scratch.
        /// </summary>
        void AgainBtnEnter () {

            UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

        }
        void QuitBtnEnter () {
            gameManager.SendMessage ("quitBtnEneter");
        }

        /// <summary>
        /// Hides every child of score, then reveals the first level children one per second. score
        /// needs at least level children.
        /// </summary>
        IEnumerator SetStar(int level){
            for(int i=0;i<score.transform.childCount;i++){
                score.transform.GetChild(i).gameObject.SetActive(false);
            }
            for(int i=0; i< level; i ++ ){
                yield return new WaitForSeconds(1);
                score.transform.GetChild(i).gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Binds each public GameObject field to a descendant of gameUI, inactive ones included,
        /// named like the field or the field plus "(Clone)". Later matches in hierarchy order
        /// overwrite earlier ones. It then copies objSprite from the manager into both images and
        /// takes quitImg from GameControl.
        /// </summary>
        private void SetValue () {
            Transform[] ts = gameObject.GetComponentsInChildren<Transform> (true);
            for (int i = 0; i < ts.Length; i++) {
                FieldInfo[] fieldInfos = (this.GetType ()).GetFields ();
                foreach (var fi in fieldInfos) {
                    if (fi.FieldType == ts[i].gameObject.GetType ()) {
                        if (ts[i].name == fi.Name || ts[i].name == (fi.Name + "(Clone)") ) {
                            fi.SetValue (this, ts[i].gameObject);
                        }
                    }
                }
            }
            objSprite = gameManager.GetComponent<SGGameManager12>().objSprite;
            objectImg.GetComponent<Image>().sprite = objSprite;
            objImg.GetComponent<Image>().sprite = objSprite;
            // GameControl received quitImg from the manager through its own reflection copy, so
            // this relies on GameControl.Start having already run.
            quitImg = gameManager.GetComponent<GameControl>().quitImg;
        }
    }

    /// <summary>
    /// Added to the manager's GameObject when play starts. Start publishes the static gameControl,
    /// copies same-named public fields from the manager and, a frame later, builds ScoreMananger on
    /// gameUI. It receives GreatEnding and GameOver by SendMessage, and its isGameOver flag is what
    /// the model, witch and candies poll.
    /// </summary>
    public class GameControl : MonoBehaviour
    {
        /// <summary>
        /// Set in Start and read by modelControl, CandyControl and WitchControl each step.
        /// </summary>
        public static GameControl gameControl;
        public Mat rgbaMat;


        private CascadeClassifier cascade;
        private MatOfRect faces;
        private OpenCVForUnity.Rect[] faceRects;

        Texture2D texture;

        /// <summary>
        /// The colors.
        /// </summary>
        Color32[] colors;
    // ------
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

        private int tempDirect;
        private Point center = new Point(0.5, 0.5);


        // Use this for initialization
        void Start()
        {
            gameControl = this;

            GetGameObjectFromManager();

            Screen.sleepTimeout = -1;

            rgbaMat = new Mat ();

            rgTime = 0f;

            StartCoroutine(InitGameUI());

        }
        private bool inited ;
        private bool isModelMoving ;

        public bool isGameOver;
        void FixedUpdate(){

            if(!inited){
                return ;
            }
        }
        /// <summary>
        /// Sets isGameOver so spawning, falling and movement stop. It then centres the model with a
        /// -180 yaw (the same facing as 180), triggers "shengli", hides the witch and plays
        /// "greatending". ScoreMananger calls GameOver 5 s later.
        /// </summary>
        void GreatEnding () {
            print("GreatEnding!!!!!!!");
            isGameOver = true;
            model.transform.localPosition = new Vector3(0f, -0.079f, 0.81f);
            model.transform.localEulerAngles = new Vector3(0f, -180f, 0f);
            model.transform.localScale = new Vector3(1f, 1f, 1f);
            model.GetComponent<Animator>().SetTrigger("shengli");
            SGGameManager12.Instance.Witch.SetActive(false);
            gameAS.clip = audioDict["greatending"];
            gameAS.Play();
        }

        /// <summary>
        /// Ends the round: the quit dialog, model and witch are hidden so only the score panel
        /// remains.
        /// </summary>
        void GameOver () {
            isGameOver = true;
            print("GameOver!!!!!!!!");
            quitImg.SetActive (false);
            model.SetActive(false);
            SGGameManager12.Instance.Witch.SetActive(false);
        }

        /// <summary>
        /// Waits a frame, then adds ScoreMananger while gameUI is still inactive. gameManager is
        /// assigned before SetActive(true), because that activation is what runs ScoreMananger's
        /// Awake, which reads it.
        /// </summary>
        IEnumerator InitGameUI () {
            yield return null;
            scoreMananger = gameUI.AddComponent<ScoreMananger>();
            scoreMananger.gameManager = gameObject ;
            gameUI.SetActive(true);
        }

        void AniamtorCheck () {
            gameAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
            if(tempAniStateInt == gameAniState.fullPathHash){
                return ;
            }

            if(gameAniState.IsName( "chenggong")){
            }
            tempAniStateInt = gameAniState.fullPathHash;
        }

        /// <summary>
        /// Returns a pseudo-random delay. Any value of 1.2 or more is followed by 4 on the next
        /// call. After a 4, the first draw is overwritten by a second draw. Example: 0 → random 1.3
        /// → 4 → random (first draw discarded) → e.g. 0.9.
        /// </summary>
        public float GetInitTime () {
            if(rgTime==4f){
                rgTime = UnityEngine.Random.Range(0f,1.5f) ;
            }
            if(rgTime>=1.2f){
                rgTime = 4f;
            }else{
                rgTime = UnityEngine.Random.Range(0f,1.5f) ;
            }

            print("rgTime:  "+rgTime);

            return rgTime;
        }
        /// <summary>
        /// Finds the last component whose type name contains "SGGameManager" and copies its public
        /// fields into same-named public fields here. This is how model, modelCamera, gameUI,
        /// quitImg, audioDict and gameAS arrive.
        /// </summary>
        private void GetGameObjectFromManager(){
            foreach (Component compTemp in GetComponents<Component>())
            {
                if(compTemp.GetType().Name.Contains("SGGameManager")){
                    SGGameManager = compTemp;
                }
            }
            FieldInfo[] fieldInfos = SGGameManager.GetType().GetFields () ;
            FieldInfo[] fieldInfos2 = (this.GetType()).GetFields () ;
            foreach(FieldInfo field1 in fieldInfos){
                foreach(FieldInfo field2 in fieldInfos2){
                    if(field1.Name == field2.Name ){
                        if(field1.Name == "ResDownLoadPath" || field1.Name == "ddGuideModelPath" ){
                            if(field1.GetValue(SGGameManager).ToString() != String.Empty){
                                field2.SetValue(this,field1.GetValue(SGGameManager));
                            }
                        }else{
                            field2.SetValue(this,field1.GetValue(SGGameManager));
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Single-client TCP camera link. The listener accepts on a thread-pool callback that only
    /// records the socket and raises a flag. Update, on the main thread, does every send and
    /// receive. Frames are a 4-byte length, a 4-byte type (0 image, 1 text), then the payload, with
    /// integers in the byte order BitConverter uses.
    /// </summary>
    public class ServerForCamera : MonoBehaviour {
        private Socket serverSocket ;

        //计数初始化
        private Dictionary<int, Socket> clients = new Dictionary<int, Socket>();
        private Socket serverRevSocket;
        /// <summary>
        /// Size of the receive buffer. Larger frames arrive over several Receive calls and are
        /// reassembled in que.
        /// </summary>
        public int maxSize = 1024;
        public int myProt = 8885;
        public string host = "0.0.0.0";
        private byte[] result;
                             //储存所有的消息
        public List<byte> que = new List<byte>();
        private int nclientId;//client id

        public GameObject serverBroadcast;
        public GameObject targetPlane;
        public GameObject GameManager;

        public float ctime;
        public float sendingInterval;
        public RawImage rimg;
        public bool needShowShutterBtn;
        public bool realTimeSending;
        public InputField inputSendingInterval;

        Texture2D newTexture ;
        public Texture2D texture ;

        bool _init;
        private bool needSend;

        public bool clientConnected;
        private bool firstClientConnected;
        private bool clientLost ;

        private int checkingTime;

        /// <summary>
        /// Idle watchdog. It counts Update calls with no complete message while images are
        /// expected, and resets to -200 on each image. It fires above 100, that is after 301 idle
        /// updates from a reset.
        /// </summary>
        private int time1 = -200;

        /// <summary>
        /// Creates the broadcaster child; its SvrBroadcast.OnEnable starts UDP advertising. The
        /// scene must contain an object named "targetPlane" for SendTargetImg.
        /// </summary>
        void Awake(){
            serverBroadcast = new GameObject ("broadcast");
            serverBroadcast.transform.parent = gameObject.transform;
            serverBroadcast.AddComponent<SvrBroadcast> ();

            targetPlane = GameObject.Find("targetPlane");
        }
        void Start () {
            //实例化套接字(IP4寻找协议,流式协议,TCP协议)
            initServer ();
        }
        /// <summary>
        /// The texture starts at 1x1 and LoadImage resizes it to each decoded image. Bind fails
        /// with an exception if the port is already in use. Up to 10 pending connections are
        /// queued, and accepting is asynchronous.
        /// </summary>
        public void initServer () {

            serverBroadcast.SetActive (true);

            texture = new Texture2D(1, 1);

            result = new byte[maxSize];

            //IP
            IPAddress ip = IPAddress.Parse (host);
            //套接字
            serverSocket = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            //绑定端口
            serverSocket.Bind (new IPEndPoint (ip, myProt));
            //开始监听端口(连接数限制)
            serverSocket.Listen (10);
            //开始异步接收
            // BeginAccept(异步回调函数, 异步回调函数的参数 也就是套接字)
            serverSocket.BeginAccept(new AsyncCallback(Accept), serverSocket);

            Debug.Log(string.Format("启动监听{0}成功", serverSocket.LocalEndPoint.ToString()));
        }
        /// <summary>
        /// A new connection is announced with "ServerAccept" here rather than in the callback, so
        /// sending stays on the main thread. While connected, each frame drains the socket and then
        /// handles every complete message already buffered.
        /// </summary>
        void Update () {
            if (firstClientConnected) {
                firstClientConnected = false;
                sendAllClient(Encoding.Default.GetBytes("ServerAccept") , 1);
                clientConnected = true;
            }
            if (clientConnected){
                checkingTime++;
                tryRecv();
                while (true)
                {
                    var msg = tryGetMsg();
                    if (msg == null)
                    {
                            // The watchdog counts only while images are expected and no loss has
                            // been recorded. After ScanOver clears getTexture, silence no longer
                            // disconnects.
                            if(getTexture && !clientLost){
                                time1++;
                                print("time1:   "+time1);
                                if(time1 > 100){
                                    print("disconnect!!!!   "+ time1);
                                    clientLost = true;
                                    time1 = -200;
                                    CloseSocket();
                                }
                            }
                        break;
                    }
                    else if (msg.types == 0)
                    {
                        time1 = -200;
                        // Decodes the image payload into the same Texture2D object, so Quad's
                        // material and the manager's FixedUpdate see the new picture without
                        // rebinding.
                        texture.LoadImage(msg.data);
                    }
                    else if (msg.types == 1)
                    {
                        string msgStr = Encoding.Default.GetString(msg.data);
                        print(Encoding.Default.GetString(msg.data));
                        switch (msgStr)
                        {
                            // Honoured only while the broadcaster is active, so a repeated
                            // handshake on the same session is ignored. It stops advertising,
                            // replies "ServerReady", asks for images and sets the shutter button.
                            case "ClientReady":
                                if(serverBroadcast.activeSelf){
                                    serverBroadcast.SendMessage ("StopBroadcast");
                                        serverBroadcast.SetActive(false);
                                    sendAllClient(Encoding.Default.GetBytes("ServerReady") , 1);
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
                            // Orderly client exit: drops the socket and key 0, marks disconnected
                            // and restarts both advertising and accepting so the phone can
                            // reconnect.
                            case "clientClosed":
                                    print("clientClosed!!!!");
                                    serverRevSocket.Close();
                                    clients.Remove(0);
                                    clientConnected = false;
                                    serverBroadcast.SetActive(true);
                                ServerReAccept();
                                    break;
                                
                            // Treated as a loss: CloseSocket also clears buffered bytes and
                            // re-arms accept.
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
        /// PNG-encodes whatever texture targetPlane currently shows and sends it as an image frame.
        /// EncodeToPNG needs a texture readable from script.
        /// </summary>
        public void SendTargetImg () {
            Texture2D temp = ((Renderer)targetPlane.GetComponent<MeshRenderer>()).material.mainTexture as Texture2D;
            print(temp.format);
            sendAllClient(temp.EncodeToPNG(),0);
        }
        /// <summary>
        /// Also arms the idle watchdog in Update by setting getTexture.
        /// </summary>
        public void GetTextureFromClient(){
            getTexture = true;
            sendAllClient(Encoding.Default.GetBytes("get texture") , 1);
        }
        public void ShowShutterBtn (bool needShowShutterBtn ){
            if(needShowShutterBtn){
                sendAllClient(Encoding.Default.GetBytes("show shutter button") , 1);
            }else{
                sendAllClient(Encoding.Default.GetBytes("hide shutter button") , 1);
            }
        }

        bool getTexture;
        public void StopGetTextureFromClient(){
            getTexture = false;
            sendAllClient(Encoding.Default.GetBytes("stop get texture") , 1);
        }

        /// <summary>
        /// Sent once the colour match is confirmed. Clearing getTexture stops the watchdog so a
        /// quiet client is not dropped.
        /// </summary>
        public void ScanOver(){
            getTexture = false;
            sendAllClient(Encoding.Default.GetBytes("scan over") , 1);
        }

        void OnGUI () {
        }

        //接收客户端连接
        void Accept (IAsyncResult iar) {
            Socket accptedSocket = (Socket)iar.AsyncState;
            Socket myClientSocket;
            try { myClientSocket = accptedSocket.EndAccept(iar); } catch (ObjectDisposedException) { return; }

            if (myClientSocket != null)
            {
                lock (clients)
                {
                    clients.Add(0, myClientSocket);
                }
                Debug.Log("a new client is come.");
                firstClientConnected = true;
                serverRevSocket = clients [0];
            }
        }
        /// <summary>
        /// Re-arms a single asynchronous accept. Each completed accept needs another call before
        /// the next client can connect.
        /// </summary>
        public void ServerReAccept(){
            //开始异步接收
            serverSocket.BeginAccept(new AsyncCallback(Accept), serverSocket);
        }
        public void CheckClienStillOn (string str) {
            sendAllClient(Encoding.Default.GetBytes(str), 1);

        }

        //接收信息
        private void tryRecv () {
            while (serverRevSocket.Available > 0) {//Available可用
                try {
                    int length = serverRevSocket.Receive(result);

                    for (int i = 0; i < length; i++) {
                        que.Add(result[i]);
                    }
                }
                catch (Exception ex) {
                    Debug.LogException(ex);
                    clientLost = true;
                    time1 = -200;
                    CloseSocket();
                    break;
                }

            }
        }

        /// <summary>
        /// Needs more than 8 bytes, so a header-only frame waits until more data arrives. A length
        /// outside 0..16 MiB clears the whole buffer to resynchronise. Example: bytes 05 00 00 00 |
        /// 01 00 00 00 | h e l l o give len 5, type 1, and the 13 bytes are removed.
        /// </summary>
        public Msg tryGetMsg () {
            if (que.Count > 8) {
                //消息长度
                byte[] lenBytes = que.GetRange(0, 4).ToArray();
                int len = BitConverter.ToInt32(lenBytes, 0);
                //消息类型
                byte[] typesBytes = que.GetRange(4, 4).ToArray();
                int types = BitConverter.ToInt32(typesBytes, 0);
                if (len < 0 || len > 16 * 1024 * 1024) {
                    que.Clear();
                    return null;
                }
                if (que.Count >= 8 + len) {
                    Msg msg = new Msg();
                    msg.len = len;
                    msg.types = types;
                    msg.data = que.GetRange(8, len).ToArray();
                    que.RemoveRange(0, 8 + len);
                    return msg;
                }
            }
            return null;
        }
        //带id的收和发

        public void sendAllClient (string msg , int bytesType) {
            //对所有客户端发送消息
            foreach (var client in new List<KeyValuePair<int, Socket>>(clients))
            {
                sendMsg(client.Key, Encoding.ASCII.GetBytes(msg), bytesType);
            }
        }
        /// <summary>
        /// Iterates over a copy, so a failed send that removes key 0 through CloseSocket does not
        /// break enumeration.
        /// </summary>
        public void sendAllClient (byte[] msg , int bytesType) {
            //对所有客户端发送消息
            foreach (var client in new List<KeyValuePair<int, Socket>>(clients))
            {
                sendMsg(client.Key, msg,bytesType);
            }
        }

        /// <summary>
        /// Writes the header in two 4-byte sends, then the payload. On an exception the link is
        /// torn down only if the socket reports it is no longer connected. cid must be a current
        /// key, because clients[cid] is read directly.
        /// </summary>
        private void sendMsg (int cid, byte[] bs , int bytesType) {
            Socket client = clients[cid];

            print("myClientSocket.Connected:  "+ client.Connected +" ,  Available: "+client.Available);
            try{
            
                client.Send(BitConverter.GetBytes(bs.Length));
                client.Send(BitConverter.GetBytes(bytesType));

                client.Send(bs);
            }catch (Exception ex){
                Debug.LogException (ex);
                if(!client.Connected){
                    clientLost = true;
                    //断开连接关闭接收器
                    CloseSocket ();
                    time1 = -200;
                }
            }
            
        }

        public void removeClient (int cid) {
            //删除指定id的客户端
            lock (clients)
            {
                clients.Remove(cid);
            }
        }

        //关闭套接字
        public void CloseSocket () {
            print("CloseSocket!!!");

            if(serverRevSocket == null){
                return ;
            }
            try{
            serverRevSocket.Shutdown(SocketShutdown.Both);
            }catch(Exception ex){
            Debug.LogException (ex);
            }
            serverRevSocket.Close();
            clients.Remove(0);

            clientConnected = false;
            serverBroadcast.SetActive(true);

            ServerReAccept();

            if(que.Count != 0 ){
                que.Clear();
            }

        }

        /// <summary>
        /// Pausing the app tears the link down. Resuming while a just-accepted connection is still
        /// unannounced drops that socket and re-arms accept, so the phone reconnects fresh.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if(pauseStatus) {
                CloseSocket();
            } else {
                if(firstClientConnected){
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
            /// Closing the listener first makes any pending accept callback end with
            /// ObjectDisposedException, which Accept ignores.
            /// </summary>
            private void OnDestroy(){
                print("OnDestroy!!!!!!!!!!");
                serverSocket.Close();
                if(serverRevSocket!=null){
                    //关闭服务器和所有客户端的连接
                    try{
                        serverRevSocket.Shutdown(SocketShutdown.Both);
                    }catch{}
                    serverRevSocket.Close();
                }
            }
        }
    
    /// <summary>
    /// One decoded frame: payload length, type code (0 image, 1 UTF text command) and payload
    /// bytes.
    /// </summary>
    public class Msg{
        public int len;//包体的长度
        public int types;//包体的类型
        public byte[] data;//包体
        public Msg () {//初始化
            len = 0;
            types = 0;
            data = null;
        }
    }

    public class SvrBroadcast : MonoBehaviour {
        static Socket sock;
        static IPEndPoint iep1;//广播,组播地址
        static byte[] data;
        public string host = "0.0.0.0";
        //-- for Thread
        private Thread thread1;
        Socket serverSocket;
        bool startBroadcast;
        void OnEnable () {
            //广播地址,端口
            sock = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            iep1 = new IPEndPoint (IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);
            //广播内容
            string hostName = Dns.GetHostName();   //获取本机名
            IPAddress[] addressList = Dns.GetHostAddresses(hostName); //获取本机所有ip
            var ipv4 = string.Empty ;
            // Takes the first non-loopback IPv4 address, which is the one the phone will connect
            // to on the TCP port.
            for(int i = 0 ; i < addressList.Length ; i++ ){
                if(addressList[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(addressList[i])){
                    print(addressList[i].ToString());
                    ipv4 = addressList[i].ToString();
                    break;
                }
            }
            if(ipv4 == string.Empty)
                return ;
            string deviceNa = SystemInfo.deviceModel;
            data = Encoding.Default.GetBytes(ipv4+ "*DeviceName:*" + deviceNa);
            //设置为广播类型
            sock.SetSocketOption (SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            sock.SendTo(data, iep1);

            startBroadcast = true;

            thread1 = new Thread(BroadcastMessage);
            thread1.Start();

        }

        /// <summary>
        /// Runs on its own thread and sends every 2000 ms while startBroadcast is true. The flag is
        /// checked only between sleeps.
        /// </summary>
        private void BroadcastMessage()
        {
            while (startBroadcast)
            {
                sock.SendTo(data, iep1);//广播消息送出
                Thread.Sleep(2000);
                print("send!!!!!!");
            }
        }

        /// <summary>
        /// Invoked by name through SendMessage from ServerForCamera. It clears the loop flag and
        /// closes the socket, and the owner then deactivates this object, which runs OnDisable.
        /// </summary>
        private void StopBroadcast () {
            startBroadcast = false ;
            sock.Close();
            print("StopBroadcast!!!!!!");
        }


        void Update () {
            
        }

        void OnApplicationPause (bool pauseStatus) {

        }

        /// <summary>
        /// If the sender thread is still alive, for instance sleeping between sends, it is aborted
        /// and the socket closed, so a new OnEnable starts from a clean state.
        /// </summary>
        void OnDisable () {
            if(thread1!=null && thread1.IsAlive){
                    thread1.Abort();
                    sock.Close();
                    print("OnDisable!!!!!!");
            }
        }
    }
    
}
