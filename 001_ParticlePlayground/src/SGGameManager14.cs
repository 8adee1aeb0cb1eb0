/*
 * Runs a camera-driven minigame: it waits for a red patch to appear inside a template window, then
 * plays a short catching game with a 60 second timer. Frames come from a local webcam when one
 * exists; otherwise a TCP server, advertised by UDP broadcast, receives images streamed from a
 * phone. After the asset loader finishes, each frame is mirrored, cropped or resized to 160x90,
 * masked by the template's transparent area and tested for red. About 0.2 s of steady detection
 * drives an animator whose "over" state reveals the 3D model and effects. When the model's intro
 * reaches "yidong", the nested controllers are added: arrow keys move the model, falling copies of
 * a template prefab can be caught for points, and the score component runs the countdown and star
 * rating. The nested components find this manager through static Instance fields and SendMessage
 * calls on the shared GameObject.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using OpenCVForUnity;
using OpenCVForUnitySample;

using System.Collections;
using System.Collections.Generic;

using LitJson;
using System;
using System.Net.Sockets;
using System.Threading;
using System.Net;
using System.Text;
using Rect = OpenCVForUnity.Rect;

/// <summary>
/// Scene manager for lesson 14. Unity calls Awake, Start and Update on it, and the nested
/// MonoBehaviours defined inside it are added at runtime rather than placed in the scene.
/// </summary>
public class SGGameManager14 : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it holds the most recently awakened manager. PlayerController,
    /// BearController and IceController reach model, Bear, ice and GameAudioPlay only through this
    /// field.
    /// </summary>
    public static SGGameManager14 Instance;
    /// <summary>
    /// Added to Quad only when Start sees a webcam. Update copies its rgbaMat each frame on that
    /// path and otherwise leaves it null.
    /// </summary>
    public WebCamTextureToMatSample quadQTMat;

    /// <summary>
    /// Shared working frame that both camera paths copy into. Update then mirrors it in place
    /// before cropping, so its size after the first usable frame decides the buffers allocated
    /// once.
    /// </summary>
    public Mat rgbMat;

    public AudioSource effectAS1;
    public AudioSource effectAS2;
    public AudioSource effectAS3;
    public AudioSource effectAS4;
    /// <summary>
    /// Receives the "bgm" clip after loading and starts looping only when the model intro has
    /// ended.
    /// </summary>
    public AudioSource bgmAS;

    public List<GameObject> Num_List = new List<GameObject>();

    public GameObject quitImg;
    public GameObject quitBtn;
    public GameObject cancelBtn;

    /// <summary>
    /// Parent for every instantiated model prefab. Its AudioSource becomes gameAS in Start, so it
    /// must be assigned in the inspector or copied by GetGameObjectFromManager before that line.
    /// </summary>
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
    public GameObject Bear;
    public GameObject ice;

    /// <summary>
    /// Start replaces this and the two texture arrays with new empty arrays, discarding any
    /// inspector values; only the loaders fill the slots that are read later.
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
    /// Clips keyed by AudioClip.name. Each loader calls Add once per clip, so a repeated name
    /// throws. Lookups such as "try", "yidong", "xiao" and "greatending" throw KeyNotFoundException
    /// unless the asset carries exactly that name.
    /// </summary>
    public Dictionary<string, AudioClip> audioDict;
    public Material faceMaterial;
    /// <summary>
    /// Only two of the ten slots are filled. Index 0 holds t1, shown on targetPlane and later sent
    /// to the phone; index 2 holds t3, whose alpha channel SetTargetRect turns into the detection
    /// mask.
    /// </summary>
    public Texture2D[] targetImgTexture;
    public Texture2D[] huaTexture;

    /// <summary>
    /// Nested JSON of download URLs, read as ["GAMESG"]["AB14"] for lesson assets and
    /// ["GAMESG"]["GAMEUI"] for the UI bundle. If it is still null when the bundle loader starts,
    /// it is parsed from PlayerPrefs.
    /// </summary>
    public JsonData aBURLJd;

    public bool abLocalDownload;
    /// <summary>
    /// Chooses the loader: true reads everything through Resources.Load with SGGame paths, false
    /// downloads AssetBundles.
    /// </summary>
    public bool resourceDownload;

    /// <summary>
    /// Kept after loading so UnloadResources can release the lesson bundle when the scene is left.
    /// </summary>
    private WWW resBundle;
    private UnityEngine.Object resources;
    private UnityEngine.Object modelPreb;

    /// <summary>
    /// Fixed to 14 in Start. It builds every Resources path and the bundle key, so "AB" + 14
    /// becomes "AB14" and the local bundle file is sggame14ab.
    /// </summary>
    private int openedLessonNum;
    private int openedLevelNum;
    private string ABJdOfStrStr = "ABJdOfStr";
    private string openedLessonNumStr = "OpenedLessonNum";
    /// <summary>
    /// PlayerPrefs key. Start writes "true" into it right before reading it, so in practice only
    /// the webcam count decides which camera path is used.
    /// </summary>
    private string MelriTraCameraCheckStr = "IsMelritraCameraFound";
    /// <summary>
    /// PlayerPrefs flag written as "true" just before returning to the level scene.
    /// </summary>
    private string isGameBackToLevelStr = "IsGameBackToLevel";

    //check camera got texture or not 
    //is model show over or not
    private bool foundedTagetColor;
    /// <summary>
    /// Set at the end of a successful asset load. Until then Update only handles input, which also
    /// holds after a failed bundle download, since that path never sets it.
    /// </summary>
    private bool loadingOver;
    /// <summary>
    /// One-shot latch so the background music and the gameplay components are added exactly once.
    /// </summary>
    private bool setGameControl;
    /// <summary>
    /// Raised by modelAnimationContorl the first time the model animator enters "yidong". Update
    /// then starts the game.
    /// </summary>
    private bool isModelShowOver;

    public AudioSource gameAS;
    public Sprite objSprite;
    public Material hua1Material;
    public Material hua2Material;

    private Component gameObjectManagerComp;

    private Texture2D texture;
    private Texture2D previewTexture;
    private Color32[] colors;
    /// <summary>
    /// Single-channel 160x90 mask built from t3 by SetTargetRect. ColorTrack and DetectColor use it
    /// as a copyTo mask, so it must exist and match the 160x90 frame size before any detection
    /// runs.
    /// </summary>
    private Mat targetMat;

    private CascadeClassifier cascade;
    private MatOfRect faces;
    private Rect[] faceRects;
    private float faceFoundTime;
    private AnimatorStateInfo modelAniState;
    /// <summary>
    /// Last seen fullPathHash. Starting at 1 makes the first real state count as a change, unless a
    /// hash happens to equal 1.
    /// </summary>
    private int modelAniStateIndex = 1;
    private AnimatorStateInfo jdtAniState;
    private int jdtAniStateIndex = 1;
    /// <summary>
    /// Debounce accumulator in seconds. It grows while red is seen and drains twice as fast while
    /// red is absent.
    /// </summary>
    private float foundedTime = 0f;

    /// <summary>
    /// Created only when no webcam is present. Update uses its decoded texture and clientConnected
    /// flag to choose the phone path.
    /// </summary>
    public ServerForCamera camServer;
    public GameObject serverForCameraObj;
    public GameObject broadCastObj;
    public bool openCamServer;

    #region 系统
    /// <summary>
    /// Keeps the static reference ready before any Start runs, since nested components read
    /// Instance from their own Start and FixedUpdate.
    /// </summary>
    void Awake()
    {
        // -1 is SleepTimeout.NeverSleep, which keeps the screen awake while the camera game waits
        // for a player.
        Screen.sleepTimeout = -1;
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {

        // Written before the check below, so the PlayerPrefs part of that condition is always
        // satisfied within this scene.
        PlayerPrefs.SetString(MelriTraCameraCheckStr, "true");

        // Fresh arrays sized for the slots the loaders use; the dictionary must exist before the
        // loader coroutines call Add on it.
        materialArray = new Material[4];
        targetImgTexture = new Texture2D[10];
        huaTexture = new Texture2D[4];

        audioDict = new Dictionary<string, AudioClip>();

        openedLessonNum = 14;
        // Copies shared references from the GameObjMagSG component and starts the loader
        // coroutines. It runs first because modelCamera, used on the next line, may come from that
        // copy.
        GetGameObjectFromManager();
        // Overwrites any copied gameAS with the AudioSource on modelCamera; every GameAudioPlay
        // call goes through this source.
        gameAS = modelCamera.GetComponent<AudioSource>();
        rgbMat = new Mat();
        // With no webcam, a socket server is started and a notice is shown so the game can use a
        // phone camera instead.
        if ( WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(MelriTraCameraCheckStr) != "true" )
        {
            initServerCamera();
            print("camera not found !!!");

        }
        else
        {
            // The webcam component is added at runtime to Quad, and Update reads its rgbaMat from
            // then on.
            quadQTMat = Quad.AddComponent<WebCamTextureToMatSample>();
            print("camera found !!!");
        }
        // Resets the template texture to unmirrored; the phone path flips it to -1 in x when the
        // first streamed frame arrives.
        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1, 1);
    }

    // Update is called once per frame
    void Update()
    {
        // Runs before the loading gate so Escape and the confirm keys are handled on every frame,
        // even during loading.
        InputDetect();

        // Nothing below may run before loading ends, because it needs model, audioDict and the
        // template textures.
        if ( !loadingOver ) return;

        // Fires once the intro animation has reached "yidong": plays the "try" clip, loops the
        // background music and adds the gameplay components.
        if ( !setGameControl && isModelShowOver )
        {
            setGameControl = true;
            // Needs a clip named "try" in audioDict; a missing key throws here.
            gameAS.clip = audioDict["try"];
            gameAS.Play();
            bgmAS.loop = true;
            bgmAS.Play();
            // Adds the controllers to model and Bear, and GameControl to this GameObject, then
            // activates Bear and Background.
            AddComponentToModel();
        }

        // Proceeds only when some frame source has produced data: a webcam Mat, or a phone texture
        // that was set up in initServer.
        if ( ( quadQTMat != null && quadQTMat.rgbaMat != null ) || ( camServer != null && camServer.texture != null ) )
        {
            // Phone path: ServerForCamera has already decoded the latest streamed image into
            // camServer.texture on the main thread.
            if ( camServer != null && camServer.clientConnected )
            {
                // A temporary 4-channel Mat sized from the texture is filled, copied into rgbMat
                // and released each frame, which frees its native memory at once.
                Mat rgbaMat = new Mat(camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
                Utils.texture2DToMat(camServer.texture, rgbaMat);
                rgbaMat.copyTo(rgbMat);
                rgbaMat.release();
                // The first frame after a phone connects hides the camera-lost panel and sets the
                // orthographic size to 180. The phone texture is attached to Quad only once,
                // mirrored in x on both Quad and targetPlane.
                if ( cameraLostImg.activeSelf )
                {
                    cameraLostImg.SetActive(false);
                    mainCamera.GetComponent<Camera>().orthographicSize = 180;
                    if ( Quad.GetComponent<MeshRenderer>().material.mainTexture == null )
                    {
                        Quad.GetComponent<MeshRenderer>().material.mainTexture = camServer.texture;
                        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1, 1);
                        Quad.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1, 1);
                    }
                }
            }
            else
            {
                // Webcam path. When neither a webcam nor a connected phone exists, the camera-lost
                // panel is shown and the frame ends early, so modelAnimationContorl is also
                // skipped that frame.
                if ( WebCamTexture.devices.Length != 0 && PlayerPrefs.GetString(MelriTraCameraCheckStr) == "true" )
                {
                    quadQTMat.rgbaMat.copyTo(rgbMat);
                }
                else
                {
                    if ( !cameraLostImg.activeSelf )
                    {
                        cameraLostImg.SetActive(true);
                    }

                    return;
                }

            }

            // flipCode 1 mirrors around the vertical axis, so the image shows the player as in a
            // mirror before detection.
            Core.flip(rgbMat, rgbMat, 1);

            // One-time setup sized from the first usable frame. Frames narrower than 160 pixels
            // are skipped and setup is retried on the next frame; for a 640x480 frame, colors gets
            // 307200 entries and both textures are 640x480 RGBA32.
            if ( colors == null )
            {
                // width 160 is OK, 140 is Bad
                if ( rgbMat.width() < 160 ) return;
                colors = new Color32[rgbMat.width() * rgbMat.height()];
                texture = new Texture2D(rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);
                previewTexture = new Texture2D(rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);
                mcamPlane.GetComponent<Renderer>().material.mainTexture = texture;
                previewPlane.GetComponent<Renderer>().material.mainTexture = previewTexture;
                print(Quad.transform.lossyScale);
                // A Unity Plane mesh spans 10 units against the Quad's 1, so dividing Quad's x and
                // y scale by 10 makes targetPlane cover the same area.
                targetPlane.transform.localScale = new Vector3(Quad.transform.localScale.x / 10f, 1f, Quad.transform.localScale.y / 10f);
                // Builds targetMat from t3. It can run here because loadingOver guarantees that
                // targetImgTexture[2] was loaded.
                SetTargetRect();
            }

            // Detection stops for good once ColorFoundedFunc sets the flag.
            if ( !foundedTagetColor )
            {
                // 确定ratio
                float ratio = (float)rgbMat.width() / rgbMat.height();
                // For a 640x480 frame the ratio is 1.333, inside 1.3 to 1.4, so a 16:9 band is
                // cut. Its height is 0.5625 * 640 = 360 and roiY = (480 - 360) / 2 = 60, giving
                // rect (0, 60, 640, 360). A 1280x720 frame has ratio 1.78 and is resized whole.
                Mat RoiMat;

                if ( ratio <= 1.4 && ratio >= 1.3 )
                {
                    int roiY = (int)( ( rgbMat.height() - 0.5625f * rgbMat.width() ) / 2 );
                    Rect roiRect = new Rect(
                        0,
                        roiY,
                        rgbMat.width(),
                        (int)( 0.5625f * rgbMat.width() )
                    );
                    RoiMat = new Mat(rgbMat, roiRect);
                    // Both branches end with a 160x90 RoiMat, the size of targetMat, which the
                    // masked copies in ColorTrack and DetectColor need.
                    Imgproc.resize(RoiMat, RoiMat, new Size(160, 90));
                }
                else
                {
                    RoiMat = new Mat();
                    Imgproc.resize(rgbMat, RoiMat, new Size(160, 90));
                }

                // Returns true when red regions form holes in one connected area of the template
                // window.
                if ( DetectColor(RoiMat, "red") )
                {

                    // The cap keeps foundedTime at most one frame past 0.2. At 60 fps, about 13
                    // consecutive hits cross the threshold.
                    if ( foundedTime <= 0.2f )
                    {
                        foundedTime += Time.deltaTime;
                    }

                    print("found!!!!!!" + foundedTime);

                    // After the debounce, the jdtModel animator gets "found" and its own
                    // AudioSource starts, unless it is already playing.
                    if ( foundedTime > 0.2f )
                    {
                        jdtModel.GetComponent<Animator>().SetBool("found", true);
                        if ( !jdtModel.GetComponent<AudioSource>().isPlaying )
                        {
                            jdtModel.GetComponent<AudioSource>().Play();
                        }
                    }
                }
                else
                {
                    // Misses drain twice as fast. From 0.21 about 0.105 s of misses reach zero,
                    // and only then are "found" and the audio cleared, so short drop-outs keep the
                    // animation running.
                    foundedTime -= Time.deltaTime * 2f;
                    if ( foundedTime <= 0f )
                    {
                        foundedTime = 0f;
                        jdtModel.GetComponent<Animator>().SetBool("found", false);
                        if ( jdtModel.GetComponent<AudioSource>().isPlaying )
                        {
                            jdtModel.GetComponent<AudioSource>().Stop();
                        }
                    }
                }


                // Checks whether the jdtModel animator has reached "over", which triggers
                // ColorFoundedFunc.
                jdtModelAnimationContorl();
            }
        }

        // Watches the model animator on every loaded frame, unless one of the early returns above
        // ended the frame.
        modelAnimationContorl();
    }
    #endregion

    #region 图像识别方法
    /// <summary>
    /// Prepares the phone-camera fallback: shows a notice on the camera-lost panel, then creates a
    /// standalone GameObject carrying ServerForCamera.
    /// </summary>
    private void initServerCamera()
    {
        // A prebuilt notice child is reused when present. Otherwise a new Text is created at a
        // fixed anchored position.
        if ( cameraLostImg.transform.Find("noticeText_tongping") != null )
        {
            cameraLostImg.transform.Find("noticeText_tongping").gameObject.SetActive(true);
        }
        else
        {
            GameObject noticeText = new GameObject("noticeText");
            Text noticeTextContent = noticeText.AddComponent<Text>();
            // Borrows the font of the first Text under the panel, inactive ones included; the
            // panel needs at least one Text child or this index throws.
            noticeTextContent.font = cameraLostImg.GetComponentsInChildren<Text>(true)[0].font;
            noticeTextContent.fontSize = 15;
            noticeTextContent.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
            noticeText.transform.parent = cameraLostImg.transform;
            noticeText.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-60, -140, 0);
            noticeText.GetComponent<RectTransform>().sizeDelta = new Vector2(317, 75);
            noticeText.transform.localScale = new Vector3(1, 1, 1);
        }


        // ServerForCamera.Awake then adds the UDP broadcaster and Start opens the TCP listener.
        serverForCameraObj = new GameObject("ServerForCamera");
        camServer = serverForCameraObj.AddComponent<ServerForCamera>();
    }

    /// <summary>
    /// Handles keyboard or remote input: Escape toggles the quit panel, and three keys confirm the
    /// currently selected button.
    /// </summary>
    private void InputDetect()
    {
        // ESC 設定   
        if ( Input.GetKeyUp(KeyCode.Escape) )
        {
            if ( loadingImg.activeSelf ) return;
            if ( gameUI.transform.Find("winImg").gameObject.activeSelf ) return;
            // While the camera-lost panel is up, Escape leaves the scene directly instead of
            // opening the quit dialog.
            if ( cameraLostImg.activeSelf )
            {
                quitBtnEneter();
                return;
            }
            if ( quitImg.activeSelf )
            {
                quitImg.SetActive(false);
            }
            else
            {
                quitImg.SetActive(true);
                // Preselects cancel so an accidental confirm press keeps the player in the game.
                EventSystem.current.SetSelectedGameObject(cancelBtn);
            }
        }
        // On release of any of these three keys, the selected object's Button.onClick is invoked;
        // the selected object must carry a Button, or GetComponent returns null and the call
        // throws.
        KeyCode keyL2 = (KeyCode)10;
        KeyCode keyA = KeyCode.A;
        KeyCode keyL = KeyCode.L;
        if ( Input.GetKeyUp(keyL2) || Input.GetKeyUp(keyA) || Input.GetKeyUp(keyL) )
        {
            if ( EventSystem.current.currentSelectedGameObject != null )
            {
                EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
            }
        }
    }

    /// <summary>
    /// Builds the 160x90 detection mask from t3. It runs once, from Update's first-frame setup.
    /// </summary>
    public void SetTargetRect()
    {

        // 取色
        Mat tempMat = new Mat(targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
        Utils.texture2DToMat(targetImgTexture[2], tempMat);
        //灰度图

        //列表
        List<Mat> tempRgbList = new List<Mat>();
        // Splits the RGBA Mat into four single-channel Mats; index 3 is alpha.
        Core.split(tempMat, tempRgbList);

        //颜色转换
        targetMat = tempRgbList[3];
        // With THRESH_BINARY_INV at 8, alpha values of 8 or less become 255 and the rest become 0.
        // The transparent window of t3 is what the mask keeps.
        Imgproc.threshold(targetMat, targetMat, 8, 255, Imgproc.THRESH_BINARY_INV);
        // 确定ratio
        float ratio = (float)targetMat.width() / targetMat.height();
        Mat RoiMat;
        // Uses the same 4:3 crop rule as the camera frames, so the mask and the frame cover the
        // same 16:9 region.
        if ( ratio <= 1.4 && ratio >= 1.3 )
        {
            int roiY = (int)( ( targetMat.height() - 0.5625f * targetMat.width() ) / 2 );
            Rect roiRect = new Rect(
                0,
                roiY,
                targetMat.width(),
                (int)( 0.5625f * targetMat.width() )
            );
            print(roiY + "  , " + ( 1280f / 720f ) + "  ,  " + targetMat.width() + " , " + targetMat.height() + "  ,  " + roiRect);
            RoiMat = new Mat(targetMat, roiRect);
        }
        else
        {
            RoiMat = targetMat;
        }

        targetMat = RoiMat;
        // Default interpolation can give mask edge pixels values between 0 and 255; copyTo treats
        // any nonzero mask value as selected.
        Imgproc.resize(targetMat, targetMat, new Size(160, 90));
    }
    #endregion

    #region 找特征色方法
    /// <summary>
    /// Finds the colour inside the template window by its holes. ColorTrack returns 255 where the
    /// colour is absent, and that image is masked again to the window.
    /// </summary>
    public bool DetectColor(Mat srcMat, string trackColor)
    {
        bool isFoundRed = false;

        // Track is 255 for every masked pixel not in the colour range, and also outside the
        // window, where the masked copy leaves black pixels.
        Mat Track = ColorTrack(srcMat, trackColor);
        Mat targetRedMat = new Mat();
        // copyTo with a mask into a newly allocated Mat zero-fills it first, so targetRedMat is
        // 255 only where the window is not red.
        Track.copyTo(targetRedMat, targetMat);

        Mat redMat = new Mat();
        targetRedMat.copyTo(redMat);
        List<MatOfPoint> redContours = new List<MatOfPoint>();
        Mat redHrc = new Mat();
        // RETR_CCOMP lists outer boundaries and hole boundaries together, so a red patch inside
        // the window adds one contour as a hole.
        Imgproc.findContours(targetRedMat, redContours, redHrc, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);

        List<MatOfPoint> targetContours = new List<MatOfPoint>();
        Mat targetHrc = new Mat();
        // Each findContours call gets its own copy, so neither call sees changes the other made to
        // its input image.
        Imgproc.findContours(redMat, targetContours, targetHrc, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

        // Example: the window shows non-red pixels as one region with a red patch inside. That
        // gives one external contour and two CCOMP contours, so the test passes. Two separate
        // non-red areas give two external contours and fail.
        if ( redContours.Count > 1 && targetContours.Count == 1 )
        {
            isFoundRed = true;
        }

        return isFoundRed;
    }

    /// <summary>
    /// General variant: resizes to setResize, converts with COLOR_BGR2HSV, keeps pixels inside the
    /// given HSV bounds and applies the same clean-up with a 6x6 erode. Unlike the string overload,
    /// it returns 255 where the colour is present.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar)
    {
        Mat targetMat = new Mat();
        Mat hsvMat = new Mat();
        Mat redMat = new Mat();
        Mat roadMat = new Mat();

        // 调整大小
        Imgproc.resize(srcMat, targetMat, setResize);
        // 转hsv
        Imgproc.cvtColor(targetMat, hsvMat, Imgproc.COLOR_BGR2HSV);
        // 寻找特征色
        Core.inRange(hsvMat, minScalar, maxScalar, redMat);

        //去噪声
        Mat elementofCloseMat = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        // Close 7x7 fills small gaps, erode 6x6 removes specks up to about that size, and dilate
        // 14x14 grows the surviving blobs past their first extent. The final close smooths the
        // joins.
        Mat elementofOpenMat = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        Mat elementofErodeMat = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(6, 6));
        Imgproc.morphologyEx(redMat, redMat, Imgproc.MORPH_CLOSE, elementofCloseMat);
        Imgproc.erode(redMat, redMat, elementofErodeMat);
        Imgproc.dilate(redMat, redMat, elementofOpenMat);
        Imgproc.morphologyEx(redMat, redMat, Imgproc.MORPH_CLOSE, elementofCloseMat);

        return redMat;
    }

    /// <summary>
    /// Masks the frame to the template window, thresholds one named HSV range and returns the
    /// inverted result. Any name not listed uses the blue range.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, string trackColor)
    {

        Mat roadMat = new Mat();
        // Pixels outside targetMat stay zero in roadMat, so they are black in HSV and fall outside
        // every range with a positive saturation or value floor.
        srcMat.copyTo(roadMat, targetMat);
        Mat maskedMat = roadMat;
        Mat hsvMat = new Mat();
        Mat redMat = new Mat();

        // The codes differ per colour. On RGBA data, such as the Mats made from textures here,
        // COLOR_BGR2HSV swaps red and blue, so pure red (255,0,0) reads as hue 120 on OpenCV's
        // 0–179 scale, inside the red range 115–141.
        if ( trackColor == "blue" )
        {
            Imgproc.cvtColor(maskedMat, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), redMat); //蓝色

        }
        else if ( trackColor == "orange" )
        {
            Imgproc.cvtColor(maskedMat, hsvMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(hsvMat, new Scalar(49, 115, 164), new Scalar(117, 255, 255), redMat); //橙色
        }
        else if ( trackColor == "yellow" )
        {
            Imgproc.cvtColor(maskedMat, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(20, 55.78f, 239), new Scalar(60, 171.89f, 255), redMat); //黄色

        }
        else if ( trackColor == "red" )
        {
            Imgproc.cvtColor(maskedMat, hsvMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(hsvMat, new Scalar(115, 98, 0), new Scalar(141, 255, 255), redMat); //红色

        }
        else
        {
            Imgproc.cvtColor(maskedMat, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), redMat); //蓝色
        }

        //去噪声
        Mat elementofCloseMat = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        Mat elementofOpenMat = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        Mat elementofErodeMat = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        Imgproc.morphologyEx(redMat, redMat, Imgproc.MORPH_CLOSE, elementofCloseMat);
        Imgproc.erode(redMat, redMat, elementofErodeMat);
        Imgproc.dilate(redMat, redMat, elementofOpenMat);
        Imgproc.morphologyEx(redMat, redMat, Imgproc.MORPH_CLOSE, elementofCloseMat);
        // Threshold 0 with BINARY_INV turns every nonzero pixel to 0 and every zero to 255, so the
        // result marks where the colour is absent.
        Imgproc.threshold(redMat, redMat, 0, 255, Imgproc.THRESH_BINARY_INV);

        return redMat;
    }

    /// <summary>
    /// Finds the external contour with the largest area in a copy of src. Results are written to
    /// the caller's list, which is appended to and not cleared.
    /// </summary>
    public void FindMaxContours(Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea)
    {
        //找外形数据
        double area = 0;
        double maxcontoursArea = 0;
        Mat hierarchy = new Mat();
        Mat maxMat = new Mat();
        src.copyTo(maxMat);
        int index = 0;
        // RETR_EXTERNAL ignores holes, so a ring counts by its outer boundary only.
        Imgproc.findContours(maxMat, contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE); //取最外层完成
        if ( contours.Count > 0 )
        {
            float[] radius = new float[1];
            Point center = new Point();
            List<MatOfPoint2f> contours_poly = new List<MatOfPoint2f>();
            for ( int i = 0; i < contours.Count; ++i )
            {
                MatOfPoint2f temp = new MatOfPoint2f(contours[i].toArray());
                contours_poly.Add(temp);
                area = Imgproc.contourArea(contours[i]);
                // The strict comparison keeps the first of equal areas. With no contours, or only
                // zero-area ones, the outputs stay index 0 and area 0, so callers must check
                // maxArea before using the index.
                if ( area > maxcontoursArea )
                {
                    maxcontoursArea = area;
                    index = i;
                }
            }

        }
        maxArea = maxcontoursArea;
        maxIndex = index;

    }
    #endregion

    public void PlayModelAnimation()
    {
    }

    /// <summary>
    /// Runs once per detection, from jdtModelAnimationContorl. It tells the phone to stop
    /// streaming, ends detection and schedules the reveal.
    /// </summary>
    public void ColorFoundedFunc()
    {
        // ScanOver clears getTexture and sends "scan over", so the server's silence timer stops
        // counting.
        if ( camServer != null )
        {
            camServer.ScanOver();
        }
        foundedTagetColor = true;
        targetPlane.SetActive(false);

        // Each delay counts from this call on its own: effect1 and modelCamera at 0 s, model at 1
        // s, effect2 on at 3.8 s, effect4 off at 9 s, effect4 on at 21 s and effect2 off at 22 s.
        StartCoroutine(WaitForSetActive(effect1, true, 0f));
        StartCoroutine(WaitForSetActive(effect2, true, 3.8f));
        StartCoroutine(WaitForSetActive(effect4, true, 21f));
        StartCoroutine(WaitForSetActive(effect2, false, 22));
        StartCoroutine(WaitForSetActive(effect4, false, 9));
        StartCoroutine(WaitForSetActive(modelCamera, true, 0f));
        StartCoroutine(WaitForSetActive(model, true, 1f));
        print("ColorFoundedFunc !!!!!!!!!");
    }

    IEnumerator WaitForPlayAS(AudioSource audioSource, float second)
    {
        yield return new WaitForSeconds(second);
        audioSource.Play();
    }

    /// <summary>
    /// Runs on this MonoBehaviour, so a pending change is dropped if this GameObject is deactivated
    /// or destroyed first.
    /// </summary>
    IEnumerator WaitForSetActive(GameObject go, bool act, float second)
    {
        yield return new WaitForSeconds(second);
        go.SetActive(act);
    }

    /// <summary>
    /// Acts only when the base-layer state changes, judged by fullPathHash, so a long state raises
    /// its flag once per entry rather than once per frame.
    /// </summary>
    public void modelAnimationContorl()
    {
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        if ( modelAniStateIndex == modelAniState.fullPathHash ) return;

        // Entering "yidong" marks the intro as finished, and Update starts the game on its next
        // pass.
        if ( modelAniState.IsName("yidong") )
        {
            isModelShowOver = true;
        }

        modelAniStateIndex = modelAniState.fullPathHash;
    }

    /// <summary>
    /// Same change-detection scheme for jdtModel. Entering "over" calls ColorFoundedFunc, which
    /// sets foundedTagetColor, after which Update stops calling this method.
    /// </summary>
    public void jdtModelAnimationContorl()
    {
        jdtAniState = jdtModel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        if ( jdtAniStateIndex == jdtAniState.fullPathHash ) return;

        if ( jdtAniState.IsName("over") )
        {
            ColorFoundedFunc();
        }

        jdtAniStateIndex = jdtAniState.fullPathHash;

    }

    /// <summary>
    /// Plays a named clip on gameAS. justPlay true interrupts whatever is playing; false only
    /// starts the clip when gameAS is idle.
    /// </summary>
    public void GameAudioPlay(string AudioName, bool justPlay)
    {
        // PlayerController asks for "yidong" with false on every physics step while an arrow is
        // held, so the step sound is not restarted each step. Catches pass true, so "daojuchufa"
        // and "xiao" cut in at once.
        if ( gameAS.isPlaying )
        {
            if ( justPlay )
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
    /// AddListener stacks, so this must run once per load. Each loader path, the bundle error path
    /// included, calls it exactly once.
    /// </summary>
    public void SetBtnFunc()
    {
        quitBtn.GetComponent<Button>().onClick.AddListener(quitBtnEneter);
        cancelBtn.GetComponent<Button>().onClick.AddListener(cancelBtnEneter);
    }

    /// <summary>
    /// Leaves the lesson: the quit button, Escape on the camera-lost panel, a failed UI bundle
    /// download and ScoreMananger's quit button via SendMessage all end here.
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
        // show quitImg
        quitImg.SetActive(true);
    }

    public void cancelBtnEneter()
    {
        // hide quitImg
        quitImg.SetActive(false);
    }

    /// <summary>
    /// Frees assets over a few frames before switching scenes, so the level scene starts after
    /// unused memory has been released.
    /// </summary>
    IEnumerator UnloadResources()
    {
        if ( resBundle != null && resBundle.assetBundle != null )
        {
            // Unload(false) drops the bundle data but keeps objects already loaded from it alive
            // until the scene change destroys them.
            resBundle.assetBundle.Unload(false);
            yield return null;
        }
        resources = null;
        // Releases assets that no longer have references, such as textures and clips held only by
        // the cleared fields.
        Resources.UnloadUnusedAssets();
        yield return null;
        // The level scene can read this flag to know it was entered from a game rather than
        // started fresh.
        PlayerPrefs.SetString(isGameBackToLevelStr, "true");
        SceneManager.LoadScene("LevelSG");
    }

    /// <summary>
    /// Copies shared configuration from the GameObjMagSG component on the same GameObject, then
    /// starts the asset and UI loaders. A missing GameObjMagSG leaves the reference null, and the
    /// GetType call below throws.
    /// </summary>
    private void GetGameObjectFromManager()
    {
        // Matches by runtime type name, so a later match on the same object replaces an earlier
        // one.
        foreach ( var comp in this.GetComponents<Component>() )
        {
            if ( comp.GetType().Name == "GameObjMagSG" )
            {
                gameObjectManagerComp = comp;
            }
        }

        // GetFields returns only public fields, so only public fields with identical names on both
        // types are linked; a value whose type does not fit the target field makes SetValue throw.
        var CompFiles = gameObjectManagerComp.GetType().GetFields();
        var thisCompFiles = this.GetType().GetFields();

        foreach ( var m in CompFiles )
        {
            foreach ( var tm in thisCompFiles )
            {
                if ( m.Name == tm.Name )
                {
                    // These two names are copied only when their value is a non-empty string, so
                    // inspector defaults survive a blank source; a null value throws on ToString.
                    if ( m.Name == "ResDownLoadPath" || m.Name == "ddGuideModelPath" )
                    {
                        if ( m.GetValue(gameObjectManagerComp).ToString() != string.Empty )
                        {
                            tm.SetValue(this, m.GetValue(gameObjectManagerComp));
                        }
                    }
                    else
                    {
                        tm.SetValue(this, m.GetValue(gameObjectManagerComp));
                    }
                }
            }
        }

        // Only one model loader runs. Both set loadingOver and hide loadingImg only after every
        // asset has loaded.
        if ( !resourceDownload )
        {
            StartCoroutine(LoadingModelFromAssetBundle());
        }
        else
        {
            StartCoroutine(LoadingModelFromResource());
        }
        // The UI loader runs at the same time as the model loader, and gameUI stays inactive until
        // GameControl adds ScoreMananger.
        StartCoroutine(LoadingGameUIPrefab());
    }


    /// <summary>
    /// Loads and instantiates the game UI prefab, either from its own AssetBundle or from
    /// Resources, and parks it under the quit panel's parent, inactive.
    /// </summary>
    IEnumerator LoadingGameUIPrefab()
    {
        // Waits one frame, so the model loader starts first and, on the bundle path, resBundle is
        // already assigned.
        yield return null;
        if ( !resourceDownload )
        {
            // URL comes from aBURLJd, which the model loader fills from PlayerPrefs when it was
            // not copied in; the one-frame wait above gives that time to happen.
            string ResDownLoadPath = aBURLJd["GAMESG"]["GAMEUI"].ToString();
            if ( abLocalDownload )
            {
                ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggameui";
            }
            // Version 1 is fixed, so a cached copy is reused as long as the version stays 1.
            WWW gameuiBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
            yield return gameuiBundle;
            // On a failed download it waits for the lesson bundle to finish, then leaves the
            // scene, since the game cannot run without its UI.
            if ( gameuiBundle.error != null )
            {
                Debug.Log("gameuiBundle 加载 出错  !!!!!");
                while (!resBundle.isDone) yield return null;
                quitBtnEneter();
                yield break;
            }

            AssetBundleRequest modelPrebReq = gameuiBundle.assetBundle.LoadAssetAsync("gameUI", typeof(GameObject));
            yield return modelPrebReq;
            UnityEngine.Object modelPreb = modelPrebReq.asset;

            // Created inactive so ScoreMananger's Awake and OnEnable wait until GameControl has
            // set its gameManager field.
            gameUI = Instantiate(modelPreb) as GameObject;
            gameUI.SetActive(false);
            yield return null;
            modelPreb = null;
            // Assigning transform.parent keeps the world position, so local position and scale are
            // reset explicitly afterwards.
            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0, 0, 0);
            gameUI.transform.localScale = new Vector3(1, 1f, 1f);

            // Unload(false) releases the bundle file while the instantiated UI stays alive.
            gameuiBundle.assetBundle.Unload(false);
        }
        else
        {
            // Resources variant of the same UI setup, with a path that does not depend on the
            // lesson number.
            this.modelPreb = Resources.Load("SGGame/GameUI/gameUI", typeof(GameObject));
            gameUI = Instantiate(this.modelPreb) as GameObject;
            gameUI.SetActive(false);
            yield return null;
            this.modelPreb = null;
            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0, 0, 0);
            gameUI.transform.localScale = new Vector3(1, 1f, 1f);
        }
    }

    /// <summary>
    /// Resources loader for lesson 14. It spreads loading over frames with yield return null and
    /// must finish in full, because Update, SetTargetRect and the controllers read every asset it
    /// fills.
    /// </summary>
    IEnumerator LoadingModelFromResource()
    {
        //load model && create GameObj
        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/bbang_1011", typeof(GameObject));
        // The main model stays active and is parented to modelCamera at a fixed local pose. Bear,
        // Background and the ice template start inactive until gameplay.
        model = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;
        model.transform.parent = modelCamera.transform;
        model.transform.localPosition = new Vector3(0, -0.135f, 0.8f);
        model.transform.localEulerAngles = new Vector3(0, 180, 0);
        model.transform.localScale = new Vector3(1, 1, 1);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/bbang_x2", typeof(GameObject));
        Bear = Instantiate(modelPreb) as GameObject;
        Bear.SetActive(false);
        yield return null;
        modelPreb = null;
        Bear.transform.parent = modelCamera.transform;
        Bear.transform.localPosition = new Vector3(0, -0.085f, 0.8f);
        Bear.transform.localEulerAngles = new Vector3(0, -180, 0);
        Bear.transform.localScale = new Vector3(1, 1, 1);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/BackGround", typeof(GameObject));
        Background = Instantiate(modelPreb) as GameObject;
        Background.SetActive(false);
        yield return null;
        modelPreb = null;
        Background.transform.parent = modelCamera.transform;
        Background.transform.localPosition = new Vector3(0, 0f, 20f);
        Background.transform.localEulerAngles = new Vector3(90, 180, 0);
        Background.transform.localScale = new Vector3(1.6f, 1f, 0.9f);


        // The ice instance is an inactive template parked at (-1,-1,-1); BearController clones it
        // for each falling item, and the template itself never moves.
        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/bbang_x1", typeof(GameObject));
        ice = Instantiate(modelPreb) as GameObject;
        ice.SetActive(false);
        yield return null;
        modelPreb = null;
        ice.transform.parent = modelCamera.transform;
        ice.transform.localPosition = new Vector3(-1, -1, -1);
        ice.transform.localEulerAngles = new Vector3(0, 180, 0);
        ice.transform.localScale = new Vector3(1, 1f, 1f);

        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        /// target t1.jpg
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/t1", typeof(Texture2D));
        yield return null;
        targetImgTexture[0] = resources as Texture2D;
        resources = null;
        yield return null;

        /// obj objImg
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/objImg", typeof(Sprite));
        yield return null;
        objSprite = resources as Sprite;
        resources = null;
        yield return null;

        /// target t3.png
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/t3", typeof(Texture2D));
        yield return null;
        targetImgTexture[2] = resources as Texture2D;
        resources = null;
        yield return null;

        //load audio && add dictionary
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/xiao", typeof(AudioClip));
        yield return null;
        AudioClip audio9 = resources as AudioClip;
        resources = null;
        yield return null;
        // Resources.Load returns null for a missing path, and then reading name throws. Keys are
        // the clip names, so the load order does not matter.
        audioDict.Add(audio9.name, audio9);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/zhichulai", typeof(AudioClip));
        yield return null;
        AudioClip audio1 = resources as AudioClip;
        resources = null;
        yield return null;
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

        // set audio source
        bgmAS.clip = audioDict[audio6.name];
        // The music source gets "bgm" now but plays only when the intro ends; gameAS starts out
        // with "zhichulai" until Update swaps in "try".
        gameAS.clip = audioDict[audio1.name];

        // Buttons are wired only after the assets exist, because the quit path unloads them.
        SetBtnFunc();

        // From here Update runs detection. The template is assigned below in the same frame, so
        // targetPlane shows t1 by the time frames arrive.
        loadingOver = true;


        // ServerForCamera.SendTargetImg later reads this texture back and encodes it as PNG, which
        // needs the texture to be CPU-readable.
        targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];
        loadingImg.SetActive(false);
    }

    /// <summary>
    /// AssetBundle loader for lesson 14, with the same objects, poses and clips as the Resources
    /// loader. Prefabs load asynchronously; textures and clips load with synchronous LoadAsset
    /// calls.
    /// </summary>
    IEnumerator LoadingModelFromAssetBundle()
    {
        // Falls back to the JSON stored in PlayerPrefs when GetGameObjectFromManager did not
        // supply the URL table; invalid or empty JSON makes JsonMapper throw.
        if ( aBURLJd == null )
        {
            aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));
        }

        print("openedLessonNum:  " + openedLessonNum);
        // For lesson 14 this reads ["GAMESG"]["AB14"].
        string ResDownLoadPath = aBURLJd["GAMESG"]["AB" + openedLessonNum].ToString();
        if ( abLocalDownload )
        {
            ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggame" + openedLessonNum + "ab";
        }
        resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
        yield return resBundle;
        // On error the loading image is hidden and buttons are wired so the player can quit, but
        // loadingOver stays false and the game never starts.
        if ( resBundle.error != null )
        {
            Debug.Log("ab 加载 出错  !!!!!   " + resBundle.error);
            SetBtnFunc();
            loadingImg.SetActive(false);
            yield break;
        }
        // After the WWW has been yielded this is already true; the check only guards the asset
        // reads below.
        if ( resBundle.isDone )
        {

            // Asset names inside the bundle match the Resources file names, so both paths produce
            // identical objects.
            AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("bbang_1011", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            model = Instantiate(modelPreb) as GameObject;
            yield return null;
            modelPreb = null;
            model.transform.parent = modelCamera.transform;
            model.transform.localPosition = new Vector3(0, -0.135f, 0.8f);
            model.transform.localEulerAngles = new Vector3(0, 180, 0);
            model.transform.localScale = new Vector3(1, 1, 1);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("bbang_x2", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            Bear = Instantiate(modelPreb) as GameObject;
            Bear.SetActive(false);
            yield return null;
            modelPreb = null;

            Bear.transform.parent = modelCamera.transform;
            Bear.transform.localPosition = new Vector3(0, -0.085f, 0.8f);
            Bear.transform.localEulerAngles = new Vector3(0, -180, 0);
            Bear.transform.localScale = new Vector3(1, 1, 1);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("BackGround", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            Background = Instantiate(modelPreb) as GameObject;
            Background.SetActive(false);
            yield return null;
            modelPreb = null;

            Background.transform.parent = modelCamera.transform;
            Background.transform.localPosition = new Vector3(0, 0f, 20f);
            Background.transform.localEulerAngles = new Vector3(90, 180, 0);
            Background.transform.localScale = new Vector3(1.6f, 1f, 0.9f);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("bbang_x1", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            ice = Instantiate(modelPreb) as GameObject;
            ice.SetActive(false);
            yield return null;
            modelPreb = null;

            ice.transform.parent = modelCamera.transform;
            ice.transform.localPosition = new Vector3(-1, -1, -1);
            ice.transform.localEulerAngles = new Vector3(0, 180, 0);
            ice.transform.localScale = new Vector3(1, 1, 1);

            modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

            /// target t1
            resources = resBundle.assetBundle.LoadAsset("t1", typeof(Texture2D));
            yield return null;
            targetImgTexture[0] = resources as Texture2D;
            resources = null;
            yield return null;

            /// obj objImg
            resources = resBundle.assetBundle.LoadAsset("objImg", typeof(Sprite));
            yield return null;
            objSprite = resources as Sprite;
            resources = null;
            yield return null;

            /// target t3.png
            resources = resBundle.assetBundle.LoadAsset("t3", typeof(Texture2D));
            yield return null;
            targetImgTexture[2] = resources as Texture2D;
            resources = null;
            yield return null;

            //load audio && add dictionary
            resources = resBundle.assetBundle.LoadAsset("daojuchufa", typeof(AudioClip));
            yield return null;
            AudioClip audiodaoju1 = resources as AudioClip;
            resources = null;
            yield return null;
            // Clips are added in a different order than on the Resources path; the dictionary is
            // keyed by clip name, so lookups behave the same.
            audioDict.Add(audiodaoju1.name, audiodaoju1);

            resources = resBundle.assetBundle.LoadAsset("zhichulai", typeof(AudioClip));
            yield return null;
            AudioClip audio1 = resources as AudioClip;
            print("audio1: " + audio1);
            resources = null;
            yield return null;
            audioDict.Add(audio1.name, audio1);

            resources = resBundle.assetBundle.LoadAsset("xiao", typeof(AudioClip));
            yield return null;
            AudioClip audio9 = resources as AudioClip;
            print("audio9: " + audio9);
            resources = null;
            yield return null;
            audioDict.Add(audio9.name, audio9);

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

            // set audio source
            bgmAS.clip = audioDict[audio6.name];
            // Same initial clips as the Resources path: "bgm" for music and "zhichulai" for game
            // sounds.
            gameAS.clip = audioDict[audio1.name];

            SetBtnFunc();

            // Set before the final one-frame wait, so Update may start detecting one frame before
            // the loading image disappears.
            loadingOver = true;

            targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];
            yield return null;
            loadingImg.SetActive(false);
            // Unload(false) frees the bundle file but keeps the instantiated models, textures and
            // clips. UnloadResources later checks resBundle again when leaving.
            resBundle.assetBundle.Unload(false);
            print("AB loadingOver");
        }
    }

    /// <summary>
    /// Called once from Update. GameControl goes onto this manager's GameObject so that SendMessage
    /// calls sent to gameManager from ScoreMananger reach it.
    /// </summary>
    public void AddComponentToModel()
    {
        // Bear and model exist by now, because this runs only after loadingOver and the model
        // intro.
        model.AddComponent<PlayerController>();
        Bear.AddComponent<BearController>();
        // GameControl.Start sets the static gameControl that every controller checks for
        // isGameOver.
        gameObject.AddComponent<GameControl>();
        Bear.SetActive(true);
        Background.SetActive(true);
    }

    /// <summary>
    /// Moves the main model sideways with the arrow keys, one fixed step per physics tick.
    /// </summary>
    public class PlayerController : MonoBehaviour
    {
        // Update is called once per frame
        void FixedUpdate()
        {
            // After GreatEnding or GameOver the model stops responding.
            if ( GameControl.gameControl.isGameOver ) return;

            if ( Input.GetKey(KeyCode.LeftArrow) )
            {
                // Translate uses local space, and the model is turned 180° about Y, so +x local
                // points left on screen. Each step moves 0.01 / 3 ≈ 0.0033 units, about 0.17 units
                // per second at the default 0.02 s physics step.
                transform.Translate(Vector3.right * 0.01f / 3f);
                // Passes false so the move sound is not restarted on every step the key is held.
                SGGameManager14.Instance.GameAudioPlay("yidong", false);
            }
            if ( Input.GetKey(KeyCode.RightArrow) )
            {
                transform.Translate(Vector3.left * 0.01f / 3f);
                SGGameManager14.Instance.GameAudioPlay("yidong", false);
            }
        }
    }

    /// <summary>
    /// Spawns a falling copy of the ice template above the catch area about every two seconds until
    /// the game ends.
    /// </summary>
    public class BearController : MonoBehaviour
    {
        float timer;

        void Start()
        {
            timer = 0f;
        }

        // Update is called once per frame
        void FixedUpdate()
        {
            if ( GameControl.gameControl.isGameOver ) return;
            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the timer counts
            // physics time.
            timer += Time.deltaTime;
            if ( timer > 2f )
            {
                // Cloning the inactive template gives an inactive copy, which is then activated
                // and placed.
                GameObject iceModel = GameObject.Instantiate(SGGameManager14.Instance.ice);
                iceModel.SetActive(true);
                // Parented to the Bear's parent, which is modelCamera, so the copy shares the
                // model's local coordinate space.
                iceModel.transform.SetParent(transform.parent);
                // The integer Range excludes its upper bound, giving -26 to 26, then divided by
                // 100: x lies in -0.26 to 0.26. A draw of 13 places the item at x 0.13, with y
                // fixed at 0.25.
                iceModel.transform.localPosition = new Vector3(UnityEngine.Random.Range(-26, 27) / 100f, 0.25f, 0.8f);
                iceModel.transform.localEulerAngles = new Vector3(0, 180, 0);
                iceModel.transform.localScale = new Vector3(1, 1, 1);
                iceModel.AddComponent<IceController>();
                timer = 0f;
            }
        }
    }

    /// <summary>
    /// Drives one falling item: it drops, melts if missed, or flies to the Bear and scores if it
    /// reaches the model's catch zone.
    /// </summary>
    public class IceController : MonoBehaviour
    {
        private bool isFlyToBear;
        private bool isEatEnd;
        private Vector3 eatIcePos;
        void Start()
        {
            // The landing point beside the Bear is taken once at spawn, 0.06 to the right and 0.01
            // above the Bear's local position.
            eatIcePos = new Vector3(SGGameManager14.Instance.Bear.transform.localPosition.x + 0.06f, SGGameManager14.Instance.Bear.transform.localPosition.y + 0.01f, SGGameManager14.Instance.Bear.transform.localPosition.z);
        }

        // Update is called once per frame
        void FixedUpdate()
        {
            // Ending the game clears every falling item on the next physics step.
            if ( GameControl.gameControl.isGameOver )
            {
                Destroy(gameObject);
                return;
            }

            // Below y -0.11 the item has been missed: this component turns off, the melt trigger
            // fires and the object is destroyed one second later.
            if ( transform.localPosition.y < -0.11f )
            {
                gameObject.GetComponent<IceController>().enabled = false;
                gameObject.GetComponent<Animator>().SetTrigger("ronghua");
                Destroy(gameObject, 1f);
            }
            else
            {
                // Falls 0.001 units per step. From the spawn height of 0.25 to the catch zone top
                // at -0.06 takes 310 steps, about 6.2 s at the default physics step.
                transform.Translate(0, -0.001f, 0f);//移动
            }

            // Catch window: y between -0.11 and -0.06, and x within 0.045 of the model. For a
            // model at x 0.10, an item at 0.13 differs by 0.03 and is caught; one at 0.16 is not.
            if ( transform.localPosition.y > -0.11f )
            {
                if ( transform.localPosition.y < -0.06f )
                {
                    if ( !isFlyToBear )
                    {
                        // isFlyToBear is latched, so a caught item fires the catch sound and
                        // triggers only once.
                        if ( transform.localPosition.x > SGGameManager14.Instance.model.transform.localPosition.x - 0.045f )
                        {
                            if ( transform.localPosition.x < SGGameManager14.Instance.model.transform.localPosition.x + 0.045f )
                            {
                                SGGameManager14.Instance.GameAudioPlay("daojuchufa", true);
                                SGGameManager14.Instance.model.GetComponent<Animator>().SetTrigger("chufa");
                                gameObject.GetComponent<Animator>().SetTrigger("chufa");
                                isFlyToBear = true;
                            }
                        }
                    }

                }
            }


            // Each step after the catch, the position moves 10% of the remaining distance toward
            // the landing point, overriding the downward Translate.
            if ( isFlyToBear )
            {
                transform.localPosition = Vector3.Lerp(transform.localPosition, eatIcePos, 0.1f);
                // With isEatEnd as a latch, this branch acts once: on the first flight step, while
                // still more than 0.0001 away, it adds one point, plays "xiao", triggers "eat" on
                // the item and the Bear, and schedules destruction one second later.
                if ( Vector3.Distance(transform.localPosition, eatIcePos) > 0.0001f )
                {
                    if ( !isEatEnd )
                    {
                        SGGameManager14.ScoreMananger.Instance.addPoint();
                        gameObject.GetComponent<Animator>().SetTrigger("eat");
                        SGGameManager14.Instance.GameAudioPlay("xiao", true);
                        SGGameManager14.Instance.Bear.GetComponent<Animator>().SetTrigger("eat");
                        isEatEnd = true;
                        Destroy(gameObject, 1f);
                    }
                    //Score add
                }
            }

        }
    }

    /// <summary>
    /// Score and timer logic for the game UI. GameControl adds it at runtime to the inactive
    /// gameUI, and it finds its child objects by name.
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
        bool greatEnding;

        /// <summary>
        /// Because gameUI is inactive when this component is added, Unity delays Awake until
        /// activation, so gameManager is already set for SetValue.
        /// </summary>
        void Awake()
        {
            Instance = this;
            // Binds fields before the buttons are wired, since win_quite and win_again come from
            // that binding.
            SetValue();
            win_quite.GetComponent<Button>().onClick.AddListener(QuitBtnEnter);
            win_again.GetComponent<Button>().onClick.AddListener(AgainBtnEnter);
            isGameStart = true;
        }

        /// <summary>
        /// Each time the UI is enabled, points reset to zero and a new 60 second round starts.
        /// </summary>
        void OnEnable()
        {
            point = 0;
            pointText.GetComponent<Text>().text = point.ToString();
            scoreText.GetComponent<Text>().text = point.ToString();
            StartGame();
        }

        /// <summary>
        /// Sets up a slider running from 0 to 60 seconds and hides the win panel before the
        /// countdown starts.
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
        /// Takes 0.1 s off the slider every 0.1 s, so a round lasts at least 60 s of game time;
        /// WaitForSeconds resumes on frame boundaries, so real time is slightly longer.
        /// </summary>
        IEnumerator CountDownTime()
        {
            while ( timeSlider.GetComponent<Slider>().value > 0 )
            {
                yield return new WaitForSeconds(0.1f);
                // Clearing isGameStart pauses the countdown without ending the coroutine.
                if ( isGameStart )
                {
                    timeSlider.GetComponent<Slider>().value -= 0.1f; ;
                }
            }
            yield return null;
            // Two or more points count as a great ending: the manager's GameObject gets
            // "GreatEnding", which GameControl handles, and the win panel follows five seconds
            // later.
            if ( point > 1 ) { greatEnding = true; }
            if ( greatEnding )
            {
                // SendMessage calls every method with this name on all components of the manager's
                // GameObject, private methods included.
                gameManager.SendMessage("GreatEnding");
                yield return new WaitForSeconds(5f);
            }
            // Sends "GameOver" to the manager object, shows the win panel, starts the star reveal
            // and selects the again button for remote control.
            GameOver();
        }

        /// <summary>
        /// Ends the round: GameControl.GameOver sets isGameOver, which stops the controllers, and
        /// the win panel selects the again button.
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
        /// Never goes below zero; both score labels are kept in step with point.
        /// </summary>
        public void subPoint()
        {
            if ( point > 0 )
            {
                point--;
                pointText.GetComponent<Text>().text = point.ToString();
                scoreText.GetComponent<Text>().text = point.ToString();
            }

        }

        /// <summary>
        /// Stars by score: 0 gives 0; 1–9 gives 1; 10–13 gives 2; 14–16 gives 3; 17–19 gives 4; 20
        /// or more gives 5. For example 15 points show three stars.
        /// </summary>
        public void showStar()
        {
            //星星
            print("point: " + point);
            // 0-5 score add
            if ( point == 0 )
            {
                StartCoroutine(SetStar(0));
            }
            else if ( point > 0 && point < 10 )
            {
                StartCoroutine(SetStar(1));
            }
            else if ( point >= 10 && point < 14 )
            {
                StartCoroutine(SetStar(2));
            }
            else if ( point >= 14 && point < 17 )
            {
                StartCoroutine(SetStar(3));
            }
            else if ( point >= 17 && point < 20 )
            {
                StartCoroutine(SetStar(4));
            }
            else
            {
                StartCoroutine(SetStar(5));
            }
        }

        /// <summary>
        /// Reloads the active scene, which rebuilds the manager and reloads all assets from the
        /// start.
        /// </summary>
        void AgainBtnEnter()
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// Sends the quit to the manager object by name, reaching SGGameManager14.quitBtnEneter.
        /// </summary>
        void QuitBtnEnter()
        {
            gameManager.SendMessage("quitBtnEneter");
        }

        /// <summary>
        /// Hides every star child, then shows the first level children one per second. The score
        /// object needs at least as many children as the level, or GetChild throws.
        /// </summary>
        IEnumerator SetStar(int level)
        {
            for ( int k = 0; k < score.transform.childCount; k++ )
            {
                score.transform.GetChild(k).gameObject.SetActive(false);
            }
            // Index i turns on child i, so stars appear in child order.
            for ( int i = 0; i < level; i++ )
            {
                yield return new WaitForSeconds(1f);
                score.transform.GetChild(i).gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Reflection binding: each public field typed exactly GameObject is set to a descendant,
        /// inactive ones included, whose name equals the field name or the name plus "(Clone)".
        /// Fields with no matching child keep their earlier value.
        /// </summary>
        void SetValue()
        {
            var childrenObj = this.gameObject.GetComponentsInChildren<Transform>(true);
            for ( int i = 0; i < childrenObj.Length; i++ )
            {
                var OriginFiles = this.GetType().GetFields();
                foreach ( var OField in OriginFiles )
                {
                    // Only exact GameObject-typed fields can match, so Sprite and other fields are
                    // never bound here.
                    if ( OField.FieldType == childrenObj[i].gameObject.GetType() )
                    {
                        // When several descendants share a name, the last one in the traversal
                        // wins.
                        if ( childrenObj[i].name == OField.Name || childrenObj[i].name == OField.Name + "(Clone)" )
                        {
                            OField.SetValue(this, childrenObj[i].gameObject);
                        }
                    }
                }
            }

            // The sprite comes from the manager's loader, so the UI shows the lesson's object
            // image in both slots.
            objSprite = gameManager.GetComponent<SGGameManager14>().objSprite;
            objectImg.GetComponent<Image>().sprite = objSprite;
            objImg.GetComponent<Image>().sprite = objSprite;
            // Takes the quit panel from GameControl, which received it by reflection from the
            // manager.
            quitImg = gameManager.GetComponent<GameControl>().quitImg;
        }
    }

    /// <summary>
    /// Game-state holder added to the manager's GameObject. It shares references with the manager,
    /// builds the score UI and receives GreatEnding and GameOver from ScoreMananger.
    /// </summary>
    public class GameControl : MonoBehaviour
    {
        /// <summary>
        /// Every controller reads isGameOver through this static, set in Start.
        /// </summary>
        public static GameControl gameControl;
        public Mat rgbaMat;

        private CascadeClassifier cascade;
        private MatOfRect faces;
        private Rect[] faceRects;
        private Texture2D texture;
        private Color32[] colors;
        private Color32[] faceColors;

        // model setting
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
        private Component SGGameManager;

        private int tempAniStateInt;
        private float rgTime = 0f;
        private bool inited;
        private bool isModelMoving;
        public bool isGameOver;
        private int tempDirect;
        Point center = new Point(0.5, 0.5);

        /// <summary>
        /// Copies shared fields before InitGameUI runs, since that coroutine needs gameUI.
        /// </summary>
        void Start()
        {
            gameControl = this;
            // Copies same-named public fields from the manager: model, modelCamera, gameUI,
            // quitImg, audioDict, objSprite, gameAS and faceMaterial. These are shared references,
            // so audioDict is the manager's own dictionary.
            GetGameObjectFromManager();
            Screen.sleepTimeout = -1;
            rgbaMat = new Mat();

            rgTime = 0f;
            // Builds the score UI one frame later, by which time the GameObject copy is complete.
            StartCoroutine(InitGameUI());

        }

        void Update()
        {
            if ( !inited ) return;
        }

        /// <summary>
        /// Reached through SendMessage when a round ends with two or more points. It freezes play,
        /// centres the model, triggers "shengli" on model and Bear and plays "greatending".
        /// </summary>
        void GreatEnding()
        {
            print("GreatEnding!!!!!!!");
            // Setting this first stops player input and bear spawning, and makes falling items
            // destroy themselves on their next step.
            isGameOver = true;
            model.transform.localPosition = new Vector3(0, -0.09f, 0.8f);
            model.GetComponent<Animator>().SetTrigger("shengli");
            SGGameManager14.Instance.Bear.GetComponent<Animator>().SetTrigger("shengli");
            gameAS.clip = audioDict["greatending"];
            gameAS.Play();
        }

        /// <summary>
        /// Reached through SendMessage, directly or five seconds after GreatEnding. It hides the
        /// quit panel and the model behind the win panel.
        /// </summary>
        void GameOver()
        {
            isGameOver = true;
            print("GameOver!!!!!!!!");
            quitImg.SetActive(false);
            model.SetActive(false);
        }

        /// <summary>
        /// Adds ScoreMananger while gameUI is still inactive and sets gameManager before
        /// activation, so the delayed Awake sees it.
        /// </summary>
        IEnumerator InitGameUI()
        {
            yield return null;
            // The manager's GameObject becomes the target of every SendMessage that ScoreMananger
            // sends.
            scoreMananger = gameUI.AddComponent<ScoreMananger>();
            scoreMananger.gameManager = gameObject;
            gameUI.SetActive(true);
        }

        /// <summary>
        /// Follows base-layer state changes of the model by fullPathHash, in the same way as the
        /// manager's animation checks; entering "chenggong" is detected but does nothing.
        /// </summary>
        void AniamtorCheck()
        {
            gameAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

            if ( tempAniStateInt == gameAniState.fullPathHash ) return;

            if ( gameAniState.IsName("chenggong") )
            {

            }

            tempAniStateInt = gameAniState.fullPathHash;

        }

        /// <summary>
        /// Random delay with a built-in pause: a result of 1.2 or more is always followed by
        /// exactly 4. Trace: after a return of 1.3 the next call returns 4; the call after that
        /// draws a new value in 0 to 1.5, and a draw of 1.2 or more again returns 4.
        /// </summary>
        public float GetInitTime()
        {
            // 4f is only ever assigned as a literal, so the exact float comparison is reliable.
            if ( rgTime == 4f )
            {
                rgTime = UnityEngine.Random.Range(0f, 1.5f);
            }

            // Any value of 1.2 or more, whether from the previous call or from the line above,
            // becomes 4; lower values are replaced by a fresh draw.
            if ( rgTime >= 1.2f )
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

        //findobj
        private void GetGameObjectFromManager()
        {
            // Matches any component whose type name contains "SGGameManager", so the same code
            // serves every lesson's manager; the last match wins.
            foreach ( var comp in this.GetComponents<Component>() )
            {
                if ( comp.GetType().Name.Contains("SGGameManager") )
                {
                    SGGameManager = comp;
                }
            }

            // GetFields returns only public fields, and a field is copied only when the names
            // match and the value fits the target type.
            var CompFiles = SGGameManager.GetType().GetFields();
            var thisCompFiles = this.GetType().GetFields();

            foreach ( var m in CompFiles )
            {
                foreach ( var tm in thisCompFiles )
                {
                    if ( m.Name == tm.Name )
                    {
                        if ( m.Name == "ResDownLoadPath" || m.Name == "ddGuideModelPath" )
                        {
                            if ( m.GetValue(SGGameManager).ToString() != string.Empty )
                            {
                                tm.SetValue(this, m.GetValue(SGGameManager));
                            }
                        }
                        else
                        {
                            tm.SetValue(this, m.GetValue(SGGameManager));
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// TCP server that takes images and text commands from one phone at a time. Accept runs on a
    /// thread-pool callback and hands over to Update on the main thread through
    /// firstClientConnected.
    /// </summary>
    public class ServerForCamera : MonoBehaviour
    {
        // 用于服务器端socket监听
        private Socket serverSocket;
        private Socket serverRevSocket;
        private byte[] result;
        public GameObject serverBroadcast;
        public GameObject targetPlane;
        public GameObject GameManager;

        /// <summary>
        /// Receive buffer per Receive call; images larger than this arrive over several calls and
        /// are reassembled in que.
        /// </summary>
        public Int32 maxSize = 1024;     // 图片的最大值应该是980左右，不确定，目前设定1024缓存足够。
        //端口是1024-65535 不包括1024

        public Int32 myProt = 8885;          //端口

        /// <summary>
        /// Holds at most one client, under key 0. Every disconnect path removes key 0 before
        /// ServerReAccept starts the next accept.
        /// </summary>
        private Dictionary<int, Socket> clients = new Dictionary<int, Socket>();
        public string host = "0.0.0.0";
        public float ctime;
        public float sendingInterval = 0f;
        public UnityEngine.UI.RawImage rimg;
        private int nclientId;
        private bool needSend;
        public bool needShowShutterBtn;

        Texture2D newTexture;
        public Texture2D texture;

        public bool realTimeSending;

        public UnityEngine.UI.InputField inputSendingInterval;

        private bool _init;

        /// <summary>
        /// Adding SvrBroadcast to an active object runs its OnEnable at once, so UDP announcements
        /// start here, before the listener opens in Start.
        /// </summary>
        void Awake()
        {
            // Becoming active again later restarts broadcasting through SvrBroadcast.OnEnable.
            serverBroadcast = new GameObject("broadcast");
            serverBroadcast.transform.parent = this.gameObject.transform;
            serverBroadcast.AddComponent<SvrBroadcast>();
            // Finds the template plane by name; GameObject.Find sees only active objects, and the
            // plane is active at this point.
            targetPlane = GameObject.Find("targetPlane");

        }
        void Start()
        {
            initServer();
        }

        /// <summary>
        /// Opens the listener: a 1x1 placeholder texture, the receive buffer, then bind, listen and
        /// the first asynchronous accept.
        /// </summary>
        public void initServer()
        {
            serverBroadcast.SetActive(true);
            // Texture2D.LoadImage resizes the texture to each decoded image, so this size is only
            // a placeholder.
            texture = new Texture2D(1, 1);
            result = new byte[maxSize];
            //本机预留地址
            IPAddress ip = IPAddress.Parse(host);
            //创建负责监听的套接字，注意其中的参数；
            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            //创建包含本机ip和端口对象，实现网络连接机制
            IPEndPoint point = new IPEndPoint(ip, myProt);
            serverSocket.Bind(point);
            serverSocket.Listen(10);
            // The callback runs on a worker thread, so it only records the socket and raises a
            // flag for Update.
            serverSocket.BeginAccept(Accept, serverSocket);

            Debug.Log(string.Format("启动监听{0}成功", serverSocket.LocalEndPoint.ToString()));
        }

        public bool clientConnected;
        private bool firstClientConnected;

        /// <summary>
        /// Byte backlog for the stream. Messages are an 8-byte header (4-byte length, 4-byte type,
        /// BitConverter byte order) followed by the payload.
        /// </summary>
        public List<byte> que = new List<byte>();
        private bool clientLost;
        private bool getTexture;

        private int checkingTime;

        /// <summary>
        /// Silence counter for image frames, reset to -200 whenever an image or a disconnect
        /// occurs.
        /// </summary>
        private int time1 = -200;
        /// <summary>
        /// Main-thread protocol pump: finishes a pending accept, drains the socket, then handles
        /// every complete message in arrival order.
        /// </summary>
        private void Update()
        {
            // 當連結任務執行成功時
            if ( firstClientConnected )
            {
                // The handshake reply goes out on the main thread once the worker's flag is seen.
                firstClientConnected = false;
                sendAllClient(System.Text.Encoding.Default.GetBytes("ServerAccept"), 1);
                clientConnected = true;
            }
            // 開始資料交互

            if ( clientConnected )
            {
                // Incremented each connected frame.
                checkingTime++;
                // Moves every byte the socket already holds into que without blocking.
                tryRecv();
                // Handles all complete messages this frame; a partial message stays in que for
                // later frames.
                while ( true )
                {
                    Msg msg1 = tryGetMsg();
                    if ( msg1 == null )
                    {
                        // One count per frame that ends without a further message while streaming
                        // is on. From -200 it passes 100 after 301 such frames, about 5 s at 60
                        // fps, and the connection is then closed as lost.
                        if ( getTexture && !clientLost )
                        {
                            time1++;
                            print("time1:   " + time1);
                            if ( time1 > 100 )
                            {
                                print("disconnect!!!!   " + time1);
                                clientLost = true;
                                time1 = -200;
                                CloseSocket();
                            }
                        }
                        break;
                    }
                    //不管什么时候，服务器总是试图收集消息
                    //分类处理消息， 增强维护性
                    if ( msg1.types == 0 )
                    {
                        // Type 0 carries an encoded image. It resets the silence counter and
                        // replaces the shared texture that Update reads.
                        time1 = -200;
                        texture.LoadImage(msg1.data);
                    }
                    else if ( msg1.types == 1 )
                    {
                        // Type 1 carries a text command in the platform default encoding, matched
                        // exactly against the cases below.
                        string str = System.Text.Encoding.Default.GetString(msg1.data);
                        print(System.Text.Encoding.Default.GetString(msg1.data));
                        switch ( str )
                        {
                            // Acted on only while the broadcaster is active, so a repeated
                            // "ClientReady" on the same connection is ignored.
                            case "ClientReady":
                                //客户端Ready了，開始傳送數據
                                if ( serverBroadcast.activeSelf )
                                {
                                    // Announcements stop once a phone is ready, and deactivating
                                    // the broadcaster runs its OnDisable clean-up.
                                    serverBroadcast.SendMessage("StopBroadcast");
                                    serverBroadcast.SetActive(false);
                                    sendAllClient(System.Text.Encoding.Default.GetBytes("ServerReady"), 1);
                                    clientLost = false;
                                    GetTextureFromClient();
                                    ShowShutterBtn(needShowShutterBtn);
                                }

                                break;
                            case "take photo":
                                break;
                            // The phone asks for the template picture, which is sent back as a PNG
                            // with type 0.
                            case "GetTempletImg":
                                print("SendTargetImg!!!!");
                                SendTargetImg();
                                break;
                            // Orderly close from the phone: the socket is dropped, broadcasting
                            // resumes and a new accept starts.
                            case "clientClosed":
                                //當收到客戶端的關閉訊號
                                print("clientClosed!!!!");
                                serverRevSocket.Close();
                                clients.Remove(0);
                                clientConnected = false;
                                serverBroadcast.SetActive(true);
                                ServerReAccept();
                                break;
                            // CloseSocket already restarts broadcasting and accepting; the lines
                            // after it keep the silence counter from firing again.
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
            if ( _init )
            {
            }
        }

        /// <summary>
        /// 當server需要 回傳圖片時
        /// </summary>
        public void SendTargetImg()
        {
            // Reads back the texture the loader put on targetPlane, so it needs loading to be
            // finished and a readable texture.
            Texture2D targetImgTexture2d = targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
            print(targetImgTexture2d.format);
            // Type 0 lets the phone treat the payload as an image, just as the server does for
            // incoming frames.
            sendAllClient(targetImgTexture2d.EncodeToPNG(), 0);
        }

        /// <summary>
        /// 當server准备好，開始進行客戶端通訊
        /// </summary>
        public void GetTextureFromClient()
        {
            // Turns on the silence timer in Update as well as telling the phone to start
            // streaming.
            getTexture = true;
            sendAllClient(System.Text.Encoding.Default.GetBytes("get texture"), 1);
        }

        public void ShowShutterBtn(bool needShowShutterBtn)
        {
            if ( needShowShutterBtn )
            {
                sendAllClient(System.Text.Encoding.Default.GetBytes("show shutter button"), 1);
            }
            else
            {
                sendAllClient(System.Text.Encoding.Default.GetBytes("hide shutter button"), 1);
            }
        }

        public void StopGetTextureFromClient()
        {
            getTexture = false;
            sendAllClient(System.Text.Encoding.Default.GetBytes("stop get texture"), 1);
        }

        /// <summary>
        /// Called when detection succeeds, so the silence timer stops and the phone stops sending
        /// frames.
        /// </summary>
        public void ScanOver()
        {
            getTexture = false;
            sendAllClient(System.Text.Encoding.Default.GetBytes("scan over"), 1);
        }

        void OnGUI()
        {
        }

        /// <summary>
        /// Worker-thread callback. It stores the new client under key 0 and sets
        /// firstClientConnected; the handshake itself happens in Update.
        /// </summary>
        private void Accept(IAsyncResult iar)
        {
            Socket socket = (Socket)iar.AsyncState;
            Socket client;
            // EndAccept throws ObjectDisposedException once the listener is closed, as OnDestroy
            // does, and the callback then simply ends.
            try { client = socket.EndAccept(iar); } catch (ObjectDisposedException) { return; }
            if ( client != null )
            {
                // The lock guards the dictionary against removeClient; the main-thread paths
                // remove key 0 without it.
                lock ( clients )
                {
                    clients.Add(0, client);
                }
                Debug.Log("a new client is come.");
                // Set last in the lock-free sequence; Update reads it on the main thread to send
                // "ServerAccept".
                firstClientConnected = true;
                serverRevSocket = clients[0];
            }
        }

        /// <summary>
        /// Starts one more asynchronous accept on the same listener; each call produces at most one
        /// Accept callback.
        /// </summary>
        public void ServerReAccept()
        {
            serverSocket.BeginAccept(Accept, serverSocket);
        }

        public void CheckClienStillOn(string str)
        {
            sendAllClient(System.Text.Encoding.Default.GetBytes(str), 1);
        }

        /// <summary>
        /// Reads until the socket reports no more buffered bytes, appending exactly the received
        /// count to que.
        /// </summary>
        private void tryRecv()
        {
            // Available is checked before each Receive, so Receive never blocks the main thread
            // waiting for data.
            while ( serverRevSocket.Available > 0 )
            {
                try
                {
                    // Receive fills at most maxSize bytes; a larger image is taken across several
                    // iterations or frames.
                    Int32 len = serverRevSocket.Receive(result);
                    for ( int i = 0; i < len; ++i )
                    {
                        que.Add(result[i]);
                    }
                }
                catch ( Exception e )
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
        /// Pulls one complete message from the front of que, or returns null when the header or
        /// payload is still incomplete.
        /// </summary>
        public Msg tryGetMsg()
        {
            // Needs more than 8 bytes, so a message with an empty payload waits until at least one
            // more byte arrives.
            if ( que.Count > 8 )
            {
                byte[] lstBs = que.GetRange(0, 4).ToArray();
                Int32 len = BitConverter.ToInt32(lstBs, 0);
                byte[] typeBs = que.GetRange(4, 4).ToArray();
                Int32 types = BitConverter.ToInt32(typeBs, 0);
                // Lengths below 0 or above 16 MiB are treated as a broken stream: the connection
                // is dropped and que is cleared by CloseSocket.
                if ( len < 0 || len > 16 * 1024 * 1024 )
                {
                    CloseSocket();
                    clientLost = true;
                    time1 = -200;
                    return null;
                }
                //8 + data.length
                if ( que.Count - 8 >= len )
                {
                    // Example: header length 5, type 1, then "hello". que holds 13 bytes, 13 - 8 =
                    // 5 covers the payload, and the message is returned with all 13 bytes removed.
                    Msg msg = new Msg();
                    msg.len = len;
                    msg.types = types;
                    msg.data = que.GetRange(8, len).ToArray();
                    // Removes header and payload together, so the next message starts at index 0.
                    que.RemoveRange(0, 8 + len);
                    return msg;
                }
            }
            return null;
        }
        /// <summary>
        /// Text overload encodes with ASCII, while the command senders above encode with
        /// Encoding.Default and use the byte[] overload.
        /// </summary>
        public void sendAllClient(string msg, Int32 bytesType)
        {
            // Iterates over a copy, because sendMsg may call CloseSocket, which removes key 0 from
            // clients during the loop.
            foreach ( var item in new Dictionary<int, Socket>(clients) )
            {
                sendMsg(item.Key, System.Text.Encoding.ASCII.GetBytes(msg), bytesType);
            }
        }

        public void sendAllClient(byte[] msg, Int32 bytesType)
        {
            foreach ( var item in new Dictionary<int, Socket>(clients) )
            {
                sendMsg(item.Key, msg, bytesType);
            }
        }

        /// <summary>
        /// Sends a message as three writes: the 4-byte payload length, the 4-byte type, then the
        /// payload, mirroring the header that tryGetMsg expects.
        /// </summary>
        private void sendMsg(int cid, byte[] bs, Int32 bytesType)
        {
            Socket client = clients[cid];
            print("myClientSocket.Connected:  " + client.Connected + " ,  Available: " + client.Available);
            try
            {
                // Length and type go out in the BitConverter byte order of this device, which the
                // peer must read the same way.
                client.Send(BitConverter.GetBytes(bs.Length));      //数量
                client.Send(BitConverter.GetBytes(bytesType));
                client.Send(bs);      //字节流
            }
            catch ( Exception e )
            {
                Debug.LogException(e);
                // A send error closes the connection only when the socket also reports it is no
                // longer connected; otherwise it is just logged.
                if ( !client.Connected )
                {
                    clientLost = true;
                    CloseSocket();
                    time1 = -200;
                }
            }
        }

        /// <summary>
        /// Removes a client under lock; CloseSocket and the command handler remove key 0 directly
        /// instead.
        /// </summary>
        public void removeClient(int cid)
        {
            lock ( clients )
            {
                clients.Remove(cid);
            }
        }

        /// <summary>
        /// Central disconnect: shuts down and closes the client socket, marks it disconnected,
        /// restarts broadcasting and accepting, and drops any buffered bytes.
        /// </summary>
        public void CloseSocket()
        {
            print("CloseSocket!!!");
            // Without an accepted client there is nothing to close, and the accept cycle is left
            // as it is.
            if ( serverRevSocket == null ) return;
            try
            {
                serverRevSocket.Shutdown(SocketShutdown.Both);
            }
            catch ( Exception e )
            {
                Debug.LogException(e);
            }
            serverRevSocket.Close();
            clients.Remove(0);
            clientConnected = false;
            // Reactivation runs SvrBroadcast.OnEnable, so phones can find the server again.
            serverBroadcast.SetActive(true);
            // The listener stays open across clients, so a new accept is all that reconnecting
            // needs.
            ServerReAccept();
            if ( que.Count != 0 )
            {
                que.Clear();
            }
        }

        /// <summary>
        /// Pausing the app drops the phone connection. On resume, a client accepted while paused is
        /// discarded and the server waits for a new one.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            if ( pauseStatus )
            {
                CloseSocket();
            }
            else
            {
                // A connection accepted in the background was never handshaken, so it is closed
                // instead of used.
                if ( firstClientConnected )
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
        /// Closing the listener ends any pending accept, whose callback then catches
        /// ObjectDisposedException; the client socket is shut down and closed when present.
        /// </summary>
        void OnDestroy()
        {
            print("OnDestroy!!!!!!!!!!");

            // Assumes initServer ran, since serverSocket is created there.
            serverSocket.Close();
            if ( serverRevSocket != null )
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
    /// One decoded frame of the phone protocol: payload length, type (0 image, 1 text command) and
    /// payload bytes.
    /// </summary>
    public class Msg
    {
        public int len;           //长度
        public int types;          //数据类型
        public byte[] data;       //数据
        public Msg()
        {
            len = 0;
            types = 0;
            data = null;
        }
    }

    /// <summary>
    /// Announces this device on UDP port 9050 so a phone on the same network can find the TCP
    /// server. It sends once on enable, then every two seconds from a background thread.
    /// </summary>
    public class SvrBroadcast : MonoBehaviour
    {
        /// <summary>
        /// Static fields are shared by every SvrBroadcast instance, so a newer OnEnable replaces
        /// the socket and payload that an older thread is still using.
        /// </summary>
        private static Socket sock;
        private static IPEndPoint iep1;
        private static byte[] data;
        private Thread thread1;
        private Socket serverSocket;
        private bool startBroadcast;
        public string host = "0.0.0.0";

        /// <summary>
        /// Each activation builds a fresh UDP socket and payload and starts a new sender thread.
        /// </summary>
        void OnEnable()
        {
            //创建套接字
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            //创建终端
            iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);
            //创建发现信息
            String HostName = Dns.GetHostName();   //得到主机名
            // Uses the first IPv4 address that is not loopback. If none exists, the method returns
            // before any send, and no thread is started.
            IPAddress[] ipa = Dns.GetHostAddresses(HostName);
            string currentIp = string.Empty;
            for ( int i = 0; i < ipa.Length; i++ )
            {
                if ( ipa[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ipa[i]) )
                {
                    print(ipa[i].ToString());
                    currentIp = ipa[i].ToString();
                    break;
                }
            }
            // Nothing is broadcast without a usable address; the socket created above stays open
            // but unused.
            if ( currentIp == string.Empty ) return;
            string deviceName = UnityEngine.SystemInfo.deviceModel;
            // Payload is the address, the separator "*DeviceName:*" and the device model, encoded
            // with the platform default encoding.
            data = Encoding.Default.GetBytes(currentIp + "*DeviceName:*" + deviceName);//设置发送的数据
            //设置为广播
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            // The first announcement goes out at once, and the thread repeats it.
            sock.SendTo(data, iep1);
            startBroadcast = true;
            // The loop runs until startBroadcast is cleared by StopBroadcast.
            thread1 = new Thread(BroadcastMessage);
            thread1.Start();
        }

        /// <summary>
        /// Sends, sleeps two seconds, then checks the flag, so after StopBroadcast the thread can
        /// run for up to two more seconds.
        /// </summary>
        void BroadcastMessage()
        {
            while ( startBroadcast )
            {
                sock.SendTo(data, iep1);
                System.Threading.Thread.Sleep(2000);
                print("send!!!!!!");
            }
        }

        /// <summary>
        /// Reached through SendMessage from ServerForCamera when a phone is ready; it ends the loop
        /// and closes the shared socket.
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
        /// Aborts a thread that is still alive, for example one still sleeping after StopBroadcast,
        /// and closes the socket again.
        /// </summary>
        void OnDisable()
        {
            if ( thread1 != null )
            {
                if ( thread1.IsAlive )
                {
                    // Thread.Abort raises ThreadAbortException inside the sender thread and ends
                    // its loop at once.
                    thread1.Abort();
                    sock.Close();
                    print("OnDisable!!!!!!");
                }
            }
        }
    }
}
