using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static Game.Tests.SGScene;

namespace Game.Tests
{
    public class SGLessonTests : SceneTest
    {

        // Lessons 001 and 1: the fish swims up/down to catch the small fish that come in from the right.
        static void FishLesson(int n, Type lesson, string model, string smallFish)
        {
            foreach (var p in new[] { model, "BackGround", smallFish }) Prefab(p);
            var s = new SGScene(n, lesson);
            s.FindCraft(Orange, "bianshentiaoqi", "luoruhaiyang", "yidong");
            Host.Run(3.1f);
            var fish = GameObject.Find(smallFish + "(Clone)(Clone)");
            var key = fish.transform.localPosition.y > 0 ? KeyCode.UpArrow : KeyCode.DownArrow;
            Host.Press(key);
            Host.Run(0.5f);
            Host.Release(key);
            Host.Run(5f);
            Assert.Equal("1", s.Points);
            s.Quit();
        }

        [Fact]
        public void C001_Gongji() { FishLesson(100, typeof(SGGameManager001), "gjgj_1115", "gjgj_x1"); }

        [Fact]
        public void C01_BigFish() { FishLesson(1, typeof(SGGameManager1), "BigFish", "SmallFish"); }

        [Fact]
        public void C02_Snake()
        {
            Prefab("she_0929");
            Prefab("she_x");
            var s = new SGScene(2, typeof(SGGameManager2));
            s.FindCraft(Green, "youdong");
            Host.Tap(KeyCode.LeftArrow);   // the snake waits by the left thief, who is caught on his way down
            Host.Run(13f);
            Assert.Equal("1", s.Points);
            s.Quit();
        }

        /// <summary>A 16:9 camera (320x180) is resized to the 160x90 mask too, so the craft is still found.</summary>
        [Fact]
        public void C02_WideCamera()
        {
            Prefab("she_0929");
            Prefab("she_x");
            var s = new SGScene(2, typeof(SGGameManager2));
            Host.SetWebCamFrame(Frame(White, 180), 320, 180);
            Host.Run(2f);
            Assert.False(s.jdt.GetBool("found"));
            Host.SetWebCamFrame(Frame(Green, 180), 320, 180);
            Host.Step(15);
            Assert.True(s.jdt.GetBool("found"));
        }

        /// <summary>When the lesson bundle can't be loaded, the loading screen goes, so Esc and the quit page lead out.</summary>
        [Fact]
        public void C02_FailedDownload()
        {
            Host.SetWebCamFrame(Frame(White), 320, 240);
            var s = new SGScene(2, typeof(SGGameManager2));
            PlayerPrefs.SetString("ABJdOfStr", PlayerPrefs.GetString("ABJdOfStr").Replace("sggame2ab", "sggame2ab-missing"));
            Host.Run(1f);
            Assert.False(s.loadingImg.activeSelf);
            s.Quit();
        }

        [Fact]
        public void C03_Thieves()
        {
            Prefab("zy_0929");
            Prefab("zy_x1");
            var s = new SGScene(3, typeof(SGGameManager3));
            s.FindCraft(Yellow, "youdong");
            Host.Run(2.5f);                // the thieves walk in from both sides
            Host.Tap(KeyCode.LeftArrow);   // the model turns to the left one, who flees
            Host.Run(1f);
            Assert.Equal("1", s.Points);
            s.Quit();
        }

        /// <summary>With the phone as the camera (no TV camera), the game starts though no webcam component is on the Quad.</summary>
        [Fact]
        public void C03_PhoneCameraGame()
        {
            Prefab("zy_0929");
            Prefab("zy_x1");
            var s = new SGScene(3, typeof(SGGameManager3));
            Host.Run(2f);
            Assert.True(s.cameraLostImg.activeSelf);
            s.manager.AddComponent<SGGameManager3.GameControl>();   // as Update adds it once the model swims
            Host.Run(0.5f);
            Assert.True(s.UI("timeSlider").activeInHierarchy);
        }

        [Fact]
        public void C04_Thieves()
        {
            Prefab("ggj_1010");
            Prefab("ggj_x1").transform.localEulerAngles = Vector3.zero;   // thieves run sideways
            var s = new SGScene(4, typeof(SGGameManager4));
            s.FindCraft(Yellow, "youdong");
            var thief = s.manager.GetComponent<SGGameManager4.GameControl>().xtModel_l;
            for (int i = 0; i < 600 && Mathf.Abs(thief.transform.localPosition.x) < 0.05f; i++) Host.Step();
            Host.Tap(KeyCode.LeftArrow);   // the left thief runs out from the middle; the model goes after him
            Host.Run(1f);
            Assert.Equal("1", s.Points);
            s.Quit();
        }

