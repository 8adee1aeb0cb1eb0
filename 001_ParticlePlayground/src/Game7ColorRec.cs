/*
 * Shows a webcam feed on this object's mesh and scans each frame for a white sheet that holds
 * enough of the lesson's colour, then runs a countdown and sends a screenshot to the game manager.
 * Awake copies same-named public fields from a ScanPlaneObjManager component, and OnEnable
 * restarts the camera and resets the timers. Update calls SetPlaneScale, then CheckPaper, which
 * tests eight fixed sample points for brightness and counts template points via
 * CheckRightPixelCount. TempletTextureChanged picks those points, and CheckTempletPoint builds
 * them asynchronously. The timer fields (scanTime, tempTime, lockTime, tempTimeOfcenter) carry
 * state between frames and decide when CaputrueTarget counts down and calls CaptureCamera.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

/***************************************************
 * 
 * ///////////////////// 图片扫描部分相关的逻辑 /////////////////////
 *						  调整画格部分逻辑
 * 
 *//////////////////////////////////////////////////


public class Game7ColorRec : MonoBehaviour
{
    /// <summary>
    /// Set in GetGameObjectFromManager to the component whose type name is ScanPlaneObjManager; its
    /// public fields are copied onto this one.
    /// </summary>
    Component gameObjectManagerComp;

    /// <summary>
    /// The feed that CheckPaper and CheckRightPixelCount read with GetPixel; OnEnable points it at
    /// the same object as webcamTexture.
    /// </summary>
    private WebCamTexture goTex;
    private Texture2D pixSetTex;
    public RenderTexture cameraRt;
    private int posX;
    private int posY;
    private Color posColor;
    private Color tempColor;
    private ColorHSV posColorHSV;
    private float H, S, V;
    bool stopScan = false;
    /// <summary>
    /// Feed width relative to 640, set once in SetPlaneScale; for example, a 1280-wide feed gives
    /// 2.
    /// </summary>
    private float scaleRatio = 0;
    public GameObject pixelSetPlane;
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

    /// <summary>
    /// "Manual" and "Stop" switch off automatic detection in Update, and any other value (null
    /// included) lets CheckPaper run. OnEnable overwrites this when PlayerPrefs holds "Auto" or
    /// "Manual".
    /// </summary>
    public void SetScanMode(string str)
    {
        _scanMode = str;
    }

    /// <summary>
    /// Grid used by the parameterless SetPixelPlane: cell size is texture size divided by these, in
    /// integers, so 1280/30 gives 42 and 960/25 gives 38.
    /// </summary>
    int wS = 30, hS = 25;//横纵等分个数
    private int pixelCount = 0;
    /// <summary>
    /// How many of the four sample points in the currently tested set are bright enough; 4 means a
    /// sheet was found this frame.
    /// </summary>
    private int rightPixelCount = 0;
    /// <summary>
    /// Template points matching the target hue. It is recomputed only on frames where a sheet is
    /// found, so on other frames the lock logic sees the last value.
    /// </summary>
    private int rightCenterPixelCount = 0;
    /// <summary>
    /// Previous paper frame's match count, compared in the adjust phase to spot a sudden change.
    /// </summary>
    private int tempRightCenterPixelCount = 0;


    private bool cameraFound = false;
    private WebCamTexture cameraTexture;
    private WebCamTexture webcamTexture;

    /// <summary>
    /// Set by YaoKongQiEnter; while true, the automatic capture in CaputrueTarget is blocked.
    /// OnEnable clears it.
    /// </summary>
    bool _isManualCapt = false;
    string _scanMode;
    float _recognizability;
    string _openedLessonNumStr = "OpenedLessonNum";
    string _openedLevelNumStr = "OpenedLevelNum";
    /// <summary>
    /// Used as a 1-based index into colorArray, so it must be 1 to 10. A missing key reads as 0,
    /// which would index -1.
    /// </summary>
    int _openedLessonNum;
    int _openedLevelNum;
    public Text t1;
    /// <summary>
    /// Fractions of the feed size for the sample points. At 1280 wide, points 1 and 3 sit at x=384
    /// and points 2 and 4 at x=896.
    /// </summary>
    float wRatio = 0.3f;
    float hRatio = 0.8f;
    List<GameObject> findIconList = new List<GameObject>();

    /// <summary>
    /// Indexed by lesson number minus one; CheckRightPixelCount and CheckPaper compare entries
    /// literally against these exact strings.
    /// </summary>
    string[] colorArray = { "红色", "蓝色", "蓝色", "绿色", "红色", "红绿蓝色", "紫色", "黄色", "green", "green" };
    float pointDis;

