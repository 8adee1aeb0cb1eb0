/*
 * A frame from a local webcam or from a remote TCP client is mirrored, cut to 16:9, shrunk to
 * 160x90 and checked for red pixels enclosed by non-red ones inside a template mask; a sustained
 * match drives jdtModel's animation, whose "over" state unlocks a short game. SGGameManager26
 * copies setup fields from a sibling component by reflection and loads models, images and clips
 * before Update does any work. When the model's animator reaches "zoulu1", it adds Gongji,
 * CreatChongziCtrl and GameControl, and GameControl attaches ScoreMananger for a 60-second round.
 * ServerForCamera and SvrBroadcast announce this device over UDP and exchange prefixed frames with
 * one TCP client.
 */
using DG.Tweening;
using LitJson;
using OpenCVForUnity;
using OpenCVForUnitySample;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Scene controller whose work is staged. Start picks the camera source and starts loading, and
/// Update only handles keys until one of the loaders sets loadingOver. The nested classes reach its
/// clips, its chongzi template and its audio player through Instance.
/// </summary>
public class SGGameManager26 : MonoBehaviour
{

    /// <summary>
    /// Set in Awake, so it is valid before any Start runs. The nested classes read
    /// Instance.chongzi, Instance.gameAS and Instance.GameAudioPlay through it.
    /// </summary>
    public static SGGameManager26 Instance;

    /// <summary>
    /// Assigned only when a local webcam is used, and null on the TCP path, which is why Update
    /// checks it before reading rgbaMat.
    /// </summary>
    public WebCamTextureToMatSample quadQTMat;

    /// <summary>
    /// Working frame for detection. It is refilled each Update from the active source and then
    /// mirrored in place.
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
    public GameObject chongzi;
    public GameObject background;
    public GameObject loadingImg;
    public GameObject cameraLostImg;

    public GameObject gameUI;
    public GameObject effect1;
    public GameObject effect2;
    public GameObject effect3;
    public GameObject effect4;

    /// <summary>
    /// Clips are keyed by their loaded asset name. Lookups such as "try", "greatending" and
    /// "daojuchufa" therefore work only when the clips carry exactly those names.
    /// </summary>
    public Dictionary<string, AudioClip> audioDict;
    public Material faceMaterial;

    /// <summary>
    /// Ten slots, but the loaders fill only two. Index 0 is shown on targetPlane and sent to the
    /// client. Index 2 is the template whose alpha becomes targetMat.
    /// </summary>
    public Texture2D[] targetImgTexture;

    /// <summary>
    /// URL table for the bundles, read at ["GAMESG"]["AB" + lesson] and ["GAMESG"]["GAMEUI"]. If
    /// nothing copies it in, LoadingModelFromAssetBundle parses it from PlayerPrefs.
    /// </summary>
    public JsonData aBURLJd;
    /// <summary>
    /// When set, both bundle loaders ignore the URL table and read from the ABs/AndroidBundle
    /// folder under Application.dataPath.
    /// </summary>
    public bool abLocalDownload;
    /// <summary>
    /// True selects loading from Resources; false selects loading from asset bundles.
    /// </summary>
    public bool resourceDownload;

    public AudioSource gameAS;
    public Sprite objSprite;
    public Material hua1Material;
    public Material hua2Material;

    /// <summary>
    /// Created only by initServerCamera. A non-null value is how Update and ColorFoundedFunc tell
    /// the TCP path apart from the webcam path.
    /// </summary>
    public ServerForCamera camServer;
    public GameObject serverForCameraObj;
    public GameObject broadCastObj;
    public bool openCamServer;

    /// <summary>
    /// Kept as a field so that UnloadResources can unload the lesson bundle when leaving the scene.
    /// </summary>
    WWW resBundle;
    Object resources;
    Object modelPreb;

    /// <summary>
    /// Set to 26 in Start. It selects the Resources folder as well as the bundle key and file name.
    /// </summary>
    int openedLessonNum;
    int openedLevelNum;
    Component gameObjectManagerComp;
    Texture2D texture;
    Texture2D previewTexture;
    Color32[] colors;

    /// <summary>
    /// PlayerPrefs keys. The camera key must hold exactly "true" for the local webcam to be used.
    /// The back-to-level key is written as "true" just before returning to the level scene.
    /// </summary>
    string ABJdOfStrStr = "ABJdOfStr";
    string openedLessonNumStr = "OpenedLessonNum";
    string LeTVCameraCheckStr = "IsLetvCameraFound";
    string isGameBackToLevelStr = "IsGameBackToLevel";

    /// <summary>
    /// Single-channel 160x90 mask built once by SetTargetRect from the template's alpha. ColorTrack
    /// and DetectColor use it as a copy mask, so only pixels inside it are examined.
    /// </summary>
    Mat targetMat;
    /// <summary>
    /// Latched true by ColorFoundedFunc. After that, Update no longer runs detection or checks
    /// jdtModel's animator.
    /// </summary>
    bool foundedTagetColor;
    /// <summary>
    /// Gate for Update. It is set only at the end of a loader, after every asset has been stored.
    /// </summary>
    bool loadingOver;
    /// <summary>
    /// Ensures that the game-start block in Update runs only once.
    /// </summary>
    bool setGameControl;
    /// <summary>
    /// Set by modelAnimationContorl when the model's animator enters "zoulu1".
    /// </summary>
    bool isModelShowOver;

    CascadeClassifier cascade;
    MatOfRect faces;
    OpenCVForUnity.Rect[] faceRects;
    float faceFoundTime;

    AnimatorStateInfo modelAniState;
    /// <summary>
    /// Starts at 1, so the first real state hash counts as a change. Both animation checks react
    /// only when the hash differs from the stored one, which means on entering a state.
    /// </summary>
    int modelAniStateIndex = 1;
    AnimatorStateInfo jdtAniState;
    int jdtAniStateIndex = 1;

    /// <summary>
    /// Debounce accumulator for the red match, in seconds. Update raises it while matching and
    /// drains it at twice that rate otherwise.
    /// </summary>
    float foundedTime;

    void Awake()
    {
        // Stops the screen from dimming, and publishes Instance before the Start methods of other
        // components run.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Instance = this;
    }