        [Fact]
        public void C05_CatBreakout()
        {
            foreach (var p in new[] { "Cat", "Mouse", "catBgtPlane", "M_Group" }) Prefab(p);
            var ball = Prefab("Ball");
            ball.AddComponent<Rigidbody>();
            ball.AddComponent<SphereCollider>();
            var s = new SGScene(5, typeof(SGGameManager5));
            var sg = (SGGameManager5)s.lesson;
            s.FindCraft(Yellow, "youdong");
            Assert.Equal(32, sg.mouse_group.transform.childCount);
            Host.Tap(KeyCode.LeftArrow);   // the first press kicks the ball off the cat paddle
            Assert.True(sg.ball.GetComponent<Rigidbody>().velocity.y > 0);
            // The stand-in simulates no physics: deliver the ball's hit on a mouse as the engine would.
            sg.ball.SendMessage("OnTriggerEnter", sg.mouse_group.transform.GetChild(0).GetComponent<Collider>());
            Host.Run(1.1f);
            Assert.Equal("1", s.Points);
            Assert.Equal(31, sg.mouse_group.transform.childCount);
            s.Quit();
        }

        [Fact]
        public void C06_ElephantSpray()
        {
            Prefab("dx_1020");
            Prefab("dandan");
            var s = new SGScene(6, typeof(SGGameManager6));
            var sg = (SGGameManager6)s.lesson;
            s.FindCraft(Blue, "yidong");
            Host.Run(2.5f);                // the dandans walk in from both edges
            Assert.True(sg.dandan_Left.transform.localPosition.x > -0.43f);
            sg.dandan_Left.GetComponent<Animator>().HostSetState("yidong0");
            Host.Tap(KeyCode.LeftArrow);   // the elephant turns left and sprays
            var elephant = sg.model.GetComponent<Animator>();
            Assert.True(elephant.GetBool("chufa"));
            elephant.HostSetState("chufa");
            Host.Step(2);
            Assert.Equal("1", s.Points);
            s.Quit();
        }

        [Fact]
        public void C07_ClimbingThieves()
        {
            Prefab("model1");
            Prefab("model2");
            var s = new SGScene(7, typeof(SGGameManager7));
            s.FindCraft(Blue, "youdong");
            var thief = s.manager.GetComponent<SGGameManager7.GameControl>().xtModel_l;
            for (int i = 0; i < 600 && thief.transform.localPosition.y < -0.75f; i++) Host.Step();
            Host.Tap(KeyCode.LeftArrow);   // the left thief climbs up from his corner; the model turns to him
            Host.Run(1f);
            Assert.Equal("1", s.Points);
            s.Quit();
        }

        [Fact]
        public void C08_MedalRunner()
        {
            const string foot = "feng1:dan2:di6ji_xyx1:dan1:dan1:p1:dgt";
            Prefab("xz_1023", "feng1/dan2/di6ji_xyx1/" + foot);
            foreach (var p in new[] { "dimian", "xz_group1", "xz_group2", "Background", "xunzhang" }) Prefab(p);
            var s = new SGScene(8, typeof(SGGameManager8));
            var sg = (SGGameManager8)s.lesson;
            s.FindCraft(Orange, "yidong");
            Host.Tap(KeyCode.Space);       // the hero jumps
            Assert.True(sg.model.GetComponent<Animator>().GetBool("chufa"));
            Host.Run(2f);                  // a medal drops onto the ground
            var medal = sg.Ground.GetComponentsInChildren<Transform>().First(t => t.name.StartsWith("xunzhang")).gameObject;
            // The stand-in simulates no physics: deliver the hero's touch of the medal as the engine would.
            var heroFoot = sg.model.GetComponentsInChildren<Collider>().Single(c => c.name == foot);
            medal.SendMessage("OnTriggerEnter", heroFoot);
            Host.Step();
            Assert.Equal("1", s.Points);
            s.Quit();
        }

        [Fact]
        public void C09_WatchNumbers()
        {
            Prefab("Watch", "pPlane184");
            foreach (var p in new[] { "Born", "BackGround", "Number" }) Prefab(p, "pPlane186");
            var s = new SGScene(9, typeof(SGGameManager9), "IsMelritraCameraFound");   // the camera check lesson 9 reads (lesson 14 writes it)
            var sg = (SGGameManager9)s.lesson;
            s.FindCraft(Yellow, "tanshuzi");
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
            Assert.Equal("1", s.Points);
            var score = SGGameManager9.ScoreMananger.Instance;   // two wrong numbers leave the score below zero: no star
            score.subPoint();
            score.subPoint();
            score.showStar();
            Host.Run(1.5f);
            Assert.False(s.UI("star0").activeSelf);
            s.Quit();
        }

