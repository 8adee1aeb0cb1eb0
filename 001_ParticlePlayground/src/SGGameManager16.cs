/*
 * Runs a camera-driven mini game: loads the lesson's models, textures and sounds, watches mirrored
 * frames until a green patch shows inside a template mask, then runs a timed catching game. Frames
 * come from a webcam component or from a phone connected over TCP to ServerForCamera, which
 * SvrBroadcast advertises by UDP. Update idles until loadingOver and feeds frames to DetectColor.
 * jdtModel's 'over' state calls ColorFoundedFunc, and when the model's animator enters 'yidong'
 * AddComponentToModel attaches the play components. Those components reach shared state through
 * the static Instance and gameControl fields.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Text;
using LitJson;
using OpenCVForUnity;
using OpenCVForUnitySample;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using Object = UnityEngine.Object;
using Rect = OpenCVForUnity.Rect;

/// <summary>
/// Must share its GameObject with a component whose type is named GameObjMagSG, because Start
/// copies most public references from that component by reflection.
/// </summary>
public class SGGameManager16 : MonoBehaviour
{
    /// <summary>
    /// Set in Awake so ModelCtrl, FlyBirdCtrl, LoveCtrl and ScoreMananger can reach the manager
    /// without references; only the most recently woken instance is kept.
    /// </summary>
    public static SGGameManager16 Instance;
    public WebCamTextureToMatSample quadQTMat;
    /// <summary>
    /// Working copy of the current frame, filled each Update from the phone texture or the webcam
    /// mat and then mirrored in place; the first usable frame's size decides the textures built
    /// from it.
    /// </summary>
    public Mat rgbMat;

    public AudioSource effectAS1;
    public AudioSource effectAS2;
    public AudioSource effectAS3;
    public AudioSource effectAS4;
    public AudioSource bgmAS;
    public AudioSource gameAS;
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
    public  GameObject jdtModel;
    public  GameObject smkModel;
    public GameObject model;
    public GameObject flybird;
    public GameObject loveModel;
    public Material [] materialArray;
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
    /// Falling-item textures picked by FlyBirdCtrl: index 0 (kq_ax1) scores 1, index 2 (kq_fw1)
    /// scores 3 and index 1 (kq_hx1) takes 1 away, as LoveCtrl checks them by texture name.
    /// </summary>
    public Texture[] loveTexture=new Texture[3];
    /// <summary>
    /// Score pop-up textures shown on the model's sixth child: index 0 after a +1 catch, index 1
    /// after a +3 catch.
    /// </summary>
    public Texture[] numTexture = new Texture[2];

    public List<GameObject> Num_List = new List<GameObject>();
  
    /// <summary>
    /// Clips are keyed by their asset name, so lookups such as "try", "yidong" or "daojuchufa"
    /// depend on the loaded clip names, and adding a name twice throws.
    /// </summary>
    public Dictionary<string,AudioClip> audioDict;
    public Material faceMaterial;
    /// <summary>
    /// Sized to 10 in Start; the loaders fill only index 0, shown on targetPlane, and index 2, the
    /// source of the detection mask in SetTargetRect.
    /// </summary>
    public Texture2D[] targetImgTexture;
    public Texture2D[] huaTexture;
    private WWW resBundle;
    private Object resources;
    private Object modelPreb;
    /// <summary>
    /// Table of download URLs read as aBURLJd["GAMESG"][key]; when the reflected copy leaves it
    /// null, the bundle loader parses it from PlayerPrefs.
    /// </summary>
    public JsonData aBURLJd;
    private string ABJdOfStrStr = "ABJdOfStr";
    /// <summary>
    /// When set, bundle paths point at files under Application.dataPath instead of the URLs in
    /// aBURLJd.
    /// </summary>
    public bool abLocalDownload;
    /// <summary>
    /// Picks the loader: true reads from Resources, false from an asset bundle.
    /// </summary>
    public bool resourceDownload;
    /// <summary>
    /// Set to 16 in Start; it forms both the Resources folder SGGame/16 and the bundle key AB16.
    /// </summary>
    private int openedLessonNum;
    private int openedLevelNum;
    private string openedLessonNumStr = "OpenedLessonNum";
    private Component gameObjectManagerComp;

    private Texture2D texture;
    private Texture2D previewTexture;
    Color32[] colors;
    /// <summary>
    /// 160x90 single-channel mask from the template's alpha channel; ColorTrack and DetectColor
    /// both restrict themselves to it, so it must exist before the first detection, which the
    /// first-frame block in Update ensures.
    /// </summary>
    Mat targetMat;

    /// <summary>
    /// Set by ColorFoundedFunc; once true, Update skips detection for good.
    /// </summary>
    private bool foundedTagetColor;
    /// <summary>
    /// Set only at the end of a successful load; until then Update handles input and nothing else.
    /// </summary>
    private bool loadingOver;
    /// <summary>
    /// Makes the game-start block in Update run once.
    /// </summary>
    private bool setGameControl;
    /// <summary>
    /// Raised by modelAnimationContorl when the model's animator enters 'yidong'.
    /// </summary>
    private bool isModelShowOver;
    /// <summary>
    /// PlayerPrefs key that Start writes as "true" right before testing it, so in Start the webcam
    /// choice turns on whether any device is listed.
    /// </summary>
    private string MelriTraCameraCheckStr = "IsMelritraCameraFound";
    private string isGameBackToLevelStr = "IsGameBackToLevel";

    private CascadeClassifier cascade;
    private MatOfRect faces;
    private Rect[] faceRects;
    private float faceFoundTime;
    public Sprite objSprite;
    public Material hua1Material;
    public Material hua2Material;


    public ServerForCamera camServer;
    public GameObject serverForCameraObj;
    public GameObject broadCastObj;

    public bool openCamServer;
    /// <summary>
    /// Keeps the screen from sleeping during camera play and publishes the instance before any
    /// Start runs.
    /// </summary>
    void Awake()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Instance = this;
    }

    void Start()
    {
        PlayerPrefs.SetString(MelriTraCameraCheckStr, "true");
        materialArray = new Material[4];
        targetImgTexture=new Texture2D[10];
        huaTexture=new Texture2D[4];
        audioDict =new Dictionary<string, AudioClip>();
       
        openedLessonNum = 16;
          
        // Must run before the lines below: it copies modelCamera, Quad, targetPlane and the other
        // references by reflection and starts the loading coroutines.
        GetGameObjectFromManager();

        gameAS = modelCamera.GetComponent<AudioSource>();

        rgbMat = new Mat();
        // With no webcam listed, frames are expected from a phone over TCP; otherwise a
        // webcam-to-Mat component is added to Quad and its rgbaMat is read each frame.
        if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(MelriTraCameraCheckStr) != "true")
        {
            initServerCamera();
            print("camera not found !!!");
        }
        else
        {
            quadQTMat = Quad.AddComponent<WebCamTextureToMatSample>();
            print("camera found !!!");
        }
        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(1f, 1f);
    }

    // Update is called once per frame
    private void Update()
    {
        // Escape and confirm keys work even while loading is still in progress.
        InputDetect();
        if (!loadingOver)
        {
            return;
        }

        // Runs once, after loading and after the model's animator first enters 'yidong': plays the
        // "try" clip, loops the music and hands control to the play components.
        if (!setGameControl && isModelShowOver)
        {
            setGameControl = true;
            gameAS.clip = audioDict["try"];
            gameAS.Play();
            bgmAS.loop = true;
            bgmAS.Play();
            AddComponentToModel();
        }

        //camera frame 
        if (quadQTMat != null && quadQTMat.rgbaMat != null || camServer!=null && camServer.texture != null)
        {

            // A connected phone takes priority over the webcam: its texture is decoded into a
            // temporary 8-bit four-channel Mat, copied into rgbMat, and the temporary is released
            // every frame.
            if (camServer != null && camServer.clientConnected)
            {
                Mat tempMat = new Mat(camServer.texture.height, camServer.texture.width, CvType.CV_8UC4);
                Utils.texture2DToMat(camServer.texture, tempMat);
                tempMat.copyTo(rgbMat);
                tempMat.release();
                // First phone frame after the lost-camera screen: hide the notice, set the
                // camera's orthographic size, and if Quad has no texture yet show the phone
                // texture there, with both planes mirrored by a negative horizontal texture scale.
                if (cameraLostImg.activeSelf)
                {
                    cameraLostImg.SetActive(false);
                    mainCamera.GetComponent<Camera>().orthographicSize = 180;
                    if (Quad.GetComponent<MeshRenderer>().material.mainTexture == null)
                    {
                        Quad.GetComponent<MeshRenderer>().material.mainTexture = camServer.texture;

                        targetPlane.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1f, 1f);
                        Quad.GetComponent<MeshRenderer>().material.mainTextureScale = new Vector2(-1f, 1f);
                    }
                }
            }
            else if (WebCamTexture.devices.Length != 0 && PlayerPrefs.GetString(MelriTraCameraCheckStr) == "true")
            {
                quadQTMat.rgbaMat.copyTo(rgbMat);
            }
            else
            {
                // Neither source is usable, for example a server with no phone connected: the
                // lost-camera screen appears and the frame is skipped.
                if (!cameraLostImg.activeSelf)
                {
                    cameraLostImg.SetActive(true);
                }
                return;
            }

            // Flip code 1 mirrors left to right, in place.
            Core.flip(rgbMat, rgbMat, 1);

            // First usable frame: textures are allocated at its size and the mask is built. Frames
            // narrower than 160 pixels, such as the server's 1x1 placeholder before any phone
            // image, are skipped so nothing gets sized from them.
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

            if (!foundedTagetColor)
            {
                // Near-4:3 frames (ratio 1.3 to 1.4) have their middle 16:9 band cut out before
                // shrinking to 160x90, the same crop SetTargetRect applies to the mask, so frame
                // and mask line up. Example: 640x480 gives ratio 1.333, top = (480 - 0.5625*640)/2
                // = 60, rect (0, 60, 640, 360). Any other ratio is resized straight to 160x90.
                float flg = (float)rgbMat.width() / (float)rgbMat.height();
                Mat tempMat;
                if (flg <= 1.4 && flg >= 1.3)
                {
                    int top = (int)(rgbMat.height() - 0.5625f * rgbMat.width()) / 2;
                    Rect rect = new Rect(0, top, rgbMat.width(), (int)(0.5625f * rgbMat.width()));
                    tempMat = new Mat(rgbMat, rect);
                    Imgproc.resize(tempMat, tempMat, new Size(160, 90));

                }
                else
                {
                    tempMat = new Mat();
                    Imgproc.resize(rgbMat, tempMat, new Size(160, 90));
                }

                // Debounce: a hit adds the frame time until the total passes 0.2 s, a miss takes
                // away twice the frame time and stops at 0. At 60 fps about 13 hits in a row set
                // 'found' and start jdtModel's sound; from the top, about 7 misses in a row clear
                // them.
                if (DetectColor(tempMat,"green"))
                {
                    if (foundedTime <= 0.2f)
                    {
                        foundedTime += Time.deltaTime;
                    }
                    print("found!!!!!!"+ foundedTime);
                    if (foundedTime > 0.2f)
                    {
                        jdtModel.GetComponent<Animator>().SetBool("found",true);
                        if (!jdtModel.GetComponent<AudioSource>().isPlaying)
                        {
                            jdtModel.GetComponent<AudioSource>().Play();
                        }
                    }
                }
                else
                {

                    foundedTime -= Time.deltaTime*2;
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

               
                // Watches jdtModel's animator; reaching its 'over' state calls ColorFoundedFunc,
                // which ends detection.
                jdtModelAnimationContorl();
            }

        }
        // Also runs when no frame source is ready, so the show animation can still be tracked, but
        // not on frames cut short by the early returns above.
        modelAnimationContorl();
    }

    
    /// <summary>
    /// Shows the phone-connection notice on the lost-camera screen, reusing a child named
    /// noticeText_tongping or building a Text with the font of the first Text under cameraLostImg,
    /// inactive ones included. It then creates the ServerForCamera object, whose Awake starts the
    /// broadcaster and whose Start opens the TCP listener.
    /// </summary>
    void initServerCamera()
    {
        if (cameraLostImg.transform.Find("noticeText_tongping")!=null)
        {
            cameraLostImg.transform.Find("noticeText_tongping").gameObject.SetActive(true);
        }
        else
        {
            GameObject _textTemp = new GameObject("noticeText");
            Text _notceText = _textTemp.AddComponent<Text>();
            _notceText.font= cameraLostImg.GetComponentsInChildren<Text>(true)[0].font;
            _notceText.fontSize = 15;
            _notceText.text = "当前游戏支持手机摄像头连接，您可以将电视停留在此界面，然后使用手机版《爱手工》开启同步功能连接到电视。";
            _notceText.transform.parent = cameraLostImg.transform;
            _textTemp.GetComponent<RectTransform>().anchoredPosition3D=new Vector3(-60f,-140f,0f);
            _textTemp.GetComponent<RectTransform>().sizeDelta = new Vector2(317f, 75f);
            _textTemp.transform.localScale=new Vector3(1, 1, 1);
        }
        serverForCameraObj = new GameObject("ServerForCamera");
        camServer = serverForCameraObj.AddComponent<ServerForCamera>();
    }

    /// <summary>
    /// Escape is checked in order: ignored while loading or while winImg shows, quits from the
    /// lost-camera screen, closes an open quit dialog, otherwise opens it and focuses the cancel
    /// button so a confirm key acts on it.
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

        // Confirm keys (the code cast from 10, A and L) press whatever the EventSystem has
        // selected; that object must carry a Button.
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
    /// Builds targetMat from targetImgTexture[2]: channel 3 of the RGBA Mat is the alpha, and
    /// THRESH_BINARY_INV at 8 turns alpha 8 or below into 255 and the rest into 0. The mask then
    /// gets the same optional 16:9 crop as frames and is resized to 160x90.
    /// </summary>
    public void SetTargetRect()
    {
        Mat imgMat = new Mat(targetImgTexture[2].height, targetImgTexture[2].width, CvType.CV_8UC4);
       
        Utils.texture2DToMat(targetImgTexture[2], imgMat);
        List<Mat> imgList=new List<Mat>();
        Core.split(imgMat, imgList);
        targetMat = imgList[3];
        Imgproc.threshold(targetMat,targetMat, 8, 255, Imgproc.THRESH_BINARY_INV);
        float flg1 = (float)targetMat.width() / (float)targetMat.height();
        Mat tempMat;
        if (flg1 <= 1.4 && flg1 >= 1.3)
        {
            int top = (int)(targetMat.height() - 0.5625f * targetMat.width()) / 2;
            Rect rect = new Rect(0, top, targetMat.width(), (int)(0.5625f * targetMat.width()));
            print(top + "  , " + 1.7777778f + "  ,  " + targetMat.width() + " , " + targetMat.height() + "  ,  " + rect);
            
            tempMat = new Mat(targetMat,rect);
        }
        else
        {
            tempMat = targetMat;
        }
        targetMat = tempMat;
        Imgproc.resize(targetMat, targetMat, new Size(160, 90));
    }

    /// <summary>
    /// ColorTrack returns 0 where the colour is found and 255 elsewhere, and masking again zeroes
    /// everything outside the template. RETR_CCOMP lists outer borders and their holes,
    /// RETR_EXTERNAL only outer ones, so this passes when the masked area is one region with at
    /// least one hole, such as a green patch lying fully inside it. No colour, or colour splitting
    /// the region in two, fails.
    /// </summary>
    public bool DetectColor(Mat srcMat, string trackColor)
    {
        bool isOp = false;
        Mat newMat = ColorTrack(srcMat, trackColor);
        Mat temp1 = new Mat();
        newMat.copyTo(temp1, targetMat);
        
        // A second copy is kept because findContours may modify its input, and both calls have to
        // see the same image.
        Mat tempMat = new Mat();
        temp1.copyTo(tempMat);

        //findContours
        List<MatOfPoint> contours = new List<MatOfPoint>();
        Mat hierarchy = new Mat();
        Imgproc.findContours(temp1, contours, hierarchy, Imgproc.RETR_CCOMP, Imgproc.CHAIN_APPROX_SIMPLE);
        List<MatOfPoint> contours2 = new List<MatOfPoint>();
        Mat hierarchy2 = new Mat();
        Imgproc.findContours(tempMat, contours2, hierarchy2, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);
        if (contours.Count > 1&& contours2.Count == 1)
        {
            isOp = true;
        }
        return isOp;

    }

    /// <summary>
    /// Resizes to setResize, converts with COLOR_BGR2HSV and keeps pixels within [minScalar,
    /// maxScalar]. The binary result is cleaned by a 7x7 close that fills small gaps, a 6x6 erode
    /// that removes specks, a 14x14 dilate that grows what is left, and a final close. Unlike the
    /// string overload it neither applies targetMat nor inverts its output.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, Size setResize, Scalar minScalar, Scalar maxScalar)
    {
        Mat resizeMat = new Mat();
        Mat HSVMat = new Mat();
        Mat dstMat = new Mat();
        Mat dstMat_gaussian = new Mat();

        Imgproc.resize(srcMat, resizeMat, setResize);
        Imgproc.cvtColor(resizeMat, HSVMat, Imgproc.COLOR_BGR2HSV);
        Core.inRange(HSVMat, minScalar, maxScalar, dstMat);

        #region 内核
        Mat element = new Mat();
        Mat element15 = new Mat();
        Mat element3 = new Mat();
        element = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        element15 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        element3 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(6, 6));
        #endregion
        #region 闭运算 腐蚀 膨胀
        Imgproc.morphologyEx(dstMat, dstMat, Imgproc.MORPH_CLOSE, element);
        Imgproc.erode(dstMat, dstMat, element3, new Point(-1, -1), 1);
        Imgproc.dilate(dstMat, dstMat, element15);
        Imgproc.morphologyEx(dstMat, dstMat, Imgproc.MORPH_CLOSE, element);
        #endregion

        return dstMat;
    }

    /// <summary>
    /// Masks srcMat with targetMat, so the input must be 160x90 like the mask. It keeps the HSV
    /// range chosen by trackColor, with unknown names getting the blue range, and runs the same
    /// close, erode, dilate, close chain with a 7x7 erode. Blue, yellow and the default convert
    /// from RGB, the other names from BGR.
    /// </summary>
    public Mat ColorTrack(Mat srcMat, string trackColor)
    {
        Mat _tempMat = new Mat();
        srcMat.copyTo(_tempMat, targetMat);
        Mat tempMat = _tempMat;
        Mat HSVMat = new Mat();
        Mat dstMat = new Mat();
        if (trackColor == "blue")
        {
            Imgproc.cvtColor(tempMat, HSVMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(HSVMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), dstMat);
        }
        else if (trackColor == "orange")
        {
            Imgproc.cvtColor(tempMat, HSVMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(HSVMat, new Scalar(49, 115, 164), new Scalar(117, 255, 255), dstMat);
        }
        else if (trackColor == "yellow")
        {
            Imgproc.cvtColor(tempMat, HSVMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(HSVMat, new Scalar(20, 55.78f, 239), new Scalar(60, 171.89f, 255), dstMat);
        }
        else if (trackColor == "red")
        {
            Imgproc.cvtColor(tempMat, HSVMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(HSVMat, new Scalar(115, 98, 0), new Scalar(141, 255, 255), dstMat);
        }
        else if (trackColor == "green")
        {
            Imgproc.cvtColor(tempMat, HSVMat, Imgproc.COLOR_BGR2HSV);
            Core.inRange(HSVMat, new Scalar(35.35f, 95.62f, 103.59f), new Scalar(56.62f, 255, 255), dstMat);
        }
        else
        {
            Imgproc.cvtColor(tempMat, HSVMat, Imgproc.COLOR_RGB2HSV);
            Core.inRange(HSVMat, new Scalar(100, 72, 165), new Scalar(122, 255, 255), dstMat);
        }
        
        #region 内核
        Mat element = new Mat();
        Mat element15 = new Mat();
        Mat element3 = new Mat();
        element = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        element15 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(14, 14));
        element3 = Imgproc.getStructuringElement(Imgproc.MORPH_RECT, new Size(7, 7));
        #endregion
        #region 闭运算 腐蚀 膨胀
        Imgproc.morphologyEx(dstMat, dstMat, Imgproc.MORPH_CLOSE, element);
        Imgproc.erode(dstMat, dstMat, element3, new Point(-1, -1), 1);
        Imgproc.dilate(dstMat, dstMat, element15);
        Imgproc.morphologyEx(dstMat, dstMat, Imgproc.MORPH_CLOSE, element);
        // Threshold 0 with THRESH_BINARY_INV turns every 0 into 255 and every nonzero into 0, so
        // matching pixels end up 0.
        Imgproc.threshold(dstMat, dstMat, 0, 255, Imgproc.THRESH_BINARY_INV);
        #endregion

        return dstMat;
    }

    /// <summary>
    /// Finds outer contours on a copy of src, because findContours can alter its input, appends
    /// them to the caller's list and returns the index and area of the largest by contourArea; ties
    /// keep the first. With no contours both outputs are 0, so only maxArea or the list length
    /// tells "index 0" apart from "none".
    /// </summary>
    public void FindMaxContours(Mat src, List<MatOfPoint> contours, out int maxIndex, out double maxArea)
    {
        double contoursArea = 0;
        double resultArea = 0;

        Mat hierarchy = new Mat();
        Mat newMat = new Mat();
        src.copyTo(newMat);
        int result = 0;
        Imgproc.findContours(newMat, contours, hierarchy, Imgproc.RETR_EXTERNAL, Imgproc.CHAIN_APPROX_SIMPLE);

        if (contours.Count > 0)
        {
            float[] radius = new float[1];
            Point center = new Point();
            List<MatOfPoint2f> squares = new List<MatOfPoint2f>();
            for (int i = 0; i < contours.Count; i++)
            {
                MatOfPoint2f square = new MatOfPoint2f(contours[i].toArray());
                squares.Add(square);
                contoursArea = Imgproc.contourArea(contours[i]);
                if (contoursArea > resultArea)
                {
                    resultArea = contoursArea;
                    result = i;

                }
            }
        }
        maxArea = resultArea;
        maxIndex = result;
    }

    public void PlayModelAnimation()
    {

    }

    /// <summary>
    /// Ends the scan: tells a connected phone "scan over", stops detection, hides targetPlane and
    /// schedules effects relative to this call. effect1 turns on at 0 s, effect2 on at 2 s and off
    /// at 9.5 s, effect4 on at 3 s and off at 9 s; modelCamera appears at 0 s and the model at 1 s.
    /// Update starts the game once the model's animator enters 'yidong'.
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
    /// Each call is its own coroutine, so several can be pending for one object and whichever fires
    /// last sets its final state.
    /// </summary>
    IEnumerator WaitForSetActive(GameObject go, bool act, float second)
    {
        yield return new WaitForSeconds(second);
        go.SetActive(act);
    }


    /// <summary>
    /// Starts at 1 so the first state read normally counts as a change.
    /// </summary>
    int modelAniStateIndex = 1;
    int jdtAniStateIndex = 1;
    AnimatorStateInfo modelAniState;
    AnimatorStateInfo jdtAniState;
    /// <summary>
    /// Seconds of near-continuous green detection, kept between 0 and just over 0.2 by Update.
    /// </summary>
    float foundedTime;
    /// <summary>
    /// Acts only when the layer-0 state hash differs from the last one seen, and raises
    /// isModelShowOver on entering 'yidong'. The flag is never cleared, and setGameControl keeps
    /// the start block in Update to a single run.
    /// </summary>
    public void modelAnimationContorl(){
        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        if (modelAniStateIndex == modelAniState.fullPathHash)
        {
            return;
        }
        if (modelAniState.IsName("yidong"))
        {
            isModelShowOver=true;
        }
        modelAniStateIndex = modelAniState.fullPathHash;

    }

    /// <summary>
    /// Same change test as modelAnimationContorl, so ColorFoundedFunc is called once per entry into
    /// 'over', and detection stops after the first.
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
    /// With justPlay true the named clip restarts even over one that is playing; with false it
    /// plays only when gameAS is idle, so held movement keys do not keep cutting the sound off. The
    /// name must be a key of audioDict.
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
    /// Called once by whichever loader runs, including after a bundle load error, so the quit
    /// dialog's buttons work even then.
    /// </summary>
    public void SetBtnFunc()
    {
        quitBtn.GetComponent<Button>().onClick.AddListener(quitBtnEneter);

        cancelBtn.GetComponent<Button>().onClick.AddListener(cancelBtnEneter);

    }

    /// <summary>
    /// Quitting always goes through UnloadResources, which ends by loading the level scene.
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
    /// Unload(false) frees the bundle's file data but keeps objects already made from it; clearing
    /// the resources reference lets UnloadUnusedAssets release loaded assets. PlayerPrefs records
    /// the return flag before the level scene loads.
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
    /// Copies each public field of the GameObjMagSG component into this class's public field of the
    /// same name; SetValue throws if the types do not fit. ResDownLoadPath and ddGuideModelPath are
    /// copied only when their text is not empty. The last matching component wins. The model loader
    /// is started before the UI loader, and the bundle variant fills aBURLJd before its first
    /// yield, which the UI loader reads a frame later.
    /// </summary>
    private void GetGameObjectFromManager()
    {
        foreach (Component comp in GetComponents<Component>())
        {
            if (comp.GetType().Name == "GameObjMagSG")
            {
                gameObjectManagerComp = comp;
            }
        }

        //将ObjectGameManager脚本内的对象获取到，一个个对应赋值
        foreach (FieldInfo field1 in gameObjectManagerComp.GetType().GetFields())
        {
            foreach (FieldInfo field2 in this.GetType().GetFields())
            {
                if (field1.Name == field2.Name)
                {
                    if (field1.Name == "ResDownLoadPath" || field1.Name == "ddGuideModelPath")
                    {
                        if (field1.GetValue(gameObjectManagerComp).ToString() != string.Empty)
                        {
                            field2.SetValue(this, field1.GetValue(gameObjectManagerComp));
                        }
                    }
                    else
                    {
                        field2.SetValue(this, field1.GetValue(gameObjectManagerComp));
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

        StartCoroutine(LoadingGameUIPrefab());
    }

    /// <summary>
    /// Instantiates the game UI from a bundle or from Resources, keeps it inactive, and places it
    /// beside quitImg under the same parent at the origin with unit scale; GameControl activates it
    /// later. The opening yield lets the model loader set things up first.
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
            // The second argument is a cache version, so a copy already cached as version 1 is
            // reused rather than downloaded again.
            WWW gameuiBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
            
            yield return gameuiBundle;
            // On a download error it waits for the model bundle request to finish and then leaves
            // through quitBtnEneter.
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
            gameUI.SetActive(false);
            yield return null;
            modelPreb = null;
            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0, 0, 0);
            gameUI.transform.localScale = new Vector3(1f, 1f, 1f);

            // Unload(false) frees the bundle while the instantiated UI stays alive.
            gameuiBundle.assetBundle.Unload(false);

        }
        else
        {
            this.modelPreb = Resources.Load("SGGame/GameUI/gameUI", typeof(GameObject));
            gameUI = Instantiate(this.modelPreb) as GameObject;
            gameUI.SetActive(false);
            
            yield return null;
            this.modelPreb = null;
            gameUI.transform.parent = quitImg.transform.parent;
            gameUI.transform.localPosition = new Vector3(0, 0, 0);
            gameUI.transform.localScale = new Vector3(1f, 1f, 1f);
        }

    }

    /// <summary>
    /// Loads everything from Resources under SGGame/16: the player model (kq_1107), background,
    /// falling-item prefab (kq_x3) and bird (kq_x1), then textures and clips, yielding a frame
    /// between loads. Instances are parented to modelCamera so they move and render with it.
    /// </summary>
    IEnumerator LoadingModelFromResource()
    {

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/kq_1107", typeof(GameObject));
        model = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;
        model.transform.parent = modelCamera.transform;
        model.transform.localPosition = new Vector3(0, -0.075f, 0.8f);
        model.transform.localEulerAngles = new Vector3(0, -180, 0);
        model.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/BackGround", typeof(GameObject));
        Background = Instantiate(modelPreb) as GameObject;
        Background.SetActive(false);
        yield return null;
        modelPreb = null;

        Background.transform.parent = modelCamera.transform;
        Background.transform.localPosition = new Vector3(0, -0.2f, 18f);
        Background.transform.localEulerAngles = new Vector3(90, 180, 0);
        Background.transform.localScale = new Vector3(1.6f, 1f, 0.9f);
        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/kq_x3", typeof(GameObject));
        loveModel = Instantiate(modelPreb) as GameObject;
        yield return null;
        modelPreb = null;
        loveModel.transform.parent = modelCamera.transform;


        modelPreb = Resources.Load("SGGame/" + openedLessonNum + "/Model/kq_x1", typeof(GameObject));
        flybird = Instantiate(modelPreb) as GameObject;
        flybird.SetActive(false);
        yield return null;
        modelPreb = null;
        flybird.transform.parent = modelCamera.transform;
        flybird.transform.localPosition = new Vector3(-0.25f, 0.09f, 0.8f);
        flybird.transform.localEulerAngles = new Vector3(0, 180, 0);
        flybird.transform.localScale = new Vector3(1, 1, 1);

        modelAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/t1", typeof(Texture2D));
        yield return null;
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
        targetImgTexture[2] = resources as Texture2D;
        resources = null;
        yield return null;

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/kq_ax1", typeof(Texture2D));
        yield return null;
        loveTexture[0] = resources as Texture2D;
        resources = null;
        yield return null;

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/kq_hx1", typeof(Texture2D));
        yield return null;
        loveTexture[1] = resources as Texture2D;
        resources = null;
        yield return null;

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/kq_fw1", typeof(Texture2D));
        yield return null;
        loveTexture[2] = resources as Texture2D;
        resources = null;
        yield return null;

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/shoub_+1", typeof(Texture2D));
        yield return null;
        numTexture[0] = resources as Texture2D;
        resources = null;
        yield return null;

        resources = Resources.Load("SGGame/" + openedLessonNum + "/Image/shoub_+3", typeof(Texture2D));
        yield return null;
        numTexture[1] = resources as Texture2D;
        resources = null;
        yield return null;




        resources = Resources.Load("SGGame/" + openedLessonNum + "/Audio/zhichulai", typeof(AudioClip));
        yield return null;
    	AudioClip audio1 = resources as AudioClip;
        resources = null;
        yield return null;
        // Keys come from clip.name, not from the load path, so later lookups depend on the asset's
        // own name.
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


        // Default clips: bgm for the music source and zhichulai for the game source, which Update
        // later swaps for "try".
        bgmAS.clip = audioDict[audio6.name];
        gameAS.clip = audioDict[audio1.name];
        SetBtnFunc();


        // Set last, after clips and buttons are ready, because it opens the gate in Update.
        loadingOver = true;
        targetPlane.GetComponent<MeshRenderer>().material.mainTexture = targetImgTexture[0];
        loadingImg.SetActive(false);

    }
    /// <summary>
    /// Same steps as LoadingModelFromResource but from a bundle fetched at cache version 1: the URL
    /// is aBURLJd["GAMESG"]["AB16"], or a local file when abLocalDownload is set. Prefabs load with
    /// LoadAssetAsync, the other assets with LoadAsset.
    /// </summary>
    IEnumerator LoadingModelFromAssetBundle()
    {
        if (aBURLJd == null)
        {
            // PlayerPrefs holds the URL table as JSON under ABJdOfStr; parsing happens before the
            // first yield, so LoadingGameUIPrefab, started right after this coroutine, can already
            // read it.
            aBURLJd = JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));
        }
        print("openedLessonNum:  " + openedLessonNum);

        string ResDownLoadPath = aBURLJd["GAMESG"]["AB"+openedLessonNum].ToString();
        if (abLocalDownload)
        {
            ResDownLoadPath = "file://" + Application.dataPath + "/ABs/AndroidBundle/sggame" + openedLessonNum + "ab";
        }
        resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
        yield return resBundle;

        // On error the buttons are wired and the loading screen hidden so the player can quit, but
        // loadingOver stays false and Update keeps handling input only.
        if (resBundle.error != null)
        {
            Debug.Log("ab 加载 出错  !!!!!   " + resBundle.error);
            SetBtnFunc();
            loadingImg.SetActive(false);
            yield break;
        }

        if (resBundle.isDone)
        {
            AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync("kq_1107", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            model = Instantiate(modelPreb) as GameObject;
            yield return null;
            modelPreb = null;
            model.transform.parent = modelCamera.transform;
            model.transform.localPosition = new Vector3(0, -0.075f, 0.8f);
            model.transform.localEulerAngles = new Vector3(0, -180, 0);
            model.transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("BackGround", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            Background = Instantiate(modelPreb) as GameObject;
            Background.SetActive(false);
            yield return null;
            modelPreb = null;

            Background.transform.parent = modelCamera.transform;
            Background.transform.localPosition = new Vector3(0, -0.2f, 18f);
            Background.transform.localEulerAngles = new Vector3(90, 180, 0);
            Background.transform.localScale = new Vector3(1.6f, 1f, 0.9f);
            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("kq_x3", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            loveModel = Instantiate(modelPreb) as GameObject;
            // Kept inactive; FlyBirdCtrl makes active copies of it.
            loveModel.SetActive(false);
            yield return null;
            modelPreb = null;

            modelPrebReq = resBundle.assetBundle.LoadAssetAsync("kq_x1", typeof(GameObject));
            yield return modelPrebReq;
            modelPreb = modelPrebReq.asset;
            flybird = Instantiate(modelPreb) as GameObject;
            flybird.SetActive(false);
            yield return null;
            modelPreb = null;
            flybird.transform.parent = modelCamera.transform;
            flybird.transform.localPosition = new Vector3(-0.25f, 0.09f, 0.8f);
            flybird.transform.localEulerAngles = new Vector3(0, 180, 0);
            flybird.transform.localScale = new Vector3(1, 1, 1);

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

            resources = resBundle.assetBundle.LoadAsset("kq_ax1", typeof(Texture2D));
            yield return null;
            loveTexture[0] = resources as Texture2D;
            resources = null;
            yield return null;

            resources = resBundle.assetBundle.LoadAsset("kq_hx1", typeof(Texture2D));
            yield return null;
            loveTexture[1] = resources as Texture2D;
            resources = null;
            yield return null;

            resources = resBundle.assetBundle.LoadAsset("kq_fw1", typeof(Texture2D));
            yield return null;
            loveTexture[2] = resources as Texture2D;
            resources = null;
            yield return null;

            resources = resBundle.assetBundle.LoadAsset("shoub_+1", typeof(Texture2D));
            yield return null;
            numTexture[0] = resources as Texture2D;
            resources = null;
            yield return null;

            resources = resBundle.assetBundle.LoadAsset("shoub_+3", typeof(Texture2D));
            yield return null;
            numTexture[1] = resources as Texture2D;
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
            print("audio1: "+audio1);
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
            // Unloaded with false once everything is extracted, so instances and extracted assets
            // stay usable.
            resBundle.assetBundle.Unload(false);

            print("AB loadingOver");
        }
    }

    /// <summary>
    /// Starts play: ModelCtrl takes arrow keys, FlyBirdCtrl starts dropping items, and GameControl
    /// on this object publishes GameControl.gameControl and sets up the score UI. The model is
    /// reset to unit scale and moved to y = -0.15, the line LoveCtrl's catch band sits just above.
    /// </summary>
    public void AddComponentToModel()
    {
        
        model.AddComponent<ModelCtrl>();
        flybird.AddComponent<FlyBirdCtrl>();
        this.gameObject.AddComponent<GameControl>();
        flybird.SetActive(true);
        Background.SetActive(true);
        model.transform.localScale = new Vector3(1, 1, 1);
        model.transform.localPosition = new Vector3(0, -0.15f, 0.8f);
    }

    /// <summary>
    /// Moves the player model in fixed steps of 0.01/3 (about 0.0033) in its own space while an
    /// arrow key is held, stopping once local x passes -0.25 or 0.25. The model is turned 180
    /// degrees about y, so its right is the parent's left and Left Arrow lowers localPosition.x;
    /// from the centre about 75 steps reach a limit.
    /// </summary>
    public class ModelCtrl:MonoBehaviour
    {
        void FixedUpdate()
        {
            
            // Input stops once GameControl marks the game over; GameControl.gameControl must
            // already be set when this runs.
            if (GameControl.gameControl.isGameOver)
            {
                return;
            }
            if (Input.GetKey(KeyCode.LeftArrow))
            {
                if (transform.localPosition.x > -0.25f)
                {
                    transform.Translate(Vector3.right * 0.01f/3);
                    gameObject.GetComponent<Animator>().SetTrigger("left");
                    // Passing false means the movement clip is not restarted while it is still
                    // playing.
                    SGGameManager16.Instance.GameAudioPlay("yidong",false);
                }
              
            }
            if (Input.GetKey(KeyCode.RightArrow))
            {
                
                if (transform.localPosition.x < 0.25f)
                {
                    transform.Translate(Vector3.left * 0.01f/3);
                    gameObject.GetComponent<Animator>().SetTrigger("left");
                    SGGameManager16.Instance.GameAudioPlay("yidong", false);
                }
            }

        }
    }

    /// <summary>
    /// Moves the bird along its own x at 0.2 units per second, reversing and mirroring its x scale
    /// when it leaves [-0.25, 0.25]. Every 2 seconds it drops an active copy of loveModel at its
    /// own position with a LoveCtrl and one of three textures.
    /// </summary>
    public class FlyBirdCtrl : MonoBehaviour
    {
        private float speed=1;
        private float timer=0;
        void FixedUpdate()
        {
            if (GameControl.gameControl.isGameOver)
            {
                // At game over the bird removes itself before moving again.
                Destroy(gameObject);
                return;
            }
            transform.Translate(Time.deltaTime/5*speed, 0f, 0f);
            if (transform.localPosition.x < -0.25f || transform.localPosition.x >0.25f)
            {
                speed *=-1;
                transform.localScale=new Vector3(speed,1,1);
            }
            timer += Time.deltaTime;
            if (timer > 2f)
            {
                GameObject tempLove = Instantiate(SGGameManager16.Instance.loveModel);
                tempLove.SetActive(true);
                // Parented to the bird's parent, modelCamera, so the item's local position
                // compares directly with the model's in LoveCtrl.
                tempLove.transform.SetParent(transform.parent);
                tempLove.transform.localPosition = transform.localPosition;
                tempLove.transform.localEulerAngles = new Vector3(0f, 180f, 1f);
                tempLove.transform.localScale = new Vector3(1, 1, 1);
                // Range(0, 10) on ints gives 0 to 9: 0-1 picks index 1 (20%), 2-7 index 0 (60%),
                // 8-9 index 2 (20%). So about 60% of items give +1, 20% give +3 and 20% take 1
                // away.
                int randNum1 = UnityEngine.Random.Range(0, 10);
                if (randNum1 <= 1 && randNum1 >= 0)
                {
                   randNum1 = 1;
                }
                else if (randNum1 > 1 && randNum1 <=7)
                {
                    randNum1 = 0;
                }
                else
                {
                    randNum1 = 2;
                }
                tempLove.GetComponentInChildren<Renderer>().material.mainTexture = SGGameManager16.Instance.loveTexture[randNum1];
                tempLove.AddComponent<LoveCtrl>();
                timer = 0f;
            }
           
        }
    }

    /// <summary>
    /// Falls 0.1 units per second in local y and is removed below y = -0.3. It counts as caught
    /// while y lies in (-0.15, -0.075) and x is within 0.05 of the model's x; the texture name then
    /// picks +1, +3 or -1 with its animation and sound, and the item is destroyed whatever its
    /// texture.
    /// </summary>
    public class LoveCtrl : MonoBehaviour
    {
        void FixedUpdate()
        {
            if (GameControl.gameControl.isGameOver)
            {
                Destroy(gameObject);
                return;
            }
            transform.Translate(0f, Time.deltaTime / -10, 0f);
            if (transform.localPosition.y < (-0.3f))
            {
                 Destroy(gameObject);
            }

            // Example: with the model at x = 0.1, an item at x = 0.13, y = -0.1 is caught, while
            // one at x = 0.16 keeps falling until it passes -0.3.
            if (transform.localPosition.y < -0.075f)
            {
                if (transform.localPosition.y > -0.15f)
                {
                    if (transform.localPosition.x<SGGameManager16.Instance.model.transform.localPosition.x+0.05f)
                    {
                        if (transform.localPosition.x>SGGameManager16.Instance.model.transform.localPosition.x-0.05f)
                        {
                            print(gameObject.GetComponentInChildren<Renderer>().material.mainTexture.name);
                            // Names must match the asset names loaded into loveTexture; an item
                            // with any other name is destroyed without scoring.
                            if (gameObject.GetComponentInChildren<Renderer>().material.mainTexture.name == "kq_ax1")
                            {
                                SGGameManager16.ScoreMananger.Instance.addPoint();
                                SGGameManager16.Instance.model.GetComponent<Animator>().SetTrigger("eatrad");
                                // The model's child at index 5 shows the +1 or +3 texture, so the
                                // model needs at least six children.
                                SGGameManager16.Instance.model.transform.GetChild(5).GetComponent<Renderer>().material.mainTexture = SGGameManager16.Instance.numTexture[0];
                                SGGameManager16.Instance.GameAudioPlay("daojuchufa",true);
                            }
                            if (gameObject.GetComponentInChildren<Renderer>().material.mainTexture.name == "kq_fw1")
                            {
                                SGGameManager16.ScoreMananger.Instance.addPoint();
                                SGGameManager16.ScoreMananger.Instance.addPoint();
                                SGGameManager16.ScoreMananger.Instance.addPoint();
                                SGGameManager16.Instance.model.GetComponent<Animator>().SetTrigger("eatrad");
                                SGGameManager16.Instance.model.transform.GetChild(5).GetComponent<Renderer>().material.mainTexture = SGGameManager16.Instance.numTexture[1];
                                SGGameManager16.Instance.GameAudioPlay("daojuchufa",true);
                            }
                            if (gameObject.GetComponentInChildren<Renderer>().material.mainTexture.name == "kq_hx1")
                            {
                                SGGameManager16.Instance.GameAudioPlay("shibai",true);
                                // subPoint does nothing at 0, so the score never drops below zero.
                                SGGameManager16.ScoreMananger.Instance.subPoint();
                                SGGameManager16.Instance.model.GetComponent<Animator>().SetTrigger("eatblack");
                            }
                            Destroy(gameObject);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Runs on the game UI. GameControl adds it while the UI is inactive, so Awake and OnEnable
    /// wait until GameControl has set gameManager and activated the UI, an order SetValue depends
    /// on.
    /// </summary>
    public class ScoreMananger : MonoBehaviour
    {
        public static ScoreMananger Instance;
        public GameObject quitImg;
        public GameObject timeSlider;
        public GameObject rightTopImg;
        public GameObject winImg;
        public GameObject pointText;
        public GameObject win_quite;
        public GameObject win_again;
        public GameObject score;
        public GameObject gameManager;
        public GameObject objectImg;
        public GameObject objImg;
        public GameObject scoreText;

        public Sprite objSprite;
        public bool isGameStart;
        public int point = 0;
        private bool greatEnding;
        /// <summary>
        /// Binds UI references by child name, wires the win screen's quit and again buttons, and
        /// lets the countdown run.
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
        /// Every activation resets both score texts to 0 and restarts the 60-second countdown.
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
            
            timeSlider.GetComponent<Slider>().minValue = 0f;
            timeSlider.GetComponent<Slider>().maxValue = 60f;
            timeSlider.GetComponent<Slider>().value = 60f;
            winImg.SetActive(false);
            StartCoroutine(CountDownTime());
        }

        /// <summary>
        /// Takes 0.1 from the slider every 0.1 s while isGameStart holds, so a full run is about
        /// 600 ticks, at least 60 s; Slider clamps value at its minimum 0, which ends the loop.
        /// More than 10 points then sends GreatEnding and waits 5 s before GameOver; 10 or fewer go
        /// straight to GameOver.
        /// </summary>
        IEnumerator CountDownTime()
        {
            while (timeSlider.GetComponent<Slider>().value > 0f)
            {
                yield return new WaitForSeconds(0.1f);
                if (isGameStart)
                {
                    timeSlider.GetComponent<Slider>().value -= 0.1f;
                }
            }
            yield return null;
            if (point > 10)
            {
                greatEnding = true;
            }
            if (greatEnding)
            {
                // SendMessage calls the named method on every component of gameManager, which
                // reaches GameControl's private GreatEnding.
                gameManager.SendMessage("GreatEnding");
                yield return new WaitForSeconds(5f);
            }
            GameOver();
        }

        /// <summary>
        /// Tells GameControl to stop play, shows the win panel with its stars and selects the again
        /// button so a confirm key can replay.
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

        public void subPoint() {
            if (point > 0)
            {
                point--;
            pointText.GetComponent<Text>().text = point .ToString();
            scoreText.GetComponent<Text>().text= point.ToString();
            }
        }

        /// <summary>
        /// Stars from points: 0 gives 0, 1-6 gives 1, 7-9 gives 2, 10-12 gives 3, 13-15 gives 4, 16
        /// or more gives 5. Example: 11 points gives 3 stars and, being over 10, also the great
        /// ending.
        /// </summary>
        public void showStar()
        {
            print("point: "+point);
            if (point == 0)
            {
                StartCoroutine(SetStar(0));
            }
            else if (point > 0 && point < 7)
            {
                StartCoroutine(SetStar(1));
            }
            else if (point >= 7 && point < 10)
            {
                StartCoroutine(SetStar(2));
            }
            else if (point >= 10 && point < 13)
            {
                StartCoroutine(SetStar(3));
            }
            else if (point >= 13 && point < 16)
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
            // Reloading the active scene restarts everything, loading included.
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
            
        }

        void QuitBtnEnter()
        {
            // Handled by SGGameManager16.quitBtnEneter, which unloads and returns to the level
            // scene.
            gameManager.SendMessage("quitBtnEneter");
        }

        /// <summary>
        /// Hides every child of score, then reveals the first level children one per second; score
        /// needs at least level children.
        /// </summary>
        IEnumerator SetStar(int level)
        {
            for (int i = 0; i < score.transform.childCount; i++)
            {
                score.transform.GetChild(i).gameObject.SetActive(false);
            }
            for (int i = 0; i < level; i++)
            {
                yield return new WaitForSeconds(1f);
                score.transform.GetChild(i).gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// For each transform under the UI, inactive ones included, every public GameObject field
        /// whose name equals the object's name, or that name plus "(Clone)", receives the object,
        /// with later matches overwriting earlier ones. Then objSprite from the manager goes to
        /// both image fields, and quitImg comes from GameControl, so gameManager must already hold
        /// both components.
        /// </summary>
        private void SetValue()
        {

            Transform[] trans = this.gameObject.GetComponentsInChildren<Transform>(true); ;
            for (int count = 0; count < trans.Length; count++)
            {
                foreach (FieldInfo field1 in this.GetType().GetFields())
                {

                    
                    if (field1.FieldType == trans[count].gameObject.GetType())
                    {

                        if (trans[count].name == field1.Name || trans[count].name == field1.Name + "(Clone)")
                        {
                            field1.SetValue(this, trans[count].gameObject);
                        }
                    }
                }
            }
            objSprite = gameManager.GetComponent<SGGameManager16>().objSprite;
            objectImg.GetComponent<Image>().sprite = objSprite;
            objImg.GetComponent<Image>().sprite = objSprite;
            quitImg = gameManager.GetComponent<GameControl>().quitImg;
        }

    }

    /// <summary>
    /// Added to the manager's object when play starts. Start publishes the static gameControl used
    /// by the other play components, copies same-named public fields (model, gameUI, quitImg,
    /// audioDict, gameAS and others) from the SGGameManager component, and a frame later attaches
    /// ScoreMananger to the UI. isGameOver, set through messages from ScoreMananger, stops input
    /// and clears the bird and falling items.
    /// </summary>
    public class GameControl : MonoBehaviour
    {
        public static GameControl gameControl;
        public Mat rgbaMat;
        CascadeClassifier cascade;
        MatOfRect faces;
        Rect[] faceRects;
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
        private Vector3 modelPos;
        private AnimatorStateInfo gameAniState;
        private int tempAniStateInt;
        private float rgTime;
        private Component SGGameManager;
        private bool inited;
        private bool isModelMoving;
        public bool isGameOver;
        private int tempDirect;
        private Point center = new Point(0.5, 0.5);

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
        /// Reached through SendMessage: centres the model, fires its 'shengli' trigger and plays
        /// the greatending clip.
        /// </summary>
        private void GreatEnding()
        {
            print("GreatEnding!!!!!!!");
            isGameOver = true;
            model.transform.localPosition = new Vector3(0f, -0.09f, 0.8f);
            model.GetComponent<Animator>().SetTrigger("shengli");
            gameAS.clip = audioDict["greatending"];
            gameAS.Play();
        }
        /// <summary>
        /// Reached through SendMessage after any great ending; the bird and items remove themselves
        /// on their next FixedUpdate.
        /// </summary>
        private void GameOver()
        {
            isGameOver = true;
            print("GameOver!!!!!!!!");
            quitImg.SetActive(false);
            model.SetActive(false);
        }
        /// <summary>
        /// gameManager is set before SetActive(true) because the UI's Awake, which runs on
        /// activation, reads it.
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
            if (tempAniStateInt == gameAniState.fullPathHash)
            {
                return;
            }

            tempAniStateInt = gameAniState.fullPathHash;
        }

        /// <summary>
        /// If the previous value was 4, a draw is taken first. Then a current value of 1.2 or more
        /// returns 4, and anything lower returns a fresh draw in [0, 1.5). Example: after 1.3 the
        /// next call returns 4; the call after draws, say, 0.5 and returns another draw, but had it
        /// drawn 1.4 it would return 4 again.
        /// </summary>
        public float GetInitTime()
        {
            if (rgTime == 4)
            {
                rgTime = UnityEngine.Random.Range(0,1.5f);
            }

            if (rgTime >= 1.2f)
            {
                rgTime = 4;
            }
            else
            {
                rgTime = UnityEngine.Random.Range(0f, 1.5f);
            }
            print("rgTime:  "+rgTime);
            return rgTime;
        }

        /// <summary>
        /// Matches any component whose type name contains SGGameManager, keeping the last match,
        /// and copies fields by the same rules as the manager's own method.
        /// </summary>
        private void GetGameObjectFromManager()
        {
            foreach (Component comp in GetComponents<Component>())
            {
                if (comp.GetType().Name.Contains("SGGameManager"))
                {

                    this.SGGameManager = comp;
                }
            }

            //将ObjectGameManager脚本内的对象获取到，一个个对应赋值
            foreach (FieldInfo field1 in SGGameManager.GetType().GetFields())
            {
                foreach (FieldInfo field2 in this.GetType().GetFields())
                {
                    if (field1.Name == field2.Name)
                    {
                        if (field1.Name == "ResDownLoadPath" || field1.Name == "ddGuideModelPath")
                        {
                            if (field1.GetValue(SGGameManager).ToString() != string.Empty)
                            {
                                field2.SetValue(this, field1.GetValue(SGGameManager));
                            }
                        }
                        else
                        {
                            field2.SetValue(this, field1.GetValue(SGGameManager));
                        }
                    }
                }
            }
        }


    }

    /// <summary>
    /// TCP server for one phone on port 8885 of every local IPv4 address. Messages both ways are a
    /// 4-byte length, a 4-byte type and the payload, the integers in BitConverter's machine byte
    /// order; type 0 carries an encoded image, type 1 a text command. The accept callback runs off
    /// the main thread and only stores the socket and a flag, leaving all receiving and replying to
    /// Update.
    /// </summary>
    public class ServerForCamera : MonoBehaviour
    {
        #region 服务端

        #region 定义变量

        /// <summary>
        /// Only key 0 is ever used; Add throws if a second client were accepted before the first is
        /// removed, so accepting is re-armed only after removal.
        /// </summary>
        private Dictionary<int, Socket> clients = new Dictionary<int, Socket>();
        public int maxSize = 1024;
        public int myProt = 8885;
        public string host = "0.0.0.0";
        private Socket serverSocket;
        private Socket serverRevSocket;
        /// <summary>
        /// Receive buffer of maxSize bytes, created in initServer.
        /// </summary>
        private byte[] result;
        private int nclientId = 0;
        /// <summary>
        /// Received bytes not yet parsed into whole messages.
        /// </summary>
        public List<byte> que = new List<byte>();
        private bool needSend = false;
        #endregion

        #region 变量定义

        public GameObject serverBroadcast;
        public GameObject targetPlane;
        public GameObject GameManager;
        public float ctime = 0;
        public float sendingInterval;
        public RawImage rimg;
        public bool needShowShutterBtn;
        public bool realTimeSending;
        public InputField inputSendingInterval;

        #endregion

        #region 类初始化

        private Texture2D newTexture;
        /// <summary>
        /// Latest phone image; starts 1x1 and LoadImage resizes it, while the manager ignores
        /// frames narrower than 160.
        /// </summary>
        public Texture2D texture;
        private bool _init = false;
        public bool clientConnected = false;
        /// <summary>
        /// Written by Accept on a worker thread and consumed by Update on the main thread.
        /// </summary>
        private bool firstClientConnected = false;
        private bool clientLost = false;
        private bool getTexture = false;
        private int checkingTime = 0;
        /// <summary>
        /// Creates the broadcaster child, which starts sending as soon as it is enabled, and finds
        /// targetPlane by name for SendTargetImg.
        /// </summary>
        void Awake()
        {
            serverBroadcast = new GameObject("broadcast");
            serverBroadcast.transform.parent = gameObject.transform;
            serverBroadcast.AddComponent<SvrBroadcast>();
            targetPlane = GameObject.Find("targetPlane");
        }
        void Start()
        {

            initServer();
        }
        #endregion

        #endregion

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

            // A newly accepted client is greeted with ServerAccept before any receiving starts.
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
                // Parses every complete message already buffered; when none is left the watchdog
                // counts one idle frame.
                while (true)
                {
                    Msg m = tryGetMsg();
                    if (m == null)
                    {
                        // Watchdog: time1 returns to -200 on every image, so 301 frames in a row
                        // with no message, while images are expected, mark the client lost and
                        // close the socket. At 60 fps that is about 5 seconds.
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
                    // LoadImage replaces the texture's pixels and size with the decoded image.
                    if (m.types == 0)
                    {
                        time1 = -200;
                        texture.LoadImage(m.data);
                    }
                    else if (m.types == 1)
                    {
                        string str = System.Text.Encoding.Default.GetString(m.data);
                        print(System.Text.Encoding.Default.GetString(m.data));
                        switch (str)
                        {
                            // Handled only while still broadcasting, so a repeated ClientReady is
                            // ignored: stops the broadcast, confirms, asks for images and tells
                            // the phone whether to show its shutter button.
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
                            // The phone quit on purpose: slot 0 is freed, broadcasting resumes and
                            // a new connection is awaited.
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
        }
        /// <summary>
        /// Sends targetPlane's current texture as a PNG image message; EncodeToPNG needs a readable
        /// Texture2D.
        /// </summary>
        public void SendTargetImg()
        {
            Texture2D tex = targetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
            print(tex.format);
            sendAllClient(tex.EncodeToPNG(), 0);
        }

        /// <summary>
        /// Sets getTexture, which turns on the watchdog in Update, and asks the phone for images.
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
        /// Sent when the colour is found; clearing getTexture also stops the watchdog.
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
        /// Runs on a thread-pool thread. EndAccept on a closed listener throws
        /// ObjectDisposedException, which is caught and ends the callback. Only one accept is
        /// pending at a time; CloseSocket, clientClosed or the resume handler starts the next.
        /// </summary>
        private void Accept(IAsyncResult iar)
        {
            Socket s = (Socket)iar.AsyncState;
            Socket c;
            try { c = s.EndAccept(iar); } catch (ObjectDisposedException) { return; }
            if (c != null)
            {
                lock (clients)
                {
                    clients.Add(0, c);
                }

                Debug.Log("a new client is come.");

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
        /// Reads everything already available, at most maxSize bytes per Receive, into que;
        /// Available above 0 means Receive returns without waiting. Any error marks the client lost
        /// and closes the connection.
        /// </summary>
        private void tryRecv()
        {
            while (serverRevSocket.Available > 0)
            {
                try
                {

                    int rl = serverRevSocket.Receive(result);
                    for (int i = 0; i < rl; i++)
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

        /// <summary>
        /// Needs more than 8 buffered bytes to read the header; a length outside 0 to 16 MiB closes
        /// the connection, which also empties que. Example: a header of length 5 and type 1 plus
        /// five bytes needs 13 buffered bytes, which are removed and the five returned as data. A
        /// bare 8-byte header with no payload waits until another byte arrives.
        /// </summary>
        public Msg tryGetMsg()
        {
            if (que.Count > 8)
            {
                byte[] lenBS = que.GetRange(0, 4).ToArray();

                int len = BitConverter.ToInt32(lenBS, 0);
                if (len < 0 || len > 16 * 1024 * 1024)
                {
                    CloseSocket();
                    return null;
                }
                byte[] typeBS = que.GetRange(4, 4).ToArray();
                int bytesType = BitConverter.ToInt32(typeBS, 0);
                if (que.Count >= 8 + len)
                {
                    Msg m = new Msg();
                    m.len = len;
                    m.types = bytesType;
                    m.data = que.GetRange(8, len).ToArray();
                    que.RemoveRange(0, 8 + len);

                    return m;
                }
            }
            return null;
        }

        /// <summary>
        /// Both overloads loop over a copy of clients because sendMsg may call CloseSocket, which
        /// removes the entry during the loop.
        /// </summary>
        public void sendAllClient(string msg, int bytesType)
        {
            foreach (KeyValuePair<int, Socket> kvp in new Dictionary<int, Socket>(clients))
                sendMsg(kvp.Key, System.Text.Encoding.ASCII.GetBytes(msg), bytesType);
        }
        public void sendAllClient(byte[] msg, int bytesType)
        {
            foreach (KeyValuePair<int, Socket> kvp in new Dictionary<int, Socket>(clients))
                sendMsg(kvp.Key, msg, bytesType);
        }
        /// <summary>
        /// Watchdog counter used by Update; -200 is its reset value.
        /// </summary>
        int time1 = -200;
        /// <summary>
        /// Writes the length, type and payload in three Send calls; after a failure the connection
        /// is closed only if the socket reports it is no longer connected.
        /// </summary>
        private void sendMsg(int cid, byte[] bs, int bytesType)
        {
            Socket s = clients[cid];
            print("myClientSocket.Connected:  " + s.Connected + " ,  Available: " + s.Available);
            try
            {
                s.Send(System.BitConverter.GetBytes(bs.Length));
                s.Send(System.BitConverter.GetBytes(bytesType));
                s.Send(bs);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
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
            { clients.Remove(cid); }
        }


        /// <summary>
        /// Returns to waiting: shuts down and closes the client socket, frees slot 0, re-enables
        /// the broadcaster, re-arms accept and drops any partial message so it cannot mix with the
        /// next client's bytes. It returns early when no client has ever been accepted.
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
            catch (Exception e)
            {
                Debug.LogException(e);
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
        /// Pausing drops the client. On resume, a client accepted during the pause but not yet
        /// greeted is closed and accepting starts again.
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus == true)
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
        /// Closing the listener ends any pending accept; Shutdown errors on the client socket are
        /// ignored before it is closed.
        /// </summary>
        void OnDestroy()
        {
            print("OnDestroy!!!!!!!!!!");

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


    /// <summary>
    /// One parsed message: payload length, type and payload bytes.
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
    /// Announces this device by UDP on port 9050 so a phone can find it. The target comes from
    /// PlayerPrefs BroadcastAddress, defaulting to the limited broadcast address; the payload is
    /// the first non-loopback IPv4 address, a separator and SystemInfo.deviceModel. Each enable
    /// makes a fresh socket and background thread that resends every 2 seconds.
    /// </summary>
    public class SvrBroadcast : MonoBehaviour
    {
        /// <summary>
        /// Static, so the background thread and the main thread share the same socket, endpoint and
        /// payload.
        /// </summary>
        static Socket sock;
        static IPEndPoint iep1;
        static byte[] data;
        Thread thread1;
        private Socket serverSocket;
        private bool startBroadcast;
        public string host = "0.0.0.0";
        void OnEnable()
        {
            sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            iep1 = new IPEndPoint(IPAddress.Parse(PlayerPrefs.GetString("BroadcastAddress", IPAddress.Broadcast.ToString())), 9050);
            string hostName = Dns.GetHostName();
            IPAddress[] ips = Dns.GetHostAddresses(hostName);
            string hostIp = string.Empty;
            for (int i = 0; i < ips.Length; i++)
            {
                if (ips[i].AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ips[i]))
                {
                    print(ips[i].ToString());
                    hostIp = ips[i].ToString();
                    break;
                }
            }
            // Without a usable IPv4 address nothing is sent and no thread starts.
            if (hostIp == string.Empty)
            {
                return;
            }
            string deviceName = SystemInfo.deviceModel;
            data = System.Text.Encoding.Default.GetBytes(hostIp + "*DeviceName:*" + deviceName);

            sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);

            sock.SendTo(data, iep1);

            startBroadcast = true;
            thread1 = new Thread(new ThreadStart(BroadcastMessage));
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
        /// Reached by SendMessage from ServerForCamera; the loop ends at its next check, and the
        /// socket is closed here.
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
        /// Aborts the thread if it is still running, for example while it sleeps between sends, and
        /// closes the socket.
        /// </summary>
        void OnDisable()
        {
            if (thread1 != null)
            {
                if (thread1.IsAlive)
                {
                    thread1.Abort();
                    sock.Close();
                    print("OnDisable!!!!!!");
                }
            }
        }

    }
}
