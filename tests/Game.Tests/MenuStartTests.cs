/*
 * Starts the newer TV menu scene from a cloud settings row, bundle JSON and saved prefs, and
 * checks what it loads, stores and shows. BuildScene builds each root inactive, wires fields as
 * the inspector would, registers the notice-board prefab, then activates CloudHandle, MCPrefab and
 * GameManager in that order. Tests differ in which settings row and prefs exist before the build.
 * After the host has run, they read prefs, cloud rows, component state, selection and log lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using cn.bmob.api;
using cn.bmob.io;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The TV menu scene (scene 0) starting up from the cloud settings row and the local bundles.</summary>
    public class MenuStartTests : SceneTest
    {
        MainMenueObjManager manager;
        MainMenueUIHandle menu;
        GameObject loading;

        static BmobFile Bundle(string url) { return new BmobFile { filename = "f", url = url }; }

        /// <summary>
        /// DefaultSettingNum is 1, the same value BuildScene gives DefaultSettingNumSeted. The
        /// unlock arrays are later stored in prefs as comma-joined strings such as "1,2,3". Tests
        /// that need pushed videos point PushVideoJson at a local folder.
        /// </summary>
        static void SettingsRow(string pushVideoUrl = "http://bundles.example/pushvideojson")
        {
            BmobStore.Insert("DefaultSettingTable", new Dictionary<string, object> {
                { "DefaultSettingNum", 1 }, { "ABVersionNum", "1" }, { "DefaultUnlockles", new[] { "1", "2", "3" } },
                { "DefaultUnlockgame", new[] { "1", "2" } }, { "ABJsonFile", Bundle("http://bundles.example/aburl") },
                { "PushVideoJson", Bundle(pushVideoUrl) } });
            BmobStore.Insert("ProductPriceTable", new Dictionary<string, object> { { "productId", "001" }, { "price_biglift", "198" } });
        }

        // The scene as Unity holds it: roots built inactive, fields set as the inspector sets them, then woken.
        void BuildScene()
        {
            // Built inactive so DefaultSettingNumSeted is set before the component wakes.
            var cloud = Make("CloudHandle", active: false);
            cloud.AddComponent<BmobUnity>();
            cloud.AddComponent<CloudHandle>().DefaultSettingNumSeted = 1;
            var es = Make<EventSystem>("EventSystem");
            loading = Make("loadingCanvas");
            Make<Text>("loadingText", loading).gameObject.SetActive(false);
            var mc = Make("MCPrefab", active: false);
            mc.AddComponent<FocusHandle>().es = es;
            menu = mc.AddComponent<MainMenueUIHandle>();
            // Starts disabled. A01 checks that start-up enables it and gives it the manager's
            // NextBtnAudio.
            menu.enabled = false;
            var top = Make("topMainPage", mc);
            var topPage = Make("topPage", top);
            Btn("videoPreviewBtn", topPage); Btn("yuerjingBtn", topPage);
            var pushed = Make("updateModules", top);
            Btn("preBtn1", pushed); Btn("preBtn2", pushed);
            Make("downArrowTip", top);
            var main = Make("mainPage", mc);
            var products = Make("productsModules", main);
            Btn("atyBtn", products); Btn("ayxBtn", products);
            Btn("toolkitBtn", Make("menueModules", main));
            // Each panel starts inactive and holds one button named "ok".
            foreach (var panel in new[] { "panel_InAppPurchase", "needActiveTips", "developTips" })
                Btn("ok", Make(panel, mc, false));
            var gm = Make("GameManager", active: false);
            manager = gm.AddComponent<MainMenueObjManager>();
            gm.AddComponent<AndroidQuit>();
            manager.cloudHandle = cloud.GetComponent<CloudHandle>();
            manager.CloudHandleObj = cloud;
            manager.MCPrefab = mc;
            manager.loadingCanvas = loading;
            manager.isAddedSptToTest = manager.isOpenLogFunction = true;
            manager.str = "";
            manager.NextBtnAudio = gm.AddComponent<AudioSource>();
            // The notice board is registered as a prefab, not placed in the scene. A shown board
            // appears as "noticeBoard(Clone)" with an image and a button.
            var board = GameObject.CreateAsset("noticeBoard");
            foreach (var part in new[] { "noticeImg", "noticeBtn" })
            {
                var go = GameObject.CreateAsset(part);
                go.transform.SetParent(board.transform, false);
                go.AddComponent<Image>();
                if (part == "noticeBtn") go.AddComponent<Button>();
            }
            Host.Prefabs["noticeBoard"] = board;
            foreach (var root in new[] { cloud, mc, gm }) root.SetActive(true);
        }

        static void Btn(string name, GameObject parent)
        {
            var go = Make(name, parent);
            go.AddComponent<Image>();
            // Explicit navigation with no targets, so arrow keys do not move the selection by
            // themselves. Each button gets a disabled "img" child that the menu may turn on.
            go.AddComponent<Button>().navigation = new Navigation { mode = Navigation.Mode.Explicit };
            Make<Image>("img", go).enabled = false;
        }

        static GameObject Find(string path) { return GameObject.Find(path); }
        static GameObject Selected { get { return EventSystem.current.currentSelectedGameObject; } }

        [Fact]
        public void A01_StartUp()
        {
            SettingsRow();
            BuildScene();
            Host.Run(3f);
            // The bundle JSON is cached in prefs under ABJdOfStr, and its Page1 entry gives the
            // URL read next.
            Assert.Contains("UIHandleUrl", PlayerPrefs.GetString("ABJdOfStr"));
            Assert.True(menu.enabled);
            Assert.Equal("http://bundles.example/gamescriptdll", menu.aBURLJd["Page1"]["UIHandleUrl"].ToString());
            Assert.Same(manager.NextBtnAudio, menu.NextBtnAudio);
            Assert.False(loading.activeSelf);
            var device = BmobStore.Rows("DeviceInforTable").Single();
            Assert.Equal(SystemInfo.deviceUniqueIdentifier, device["uniqueIdentifierID"]);
            // The device row is created on first start, and its objectId is stored in prefs.
            Assert.Equal(device["objectId"], PlayerPrefs.GetString("ObjectId"));
            Assert.Equal("1,2,3", PlayerPrefs.GetString("unlockLesListToStr"));
            Assert.Equal("1,2", PlayerPrefs.GetString("unlockGameListToStr"));
            Assert.Equal("198", PlayerPrefs.GetString("price_biglift"));
        }

        [Fact]
        public void A01_NoSettingsRow_NetworkFailure()
        {
            BuildScene();
            // With no settings row, nothing fails after 6000 steps. By 7100 steps the loading text
            // shows the network error and AndroidQuit arms its error quit, so Escape quits at
            // once.
            Host.Step(6000);
            Assert.False(manager.GetComponent<AndroidQuit>().openErrorQuit);
            Host.Step(1100);
            var text = loading.GetComponentInChildren<Text>();
            Assert.Equal("网络连接失败，请检查网络是否正常！", text.text);
            Assert.True(manager.GetComponent<AndroidQuit>().openErrorQuit);
            Assert.False(menu.enabled);
            Host.Tap(KeyCode.Escape);
            Assert.True(Host.QuitRequested);
        }

        [Fact]
        public void A02_HomeMenu_FreeAndPaidPushedVideo()
        {
            // A unique temporary folder holds a PNG and PushVideo.json, reached through file URLs.
            // It is deleted once the 3 s run has loaded them.
            string dir = Path.Combine(Path.GetTempPath(), "pushvideo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string png = "file://" + Path.Combine(dir, "pic.png");
            File.WriteAllBytes(Path.Combine(dir, "pic.png"), new Texture2D(4, 4).EncodeToPNG());
            string Video(string free, string url, int lesson) =>
                "{\"BtnImgURL\":\"\",\"UnlockBtnImgURL\":\"" + png + "\",\"PreViewImgURL\":\"" + png + "\",\"isFree\":\"" + free +
                "\",\"VideoURL\":\"" + url + "\",\"LessonNum\":\"" + lesson + "\",\"EventName\":\"e" + lesson + "\",\"GameScene\":\"GAMETY\"}";
            File.WriteAllText(Path.Combine(dir, "PushVideo.json"), "{\"OnlineTempSpriteURL\":{\"TempSpriteURL\":\"\"},\"PushedVideo\":{" +
                "\"preBtn1\":" + Video("true", "http://video.example/free.mp4", 1) + ",\"preBtn2\":" + Video("false", "http://video.example/paid.mp4", 2) +
                "},\"ProductBtnImgURL\":{\"ayxBtn\":\"" + png + "\"},\"NoticeSet\":{\"SpriteURL\":\"" + png + "\"}}");
            SettingsRow("file://" + dir);
            BuildScene();
            Host.Run(3f);
            Directory.Delete(dir, true);

            // Only the free video, preBtn1, has its "img" overlay enabled.
            Assert.True(Find("updateModules/preBtn1/img").GetComponent<Image>().enabled);
            Assert.NotNull(Find("productsModules/ayxBtn/img").GetComponent<Image>().sprite);
            Assert.NotNull(Find("noticeBoard(Clone)/noticeImg").GetComponent<Image>().sprite);
            // The notice board takes focus, and confirming its button opens the in-app purchase
            // panel.
            Assert.Equal("noticeBtn", Selected.name);
            Host.Tap(KeyCode.Return);
            Assert.True(Find("MCPrefab/panel_InAppPurchase").activeSelf);

            EventSystem.current.SetSelectedGameObject(Find("updateModules/preBtn1"));
            Host.Tap(KeyCode.Return);
            Assert.True(Logged("StartActivity0(http://video.example/free.mp4*objname*MCPrefab)"));
            // Playing a pushed video sets OpenedLessonNum from its LessonNum and stores a derived
            // part-b URL for that lesson.
            Assert.Equal(1, PlayerPrefs.GetInt("OpenedLessonNum"));
            Assert.Equal("http://video.example/ty/lesson1_b.mp4", PlayerPrefs.GetString("VideoPartBUrl"));

            EventSystem.current.SetSelectedGameObject(Find("updateModules/preBtn2"));
            Host.Tap(KeyCode.Return);
            // A paid video is never started. It shows needActiveTips and leaves OpenedLessonNum at
            // 1.
            Assert.False(Logged("paid.mp4"));
            Assert.True(Find("MCPrefab/needActiveTips").activeSelf);
            Assert.Equal(1, PlayerPrefs.GetInt("OpenedLessonNum"));
        }

        [Fact]
        public void A02_BackFromGame_ReselectsSavedButton()
        {
            SettingsRow();
            // These prefs mark a return from a game. The scene is built through SceneBuilders when
            // scene 0 loads, and it reselects the saved button with no notice board and no start
            // movie.
            PlayerPrefs.SetString("GameOutedToSelect", "ayxBtn");
            PlayerPrefs.SetInt("IsGameOuted", 2);
            Host.SceneBuilders["MainMenu"] = BuildScene;
            SceneManager.LoadScene(0);
            Host.Run(3f);
            Assert.Same(Find("productsModules/ayxBtn"), Selected);
            Assert.Null(Find("noticeBoard(Clone)"));
            Assert.False(Logged("APPStartMovie"));
        }

        [Fact]
        public void A10_DebugLogToggle()
        {
            SettingsRow();
            BuildScene();
            Host.Run(1.2f);
            // Logging is on after start-up. Holding K turns it off on the next step, holding for
            // another 1.1 s turns it back on, and releasing K leaves it on.
            Assert.Equal("true", PlayerPrefs.GetString("OpenLog"));
            Host.Press(KeyCode.K);
            Host.Step();
            Assert.Equal("false", PlayerPrefs.GetString("OpenLog"));
            Host.Run(1.1f);
            Assert.Equal("true", PlayerPrefs.GetString("OpenLog"));
            Host.Release(KeyCode.K);
            Host.Run(1.5f);
            Assert.Equal("true", PlayerPrefs.GetString("OpenLog"));
        }
    }
}
