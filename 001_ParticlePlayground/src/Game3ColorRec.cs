/*
 * Watches a live camera feed for a sheet of paper held inside an on-screen frame. Once enough
 * pixels of the lesson's colour appear at points taken from the current template, it counts down
 * and passes a screenshot to the game manager. OnEnable restarts the camera and resets the timers.
 * Update then calls CheckPaper each frame in automatic mode: it tests eight brightness sample
 * points for the paper, and CheckRightPixelCount tests the template points for coloured strokes.
 * TempletTextureChanged chooses which of four point lists is used and fills it in the background
 * with CheckTempletPoint on first use, while the shared timers scanTime, lockTime, tempTime and
 * tempTimeOfcenter gate each stage until a capture sets foudTarget and stops the camera.
 */
using UnityEngine;
using ZXing;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Reflection;

public class Game3ColorRec : MonoBehaviour
{

    
    /// <summary>
    /// Filled in Awake with the sibling component whose type name is ScanPlaneObjManager; its
    /// public fields are copied onto this script's public fields of the same name.
    /// </summary>
    private Component gameObjectManagerComp;

    //摄像头画面
    WebCamTexture goTex;
    //像素平面
    Texture2D pixSetTex;
    //像素点坐标
    int posX;
    int posY;
    //像素点颜色
    Color posColor;
    Color tempColor;
    //像素点的HSV值
    ColorHSV posColorHSV;
    float H;
    float S;
    float V;
    //扫描完成，停止扫描
    bool stopScan;
    //屏幕比例倍数
    float scaleRatio;
    //中心区域像素次数
    int pixelCount;
    //识别像素点数
    int rightPixelCount;
    //中心区域识别像素点数
    int rightCenterPixelCount;

    /// <summary>
    /// Centre match count from the previous CheckPaper call during the adjust phase; a sharp change
    /// against it ends that phase early.
    /// </summary>
    int tempRightCenterPixelCount;

    bool cameraFound;

    WebCamTexture cameraTexture;

    WebCamTexture webcamTexture;
    //识别完成的小图标列表
    private List<GameObject> findIconList = new List<GameObject>();
    public RenderTexture cameraRt;
    //像素遮罩
    public GameObject pixelSetPlane;
    
    public GameObject canvas;
    //检测框
    public GameObject checkPlane;

    public GameObject adjustText1;

    public GameObject adjustText2;

    /// <summary>
    /// PlayerPrefs keys read in Start; a missing int key reads as 0.
    /// </summary>
    private string openedLessonNumStr = "OpenedLessonNum";
    private string openedLevelNumStr = "OpenedLevelNum";

    //设定的板书颜色
    string[] colorArray = { "red", "green", "blue", "green", "red", "green", "green", "green", "green", "green" };

    public GameObject gameManager;

    //交互截图相机
    public GameObject screenShotCam;

    //提示图片
    public GameObject camerLostImg;

    //截图后显示的平面
    public GameObject shotPlane;

    //目标展示平面
    public GameObject targetPlane;

    public GameObject focusUI;

    public GameObject countdownText;
    //音效组件
    public AudioSource captrueAudioSource;

    public AudioClip[] countDownClip;
    public AudioClip focusClip;
    public AudioClip screenShotClip;

    /// <summary>
    /// Set only by YaoKongQiEnter and cleared by OnEnable; while true, CaputrueTarget no longer
    /// captures on its own.
    /// </summary>
    bool isManualCapt;

    /// <summary>
    /// Holds "Auto" or "Manual" from PlayerPrefs, or any string passed to SetScanMode; Update
    /// treats "Manual" and "Stop" as paused and anything else, null included, as automatic.
    /// </summary>
    string scanModeStr = "ScanMode";
    string scanMode;

    float recognizability;

    /// <summary>
    /// Used as colorArray[openedLessonNum - 1], so it must be 1 to 10: lesson 3 is blue, lessons 1
    /// and 5 red, the rest green, and a stored 0 gives index -1.
    /// </summary>
    int openedLessonNum;

    int openedLevelNum;

    //文本信息
    public Text t1;

    /// <summary>
    /// 横向划分的区域数
    /// </summary>
    private int wS = 30;
    /// <summary>
    /// 纵向划分的区域数
    /// </summary>
    private int hS = 25;
    /// <summary>
    /// 白纸区域占视频像素宽度的比例
    /// </summary>
    private float wRatio = 0.3f;
    /// <summary>
    /// 白纸区域占视频像素高度的比例
    /// </summary>
    private float hRatio = 0.8f;
    //两点之间的距离
    private float pointDis;

    /// <summary>
    /// Grace time for losing the paper: refilled to 1 on each frame the paper is seen and counted
    /// down after it is lost, so the animation and countdown are cancelled only after roughly a
    /// second without paper.
    /// </summary>
    private float tempTime;

    /// <summary>
    /// Same kind of grace for the centre colour count: set to 1 on a call with at least six matches
    /// and counted down otherwise, so short dips neither stop the countdown nor show the hint.
    /// </summary>
    private float tempTimeOfcenter;

    /// <summary>
    /// Seconds the paper has been held; reset to 0 when the paper grace runs out, and the capture
    /// check waits until it exceeds 1.
    /// </summary>
    float lockTime = 0;

