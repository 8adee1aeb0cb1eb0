/*
 * Runs a camera-scanning minigame followed by a short runner game. Start copies same-named public
 * fields from a GameObjMagSG component by reflection, and coroutines then load the model, props,
 * textures and clips from an AssetBundle or from Resources before setting loadingOver. Each Update
 * takes a frame from a local webcam or from a phone streaming images to ServerForCamera, mirrors
 * it, and looks for orange inside a template mask. A held match drives jdtModel to "over", which
 * reveals the model, and the model's "yidong" state attaches the nested game components, which
 * reach each other through static Instance fields and SendMessage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using DG.Tweening;
using LitJson;
using OpenCVForUnity;
using OpenCVForUnitySample;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
public class SGGameManager8 : MonoBehaviour {

    /// <summary>
    /// Assigned in Awake and read by the nested components (HeroControl, HeroCollision, MedalBorn,
    /// GameControl) to reach the manager's clips, Medal template and Ground; it holds whichever
    /// manager ran Awake last.
    /// </summary>
    public static SGGameManager8 Instance;
    /// <summary>
    /// Created in Start only when a webcam is listed and the PlayerPrefs value under
    /// LeTVCameraCheckStr is "true"; otherwise it stays null and frames come from camServer
    /// instead.
    /// </summary>
    public WebCamTextureToMatSample quadQTMat;
    public GameObject serverForCameraObj;
    public GameObject broadCastObj;
    public bool openCamServer;

    /// <summary>
    /// Working frame for detection: Update overwrites it every frame from the active source and
    /// mirrors it in place, so nothing in it carries over to the next frame.
    /// </summary>
    public Mat rgbMat;

    public GameObject loadingImg;
    public GameObject cameraLostImg;
    public GameObject gameUI;
    public GameObject effect1, effect2, effect3, effect4;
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

    public GameObject Ground;
    public GameObject xz_group1;
    public GameObject xz_group2;
    public GameObject Medal;
    public GameObject Background;

    public AudioSource effectAS1;
    public AudioSource effectAS2;
    public AudioSource effectAS3;
    public AudioSource effectAS4;
    public AudioSource bgmAS;

    /// <summary>
    /// Kept so UnloadResources can unload the bundle when leaving the scene; it stays null when
    /// assets come from Resources.
    /// </summary>
    private WWW resBundle;
    /// <summary>
    /// Scratch slot for each single load; both loaders null it right after casting, so it does not
    /// keep the last asset referenced.
    /// </summary>
    private UnityEngine.Object resources;
    /// <summary>
    /// Keyed by each clip's AudioClip.name, not by its load path, so lookups such as "try", "tiao"
    /// or "shibai" only succeed when the clip asset carries that name; adding a second clip with
    /// the same name throws.
    /// </summary>
    public Dictionary<string, AudioClip> audioDict;

    public Material faceMaterial;
    /// <summary>
    /// Start sizes this to 10, but the loaders fill only slot 0 (t1, shown on targetPlane and sent
    /// to the phone) and slot 2 (t3, whose alpha becomes the detection mask in SetTargetRect).
    /// </summary>
    public Texture2D[] targetImgTexture;
    public Texture2D[] huaTexture;

    private UnityEngine.Object modelPreb;


    /// <summary>
    /// Fixed to 8 in Start; it forms the Resources folder "SGGame/8/...", the bundle key "AB8" and
    /// the local file name "sggame8ab".
    /// </summary>
    private int openedLessonNum;
    private int openedLevelNum;

    /// <summary>
    /// PlayerPrefs key whose string is parsed as JSON into aBURLJd when the reflection copy left
    /// that table null.
    /// </summary>
    private string ABJdOfStrStr = "ABJdOfStr";
    private string openedLessonNumStr = "OpenedLessonNum";
    /// <summary>
    /// PlayerPrefs key; only the exact value "true" lets Start and Update use the local webcam.
    /// </summary>
    private string LeTVCameraCheckStr = "IsLetvCameraFound";
    /// <summary>
    /// PlayerPrefs key written as "true" just before LevelSG is loaded on quit.
    /// </summary>
    private string isGameBackToLevelStr = "IsGameBackToLevel";

    /// <summary>
    /// Looked up as ["GAMESG"]["AB8"] for the model bundle and ["GAMESG"]["GAMEUI"] for the UI
    /// bundle.
    /// </summary>
    public JsonData aBURLJd;
    public bool abLocalDownload;
    /// <summary>
    /// Chooses the loader in GetGameObjectFromManager: false loads from an AssetBundle, true from
    /// Resources; LoadingGameUIPrefab branches on it the same way.
    /// </summary>
    public bool resourceDownload;

    /// <summary>
    /// Set to the component whose runtime type name is exactly "GameObjMagSG"; it must sit on this
    /// GameObject, because the reflection copy reads its type right after the search.
    /// </summary>
    private Component gameObjectManagerComp;
    private Texture2D texture;
    private Texture2D previewTexture;
    /// <summary>
    /// Stays null until the first frame at least 160 pixels wide arrives; its null state is what
    /// triggers the one-time setup of the preview textures, the target plane scale and the
    /// detection mask.
    /// </summary>
    private Color32[] colors;

    public AudioSource gameAS;

    /// <summary>
    /// 160x90 single-channel mask built by SetTargetRect, with 255 where the t3 template is
    /// transparent. ColorTrack and DetectColor both copy through it, so their inputs must also be
    /// 160x90.
    /// </summary>
    private Mat targetMat;

    /// <summary>
    /// Last seen fullPathHash of the model's base layer; starting at 1 makes the first real state
    /// count as a change.
    /// </summary>
    private int modelAniStateIndex = 1;
    private AnimatorStateInfo modelAniState;
    /// <summary>
    /// Same change tracking for jdtModel, so ColorFoundedFunc fires once on entering "over" rather
    /// than on every frame spent there.
    /// </summary>
    private int jdtAniStateIndex = 1;
    private AnimatorStateInfo jdtAniState;
    public Sprite objSprite;

    public Material hua1Material;
    public Material hua2Material;

    /// <summary>
    /// Set by ColorFoundedFunc; once true, Update skips the whole color search and the jdt state
    /// check.
    /// </summary>
    private bool foundedTagetColor;
    /// <summary>
    /// Set at the end of a successful loader; until then Update only handles input. A failed bundle
    /// download leaves it false.
    /// </summary>
    private bool loadingOver;
    /// <summary>
    /// Guards the one-time game start block in Update.
    /// </summary>
    private bool setGameControl;
    /// <summary>
    /// Becomes true when modelAnimationContorl sees the model enter "yidong" and is not reset here;
    /// Update then starts the game once.
    /// </summary>
    private bool faceDetect;

    private CascadeClassifier cascade;
    private MatOfRect faces;
    private OpenCVForUnity.Rect[] faceRects;
    private float faceFoundTime;

    public ServerForCamera camServer;

    /// <summary>
    /// Seconds of sustained orange match with hysteresis: it grows by deltaTime per hit while at or
    /// below 0.2 and shrinks twice as fast per miss, clamped at 0.
    /// </summary>
    private float foundedTime;

    void Awake() {
        // Keeps the display awake while the player stands in front of the camera without touching
        // input.
        Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
        Instance = this;

    }

    // Use this for initialization
    void Start() {
        
        targetImgTexture = new Texture2D[10];
        audioDict = new Dictionary<string, AudioClip>();
	    openedLessonNum = 8;

	    // Must run before the rest of Start: it fills public fields such as modelCamera and the
	    // two load flags from GameObjMagSG and starts the loaders. A coroutine runs synchronously
	    // up to its first yield, so the Resources loader already instantiates the model under
	    // modelCamera inside this call.
	    GetGameObjectFromManager();

        gameAS = modelCamera.GetComponent<AudioSource>();

        cascade = new CascadeClassifier();
        // Utils.getFilePath resolves the XML under StreamingAssets; a missing file leaves the
        // classifier empty, which is only logged below and does not stop the scene.
        cascade.load(Utils.getFilePath(
            "lbpcascade_frontalface.xml"));
        rgbMat = new Mat();

        if (cascade.empty()) {
            Debug.LogError(
    "cascade file is not loaded.Please copy from “OpenCVForUnity/StreamingAssets/” to “Assets/StreamingAssets/” folder. ");
        }

        // The phone server is the fallback in two cases: no webcam at all, or a webcam whose
        // PlayerPrefs flag is not "true". Only when both checks pass is the local webcam component
        // attached.
        if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(LeTVCameraCheckStr) != "true") {

            initServerCamera();

            print("camera not found !!!");

        }
        else {
            // The added component produces rgbaMat, which Update copies each frame; Quad also
            // supplies the scale that the target plane copies.
            quadQTMat = Quad.AddComponent<WebCamTextureToMatSample>();

            print("camera found !!!");
        }

       

        // Starts unmirrored; Update switches both planes to x scale -1 the first time a phone
        // frame replaces the camera-lost screen.
        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1, 1);
    }

    void Update() {
        // Runs before the loading gate so Escape and the confirm keys work while assets are still
        // loading.
        InputDetect();
        if (!loadingOver) {
            return;
        }
        // faceDetect is set inside modelAnimationContorl near the end of an earlier frame, so this
        // block runs on the first loaded frame after the model enters "yidong": the prompt clip
        // plays, background music loops and the game components are attached.
        if (!setGameControl && faceDetect) {
            setGameControl = true;
            gameAS.clip = audioDict["try"];
            gameAS.Play();
            bgmAS.loop = true;
            bgmAS.Play();

            AddComponentToModel();
        }

        // && binds tighter than ||, so the block runs when either the webcam has a matrix or the
        // server has a texture; inside, the source is chosen again by connection state.
        if (quadQTMat != null && quadQTMat.rgbaMat != null || camServer != null && camServer.texture != null) {
            if (camServer != null && camServer.clientConnected) {
                // The phone texture is converted into a 4-channel matrix of the same height and
                // width and copied into rgbMat; the temporary is released at once so its native
                // buffer does not pile up frame after frame.
                Mat serMat = new Mat(camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
                Utils.texture2DToMat(camServer.texture, serMat);
                serMat.copyTo(rgbMat);
                serMat.release();

                // Runs on the first streamed frame after the lost screen was shown: it hides the
                // notice, sets the orthographic size to 180 and, only if Quad has no texture yet,
                // binds the stream texture to Quad and mirrors both Quad and the target plane.
                if (cameraLostImg.activeSelf) {
                    cameraLostImg.SetActive(false);
                    mainCamera.GetComponent<Camera>().orthographicSize = 180;
                    if (Quad.GetComponent<MeshRenderer>().material.mainTexture == null) {
                        Quad.GetComponent<MeshRenderer>().material.mainTexture = camServer.texture;
                                targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1, 1);
                                    Quad.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1, 1);
                    }
                }
            }
            else if (WebCamTexture.devices.Length != 0 && PlayerPrefs.GetString(LeTVCameraCheckStr) == "true") {
                quadQTMat.rgbaMat.copyTo(rgbMat);
            }
            else {
                if (!cameraLostImg.activeSelf) {
                    cameraLostImg.SetActive(true);

                }

                return;
            }

            // flipCode 1 mirrors around the vertical axis, so the detection below works on the
            // mirrored image the player sees.
            Core.flip(rgbMat, rgbMat, 1);

            // One-time setup waits for a frame at least 160 wide, so an empty webcam matrix (width
            // 0) or a tiny placeholder returns early instead of sizing textures and the mask from
            // it.
            if (colors == null) {
                if (rgbMat.width() < 160) {
                    return;
                }
                colors = new Color32[(rgbMat.width() * rgbMat.height())];

                texture = new Texture2D(rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);
                previewTexture = new Texture2D(rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);

                mcamPlane.GetComponent<Renderer>().material.mainTexture = texture;
                previewPlane.GetComponent<Renderer>().material.mainTexture = previewTexture;

                print(Quad.transform.lossyScale);
                // The target plane takes Quad's x and y scale divided by 10 on its x and z; for
                // example a Quad scaled (640, 360, 1) gives a plane scale of (64, 1, 36).
                targetPlane.transform.localScale = new Vector3(Quad.transform.localScale.x / 10, 1f, Quad.transform.localScale.y / 10);
                // Builds targetMat from the t3 template; slot 2 is filled by then because
                // loadingOver is only set after t3 is stored.
                SetTargetRect();
            }

            if (!foundedTagetColor) {
                    
                // Frames with an aspect between 1.3 and 1.4 have a centered 16:9 band cut out
                // before scaling. For 640x480: 640/480 = 1.333, band height 0.5625 * 640 = 360,
                // det = (480 - 360) / 2 = 60, so rect (0, 60, 640, 360) is resized to 160x90. A
                // 1280x720 frame (1.78) is scaled whole instead.
                float camScale = (float)rgbMat.width() / (float)rgbMat.height();

                Mat detectMat;

                if (camScale <= 1.4 && camScale >= 1.3) {
                    int det = (int)(rgbMat.height() - (0.5625f * rgbMat.width())) / 2;

                    OpenCVForUnity.Rect detRect = new OpenCVForUnity.Rect(0, det, rgbMat.width(), (int)(0.5625f * rgbMat.width()));

                    detectMat = new Mat(rgbMat, detRect);
                    // The destination size differs from the submatrix, so resize gives detectMat a
                    // new 160x90 buffer and rgbMat itself is not written to.
                    Imgproc.resize(detectMat, detectMat, new Size(160d, 90d));
                }
                else {
                    detectMat = new Mat();
                    Imgproc.resize(rgbMat, detectMat, new Size(160d, 90d));
                }

                // Hysteresis at 30 fps (deltaTime about 0.033): seven hits in a row raise
                // foundedTime to about 0.233, past 0.2, which sets "found" and starts the sound.
                // Each miss subtracts about 0.067, so four misses in a row are needed before it
                // clamps to 0 and "found" turns off; short dropouts do not reset the animation.
                if (DetectColor(detectMat, "orange")) {
                    if (foundedTime <= 0.2f) {
                        foundedTime += Time.deltaTime;
                    }
                    print("found!!!!!!" + foundedTime);

                    if (foundedTime > 0.2f) {
                        jdtModel.GetComponent<Animator>().SetBool("found", true);
                        if (!jdtModel.GetComponent<AudioSource>().isPlaying) {
                            jdtModel.GetComponent<AudioSource>().Play();
                        }
                    }
                }
                else {
                    foundedTime -= Time.deltaTime * 2;
                    if (foundedTime <= 0f) {
                        foundedTime = 0;
                        jdtModel.GetComponent<Animator>().SetBool("found", false);
                        if (jdtModel.GetComponent<AudioSource>().isPlaying) {
                            jdtModel.GetComponent<AudioSource>().Stop();
                        }

                    }
                }

                // Looks for jdtModel entering "over", which calls ColorFoundedFunc and ends
                // scanning.
                jdtModelAnimationContorl();
            }
        }
        // Runs on every loaded frame that gets this far, even without camera data, so the model's
        // "yidong" state is noticed as soon as it happens.
        modelAnimationContorl();

    }

    /// <summary>
    /// Shows a phone-connection hint and starts the TCP camera server. A prepared child named
    /// noticeText_tongping is reused when present; otherwise a Text is built with the font of the
    /// first Text under cameraLostImg, inactive ones included, so at least one must exist.
    /// </summary>
    private void initServerCamera() {
        if (cameraLostImg.transform.Find("noticeText_tongping") != null) {
            cameraLostImg.transform.Find("noticeText_tongping").gameObject.SetActive(true);
        }
        else {
            GameObject noticeText = new GameObject("noticeText");
            Text text = noticeText.AddComponent<Text>();
            text.font = cameraLostImg.GetComponentsInChildren<Text>(true)[0].font;
            text.fontSize = 15;
            text.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
            // Setting transform.parent keeps the world pose; the anchored position, size and unit
            // scale set below then fix the text's placement inside cameraLostImg.
            text.transform.parent = cameraLostImg.transform;
            noticeText.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-60, -140, 0);
            noticeText.GetComponent<RectTransform>().sizeDelta = new Vector2(317, 75);
            noticeText.transform.localScale = new Vector3(1, 1, 1);
        }

        // ServerForCamera's Awake adds the UDP broadcaster and its Start opens the TCP listener,
        // so the phone can find this device and connect to it.
        serverForCameraObj = new GameObject("ServerForCamera");
        camServer = serverForCameraObj.AddComponent<ServerForCamera>();

    }

    /// <summary>
    /// Escape is handled in priority order: ignored during loading or on the win screen, quits at
    /// once from the camera-lost screen, and otherwise toggles the quit dialog. Opening the dialog
    /// selects cancelBtn so a confirm key does not leave by accident.
    /// </summary>
    private void InputDetect() {
        if (Input.GetKeyUp(KeyCode.Escape)) {
            //返回制作菜单，并且暂停游戏
            if (loadingImg.activeSelf) {
                return;
            }
            if (gameUI.transform.Find("winImg").gameObject.activeSelf) {
                return;
            }
            if (cameraLostImg.activeSelf) {
                quitBtnEneter();
                return;
            }

            if (quitImg.activeSelf) {
                quitImg.SetActive(false);
                return;
            }
            else {
                quitImg.SetActive(true);

                EventSystem.current.SetSelectedGameObject(cancelBtn);

            }

        }
        KeyCode DPAD_CENER = (KeyCode)10;
        KeyCode KEYCODE_A = KeyCode.A;
        KeyCode KEYCODE_NUNBPAD_ENTER = KeyCode.L;

        // A confirm key clicks whatever the EventSystem has selected; the selected object is
        // expected to carry a Button.
        if (Input.GetKeyUp(DPAD_CENER) || Input.GetKeyUp(KEYCODE_A) || Input.GetKeyUp(KEYCODE_NUNBPAD_ENTER)) {
            if (EventSystem.current.currentSelectedGameObject != null) {
                EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
            }
        }
    }

    /// <summary>
    /// Builds targetMat from the alpha channel of the t3 template. THRESH_BINARY_INV at 8 maps
    /// alpha 0 to 8 to 255 and anything above to 0, so transparent template areas become the search
    /// region. The same 4:3 band crop and 160x90 resize as in Update follow, keeping mask and frame
    /// the same size for copyTo.
    /// </summary>
    public void SetTargetRect() {
        Mat rgbSelectMat = new Mat(targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
        Utils.texture2DToMat(targetImgTexture[2], rgbSelectMat);

        List<Mat> channels = new List<Mat>();


        Core.split(rgbSelectMat, channels);
        // channels[3] is alpha, so the template must have four channels.
        targetMat = channels[3];
        Imgproc.threshold(targetMat, targetMat, 8, 255, Imgproc.THRESH_BINARY_INV);

        float camScale = (float)targetMat.width() / (float)targetMat.height();
        Mat detectMat;
        if (camScale <= 1.4 && camScale >= 1.3) {

            int det = (int)(targetMat.height() - (0.5625f * targetMat.width())) / 2;

            OpenCVForUnity.Rect detRect = new OpenCVForUnity.Rect(0, det, targetMat.width(), (int)(0.5625f * targetMat.width()));

            print(det + "  , " + 1.7777778f + "  ,  " + targetMat.width() + " , " + targetMat.height() + "  ,  " + detRect);
            detectMat = new Mat(targetMat, detRect);
        }
        else {
            // Templates outside the 1.3 to 1.4 aspect range are resized whole; detectMat is then
            // the same object as targetMat.
            detectMat = targetMat;
        }
        targetMat = detectMat;
        Imgproc.resize(targetMat, targetMat, new Size(160d, 90d));
    }

    /// <summary>
    /// Returns true when the non-orange part of the masked region forms exactly one outer blob with
    /// at least one hole. ColorTrack yields 255 everywhere except the tracked color, and copying
    /// through targetMat zeroes everything outside the template's transparent area. RETR_CCOMP
    /// counts outer and hole contours, RETR_EXTERNAL only outer ones, so counts above 1 and exactly
    /// 1 mean one white shape pierced by colored areas, such as an orange object filling the
    /// cut-out.
    /// </summary>
    public bool DetectColor(Mat srcMat, string trackColor) {
        bool complate = false;
        Mat dstMat = ColorTrack(srcMat, trackColor);
        Mat dstMatDetect = new Mat();

        // dstMatDetect is empty here, so copyTo allocates it zero-filled and copies only the
        // pixels where the mask is nonzero.
        dstMat.copyTo(dstMatDetect, targetMat);

        Mat dstMatDetect_b = new Mat();
        // findContours can modify the image it is given, so the second search works on its own
        // copy.
        dstMatDetect.copyTo(dstMatDetect_b);
        List<MatOfPoint> contoursbmin = new List<MatOfPoint>();
        Mat hierarchybmin = new Mat();

        Imgproc.findContours(dstMatDetect, contoursbmin, hierarchybmin, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);
        List<MatOfPoint> contours = new List<MatOfPoint>();
        Mat hierarchy = new Mat();

        Imgproc.findContours(dstMatDetect_b, contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

        if (contoursbmin.Count > 1 && contours.Count == 1) {
            complate = true;
        }

        return complate;
    }

    /// <summary>
    /// Variant with an explicit size and HSV bounds: resize, convert, keep pixels in range, then
    /// close, erode with 6x6, dilate with 14x14 and close again. Unlike the string overload it
    /// applies no mask and no inversion, so matched pixels are 255.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar) {

        Mat resizeMat = new Mat();
        Mat blurMat = new Mat();
        Mat hsvMat = new Mat();
        Mat dstMat = new Mat();


        Imgproc.resize(srcMat, resizeMat, setResize);

        Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_BGR2HSV);


        Core.inRange(hsvMat, minScalar, maxScalar, dstMat);


        Mat blurKernal = new Mat();
        Mat dilateKernal = new Mat();
        Mat erodeKernal = new Mat();


        blurKernal = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        dilateKernal = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        erodeKernal = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(6, 6));

        Imgproc.morphologyEx(dstMat, dstMat, Imgproc.MORPH_CLOSE, blurKernal);
        Imgproc.erode(dstMat, dstMat, erodeKernal);
        Imgproc.dilate(dstMat, dstMat, dilateKernal);
        Imgproc.morphologyEx(dstMat, dstMat, Imgproc.MORPH_CLOSE, blurKernal);

        return dstMat;
    }

    /// <summary>
    /// Masks the frame with targetMat, picks an HSV range by name and cleans up the result; unknown
    /// names use the same range as "blue". Blue, yellow and the fallback convert from RGB order,
    /// orange and red from BGR order, so the bounds are applied to differently ordered hues per
    /// branch.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, string trackColor) {

        Mat resizeMat = new Mat();
        Mat hsvMat = new Mat();
        Mat dstMat = new Mat();

        // The empty destination is allocated zero-filled, so pixels outside the mask are black
        // before conversion.
        srcMat.copyTo(resizeMat, targetMat);

        Mat resizedMat = resizeMat;



        if (trackColor == "blue") {
            Imgproc.cvtColor(resizedMat, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(100d, 72d, 165d), new Scalar(122d, 255, 255d), dstMat);
        }
        else if (trackColor == "orange") {
            Imgproc.cvtColor(resizedMat, hsvMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(hsvMat, new Scalar(49d, 115d, 164d), new Scalar(117d, 255d, 255d), dstMat);
        }
        else if (trackColor == "yellow") {
            Imgproc.cvtColor(resizedMat, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(20d, 55.78d, 239d), new Scalar(60d, 171.89d, 255d), dstMat);
        }
        else if (trackColor == "red") {
            Imgproc.cvtColor(resizedMat, hsvMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(hsvMat, new Scalar(115, 98, 0), new Scalar(141, 255, 255), dstMat);
        }
        else {
            Imgproc.cvtColor(resizedMat, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(100d, 72d, 165d), new Scalar(122d, 255, 255d), dstMat);
        }

        Mat blurKernal = new Mat();
        Mat dilateKernal = new Mat();
        Mat erodeKernal = new Mat();


        blurKernal = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        dilateKernal = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        erodeKernal = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));

        // Closing with 7x7 fills small gaps, eroding with 7x7 removes specks, dilating with 14x14
        // grows the surviving blobs beyond their original size, and a final close smooths the
        // edges.
        Imgproc.morphologyEx(dstMat, dstMat, Imgproc.MORPH_CLOSE, blurKernal);
        Imgproc.erode(dstMat, dstMat, erodeKernal);
        Imgproc.dilate(dstMat, dstMat, dilateKernal);
        Imgproc.morphologyEx(dstMat, dstMat, Imgproc.MORPH_CLOSE, blurKernal);
        // Threshold 0 with inversion maps every 0 to 255 and every nonzero value to 0, so the
        // tracked color ends up black and all else white, which DetectColor relies on.
        Imgproc.threshold(dstMat, dstMat, 0, 255, Imgproc.THRESH_BINARY_INV);

        return dstMat;
    }


    //通过参数：Mat src，maxIndex，maxArea获取最大轮廓的索引和面积
    public void FindMaxContours(Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea) {
        double maxArea1 = 0;
        double currArea = 0;

        Mat hierarchy = new Mat();
        Mat currMat = new Mat();
        src.copyTo(currMat);
        int index = 0;
        Imgproc.findContours(currMat, contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);
        if (contours.Count > 0) {
            float[] radius=new float[1];
            Point center=new Point();
            List<MatOfPoint2f> minContours=new List<MatOfPoint2f>();
            for (int i = 0; i < contours.Count; i++) {
                MatOfPoint2f mPoint2f = new MatOfPoint2f(contours[i].toArray());
                minContours.Add(mPoint2f);
                currArea = Imgproc.contourArea(contours[i]);
                if (currArea > maxArea1) {
                    maxArea1 = currArea;
                    index = i;
                }
     
            }
        }

        maxArea = maxArea1;
        maxIndex = index;
    }

    public void PlayModelAnimation() {


    }

    /// <summary>
    /// Ends scanning and starts the reveal. Telling the phone "scan over" also clears getTexture,
    /// so the server's silence timeout stops counting. Timings: effect1 and modelCamera at once,
    /// the model after 1 s, effect2 at 3.8 s, effect4 at 17 s, effect2 off again at 18 s.
    /// </summary>
    public void ColorFoundedFunc() {
        if (camServer != null) {
            camServer.ScanOver();
        }

        foundedTagetColor = true;
        targetPlane.SetActive(false);
        StartCoroutine(WaitForSetActive(effect1, true, 0f));

        StartCoroutine(WaitForSetActive(effect2, true, 3.8f));
        StartCoroutine(WaitForSetActive(effect4, true, 17f));
        StartCoroutine(WaitForSetActive(effect2, false, 18f));

        StartCoroutine(WaitForSetActive(modelCamera, true, 0f));
        StartCoroutine(WaitForSetActive(model, true, 1f));
        print("ColorFoundedFunc !!!!!!!!!");

    }

    private IEnumerator WaitForPlayAS(AudioSource audioSource, float second) {
        yield return new WaitForSeconds(second);
        audioSource.Play();
    }


    private IEnumerator WaitForSetActive(GameObject go, bool act, float second) {
        yield return new WaitForSeconds(second);
        go.SetActive(act);
    }

    /// <summary>
    /// Acts only when the base layer's fullPathHash changes, so per-state work runs once on entry.
    /// Entering "yidong" sets faceDetect, which Update turns into the one-time game start.
    /// </summary>
    public void modelAnimationContorl() {
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        if (modelAniStateIndex == modelAniState.fullPathHash) {
            return;
        }
        else {
            if (modelAniState.IsName("yidong")) {
                faceDetect = true;
            }

        }
        modelAniStateIndex = modelAniState.fullPathHash;
    }

    /// <summary>
    /// Same entry detection for jdtModel; entering "over" calls ColorFoundedFunc. Update stops
    /// calling this once foundedTagetColor is set, so the reveal runs once.
    /// </summary>
    public void jdtModelAnimationContorl() {
        jdtAniState = jdtModel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        if (jdtAniStateIndex == jdtAniState.fullPathHash) {
            return;
        }
        else {
            if (jdtAniState.IsName("over")) {
                ColorFoundedFunc();
            }

        }
        jdtAniStateIndex = jdtAniState.fullPathHash;
    }

    /// <summary>
    /// With justPlay true the current clip is cut and the named one starts; with false, a request
    /// made while something plays is dropped. When nothing plays, the clip starts either way. A
    /// name missing from audioDict throws.
    /// </summary>
    public void GameAudioPlay(string AudioName, bool justPlay) {

        if (gameAS.isPlaying) {
            if (justPlay) {
                gameAS.Stop();
                gameAS.clip = audioDict[AudioName];
                gameAS.Play();
            }
        }
        else {
            gameAS.clip = audioDict[AudioName];
            gameAS.Play();
        }

    }

    /// <summary>
    /// Called at the end of each loader, including the bundle failure path, so the quit dialog
    /// works even when assets fail; each call adds another listener.
    /// </summary>
    public void SetBtnFunc() {
        quitBtn.GetComponent<Button>().onClick.AddListener(quitBtnEneter);

        cancelBtn.GetComponent<Button>().onClick.AddListener(cancelBtnEneter);


    }

    /// <summary>
    /// Also reached through SendMessage from ScoreMananger's quit button and from Escape on the
    /// camera-lost screen.
    /// </summary>
    public void quitBtnEneter() {

        StartCoroutine(UnloadResources());

    }

    public void againBtnEneter() {
        print("play again !!!!!");
    }

    public void backBtnEneter() {
        quitImg.SetActive(true);
    }

    public void cancelBtnEneter() {
        quitImg.SetActive(false);
    }

    /// <summary>
    /// Unloads the bundle while keeping instantiated objects (false), waits a frame, frees
    /// unreferenced assets, waits again, flags the return and switches to LevelSG.
    /// </summary>
    private IEnumerator UnloadResources() {
        //destroy 再卸载 
        if (resBundle != null && resBundle.assetBundle != null) {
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
    /// Copies every public field whose name also appears on GameObjMagSG, so the two types share
    /// values purely by name; a type mismatch makes SetValue throw. For fields named
    /// ResDownLoadPath or ddGuideModelPath, an empty string does not overwrite. The load flags
    /// copied here decide which loader starts, so the copy must come first.
    /// </summary>
    private void GetGameObjectFromManager() {
        foreach (Component comp in this.GetComponents<Component>()) {
            if (comp.GetType().Name == "GameObjMagSG") {
                gameObjectManagerComp = comp;
            }
        }

        FieldInfo[] gomFields = gameObjectManagerComp.GetType().GetFields();
        FieldInfo[] sGGameManagerFields = this.GetType().GetFields();

        foreach (FieldInfo gFi in gomFields) {
            foreach (FieldInfo sFi in sGGameManagerFields) {
                if (gFi.Name == sFi.Name) {
                    if (gFi.Name == "ResDownLoadPath" || gFi.Name == "ddGuideModelPath") {
                        if (gFi.GetValue(gameObjectManagerComp).ToString() != string.Empty) {
                            sFi.SetValue(this, gFi.GetValue(gameObjectManagerComp));
                        }
                    }
                    else {
                        sFi.SetValue(this, gFi.GetValue(gameObjectManagerComp));
                    }

                }
            }
        }

        if (!resourceDownload) {
            StartCoroutine(LoadingModelFromAssetBundle());
        }
        else {
            StartCoroutine(LoadingModelFromResource());

        }

        // The UI loader runs alongside the model loader. In the bundle case aBURLJd is already
        // filled, since the bundle loader parses it before its first yield.
        StartCoroutine(LoadingGameUIPrefab());
    }

    /// <summary>
    /// Loads the gameUI prefab and instantiates it inactive under quitImg's parent with zero
    /// position and unit scale. It stays inactive until GameControl.InitGameUI adds ScoreMananger
    /// and enables it. On a download error it waits for the model bundle and then quits back to the
    /// level scene.
    /// </summary>
    private IEnumerator LoadingGameUIPrefab() {

        yield return null;

        if (!resourceDownload) {
            string ResDownLoadPath = aBURLJd["GAMESG"]["GAMEUI"].ToString();
            if (abLocalDownload) {
                ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggameui";
            }

            // LoadFromCacheOrDownload with version 1 reuses a cached bundle for the same URL and
            // version instead of downloading it again.
            WWW gameuiBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);

            yield return gameuiBundle;
            if (gameuiBundle.error != null) {
                Debug.Log("gameuiBundle 加载 出错  !!!!!");
                while (!resBundle.isDone) yield return null;
                quitBtnEneter();
                yield break;
            }

            AssetBundleRequest modelPrebReq = gameuiBundle.assetBundle.LoadAssetAsync("gameUI", typeof(GameObject));

            yield return modelPrebReq;

            // This local shadows the modelPreb field, so the later assignment of null only clears
            // the local.
            var modelPreb = modelPrebReq.asset;


            gameUI = Instantiate(modelPreb) as GameObject;

            gameUI.SetActive(false);
            yield return null;
            modelPreb = null;

            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0, 0, 0);
            gameUI.transform.localScale = new Vector3(1, 1, 1);

            // Unload(false) drops the bundle data but keeps the instantiated UI.
            gameuiBundle.assetBundle.Unload(false);
        }
        else {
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
    /// Loads the lesson's prefabs from Resources/SGGame/8, instantiating each one inactive under
    /// modelCamera at a fixed local pose and yielding a frame between loads to spread the work. It
    /// then stores the template textures, the item sprite and seven clips, sets the default clips,
    /// wires the buttons and sets loadingOver.
    /// </summary>
    private IEnumerator LoadingModelFromResource() {

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/xz_1023", typeof(GameObject));

        model = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;

        model.SetActive(false);
        model.transform.parent = modelCamera.transform;
        model.transform.localPosition = new Vector3(0, -0.135f, 1.32f);
        // Negative x and z scale mirror the model; HeroCollision restores exactly this scale after
        // a crash.
        model.transform.localScale = new Vector3(-1.7f, 1.7f, -1.7f);


        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/dimian", typeof(GameObject));
        Ground = Instantiate(modelPreb) as GameObject;

        yield return null;
        modelPreb = null;
        Ground.SetActive(false);
        Ground.transform.parent = modelCamera.transform;
        // Ground starts at local x 22, the upper end of the range GroundControl scrolls through
        // toward 0.1.
        Ground.transform.localPosition = new Vector3(22f, 4.117f, 1.32f);
        Ground.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/xz_group1", typeof(GameObject));

        xz_group1 = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;
        xz_group1.SetActive(false);
        xz_group1.transform.parent = modelCamera.transform;
        xz_group1.transform.localPosition = new Vector3(0.566f, 0.128f, 1.32f);
        xz_group1.transform.localScale = new Vector3(1, 1, 1);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/xz_group2", typeof(GameObject));
        xz_group2 = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;
        xz_group2.SetActive(false);
        xz_group2.transform.parent = modelCamera.transform;
        xz_group2.transform.localPosition = new Vector3(0.566f, -0.04f, 1.32f);
        xz_group2.transform.localScale = new Vector3(1, 1, 1);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/Background", typeof(GameObject));
        Background = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;
        Background.SetActive(false);
        Background.transform.parent = modelCamera.transform;
        Background.transform.localPosition = new Vector3(0, 0, 19.85999f);
        Background.transform.localEulerAngles = new Vector3(90, 180, 0);
        Background.transform.localScale = new Vector3(1.6f, 1, 0.9f);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/xunzhang", typeof(GameObject));
        Medal = Instantiate(modelPreb) as GameObject;
        // Medal stays inactive as a template; MedalBorn clones it and activates each clone.
        Medal.SetActive(false);
        yield return null;
        modelPreb = null;
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/t1", typeof(Texture2D));
        yield return null;
        targetImgTexture[0] = resources as Texture2D;
        resources = null;
        yield return null;
        resources = Resources.Load ("SGGame/" + openedLessonNum + "/Image/objImg", typeof(Sprite));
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
        // Keys come from each clip's own name, so the lookups "try", "tiao", "shibai",
        // "daojuchufa", "greatending" and "bgm" rely on the asset names matching these file names.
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

		resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/shibai", typeof(AudioClip));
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

		resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/tiao", typeof(AudioClip));
        yield return null;
        AudioClip audio8 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio8.name, audio8);

        // bgm is looped once the game starts; gameAS keeps the first clip until Update switches it
        // to "try".
        bgmAS.clip = audioDict[audio6.name];
        gameAS.clip = audioDict[audio1.name];


        SetBtnFunc();
        // Setting this lets Update start processing frames; everything it touches, including slot
        // 2 for SetTargetRect, is assigned above.
        loadingOver = true;



        targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];
        loadingImg.SetActive(false);

    }

    /// <summary>
    /// Same sequence as LoadingModelFromResource, but reading from a downloaded bundle. On a
    /// download error it only wires the buttons and hides the loading image; loadingOver stays
    /// false, so Update goes no further than input handling and the player can only quit.
    /// </summary>
    private IEnumerator LoadingModelFromAssetBundle() {
        // Parsed only when the reflection copy left the table null; the PlayerPrefs string must be
        // valid JSON containing GAMESG.
        if (aBURLJd == null) {
            aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));
        }

        print("openedLessonNum:  " + openedLessonNum);


        string ResDownLoadPath = aBURLJd["GAMESG"]["AB" + openedLessonNum].ToString();
        if (abLocalDownload) {
            ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggame" + (openedLessonNum) + "ab";
        }

        resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);



        yield return resBundle;

        if (resBundle.error != null) {
            Debug.Log("ab 加载 出错  !!!!!   " + resBundle.error);
            SetBtnFunc();
            loadingImg.SetActive(false);
            yield break;
        }

        if (resBundle.isDone) {
            // The model is loaded asynchronously; the remaining assets use blocking LoadAsset
            // calls, with a frame yielded after each.
            AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("xz_1023", typeof(GameObject));

            yield return modelPrebReq;

            modelPreb = modelPrebReq.asset;
            model = Instantiate(modelPreb) as GameObject;
            yield return null;
            modelPreb = null;

            model.SetActive(false);
            model.transform.parent = modelCamera.transform;
            model.transform.localPosition = new Vector3(0, -0.135f, 1.32f);
            model.transform.localScale = new Vector3(-1.7f, 1.7f, -1.7f);

            modelPreb = resBundle.assetBundle.LoadAsset("dimian", typeof(GameObject));
            Ground = Instantiate(modelPreb) as GameObject;

            yield return null;
            modelPreb = null;
            Ground.SetActive(false);
            Ground.transform.parent = modelCamera.transform;
            Ground.transform.localPosition = new Vector3(22f, 4.117f, 1.32f);
            Ground.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);

            modelPreb = resBundle.assetBundle.LoadAsset("xz_group1", typeof(GameObject));

            xz_group1 = Instantiate(modelPreb) as GameObject;
            yield return null;
            modelPreb = null;
            xz_group1.SetActive(false);
            xz_group1.transform.parent = modelCamera.transform;
            xz_group1.transform.localPosition = new Vector3(0.566f, 0.128f, 1.32f);
            xz_group1.transform.localScale = new Vector3(1, 1, 1);

            modelPreb = resBundle.assetBundle.LoadAsset("xz_group2", typeof(GameObject));
            xz_group2 = Instantiate(modelPreb) as GameObject;
            yield return null;
            modelPreb = null;
            xz_group2.SetActive(false);
            xz_group2.transform.parent = modelCamera.transform;
            xz_group2.transform.localPosition = new Vector3(0.566f, -0.04f, 1.32f);
            xz_group2.transform.localScale = new Vector3(1, 1, 1);

            modelPreb = resBundle.assetBundle.LoadAsset("Background", typeof(GameObject));
            Background = Instantiate(modelPreb) as GameObject;
            yield return null;
            modelPreb = null;
            Background.SetActive(false);
            Background.transform.parent = modelCamera.transform;
            Background.transform.localPosition = new Vector3(0, 0, 19.85999f);
            Background.transform.localEulerAngles = new Vector3(90, 180, 0);
            Background.transform.localScale = new Vector3(1.6f, 1, 0.9f);

            modelPreb = resBundle.assetBundle.LoadAsset("xunzhang", typeof(GameObject));
            Medal = Instantiate(modelPreb) as GameObject;
            Medal.SetActive(false);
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

            resources = resBundle.assetBundle.LoadAsset("zhichulai", typeof(AudioClip));
            yield return null;
            AudioClip audio1 = resources as AudioClip;
            resources = null;
            yield return null;
            print(audioDict);
            print(audio1);
            audioDict.Add(audio1.name, audio1);

            resources = resBundle.assetBundle.LoadAsset("daojuchufa", typeof(AudioClip));
            yield return null;
            AudioClip audiodaoju1 = resources as AudioClip;
            resources = null;
            yield return null;
            audioDict.Add(audiodaoju1.name, audiodaoju1);

            resources = resBundle.assetBundle.LoadAsset("greatending", typeof(AudioClip));
            yield return null;
            AudioClip audio3 = resources as AudioClip;
            resources = null;
            yield return null;
            audioDict.Add(audio3.name, audio3);

            resources = resBundle.assetBundle.LoadAsset("shibai", typeof(AudioClip));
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

            resources = resBundle.assetBundle.LoadAsset("tiao", typeof(AudioClip));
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
            //destroy 再卸载 
            resBundle.assetBundle.Unload(false);
            print("AB loadingOver");
        }
    }

    /// <summary>
    /// Starts the runner game: the model moves to x -0.144, the same position HeroCollision returns
    /// it to after a crash, and the behaviours are attached. GameControl goes on this GameObject
    /// because it finds the manager component there by type name.
    /// </summary>
    public void AddComponentToModel() {
        model.transform.localPosition = new Vector3(-0.144f, -0.135f, 1.32f);
        model.AddComponent<HeroControl>();
        Ground.AddComponent<GroundControl>();
        xz_group1.AddComponent<MedalBorn>();
        xz_group2.AddComponent<MedalBorn>();
        gameObject.AddComponent<GameControl>();
        Ground.SetActive(true);
        Background.SetActive(true);
        xz_group1.SetActive(true);
        xz_group2.SetActive(true);

    }
    #region 英雄角色控制器
    /// <summary>
    /// Hooks collision onto one child of the model and turns confirm-style key presses into a jump
    /// while the model is in "yidong".
    /// </summary>
    public class HeroControl : MonoBehaviour {

        public Transform[] t_group;
        private Transform trans;
        private Animator my_animator;
        // Use this for initialization
        void Start() {
            // true includes inactive children; every transform with the matching name gets a
            // HeroCollision, and trans keeps the last one. MedalControl checks collider names
            // against the same string.
            t_group = GetComponentsInChildren<Transform>(true);

            foreach (var t in t_group) {
                if (t.name == "feng1:dan2:di6ji_xyx1:dan1:dan1:p1:dgt") {
                    Debug.Log(t.name);
                    trans = t;
                    trans.gameObject.AddComponent<HeroCollision>();
                    Debug.Log("aaa  :" + trans.name);
                }
            }
            my_animator = GetComponent<Animator>();

        }

        // Update is called once per frame
        void Update() {

            // Input only counts in the "yidong" state, so presses during a jump or another state
            // are ignored; isGameOver from GameControl blocks input after the end.
            if (my_animator.GetCurrentAnimatorStateInfo(0).IsName("yidong")) {
                if (GameControl.gameControl.isGameOver) return;
                KeyCode DPAD_CENER = (KeyCode)10;
                KeyCode KEYCODE_A = KeyCode.A;
                if (Input.GetKeyDown(DPAD_CENER) || Input.GetKeyDown(KEYCODE_A) || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Joystick1Button0)) {

                    // The first jump marks the score manager as started.
                    if (!ScoreMananger.Instance.isGameStart) {
                        ScoreMananger.Instance.isGameStart = true;
                    }
                    my_animator.SetTrigger("chufa");

                    // justPlay true restarts the jump sound on every press, cutting off any clip
                    // in progress.
                    SGGameManager8.Instance.GameAudioPlay("tiao", true);

                }
            }


        }

    }
    //玩家碰撞检查
    public class HeroCollision : MonoBehaviour {
        private GameObject parent;
        // Use this for initialization
        void Start() {
            // The transform four levels up; its reset values below match the model's loaded scale
            // and the start position set in AddComponentToModel.
            parent = transform.parent.parent.parent.parent.gameObject;
            Debug.Log(parent.name + "---------------");
        }

        void OnTriggerEnter(Collider col) {
            Debug.Log(parent.name + "name");
            // Only colliders whose parent's name contains "pengzhuang" count as obstacles; the
            // collider must have a parent.
            if (col.transform.parent.name.Contains("pengzhuang")) {
                Debug.Log("dddddddddddddddddd" + col.gameObject.name);

                Instance.GameAudioPlay("shibai", true);

                //停住不动 
                parent.transform.Translate(Vector3.down * 0.1f);
                // After the 0.1 downward nudge, Disappear hides the figure by zero scale after 0.2
                // s and Reset restores scale and start position 1.5 s later, about 1.7 s in total.
                StartCoroutine(Disappear());

            }

        }

        private IEnumerator Disappear() {
            yield return new WaitForSeconds(0.2f);
            parent.transform.localScale = new Vector3(0f, 0f, 0f);

            StartCoroutine(Reset());

        }

        private IEnumerator Reset() {
            yield return new WaitForSeconds(1.5f);
            parent.transform.localScale = new Vector3(-1.7f, 1.7f, -1.7f);

            parent.transform.localPosition = new Vector3(-0.144f, -0.135f, 1.32f);

        }
    }
    #endregion
    #region 奖章控制器
    /// <summary>
    /// Spawns medal clones from Instance.Medal at this spawner while the game runs. The first spawn
    /// comes after 2 s and later ones after a random 1, 2, 3 or 4 s, since Random.Range with int
    /// bounds excludes the upper bound.
    /// </summary>
    public class MedalBorn : MonoBehaviour {
        public GameObject medal;
        private float time = 2f;

        // Use this for initialization
        void Start() {

        }

        // Update is called once per frame
        void Update() {
            time -= Time.deltaTime;
            if (time < 0) {
                // After game over the timer stays negative and this returns on every frame, so no
                // further medals appear.
                if (GameControl.gameControl.isGameOver) return;

                medal = GameObject.Instantiate(Instance.Medal);
                // SetParent comes first so the local pose below is applied relative to the
                // spawner; the later parent assignment keeps that world pose while handing the
                // clone to Ground, so it scrolls with the ground.
                medal.transform.SetParent(gameObject.transform);
                medal.transform.localPosition = new Vector3(0f, 0f, 0f);
                medal.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
                medal.transform.localScale = new Vector3(2f, 2f, 2f);
                // The clone copies the template's inactive state; MedalControl is attached before
                // activation so its Start runs once the clone is enabled.
                medal.AddComponent<MedalControl>();
                medal.SetActive(true);
                medal.transform.parent = Instance.Ground.transform;
                time = UnityEngine.Random.Range(1, 5);

            }
        }
    }
    /// <summary>
    /// 奖章控制
    /// </summary>
    public class MedalControl : MonoBehaviour {
        private Animator my_animator;
        private float _dtime = 50;

        // Use this for initialization
        void Start() {
            my_animator = gameObject.GetComponent<Animator>();
            // A medal that is not collected is destroyed 5 s after it appears.
            StartCoroutine(WaitForDestroyGameObject());
        }

        // Update is called once per frame
        void Update() {
        }

        private IEnumerator WaitForDestroyGameObject() {
            yield return new WaitForSeconds(5f);
            Destroy(gameObject);
        }
        void OnTriggerEnter(Collider col) {
            // Scores only for the collider named like the one HeroControl equips: it adds a point,
            // plays the pickup sound, triggers "chufa" and destroys the medal 1.5 s later so its
            // animation can play.
            if (col.name == "feng1:dan2:di6ji_xyx1:dan1:dan1:p1:dgt") {
                Debug.Log(col.name + "啊啊啊啊啊啊啊啊");
                ScoreMananger.Instance.addPoint();
                SGGameManager8.Instance.GameAudioPlay("daojuchufa", true);

                my_animator.SetTrigger("chufa");
                StartCoroutine(DestroySelf());


            }
        }
        private IEnumerator DestroySelf() {
            yield return new WaitForSeconds(1.5f);
            Destroy(gameObject);
        }
    }
    #endregion
    #region 地面控制器
    /// <summary>
    /// Scrolls the ground left at a fixed rate while its local x is between 0.1 and 22.
    /// </summary>
    public class GroundControl : MonoBehaviour {
        private Transform transForm;
        private float distance = 21.9f;

        // Use this for initialization
        void Start() {
            transForm = transform;
        }

        // Update is called once per frame
        void Update() {
        }
        void FixedUpdate() {
            if (transForm.localPosition.x <= 22 && transForm.localPosition.x >= 0.1f) {
                // Each physics step moves it by distance / (60 / fixedDeltaTime) = 21.9 *
                // fixedDeltaTime / 60. At 0.02 s that is 21.9 / 3000 = 0.0073 per step, so x goes
                // from 22 to 0.1 in 60 s, the same length as ScoreMananger's timer; once x drops
                // below 0.1 it stops.
                transForm.localPosition = new Vector3(transForm.localPosition.x - (distance / (60f / Time.fixedDeltaTime)), transForm.localPosition.y, transForm.localPosition.z);
            }
        }
        private IEnumerator CountDownTime() {
            float distance = 21.9f;

            while (transForm.localPosition.x <= 22 && transForm.localPosition.x >= 0.1f) {
                yield return new WaitForFixedUpdate();
                transForm.localPosition = new Vector3(transForm.localPosition.x - (distance / (60f / Time.fixedDeltaTime)), transForm.localPosition.y, transForm.localPosition.z);
            }
        }

        void OnCollisionExit(Collision col) {
            Debug.Log(col.gameObject.name);
            if (col.gameObject.name == "feng1:dan2:di6ji_xyx1:dan1:dan1:p1:dgt") {
                Debug.Log("---------------");
            }
        }
    }
    #endregion

    #region 分数管理
    /// <summary>
    /// Owns the score, the 60-second timer and the result screen of the gameUI prefab.
    /// </summary>
    public class ScoreMananger : MonoBehaviour {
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
        public Sprite objSprite;
        public GameObject scoreText;
        public bool isGameStart;
        public int point;
        private bool greatEnding;
        // Use this for initialization
        void Awake() {
            // Added to gameUI while it is inactive, so Awake waits until InitGameUI activates the
            // object; by then gameManager is assigned, which SetValue needs.
            Instance = this;
            // Must come before the listener wiring, because win_quite and win_again are found by
            // SetValue.
            SetValue();
            win_quite.GetComponent<Button>().onClick.AddListener(QuitBtnEnter);
            win_again.GetComponent<Button>().onClick.AddListener(AgainBtnEnter);
        }

        /// <summary>
        /// Resets the score and the timer each time the UI is enabled.
        /// </summary>
        void OnEnable() {
            point = 0;
            pointText.GetComponent<Text>().text = point.ToString();
            scoreText.GetComponent<Text>().text = point.ToString();
                        
            StartGame();
        }

        void FixedUpdate() {
            print("timeSlider.GetComponent<Slider>().value: " + timeSlider.GetComponent<Slider>().value);
            if (timeSlider.GetComponent<Slider>().value > 0) {
                // 60 / (60 / fixedDeltaTime) equals fixedDeltaTime, so the slider counts real
                // seconds down from 60; at 0.02 s per step that is 3000 steps.
                timeSlider.GetComponent<Slider>().value -= 60 / (60 / Time.fixedDeltaTime);
                // TimeOver starts only once: on the next step the value is no longer above 0, so
                // this branch is not entered again.
                if (timeSlider.GetComponent<Slider>().value <= 0) {
                    StartCoroutine(TimeOver());
                }
            }
        }

        IEnumerator TimeOver() {
            yield return null;
            // More than 20 points plays the victory sequence on GameControl through SendMessage
            // and waits 5 s before the result screen.
            if (greatEnding) {
                gameManager.SendMessage("GreatEnding");
                yield return new WaitForSeconds(5f);
            }

            GameOver();
        }

        public void StartGame() {
            timeSlider.GetComponent<Slider>().minValue = 0;
            timeSlider.GetComponent<Slider>().maxValue = 60;
            timeSlider.GetComponent<Slider>().value = 60;
            winImg.SetActive(false);

        }

        public void GameOver() {
            // SendMessage reaches GameControl's private GameOver on the manager object, which
            // hides the model and ground before the result screen appears.
            gameManager.SendMessage("GameOver");
            winImg.SetActive(true);
            showStar();
            // Selecting "again" lets remote confirm keys replay without a pointer.
            EventSystem.current.SetSelectedGameObject(win_again);
        }

        public void addPoint() {
            point += 1;
            pointText.GetComponent<Text>().text = point.ToString();
            scoreText.GetComponent<Text>().text = point.ToString();

            // The 21st point is the first that enables the victory sequence.
            if (point > 20) {
                greatEnding = true;
            }
        }

        /// <summary>
        /// Maps points to stars: 0 gives 0, 1 to 9 gives 1, 10 to 19 gives 2, 20 to 24 gives 3, 25
        /// and 26 give 4, and 27 or more gives 5.
        /// </summary>
        public void showStar() {

            print("point: " + point);

            if (point == 0) {
                StartCoroutine(SetStar(0));
            }
            else if (point > 0 && point < 10) {
                StartCoroutine(SetStar(1));
            }
            else if (point >= 10 && point < 20) {
                StartCoroutine(SetStar(2));
            }

            else if (point >= 20 && point < 25) {
                StartCoroutine(SetStar(3));
            }

            else if (point >= 25 && point < 27) {
                StartCoroutine(SetStar(4));
            }
            else {
                StartCoroutine(SetStar(5));
            }

        }

        void AgainBtnEnter() {
            // Reloads the current scene, which resets all manager and game state.
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);

        }

        void QuitBtnEnter() {
            // SendMessage on the manager object reaches SGGameManager8.quitBtnEneter, which
            // unloads assets and returns to LevelSG.
            gameManager.SendMessage("quitBtnEneter");


        }
        /// <summary>
        /// Hides every star child, then reveals the first level children one per second; score
        /// needs at least 5 children for the highest level.
        /// </summary>
        IEnumerator SetStar(int level) {
            for (int i = 0; i < score.transform.childCount; i++) {
                score.transform.GetChild(i).gameObject.SetActive(false);
            }
            for (int i = 0; i < level; i++) {
                yield return new WaitForSeconds(1);
                score.transform.GetChild(i).gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Binds each public GameObject field to a descendant of gameUI, inactive ones included,
        /// whose name equals the field name or that name plus "(Clone)"; a later match overwrites
        /// an earlier one. Afterwards the item sprite is copied from the manager and quitImg is
        /// taken from GameControl.
        /// </summary>
        private void SetValue() {
            Transform[] temTransform = gameObject.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < temTransform.Length; i++) {
                foreach (FieldInfo fi in this.GetType().GetFields()) {
                    if (fi.FieldType == temTransform[i].gameObject.GetType())
                        if (temTransform[i].name == fi.Name || temTransform[i].name == fi.Name + "(Clone)")
                            fi.SetValue(this, temTransform[i].gameObject);
                }
            }

            objSprite = gameManager.GetComponent<SGGameManager8> ().objSprite;
            objectImg.GetComponent<Image>().sprite = objSprite;
            objImg.GetComponent<Image>().sprite = objSprite;
            // GameControl copied quitImg from the manager, so this is the manager's quit dialog.
            quitImg = gameManager.GetComponent<GameControl> ().quitImg;

        }
    }
    #endregion
    #region 游戏控制
    /// <summary>
    /// 游戏控制
    /// </summary>
    public class GameControl : MonoBehaviour {
        /// <summary>
        /// Set in Start; HeroControl and MedalBorn read isGameOver through it.
        /// </summary>
        public static GameControl gameControl;
        public Mat rgbaMat;

        private CascadeClassifier cascade;
        private MatOfRect faces;
        private OpenCVForUnity.Rect[] faceRects;
        private Texture2D texture;
        private Color32[] colors, faceColors;
        private Point center = new Point(0.5, 0.5);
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
        public bool isGameOver;
        private int tempDirect;

        // Use this for initialization
        void Start() {
            gameControl = this;
            // Fills same-named fields such as model, modelCamera, gameUI, quitImg, audioDict and
            // gameAS from the manager component before InitGameUI uses gameUI.
            GetGameObjectFromManager();
            Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
            rgbaMat = new Mat();
            rgTime = 0f;
            StartCoroutine(InitGameUI());
        }

        void Update() {


            if (!inited) {
                return;
            }

        }

        /// <summary>
        /// Invoked by SendMessage from ScoreMananger. isGameOver stops jumps and medal spawns; the
        /// model moves to the center to play "shengli", the ground and the medal template are
        /// hidden, and the victory clip plays.
        /// </summary>
        private void GreatEnding() {
            print("GreatEnding!!!!!!!");
            isGameOver = true;
            model.transform.localPosition = new Vector3(0, -0.127f, 1.176f);
            model.GetComponent<Animator>().SetTrigger("shengli");
            Instance.Ground.SetActive(false);
            Instance.Medal.SetActive(false);
            gameAS.clip = audioDict["greatending"];
            gameAS.Play();
        }

        /// <summary>
        /// Also invoked through SendMessage; closes the quit dialog and hides the model, ground and
        /// medal template before the result screen.
        /// </summary>
        private void GameOver() {
            isGameOver = true;
            print("GameOver!!!!!!!!");
            quitImg.SetActive(false);
            model.SetActive(false);
            Instance.Ground.SetActive(false);
            Instance.Medal.SetActive(false);
        }


        private IEnumerator InitGameUI() {
            // Waits a frame, then adds ScoreMananger to the still inactive UI and sets gameManager
            // before activation, so its Awake sees that reference.
            yield return null;
            scoreMananger = gameUI.AddComponent<ScoreMananger>();
            scoreMananger.gameManager = this.gameObject;
            gameUI.SetActive(true);
        }

        void AniamtorCheck() {
            gameAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
            if (tempAniStateInt == gameAniState.fullPathHash) {
                return;
            }
            else {
                if (gameAniState.IsName("chenggong")) { //游戏过关
                }

            }
            tempAniStateInt = gameAniState.fullPathHash;
        }

        /// <summary>
        /// Alternates random delays with a fixed 4: a previous value of 4 is first replaced by a
        /// draw from 0 to 1.5, then any value of 1.2 or more becomes 4 and anything lower is
        /// redrawn. For example, 0.5 leads to a new draw, 1.3 leads to 4, and the call after that
        /// starts from a fresh draw.
        /// </summary>
        public float GetInitTime() {
            if (rgTime == 4f) {
                rgTime = UnityEngine.Random.Range(0f, 1.5f);
            }

            if (rgTime >= 1.2f) {
                rgTime = 4f;
            }
            else {
                rgTime = UnityEngine.Random.Range(0f, 1.5f);
            }

            print("rgTime:  " + rgTime);
            return rgTime;

        }

        /// <summary>
        /// Same name-matching copy as the manager's, with the source being the component on this
        /// GameObject whose type name contains "SGGameManager".
        /// </summary>
        void GetGameObjectFromManager() {
            foreach (Component comp in this.GetComponents<Component>()) {
                if (comp.GetType().Name.Contains("SGGameManager")) {
                    SGGameManager = comp;
                }
            }

            FieldInfo[] gomFields = SGGameManager.GetType().GetFields();
            FieldInfo[] sGGameManagerFields = this.GetType().GetFields();

            foreach (FieldInfo gFi in gomFields) {
                foreach (FieldInfo sFi in sGGameManagerFields) {
                    if (gFi.Name == sFi.Name) {
                        if (gFi.Name == "ResDownLoadPath" || gFi.Name == "ddGuideModelPath") {
                            if (gFi.GetValue(SGGameManager).ToString() != string.Empty) {
                                sFi.SetValue(this, gFi.GetValue(SGGameManager));
                            }
                        }
                        else {
                            sFi.SetValue(this, gFi.GetValue(SGGameManager));
                        }

                    }
                }
            }
        }


    }
    #endregion

    /// <summary>
    /// TCP server for a phone camera: it accepts one client under id 0, reads length-prefixed
    /// messages into que on the main thread, decodes type 0 as image bytes into texture and handles
    /// type 1 as text commands. While no client is ready, the SvrBroadcast child announces the
    /// device.
    /// </summary>
    public class ServerForCamera : MonoBehaviour {
        private Socket serverSocket;
        private Socket serverRevSocket;

        /// <summary>
        /// Only id 0 is used; each close path removes it before accepting again, so Accept's Add
        /// does not meet an existing key.
        /// </summary>
        private Dictionary<int, Socket> clients =
        new Dictionary<int, Socket>();
        public int maxSize = 1024;
        /// <summary>
        /// Receive buffer of maxSize bytes; larger messages arrive over several reads and are
        /// reassembled in que.
        /// </summary>
        private byte[] result; 
        /// <summary>
        /// Port the listener binds on all IPv4 interfaces.
        /// </summary>
        public int myProt = 8885;
        public string host = "0.0.0.0";
        int nclientId = 0;
        private bool needSend;
        /// <summary>
        /// Bytes received but not yet parsed; partial messages wait here across frames.
        /// </summary>
        public List<byte> que = new List<byte>();
        public GameObject serverBroadcast;
        public GameObject targetPlane;
        public GameObject GameManager;
        public float ctime = 0;
        public float sendingInterval;
        public RawImage rimg;
        public bool needShowShutterBtn;
        public bool realTimeSending;
        public InputField inputSendingInterval;
        private Texture2D newTexture;
        public Texture2D texture;
        /// <summary>
        /// Counts frames without a message while streaming; starting at -200 and failing above 100
        /// allows 301 silent frames, about 5 s at 60 fps, before the client is dropped. Every image
        /// resets it to -200.
        /// </summary>
        int time1 = -200;
        bool _init = false;
        public bool clientConnected = false;
        /// <summary>
        /// Set on the accept callback thread and consumed in Update, so the greeting and the state
        /// change happen on the main thread.
        /// </summary>
        private bool firstClientConnected = false;
        private bool clientLost = false;
        private bool getTexture = false;
        private int checkingTime = 0;
        // Use this for initialization
        void Awake() {
            serverBroadcast = new GameObject("broadcast");
            serverBroadcast.transform.parent = gameObject.transform;
            serverBroadcast.AddComponent<SvrBroadcast>();
            // Found by name; SendTargetImg sends its texture to the phone.
            targetPlane = GameObject.Find("targetPlane");
        }
        void Start() {
            initServer();
        }


        public void initServer() {
            serverBroadcast.SetActive(true);
            // 1x1 placeholder; LoadImage resizes it to each received image.
            texture = new Texture2D(1, 1);
            result = new byte[maxSize];
            IPAddress ip = IPAddress.Parse(host);
            serverSocket = new Socket
            (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            serverSocket.Bind(new IPEndPoint(ip, myProt));  //绑定IP地址：端口  
            serverSocket.Listen(10);    //设定最多10个排队连接请求  
            // Accept runs on a thread-pool callback once a phone connects.
            serverSocket.BeginAccept(new AsyncCallback(Accept), serverSocket);
            Debug.Log(string.Format("启动监听{0}成功", serverSocket.LocalEndPoint.ToString()));

        }


       




        void Update() {

            // On the first Update after a connection, the client is greeted and only then marked
            // connected, so receiving starts from here.
            if (firstClientConnected) {
                firstClientConnected = false;

                sendAllClient(Encoding.Default.GetBytes("ServerAccept"), 1);
                clientConnected = true;
            }



            if (clientConnected) {
                checkingTime++;

                tryRecv();


                // Parses every complete message buffered so far; the loop ends when no complete
                // message is left.
                while (true) {
                    Msg msg = tryGetMsg();
                    if (msg == null) {//本帧没有信息
                        // Silence only counts once frames were requested and the client is not
                        // already lost.
                        if (getTexture && !clientLost) {
                            time1++;
                            print ("time1:   "+time1);
                            if(time1>100){//超时
                                print("disconnect!!!!   " + time1);
                                clientLost = true;
                                time1 = -200;
                                CloseSocket();
                            }
                        }
          
                        
                        break;
                    }
                    if (msg.types == 0) { //纹理图
                         time1 = -200;
                        // LoadImage decodes PNG or JPG bytes and resizes texture; the manager's
                        // Update reads it from there.
                        texture.LoadImage(msg.data);
                    } else if (msg.types == 1) {//文本消息
                        string msgs = Encoding.Default.GetString(msg.data);
                        print(Encoding.Default.GetString(msg.data));

                        switch (msgs) {
                            case "ClientReady":
                                // Only the first ClientReady acts, while the broadcaster is still
                                // active: broadcasting stops, the server replies ServerReady,
                                // requests frames and tells the phone whether to show its shutter
                                // button.
                                if (serverBroadcast.activeSelf) {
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
                                // The client closed on its own: its socket is closed without
                                // shutdown, broadcasting resumes and a new accept begins.
                                serverRevSocket.Close();
                                clients.Remove(0);
                                clientConnected = false;
                                serverBroadcast.SetActive(true);
        
                                ServerReAccept();
                            break;
                            case "ClientPause":
                                print("ClientPause!!!! ");
                                // A pausing client is treated like a lost one; CloseSocket also
                                // clears que, so the parse loop ends on its next pass.
                                CloseSocket();
                                clientLost = true;
                                time1 = -200;
                                break;
                            default:
                            break;
                        }
                    } else { //发送的消息格式有问题
                        print("error!!!!!");
                    }

                }
            }


        }

        public void SendTargetImg() {
            // The target plane holds the t1 template; EncodeToPNG needs a readable Texture2D, and
            // a failed cast leaves a null here.
            Texture2D a = targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
            print (a.format);
            sendAllClient(a.EncodeToPNG(), 0);
        }

        public void GetTextureFromClient() {
            // getTexture enables the silence timeout in Update.
            getTexture = true;
            sendAllClient(Encoding.Default.GetBytes("get texture"), 1);
        }

        public void ShowShutterBtn(bool needShowShutterBtn) {
            if (needShowShutterBtn) {
                sendAllClient(Encoding.Default.GetBytes("show shutter button"), 1);
            } else {
                sendAllClient(Encoding.Default.GetBytes("hide shutter button"), 1);
            }

        }

        public void StopGetTextureFromClient() {
            getTexture = false;
            sendAllClient(Encoding.Default.GetBytes("stop get texture"), 1);

        }
        /// <summary>
        /// Also clears getTexture, so the timeout stops once scanning is done.
        /// </summary>
        public void ScanOver() {
            getTexture = false;
            sendAllClient(Encoding.Default.GetBytes("scan over"), 1);

        }
        void OnGUI() {
        }



        #region 网络管理部分

        void Accept(IAsyncResult iar) {
            Socket serverSocket = (Socket)iar.AsyncState;
            Socket clientSocket;
            // Closing the listener in OnDestroy completes a pending accept with
            // ObjectDisposedException, which simply ends the callback.
            try { clientSocket = serverSocket.EndAccept(iar); } catch (ObjectDisposedException) { return; }

            if (clientSocket != null) {
                // The dictionary is locked because this runs on the callback thread while Update
                // may also use it.
                lock (clients) {
                    clients.Add(0, clientSocket);
                }
                Debug.Log("a new client is come.");

                firstClientConnected = true;
                serverRevSocket = clients[0];
            }
        }

        /// <summary>
        /// Each BeginAccept handles one connection; after a client goes away, this arms the
        /// listener again.
        /// </summary>
        public void ServerReAccept() {
            serverSocket.BeginAccept(new AsyncCallback(Accept), serverSocket);
        }

        public void CheckClienStillOn(string str) {
            sendAllClient(Encoding.Default.GetBytes(str), 1);
        }

        void tryRecv() {
            // Drains everything available this frame into que, up to maxSize bytes per Receive; a
            // failed read drops the client through CloseSocket.
            while (serverRevSocket.Available > 0) {
                try {
                    int len = serverRevSocket.Receive(result);

                    for (int i = 0; i < len; i++) {
                        que.Add (result[i]);
                    }

                } catch (System.Exception e) {
                    UnityEngine.Debug.LogException(e);
                    clientLost = true;
                    time1 = -200;
                    CloseSocket();
                    break;
                }
            }
        }
        /// <summary>  
        /// 从队列里面尝试获取消息  
        /// </summary>  
        /// <returns></returns>  
        public Msg tryGetMsg() {

            // Message layout: 4-byte length, 4-byte type, then the payload, with both integers in
            // this machine's BitConverter byte order. For example, a header of 5000 and type 0
            // waits until que holds 5008 bytes, returns bytes 8 to 5007 and removes all 5008.
            if (que.Count > 8) {

                byte[] datalen = que.GetRange (0, 4).ToArray ();
                int bytelenth = System.BitConverter.ToInt32 (datalen, 0);

                byte[] databytesType = que.GetRange (4, 4).ToArray ();
                int bytestype = System.BitConverter.ToInt32 (databytesType, 0);

                // Lengths below 0 or above 16 MiB (16777216 bytes) are treated as a broken stream:
                // the client is dropped and the buffer cleared.
                if (bytelenth < 0 || bytelenth > 16 * 1024 * 1024) {
                    print("invalid message length:  " + bytelenth);
                    clientLost = true;
                    time1 = -200;
                    CloseSocket();
                    return null;
                }


                if (que.Count >= 8 + bytelenth) {
                    Msg msg = new Msg ();
                    msg.len = bytelenth;
                    msg.types = bytestype;
                    msg.data = que.GetRange (8, bytelenth).ToArray ();
                    que.RemoveRange (0, 8 + bytelenth);
                    return msg;
                }
            }

            return null;
        }

        #region 直接发文本， 发纹理
        /// <summary>
        /// 发送 文本消息
        /// </summary>
        /// <param name="msg">消息字符串</param>
        public void sendAllClient(string msg, int bytesType) {
            // Iterates a copy, so a close that removes the client during sending does not disturb
            // the enumeration. This overload encodes with ASCII; the byte overload takes bytes the
            // caller already encoded.
            foreach (KeyValuePair<int, Socket> item in new List<KeyValuePair<int, Socket>>(clients)) {
                sendMsg(item.Key, Encoding.ASCII.GetBytes(msg), bytesType);
            }
        }

        public void sendAllClient(byte[] msg, int bytesType) {
            foreach (KeyValuePair<int, Socket> item in new List<KeyValuePair<int, Socket>>(clients)) {
                sendMsg(item.Key, msg, bytesType);
            }
        }
        /// <summary>
        /// 给指定的客户端发送消息
        /// </summary>
        /// <param name="cid"></param>
        /// <param name="bs"></param>
        private void sendMsg(int cid, byte[] bs, int bytesType) {
            // Uses the framing tryGetMsg expects: length, then type, then payload, each as a
            // separate blocking Send. On an exception the client is closed only when the socket
            // reports it is no longer connected.
            Socket myClientSocket= clients[cid];

            print("myClientSocket.Connected:  " + myClientSocket.Connected + " ,  Available: " + myClientSocket.Available);
            try {
                //先发4个字节的长度信息  
                myClientSocket.Send(System.BitConverter.GetBytes(bs.Length));
                myClientSocket.Send(System.BitConverter.GetBytes(bytesType));
                //再发真正要传送的信息  
                myClientSocket.Send(bs);
            } catch (Exception e) {
                Debug.LogException(e);
                //从客户端列表中 移除当前链接
                if (!myClientSocket.Connected) {//已经断开的客户端
                    clientLost = true;

                    CloseSocket();

                    time1 = -200;
                }
            }

        }

        public void removeClient(int cid) {
            lock (clients) {
                clients.Remove(cid);
            }
        }

        /// <summary>
        /// Does nothing before the first client. Otherwise it shuts down and closes the client
        /// socket, removes id 0, resumes broadcasting, re-arms the listener and clears buffered
        /// bytes so the next client's stream starts at a header.
        /// </summary>
        public void CloseSocket() {
            print("CloseSocket!!!");
            if (serverRevSocket == null) return;
            try {
            serverRevSocket.Shutdown(SocketShutdown.Both);
            } catch (Exception err) {//当客户端没有启动服务时候，在unity Editor 下面试跑错误
            Debug.LogException(err);
            }
            serverRevSocket.Close();
            clients.Remove(0);
            clientConnected = false;
            serverBroadcast.SetActive(true);
            ServerReAccept();
            if (que.Count != 0) {
            que.Clear(); 
            }
        }

        /// <summary>
        /// Pausing drops the client. On resume, a connection accepted during the pause but not yet
        /// greeted by Update is discarded and a fresh accept begins, so the phone must reconnect.
        /// </summary>
        void OnApplicationPause(bool pauseStatus) {
            if (pauseStatus) {
                CloseSocket();
            } else {
                if (firstClientConnected) {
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
        /// Closing the listener ends any pending accept; the client socket, if any, is shut down
        /// with errors ignored and then closed.
        /// </summary>
        void OnDestroy() {
            print("OnDestroy!!!!!!!!!!");

            serverSocket.Close();
            if (serverRevSocket != null) {

                try {
                    serverRevSocket.Shutdown(SocketShutdown.Both);
                } catch {
                }
                serverRevSocket.Close();

            }
        }

 

        #endregion

        #endregion
    }

    /// <summary>
    /// One parsed frame: payload length, type (0 for image, 1 for text) and payload bytes.
    /// </summary>
    public class Msg {
        public int len;
        public int types;
        public byte[] data;
        public Msg() {
            len = 0;
            types = 0;
            data = null;
        }
    }

    /// <summary>
    /// Announces this device on UDP port 9050 while enabled: it sends its IPv4 address and device
    /// model once right away, then every 2 s from a background thread. ServerForCamera disables it
    /// on ClientReady and re-enables it on each disconnect, which restarts broadcasting through
    /// OnEnable.
    /// </summary>
    public class SvrBroadcast : MonoBehaviour
    {

        private static Socket sock;
        private static IPEndPoint iep1;    //广播地址和端口   
        private static byte[] data;
        Thread thread1;
        private Socket serverSocket;
        private bool startBroadcast;
        public string host = "0.0.0.0";

        void OnEnable()
        {

            sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // The target address comes from the PlayerPrefs key BroadcastAddress and defaults to
            // the limited broadcast address 255.255.255.255.
            iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);

            string hostName = Dns.GetHostName();
            IPAddress[] addressList = Dns.GetHostAddresses(hostName);
            string ipAdd = string.Empty;

            // Takes the first non-loopback IPv4 address of the host; with none, OnEnable returns
            // before sending anything or starting the thread.
            for (int i = 0; i < addressList.Length; i++)
            {
                if (addressList[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(addressList[i]))
                {
                    print(addressList[i].ToString());
                    ipAdd= addressList[i].ToString();
                    break;
                }
            }

            if(ipAdd==string.Empty){
                return;
            }
            string deName = SystemInfo.deviceModel;
            // Payload is the address, the marker *DeviceName:* and SystemInfo.deviceModel, encoded
            // with Encoding.Default.
            data = Encoding.Default.GetBytes(ipAdd + "*DeviceName:*" + deName);
            // The Broadcast socket option must be set before sending to a broadcast address.
            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            sock.SendTo(data, iep1);
            startBroadcast = true;
            thread1 = new Thread(BroadcastMessage);
            thread1.Start();

        }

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
        /// Called by ServerForCamera through SendMessage: clearing the flag ends the loop after its
        /// current sleep, and the socket is closed at once.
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

        void OnDisable()
        {
            // If the thread is still running it is aborted and the socket closed; enabling the
            // component again creates a new socket and thread.
            if (thread1 != null && thread1.IsAlive)
            {
                thread1.Abort();
                sock.Close();
                print("OnDisable!!!!!!");
            }

        }
    }

}
