/*
 * Exercises a set of small scene components one test at a time. Each test builds its own objects
 * with Make, wires their public fields, then advances frames with Host.Step or Host.Run and
 * asserts on the state that results. Inputs such as acceleration, axes and stored preferences are
 * set on Host or PlayerPrefs before the frames that read them, so the order of setup, stepping and
 * assertions matters. Some checks read log output through Logged instead of component state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class SmallComponentsTests : SceneTest
    {
        [Fact]
        public void J01_BlockScreen()
        {
            // The stored count is written before any frame runs so BlockScreen sees it from its
            // first step. The test expects the screen to stay hidden after one step, to show after
            // 0.2 more seconds, and the count to be saved back as zero.
            PlayerPrefs.SetFloat("timeCount", 1799.9f);
            var block = Make<BlockScreen>("Block");
            block.screen = Make("Screen");
            block.button = Make("CloseButton");
            var closer = Make<BlockButton>("Closer");
            closer.block = block.gameObject;
            Host.Step();
            Assert.False(block.screen.activeSelf);
            Host.Run(0.2f);
            Assert.True(block.screen.activeSelf);
            Assert.True(block.button.activeSelf);
            Assert.Equal(0f, PlayerPrefs.GetFloat("timeCount"));
            // The closer holds the block object, so sending it OnClick must hide both the screen
            // and its close button.
            closer.SendMessage("OnClick");
            Assert.False(block.screen.activeSelf);
            Assert.False(block.button.activeSelf);
        }

        [Fact]
        public void J02_VibrateFunc()
        {
            var shaker = Make<VibrateFunc>("Shaker");
            shaker.ps = Make<ParticleSystem>("Stars");
            shaker.psAudio = Make<AudioSource>("Sound");
            // 44100 samples at 44100 Hz make a one-second clip, giving the audio source something
            // to play so isPlaying can turn true.
            shaker.psAudio.clip = AudioClip.Create("ding", 44100, 1, 44100, false);
            Host.Step();
            Assert.False(shaker.ps.isPlaying);
            // The upward acceleration of 1.5 is applied only after one quiet step, so the test
            // first confirms the particles were idle before the shake.
            Host.SetAcceleration(new Vector3(0, 1.5f, 0));
            Host.Step();
            Assert.True(Logged("Handheld.Vibrate"));
            Assert.True(shaker.ps.isPlaying);
            Assert.True(shaker.psAudio.isPlaying);
            // After 2.5 more seconds the particle system is expected to have stopped again.
            Host.Run(2.5f);
            Assert.False(shaker.ps.isPlaying);
        }

        [Fact]
        public void J03_ChangeTexture1()
        {
            var scrubber = Make<ChangeTexture1>("Film");
            scrubber.gameObject.AddComponent<MeshRenderer>();
            scrubber.maxSpeed = 50;
            // The vertical axis is held at 1 for one second with maxSpeed 50, and a log containing
            // 0049 is expected. The axis is then reversed for 1.1 seconds, and 0039 is expected.
            Host.SetAxis("Vertical", 1f);
            Host.Run(1f);
            Assert.True(Logged("0049"));
            Host.SetAxis("Vertical", -1f);
            Host.Run(1.1f);
            Assert.True(Logged("0039"));
        }

        [Fact]
        public void J04_ScreenButton()
        {
            var es = Make<EventSystem>("EventSystem");
            var sb = Make<ScreenButton>("FullScreen");
            sb.firstSelect = Make<Button>("Play").gameObject;
            sb.mainCamera = Make("MainCamera");
            sb.playerCamera = Make("PlayerCamera", active: false);
            // One frame runs before FullScreenPlay is called, and the call is expected to swap the
            // two cameras and move selection to firstSelect.
            Host.Step();
            sb.FullScreenPlay();
            Assert.True(sb.playerCamera.activeSelf);
            Assert.False(sb.mainCamera.activeSelf);
            Assert.Same(sb.firstSelect, es.currentSelectedGameObject);
        }

        [Fact]
        public void J05_TextValueChange()
        {
            var label = Make<Text>("Percent");
            var changer = label.gameObject.AddComponent<TextValueChange>();
            // 0.456 must show as 46%, so the value is scaled by 100 and rounded, not truncated:
            // 45.6 becomes 46.
            changer.ChangeValueInLoading(0.456f);
            Assert.Equal("46%", label.text);
        }

        [Fact]
        public void J06_Scrollers()
        {
            var sea = Make<ScrollUV>("Sea");
            sea.gameObject.AddComponent<MeshRenderer>();
            var uv = Make<UVMove>("Clouds");
            uv.gameObject.AddComponent<MeshRenderer>();
            uv.Horizontal = true;
            uv.moveSpeed_Hori = 1f;
            var raw = Make<RawImage>("Waves");
            var uvUi = raw.gameObject.AddComponent<UVMove>();
            uvUi.isUGUITexure = true;
            uvUi.Vertical = true;
            uvUi.moveSpeed_Vert = 2f;
            var belt = Make<TextureMove>("Belt");
            belt.gameObject.AddComponent<MeshRenderer>();
            belt.speed = 10f;
            // One second drives all four scrollers together. The sea's offset is expected at 0.5
            // on both axes, and the UI image's uvRect y is expected at 2, matching its speed of 2
            // over one second.
            Host.Run(1f);
            var seaOffset = sea.GetComponent<Renderer>().material.mainTextureOffset;
            Assert.Equal(0.5f, seaOffset.x, 2);
            Assert.Equal(0.5f, seaOffset.y, 2);
            // Outside the sea the offset wraps back to 0.4 once it passes 1.
            Assert.InRange(uv.GetComponent<Renderer>().material.mainTextureOffset.x, 0.4f, 1.02f);
            Assert.Equal(2f, raw.uvRect.y, 1);
            // 10 units a second wrap at 4.
            Assert.InRange(belt.GetComponent<Renderer>().material.mainTextureOffset.x, 0f, 4f);
        }

        [Fact]
        public void J07_ScaleWithAudio()
        {
            var speaker = Make<ScaleWithAudio>("Speaker");
            speaker.audioS = speaker.gameObject.AddComponent<AudioSource>();
            speaker.scale = true;
            speaker.amplitude = 1f;
            speaker.transform.localScale = new Vector3(2, 2, 2);
            // Three steps run with no clip assigned to the audio source.
            Host.Step(3);
            // Silence adds nothing to the scale it started with.
            Assert.Equal(new Vector3(2, 2, 2), speaker.transform.localScale);
        }

        [Fact]
        public void J08_TimedDestroyAndRampDown()
        {
            var spark = Make<destroyThisTimed>("Spark");
            spark.destroyTime = 1f;
            var smoke = Make("Smoke");
            var emitter = smoke.AddComponent<ParticleEmitter>();
            emitter.minEmission = 10; emitter.maxEmission = 20;
            var ramp = smoke.AddComponent<rampDownParticle>();
            ramp.delayTime = 0.5f; ramp.delayPlusTime = 0.5f;
            // After the first step the emitter is expected to be off. By 0.6 seconds, just past
            // delayTime of 0.5, it should be emitting while the spark still exists.
            Host.Step();
            Assert.False(emitter.emit);
            Host.Run(0.6f);
            Assert.True(emitter.emit);
            Assert.True(spark.gameObject != null);
            // By about 1.6 seconds the spark, with destroyTime 1, must be gone and maxEmission
            // must have begun falling from 20. One more second must bring maxEmission to 0.
            Host.Run(1f);
            Assert.True(spark.gameObject == null);
            Assert.True(emitter.maxEmission < 20f);
            Host.Run(1f);
            Assert.Equal(0f, emitter.maxEmission);
        }

        [Fact]
        public void J09_FocusHandle()
        {
            var es = Make<EventSystem>("EventSystem");
            var focus = Make<FocusHandle>("Focus");
            focus.es = es;
            var home = Make("Home");
            var homeBtn = Make<Button>("HomeBtn", home);
            var page = Make("Page", active: false);
            Make<Button>("First", page); var second = Make<Button>("Second", page);
            Host.Step();
            es.SetSelectedGameObject(homeBtn.gameObject);
            focus.currentFocusObj = home;
            // Passing false swaps the panels: home is hidden, the page is shown, and the button
            // named Second is selected by name.
            focus.SetFocusObj(page, false, "Second");
            Assert.True(page.activeSelf);
            Assert.False(home.activeSelf);
            Assert.Same(second.gameObject, es.currentSelectedGameObject);
            focus.currentFocusObj = page;
            var popup = Make("Popup", active: false);
            var ok = Make<Button>("Ok", popup);
            // Passing true opens the popup on top of the page, which stays active, and selects by
            // index 0 the popup's only button.
            focus.SetFocusObj(popup, true, 0);
            Assert.True(page.activeSelf);
            Assert.Same(ok.gameObject, es.currentSelectedGameObject);
            // Back closes the popup and restores the newest saved pair: the page and its selected button.
            focus.Back();
            Assert.False(popup.activeSelf);
            Assert.True(page.activeSelf);
            Assert.Same(second.gameObject, es.currentSelectedGameObject);
            // With one pair left, Back returns to the home panel.
            focus.Back();
            Assert.False(page.activeSelf);
            Assert.True(home.activeSelf);
            Assert.Same(homeBtn.gameObject, es.currentSelectedGameObject);
        }
    }
}