    /// <summary>
    /// Seconds since scanning began, advanced in Update; below 1.7 CheckPaper is in its adjust
    /// phase, and the value is reset to 0 or jumped to 1.8 to restart or end that phase.
    /// </summary>
    float scanTime = 0;

    float unlockTime = 0;

    bool firstLock;

    bool secLock;

    /// <summary>
    /// Set when a capture is taken; Update returns at once while it is true, until OnEnable clears
    /// it.
    /// </summary>
    bool foudTarget;

    bool foudPaper;

    /// <summary>
    /// Set one second after OnEnable by WaitForSecToCheck; Update does nothing before that.
    /// </summary>
    bool exmpleAniEnd;

    /// <summary>
    /// 设定外围像素平面显示，显示完成后就变为false
    /// </summary>
    bool isSetedOutPixPlane;

    bool isSetedCenterPixPlane = true;

    /// <summary>
    /// Countdown progress, advanced at half real time in CaputrueTarget and reset to 0 whenever the
    /// countdown is cancelled.
    /// </summary>
    float timeCountToCapture = 0;

    bool isPlaneScaleSeted = false;

    /// <summary>
    /// Digit shown on the previous CaputrueTarget call, so a countdown clip starts only when the
    /// digit changes.
    /// </summary>
    int tempCountTime;

    string colorState;

    bool setCenterPixPlane = false;

    bool setOutPixPlane = false;
    //模板中实际目标的像素列表
    List<Vector2> checkPointList;
    /// <summary>
    /// One list of camera-space sample points per template index; checkPointList refers to one of
    /// these lists, not a copy.
    /// </summary>
    List<List<Vector2>> checkPointLisList;

    int screenPartition = 25;
    /// <summary>
    /// Runs before OnEnable, so the public objects copied from the manager are in place when
    /// OnEnable uses them.
    /// </summary>
    void Awake()
    {
        GetGameObjectFromManager();
        checkPointList = new List<Vector2>();
        // Four slots, matching the indices 0 to 3 accepted by TempletTextureChanged.
        checkPointLisList = new List<List<Vector2>> { new List<Vector2> { }, new List<Vector2> { }, new List<Vector2> { }, new List<Vector2> { } };
    }


    void Start()
    {
        openedLessonNum = PlayerPrefs.GetInt(openedLessonNumStr);
        openedLevelNum = PlayerPrefs.GetInt(openedLevelNumStr);
    }

    void OnEnable()
    {
        targetPlane.SetActive(true);
        // With no camera the method returns before creating webcamTexture, leaving the lost-camera
        // image shown.
        if (WebCamTexture.devices.Length != 0)
        {
            cameraFound = true;
        }
        else
        {
            camerLostImg.SetActive(true);
            return;
        }
        //扫描模式
        if (PlayerPrefs.GetString(scanModeStr) == "Auto")
        {

            scanMode = "Auto";

        }
        else if (PlayerPrefs.GetString(scanModeStr) == "Manual")
        {
            scanMode = "Manual";

        }
        // Resets every stage timer and flag, so a re-enabled scan starts again from the adjust
        // phase.
        scanTime = 0;
        tempTime = 0;
        lockTime = 0;
        unlockTime = 0;
        firstLock = false;
        secLock = false;
        foudTarget = false;
        timeCountToCapture = 0;
        tempTimeOfcenter = 0;
        focusUI.SetActive(true);
        isManualCapt = false;
        // An earlier camera texture is stopped and destroyed first, so enabling repeatedly does
        // not keep several feeds running.
        if (webcamTexture != null)
        {
            webcamTexture.Stop();
            Destroy(webcamTexture);
        }
        // The size is a request; the device may deliver another size, which SetPlaneScale reads
        // once the first frame arrives.
        webcamTexture = new WebCamTexture(1280, 960);
        GetComponent<MeshRenderer>().material.mainTexture = webcamTexture;
        pixSetTex = GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
        // goTex is the same WebCamTexture; CheckPaper and CheckRightPixelCount read camera pixels
        // through it.
        goTex = GetComponent<MeshRenderer>().material.mainTexture as WebCamTexture;
        webcamTexture.Play();
        // Update ignores frames until this coroutine sets exmpleAniEnd one second later.
        StartCoroutine(WaitForSecToCheck());
    }

    void Update()
    {
        // Called every frame, but it does its work only once, after the camera reports a real
        // frame size.
        SetPlaneScale();
        // Scanning pauses after a capture, while the camera is stopped and during the first second
        // after enabling.
        if (WebCamTexture.devices.Length == 0 || foudTarget || !webcamTexture.isPlaying || !exmpleAniEnd)
        {
            return;


        }
        else
        {
            //相机是打开的
            if (scanMode == "Manual" || scanMode == "Stop")
            {
                //画框停止
                if (focusUI.activeSelf)
                {
                    // Runs only on the frame that hides the focus frame, since later frames find
                    // it inactive; it repeats the OnEnable reset.
                    focusUI.SetActive(false);
                    adjustText1.SetActive(false);
                    adjustText2.SetActive(false);
                    timeCountToCapture = 0;
                    countdownText.GetComponent<Text>().text = string.Empty;
                    scanTime = 0;
                    tempTime = 0;
                    lockTime = 0;
                    unlockTime = 0;
                    firstLock = false;
                    secLock = false;
                    foudTarget = false;
                    timeCountToCapture = 0;
                    tempTimeOfcenter = 0;
                }
            }
            else
            {
                // Leaving manual mode shows the frame and prompts again; CheckPaper then runs on
                // every frame.
                if (!focusUI.activeSelf)
                {
                    focusUI.SetActive(true);
                    adjustText1.SetActive(true);
                    adjustText2.SetActive(true);
                }
                CheckPaper();

            }

            // Advances in every mode; the manual branch zeroes it only on the frame it hides the
            // frame, so it grows again while manual mode lasts.
            scanTime += Time.deltaTime;
        }




    }

