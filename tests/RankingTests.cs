/*
 * Builds rank cases by hand and checks Rankings after each frame. With the player at z 200, one
 * racer finished, one ahead at 300 and one behind at 100, the player is third. Killing the racer
 * ahead makes the player second. Setting CanTrigger to false and moving the dead racer to z 150
 * makes the player third again.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class RankingTests : TestBase
    {
        [Fact]
        public void Rank_CountsFinishedRacers_ThoseAhead_AndWhileDeadTheDeadAhead()
        {
            StartRace();
            var racers = AI.members.OrderBy(a => a.name).ToArray();
            Teleport(new Vector3(0, 30, 200));
            racers[0].HasFinished = true;
            racers[1].transform.position = new Vector3(0, 40, 300);
            racers[2].transform.position = new Vector3(0, 40, 100);
            Game.Frame();
            Assert.Equal(3, Rankings.Instance.playerRanking);
            Assert.Contains("Text=第3名", Game.Show());
            Assert.False(Player.Crown.gameObject.activeSelf);

            racers[1].Die();
            Game.Frame();
            Assert.Equal(2, Rankings.Instance.playerRanking);

            Player.CanTrigger = false;
            racers[1].transform.position = new Vector3(0, 40, 150);
            Game.Frame();
            Assert.Equal(3, Rankings.Instance.playerRanking);
        }
    }
}
