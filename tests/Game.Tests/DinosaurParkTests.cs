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
        static readonly string[] Animals = { "whale", "tuna", "tridacna", "squid", "Shark", "seaturtle", "puffer", "moonfish", "lobster", "jellyfish", "seahorse", "flatfish", "dolphin", "crab", "coralfish" };

        static AudioClip Clip(string name, float seconds = 1f) { return AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false); }
        static AudioSource Sound(string name, float seconds = 1f) { var s = Make<AudioSource>(name); s.clip = Clip(name, seconds); return s; }
        static GameObject Mesh(string name, GameObject parent = null, bool active = true) { var go = Make(name, parent, active); go.AddComponent<MeshRenderer>(); return go; }
        static Texture Tex(GameObject go) { return go.GetComponent<Renderer>().material.mainTexture; }

        // A 1280x960 camera frame of white paper, with ink over its middle.
        static void Paper(Color32? ink)
        {
            var px = new Color32[1280 * 960];
            for (int y = 0; y < 960; y++)
                for (int x = 0; x < 1280; x++)
                    px[y * 1280 + x] = ink.HasValue && x >= 400 && x < 880 && y >= 250 && y < 710 ? ink.Value : new Color32(235, 235, 235, 255);
            Host.SetWebCamFrame(px, 1280, 960);
        }

        [Fact]
        public void D01_DinosaurColouring()
        {
            SceneManager.LoadScene("Dinosaur");
            Host.Step();
            PlayerPrefs.SetString("IsLetvCameraFound", "true");
            var plane = Mesh("WebcamPlane");
            var dm = plane.AddComponent<DinosaurManager>();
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

            Host.Run(1.1f);
            Assert.False(dm.Loading.activeSelf);
            Assert.True(dm.audios[0].isPlaying);

            var inks = new[] { new Color32(40, 180, 40, 255), new Color32(40, 40, 180, 255), new Color32(200, 40, 30, 255) };
            var papers = new[] { dm.greenPaper, dm.bluePaper, dm.redPaper };
            var parts = new[] { dm.dinosaurBody_capture, dm.dinosaurClothes_capture, dm.dinosaurDress_capture };
            for (int stage = 0; stage < 3; stage++)
            {
                Paper(null);
                Host.Tap(KeyCode.Space);
                Assert.Same(papers[stage], Tex(dm.dandanPaper));
                Host.Run(9.5f);
                if (stage == 0) Assert.Equal("绿色画的不够多哦", dm.adjustText2.GetComponent<Text>().text);
                Paper(inks[stage]);
                Host.Run(3.5f);
                Assert.Equal(new Vector2(640, 360), new Vector2(Tex(parts[stage]).width, Tex(parts[stage]).height));
                Host.Run(15f);
            }
            Assert.Same(dm.target_dress, Tex(dm.targetPlane));
            Assert.Same(dm.bodyTex, Tex(dm.dinosaurBody));
            Assert.True(dm.dinosaurClothes.activeSelf && dm.dinosaurDress.activeSelf);
            Assert.True(dm.dinosaurAnim.GetBool("pifu") && dm.dinosaurAnim.GetBool("yifu") && dm.dinosaurAnim.GetBool("qunzi") && dm.dinosaurAnim.GetBool("walk"));
            Assert.Equal(1, PlayerPrefs.GetInt("dinosaurFree_0"));

            Host.Tap(KeyCode.Escape);
            Assert.Equal(1, PlayerPrefs.GetInt("backFromDinosaur"));
            Assert.Equal(3, PlayerPrefs.GetInt("IsGameOuted"));
            Host.Run(1.1f);
            Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        }
    }
}