        [Fact]
        public void C10_Necklace()
        {
            foreach (var p in new[] { "Rope", "Born", "BackGround", "Bead" }) Prefab(p);
            var s = new SGScene(10, typeof(SGGameManager10));
            var sg = (SGGameManager10)s.lesson;
            UnityEngine.Random.InitState(1);   // a run whose first bead is the wanted one
            // Lesson 10 converts with the _FULL hue scale (0-255), so its "orange" window takes in green.
            s.FindCraft(new Color32(60, 200, 60, 255), "yidong");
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
            Assert.Equal("1", s.Points);
            s.Quit();
        }

        [Fact]
        public void C11_TigerStones()
        {
            foreach (var p in new[] { "lhmj_1031", "lhmj_x1", "Background", "CreatStoue" }) Prefab(p);
            Prefab("lhmj_x3", "pPlane230").GetComponent<Animator>().HostSetState("fly", 0f, 2f);   // the skill's 2 s clip plays from the start
            var s = new SGScene(11, typeof(SGGameManager11));
            var sg = (SGGameManager11)s.lesson;
            s.FindCraft(Orange, "yidong");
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
            Assert.Equal("1", s.Points);
            Assert.True(stone.GetComponent<Animator>().GetBool("stone_broken"));
            var last = near("lhmj_x3", 0.01f);   // a new skill lasts half its clip
            Component skill = last;
            for (int i = 0; i < 100 && skill == last; i++) { Host.Step(); skill = sg.modelCamera.GetComponentsInChildren<Transform>().Last(t => t.name.StartsWith("lhmj_x3(Clone)(Clone)")); }
            Host.Run(0.8f);
            Assert.True(skill != null);
            s.Quit();
        }

        [Fact]
        public void C12_WitchCandy()
        {
            foreach (var p in new[] { "Model", "Witch", "BackGround" }) Prefab(p);
            Prefab("Candy", "pPlane240");
            var s = new SGScene(12, typeof(SGGameManager12));
            var sg = (SGGameManager12)s.lesson;
            s.FindCraft(Blue, "yidong");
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
            Assert.Equal("1", s.Points);
            s.Quit("false");   // lesson 12 stores "false" on its way back (nothing in the project reads it)
        }

        [Fact]
        public void C13_Thieves()
        {
            Prefab("xgj_0927");
            Prefab("xgj_x1");
            var s = new SGScene(13, typeof(SGGameManager13));
            s.FindCraft(Orange, "youdong");
            var thief = s.manager.GetComponent<SGGameManager13.GameControl>().xtModel_r;
            for (int i = 0; i < 600 && thief.transform.localPosition.x > -0.07f; i++) Host.Step();
            Host.Tap(KeyCode.LeftArrow);   // the thief on the left runs off; the model turns to him
            Host.Run(1f);
            Assert.Equal("1", s.Points);
            s.Quit();
        }

        [Fact]
        public void C14_BearIceLollies()
        {
            foreach (var p in new[] { "bbang_1011", "bbang_x2", "BackGround", "bbang_x1" }) Prefab(p);
            var s = new SGScene(14, typeof(SGGameManager14));
            var sg = (SGGameManager14)s.lesson;
            s.FindCraft(Red, "yidong");
            Host.Run(2f);                  // the first ice lolly falls
            var ice = sg.modelCamera.GetComponentInChildren<SGGameManager14.IceController>();
            float dx = ice.transform.localPosition.x - sg.model.transform.localPosition.x;
            Assert.True(Mathf.Abs(dx) > 0.045f);   // not above the catcher
            var key = dx > 0 ? KeyCode.RightArrow : KeyCode.LeftArrow;
            Host.Press(key);
            for (int i = 0; i < 100 && Mathf.Abs(ice.transform.localPosition.x - sg.model.transform.localPosition.x) > 0.01f; i++) Host.Step();
            Host.Release(key);
            for (int i = 0; i < 400 && s.Points == "0"; i++) Host.Step();
            Assert.Equal("1", s.Points);
            Assert.True(sg.Bear.GetComponent<Animator>().GetBool("eat"));
            s.Quit();
        }

