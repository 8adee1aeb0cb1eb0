/*
 * Runs a webcam scan screen in Unity. OnEnable starts a WebCamTexture, and WebCamUpdateDetect
 * waits up to 500 frames for a first frame; if none arrives, NotFoundCamera falls back to the
 * mesh's static texture. TempletTextureChanged turns the transparent pixels of the targetPlane
 * template into sample points, cached per template and scaled to the camera size fixed by
 * SetPlaneScale. CheckPaper tests eight bright probes for the sheet and counts template points in
 * the lesson colour through CheckRightPixelCount; its timers advance by Time.deltaTime per call.
 * When enough points match for long enough, CaputrueTarget counts down and sends a 640x360 render
 * of screenShotCam to gameManager as GetTexture. FloodFillArea with the static ColorTest is a
 * separate scanline fill between two textures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ZXing;

/// <summary>
/// Needs a MeshRenderer on the same GameObject; its material's mainTexture is the image being
/// sampled, either the webcam feed or, in fallback, whatever texture the material already holds.
/// </summary>
public class newRecTest : MonoBehaviour

{
    /// <summary>
    ///     获得gameObject管理器组件
    /// </summary>
    private Component gameObjectManagerComp;

    /// <summary>
    /// Static fallback image read instead of goTex whenever useClientTexture is true; null if the
    /// material's texture is not a Texture2D.
    /// </summary>
    private Texture2D goTex2D;

    /// <summary>
    /// Live camera texture, assigned in WebCamUpdateDetect only when the mesh shows the webcam
    /// rather than the pixSetTex overlay.
    /// </summary>
    private WebCamTexture goTex;

    /// <summary>
    /// Overlay the size of rt, created on the first Update; CheckPaper and SetPixelPlane paint
    /// probe and sample points red into it.
    /// </summary>
    private Texture2D pixSetTex;

    /// <summary>
    /// Buffer that Update fills from rt every sixth frame.
    /// </summary>
    private Texture2D pixSetTex2;

    private EventSystem es;

    /// <summary>
    /// Grid coordinate for FloodFillArea's queue; both parts are short, so the int constructor
    /// truncates values outside -32768..32767 instead of failing.
    /// </summary>
    public struct Point
    {
        public short x;
        public short y;

        public Point(short aX, short aY)
        {
            x = aX;
            y = aY;
        }

        public Point(int aX, int aY)
            : this((short) aX, (short) aY)
        {
        }
    }

    private List<GameObject> findIconList = new List<GameObject>();

    private WebCamTexture webcamTexture;
    public RenderTexture cameraRt;
    public GameObject pixelSetPlane;
    public GameObject pixelSetPlane2;
    public GameObject canvas;
    public GameObject checkPlane;
    public GameObject adjustText1;
    public GameObject adjustText2;
    public GameObject gameManager;
    public GameObject screenShotCam;
    public GameObject camerLostImg;
    public GameObject shotPlane;
    public GameObject targetPlane;
    public GameObject focusUI;
    public GameObject countdownText;
    public AudioSource captrueAudioSource;
    public AudioClip[] countDownClip;
    public AudioClip focusClip;
    public AudioClip screenShotClip;
    public Shader UlitNorShader;

    private int posX, posY;
    /// <summary>
    /// Shared scratch values: Update and CheckRightPixelCount overwrite posColor, posColorHSV, H, S
    /// and V per pixel, so they hold only the last pixel examined.
    /// </summary>
    private Color posColor, tempColor;
    private ColorHSV posColorHSV;
    private float H, S, V;

    /// <summary>
    /// Probe positions as fractions of the texture: wRatio gives outer columns at 0.3 and 0.7 of
    /// the width and 1.9×wRatio inner ones at 0.57 and 0.43; hRatio sets the rows and is
    /// overwritten with 0.87 by CheckPaper's 16:9 branch.
    /// </summary>
    private float wRatio = 0.3f, hRatio = 0.8f;
    private int wS = 30, hS = 25;
    private bool stopScan;

    private float scaleRatio;

    /// <summary>
    /// Either Auto or Manual, copied from the ScanMode pref in OnEnable and forced to Manual in
    /// fallback mode.
    /// </summary>
    private string scanMode;

    private float recognizability;
    /// <summary>
    /// Start writes 1 to the pref and reads it straight back, so this is 1 and colorArray[0], red,
    /// picks the colour tests.
    /// </summary>
    private int openedLessonNum;
    private int openedLevelNum;

    string openedLessonNumStr = "OpenedLessonNum";
    string openedLevelNumStr = "OpenedLevelNum";
    string scanModeStr = "ScanMode";
    string cameraFoundStr = "CameraFound";
    public Text t1;

    private float pointDis;

    private int pixelCount;
    private int rightPixelCount;

    /// <summary>
    /// Template points matching the lesson colour in the latest CheckPaper call;
    /// tempRightCenterPixelCount keeps the previous call's value to spot sudden jumps.
    /// </summary>
    private int rightCenterPixelCount;

    private int tempRightCenterPixelCount;

    /// <summary>
    /// Grace timer set to 1 whenever the sheet is seen and drained while it is not; the lost-sheet
    /// reset runs only once it goes negative, so a single missed frame does not cancel a countdown.
    /// </summary>
    private float tempTime;
    /// <summary>
    /// Same kind of grace for the colour match; the countdown advances only while the previous
    /// qualifying call left it positive.
    /// </summary>
    private float tempTimeOfcenter;
    /// <summary>
    /// lockTime grows every CheckPaper call and is zeroed once the sheet is lost; scanTime is only
    /// ever set, to 0 or 1.8, and gates the phase in which a sheet already showing colour is
    /// rejected.
    /// </summary>
    private float lockTime;
    private float scanTime;
    private float unlockTime;
    private bool firstLock;
    private bool secLock;
    private bool foudTarget;
    private bool foudPaper;
    private bool exmpleAniEnd;
    private bool isManualCapt;
    private bool isPlaneScaleSeted;

    /// <summary>
    /// Countdown clock that CaputrueTarget advances at half speed; capture fires once it exceeds 3.
    /// </summary>
    private float timeCountToCapture;

    private float goTexWidth, goTexHeight;

    /// <summary>
    /// Digit shown on the previous CaputrueTarget call; a change plays that digit's clip once.
    /// </summary>
    private int tempCountTime;

    private string colorState;

    /// <summary>
    /// Lesson colour indexed by openedLessonNum - 1, so lessons run 1 to 10; any other value throws
    /// IndexOutOfRangeException in the colour checks.
    /// </summary>
    private string[] colorArray = { "red", "green", "blue", "green", "red", "green", "green", "green", "green", "green" };

    /// <summary>
    /// Switches: setCenterPixPlane shows pixSetTex on the mesh and paints template points into it;
    /// setOutPixPlane paints the eight probe points once.
    /// </summary>
    private bool setCenterPixPlane;
    private bool setOutPixPlane;
    /// <summary>
    /// One cached point list per template index 0–3, filled once by CheckTempletPoint;
    /// checkPointList refers to the one in use.
    /// </summary>
    List<List<Vector2>> checkPointLisList;
    List<Vector2> checkPointList;

    private int screenPartition = 25;

    // 客户端传来的texture，相当于摄像头的当前帧
    private Texture2D clientTexture;

    /// <summary>
    /// Set by NotFoundCamera; makes sampling read goTex2D, blocks SetScanMode and keeps OnEnable
    /// from calling NotFoundCamera again when no device exists.
    /// </summary>
    private bool useClientTexture;

    
    /// <summary>
    /// Render target shared by screenShotCam and Update's readback; it also sizes pixSetTex and
    /// pixSetTex2, so it must be assigned before the first Update.
    /// </summary>
    public RenderTexture rt;

    /// <summary>
    /// Copies each public field of the ScanPlaneObjManager component into this object's public
    /// field of the same name, so those references exist before Start and OnEnable. Without that
    /// component the null manager makes it throw, and a same-named field of another type makes
    /// SetValue throw. Then creates the four empty template caches.
    /// </summary>
    private void Awake()
    {
        //1.获取gameObejct管理器组件
        GetGameObjectFromManager();
        checkPointList = new List< Vector2>();
        checkPointLisList = new List<List<Vector2>>
        {
            new List<Vector2>(),
            new List<Vector2>(),
            new List<Vector2>(),
            new List<Vector2>()
        };
    }


    // Use this for initialization
    private void Start()
    {
        PlayerPrefs.SetInt(openedLessonNumStr, 1);
        openedLessonNum = PlayerPrefs.GetInt(openedLessonNumStr);

        
        openedLevelNum = PlayerPrefs.GetInt(openedLevelNumStr);

        Application.logMessageReceived += Application_logMessageReceived;
    }

    private Texture2D tempTexture;
    private string str;

    /// <summary>
    /// Prepends each non-warning message to str, newest first, separated by CRLF; errors,
    /// exceptions and asserts are kept along with plain logs.
    /// </summary>
    private void Application_logMessageReceived(string condition, string stackTrace, LogType type)
    {
        if (type != LogType.Warning)
            str = condition + "\r\n" + str;
    }

    public void OnGUI()
    {
    }

    private void OnEnable()
    {
        // Requires a GameObject named EventSystem in the scene; NotFoundCamera uses es to focus
        // the fallback panel's button.
        es = GameObject.Find("EventSystem").GetComponent<EventSystem>();
        // Reset on every enable; only WebCamUpdateDetect sets it to true, after a real frame
        // arrives.
        PlayerPrefs.SetString(cameraFoundStr, "false");
        isManualCapt = false;

        // 雷达版进来时要检查scanmode,其他时刻检查cameraFound
        if (PlayerPrefs.GetString(scanModeStr) == "Auto")
        {
            scanMode = "Auto";
        }
        else if (PlayerPrefs.GetString(scanModeStr) == "Manual")
        {
            scanMode = "Manual";
        }

        // Clears every timer and lock flag, so a re-enabled scanner starts detection and countdown
        // from scratch.
        scanTime = 0f;
        tempTime = 0f;
        lockTime = 0f;
        unlockTime = 0f;
        firstLock = false;
        secLock = false;
        foudTarget = false;
        timeCountToCapture = 0;
        tempTimeOfcenter = 0f;

        focusUI.SetActive(true);

        if (WebCamTexture.devices.Length != 0)
        {
            // An earlier camera is stopped and destroyed before a new one is made, so re-enabling
            // does not leave two instances running.
            if (webcamTexture != null)
            {
                webcamTexture.Stop();
                Destroy(webcamTexture);
            }
            // 1280x960 is only a request; SetPlaneScale later reads the size actually delivered.
            webcamTexture = new WebCamTexture(1280, 960);//屏幕的尺寸  1280, 960
            // screenShotCam renders into rt, which Update reads back; CaptureCamera later replaces
            // this target with null.
            screenShotCam.GetComponent<Camera>().targetTexture = rt;

            webcamTexture.Play();
            // WebCamUpdateDetect decides later, from delivered frames, whether this device works
            // or the fallback is needed.
            StartCoroutine(WebCamUpdateDetect(webcamTexture));
            screenShotCam.GetComponent<Camera>().Render();
        }
        else if (!useClientTexture)
        {
            NotFoundCamera();
        }
    }

    //摄像头没有找到时
    private void NotFoundCamera()
    {
        // Runs first, so goTexWidth and goTexHeight describe the fallback image that goTex2D will
        // hold.
        SetPlaneScale();
        camerLostImg.SetActive(true);
        print(camerLostImg.GetComponentsInChildren<Button>().Length);
        // Focuses the first Button under camerLostImg, so that panel needs at least one button.
        es.SetSelectedGameObject(camerLostImg.GetComponentsInChildren<Button>()[0].gameObject);
        scanMode = "Manual";
        useClientTexture = true;
        GetComponent<MeshRenderer>().material.shader = UlitNorShader;
        gameObject.transform.localEulerAngles =
            new Vector3(90f, -180f, transform.localRotation.z);
        goTex2D = gameObject.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
        StartCoroutine(WaitForSecToCheck());
    }


    private void Update()
    {
        // Runs once: pixSetTex is null only until this block creates it from rt's size.
        if (pixSetTex == null)
        {
            pixSetTex = new Texture2D(rt.width, rt.height);
            
            pixSetTex2 = new Texture2D(rt.width, rt.height);
            pixelSetPlane2.GetComponent<MeshRenderer>().material.mainTexture = rt;

            // When a camera exists the mesh shows its feed from the first frame, before
            // WebCamUpdateDetect confirms it.
            if (webcamTexture != null)
                gameObject.GetComponent<MeshRenderer>().material.mainTexture = webcamTexture;
            print("pixSetTex seted!!!!!!");
        }

        // UpdateTime starts at -1000, so the first readback happens on the 1006th Update; after
        // each reset to 0 it fires again when the count reaches 6, on every sixth frame.
        t1.text = UpdateTime.ToString();
        UpdateTime++;
        if (UpdateTime >5)
        {
            UpdateTime = 0;
            // ReadPixels copies from the active render texture, so rt is made active for the copy
            // and cleared afterwards.
            RenderTexture.active =rt;
            pixSetTex2.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            pixSetTex2.Apply();
            RenderTexture.active = null;

            // Skips a two-pixel border and logs every pixel that passes the red test; nothing else
            // uses the result.
            for (var i = 2; i < pixSetTex2.width-2; i++)
            {
                for (var j = 2; j < pixSetTex2.height-2; j++)
                { 
                    posColor = pixSetTex2.GetPixel(i, j);
                    posColorHSV = new ColorHSV(posColor);
                    H = posColorHSV.H;
                    S = posColorHSV.S;
                    V = posColorHSV.V;
                    // && binds tighter than ||, so any hue above 330 passes regardless of S and V;
                    // only hues between 0 and 30 must also meet the saturation and value limits.
                    if (posColorHSV.H > 330 || posColorHSV.H < 30 && posColorHSV.H > 0 && posColorHSV.S < 255 &&
                        posColorHSV.S > 43 && posColorHSV.V > 46 && posColorHSV.V < 255)
                        print("red   " + i+" , "+ j + "  H:" + H + "S:" + S + "V:" + V);
                }   
            }
        
        }


    }

    public void SetPlaneScale()
    {
        // One-shot: whichever texture is on the mesh at the first call, camera or fallback, fixes
        // goTexWidth and goTexHeight for good.
        if (isPlaneScaleSeted == false)
        {
            isPlaneScaleSeted = true;

            goTexWidth = gameObject.GetComponent<MeshRenderer>().material.mainTexture.width;
            goTexHeight = gameObject.GetComponent<MeshRenderer>().material.mainTexture.height;
            print(gameObject.GetComponent<MeshRenderer>().material.mainTexture.width + "   ,   " +
                  gameObject.GetComponent<MeshRenderer>().material.mainTexture.height);
            var tempRatio = goTexWidth / goTexHeight;
            // Width in units of 640: a 1280-wide texture gives 2.
            scaleRatio = gameObject.GetComponent<MeshRenderer>().material.mainTexture.width /640f; //640，360

            // An aspect between 1.6 and 1.8 counts as 16:9 (1280x720 gives 1.78) and sets z to
            // 0.75; CheckPaper and CheckTempletPoint treat any z other than 1 as this case. A
            // 1280x960 feed (1.33) leaves the scale alone.
            if (1.6f < tempRatio && tempRatio < 1.8f)
            {
                print("ratio1.7777:  " + tempRatio + " ,  " + scaleRatio);

                transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, 0.75f);
            }
        }
    }


    public void SetScanMode(string str)
    {
        // Ignored in fallback mode, which stays Manual.
        if (!useClientTexture) scanMode = str;
    }


    /// <summary>
    ///     绘制模板的检测点
    /// </summary>
    /// <param name="str"></param>
    public void TempletTextureChanged(string str)
    {
        // str must be "0" to "3": int.Parse throws on other text, and larger numbers fall outside
        // checkPointLisList. A null template texture skips everything, including the switch.
        var tex = targetPlane.GetComponent<MeshRenderer>().material.mainTexture;
        if (tex == null) return;
        // Extraction starts only for an empty cache; a second call before it finishes starts
        // another coroutine, but CheckTempletPoint stores points only into an empty list.
        if (checkPointLisList[int.Parse(str)].Count == 0)
            StartCoroutine(CheckTempletPoint(tex, int.Parse(str)));
        switch (str)
        {
            case "0":
                // The list is assigned before the coroutine fills it; it stays empty until the
                // scaled points arrive at once.
                checkPointList = checkPointLisList[0];
                break;
            case "1":
                checkPointList = checkPointLisList[1];
                break;
            case "2":
                checkPointList = checkPointLisList[2];
                break;
            case "3":
                checkPointList = checkPointLisList[3];
                break;
        }

        // Schedules painting of the active points into pixSetTex ten seconds later.
        if (setCenterPixPlane == true)
        {
            print("setCenterPixPlane:  " + checkPointList.Count);
            StartCoroutine(SetPixelPlane(checkPointList));
        }

        print(checkPointList.Count);
    }


    /// <summary>
    /// Counts template points whose camera pixel matches the lesson colour; it reads the static
    /// image in fallback mode and goTex otherwise.
    /// </summary>
    public int CheckRightPixelCount()
    {
        var tempCount = 0;
        // Gives 0 for a null list, and also for an empty one while template points are still being
        // computed.
        if (checkPointList == null)
            return 0;
        for (var i = 0; i < checkPointList.Count; i++)
        {
            // Points are already in camera-texture pixels, because CheckTempletPoint scaled them
            // by goTexWidth.
            posColor = useClientTexture
                ? goTex2D.GetPixel((int) checkPointList[i].x, (int) checkPointList[i].y)
                : goTex.GetPixel((int) checkPointList[i].x, (int) checkPointList[i].y);
            posColorHSV = new ColorHSV(posColor);
            H = posColorHSV.H;
            S = posColorHSV.S;
            V = posColorHSV.V;

            if (colorArray[openedLessonNum - 1] == "red")
            {
                // Same test as in Update: hues above 330 pass without the S and V limits.
                if (posColorHSV.H > 330 || posColorHSV.H < 30 && posColorHSV.H > 0 && posColorHSV.S < 255 &&
                    posColorHSV.S > 43 && posColorHSV.V > 46 && posColorHSV.V < 255)
                {
                    tempCount++;
                }
            }
            else if (colorArray[openedLessonNum - 1] == "blue")
            {
                // Blue: hue strictly between 180 and 248, with the same S and V limits as red.
                if (posColorHSV.H > 180 && posColorHSV.H < 248 && posColorHSV.H > 0 && posColorHSV.S < 255 &&
                    posColorHSV.S > 43 && posColorHSV.V > 46 && posColorHSV.V < 255)
                {
                    tempCount++;
                }
            }
            else if (colorArray[openedLessonNum - 1] == "green" && posColorHSV.H > 70 && posColorHSV.H < 170 &&
                     posColorHSV.H > 0 && posColorHSV.S < 255 && posColorHSV.S > 20 && posColorHSV.V > 30 &&
                     posColorHSV.V < 255)
            {
                tempCount++;
            }
        }

        return tempCount;
    }

    /// <summary>
    ///     循环判断采样点中，符合判断的颜色点个数，如果大于装备判断值，则加载对应的装备图片，物体，文字
    /// </summary>
    public void CheckPaper()
    {
        rightPixelCount = 0;
        pixelCount = 0;
        int wR1, wR2, wR3, wR4, wR5, wR6, wR7, wR8;

        // 取纸张的四个角分别的4个点，判断是否到达四个角，如果PC摄像头分辨率16：9，则画面缩放匹配
        wR1 = (int) (goTexWidth * wRatio);
        // With a 1280x960 texture the outer columns wR1–wR4 land near 384 and 896, and the inner
        // ones wR5–wR8 near 550 and 729.
        wR2 = (int) (goTexWidth * (1f - wRatio));
        wR3 = (int) (goTexWidth * wRatio);
        wR4 = (int) (goTexWidth * (1f - wRatio));
        wR5 = (int) (goTexWidth * (1f - wRatio * 1.9f));
        wR6 = (int) (goTexWidth * wRatio * 1.9f);
        wR7 = (int) (goTexWidth * (1f - wRatio * 1.9f));
        wR8 = (int) (goTexWidth * (wRatio * 1.9f));

        int hR1, hR2, hR3, hR4, hR5, hR6, hR7, hR8;
        if (transform.localScale.z != 1)
        {
            // Outer rows sit at 0.36 and 0.64 of the height while hRatio is 0.8, about 345 and 614
            // for 960 rows; inner rows sit at hRatio and 1 - hRatio.
            hR1 = hR2 = (int) (goTexHeight * (0.45f * hRatio));
            hR3 = hR4 = (int) (goTexHeight * (1f - 0.45f * hRatio));

            // 16：9
            hRatio = 0.87f;
            // hRatio is a field, so the 0.87 written here also moves hR1–hR4 to 0.39 and 0.61 of
            // the height from the next call on, in both branches.
            hR5 = hR8 = (int) (goTexHeight * hRatio);
            hR6 = hR7 = (int) (goTexHeight * (1f - hRatio));
        }
        else
        {
            hR1 = hR2 = (int) (goTexHeight * (0.45f * hRatio));
            hR3 = hR4 = (int) (goTexHeight * (1f - 0.45f * hRatio));

            hR5 = hR8 = (int) (goTexHeight * hRatio);
            hR6 = hR7 = (int) (goTexHeight * (1f - hRatio));
        }

        // Paints the eight probes once; Apply is left to SetPixelPlane when that will paint as
        // well.
        if (setOutPixPlane == true)
        {
            print(wR1 + "  ,  " + hR1 + "  " + wR2 + "  ,  " + hR2 + "  " + wR3 + "  ,  " + hR3 + "  " + wR4 + "  ,  " +
                  hR4);
            print(wR5 + "  ,  " + hR5 + "  " + wR6 + "  ,  " + hR6 + "  " + wR7 + "  ,  " + hR7 + "  " + wR8 + "  ,  " +
                  hR8);

            pixSetTex.SetPixel(wR1, hR1, Color.red);
            pixSetTex.SetPixel(wR2, hR2, Color.red);
            pixSetTex.SetPixel(wR3, hR3, Color.red);
            pixSetTex.SetPixel(wR4, hR4, Color.red);

            pixSetTex.SetPixel(wR5, hR5, Color.red);
            pixSetTex.SetPixel(wR6, hR6, Color.red);
            pixSetTex.SetPixel(wR7, hR7, Color.red);
            pixSetTex.SetPixel(wR8, hR8, Color.red);
            setOutPixPlane = false;
            if (setCenterPixPlane == false)
                pixSetTex.Apply();
        }

        // Reads the fallback image or the live frame at each probe; only V decides below, and H
        // appears only in the t1 readout.
        var w1 = useClientTexture ? goTex2D.GetPixel(wR1, hR1) : goTex.GetPixel(wR1, hR1);
        var w2 = useClientTexture ? goTex2D.GetPixel(wR2, hR2) : goTex.GetPixel(wR2, hR2);
        var w3 = useClientTexture ? goTex2D.GetPixel(wR3, hR3) : goTex.GetPixel(wR3, hR3);
        var w4 = useClientTexture ? goTex2D.GetPixel(wR4, hR4) : goTex.GetPixel(wR4, hR4);

        var w5 = useClientTexture ? goTex2D.GetPixel(wR5, hR5) : goTex.GetPixel(wR5, hR5);
        var w6 = useClientTexture ? goTex2D.GetPixel(wR6, hR6) : goTex.GetPixel(wR6, hR6);
        var w7 = useClientTexture ? goTex2D.GetPixel(wR7, hR7) : goTex.GetPixel(wR7, hR7);
        var w8 = useClientTexture ? goTex2D.GetPixel(wR8, hR8) : goTex.GetPixel(wR8, hR8);

        var c1 = new ColorHSV(w1);
        var c2 = new ColorHSV(w2);
        var c3 = new ColorHSV(w3);
        var c4 = new ColorHSV(w4);

        var c5 = new ColorHSV(w5);
        var c6 = new ColorHSV(w6);
        var c7 = new ColorHSV(w7);
        var c8 = new ColorHSV(w8);

        var r1 = c1.H;
        var S1 = c1.S;
        var V1 = c1.V;

        var r2 = c2.H;
        var S2 = c2.S;
        var V2 = c2.V;

        var r3 = c3.H;
        var S3 = c3.S;
        var V3 = c3.V;

        var r4 = c4.H;
        var S4 = c4.S;
        var V4 = c4.V;

        var r5 = c5.H;
        var S5 = c5.S;
        var V5 = c5.V;

        var r6 = c6.H;
        var S6 = c6.S;
        var V6 = c6.V;

        var r7 = c7.H;
        var S7 = c7.S;
        var V7 = c7.V;

        var r8 = c8.H;
        var S8 = c8.S;
        var V8 = c8.V;


        // A probe counts as paper when bright: value above 40 for green lessons, above 50
        // otherwise.
        if (colorArray[openedLessonNum - 1] == "green")
        {
            if (V1 > 40)
                rightPixelCount++;
            if (V2 > 40)
                rightPixelCount++;
            if (V3 > 40)
                rightPixelCount++;
            if (V4 > 40)
                rightPixelCount++;

            // The sheet is found only when all four probes of one set pass. Example: three outer
            // passes give 3, which is discarded, and four inner passes then give 4.
            if (rightPixelCount < 4)
            {
                rightPixelCount = 0;

                if (V5 > 40)
                    rightPixelCount++;
                if (V6 > 40)
                    rightPixelCount++;
                if (V7 > 40)
                    rightPixelCount++;
                if (V8 > 40)
                    rightPixelCount++;
            }
        }

        else
        {
            if (V1 > 50)
                rightPixelCount++;
            if (V2 > 50)
                rightPixelCount++;
            if (V3 > 50)
                rightPixelCount++;
            if (V4 > 50)
                rightPixelCount++;

            if (rightPixelCount < 4)
            {
                rightPixelCount = 0;

                if (V5 > 50)
                    rightPixelCount++;
                if (V6 > 50)
                    rightPixelCount++;
                if (V7 > 50)
                    rightPixelCount++;
                if (V8 > 50)
                    rightPixelCount++;
            }
        }


        if (rightPixelCount >= 4)
        {
            // Refills the one-second grace before a lost sheet resets the state.
            tempTime = 1f;

            rightCenterPixelCount = CheckRightPixelCount();


            // Early phase: while scanTime is under 1.7 this call only checks the sheet and returns
            // before the lock timer. Three or more coloured points here mean colour is already
            // visible, so the hint appears, scanTime restarts and any countdown is cancelled.
            if (scanTime < 1.7f &&
                rightPixelCount >= 4)
            {
                if (rightCenterPixelCount >= 3)
                {
                    adjustText1.GetComponent<Text>().text = "请稍微调整一下摄像头或者移动一下画面";
                    adjustText1.SetActive(true);
                    scanTime = 0f;

                    if (countdownText.activeSelf)
                    {
                        countdownText.SetActive(false);
                        checkPlane.SetActive(false);
                        timeCountToCapture = 0;
                    }
                }

                if (tempRightCenterPixelCount != 0)
                {
                    // A sharp change ends the early phase: more than 10 fewer points than last
                    // time, or more than ten times as many. Example: 40 then 25 triggers (40 >
                    // 35), 2 then 25 triggers (20 < 25), 20 then 15 does not.
                    if (tempRightCenterPixelCount > rightCenterPixelCount + 10 ||
                        10 * tempRightCenterPixelCount < rightCenterPixelCount)
                    {
                        print(tempRightCenterPixelCount + " ,, " + rightCenterPixelCount);
                        scanTime = 1.8f;
                        StartCoroutine(WaitForSecondsToInactive(2f, adjustText1));
                    }
                }

                tempRightCenterPixelCount = rightCenterPixelCount;
                return;
            }


            // Starts the find animation and focus sound only when the animator is not already in
            // FindPaperAnim, so repeated calls do not retrigger them.
            if (!focusUI.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("FindPaperAnim"))
            {
                focusUI.GetComponent<Animator>().SetTrigger("play");
                StartCoroutine(FocusAudioPlay());
            }
        }
        else
        {
            if (adjustText1.activeSelf && scanTime > 0.5f && scanTime < 1.7f)
            {
                scanTime = 1.8f;
                StartCoroutine(WaitForSecondsToInactive(2f, adjustText1));
            }

            // Sheet not seen: the grace timer drains first; only after it goes negative are the
            // animation, countdown, colour hint and lockTime reset.
            if (tempTime >= 0f)
            {
                tempTime -= Time.deltaTime;
            }
            else
            {
                if (focusUI.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("FindPaperAnim"))
                    focusUI.GetComponent<Animator>().SetTrigger("stop");
                if (countdownText.activeSelf)
                {
                    countdownText.SetActive(false);
                    checkPlane.SetActive(false);
                    timeCountToCapture = 0;
                }

                adjustText2.SetActive(false);
                lockTime = 0;
            }
        }

        // Once the sheet has stayed found for over a second and scanTime is above 1.2, meaning the
        // early phase has ended, the colour count decides on capture.
        lockTime += Time.deltaTime;
        if (lockTime > 1 && scanTime > 1.2)
        {
            // Six or more coloured points: the countdown advances only if the previous qualifying
            // call left tempTimeOfcenter at 1, so the first such call only arms it.
            if (rightCenterPixelCount >= 6)
            {
                // 如果锁定的时间达到1S以上，且采样点都对了，则拍摄图片
                if (tempTimeOfcenter > 0f)
                {
                    adjustText2.SetActive(false);
                    CaputrueTarget();
                }

                tempTimeOfcenter = 1;
            }
            else
            {
                // Too few coloured points: a one-second grace drains first, then the countdown is
                // cancelled and a hint tinted in the lesson colour is shown.
                if (tempTimeOfcenter > 0f)
                {
                    tempTimeOfcenter -= Time.deltaTime;
                }
                else
                {
                    if (countdownText.activeSelf)
                    {
                        countdownText.SetActive(false);
                        timeCountToCapture = 0;
                    }

                    if (colorArray[openedLessonNum - 1] == "red")
                    {
                        colorState = "红色";
                        adjustText2.GetComponent<Text>().color = Color.red;
                    }
                    else if (colorArray[openedLessonNum - 1] == "blue")
                    {
                        colorState = "蓝色";
                        adjustText2.GetComponent<Text>().color = Color.blue;
                    }
                    else if (colorArray[openedLessonNum - 1] == "green")
                    {
                        colorState = "绿色";
                        adjustText2.GetComponent<Text>().color = Color.green;
                    }
                    else
                    {
                        colorState = "颜色";
                        adjustText2.GetComponent<Text>().color = Color.black;
                    }

                    adjustText2.GetComponent<Text>().text = colorState + "画的不够多哦";
                    adjustText2.SetActive(true);
                    checkPlane.SetActive(false);
                }
            }
        }

        // Readout of both counts plus hue and value of the four outer probes.
        t1.text = rightPixelCount + "   ,  " + rightCenterPixelCount + "," + r1 + "," + V1 + "," + r2 + "," + V2 + "," +
                  r3 + "," + V3 + "," + r4 + "," + V4;
    }


    public void ColorTest()
    {
    }

    private void OnDisable()
    {
    }

    private void CaputrueTarget()
    {
        // 拍摄照片倒计时为4秒
        timeCountToCapture += Time.deltaTime * 0.5f;

        // Digits 3, 2 and 1 play countDownClip[digit - 1] once, when the digit changes, so
        // countDownClip needs at least three clips.
        if ((int) (4f - timeCountToCapture) == 1 || (int) (4f - timeCountToCapture) == 2 ||
            (int) (4f - timeCountToCapture) == 3)
        {
            if (tempCountTime != (int) (4f - timeCountToCapture))
            {
                StartCoroutine(CountDownAudioPlay(countDownClip[(int) (4f - timeCountToCapture) - 1]));
            }
        }
        countdownText.GetComponent<Text>().text = ((int) (4f - timeCountToCapture)).ToString();
        countdownText.SetActive(true);
        if (timeCountToCapture > 0.1f)
        {
            // 拍到照片退出扫描界面
            if (timeCountToCapture > 3 && !isManualCapt)
            {
                // Skipped once YaoKongQiEnter has captured. The render is a new 640x360 texture
                // handed to gameManager's GetTexture handler.
                focusUI.SetActive(false);
                foudTarget = true;
                webcamTexture.Stop();

                checkPlane.SetActive(false);
                countdownText.SetActive(false);
                targetPlane.SetActive(false);

                gameManager.SendMessage("GetTexture", CaptureCamera(screenShotCam.GetComponent<Camera>(), new Rect(0f, 0f, 640f, 360f)));
                StartCoroutine(ScreenShotAudioPlay());
            }
        }

        // Remembers the digit, so the next call plays a clip only on a change.
        tempCountTime = (int) (4f - timeCountToCapture);
    }

    /// <summary>
    ///     进入有控器时
    /// </summary>
    public void YaoKongQiEnter()
    {
        // Captures at once, skipping the sheet and colour checks; isManualCapt then keeps the
        // automatic countdown from sending a second image.
        isManualCapt = true;
        timeCountToCapture = 0;
        focusUI.SetActive(false);
        foudTarget = true;
        // webcamTexture is null in fallback mode without a device, hence the check.
        if (webcamTexture != null)
        {
            webcamTexture.Stop();
        }

        checkPlane.SetActive(false);
        countdownText.SetActive(false);
        targetPlane.SetActive(false);
        adjustText1.GetComponent<Text>().text = string.Empty;
        adjustText2.GetComponent<Text>().text = string.Empty;
        // 拍摄手机屏幕发送给上一场景
        gameManager.SendMessage("GetTexture", CaptureCamera(screenShotCam.GetComponent<Camera>(), new Rect(0f, 0f, 640f, 360f)));
        StartCoroutine(ScreenShotAudioPlay());
    }

    /// <summary>
    ///     截取摄像头画面
    /// </summary>
    public void takePhotoes()
    {
        // The returned texture is not kept, and the shotPlane shown by CaptureCamera stays visible
        // because no ScreenShotAudioPlay is started here.
        CaptureCamera(screenShotCam.GetComponent<Camera>(),
            new Rect(0, 0, 640, 360));
    }

    /// <summary>
    ///     根据与gameobject管理器的对象名称相同的属性名称，赋值管理器中对应的变量
    /// </summary>
    private void GetGameObjectFromManager()
    {
        //1.获取gameObejct管理器组件
        foreach (var comp in GetComponents<Component>())
            if (comp.GetType().Name == "ScanPlaneObjManager")
                gameObjectManagerComp = comp;
        //2.遍历管理器类
        foreach (var gameObejcManParameter in gameObjectManagerComp.GetType().GetFields())
            //3.遍历当前场景的类
        foreach (var tartgetGameObjectParameter in GetType().GetFields())
                //4.判断属性名称是否相同
                if (gameObejcManParameter.Name == tartgetGameObjectParameter.Name)
                    //5.赋值到管理器对应的变量对应
                    tartgetGameObjectParameter.SetValue(this, gameObejcManParameter.GetValue(gameObjectManagerComp));
    }

    /// <summary>
    ///     截屏图
    /// </summary>
    private Texture2D CaptureCamera(Camera camera, Rect rect)
    {
        // Renders into a temporary 640x360 target with a 24-bit depth buffer; each call returns a
        // new RGB24 texture that the caller owns.
        var rt = new RenderTexture(640,360, 24);

        // Resetting targetTexture to null afterwards also drops the rt set in OnEnable, so after a
        // capture screenShotCam no longer renders into rt.
        camera.targetTexture = rt;
        camera.Render();

        RenderTexture.active = rt;
        var screenShot = new Texture2D(640, 360, TextureFormat.RGB24, false);
        screenShot.ReadPixels(rect, 0, 0);
        screenShot.Apply();

        // Reset
        camera.targetTexture = null;
        RenderTexture.active = null; // added to avoid errors
        // Destroyed only once it is neither active nor the camera's target.
        Destroy(rt);
        // Shown as a flash; ScreenShotAudioPlay hides it 0.01 s later.
        shotPlane.SetActive(true);
        return screenShot;        
    }

    private IEnumerator WaitForSecToCheck()
    {
        yield return new WaitForSeconds(6f);
        exmpleAniEnd = true;
    }

    private IEnumerator ScreenShotAudioPlay()
    {
        captrueAudioSource.clip = screenShotClip;
        captrueAudioSource.Play();

        yield return new WaitForSeconds(0.01f);
        shotPlane.SetActive(false);
    }

    private IEnumerator FocusAudioPlay()
    {
        // Never interrupts a clip that is already playing, such as a countdown digit.
        if (!captrueAudioSource.isPlaying)
        {
            captrueAudioSource.clip = focusClip;
            captrueAudioSource.Play();
        }

        yield return null;
    }

    private IEnumerator CountDownAudioPlay(AudioClip cdClip)
    {
        // A different clip always replaces the current one and plays; the same clip replays only
        // after it has stopped, so a digit already sounding is not restarted.
        if (captrueAudioSource.clip != cdClip && captrueAudioSource.isPlaying)
        {
            captrueAudioSource.Stop();
            print(tempCountTime);
            captrueAudioSource.clip = cdClip;
            captrueAudioSource.Play();
        }
        else if (captrueAudioSource.clip != cdClip && !captrueAudioSource.isPlaying)
        {
            captrueAudioSource.Stop();
            print(tempCountTime);
            captrueAudioSource.clip = cdClip;
            captrueAudioSource.Play();
        }
        else if (!captrueAudioSource.isPlaying && captrueAudioSource.clip == cdClip)
        {
            captrueAudioSource.Play();
        }

        yield return null;
    }

    IEnumerator WaitForSecondsToInactive(float sec, GameObject go)
    {
        // Each call waits on its own, so a hint shown again during the wait is still hidden when
        // that wait ends.
        yield return new WaitForSeconds(sec);
        if (go.activeSelf)
            go.SetActive(false);
    }

    /// <summary>
    /// Picks sample points from the transparent pixels of the template: one row in every 10 and
    /// roughly every 20th transparent pixel along it. It yields one frame per point, so a large
    /// template takes many frames. The points reach the shared list only once scaled.
    /// </summary>
    IEnumerator CheckTempletPoint(Texture tgtex, int order)
    {
        // Waits one frame first, so the caller in TempletTextureChanged returns before any pixel
        // is read.
        yield return null;
        int tempI = 1, tempJ = 1, dvidW = 0, dvidH = 0;
        // tgtex must be a readable Texture2D; for other texture types as gives null and the loop
        // throws.
        Texture2D tep2D = tgtex as Texture2D;
        var pts = new List<Vector2>();

        for (var i = 0; i < tep2D.height; i++)
        {
            // dvidH counts rows modulo 10 and equals 10 only on rows 9, 19, 29 and so on, the rows
            // where points are taken. dvidW counts the current run of transparent pixels and
            // carries over between rows.
            dvidH++;
            for (var j = 0; j < tep2D.width; j++)
            {
                var posColor = tep2D.GetPixel(j, i);

                if (posColor.a == 0)
                {
                    // Within a transparent run a point is taken at its 20th pixel, or at its first
                    // pixel when the last such point is more than 9 rows back; tempI starts at 1,
                    // so on row 9 only the 20-pixel rule applies.
                    if (dvidW == 20 || (dvidW == 0 && i - tempI > 9))
                    {
                        if (dvidH == 10)
                        {
                            tempI = i;
                            if (dvidW != 0)
                            {
                                dvidW = 0;
                            }

                            yield return null;
                            // x is mirrored (width - j), so template columns run right to left on
                            // the camera image.
                            pts.Add(new Vector2(tep2D.width - j, i));
                        }
                    }

                    dvidW++;
                }
                else
                {
                    // When a transparent run longer than 10 pixels ends on a sampling row more
                    // than 9 rows after tempI, the opaque pixel that ends it is taken as well.
                    if (dvidW != 0 && dvidW > 10 && dvidH == 10 && i - tempI > 9)
                    {
                        dvidW = 0;
                        yield return null;
                        pts.Add(new Vector2(tep2D.width - j, i));
                    }

                    dvidW = 0;
                }
            }

            if (dvidH == 10)
                dvidH = 0;
        }

        // In the 4:3 branch a 640x360 template on a 1280x960 camera gives scaleTimes 2 and an
        // offset of (960 - 720) / 2 = 120, so row 100 maps to 320; the 16:9 branch adds no offset.
        // Before SetPlaneScale has run, goTexWidth is 0 and every point maps to (0, 0).
        var scaleTimes = goTexWidth / tep2D.width;
        if (transform.localScale.z == 1)
        {
            print("ratio1.333333   ");
            for (var i = 0; i < pts.Count; i++)
                pts[i] = new Vector2((int) (pts[i].x * scaleTimes),
                    (int) (pts[i].y * scaleTimes + (goTexHeight - tep2D.height * scaleTimes) / 2));
        }
        else
        {
            print("ratio1.77777");
            for (var i = 0; i < pts.Count; i++)
                pts[i] = new Vector2((int) (pts[i].x * scaleTimes),
                    (int) (pts[i].y * scaleTimes));
        }

        // checkPointList in TempletTextureChanged already refers to this list, so the points
        // appear there the moment they are added.
        if (checkPointLisList[order].Count == 0)
        {
            checkPointLisList[order].AddRange(pts);
        }
    }


    IEnumerator SetPixelPlane(List<Vector2> Lvt2)
    {
        // The same list object is passed, so points added during the ten-second wait are painted
        // too.
        yield return new WaitForSeconds(10);
        for (var i = 0; i < Lvt2.Count; i++) pixSetTex.SetPixel((int) Lvt2[i].x, (int) Lvt2[i].y, Color.red);
        pixSetTex.Apply();
    }

    IEnumerator WebCamUpdateDetect(WebCamTexture webcamTexture)
    {
        print("devicesLength:  " + WebCamTexture.devices.Length);
        // i lives outside the loop, so the check below can tell a break from running out of the
        // 500 tries.
        var i = 0;
        for (; i < 500; i++)
        {
            yield return new WaitForEndOfFrame();
            if (webcamTexture.didUpdateThisFrame)
            {
                PlayerPrefs.SetString(cameraFoundStr, "true");
                print("camera found!!!!!!!!");
                // This branch shows pixSetTex and leaves goTex unassigned; only the other branch
                // sets goTex, which camera-mode sampling reads.
                if (setCenterPixPlane == true)
                {
                    gameObject.GetComponent<MeshRenderer>().material.mainTexture = pixSetTex;
                    print("setCenterPixPlane!!!!!!!!");
                }
                else
                {
                    gameObject.GetComponent<MeshRenderer>().material.mainTexture = webcamTexture;
                    goTex = gameObject.GetComponent<MeshRenderer>().material.mainTexture as WebCamTexture;
                }

                // Runs only after a frame has arrived, so it measures the size the camera actually
                // delivers.
                SetPlaneScale();
                StartCoroutine(WaitForSecToCheck());
                print("devicesLength:  " + WebCamTexture.devices.Length + "  i:  " + i);
                break;
            }
        }

        // Reached only when no frame came in 500 tries; it records the failure under
        // IsLetvCameraFound, stops the device and switches to the fallback image.
        if (i >= 500)
        {
            PlayerPrefs.SetString("IsLetvCameraFound", "false");
            print("camera not found!!!!!!!!");
            webcamTexture.Stop();
            NotFoundCamera();
            yield break;
        }
    }

    /// <summary>
    ///     填充封闭区域
    /// </summary>
    public void FloodFillArea(Texture2D wct, Texture2D aTex, int aX, int aY, Color aFillColor, float tolerance)
    {
        // tolerance arrives in percent: 10 becomes 0.1 on the 0–1 colour scale.
        tolerance = tolerance / 100f;
        var w = wct.width;
        var h = wct.height;
        // pix is the working copy marked with the fill, and pix2 becomes the output. Both are
        // row-major with index x + y*w, so aTex must have the same pixel count for SetPixels.
        var pix = wct.GetPixels();
        var pix2 = wct.GetPixels();
        var t2 = pix2[aX + aY * w];
        var t3 = (t2.r + t2.g + t2.b) / 3f;
        // d1 is the seed colour's offset from its own grey mean, with alpha 0. Example: seed (0.6,
        // 0.3, 0.3) has mean 0.4, so d1 = (0.2, -0.1, -0.1).
        var d1 = new Color(t2.r - t3, t2.g - t3, t2.b - t3, 0f);
        // Every pixel is compared with this seed colour; aX and aY must lie inside wct.
        var tCol = pix[aX + aY * w];
        var Pt = new Queue<Point>();
        Pt.Enqueue(new Point(aX, aY));
        // Each queued point is painted rightwards from its x and leftwards from x - 1, until a
        // pixel already holds the fill colour or fails ColorTest; the failing edge pixel is
        // painted too. Matching unfilled pixels above and below each painted pixel are queued.
        while (Pt.Count > 0)
        {
            var temp = Pt.Dequeue();
            for (var x = temp.x; x < w; x++)
            {
                var Color2 = pix[x + temp.y * w];
                // The same pixel can be queued more than once, and hitting the fill colour ends
                // such repeat scans at once.
                if (Color2 == aFillColor)
                    break;
                if (!ColorTest(tCol, Color2, tolerance))
                {
                    pix[x + temp.y * w] = aFillColor;
                    break;
                }

                pix[x + temp.y * w] = aFillColor;
                if (temp.y + 1 < h)
                {
                    Color2 = pix[x + temp.y * w + w];
                    if (ColorTest(tCol, Color2, tolerance) && Color2 != aFillColor)
                        Pt.Enqueue(new Point(x, temp.y + 1));
                }

                if (temp.y - 1 >= 0)
                {
                    Color2 = pix[x + temp.y * w - w];
                    if (ColorTest(tCol, Color2, tolerance) && Color2 != aFillColor)
                        Pt.Enqueue(new Point(x, temp.y - 1));
                }
            }

            for (var x = temp.x - 1; x >= 0; x--)
            {
                var Color2 = pix[x + temp.y * w];
                if (Color2 == aFillColor)
                    break;
                if (!ColorTest(tCol, Color2, tolerance))
                {
                    pix[x + temp.y * w] = aFillColor;
                    // Also paints the neighbours on both sides of the edge pixel; the left one is
                    // skipped at x = 0.
                    pix[x + temp.y * w + 1] = aFillColor;
                    if (x > 0)
                        pix[x + temp.y * w - 1] = aFillColor;
                    break;
                }

                pix[x + temp.y * w] = aFillColor;
                if (temp.y + 1 < h)
                {
                    Color2 = pix[x + temp.y * w + w];
                    if (ColorTest(tCol, Color2, tolerance) && Color2 != aFillColor)
                        Pt.Enqueue(new Point(x, temp.y + 1));
                }

                if (temp.y - 1 >= 0)
                {
                    Color2 = pix[x + temp.y * w - w];
                    if (ColorTest(tCol, Color2, tolerance) && Color2 != aFillColor)
                        Pt.Enqueue(new Point(x, temp.y - 1));
                }
            }
        }

        // Unfilled pixels lose the seed's tint: with d1 = (0.2, -0.1, -0.1), grey (0.5, 0.5, 0.5)
        // becomes (0.3, 0.6, 0.6), since Color subtraction works per component.
        for (var i = 0; i < pix.Length; i++)
            if (pix[i] == aFillColor)
                pix2[i] = aFillColor;
            else
                pix2[i] -= d1;

        aTex.SetPixels(pix2);
        aTex.Apply();
        GC.Collect();
    }

    /// <summary>
    /// Colours match when the mean absolute RGB difference is below tol and no single channel
    /// differs by 0.25 or more; alpha is ignored. Example: (1, 0, 0) against (0.8, 0.1, 0) gives
    /// differences 0.2, 0.1 and 0, mean 0.1 and largest 0.2, so it matches for any tol above 0.1.
    /// </summary>
    public static bool ColorTest(Color c1, Color c2, float tol)
    {
        var dif1 = Mathf.Abs(c1.r - c2.r);
        var dif2 = Mathf.Abs(c1.g - c2.g);
        var dif3 = Mathf.Abs(c1.b - c2.b);

        var maxDif1 = dif1 > dif2 ? dif1 : dif2;
        var maxdif2 = maxDif1 > dif3 ? maxDif1 : dif3;


        // 判断的标准值
        var l1 = Mathf.Abs(c1.r - c2.r);
        var l2 = Mathf.Abs(c1.g - c2.g);
        var l3 = Mathf.Abs(c1.b - c2.b);
        var l4 = (l1 + l2 + l3) / 3;
        if (l4 >= tol) return false;
        if (maxdif2 >= 0.25f) return false;
        return true;
    }

    private float _Range = 0.56f;

    /// <summary>
    /// Starts at -1000 to delay Update's first readback of rt.
    /// </summary>
    private float UpdateTime = -1000;


}