    public void SetScanMode(string str)
    {
        // Takes effect on the next Update.
        scanMode = str;
    }



    /// <summary>
    /// 将WebCamTexture的容器设为16:9,兼容所有安卓机型
    /// </summary>
    public void SetPlaneScale()
    {
        // Widths of 16 or less are taken as no frame yet, so the check repeats each frame until
        // the real size is known.
        if (isPlaneScaleSeted || webcamTexture.width <= 16)
        {
            return;
        }
        else
        {
            isPlaneScaleSeted = true;
            print(webcamTexture.width + "   ,   " + webcamTexture.height);
            // This runs once, on the first Update with a camera frame. A feed near 16:9 (for example 1280/720=1.78)
            // gets z squashed to 0.75. Other code checks localScale.z against 1 to pick coordinate
            // mappings.
            float ratio = (float)webcamTexture.width / (float)webcamTexture.height;
            scaleRatio = webcamTexture.width / 640f;
            if (1.6f < ratio && ratio < 1.8f)
            {
                print("ratio1.7777:  " + ratio + " ,  " + scaleRatio);
                //16:9的情况下扫描平面要缩放到16：12平面
                transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, 0.75f);
            }
            else if ((1.2f < ratio && ratio < 1.4f))
            {
            }

        }
    }

    /// <summary>
    /// 取出模板平面的像素平面
    /// </summary>
    /// <param name="str">str是function返回的板书总数</param>
    public void TempletTextureChanged(string str)
    {
        //每次进行求一次，因为进入到步骤4是重新截取摄像头画面

        Texture tep = targetPlane.GetComponent<MeshRenderer>().material.mainTexture;
        if (tep == null)
        {
            return;
        }

        // str must parse to 0 to 3: int.Parse throws on other text and the list index throws
        // outside that range. The search runs over many frames, so on first use the chosen list is
        // still empty and CheckRightPixelCount returns 0 until it fills.
        if (checkPointLisList[int.Parse(str)].Count == 0)
        {
            StartCoroutine(CheckTempletPoint(tep, int.Parse(str)));
        }
        // Only the exact strings "0" to "3" switch the list. checkPointList then aliases the
        // stored list, so points that CheckTempletPoint adds later are seen here without another
        // call.
        switch (str)
        {
            case "0":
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
        //在中心区域显示像素遮罩
        if (setCenterPixPlane)
        {
            // Starts the delayed texture upload once; clearing the flag keeps later template
            // changes from starting another.
            StartCoroutine(SetPixelPlane(checkPointList));
            setCenterPixPlane = false;
        }



        print(checkPointList.Count);
    }

    /// <summary>
    /// 检测模板像素点与摄像头像素的对应数目
    /// </summary>
    /// <returns></returns>
    public int CheckRightPixelCount()
    {
        //模板的像素点和扫描视频的像素点
        int rightPixelCount = 0;

        if (checkPointList == null)
        {

            return 0;
        }
        // Each template point is read from the current camera frame, and the local count, not the
        // field of the same name, is returned. For a green lesson, H 120, S 100 and V 80 pass all
        // green bounds and add one.
        for (int i = 0; i < checkPointList.Count; i++)
        {
            posColor = goTex.GetPixel((int)checkPointList[i].x, (int)checkPointList[i].y);
            posColorHSV = new ColorHSV(posColor);
            //绿色的取值范围有点大
            H = posColorHSV.H;
            S = posColorHSV.S;
            V = posColorHSV.V;
            if (colorArray[openedLessonNum - 1] == "red")
            {
                // Red has two hue bands: any hue above 330 counts with no saturation or value
                // check, while hues between 0 and 30 also need S between 43 and 255 and V between
                // 46 and 255, all bounds exclusive.
                if (posColorHSV.H > 330 || (posColorHSV.H < 30 && posColorHSV.H > 0 && (posColorHSV.S < 255 && posColorHSV.S > 43) && (posColorHSV.V > 46 && posColorHSV.V < 255)))
                {
                    rightPixelCount++;
                }

            }
            else if (colorArray[openedLessonNum - 1] == "blue")
            {
                if (posColorHSV.H > 180 && posColorHSV.H < 248 && (posColorHSV.H > 0 && posColorHSV.S < 255 && posColorHSV.S > 43) && (posColorHSV.V > 46 && posColorHSV.V < 255))
                {
                    rightPixelCount++;
                }

            }
            else if (colorArray[openedLessonNum - 1] == "green")
            {
                if (posColorHSV.H > 70 && posColorHSV.H < 170 && (posColorHSV.H > 0 && posColorHSV.S < 255 && posColorHSV.S > 20) && (posColorHSV.V > 30 && posColorHSV.V < 255))
                {
                    rightPixelCount++;
                }

            }

        }
        print("rightCount: " + rightPixelCount);
        return rightPixelCount;
    }

    void SetPixelPlane()
    {
        int tempCount = 0;
        // Splits the texture into wS by hS cells (30 by 25) and paints the lower-left pixel of
        // each central cell red; for a width of 1280, stepW is 42 and only columns above 336 and
        // below 944 qualify.
        int stepW = pixSetTex.width / wS;
        int stepH = pixSetTex.height / hS;
        for (int m = 0; m <= pixSetTex.height - stepH; m = m + stepH)
        {
            for (int n = 0; n <= pixSetTex.width - stepW; n = n + stepW)
            {
                if (m != 0 && n != 0 && n > 8 * stepW && n < pixSetTex.width - 8 * stepW && m > 5 * stepH && m < pixSetTex.height - 5 * stepH)
                {
                    tempColor = pixSetTex.GetPixel(n, m);

                    posColorHSV = new ColorHSV(tempColor);
                    tempCount++;
                    pixSetTex.SetPixel(n, m, Color.red);
                }
            }
        }

        // SetPixel changes reach the GPU only through Apply.
        pixSetTex.Apply();

    }

    /// <summary>
    /// more faster and more safer
    /// </summary>
    public void CheckPaper()
    {

        // Here rightPixelCount counts bright sample points; it is overwritten on every call.
        rightPixelCount = 0;
        pixelCount = 0;

        //外围四点
        int xLd = (int)(goTex.width * wRatio);
        // Outer points sit at 30 and 70 percent of the width; for a width of 1280 that gives x of
        // 384 and 896.
        int yLd;

        int xRd = (int)(goTex.width * (1.0f - wRatio));
        int yRd;

        int xLu = (int)(goTex.width * wRatio);
        int yLu;

        int xRu = (int)(goTex.width * (1.0f - wRatio));
        int yRu;

        //内侧四点
        int xLuIn = (int)(goTex.width * (1.0f - wRatio * 1.9f));
        // Inner points use 1.9 times wRatio, 0.57, which puts them at 43 and 57 percent of the
        // width, 550 and 729 for a width of 1280.
        int yLuIn;

        int xRdIn = (int)(goTex.width * wRatio * 1.9f);
        int yRdIn;

        int xLdIn = (int)(goTex.width * (1.0f - wRatio * 1.9f));
        int yLdIn;

        int xRuIn = (int)(goTex.width * (wRatio * 1.9f));
        int yRuIn;



        // Both branches compute the same rows, except that this one sets hRatio to 0.87 after the
        // outer rows. hRatio is a field, so only the first call here uses 0.8 for the outer rows,
        // and every later call in either branch uses 0.87 for all eight. With height 960 and 0.8,
        // the outer rows are 345 and 614 and the inner rows are near 768 and 192.
        if (transform.localScale.z != 1)
        {
            yLd = (int)(goTex.height * (0.45f * hRatio));
            yRd = (int)(goTex.height * (0.45f * hRatio));

            yLu = (int)(goTex.height * (1.0f - 0.45f * hRatio));
            yRu = (int)(goTex.height * (1.0f - 0.45f * hRatio));

            hRatio = 0.87f;

            yLuIn = (int)(goTex.height * hRatio);
            yRdIn = (int)(goTex.height * (1.0f - hRatio));

            yLdIn = (int)(goTex.height * (1.0f - hRatio));
            yRuIn = (int)(goTex.height * hRatio);
        }
        else
        {
            yLd = (int)(goTex.height * (0.45f * hRatio));
            yRd = (int)(goTex.height * (0.45f * hRatio));

            yLu = (int)(goTex.height * (1.0f - 0.45f * hRatio));
            yRu = (int)(goTex.height * (1.0f - 0.45f * hRatio));

            yLuIn = (int)(goTex.height * hRatio);
            yRdIn = (int)(goTex.height * (1.0f - hRatio));

            yLdIn = (int)(goTex.height * (1.0f - hRatio));
            yRuIn = (int)(goTex.height * hRatio);
        }


        // Marks the eight sample points blue once; if a centre-plane upload is also pending, the
        // Apply is left to that path.
        if (setOutPixPlane)
        {

            pixSetTex.SetPixel(xLd, yLd, Color.blue);
            pixSetTex.SetPixel(xRd, yRd, Color.blue);

            pixSetTex.SetPixel(xLu, yLu, Color.blue);
            pixSetTex.SetPixel(xRu, yRu, Color.blue);

            pixSetTex.SetPixel(xLuIn, yLuIn, Color.blue);
            pixSetTex.SetPixel(xRdIn, yRdIn, Color.blue);

            pixSetTex.SetPixel(xLdIn, yLdIn, Color.blue);
            pixSetTex.SetPixel(xRuIn, yRuIn, Color.blue);

            setOutPixPlane = false;
            if (!setCenterPixPlane)
            {
                pixSetTex.Apply();
            }
        }



        Color color1 = goTex.GetPixel(xLd, yLd);
        Color color2 = goTex.GetPixel(xRd, yRd);
        Color color3 = goTex.GetPixel(xLu, yLu);
        Color color4 = goTex.GetPixel(xRu, yRu);
        Color color5 = goTex.GetPixel(xLuIn, yLuIn);
        Color color6 = goTex.GetPixel(xRdIn, yRdIn);
        Color color7 = goTex.GetPixel(xLdIn, yLdIn);
        Color color8 = goTex.GetPixel(xRuIn, yRuIn);

        ColorHSV ch1 = new ColorHSV(color1);
        ColorHSV ch2 = new ColorHSV(color2);
        ColorHSV ch3 = new ColorHSV(color3);
        ColorHSV ch4 = new ColorHSV(color4);
        ColorHSV ch5 = new ColorHSV(color5);
        ColorHSV ch6 = new ColorHSV(color6);
        ColorHSV ch7 = new ColorHSV(color7);
        ColorHSV ch8 = new ColorHSV(color8);

        float h1 = ch1.H;
        float s1 = ch1.S;
        float v1 = ch1.V;

        float h2 = ch2.H;
        float s2 = ch2.S;
        float v2 = ch2.V;

        float h3 = ch3.H;
        float s3 = ch3.S;
        float v3 = ch3.V;

        float h4 = ch4.H;
        float s4 = ch4.S;
        float v4 = ch4.V;

        float h5 = ch5.H;
        float s5 = ch5.S;
        float v5 = ch5.V;

        float h6 = ch6.H;
        float s6 = ch6.S;
        float v6 = ch6.V;

        float h7 = ch7.H;
        float s7 = ch7.S;
        float v7 = ch7.V;

        float h8 = ch8.H;
        float s8 = ch8.S;
        float v8 = ch8.V;

        // The outer four points are tried first; if any is dark, the count restarts on the inner
        // four. Paper counts as present only when all four of one set are brighter than 40 for
        // green lessons or 50 otherwise. For example, outer values of 60, 60, 30 and 60 give 3, so
        // the inner set decides.
        if (colorArray[openedLessonNum - 1] == "green")
        {


            if (v1 > 40)
            {
                rightPixelCount++;
            }
            if (v2 > 40)
            {
                rightPixelCount++;
            }
            if (v3 > 40)
            {
                rightPixelCount++;
            }
            if (v4 > 40)
            {
                rightPixelCount++;
            }

            if (rightPixelCount < 4)
            {
                rightPixelCount = 0;
                if (v5 > 40)
                {
                    rightPixelCount++;
                }
                if (v6 > 40)
                {
                    rightPixelCount++;
                }
                if (v7 > 40)
                {
                    rightPixelCount++;
                }
                if (v8 > 40)
                {
                    rightPixelCount++;
                }
            }
        }
        else
        {

            if (v1 > 50)
            {
                rightPixelCount++;
            }
            if (v2 > 50)
            {
                rightPixelCount++;
            }
            if (v3 > 50)
            {
                rightPixelCount++;
            }
            if (v4 > 50)
            {
                rightPixelCount++;
            }

            if (rightPixelCount < 4)
            {
                rightPixelCount = 0;
                if (v5 > 50)
                {
                    rightPixelCount++;
                }
                if (v6 > 50)
                {
                    rightPixelCount++;
                }
                if (v7 > 50)
                {
                    rightPixelCount++;
                }
                if (v8 > 50)
                {
                    rightPixelCount++;
                }
            }
        }

        //检测范围是否吻合

        if (rightPixelCount >= 4)
        {
            // Paper seen: refill the one-second loss grace.
            tempTime = 1f;

            // Colour matches are recomputed only while paper is seen; otherwise the field keeps
            // its last value for the capture check below.
            rightCenterPixelCount = CheckRightPixelCount();
            // In the adjust phase, colour already found at three or more template points brings up
            // the prompt to move the camera, restarts scanTime at 0 and cancels any running
            // countdown.
            if (scanTime < 1.7f && rightPixelCount >= 4)
            {
                if (rightCenterPixelCount >= 3)
                {
                    adjustText1.GetComponent<Text>().text = "请稍微调整一下摄像头或者移动一下画面";
                    adjustText1.SetActive(true);
                    scanTime = 0;
                    if (countdownText.activeSelf)
                    {
                        //停止正在倒计时的选中音效
                        countdownText.SetActive(false);
                        checkPlane.SetActive(false);
                        timeCountToCapture = 0;
                    }

                }
                //如果中心正确的点数比较大，并且和之前取向差得很大，则可以决定开始
                if (tempRightCenterPixelCount != 0)
                {
                    // A sharp change ends the phase: a previous 30 and a current 15 (30 > 25), or
                    // a previous 2 and a current 25 (20 < 25), jump scanTime to 1.8 and hide the
                    // prompt two seconds later.
                    if (tempRightCenterPixelCount > rightCenterPixelCount + 10 || 10 * tempRightCenterPixelCount < rightCenterPixelCount)
                    {
                        scanTime = 1.8f;
                        adjustText1.GetComponent<Text>().text = "可以了，请对着白纸扫描吧";
                        StartCoroutine(WaitForSecondsToInactive(2f, adjustText1));
                    }
                }
                tempRightCenterPixelCount = rightCenterPixelCount;
                // Returning here skips the capture logic for the whole adjust phase while paper is
                // seen.
                return;
            }
            else
            {
                // After the adjust phase, the focus animation is triggered and the focus sound is
                // played, unless the animator is already in FindPaperAnim.
                if (!focusUI.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("FindPaperAnim"))
                {
                    focusUI.GetComponent<Animator>().SetTrigger("play");

                    StartCoroutine(FocusAudioPlay());

                }
            }

        }
        else
        {
            // Losing the paper while the prompt shows, between 0.5 and 1.7 seconds, ends the phase
            // the same way as a sharp count change.
            if (adjustText1.activeSelf && scanTime > 0.5f && scanTime < 1.7f)
            {
                scanTime = 1.8f;
                adjustText1.GetComponent<Text>().text = "可以了，请对着白纸扫描吧";
                StartCoroutine(WaitForSecondsToInactive(2f, adjustText1));
            }
            // Only after the grace drops below 0 are the animation, countdown and hint cancelled
            // and lockTime restarted.
            if (tempTime >= 0)
            {
                tempTime -= Time.deltaTime;
            }
            else
            {
                if (focusUI.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("FindPaperAnim"))
                {
                    focusUI.GetComponent<Animator>().SetTrigger("stop");
                }
                if (countdownText.activeSelf)
                {
                    //停止正在倒计时的选中音效
                    countdownText.SetActive(false);
                    checkPlane.SetActive(false);
                    timeCountToCapture = 0;
                }
                adjustText2.SetActive(false);

                lockTime = 0;
            }


        }
        lockTime += Time.deltaTime;
        // Capture needs the paper held for more than a second and scanTime past 1.2.
        if (lockTime > 1.0f && scanTime > 1.2)
        {
            // Six or more matches on two calls in a row start the countdown, since the first call
            // only sets tempTimeOfcenter and the second finds it positive; each further qualifying
            // call advances the countdown once.
            if (rightCenterPixelCount >= 6)
            {
                if (tempTimeOfcenter > 0)
                {
                    adjustText2.SetActive(false);
                    CaputrueTarget();
                }
                tempTimeOfcenter = 1f;

            }
            else
            {
                // With fewer matches the grace runs down first; only then is the countdown
                // cancelled and a hint, coloured like the lesson colour, shown saying that colour
                // is not drawn enough.
                if (tempTimeOfcenter > 0f)
                {

                    tempTimeOfcenter -= Time.deltaTime;
                }
                else
                {
                    //正在倒计时的选中音效
                    if (countdownText.activeSelf)
                    {
                        countdownText.SetActive(false);
                        timeCountToCapture = 0;
                    }
                    

                    switch (colorArray[openedLessonNum - 1])
                    {
                        case "red":
                            {
                                colorState = "红色";
                                adjustText2.GetComponent<Text>().color = Color.red;
                                break;
                            }
                        case "blue":
                            {
                                colorState = "蓝色";
                                adjustText2.GetComponent<Text>().color = Color.blue;
                                break;
                            }
                        case "green":
                            {
                                colorState = "绿色";
                                adjustText2.GetComponent<Text>().color = Color.green;
                                break;

                            }
                        default:
                            {
                                colorState = "颜色";
                                adjustText2.GetComponent<Text>().color = Color.black;
                                break;
                            }
                    }
                    adjustText2.GetComponent<Text>().text = colorState + "画的不够多哦";

                    adjustText2.SetActive(true);
                    checkPlane.SetActive(false);
                }
            }
        }
        // Debug readout: bright sample count, centre match count, and hue and value of the four
        // outer samples.
        t1.text = rightPixelCount.ToString() + "   ,  " + rightCenterPixelCount.ToString() + "," + h1 + "," + v1 + "," + h2 + "," + v2 + "," + h3 + "," + v3 + "," + h4 + "," + v4;
    }
    
    /// <summary>
    /// Reads the HSV of the centre pixel of the current frame into the H, S and V fields and
    /// changes nothing else.
    /// </summary>
    public void ColorTest()
    {
        goTex = GetComponent<MeshRenderer>().material.mainTexture as WebCamTexture;
        posColor = goTex.GetPixel((int)(webcamTexture.width * 0.5f), (int)(webcamTexture.height * 0.5f));
        posColorHSV = new ColorHSV(posColor);
    
        H = posColorHSV.H;
        S = posColorHSV.S;
        V = posColorHSV.V;

    }


    /** 拍照抓取目标 **/
    private void CaputrueTarget()
    {
        // Advancing at half speed makes each digit last two seconds: the text shows 3 until the
        // value passes 1, then 2, then 1, and the capture fires once it passes 3, after about six
        // seconds of qualifying calls.
        timeCountToCapture += Time.deltaTime * 0.5f;
        if ((int)(4f - timeCountToCapture) == 1 || (int)(4f - timeCountToCapture) == 2 || (int)(4f - timeCountToCapture) == 3)
        {
            if (tempCountTime != (int)(4f - timeCountToCapture))
            {

                // Digit d plays countDownClip[d - 1], so at least three clips are needed.
                StartCoroutine(CountDownAudioPlay(countDownClip[(int)(4f - timeCountToCapture) - 1]));
            }
        }
        countdownText.GetComponent<Text>().text = ((int)(4f - timeCountToCapture)).ToString();

        countdownText.SetActive(true);


        if (timeCountToCapture > 0.1f)
        {
            ///手动拍照是暂停识别，时间停止，时间到了else拿到
            if (timeCountToCapture > 3 && !isManualCapt)
            {
                // Capture ends scanning: foudTarget stops Update, the camera stops, and a 640 by
                // 360 render of screenShotCam goes to gameManager by SendMessage, which reports an
                // error if no component there has a GetTexture method.
                focusUI.SetActive(false);
                foudTarget = true;
                webcamTexture.Stop();
                checkPlane.SetActive(false);
                countdownText.SetActive(false);
                targetPlane.SetActive(false);
                gameManager.SendMessage("GetTexture", CaptureCamera(screenShotCam.GetComponent<Camera>(), new Rect(0f, 0f, 640, 360)));

                StartCoroutine(ScreenShotAudioPlay());
            }
        }
        // Remembered so the next call can tell whether the digit changed.
        tempCountTime = (int)(4f - timeCountToCapture);
    }

    /// <summary>
    /// Captures at once, at any stage of the scan, and sets isManualCapt so the automatic countdown
    /// cannot capture again before OnEnable.
    /// </summary>
    public void YaoKongQiEnter()
    {
        //可以通过遥控器直接拍照
        isManualCapt = true;

        //其它状态时
        timeCountToCapture = 0;
        focusUI.SetActive(false);
        foudTarget = true;
        webcamTexture.Stop();
        checkPlane.SetActive(false);
        countdownText.SetActive(false);
        targetPlane.SetActive(false);
        // Clears both hint texts, which the automatic capture leaves as they are.
        adjustText1.GetComponent<Text>().text = string.Empty;
        adjustText2.GetComponent<Text>().text = string.Empty;
        gameManager.SendMessage("GetTexture", CaptureCamera(screenShotCam.GetComponent<Camera>(), new Rect(0f, 0f, 640, 360)));

        StartCoroutine(ScreenShotAudioPlay());
    }
    /// <summary>
    /// Renders a capture and drops the returned texture; CaptureCamera still shows shotPlane, and
    /// only ScreenShotAudioPlay hides it again.
    /// </summary>
    public void takePhotoes()
    {
        CaptureCamera(screenShotCam.GetComponent<Camera>(), new Rect(0f, 0f, 640, 360));

    }
    /// <summary>
    /// 获取ScanPlaneObjManager的所有公开字段，并给本脚本中的对应公开对象赋值
    /// </summary>
    private void GetGameObjectFromManager()
    {
        // Only components on this GameObject are searched; with several matches the last one wins,
        // and with none gameObjectManagerComp stays null and the loop below throws.
        foreach (var item in GetComponents<Component>())
        {

            if (item.GetType().Name == "ScanPlaneObjManager")
            {
                gameObjectManagerComp = item;

            }
        }
        //获取ScanPlaneObjManager的公开字段；

        foreach (FieldInfo fieldManager in ((object)gameObjectManagerComp).GetType().GetFields())
        {
            // GetFields with no flags returns public fields only, and fields are matched by name
            // alone; FieldInfo.SetValue throws if the manager's value does not fit this field's
            // type.
            foreach (FieldInfo fieldThis in GetType().GetFields())
            {



                if (fieldManager.Name == fieldThis.Name)
                {
                    {
                        //给本脚本中的公开对象赋值；
                        fieldThis.SetValue(this, fieldManager.GetValue(gameObjectManagerComp));

                    }

                }

            }
        }

    }

    /// <summary>
    /// 截取摄像头画面
    /// </summary>
    /// <param name="camera"></param>
    /// <param name="rect"></param>
    /// <returns></returns>
    Texture2D CaptureCamera(Camera camera, Rect rect)
    {

        // 创建一个RenderTexture对象
        RenderTexture rt = new RenderTexture(640, 360, 24);
        // 临时设置相关相机的targetTexture为rt, 并手动渲染相关相机
        camera.targetTexture = rt;
        // 激活这个rt, 并从中中读取像素。
        camera.Render();
        // ReadPixels copies from the active RenderTexture, so rt must be made active before the
        // read; the rect is in pixels of the 640 by 360 target.
        RenderTexture.active = rt;
        Texture2D screenShot = new Texture2D(640, 360, TextureFormat.RGB24, false);//创建纹理文件
        screenShot.ReadPixels(rect, 0, 0);//读取纹理  

        screenShot.Apply();
        // 重置相关参数，以使用camera继续在屏幕上显示
        camera.targetTexture = null;
        RenderTexture.active = null;
        // The temporary target is destroyed here; the returned Texture2D belongs to the caller,
        // and shotPlane is left visible.
        Destroy(rt);

        shotPlane.SetActive(true);
        return screenShot;

    }

    IEnumerator WaitForSecToCheck()
    {
        yield return new WaitForSeconds(1);
        exmpleAniEnd = true;
    }

    IEnumerator ScreenShotAudioPlay()
    {


        captrueAudioSource.clip = screenShotClip;
        captrueAudioSource.Play();

        // shotPlane stays up for about a hundredth of a second after the shutter sound starts.
        yield return new WaitForSeconds(0.01f);
        shotPlane.SetActive(false);

    }

    IEnumerator FocusAudioPlay()
    {
        // The focus sound never interrupts a clip that is already playing, such as a countdown
        // tick.
        if (!captrueAudioSource.isPlaying)
        {
            captrueAudioSource.clip = focusClip;
            captrueAudioSource.Play();
        }
        yield return null;
    }

    IEnumerator CountDownAudioPlay(AudioClip cdClip)
    {
        // A different clip always replaces the current one and starts, whether or not something
        // was playing; the same clip is restarted only once it has stopped, so a tick in progress
        // is not cut off.
        if (captrueAudioSource.clip != cdClip && captrueAudioSource.isPlaying)
        {
            captrueAudioSource.Stop();
            captrueAudioSource.clip = cdClip;
            captrueAudioSource.Play();
        }
        else if (captrueAudioSource.clip != cdClip && !captrueAudioSource.isPlaying)
        {
            captrueAudioSource.Stop();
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
        yield return new WaitForSeconds(sec);
        // Hides go if it is still active when the delay ends, even if it was shown again during
        // the wait.
        if (go.activeSelf)
        {
            go.SetActive(false);
        }
    }

    /// <summary>
    /// Collects sample points from the transparent (alpha 0) parts of the template. Only every
    /// tenth row is examined, when dvidH reaches 10. A point is taken after a run of 20 transparent
    /// pixels, or at the end of a run longer than 10, and rows must be more than 9 apart from the
    /// last taken row. Points are collected over many frames because of the yields and reach the
    /// shared list only once scaled.
    /// </summary>
    IEnumerator CheckTempletPoint(Texture tep, int order)
    {
        yield return null;
        int tempI = 1;
        int tempJ = 1;
        int dvidW = 0;
        int dvidH = 0;
        int setdvidW = 20;
        int setdvidH = 10;
        int setdvidWt = 9;
        // tep must be a Texture2D that is readable from script; otherwise tep2D is null or
        // GetPixel fails.
        Texture2D tep2D = tep as Texture2D;
        List<Vector2> pts = new List<Vector2>();
        for (int i = 0; i < tep2D.height; i++)
        {
            // dvidH runs from 1 to 10 and is reset after the tenth row, so the sampling rows are i
            // = 9, 19, 29 and so on; dvidW is not cleared between rows, so a transparent run can
            // carry over from the end of one row.
            dvidH++;
            for (int j = 0; j < tep2D.width; j++)
            {
                Color posColor = tep2D.GetPixel(j, i);
                if (posColor.a == 0)
                {
                    // When dvidW is 0, the second test fires on the first transparent pixel of a
                    // run, so a point can also be taken where a run begins.
                    if (dvidW == setdvidW || (dvidW == 0 && i - tempI > setdvidWt))
                    {
                        //上面为左右的连续点，接下来进行终止的切换
                        if (dvidH == setdvidH)
                        {
                            tempI = i;
                            if (dvidW != 0)
                            {
                                dvidW = 0;
                            }
                            yield return null;

                            // x is stored as width - j, mirroring template points left to right;
                            // yielding before each add spreads the work over frames.
                            pts.Add(new Vector2(tep2D.width - j, i));

                        }
                    }
                    dvidW++;



                }
                //否则重新开始计数
                else
                {
                    if (dvidW != 0 && dvidW > setdvidW / 2 && dvidH == setdvidH && i - tempI > setdvidWt)
                    {
                        dvidW = 0;
                        yield return null;
                        pts.Add(new Vector2(tep2D.width - j, i));
                    }
                    dvidW = 0;
                }

            }

            if (dvidH == setdvidH)
            {
                dvidH = 0;
            }

        }

        // Scaling uses the camera size at the moment the search finishes.
        float scaleTimes = (float)webcamTexture.width / (float)tep2D.width;


        // Example with a 1280 by 960 feed and a 640 by 360 template: scaleTimes is 2 and the
        // offset is (960 - 720) / 2 = 120, so point (100, 50) becomes (200, 220).
        if (transform.localScale.z == 1)
        {
            for (int i = 0; i < pts.Count; i++)
            {

                pts[i] = new Vector2((int)(pts[i].x * scaleTimes), (int)(pts[i].y * scaleTimes + (webcamTexture.height - tep2D.height * scaleTimes) / 2));

            }
        }
        else
        {
            // For the squashed plane only the scale is applied, with no vertical offset.
            for (int i = 0; i < pts.Count; i++)
            {

                pts[i] = new Vector2((int)(pts[i].x * scaleTimes), (int)(pts[i].y * scaleTimes));

            }
        }

        // Two searches for one index can run at once if TempletTextureChanged is called again
        // before the first ends; only the first to finish fills the list. Adding to the existing
        // list keeps checkPointList pointing at the filled points.
        if (checkPointLisList[order].Count == 0)
        {
            checkPointLisList[order].AddRange(pts);
        }
        print("order: " + order + "tepWidth: " + tep.width + "  ,  " + checkPointLisList[order].Count);

    }

    /// <summary>
    /// 在扫描视频画面显示模板对应的像素区域
    /// </summary>
    /// <param name="Lvt2"></param>
    /// <returns></returns>
    IEnumerator SetPixelPlane(List<Vector2> Lvt2)
    {
        // Waits ten seconds and then uploads the SetPixel changes made to pixSetTex, including the
        // blue markers that CheckPaper leaves unapplied.
        yield return new WaitForSeconds(10);
        print("pixSetTex!!!!!");
        pixSetTex.Apply();
    }
}