        // The phone app's framing, both ways: int32 length, int32 type (0 image, 1 text), payload.
        static void Send(NetworkStream net, int type, byte[] payload)
        {
            net.Write(BitConverter.GetBytes(payload.Length), 0, 4);
            net.Write(BitConverter.GetBytes(type), 0, 4);
            net.Write(payload, 0, payload.Length);
        }

        static byte[] Read(NetworkStream net, int type)
        {
            var head = new byte[8];
            for (int n = 0; n < 8;) n += net.Read(head, n, 8 - n);
            var data = new byte[BitConverter.ToInt32(head, 0)];
            for (int n = 0; n < data.Length;) n += net.Read(data, n, data.Length - n);
            Assert.Equal(type, BitConverter.ToInt32(head, 4));
            return data;
        }

        static string ReadText(NetworkStream net) { return Encoding.ASCII.GetString(Read(net, 1)); }

        [Fact]
        public void C50_PhoneCamera()
        {
            using (var beacon = new UdpClient(new IPEndPoint(IPAddress.Loopback, 9050)))
            {
                foreach (var p in new[] { "BigFish", "BackGround", "SmallFish" }) Prefab(p);
                var first = new SGScene(1, typeof(SGGameManager1));   // a first lesson, left without a phone
                Host.Step(80);
                Assert.True(first.cameraLostImg.activeSelf);
                Host.Tap(KeyCode.Escape);
                Host.Step(3);
                Assert.Equal("LevelSG", SceneManager.GetActiveScene().name);
                var s = new SGScene(1, typeof(SGGameManager1));
                var sg = (SGGameManager1)s.lesson;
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
                    var frame = new Texture2D(320, 240);
                    frame.SetPixels32(Frame(Orange));
                    var png = frame.EncodeToPNG();
                    stepUntil(() => { Send(net, 0, png); return s.jdt.GetBool("found"); });   // the phone streams its camera
                    Assert.False(s.cameraLostImg.activeSelf);
                    var shown = s.quad.GetComponent<MeshRenderer>().material.mainTexture;
                    Assert.Same(sg.camServer.texture, shown);
                    Assert.Equal(320, shown.width);
                    Assert.True(s.jdt.GetBool("found"));   // the phone's picture is scanned like the TV camera's
                    Assert.Equal("hide shutter button", ReadText(net));
                    Send(net, 1, Encoding.ASCII.GetBytes("GetTempletImg"));   // the phone asks for the outline
                    stepUntil(() => net.DataAvailable);
                    var outline = new Texture2D(2, 2);
                    Assert.True(outline.LoadImage(Read(net, 0)));
                    Assert.Equal(s.targetPlane.GetComponent<MeshRenderer>().material.mainTexture.width, outline.width);
                    phone.LingerState = new LingerOption(true, 0);
                    phone.Close();                 // the phone drops without a goodbye (a reset)
                    System.Threading.Thread.Sleep(50);
                    s.jdt.HostSetState("over");    // the craft is found: the lesson's "scan over" to the phone fails
                    Host.Step();
                    Assert.False(sg.camServer.clientConnected);   // the failed send let the phone go
                    using (var again = new TcpClient())   // and a phone can connect again
                    {
                        again.Connect(IPAddress.Loopback, 8885);
                        var net2 = again.GetStream();
                        net2.ReadTimeout = 5000;
                        stepUntil(() => net2.DataAvailable);
                        Assert.Equal("ServerAccept", ReadText(net2));
                    }
                }
            }
        }

        /// <summary>Lessons 3, 9 and 18: a partial read that leaves the header and 2 of the 5 bytes of a text waits for the rest.</summary>
        [Fact]
        public void C50_PartialRead()
        {
            foreach (var type in new[] { typeof(SGGameManager3.ServerForCamera), typeof(SGGameManager9.ServerForCamera), typeof(SGGameManager18.ServerForCamera) })
            {
                var server = Make(type.FullName, active: false).AddComponent(type);   // inactive: no Awake or Start, so no sockets
                var que = (System.Collections.Generic.List<byte>)type.GetField("que").GetValue(server);
                var text = Encoding.ASCII.GetBytes("hello");
                que.AddRange(BitConverter.GetBytes(text.Length));
                que.AddRange(BitConverter.GetBytes(1));
                que.AddRange(text.Take(2));
                Assert.Null(type.GetMethod("tryGetMsg").Invoke(server, null));
                que.AddRange(text.Skip(2));
                var msg = type.GetMethod("tryGetMsg").Invoke(server, null);
                Assert.Equal(1, msg.GetType().GetField("types").GetValue(msg));
                Assert.Equal(text, (byte[])msg.GetType().GetField("data").GetValue(msg));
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
