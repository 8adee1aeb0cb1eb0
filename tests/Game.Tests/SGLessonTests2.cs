using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The SG lesson scene (GameObjMagSG + SGGameManagerN, in the project's test mode with the script added)
    /// and the webcam frame: white paper holding a craft of the lesson colour inside the outline's window.</summary>
    class SGScene2
    {
        public GameObject manager, quitImg, quitBtn, cancelBtn, loadingImg, modelCamera;
        public Animator jdt;
        public MonoBehaviour lesson;

        public static Color32 Orange = new Color32(255, 140, 0, 255), Red = new Color32(230, 20, 20, 255),
            Blue = new Color32(0, 0, 255, 255), Yellow = new Color32(255, 255, 100, 255), Green = new Color32(0, 200, 100, 255);

        /// <summary>A 4:3 camera frame of white paper with a block of the colour in the middle.</summary>
        public static void Frame(Color32 craft)
        {
            int w = 320, h = 240;
            var px = new Color32[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    px[y * w + x] = x > 130 && x < 190 && y > 95 && y < 145 ? craft : new Color32(250, 250, 250, 255);
            Host.SetWebCamFrame(px, w, h);
        }

        /// <summary>A prefab of the lesson bundle: an Animator, a renderer and a collider, with the named children
        /// ("a/b" under "a"), each with a renderer and a collider.</summary>
        public static GameObject Prefab(string name, params string[] children)
        {
            var p = GameObject.CreateAsset(name);
            p.AddComponent<Animator>();
            p.AddComponent<MeshRenderer>();
            p.AddComponent<BoxCollider>();
            foreach (var path in children)
            {
                var at = p.transform;
                foreach (var n in path.Split('/'))
                    at = at.Find(n) ?? Child(at.gameObject, n, typeof(MeshRenderer), typeof(BoxCollider)).transform;
            }
            Host.Prefabs[name] = p;
            return p;
        }

        public static GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name, components);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>The shared game UI prefab: time slider, score texts, stars and the end panel.</summary>
        static void GameUI()
        {
            var ui = GameObject.CreateAsset("gameUI");
            Host.Prefabs["gameUI"] = ui;
            foreach (var n in new[] { "rightTopImg", "winImg", "score" }) Child(ui, n);
            for (int i = 0; i < 5; i++) Child(ui.transform.Find("score").gameObject, "star" + i);
            Child(ui, "timeSlider").AddComponent<Slider>();
            foreach (var n in new[] { "pointText", "scoreText" }) Child(ui, n).AddComponent<Text>();
            foreach (var n in new[] { "objectImg", "objImg" }) Child(ui, n).AddComponent<Image>();
            foreach (var n in new[] { "win_quite", "win_again" }) Child(ui.transform.Find("winImg").gameObject, n).AddComponent<Button>();
            foreach (Transform t in ui.GetComponentsInChildren<Transform>(true)) t.localPosition = new Vector3(0, 500, 0);
        }

        /// <summary>Builds the scene's objects as the SG scene holds them, with the lesson script added (isAddedSptToTest).</summary>
        public SGScene2(int lesson, Type lessonType, string cameraKey = "IsLetvCameraFound")
        {
            string ab = "file://" + Application.dataPath + "/ABs/AndroidBundle/";
            PlayerPrefs.SetString("ABJdOfStr", "{\"GAMESG\":{\"GAMEUI\":\"" + ab + "sggameui\",\"AB" + lesson + "\":\"" + ab + "sggame" + lesson +
                "ab\",\"GameManagerScriptURL" + lesson + "\":\"" + ab + "sggamemagdll" + lesson + "\"}}");
            PlayerPrefs.SetString(cameraKey, "true");
            PlayerPrefs.SetString("BroadcastAddress", "127.0.0.1");
            UnityEngine.Random.InitState(lesson); // the same spawns each run
            GameUI();
            new GameObject("EventSystem").AddComponent<EventSystem>();

            var canvas = new GameObject("Canvas");
            quitImg = Child(canvas, "quitImg");
            quitBtn = Child(quitImg, "quitBtn");
            quitBtn.AddComponent<Button>();
            quitBtn.transform.localPosition = new Vector3(-100, 0, 0);
            cancelBtn = Child(quitImg, "cancelBtn");
            cancelBtn.AddComponent<Button>();
            cancelBtn.transform.localPosition = new Vector3(100, 0, 0);
            quitImg.SetActive(false);
            loadingImg = Child(canvas, "loadingImg");
            var lost = Child(canvas, "cameraLostImg");
            Child(lost, "noticeText").AddComponent<Text>();
            lost.SetActive(false);

            manager = new GameObject("GameManager");
            manager.SetActive(false);
            var mag = manager.AddComponent<GameObjMagSG>();
            mag.isAddedSptToTest = true;
            mag.setLesson = lesson;
            mag.quitImg = quitImg; mag.quitBtn = quitBtn; mag.cancelBtn = cancelBtn;
            mag.loadingImg = loadingImg; mag.cameraLostImg = lost;
            mag.effectAS1 = Child(manager, "effectAS1").AddComponent<AudioSource>();
            mag.effectAS2 = Child(manager, "effectAS2").AddComponent<AudioSource>();
            mag.effectAS3 = Child(manager, "effectAS3").AddComponent<AudioSource>();
            mag.effectAS4 = Child(manager, "effectAS4").AddComponent<AudioSource>();
            mag.bgmAS = Child(manager, "bgm").AddComponent<AudioSource>();
            modelCamera = mag.modelCamera = new GameObject("modelCamera");
            modelCamera.AddComponent<Camera>();
            modelCamera.AddComponent<AudioSource>();
            modelCamera.SetActive(false);
            mag.mainCamera = new GameObject("Main Camera");
            mag.mainCamera.AddComponent<Camera>();
            foreach (var n in new[] { "mcamPlane", "bgPlane", "previewPlane", "targetPlane", "Quad" })
                typeof(GameObjMagSG).GetField(n).SetValue(mag, new GameObject(n, typeof(MeshRenderer)));
            mag.jdtModel = new GameObject("jdtModel", typeof(Animator), typeof(AudioSource));
            jdt = mag.jdtModel.GetComponent<Animator>();
            mag.smkModel = new GameObject("smkModel");
            for (int i = 1; i <= 4; i++)
            {
                var effect = new GameObject("effect" + i);
                effect.SetActive(false);
                typeof(GameObjMagSG).GetField("effect" + i).SetValue(mag, effect);
            }
            this.lesson = (MonoBehaviour)manager.AddComponent(lessonType);
            manager.SetActive(true);
        }

        public T Field<T>(string name)
        {
            return (T)lesson.GetType().GetField(name).GetValue(lesson);
        }

        public GameObject Model { get { return Field<GameObject>("model"); } }
        public GameObject UI(string name) { return Field<GameObject>("gameUI").GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject; }
        public string Points { get { return UI("pointText").GetComponent<Text>().text; } }

        /// <summary>Loads, shows the craft, and plays the portal ("over") and the model's intro state up to the game.</summary>
        public void FindCraft(Color32 craft, string introState = "yidong", bool gameUI = true)
        {
            Frame(craft);
            Host.Run(2f);
            Assert.False(loadingImg.activeSelf);
            Assert.True(jdt.GetBool("found"));
            jdt.HostSetState("over");
            Host.Run(1.2f);
            Assert.True(Model.activeInHierarchy);
            Model.GetComponent<Animator>().HostSetState(introState);
            Host.Run(0.2f);
            if (!gameUI) return;
            Assert.True(UI("timeSlider").activeInHierarchy);
            Assert.Equal("0", Points);
        }

        /// <summary>Esc opens the quit page; the remote moves to Quit and presses OK: back to the lesson menu.</summary>
        public void Quit()
        {
            Host.Tap(KeyCode.Escape);
            Assert.True(quitImg.activeSelf);
            Host.Tap(KeyCode.LeftArrow);
            Host.Tap((KeyCode)10);
            Host.Step(3);
            Assert.Equal("LevelSG", SceneManager.GetActiveScene().name);
            Assert.Equal("true", PlayerPrefs.GetString("IsGameBackToLevel"));
        }

        /// <summary>Runs frames; each frame the player holds the key it names (or none) on the remote; stops once the
        /// shown points are over zero.</summary>
        public void PlayUntilScored(Func<KeyCode?> player, float seconds = 30f)
        {
            KeyCode? held = null;
            for (int i = 0; i < seconds / Host.DeltaTime && Points == "0"; i++)
            {
                var key = player();
                if (held.HasValue && held != key) Host.Release(held.Value);
                if (key.HasValue && held != key) Host.Press(key.Value);
                held = key;
                Host.Step();
            }
            if (held.HasValue) { Host.Release(held.Value); Host.Step(); }
            Assert.NotEqual("0", Points);
        }
    }

    public class SGLessonTests2 : SceneTest
    {
        [Fact]
        public void C15_LaneCar()
        {
            SGScene2.Prefab("xqc_1103");
            SGScene2.Prefab("BackGround", "far", "near");
            SGScene2.Prefab("xqc_x1");
            SGScene2.Prefab("xqc_x2", "body", "paint");
            var s = new SGScene2(15, typeof(SGGameManager15));
            s.FindCraft(SGScene2.Orange);
            int presses = 0;
            s.PlayUntilScored(() => ChangeLane(s.Model.transform, SGGameManager15.FindObjectsOfType<SGGameManager15.EnemyCar>()
                .Where(c => c.IsCoin && c.enabled).Select(c => c.transform), ref presses));
            Assert.True(presses > 0);
            s.Quit();
        }

        /// <summary>The car game's player: changes lane (Up/Down) towards the next coin coming.</summary>
        static KeyCode? ChangeLane(Transform car, IEnumerable<Transform> coins, ref int presses)
        {
            var coin = coins.FirstOrDefault(c => c.localPosition.x > 0.05f);
            if (coin == null || !new[] { 0f, -0.075f, -0.15f }.Contains(car.localPosition.y)) return null;
            float dy = coin.localPosition.y - car.localPosition.y;
            if (Mathf.Abs(dy) < 0.01f) return null;
            presses++;
            return dy > 0 ? KeyCode.UpArrow : KeyCode.DownArrow;
        }

        [Fact]
        public void C16_PeacockHearts()
        {
            SGScene2.Prefab("kq_1107", "c0", "c1", "c2", "c3", "c4", "number");
            SGScene2.Prefab("BackGround");
            SGScene2.Prefab("kq_x1");
            SGScene2.Prefab("kq_x3");
            var s = new SGScene2(16, typeof(SGGameManager16), "IsMelritraCameraFound");
            s.FindCraft(SGScene2.Green);
            bool pressed = false;
            s.PlayUntilScored(() =>
            {
                var heart = SGGameManager16.FindObjectsOfType<SGGameManager16.LoveCtrl>()
                    .Where(l => l.GetComponentInChildren<Renderer>().material.mainTexture.name != "kq_hx1")
                    .OrderBy(l => l.transform.localPosition.y).FirstOrDefault();
                if (heart == null) return null;
                float dx = heart.transform.localPosition.x - s.Model.transform.localPosition.x;
                if (Mathf.Abs(dx) < 0.02f) return null;
                pressed = true;
                return dx < 0 ? KeyCode.LeftArrow : KeyCode.RightArrow;
            });
            Assert.True(pressed);
            s.Quit();
        }

        [Fact]
        public void C17_ParrotFruit()
        {
            SGScene2.Prefab("yw_1106", "body", "head/eye", "head/number");
            SGScene2.Prefab("BackGround");
            SGScene2.Prefab("yw_x1");
            SGScene2.Prefab("yw_x2");
            var s = new SGScene2(17, typeof(SGGameManager17), "IsMelritraCameraFound");
            s.FindCraft(SGScene2.Red);
            // The stand-in simulates no gravity, so the parrot only rises: a fruit meets it while it drifts up.
            s.PlayUntilScored(() =>
            {
                var parrot = s.Model.transform.localPosition;
                foreach (var fruit in SGGameManager17.FindObjectsOfType<SGGameManager17.FruitCtrl>())
                {
                    var at = fruit.transform.localPosition;
                    if (Mathf.Abs(at.x - parrot.x) < 0.03f && Mathf.Abs(at.y - parrot.y) < 0.05f) Host.Collide(s.Model, fruit.gameObject);
                    else if (at.x - parrot.x > 0.03f && at.x - parrot.x < 0.07f && at.y - parrot.y > 0.09f && at.y - parrot.y < 0.16f) return KeyCode.UpArrow;
                }
                return null;
            });
            s.Quit();
        }

        [Fact]
        public void C18_LionHunters()
        {
            SGScene2.Prefab("sz_1113", "polySurface799");
            SGScene2.Prefab("BackGround");
            SGScene2.Prefab("sz_x1");
            SGScene2.Prefab("sz_x2");
            var s = new SGScene2(18, typeof(SGGameManager18));
            s.FindCraft(SGScene2.Orange);
            s.PlayUntilScored(() =>
            {
                var lion = s.Model.transform;
                var hunter = SGGameManager18.FindObjectsOfType<SGGameManager18.HunterCtrl>().FirstOrDefault(h => Mathf.Abs(h.transform.localPosition.x) <= 0.16f);
                if (hunter == null) return null;
                float side = hunter.transform.localPosition.x;
                if (lion.localScale.x * side > 0 && lion.GetComponent<Animator>().GetBool("left"))
                {
                    Host.Trigger(lion.Find("polySurface799").gameObject, hunter.gameObject);
                    return null;
                }
                return side < 0 ? KeyCode.LeftArrow : KeyCode.RightArrow;
            });
            s.Quit();
        }

        [Fact]
        public void C19_PinwheelWind()
        {
            var mill = SGScene2.Prefab("fengc_1108");
            mill.AddComponent<Rigidbody>();
            mill.AddComponent<SphereCollider>();
            SGScene2.Prefab("BackGround");
            SGScene2.Prefab("fengc_x1");
            SGScene2.Prefab("fengc_x2");
            var s = new SGScene2(19, typeof(SGGameManager19), "IsMelritraCameraFound");
            s.FindCraft(SGScene2.Blue);
            var at = s.Model.transform;
            at.localPosition = new Vector3(0, -0.123f, 0.8f); // gravity sets it down on the ground (the stand-in simulates none)
            bool jumped = false;
            s.PlayUntilScored(() =>
            {
                var wind = SGGameManager19.FindObjectsOfType<SGGameManager19.WindMove>().FirstOrDefault(w => Vector3.Distance(w.transform.localPosition, at.localPosition) < 0.03f);
                if (wind != null && wind.GetComponent<Collider>().enabled) Host.Trigger(s.Model, wind.gameObject);
                if (jumped) return null;
                jumped = true;
                return (KeyCode)10;
            });
            Assert.True(at.localPosition.y > 0f);
            s.Quit();
        }

        [Fact]
        public void C20_LaneCarTurning()
        {
            SGScene2.Prefab("xqc_1103");
            SGScene2.Prefab("BackGround", "far", "near");
            SGScene2.Prefab("xqc_x1");
            SGScene2.Prefab("xqc_x2", "body", "paint");
            var s = new SGScene2(20, typeof(SGGameManager20), "IsMelritraCameraFound");
            s.FindCraft(SGScene2.Red);
            int presses = 0;
            s.PlayUntilScored(() => ChangeLane(s.Model.transform, SGGameManager20.FindObjectsOfType<SGGameManager20.EnemyCar>()
                .Where(c => c.IsCoin && c.enabled).Select(c => c.transform), ref presses));
            Assert.True(presses > 0);
            s.Quit();
        }

        [Fact]
        public void C21_DartsThieves()
        {
            SGScene2.Prefab("fb_1110");
            SGScene2.Prefab("Background");
            var thief = SGScene2.Prefab("fb_x1");
            thief.AddComponent<SphereCollider>();
            thief.AddComponent<Rigidbody>();
            SGScene2.Prefab("fb_x3", "polySurface769").GetComponent<Animator>().HostSetState("fly"); // the dart's flight up
            var s = new SGScene2(21, typeof(SGGameManager21), "IsMelritraCameraFound");
            s.FindCraft(SGScene2.Blue);
            var thrower = s.Model.transform;
            float leftGoes = (thrower.localRotation * Vector3.right).x; // Left moves the thrower this way along x
            int moves = 0;
            s.PlayUntilScored(() =>
            {
                var target = SGGameManager21.FindObjectsOfType<SGGameManager21.ThiefMove>().FirstOrDefault();
                if (target == null) return null;
                float dx = target.transform.localPosition.x - thrower.localPosition.x;
                var dart = UnityEngine.Object.FindObjectsOfType<Transform>().FirstOrDefault(t => t.name == "fb_x3(Clone)(Clone)");
                if (Mathf.Abs(dx) < 0.03f)
                {
                    if (dart != null) Host.Trigger(dart.Find("polySurface769").gameObject, target.gameObject);
                    return null;
                }
                moves++;
                return dx * leftGoes > 0 ? KeyCode.LeftArrow : KeyCode.RightArrow;
            });
            Assert.True(moves > 0);
            s.Quit();
        }

        [Fact]
        public void C22_GuardScaresThief()
        {
            SGScene2.Prefab("dyg_0929").transform.localEulerAngles = new Vector3(0, 180, 0);
            SGScene2.Prefab("dyg_x1").transform.localEulerAngles = new Vector3(0, 180, 0);
            var s = new SGScene2(22, typeof(SGGameManager22));
            s.FindCraft(SGScene2.Yellow, "youdong", gameUI: false);
            var thief = s.Field<GameObject>("xtModel").transform;
            for (int i = 0; i < 500 && thief.localPosition.x < -0.7f; i++) Host.Step();
            Host.Tap(KeyCode.LeftArrow);
            Host.Run(0.6f);
            Assert.True(s.Model.transform.localPosition.x < -0.15f);
            Assert.True(thief.GetComponent<Animator>().GetBool("taozou")); // the thief runs away
            Assert.False(thief.GetComponent<Animator>().GetBool("chenggong"));
            s.Quit();
        }

        [Fact]
        public void C23_PirateCannon()
        {
            SGScene2.Prefab("hd_1114");
            SGScene2.Prefab("BackGround");
            SGScene2.Prefab("coin");
            SGScene2.Prefab("hd_x3", "pSphere2");
            var ship = SGScene2.Prefab("enemy");
            ship.transform.localEulerAngles = new Vector3(0, 180, 0);
            ship.AddComponent<SphereCollider>();
            SGScene2.Prefab("hd_x2", "swing/cannon");
            var s = new SGScene2(23, typeof(SGGameManager23));
            s.FindCraft(SGScene2.Red);
            int shots = 0;
            s.PlayUntilScored(() =>
            {
                var balls = SGGameManager23.FindObjectsOfType<SGGameManager23.Bullet>();
                foreach (var enemy in SGGameManager23.FindObjectsOfType<SGGameManager23.EnemyShip>())
                    foreach (var ball in balls)
                        if (Vector2.Distance(ball.transform.localPosition, enemy.transform.localPosition) < 0.04f && enemy.GetComponent<Collider>().enabled)
                            Host.Trigger(ball.transform.Find("pSphere2").gameObject, enemy.gameObject);
                if (Time.frameCount % 10 != 0) return null;
                shots++;
                return (KeyCode)10;
            });
            Assert.True(shots > 0);
            s.Quit();
        }

        [Fact]
        public void C24_GoalkeeperCatches()
        {
            SGScene2.Prefab("zq_1114");
            SGScene2.Prefab("BackGround");
            SGScene2.Prefab("zq_x1");
            var s = new SGScene2(24, typeof(SGGameManager24));
            s.FindCraft(SGScene2.Red);
            var keeper = s.Model.transform;
            float leftGoes = (keeper.localRotation * Vector3.right).x;
            int moves = 0;
            s.PlayUntilScored(() =>
            {
                var ball = SGGameManager24.FindObjectsOfType<SGGameManager24.BallMove>().Select(b => b.transform)
                    .Where(b => b.localPosition.y < 0.04f).OrderByDescending(b => b.localPosition.y).FirstOrDefault();
                if (ball == null) return null;
                var p = ball.localPosition;
                float speed = Mathf.Abs(p.x) < 0.05f ? p.x * 2.5f : p.x; // roughly where it will cross the keeper's line
                float dx = p.x + (0.05f - p.y) / 0.2f * speed / 4f - keeper.localPosition.x;
                if (Mathf.Abs(dx) < 0.02f) return null;
                moves++;
                return dx * leftGoes > 0 ? KeyCode.LeftArrow : KeyCode.RightArrow;
            });
            Assert.True(moves > 0);
            s.Quit();
        }

        [Fact]
        public void C25_CatchFlowers()
        {
            SGScene2.Prefab("hua_0929").transform.localEulerAngles = new Vector3(0, 180, 0);
            SGScene2.Prefab("hua_x", "group152/flower");
            var s = new SGScene2(25, typeof(SGGameManager25));
            s.FindCraft(SGScene2.Red, "youdong");
            var rabbit = s.Model.transform;
            int presses = 0;
            s.PlayUntilScored(() =>
            {
                var flower = SGGameManager25.FindObjectsOfType<SGGameManager25.GameControl.xiaotou>().Select(x => x.transform)
                    .Where(f => f.localPosition.y < 0.45f && f.localPosition.y > rabbit.localPosition.y).OrderBy(f => f.localPosition.y).FirstOrDefault();
                if (flower == null || Mathf.Abs(flower.localPosition.x - rabbit.localPosition.x) < 0.1f) return null;
                presses++;
                return flower.localPosition.x < 0 ? KeyCode.LeftArrow : KeyCode.RightArrow;
            });
            Assert.True(presses > 0);
            s.Quit();
        }
    }
}
