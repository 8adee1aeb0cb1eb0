using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// Drives the AR scene UI: keyboard or remote scaling, rotation and animation, the bottom carousel,
/// and leaving the scene.
/// </summary>
public class UIMainManager_AR : MonoBehaviour {
    private int curSelectCenterIndex = -1;
    public GameObject panel_Main;
    public GameObject panel_ShowRoom;
    public GameObject panel_AR;
    public GameObject GalleryFat;
    public GameObject scanBtn;
    public GameObject BottomUIList;
    private bool showBottomUI=false;
    public GameObject SelectTypeBtn;
    private int selectType;
    private GameObject tmpSelectBtn;
    private Object objPrefab;
    private GameObject curShowModel;
    private float timeCount = 0;
    private bool trigger;
    private bool triggerTemp = false;
    public GameObject spriteTip;
    public GameObject LoadingPage;


    public ARManager arManager;
    public GalleryHandler galleryHandler;
    public GameObject[] BottomUIItems;
    public Vector3[] BottonUIItemsTargetPos;
    private bool bottomUIMove_left = false;
    private bool bottomUIMove_right = false;
    public Sprite[] animal_List;
    public Sprite[] vehicle_List;
    public Sprite[] dinosaur_List;
    public Sprite[] weapon_List;

    /// <summary>
    /// Per-category size and height arrays.
    /// </summary>
    public float[] galleryDefaultSize_animal;
    public float[] galleryDefaultYaxis_animal;

    public float[] galleryDefaultSize_weapon;
    public float[] galleryDefaultYaxis_weapon;

    public float[] galleryDefaultSize_dinosaur;
    public float[] galleryDefaultYaxis_dinosaur;

    public float[] galleryDefaultSize_vehicle;
    public float[] galleryDefaultYaxis_vehicle;

    private Vector3 scaleCurrent;
    private GameObject curSelectModel_ImageTarget;
    /// <summary>
    /// These must match clip names on the model's Animation component.
    /// </summary>
    private string aniClip_01 = "Take 001";
    private string aniClip_02 = "Take 0010";

    private string targetName;

    public GameObject Button_CN;
    public GameObject Button_EN;
    private bool clickCount = true;

    public Image ARScene_title;
    public Sprite[] ARScene_titleSprites;

    private bool showRoomModelDelay = false;

    public GameObject showRoomDownArrow;

    public GameObject BottomUIOutLine;
    public Color[] BottomUIOutLineColor;

    public GameObject[] imageTargets;

    private AsyncOperation op;
    public Text scale;
    public Text rotate;

    public ParticleSystem galleryEffect;
    public GameObject shadowPlane;

    void Awake()
    {
       
        
    }


    IEnumerator Start()
    {
        // Gives the scene 0.2 seconds before hiding the loading page. An unset ARSceneIndex reads
        // as 0.
        yield return new WaitForSeconds(0.2f);
        LoadingPage.SetActive(false);
           arManager.selectType = PlayerPrefs.GetInt("ARSceneIndex");
           arManager.firstLoad_Animal = true;
    }
 

    void Update()
    {
        ControlByRemoteControllerOrKeyBoard();
    }

