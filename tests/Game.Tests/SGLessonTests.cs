using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.SGScene;

namespace Game.Tests
{
    /// <summary>The SG (handcraft) lesson scene as the Unity scene holds it: GameObjMagSG on "GameManager" with the
    /// lesson's manager attached (its editor test mode), the lesson's bundle and the game-UI bundle in a temporary
    /// folder named by the saved bundle-URL JSON, and the TV webcam found by the menu.</summary>
    public class SGScene
    {
        /// <summary>Craft colours inside the lessons' HSV windows.</summary>
        public static readonly Color32 Orange = new Color32(255, 128, 0, 255), Green = new Color32(40, 220, 100, 255),
            Yellow = new Color32(255, 255, 100, 255), Blue = new Color32(0, 80, 255, 255), Red = new Color32(220, 30, 40, 255);
        public GameObject manager, quitImg, quitBtn, cancelBtn, loadingImg, cameraLostImg, quad, targetPlane, modelCamera, jdt;
        public Animator Jdt => jdt.GetComponent<Animator>();
        public GameObject GameUI => GameObject.Find("gameUI(Clone)");
        public string Ui(string child) => GameUI.transform.Find(child).GetComponent<Text>().text;

        static readonly string[] audio = { "zhichulai", "greatending", "daojuchufa", "shibai", "bgm", "try", "xiahu", "yidong",
            "xtchenggong", "xttaopao", "dj_shibai", "chufa", "tiao", "xiao" };

        /// <summary>Builds the scene for lesson n (bundle "AB"+n). Prefabs face the camera (turned 180 degrees, which
        /// the scripts' Translate directions assume) and get an Animator, besides what build puts in them;
        /// textures are the bundle's images besides t1, t3 (the outline, transparent in its centre) and objImg.</summary>
        public static SGScene Build<T>(int n, string[] prefabs, string[] textures = null, Action<string, GameObject> build = null) where T : MonoBehaviour
        {
            string dir = Path.Combine(Application.persistentDataPath, "bundles"), ab = Path.Combine(dir, "sggame" + n + "ab");
            Directory.CreateDirectory(ab);
            Directory.CreateDirectory(Path.Combine(dir, "sggameui"));
            Directory.CreateDirectory(Path.Combine(dir, "sggamemagdll" + n));
            var wav = new MemoryStream();
            using (var w = new BinaryWriter(wav))   // 0.1 s of 16-bit mono silence at 8 kHz
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + 1600); w.Write("WAVEfmt ".ToCharArray()); w.Write(16);
                w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(1600); w.Write(new byte[1600]);
            }
            foreach (var a in audio) File.WriteAllBytes(Path.Combine(ab, a + ".wav"), wav.ToArray());
            foreach (var t in new[] { "t1", "objImg" }.Concat(textures ?? new string[0])) File.WriteAllBytes(Path.Combine(ab, t + ".png"), new Texture2D(4, 4).EncodeToPNG());
            var outline = new Texture2D(160, 90);
            var px = new Color32[160 * 90];
            for (int i = 0; i < px.Length; i++) px[i] = Math.Abs(i % 160 - 80) < 40 && Math.Abs(i / 160 - 45) < 25 ? new Color32(0, 0, 0, 0) : new Color32(0, 0, 0, 255);
            outline.SetPixels32(px);
            File.WriteAllBytes(Path.Combine(ab, "t3.png"), outline.EncodeToPNG());
            Func<string, string> url = b => "\"file://" + Path.Combine(dir, b) + "\"";
            PlayerPrefs.SetString("ABJdOfStr", "{\"GAMESG\":{\"AB" + n + "\":" + url("sggame" + n + "ab") + ",\"GAMEUI\":" + url("sggameui")
                + ",\"GameManagerScriptURL" + n + "\":" + url("sggamemagdll" + n) + "}}");
            PlayerPrefs.SetInt("OpenedLessonNum", n);
            PlayerPrefs.SetString("IsLetvCameraFound", "true");
            PlayerPrefs.SetString("BroadcastAddress", "127.0.0.1");
            foreach (var p in prefabs.Concat(new[] { "gameUI" }))
            {
                var go = Host.Prefabs[p] = GameObject.CreateAsset(p);
                if (p == "gameUI") { GameUIPrefab(go); continue; }
                go.transform.localEulerAngles = new Vector3(0, 180, 0);
                if (build != null) build(p, go);
                if (go.GetComponent<Animator>() == null) go.AddComponent<Animator>();
            }

