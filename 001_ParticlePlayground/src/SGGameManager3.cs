/*
 * Runs a camera-driven mini game in Unity. SGGameManager3 loads one lesson's models, target
 * textures and audio clips, either from Resources or from an asset bundle. It then takes frames
 * from a local webcam component or from a phone streaming over TCP, and watches a masked 160x90
 * region of each frame for a yellow shape. Holding the shape starts an animation chain that
 * reveals the main model, and when that model reaches its "youdong" state a nested GameControl
 * component starts the arrow-key round scored by ScoreMananger. The nested components copy shared
 * references from their owners by matching public field names through reflection, so those names
 * are the wiring; ServerForCamera and SvrBroadcast handle the phone link.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System;
using System.Linq;
using System.Reflection;
using OpenCVForUnity;
using OpenCVForUnitySample;
using DG.Tweening;
using UnityEngine.EventSystems;
using LitJson;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Rect = OpenCVForUnity.Rect;


/// <summary>
/// Scene driver. Start chooses the camera source and starts loading; Update stays idle until
/// loadingOver is set, then copies each frame into rgbMat and runs yellow detection until
/// foundedTagetColor is set.
/// </summary>
public class SGGameManager3 : MonoBehaviour
{

    /// <summary>
    /// Added to Quad in Start only when a local camera exists and the PlayerPrefs camera flag is
    /// "true"; otherwise it stays null and camServer supplies frames.
    /// </summary>
    public WebCamTextureToMatSample quadQTMat;
    /// <summary>
    /// Working copy of the current frame, reused every Update and mirrored horizontally before
    /// detection.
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

    /// <summary>
    /// Created only by initServerCamera, so it is null whenever the local webcam path is taken.
    /// </summary>
    public ServerForCamera camServer;
    public GameObject serverForCameraObj;
    public GameObject broadCastObj;
    public bool openCamServer = false;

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
    public GameObject xtModel;
    public GameObject bgModel;

    public GameObject loadingImg;
    public GameObject cameraLostImg;
    public GameObject gameUI;

    public GameObject effect1;
    public GameObject effect2;
    public GameObject effect3;
    public GameObject effect4;

    public Sprite objSprite;


    /// <summary>
    /// Keyed by AudioClip.name, not by load path. Each loader adds eight clips, and code here and
    /// in GameControl and xiaotou looks up "try", "yidong", "xiahu", "xtchenggong", "xttaopao" and
    /// "greatending", so those asset names must match. Adding a clip whose name is already a key
    /// throws.
    /// </summary>
    public Dictionary<string, AudioClip> audioDict;

    public Material faceMaterial;

    /// <summary>
    /// Ten slots, but the loaders fill only 0 and 2. Slot 0 is shown on targetPlane and sent to the
    /// phone; the alpha channel of slot 2 becomes the detection mask in SetTargetRect.
    /// </summary>
    public Texture2D[] targetImgTexture;

    /// <summary>
    /// Kept so that UnloadResources can unload the bundle, and so that LoadingGameUIPrefab can wait
    /// on it after a failed download.
    /// </summary>
    private WWW resBundle;
    private Object resources;
    private Object modelPreb;

    /// <summary>
    /// Expected to hold a "GAMESG" object whose "AB" + lesson number and "GAMEUI" keys give bundle
    /// URLs. When it is still null, LoadingModelFromAssetBundle parses it from PlayerPrefs.
    /// </summary>
    public JsonData aBURLJd = null;
    public bool abLocalDownload = false;
    /// <summary>
    /// Chooses the loader: true reads assets through Resources.Load, false downloads asset bundles.
    /// </summary>
    public bool resourceDownload = false;

    public AudioSource gameAS;

    /// <summary>
    /// Private, so the reflection copy in GetGameObjectFromManager, which only sees public fields,
    /// never changes it. Start sets it to 3, which selects the "SGGame/3/..." resource folders and
    /// the "AB3" bundle key.
    /// </summary>
    int openedLessonNum = 3;
    int openedLevelNum = 0;

    string ABJdOfStrStr = "ABJdOfStr";

    string openedLessonNumStr = "OpenedLessonNum";
    string LeTVCameraCheckStr = "IsLetvCameraFound";
    string isGameBackToLevelStr = "IsGameBackToLevel";

    /// <summary>
    /// The component on this GameObject whose type name is "GameObjMagSG"; its public fields seed
    /// this class's same-named public fields.
    /// </summary>
    Component gameObjectManagerComp;

    Texture2D texture;
    Texture2D previewTexture;
    /// <summary>
    /// Stays null until the first frame at least 160 pixels wide arrives; its null state marks that
    /// the one-time texture and mask setup has not yet run.
    /// </summary>
    Color32[] colors;

    /// <summary>
    /// Binary 160x90 mask built by SetTargetRect. Non-zero pixels mark where detection looks, and
    /// every frame passed to ColorTrack must have the same size.
    /// </summary>
    Mat targetMat;

    /// <summary>
    /// Set once by ColorFoundedFunc; after that Update skips colour detection entirely.
    /// </summary>
    bool foundedTagetColor = false;
    bool loadingOver = false;
    bool setGameControl = false;
    /// <summary>
    /// Set by modelAnimationContorl when the model reaches "youdong"; Update uses it to start
    /// GameControl.
    /// </summary>
    bool faceDetect = false;

    CascadeClassifier cascade;
    MatOfRect faces;
    Rect[] faceRects;
    float faceFoundTime = 0;

    /// <summary>
    /// Hashes of the last Animator state seen, so the animation handlers react only when the state
    /// changes. Starting at 1 makes the first observed state count as a change.
    /// </summary>
    int modelAniStateIndex = 1;
    int jdtAniStateIndex = 1;
    AnimatorStateInfo modelAniState;
    AnimatorStateInfo jdtAniState;

    /// <summary>
    /// Detection hysteresis timer in seconds. It rises with deltaTime while yellow is seen,
    /// stopping once it passes 0.2, and falls twice as fast while yellow is not seen, stopping at
    /// 0.
    /// </summary>
    float foundedTime = 0;

    // Use this for initialization

    void Awake()
    {
    }

    void Start()
    {
        targetImgTexture = new Texture2D[10];
        audioDict = new Dictionary<string, AudioClip>();

        openedLessonNum = 3;
        // Must run before modelCamera is read below; it fills same-named public fields from
        // GameObjMagSG and starts the loading coroutines, which keep running over later frames.
        GetGameObjectFromManager();


        gameAS = modelCamera.GetComponent<AudioSource>();
        cascade = new CascadeClassifier();
        // Loads the face cascade from StreamingAssets through Utils.getFilePath. Only its load
        // result is checked in this class.
        cascade.load(Utils.getFilePath("lbpcascade_frontalface.xml"));
        rgbMat = new Mat();

        if (cascade.empty())
        {
            Debug.LogError("cascade file is not loaded." + "Please copy from “OpenCVForUnity/StreamingAssets/” to “Assets/StreamingAssets/” folder. ");
        }

        // The local webcam is used only when a device exists and the PlayerPrefs flag is exactly
        // "true"; any other combination falls back to the phone stream server.
        if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(LeTVCameraCheckStr)!="true")
        {
            initServerCamera();
            print("camera not found !!!");
        }
        else
        {
            quadQTMat = Quad.AddComponent<WebCamTextureToMatSample>();
            print("camera found !!!");
        }


        // Unmirrored scale for now; Update switches it to (-1, 1) when the first phone frame
        // arrives.
        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1, 1);
    }

    void Update()
    {
        // Input runs before the loading gate, so Escape still works while assets load or after a
        // failed download.
        InputDetect();


        if (!loadingOver)
        {
            return;
        }

        // One-time switch into the game round. GameControl's Start copies this component's public
        // fields by reflection, so everything it needs must already be assigned here;
        // setGameControl prevents adding it twice.
        if (!setGameControl)
        {
            if (faceDetect)
            {
                setGameControl = true;
                gameAS.clip = audioDict["try"];
                gameAS.Play();
                gameObject.AddComponent<GameControl>();
                bgmAS.loop = true;
                bgmAS.Play();
            }
        }


        if ((quadQTMat != null && quadQTMat.rgbaMat != null)||(camServer!=null&&camServer.texture!=null))
        {
            // Phone path: each frame, the streamed texture is converted into a temporary Mat sized
            // from the texture, copied into rgbMat and released.
            if (camServer != null && camServer.clientConnected)
            {
                Mat mat = new Mat(camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
                Utils.texture2DToMat(camServer.texture, mat);

                mat.copyTo(rgbMat);
                mat.release();

                // First streamed frame after the camera-lost screen: hide it, set the orthographic
                // size to 180, and if Quad has no texture yet, show the stream on it with both
                // planes mirrored through an x scale of -1.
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
            else
            {
                // Same condition as in Start. When it fails, no phone client is connected, so the
                // camera-lost screen is shown and the rest of the frame, including
                // modelAnimationContorl, is skipped.
                if (WebCamTexture.devices.Length != 0 && PlayerPrefs.GetString(LeTVCameraCheckStr) == "true")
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
            }


            // Flip code 1 mirrors around the vertical axis, in place.
            Core.flip(rgbMat, rgbMat, 1);

            // One-time setup on the first usable frame. ServerForCamera's texture starts at 1x1,
            // so frames narrower than 160 are skipped until real images arrive. Textures are sized
            // to the frame, targetPlane is scaled to a tenth of Quad's x and y scale, and the mask
            // is built.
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

                targetPlane.transform.localScale = new Vector3(Quad.transform.localScale.x / 10, 1, Quad.transform.localScale.y / 10);

                SetTargetRect();

            }




            // Only runs before the target is found. Near-4:3 frames are cropped to a centred 16:9
            // band before shrinking, so they line up with the mask from SetTargetRect; other
            // aspect ratios are squeezed straight to 160x90.
            if (!foundedTagetColor)
            {
                float proportion = (float)rgbMat.width() / (float)rgbMat.height();
                Mat tempMat;
                if (proportion <= 1.4 && proportion >= 1.3)//change size to 1.7777778f, due to the setResize of colorTrack uses this size,otherwise it will miss matching error
                {
                    // Worked example: 640x480 gives a proportion of 1.333. The band is 0.5625 *
                    // 640 = 360 high, avg = (480 - 360) / 2 = 60, and the crop is Rect(0, 60, 640,
                    // 360).
                    int avg = (int)((float)rgbMat.height() - 0.5625f * (float)rgbMat.width()) / 2;
                    Rect targetArea = new Rect(0, avg, rgbMat.width(), (int)(0.5625f * (float)rgbMat.width()));

                    tempMat = new Mat(rgbMat, targetArea);
                    Imgproc.resize(tempMat, tempMat, new Size(160, 90));
                }
                else
                {
                    tempMat = new Mat();
                    Imgproc.resize(rgbMat, tempMat, new Size(160, 90));
                }

                print("go to DetectColor!!!!!!!!!!");
                // Example at 60 fps (deltaTime about 0.0167): about 13 detected frames push
                // foundedTime past 0.2, which sets Animator "found" and starts the jdt audio.
                // After that, each missed frame removes about 0.033, so about seven misses reset
                // it to 0 and clear "found".
                if (DetectColor(tempMat, "yellow"))
                {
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
                    foundedTime -= Time.deltaTime * 2;
                    if (foundedTime <= 0)
                    {
                        foundedTime = 0;
                        print("lost!!!!!!");
                        jdtModel.GetComponent<Animator>().SetBool("found", false);
                        if (jdtModel.GetComponent<AudioSource>().isPlaying)
                        {
                            jdtModel.GetComponent<AudioSource>().Stop();
                        }
                    }
                }

                // Watches the jdt Animator for its "over" state, which calls ColorFoundedFunc and
                // ends detection.
                jdtModelAnimationContorl();
            }
            else if (faceDetect)
            {
            }
        }

        // Reached only when no early return above happened; it requires model, which both loaders
        // create before setting loadingOver.
        modelAnimationContorl();
    }

    /// <summary>
    /// Prepares the phone camera fallback. If cameraLostImg has a child "noticeText_tongping", it
    /// is shown. Otherwise a notice Text is built at runtime, borrowing the font of the first Text
    /// under cameraLostImg (inactive ones included). Then the server object is created; its Awake
    /// starts the UDP broadcaster and its Start opens the TCP listener.
    /// </summary>
    void initServerCamera()
    {

        if (cameraLostImg.transform.Find("noticeText_tongping") != null)
        {
            cameraLostImg.transform.Find("noticeText_tongping").gameObject.SetActive(true);
        }
        else
        {
            GameObject noticeText = new GameObject("noticeText");
            Text noticeTS = noticeText.AddComponent<Text>();
            noticeTS.font = cameraLostImg.GetComponentsInChildren<Text>(true)[0].font;
            noticeTS.fontSize = 15;
            noticeTS.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
            noticeText.transform.parent = cameraLostImg.transform;
            noticeText.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-60, -140, 0);
            noticeText.GetComponent<RectTransform>().sizeDelta = new Vector2(317, 75);
            noticeText.transform.localScale = new Vector3(1, 1, 1);
        }
        serverForCameraObj = new GameObject("ServerForCamera");
        camServer = serverForCameraObj.AddComponent<ServerForCamera>();

    }

    /// <summary>
    /// Escape is handled in priority order: ignored while the loading image shows, quits to the
    /// level scene while the camera-lost screen shows, and otherwise toggles quitImg. Opening
    /// quitImg moves the selection to cancelBtn so the confirm keys act on it.
    /// </summary>
    void InputDetect()
    {
        if (Input.GetKeyUp(KeyCode.Escape))//_backButton_KeyCode
        {
            if (loadingImg.activeSelf)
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
            else
            {
                quitImg.SetActive(true);
                EventSystem.current.SetSelectedGameObject(cancelBtn);
            }



        }

        // Any of these three keys acts as confirm and invokes the onClick of the currently
        // selected object, which is expected to carry a Button component.
        KeyCode btn_A = (KeyCode)10;
        KeyCode btn_X = KeyCode.A;

        if (Input.GetKeyUp(btn_A) || Input.GetKeyUp(btn_X) || Input.GetKeyUp(KeyCode.L))
        {
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
            }
        }


    }

    /// <summary>
    /// Builds targetMat from targetImgTexture[2], so it needs that slot loaded. Only the alpha
    /// channel is kept, and THRESH_BINARY_INV turns alpha 8 or below into 255 and anything higher
    /// into 0. Transparent parts of the reference image therefore become the search area.
    /// </summary>
    public void SetTargetRect()
    {
        Mat refMat = new Mat(targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
        Utils.texture2DToMat(targetImgTexture[2], refMat);


        List<Mat> splitMat = new List<Mat>();
        Core.split(refMat, splitMat);
        targetMat = splitMat[3];
        Imgproc.threshold(targetMat, targetMat, 8, 255, Imgproc.THRESH_BINARY_INV);

        float proportion = (float)targetMat.width() / (float)targetMat.height();
        Mat tempMat;
        // Same 16:9 crop as in Update, so mask pixels match frame pixels. Example: 1024x768 gives
        // avg = (768 - 576) / 2 = 96 and a crop of Rect(0, 96, 1024, 576).
        if (proportion <= 1.4 && proportion >= 1.3)//change size to 1.7777778f, due to the setResize of colorTrack uses this size,otherwise it will miss matching error
        {
            int avg = (int)((float)targetMat.height() - 0.5625f * (float)targetMat.width()) / 2;
            Rect targetArea = new Rect(0, avg, targetMat.width(), (int)(0.5625f * (float)targetMat.width()));

            print(avg + "  , " + (1024f / 576) + "  ,  " + targetMat.width() + " , " + targetMat.height() + "  ,  " + targetArea);
            tempMat = new Mat(targetMat, targetArea);

        }
        else
        {
            tempMat = targetMat;
        }

        targetMat = tempMat;
        // The final 160x90 size must equal the frames' size, because ColorTrack and DetectColor
        // use targetMat as a copy mask.
        Imgproc.resize(targetMat, targetMat, new Size(160, 90));
    }




    /// <summary>
    /// ColorTrack returns white where the colour is absent, and the mask copy also zeroes
    /// everything outside the search area. verifyMat is a separate copy so each findContours call
    /// gets its own input. The result is true only when there is exactly one outer contour and at
    /// least one more: under RETR_CCOMP, those extra contours are holes, such as a yellow patch
    /// enclosed by non-yellow pixels.
    /// </summary>
    public bool DetectColor(Mat srcMat, string trackColor)
    {
        bool tempB = false;

        Mat resultMat = ColorTrack(srcMat, trackColor);
        Mat resultMat2 = new Mat();
        resultMat.copyTo(resultMat2, targetMat);

        Mat verifyMat = new Mat();
        resultMat2.copyTo(verifyMat);

        List<MatOfPoint> contours2 = new List<MatOfPoint>();
        Mat hierarchy2 = new Mat();
        Imgproc.findContours(resultMat2, contours2, hierarchy2, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);
        List<MatOfPoint> contoursV = new List<MatOfPoint>();
        Mat hierarchyV = new Mat();
        Imgproc.findContours(verifyMat, contoursV, hierarchyV, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

        if (contours2.Count > 1 && contoursV.Count == 1)
        {
            tempB = true;
        }

        return tempB;
    }

    /// <summary>
    /// General variant: resizes to setResize, converts BGR to HSV, keeps pixels inside [minScalar,
    /// maxScalar], then cleans the mask with a 7x7 close, 6x6 erode, 14x14 dilate and a second
    /// close. Matched pixels stay white; nothing is inverted.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar)
    {
        Mat resizeMat = new Mat();
        Mat blurMat = new Mat();
        Mat hsvMat = new Mat();
        Mat binMat = new Mat();

        //缩小分辨率
        Imgproc.resize(srcMat, resizeMat, setResize);
        //得到HSV色彩空间的图片
        Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_BGR2HSV);

        Core.inRange(hsvMat, minScalar, maxScalar, binMat);

        Mat kernel;
        Mat kernel2;
        Mat erodeKernel;
        kernel = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        kernel2 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        erodeKernel = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(6, 6));

        Imgproc.morphologyEx(binMat, binMat, Imgproc.MORPH_CLOSE, kernel);//Morph_Close
        Imgproc.erode(binMat, binMat, erodeKernel);
        Imgproc.dilate(binMat, binMat, kernel2);//dilate 膨胀
        Imgproc.morphologyEx(binMat, binMat, Imgproc.MORPH_CLOSE, kernel);
        return binMat;
    }

    /// <summary>
    /// srcMat must be the same size as targetMat, because it is first copied through that mask and
    /// pixels outside it become black. The HSV ranges use OpenCV's 8-bit scale, with hue 0-180. Any
    /// colour name not listed uses the same range as "blue".
    /// </summary>
    public Mat ColorTrack(Mat srcMat, string trackColor)
    {
        Mat resizeMat1 = new Mat();
        Mat resizeMat = new Mat();
        Mat hsvMat = new Mat();
        Mat binMat = new Mat();

        srcMat.copyTo(resizeMat1, targetMat);
        //得到HSV色彩空间的图片

        if (trackColor == "blue")
        {
            Imgproc.cvtColor(resizeMat1, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), binMat);
        }
        else if (trackColor == "orange")
        {
            Imgproc.cvtColor(resizeMat1, hsvMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(hsvMat, new Scalar(49, 115, 164), new Scalar(117, 255, 255), binMat);
        }
        else if (trackColor == "yellow")
        {
            Imgproc.cvtColor(resizeMat1, hsvMat, Imgproc.COLOR_RGB2HSV);
            // Yellow means hue 20-60, saturation about 56-172 and value 239-255: bright,
            // moderately saturated pixels.
            Core.inRange(hsvMat, new Scalar(20, 55.78f, 239), new Scalar(60, 171.89f, 255), binMat);
        }
        else
        {
            Imgproc.cvtColor(resizeMat1, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), binMat);
        }


        Mat kernel;
        Mat kernel2;
        Mat erodeKernel;
        kernel = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        kernel2 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        erodeKernel = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));

        // Close fills small gaps, the 7x7 erode removes specks, the 14x14 dilate grows what
        // survives, and a final close smooths it. The inversion then makes the tracked colour 0
        // and everything else 255.
        Imgproc.morphologyEx(binMat, binMat, Imgproc.MORPH_CLOSE, kernel);//Morph_Close
        Imgproc.erode(binMat, binMat, erodeKernel);
        Imgproc.dilate(binMat, binMat, kernel2);//dilate 膨胀
        Imgproc.morphologyEx(binMat, binMat, Imgproc.MORPH_CLOSE, kernel);
        Imgproc.threshold(binMat, binMat, 0, 255, Imgproc.THRESH_BINARY_INV);

        return binMat;
    }

    /// <summary>
    /// Fills the caller's contours list with external contours of a copy of src, and reports the
    /// index and area of the largest. With no contours, both outputs are 0, so maxIndex 0 is only
    /// meaningful when maxArea is above 0.
    /// </summary>
    public void FindMaxContours(Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea)
    {
        //查找轮廓并返回面积最大的一个
        double currentArea = 0;
        double max = 0;
        Mat hierarchy = new Mat();
        Mat src2 = new Mat();
        src.copyTo(src2);
        int index = 0;
        Imgproc.findContours(src2, contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

        if (contours.Count > 0)
        {
            float[] radius = new float[1];
            Point center = new Point();

            List<MatOfPoint2f> contours_poly = new List<MatOfPoint2f>(contours.Count);


            for (int i = 0; i < contours.Count; i++)
            {
                MatOfPoint2f temp = new MatOfPoint2f(contours[i].toArray());

                contours_poly.Add(temp);


                currentArea = Imgproc.contourArea(contours[i]);//current contour area
                if (currentArea > max)
                {
                    max = currentArea;
                    index = i;
                }
            }
        }
        maxArea = max;
        maxIndex = index;
    }

    public void PlayModelAnimation()
    {

    }


    /// <summary>
    /// Called once, from jdtModelAnimationContorl. It tells a connected phone "scan over", which
    /// stops texture streaming, and stops detection. It also schedules the reveal: effect1 and
    /// modelCamera at once, model after 1 s, effect2 on at 3.8 s, effect4 at 20 s and effect2 off
    /// at 23 s.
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
        StartCoroutine(WaitForSetActive(effect2, true, 3.8f));

        StartCoroutine(WaitForSetActive(effect4, true, 20));
        StartCoroutine(WaitForSetActive(effect2, false, 23));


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
    /// Waits in scaled game time, so a Time.timeScale of 0 would hold the change.
    /// </summary>
    IEnumerator WaitForSetActive(GameObject go, bool act, float second)
    {
        yield return new WaitForSeconds(second);
        go.SetActive(act);
    }

    /// <summary>
    /// Reacts only when the main model's base-layer state hash changes. Entering "youdong" sets
    /// faceDetect, which makes Update add GameControl.
    /// </summary>
    public void modelAnimationContorl()
    {
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);


        if (modelAniStateIndex == modelAniState.fullPathHash)
        {
            return;
        }

        if (modelAniState.IsName("youdong"))
        {
            faceDetect = true;
        }

        modelAniStateIndex = modelAniState.fullPathHash;
    }

    /// <summary>
    /// Same change-detection pattern for the jdt model; entering "over" triggers ColorFoundedFunc.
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
    /// AddListener stacks listeners, so this runs once per load: from whichever loader finishes, or
    /// from the bundle loader's error path.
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

    public void backBtnEneter()
    {
        quitImg.SetActive(true);
    }

    public void cancelBtnEneter()
    {
        quitImg.SetActive(false);
    }

    /// <summary>
    /// Unload(false) drops the bundle but keeps objects already instantiated from it. Setting
    /// "IsGameBackToLevel" to "true" before loading "LevelSG" lets that scene know it was entered
    /// from here.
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
    /// The last component named exactly "GameObjMagSG" wins. Each of its public fields is copied
    /// into this class's public field of the same name, and the types must be assignable or
    /// SetValue throws. "ResDownLoadPath" and "ddGuideModelPath" are copied only when their text is
    /// non-empty. Because resourceDownload, aBURLJd and abLocalDownload may come from this copy,
    /// the loader choice follows it.
    /// </summary>
    void GetGameObjectFromManager()
    {
        foreach (Component item in GetComponents<Component>())
        {
            if (item.GetType().Name == "GameObjMagSG")
            {
                gameObjectManagerComp = item;
            }

        }

        foreach (FieldInfo fieldInfoM in gameObjectManagerComp.GetType().GetFields())
        {
            foreach (FieldInfo fieldInfo in this.GetType().GetFields())
            {
                if (fieldInfoM.Name == fieldInfo.Name)
                {
                    if (fieldInfoM.Name == "ResDownLoadPath" || fieldInfoM.Name == "ddGuideModelPath")
                    {
                        if (fieldInfoM.GetValue(gameObjectManagerComp).ToString() != string.Empty)
                        {
                            fieldInfo.SetValue(this, fieldInfoM.GetValue(gameObjectManagerComp));
                        }
                    }
                    else
                    {
                        fieldInfo.SetValue(this, fieldInfoM.GetValue(gameObjectManagerComp));
                    }
                }

            }

        }

        if (!resourceDownload)
        {
            StartCoroutine(LoadingModelFromAssetBundle());
        }
        else
        {
            StartCoroutine(LoadingModelFromResource());
        }


        // Runs alongside the model loader. Its first yield lets LoadingModelFromAssetBundle fill
        // aBURLJd, which that coroutine does before its own first yield.
        StartCoroutine(LoadingGameUIPrefab());
    }

    IEnumerator LoadingGameUIPrefab()
    {
        yield return null;
        if (!resourceDownload)
        {
            // Version 1 is passed to LoadFromCacheOrDownload, so a bundle already cached under
            // that version is reused instead of downloaded.
            string ResDownLoadPath = aBURLJd["GAMESG"]["GAMEUI"].ToString();
            if (abLocalDownload)
            {
                ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggameui";
            }
            WWW gameuiBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
            yield return gameuiBundle;
            // On a failed UI download, it waits for the model bundle request to finish and then
            // leaves the scene through quitBtnEneter.
            if (gameuiBundle.error != null)
            {
                Debug.Log("gameuiBundle 加载 出错  !!!!!");
                while (!resBundle.isDone) yield return null;
                quitBtnEneter();
                yield break;
            }

            AssetBundleRequest modelPrebReq = gameuiBundle.assetBundle.LoadAssetAsync("gameUI", typeof(GameObject));
            yield return modelPrebReq;
            Object modelPreb = modelPrebReq.asset;
            // The instance stays inactive until GameControl.InitGameUI enables it, which delays
            // ScoreMananger's Awake until its fields are set.
            gameUI = Instantiate(modelPreb) as GameObject;
            gameUI.SetActive(false);
            yield return null;
            modelPreb = null;


            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0, 0, 0);
            gameUI.transform.localScale = new Vector3(1, 1, 1);

            // Unload(false) frees the bundle while the instantiated gameUI stays alive.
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
            gameUI.transform.localPosition = new Vector3(0, 0, 0);
            gameUI.transform.localScale = new Vector3(1, 1, 1);

        }
    }

    /// <summary>
    /// Resources variant of the loader. Paths are built from the lesson number; with 3, the model
    /// is "SGGame/3/model/zy_0929". Single-frame yields spread the work over frames. Everything
    /// stays inactive until ColorFoundedFunc or GameControl turns it on.
    /// </summary>
    IEnumerator LoadingModelFromResource()
    {
        print("openedLessonNum: " + openedLessonNum);
        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/model/zy_0929", typeof(GameObject));
        model = Instantiate(modelPreb) as GameObject;
        model.SetActive(false);
        yield return null;
        modelPreb = null;

        // Parented under modelCamera, so the local offsets below place the models in front of that
        // camera.
        model.transform.parent = modelCamera.transform;
        model.transform.localPosition = new Vector3(0, -0.18f, 1.52f);

        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/model/zy_x1", typeof(GameObject));
        xtModel = Instantiate(modelPreb) as GameObject;
        xtModel.SetActive(false);
        yield return null;
        modelPreb = null;

        xtModel.transform.parent = modelCamera.transform;
        xtModel.transform.localPosition = new Vector3(0, -0.15f, 1.52f);

        // bgModel is a clone of xtModel; GameControl.InitGameModel later rescales and repositions
        // it.
        bgModel = Instantiate(xtModel);
        bgModel.SetActive(false);
        yield return null;
        modelPreb = null;
        bgModel.transform.parent = modelCamera.transform;





        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/t1", typeof(Texture2D));
        yield return null;
        targetImgTexture[0] = resources as Texture2D;
        resources = null;

        yield return null;
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/t3", typeof(Texture2D));
        yield return null;
        targetImgTexture[2] = resources as Texture2D;
        resources = null;


        yield return null;
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/objImg", typeof(Sprite));
        yield return null;
        objSprite = resources as Sprite;
        resources = null;


        yield return null;
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/zhichulai", typeof(AudioClip));
        yield return null;
        AudioClip audio1 = resources as AudioClip;
        resources = null;

        yield return null;
        audioDict.Add(audio1.name, audio1);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/xtchenggong", typeof(AudioClip));
        yield return null;
        AudioClip audio2 = resources as AudioClip;
        resources = null;

        yield return null;
        audioDict.Add(audio2.name, audio2);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/xttaopao", typeof(AudioClip));
        yield return null;
        AudioClip audio3 = resources as AudioClip;
        resources = null;

        yield return null;
        audioDict.Add(audio3.name, audio3);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/xiahu", typeof(AudioClip));
        yield return null;
        AudioClip audio4 = resources as AudioClip;
        resources = null;

        yield return null;
        audioDict.Add(audio4.name, audio4);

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

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/greatending", typeof(AudioClip));
        yield return null;
        AudioClip audio8 = resources as AudioClip;
        resources = null;

        yield return null;
        audioDict.Add(audio8.name, audio8);

        // audio6 was loaded from "bgm" and audio1 from "zhichulai". The lookups use each clip's
        // own name, which must equal the key stored above.
        bgmAS.clip = audioDict[audio6.name];

        gameAS.clip = audioDict[audio1.name];

        SetBtnFunc();
        // Setting loadingOver releases Update's gate. It has to come after every asset is in
        // place, because Update's first usable frame calls SetTargetRect on targetImgTexture[2].
        loadingOver = true;
        targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];


        loadingImg.SetActive(false);

    }

    /// <summary>
    /// Asset bundle variant of the loader. It loads the same assets by name, with the same frame
    /// spacing, from one bundle.
    /// </summary>
    IEnumerator LoadingModelFromAssetBundle()
    {
        if (aBURLJd == null)
        {
            aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));
        }

        print("openedLessonNum:  " + openedLessonNum);
        // With lesson 3 this reads aBURLJd["GAMESG"]["AB3"]; abLocalDownload overrides it with a
        // local file path.
        string ResDownLoadPath = aBURLJd["GAMESG"]["AB" + openedLessonNum].ToString();
        if (abLocalDownload)
        {
            ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggame2ab";
        }
        resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
        yield return resBundle;
        // On a download error, the buttons are wired and the loading image hidden, but loadingOver
        // stays false, so Update never gets past its gate and only Escape handling remains.
        if (resBundle.error != null)
        {
            Debug.Log("ab 加载 出错  !!!!!");
            SetBtnFunc();
            loadingImg.SetActive(false);
            yield break;
        }

        if (resBundle.isDone)
        {
            AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("zy_0929", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            model = Instantiate(modelPreb) as GameObject;
            model.SetActive(false);
            yield return null;
            modelPreb = null;

            model.transform.parent = modelCamera.transform;
            model.transform.localPosition = new Vector3(0, -0.18f, 1.52f);

            modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("zy_x1", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            xtModel = Instantiate(modelPreb) as GameObject;
            xtModel.SetActive(false);
            yield return null;
            modelPreb = null;

            xtModel.transform.parent = modelCamera.transform;
            xtModel.transform.localPosition = new Vector3(0, -0.15f, 1.52f);

            bgModel = Instantiate(xtModel);
            bgModel.SetActive(false);
            yield return null;
            modelPreb = null;
            bgModel.transform.parent = modelCamera.transform;


            /*                                  Image Block                                   */
            resources = resBundle.assetBundle.LoadAsset("t1", typeof(Texture2D));
            yield return null;
            targetImgTexture[0] = resources as Texture2D;

            resources = null;

            yield return null;
            resources = resBundle.assetBundle.LoadAsset("t3", typeof(Texture2D));
            yield return null;
            targetImgTexture[2] = resources as Texture2D;
            resources = null;


            yield return null;
            resources = resBundle.assetBundle.LoadAsset("objImg", typeof(Sprite));
            yield return null;
            objSprite = resources as Sprite;
            resources = null;


            /*                                  Audio Block                                   */
            yield return null;
            resources = resBundle.assetBundle.LoadAsset("zhichulai", typeof(AudioClip));
            yield return null;
            AudioClip audio1 = resources as AudioClip;
            print("audio1: " + audio1);
            resources = null;

            yield return null;
            audioDict.Add(audio1.name, audio1);

            resources = resBundle.assetBundle.LoadAsset("xtchenggong", typeof(AudioClip));
            yield return null;
            AudioClip audio2 = resources as AudioClip;
            resources = null;

            yield return null;
            audioDict.Add(audio2.name, audio2);

            resources = resBundle.assetBundle.LoadAsset("xttaopao", typeof(AudioClip));
            yield return null;
            AudioClip audio3 = resources as AudioClip;
            resources = null;

            yield return null;
            audioDict.Add(audio3.name, audio3);

            resources = resBundle.assetBundle.LoadAsset("xiahu", typeof(AudioClip));
            yield return null;
            AudioClip audio4 = resources as AudioClip;
            resources = null;

            yield return null;
            audioDict.Add(audio4.name, audio4);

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

            resources = resBundle.assetBundle.LoadAsset("greatending", typeof(AudioClip));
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

            // Unload(false) keeps the instantiated models, textures and clips while freeing the
            // bundle itself.
            resBundle.assetBundle.Unload(false);
        }
    }

    /// <summary>
    /// Round controller, added at runtime to the manager's GameObject. Left and right arrows send
    /// the main model toward a xiaotou, whose catch scores a point through ScoreMananger. Its
    /// public field names must match SGGameManager3's, because Start copies them by reflection.
    /// </summary>
    public class GameControl : MonoBehaviour
    {
        public WebCamTextureToMatSample quadQTMat;
        public GameObject Quad;

        public Mat rgbaMat;
        CascadeClassifier cascade;
        MatOfRect faces;
        Rect[] faceRects;

        Texture2D texture;
        Texture2D faceTexture;
        Color32[] colors;
        Color32[] faceColors;

        public GameObject modelCamera;
        public GameObject model;
        public GameObject xtModel_l;
        public GameObject xtModel_r;
        public GameObject xtModel;
        public GameObject bgModel;
        public Material faceMaterial;
        public GameObject faceCube;
        public GameObject quitImg;
        public GameObject bgPlane;

        public Dictionary<string, AudioClip> audioDict;

        private Vector3 modelPos;
        private AnimatorStateInfo gameAniState;
        private int tempAniStateInt = 0;
        private Component SGGameManager;
        private bool inited = false;
        private bool isModelMoving = false;

        Point center = new Point(0.5, 0.5);

        public GameObject gameUI;







        public ScoreMananger scoreMananger;
        public Sprite objSprite;
        public AudioSource gameAS;
        public AudioSource bgmAS;

        /// <summary>
        /// State for GetInitTime, shared by both xiaotou instances because both call the same
        /// GameControl.
        /// </summary>
        float rgTime = 0;

        // Use this for initialization
        void Start()
        {
            // Must run first: Quad, model, xtModel, bgModel, audioDict, gameUI and the audio
            // sources are all copied here from the manager component.
            GetGameObjectFromManager();

            cascade = new CascadeClassifier();
            cascade.load(Utils.getFilePath("lbpcascade_frontalface.xml"));


            if (cascade.empty())
            {
                Debug.LogError("cascade file is not loaded." + "Please copy from “OpenCVForUnity/StreamingAssets/” to “Assets/StreamingAssets/” folder. ");
            }

            // Keeps the screen awake for the camera-driven round.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            rgbaMat = new Mat();
            quadQTMat = Quad.GetComponent<WebCamTextureToMatSample>();
            // Created only when the local webcam component exists; with the phone stream,
            // quadQTMat is null.
            if (quadQTMat != null)
                faceTexture = new Texture2D(quadQTMat.rgbaMat.width(), quadQTMat.rgbaMat.height(), TextureFormat.RGBA32, false);


            InitGameModel();

            StartCoroutine(InitGameUI());
        }

        // Update is called once per frame
        void Update()
        {
            // inited is set at the end of InitGameModel's setup, so input and animation checks
            // wait for the models to be placed.
            if (!inited)
            {
                return;
            }
            inputDectect();
            AniamtorCheck();
        }

        void inputDectect()
        {
            // Arrow keys move the model only while the round is running and the quit dialog is
            // closed. The first AudioSource on model plays; InitGameModel adds the "yidong" clip
            // first and "xiahu" second.
            if (Input.GetKeyUp(KeyCode.LeftArrow)||Input.GetKeyUp(KeyCode.RightArrow))
            {
                if (!isGameOver && !quitImg.activeSelf)
                {
                    model.GetComponents<AudioSource>()[0].Play();
                    if (Input.GetKeyUp(KeyCode.LeftArrow))
                    {
                        print("left enter !!!!!");
                        // Targets x = -0.1 or +0.1, keeping the model's saved y and z.
                        StartCoroutine(foundXiaotou(new Vector3(-0.1f, modelPos.y, modelPos.z)));
                    }
                    else
                    {
                        print("right enter !!!!!");
                        StartCoroutine(foundXiaotou(new Vector3(0.1f, modelPos.y, modelPos.z)));
                    }

                }
            }
        }

        /// <summary>
        /// Presses that arrive while a move is running are dropped through isModelMoving. The
        /// model's x scale turns negative when the target lies to its left. It steps 0.01 per
        /// physics update along its own x axis until it is within 0.01 of the target.
        /// </summary>
        IEnumerator foundXiaotou(Vector3 distPos)
        {
            if (isModelMoving)
            {
                yield break;
            }
            isModelMoving = true;
            int direct = 0;
            print("distPos: " + distPos);
            if (model.transform.localPosition.x > distPos.x)
            {
                direct = -1;
                model.transform.localScale = new Vector3(-2.5f, 2.5f, 2.5f);
            }
            else
            {
                direct = 1;
                model.transform.localScale = new Vector3(2.5f, 2.5f, 2.5f);
            }


            while (Vector3.Distance(model.transform.localPosition, distPos) > 0.01f)
            {
                yield return new WaitForFixedUpdate();
                model.transform.Translate(new Vector3(-0.01f, 0, 0) * direct);
            }
            print("move over!!!");
            isModelMoving = false;

            // Once the move ends: play the second source ("xiahu"), set Animator "fanyin", and
            // after 0.1 s tell the xiaotou on that side it was found. BeFound counts the catch
            // only while that xiaotou is within 0.9 of centre.
            model.GetComponents<AudioSource>()[1].Play();
            model.GetComponent<Animator>().SetBool("fanyin", true);

            yield return new WaitForSeconds(0.1f);
            if (direct == -1)
            {
                xtModel_l.SendMessage("BeFound");
            }
            else
            {
                xtModel_r.SendMessage("BeFound");
            }
        }


        /// <summary>
        /// Returns the next hiding time for a xiaotou, in seconds. Trace from 0: draw 1.3 from [0,
        /// 1.5) and return it; since 1.3 is at least 1.2, the next call returns 4; the call after
        /// that draws again (say 0.5) and, because 0.5 is below 1.2, draws a second value to
        /// return. A draw of 1.2 or more is always followed by a 4.
        /// </summary>
        public float GetInitTime()
        {
            if (rgTime == 4)
            {
                rgTime = Random.Range(0f, 1.5f);
            }

            if (rgTime >= 1.2f)
            {
                rgTime = 4;
            }
            else
            {
                rgTime = Random.Range(0f, 1.5f);
            }
            print("rgTime:  " + rgTime);
            return rgTime;
        }

        bool isGameOver = false;
        /// <summary>
        /// Sent by ScoreMananger when time runs out after ten or more points. It returns the model
        /// to its start, triggers "shengli", swaps the background music for "greatending", and
        /// hides one named child of bgModel and both xiaotou.
        /// </summary>
        void GreatEnding()
        {
            print("GreatEnding!!!!!!!");
            isGameOver = true;
            model.transform.localPosition = modelPos;
            model.GetComponent<Animator>().SetTrigger("shengli");

            gameAS.clip = audioDict["greatending"];

            bgmAS.Stop();
            gameAS.Play();
            bgModel.transform.Find("dsy2_shark:pPlane88").gameObject.SetActive(false);
            xtModel_r.SetActive(false);
            xtModel_l.SetActive(false);
        }

        /// <summary>
        /// Sent by ScoreMananger at the end of every round. isGameOver blocks further arrow input.
        /// </summary>
        void GameOver()
        {
            isGameOver = true;
            print("GameOver!!!!!!!!");

            quitImg.SetActive(false);

            bgmAS.Stop();
            xtModel_r.SetActive(false);
            xtModel_l.SetActive(false);
            model.SetActive(false);
        }

        int tempDirect;
        /// <summary>
        /// gameUI is still inactive, so ScoreMananger's Awake and OnEnable wait until
        /// SetActive(true) below. That ordering ensures gameManager is assigned before Awake's
        /// SetValue reads it.
        /// </summary>
        IEnumerator InitGameUI()
        {
            yield return null;
            scoreMananger = gameUI.AddComponent<ScoreMananger>();
            scoreMananger.gameManager = gameObject;

            gameUI.SetActive(true);
        }

        void InitGameModel()
        {
            // The start position is saved so GreatEnding can snap the model back and the arrow
            // targets can keep its y and z.
            modelPos = model.transform.localPosition;
            model.AddComponent<AudioSource>().clip = audioDict["yidong"];
            model.AddComponent<AudioSource>().clip = audioDict["xiahu"];

            // xtModel_l is the loaded xtModel itself, mirrored with a negative x scale at x =
            // -1.2.
            xtModel_l = xtModel;
            xtModel_l.transform.localScale = new Vector3(-2f, 2f, 2f);
            xtModel_l.transform.localPosition = new Vector3(-1.2f, -0.252f, xtModel_l.transform.localPosition.z);


            bgModel.transform.parent = modelCamera.transform;
            bgModel.transform.localScale = new Vector3(4, 4, 4);
            bgModel.transform.localPosition = new Vector3(0.357f, -0.268f, 2.588f);
            bgModel.SetActive(true);
            bgModel.GetComponent<Animator>().SetTrigger("bg");

            // The right-side xiaotou is cloned after the left one is placed but before xiaotou is
            // added, so the clone does not copy that component; it is then given a positive scale
            // at x = 1.2.
            xtModel_r = Instantiate(xtModel_l);
            xtModel_r.transform.parent = modelCamera.transform;
            xtModel_r.transform.position = xtModel_l.transform.position;
            xtModel_r.transform.localScale = new Vector3(2, 2, 2);
            xtModel_r.transform.localPosition = new Vector3(1.2f, -0.252f, 1.57f);

            inited = true;

            xtModel_l.SetActive(true);
            xtModel_r.SetActive(true);

            // Each xiaotou's Start runs on a later frame, so the audioDict, gameControl and
            // mainModel values assigned here are in place when Start reads audioDict.
            xtModel_l.AddComponent<xiaotou>().audioDict = audioDict;
            xtModel_r.AddComponent<xiaotou>().audioDict = audioDict;

            xtModel_l.GetComponent<xiaotou>().gameControl = this;
            xtModel_r.GetComponent<xiaotou>().gameControl = this;

            xtModel_l.GetComponent<xiaotou>().mainModel = model;
            xtModel_r.GetComponent<xiaotou>().mainModel = model;
        }

        /// <summary>
        /// Does nothing once the left model's local x is above -0.38; otherwise nudges it 0.001
        /// along its own x axis.
        /// </summary>
        void rModelMove()
        {
            if (xtModel_l.transform.localPosition.x > -0.38f)
            {
                return;
            }

            xtModel_l.transform.Translate(new Vector3(-0.001f, 0, 0));
        }

        /// <summary>
        /// Caches the main model's state hash so the check below reacts only on a state change.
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
        /// Finds the component whose type name contains "SGGameManager" (the last match wins) and
        /// copies its public fields into same-named public fields here, skipping empty
        /// "ResDownLoadPath" and "ddGuideModelPath".
        /// </summary>
        void GetGameObjectFromManager()
        {
            foreach (Component item in GetComponents<Component>())
            {
                if (item.GetType().Name.Contains("SGGameManager"))
                {
                    SGGameManager = item;
                }

            }

            foreach (FieldInfo fieldInfoM in SGGameManager.GetType().GetFields())
            {
                foreach (FieldInfo fieldInfo in this.GetType().GetFields())
                {
                    if (fieldInfoM.Name == fieldInfo.Name)
                    {
                        if (fieldInfoM.Name == "ResDownLoadPath" || fieldInfoM.Name == "ddGuideModelPath")
                        {
                            if (fieldInfoM.GetValue(SGGameManager).ToString() != string.Empty)
                            {
                                fieldInfo.SetValue(this, fieldInfoM.GetValue(SGGameManager));
                            }

                        }
                        else
                        {
                            fieldInfo.SetValue(this, fieldInfoM.GetValue(SGGameManager));
                        }
                    }
                }
            }
        }


        /// <summary>
        /// One xiaotou character. It walks toward the centre; if found on the way, it scores a
        /// point and runs away, otherwise it succeeds. Either way it hides, waits a time from
        /// GetInitTime, and starts again from its starting spot.
        /// </summary>
        public class xiaotou : MonoBehaviour
        {
            bool beifaxian;
            Animator ani;
            AnimatorStateInfo gameAniState;
            int tempAniStateInt = 0;

            Vector3 xtmodelPos;
            public GameObject mainModel;
            public GameControl gameControl;
            public GameObject GameManager;
            public GameObject gameUI;
            AudioSource modelAS1;
            AudioSource modelAS2;

            public Dictionary<string, AudioClip> audioDict;
            Component SGGameManager;

            // Use this for initialization

            void Start()
            {
                // Needs a GameObject named "GameManager" that carries GameControl, to reach gameUI
                // for scoring.
                GameManager = GameObject.Find("GameManager");
                gameUI = GameManager.GetComponent<GameControl>().gameUI;
                ani = GetComponent<Animator>();

                // Captured in Start, after InitGameModel has placed the model, so this is the spot
                // each cycle returns to.
                xtmodelPos = transform.localPosition;

                modelAS1 = gameObject.AddComponent<AudioSource>();
                modelAS1.clip = audioDict["xtchenggong"];
                modelAS1.playOnAwake = false;
                modelAS2 = gameObject.AddComponent<AudioSource>();
                modelAS2.clip = audioDict["xttaopao"];
                modelAS2.playOnAwake = false;



                TouDongxi();
            }

            // Update is called once per frame
            void Update()
            {
                AniamtorCheck();
            }

            /// <summary>
            /// Starts a cycle: clears the found flag, stops both sounds, and walks toward the
            /// centre point.
            /// </summary>
            public void TouDongxi()
            {
                beifaxian = false;

                if (modelAS1.isPlaying)
                {
                    modelAS1.Stop();
                }
                if (modelAS2.isPlaying)
                {
                    modelAS2.Stop();
                }

                StartCoroutine(xtModelMove(new Vector3(0, -0.252f, 1.519f)));
            }


            /// <summary>
            /// Same reflection copy as GameControl's, but it searches only this GameObject's
            /// components.
            /// </summary>
            void GetGameObjectFromManager()
            {
                foreach (Component item in GetComponents<Component>())
                {
                    if (item.GetType().Name.Contains("SGGameManager"))
                    {
                        SGGameManager = item;
                    }

                }

                foreach (FieldInfo fieldInfoM in SGGameManager.GetType().GetFields())
                {
                    foreach (FieldInfo fieldInfo in this.GetType().GetFields())
                    {
                        if (fieldInfoM.Name == fieldInfo.Name)
                        {
                            if (fieldInfoM.Name == "ResDownLoadPath" || fieldInfoM.Name == "ddGuideModelPath")
                            {
                                if (fieldInfoM.GetValue(SGGameManager).ToString() != string.Empty)
                                {
                                    fieldInfo.SetValue(this, fieldInfoM.GetValue(SGGameManager));
                                }

                            }
                            else
                            {
                                fieldInfo.SetValue(this, fieldInfoM.GetValue(SGGameManager));
                            }
                        }
                    }
                }
            }


            void AniamtorCheck()
            {
                gameAniState = ani.GetCurrentAnimatorStateInfo(0);

                if (tempAniStateInt == gameAniState.fullPathHash)
                {
                    return;
                }
                // Entering either end state schedules the reset at 90% of that state's length in
                // seconds, so it happens just before the clip ends.
                if (gameAniState.IsName("xiaotouchenggong") || gameAniState.IsName("taozou"))
                {
                    StartCoroutine(RestPosition(gameAniState.length * 0.9f, xtmodelPos));
                }

                tempAniStateInt = gameAniState.fullPathHash;
            }

            /// <summary>
            /// Steps 0.004 per physics update along the model's own x axis until it is within 0.35
            /// of the target; the distance includes y and z. A catch, set by BeFound, is checked
            /// after each step.
            /// </summary>
            IEnumerator xtModelMove(Vector3 distPos)
            {
                int direct = 0;
                if (transform.localPosition.x > distPos.x)
                {
                    direct = -1;
                }
                else
                {
                    direct = 1;
                }
                while (Vector3.Distance(transform.localPosition, distPos) > 0.35f)
                {
                    yield return new WaitForFixedUpdate();
                    transform.Translate(new Vector3(-0.004f, 0, 0) * direct);
                    // 检测到目标后停止移动
                    if (beifaxian)
                    {
                        // Goes to ScoreMananger.addPoint on the gameUI object, then triggers
                        // "taozou" and plays the "xttaopao" clip.
                        gameUI.SendMessage("addPoint");

                        ani.SetTrigger("taozou");

                        print("beifaxian!!");
                        modelAS2.Play();
                        break;
                    }
                }
                yield return null;
                // Reaching the target without being caught triggers "chenggong" and plays the
                // "xtchenggong" clip.
                if (!beifaxian)
                {
                    print("move over !!!!!!");

                    GetComponent<Animator>().SetTrigger("chenggong");
                    modelAS1.Play();
                }



            }

            /// <summary>
            /// Moves the model 10 units down to hide it, clears the found flag, waits the time from
            /// GetInitTime (up to 4 s), then restores the saved position and starts the next cycle.
            /// </summary>
            IEnumerator RestPosition(float sec, Vector3 resV3)
            {
                yield return new WaitForSeconds(sec);
                print("RestPosition !!!!!!!");
                transform.localPosition = new Vector3(resV3.x, resV3.y - 10, resV3.z);
                beifaxian = false;
                float time = gameControl.GetInitTime();

                print(gameObject + "  ,  wait: " + time);
                yield return new WaitForSeconds(time);

                print(gameObject + "  ,  out: " + time);
                transform.localPosition = resV3;

                TouDongxi();
            }



            void OnTriggerEnter(Collider collider)
            {
            }

            /// <summary>
            /// Sent from GameControl.foundXiaotou. The catch counts only while this model's local
            /// |x| is under 0.9; xtModelMove reads the flag on its next step.
            /// </summary>
            void BeFound()
            {
                print(gameObject.name + "  be found !!!!!");
                if (Mathf.Abs(gameObject.transform.localPosition.x) < 0.9f)
                {
                    beifaxian = true;
                }
            }
        }


        /// <summary>
        /// Round timer and score panel on gameUI. Its GameObject fields are bound to child objects
        /// by name in SetValue, and it talks to GameControl through SendMessage on gameManager.
        /// </summary>
        public class ScoreMananger : MonoBehaviour
        {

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

            public int point = 0;
            private bool greatEnding = false;

            // Use this for initialization
            void Awake()
            {
                // SetValue must run before the listeners are added, because it binds win_quite and
                // win_again. gameManager must already be set, which GameControl.InitGameUI
                // ensures.
                SetValue();

                win_quite.GetComponent<Button>().onClick.AddListener(QuitBtnEnter);
                win_again.GetComponent<Button>().onClick.AddListener(AgainBtnEnter);
            }

            /// <summary>
            /// Runs each time gameUI is enabled, resetting the score and restarting the 60-second
            /// timer.
            /// </summary>
            void OnEnable()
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
            /// Removes 0.1 every 0.1 s, so 600 steps make about 60 s, plus frame slack. The Slider
            /// clamps at minValue 0, which ends the loop. Ten or more points first play the great
            /// ending and wait 5 s before GameOver.
            /// </summary>
            IEnumerator CountDownTime()
            {
                while (timeSlider.GetComponent<Slider>().value > 0)
                {
                    yield return new WaitForSeconds(0.1f);
                    timeSlider.GetComponent<Slider>().value -= 0.1f;
                }
                yield return null;
                if (greatEnding)
                {
                    gameManager.SendMessage("GreatEnding");
                    yield return new WaitForSeconds(5f);
                }
                GameOver();
            }


            /// <summary>
            /// SendMessage reaches GameControl.GameOver on the manager object. The win panel then
            /// shows with stars, and the selection moves to win_again for the confirm keys.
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

                // The tenth point is the first with point above 9, which enables the great ending.
                if (point > 9)
                {
                    greatEnding = true;
                }
            }


            /// <summary>
            /// Star bands: 0 points give 0 stars, 1-2 give 1, 3-4 give 2, 5-9 give 3, 10-14 give 4
            /// and 15 or more give 5. Example: 7 points give 3 stars.
            /// </summary>
            public void showStar()
            {
                print("point: " + point);
                if (point == 0)
                {
                    StartCoroutine(SetStar(0));
                }
                else if (point > 0 && point < 3)
                {
                    StartCoroutine(SetStar(1));
                }
                else if (point >= 3 && point < 5)
                {
                    StartCoroutine(SetStar(2));
                }
                else if (point >= 5 && point < 10)
                {
                    StartCoroutine(SetStar(3));
                }
                else if (point >= 10 && point < 15)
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
                // Reloading the active scene rebuilds every manager from scratch.
                SceneManager.LoadScene(SceneManager.GetActiveScene().name);
            }

            void QuitBtnEnter()
            {
                // Reaches SGGameManager3.quitBtnEneter, which unloads assets and returns to
                // "LevelSG".
                gameManager.SendMessage("quitBtnEneter");
            }

            /// <summary>
            /// Hides every child of score, then reveals the first level children one per second;
            /// score needs at least five children for a 5-star result.
            /// </summary>
            IEnumerator SetStar(int level)
            {
                for (int a = 0; a < score.transform.childCount; a++)
                {
                    score.transform.GetChild(a).gameObject.SetActive(false);
                }
                for (int i = 0; i < level; i++)
                {
                    yield return new WaitForSeconds(1f);
                    score.transform.GetChild(i).gameObject.SetActive(true);
                }
            }

            /// <summary>
            /// Walks every Transform under gameUI, inactive ones included, and assigns it to the
            /// public GameObject field whose name equals the child's name or that name plus
            /// "(Clone)". When names repeat, the last one wins. It then takes objSprite from
            /// SGGameManager3 and quitImg from GameControl, overriding any child bound to quitImg.
            /// </summary>
            void SetValue()
            {
                Transform[] gos = gameObject.GetComponentsInChildren<Transform>(true);
                for (int j = 0; j < gos.Length; j++)
                {
                    foreach (FieldInfo fieldInfo in GetType().GetFields())
                    {
                        if (fieldInfo.FieldType == gos[j].gameObject.GetType())
                        {
                            if (gos[j].name == fieldInfo.Name || gos[j].name == fieldInfo.Name + "(Clone)")
                            {
                                fieldInfo.SetValue(this, gos[j].gameObject);

                            }
                        }
                    }
                }


                objSprite = gameManager.GetComponent<SGGameManager3>().objSprite;
                objectImg.GetComponent<Image>().sprite = objSprite;
                objImg.GetComponent<Image>().sprite = objSprite;


                quitImg = gameManager.GetComponent<GameControl>().quitImg;
            }

        }
    }




    /// <summary>
    /// TCP server for a single phone camera client. A connection is accepted on a thread-pool
    /// callback and handed to Update through firstClientConnected. Frames are read from que as
    /// length, type and payload. While no client is ready, the UDP broadcaster advertises this
    /// device.
    /// </summary>
    public class ServerForCamera : MonoBehaviour
    {
        Socket serverSocket; //服务器端socket
        /// <summary>
        /// The only key ever used is 0. Accept adds that key, so each disconnect path removes it
        /// before ServerReAccept.
        /// </summary>
        Dictionary<int, Socket> clients = new Dictionary<int, Socket>(); //客户端集合
        Socket serverRevSocket;
        public GameObject serverBroadcast;
        public GameObject targetPlane;
        public GameObject GameManager;
        /// <summary>
        /// Size of the receive buffer used by each Receive call; larger messages are assembled
        /// across calls in que.
        /// </summary>
        public int maxSize = 1024;
        public int myProt = 8885;   //端口  
        public string host = "0.0.0.0";
        byte[] result;
        int nclientId;
        bool needSend = false;

        public float ctime = 0f;
        public float sendingInterval;
        public RawImage rimg;
        public bool needShowShutterBtn = false;
        public bool realTimeSending = false;
        public InputField inputSendingInterval;

        Texture2D newTexture;
        public Texture2D texture;
        /// <summary>
        /// Receive buffer of raw bytes that tryGetMsg slices into messages; CloseSocket clears it
        /// so partial frames do not carry over to the next client.
        /// </summary>
        public List<byte> que = new List<byte>();

        bool _init = false;

        public bool clientConnected = false;
        bool firstClientConnected = false;
        bool clientLost = false;
        bool getTexture = false;
        int checkingTime;
        /// <summary>
        /// Watchdog counter. It is reset to -200 by each received image and counts up on each
        /// Update that finds no complete message while textures are expected; passing 100 means 301
        /// empty updates in a row, after which the client is dropped.
        /// </summary>
        int time1 = -200;
        void Awake()
        {

            // Adding SvrBroadcast to an active child runs its OnEnable at once, so broadcasting
            // starts here.
            serverBroadcast = new GameObject("broadcast");
            serverBroadcast.transform.parent = gameObject.transform;
            serverBroadcast.AddComponent<SvrBroadcast>();

            // Found by name, so the scene needs an object named "targetPlane" for SendTargetImg.
            targetPlane = GameObject.Find("targetPlane");
        }

        // Use this for initialization
        void Start()
        {

            initServer();
        }


        /// <summary>
        /// 初始化服务器
        /// </summary>
        public void initServer()
        {
            serverBroadcast.SetActive(true);


            // The 1x1 placeholder is replaced by the first LoadImage; SGGameManager3 ignores
            // frames narrower than 160 until then.
            texture = new Texture2D(1, 1);
            result = new byte[maxSize];

            IPAddress ip = IPAddress.Parse(host);

            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            serverSocket.Bind(new IPEndPoint(ip, myProt));

            serverSocket.Listen(10);    //设定最多10个排队连接请求  
            //开始异步接受客户端连接请求
            serverSocket.BeginAccept(Accept, serverSocket);
            Debug.Log(string.Format("启动监听{0}成功", serverSocket.LocalEndPoint.ToString()));

        }




        void Update()
        {
            // The accept callback runs off the main thread, so the greeting is sent here on the
            // next Update: "ServerAccept" as a type 1 text message.
            if (firstClientConnected)
            {
                firstClientConnected = false;
                sendAllClient(Encoding.Default.GetBytes("ServerAccept"), 1);
                clientConnected = true;
            }

            if (clientConnected)
            {
                checkingTime++;

                // Drains the socket into que, then pulls every complete message. The loop stops at
                // the first null, where the watchdog counts only if textures were requested and
                // the client is not already lost.
                tryRecv();
                while (true)
                {
                    Msg msg = tryGetMsg();
                    if (msg == null)
                    {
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

                    // Type 0 carries an encoded image for LoadImage and resets the watchdog; type
                    // 1 carries a text command.
                    if (msg.types == 0)
                    {
                        time1 = -200;
                        texture.LoadImage(msg.data);
                    }
                    else if (msg.types == 1)
                    {
                        string str = Encoding.Default.GetString(msg.data);
                        print(Encoding.Default.GetString(msg.data));
                        switch (str)
                        {
                            // Handshake: runs only while the broadcaster is active, so a repeated
                            // "ClientReady" is ignored. It stops broadcasting, replies
                            // "ServerReady", asks for textures and sets the shutter button state.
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

                            case "GetTempletImg":
                                print("SendTargetImg!!!!");
                                SendTargetImg();
                                break;

                            // The client closing on purpose releases key 0 before re-accepting, so
                            // Accept can add it again.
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
            if (_init)
            {


            }
        }

        public void SendTargetImg()
        {

            // Sends the texture currently on targetPlane as PNG (type 0). EncodeToPNG needs a
            // texture readable from script.
            Texture2D temp = targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
            print(temp.format);
            sendAllClient(temp.EncodeToPNG(), 0);
        }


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

        public void ScanOver()
        {
            getTexture = false;
            sendAllClient(Encoding.Default.GetBytes("scan over"), 1);
        }



        void OnGUI()
        {
        }


        /// <summary>  
        /// 接受客户端连接的回调函数  
        /// </summary>  
        /// <param name="iar"></param>  
        void Accept(IAsyncResult iar)
        {
            // EndAccept throws ObjectDisposedException once OnDestroy has closed the listener;
            // that case just returns.
            Socket socket = (Socket)iar.AsyncState;
            Socket client;
            try { client = socket.EndAccept(iar); } catch (ObjectDisposedException) { return; }
            if (null != client)
            {
                lock (clients)
                {
                    clients.Add(0, client);
                }
                Debug.Log("a new client is come.");
                // Hands the connection to the main thread; Update sends the greeting and sets
                // clientConnected.
                firstClientConnected = true;

                serverRevSocket = clients[0];
            }
        }



        public void ServerReAccept()
        {
            serverSocket.BeginAccept(Accept, serverSocket);
        }

        public void CheckClienStillOn(string str)
        {
            sendAllClient(Encoding.Default.GetBytes(str), 1);

        }





        /// <summary>
        /// Reads only what is already available, so the main thread never blocks. Any socket error
        /// marks the client lost and closes it.
        /// </summary>
        void tryRecv()
        {
            while (serverRevSocket.Available > 0)
            {
                try
                {
                    int Recv_Count = serverRevSocket.Receive(result);
                    for (int i = 0; i < Recv_Count; i++)
                    {
                        que.Add(result[i]);
                    }

                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                    clientLost = true;
                    time1 = -200;
                    CloseSocket();
                    break;
                }
            }
        }

        /// <summary>
        /// Frame layout: 4-byte length, 4-byte type, then length bytes of payload, with both
        /// integers read by BitConverter in machine byte order. Example: length 5, type 1 and five
        /// text bytes make 13 bytes, all removed together. A length below 0 or above 16 MiB drops
        /// the connection and the queue.
        /// </summary>
        public Msg tryGetMsg()
        {
            if (que.Count > 8)
            {
                byte[] bs_len = que.GetRange(0, 4).ToArray();
                int len = BitConverter.ToInt32(bs_len, 0);
                byte[] bs_type = que.GetRange(4, 4).ToArray();
                int type = BitConverter.ToInt32(bs_type, 0);
                if (len < 0 || len > 16 * 1024 * 1024)
                {
                    print("invalid message length: " + len);
                    CloseSocket();
                    que.Clear();
                    return null;
                }
                if (que.Count >= 8 + len)
                {
                    Msg msg = new Msg();
                    msg.len = len;
                    msg.types = type;
                    msg.data = que.GetRange(8, len).ToArray();
                    que.RemoveRange(0, 8 + len);
                    return msg;
                }
            }
            return null;
        }

        /// <summary>
        /// Iterates over a copy, because a failed send can run CloseSocket, which removes the entry
        /// from clients.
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
        /// Writes the same layout tryGetMsg reads: the length, then the type, then the payload. A
        /// send error drops the client only when the socket reports it is no longer connected.
        /// </summary>
        void sendMsg(int cid, byte[] bs, int bytesType)
        {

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

                UnityEngine.Debug.LogException(e);

                if (!myClientSocket.Connected)
                {
                    clientLost = true;
                    CloseSocket();
                    time1 = -200;
                }
            }
        }

        /// <summary>
        /// 移除客户端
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
        /// Does nothing before any client has connected. Otherwise it shuts down and closes the
        /// client socket, frees key 0, restarts the broadcast, waits for a new connection and
        /// clears queued bytes.
        /// </summary>
        public void CloseSocket()//用于面板按钮响应或客户端主动关闭
        {

            print("CloseSocket!!!");
            if (null == serverRevSocket)
            {
                return;
            }

            try
            {
                serverRevSocket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception e)
            {

                UnityEngine.Debug.LogException(e);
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

        /// <summary>
        /// Going to background drops the client. On resume, a connection accepted but not yet
        /// greeted by Update is discarded and the server re-accepts.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)//application onPause_callback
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

        void OnDestroy()
        {
            print("OnDestroy!!!!!!!!!!");
            // Closing the listener also ends a pending BeginAccept, which Accept handles.
            serverSocket.Close();
            if (null != serverRevSocket)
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
    /// One received frame: payload length, type (0 image data, 1 text command) and payload bytes.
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
    /// Advertises this device over UDP so the phone can find the TCP server. OnEnable sends once
    /// and starts a thread that repeats every 2 s until StopBroadcast or OnDisable; the socket,
    /// target and payload are static and shared.
    /// </summary>
    public class SvrBroadcast : MonoBehaviour
    {
        static Socket sock;
        static IPEndPoint iep1;

        static byte[] data;
        Thread thread1;
        Socket serverSocket;

        bool startBroadcast = false;
        public string host = "0.0.0.0";
        void OnEnable()
        {
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            // The target comes from the PlayerPrefs key "BroadcastAddress" and defaults to the
            // IPv4 broadcast address, on port 9050.
            iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);
            string hostname = System.Net.Dns.GetHostName();
            IPAddress[] ips = System.Net.Dns.GetHostAddresses(hostname);
            string ValidIP = string.Empty;

            // Uses the first non-loopback IPv4 address. If none exists it returns before
            // broadcasting, and no thread is started.
            for (int i = 0; i < ips.Length; i++)
            {
                if (ips[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ips[i]))
                {
                    print(ips[i].ToString());
                    ValidIP = ips[i].ToString();
                    break;
                }
            }
            if (ValidIP == string.Empty)
            {
                return;
            }

            string deviceName = SystemInfo.deviceModel;
            // Payload format: the IP, the marker "*DeviceName:*" and the device model, encoded
            // with Encoding.Default.
            data = Encoding.Default.GetBytes(ValidIP + "*DeviceName:*" + deviceName);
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
        /// Sent by ServerForCamera on "ClientReady". Clearing the flag ends the loop after its
        /// current sleep.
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

        /// <summary>
        /// Runs when ServerForCamera deactivates this object. A thread still alive is aborted and
        /// the socket closed; OnEnable creates a fresh socket next time.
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
