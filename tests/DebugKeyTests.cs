/*
 * Checks the debug keys in one run: Q moves the player past z = 100, A switches to the Void mode
 * with the animator off, Space resets to Wait at the start position, N, Y and O set the level to
 * 51, 61 and 1, and B turns on every coin piece.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class DebugKeyTests : TestBase
    {
        [Fact]
        public void DebugKeys_ResetLevelsRagdollSkipAndCoinAnimation()
        {
            StartRace();
            Game.Key(KeyCode.Q);
            Assert.True(Player.transform.position.z > 100);
            Game.Key(KeyCode.A);
            Assert.Equal("Void", Mode());
            Assert.False(Player.sc_CharSkel_current.animator.enabled);
            Game.Key(KeyCode.Space);
            Assert.Equal("Wait", Mode());
            Assert.Equal(Player.startPosition, Player.transform.position);
            Assert.Contains("[PlayButton]", Game.Show());

            Game.Key(KeyCode.N);
            Assert.Equal(51, Save.i_levels);
            Game.Key(KeyCode.Y);
            Assert.Equal(61, Save.i_levels);
            Game.Key(KeyCode.O);
            Assert.Equal(1, Save.i_levels);

            var pieces = GameObject.Find("Canvas/CoinPieces").transform;
            Assert.Equal(0, Active(pieces));
            Game.Key(KeyCode.B);
            Assert.Equal(pieces.childCount, Active(pieces));
        }

        /// <summary>
        /// Counts the children whose own active flag is set, whatever their parents' state.
        /// </summary>
        static int Active(Transform t)
        {
            int n = 0;
            foreach (Transform child in t) if (child.gameObject.activeSelf) n++;
            return n;
        }
    }
}
