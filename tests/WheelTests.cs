/*
 * Tests of the wheel of fortune that follows a won race. OpenWheel restarts on level 3, races to
 * the end, collects the rewards and waits for the spin button. Before each spin,
 * AdTests.SeedSoThat seeds Unity's Random so that the next Random.Range(0, 100) draw falls in a
 * chosen band. In these tests, below 25 gives the green coins, 25 to 49 gives the yellow coins,
 * and 80 or more gives the blue reward. A spin is given 3.5 seconds to settle before its reward is
 * checked. Private wheel state is read through reflection.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class WheelTests : TestBase
    {
        /// <summary>
        /// Looked up again on each use from the wheel screen object on UIManager.
        /// </summary>
        WheelOfFortuneManager Wheel => UIManager.Instance.whellOfFortuneScreen.GetComponent<WheelOfFortuneManager>();

        void OpenWheel()
        {
            RestartWith(s => s.i_levels = 3);
            StartRace();
            ReachEnd();
            Collect();
            Assert.True(WaitFor(() => Game.Show().Contains("[SpinButton]"), 5));
        }

        /// <summary>
        /// The wheel's private randomValue, the 0 to 99 draw that picks the slice.
        /// </summary>
        int Drawn => (int)typeof(WheelOfFortuneManager).GetField("randomValue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Wheel);

        [Fact]
        public void Wheel_EveryFourthLevel_SpinsForCoins_AndSpinsAgainAfterAnAd()
        {
            OpenWheel();
            // The daily reward screen must not be open yet; it only appears once the wheel closes.
            Assert.DoesNotContain("DailyRewardScreen", Game.Show());
            AdTests.SeedSoThat(() => Random.Range(0, 100) < 25);
            int coins = Save.i_Coins;
            Assert.True(Game.Click("SpinButton"));
            Game.Wait(3.5f);
            Assert.Equal(coins + Wheel.CoinValueGreen, Save.i_Coins);

            // A second spin has to be paid for with an ad, so the seed is set between the click
            // and the watched ad.
            Assert.True(Game.Click("SpinAgainButton"));
            AdTests.SeedSoThat(() => Random.Range(0, 100) is >= 25 and < 50);
            Assert.True(Game.WatchAd());
            Game.Wait(3.5f);
            Assert.Equal(coins + Wheel.CoinValueGreen + Wheel.CoinValueYellow, Save.i_Coins);
            // Two more seconds after the second spin, the wheel has closed by itself and the daily
            // reward screen is showing.
            Game.Wait(2f);
            Assert.False(Wheel.gameObject.activeSelf);
            Assert.Contains("DailyRewardScreen", Game.Show());
        }

        [Fact]
        public void Wheel_NoThanksClosesItAfterTheFirstSpin()
        {
            OpenWheel();
            Assert.True(Game.Click("SpinButton"));
            Game.Wait(3.5f);
            // A blue spin opens the new-skin panel, which must be dismissed before NoThanksWheel
            // can be pressed.
            if (Wheel.NewSkinPanel.activeSelf) Assert.True(Game.Click("KeepSkinButton"));
            Assert.True(WaitFor(() => Game.Click("NoThanksWheel"), 3));
            Assert.False(Wheel.gameObject.activeSelf);
            Assert.Contains("DailyRewardScreen", Game.Show());
        }

        [Fact]
        public void Wheel_NotAfterALoss()
        {
            // A computer racer is moved just short of the end, so it finishes before the player
            // and the race is lost.
            RestartWith(s => s.i_levels = 4);
            StartRace();
            AI.members.First().transform.position = new Vector3(0, 30, EndZ - 1);
            Game.Wait(0.5f);
            ReachEnd();
            Collect();
            Game.Wait(3f);
            Assert.False(Wheel.gameObject.activeSelf);
        }

        [Fact]
        public void Wheel_TheSecondSpinNeverLandsOnTheFirstSlice()
        {
            OpenWheel();
            for (int i = 0; i < 8; i++)
            {
                // The screen is turned off and on again to reopen the wheel fresh before each of
                // the eight seeded draws.
                Wheel.gameObject.SetActive(false);
                Wheel.gameObject.SetActive(true);
                Random.InitState(i);
                Wheel.SelectRandomReward();
                int first = Drawn;
                Game.Wait(3.5f);
                // Declining the skin clears the panel left by a blue draw, so the second spin can
                // start.
                if (Wheel.NewSkinPanel.activeSelf) Wheel.UnlockSkin(false);
                Wheel.SuccessSpinAgain();
                int[] slices = { 0, 25, 50, 80, 100 };
                // The slice index is the number of bounds at or below the draw. A draw of 30
                // passes 0 and 25 and gives 2; a draw of 85 gives 4.
                int slice = slices.Count(s => s <= first);
                Assert.NotEqual(slice, slices.Count(s => s <= Drawn));
                Game.Wait(3.5f);
            }
        }

        [Fact]
        public void Wheel_BlueGivesAnUnownedRopeSkin_OrCoinsOnceAllAreOwned_EvenOwnedSinceTheWheelLastOpened()
        {
            OpenWheel();
            // A draw of 80 or more lands on blue, and the first time this gives an unowned rope
            // skin.
            AdTests.SeedSoThat(() => Random.Range(0, 100) >= 80);
            Assert.True(Game.Click("SpinButton"));
            Game.Wait(3.5f);
            Assert.True(Wheel.NewSkinPanel.activeSelf);
            string skin = Wheel.skinbutton.cl_buyable_item.s_unique_name;
            Assert.True(Game.Click("EquipSkinButton"));
            Assert.Contains(skin, Save.shop.li_rope_accessories);
            Assert.Equal(skin, Save.shop.s_rope_accessories);

            Wheel.gameObject.SetActive(false);
            Wheel.gameObject.SetActive(true);
            // Reopening the wheel still finds a skin to offer.
            Assert.NotNull(Wheel.skinbutton);
            // Grants every skin on store page 3, so after the next reopen none is left unowned,
            // and blue pays CoinValueBlue instead.
            foreach (var b in SC_ShopScreen.Instance.store_pages[3].skin_buttons) SC_ShopScreen.Instance.ReceiveSkin(b, false);
            Wheel.gameObject.SetActive(false);
            Wheel.gameObject.SetActive(true);
            int coins = Save.i_Coins;
            AdTests.SeedSoThat(() => Random.Range(0, 100) >= 80);
            Assert.True(Game.Click("SpinButton"));
            Game.Wait(3.5f);
            Assert.False(Wheel.NewSkinPanel.activeSelf);
            Assert.Equal(coins + Wheel.CoinValueBlue, Save.i_Coins);
        }
    }
}
