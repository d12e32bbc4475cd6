/*
 * Checks the level LevelManager builds into levelContainer for the saved level: which pattern
 * prefabs spawn, the end position, coins, AI speed, world bending and buildings. TierOf maps each
 * spawned pattern clone name to a difficulty tier, so tests can compare tiers instead of prefab
 * names. A level built twice from the same save must give the same pattern order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VacuumShaders.CurvedWorld;
using Xunit;

namespace Game.Tests
{
    public class LevelTests : TestBase
    {
        static readonly Dictionary<string, string> TierOf = new Dictionary<string, string>
        {
            { "Pattern_Grips(Clone)", "VeryEasy" }, { "Pattern_Ring(Clone)", "Easy" }, { "Pattern_Obstacle(Clone)", "Medium" },
            { "Pattern_Looping(Clone)", "MediumHard" }, { "Pattern_Portal(Clone)", "Hard" },
        };

        /// <summary>
        /// Takes the direct children of levelContainer, one per spawned pattern.
        /// </summary>
        static List<Transform> Patterns() => LevelManager.Instance.levelContainer.Cast<Transform>().ToList();

        [Fact]
        public void Level_IsBuiltFromTheRulesForTheSavedLevel()
        {
            var patterns = Patterns();
            Assert.Equal(5, patterns.Count);
            // Sorting makes this check mean one pattern of each of the five tiers, in any spawn
            // order.
            Assert.Equal(new[] { "Easy", "Hard", "Medium", "MediumHard", "VeryEasy" }, patterns.Select(p => TierOf[p.name]).OrderBy(t => t));
            // With five patterns the end z is 40 plus five pattern lengths.
            Assert.Equal(40 + 5 * Example.Scenes.PatternLength, EndZ);
            Assert.Equal(10, LevelManager.Instance.levelContainer.GetComponentsInChildren<MovingCoins>().Length);
            Assert.NotEmpty(LevelManager.Instance.levelContainer.GetComponentsInChildren<Transform>()
                .Where(t => t.name == "Canon Coins Container").SelectMany(t => t.GetComponentsInChildren<Coin>()));
            Assert.All(AI.members, ai => Assert.Equal(0.8f, ai.speedMultiplier, 3));
            Assert.True(CurvedWorld_Controller.current.bendEnabled);
            Assert.NotEqual(0, BuildingsSpawner.Instance.transform.childCount);

            // The names are captured before Restart so the rebuilt level can be compared with them
            // in order.
            var order = patterns.Select(p => p.name).ToList();
            Restart();
            Assert.Equal(order, Patterns().Select(p => p.name));
        }

        [Fact]
        public void Level_BetweenTwoRowsTakesTheLowerTier_ThinsAndReplacesRings()
        {
            // At level 7 the tiers differ from the first test (one VeryEasy, three Easy, three
            // Medium), and the AI speed multiplier rises from 0.8 to 0.9.
            RestartWith(s => s.i_levels = 7);

            var counts = Patterns().GroupBy(p => TierOf[p.name]).ToDictionary(g => g.Key, g => g.Count());
            Assert.Equal(new Dictionary<string, int> { { "VeryEasy", 1 }, { "Easy", 3 }, { "Medium", 3 } }, counts);
            Assert.All(AI.members, ai => Assert.Equal(0.9f, ai.speedMultiplier, 3));
            var rings = LevelManager.Instance.levelContainer.GetComponentsInChildren<Ring>();
            // Three Ring patterns spawn but only one Ring survives, in the Ring pattern with the
            // lowest z. Exactly one GripBonus clone is also expected.
            Assert.Single(rings);
            Assert.Equal(Patterns().Where(p => p.name == "Pattern_Ring(Clone)").Min(p => p.position.z), rings[0].transform.parent.position.z);
            Assert.Single(LevelManager.Instance.levelContainer.GetComponentsInChildren<Grip>(), g => g.name == "GripBonus(Clone)");
        }
    }
}
