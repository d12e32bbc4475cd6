/*
 * Runs each rewarded-video path from end to end: a button click makes the activity ask for a
 * video, WatchAd delivers the reward message, and the test then checks the coins, the flags and
 * the screen text. The multiplier test picks a Random seed so that the draw lands in a chosen
 * range.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class AdTests : TestBase
    {
        [Fact]
        public void DoubleCoins_RunTenMinutesAndAreKeptAcrossARestart()
        {
            // The click makes the activity ask for video "2", which Session maps to
            // StartScreenDoubleCoinGain.
            Assert.True(Game.Click("ButtonWatchToDouble"));
            Assert.Equal("2", Game.PendingVideo);
            Assert.True(Game.WatchAd());
            Assert.True(UIManager.Instance.isDouble);
            Assert.DoesNotContain("[ButtonWatchToDouble]", Game.Show());
            // "09:5" matches 09:50 to 09:59, so the countdown has only just started from ten
            // minutes.
            Assert.Contains("TextChrono=09:5", Game.Show());

            Restart();
            Assert.True(UIManager.Instance.isDouble);
            Assert.DoesNotContain("[ButtonWatchToDouble]", Game.Show());

            // A timestamp eleven minutes old is outside the ten-minute window, so double coins are
            // off after the restart.
            RestartWith(s => s.s_date_double_coin = System.DateTime.Now.AddMinutes(-11).ToString());
            Assert.False(UIManager.Instance.isDouble);
        }

        [Fact]
        public void Multiply_MultipliesTheCollectedCoinsByTheDrawnMultiplier()
        {
            StartRace();
            ReachEnd();
            Assert.True(WaitFor(() => Game.Click("MissionsNextButton"), 10));
            Assert.True(WaitFor(() => Game.Click("MultiplyButton"), 10));
            int collected = GameManager.Instance.collectedCoins;
            Assert.True(Game.WatchAd());
            // For example, 40 collected coins with a multiplier of 3 save 120.
            Assert.Equal(collected * MultiplyCoinEarn.Multiplier, Save.i_Coins);
        }

        [Fact]
        public void EarnCoins_Gives250()
        {
            Assert.True(Game.Click("ShopButton"));
            Assert.True(Game.Click("EarnCoinsButton"));
            Assert.True(Game.WatchAd());
            Assert.Equal(250, Save.i_Coins);
            // The shown coin count catches up with the saved count within 1.5 s (90 frames).
            Game.Wait(1.5f);
            Assert.Equal(250, GameManager.Instance.currentCoins);
        }

        [Theory]
        [InlineData(0f, 0.7f, 2)]
        [InlineData(0.7f, 0.9f, 3)]
        [InlineData(0.9f, 1f, 5)]
        public void Multiplier_IsDrawnByItsLuck(float from, float to, int multiplier)
        {
            // Each case draws a value from its range: below 0.7 gives 2, from 0.7 to 0.9 gives 3,
            // and 0.9 or more gives 5.
            SeedSoThat(() => { float v = Random.value; return v >= from && v < to; });
            MultiplyCoinEarn.RandomMultiplier();
            Assert.Equal(multiplier, MultiplyCoinEarn.Multiplier);
            var number = (UnityEngine.UI.Text)typeof(MultiplyCoinEarn).GetField("TxtMultiplyNumber", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(MultiplyCoinEarn.instance);
            Assert.Equal("X" + multiplier, number.text);
        }

        /// <summary>Seeds Random so that its next draw passes the check.</summary>
        internal static void SeedSoThat(System.Func<bool> draw)
        {
            // Tries seeds 1, 2, 3 and so on; it seeds again after the check, so the value the
            // check drew is drawn again by the code under test. The loop has no other exit.
            for (int seed = 1; ; seed++)
            {
                Random.InitState(seed);
                bool passes = draw();
                Random.InitState(seed);
                if (passes) return;
            }
        }
    }
}
