/*
 * Drives the older TV menu through a headless Unity host, using only remote-style input. The
 * helpers build the menu prefab's object tree by name and tag, deactivating the pages the menu
 * opens itself, and put a settings row into the in-memory cloud store before the scene starts.
 * Each test then selects a button, taps OK or a direction, steps or runs the host, and checks page
 * visibility, the selected object, player prefs, cloud rows, log lines and requests to a local
 * backend. Prefs preset before BuildMenu decide the first page shown: age page, login panel or
 * main page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Backend;
using cn.bmob.api;
using cn.bmob.io;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The older TV menu (MainMenueHandle with ButtonListener on its buttons): jobs A03–A09.</summary>
    public class MenuAccountTests : SceneTest
    {
        const KeyCode Ok = (KeyCode)10; // the remote's DPAD_CENTER
        EventSystem es;
        GameObject ui;
        MainMenueHandle menu;

        /// <summary>
        /// Creates a child under parent through Make, sets the tag only when one is given, and adds
        /// each listed component type in order.
        /// </summary>
        GameObject Go(string name, GameObject parent, string tag = null, params Type[] parts)
        {
            var go = Make(name, parent);
            if (tag != null) go.tag = tag;
            foreach (var t in parts) go.AddComponent(t);
            return go;
        }
        /// <summary>
        /// Every menu button gets Button, Image and ButtonListener. Its world position matters
        /// because the remote's arrow keys move between buttons by where they sit.
        /// </summary>
        GameObject Btn(string name, GameObject parent, string tag = null, float x = 0, float y = 0)
        {
            var b = Go(name, parent, tag, typeof(Button), typeof(Image), typeof(ButtonListener));
            b.transform.position = new Vector3(x, y, 0);
            return b;
        }
        /// <summary>
        /// A page carries an AudioSource and one child button per name, all created while the page
        /// is still active.
        /// </summary>
        GameObject Page(string name, GameObject parent, params string[] buttons)
        {
            var p = Go(name, parent, null, typeof(AudioSource));
            foreach (var b in buttons) Btn(b, p);
            return p;
        }
        /// <summary>
        /// Searches inactive objects too, so pages can be found while hidden. It returns the first
        /// match, so repeated names such as "lock" resolve to the first one in hierarchy order. It
        /// throws if no object has that name.
        /// </summary>
        GameObject Find(string name) => ui.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;
        T Get<T>(string name) where T : Component => Find(name).GetComponent<T>();
        /// <summary>Runs frames until done; replies from the backend come on its own thread.</summary>
        static void StepUntil(Func<bool> done)
        {
            // Polls against the wall clock, not frame count, for at most 20 seconds, sleeping 1 ms
            // between host steps so backend threads get time to reply. The final assert fails the
            // test on timeout.
            for (var until = DateTime.Now.AddSeconds(20); !done() && DateTime.Now < until; System.Threading.Thread.Sleep(1)) Host.Step();
            Assert.True(done());
        }
        /// <summary>
        /// Selects the named object in the EventSystem, then taps the remote's OK key, so the press
        /// reaches whatever ButtonListener that object carries.
        /// </summary>
        void Click(string name) { es.SetSelectedGameObject(Find(name)); Host.Tap(Ok); }

        /// <summary>The menu scene as the menu prefab holds it, with its cloud settings row.</summary>
        void BuildMenu(bool dinosaurLocked = true)
        {
            // The row has to be in the store before CloudHandle wakes, because the menu reads its
            // unlock lists and bundle files while starting up. Lessons 1–5 and games 1–5 start
            // unlocked.
            BmobStore.Insert("DefaultSettingTable", new Dictionary<string, object> {
                { "DefaultSettingNum", 0 }, { "DefaultUnlockles", new[] { "1", "2", "3", "4", "5" } },
                { "DefaultUnlockgame", new[] { "1", "2", "3", "4", "5" } },
                { "UIFile", new BmobFile { url = "http://files.example/2017/uifile.unity3d" } },
                { "VideoJson", new BmobFile { url = "http://files.example/2017/videojson.unity3d" } } });
            es = Make<EventSystem>("EventSystem");
            var cloud = Make("CloudHandle");
            cloud.AddComponent<BmobUnity>();
            cloud.AddComponent<CloudHandle>();

            ui = Make("menuePrefab");
            var canvas = Go("Canvas", ui, "canvas");
            Go("messageText", ui, null, typeof(Text));
            Go("countDownText", ui, null, typeof(Text));
            Go("rightTopAgeImg", ui, null, typeof(Image));
            foreach (var a in new[] { "NextBtnAudio", "NextLevelAudio", "LevelPageOpenAudio", "BtnEffectAudio", "BGMAudio" })
                Go(a, ui, "audiosource", typeof(AudioSource));
            Go("Kl_1", ui); Go("Kl_dan1", ui);
            Go("child", Go("Kl_dan1_pian1", ui), null, typeof(MeshRenderer));
            var hidden = new List<GameObject> { Go("loadingImg", ui), Go("movieloadingImg", ui), Go("loadingSlider", ui, null, typeof(Slider)) };

            // Each page goes into hidden and is only deactivated at the end. Child pages and
            // buttons are created under active parents, and Find can still reach them afterwards.
            hidden.Add(Page("agePage", canvas));
            foreach (var age in new[] { "3_age", "4_age", "5_age" }) Btn(age, Find("agePage"), "agebtn");
            hidden.Add(Page("mainPage", canvas, "showHelpBtn", "personalCenterBtn", "courseBtn", "yolkParkBtn", "moreInfoBtn"));
            var level = Page("levelPage", canvas);
            hidden.Add(level);
            // Two rows of five lessons. Lesson n sits at x = 200·j and y = −300·l; for example,
            // lesson2 is at (200, 0) and lesson7 at (200, −300), so DownArrow from lesson2 lands
            // on lesson7.
            for (int l = 0; l < 2; l++)
            {
                var row = Go("level" + (l + 1), level, "levelBtn", typeof(Outline));
                for (int j = 0; j < 5; j++)
                {
                    var lesson = Btn("lesson" + (l * 5 + j + 1), row, "lessonbtn", 200 * j, -300 * l);
                    // Child order matters: title is child 0 and lock is child 1. The tests read
                    // the lock icon through GetChild(1).
                    Go("title", lesson, "lessonTopTitle", typeof(Image));
                    Go("lock", lesson, "LessonLockIcon", typeof(Image));
                }
            }
            // The dinosaur button sits at x = 1000 in the first row, to the right of every lesson.
            // Its lock image's enabled flag is what decides between loading scene 2 and staying on
            // the level page in A06.
            var dino = Btn("dinosaur", Find("level1"), null, 1000, 0);
            Go("egg", dino, null, typeof(Image));
            Go("lock", dino, null, typeof(Image)).GetComponent<Image>().enabled = dinosaurLocked;
            hidden.Add(Page("lessonPage", canvas, "watchBtn", "foundBtn", "creatBtn"));
            Go("lessonPageTopImg", Find("lessonPage"), null, typeof(Image));
            Go("lessonPageBGImg", Find("lessonPage"), null, typeof(Image));
            hidden.Add(Page("movieOutPage", canvas, "outBtn", "wacthAgainBtn", "gameBtn"));
            hidden.Add(Page("quitPage", canvas, "cancelBtn", "yesBtn"));
            hidden.AddRange(new[] { Page("moviePlayPage", canvas), Page("helpPage", canvas), Page("moreInfoPage", canvas) });
            hidden.Add(Page("CourseTips", canvas, "CourseTipBtn"));

            var login = Page("loginPanel", canvas);
            hidden.Add(login);
            var loginPage = Page("loginPage", login, "GetVercode", "login_Yes", "login_Cancel");
            Go("text_phoneNumber", Go("Inputfield_phoneNumber", loginPage, null, typeof(InputField)), null, typeof(Text));
            foreach (var t in new[] { "text_verCode", "text_phoneNumResult", "text_VerCodeTimeCountDown" }) Go(t, loginPage, null, typeof(Text));
            hidden.Add(Page("loginSucessPage", login, "SucessContinue"));

            var buy = Page("panal_InAppPurchase", canvas);
            hidden.AddRange(new[] { buy, Page("panal_UnlockCourse", buy, "btn_BuyCourses", "ActiveBtn") });
            var purchase = Page("panal_PurchasePage", buy);
            Go("scroll", purchase);
            Btn("btn_lift", purchase);
            hidden.Add(purchase);
            var fill = Page("panel_FillOrder", canvas, "fillOrder_CreateOrder", "fillOrder_Cancle");
            foreach (var t in new[] { "fillOrder_ConsigneeName", "fillOrder_ConsigneePhoneNumber", "fillOrder_ConsigneeAddress" }) Go(t, fill, null, typeof(Text));
            Go("QRCode_RawImage", fill, null, typeof(RawImage));
            Go("tip", Go("fillOrder_Tips", fill), null, typeof(Text));
            var order = Page("panel_OrderInfo", canvas, "OrderInfo_Pay", "OrderInfo_Cancle");
            foreach (var t in new[] { "OrderInfo_OrderId", "OrderInfo_ConsigneeName", "OrderInfo_ConsigneePhoneNum", "OrderInfo_ConsigneeAddress" }) Go(t, order, null, typeof(Text));
            Go("personalCenter_UserId", Page("panel_PersonalCenter", canvas), null, typeof(Text));
            // fillOrder_Tips is hidden on its own as well as through its page, so opening
            // panel_FillOrder alone does not show the tip.
            hidden.AddRange(new[] { fill, Find("fillOrder_Tips"), order });
            foreach (var h in hidden) h.SetActive(false);

            // The GameManager also carries AndroidQuit. A09 and MenuStartTests rely on it to
            // handle Back presses and quitting.
            var gm = Make<AndroidQuit>("GameManager").gameObject;
            menu = gm.AddComponent<MainMenueHandle>();
            menu.menuePrefab = ui;
            // The menu's fields are assigned after AddComponent, so they are in place before the
            // host's next step runs its start-up.
            menu.isObjGeted = true;
            // Short silent 4410-sample clips at 44.1 kHz, one per name, standing in for the menu's
            // move, next and back sounds.
            menu.lessonMenueSelectSounds = new[] { "move", "next", "back" }.Select(n => AudioClip.Create(n, 4410, 1, 44100, false)).ToArray();
            // the lesson titles come from the UI bundle named in the settings row
            StepUntil(() => PlayerPrefs.GetInt("FinishCourseNum") == 6 && PlayerPrefs.GetString("ObjectId") != "");
        }

        void OpenLevelPage()
        {
            Click("courseBtn");
            Host.Run(7); // the level page slides in before the remote works there
            Assert.Equal("lesson1", es.currentSelectedGameObject.name);
        }

        BackendServer StartBackend()
        {
            // Every HTTP request the game makes goes through the server, via the http_proxy
            // environment variable. Callers stop it in finally so a failed assert does not leave
            // it running.
            var server = new BackendServer();
            server.Start();
            Environment.SetEnvironmentVariable("http_proxy", server.ProxyUrl);
            return server;
        }

        [Fact]
        public void A03_ChooseAge()
        {
            // With no UserAge pref, the age page comes first with the youngest age selected.
            BuildMenu();
            Assert.True(Find("agePage").activeSelf);
            Assert.Equal("3_age", es.currentSelectedGameObject.name);
            Host.Tap(Ok);
            Assert.Equal(3, PlayerPrefs.GetInt("UserAge"));
            Assert.False(Find("agePage").activeSelf);
            Assert.True(Find("mainPage").activeSelf);
            Host.Step(3);
            // The device row is written a few frames after the choice, and userAge is compared as
            // a 64-bit number.
            Assert.Equal(3L, Convert.ToInt64(BmobStore.Rows("DeviceInforTable").Single()["userAge"]));
        }

        [Fact]
        public void A04_BrowseLevelsAndLessons()
        {
            // Presetting age and registration skips both the age page and the login panel, so the
            // main page opens with courseBtn selected.
            PlayerPrefs.SetInt("UserAge", 3);
            PlayerPrefs.SetInt("userRegistered", 1);
            BuildMenu();
            Assert.Equal("courseBtn", es.currentSelectedGameObject.name);
            Host.Tap(Ok);
            Host.Run(7);
            Assert.True(Find("levelPage").activeSelf);
            Host.Tap(KeyCode.RightArrow);
            Assert.Equal("lesson2", es.currentSelectedGameObject.name);
            Host.Tap(Ok);
            Host.Step(2);
            Assert.True(Find("lessonPage").activeSelf);
            Assert.False(Find("levelPage").activeSelf);
            // OpenedLessonNum takes the lesson's number from its button, here 2 for lesson2.
            Assert.Equal(2, PlayerPrefs.GetInt("OpenedLessonNum"));
            Assert.Equal("watchBtn", es.currentSelectedGameObject.name);
            Host.Tap(KeyCode.Escape);
            Host.Step(2);
            Assert.True(Find("levelPage").activeSelf);
            // Escape from a lesson page returns to the level page and reselects the lesson that
            // was opened.
            Assert.Equal("lesson2", es.currentSelectedGameObject.name);
            Host.Tap(KeyCode.DownArrow);
            Host.Run(1);
            Assert.Equal("lesson7", es.currentSelectedGameObject.name);
            Host.Tap(KeyCode.LeftArrow);
            Assert.Equal("lesson6", es.currentSelectedGameObject.name);
            // Lesson 6 is outside the unlock list (1–5), so its lock icon, child 1, is shown.
            Assert.True(Get<Image>("lesson6").transform.GetChild(1).GetComponent<Image>().enabled);
            Host.Tap(Ok);
            Assert.True(Find("panal_UnlockCourse").activeSelf);
            Assert.Equal("btn_BuyCourses", es.currentSelectedGameObject.name);
            // Confirming a locked lesson opens the unlock panel and leaves OpenedLessonNum
            // unchanged.
            Assert.NotEqual(6, PlayerPrefs.GetInt("OpenedLessonNum"));
        }

        [Fact]
        public void A05_WatchLessonVideoParts()
        {
            PlayerPrefs.SetInt("UserAge", 3);
            PlayerPrefs.SetInt("userRegistered", 1);
            BuildMenu();
            OpenLevelPage();
            Click("lesson4");
            Host.Step(2);
            Assert.Equal("watchBtn", es.currentSelectedGameObject.name);
            Host.Tap(Ok);
            Host.Run(1.5f);
            const string player = "AndroidJava: com.unity3d.player.UnityPlayer.currentActivity.StartActivity0(http://video.example/";
            // On a player request the menu logs an Android call carrying the video URL for part a
            // of the lesson.
            Assert.True(Logged(player + "lesson4_a.mp4)"));
            var gm = GameObject.Find("GameManager");
            // Sent to GameManager the way the native player reports back.
            gm.SendMessage("GetVideoViewState", "c"); // the player ends the part
            Host.Run(1.5f);
            Assert.True(Find("movieOutPage").activeSelf);
            Assert.Equal("wacthAgainBtn", es.currentSelectedGameObject.name);
            Assert.Equal("10秒后自动播放下一集: 森林朋友", Get<Text>("countDownText").text);
            // videoPlayList is a list of lists. The entry at index 3 is lesson 4's, and after one
            // play its element 1 holds 1.
            var plays = (IList<object>)BmobStore.Rows("DeviceInforTable").Single()["videoPlayList"];
            Assert.Equal(1L, Convert.ToInt64(((IList<object>)plays[3])[1]));
            // The countdown is 10 s, so after 11 s the next lesson, 5, has started by itself.
            Host.Run(11);
            Assert.True(Logged(player + "lesson5_a.mp4)"));
            gm.SendMessage("GetVideoViewState", "c");
            Host.Run(2);
            // Lesson 5 is the last one unlocked, so the countdown text changes and lesson 6 never
            // auto-plays, even after 12 s.
            Assert.Equal("请到课程列表里解锁更多课程！", Get<Text>("countDownText").text);
            Host.Run(12);
            Assert.False(Logged(player + "lesson6_a.mp4)"));
            gm.SendMessage("GetVideoViewState", "g"); // the player's own "to the game" button
            Host.Step(3);
            Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        }

        [Fact]
        public void A06_LeaveTheMenu()
        {
            // Build index of the scene the host has active. The menu is scene 0.
            int Scene() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;
            void Build(bool dinosaurLocked)
            {
                // Reset clears the scene and prefs, so every Build starts from an empty host.
                Host.Reset();
                PlayerPrefs.SetInt("UserAge", 3);
                PlayerPrefs.SetInt("userRegistered", 1);
                BuildMenu(dinosaurLocked);
                OpenLevelPage();
            }
            void Leave(string button, int scene)
            {
                Click(button);
                Host.Run(0.5f);
                var slider = Get<Slider>("loadingSlider");
                // Half a second in, the loading slider must be visible and partly filled while
                // scene 0 is still active. This shows the load is asynchronous.
                Assert.True(slider.gameObject.activeInHierarchy && slider.value > 0.3f && slider.value < 0.98f);
                Assert.Equal(0, Scene());
                Host.Run(2);
                Assert.Equal(scene, Scene());
            }
            Build(dinosaurLocked: true);
            Click("dinosaur");
            // A locked dinosaur does nothing: the level page stays and no loading image appears.
            Host.Run(1);
            Assert.True(Find("levelPage").activeSelf);
            Assert.False(Find("loadingImg").activeSelf);
            Host.Tap(KeyCode.Escape);
            Assert.True(Find("mainPage").activeSelf);
            Find("yolkParkBtn").GetComponent<Button>().onClick.AddListener(menu.yolkParkOceanBtn); // wired in the inspector
            Leave("yolkParkBtn", 4);

            Build(dinosaurLocked: false);
            // An unlocked dinosaur loads scene 2 through the same loading bar.
            Leave("dinosaur", 2);

            Build(dinosaurLocked: true);
            Click("lesson1");
            Host.Step(2);
            Click("creatBtn");
            // creatBtn on a lesson page switches to scene 1 right away, with no loading frames.
            Assert.Equal(1, Scene());
        }

        [Fact]
        public void A07_RegisterPhoneBySms()
        {
            // userRegistered is not set, so the login panel opens over the main page.
            PlayerPrefs.SetInt("UserAge", 3);
            var server = StartBackend();
            try
            {
                BuildMenu();
                Assert.True(Find("loginPanel").activeSelf); // first visit of the main page
                Text phone = Get<Text>("text_phoneNumber"), code = Get<Text>("text_verCode"), result = Get<Text>("text_phoneNumResult");
                phone.text = "1381234123";
                Click("GetVercode");
                // A 10-digit number is rejected on the device before any request is sent. That is
                // why only one VerifyCode request is counted at the end.
                Assert.Equal("手机号码格式不正确", result.text);
                phone.text = "13812341234";
                Click("GetVercode");
                StepUntil(() => Logged("verCodeOnServer received"));
                code.text = "12345";
                Click("login_Yes");
                // A wrong code keeps the success page hidden. The real code is then read back from
                // the local backend.
                Assert.Equal("验证码错误", result.text);
                Assert.False(Find("loginSucessPage").activeSelf);
                code.text = server.LastCode("13812341234");
                Click("login_Yes");
                Assert.True(Find("loginSucessPage").activeSelf);
                // UserID comes from an asynchronous backend reply, so the test waits on it instead
                // of asserting at once.
                StepUntil(() => PlayerPrefs.GetInt("UserID") != 0);
                Assert.Equal("13812341234", PlayerPrefs.GetString("phoneNum"));
                Assert.Equal(0, PlayerPrefs.GetInt("curDeviceIsActived")); // the backend grants no activation days
                Click("SucessContinue");
                // Only pressing SucessContinue sets userRegistered and closes the panel.
                Assert.Equal(1, PlayerPrefs.GetInt("userRegistered"));
                Assert.False(Find("loginPanel").activeSelf);
                Assert.Equal(1, server.Requests.Count(r => r.Path == "/VerifyCode/Post"));
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void A08_BuyThePackage()
        {
            // On the Android platform the native plugin calls are made, and they show up as
            // AndroidJava log lines.
            Application.platform = RuntimePlatform.Android;
            PlayerPrefs.SetInt("UserAge", 3);
            PlayerPrefs.SetInt("firstTimeOpenApp", 1);
            var server = StartBackend();
            try
            {
                BuildMenu();
                OpenLevelPage();
                Click("lesson6"); // locked: the unlock panel
                Assert.Equal("btn_BuyCourses", es.currentSelectedGameObject.name);
                Host.Tap(Ok);
                Assert.True(Find("panal_PurchasePage").activeSelf);
                Assert.Equal("btn_lift", es.currentSelectedGameObject.name);
                Host.Tap(Ok);
                // Without userRegistered, the buy button sends the user to phone login first.
                // After login, SucessContinue continues to the order form instead of the menu.
                Assert.True(Find("loginPanel").activeSelf); // buying needs a registered phone first
                Get<Text>("text_phoneNumber").text = "13900001111";
                Click("GetVercode");
                StepUntil(() => Logged("verCodeOnServer received"));
                Get<Text>("text_verCode").text = server.LastCode("13900001111");
                Click("login_Yes");
                StepUntil(() => PlayerPrefs.GetInt("UserID") != 0);
                int uid = PlayerPrefs.GetInt("UserID");
                Click("SucessContinue");
                Assert.True(Find("panel_FillOrder").activeSelf);
                // The QR payload holds the logged-in user's id. The signature that follows it is
                // not checked.
                Assert.True(Logged("QRString is : http://m.kidlessons.example/order/UserAddress?userId=" + uid + "&sign="));
                var qr = (Texture2D)Get<RawImage>("QRCode_RawImage").texture;
                // The QR texture is 222 pixels wide and holds both dark and light pixels, so some
                // code was drawn.
                Assert.Equal(222, qr.width);
                Assert.Contains(qr.GetPixels(), c => c.r < 0.5f);
                Assert.Contains(qr.GetPixels(), c => c.r > 0.5f);

                // The order form fills itself from a user-info poll against the backend. Until an
                // address is stored, the phone field fails the 11-digit check.
                StepUntil(() => Get<Text>("fillOrder_ConsigneeName").text != ""); // the user-info poll
                Click("fillOrder_CreateOrder");
                Assert.Equal("手机号码不能为空且必须为11位！请用手机扫描右侧二维码填写", Get<Text>("tip").text);
                Assert.False(Find("panel_OrderInfo").activeSelf);

                // Storing an address on the backend stands in for the phone form. The next poll
                // copies it into the order form.
                server.SetAddress(uid, "张三", "13900001111", "西湖路1号"); // typed on the phone through the QR link
                StepUntil(() => Get<Text>("fillOrder_ConsigneeAddress").text == "西湖路1号");
                Click("fillOrder_CreateOrder");
                Assert.True(Find("panel_OrderInfo").activeSelf);
                Assert.Equal("dsktbcdef000", Get<Text>("OrderInfo_OrderId").text);
                StepUntil(() => server.Requests.Any(r => r.Path == "/OrderInfo/AddOrder"));
                // The order is stored unpaid before payment starts.
                Assert.Contains("\"isPay\":\"0\"", server.Requests.Last(r => r.Path == "/OrderInfo/AddOrder").Body);

                Click("OrderInfo_Pay");
                Assert.True(Logged("AndroidJava: com.zenrotix.AndroidPluginManager.AndroidPlugin.SetProduct(handict_001, 测试产品一号, 0.01)"));
                Assert.True(Logged("AndroidJava: com.zenrotix.AndroidPluginManager.AndroidPlugin.Pay()"));
                // With no success callback, the order page stays open, the device stays inactive
                // and lesson 6 keeps its lock.
                Host.Run(3); // the native payment never reports success
                Assert.True(Find("panel_OrderInfo").activeSelf);
                Assert.Equal(0, PlayerPrefs.GetInt("curDeviceIsActived"));
                Assert.True(Find("lesson6").transform.GetChild(1).GetComponent<Image>().enabled);
            }
            finally { server.Stop(); }
        }

        [Fact]
        public void A09_PersonalCentreHelpMoreInfoQuit()
        {
            PlayerPrefs.SetInt("UserAge", 3);
            PlayerPrefs.SetInt("userRegistered", 1);
            PlayerPrefs.SetString("phoneNum", "13812341234");
            BuildMenu();
            Click("personalCenterBtn");
            // The stored phone number is shown with its middle four digits replaced by asterisks.
            Assert.Equal("138****1234", Get<Text>("personalCenter_UserId").text);
            foreach (var (button, page) in new[] { ("showHelpBtn", "helpPage"), ("moreInfoBtn", "moreInfoPage") })
            {
                Click(button);
                Assert.True(Find(page).activeSelf);
                // Escape closes a sub-page without reaching the quit handling.
                Host.Tap(KeyCode.Escape);
                Assert.False(Find(page).activeSelf);
                Host.Run(2.5f); // Back presses further apart than AndroidQuit's 2 s
            }
            // Escape on the main page opens the quit page with yesBtn preselected. Confirming with
            // OK requests quit.
            Host.Tap(KeyCode.Escape);
            Host.Step();
            Assert.True(Find("quitPage").activeSelf);
            Assert.Equal("yesBtn", es.currentSelectedGameObject.name);
            Assert.False(Host.QuitRequested);
            Host.Tap(Ok);
            Assert.True(Host.QuitRequested);

            Host.QuitRequested = false;
            // After 2.5 s, Escape presses count afresh. Two quick presses do not quit, and the
            // third one does.
            Host.Run(2.5f);
            Host.Tap(KeyCode.Escape);
            Host.Tap(KeyCode.Escape);
            Assert.False(Host.QuitRequested);
            Host.Tap(KeyCode.Escape);
            Assert.True(Host.QuitRequested);
        }
    }
}