    string scanModeStr = "ScanMode";


    #region//A区域扫描参数
    int _screenPartition = 25;//屏幕分割数 
    #endregion

    /// <summary>
    /// Grace timer: set to 1 on each frame with a sheet, and lowered only on frames without one.
    /// The lock is reset only after it drops below 0.
    /// </summary>
    private float tempTime = 0;
    /// <summary>
    /// Becomes 1 after a frame with at least six centre matches. While it stays positive, each
    /// further qualifying frame advances the countdown; it decays on frames that fall short.
    /// </summary>
    private float tempTimeOfcenter = 0;
    /// <summary>
    /// Time since the sheet was locked. CheckPaper adds to it on every call and resets it only when
    /// the grace timer runs out.
    /// </summary>
    private float lockTime = 0;
    /// <summary>
    /// Counts up in Update. Below 1.7 CheckPaper stays in the adjust phase, and setting it to 1.8
    /// skips the rest of that phase.
    /// </summary>
    private float scanTime = 0;
    private float unlockTime = 0;

    private bool firstLock = false;
    private bool secLock = false;
    /// <summary>
    /// Set when a capture happens; Update then returns at once until OnEnable clears it.
    /// </summary>
    private bool foudTarget = false;
    private bool foudPaper = false;
    /// <summary>
    /// Turned on by WaitForSecToCheck one second after enabling; Update scans nothing before that.
    /// </summary>
    private bool exmpleAniEnd = false;
    private bool isSetedOutPixPlane = false;

    /// <summary>
    /// Grows at half real time inside CaputrueTarget; the displayed digit is (int)(4 - value).
    /// </summary>
    float timeCountToCapture = 0;
    bool isSetedCenterPixPlane = true;
    /// <summary>
    /// Set once per component lifetime; OnEnable does not clear it, so later camera restarts keep
    /// the first scale.
    /// </summary>
    bool isPlaneScaleSeted;

    /// <summary>
    /// Last digit shown, so each countdown clip starts only when the digit changes.
    /// </summary>
    int tempCountTime = 0;
    string colorState;
    /// <summary>
    /// Debug switches: when set, CheckPaper marks the eight sample points on pixSetTex once, and
    /// TempletTextureChanged schedules the delayed Apply once.
    /// </summary>
    bool setCenterPixPlane = false;
    bool setOutPixPlane = false;

    /// <summary>
    /// One cached point list per template index 0 to 3. checkPointList refers to one of these same
    /// list objects, so points added later by CheckTempletPoint show up through it.
    /// </summary>
    List<List<Vector2>> checkPointLisList;
    List<Vector2> checkPointList;

    void Awake()
    {
        GetGameObjectFromManager();
    }

    void Start()
    {
        // Read once here; re-enabling does not refresh the lesson. The lists are created here too,
        // so TempletTextureChanged needs Start to have run.
        _openedLessonNum = PlayerPrefs.GetInt(_openedLessonNumStr);
        _openedLevelNum = PlayerPrefs.GetInt(_openedLevelNumStr);
        checkPointList = new List<Vector2>();
        checkPointLisList = new List<List<Vector2>> {
            new List<Vector2>(),
            new List<Vector2>(),
            new List<Vector2>(),
            new List<Vector2>(),
        };
    }

    void OnEnable()
    {
        targetPlane.SetActive(true);
        // With no camera, the lost-camera image is shown and the method returns before resetting
        // timers or creating a texture; Update's device check then keeps scanning off.
        if (WebCamTexture.devices.Length != 0)
        {
            cameraFound = true;
        }
        else
        {
            camerLostImg.SetActive(true);
            return;
        }
        // A stored value other than these two leaves _scanMode as it was, for example as set by
        // SetScanMode.
        if (PlayerPrefs.GetString(scanModeStr) == "Auto")
        {
            _scanMode = "Auto";
        }
        else if (PlayerPrefs.GetString(scanModeStr) == "Manual")
        {
            _scanMode = "Manual";
        }
        // Resetting here makes every enable start again from the adjust phase with no lock or
        // countdown.
        scanTime = 0;
        tempTime = 0;
        lockTime = 0;
        unlockTime = 0;
        firstLock = false;
        secLock = false;
        foudTarget = false;
        _isManualCapt = false;
        timeCountToCapture = 0;
        tempTimeOfcenter = 0;

        focusUI.SetActive(true);

        // The previous texture is stopped and destroyed first, so re-enabling does not leave a
        // second camera stream running.
        if (webcamTexture != null)
        {
            webcamTexture.Stop();
            Destroy(webcamTexture);
        }
        // The requested size is a hint; the device may deliver another one, which SetPlaneScale
        // reads from the first real frame.
        webcamTexture = new WebCamTexture(1280, 960);

        GetComponent<MeshRenderer>().material.mainTexture = webcamTexture;

        pixSetTex = GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
        goTex = GetComponent<MeshRenderer>().material.mainTexture as WebCamTexture;

        webcamTexture.Play();
        StartCoroutine(WaitForSecToCheck());
    }


