/*
 * Checks the end of a race: a win keeps the long jump, writes the raised level and the coins to
 * save.json, counts up the coins and starts the next level. Finishing behind a racer keeps the
 * level, the long-jump text keeps blinking after a long frame, and the rate popup depends on the
 * level reached.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class FinishTests : TestBase
    {
        [Fact]
        public void Finish_FirstToTheEndWins_LongJumpIsKept_CollectSavesAndRaisesTheLevel()
        {
            StartRace();
            ReachEnd();
            Assert.True(Player.IsVictory);
            Assert.True(Save.i_LongJump > 0);
            Assert.True(WaitFor(() => Game.Show().Contains("DailyMissions:"), 5));

            Assert.True(WaitFor(() => Game.Click("MissionsNextButton"), 10));
            Assert.True(WaitFor(() => Game.Show().Contains("[CollectButton]"), 10));
            string end = Game.Show();
            Assert.Contains("EndText=冠军！", end);
            Assert.Contains("JumpText=新纪录！", end);
            int collected = GameManager.Instance.collectedCoins;
            Assert.Contains("CollectedCoins=" + collected, end);

            Assert.True(Game.Click("CollectButton"));
            // Reads the file on disk, so the test checks what was written there and not only the
            // state in memory.
            var saved = JsonUtility.FromJson<SC_SaveManager.SaveContainer>(File.ReadAllText(Path.Combine(DataPath, "save.json")));
            Assert.Equal(2, saved.i_levels);
            Assert.Equal(collected, saved.i_Coins);
            // 1.2 s for the coin counter to finish, then 2 s more for the next level to begin.
            Game.Wait(1.2f);
            Assert.Equal(collected, GameManager.Instance.currentCoins);
            Game.Wait(2f);
            Assert.Contains("RaceText=关卡 2", Game.Show());
            Assert.Equal("Wait", Mode());
            Assert.Equal(Player.startPosition, Player.transform.position);
        }

        [Fact]
        public void LongJump_TheCurrentDistanceBlinks_EvenAfterALongFrame()
        {
            StartRace();
            ReachEnd();
            var text = Object.FindObjectsOfType<SC_text_highscore>().Single().GetComponent<UnityEngine.UI.Text>();
            // A one-second frame comes first; the 60 frames after it must keep the alpha between 0
            // and 1 and still swing by more than 0.9.
            Host.Frame(1f);
            var alphas = Enumerable.Range(0, 60).Select(_ => { Game.Frame(); return text.color.a; }).ToList();
            Assert.All(alphas, a => Assert.InRange(a, 0f, 1f));
            Assert.True(alphas.Max() - alphas.Min() > 0.9f);
        }

        [Fact]
        public void Finish_AfterARacer_LosesAndKeepsTheLevel()
        {
            StartRace();
            var racer = AI.members.First();
            // Puts the first AI racer 30 up and one unit short of the end, so it finishes before
            // the player.
            racer.transform.position = new Vector3(0, 30, EndZ - 1);
            Assert.True(WaitFor(() => racer.HasFinished, 2));
            ReachEnd();
            Assert.False(Player.IsVictory);
            Assert.True(WaitFor(() => Game.Click("MissionsNextButton"), 10));
            Assert.Contains("EndText=第2名", Game.Show());
            Assert.True(WaitFor(() => Game.Click("CollectButton"), 10));
            Game.Wait(3f);
            // A loss keeps the level at 1.
            Assert.Equal(1, Save.i_levels);
        }

        [Theory]
        [InlineData(4, true)]
        [InlineData(5, false)]
        public void RatePopup_ShowsAfterTheWinThatReachesLevelFive(int level, bool popup)
        {
            // A win raises the level by one, so 4 reaches 5 and shows the popup, while 5 reaches 6
            // and does not.
            RestartWith(s => s.i_levels = level);
            StartRace();
            ReachEnd();
            Collect();
            Game.Wait(3f);
            Assert.Equal(popup, Game.Show().Contains("RatePopup:"));
        }
    }
}
