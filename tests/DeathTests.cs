/*
 * Drives the death flow: a fall past half the track pauses the game and offers a revive with a
 * ten-second timer, while a fall before half goes straight to the loss with an interstitial.
 * Revives by ad put the player back in flight, and the fourth death offers a level skip instead.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DeathTests : TestBase
    {
        void FallAt(float z)
        {
            // Puts the player at y = -21 and waits up to 2 s for CanTrigger to turn false, which
            // the tests take as the death.
            Teleport(new Vector3(0, -21, z));
            Assert.True(WaitFor(() => !Player.CanTrigger, 2));
        }

        [Fact]
        public void Death_PastHalfOffersARevive_TheTimerEndsInALoss()
        {
            StartRace();
            // 0.7 of the track is past half, so a revive is offered.
            FallAt(EndZ * 0.7f);
            Assert.True(WaitFor(() => Game.Show().Contains("[ReviveButton]"), 2));
            Assert.Equal(0f, Time.timeScale);
            Assert.Contains("Text=10秒", Game.Show());

            // 10.5 s outlasts the ten-second timer.
            Game.Wait(10.5f);
            Assert.DoesNotContain("[ReviveButton]", Game.Show());
            Assert.Equal(1f, Time.timeScale);
            Assert.True(WaitFor(() => Game.Show().Contains("DailyMissions:"), 3));
            Assert.Equal(0, Game.Interstitials);
        }

        [Fact]
        public void Death_BeforeHalf_GoesToTheLossWithAnInterstitial()
        {
            StartRace();
            // 0.3 of the track is before half, so the interstitial is already counted when the
            // fall registers.
            FallAt(EndZ * 0.3f);
            Assert.Equal(1, Game.Interstitials);
            Game.Wait(1.5f);
            Assert.DoesNotContain("[ReviveButton]", Game.Show());
            Assert.True(WaitFor(() => Game.Show().Contains("DailyMissions:"), 3));
        }

        [Fact]
        public void Death_TakesTheFieldOfViewBackFromABoost()
        {
            StartRace();
            float fov = Camera.main.fieldOfView;
            // Starts a boost's speed effect through the private PlaySpeedEffect with argument 3.
            typeof(MainCharacter).GetMethod("PlaySpeedEffect", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Player, new object[] { 3 });
            Game.Wait(0.7f);
            FallAt(EndZ * 0.7f);
            Assert.True(WaitFor(() => Camera.main.fieldOfView == fov, 1.5f));
            // 90 frames, or 1.5 s, in which the restored field of view must not move.
            for (int i = 0; i < 90; i++)
            {
                Game.Frame();
                Assert.Equal(fov, Camera.main.fieldOfView);
            }
        }

        [Fact]
        public void Death_NoThanksEndsTheRun()
        {
            StartRace();
            FallAt(EndZ * 0.7f);
            Assert.True(WaitFor(() => Game.Click("NoThanksButton"), 3));
            Assert.Equal(1f, Time.timeScale);
            Assert.True(WaitFor(() => Game.Show().Contains("DailyMissions:"), 3));
        }

        [Fact]
        public void Death_WatchedAdsRevive_TheFourthDeathOffersToSkipTheLevel()
        {
            StartRace();
            for (int death = 1; death <= 3; death++)
            {
                FallAt(EndZ * 0.7f);
                Assert.True(WaitFor(() => Game.Click("ReviveButton"), 2));
                Assert.True(Game.WatchAd());
                Assert.True(Player.CanTrigger);
                Assert.Equal("Fly", Mode());
                // After each revive the player flies between 100 and 102 units above the ground.
                Assert.InRange(Player.transform.position.y, Ground.Instance.transform.position.y + 100, Ground.Instance.transform.position.y + 102);
            }
            FallAt(EndZ * 0.7f);
            Assert.True(WaitFor(() => Game.Click("SkipButton"), 2));
            Assert.True(Game.WatchAd());
            // Skipping the level by ad raises the level from 1 to 2.
            Assert.Equal(2, Save.i_levels);
            Game.Wait(1f);
            Assert.Contains("RaceText=关卡 2", Game.Show());
        }
    }
}
