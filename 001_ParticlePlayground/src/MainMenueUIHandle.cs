/*
 * Runs the home menu. On Start it fills its public GameObject fields by matching child names, then
 * downloads the pushed-video JSON from an asset bundle whose URL is kept in PlayerPrefs. It then
 * wires button navigation, click handlers and downloaded button and preview sprites, hides the
 * loading canvas and sets isObjGeted. From then on Update calls SelectObjCheck each frame, which
 * compares the selection with last frame's to play move sounds, swap the preview image, slide
 * topMainPage between the pushed-video row and the product row, and re-aim vertical navigation at
 * the button just left. Video clicks are checked against activation and the JSON, then handed to
 * Android activity methods through CallActivity, with app versions 4.1, 4.1.1 and 4.1.2 taking the
 * StartNewPlayer route. PlayerPrefs carries state across scene loads: the name of the button that
 * launched a lesson is saved, so coming back reselects it and skips the start movie and notice
 * board.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using LitJson;
using System;

public partial class MainMenueUIHandle : MonoBehaviour
{
    /// <summary>
    /// Restores focus after a return from a lesson or the toolkit. The saved name is matched by
    /// substring against the listed product and toolkit names, so a saved pushed-video name such as
    /// preBtn2 matches none of them and leaves the selection InitialMenue gave to videoPreviewBtn.
    /// It is called at the end of InitialMenue, after that default selection, so its choice
    /// replaces it.
    /// </summary>
    private void SetProductsModulesFirstSelect()
    {
        print("SetProductsModulesFirstSelect:         " + PlayerPrefs.GetString(gameOutedToSelectStr));

        // While the age page is showing it keeps focus, and nothing is restored.
        if (agePage != null && agePage.activeSelf)
        {
            return;
        }

        // GetString returns an empty string for a key that was never set, so this branch is
        // skipped on a fresh start.
        if (PlayerPrefs.GetString(gameOutedToSelectStr) != string.Empty)
        {
            if (PlayerPrefs.GetString(gameOutedToSelectStr).Contains("asgBtn") ||
                PlayerPrefs.GetString(gameOutedToSelectStr).Contains("acyBtn") ||
                PlayerPrefs.GetString(gameOutedToSelectStr).Contains("atyBtn") ||
                PlayerPrefs.GetString(gameOutedToSelectStr).Contains("ayxBtn") ||
                PlayerPrefs.GetString(gameOutedToSelectStr).Contains("kpbkBtn") ||
                PlayerPrefs.GetString(gameOutedToSelectStr).Contains("qhlyBtn") ||
                PlayerPrefs.GetString(gameOutedToSelectStr).Contains("toolkitBtn"))
            {
                // Only the y of both anchored positions changes (120 and -120); x is kept. This
                // happens before a button in the product row is selected.
                topMainPage.GetComponent<RectTransform>().anchoredPosition = new Vector2(topMainPage.GetComponent<RectTransform>().anchoredPosition.x, 120);
                mainPage.GetComponent<RectTransform>().anchoredPosition = new Vector2(mainPage.GetComponent<RectTransform>().anchoredPosition.x, -120);

                // The toolkit case selects toolkitBtn and then opens the purchase panel through
                // ShowToolkitPageFromLevelOut, which waits until the menu is ready.
                if (PlayerPrefs.GetString(gameOutedToSelectStr).Contains("toolkitBtn"))
                {
                    es.SetSelectedGameObject(toolkitBtn);
                    StartCoroutine(ShowToolkitPageFromLevelOut());
                    print("ShowToolkitPage!!!!!!");
                }
                else
                {

                    // Iterating a Transform visits only its direct children. The selection changes
                    // only when one of them is named exactly like the saved string; otherwise the
                    // earlier selection stays.
                    foreach (Transform trans in productsModules.transform)
                    {
                        if (trans.name == PlayerPrefs.GetString(gameOutedToSelectStr))
                        {
                            print("game out select:  " + trans.gameObject);
                            es.SetSelectedGameObject(trans.gameObject);
                            break;
                        }
                    }
                }
                print("666666666666");
                
            }
        }
    }




     

    /// <summary>
    /// Plays the start movie only on a fresh start: no saved button name, IsGameOuted not 1 and
    /// UserAge 0. GetInt also returns 0 for a missing key, so a run with no stored age gets the
    /// movie.
    /// </summary>
    private void GetUserAge()//获取用户年龄
    {
        if (PlayerPrefs.GetString(gameOutedToSelectStr) == string.Empty)
        {
            if (PlayerPrefs.GetInt(isGameOutedStr) != 1)
            {
                if (PlayerPrefs.GetInt(userAgeStr) == 0)
                {
                    // CancelOnInput lets any input end the movie early, and AspectFit keeps its
                    // aspect ratio inside the screen.
                    Handheld.PlayFullScreenMovie("APPStartMovie.mp4", Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);
                }           
            }          
        }       
    }

    /// <summary>
    /// Sets the First Last ChildButton Navigation.
    /// </summary>
    void SetBtnNavigation(Transform SetBtnModules)
    {
        // Links one row's buttons in the order GetComponentsInChildren returns them, which is
        // hierarchy order. Each button's left and right point at its neighbours, and the two ends
        // keep whatever outer link they had. Every button's vertical link points at the other row.
        // With buttons A, B, C: A gets right B, B gets left A and right C, C gets left B. Any
        // other transform name changes nothing.
        string moduleName = SetBtnModules.name;
        if (moduleName == "productsModules")
        {
            var btnArray = productsModules.GetComponentsInChildren<Button>();
            if (pushvdFirstSelectBtn == null)
            {
                pushvdFirstSelectBtn = updateModules.GetComponentsInChildren<Button>()[0];
            }

            if (mainMenueFirstSelectBtn == null)
            {
                mainMenueFirstSelectBtn = toolkitBtn.GetComponentsInChildren<Button>()[0];
            }

            for (int i = 0; i < btnArray.Length; i++)
            {
                print("btnArray:  " + btnArray[i].name);
                productNavigation = btnArray[i].GetComponent<Button>().navigation;
                if (i != 0)
                {
                    productNavigation.selectOnLeft = btnArray[i - 1];
                }
                if (i != btnArray.Length - 1)
                {
                    productNavigation.selectOnRight = btnArray[i + 1];
                }
                productNavigation.selectOnUp = pushvdFirstSelectBtn;
                // Navigation is a struct, so the edited copy has to be assigned back for the
                // button to use it.
                btnArray[i].GetComponent<Button>().navigation = productNavigation;
            }

        }
        else if (moduleName == "updateModules")
        {
            var btnArray = updateModules.GetComponentsInChildren<Button>();
            if (productFirstSelectBtn == null)
            {
                // Down from the pushed-video row starts out pointing at atyBtn's Button.
                productFirstSelectBtn = atyBtn.GetComponent<Button>();
            }
            for (int i = 0; i < btnArray.Length; i++)
            {
                pushvdNavigation = btnArray[i].GetComponent<Button>().navigation;
                if (i != 0)
                {
                    pushvdNavigation.selectOnLeft = btnArray[i - 1];
                }
                if (i != btnArray.Length - 1)
                {
                    pushvdNavigation.selectOnRight = btnArray[i + 1];
                }
                pushvdNavigation.selectOnDown = productFirstSelectBtn;
                btnArray[i].GetComponent<Button>().navigation = pushvdNavigation;
            }
        }
    }




    /// <summary>
    /// Loads the sever object.
    /// </summary>
    /// <returns>The sever object.</returns>
    IEnumerator LoadSeverObject()
    {
        // Loads the serverObject prefab from the bundle at aBURLJd Server.serverObjectUrl and
        // instantiates it. Passing version 1 to LoadFromCacheOrDownload makes a cached copy of
        // that URL be reused instead of downloaded again. A download error ends the coroutine
        // without creating an object.
        print("isServerFirstInit:  " + isServerFirstInit);


        string serverObjectUrl = aBURLJd["Server"]["serverObjectUrl"].ToString();
        if (serverObjectUrl == null)
            yield break;

        WWW getAbWWW = WWW.LoadFromCacheOrDownload(serverObjectUrl, 1);
        yield return getAbWWW;
        if (getAbWWW.error != null)
            yield break;

        if (getAbWWW.isDone)
        {
            AssetBundleRequest request = getAbWWW.assetBundle.LoadAssetAsync("serverObject", typeof(GameObject));
            yield return request;
            modelPreb = request.asset as GameObject;
            serverObject = Instantiate(modelPreb) as GameObject;
            // isServerFirstInit is set in InitialMenue just before this starts, and is true only
            // when no serverObject(Clone) exists yet, so only the first copy survives scene loads.
            if (isServerFirstInit)
            {
                DontDestroyOnLoad(serverObject);
            }
            yield return serverObject;
            // Unload(false) frees the bundle but leaves the instantiated object and the loaded
            // prefab in place.
            getAbWWW.assetBundle.Unload(false);
        }
    }

    /// <summary>
    /// Fetches the placeholder image that updateModulesMove shows for a pushed video whose preview
    /// has not arrived. With an empty URL or a failed download, OnlineTempSprite stays null.
    /// </summary>
    IEnumerator GetOnlineTempSprite()
    {
        yield return null;

        string Url = PushVideoJd["OnlineTempSpriteURL"]["TempSpriteURL"].ToString();

        if (Url == string.Empty)
            yield break;

        yield return null;
        WWW getSprite2WWW = new WWW(Url);
        yield return getSprite2WWW;

        if (getSprite2WWW.error != null)
            yield break;

        if (getSprite2WWW.isDone)
        {
            Texture2D texture = getSprite2WWW.texture;
            print("texture.width:           " + texture.width);
            // The sprite spans the whole texture with a centred pivot, the same way every sprite
            // in this class is built.
            OnlineTempSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            getSprite2WWW = null;
        }
    }

    /// <summary>
    /// Runs once per pushed-video button: downloads its button image into the button's second Image
    /// and its preview image into vdPreSpriteArray. When the button-image URL is empty, only the
    /// preview is fetched. Button names must be preBtn followed by a number from 1 to the
    /// PushedVideo count, or vdwkfBtn, because the slot index is parsed from the name.
    /// </summary>
    IEnumerator AddPushVideoSpriteFromJson(GameObject go)
    {
        string BtnImgStr = "BtnImgURL";

        yield return null;
        // preBtn4 takes its button image from BtnImgURL; every other button takes it from
        // UnlockBtnImgURL.
        if (go.name == "preBtn4")
        {
            BtnImgStr = "BtnImgURL";
        }
        else
        {
            BtnImgStr = "UnlockBtnImgURL";
        }


        yield return null;
        string Url = PushVideoJd["PushedVideo"][go.name][BtnImgStr].ToString();
        if (Url == string.Empty)
        {
            yield return null;
            string Urlpreview = PushVideoJd["PushedVideo"][go.name]["PreViewImgURL"].ToString();
            if (Urlpreview == string.Empty)
                yield break;
            WWW getSprite3WWW = new WWW(Urlpreview);
            yield return getSprite3WWW;
            if (getSprite3WWW.error != null)
                yield break;

            if (getSprite3WWW.isDone)
            {
                Texture2D texture2 = getSprite3WWW.texture;
                yield return null;
                Sprite sprite2 = Sprite.Create(texture2, new Rect(0, 0, texture2.width, texture2.height), new Vector2(0.5f, 0.5f));
                yield return sprite2;
                int index = 0;
                if (go.name != "vdwkfBtn")
                {
                    // Drops the six characters of "preBtn" and turns the rest into a zero-based
                    // slot, so "preBtn3" gives 3 - 1 = 2. vdwkfBtn takes the last slot, the
                    // PushedVideo count minus 1, which is the same rule updateModulesMove uses to
                    // read it.
                    index = int.Parse(go.name.Remove(0, 6)) - 1;

                }
                else
                {
                    index = PushVideoJd["PushedVideo"].Count - 1;
                }
                vdPreSpriteArray[index] = sprite2;
                getSprite3WWW = null;
               yield break;
            }
            yield break;

        }

        yield return null;
        WWW getSprite1WWW = new WWW(Url);
        yield return getSprite1WWW;
        if (getSprite1WWW.error != null)
            yield break;
       

        if (getSprite1WWW.isDone)
        {
            Texture2D texture = getSprite1WWW.texture;
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            // GetComponentsInChildren lists go itself first, so index 1 skips the first Image
            // found, which is go's own if it has one. The child Image is enabled once it holds the
            // sprite.
            go.GetComponentsInChildren<Image>()[1].sprite = sprite;
            go.GetComponentsInChildren<Image>()[1].enabled = true;
            getSprite1WWW = null;
        }
          yield return null;
            // After the button image, the preview image is fetched as in the empty-URL branch and
            // stored in the same slot.
            string Url2 = PushVideoJd["PushedVideo"][go.name]["PreViewImgURL"].ToString();

            WWW getSprite2WWW = new WWW(Url2);
            yield return getSprite2WWW;
            if (getSprite2WWW.error != null)
                yield break;

            if (getSprite2WWW.isDone)
            {
                Texture2D texture2 = getSprite2WWW.texture;
                yield return null;
                Sprite sprite2 = Sprite.Create(texture2, new Rect(0, 0, texture2.width, texture2.height), new Vector2(0.5f, 0.5f));
                yield return sprite2;
                int index = 0;
                if (go.name != "vdwkfBtn")
                {
                    index = int.Parse(go.name.Remove(0, 6)) - 1;

                }
                else
                {
                    index = PushVideoJd["PushedVideo"].Count - 1;
                }
                vdPreSpriteArray[index] = sprite2;
                getSprite2WWW = null;
            }
    }

    /// <summary>
    /// Sets a product button's image from its URL in ProductBtnImgURL; InitialMenue starts this
    /// only for buttons named in that object. An empty URL or a failed download leaves the button
    /// unchanged.
    /// </summary>
    IEnumerator AddProductBtnSpriteFromJson(GameObject go, string Url)
    {

        if (Url == string.Empty)
            yield break;

        yield return null;
        WWW getSprite1WWW = new WWW(Url);
        yield return getSprite1WWW;
        if (getSprite1WWW.error != null)
            yield break;

        if (getSprite1WWW.isDone)
        {
            Texture2D texture = getSprite1WWW.texture;
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            go.GetComponentsInChildren<Image>()[1].sprite = sprite;
            go.GetComponentsInChildren<Image>()[1].enabled = true;

            // wzmkBtn's image is also given to the Image on the last child of productsModules.
            if (go.name == "wzmkBtn")
            {
                productsModules.transform.GetChild(productsModules.transform.childCount - 1).GetComponent<Image>().sprite = sprite;
                productsModules.transform.GetChild(productsModules.transform.childCount - 1).GetComponent<Image>().enabled = true;
            }

            getSprite1WWW = null;
        }

    }

    /// <summary>
    /// Click handler for each pushed-video button, bound by name in InitialMenue. Before the menu
    /// is ready it only shows the loading canvas for two seconds. After that the steps run in this
    /// order: activation check, preBtn4's develop tip, analytics event, empty-URL tip, saving what
    /// a return from the lesson needs, and launching the player.
    /// </summary>
    public void VideoPreviewPlay(string BtnName)
    {
        if(!isObjGeted)
        {
            StartCoroutine(WaitForLoadingTip(2));

            return;
        }

        

        // preBtn1 skips this check. Any other video needs curDeviceIsActived set to 1 in
        // PlayerPrefs, unless its JSON isFree is the string "true".
        if (BtnName != "preBtn1")
        {
            if (PlayerPrefs.GetInt("curDeviceIsActived") != 1 && PushVideoJd["PushedVideo"][BtnName]["isFree"].ToString() != "true")
            {
                print("77777777777777777777777  :" + PushVideoJd["PushedVideo"][BtnName]["isFree"].ToString());
                ShowNeedAciveTips();
                return;
            }
        }

        // preBtn4 reaches this only after passing the activation check, and then plays nothing.
        if (BtnName == "preBtn4")
        {
            ShowDevelopTips();
            return;
        }

        int openLesson = 1;
        string videoUrl = PushVideoJd["PushedVideo"][BtnName]["VideoURL"].ToString();

        // LessonNum must be an integer string or int.Parse throws. 0 marks a plain video; any
        // other number marks a lesson tied to a game scene.
        openLesson = int.Parse(PushVideoJd["PushedVideo"][BtnName]["LessonNum"].ToString());

        string eventName = PushVideoJd["PushedVideo"][BtnName]["EventName"].ToString();
        // The event is sent before the URL is checked, so it is still sent for a video that has no
        // URL.
        Analytics.Event(eventName, "首页视频");
        if (videoUrl == string.Empty)
        {
            ShowDevelopTips();
            return;
        }      

        if (openLesson != 0)
        {
            if (PushVideoJd["PushedVideo"][BtnName]["GameScene"].ToString() == "GAMETY")
            {
                // A GAMETY lesson also stores its second-part video URL, found under BURL plus the
                // lesson number; LessonNum 2 reads aBURLJd Video.BURL2.
                PlayerPrefs.SetString(videoPartBUrlStr, aBURLJd["Video"]["BURL" + PushVideoJd["PushedVideo"][BtnName]["LessonNum"].ToString()].ToString());
            }
            PlayerPrefs.SetInt(openedLessonNumStr, openLesson);
            // SetProductsModulesFirstSelect later reads this name, and because it is non-empty the
            // next menu load skips the start movie and the notice board.
            PlayerPrefs.SetString(gameOutedToSelectStr, BtnName);
        }

        if (openLesson != 0)
        {
            disScene = PushVideoJd["PushedVideo"][BtnName]["GameScene"].ToString();
            // Only these exact version strings use the StartNewPlayer calls. Under them, a scene
            // other than GAMESG or GAMETY launches nothing.
            if (Application.version == "4.1" || Application.version == "4.1.1" || Application.version == "4.1.2")
            {
                 if (disScene == "GAMESG")
                {
                    // The SG lesson data is keyed by "SG" plus the lesson number, e.g. SG3 for
                    // LessonNum 3. It supplies the title, the step times (parsed as ints) and the
                    // picture URLs passed to the player.
                    string jsonUrl = PushVideoJd["SGVideo"]["SG" + openLesson.ToString()]["videoUrl"].ToString();
                    string name = PushVideoJd["SGVideo"]["SG" + openLesson.ToString()]["name"].ToString();

                    int[] stepTime = new int[PushVideoJd["SGVideo"]["SG" + openLesson.ToString()]["stepTime"].Count];
                    for (int i = 0; i < stepTime.Length; i++)
                    {
                        stepTime[i] = int.Parse(PushVideoJd["SGVideo"]["SG" + openLesson.ToString()]["stepTime"][i].ToString());
                    }

                    string[] picUrl = new string[PushVideoJd["SGVideo"]["SG" + openLesson.ToString()]["picUrl"].Count];
                    for (int i = 0; i < picUrl.Length; i++)
                    {
                        picUrl[i] = PushVideoJd["SGVideo"]["SG" + openLesson.ToString()]["picUrl"][i].ToString();
                    }


                    string passValue = gameObject.name;

                    PlayVideoInAndroid(videoUrl, name, stepTime, picUrl, passValue);
                }
                else if (disScene == "GAMETY")
                {
                     string passValue = gameObject.name;
                     PlayVideoInAndroid(videoUrl, string.Empty, passValue);

                }
            }
            else
            {
                // On any other version, lessons go to StartActivity0, while plain videos below go
                // to StartActivity2.
                BtnToAndroidVideoViwe(videoUrl);
            }
        }
        else
        {
            if (Application.version == "4.1" || Application.version == "4.1.1" || Application.version == "4.1.2")
            {
                try
                {
                    // A failure here is printed, and playback is started anyway.
                    SetObjStringInAndroid(gameObject.name);
                }
                catch (Exception  ee)
                {
                    print(ee);
                }

                PlayVideoInAndroid(videoUrl, string.Empty);
            }
            else
            {
                BtnToAndroidVideoViwe2(videoUrl);
            }
        }
    }

    /// <summary>
    /// Clicks whichever button the preview button's down link points at. InitialMenue sets that
    /// link, and SelectObjCheck re-aims it at the last pushed-video button left, so the preview
    /// opens that video. A down link must be set before this runs.
    /// </summary>
    public void VideoPreviewBtn()
    {
        videoPreviewBtn.GetComponent<Button>().navigation.selectOnDown.gameObject.GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>
    /// Moves focus to tGo, then after one second fires its click handlers as if it had been
    /// pressed.
    /// </summary>
    IEnumerator SelectNextVideBtn(GameObject tGo)
    {
        es.SetSelectedGameObject(tGo);
        yield return new WaitForSeconds(1);
        tGo.GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>
    /// Plays the XAY video from aBURLJd. Under versions 4.1, 4.1.1 and 4.1.2, auto-play of the next
    /// video is turned off first; a failure there is printed and playback still starts.
    /// </summary>
    public void YuErJingBtn()
    {
        string url = aBURLJd["Video"]["XAY"].ToString();
        if (Application.version == "4.1" || Application.version == "4.1.1" || Application.version == "4.1.2")
        {
            try
            {
                SetAutoPlayNextFunctionInAndroid(false);
            }
            catch (Exception e)
            {
                print(e);
            }
            PlayVideoInAndroid(url, string.Empty);
        }
        else
        {

            BtnToAndroidVideoViwe2(url);
        }
    }




    /// <summary>
    /// Initial the notice board
    /// </summary>
    /// <returns>The notice board.</returns>
    IEnumerator InitialNoticeBoard()
    {
        // Builds the notice board from a bundle, gives it the image at NoticeSet.SpriteURL and a
        // button that opens the purchase panel, then focuses it once the menu is ready.
        // InitialMenue starts this only on a fresh start. An empty sprite URL or a failed download
        // ends the coroutine first, so the board stays hidden.
        string downloadPath = aBURLJd["OtherPage"]["NoticeBoardURL"].ToString();
        yield return null;

        WWW noticeWWW = WWW.LoadFromCacheOrDownload(downloadPath, 1);
        if (noticeWWW.error != null)
        {
            Debug.Log("noticeWWW 加载 出错");
            yield break;
        }

        // Polls one frame at a time, printing progress, until the download ends. The error is
        // checked again afterwards because a download error is only known then.
        while (!noticeWWW.isDone)
        {
            yield return null;
            print(noticeWWW.progress);
        }
        if (noticeWWW.error != null)
        {
            Debug.Log("noticeWWW 加载 出错");
            yield break;
        }
        if (noticeWWW.isDone)
        {
            AssetBundleRequest request = noticeWWW.assetBundle.LoadAssetAsync("noticeBoard", typeof(GameObject));
            yield return request;
            UnityEngine.Object obj = request.asset as GameObject;
            noticeBoard = Instantiate(obj) as GameObject;
            yield return noticeBoard;
            // Setting parent this way keeps the world position, so the anchored position and the
            // scale are reset to zero and one afterwards.
            noticeBoard.transform.parent = transform;
            noticeBoard.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0, 0, 0);
            noticeBoard.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

            // The prefab must hold the image as child 0 and the button as child 1.
            noticeImg = noticeBoard.transform.GetChild(0).gameObject;
            noticeBtn = noticeBoard.transform.GetChild(1).gameObject;
            // The board stays hidden until the focus call at the end.
            noticeBoard.SetActive(false);
            noticeWWW.assetBundle.Unload(false);

            yield return null;
            string Url = PushVideoJd["NoticeSet"]["SpriteURL"].ToString();
            if (Url == string.Empty)
            {
                Debug.Log("noticeWWW 加载 出错");
                yield break;
            }
            yield return null;
            WWW getSprite2WWW = new WWW(Url);
            yield return getSprite2WWW;
            if (getSprite2WWW.error != null)
            {
                Debug.Log("noticeWWW 加载 出错");
                yield break;
            }

            if (getSprite2WWW.isDone)
            {
                Texture2D texture2 = getSprite2WWW.texture;
                noticeImg.GetComponent<Image>().sprite = Sprite.Create(texture2, new Rect(0, 0, texture2.width, texture2.height), new Vector2(0.5f, 0.5f));
                getSprite2WWW = null;
            }

            yield return null;
            noticeBtn.GetComponent<Button>().onClick.AddListener(BuyCourses);

            yield return null;

            // Waits until SetValue has found the purchase panel and InitialMenue has finished.
            while (panel_InAppPurchase == null || !isObjGeted)
            {
                yield return null;
            }

            SetFocusObj(noticeBoard, true, 0);
        }
    }

    /// <summary>
    /// Loads the prefab abName from a bundle, places it under parentGo, then fills matching public
    /// fields from its children through SetValue. siblingIndex picks the draw order: -1 (or the
    /// topMainPage prefab) goes first, values up to 10 go just below the last child, and larger
    /// values go last.
    /// </summary>
    IEnumerator SetPrefabFromUrl(string Url, string abName, GameObject prefabGo, GameObject parentGo, Vector3 position3d, int siblingIndex, bool active)
    {
       
        print("prefabGo:  " + abName);

        WWW getTopPageAbWWW = WWW.LoadFromCacheOrDownload(Url, 1);
        yield return getTopPageAbWWW;
        if (getTopPageAbWWW.error != null)
        {
            print("prefabGo:  " + abName + "  ,  " + getTopPageAbWWW.error);
            yield break;
        }

        if (getTopPageAbWWW.isDone)
        {
            AssetBundleRequest request = getTopPageAbWWW.assetBundle.LoadAssetAsync(abName, typeof(GameObject));
            yield return request;
            modelPreb = request.asset as GameObject;
            prefabGo = Instantiate(modelPreb) as GameObject;
            yield return prefabGo;
            prefabGo.SetActive(active);
            prefabGo.transform.parent = parentGo.transform;


            if (prefabGo.name == "topMainPage(Clone)" || siblingIndex == -1)
            {
                prefabGo.transform.SetSiblingIndex(0);
            }
            else if (siblingIndex <= 10)
            {
                // childCount already includes the new object, so childCount - 2 puts it one place
                // before the last child; with five children it goes to index 3.
                prefabGo.transform.SetSiblingIndex(prefabGo.transform.parent.childCount - 2);
            }
            else
            {
                prefabGo.transform.SetAsLastSibling();
            }

            prefabGo.GetComponent<RectTransform>().anchoredPosition3D = position3d;
            prefabGo.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);
            modelPreb = null;
            yield return modelPreb;
            getTopPageAbWWW.assetBundle.Unload(false);
            yield return null;

            StartCoroutine(SetValue(prefabGo));

        }
    }



    /// <summary>
    /// Shows a page loaded from a bundle. When disObj already exists it is only focused again.
    /// Otherwise it is downloaded, instantiated, placed by the same sibling rules as
    /// SetPrefabFromUrl and then focused. A download error ends the coroutine before anything is
    /// placed.
    /// </summary>
    IEnumerator DownLoadAbCache(WWW abWWW, string downloadPath, string disObjName, GameObject disObj, GameObject parentGo, Vector3 position3d, int siblingIndex)
    {
        if (disObj != null)
        {
            print("disObj != null");
            SetFocusObj(disObj, false, 0);
            yield break;
        }

        yield return null;
        abWWW = WWW.LoadFromCacheOrDownload(downloadPath, 1);
        if (abWWW.error != null)
        {
            Debug.Log("加载 出错");
            yield break;
        }

        while (!abWWW.isDone)
        {
            yield return null;
            print("progress:  " + abWWW.progress);
        }
        if (abWWW.error != null)
        {
            Debug.Log("加载 出错");
            yield break;
        }
        yield return null;
        if (abWWW.isDone)
        {
            AssetBundleRequest modelPrebReq2 = abWWW.assetBundle.LoadAssetAsync(disObjName, typeof(GameObject));
            yield return modelPrebReq2;
            UnityEngine.Object resources = modelPrebReq2.asset;
            disObj = Instantiate(resources) as GameObject;
            yield return disObj;
            resources = null;
        }

        disObj.transform.parent = parentGo.transform;
        if (disObj.name == "topMainPage(Clone)" || siblingIndex == -1)
        {
            disObj.transform.SetSiblingIndex(0);
        }
        else if (siblingIndex <= 10)
        {
            disObj.transform.SetSiblingIndex(disObj.transform.parent.childCount - 2);
        }
        else
        {
            disObj.transform.SetAsLastSibling();
        }

        disObj.GetComponent<RectTransform>().anchoredPosition3D = position3d;

        disObj.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

        modelPreb = null;
        yield return modelPreb;

        // The selection from before the new page is focused is kept in tempSelectGo.
        tempSelectGo = es.currentSelectedGameObject;

        SetFocusObj(disObj, false, 0);


        yield return null;
        print(es.currentSelectedGameObject);

        abWWW.assetBundle.Unload(false);
    }



    /// <summary>
    /// Acts only when the selected object differs from the one remembered in tempSelectGoForTMpage
    /// from an earlier frame. The pushed-video side is made up of buttons under updateModules and
    /// topPage; the product side is made up of buttons under productsModules and mainPage.
    /// </summary>
    void SelectObjCheck()
    {

        // With nothing selected, the remembered object is kept, so the next real selection is
        // compared with the last one before the gap.
        if (es.currentSelectedGameObject == null)
            return;

        // The first selection seen is only remembered; no sound or movement follows.
        if (tempSelectGoForTMpage == null)
        {
            tempSelectGoForTMpage = es.currentSelectedGameObject;
            return;
        }

        if (tempSelectGoForTMpage != es.currentSelectedGameObject)
        {
            // Moving from a pushed video up to the preview button remembers that video and makes
            // down from the preview and yuerjing buttons lead back to it.
            if (tempSelectGoForTMpage.transform.parent.name == "updateModules" && es.currentSelectedGameObject.name == "videoPreviewBtn")
            {
                NextBtnAudio.Play();
                print("select change to videoPreviewBtn !!!!!!!!    " + tempSelectGoForTMpage);

                pushvdFirstSelectBtn = tempSelectGoForTMpage.GetComponent<Button>();
                StartCoroutine(ChangeSelectNavigation(videoPreviewBtn, pushvdFirstSelectBtn, "down"));
                StartCoroutine(ChangeSelectNavigation(yuerjingBtn, pushvdFirstSelectBtn, "down"));
            }
            else if (tempSelectGoForTMpage.name == "yuerjingBtn" && es.currentSelectedGameObject.transform.parent.name == "updateModules")
            {
                    NextBtnAudio.Play();
            }
            else if (tempSelectGoForTMpage.name == "videoPreviewBtn" && es.currentSelectedGameObject.transform.parent.name == "updateModules")
            {
                NextBtnAudio.Play();
            }


            // A move between the products and the menu buttons restarts the sound; any other move
            // plays it only if it is not already playing. A move that played it in the chain
            // above, such as into videoPreviewBtn, falls to the else here and is not restarted.
            if (tempSelectGoForTMpage.transform.parent.name == "productsModules" && es.currentSelectedGameObject.transform.parent.name == "menueModules")
            {
                print("select change to mainmenue !!!!!!!!    " + tempSelectGoForTMpage);
                NextBtnAudio.Play();

             }
             else if (tempSelectGoForTMpage.transform.parent.name == "menueModules" && es.currentSelectedGameObject.transform.parent.name == "productsModules")
             {
                print("select change to mainmenue !!!!!!!!    " + tempSelectGoForTMpage);
                NextBtnAudio.Play();
             }
             else 
            {
                if (!NextBtnAudio.isPlaying)
                {
                    NextBtnAudio.Play();
                }
            }


            // Any selection inside the pushed-video row swaps the preview image to that video's.
            if (es.currentSelectedGameObject.transform.parent.name == "updateModules")
            {
                print("updateModulesMove===========");
                updateModulesMove();
            }

            if (tempSelectGoForTMpage.transform.parent.name == "updateModules" || tempSelectGoForTMpage.transform.parent.name == "topPage")
            {
                if (es.currentSelectedGameObject.transform.parent.name == "productsModules" || es.currentSelectedGameObject.transform.parent.name == "mainPage")
                {
                    pushvdFirstSelectBtn = tempSelectGoForTMpage.GetComponent<Button>();
                    print("page change to productsModules !!!!!!!!    " + pushvdFirstSelectBtn);


                    if (downArrowTip.activeSelf)
                    {
                        downArrowTip.gameObject.SetActive(false);
                    }

                    // Slides topMainPage to y 130 and makes up from every product button return to
                    // the pushed-video button just left.
                    StartCoroutine(PageChangeMove(topMainPage, 130));
                    StartCoroutine(ChangeSelectNavigation(productsModules, pushvdFirstSelectBtn, "up"));
                }
            }

            if (tempSelectGoForTMpage.transform.parent.name == "productsModules" || tempSelectGoForTMpage.transform.parent.name == "mainPage")
            {
                if (es.currentSelectedGameObject.transform.parent.name == "updateModules" || es.currentSelectedGameObject.transform.parent.name == "topPage")
                {
                    pushvdFirstSelectBtn = tempSelectGoForTMpage.GetComponent<Button>();
                    print("page change to updateModules  !!!!!!!!     " + productFirstSelectBtn);
                    // The reverse move slides topMainPage to y -540 and makes down from every
                    // pushed-video button lead to the product button just left, which is also
                    // stored in pushvdFirstSelectBtn.
                    StartCoroutine(PageChangeMove(topMainPage, -540));
                    StartCoroutine(ChangeSelectNavigation(updateModules, pushvdFirstSelectBtn, "down"));
                }
            }


        }
        // Updated even when nothing changed, so each change of selection is handled once.
        tempSelectGoForTMpage = es.currentSelectedGameObject;
    }

}

/// <summary>
/// The other half of the home-menu handler: its fields, the start-up that builds the menu from the
/// ABURL and pushed-video JSON, and the small page, tip and Android-player helpers its methods call.
/// MainMenueObjManager sets aBURLJd, loadingCanvas and the sounds by reflection, then enables it.
/// </summary>
public partial class MainMenueUIHandle
{
    /// <summary>
    /// These are PlayerPrefs keys; the values stored under them outlive scene loads and app
    /// restarts.
    /// </summary>
    string gameOutedToSelectStr = "GameOutedToSelect";
    string isGameOutedStr = "IsGameOuted";
    string userAgeStr = "UserAge";
    string videoPartBUrlStr = "VideoPartBUrl";
    string openedLessonNumStr = "OpenedLessonNum";
    // CloudHandle saves the pushed-video bundle's URL under this key from the settings row.
    string pushVideoJsonUrlStr = "PushVideoJsonUrl";

    /// <summary>
    /// The URLs read from it here sit under Server, Video and OtherPage.
    /// </summary>
    public JsonData aBURLJd;
    public GameObject loadingCanvas;
    public AudioSource NextBtnAudio;
    public AudioSource NextLevelAudio;
    public AudioSource LevelPageOpenAudio;
    public AudioSource BGMAudio;
    public AudioSource BtnEffectAudio;
    public AudioClip[] lessonMenueSelectSounds;

    // Found by name under this object (SetValue), as for a page loaded from a bundle.
    public GameObject agePage, topMainPage, mainPage, productsModules, updateModules, toolkitBtn, atyBtn,
        videoPreviewBtn, yuerjingBtn, downArrowTip, panel_InAppPurchase, needActiveTips, developTips;

    /// <summary>
    /// tempSelectGoForTMpage is the selection SelectObjCheck saw on its last run; tempSelectGo is
    /// the selection from before a bundle page was focused.
    /// </summary>
    GameObject noticeBoard, noticeImg, noticeBtn, serverObject, tempSelectGo, tempSelectGoForTMpage;
    EventSystem es;
    FocusHandle focusHandle;
    /// <summary>
    /// pushvdFirstSelectBtn is the button vertical navigation returns to after crossing rows;
    /// productFirstSelectBtn is where down from the pushed-video row leads at start.
    /// </summary>
    Button pushvdFirstSelectBtn, mainMenueFirstSelectBtn, productFirstSelectBtn;
    /// <summary>
    /// Scratch copies used by SetBtnNavigation.
    /// </summary>
    Navigation productNavigation, pushvdNavigation;
    JsonData PushVideoJd;
    UnityEngine.Object modelPreb;
    Sprite OnlineTempSprite;
    /// <summary>
    /// One preview sprite per PushedVideo entry, indexed by the number in the button name; null
    /// slots fall back to OnlineTempSprite.
    /// </summary>
    Sprite[] vdPreSpriteArray;
    /// <summary>
    /// isObjGeted turns true only at the end of InitialMenue. If the pushed-video download fails it
    /// stays false, so Update never checks the selection and video clicks only show the loading
    /// canvas.
    /// </summary>
    bool isServerFirstInit, isObjGeted;
    string disScene;

    void Start()
    {
        // EventSystem.current must exist by Start; every selection read and set in this class goes
        // through es.
        es = EventSystem.current;
        focusHandle = GetComponent<FocusHandle>();
        GetUserAge();
        StartCoroutine(InitialMenue());
    }

    void Update()
    {
        if (isObjGeted)
        {
            SelectObjCheck();
        }
    }

    IEnumerator InitialMenue()
    {
        // Waits for the public fields to be filled, since every later step uses them.
        yield return StartCoroutine(SetValue(gameObject));

        // Version 1 makes a cached bundle be reused. On error the coroutine ends, and the menu
        // stays unready with the loading canvas left as it is.
        WWW pushVideoWWW = WWW.LoadFromCacheOrDownload(PlayerPrefs.GetString(pushVideoJsonUrlStr), 1);
        yield return pushVideoWWW;
        if (pushVideoWWW.error != null)
        {
            print(pushVideoWWW.error);
            yield break;
        }
        // The bundle's PushVideo text asset is parsed as JSON; calling ToString on a TextAsset
        // returns its text.
        PushVideoJd = JsonMapper.ToObject(pushVideoWWW.assetBundle.LoadAsset("PushVideo").ToString());
        pushVideoWWW.assetBundle.Unload(false);
        // Sized to the PushedVideo entries before the sprite coroutines below write into it.
        vdPreSpriteArray = new Sprite[PushVideoJd["PushedVideo"].Count];

        SetBtnNavigation(productsModules.transform);
        SetBtnNavigation(updateModules.transform);
        foreach (Button btn in updateModules.GetComponentsInChildren<Button>())
        {
            // Copied into a local so each listener keeps its own button's name.
            string btnName = btn.name;
            btn.onClick.AddListener(() => VideoPreviewPlay(btnName));
            StartCoroutine(AddPushVideoSpriteFromJson(btn.gameObject));
        }
        // Only product buttons named in ProductBtnImgURL get a downloaded image.
        foreach (Button btn in productsModules.GetComponentsInChildren<Button>())
        {
            if (PushVideoJd["ProductBtnImgURL"].ContainsKey(btn.name))
            {
                StartCoroutine(AddProductBtnSpriteFromJson(btn.gameObject, PushVideoJd["ProductBtnImgURL"][btn.name].ToString()));
            }
        }
        videoPreviewBtn.GetComponent<Button>().onClick.AddListener(VideoPreviewBtn);
        yuerjingBtn.GetComponent<Button>().onClick.AddListener(YuErJingBtn);
        StartCoroutine(GetOnlineTempSprite());

        // Only the first menu of a run keeps its server object across scene loads.
        isServerFirstInit = GameObject.Find("serverObject(Clone)") == null;
        StartCoroutine(LoadSeverObject());

        // Focus starts on the preview button above the first pushed video; back from a game the
        // saved button is selected again instead, and the notice board only pops up on a fresh start.
        StartCoroutine(ChangeSelectNavigation(videoPreviewBtn, pushvdFirstSelectBtn, "down"));
        StartCoroutine(ChangeSelectNavigation(yuerjingBtn, pushvdFirstSelectBtn, "down"));
        // Default focus; SetProductsModulesFirstSelect below may replace it.
        es.SetSelectedGameObject(videoPreviewBtn);
        if (PlayerPrefs.GetString(gameOutedToSelectStr) == string.Empty)
        {
            StartCoroutine(InitialNoticeBoard());
        }
        SetProductsModulesFirstSelect();

        // The loading canvas is hidden while the sprite, server-object and notice-board coroutines
        // may still be running.
        loadingCanvas.SetActive(false);
        isObjGeted = true;
    }

    /// <summary>
    /// Fills the public GameObject fields from the objects under go that carry their names (with or
    /// without "(Clone)"), as the level pages do.
    /// </summary>
    IEnumerator SetValue(GameObject go)
    {
        // Inactive objects are included, and GetFields without flags returns only public fields.
        // If several objects match one field, the last one visited wins. go itself is visited
        // first, so its own name can match too.
        foreach (Transform tf in go.GetComponentsInChildren<Transform>(true))
        {
            foreach (System.Reflection.FieldInfo field in GetType().GetFields())
            {
                if (field.FieldType == typeof(GameObject) && (tf.name == field.Name || tf.name == field.Name + "(Clone)"))
                {
                    field.SetValue(this, tf.gameObject);
                }
            }
        }
        yield return null;
    }

    /// <summary>Points the up or down navigation of every button under go at target.</summary>
    IEnumerator ChangeSelectNavigation(GameObject go, Button target, string direction)
    {
        // Takes effect one frame after starting. Any direction other than "up" changes the down
        // link, and each Navigation struct is copied, changed and written back.
        yield return null;
        foreach (Button btn in go.GetComponentsInChildren<Button>())
        {
            Navigation nav = btn.navigation;
            if (direction == "up")
            {
                nav.selectOnUp = target;
            }
            else
            {
                nav.selectOnDown = target;
            }
            btn.navigation = nav;
        }
    }

    /// <summary>Slides the page to height posY over ten frames.</summary>
    IEnumerator PageChangeMove(GameObject page, int posY)
    {
        RectTransform rt = page.GetComponent<RectTransform>();
        // Each frame closes half of the remaining gap, then the last line snaps to the target.
        // From -540 to 130, the gap of 670 shrinks to about 0.65 after ten frames.
        for (int i = 0; i < 10; i++)
        {
            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, Mathf.Lerp(rt.anchoredPosition.y, posY, 0.5f));
            yield return null;
        }
        rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, posY);
    }

    /// <summary>
    /// The preview button shows the preview image of the pushed video now selected (the online
    /// placeholder until it has loaded); its slot is the one AddPushVideoSpriteFromJson fills.
    /// </summary>
    void updateModulesMove()
    {
        string btnName = es.currentSelectedGameObject.name;
        // Uses the same slot rule as AddPushVideoSpriteFromJson: "preBtn2" reads slot 1 and
        // vdwkfBtn reads the last slot. Names in the row must have one of these forms for
        // int.Parse to succeed.
        int index = btnName == "vdwkfBtn" ? vdPreSpriteArray.Length - 1 : int.Parse(btnName.Remove(0, 6)) - 1;
        // An empty slot shows OnlineTempSprite, which may itself still be null.
        videoPreviewBtn.GetComponent<Image>().sprite = vdPreSpriteArray[index] ?? OnlineTempSprite;
    }

    void SetFocusObj(GameObject setObj, bool currentFocusActive, int selectBtnNum)
    {
        // Every focus change in this class goes through the FocusHandle taken from this object in
        // Start.
        focusHandle.SetFocusObj(setObj, currentFocusActive, selectBtnNum);
    }

    IEnumerator WaitForLoadingTip(int seconds)
    {
        // Shows the loading canvas for the given seconds, and afterwards hides it only if the menu
        // has become ready meanwhile.
        loadingCanvas.SetActive(true);
        yield return new WaitForSeconds(seconds);
        loadingCanvas.SetActive(!isObjGeted);
    }

    void ShowNeedAciveTips()
    {
        SetFocusObj(needActiveTips, true, 0);
    }

    void ShowDevelopTips()
    {
        SetFocusObj(developTips, true, 0);
    }

    public void BuyCourses()
    {
        SetFocusObj(panel_InAppPurchase, true, 0);
    }

    IEnumerator ShowToolkitPageFromLevelOut()
    {
        // Started from SetProductsModulesFirstSelect before InitialMenue sets isObjGeted, so it
        // opens the purchase panel on a later frame, after setup finishes.
        while (panel_InAppPurchase == null || !isObjGeted)
        {
            yield return null;
        }
        BuyCourses();
    }

    // The native players; they call back on the object whose name they are given.
    void PlayVideoInAndroid(string url, string name, int[] stepTime, string[] picUrl, string objName)
    {
        CallActivity("StartNewPlayer", url, name, stepTime, picUrl, objName);
    }

    void PlayVideoInAndroid(string url, string name, string objName)
    {
        CallActivity("StartNewPlayer", url, name, objName);
    }

    void PlayVideoInAndroid(string url, string name)
    {
        CallActivity("StartNewPlayer", url, name);
    }

    void BtnToAndroidVideoViwe(string Url)
    {
        // The URL and the callback object's name are packed into one string joined by *objname*,
        // so a URL u on an object named Menu is sent as u*objname*Menu.
        CallActivity("StartActivity0", Url + "*objname*" + gameObject.name);
    }

    void BtnToAndroidVideoViwe2(string Url)
    {
        CallActivity("StartActivity2", Url + "*objname*" + gameObject.name);
    }

    void SetObjStringInAndroid(string objName)
    {
        CallActivity("SetObjString", objName);
    }

    void SetAutoPlayNextFunctionInAndroid(bool isAutoPlay)
    {
        CallActivity("SetAutoPlayNextFunction", isAutoPlay);
    }

    /// <summary>
    /// Calls a Java method by name on the current activity of Unity's Android player and passes the
    /// arguments through, so each overload above reaches the Java method whose parameters match its
    /// argument list.
    /// </summary>
    static void CallActivity(string method, params object[] args)
    {
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call(method, args);
    }
}
