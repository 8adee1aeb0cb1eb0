/*
 * Runs a camera-driven scan game: it loads lesson models, textures, audio and UI from Resources or
 * asset bundles, takes each frame from a local webcam component or a phone streaming over TCP, and
 * looks for a red patch inside the transparent window of a template image. A detection held past
 * 0.2 s drives the jdtModel animator; its "over" state calls ColorFoundedFunc, and the model's
 * "yidong" state lets Update add GameControl, Pirates and Sea to start the shooting round. Nested
 * behaviours reach the manager through the static Instance and stop on
 * GameControl.gameControl.isGameOver, which is set when ScoreMananger's 60-second countdown ends.
 */
using OpenCVForUnity;
using OpenCVForUnitySample;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using System.Text;
using LitJson;
using System;
/// <summary>
/// 登月
/// </summary>
public class SGGameManager23 : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the last manager to wake wins. The nested behaviours (Pirates, Sea,
    /// EnemyShip, FlyCoin) read modelCamera, model, bullet, enemy, coin and GameAudioPlay through
    /// this static.
    /// </summary>
    public static SGGameManager23 Instance;

    /// <summary>
    /// Added to Quad in Start only when a webcam exists and the camera preference is "true".
    /// Otherwise it stays null and frames come from camServer instead.
    /// </summary>
    public WebCamTextureToMatSample quadQTMat;

    /// <summary>
    /// Per-frame working image, filled from whichever source is active and then flipped
    /// horizontally in place before detection.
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

    public GameObject enemy;

    public GameObject bullet;

    public GameObject beck;

    public GameObject coin;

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
    /// Keyed by AudioClip.name as the loading coroutines add clips. Lookups such as "try",
    /// "greatending" or "shibai" throw if no loaded clip carries that exact name, and a second clip
    /// with the same name makes Add throw.
    /// </summary>
    public Dictionary<string, AudioClip> audioDict;

    public Material faceMaterial;

    /// <summary>
    /// Ten slots, of which the loaders fill only index 0 (shown on targetPlane and sent to the
    /// phone) and index 2 (its alpha channel becomes the detection mask in SetTargetRect).
    /// </summary>
    public Texture2D[] targetImgTexture;

    public Texture2D[] huaTexture;

    /// <summary>
    /// Parsed JSON holding bundle URLs under ["GAMESG"]["AB23"] and ["GAMESG"]["GAMEUI"];
    /// LoadingModelFromAssetBundle parses it from PlayerPrefs when the reflection copy left it
    /// null.
    /// </summary>
    public JsonData aBURLJd;

    public bool abLocalDownload;

    /// <summary>
    /// True selects the Resources.Load coroutines; false selects the asset-bundle coroutines for
    /// both the lesson content and the game UI.
    /// </summary>
    public bool resourceDownload;

    public AudioSource gameAS;

    public Sprite objSprite;

    public Material hua1Material;

    public Material hua2Material;

    public ServerForCamera camServer;



    public GameObject serverForCameraObj;

    public GameObject broadCastObj;



    public bool openCamServer;



    /// <summary>
    /// Kept as a field so UnloadResources can unload the lesson bundle if the scene is left before
    /// loading finished.
    /// </summary>
    WWW resBundle;

    UnityEngine.Object modelPreb;

    UnityEngine.Object resources;

    int openedLessonNum;

    int openedLevelNum;

    Texture2D texture;

    Texture2D previewTexture;

    Color32[] colors;

    /// <summary>
    /// A 160x90 single-channel mask built once by SetTargetRect. Template pixels with alpha 8 or
    /// less become 255 and all others 0, so only the transparent window of the template is
    /// examined.
    /// </summary>
    Mat targetMat;

    /// <summary>
    /// Set once by ColorFoundedFunc; from then on Update skips all color detection for the rest of
    /// the scene.
    /// </summary>
    bool foundedTagetColor;

    /// <summary>
    /// Set at the end of a successful loading coroutine. Until then Update only handles input,
    /// because the model, textures and clips it uses are not yet there.
    /// </summary>
    bool loadingOver;

    /// <summary>
    /// One-shot guard so the switch into the shooting game (audio plus AddComponentToModel) happens
    /// on a single frame only.
    /// </summary>
    bool setGameControl;

    /// <summary>
    /// Set by modelAnimationContorl when the model's animator first enters the "yidong" state.
    /// </summary>
    bool isModelShowOver;

    CascadeClassifier cascade;

    MatOfRect faces;

    OpenCVForUnity.Rect[] faceRects;

    /// <summary>
    /// PlayerPrefs keys: bundle JSON, opened lesson, camera check (must read "true" to use the
    /// webcam), and the flag written before returning to the level scene.
    /// </summary>
    string ABJdOfStrStr = "ABJdOfStr";

    string openedLessonNumStr = "OpenedLessonNum";

    string LeTVCameraCheckStr = "IsLetvCameraFound";

    string isGameBackToLevelStr = "IsGameBackToLevel";

    float faceFoundTime;

    /// <summary>
    /// Debounce accumulator in seconds. It grows by deltaTime while red is detected, shrinks at
    /// twice that rate otherwise and is clamped at 0.
    /// </summary>
    float foundedTime;

    public List<GameObject> Num_List = new List<GameObject>();

    AnimatorStateInfo modelAniState;

    /// <summary>
    /// Last seen animator fullPathHash. Starting at 1 makes the first real state count as a change,
    /// so the state checks run on the first frame.
    /// </summary>
    private int modelAniStateIndex = 1;

    AnimatorStateInfo jdtAniState;

    private int jdtAniStateIndex = 1;

    Component gameObjectManagerComp;

    /// <summary>
    /// Runs before any Start, so Instance is ready before GameControl or the nested behaviours are
    /// added; the screen is also kept from dimming during camera play.
    /// </summary>
    void Awake()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Instance = this;
    }
    // Use this for initialization
    void Start()
    {
        // These public arrays and the dictionary are created before GetGameObjectFromManager, so a
        // same-named public field on GameObjMagSG would replace them during the reflection copy.
        materialArray = new Material[4];
        targetImgTexture = new Texture2D[10];
        huaTexture = new Texture2D[4];
        audioDict = new Dictionary<string, AudioClip>();
        // Selects the "SGGame/23/..." Resources folders, the "AB23" JSON key and the local
        // "sggame23ab" bundle file.
        openedLessonNum = 23;
        GetGameObjectFromManager();
        // Read after the reflection copy because modelCamera is one of the fields filled from the
        // GameObjMagSG component.
        gameAS = modelCamera.GetComponent<AudioSource>();
        rgbMat = new Mat();
        // The phone server is used when there is no webcam or the preference is not "true"; Update
        // repeats this same test to pick where each frame comes from.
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
        // Normal horizontal scale; the phone path later switches it to -1 to mirror the template
        // plane along with the Quad.
        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1.0f, 1.0f);
    }

    // Update is called once per frame
    void Update()
    {
        // Input is polled before the loading check so Escape and the quit dialog work while assets
        // are still loading.
        InputDetect();
        if (!loadingOver)
        {
            return;
        }
        // First frame after the model's intro reaches "yidong": plays the "try" clip, starts the
        // looping background music and hands control to the shooting game.
        if (!setGameControl && isModelShowOver)
        {
            setGameControl = true;
            gameAS.clip = audioDict["try"];
            gameAS.Play();
            bgmAS.loop = true;
            bgmAS.Play();
            AddComponentToModel();
        }
        // Proceeds only when one source has data. camServer.texture is created 1x1 in initServer,
        // so it is non-null as soon as the server starts, even before any client connects.
        if ((quadQTMat != null && quadQTMat.rgbaMat != null) || (camServer != null && camServer.texture != null))
        {
            if (camServer != null && camServer.clientConnected)
            {
                // The phone frame is converted into a fresh Mat each frame and released right
                // after the copy so native memory does not build up.
                Mat tempMat = new Mat(camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
                Utils.texture2DToMat(camServer.texture, tempMat);
                tempMat.copyTo(rgbMat);
                tempMat.release();
                // First frame after the notice was shown: hides it and sets the camera's
                // orthographic size. The Quad's texture is bound only once, and both the Quad and
                // targetPlane get a -1 horizontal texture scale to mirror the phone image.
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

            else if (WebCamTexture.devices.Length != 0 && PlayerPrefs.GetString(LeTVCameraCheckStr) == "true")
            {
                // Webcam path: copies the latest frame produced by the WebCamTextureToMatSample
                // component.
                quadQTMat.rgbaMat.copyTo(rgbMat);
            }
            else
            {
                // A server exists but no client is streaming: the notice is shown and the frame is
                // abandoned. modelAnimationContorl is skipped too, because of the early return.
                if (!cameraLostImg.activeSelf)
                {
                    cameraLostImg.SetActive(true);
                }
                return;
            }
            // flipCode 1 mirrors around the vertical axis, so the image behaves like a mirror for
            // the player.
            Core.flip(rgbMat, rgbMat, 1);
            // One-time setup on the first usable frame. The phone texture starts at 1x1, so frames
            // narrower than 160 pixels are ignored until a real image has arrived.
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



                // The target plane's x and z are taken from the Quad's x and y scale divided by
                // 10, so the template overlay follows the video quad's size.
                targetPlane.transform.localScale = new Vector3(Quad.transform.localScale.x / 10, 1, Quad.transform.localScale.y / 10);
                    
                    
                SetTargetRect();
            }
            // Detection runs only until ColorFoundedFunc sets foundedTagetColor.
            if (!foundedTagetColor)
            {
                //以下为color判断程序
                Mat newRgbMat;
                // Frames with an aspect between 1.3 and 1.4 are cut to a centred 16:9 band before
                // the 160x90 resize, the same crop SetTargetRect applies to the mask. For 640x480
                // the band is 0.5625*640 = 360 rows tall, starting at (480-360)/2 = 60.
                float scaleScreen = ((float)rgbMat.width() / (float)rgbMat.height());
                if (scaleScreen <= 1.4 && scaleScreen >= 1.3)
                {
                    int height = (int)(rgbMat.height() - 0.5625f * rgbMat.width()) / 2;
                    OpenCVForUnity.Rect rect = new OpenCVForUnity.Rect(0, height, rgbMat.width(), (int)(0.5625f * rgbMat.width()));
                    newRgbMat = new Mat(rgbMat, rect);
                    Imgproc.resize(newRgbMat, newRgbMat, new Size(160, 90));
                }
                else
                {
                    // Any other aspect is resized straight to 160x90; a frame that is not 16:9 is
                    // stretched to fit.
                    newRgbMat = new Mat();
                    Imgproc.resize(rgbMat, newRgbMat, new Size(160, 90));
                }
                // At 60 fps each detected frame adds about 0.0167 s, so "found" is set after about
                // 13 consecutive hits. The value stops growing just past 0.2 and each miss removes
                // about 0.033, so roughly 7 misses in a row clear "found" again.
                if (DetectColor(newRgbMat, "red"))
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
                    foundedTime -= Time.deltaTime * 2.0f;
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
                // Watches the jdtModel animator; reaching its "over" state calls ColorFoundedFunc,
                // which ends detection.
                jdtModelAnimationContorl();
            }

        }
        // Runs every loaded frame that reaches here, whether or not a camera is present, so the
        // model intro can complete and trigger the game start.
        modelAnimationContorl();
    }

    /// <summary>
    /// Shows the notice child if the prefab has one, otherwise builds a Text under cameraLostImg
    /// using the font of its first Text child, including inactive ones. Then creates
    /// ServerForCamera, whose Awake starts the UDP broadcaster and whose Start opens the TCP
    /// listener.
    /// </summary>
    private void initServerCamera()
    {
        if (cameraLostImg.transform.Find("noticeText_tongping") != null)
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
            text.transform.parent = cameraLostImg.transform;
            noticeText.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-60, -140, 0);
            noticeText.GetComponent<RectTransform>().sizeDelta = new Vector2(317, 75);
            noticeText.transform.localScale = new Vector3(1, 1, 1);
        }
        serverForCameraObj = new GameObject("ServerForCamera");
        camServer = serverForCameraObj.AddComponent<ServerForCamera>();
    }

    private void InputDetect()
    {
        // Escape is ignored while loading or while the win panel is up. While the camera notice is
        // shown it leaves the scene; otherwise it toggles the quit dialog and focuses the cancel
        // button.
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
        // Releasing key code 10, A or L clicks whichever UI object holds focus; that object is
        // expected to carry a Button component.
        KeyCode menuKey = (KeyCode)10;
        KeyCode mouseKey1 = KeyCode.A;
        KeyCode mouseKey2 = KeyCode.L;
        if (Input.GetKeyUp(menuKey) || Input.GetKeyUp(mouseKey1) || Input.GetKeyUp(mouseKey2))
        {
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
            }
        }

    }
    /// <summary>
    /// Builds targetMat from template image 2: the RGBA channels are split, alpha is kept, and an
    /// inverse threshold at 8 turns transparent pixels into 255. The same 4:3 crop and 160x90 size
    /// as the camera frame make the mask line up with it pixel for pixel.
    /// </summary>
    public void SetTargetRect()
    {
        Mat tempMat = new Mat(targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
        Utils.texture2DToMat(targetImgTexture[2], tempMat);
        List<Mat> rgba = new List<Mat>();
        // The template texture is assumed to be four-channel, so rgba[3] is its alpha plane.
        Core.split(tempMat, rgba);
        targetMat = rgba[3];
        Imgproc.threshold(targetMat, targetMat, 8, 255, Imgproc.THRESH_BINARY_INV);
        Mat newTempMat;
        // Same 1.3–1.4 aspect test as Update. Outside it, newTempMat is the same Mat as targetMat,
        // and the resize below works in place.
        float scaleScreen = ((float)targetMat.width() / (float)targetMat.height());
        if (scaleScreen <= 1.4&&scaleScreen>=1.3)
        {
            int height = (int)(targetMat.height() - 0.5625f * targetMat.width()) / 2;
            OpenCVForUnity.Rect rect = new OpenCVForUnity.Rect(0, height, targetMat.width(), (int)(0.5625f * targetMat.width()));
            print(height + "  , " + 1.7777778f + "  ,  " + targetMat.width() + " , " + targetMat.height()+"  ,  "+rect);
            newTempMat = new Mat(targetMat, rect);
        }
        else
        {
            newTempMat = targetMat;
        }
        targetMat = newTempMat;
        Imgproc.resize(targetMat, targetMat, new Size(160, 90));
    }

    /// <summary>
    /// Returns true when the uncovered part of the window forms one outer region with at least one
    /// hole. Those holes are the red patches enclosed inside the window.
    /// </summary>
    public bool DetectColor(Mat srcMat, string trackColor)
    {
        bool bigger22 = false;
        // ColorTrack returns 255 where red is absent and 0 where it is found.
        Mat hsvColorfulMat = ColorTrack(srcMat, trackColor);
        Mat andMat = new Mat();
        // Restricting the inverted red mask to targetMat leaves 255 only for transparent-window
        // pixels without red; everything outside the window becomes 0.
        hsvColorfulMat.copyTo(andMat, targetMat);
        Mat colormat = new Mat();
        andMat.copyTo(colormat);
        List<MatOfPoint> colorContourList = new List<MatOfPoint>();
        Mat colorMatHierarchy = new Mat();
        // RETR_CCOMP returns both outer boundaries and hole boundaries, while RETR_EXTERNAL
        // returns outer ones only. Each call gets its own copy of the mask.
        Imgproc.findContours(andMat, colorContourList, colorMatHierarchy, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);
        List<MatOfPoint> targetContourList = new List<MatOfPoint>();
        Mat targetMatHierarchy = new Mat();
        Imgproc.findContours(colormat, targetContourList, targetMatHierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);//只需要外层轮廓

        // Exactly one outer contour plus more than one contour in total means one red-free region
        // containing at least one red hole. Several separate regions, or none, give false.
        if (colorContourList.Count > 1 && targetContourList.Count == 1)
        {
            bigger22 = true;
        }

        return bigger22;
    }

    /// <summary>
    /// Variant taking an explicit size and HSV range. It resizes, converts with BGR2HSV,
    /// thresholds, and applies close, erode (6x6), dilate and close. It returns 255 where the color
    /// matches, without the final inversion of the other overload.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar)
    {
        Mat srcResizeMat = new Mat();
        Mat hsvMat = new Mat();
        Mat mask = new Mat();
        Mat mask2 = new Mat();
        // srcResizeMat gets the requested size; the input Mat is not modified.
        Imgproc.resize(srcMat, srcResizeMat, setResize);
        Imgproc.cvtColor(srcResizeMat, hsvMat, Imgproc.COLOR_BGR2HSV);
        Core.inRange(hsvMat, minScalar, maxScalar, mask2);
        Mat se4 = new Mat();
        Mat se5 = new Mat();
        Mat se6 = new Mat();
        se4 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));//闭运算结构元
        se5 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));//膨胀
        se6 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(6, 6));//腐蚀
                                                                                //对视频帧进行形态学滤波处理
        Imgproc.morphologyEx(mask2, mask2, Imgproc.MORPH_CLOSE, se4);
        Imgproc.erode(mask2, mask2, se6);
        Imgproc.dilate(mask2, mask2, se5);
        Imgproc.morphologyEx(mask2, mask2, Imgproc.MORPH_CLOSE, se4);
        return mask2;
    }
    /// <summary>
    /// Masks the frame to the template window, converts it to HSV and thresholds it with a fixed
    /// range per color name; unknown names use the "blue" range. The mask is then cleaned and
    /// inverted.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, string trackColor)
    {
        Mat targetMatTemp = new Mat();
        // Pixels outside targetMat stay black. Black has zero saturation, which no range below
        // accepts, so the area outside the window never counts as colored.
        srcMat.copyTo(targetMatTemp, targetMat);
        Mat srcResizeMat = targetMatTemp;
        Mat mask1 = new Mat();
        Mat hsvMat = new Mat();
        Mat mask = new Mat();
        // blue, yellow and the fallback convert with RGB2HSV while orange, red and green use
        // BGR2HSV. Each range is paired with its conversion, so changing one means retuning the
        // other.
        if (trackColor == "blue")
        {
            Imgproc.cvtColor(srcResizeMat, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), mask);
        }
        else if (trackColor == "orange")
        {
            Imgproc.cvtColor(srcResizeMat, hsvMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(hsvMat, new Scalar(49, 115, 164), new Scalar(117, 255, 255), mask);
        }
        else if (trackColor == "yellow")
        {
            Imgproc.cvtColor(srcResizeMat, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(20, 55.78f, 239), new Scalar(60, 171.89f, 255), mask);
        }
        else if (trackColor == "red")
        {
            Imgproc.cvtColor(srcResizeMat, hsvMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(hsvMat, new Scalar(115, 98, 0), new Scalar(141, 255, 255), mask);
        }
        else if (trackColor == "green")
        {
            Imgproc.cvtColor(srcResizeMat, hsvMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(hsvMat, new Scalar(35.35f, 95.62f, 103.59f), new Scalar(56.62f, 255, 255), mask);
        }
        else
        {
            Imgproc.cvtColor(srcResizeMat, hsvMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(hsvMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), mask);
        }
        Mat se4 = new Mat();
        Mat se5 = new Mat();
        Mat se6 = new Mat();
        // Close with 7x7 to fill small gaps, erode with 7x7 to drop specks, dilate with 14x14 to
        // grow what survived, then close again to smooth the result.
        se4 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));//闭运算结构元
        se5 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));//膨胀
        se6 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));//腐蚀
                                                                                //对视频帧进行形态学滤波处理
        Imgproc.morphologyEx(mask, mask, Imgproc.MORPH_CLOSE, se4);
        Imgproc.erode(mask, mask, se6);
        Imgproc.dilate(mask, mask, se5);
        Imgproc.morphologyEx(mask, mask, Imgproc.MORPH_CLOSE, se4);
        // An inverse threshold at 0 maps every nonzero pixel to 0 and every zero pixel to 255, so
        // 255 marks where the color was not found.
        Imgproc.threshold(mask, mask, 0, 255, Imgproc.THRESH_BINARY_INV);
        return mask;
    }
    /// <summary>
    /// Finds the external contour with the largest area in a copy of src, so the caller's Mat is
    /// left as it was. With no contours, or only zero-area ones, it reports index 0 and area 0;
    /// ties keep the earlier contour.
    /// </summary>
    public void FindMaxContours(Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea)
    {
        double area = 0;
        double maxarea = 0;
        Mat hierarchy = new Mat();
        Mat dst = new Mat();
        src.copyTo(dst);
        int Maxindex = 0;
        Imgproc.findContours(dst, contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);
        // Only a strictly larger area replaces the current maximum.
        if (contours.Count > 0)
        {
            float[] radius = new float[1];
            Point center = new Point();
            List<MatOfPoint2f> contourspoly = new List<MatOfPoint2f>();
            for (int i = 0; i < contours.Count; i++)
            {
                MatOfPoint2f poly = new MatOfPoint2f(contours[i].toArray());//contours[i] 轮廓点转化为二维点矩阵
                contourspoly.Add(poly);
                area = Imgproc.contourArea(contours[i]);
                if (area > maxarea)
                {
                    maxarea = area;
                    Maxindex = i;
                }
            }
        }
        maxArea = maxarea;
        maxIndex = Maxindex;
    }
    public void PlayModelAnimation()
    {

    }
    /// <summary>
    /// Runs once, because its caller stops being invoked after foundedTagetColor is set. It tells
    /// the phone "scan over" and hides the template.
    /// </summary>
    public void ColorFoundedFunc()
    {
        if (camServer != null)
        {
            camServer.ScanOver();
        }
        foundedTagetColor = true;
        targetPlane.SetActive(false);
        // Each coroutine counts from this call: effect1 and modelCamera at once, model at 1 s,
        // effect2 at 2 s until 9.5 s, effect4 at 3 s until 9 s.
        StartCoroutine(WaitForSetActive(effect1, true, 0.0f));
        StartCoroutine(WaitForSetActive(effect2, true, 2.0f));
        StartCoroutine(WaitForSetActive(effect4, true, 3.0f));
        StartCoroutine(WaitForSetActive(effect2, false, 2.0f + 7.5f));
        StartCoroutine(WaitForSetActive(effect4, false, 3.0f + 6.0f));
        StartCoroutine(WaitForSetActive(modelCamera, true, 0.0f));
        StartCoroutine(WaitForSetActive(model, true, 1.0f));
        
        print("ColorFoundedFunc !!!!!!!!!");
    }
    IEnumerator WaitForPlayAS(AudioSource audioSource, float second)
    {
        yield return new WaitForSeconds(second);
        audioSource.Play();
    }
    /// <summary>
    /// Waits in scaled game time, then sets the object's active state; go must still exist when the
    /// wait ends.
    /// </summary>
    IEnumerator WaitForSetActive(GameObject go, bool act, float second)
    {
        yield return new WaitForSeconds(second);
        go.SetActive(act);
    }
    /// <summary>
    /// Acts only when the animator's current state hash changes, so the "yidong" check runs once
    /// per state entry rather than every frame.
    /// </summary>
    public void modelAnimationContorl()
    {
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

    /// <summary>
    /// Same change detection as modelAnimationContorl for jdtModel: entering its "over" state calls
    /// ColorFoundedFunc.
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
    /// With justPlay true a playing clip is cut off and replaced. With false the request is dropped
    /// while anything is playing. AudioName must be a key already loaded into audioDict.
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
    /// Called when loading ends, and also on a bundle error so quitting still works; each call adds
    /// another listener to both buttons.
    /// </summary>
    public void SetBtnFunc()
    {
        quitBtn.GetComponent<Button>().onClick.AddListener(quitBtnEneter);
        cancelBtn.GetComponent<Button>().onClick.AddListener(cancelBtnEneter);
    }

    /// <summary>
    /// Also reached from ScoreMananger through SendMessage("quitBtnEneter") on this GameObject.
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

    /// <summary>
    /// Unloads the lesson bundle while keeping instantiated objects (argument false), releases
    /// unused assets, stores the IsGameBackToLevel flag as "true", then loads the "LevelSG" scene.
    /// </summary>
    IEnumerator UnloadResources()
    {
        // The null check covers the Resources path, where resBundle is never assigned.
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
    /// Copies every public field of the component whose type name is exactly "GameObjMagSG" onto
    /// the same-named public field here; that component must be on this GameObject. The two path
    /// fields are copied only when non-empty. The lesson loader and the UI loader then run as
    /// parallel coroutines.
    /// </summary>
    private void GetGameObjectFromManager()
    {
        Component[] components = GetComponents<Component>();
        foreach (Component comp in components)
        {
            if (comp.GetType().Name == "GameObjMagSG")
            {
                gameObjectManagerComp = comp;
            }
        }
        // No type check is made: a same-named field of a different type makes SetValue throw.
        FieldInfo[] gameObjectManagerFieids = gameObjectManagerComp.GetType().GetFields();
        foreach (FieldInfo gomFieid in gameObjectManagerFieids)
        {
            foreach (FieldInfo fieid in this.GetType().GetFields())
            {
                if (gomFieid.Name == fieid.Name)
                {
                    if (gomFieid.Name == "ResDownLoadPath" || gomFieid.Name == "ddGuideModelPath")
                    {
                        if (gomFieid.GetValue(gameObjectManagerComp).ToString() != string.Empty)
                        {
                            fieid.SetValue(this, gomFieid.GetValue(gameObjectManagerComp));
                        }
                    }
                    else
                    {
                        fieid.SetValue(this, gomFieid.GetValue(gameObjectManagerComp));
                    }
                }
            }
        }
        // resourceDownload false means bundles; true means Resources.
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
    /// Waits a frame, then creates the game UI inactive and parents it beside quitImg with a reset
    /// transform. GameControl.InitGameUI later adds ScoreMananger and activates it.
    /// </summary>
    IEnumerator LoadingGameUIPrefab()
    {
        yield return null;
        if (!resourceDownload)
        {
            string ResDownLoadPath = aBURLJd["GAMESG"]["GAMEUI"].ToString();
            if (abLocalDownload)
            {
                ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggameui";
            }
            // The cache is keyed by URL and version 1, so a changed bundle at the same URL keeps
            // being served from cache until the number changes.
            WWW gameuiBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
            yield return gameuiBundle;

            // On a UI bundle error it waits until the lesson bundle request is done before leaving
            // the scene.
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
            gameUI = (GameObject)Instantiate(modelPreb);

            // Stays inactive so ScoreMananger's Awake does not run until InitGameUI has set its
            // gameManager.
            gameUI.SetActive(false);
            yield return null;
            modelPreb = null;
            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0, 0, 0);
            gameUI.transform.localScale = new Vector3(1, 1, 1);
            gameuiBundle.assetBundle.Unload(false);
        }
        else
        {
            modelPreb = Resources.Load("SGGame/GameUI/" + "gameUI", typeof(GameObject));
            gameUI = (GameObject)Instantiate(modelPreb);
            gameUI.SetActive(false);
            yield return null;
            modelPreb = null;
            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0, 0, 0);
            gameUI.transform.localScale = new Vector3(1, 1, 1);
        }
    }

    /// <summary>
    /// Loads each asset from the lesson folder, yielding a frame between loads to spread the work.
    /// It ends by wiring buttons, setting loadingOver and showing template 0.
    /// </summary>
    IEnumerator LoadingModelFromResource()
    {
        // The intro model is parented under modelCamera at a fixed offset, turned 180 degrees and
        // scaled 1.2; ColorFoundedFunc later reveals it.
        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/" + "hd_1114", typeof(GameObject));
        model = (GameObject)Instantiate(modelPreb);
        yield return null;
        modelPreb = null;
        // Background, coin, bullet, enemy and beck are kept inactive as templates: Pirates, Sea
        // and EnemyShip clone bullet, enemy and coin, and AddComponentToModel activates beck and
        // Background.
        model.transform.parent = modelCamera.transform;
        model.transform.localPosition = new Vector3(0,-0.075f,0.8f);
        model.transform.localEulerAngles = new Vector3(0, -180f, 0);
        model.transform.localScale = new Vector3(1.2f,1.2f,1.2f);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/" + "BackGround", typeof(GameObject));
        Background = (GameObject)Instantiate(modelPreb);
        Background.SetActive(false);
        yield return null;
        modelPreb = null;
        Background.transform.parent = modelCamera.transform;
        Background.transform.localPosition = new Vector3(0, -0.066f, 0.8f);
        Background.transform.localEulerAngles = new Vector3(0, 180f, 0);
        Background.transform.localScale = new Vector3(1, 1, 1);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/" + "coin", typeof(GameObject));
        coin = (GameObject)Instantiate(modelPreb);
        coin.SetActive(false);
        yield return null;
        modelPreb = null;
        coin.transform.parent = modelCamera.transform;

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/" + "hd_x3", typeof(GameObject));
        bullet = (GameObject)Instantiate(modelPreb);
        bullet.SetActive(false);
        yield return null;
        modelPreb = null;
        bullet.transform.parent = modelCamera.transform;

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/" + "enemy", typeof(GameObject));
        enemy = (GameObject)Instantiate(modelPreb);
        enemy.SetActive(false);
        yield return null;
        modelPreb = null;
        enemy.transform.parent = modelCamera.transform;
        
        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/" + "hd_x2", typeof(GameObject));
        beck = (GameObject)Instantiate(modelPreb);
        beck.SetActive(false);
        yield return null;
        modelPreb = null;
        beck.transform.parent = modelCamera.transform;
        beck.transform.localPosition = new Vector3(0, -0.075f, 0.754f);
        beck.transform.localEulerAngles = new Vector3(0, 180f, 0);
        beck.transform.localScale = new Vector3(1, 1, 1);

        // Only a starting value; modelAnimationContorl re-reads the state every frame.
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        // Index 0 is the image shown on targetPlane; index 2 supplies the alpha mask.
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

        // Each clip is stored under its own name, and that name is the key GameAudioPlay and
        // Update look up.
        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/" + "zhichulai", typeof(AudioClip));
        yield return null;
        AudioClip audio1 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio1.name, audio1);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/" + "greatending", typeof(AudioClip));
        yield return null;
        AudioClip audio3 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio3.name, audio3);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/" + "yidong", typeof(AudioClip));
        yield return null;
        AudioClip audio5 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio5.name, audio5);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/" + "daojuchufa", typeof(AudioClip));
        yield return null;
        AudioClip daojuchufa = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(daojuchufa.name, daojuchufa);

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

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/" + "shibai", typeof(AudioClip));
        yield return null;
        AudioClip audio8 = resources as AudioClip;
        resources = null;
        yield return null;
        audioDict.Add(audio8.name, audio8);


        // "bgm" goes to the looping music source and "zhichulai" is the first clip on gameAS.
        bgmAS.clip = audioDict[audio6.name];
        gameAS.clip = audioDict[audio1.name];

        // loadingOver is set only after the buttons are wired and every clip Update or
        // GameAudioPlay may ask for is in audioDict.
        SetBtnFunc();
        loadingOver = true;
        targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];
        loadingImg.SetActive(false);
    }
    /// <summary>
    /// Bundle counterpart of LoadingModelFromResource with the same asset names and transforms.
    /// Prefabs load with LoadAssetAsync, textures and clips with synchronous LoadAsset.
    /// </summary>
    IEnumerator LoadingModelFromAssetBundle()
    {
        // Uses the JSON copied from GameObjMagSG if present, otherwise the string stored in
        // PlayerPrefs.
        if (aBURLJd == null)
        {
            aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));
        }
        print("openedLessonNum:  " + openedLessonNum);
        string ResDownLoadPath = aBURLJd["GAMESG"]["AB" + openedLessonNum].ToString();
        if (abLocalDownload)
        {
            ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggame" + openedLessonNum + "ab";
        }
        // Same cache-and-version rule as the UI bundle.
        resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
        yield return resBundle;

        // On error the buttons are wired and the loading image hidden, but loadingOver stays
        // false, so Update never goes past input handling.
        if (resBundle.error != null)
        {
            Debug.Log("ab 加载 出错  !!!!!   " + resBundle.error);
            SetBtnFunc();
            loadingImg.SetActive(false);
            yield break;
        }
        if (resBundle.isDone)
        {
            // Yielding on a WWW resumes only when it is finished, so this branch runs whenever no
            // error was reported.
            AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("hd_1114", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            model = (GameObject)Instantiate(modelPreb);
            yield return null;
            modelPreb = null;
            model.transform.parent = modelCamera.transform;
            model.transform.localPosition = new Vector3(0, -0.075f, 0.8f);
            model.transform.localEulerAngles = new Vector3(0, -180f, 0);
            model.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("BackGround", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            Background = (GameObject)Instantiate(modelPreb);
            Background.SetActive(false);
            yield return null;
            modelPreb = null;
            Background.transform.parent = modelCamera.transform;
            Background.transform.localPosition = new Vector3(0, -0.066f, 0.8f);
            Background.transform.localEulerAngles = new Vector3(0, 180f, 0);
            Background.transform.localScale = new Vector3(1, 1, 1);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("coin", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            coin = (GameObject)Instantiate(modelPreb);
            coin.SetActive(false);
            yield return null;
            modelPreb = null;
            coin.transform.parent = modelCamera.transform;

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("hd_x3", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            bullet = (GameObject)Instantiate(modelPreb);
            bullet.SetActive(false);
            yield return null;
            modelPreb = null;
            bullet.transform.parent = modelCamera.transform;

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("enemy", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            enemy = (GameObject)Instantiate(modelPreb);
            enemy.SetActive(false);
            yield return null;
            modelPreb = null;
            enemy.transform.parent = modelCamera.transform;

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("hd_x2", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            beck = (GameObject)Instantiate(modelPreb);
            beck.SetActive(false);
            yield return null;
            modelPreb = null;
            beck.transform.parent = modelCamera.transform;
            beck.transform.localPosition = new Vector3(0, -0.075f, 0.754f);
            beck.transform.localEulerAngles = new Vector3(0, 180f, 0);
            beck.transform.localScale = new Vector3(1, 1, 1);

            modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

            // Loaded synchronously; the surrounding yields still spread the loads over frames.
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

            // Same final order as the Resources path, except that the loading image hides one
            // frame later and the bundle is unloaded once everything is instantiated or
            // referenced.
            bgmAS.clip = audioDict[audio6.name];
            gameAS.clip = audioDict[audio1.name];
            SetBtnFunc();
            loadingOver = true;
            targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];
            yield return null;
            loadingImg.SetActive(false);
            // Unload(false) keeps the instantiated objects and loaded clips usable.
            resBundle.assetBundle.Unload(false);
            print("AB loadingOver");
        }
    }

    //基础扫描成功模型隐藏，开始新的Game游戏
    public void AddComponentToModel()
    {
        // GameControl goes on the manager object and copies its fields by reflection in Start. The
        // model moves under beck's first grandchild with an identity local transform, Pirates on
        // the model handles firing, and Sea on Background spawns enemies.
        this.gameObject.AddComponent<GameControl>();
        beck.SetActive(true);
        model.transform.SetParent(beck.transform.GetChild(0).GetChild(0));
        model.transform.localPosition = new Vector3(0, 0, 0);
        model.transform.localEulerAngles = new Vector3(0, 0, 0);
        model.transform.localScale = new Vector3(1, 1, 1);
        model.AddComponent<Pirates>();
        Background.AddComponent<Sea>();
        Background.SetActive(true);
    }

    /// <summary>
    /// Firing control placed on the intro model. It reads GameControl.gameControl every frame, so
    /// GameControl must already be running.
    /// </summary>
    public class Pirates : MonoBehaviour
    {
        void Update()
        {
            // After game over it reparents the model under modelCamera at a fixed pose every
            // frame. That overrides any position GreatEnding set, until GameOver deactivates the
            // model.
            if (GameControl.gameControl.isGameOver)
            {
                transform.parent = Instance.modelCamera.transform;
                this.gameObject.SetActive(true);
                transform.localEulerAngles = new Vector3(0, 180, 0);
                transform.localPosition = new Vector3(0, -0.075f, 0.754f);
                return;
            }
            // Key code 10, A, L and joystick button 0 fire on release, and Space fires on press;
            // both branches run the same spawn, so a single frame can fire twice.
            KeyCode menuKey = (KeyCode)10;
            KeyCode mouseKey1 = KeyCode.A;
            KeyCode mouseKey2 = KeyCode.L;
            if (Input.GetKeyUp(KeyCode.JoystickButton0) || Input.GetKeyUp(menuKey) || Input.GetKeyUp(mouseKey1) || Input.GetKeyUp(mouseKey2))
            {
                Instance.GameAudioPlay("daojuchufa", true);
                this.gameObject.GetComponent<Animator>().SetTrigger("fashe");
                // Each shot clones the inactive bullet template under modelCamera and lets a
                // Bullet component drive it.
                GameObject bullet = Instantiate(Instance.bullet);
                bullet.transform.parent = Instance.modelCamera.transform;
                bullet.SetActive(true);
                // The shot starts at the negated local x of the model's parent, 0.8 in front, with
                // the rotation of the model's grandparent.
                bullet.transform.localPosition = new Vector3(-transform.parent.localPosition.x, -0.065f, 0.8f);
                bullet.transform.localEulerAngles = transform.parent.parent.localEulerAngles;
                bullet.AddComponent<Bullet>();
            }
            if (Input.GetKeyDown(KeyCode.Space))
            {
                Instance.GameAudioPlay("daojuchufa", true);
                this.gameObject.GetComponent<Animator>().SetTrigger("fashe");
                GameObject bullet = Instantiate(Instance.bullet);
                bullet.transform.parent = Instance.modelCamera.transform;
                bullet.SetActive(true);
                bullet.transform.localPosition = new Vector3(-transform.parent.localPosition.x,-0.065f, 0.8f);
                bullet.transform.localEulerAngles = transform.parent.parent.localEulerAngles;
                bullet.AddComponent<Bullet>();
            }
            
        }
    }

    /// <summary>
    /// Scrolls the background textures and, until game over, spawns an enemy ship every 2 s of
    /// physics time at one of four fixed points.
    /// </summary>
    public class Sea : MonoBehaviour
    {
        float timer;
        /// <summary>
        /// Entries 0 and 1 are on the +x side, and 2 and 3 are their mirror images on the -x side.
        /// </summary>
        Vector3[] creatPos = new Vector3[4];
        void Start()
        {
            creatPos[0] = new Vector3(0.35f, 0.09f, 0.93f);
            creatPos[1] = new Vector3(0.35f, 0.02f, 0.89f);
            creatPos[2] = new Vector3(-0.35f, 0.09f, 0.93f);
            creatPos[3] = new Vector3(-0.35f, 0.02f, 0.89f);
        }

        void FixedUpdate()
        {
            // All children except the last two scroll. In FixedUpdate deltaTime is the fixed step,
            // so at 0.02 s the offset grows about 0.0067 per step and wraps to 0 about every 3 s.
            // Reading .material gives each renderer its own material copy.
            for (int i = 0; i < transform.childCount-2; i++)
            {
                transform.GetChild(i).GetComponent<Renderer>().material.mainTextureOffset = new Vector2(Time.deltaTime / 3.0f * 1 + transform.GetChild(i).GetComponent<Renderer>().material.mainTextureOffset.x, transform.GetChild(i).GetComponent<Renderer>().material.mainTextureOffset.y);
                if (transform.GetChild(i).GetComponent<Renderer>().material.mainTextureOffset.x > 1.0f)
                {
                    transform.GetChild(i).GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0,0);
                }
            }
            // Scrolling continues after game over; only spawning stops.
            if (GameControl.gameControl.isGameOver)
            {
                return;
            }
            timer += Time.deltaTime;
            // The timer is reset to 0 rather than reduced by 2, so each interval runs slightly
            // over 2 s.
            if (timer > 2f)
            {
                GameObject e = Instantiate(Instance.enemy);
                e.transform.parent = Instance.modelCamera.transform;
                e.SetActive(true);
                // The integer Range excludes 4, so indices 0–3 are equally likely. Ships from 0–1
                // get speed 1 and normal scale; ships from 2–3 get speed -1 and x scale -1.
                int hhh = UnityEngine.Random.Range(0, 4);
                e.transform.localPosition = creatPos[hhh];
                e.AddComponent<EnemyShip>();
                if (hhh >= 2)
                {
                    e.GetComponent<EnemyShip>().speed = -1;
                    e.transform.localScale = new Vector3(-1,1,1);
                }
                else
                {
                    e.GetComponent<EnemyShip>().speed = 1;
                    e.transform.localScale = new Vector3(1, 1, 1);
                }
                timer = 0;
            }
        }
    }

    /// <summary>
    /// Moves a shot along its own up axis and shrinks it until it passes local y 0.075 under
    /// modelCamera.
    /// </summary>
    public class Bullet : MonoBehaviour
    {
        void FixedUpdate()
        {
            // Destroy takes effect at the end of the frame, so the rest of this step still runs
            // once.
            if (GameControl.gameControl.isGameOver)
            {
                Destroy(this.gameObject);
            }
            // 1/300 units per physics step: from y -0.065 a straight upward shot needs about 42
            // steps (0.84 s at 0.02 s) to pass 0.075, shrinking by about 0.84 on each axis
            // meanwhile.
            transform.Translate(Vector3.up / 300);
            transform.localScale = new Vector3(transform.localScale.x - Time.deltaTime, transform.localScale.y - Time.deltaTime, transform.localScale.z - Time.deltaTime);
            if (transform.localPosition.y > 0.075f)
            {
                Destroy(this.gameObject, 0);
            }
        }
    }

    /// <summary>
    /// Enemy ship that drifts sideways, removes itself once past x ±0.5, and on a hit gives a coin
    /// and a point.
    /// </summary>
    public class EnemyShip : MonoBehaviour
    {
        /// <summary>
        /// One HP, so a single qualifying hit destroys the ship.
        /// </summary>
        float HP = 1;
        public float speed;
        void FixedUpdate()
        {
            if (GameControl.gameControl.isGameOver)
            {
                Destroy(this.gameObject);
            }
            // Translate uses the ship's own axes, so the sign of speed alone sets the direction.
            // At 1/800 per step a ship travelling 0.85 along x takes 680 steps, about 13.6 s at
            // 0.02 s.
            transform.Translate(Vector3.right / 800 * speed);
            if (speed == 1)
            {
                if (transform.localPosition.x < -0.5f)
                {
                    Destroy(this.gameObject);
                }
            }
            else if(speed == -1)
            {
                if (transform.localPosition.x > 0.5f)
                {
                    Destroy(this.gameObject);
                }
            }
        }
        /// <summary>
        /// Only colliders named "pSphere3" or "pSphere2" cost HP, but the HP test runs for any
        /// trigger.
        /// </summary>
        public void OnTriggerEnter(Collider other)
        {
            if (other.name == "pSphere3" || other.name == "pSphere2")
            {
                Instance.GameAudioPlay("shibai", true);
                HP--;
            }
            // Disabling the SphereCollider stops further hits while the "beida" animation plays
            // during the 1 s before removal.
            if (HP <= 0)
            {
                this.gameObject.GetComponent<Animator>().SetTrigger("beida");
                this.gameObject.GetComponent<SphereCollider>().enabled = false;
                // The coin starts at the ship's local position under modelCamera, so both share
                // the same parent space.
                GameObject coin = Instantiate(Instance.coin);
                coin.transform.SetParent(Instance.modelCamera.transform);
                coin.transform.localPosition = transform.localPosition;
                coin.AddComponent<FlyCoin>();
                coin.SetActive(true);
                ScoreMananger.Instance.addPoint();
                Destroy(this.gameObject,1);
            }
        }
    }

    /// <summary>
    /// Each step moves the coin 10% of the remaining distance toward the model; 0.2 away becomes
    /// about 0.07 after 10 steps. It is removed once below local y -0.06 or at game over.
    /// </summary>
    public class FlyCoin : MonoBehaviour
    {
        void FixedUpdate()
        {
            if (GameControl.gameControl.isGameOver)
            {
                Destroy(this.gameObject);
            }
            transform.position = Vector3.Lerp(transform.position,Instance.model.transform.position,0.1f);
            if(transform.localPosition.y < -0.06f)
            {
                Destroy(this.gameObject);
            }
        }
    }

    /// <summary>
    /// Score and timer panel added to gameUI by GameControl.InitGameUI. Awake fills its GameObject
    /// fields from child names, and OnEnable starts a 60-second round.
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
        /// Runs when InitGameUI activates gameUI, after gameManager is assigned; SetValue depends
        /// on that order.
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
        /// Every activation resets the score to 0 and starts a fresh countdown.
        /// </summary>
        void OnEnable()
        {
            this.point = 0;
            pointText.GetComponent<Text>().text = point.ToString();
            scoreText.GetComponent<Text>().text = point.ToString();
            StartGame();
        }

        /// <summary>
        /// The slider is the clock, from 0 to 60 and starting full.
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
        /// Takes 0.1 off the slider every 0.1 s while isGameStart, about 600 ticks, and longer
        /// since waits end on frame boundaries. The Slider clamps at its 0 minimum, which ends the
        /// loop.
        /// </summary>
        IEnumerator CountDownTime()
        {
            while (timeSlider.GetComponent<Slider>().value > 0)
            {
                yield return new WaitForSeconds(0.10f);
                if (isGameStart)
                {
                    timeSlider.GetComponent<Slider>().value -= 0.1f;
                }
            }
            yield return null;
            // 20 points or more plays the great ending and waits 5 s before the normal game over.
            if (this.point > 19)
            {
                greatEnding = true;
            }
            if (greatEnding)
            {
                gameManager.SendMessage("GreatEnding");
                yield return new WaitForSeconds(5.0f);
            }
            GameOver();
        }

        /// <summary>
        /// SendMessage reaches GameControl.GameOver on the manager object, which sets isGameOver
        /// and hides the model.
        /// </summary>
        public void GameOver()
        {
            gameManager.SendMessage("GameOver");
            winImg.SetActive(true);
            showStar();
        }

        public void addPoint()
        {
            this.point++;
            pointText.GetComponent<Text>().text = point.ToString();
            scoreText.GetComponent<Text>().text = point.ToString();
        }

        /// <summary>
        /// The score never goes below 0.
        /// </summary>
        public void subPoint()
        {
            if (point > 0)
            {
                this.point--;
                pointText.GetComponent<Text>().text = point.ToString();
                scoreText.GetComponent<Text>().text = point.ToString();
            }
        }

        /// <summary>
        /// Points map to stars: 0 gives 0, 1–8 give 1, 9–13 give 2, 14–18 give 3, 19–23 give 4, 24
        /// and above give 5. For example 20 points gives the great ending and 4 stars.
        /// </summary>
        public void showStar()
        {
            print("point: " + this.point);
            if (point == 0)
            {
                StartCoroutine(SetStar(0));
            }
            else if (point > 0 && point < 9)
            {
                StartCoroutine(SetStar(1));
            }
            else if (point >= 9 && point < 14)
            {
                StartCoroutine(SetStar(2));
            }
            else if (point >= 14 && point < 19)
            {
                StartCoroutine(SetStar(3));
            }
            else if (point >= 19 && point < 24)
            {
                StartCoroutine(SetStar(4));
            }
            else
            {
                StartCoroutine(SetStar(5));
            }
        }

        /// <summary>
        /// Reloading the active scene rebuilds everything from scratch.
        /// </summary>
        void AgainBtnEnter()
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        void QuitBtnEnter()
        {
            gameManager.SendMessage("quitBtnEneter");
        }

        /// <summary>
        /// Hides every star, then reveals the first level children one per second; score needs at
        /// least level children. Focus then moves to the replay button for key navigation.
        /// </summary>
        IEnumerator SetStar(int level)
        {
            for (int i = 0; i < score.transform.childCount; i++)
            {
                score.transform.GetChild(i).gameObject.SetActive(false);
            }
            for (int i = 0; i < level; i++)
            {
                yield return new WaitForSeconds(1);
                score.transform.GetChild(i).gameObject.SetActive(true);
            }
            EventSystem.current.SetSelectedGameObject(win_again);
        }

        /// <summary>
        /// For every descendant, inactive ones and this object included, it assigns each public
        /// GameObject field whose name equals the object's name or the name plus "(Clone)". Later
        /// matches in hierarchy order overwrite earlier ones.
        /// </summary>
        void SetValue()
        {
            Transform[] transforms = gameObject.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < transforms.Length; i++)
            {
                foreach (FieldInfo fi in this.GetType().GetFields())
                {
                    // Only GameObject-typed fields can match, so the Sprite, bool and int fields
                    // are never touched here.
                    if (fi.FieldType == transforms[i].gameObject.GetType())
                    {
                        if (transforms[i].name == fi.Name || transforms[i].name == fi.Name + "(Clone)")
                        {
                            fi.SetValue(this, transforms[i].gameObject);
                        }
                    }
                }
            }
            // The sprite comes from the manager's objSprite, and quitImg is replaced with
            // GameControl's reference after the child scan.
            objSprite = gameManager.GetComponent<SGGameManager23>().objSprite;
            objectImg.GetComponent<Image>().sprite = objSprite;
            objImg.GetComponent<Image>().sprite = objSprite;
            quitImg = gameManager.GetComponent<GameControl>().quitImg;
        }
    }

    /// <summary>
    /// Game-round controller on the manager object. It exposes the isGameOver flag the nested
    /// behaviours poll and receives GreatEnding and GameOver through SendMessage.
    /// </summary>
    public class GameControl : MonoBehaviour
    {
        /// <summary>
        /// Set in Start; Pirates, Sea, Bullet, EnemyShip and FlyCoin all read isGameOver through
        /// it.
        /// </summary>
        public static GameControl gameControl;
        //摄像头Mat
        public Mat rgbaMat;
        //摄像头捕捉面部所需参数
        CascadeClassifier cascade;
        MatOfRect faces;
        OpenCVForUnity.Rect[] faceRects;
        Texture2D texture;
        Color32[] colors;
        Color32[] faceColors;
        //Point中心点
        Point center = new Point(0.5, 0.5);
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


        Vector3 modelPos;

        AnimatorStateInfo gameAniState;

        int tempAniStateInt;

        float rgTime;

        Component SGGameManager;

        bool inited;

        bool isModelMoving;

        public bool isGameOver;

        int tempDirect;

        // Use this for initialization
        void Start()
        {

            // The reflection copy supplies modelCamera, model, gameUI, quitImg, audioDict, gameAS
            // and the other same-named fields; InitGameUI waits a frame before using gameUI.
            gameControl = this;
            GetGameObjectFromManager();
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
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

        /// <summary>
        /// Sets the flag that stops spawning and shots and plays "greatending". Pirates repositions
        /// the model every frame after isGameOver, so this position holds only until its next
        /// Update.
        /// </summary>
        void GreatEnding()
        {
            print("GreatEnding!!!!!!!");
            isGameOver = true;
            model.transform.localPosition = new Vector3(0,-0.09f,0.8f);
            model.GetComponent<Animator>().SetTrigger("shengli");
            gameAS.clip = audioDict["greatending"];
            gameAS.Play();
        }
        /// <summary>
        /// Hiding the model stops Pirates' Update as well.
        /// </summary>
        void GameOver()
        {
            isGameOver = true;
            print("GameOver!!!!!!!!");
            quitImg.SetActive(false);
            model.SetActive(false);
        }

        /// <summary>
        /// The frame wait lets this Start finish first. Activating gameUI afterwards triggers
        /// ScoreMananger's Awake and OnEnable with gameManager already set.
        /// </summary>
        IEnumerator InitGameUI()
        {
            yield return null;
            // Added while gameUI is inactive, so its Awake is deferred until SetActive(true).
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
            if (gameAniState.IsName("chenggong"))
            {

            }
            tempAniStateInt = gameAniState.fullPathHash;
        }

        //生成cube的随机数
        public float GetInitTime()
        {
            // Returns a random value in [0, 1.5) except right after a value of 1.2 or more, when
            // it returns 4.0. A previous 4.0 is first replaced by a fresh draw for that test, so
            // 0.7, 1.3, 4.0 is followed by a random value.
            if (rgTime == 4.0f)
            {
                rgTime = UnityEngine.Random.Range(0f, 1.5f);
            }
            if (rgTime >= 1.2f)
            {
                rgTime = 4.0f;
            }
            else
            {
                rgTime = UnityEngine.Random.Range(0f, 1.5f);
            }
            print("rgTime:  " + rgTime);
            return rgTime;
        }

        /// <summary>
        /// Same reflection copy as the manager's, from the component whose type name contains
        /// "SGGameManager".
        /// </summary>
        private void GetGameObjectFromManager()
        {
            Component[] components = GetComponents<Component>();
            foreach (Component comp in components)
            {
                // The last matching component wins; at least one must exist or the field copy
                // below throws.
                if (comp.GetType().Name.Contains("SGGameManager"))
                {
                    SGGameManager = comp;
                }
            }
            FieldInfo[] gameObjectManagerFieids = SGGameManager.GetType().GetFields();
            foreach (FieldInfo gomFieid in gameObjectManagerFieids)
            {
                foreach (FieldInfo fieid in this.GetType().GetFields())
                {
                    if (gomFieid.Name == fieid.Name)
                    {
                        if (gomFieid.Name == "ResDownLoadPath" || gomFieid.Name == "ddGuideModelPath")
                        {
                            if (gomFieid.GetValue(SGGameManager).ToString() != string.Empty)
                            {
                                fieid.SetValue(this, gomFieid.GetValue(SGGameManager));
                            }
                        }
                        else
                        {
                            fieid.SetValue(this, gomFieid.GetValue(SGGameManager));
                        }

                    }
                }
            }
        }
    }

    /// <summary>
    /// TCP server for one phone client stored under key 0. Messages both ways are a 4-byte length,
    /// a 4-byte type and a payload, with the phone's frames arriving as encoded images.
    /// </summary>
    public class ServerForCamera : MonoBehaviour
    {
        public string host = "0.0.0.0";
        public int maxSize = 1024;
        public int myProt = 8885;
        
        Socket serverSocket;//myServerSocket

        Socket serverRevSocket;

        byte[] result;

        int nclientId;

        bool needSend;

        public GameObject serverBroadcast;

        public GameObject targetPlane;//扫描图片

        public GameObject GameManager;

        public float ctime;
        public float sendingInterval;

        public RawImage rimg;

        public bool needShowShutterBtn;

        public bool realTimeSending;

        public InputField inputSendingInterval;

        /// <summary>
        /// Only key 0 is used; Accept adds it and every disconnect path removes it before the next
        /// accept.
        /// </summary>
        private Dictionary<int, Socket> clients = new Dictionary<int, Socket>();

        private Texture2D newTexture;

        /// <summary>
        /// Created 1x1 in initServer. LoadImage resizes it to each received image, which is how the
        /// manager sees live frames.
        /// </summary>
        public Texture2D texture;

        private bool _init;

        public bool clientConnected;

        private bool firstClientConnected;

        private bool clientLost;

        private bool getTexture;

        private int checkingTime;

        /// <summary>
        /// Receive buffer holding bytes until tryGetMsg can cut a whole message off the front.
        /// </summary>
        public List<byte> que = new List<byte>();

        /// <summary>
        /// Watchdog counter, reset to -200 on each picture; once above 100, after 301 frames
        /// without a complete message (about 5 s at 60 fps), the client is dropped.
        /// </summary>
        int time1 = -200;

        /// <summary>
        /// The broadcaster child is active from creation, so its OnEnable starts advertising at
        /// once; targetPlane is found by name for SendTargetImg.
        /// </summary>
        void Awake()
        {
            serverBroadcast = new GameObject("broadcast");
            serverBroadcast.transform.parent = gameObject.transform;
            serverBroadcast.AddComponent<SvrBroadcast>();
            targetPlane = GameObject.Find("targetPlane");
        }

        // Use this for initialization  
        void Start()
        {
            initServer();
        }

        /// <summary>
        /// Listens with a backlog of 10 and posts one asynchronous accept, whose callback runs off
        /// the main thread.
        /// </summary>
        public void initServer()
        {
            serverBroadcast.SetActive(true);
            texture = new Texture2D(1, 1);
            result = new byte[maxSize];
            IPAddress ip = IPAddress.Parse(host);
            serverSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            serverSocket.Bind(new IPEndPoint(ip, myProt));
            serverSocket.Listen(10);
            serverSocket.BeginAccept(Accept, serverSocket);
            Debug.Log(string.Format("启动监听{0}成功", serverSocket.LocalEndPoint.ToString()));
        }

        void Update()
        {
            // Accept only raises a flag; the reply and clientConnected are set here on the main
            // thread.
            if (firstClientConnected)
            {
                firstClientConnected = false;
                sendAllClient(Encoding.Default.GetBytes("ServerAccept"), 1);
                clientConnected = true;
            }
            if (clientConnected)
            {
                checkingTime++;
                tryRecv();
                // Drains every complete message buffered this frame and stops at the first
                // incomplete one.
                while (true)
                {
                    Msg msg = tryGetMsg();
                    if (msg == null)
                    {
                        // The watchdog counts only after the client was asked for frames and has
                        // not been marked lost.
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
                    if (msg.types == (int)DataBytes.Pictrue)
                    {
                        time1 = -200;
                        texture.LoadImage(msg.data);
                    }
                    else if (msg.types == (int)DataBytes.String)
                    {
                        string str = Encoding.Default.GetString(msg.data);
                        print(Encoding.Default.GetString(msg.data));
                        switch (str)
                        {
                            // Handled only while the broadcaster is still active: stops it,
                            // answers "ServerReady", asks for frames and sets the shutter button.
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
                            // Client-initiated close: the socket is dropped and a new accept
                            // posted without calling CloseSocket, so partial bytes in que are
                            // kept.
                            case "clientClosed":
                                print("clientClosed!!!!");
                                serverRevSocket.Close();
                                clients.Remove(0);
                                clientConnected = false;
                                serverBroadcast.SetActive(true);
                                ServerReAccept();
                                break;
                            // Also resets the watchdog so counting restarts from -200.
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
        /// Sends whatever texture targetPlane shows as PNG with type 0. EncodeToPNG needs a
        /// readable Texture2D.
        /// </summary>
        public void SendTargetImg()
        {
            Texture2D vTexture = targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
            print(vTexture.format);
            sendAllClient((vTexture.EncodeToPNG()), 0);
        }

        /// <summary>
        /// Arms the watchdog and asks the phone to start streaming.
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

        public void StopGetTextureFromClient()
        {
            getTexture = false;
            sendAllClient(Encoding.Default.GetBytes("stop get texture"), 1);
        }

        /// <summary>
        /// Stops the watchdog and tells the phone scanning is finished; called from
        /// ColorFoundedFunc.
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
        /// Runs on an I/O thread. A disposed listener, as after OnDestroy, raises
        /// ObjectDisposedException here, which ends the callback quietly.
        /// </summary>
        void Accept(IAsyncResult iar)
        {
            Socket vserverSocket = (Socket)iar.AsyncState;
            Socket vclientSocket;
            try { vclientSocket = vserverSocket.EndAccept(iar); } catch (ObjectDisposedException) { return; }
            if (vclientSocket != null)
            {
                lock (clients)
                {
                    // Add throws if key 0 is still present, which is why every disconnect path
                    // removes it first.
                    clients.Add(0, vclientSocket);
                }
                Debug.Log("a new client is come.");
                firstClientConnected = true;

                serverRevSocket = clients[0];
            }
        }

        /// <summary>
        /// Posts one new asynchronous accept on the same listener.
        /// </summary>
        public void ServerReAccept()
        {
            serverSocket.BeginAccept(Accept, serverSocket);
        }

        public void CheckClienStillOn(string str)
        {
            sendAllClient(Encoding.Default.GetBytes(str), 1);
        }

        /// <summary>
        /// Reads while bytes are waiting, up to maxSize (1024) per Receive, and appends them to
        /// que. Any receive error drops the client.
        /// </summary>
        private void tryRecv()
        {
            while (serverRevSocket.Available > 0)
            {
                try
                {

                    // The inner while runs at most once, because of the break.
                    int nLen = serverRevSocket.Receive(result);
                    while (nLen > 0)
                    {
                        for (int i = 0; i < nLen; i++)
                        {
                            que.Add(result[i]);
                        }
                        break;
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

        public Msg tryGetMsg()
        {
            // Needs more than 8 bytes, so a message with an empty payload waits until further
            // bytes arrive. Both header ints use BitConverter's machine byte order, matching
            // sendMsg.
            if (que.Count > 8)
            {
                byte[] byte1 = que.GetRange(0, 4).ToArray();
                int len = BitConverter.ToInt32(byte1, 0);
                byte[] byte2 = que.GetRange(4, 4).ToArray();
                int types = BitConverter.ToInt32(byte2, 0);
                // Lengths below 0 or over 16 MiB are treated as a broken stream and the connection
                // is dropped.
                if (len < 0 || len > 16 * 1024 * 1024)
                {
                    print("invalid message length: " + len);
                    CloseSocket();
                    clientLost = true;
                    time1 = -200;
                    return null;
                }
                // With 1008 bytes queued and len 1000, 1008 - 8 >= 1000, so the message is cut out
                // and all 1008 bytes removed.
                if (que.Count - 8 >= len)
                {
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

        /// <summary>
        /// 向所有客户端发送请求
        /// </summary>
        /// <param name="msg"></param>
        public void sendAllClient(string msg, int bytesType)
        {
            // Iterates a copy because a failing send can call CloseSocket, which removes the entry
            // during the loop. This overload encodes the text as ASCII.
            foreach (KeyValuePair<int, Socket> kv in new Dictionary<int, Socket>(clients))
            {
                sendMsg(kv.Key, Encoding.ASCII.GetBytes(msg), bytesType);
            }
        }
        /// <summary>
        /// Byte overload; callers pass type 1 for text commands and type 0 for the PNG template.
        /// </summary>
        public void sendAllClient(byte[] msg, int bytesType)
        {
            foreach (KeyValuePair<int, Socket> kv in new Dictionary<int, Socket>(clients))
            {
                sendMsg(kv.Key, msg, bytesType);
            }
        }
        /// <summary>
        /// 向指定客户端发送请求
        /// </summary>
        /// <param name="bs"></param>
        private void sendMsg(int cid, byte[] bs, int bytesType)
        {
            // Three blocking sends: length, type, payload. The client is closed only if the socket
            // reports it is no longer connected.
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
                if (!myClientSocket.Connected)
                {
                    clientLost = true;
                    CloseSocket();
                    time1 = -200;
                }
            }
        }

        /// <summary>
        /// Locks like Accept, since Accept writes the dictionary from another thread.
        /// </summary>
        public void removeClient(int cid)
        {
            lock (clients)
            {
                clients.Remove(cid);
            }

        }

        /// <summary>
        /// Shuts down and closes the client, re-enables the broadcaster (its OnEnable advertises
        /// again), posts a new accept and clears que so the next client starts at a message
        /// boundary. With no client ever accepted it does nothing.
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
                serverRevSocket.Shutdown(SocketShutdown.Both);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }

            serverRevSocket.Close();
            // Removing key 0 before ServerReAccept lets the next Accept add it again.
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
        /// Pausing drops the client. On resume, a client accepted while paused but not yet greeted
        /// by Update is dropped too and the server listens again.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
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

        /// <summary>
        /// Closing the listener ends any pending accept through the ObjectDisposedException caught
        /// in Accept; then the client socket is shut down and closed.
        /// </summary>
        private void OnDestroy()
        {
            print("OnDestroy!!!!!!!!!!");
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

    /// <summary>
    /// One decoded message: payload length, type code and payload bytes.
    /// </summary>
    public class Msg
    {
        public int len;
        public int types;
        public byte[] data;
        public Msg()
        {
            this.len = 0;
            this.types = 0;
            this.data = null;
        }
    }

    /// <summary>
    /// Announces this device on the local network over UDP until the phone reports ready or the
    /// object is disabled.
    /// </summary>
    public class SvrBroadcast : MonoBehaviour
    {
        /// <summary>
        /// Static, so shared by every instance; each OnEnable replaces them.
        /// </summary>
        static Socket sock;
        static IPEndPoint iep1;
        static byte[] data;
        private Thread thread1;
        private Socket serverSocket;
        private bool startBroadcast;
        public string host = "0.0.0.0";

        // Use this for initialization 
        void OnEnable()
        {
            // Sends to PlayerPrefs "BroadcastAddress", or the limited broadcast address when
            // unset, on UDP port 9050.
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);

            string hostName = Dns.GetHostName();   //获取本机名
            IPAddress[] addressList = Dns.GetHostAddresses(hostName); //解析本机名能获取当地所有IP地址。
            string ip = string.Empty;

            // Takes the first IPv4 address that is not loopback; with none, OnEnable returns
            // before sending or starting the thread.
            for (int i = 0; i < addressList.Length; i++)
            {
                if (addressList[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(addressList[i]))
                {
                    print(addressList[i].ToString());
                    ip = addressList[i].ToString();
                    break;
                }
            }
            if (ip == string.Empty)
            {
                return;
            }
            string deviceModel = SystemInfo.deviceModel;

            // Payload is the local IP, then "*DeviceName:*", then the device model.
            data = Encoding.Default.GetBytes(ip + "*DeviceName:*" + deviceModel);//localhost本地IP

            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            // One announcement goes out at once, and the thread repeats it every 2 s.
            sock.SendTo(data, iep1);

            startBroadcast = true;

            thread1 = new Thread(BroadcastMessage);
            thread1.Start();
        }

        /// <summary>
        /// Runs on the worker thread until StopBroadcast clears startBroadcast.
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
        /// Reached through SendMessage from ServerForCamera when the client reports ready.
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

        private void OnApplicationPause(bool pauseStatus)
        {

        }

        /// <summary>
        /// Aborts a still-running sender thread and closes the socket whenever the object is
        /// deactivated, as ServerForCamera does after "ClientReady".
        /// </summary>
        private void OnDisable()
        {
            if (thread1 != null && thread1.IsAlive)
            {
                thread1.Abort();
                sock.Close();
                Debug.Log("OnDisable!!!!!!");
            }

        }

    }
}
