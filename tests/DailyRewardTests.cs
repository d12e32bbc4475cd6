/*
 * Checks that the daily reward pays 100 coins once per day, survives a restart without paying
 * again, and pays again once the saved date is set to the day before.
 */
using Xunit;

namespace Game.Tests
{
    public class DailyRewardTests : TestBase
    {
        [Fact]
        public void DailyReward_OnceADay()
        {
            SC_DailyReward.Instance.TryShowDailyReward();
            Game.Frame();
            Assert.Contains("DailyRewardScreen", Game.Show());
            Assert.Equal(100, Save.i_Coins);
            Assert.True(Game.Click("DailyRewardOkButton"));

            SC_DailyReward.Instance.TryShowDailyReward();
            Restart();
            SC_DailyReward.Instance.TryShowDailyReward();
            Game.Frame();
            Assert.DoesNotContain("DailyRewardScreen", Game.Show());
            Assert.Equal(100, Save.i_Coins);

            // Saving yesterday's date in yyyy-MM-dd form makes the next call pay again, taking the
            // coins from 100 to 200.
            RestartWith(s => s.s_date_daily_reward = System.DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"));
            SC_DailyReward.Instance.TryShowDailyReward();
            Assert.Equal(200, Save.i_Coins);
        }
    }
}
