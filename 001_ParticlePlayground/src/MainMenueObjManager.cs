/*
 * Boots the main menu by fetching its configuration and code at run time. Start shows the loading
 * canvas and asks cloudHandle for the address of a bundle holding the URL JSON.
 * WaitForGetABJsonFileUrl then polls for it, with retries. DownLoadABJsonFile parses and caches
 * that JSON in PlayerPrefs and chains into GetUIHandleScriptBundle, which loads a UI assembly from
 * bundle bytes, attaches its first type to MCPrefab and injects audio sources, the canvas and the
 * JSON by field name through reflection. The editor flags swap downloads for local files, and an
 * on-screen log is toggled by holding Menu or K, with the state kept in the "OpenLog" preference.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using LitJson;
using UnityEngine.UI;
using ZXing;
using ZXing.QrCode;
using System.Text;
using System.Reflection;
public class MainMenueObjManager : MonoBehaviour
{
    #region 全局
    /// <summary>
    /// Names of the TextAssets inside script bundles whose bytes are loaded as assemblies.
    /// </summary>
    private string CloudHandleScriptName = "CloudHandleDLL";
    private string MenueScriptName = "MMHDll";
    private string BtnlstScriptName = "BtnlistenerDll";
    /// <summary>
    /// Set once by GetAssetBundle so that its URL setup and menu lookup run only on the first call.
    /// </summary>
    bool FileUrlGeted = false;
    string MenueScriptFileUrl;
    string MenueABFileUrl;
    Component MMHComp;
    WWW getMenueABWWW;
    WWW getMenueScriptWWW;

    public AudioSource NextBtnAudio;
    public AudioSource NextLevelAudio;
    public AudioSource LevelPageOpenAudio;
    public AudioSource BtnEffectAudio;
    public AudioSource BGMAudio;
    public bool guiLogOpen;
    public bool isOpenLogFunction;
    public bool isABDownFromLocal;
    public bool isSptDownFromLocal;
    public bool isAddedSptToTest;
    public bool isJsonDownFromLocal;
    /// <summary>
    /// Log text shown by OnGUI; newest messages are put in front.
    /// </summary>
    public string str;
    /// <summary>
    /// Seconds since the log toggle last fired; it grows every frame, even while the key is held.
    /// </summary>
    public float buttonUpTime;
    public int cloudhandleDefaultSettingNumSeted;
    UnityEngine.Object modelPreb;
    public GameObject menuePrefab;
    public GameObject MCPrefab;
    public CloudHandle cloudHandle;
    public GameObject CloudHandleObj;
    public AudioClip[] lessonMenueSelectSounds;
    public bool clearCache;
    public bool DeletePrefs;
    public GameObject loadingCanvas;
    public UnityEngine.UI.Text UIDText;
    /// <summary>
    /// PlayerPrefs key names; the values persist across launches.
    /// </summary>
    string isGameOutedStr = "IsGameOuted";
    string menuePreStateStr = "MenuePreState";
    string ABVersionNumStr = "ABVersionNum";
    string newABVersionNumStr = "newABVersionNum";
    string ABJsonFileUrlStr = "ABJsonFileUrl";
    string ABJdOfStrStr = "ABJdOfStr";
    public string ABVersionNum = string.Empty;
    public string newABVersionNum = string.Empty;
    public string ABJsonFileUrl = string.Empty;
    /// <summary>
    /// Parsed URL table; GetUIHandleScriptBundle reads ["Page1"]["UIHandleUrl"] from it and also
    /// injects the whole object into the UI component.
    /// </summary>
    LitJson.JsonData aBURLJd;
    /// <summary>
    /// Counts timed-out waits for the JSON URL across restarted WaitForGetABJsonFileUrl coroutines.
    /// </summary>
    int checkTime = 0;
    #endregion

    void Awake()
    {
        // Subscribed before anything logs, so that Start's messages reach the on-screen buffer.
        Application.logMessageReceived += Application_logMessageReceived;
        // -1 equals SleepTimeout.NeverSleep, which keeps the screen on during long downloads.
        Screen.sleepTimeout = -1;
        // Reset every launch; GetAssetBundle later records whether the menu prefab was found
        // already instanced.
        PlayerPrefs.SetString(menuePreStateStr, "null");
    }

    void Start()
    {
        loadingCanvas.SetActive(true);
        // Chooses the starting URL table: the copy bundled in Resources, or the JSON text cached
        // by a previous successful DownLoadABJsonFile. On a first launch with no cache, aBURLJd
        // stays null until the download finishes.
        if (isJsonDownFromLocal)
        {
            aBURLJd = LitJson.JsonMapper.ToObject(Resources.Load("ABURLJson/ABURL").ToString());
        }
        else
        {
            if (PlayerPrefs.GetString(ABJdOfStrStr) != string.Empty)
            {
                aBURLJd = LitJson.JsonMapper.ToObject(PlayerPrefs.GetString(ABJdOfStrStr));
            }
        }

        if (isOpenLogFunction) PlayerPrefs.SetString("OpenLog", "true");
        CheckURLVersion();
    }

    void Update()
    {
        InputDetect();
    }

    /// <summary>
    /// Reads the stored version strings before the download that may replace them.
    /// </summary>
    void CheckURLVersion()
    {
        newABVersionNum = PlayerPrefs.GetString(newABVersionNumStr);
        ABVersionNum = PlayerPrefs.GetString(ABVersionNumStr);
        DownloadABURLJson();
    }

    void DownloadABURLJson()
    {
        cloudHandle.GetABURLJsonStr();
        StartCoroutine(WaitForGetABJsonFileUrl());
    }

    /// <summary>
    /// Polls for up to 1000 frames until cloudHandle.ABJsonFileUrl is filled. The loop watches
    /// cloudHandle's field, but the URL actually used is read afterwards from the ABJsonFileUrl
    /// preference.
    /// </summary>
    IEnumerator WaitForGetABJsonFileUrl()
    {
        int timeCountForWait = 0;
        yield return null;
        while ((cloudHandle.ABJsonFileUrl == string.Empty) && (timeCountForWait < 1000))
        {
            yield return null;
            timeCountForWait++;
        }
        newABVersionNum = PlayerPrefs.GetString(newABVersionNumStr);
        ABJsonFileUrl = PlayerPrefs.GetString(ABJsonFileUrlStr);
        print("new:  " + newABVersionNum + "  ,  now:  " + ABVersionNum + "  更新成功！");
        // After a timeout with no stored URL, the coroutine restarts itself while checkTime <= 5.
        // Traced: checkTime goes 0→1…5→6 over six restarts, so there are seven waits of 1000
        // frames before the failure message shows and AndroidQuit's error quit is flagged. A
        // timeout with a URL already stored from an earlier run falls through and uses it.
        if (timeCountForWait >= 1000)
        {
            print("查询超时： " + ABVersionNum + " , " + ABJsonFileUrl);
            if (ABJsonFileUrl == string.Empty)
            {
                if (checkTime <= 5)
                {
                    checkTime++;
                    StartCoroutine(WaitForGetABJsonFileUrl());
                }
                else
                {
                    print("网络连接失败。。。。。。。。。。");
                    loadingCanvas.GetComponentInChildren<Text>(true).text = "网络连接失败，请检查网络是否正常！";
                    loadingCanvas.GetComponentInChildren<Text>(true).gameObject.SetActive(true);
                    gameObject.GetComponent<AndroidQuit>().openErrorQuit = true;
                    checkTime = 0;
                }
                yield break;
            }           
        }

        // In the editor, a local build of the JSON bundle replaces whatever URL was stored.
        if ((Application.platform == RuntimePlatform.WindowsEditor) && isSptDownFromLocal)
        {
            ABJsonFileUrl = "file://" + Application.dataPath+ "/ABs/AndroidBundle/aburl";
        }
        if (ABJsonFileUrl != string.Empty)
        {
            // Records the new version as current before the JSON bundle has actually downloaded.
            PlayerPrefs.SetString(ABVersionNumStr, newABVersionNum);
            StartCoroutine(DownLoadABJsonFile(ABJsonFileUrl));
        }
    }

    /// <summary>
    /// Downloads the bundle holding the "ABURL" asset, parses its text into aBURLJd and stores the
    /// raw text under ABJdOfStr so that Start can reuse it on the next launch without network
    /// access. On a download error it quits silently, and GetUIHandleScriptBundle is not started.
    /// </summary>
    IEnumerator DownLoadABJsonFile(string Url)
    {
        yield return null;
        // With the version fixed at 1, a bundle already cached for this URL is loaded from cache
        // rather than fetched again.
        WWW getABJsonFileWWW = WWW.LoadFromCacheOrDownload(Url, 1);
        yield return getABJsonFileWWW;
        if (getABJsonFileWWW.error != null)
        {
            yield break;
        }

        if (getABJsonFileWWW.isDone)
        {
            modelPreb = getABJsonFileWWW.assetBundle.LoadAsset("ABURL");
            aBURLJd = LitJson.JsonMapper.ToObject(modelPreb.ToString());
            PlayerPrefs.SetString(ABJdOfStrStr, modelPreb.ToString());
            modelPreb = null;
            // Yielding null just waits one frame before unloading.
            yield return modelPreb;
            // Unload(false) frees the bundle but keeps objects already loaded from it.
            getABJsonFileWWW.assetBundle.Unload(false);
            StartCoroutine(GetUIHandleScriptBundle());
            print(Time.time);
        }
    }

    /// <summary>
    /// Throws if the JSON lacks "Page1" or "UIHandleUrl", or if aBURLJd is still null.
    /// </summary>
    IEnumerator GetUIHandleScriptBundle()
    {
        string Url = aBURLJd["Page1"]["UIHandleUrl"].ToString();
        print("GetUIHandleScriptBundle!!!!!");
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            if (isSptDownFromLocal)
            {
                Url = "file://" + Application.dataPath + "/ABs/AndroidBundle/" + "gamescriptdll";
            }
        }

        WWW getUIHandleScriptWWW = WWW.LoadFromCacheOrDownload(Url, 1);
        yield return getUIHandleScriptWWW;
        if (getUIHandleScriptWWW.error != null)
        {
            print(getUIHandleScriptWWW.error);
            yield break;
        }
        if (getUIHandleScriptWWW.isDone)
        {
            // Test path: the UI handler is already compiled into the project, so its existing
            // component gets the same fields and is enabled. The fields are set by name through
            // reflection, the same way as for the downloaded type.
            if (isAddedSptToTest)
            {
                var comp = MCPrefab.GetComponent<MainMenueUIHandle>();
                var info = comp.GetType().GetField("aBURLJd");
                info.SetValue(comp, aBURLJd);
                info = comp.GetType().GetField("loadingCanvas");
                info.SetValue(comp, loadingCanvas);
                info = comp.GetType().GetField("NextBtnAudio");
                info.SetValue(comp, NextBtnAudio);
                info = comp.GetType().GetField("NextLevelAudio");
                info.SetValue(comp, NextLevelAudio);
                info = comp.GetType().GetField("LevelPageOpenAudio");
                info.SetValue(comp, LevelPageOpenAudio);
                info = comp.GetType().GetField("BGMAudio");
                info.SetValue(comp, BGMAudio);
                info = comp.GetType().GetField("BtnEffectAudio");
                info.SetValue(comp, BtnEffectAudio);
                info = comp.GetType().GetField("lessonMenueSelectSounds");
                info.SetValue(comp, lessonMenueSelectSounds);
                MCPrefab.GetComponent<MainMenueUIHandle>().enabled = true;
            }
            else
            {
                AssetBundle ab = getUIHandleScriptWWW.assetBundle;
                // The assembly comes from the bytes of the "MMUIHDLL" TextAsset, and only
                // GetTypes()[0] is added as a component. Every field named below must exist as a
                // public instance field on that type, because GetField returns null otherwise and
                // the following SetValue throws.
                Assembly aly1 = Assembly.Load(((TextAsset)ab.LoadAsset("MMUIHDLL")).bytes);
                Component c1 = MCPrefab.AddComponent(aly1.GetTypes()[0]);
                var info = c1.GetType().GetField("aBURLJd");
                info.SetValue(c1, aBURLJd);
                info = c1.GetType().GetField("loadingCanvas");
                info.SetValue(c1, loadingCanvas);
                info = c1.GetType().GetField("NextBtnAudio");
                info.SetValue(c1, NextBtnAudio);
                info = c1.GetType().GetField("NextLevelAudio");
                info.SetValue(c1, NextLevelAudio);
                info = c1.GetType().GetField("LevelPageOpenAudio");
                info.SetValue(c1, LevelPageOpenAudio);
                info = c1.GetType().GetField("BGMAudio");
                info.SetValue(c1, BGMAudio);
                info = c1.GetType().GetField("BtnEffectAudio");
                info.SetValue(c1, BtnEffectAudio);
                info = c1.GetType().GetField("lessonMenueSelectSounds");
                info.SetValue(c1, lessonMenueSelectSounds);
            }
        }
        yield return null;

        // Unloads only after one frame, and the bundle stays loaded if an error exited above.
        getUIHandleScriptWWW.assetBundle.Unload(false);
        print("over!!!!!   " + Time.time);
    }

    /// <summary>
    /// With the log hidden, each new message cuts the first third of the buffer instead of adding
    /// to it. Example: 90 chars → 60 → 40 → 27; at 2 or fewer chars, Length / 3 is 0, so the text
    /// stops shrinking. With the log shown, every message except a warning is prepended.
    /// </summary>
    void Application_logMessageReceived(string condition, string stackTrace, LogType type)
    {
        if (!guiLogOpen)
        {
            if (str.Length > 0)
                str = str.Remove(0, str.Length / 3);
        }
        else
        {
            if (type != LogType.Warning)
            {
                str = condition + "\r\n" + str;
            }
        }
    }

    public void OnGUI()
    {
        // Reread from PlayerPrefs every GUI pass, so a toggle in InputDetect takes effect on the
        // next frame.
        if (PlayerPrefs.GetString("OpenLog") == "true") guiLogOpen = true;
        else guiLogOpen = false;
        if (guiLogOpen)
        {
            GUI.Box(new Rect(0, 0, Screen.width, Screen.height), str);
        }
    }

    void InputDetect()
    {
        // GetKey is true on every frame the key is held, so the buttonUpTime > 1 check limits the
        // toggle to once per second. Holding the key for three seconds flips the log about three
        // times.
        if (Input.GetKey(KeyCode.Menu) || Input.GetKey(KeyCode.K))
        {
            if (buttonUpTime > 1 && isOpenLogFunction)
            {
                // An empty value counts as off, so the first toggle turns the log on.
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

    /// <summary>
    /// If a "menuePrefab(Clone)" object already exists in the scene, it is reused, marked
    /// "instanced" and only the scripts are fetched. Otherwise the prefab bundle is downloaded.
    /// </summary>
    void GetAssetBundle()
    {
        if (!FileUrlGeted)
        {            
            MenueScriptFileUrl = cloudHandle.GetComponent<CloudHandle>().MenueScriptFileUrl;
            MenueABFileUrl = ("http://bundles.example/2017/06/29/menueprefab.unity3d");
            FileUrlGeted = true;
            if (GameObject.Find("menuePrefab(Clone)") != null)
            {
                print("menuePrefab(Clone) != null");
                menuePrefab = GameObject.Find("menuePrefab(Clone)").gameObject;
                loadingCanvas.SetActive(false);
                StartCoroutine(GetGameScriptBundle());
                PlayerPrefs.SetString(menuePreStateStr, "instanced");
            }
            else
            {
                print("menuePrefab(Clone) == null");
                PlayerPrefs.SetString(menuePreStateStr, "null");
                StartCoroutine(GetMenueAB());
            }            
        }
    }


    /// <summary>
    /// Instantiates "menuePrefab" from the bundle and hides the loading canvas. In the editor with
    /// isABDownFromLocal set, the URL becomes a local file.
    /// </summary>
    IEnumerator GetMenueAB()
    {
        if (MenueABFileUrl == string.Empty)
        {
            yield break;
        }
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            if (isABDownFromLocal)
            {
                MenueABFileUrl = "file://" + Application.dataPath + "/ABs/AndroidBundle/" + "menueprefab";
            }
        }

        getMenueABWWW = WWW.LoadFromCacheOrDownload(MenueABFileUrl, 1);
        yield return getMenueABWWW;
        if (getMenueABWWW.error != null)
        {
            yield break;
        }
        if (getMenueABWWW.isDone)
        {
            AssetBundleRequest request = getMenueABWWW.assetBundle.LoadAssetAsync("menuePrefab", typeof(GameObject));
            yield return request;
            modelPreb = request.asset as GameObject;
            menuePrefab = Instantiate(modelPreb) as GameObject;

            modelPreb = null;
            yield return modelPreb;

            loadingCanvas.SetActive(false);
            getMenueABWWW.assetBundle.Unload(false);
        }
    }

    /// <summary>
    /// Adds the first type of the CloudHandleDLL assembly to CloudHandleObj and then looks up a
    /// CloudHandle component there, which finds the added one only if that type is CloudHandle.
    /// </summary>
    IEnumerator CloudHandlScriptBundle()
    {
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            if (isSptDownFromLocal)
            {
                MenueScriptFileUrl = "file://" + Application.dataPath + "/ABs/AndroidBundle/" + "cloudhandledll";
            }
        }
        MenueScriptFileUrl = "file://" + Application.dataPath + "/ABs/AndroidBundle/" + "cloudhandledll";

        //_________________loading AssetBundle
        getMenueScriptWWW = WWW.LoadFromCacheOrDownload(MenueScriptFileUrl, 1);
        yield return getMenueScriptWWW;
        if (getMenueScriptWWW.error != null)
        {
            yield break;
        }
        if (getMenueScriptWWW.isDone)
        {
            AssetBundle ab = getMenueScriptWWW.assetBundle;
            Assembly aly1 = Assembly.Load(((TextAsset)ab.LoadAsset(CloudHandleScriptName)).bytes);
            Component c1 = CloudHandleObj.AddComponent(aly1.GetTypes()[0]);
            cloudHandle = CloudHandleObj.GetComponent<CloudHandle>();
            yield return null;
            getMenueScriptWWW.assetBundle.Unload(false);
        }
    }

    /// <summary>
    /// Attaches the menu handler, gives it the menu prefab and sounds, and sets isObjGeted last,
    /// after its fields are filled.
    /// </summary>
    IEnumerator GetGameScriptBundle()
    {
        if (MenueScriptFileUrl == string.Empty)
        {
            yield break;
        }
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            if (isSptDownFromLocal)
            {
                MenueScriptFileUrl = "file://" + Application.dataPath + "/ABs/AndroidBundle/" + "gamescriptdll";
            }
        }

        //_________________loading AssetBundle
        getMenueScriptWWW = WWW.LoadFromCacheOrDownload(MenueScriptFileUrl, 1);
        yield return getMenueScriptWWW;
        if (getMenueScriptWWW.error != null)
        {
            yield break;
        }

        if (getMenueScriptWWW.isDone)
        {
            // Test path: uses the compiled MainMenueHandle and adds ButtonListener to every
            // Button, inactive ones included, with no check for listeners already present.
            if (isAddedSptToTest)
            {
                yield return null;
                MainMenueHandle MMhandle = gameObject.GetComponent<MainMenueHandle>();
                Button[] bt = menuePrefab.GetComponentsInChildren<Button>(true);
                yield return null;
                for (int a = 0; a < bt.Length; a++)
                {
                    bt[a].gameObject.AddComponent<ButtonListener>();
                }
                MMhandle.menuePrefab=menuePrefab;
                MMhandle.lessonMenueSelectSounds=lessonMenueSelectSounds;
                MMhandle.enabled = true;
                MMhandle.isObjGeted = true;
            }
            else
            {
                AssetBundle ab = getMenueScriptWWW.assetBundle;
                Assembly aly1 = Assembly.Load(((TextAsset)ab.LoadAsset(MenueScriptName)).bytes);
                Component c1 = gameObject.AddComponent(aly1.GetTypes()[0]);
                var info = c1.GetType().GetField("menuePrefab");
                info.SetValue(c1, menuePrefab);
                yield return null;
                var lessMSSinfo = c1.GetType().GetField("lessonMenueSelectSounds");
                lessMSSinfo.SetValue(c1, lessonMenueSelectSounds);
                print(PlayerPrefs.GetString(menuePreStateStr));
                print(menuePrefab.GetComponentsInChildren<ButtonListener>(true).Length);
                // Listeners are added only when the prefab was freshly downloaded ("null" state)
                // and carries no compiled ButtonListener yet. This keeps a reused, already-wired
                // prefab from getting duplicates. Each button gets the first type of the
                // BtnlistenerDll assembly.
                if (PlayerPrefs.GetString(menuePreStateStr) == "null" && menuePrefab.GetComponentsInChildren<ButtonListener>(true).Length == 0)
                {
                    print("lllllll: " + menuePrefab.GetComponentsInChildren<ButtonListener>(true).Length);
                    Assembly btnSpt = Assembly.Load(((TextAsset)ab.LoadAsset(BtnlstScriptName)).bytes);
                    Button[] bt = menuePrefab.GetComponentsInChildren<Button>(true);
                    yield return null;
                    for (int b = 0; b < bt.Length; b++)
                    {
                        Component c = bt[b].gameObject.AddComponent(btnSpt.GetTypes()[0]);
                    }
                }
                bool isObjSeted = true;
                var isObjSetedinfo = c1.GetType().GetField("isObjGeted");
                isObjSetedinfo.SetValue(c1, isObjSeted);
            }
            yield return null;
            getMenueScriptWWW.assetBundle.Unload(false);
        }
    }

    void SetValueFromPrefab()
    {
    }

    /// <summary>
    /// Waits sec seconds, then sets obj active when TOF is true and inactive otherwise.
    /// </summary>
    IEnumerator WaitForObjActive(GameObject obj, float sec, bool TOF)
    {
        yield return new WaitForSeconds(sec);
        if (TOF)
        {
            obj.SetActive(true);
        }
        else
        {
            obj.SetActive(false);
        }
    }
}
