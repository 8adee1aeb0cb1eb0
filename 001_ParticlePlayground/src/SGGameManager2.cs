/*
 * Runs one camera-driven game scene. It copies public fields from a sibling component by
 * reflection, then loads the model, target images and audio clips from Resources or from an
 * AssetBundle. Each frame it pulls an image into rgbMat, either from a webcam component added to
 * Quad or from a ServerForCamera that receives images over TCP. Until the target colour is found,
 * it checks the frame for green inside the target mask, and sustained hits drive the jdtModel
 * animator; its "over" state calls ColorFoundedFunc. Later the model's "youdong" state starts
 * GameControl and the music, once. Nothing past key handling runs until loadingOver is set by a
 * loader.
 */
using UnityEngine;
using OpenCVForUnity;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using OpenCVForUnitySample;
using LitJson;
using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Reflection;
using Object = UnityEngine.Object;
using Rect = OpenCVForUnity.Rect;

public partial class SGGameManager2 : MonoBehaviour
{
    /// <summary>
    /// Added to Quad in Start only when a local camera counts as usable; otherwise it stays null
    /// and frames come from camServer.
    /// </summary>
    public WebCamTextureToMatSample quadQTMat;

    /// <summary>
    /// Working copy of the current frame. Update mirrors it horizontally before any detection.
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
    public GameObject xtModel;
    public GameObject bgModel;
    public GameObject loadingImg;
    public GameObject cameraLostImg;
    public GameObject gameUI;
    public GameObject effect1;
    public GameObject effect2;
    public GameObject effect3;
    public GameObject effect4;

    /// <summary>
    /// Clips are keyed by AudioClip.name and filled by the loaders. Update later looks up "try", so
    /// a clip with that name must be among those loaded.
    /// </summary>
    public Dictionary<string, AudioClip> audioDict;
    public Material faceMaterial;

    /// <summary>
    /// Ten slots, but the loaders fill only index 0, which is shown on targetPlane, and index 2,
    /// which SetTargetRect turns into the detection mask.
    /// </summary>
    public Texture2D[] targetImgTexture;

    /// <summary>
    /// If the reflection copy leaves this null, LoadingModelFromAssetBundle parses it from
    /// PlayerPrefs before its first yield. LoadingGameUIPrefab waits one frame first, so by the
    /// time it reads this field the value is already set.
    /// </summary>
    public JsonData aBURLJd;
    public bool abLocalDownload;
    /// <summary>
    /// True selects the Resources loaders; false selects the AssetBundle loaders.
    /// </summary>
    public bool resourceDownload;

    public AudioSource gameAS;
    public Sprite objSprite;
    public ServerForCamera camServer;
    public GameObject serverForCameraObj;
    public GameObject broadCastObj;
    public bool openCamServer;


    private string ABJdOfStrStr = "ABJdOfStr";
    private string openedLessonNumStr = "OpenedLessonNum";
    /// <summary>
    /// PlayerPrefs key. The local webcam is used only when this key holds exactly "true" and at
    /// least one device is listed.
    /// </summary>
    private string LeTVCameraCheckStr = "IsLetvCameraFound";
    private string isGameBackToLevelStr = "IsGameBackToLevel";

    /// <summary>
    /// Kept after loading so UnloadResources can unload the lesson bundle when leaving the scene.
    /// </summary>
    private WWW resBundle;
    private Object resources;
    private Object modelPreb;
    /// <summary>
    /// Set to 2 in Start. Being private, it is not touched by the reflection copy, which reads only
    /// public fields. It picks the Resources folder, the bundle key "AB2" and the local bundle
    /// name.
    /// </summary>
    private int openedLessonNum;
    private int openedLevelNum;

    /// <summary>
    /// The sibling component whose type name is "GameObjMagSG"; its public fields are the source of
    /// the reflection copy.
    /// </summary>
    private Component gameObjectManagerComp;