            var s = new SGScene();
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var canvas = new GameObject("Canvas");
            Func<string, GameObject, bool, GameObject> make = (name, parent, active) =>
            {
                var go = new GameObject(name);
                if (parent != null) go.transform.SetParent(parent.transform, false);
                go.SetActive(active);
                return go;
            };
            s.quitImg = make("quitImg", canvas, false);
            s.quitBtn = make("quitBtn", s.quitImg, true); s.quitBtn.AddComponent<Button>();
            s.cancelBtn = make("cancelBtn", s.quitImg, true); s.cancelBtn.AddComponent<Button>();
            s.loadingImg = make("loadingImg", canvas, true);
            s.cameraLostImg = make("cameraLostImg", canvas, false);
            make("tip", s.cameraLostImg, true).AddComponent<Text>();
            var mainCamera = make("Main Camera", null, true); mainCamera.AddComponent<Camera>();
            s.quad = make("Quad", null, true); s.quad.AddComponent<MeshRenderer>();
            s.targetPlane = make("targetPlane", null, true); s.targetPlane.AddComponent<MeshRenderer>();
            var mcamPlane = make("mcamPlane", null, true); mcamPlane.AddComponent<MeshRenderer>();
            var previewPlane = make("previewPlane", null, true); previewPlane.AddComponent<MeshRenderer>();
            var bgPlane = make("bgPlane", null, false);
            var ocean = make("ocean", bgPlane, true);
            make("Water 2D Material 0", ocean, true); make("oceanbg", ocean, true);
            s.modelCamera = make("modelCamera", null, false); s.modelCamera.AddComponent<Camera>(); s.modelCamera.AddComponent<AudioSource>();
            s.jdt = make("jdtModel", null, true); s.jdt.AddComponent<Animator>(); s.jdt.AddComponent<AudioSource>();
            var effects = make("effects", null, true);
            var sounds = make("Audio", null, true);

