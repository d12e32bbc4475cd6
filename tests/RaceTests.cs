/*
 * Plays the race mechanics through taps, waits and teleports, and checks the player's mode by name
 * after each step. The mechanics covered are the tutorial slow motion, grabbing and swinging on
 * grips, ring launches, obstacle bounces, loopings, portals, racer looks and ranks, and coin
 * counting. Each test starts from the start screen or a started race and finds level objects with
 * FindObjectsOfType.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class RaceTests : TestBase
    {
        [Fact]
        public void Race_RunJumpTapGrabSwingReleaseFly()
        {
            Assert.True(Game.Click("PlayButton"));
            Assert.Equal("Run", Mode());
            // The tutorial starts while running, switches the mode to Fly and slows time to 0.1.
            Assert.True(WaitFor(() => UIManager.Instance.TutorialRunning, 5));
            Assert.Equal("Fly", Mode());
            Assert.Equal(0.1f, Time.timeScale, 3);
            Assert.Contains("TapToPlay", Game.Show());
            var blink = Object.FindObjectsOfType<PlayAnimationCurve>().Single().GetComponentInChildren<UnityEngine.UI.Text>();
            Game.Frame();
            // The text alpha follows EaseInOut over PingPong(Time.time, 1). For example, at
            // Time.time 1.5 PingPong gives 0.5 and the curve gives 0.5.
            Assert.Equal(AnimationCurve.EaseInOut(0, 0, 1, 1).Evaluate(Mathf.PingPong(Time.time, 1f)), blink.color.a, 3);

            Game.Press();
            Game.Release();
            // The first tap ends the tutorial and sets the time scale back to 1.
            Assert.Equal(1f, Time.timeScale);
            Game.Wait(1f);
            Assert.NotNull(Player.NearestGrip);
            Game.Press();
            Assert.Equal("Swing", Mode());
            var grip = Player.CurrentGrip;
            // After 2.4 seconds the player is still swinging and has passed the grip in z.
            Game.Wait(2.4f);
            Assert.Equal("Swing", Mode());
            Assert.True(Player.transform.position.z > grip.transform.position.z);
            Game.Release();
            Assert.NotEqual("Swing", Mode());
            // LevelProgression is private, so it is read by reflection. A fill above 0.1 shows the
            // progress bar moved during the run.
            Assert.True(UIManager.Instance.GetType().GetField("LevelProgression", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(UIManager.Instance) is UnityEngine.UI.Image bar && bar.fillAmount > 0.1f);
        }

        [Fact]
        public void Ring_LaunchesThePlayer()
        {
            StartRace();
            var ring = Object.FindObjectsOfType<Ring>().First();
            // Placed 6 units before a ring, the player must enter SpeedBoost and be invincible,
            // then return to Fly. Half a second later it must be more than 10 units above the
            // ring.
            Teleport(ring.transform.position + new Vector3(0, 0, -6));
            Assert.True(WaitFor(() => Mode() == "SpeedBoost", 2));
            Assert.True(Player.IsInvincible);
            Assert.True(WaitFor(() => Mode() == "Fly", 3));
            Game.Wait(0.5f);
            Assert.True(Player.transform.position.y > ring.transform.position.y + 10);
        }

        [Fact]
        public void Obstacle_BouncesThePlayerBack()
        {
            StartRace();
            var obstacle = Object.FindObjectsOfType<Obstacle>().First();
            // Placed 8 units before an obstacle, the player must end up at a lower z after one
            // second.
            Teleport(obstacle.transform.position + new Vector3(0, 0, -8));
            float z = Player.transform.position.z;
            Game.Wait(1f);
            Assert.True(Player.transform.position.z < z);
        }

        [Fact]
        public void Bounce_ATapJustAfterIt_KeepsThePlayerFlyingOnceTheBounceHasCarriedItOutOfReach()
        {
            StartRace();
            Game.Wait(1f);
            Assert.NotNull(Player.NearestGrip);
            // A backward bounce followed at once by a tap must carry the player out of grip range
            // within 0.3 s. The tap must then leave the player in Fly rather than Swing, and Host
            // must record no exceptions.
            Player.SetModeBounce(-Vector3.forward);
            Game.Press();
            Game.Release();
            Game.Wait(0.3f);
            Assert.Null(Player.NearestGrip);
            Assert.Equal("Fly", Mode());
            Assert.Empty(Host.Exceptions);
        }

        [Fact]
        public void Looping_HoldsThePlayerThenDetachesIt()
        {
            StartRace();
            var looping = Object.FindObjectsOfType<loopingManager>().First();
            Teleport(looping.transform.position + new Vector3(0, 0, -6));
            Assert.True(WaitFor(() => Mode() == "StaticAnim", 2));
            Assert.True(Player.isLooping);
            Assert.True(WaitFor(() => Mode() == "Fly", 3));
            Assert.False(Player.isLooping);
        }

        [Fact]
        public void Portal_TeleportsThePlayerToItsExit()
        {
            StartRace();
            var portal = Object.FindObjectsOfType<portalManager>().First();
            // A precision of 0 compares the player's z with the portal exit's z rounded to whole
            // units.
            Teleport(portal.transform.position + new Vector3(0, 0, -3));
            Assert.True(WaitFor(() => Player.isPortal, 2));
            Assert.Equal(portal.portalOut.transform.position.z, Player.transform.position.z, 0);
            Assert.True(WaitFor(() => Mode() == "Fly", 2));
        }

        [Fact]
        public void Racers_GetRandomLooksRanksFacingTheCameraAndTheCrown()
        {
            StartRace();
            Game.Wait(0.5f);
            foreach (var ai in AI.members)
            {
                var heads = ai.transform.Find("Liam/Liam/_Head");
                // Each racer has exactly one active head variant.
                Assert.Equal(1, Enumerable.Range(0, heads.childCount).Count(i => heads.GetChild(i).gameObject.activeSelf));
            }
            Assert.Equal(4, Rankings.Instance.playerRanking);
            Assert.False(Player.Crown.gameObject.activeSelf);
            var rankTexts = AI.members.Select(a => a.transform.Find("RankText")).Where(t => t.gameObject.activeSelf).ToList();
            Assert.NotEmpty(rankTexts);
            // A negative dot product means each visible rank text's forward axis points away from
            // the camera.
            Assert.All(rankTexts, t => Assert.True(Vector3.Dot(t.forward, Camera.main.transform.position - t.position) < 0));

            // The teleport puts the player 20 units ahead of the leading racer and 30 units up.
            // This must give rank 1, the crown and the first-place text.
            Teleport(new Vector3(0, 30, AI.members.Max(a => a.transform.position.z) + 20));
            Game.Frame();
            Assert.Equal(1, Rankings.Instance.playerRanking);
            Assert.True(Player.Crown.gameObject.activeSelf);
            Assert.Contains("Text=第1名", Game.Show());
        }

        [Fact]
        public void Coins_CountOneEachAndTwoWhileDoubleCoinsRun()
        {
            Coin picked = null;
            System.Action<Coin> listener = c => picked = c;
            // The listener is removed right after the pickup frame so it does not outlive this
            // test on the static event.
            Coin.OnPicked += listener;
            StartRace();
            var coin = Object.FindObjectsOfType<Coin>().First();
            Teleport(coin.transform.position);
            Game.Frame();
            Coin.OnPicked -= listener;
            Assert.Same(coin, picked);
            Assert.False(coin.gameObject.activeSelf);
            Assert.Equal(1, GameManager.Instance.collectedCoins);

            UIManager.Instance.OnclickDoubleCoin(true);
            var next = Object.FindObjectsOfType<Coin>().First();
            Teleport(next.transform.position);
            Game.Frame();
            // With double coins on, the second coin adds 2, taking the total from 1 to 3.
            Assert.Equal(3, GameManager.Instance.collectedCoins);
        }
    }
}