    private Texture2D texture;
    private Texture2D previewTexture;
    /// <summary>
    /// Doubles as the "buffers allocated" flag: while it is null, Update sizes texture and
    /// previewTexture from the first frame that is at least 160 px wide.
    /// </summary>
    private Color32[] colors;
    /// <summary>
    /// Single-channel 160x90 mask built by SetTargetRect; 255 marks the area where colour is
    /// checked.
    /// </summary>
    private Mat targetMat;

    /// <summary>
    /// Set by ColorFoundedFunc; from then on the colour-detection branch in Update is skipped.
    /// </summary>
    private bool foundedTagetColor = false;
    private bool loadingOver = false;
    /// <summary>
    /// Makes sure GameControl is added and the music started only once.
    /// </summary>
    private bool setGameControl = false;
    /// <summary>
    /// Set by modelAnimationContorl when the model enters "youdong"; the face cascade does not
    /// touch it.
    /// </summary>
    private bool faceDetect = false;

    private CascadeClassifier cascade;
    private MatOfRect faces;
    private Rect[] faceRects;

    private float faceFoundTime;

    private AnimatorStateInfo modelAniState;
    /// <summary>
    /// Last seen fullPathHash, so state-entry logic runs only when the hash changes.
    /// </summary>
    private int modelAniStateIndex = 1;

    private AnimatorStateInfo jdtAniState;
    private int jdtAniStateIndex = 1;

    /// <summary>
    /// Debounce in seconds: it grows by deltaTime while green is detected and shrinks at twice that
    /// rate otherwise, with a floor of 0.
    /// </summary>
    private float foundedTime;




