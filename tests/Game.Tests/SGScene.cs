using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The SG (handcraft) lesson scene: GameObjMagSG on "GameManager" with the lesson's manager added (its
    /// test mode), the bundle URLs as the menu stored them (the lesson bundles are committed under ABs/AndroidBundle),
    /// and the webcam frame: white paper holding a craft of the lesson colour inside the outline's window.</summary>
    class SGScene
    {
        public GameObject manager, quitImg, quitBtn, cancelBtn, loadingImg, cameraLostImg, quad, targetPlane, modelCamera;
        public Animator jdt;
        public MonoBehaviour lesson;

        public static readonly Color32 Orange = new Color32(255, 140, 0, 255), Red = new Color32(230, 20, 20, 255), White = new Color32(250, 250, 250, 255),
            Blue = new Color32(0, 0, 255, 255), Yellow = new Color32(255, 255, 100, 255), Green = new Color32(0, 200, 100, 255);

        /// <summary>A 320-wide camera frame (bottom-up, 240 high unless told) of white paper with a block of the colour in the middle.</summary>
        public static Color32[] Frame(Color32 craft, int height = 240)
        {
            var px = new Color32[320 * height];
            for (int i = 0; i < px.Length; i++) px[i] = Math.Abs(i % 320 - 160) < 30 && Math.Abs(i / 320 - height / 2) < 25 ? craft : White;
            return px;
        }

        /// <summary>A prefab of the lesson bundle, facing the camera (turned 180 degrees, which the scripts' Translate
        /// directions assume): an Animator, a renderer and a collider, with the named children ("a/b" under "a"),
        /// each with a renderer and a collider.</summary>
        public static GameObject Prefab(string name, params string[] children)
        {
            var p = GameObject.CreateAsset(name);
            p.transform.localEulerAngles = new Vector3(0, 180, 0);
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
            ui.transform.Find("winImg").gameObject.SetActive(false);   // the end panel shows when the game ends
        }

        /// <summary>Builds the scene's objects as the SG scene holds them, with the lesson script added (isAddedSptToTest).</summary>
        public SGScene(int lesson, Type lessonType, string cameraKey = "IsLetvCameraFound")
        {
            PlayerPrefs.SetString("ABJdOfStr", Resources.Load("ABURLJson/ABURL").ToString());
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
            cameraLostImg = Child(canvas, "cameraLostImg");
            Child(cameraLostImg, "noticeText").AddComponent<Text>();
            cameraLostImg.SetActive(false);

            manager = new GameObject("GameManager");
            manager.SetActive(false);
            var mag = manager.AddComponent<GameObjMagSG>();
            mag.isAddedSptToTest = true;
            mag.setLesson = lesson;
            mag.quitImg = quitImg; mag.quitBtn = quitBtn; mag.cancelBtn = cancelBtn;
            mag.loadingImg = loadingImg; mag.cameraLostImg = cameraLostImg;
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
            quad = mag.Quad;
            targetPlane = mag.targetPlane;
            var ocean = Child(mag.bgPlane, "ocean"); // the sea lessons 001 and 1 swim in
            Child(ocean, "Water 2D Material 0");
            Child(ocean, "oceanbg");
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

        /// <summary>Loads on white paper (nothing found), shows the craft until the progress model finds it, then plays
        /// the portal ("over") and the model's intro states up to the game, as the missing controllers would.</summary>
        public void FindCraft(Color32 craft, params string[] intro)
        {
            Host.SetWebCamFrame(Frame(White), 320, 240);
            Host.Run(2f);
            Assert.False(loadingImg.activeSelf);
            Assert.False(jdt.GetBool("found"));
            Host.SetWebCamFrame(Frame(craft), 320, 240);
            Host.Step(15);
            Assert.True(jdt.GetBool("found"));
            jdt.HostSetState("over");
            Host.Step();
            Assert.False(targetPlane.activeSelf);
            Host.Run(1.2f);
            Assert.True(Model.activeInHierarchy);
            foreach (var state in intro)
            {
                Model.GetComponent<Animator>().HostSetState(state);
                Host.Run(0.2f);
            }
            if (lesson.GetType().GetField("gameUI") == null) return; // lesson 22 has no game UI
            Assert.True(UI("timeSlider").activeInHierarchy);
            Assert.Equal("0", Points);
        }

        /// <summary>Esc opens the quit page on Cancel; the remote moves to Quit and presses OK: back to the lesson menu,
        /// with the "back to level" flag the lesson stores.</summary>
        public void Quit(string backToLevel = "true")
        {
            Host.Tap(KeyCode.Escape);
            Assert.True(quitImg.activeSelf);
            Assert.Equal(cancelBtn, EventSystem.current.currentSelectedGameObject);
            Host.Tap(KeyCode.LeftArrow);
            Host.Tap((KeyCode)10);
            Host.Step(3);
            Assert.Equal("LevelSG", SceneManager.GetActiveScene().name);
            Assert.Equal(backToLevel, PlayerPrefs.GetString("IsGameBackToLevel"));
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
}