    void ControlByRemoteControllerOrKeyBoard()
    {
        if (Input.GetKey(KeyCode.UpArrow) && panel_AR.activeSelf)
        {
            Debug.Log("larger out side");
            if (arManager.modelActivedInARScene != null)
            {
                Debug.Log("larger in side");

                // Grows 0.02 per frame while held. Only x is checked, so scales are kept uniform:
                // 3.49 becomes 3.51, then clamps to 3.5.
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

        if (Input.GetKey(KeyCode.DownArrow) && panel_AR.activeSelf)
        {
            if (arManager.modelActivedInARScene != null)
            {
                scaleCurrent = arManager.modelActivedInARScene.transform.localScale;
                scaleCurrent -= new Vector3(0.02f, 0.02f, 0.02f);
                // Shrinks 0.02 per frame with a floor of 0.5 on every axis.
                if (scaleCurrent.x <= 0.5f)
                {
                    scaleCurrent = new Vector3(0.5f, 0.5f, 0.5f);

                }
                Debug.Log(scaleCurrent);
                arManager.modelActivedInARScene.transform.localScale = scaleCurrent;

            }
        }

        if (Input.GetKey(KeyCode.LeftArrow) && panel_AR.activeSelf)
        {
            if (arManager.modelActivedInARScene != null)
            {
                // Turns 5 degrees about local y each frame the key is held; Right turns the other
                // way.
                arManager.modelActivedInARScene.transform.Rotate(0, 5, 0);
            }
        }

        if (Input.GetKey(KeyCode.RightArrow) && panel_AR.activeSelf)
        {
            if (arManager.modelActivedInARScene != null)
            {
                arManager.modelActivedInARScene.transform.Rotate(0, -5, 0);
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackFunction();          
        }

        //捕获上下左右OK键
        if(Input.GetKeyDown(KeyCode.JoystickButton0) || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            if (panel_AR.activeSelf)
            {
                if(arManager.modelActivedInARScene!= null&&arManager.modelActivedInARScene.activeSelf)
                {

                    // OK presses alternate. The first plays animation 2 and clicks Button_CN. The
                    // second plays 4 for types 0 and 1, or 2 for types 2 and 3, then clicks
                    // Button_EN.
                    if(clickCount)
                    {
                        clickCount = false;

                        targetName = arManager.currentTargetName;
                        // "noname" means no image target is current, so nothing is played.
                        if (targetName != "noname")
                        {
                            GameObject.Find(targetName).GetComponent<TargetHandler>().PlayModelAni(2);
            
                            Button_CN.SendMessage("OnClick");
                        }
                    }
                    else
                    {
                        clickCount = true;

                        targetName = arManager.currentTargetName;
                        if (targetName != "noname")
                        {


                                // selectType is whatever SelectType last stored; it is 0 before
                                // any call.
                                if (selectType == 0 || selectType == 1)
                                {
                                    GameObject.Find(targetName).GetComponent<TargetHandler>().PlayModelAni(4);
                                }
                                else if (selectType == 2 || selectType == 3)
                                {
                                    GameObject.Find(targetName).GetComponent<TargetHandler>().PlayModelAni(2);

                                }

                                
                          
                            Button_EN.SendMessage("OnClick");
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Waits until the ARManager has finished loading. It hides the previous model, then shows the
    /// new one and plays its target's sound 1.
    /// </summary>
    IEnumerator ShowCurIndexModel()
    {
        if (arManager.loadCurModelFinished)
        {

            if (curShowModel)
            {
                print("Hide Pre Model " + curShowModel.name);

                curShowModel.SetActive(false);
            }

            curShowModel = arManager.curLoadModel;

            string target = curShowModel.GetComponent<ScanModelInfo>().imageTargetName;
            // The target is found by the name stored on the model's ScanModelInfo, so a GameObject
            // with that name must be active in the scene.
            curSelectModel_ImageTarget = GameObject.Find(target);
            Debug.Log("curSelectModel_ImageTarget: " + curSelectModel_ImageTarget);

            curSelectModel_ImageTarget.GetComponent<TargetHandler>().PlaySound(1);

            print("Show Cur Model " + curShowModel.name);

            curShowModel.SetActive(true);



        }
        else
        {
            yield return new WaitForSeconds(0.1f);

           // Retries every 0.1 seconds by starting a fresh instance by name. Each instance ends
           // after starting the next, so only one waits at a time.
           StartCoroutine("ShowCurIndexModel");

        }

    }


    void BackFunction()
    {
        // Stored for whatever reads this key after the scene change.
        PlayerPrefs.SetInt("backFromYoldWorldARScene",1);
        LoadingPage.SetActive(true);
        // Hides the loading page's second child while the page is shown for leaving.
        LoadingPage.transform.GetChild(1).gameObject.SetActive(false);

        StartCoroutine("LoadingProcess"); 
    }

    /// <summary>
    /// Switches from the showroom to the AR panel.
    /// </summary>
    public void ScanBtn()
    {
        panel_ShowRoom.SetActive(false);
        panel_AR.SetActive(true);
        GalleryFat.SetActive(false);

        arManager.showInGallery = false;

        print("curSelectModel_ImageTarget: " + curSelectModel_ImageTarget);
      
            // Plays sound 0 only once ShowCurIndexModel has found a target.
            if (curSelectModel_ImageTarget != null)
                curSelectModel_ImageTarget.GetComponent<TargetHandler>().PlaySound(0);

        // Clears focus so the OK keys no longer submit to the showroom button.
        EventSystem.current.SetSelectedGameObject(null);
        StartCoroutine(ImageTrackerControl(true));
    }

    public void SelectType(int type)
    {
        // Keeps the button that was selected before focus is cleared.
        tmpSelectBtn = EventSystem.current.currentSelectedGameObject;
        EventSystem.current.SetSelectedGameObject(null);

        // 设置设置扫描类型
        selectType = type;

        // 设置场景选择类型
        arManager.selectType = type;
        // Index 3 is the carousel centre: InitBottomUIList puts item 3 at x = -609 + 203 * 3 = 0.
        curSelectCenterIndex = 3;

        // 刷新底部UI
        switch (type)
        {
            case 0:
                ARScene_title.sprite = ARScene_titleSprites[0];
                
                for (var i = 0; i < BottomUIItems.Length; i++)
                {
                    BottomUIItems[i].GetComponent<Image>().sprite = weapon_List[i];
                }
               // The sprite name doubles as the key of the asset to load.
               arManager.LoadTargetAsset(weapon_List[curSelectCenterIndex].name,false);
                StartCoroutine("ShowCurIndexModel");
                break;
            case 1:
               
                ARScene_title.sprite = ARScene_titleSprites[1];

                for (var i = 0; i < BottomUIItems.Length; i++)
                {
                    BottomUIItems[i].GetComponent<Image>().sprite = animal_List[i];
                }
                arManager.LoadTargetAsset(animal_List[curSelectCenterIndex].name, false);
                StartCoroutine("ShowCurIndexModel");
                break;
            case 2:
                ARScene_title.sprite = ARScene_titleSprites[2];

                for (var i = 0; i < BottomUIItems.Length; i++)
                {
                    BottomUIItems[i].GetComponent<Image>().sprite = dinosaur_List[i];
                }
                arManager.LoadTargetAsset(dinosaur_List[curSelectCenterIndex].name, false);
                StartCoroutine("ShowCurIndexModel");
                break;
            case 3:
                ARScene_title.sprite = ARScene_titleSprites[3];

                for (var i = 0; i < BottomUIItems.Length; i++)
                {
                    BottomUIItems[i].GetComponent<Image>().sprite = vehicle_List[i];
                }
               arManager.LoadTargetAsset(vehicle_List[curSelectCenterIndex].name, false);
                StartCoroutine("ShowCurIndexModel");
                break;

        }
    }


    /// <summary>
    /// Slides items toward BottonUIItemsTargetPos, which is indexed in step with BottomUIItems.
    /// Each frame covers a deltaTime * 2 share of the remaining distance, and an item snaps once
    /// within 5 units on x.
    /// </summary>
    public void BottomUIManager()
    {

        if (bottomUIMove_right)
        {
            BottomUIOutLine.transform.localPosition = Vector3.Slerp(BottomUIOutLine.transform.localPosition, Vector3.zero, Time.deltaTime * 2);

            for (var i = 0; i < BottomUIItems.Length; i++)
            {
                BottomUIItems[i].transform.localPosition = Vector3.Slerp(BottomUIItems[i].transform.localPosition, BottonUIItemsTargetPos[i], Time.deltaTime * 2);
                if (Mathf.Abs(BottomUIItems[i].transform.localPosition.x - BottonUIItemsTargetPos[i].x) < 5)
                {
                    BottomUIItems[i].transform.localPosition = BottonUIItemsTargetPos[i];

                    // An item pushed past x 800 wraps to the left end and shows the sprite three
                    // before the centre. With centre 1 and 10 sprites, 1 - 3 + 10 = 8.
                    if (BottomUIItems[i].transform.localPosition.x > 800)
                    {
                        Debug.Log(11111111111111);
                        BottomUIItems[i].transform.localPosition = new Vector3(-609, 0, 0);

                        BottomUIOutLine.transform.localPosition = Vector3.zero;

                        switch (selectType)
                        {
                            case 0:
                                var tmp0 = curSelectCenterIndex - 3;
                                if (tmp0 < 0)
                                {
                                    tmp0 += weapon_List.Length;
                                }
                                BottomUIItems[i].GetComponent<Image>().sprite = weapon_List[tmp0];

                                break;
                            case 1:
                                var tmp1 = curSelectCenterIndex - 3;
                                if (tmp1 < 0)
                                {
                                    tmp1 += animal_List.Length;
                                }
                                Debug.Log("curSelectCenterIndex: " + curSelectCenterIndex + ", tmp: " + tmp1 + ", UIItem: " + i);
                                BottomUIItems[i].GetComponent<Image>().sprite = animal_List[tmp1];
                                break;
                            case 2:
                                var tmp2 = curSelectCenterIndex - 3;
                                if (tmp2 < 0)
                                {
                                    tmp2 += dinosaur_List.Length;
                                }
                                BottomUIItems[i].GetComponent<Image>().sprite = dinosaur_List[tmp2];

                                break;
                            case 3:
                                var tmp3 = curSelectCenterIndex - 3;
                                if (tmp3 < 0)
                                {
                                    tmp3 += vehicle_List.Length;
                                }
                                BottomUIItems[i].GetComponent<Image>().sprite = vehicle_List[tmp3];
                                break;

                        }





                    }

                    bottomUIMove_right = false;
                }

            }
        }


        if (bottomUIMove_left)
        {
            BottomUIOutLine.transform.localPosition = Vector3.Slerp(BottomUIOutLine.transform.localPosition, Vector3.zero, Time.deltaTime * 2);

            for (var i = 0; i < BottomUIItems.Length; i++)
            {

                BottomUIItems[i].transform.localPosition = Vector3.Slerp(BottomUIItems[i].transform.localPosition, BottonUIItemsTargetPos[i], Time.deltaTime * 2);
                if (Mathf.Abs(BottomUIItems[i].transform.localPosition.x - BottonUIItemsTargetPos[i].x) < 5)
                {
                    BottomUIItems[i].transform.localPosition = BottonUIItemsTargetPos[i];
                    // Mirror of the right move: an item past -800 wraps to x 609 and shows three
                    // after the centre. With centre 8 and 10 sprites, 8 + 3 - 10 = 1.
                    if (BottomUIItems[i].transform.localPosition.x < -800)
                    {
                        BottomUIItems[i].transform.localPosition = new Vector3(609, 0, 0);

                        BottomUIOutLine.transform.localPosition = Vector3.zero;

                        switch (selectType)
                        {
                            case 0:
                                var tmp0 = curSelectCenterIndex + 3;
                                if (tmp0 >= weapon_List.Length)
                                {
                                    tmp0 -= weapon_List.Length;
                                }
                                BottomUIItems[i].GetComponent<Image>().sprite = weapon_List[tmp0];


                                break;
                            case 1:
                                var tmp1 = curSelectCenterIndex + 3;
                                if (tmp1 >= animal_List.Length)
                                {
                                    tmp1 -= animal_List.Length;
                                }
                                Debug.Log("curSelectCenterIndex: " + curSelectCenterIndex + ", tmp: " + tmp1 + ", UIItem: " + i);
                                BottomUIItems[i].GetComponent<Image>().sprite = animal_List[tmp1];
                                break;
                            case 2:
                                var tmp2 = curSelectCenterIndex + 3;
                                if (tmp2 >= dinosaur_List.Length)
                                {
                                    tmp2 -= dinosaur_List.Length;
                                }
                                BottomUIItems[i].GetComponent<Image>().sprite = dinosaur_List[tmp2];


                                break;
                            case 3:
                                var tmp3 = curSelectCenterIndex + 3;
                                if (tmp3 >= vehicle_List.Length)
                                {
                                    tmp3 -= vehicle_List.Length;
                                }
                                BottomUIItems[i].GetComponent<Image>().sprite = vehicle_List[tmp3];
                                break;

                        }
                    }

                    bottomUIMove_left = false;
                }

            }
        }


    }

    void InitBottomUIList()
    {

        for (int i = 0; i < BottomUIItems.Length; i++)
        {
            // Lays items 203 apart from -609, so seven items span -609 to 609.
            BottomUIItems[i].transform.localPosition = new Vector3(-609 + 203 * i, 0, 0);

        }
    }

    IEnumerator ImageTrackerControl(bool flag)
    {

        yield return new WaitForSeconds(0.1f);
    }

    void PlayFirstAni(GameObject obj)
    {
        obj.GetComponent<Animation>().Play(aniClip_01);
        curSelectModel_ImageTarget.GetComponent<TargetHandler>().PlaySound(1);

    }

    IEnumerator PlaySecondAni(GameObject obj)
    {
        // Plays clip 2 once, then returns to clip 1 after its length. curSelectModel_ImageTarget
        // must already be set for the sounds.
        float timeForNextAni = obj.GetComponent<Animation>().GetClip(aniClip_02).length;
        obj.GetComponent<Animation>().Play(aniClip_02);
      
        curSelectModel_ImageTarget.GetComponent<TargetHandler>().PlaySound(2);
        yield return new WaitForSeconds(timeForNextAni);
        PlayFirstAni(obj);

    } 

    IEnumerator LoadingProcess()
    {
        // Holds activation so the loading page shows for at least 1 second. It then activates
        // whether or not loading has finished.
        op = SceneManager.LoadSceneAsync(4);
        op.allowSceneActivation = false;
        yield return new WaitForSeconds(1f);

        print("loading!!!!!!!!!!!!");
        op.allowSceneActivation = true;

    }

}