    void Awake()
    {
        // -1 is SleepTimeout.NeverSleep, which keeps the screen on during play.
        Screen.sleepTimeout = -1;


    }
    // Use this for initialization
    void Start()
    {
        targetImgTexture = new Texture2D[10];
        audioDict = new Dictionary<string, AudioClip>();
        openedLessonNum = 2;

        // Runs first, so public references such as modelCamera, Quad and cameraLostImg copied from
        // the manager are in place for the lines below. It also starts the loading coroutines.
        GetGameObjectFromManager();

        gameAS = modelCamera.GetComponent<AudioSource>();
        cascade = new CascadeClassifier();
        // The cascade file is read from StreamingAssets. If it fails, an error is only logged and
        // play continues.
        cascade.load(Utils.getFilePath("lbpcascade_frontalface.xml"));
        rgbMat = new Mat();
        if (cascade.empty())
        {
            Debug.LogError("cascade file is not loaded.Please copy from “OpenCVForUnity/StreamingAssets/” to “Assets/StreamingAssets/” folder. ");
        }

        // With no camera device, or with the flag not set to "true", the scene falls back to the
        // network camera and shows the camera-lost notice.
        if (WebCamTexture.devices.Length == 0 ||
            PlayerPrefs.GetString(LeTVCameraCheckStr) != "true")
        {
            cameraLostImg.SetActive(true);
            initServerCamera();
            print("camera not found !!!");
        }
        else
        {
            quadQTMat = Quad.AddComponent<WebCamTextureToMatSample>();
            print("camera found !!!");
        }

        // Unmirrored at first. Update sets the X scale to -1 when the network camera first
        // supplies frames.
        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1f, 1f);

    }

    // Update is called once per frame
    void Update()
    {

        // Polled before the loading check so Escape can reach the quit dialog while loading is
        // still in progress.
        InputDetect();

        if (!loadingOver)
            return;

        // faceDetect becomes true only after the model plays "youdong", which follows the
        // colour-found sequence.
        if (!setGameControl && faceDetect)
        {
            setGameControl = true;
            gameAS.clip = audioDict["try"];
            gameAS.Play();
            gameObject.AddComponent<GameControl>();
            bgmAS.loop = true;
            bgmAS.Play();
        }

        if ((quadQTMat != null && quadQTMat.rgbaMat != null) ||
            (camServer != null && camServer.texture != null))
        {
            #region
            // A connected network client takes priority over the local webcam. Its texture is
            // converted into a temporary RGBA Mat, copied into rgbMat, then released.
            if (camServer != null && camServer.clientConnected)
            {
                Mat img = new Mat(camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
                Utils.texture2DToMat(camServer.texture, img);
                img.copyTo(rgbMat);
                img.release();

                // On the first network frame after the camera-lost screen, the notice is hidden
                // and the orthographic size set to 180. If Quad has no texture yet, both Quad and
                // targetPlane are mirrored.
                if (cameraLostImg.activeSelf)
                {
                    cameraLostImg.SetActive(false);
                    mainCamera.GetComponent<Camera>().orthographicSize = 180f;

                    if (Quad.GetComponent<MeshRenderer>().material.mainTexture == null)
                    {
                        Quad.GetComponent<MeshRenderer>().material.mainTexture = camServer.texture;
                        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1f, 1f);
                        Quad.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1f, 1f);
                    }
                }

            }
            else if (WebCamTexture.devices.Length != 0 &&
            PlayerPrefs.GetString(LeTVCameraCheckStr) == "true")
            {
                quadQTMat.rgbaMat.copyTo(rgbMat);
            }
            else
            {
                // With no source available, the notice is shown and the rest of Update, including
                // modelAnimationContorl, is skipped for this frame.
                if (!cameraLostImg.activeSelf)
                {
                    cameraLostImg.SetActive(true);
                }

                return;
            }

            #endregion
            // A flip code of 1 mirrors around the vertical axis, so left and right match the
            // viewer.
            Core.flip(rgbMat, rgbMat, 1);
            if (colors == null)
            {
                // Frames narrower than 160 px are skipped until a larger one arrives, so the
                // buffers are never sized from them.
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

                // A Unity Plane is 10 units across and lies in XZ, while a Quad is 1 unit in XY.
                // Dividing by 10 and mapping Y to Z makes targetPlane cover the Quad.
                targetPlane.transform.localScale = new Vector3(Quad.transform.localScale.x / 10f,
                    1, Quad.transform.localScale.y / 10f);
                // Needs targetImgTexture[2]. That is guaranteed here, because the loaders set
                // loadingOver only after filling slot 2.
                SetTargetRect();
            }

            if (!foundedTagetColor)
            {
                // 4:3 frames are cut to a centred 16:9 band so they line up with the mask. For
                // 640x480, the ratio is 1.333, the band is 0.5625*640=360 high, and
                // midH=(480-360)/2=60, giving Rect(0,60,640,360), which is then shrunk to 160x90.
                // Other ratios are resized straight to 160x90.
                float tRatio = rgbMat.width() / (float)rgbMat.height();
                Mat dMat;
                if (tRatio <= 1.4 && tRatio >= 1.3)
                {

                    int midH = (int)(rgbMat.height() - 0.5625f * rgbMat.width()) / 2;
                    Rect rectCrop = new Rect(0, midH, rgbMat.width(), (int)(0.5625f * rgbMat.width()));
                    dMat = new Mat(rgbMat, rectCrop);
                    Imgproc.resize(dMat, dMat, new Size(160, 90));
                }
                else
                {
                    dMat = new Mat();
                    Imgproc.resize(rgbMat, dMat, new Size(160, 90));
                }

                if (DetectColor(dMat, "green"))
                {

                    // The cap check stops growth just past 0.2 s. At 60 fps (deltaTime≈0.0167),
                    // about 13 consecutive hits are needed before "found" is set.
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
                    // Misses drain twice as fast. From 0.2 s it takes about 0.1 s of misses to
                    // reach 0, which clears "found" and stops the jdtModel audio.
                    foundedTime -= Time.deltaTime * 2f;
                    if (foundedTime <= 0f)
                    {
                        foundedTime = 0f;
                        jdtModel.GetComponent<Animator>().SetBool("found", false);
                        if (jdtModel.GetComponent<AudioSource>().isPlaying)
                        {
                            jdtModel.GetComponent<AudioSource>().Stop();
                        }
                    }
                }


                // Polled here so that entering "over" fires ColorFoundedFunc, which ends this
                // branch by setting foundedTagetColor.
                jdtModelAnimationContorl();

            }
            else if (faceDetect)
            {
            }


        }

        // Runs every frame after loading unless a frame source was missing above, so model must
        // already exist.
        modelAnimationContorl();

    }


    /// <summary>
    /// Reuses a child named "noticeText_tongping" when present. Otherwise it builds a Text child,
    /// using the font of the first Text under cameraLostImg (inactive ones included). It then
    /// creates the ServerForCamera object, whose Awake and Start open the listener.
    /// </summary>
    void initServerCamera()
    {
        if (cameraLostImg.transform.Find("noticeText_tongping") != null)
        {
            cameraLostImg.transform.Find("noticeText_tongping").gameObject.SetActive(true);
        }
        else
        {
            GameObject nText = new GameObject("noticeText");
            Text nTextText = nText.AddComponent<Text>();

            nTextText.font = cameraLostImg.GetComponentsInChildren<Text>(true)[0].font;
            nTextText.fontSize = 15;
            nTextText.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
            nTextText.transform.parent = cameraLostImg.transform;
            nText.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-60, -140, 0);
            nText.GetComponent<RectTransform>().sizeDelta = new Vector2(317, 75);
            nText.transform.localScale = new Vector3(1, 1, 1);
        }


        serverForCameraObj = new GameObject("ServerForCamera");
        camServer = serverForCameraObj.AddComponent<ServerForCamera>();

    }

    /// <summary>
    /// Escape is ignored while loading or while gameUI's "winImg" is shown. On the camera-lost
    /// screen it leaves the scene at once. Otherwise it toggles quitImg and selects cancelBtn, so
    /// the confirm keys below act on it.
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
            }
            else
            {
                quitImg.SetActive(true);
                EventSystem.current.SetSelectedGameObject(cancelBtn);
            }
        }

        // Any of these three keys clicks the currently selected UI object; that object is expected
        // to carry a Button.
        KeyCode key1 = (KeyCode)10;
        KeyCode key2 = KeyCode.A;
        KeyCode key5 = KeyCode.L;
        if (Input.GetKeyUp(key1) || Input.GetKeyUp(key2) || Input.GetKeyUp(key5))
        {
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
            }
        }
    }

    /// <summary>
    /// Builds targetMat from the alpha channel (index 3) of targetImgTexture[2]. THRESH_BINARY_INV
    /// at 8 gives 255 where alpha ≤ 8 and 0 elsewhere, so the transparent part of the image becomes
    /// the active area. The same 4:3 crop and 160x90 resize as in Update keeps the mask aligned
    /// with dMat pixel for pixel.
    /// </summary>
    public void SetTargetRect()
    {
        Mat targetMatrix = new Mat(targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
        Utils.texture2DToMat(targetImgTexture[2], targetMatrix);

        List<Mat> mvs = new List<Mat>();
        Core.split(targetMatrix, mvs);
        targetMat = mvs[3];

        Imgproc.threshold(targetMat, targetMat, 8, 255, Imgproc.THRESH_BINARY_INV);

        float std = targetMat.width() / (float)targetMat.height();
        Mat dMat;
        if (std <= 1.4 && std >= 1.3)
        {

            int midH = (int)(targetMat.height() - 0.5625f * targetMat.width()) / 2;
            Rect rectCrop = new Rect(0, midH, targetMat.width(), (int)(0.5625f * targetMat.width()));
            print(midH + "  , " + 1.7777778f + "  ,  " + targetMat.width() + " , " + targetMat.height() + "  ,  " + rectCrop);
            dMat = new Mat(targetMat, rectCrop);
        }
        else
        {
            dMat = targetMat;
        }
        targetMat = dMat;
        Imgproc.resize(targetMat, targetMat, new Size(160, 90));

    }

    #region opencv color dectect

    /// <summary>
    /// ColorTrack returns 0 on green and 255 elsewhere, and copying through targetMat keeps only
    /// the masked area. Detection succeeds when RETR_EXTERNAL finds exactly one outer region and
    /// RETR_CCOMP finds more than one contour. That means a single non-green region with at least
    /// one hole, i.e. green patches lying inside the target area.
    /// </summary>
    public bool DetectColor(Mat srcMat, string trackColor)
    {

        bool founded = false;
        Mat bimg1 = ColorTrack(srcMat, trackColor);
        Mat target = new Mat();
        bimg1.copyTo(target, targetMat);
        Mat obackup = new Mat();
        target.copyTo(obackup);
        List<MatOfPoint> contours1 = new List<MatOfPoint>();
        Mat hierarchy1 = new Mat();
        Imgproc.findContours(target, contours1, hierarchy1, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);

        List<MatOfPoint> contours2 = new List<MatOfPoint>();
        Mat hierarchy2 = new Mat();
        Imgproc.findContours(obackup, contours2, hierarchy2, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);
        if (contours1.Count > 1 && contours2.Count == 1)
        {
            founded = true;
        }

        return founded;
    }

    /// <summary>
    /// Resizes to setResize, converts to HSV, keeps pixels within [minScalar,maxScalar], then
    /// closes 7x7, erodes 6x6, dilates 14x14 and closes 7x7 again. The result is not inverted: 255
    /// marks the matched colour.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar)
    {
        Mat resizeMat = new Mat();
        Mat newMat = new Mat();
        Mat hsvMat = new Mat();
        Mat threshold = new Mat();

        Imgproc.resize(srcMat, resizeMat, setResize);

        Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_BGR2HSV);

        Core.inRange(hsvMat, minScalar, maxScalar, threshold);

        Mat kernel = new Mat();
        Mat kernel1 = new Mat();
        Mat kernel2 = new Mat();
        kernel = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7), new Point(-1, -1));
        kernel1 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14), new Point(-1, -1));
        kernel2 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(6, 6), new Point(-1, -1));
        Imgproc.morphologyEx(threshold, threshold, Imgproc.MORPH_CLOSE, kernel);
        Imgproc.erode(threshold, threshold, kernel2);
        Imgproc.dilate(threshold, threshold, kernel1);
        Imgproc.morphologyEx(threshold, threshold, Imgproc.MORPH_CLOSE, kernel);

        return threshold;
    }

    /// <summary>
    /// Pixels outside targetMat are zeroed first. Each colour then uses its own conversion and HSV
    /// bounds on OpenCV's 8-bit scale (H 0–180, S and V 0–255), and any other name falls back to
    /// the blue bounds. After cleanup, the final threshold inverts the result so the matched colour
    /// ends up 0.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, string trackColor)
    {
        Mat backup = new Mat();
        srcMat.copyTo(backup, targetMat);
        Mat resizeMat = backup;
        Mat newMat = new Mat();
        Mat hsvMat = new Mat();
        Mat threshold = new Mat();
        if (trackColor == "blue")
        {

            Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_RGB2HSV);


            Core.inRange(hsvMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), threshold);
        }
        else if (trackColor == "orange")
        {
            Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_BGR2HSV);

            Core.inRange(hsvMat, new Scalar(49, 115, 164), new Scalar(117, 255, 255), threshold);
        }
        else if (trackColor == "yellow")
        {
            Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_RGB2HSV);

            Core.inRange(hsvMat, new Scalar(20, 55.78f, 239), new Scalar(60, 171.89f, 255), threshold);
        }
        else if (trackColor == "red")
        {
            Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_BGR2HSV);

            Core.inRange(hsvMat, new Scalar(115, 98, 0), new Scalar(141, 255, 255), threshold);
        }
        else if (trackColor == "green")
        {
            Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_RGB2HSV);

            Core.inRange(hsvMat, new Scalar(53.4f, 85.3f, 144.5f), new Scalar(80, 255, 255), threshold);
        }
        else
        {
            Imgproc.cvtColor(resizeMat, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), threshold);
        }


        Mat kernel = new Mat();
        Mat kernel1 = new Mat();
        Mat kernel2 = new Mat();
        kernel = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7), new Point(-1, -1));
        kernel1 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14), new Point(-1, -1));
        kernel2 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7), new Point(-1, -1));
        Imgproc.morphologyEx(threshold, threshold, Imgproc.MORPH_CLOSE, kernel);
        Imgproc.erode(threshold, threshold, kernel2);
        Imgproc.dilate(threshold, threshold, kernel1);
        Imgproc.morphologyEx(threshold, threshold, Imgproc.MORPH_CLOSE, kernel);
        // With threshold 0 and BINARY_INV, every nonzero pixel becomes 0 and every zero becomes
        // 255.
        Imgproc.threshold(threshold, threshold, 0, 255, Imgproc.THRESH_BINARY_INV);

        return threshold;
    }

    /// <summary>
    /// Finds outer contours on a copy of src, adding them to the caller's list. It picks the
    /// largest by contourArea, using strict &gt; so the first of equal areas wins. With no
    /// contours, or only zero-area ones, both outputs stay 0.
    /// </summary>
    public void FindMaxContours(Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea)
    {

        double tmparea = 0;
        double tmp = 0;
        Mat hierarchy = new Mat();
        Mat threshMat = new Mat();
        src.copyTo(threshMat);
        int index = 0;
        Imgproc.findContours(threshMat, contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);
        if (contours.Count > 0)
        {
            float[] radius = new float[1];
            Point center = new Point();
            List<MatOfPoint2f> re_contours = new List<MatOfPoint2f>();
            for (int i = 0; i < contours.Count; i++)
            {
                MatOfPoint2f re_contour = new MatOfPoint2f(contours[i].toArray());
                re_contours.Add(re_contour);
                tmparea = Imgproc.contourArea(contours[i]);
                if (tmparea > tmp)
                {
                    tmp = tmparea;
                    index = i;
                }
            }
        }
        maxArea = tmp;
        maxIndex = index;
    }
    #endregion


    public void PlayModelAnimation()
    {

    }

    /// <summary>
    /// Tells the network client the scan is over, stops detection and hides the target. All delays
    /// count from this call: effect1 and modelCamera appear now, model at 1 s, effect2 from 3.8 s
    /// to 30 s, and effect4 from 31 s.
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
        StartCoroutine(WaitForSetActive(effect4, true, 31f));
        StartCoroutine(WaitForSetActive(effect2, false, 30f));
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
    /// Activates or deactivates go after the given delay; a delay of 0 still waits until a later
    /// frame.
    /// </summary>
    IEnumerator WaitForSetActive(GameObject go, bool act, float second)
    {
        yield return new WaitForSeconds(second);

        go.SetActive(act);
    }

    /// <summary>
    /// Acts only when the layer-0 state hash changes. Entering "youdong" sets faceDetect, which
    /// nothing here resets.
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
    /// Same change-only check, so ColorFoundedFunc fires once per entry into "over".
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
    /// Both loaders call this at the end of loading, and the bundle loader also calls it on error,
    /// so the quit dialog works in either case.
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
    /// Unload(false) frees the bundle but keeps objects already loaded from it. The PlayerPrefs
    /// flag is written before "LevelSG" is loaded, so that scene sees the return from the game.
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
    /// Finds the component by type name, keeping the last match. It copies every public field whose
    /// name also exists as a public field here. ResDownLoadPath and ddGuideModelPath are copied
    /// only when their string form is non-empty.
    /// </summary>
    void GetGameObjectFromManager()
    {
        Component[] compA = this.GetComponents<Component>();
        foreach (Component comp in compA)
        {
            if (comp.GetType().Name == "GameObjMagSG")
            {
                gameObjectManagerComp = comp;

            }
        }

        FieldInfo[] fiA = gameObjectManagerComp.GetType().GetFields();
        FieldInfo[] gofiA = this.GetType().GetFields();
        foreach (FieldInfo fi in fiA)
        {

            foreach (FieldInfo gofi in gofiA)
            {
                if (fi.Name == gofi.Name)
                {

                    if (fi.Name == "ResDownLoadPath" || fi.Name == "ddGuideModelPath")
                    {
                        if (fi.GetValue(gameObjectManagerComp).ToString() != string.Empty)
                        {
                            gofi.SetValue(this, fi.GetValue(gameObjectManagerComp));
                        }

                    }
                    else
                    {
                        gofi.SetValue(this, fi.GetValue(gameObjectManagerComp));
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
        // Runs alongside the model loader; the UI is instantiated inactive.
        StartCoroutine(LoadingGameUIPrefab());
    }

    IEnumerator LoadingGameUIPrefab()
    {
        // One frame of delay, so the model loader, started just before, has already filled
        // aBURLJd.
        yield return null;

        if (!resourceDownload)
        {

            string ResDownLoadPath = aBURLJd["GAMESG"]["GAMEUI"] + "";
            if (abLocalDownload)
            {
                ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/" + "sggameui";
            }
            // Version 1 means a cached copy is reused for as long as the version number stays 1.
            WWW gameuiBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
            yield return gameuiBundle;
            if (gameuiBundle.error != null)
            {
                // Waits for the lesson bundle request to finish before leaving, so UnloadResources
                // can deal with it.
                Debug.Log("gameuiBundle 加载 出错  !!!!!");
                while (!resBundle.isDone) yield return null;
                quitBtnEneter();
                yield break;
            }


            AssetBundleRequest modelPrebReq = gameuiBundle.assetBundle.LoadAssetAsync("gameUI", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;

            gameUI = Instantiate(modelPreb) as GameObject;
            gameUI.SetActive(false);
            yield return null;
            modelPreb = null;

            // Parented next to quitImg, with local position and scale reset so the prefab keeps
            // its authored layout.
            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0, 0, 0);
            gameUI.transform.localScale = new Vector3(1f, 1f, 1f);

            // Unload(false) leaves the instantiated UI and its assets intact.
            gameuiBundle.assetBundle.Unload(false);
        }
        else
        {
            modelPreb = Resources.Load("SGGame/GameUI/" + "gameUI", typeof(GameObject));
            gameUI = Instantiate(modelPreb) as GameObject;
            gameUI.SetActive(false);
            yield return null;
            modelPreb = null;

            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0, 0, 0);
            gameUI.transform.localScale = new Vector3(1f, 1f, 1f);
        }
    }

    /// <summary>
    /// Loads the model (placed under modelCamera at a fixed offset), the "she_x" model and a clone
    /// of it as bgModel. It then loads t1 into slot 0, the objImg sprite, t3 into slot 2 and six
    /// clips keyed by clip name. Each step yields a frame, and loadingOver is set only after
    /// everything is in place.
    /// </summary>
    IEnumerator LoadingModelFromResource()
    {
        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/model/" + "she_0929", typeof(GameObject));
        model = Instantiate(modelPreb) as GameObject;
        model.SetActive(false);
        yield return null;
        modelPreb = null;

        model.transform.parent = modelCamera.transform;

        model.transform.localPosition = new Vector3(0, -0.18f, 1.857f);

        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/model/" + "she_x", typeof(GameObject));
        xtModel = Instantiate(modelPreb) as GameObject;
        xtModel.SetActive(false);
        yield return null;
        modelPreb = null;

        xtModel.transform.parent = modelCamera.transform;
        xtModel.transform.localPosition = new Vector3(-0.352f, 0.5f, 1.78f);

        // Cloned from the already placed xtModel instance, not from the prefab.
        bgModel = Instantiate(xtModel);
        bgModel.SetActive(false);
        yield return null;
        modelPreb = null;

        bgModel.transform.parent = modelCamera.transform;


        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/" + "t1", typeof(Texture2D));
        yield return null;
        targetImgTexture[0] = resources as Texture2D;

        resources = null;

        yield return null;
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/" + "objImg", typeof(Sprite));
        yield return null;
        objSprite = resources as Sprite;

        resources = null;


                yield return null;
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/" + "t3", typeof(Texture2D));
        yield return null;
        targetImgTexture[2] = resources as Texture2D;

        resources = null;
        yield return null;
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/" + "zhichulai", typeof(AudioClip));
        yield return null;
        AudioClip audio1 = resources as AudioClip;

        resources = null;

        yield return null;
        
        // Dictionary.Add throws if two clips share a name, which would stop the coroutine before
        // loadingOver is set.
        audioDict.Add(audio1.name, audio1);
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/" + "greatending", typeof(AudioClip));
        yield return null;
        AudioClip audio3 = resources as AudioClip;

        resources = null;

            yield return null;
        
        audioDict.Add(audio3.name, audio3);
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/" + "xiahu", typeof(AudioClip));
        yield return null;
        AudioClip audio4 = resources as AudioClip;

        resources = null;

                yield return null;
        
        audioDict.Add(audio4.name, audio4);
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/" + "yidong", typeof(AudioClip));
        yield return null;
        AudioClip audio5 = resources as AudioClip;

        resources = null;

                yield return null;
        
        audioDict.Add(audio5.name, audio5);
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/" + "bgm", typeof(AudioClip));
        yield return null;
        AudioClip audio6 = resources as AudioClip;

        resources = null;

                yield return null;
        
        audioDict.Add(audio6.name, audio6);
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/" + "try", typeof(AudioClip));
        yield return null;
        AudioClip audio7 = resources as AudioClip;

        resources = null;

                yield return null;
        
        audioDict.Add(audio7.name, audio7);
        // bgm and zhichulai are assigned by the name each clip actually has.
        bgmAS.clip = audioDict[audio6.name];
        gameAS.clip = audioDict[audio1.name];

        SetBtnFunc();
        // Set after slot 2 is filled, because Update's first frame after this calls SetTargetRect.
        loadingOver = true;
        targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];
        loadingImg.SetActive(false);

    }


    /// <summary>
    /// Uses the URL under key "AB" plus the lesson number, or the local "sggame" plus number plus
    /// "ab" file. On a download error, only the buttons are wired and the loading image hidden;
    /// loadingOver stays false, so Update never gets past key handling. Asset order matches the
    /// Resources loader, except that xtModel is left active here.
    /// </summary>
    IEnumerator LoadingModelFromAssetBundle()
    {

        if (aBURLJd == null)
        {
            aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));
        }
        print("openedLessonNum:  " + openedLessonNum);
        string ResDownLoadPath = aBURLJd["GAMESG"]["AB" + openedLessonNum] + "";
        if (abLocalDownload)
        {

            ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/" + "sggame" + openedLessonNum + "ab";

        }
        resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);

        yield return resBundle;
        if (resBundle.error != null)
        {
            Debug.Log("ab 加载 出错  !!!!!");
            SetBtnFunc();
            loadingImg.SetActive(false);
            yield break;
        }



        if (resBundle.isDone)
        {

            AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("she_0929", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            model = Instantiate(modelPreb) as GameObject;
            model.SetActive(false);
            yield return null;
            modelPreb = null;

            model.transform.parent = modelCamera.transform;

            model.transform.localPosition = new Vector3(0, -0.18f, 1.857f);

            modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("she_x", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            xtModel = Instantiate(modelPreb) as GameObject;

            xtModel.transform.parent = modelCamera.transform;
            xtModel.transform.localPosition = new Vector3(-0.352f, 0.5f, 1.78f);

            bgModel = Instantiate(xtModel);
            bgModel.SetActive(false);
            yield return null;
            modelPreb = null;

            bgModel.transform.parent = modelCamera.transform;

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
            bgmAS.clip = audioDict[audio6.name];
            gameAS.clip = audioDict[audio1.name];

            SetBtnFunc();
            loadingOver = true;
            targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];
            yield return null;
            loadingImg.SetActive(false);
            // Unload(false) keeps the instantiated models, textures and clips usable after the
            // bundle is released.
            resBundle.assetBundle.Unload(false);

        }
    }
}
