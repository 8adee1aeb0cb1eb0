/*
 * Exercises the lesson scene's Unity components under xUnit by building their scene objects in
 * code, driving a simulated host and reading back UI state, PlayerPrefs, log lines and rows in
 * BmobStore. The static helpers wire fields the way the inspector would. LessonScene builds the
 * shared scene, AddLoader and Leeson1Scene add the component under test, and ScanPlane, Template
 * and Frame feed the colour recognisers. Host.SetWebCamFrame supplies camera pixels, Host.Run and
 * Host.Step advance the game, and Host.Tap presses keys. Components whose fields must be set
 * before they wake are added to inactive objects and switched on afterwards.
 */
using System;
using System.Collections.Generic;
using cn.bmob.api;
using cn.bmob.io;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The lesson game scene (scene 1) and its colour scanning: jobs B01–B13.</summary>
    public class LessonSceneTests : SceneTest
    {
        /// <summary>
        /// Size of every fake camera frame. Frame and Fill both index pixels as y * W + x, so a
        /// frame holds 76800 pixels.
        /// </summary>
        const int W = 320, H = 240;

        /// <summary>A camera frame (bottom-up) of white paper, with ink where the template's window falls.</summary>
        static Color32[] Frame(Color32? ink)
        {
            // Rows run from y = 0 upward, matching the bottom-up order of Color32 arrays in Unity
            // textures.
            var px = new Color32[W * H];
            for (int y = 0; y < H; y++)
                for (int x = 0; x < W; x++)
                    px[y * W + x] = ink.HasValue && x >= 110 && x < 250 && y >= 80 && y < 180 ? ink.Value : new Color32(250, 250, 250, 255);
            return px;
        }

        /// <summary>
        /// A uniform frame of one colour, used where only the overall colour of the camera image
        /// matters, as in the HSV test.
        /// </summary>
        static Color32[] Fill(Color32 c)
        {
            var px = new Color32[W * H];
            for (int i = 0; i < px.Length; i++) px[i] = c;
            return px;
        }

        /// <summary>A 160x90 sheet template: opaque, with a transparent window where the child colours.</summary>
        static Texture2D Template()
        {
            // Pixels are indexed as row i times 160 plus column j, so i is the row (0 to 89) and j
            // the column (0 to 159).
            var px = new Color32[160 * 90];
            for (int i = 0; i < 90; i++)
                for (int j = 0; j < 160; j++)
                    px[i * 160 + j] = j >= 40 && j < 120 && i >= 20 && i < 70 ? new Color32(0, 0, 0, 0) : new Color32(255, 255, 255, 255);
            // The texture is allocated at the same 160 by 90 size, so SetPixels32 receives exactly
            // 14400 pixels.
            var t = new Texture2D(160, 90);
            t.SetPixels32(px);
            return t;
        }

        /// <summary>
        /// Reads the label of a UI object that carries a Text component. It throws if the object
        /// has none.
        /// </summary>
        static string TextOf(GameObject go) { return go.GetComponent<Text>().text; }

        /// <summary>The scan plane with its ScanPlaneObjManager filled in as the inspector would.</summary>
        static ScanPlaneObjManager ScanPlane(GameObject gameManager, GameObject parent = null)
        {
            // A MeshRenderer is added next to the manager on the same object, and B11 later reads
            // the webcam texture from that renderer's material.
            var m = Make<ScanPlaneObjManager>("ScanPlane", parent);
            m.gameObject.AddComponent<MeshRenderer>();
            m.gameManager = gameManager;
            // Canvas, CheckPlane and the texts are made with no parent, so their active state does
            // not follow the scan camera when a plane is nested under it.
            m.canvas = Make("Canvas");
            m.checkPlane = Make("CheckPlane");
            m.adjustText1 = Make<Text>("AdjustText1").gameObject;
            m.adjustText2 = Make<Text>("AdjustText2").gameObject;
            m.countdownText = Make<Text>("CountdownText").gameObject;
            m.t1 = Make<Text>("T1");
            // The camera-lost image and the shot plane start inactive. Every other object made
            // here starts active.
            m.camerLostImg = Make("CamerLostImg", active: false);
            m.shotPlane = Make("ShotPlane", active: false);
            m.targetPlane = Make<MeshRenderer>("TargetPlane").gameObject;
            // The target plane shows the sheet from Template(). B08 later checks that choosing a
            // part replaces it with one of templetTexture.
            m.targetPlane.GetComponent<MeshRenderer>().material.mainTexture = Template();
            m.focusUI = Make<Animator>("FocusUI").gameObject;
            m.screenShotCam = Make<Camera>("ScreenShotCam").gameObject;
            m.captrueAudioSource = Make<AudioSource>("CaptureAudio");
            // Three null clips: the countdown has its slots but no audio.
            m.countDownClip = new AudioClip[3];
            return m;
        }

        /// <summary>The lesson scene (scene 1) as Unity holds it: EventSystem, the cloud handler, the loader's object with
        /// its GameObjectManager filled in as the inspector would, and the scan camera whose scan plane carries the
        /// lesson's recogniser (as AssetBundleLoad adds it).</summary>
        static GameObjectManager LessonScene(Type recogniser)
        {
            // Objects are created by name because other code looks some of them up that way.
            // AddLoader finds "GameCloudHandle", and the timeout test finds "messageText".
            Make<EventSystem>("EventSystem");
            var cloud = Make<BmobUnity>("GameCloudHandle").gameObject;
            // One object carries BmobUnity, GameCloudHandle and CloudHandle together. AddLoader
            // hands the CloudHandle to the loader.
            cloud.AddComponent<GameCloudHandle>();
            cloud.AddComponent<CloudHandle>();
            Make<Text>("messageText");
            var m = Make<AudioSource>("GameManager").gameObject.AddComponent<GameObjectManager>();
            // Both paths start empty. In B01 the lesson manager the loader adds ends up holding
            // the android bundle URL from the cloud row in its own ResDownLoadPath.
            m.ResDownLoadPath = m.ddGuideModelPath = "";
            m.canvas = Make("Canvas");
            m.startBtn = Make<Button>("StartBtn", m.canvas).gameObject;
            m.scanBtn = Make<Button>("ScanBtn", m.canvas).gameObject;
            // scanBtn, camerLostImg and startImg start hidden. B01 and B06 assert that startImg is
            // switched on once the lesson is ready.
            m.scanBtn.SetActive(false);
            m.quitPage = Make("QuitPage", m.canvas, false);
            m.quitBtn = Make<Button>("QuitBtn", m.quitPage).gameObject;
            m.cancelBtn = Make<Button>("CancelBtn", m.quitPage).gameObject;
            m.againPage = Make("AgainPage", m.canvas, false);
            m.againBtn = Make<Button>("AgainBtn", m.againPage).gameObject;
            m.againPage_BackBtn = Make<Button>("AgainBackBtn", m.againPage).gameObject;
            m.camerLostImg = Make<Button>("CamerLostImg", m.canvas).gameObject;
            m.camerLostImg.SetActive(false);
            m.startImg = Make<Image>("StartImg", m.canvas).gameObject;
            m.startImg.SetActive(false);
            m.game1Logo = Make<Image>("Logo", m.canvas).gameObject;
            m.loadingImg = Make("LoadingImg", m.canvas);
            m.loadingSlider = Make<Slider>("LoadingSlider", m.loadingImg);
            m.particleSys = Make("ParticleSys", m.canvas);
            m.selectImg = Make<Image>("SelectImg", m.canvas).gameObject;
            m.scanTechmode = Make("ScanTechmode", m.canvas);
            m.guideImg = Make("GuideImg", m.canvas);
            m.bgmAudioSource = Make<AudioSource>("BGM");
            m.gameStartAudioSource = Make<AudioSource>("StartAudio");
            m.scanOutAudioSource = Make<AudioSource>("ScanOutAudio");
            m.pastEffectAS = Make<AudioSource>("PastEffect");
            m.NextBtnAudio = Make<AudioSource>("NextBtnAudio");
            m.SelectBtnAudio = Make<AudioSource>("SelectBtnAudio");
            m.targetColorMat = new Material(Shader.Find("Standard"));
            m.t1 = Make<Text>("T1");
            // The scan camera starts inactive and is the scan plane's parent. The plane and any
            // recogniser on it get no Awake or Start until the game activates the camera.
            m.scanCamera = Make("ScanCamera", null, false);
            var plane = ScanPlane(m.gameObject, m.scanCamera);
            // With null, no recogniser is added here, and B01 then asserts that Game3ColorRec was
            // put on the plane by the loader.
            if (recogniser != null) plane.gameObject.AddComponent(recogniser);
            m.scanPlane = plane.gameObject;
            // The manager's targetPlane is the same object the scan plane holds, so both sides see
            // one template texture.
            m.targetPlane = plane.targetPlane;
            return m;
        }

        /// <summary>The lesson loader on the scene's manager object, its fields set as the inspector would.</summary>
        static void AddLoader(GameObjectManager m)
        {
            // Deactivating first makes AssetBundleLoad's Awake and OnEnable wait until its fields
            // are assigned below. Setting the object active again triggers them with the
            // references in place.
            m.gameObject.SetActive(false);
            var loader = m.gameObject.AddComponent<AssetBundleLoad>();
            // The loader takes the CloudHandle that LessonScene put on the GameCloudHandle object.
            // LessonScene must therefore run first, or Find returns null and this line throws.
            loader.cloudHandle = GameObject.Find("GameCloudHandle").GetComponent<CloudHandle>();
            loader.scanPlane = m.scanPlane;
            loader.loadingImg = m.loadingImg;
            m.gameObject.SetActive(true);
        }

        /// <summary>
        /// Plays the game manager object in B02. The scan plane's gameManager points here, and the
        /// captured drawing lands in the drawing field.
        /// </summary>
        class DrawingReceiver : MonoBehaviour
        {
            public Texture2D drawing;
            /// <summary>
            /// The method is private and reached only by name, as a Unity message. B02 asserts that
            /// drawing is set, and only this method sets it.
            /// </summary>
            void GetTexture(Texture2D t) { drawing = t; }
        }

        /// <summary>
        /// Lesson 3 loads from a cloud row naming its bundles. After Run(1f) the loader has put
        /// Game3ColorRec on the plane, added Game3Manager holding the android bundle URL, shown the
        /// start image and spawned game3model. Further running must not send the player back to the
        /// menu. Loading the same lesson a second time after scene 0 must reach the start image
        /// again.
        /// </summary>
        [Fact]
        public void B01_LessonStart()
        {
            PlayerPrefs.SetInt("OpenedLessonNum", 3);
            BmobStore.Insert("NewGameTable", new Dictionary<string, object> {
                { "lessonNum", 3 },
                { "gameScriptBundleFile", new BmobFile { url = "http://bundles.example/gamescriptdll" } },
                { "androidBundleFile", new BmobFile { url = "http://bundles.example/game3ab.unity3d" } },
                { "ddGuideModelPath", "http://bundles.example/ddguidemodelab" } });
            // Passing null leaves the recogniser for the loader to add, which the assertions below
            // check.
            var m = LessonScene(null);
            AddLoader(m);
            Host.Run(1f);
            Assert.NotNull(m.scanPlane.GetComponent("Game3ColorRec"));
            var game = m.GetComponent("Game3Manager");
            Assert.Equal("http://bundles.example/game3ab.unity3d", game.GetType().GetField("ResDownLoadPath").GetValue(game));
            Assert.True(m.startImg.activeSelf);
            Assert.False(m.loadingImg.activeSelf);
            Assert.NotNull(GameObject.Find("game3model(Clone)"));
            // Run(30f) goes past the point where the timeout test sees the menu reload, so an
            // empty log here shows that no timeout return happens once loading succeeded.
            Host.Run(30f);
            Assert.False(Logged("Scene loaded"));

            SceneManager.LoadScene(0);          // back to the menu, then the same lesson again
            // One step lets the scene load take effect before the lesson objects are built again.
            Host.Step();
            m = LessonScene(null);
            AddLoader(m);
            Host.Run(1f);
            Assert.True(m.startImg.activeSelf);
            Assert.False(m.loadingImg.activeSelf);
        }

        /// <summary>
        /// With no NewGameTable row for lesson 3, the loader never finds its bundles. By Run(27.1f)
        /// messageText holds the timeout notice and the scene has not yet changed. After three more
        /// the menu scene 0 has loaded, with IsGameOuted set to 1.
        /// </summary>
        [Fact]
        public void B01_LessonStartTimesOut()
        {
            PlayerPrefs.SetInt("OpenedLessonNum", 3);
            AddLoader(LessonScene(null));
            Host.Run(27.1f);
            Assert.Equal("网络连接超时，请稍后重试！", GameObject.Find("messageText").GetComponent<Text>().text);
            Assert.False(Logged("Scene loaded"));
            Host.Run(3f);
            Assert.True(Logged("Scene loaded: 0"));
            Assert.Equal(1, PlayerPrefs.GetInt("IsGameOuted"));
        }

        /// <summary>
        /// Each lesson's recogniser is paired with an ink colour. A blank page must produce the
        /// too-little-ink hint and no drawing, while the inked page must count down and hand over a
        /// 640-pixel-wide drawing.
        /// </summary>
        [Theory]
        [InlineData(3, typeof(Game3ColorRec), 40, 60, 200)]   // blue
        [InlineData(4, typeof(Game4ColorRec), 40, 180, 60)]   // green
        [InlineData(5, typeof(Game5ColorRec), 200, 40, 50)]   // red
        [InlineData(7, typeof(Game7ColorRec), 150, 50, 200)]  // purple
        public void B02_B05_ColourScan(int lesson, Type recogniser, byte r, byte g, byte b)
        {
            PlayerPrefs.SetInt("OpenedLessonNum", lesson);
            // In Auto mode no key is tapped anywhere in this test, yet the capture completes.
            PlayerPrefs.SetString("ScanMode", "Auto");
            Host.SetWebCamFrame(Frame(null), W, H);
            var manager = Make<DrawingReceiver>("GameManager");
            var plane = ScanPlane(manager.gameObject);
            plane.gameObject.AddComponent(recogniser);
            // One step lets the plane's components start before TempletTextureChanged is sent to
            // them with template "0".
            Host.Step();
            plane.SendMessage("TempletTextureChanged", "0");
            Host.Run(4.5f);
            Assert.True(plane.adjustText2.activeSelf);
            // Only the hint's fixed ending is compared.
            Assert.EndsWith("画的不够多哦", TextOf(plane.adjustText2));
            Assert.Null(manager.drawing);

            Host.SetWebCamFrame(Frame(new Color32(r, g, b, 255)), W, H);
            // After Run(5f) of inked frames the countdown reads "1". Run(2f) more completes the
            // capture: the drawing is 640 wide (twice W) and the target plane is hidden.
            Host.Run(5f);
            Assert.Equal("1", TextOf(plane.countdownText));
            Host.Run(2f);
            Assert.Equal(640, manager.drawing.width);
            Assert.False(plane.targetPlane.activeSelf);
        }
        /// <summary>
        /// For lessons 3 and 4 the whole story runs with the manager's test flag on: start, the
        /// model's introduction, scanning, a manual capture, and quitting to the menu.
        /// </summary>
        [Theory]
        [InlineData(3, typeof(Game3Manager), typeof(Game3ColorRec))]
        [InlineData(4, typeof(Game4Manager), typeof(Game4ColorRec))]
        public void B06_LessonStory(int lesson, Type manager, Type recogniser)
        {
            PlayerPrefs.SetInt("OpenedLessonNum", lesson);
            PlayerPrefs.SetString("IsLetvCameraFound", "true");
            Host.SetWebCamFrame(Frame(null), W, H);
            var m = LessonScene(recogniser);
            var game = m.gameObject.AddComponent(manager);
            // The manager arrives as a Type, so its test field is set through reflection. The call
            // throws if the type has no public field named test.
            manager.GetField("test").SetValue(game, true);     // the manager's local test mode, set in the inspector
            Host.Step(5);
            Assert.True(m.startImg.activeSelf);
            Assert.False(m.loadingImg.activeSelf);
            // Selecting startBtn first makes the L tap press that button, as the startButtonEnter
            // flag then shows. Every L tap in these tests follows at least Run(1.1f).
            EventSystem.current.SetSelectedGameObject(m.startBtn);   // the EventSystem's first selected button
            Host.Run(1.1f);
            Host.Tap(KeyCode.L);
            Assert.False(m.startImg.activeSelf);
            var model = GameObject.Find("game" + lesson + "model(Clone)").GetComponent<Animator>();
            Assert.True(model.GetBool("startButtonEnter"));

            // HostSetState puts the model's animator into the named state. After jieshao the game
            // selects scanBtn, and L then activates the scan camera.
            model.HostSetState("jieshao");
            Host.Run(1.1f);
            Assert.Same(m.scanBtn, EventSystem.current.currentSelectedGameObject);
            Host.Tap(KeyCode.L);
            Assert.True(m.scanCamera.activeSelf);
            // Entering out hides the model by the next step, leaving the screen to the scanner.
            model.HostSetState("out", 1.2f);
            Host.Step();
            Assert.False(model.gameObject.activeSelf);
            // The left arrow sets ScanMode to Manual in PlayerPrefs, and the later L tap then
            // triggers the capture.
            Host.Tap(KeyCode.LeftArrow);
            Assert.Equal("Manual", PlayerPrefs.GetString("ScanMode"));
            GameObject.Find("scanTips(Clone)").SetActive(false);   // as the tips' own animation ends
            Host.Run(1.1f);
            Host.Tap(KeyCode.L);
            Host.Run(0.5f);
            // modeMat1 is read through reflection because the manager is only known as a Type. Its
            // texture is the 640-wide capture, the model is shown again and the scan camera is
            // off.
            Assert.Equal(640, ((Material)manager.GetField("modeMat1").GetValue(game)).mainTexture.width);
            Assert.True(model.gameObject.activeSelf);
            Assert.False(m.scanCamera.activeSelf);

            // Escape opens the quit page. Selecting quitBtn and tapping L returns to scene 0 with
            // IsGameOuted set to 1.
            Host.Tap(KeyCode.Escape);
            Assert.True(m.quitPage.activeSelf);
            EventSystem.current.SetSelectedGameObject(m.quitBtn);
            Host.Run(1.1f);
            Host.Tap(KeyCode.L);
            Host.Run(1f);
            Assert.True(Logged("Scene loaded: 0"));
            Assert.Equal(1, PlayerPrefs.GetInt("IsGameOuted"));
        }
        /// <summary>
        /// Lesson 10: one tap during shangban sets selectButtonEnter. Each of five xiaban/shangban
        /// cycles must then set the star flag named after the round, "1" to "5". After the fifth
        /// the court is left of x = -0.4, putongtoulan is set, and a further Run(1f) sets kong.
        /// </summary>
        [Fact]
        public void B07_Basketball()
        {
            PlayerPrefs.SetInt("OpenedLessonNum", 10);
            var m = LessonScene(null);
            m.gameObject.AddComponent<Game10Manager>().test = true;
            Host.Step(5);
            var model = GameObject.Find("game10model(Clone)").GetComponent<Animator>();
            var stars = GameObject.Find("xingxing(Clone)").GetComponent<Animator>();
            var court = GameObject.Find("game10bg(Clone)").transform;
            model.HostSetState("shangban");
            Host.Run(0.2f);
            Host.Tap(KeyCode.L);
            Assert.True(model.GetBool("selectButtonEnter"));
            for (int round = 1; round <= 5; round++)
            {
                model.HostSetState("xiaban");
                // Ten steps in xiaban before returning to shangban. The star check follows
                // Run(1.1f).
                Host.Step(10);
                model.HostSetState("shangban");
                Host.Run(1.1f);
                Assert.True(stars.GetBool(round.ToString()));
            }
            Assert.True(court.position.x < -0.4f);
            Assert.True(model.GetBool("putongtoulan"));
            Host.Run(1f);
            Assert.True(stars.GetBool("kong"));
        }

        /// <summary>
        /// The cloud handle reads the lists for device tv-1. An exit with lesson 3, a span of 95
        /// seconds and a count of 2 must then add to entry 3 of both lists and load the menu.
        /// </summary>
        [Fact]
        public void B09_PlayTimeReport()
        {
            PlayerPrefs.SetString("DeviceUID", "tv-1");
            var counts = new List<object>();
            // Six entries of [lesson, value], all zero except lesson 3 at 4. The same list is
            // passed for both keys.
            for (int i = 1; i <= 6; i++) counts.Add(new List<object> { i, i == 3 ? 4 : 0 });
            BmobStore.Insert("DeviceInforTable", new Dictionary<string, object> {
                { "uniqueIdentifierID", "tv-1" }, { "gamePlayList", counts }, { "gameDurationList", counts } });
            var cloud = Make<BmobUnity>("GameCloudHandle").gameObject;
            cloud.AddComponent<GameCloudHandle>();
            Host.Step();
            // This message reads the row before the exit message updates it. Each message is
            // followed by two steps.
            cloud.SendMessage("GetGamePlayTimes");
            Host.Step(2);
            cloud.SendMessage("OutGameAndUpdateGamePlayTime", new object[] { 3, TimeSpan.FromSeconds(95), 2 });
            Host.Step(2);
            var row = BmobStore.Rows("DeviceInforTable")[0];
            // Worked numbers: play count 4 + 2 = 6, and duration 4 + 95 whole seconds = 99. The
            // stored values compare as long, so the expected lists hold 3L, 6L and 99L.
            Assert.Equal(new List<object> { 3L, 6L }, ((List<object>)row["gamePlayList"])[2]);
            Assert.Equal(new List<object> { 3L, 99L }, ((List<object>)row["gameDurationList"])[2]);
            Assert.True(Logged("Scene loaded: 0"));
        }
        /// <summary>The lesson scene with the older, scene-placed Leeson1GameManager on the loader's object.</summary>
        static Leeson1GameManager Leeson1Scene(int lesson, out GameObjectManager m)
        {
            PlayerPrefs.SetInt("OpenedLessonNum", lesson);
            m = LessonScene(typeof(Game3ColorRec));
            // Deactivated so Leeson1GameManager stays asleep until its copied fields and arrays
            // are in place. The reactivation at the end wakes it.
            m.gameObject.SetActive(false);
            var game = m.gameObject.AddComponent<Leeson1GameManager>();
            m.game1Manager = game;
            // Copies each public GameObjectManager field whose name and exact type also exist on
            // Leeson1GameManager. Fields that differ in type are skipped, not converted.
            foreach (var f in typeof(GameObjectManager).GetFields())      // the same scene objects, set in the inspector
            {
                var g = typeof(Leeson1GameManager).GetField(f.Name);
                if (g != null && g.FieldType == f.FieldType) g.SetValue(game, f.GetValue(m));
            }
            // The arrays are sized but hold nulls: eight motion names, eight sounds and six select
            // sprites. The four templates are real.
            game.aniMotions = new string[8];
            game.aniSounds = new AudioClip[8];
            game.selectImgSprite = new Sprite[6];
            game.templetTexture = new Texture[] { Template(), Template(), Template(), Template() };
            game.selectBtn = Make("SelectBtn", m.canvas, false);
            // Btn1 to Btn4 call Game2SelectBtn with 2 to 5. part is copied inside the loop because
            // lambdas using i would all share the one loop variable and pass 6 once the loop ends.
            for (int i = 1; i <= 4; i++)
            {
                int part = i + 1;
                Make<Button>("Btn" + i, game.selectBtn).onClick.AddListener(() => game.Game2SelectBtn(part));
            }
            // The guide image gets an Animator, and the button listeners are wired in code.
            m.guideImg.AddComponent<Animator>();
            m.startBtn.GetComponent<Button>().onClick.AddListener(game.StartButtonEnter);
            m.scanBtn.GetComponent<Button>().onClick.AddListener(game.ScanButtonEnter);
            m.quitBtn.GetComponent<Button>().onClick.AddListener(game.BackButtonEnter);
            m.gameObject.SetActive(true);
            return game;
        }

        /// <summary>
        /// Lesson 2 runs through the older manager. After start and dengdaisaomiao2 the part
        /// buttons show. Worked: L on Btn4 calls Game2SelectBtn(5), after which templetTexture[3]
        /// is on the target plane, and green ink then yields a 640-wide capture in modeMat4.
        /// </summary>
        [Fact]
        public void B08_Lesson2PartChoice()
        {
            Host.SetWebCamFrame(Frame(null), W, H);
            var game = Leeson1Scene(2, out var m);
            Host.Step(3);
            Assert.False(m.loadingImg.activeSelf);
            EventSystem.current.SetSelectedGameObject(m.startBtn);
            Host.Run(1.1f);
            Host.Tap(KeyCode.L);
            var model = GameObject.Find("game2model(Clone)").GetComponent<Animator>();
            Assert.True(model.GetBool("startButtonEnter"));

            model.HostSetState("dengdaisaomiao2");
            Host.Step();
            Assert.True(game.selectBtn.activeSelf);
            // Btn4 is the button selected when the part buttons appear.
            Assert.Equal("Btn4", EventSystem.current.currentSelectedGameObject.name);
            Host.Run(1.1f);
            Host.Tap(KeyCode.L);
            Assert.Same(game.templetTexture[3], m.targetPlane.GetComponent<MeshRenderer>().material.mainTexture);
            Assert.True(m.scanCamera.activeSelf);
            Assert.False(model.gameObject.activeSelf);
            Host.Run(4.5f);
            // The blank page gives the too-little-ink hint before any ink is shown.
            Assert.EndsWith("画的不够多哦", TextOf(m.scanPlane.GetComponent<ScanPlaneObjManager>().adjustText2));

            Host.SetWebCamFrame(Frame(new Color32(40, 190, 60, 255)), W, H);   // green, lesson 2's colour
            Host.Run(7f);
            Assert.Equal(640, game.modeMat4.mainTexture.width);
            Assert.True(model.gameObject.activeSelf);

            Host.Tap(KeyCode.Escape);
            EventSystem.current.SetSelectedGameObject(m.quitBtn);
            Host.Run(1.1f);
            Host.Tap(KeyCode.L);
            Host.Step(2);
            Assert.True(Logged("Scene loaded: 0"));
        }

        /// <summary>
        /// Lessons 1 and 5 on Leeson1GameManager in Auto mode: after start, jieshao and out, the
        /// blank page leaves modeMat1 without a texture. Red ink then gives it a 640-wide one, and
        /// the model is visible again.
        /// </summary>
        [Theory]
        [InlineData(1)]
        [InlineData(5)]
        public void B08_Lesson1And5Scan(int lesson)
        {
            PlayerPrefs.SetString("ScanMode", "Auto");
            Host.SetWebCamFrame(Frame(null), W, H);
            var game = Leeson1Scene(lesson, out var m);
            Host.Step(3);
            EventSystem.current.SetSelectedGameObject(m.startBtn);
            Host.Run(1.1f);
            Host.Tap(KeyCode.L);
            var model = GameObject.Find("game" + lesson + "model(Clone)").GetComponent<Animator>();
            model.HostSetState("jieshao");
            Host.Run(1.1f);
            Host.Tap(KeyCode.L);
            model.HostSetState("out", 1.2f);
            Host.Run(4.5f);
            Assert.EndsWith("画的不够多哦", TextOf(m.scanPlane.GetComponent<ScanPlaneObjManager>().adjustText2));
            Assert.Null(game.modeMat1.mainTexture);

            Host.SetWebCamFrame(Frame(new Color32(200, 40, 50, 255)), W, H);   // red
            Host.Run(7f);
            Assert.Equal(640, game.modeMat1.mainTexture.width);
            Assert.True(model.gameObject.activeSelf);
        }

        /// <summary>
        /// Leeson5GameManager is built directly, without LessonScene, with its fields set one by
        /// one. JoystickButton0 presses the selected button here as L does elsewhere.
        /// </summary>
        [Fact]
        public void B08_Lesson5Manager()
        {
            Host.SetWebCamFrame(Frame(null), W, H);
            Make<EventSystem>("EventSystem");
            Make<BmobUnity>("GameCloudHandle").gameObject.AddComponent<GameCloudHandle>();
            var game = Make<AudioSource>("GameManager").gameObject.AddComponent<Leeson5GameManager>();
            var canvas = Make("Canvas");
            game.model = Make<Animator>("game5model").gameObject;
            game.startBtn = Make<Button>("StartBtn", canvas).gameObject;
            game.scanBtn = Make<Button>("ScanBtn", canvas).gameObject;
            game.scanBtn.SetActive(false);
            game.quitImg = Make("QuitImg", canvas, false);
            game.backBtn = Make<Button>("BackBtn", game.quitImg).gameObject;
            game.cancelBtn = Make<Button>("CancelBtn", game.quitImg).gameObject;
            game.againBtn = Make<Button>("AgainBtn", canvas).gameObject;
            game.scanCamera = Make("ScanCamera", null, false);
            game.scanPlane = Make<MeshRenderer>("ScanPlane", game.scanCamera).gameObject;
            // The scan plane here shows a fresh WebCamTexture and has no ScanPlaneObjManager.
            game.scanPlane.GetComponent<MeshRenderer>().material.mainTexture = new WebCamTexture();
            game.game1Logo = Make("Logo", canvas);
            game.startImg = Make("StartImg", canvas);
            game.loadingImg = Make("LoadingImg", canvas);
            game.camerLostImg = Make("CamerLostImg", canvas, false);
            // One AudioSource serves the background music, the paste effect and the next-button
            // sound.
            game.bgmAudioSource = game.pastEffectAS = game.NextBtnAudio = Make<AudioSource>("Audio");
            game.aniMotions = new string[0];
            game.startBtn.GetComponent<Button>().onClick.AddListener(game.StartButtonEnter);
            game.scanBtn.GetComponent<Button>().onClick.AddListener(game.ScanButtonEnter);
            game.backBtn.GetComponent<Button>().onClick.AddListener(game.BackButtonEnter);
            EventSystem.current.SetSelectedGameObject(game.startBtn);
            Host.Run(1.1f);
            Host.Tap(KeyCode.JoystickButton0);
            Assert.False(game.startImg.activeSelf);

            var model = game.model.GetComponent<Animator>();
            model.HostSetState("jieshao");
            Host.Run(1.1f);
            Host.Tap(KeyCode.JoystickButton0);
            // JoystickButton0 during jieshao sets the model's out flag. Forcing the out state then
            // turns on the scan camera.
            Assert.True(model.GetBool("out"));
            model.HostSetState("out", 1.2f);
            Host.Step();
            Assert.True(game.scanCamera.activeSelf);

            Host.Tap(KeyCode.Escape);
            Assert.True(game.quitImg.activeSelf);
            // Unlike the other taps, the back button is pressed straight after selection, with no
            // Run in between.
            EventSystem.current.SetSelectedGameObject(game.backBtn);
            Host.Tap(KeyCode.JoystickButton0);
            Host.Step(2);
            Assert.True(Logged("Scene loaded: 0"));
        }
        /// <summary>
        /// HsvTest on uniform frames: off-white shows the first prompt in adjustText1, and blue
        /// switches it to the second, which hides after Run(2f). Returning to off-white activates
        /// checkPlane and leaves the text hidden.
        /// </summary>
        [Fact]
        public void B10_HsvTest()
        {
            Host.SetWebCamFrame(Fill(new Color32(250, 250, 250, 255)), W, H);
            // The pixel plane's texture matches the frame size, W by H.
            var hsv = Make<MeshRenderer>("CameraPlane").gameObject.AddComponent<HsvTest>();
            hsv.pixelSetPlane = Make<MeshRenderer>("PixelSetPlane").gameObject;
            hsv.pixelSetPlane.GetComponent<MeshRenderer>().material.mainTexture = new Texture2D(W, H);
            hsv.findIcon = Make("FindIcon");
            hsv.canvas = Make("Canvas");
            // checkPlane starts inactive, so the final assertion shows the component switched it
            // on.
            hsv.checkPlane = Make("CheckPlane", null, false);
            hsv.adjustText1 = Make<Text>("AdjustText1").gameObject;
            Host.Step();
            Assert.Equal("为了提升您的体验感，请稍微调整一下摄像头方位", TextOf(hsv.adjustText1));
            Host.SetWebCamFrame(Fill(new Color32(40, 60, 200, 255)), W, H);
            Host.Step();
            Assert.Equal("请保持这个位置，然后进行扫描", TextOf(hsv.adjustText1));
            Host.Run(2f);
            Assert.False(hsv.adjustText1.activeSelf);
            Host.SetWebCamFrame(Fill(new Color32(250, 250, 250, 255)), W, H);
            Host.Step();
            Assert.True(hsv.checkPlane.activeSelf);
            Assert.False(hsv.adjustText1.activeSelf);
        }

        /// <summary>
        /// newRecTest on a scan plane: one step sets OpenedLessonNum to 1 and CameraFound to
        /// "true", shows the webcam on the plane's own renderer, and points both pixelSetPlane2's
        /// material and the screenshot camera at rt.
        /// </summary>
        [Fact]
        public void B11_NewRecTest()
        {
            Host.SetWebCamFrame(Frame(null), W, H);
            Make<EventSystem>("EventSystem");
            var plane = ScanPlane(Make("GameManager"));
            plane.pixelSetPlane2 = Make<MeshRenderer>("PixelSetPlane2").gameObject;
            // A 64 by 36 render texture (16:9) with a 24-bit depth buffer.
            plane.rt = new RenderTexture(64, 36, 24);
            plane.gameObject.AddComponent<newRecTest>();
            Host.Step();
            Assert.Equal(1, PlayerPrefs.GetInt("OpenedLessonNum"));
            Assert.Equal("true", PlayerPrefs.GetString("CameraFound"));
            Assert.IsType<WebCamTexture>(plane.GetComponent<MeshRenderer>().material.mainTexture);
            Assert.Same(plane.rt, plane.pixelSetPlane2.GetComponent<MeshRenderer>().material.mainTexture);
            Assert.Same(plane.rt, plane.screenShotCam.GetComponent<Camera>().targetTexture);
            // After 1010 steps t1 holds a number, checked only to lie between 0 and 6.
            Host.Step(1010);
            Assert.InRange(int.Parse(plane.t1.text), 0, 6);   // the camera image is read back every sixth frame
        }

        /// <summary>
        /// WebCamTest is built inactive so rawimage is set before it wakes. For the 320 by 240
        /// frame the raw image is scaled to (1, 1.5, 1), and WebCamFitter stores 0.75, which equals
        /// H / W.
        /// </summary>
        [Fact]
        public void B12_WebCamTest()
        {
            Host.SetWebCamFrame(Frame(null), W, H);
            var go = Make("WebCam", null, false);
            var fitter = go.AddComponent<WebCamTest>();
            fitter.rawimage = Make<RawImage>("RawImage");
            go.SetActive(true);
            Host.Step();
            Assert.Same(fitter.webcamTexture, fitter.rawimage.texture);
            Assert.Equal(new Vector3(1, 1.5f, 1), fitter.rawimage.transform.localScale);
            Assert.Equal(0.75f, PlayerPrefs.GetFloat("WebCamFitter"));
        }

        /// <summary>
        /// Each Android call is checked by the log line it writes. AndroidTest selects btn1 and
        /// queries the id, A on btn1 starts the first activity, and A on playBtn starts the player
        /// with a URL, a title and three time marks. GetVideoViewState echoes its argument into the
        /// text, and JoystickButton0 on gameBtn loads scene 1, Game.
        /// </summary>
        [Fact]
        public void B13_AndroidVideoBridge()
        {
            var es = Make<EventSystem>("EventSystem");
            var canvas = Make("Canvas");
            var video = Make<videotest>("VideoTest");
            video.text = Make<Text>("IdText");
            var playBtn = Make<Button>("PlayBtn", canvas);
            playBtn.onClick.AddListener(video.StartActivity3);
            // AndroidTest starts inactive so es and btn1 are assigned before it wakes.
            var android = Make("AndroidTest", null, false).AddComponent<AndroidTest>();
            android.es = es;
            android.btn1 = Make<Button>("Btn1", canvas);
            android.btn1.onClick.AddListener(android.BtnShwMessage);
            android.gameObject.SetActive(true);
            var into = Make<intogametest>("IntoGame");
            var gameBtn = Make<Button>("GameBtn", canvas);
            gameBtn.onClick.AddListener(into.loading);
            Host.Step();
            Assert.True(Logged("currentActivity.getAndroidId()"));
            Assert.Same(android.btn1.gameObject, es.currentSelectedGameObject);
            Host.Tap(KeyCode.A);
            Assert.True(Logged("currentActivity.StartActivity0(第一个Activity)"));
            es.SetSelectedGameObject(playBtn.gameObject);
            Host.Tap(KeyCode.A);
            Assert.True(Logged("currentActivity.StartNewPlayer(http://course.example/ASGVIDEO/SG_dazuiyu.mp4, 大嘴鱼鱼鱼鱼, [88000, 288008, 567000]"));
            video.GetVideoViewState("finished");
            Assert.Equal("finished", video.text.text);
            es.SetSelectedGameObject(gameBtn.gameObject);
            Host.Tap(KeyCode.JoystickButton0);
            Assert.True(Logged("Scene loaded: 1 Game"));
        }
    }
}
