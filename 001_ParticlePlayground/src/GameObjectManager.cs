/*
 * Keeps the device awake, optionally clears cached downloads and switches resource paths at start,
 * and hides a menu object left from an earlier scene. It also provides an on-screen log. Awake
 * subscribes to Unity's log event, which appends non-warning messages to str while the PlayerPrefs
 * "OpenLog" flag is "true". OnGUI rereads that flag on each call and draws str over the whole
 * screen, and the input check in Update flips the flag while Menu or K is held. Most public fields
 * are scene references assigned in the Inspector.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

public class GameObjectManager : MonoBehaviour
{
    public Leeson1GameManager game1Manager;
    public GameObject canvas;
    public GameObject startBtn;
    public GameObject particleSys;
    public GameObject scanBtn;
    public GameObject scanCamera;
    public GameObject againBtn;
    public GameObject againPage_BackBtn;
    public GameObject quitBtn;
    public GameObject cancelBtn;
    public GameObject scanPlane;
    public GameObject quitPage;
    public GameObject againPage;
    public GameObject selectImg;
    public GameObject loadingImg;
    public GameObject startImg;
    public GameObject game1Logo;
    public GameObject targetPlane;
    public GameObject menuePrefab;
    public AudioSource bgmAudioSource;
    public AudioSource gameStartAudioSource;
    public AudioSource scanOutAudioSource;

    public Material targetColorMat;
    public GameObject SpeechManager;
    ///New
    public GameObject camerLostImg;
    public GameObject waiteConnectPage;
    public GameObject camLostBackBtn;
    public GameObject useClientCamBtn;
    public GameObject scanTechmode;
    public GameObject guideImg;
    public AudioSource pastEffectAS;
    public AudioSource NextBtnAudio;
    public AudioSource SelectBtnAudio;
    public Text t1;

    public string ResDownLoadPath;
    public string ddGuideModelPath;
    private Component gameManagerComp;
    private bool isGameManagerCompLoaded;
    // Use this for initialization
    void Awake()
    {
        // NeverSleep stops the screen from dimming or locking while this scene runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        if (clearCache)
        {
            // Caching.CleanCache deletes asset bundles that Unity has already downloaded and
            // cached, so they are fetched again.
            Caching.CleanCache();
        }
        // When isLocalPathDownload is set, both paths are replaced; the guide model is then loaded
        // from a file under Application.dataPath.
        if (isLocalPathDownload)
        {
            ResDownLoadPath = "http://cdn.example/2017/03/28/resource.unity3d";
            ddGuideModelPath = "file://" + Application.dataPath + "/ABs/WinBundle/ddguidemodelab";
        }
        if (PlayerPrefs.GetString("OpenLog") == "true")
        {
            guiLogOpen = true;
        }
        else
        {
            guiLogOpen = false;
        }

        Application.logMessageReceived += Application_logMessageReceived;
        // GameObject.Find returns only active objects, so a menu instance still active from an
        // earlier scene is found here and hidden.
        if (GameObject.Find("menuePrefab(Clone)") != null)
        {
            print("menueprefab!=null ");
            menuePrefab = GameObject.Find("menuePrefab(Clone)").gameObject;
            menuePrefab.SetActive(false);
        }
        else
        {
            print("menueprefab==null ");
        }

    }

    public bool isLocalPathDownload;
    public bool clearCache;
    // Update is called once per frame
    void Update()
    {
        InputDetect();
    }
    public bool isOpenLogFunction;
    float buttonUpTime;
    /// <summary>
    /// buttonUpTime grows every frame and resets only on a toggle, so holding the key flips the
    /// flag once per second: held for 2.5 seconds from rest, it toggles twice.
    /// </summary>
    private void InputDetect()
    {
        if (Input.GetKey(KeyCode.Menu) || Input.GetKey(KeyCode.K))
        {
            if (buttonUpTime > 1.0f && isOpenLogFunction)
            {
                // An unset key counts as off, so the first toggle turns the log on.
                if (PlayerPrefs.GetString("OpenLog") == "false" || PlayerPrefs.GetString("OpenLog") == string.Empty)
                {
                    PlayerPrefs.SetString("OpenLog", "true");
                }
                else
                {
                    PlayerPrefs.SetString("OpenLog", "false");
                }
                buttonUpTime = 0;
            }
        }
        buttonUpTime += Time.deltaTime;
    }
    //本地测试用场景
    public int lessonToTest;
    private string openedLessonNumStr = "OpenedLessonNum";
    private string isVideoToGameStr = "IsVideoToGame";
    public Slider loadingSlider;
    /// <summary>
    /// While logging is off the text is cleared, so turning it on again starts with an empty box.
    /// </summary>
    private void Application_logMessageReceived(string condition, string stackTrace, LogType type)
    {
        if (!guiLogOpen)
        {
            str = string.Empty;
        }
        else if (type != LogType.Warning)
        {
            str += ("\r\n" + condition);
        }
    }
    public bool isVideoToGame;
    public bool guiLogOpen;
    public string str;
    /// <summary>
    /// OnGUI can run several times per frame; reading the flag on each call makes a toggle show or
    /// hide the box at once.
    /// </summary>
    public void OnGUI()
    {
        if (PlayerPrefs.GetString("OpenLog") == "true")
        {
            guiLogOpen = true;
        }
        else
        {
            guiLogOpen = false;
        }
        if (guiLogOpen)
        {
            GUI.Box(new Rect(0f, 0f, Screen.width, Screen.height), str);
        }

    }


}