    void Start()
    {
        // The array and dictionary must exist before GetGameObjectFromManager starts the loaders,
        // which write into them.
        targetImgTexture = new Texture2D[10];
        audioDict = new Dictionary<string, AudioClip>();

        openedLessonNum = 26;

        // Must run before modelCamera is read. It copies the scene references from the sibling
        // component and then starts the loading coroutines.
        GetGameObjectFromManager();
        gameAS = modelCamera.GetComponent<AudioSource>();
        rgbMat = new Mat();

        // The local webcam is used only when a device exists and the stored flag is "true".
        // Otherwise a TCP server is started so that a remote client can stream frames instead.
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
        // Unmirrored at first; the TCP path changes this to -1 when its first frame arrives.
        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1, 1);
    }

    /// <summary>
    /// Per frame: handle keys, wait for loading, start the game once, pull a frame from the active
    /// source, and, while nothing is found yet, run red detection through a debounce that sets
    /// jdtModel's "found" flag.
    /// </summary>
    void Update()
    {
        InputDetect();
        if (!loadingOver) return;
        // Runs once, after the model's intro has reached "zoulu1". The "try" clip and the looping
        // bgm start, and AddComponentToModel begins the game.
        if (!setGameControl && isModelShowOver)
        {
            setGameControl = true;
            gameAS.clip = audioDict["try"];
            gameAS.Play();
            bgmAS.loop = true;
            bgmAS.Play();
            AddComponentToModel();
        }

        // camServer.texture is created as a 1x1 texture when the server starts, so this holds on
        // the TCP path even before a client connects. The inner branches decide whether there is
        // real data.
        if ((quadQTMat != null && quadQTMat.rgbaMat != null) || (camServer != null && camServer.texture != null))
        {
            // TCP path: each frame, the texture decoded from the latest received image is
            // converted into a four-channel mat and copied into rgbMat.
            if (camServer != null && camServer.clientConnected)
            {
                Mat tempMat = new Mat(camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
                Utils.texture2DToMat(camServer.texture, tempMat);
                tempMat.copyTo(rgbMat);
                tempMat.release();
                // First client frame while the lost-camera screen is showing. The screen is
                // hidden, the orthographic size is set to 180, and the client texture is bound to
                // Quad once, mirrored by a -1 x scale on both Quad and targetPlane.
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
                // Local webcam path: copies the latest RGBA frame held by the sample component.
                quadQTMat.rgbaMat.copyTo(rgbMat);
            }
            else
            {
                // No source has a frame. The lost-camera screen is shown and the rest of the frame
                // is skipped, including the model animation check.
                if (!cameraLostImg.activeSelf) cameraLostImg.SetActive(true);
                return;
            }
            // Flip code 1 swaps left and right in place.
            Core.flip(rgbMat, rgbMat, 1);

            // colors doubles as the one-time setup flag. The block runs on the first frame at
            // least 160 pixels wide and never again; it creates both textures, sizes targetPlane
            // and builds targetMat.
            if (colors == null)
            {
                // Narrower frames, such as the 1x1 texture before any client image arrives, are
                // skipped until a real frame shows up.
                if (rgbMat.width() < 160) return;
                colors = new Color32[rgbMat.width() * rgbMat.height()];
                texture = new Texture2D(rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);
                previewTexture = new Texture2D(rgbMat.width(), rgbMat.height(), TextureFormat.RGBA32, false);
                mcamPlane.GetComponent<Renderer>().material.mainTexture = texture;
                previewPlane.GetComponent<Renderer>().material.mainTexture = previewTexture;
                print(Quad.transform.lossyScale);
                // targetPlane is sized to a tenth of Quad's local x and y scale, with Quad's y
                // mapped onto the plane's z.
                targetPlane.transform.localScale = new Vector3(Quad.transform.localScale.x / 10, 1, Quad.transform.localScale.y / 10);
                //获取标识物范围
                SetTargetRect();
            }
            if (!foundedTagetColor)
            {
                //颜色识别
                float matAspect = (float)rgbMat.width() / (float)rgbMat.height();
                Mat tempMat;
                // Frames with an aspect between 1.3 and 1.4 have a centered 16:9 band cut out
                // before shrinking. SetTargetRect crops the template the same way, so both 160x90
                // mats line up. Example for 640x480: band height is 0.5625*640 = 360, originY =
                // (480-360)/2 = 60, and rect is (0,60,640,360).
                if (matAspect <= 1.4 && matAspect >= 1.3)
                {
                    int originY = (int)(rgbMat.height() - 0.5625f * rgbMat.width()) / 2;
                    OpenCVForUnity.Rect rect = new OpenCVForUnity.Rect(0, originY, rgbMat.width(), (int)(0.5625f * rgbMat.width()));
                    tempMat = new Mat(rgbMat, rect);
                    Imgproc.resize(tempMat, tempMat, new Size(160, 90));
                }
                else
                {
                    // Frames of any other aspect are squeezed straight to 160x90 without cropping.
                    tempMat = new Mat();
                    Imgproc.resize(rgbMat, tempMat, new Size(160, 90));
                }
                // While a match lasts, the timer rises by the frame time. Once it passes 0.2 s,
                // the animator's "found" flag is set and jdtModel's sound starts. At 60 fps that
                // takes about 13 matching frames.
                if (DetectColor(tempMat, "red"))
                {
                    if (foundedTime <= 0.2f) foundedTime += Time.deltaTime;
                    print("found!!!!!!" + foundedTime);
                    if (foundedTime > 0.2f)
                    {
                        jdtModel.GetComponent<Animator>().SetBool("found", true);
                        if (!jdtModel.GetComponent<AudioSource>().isPlaying) jdtModel.GetComponent<AudioSource>().Play();
                    }
                }
                else
                {
                    // Without a match, the timer drains at twice the rate. "found" is cleared and
                    // the sound stopped only when the timer reaches zero, so brief misses are
                    // absorbed. From 0.2167 s at 60 fps this takes about 7 frames.
                    foundedTime -= Time.deltaTime * 2;
                    if(foundedTime <= 0)
                    {
                        foundedTime = 0;
                        jdtModel.GetComponent<Animator>().SetBool("found", false);
                        if (jdtModel.GetComponent<AudioSource>().isPlaying) jdtModel.GetComponent<AudioSource>().Stop();
                    }
                }
                // Entering jdtModel's "over" state calls ColorFoundedFunc, which ends detection.
                jdtModelAnimationContorl();
            }
        }

        // Runs every loaded frame that has a source, and is what eventually sets isModelShowOver.
        modelAnimationContorl();
    }

    /// <summary>
    /// Shows a connection notice on the lost-camera screen: an existing child named
    /// noticeText_tongping is reused, otherwise a text child is created. It then creates the
    /// ServerForCamera object, whose Awake and Start begin broadcasting and listening.
    /// </summary>
    void initServerCamera()
    {
        if(cameraLostImg.transform.Find("noticeText_tongping") != null)
        {
            cameraLostImg.transform.Find("noticeText_tongping").gameObject.SetActive(true);
        }
        else
        {
            GameObject noticeText = new GameObject("noticeText");
            Text noticeTextComp = noticeText.AddComponent<Text>();
            // Passing true includes inactive children. Index 0 requires at least one Text under
            // the screen.
            noticeTextComp.font = cameraLostImg.GetComponentsInChildren<Text>(true)[0].font;
            noticeTextComp.fontSize = 15;
            noticeTextComp.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
            noticeText.transform.parent = cameraLostImg.transform;
            noticeText.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(-60f, -140, 0);
            noticeText.GetComponent<RectTransform>().sizeDelta = new Vector2(317f, 75);
            noticeText.transform.localScale = new Vector3(1, 1, 1);
        }
        
        // From here on, camServer is non-null.
        serverForCameraObj = new GameObject("ServerForCamera");
        camServer = serverForCameraObj.AddComponent<ServerForCamera>();
    }

    /// <summary>
    /// Escape is ignored during loading and on the win screen, quits at once from the lost-camera
    /// screen, and otherwise toggles the quit dialog with Cancel preselected.
    /// </summary>
    void InputDetect()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (loadingImg.activeSelf) return;
            // winImg is looked up by name as a direct child of gameUI.
            if (gameUI.transform.Find("winImg").gameObject.activeSelf) return;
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
        // Any of the three keys clicks whichever UI object is selected. That object must carry a
        // Button, because GetComponent<Button>() is invoked directly.
        KeyCode btnA = (KeyCode)10;
        KeyCode btnB = KeyCode.A;
        if (Input.GetKeyUp(btnA) || Input.GetKeyUp(btnB) || Input.GetKeyUp(KeyCode.L))
        {
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
            }
        }
    }

    /// <summary>
    /// Builds targetMat from the alpha channel of the template in slot 2. THRESH_BINARY_INV sets
    /// pixels with alpha up to 0x08 to 255 and all others to 0, so the mask is on where the
    /// template is transparent. The mask is then cropped and resized exactly as Update treats the
    /// camera frame.
    /// </summary>
    public void SetTargetRect()
    {
        // CV_8UC4 matches the four channels that texture2DToMat writes; after the split, channel 3
        // is alpha.
        Mat tempMat = new Mat(targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
        Utils.texture2DToMat(targetImgTexture[2], tempMat);
        List<Mat> channel = new List<Mat>();
        Core.split(tempMat, channel);
        targetMat = channel[3];
        Imgproc.threshold(targetMat, targetMat, 0x08, 255, Imgproc.THRESH_BINARY_INV);

        float matAspect = (float)targetMat.width() / (float)targetMat.height();
        Mat tempMat2;
        if (matAspect <= 1.4 && matAspect >= 1.3)
        {
            int originY = (int)(targetMat.height() - 0.5625f * targetMat.width()) / 2;
            OpenCVForUnity.Rect rect = new OpenCVForUnity.Rect(0, originY, targetMat.width(), (int)(0.5625f * targetMat.width()));
            print(originY + "  , " + 16.0f / 9.0f + "  ,  " + targetMat.width() + " , " + targetMat.height() + "  ,  " + rect);
            tempMat2 = new Mat(targetMat, rect);
        }
        else
        {
            // Templates not near 4:3 keep their full area and are only resized.
            tempMat2 = targetMat;
        }
        targetMat = tempMat2;

        // 160x90 matches the shrunk camera frame, which both copy masks require.
        Imgproc.resize(targetMat, targetMat, new Size(160, 90));
    }

    /// <summary>
    /// ColorTrack returns 255 where red is absent inside the mask, and the masked copy zeroes
    /// everything outside targetMat. RETR_CCOMP counts outer boundaries plus holes, while
    /// RETR_EXTERNAL counts outer boundaries only. The test passes when the 255 area is one
    /// connected region with at least one zero-valued hole. Two separate regions fail, and so does
    /// one region without a hole.
    /// </summary>
    public bool DetectColor(Mat srcMat, string trackColor)
    {
        bool pass = false;
        Mat processedMat = ColorTrack(srcMat, trackColor);
        Mat outMainMatMask = new Mat();
        processedMat.copyTo(outMainMatMask, targetMat);

        // Each findContours call is given its own copy of the mask.
        Mat processedMat2 = new Mat();
        outMainMatMask.copyTo(processedMat2);

        List<MatOfPoint> contours = new List<MatOfPoint>();
        Mat hierarchy = new Mat();
        Imgproc.findContours(outMainMatMask, contours, hierarchy, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);

        List<MatOfPoint> contours2 = new List<MatOfPoint>();
        Mat hierarchy2 = new Mat();
        Imgproc.findContours(processedMat2, contours2, hierarchy2, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);
        if (contours.Count > 1 && contours2.Count == 1)
        {
            pass = true;
        }

        return pass;
    }

    /// <summary>
    /// Size-and-range variant. It resizes to setResize, keeps HSV pixels between the given bounds,
    /// and cleans the mask with the close, erode, dilate, close sequence (erode kernel 6x6 here).
    /// Unlike the string overload, it neither applies targetMat nor inverts the result, so 255
    /// marks matching pixels.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar)
    {
        Mat resizeMat = new Mat();
        Mat tempMat = new Mat();
        Mat lastMat = new Mat();
        Mat outputMat = new Mat();

        Imgproc.resize(srcMat, resizeMat, setResize);

        Imgproc.cvtColor(resizeMat, lastMat, Imgproc.COLOR_BGR2HSV);
        Core.inRange(lastMat, minScalar, maxScalar, outputMat);
        Mat element1 = new Mat();
        Mat element2 = new Mat();
        Mat element3 = new Mat();
        element1 = Imgproc.getStructuringElement(Imgproc.CV_SHAPE_RECT, new Size(7, 7));
        element2 = Imgproc.getStructuringElement(Imgproc.CV_SHAPE_RECT, new Size(14, 14));
        element3 = Imgproc.getStructuringElement(Imgproc.CV_SHAPE_RECT, new Size(6, 6));
        Imgproc.morphologyEx(outputMat, outputMat, Imgproc.MORPH_CLOSE, element1);
        Imgproc.erode(outputMat, outputMat, element3);
        Imgproc.dilate(outputMat, outputMat, element2);
        Imgproc.morphologyEx(outputMat, outputMat, Imgproc.MORPH_CLOSE, element1);
        return outputMat;
    }

    /// <summary>
    /// Masks the frame to targetMat, converts it to HSV and keeps pixels within the fixed bounds
    /// for the named color; an unknown name falls back to the blue bounds. The cleaned mask is
    /// inverted, so the result is 255 where the color is absent and 0 where it is present.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, string trackColor)
    {
        Mat tempMatMask = new Mat();
        // Copying with a mask into an empty mat allocates it filled with zeros, so pixels outside
        // targetMat become black before the HSV conversion.
        srcMat.copyTo(tempMatMask, targetMat);
        Mat tempMat = tempMatMask;
        Mat tempMat1 = new Mat();
        Mat HSVMat = new Mat();
        Mat outputMat = new Mat();

        // The channel order differs by color. Blue, yellow and the fallback treat the frame as
        // RGB, while orange, red and green treat it as BGR, which changes the hue a given pixel
        // maps to.
        if (trackColor == "blue")
        {
            Imgproc.cvtColor(tempMat, HSVMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(HSVMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), outputMat);
        }
        else if (trackColor == "orange")
        {
            Imgproc.cvtColor(tempMat, HSVMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(HSVMat, new Scalar(49, 115, 164), new Scalar(117, 255, 255), outputMat);
        }
        else if (trackColor == "yellow")
        {
            Imgproc.cvtColor(tempMat, HSVMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(HSVMat, new Scalar(20, 55.78, 239), new Scalar(60, 171.89, 255), outputMat);
        }
        else if (trackColor == "red")
        {
            Imgproc.cvtColor(tempMat, HSVMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(HSVMat, new Scalar(115, 98, 0), new Scalar(141, 255, 255), outputMat);
        }
        else if (trackColor == "green")
        {
            Imgproc.cvtColor(tempMat, HSVMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(HSVMat, new Scalar(35.35, 95.62, 103.59), new Scalar(56.62, 255, 255), outputMat);
        }
        else
        {
            Imgproc.cvtColor(tempMat, HSVMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(HSVMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), outputMat);
        }

        Mat element1 = new Mat();
        Mat element2 = new Mat();
        Mat element3 = new Mat();
        // The 7x7 close fills small gaps, the 7x7 erode removes specks narrower than the kernel,
        // the 14x14 dilate grows what survives beyond its former size, and the final close joins
        // nearby parts.
        element1 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        element2 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        element3 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        Imgproc.morphologyEx(outputMat, outputMat, Imgproc.MORPH_CLOSE, element1);
        Imgproc.erode(outputMat, outputMat, element3);
        Imgproc.dilate(outputMat, outputMat, element2);
        Imgproc.morphologyEx(outputMat, outputMat, Imgproc.MORPH_CLOSE, element1);

        // A threshold of 0 with THRESH_BINARY_INV turns every nonzero pixel into 0 and every zero
        // pixel into 255.
        Imgproc.threshold(outputMat, outputMat, 0, 255, Imgproc.THRESH_BINARY_INV);

        return outputMat;
    }

    /// <summary>
    /// Finds the external contours of a copy of src, adds them to the caller's list, and reports
    /// the index and area of the largest. With no contours, or only zero-area ones, both outputs
    /// are 0. Because the comparison is strict, ties keep the earliest contour.
    /// </summary>
    public void FindMaxContours(Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea)
    {
        double tempArea = 0.0;
        double getMaxContoursArea = 0.0;
        Mat hierarchy = new Mat();
        Mat dst = new Mat();
        int index = 0;

        src.copyTo(dst);
        Imgproc.findContours(dst, contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

        if (contours.Count > 0)
        {
            float[] radius = new float[1];
            Point center = new Point();
            List<MatOfPoint2f> contours_poly = new List<MatOfPoint2f>();
            for (int i = 0; i < contours.Count; ++i)
            {
                MatOfPoint2f temp2f = new MatOfPoint2f(contours[i].toArray());
                contours_poly.Add(temp2f);
                tempArea = Imgproc.contourArea(contours[i]);
                if (tempArea > getMaxContoursArea)
                {
                    getMaxContoursArea = tempArea;
                    index = i;
                }
            }
        }
        maxArea = getMaxContoursArea;
        maxIndex = index;
    }

    public void PlayModelAnimation()
    {
    }

    /// <summary>
    /// Ends detection. It tells a connected client "scan over", latches the found flag, hides the
    /// template plane and schedules objects. Timeline: effect1 and modelCamera at 0 s, model at 1
    /// s, effect2 at 2 s, effect4 at 3 s, effect4 off at 9 s, effect2 off at 9.5 s.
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
        StartCoroutine(WaitForSetActive(effect2, true, 2));
        StartCoroutine(WaitForSetActive(effect4, true, 3));
        StartCoroutine(WaitForSetActive(effect2, false, 9.5f));
        StartCoroutine(WaitForSetActive(effect4, false, 9));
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
    /// WaitForSeconds counts scaled time, so these delays stretch or shrink with Time.timeScale.
    /// </summary>
    IEnumerator WaitForSetActive(GameObject go, bool act, float second)
    {
        yield return new WaitForSeconds(second);
        go.SetActive(act);
    }

    /// <summary>
    /// Reads the model's base-layer state and reacts only on entering a new state. Entering
    /// "zoulu1" sets isModelShowOver, which lets Update start the game. The model must have an
    /// Animator.
    /// </summary>
    public void modelAnimationContorl()
    {
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        if (modelAniStateIndex != modelAniState.fullPathHash)
        {
            if (modelAniState.IsName("zoulu1")) isModelShowOver = true;
            modelAniStateIndex = modelAniState.fullPathHash;
        }
    }

    /// <summary>
    /// Same change detection applied to jdtModel. ColorFoundedFunc is called on each entry into
    /// "over".
    /// </summary>
    public void jdtModelAnimationContorl()
    {
        jdtAniState = jdtModel.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        if (jdtAniStateIndex != jdtAniState.fullPathHash)
        {
            if (jdtAniState.IsName("over"))
            {
                ColorFoundedFunc();
            }
            jdtAniStateIndex = jdtAniState.fullPathHash;
        }
    }

    /// <summary>
    /// With justPlay set, the current clip is cut off and replaced; without it, the request is
    /// dropped while something is playing. An unknown name throws, because the dictionary is
    /// indexed directly.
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
    /// Called once at the end of loading. Each call adds another listener to each button.
    /// </summary>
    public void SetBtnFunc()
    {
        quitBtn.GetComponent<Button>().onClick.AddListener(quitBtnEneter);
        cancelBtn.GetComponent<Button>().onClick.AddListener(cancelBtnEneter);
    }

    /// <summary>
    /// Also reached from the lost-camera screen, from load errors, and by name through SendMessage
    /// from ScoreMananger's quit button.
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
    /// Unloads the lesson bundle without destroying objects already loaded, releases unreferenced
    /// assets, stores the back-to-level flag and loads the LevelSG scene. A frame passes between
    /// the steps.
    /// </summary>
    IEnumerator UnloadResources()
    {
        // resBundle stays null on the Resources path.
        if (resBundle != null && resBundle.assetBundle != null)
        {
            resBundle.assetBundle.Unload(false);
            yield return null;
        }
        resources = null;
        Resources.UnloadUnusedAssets();
        yield return null;
        PlayerPrefs.SetString(isGameBackToLevelStr, "true");
        UnityEngine.SceneManagement.SceneManager.LoadScene("LevelSG");
    }

    /// <summary>
    /// Requires a component whose type name is GameObjMagSG on this GameObject. Each of its public
    /// fields that shares a name with a public field here is copied; the two path fields are copied
    /// only when their string form is non-empty. Then the model loader chosen by resourceDownload
    /// and the UI loader start, and they run side by side.
    /// </summary>
    void GetGameObjectFromManager()
    {
        //获取关卡对象脚本

        foreach (Component comp in GetComponents<Component>())
        {
            // If several components match, the last one found wins.
            if (comp.GetType().Name == "GameObjMagSG")
            {
                gameObjectManagerComp = comp;
            }
        }

        // Only names are compared. SetValue throws if a same-named field has an incompatible type.
        foreach (System.Reflection.FieldInfo field in gameObjectManagerComp.GetType().GetFields())
        {
            foreach (System.Reflection.FieldInfo field2 in this.GetType().GetFields())
            {
                if (field.Name == field2.Name)
                {
                    if (field.Name == "ResDownLoadPath" || field.Name == "ddGuideModelPath")
                    {
                        if (field.GetValue(gameObjectManagerComp).ToString() != string.Empty)
                            field2.SetValue(this, field.GetValue(gameObjectManagerComp));
                    }
                    else
                        field2.SetValue(this, field.GetValue(gameObjectManagerComp));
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
        StartCoroutine(LoadingGameUIPrefab());
    }

    /// <summary>
    /// Waits a frame, then instantiates the gameUI prefab from its bundle or from Resources. It is
    /// left inactive under quitImg's parent with zero position and unit scale. On a bundle error,
    /// it waits for the lesson bundle to finish and then quits.
    /// </summary>
    IEnumerator LoadingGameUIPrefab()
    {
        yield return null;
        if (!resourceDownload)
        {
            string ResDownLoadPath = aBURLJd["GAMESG"]["GAMEUI"].ToString();
            if (abLocalDownload) ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggameui";

            // With version 1, a cached copy of the same URL is reused instead of being downloaded
            // again.
            WWW gameuiBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
            yield return gameuiBundle;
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
            gameUI = Instantiate(modelPreb) as GameObject;
            // Left inactive; InitGameUI activates it only after ScoreMananger has been added and
            // given its gameManager.
            gameUI.SetActive(false);
            yield return null;
            modelPreb = null;

            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0, 0, 0);
            gameUI.transform.localScale = new Vector3(1, 1, 1);
            // Unload(false) frees the bundle but keeps the instantiated UI and its assets.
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
    /// Resources path. It loads the model, plus the inactive background and chongzi template under
    /// modelCamera, then the template images, the sprite and five clips. It sets the default clips,
    /// wires the buttons and only then sets loadingOver; Update reads none of these assets before
    /// that flag is true.
    /// </summary>
    IEnumerator LoadingModelFromResource()
    {
        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/gjgj_1115", typeof(GameObject));
        model = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;

        model.transform.parent = modelCamera.transform;
        // Placed in front of modelCamera and turned 180° about y.
        model.transform.localPosition = new Vector3(0, -0.075f, 0.8f);
        model.transform.localEulerAngles = new Vector3(0, -180, 0);
        model.transform.localScale = new Vector3(1, 1, 1);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/BackGround", typeof(GameObject));
        background = Instantiate(modelPreb) as GameObject;
        background.SetActive(false);
        yield return null;
        modelPreb = null;

        background.transform.parent = modelCamera.transform;
        background.transform.localPosition = new Vector3(0, -0.08f, 0.77f);
        background.transform.localEulerAngles = new Vector3(0, -180, 0);
        background.transform.localScale = new Vector3(1, 1, 1);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/gjgj_x1", typeof(GameObject));
        chongzi = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;

        chongzi.transform.parent = modelCamera.transform;
        // chongzi is only a template: CreatChongziCtrl clones it and activates each clone.
        chongzi.SetActive(false);
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/t1", typeof(Texture2D));
        yield return null;
        // Slot 0 is shown on targetPlane at the end of loading and is the image that SendTargetImg
        // sends.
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
        // Slot 2 is the template that SetTargetRect turns into the mask. The loadingOver gate
        // ensures it is loaded before the first frame reaches setup.
        targetImgTexture[2] = resources as Texture2D;
        resources = null;
        yield return null;


        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/zhichulai", typeof(AudioClip));
        yield return null;
        AudioClip audio1 = resources as AudioClip;
        resources = null;
        yield return null;
        // Dictionary.Add throws on a repeated key, so each clip needs a distinct asset name.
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

        // The bgm clip and the zhichulai clip become the defaults for the two sources; the game
        // start later switches gameAS to "try".
        bgmAS.clip = audioDict[audio6.name];
        gameAS.clip = audioDict[audio1.name];

        SetBtnFunc();
        loadingOver = true;
        targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];
        loadingImg.SetActive(false);
    }

    /// <summary>
    /// Asset-bundle path with the same results as LoadingModelFromResource. The URL comes from the
    /// table, or from a local file when abLocalDownload is set, and a download error returns to the
    /// level scene. Objects load asynchronously and images and clips synchronously, with a yield
    /// after each step. The final Unload(false) keeps everything already loaded usable.
    /// </summary>
    IEnumerator LoadingModelFromAssetBundle()
    {
        if (aBURLJd == null)
        {
            // Parsed only when no table was copied in from the sibling component.
            aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));
        }
        print("openedLessonNum:  " + openedLessonNum);
        // For lesson 26, the key is "AB26" and the local file name is sggame26ab.
        string ResDownLoadPath = aBURLJd["GAMESG"]["AB" + openedLessonNum].ToString();
        if (abLocalDownload) ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggame" + openedLessonNum + "ab";

        resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
        yield return resBundle;
        if (resBundle.error != null)
        {
            Debug.Log("ab 加载 出错  !!!!!   " + resBundle.error);
            quitBtnEneter();
            yield break;
        }
        if (resBundle.isDone)
        {
            AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("gjgj_1115", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            model = Instantiate(modelPreb) as GameObject;
            yield return null;
            modelPreb = null;

            model.transform.parent = modelCamera.transform;
            model.transform.localPosition = new Vector3(0, -0.075f, 0.8f);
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
            background.transform.localPosition = new Vector3(0, -0.08f, 0.77f);
            background.transform.localEulerAngles = new Vector3(0, -180, 0);
            background.transform.localScale = new Vector3(1, 1, 1);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("gjgj_x1", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            chongzi = Instantiate(modelPreb) as GameObject;
            chongzi.SetActive(false);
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
            // loadingOver is raised one frame before the loading screen hides and the bundle
            // unloads.
            loadingOver = true;
            targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];
            yield return null;
            loadingImg.SetActive(false);
            resBundle.assetBundle.Unload(false);
            print("AB loadingOver");

        }
    }

    /// <summary>
    /// Starts the game. Gongji handles the model's input, CreatChongziCtrl on the background spawns
    /// clones and scrolls the walls, and GameControl copies references from this object and brings
    /// up the score UI. The background was loaded inactive, so activating it here starts its
    /// FixedUpdate.
    /// </summary>
    public void AddComponentToModel()
    {
        model.AddComponent<Gongji>();
        background.AddComponent<CreatChongziCtrl>();
        background.SetActive(true);
        gameObject.AddComponent<GameControl>();
    }

    IEnumerator StartGameCoroutine()
    {
        yield return new WaitForSeconds(Instance.gameAS.clip.length);
    }

    /// <summary>
    /// Input and collision handling on the model. The arrow keys hold the animator bools "up" and
    /// "down", and collisions on the model's first child are handled by Eat. ggCollider reaches
    /// this component through the static instance, which holds the most recent one started.
    /// </summary>
    public class Gongji: MonoBehaviour
    {
        public static Gongji instance;

        void Start()
        {
            instance = this;
            // Child 0 needs a collider, and the colliding pair needs a Rigidbody, for
            // OnCollisionEnter to fire.
            gameObject.transform.GetChild(0).gameObject.AddComponent<ggCollider>();
        }

        /// <summary>
        /// Key down sets each bool and key up clears it, so a state holds only while its arrow key
        /// is held.
        /// </summary>
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                gameObject.GetComponent<Animator>().SetBool("up", true);
            }
            if (Input.GetKeyUp(KeyCode.UpArrow))
            {
                gameObject.GetComponent<Animator>().SetBool("up", false);
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                gameObject.GetComponent<Animator>().SetBool("down", true);
            }
            if (Input.GetKeyUp(KeyCode.DownArrow))
            {
                gameObject.GetComponent<Animator>().SetBool("down", false);
            }

        }

        /// <summary>
        /// Fires the "eat" trigger and the "daojuchufa" clip immediately, cutting off any clip
        /// already playing, and removes the hit object 0.4 s later.
        /// </summary>
        public void Eat(GameObject go)
        {
            gameObject.GetComponent<Animator>().SetTrigger("eat");
            Instance.GameAudioPlay("daojuchufa", true);
            StartCoroutine(waitforfalse(go));


        }
        /// <summary>
        /// Deactivates and destroys the grandparent of the collided object, so the collider must
        /// sit two levels below the clone's root. Then one point is scored.
        /// </summary>
        IEnumerator waitforfalse(GameObject go)
        {
            yield return new WaitForSeconds(0.4f);

            go.transform.parent.transform.parent.gameObject.SetActive(false);
            Destroy(go.transform.parent.transform.parent.gameObject);

            ScoreMananger.Instance.addPoint();
        }

        /// <summary>
        /// Forwards every collision on the model's child to Gongji.instance.Eat.
        /// </summary>
        public class ggCollider : MonoBehaviour
        {

            public void OnCollisionEnter(Collision other)
            {
                Gongji.instance.Eat(other.gameObject);
            }
        }

    }

    /// <summary>
    /// Lives on the background. Each physics step it scrolls two wall textures. Until the game is
    /// over, it also spawns a chongzi clone every 1.5 s of physics time on one of three random
    /// lanes.
    /// </summary>
    public class CreatChongziCtrl: MonoBehaviour
    {
        float timer;

        public GameObject wall1;
        public GameObject wall2;

        void Start()
        {
            // The background needs at least two children; the first two are the walls.
            wall1 = gameObject.transform.GetChild(0).gameObject;
            wall2 = gameObject.transform.GetChild(1).gameObject;
        }
        void FixedUpdate()
        {
            // The walls keep scrolling after game over; only spawning stops.
            WallMove(wall1);
            WallMove(wall2);
            if (GameControl.gameControl.isGameOver== true)
            {
                return;
            }

            // Inside FixedUpdate, Time.deltaTime returns the fixed step, so the timer counts
            // physics time.
            timer += Time.deltaTime;
            if(timer> 1.5f)
            {
                GameObject go = Instantiate(Instance.chongzi);
                go.SetActive(true);
                // Clones go under the background's parent, so they share its space with the model.
                go.transform.parent = transform.parent;
                go.transform.localEulerAngles = new Vector3(0, 180, 0);
                go.transform.localScale = new Vector3(1, 1, 1);
                // The integer overload of Range excludes its upper bound, giving lanes 0, 1 or 2.
                // The lane picks the y height and the matching trigger, "fei1" to "fei3".
                int roadInt = Random.Range(0, 3);
                switch (roadInt)
                {
                    case 0:
                        go.transform.localPosition = new Vector3(0.35f, -0.09f, 0.82f);
                        break;
                    case 1:
                        go.transform.localPosition = new Vector3(0.35f, -0.01f, 0.82f);
                        break;
                    case 2:
                        go.transform.localPosition = new Vector3(0.35f, 0.08f, 0.82f);
                        break;
                    default: break;
                }
                go.GetComponent<Animator>().SetTrigger("fei" + (roadInt + 1));
                go.AddComponent<Chongzi>();
                timer = 0;
            }
        }

        /// <summary>
        /// Advances the x texture offset by a step of time/8 and wraps it to 0 once it passes 1, so
        /// one full scroll takes about 8 s. With a 0.02 s fixed step, that is 0.0025 per call.
        /// </summary>
        void WallMove(GameObject go)
        {
            go.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(go.GetComponent<Renderer>().material.mainTextureOffset.x + Time.deltaTime / 8, 0);
            if (go.GetComponent<Renderer>().material.mainTextureOffset.x > 1)
            {
                go.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0,0);
            }
        }
    }

    /// <summary>
    /// Moves each clone along its own x axis at 1/10.6 units per second; the 180° yaw set at spawn
    /// points that axis toward decreasing parent x. A clone is destroyed on game over, or once its
    /// local x drops below -0.4 after starting at 0.35.
    /// </summary>
    public class Chongzi: MonoBehaviour
    {
        void FixedUpdate()
        {
            if (GameControl.gameControl.isGameOver == true)
            {
                Destroy(gameObject);
                return;
            }
            transform.Translate((Time.deltaTime/10.6f) , 0, 0);
            if(transform.localPosition.x < -0.4f)
            {
                Destroy(gameObject);
            }
        }
    }

    /// <summary>
    /// Score, timer and result screen on gameUI. It fills its GameObject fields from same-named
    /// children and counts down 60 s on a slider. It then sends GreatEnding (for 20 points or more)
    /// and GameOver to the manager object and shows 0 to 5 stars.
    /// </summary>
    public class ScoreMananger : MonoBehaviour
    {
        public static ScoreMananger Instance;
        /// <summary>
        /// Set by GameControl before gameUI is activated, because SetValue reads it in Awake.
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
        /// While false, the countdown pauses; the slider only drops while it is true.
        /// </summary>
        public bool isGameStart;
        bool greatEnding;

        public int point;
        // Use this for initialization
        void Awake()
        {
            // Awake runs when gameUI becomes active. SetValue must fill the fields before the
            // buttons below are read.
            Instance = this;
            SetValue();
            win_quite.GetComponent<Button>().onClick.AddListener(QuitBtnEnter);
            win_again.GetComponent<Button>().onClick.AddListener(AgainBtnEnter);
            isGameStart = true;
        }

        void OnEnable()
        {
            // Each activation resets the score and starts a countdown. On the first activation,
            // Awake has already run, so the fields are filled.
            point = 0;
            pointText.GetComponent<Text>().text = point.ToString();
            scoreText.GetComponent<Text>().text = point.ToString();
            StartGame();
        }

        //倒计时开始
        public void StartGame()
        {
            // The slider runs from 60 down to 0, one unit per second of countdown.
            timeSlider.GetComponent<Slider>().minValue = 0;
            timeSlider.GetComponent<Slider>().maxValue = 60;
            timeSlider.GetComponent<Slider>().value = 60;
            winImg.SetActive(false);
            

            StartCoroutine(CountDownTime());

        }

        /// <summary>
        /// Drops the slider by 0.1 every 0.1 s while isGameStart is true, so a round lasts about 60
        /// s of unpaused time. A score of 20 or more then triggers GreatEnding and a 5 s wait
        /// before GameOver.
        /// </summary>
        IEnumerator CountDownTime()
        {
            
            // Slider clamps its value to minValue, so repeated subtraction ends at exactly 0 and
            // the loop exits.
            while (timeSlider.GetComponent<Slider>().value > 0)
            {
                yield return new WaitForSeconds(0.1f);
                if (isGameStart)
                {
                    timeSlider.GetComponent<Slider>().value -= 0.1f;
                }
            }
            yield return null;
            if (point >= 20)
            {
                greatEnding = true;
            }
            if (greatEnding)
            {
                // SendMessage reaches every component on the manager object. GameControl's
                // GreatEnding moves the model and plays the ending clip.
                gameManager.SendMessage("GreatEnding");
                yield return new WaitForSeconds(5);
            }
            
            GameOver();
        }

        public void GameOver()
        {
            // GameControl hides the quit dialog and the model. The result screen then opens with
            // Again preselected for key input.
            gameManager.SendMessage("GameOver");
            winImg.SetActive(true);
            showStar();
            EventSystem.current.SetSelectedGameObject(win_again);
        }

        public void addPoint()
        {
            point ++;
            pointText.GetComponent<Text>().text = point.ToString(); 
            scoreText.GetComponent<Text>().text = point.ToString();
        }
        /// <summary>
        /// The score never goes below zero.
        /// </summary>
        public void subPoint()
        {
            if(point > 0)
            {
                point -- ;
                pointText.GetComponent<Text>().text = point.ToString();
                scoreText.GetComponent<Text>().text = point.ToString();
            }
        }

        /// <summary>
        /// Stars by score: 0 gives 0, 1–9 gives 1, 10–19 gives 2, 20–29 gives 3, 30–39 gives 4, and
        /// 40 or more gives 5.
        /// </summary>
        public void showStar()
        {
            print("point: " + point);
            if (point == 0)
            {
                StartCoroutine(SetStar(0));
            }
            else
            if (point > 0 && point < 10)
            {
                StartCoroutine(SetStar(1));
            }
            else
            if (point >= 10 && point < 20)
            {
                StartCoroutine(SetStar(2));
            }
            else
            if (point >= 20 && point < 30)
            {
                StartCoroutine(SetStar(3));
            }
            else
            if (point >= 30 && point < 40)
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
            // Reloading the active scene restarts everything, including camera setup and asset
            // loading.
            UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }
        void QuitBtnEnter()
        {
            // Leaves through the manager's quitBtnEneter, reached by name.
            gameManager.SendMessage("quitBtnEneter");
        }

        /// <summary>
        /// Hides every child of score, then reveals the first level children one per second. score
        /// must have at least level children.
        /// </summary>
        IEnumerator SetStar(int level)
        {
            for(int i = 0; i < score.transform.childCount; i++)
            {
                score.transform.GetChild(i).gameObject.SetActive(false);
            }

            for(int i = 0; i < level; i++)
            {
                yield return new WaitForSeconds(1f);
                score.transform.GetChild(i).gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// For every child transform, inactive ones included, assigns the child to any public
        /// GameObject field whose name equals the child's name or that name plus "(Clone)"; later
        /// matches overwrite earlier ones. objSprite comes from SGGameManager26 and quitImg from
        /// GameControl, both read through gameManager.
        /// </summary>
        void SetValue()
        {
            Transform[] tcs = gameObject.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < tcs.Length; i++)
            {
                foreach (System.Reflection.FieldInfo field in this.GetType().GetFields())
                {
                    if (field.FieldType == tcs[i].gameObject.GetType())
                        if (tcs[i].name == field.Name || tcs[i].name == field.Name + "(Clone)")
                            field.SetValue(this, tcs[i].gameObject);
                }
            }
            objSprite = gameManager.GetComponent<SGGameManager26>().objSprite;
            objectImg.GetComponent<Image>().sprite = objSprite;
            objImg.GetComponent<Image>().sprite = objSprite;
            quitImg = gameManager.GetComponent<GameControl>().quitImg;
        }
    }
    /// <summary>
    /// Added to the manager object when the game starts. It copies same-named public fields from
    /// the SGGameManager component, attaches ScoreMananger to gameUI one frame later, and receives
    /// GreatEnding and GameOver by SendMessage. isGameOver, read through the static gameControl,
    /// stops spawning and removes clones.
    /// </summary>
    public class GameControl: MonoBehaviour
    {
        public static GameControl gameControl;
        Point center = new Point(0.5, 0.5);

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


        void Start()
        {
            gameControl = this;
            GetGameObjectFromManager();
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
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
        /// <summary>
        /// Sets isGameOver, which makes every Chongzi destroy itself on its next step. It also
        /// moves the model to a fixed spot and plays the "shengli" trigger and the ending clip.
        /// </summary>
        void GreatEnding()
        {
            print("GreatEnding!!!!!!!");
            isGameOver = true;
            model.transform.localPosition = new Vector3(0, -0.09f, 0.8f);
            model.GetComponent<Animator>().SetTrigger("shengli");
            gameAS.clip = audioDict["greatending"];
            gameAS.Play();
        }
        /// <summary>
        /// Also sets isGameOver, which covers scores under 20 where GreatEnding is never sent, and
        /// hides the quit dialog and the model.
        /// </summary>
        void GameOver()
        {
            isGameOver = true;
            print("GameOver!!!!!!!!");
            quitImg.SetActive(false);
            model.SetActive(false);
        }

        /// <summary>
        /// ScoreMananger's Awake reads gameManager, so that field is set before gameUI is
        /// activated.
        /// </summary>
        IEnumerator InitGameUI()
        {
            yield return null;

            scoreMananger = gameUI.AddComponent<ScoreMananger>();
            scoreMananger.gameManager = gameObject;
            gameUI.SetActive(true);

        }

        void AniamtorCheck()
        {
            gameAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
            if (tempAniStateInt != gameAniState.fullPathHash)
            {
                if (gameAniState.IsName("chenggong"))
                {
                }
                tempAniStateInt = gameAniState.fullPathHash;
            }
        }

        /// <summary>
        /// Usually returns a random value in [0, 1.5), but a stored value of 1.2 or more is
        /// followed by 4. When the stored value is 4, a fresh draw is made first and the same rule
        /// applies to it. Example: from 0, a draw of 1.3 is returned; the next call returns 4.
        /// </summary>
        public float GetInitTime()
        {
            if (rgTime == 4){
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
        /// <summary>
        /// Same field copy as SGGameManager26's method, but the source is any component whose type
        /// name contains SGGameManager. Such a component must be on this object.
        /// </summary>
        void GetGameObjectFromManager()
        {
            foreach (Component comp in GetComponents<Component>())
            {
                if (comp.GetType().Name.Contains("SGGameManager"))
                {
                    SGGameManager = comp;
                }
            }

            foreach (System.Reflection.FieldInfo field in SGGameManager.GetType().GetFields())
            {
                foreach (System.Reflection.FieldInfo field2 in this.GetType().GetFields())
                {
                    if (field.Name == field2.Name)
                    {
                        if (field.Name == "ResDownLoadPath" || field.Name == "ddGuideModelPath")
                        {
                            if (field.GetValue(SGGameManager).ToString() != string.Empty)
                                field2.SetValue(this, field.GetValue(SGGameManager));
                        }
                        else
                            field2.SetValue(this, field.GetValue(SGGameManager));
                    }
                }
            }
        }
    }

    /// <summary>
    /// TCP server for one client. Accept runs on a socket callback thread and only stores the
    /// client and raises a flag; Update on the main thread does the receiving, parsing and replies.
    /// Frames in both directions are a 4-byte length, a 4-byte type and the payload, where type 0
    /// carries image bytes and type 1 a text command.
    /// </summary>
    public class ServerForCamera : MonoBehaviour
    {
        /// <summary>
        /// Only key 0 is used. Accept adds it and every close path removes it.
        /// </summary>
        private Dictionary<int, Socket> clients = new Dictionary<int, Socket>();
        private Socket serverSocket;
        private Socket serverRevSocket;
        /// <summary>
        /// Size of the receive buffer. A frame may span many reads, and tryGetMsg reassembles them
        /// from que.
        /// </summary>
        public int maxSize = 1024;
        private byte[] result;
        private int nclientId;
        private bool needSend;
        public GameObject serverBroadcast;
        public GameObject targetPlane;

        public int myProt = 8885;
        public string host = "0.0.0.0";
        public GameObject GameManager;

        public float ctime;
        public float sendingInterval;
        public RawImage rimg;
        public bool needShowShutterBtn;
        public bool realTimeSending;

        public InputField inputSendingInterval;

        private Texture2D newTexture;
        public Texture2D texture;

        /// <summary>
        /// Bytes received but not yet parsed into frames.
        /// </summary>
        public List<byte> que = new List<byte>();

        private bool _init;
        public bool clientConnected;
        private bool firstClientConnected;
        private bool clientLost;
        private bool getTexture;

        private int checkingTime;
        /// <summary>
        /// Silence counter for image streaming. It is reset to -200 on each image and on
        /// disconnects, and the link closes once it passes 100. So 301 frames in a row without a
        /// message while getTexture is on count as lost, about 5 s at 60 fps.
        /// </summary>
        private int time1 = -200;

        void Awake()
        {
            // The broadcaster is a child object, so it announces whenever it is active.
            serverBroadcast = new GameObject("broadcast");
            serverBroadcast.transform.parent = gameObject.transform;
            serverBroadcast.AddComponent<SvrBroadcast>();
            // Found by name. Its main texture is what SendTargetImg sends.
            targetPlane = GameObject.Find("targetPlane");
        }

        void Start()
        {
            initServer();
        }

        /// <summary>
        /// Binds, listens with a backlog of 10 and starts one asynchronous accept. texture starts
        /// at 1x1 and is resized in place by LoadImage as images arrive.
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
            // Main-thread half of the accept. It replies ServerAccept and marks the client
            // connected.
            if (firstClientConnected)
            {
                firstClientConnected = false;
                sendAllClient(Encoding.Default.GetBytes("ServerAccept"), 1);
                clientConnected = true;
            }
            if (clientConnected)
            {
                // Drains the socket into que, then handles every complete frame and stops at the
                // first incomplete one.
                checkingTime ++;
                tryRecv();

                while (true)
                {
                    Msg msg = tryGetMsg();
                    if (msg == null)
                    {
                        // Counts silence only while images are expected and the link is not
                        // already marked lost.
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
                    if (msg.types == 0)
                    {
                        time1 = -200;
                        // LoadImage decodes PNG or JPG bytes and resizes texture to fit.
                        texture.LoadImage(msg.data);
                    }
                    else if (msg.types == 1)
                    {
                        string s = System.Text.Encoding.Default.GetString(msg.data);
                        print(Encoding.Default.GetString(msg.data));
                        switch (s)
                        {
                            // Handshake, handled only while the broadcaster is still active, so
                            // repeated ClientReady messages do nothing. It stops the broadcast,
                            // replies ServerReady, requests images and sets the shutter button.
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

                            // Sends the image shown on targetPlane, PNG-encoded with type 0.
                            case "GetTempletImg":
                                print("SendTargetImg!!!!");
                                SendTargetImg();
                                break;

                            // Same teardown as CloseSocket but without the shutdown call or
                            // clearing the queue; accepting then restarts.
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
            // EncodeToPNG needs a readable Texture2D.
            Texture2D texture1 = targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
            print(texture1.format);
            sendAllClient(texture1.EncodeToPNG(), 0);
        }

        public void GetTextureFromClient()
        {
            // Turns on the silence timeout in Update.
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
        /// Called once the color is found. It turns off the silence timeout and sends "scan over".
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
        /// Runs on a callback thread, and a disposed listener ends it quietly. The client is stored
        /// under key 0, and firstClientConnected is raised so that Update finishes the handshake on
        /// the main thread.
        /// </summary>
        private void Accept(System.IAsyncResult iar)
        {
            Socket oldserver = (Socket)iar.AsyncState;
            Socket client;
            try { client = oldserver.EndAccept(iar); } catch (System.ObjectDisposedException) { return; }
            if (client != null)
            {
                lock (clients)
                { clients.Add(0, client); }
                Debug.Log("a new client is come.");
                firstClientConnected = true;
                serverRevSocket = clients[0];
            }
        }

        public void ServerReAccept()
        {
            // Each asynchronous accept handles a single client, so this is called after every
            // disconnect.
            serverSocket.BeginAccept(Accept, serverSocket);
        }

        public void CheckClienStillOn(string str)
        {
            sendAllClient(Encoding.Default.GetBytes(str), 1);
        }

        /// <summary>
        /// Reads while the socket reports available bytes and appends them to que. On any error,
        /// the link is marked lost and closed, which also clears que and restarts accepting.
        /// </summary>
        private void tryRecv()
        {
            while (serverRevSocket.Available > 0)
            {

                try
                {
                    int len = serverRevSocket.Receive(result);
                    for (int i = 0; i < len; i++)
                    {
                        que.Add(result[i]);
                    }
                }
                catch (System.Exception e)
                {
                    clientLost = true;
                    time1 = -200;
                    CloseSocket();
                    Debug.LogException(e);
                    break;
                }

            }
        }

        /// <summary>
        /// Parses one frame from the front of que. Bytes 0–3 give the payload length and bytes 4–7
        /// the type, both in the machine's byte order. It returns null until more than 8 bytes and
        /// the whole payload are buffered. Example: length 1000 with 1010 bytes queued gives a
        /// 1000-byte message and leaves 2 bytes. Lengths below 0 or above 16 MiB close the link.
        /// </summary>
        public Msg tryGetMsg()
        {
            if (que.Count > 8)
            {
                byte[] lenBytes = que.GetRange(0, 4).ToArray();
                int packageLen = System.BitConverter.ToInt32(lenBytes, 0);

                byte[] lenBytesTwo = que.GetRange(4, 4).ToArray();
                int bytesType = System.BitConverter.ToInt32(lenBytesTwo, 0);
                if (packageLen < 0 || packageLen > 16 * 1024 * 1024)
                {
                    print("invalid package length:  " + packageLen);
                    CloseSocket();
                    return null;
                }
                if (que.Count >= 8 + packageLen)
                {
                    Msg msg = new Msg();
                    msg.len = packageLen;
                    msg.types = bytesType;
                    msg.data = que.GetRange(8, packageLen).ToArray();
                    que.RemoveRange(0, 8 + packageLen);
                    return msg;
                }
            }
            return null;
        }

        /// <summary>
        /// This variant encodes the string as ASCII; the other callers here pass bytes from
        /// Encoding.Default.
        /// </summary>
        public void sendAllClient(string msg, int bytesType)
        {
            // Iterates over a copy, because sendMsg can call CloseSocket, which removes the client
            // while the loop runs.
            foreach (var client in new Dictionary<int, Socket>(clients))
            {
                sendMsg(client.Key, System.Text.Encoding.ASCII.GetBytes(msg), bytesType);
            }
        }

        public void sendAllClient(byte[] msg, int bytesType)
        {
            foreach (var client in new Dictionary<int, Socket>(clients))
            {
                sendMsg(client.Key, msg, bytesType);
            }
        }

        /// <summary>
        /// Writes the framing that tryGetMsg reads, as three blocking sends: length, type, then
        /// payload. A failure closes the link only if the socket reports it is no longer connected.
        /// </summary>
        private void sendMsg(int cid, byte[] bs, int bytesType)
        {
            var myClientSocket = clients[cid];
            print("myClientSocket.Connected:  " + myClientSocket.Connected + " ,  Available: " + myClientSocket.Available);
            try
            {
                myClientSocket.Send(System.BitConverter.GetBytes(bs.Length));

                myClientSocket.Send(System.BitConverter.GetBytes(bytesType));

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

        public void removeClient(int cid)
        {
            lock (clients) { clients.Remove(cid); }
        }

        /// <summary>
        /// Shared teardown. It shuts down and closes the client socket, removes key 0, clears
        /// clientConnected, reactivates the broadcaster, starts a new accept and drops unread
        /// bytes. If no client was ever accepted, it returns at once.
        /// </summary>
        public void CloseSocket()
        {
            print("CloseSocket!!!");
            if (serverRevSocket == null) return;
            try
            {
                serverRevSocket.Shutdown(SocketShutdown.Both);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
            serverRevSocket.Close();
            clients.Remove(0);
            clientConnected = false;
            serverBroadcast.SetActive(true);
            ServerReAccept();
            if (que.Count != 0) que.Clear();
        }

        /// <summary>
        /// Pausing the app drops the link. On resume, a client accepted during the pause but not
        /// yet handled by Update is closed, and accepting restarts.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                CloseSocket();
            }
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

        /// <summary>
        /// Closes the listener and the client socket when this object is destroyed, for example on
        /// a scene change.
        /// </summary>
        void OnDestroy()
        {
            print("OnDestroy!!!!!!!!!!");
            if (serverSocket != null)
            {
                serverSocket.Close();
            }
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


    /// <summary>
    /// One parsed frame: payload length, type (0 for image, 1 for text command) and payload bytes.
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
    /// Announces this device on UDP port 9050 so a client can find the TCP server. Each enable
    /// builds the message, sends it once, and starts a thread that resends it every 2 s until
    /// StopBroadcast clears the flag.
    /// </summary>
    public class SvrBroadcast : MonoBehaviour
    {
        /// <summary>
        /// Static, so the socket and the message are shared by every instance; each OnEnable
        /// replaces them.
        /// </summary>
        private static Socket sock;
        private static IPEndPoint iep1;
        private static byte[] data;
        private Thread thread1;
        private Socket serverSocket;
        private bool startBroadcast;

        public string host = "0.0.0.0";

        void OnEnable()
        {
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            // The target is the stored BroadcastAddress preference, defaulting to 255.255.255.255.
            iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);

            string hostName = Dns.GetHostName();
            IPAddress[] ipInfo = Dns.GetHostAddresses(hostName);
            string need = string.Empty;
            for (int i = 0; i < ipInfo.Length; i++)
            {
                // Takes the first host address whose text is at most 15 characters, the longest a
                // dotted IPv4 address can be. If none qualifies, it returns without sending or
                // starting the thread.
                if (ipInfo[i].ToString().Length <= 15)
                {
                    print(ipInfo[i].ToString());
                    need = ipInfo[i].ToString();
                    break;
                }

            }
            if (need == string.Empty) return;
            string need2 = SystemInfo.deviceModel;
            // The message is the chosen address, the literal marker *DeviceName:* and the device
            // model, in the default encoding.
            data = Encoding.Default.GetBytes(need + "*DeviceName:*" + need2);

            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
            sock.SendTo(data, iep1);
            startBroadcast = true;


            thread1 = new Thread(BroadcastMessage);
            thread1.Start();
        }

        /// <summary>
        /// Runs on thread1. The loop checks startBroadcast only between sends, so a stop takes
        /// effect within one 2 s sleep.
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
        /// Reached by SendMessage from ServerForCamera on ClientReady. The server then deactivates
        /// this object, so OnDisable also runs.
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
        /// Aborts the sender thread and closes the socket, but only while the thread is still
        /// alive.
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
