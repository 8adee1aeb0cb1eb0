/*
 * Drives the whole menu of a TV-remote app from one component: the age choice, the main page, a
 * vertically scrolling level page of lesson buttons, per-lesson pages, video playback handed to an
 * Android activity, phone activation over HTTP, and an order-and-payment flow with a QR code.
 * Start fills UI references from menuePrefab, and Update then does nothing beyond caching two Text
 * components until the public isObjGeted flag turns true. After that, SetUI runs once and every
 * frame polls a fixed chain of handlers for selection movement, sounds, the Escape key, loading
 * progress, dinosaurs and login countdowns. State shared with other scenes lives in PlayerPrefs
 * under the key names held in the string fields. The third component on the "CloudHandle" object
 * supplies bundle URLs through reflection and receives reports through SendMessage.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using LitJson;
using ZXing.QrCode;
using ZXing;
using System;
using System.Text;
using System.Security.Cryptography;

/// <summary>
/// One long-lived component holds the state for every page. backGo, tempSelectGo and the
/// PlayerPrefs flags decide where focus and the Escape key go next, so pages must be opened through
/// these methods rather than by toggling objects directly.
/// </summary>
public class MainMenueHandle : MonoBehaviour {
    /// <summary>
    /// Lerp factor per second for normal level scrolling in SelectMove: t = (Time.time - starTime)
    /// * 0.8, so one second after a level change t is 0.8, and after 1.25 s t reaches 1 and the
    /// page sits exactly on targetPos.
    /// </summary>
    private float speed = 0.8f;
    /// <summary>
    /// Lerp factor for the intro scroll to -3240. Each frame lerps from the current position, so
    /// the page eases in, and SelectMove ends the intro once y is within one unit of the target.
    /// </summary>
    private float firstMoveSpeed = 0.01f;
    /// <summary>
    /// PlayerPrefs key names. SetUI reads these values back when the menu is reloaded, so renaming
    /// a key breaks the return from other scenes and the state kept across restarts.
    /// </summary>
    private string userAgeStr = "UserAge";
    private string startPlayTimeStr = "StartPlayTime";
    private string openedLessonNumStr = "OpenedLessonNum";
    private string openedLevelNumStr = "OpenedLevelNum";
    private string videoPlayerModeStr = "VideoPlayerMode";
    private string isGameOutedStr = "IsGameOuted";
    private string isVideoToGameStr = "IsVideoToGame";
    private string videoPartBUrlStr = "VideoPartBUrl";
    private string nextLessonNameStr = "NextLessonName";
    private string isGameOutNeedToVideoStr = "IsGameOutNeedToVideo";
    /// <summary>
    /// Each stored value is a comma-separated list of lesson numbers such as "1,2,3"; LockSet
    /// splits it and AutoPlayNextVideo compares entries as strings.
    /// </summary>
    private string unlockLesListToStr_name = "unlockLesListToStr";//解锁课程列表
    private string unlockGameListToStr_name = "unlockGameListToStr";//解锁游戏列表
    /// <summary>
    /// One Outline per level panel under levelPage. The array index is the zero-based level used
    /// for scroll positions and openedLevelNum.
    /// </summary>
    private Outline[] aLevelImg;
    private EventSystem es;
    /// <summary>
    /// The last selected object that BackFunction restores whenever the EventSystem selection
    /// becomes null, and that SelectMove compares against to detect a change of level.
    /// </summary>
    private GameObject tempSelectGo;
    /// <summary>
    /// The selection seen in the previous frame, used by BtnAudioPlay to notice a move between
    /// sibling buttons.
    /// </summary>
    private GameObject tempSelectGoForAudio;
    /// <summary>
    /// The lesson-page button that BtnAudioPlay compares with to decide whether the next move
    /// should flip between the forward and backward sounds.
    /// </summary>
    private GameObject tempLessonPageSelectGoForAudio;

    //本地
    private Component gameManagerComp;
    /// <summary>
    /// Found by position as the third component on the "CloudHandle" object; GetAssetBundle reads
    /// its public fields through reflection, and other methods call it through SendMessage.
    /// </summary>
    private Component menueCloudHandle;
    private System.Reflection.FieldInfo menueCloudHandleInfo;

    /// <summary>
    /// RGB triples copied from the cloud handle by GetAssetBundle.
    /// </summary>
    private List<List<int>> lessonTitalColorList = new List<List<int>>();

    public Component BtnListener;

    [SerializeField]
    public GameObject menuePrefab;

    //UI
    public GameObject[] lessonLockIcon;
    public Image[] lessonTopTitle;
    public AudioClip[] lessonTitleSounds;
    /// <summary>
    /// 0: 按钮切换音效
    /// 1: 往前切换音效
    /// 2: 往后切换音效
    /// </summary>
    public AudioClip[] lessonMenueSelectSounds;
    public AudioSource NextBtnAudio;
    public AudioSource NextLevelAudio;
    public AudioSource LevelPageOpenAudio;
    public AudioSource BtnEffectAudio;
    public AudioSource BGMAudio;

    public GameObject loadingImg;
    public GameObject movieloadingImg;
    public GameObject agePage;
    public GameObject mainPage;
    public GameObject lessonPage;
    public Image lessonPageTopImg;
    public Image lessonPageBGImg;
    public GameObject levelPage;
    public GameObject moreInfoPage;
    public GameObject moviePlayPage;
    public GameObject movieOutPage;
    public GameObject quitPage;

    public GameObject rightTopAgeImg;
    public GameObject loadingSlider;
    public GameObject countDownText;
    public GameObject testButton;
    public GameObject messageText;

    //手动调用测试用变量
    public bool clearCache = false;
    /// <summary>
    /// Gate for Update: until something sets it true, no SetUI, input or animation runs.
    /// </summary>
    public bool isObjGeted = false;
    /// <summary>
    /// Grows by Time.deltaTime on every frame in which InputDetect runs.
    /// </summary>
    public float buttonUpTime = 0;
    private Text msgText;
    private Text PNMText;
    /// <summary>
    /// Target anchored y of levelPage, set by SelectMove when focus enters another level panel.
    /// </summary>
    private float targetPos;
    /// <summary>
    /// Time.time when the current scroll began; the Lerp factor grows with the time elapsed since
    /// it.
    /// </summary>
    private float starTime;
    /// <summary>
    /// False while the level page plays its first intro scroll; Update skips InputDetect during
    /// that time, and SelectMove uses the slow factor.
    /// </summary>
    private bool isFirstMove = false;
    private int scanBtnOutTime = 0;
    private int timingInt = 0;
    private int countDownToPlayNextMovie = 0;
    private int userAge;
    private string unlockLesListToStr;
    private string unlockGameListToStr;
    private string[] unlockLessList;
    private string nextLessonName;
    private string UIFileUrl;
    private string videoJsonFileUrl;
    /// <summary>
    /// Where Escape returns to: lessonPage, levelPage, mainPage or quitPage, while null on the main
    /// page opens the quit dialog.
    /// </summary>
    private GameObject backGo;
    private int openedLevelNum;
    private int openedLessonNum;
    /// <summary>
    /// VIDEOCOUNT from the video JSON. When the opened lesson number equals it, there is no next
    /// episode to queue.
    /// </summary>
    private int onlineVideoCount;
    /// <summary>
    /// Set when any video starts, so the methods that report watch time can send DateTime.Now minus
    /// this value.
    /// </summary>
    private DateTime startPlayTime;
    private TimeSpan durTimes;
    private bool needLevelSliding;
    private bool isLevelPageAudioEnd = false;
    private bool isStartAppMovieEnd = false;
    private bool isStartAppMoviePlay = false;
    private bool errorHappened;
    private bool UIFileUrlGeted = false;
    private bool isUISeted = false;
    /// <summary>
    /// op1 holds the scene 1 load, which stays held until creatBtn allows activation. op holds the
    /// other scene loads, whose activation LoadingSliderChange releases.
    /// </summary>
    private AsyncOperation op1;
    private AsyncOperation op;
    private DateTime startTime;
    private DateTime nowTime;
    private int VideoViewOutNum = 0;
    public GameObject[] dinosaurs;
    public GameObject[] dinosaur_eggs;
    public GameObject[] dinosaur_eggEffects;
    private float offset_y = -0.3f;
    /// <summary>
    /// Per-dinosaur flag, true once that egg's open animation has been triggered, so the trigger
    /// and the random-animation loop start only once.
    /// </summary>
    private bool[] eggState;
    private bool startDinosaurFunc;
    /// <summary>
    /// 暂停恐龙移动时为true,移动时为false
    /// </summary>
    private bool pauseMove = false;
    private bool moveleft = true;
    private bool nextLessonUnlocked = false;
    /// <summary>
    /// The bundle request of the current video lookup. It is kept as a field so
    /// MovieOutBackToLessonPageBtn can unload its bundle if playback is abandoned.
    /// </summary>
    private WWW vJFileUrlwww;
    /// <summary>
    /// Slot index used by SetValueFromPrefab; nothing shown assigns it, so it stays 0, the single
    /// slot of the one-element dinosaur arrays.
    /// </summary>
    private int curDinosaurId;
    /// <summary>
    /// Treated as a confirm key together with A and L in InputDetect.
    /// </summary>
    private KeyCode DPAD_CENTER = (KeyCode)10;
    private KeyCode SharpDPAD_CENTER = KeyCode.A;

    //激活页面字段
    public GameObject loginPanel;//激活面板
    public GameObject loginPage;
    public GameObject loginSucessPage;
    public GameObject Inputfield_phoneNumber;
    public GameObject SucessContinue;
    public Text text_phoneNumber;
    public Text text_verCode;
    public Text text_phoneNumResult;
    public Text text_VerCodeTimeCountDown;
    /// <summary>
    /// True while the resend countdown runs; GetVercodeBtn ignores presses during that time, and
    /// TimeCountDown mode 1 ticks it down.
    /// </summary>
    bool trigger_VerCodeRequest = false;
    /// <summary>
    /// True while the validity countdown runs; TimeCountDown mode 2 clears it after 120 seconds.
    /// </summary>
    bool trigger_VerCodeValidity = false;
    /// <summary>
    /// Blocks repeated submits in Login_Yes. It is reset to true on a wrong code, on a bad phone
    /// number, or on a failed registration.
    /// </summary>
    bool triggerSubmit = true;
    string verCodeURL = "http://api.kidlessons.example/VerifyCode/Post";
    string registerURL = "http://api.kidlessons.example/ClientUser/Register";
    string submitActiveData = "http://api.kidlessons.example/ClientUser/Activate";
    //订单相关
    string submitOrderInfoURL = "http://api.kidlessons.example/OrderInfo/AddOrder";
    string getOrderURL = "http://api.kidlessons.example/OrderInfo/Orders?userId=";
    string getUserOrderInfoURL = "http://api.kidlessons.example/ClientUser/UserInfo?uid=";

    /// <summary>
    /// Compared with the typed code in Login_Yes. GetVerCode overwrites it when the server answers
    /// with a success status.
    /// </summary>
    string verCodeOnServer = "123761";//验证码
    /// <summary>
    /// Seconds left before another code can be requested; it is reset to 30 when the countdown
    /// ends.
    /// </summary>
    float tcd_VerCode = 30f;
    float tcd_VerCodeValidity = 120f;
    /// <summary>
    /// Record which flow opened the login panel, so that Login_Cancel and Login_Continue can return
    /// focus or continue that flow; the purchase flag is checked first.
    /// </summary>
    bool openLoginFromActive = false;
    bool openLoginFromPurchase = false;
    //购买界面
    public GameObject panal_InAppPurchase;
    public GameObject btn_BuyCourses;
    public GameObject panal_UnlockCourse;
    public GameObject panal_PurchasePage;//包年期购买界面
    public GameObject btn_lift;
    /// <summary>
    /// The locked lesson button that opened the unlock panel; Escape reselects it when that panel
    /// closes.
    /// </summary>
    GameObject tmpLesson;
    /// <summary>
    /// True when the purchase page was opened straight from ShowToolkitPage, so Escape closes the
    /// whole purchase overlay instead of going back to the unlock panel.
    /// </summary>
    bool directOpenToolkit = false;
    //课程开发提示
    public GameObject courseDevelopTips;
    public GameObject developTipBtn;
    public GameObject helpTips;
    public GameObject hideHelpTipBtn;

    //个人中心
    public GameObject panel_PersonalCenter;
    public GameObject personalCenter_UserId;
    public GameObject personalCenter_ActiveBtn;
    public GameObject personalCenter_OrderTable;

    //包年期提示
    public GameObject panel_PackYearNotice;
    public GameObject packYearNotice_Continue;
    public GameObject packYearNotice_Cancle;

    //填写订单面板
    public GameObject panel_FillOrder;
    public GameObject fillOrder_CreateOrder;
    public GameObject fillOrder_ConsigneeName;
    public GameObject fillOrder_ConsigneePhoneNumber;
    public GameObject fillOrder_ConsigneeAddress;
    public GameObject fillOrder_Tips;

    public GameObject panel_OrderInfo;
    public GameObject OrderInfo_Pay;
    public GameObject OrderInfo_OrderId;
    public GameObject OrderInfo_ConsigneeName;
    public GameObject OrderInfo_ConsigneePhoneNum;
    public GameObject OrderInfo_ConsigneeAddress;

    //二维码生成器
    public Texture2D encoded;
    public Texture2D encoded1;
    public GameObject QRCode_RawImage;
    private string QRCode_url = "http://m.kidlessons.example/order/UserAddress?";

    private void Awake()
    {
    }

    /// <summary>
    /// Runs before Start, so the arrays sized here exist before SetValueFromPrefab fills them. The
    /// single-element dinosaur and egg arrays mean one dinosaur is handled. The video mode is reset
    /// to 1 on every enable. A pay SDK login and the camera probe start at once.
    /// </summary>
    private void OnEnable()
    {
        eggState = new bool[1];
        // Depends on component order on that object: index 2 must be the cloud handle whose fields
        // GetAssetBundle reads.
        menueCloudHandle = GameObject.Find("CloudHandle").GetComponents<Component>()[2];
        es = GameObject.Find("EventSystem").GetComponent<EventSystem>();
        lessonLockIcon = new GameObject[50];
        lessonTopTitle = new Image[50];
        lessonTitleSounds = new AudioClip[50];
        dinosaurs = new GameObject[1];
        dinosaur_eggs = new GameObject[1];
        dinosaur_eggEffects = new GameObject[1];
        startTime = DateTime.Now;
        PlayerPrefs.SetInt(videoPlayerModeStr, 1);
        AndroidPluginManager.PaySDKLogin();
        StartCoroutine(LeTVCameraDetect());
    }

    void Start()
    {
        SetValueFromPrefab();
    }

    private void AddTime()
    {
        timingInt++;
    }

    /// <summary>
    /// Frame order matters: SetUI must have run before the handlers, and InputDetect comes last so
    /// that a confirm press acts on the selection after the handlers have adjusted it this frame.
    /// </summary>
    void Update()
    {
        // Cached lazily on the first frame because the text objects are referenced through public
        // fields that may only be set after Start.
        if (msgText == null)
        {
            msgText = messageText.GetComponent<Text>();
            PNMText = countDownText.GetComponent<Text>();
        }

        if (!isObjGeted)
        {
            return;
        }
        else if (!isUISeted)
        {
            // The flag is set before SetUI runs, so the layout work happens exactly once, even
            // though SetUI may start coroutines that span later frames.
            isUISeted = true;
            SetUI();
        }

        GetAssetBundle();
        CloseStartMovie();
        SelectMove();
        BtnAudioPlay();
        BackFunction();
        LoadingSliderChange();
        DinosaurFunc();
        LoginFunc();

        // While the level page runs its intro scroll, confirm keys are ignored, so the user cannot
        // open a lesson before the page settles.
        if (!isFirstMove && levelPage.activeSelf == true)
        {
            return;
        }
        else
        {
            InputDetect();
        }
    }

    /// <summary>
    /// Confirm keys fire onClick of the selected object directly; the selected object must carry a
    /// Button, otherwise GetComponent returns null and the call fails.
    /// </summary>
    private void InputDetect()
    {
        if (Input.GetKeyUp(DPAD_CENTER) || Input.GetKeyUp(SharpDPAD_CENTER)
            || Input.GetKeyUp(KeyCode.L))
        {
            if (es.currentSelectedGameObject != null)
            {
                es.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
            }
        }
        buttonUpTime += Time.deltaTime;
    }

    /// <summary>
    /// Started by name, so it can be found as a named coroutine, and it restarts itself each cycle.
    /// When paused, it polls every 3 s. Otherwise it waits 5 to 9 s (the integer Range excludes
    /// 10), fires one of anim_1 to anim_3, and holds pauseMove for 3 s while that plays.
    /// </summary>
    IEnumerator dinosaurRandAnim(int index)
    {
        if (pauseMove)
        {
            yield return new WaitForSeconds(3);
            StartCoroutine("dinosaurRandAnim", index);
        }
        else
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(5, 10));
            pauseMove = true;
            dinosaurs[index].GetComponent<Animator>().SetTrigger("anim_" + UnityEngine.Random.Range(1, 4));
            yield return new WaitForSeconds(3);
            pauseMove = false;
            StartCoroutine("dinosaurRandAnim", index);
        }
    }

    /// <summary>
    /// Runs every frame. Dinosaur i is active when PlayerPrefs "dinosaurFree_i" is 1: its egg opens
    /// once, it starts its random animations, and then it paces between two x limits at 90 units
    /// per second.
    /// </summary>
    void DinosaurFunc()
    {
        if (startDinosaurFunc == true)
        {
            for (int i = 0; i < dinosaurs.Length; i++)
            {
                if (PlayerPrefs.GetInt("dinosaurFree_" + i) == 1)
                {
                    if (eggState[i] == false)
                    {
                        // Because eggState flips to true in the same pass, the random-animation
                        // loop is started once per dinosaur, not once per frame.
                        StartCoroutine("dinosaurRandAnim", i);
                        dinosaur_eggs[i].GetComponent<Animator>().SetTrigger("openegg");
                        eggState[i] = true;
                    }
                    if (pauseMove == false)
                    {
                        if (moveleft == true)
                        {
                            // Walking left uses a positive x scale and walking right a negative
                            // one, which mirrors the model to face the direction of travel.
                            dinosaurs[i].transform.localPosition -= new Vector3(1, 0, 0) * Time.deltaTime * 90f;
                            dinosaurs[i].transform.localScale = new Vector3(2000, 2000, 2000);
                            // At x below -1036 the dinosaur bumps and stops; changeMoveState
                            // reverses the direction 2.5 s later. The right-hand limit is x above
                            // -32, so each leg covers about 1004 units, roughly 11 s at 90 units
                            // per second.
                            if (dinosaurs[i].transform.localPosition.x < -1036)
                            {
                                pauseMove = true;
                                dinosaurs[i].GetComponent<Animator>().SetTrigger("bump");
                                StartCoroutine("changeMoveState");
                            }
                        }
                        if (moveleft == false)
                        {
                            dinosaurs[i].transform.localScale = new Vector3(-2000, 2000, 2000);
                            dinosaurs[i].transform.localPosition += new Vector3(1, 0, 0) * Time.deltaTime * 90f;
                            if (dinosaurs[i].transform.localPosition.x > -32)
                            {
                                pauseMove = true;
                                dinosaurs[i].GetComponent<Animator>().SetTrigger("bump");
                                StartCoroutine("changeMoveState");
                            }
                        }
                    }
                }
            }
        }
        // Eggs are hidden while the loading cover is shown and shown again afterwards. Only egg
        // 0's state is checked before toggling them all.
        if (loadingImg.activeSelf)
        {
            if (dinosaur_eggs[0].activeSelf == true)
            {
                for (int i = 0; i < dinosaurs.Length; i++)
                {
                    dinosaur_eggs[i].SetActive(false);
                }
            }

        }
        else
        {
            if (dinosaur_eggs[0].activeSelf == false)
            {
                for (int i = 0; i < dinosaurs.Length; i++)
                {
                    dinosaur_eggs[i].SetActive(true);
                }
            }
        }

        // While egg 0 is unopened and the object named "dinosaur" is selected, a highlight scrolls
        // its texture offset y from -0.3 up to 0.8 at one unit per second and wraps, so one sweep
        // takes about 1.1 s. This reads es.currentSelectedGameObject without a null check.
        if (eggState[0] == false)
        {
            if (es.currentSelectedGameObject.name == "dinosaur")
            {

                if (dinosaur_eggEffects[0].activeSelf == false)
                {
                    offset_y = -0.3f;
                    dinosaur_eggEffects[0].SetActive(true);
                }
                if (offset_y < 0.8f)
                {
                    offset_y += Time.deltaTime;
                }
                else
                {
                    offset_y = -0.3f;
                }
                dinosaur_eggEffects[0].transform.GetChild(0).GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.73f, offset_y);
            }
            else
            {
                if (dinosaur_eggEffects[0].activeSelf == true)
                {
                    dinosaur_eggEffects[0].SetActive(false);
                }
            }
        }
        else
        {
            if (dinosaur_eggEffects[0].activeSelf == true)
            {
                dinosaur_eggEffects[0].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Started by name from DinosaurFunc at each bump. It flips the direction and releases the
    /// shared pause after 2.5 s.
    /// </summary>
    IEnumerator changeMoveState()
    {
        yield return new WaitForSeconds(2.5f);
        moveleft = !moveleft;
        pauseMove = false;
    }

    /// <summary>
    /// IsGameOuted equal to 1 means the menu is being re-entered from another scene. A one-shot
    /// PlayerPrefs flag then picks the page to restore, and each flag is cleared after use.
    /// Otherwise this is a fresh start, and the flow goes through the age check.
    /// </summary>
    void SetUI()
    {
        if (PlayerPrefs.GetInt(isGameOutedStr) == 1)
        {
            if (PlayerPrefs.GetInt("backFromYolkPark") == 1)
            {
                isFirstMove = true;
                LockSet();
                mainPage.SetActive(true);
                PlayerPrefs.SetInt("backFromYolkPark", 0);
                // Index 2 among the main page buttons is the focus target used throughout for the
                // main page.
                Button[] aBtn = mainPage.gameObject.GetComponentsInChildren<Button>();
                es.SetSelectedGameObject(aBtn[2].gameObject);
                tempSelectGo = es.currentSelectedGameObject;
            }
            else if (PlayerPrefs.GetInt("backFromActive") == 1)
            {
                isFirstMove = true;
                LockSet();
                levelPage.SetActive(true);
                levelPage.GetComponent<AudioSource>().enabled = false;
                aLevelImg = levelPage.GetComponentsInChildren<Outline>();
                print(aLevelImg.Length);
                // The page is as tall as all level panels stacked. Panel i sits at y = -540 -
                // 1080*i, so with four levels the height is 4320 and the panels sit at -540,
                // -1620, -2700 and -3780.
                levelPage.GetComponent<RectTransform>().sizeDelta = new Vector2(1920, (1080 * aLevelImg.Length));
                levelPage.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -1080 * aLevelImg.Length / 2);
                for (int i = 0; i < aLevelImg.Length; i++)
                {
                    aLevelImg[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -540 - (i) * 1080);
                }
                startDinosaurFunc = true;
                openedLevelNum = 1;
                openedLessonNum = 1;
                // The position is set directly, and targetPos is given the same value, so
                // SelectMove has nothing left to scroll. isFirstMove is already true, so no intro
                // scroll plays.
                levelPage.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -3240f);
                targetPos = -3240f;
                es.SetSelectedGameObject(aLevelImg[openedLevelNum - 1].gameObject.transform.GetChild(0).gameObject);
                backGo = mainPage;
                tempSelectGo = es.currentSelectedGameObject;
                PlayerPrefs.SetInt("backFromActive", 0);
            }
            else if (PlayerPrefs.GetInt("backFromDinosaur") == 1)
            {
                isFirstMove = true;
                LockSet();
                levelPage.SetActive(true);
                levelPage.GetComponent<AudioSource>().enabled = false;
                aLevelImg = levelPage.GetComponentsInChildren<Outline>();
                print(aLevelImg.Length);
                levelPage.GetComponent<RectTransform>().sizeDelta = new Vector2(1920, (1080 * aLevelImg.Length));
                levelPage.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -1080 * aLevelImg.Length / 2);
                for (int i = 0; i < aLevelImg.Length; i++)
                {
                    aLevelImg[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -540 - (i) * 1080);
                }
                startDinosaurFunc = true;
                openedLevelNum = 1;
                openedLessonNum = 6;
                levelPage.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -3240f);
                targetPos = -3240f;
                // Coming back from the dinosaur scene focuses child 7 of the first level panel and
                // records lesson 6 as the opened lesson.
                es.SetSelectedGameObject(aLevelImg[openedLevelNum - 1].gameObject.transform.GetChild(7).gameObject);
                backGo = mainPage;
                tempSelectGo = es.currentSelectedGameObject;
                PlayerPrefs.SetInt("backFromDinosaur", 0);
            }
            else
            {
                // Coming back from a lesson's game: the lesson page shows under a loading cover
                // until GetAB restores the title colours, or until LoadingTimeOut lifts the cover
                // after 10 s.
                LockSet();
                loadingImg.SetActive(true);
                loadingSlider.gameObject.SetActive(false);
                isFirstMove = true;
                print("setUI");
                backGo = levelPage;
                lessonPage.SetActive(true);
                // This local shadows the field and is zero-based, while the field stays one-based.
                // For example, a stored value of 3 picks button index 2 and sets the field to 3.
                int openedLessonNum = PlayerPrefs.GetInt(openedLessonNumStr) - 1;
                this.openedLessonNum = openedLessonNum + 1;
                Button[] btn = levelPage.GetComponentsInChildren<Button>();
                // Takes the second Image under the lesson button, the same image OpenLessonPage
                // reads as the lesson's title sprite and colour.
                lessonPageTopImg.sprite = btn[openedLessonNum].gameObject.GetComponentsInChildren<Image>()[1].sprite;
                lessonPageBGImg.color = btn[openedLessonNum].gameObject.GetComponentsInChildren<Image>()[1].color;
                Button[] aBtn = lessonPage.gameObject.GetComponentsInChildren<Button>();
                // A pending return to video, or a return from a game started out of a video,
                // focuses lesson-page button 0; otherwise button 2 is focused. The video-to-game
                // flag is consumed here.
                if (PlayerPrefs.GetString(isGameOutNeedToVideoStr) == "true")
                {
                    es.SetSelectedGameObject(aBtn[0].gameObject);
                }
                else
                {
                    if (PlayerPrefs.GetString(isVideoToGameStr) == "true")
                    {
                        es.SetSelectedGameObject(aBtn[0].gameObject);
                    }
                    else
                    {
                        es.SetSelectedGameObject(aBtn[2].gameObject);
                    }
                    PlayerPrefs.SetString(isVideoToGameStr, "false");
                }
                
                tempSelectGo = es.currentSelectedGameObject;
                tempLessonPageSelectGoForAudio = es.currentSelectedGameObject;
                NextBtnAudio.clip = lessonMenueSelectSounds[0];
                // Arrow navigation stays off until GetAB or LoadingTimeOut turns it back on, so
                // focus cannot wander behind the loading cover.
                es.sendNavigationEvents = false;
                StartCoroutine("LoadingTimeOut");
            }
        }
        else
        {
            // Fresh start: the log flag and the pending-video flag are cleared before the age
            // check.
            PlayerPrefs.SetString("OpenLog", "false");
            PlayerPrefs.SetString(isGameOutNeedToVideoStr, "false");
            OpenMainScene();
        }
    }

    void OpenMainScene()
    {
        userAge = PlayerPrefs.GetInt(userAgeStr);
        StartCoroutine(playStartMovie());        
    }

    /// <summary>
    /// Stores the age locally, passes it to the cloud handle, and continues to the main page.
    /// </summary>
    public void ageBtn(int age)
    {
        PlayerPrefs.SetInt(userAgeStr, age);
        menueCloudHandle.SendMessage("SetUserAge", age);
        OpenMainPage();
    }

    /// <summary>
    /// Same as ageBtn but with a fixed age of 3 and no cloud report; ButtonFunctionAdd wires it to
    /// every age button.
    /// </summary>
    public void ageBtnTest()
    {
        PlayerPrefs.SetInt(userAgeStr, 3);
        OpenMainPage();
    }

    /// <summary>
    /// LockSet runs first so the lock icons reflect the stored unlock lists before the level page
    /// becomes visible.
    /// </summary>
    public void courseBtn()
    {
        LockSet();
        OpenLevelPage();
    }

    public void lessonBtn()
    {
        OpenLessonPage();
    }

    /// <summary>
    /// Child 1 of the selected button is its lock image: while that is enabled, the press does
    /// nothing. Otherwise the level page is swapped for the loading cover and scene 2 starts
    /// loading, with LoadingSliderChange releasing activation.
    /// </summary>
    public void dinosaurBtn()
    {
        if (es.currentSelectedGameObject.transform.GetChild(1).GetComponent<Image>().enabled)
        {
            return;
        }
        levelPage.SetActive(false);
        loadingImg.SetActive(true);
        loadingSlider.gameObject.SetActive(true);
        es.SetSelectedGameObject(null);
        Resources.UnloadUnusedAssets();
        StartCoroutine(Loading(2));
    }

    /// <summary>
    /// Same loading pattern as dinosaurBtn, but from the main page and loading scene 4.
    /// </summary>
    public void yolkParkOceanBtn()
    {
        mainPage.SetActive(false);
        loadingImg.SetActive(true);
        loadingSlider.gameObject.SetActive(true);
        es.SetSelectedGameObject(null);
        Resources.UnloadUnusedAssets();
        StartCoroutine(Loading(4));
    }

    /// <summary>
    /// Plays the lesson's first video (mode 1). It stops the title voice-over, asks the cloud
    /// handle for play counts, and records the start time used for watch-time reports.
    /// </summary>
    public void watchBtn()
    {
        msgText.text = string.Empty;
        if (lessonPage.GetComponent<AudioSource>().isPlaying)
        {
            lessonPage.GetComponent<AudioSource>().Stop();
        }
        PlayerPrefs.SetInt(videoPlayerModeStr, 1);
        menueCloudHandle.SendMessage("GetVideoPlayTimes");
        startPlayTime = DateTime.Now;
        movieloadingImg.SetActive(true);
        StartCoroutine("playMovie");
    }

    /// <summary>
    /// Same as watchBtn but in mode 5, which selects the FOUNDURL key, and without the play-count
    /// request.
    /// </summary>
    public void foundBtn()
    {
        msgText.text = string.Empty;
        if (lessonPage.GetComponent<AudioSource>().isPlaying)
        {
            lessonPage.GetComponent<AudioSource>().Stop();
        }
        PlayerPrefs.SetInt(videoPlayerModeStr, 5);
        startPlayTime = DateTime.Now;
        movieloadingImg.SetActive(true);
        StartCoroutine("playMovie");
    }

    public void eventBtn()
    {
    }

    /// <summary>
    /// Cancels the next-episode countdown before replaying, so the countdown cannot start another
    /// lesson while this video plays. The video mode is left unchanged.
    /// </summary>
    public void wacthAgainBtn()
    {
        StopCoroutine("AutoPlayNextVideo");
        startPlayTime = DateTime.Now;
        movieOutPage.SetActive(false);
        PNMText.text = string.Empty;
        movieloadingImg.SetActive(true);
        StartCoroutine("playMovie");
    }

    /// <summary>
    /// Runs every frame. It scrolls the purchase page while the arrow keys are held and the login
    /// panel is closed, ticks both verification-code countdowns, and makes Tab move focus downward.
    /// </summary>
    void LoginFunc()
    {
        if (!loginPanel.activeSelf)
        {
            if (panal_PurchasePage.activeSelf == true)
            {
                if (Input.GetKey(KeyCode.DownArrow))
                {
                    // Scrolls at 400 units per second and stops at y 14600 going down and y -598
                    // going up; a single frame may overshoot the limit by one step.
                    if (panal_PurchasePage.transform.GetChild(0).GetComponent<RectTransform>().localPosition.y < 14600)
                    {
                        panal_PurchasePage.transform.GetChild(0).GetComponent<RectTransform>().localPosition += new Vector3(0, 400, 0) * Time.deltaTime;
                    }
                }

                if (Input.GetKey(KeyCode.UpArrow))
                {
                    if (panal_PurchasePage.transform.GetChild(0).GetComponent<RectTransform>().localPosition.y > -598)
                    {
                        panal_PurchasePage.transform.GetChild(0).GetComponent<RectTransform>().localPosition -= new Vector3(0, 400, 0) * Time.deltaTime;
                    }
                }
            }
        }

        if (trigger_VerCodeRequest)
        {
            TimeCountDown(1);
        }
        if (trigger_VerCodeValidity)
        {
            TimeCountDown(2);
        }

        if (Input.GetKeyDown(KeyCode.Tab))
        {
            // Moves to the selectable below the current one. For an input field, it also simulates
            // a pointer click so that the text caret appears.
            Selectable nextButton = es.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
            if (nextButton != null)
            {
                InputField inputfield = nextButton.GetComponent<InputField>();
                if (inputfield != null)
                {
                    inputfield.OnPointerClick(new PointerEventData(es));  //if it's an input field, also set the text caret
                }
                es.SetSelectedGameObject(nextButton.gameObject, new BaseEventData(es));
            }
        }
    }

    /// <summary>
    /// Hides child 1, the lock image, of the first five children of every level panel. Each panel
    /// must have at least five children, or GetChild throws.
    /// </summary>
    public void UnLockAllCurses()
    {
        for (int k = 0; k < levelPage.transform.childCount; k++)
        {
            for (int j = 0; j < 5; j++)
            {
                levelPage.transform.GetChild(k).GetChild(j).GetChild(1).GetComponent<Image>().enabled = false;
            }
        }
    }

    /// <summary>
    /// 确认号码无误并提交，激活成功
    /// </summary>
    public void Login_Yes()
    {
        if (triggerSubmit)
        {
            triggerSubmit = false;
            if (text_verCode.text == verCodeOnServer)
            {
                loginPage.SetActive(false);
                loginSucessPage.SetActive(true);
                es.SetSelectedGameObject(SucessContinue);
                StartCoroutine("PushInforToServer");
            }
            else
            {
                text_phoneNumResult.text = "验证码错误";
                Debug.LogError("wrong VerCode!");
                triggerSubmit = true;
            }
        }
    }

    /// <summary>
    /// 取消激活
    /// </summary>
    public void Login_Cancel()
    {
        loginPanel.SetActive(false);
        if (openLoginFromPurchase)
        {
            es.SetSelectedGameObject(btn_lift);
        }
        else if (openLoginFromActive)
        {
            es.SetSelectedGameObject(btn_BuyCourses);
        }
        else
        {
            Button[] aBtn = mainPage.gameObject.GetComponentsInChildren<Button>();
            es.SetSelectedGameObject(aBtn[2].gameObject);
            tempSelectGo = es.currentSelectedGameObject;
        }
    }

    /// <summary>
    /// 激活成功后继续返回
    /// </summary>
    public void Login_Continue()
    {
        PlayerPrefs.SetInt("userRegistered", 1);
        loginPanel.SetActive(false);
        if (openLoginFromPurchase)
        {
            OpenFillOrderPanel();
        }
        else if(openLoginFromActive)
        {
            levelPage.SetActive(false);
            loadingImg.SetActive(true);
            loadingSlider.gameObject.SetActive(true);
            Resources.UnloadUnusedAssets();
            StartCoroutine(Loading(3));
        }
        else
        {
            Button[] aBtn = mainPage.gameObject.GetComponentsInChildren<Button>();
            es.SetSelectedGameObject(aBtn[2].gameObject);
            tempSelectGo = es.currentSelectedGameObject;
        }
    }

    /// <summary>
    /// 发送获取验证码请求
    /// </summary>
    public void GetVercodeBtn()
    {
        if (!trigger_VerCodeRequest)
        {
            CheckPhoneNum();
        }
    }

    /// <summary>
    /// The only check is a length of exactly 11 characters; the content is not checked for digits.
    /// </summary>
    void CheckPhoneNum()
    {
        Debug.Log(text_phoneNumber.text);
        text_phoneNumResult.text = string.Empty;
        if (text_phoneNumber.text != null && text_phoneNumber.text.Length == 11)
        {
            //验证成功，通过Http请求发送验证码
            StartCoroutine("GetVerCode");
        }
        else
        {
            Debug.Log("手机号码格式不正确");
            text_phoneNumResult.text = "手机号码格式不正确";
            triggerSubmit = true;
        }
    }

    /// <summary>
    /// The WWWForm serves only to obtain a header dictionary, and the body is raw JSON with the
    /// number unquoted. Both countdowns are armed around the request, so the button stays locked
    /// even when the request fails. verCodeOnServer changes only when statusMsg equals the success
    /// text.
    /// </summary>
    IEnumerator GetVerCode()
    {
        WWWForm form = new WWWForm();
        form.AddField("phoneNumber", text_phoneNumber.text);
        Dictionary<string, string> head = form.headers;
        head["Content-Type"] = "application/json";
        Debug.Log(head.ContainsValue("application/json"));
        string mystring = "{\"phoneNumber\":" + text_phoneNumber.text + "}";
        byte[] rawData = System.Text.Encoding.UTF8.GetBytes(mystring);
        //开始返回验证码倒计时
        trigger_VerCodeRequest = true;
        WWW www = new WWW(verCodeURL, rawData, head);
        yield return www;
        //开始验证码有效倒计时
        trigger_VerCodeValidity = true;
        if (www.error != null)
        {

            text_phoneNumResult.text = www.error;
            trigger_VerCodeRequest = true;
            trigger_VerCodeValidity = true;
        }
        else
        {
            JsonData data = JsonMapper.ToObject(www.text);
            Debug.Log("VerCode response received");
            trigger_VerCodeRequest = true;
            trigger_VerCodeValidity = true;
            String result = (String)data["statusMsg"];
            if (result == "成功")
            {
                verCodeOnServer = (string)data["verifyCode"];
                Debug.Log("verCodeOnServer received");
            }
        }
    }

    /// <summary>
    /// Posts the stored user id with a fixed 366-day activation period and shows any transport
    /// error in the login result text.
    /// </summary>
    IEnumerator UpdateActiveState()
    {
        int userId = PlayerPrefs.GetInt("UserID");
        WWWForm form = new WWWForm();
        Dictionary<string, string> head = form.headers;
        head["Content-Type"] = "application/json";
        Debug.Log(head.ContainsValue("application/json"));
        string mystring = "{\"Uid\":" + userId + ",\"Day\":" + 366 + "}";
        byte[] rawData = Encoding.UTF8.GetBytes(mystring);
        Debug.Log(mystring);
        WWW www = new WWW(submitActiveData, rawData, head);
        yield return www;
        if (www.error != null)
        {
            text_phoneNumResult.text = www.error;
        }
        else
        {
            JsonData jData = JsonMapper.ToObject(www.text);
            Debug.Log(www.text);
            bool isHttpActive = (bool)jData["success"];
            if (isHttpActive)
            {
                Debug.Log("更新剩余激活时间成功！");
            }
        }
    }

    /// <summary>
    /// 验证码匹配成功后，向服务器推送用户信息
    /// </summary>
    /// <returns></returns>
    IEnumerator PushInforToServer()
    {
        PlayerPrefs.SetString("phoneNum", text_phoneNumber.text);
        WWWForm form = new WWWForm();
        Dictionary<string, string> head = form.headers;
        head["Content-Type"] = "application/json";
        string mystring = "{\"userName\":\"" + SystemInfo.deviceType + "\",\"gender\":" + 1
                          + ",\"age\":" + 3 + ",\"phoneNumber\":\"" + text_phoneNumber.text + "\",\"birthday\":\"1991-1-10\",\"verifyCode\":\"" + text_verCode.text
                          + "\",\"iMEI\":\"" + SystemInfo.deviceUniqueIdentifier + "\"}";
        byte[] rawData = Encoding.UTF8.GetBytes(mystring);
        Debug.Log("register request sent");
        WWW www = new WWW(registerURL, rawData, head);
        yield return www;
        if (www.error != null)
        {
            text_phoneNumResult.text = www.error;
        }
        else
        {
            JsonData jData = JsonMapper.ToObject(www.text);
            Debug.Log("The result is : " + www.text);
            int userId = (int)(jData["data"]["id"]);
            string message = (string)jData["message"];
            bool isReg = (bool)jData["isReg"];
            bool isHttplogin = (bool)jData["success"];
            int activeTimeLeft = (int)jData["data"]["activateData"];
            PlayerPrefs.SetInt("activeTimeLeft", activeTimeLeft);
            Debug.Log(isReg + " " + activeTimeLeft);
            // Either the registration message or success being true counts as success. A positive
            // activateData also marks the device as activated, which LockSet later turns into
            // unlocking every lesson.
            if (message == "注册成功!" || isHttplogin)
            {
                PlayerPrefs.SetInt("UserID", userId);

                if (isReg)
                {
                    Debug.Log("用户登录成功！");
                }
                else
                {
                    Debug.Log("用户注册成功！");
                }

                if (activeTimeLeft > 0)
                {
                    PlayerPrefs.SetInt("curDeviceIsActived", 1);
                }
            }
            else
            {
                text_phoneNumResult.text = "注册未成功，请重新提交";
                triggerSubmit = true;
            }
        }
    }

    /// <summary>
    /// isPay is 0 when the order is created and 1 after payment. The consignee fields come from
    /// PlayerPrefs, which CheckFillOrderInfoFromServer fills; the region, product and price 198 are
    /// fixed.
    /// </summary>
    IEnumerator PushOrderInfoToServer(int isPay)
    {
        WWWForm form = new WWWForm();
        Dictionary<string, string> head = form.headers;
        head["Content-Type"] = "application/json";
        string mystring = "{\"userId\":" + "\"" + PlayerPrefs.GetInt("UserID") + "\"," + "\"name\":" + "\""
            + PlayerPrefs.GetString("DefaultConsigneeName") + "\"," + "\"phoneNumber\":" + "\"" + PlayerPrefs.GetString("DefaultConsigneePhoneNumber") + "\"," + "\"province\":" +
            "\"浙江\"," + "\"city\":" + "\"杭州\"," + "\"address\":" + "\"" + PlayerPrefs.GetString("DefaultConsigneeAddress") + "\"," + "\"productName\":" + "\"大礼包\"," +
            "\"price\":" + "\"" + 198 + "\"," + "\"isPay\":" + "\"" + isPay + "\"," + "\"isSend\":" + "\"0\"}";

        byte[] rawData = Encoding.UTF8.GetBytes(mystring);
        Debug.Log(mystring);
        WWW www = new WWW(submitOrderInfoURL, rawData, head);
        yield return www;
        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            JsonData jData = JsonMapper.ToObject(www.text);
            Debug.Log("The result is : " + www.text);
            bool isHttpPost = (bool)jData["success"];
            if (isHttpPost)
            {
                Debug.Log("提交订单成功！");
            }
            else
            {
                Debug.Log("提交订单未成功！");
            }
        }
    }

    /// <summary>
    /// 获取订单信息
    /// </summary>
    /// <returns></returns>
    IEnumerator GetOrderList()
    {
        string getOrderListURL = getOrderURL + PlayerPrefs.GetInt("UserID");
        WWW www = new WWW(getOrderListURL);
        yield return www;
        if (www.error != null)
        {
            Debug.Log(www.error);
        }
        else
        {
            JsonData jData = JsonMapper.ToObject(www.text);
            Debug.Log("The result is : " + www.text);
            int orderNum = jData["data"].Count;
            Debug.Log("orderNum is : " + orderNum);
            if (orderNum > 0)
            {
                int orderId = (int)jData["data"][0]["id"];
                Debug.Log("user id of Order : " + orderId);
            }
            bool isHttpOk = (bool)jData["success"];
            if (isHttpOk)
            {
                Debug.Log("获取订单成功！");
            }
            else
            {
                Debug.Log("获取订单未成功！");
            }
        }
    }

    /// <summary>
    /// Mode 1 shows whole seconds left by truncation, so 29.6 shows "29". Reaching 0 happens once
    /// less than one second remains, so the 30-second wait ends after about 29 s. Either mode
    /// ending clears both triggers, while only that mode's timer is reset.
    /// </summary>
    void TimeCountDown(int mode)
    {
        if (mode == 1)
        {
            tcd_VerCode = tcd_VerCode - Time.deltaTime;
            int tcd = (int)tcd_VerCode;
            text_VerCodeTimeCountDown.text = tcd.ToString();
            if (tcd <= 0)
            {
                trigger_VerCodeRequest = false;
                trigger_VerCodeValidity = false;
                tcd_VerCode = 30;
                text_VerCodeTimeCountDown.text = string.Empty;
            }
        }
        else if (mode == 2)
        {
            tcd_VerCodeValidity = tcd_VerCodeValidity - Time.deltaTime;
            int tcd = (int)tcd_VerCodeValidity;
            if (tcd <= 0)
            {
                //标记验证码是否失效
                trigger_VerCodeRequest = false;
                trigger_VerCodeValidity = false;
                tcd_VerCodeValidity = 120;
            }
        }
    }

    /// <summary>
    /// Masks the middle digits of the stored phone number, keeping the first 3 and the last 4:
    /// "12345678901" becomes "123****8901". A stored value shorter than 11 characters throws.
    /// </summary>
    public void PersonalCenterBtn()
    {
        string temp_firstPart = PlayerPrefs.GetString("phoneNum").Substring(0, 3);
        string temp_secondPart = PlayerPrefs.GetString("phoneNum").Substring(7, 4);
        personalCenter_UserId.GetComponent<Text>().text = temp_firstPart + "****" + temp_secondPart;
    }

    /// <summary>
    /// Unregistered users go through the login panel first; registered users load scene 3 directly.
    /// </summary>
    public void ActiveBtn()
    {
        if (PlayerPrefs.GetInt("userRegistered") == 0)
        {
            openLoginFromActive = true;
            loginPanel.SetActive(true);
            es.SetSelectedGameObject(Inputfield_phoneNumber);
        }
        else
        {
            levelPage.SetActive(false);
            loadingImg.SetActive(true);
            loadingSlider.gameObject.SetActive(true);
            Resources.UnloadUnusedAssets();
            StartCoroutine(Loading(3));
        }
    }

	/// <summary>
	/// Remembers the focused lesson, then swaps the unlock panel for the purchase page and hides
	/// the level page; Escape in BackFunction reverses this swap.
	/// </summary>
	public void BuyCourses()
    {
        tempSelectGo = es.currentSelectedGameObject;
        panal_UnlockCourse.SetActive(false);
        //购买大礼包选项
        panal_PurchasePage.SetActive(true);
        es.SetSelectedGameObject(btn_lift);
        levelPage.SetActive(false);
    }

    /// <summary>
    /// 购买大礼包
    /// </summary>
    public void ShowToolkitPage()
    {
        directOpenToolkit = true;
        tempSelectGo = es.currentSelectedGameObject;
        panal_InAppPurchase.SetActive(true);
        panal_PurchasePage.SetActive(true);
        es.SetSelectedGameObject(btn_lift);
    }

    /// <summary>
    /// 隐藏课程开发情况提示
    /// </summary>
	public void HideCourseTip()
    {
        courseDevelopTips.SetActive(false);
        es.SetSelectedGameObject(tempSelectGo);
    }

    /// <summary>
    /// 显示游戏说明
    /// </summary>
	public void ShowHelpTip()
    {
        ShowAndHideFunc(helpTips);
    }

    /// <summary>
    /// Toggles an overlay. While it is open, the selected button's navigation is set to None, so
    /// arrow keys cannot move focus behind it. On close, the saved navigation is restored with mode
    /// Explicit. Both paths need the selected object to carry a Button, and focusedObj lets Escape
    /// close the overlay.
    /// </summary>
    public void ShowAndHideFunc(GameObject obj)
    {
        if (obj.activeSelf)
        {
            tempNavigation.mode = Navigation.Mode.Explicit;
            es.currentSelectedGameObject.GetComponent<Button>().navigation = tempNavigation;
            obj.SetActive(false);
            focusedObj = null;
        }
        else
        {
            tempNavigation = es.currentSelectedGameObject.GetComponent<Button>().navigation;
            currentNavigation.mode = Navigation.Mode.None;
            es.currentSelectedGameObject.GetComponent<Button>().navigation = currentNavigation;
            obj.SetActive(true);
            focusedObj = obj;
        }
    }

    /// <summary>
    /// Navigation saved from the button that opened an overlay, and the overlay itself, both read
    /// again by BackFunction.
    /// </summary>
    private Navigation currentNavigation;
    private Navigation tempNavigation;
    private GameObject focusedObj;

    /// <summary>
    /// 隐藏操作说明
    /// </summary>
	public void HideHelpTip()
    {
        helpTips.SetActive(false);
        es.SetSelectedGameObject(tempSelectGo);
    }

    //购买包年服务
    public void BuyBigLiftInApp()
    {
        if (PlayerPrefs.GetInt("userRegistered") == 0)
        {
            openLoginFromPurchase = true;
            loginPanel.SetActive(true);
            es.SetSelectedGameObject(Inputfield_phoneNumber);
        }
        else
        {
            OpenFillOrderPanel();
        }
    }

    /// <summary>
    /// Sets the product through the Android plugin and starts native payment; nothing shown here
    /// handles the result.
    /// </summary>
    public void OrderInfo_PayBtn()
    {
        Debug.Log("call native pay func~");
        AndroidPluginManager.SetProductUnity("handict_001", "测试产品一号", "0.01");
        AndroidPluginManager.PayFuncUnity();

    }

    public void OrderInfo_CancleBtn()
    {
        panel_OrderInfo.SetActive(false);
        es.SetSelectedGameObject(btn_lift);
    }

    /// <summary>
    /// Builds the QR code, pre-fills the form from the last saved consignee, and starts polling the
    /// server every 5 s for details entered through the QR page.
    /// </summary>
    public void OpenFillOrderPanel()
    {
        UpdateQrCode();
        fillOrder_ConsigneeName.GetComponent<Text>().text = PlayerPrefs.GetString("DefaultConsigneeName");
        fillOrder_ConsigneePhoneNumber.GetComponent<Text>().text = PlayerPrefs.GetString("DefaultConsigneePhoneNumber");
        fillOrder_ConsigneeAddress.GetComponent<Text>().text = PlayerPrefs.GetString("DefaultConsigneeAddress");
        panel_FillOrder.SetActive(true);
        EventSystem.current.SetSelectedGameObject(fillOrder_CreateOrder);
        StartCoroutine("CheckFillOrderInfoFromServer");
    }

    //每5s向服务器获取填写订单情况
    IEnumerator CheckFillOrderInfoFromServer()
    {
        string getUserOrderInfoURL_withUserId = getUserOrderInfoURL + PlayerPrefs.GetInt("UserID");
        Debug.Log("Check Fill Order URL : " + getUserOrderInfoURL_withUserId);
        WWW www = new WWW(getUserOrderInfoURL_withUserId);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("1308 : " + www.error);
        }
        else
        {
            JsonData jData = JsonMapper.ToObject(www.text);
            Debug.Log("The result is : " + www.text);
            int orderId = (int)jData["data"]["id"];
            Debug.Log("cur user name of Order : " + (string)jData["data"]["userName"]);
            PlayerPrefs.SetString("DefaultConsigneeName", (string)jData["data"]["userName"]);
            if (jData["data"]["receiverMobile"] != null)
            {
                PlayerPrefs.SetString("DefaultConsigneePhoneNumber", (string)jData["data"]["receiverMobile"]);
            }
            if (jData["data"]["address"] != null)
            {
                PlayerPrefs.SetString("DefaultConsigneeAddress", (string)jData["data"]["address"]);
            }
            Debug.Log("cur user id of Order : " + orderId);
            bool isHttpOk = (bool)jData["success"];
            if (isHttpOk)
            {
                Debug.Log("获取用戶信息成功！");
            }
            else
            {
                Debug.Log("获取用戶信息未成功！");
            }
        }
        fillOrder_ConsigneeName.GetComponent<Text>().text = PlayerPrefs.GetString("DefaultConsigneeName");
        fillOrder_ConsigneePhoneNumber.GetComponent<Text>().text = PlayerPrefs.GetString("DefaultConsigneePhoneNumber");
        fillOrder_ConsigneeAddress.GetComponent<Text>().text = PlayerPrefs.GetString("DefaultConsigneeAddress");
        yield return new WaitForSeconds(5);
        StartCoroutine("CheckFillOrderInfoFromServer");
    }

    /// <summary>
    /// 填写订单信息完毕，确认创建订单，显示订单信息面板
    /// </summary>
    public void fillOrder_CreateOrderBtn()
    {
        OrderInfo_OrderId.GetComponent<Text>().text = "dskt" + SystemInfo.deviceUniqueIdentifier.Substring(SystemInfo.deviceUniqueIdentifier.Length - 5, 5) + "00" + PlayerPrefs.GetInt("curOrderId");
        OrderInfo_ConsigneeName.GetComponent<Text>().text = PlayerPrefs.GetString("DefaultConsigneeName");
        OrderInfo_ConsigneePhoneNum.GetComponent<Text>().text = PlayerPrefs.GetString("DefaultConsigneePhoneNumber");
        OrderInfo_ConsigneeAddress.GetComponent<Text>().text = PlayerPrefs.GetString("DefaultConsigneeAddress");
        if (PlayerPrefs.GetString("DefaultConsigneeName") == string.Empty)
        {
            StartCoroutine("fillOrder_Tips_Show");
            fillOrder_Tips.transform.GetChild(0).GetComponent<Text>().text = "姓名不能为空！请用手机扫描右侧二维码填写";
            Debug.Log("請填寫用戶姓名");
        }
        else if (PlayerPrefs.GetString("DefaultConsigneePhoneNumber") == string.Empty || PlayerPrefs.GetString("DefaultConsigneePhoneNumber").Length != 11)
        {
            StartCoroutine("fillOrder_Tips_Show");
            fillOrder_Tips.transform.GetChild(0).GetComponent<Text>().text = "手机号码不能为空且必须为11位！请用手机扫描右侧二维码填写";
            Debug.Log("请填写正确的手机号码");
        }
        else if (PlayerPrefs.GetString("DefaultConsigneeAddress") == string.Empty)
        {
            StartCoroutine("fillOrder_Tips_Show");
            fillOrder_Tips.transform.GetChild(0).GetComponent<Text>().text = "收货地址不能为空！请用手机扫描右侧二维码填写";
            Debug.Log("請填寫收货地址");
        }
        else
        {
            // Only a valid form increments the stored order counter, submits the order unpaid,
            // stops polling and moves focus to the pay button.
            int curOrderId = PlayerPrefs.GetInt("curOrderId");
            curOrderId++;
            PlayerPrefs.SetInt("curOrderId", curOrderId);
            StartCoroutine("PushOrderInfoToServer", 0);
            StopCoroutine("CheckFillOrderInfoFromServer");
            panel_OrderInfo.SetActive(true);
            panel_FillOrder.SetActive(false);
            EventSystem.current.SetSelectedGameObject(OrderInfo_Pay);
        }
    }

    /// <summary>
    /// Shows the tip for 3 s. If it is already visible the call returns, so repeated presses only
    /// replace the text and do not restart the timer.
    /// </summary>
    IEnumerator fillOrder_Tips_Show()
    {
        if (fillOrder_Tips.activeSelf)
        {
            yield break;
        }
        else
        {
            fillOrder_Tips.SetActive(true);
            yield return new WaitForSeconds(3);
            fillOrder_Tips.SetActive(false);
        }
    }

    /// <summary>
    /// Also stops the polling coroutine, so leaving the form ends the server requests.
    /// </summary>
    public void fillOrder_CancleBtn()
    {
        fillOrder_Tips.SetActive(false);
        panel_FillOrder.SetActive(false);
        es.SetSelectedGameObject(btn_lift);
        StopCoroutine("CheckFillOrderInfoFromServer");
    }

    /// <summary>
    /// UTF-8 bytes are hashed, and each byte is appended formatted with "x", giving lowercase hex
    /// digits.
    /// </summary>
    public static string MD5Encrypt32(string password)
    {
        string cl = password;

        string pwd = "";

        MD5 md5 = MD5.Create();//实例化一个md5对像

        // 加密后是一个字节类型的数组，这里要注意编码UTF8/Unicode等的选择　

        byte[] s = md5.ComputeHash(Encoding.UTF8.GetBytes(cl));

        for (int i = 0; i < s.Length; i++)
        {
            // 将得到的字符串使用十六进制类型格式。格式后的字符是小写的字母，如果使用大写（X）则格式后的字符是大写字符 

            pwd = pwd + s[i].ToString("x");

        }
        return pwd;
    }

    /// <summary>
    /// Returns width times height Color32 pixels of a QR code, ready for Texture2D.SetPixels32 on a
    /// texture of the same size.
    /// </summary>
    private static Color32[] Encode(string textForEncoding,
          int width, int height)
    {
        var writer = new BarcodeWriter
        {
            Format = BarcodeFormat.QR_CODE,
            Options = new QrCodeEncodingOptions
            {
                Height = height,
                Width = width
            }
        };
        return writer.Write(textForEncoding);
    }

    /// <summary>
    /// The URL carries the user id and a sign made by MD5Encrypt32 over
    /// "userId=&lt;id&gt;&amp;key=&lt;key&gt;". It is drawn at 256x256, and then the 222x222 block
    /// starting at (17,17) is copied out, which trims 17 pixels of border on every side (17 + 222 +
    /// 17 = 256).
    /// </summary>
    public void UpdateQrCode()
    {
        encoded = new Texture2D(256, 256);
        var textForEncoding = this.QRCode_url + "userId=" + PlayerPrefs.GetInt("UserID") + "&sign=" + MD5Encrypt32("userId=" + PlayerPrefs.GetInt("UserID") + "&key=" + "YOUR_SIGN_KEY");

        // An empty string would be replaced by a fixed fallback address before encoding.
        if (textForEncoding == null || textForEncoding == string.Empty)
        {
            Debug.LogWarning(textForEncoding + "  ");
            textForEncoding = "http://www.baidu.com";
        }
        Debug.Log("QRString is : " + textForEncoding);
        if (textForEncoding != string.Empty)
        {
            var color32 = Encode(textForEncoding, encoded.width, encoded.height);
            encoded.SetPixels32(color32);
            encoded.Apply();
        }

        encoded1 = new Texture2D(222, 222);
        encoded1.SetPixels(encoded.GetPixels(17, 17, 222, 222));
        encoded1.Apply();
        QRCode_RawImage.GetComponent<RawImage>().texture = encoded1;
    }

    /// <summary>
    /// 付款成功打开活动
    /// </summary>
    void PaySuccess(string name)
    {
        UnLockAllCurses();
        PlayerPrefs.SetInt("curDeviceIsActived", 1);
        StartCoroutine("PushOrderInfoToServer", 1);
        panel_OrderInfo.SetActive(false);
        panal_InAppPurchase.SetActive(false);
        Debug.Log("产品: " + name + " 购买成功~");
    }

    /// <summary>
    /// Values 2 to 5 set the video mode; any other value leaves the previous mode. The mode picks
    /// the URL key prefix in PlayingMovieOnUnityMoviePlayer.
    /// </summary>
    public void PlayVideoClip(int partInt)
    {
        switch (partInt)
        {
            case 2:
                PlayerPrefs.SetInt(videoPlayerModeStr, 2);
                break;
            case 3:
                PlayerPrefs.SetInt(videoPlayerModeStr, 3);
                break;
            case 4:
                PlayerPrefs.SetInt(videoPlayerModeStr, 4);
                break;
            case 5:
                PlayerPrefs.SetInt(videoPlayerModeStr, 5);
                break;
        }
        if (lessonPage.GetComponent<AudioSource>().isPlaying)
        {
            lessonPage.GetComponent<AudioSource>().Stop();
        }
        startPlayTime = DateTime.Now;
        movieloadingImg.SetActive(true);
        StartCoroutine("playMovie");
    }

    /// <summary>
    /// Loading(1) runs up to its first yield inside StartCoroutine, so op1 already exists on the
    /// next line. Allowing activation at once lets scene 1 open as soon as it is loaded, without
    /// waiting for the slider.
    /// </summary>
    public void creatBtn()
    {
        lessonPage.SetActive(false);
        loadingImg.SetActive(true);
        loadingSlider.gameObject.SetActive(true);
        es.SetSelectedGameObject(null);
        Resources.UnloadUnusedAssets();
        StartCoroutine(Loading(1));
        op1.allowSceneActivation = true;
    }

    /// <summary>
    /// Return path from the video player. It clears both video flags, cancels the countdown and the
    /// lookup, unloads the video bundle, restores the lesson header from lessonTopTitle, replays
    /// the title voice-over, and reports the watch time.
    /// </summary>
    public void MovieOutBackToLessonPageBtn()
    {
        msgText.text = string.Empty;
        PlayerPrefs.SetString(isVideoToGameStr, "false");
        PlayerPrefs.SetString(isGameOutNeedToVideoStr, "false");
        movieloadingImg.SetActive(false);
        movieOutPage.SetActive(false);
        StopCoroutine("AutoPlayNextVideo");
        if (vJFileUrlwww != null && vJFileUrlwww.assetBundle != null)
        {
            vJFileUrlwww.assetBundle.Unload(false);
        }
        StopCoroutine("playMovie");
        PNMText.text = string.Empty;
        openedLessonNum = PlayerPrefs.GetInt(openedLessonNumStr);
        isFirstMove = true;
        print("setUI");
        lessonPage.SetActive(true);
        lessonPageTopImg.sprite = lessonTopTitle[openedLessonNum - 1].sprite;
        lessonPageBGImg.color = lessonTopTitle[openedLessonNum - 1].color;

        //实际步骤1:  创建课程并创建角色  2:  游戏 （播完目标动画之后开始）3:  录屏
        Button[] aBtn = lessonPage.gameObject.GetComponentsInChildren<Button>();

        // One button is selected now and the intended one at the end of the frame: mode 5 ends on
        // button 1, any other mode on button 0.
        if (PlayerPrefs.GetInt(videoPlayerModeStr) == 5)
        {
            es.SetSelectedGameObject(aBtn[0].gameObject);
            StartCoroutine(WaitForSelectGo(aBtn[1].gameObject));
        }
        else
        {
            es.SetSelectedGameObject(aBtn[1].gameObject);
            StartCoroutine(WaitForSelectGo(aBtn[0].gameObject));
        }

        tempSelectGo = es.currentSelectedGameObject;
        tempLessonPageSelectGoForAudio = es.currentSelectedGameObject;
        NextBtnAudio.clip = lessonMenueSelectSounds[0];
        lessonPage.GetComponent<AudioSource>().clip = lessonTitleSounds[openedLessonNum - 1];
        lessonPage.GetComponent<AudioSource>().Play();
        //測試視頻播放時長
        durTimes = DateTime.Now - startPlayTime;
        print("观看时长为  " + durTimes + "  s");
        // The cloud handle receives the lesson number and the TimeSpan as one object array through
        // SendMessage.
        object[] parameters = { PlayerPrefs.GetInt(openedLessonNumStr), durTimes };
        menueCloudHandle.SendMessage("UpdateVideoPlayTimes", parameters);
        backGo = levelPage;
    }


    /// <summary>
    /// 玩视频玩中，到的创建课程并创建角色的流程出现跳转入口
    /// </summary>
    public void MovieOutToGameBtn()
    {
        PlayerPrefs.SetString(isVideoToGameStr, "true");
        movieloadingImg.SetActive(false);
        StopCoroutine("AutoPlayNextVideo");
        StopCoroutine("playMovie");
        PNMText.text = string.Empty;
        loadingImg.SetActive(true);
        loadingSlider.gameObject.SetActive(true);
        movieOutPage.SetActive(false);
        es.SetSelectedGameObject(null);
        //測試視頻播放時長
        durTimes = DateTime.Now - startPlayTime;
        print("观看时长为  " + durTimes + "  s");
        Resources.UnloadUnusedAssets();
        object[] parameters = { PlayerPrefs.GetInt(openedLessonNumStr), durTimes };
        menueCloudHandle.SendMessage("UpdateVideoPlayTimesToGameMode", parameters);
    }
    public void MoreInfoBtn()
    {
        ShowAndHideFunc(moreInfoPage);
    }

    /// <summary>
    /// Clearing IsGameOuted makes the next launch take SetUI's fresh-start path.
    /// </summary>
    public void quitBtn()
    {
        PlayerPrefs.SetInt(isGameOutedStr, 0);
        Application.Quit();
    }

    /// <summary>
    /// Closes the quit dialog and refocuses main page button 2 at the end of the frame.
    /// </summary>
    public void cancelBtn()
    {
        quitPage.SetActive(false);
        Button[] aBtn = mainPage.gameObject.GetComponentsInChildren<Button>();
        StartCoroutine(WaitForSelectGo(aBtn[2].gameObject));
    }

    /// <summary>
    /// Hides the selected button itself and shows the loading cover, then reports the watch time
    /// under the game-mode message.
    /// </summary>
    public void videoScanBtnEnter()
    {
        es.currentSelectedGameObject.SetActive(false);
        loadingImg.SetActive(true);
        loadingSlider.gameObject.SetActive(true);
        moviePlayPage.SetActive(false);
        //测试视频播放时长
        durTimes = DateTime.Now - startPlayTime;
        print("观看时长为  " + durTimes + "  s");
        object[] parameters = { PlayerPrefs.GetInt(openedLessonNumStr), durTimes };
        menueCloudHandle.SendMessage("UpdateVideoPlayTimesToGameMode", parameters);
    }

    /// <summary>
    /// Resets isFirstMove, so the next visit to the level page plays the intro scroll again. An
    /// unregistered user sees the login panel once, on the first launch only, guarded by
    /// firstTimeOpenApp. backGo becomes null, so Escape here opens the quit dialog.
    /// </summary>
    private void OpenMainPage()
    {
        if (!BGMAudio.isPlaying)
        {
            BGMAudio.Play();
        }
        if (!es.sendNavigationEvents)
        {
            es.sendNavigationEvents = true;
        }
        isLevelPageAudioEnd = false;
        isFirstMove = false;
        agePage.SetActive(false);
        StartCoroutine(LoadingAgeImg(PlayerPrefs.GetInt(userAgeStr)));
        mainPage.SetActive(true);
        if (PlayerPrefs.GetInt("userRegistered") == 0)
        {
            if (PlayerPrefs.GetInt("firstTimeOpenApp") == 0)
            {
                loginPanel.SetActive(true);
                es.SetSelectedGameObject(Inputfield_phoneNumber);
                PlayerPrefs.SetInt("firstTimeOpenApp", 1);
            }
            else
            {
                Button[] aBtn = mainPage.gameObject.GetComponentsInChildren<Button>();
                es.SetSelectedGameObject(aBtn[2].gameObject);
                tempSelectGo = es.currentSelectedGameObject;
            }
        }
        else
        {
            Button[] aBtn = mainPage.gameObject.GetComponentsInChildren<Button>();
            es.SetSelectedGameObject(aBtn[2].gameObject);
            tempSelectGo = es.currentSelectedGameObject;
        }
        backGo = null;
    }

    /// <summary>
    /// One-shot: playStartMovie sets the flag a frame after showing the first page, and here
    /// navigation is enabled and the main page audio plays once.
    /// </summary>
    void CloseStartMovie()
    {
        if (isStartAppMovieEnd)
        {
            es.sendNavigationEvents = true;
            mainPage.GetComponent<AudioSource>().Play();
            isStartAppMovieEnd = false;
        }
    }

    /// <summary>
    /// Lays out the level panels and focuses the first lesson button of level 1. It then parks the
    /// page at y 1620 (1080 * 1.5), the point from which SelectMove's intro scroll eases down to
    /// -3240.
    /// </summary>
    private void OpenLevelPage()
    {
        print("OpenLevelPage!!!!!!!!");
        mainPage.SetActive(false);
        backGo = mainPage;
        levelPage.SetActive(true);
        aLevelImg = levelPage.GetComponentsInChildren<Outline>();
        levelPage.GetComponent<RectTransform>().sizeDelta = new Vector2(1920, (1080 * aLevelImg.Length));
        levelPage.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -1080 * aLevelImg.Length / 2);
        for (int i = 0; i < aLevelImg.Length; i++)
        {
            aLevelImg[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -540 - (i) * 1080);
            if (i == 0)
            {
                Button[] level1_btn;
                level1_btn = aLevelImg[i].GetComponentsInChildren<Button>();
                es.SetSelectedGameObject(level1_btn[0].gameObject);
            }
        }
        levelPage.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 1080 * 1.5f, 0);
    }

    /// <summary>
    /// The lesson number is the selected button's index in the "lessonbtn" tag list plus one.
    /// Numbers above FinishCourseNum show the in-development tip. A button with no title sprite, or
    /// with its lock image enabled, opens the unlock panel instead. Otherwise the lesson page
    /// opens, and the number is stored for later scenes.
    /// </summary>
    private void OpenLessonPage()
    {
        int i = 1;
        GameObject[] buttonList;
        buttonList = GameObject.FindGameObjectsWithTag("lessonbtn");
        print("buttonList length!!!!" + buttonList.Length);
        for (int k = 0; k < buttonList.Length; k++)
        {
            if (es.currentSelectedGameObject == buttonList[k].gameObject)
            {
                i = k + 1;
                print(es.currentSelectedGameObject + "  lessonNum: " + i + "FinishCourseNum: " + PlayerPrefs.GetInt("FinishCourseNum"));
            }
        }
        if (i > PlayerPrefs.GetInt("FinishCourseNum"))
        {
            tempSelectGo = es.currentSelectedGameObject;
            courseDevelopTips.SetActive(true);
            developTipBtn.SetActive(true);
            es.SetSelectedGameObject(developTipBtn);
            return;
        }
        Image[] myImg = es.currentSelectedGameObject.GetComponentsInChildren<Image>();

        if (myImg[1].sprite == null)
        {
            tempSelectGo = es.currentSelectedGameObject;
            tmpLesson = es.currentSelectedGameObject;
            panal_InAppPurchase.SetActive(true);
            panal_UnlockCourse.SetActive(true);
            es.SetSelectedGameObject(btn_BuyCourses);
            print("not found sprite!!!!");
            return;
        }
        else
        {
            if (myImg[2].enabled == true)
            {
                tempSelectGo = es.currentSelectedGameObject;
                tmpLesson = es.currentSelectedGameObject;
                panal_InAppPurchase.SetActive(true);
                panal_UnlockCourse.SetActive(true);
                es.SetSelectedGameObject(btn_BuyCourses);
                print("lock lesseon can't open!!!!");
                return;
            }
        }

        lessonPageTopImg.sprite = myImg[1].sprite;
        lessonPageBGImg.color = myImg[1].color;
        levelPage.SetActive(false);
        backGo = levelPage;
        openedLessonNum = i;
        PlayerPrefs.SetInt(openedLessonNumStr, openedLessonNum);
        print("选择第  " + openedLessonNum + "  lesson");
        lessonPage.SetActive(true);
        lessonPage.GetComponent<AudioSource>().clip = lessonTitleSounds[i - 1];
        lessonPage.GetComponent<AudioSource>().Play();
        Button[] aBtn = lessonPage.gameObject.GetComponentsInChildren<Button>();
        StartCoroutine(WaitForSelectGo(aBtn[0].gameObject));
    }



    /// <summary>
    /// Selects the move.
    /// </summary>
    private void SelectMove()
    {
        if (es.currentSelectedGameObject == null)
        {
            return;
        }
        if (es.currentSelectedGameObject.transform.parent.gameObject.tag != "levelBtn")
        {
            return;
        }

        if (tempSelectGo.transform.parent.gameObject != es.currentSelectedGameObject.transform.parent.gameObject)
        {
            for (int i = 0; i < aLevelImg.Length; i++)
            {
                if (aLevelImg[i].gameObject == es.currentSelectedGameObject.transform.parent.gameObject)
                {
                    targetPos = -1080 * aLevelImg.Length / 2 + 1080 * i;
                    starTime = Time.time;
                    openedLevelNum = i + 1;
                    PlayerPrefs.SetInt(openedLevelNumStr, openedLevelNum);
                    print("选择第  " + openedLevelNum + "  level");
                    if (isFirstMove)
                    {
                        NextLevelAudio.Play();
                    }
                }
            }
        }
        // The intro scroll plays the page-open sound once and disables navigation until the page
        // is within one unit of -3240. Only then are input and the dinosaurs enabled.
        if (isFirstMove == false)
        {
            if (isLevelPageAudioEnd == false)
            {
                isLevelPageAudioEnd = true;
                LevelPageOpenAudio.Play();
                es.sendNavigationEvents = false;
            }
            levelPage.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, Mathf.Lerp(levelPage.GetComponent<RectTransform>().anchoredPosition.y, -3240f, (Time.time - starTime) * firstMoveSpeed));
            if (levelPage.GetComponent<RectTransform>().anchoredPosition.y <= -3239f)
            {
                isFirstMove = true;
                es.sendNavigationEvents = true;
                startDinosaurFunc = true;
            }
        }
        else
        {
            levelPage.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, Mathf.Lerp(levelPage.GetComponent<RectTransform>().anchoredPosition.y, targetPos, (Time.time - starTime) * speed));
            tempSelectGo = es.currentSelectedGameObject;
        }
        tempSelectGo = es.currentSelectedGameObject;
    }

    /// <summary>
    /// Plays NextBtnAudio when focus moves between siblings and the level-change sound is not
    /// playing. Off the lesson page, clip 0 is used. On the lesson page, returning to the button
    /// just left (or a first move while clip 0 is set) flips between clips 2 and 1, so moving back
    /// and forth alternates the two sounds.
    /// </summary>
    void BtnAudioPlay()
    {
        if (es.currentSelectedGameObject == null)
        {
            return;
        }
        if (tempSelectGoForAudio != es.currentSelectedGameObject)
        {
            if (tempSelectGoForAudio != null)
            {
                if (!NextLevelAudio.isPlaying)
                {
                    if (tempSelectGoForAudio.transform.parent == es.currentSelectedGameObject.transform.parent)
                    {
                        if (lessonPage.activeSelf)
                        {
                            print(tempLessonPageSelectGoForAudio);
                            if (es.currentSelectedGameObject == tempLessonPageSelectGoForAudio || NextBtnAudio.clip == lessonMenueSelectSounds[0])
                            {
                                print("1");
                                if (NextBtnAudio.clip == lessonMenueSelectSounds[1] || NextBtnAudio.clip == lessonMenueSelectSounds[0])
                                {
                                    print("2");
                                    NextBtnAudio.clip = lessonMenueSelectSounds[2];
                                }
                                else if (NextBtnAudio.clip == lessonMenueSelectSounds[2] || NextBtnAudio.clip == lessonMenueSelectSounds[0])
                                {
                                    print("3");
                                    NextBtnAudio.clip = lessonMenueSelectSounds[1];
                                }
                            }
                            tempLessonPageSelectGoForAudio = tempSelectGoForAudio;
                        }
                        else
                        {
                            tempLessonPageSelectGoForAudio = es.currentSelectedGameObject;
                            NextBtnAudio.clip = lessonMenueSelectSounds[0];
                            print("NextBtnAudio.clip    " + NextBtnAudio.clip);
                        }
                        NextBtnAudio.Play();
                    }
                }
            }
        }
        tempSelectGoForAudio = es.currentSelectedGameObject;
    }

    /// <summary>
    /// A null selection is restored on every frame. Escape is then resolved in priority order:
    /// order form, order info, open overlay, login panel (ignored while an object named with
    /// "Input" is focused), unlock panel, purchase page, movie-out or age page (ignored), and
    /// finally the backGo chain.
    /// </summary>
    private void BackFunction()
    {
        if (es.currentSelectedGameObject == null)
        {
            es.SetSelectedGameObject(tempSelectGo);
        }
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (panel_FillOrder.activeSelf)
            {
                fillOrder_CancleBtn();
                return;
            }
            else if (panel_OrderInfo.activeSelf)
            {
                OrderInfo_CancleBtn();
                return;
            }
            else if (focusedObj != null && focusedObj.activeSelf)
            {
                tempNavigation.mode = Navigation.Mode.Explicit;
                es.currentSelectedGameObject.GetComponent<Button>().navigation = tempNavigation;
                focusedObj.SetActive(false);
                focusedObj = null;
                return;
            }

            //如果点击返回键并且激活页面开启则关闭
            if (loginPanel.activeSelf == true)
            {
                if (es.currentSelectedGameObject.name.Contains("Input"))
                {
                    return;
                }
                else
                {
                    loginPanel.SetActive(false);
                    Button[] aBtn = mainPage.gameObject.GetComponentsInChildren<Button>();
                    es.SetSelectedGameObject(aBtn[2].gameObject);
                    tempSelectGo = es.currentSelectedGameObject;
                }
            }
            else if (panal_UnlockCourse.activeSelf == true)
            {
                panal_UnlockCourse.SetActive(false);
                panal_InAppPurchase.SetActive(false);
                es.SetSelectedGameObject(tmpLesson);
            }
            else if (panal_PurchasePage.activeSelf == true)
            {
                if (directOpenToolkit)
                {
                    directOpenToolkit = false;
                    panal_InAppPurchase.SetActive(false);
                    panal_PurchasePage.SetActive(false);
                    es.SetSelectedGameObject(tempSelectGo);
                }
                else
                {
                    panal_PurchasePage.SetActive(false);
                    panal_UnlockCourse.SetActive(true);
                    levelPage.SetActive(true);
                    es.SetSelectedGameObject(tempSelectGo);
                }
            }
            else if (movieOutPage.activeSelf || agePage.activeSelf)
            {
                return;
            }
            else
            {
                print(levelPage);
                // From the video page back to the lesson page, with the same two-step button focus
                // as MovieOutBackToLessonPageBtn and a watch-time report.
                if (backGo == lessonPage)
                {
                    moviePlayPage.SetActive(false);
                    lessonPage.SetActive(true);
                    Button[] aBtn = lessonPage.gameObject.GetComponentsInChildren<Button>();
                    if (PlayerPrefs.GetInt(videoPlayerModeStr) == 5)
                    {
                        es.SetSelectedGameObject(aBtn[0].gameObject);
                        StartCoroutine(WaitForSelectGo(aBtn[1].gameObject));
                    }
                    else
                    {
                        es.SetSelectedGameObject(aBtn[1].gameObject);
                        StartCoroutine(WaitForSelectGo(aBtn[0].gameObject));
                    }
                    if (tempSelectGo == null)
                    {
                        tempSelectGo = es.currentSelectedGameObject;
                    }
                    backGo = levelPage;
                    durTimes = DateTime.Now - startPlayTime;
                    print("观看时长为  " + durTimes + "  s");
                    object[] parameters = { PlayerPrefs.GetInt(openedLessonNumStr), durTimes };
                    menueCloudHandle.SendMessage("UpdateVideoPlayTimes", parameters);
                }
                else if (backGo == levelPage)
                {
                    startDinosaurFunc = true;
                    es.currentSelectedGameObject.transform.parent.gameObject.SetActive(false);
                    backGo.SetActive(true);
                    aLevelImg = levelPage.GetComponentsInChildren<Outline>();
                    levelPage.GetComponent<RectTransform>().sizeDelta = new Vector2(1920, (1080 * aLevelImg.Length));
                    levelPage.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -1080 * aLevelImg.Length / 2);
                    for (int i = 0; i < aLevelImg.Length; i++)
                    {
                        aLevelImg[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -540 - (i) * 1080);
                    }
                    openedLevelNum = PlayerPrefs.GetInt(openedLevelNumStr);
                    openedLessonNum = PlayerPrefs.GetInt(openedLessonNumStr);
                    print(openedLevelNum + "  ,   " + openedLessonNum + "  " + (openedLessonNum - 1) % 5);
                    print(aLevelImg[openedLevelNum - 1].gameObject);
                    GameObject[] lessonList = GameObject.FindGameObjectsWithTag("lessonbtn");
                    StartCoroutine(WaitForSelectGo(lessonList[openedLessonNum - 1]));
                    backGo = mainPage;
                }
                else if (backGo == mainPage)
                {
                    GameObject curPage = es.currentSelectedGameObject;
                    if (es.currentSelectedGameObject.transform.parent.gameObject.tag == "canvas")
                    {
                        curPage = es.currentSelectedGameObject;
                        print("1");
                    }
                    else if (es.currentSelectedGameObject.transform.parent.gameObject.transform.parent.gameObject.tag == "canvas")
                    {
                        curPage = es.currentSelectedGameObject.transform.parent.gameObject;
                        print("2");
                    }
                    else if (es.currentSelectedGameObject.transform.parent.gameObject.transform.parent.gameObject.transform.parent.gameObject.tag == "canvas")
                    {
                        curPage = es.currentSelectedGameObject.transform.parent.gameObject.transform.parent.gameObject;
                        print("3");
                    }
                    curPage.SetActive(false);
                    OpenMainPage();
                }
                else if (backGo == quitPage)
                {
                    cancelBtn();
                    backGo = null;
                }
                else if (backGo == null)
                {
                    quitPage.SetActive(true);
                    Button[] aBtn = quitPage.gameObject.GetComponentsInChildren<Button>();
                    StartCoroutine(WaitForSelectGo(aBtn[1].gameObject));
                    backGo = quitPage;
                }
            }
        }
    }

    /// <summary>
    /// The flag is 0 whenever this menu goes away, so SetUI's return path needs it set back to 1
    /// before this menu loads again.
    /// </summary>
    private void OnDestroy()
    {
        Resources.UnloadUnusedAssets();
        PlayerPrefs.SetInt(isGameOutedStr, 0);
    }

    private void OnApplicationQuit()
    {
        Resources.UnloadUnusedAssets();
        PlayerPrefs.SetInt(isGameOutedStr, 0);
    }

    /// <summary>
    /// The key is a mode prefix plus the lesson number: mode 3 with lesson 4 reads "CURL4", and any
    /// mode other than 2 to 5 reads "AURL". The lesson's BURL and the next lesson's LESSONNAME are
    /// stored for later scenes, except that no name is read after the last online lesson.
    /// </summary>
    private void PlayingMovieOnUnityMoviePlayer(JsonData jd)
    {
        string url;
        if (PlayerPrefs.GetInt(videoPlayerModeStr) == 5)
        {
            url = jd["FOUNDURL" + PlayerPrefs.GetInt(openedLessonNumStr).ToString()].ToString();
        }
        else if (PlayerPrefs.GetInt(videoPlayerModeStr) == 4)
        {
            url = jd["DURL" + PlayerPrefs.GetInt(openedLessonNumStr).ToString()].ToString();
        }
        else if (PlayerPrefs.GetInt(videoPlayerModeStr) == 3)
        {
            url = jd["CURL" + PlayerPrefs.GetInt(openedLessonNumStr).ToString()].ToString();
        }
        else if (PlayerPrefs.GetInt(videoPlayerModeStr) == 2)
        {
            url = jd["BURL" + PlayerPrefs.GetInt(openedLessonNumStr).ToString()].ToString();
        }
        else
        {
            url = jd["AURL" + PlayerPrefs.GetInt(openedLessonNumStr).ToString()].ToString();
        }

        PlayerPrefs.SetString(videoPartBUrlStr, jd["BURL" + PlayerPrefs.GetInt(openedLessonNumStr).ToString()].ToString());
        print(PlayerPrefs.GetInt(openedLessonNumStr) + 1);
        if (PlayerPrefs.GetInt(openedLessonNumStr) != onlineVideoCount)
        {
            nextLessonName = jd["LESSONNAME" + (PlayerPrefs.GetInt(openedLessonNumStr) + 1).ToString()].ToString();
            PlayerPrefs.SetString(nextLessonNameStr, nextLessonName);
        }
        print("URLStr:" + url);
        BtnToAndroidVideoViwe(url);
    }

    /// <summary>
    /// Advances the stored lesson by one and replays with the current video mode; AutoPlayNextVideo
    /// sets mode 1 before calling this.
    /// </summary>
    private void PlayNextLessonMovie()
    {
        openedLessonNum = PlayerPrefs.GetInt("OpenedLessonNum") + 1;
        PlayerPrefs.SetInt("OpenedLessonNum", openedLessonNum);
        StartCoroutine("playMovie");
    }

    /// <summary>
    /// 管理课程解锁
    /// </summary>
    void LockSet()
    {
        unlockLesListToStr = PlayerPrefs.GetString(unlockLesListToStr_name);
        unlockGameListToStr = PlayerPrefs.GetString(unlockGameListToStr_name);
        print("unlockLesListToStr: " + unlockLesListToStr + "  ,   unlockGameListToStr: " + unlockGameListToStr);
        if (unlockLesListToStr == string.Empty || unlockGameListToStr == string.Empty)
        {
            unlockLesListToStr = "1,2,3,4,5";
            unlockGameListToStr = "1,2,3,4,5";
        }
        unlockLessList = unlockLesListToStr.Split(',');
        for (int i = 0; i < unlockLessList.Length; i++)
        {
            lessonLockIcon[(int.Parse(unlockLessList[i]) - 1)].GetComponent<Image>().enabled = false;
        }
        if (PlayerPrefs.GetInt("curDeviceIsActived") == 1)
        {
            UnLockAllCurses();
        }
    }
    /// <summary>
    /// Runs every frame but acts once: when the cloud handle's UIFileUrl stops being empty, it
    /// copies the URLs and colours by reflection, resumes a pending next-video countdown, and
    /// starts GetAB.
    /// </summary>
    void GetAssetBundle()
    {
        menueCloudHandleInfo = menueCloudHandle.GetType().GetField("UIFileUrl");
        string tmpUIFileUrl = (string)menueCloudHandleInfo.GetValue(menueCloudHandle);
        if (tmpUIFileUrl != string.Empty && !UIFileUrlGeted)
        {
            UIFileUrl = tmpUIFileUrl;
            videoJsonFileUrl = (string)menueCloudHandle.GetType().GetField("videoJsonFileUrl").GetValue(menueCloudHandle);
            lessonTitalColorList = (List<List<int>>)menueCloudHandle.GetType().GetField("lessonTitalColorList").GetValue(menueCloudHandle);
            print("videoJsonFileUrl" + videoJsonFileUrl);
            print("lessonTitalColorList" + lessonTitalColorList);
            if (PlayerPrefs.GetString(isGameOutNeedToVideoStr) == "true")
            {
                StartCoroutine("AutoPlayNextVideo");
            }
            StartCoroutine(GetAB());
            UIFileUrlGeted = true;
        }
    }

    /// <summary>
    /// While op loads, the slider follows op.progress at up to one unit per second. Unity holds
    /// progress at 0.9 while activation is disallowed, so past 0.9 the slider creeps at 0.5 per
    /// second to 0.98 (about 0.16 s) and then allows activation.
    /// </summary>
    void LoadingSliderChange()
    {
        if (op != null)
        {
            print("op change:  " + op.progress);
            if (!op.isDone)
            {
                if (loadingSlider.GetComponent<Slider>().value <= 0.9f)
                {
                    if (loadingSlider.GetComponent<Slider>().value <= op.progress)
                    {
                        loadingSlider.GetComponent<Slider>().value += Time.deltaTime;
                    }
                }
                else if (loadingSlider.GetComponent<Slider>().value < 0.98f)
                {
                    loadingSlider.GetComponent<Slider>().value += Time.deltaTime * 0.5f;
                }
                else
                {
                    op.allowSceneActivation = true;
                    print("op allow ");
                }
            }
        }
    }

    //安卓调用播放器
    public void BtnToAndroidVideoViwe(string Url)
    {
        AndroidJavaClass C_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject Ajo_activity = C_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        Ajo_activity.Call("StartActivity0", Url);
    }

    /// <summary>
    /// The last character of the message selects the outcome: 'c' means the video finished and the
    /// next-episode countdown starts; 'b' means back to the lesson page; 'g' means go to the game.
    /// Other endings do nothing, and an empty message would throw.
    /// </summary>
    public void GetVideoViewState(string message)
    {
        print("message:   " + message);
        int lastValue = message[message.Length - 1];
        if (lastValue == 'c')
        {
            message = message.TrimEnd(new char[] { 'c' });
            print("message1:   " + message);
            VideoViewOutNum = 1;
            StartCoroutine("AutoPlayNextVideo");
        }
        else if (lastValue == 'b')
        {
            message = message.TrimEnd(new char[] { 'b' });
            print("message2:   " + message);
            VideoViewOutNum = 0;
            MovieOutBackToLessonPageBtn();
        }
        else if (lastValue == 'g')
        {
            message = message.TrimEnd(new char[] { 'g' });
            print("message3:   " + message);
            VideoViewOutNum = 2;
            MovieOutToGameBtn();
        }
    }
    /// <summary>
    /// Walks every transform under menuePrefab, including inactive ones, in hierarchy order. Tagged
    /// objects fill the title and lock-icon arrays in sequence, named objects fill single
    /// references, and the first five "audiosource" tagged objects fill whichever audio fields are
    /// still null, in declaration order.
    /// </summary>
    private void SetValueFromPrefab()
    {
        Transform[] tran = menuePrefab.GetComponentsInChildren<Transform>(true);
        int lessonTopTitleIndex = 0;
        int lessonLockIconIndex = 0;
        for (int i = 0; i < tran.Length; i++)
        {
            if (tran[i].tag == "lessonTopTitle")
            {
                // The index may reach the array length, so a 51st tagged title would write past
                // the 50 slots.
                if (lessonTopTitleIndex <= lessonTopTitle.Length)
                {
                    lessonTopTitle[lessonTopTitleIndex] = tran[i].gameObject.GetComponent<Image>();
                    lessonTopTitleIndex++;
                }
            }
            if (tran[i].tag == "LessonLockIcon")
            {
                lessonLockIcon[lessonLockIconIndex] = tran[i].gameObject;
                lessonLockIconIndex++;
            }
            if (tran[i].name == "text_phoneNumber")
            {
                text_phoneNumber = tran[i].GetComponent<Text>();
            }
            if (tran[i].name == "text_verCode")
            {
                text_verCode = tran[i].GetComponent<Text>();
            }
            if (tran[i].name == "text_phoneNumResult")
            {
                text_phoneNumResult = tran[i].GetComponent<Text>();
            }
            if (tran[i].name == "text_VerCodeTimeCountDown")
            {
                text_VerCodeTimeCountDown = tran[i].GetComponent<Text>();
            }
            if (tran[i].name == "Kl_1")
            {
                dinosaurs[curDinosaurId] = tran[i].gameObject;
            }
            if (tran[i].name == "Kl_dan1")
            {
                dinosaur_eggs[curDinosaurId] = tran[i].gameObject;
            }
            if (tran[i].name == "Kl_dan1_pian1")
            {
                dinosaur_eggEffects[curDinosaurId] = tran[i].gameObject;
            }
            if (tran[i].name == "CourseTips")
            {
                courseDevelopTips = tran[i].gameObject;
            }
            if (tran[i].name == "CourseTipBtn")
            {
                developTipBtn = tran[i].gameObject;
            }
            if (tran[i].name == "helpPage")
            {
                helpTips = tran[i].gameObject;
            }
            if (tran[i].name == "hideHelpBtn")
            {
                hideHelpTipBtn = tran[i].gameObject;
            }
            if (tran[i].tag == "audiosource")
            {
                if (NextBtnAudio == null)
                {
                    NextBtnAudio = tran[i].GetComponent<AudioSource>();
                }
                else if (NextLevelAudio == null)
                {
                    NextLevelAudio = tran[i].GetComponent<AudioSource>();
                }
                else if (LevelPageOpenAudio == null)
                {
                    LevelPageOpenAudio = tran[i].GetComponent<AudioSource>();
                }
                else if (BtnEffectAudio == null)
                {
                    BtnEffectAudio = tran[i].GetComponent<AudioSource>();
                }
                else if (BGMAudio == null)
                {
                    BGMAudio = tran[i].GetComponent<AudioSource>();
                }
            }
            if (tran[i].name == "lessonPageTopImg")
            {
                lessonPageTopImg = tran[i].GetComponent<Image>();
            }
            if (tran[i].name == "lessonPageBGImg")
            {
                lessonPageBGImg = tran[i].GetComponent<Image>();
            }

            // GetFields() returns public instance fields, so any public GameObject field whose
            // name equals this transform's name receives the object.
            foreach (System.Reflection.FieldInfo field in GetType().GetFields())
            {
                if (field.FieldType == tran[i].gameObject.GetType() && tran[i].name == field.Name)
                {
                    field.SetValue(this, tran[i].gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Wires age buttons to ageBtnTest, main page buttons 2 and 4, and lessonBtn on the level page
    /// in runs of five: buttons 0 to 4 get it, button 5 is skipped, buttons 6 to 10 get it, 11 is
    /// skipped, and so on.
    /// </summary>
    private void ButtonFunctionAdd()
    {
        if (agePage != null)
        {
            Button[] btn = agePage.GetComponentsInChildren<Button>();
            for (int i = 0; i < btn.Length; i++)
            {
                btn[i].onClick.AddListener(ageBtnTest);
            }
        }
        if (mainPage != null)
        {
            Button[] btn = mainPage.GetComponentsInChildren<Button>();
            btn[2].onClick.AddListener(courseBtn);
            btn[4].onClick.AddListener(MoreInfoBtn);
        }
        if (levelPage != null)
        {
            Button[] btn = levelPage.GetComponentsInChildren<Button>();
            print("levelPageBtnArray:  " + btn.Length);
            int count = 0;
            for (int i = 0; i < btn.Length; i++)
            {
                if (count != 5)
                {
                    btn[i].onClick.AddListener(lessonBtn);
                    count++;
                }
                else
                {
                    count = 0;
                }
            }
        }
    }

    /// <summary>
    /// 获取远程对象,更新界面.AssetBundle
    /// </summary>
    /// <returns>The GA.</returns>
    IEnumerator GetAB()
    {
        yield return new WaitForSeconds(0);
        print("GetAssetBundle!!!!!!!!!!!!!!");
        if (UIFileUrl == string.Empty)
        {
            print("gameScriptBundleFileUrl = null break!!!");
            yield break;
        }
        Debug.Log("url: " + UIFileUrl);
        WWW www = WWW.LoadFromCacheOrDownload(UIFileUrl, 1);
        yield return www;
        if (www.error != null)
        {
            Debug.Log("加载 出错");
            yield break;
        }
        if (www.isDone)
        {
            Debug.Log("加载完毕");
            AssetBundle ab = www.assetBundle;
            UnityEngine.Object JSresources = ab.LoadAsset("TitleColorJson");
            // Yielding a plain object only waits one frame in a Unity coroutine.
            yield return JSresources;
            JsonData jd = JsonMapper.ToObject(JSresources.ToString());
            yield return jd;

            int lessonCount = int.Parse(jd["LESSONCOUNT"][0].ToString());
            for (int i = 0; i < lessonCount; i++)
            {
                UnityEngine.Object g_toptitle = ab.LoadAsset("lesson" + (i + 1) + "_toptitle", typeof(Sprite));
                if (g_toptitle == null)
                {
                    break;
                }
                else
                {
                    lessonTopTitle[i].sprite = g_toptitle as Sprite;
                    g_toptitle = null;
                }
            }

            //获取所有上下层课程点击背景颜色
            int finishCourseCount = lessonCount;
            for (int i = 0; i < lessonCount; i++)
            {
                // A triple [255, 128, 0] becomes Color(1, 0.502, 0).
                float r = float.Parse(jd["LESSON" + (i + 1).ToString()][0].ToString());
                float g = float.Parse(jd["LESSON" + (i + 1).ToString()][1].ToString());
                float b = float.Parse(jd["LESSON" + (i + 1).ToString()][2].ToString());
                lessonTopTitle[i].color = new Color(r / 255, g / 255, b / 255);
                // When the lesson page is already open from SetUI's return path, the matching
                // lesson restores the header, lifts the loading cover, re-enables navigation and
                // cancels the timeout.
                if (lessonPage.activeSelf)
                {
                    if (i == PlayerPrefs.GetInt(openedLessonNumStr) - 1)
                    {
                        lessonPageTopImg.sprite = lessonTopTitle[i].sprite;
                        lessonPageBGImg.color = lessonTopTitle[i].color;
                        loadingImg.SetActive(false);
                        es.sendNavigationEvents = true;
                        if (!movieOutPage.activeSelf)
                        {
                            es.SetSelectedGameObject(tempSelectGo);
                        }
                        StopCoroutine("LoadingTimeOut");
                    }
                }
            }
            // FinishCourseNum is set only while it is still 0, so the first bundle's lesson count
            // sticks across later loads.
            if (PlayerPrefs.GetInt("FinishCourseNum") == 0)
            {
                Debug.Log("lessonCount: " + finishCourseCount);
                PlayerPrefs.SetInt("FinishCourseNum", finishCourseCount);
            }

            UnityEngine.Object DFAudioResources = ab.LoadAsset("watch", typeof(AudioClip));
            print("audioResources: " + DFAudioResources);
            for (int i = 0; i < lessonTitleSounds.Length; i++)
            {
                UnityEngine.Object audioResources = ab.LoadAsset("less" + (i + 1), typeof(AudioClip));
                if (audioResources != null)
                {
                    lessonTitleSounds[i] = audioResources as AudioClip;
                }
                else
                {
                    lessonTitleSounds[i] = DFAudioResources as AudioClip;
                }
                audioResources = null;
            }
            DFAudioResources = null;

            JSresources = null;
            // Unload(false) frees the bundle but keeps the sprites and clips already taken from
            // it.
            ab.Unload(false);
            print("ui加载完毕！！！！！！");
        }
        else
        {
            print("progress: " + www.progress);
        }
    }

    /// <summary>
    /// Loads the "AgeImg/age&lt;age&gt;" sprite from Resources into the corner icon; a missing
    /// sprite leaves the image null.
    /// </summary>
    IEnumerator LoadingAgeImg(int age)
    {
        yield return new WaitForSeconds(0);
        UnityEngine.Object gamePreb = Resources.Load("AgeImg/age" + age, typeof(Sprite));
        rightTopAgeImg.GetComponent<Image>().sprite = gamePreb as Sprite;
    }

    /// <summary>
    /// Scene 1 goes to op1 and waits for creatBtn; scene 0 does nothing; any other scene goes to
    /// op, where LoadingSliderChange releases it. Both loads start before the first yield.
    /// </summary>
    IEnumerator Loading(int scene)
    {
        if (scene == 1)
        {
            op1 = SceneManager.LoadSceneAsync(scene);
            //不允许动画加载完后立马挑转界面、跳转用户手动控制 
            op1.allowSceneActivation = false;
        }
        else if (scene != 0)
        {
            Resources.UnloadUnusedAssets();
            op = SceneManager.LoadSceneAsync(scene);
            //不允许动画加载完后立马挑转界面、跳转用户手动控制 
            op.allowSceneActivation = false;
        }
        yield return new WaitForSeconds(1);
    }

    /// <summary>
    /// Sets focus after the frame has finished, so it overrides any selection made earlier in the
    /// same frame.
    /// </summary>
    IEnumerator WaitForSelectGo(GameObject go)
    {
        yield return new WaitForEndOfFrame();
        es.SetSelectedGameObject(go);
    }

    /// <summary>
    /// Age 0 means no age stored yet, so the age page shows first; otherwise the main page opens
    /// with its own audio kept silent. After one frame, the flag is raised for CloseStartMovie.
    /// </summary>
    IEnumerator playStartMovie()
    {
        if (userAge == 0)
        {
            agePage.SetActive(true);
            Button[] aBtn = agePage.gameObject.GetComponentsInChildren<Button>();
            es.SetSelectedGameObject(aBtn[0].gameObject);
            tempSelectGo = es.currentSelectedGameObject;
        }
        else
        {
            mainPage.GetComponent<AudioSource>().playOnAwake = false;
            OpenMainPage();
        }
        yield return new WaitForEndOfFrame();
        isStartAppMovieEnd = true;
    }

    /// <summary>
    /// An empty JSON URL or a download error shows a network message for 2 s and restores the
    /// lesson page with the same focus rules as the return path. Otherwise, after a 1 s wait, it
    /// reads VideoURL and VIDEOCOUNT, launches the player, and unloads the bundle at the end of the
    /// frame.
    /// </summary>
    IEnumerator playMovie()
    {
        if (videoJsonFileUrl == string.Empty)
        {
            print("videoJsonFileUrl = null break!!!");
            msgText.text = "网络错误，视频加载失败！";
            yield return new WaitForSeconds(2);
            msgText.text = string.Empty;
            movieloadingImg.SetActive(false);
            lessonPage.SetActive(true);
            Button[] aBtn = lessonPage.gameObject.GetComponentsInChildren<Button>();
            if (PlayerPrefs.GetInt(videoPlayerModeStr) == 5)
            {
                es.SetSelectedGameObject(aBtn[0].gameObject);
                StartCoroutine(WaitForSelectGo(aBtn[1].gameObject));
            }
            else
            {
                es.SetSelectedGameObject(aBtn[1].gameObject);
                StartCoroutine(WaitForSelectGo(aBtn[0].gameObject));
            }
            if (tempSelectGo == null)
            {
                tempSelectGo = es.currentSelectedGameObject;
            }
            backGo = levelPage;
            PlayerPrefs.SetString(isVideoToGameStr, "false");
            PlayerPrefs.SetString(isGameOutNeedToVideoStr, "false");

            yield break;
        }

        vJFileUrlwww = WWW.LoadFromCacheOrDownload(videoJsonFileUrl, 1);
        yield return vJFileUrlwww;
        print("videoJsonFileUrl: " + videoJsonFileUrl);
        if (vJFileUrlwww.error != null)
        {
            Debug.Log("加载 出错: " + vJFileUrlwww.error);
            msgText.text = "网络错误，视频加载失败！";
            yield return new WaitForSeconds(2);
            msgText.text = string.Empty;
            movieloadingImg.SetActive(false);
            lessonPage.SetActive(true);
            Button[] aBtn = lessonPage.gameObject.GetComponentsInChildren<Button>();
            if (PlayerPrefs.GetInt(videoPlayerModeStr) == 5)
            {
                es.SetSelectedGameObject(aBtn[0].gameObject);
                StartCoroutine(WaitForSelectGo(aBtn[1].gameObject));
            }
            else
            {
                es.SetSelectedGameObject(aBtn[1].gameObject);
                StartCoroutine(WaitForSelectGo(aBtn[0].gameObject));
            }
            if (tempSelectGo == null)
            {
                tempSelectGo = es.currentSelectedGameObject;
            }
            backGo = levelPage;
            PlayerPrefs.SetString(isVideoToGameStr, "false");
            PlayerPrefs.SetString(isGameOutNeedToVideoStr, "false");

            if (vJFileUrlwww.assetBundle != null)
            {
                vJFileUrlwww.assetBundle.Unload(false);
            }
            yield break;
        }
        if (vJFileUrlwww.isDone)
        {
            Debug.Log("加载完毕");
            yield return new WaitForSeconds(1);
            AssetBundle ab = vJFileUrlwww.assetBundle;
            UnityEngine.Object JSresources = ab.LoadAsset("VideoURL");
            JsonData jd = JsonMapper.ToObject(JSresources.ToString());
            onlineVideoCount = int.Parse(jd["VIDEOCOUNT"].ToString());
            PlayingMovieOnUnityMoviePlayer(jd);
        }
        yield return new WaitForEndOfFrame();
        print("assetBundle Unload!!!!!!!!!");
        vJFileUrlwww.assetBundle.Unload(false);
    }

    /// <summary>
    /// Shows the post-video page with button 1 focused. It reports the watch time unless the video
    /// was reached from a game. It then counts down 10 s to the next lesson, provided "n+1" appears
    /// in the unlock list, a next lesson exists, and the page is still open; otherwise it shows why
    /// no next episode plays.
    /// </summary>
    IEnumerator AutoPlayNextVideo()
    {
        PlayerPrefs.SetString(isVideoToGameStr, "false");
        movieloadingImg.SetActive(false);
        movieOutPage.SetActive(true);
        Button[] movieOutPageBtn = movieOutPage.GetComponentsInChildren<Button>();
        es.SetSelectedGameObject(movieOutPageBtn[1].gameObject);
        Debug.Log("Play LessonMovice is finish !!!");

        //测试本段视频播放时长
        if (PlayerPrefs.GetString(isGameOutNeedToVideoStr) != "true")
        {
            durTimes = DateTime.Now - startPlayTime;
            print("观看时长为  " + durTimes + "  s");
            object[] parameters = { PlayerPrefs.GetInt(openedLessonNumStr), durTimes };
            menueCloudHandle.SendMessage("UpdateVideoPlayTimes", parameters);
        }
        else
        {
            nextLessonName = PlayerPrefs.GetString(nextLessonNameStr);
        }

        //关卡解锁检测
        nextLessonUnlocked = false;
        // Compared as a string: with openedLessonNum 5 and the default list "1,2,3,4,5", "6" is
        // not found, so the unlock message is shown instead of the countdown.
        string nextLessonStr = (openedLessonNum + 1).ToString();
        print("nextLessonStr: " + nextLessonStr + " ,  " + (openedLessonNum + 1).ToString());
        for (int j = 0; j < unlockLessList.Length; j++)
        {
            print("unlockLessList: " + unlockLessList[j]);
            if (nextLessonStr == unlockLessList[j])
            {
                nextLessonUnlocked = true;
            }
        }

        if (PlayerPrefs.GetInt(openedLessonNumStr) == onlineVideoCount || movieOutPage.activeSelf == false
            || nextLessonUnlocked == false)
        {
            if (nextLessonUnlocked == false)
            {
                PNMText.text = "请到课程列表里解锁更多课程！";
            }
            else if (PlayerPrefs.GetInt(openedLessonNumStr) == onlineVideoCount)
            {
                PNMText.text = "下一集暂未上线，敬请期待!";
            }
            yield return null;
        }
        else
        {
            yield return new WaitForSeconds(1);
            PNMText.text = "10秒后自动播放下一集: " + nextLessonName;
            yield return new WaitForSeconds(1);
            PNMText.text = "9秒后自动播放下一集: " + nextLessonName;
            yield return new WaitForSeconds(1);
            PNMText.text = "8秒后自动播放下一集: " + nextLessonName;
            yield return new WaitForSeconds(1);
            PNMText.text = "7秒后自动播放下一集: " + nextLessonName;
            yield return new WaitForSeconds(1);
            PNMText.text = "6秒后自动播放下一集: " + nextLessonName;
            yield return new WaitForSeconds(1);
            PNMText.text = "5秒后自动播放下一集: " + nextLessonName;
            yield return new WaitForSeconds(1);
            PNMText.text = "4秒后自动播放下一集: " + nextLessonName;
            yield return new WaitForSeconds(1);
            PNMText.text = "3秒后自动播放下一集: " + nextLessonName;
            yield return new WaitForSeconds(1);
            PNMText.text = "2秒后自动播放下一集: " + nextLessonName;
            yield return new WaitForSeconds(1);
            PNMText.text = "1秒后自动播放下一集: " + nextLessonName;
            yield return new WaitForSeconds(1);
            PNMText.text = string.Empty;
            Debug.Log("Play next lesson !!!" + (PlayerPrefs.GetInt(openedLessonNumStr) + 1).ToString());
            PlayerPrefs.SetInt(videoPlayerModeStr, 1);
            startPlayTime = DateTime.Now;
            PlayerPrefs.SetString(isGameOutNeedToVideoStr, "false");
            PlayNextLessonMovie();
        }
    }

    /// <summary>
    /// Waits the given seconds and then plays the chosen video part through PlayVideoClip.
    /// </summary>
    IEnumerator GameOutToWatch(float sec, int num)
    {
        yield return new WaitForSeconds(sec);
        PlayVideoClip(num);
    }

    /// <summary>
    /// Started by SetUI's return path as a fallback: if the loading cover is still up after 10 s,
    /// it is removed and focus and navigation are restored. GetAB stops it by name when it succeeds
    /// first.
    /// </summary>
    IEnumerator LoadingTimeOut()
    {
        yield return new WaitForSeconds(10);
        if (loadingImg.activeSelf)
        {
            print("连接超时！！！！！！");
            loadingImg.SetActive(false);
            es.SetSelectedGameObject(tempSelectGo);
            es.sendNavigationEvents = true;
        }
    }
    /// <summary>
    /// Starts the default webcam and watches up to 100 frames for a new camera frame, storing
    /// "true" as soon as one arrives. Only when all 100 frames pass without one does it store
    /// "false" and stop the camera.
    /// </summary>
    IEnumerator LeTVCameraDetect()
    {
        WebCamDevice[] devices = WebCamTexture.devices;
        WebCamTexture cameraTexture = new WebCamTexture();
        cameraTexture.Play();
        int i = 0;
        while (i < 100)
        {
            yield return new WaitForEndOfFrame();
            if (cameraTexture.didUpdateThisFrame)//检测到应用有使用摄像头;
            {
                print("letv camera found 3!!!  " + i);
                PlayerPrefs.SetString("IsLetvCameraFound", "true");
                cameraTexture.Stop();
                break;
            }
            print("letv camera not found!!!  " + i);
            i++;
        }
        if (i >= 100)
        {
            print("letv camera not found!!!  " + i);
            PlayerPrefs.SetString("IsLetvCameraFound", "false");
            if (cameraTexture.isPlaying)
                cameraTexture.Stop();
            yield break;
        }
    }
}
