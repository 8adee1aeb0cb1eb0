/*
 * Drives a kaleidoscope scene whose mirror objects are indexed through state arrays sized for
 * twelve. A main menu picks webcam mode, where every mirror shows the plain mirror material, or
 * enjoy mode, where each gets its own material and a random scroll or rotate animation. Outside
 * the menu, arrow keys step curIndex through the mirrors and stop the one being left, and Space
 * toggles play through UpdateCurAnim, which sets the material and UVMove_Mirror flags per index.
 * LockStateManager shows lock images from LockIndex, which rises one step per day and after
 * purchases, and Escape closes popups, reopens the menu, or loads scene 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
public class WanHuaTongCtrl : MonoBehaviour
{
    /// <summary>
    /// One play flag per mirror index, toggled by Space; Awake sizes it at 12, so kaleidoscopes
    /// must not hold more than twelve mirrors.
    /// </summary>
    private bool[] animState;//标记万花筒的当前状态，play还是stop
    //场景中的8个镜子模型
    public GameObject[] kaleidoscopes;
    //镜子材质
    public Material[] enjoyMats;
    public Material mat_mirror;
    public Material mat_Rot;
    public Material mat_Nor;
    //当前索引
    private int curIndex;
    //当前UV动画状态
    private int curUVState;

    /// <summary>
    /// When on, Update advances curIndex every autoChangeTime seconds counted from startTime, which
    /// manual switching also resets.
    /// </summary>
    public bool AutoChangeStyle;//自动切换开关
    public float autoChangeTime;

    private float startTime;


    public GameObject panel_Main;
    public GameObject WebCamBtn;
    public GameObject EnjoyBtn;
    public GameObject webCamArrow_0;
    public GameObject webCamArrow_1;
    public GameObject enjoyArrow_0;
    public GameObject enjoyArrow_1;

    //计时器
    private float timeCount;
    //触发切换
    private bool trigger;
    private bool triggerTemp;

    public GameObject spriteTip;
    public GameObject LoadingPage;
    private AsyncOperation op;

    private bool isEnjoyMode;


    public Image PlayState;
    public Sprite state_play;
    public Sprite state_stop;

    public Image LockState;
    public Sprite state_unLockTomorrow;
    public Sprite state_locked;

    /// <summary>
    /// Highest index free by the daily timer or a purchase: indexes up to it are open, the next one
    /// shows the unlock-tomorrow sprite, and anything above 11 means every mirror is open. Start
    /// loads it from PlayerPrefs.
    /// </summary>
    private int LockIndex = 0;
    public AudioSource next;
    public AudioSource pre;

    private bool isQuit;

    public GameObject lockEffectsImage;

    public AudioSource btnAudio;

    public GameObject cameraCheckImage;

    /// <summary>
    /// 0 for one mirror and 1 for all of them; it is set before the native pay call so PaySuccess
    /// can tell which purchase finished.
    /// </summary>
    private int payMirrorType;

    public GameObject UnlockPage;

    public GameObject Btn_Pay_0;
    public GameObject Btn_Pay_1;
    public GameObject UnlockBtn;

    private int[] lockStates;

    // Use this for initialization
    void Awake()
    {

        // Taking startTime here makes the first automatic change count from scene start.
        startTime = Time.time;
        animState = new bool[12] { false,false, false, false, false, false, false,false,false,false ,false ,false};
        lockStates = new int[12];

    }
    /// <summary>
    /// Runs as a coroutine: the loading page stays up for one second before it is hidden and the
    /// webcam button is selected.
    /// </summary>
    IEnumerator Start()
    {
        LockIndex = PlayerPrefs.GetInt("unLockIndex");
        // Keeps the device screen on while this scene runs.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        yield return new WaitForSeconds(1f);
        LoadingPage.SetActive(false);
        EventSystem.current.SetSelectedGameObject(WebCamBtn);
        //付费品牌
        Btn_Pay_0.transform.GetChild(0).GetComponent<Text>().text = PlayerPrefs.GetString("price_zenrotix_0");
        Btn_Pay_1.transform.GetChild(0).GetComponent<Text>().text = PlayerPrefs.GetString("price_zenrotix_1");
        Debug.Log("Start LockIndex is: " + LockIndex);
        
    }
    /// <summary>
    /// webcam模式
    /// </summary>
    public void WebCamBtnFunc()
    {
        btnAudio.Play();
        //没有摄像头，给个红色提示框消失
        if(PlayerPrefs.GetString("IsLetvCameraFound")=="false")
        {

            //带开关，优先级太低，可能被其他机器秒了
            if (!cameraCheckImage.activeSelf)
            {
                // Pressing again while the notice is showing hides it, so the button toggles the
                // no-camera notice, which appears after 0.2 s.
                StartCoroutine("ShowCameraDonotFindImg");
            }
            else
            {
                cameraCheckImage.SetActive(false);
            }

            
           
            // Without a camera, the mode is never entered and the menu stays open.
            return;

        }
        isEnjoyMode = false;
        Debug.Log("enter WebCam mode");
        // Every mirror gets the plain mirror material and state 0, which clears its animation
        // flags and offset.
        for (int i = 0; i < kaleidoscopes.Length; i++)
        {
            kaleidoscopes[i].GetComponent<Renderer>().material = mat_mirror;
            SetUVAnimState(i, 0);
        }
        // The menu hides 0.1 s later, and selection moves to the play button, which Space
        // requires.
        StartCoroutine("delayHideMainPanel");
        EventSystem.current.SetSelectedGameObject(PlayState.gameObject);
        webCamArrow_0.SetActive(true);
        webCamArrow_1.SetActive(true);
        enjoyArrow_0.SetActive(false);
        enjoyArrow_1.SetActive(false);
        
    }
    IEnumerator delayHideMainPanel()
    {
        yield return new WaitForSeconds(0.1f);
        panel_Main.SetActive(false);
    }
    IEnumerator ShowCameraDonotFindImg()
    {
        yield return new WaitForSeconds(0.2f);
        cameraCheckImage.SetActive(true);
    }
    /// <summary>
    /// 精彩体验模式
    /// </summary>
    public void EnjoyBtnFunc()
    {
        // isEnjoyMode is set before the loop so that SetUVAnimState keeps the per-mirror materials
        // instead of swapping in the shared ones.
        isEnjoyMode = true;
        Debug.Log("enter Enjoy mode");
        for (int i = 0; i < kaleidoscopes.Length; i++)
        {
            // enjoyMats is read by the same index, so it needs at least as many entries as
            // kaleidoscopes.
            kaleidoscopes[i].GetComponent<Renderer>().material = enjoyMats[i];
            // Random.Range over ints excludes its upper bound, so it adds 0 or 1, and the result
            // is state 1 or 2 with equal chance: for i = 3, a roll of 0 gives 3 % 2 + 1 = 2
            // (rotate) and a roll of 1 gives 4 % 2 + 1 = 1 (scroll).
            int temp = (i + UnityEngine.Random.Range(0, 2)) % 2 + 1;
            SetUVAnimState(i, temp);
        }
        panel_Main.SetActive(false);
        // Nothing is selected in this mode, so Space does nothing until a later step selects the
        // play button.
        EventSystem.current.SetSelectedGameObject(null);
        enjoyArrow_0.SetActive(true);
        enjoyArrow_1.SetActive(true);
        webCamArrow_0.SetActive(false);
        webCamArrow_1.SetActive(false);
    }

    /// <summary>
    /// Advances the daily unlock when a day has passed, then shows or hides the lock sprite and
    /// effect for curIndex; it is called after each arrow switch.
    /// </summary>
    void LockStateManager()
    {
        //定时
        var t2 = System.DateTime.Now;
        // On the first run the current time is stored, so the first daily unlock comes a day
        // later.
        if (PlayerPrefs.GetString("mirrorAwakeTime") == string.Empty)
        {
            Debug.Log("Set tmp mirrorAwakeTime");
            PlayerPrefs.SetString("mirrorAwakeTime", System.DateTime.Now.ToBinary() + "");
        }
        // The stamp is DateTime.ToBinary written as decimal text, read back through
        // Convert.ToInt64 and FromBinary.
        long t1u = System.Convert.ToInt64(PlayerPrefs.GetString("mirrorAwakeTime"));

        var t1 = System.DateTime.FromBinary(t1u);
        // Days counts whole days, so 23 hours gives 0; one check adds a single step however many
        // days have passed, and the stamp restarts from now.
        if (t2.Subtract(t1).Days >= 1)
        {
            PlayerPrefs.SetString("mirrorAwakeTime", System.DateTime.Now.ToBinary() + "");
            LockIndex++;
            // Indexes already bought one by one are skipped: with LockIndex 3 after the increment,
            // LockState_4 and LockState_5 set and LockState_6 not, LockIndex ends at 5.
            for(int i = LockIndex+1;i<12;i++)
            {
                if (PlayerPrefs.GetInt("LockState_" + i) == 1)
                {
                    LockIndex++;
                    Debug.Log("LockIndex Continue Add : "+LockIndex);
                }
                else
                {
                    Debug.Log("break index : " +i);
                    break;
                }
            }
            Debug.Log("Update LockIndex in Data Update: "+LockIndex );
            PlayerPrefs.SetInt("unLockIndex", LockIndex);
        }

        //显示可使用的样式
        if (LockIndex > 11)
        {
            // Beyond index 11 every mirror is open, so the lock display is hidden and no per-index
            // check follows.
            LockState.gameObject.SetActive(false);
            lockEffectsImage.SetActive(false);
            return;
        }
        //当前项目小于等于解锁次数,表示已经解锁了
        if (curIndex <= LockIndex)
        {
            // An index reached by the timer is stored as unlocked too, with the same flag that a
            // single purchase sets.
            if (PlayerPrefs.GetInt("LockState_" + curIndex) != 1)
            {
                PlayerPrefs.SetInt("LockState_" + curIndex, 1);
            }
            LockState.gameObject.SetActive(false);
            lockEffectsImage.SetActive(false);
            //设定一下提示区域
            EventSystem.current.SetSelectedGameObject(PlayState.gameObject);
        }
        if (curIndex == LockIndex + 1)
        {
            // The next index in line is the one the timer frees on the next day, so it shows the
            // tomorrow sprite rather than the locked one.
            LockState.gameObject.SetActive(true);
            LockState.sprite = state_unLockTomorrow;
            lockEffectsImage.SetActive(true);
            //经过判断，是后面的，样式这样：下个解锁 & 明天解锁
        }
        if (curIndex > LockIndex + 1)
        {
           // Indexes further ahead are open only if bought singly, which PaySuccess records under
           // LockState_ plus the index.
           if(PlayerPrefs.GetInt("LockState_" + curIndex) == 1)
            {
                LockState.gameObject.SetActive(false);
                lockEffectsImage.SetActive(false);
                EventSystem.current.SetSelectedGameObject(PlayState.gameObject);
            }
            else
            {
                LockState.gameObject.SetActive(true);
                LockState.sprite = state_locked;
                lockEffectsImage.SetActive(true);
            }
            
            
        }



    }

    /// <summary>
    /// 按键判断
    /// </summary>
    void Update()
    {
        //支付成功借口
        if (Debug.isDebugBuild)
        {
            // In debug builds, B and N call PaySuccess as a single or a full purchase without
            // going through the native payment.
            if (Input.GetKeyDown(KeyCode.B))
            {
                payMirrorType = 0;
                PaySuccess("解锁当前");
            }
            if (Input.GetKeyDown(KeyCode.N))
            {
                payMirrorType = 1;
                PaySuccess("解锁全部");
            }
        }
        //对Esc键的退出来检测
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            //如果菜单界面是开启的情况，对Esc不作反应
            if (panel_Main.activeSelf)
            {
                //如果存在摄像头PopUps，点击esc优先关掉PopUps界面
                if(PlayerPrefs.GetString("IsLetvCameraFound")=="false"&&cameraCheckImage.activeSelf)
                {
                    // On the menu, Escape first closes the no-camera notice and puts selection
                    // back on the webcam button.
                    cameraCheckImage.SetActive(false);
                    EventSystem.current.SetSelectedGameObject(WebCamBtn);
                    return;
                }


                // isQuit keeps a second Escape from starting another scene load.
                if (!isQuit)
                {
                    isQuit = true;
                    PlayerPrefs.SetInt("backFromMirror", 1);
                    PlayerPrefs.SetInt("IsGameOuted", 2);//让初始化场景知道是从镜子场景退出的
                    LoadingPage.SetActive(true);
                    // Hides one child of the loading page while the scene load runs.
                    LoadingPage.transform.GetChild(1).gameObject.SetActive(false);
                    GA.FinishLevel("hahamirror");
                    StartCoroutine("LoadingProcess");
                }
            }
            else
            {
                // Outside the menu, Escape closes the unlock page if it is open; otherwise it
                // reopens the menu with selection on the current mode's button, which it
                // identifies by whether the webcam arrows are showing.
                btnAudio.Play();
                //如果付费解锁界面开启着，则关闭，否则回到主菜单
                if(UnlockPage.activeSelf)
                {
                    UnlockPage.SetActive(false);
                    EventSystem.current.SetSelectedGameObject(UnlockBtn);
                }
                else
                {
                    panel_Main.SetActive(true);
                    if (webCamArrow_0.activeSelf)
                    {
                        EventSystem.current.SetSelectedGameObject(WebCamBtn);
                    }
                    else
                    {
                        EventSystem.current.SetSelectedGameObject(EnjoyBtn);
                    }
                }


                
                
                
            }
            

        }

        // The automatic change only hides the old mirror and shows the next, wrapping from the
        // last back to 0; it does not touch animations or the lock display the way arrow switching
        // does.
        if (AutoChangeStyle && Time.time - startTime > autoChangeTime)
        {
            Debug.Log("next");
            kaleidoscopes[curIndex].SetActive(false);
            curIndex++;
            if (curIndex == kaleidoscopes.Length)
            {
                curIndex = 0;
            }
            kaleidoscopes[curIndex].SetActive(true);
            startTime = Time.time;
        }
        //菜单未启用的情况下，键盘输入有效
        if (!panel_Main.activeSelf)
        {
            #region 按键方式
            //切换下一个
            if (Input.GetKeyUp(KeyCode.RightArrow))
        {
            // The sound plays even when the open unlock page blocks the switch.
            next.Play();

                    if (!UnlockPage.activeSelf)
                    {
                        PlayState.sprite = state_stop;

                        //停止当前的万花筒动画
                        kaleidoscopes[curIndex].GetComponent<Renderer>().material = mat_mirror;
                        // The mirror being left goes back to the mirror material with its offset
                        // and scroll flags reset before it is hidden.
                        kaleidoscopes[curIndex].GetComponent<UVMove_Mirror>().InitUVAnimState();

                        //切换到下一个万花筒
                        startTime = Time.time;

                        Debug.Log("next");
                        kaleidoscopes[curIndex].SetActive(false);
                        // curIndex wraps from the last mirror back to 0, and the newly shown
                        // mirror's play flag is cleared so the first Space starts it.
                        curIndex++;
                        if (curIndex == kaleidoscopes.Length)
                        {
                            curIndex = 0;
                        }
                        //播放动画
                        animState[curIndex] = false;
                        kaleidoscopes[curIndex].SetActive(true);
                        // Refreshes the lock display for the new index, which also runs the daily
                        // unlock check.
                        LockStateManager();
                    }
                   

            }
        //切换到上一个
        if (Input.GetKeyUp(KeyCode.LeftArrow)) {
                pre.Play();

                if (!UnlockPage.activeSelf)
                {

                    PlayState.sprite = state_stop;
                //停止当前的万花筒动画
                kaleidoscopes[curIndex].GetComponent<Renderer>().material = mat_mirror;
                kaleidoscopes[curIndex].GetComponent<UVMove_Mirror>().InitUVAnimState();

                //切换到上一个万花筒
                startTime = Time.time;

                Debug.Log("pre");
                kaleidoscopes[curIndex].SetActive(false);
                // Stepping back from 0 wraps to the last mirror.
                curIndex--;
                if (curIndex < 0)
                {
                    curIndex = kaleidoscopes.Length - 1;
                }
                //播放动画
                animState[curIndex] = false;
                kaleidoscopes[curIndex].SetActive(true);
                LockStateManager();
            }
        }
            //播放
            if (Input.GetKeyDown(KeyCode.Space)|| Input.GetKeyDown(KeyCode.Joystick1Button0))
            {
                if(!panel_Main.activeSelf)
                {
                    btnAudio.Play();
                    // Space acts only while the play button is selected, which is why entering
                    // webcam mode and unlocking move selection there.
                    if (EventSystem.current.currentSelectedGameObject == PlayState.gameObject)
                    {
                        animState[curIndex] = !animState[curIndex];
                        UpdateCurAnim(animState[curIndex]);
                    }
                    
                }
            }
            #endregion
        }
    }

    //播放暂停功能
    private void UpdateCurAnim(bool play)
    {
        // Indexes 0 to 7 get the plain material and one scroll direction (left, right, vertical,
        // or left plus down), and 8 to 11 get the rotating material; any index outside 0 to 11
        // changes only the sprite.
        if (play) {
            PlayState.sprite = state_play;
            switch (curIndex)
            {
                case 0:
                    kaleidoscopes[curIndex].GetComponent<Renderer>().material = mat_Nor;
                    kaleidoscopes[curIndex].GetComponent<UVMove_Mirror>().Horizontal = true;
                    kaleidoscopes[curIndex].GetComponent<UVMove_Mirror>().left = true;
                    break;
                case 1:
                    kaleidoscopes[curIndex].GetComponent<Renderer>().material = mat_Nor;
                    kaleidoscopes[curIndex].GetComponent<UVMove_Mirror>().Vertical = true;
                    break;
                case 2:
                    kaleidoscopes[curIndex].GetComponent<Renderer>().material = mat_Nor;
                    kaleidoscopes[curIndex].GetComponent<UVMove_Mirror>().Horizontal = true;
                    kaleidoscopes[curIndex].GetComponent<UVMove_Mirror>().right = true;
                    break;
                case 3:
                    kaleidoscopes[curIndex].GetComponent<Renderer>().material = mat_Nor;
                    kaleidoscopes[curIndex].GetComponent<UVMove_Mirror>().Horizontal = true;
                    kaleidoscopes[curIndex].GetComponent<UVMove_Mirror>().left = true;
                    break;
                case 4:
                    kaleidoscopes[curIndex].GetComponent<Renderer>().material = mat_Nor;
                    kaleidoscopes[curIndex].GetComponent<UVMove_Mirror>().Horizontal = true;
                    kaleidoscopes[curIndex].GetComponent<UVMove_Mirror>().right = true;
                    break;
                case 5:
                    kaleidoscopes[curIndex].GetComponent<Renderer>().material = mat_Nor;
                    kaleidoscopes[curIndex].GetComponent<UVMove_Mirror>().Horizontal = true;
                    kaleidoscopes[curIndex].GetComponent<UVMove_Mirror>().left = true;
                    break;
                case 6:
                    kaleidoscopes[curIndex].GetComponent<Renderer>().material = mat_Nor;
                    kaleidoscopes[curIndex].GetComponent<UVMove_Mirror>().Horizontal = true;
                    kaleidoscopes[curIndex].GetComponent<UVMove_Mirror>().right = true;
                    break;
                case 7:
                    kaleidoscopes[curIndex].GetComponent<Renderer>().material = mat_Nor;
                    kaleidoscopes[curIndex].GetComponent<UVMove_Mirror>().Horizontal = true;
                    kaleidoscopes[curIndex].GetComponent<UVMove_Mirror>().leftdown = true;
                    break;
                case 8:
                    kaleidoscopes[curIndex].GetComponent<Renderer>().material = mat_Rot;
                    kaleidoscopes[curIndex].GetComponent<UVMove_Mirror>().rotateUv = true;
                    break;
                case 9:
                    kaleidoscopes[curIndex].GetComponent<Renderer>().material = mat_Rot;
                    kaleidoscopes[curIndex].GetComponent<UVMove_Mirror>().rotateUv = true;
                    break;
                case 10:
                    kaleidoscopes[curIndex].GetComponent<Renderer>().material = mat_Rot;
                    kaleidoscopes[curIndex].GetComponent<UVMove_Mirror>().rotateUv = true;
                    break;
                case 11:
                    kaleidoscopes[curIndex].GetComponent<Renderer>().material = mat_Rot;
                    kaleidoscopes[curIndex].GetComponent<UVMove_Mirror>().rotateUv = true;
                    break;

            }
        }
        else {
            PlayState.sprite = state_stop;
            kaleidoscopes[curIndex].GetComponent<Renderer>().material = mat_mirror;
            kaleidoscopes[curIndex].GetComponent<UVMove_Mirror>().InitUVAnimState();
        }

    }
    /// <summary>
    /// 设置UV动画的状态
    /// </summary>
    /// <param name="index"></param>
    /// <param name="state"></param>
    private void SetUVAnimState(int index, int state)
    {

        // All three mode flags are cleared first so each state sets only its own; left, right and
        // leftdown are cleared only in state 0, through InitUVAnimState, and Horizontal scrolls
        // only together with one of them.
        kaleidoscopes[index].GetComponent<UVMove_Mirror>().Horizontal = false;
        kaleidoscopes[index].GetComponent<UVMove_Mirror>().Vertical = false;
        kaleidoscopes[index].GetComponent<UVMove_Mirror>().rotateUv = false;

        // In enjoy mode the material from enjoyMats stays in place; otherwise each state picks the
        // shared material for its animation.
        switch (state)
        {
            case 0:
                if(!isEnjoyMode)
                {
                    kaleidoscopes[index].GetComponent<Renderer>().material = mat_mirror;
                }

                kaleidoscopes[index].GetComponent<UVMove_Mirror>().InitUVAnimState();
                break;
            case 1:
                if (!isEnjoyMode)
                {
                    kaleidoscopes[index].GetComponent<Renderer>().material = mat_Nor;
                }
                
                kaleidoscopes[index].GetComponent<UVMove_Mirror>().Horizontal = true;
                break;
            case 2:
                if (!isEnjoyMode)
                {
                    kaleidoscopes[index].GetComponent<Renderer>().material = mat_Rot;
                }
                
                kaleidoscopes[index].GetComponent<UVMove_Mirror>().rotateUv = true;
                break;
            // Any other state leaves the mirror with every mode flag off.
            default:
                break;

        }

    }


    public void UnlockBtnFunc()
    {
        UnlockPage.SetActive(true);
        // Opening the page moves selection to the single-mirror pay button.
        EventSystem.current.SetSelectedGameObject(Btn_Pay_0);
    }
    /// <summary>
    /// 下面两个解锁按键的反馈
    /// </summary>
    public void PayToUnlockOneMirror()
    {
        payMirrorType = 0;
        Debug.Log("call native pay func~,单个魔镜样式 the price is : " + PlayerPrefs.GetString("price_yolkpark"));
        // The product title carries curIndex, tying the purchase to the mirror on screen when the
        // button was pressed.
        AndroidPluginManager.SetProductUnity("zenrotix_006", "解锁单个魔镜样式_" + curIndex, PlayerPrefs.GetString("price_zenrotix_0"));
        AndroidPluginManager.PayFuncUnity();
        Analytics.Event("producttrytobuy", "单个魔镜样式_" + curIndex);
    }
    public void PayToUnlockTotalMirror()
    {
        payMirrorType = 1;
        Debug.Log("call native pay func~,全部魔镜样式 the price is : " + PlayerPrefs.GetString("price_yolkpark"));
        AndroidPluginManager.SetProductUnity("zenrotix_007", "解锁全部魔镜样式", PlayerPrefs.GetString("price_zenrotix_1"));
        AndroidPluginManager.PayFuncUnity();
        Analytics.Event("producttrytobuy", "全部魔镜样式");

    }
    //支付成功应该添加的逻辑
    public void PaySuccess(string name)
    {
        Debug.Log("产品: " + name + " 购买成功~");
        UnlockPage.SetActive(false);
        // The lock display is hidden directly here, without calling LockStateManager.
        LockState.gameObject.SetActive(false);
        lockEffectsImage.SetActive(false);

        EventSystem.current.SetSelectedGameObject(PlayState.gameObject);
        if (payMirrorType == 0)
        {
            
            //当前处于下一个样式的状态，则判断该一次解锁情况
                LockIndex = PlayerPrefs.GetInt("unLockIndex");
            // LockIndex is reloaded from PlayerPrefs first; buying the next index in line advances
            // it like a daily unlock and skips indexes already bought: with LockIndex 2, curIndex
            // 3 and LockState_4 set, it ends at 4.
            if (curIndex == LockIndex + 1)
            {
                LockIndex++;
                for (int i = LockIndex+1; i < 12; i++)
                {
                    if (PlayerPrefs.GetInt("LockState_" + i) == 1)
                    {
                        LockIndex++;
                        Debug.Log("LockIndex Continue Add : " + LockIndex);
                    }
                    else
                    {
                        Debug.Log("break index : " + i);
                        break;
                    }
                }
                Debug.Log("Update LockIndex in Purchase: " + LockIndex);
                PlayerPrefs.SetInt("unLockIndex", LockIndex);
                GA.Pay(System.Int32.Parse(PlayerPrefs.GetString("price_zenrotix_0")), GA.PaySource.LeShi, "单个魔镜样式_" + curIndex, 1,System.Int32.Parse(PlayerPrefs.GetString("price_zenrotix_0"))*10);
            }
            else
            {
                // Any other index is marked as bought on its own and leaves LockIndex unchanged;
                // LockStateManager reads this flag for indexes past LockIndex + 1.
                PlayerPrefs.SetInt("LockState_" + curIndex, 1);
                GA.Pay(System.Int32.Parse(PlayerPrefs.GetString("price_zenrotix_1")), GA.PaySource.LeShi, "全部魔镜样式", 1, System.Int32.Parse(PlayerPrefs.GetString("price_zenrotix_1")) * 10);
            }

        }
        else
        {
            // A full purchase sets LockIndex to 12, past the last index, which LockStateManager
            // treats as everything open.
            LockIndex = 12;
            PlayerPrefs.SetInt("unLockIndex", 12);
        }
    }

/// <summary>
/// Loads build scene 0 in the background with activation held back, so the switch happens no sooner
/// than one second later, behind the loading page.
/// </summary>
IEnumerator LoadingProcess()
    {
        op = SceneManager.LoadSceneAsync(0);
        op.allowSceneActivation = false;
        yield return new WaitForSeconds(1.0f);
        print("loading!!!!!!!!!!!!");
        op.allowSceneActivation = true;
    }
}
