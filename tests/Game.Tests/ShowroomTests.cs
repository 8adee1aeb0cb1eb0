/*
 * Tests for the showroom, the AR view, the voice guide, target effects, the gallery, the mirror
 * and its unlocking, the two talking-model dialogues, the park menu and the works votes. Each test
 * builds its scene objects by hand through the helpers below and SceneTest.Make, then drives Host
 * frames, key taps and SendMessage calls and asserts the resulting state. Objects are often looked
 * up by name with GameObject.Find or Transform.Find, so the names given here are part of what the
 * tests rely on. PlayerPrefs and Host.Prefabs are set before the scripts' first frame, because
 * startup reads them. SceneTest resets Host around each test, so nothing carries over between
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Backend;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>YolkWorld showroom, the mirror, DanDan and the park app.</summary>
    public class ShowroomTests : SceneTest
    {
        /// <summary>
        /// Mono clip at 44100 samples per second, with its length in samples truncated; for
        /// example, 0.5 seconds gives 22050 samples.
        /// </summary>
        static AudioClip Clip(string name, float seconds = 1f) { return AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false); }

        static GameObject Sound(string name, float seconds = 1f)
        {
            var source = Make<AudioSource>(name);
            source.clip = Clip(name, seconds);
            return source.gameObject;
        }

        /// <summary>The ARManager object as the YolkWorld scenes hold it: effects, their sounds, loading pages.</summary>
        static ARManager MakeARManager()
        {
            var ar = Make<ARManager>("ARManager");
            ar.isUseInMain = true;
            // Starts hidden; F05 expects the back button to show it.
            ar.loadScreenPic = Make("LoadScreen", null, false);
            ar.soundShine = Sound("Shine");
            ar.soundWall = Sound("Wall");
            ar.soundSmoke = Sound("Smoke");
            ar.particleExample = new GameObject[6];
            // Created as assets rather than scene objects, so spawned copies are named
            // "EffectN(Clone)", which is how the tests detect them.
            for (int i = 0; i < 6; i++) ar.particleExample[i] = GameObject.CreateAsset("Effect" + i);
            // The same array object as particleExample, so both fields index the same six assets.
            ar.particleExample_gallery = ar.particleExample;
            ar.Subtitle = Make("Subtitle");
            ar.LoadingPage = Make("LoadingPage", null, false);
            ar.loadingModel = Make("LoadingEgg", null, false);
            // Both lists start empty rather than null.
            ar.ScanModeNameList = new List<string>();
            ar.ScanModelList_Inst = new List<GameObject>();
            return ar;
        }

        /// <summary>An image target with its model (first child), its sounds and its guides.</summary>
        static TargetHandler MakeTarget(string name)
        {
            var go = Make(name);
            go.tag = "ImgTarget";
            // The model must stay the first child, because F02 and F04 fetch it with GetChild(0).
            Make("Model", go).AddComponent<Animation>();
            var target = go.AddComponent<TargetHandler>();
            // Slot 0 holds no sound; slot 1 ("_show") is the one F01 and F04 expect to play.
            target.sounds = new[] { null, Sound(name + "_show", 2f), Sound(name + "_action", 2f) };
            target.soundGuideCN = Sound(name + "_CN", 30f);
            target.soundGuideEN = Sound(name + "_EN", 20f);
            return target;
        }

        /// <summary>Button_CN and Button_EN with their shared subtitle panel (child 0: the subtitle text).</summary>
        static GameObject MakeGuideButtons()
        {
            var subtitle = Make("Panel_Subtitle");
            // The subtitle text is the panel's only Text, so F03 reads it with
            // GetComponentInChildren<Text>.
            Make("Label", subtitle).AddComponent<Text>().gameObject.AddComponent<AddSubtitles>();
            foreach (var lang in new[] { "CN", "EN" })
            {
                var button = Make<Button_VoiceGuide>("Button_" + lang);
                // CNorEN is true only for the CN button.
                button.CNorEN = lang == "CN";
                button.Subtitle = subtitle;
                Make("Marker", button.gameObject, false);
            }
            // Returned so F03 can check whether the panel is shown.
            return subtitle;
        }

        static GameObject MakeLoadingPage()
        {
            // Starts active, and startup is expected to hide it (F01, F02, G01).
            var page = Make("LoadingPage");
            Make("Progress", page);
            Make("Tip", page);
            return page;
        }

        static Sprite Named(string name)
        {
            // Only the name matters: the tests compare sprite.name, for example "animals" or
            // "Rot_Cat".
            var sprite = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
            sprite.name = name;
            return sprite;
        }

        /// <summary>A showroom model's prefab in its bundle: ScanModelInfo naming its image target, the model as child 0.</summary>
        static void MakeModelPrefab(string name, string target)
        {
            var prefab = GameObject.CreateAsset(name);
            prefab.AddComponent<ScanModelInfo>().imageTargetName = target;
            Make("Mesh").transform.SetParent(prefab.transform, false);
            // Registered by name, so loading "Rot_Cat" from the bundle yields this prefab; F01
            // then finds its copy under GalleryFat.
            Host.Prefabs[name] = prefab;
        }

        [Fact]
        public void F01_Showroom()
        {
            var ar = MakeARManager();
            MakeTarget("Target_Cat");
            var leopard = MakeTarget("Target_Leapard");
            MakeModelPrefab("Rot_Cat", "Target_Cat");
            MakeModelPrefab("Rot_Leapard", "Target_Leapard");
            MakeGuideButtons();
            Make<EventSystem>("EventSystem");
            var ui = Make<UIMainManager>("UIManager");
            ui.arManager = ar;
            ui.splitARScene = true;
            ui.panel_Main = Make("Panel_Main", null, false);
            ui.panel_ShowRoom = Make("Panel_ShowRoom", null, false);
            ui.panel_AR = Make("Panel_AR", null, false);
            ui.GalleryFat = Make("GalleryFat", null, false);
            ui.shadowPlane = Make("Shadow", null, false);
            ui.scanBtn = Make("ScanBtn");
            ui.LoadingPage = MakeLoadingPage();
            ui.bgm = Make<AudioSource>("BGM");
            ui.bgm.clip = Clip("bgm", 60f);
            ui.btnAudio = Make<AudioSource>("Click");
            ui.galleryEffect = Make<ParticleSystem>("GalleryEffect");
            ui.showRoomDownArrow = Make("DownArrow");
            ui.BottomUIOutLine = Make<Image>("OutLine").gameObject;
            ui.BottomUIOutLineColor = new Color[4];
            // A local move to (0,150,0) that is not auto-played.
            var tween = Make<DOTweenAnimation>("BottomUIList");
            tween.animationType = DOTweenAnimationType.LocalMove;
            tween.endValueV3 = new Vector3(0, 150, 0);
            tween.autoPlay = false;
            ui.BottomUIList = tween.gameObject;
            ui.BottomUIItems = new GameObject[7];
            // Make("BottomList") runs on each pass, so each of the seven items gets its own
            // "BottomList" parent.
            for (int i = 0; i < 7; i++) ui.BottomUIItems[i] = Make<Image>("Item" + i, Make("BottomList")).gameObject;
            // The index order matters: 3 is Rot_Cat, 4 is Rot_Leapard and 7 is Rot_Deer.
            ui.animal_List = Array.ConvertAll(new[] { "Rot_Wolf", "Rot_Mantis", "Rot_Frog", "Rot_Cat", "Rot_Leapard", "Rot_Gorilla", "Rot_Shark", "Rot_Deer" }, Named);
            // Size and Y angle are aligned with animal_List by index: Rot_Cat gets 0.8 and 90, and
            // Rot_Leapard gets 1.5 and 45.
            ui.galleryDefaultSize_animal = new[] { 1, 1, 1, 0.8f, 1.5f, 1, 1, 1 };
            ui.galleryDefaultYaxis_animal = new[] { 0, 0, 0, 90f, 45f, 0, 0, 0 };
            ui.ARScene_title = Make<Image>("Title");
            ui.ARScene_titleSprites = new[] { Named("weapons"), Named("animals"), Named("dinosaurs"), Named("vehicles") };
            ui.Button_CN = GameObject.Find("Button_CN");
            ui.Button_EN = GameObject.Find("Button_EN");
            var menu = Make("MainMenuButtons");
            ui.MainBtns = new GameObject[4];
            for (int i = 0; i < 4; i++)
            {
                // A copy for each pass, so each listener calls SelectType with its own index
                // rather than the loop's final value.
                int type = i;
                var button = Make<Button>("Type" + i, menu);
                button.onClick.AddListener(() => ui.SelectType(type));
                Make("Highlight", button.gameObject, false);
                ui.MainBtns[i] = button.gameObject;
            }
            ui.SelectTypeBtn = ui.MainBtns[1];
            // One second of startup: the main panel shows, the loading page hides, the movie call
            // is logged and the background music plays.
            Host.Run(1f);
            Assert.True(ui.panel_Main.activeSelf);
            Assert.False(ui.LoadingPage.activeSelf);
            Assert.True(Logged("Handheld.PlayFullScreenMovie"));
            Assert.True(ui.bgm.isPlaying);

            // A opens the showroom for type 1 (animals), with Rot_Cat in item 3.
            Host.Tap(KeyCode.A);
            Assert.True(ui.panel_ShowRoom.activeSelf);
            Assert.Equal("animals", ui.ARScene_title.sprite.name);
            Assert.Equal("Rot_Cat", ui.BottomUIItems[3].GetComponent<Image>().sprite.name);
            Host.Run(0.5f);
            var cat = ui.GalleryFat.transform.Find("Rot_Cat").gameObject;
            Assert.True(cat.activeSelf);
            // 0.8 comes from galleryDefaultSize_animal[3], Rot_Cat's slot.
            Assert.Equal(0.8f, cat.transform.localScale.x, 3);
            Assert.True(GameObject.Find("Target_Cat_show").GetComponent<AudioSource>().isPlaying);

            // Down and then right moves the gallery on to Rot_Leapard; after 2.5 seconds the cat
            // is hidden and the strip has shifted so item 0 shows Rot_Deer.
            Host.Tap(KeyCode.DownArrow);
            Host.Tap(KeyCode.RightArrow);
            Host.Run(2.5f);
            var leopardModel = ui.GalleryFat.transform.Find("Rot_Leapard").gameObject;
            Assert.True(leopardModel.activeSelf);
            Assert.False(cat.activeSelf);
            Assert.Equal(609f, ui.BottomUIItems[0].transform.localPosition.x);
            Assert.Equal("Rot_Deer", ui.BottomUIItems[0].GetComponent<Image>().sprite.name);

            Host.Tap(KeyCode.UpArrow);
            // Left is held for four frames; the extra frame after release lets the key-up
            // register.
            Host.Press(KeyCode.LeftArrow); Host.Step(4); Host.Release(KeyCode.LeftArrow); Host.Step();
            // 65 is 20 degrees past Rot_Leapard's starting Y angle of 45.
            Assert.Equal(65f, leopardModel.transform.localEulerAngles.y, 1);
            // Space starts the current target's CN guide and spawns a copy of Effect2.
            Host.Tap(KeyCode.Space);
            Assert.True(leopard.soundGuideCN.GetComponent<AudioSource>().isPlaying);
            Assert.NotNull(GameObject.Find("Effect2(Clone)"));
        }

        [Fact]
        public void F02_ARView()
        {
            PlayerPrefs.SetInt("ARSceneIndex", 1);
            var ar = MakeARManager();
            var wolf = MakeTarget("Target_Wolf");
            MakeGuideButtons();
            var ui = Make<UIMainManager_AR>("UIManager");
            ui.arManager = ar;
            ui.panel_AR = Make("Panel_AR");
            ui.LoadingPage = MakeLoadingPage();
            ui.Button_CN = GameObject.Find("Button_CN");
            ui.Button_EN = GameObject.Find("Button_EN");
            Host.Run(0.3f);
            Assert.False(ui.LoadingPage.activeSelf);
            Assert.Equal(1, ar.selectType);

            // The current target name is set before activation, and the activated target's first
            // child becomes modelActivedInARScene.
            ar.currentTargetName = "Target_Wolf";
            wolf.SendMessage("PlayOnActive", true);
            var model = wolf.transform.GetChild(0).gameObject;
            Assert.Same(model, ar.modelActivedInARScene);
            // Holding Up for ten frames grows the scale from 1 to 1.2.
            Host.Press(KeyCode.UpArrow); Host.Step(10); Host.Release(KeyCode.UpArrow); Host.Step();
            Assert.Equal(1.2f, model.transform.localScale.x, 3);
            // Holding Left for six frames turns the model from 0 to 30 degrees.
            Host.Press(KeyCode.LeftArrow); Host.Step(6); Host.Release(KeyCode.LeftArrow); Host.Step();
            Assert.Equal(30f, model.transform.localEulerAngles.y, 1);

            Host.Tap(KeyCode.Space);
            Assert.True(wolf.soundGuideCN.GetComponent<AudioSource>().isPlaying);
            // Here the Effect2 copy is checked only after 1.1 seconds.
            Host.Run(1.1f);
            Assert.NotNull(GameObject.Find("Effect2(Clone)"));

            // Escape stores backFromYoldWorldARScene as 1 and shows the loading page; after 1.1
            // seconds scene 4 is active.
            Host.Tap(KeyCode.Escape);
            Assert.Equal(1, PlayerPrefs.GetInt("backFromYoldWorldARScene"));
            Assert.True(ui.LoadingPage.activeSelf);
            Host.Run(1.1f);
            Assert.Equal(4, SceneManager.GetActiveScene().buildIndex);
        }

        [Fact]
        public void F03_VoiceGuideAndSubtitles()
        {
            var ar = MakeARManager();
            var wolf = MakeTarget("Target_Wolf");
            var subtitle = MakeGuideButtons();
            // One frame so the scripts' startup runs before the clicks.
            Host.Step();
            var cn = wolf.soundGuideCN.GetComponent<AudioSource>();
            var en = wolf.soundGuideEN.GetComponent<AudioSource>();
            // With no current target, the CN button plays nothing.
            GameObject.Find("Button_CN").SendMessage("OnClick");
            Assert.False(cn.isPlaying);

            ar.currentTargetName = "Target_Wolf";
            // A CN click plays the guide with the subtitle hidden, and a second CN click stops it.
            GameObject.Find("Button_CN").SendMessage("OnClick");
            Assert.True(cn.isPlaying);
            Assert.False(subtitle.activeSelf);
            GameObject.Find("Button_CN").SendMessage("OnClick");
            Assert.False(cn.isPlaying);

            // EN plays the English guide and shows the subtitle with the wolf's text.
            GameObject.Find("Button_EN").SendMessage("OnClick");
            Assert.True(en.isPlaying);
            Assert.True(subtitle.activeSelf);
            Assert.Equal("The wolf lives in packs and hunts at night.", subtitle.GetComponentInChildren<Text>().text);
            // CN while EN is playing switches languages: EN stops, CN plays and the subtitle
            // hides.
            GameObject.Find("Button_CN").SendMessage("OnClick");
            Assert.False(en.isPlaying);
            Assert.True(cn.isPlaying);
            Assert.False(subtitle.activeSelf);

            // Every showroom target has its row; one with no text shows an empty subtitle.
            var shark = MakeTarget("Target_Shark");
            // A frame so the newly added target runs its startup.
            Host.Step();
            ar.currentTargetName = "Target_Shark";
            GameObject.Find("Button_EN").SendMessage("OnClick");
            Assert.True(shark.soundGuideEN.GetComponent<AudioSource>().isPlaying);
            Assert.True(subtitle.activeSelf);
            Assert.Equal("", subtitle.GetComponentInChildren<Text>().text);
        }

        [Fact]
        public void F04_EffectsOnATarget()
        {
            var ar = MakeARManager();
            var wolf = MakeTarget("Target_Wolf");
            var fire = Make("FirePos");
            fire.transform.position = new Vector3(1, 2, 3);
            wolf.firePos = fire;
            Host.Step();
            // Activation spawns Effect1 and plays the wall sound and the target's slot-1 sound.
            wolf.SendMessage("PlayOnActive", true);
            Assert.NotNull(GameObject.Find("Effect1(Clone)"));
            Assert.True(ar.soundWall.GetComponent<AudioSource>().isPlaying);
            Assert.True(wolf.sounds[1].GetComponent<AudioSource>().isPlaying);

            // Animation 4 spawns Effect3 after more than 0.5 and at most 1.1 seconds: it is absent
            // at 0.5 and present at 1.1.
            wolf.PlayModelAni(4);
            Host.Run(0.5f);
            Assert.Null(GameObject.Find("Effect3(Clone)"));
            Host.Run(0.6f);
            Assert.Equal(new Vector3(1, 2, 3), GameObject.Find("Effect3(Clone)").transform.position);

            wolf.SendMessage("OnDeactive");
            // One frame so the removals take effect before Find runs.
            Host.Step();
            Assert.Null(GameObject.Find("Effect1(Clone)"));
            Assert.Null(GameObject.Find("Effect3(Clone)"));
            Assert.False(ar.soundWall.GetComponent<AudioSource>().isPlaying);
            Assert.False(wolf.transform.GetChild(0).gameObject.activeSelf);
            Assert.Null(ar.modelActivedInARScene);
            // InitARScene is what stops the slot-1 sound; deactivation alone leaves it to this
            // call.
            ar.InitARScene();
            Assert.False(wolf.sounds[1].GetComponent<AudioSource>().isPlaying);
        }

        [Fact]
        public void F05_GalleryAndBack()
        {
            var ar = MakeARManager();
            // The GalleryHandler is placed on an object named "Main Camera".
            var gallery = Make<GalleryHandler>("Main Camera");
            gallery.models = new GalleryModel[12];
            for (int i = 0; i < 12; i++)
            {
                gallery.models[i] = Make<GalleryModel>("Model" + i);
                gallery.models[i].sound1 = Sound("Model" + i + "_sound");
                // Only model 0 starts active.
                gallery.models[i].gameObject.SetActive(i == 0);
            }
            var prev = Make<GalleryButton>("Prev");
            prev.buttonType = 1;
            var next = Make<GalleryButton>("Next");
            next.buttonType = 2;
            var back = Make<Button_Back>("Button_Back");
            Host.Step();
            // Startup leaves "optional" at 0; the back button sets it to 1.
            Assert.Equal(0, PlayerPrefs.GetInt("optional"));

            // Prev on model 0 wraps to 11, since (0 - 1 + 12) % 12 = 11, and model 11's sound
            // starts.
            prev.SendMessage("OnClick");
            Assert.Equal(11, gallery.currentID);
            Assert.True(gallery.models[11].gameObject.activeSelf);
            Assert.False(gallery.models[0].gameObject.activeSelf);
            Assert.True(gallery.models[11].sound1.GetComponent<AudioSource>().isPlaying);
            // Next on model 11 wraps back to 0, hiding model 11 and stopping its sound.
            next.SendMessage("OnClick");
            Assert.Equal(0, gallery.currentID);
            Assert.False(gallery.models[11].gameObject.activeSelf);
            Assert.False(gallery.models[11].sound1.GetComponent<AudioSource>().isPlaying);

            // Back shows the load screen and sets "optional" to 1; the next frame logs the load of
            // scene 0.
            back.SendMessage("OnClick");
            Assert.True(ar.loadScreenPic.activeSelf);
            Assert.Equal(1, PlayerPrefs.GetInt("optional"));
            Host.Step();
            Assert.True(Logged("Scene loaded: 0"));
        }

        /// <summary>The mirror scene: twelve kaleidoscope styles, the menu, the lock and pay panels.</summary>
        static WanHuaTongCtrl MakeMirror()
        {
            // G01 reads EventSystem.current to check the selected button.
            Make<EventSystem>("EventSystem");
            var mirror = Make<WanHuaTongCtrl>("WanHuaTong");
            mirror.kaleidoscopes = new GameObject[12];
            mirror.enjoyMats = new Material[12];
            for (int i = 0; i < 12; i++)
            {
                // Only kaleidoscope 0 starts active.
                mirror.kaleidoscopes[i] = Make("Kaleidoscope" + i, null, i == 0);
                mirror.kaleidoscopes[i].AddComponent<MeshRenderer>();
                mirror.kaleidoscopes[i].AddComponent<UVMove_Mirror>();
                // Named Enjoy0 to Enjoy11; G01 checks that Enjoy0 is applied to kaleidoscope 0.
                mirror.enjoyMats[i] = new Material(Shader.Find("Unlit/Texture")) { name = "Enjoy" + i };
            }
            // The tests identify the mirror, normal and rotate materials by these names.
            mirror.mat_mirror = new Material(Shader.Find("Unlit/Texture")) { name = "Mirror" };
            mirror.mat_Nor = new Material(Shader.Find("Unlit/Texture")) { name = "Nor" };
            mirror.mat_Rot = new Material(Shader.Find("Unlit/Texture")) { name = "Rot" };
            mirror.panel_Main = Make("Panel_Main");
            mirror.WebCamBtn = Make("WebCamBtn", mirror.panel_Main);
            mirror.EnjoyBtn = Make("EnjoyBtn", mirror.panel_Main);
            mirror.UnlockBtn = Make("UnlockBtn");
            mirror.webCamArrow_0 = Make("WebCamArrow0", null, false);
            mirror.webCamArrow_1 = Make("WebCamArrow1", null, false);
            mirror.enjoyArrow_0 = Make("EnjoyArrow0", null, false);
            mirror.enjoyArrow_1 = Make("EnjoyArrow1", null, false);
            mirror.LoadingPage = MakeLoadingPage();
            mirror.PlayState = Make<Image>("PlayState");
            mirror.state_play = Named("play");
            mirror.state_stop = Named("stop");
            mirror.LockState = Make<Image>("LockState");
            mirror.LockState.gameObject.SetActive(false);
            mirror.state_unLockTomorrow = Named("tomorrow");
            mirror.state_locked = Named("locked");
            mirror.lockEffectsImage = Make("LockEffects", null, false);
            mirror.next = Make<AudioSource>("Next");
            mirror.pre = Make<AudioSource>("Pre");
            mirror.btnAudio = Make<AudioSource>("Click");
            mirror.cameraCheckImage = Make("NoCamera", null, false);
            mirror.UnlockPage = Make("UnlockPage", null, false);
            // Each pay button has a "Price" Text child; G02 expects "6" on PayOne.
            mirror.Btn_Pay_0 = Make("PayOne", mirror.UnlockPage);
            Make<Text>("Price", mirror.Btn_Pay_0);
            mirror.Btn_Pay_1 = Make("PayAll", mirror.UnlockPage);
            Make<Text>("Price", mirror.Btn_Pay_1);
            return mirror;
        }

        [Fact]
        public void G01_KaleidoscopeMirror()
        {
            PlayerPrefs.SetString("IsLetvCameraFound", "false");
            var mirror = MakeMirror();
            var first = mirror.kaleidoscopes[0].GetComponent<Renderer>();
            // After 1.1 seconds the loading page is hidden and WebCamBtn is selected.
            Host.Run(1.1f);
            Assert.False(mirror.LoadingPage.activeSelf);
            Assert.Same(mirror.WebCamBtn, EventSystem.current.currentSelectedGameObject);

            // With no camera, the notice shows and the main panel stays open.
            mirror.WebCamBtnFunc();
            Host.Run(0.3f);
            Assert.True(mirror.cameraCheckImage.activeSelf);
            Assert.True(mirror.panel_Main.activeSelf);

            PlayerPrefs.SetString("IsLetvCameraFound", "true");
            // With the camera flag set, the panel hides, the first arrow shows and the Mirror
            // material is applied.
            mirror.WebCamBtnFunc();
            Host.Run(0.2f);
            Assert.False(mirror.panel_Main.activeSelf);
            Assert.True(mirror.webCamArrow_0.activeSelf);
            Assert.StartsWith("Mirror", first.sharedMaterial.name);

            // Space shows the play sprite; a second later the Nor material is in use with its x
            // offset between 0.05 and 0.2.
            Host.Tap(KeyCode.Space);
            Assert.Same(mirror.state_play, mirror.PlayState.sprite);
            Host.Run(1f);
            Assert.StartsWith("Nor", first.sharedMaterial.name);
            Assert.InRange(first.sharedMaterial.mainTextureOffset.x, 0.05f, 0.2f);

            // Right switches to kaleidoscope 1, resets kaleidoscope 0's offset to zero and shows
            // the stop sprite.
            Host.Tap(KeyCode.RightArrow);
            Assert.False(mirror.kaleidoscopes[0].activeSelf);
            Assert.True(mirror.kaleidoscopes[1].activeSelf);
            Assert.Equal(Vector2.zero, first.sharedMaterial.mainTextureOffset);
            Assert.Same(mirror.state_stop, mirror.PlayState.sprite);

            // Escape returns to the main panel, and Enjoy applies Enjoy0 and swaps the webcam
            // arrows for the enjoy arrows.
            Host.Tap(KeyCode.Escape);
            Assert.True(mirror.panel_Main.activeSelf);
            mirror.EnjoyBtnFunc();
            Assert.Equal("Enjoy0", first.sharedMaterial.name);
            Assert.True(mirror.enjoyArrow_0.activeSelf);
            Assert.False(mirror.webCamArrow_0.activeSelf);
            var uv = mirror.kaleidoscopes[1].GetComponent<UVMove_Mirror>();
            // Kaleidoscope 1's UV mover gets horizontal or rotating movement.
            Assert.True(uv.Horizontal || uv.rotateUv);

            // Two Escapes set backFromMirror, log the finished level and, after 1.1 seconds, load
            // scene 0.
            Host.Tap(KeyCode.Escape);
            Host.Tap(KeyCode.Escape);
            Assert.Equal(1, PlayerPrefs.GetInt("backFromMirror"));
            Assert.True(Logged("GA.FinishLevel(hahamirror)"));
            Host.Run(1.1f);
            Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
            Assert.True(Logged("Scene loaded: 0"));
        }

        [Fact]
        public void G02_UnlockMirrorStyles()
        {
            // The stored awake time is one day and one minute ago, kept as a DateTime.ToBinary
            // string.
            PlayerPrefs.SetString("mirrorAwakeTime", DateTime.Now.AddDays(-1).AddMinutes(-1).ToBinary() + "");
            PlayerPrefs.SetString("price_zenrotix_0", "6");
            // Set to Android before the build; paying is then expected to log the AndroidPlugin
            // calls.
            Application.platform = RuntimePlatform.Android;
            var mirror = MakeMirror();
            Host.Run(1.1f);
            Assert.Equal("6", mirror.Btn_Pay_0.GetComponentInChildren<Text>(true).text);
            mirror.EnjoyBtnFunc();

            // Style 1 is open: unLockIndex becomes 1 and no lock shows.
            Host.Tap(KeyCode.RightArrow);
            Assert.Equal(1, PlayerPrefs.GetInt("unLockIndex"));
            Assert.False(mirror.LockState.gameObject.activeSelf);
            // Style 2 shows the unlock-tomorrow sprite and style 3 the locked sprite; stepping
            // back left leaves unLockIndex at 1.
            Host.Tap(KeyCode.RightArrow);
            Assert.True(mirror.LockState.gameObject.activeSelf);
            Assert.Same(mirror.state_unLockTomorrow, mirror.LockState.sprite);
            Host.Tap(KeyCode.RightArrow);
            Assert.Same(mirror.state_locked, mirror.LockState.sprite);
            Host.Tap(KeyCode.LeftArrow);
            Assert.Equal(1, PlayerPrefs.GetInt("unLockIndex"));

            mirror.UnlockBtnFunc();
            Assert.True(mirror.UnlockPage.activeSelf);
            // Paying for one style logs the product for style 2 at price 6, then the pay call.
            mirror.PayToUnlockOneMirror();
            Assert.True(Logged("AndroidPlugin.SetProduct(zenrotix_006, 解锁单个魔镜样式_2, 6)"));
            Assert.True(Logged("AndroidPlugin.Pay()"));
            // After B, N and one second, the page is still open, the lock is still shown and
            // LockState_2 stays 0.
            Host.Tap(KeyCode.B);
            Host.Tap(KeyCode.N);
            Host.Run(1f);
            Assert.True(mirror.UnlockPage.activeSelf);
            Assert.True(mirror.LockState.gameObject.activeSelf);
            Assert.Equal(1, PlayerPrefs.GetInt("unLockIndex"));
            Assert.Equal(0, PlayerPrefs.GetInt("LockState_2"));
        }

        [Fact]
        public void H01_TalkWithDanDan()
        {
            var dandan = Make("DanDan");
            var animator = dandan.AddComponent<Animator>();
            var voice = dandan.AddComponent<AudioSource>();
            var talk = Make<DDController>("DDController");
            talk.model = dandan;
            talk.q_text = Make<Text>("Question");
            talk.outputTex = Make<Text>("Heard");
            talk.iptfield = Make<InputField>("Input");
            talk.aniSounds = new[] { Clip("s1"), Clip("s2") };
            // One frame so DDController's startup runs.
            Host.Step();

            // Entering state "s1" sets the first question and plays the clip named "s1".
            animator.HostSetState("s1");
            Host.Step();
            Assert.Equal("你好，我是蛋蛋！你愿意和我做朋友吗？", talk.q_text.text);
            Assert.True(voice.isPlaying);
            Assert.Equal("s1", voice.clip.name);

            // The "ting" state shows the input field and logs the start of the speech listener
            // with Result as its callback.
            animator.HostSetState("ting");
            Host.Step();
            Assert.True(talk.iptfield.gameObject.activeSelf);
            Assert.True(Logged("startSpeechListener(DDController, Result)"));

            // Typed text goes through Send: this reply gives the refusal text and sets "cangzhe"
            // but not "s2".
            talk.iptfield.text = "我不想";
            talk.Send();
            Assert.Equal("真的不想和我做朋友吗？(被拒绝)", talk.q_text.text);
            Assert.True(animator.GetBool("cangzhe"));
            Assert.False(animator.GetBool("s2"));

            // Result takes recognised speech directly; this reply sets "s2" and echoes the text
            // into outputTex.
            talk.Result("我愿意");
            Assert.True(animator.GetBool("s2"));
            Assert.Equal("我愿意", talk.outputTex.text);
        }

        [Fact]
        public void H02_LinearDialogue()
        {
            var dandan = Make("DanDan");
            var animator = dandan.AddComponent<Animator>();
            var voice = dandan.AddComponent<AudioSource>();
            var talk = Make<rgznHandle>("rgzn");
            talk.model = dandan;
            talk.q_text = Make<Text>("Question");
            talk.outputTex = Make<Text>("Heard");
            talk.iptfield = Make<InputField>("Input");
            talk.questionSounds = new[] { Clip("q1"), Clip("q2"), Clip("q3") };
            // Startup shows the first question and loads clip q1.
            Host.Step();
            Assert.Equal("小朋友，你画好了吗？", talk.q_text.text);
            Assert.Equal("q1", voice.clip.name);

            // An answer given before the listening phase leaves the question unchanged.
            talk.Result("我画好了");
            Assert.Equal("小朋友，你画好了吗？", talk.q_text.text);

            // After 1.2 seconds both "ting" and "6s" are set.
            Host.Run(1.2f);
            Assert.True(animator.GetBool("ting"));
            Assert.True(animator.GetBool("6s"));
            // A negative answer shows the refusal text; the positive answer then moves on to the
            // second question with clip q2, and "tiaoxiaqu" is set 1.1 seconds later.
            talk.Result("还没有");
            Assert.Equal("那你快点画吧！(被拒绝)", talk.q_text.text);
            talk.Result("我画好了");
            Assert.Equal("哇，真漂亮！给我看看好吗？", talk.q_text.text);
            Assert.Equal("q2", voice.clip.name);
            Host.Run(1.1f);
            Assert.True(animator.GetBool("tiaoxiaqu"));
        }

        [Fact]
        public void I01_ParkAppMenu()
        {
            var menu = Make("MainMenu");
            // The background music source sits on the same object as MainMenuControl.
            var bgm = menu.AddComponent<AudioSource>();
            var control = menu.AddComponent<MainMenuControl>();
            var ui = Make<MainMenuUICtrl>("UI");
            ui.logoAudio = Make<AudioSource>("Logo");
            ui.logoAudio.clip = Clip("logo", 3f);
            ui.mainBGM = bgm;
            bgm.clip = Clip("bgm", 60f);
            var button = Make<SceneSend>("OceanButton");
            LoadingContoler loading = null;
            // Runs when the scene named "Game" loads; it builds the loading controller and stores
            // it in the captured variable so later asserts can read it.
            Host.SceneBuilders["Game"] = () =>
            {
                loading = Make<LoadingContoler>("Loading");
                loading.slider = Make<Slider>("Progress");
                loading.LoadEGG = new[] { GameObject.CreateAsset("Egg_Forest"), GameObject.CreateAsset("Egg_Ocean") };
            };
            // The logo sound plays first; the 60-second background music starts within 4 seconds,
            // after the 3-second logo clip.
            Host.Step();
            Assert.True(ui.logoAudio.isPlaying);
            Assert.False(bgm.isPlaying);
            Host.Run(4f);
            Assert.True(bgm.isPlaying);

            // The picture button opens a download page, which is recorded in Host.OpenedUrls.
            control.PictureBtn();
            Assert.Contains("http://www.parkapp.example/Download/park_inpage.html", Host.OpenedUrls);

            // ChangeSc(3) first goes to build index 1, the loading scene.
            button.ChangeSc(3);
            Host.Step();
            Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
            // After a second the Ocean egg has been spawned and the slider sits mid-way; 3 seconds
            // later scene 3 is active.
            Host.Run(1f);
            Assert.NotNull(GameObject.Find("Egg_Ocean(Clone)"));
            Assert.InRange(loading.slider.value, 0.1f, 0.9f);
            Host.Run(3f);
            Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
        }

        [Fact]
        public void I02_WorksVotes()
        {
            // A local backend; the finally block stops it even if an assert fails.
            var server = new BackendServer();
            server.Start();
            try
            {
                // Points HTTP traffic at the local server's proxy URL.
                Environment.SetEnvironmentVariable("http_proxy", server.ProxyUrl);
                // User 42 owns Ape (5 votes, with an extra argument of 1) and Bee (2 votes);
                // Coralfish (9 votes) belongs to user 7.
                int ape = server.AddWork(42, "Ape", 5, 1);
                server.AddWork(42, "Bee", 2);
                server.AddWork(7, "Coralfish", 9);
                PlayerPrefs.SetInt("UserID", 42);
                var level = Make<LevelTempController>("Level");
                level.MainPage = Make("MainPage");
                level.PhotoAlbum = Make("PhotoAlbum");
                level.voteLabelApe = Make<Text>("ApeVotes");
                level.voteLabelCoralfish = Make<Text>("CoralfishVotes");
                level.voteLabelBee = Make<Text>("BeeVotes");
                level.prizeApe = Make("ApePrize"); level.prizeCoralfish = Make("CoralfishPrize"); level.prizeBee = Make("BeePrize");
                level.countPrizeApe = Make("ApeCount"); level.countPrizeCoralfish = Make("CoralfishCount"); level.countPrizeBee = Make("BeeCount");
                level.zanButtonApe = Make("ApeLike"); level.zanButtonCoralfish = Make("CoralfishLike"); level.zanButtonBee = Make("BeeLike");
                Host.Step();
                Assert.True(level.MainPage.activeSelf);
                // The reply does not arrive on a frame schedule, so the loop sleeps 20 ms and
                // steps, up to 250 times (about 5 seconds), until "rows is" is logged.
                for (int i = 0; i < 250 && !Logged("rows is"); i++) { Thread.Sleep(20); Host.Step(); }

                // Ape shows its like button, 5 votes, prize and count, and its stored ApeID equals
                // the id AddWork returned.
                Assert.True(level.zanButtonApe.activeSelf);
                Assert.Equal("5", level.voteLabelApe.text);
                Assert.True(level.countPrizeApe.activeSelf);
                Assert.True(level.prizeApe.activeSelf);
                Assert.Equal(ape, PlayerPrefs.GetInt("ApeID"));
                // Bee shows 2 votes but no prize or count.
                Assert.Equal("2", level.voteLabelBee.text);
                Assert.False(level.countPrizeBee.activeSelf);
                Assert.False(level.prizeBee.activeSelf);
                // Coralfish, added under user 7, keeps its like button hidden.
                Assert.False(level.zanButtonCoralfish.activeSelf);
                // The works request asks for page 1 with 3 rows for user 42.
                Assert.Contains(server.Requests, r => r.Path == "/Customer/Opus/All" && r.Body == "{\"page\":1,\"rows\":3,\"uid\":42}");
            }
            finally { server.Stop(); }
        }
    }
}
