/*
 * Drives a Unity menu flow across three panels: a main screen for picking a type, a showroom that
 * displays one loaded model, and an AR panel. Arrow keys, confirm keys and Escape steer all three.
 * SelectType fills a horizontal strip of thumbnail slots from one of four sprite lists and asks
 * arManager to load the model named after the centre sprite. ShowCurIndexModel then polls until
 * arManager reports the load finished and places that model under GalleryFat. Left and right
 * presses shift the strip by one 203-unit slot, step the shared centre index with wrap-around and
 * request the next model, while BottomUIManager eases the slots each frame and moves the slot
 * leaving one end to the other end. The type index, centre index, shown model and its image-target
 * object are shared by all these paths, so SelectType has to run before any strip input.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using ZXing;
using ZXing.QrCode;
using DG.Tweening;
using UnityEngine.EventSystems;
using System.Collections;

public class UIMainManager : MonoBehaviour {
    public GameObject panel_Main;
    public GameObject panel_ShowRoom;
    public GameObject panel_AR;
    public GameObject GalleryFat;
    public GameObject scanBtn;
    public GameObject BottomUIList;
    /// <summary>
    /// True while the strip's DOTween animation has been played forward; left and right then scroll
    /// the strip instead of rotating the shown model, and a confirm press closes it.
    /// </summary>
    bool showBottomUI = false;
    public GameObject SelectTypeBtn;
    public GameObject[] MainBtns;
    /// <summary>
    /// Current category, mapped in every switch below as 0 weapons, 1 animals, 2 dinosaurs, 3
    /// vehicles; SelectType also copies it into arManager.selectType.
    /// </summary>
    int selectType = 0;
    /// <summary>
    /// Main-panel button for the chosen type, set in SelectType and reselected when Back returns to
    /// the main panel.
    /// </summary>
    GameObject tmpSelectBtn;

    Object objPrefab;
    /// <summary>
    /// Model currently parented under GalleryFat; only ShowCurIndexModel assigns it, and it is
    /// deactivated when replaced or when Back leaves the showroom.
    /// </summary>
    private GameObject curShowModel;

    float timeCount = 0f;
    private bool trigger;
    private bool triggerTemp;
    public GameObject spriteTip;


    public GameObject LoadingPage;
    public ARManager arManager;
    public GameObject[] BottomUIItems;
    /// <summary>
    /// Per-slot destinations for the scroll in progress; Start allocates one entry per slot and
    /// each left or right press refills every entry.
    /// </summary>
    public Vector3[] BottonUIItemsTargetPos;
    /// <summary>
    /// These flags mark a scroll in progress: BottomUIManager eases slots while one is set and
    /// clears it when a slot snaps, and scroll input is ignored until both are false.
    /// </summary>
    bool bottomUIMove_left;
    bool bottomUIMove_right;
    public Sprite[] animal_List;
    public Sprite[] vehicle_List;
    public Sprite[] dinosaur_List;
    public Sprite[] weapon_List;

    /// <summary>
    /// The size and Y-angle arrays are indexed by curSelectCenterIndex, so each needs at least as
    /// many entries as the sprite list of its type.
    /// </summary>
    public float[] galleryDefaultSize_animal;
    public float[] galleryDefaultYaxis_animal;
    public float[] galleryDefaultSize_weapon;
    public float[] galleryDefaultYaxis_weapon;
    public float[] galleryDefaultSize_dinosaur;
    public float[] galleryDefaultYaxis_dinosaur;
    public float[] galleryDefaultSize_vehicle;
    public float[] galleryDefaultYaxis_vehicle;
    Vector3 scaleCurrent;
    /// <summary>
    /// Object found by the shown model's imageTargetName; its TargetHandler plays the sounds tied
    /// to that model and receives it on a confirm press.
    /// </summary>
    private GameObject curSelectModel_ImageTarget;
    private string targetName;
    public GameObject Button_CN;
    public GameObject Button_EN;
    public Image ARScene_title;
    public Sprite[] ARScene_titleSprites;
    /// <summary>
    /// Flips on every confirm press that reaches a shown model, choosing between the Button_CN path
    /// and the Button_EN path below.
    /// </summary>
    bool clickCount = true;

    private bool showRoomModelDelay = false;
    public GameObject showRoomDownArrow;
    public GameObject BottomUIOutLine;
    public Color[] BottomUIOutLineColor;
    /// <summary>
    /// Index into the active sprite list of the thumbnail in the middle slot; stays -1 until
    /// SelectType sets it to 3.
    /// </summary>
    int curSelectCenterIndex = -1;
    public GameObject[] imageTargets;
    AsyncOperation op;

    /// <summary>
    /// Confirm keys polled on release by Update and by the input handler, together with KeyCode.L.
    /// </summary>
    KeyCode DPAD_CENTER = (KeyCode)10;
    KeyCode SharpDPAD_CENTER = KeyCode.A;
    public Text scale;
    public Text rotate;
    public ParticleSystem galleryEffect;

    public GameObject shadowPlane;
    /// <summary>
    /// Clip names that PlayFirstAni and PlaySecondAni pass to the model's Animation component.
    /// </summary>
    string aniClip_01 = "Take 001";
    string aniClip_02 = "Take 0010";
    private void Awake()
    {
        
    }

    // Use this for initialization
    IEnumerator Start()
    {
        // Start runs as a coroutine, so everything here happens 0.2 s after the object starts; the
        // target array is sized to the slot count here, and scroll presses write into it.
        yield return new WaitForSeconds(0.2f);
        BottonUIItemsTargetPos = new Vector3[BottomUIItems.Length];

        // Giving SelectTypeBtn the selection lets the confirm check in Update invoke it without a
        // prior arrow press.
        EventSystem.current.SetSelectedGameObject(SelectTypeBtn);
        // PlayerPrefs.GetInt returns 0 for a missing key, so a first launch takes the normal path;
        // a stored 1 reopens the showroom for the saved type, and writing 0 back limits that to
        // one start.
        if (PlayerPrefs.GetInt("backFromYoldWorldARScene") == 1)
        {
            print("Set Select Type At Start + " + PlayerPrefs.GetInt("ARSceneIndex"));
            SelectType(PlayerPrefs.GetInt("ARSceneIndex"));
            PlayerPrefs.SetInt("backFromYoldWorldARScene", 0);

        }
        else
        {
            
            print("normal start");
            if (splitARScene)
            {
                // On the split path, after 0.7 s the loading page is swapped for the main panel
                // and the start movie plays from the URL stored in PlayerPrefs; CancelOnInput lets
                // input end it.
                yield return new WaitForSeconds(0.7f);
                LoadingPage.SetActive(false);
                panel_Main.SetActive(true);
                Handheld.PlayFullScreenMovie(PlayerPrefs.GetString("YolkWorldStartMovieUrl"), Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);
                yield return new WaitForEndOfFrame();
                // After one frame the background music starts, and SelectTypeBtn is scaled to 1.1
                // with its first child turned on.
                bgm.Play();
                SelectTypeBtn.GetComponent<RectTransform>().localScale = new Vector3(1.1f, 1.1f, 1.1f);
                SelectTypeBtn.transform.GetChild(0).gameObject.SetActive(true);
            }
            else {
                // ImageTrackerControl only waits 0.1 s, so this branch leaves the loading page and
                // panels as they are.
                StartCoroutine(ImageTrackerControl(false));
            }
            
        }
    }
    public bool splitARScene;
    public AudioSource btnAudio;

    // Update is called once per frame
    void Update()
    {

        // Input runs before the strip easing, so a scroll started this frame already takes its
        // first eased step in the same Update.
        ControlByRemoteControllerOrKeyBoard();

        BottomUIManager();

        // On release of a confirm key, the selected button's onClick is invoked unless its parent
        // is named "BottomList", which keeps strip thumbnails from being clicked this way; the
        // input handler above has already seen the same key this frame.
        if (Input.GetKeyUp(DPAD_CENTER) || Input.GetKeyUp(SharpDPAD_CENTER) || Input.GetKeyUp(KeyCode.L))
        {

            if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.transform.parent.name != "BottomList")
            {
                EventSystem.current.currentSelectedGameObject.GetComponent<Button>().onClick.Invoke();
            }
        }



    }

    /// <summary>
    /// While a scroll flag is set, every slot and the outline are eased toward their targets. Lerp
    /// with Time.deltaTime * 2 closes that fraction of the remaining gap per frame, about 3.3% at
    /// 60 fps, so motion slows near the end.
    /// </summary>
    public void BottomUIManager()
    {
        if (bottomUIMove_right)
        {
            BottomUIOutLine.transform.localPosition = Vector3.Lerp(BottomUIOutLine.transform.localPosition, Vector3.zero, Time.deltaTime * 2f);
            for (int i = 0; i < BottomUIItems.Length; i++)
            {
                BottomUIItems[i].transform.localPosition = Vector3.Lerp(BottomUIItems[i].transform.localPosition, BottonUIItemsTargetPos[i], Time.deltaTime * 2f);
                // Easing alone only approaches the target, so a slot within 5 units in x is
                // snapped exactly onto it.
                if (Mathf.Abs(BottomUIItems[i].transform.localPosition.x - BottonUIItemsTargetPos[i].x) < 5f)
                {
                    BottomUIItems[i].transform.localPosition = BottonUIItemsTargetPos[i];

                    // A right scroll pushes the slot at x 609 to 812, past 800, and it is moved to
                    // -609, the free left end; the outline is reset to 0 at the same moment.
                    if (BottomUIItems[i].transform.localPosition.x > 800f)
                    {
                        Debug.Log(11111111111111);
                        BottomUIItems[i].transform.localPosition = new Vector3(-609, 0,0);
                        BottomUIOutLine.transform.localPosition = Vector3.zero;
                        // The recycled left slot shows the sprite three places before the centre,
                        // with one wrap that is enough when the list has at least three sprites.
                        // For example, with 10 sprites and the centre just stepped from 3 to 2,
                        // the index is 2 - 3 = -1, then 9.
                        switch (selectType)
                        {
                            case 0:
                                int tmp = curSelectCenterIndex - 3;
                                if (tmp < 0)
                                {
                                    tmp += weapon_List.Length;
                                }
                                BottomUIItems[i].GetComponent<Image>().sprite = weapon_List[tmp];
                                break;
                            case 1:
                                int tmp2 = curSelectCenterIndex - 3;
                                if (tmp2 < 0)
                                {
                                    tmp2 += animal_List.Length;
                                }
                                Debug.Log("curSelectCenterIndex: " + curSelectCenterIndex + ", tmp: " + tmp2 + ", UIItem: " + i);
                                BottomUIItems[i].GetComponent<Image>().sprite = animal_List[tmp2];
                                break;
                            case 2:
                                int tmp3 = curSelectCenterIndex - 3;
                                if (tmp3 < 0)
                                {
                                    tmp3 += dinosaur_List.Length;
                                }
                                BottomUIItems[i].GetComponent<Image>().sprite = dinosaur_List[tmp3];
                                break;
                            case 3:
                                int tmp4 = curSelectCenterIndex - 3;
                                if (tmp4 < 0)
                                {
                                    tmp4 += vehicle_List.Length;
                                }
                                BottomUIItems[i].GetComponent<Image>().sprite = vehicle_List[tmp4];
                                break;
                        }
                    }
                    // The flag is cleared inside the loop as soon as a slot snaps; the remaining
                    // slots in this pass are still eased and checked.
                    bottomUIMove_right = false;
                }
            }

        }
        // Left scroll, the mirror of the block above: slots move 203 to the left.
        if (bottomUIMove_left)
        {
            BottomUIOutLine.transform.localPosition = Vector3.Lerp(BottomUIOutLine.transform.localPosition, Vector3.zero, Time.deltaTime * 2f);
            for (int i = 0; i < BottomUIItems.Length; i++)
            {
                BottomUIItems[i].transform.localPosition = Vector3.Lerp(BottomUIItems[i].transform.localPosition, BottonUIItemsTargetPos[i], Time.deltaTime * 2f);
                if (Mathf.Abs(BottomUIItems[i].transform.localPosition.x - BottonUIItemsTargetPos[i].x) < 5f)
                {
                    BottomUIItems[i].transform.localPosition = BottonUIItemsTargetPos[i];

                    // The slot at -609 reaches -812, past -800, and is moved to 609, the free
                    // right end.
                    if (BottomUIItems[i].transform.localPosition.x < -800f)
                    {
                        
                        BottomUIItems[i].transform.localPosition = new Vector3(609, 0, 0);
                        BottomUIOutLine.transform.localPosition = Vector3.zero;
                        // The recycled right slot shows the sprite three places after the centre,
                        // wrapped once. For example, with 10 sprites and the centre stepped from 6
                        // to 7, 7 + 3 = 10 becomes 0.
                        switch (selectType)
                        {
                            case 0:
                                int tmp = curSelectCenterIndex + 3;
                                if (tmp >= weapon_List.Length)
                                {
                                    tmp -= weapon_List.Length;
                                }
                                BottomUIItems[i].GetComponent<Image>().sprite = weapon_List[tmp];
                                break;
                            case 1:
                                int tmp2 = curSelectCenterIndex + 3;
                                if (tmp2 >= animal_List.Length)
                                {
                                    tmp2 -= animal_List.Length;
                                }
                                Debug.Log("curSelectCenterIndex: " + curSelectCenterIndex + ", tmp: " + tmp2 + ", UIItem: " + i);
                                BottomUIItems[i].GetComponent<Image>().sprite = animal_List[tmp2];
                                break;
                            case 2:
                                int tmp3 = curSelectCenterIndex + 3;
                                if (tmp3 >= dinosaur_List.Length)
                                {
                                    tmp3 -= dinosaur_List.Length;
                                }
                                BottomUIItems[i].GetComponent<Image>().sprite = dinosaur_List[tmp3];
                                break;
                            case 3:
                                int tmp4 = curSelectCenterIndex + 3;
                                if (tmp4 >= vehicle_List.Length)
                                {
                                    tmp4 -= vehicle_List.Length;
                                }
                                BottomUIItems[i].GetComponent<Image>().sprite = vehicle_List[tmp4];
                                break;
                        }
                    }
                    bottomUIMove_left = false;
                }
            }

        }
    }

    /// <summary>
    /// Presses (GetKeyDown) drive navigation and held keys (GetKey) drive continuous scaling and
    /// rotation. What each key does depends on which panel is active, so the same arrow can scroll
    /// the strip in the showroom and scale a model in AR.
    /// </summary>
    void ControlByRemoteControllerOrKeyBoard()
    {

        if (Input.GetKeyDown(KeyCode.UpArrow))
        {

            // In the showroom, Up either closes an open strip and clears the selection, or selects
            // scanBtn and records it in preSelectBtn so the next Down can undo that.
            if (panel_ShowRoom.activeSelf)
            {
                if (showBottomUI)
                {
                    btnAudio.Play();
                    BottomUIList.GetComponent<DOTweenAnimation>().DOPlayBackwards();
                    showBottomUI = false;
                    EventSystem.current.SetSelectedGameObject(null);
                }
                else
                {
                    btnAudio.Play();
                    EventSystem.current.SetSelectedGameObject(scanBtn);
                    preSelectBtn = scanBtn;
                }
            }
        }
        if (Input.GetKeyDown(KeyCode.DownArrow) && panel_ShowRoom.activeSelf)
        {
            btnAudio.Play();
            // Down right after Up selected scanBtn only deselects it, and the return ends this
            // method for the frame, so no later key check runs.
            if (preSelectBtn == scanBtn)
            {
                preSelectBtn = null;
                EventSystem.current.SetSelectedGameObject(null);
                return;
            }
            else
            {
                // Otherwise Down toggles the strip. Opening it also hides the down arrow and turns
                // off Button_EN's first child; the check near the end of this method shows the
                // arrow again once the strip is closed.
                if (!showBottomUI)
                {
                    BottomUIList.GetComponent<DOTweenAnimation>().DOPlayForward();
                    showRoomDownArrow.SetActive(false);
                    showBottomUI = true;
                    if (Button_EN.transform.GetChild(0).gameObject.activeSelf)
                    {
                        Button_EN.transform.GetChild(0).gameObject.SetActive(false);
                    }
                }
                else
                {
                    BottomUIList.GetComponent<DOTweenAnimation>().DOPlayBackwards();
                    showRoomDownArrow.SetActive(false);
                    showBottomUI = false;
                }
            }
        }
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            // On the main panel with splitARScene set, left and right only play the button sound.
            if (panel_Main.activeSelf && splitARScene)
            {
                btnAudio.Play();
            }

            if (panel_ShowRoom.activeSelf)
            {
                // A scroll starts only with the strip open, no scroll in progress and the loading
                // indicator off, so the centre index and slot positions move one step at a time
                // together.
                if (showBottomUI && !bottomUIMove_right && !bottomUIMove_left && !arManager.loadingModel.activeSelf)
                {
                    arManager.soundSmoke.GetComponent<AudioSource>().Play();
                    galleryEffect.Play(true);
                    // The outline starts one slot to the left and is eased back to 0, while each
                    // slot's target is one slot to the right of where it stands.
                    BottomUIOutLine.transform.localPosition = new Vector3(-203, 0, 0);
                    for (int i = 0; i < BottomUIItems.Length; i++)
                    {
                        BottonUIItemsTargetPos[i] = BottomUIItems[i].transform.localPosition + new Vector3(203, 0, 0);
                    }
                    Debug.Log("curSelectModel_ImageTarget: " + curSelectModel_ImageTarget);
                    // Sound 0 plays on the outgoing model's target before the index changes;
                    // ShowCurIndexModel later plays sound 1 on the new target.
                    curSelectModel_ImageTarget.GetComponent<TargetHandler>().PlaySound(0);
                    bottomUIMove_right = true;
                    // Stepping left wraps once: with 10 sprites, 0 becomes -1 and then 9. The
                    // model named after that sprite is then requested with false as the second
                    // argument.
                    curSelectCenterIndex--;
                    switch (selectType)
                    {
                        case 0:
                            if (curSelectCenterIndex < 0)
                            {
                                curSelectCenterIndex += weapon_List.Length;
                            }
                            arManager.LoadTargetAsset(weapon_List[curSelectCenterIndex].name, false);
                            break;
                        case 1:
                            if (curSelectCenterIndex < 0)
                            {
                                curSelectCenterIndex += animal_List.Length;
                            }
                            arManager.LoadTargetAsset(animal_List[curSelectCenterIndex].name, false);
                            break;
                        case 2:
                            if (curSelectCenterIndex < 0)
                            {
                                curSelectCenterIndex += dinosaur_List.Length;
                            }
                            arManager.LoadTargetAsset(dinosaur_List[curSelectCenterIndex].name, false);
                            break;
                        case 3:
                            if (curSelectCenterIndex < 0)
                            {
                                curSelectCenterIndex += vehicle_List.Length;
                            }
                            arManager.LoadTargetAsset(vehicle_List[curSelectCenterIndex].name, false);
                            break;
                    }

                    // Started by name; it shows the requested model once arManager finishes
                    // loading it.
                    StartCoroutine("ShowCurIndexModel");
                }
            }
        }
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            if (panel_Main.activeSelf && splitARScene)
            {
                    btnAudio.Play();
            }
            if (panel_ShowRoom.activeSelf)
            {
                // Right scroll, the mirror of the left one: the outline starts one slot right and
                // every slot targets one slot to the left.
                if (showBottomUI && !bottomUIMove_left && !bottomUIMove_right && !arManager.loadingModel.activeSelf)
                {

                    arManager.soundSmoke.GetComponent<AudioSource>().Play();
                    galleryEffect.Play(true);
                    BottomUIOutLine.transform.localPosition = new Vector3(203, 0, 0);
                    for (int i = 0; i < BottomUIItems.Length; i++)
                    {
                        BottonUIItemsTargetPos[i] = BottomUIItems[i].transform.localPosition - new Vector3(203, 0, 0);
                    }
                    bottomUIMove_left = true;
                    // Stepping right wraps once: with 10 sprites, 9 becomes 10 and then 0.
                    curSelectCenterIndex++;
                    Debug.Log("curSelectModel_ImageTarget: " + curSelectModel_ImageTarget);
                    curSelectModel_ImageTarget.GetComponent<TargetHandler>().PlaySound(0);
                    switch (selectType)
                    {
                        case 0:
                            if (curSelectCenterIndex >= weapon_List.Length)
                            {
                                curSelectCenterIndex -= weapon_List.Length;
                            }
                            arManager.LoadTargetAsset(weapon_List[curSelectCenterIndex].name, false);
                            break;
                        case 1:
                            if (curSelectCenterIndex >= animal_List.Length)
                            {
                                curSelectCenterIndex -= animal_List.Length;
                            }
                            arManager.LoadTargetAsset(animal_List[curSelectCenterIndex].name, false);
                            break;
                        case 2:
                            if (curSelectCenterIndex >= dinosaur_List.Length)
                            {
                                curSelectCenterIndex -= dinosaur_List.Length;
                            }
                            arManager.LoadTargetAsset(dinosaur_List[curSelectCenterIndex].name, false);
                            break;
                        case 3:
                            if (curSelectCenterIndex >= vehicle_List.Length)
                            {
                                curSelectCenterIndex -= vehicle_List.Length;
                            }
                            arManager.LoadTargetAsset(vehicle_List[curSelectCenterIndex].name, false);
                            break;
                    }

                    StartCoroutine("ShowCurIndexModel");
                }
            }
        }
        // Holding Up in AR grows the active model by 0.02 on every axis per frame, capped at 3.5
        // judged on x alone. For example, a scale of 1.0 held for 60 frames reaches 2.2.
        if (Input.GetKey(KeyCode.UpArrow) && panel_AR.activeSelf)
        {
            Debug.Log("larger out side");
            if (arManager.modelActivedInARScene != null)
            {
                Debug.Log("larger in side");
                scaleCurrent = arManager.modelActivedInARScene.transform.localScale;
                scaleCurrent += new Vector3(0.02f, 0.02f, 0.02f);
                if (scaleCurrent.x >= 3.5f)
                {
                    scaleCurrent = new Vector3(3.5f, 3.5f, 3.5f);
                }
                Debug.Log(scaleCurrent);
                arManager.modelActivedInARScene.transform.localScale = scaleCurrent;
            }
        }
        // Holding Down shrinks it by 0.02 per frame with a floor of 0.5, again judged on x.
        if (Input.GetKey(KeyCode.DownArrow) && panel_AR.activeSelf)
        {
            if (arManager.modelActivedInARScene != null)
            {
                scaleCurrent = arManager.modelActivedInARScene.transform.localScale;
                scaleCurrent -= new Vector3(0.02f, 0.02f, 0.02f);
                if (scaleCurrent.x <= 0.5f)
                {
                    scaleCurrent = new Vector3(0.5f, 0.5f, 0.5f);
                }
                Debug.Log(scaleCurrent);
                arManager.modelActivedInARScene.transform.localScale = scaleCurrent;
            }
        }
        // Holding left turns the model 5 degrees per frame about Y. In the showroom this only
        // happens with the strip closed, because with it open the same key scrolls instead.
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            if (panel_ShowRoom.activeSelf)
            {
                if (!showBottomUI)
                {
                    curShowModel.transform.Rotate(0, 5f, 0);
                }
            }
            if (panel_AR.activeSelf)
            {
                if (arManager.modelActivedInARScene != null)
                {
                    arManager.modelActivedInARScene.transform.Rotate(0, 5f, 0);
                }
            }
           
        }
        // Holding right turns by -5 degrees per frame under the same panel rules.
        if (Input.GetKey(KeyCode.RightArrow))
        {
            if (panel_ShowRoom.activeSelf)
            {
                if (!showBottomUI)
                {
                    curShowModel.transform.Rotate(0, -5f, 0);
                }
            }

            if (panel_AR.activeSelf)
            {
                if (arManager.modelActivedInARScene != null)
                {
                    arManager.modelActivedInARScene.transform.Rotate(0, -5f, 0);
                }
            }
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackFunction();
        }
        // Runs every frame: while the showroom is open, the strip closed and Button_EN's first
        // child off, the down arrow is shown again.
        if (panel_ShowRoom.activeSelf && !showBottomUI && !Button_EN.transform.GetChild(0).gameObject.activeSelf && !showRoomDownArrow.activeSelf)
        {
            showRoomDownArrow.SetActive(true);
        }
        // Confirm mixes presses of Space, KeypadEnter and JoystickButton0 with releases of the
        // other keys, and acts only in the showroom once the loading page is gone.
        if (Input.GetKeyDown(KeyCode.JoystickButton0) || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.KeypadEnter) ||
            Input.GetKeyUp(DPAD_CENTER) || Input.GetKeyUp(SharpDPAD_CENTER) || Input.GetKeyUp(KeyCode.L))
        {
            if (!LoadingPage.activeSelf && panel_ShowRoom.activeSelf)
            {
                // With scanBtn selected, only the sound plays here; the button's own onClick is
                // invoked from Update.
                if (EventSystem.current.currentSelectedGameObject == scanBtn)
                {
                    btnAudio.Play();
                }
                else {
                    // Any open strip is closed first, then the shown model is handed to its image
                    // target.
                    if (showBottomUI)
                    {
                        BottomUIList.GetComponent<DOTweenAnimation>().DOPlayBackwards();
                        showBottomUI = false;
                        EventSystem.current.SetSelectedGameObject(null);
                    }
                    if (curShowModel)
                    {
                        // The target name comes from the model's ScanModelInfo, is passed to
                        // arManager, and the target object is looked up by that name in the scene.
                        targetName = curShowModel.GetComponent<ScanModelInfo>().imageTargetName;
                        arManager.currentTargetName = targetName;
                        TargetHandler target = GameObject.Find(targetName).GetComponent<TargetHandler>();

                        // Presses alternate. The first uses AdjustSpecialModel with 0, animation 2
                        // and Button_CN. The next uses 1, animation 4 for animals and dinosaurs or
                        // 2 for weapons and vehicles, and Button_EN. SendMessage calls OnClick on
                        // those objects' components.
                        if (clickCount)
                        {
                            clickCount = false;

                            // A target name of "noname" skips the hand-over, but clickCount has
                            // already flipped.
                            if (targetName != "noname")
                            {
                                target.SetCurModel(curShowModel.transform.GetChild(0).gameObject);
                                // The search includes inactive children, and if several transforms
                                // are named FirePos, the last one found is kept.
                                foreach (Transform t in curShowModel.GetComponentsInChildren<Transform>(true))//get mount target
                                {
                                    if (t.name == "FirePos")
                                    {

                                        target.firePos = t.gameObject;

                                    }
                                }
                                target.PlayModelAni(2);
								target.AdjustSpecialModel(curShowModel.name, 0);
                                arManager.showInGallery = true;
								
								Button_CN.SendMessage("OnClick");
                            }
                        }
                        else
                        {
                            clickCount = true;
                            if (targetName != "noname")
                            {
                                target.SetCurModel(curShowModel.transform.GetChild(0).gameObject);
								target.AdjustSpecialModel(curShowModel.name, 1);
                                foreach (Transform t in curShowModel.GetComponentsInChildren<Transform>(true))//get mount target
                                {
                                    if (t.name == "FirePos")
                                    {

                                        target.firePos = t.gameObject;

                                    }
                                }
                                if (selectType == 1 || selectType == 2)
                                {
                                    target.PlayModelAni(4);
                                }
                                else if (selectType == 0 || selectType == 3)
                                {
                                    target.PlayModelAni(2);
                                }
                                arManager.showInGallery = true;
                                Button_EN.SendMessage("OnClick");
                                if (showRoomDownArrow.activeSelf)
                                {
                                    showRoomDownArrow.SetActive(false);
                                }
                            }
                        }


                    }
                }
                
                
            }
        }
       
    }

    /// <summary>
    /// Polls arManager.loadCurModelFinished every 0.1 s by starting a fresh copy of itself rather
    /// than looping, so each retry is a new coroutine. Once the load is done, it swaps the
    /// displayed model.
    /// </summary>
    IEnumerator ShowCurIndexModel()
    {
        if (arManager.loadCurModelFinished)
        {
            
            // The previous model is hidden and its target's animation state reset while
            // curSelectModel_ImageTarget still points at the old target.
            if (curShowModel)
            {
                Debug.Log("Hide Pre Model " + curShowModel.name);
                curShowModel.SetActive(false);
                curSelectModel_ImageTarget.GetComponent<TargetHandler>().InitAnimState();
            }
            curShowModel = arManager.curLoadModel;
            // The loaded model is reparented under GalleryFat, and two models get downward local
            // offsets by name.
            curShowModel.transform.parent = GalleryFat.transform;
            if(curShowModel.name == "Rot_FireBalloon")
            {
                curShowModel.transform.localPosition = new Vector3(0, -0.15f, 0);
            }
            if(curShowModel.name == "Rot_Sailboat")
            {
                curShowModel.transform.localPosition = new Vector3(0, -0.25f, 0);
            }
            // The shadow plane is on by default and turned off for two models by name.
            shadowPlane.SetActive(true);
            if(curShowModel.name == "Rot_Mosasaurs" || curShowModel.name == "Rot_Liopleurodon")
            {
                shadowPlane.SetActive(false);
            }
            // Size and Y angle come from the per-type arrays at the centre index as it stands when
            // the load finishes, not when this coroutine was first started.
            switch (selectType)
            {
                case 0:
                    curShowModel.transform.localScale = Vector3.one * galleryDefaultSize_weapon[curSelectCenterIndex];
                    curShowModel.transform.localRotation = Quaternion.Euler(0, galleryDefaultYaxis_weapon[curSelectCenterIndex], 0);
                    break;
                case 1:
                    curShowModel.transform.localScale = Vector3.one * galleryDefaultSize_animal[curSelectCenterIndex];
                    curShowModel.transform.localRotation = Quaternion.Euler(0, galleryDefaultYaxis_animal[curSelectCenterIndex], 0);
                    break;
                case 2:
                    curShowModel.transform.localScale = Vector3.one * galleryDefaultSize_dinosaur[curSelectCenterIndex];
                    curShowModel.transform.localRotation = Quaternion.Euler(0, galleryDefaultYaxis_dinosaur[curSelectCenterIndex], 0);
                    break;
                case 3:
                    curShowModel.transform.localScale = Vector3.one * galleryDefaultSize_vehicle[curSelectCenterIndex];
                    curShowModel.transform.localRotation = Quaternion.Euler(0, galleryDefaultYaxis_vehicle[curSelectCenterIndex], 0);
                    break;
            }
            string tmpName = curShowModel.GetComponent<ScanModelInfo>().imageTargetName;
            // The new target is found by name and plays sound 1, and the model is activated last
            // so it appears with its final transform.
            curSelectModel_ImageTarget = GameObject.Find(tmpName);
            Debug.Log("828: curSelectModel_ImageTarget: " + curSelectModel_ImageTarget);
            curSelectModel_ImageTarget.GetComponent<TargetHandler>().PlaySound(1);
            Debug.Log("831: Show Cur Model " + curShowModel.name);
            curShowModel.SetActive(true);
        }
        else
        {
            yield return new WaitForSeconds(0.1f);
            StartCoroutine("ShowCurIndexModel");
        }
    }


    /// <summary>
    /// Steps back one level per press. The checks run main, showroom, AR, and each branch turns on
    /// only a panel whose check has already passed, so one call never cascades through two
    /// branches.
    /// </summary>
    void BackFunction()
    {

        // isQuit blocks a second quit while loading. Two PlayerPrefs flags are written, the
        // loading page is shown with its child at index 1 off, and scene 0 is loaded through
        // LoadingProcess.
        if (panel_Main.activeSelf && !isQuit)
        {
            isQuit = true;
            PlayerPrefs.SetInt("backFromYolkWorld", 1);
            PlayerPrefs.SetInt("IsGameOuted", 2);
            LoadingPage.SetActive(true);
            LoadingPage.transform.GetChild(1).gameObject.SetActive(false);
            panel_Main.SetActive(false);
            GA.FinishLevel("yolkworld");
            StartCoroutine("LoadingProcess", 0);
        }
        // Showroom back to main: closes the strip, hides Button_EN's child, plays sound 0 on the
        // current target, hides the model, restores tmpSelectBtn as the selection and calls
        // arManager.BackToMain.
        if (panel_ShowRoom.activeSelf)
        {
            btnAudio.Play();
            if (showBottomUI)
            {
                BottomUIList.GetComponent<DOTweenAnimation>().DOPlayBackwards();
                showBottomUI = false;
                showRoomDownArrow.SetActive(true);
            }
            if (Button_EN.transform.GetChild(0).gameObject.activeSelf)
            {
                Button_EN.transform.GetChild(0).gameObject.SetActive(false);
            }
            Debug.Log("curSelectModel_ImageTarget: " + curSelectModel_ImageTarget);
            if (curSelectModel_ImageTarget)
            {
                curSelectModel_ImageTarget.GetComponent<TargetHandler>().PlaySound(0);
            }
            if (curShowModel)
            {
                curShowModel.SetActive(false);
            }
            panel_Main.SetActive(true);
            panel_ShowRoom.SetActive(false);
            GalleryFat.SetActive(false);
            EventSystem.current.SetSelectedGameObject(tmpSelectBtn);
            arManager.BackToMain();
        }
        // AR back to showroom: reopens the gallery, plays sound 1 on the current target and calls
        // arManager.InitARScene.
        if (panel_AR.activeSelf)
        {
            panel_AR.SetActive(false);
            panel_ShowRoom.SetActive(true);
            GalleryFat.SetActive(true);
            Debug.Log("curSelectModel_ImageTarget: " + curSelectModel_ImageTarget);
            curSelectModel_ImageTarget.GetComponent<TargetHandler>().PlaySound(1);
            arManager.InitARScene();
        }
        
    }

    bool isQuit = false;
    /// <summary>
    /// Starts PlayMovie by name.
    /// </summary>
    public void ScanBtn()
    {
        StartCoroutine("PlayMovie");
    }
    /// <summary>
    /// Plays the movie whose URL is stored under "YolkWorldMovieUrl", then waits for the end of a
    /// frame before logging.
    /// </summary>
    protected IEnumerator PlayMovie()
    {
        Handheld.PlayFullScreenMovie(PlayerPrefs.GetString("YolkWorldMovieUrl"), Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);
        yield return new WaitForEndOfFrame();
        print("Move Scene");
    }

    GameObject preSelectBtn;
    public AudioSource bgm;

    /// <summary>
    /// Opens the showroom for a type. The type indexes MainBtns, BottomUIOutLineColor and
    /// ARScene_titleSprites, and only 0 to 3 reach a case that fills the strip and loads a model.
    /// </summary>
    public void SelectType(int type)
    {
        print("Selet Type Func");
        tmpSelectBtn = MainBtns[type];
        panel_Main.SetActive(false);
        panel_ShowRoom.SetActive(true);
        GalleryFat.SetActive(true);
        EventSystem.current.SetSelectedGameObject(null);
        selectType = type;
        arManager.selectType = type;
        // Centre 3 matches the slot at x 0 after InitBottomUIList. Slot i then shows sprite i, so
        // each sprite list needs at least as many sprites as there are slots.
        curSelectCenterIndex = 3;
        InitBottomUIList();
        BottomUIOutLine.GetComponent<Image>().color = BottomUIOutLineColor[type];
        switch (type)
        {
            case 0:
                ARScene_title.sprite = ARScene_titleSprites[0];
                for (int i = 0; i < BottomUIItems.Length; i++)
                {
                    BottomUIItems[i].GetComponent<Image>().sprite = weapon_List[i];
                }
                // This first load passes true as the second argument, while later strip steps pass
                // false.
                arManager.LoadTargetAsset(weapon_List[curSelectCenterIndex].name, true);
                StartCoroutine("ShowCurIndexModel");
                break;
            case 1:
                ARScene_title.sprite = ARScene_titleSprites[1];
                for (int i = 0; i < BottomUIItems.Length; i++)
                {
                    BottomUIItems[i].GetComponent<Image>().sprite = animal_List[i];
                }
                arManager.LoadTargetAsset(animal_List[curSelectCenterIndex].name, true);
                StartCoroutine("ShowCurIndexModel");
                break;
            case 2:
                ARScene_title.sprite = ARScene_titleSprites[2];
                for (int i = 0; i < BottomUIItems.Length; i++)
                {
                    BottomUIItems[i].GetComponent<Image>().sprite = dinosaur_List[i];
                }
                arManager.LoadTargetAsset(dinosaur_List[curSelectCenterIndex].name, true);
                StartCoroutine("ShowCurIndexModel");
                break;
            case 3:
                ARScene_title.sprite = ARScene_titleSprites[3];
                for (int i = 0; i < BottomUIItems.Length; i++)
                {
                    BottomUIItems[i].GetComponent<Image>().sprite = vehicle_List[i];
                }
                arManager.LoadTargetAsset(vehicle_List[curSelectCenterIndex].name, true);
                StartCoroutine("ShowCurIndexModel");
                break;
        }
    }

    /// <summary>
    /// Lays slot i at x = -609 + 203 * i, so slot 0 sits at -609, slot 3 at 0 and slot 6 at 609.
    /// </summary>
    void InitBottomUIList()
    {
        for (int i = 0; i < BottomUIItems.Length; i++)
        {
            BottomUIItems[i].transform.localPosition = new Vector3(-609 + 203 * i, 0, 0);
        }
    }

    /// <summary>
    /// Only waits 0.1 s; the flag argument is not read.
    /// </summary>
    IEnumerator ImageTrackerControl(bool flag)
    {

        yield return new WaitForSeconds(0.1f);

    }





    /// <summary>
    /// Plays the first clip on the given model's Animation and sound 1 on the current target.
    /// </summary>
    void PlayFirstAni(GameObject obj)
    {
		
        Debug.Log("PlayFirst Ani Here");
        obj.GetComponent<Animation>().Play(aniClip_01);
        curSelectModel_ImageTarget.GetComponent<TargetHandler>().PlaySound(1);
    }

    /// <summary>
    /// Reads the second clip's length, plays it with sound 2, waits that long, then calls
    /// PlayFirstAni so the first clip follows when the second ends.
    /// </summary>
    IEnumerator PlaySecondAni(GameObject obj)
    {
        float timeForNextAni = obj.GetComponent<Animation>().GetClip(aniClip_02).length;
        obj.GetComponent<Animation>().Play(aniClip_02);

        curSelectModel_ImageTarget.GetComponent<TargetHandler>().PlaySound(2);
        yield return new WaitForSeconds(timeForNextAni);
        PlayFirstAni(obj);
    }

    /// <summary>
    /// Loads the scene with activation held, waits 1 s, then allows activation, so the loading page
    /// stays up for at least one second even when the load is quicker.
    /// </summary>
    IEnumerator LoadingProcess(int sceneIndex)
    {
        op = SceneManager.LoadSceneAsync(sceneIndex);
        op.allowSceneActivation = false;
        yield return new WaitForSeconds(1f);  
        print("loading!!!!!!!!!!!!");
        op.allowSceneActivation = true;
    }

}
