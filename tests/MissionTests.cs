/*
 * Tests daily missions. RestartWithMissions restarts with 500 coins and the given mission ids
 * stored for a day number. The tests then drive races, the shop and the missions screen, and read
 * progress from Save.missionsProgression. Handlers uses reflection to count subscribers of a
 * private static event, giving 0 when it is null. This detects handlers left over from earlier
 * scenes.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class MissionTests : TestBase
    {
        /// <summary>
        /// The 500 starting coins are the base for the reward checks, which expect 550 after one
        /// completed mission.
        /// </summary>
        void RestartWithMissions(int day, params int[] ids) => RestartWith(s =>
        {
            s.i_Coins = 500;
            SetMissions(s, day, ids);
        });

        static SC_SaveManager.MissionSave[] Saved => Save.missionsProgression.missionsArray;

        static int Handlers(Type type, string name) =>
            ((Delegate)type.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))?.GetInvocationList().Length ?? 0;

        [Fact]
        public void Restart_LeavesNoHandlerOfTheOldScenes_SoACoinMovesOnlyTheNewMissions()
        {
            RestartWithMissions(DayNumber(DateTime.Today), 1, 5, 10);
            // Subscriber counts are taken after the first restart. They are compared after a
            // second restart that swaps mission 1 for mission 3.
            int picked = Handlers(typeof(Coin), "OnPicked"), pickups = Handlers(typeof(GameManager), "OnCoinPickupOccured");
            RestartWithMissions(DayNumber(DateTime.Today), 3, 5, 10);
            // Coin.OnPicked must lose exactly one subscriber and GameManager's pickup event must
            // keep its count. The rewarded-video closed event must have a single handler, so
            // restarts do not stack handlers.
            Assert.Equal((picked - 1, pickups), (Handlers(typeof(Coin), "OnPicked"), Handlers(typeof(GameManager), "OnCoinPickupOccured")));
            Assert.Single(IronSourceEvents.onRewardedVideoAdClosedEvent.GetInvocationList());

            StartRace();
            Teleport(UnityEngine.Object.FindObjectsOfType<Coin>().First().transform.position);
            Game.Frame();
            Assert.Equal(1, GameManager.Instance.collectedCoins);
            // The coin counts once in GameManager. The first saved mission, now id 3, stays at 0,
            // so no handler from the old scene moves it.
            Assert.Equal(0, Saved[0].i_lastSavedProgression);
        }

        [Fact]
        public void Missions_ThreeADay_ProgressFromTheRace_RewardedOnceOnCompletion()
        {
            RestartWithMissions(DayNumber(DateTime.Today), 0, 1, 10);
            Assert.True(Game.Click("MissionsButtonImage"));
            Game.Wait(1f);
            string screen = Game.Show();
            Assert.Contains("Name=到达终点1次", screen);
            Assert.Contains("Name=收集150枚金币", screen);
            Assert.Contains("Name=开始6场比赛", screen);
            // The subtitle shows the hours left in the day as 23 minus the current hour, with two
            // digits; at 20:xx it reads 03.
            Assert.Contains(string.Format("Subtitle={0:00}小时", 23 - DateTime.Now.Hour), screen);
            Assert.True(Game.Click("MissionsOkButton"));

            StartRace();
            Teleport(UnityEngine.Object.FindObjectsOfType<Coin>().First().transform.position);
            Game.Frame();
            ReachEnd();
            Assert.True(WaitFor(() => Game.Show().Contains("DailyMissions:"), 5));
            Game.Wait(1.5f);
            // Mission 1, the coin count, is left out because its value depends on pickups. Of the
            // others, the first is completed at 1 and the second is at 1 but not completed.
            Assert.Equal(new[] { (1, true), (1, false) }, Saved.Where(m => m.i_missionID != 1).Select(m => (m.i_lastSavedProgression, m.b_missionCompleted)));
            int coins = Saved[1].i_lastSavedProgression;
            Assert.InRange(coins, 1, GameManager.Instance.collectedCoins);
            // Exactly one completion reward of 50 was paid, taking the coins from 500 to 550.
            Assert.Equal(550, Save.i_Coins);
            Assert.Contains("Progress=" + coins + "/150", Game.Show());

            Assert.True(Game.Click("MissionsNextButton"));
            // Reopening the missions screen must not pay the completed mission again, so the coins
            // stay at 550.
            SC_DailyMission.instance.OpenDailyMissionsButton();
            Game.Wait(1.5f);
            Assert.Equal(550, Save.i_Coins);
        }

        [Fact]
        public void Missions_AreKeptTheSameDay_AndNewOnAnotherDay_EvenTheSameDayOfAnotherMonth()
        {
            RestartWithMissions(DayNumber(DateTime.Today), 2, 3, 5);
            // Progress is written to the second saved mission and saved. After a same-day Restart
            // it must be loaded into that mission's runtime i_CurrentProgression.
            Saved[1].i_lastSavedProgression = 7;
            SC_SaveManager.Save();
            Restart();
            Assert.Equal(new[] { 2, 3, 5 }, Saved.Select(m => m.i_missionID));
            Assert.Equal(7, SC_DailyMission.instance.li_Sc_Missions[1].currentMission.i_CurrentProgression);

            // A day number from one month earlier can match today's day of the month. The missions
            // must still be replaced, with today's day number, three distinct ids, zero progress
            // and difficulties 0, 1, 2.
            RestartWithMissions(DayNumber(DateTime.Today.AddMonths(-1)), 2, 3, 5);
            Assert.Equal(DayNumber(DateTime.Today), Save.missionsProgression.i_DayOfLastMissionStart);
            Assert.Equal(3, Saved.Select(m => m.i_missionID).Distinct().Count());
            Assert.All(Saved, m => Assert.Equal(0, m.i_lastSavedProgression));
            Assert.Equal(new[] { 0, 1, 2 }, SC_DailyMission.instance.li_Sc_Missions.Select(m => m.currentMission.i_CurrentDifficulty));
        }

        [Fact]
        public void Missions_CountGripsBouncesAndCannons()
        {
            RestartWithMissions(DayNumber(DateTime.Today), 3, 2, 5);
            StartRace();
            Game.Wait(1f);
            // The press and release aim at a grip, the teleport 8 units before an obstacle at a
            // bounce, and the teleport to a Ring at the third mission. Every mission must then
            // have progress above 0.
            Game.Press();
            Game.Release();
            var obstacle = UnityEngine.Object.FindObjectsOfType<Obstacle>().First();
            Teleport(obstacle.transform.position + new Vector3(0, 0, -8));
            Game.Wait(1f);
            Teleport(UnityEngine.Object.FindObjectsOfType<Ring>().First().transform.position);
            Game.Wait(1f);
            Assert.All(Saved, m => Assert.True(m.i_lastSavedProgression > 0));
        }

        [Fact]
        public void Missions_CountDistanceOnDeath_RacesAndBoughtSkins()
        {
            RestartWithMissions(DayNumber(DateTime.Today), 4, 10, 9);
            Assert.True(Game.Click("ShopButton"));
            Assert.True(Game.Click("UnlockButton"));
            Game.Wait(6f);
            Assert.True(Game.Click("CloseShopButton"));
            StartRace();
            // Dropping the player to y -21 at z 100 during the race must record 100 for the
            // distance mission. The bought skin and the started race each record 1.
            Teleport(new Vector3(0, -21, 100));
            Game.Frame();
            Assert.Equal(new[] { 100, 1, 1 }, Saved.Select(m => m.i_lastSavedProgression));
        }
    }
}