    #region player control

    void Update()
    {
        // Runs before the device check so the plane scale is fixed as soon as a frame arrives.
        SetPlaneScale();
        if (WebCamTexture.devices.Length == 0 || foudTarget || !webcamTexture.isPlaying || !exmpleAniEnd)
        {
            return;
        }
        // Coming back from Manual or Stop re-shows the focus UI and prompts before checking the
        // sheet.
        if (_scanMode != "Manual" && _scanMode != "Stop")
        {
            if (!focusUI.activeSelf)
            {
                focusUI.SetActive(true);
                adjustText1.gameObject.SetActive(true);
                adjustText2.gameObject.SetActive(true);
            }
            CheckPaper();
        }
        else
        {
            // The reset happens only once, while the focus UI is still visible, so a later switch
            // back to automatic mode restarts the adjust phase cleanly.
            if (focusUI.activeSelf)
            {
                focusUI.SetActive(false);
                adjustText1.gameObject.SetActive(false);
                adjustText2.gameObject.SetActive(false);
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
        // Advances only on frames that passed the guard above.
        scanTime += Time.deltaTime;
    }

    #endregion

    public void SetPlaneScale()
    {
        // Before the first frame the reported width and height are not the feed's real size, so
        // the check waits for didUpdateThisFrame.
        if (!isPlaneScaleSeted && webcamTexture.didUpdateThisFrame)
        {
            isPlaneScaleSeted = true;
            print(webcamTexture.width + "   ,   " + webcamTexture.height);
            // This runs once, on the first Update with a camera frame. A feed of about 16:9 (ratio 1.6–1.8) flattens
            // the plane's z to 0.75. CheckPaper and CheckTempletPoint branch on z != 1 to choose
            // their coordinate mapping. scaleRatio is the feed width relative to 640.
            float ratio = (float)webcamTexture.width / (float)webcamTexture.height;
            scaleRatio = ((float)webcamTexture.width / (float)640);

            // For example, 1280x720 gives 1.78 and flattens the plane, while 1280x960 gives 1.33
            // and leaves z at 1.
            if (1.6f < ratio && ratio < 1.8f)
            {
                print("ratio1.7777:  " + ratio + " ,  " + scaleRatio);
                transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, 0.75f);
            }
        }
    }

    public void TempletTextureChanged(string str)
    {

        var letp = targetPlane.GetComponent<MeshRenderer>().material.mainTexture;

        // Without a template texture, checkPointList keeps the previous selection.
        if (letp == null)
        {
            return;
        }

        // Points are built only once per template index and are cached after that. The scan fills
        // the same list object asynchronously, so checkPointList stays empty after this
        // assignment until the scaled points arrive at once. str must be "0" to "3". A
        // non-numeric value makes int.Parse throw, and a larger number is out of range.
        if (checkPointLisList[int.Parse(str)].Count == 0)
        {
            StartCoroutine(CheckTempletPoint(letp, int.Parse(str)));
        }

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
            default:
                break;
        }
        if (setCenterPixPlane)
        {
            StartCoroutine(SetPixelPlane(checkPointList));
            setCenterPixPlane = false;
        }
        print(checkPointList.Count);
    }

    /// <summary>
    /// Returns how many template points fall in the purple HSV window on the live feed. For lessons
    /// whose colour entry is anything other than that string, every point is skipped and the result
    /// is 0, as it is for a null or empty list.
    /// </summary>
    public int CheckRightPixelCount()
    {
        int rightC = 0;
        if (checkPointList == null)
        {
            return 0;
        }
        for (int i = 0; i < checkPointList.Count; i++)
        {
            // Coordinates were already mapped into feed pixels by CheckTempletPoint and are
            // truncated to integers here.
            posColor = goTex.GetPixel((int)checkPointList[i].x, (int)checkPointList[i].y);
            posColorHSV = new ColorHSV(posColor);

            H = posColorHSV.H;
            S = posColorHSV.S;
            V = posColorHSV.V;

            if (colorArray[_openedLessonNum - 1] == "紫色")
            {
                // All bounds are exclusive, so a pixel with S or V exactly 255, or H exactly 260
                // or 310, is not counted.
                if (posColorHSV.H > 260 && posColorHSV.H < 310 && posColorHSV.S < 255 && posColorHSV.S > 43 && posColorHSV.V > 46 && posColorHSV.V < 255)
                {
                    rightC++;
                }
            }
        }
        print("rightCount: " + rightC);
        return rightC;
    }

