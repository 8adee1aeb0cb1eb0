using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.SGScene;

namespace Game.Tests
{
    public class SGLessonTests3 : SceneTest
    {
        /// <summary>The CY lesson scene (GameObjMagCY with CYGameManager1 added for the test), the bundle URLs as the
        /// menu stored them, and a card of the colour on the left of white paper, away from the fish in the middle.</summary>
        [Fact]
        public void C60_CYFishCard()
        {
            PlayerPrefs.SetString("ABJdOfStr", Resources.Load("ABURLJson/ABURL").ToString());
            PlayerPrefs.SetInt("OpenedLessonNum", 1);
            PlayerPrefs.SetString("IsLetvCameraFound", "true");
            var px = new Color32[320 * 240];
            for (int i = 0; i < px.Length; i++)
                px[i] = i % 320 > 10 && i % 320 < 60 && i / 320 > 90 && i / 320 < 150 ? Orange : White;
            Host.SetWebCamFrame(px, 320, 240);
            Prefab("cygame1model");
            new GameObject("EventSystem").AddComponent<EventSystem>();
            var manager = Make("GameManager", null, false);
            var mag = manager.AddComponent<GameObjMagCY>();
            mag.isAddedSptToTest = true;
            mag.setLesson = 1;
            mag.modelAudioClip = new AudioClip[1];
            foreach (var n in new[] { "mcamPlane", "bgPlane", "previewPlane", "targetPlane", "Quad", "loadingImg", "quitImg" })
                typeof(GameObjMagCY).GetField(n).SetValue(mag, new GameObject(n, typeof(MeshRenderer)));
            mag.quitBtn = Make<Button>("quitBtn", mag.quitImg).gameObject;
            mag.quitBtn.transform.localPosition = new Vector3(-100, 0, 0);
            mag.cancelBtn = Make<Button>("cancelBtn", mag.quitImg).gameObject;
            mag.quitImg.SetActive(false);
            mag.cameraLostImg = Make("cameraLostImg", null, false);
            mag.modelCamera = new GameObject("modelCamera", typeof(Camera), typeof(AudioSource));
            mag.modelCamera.SetActive(false);
            mag.jdtModel = new GameObject("jdtModel", typeof(Animator), typeof(AudioSource));
            var lesson = manager.AddComponent<CYGameManager1>();
            manager.SetActive(true);

            Host.Run(2f);
            Assert.False(mag.loadingImg.activeSelf);
            Assert.False(mag.cameraLostImg.activeSelf);
            Assert.True(mag.jdtModel.GetComponent<Animator>().GetBool("found"));
            mag.jdtModel.GetComponent<Animator>().HostSetState("over");
            Host.Run(0.5f);
            Assert.True(lesson.model.activeInHierarchy);
            Assert.False(mag.targetPlane.activeSelf);
            Assert.True(Logged("cascade file is not loaded"));
            Assert.False(lesson.model.GetComponent<Animator>().GetBool("chufa"));
            // The face phase shows the camera image on mcamPlane (no face found, so nothing is drawn on it).
            var shown = (Texture2D)mag.mcamPlane.GetComponent<Renderer>().material.mainTexture;
            Assert.Equal(250, shown.GetPixels32()[0].r);

            Host.Tap(KeyCode.Escape);
            Host.Tap(KeyCode.LeftArrow);
            Host.Tap(KeyCode.Return);
            Host.Step(3);
            Assert.Equal("LevelSG", SceneManager.GetActiveScene().name);
        }

        /// <summary>Lesson 43 is a "not started yet" screen: its background with looping music and a voice prompt
        /// that is switched off after 8 s and on again at 13 s; Esc quits.</summary>
        [Fact]
        public void C43_NotStartedScreen()
        {
            var bg = GameObject.CreateAsset("BackGround_NoBegin");
            bg.AddComponent<MeshRenderer>();
            bg.AddComponent<AudioSource>();
            bg.AddComponent<AudioSource>();
            Host.Prefabs["BackGround_NoBegin"] = bg;
            var s = new SGScene(43, typeof(SGGameManager43));
            var main = GameObject.Find("Main Camera");
            main.tag = "MainCamera";
            Host.Run(1f);
            Assert.False(main.activeSelf);
            Assert.False(s.loadingImg.activeSelf);
            var shown = s.modelCamera.transform.Find("BackGround_NoBegin(Clone)");
            Assert.True(shown.gameObject.activeInHierarchy);
            var sources = shown.GetComponents<AudioSource>();
            Assert.True(sources[0].loop);
            Host.Run(7.5f);
            Assert.False(sources[1].enabled);
            Host.Run(5f);
            Assert.True(sources[1].enabled);
            s.Quit();
        }

