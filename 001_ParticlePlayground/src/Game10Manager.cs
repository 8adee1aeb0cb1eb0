/*
 * Runs one lesson's animated scan-and-play game: loads the lesson's assets, steers the lesson
 * model's Animator by watching its current state each frame, and puts camera-captured textures
 * onto lesson materials. Start copies same-named public fields from a sibling GameObjectManager by
 * reflection, then loads from Resources when test is set or from two downloaded bundles otherwise;
 * Update only moves the loading slider until a loader sets loadingFinished. GameAnimatorControll
 * acts once per newly entered state, and each finished "out" state advances the mode flags that
 * GetTexture reads to choose the target material. InputDetect handles key releases, sharing
 * buttonUpTime as a debounce timer.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Reflection;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using LitJson;

/// <summary>
/// Start looks up an AudioSource on this same GameObject for voice clips, a component beside it
/// whose type is named GameObjectManager, and a scene object named EventSystem, so all three must
/// exist.
/// </summary>
public class Game10Manager : MonoBehaviour
{
    //设置Android返回键键名
    KeyCode DPAD_CENTER = (KeyCode)10;         //OK键
    KeyCode SharpDPAD_CENTER = KeyCode.A;      //手机端测试键

    //游戏管理GameObjectManager脚本
    Component gameObjectManagerComp;
    /// <summary>
    /// Third component on the object named GameCloudHandle; used only as a SendMessage target, and
    /// stays null when that object is absent, which is why every send checks it first.
    /// </summary>
    Component gameCloudHandle;

    //canvas
    public GameObject canvas;

    //UI与特效GameObjct
    public GameObject startBtn, particleSys, scanBtn, scanCamera, againBtn, againPage_BackBtn/*againPage 返回键*/, quitBtn, cancelBtn, scanPlane, quitPage, againPage, selectImg, loadingImg, game10bg, game10xingxing, startImg, game1Logo, targetPlane;
    public AudioSource bgmAudioSource, gameStartAudioSource, scanOutAudioSource;
    public Sprite[] selectImgSprite;
    /// <summary>
    /// modeMat1 to modeMat4 receive captures in modes 2 to 5 respectively; the bundle path loads
    /// only modeMat1 and wallMat1, so the others keep whatever the inspector or the manager copy
    /// gave them.
    /// </summary>
    public Material modeMat1, modeMat2, modeMat3, modeMat4, wallMat1, wallMat2, wallMat3, wallMat4, targetColorMat;
    /// <summary>
    /// Recreated with six slots in InitialGameObject; only slot 0 is ever pushed to targetPlane in
    /// this class.
    /// </summary>
    public Texture[] templetTexture;
    /// <summary>
    /// Parallel to aniMotions: entering the Animator state named aniMotions[i] plays aniSounds[i].
    /// Loaders put clip TalkN_&lt;lesson&gt; into slot N-1, so Talk2_10 lands in slot 1 and plays
    /// for "saochu1" in lesson 10.
    /// </summary>
    public AudioClip[] aniSounds;
    public string[] aniMotions;
    public GameObject camerLostImg;
    public GameObject scanTechmode;
    public GameObject guideImg;
    public AudioSource pastEffectAS, NextBtnAudio, SelectBtnAudio;   //页面跳转音效
    /// <summary>
    /// Copied from the manager only when its value is non-empty. An empty ResDownLoadPath makes
    /// LoadingModelFromAssetBundle return at once, leaving loadingFinished false and the loading
    /// image up until LoadingTimeOut ends the game.
    /// </summary>
    public string ResDownLoadPath, ddGuideModelPath;                //AssetBundle包下载路径
    /// <summary>
    /// Gate for Update: until a loader sets it, no input, animator or selection handling runs. In
    /// the bundle path it is set before the model exists, hence the null check on model in
    /// GameAnimatorControll.
    /// </summary>
    public bool loadingFinished;          //资源加载完成
    public GameObject scanModeBtn, scanTipsImg;
    public Sprite[] scanModeImgSprite;

    //PlayerPrefs Key 
    string openedLessonNumStr = "OpenedLessonNum", openedLevelNumStr = "OpenedLevelNum", isGameOutedStr = "IsGameOuted", isVideoToGameStr = "IsVideoToGame", isGameOutNeedToVideoStr = "IsGameOutNeedToVideo", videoPartBUrlStr = "VideoPartBUrl", scanModeStr = "ScanMode", LeTVCameraCheckStr = "IsLetvCameraFound";
    GameObject[] gameObjArray;
    public GameObject model, ddGuideModel;
    /// <summary>
    /// Set when the guide model is instantiated; triggered with "out" on scanning and with the
    /// lesson number as the trigger name at "dengdaisaomiao1".
    /// </summary>
    Animator ddGuideAnimator;

    //环境变量
    Vector3 game10TempPos;
    /// <summary>
    /// fullPathHash of the state seen last frame; GameAnimatorControll runs its one-shot reactions
    /// only when the current hash differs from this.
    /// </summary>
    int tempAniStateInt;
    /// <summary>
    /// Becomes 2 when an OK release comes less than 1.5 s after the previous handled press, and is
    /// applied as Animator.speed on entering "xiaban" or "shangban"; the fifth "xiaban" entry
    /// resets it to 1, and a pause over 1.5 s resets the Animator speed itself.
    /// </summary>
    int acSpeed = 1; //控制游戏进度加速播放
    AudioClip tempAudioClip;
    /// <summary>
    /// Async scene load created only by Loading; while set, LoadingSliderChange drives the slider
    /// from its progress and lets the scene activate once the slider is full.
    /// </summary>
    AsyncOperation op;
    /// <summary>
    /// Original textures of modeMat1 to modeMat4, saved the first time GetTexture overwrites each
    /// one; OnDisable restores them, and UnloadResources treats a saved original as the sign that
    /// the current texture is a capture it may destroy.
    /// </summary>
    Texture Mat1Texture, Mat2Texture, Mat3Texture, Mat4Texture;
    /// <summary>
    /// Scratch references for loads, set back to null after each asset is handed on.
    /// </summary>
    UnityEngine.Object resources, modelPreb;
    /// <summary>
    /// Latest captured texture passed to GetTexture; destroyed in UnloadResources.
    /// </summary>
    Texture2D tex;

    //内部播放变量
    AudioSource aniAudioPlayer;
    /// <summary>
    /// Which capture step the game is in. Start sets mode1 unless coming from video; each finished
    /// "out" state moves one step along mode1, mode2, mode3, mode4, mode5, and in the video path
    /// mode2 is also set true after every such step.
    /// </summary>
    bool mode1, mode2, mode3, mode4, mode5;
    /// <summary>
    /// gamePlayTimes grows on each replay and on exit and is sent to the cloud handle;
    /// openedLessonNum picks every asset name and path.
    /// </summary>
    int order, gamePlayTimes, openedLessonNum, openedLevelNum;
    bool isVideoToGame;
    /// <summary>
    /// Set when the start button fires; OutGameAndUpdateGamePlayTime subtracts it from the exit
    /// time to get durTimes.
    /// </summary>
    DateTime startPlayTime;
    TimeSpan durTimes;
    /// <summary>
    /// Seconds since the last handled OK press: InputDetect adds Time.deltaTime at the end of each
    /// frame it does not leave early, and handlers reset it to 0. Thresholds are 0.1 s for
    /// fast-forward, 1 s for clicks and manual shots, and 1.5 s for the double-speed window.
    /// </summary>
    float buttonUpTime;
    bool isFirstPlay, isGame2FristPlay;
    WebCamTexture cameraTexture;
    /// <summary>
    /// tempSelectGoForAudio is the selection last heard by BtnAudioPlay, tempSelectGoForQuit the
    /// selection to restore when the quit page closes, and the third the previous frame's selection
    /// that Update restores when nothing is selected.
    /// </summary>
    GameObject tempSelectGoForAudio, tempSelectGoForQuit, tempSelectGoForSharpTV;
    AnimatorStateInfo gameAniState;
    EventSystem es;

    #region//Game10
    /// <summary>
    /// rightCount counts entries into the "xiaban" state within a round of five; playtimes counts
    /// finished rounds and chooses the next model trigger.
    /// </summary>
    int rightCount, playtimes;
    /// <summary>
    /// Hidden when the model enters "jiqiluobo".
    /// </summary>
    public GameObject prefabModel;
    public Animator[] putaoList;
    #endregion

    /// <summary>
    /// When true, assets come from Resources via LoadingGameResource; otherwise from the two
    /// downloaded bundles.
    /// </summary>
    public bool test;
    /// <summary>
    /// Download handles whose progress values feed the loading slider; each stays non-null once its
    /// load has started.
    /// </summary>
    WWW resBundle, ddGMbundle;

    //AB包加载进度
    float ResLoadingProgress;
    /// <summary>
    /// Optional: LoadingSliderChange does nothing when it is unassigned, and BackButtonEnter hides
    /// it during the exit.
    /// </summary>
    public Slider loadingSlider;

    /// <summary>
    /// Order matters: the PlayerPrefs reads decide isVideoToGame before loading, and the field copy
    /// must precede the loader because it supplies paths and references. InitialGameObject runs
    /// after the loader has only reached its first yield, so the arrays it recreates are the ones
    /// the loader fills later.
    /// </summary>
    void Start()
    {
        // Keeps the device screen on for the whole game.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        openedLessonNum = PlayerPrefs.GetInt(openedLessonNumStr);
        openedLevelNum = PlayerPrefs.GetInt(openedLevelNumStr);
        // Coming from video skips the start screen: the loaders open the camera directly, and
        // mode1 stays false so the first "out" sets mode2 through the isVideoToGame branch.
        if (PlayerPrefs.GetString(isVideoToGameStr) == "true")
        {
            isVideoToGame = true;
        }
        else
        {
            mode1 = true;
        }
        // Requires a scene object named EventSystem; its selected object drives remote-control
        // navigation throughout.
        es = GameObject.Find("EventSystem").GetComponent<EventSystem>();
        if (test)
        {
            GetGameObjectFromManager();
            // Test path: the first yield comes right after the guide model is created, so the rest
            // of the load runs after InitialGameObject below.
            StartCoroutine(LoadingGameResource());
        }
        else
        {
            GetGameObjectFromManager();
            // Bundle path: downloads the guide bundle, which then starts the lesson bundle load.
            StartCoroutine(LoadingDDModelFromAssetBundle());
        }
        // Replaces templetTexture, selectImgSprite and aniSounds with empty arrays and, for lesson
        // 10, aniMotions with fourteen state names; this works only because neither loader writes
        // those arrays before its first yield.
        InitialGameObject();
        aniAudioPlayer = gameObject.GetComponent<AudioSource>();
        if (GameObject.Find("GameCloudHandle") != null)
        {
            // Takes the component at index 2 of that object; the lookup runs only when the object
            // exists.
            gameCloudHandle = GameObject.Find("GameCloudHandle").GetComponents<Component>()[2];
        }
        // Starts the background music 5 s later whether or not its clip has loaded;
        // GameAnimatorControll and the loaders start it again if it is not playing.
        StartCoroutine(BGMAudioSourcePlay());
        isFirstPlay = true;
        scanTechmode.SetActive(false);
        // Started by name so the loaders can cancel it with StopCoroutine("LoadingTimeOut").
        StartCoroutine("LoadingTimeOut");
    }

    /// <summary>
    /// The slider runs every frame; everything else waits for loadingFinished.
    /// </summary>
    void Update()
    {
        LoadingSliderChange();
        if (!loadingFinished)
        {
            return;
        }
        GameAnimatorControll();
        InputDetect();
        // While a dialog page is open, moving the selection plays the navigation sound.
        if (quitPage.activeSelf || againPage.activeSelf)
        {
            BtnAudioPlay();
        }
        // If the selection was cleared, the previous frame's selection is put back so remote
        // navigation keeps a starting point.
        if (es.currentSelectedGameObject == null)
        {
            es.SetSelectedGameObject(tempSelectGoForSharpTV);
        }
        tempSelectGoForSharpTV = es.currentSelectedGameObject;
    }

    //AB加载进度条
    void LoadingSliderChange()
    {
        // Moves the slider toward load progress rather than jumping to it.
        if (loadingSlider == null)
        {
            return;
        }
        // Scene-load phase: below 0.9 the slider climbs by deltaTime per frame only while not
        // ahead of op.progress; past 0.9 it runs to 1 regardless, and activation is allowed only
        // when it is full. At 60 fps a slider at 0.5 with progress 0.6 reaches 0.6 in about six
        // frames, then waits.
        if (op != null)
        {
            if (!op.isDone)
            {
                if (loadingSlider.value <= 0.9f)
                {
                    if (loadingSlider.value <= op.progress)
                    {
                        loadingSlider.value = loadingSlider.value + Time.deltaTime;
                    }
                }
                else
                {
                    if (loadingSlider.value < 1)
                    {
                        loadingSlider.value = loadingSlider.value + Time.deltaTime;
                    }
                    else
                    {
                        op.allowSceneActivation = true;
                    }
                }
            }
        }
        else
        {
            // Bundle phase: the target is the sum of both download progresses plus 1, topping out
            // at 3 once both finish, and the slider also stops at maxValue. It climbs 3 times
            // deltaTime per frame; with the guide bundle done and the lesson bundle at 0.5 the
            // target is 2.5. resBundle is only created after the guide bundle finishes, so this
            // branch starts then.
            if (!test && resBundle != null && ddGMbundle != null)
            {
                if (loadingSlider.value <= (resBundle.progress + ddGMbundle.progress + 1) && loadingSlider.value < loadingSlider.maxValue)
                {
                    loadingSlider.value = loadingSlider.value + Time.deltaTime * 3;
                }
            }
        }
    }

    //-------------------------------------------------------------------------------------------------------------//
    /// <summary>
    /// 开启摄像头
    /// </summary>
    public void OpenCamera()    //开启相机相关
    {
        // Must run after a loader has created scanModeBtn and its sprites. Sprite 1 stands for
        // Manual and sprite 0 for Auto; the button's Animator runs only in Auto mode.
        guideImg.SetActive(false);

        // Defaults the scan mode to Auto when no mode has been stored.
        if (PlayerPrefs.GetString(scanModeStr) == string.Empty)
        {
            PlayerPrefs.SetString(scanModeStr, "Auto");
        }
        scanModeBtn.SetActive(true);
        scanModeBtn.GetComponent<Animator>().enabled = false;
        scanModeBtn.GetComponentsInChildren<Text>()[0].enabled = true;
        if (PlayerPrefs.GetString(scanModeStr) == "Manual")
        {
            scanModeBtn.GetComponent<Image>().sprite = scanModeImgSprite[1];

        }
        else if (PlayerPrefs.GetString(scanModeStr) == "Auto")
        {
            scanModeBtn.GetComponent<Image>().sprite = scanModeImgSprite[0];
            scanModeBtn.GetComponent<Animator>().enabled = true;

        }

        // Showing the camera hides the scan button, and from then on InputDetect routes OK presses
        // to camera handling because it checks scanCamera.activeSelf.
        scanCamera.SetActive(true);
        scanBtn.SetActive(false);
    }

    /// <summary>
    /// Reached from the start button or from WaitForStartGame after 6 s in "dengdaikaishi";
    /// stopping that coroutine by name first keeps a manual press from being followed by a second,
    /// automatic one. Play time is measured from here.
    /// </summary>
    public void StartButtonEnter()
    {
        StopCoroutine("WaitForStartGame");
        model.GetComponent<Animator>().SetTrigger("startButtonEnter");
        game1Logo.SetActive(false);
        startImg.SetActive(false);
        startPlayTime = System.DateTime.Now;
        if (gameCloudHandle != null)
        {
            gameCloudHandle.gameObject.SendMessage("GetGamePlayTimes");
        }
    }

    /// <summary>
    /// Resetting the timer makes InputDetect ignore OK releases for the next second, so the press
    /// that opened the camera cannot also take a manual shot.
    /// </summary>
    public void ScanButtonEnter()
    {
        buttonUpTime = 0;
        // Without a webcam, or when the camera-found preference is not "true", the camera-lost
        // image is shown and selected; its click leaves the game.
        if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(LeTVCameraCheckStr) != "true")
        {
            SetActiveAndSelected(camerLostImg, true, true);
            return;
        }
        guideImg.SetActive(false);
        // The "out" trigger plays the exit clip; once it passes 110% GameAnimatorControll hides
        // the model and advances the mode.
        model.GetComponent<Animator>().SetTrigger("out");
        ddGuideAnimator.SetTrigger("out");
        aniAudioPlayer.Stop();
        OpenCamera();
    }

    /// <summary>
    /// Closes both dialog pages and returns focus to the screen underneath: the start button on the
    /// start screen, the scan button when shown (this wins if both are visible), otherwise the
    /// selection saved when the quit page opened.
    /// </summary>
    public void CancelBtnEnter()
    {
        buttonUpTime = 0;
        if (startImg.activeSelf)
        {
            es.SetSelectedGameObject(startBtn);
        }
        if (scanBtn.activeSelf)
        {
            es.SetSelectedGameObject(scanBtn);
        }
        if (!scanBtn.activeSelf && !startImg.activeSelf)
        {
            es.SetSelectedGameObject(tempSelectGoForQuit);
        }
        quitPage.SetActive(false);
        againPage.SetActive(false);
    }
    /// <summary>
    /// Restarts the play loop: counters cleared, mode set back to mode1 with mode4 cleared, the
    /// star display reset with "kong" and hidden after 0.5 s, the background moved back to its
    /// spawn point, and the model sent the "again" trigger.
    /// </summary>
    public void AgainButtonEnter()
    {
        rightCount = 0; playtimes = 0;
        againPage.SetActive(false);
        mode4 = false;
        mode1 = true;
        game10xingxing.GetComponent<Animator>().SetTrigger("kong");
        StartCoroutine(WaitForGoActiveOrInactive(game10xingxing, false, 0.5f));
        game10bg.transform.position = game10TempPos;
        gamePlayTimes = gamePlayTimes + 1;
        model.GetComponent<Animator>().SetTrigger("again");
    }

    /// <summary>
    /// Stopping all coroutines first cancels pending timers such as auto-start, delayed buttons and
    /// LoadingTimeOut, so none fires during the exit; it also ends the caller when reached from
    /// WaitForLoadingOutGame.
    /// </summary>
    public void BackButtonEnter()
    {
        StopAllCoroutines();
        PlayerPrefs.SetInt(isGameOutedStr, 1);
        StartCoroutine(UnloadResources());
        if (scanCamera.activeSelf)
        {
            // The camera's WebCamTexture is taken from the scan plane material and stopped before
            // the plane is hidden, releasing the device.
            WebCamTexture wt = scanPlane.GetComponent<MeshRenderer>().material.mainTexture as WebCamTexture;
            wt.Stop();
            scanPlane.SetActive(false);
        }
        quitPage.SetActive(false);
        // Shows the loading image without its slider while unloading and reporting run.
        loadingImg.SetActive(true);
        loadingSlider.gameObject.SetActive(false);
        StartCoroutine(OutGameAndUpdateGamePlayTime());
    }
    IEnumerator OutGameAndUpdateGamePlayTime()
    {
        // Waits for the unload to finish before reporting.
        yield return StartCoroutine(UnloadResources());
        durTimes = System.DateTime.Now - startPlayTime;
        gamePlayTimes = gamePlayTimes + 1;
        // Sent as one object[] argument holding lesson number, TimeSpan duration and play count,
        // so the receiving method must accept that array as its single argument.
        object[] msgValue = new object[] { openedLessonNum, durTimes, gamePlayTimes };
        if (gameCloudHandle != null)
        {
            gameCloudHandle.gameObject.SendMessage("OutGameAndUpdateGamePlayTime", msgValue);
        }
    }

    // 设置扫描方式
    void scanModeBtnEnter()
    {
        // Toggles between the two modes: Manual becomes Auto and anything else becomes Manual,
        // with the scan plane told via SetScanMode and the sprite swapped to match. The first
        // press also stops the button's Auto-mode animation; the arrow keys reach this method
        // through the button's onClick.
        if (scanModeBtn.GetComponent<Animator>().enabled)
        {
            scanModeBtn.GetComponent<Animator>().enabled = false;
        }
        if (PlayerPrefs.GetString(scanModeStr) == "Manual")
        {
            PlayerPrefs.SetString(scanModeStr, "Auto");
            scanPlane.SendMessage("SetScanMode", "Auto");
            scanModeBtn.GetComponent<Image>().sprite = scanModeImgSprite[0];
        }
        else
        {
            PlayerPrefs.SetString(scanModeStr, "Manual");
            scanPlane.SendMessage("SetScanMode", "Manual");
            scanModeBtn.GetComponent<Image>().sprite = scanModeImgSprite[1];
        }
    }
    //---------------------------------------------------------------------------------------------------//
    void GameAnimatorControll()
    {
        // Music ducking: held at 0.1 while a voice clip plays, then raised 0.001 per frame until
        // it passes 0.25, which from 0.1 takes about 150 frames, roughly 2.5 s at 60 fps.
        if (aniAudioPlayer.isPlaying)
        {
            bgmAudioSource.volume = 0.1f;
        }
        else
        {
            if (bgmAudioSource.volume <= 0.25f)
            {
                bgmAudioSource.volume = bgmAudioSource.volume + 0.001f;
            }
        }
        // In the bundle path loadingFinished is set before the model is instantiated, so the
        // frames in between end here.
        if (model == null)
        {
            return;
        }
        gameAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        // Runs every frame in this state, not once: the background moves 0.01 units left per
        // frame, so the distance covered depends on frame rate.
        if (gameAniState.IsName("xiaban"))
        {
            game10bg.transform.position = new Vector3(game10bg.transform.position.x - 0.01f, game10bg.transform.position.y, game10bg.transform.position.z);
        }
        // Acts after the "out" clip passes 110% of its length: hides the guide and model
        // (CapTarget shows the model again after a capture) and moves one mode step, pushing
        // template slot 0 to targetPlane and telling the scan plane "0".
        if (gameAniState.IsName("out") && gameAniState.normalizedTime > 1.1f)
        {
            if (ddGuideModel.activeSelf)
            {
                ddGuideModel.SetActive(false);
            }
            model.SetActive(false);
            if (mode1)
            {
                mode1 = false;
                mode2 = true;
                if (templetTexture[0] != null)
                {
                    targetPlane.GetComponent<MeshRenderer>().material.mainTexture = templetTexture[0];
                    scanPlane.SendMessage("TempletTextureChanged", "0");
                }
            }
            else if (mode2)
            {
                mode2 = false;
                mode3 = true;
                if (templetTexture[0] != null)
                {
                    targetPlane.GetComponent<MeshRenderer>().material.mainTexture = templetTexture[0];
                    scanPlane.SendMessage("TempletTextureChanged", "0");
                }
            }
            else if (mode3)
            {
                mode3 = false;
                mode4 = true;
                if (templetTexture[0] != null)
                {
                    targetPlane.GetComponent<MeshRenderer>().material.mainTexture = templetTexture[0];
                    scanPlane.SendMessage("TempletTextureChanged", "0");
                }
            }
            else if (mode4)
            {
                mode4 = false;
                mode5 = true;
                if (templetTexture[0] != null)
                {
                    targetPlane.GetComponent<MeshRenderer>().material.mainTexture = templetTexture[0];
                    scanPlane.SendMessage("TempletTextureChanged", "0");
                }
            }
            if (isVideoToGame)
            {
                mode2 = true;
                if (templetTexture[0] != null)
                {
                    targetPlane.GetComponent<MeshRenderer>().material.mainTexture = templetTexture[0];
                    scanPlane.SendMessage("TempletTextureChanged", "0");
                }
            }
        }
        // Fast-forward: in these states a joystick button 0 release always counts, while the OK
        // keys count only 0.1 s after the last handled press. A press within 1.5 s of the previous
        // one doubles acSpeed; presses 0.8 s apart give speed 2 at the next "xiaban" or
        // "shangban".
        if (gameAniState.IsName("saochu1") || gameAniState.IsName("pailiangxia") || gameAniState.IsName("shangban"))
        {
            if ((Input.GetKeyUp(KeyCode.JoystickButton0) || ((Input.GetKeyUp(DPAD_CENTER) || Input.GetKeyUp(SharpDPAD_CENTER) || Input.GetKeyUp(KeyCode.L)) && buttonUpTime > 0.1)))
            {
                model.GetComponent<Animator>().SetTrigger("selectButtonEnter");
                if (buttonUpTime < 1.5)
                {
                    acSpeed = 2;
                }
                else
                {
                    acSpeed = 1;
                }
                buttonUpTime = 0;
            }
        }
        // Checked every frame: after 1.5 s without a press the model returns to normal speed even
        // mid-state.
        if (buttonUpTime > 1.5)
        {
            model.GetComponent<Animator>().speed = 1;
        }
        // Everything below runs once per state entry; a state that transitions back into itself
        // keeps the same hash and does not fire again.
        if (tempAniStateInt == gameAniState.fullPathHash)
        {
            return;
        }
        if (gameAniState.IsName("xiaban"))
        {
            model.GetComponent<Animator>().speed = acSpeed;
        }
        // Branch choice: the first mode flag set, in order 1 to 5, names the trigger; with none
        // set, nothing fires.
        if (gameAniState.IsName("crossroad"))
        {
            if (mode1)
            {
                model.GetComponent<Animator>().SetTrigger("mode1");
            }
            else if (mode2)
            {
                model.GetComponent<Animator>().SetTrigger("mode2");
            }
            else if (mode3)
            {
                model.GetComponent<Animator>().SetTrigger("mode3");
            }
            else if (mode4)
            {
                model.GetComponent<Animator>().SetTrigger("mode4");
            }
            else if (mode5)
            {
                model.GetComponent<Animator>().SetTrigger("mode5");
            }
        }
        if (gameAniState.IsName("shangban"))
        {
            model.GetComponent<Animator>().speed = acSpeed;
            if (!game10bg.activeSelf)
            {
                game10bg.SetActive(true);
            }
            if (!game10xingxing.activeSelf)
            {
                game10xingxing.SetActive(true);
            }
        }

        // Starts the 6 s auto-start by name so StartButtonEnter can stop it.
        if (gameAniState.IsName("dengdaikaishi"))
        {
            StartCoroutine("WaitForStartGame", 6f);
        }
        // Each entry counts one success: counts 1 to 5 set star trigger "1" to "5" a second later
        // and play aniSounds[4] to aniSounds[8]. The fifth also ends the round: playtimes picks
        // the model trigger for rounds 1 to 5, the stars clear after 2 s with "kong", rightCount
        // returns to 0 and acSpeed to 1.
        if (gameAniState.IsName("xiaban"))
        {
            rightCount = rightCount + 1;
            if (rightCount == 1)
            {
                StartCoroutine(WaitForSetTrigger(game10xingxing.GetComponent<Animator>(), "1", 1));
                aniAudioPlayer.clip = aniSounds[4];
                aniAudioPlayer.Play();
            }
            else if (rightCount == 2)
            {
                StartCoroutine(WaitForSetTrigger(game10xingxing.GetComponent<Animator>(), "2", 1));
                aniAudioPlayer.clip = aniSounds[5];
                aniAudioPlayer.Play();
            }
            else if (rightCount == 3)
            {
                StartCoroutine(WaitForSetTrigger(game10xingxing.GetComponent<Animator>(), "3", 1));
                aniAudioPlayer.clip = aniSounds[6];
                aniAudioPlayer.Play();
            }
            else if (rightCount == 4)
            {
                StartCoroutine(WaitForSetTrigger(game10xingxing.GetComponent<Animator>(), "4", 1));
                aniAudioPlayer.clip = aniSounds[7];
                aniAudioPlayer.Play();
            }
            else if (rightCount == 5)
            {
                StartCoroutine(WaitForSetTrigger(game10xingxing.GetComponent<Animator>(), "5", 1));
                aniAudioPlayer.clip = aniSounds[8];
                aniAudioPlayer.Play();
                playtimes = playtimes + 1;
                acSpeed = 1;
                if (playtimes == 1)
                {
                    model.GetComponent<Animator>().SetTrigger("putongtoulan");
                    StartCoroutine(WaitForSetTrigger(game10xingxing.GetComponent<Animator>(), "kong", 2));
                    rightCount = 0;
                }
                else if (playtimes == 2)
                {
                    model.GetComponent<Animator>().SetTrigger("tiaotou");
                    StartCoroutine(WaitForSetTrigger(game10xingxing.GetComponent<Animator>(), "kong", 2));
                    rightCount = 0;
                }
                else if (playtimes == 3)
                {
                    model.GetComponent<Animator>().SetTrigger("danshouyuantou");
                    StartCoroutine(WaitForSetTrigger(game10xingxing.GetComponent<Animator>(), "kong", 2));
                    rightCount = 0;
                }
                else if (playtimes == 4)
                {
                    model.GetComponent<Animator>().SetTrigger("sanbushanglan");
                    StartCoroutine(WaitForSetTrigger(game10xingxing.GetComponent<Animator>(), "kong", 2));
                    rightCount = 0;
                }
                else if (playtimes == 5)
                {
                    model.GetComponent<Animator>().SetTrigger("daguanlan");
                    StartCoroutine(WaitForSetTrigger(game10xingxing.GetComponent<Animator>(), "kong", 2));
                    rightCount = 0;
                }
            }
        }

        //语音播放
        for (int i = 0; i < aniMotions.Length; i++)
        {
            if (gameAniState.IsName(aniMotions[i]))
            {
                order = i;
                if (aniSounds[order] != null)
                {
                    aniAudioPlayer.clip = aniSounds[order];
                    aniAudioPlayer.Play();
                }
            }
        }

        //第一句播放
        if (gameAniState.IsName("jieshao"))
        {
            if (isFirstPlay)
            {
                isFirstPlay = false;
            }
            if (!bgmAudioSource.isPlaying)
            {
                bgmAudioSource.Play();
            }
        }
        if (gameAniState.IsName("chenggong"))
        {
            // Hides the background 0.05 s after "chenggong" begins.
            StartCoroutine(WaitForGoActiveOrInactive(game10bg, false, 0.05f));
        }

        if (gameAniState.IsName("saochu1") || gameAniState.IsName("saochu2") || gameAniState.IsName("saochu3") || gameAniState.IsName("saochu4"))
        {
            // Delays the scan-out sound 1.5 s; only the Resources path loads its clip, so in
            // bundle mode nothing plays unless the inspector or manager supplied one.
            StartCoroutine(ScanOutAudioSourcePlay(1.5f));
        }
        if (gameAniState.IsName("dengdaisaomiao1") || gameAniState.IsName("dengdaisaomiao2") || gameAniState.IsName("dengdaisaomiao3"))
        {
            // The three waiting-to-scan states show the guide image and then the scan button,
            // selected; only the first also shows the guide model and fires its trigger named by
            // the lesson number, such as "10".
            guideImg.SetActive(true);
            if (gameAniState.IsName("dengdaisaomiao1"))
            {
                ddGuideModel.SetActive(true);
                ddGuideAnimator.SetTrigger(openedLessonNum.ToString());
            }
            StartCoroutine(ButtonAriseIE(0, scanBtn, true));
        }
        if (gameAniState.IsName("jiqiluobo"))
        {
            prefabModel.SetActive(false);
        }
        if (gameAniState.IsName("dengdaizaiwan"))
        {
            // After the state's own length in seconds, the video path hands off to the external
            // video and exits, while the normal path hides the scan button, shows the replay page
            // and selects the replay button.
            if (isVideoToGame)
            {
                StartCoroutine(WaitForLoadingOutGame(gameAniState.length));
            }
            else
            {
                scanBtn.SetActive(false);
                StartCoroutine(ButtonAriseIE(gameAniState.length, againPage, false));
                StartCoroutine(ButtonAriseIE(gameAniState.length, againBtn, true));
            }
        }
        // Recorded last so the next frame sees this state as already handled.
        tempAniStateInt = gameAniState.fullPathHash;
    }

    void InputDetect()
    {
        // Camera OK press: once 1 s has passed and with the quit page closed, Manual mode (tips
        // hidden) hides the mode button and asks the scan plane for a shot; in either mode the
        // press is used up and the timer reset.
        if (Input.GetKeyUp(KeyCode.JoystickButton0) || Input.GetKeyUp(KeyCode.L) || Input.GetKeyUp(DPAD_CENTER) || Input.GetKeyUp(SharpDPAD_CENTER))
        {
            if (buttonUpTime > 1 && scanCamera.activeSelf && !quitPage.activeSelf)
            {
                if (PlayerPrefs.GetString(scanModeStr) == "Manual" && !scanTipsImg.activeSelf)
                {

                    scanModeBtn.SetActive(false);
                    scanPlane.SendMessage("YaoKongQiEnter");
                }
                buttonUpTime = 0;
                return;
            }
        }
        // Left or right toggles the scan mode through the button's own onClick while the camera is
        // up and the quit page closed; the two branches do the same, each for one of the two
        // stored mode values.
        if (Input.GetKeyUp(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.RightArrow))
        {
            if (PlayerPrefs.GetString(scanModeStr) == "Auto" && scanCamera.activeSelf && !quitPage.activeSelf)
            {
                scanModeBtn.GetComponent<Button>().onClick.Invoke();
                return;
            }
            else if (PlayerPrefs.GetString(scanModeStr) == "Manual" && scanCamera.activeSelf && !quitPage.activeSelf)
            {
                scanModeBtn.GetComponent<Button>().onClick.Invoke();
                return;
            }
        }
        else if (Input.GetKeyUp(DPAD_CENTER) || Input.GetKeyUp(SharpDPAD_CENTER) || Input.GetKeyUp(KeyCode.L))  //OK键给与保护，以免二次触发
        {
            if (buttonUpTime > 1)
            {
                if (scanCamera.activeSelf && !quitPage.activeSelf)
                {
                    return;
                }
                buttonUpTime = 0;
                if (es.currentSelectedGameObject == null || !es.currentSelectedGameObject.activeSelf || !es.currentSelectedGameObject.transform.parent.gameObject.activeSelf)
                {
                    return;
                }
                es.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
            }
        }
        // Back key: ignored during loading and on the replay page; on the camera-lost image it
        // exits; with the quit page open it closes it and restores the saved selection; otherwise
        // it saves the selection and opens the quit page on its cancel button.
        if (Input.GetKeyUp(KeyCode.Escape))                  //监听返回键
        {
            if (loadingImg.activeSelf)
            {
                return;
            }
            if (camerLostImg.activeSelf)
            {
                BackButtonEnter();
                return;
            }
            if (quitPage.activeSelf)
            {
                quitPage.SetActive(false);
                es.SetSelectedGameObject(tempSelectGoForQuit);
                return;
            }
            if (againPage.activeSelf)
            {
                return;
            }
            tempSelectGoForQuit = es.currentSelectedGameObject;
            quitPage.SetActive(true);
            es.SetSelectedGameObject(cancelBtn);

        }
        // Early returns above skip this increment for that frame.
        buttonUpTime = buttonUpTime + Time.deltaTime;
    }

    // 手动拍照
    public void ManualTakePhoto()
    {
        // Same shot request as the Manual-mode OK press in InputDetect, but with no mode check and
        // no debounce.
        if (scanCamera.activeSelf && !quitPage.activeSelf && !scanTipsImg.activeSelf)
        {
            scanModeBtn.SetActive(false);
            scanPlane.SendMessage("YaoKongQiEnter");
        }
    }

    void BtnAudioPlay()
    {
        // Plays the navigation sound once each time the selection differs from the one last seen
        // here.
        if (tempSelectGoForAudio != es.currentSelectedGameObject)
        {
            NextBtnAudio.Play();
        }
        tempSelectGoForAudio = es.currentSelectedGameObject;
    }

    /// <summary>
    /// The current mode picks the target: mode2 writes modeMat1 and wallMat1, mode3 modeMat2, mode4
    /// modeMat3 and mode5 modeMat4, each with its matching wall material or wallMat1 when that is
    /// missing. With no mode set only tex is stored; CapTarget then runs in every case.
    /// </summary>
    public void GetTexture(Texture2D wt)
    {
        tex = wt;
        if (mode2)
        {
            // Only the first overwrite saves the original, so later captures in the same mode keep
            // the asset's own texture as the one OnDisable restores.
            if (Mat1Texture == null && modeMat1.mainTexture != null)
            {
                Mat1Texture = modeMat1.mainTexture;
            }
            modeMat1.mainTexture = tex;
            wallMat1.mainTexture = tex;
        }
        else if (mode3)
        {
            if (Mat2Texture == null && modeMat2.mainTexture != null)
            {
                Mat2Texture = modeMat2.mainTexture;
            }
            modeMat2.mainTexture = tex;
            if (wallMat2 == null)
            {
                wallMat1.mainTexture = tex;
            }
            else
            {
                wallMat2.mainTexture = tex;
            }
        }
        else if (mode4)
        {
            if (Mat3Texture == null && modeMat3.mainTexture != null)
            {
                Mat3Texture = modeMat3.mainTexture;
            }
            modeMat3.mainTexture = tex;
            if (wallMat3 == null)
            {
                wallMat1.mainTexture = tex;
            }
            else
            {
                wallMat3.mainTexture = tex;
            }
        }
        else if (mode5)
        {
            if (Mat4Texture == null && modeMat4.mainTexture != null)
            {
                Mat4Texture = modeMat4.mainTexture;
            }
            modeMat4.mainTexture = tex;
            if (wallMat4 == null)
            {
                wallMat1.mainTexture = tex;
            }
            else
            {
                wallMat4.mainTexture = tex;
            }
        }
        StartCoroutine(CapTarget());
    }

    /// <summary>
    /// Shows go after sec seconds, closing an open quit page first unless go is the quit page, its
    /// cancel button or the replay button, and selects it when set is true.
    /// </summary>
    IEnumerator ButtonAriseIE(float sec, GameObject go, bool set)
    {
        yield return new WaitForSeconds(sec);
        if (quitPage.activeSelf && go != quitPage && go != cancelBtn && go != againBtn)
        {
            quitPage.SetActive(false);
        }
        go.SetActive(true);
        if (set && es.currentSelectedGameObject != go)
        {
            es.SetSelectedGameObject(go);
        }
    }

    void SetActiveAndSelected(GameObject go, bool isActive, bool isSelected)
    {
        go.SetActive(isActive);
        // Selects only when go actually ended up active.
        if (isSelected && go.activeSelf)
        {
            es.SetSelectedGameObject(go);
        }
    }

    /// <summary>
    /// Entry point that finishes the scan without a new texture.
    /// </summary>
    public void CaputrueTarget()
    {
        StartCoroutine(CapTarget());
    }

    /// <summary>
    /// Puts back the original textures saved by GetTexture so captures do not stay on the materials
    /// once this component is disabled.
    /// </summary>
    void OnDisable()
    {
        if (Mat1Texture != null)
        {
            modeMat1.mainTexture = Mat1Texture;
        }
        if (Mat2Texture != null)
        {
            modeMat2.mainTexture = Mat2Texture;
        }
        if (Mat3Texture != null)
        {
            modeMat3.mainTexture = Mat3Texture;
        }
        if (Mat4Texture != null)
        {
            modeMat4.mainTexture = Mat4Texture;
        }
    }

    void PlayingMovieOnUnityMoviePlayer()
    {
        string VideoName;
        JsonData VideoJsonData;

        // Reads the Resources text asset Video/VideoURL as JSON and takes the entry under
        // "FOUNDURL" plus the stored lesson number, such as "FOUNDURL10", then plays it full
        // screen with controls hidden and aspect kept.
        VideoJsonData = JsonMapper.ToObject(Resources.Load("Video/VideoURL").ToString());
        VideoName = VideoJsonData["FOUNDURL" + PlayerPrefs.GetInt(openedLessonNumStr).ToString()].ToString();
        Handheld.PlayFullScreenMovie(VideoName, Color.black, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFit);
    }

    void GetGameObjectFromManager()
    {
        // The last component whose type is named GameObjectManager wins; without one, the field
        // loop below fails on null.
        foreach (var item in GetComponents<Component>())
        {
            if (item.GetType().Name == "GameObjectManager")
            {
                gameObjectManagerComp = item;
            }
        }
        // Copies each public field of the manager onto the public field of the same name here. The
        // two path fields are copied only when their value is non-empty so inspector defaults
        // survive; a same-named field of an incompatible type makes SetValue throw.
        foreach (var item in gameObjectManagerComp.GetType().GetFields())
        {
            foreach (var own in GetType().GetFields())
            {
                if (item.Name == own.Name)
                {
                    if (item.Name == "ResDownLoadPath" || item.Name == "ddGuideModelPath")
                    {
                        if (item.GetValue(gameObjectManagerComp).ToString() != string.Empty)
                        {
                            own.SetValue(this, item.GetValue(gameObjectManagerComp));
                        }
                    }
                    else
                    {
                        own.SetValue(this, item.GetValue(gameObjectManagerComp));
                    }
                }
            }
        }
    }

    void InitialGameObject()
    {
        // Quit, replay-page back and camera-lost buttons all lead to BackButtonEnter.
        startBtn.GetComponent<Button>().onClick.AddListener(StartButtonEnter);
        scanBtn.GetComponent<Button>().onClick.AddListener(ScanButtonEnter);
        againBtn.GetComponent<Button>().onClick.AddListener(AgainButtonEnter);
        quitBtn.GetComponent<Button>().onClick.AddListener(BackButtonEnter);
        cancelBtn.GetComponent<Button>().onClick.AddListener(CancelBtnEnter);
        againPage_BackBtn.GetComponent<Button>().onClick.AddListener(BackButtonEnter);
        camerLostImg.GetComponent<Button>().onClick.AddListener(BackButtonEnter);

        #region Game10的动作数组
        // For lesson 10, fourteen state names whose index i lines up with clip Talk(i+1)_10.
        if (PlayerPrefs.GetInt(openedLessonNumStr) == 10)
        {
            aniMotions = new string[14];
            aniMotions[0] = "jieshao";
            aniMotions[1] = "saochu1";
            aniMotions[2] = "dengdaianjian";
            aniMotions[3] = "dengdaizaiwan";
            aniMotions[4] = "1";
            aniMotions[5] = "2";
            aniMotions[6] = "3";
            aniMotions[7] = "4";
            aniMotions[8] = "5";
            aniMotions[9] = "putongtoulan";
            aniMotions[10] = "tiaotou";
            aniMotions[11] = "danshouyuantou";
            aniMotions[12] = "sanbushanglan";
            aniMotions[13] = "daguanlan";
        }
        #endregion
        // New arrays drop any inspector or manager values; sizes 6, 6 and 14 bound what the
        // loaders can fill.
        templetTexture = new Texture[6];
        selectImgSprite = new Sprite[6];
        aniSounds = new AudioClip[14];
    }

    //启动外部视频页面
    public void BtnToAndroidVideoViwe(string Url)
    {
        // If the app version is not "1.0", the separator "*objname*" and this GameObject's name
        // are appended to the URL; the result goes to the Java method StartActivity1 on Unity's
        // current Android activity.
        if (UnityEngine.Application.version != "1.0")
        {
            Url = Url + "*objname*" + gameObject.name;
        }
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("StartActivity1", Url);
    }

    /// <summary>
    /// For any index but 1 a new load starts held before activation; after one second activation is
    /// allowed on whatever op holds.
    /// </summary>
    IEnumerator Loading(int scene)
    {
        if (scene != 1)
        {
            op = SceneManager.LoadSceneAsync(scene);
            op.allowSceneActivation = false;
        }
        yield return new WaitForSeconds(1);
        op.allowSceneActivation = true;
    }
    //结束播放动作并一段时间后关闭相机进入游戏
    IEnumerator CapTarget()
    {
        // Brings the model back (hidden after "out"), plays the transition sound 0.3 s later, then
        // closes the camera view and mode button after a further zero-length wait.
        model.SetActive(true);
        yield return new WaitForSeconds(0.3f);
        pastEffectAS.Play();
        yield return new WaitForSeconds(0);
        scanCamera.SetActive(false);
        scanModeBtn.SetActive(false);
    }

    IEnumerator BGMAudioSourcePlay()
    {
        yield return new WaitForSeconds(5);
        bgmAudioSource.Play();
    }

    /// <summary>
    /// Waits sec seconds and skips playback when no clip was loaded.
    /// </summary>
    IEnumerator ScanOutAudioSourcePlay(float sec)
    {
        yield return new WaitForSeconds(sec);
        if (scanOutAudioSource.clip != null)
        {
            scanOutAudioSource.Play();
        }
    }

    /// <summary>
    /// Clears the selection, then selects go after sec seconds.
    /// </summary>
    IEnumerator WaitForChangeSelectBtn(GameObject go, int sec)
    {
        es.SetSelectedGameObject(null);
        yield return new WaitForSeconds(sec);
        es.SetSelectedGameObject(go);
    }

    /// <summary>
    /// Loads one asset per frame: the guide model, the scan-mode button and the tips image (both
    /// parented to the canvas at child index 7 with fixed position and unit scale), and the two
    /// mode sprites, "off" into slot 1 for Manual and "on" into slot 0 for Auto.
    /// </summary>
    IEnumerator LoadingDDModelFromAssetBundle()
    {
        // A cached copy stored with version 1 for this URL is reused instead of downloading again.
        ddGMbundle = WWW.LoadFromCacheOrDownload(ddGuideModelPath, 1);
        yield return ddGMbundle;
        // On a download error the game is marked as left and scene 0 loads.
        if (ddGMbundle.error != null)
        {
            Debug.Log("加载 出错");
            PlayerPrefs.SetInt(isGameOutedStr, 1);
            SceneManager.LoadScene(0);
            yield break;
        }
        if (ddGMbundle.isDone)
        {
            modelPreb = ddGMbundle.assetBundle.LoadAsset("DanDanGuideModel", typeof(GameObject));
            ddGuideModel = Instantiate(modelPreb) as GameObject;
            ddGuideAnimator = ddGuideModel.GetComponent<Animator>();

            modelPreb = null;
            yield return null;
            modelPreb = ddGMbundle.assetBundle.LoadAsset("scanmodebtn", typeof(GameObject));
            scanModeBtn = Instantiate(modelPreb) as GameObject;
            modelPreb = null;
            scanModeBtn.transform.parent = canvas.transform;
            scanModeBtn.transform.SetSiblingIndex(7);
            scanModeBtn.GetComponent<RectTransform>().anchoredPosition = new Vector3(267.9f, -115.9f, 0);
            scanModeBtn.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

            // Wired here because the button only exists once instantiated.
            scanModeBtn.GetComponent<Button>().onClick.AddListener(scanModeBtnEnter);

            yield return null;

            modelPreb = ddGMbundle.assetBundle.LoadAsset("scantips", typeof(GameObject));
            scanTipsImg = Instantiate(modelPreb) as GameObject;
            modelPreb = null;
            scanTipsImg.transform.parent = canvas.transform;
            scanTipsImg.transform.SetSiblingIndex(7);
            scanTipsImg.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0, 0);
            scanTipsImg.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

            yield return null;

            scanModeImgSprite = new Sprite[2];
            resources = ddGMbundle.assetBundle.LoadAsset("scanModebtn_off", typeof(Sprite));
            scanModeImgSprite[1] = resources as Sprite;
            resources = null;
            yield return null;
            resources = ddGMbundle.assetBundle.LoadAsset("scanModebtn_on", typeof(Sprite));
            scanModeImgSprite[0] = resources as Sprite;
            resources = null;
            yield return null;

            // Unload(false) frees the bundle but keeps the loaded objects; only then does the
            // lesson bundle start.
            ddGMbundle.assetBundle.Unload(false);
            StartCoroutine(LoadingModelFromAssetBundle());
        }
    }

    /// <summary>
    /// Names end in the lesson number, such as "game10model" or "Talk3_10" for lesson 10, and clip
    /// TalkN goes to aniSounds slot N-1.
    /// </summary>
    IEnumerator LoadingModelFromAssetBundle()
    {
        // No lesson bundle path means no load; the loading image stays up until LoadingTimeOut.
        if (ResDownLoadPath == string.Empty)
        {
            yield break;
        }
        resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
        yield return resBundle;
        if (resBundle.error != null)
        {
            Debug.Log("加载 出错");
            PlayerPrefs.SetInt(isGameOutedStr, 1);
            SceneManager.LoadScene(0);
            yield break;
        }
        if (resBundle.isDone)
        {
            // Normal path: loads what the start screen needs (start sound, background and logo
            // sprites, Talk1 and template 1), shows it and sets loadingFinished, then keeps
            // loading the model, background, stars, music, Mat1, WallMat1 and Talk2 to Talk14
            // while the start screen is up.
            if (!isVideoToGame)
            {
                resources = resBundle.assetBundle.LoadAsset("Start" + openedLessonNum, typeof(AudioClip));
                gameStartAudioSource.clip = resources as AudioClip;
                resources = null;
                yield return null;
                resources = resBundle.assetBundle.LoadAsset("game_bg" + openedLessonNum, typeof(Sprite));
                startImg.GetComponent<Image>().sprite = resources as Sprite;
                resources = null;
                yield return null;
                resources = resBundle.assetBundle.LoadAsset("game_logo" + openedLessonNum, typeof(Sprite));
                game1Logo.GetComponent<Image>().sprite = resources as Sprite;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq1 = resBundle.assetBundle.LoadAssetAsync("Talk1_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq1;
                resources = modelPrebReq1.asset;
                aniSounds[0] = resources as AudioClip;
                resources = null;
                yield return null;

                resources = resBundle.assetBundle.LoadAsset(("templet1_" + openedLessonNum), typeof(Texture));
                yield return null;
                templetTexture[0] = resources as Texture;
                resources = null;
                yield return null;
                targetPlane.GetComponent<MeshRenderer>().material.mainTexture = templetTexture[0];

                startImg.SetActive(true);
                gameStartAudioSource.Play();
                yield return null;
                // From here Update runs while the rest still loads; GameAnimatorControll returns
                // early until model exists.
                loadingFinished = true;
                yield return null;
                loadingImg.SetActive(false);
                StopCoroutine("LoadingTimeOut");
                AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync(("game" + openedLessonNum + "model"), typeof(GameObject));
                yield return modelPrebReq;
                modelPreb = modelPrebReq.asset;
                model = Instantiate(modelPreb) as GameObject;
                yield return null;
                modelPreb = null;

                game10bg = Instantiate(resBundle.assetBundle.LoadAsset("game10bg", typeof(GameObject))) as GameObject;
                game10TempPos = game10bg.transform.position;
                yield return null;
                game10xingxing = Instantiate(resBundle.assetBundle.LoadAsset("xingxing", typeof(GameObject))) as GameObject;

                AssetBundleRequest modelPrebReqbmg = resBundle.assetBundle.LoadAssetAsync("BGM" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReqbmg;
                resources = modelPrebReqbmg.asset;
                bgmAudioSource.clip = resources as AudioClip;
                resources = null;
                yield return null;

                resources = resBundle.assetBundle.LoadAsset("Mat1_" + openedLessonNum, typeof(Material));
                modeMat1 = resources as Material;
                resources = null;
                // Yields the null reference, which waits one frame.
                yield return resources;

                resources = resBundle.assetBundle.LoadAsset("WallMat1_" + openedLessonNum, typeof(Material));
                wallMat1 = resources as Material;
                resources = null;

                AssetBundleRequest modelPrebReq2 = resBundle.assetBundle.LoadAssetAsync("Talk2_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq2;
                resources = modelPrebReq2.asset;
                aniSounds[1] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq3 = resBundle.assetBundle.LoadAssetAsync("Talk3_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq3;
                resources = modelPrebReq3.asset;
                aniSounds[2] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq4 = resBundle.assetBundle.LoadAssetAsync("Talk4_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq4;
                resources = modelPrebReq4.asset;
                aniSounds[3] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq5 = resBundle.assetBundle.LoadAssetAsync("Talk5_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq5;
                resources = modelPrebReq5.asset;
                aniSounds[4] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq6 = resBundle.assetBundle.LoadAssetAsync("Talk6_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq6;
                resources = modelPrebReq6.asset;
                aniSounds[5] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq7 = resBundle.assetBundle.LoadAssetAsync("Talk7_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq7;
                resources = modelPrebReq7.asset;
                aniSounds[6] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq8 = resBundle.assetBundle.LoadAssetAsync("Talk8_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq8;
                resources = modelPrebReq8.asset;
                aniSounds[7] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq9 = resBundle.assetBundle.LoadAssetAsync("Talk9_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq9;
                resources = modelPrebReq9.asset;
                aniSounds[8] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq10 = resBundle.assetBundle.LoadAssetAsync("Talk10_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq10;
                resources = modelPrebReq10.asset;
                aniSounds[9] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq11 = resBundle.assetBundle.LoadAssetAsync("Talk11_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq11;
                resources = modelPrebReq11.asset;
                aniSounds[10] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq12 = resBundle.assetBundle.LoadAssetAsync("Talk12_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq12;
                resources = modelPrebReq12.asset;
                aniSounds[11] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq13 = resBundle.assetBundle.LoadAssetAsync("Talk13_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq13;
                resources = modelPrebReq13.asset;
                aniSounds[12] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq14 = resBundle.assetBundle.LoadAssetAsync("Talk14_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq14;
                resources = modelPrebReq14.asset;
                aniSounds[13] = resources as AudioClip;
                resources = null;
                yield return null;
            }
            else
            {
                // Video path: needs a working camera first; without one the camera-lost image
                // appears and loading ends with loadingFinished still false.
                if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(LeTVCameraCheckStr) != "true")
                {
                    SetActiveAndSelected(camerLostImg, true, true);
                    yield break;
                }
                // Opens the camera at once, then loads template 1, Mat1, WallMat1 and Talk2 before
                // letting Update run; Talk1 and the start-screen assets are never loaded here.
                OpenCamera();
                resources = resBundle.assetBundle.LoadAsset(("templet1_" + openedLessonNum), typeof(Texture));
                yield return null;
                templetTexture[0] = resources as Texture;
                resources = null;
                yield return null;
                targetPlane.GetComponent<MeshRenderer>().material.mainTexture = templetTexture[0];

                resources = resBundle.assetBundle.LoadAsset("Mat1_" + openedLessonNum, typeof(Material));
                modeMat1 = resources as Material;
                resources = null;
                yield return resources;

                resources = resBundle.assetBundle.LoadAsset("WallMat1_" + openedLessonNum, typeof(Material));
                wallMat1 = resources as Material;
                resources = null;

                AssetBundleRequest modelPrebReq2 = resBundle.assetBundle.LoadAssetAsync("Talk2_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq2;
                resources = modelPrebReq2.asset;
                aniSounds[1] = resources as AudioClip;
                resources = null;
                yield return null;

                loadingFinished = true;
                yield return null;
                loadingImg.SetActive(false);
                StopCoroutine("LoadingTimeOut");
                AssetBundleRequest modelPrebReq = resBundle.assetBundle.LoadAssetAsync(("game" + openedLessonNum + "model"), typeof(GameObject));
                yield return modelPrebReq;
                modelPreb = modelPrebReq.asset;
                model = Instantiate(modelPreb) as GameObject;
                yield return null;
                modelPreb = null;

                // Uses the PlayerPrefs key string as the Animator bool name on the new model.
                model.GetComponent<Animator>().SetBool(isVideoToGameStr, true);
                game10bg = Instantiate(resBundle.assetBundle.LoadAsset("game10bg", typeof(GameObject))) as GameObject;
                game10TempPos = game10bg.transform.position;
                yield return null;
                game10xingxing = Instantiate(resBundle.assetBundle.LoadAsset("xingxing", typeof(GameObject))) as GameObject;

                AssetBundleRequest modelPrebReqbmg = resBundle.assetBundle.LoadAssetAsync("BGM" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReqbmg;
                resources = modelPrebReqbmg.asset;
                bgmAudioSource.clip = resources as AudioClip;
                resources = null;
                yield return null;

                AssetBundleRequest modelPrebReq3 = resBundle.assetBundle.LoadAssetAsync("Talk3_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq3;
                resources = modelPrebReq3.asset;
                aniSounds[2] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq4 = resBundle.assetBundle.LoadAssetAsync("Talk4_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq4;
                resources = modelPrebReq4.asset;
                aniSounds[3] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq5 = resBundle.assetBundle.LoadAssetAsync("Talk5_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq5;
                resources = modelPrebReq5.asset;
                aniSounds[4] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq6 = resBundle.assetBundle.LoadAssetAsync("Talk6_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq6;
                resources = modelPrebReq6.asset;
                aniSounds[5] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq7 = resBundle.assetBundle.LoadAssetAsync("Talk7_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq7;
                resources = modelPrebReq7.asset;
                aniSounds[6] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq8 = resBundle.assetBundle.LoadAssetAsync("Talk8_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq8;
                resources = modelPrebReq8.asset;
                aniSounds[7] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq9 = resBundle.assetBundle.LoadAssetAsync("Talk9_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq9;
                resources = modelPrebReq9.asset;
                aniSounds[8] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq10 = resBundle.assetBundle.LoadAssetAsync("Talk10_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq10;
                resources = modelPrebReq10.asset;
                aniSounds[9] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq11 = resBundle.assetBundle.LoadAssetAsync("Talk11_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq11;
                resources = modelPrebReq11.asset;
                aniSounds[10] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq12 = resBundle.assetBundle.LoadAssetAsync("Talk12_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq12;
                resources = modelPrebReq12.asset;
                aniSounds[11] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq13 = resBundle.assetBundle.LoadAssetAsync("Talk13_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq13;
                resources = modelPrebReq13.asset;
                aniSounds[12] = resources as AudioClip;
                resources = null;
                yield return null;
                AssetBundleRequest modelPrebReq14 = resBundle.assetBundle.LoadAssetAsync("Talk14_" + openedLessonNum, typeof(AudioClip));
                yield return modelPrebReq14;
                resources = modelPrebReq14.asset;
                aniSounds[13] = resources as AudioClip;
                resources = null;
                yield return null;
            }
            // Starts the music if it is not already playing, then frees the bundle while keeping
            // loaded assets.
            if (!bgmAudioSource.isPlaying)
            {
                bgmAudioSource.Play();
            }
            resBundle.assetBundle.Unload(false);
            yield break;
        }
    }

    /// <summary>
    /// Test path: the same results from Resources under Game/&lt;lesson&gt;/, such as
    /// Game/10/model/game10model for lesson 10, plus all four mode and wall materials, the scan-out
    /// clip and the target colour texture, which the bundle path does not load.
    /// </summary>
    IEnumerator LoadingGameResource()
    {
        modelPreb = Resources.Load("Game/DanDanGuide/DanDanGuideModel", typeof(GameObject));
        ddGuideModel = Instantiate(modelPreb) as GameObject;
        modelPreb = null;
        ddGuideAnimator = ddGuideModel.GetComponent<Animator>();

        // First yield: Start runs InitialGameObject here, so the array writes below land in the
        // recreated arrays.
        yield return new WaitForSeconds(0);
        modelPreb = Resources.Load("Game/" + openedLessonNum + "/model/game" + openedLessonNum + "model", typeof(GameObject));
        model = Instantiate(modelPreb) as GameObject;
        modelPreb = null;

        game10bg = Instantiate(Resources.Load("Game/" + openedLessonNum + "/Prefab/game10bg", typeof(GameObject))) as GameObject;
        game10TempPos = game10bg.transform.position;
        game10xingxing = Instantiate(Resources.Load("Game/" + openedLessonNum + "/Prefab/xingxing", typeof(GameObject))) as GameObject;

        yield return new WaitForSeconds(0);
        resources = Resources.Load("Game/" + openedLessonNum + "/Image/game_bg" + openedLessonNum, typeof(Sprite));
        startImg.GetComponent<Image>().sprite = resources as Sprite;
        resources = null;
        resources = Resources.Load("Game/" + openedLessonNum + "/Image/game_logo" + openedLessonNum, typeof(Sprite));
        game1Logo.GetComponent<Image>().sprite = resources as Sprite;
        resources = null;
        resources = Resources.Load("Game/" + openedLessonNum + "/Audio/BGM" + openedLessonNum, typeof(AudioClip));
        bgmAudioSource.clip = resources as AudioClip;
        resources = null;
        resources = Resources.Load("Game/" + openedLessonNum + "/Audio/Start" + openedLessonNum, typeof(AudioClip));
        gameStartAudioSource.clip = resources as AudioClip;
        resources = null;
        resources = Resources.Load("Game/" + openedLessonNum + "/Audio/ScanOutAudio" + openedLessonNum, typeof(AudioClip));
        scanOutAudioSource.clip = resources as AudioClip;
        resources = null;
        resources = Resources.Load("Game/" + openedLessonNum + "/Material/Mat1_" + openedLessonNum, typeof(Material));
        modeMat1 = resources as Material;
        resources = null;

        resources = Resources.Load("Game/" + openedLessonNum + "/Material/Mat2_" + openedLessonNum, typeof(Material));
        modeMat2 = resources as Material;
        resources = null;

        resources = Resources.Load("Game/" + openedLessonNum + "/Material/Mat3_" + openedLessonNum, typeof(Material));
        modeMat3 = resources as Material;
        resources = null;

        resources = Resources.Load("Game/" + openedLessonNum + "/Material/Mat4_" + openedLessonNum, typeof(Material));
        modeMat4 = resources as Material;
        resources = null;

        resources = Resources.Load("Game/" + openedLessonNum + "/Material/WallMat1_" + openedLessonNum, typeof(Material));
        wallMat1 = resources as Material;
        resources = null;

        resources = Resources.Load("Game/" + openedLessonNum + "/Material/WallMat2_" + openedLessonNum, typeof(Material));
        wallMat2 = resources as Material;
        resources = null;

        resources = Resources.Load("Game/" + openedLessonNum + "/Material/WallMat3_" + openedLessonNum, typeof(Material));
        wallMat3 = resources as Material;
        resources = null;

        resources = Resources.Load("Game/" + openedLessonNum + "/Material/WallMat4_" + openedLessonNum, typeof(Material));
        wallMat4 = resources as Material;
        resources = null;

        resources = Resources.Load("Game/" + openedLessonNum + "/Image/targetcolor" + openedLessonNum, typeof(Texture));
        targetColorMat.mainTexture = resources as Texture;
        resources = null;

        // Templates fill slots 0 to 3 and stop at the first missing file, so a missing templet3
        // leaves slots 2 and 3 empty.
        for (int i = 0; i < 4; i++)
        {
            int n = i + 1;
            resources = Resources.Load("Game/" + openedLessonNum + "/Image/templet" + n + "_" + openedLessonNum, typeof(Texture));
            if (resources != null)
            {
                templetTexture[i] = resources as Texture;
                resources = null;
            }
            else
            {
                break;
            }
        }
        // Clips follow aniMotions' length and skip gaps without stopping, so a missing Talk5
        // leaves only slot 4 empty.
        for (int i = 0; i < aniMotions.Length; i++)
        {
            int n = i + 1;
            resources = Resources.Load("Game/" + openedLessonNum + "/Audio/Talk" + n + "_" + openedLessonNum, typeof(AudioClip));
            if (resources != null)
            {
                aniSounds[i] = resources as AudioClip;
                resources = null;
            }
        }

        // Select sprites fill up to six slots and stop at the first missing one.
        for (int i = 0; i < 6; i++)
        {
            int n = i + 1;
            resources = Resources.Load("Game/" + openedLessonNum + "/Image/select" + n + "_" + openedLessonNum, typeof(Sprite));
            if (resources != null)
            {
                selectImgSprite[i] = resources as Sprite;
                resources = null;
            }
            else
            {
                break;
            }
        }

        scanModeBtn = Instantiate(Resources.Load("Game/DanDanGuide/scanModeBtn", typeof(GameObject))) as GameObject;
        scanModeBtn.transform.parent = canvas.transform;
        scanModeBtn.transform.SetSiblingIndex(7);
        scanModeBtn.GetComponent<RectTransform>().anchoredPosition = new Vector3(267.9f, -115.9f, 0);
        scanModeBtn.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

        scanModeBtn.GetComponent<Button>().onClick.AddListener(scanModeBtnEnter);
        scanTipsImg = Instantiate(Resources.Load("Game/DanDanGuide/scanTips", typeof(GameObject))) as GameObject;
        scanTipsImg.transform.parent = canvas.transform;
        scanTipsImg.transform.SetSiblingIndex(7);
        scanTipsImg.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, 0, 0);
        scanTipsImg.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

        scanModeImgSprite = new Sprite[2];
        resources = Resources.Load("Game/DanDanGuide/scanModebtn_off", typeof(Sprite));
        scanModeImgSprite[1] = resources as Sprite;
        resources = null;
        resources = Resources.Load("Game/DanDanGuide/scanModebtn_on", typeof(Sprite));
        scanModeImgSprite[0] = resources as Sprite;
        resources = null;

        // Finishes like the bundle paths: the start screen normally, or the camera check and
        // camera for the video path; a missing camera ends here before loadingFinished is set.
        if (!isVideoToGame)
        {
            startImg.SetActive(true);
            gameStartAudioSource.Play();
        }
        else
        {
            model.GetComponent<Animator>().SetBool(isVideoToGameStr, true);
            if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(LeTVCameraCheckStr) != "true")
            {
                SetActiveAndSelected(camerLostImg, true, true);
                yield break;
            }
            OpenCamera();
        }
        StopCoroutine("LoadingTimeOut");
        loadingFinished = true;
        loadingImg.SetActive(false);
    }

    //通用部分
    IEnumerator WaitForGoActiveOrInactive(GameObject go, bool act, float sec)
    {
        yield return new WaitForSeconds(sec);
        if (act)
        {
            go.SetActive(true);
        }
        else
        {
            go.SetActive(false);
        }
    }

    /// <summary>
    /// Frees textures one per frame: a mode material's texture is destroyed only when GetTexture
    /// saved an original, meaning it now holds a capture, while each wall material's current
    /// texture is destroyed whenever the material exists. Then the bundle, tex and model go, and
    /// Resources.UnloadUnusedAssets drops what is no longer referenced.
    /// </summary>
    IEnumerator UnloadResources()
    {
        if (modeMat1 != null && Mat1Texture != null)
        {
            Destroy(modeMat1.mainTexture);
            yield return null;
        }
        if (modeMat2 != null && Mat2Texture != null)
        {
            Destroy(modeMat2.mainTexture);
            yield return null;
        }
        if (modeMat3 != null && Mat3Texture != null)
        {
            Destroy(modeMat3.mainTexture);
            yield return null;
        }
        if (modeMat4 != null && Mat4Texture != null)
        {
            Destroy(modeMat4.mainTexture);
            yield return null;
        }
        if (wallMat1 != null)
        {
            Destroy(wallMat1.mainTexture);
            yield return null;
        }
        if (wallMat2 != null)
        {
            Destroy(wallMat2.mainTexture);
            yield return null;
        }
        if (wallMat3 != null)
        {
            Destroy(wallMat3.mainTexture);
            yield return null;
        }
        if (wallMat4 != null)
        {
            Destroy(wallMat4.mainTexture);
            yield return null;
        }
        if (resBundle != null && resBundle.assetBundle != null)
        {
            resBundle.assetBundle.Unload(false);
            yield return null;
        }
        Destroy(tex);
        yield return null;
        Destroy(model);
        yield return null;
        resources = null;
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Calls StartButtonEnter, which stops this coroutine by name; it must stay started by its
    /// string name for that to work.
    /// </summary>
    IEnumerator WaitForStartGame(float sec)
    {
        yield return new WaitForSeconds(sec);
        StartButtonEnter();
    }

    /// <summary>
    /// Plays the lesson video after sec seconds.
    /// </summary>
    IEnumerator WaitForPlayVideo(float sec)
    {
        yield return new WaitForSeconds(sec);
        PlayingMovieOnUnityMoviePlayer();
    }

    IEnumerator WaitForSetTrigger(Animator am, string str, float sec)
    {
        yield return new WaitForSeconds(sec);
        am.SetTrigger(str);
    }

    /// <summary>
    /// Waits the length of "dengdaizaiwan", opens the external video with the URL stored in
    /// PlayerPrefs, and one end-of-frame later flags that leaving should return to video before
    /// exiting through BackButtonEnter, whose StopAllCoroutines also ends this coroutine.
    /// </summary>
    IEnumerator WaitForLoadingOutGame(float sec)
    {
        if (isVideoToGame)
        {
            model.GetComponent<Animator>().SetBool(isVideoToGameStr, true);
        }
        yield return new WaitForSeconds(sec);
        BtnToAndroidVideoViwe(PlayerPrefs.GetString(videoPartBUrlStr));
        yield return new WaitForEndOfFrame();
        if (isVideoToGame)
        {
            PlayerPrefs.SetString(isGameOutNeedToVideoStr, "true");
        }
        BackButtonEnter();
    }

    /// <summary>
    /// Fires only if no loader stopped it: after 117 s it writes a network-timeout message into the
    /// Text on the object named messageText, and 3 s later, if the loading image is still shown,
    /// marks the game as left, starts the unload and loads scene 0, 120 s in all.
    /// </summary>
    IEnumerator LoadingTimeOut()
    {
        yield return new WaitForSeconds(117);
        GameObject.Find("messageText").GetComponent<Text>().text = "网络连接超时，请稍后重试！";
        yield return new WaitForSeconds(3);
        if (loadingImg.activeSelf)
        {
            PlayerPrefs.SetInt(isGameOutedStr, 1);
            StartCoroutine(UnloadResources());
            SceneManager.LoadScene(0);
        }
    }
}
