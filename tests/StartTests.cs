/*
 * Tests of the start screen and the coins HUD, each reading the screen through the text that
 * Game.Show returns. Most tests first call RestartWith, which writes the save, restarts the
 * session on it and waits a second, so that the start screen is built from those values. The
 * theory calls UpdateCoinsHud directly and checks only the HUD's formatting.
 */
using System.Linq;
using GameAnalyticsSDK;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StartTests : TestBase
    {
        [Fact]
        public void Start_ShowsLevelCoinsAndWheelCountFromTheSave()
        {
            // 1500 coins must show as 1.5K, and level 3 must give a wheel count of 3/4.
            RestartWith(s => { s.i_levels = 3; s.i_Coins = 1500; });

            string screen = Game.Show();
            Assert.Contains("RaceText=关卡 3", screen);
            Assert.Contains("CoinsCount=1.5K", screen);
            Assert.Contains("Text=3/4", screen);
            Assert.Contains("[PlayButton]", screen);
        }

        [Fact]
        public void Start_ShownAgainSoon_PopsTheWheelCountOnceAfterTheLastShow()
        {
            // The test watches the parent object's active flag, not the text, because the whole
            // counter is hidden and shown again.
            var wheelCount = UIManager.Instance.txt_WheelCountStartScreen.transform.parent.gameObject;
            Assert.True(Game.Click("ShopButton"));
            Assert.True(Game.Click("CloseShopButton"));
            Game.Wait(0.3f);
            Assert.True(Game.Click("ShopButton"));
            Assert.True(Game.Click("CloseShopButton"));
            Game.Wait(0.3f);
            // After the second return to the start screen, the counter is still hidden 0.3 seconds
            // later and back after one more second.
            Assert.False(wheelCount.activeSelf);
            Game.Wait(1f);
            Assert.True(wheelCount.activeSelf);
            Assert.Contains("Text=1/4", Game.Show());
        }

        [Fact]
        public void Start_TheSessionReportsAWaitWithoutSeconds_AndGoesOn()
        {
            // The session must accept "wait" with no seconds, or with a word instead of a number,
            // without failing, as it does with a plain number.
            Assert.True(Game.Run("wait"));
            Assert.True(Game.Run("wait soon"));
            Assert.True(Game.Run("wait 0.5"));
        }

        [Fact]
        public void Start_InitialisesAnalyticsOnConsent_AndAPromotionClosedLaterLoadsNothingAgain()
        {
            // Initialized is static, so it is cleared through reflection to make this restart the
            // one that sets it.
            typeof(GameAnalytics).GetProperty("Initialized").SetValue(null, false);
            RestartWith(s => s.b_gdpr_accepted = true);
            Assert.True(GameAnalytics.Initialized);

            var player = Player;
            // Single also asserts that exactly one Loader exists.
            Object.FindObjectsOfType<Loader>().Single().OnPromotionClosed();
            Game.Wait(0.5f);
            // The player is still the same instance, so the late promotion close loaded nothing
            // again.
            Assert.Same(player, Player);
        }

        /// <summary>
        /// Values are rounded to four significant digits: 12345 shows as 12.35K and 123456 as
        /// 123.5K.
        /// </summary>
        [Theory]
        [InlineData(999, "999")]
        [InlineData(12345, "12.35K")]
        [InlineData(123456, "123.5K")]
        [InlineData(2500000, "2.5M")]
        public void CoinsHud_FormatsThousandsAndMillions(int coins, string shown)
        {
            UIManager.Instance.UpdateCoinsHud(coins);
            Assert.Contains("CoinsCount=" + shown, Game.Show());
        }
    }
}