        [Fact]
        public void C28_PinwheelWind()
        {
            var prefab = Prefab("fengc_1108");
            prefab.AddComponent<Rigidbody>();
            prefab.AddComponent<SphereCollider>();
            Prefab("BackGround");
            Prefab("fengc_x1");
            Prefab("fengc_x2");
            var s = new SGScene(28, typeof(SGGameManager28));
            // A craft held on the paper beside the outline's window is not found.
            var beside = Frame(White);
            for (int i = 0; i < beside.Length; i++) if (i % 320 >= 16 && i % 320 < 36 && Mathf.Abs(i / 320 - 120) < 10) beside[i] = Yellow;
            Host.SetWebCamFrame(beside, 320, 240);
            Host.Run(3f);
            Assert.False(s.loadingImg.activeSelf);
            Assert.False(s.jdt.GetBool("found"));
            s.FindCraft(Yellow, "yidong");
            var mill = s.Model.transform;
            mill.localPosition = new Vector3(0, -0.123f, 0.8f); // gravity has set it down on the ground
            bool jumped = false;
            s.PlayUntilScored(() =>
            {
                var puff = Object.FindObjectsOfType<SGGameManager28.WindMove>().FirstOrDefault();
                if (puff != null && puff.GetComponent<Collider>().enabled && Vector3.Distance(mill.localPosition, puff.transform.localPosition) < 0.03f)
                    Host.Trigger(s.Model, puff.gameObject);
                if (jumped) return null;
                jumped = true;
                return KeyCode.Space;
            });
            Assert.True(mill.localPosition.y > 0f);
            s.Quit();
        }

        [Fact]
        public void C27_ParrotClouds()
        {
            Prefab("yw_1106");
            Prefab("BackGround");
            Prefab("yw_x1");
            Prefab("yw_x2");
            var s = new SGScene(27, typeof(SGGameManager27));
            s.FindCraft(Red, "yidong");
            // While the voice prompt plays (no gravity yet) OK does not make the parrot fly.
            float y = s.Model.transform.localPosition.y;
            Host.Tap((KeyCode)10);
            Assert.False(s.Model.GetComponent<Rigidbody>().useGravity);
            Assert.Equal(y, s.Model.transform.localPosition.y);
            bool pressed = false;
            float flewAt = -1f;
            s.PlayUntilScored(() =>
            {
                // Physics is the engine's part: under gravity (with the body's drag of 30) the parrot sinks slowly.
                var parrot = s.Model.transform;
                var body = s.Model.GetComponent<Rigidbody>();
                if (body != null && body.useGravity) parrot.localPosition += Vector3.down * 0.1f * Time.deltaTime;
                var cloud = Object.FindObjectsOfType<SGGameManager27.FruitCtrl>().Where(c => c.name.Contains("yw_x2") && c.transform.localPosition.x > parrot.localPosition.x - 0.03f)
                    .OrderBy(c => c.transform.localPosition.x).FirstOrDefault();
                if (cloud == null) return null;
                var d = cloud.transform.localPosition - parrot.localPosition;
                if (Mathf.Abs(d.x) < 0.03f && Mathf.Abs(d.y) < 0.04f) Host.Collide(s.Model, cloud.gameObject);
                // The player flies up (OK let go) whenever the parrot is below the next cloud.
                if (d.y < 0.04f || Time.time - flewAt < 0.6f) return null;
                pressed = true;
                flewAt = Time.time;
                return (KeyCode)10;
            });
            Assert.True(pressed);
            var timer = s.UI("timeSlider").GetComponent<Slider>();
            Assert.True(timer.value < 60f);   // the timer starts once the voice prompt is over
            Host.Run(61f);
            Assert.Equal(0f, timer.value, 3);
            Assert.True(s.UI("winImg").activeSelf);   // the end panel with one star for the point
            Assert.True(s.UI("star0").activeSelf);
            Assert.False(s.UI("star1").activeSelf);
        }

        [Fact]
        public void C26_RoosterBugs()
        {
            Prefab("gjgj_1115", "head");
            Prefab("BackGround", "wall1", "wall2");
            Prefab("gjgj_x1", "body/wing").transform.Find("body/wing").gameObject.AddComponent<BoxCollider>();
            var s = new SGScene(26, typeof(SGGameManager26));
            s.FindCraft(Red, "zoulu1");
            var rooster = s.Model.GetComponent<Animator>();
            bool pressed = false;
            Component met = null;
            s.PlayUntilScored(() =>
            {
                var bug = Object.FindObjectsOfType<SGGameManager26.Chongzi>().Where(b => b.transform.localPosition.x > -0.03f)
                    .OrderBy(b => b.transform.localPosition.x).FirstOrDefault();
                if (bug == null) return null;
                float lane = bug.transform.localPosition.y;
                // The animator's part: holding up/down stretches the head into the top/bottom lane; it meets the bug there.
                bool reaches = lane > 0.05f ? rooster.GetBool("up") : lane < -0.05f ? rooster.GetBool("down") : !rooster.GetBool("up") && !rooster.GetBool("down");
                if (reaches && bug != met && Mathf.Abs(bug.transform.localPosition.x) < 0.03f)
                {
                    met = bug;
                    Host.Collide(s.Model.transform.GetChild(0).gameObject, bug.transform.Find("body/wing").gameObject);
                }
                if (lane > -0.05f && lane < 0.05f) return null;
                pressed = true;
                return lane > 0 ? KeyCode.UpArrow : KeyCode.DownArrow;
            });
            Assert.True(pressed);
            s.Quit();
        }
    }
}
