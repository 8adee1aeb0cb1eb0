/*
 * Runs a three-step webcam scanning activity in which three captured camera images become the
 * body, clothes and dress textures of an animated dinosaur, which then walks back and forth. Start
 * plays the intro, and a confirm key in RemoteCtrl starts the webcam for the current step. Each
 * Update then fits the display plane and, once WaitForSecToCheck has opened its 6-second gate,
 * runs CheckPaper: brightness probes at fixed points plus a colour count over a grid
 * (CheckRightPixelCount) decide whether to run CaputrueTarget's 3-second countdown. At the end of
 * the countdown the webcam stops, screenShotCam is rendered to a 640x360 texture, and
 * startAnimProcess applies it to the part chosen by processId, plays animations and audio and
 * clears webcamState and exmpleAniEnd so that the next key press starts the next step. After the
 * third capture, processFinished hands each frame to SetDinosaurToWalk.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ZXing;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class DinosaurManager : MonoBehaviour {

    /// <summary>
    /// Async load of scene 0, held by LoadingProcess so that activation can be delayed.
    /// </summary>
    private AsyncOperation op;
    /// <summary>
    /// Voice clips by stage: 0 and 1 play in Start, and 2, 3 and 4 play after the first, second and
    /// third captures; any confirm or Escape press stops all of them.
    /// </summary>
    public AudioSource[] audios;
    public AudioSource effect_0;
    public AudioSource effect_1;
    public Animator dinosaurAnim;

    public GameObject dinosaurBody;
    public GameObject dinosaurClothes;
    public GameObject dinosaurDress;
    public GameObject dinosaurBody_capture;
    public GameObject dinosaurClothes_capture;
    public GameObject dinosaurDress_capture;
    public GameObject dinosaurClothes_capture_1;
    public GameObject dinosaurDress_capture_1;
    public GameObject qiang_body;
    public GameObject qiang_clothes;
    public GameObject qiang_dress;



    public Texture2D target_clothes;
    public Texture2D target_dress;
    public GameObject dandanPaper;
    public Texture2D bluePaper;
    public Texture2D redPaper;
    public Texture2D greenPaper;
    public Texture2D bodyTex;
    public Texture2D bodyTex_white;

    public GameObject dinosaurModel;
    public GameObject dinosaurWall;
    public GameObject targetStartPos;
    public GameObject targetMovePos;

    public GameObject[] hideObjects;

    /// <summary>
    /// Latest captured image, set by GetTexture and read by startAnimProcess.
    /// </summary>
    private Texture2D tex;
    /// <summary>
    /// Number of captures handled so far, from 0 to 3. startAnimProcess increments it before
    /// branching, so it selects the dinosaur part that receives the image and the branch RemoteCtrl
    /// takes.
    /// </summary>
    private int processId;

    private Component gameObjectManagerComp;

    /// <summary>
    /// Same WebCamTexture as webcamTexture, read back from this object's material in StartWebcam;
    /// all feed pixel reads go through it.
    /// </summary>
    WebCamTexture goTex;
    /// <summary>
    /// Texture of pixelSetPlane. Its size, not the feed's, defines the probe and grid coordinates,
    /// which are doubled when the feed is not 640 wide.
    /// </summary>
    Texture2D pixSetTex;

    int posX;
    int posY;
    Color posColor;
    Color tempColor;

    ColorHSV posColorHSV;

    float H, S, V;

    bool stopScan;

    int pixelCount;

    int rightPixelCount;
    /// <summary>
    /// Count of target-coloured grid cells from CheckRightPixelCount. The capture needs at least 6,
    /// and 3 or more during the early phase triggers the adjust message.
    /// </summary>
    int rightCenterPixelCount;
    /// <summary>
    /// Previous frame's grid count, compared with the current one to detect a large jump during the
    /// early phase.
    /// </summary>
    int tempRightCenterPixelCount;

    bool cameraFound;
    WebCamTexture cameraTexture;


    WebCamTexture webcamTexture;

    public RenderTexture cameraRt;

    public GameObject pixelSetPlane;

    public GameObject canvas;

    public GameObject checkPlane;

    public GameObject adjustText1;
    public GameObject adjustText2;

    public GameObject screenShotCam;

    public GameObject camerLostImg;

    public GameObject cameraCheckImage;

    public GameObject shotPlane;

    public GameObject targetPlane;

    public GameObject focusUI;

    public GameObject countdownText;

    public AudioSource captrueAudioSource;

    public AudioClip[] countDownClip;
    public AudioClip focusClip;

    public AudioClip screenShotClip;

    public GameObject Loading;

    public GameObject guideImg;

    public GameObject scanHelpDandan;

    public GameObject dinosaurCam;

    /// <summary>
    /// Grid divisions: one cell is feed width / 30 by feed height / 25 pixels.
    /// </summary>
    int wS = 30;
    int hS = 25;

    /// <summary>
    /// Fractions that place the eight probe points in CheckPaper; the vertical offset uses 0.45 *
    /// hRatio = 0.36 of the height.
    /// </summary>
    private float wRatio = 0.3f;
    private float hRatio = 0.8f;

    float recognizability;
    List<GameObject> findIconList = new List<GameObject>();

    /// <summary>
    /// Forced to 6 in Start and used as colorArray index minus one, so entry 5 is the active target
    /// colour.
    /// </summary>
    int openedLessonNum;
    int openedLevelNum;

    string openedLessonNumStr = "OpenedLessonNum";
    string openedLevelNumStr = "OpenedLevelNum";

    public Text t1;
    private float pointDis;
    /// <summary>
    /// Probe hold timer: set to 1 on every frame the probes pass and drained by deltaTime when they
    /// fail. The lock resets only after it drops below zero, so dropouts shorter than about a
    /// second are tolerated.
    /// </summary>
    private float tempTime;
    /// <summary>
    /// One-second grace timer for the grid count. It is refreshed while the count is 6 or more, and
    /// the countdown advances only while it is still positive from an earlier frame.
    /// </summary>
    private float tempTimeOfcenter;

    /// <summary>
    /// Lock duration. It grows on every CheckPaper call and is reset only when tempTime runs out;
    /// capture logic waits until it exceeds 1 second.
    /// </summary>
    private float lockTime;
    /// <summary>
    /// Seconds of active checking. Below 1.7 the scan is in an early phase where captures cannot
    /// start; the adjust logic resets it to 0 or jumps it to 1.8.
    /// </summary>
    private float scanTime;
    private float unlockTime;

    bool firstLock;
    bool secLock;

    bool foudTarget;

    private bool foudPaper;
    private bool exmpleAniEnd;
    private bool isSetedOutPixPlane;

    /// <summary>
    /// Seconds of the running countdown, reset to 0 whenever the countdown text is hidden.
    /// </summary>
    private float timeCountToCapture;

    /// <summary>
    /// Countdown digit shown on the previous call, so each digit's clip starts only when the digit
    /// changes.
    /// </summary>
    private int tempCountTime;

    private string colorState;

    /// <summary>
    /// Target colour per lesson. startAnimProcess overwrites the active entry with blue after step
    /// 1 and red after step 2, so with lesson 6 the steps scan green, then blue, then red.
    /// </summary>
    string[] colorArray = { "red", "green", "blue", "green", "red", "green", "green","green","green","green"};
    int screenPartition = 25;

    bool startWebcam;

    bool hideCapture;

    bool webcamState;

    /// <summary>
    /// Walk state: setToStartWalkPos ends the approach phase, and moving with moveleft drive the
    /// back-and-forth walk.
    /// </summary>
    bool setToStartWalkPos;
    bool moving;
    bool moveleft;

    bool processFinished;


    /// <summary>
    /// Set once the webcam plane has been scaled to the feed's aspect ratio.
    /// </summary>
    bool webCamSetDown;
    /// <summary>
    /// Gates the Apply of the blue probe markers in CheckPaper; it starts true and is not changed
    /// here.
    /// </summary>
    bool isSetedCenterPixPlane = true;

    bool isQuit;

    void Awake()
    {

    }

    // Use this for initialization
    IEnumerator Start()
    {
        // These overwrite the stored lesson and level on every run, so the values read back below
        // are always 6 and 1.
        PlayerPrefs.SetInt(openedLessonNumStr, 6);
        PlayerPrefs.SetInt(openedLevelNumStr, 1);


        openedLessonNum = PlayerPrefs.GetInt(openedLessonNumStr);

        openedLevelNum = PlayerPrefs.GetInt(openedLevelNumStr);

        // Intro: the body starts with the white texture and appears, the loading screen is hidden
        // after 1 second, clip 0 plays, clip 1 follows 1 second after clip 0 ends, and the guide
        // shows 5 seconds later.
        dinosaurBody.GetComponent<Renderer>().material.mainTexture = bodyTex_white;

        dinosaurAnim.SetTrigger("appear");
        yield return new WaitForSeconds(1);
        Loading.SetActive(false);
        Loading.transform.GetChild(1).gameObject.SetActive(false);
        audios[0].Play();
        yield return new WaitForSeconds(audios[0].clip.length+1);
        audios[1].Play();
        yield return new WaitForSeconds(5);
        // The guide appears only if no key press has started the webcam during the intro.
        if (!webcamState)
        {
            guideImg.SetActive(true);
        }


    }

    /// <summary>
    /// Starts the feed for one scan step. If no camera device exists it shows the lost-camera image
    /// and returns before any state is touched. Otherwise it clears every scan and lock timer and
    /// foudTarget so that the step begins from a clean state.
    /// </summary>
    void StartWebcam()
    {
        targetPlane.SetActive(true);
        if (WebCamTexture.devices.Length > 0)
        {
            cameraFound = true;
        }
        else
        {
            camerLostImg.SetActive(true);
            return;
        }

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

        // Requests 1280x960. The device may deliver another size, which is why later code branches
        // on a width of 640 versus anything else.
        webcamTexture = new WebCamTexture(1280, 960);

        GetComponent<MeshRenderer>().material.mainTexture = webcamTexture;

        pixSetTex = pixelSetPlane.GetComponent<MeshRenderer>().material.mainTexture as Texture2D;

        // goTex is taken back from the material assigned above, so it is the same object as
        // webcamTexture.
        goTex = GetComponent<MeshRenderer>().material.mainTexture as WebCamTexture;

        print("devicesLength:  " + WebCamTexture.devices.Length);

        print("webcamTextureWidth:  " + webcamTexture.width + "webcamTexture.height: " + webcamTexture.height);

        webcamTexture.Play();

        // Opens the checking gate 6 seconds later; startWebcam enables the checking path in Update
        // immediately.
        StartCoroutine(WaitForSecToCheck());
        startWebcam = true;
    }

    void RemoteCtrl()
    {

        // Confirm input is key code 10 or A on release, or joystick button 0 or Space on press.
        if (Input.GetKeyUp((KeyCode)10) || Input.GetKeyUp(KeyCode.A) || Input.GetKeyDown(KeyCode.Joystick1Button0) || Input.GetKeyDown(KeyCode.Space))
        {
            // Any stored value other than "true", including a missing key, makes confirm only
            // toggle the camera check image and ignore everything else.
            if (PlayerPrefs.GetString("IsLetvCameraFound") != "true")
            {
                if (!cameraCheckImage.activeSelf)
                {
                    cameraCheckImage.SetActive(true);
                }
                else
                {
                    cameraCheckImage.SetActive(false);
                }
                return;
            }
            // The webcam is restarted only between steps: startAnimProcess clears webcamState
            // after each capture, and no fourth step starts once processId reaches 3.
            if (!webcamState && processId < 3)
            {

                StartWebcam();

                webcamState = true;
            }



            for (int i = 0; i < audios.Length; i++)
            {
                audios[i].Stop();
            }

            if (guideImg.activeSelf)
            {
                guideImg.SetActive(false);
            }

            // Before the first capture, confirm shows the paper helper with the green paper and
            // hides the dinosaur camera.
            if (processId == 0)
            {
                dandanPaper.GetComponent<Renderer>().material.mainTexture = greenPaper;

                StopCoroutine("Start");

                scanHelpDandan.SetActive(true);
                dinosaurCam.SetActive(false);
            }

            // StartWebcam above has already cleared foudTarget on a fresh start, so this branch
            // runs on the press that begins step 2. It stops the previous step's animation
            // coroutine (started by name in GetTexture), swaps the paper colour and target
            // overlay, and starts another 6-second gate.
            if (processId == 1 && !foudTarget)
            {
                StopCoroutine("startAnimProcess");

                dandanPaper.GetComponent<Renderer>().material.mainTexture = bluePaper;
                targetPlane.GetComponent<Renderer>().material.mainTexture = target_clothes;

                scanHelpDandan.SetActive(true);
                dinosaurCam.SetActive(false);

                StartCoroutine(WaitForSecToCheck());
            }

            if (processId == 2 && !foudTarget)
            {
                StopCoroutine("startAnimProcess");

                dandanPaper.GetComponent<Renderer>().material.mainTexture = redPaper;
                targetPlane.GetComponent<Renderer>().material.mainTexture = target_dress;

                scanHelpDandan.SetActive(true);
                dinosaurCam.SetActive(false);

                StartCoroutine(WaitForSecToCheck());
            }
        }

        if (Input.GetKeyUp(KeyCode.Escape))
        {


            // Escape first only closes an open camera check image. Otherwise it quits once,
            // guarded by isQuit: it stops audio, stores return flags, shows Loading and loads
            // scene 0.
            if (PlayerPrefs.GetString("IsLetvCameraFound") == "false")
            {
                if (cameraCheckImage.activeSelf)
                {
                    cameraCheckImage.SetActive(false);
                    return;
                }
            }


            if (!isQuit)
            {
                isQuit = true;
                for (int i = 0; i < audios.Length; i++)
                {
                    audios[i].Stop();
                }

                PlayerPrefs.SetInt("backFromDinosaur", 1);


                PlayerPrefs.SetInt("IsGameOuted", 3);
                Loading.SetActive(true);
                Loading.transform.GetChild(1).gameObject.SetActive(false);

                StartCoroutine("LoadingProcess");
            }           
        }
    }


    /// <summary>
    /// Loads scene 0 with activation held for at least 1 second so that the loading screen stays
    /// visible before the switch.
    /// </summary>
    IEnumerator LoadingProcess()
    {
        
            op = SceneManager.LoadSceneAsync(0);
            op.allowSceneActivation = false;

            yield return new WaitForSeconds(1);

        print("loading!!!!!!!!!!!!");
            op.allowSceneActivation = true;
        
    }

    /// <summary>
    /// Runs every frame after the third step. Phase one hides hideObjects once and eases the model
    /// toward targetStartPos. Phase two ping-pongs between targetMovePos and targetStartPos and
    /// mirrors the model through the sign of the x scale.
    /// </summary>
    void SetDinosaurToWalk()
    {
        if (!setToStartWalkPos)
        {
            if (hideObjects[0].activeSelf)
            {
                for (int i = 0; i < hideObjects.Length; i++)
                {
                    hideObjects[i].SetActive(false);                    
                }
            }

            // Lerp by deltaTime moves a fraction of the remaining distance each frame; at 60 fps
            // that is about 1.7%. The model only approaches the target, which is why arrival is
            // tested with a distance threshold.
            dinosaurModel.transform.localPosition = Vector3.Lerp(dinosaurModel.transform.localPosition, targetStartPos.transform.localPosition, Time.deltaTime);
            dinosaurModel.transform.localScale = Vector3.Lerp(dinosaurModel.transform.localScale, new Vector3(6,6,6), Time.deltaTime*2);
            dinosaurWall.transform.localScale = Vector3.Lerp(dinosaurModel.transform.localScale, new Vector3(20, 20, 20), Time.deltaTime*4);
            dinosaurWall.GetComponent<Renderer>().material.color = Color.Lerp(dinosaurDress_capture.GetComponent<Renderer>().material.color, new Color(1, 1, 1, 0), Time.deltaTime*0.5f);

            // Within 0.1 units the approach ends and the walk starts heading to targetMovePos.
            if (Vector3.Distance(dinosaurModel.transform.localPosition, targetStartPos.transform.localPosition) < 0.1f)
            {                                             
                setToStartWalkPos = true;

                moveleft = true;
                moving = true;
            }
        }    
            
        if(setToStartWalkPos)
        {
            if(moving)
            {
                if(moveleft)
                {
                    // A factor of deltaTime * 0.1 gives a slow walk of about 0.17% of the
                    // remaining distance per frame at 60 fps. Turning at 0.5 units keeps the walk
                    // from stalling in the ever-shrinking final approach.
                    dinosaurModel.transform.localPosition = Vector3.Lerp(dinosaurModel.transform.localPosition, targetMovePos.transform.localPosition, Time.deltaTime*0.1f);
                    dinosaurModel.transform.localScale = new Vector3(6, 6, 6);

                    if (Vector3.Distance(dinosaurModel.transform.localPosition, targetMovePos.transform.localPosition) < 0.5f)
                    {
                        moveleft = false;
                    }
                }

                if (!moveleft)
                {
                    // A negative x scale mirrors the model so it faces the way it walks on the
                    // return leg.
                    dinosaurModel.transform.localScale = new Vector3(-6, 6, 6);
                    dinosaurModel.transform.localPosition = Vector3.Lerp(dinosaurModel.transform.localPosition, targetStartPos.transform.localPosition, Time.deltaTime * 0.1f);

                    if (Vector3.Distance(dinosaurModel.transform.localPosition, targetStartPos.transform.localPosition) < 0.5f)
                    {
                        moveleft = true;
                    }

                }

            }
           
        }
        

    }

    /// <summary>
    /// Scales the plane to the feed's aspect ratio once, e.g. 1280x960 gives x = 1.333. This runs
    /// on the first Update with a frame after the webcam starts.
    /// </summary>
    void WebCamPlaneFitter()
    {
        if (!webCamSetDown)
        {
            // The aspect ratio is read only once a frame has arrived, so the fit uses the size the
            // device actually delivers.
            if (startWebcam && webcamTexture.didUpdateThisFrame)
            {
                print("Update --- webcamTextureWidth:  " + webcamTexture.width + "webcamTexture.height: " + webcamTexture.height);
                float x = (float)webcamTexture.width / (float)webcamTexture.height;
                transform.localScale = new Vector3(x, 1, 1);
                webCamSetDown = true;
            }            
        }
    }

    // Update is called once per frame
    void Update()
    {

        // Order per frame: plane fit, input, walking, fading the last capture overlay, then paper
        // checking.
        WebCamPlaneFitter();

        RemoteCtrl();

        if (processFinished)
        {
            SetDinosaurToWalk();
        }

        // Fades the overlay for the step just captured toward alpha 0. processId has already been
        // incremented, so step 1 fades the body overlay. A factor of deltaTime * 0.5 is about 0.8%
        // per frame at 60 fps, and the fade stops below alpha 0.05.
        if (hideCapture)
        {
            if (processId == 1)
            {
                dinosaurBody_capture.GetComponent<Renderer>().material.color = Color.Lerp(dinosaurBody_capture.GetComponent<Renderer>().material.color,new Color(1,1,1,0),Time.deltaTime*0.5f);
                if (dinosaurBody_capture.GetComponent<Renderer>().material.color.a < 0.05f)
                {
                    hideCapture = false;
                }
            }
            if (processId == 2)
            {
                dinosaurClothes_capture.GetComponent<Renderer>().material.color = Color.Lerp(dinosaurClothes_capture.GetComponent<Renderer>().material.color, new Color(1, 1, 1, 0), Time.deltaTime * 0.5f);
                if (dinosaurClothes_capture.GetComponent<Renderer>().material.color.a < 0.05f)
                {
                    hideCapture = false;
                }
            }
            if (processId == 3)
            {
                dinosaurDress_capture.GetComponent<Renderer>().material.color = Color.Lerp(dinosaurDress_capture.GetComponent<Renderer>().material.color, new Color(1, 1, 1, 0), Time.deltaTime * 0.5f);
                if (dinosaurDress_capture.GetComponent<Renderer>().material.color.a < 0.05f)
                {
                    hideCapture = false;
                }
            }
        }

        if (startWebcam)
        {
            // Checking pauses with no device, after a capture, while the feed is stopped, or until
            // the 6-second gate has opened.
            if (WebCamTexture.devices.Length == 0 || foudTarget || webcamTexture.isPlaying == false || !exmpleAniEnd)
            {
                return;
            }

            CheckPaper();

            scanTime += Time.deltaTime;
        }
    }

    /// <summary>
    /// Counts grid samples of the feed whose HSV falls in the active target colour's range. The
    /// step sizes come from the feed size, and the bounds come from pixSetTex doubled for a
    /// 1280-wide feed. Only cells more than 8 steps from the left and right edges and 5 from the
    /// top and bottom are sampled.
    /// </summary>
    public int CheckRightPixelCount()
    {
        int width = pixSetTex.width;
        int height = pixSetTex.height;

        if (webcamTexture.width == 1280)
        {
            width *= 2;
            height *= 2;
        }

        int rightCount = 0;
        pixelCount = 0;

        bool func = false;

        if (func)
        {
            posColor = goTex.GetPixel((int)(width * .5f), (int)(height * .5f));

            posColorHSV = new ColorHSV(posColor);
            H = posColorHSV.H;
            S = posColorHSV.S;
            V = posColorHSV.V;

            print("h: " + H + "s: " + S + "v: " + V);
            return rightCount = 0;
        }

        // Example with a 1280x960 feed and a 640x480 pixSetTex: bounds are 1280 by 960, steps are
        // 42 and 38, and samples lie where x is between 336 and 944 and y is between 190 and 770.
        int tempW = goTex.width / wS;
        int tempH = goTex.height / hS;

        for (int posY = 0; posY <= height - tempH; posY += tempH)
        {
            for (int posX = 0; posX <= width - tempW; posX += tempW)
            {
                if (posY != 0 && posX != 0 && posX > 8 * tempW && posX < width - 8 * tempW && posY > 5 * tempH && posY < height - 5 * tempH)
                {
                    posColor = goTex.GetPixel(posX,posY);

                    posColorHSV = new ColorHSV(posColor);
                    H = posColorHSV.H;
                    S = posColorHSV.S;
                    V = posColorHSV.V;

                    if (colorArray[openedLessonNum - 1] == "red")
                    {
                        // The red hue range wraps around 0, so it accepts hue above 330 or below
                        // 30, excluding exactly 0. Saturation and value must sit strictly between
                        // the bounds shown.
                        if ((posColorHSV.H > 330 || posColorHSV.H < 30)
                            && posColorHSV.H > 0
                            && posColorHSV.S < 255
                            && posColorHSV.S > 43
                            && posColorHSV.V > 46
                            && posColorHSV.V < 255)
                        {
                            rightCount++;
                        }
                    }

                    if (colorArray[openedLessonNum - 1] == "blue")
                    {
                        if (posColorHSV.H > 180 && posColorHSV.H < 248
                            && posColorHSV.H > 0
                            && posColorHSV.S < 255
                            && posColorHSV.S > 43
                            && posColorHSV.V > 46
                            && posColorHSV.V < 255)
                        {
                            rightCount++;
                        }
                    }

                    if (colorArray[openedLessonNum - 1] == "green")
                    {
                        
                        // Green uses lower minimums for saturation (20) and value (30) than red
                        // and blue (43 and 46).
                        if (posColorHSV.H > 70 && posColorHSV.H < 170
                            && posColorHSV.H > 0
                            && posColorHSV.S < 255
                            && posColorHSV.S > 20
                            && posColorHSV.V > 30
                            && posColorHSV.V < 255)
                        {
                            rightCount++;
                        }

                    }

                   
                }
            }
        }

        return rightCount;
    }

    /// <summary>
    /// Paints a red marker into pixSetTex at every grid point inside the same margins that
    /// CheckRightPixelCount uses, measured on pixSetTex's own size, then uploads the texture with
    /// Apply.
    /// </summary>
    private void SetPixelPlane()
    {
        int tempCount = 0;
        print(webcamTexture.width + " ,   " + webcamTexture.height);

        int tempW = pixSetTex.width / wS;
        int tempH = pixSetTex.height / hS;

        for (int posY = 0; posY <= pixSetTex.height - tempH; posY += tempH)
        {
            for (int posX = 0; posX <= pixSetTex.width - tempW; posX += tempW)
            {

                if (posY != 0 && posX != 0 && posX > 8 * tempW && posX < pixSetTex.width - 8 * tempW && posY > 5 * tempH && posY < pixSetTex.height - 5 * tempH)
                {
                    tempCount++;
                    
                    tempColor = pixSetTex.GetPixel(posX, posY);

                    posColorHSV = new ColorHSV(tempColor);

                    pixSetTex.SetPixel(posX, posY, Color.red);


                }
            }
        }

        print(tempCount);


        pixSetTex.Apply();

    }

    /// <summary>
    /// Per-frame paper check. Eight probe points decide whether bright paper fills the view, the
    /// grid count decides whether enough target colour is drawn, and the timers turn steady results
    /// into a countdown or a hint message.
    /// </summary>
    public void CheckPaper()
    {

        print("webcamTextureWidth:  " + webcamTexture.width + "webcamTexture.height: " + webcamTexture.height);
        rightPixelCount = 0;

        pixelCount = 0;

        // Probe positions for a 640x480 pixSetTex: the four corners are at (192,172), (448,172),
        // (192,307) and (448,307); the second set is at (275,384), (364,96), (275,96) and
        // (364,384).
        int tlPoX = (int)(pixSetTex.width * (wRatio));
        int tlPoY = (int)(pixSetTex.height * (0.45f * hRatio));

        int trPoX = (int)(pixSetTex.width * (1 - wRatio));
        int trPoY = (int)(pixSetTex.height * (0.45f * hRatio));

        int blPoX = (int)(pixSetTex.width * (wRatio));
        int blPoY = (int)(pixSetTex.height * (1 - 0.45f * hRatio));

        int brPoX = (int)(pixSetTex.width * (1 - wRatio));
        int brPoY = (int)(pixSetTex.height * (1 - 0.45f * hRatio));

        int lfPoX = (int)(pixSetTex.width * (1 - wRatio*1.9f));
        int lfPoY = (int)(pixSetTex.height * (hRatio));

        int rightPoX = (int)(pixSetTex.width * (wRatio*1.9f));
        int rightPoY = (int)(pixSetTex.height * (1 - hRatio));

        int ltPoX = (int)(pixSetTex.width * (1 - wRatio*1.9f));
        int ltPoY = (int)(pixSetTex.height * (1 - hRatio));

        int rfPoX = (int)(pixSetTex.width * (wRatio*1.9f));
        int rfPoY = (int)(pixSetTex.height * (hRatio));

        // On the first call only, the probe points are marked blue on pixSetTex so they are
        // visible on pixelSetPlane.
        if (!isSetedOutPixPlane)
        {
            print(tlPoX + "  ,  " + tlPoY + "  " + trPoX + "  ,  " + trPoY + "  " + blPoX + "  ,  " + blPoY + "  " + brPoX + "  ,  " + brPoY);

            pixSetTex.SetPixel(tlPoX, tlPoY, Color.blue);
            pixSetTex.SetPixel(trPoX, trPoY, Color.blue);
            pixSetTex.SetPixel(blPoX, blPoY, Color.blue);
            pixSetTex.SetPixel(brPoX, brPoY, Color.blue);
            pixSetTex.SetPixel(lfPoX, lfPoY, Color.blue);
            pixSetTex.SetPixel(rightPoX, rightPoY, Color.blue);
            pixSetTex.SetPixel(ltPoX, ltPoY, Color.blue);
            pixSetTex.SetPixel(rfPoX, rfPoY, Color.blue);
            isSetedOutPixPlane = true;

            if (isSetedCenterPixPlane)
            {
                pixSetTex.Apply();
            }
            
        }  


        Color leftColor,rightColor,centerColor,upColor,downColor,rightCenColor,leftCenColor,leftUpColor;

        // Probes are defined in pixSetTex coordinates, so for any feed not 640 wide they are
        // doubled to land on the same relative spot.
        if (webcamTexture.width == 640)
        {
            leftColor = goTex.GetPixel(tlPoX, tlPoY);
            rightColor = goTex.GetPixel(trPoX, trPoY);
            centerColor = goTex.GetPixel(blPoX, blPoY);
            upColor = goTex.GetPixel(brPoX, brPoY);
            downColor = goTex.GetPixel(lfPoX, lfPoY);
            rightCenColor = goTex.GetPixel(rightPoX, rightPoY);
            leftCenColor = goTex.GetPixel(ltPoX, ltPoY);
            leftUpColor = goTex.GetPixel(rfPoX, rfPoY);
        }
        else
        {
            leftColor = goTex.GetPixel(tlPoX * 2, tlPoY * 2);
            rightColor = goTex.GetPixel(trPoX * 2, trPoY * 2);
            centerColor = goTex.GetPixel(blPoX * 2, blPoY * 2);
            upColor = goTex.GetPixel(brPoX * 2, brPoY * 2);
            downColor = goTex.GetPixel(lfPoX * 2, lfPoY * 2);
            rightCenColor = goTex.GetPixel(rightPoX * 2, rightPoY * 2);
            leftCenColor = goTex.GetPixel(ltPoX * 2, ltPoY * 2);
            leftUpColor = goTex.GetPixel(rfPoX * 2, rfPoY * 2);
        }





        ColorHSV leftHsv = new ColorHSV(leftColor);
        ColorHSV rightHsv = new ColorHSV(rightColor);
        ColorHSV centerHsv = new ColorHSV(centerColor);
        ColorHSV upHsv = new ColorHSV(upColor);
        ColorHSV downHsv = new ColorHSV(downColor);
        ColorHSV rightCenHsv = new ColorHSV(rightCenColor);
        ColorHSV leftCenchHsv = new ColorHSV(leftCenColor);
        ColorHSV leftUpHsv = new ColorHSV(leftUpColor);

        float leftH = leftHsv.H;
        float leftS = leftHsv.S;
        float leftV = leftHsv.V;

        float rightH = rightHsv.H;
        float rightS = rightHsv.S;
        float rightV = rightHsv.V;

        float centerH = centerHsv.H;
        float centerS = centerHsv.S;
        float centerV = centerHsv.V;

        float upH = upHsv.H;
        float upS = upHsv.S;
        float upV = upHsv.V;

        float downH = downHsv.H;
        float downS = downHsv.S;
        float downV = downHsv.V;

        float rightCenH = rightCenHsv.H;
        float rightCenS = rightCenHsv.S;
        float rightCenV = rightCenHsv.V;

        float leftCenH = leftCenchHsv.H;
        float leftCenS = leftCenchHsv.S;
        float leftCenV = leftCenchHsv.V;

        float leftUpH = leftUpHsv.H;
        float leftUpS = leftUpHsv.S;
        float leftUpV = leftUpHsv.V;

        // Brightness test: the first four probes are tried, and if any fails, the count restarts
        // on the other four. A result of 4 therefore means one whole set passed. The value
        // threshold is 40 for green targets and 50 otherwise.
        if (colorArray[openedLessonNum - 1] == "green")
        {

            if (leftV > 40f)
            {
                rightPixelCount++;
            }
            if (rightV > 40f)
            {
                rightPixelCount++;
            }
            if (centerV > 40f)
            {
                rightPixelCount++;
            }
            if (upV > 40f)
            {
                rightPixelCount++;
            }

            if (rightPixelCount < 4)
            {
                rightPixelCount = 0;
            
                if (downV > 40f)
                {
                    rightPixelCount++;
                }
                if (rightCenV > 40f)
                {
                    rightPixelCount++;
                }
                if (leftCenV > 40f)
                {
                    rightPixelCount++;
                }
                if (leftUpV > 40f)
                {
                    rightPixelCount++;
                }
            }
        }
        else
        {
            if (leftV > 50f)
            {
                rightPixelCount++;
            }
            if (rightV > 50f)
            {
                rightPixelCount++;
            }
            if (centerV > 50f)
            {
                rightPixelCount++;
            }
            if (upV > 50f)
            {
                rightPixelCount++;
            }

            if (rightPixelCount < 4)
            {
                rightPixelCount = 0;
                if (downV > 50f)
                {
                    rightPixelCount++;
                }
                if (rightCenV > 50f)
                {
                    rightPixelCount++;
                }
                if (leftCenV > 50f)
                {
                    rightPixelCount++;
                }
                if (leftUpV > 50f)
                {
                    rightPixelCount++;
                }
            }
        }


        if (rightPixelCount >= 4)
        {
            // Keeps the lock alive for another second from this frame.
            tempTime = 1;
            rightCenterPixelCount = CheckRightPixelCount();


            // Early phase, under 1.7 seconds of scanning: 3 or more coloured cells shows the first
            // adjust message, restarts scanTime and cancels any countdown.
            if (scanTime < 1.7f && rightPixelCount >= 4)
            {
                print("too speed!!!!!!!!!!!!" + rightCenterPixelCount);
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

                if (tempRightCenterPixelCount != 0)
                {
                    // A jump ends the early phase by setting scanTime to 1.8 and showing the
                    // second message for 2 seconds. Example: previous 30 and current 15 triggers
                    // because 30 > 25; previous 2 and current 25 triggers because 20 < 25.
                    if (tempRightCenterPixelCount > rightCenterPixelCount + 10 || tempRightCenterPixelCount * 10 < rightCenterPixelCount)
                    {
                        print(tempRightCenterPixelCount + " ,, " + rightCenterPixelCount);
                        scanTime = 1.8f;
                        adjustText1.GetComponent<Text>().text = "可以了，请对着白纸扫描吧";
                        StartCoroutine(WaitForSecondsToInactive(2, adjustText1));
                    }
                }

                tempRightCenterPixelCount = rightCenterPixelCount;

                // The early phase returns before the lock and capture logic below.
                return;
            }


            // The focus animation and its sound are started only if the animator is not already in
            // FindPaperAnim, so the trigger fires once per lock.
            if (!focusUI.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("FindPaperAnim"))
            {
                focusUI.GetComponent<Animator>().SetTrigger("play");

                StartCoroutine(FocusAudioPlay());     
            }

        }
        else
        {
            if (adjustText1.activeSelf)
            {
                // If the probes fail while the adjust message is up between 0.5 and 1.7 seconds,
                // the early phase ends the same way as on a jump.
                if (scanTime > 0.5f )
                {
                    if (scanTime < 1.7f)
                    {
                        scanTime = 1.8f;
                        adjustText1.GetComponent<Text>().text = "可以了，请对着白纸扫描吧";
                        StartCoroutine(WaitForSecondsToInactive(2, adjustText1));
                    }
                    
                }             
            }

            // After about a second without passing probes, the lock is dropped: the focus
            // animation stops, the countdown is cancelled, the colour hint is hidden and lockTime
            // restarts.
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

        lockTime += Time.deltaTime;

        // Capture needs more than 1 second of lock and more than 1.2 seconds of scanning.
        if (lockTime > 1 )
        {
            if (scanTime > 1.2)
            {
                // With 6 or more coloured cells, the first qualifying frame only arms
                // tempTimeOfcenter, and the countdown advances from the next consecutive one.
                // Below 6, the countdown survives for up to 1 second before it is cancelled and a
                // hint in the target colour is shown.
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
        }

        // Debug readout of the counts and the hue and value of the first four probes.
        t1.text = rightPixelCount.ToString() + "   ,  " + rightCenterPixelCount.ToString() +  "," + leftH + "," + leftV + "," + rightH + "," + rightV + "," + centerH + "," + centerV+ "," + upH + "," + upV;
        
    }

    /// <summary>
    /// Prints the HSV of the feed's centre pixel.
    /// </summary>
    public void ColorTest()
    {
        goTex = GetComponent<MeshRenderer>().material.mainTexture as WebCamTexture;

        posColor = goTex.GetPixel((int)(webcamTexture.width * .5f), (int)(webcamTexture.height * 0.5f));

        posColorHSV = new ColorHSV(posColor);
        H = posColorHSV.H;
        S = posColorHSV.S;
        V = posColorHSV.V;
        print("  H:" + H + "S:" + S + "V:" + V);
    }


    void OnDisable()
    {
    }

    /// <summary>
    /// Called on each frame the lock holds. The displayed digit is (int)(4 - t): t = 0.5 shows 3, t
    /// = 1.2 shows 2 and t = 2.9 shows 1. The clip index is one less than the digit, so
    /// countDownClip needs at least three entries.
    /// </summary>
    void CaputrueTarget()
    {
        timeCountToCapture += Time.deltaTime;

        if ((int)(4 - timeCountToCapture) == 1 || (int)(4 - timeCountToCapture) == 2 || (int)(4 - timeCountToCapture) == 3)
        {
            // A clip starts only on the frame the digit changes.
            if (tempCountTime != (int)(4 - timeCountToCapture))
            {
                StartCoroutine(CountDownAudioPlay(countDownClip[(int)(4 - timeCountToCapture -1)]));
            }


        }

        countdownText.GetComponent<Text>().text = ((int)(4 - timeCountToCapture)).ToString();

        countdownText.SetActive(true);

        if (timeCountToCapture > 0.1f)
        {
            // After 3 seconds: focus UI off, foudTarget set (which stops Update's checks), webcam
            // stopped and overlays hidden. The screenShotCam render then starts the animation
            // step, and the shutter plays.
            if (timeCountToCapture > 3)
            {
                
                focusUI.SetActive(false);

                foudTarget = true;
                webcamTexture.Stop();
                checkPlane.SetActive(false);
                countdownText.SetActive(false);
                targetPlane.SetActive(false);


                GetTexture(CaptureCamera(screenShotCam.GetComponent<Camera>(), new Rect(0f, 0f, 640, 360)));

                StartCoroutine(ScreenShotAudioPlay());
                                               
            }

        }


        tempCountTime = (int)(4 - timeCountToCapture);
    }

    /// <summary>
    /// Started by name so that RemoteCtrl's StopCoroutine("startAnimProcess") can cut it short.
    /// </summary>
    public void GetTexture(Texture2D wt)
    {
        tex = wt;

        StartCoroutine("startAnimProcess");
    }

    /// <summary>
    /// Handles exactly one step per call, because processId is incremented first and only one step
    /// branch matches. Each step textures its capture overlays and the qiang part, shows the
    /// dinosaur camera, triggers the step's animation, and plays effect_0 then effect_1. It ends by
    /// clearing webcamState and exmpleAniEnd so the next confirm press starts a fresh, gated scan.
    /// </summary>
    IEnumerator startAnimProcess()
    {
        processId++;


        if (processId == 1)
        {
            dinosaurBody_capture.GetComponent<Renderer>().material.mainTexture = tex;           
            qiang_body.GetComponent<Renderer>().material.mainTexture = tex;
            

            print("change mat !!");
            yield return new WaitForEndOfFrame();
            dinosaurCam.SetActive(true);
            dinosaurAnim.SetTrigger("pifu");

            // effect_0 starts 4 seconds after the trigger. The 1-second wait plus clip length
            // minus 1 lets effect_1 start exactly when effect_0 ends, with the body texture swap
            // and overlay fade starting in between.
            yield return new WaitForSeconds(4);

            effect_0.Play();

            yield return new WaitForSeconds(1);

            dinosaurBody.GetComponent<Renderer>().material.mainTexture = bodyTex;
            hideCapture = true;
            yield return new WaitForSeconds(effect_0.clip.length - 1);            
            effect_1.Play();

            yield return new WaitForSeconds(effect_1.clip.length + 1);

            
            audios[2].Play();
            webcamState = false;

            exmpleAniEnd = false;

            // The next step scans for blue; step 2 below switches the target to red.
            colorArray[openedLessonNum - 1] = "blue";
        }

        if (processId == 2)
        {

            dinosaurClothes_capture_1.GetComponent<Renderer>().material.mainTexture = tex;
            dinosaurClothes_capture.GetComponent<Renderer>().material.mainTexture = tex;
            qiang_clothes.GetComponent<Renderer>().material.mainTexture = tex;
            print("change mat !!");

            dinosaurCam.SetActive(true);
            dinosaurAnim.SetTrigger("yifu");
            yield return new WaitForSeconds(4);
            effect_0.Play();

            yield return new WaitForSeconds(1);
            dinosaurClothes.SetActive(true);
            yield return new WaitForEndOfFrame();
            hideCapture = true;

            yield return new WaitForSeconds(effect_0.clip.length - 1);
            effect_1.Play();

            yield return new WaitForSeconds(effect_1.clip.length + 1);


            yield return new WaitForEndOfFrame();

            audios[3].Play();
            webcamState = false;

            exmpleAniEnd = false;
            
            colorArray[openedLessonNum - 1] = "red";
        
        }

        if (processId == 3)
        {
            dinosaurDress_capture_1.GetComponent<Renderer>().material.mainTexture = tex;
            dinosaurDress_capture.GetComponent<Renderer>().material.mainTexture = tex;
            qiang_dress.GetComponent<Renderer>().material.mainTexture = tex;
            print("change mat !!");

            dinosaurCam.SetActive(true);
            dinosaurAnim.SetTrigger("qunzi");
            yield return new WaitForSeconds(4);
            effect_0.Play();

            yield return new WaitForSeconds(effect_0.clip.length);
            effect_1.Play();
            dinosaurDress.SetActive(true);
            yield return new WaitForEndOfFrame();
            hideCapture = true;

            yield return new WaitForSeconds(effect_1.clip.length + 1);


            audios[4].Play();
            webcamState = false;

            exmpleAniEnd = false;
        }

        // After the dress, the walk animation starts. Once clip 4's length plus 2 seconds has
        // passed, processFinished hands control to SetDinosaurToWalk and a completion flag is
        // stored.
        if(processId == 3)
        {
            dinosaurAnim.SetTrigger("walk");
            yield return new WaitForSeconds(audios[4].clip.length+2);

            Debug.Log("++++++++");
            processFinished = true;

            PlayerPrefs.SetInt("dinosaurFree_0", 1);

            yield break;
        }

        // Only steps 1 and 2 reach here: the helper is hidden and the guide returns after 6
        // seconds.
        scanHelpDandan.SetActive(false);
        yield return new WaitForSeconds(6);
        guideImg.SetActive(true);         
    }

    /// <summary>
    /// Renders a capture without keeping the texture; the visible effect is that shotPlane is
    /// shown.
    /// </summary>
    public void takePhotoes()
    {
        CaptureCamera(screenShotCam.GetComponent<Camera>(), new Rect(0f, 0f, 640, 360));
    }

    /// <summary>
    /// Finds a component on this GameObject whose type name is ScanPlaneObjManager and copies into
    /// this object every public field whose name matches one of its public fields.
    /// </summary>
    void GetGameObjectFromManager()
    {
        foreach (Component te in GetComponents(typeof(Component)))
        {
            if (te.GetType().Name == "ScanPlaneObjManager")
            {
                gameObjectManagerComp = te;
                print("find ScanPlaneObjManager component !!!!!!!");
            }

        }

        foreach (System.Reflection.FieldInfo i in gameObjectManagerComp.GetType().GetFields())
        {
            foreach (System.Reflection.FieldInfo a in this.GetType().GetFields())
            {
                if (i.Name == a.Name)
                {
                    print(a.Name + "   set!!!!");
                    a.SetValue(this, i.GetValue(gameObjectManagerComp));
                }
            }
        }
    }

    /// <summary>
    /// Renders the camera into a fixed 640x360 target and reads it back; rect is in pixels of that
    /// target, so a rect larger than 640x360 reads outside the render texture.
    /// </summary>
    Texture2D CaptureCamera(Camera camera, Rect rect)
    {
        // 创建一个RenderTexture对象：原RenderTexture的尺寸太大，用来放一个ImageView有点不合适
        RenderTexture rt = new RenderTexture(640, 360, 24);
        // 临时设置相关相机的targetTexture为rt, 并手动渲染相关相机
        camera.targetTexture = rt;
        // targetTexture must be set before Render, and RenderTexture.active before ReadPixels,
        // because ReadPixels reads from the active render texture.
        camera.Render();
        RenderTexture.active = rt;
        // 读像素
        Texture2D screenShot = new Texture2D(640, 360, TextureFormat.RGB24, false);

        screenShot.ReadPixels(rect, 0, 0);
        screenShot.Apply();


        // 重置相关参数
        camera.targetTexture = null;

        // Both targets are cleared before rt is destroyed, so neither the camera nor the active
        // slot is left pointing at it.
        RenderTexture.active = null;
        
        Destroy(rt);

        // shotPlane acts as a flash; ScreenShotAudioPlay hides it again.
        shotPlane.SetActive(true);

        return screenShot;
    }

    /// <summary>
    /// The 6-second gate before checking begins. Each call runs its own timer, and only
    /// startAnimProcess sets the flag back to false.
    /// </summary>
    IEnumerator WaitForSecToCheck()
    {
        yield return new WaitForSeconds(6);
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
    /// Does not interrupt a clip that is already playing on the shared capture source.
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
    /// Switches the shared source to the new digit's clip and restarts it. It replays the clip if
    /// the same clip has stopped, and leaves it alone if the same clip is still playing.
    /// </summary>
    IEnumerator CountDownAudioPlay(AudioClip cdClip)
    {


        if (captrueAudioSource.clip != cdClip && captrueAudioSource.isPlaying)
        {
            captrueAudioSource.Stop();


            print(tempCountTime);
            captrueAudioSource.clip = cdClip;
            captrueAudioSource.Play();
        }
        else
        {
            if (captrueAudioSource.clip != cdClip && !captrueAudioSource.isPlaying)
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

        }

        yield return null;
    }

    IEnumerator WaitForSecondsToInactive(float sec, GameObject go)
    {
        yield return new WaitForSeconds(sec);
        // The object is deactivated only if it is still active when the delay ends.
        if (go.activeSelf)
        {
            go.SetActive(false);
        }
    }

}
