/*
 * Shows a live webcam feed on this object's mesh and checks each frame whether a sheet of paper
 * fills the view. It then counts how many template points on the paper show the current lesson's
 * colour. When enough points stay matched, it runs an audio countdown and captures a 640×360
 * render from screenShotCam, which it passes to gameManager through SendMessage("GetTexture").
 * Awake copies public fields from a sibling ScanPlaneObjManager, OnEnable starts the camera,
 * TempletTextureChanged picks the point list, and Update calls CheckPaper once a one-second delay
 * has passed. After either capture path sets foudTarget, scanning stays halted until OnEnable
 * clears it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Reflection;

public class Game4ColorRec : MonoBehaviour
{
    public RenderTexture cameraRt;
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
    /// Set only by YaoKongQiEnter and cleared in OnEnable. While it is true, CaputrueTarget still
    /// shows the countdown but never captures.
    /// </summary>
    bool isManualCapt;
    /// <summary>
    /// Holds "Auto", "Manual" or "Stop". Update pauses scanning only for "Manual" and "Stop", so
    /// any other value, including the initial null when the stored preference is neither, scans
    /// automatically.
    /// </summary>
    string scanMode;
    float recognizability;

    Component gameObjectManagerComp;

    string openedLessonNumStr = "OpenedLessonNum";
    string openedLevelNumStr = "OpenedLevelNum";
    /// <summary>
    /// Used as a 1-based index into colorArray (lesson − 1), so it must be 1 to 10 when CheckPaper
    /// runs. PlayerPrefs.GetInt returns 0 for a missing key.
    /// </summary>
    int openedLessonNum;
    int openedLevelNum;

    bool cameraFound;
    WebCamTexture cameraTexture;
    WebCamTexture webcamTexture;
    /// <summary>
    /// Same texture as webcamTexture, read back from the material. All live pixel sampling goes
    /// through it.
    /// </summary>
    WebCamTexture goTex;
    /// <summary>
    /// Canvas for the debug marks drawn by SetPixelPlane and CheckPaper. The marks appear only
    /// after Apply.
    /// </summary>
    Texture2D pixSetTex;

    int posX;
    int posY;
    Color posColor;
    Color tempColor;
    ColorHSV posColorHSV;

    float H;
    float S;
    float V;

    bool stopScan;
    float scaleRatio;
    /// <summary>
    /// SetPixelPlane splits pixSetTex into a grid of wS × hS cells (30 × 25).
    /// </summary>
    int wS = 30;
    int hS = 25;
    /// <summary>
    /// Fractions of the frame where CheckPaper places its brightness probes. CheckPaper raises
    /// hRatio to 0.87 on a widescreen plane, and it keeps that value afterwards.
    /// </summary>
    float wRatio = 0.3f;
    float hRatio = 0.8f;
    int pixelCount;
    int rightPixelCount;
    int rightCenterPixelCount;
    /// <summary>
    /// Centre match count from the previous calibration frame, compared in CheckPaper to detect a
    /// sharp change.
    /// </summary>
    int tempRightCenterPixelCount;
    int screenPartition = 25;
    float pointDis;
    List<GameObject> findIconList = new List<GameObject>();
    public Text t1;
    /// <summary>
    /// One-second grace timer. It is set to 1 while paper is seen and counts down while it is not,
    /// so a short miss does not reset the lock.
    /// </summary>
    float tempTime;
    /// <summary>
    /// Same grace idea for the centre-colour test. It also means CaputrueTarget first runs on the
    /// second qualifying frame in a row.
    /// </summary>
    float tempTimeOfcenter;
    /// <summary>
    /// Grows every scanned frame and is zeroed only when tempTime runs out. The countdown needs it
    /// above 1.
    /// </summary>
    float lockTime;
    /// <summary>
    /// Seconds since scanning (re)started. Below 1.7 CheckPaper is in its calibration phase.
    /// </summary>
    float scanTime;
    float unlockTime;
    bool firstLock;
    bool secLock;
    bool foudTarget;
    bool foudPaper;
    bool exmpleAniEnd;
    bool isSetedCenterPixPlane = true;
    bool isSetedOutPixPlane;
    /// <summary>
    /// Grows at half real-time speed in CaputrueTarget. Capture happens once it passes 3, after
    /// about six seconds of held matches.
    /// </summary>
    float timeCountToCapture;
    bool isPlaneScaleSeted;
    /// <summary>
    /// Last countdown digit shown, so each digit's clip starts only once.
    /// </summary>
    int tempCountTime;
    string colorState;

    bool setCenterPixPlane;
    bool setOutPixPlane;

    /// <summary>
    /// Lesson colour table, indexed by openedLessonNum − 1. Only "red", "green" and "blue" occur.
    /// </summary>
    string[] colorArray = { "red", "green", "blue", "green", "red", "green", "green", "green", "green", "green" };

    /// <summary>
    /// One point list per template index 0–3, each filled once by CheckTempletPoint. checkPointList
    /// refers to whichever list is current.
    /// </summary>
    List<List<Vector2>> checkPointLisList;
    List<Vector2> checkPointList;
    string scanModeStr = "ScanMode";

    /// <summary>
    /// The public fields must come from ScanPlaneObjManager before anything reads them, so the copy
    /// runs first. Without that component on this object, the copy throws on a null reference.
    /// </summary>
    void Awake()
    {
        GetGameObjectFromManager();
        checkPointList = new List<Vector2>();
        // Four empty lists, so TempletTextureChanged can index 0–3 and test Count before any
        // points exist.
        checkPointLisList = new List<List<Vector2>>(){new List<Vector2>(),
        new List<Vector2>(),
        new List<Vector2>(),
        new List<Vector2>()};
    }
    void Start()
    {
        // Read once here. Re-enabling the object does not reload these values.
        openedLessonNum = PlayerPrefs.GetInt(openedLessonNumStr);
        openedLevelNum = PlayerPrefs.GetInt(openedLevelNumStr);
    }

    void OnEnable()
    {
        targetPlane.SetActive(true);
        // With no camera device, it shows camerLostImg and returns before a WebCamTexture is
        // created, so the timers and scan mode keep their old values.
        if (WebCamTexture.devices.Length != 0)
        {
            cameraFound = true;
        }
        else
        {
            camerLostImg.SetActive(true);
            return;
        }
        if (PlayerPrefs.GetString(scanModeStr) == "Auto")
        {
            scanMode = "Auto";
        }
        else if (PlayerPrefs.GetString(scanModeStr) == "Manual")
        {
            scanMode = "Manual";
        }
        scanTime = 0;
        tempTime = 0;
        lockTime = 0;
        unlockTime = 0;
        firstLock = false;
        secLock = false;
        foudTarget = false;
        isManualCapt = false;
        timeCountToCapture = 0;
        tempTimeOfcenter = 0;
        focusUI.SetActive(true);
        // A texture from an earlier enable is stopped and destroyed first. 1280×960 is only a
        // requested size, so SetPlaneScale reads the real size from the first delivered frame.
        if (webcamTexture != null)
        {
            webcamTexture.Stop();
            Destroy(webcamTexture);
        }
        webcamTexture = new WebCamTexture(1280, 960);
        GetComponent<MeshRenderer>().material.mainTexture = webcamTexture;
        pixSetTex = GetComponent<MeshRenderer>().material.mainTexture as Texture2D;
        goTex = GetComponent<MeshRenderer>().material.mainTexture as WebCamTexture;
        webcamTexture.Play();
        // Sets exmpleAniEnd after one second. The flag is never cleared, so on later enables
        // scanning is not held back by this wait.
        StartCoroutine(WaitForSecToCheck());
    }

    void OnDisable()
    {
        if (webcamTexture != null)
        {
            webcamTexture.Stop();
        }
    }

    void Update()
    {
        // Runs before the device check so the plane scale is fixed on the first frame the camera
        // delivers.
        SetPlaneScale();
        if (WebCamTexture.devices.Length == 0)
        {
            return;
        }
        // After a capture, every frame returns here until OnEnable clears foudTarget.
        if (foudTarget)
        {
            return;
        }

        if (webcamTexture.isPlaying && exmpleAniEnd)
        {
            if (scanMode == "Manual" || scanMode == "Stop")
            {
                // focusUI still being active marks the frame the mode switched. The reset runs
                // only then, and later paused frames do nothing.
                if (focusUI.activeSelf)
                {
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
                if (!focusUI.activeSelf)
                {
                    focusUI.SetActive(true);
                    adjustText1.SetActive(true);
                    adjustText2.SetActive(true);
                }
                CheckPaper();
            }
            // scanTime keeps advancing while paused. A return to Auto after more than 1.7 s in
            // Manual therefore skips the calibration phase.
            scanTime += Time.deltaTime;
        }

    }

    /// <summary>
    /// Switches between "Auto", "Manual" and "Stop" at runtime without touching PlayerPrefs.
    /// </summary>
    public void SetScanMode(string str)
    {
        scanMode = str;
    }

    /// <summary>
    /// Runs once, on the first frame the camera delivers. The flag is never cleared, so later
    /// enables keep the first result.
    /// </summary>
    public void SetPlaneScale()
    {
        if (!isPlaneScaleSeted && webcamTexture.didUpdateThisFrame)
        {
            isPlaneScaleSeted = true;
            print(webcamTexture.width + "   ,   " + webcamTexture.height);
            // For example, 1280×720 gives 1.78, which lies inside 1.6–1.8, so z becomes 0.75. A
            // 1280×960 feed gives 1.33 and leaves the scale alone. CheckPaper and
            // CheckTempletPoint test z against 1 to choose the widescreen layout.
            float ratio = (float)webcamTexture.width / webcamTexture.height;
            // Camera width relative to 640, for example 2 for 1280. It is only printed here.
            scaleRatio = webcamTexture.width / 640.0f;
            if (1.6f < ratio && ratio < 1.8f)
            {
                print("ratio1.7777:  " + ratio + " ,  " + scaleRatio);
                transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y, 0.75f);

            }
            else if (1.2f < ratio && ratio < 1.4f)
            {
            }
        }
    }

    /// <summary>
    /// str must be "0" to "3". Points are built once per template in a coroutine, and
    /// checkPointList holds the same list object, so the points, added only once scaled, become
    /// visible without another call.
    /// </summary>
    public void TempletTextureChanged(string str)
    {
        // The template texture must already be on targetPlane. If it is null, the call returns and
        // the current list stays selected.
        Texture tempTexture = targetPlane.GetComponent<MeshRenderer>().material.mainTexture;
        if (tempTexture == null) { return; }
        // A non-numeric string makes int.Parse throw, and an index outside 0–3 throws here, before
        // the switch. A string such as "00" parses to 0 but reaches the default case, leaving
        // checkPointList unchanged. A second call before the build finishes starts another
        // coroutine, whose result the Count guard at its end discards.
        if (checkPointLisList[int.Parse(str)].Count == 0)
        {
            StartCoroutine(CheckTempletPoint(tempTexture, int.Parse(str)));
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
            default: break;
        }
        // One-shot: schedules the delayed Apply of debug marks and clears the request.
        if (setCenterPixPlane)
        {
            StartCoroutine(SetPixelPlane(checkPointList));
            setCenterPixPlane = false;
        }

        print(checkPointList.Count);
    }

    /// <summary>
    /// Samples the live frame at every current template point, already in webcam pixel coordinates,
    /// and counts those inside the lesson colour's HSV box. All bounds are exclusive. H is compared
    /// to values up to 360, and S and V to 255. Returns 0 when no list is set.
    /// </summary>
    public int CheckRightPixelCount()
    {
        int rightCount = 0;
        if (checkPointList == null) { return 0; }
        for (int i = 0; i < checkPointList.Count; i++)
        {
            posColor = goTex.GetPixel((int)checkPointList[i].x, (int)checkPointList[i].y);
            posColorHSV = new ColorHSV(posColor);
            H = posColorHSV.H;
            S = posColorHSV.S;
            V = posColorHSV.V;

            // && binds tighter than ||, so the hue test is H above 330 or 0 < H < 30, and the S
            // and V limits apply to both. For example, H 350 with S and V at 100 counts, while a
            // hue of exactly 0 does not.
            if (colorArray[openedLessonNum - 1] == "red")
            {
                if ((posColorHSV.H > 330 || posColorHSV.H < 30 && posColorHSV.H > 0)
                     && posColorHSV.S < 255 && posColorHSV.S > 43 && posColorHSV.V > 46 && posColorHSV.V < 255)
                {
                    rightCount++;
                }
            }
            else if (colorArray[openedLessonNum - 1] == "blue")
            {
                if (posColorHSV.H > 180 && posColorHSV.H < 248 && posColorHSV.H > 0
                    && posColorHSV.S < 255 && posColorHSV.S > 43 && posColorHSV.V > 46 && posColorHSV.V < 255)
                {
                    rightCount++;
                }
            }
            else if (colorArray[openedLessonNum - 1] == "green")
            {
                // Green uses lower saturation and value floors (20 and 30) than red and blue (43
                // and 46).
                if (posColorHSV.H > 70 && posColorHSV.H < 170 && posColorHSV.H > 0
                    && posColorHSV.S < 255 && posColorHSV.S > 20 && posColorHSV.V > 30 && posColorHSV.V < 255)
                {
                    rightCount++;
                }
            }

        }
        print("rightCount: " + rightCount);
        return rightCount;
    }

    /// <summary>
    /// Marks interior grid nodes of pixSetTex red, skipping nodes within 8 cells of the left and
    /// right edges and 5 of the top and bottom. For 1280×960, cells are 42×38 px, so marks fall
    /// strictly between x 336 and 944 and y 190 and 770.
    /// </summary>
    private void SetPixelPlane()
    {
        int count = 0;
        int tempW = pixSetTex.width / wS;
        int tempH = pixSetTex.height / hS;
        for (int h = 0; h <= pixSetTex.height - tempH; h += tempH)
        {
            for (int w = 0; w <= pixSetTex.width - tempW; w += tempW)
            {
                if (h != 0 && w != 0 && w > 8 * tempW && w < pixSetTex.width - 8 * tempW && h > 5 * tempH && h < pixSetTex.height - 5 * tempH)
                {
                    count++;
                    tempColor = pixSetTex.GetPixel(w, h);
                    posColorHSV = new ColorHSV(tempColor);
                    pixSetTex.SetPixel(w, h, Color.red);
                }

            }
        }
        pixSetTex.Apply();
    }

    /// <summary>
    /// Runs on each Auto frame. Eight brightness probes decide whether paper is present, and that
    /// result drives calibration, the focus animation, the lock timers and the countdown.
    /// </summary>
    public void CheckPaper()
    {
        rightPixelCount = 0;
        pixelCount = 0;
        int checkPosX1, checkPosY1;
        int checkPosX2, checkPosY2;
        int checkPosX3, checkPosY3;
        int checkPosX4, checkPosY4;
        int checkPosX5, checkPosY5;
        int checkPosX6, checkPosY6;
        int checkPosX7, checkPosY7;
        int checkPosX8, checkPosY8;

        // Probes 1–4 form an inner rectangle, and probes 5–8 sit nearer the centre in x but
        // further out in y. For 1280×960 with the starting ratios, 1–4 lie at x 384/896 and y
        // 345/614, and 5–8 at x 550/729 and y 192/768.
        checkPosX1 = (int)(goTex.width * wRatio);
        checkPosY1 = (int)(goTex.height * (0.45f * hRatio));
        checkPosX2 = (int)(goTex.width * (1 - wRatio));
        checkPosY2 = (int)(goTex.height * (0.45f * hRatio));
        checkPosX3 = (int)(goTex.width * wRatio);
        checkPosY3 = (int)(goTex.height * (1 - 0.45f * hRatio));
        checkPosX4 = (int)(goTex.width * (1 - wRatio));
        checkPosY4 = (int)(goTex.height * (1 - 0.45f * hRatio));
        checkPosX5 = (int)(goTex.width * (1 - wRatio * 1.9f));
        checkPosY5 = (int)(goTex.height * hRatio);
        checkPosX6 = (int)(goTex.width * wRatio * 1.9f);
        checkPosY6 = (int)(goTex.height * (1 - hRatio));
        checkPosX7 = (int)(goTex.width * (1 - wRatio * 1.9f));
        checkPosY7 = (int)(goTex.height * (1 - hRatio));
        checkPosX8 = (int)(goTex.width * (wRatio * 1.9f));
        checkPosY8 = (int)(goTex.height * hRatio);

        // On a widescreen plane, probes 5–8 move to 87% and 13% of the height. hRatio is a field,
        // so later calls also place probes 1–4 at 0.45 × 0.87 = 0.39 of the height instead of
        // 0.36.
        if (transform.localScale.z != 1f)
        {
            hRatio = 0.87f;
            checkPosY5 = (int)(goTex.height * hRatio);
            checkPosY6 = (int)(goTex.height * (1 - hRatio));
            checkPosY7 = (int)(goTex.height * (1 - hRatio));
            checkPosY8 = (int)(goTex.height * hRatio);
        }

        // Debug marks are drawn once. If the centre marks are also pending, that coroutine does
        // the Apply.
        if (setOutPixPlane)
        {

            pixSetTex.SetPixel(checkPosX1, checkPosY1, Color.blue);
            pixSetTex.SetPixel(checkPosX2, checkPosY2, Color.blue);
            pixSetTex.SetPixel(checkPosX3, checkPosY3, Color.blue);
            pixSetTex.SetPixel(checkPosX4, checkPosY4, Color.blue);
            pixSetTex.SetPixel(checkPosX5, checkPosY5, Color.blue);
            pixSetTex.SetPixel(checkPosX6, checkPosY6, Color.blue);
            pixSetTex.SetPixel(checkPosX7, checkPosY7, Color.blue);
            pixSetTex.SetPixel(checkPosX8, checkPosY8, Color.blue);

            setOutPixPlane = false;
            if (!setCenterPixPlane)
            {
                pixSetTex.Apply();
            }
        }

        Color posColor1 = goTex.GetPixel(checkPosX1, checkPosY1);
        Color posColor2 = goTex.GetPixel(checkPosX2, checkPosY2);
        Color posColor3 = goTex.GetPixel(checkPosX3, checkPosY3);
        Color posColor4 = goTex.GetPixel(checkPosX4, checkPosY4);
        Color posColor5 = goTex.GetPixel(checkPosX5, checkPosY5);
        Color posColor6 = goTex.GetPixel(checkPosX6, checkPosY6);
        Color posColor7 = goTex.GetPixel(checkPosX7, checkPosY7);
        Color posColor8 = goTex.GetPixel(checkPosX8, checkPosY8);

        ColorHSV posColorHSV1 = new ColorHSV(posColor1);
        ColorHSV posColorHSV2 = new ColorHSV(posColor2);
        ColorHSV posColorHSV3 = new ColorHSV(posColor3);
        ColorHSV posColorHSV4 = new ColorHSV(posColor4);
        ColorHSV posColorHSV5 = new ColorHSV(posColor5);
        ColorHSV posColorHSV6 = new ColorHSV(posColor6);
        ColorHSV posColorHSV7 = new ColorHSV(posColor7);
        ColorHSV posColorHSV8 = new ColorHSV(posColor8);

        float H1 = posColorHSV1.H;
        float S1 = posColorHSV1.S;
        float V1 = posColorHSV1.V;
        float H2 = posColorHSV2.H;
        float S2 = posColorHSV2.S;
        float V2 = posColorHSV2.V;
        float H3 = posColorHSV3.H;
        float S3 = posColorHSV3.S;
        float V3 = posColorHSV3.V;
        float H4 = posColorHSV4.H;
        float S4 = posColorHSV4.S;
        float V4 = posColorHSV4.V;
        float H5 = posColorHSV5.H;
        float S5 = posColorHSV5.S;
        float V5 = posColorHSV5.V;
        float H6 = posColorHSV6.H;
        float S6 = posColorHSV6.S;
        float V6 = posColorHSV6.V;
        float H7 = posColorHSV7.H;
        float S7 = posColorHSV7.S;
        float V7 = posColorHSV7.V;
        float H8 = posColorHSV8.H;
        float S8 = posColorHSV8.S;
        float V8 = posColorHSV8.V;

        // Paper counts as seen when all four inner probes are bright, with V above 40 for green
        // lessons and above 50 otherwise. Failing that, the four outer probes are counted instead.
        // Hue is ignored. For example, three bright inner probes reset the count, and the outer
        // set decides.
        if (colorArray[openedLessonNum - 1] == "green")
        {
            if (V1 > 40) { rightPixelCount++; }
            if (V2 > 40) { rightPixelCount++; }
            if (V3 > 40) { rightPixelCount++; }
            if (V4 > 40) { rightPixelCount++; }
            if (rightPixelCount < 4)
            {
                rightPixelCount = 0;
                if (V5 > 40) { rightPixelCount++; }
                if (V6 > 40) { rightPixelCount++; }
                if (V7 > 40) { rightPixelCount++; }
                if (V8 > 40) { rightPixelCount++; }
            }
        }
        else
        {
            if (V1 > 50) { rightPixelCount++; }
            if (V2 > 50) { rightPixelCount++; }
            if (V3 > 50) { rightPixelCount++; }
            if (V4 > 50) { rightPixelCount++; }
            if (rightPixelCount < 4)
            {
                rightPixelCount = 0;
                if (V5 > 50) { rightPixelCount++; }
                if (V6 > 50) { rightPixelCount++; }
                if (V7 > 50) { rightPixelCount++; }
                if (V8 > 50) { rightPixelCount++; }
            }
        }
        if (rightPixelCount >= 4)
        {
            tempTime = 1;
            rightCenterPixelCount = CheckRightPixelCount();
            // During calibration, three or more centre points already matching restarts the phase
            // by zeroing scanTime, shows the prompt in adjustText1, and cancels any running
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
                        countdownText.SetActive(false);
                        checkPlane.SetActive(false);
                        timeCountToCapture = 0;
                    }
                }
                // A sharp change in the centre count ends calibration: the old count exceeds the
                // new by more than 10, or the new exceeds ten times the old. For example, 30 → 15
                // qualifies (30 > 25), 2 → 25 qualifies (20 < 25), and 5 → 8 does not.
                if (tempRightCenterPixelCount != 0)
                {
                    if (tempRightCenterPixelCount > (rightCenterPixelCount + 10) || 10 * tempRightCenterPixelCount < rightCenterPixelCount)
                    {
                        scanTime = 1.8f;
                        adjustText1.GetComponent<Text>().text = "可以了，请对着白纸扫描吧";
                        StartCoroutine(WaitForSecondsToInactive(2, adjustText1));
                    }
                }
                tempRightCenterPixelCount = rightCenterPixelCount;
                // Calibration frames return early, so the lock timers and the countdown never run
                // during them.
                return;
            }
            else
            {
                // Past calibration, the focus animation is triggered unless it is already in its
                // FindPaperAnim state, and the focus sound plays.
                if (!focusUI.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("FindPaperAnim"))
                {
                    focusUI.GetComponent<Animator>().SetTrigger("play");
                    StartCoroutine(FocusAudioPlay());
                }
            }
        }
        else
        {
            // Losing the paper while the prompt shows and scanTime is between 0.5 and 1.7 also
            // ends calibration.
            if (adjustText1.activeSelf && scanTime > 0.5f && scanTime < 1.7f)
            {
                scanTime = 1.8f;
                adjustText1.GetComponent<Text>().text = "可以了，请对着白纸扫描吧";
                StartCoroutine(WaitForSecondsToInactive(2, adjustText1));
            }
            // tempTime is 0 after OnEnable, so a first miss takes it below zero, and the next
            // missed frame runs the expiry branch, which zeroes lockTime and hides the countdown.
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

        // lockTime grows even on frames without paper, and only grace expiry zeroes it.
        lockTime += Time.deltaTime;
        if (lockTime > 1 && scanTime > 1.2)
        {
            // rightCenterPixelCount is recomputed only on frames where paper is seen. On other
            // frames, the last value is reused here.
            if (rightCenterPixelCount >= 6)
            {
                // The first qualifying frame only arms tempTimeOfcenter, and the next ones advance
                // the countdown. A drop below 6 holds the countdown for one second. After that it
                // is cleared and adjustText2 shows its hint in the lesson colour.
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

        // Debug readout: the probe count, the centre count, and hue and value of the four inner
        // probes.
        t1.text = rightPixelCount.ToString() + "   ,  " + rightCenterPixelCount.ToString()+","+ H1+ "," + V1+ "," + H2+ "," + V2+ "," + H3+ "," + V3+ "," + H4+ "," + V4;
    }

    /// <summary>
    /// Re-reads goTex from the material, then stores the centre pixel's H, S and V in the fields.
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
    /// Called once per frame while centre matches hold. The shown digit is (int)(4 − t): it is 3
    /// for t in (0,1], 2 for (1,2] and 1 for (2,3], each lasting two real seconds. countDownClip
    /// needs at least three clips, indexed by digit − 1.
    /// </summary>
    void CaputrueTarget()
    {
        timeCountToCapture += Time.deltaTime * 0.5f;

        if ((int)(4 - timeCountToCapture) == 1 || (int)(4 - timeCountToCapture) == 2 || (int)(4 - timeCountToCapture) == 3)
        {
            if (tempCountTime != (int)(4 - timeCountToCapture))
            {
                StartCoroutine(CountDownAudioPlay(countDownClip[(int)(4 - timeCountToCapture) - 1]));
            }
        }

        countdownText.GetComponent<Text>().text = ((int)(4 - timeCountToCapture)).ToString();
        countdownText.SetActive(true);

        // Past t = 3, it stops the camera, sets foudTarget so Update halts, hides the scan UI,
        // sends the render and plays the shutter sound.
        if (timeCountToCapture > 0.1f)
        {
            if (timeCountToCapture > 3f)
            {
                if (!isManualCapt)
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
        }
        tempCountTime = (int)(4 - timeCountToCapture);
    }

    /// <summary>
    /// Captures at once, with no countdown or colour check, and clears both hint texts.
    /// isManualCapt keeps CaputrueTarget from capturing a second time.
    /// </summary>
    public void YaoKongQiEnter()
    {
        isManualCapt = true;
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
    /// The texture is not kept. CaptureCamera still turns shotPlane on, and only
    /// ScreenShotAudioPlay turns it off.
    /// </summary>
    public void takePhotoes()
    {
        Texture2D tempScreenTex = CaptureCamera(screenShotCam.GetComponent<Camera>(), new Rect(0, 0, 640, 360));
    }

    /// <summary>
    /// Finds the component whose type name is ScanPlaneObjManager (the last one if several). It
    /// copies each of its public fields onto this object's public field of the same name. Types
    /// must be assignable, or SetValue throws.
    /// </summary>
    private void GetGameObjectFromManager()
    {
        Component[] comps = GetComponents<Component>();
        foreach (Component c in comps)
        {
            if (c.GetType().Name == "ScanPlaneObjManager")
            {
                gameObjectManagerComp = c;
            }
        }

        FieldInfo[] gameObjectManagerFileds = gameObjectManagerComp.GetType().GetFields();
        FieldInfo[] currFileds = GetType().GetFields();
        foreach (FieldInfo f in gameObjectManagerFileds)
        {
            foreach (FieldInfo c in currFileds)
            {
                if (f.Name == c.Name)
                {
                    c.SetValue(this, f.GetValue(gameObjectManagerComp));
                }
            }
        }
    }

    /// <summary>
    /// Renders camera once into a temporary 640×360 target with a 24-bit depth buffer and reads
    /// rect from it, so rect must lie within 640×360. RenderTexture.active must be set before
    /// ReadPixels. Both the target and active are cleared before the temporary target is destroyed,
    /// leaving camera.targetTexture null afterwards.
    /// </summary>
    Texture2D CaptureCamera(Camera camera, Rect rect)
    {
        RenderTexture rt = new RenderTexture(640, 360, 24);
        camera.targetTexture = rt;
        camera.Render();
        RenderTexture.active = rt;

        Texture2D screenShot = new Texture2D(640, 360, TextureFormat.RGB24, false);
        screenShot.ReadPixels(rect, 0, 0);
        screenShot.Apply();
        camera.targetTexture = null;
        RenderTexture.active = null;
        UnityEngine.Object.Destroy(rt);
        // Shows the shotPlane flash, which ScreenShotAudioPlay hides after 0.01 s.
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
        yield return new WaitForSeconds(0.01f);
        shotPlane.SetActive(false);
    }

    /// <summary>
    /// Plays only when the shared source is idle, so it never cuts off a countdown clip.
    /// </summary>
    IEnumerator FocusAudioPlay()
    {
        if (!captrueAudioSource.isPlaying)
        {
            captrueAudioSource.clip = focusClip;
            captrueAudioSource.Play();
        }
        yield return null;
    }

    /// <summary>
    /// The shared source switches to a different clip and starts it whether or not it is playing.
    /// The same clip restarts only if it has finished, and the same clip still playing is left
    /// alone.
    /// </summary>
    IEnumerator CountDownAudioPlay(AudioClip cdClip)
    {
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

    /// <summary>
    /// After sec seconds, hides go only if it is still active.
    /// </summary>
    IEnumerator WaitForSecondsToInactive(float sec, GameObject go)
    {
        yield return new WaitForSeconds(sec);
        if (go.activeSelf)
        {
            go.SetActive(false);
        }
    }

    /// <summary>
    /// The template is scanned row by row. A point is recorded on a transparent pixel once the run
    /// counter reaches 20, or more than 9 rows after the last point, but only on every tenth row.
    /// When an opaque pixel ends a run longer than 10, a point is recorded as well. Points are
    /// collected over many frames because of the yields and reach the shared list only once scaled.
    /// </summary>
    IEnumerator CheckTempletPoint(Texture tep, int order)
    {
        // The first yield defers the work to the next frame. tep must be a readable Texture2D,
        // because GetPixel is called on the result of the cast.
        yield return null;
        int tempI = 1, tempJ = 1;
        int dvidW = 0, dvidH = 0;
        int setdvidW = 20, setdvidH = 10, setdvidWt = 9;
        Texture2D tep2D;
        tep2D = tep as Texture2D;
        List<Vector2> pts = new List<Vector2>();
        for (int i = 0; i < tep2D.height; i++)
        {
            // dvidH cycles from 1 to 10, so only rows 9, 19, 29 and so on can record points.
            dvidH++;
            //绘制的方格图的判断分割项
            for (int j = 0; j < tep2D.width; j++)
            {
                Color posColor = tep2D.GetPixel(j, i);
                // dvidW counts consecutive transparent pixels and is not reset at the start of a
                // row.
                if (posColor.a == 0)
                {
                    if (dvidW == setdvidW || (dvidW == 0 && (i - tempI) > setdvidWt))
                    {
                        if (dvidH == setdvidH)
                        {
                            tempI = i;
                            if (dvidW != 0) { dvidW = 0; }
                            yield return null;
                            // x is mirrored: column j is stored as width − j.
                            pts.Add(new Vector2(tep2D.width - j, i));
                        }

                    }
                    dvidW++;

                }
                else
                {
                    if (dvidW != 0 && (dvidW > (setdvidW / 2))
                        && dvidH == setdvidH && (i - tempI) > setdvidWt)
                    {

                        dvidW = 0;
                        yield return null;
                        pts.Add(new Vector2(tep2D.width - j, i));
                    }
                    dvidW = 0;
                }
            }
            if (dvidH == setdvidH) { dvidH = 0; }
        }

        // For example, a 1280×960 camera and a 640×360 template give scale 2 and, on a 4:3 plane,
        // a y offset of (960 − 720) / 2 = 120, so (100, 50) becomes (200, 220). A widescreen plane
        // gets no offset and yields (200, 100).
        float scaleTimes = (float)webcamTexture.width / (float)tep2D.width;
        if (transform.localScale.z == 1f)
        {
            for (int i1 = 0; i1 < pts.Count; i1++)
            {
                pts[i1]
                = new Vector2((int)(pts[i1].x * scaleTimes),
                    (int)(pts[i1].y * scaleTimes + (webcamTexture.height - tep2D.height * scaleTimes) / 2));
            }
        }
        else
        {
            for (int i1 = 0; i1 < pts.Count; i1++)
            {
                pts[i1]
                = new Vector2((int)(pts[i1].x * scaleTimes),
                    (int)(pts[i1].y * scaleTimes));
            }
        }

        // Only the first build to finish fills the list. A build started by a repeated call is
        // dropped.
        if (checkPointLisList[order].Count == 0)
        {
            checkPointLisList[order].AddRange(pts);
        }
    }

    /// <summary>
    /// Waits 10 seconds, then uploads any pending debug marks on pixSetTex.
    /// </summary>
    IEnumerator SetPixelPlane(List<Vector2> Lvt2)
    {
        yield return new WaitForSeconds(10);
        print("pixSetTex!!!!!");
        pixSetTex.Apply();
    }
}
