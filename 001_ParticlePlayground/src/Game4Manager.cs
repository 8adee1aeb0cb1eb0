/*
 * Runs one lesson's scan-and-paint mini game. It loads the lesson's model, materials, templates,
 * audio and scan UI, either from Resources when test is set or from two downloaded asset bundles,
 * and then drives play from the model's Animator state each frame. Start copies fields from a
 * sibling component, starts loading and a 120-second timeout; Update feeds the loading slider and,
 * once loading is finished, reacts to animation states, keys and the EventSystem selection. The
 * mode1 to mode5 flags hold the current scan step: they advance when the "out" state ends and
 * choose which template is shown and which material a captured texture is painted onto. Leaving
 * goes through BackButtonEnter, which destroys captured textures and reports play time and count
 * to a cloud component by SendMessage.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System;
using LitJson;

public class Game4Manager : MonoBehaviour
{

    #region control system
    /// <summary>
    /// Key code made from the raw value 10; InputDetect accepts it as a confirm key, together with
    /// SharpDPAD_CENTER, L and joystick button 0.
    /// </summary>
    KeyCode DPAD_CENTER = (KeyCode)10;
    KeyCode SharpDPAD_CENTER = KeyCode.A;
    #endregion

    #region 引用GameObject管理器上的游戏物体
    /// <summary>
    /// Sibling component whose type name is GameObjectManager, found by GetGameObjectFromManager;
    /// its public fields are copied by name into this class's public fields.
    /// </summary>
    private Component gameObjectManagerComp;
    /// <summary>
    /// PlayerPrefs key names used throughout; isVideoToGameStr is also used as the name of the
    /// model Animator's bool parameter.
    /// </summary>
    private string openedLessonNumStr = "OpenedLessonNum";
    private string openedLevelNumStr = "OpenedLevelNum";
    private string isGameOutedStr = "IsGameOuted";
    private string isVideoToGameStr = "IsVideoToGame";
    private string isGameOutNeedToVideoStr = "IsGameOutNeedToVideo";
    private string videoPartBUrlStr = "VideoPartBUrl";
    private string scanModeStr = "ScanMode";
    /// <summary>
    /// Names the PlayerPrefs key whose value must be "true", together with at least one webcam
    /// device, before the scan camera is opened.
    /// </summary>
    private string LeTVCameraCheckStr = "IsLetvCameraFound";
    #endregion

    #region 来自CloudHandle的信息
    /// <summary>
    /// Component at index 2 on the GameObject named GameCloudHandle; it stays null when that object
    /// is absent, and both messages sent to it are guarded by a null check.
    /// </summary>
    private Component gameCloudHandle;
    #endregion

    #region GameObjectParts
    /// <summary>
    /// Scene references set in the inspector; GetGameObjectFromManager may overwrite any of them
    /// with the same-named public fields of the manager component.
    /// </summary>
    public GameObject canvas, startBtn, particleSys, scanBtn, scanCamera, againBtn, againPage_BackBtn, quitBtn,
                        cancelBtn, scanPlane, quitPage, againPage, selectImg, loadingImg, selectBtn, startImg, game1Logo,
                        targetPlane;
    public AudioSource bgmAudioSource, gameStartAudioSource, scanOutAudioSource;
    public Sprite[] selectImgSprite;
    public Material modeMat1, modeMat2, modeMat3, modeMat4, wallMat1, wallMat2, wallMat3, wallMat4, targetColorMat;
    public Texture[] templetTexture;
    public AudioClip[] aniSounds;
    public string ResDownLoadPath, ddGuideModelPath;

    private GameObject[] gameObjArray;
    private GameObject model, ddGuideModel;
    private Animator ddGuideAnimator;
    /// <summary>
    /// fullPathHash of the Animator state handled last; GameAnimatorControll runs its per-state
    /// actions only when the hash changes.
    /// </summary>
    private int tempAniStateInt;
    private AudioClip tempAudioClip;
    public string[] aniMotions;
    public GameObject camerLostImg, scanTechmode, guideImg;
    public AudioSource pastEffectAS, NextBtnAudio, SelectBtnAudio;
    /// <summary>
    /// Update skips animation, input and selection handling while this is false;
    /// GetGameObjectFromManager and both bundle-loading branches set it to true.
    /// </summary>
    public bool loadingFinished;
    /// <summary>
    /// Async scene load created only by Loading; when it is non-null, LoadingSliderChange drives
    /// the slider from it and releases scene activation.
    /// </summary>
    private AsyncOperation op;
    public GameObject scanModeBtn, scanTipsImg;
    public Sprite[] scanModeImgSprite;
    /// <summary>
    /// Original mainTexture of modeMat1 to modeMat4, saved the first time GetTexture replaces it
    /// and put back by OnDisable; UnloadResources treats a non-null value as the sign that the
    /// material holds a captured texture.
    /// </summary>
    private Texture Mat1Texture, Mat2Texture, Mat3Texture, Mat4Texture;
    private UnityEngine.Object resources, modelPreb;
    /// <summary>
    /// Most recent captured texture passed to GetTexture; destroyed by UnloadResources.
    /// </summary>
    private Texture2D tex;
    private AudioSource aniAudioPlayer;
    #endregion

    #region var group one
    /// <summary>
    /// Scan-step flags. Every if/else chain tests them from mode1 to mode5, so the lowest flag that
    /// is set decides the step.
    /// </summary>
    bool mode1, mode2, mode3, mode4, mode5;
    int order;
    /// <summary>
    /// Play count reported on exit; AgainButtonEnter and OutGameAndUpdateGamePlayTime each add one.
    /// </summary>
    int gamePlayTimes;
    int openedLessonNum;
    int openedLevelNum;
    bool isVideoToGame;
    System.DateTime startPlayTime;
    System.TimeSpan durTimes;
    #endregion

    #region var group two
    /// <summary>
    /// Seconds since the last accepted confirm key or button handler; InputDetect ignores confirm
    /// keys until this exceeds 1.
    /// </summary>
    float buttonUpTime = 0.0f;
    bool isFirstPlay;
    bool isGame2FristPlay;
    WebCamTexture cameraTexture = null;
    /// <summary>
    /// Remembered selections: one for the selection-change sound, one restored when the quit page
    /// closes, and one restored by Update when the EventSystem loses its selection.
    /// </summary>
    GameObject tempSelectGoForAudio, tempSelectGoForQuit, tempSelectGoForSharpTV;

    AnimatorStateInfo gameAniState;
    EventSystem es;
    #endregion

    #region var group three
    /// <summary>
    /// When true, assets come from Resources through LoadingGameResource; otherwise they are
    /// downloaded as asset bundles.
    /// </summary>
    public bool test;
    #endregion

    #region var group four
    /// <summary>
    /// Download handles for the lesson bundle and the guide bundle; their progress also caps the
    /// loading slider.
    /// </summary>
    private WWW resBundle;
    private WWW ddGMbundle;
    private float ResLoadingProgress;
    public Slider loadingSlider;


    #endregion

    /// <summary>
    /// Reads the lesson and level numbers and the video flag from PlayerPrefs. Only a non-video
    /// start sets mode1, so a video start begins with no step flag set. Manager fields are copied
    /// before loading starts because the bundle coroutines read ResDownLoadPath and
    /// ddGuideModelPath. The timeout coroutine is started by name so that the name-based
    /// StopCoroutine calls can end it.
    /// </summary>
    void Start()
    {
        // Keeps the screen awake for the whole game.
        Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
        openedLessonNum = PlayerPrefs.GetInt(openedLessonNumStr);
        openedLevelNum = PlayerPrefs.GetInt(openedLevelNumStr);
        startPlayTime = System.DateTime.Now;
        if (PlayerPrefs.GetString(isVideoToGameStr) == "true")//是视频进来的
        {
            isVideoToGame = true;
        }
        else
        {
            mode1 = true;
        }
        // Found by name; Update, InputDetect and the button handlers use it for all selection
        // handling.
        es = GameObject.Find("EventSystem").GetComponent<EventSystem>();
        if (test)
        {
            GetGameObjectFromManager();//来自GameObject管理器的所有信息
            StartCoroutine(LoadingGameResource());
        }
        else
        {
            GetGameObjectFromManager();
            StartCoroutine(LoadingDDModelFromAssetBundle());
        }
        // Runs after the loading coroutines are started. Each has already reached its first yield
        // without touching templetTexture, aniSounds or aniMotions, so the fresh arrays made here
        // are the ones the loaders fill.
        InitialGameObject();
        aniAudioPlayer = this.gameObject.GetComponent<AudioSource>();
        if (GameObject.Find("GameCloudHandle") != null)
        {
            // Takes the third component by position on that object, so the order of components
            // there matters.
            gameCloudHandle = GameObject.Find("GameCloudHandle").GetComponents<Component>()[2];
        }
        StartCoroutine(BGMAudioSourcePlay());
        isFirstPlay = true;
        scanTechmode.SetActive(false);
        StartCoroutine("LoadingTimeOut");
    }
   
    /// <summary>
    /// The slider is updated every frame, even before loading completes. After loading, if a click
    /// or other input leaves the EventSystem with nothing selected, the selection remembered last
    /// frame is restored so keyboard and remote navigation keeps a target.
    /// </summary>
    private void Update()
    {
        LoadingSliderChange();
        if (!loadingFinished)
        {
            return;
        }
        GameAnimatorControll();
        InputDetect();
        if (quitPage.activeSelf || againPage.activeSelf)
        {
            BtnAudioPlay();
        }
        if (es.currentSelectedGameObject == null)
        {
            es.SetSelectedGameObject(tempSelectGoForSharpTV);
        }
        tempSelectGoForSharpTV = es.currentSelectedGameObject;
    }

    #region 类方法
    //进入游戏后的加载界面Slider
    void LoadingSliderChange()
    {
        // With a scene load pending, the slider climbs one unit per second while it is at or below
        // both 0.9 and op.progress, then climbs freely to 1, and at 1 releases scene activation.
        // Without one, it climbs three units per second up to the summed progress of both
        // downloads plus 1. For example, both downloads at 0.5 cap it near 2.0; maxValue caps it
        // overall.
        if (loadingSlider == null)
        {
            return;
        }
        if (op != null)
        {
            if (!op.isDone)
            {
                if (loadingSlider.value <= 0.9f)
                {
                    if (loadingSlider.value <= op.progress)
                    {
                        loadingSlider.value += Time.deltaTime;
                    }
                }
                else if (loadingSlider.value < 1f)
                {
                    loadingSlider.value += Time.deltaTime;
                }
                else
                {
                    op.allowSceneActivation = true;
                }
            }
        }
        else
        {
            if (!test && resBundle != null && ddGMbundle != null && loadingSlider.value <= (resBundle.progress + ddGMbundle.progress + 1) && loadingSlider.value < loadingSlider.maxValue)
            {
                loadingSlider.value += Time.deltaTime * 3f;
            }
        }
    }

    /// <summary>
    /// Shows the scan camera and the scan-mode button. A missing preference reads as an empty
    /// string and is stored as "Auto". Sprite index 0 with its Animator enabled means Auto, and
    /// index 1 means Manual, matching how both loaders fill scanModeImgSprite.
    /// </summary>
    public void OpenCamera()
    {
        guideImg.SetActive(false);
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
        scanCamera.SetActive(true);
        scanBtn.SetActive(false);
    }

    /// <summary>
    /// Stopping the coroutine by name cancels a pending six-second auto-start. The cloud component,
    /// when present, is then asked for the play count.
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
    /// Resetting buttonUpTime makes InputDetect ignore confirm keys for the next second. Without a
    /// webcam or the camera-check preference, the camera-lost image is shown and selected, and its
    /// click leads back out. Otherwise both models play "out", whose end GameAnimatorControll uses
    /// to advance the scan step, and the camera opens.
    /// </summary>
    public void ScanButtonEnter()
    {
        buttonUpTime = 0;
        if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(LeTVCameraCheckStr) != "true")//未识别前置摄像头
        {
            SetActiveAndSelected(camerLostImg, true, true);
        }
        else
        {
            guideImg.SetActive(false);
            model.GetComponent<Animator>().SetTrigger("out");
            ddGuideAnimator.SetTrigger("out");
            aniAudioPlayer.Stop();
            OpenCamera();
        }

    }

    /// <summary>
    /// Returns the selection to what lay under the quit or again page: startBtn on the start
    /// screen, or scanBtn when visible. scanBtn is checked second, so it wins if both show.
    /// Otherwise the selection saved when the quit page opened is restored.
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
    /// Restarts the step sequence at mode1. mode5 may still be set from the last round, but every
    /// chain tests mode1 first, so the restart takes effect; the "again" trigger replays the model
    /// animation.
    /// </summary>
    public void AgainButtonEnter()
    {
        againPage.SetActive(false);
        mode4 = false;
        mode1 = true;
        gamePlayTimes += 1;
        model.GetComponent<Animator>().SetTrigger("again");
    }

    /// <summary>
    /// Leaves the game. StopAllCoroutines ends loading, the timeout and any pending delayed
    /// actions, and the outed flag is stored. If the camera is showing, the live webcam texture on
    /// scanPlane is stopped. The loading image covers the screen while OutGameAndUpdateGamePlayTime
    /// unloads and reports.
    /// </summary>
    public void BackButtonEnter()
    {
        StopAllCoroutines();
        PlayerPrefs.SetInt(isGameOutedStr, 1);
        StartCoroutine(UnloadResources());
        if (scanCamera.activeSelf)
        {
            WebCamTexture tempCameraTexture = scanPlane.GetComponent<MeshRenderer>().material.mainTexture as WebCamTexture;
            tempCameraTexture.Stop();
            scanPlane.SetActive(false);
        }

        quitPage.SetActive(false);
        loadingImg.SetActive(true);
        loadingSlider.gameObject.SetActive(false);
        StartCoroutine(OutGameAndUpdateGamePlayTime());
    }
    /// <summary>
    /// Waits for a full unload before measuring and reporting, and adds one to the play count. The
    /// receiver gets an object array in the order lesson number, TimeSpan, play count. For example,
    /// one Again press followed by quitting reports 2.
    /// </summary>
    private IEnumerator OutGameAndUpdateGamePlayTime()
    {
        yield return StartCoroutine(UnloadResources());
        // startPlayTime is set on entering the game and reset when the start button is pressed,
        // so the duration is measured from the later of the two.
        durTimes = DateTime.Now - startPlayTime;
        gamePlayTimes += 1;

        object[] msgValue = {
                                openedLessonNum,
                                durTimes,
                                gamePlayTimes
                            };
        if (gameCloudHandle != null)
        {
            gameCloudHandle.gameObject.SendMessage("OutGameAndUpdateGamePlayTime", msgValue);
        }
    }
    /// <summary>
    /// Toggles the scan mode: "Manual" becomes "Auto", and any other value becomes "Manual". The
    /// preference, scanPlane (via SendMessage) and the button sprite are updated together. The
    /// button's Animator, which OpenCamera enables only in Auto mode, is switched off on the first
    /// press.
    /// </summary>
    private void scanModeBtnEnter()
    {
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
    /// <summary>
    /// Ducks the background music to 0.1 while a talk clip plays, then raises it by 0.001 per frame
    /// until it passes 0.25, which takes about 150 frames. model is null until a loader
    /// instantiates it, so state handling waits while the ducking still runs.
    /// </summary>
    void GameAnimatorControll()
    {
        if (aniAudioPlayer.isPlaying)
        {
            bgmAudioSource.volume = 0.1f;
        }
        else if (bgmAudioSource.volume <= 0.25f)
        {
            bgmAudioSource.volume += 0.001f;
        }

        if (model == null)
        {
            return;
        }

        gameAniState = model.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
        // The "out" state counts as finished once normalizedTime passes 1.1, that is 110 percent
        // of its length. Both models are hidden and the step flags advance one place. Each step
        // loads templetTexture[n] onto targetPlane and tells scanPlane the index as a string;
        // mode4 moves to mode5 with index 3. A video start, with no flag set, jumps to mode2 with
        // index 0.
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
                if (templetTexture[1] != null)
                {
                    targetPlane.GetComponent<MeshRenderer>().material.mainTexture = templetTexture[1];
                    scanPlane.SendMessage("TempletTextureChanged", "1");
                }
            }
            else if (mode3)
            {
                mode3 = false;
                mode4 = true;
                if (templetTexture[2] != null)
                {
                    targetPlane.GetComponent<MeshRenderer>().material.mainTexture = templetTexture[2];
                    scanPlane.SendMessage("TempletTextureChanged", "2");
                }
            }
            else if (mode4)
            {
                mode4 = false;
                mode5 = true;
                if (templetTexture[3] != null)
                {
                    targetPlane.GetComponent<MeshRenderer>().material.mainTexture = templetTexture[3];
                    scanPlane.SendMessage("TempletTextureChanged", "3");
                }
            }
            else if (isVideoToGame)
            {
                mode2 = true;
                if (templetTexture[0] != null)
                {
                    targetPlane.GetComponent<MeshRenderer>().material.mainTexture = templetTexture[0];
                    scanPlane.SendMessage("TempletTextureChanged", "0");
                }
            }

        }
        // Everything below runs once per state entry. Returning while the hash is unchanged keeps
        // clips, triggers and coroutines from being restarted every frame.
        if (tempAniStateInt == gameAniState.fullPathHash)
        {
            return;
        }
        // aniMotions and aniSounds share indexes. Entering "saochu1", at index 1, plays
        // aniSounds[1], which is the Talk2 clip loaded for the lesson. Empty slots are skipped.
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
        // At the "crossroad" state, the trigger named after the lowest set step flag chooses the
        // next branch of the model's state machine.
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
        // Schedules StartButtonEnter six seconds after "dengdaikaishi" is entered, unless the
        // start button is pressed first and stops it.
        if (gameAniState.IsName("dengdaikaishi"))
        {
            StartCoroutine("WaitForStartGame", 6f);
        }
        else if (gameAniState.IsName("jieshao"))
        {
            if (isFirstPlay)
            {
                isFirstPlay = false;
            }
            if (!bgmAudioSource.isPlaying)
            {
                bgmAudioSource.Play();
            }
            StartCoroutine(ButtonAriseIE(1f, scanBtn, true));
        }
        else if (gameAniState.IsName("dengdaisaomiao1") || gameAniState.IsName("dengdaisaomiao2") || gameAniState.IsName("dengdaisaomiao3"))
        {
            // Each waiting state shows the guide image. Only the first also shows the guide model
            // and fires the trigger named by the lesson number, for example "3" for lesson 3.
            guideImg.SetActive(true);
            if (gameAniState.IsName("dengdaisaomiao1"))
            {
                ddGuideModel.SetActive(true);
                ddGuideAnimator.SetTrigger(openedLessonNum.ToString());
            }
        }
        else if (gameAniState.IsName("saochu1") || gameAniState.IsName("saochu2"))
        {
            // scanBtn reappears and is selected once the current state's length has passed.
            StartCoroutine(ButtonAriseIE(gameAniState.length, scanBtn, true));
        }
        else if (gameAniState.IsName("jieshu"))//结束
        {
            // At "jieshu", a video start goes out to the video after the state's length. Otherwise
            // scanBtn is hidden, and after the same delay the again page appears with its Again
            // button selected.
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

        tempAniStateInt = gameAniState.fullPathHash;
    }

    /// <summary>
    /// Reads keys once per frame. Returns inside the key branches skip the buttonUpTime increment
    /// at the end for that frame. Confirm keys are accepted only after more than one second has
    /// passed since the last accepted press or button handler.
    /// </summary>
    void InputDetect()
    {
        //两个Dpad中间 手柄  两个按键同样作用  
        if (Input.GetKeyUp(KeyCode.JoystickButton0)
            || Input.GetKeyUp(KeyCode.L)
            || Input.GetKeyUp(DPAD_CENTER)
            || Input.GetKeyUp(SharpDPAD_CENTER))
        {
            // With the scan camera open and no quit page, a confirm key is consumed here. In
            // Manual mode with the tips hidden, it hides the mode button and sends YaoKongQiEnter
            // to scanPlane, as ManualTakePhoto does; in Auto mode the key is swallowed with no
            // action.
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

        // Either arrow key clicks the scan-mode button while the camera is open and no quit page
        // shows, toggling between Auto and Manual.
        if (Input.GetKeyUp(KeyCode.LeftArrow)
            || Input.GetKeyUp(KeyCode.RightArrow))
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

        //两个Dpad中间 手柄  两个按键同样作用  
        else if (Input.GetKeyUp(DPAD_CENTER)
                    || Input.GetKeyUp(SharpDPAD_CENTER)
                    || Input.GetKeyUp(KeyCode.L))
        {

            // A confirm key clicks the selected object's Button, but only when that object and its
            // parent are active. This branch is reached only when no arrow key was released this
            // frame, and the selected object must carry a Button component.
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

        // Escape is handled by priority. It is ignored while loading or on the again page, and it
        // backs out from the camera-lost image. It closes an open quit page and restores the saved
        // selection; otherwise it opens the quit page with Cancel selected.
        if (Input.GetKeyUp(KeyCode.Escape))//退出游戏
        {
            if (loadingImg.activeSelf)
            {
                return;
            }
            else if (camerLostImg.activeSelf)
            {
                BackButtonEnter();
                return;
            }
            else if (quitPage.activeSelf)
            {
                quitPage.SetActive(false);
                es.SetSelectedGameObject(tempSelectGoForQuit);
                return;
            }
            else if (againPage.activeSelf)
            {
                return;
            }
            else
            {
                tempSelectGoForQuit = es.currentSelectedGameObject;
                quitPage.SetActive(true);
                es.SetSelectedGameObject(cancelBtn);
            }

        }
        // Reached only when no branch returned early, so the debounce timer also pauses for any
        // frame that returned.
        buttonUpTime += Time.deltaTime;
    }

    /// <summary>
    /// Button entry for a manual capture; unlike the key path, it does not check the scan mode.
    /// </summary>
    public void ManualTakePhoto()
    {
        if (scanCamera.activeSelf && !quitPage.activeSelf && !scanTipsImg.activeSelf)
        {
            scanModeBtn.SetActive(false);
            scanPlane.SendMessage("YaoKongQiEnter");

        }
    }


    /// <summary>
    /// Called from Update only while the quit or again page is open. It plays the move sound
    /// whenever the selection differs from the last one seen here.
    /// </summary>
    void BtnAudioPlay()
    {
        if (tempSelectGoForAudio != es.currentSelectedGameObject)
        {
            NextBtnAudio.Play();
        }
        tempSelectGoForAudio = es.currentSelectedGameObject;
    }
    /// <summary>
    /// Receives a captured texture and paints it onto the current step's materials. Steps run one
    /// behind the flags: mode2 paints modeMat1, mode3 paints modeMat2, and so on up to mode5
    /// painting modeMat4, because the flag advanced when "out" ended. The first original texture of
    /// each model material is kept for OnDisable, and a missing wall material falls back to
    /// wallMat1. With no step flag set, nothing is painted and only CapTarget runs.
    /// </summary>
    public void GetTexture(Texture2D wt)
    {
        tex = wt;
        if (mode2)
        {
            if (modeMat1.mainTexture != null && Mat1Texture == null)
            {
                Mat1Texture = modeMat1.mainTexture;
            }
            modeMat1.mainTexture = tex;
            wallMat1.mainTexture = tex;
        }
        else if (mode3)
        {
            if (modeMat2.mainTexture != null && Mat2Texture == null)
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
            if (modeMat3.mainTexture != null && Mat3Texture == null)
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
            if (modeMat4.mainTexture != null && Mat4Texture == null)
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
    /// After the delay, closes the quit page unless the target is the quit page, Cancel or Again.
    /// It then shows the target and selects it when set is true.
    /// </summary>
    private IEnumerator ButtonAriseIE(float sec, GameObject go, bool @set)
    {
        yield return new WaitForSeconds(sec);
        if (quitPage.activeSelf && go != quitPage && go != cancelBtn && go != againBtn)
        {
            quitPage.SetActive(false);
        }
        go.SetActive(true);
        if (@set && es.currentSelectedGameObject != go)
        {
            es.SetSelectedGameObject(go);
        }
    }

    /// <summary>
    /// Selects go only if it really is active after the change, so a call with isActive false never
    /// moves the selection.
    /// </summary>
    private void SetActiveAndSelected(GameObject go, bool isActive, bool isSelected)
    {
        go.SetActive(isActive);
        if (isSelected && go.activeSelf)
        {
            es.SetSelectedGameObject(go);
        }
    }
    /// <summary>
    /// Public entry that runs CapTarget without painting a texture.
    /// </summary>
    public void CaputrueTarget()
    {
        StartCoroutine(CapTarget());
    }

    /// <summary>
    /// Puts back the original textures saved by GetTexture, so the model materials no longer
    /// reference captured textures once this component is disabled.
    /// </summary>
    private void OnDisable()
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

    /// <summary>
    /// Reads the JSON text asset Video/VideoURL and plays the URL stored under the key FOUNDURL
    /// plus the lesson number, for example FOUNDURL2 for lesson 2. The movie plays full screen with
    /// hidden controls. Reached only through WaitForPlayVideo.
    /// </summary>
    void PlayingMovieOnUnityMoviePlayer()//调用Unity自带的Movieplayer播放演示视频
    {
        string @string;
        JsonData jD = JsonMapper.ToObject(Resources.Load("Video/VideoURL").ToString());
        @string = jD["FOUNDURL" + PlayerPrefs.GetInt(openedLessonNumStr).ToString()].ToString();
        Handheld.PlayFullScreenMovie(@string, Color.black, FullScreenMovieControlMode.Hidden,
            FullScreenMovieScalingMode.AspectFit);
        return;
    }

    /// <summary>
    /// Copies every public field of the GameObjectManager component onto the public field of the
    /// same name here; if several components match, the last one wins. The two path fields are
    /// copied only when the manager's value is not empty, keeping the inspector value otherwise.
    /// All other matching fields are overwritten, even with null. The component must exist, or the
    /// GetType call on the null reference throws.
    /// </summary>
    private void GetGameObjectFromManager()
    {
        foreach (Component gc in this.GetComponents<Component>())
        {
            if (gc.GetType().Name == "GameObjectManager")
            {
                gameObjectManagerComp = gc;
            }
        }
        foreach (FieldInfo fi in gameObjectManagerComp.GetType().GetFields())
        {
            foreach (FieldInfo fi2 in this.GetType().GetFields())
            {
                if (fi.Name == fi2.Name)
                {
                    if (fi.Name == "ResDownLoadPath" || fi.Name == "ddGuideModelPath")
                    {
                        if (fi.GetValue(gameObjectManagerComp).ToString() != string.Empty)
                        {
                            fi2.SetValue(this, fi.GetValue(gameObjectManagerComp));
                        }
                    }
                    else
                    {
                        fi2.SetValue(this, fi.GetValue(gameObjectManagerComp));
                    }
                }
            }
        }
        loadingFinished = true;
    }

    /// <summary>
    /// Wires each button to its handler; the two back buttons and the camera-lost image all lead to
    /// BackButtonEnter. The arrays are recreated with six slots, discarding any copied from the
    /// manager. aniMotions lists the states in the same order as the Talk clips, so index 0,
    /// "jieshao", goes with Talk1.
    /// </summary>
    private void InitialGameObject()
    {
        startBtn.GetComponent<Button>().onClick.AddListener(() => StartButtonEnter());
        scanBtn.GetComponent<Button>().onClick.AddListener(() => ScanButtonEnter());
        againBtn.GetComponent<Button>().onClick.AddListener(() => AgainButtonEnter());
        quitBtn.GetComponent<Button>().onClick.AddListener(() => BackButtonEnter());
        cancelBtn.GetComponent<Button>().onClick.AddListener(() => CancelBtnEnter());
        againPage_BackBtn.GetComponent<Button>().onClick.AddListener(() => BackButtonEnter());
        camerLostImg.GetComponent<Button>().onClick.AddListener(() => BackButtonEnter());
        templetTexture = new Texture[6];
        selectImgSprite = new Sprite[6];
        aniSounds = new AudioClip[6];
        aniMotions = new string[6] { "jieshao", "saochu1", "saochu2", "saochu3", "jieshu", "jieshao2" };
    }

    /// <summary>
    /// Starts the Android video activity through the StartActivity1 method of the current Unity
    /// activity. Outside version "1.0", the URL carries a "*objname*" marker followed by this
    /// object's name.
    /// </summary>
    public void BtnToAndroidVideoViwe(string Url)
    {
        //versionName 如果为1.0则是开发环境
        if (UnityEngine.Application.version != "1.0")
        {
            Url = Url + "*objname*" + gameObject.name;
        }

        AndroidJavaClass jc = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
        jo.Call("StartActivity1", new object[1] { Url });
    }



    /// <summary>
    /// For a scene other than 1, begins an async load with activation held back. After one second
    /// it releases activation.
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

    /// <summary>
    /// Shows the model again, which GameAnimatorControll hid at the end of "out", and plays the
    /// paste sound 0.3 seconds later. After a zero-second wait of at least one frame, it closes the
    /// camera and the mode button.
    /// </summary>
    IEnumerator CapTarget()
    {
        model.SetActive(true);
        yield return new WaitForSeconds(0.3f);
        pastEffectAS.Play();
        yield return new WaitForSeconds(0f);
        scanCamera.SetActive(false);
        scanModeBtn.SetActive(false);
    }

    /// <summary>
    /// Starts the background music five seconds after Start, independent of the loaders, which may
    /// assign its clip later.
    /// </summary>
    IEnumerator BGMAudioSourcePlay()
    {
        yield return new WaitForSeconds(5f);
        bgmAudioSource.Play();
    }
    /// <summary>
    /// Plays the scan-out sound after a delay, but only if a clip is set; only the Resources loader
    /// assigns one.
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
    /// Clears the selection for sec seconds, then selects go.
    /// </summary>
    IEnumerator WaitForChangeSelectBtn(GameObject go, int sec)
    {
        es.SetSelectedGameObject(null);
        yield return new WaitForSeconds(sec);
        es.SetSelectedGameObject(go);
    }

    /// <summary>
    /// Resources version of the model loads: first the guide model, then the lesson model at
    /// Game/&lt;n&gt;/model/game&lt;n&gt;model, for example Game/2/model/game2model.
    /// </summary>
    IEnumerator LoadingModel()
    {
        modelPreb = Resources.Load("Game/DanDanGuide/DanDanGuideModel", typeof(GameObject));
        ddGuideModel = Instantiate(modelPreb) as GameObject;
        modelPreb = null;
        yield return new WaitForSeconds(0f);

        modelPreb = Resources.Load("Game/" + openedLessonNum + "/model/game" + openedLessonNum + "model", typeof(GameObject));
        model = Instantiate(modelPreb) as GameObject;
        modelPreb = null;
    }

    /// <summary>
    /// Downloads the guide bundle, cached under version 1. On error, the outed flag is stored and
    /// scene 0 is loaded. Otherwise it creates the guide model, the scan-mode button, the tips
    /// image and the two mode sprites ("on" at index 0 for Auto, "off" at index 1 for Manual),
    /// yielding a frame between steps. It then releases the bundle with Unload(false), which keeps
    /// these objects, and chains to the lesson bundle.
    /// </summary>
    IEnumerator LoadingDDModelFromAssetBundle()
    {
        ddGMbundle = WWW.LoadFromCacheOrDownload(ddGuideModelPath, 1);
        yield return ddGMbundle;//等待下载结果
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
            // Both UI objects go to sibling index 7 under the canvas, which fixes their draw order
            // among the canvas children.
            scanModeBtn.transform.SetSiblingIndex(7);
            scanModeBtn.GetComponent<RectTransform>().anchoredPosition = new Vector3(267.9f, -115.9f, 0);
            scanModeBtn.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
            scanModeBtn.GetComponent<Button>().onClick.AddListener(() => scanModeBtnEnter());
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
            ddGMbundle.assetBundle.Unload(false);

            StartCoroutine(LoadingModelFromAssetBundle());
        }
    }

    IEnumerator LoadingModelFromAssetBundle()
    {
        // With an empty download path, nothing loads and the loading image stays, so
        // LoadingTimeOut later returns to scene 0.
        if (ResDownLoadPath == string.Empty)
        {
            yield break;
        }

        resBundle = WWW.LoadFromCacheOrDownload(ResDownLoadPath, 1);
        yield return resBundle;//等待下载结果
        if (resBundle.error != null)
        {
            Debug.Log("加载 出错");
            PlayerPrefs.SetInt(isGameOutedStr, 1);
            SceneManager.LoadScene(0);
            yield break;
        }
        if (resBundle.isDone)
        {
            // Normal start: the first-screen assets (start audio, background, logo, Talk1 and the
            // first template) load first. The start image then appears and the loading screen
            // closes before the rest streams in. Asset names end in the lesson number, for example
            // templet1_3 and game3model for lesson 3.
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

                AssetBundleRequest req = resBundle.assetBundle.LoadAssetAsync("Talk1_" + openedLessonNum, typeof(AudioClip));
                yield return req;
                resources = req.asset;
                aniSounds[0] = resources as AudioClip;
                resources = null;
                yield return null;

                resources = resBundle.assetBundle.LoadAsset("templet1_" + openedLessonNum, typeof(Texture));
                yield return null;
                templetTexture[0] = resources as Texture;
                resources = null;
                yield return null;
                targetPlane.GetComponent<MeshRenderer>().material.mainTexture = templetTexture[0];

                startImg.SetActive(true);
                gameStartAudioSource.Play();
                yield return null;

                loadingFinished = true;

                yield return null;
                loadingImg.SetActive(false);
                // Stopped by name, matching the name used in Start. The game is playable from here
                // while loading continues.
                StopCoroutine("LoadingTimeOut");

                req = resBundle.assetBundle.LoadAssetAsync("game" + openedLessonNum + "model", typeof(GameObject));
                yield return req;
                modelPreb = req.asset;
                model = Instantiate(modelPreb) as GameObject;
                yield return null;
                modelPreb = null;

                req = resBundle.assetBundle.LoadAssetAsync("BGM" + openedLessonNum, typeof(AudioClip));
                yield return req;
                resources = req.asset;
                bgmAudioSource.clip = resources as AudioClip;
                resources = null;
                yield return null;

                resources = resBundle.assetBundle.LoadAsset("templet2_" + openedLessonNum, typeof(Texture));
                yield return null;
                templetTexture[1] = resources as Texture;
                resources = null;
                yield return null;

                resources = resBundle.assetBundle.LoadAsset("templet3_" + openedLessonNum, typeof(Texture));
                yield return null;
                templetTexture[2] = resources as Texture;
                resources = null;
                yield return null;

                resources = resBundle.assetBundle.LoadAsset("templet4_" + openedLessonNum, typeof(Texture));
                yield return null;
                templetTexture[3] = resources as Texture;
                resources = null;
                yield return null;

                resources = resBundle.assetBundle.LoadAsset("Mat1_" + openedLessonNum, typeof(Material));
                modeMat1 = resources as Material;
                resources = null;
                yield return resources;

                resources = resBundle.assetBundle.LoadAsset("Mat2_" + openedLessonNum, typeof(Material));
                modeMat2 = resources as Material;
                resources = null;
                yield return resources;

                resources = resBundle.assetBundle.LoadAsset("Mat3_" + openedLessonNum, typeof(Material));
                modeMat3 = resources as Material;
                resources = null;
                yield return resources;

                resources = resBundle.assetBundle.LoadAsset("Mat4_" + openedLessonNum, typeof(Material));
                modeMat4 = resources as Material;
                resources = null;
                yield return resources;

                resources = resBundle.assetBundle.LoadAsset("WallMat1_" + openedLessonNum, typeof(Material));
                wallMat1 = resources as Material;
                resources = null;

                resources = resBundle.assetBundle.LoadAsset("WallMat2_" + openedLessonNum, typeof(Material));
                wallMat2 = resources as Material;
                resources = null;

                resources = resBundle.assetBundle.LoadAsset("WallMat3_" + openedLessonNum, typeof(Material));
                wallMat3 = resources as Material;
                resources = null;

                resources = resBundle.assetBundle.LoadAsset("WallMat4_" + openedLessonNum, typeof(Material));
                wallMat4 = resources as Material;
                resources = null;
                yield return resources;


                req = resBundle.assetBundle.LoadAssetAsync("Talk2_" + openedLessonNum, typeof(AudioClip));
                yield return req;
                resources = req.asset;
                aniSounds[1] = resources as AudioClip;
                resources = null;
                yield return null;
                req = resBundle.assetBundle.LoadAssetAsync("Talk3_" + openedLessonNum, typeof(AudioClip));
                yield return req;
                resources = req.asset;
                aniSounds[2] = resources as AudioClip;
                resources = null;
                yield return null;
                req = resBundle.assetBundle.LoadAssetAsync("Talk4_" + openedLessonNum, typeof(AudioClip));
                yield return req;
                resources = req.asset;
                aniSounds[3] = resources as AudioClip;
                resources = null;
                yield return null;
            }
            else
            {
                // Video start: the camera check comes first, and if it fails, loading stops with
                // the camera-lost image shown. Otherwise the camera opens at once, and only the
                // assets for the first capture (templet1, Talk2, Mat1, WallMat1 and the model)
                // load before the loading screen closes.
                if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(LeTVCameraCheckStr) != "true")//未识别前置摄像头
                {
                    SetActiveAndSelected(camerLostImg, true, true);
                    yield break;
                }
                else
                {
                    OpenCamera();
                }
                yield return null;

                resources = resBundle.assetBundle.LoadAsset("templet1_" + openedLessonNum, typeof(Texture));
                templetTexture[0] = resources as Texture;
                resources = null;
                targetPlane.GetComponent<MeshRenderer>().material.mainTexture = templetTexture[0];

                yield return null;
                scanCamera.SetActive(true);
                scanBtn.SetActive(false);
                yield return null;

                AssetBundleRequest req = resBundle.assetBundle.LoadAssetAsync("Talk2_" + openedLessonNum, typeof(AudioClip));
                yield return req;
                resources = req.asset;
                aniSounds[1] = resources as AudioClip;
                resources = null;
                yield return null;

                resources = resBundle.assetBundle.LoadAsset("Mat1_" + openedLessonNum, typeof(Material));
                modeMat1 = resources as Material;
                resources = null;
                yield return null;

                resources = resBundle.assetBundle.LoadAsset("WallMat1_" + openedLessonNum, typeof(Material));
                wallMat1 = resources as Material;
                resources = null;
                yield return null;

                req = resBundle.assetBundle.LoadAssetAsync("game" + openedLessonNum + "model", typeof(GameObject));
                yield return req;
                modelPreb = req.asset;
                model = Instantiate(modelPreb) as GameObject;
                yield return null;
                modelPreb = null;

                model.GetComponent<Animator>().SetBool(isVideoToGameStr, true);
                loadingFinished = true;
                yield return null;

                loadingImg.SetActive(false);
                StopCoroutine("LoadingTimeOut");

                resources = resBundle.assetBundle.LoadAsset("templet2_" + openedLessonNum, typeof(Texture));
                yield return null;
                templetTexture[1] = resources as Texture;
                resources = null;
                yield return null;

                resources = resBundle.assetBundle.LoadAsset("templet3_" + openedLessonNum, typeof(Texture));
                yield return null;
                templetTexture[2] = resources as Texture;
                resources = null;
                yield return null;

                resources = resBundle.assetBundle.LoadAsset("templet4_" + openedLessonNum, typeof(Texture));
                yield return null;
                templetTexture[3] = resources as Texture;
                resources = null;
                yield return null;

                req = resBundle.assetBundle.LoadAssetAsync("Talk3_" + openedLessonNum, typeof(AudioClip));
                yield return req;
                resources = req.asset;
                aniSounds[2] = resources as AudioClip;
                resources = null;
                yield return null;

                req = resBundle.assetBundle.LoadAssetAsync("Talk4_" + openedLessonNum, typeof(AudioClip));
                yield return req;
                resources = req.asset;
                aniSounds[3] = resources as AudioClip;
                resources = null;
                yield return null;

                req = resBundle.assetBundle.LoadAssetAsync("BGM" + openedLessonNum, typeof(AudioClip));
                yield return req;
                resources = req.asset;
                bgmAudioSource.clip = resources as AudioClip;
                resources = null;
                yield return null;

                resources = resBundle.assetBundle.LoadAsset("Mat2_" + openedLessonNum, typeof(Material));
                modeMat2 = resources as Material;
                resources = null;
                yield return resources;

                resources = resBundle.assetBundle.LoadAsset("Mat3_" + openedLessonNum, typeof(Material));
                modeMat3 = resources as Material;
                resources = null;
                yield return resources;

                resources = resBundle.assetBundle.LoadAsset("Mat4_" + openedLessonNum, typeof(Material));
                modeMat4 = resources as Material;
                resources = null;
                yield return resources;

                resources = resBundle.assetBundle.LoadAsset("WallMat2_" + openedLessonNum, typeof(Material));
                wallMat2 = resources as Material;
                resources = null;

                resources = resBundle.assetBundle.LoadAsset("WallMat3_" + openedLessonNum, typeof(Material));
                wallMat3 = resources as Material;
                resources = null;

                resources = resBundle.assetBundle.LoadAsset("WallMat4_" + openedLessonNum, typeof(Material));
                wallMat4 = resources as Material;
                resources = null;
                yield return resources;
            }
            // Both branches end here. The background music starts if it is not already playing,
            // and the bundle is released with Unload(false), keeping the loaded objects.
            if (!bgmAudioSource.isPlaying)
            {
                bgmAudioSource.Play();
            }

            resBundle.assetBundle.Unload(false);
        }
    }

    /// <summary>
    /// Resources version of all loading, used when test is set. Templates load in order, up to
    /// four, and stop at the first missing one. Talk clips are tried for all six animation slots
    /// and gaps are skipped; select sprites stop at the first gap. Only this loader also loads the
    /// scan-out clip and the target colour texture.
    /// </summary>
    IEnumerator LoadingGameResource()
    {
        yield return StartCoroutine(LoadingModel());
        ddGuideAnimator = ddGuideModel.GetComponent<Animator>();
        yield return new WaitForSeconds(0f);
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
        for (int i = 0; i < 4; i++)
        {
            int j = i + 1;
            resources = Resources.Load("Game/" + openedLessonNum + "/Image/templet" + j + "_" + openedLessonNum, typeof(Texture));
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
        for (int i = 0; i < aniMotions.Length; i++)
        {
            int j = i + 1;
            resources = Resources.Load("Game/" + openedLessonNum + "/Audio/Talk" + j + "_" + openedLessonNum, typeof(AudioClip));
            if (resources != null)
            {
                aniSounds[i] = resources as AudioClip;
                resources = null;
            }
        }
        for (int i = 0; i < 6; i++)
        {
            int j = i + 1;
            resources = Resources.Load("Game/" + openedLessonNum + "/Image/select" + j + "_" + openedLessonNum, typeof(Sprite));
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
        // Builds the same scan-mode button and tips image as the guide bundle path, at the same
        // position and sibling index.
        scanModeBtn = Instantiate(Resources.Load("Game/DanDanGuide/scanModeBtn", typeof(GameObject))) as GameObject;
        scanModeBtn.transform.parent = canvas.transform;
        scanModeBtn.transform.SetSiblingIndex(7);
        scanModeBtn.GetComponent<RectTransform>().anchoredPosition = new Vector3(267.9f, -115.9f, 0);
        scanModeBtn.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
        scanModeBtn.GetComponent<Button>().onClick.AddListener(() => scanModeBtnEnter());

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


        // A normal start shows the start screen. A video start sets the model's video bool and
        // opens the camera; if the camera check fails, it shows the camera-lost image and stops
        // before the loading screen is closed.
        if (!isVideoToGame)
        {
            startImg.SetActive(true);
            gameStartAudioSource.Play();
        }
        else
        {
            model.GetComponent<Animator>().SetBool(isVideoToGameStr, true);
            if (WebCamTexture.devices.Length == 0 || PlayerPrefs.GetString(LeTVCameraCheckStr) != "true")//未识别前置摄像头
            {
                SetActiveAndSelected(camerLostImg, true, true);
                yield break;
            }
            else
            {
                OpenCamera();
            }

        }
        StopCoroutine("LoadingTimeOut");
        loadingImg.SetActive(false);
    }

    /// <summary>
    /// Shows or hides go after the delay.
    /// </summary>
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
    /// Frees runtime textures, one frame apart. A model material's texture is destroyed only when
    /// its original was saved, that is when it holds a captured texture; each present wall
    /// material's texture is destroyed. Then the lesson bundle is released, the last capture and
    /// the model are destroyed, and unused assets are unloaded. OnDisable later puts the original
    /// model textures back.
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
    /// Auto-start timer, started by name from GameAnimatorControll so that StartButtonEnter can
    /// cancel it by name.
    /// </summary>
    IEnumerator WaitForStartGame(float sec)
    {
        yield return new WaitForSeconds(sec);
        StartButtonEnter();
    }

    /// <summary>
    /// Plays the demo movie after a delay.
    /// </summary>
    IEnumerator WaitForPlayVideo(float sec)
    {
        yield return new WaitForSeconds(sec);
        PlayingMovieOnUnityMoviePlayer();
    }

    /// <summary>
    /// After the ending state's length, hands the URL stored under the VideoPartBUrl key to the
    /// Android activity and waits for the end of the frame. In a video start it then stores "true"
    /// under the IsGameOutNeedToVideo key, and finally leaves through BackButtonEnter.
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
    /// Gives loading 117 seconds, then shows a timeout message on the object named messageText.
    /// Three seconds later, 120 seconds in all, it returns to scene 0 if the loading image is still
    /// shown. The loaders stop it once loading ends, and BackButtonEnter stops it when the player
    /// leaves.
    /// </summary>
    IEnumerator LoadingTimeOut()
    {
        yield return new WaitForSeconds(117f);
        GameObject.Find("messageText").GetComponent<Text>().text = "网络连接超时，请稍后重试！";
        yield return new WaitForSeconds(3f);
        if (loadingImg.activeSelf)
        {
            PlayerPrefs.SetInt(isGameOutedStr, 1);
            StartCoroutine(UnloadResources());
            SceneManager.LoadScene(0);
        }
    }
    #endregion
}