            s.manager = make("GameManager", null, true);
            var mag = s.manager.AddComponent<GameObjMagSG>();
            mag.isAddedSptToTest = true;
            mag.effectAS1 = sounds.AddComponent<AudioSource>(); mag.effectAS2 = sounds.AddComponent<AudioSource>();
            mag.effectAS3 = sounds.AddComponent<AudioSource>(); mag.effectAS4 = sounds.AddComponent<AudioSource>();
            mag.bgmAS = sounds.AddComponent<AudioSource>();
            mag.quitImg = s.quitImg; mag.quitBtn = s.quitBtn; mag.cancelBtn = s.cancelBtn;
            mag.modelCamera = s.modelCamera; mag.mcamPlane = mcamPlane; mag.bgPlane = bgPlane; mag.previewPlane = previewPlane;
            mag.mainCamera = mainCamera; mag.targetPlane = s.targetPlane; mag.Quad = s.quad; mag.jdtModel = s.jdt;
            mag.smkModel = make("smkModel", null, false); mag.loadingImg = s.loadingImg; mag.cameraLostImg = s.cameraLostImg;
            mag.effect1 = make("effect1", effects, false); mag.effect2 = make("effect2", effects, false);
            mag.effect3 = make("effect3", effects, false); mag.effect4 = make("effect4", effects, false);
            s.manager.AddComponent<T>();
            return s;
        }

        static void GameUIPrefab(GameObject ui)
        {
            Func<string, GameObject, GameObject> child = (name, parent) =>
            {
                var go = GameObject.CreateAsset(name);
                go.transform.SetParent(parent.transform, false);
                return go;
            };
            child("winImg", ui).SetActive(false);
            child("timeSlider", ui).AddComponent<Slider>();
            child("rightTopImg", ui);
            foreach (var t in new[] { "pointText", "scoreText" }) child(t, ui).AddComponent<Text>();
            foreach (var b in new[] { "win_quite", "win_again" }) child(b, ui).AddComponent<Button>();
            foreach (var i in new[] { "objectImg", "objImg" }) child(i, ui).AddComponent<Image>();
            var score = child("score", ui);
            for (int i = 0; i < 5; i++) child("star" + i, score).SetActive(false);
        }

        /// <summary>A 160x120 webcam frame (bottom-up) of white paper with a 20x20 blob of the colour in its centre.</summary>
        public static Color32[] Frame(Color32 blob)
        {
            var px = new Color32[160 * 120];
            for (int i = 0; i < px.Length; i++) px[i] = Math.Abs(i % 160 - 80) < 10 && Math.Abs(i / 160 - 60) < 10 ? blob : new Color32(255, 255, 255, 255);
            return px;
        }

        /// <summary>Loads the lesson, shows the coloured craft until the progress model is "found", then plays "over"
        /// and the model's intro state as the missing controllers would; returns once the mini-game runs.</summary>
        public void ScanAndIntro(Color32 colour, Func<GameObject> model, params string[] intro)
        {
            Host.SetWebCamFrame(Frame(new Color32(255, 255, 255, 255)), 160, 120);
            Host.Step(80);
            Assert.False(loadingImg.activeSelf);
            Assert.False(Jdt.GetBool("found"));
            Host.SetWebCamFrame(Frame(colour), 160, 120);
            Host.Step(15);
            Assert.True(Jdt.GetBool("found"));
            Jdt.HostSetState("over");
            Host.Step();
            Assert.False(targetPlane.activeSelf);
            Host.Run(1.1f);
            Assert.True(model().activeInHierarchy);
            foreach (var state in intro)
            {
                model().GetComponent<Animator>().HostSetState(state);
                Host.Step(5);
            }
            Assert.True(GameUI.activeSelf);
        }

        /// <summary>Esc opens the quit page; its quit button goes back to the lesson list ("LevelSG").</summary>
        public void QuitPage()
        {
            Host.Tap(KeyCode.Escape);
            Assert.True(quitImg.activeSelf);
            Assert.Equal(cancelBtn, EventSystem.current.currentSelectedGameObject);
            quitBtn.GetComponent<Button>().onClick.Invoke();
            Host.Step(3);
            Assert.Equal("LevelSG", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }
    }

    public class SGLessonTests : SceneTest
    {

        // Lessons 001 and 1: the fish swims up/down to catch the small fish that come in from the right.
        static void FishLesson<T>(int n, string model, string smallFish, Func<T, GameObject> modelOf) where T : MonoBehaviour
        {
            var s = SGScene.Build<T>(n, new[] { model, "BackGround", smallFish });
            var sg = s.manager.GetComponent<T>();
            s.ScanAndIntro(Orange, () => modelOf(sg), "bianshentiaoqi", "luoruhaiyang", "yidong");
            Host.Run(3.1f);
            var fish = GameObject.Find(smallFish + "(Clone)(Clone)");
            var key = fish.transform.localPosition.y > 0 ? KeyCode.UpArrow : KeyCode.DownArrow;
            Host.Press(key);
            Host.Run(0.5f);
            Host.Release(key);
            Host.Run(5f);
            Assert.Equal("1", s.Ui("pointText"));
            s.QuitPage();
        }

        [Fact]
        public void C001_Gongji() { FishLesson<SGGameManager001>(100, "gjgj_1115", "gjgj_x1", sg => sg.model); }

        [Fact]
        public void C01_BigFish() { FishLesson<SGGameManager1>(1, "BigFish", "SmallFish", sg => sg.model); }

        [Fact]
        public void C02_Snake()
        {
            var s = SGScene.Build<SGGameManager2>(2, new[] { "she_0929", "she_x" });
            var sg = s.manager.GetComponent<SGGameManager2>();
            s.ScanAndIntro(Green, () => sg.model, "youdong");
            Host.Tap(KeyCode.LeftArrow);   // the snake waits by the left thief, who is caught on his way down
            Host.Run(13f);
            Assert.Equal("1", s.Ui("pointText"));
            s.QuitPage();
        }

        [Fact]
        public void C03_Thieves()
        {
            var s = SGScene.Build<SGGameManager3>(3, new[] { "zy_0929", "zy_x1" });
            var sg = s.manager.GetComponent<SGGameManager3>();
            s.ScanAndIntro(Yellow, () => sg.model, "youdong");
            Host.Run(2.5f);                // the thieves walk in from both sides
            Host.Tap(KeyCode.LeftArrow);   // the model turns to the left one, who flees
            Host.Run(1f);
            Assert.Equal("1", s.Ui("pointText"));
            s.QuitPage();
        }

        [Fact]
        public void C04_Thieves()
        {
            var s = SGScene.Build<SGGameManager4>(4, new[] { "ggj_1010", "ggj_x1" },
                build: (name, go) => { if (name == "ggj_x1") go.transform.localEulerAngles = Vector3.zero; });   // thieves run sideways
            var sg = s.manager.GetComponent<SGGameManager4>();
            s.ScanAndIntro(Yellow, () => sg.model, "youdong");
            var thief = s.manager.GetComponent<SGGameManager4.GameControl>().xtModel_l;
            for (int i = 0; i < 600 && Mathf.Abs(thief.transform.localPosition.x) < 0.05f; i++) Host.Step();
            Host.Tap(KeyCode.LeftArrow);   // the left thief runs out from the middle; the model goes after him
            Host.Run(1f);
            Assert.Equal("1", s.Ui("pointText"));
            s.QuitPage();
        }

        [Fact]
        public void C05_CatBreakout()
        {
            var s = SGScene.Build<SGGameManager5>(5, new[] { "Cat", "Ball", "Mouse", "catBgtPlane", "M_Group" }, build: (name, go) =>
            {
                if (name == "Ball") { go.AddComponent<Rigidbody>(); go.AddComponent<SphereCollider>(); }
                if (name == "Mouse") go.AddComponent<BoxCollider>();
            });
            var sg = s.manager.GetComponent<SGGameManager5>();
            s.ScanAndIntro(Yellow, () => sg.model, "youdong");
            Assert.Equal(32, sg.mouse_group.transform.childCount);
            Host.Tap(KeyCode.LeftArrow);   // the first press kicks the ball off the cat paddle
            Assert.True(sg.ball.GetComponent<Rigidbody>().velocity.y > 0);
            // The stand-in simulates no physics: deliver the ball's hit on a mouse as the engine would.
            sg.ball.SendMessage("OnTriggerEnter", sg.mouse_group.transform.GetChild(0).GetComponent<Collider>());
            Host.Run(1.1f);
            Assert.Equal("1", s.Ui("pointText"));
            Assert.Equal(31, sg.mouse_group.transform.childCount);
            s.QuitPage();
        }

        [Fact]
        public void C06_ElephantSpray()
        {
            var s = SGScene.Build<SGGameManager6>(6, new[] { "dx_1020", "dandan" });
            var sg = s.manager.GetComponent<SGGameManager6>();
            s.ScanAndIntro(Blue, () => sg.model, "yidong");
            Host.Run(2.5f);                // the dandans walk in from both edges
            Assert.True(sg.dandan_Left.transform.localPosition.x > -0.43f);
            sg.dandan_Left.GetComponent<Animator>().HostSetState("yidong0");
            Host.Tap(KeyCode.LeftArrow);   // the elephant turns left and sprays
            var elephant = sg.model.GetComponent<Animator>();
            Assert.True(elephant.GetBool("chufa"));
            elephant.HostSetState("chufa");
            Host.Step(2);
            Assert.Equal("1", s.Ui("pointText"));
            s.QuitPage();
        }

        [Fact]
        public void C07_ClimbingThieves()
        {
            var s = SGScene.Build<SGGameManager7>(7, new[] { "model1", "model2" });
            var sg = s.manager.GetComponent<SGGameManager7>();
            s.ScanAndIntro(Blue, () => sg.model, "youdong");
            var thief = s.manager.GetComponent<SGGameManager7.GameControl>().xtModel_l;
            for (int i = 0; i < 600 && thief.transform.localPosition.y < -0.75f; i++) Host.Step();
            Host.Tap(KeyCode.LeftArrow);   // the left thief climbs up from his corner; the model turns to him
            Host.Run(1f);
            Assert.Equal("1", s.Ui("pointText"));
            s.QuitPage();
        }

        [Fact]
        public void C08_MedalRunner()
        {
            const string foot = "feng1:dan2:di6ji_xyx1:dan1:dan1:p1:dgt";
            var s = SGScene.Build<SGGameManager8>(8, new[] { "xz_1023", "dimian", "xz_group1", "xz_group2", "Background", "xunzhang" }, build: (name, go) =>
            {
                if (name != "xz_1023") return;
                var node = go;
                foreach (var n in new[] { "feng1", "dan2", "di6ji_xyx1", foot })
                {
                    var child = GameObject.CreateAsset(n);
                    child.transform.SetParent(node.transform, false);
                    node = child;
                }
                node.AddComponent<BoxCollider>();
            });
            var sg = s.manager.GetComponent<SGGameManager8>();
            s.ScanAndIntro(Orange, () => sg.model, "yidong");
            Host.Tap(KeyCode.Space);       // the hero jumps
            Assert.True(sg.model.GetComponent<Animator>().GetBool("chufa"));
            Host.Run(2f);                  // a medal drops onto the ground
            var medal = sg.Ground.GetComponentsInChildren<Transform>().First(t => t.name.StartsWith("xunzhang")).gameObject;
            // The stand-in simulates no physics: deliver the hero's touch of the medal as the engine would.
            var heroFoot = sg.model.GetComponentsInChildren<Collider>().Single(c => c.name == foot);
            medal.SendMessage("OnTriggerEnter", heroFoot);
            Host.Step();
            Assert.Equal("1", s.Ui("pointText"));
            s.QuitPage();
        }

        [Fact]
        public void C09_WatchNumbers()
        {
            UnityEngine.Random.InitState(9);
            PlayerPrefs.SetString("IsMelritraCameraFound", "true");   // the camera check lesson 9 reads (lesson 14 writes it)
            var faces = Enumerable.Range(1, 12).Select(i => "shoub_s" + i).ToArray();
            var s = SGScene.Build<SGGameManager9>(9, new[] { "Watch", "Born", "BackGround", "Number" }, faces, (name, go) =>
            {
                var face = GameObject.CreateAsset(name == "Watch" ? "pPlane184" : "pPlane186");
                face.AddComponent<MeshRenderer>();
                face.transform.SetParent(go.transform, false);
            });
            var sg = s.manager.GetComponent<SGGameManager9>();
            s.ScanAndIntro(Yellow, () => sg.model, "tanshuzi");
            Host.Run(2f);                  // the first number falls from one of the five columns
            var number = sg.Born.GetComponentInChildren<SGGameManager9.NumberControl>();
            Assert.Equal(sg.model.GetComponent<SGGameManager9.WatchControl>().render.material.mainTexture,
                number.transform.Find("pPlane186").GetComponent<Renderer>().material.mainTexture);
            Assert.True(Mathf.Abs(number.transform.position.x - sg.model.transform.position.x) > 0.035f);   // not above the watch
            var key = number.transform.position.x > sg.model.transform.position.x ? KeyCode.RightArrow : KeyCode.LeftArrow;
            Host.Press(key);               // the watch goes under it
            for (int i = 0; i < 200 && Mathf.Abs(number.transform.position.x - sg.model.transform.position.x) > 0.005f; i++) Host.Step();
            Host.Release(key);
            for (int i = 0; i < 400 && !number.is_chufa; i++) Host.Step();
            Assert.Equal("1", s.Ui("pointText"));
            s.QuitPage();
        }

        [Fact]
        public void C10_Necklace()
        {
            UnityEngine.Random.InitState(1);
            var beads = new[] { "xl_zhuzi0", "xl_zhuzi1", "xl_zhuzi2", "xl_zhuzi3", "xl_zhuzi5" };
            var s = SGScene.Build<SGGameManager10>(10, new[] { "Rope", "Born", "BackGround", "Bead" }, beads,
                (name, go) => { if (name == "Bead") go.AddComponent<MeshRenderer>(); });
            var sg = s.manager.GetComponent<SGGameManager10>();
            // Lesson 10 converts with the _FULL hue scale (0-255), so its "orange" window takes in green.
            s.ScanAndIntro(new Color32(60, 200, 60, 255), () => sg.model, "yidong");
            Host.Run(2f);                  // the first bead comes in on one of three lanes
            var bead = sg.Born.GetComponentInChildren<SGGameManager10.BeadControl>();
            Assert.Equal(sg.randomMat.mainTexture, bead.GetComponent<MeshRenderer>().material.mainTexture);
            float lane = bead.transform.position.y - 0.08f;
            Assert.True(Mathf.Abs(lane - sg.model.transform.position.y) > 0.04f);   // not the necklace's own lane
            var key = lane > sg.model.transform.position.y ? KeyCode.UpArrow : KeyCode.DownArrow;
            Host.Press(key);               // the necklace goes to its lane
            for (int i = 0; i < 100 && Mathf.Abs(lane - sg.model.transform.position.y) > 0.004f; i++) Host.Step();
            Host.Release(key);
            Host.Run(3f);
            Assert.Equal("1", s.Ui("pointText"));
            s.QuitPage();
        }

        [Fact]
        public void C11_TigerStones()
        {
            var s = SGScene.Build<SGGameManager11>(11, new[] { "lhmj_1031", "lhmj_x1", "lhmj_x3", "Background", "CreatStoue" }, build: (name, go) =>
            {
                if (name == "lhmj_x1") go.AddComponent<BoxCollider>();
                if (name != "lhmj_x3") return;
                go.AddComponent<Animator>().HostSetState("fly");   // the skill's clip plays from the start
                var hit = GameObject.CreateAsset("pPlane230");
                hit.AddComponent<BoxCollider>();
                hit.transform.SetParent(go.transform, false);
            });
            var sg = s.manager.GetComponent<SGGameManager11>();
            s.ScanAndIntro(Orange, () => sg.model, "yidong");
            Host.Press(KeyCode.LeftArrow);   // the tiger goes one column to the left
            Host.Step(10);
            Host.Release(KeyCode.LeftArrow);
            float x = sg.model.transform.localPosition.x;
            Assert.Equal(-0.1f, x, 3);
            Func<string, float, Component> near = (prefix, dx) => sg.modelCamera.GetComponentsInChildren<Transform>()
                .FirstOrDefault(t => t.name.StartsWith(prefix + "(Clone)(Clone)") && Mathf.Abs(t.localPosition.x - x) < dx);
            Component stone = null;
            for (int i = 0; i < 500 && stone == null; i++) { Host.Step(); stone = near("lhmj_x1", 0.01f); }
            // The stand-in simulates no physics: deliver the hit of the tiger's skill on the stone as the engine would.
            stone.SendMessage("OnTriggerEnter", near("lhmj_x3", 0.01f).transform.Find("pPlane230").GetComponent<Collider>());
            Host.Step();
            Assert.Equal("1", s.Ui("pointText"));
            Assert.True(stone.GetComponent<Animator>().GetBool("stone_broken"));
            s.QuitPage();
        }

        [Fact]
        public void C12_WitchCandy()
        {
            UnityEngine.Random.InitState(12);
            var candies = new[] { "nglz_tang1", "nglz_tang2", "nglz_tang3", "nglz_tang4", "nglz_tang5", "shi" };
            var s = SGScene.Build<SGGameManager12>(12, new[] { "Model", "Witch", "BackGround", "Candy" }, candies, (name, go) =>
            {
                if (name != "Candy") return;
                var face = GameObject.CreateAsset("pPlane240");
                face.AddComponent<MeshRenderer>();
                face.transform.SetParent(go.transform, false);
            });
            var sg = s.manager.GetComponent<SGGameManager12>();
            s.ScanAndIntro(Blue, () => sg.model, "yidong");
            Host.Run(2f);                  // the witch drops the first candy
            var candy = sg.modelCamera.GetComponentInChildren<SGGameManager12.CandyControl>();
            Assert.NotEqual("shi", candy.transform.Find("pPlane240").GetComponent<Renderer>().material.mainTexture.name);
            float dx = candy.transform.localPosition.x - sg.model.transform.localPosition.x;
            Assert.True(Mathf.Abs(dx) > 0.045f);   // not above the child
            var key = dx > 0 ? KeyCode.RightArrow : KeyCode.LeftArrow;
            Host.Press(key);
            for (int i = 0; i < 100 && Mathf.Abs(candy.transform.localPosition.x - sg.model.transform.localPosition.x) > 0.01f; i++) Host.Step();
            Host.Release(key);
            for (int i = 0; i < 200 && !candy.is_chufa; i++) Host.Step();
            Assert.Equal("1", s.Ui("pointText"));
            s.QuitPage();
        }

        [Fact]
        public void C13_Thieves()
        {
            var s = SGScene.Build<SGGameManager13>(13, new[] { "xgj_0927", "xgj_x1" });
            var sg = s.manager.GetComponent<SGGameManager13>();
            s.ScanAndIntro(Orange, () => sg.model, "youdong");
            var thief = s.manager.GetComponent<SGGameManager13.GameControl>().xtModel_r;
            for (int i = 0; i < 600 && thief.transform.localPosition.x > -0.07f; i++) Host.Step();
            Host.Tap(KeyCode.LeftArrow);   // the thief on the left runs off; the model turns to him
            Host.Run(1f);
            Assert.Equal("1", s.Ui("pointText"));
            s.QuitPage();
        }

        [Fact]
        public void C14_BearIceLollies()
        {
            UnityEngine.Random.InitState(14);
            var s = SGScene.Build<SGGameManager14>(14, new[] { "bbang_1011", "bbang_x2", "BackGround", "bbang_x1" });
            var sg = s.manager.GetComponent<SGGameManager14>();
            s.ScanAndIntro(Red, () => sg.model, "yidong");
            Host.Run(2f);                  // the first ice lolly falls
            var ice = sg.modelCamera.GetComponentInChildren<SGGameManager14.IceController>();
            float dx = ice.transform.localPosition.x - sg.model.transform.localPosition.x;
            Assert.True(Mathf.Abs(dx) > 0.045f);   // not above the catcher
            var key = dx > 0 ? KeyCode.RightArrow : KeyCode.LeftArrow;
            Host.Press(key);
            for (int i = 0; i < 100 && Mathf.Abs(ice.transform.localPosition.x - sg.model.transform.localPosition.x) > 0.01f; i++) Host.Step();
            Host.Release(key);
            for (int i = 0; i < 400 && s.Ui("pointText") == "0"; i++) Host.Step();
            Assert.Equal("1", s.Ui("pointText"));
            Assert.True(sg.Bear.GetComponent<Animator>().GetBool("eat"));
            s.QuitPage();
        }

        // The phone app's framing, both ways: int32 length, int32 type (0 image, 1 text), payload.
        static void Send(NetworkStream net, int type, byte[] payload)
        {
            net.Write(BitConverter.GetBytes(payload.Length), 0, 4);
            net.Write(BitConverter.GetBytes(type), 0, 4);
            net.Write(payload, 0, payload.Length);
        }

        static string ReadText(NetworkStream net)
        {
            var head = new byte[8];
            for (int n = 0; n < 8;) n += net.Read(head, n, 8 - n);
            var data = new byte[BitConverter.ToInt32(head, 0)];
            for (int n = 0; n < data.Length;) n += net.Read(data, n, data.Length - n);
            Assert.Equal(1, BitConverter.ToInt32(head, 4));
            return Encoding.ASCII.GetString(data);
        }

        [Fact]
        public void C50_PhoneCamera()
        {
            using (var beacon = new UdpClient(new IPEndPoint(IPAddress.Loopback, 9050)))
            {
                var s = SGScene.Build<SGGameManager1>(1, new[] { "BigFish", "BackGround", "SmallFish" });
                var sg = s.manager.GetComponent<SGGameManager1>();
                Host.Step(80);                 // no TV camera: the lesson waits for the phone
                Assert.True(s.cameraLostImg.activeSelf);
                beacon.Client.ReceiveTimeout = 5000;
                var from = new IPEndPoint(IPAddress.Any, 0);
                Assert.Contains("*DeviceName:*", Encoding.UTF8.GetString(beacon.Receive(ref from)));
                using (var phone = new TcpClient())
                {
                    phone.Connect(IPAddress.Loopback, 8885);
                    var net = phone.GetStream();
                    net.ReadTimeout = 5000;
                    // The server reads what has arrived once a frame: give the loopback real time between frames.
                    Action<Func<bool>> stepUntil = done => { for (int i = 0; i < 200 && !done(); i++) { System.Threading.Thread.Sleep(5); Host.Step(); } };
                    stepUntil(() => net.DataAvailable);
                    Assert.Equal("ServerAccept", ReadText(net));
                    Send(net, 1, Encoding.ASCII.GetBytes("ClientReady"));
                    stepUntil(() => net.DataAvailable);
                    Assert.Equal("ServerReady", ReadText(net));
                    Assert.Equal("get texture", ReadText(net));
                    var frame = new Texture2D(160, 120);
                    frame.SetPixels32(SGScene.Frame(Orange));
                    var png = frame.EncodeToPNG();
                    stepUntil(() => { Send(net, 0, png); return s.Jdt.GetBool("found"); });   // the phone streams its camera
                    Assert.False(s.cameraLostImg.activeSelf);
                    var shown = s.quad.GetComponent<MeshRenderer>().material.mainTexture;
                    Assert.Same(sg.camServer.texture, shown);
                    Assert.Equal(160, shown.width);
                    Assert.True(s.Jdt.GetBool("found"));   // the phone's picture is scanned like the TV camera's
                    Assert.Equal("hide shutter button", ReadText(net));
                }
            }
        }

        [Fact]
        public void J10_GameControl1()
        {
            var camera = Make("modelCamera");
            Func<string, Vector3, GameObject> figure = (name, at) =>
            {
                var go = Make(name, camera);
                go.AddComponent<Animator>();
                go.transform.localPosition = at;
                go.transform.localEulerAngles = new Vector3(0, 180, 0);   // facing the camera
                return go;
            };
            var game = Make<GameControl1>("GameManager");
            game.modelCamera = camera;
            game.model = figure("model", new Vector3(0, -0.3f, 1.97f));
            game.xtModel = figure("thief", new Vector3(-1, -0.3f, 1.97f));
            Host.Run(5f);                  // both thieves sneak in towards the middle
            Assert.InRange(game.xtModel_r.transform.localPosition.x, 0.7f, 0.8f);
            Host.Tap(KeyCode.LeftArrow);   // the model runs left and finds the left thief
            Host.Run(1.5f);
            Assert.InRange(game.model.transform.localPosition.x, -0.31f, -0.29f);
            Assert.True(game.model.GetComponent<Animator>().GetBool("fanyin"));
            var thief = game.xtModel_l.GetComponent<Animator>();
            Assert.True(thief.GetBool("taozou"));
            Assert.False(game.xtModel_r.GetComponent<Animator>().GetBool("taozou"));
            thief.HostSetState("taozou");  // he runs away, then starts again from his corner
            Host.Run(1f);
            Assert.Equal(-1f, game.xtModel_l.transform.localPosition.x, 3);
        }
    }
}
