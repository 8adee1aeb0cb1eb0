/*
 * Drives the main camera of a scene laid out as a horizontal row of animals, and switches that
 * scene in and out of a scan (AR) mode. Update reads touch and keyboard or remote input, glides
 * the AR camera while an animal animates, and lowers or restores the background music. LateUpdate
 * then moves the main camera in one of three ways: by drag, by following the selected animal, or
 * by snapping to the animal just scanned. Each selection goes through ClickAnimalsEnable, which
 * plays the description audio, alternates two animations by the parity of ClickNum, and either
 * slides in the two word buttons or attaches a selection effect. TargetMonster, isClick,
 * ARControl, showWord and selectByLeftorRightKey are shared by all these paths. The scan buttons
 * flip ARControl only after passing its old value to menuController.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;


public class ScenesCameraMoveControler : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start only after WaitForEndOfFrame, so it is not yet set during the first frame
    /// of the scene.
    /// </summary>
    public static ScenesCameraMoveControler Instance;
    /// <summary>
    /// Lerp factor for the automatic drift in CameraMoveOfNoTouch; it is multiplied by
    /// Time.deltaTime, so the camera closes about 0.05 of the remaining gap per second.
    /// </summary>
    private static float CameraOfSpeed = 0.05f;
    /// <summary>
    /// Target x of the automatic drift; its sign flips once the camera passes x = 10.5 or -10.5, so
    /// the camera swings between the two ends.
    /// </summary>
    private int CameraTransformX = 12;
    /// <summary>
    /// Depth used for the camera target in both the drift and the drag movement.
    /// </summary>
    private float CameraTransformZ = -1.0f;
    /// <summary>
    /// Cleared by the first mouse drag or touch; the drag branch of LateUpdate only runs once this
    /// is false.
    /// </summary>
    private bool CameraMoveByAI = true;
    private float CameraOfSpeedByHuman = 2.0f;
    /// <summary>
    /// True while the scan menu replaces the scene. ScanBTN and BackSceneBTN flip it right after
    /// starting menuController with the old value.
    /// </summary>
    private bool ARControl = false;
    /// <summary>
    /// Incremented on every selection, and ClickNum % 2 picks the animation: 0 gives firstTri and 1
    /// gives secTri. Starting at 1, the first click makes it 2, so the first animation plays.
    /// </summary>
    private int ClickNum = 1;
    public GameObject SceneMenu;
    public GameObject ScanMenu;
    public GameObject ScanBG;
    public GameObject Scan_EnterBTN;
    public GameObject Scan_ReScanBTN;
    public GameObject WorldPanel;
    public GameObject Subtitle;
    public GameObject MainScene;

    public GameObject LeftEndImage;
    public GameObject RightEndImage;

    public GameObject TipForShare;

    public Camera MainCamera;

    public GameObject ArCamera;

    Vector3 InitPos;
    Vector3 CameraTransformPosition;

    float CamearMoveX;
    /// <summary>
    /// Target x for the drag movement. It is written by mouse, touch and axis input, and read in
    /// LateUpdate.
    /// </summary>
    float offset;
    /// <summary>
    /// Set by a selection; while true, LateUpdate follows TargetMonster instead of applying drag
    /// input.
    /// </summary>
    bool isClick;
    /// <summary>
    /// Marks the current gesture as a drag, so that lifting the finger or mouse is not also treated
    /// as a tap on an animal.
    /// </summary>
    bool isScroll;
    public GameObject CanvasGameObject;
    AudioSource sceneCameraAS;
    AudioSource WorldPanelAS;
    AudioSource MonsterAS;

    GameObject currentClickMonster;//当前点击的Animals物体

    Ray rayClick;

    public Text Text1;
    public Text Text2;
    Transform WorDoTween1;
    Transform WorDoTween2;
    public Text subtitleText;

    /// <summary>
    /// Screen x at press and at release. Their difference sets how far the end images slide in
    /// leftTween and RightTween.
    /// </summary>
    float startMousePos;
    float EndMousePos;

    /// <summary>
    /// True while the mouse button or touch is down; the end-image tweens slide back only once it
    /// is false.
    /// </summary>
    bool isHold;

    /// <summary>
    /// Currently selected object. Null means free panning, and the Escape and arrow-key handlers
    /// branch on it.
    /// </summary>
    public Transform TargetMonster;
    float testnum;

    /// <summary>
    /// Set when the camera hits either end of the row. It pauses drag movement until release
    /// retracts the end images and clears it.
    /// </summary>
    bool blackEdgeShow = false;
    bool LeftEnd = false;
    bool RightEnd = false;

    /// <summary>
    /// While true, LateUpdate pins the camera x to the robot of the animal named in
    /// AnimalsInitController.currentARName; any new press or arrow selection clears it.
    /// </summary>
    bool backtofollowMonster = false;

    /// <summary>
    /// SetARCamera glides the AR camera back to height 1000; PlayARAnim pulls it to a per-animal
    /// position while an animation plays.
    /// </summary>
    bool SetARCamera = false;
    bool PlayARAnim = false;
    private int origMask;
    private Texture2D tex1;
    private byte[] bytes;
    /// <summary>
    /// Path of the last JPG written by SaveTexture, kept static so other code can read it without
    /// the instance.
    /// </summary>
    [HideInInspector]
    public static string filename;
    private Texture2D origTex;
    private string animalName;
    public AudioSource bgm;
    private bool litBgm;

    public GameObject scanBtn;

    /// <summary>
    /// Animal base names in row order; "_ROBOT" is appended to find each scene object. Arrow keys
    /// keep the index between 0 and 14.
    /// </summary>
    public string[] animalsSelectOrder;

    bool showWord = false;

    public FishCapture fishCapture;

    public GameObject fishBtn;
    public GameObject LoadingPage;
    AsyncOperation op;


    /// <summary>
    /// Tells ClickAnimalsEnable whether a selection came from arrow navigation (show the selection
    /// effect) or from a confirm (slide in the word buttons).
    /// </summary>
    bool selectByLeftorRightKey;

    /// <summary>
    /// Index into animalsSelectOrder for arrow navigation, starting at the fourth entry.
    /// </summary>
    private int curSelectAnimalIndex = 3;
	private float timeCount; 
	private bool trigger;
	private bool triggerTemp;

	public GameObject spriteTip;

    /// <summary>
    /// 0 selects the animal scan path, where SetScanMode calls SetTracker(true); 1 selects the fish
    /// path with BGPanel_Fish and fishCapture.
    /// </summary>
    int scanMode = 0;


    public GameObject BGPanel_Fish;
    public GameObject selectEffect;

    /// <summary>
    /// Stops Space or joystick button 0 from adding more than one fish until ReScanBTN or
    /// BackSceneBTN clears it.
    /// </summary>
    bool fish_AR_Created = false;

    /// <summary>
    /// Makes Escape start the scene load only once.
    /// </summary>
    bool isQuit = false;

    public GameObject fishCameraFat;//鱼模型拍摄显示的背景，直接copy，简化操作！

    public GameObject cameraCheckImage;

    public GameObject helpTip;//显示使用说明文本∫

    GameObject tempSelectBtn;//用于记录遥控器选择中记录的当前按钮

    public AudioSource btnAudio;

    /// <summary>
    /// fishDirection is 0 or 1 for the two facings of the shown fish. fishType is the index of the
    /// visible child of BGPanel_Fish and wraps within 0 to 2.
    /// </summary>
    public int fishDirection = 0;
    public int fishType;

    public GameObject leftFlag;
    public GameObject rightFlag;

    void Awake()
    {
    }


    // Use this for initialization
    IEnumerator Start()
    {
        // Waits for the end of the first frame before publishing Instance and caching components.
        // WorldPanel needs at least two children for the GetChild calls.
        yield return new WaitForEndOfFrame();
        Instance = this;
        WorldPanelAS = WorldPanel.GetComponent<AudioSource>();
        sceneCameraAS = CanvasGameObject.GetComponent<AudioSource>();
        MonsterAS = GetComponent<AudioSource>();
        // The two word buttons that WordDotween slides in and out. WorDoTween1 also gets focus
        // when the words appear by key.
        WorDoTween1 = WorldPanel.transform.GetChild(0);
        WorDoTween2 = WorldPanel.transform.GetChild(1);

		timeCount = 0.0f;
		trigger = false;
		triggerTemp = false;
        // Places the camera at the row's left end for the scene indices handled in
        // SetStartCameraPos.
        StartCoroutine(SetStartCameraPos());

    }

    // Update is called once per frame
    void Update()
    {
        // Build index 9 gets no touch handling and no music fading here, and LateUpdate returns at
        // once for it too.
        if (SceneManager.GetActiveScene().buildIndex != 9)
        {
            controlMoveInAndroid();
        }
        ControlByRemoteControllerOrKeyBoard();

        // Each frame the AR camera moves a fraction (2 × deltaTime) of the remaining way toward
        // (0,1000,0) and looks straight down. At 60 fps that is about 3% per frame, so the lerp
        // never lands exactly, and a ±0.02 window around 1000 ends the glide.
        if(SetARCamera)
        {
            Debug.Log("ARCamera move move move  +++++ ");
            ArCamera.transform.position = Vector3.Lerp(ArCamera.transform.position, new Vector3(0, 1000, 0), Time.deltaTime * 2);
            ArCamera.transform.rotation = Quaternion.Lerp(ArCamera.transform.rotation,Quaternion.Euler(90, 0.0f, 0.0f), Time.deltaTime * 2);
            if(ArCamera.transform.position.y>999.98f && ArCamera.transform.position.y < 1000.02f)
            {
                SetARCamera = false;
                // Once the glide ends, the capture camera's original culling mask is written back.
                Instance.RestoreARCameraCullMask();
                Debug.Log("ARCamera move finished +++++ ");
            }
        }

        // While an AR animation plays, the camera is pulled each frame toward a height and offset
        // chosen by the AR animal's name. RestoreARCamera clears this after the clip length and
        // starts the glide back to 1000.
        if(PlayARAnim)
        {
            if (AnimalsInitController.Instance.currentARName == "bee"|| AnimalsInitController.Instance.currentARName == "Bee")
                ArCamera.transform.position = Vector3.Lerp(ArCamera.transform.position, new Vector3(0, 2600, 0), Time.deltaTime * 10);
            else if (AnimalsInitController.Instance.currentARName == "sparrow")
                ArCamera.transform.position = Vector3.Lerp(ArCamera.transform.position, new Vector3(0, 2600, 0), Time.deltaTime * 10);
            else if (AnimalsInitController.Instance.currentARName == "jerboa")
            {
                Vector2 tempV= new Vector2(0,0);
                tempV = GetAspectRatio((int)Screen.width,(int)Screen.height);
                // Screens with a 4:3 ratio get a larger z offset for this animal than any other
                // ratio.
                if (tempV == new Vector2(4, 3))
                {
                    ArCamera.transform.position = Vector3.Lerp(ArCamera.transform.position, new Vector3(0, 2200, 650), Time.deltaTime * 10);
                }
                else
                {
                    ArCamera.transform.position = Vector3.Lerp(ArCamera.transform.position, new Vector3(0, 2200, 450), Time.deltaTime * 10);
                }                
            }
            else if (AnimalsInitController.Instance.currentARName == "meerkat")
            {
                Vector2 tempV = new Vector2(0, 0);
                tempV = GetAspectRatio((int)Screen.width, (int)Screen.height);
                if (tempV == new Vector2(4, 3))
                {
                    ArCamera.transform.position = Vector3.Lerp(ArCamera.transform.position, new Vector3(0, 2000, 400), Time.deltaTime * 10);
                }
                else
                {
                    ArCamera.transform.position = Vector3.Lerp(ArCamera.transform.position, new Vector3(0, 2000, 200), Time.deltaTime * 10);
                }
            }
            else if (AnimalsInitController.Instance.currentARName == "seahorse")
            {
                // The seahorse view only moves when ClickNum is even, that is, when the first
                // animation was triggered.
                if(ClickNum%2==0)
                ArCamera.transform.position = Vector3.Lerp(ArCamera.transform.position, new Vector3(-300, 1800, 0), Time.deltaTime * 10);
            }
            else
                ArCamera.transform.position = Vector3.Lerp(ArCamera.transform.position, new Vector3(0, 1800, 0), Time.deltaTime * 10);
        }
        if (SceneManager.GetActiveScene().buildIndex != 9)
        {
            // While litBgm is set, the volume falls by 0.1 per second down to about 0.1, then
            // rises back toward 0.382. A full dip from 0.382 to 0.1 takes roughly 2.8 seconds.
            if (litBgm && bgm.volume > 0.1f)
            {
                bgm.volume -= Time.deltaTime * 0.1f;
            }
            if (!litBgm && bgm.volume < 0.382f)
            {
                bgm.volume += Time.deltaTime * 0.1f;
            }
        }
    }
    public Vector2 GetAspectRatio(int x, int y)
    {
        // Finds the smallest multiplier i for which x/y × i, rounded to two decimals, is a whole
        // number, and returns that number with i. For 1024×768 the ratio is 1.3333; i = 1 gives
        // 1.33 and i = 2 gives 2.67, while i = 3 gives 4.00, so the result is (4,3). For 1920×1080
        // the first whole value is 16.00 at i = 9.
        float a = (float)x / (float)y;
        int i = 0;
        while(true)
        {
            i++;
            if ((float)System.Math.Round(a * i, 2) == Mathf.RoundToInt(a * i))
                break;
        }
        return new Vector2((float)System.Math.Round(a * i, 2), i);
    }

    public void MoveARCameraToTargetPOS(int index)
    {
        Debug.Log("Set ARCamera transform ++++++++++ ");
        // Only raises SetARCamera; Update then glides the AR camera to its top-down position.
        SetARCamera = true;
    }

    void ControlByRemoteControllerOrKeyBoard()
    {
        // Up arrow. When the help tip is open, any of the five keys just closes it and brings back
        // the fish panel with its sound.
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            if (helpTip != null && helpTip.activeSelf)//在使用说明下的功能
            {
                helpTip.SetActive(false);
                btnAudio.Play();
                BGPanel_Fish.SetActive(true);
                BGPanel_Fish.GetComponent<AudioSource>().Play();
                return;
            }
            else
            {
                // The click sound plays only when some UI element already has focus.
                if(EventSystem.current.currentSelectedGameObject!=null)
                    btnAudio.Play();

                if (!ARControl)
                {
                    // In the scene, Up from Button2 while the words are hidden drops focus.
                    if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.name == "Button2" && !showWord)
                    {
                        EventSystem.current.SetSelectedGameObject(null);
                        Debug.Log(111111111111);
                    }
                }
                else
                {
                    if (EventSystem.current.currentSelectedGameObject != null)
                    {
                        if (EventSystem.current.currentSelectedGameObject.name == "Button1" && !showWord)
                        {
                            EventSystem.current.SetSelectedGameObject(null);
                        }
                        else if (EventSystem.current.currentSelectedGameObject.name == "Button2" && !showWord)
                        {
                            EventSystem.current.SetSelectedGameObject(null);
                        }
                    }
                    else
                    {
                        // In AR mode with nothing focused, Up hides the current fish and shows the
                        // previous one, wrapping from 0 to 2.
                        btnAudio.Play();
                        BGPanel_Fish.transform.GetChild(fishType).gameObject.SetActive(false);
                        fishType--;
                        if(fishType<0)
                            fishType=2;
                        BGPanel_Fish.transform.GetChild(fishType).gameObject.SetActive(true);
                    }
                        


                }
            }
               
        }
        if (Input.GetKeyDown(KeyCode.DownArrow))
        {


            if (helpTip != null && helpTip.activeSelf)//在使用说明下的功能
            {
                helpTip.SetActive(false);
                btnAudio.Play();
                BGPanel_Fish.SetActive(true);
                BGPanel_Fish.GetComponent<AudioSource>().Play();
                return;
            }
            else
            {

                if(EventSystem.current.currentSelectedGameObject!=null)
                    btnAudio.Play();

                if (!ARControl)
                {
                    // In the scene, Down with nothing focused puts focus on the scan button.
                    if (EventSystem.current.currentSelectedGameObject == null)
                    {
                        btnAudio.Play();
                        EventSystem.current.SetSelectedGameObject(scanBtn);
                    }
                }
                else
                {
                    if (EventSystem.current.currentSelectedGameObject == null)
                    {
                        // In AR mode, Down focuses the enter button if it is showing. Otherwise it
                        // steps to the next fish, wrapping from 2 to 0, and reads fishDirection
                        // from that fish's rotation: y of 180 means 1.
                        if (Scan_EnterBTN.activeSelf)
                            EventSystem.current.SetSelectedGameObject(Scan_EnterBTN);
                        else
                        {
                            BGPanel_Fish.transform.GetChild(fishType).gameObject.SetActive(false);
                            fishType++;
                            if (fishType > 2)
                                fishType = 0;

                            if (BGPanel_Fish.transform.GetChild(fishType).GetChild(0).GetComponent<RectTransform>().localRotation.eulerAngles.y == 180)
                                fishDirection = 1;
                            else
                                fishDirection = 0;
                            

                            BGPanel_Fish.transform.GetChild(fishType).gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        Debug.Log(EventSystem.current.currentSelectedGameObject.name);
                        // From either word button, Down moves focus to the enter button.
                        if (EventSystem.current.currentSelectedGameObject.name == "Button1" || EventSystem.current.currentSelectedGameObject.name == "Button2")
                        {
                            EventSystem.current.SetSelectedGameObject(Scan_EnterBTN);
                        }
                    }
                }
            }
               
        }

        //上下左右控制方式


        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            if (helpTip != null && helpTip.activeSelf)//在使用说明下的功能
            {
                helpTip.SetActive(false);
                BGPanel_Fish.SetActive(true);
                BGPanel_Fish.GetComponent<AudioSource>().Play();
                return;
            }
            else
            {
                // In the scene with nothing focused, Left steps to the previous animal, but only
                // while a target exists and the index is above 0; at index 0 the key does nothing.
                if (!ARControl)
                {
                    if (EventSystem.current.currentSelectedGameObject == null)
                    {
                        if (TargetMonster != null)
                        {
                            Debug.Log(33333);
                            if (backtofollowMonster)
                            {
                                backtofollowMonster = false;
                            }
                            if (curSelectAnimalIndex > 0)
                            {
                                curSelectAnimalIndex--;
                            }
                            else
                            {
                                return;
                            }
                            isClick = true;
                            ClickNum++;
							TargetMonster = GameObject.Find(animalsSelectOrder[curSelectAnimalIndex] + "_ROBOT").transform;
							selectByLeftorRightKey = true;
                            // Selections by arrow key keep selectByLeftorRightKey true, so
                            // ClickAnimalsEnable shows the selection effect instead of the word
                            // buttons.
                            ClickAnimalsEnable(animalsSelectOrder[curSelectAnimalIndex], ClickNum % 2);

                        }
                    }
                    else if (EventSystem.current.currentSelectedGameObject != null)
                    {
                        Debug.Log(EventSystem.current.currentSelectedGameObject.name);
                        // With a word button focused, Left plays that word's clip (Button1 is
                        // index 0, Button2 is index 1), then drops focus if the words are hidden.
                        if (EventSystem.current.currentSelectedGameObject.name == "Button1")
                        {
                            btnAudio.Play();
                            wordButtonClick(0);
                            if (!showWord)
                            {
                                EventSystem.current.SetSelectedGameObject(null);
                            }
                        }
                        else if (EventSystem.current.currentSelectedGameObject.name == "Button2")
                        {
                            btnAudio.Play();
                            wordButtonClick(1);
                            if (!showWord)
                            {
                                EventSystem.current.SetSelectedGameObject(null);
                            }
                        }
                        else
                        {
                            EventSystem.current.SetSelectedGameObject(null);
                        }
                       
                    }
                    
                }
                else
                {
                    if(EventSystem.current.currentSelectedGameObject != null)
                    {
                        Debug.Log(EventSystem.current.currentSelectedGameObject.name);
                        if (EventSystem.current.currentSelectedGameObject.name == "Button1")
                        {
                            btnAudio.Play();
                            wordButtonClick(0);
                            if (!showWord)
                            {
                                EventSystem.current.SetSelectedGameObject(null);
                            }
                        }
                        else if (EventSystem.current.currentSelectedGameObject.name == "Button2")
                        {
                            btnAudio.Play();
                            wordButtonClick(1);
                            if (!showWord)
                            {
                                EventSystem.current.SetSelectedGameObject(null);
                            }
                        }
                    }
                    else
                    {
                        btnAudio.Play();
                        
                        // In AR mode with nothing focused, Left turns the fish around: child 0 is
                        // rotated 180° about y while child 1 is reset, or the reverse, and
                        // fishDirection toggles.
                        if (fishDirection == 0)
                        {
                            fishDirection = 1;
                            BGPanel_Fish.transform.GetChild(fishType).GetChild(0).GetComponent<RectTransform>().localRotation = Quaternion.Euler(0.0f, 180f,0.0f);
                            BGPanel_Fish.transform.GetChild(fishType).GetChild(1).GetComponent<Transform>().localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
                        }
                        else
                        {
                            fishDirection = 0;
                            BGPanel_Fish.transform.GetChild(fishType).GetChild(0).GetComponent<RectTransform>().localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
                            BGPanel_Fish.transform.GetChild(fishType).GetChild(1).GetComponent<Transform>().localRotation = Quaternion.Euler(0.0f, 180f,0.0f);
                        }
                            
                    }
                }
            }
               
        }
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            if (helpTip != null && helpTip.activeSelf)//在使用说明下的功能
            {
                helpTip.SetActive(false);
                BGPanel_Fish.SetActive(true);
                BGPanel_Fish.GetComponent<AudioSource>().Play();
                return;
            }
            else
            {
                // Right from the scan button, with the words hidden, first drops focus so the
                // arrow can move the selection.
                if (!ARControl && EventSystem.current.currentSelectedGameObject == scanBtn && !showWord)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }

                if (EventSystem.current.currentSelectedGameObject == null)
                {


                    if (!ARControl)
                    {
                        if (TargetMonster != null)
                        {
                            if (backtofollowMonster)
                            {
                                backtofollowMonster = false;
                            }
                            // Stops at 14, the last index of a fifteen-name order; any further
                            // presses are ignored.
                            if (curSelectAnimalIndex < 14)
                            {
                                curSelectAnimalIndex++;
                            }
                            else
                            {
                                return;
                            }
                            Debug.Log(22222222);
                            isClick = true;
                            ClickNum++;
							TargetMonster = GameObject.Find(animalsSelectOrder[curSelectAnimalIndex] + "_ROBOT").transform;
							selectByLeftorRightKey = true;
                            ClickAnimalsEnable(animalsSelectOrder[curSelectAnimalIndex], ClickNum % 2);
                        }
                    }
                    else
                    {
                        // Same turn-around of the fish as the Left key in AR mode.
                        btnAudio.Play();
                        if (fishDirection == 0)
                        {
                            fishDirection = 1;
                            BGPanel_Fish.transform.GetChild(fishType).GetChild(0).GetComponent<RectTransform>().localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
                            BGPanel_Fish.transform.GetChild(fishType).GetChild(1).GetComponent<Transform>().localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
                        }
                        else
                        {
                            fishDirection = 0;
                            BGPanel_Fish.transform.GetChild(fishType).GetChild(0).GetComponent<RectTransform>().localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
                            BGPanel_Fish.transform.GetChild(fishType).GetChild(1).GetComponent<Transform>().localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
                        }
                    }
                }
                else
                {
                    Debug.Log(EventSystem.current.currentSelectedGameObject.name);
                    if (EventSystem.current.currentSelectedGameObject.name == "Button1")
                    {
                        btnAudio.Play();
                        wordButtonClick(0);
                        if (!showWord)
                        {
                            EventSystem.current.SetSelectedGameObject(null);
                        }
                    }
                    else if (EventSystem.current.currentSelectedGameObject.name == "Button2")
                    {
                        btnAudio.Play();
                        wordButtonClick(1);
                        if (!showWord)
                        {
                            EventSystem.current.SetSelectedGameObject(null);
                        }
                    }
                    else
                    {
                        EventSystem.current.SetSelectedGameObject(null);
                    }
                }

            }

        }
        // The horizontal axis pans freely only with no target and no focus. A full axis of 1 with
        // the camera at x = 2 asks for x = 2.5.
        if(TargetMonster == null && EventSystem.current.currentSelectedGameObject==null && Input.GetAxis("Horizontal")!=0)
        {
			CamearMoveX = Input.GetAxis("Horizontal")*0.5f;
			offset = MainCamera.transform.position.x + CamearMoveX;
			CameraMoveByHumanContol(offset);
		}
        // Space or joystick button 0 confirms. The help tip and the missing-camera image are
        // closed first, each taking the whole press.
        if (Input.GetKeyDown(KeyCode.Space)||Input.GetKeyDown(KeyCode.Joystick1Button0))
        {
            btnAudio.Play();

            if (helpTip.activeSelf)//在使用说明下的功能
            {
                helpTip.SetActive(false);
                BGPanel_Fish.SetActive(true);
                BGPanel_Fish.GetComponent<AudioSource>().Play();
                return;
            }
            else if (PlayerPrefs.GetString("IsMelritraCameraFound") == "false"&& cameraCheckImage.activeSelf)
            {
                cameraCheckImage.SetActive(false);
                return;
            }
            else
            {
                if (EventSystem.current.currentSelectedGameObject == null)
                {
                    //点击动物触发Camera飞向动物
                    
                        if (!ARControl)
                        {
							// In the scene, confirm selects the animal nearest the camera x and
							// toggles selectByLeftorRightKey. Coming from arrow navigation it
							// becomes false, so the word buttons slide in and WorDoTween1 gets
							// focus.
							isClick = true;
							ClickNum++;
							TargetMonster = GetCurCenterAnimal().transform;
							selectByLeftorRightKey = !selectByLeftorRightKey;
							ClickAnimalsEnable(animalsSelectOrder[curSelectAnimalIndex], ClickNum % 2);
							if (selectByLeftorRightKey == false)
	                        {
								EventSystem.current.SetSelectedGameObject(WorDoTween1.gameObject);
							}
						}
						else
						{
							//AR界面中，点S和ENTER点击UI中第一个
							if (showWord)
							{
								// In AR mode with words showing, confirm replays the next
								// animation of the AR animal and focuses the first word button.
								ClickNum++;
								selectByLeftorRightKey = false;
								ClickAnimalsEnable(AnimalsInitController.Instance.currentARName, ClickNum % 2);
								EventSystem.current.SetSelectedGameObject(WorDoTween1.gameObject);
							}


							//鱼点击遥控生成小鱼
							if (scanMode == 1 && !fish_AR_Created)
							{
								// In fish mode, confirm adds the chosen fish once.
								AddFishBtn();
								fish_AR_Created = true;

							}
						}
                    
                }
            }
               
        }
        // Escape. With no target in the scene, it leaves through the loading page, setting two
        // PlayerPrefs values and stopping this component's coroutines first so none run during the
        // load.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            btnAudio.Play();

            if (helpTip.activeSelf)//在使用说明下的功能
            {
                helpTip.SetActive(false);
                BGPanel_Fish.SetActive(true);
                BGPanel_Fish.GetComponent<AudioSource>().Play();
                return;
            }
            else if (PlayerPrefs.GetString("IsMelritraCameraFound") == "false" && cameraCheckImage.activeSelf)
            {
                cameraCheckImage.SetActive(false);
                return;
            }
            else
            {
                    
                if (!ARControl)
                {
                    if (TargetMonster == null)
					{
						if(!isQuit)
						{							
							isQuit = true;
							StopAllCoroutines();
							PlayerPrefs.SetInt("backFromYolkPark", 1);
							PlayerPrefs.SetInt("IsGameOuted", 2);
							LoadingPage.SetActive(true);
							LoadingPage.transform.GetChild(1).gameObject.SetActive(false);
							GA.FinishLevel("yolkparkocean");
							StartCoroutine("LoadingProcess");
						}
					}
                    else if (TargetMonster != null)
					{
                        // With a target, the first Escape hides the words and returns to
                        // arrow-navigation state. A second Escape hides the selection effect and
                        // clears the target, giving back free panning.
                        if (selectByLeftorRightKey == false)
                        {
                            EventSystem.current.SetSelectedGameObject(null);
                            WordDotween(false);
                            selectByLeftorRightKey = true;
                        }
                        else
                        {
                            selectEffect.SetActive(false);
                            TargetMonster = null;
                            selectByLeftorRightKey = false;
                        }
                    }
                }
                else
                {
                    // In AR mode, Escape acts as the back button and clears focus.
                    BackSceneBTN();
                    EventSystem.current.SetSelectedGameObject(null);
                }

            }
        }
           
        }

    void SetScanMode()
    {
        // Does nothing while the enter/rescan pair is visible.
        if (Scan_EnterBTN.activeSelf)
            return;
        // Mode 0 hides the fish panel and turns tracking on. Mode 1 shows the fish backdrop only
        // in AR mode and turns tracking off.
        if (scanMode == 0)
        {
            BGPanel_Fish.SetActive(false);
            SetTracker(true);
        }
        else
        {
            if (ARControl)
                fishCameraFat.SetActive(true);
            else
                fishCameraFat.SetActive(false);
            SetTracker(false);
        }
	}

	/// <summary>
	///遥控器选择动物时，需要经常用到MainCamera的transform.position.x
	///sample animalsSelectOrder{dinosaur,crocodile,Duck,Cormorant,Penguin,Sea_lion,Seal,
	///SpermWhale,Diver,Serpent,Beluga,Mosasaurs,ichthyosaurs,Loch,spear}第四项为显示拍照按钮的触发物体（显示与滚动条开始移动时）
	/// </summary>
	public GameObject GetCurCenterAnimal()
	{
		// Picks the animal whose robot lies closest in x to the camera, within 10 units. Names
		// with no object in the scene are skipped. With the camera at x = 3 and robots at 1 and
		// 4.5, the distances are 2 and 1.5, so the second wins.
		GameObject[] bestTarget = new GameObject[animalsSelectOrder.Length];
		float closestDistance = 10.0f;
		int closestMonIndex = 0;
        Debug.Log("animalsSelectOrder.Length : " + animalsSelectOrder.Length);
		//遍历animalsSelectOrder中每个动物的transform.position.x和MainCamera.transform.position.x找绝对值差值最小者
		for (var i = 0; i < animalsSelectOrder.Length; i++)
		{
            if(!GameObject.Find(animalsSelectOrder[i] + "_ROBOT"))
            {
                
                continue;
            }


			float distance = Mathf.Abs(MainCamera.transform.position.x - GameObject.Find(animalsSelectOrder[i]+"_ROBOT").transform.position.x);
			if (distance < closestDistance)
			{
				closestDistance = distance;
				closestMonIndex = i;
			}
		}
		// The found index also becomes the starting point for arrow navigation; if nothing is
		// within 10 units it falls back to 0.
		curSelectAnimalIndex = closestMonIndex;
		return GameObject.Find(animalsSelectOrder[closestMonIndex] + "_ROBOT");
	}


    IEnumerator SetNullEventSystemSelectGO()
    {
        // Waits 0.1 s so the focus clear lands after the click that triggered it has been
        // processed.
        yield return new WaitForSeconds(0.1f);
        EventSystem.current.SetSelectedGameObject(null);
    }

    IEnumerator LoadingProcess()
    {
        {
            // Loads scene 0 in the background but holds activation for one second, so the loading
            // page stays up at least that long.
            op = SceneManager.LoadSceneAsync(0);
            op.allowSceneActivation = false;
            yield return new WaitForSeconds(1f);
            print("loading!!!!!!!!!!!!");
            op.allowSceneActivation = true;
        }
    }

    void controlMoveInUnity()
    {
        #region
        // Mouse version of the touch handling. Press records the start, drag sets the target x,
        // and release retracts the end images and may treat the click as a tap.
        if (Input.GetMouseButtonDown(0))
        {
            backtofollowMonster = false;
            startMousePos = Input.mousePosition.x;
        }
        if (Input.GetMouseButton(0))
        {
            isHold = true;
            EndMousePos = Input.mousePosition.x;
        }

        if (Input.GetMouseButton(0) && Input.GetAxis("Mouse X") != 0)
        {
            CameraMoveByAI = false;
            CamearMoveX = Input.GetAxis("Mouse X") * 2;
            // Dragging right moves the camera left: a Mouse X of 0.5 gives CamearMoveX 1 and a
            // target one unit left of the camera.
            offset = MainCamera.transform.position.x - CamearMoveX;
            // A drag counts as scrolling once it moves more than 0.01 units in a frame, which
            // blocks the tap on release.
            isScroll = Mathf.Abs(CamearMoveX) > 0.01f;
        }
        if (Input.GetMouseButtonUp(0))
        {
            EndMousePos = Input.mousePosition.x;
            isHold = false;
            if (blackEdgeShow)
            {
                if (LeftEnd == true)
                {
                    LeftEndImage.transform.DOLocalMoveX(-555f, 0.2f).SetEase(Ease.Linear);
                    LeftEndImage.GetComponent<UnityEngine.UI.Image>().DOFade(0f, 0.2f);
                    LeftEnd = false;
                }
                if (RightEnd == true)
                {
                    RightEndImage.transform.DOLocalMoveX(555f, 0.2f).SetEase(Ease.Linear);
                    RightEndImage.GetComponent<UnityEngine.UI.Image>().DOFade(0f, 0.2f);
                    RightEnd = false;
                }
                blackEdgeShow = false;
            }
        }
        // A tap counts only when not dragging, not over UI and not in AR mode. Any hit becomes
        // TargetMonster before its tag decides what happens.
        if (!isScroll && !EventSystem.current.IsPointerOverGameObject() && Input.GetMouseButtonUp(0) && !ARControl)
        {
            rayClick = MainCamera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;//射线碰撞的点
            if (Physics.Raycast(rayClick, out hit))
            {
                TargetMonster = hit.transform;
                Debug.DrawLine(hit.point, rayClick.origin, Color.red);
                if (TargetMonster.tag == "Button")
                {
                    return;
                }
                if (TargetMonster.tag == "Animals" || TargetMonster.tag == "OceanScene")
                {
                    Debug.Log(TargetMonster.position + "vvvvv");
                    isClick = true;
                    ClickNum++;
                    ClickAnimalsEnable(TargetMonster.name, ClickNum % 2);

                }
                if (TargetMonster.tag == "BGClick")
                {
                    isClick = false;
                    Debug.LogWarning("BGCLick CLICK!!!");
                    WordDotween(false);
                }
                if (TargetMonster.tag == "Egg")
                {
                    // In build index 3 the egg's Animator and AudioSource sit two levels above the
                    // hit collider.
                    if (SceneManager.GetActiveScene().buildIndex == 3)
                    {
                        TargetMonster.transform.parent.parent.GetComponent<Animator>().SetTrigger("IsClick");
                        TargetMonster.transform.parent.parent.GetComponent<AudioSource>().Play();
                    }
                    else
                    {
                        TargetMonster.GetComponent<Animator>().SetTrigger("IsClick");
                        TargetMonster.GetComponent<AudioSource>().Play();
                    }
                    isClick = false;
                    Debug.LogWarning("Egg CLICK!!!");
                    WordDotween(false);
                }

                // Drum objects are matched by name rather than tag, so this runs alongside any tag
                // branch above.
                if(TargetMonster.name.Contains("drum"))
                {
                    TargetMonster.GetComponent<Animator>().SetTrigger("drumTrigger");
                    TargetMonster.GetComponent<AudioSource>().Play();
                }
            }
        }
        // Cleared every frame after the tap check, so only the frame of the drag itself blocks a
        // tap.
        isScroll = false;
        //ARCamera点UI穿透的情况的处理
        if (Input.GetMouseButtonUp(0) && ARControl && !EventSystem.current.IsPointerOverGameObject())
        {
            // In AR mode, taps are cast from the camera under ArCamera and only select objects
            // tagged Animals.
            rayClick = ArCamera.GetComponentInChildren<Camera>().ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;//射线碰撞的点
            if (Physics.Raycast(rayClick, out hit))
            {
                Transform temp;
                temp = hit.transform;
                if (temp.tag == "Animals")
                {
                    Debug.Log(temp.position + "vvvvv");
                    isClick = true;
                    ClickNum++;
                    ClickAnimalsEnable(temp.name, ClickNum % 2);

                }
            }       
        }
        #endregion
    }
    void controlMoveInAndroid()
    {
        #region
        Vector2 Tempstart = new Vector2();
        Vector2 Tempend = new Vector2();
        // Only the first touch is read. Touching the screen stops the automatic drift for good and
        // clears the scan snap.
        if ( Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began)
        {
            backtofollowMonster = false;
            isScroll = false;
            Tempstart = Input.GetTouch(0).position;
            startMousePos = Tempstart.x;

            CameraMoveByAI = false;
        }
        if ( Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Moved)
        {
            Tempend = Input.GetTouch(0).position;
            EndMousePos = Tempend.x;
            Vector2 temp = Input.GetTouch(0).deltaPosition;
            testnum = temp.x;
            #region
            // A move of more than 10 pixels in one frame makes the touch a drag.
            isScroll = Mathf.Abs(temp.x) > 10;

            // The target x moves against the finger: a 40-pixel move to the right puts it 2 units
            // left of the camera.
            offset = MainCamera.transform.position.x - temp.x * 0.05f;
            isHold = true;
            #endregion

        }
        if (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended)
        {
            isHold = false;

            Tempend = Input.GetTouch(0).position;
            EndMousePos = Tempend.x;
            rayClick = MainCamera.ScreenPointToRay(Tempend);
            RaycastHit hit1;//射线碰撞的点
            if (Physics.Raycast(rayClick, out hit1))
            {
                TargetMonster = hit1.transform;
                if (TargetMonster.tag == "Animals" || TargetMonster.tag == "OceanScene")
                {
                    // Animals are selected only if this touch never counted as a drag.
                    if (!isScroll)
                    {
                        Debug.Log(TargetMonster.position + "vvvvv");
                        isClick = true;
                        ClickNum++;
                        ClickAnimalsEnable(TargetMonster.name, ClickNum % 2);
                    }
                }
                if (TargetMonster.tag == "Egg")
                {
                    isClick = false;
                    Debug.LogWarning("Egg CLICK!!!");

                    TargetMonster.GetComponent<Animator>().SetTrigger("IsClick");
                    TargetMonster.GetComponent<AudioSource>().Play();

                    WordDotween(false);
                }
                if (TargetMonster.tag == "BGClick")
                {
                    isClick = false;
                    WordDotween(false);
                }
                // isScroll is reset here only when the ray hits something; otherwise it stays set
                // until the next touch begins.
                if (isScroll)
                {
                    isScroll = false;
                }



            }

            // Lifting the finger slides any shown end image back off screen and fades it out,
            // which lets drag movement resume.
            if (blackEdgeShow)
            {
                if (LeftEnd == true)
                {
                    LeftEndImage.transform.DOLocalMoveX(-555f, 0.2f).SetEase(Ease.Linear);
                    LeftEndImage.GetComponent<UnityEngine.UI.Image>().DOFade(0f, 0.2f);
                    LeftEnd = false;
                }
                if (RightEnd == true)
                {
                    RightEndImage.transform.DOLocalMoveX(555f, 0.2f).SetEase(Ease.Linear);
                    RightEndImage.GetComponent<UnityEngine.UI.Image>().DOFade(0f, 0.2f);
                    RightEnd = false;
                }
                blackEdgeShow = false;
            }
        }

        //ARCamera点UI穿透的情况的处理
        if ( Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended && ARControl)
        {
            // The AR tap uses the isScroll value left by this touch, so a drag does not select an
            // animal.
            rayClick = ArCamera.GetComponentInChildren<Camera>().ScreenPointToRay(Input.GetTouch(0).position);
            RaycastHit hit;//射线碰撞的点
            if (Physics.Raycast(rayClick, out hit))
            {
                Transform temp;
                temp = hit.transform;
                if (temp.tag == "Animals" && !isScroll)
                {
                    Debug.Log(temp.position + "vvvvv");
                    isClick = true;
                    ClickNum++;
                    ClickAnimalsEnable(temp.name, ClickNum % 2);

                }
            }
        }
        #endregion
    }
    IEnumerator leftTween()
    {
        yield return new WaitForSeconds(0.1f);
        // After 0.1 s the drag distance moves the image by a tenth of it, as long as the image
        // stays left of -500. From -555, a 300-pixel drag gives -525. The opacity is num/500 + 0.1
        // below a ratio of 0.5 (100 pixels gives 0.3), otherwise 0.2.
        float num = EndMousePos - startMousePos;
        if (LeftEndImage.transform.localPosition.x + num / 10 < -500f)
        {
            #region
            float posx = LeftEndImage.transform.localPosition.x;
            LeftEndImage.transform.DOLocalMoveX(posx + num / 10, 0.2f).SetEase(Ease.Linear);
            if (num / 500 < 0.5f)
                LeftEndImage.GetComponent<UnityEngine.UI.Image>().DOFade(num / 500 + 0.1f, 0.2f);
            else
                LeftEndImage.GetComponent<UnityEngine.UI.Image>().DOFade(0.2f, 0.2f);
            // If the finger or button is already up, the image slides back to -555 and fades out
            // after another 0.1 s.
            if (!isHold)
            {
                yield return new WaitForSeconds(0.1f);
                LeftEndImage.transform.DOLocalMoveX(-555f, 0.2f).SetEase(Ease.Linear);
                LeftEndImage.GetComponent<UnityEngine.UI.Image>().DOFade(0f, 0.2f);
            }
            #endregion
        }
    }
    IEnumerator RightTween()
    {
        yield return new WaitForSeconds(0.1f);
        float num = EndMousePos - startMousePos;
        // Mirror of leftTween for the right end: the image must stay right of 500. A drag of -200
        // pixels moves it 20 units left and sets the opacity to 0.4.
        if (RightEndImage.transform.localPosition.x + num / 10 > 500f)
        {
            #region
            float posx = RightEndImage.transform.localPosition.x;
            RightEndImage.transform.DOLocalMoveX(posx + num / 10, 0.2f).SetEase(Ease.Linear);
            if (num / 500 < 0.5f)
                RightEndImage.GetComponent<UnityEngine.UI.Image>().DOFade(-(num / 500), 0.2f);
            else
                RightEndImage.GetComponent<UnityEngine.UI.Image>().DOFade(0.2f, 0.2f);
            if (!isHold)
            {
                yield return new WaitForSeconds(0.1f);
                RightEndImage.transform.DOLocalMoveX(555f, 0.2f).SetEase(Ease.Linear);
                RightEndImage.GetComponent<UnityEngine.UI.Image>().DOFade(0f, 0.2f);
            }
            #endregion
        }
    }
    void LateUpdate()
    {
        if(SceneManager.GetActiveScene().buildIndex == 9)
        {
            return;
        }

        // Drag handling runs only when the drift is stopped and nothing is selected.
        if (!CameraMoveByAI && !isClick)//相机被鼠标控制
        {
            #region
            // Past 11.2 with the target also past it, the right end image is shown and the target
            // is reset to 11. The early return skips all movement this frame.
            if(MainCamera.transform.position.x>11.2&&offset>11.2)
            {
                
                    blackEdgeShow = true;
                    RightEnd = true;
                    StartCoroutine(RightTween());
                offset=11f;
                return;
                
            }
            if (MainCamera.transform.position.x < -11.2 && offset < -11.2)
            {
              
                    blackEdgeShow = true;
                    LeftEnd = true;
                    StartCoroutine(leftTween());
                offset=-11f;
                    return;
                
            }
            // While an end image is shown, the camera holds still until release clears
            // blackEdgeShow.
            if (!blackEdgeShow)
            {
                CameraMoveByHumanContol(offset);
            }
            #endregion
        }
        if (isClick && !ARControl)//镜头跟随处理
        {
            #region
            // The camera follows the selected object in the scene, except the object named
            // mosasaurs_ROBOT, which leaves the camera where it is.
            if (TargetMonster != null && !backtofollowMonster)
            {
                if (TargetMonster.name == "mosasaurs_ROBOT")
                {
                    return;
                }
                MainCameraFollowMonster(TargetMonster);
            }
            #endregion
        }
        // After a scan, the camera x snaps each frame to the scanned animal's robot, looked up by
        // the lower-cased AR name. The target is filled in from it if empty.
        if (backtofollowMonster)//点S和ENTER或者AR识别之后，需要这一步
        {
            #region
            Debug.LogWarning("In here!!!!!01");
            if (!GameObject.Find(AnimalsInitController.Instance.currentARName.ToLower() + "_ROBOT"))
            {

                StartCoroutine(wait());
                return;
            }
            if (TargetMonster == null)
			{
				TargetMonster = GameObject.Find(AnimalsInitController.Instance.currentARName.ToLower() + "_ROBOT").transform;
                Debug.Log("____________TargetMonster : " + TargetMonster.name);
			}
            Debug.LogWarning(GameObject.Find(AnimalsInitController.Instance.currentARName.ToLower() + "_ROBOT").transform.position + "PPPPP");
            MainCamera.transform.position = new Vector3(GameObject.Find(AnimalsInitController.Instance.currentARName.ToLower() + "_ROBOT").transform.position.x, MainCamera.transform.position.y, MainCamera.transform.position.z);

            #endregion
        }
    }
    IEnumerator wait()
    {
        yield return new WaitForSeconds(0.1f);
    }

    IEnumerator SetStartCameraPos()
    {
        // Each of the scene indices 2 to 7 starts the camera at the left end (-10.5,0,-1); any
        // other index keeps the position set in the scene.
        if (MainMenuControl.Instance)
        {
            switch (MainMenuControl.Instance.GetChangeScenesIndex())
            {
                case 2:
                    MainCamera.transform.position = new Vector3(-10.5f, 0, -1);
                    break;
                case 3:
                    MainCamera.transform.position = new Vector3(-10.5f, 0, -1);
                    break;
                case 4:
                    MainCamera.transform.position = new Vector3(-10.5f, 0, -1);
                    break;
                case 5:
                    MainCamera.transform.position = new Vector3(-10.5f, 0, -1);
                    break;
                case 6:
                    MainCamera.transform.position = new Vector3(-10.5f, 0, -1);
                    break;
                case 7:
                    MainCamera.transform.position = new Vector3(-10.5f, 0, -1);
                    break;
                default:
                    break;
            }
        }
        yield return new WaitForSeconds(0.1f);
    }


    void CameraMoveOfNoTouch()
    {
        // Past either turn point at ±10.5 the drift target flips to the far end, at ±12.
        if (MainCamera.transform.position.x > 10.5)
        {
            CameraTransformX = -CameraTransformX;
        }
        if (MainCamera.transform.position.x < -10.5)
        {
            CameraTransformX = -CameraTransformX;
        }
        MainCamera.transform.position = Vector3.Lerp(
            MainCamera.transform.position,
            new Vector3(CameraTransformX, 0, CameraTransformZ),
            Time.deltaTime * CameraOfSpeed
        );
    }

    void CameraMoveByHumanContol(float offset)
    {
         // The target is held to ±11.501, and the flag for the end that was reached is hidden;
         // within ±11.5 both flags are shown. Clamping writes only the parameter, which hides the
         // field of the same name, so the stored offset keeps its value.
         if (offset > 11.501)
        {
                rightFlag.SetActive(false);
            offset = 11.501f;
        }
        if (offset < -11.501)
        {
                leftFlag.SetActive(false);
            offset = -11.501f;
        }
        if(offset >- 11.5&& offset < 11.5)
        {
            if (!rightFlag.activeSelf)
                rightFlag.SetActive(true);
            if (!leftFlag.activeSelf)
                leftFlag.SetActive(true);
        }
        // Each frame the camera moves 2 × deltaTime of the remaining gap, about 3% per frame at 60
        // fps.
        MainCamera.transform.position = Vector3.Lerp(
            MainCamera.transform.position,
            new Vector3(offset, 0, CameraTransformZ),
            Time.deltaTime * CameraOfSpeedByHuman
        );
    }

    //点击动物的处理
    public void ClickAnimalsEnable(string AnimalName, int TriggerNum)
    {
        Debug.Log("Click Animals!!!!    :" + AnimalName);
        // Acts on TargetMonster, which must be set and must carry a MonsterAnimationAudio and an
        // Animator.
        currentClickMonster = TargetMonster.gameObject;
        MonsterAnimationAudio maa = currentClickMonster.GetComponent<MonsterAnimationAudio>();

        // The object named renyu gets no description or words; all voices stop and the word
        // buttons slide away.
        if (currentClickMonster.name != "renyu")
        {
            // The description clip is swapped in, and the music dip restarts for the clip's
            // length. It is stopped by name so that only one dip timer runs.
            sceneCameraAS.clip = maa.Decription;
            StopCoroutine("bgmContrl");
            StartCoroutine("bgmContrl", maa.Decription.length);
            // The description starts only if that source is silent, so a clip already playing goes
            // on.
            if (!sceneCameraAS.isPlaying)
            {
                WorldPanelAS.Stop();
                MonsterAS.Stop();
                sceneCameraAS.Play();
            }

            // subtitle[0] is the description text; wordButtonClick later shows entries 1 and 2.
            Text1.text = maa.Text[0];
            Text2.text = maa.Text[1];
            subtitleText.text = maa.subtitle[0].Replace(" ", "\n");
            if(!selectByLeftorRightKey)
                WordDotween(true);
            else
            {
                if (!selectEffect.activeSelf)
                    selectEffect.SetActive(true);
                // The selection effect is moved under the target, just in front of it, and
                // replayed.
                selectEffect.transform.parent = TargetMonster.transform;
                selectEffect.transform.localPosition = new Vector3(0.0f, 0.0f, -0.1f);
                selectEffect.GetComponent<ParticleSystem>().Play();
                selectEffect.GetComponent<AudioSource>().Play();
            }
        }
        else
        {
            WorldPanelAS.Stop();
            MonsterAS.Stop();
            sceneCameraAS.Stop();
            WordDotween(false);
        }

        Animator at = currentClickMonster.GetComponent<Animator>();
        // TriggerNum 0 or 1 picks the first or second animation and sound. In AR mode it also
        // starts the camera pull for that clip's length. Any other value resets ClickNum to 1.
        if (TriggerNum == 0)
        {
            if (ARControl)
            {
                PlayARAnim = true;
                StopCoroutine("RestoreARCamera");
                StartCoroutine("RestoreARCamera", maa.EnAudio[0].length);
            }
            at.SetTrigger("firstTri");
            maa.playSound(0);
        }
        else if (TriggerNum == 1)
        {
            if (ARControl)
            {

                PlayARAnim = true;
                StopCoroutine("RestoreARCamera");
                StartCoroutine("RestoreARCamera", maa.EnAudio[1].length);
            }
			at.SetTrigger("secTri");
			maa.playSound(1);
		}
        else
        {
            ClickNum = 1;
        }
        Debug.Log(TriggerNum);
    }

    IEnumerator RestoreARCamera(float delayTime)
    {
        // After the clip length the animation pull ends and Update glides the AR camera back to
        // height 1000.
        yield return new WaitForSeconds(delayTime);
        PlayARAnim = false;
        SetARCamera = true;
    }

    IEnumerator bgmContrl(float delayTime)
    {
        // Keeps the music low for delayTime seconds. Each new clip restarts this, so the dip lasts
        // until the latest clip ends.
        litBgm = true;
        yield return new WaitForSeconds(delayTime);
        litBgm = false;
    }

    //镜头跟随monster的处理
    void MainCameraFollowMonster(Transform monster)
    {
        // Only x follows the target. The lerp factor is deltaTime, so at 60 fps about 1.7% of the
        // gap closes per frame.
        MainCamera.transform.position = Vector3.Lerp(
                        MainCamera.transform.position,
                        new Vector3(monster.position.x, MainCamera.transform.position.y, MainCamera.transform.position.z),
                        Time.deltaTime
                    );
    }

    // 关闭点击声音
    public void CloseALLMusic()
    {
        sceneCameraAS.Stop();
        WorldPanelAS.Stop();
        MonsterAS.Stop();
    }
    //判断当前AR识别状态
    public void SetTracker(bool trigger)
    {
        StartCoroutine(ImageTrackerControl(trigger));
    }
    IEnumerator ImageTrackerControl(bool flag)
    {
        yield return new WaitForSeconds(0.1f);
    }
    //UI按钮功能
    public void BackBTN()
    {
        // Scene 0 is the main menu, and its background music is stopped as well.
        MainMenuControl.Instance.ChangeScenes(0);//0 为Main 场景
        MainMenuControl.Instance.StopBG();
    }

    public void Button_Share_Yes()
    {
        // Hides the share prompt and starts ShareFunc.
        print("点击了分享");
        TipForShare.SetActive(false);
       StartCoroutine("ShareFunc");
        Debug.LogError("Take Photo Finished~~");
    }

    IEnumerator ShareFunc()
    {

        yield return new WaitForEndOfFrame();
    }
    public void Button_Share_No()
    {
        TipForShare.SetActive(false);
    }
    public void PhotoBTN()
    {
        print("点击了拍照按钮");
        // Starts the screenshot save, then shows the share prompt at the end of the frame.
        StartCoroutine(ScreenshotManager.Save("MyScreenshot", "Camera", false));

        StartCoroutine("ShowShareTip");
	}

	IEnumerator ShowShareTip()
    {
        yield return new WaitForEndOfFrame();
        TipForShare.SetActive(true);
    }

    IEnumerator ShowCameraDonotFindImg()
    {
        // Delays the missing-camera image by 0.2 s.
        yield return new WaitForSeconds(0.2f);
        cameraCheckImage.SetActive(true);
    }

    public void HelpBtnFunc()
    {
        StartCoroutine("ShowHelpTip");
    }


    IEnumerator ShowHelpTip()
    {
        // Delays the help tip by 0.2 s, the same delay used for the missing-camera image.
        yield return new WaitForSeconds(0.2f);
        helpTip.SetActive(true);
    }

    public void PlayVideoBtnFunc()
    {
        StartCoroutine("PlayMovie");
    }

    protected IEnumerator PlayMovie()
    {

        // The movie address comes from PlayerPrefs. CancelOnInput lets any input stop playback.
        Handheld.PlayFullScreenMovie(PlayerPrefs.GetString("YolkParkMovieUrl"), Color.black, FullScreenMovieControlMode.CancelOnInput
            , FullScreenMovieScalingMode.AspectFit); //视频播放
        yield return new WaitForEndOfFrame();
        print("Move Scene");

    }
    public void ScanBTN()
    {
        print("点击了扫描按钮");
        // When the stored camera flag is "false", the button only shows the missing-camera image.
        // ARControl and the menus stay as they are.
        if (PlayerPrefs.GetString("IsMelritraCameraFound") == "false")
        {
            if(!cameraCheckImage.activeSelf)
                StartCoroutine("ShowCameraDonotFindImg");
            return;
        }
        // From the scene, the clicked animal is reset to its default state, then the focused
        // button's name picks the mode: ScanBTN gives 0, any other gives 1 and opens the help tip.
        // This reads the focused object, so a button must have focus.
        if (!ARControl)
        {
            backtofollowMonster = false;
            CloseALLMusic();
            ScanBtnControl(false);//改变扫描ScanUI界面的按钮属性
            if (currentClickMonster != null)
            {
                Animator aa = currentClickMonster.GetComponent<Animator>();
                aa.Play("default");
            }
            WordDotween(false);
            if (EventSystem.current.currentSelectedGameObject.name == "ScanBTN")
            {
                scanMode = 0;
                SetScanMode();
            }
            else
            {
                scanMode = 1;
                SetScanMode();
                StartCoroutine("ShowHelpTip");
            }

        }
        else if (scanMode == 1)//第二个扫描按钮
        {
            // In fish mode, the enter button hides the backdrop and places the fish into the
            // scene.
            fishCameraFat.SetActive(false);
            fish_AR_Created = false;
            fishCapture.AddFish_Scene();
        }
        else
        {
            // For an animal scan, the AR screenshot is saved and applied, the AR model is removed,
            // and the camera is set to snap to that animal.
            CloseALLMusic();
            SaveTexToFile(AnimalsInitController.Instance.currentARName, AnimalsInitController.Instance.ScreenShotFromAR);
            AnimalsInitController.Instance.SetScreenShotToCurrentMonster();//依照AR过程中截图，作为当前动物的贴图内容
            AnimalsInitController.Instance.DestoryMonsterInAR(false);//false为关掉创建过程中的动画（loop至文件关掉）
            AnimalsInitController.Instance.isCreateinAR = false;//防止AR处于销毁过程中，而切换了场景，导致 AR销毁时，场景中无法找到主相机的bug
            backtofollowMonster = true;//将镜头从UI界面转到AR识别后，以Monster为中心的的视角
            WordDotween(false);
			for (int i = 0; i < animalsSelectOrder.Length; i++)
			{
				// The row name is lower-cased before comparison with the AR name, and the last
				// match sets the arrow index.
				if (animalsSelectOrder[i].ToLower() == AnimalsInitController.Instance.currentARName)
				{
					curSelectAnimalIndex = i;
                    Debug.Log("curSelectAnimalIndex: " + curSelectAnimalIndex);
				}
			}
        }
        // menuController gets the value before the flip: false when leaving the scene (scan menu
        // shown) and true when coming back.
        StartCoroutine(menuController(ARControl));//改变UI界面
        ARControl = !ARControl;//判断标志
        StartCoroutine("SetNullEventSystemSelectGO");
    }

    public void BackSceneBTN()
    {
        // Fish mode clears its panel, backdrop and AR fish before the switch back.
        if (scanMode == 1)
        {          
            BGPanel_Fish.SetActive(false);
            fishCameraFat.SetActive(false);
            fish_AR_Created = false;
            fishCapture.DestoryFishInAR();
        }
        CloseALLMusic();
        WordDotween(false);
        // Always restores the scene view, then flips ARControl.
        StartCoroutine(menuController(true));//改变UI界面
        ARControl = !ARControl;//判断标志
    }
	
    public void DestroyARModel()
    {
        // The AR model is removed only while it is still being created.
        if(AnimalsInitController.Instance.isCreateinAR == true)
            AnimalsInitController.Instance.DestoryMonsterInAR(true);//是否需要销毁模型
    }

	//若返回场景且处于AR识别等候，则需要进行关闭文件相关操作
	public void ReScanBTN()
    {
        // Mode 0 restores the culling mask, removes the AR model and turns tracking back on,
        // showing the scan background. Mode 1 removes the AR fish and shows the fish panel again.
        if (scanMode == 0)
        {
            Instance.RestoreARCameraCullMask();
            AnimalsInitController.Instance.DestoryMonsterInAR(true);
            StartCoroutine(ImageTrackerControl(true));
            CloseALLMusic();
            ScanBG.SetActive(true);
            ScanBtnControl(false);
            WordDotween(false);
        }
        else
        {
            fishCapture.DestoryFishInAR();
            ScanBtnControl(false);
            BGPanel_Fish.SetActive(true);
        }
        fish_AR_Created = false;
        StartCoroutine("SetNullEventSystemSelectGO");

    }

    public void AddFishBtn()
    {
        // Adds the fish of the current fishType and hides the chooser panel.
        fishCapture.AddFish(fishType);
        BGPanel_Fish.SetActive(false);
    }
    public void ScanBtnControl(bool flag)
    {
        // Shows or hides the enter/rescan pair together; showing them also focuses enter.
        Scan_EnterBTN.SetActive(flag);
        Scan_ReScanBTN.SetActive(flag);
        if(flag)
            EventSystem.current.SetSelectedGameObject(Scan_EnterBTN);
    }
   
    IEnumerator menuController(bool flag)
    {
        // After 0.1 s, true shows the main camera, scene and scene menu, and false shows the scan
        // menu. SetScanMode runs last and sees ARControl already flipped by the caller, so
        // entering fish mode shows the fish backdrop.
        yield return new WaitForSeconds(0.1f);
        MainCamera.gameObject.SetActive(flag);
        if(SceneMenu)
        {
            SceneMenu.SetActive(flag);
        }
        MainScene.SetActive(flag);
        ScanMenu.SetActive(!flag);
        if (!flag)
        {
            StartCoroutine(ImageTrackerControl(true));
        }
        else
        {
            StartCoroutine(ImageTrackerControl(false));
        }
        SetScanMode();
    }

    // 点击WordPanel上的文本，触发跟车对应得场景声音和动物的动作。
	public void wordButtonClick(int index)
    {
        // Stops the description, then plays English clip 0 or 1 on the word panel's source,
        // together with its subtitle, animation and sound.
        sceneCameraAS.Stop();
        WorldPanelAS.clip = currentClickMonster.GetComponent<MonsterAnimationAudio>().EnAudio[index];
        if (index == 0)
        {
            subtitleText.text = currentClickMonster.GetComponent<MonsterAnimationAudio>().subtitle[1].Replace(" ", "\n");
            currentClickMonster.GetComponent<Animator>().SetTrigger("firstTri");
            currentClickMonster.GetComponent<MonsterAnimationAudio>().playSound(0);
            if (ARControl)
            {

                PlayARAnim = true;
                StopCoroutine("RestoreARCamera");
                StartCoroutine("RestoreARCamera", currentClickMonster.GetComponent<MonsterAnimationAudio>().EnAudio[0].length);
            }
        }
        // In AR mode, each word also starts the camera pull for its clip. The music dip below
        // restarts for the clip's length.
        if (index == 1)
        {
            subtitleText.text = currentClickMonster.GetComponent<MonsterAnimationAudio>().subtitle[2].Replace(" ", "\n");
            currentClickMonster.GetComponent<Animator>().SetTrigger("secTri");
            currentClickMonster.GetComponent<MonsterAnimationAudio>().playSound(1);
            if (ARControl)
            {

                PlayARAnim = true;
                StopCoroutine("RestoreARCamera");
                StartCoroutine("RestoreARCamera", currentClickMonster.GetComponent<MonsterAnimationAudio>().EnAudio[1].length);
            }
        }
        WorldPanelAS.Play();
        StopCoroutine("bgmContrl");
        StartCoroutine("bgmContrl", WorldPanelAS.clip.length);
    }
    
    public void ScanBgActive(bool flag)
    {
        ScanBG.SetActive(flag);
    }

    void WordDotween(bool flag)
    {
        // Slides both word buttons down to -160, the second 0.1 s later, and plays the subtitle
        // tween forward; false reverses both. SetAutoKill(false) keeps the tweens after they
        // finish. showWord records the state for the key handler.
        if (flag)
        {
			showWord = true;
			WorDoTween1.DOLocalMoveY(-160f, 0.4f).SetEase(Ease.OutBack).SetAutoKill(false);
			WorDoTween2.DOLocalMoveY(-160f, 0.4f).SetDelay(0.1f).SetEase(Ease.OutBack).SetAutoKill(false);
            Subtitle.GetComponent<DOTweenAnimation>().DOPlayForward();
        }
        else
        {
			showWord = false;
			WorDoTween1.DOLocalMoveY(0f, 0.4f).SetEase(Ease.InBack).SetAutoKill(false);
			WorDoTween2.DOLocalMoveY(0f, 0.4f).SetDelay(0.1f).SetEase(Ease.InBack).SetAutoKill(false);
            Subtitle.GetComponent<DOTweenAnimation>().DOPlayBackwards();
        }
    }

	//---------------------------------------- Camera Capture
	public void SetARCameraCullMask()
	{
		Debug.Log("Set CullMask");
		// Takes the bit of the Region_Capture layer out of origMask for the capture camera;
		// RestoreARCameraCullMask puts origMask back.
		ArCamera.transform.GetChild(0).GetComponent<Camera>().cullingMask = origMask - (1 << LayerMask.NameToLayer("Region_Capture"));
	}
	public void RestoreARCameraCullMask()
	{
		Debug.Log("Restore CullMask");
		ArCamera.transform.GetChild(0).GetComponent<Camera>().cullingMask = origMask;
	}
	public void SaveTexToFile(string animal, Texture2D tex)
	{
		// The name and texture are held in fields until SaveTexture runs at the end of the frame,
		// so a second call before then replaces them.
		animalName = animal;
		origTex = tex;

		StartCoroutine("SaveTexture");

    }
	IEnumerator SaveTexture()
	{
        yield return new WaitForEndOfFrame();
        // Copies the pixels into an RGB24 texture, which has no alpha, and encodes it as JPG.
        Texture2D tex = new Texture2D (origTex.width, origTex.height, TextureFormat.RGB24, false);
		tex.SetPixels (0, 0, origTex.width, origTex.height, origTex.GetPixels());
		tex.Apply ();
        bytes = tex.EncodeToJPG();

		// Writes to the persistent data folder under the animal's name, replacing any earlier file
		// with that name. The temporary texture and buffer are released afterwards.
		filename = Application.persistentDataPath + "/" + animalName + ".jpg";
        print("texture file path" + filename);
        System.IO.File.WriteAllBytes (filename, bytes);
		Destroy (tex);
		bytes = null;		
	}
}
