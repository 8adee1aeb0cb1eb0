using System;
using System.Threading;
using Backend;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>YolkWorld showroom, the mirror, DanDan and the park app.</summary>
    public class ShowroomTests : SceneTest
    {
        static AudioClip Clip(string name, float seconds = 1f) { return AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false); }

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
            Host.Step();

            animator.HostSetState("s1");
            Host.Step();
            Assert.Equal("你好，我是蛋蛋！你愿意和我做朋友吗？", talk.q_text.text);
            Assert.True(voice.isPlaying);
            Assert.Equal("s1", voice.clip.name);

            animator.HostSetState("ting");
            Host.Step();
            Assert.True(talk.iptfield.gameObject.activeSelf);
            Assert.True(Logged("startSpeechListener(DDController, Result)"));

            talk.iptfield.text = "我不想";
            talk.Send();
            Assert.Equal("真的不想和我做朋友吗？(被拒绝)", talk.q_text.text);
            Assert.True(animator.GetBool("cangzhe"));
            Assert.False(animator.GetBool("s2"));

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
            Host.Step();
            Assert.Equal("小朋友，你画好了吗？", talk.q_text.text);
            Assert.Equal("q1", voice.clip.name);

            talk.Result("我画好了");
            Assert.Equal("小朋友，你画好了吗？", talk.q_text.text);

            Host.Run(1.2f);
            Assert.True(animator.GetBool("ting"));
            Assert.True(animator.GetBool("6s"));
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
            var bgm = menu.AddComponent<AudioSource>();
            var control = menu.AddComponent<MainMenuControl>();
            var ui = Make<MainMenuUICtrl>("UI");
            ui.logoAudio = Make<AudioSource>("Logo");
            ui.logoAudio.clip = Clip("logo", 3f);
            ui.mainBGM = bgm;
            bgm.clip = Clip("bgm", 60f);
            var button = Make<SceneSend>("OceanButton");
            LoadingContoler loading = null;
            Host.SceneBuilders["Game"] = () =>
            {
                loading = Make<LoadingContoler>("Loading");
                loading.slider = Make<Slider>("Progress");
                loading.LoadEGG = new[] { GameObject.CreateAsset("Egg_Forest"), GameObject.CreateAsset("Egg_Ocean") };
            };
            Host.Step();
            Assert.True(ui.logoAudio.isPlaying);
            Assert.False(bgm.isPlaying);
            Host.Run(4f);
            Assert.True(bgm.isPlaying);

            control.PictureBtn();
            Assert.Contains("http://www.parkapp.example/Download/park_inpage.html", Host.OpenedUrls);

            button.ChangeSc(3);
            Host.Step();
            Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
            Host.Run(1f);
            Assert.NotNull(GameObject.Find("Egg_Ocean(Clone)"));
            Assert.InRange(loading.slider.value, 0.1f, 0.9f);
            Host.Run(3f);
            Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
        }

        [Fact]
        public void I02_WorksVotes()
        {
            var server = new BackendServer();
            server.Start();
            try
            {
                Environment.SetEnvironmentVariable("http_proxy", server.ProxyUrl);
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
                for (int i = 0; i < 250 && !Logged("rows is"); i++) { Thread.Sleep(20); Host.Step(); }

                Assert.True(level.zanButtonApe.activeSelf);
                Assert.Equal("5", level.voteLabelApe.text);
                Assert.True(level.countPrizeApe.activeSelf);
                Assert.True(level.prizeApe.activeSelf);
                Assert.Equal(ape, PlayerPrefs.GetInt("ApeID"));
                Assert.Equal("2", level.voteLabelBee.text);
                Assert.False(level.countPrizeBee.activeSelf);
                Assert.False(level.prizeBee.activeSelf);
                Assert.False(level.zanButtonCoralfish.activeSelf);
                Assert.Contains(server.Requests, r => r.Path == "/Customer/Opus/All" && r.Body == "{\"page\":1,\"rows\":3,\"uid\":42}");
            }
            finally { server.Stop(); }
        }
    }
}
