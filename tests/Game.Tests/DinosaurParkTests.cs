/*
 * Exercises the dinosaur-colouring scene, the YolkPark scene with its animal loader, fish
 * scanning, screenshots, the photo album and the help screens. Helpers build each scene's objects
 * and fill the controllers' inspector fields: Park builds the YolkPark controller, Loader the
 * bundle loader and Animal one park animal. Input is fed through the test host: webcam frames from
 * Paper or a solid colour, axes, key taps and touches. Host.Run advances simulated seconds, so the
 * waits in each test are sized to the timed steps of the code under test. Checks read textures,
 * active states, audio clips, PlayerPrefs, files under persistentDataPath and logged platform
 * calls.
 */
using System.IO;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class DinosaurParkTests : SceneTest
    {
        /// <summary>
        /// Index order matters. Loader's preload indices 7 and 8 are moonfish and lobster, and the
        /// x position -10.5 + 1.5 * i puts whale at -10.5, moonfish at 0 and coralfish at 10.5.
        /// "Shark" keeps its capital in PlayerPrefs keys but is lowercased in object names and
        /// bundle file names.
        /// </summary>
        static readonly string[] Animals = { "whale", "tuna", "tridacna", "squid", "Shark", "seaturtle", "puffer", "moonfish", "lobster", "jellyfish", "seahorse", "flatfish", "dolphin", "crab", "coralfish" };

        /// <summary>
        /// Mono at 44100 Hz, so seconds sets the clip length: for example 60 s gives 2,646,000
        /// samples. Clip lengths matter because the tests run time past them.
        /// </summary>
        static AudioClip Clip(string name, float seconds = 1f) { return AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false); }
        static AudioSource Sound(string name, float seconds = 1f) { var s = Make<AudioSource>(name); s.clip = Clip(name, seconds); return s; }
        static GameObject Mesh(string name, GameObject parent = null, bool active = true) { var go = Make(name, parent, active); go.AddComponent<MeshRenderer>(); return go; }
        static Texture Tex(GameObject go) { return go.GetComponent<Renderer>().material.mainTexture; }

        // A 1280x960 camera frame of white paper, with ink over its middle.
        static void Paper(Color32? ink)
        {
            // The frame is 1280 * 960 = 1,228,800 pixels. The ink rectangle covers x 400 to 879
            // and y 250 to 709, 480 by 460 pixels centred on (640, 480), about 18% of the frame.
            // With ink null the whole frame is light grey paper.
            var px = new Color32[1280 * 960];
            for (int y = 0; y < 960; y++)
                for (int x = 0; x < 1280; x++)
                    px[y * 1280 + x] = ink.HasValue && x >= 400 && x < 880 && y >= 250 && y < 710 ? ink.Value : new Color32(235, 235, 235, 255);
            Host.SetWebCamFrame(px, 1280, 960);
        }


        // The YolkPark scene's objects as the scene holds them, with the controller's inspector fields set.
        static ScenesCameraMoveControler Park(bool helpTip = true)
        {
            // The scene is loaded and stepped once before any object is made, so the objects below
            // are made after the scene change.
            SceneManager.LoadScene("YolkPark");
            Host.Step();
            Make<EventSystem>("EventSystem");
            Make<AudioSource>("SceneController");
            var park = Make<ScenesCameraMoveControler>("ScenesCameraMoveControler");
            park.gameObject.AddComponent<AudioSource>();
            park.MainCamera = Make<Camera>("Main Camera");
            // The camera sits at z = -1 with no rotation, which OnScreen assumes when projecting
            // the egg in E02.
            park.MainCamera.transform.position = new Vector3(0, 0, -1);
            park.ArCamera = Make("ARCamera");
            Make<Camera>("Camera", park.ArCamera);
            park.MainScene = Make("MainScene");
            park.CanvasGameObject = Make("Canvas");
            park.CanvasGameObject.AddComponent<AudioSource>();
            park.SceneMenu = Make("SceneMenu", park.CanvasGameObject);
            park.ScanMenu = Make("ScanMenu", park.CanvasGameObject, false);
            park.WorldPanel = Make("WorldPanel", park.SceneMenu);
            park.WorldPanel.AddComponent<AudioSource>();
            park.Text1 = Make<Text>("Button1", park.WorldPanel);
            park.Text2 = Make<Text>("Button2", park.WorldPanel);
            park.Subtitle = Make("Subtitle", park.SceneMenu);
            // The slide is left to the controller to play. E02 expects Subtitle's local y to reach
            // this end value of 100.
            var slide = park.Subtitle.AddComponent<DOTweenAnimation>();
            slide.animationType = DG.Tweening.Core.DOTweenAnimationType.LocalMove;
            slide.endValueV3 = new Vector3(0, 100, 0);
            slide.autoPlay = false;
            park.subtitleText = Make<Text>("SubtitleText", park.Subtitle);
            park.scanBtn = Make<Button>("ScanBTN", park.SceneMenu).gameObject;
            park.fishBtn = Make<Button>("FishBTN", park.SceneMenu).gameObject;
            park.TipForShare = Make("TipForShare", park.SceneMenu, false);
            if (helpTip) park.helpTip = Make("Panel_HelpTip", park.SceneMenu, false); // else AnimalsInitController loads it
            park.LoadingPage = Make("LoadingPage", park.CanvasGameObject, false);
            Make("Bar", park.LoadingPage);
            Make("Tip", park.LoadingPage);
            park.leftFlag = Make("LeftFlag", park.SceneMenu);
            park.rightFlag = Make("RightFlag", park.SceneMenu);
            park.LeftEndImage = Make<Image>("LeftEnd", park.SceneMenu).gameObject;
            park.RightEndImage = Make<Image>("RightEnd", park.SceneMenu).gameObject;
            park.cameraCheckImage = Make("CameraCheck", park.SceneMenu, false);
            park.ScanBG = Make("ScanBG", park.ScanMenu);
            park.Scan_EnterBTN = Make<Button>("Scan_EnterBTN", park.ScanMenu).gameObject;
            park.Scan_ReScanBTN = Make<Button>("Scan_ReScanBTN", park.ScanMenu).gameObject;
            park.BGPanel_Fish = Make("BGPanel_Fish", park.ScanMenu, false);
            park.BGPanel_Fish.AddComponent<AudioSource>().clip = Clip("fishTip");
            // Three fish templates, of which only the first starts active. E03 uses the down arrow
            // to move to the second.
            for (int i = 0; i < 3; i++)
            {
                var template = Make("Template" + i, park.BGPanel_Fish, i == 0);
                Make("Outline", template);
                Make("Fish", template);
            }
            park.fishCameraFat = Make("FishCameraFat", park.ScanMenu, false);
            park.selectEffect = Make<ParticleSystem>("SelectEffect").gameObject;
            park.selectEffect.AddComponent<AudioSource>().clip = Clip("ding");
            park.selectEffect.SetActive(false);
            // A 60-second clip keeps the background music playing through the longer runs.
            park.bgm = Sound("BGM", 60);
            park.btnAudio = Sound("Click");
            park.animalsSelectOrder = Animals;
            return park;
        }

        static MonsterAnimationAudio Animal(ScenesCameraMoveControler park, string name, float x)
        {
            // Named from the lowercased animal plus "_ROBOT" under MainScene and tagged "Animals".
            // For example, "Shark" becomes shark_ROBOT.
            var a = Make<MonsterAnimationAudio>(name.ToLower() + "_ROBOT", park.MainScene);
            a.gameObject.tag = "Animals";
            a.gameObject.AddComponent<Animator>();
            a.transform.localPosition = new Vector3(x, 0, 0);
            a.Decription = Clip(name + " story", 5);
            a.AmAudio = new[] { Clip(name + " roar"), Clip(name + " splash") };
            a.Text = new[] { name + " swims", name + " eats" };
            a.EnAudio = new[] { Clip("swim"), Clip("eat") };
            // subtitle has one entry more than Text and EnAudio. In E02 the left arrow shows
            // subtitle[1] with its space turned into a line break ("It\nswims") while EnAudio[0]
            // plays.
            a.subtitle = new[] { "A " + name, "It swims", "It eats" };
            return a;
        }

        // Where a point shows on the screen through a perspective camera looking along +z.
        static Vector2 OnScreen(Camera cam, Vector3 p)
        {
            var d = p - cam.transform.position;
            // fieldOfView * PI / 360 is half the vertical field of view in radians, so t is the
            // tangent of that half angle. The x term is divided by the aspect ratio w / h as well.
            // A point straight ahead (d.x = d.y = 0) lands at (w/2, h/2); one with d.y / d.z = t
            // lands on the top edge.
            float t = (float)System.Math.Tan(cam.fieldOfView * System.Math.PI / 360), w = Screen.width, h = Screen.height;
            return new Vector2((d.x / d.z / (t * w / h) + 1) * 0.5f * w, (d.y / d.z / t + 1) * 0.5f * h);
        }

        [Fact]
        public void D01_DinosaurColouring()
        {
            // Loads the Dinosaur scene and steps once before building its objects, as Park does.
            SceneManager.LoadScene("Dinosaur");
            Host.Step();
            PlayerPrefs.SetString("IsLetvCameraFound", "true");
            var plane = Mesh("WebcamPlane");
            var dm = plane.AddComponent<DinosaurManager>();
            // Five two-second voice clips. The first is expected to be playing once loading ends.
            dm.audios = Enumerable.Range(0, 5).Select(i => Sound("voice" + i, 2)).ToArray();
            dm.effect_0 = Sound("effect0", 1.5f);
            dm.effect_1 = Sound("effect1", 1.5f);
            dm.dinosaurAnim = Make<Animator>("Dinosaur");
            var model = dm.dinosaurModel = dm.dinosaurAnim.gameObject;
            dm.dinosaurBody = Mesh("Body", model);
            dm.dinosaurClothes = Mesh("Clothes", model, false);
            dm.dinosaurDress = Mesh("Dress", model, false);
            dm.dinosaurBody_capture = Mesh("BodyShot", model);
            dm.dinosaurClothes_capture = Mesh("ClothesShot", model);
            dm.dinosaurDress_capture = Mesh("DressShot", model);
            dm.dinosaurClothes_capture_1 = Mesh("ClothesShot1", model);
            dm.dinosaurDress_capture_1 = Mesh("DressShot1", model);
            dm.qiang_body = Mesh("WallBody");
            dm.qiang_clothes = Mesh("WallClothes");
            dm.qiang_dress = Mesh("WallDress");
            dm.dinosaurWall = Mesh("Wall");
            dm.targetStartPos = Make("StartPos");
            dm.targetMovePos = Make("MovePos");
            dm.hideObjects = new[] { Make("Stage") };
            dm.target_clothes = new Texture2D(8, 8);
            dm.target_dress = new Texture2D(8, 8);
            dm.greenPaper = new Texture2D(8, 8);
            dm.bluePaper = new Texture2D(8, 8);
            dm.redPaper = new Texture2D(8, 8);
            dm.bodyTex = new Texture2D(8, 8);
            dm.bodyTex_white = new Texture2D(8, 8);
            dm.dandanPaper = Mesh("DandanPaper");
            dm.pixelSetPlane = Mesh("PixelSetPlane");
            // A 640x480 texture is put on the pixel-set plane.
            dm.pixelSetPlane.GetComponent<Renderer>().material.mainTexture = new Texture2D(640, 480);
            dm.checkPlane = Make("CheckPlane", active: false);
            dm.adjustText1 = Make<Text>("AdjustText1").gameObject;
            dm.adjustText2 = Make<Text>("AdjustText2").gameObject;
            dm.adjustText1.SetActive(false);
            dm.adjustText2.SetActive(false);
            dm.screenShotCam = Make<Camera>("ScreenShotCam").gameObject;
            dm.camerLostImg = Make("CameraLost", active: false);
            dm.cameraCheckImage = Make("CameraCheck", active: false);
            dm.shotPlane = Make("ShotPlane", active: false);
            dm.targetPlane = Mesh("TargetPlane", active: false);
            dm.focusUI = Make<Animator>("FocusUI").gameObject;
            dm.countdownText = Make<Text>("Countdown").gameObject;
            dm.captrueAudioSource = Make<AudioSource>("CaptureAudio");
            dm.countDownClip = new[] { Clip("1"), Clip("2"), Clip("3") };
            dm.focusClip = Clip("focus");
            dm.screenShotClip = Clip("shutter");
            dm.Loading = Make("Loading");
            Make("Bar", dm.Loading);
            Make("Tip", dm.Loading);
            dm.guideImg = Make("Guide", active: false);
            dm.scanHelpDandan = Make("ScanHelp", active: false);
            dm.dinosaurCam = Make("DinosaurCam");
            dm.t1 = Make<Text>("t1");

            // By 1.1 s the loading screen is gone and the first voice is playing.
            Host.Run(1.1f);
            Assert.False(dm.Loading.activeSelf);
            Assert.True(dm.audios[0].isPlaying);

            // Stage n pairs inks[n] with papers[n] and parts[n]: green ink with the green paper
            // and the body capture, blue with the clothes, and red with the dress.
            var inks = new[] { new Color32(40, 180, 40, 255), new Color32(40, 40, 180, 255), new Color32(200, 40, 30, 255) };
            var papers = new[] { dm.greenPaper, dm.bluePaper, dm.redPaper };
            var parts = new[] { dm.dinosaurBody_capture, dm.dinosaurClothes_capture, dm.dinosaurDress_capture };
            for (int stage = 0; stage < 3; stage++)
            {
                // Each stage takes 28 simulated seconds: Space shows the stage's paper on
                // dandanPaper, then 9.5 s on blank paper, then 3.5 s on inked paper, then 15 s for
                // the capture to finish. After the blank-paper wait in the first stage, the "not
                // enough green drawn" hint is showing.
                Paper(null);
                Host.Tap(KeyCode.Space);
                Assert.Same(papers[stage], Tex(dm.dandanPaper));
                Host.Run(9.5f);
                if (stage == 0) Assert.Equal("绿色画的不够多哦", dm.adjustText2.GetComponent<Text>().text);
                Paper(inks[stage]);
                Host.Run(3.5f);
                // Comparing both sizes as one Vector2 checks that the captured part texture is 640
                // by 360.
                Assert.Equal(new Vector2(640, 360), new Vector2(Tex(parts[stage]).width, Tex(parts[stage]).height));
                if (stage == 0) Host.Tap(KeyCode.Space);   // a press while the capture animation plays changes nothing
                Host.Run(15f);
            }
            // After the third stage the dress target is on targetPlane, the body uses bodyTex,
            // clothes and dress are shown, all four animator flags are on and dinosaurFree_0 is 1.
            Assert.Same(dm.target_dress, Tex(dm.targetPlane));
            Assert.Same(dm.bodyTex, Tex(dm.dinosaurBody));
            Assert.True(dm.dinosaurClothes.activeSelf && dm.dinosaurDress.activeSelf);
            Assert.True(dm.dinosaurAnim.GetBool("pifu") && dm.dinosaurAnim.GetBool("yifu") && dm.dinosaurAnim.GetBool("qunzi") && dm.dinosaurAnim.GetBool("walk"));
            Assert.Equal(1, PlayerPrefs.GetInt("dinosaurFree_0"));

            // Escape sets backFromDinosaur to 1 and IsGameOuted to 3; 1.1 s later build index 0 is
            // active.
            Host.Tap(KeyCode.Escape);
            Assert.Equal(1, PlayerPrefs.GetInt("backFromDinosaur"));
            Assert.Equal(3, PlayerPrefs.GetInt("IsGameOuted"));
            Host.Run(1.1f);
            Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        }

        /// <summary>The park's animal loader with the bundle URLs the menu stores from the cloud.</summary>
        static AnimalsInitController Loader(ScenesCameraMoveControler park)
        {
            var init = Make<AnimalsInitController>("Animals");
            init.animalNames = Animals;
            // The same spacing Animal uses in E02: -10.5 + 1.5 * i over 15 animals, from -10.5 to
            // 10.5.
            init.AnimalsPos = Animals.Select((a, i) => new Vector3(-10.5f + 1.5f * i, 0, 0)).ToArray();
            init.AnimalsScale = Animals.Select(a => Vector3.one).ToArray();
            // Moonfish and lobster load ahead of the rest; E01 sees moonfish present while whale
            // is still missing.
            init.preLoadAnimIndex = new[] { 7, 8 };
            init.LoadingPage = Make("LoadingPage");
            init.SceneMenu = park.SceneMenu;
            init.bgm = park.bgm;
            init.FBX = Make<ParticleSystem>("FBX").gameObject;
            // A four-second whoosh clip goes on the FBX effect.
            init.FBX.AddComponent<AudioSource>().clip = Clip("whoosh", 4);
            // The bundle URLs the menu stores from the cloud.
            const string cdn = "http://cdn.example/yolkpark/";
            // The scene-background bundle. E01 expects it to create forestScene(Clone).
            PlayerPrefs.SetString("YolkParkOcean_ABUrl_SceneBG", cdn + "yolkparkforestsceneprefab.unity3d");
            // The key keeps the name as written and the file name is lowercased, so "Shark" maps
            // to key YolkParkOcean_ABUrl_Shark and file shark.unity3d.
            foreach (var a in Animals) PlayerPrefs.SetString("YolkParkOcean_ABUrl_" + a, cdn + a.ToLower() + ".unity3d");
            PlayerPrefs.SetString("YolkParkHelpTipURL", cdn + "yolkpark_helptip.unity3d");
            PlayerPrefs.SetString("YolkParkStartMovieUrl", "http://cdn.example/yolkpark/start.mp4");
            return init;
        }

        [Fact]
        public void E01_YolkParkStart()
        {
            var park = Park(helpTip: false);
            var init = Loader(park);
            // At 0.5 s the background and the preloaded moonfish (index 7) are present, while
            // whale (index 0) is not yet.
            Host.Run(0.5f);
            Assert.NotNull(GameObject.Find("forestScene(Clone)"));
            Assert.NotNull(GameObject.Find("Animals/moonfish_ROBOT"));
            Assert.Null(GameObject.Find("Animals/whale_ROBOT"));
            // By 3.5 s in total, loading has ended, the start movie has been played and the
            // background music is playing.
            Host.Run(3f);
            Assert.False(init.LoadingPage.activeSelf);
            Assert.True(Logged("Handheld.PlayFullScreenMovie(http://cdn.example/yolkpark/start.mp4)"));
            Assert.True(park.bgm.isPlaying);
            // Park(helpTip: false) left helpTip empty, so it comes from the help-tip bundle,
            // parented under SceneMenu and hidden.
            Assert.Equal("Panel_HelpTip", park.helpTip.name);
            Assert.Same(park.SceneMenu.transform, park.helpTip.transform.parent);
            Assert.False(park.helpTip.activeSelf);
            // All 15 animals end up as children of the loader, each at its AnimalsPos entry.
            Assert.Equal(15, init.transform.childCount);
            for (int i = 0; i < 15; i++)
                Assert.Equal(init.AnimalsPos[i], init.transform.Find(Animals[i].ToLower() + "_ROBOT").localPosition);
        }

        /// <summary>An animal whose bundle can't be loaded, first shown or later, is left out; the park still starts.</summary>
        [Fact]
        public void E01_YolkParkStart_MissingBundles()
        {
            var park = Park(helpTip: false);
            var init = Loader(park);
            // Moonfish is a preloaded animal and whale a later one. Both point at bundles that
            // cannot be loaded.
            foreach (var a in new[] { "moonfish", "whale" })
                PlayerPrefs.SetString("YolkParkOcean_ABUrl_" + a, "http://cdn.example/yolkpark/" + a + "-missing.unity3d");
            Host.Run(3.5f);
            Assert.False(init.LoadingPage.activeSelf);
            Assert.True(park.bgm.isPlaying);
            // Both failures are dropped, leaving 15 - 2 = 13 animals. Lobster, the other preloaded
            // one, and coralfish, the last one, still load.
            Assert.Equal(13, init.transform.childCount);
            Assert.NotNull(GameObject.Find("Animals/lobster_ROBOT"));
            Assert.NotNull(GameObject.Find("Animals/coralfish_ROBOT"));
        }

        [Fact]
        public void E02_ExploreThePark()
        {
            var park = Park();
            var animals = Animals.Select((a, i) => Animal(park, a, -10.5f + 1.5f * i)).ToArray();
            // Only whale can move. Setting its animator state here comes before the check that it
            // has moved left of its start at -10.5.
            animals[0].gameObject.AddComponent<MonsterMoveControler>();
            animals[0].GetComponent<Animator>().HostSetState("default");
            var eggs = Make<EggRandomControl>("Eggs", park.MainScene);
            // The egg template sits under an inactive holder so it never shows itself; copies are
            // placed at EggPos.
            eggs.Egg = Make("Egg", Make("Prefabs", active: false));
            eggs.Egg.tag = "Egg";
            eggs.Egg.AddComponent<Animator>();
            eggs.Egg.AddComponent<AudioSource>().clip = Clip("crack");
            eggs.Egg.AddComponent<BoxCollider>();
            // One spawn position means one egg, read back as child 0 of Eggs.
            eggs.EggPos = new[] { new Vector3(2, 1, 5) };
            Host.Step(2);

            // One second of full right input moves the camera more than 0.5 to the right.
            Host.SetAxis("Horizontal", 1f);
            Host.Run(1f);
            Host.SetAxis("Horizontal", 0f);
            var cam = park.MainCamera.transform;
            Assert.True(cam.position.x > 0.5f);
            Assert.True(animals[0].transform.localPosition.x < -10.6f);

            var egg = eggs.transform.GetChild(0).gameObject;
            // An ended touch at the egg's projected screen point counts as a tap. Touches are
            // cleared after one step so it is handled once.
            Input.touches.Add(new Touch { phase = TouchPhase.Ended, position = OnScreen(park.MainCamera, egg.transform.position) });
            Host.Step();
            Input.touches.Clear();
            Assert.True(egg.GetComponent<Animator>().GetBool("IsClick"));
            Assert.True(egg.GetComponent<AudioSource>().isPlaying);

            // The nearest animal is found at run time rather than assumed, because the selection
            // depends on how far the camera actually travelled.
            var near = animals.OrderBy(a => Mathf.Abs(a.transform.position.x - cam.position.x)).First();
            // The first Space selects the nearest animal: its description narrates from the
            // canvas, Text1 shows Text[0], the select effect moves under it, firstTri is set and
            // AmAudio[0] goes to SceneController.
            Host.Tap(KeyCode.Space);
            var narration = park.CanvasGameObject.GetComponent<AudioSource>();
            Assert.Same(near.Decription, narration.clip);
            Assert.True(narration.isPlaying);
            Assert.Equal(near.Text[0], park.Text1.text);
            Assert.Same(near.transform, park.selectEffect.transform.parent);
            Assert.True(park.selectEffect.activeSelf);
            Assert.True(near.GetComponent<Animator>().GetBool("firstTri"));
            Assert.Same(near.AmAudio[0], GameObject.Find("SceneController").GetComponent<AudioSource>().clip);

            // The second Space opens the word panel. After 1.1 s Text1 and Text2 sit at y -160,
            // the subtitle has slid to 100 and Text1 holds the selection.
            Host.Tap(KeyCode.Space);
            Host.Run(1.1f);
            Assert.Equal(-160f, park.Text1.transform.localPosition.y, 3);
            Assert.Equal(-160f, park.Text2.transform.localPosition.y, 3);
            Assert.Equal(100f, park.Subtitle.transform.localPosition.y, 3);
            Assert.Same(park.Text1.gameObject, EventSystem.current.currentSelectedGameObject);
            Host.Tap(KeyCode.LeftArrow);
            Assert.Equal("It\nswims", park.subtitleText.text);
            var words = park.WorldPanel.GetComponent<AudioSource>();
            Assert.Same(near.EnAudio[0], words.clip);
            Assert.True(words.isPlaying);

            // Forcing the ClickEgg state makes the egg deactivate within 8.1 s.
            egg.GetComponent<Animator>().HostSetState("ClickEgg");
            Host.Run(8.1f);
            Assert.False(egg.activeSelf);
        }

        [Fact]
        public void E03_ScanAndColourAFish()
        {
            var park = Park();
            var prefabs = Make("Prefabs", active: false);
            var fish = park.fishCapture = Make<FishCapture>("FishCamera", park.ScanMenu);
            fish.fishModels = Enumerable.Range(0, 3).Select(i => Mesh("Fish" + i, prefabs)).ToArray();
            fish.arParent = Make("FishStage", park.fishCameraFat).transform;
            fish.sceneParent = Make("Fishes", park.MainScene).transform;
            // The fish button is wired to ScanBTN so that Return on it opens scanning.
            park.fishBtn.GetComponent<Button>().onClick.AddListener(park.ScanBTN);
            var orange = new Color32(255, 140, 0, 255);
            // A solid orange 64x48 frame, so every pixel the capture samples is orange.
            Host.SetWebCamFrame(Enumerable.Repeat(orange, 64 * 48).ToArray(), 64, 48);
            Host.Step(2);

            // Return on the fish button opens ScanMenu, hides MainScene and shows the help tip.
            EventSystem.current.SetSelectedGameObject(park.fishBtn);
            Host.Tap(KeyCode.Return);
            Host.Run(0.3f);
            Assert.True(park.ScanMenu.activeSelf);
            Assert.False(park.MainScene.activeSelf);
            Assert.True(park.helpTip.activeSelf);
            // Space closes the help tip and shows the template panel.
            Host.Tap(KeyCode.Space);
            Assert.True(park.BGPanel_Fish.activeSelf);
            // Down moves to template 1.
            Host.Tap(KeyCode.DownArrow);
            Assert.True(park.BGPanel_Fish.transform.GetChild(1).gameObject.activeSelf);
            // Space confirms it. The panel closes and fishModels[1], named "Fish1", is placed
            // under arParent.
            Host.Tap(KeyCode.Space);
            Assert.False(park.BGPanel_Fish.activeSelf);
            Assert.Equal("Fish1", fish.arParent.GetChild(0).name);

            // Rescanning empties arParent and reopens the template panel.
            park.ReScanBTN();
            Host.Step();
            Assert.Equal(0, fish.arParent.childCount);
            Assert.True(park.BGPanel_Fish.activeSelf);
            Host.Tap(KeyCode.Space);
            // Leaving the scan returns to MainScene. The chosen fish swims under sceneParent, and
            // its texture's first pixel is the orange from the frame.
            park.ScanBTN();
            Host.Run(0.2f);
            Assert.False(park.ScanMenu.activeSelf);
            Assert.True(park.MainScene.activeSelf);
            var swimmer = fish.sceneParent.GetChild(0);
            Assert.Equal("Fish1", swimmer.name);
            Assert.Equal(orange, ((Texture2D)swimmer.GetComponent<Renderer>().material.mainTexture).GetPixels32()[0]);
        }

        [Fact]
        public void E04_TakeAPhoto()
        {
            var park = Park();
            var shutter = Make<Button_ScreenCapture>("Button_ScreenCapture");
            Host.Step(2);
            // Screenshots are saved as MyScreenshot*.png in a Camera folder under
            // persistentDataPath.
            string album = Path.Combine(Application.persistentDataPath, "Camera");
            // Exactly one file is written, and the share tip shows until Button_Share_No hides it.
            park.PhotoBTN();
            Host.Step();
            Assert.Single(Directory.GetFiles(album, "MyScreenshot*.png"));
            Assert.True(park.TipForShare.activeSelf);
            park.Button_Share_No();
            Assert.False(park.TipForShare.activeSelf);

            // The folder is deleted first, so the second shot must recreate it before
            // Assert.Single can find exactly one file.
            Directory.Delete(album, true);
            shutter.SendMessage("OnClick");
            Host.Step();
            Assert.Single(Directory.GetFiles(album, "MyScreenshot*.png"));
        }

        [Fact]
        public void E05_PhotoAlbum()
        {
            // The park saved the coloured whale as <animal>.jpg.
            var shot = new Texture2D(16, 12);
            // The park stores a coloured animal as <name>.jpg in persistentDataPath. This 16x12
            // image stands for the whale.
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, "whale.jpg"), shot.EncodeToJPG());
            var album = Make<PhotoAlbumController>("Album");
            album.photoBigForDetail = Make("BigPhoto");
            album.photoBig = album.photoBigForDetail.AddComponent<Image>();
            album.forestAlbum = Make("Forest");
            album.oceanAlbum = Make("Ocean");
            album.parkAlbum = Make("Park");
            album.UITex_ForestAnimal = new[] { Make<Image>("tiger", album.forestAlbum) };
            album.UITex_OceanAnimal = new[] { Make<Image>("whale", album.oceanAlbum), Make<Image>("dolphin", album.oceanAlbum) };
            album.UITex_ParkAnimal = new Image[0];
            // ButtonClick is given a fresh tagged object; the tag picks the action and, for
            // AnimalPhoto, the name picks the animal.
            GameObject Btn(string name, string tag) { var b = Make(name); b.tag = tag; return b; }
            Host.Step();
            // The album opens on the forest tab with the big photo hidden.
            Assert.True(album.forestAlbum.activeSelf);
            Assert.False(album.photoBigForDetail.activeSelf);

            // The ocean tab loads whale.jpg into the whale image. Dolphin has no file, so its
            // sprite stays null.
            album.ButtonClick(Btn("OceanTab", "OceanAlbum"));
            Assert.True(album.oceanAlbum.activeSelf);
            Assert.False(album.forestAlbum.activeSelf);
            Assert.Equal(16, album.UITex_OceanAnimal[0].sprite.texture.width);
            Assert.Null(album.UITex_OceanAnimal[1].sprite);
            // An AnimalPhoto button named "whale" opens the big photo with the 12-pixel-high
            // image.
            album.ButtonClick(Btn("whale", "AnimalPhoto"));
            Assert.True(album.photoBigForDetail.activeSelf);
            Assert.Equal(12, album.photoBig.sprite.texture.height);
            album.ButtonClick(Btn("Close", "CancelBigPhoto"));
            Assert.False(album.photoBigForDetail.activeSelf);
            // The pictureLink tag opens the download page, checked through Host.OpenedUrls.
            album.ButtonClick(Btn("Link", "pictureLink"));
            Assert.Contains("http://www.parkapp.example/Download/app_inpage.html", Host.OpenedUrls);
        }

        [Fact]
        public void E06_HelpVideoAndBack()
        {
            var park = Park();
            PlayerPrefs.SetString("YolkParkMovieUrl", "http://cdn.example/yolkpark/guide.mp4");
            Host.Step(2);
            // The help button shows the tip within 0.3 s, and Escape hides it.
            park.HelpBtnFunc();
            Host.Run(0.3f);
            Assert.True(park.helpTip.activeSelf);
            Host.Tap(KeyCode.Escape);
            Assert.False(park.helpTip.activeSelf);
            // The guide movie is played from the stored URL, and the active scene stays at build
            // index 4.
            park.PlayVideoBtnFunc();
            Assert.True(Logged("Handheld.PlayFullScreenMovie(http://cdn.example/yolkpark/guide.mp4)"));
            Assert.Equal(4, SceneManager.GetActiveScene().buildIndex);

            // Escape shows the loading page, sets backFromYolkPark to 1 and IsGameOuted to 2 (the
            // dinosaur scene sets 3), and logs the finished level "yolkparkocean". Build index 0
            // follows 1.1 s later.
            Host.Tap(KeyCode.Escape);
            Assert.True(park.LoadingPage.activeSelf);
            Assert.Equal(1, PlayerPrefs.GetInt("backFromYolkPark"));
            Assert.Equal(2, PlayerPrefs.GetInt("IsGameOuted"));
            Assert.True(Logged("GA.FinishLevel(yolkparkocean)"));
            Host.Run(1.1f);
            Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        }
    }
}
