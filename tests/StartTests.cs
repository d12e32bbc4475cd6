using Xunit;

namespace Game.Tests
{
    public class StartTests : TestBase
    {
        [Fact]
        public void Start_ShowsLevelCoinsAndWheelCountFromTheSave()
        {
            Save.i_levels = 3;
            Save.i_Coins = 1500;
            SC_SaveManager.Save();
            Restart();

            string screen = Game.Show();
            Assert.Contains("RaceText=关卡 3", screen);
            Assert.Contains("CoinsCount=1.5K", screen);
            Assert.Contains("Text=3/4", screen);
        }
    }
}
