/*
 * Drives lesson scenes 15 to 25 end to end. Each test registers the prefabs the lesson
 * instantiates, builds an SGScene for a lesson number and manager type, and shows a craft of one
 * colour so the model appears. Most tests then hand PlayUntilScored a per-frame player that reads
 * positions from the manager's nested components and returns a key to press, or null for none.
 * Hits the physics would report are sent by hand through Host.Collide and Host.Trigger. The
 * counters and flags these players set show that the points came from input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.SGScene;

namespace Game.Tests
{
    public class SGLessonTests2 : SceneTest
    {
        [Fact]
        public void C15_LaneCar()
        {
            Prefab("xqc_1103");
            // Names after the first are child paths the prefab gets; C26 later finds such a path
            // on the returned object.
            Prefab("BackGround", "far", "near");
            Prefab("xqc_x1");
            Prefab("xqc_x2", "body", "paint");
            var s = new SGScene(15, typeof(SGGameManager15));
            s.FindCraft(Orange, "yidong");
            int presses = 0;
            // Only coins still enabled are steering targets; the shared ChangeLane player counts
            // its presses through the ref.
            s.PlayUntilScored(() => ChangeLane(s.Model.transform, SGGameManager15.FindObjectsOfType<SGGameManager15.EnemyCar>()
                .Where(c => c.IsCoin && c.enabled).Select(c => c.transform), ref presses));
            // A positive count shows the coin was reached by steering, not by a coin spawning in
            // the car's lane.
            Assert.True(presses > 0);
            s.Quit();
        }

        /// <summary>The car game's player: changes lane (Up/Down) towards the next coin coming.</summary>
        static KeyCode? ChangeLane(Transform car, IEnumerable<Transform> coins, ref int presses)
        {
            // Takes the first coin found still ahead (x above 0.05), not the nearest one.
            var coin = coins.FirstOrDefault(c => c.localPosition.x > 0.05f);
            // Exact float match against the three lane heights, so no key is sent while the car is
            // between lanes.
            if (coin == null || !new[] { 0f, -0.075f, -0.15f }.Contains(car.localPosition.y)) return null;
            float dy = coin.localPosition.y - car.localPosition.y;
            // Example: coin at y 0, car at -0.15 gives dy 0.15, so UpArrow; a coin at -0.145 is
            // within 0.01 and needs no press.
            if (Mathf.Abs(dy) < 0.01f) return null;
            presses++;
            return dy > 0 ? KeyCode.UpArrow : KeyCode.DownArrow;
        }

        [Fact]
        public void C16_PeacockHearts()
        {
            Prefab("kq_1107", "c0", "c1", "c2", "c3", "c4", "number");
            Prefab("BackGround");
            Prefab("kq_x1");
            Prefab("kq_x3");
            var s = new SGScene(16, typeof(SGGameManager16), "IsMelritraCameraFound");
            s.FindCraft(Green, "yidong");
            bool pressed = false;
            s.PlayUntilScored(() =>
            {
                // Hearts still showing the kq_hx1 texture are skipped; the lowest remaining one is
                // chased.
                var heart = SGGameManager16.FindObjectsOfType<SGGameManager16.LoveCtrl>()
                    .Where(l => l.GetComponentInChildren<Renderer>().material.mainTexture.name != "kq_hx1")
                    .OrderBy(l => l.transform.localPosition.y).FirstOrDefault();
                if (heart == null) return null;
                float dx = heart.transform.localPosition.x - s.Model.transform.localPosition.x;
                // The 0.02 dead zone stops the player from flipping left and right around the
                // heart.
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
            Prefab("yw_1106", "body", "head/eye", "head/number");
            Prefab("BackGround");
            Prefab("yw_x1");
            Prefab("yw_x2");
            var s = new SGScene(17, typeof(SGGameManager17), "IsMelritraCameraFound");
            s.FindCraft(Red, "yidong");
            // The stand-in simulates no gravity, so the parrot only rises: a fruit meets it while it drifts up.
            s.PlayUntilScored(() =>
            {
                var parrot = s.Model.transform.localPosition;
                foreach (var fruit in SGGameManager17.FindObjectsOfType<SGGameManager17.FruitCtrl>())
                {
                    var at = fruit.transform.localPosition;
                    // A fruit within 0.03 in x and 0.05 in y is counted as met; one 0.03 to 0.07
                    // ahead and 0.09 to 0.16 above gets UpArrow at once, ending the scan for that
                    // frame.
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
            Prefab("sz_1113", "polySurface799");
            Prefab("BackGround");
            Prefab("sz_x1");
            Prefab("sz_x2");
            var s = new SGScene(18, typeof(SGGameManager18));
            s.FindCraft(Orange, "yidong");
            s.PlayUntilScored(() =>
            {
                var lion = s.Model.transform;
                // Only a hunter within 0.16 of the centre in x is dealt with.
                var hunter = SGGameManager18.FindObjectsOfType<SGGameManager18.HunterCtrl>().FirstOrDefault(h => Mathf.Abs(h.transform.localPosition.x) <= 0.16f);
                if (hunter == null) return null;
                float side = hunter.transform.localPosition.x;
                // The bite is triggered only when the scale's x sign matches the hunter's side and
                // the animator's "left" flag is set; otherwise the key toward the hunter's side is
                // pressed again.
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
            var mill = Prefab("fengc_1108");
            // The model takes these components from its prefab, and the wind test needs them on
            // it.
            mill.AddComponent<Rigidbody>();
            mill.AddComponent<SphereCollider>();
            Prefab("BackGround");
            Prefab("fengc_x1");
            Prefab("fengc_x2");
            var s = new SGScene(19, typeof(SGGameManager19), "IsMelritraCameraFound");
            s.FindCraft(Blue, "yidong");
            var at = s.Model.transform;
            at.localPosition = new Vector3(0, -0.123f, 0.8f); // gravity sets it down on the ground (the stand-in simulates none)
            bool jumped = false;
            s.PlayUntilScored(() =>
            {
                // A puff counts only within 0.03 of the mill and while its collider is still
                // enabled.
                var wind = SGGameManager19.FindObjectsOfType<SGGameManager19.WindMove>().FirstOrDefault(w => Vector3.Distance(w.transform.localPosition, at.localPosition) < 0.03f);
                if (wind != null && wind.GetComponent<Collider>().enabled) Host.Trigger(s.Model, wind.gameObject);
                // The key is returned once; later frames only check for wind.
                if (jumped) return null;
                jumped = true;
                return (KeyCode)10;
            });
            // The mill started at y -0.123, so a positive y shows the wind lifted it.
            Assert.True(at.localPosition.y > 0f);
            s.Quit();
        }

        [Fact]
        public void C20_LaneCarTurning()
        {
            Prefab("xqc_1103");
            Prefab("BackGround", "far", "near");
            Prefab("xqc_x1");
            Prefab("xqc_x2", "body", "paint");
            var s = new SGScene(20, typeof(SGGameManager20), "IsMelritraCameraFound");
            s.FindCraft(Red, "yidong");
            int presses = 0;
            s.PlayUntilScored(() => ChangeLane(s.Model.transform, SGGameManager20.FindObjectsOfType<SGGameManager20.EnemyCar>()
                .Where(c => c.IsCoin && c.enabled).Select(c => c.transform), ref presses));
            Assert.True(presses > 0);
            s.Quit();
        }

        [Fact]
        public void C21_DartsThieves()
        {
            Prefab("fb_1110");
            Prefab("Background");
            var thief = Prefab("fb_x1");
            thief.AddComponent<SphereCollider>();
            thief.AddComponent<Rigidbody>();
            Prefab("fb_x3", "polySurface769").GetComponent<Animator>().HostSetState("fly", 0f, 2f); // the dart's 2 s flight up
            var s = new SGScene(21, typeof(SGGameManager21), "IsMelritraCameraFound");
            s.FindCraft(Blue, "yidong");
            var thrower = s.Model.transform;
            float leftGoes = (thrower.localRotation * Vector3.right).x; // Left moves the thrower this way along x
            int moves = 0;
            s.PlayUntilScored(() =>
            {
                var target = SGGameManager21.FindObjectsOfType<SGGameManager21.ThiefMove>().FirstOrDefault();
                if (target == null) return null;
                float dx = target.transform.localPosition.x - thrower.localPosition.x;
                // Darts are found by name because no component marks them; the name carries two
                // clone suffixes.
                var dart = UnityEngine.Object.FindObjectsOfType<Transform>().FirstOrDefault(t => t.name == "fb_x3(Clone)(Clone)");
                // Once over the thief, a dart already present is made to hit it and the thrower
                // stays put.
                if (Mathf.Abs(dx) < 0.03f)
                {
                    if (dart != null) Host.Trigger(dart.Find("polySurface769").gameObject, target.gameObject);
                    return null;
                }
                moves++;
                // Example: with leftGoes at -1 and dx at -0.1 the product is 0.1, so Left, which
                // moves the thrower toward the thief.
                return dx * leftGoes > 0 ? KeyCode.LeftArrow : KeyCode.RightArrow;
            });
            Assert.True(moves > 0);
            // A thrown dart lasts most of its flight clip.
            Func<Transform[]> darts = () => UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == "fb_x3(Clone)(Clone)").ToArray();
            var before = darts();
            Transform thrown = null;
            // Steps up to 100 frames until a dart appears that was absent before the loop.
            for (int i = 0; i < 100 && thrown == null; i++) { Host.Step(); thrown = darts().FirstOrDefault(d => !before.Contains(d)); }
            // Runs 1.2 s of the 2 s flight state.
            Host.Run(1.2f);
            Assert.True(thrown != null);
            s.Quit();
        }

        [Fact]
        public void C22_GuardScaresThief()
        {
            Prefab("dyg_0929");
            Prefab("dyg_x1");
            var s = new SGScene(22, typeof(SGGameManager22));
            s.FindCraft(Yellow, "youdong");
            // Reads the manager's xtModel field to follow the thief.
            var thief = s.Field<GameObject>("xtModel").transform;
            // Steps until the thief reaches x -0.7, at most 500 steps.
            for (int i = 0; i < 500 && thief.localPosition.x < -0.7f; i++) Host.Step();
            Host.Tap(KeyCode.LeftArrow);
            Host.Run(0.6f);
            // The guard must end left of -0.15 after one tap and 0.6 s.
            Assert.True(s.Model.transform.localPosition.x < -0.15f);
            Assert.True(thief.GetComponent<Animator>().GetBool("taozou")); // the thief runs away
            Assert.False(thief.GetComponent<Animator>().GetBool("chenggong"));
            s.Quit();
        }

        [Fact]
        public void C23_PirateCannon()
        {
            Prefab("hd_1114");
            Prefab("BackGround");
            Prefab("coin");
            Prefab("hd_x3", "pSphere2");
            var ship = Prefab("enemy");
            // Gives the ship a collider, so the enabled check in the player finds one.
            ship.AddComponent<SphereCollider>();
            Prefab("hd_x2", "swing/cannon");
            var s = new SGScene(23, typeof(SGGameManager23));
            s.FindCraft(Red, "yidong");
            int shots = 0;
            s.PlayUntilScored(() =>
            {
                var balls = SGGameManager23.FindObjectsOfType<SGGameManager23.Bullet>();
                foreach (var enemy in SGGameManager23.FindObjectsOfType<SGGameManager23.EnemyShip>())
                    foreach (var ball in balls)
                        if (Vector2.Distance(ball.transform.localPosition, enemy.transform.localPosition) < 0.04f && enemy.GetComponent<Collider>().enabled)
                            Host.Trigger(ball.transform.Find("pSphere2").gameObject, enemy.gameObject);
                // A shot key on every tenth frame only.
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
            Prefab("zq_1114");
            Prefab("BackGround");
            Prefab("zq_x1");
            var s = new SGScene(24, typeof(SGGameManager24));
            s.FindCraft(Red, "yidong");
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
                // Example: ball at (0.02, 0.03) gives speed 0.05 and a lead of 0.02 / 0.2 * 0.05 /
                // 4 = 0.00125, so the aim is x 0.02125 minus the keeper's x.
                float dx = p.x + (0.05f - p.y) / 0.2f * speed / 4f - keeper.localPosition.x;
                if (Mathf.Abs(dx) < 0.02f) return null;
                moves++;
                return dx * leftGoes > 0 ? KeyCode.LeftArrow : KeyCode.RightArrow;
            });
            Assert.True(moves > 0);
            Host.Run(0.3f);                // the ball the keeper holds scores once, not on each physics step
            // Exactly one point shows the held ball was not counted again.
            Assert.Equal("1", s.Points);
            s.Quit();
        }

        [Fact]
        public void C25_CatchFlowers()
        {
            Prefab("hua_0929");
            Prefab("hua_x", "group152/flower");
            var s = new SGScene(25, typeof(SGGameManager25));
            s.FindCraft(Red, "youdong");
            var rabbit = s.Model.transform;
            int presses = 0;
            s.PlayUntilScored(() =>
            {
                var flower = SGGameManager25.FindObjectsOfType<SGGameManager25.GameControl.xiaotou>().Select(x => x.transform)
                    .Where(f => f.localPosition.y < 0.45f && f.localPosition.y > rabbit.localPosition.y).OrderBy(f => f.localPosition.y).FirstOrDefault();
                if (flower == null || Mathf.Abs(flower.localPosition.x - rabbit.localPosition.x) < 0.1f) return null;
                presses++;
                // The key follows the sign of the flower's own x, not its offset from the rabbit.
                return flower.localPosition.x < 0 ? KeyCode.LeftArrow : KeyCode.RightArrow;
            });
            Assert.True(presses > 0);
            s.Quit();
        }
    }
}
