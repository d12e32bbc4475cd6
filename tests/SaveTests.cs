/*
 * Checks that progress written to save.json is read back after a restart, and that a missing file
 * gives first-launch defaults. The first test collects the expected values, then compares them
 * after Restart with both the save data and the UI texts.
 */
using System.IO;
using Xunit;

namespace Game.Tests
{
    public class SaveTests : TestBase
    {
        [Fact]
        public void Save_AllProgressSurvivesARestart()
        {
            // Buying a skin, finishing and collecting changes the coins, level, long jump and
            // clothes, so every saved field checked below differs from its default.
            RestartWith(s => s.i_Coins = 1000);
            Assert.True(Game.Click("ShopButton"));
            Assert.True(Game.Click("UnlockButton"));
            Game.Wait(6f);
            Assert.True(Game.Click("CloseShopButton"));
            string clothes = Save.shop.s_normal_clothes;
            StartRace();
            ReachEnd();
            Collect();
            Game.Wait(3f);
            int coins = Save.i_Coins, jump = Save.i_LongJump;

            Restart();
            Assert.Equal(2, Save.i_levels);
            Assert.Equal(coins, GameManager.Instance.currentCoins);
            Assert.Equal(jump, Save.i_LongJump);
            Assert.Equal(clothes, Save.shop.s_normal_clothes);
            Assert.True(Player.transform.Find("Liam/Clothes/" + clothes).gameObject.activeSelf);
            Assert.Contains("RaceText=关卡 2", Game.Show());
            Assert.Contains("RecordLine: Text=" + jump, Game.Show());
        }

        [Fact]
        public void Save_AMissingFileGivesTheFirstLaunchDefaults()
        {
            // Deleting save.json makes the next Restart start from defaults.
            File.Delete(Path.Combine(DataPath, "save.json"));
            Restart();
            Assert.Equal(1, Save.i_levels);
            Assert.Equal(0, Save.i_Coins);
            Assert.True(Save.b_soundsOn && Save.b_vibrationsOn);
            // b_isFirstLaunch is already false after that first start and is written to the
            // rebuilt file as false, so the next start is not treated as a first launch.
            Assert.False(Save.b_isFirstLaunch);
            Assert.Equal(new[] { "Liam_Tshirt", "Liam_Hair", "noir_defaut", "Hip Hop Dancing (1)" },
                new[] { Save.shop.s_normal_clothes, Save.shop.s_head_accessory, Save.shop.s_rope_accessories, Save.shop.s_dances });
            Assert.Contains("\"b_isFirstLaunch\": false", File.ReadAllText(Path.Combine(DataPath, "save.json")));
        }
    }
}