    /// <summary>
    /// Paints a red dot on each interior grid node of pixSetTex. At 1280x960 that means nodes with
    /// 336 &lt; w &lt; 944 and 190 &lt; h &lt; 770.
    /// </summary>
    private void SetPixelPlane()
    {
        int i = 0;
        int widthRatio = pixSetTex.width / wS;
        int heightRatio = pixSetTex.height / hS;

        for (int h = 0; h <= pixSetTex.height - heightRatio; h += heightRatio)
        {
            for (int w = 0; w <= pixSetTex.width - widthRatio; w += widthRatio)
            {
                if (h != 0 && w != 0 && w > (8 * widthRatio) && w < (pixSetTex.width - (8 * widthRatio)) && h > (5 * heightRatio) && h < (pixSetTex.height - (5 * heightRatio)))
                {
                    i++;
                    tempColor = pixSetTex.GetPixel(w, h);
                    posColorHSV = new ColorHSV(tempColor);
                    pixSetTex.SetPixel(w, h, Color.red);
                }
            }
        }
        pixSetTex.Apply();
    }

    //检测是否是纸张，通过与等分点与四宫格部分的颜色进行对比来实现
    public void CheckPaper()
    {
        rightPixelCount = 0;
        pixelCount = 0;
        int paperPoint1X, paperPoint1Y, paperPoint2X, paperPoint2Y, paperPoint3X, paperPoint3Y, paperPoint4X, paperPoint4Y;
        int paperPoint5X, paperPoint5Y, paperPoint6X, paperPoint6Y, paperPoint7X, paperPoint7Y, paperPoint8X, paperPoint8Y;

        // At 1280x720 the inner points are at x 384 or 896 and y 259 or 460. Points 5 to 8 sit at
        // x 0.43 or 0.57 of the width, near the top and bottom.
        paperPoint1X = (int)(goTex.width * wRatio);
        paperPoint2X = (int)(goTex.width * (1 - wRatio));
        paperPoint3X = (int)(goTex.width * wRatio);
        paperPoint4X = (int)(goTex.width * (1 - wRatio));
        paperPoint5X = (int)(goTex.width * (1 - wRatio * 1.9f));
        paperPoint6X = (int)(goTex.width * wRatio * 1.9f);
        paperPoint7X = (int)(goTex.width * (1 - wRatio * 1.9f));
        paperPoint8X = (int)(goTex.width * (wRatio * 1.9f));

        if (transform.localScale.z != 1)
        {
            paperPoint1Y = (int)(goTex.height * (0.45f * hRatio));
            paperPoint2Y = (int)(goTex.height * (0.45f * hRatio));
            paperPoint3Y = (int)(goTex.height * (1 - 0.45f * hRatio));
            paperPoint4Y = (int)(goTex.height * (1 - 0.45f * hRatio));
            // hRatio is a field, so after the first call on a flattened plane it stays at 0.87.
            // From then on, points 1 to 4 also use it; at 720 high, y becomes 281 and 438.
            hRatio = 0.87f;
            paperPoint5Y = (int)(goTex.height * hRatio);
            paperPoint6Y = (int)(goTex.height * (1 - hRatio));
            paperPoint7Y = (int)(goTex.height * (1 - hRatio));
            paperPoint8Y = (int)(goTex.height * hRatio);
        }
        else
        {
            paperPoint1Y = (int)(goTex.height * (0.45f * hRatio));
            paperPoint2Y = (int)(goTex.height * (0.45f * hRatio));
            paperPoint3Y = (int)(goTex.height * (1 - 0.45f * hRatio));
            paperPoint4Y = (int)(goTex.height * (1 - 0.45f * hRatio));
            paperPoint5Y = (int)(goTex.height * hRatio);
            paperPoint6Y = (int)(goTex.height * (1 - hRatio));
            paperPoint7Y = (int)(goTex.height * (1 - hRatio));
            paperPoint8Y = (int)(goTex.height * hRatio);
        }

        //画点
        if (setOutPixPlane)
        {
            pixSetTex.SetPixel(paperPoint1X, paperPoint1Y, Color.blue);
            pixSetTex.SetPixel(paperPoint2X, paperPoint2Y, Color.blue);
            pixSetTex.SetPixel(paperPoint3X, paperPoint3Y, Color.blue);
            pixSetTex.SetPixel(paperPoint4X, paperPoint4Y, Color.blue);
            pixSetTex.SetPixel(paperPoint5X, paperPoint5Y, Color.blue);
            pixSetTex.SetPixel(paperPoint6X, paperPoint6Y, Color.blue);
            pixSetTex.SetPixel(paperPoint7X, paperPoint7Y, Color.blue);
            pixSetTex.SetPixel(paperPoint8X, paperPoint8Y, Color.blue);
            setOutPixPlane = false;
            // When the delayed SetPixelPlane coroutine is pending, it uploads the pixels itself,
            // so Apply is skipped here.
            if (!setCenterPixPlane)
            {
                pixSetTex.Apply();
            }
        }

        Color paper1Color = goTex.GetPixel(paperPoint1X, paperPoint1Y);
        Color paper2Color = goTex.GetPixel(paperPoint2X, paperPoint2Y);
        Color paper3Color = goTex.GetPixel(paperPoint3X, paperPoint3Y);
        Color paper4Color = goTex.GetPixel(paperPoint4X, paperPoint4Y);
        Color paper5Color = goTex.GetPixel(paperPoint5X, paperPoint5Y);
        Color paper6Color = goTex.GetPixel(paperPoint6X, paperPoint6Y);
        Color paper7Color = goTex.GetPixel(paperPoint7X, paperPoint7Y);
        Color paper8Color = goTex.GetPixel(paperPoint8X, paperPoint8Y);

        var colorHSV1 = new ColorHSV(paper1Color);
        var colorHSV2 = new ColorHSV(paper2Color);
        var colorHSV3 = new ColorHSV(paper3Color);
        var colorHSV4 = new ColorHSV(paper4Color);
        var colorHSV5 = new ColorHSV(paper5Color);
        var colorHSV6 = new ColorHSV(paper6Color);
        var colorHSV7 = new ColorHSV(paper7Color);
        var colorHSV8 = new ColorHSV(paper8Color);
        float H1 = colorHSV1.H;
        float S1 = colorHSV1.S;
        float V1 = colorHSV1.V;
        float H2 = colorHSV2.H;
        float S2 = colorHSV2.S;
        float V2 = colorHSV2.V;
        float H3 = colorHSV3.H;
        float S3 = colorHSV3.S;
        float V3 = colorHSV3.V;
        float H4 = colorHSV4.H;
        float S4 = colorHSV4.S;
        float V4 = colorHSV4.V;
        float H5 = colorHSV5.H;
        float S5 = colorHSV5.S;
        float V5 = colorHSV5.V;
        float H6 = colorHSV6.H;
        float S6 = colorHSV6.S;
        float V6 = colorHSV6.V;
        float H7 = colorHSV7.H;
        float S7 = colorHSV7.S;
        float V7 = colorHSV7.V;
        float H8 = colorHSV8.H;
        float S8 = colorHSV8.S;
        float V8 = colorHSV8.V;

        // The sheet counts as found when all four inner points pass, or failing that, all four
        // outer ones. Green lessons accept V above 40, others need V above 50.
        if (colorArray[_openedLessonNum - 1] == "green")
        {
            if (V1 > 40)
                rightPixelCount++;
            if (V2 > 40)
                rightPixelCount++;
            if (V3 > 40)
                rightPixelCount++;
            if (V4 > 40)
                rightPixelCount++;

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
            tempTime = 1;
            rightCenterPixelCount = CheckRightPixelCount();
            // Adjust phase. If at least three template points already match, the view likely shows
            // colour before the sheet is in place, so the prompt appears and scanTime restarts at
            // 0.
            if (scanTime < 1.7f && rightPixelCount >= 4)
            {
                if (rightCenterPixelCount >= 3)
                {
                    adjustText1.GetComponent<Text>().text = "请稍微调整一下摄像头或者移动一下画面";
                    adjustText1.gameObject.SetActive(true);
                    scanTime = 0;
                    if (countdownText.activeSelf)
                    {
                        countdownText.SetActive(false);
                        checkPlane.SetActive(false);
                        timeCountToCapture = 0;
                    }
                }

                if (tempRightCenterPixelCount != 0)
                {
                    // A drop of more than 10, or a more than tenfold rise, ends the phase. For
                    // example, 20 to 5 passes because 20 > 15, and 1 to 11 passes because 10 < 11.
                    if (tempRightCenterPixelCount > rightCenterPixelCount + 10 || tempRightCenterPixelCount * 10 < rightCenterPixelCount)
                    {
                        scanTime = 1.8f;
                        adjustText1.GetComponent<Text>().text = "可以了，请对着白纸扫描吧";
                        StartCoroutine(WaitForSecondsToInactive(2, adjustText1));
                    }
                }
                tempRightCenterPixelCount = rightCenterPixelCount;
                // Returning here skips the lock timers and the debug readout during the adjust
                // phase.
                return;
            }
            // The focus animation and sound start only if that state isn't already playing, so
            // they don't restart every frame.
            if (!focusUI.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("FindPaperAnim"))
            {
                focusUI.GetComponent<Animator>().SetTrigger("play");
                StartCoroutine(FocusAudioPlay());
            }

        }
        else
        {
            // Losing the sheet while the adjust prompt is up, between 0.5 and 1.7 seconds, also
            // ends the adjust phase.
            if (adjustText1.activeSelf && scanTime > 0.5f && scanTime < 1.7f)
            {
                scanTime = 1.8f;
                adjustText1.GetComponent<Text>().text = "可以了，请对着白纸扫描吧";
                StartCoroutine(WaitForSecondsToInactive(2, adjustText1));
            }
            // With tempTime set to 1 on the last paper frame, about a second without a sheet
            // passes before the animation, the countdown and the lock are reset.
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
                    countdownText.SetActive(false);
                    checkPlane.SetActive(false);
                    timeCountToCapture = 0;
                }
                adjustText2.SetActive(false);
                lockTime = 0;
            }
        }

        // This runs on frames with and without a sheet, so the lock keeps growing through the
        // grace period.
        lockTime += Time.deltaTime;
        if (lockTime > 1 && scanTime > 1.2)
        {
            // Six matches are needed for capture. The first qualifying frame only arms
            // tempTimeOfcenter, and the countdown begins on the next one.
            if (rightCenterPixelCount >= 6)
            {
                if (tempTimeOfcenter > 0)
                {
                    adjustText2.SetActive(false);
                    CaputrueTarget();
                }
                tempTimeOfcenter = 1;

            }
            else
            {
                if (tempTimeOfcenter > 0)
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
                    // Picks the prompt's colour word and text colour from the lesson's entry,
                    // falling back to black for entries not listed.
                    if (colorArray[_openedLessonNum - 1] == "red")
                    {
                        colorState = "红色";
                        adjustText2.GetComponent<Text>().color = Color.red;
                    }
                    else if (colorArray[_openedLessonNum - 1] == "blue")
                    {
                        colorState = "蓝色";
                        adjustText2.GetComponent<Text>().color = Color.blue;
                    }
                    else if (colorArray[_openedLessonNum - 1] == "green")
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

        // Debug readout: both counts, then H and V for the four inner sample points.
        t1.text = rightPixelCount.ToString() + "   ,  " + rightCenterPixelCount.ToString() + "," + H1 + "," + V1 + "," + H2 + "," + V2 + "," + H3 + "," + V3 + "," + H4 + "," + V4;
    }

    #region takePhoto
    /// <summary>
    /// Re-reads goTex from the material and stores the feed's centre pixel in the H, S and V
    /// fields; at 1280x960 that is pixel (640, 480).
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

    /// <summary>
    /// 单击拍摄屏幕图片
    /// </summary>
    private void CaputrueTarget()
    {
        // Called on each qualifying frame. Digit 3 shows while the value is up to 1, 2 up to 2,
        // and 1 up to 3, so each lasts two real seconds and capture fires after six.
        timeCountToCapture += Time.deltaTime * 0.5f;

        if ((int)(4 - timeCountToCapture) == 1 || (int)(4 - timeCountToCapture) == 2 || (int)(4 - timeCountToCapture) == 3)
        {
            if (tempCountTime != (int)(4 - timeCountToCapture))
            {
                // The digit selects the clip, so digit 3 plays countDownClip[2], and the array
                // needs at least three entries.
                StartCoroutine(CountDownAudioPlay(countDownClip[((int)(4 - timeCountToCapture) - 1)]));
            }
        }
        countdownText.GetComponent<Text>().text = ((int)(4 - timeCountToCapture)).ToString();
        countdownText.SetActive(true);
        if (timeCountToCapture > 0.1f)
        {
            // Capture stops the camera and sets foudTarget, so Update does nothing more until
            // OnEnable. The 640x360 shot goes to the game manager through SendMessage
            // "GetTexture".
            if (timeCountToCapture > 3 && !_isManualCapt)
            {
                focusUI.SetActive(false);
                foudTarget = true;
                webcamTexture.Stop();
                checkPlane.SetActive(false);
                countdownText.SetActive(false);
                targetPlane.SetActive(false);
                gameManager.SendMessage("GetTexture", CaptureCamera(screenShotCam.GetComponent<Camera>(), new Rect(0, 0, 640, 360)));

                StartCoroutine(ScreenShotAudioPlay());
            }
        }
        tempCountTime = (int)(4 - timeCountToCapture);


    }

    /// <summary>
    /// Immediate capture with no countdown. It also clears both prompt texts, and the flag it sets
    /// keeps CaputrueTarget from capturing again.
    /// </summary>
    public void YaoKongQiEnter()
    {
        _isManualCapt = true;
        timeCountToCapture = 0;
        focusUI.SetActive(false);
        foudTarget = true;
        webcamTexture.Stop();
        checkPlane.SetActive(false);
        countdownText.SetActive(false);
        targetPlane.SetActive(false);
        adjustText1.GetComponent<Text>().text = string.Empty;
        adjustText2.GetComponent<Text>().text = string.Empty;
        gameManager.SendMessage("GetTexture", CaptureCamera(screenShotCam.GetComponent<Camera>(), new Rect(0, 0, 640, 360)));
        StartCoroutine(ScreenShotAudioPlay());
    }


    /// <summary>
    /// 拍摄摄像头全图
    /// </summary>
    public void takePhotoes()
    {
        // The returned texture is dropped. CaptureCamera still turns shotPlane on, and nothing
        // here starts ScreenShotAudioPlay to hide it.
        CaptureCamera(screenShotCam.GetComponent<Camera>(), new Rect(0, 0, 640, 360));
    }
    #endregion

    /// <summary>
    /// Runs in Awake so the copied references exist before OnEnable uses them. Throws if no
    /// ScanPlaneObjManager component is present, or if a same-named field has a type that cannot be
    /// assigned.
    /// </summary>
    private void GetGameObjectFromManager()
    {
        foreach (var item in GetComponents<Component>())
        {
            // Matched by type name only; if several match, the last one found wins.
            if (item.GetType().Name == "ScanPlaneObjManager")
            {
                gameObjectManagerComp = item;
            }
        }
        foreach (var item in gameObjectManagerComp.GetType().GetFields())
        {
            foreach (var itemSelf in this.GetType().GetFields())
            {
                // Copies every public field whose name appears on both types.
                if (item.Name == itemSelf.Name)
                {
                    itemSelf.SetValue(this, item.GetValue(gameObjectManagerComp));
                }
            }
        }
    }

    //拍摄一张图片
    private Texture2D CaptureCamera(Camera camera, Rect rect)
    {
        // 创建一个RenderTexture对象
        RenderTexture rt = new RenderTexture(640, 360, 24);
        // 临时设置相关相机的targetTexture为rt, 并手动渲染相关相机
        camera.targetTexture = rt;
        // Renders once into the temporary 640x360 target; rect must fit inside that size.
        camera.Render();

        // 激活这个rt, 并从中中读取像素。
        RenderTexture.active = rt;
        // ReadPixels copies from RenderTexture.active, so the target must be made active before
        // this call.
        Texture2D screenShot = new Texture2D(640, 360, TextureFormat.RGB24, false);
        screenShot.ReadPixels(rect, 0, 0);
        screenShot.Apply();

        // 重置相关参数，以使用camera继续在屏幕上显示
        camera.targetTexture = null;
        RenderTexture.active = null; //很重要，GPU和CPU就靠这个切换，把之前设置的激活的RenderTexture拿掉，下面才能把rt release掉 
        // The caller owns the returned Texture2D; only the temporary render target is destroyed
        // here.
        Destroy(rt);

        // shotPlane works as a flash; ScreenShotAudioPlay hides it again shortly after.
        shotPlane.SetActive(true);
        return screenShot;


    }

    IEnumerator WaitForSecToCheck()
    {
        yield return new WaitForSeconds(1f);
        // Until this runs, Update returns early, leaving time for the example animation.
        exmpleAniEnd = true;
    }

    IEnumerator ScreenShotAudioPlay()
    {
        captrueAudioSource.clip = screenShotClip;
        captrueAudioSource.Play();

        yield return new WaitForSeconds(0.01f);
        // Hides the flash after one short wait while the shutter sound keeps playing.
        shotPlane.SetActive(false);
    }

    IEnumerator FocusAudioPlay()
    {
        // Does not interrupt a clip already playing, such as a countdown beep.
        if (!captrueAudioSource.isPlaying)
        {
            captrueAudioSource.clip = focusClip;
            captrueAudioSource.Play();
        }
        yield return null;
    }

    IEnumerator CountDownAudioPlay(AudioClip cdClip)
    {

        // Net effect across the branches: a different clip always replaces the current one and
        // starts, while the same clip restarts only if it has stopped.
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
        // Hides the object after the delay even if it was shown again with new text in the
        // meantime.
        if (go.activeSelf) {
            go.SetActive (false);
        }
    }

    /// <summary>
    /// Fills checkPointLisList[order] with sample points taken from the transparent area of the
    /// template. The first yield defers the scan by one frame. The points reach the shared list
    /// only once scaled.
    /// </summary>
    IEnumerator CheckTempletPoint(Texture tep, int order)
    {
        yield return null;
        // tempI is the row of the last point; a point that starts a fresh transparent run needs
        // more than setdvidWt rows since then.
        int tempI = 1;
        int tempJ = 1;
        int dvidW = 0;
        int dvidH = 0;
        int setdvidW = 20;
        int setdvidH = 10;
        int setdvidWt = 9;

        Texture2D tep2D = tep as Texture2D;
        List<Vector2> pts = new List<Vector2>();

        for (int i = 0; i < tep2D.height; i++)
        {
            // dvidH cycles 1 to 10, so only rows 9, 19, 29 and so on can add points.
            dvidH += 1;
            for (int j = 0; j < tep2D.width; j++)
            {
                Color posColor = tep2D.GetPixel(j, i);
                if (posColor.a == 0)
                {

                    // dvidW counts consecutive transparent pixels and is not reset at a new row. A
                    // point is taken at every 20th pixel of a run, or at a run's start once more
                    // than nine rows have passed.
                    if (dvidW == setdvidW || (dvidW == 0 && i - tempI > setdvidWt))
                    {
                        if (dvidH == setdvidH)
                        {
                            tempI = i;

                            if (dvidW != 0)
                            {
                                dvidW = 0;
                            }

                            // Yielding per added point spreads the scan over many frames. Points
                            // are collected locally, so CheckRightPixelCount never sees a
                            // partial, unscaled set.
                            yield return null;
                            // x is mirrored, so the template's column j becomes width minus j.
                            pts.Add(new Vector2(tep2D.width - j, i));
                        }
                    }
                    dvidW += 1;

                }
                else
                {
                    // When an opaque pixel ends a run longer than 10 on a sample row, a point is
                    // also added at the run's end.
                    if (dvidW != 0 && dvidW > (setdvidW / 2) && dvidH == setdvidH && i - tempI > setdvidWt)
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


        // The template must be a readable Texture2D for the cast and GetPixel to work. For a
        // 640x360 template on a 1280x960 feed, the scale is 2.
        float scaleTimes = (float)webcamTexture.width / (float)tep2D.width;
        if (transform.localScale.z == 1)
        {
            for (int i = 0; i < pts.Count; i++)
            {
                // With z at 1, the template is centred vertically: (960 - 720) / 2 = 120, so a
                // point (100, 9) becomes (200, 138).
                pts[i] = new Vector2((int)(pts[i].x * scaleTimes),
                                                                       (int)(pts[i].y * scaleTimes + (webcamTexture.height - tep2D.height * scaleTimes) / 2));
            }

        }
        else
        {
            for (int i = 0; i < pts.Count; i++)
            {
                // A flattened 16:9 plane has no vertical offset; at 1280x720 the points are simply
                // doubled.
                pts[i] = new Vector2((int)(pts[i].x * scaleTimes),
                                                          (int)(pts[i].y * scaleTimes));
            }
        }

        // If two scans for the same index overlap, only the first one to finish fills the list,
        // and the other's points are dropped.
        if (checkPointLisList[order].Count == 0)
        {
            checkPointLisList[order].AddRange(pts);
        }
    }

    /// <summary>
    /// Ten seconds after being scheduled, uploads pending SetPixel edits on pixSetTex, since those
    /// edits appear only after Apply.
    /// </summary>
    IEnumerator SetPixelPlane(List<Vector2> Lvt2)
    {
        yield return new WaitForSeconds(10);
        print("pixSetTex!!!!!");


        pixSetTex.Apply();

    }

}
