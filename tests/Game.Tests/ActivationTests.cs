/*
 * Drives the activation, registration-check, lock-page, level-page, speech and platform-plugin
 * code through the test host. Most tests build only the objects a controller reads, either
 * directly or through a Host.SceneBuilders entry that runs when the matching scene loads. They
 * then advance frames with Host.Step or Host.Run and send input with Host.Tap, usually after
 * picking the target through the EventSystem selection. Results are read back from active states,
 * UI texts, PlayerPrefs, BmobStore rows and log lines. Scene builders hand the created controller
 * back through a captured local, because the instance exists only once the scene load has run the
 * builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Backend;
using cn.bmob.api;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using ZXing;
using ZXing.QrCode;

namespace Game.Tests
{
    public class ActivationTests : SceneTest
    {
        static void StepUntil(Func<bool> done)
        {
            // Polls for at most 1000 frames. The 2 ms sleep lets wall-clock time pass between
            // steps, which matters for work that finishes in real time rather than per frame, such
            // as the HTTP calls to the BackendServer in A12.
            for (int i = 0; i < 1000 && !done(); i++) { Host.Step(); Thread.Sleep(2); }
            // Rechecks after the loop so that a condition that never came true fails the test
            // here, instead of the loop simply running out.
            Assert.True(done());
        }

        static void Press(GameObject button, KeyCode key = KeyCode.A)
        {
            // The button is selected before the tap, so the key reaches the control the code
            // treats as current. The key defaults to A.
            EventSystem.current.SetSelectedGameObject(button);
            Host.Tap(key);
        }

        /// <summary>The activation scene (3): every label and panel has an Image and two children with Images.</summary>
        static CheckRegister RegisterScene()
        {
            var es = Make<EventSystem>("EventSystem");
            Make("planeGameObject").AddComponent<MeshRenderer>();
            // Created inactive so that CheckRegister and BmobUnity do not start until every field
            // below is wired; the SetActive(true) at the end starts them.
            var go = Make("CheckRegister", active: false);
            go.AddComponent<BmobUnity>();
            var reg = go.AddComponent<CheckRegister>();
            // Found by reflection, so every public GameObject field of CheckRegister gets its own
            // object named after the field, including a GameObject field added to CheckRegister
            // later. ScanQR_OutPut is one of these fields, and it is replaced further down by an
            // object carrying a Text.
            foreach (var f in typeof(CheckRegister).GetFields().Where(f => f.FieldType == typeof(GameObject)))
            {
                var label = Make(f.Name);
                label.AddComponent<Image>();
                Make<Image>(f.Name + "0", label);
                Make<Image>(f.Name + "1", label);
                f.SetValue(reg, label);
            }
            // The loop made every field object active; these pages must start hidden.
            foreach (var hidden in new[] { reg.panel_Confirm, reg.WantToActivePage, reg.ContinuePage, reg.LoadingPage, reg.cameraCheckImage })
                hidden.SetActive(false);
            reg.es = es;
            reg.ScanQR_OutPut = Make<Text>("ScanQR_OutPut").gameObject;
            // Pressing the submit button through Press raises onClick, which this listener turns
            // into a call to SubmitManualInputKey.
            reg.submitBtn.AddComponent<Button>().onClick.AddListener(reg.SubmitManualInputKey);
            reg.inputFiled = Make<InputField>("InputField");
            reg.inputText = Make<Text>("InputText", reg.inputFiled.gameObject);
            reg.TextHeader = Make<Text>("TextHeader");
            reg.Image = Make<RawImage>("CameraImage");
            reg.cautionSound = Make<AudioSource>("Caution");
            // Activating now runs the controllers' start-up with all fields in place.
            go.SetActive(true);
            return reg;
        }

        [Fact]
        public void A11_ActivateWithCDKey()
        {
            PlayerPrefs.SetString("IsLetvCameraFound", "true");
            string link = "http://cd.example/key/=QR123456";
            // The link is encoded as a 240x240 QR image and served as every webcam frame. The log
            // check below shows that only the text after the final "=" is looked up:
            // ".../key/=QR123456" gives "QR123456".
            var qr = new BarcodeWriter { Format = BarcodeFormat.QR_CODE, Options = new QrCodeEncodingOptions { Width = 240, Height = 240 } }.Write(link);
            Host.SetWebCamFrame(qr, 240, 240);
            CheckRegister reg = null;
            // The builder runs when build index 3 loads. It stores the CheckRegister in reg, which
            // stays null until LoadScene(3) has run it.
            Host.SceneBuilders["Register"] = () => reg = RegisterScene();
            SceneManager.LoadScene(3);
            Host.Run(1.5f);
            // The scene opens in scan mode; the code in the link is looked up and refused.
            Assert.True(reg.ScanQRCodePanel.activeSelf);
            Assert.Equal("Found: QR_CODE / " + link, reg.TextHeader.text);
            Assert.True(Logged("The QRCode Found from WebCam is : QR123456"));
            // The scanned code is refused with the "activation code wrong or missing" message, and
            // the scanRight object is shown.
            Assert.Equal("激活码错误或者不存在", reg.ScanQR_OutPut.GetComponent<Text>().text);
            Assert.True(reg.scanRight.activeSelf);

            // Left arrow switches from scanning to manual key entry.
            Host.Tap(KeyCode.LeftArrow);
            Assert.True(reg.ManualInputPanel.activeSelf);
            // Cleared so the next check shows whether the five-character key produces any message
            // at all.
            reg.ScanQR_OutPut.GetComponent<Text>().text = "";
            reg.inputText.text = "12345";
            Press(reg.submitBtn);
            Host.Step(3);
            // "12345" leaves the output text empty while scanRight stays shown, whereas the
            // nine-character "AB12CD34X" below is looked up and gets the refusal message.
            Assert.True(reg.scanRight.activeSelf);
            Assert.Equal("", reg.ScanQR_OutPut.GetComponent<Text>().text);
            reg.inputText.text = "AB12CD34X";
            Press(reg.submitBtn);
            Host.Step(3);
            Assert.Equal("激活码错误或者不存在", reg.ScanQR_OutPut.GetComponent<Text>().text);

            // Escape leaves for build index 0. No activation flag is stored and no
            // DeviceInforTable row is written, because every key was refused.
            Host.Tap(KeyCode.Escape);
            Host.Run(0.5f);
            Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal(0, PlayerPrefs.GetInt("curDeviceIsActived"));
            Assert.Empty(BmobStore.Rows("DeviceInforTable"));
        }

        [Fact]
        public void A12_RegisterNeedCheck()
        {
            // A local backend answers the phone-app API. http_proxy routes the game's own requests
            // through it; the WebClient below is given the proxy directly.
            var server = new BackendServer();
            server.Start();
            Environment.SetEnvironmentVariable("http_proxy", server.ProxyUrl);
            string phone = "13800001234";
            using (var web = new WebClient { Proxy = new WebProxy(server.ProxyUrl), Encoding = Encoding.UTF8 })
            {
                // The box's owner registered it on the phone app.
                web.UploadString("http://api.kidlessons.example/VerifyCode/Post", "{\"phoneNumber\":\"" + phone + "\"}");
                // Registration needs the verify code the server issued for this phone, read back
                // with LastCode. The device's unique identifier is sent as the iMEI, so the
                // account is tied to this box.
                web.UploadString("http://api.kidlessons.example/ClientUser/Register", "{\"phoneNumber\":\"" + phone + "\",\"verifyCode\":\"" +
                    server.LastCode(phone) + "\",\"userName\":\"Mum\",\"iMEI\":\"" + SystemInfo.deviceUniqueIdentifier + "\"}");
            }
            // A NeedRegister row with needRegister "true" is stored before the menu loads.
            BmobStore.Insert("NeedRegister", new Dictionary<string, object> { { "needRegister", "true" } });
            GameObject button = null;
            // Both objects stay inactive until BmobUnity has been added, so the Bmob component is
            // present when CloudHandle and RegisterNeedCheck start. The chained assignment also
            // hands the activeButton out to the test.
            Host.SceneBuilders["MainMenu"] = () =>
            {
                var cloud = Make("CloudHandle", active: false);
                cloud.AddComponent<BmobUnity>();
                cloud.AddComponent<CloudHandle>();
                cloud.SetActive(true);
                var go = Make("RegisterCheck", active: false);
                go.AddComponent<BmobUnity>();
                go.AddComponent<RegisterNeedCheck>().activeButton = button = Make("activeButton");
                go.SetActive(true);
            };
            SceneManager.LoadScene(0);
            // Waits until the first menu load has copied the account's phone into PlayerPrefs and
            // written an Installed row.
            StepUntil(() => PlayerPrefs.GetString("phoneNum") == phone && BmobStore.Rows("Installed").Count > 0);
            Assert.Equal("Mum", PlayerPrefs.GetString("UserName"));
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, BmobStore.Rows("Installed").Single()["uid"]);
            // After that first load the button is hidden, and the Installed row carries this box's
            // identifier.
            Assert.False(button.activeSelf);

            // The menu start wrote this box's DeviceInforTable row; without a DeviceInforData row the button shows.
            SceneManager.LoadScene(0);
            Host.Step(10);
            // Single requires exactly one DeviceInforTable row, so two menu loads still leave one
            // row for the box.
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, BmobStore.Rows("DeviceInforTable").Single()["uniqueIdentifierID"]);
            Assert.True(button.activeSelf);
            // With no DeviceInforData row for the box, "actived" stays 0 and the button shows.
            Assert.Equal(0, PlayerPrefs.GetInt("actived"));

            // Once this box has a DeviceInforData row, the button stays hidden.
            BmobStore.Insert("DeviceInforData", new Dictionary<string, object> { { "uniqueIdentifierID", SystemInfo.deviceUniqueIdentifier } });
            SceneManager.LoadScene(0);
            Host.Step(10);
            Assert.False(button.activeSelf);
            // A DeviceInforData row for the box hides the button and sets "actived" to 1 on the
            // next load.
            Assert.Equal(1, PlayerPrefs.GetInt("actived"));
            // The server is stopped only after the last assertion.
            server.Stop();
        }

        [Fact]
        public void A13_LockPageWrongPassword()
        {
            var es = Make<EventSystem>("EventSystem");
            // Inactive until every field is set; activation then shows lockPage and writes the
            // device identifier into curDeviceUid.
            var go = Make("LockPageCtrl", active: false);
            var ctrl = go.AddComponent<LockPageCtrl>();
            ctrl.lockPage = Make("lockPage", active: false);
            ctrl.curDeviceUid = Make<Text>("curDeviceUid", ctrl.lockPage);
            ctrl.inputField = Make<InputField>("inputField", ctrl.lockPage).gameObject;
            ctrl.inputPassWard = Make<Text>("inputPassWard", ctrl.inputField);
            ctrl.wornning = Make("wornning", ctrl.lockPage);
            ctrl.wornning.SetActive(false);
            ctrl.eventSystem = es;
            go.SetActive(true);
            Assert.True(ctrl.lockPage.activeSelf);
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, ctrl.curDeviceUid.text);
            ctrl.inputPassWard.text = "12345678";
            // A tap with an eight-digit password entered is refused: the warning shows, the page
            // stays up, the field is cleared and "Actived" stays 0.
            Host.Tap(KeyCode.A);
            Assert.True(ctrl.wornning.activeSelf);
            Assert.True(ctrl.lockPage.activeSelf);
            Assert.Equal("", ctrl.inputPassWard.text);
            Assert.Equal(0, PlayerPrefs.GetInt("Actived"));
        }

        /// <summary>The zoo page bundle's prefab: lesson 1 open, lesson 2 locked, lesson 3 coming soon, an open dinosaur.</summary>
        static void ZooPagePrefab()
        {
            var page = GameObject.CreateAsset("levelPageTY");
            // Registered under the name the page bundle is asked for, so loading the page yields
            // this object.
            Host.Prefabs["levelPageTY"] = page;
            // The lock icon's sprite name carries each button's state. An empty name also leaves
            // the icon inactive.
            foreach (var (name, lockSprite) in new[] { ("lBtn1", ""), ("lBtn2", "suo"), ("lBtn3", "dengdai"), ("dinosaur1", "") })
            {
                var btn = new GameObject(name);
                btn.transform.SetParent(page.transform, false);
                btn.AddComponent<Button>();
                var lockIcon = new GameObject("LessonLockIcon");
                lockIcon.transform.SetParent(btn.transform, false);
                // A 2x2 texture is enough; the sprite exists only to carry a name.
                lockIcon.AddComponent<Image>().sprite = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
                lockIcon.GetComponent<Image>().sprite.name = lockSprite;
                lockIcon.SetActive(lockSprite != "");
            }
        }

        /// <summary>
        /// Builds LevelHandle inactive, activates it, then waits until loadingImg hides, which
        /// marks the page as loaded. A14 calls this again after every scene change to get a fresh
        /// page.
        /// </summary>
        static LevelPageObjMagYX ZooScene()
        {
            Make<EventSystem>("EventSystem");
            var go = Make("LevelHandle", active: false);
            var mag = go.AddComponent<LevelPageObjMagYX>();
            go.AddComponent<LevelhandleYX>();
            mag.canvas = Make("Canvas");
            mag.loadingImg = Make("loadingImg", mag.canvas);
            mag.CourseTips = Make("CourseTips", mag.canvas, false);
            mag.CourseTipBtn = Make<Button>("CourseTipBtn", mag.CourseTips);
            mag.panal_UnlockCourse = Make("panal_UnlockCourse", mag.canvas, false);
            mag.ActiveBtn = Make<Button>("ActiveBtn", mag.panal_UnlockCourse);
            mag.btn_BuyCourses = Make<Button>("btn_BuyCourses", mag.panal_UnlockCourse);
            mag.panel_InAppPurchase = Make("panel_InAppPurchase", mag.canvas);
            // backBtn has no field on the manager; only its name and its parent place it.
            Make<Button>("backBtn", mag.panel_InAppPurchase);
            mag.selectAS = Make<AudioSource>("selectAS");
            mag.changeLevelAS = Make<AudioSource>("changeLevelAS");
            go.SetActive(true);
            StepUntil(() => !mag.loadingImg.activeSelf);
            return mag;
        }

        [Fact]
        public void A14_ZooLevelPage()
        {
            // The stored JSON maps Page2.LevelPageTY to the bundle URL the page loads. TYVideo is
            // an empty list.
            PlayerPrefs.SetString("ABJdOfStr", "{\"Page2\":{\"LevelPageTY\":\"http://bundles.example/levelpageab\"},\"TYVideo\":[]}");
            ZooPagePrefab();
            var mag = ZooScene();
            // The locked lesson opens the unlock panel with the buy button hidden and moves the
            // selection to ActiveBtn; Escape then closes the panel.
            Press(GameObject.Find("lBtn2"));
            Assert.True(mag.panal_UnlockCourse.activeSelf);
            Assert.False(mag.btn_BuyCourses.gameObject.activeSelf);
            Assert.Same(mag.ActiveBtn.gameObject, EventSystem.current.currentSelectedGameObject);
            Host.Tap(KeyCode.Escape);
            Assert.False(mag.panal_UnlockCourse.activeSelf);
            // The coming-soon lesson shows CourseTips instead.
            Press(GameObject.Find("lBtn3"));
            Assert.True(mag.CourseTips.activeSelf);
            Host.Tap(KeyCode.Escape);
            // The open lesson loads the GAMETY scene and records 1 as OpenedLessonNum.
            Press(GameObject.Find("lBtn1"));
            Assert.Equal("GAMETY", SceneManager.GetActiveScene().name);
            Assert.Equal(1, PlayerPrefs.GetInt("OpenedLessonNum"));

            ZooScene();
            // The open dinosaur button loads the Dinosaur scene.
            Press(GameObject.Find("dinosaur1"));
            Assert.Equal("Dinosaur", SceneManager.GetActiveScene().name);

            ZooScene();
            // Escape on the page returns to build index 0 within three frames.
            Host.Tap(KeyCode.Escape);
            Host.Step(3);
            Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        }

        /// <summary>A product page as the menu instantiates it: two pages of six "lessonBtnN" buttons, beside the main page.</summary>
        static LevelPageCYHandle ProductPage(string name)
        {
            var canvas = Make("Canvas");
            Make("mainPage", canvas);
            var go = Make(name, canvas);
            var content = Make("levelContent", go);
            Make("arrowImg", go);
            for (int p = 0; p < 2; p++)
            {
                var pageObj = Make("page" + p, content);
                // Buttons are numbered across both pages as p * 6 + i. Page 0 holds lessonBtn1 to
                // 6 and page 1 holds 7 to 12; for example p = 1 and i = 2 gives lessonBtn8.
                for (int i = 1; i <= 6; i++) Make<Button>("lessonBtn" + (p * 6 + i), pageObj);
            }
            // Only the first button gets an Animator.
            GameObject.Find("lessonBtn1").AddComponent<Animator>();
            var page = go.AddComponent<LevelPageCYHandle>();
            // The handle is given empty lists to fill.
            page.btnList = new List<GameObject>();
            page.lockImgList = new List<GameObject>();
            page.levelObjList = new List<GameObject>();
            // Three frames let the handle start and collect its buttons.
            Host.Step(3);
            return page;
        }

        [Fact]
        public void A15_ProductLevelPage()
        {
            Make<EventSystem>("EventSystem");
            var sg = ProductPage("levelPageSG(Clone)");
            // lessonBtn8 sits on the second page. After two seconds the content has moved to
            // anchored y 1080 and the arrow is hidden.
            EventSystem.current.SetSelectedGameObject(GameObject.Find("lessonBtn8"));
            Host.Run(2f);
            Assert.Equal(1080f, sg.levelContent.GetComponent<RectTransform>().anchoredPosition.y);
            Assert.False(sg.arrowImg.activeSelf);
            // On the page named levelPageSG(Clone), Return on lesson 1 loads build index 7 and
            // stores "preBtn9" as GameOutedToSelect.
            Press(GameObject.Find("lessonBtn1"), KeyCode.Return);
            Host.Run(0.2f);
            Assert.Equal(7, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal("preBtn9", PlayerPrefs.GetString("GameOutedToSelect"));

            Make<EventSystem>("EventSystem");
            // The setup differs from the first only in the object's name. On levelPageCY(Clone),
            // lesson 1 starts a video through the Android bridge instead of loading a scene.
            ProductPage("levelPageCY(Clone)");
            Press(GameObject.Find("lessonBtn1"), KeyCode.Return);
            Assert.True(Logged("currentActivity.StartActivity2(http://video.example/CY_gougouxiaohuoban.f4v)"));
        }

        [Fact]
        public void A16_SpeechTakesPhoto()
        {
            var manager = Make<Game3Manager>("GameManager");
            // Disabled so that its own Update does not run and only the recognizer's calls act on
            // it.
            manager.enabled = false;
            manager.scanCamera = Make("scanCamera");
            manager.quitPage = Make("quitPage", active: false);
            manager.scanTipsImg = Make("scanTipsImg", active: false);
            manager.scanModeBtn = Make("scanModeBtn");
            manager.scanPlane = Make("scanPlane");
            var speech = Make<XFSpeechRecognizer>("Speech");
            speech.GameManager = manager.gameObject;
            // Two frames are enough for the recognizer to start the Android speech listener.
            Host.Step(2);
            Assert.True(Logged("currentActivity.startSpeechListener()"));
            speech.Result("我画好了吗");
            Assert.True(manager.scanModeBtn.activeSelf);
            speech.Result("我画好了");
            Assert.False(manager.scanModeBtn.activeSelf);
        }

        [Fact]
        public void A17_OSSUploadAndBattery()
        {
            // With the platform set to Android, each OSSManager call goes through the Android
            // plugin and shows up as a log line. The battery level reads 0 here.
            Application.platform = RuntimePlatform.Android;
            OSSManager.InitOSS("oss.example", "id", "secret");
            OSSManager.UpdateImage("works", "/sdcard/work.png", "work.png");
            Assert.Equal(0f, OSSManager.GetBatteryLevel());
            Assert.True(Logged("com.zenrotix.OSSManager.AndroidPlugin.initOSSConfig(oss.example, id, secret)"));
            Assert.True(Logged("com.zenrotix.OSSManager.AndroidPlugin.UploadImage(works, /sdcard/work.png, work.png)"));
            Assert.True(Logged("com.zenrotix.OSSManager.AndroidPlugin.GetBatteryPct()"));
        }
    }
}
