/*
 * Fires one Spark shot at Bit Learning's 2 hp Transistor, first with Spark Up IV locked and then
 * unlocked, and compares the hp left.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Intelligence.Tests
{
    public class SparkUpTests
    {
        /// <summary>One Spark shot at Bit Learning's Transistor (2 hp); returns its hp after.</summary>
        private static int HpAfterOneShot(bool sparkUpFour)
        {
            GameDriver game = GameDriver.Restart();
            game.NewGame();
            game.UseExit(1);
            game.achievements.Single(a => a.handle == "Spark Up IV").isUnlocked = sparkUpFour;
            // Single fails unless exactly one enemy has 2 hp and no weapon.
            Enemy transistor = game.LevelList("enemies").Cast<Enemy>().Single(e => e.hp == 2 && e.weapon == null);
            game.Place(new Point((int)transistor.Position.X - 200, 416));
            // One frame of Right turns the player toward the enemy, which is 200 px away.
            game.Hold(1, Keys.Right);
            game.Hold(2, Keys.Enter);
            game.Hold(30);
            return transistor.hp;
        }

        [Fact]
        public void SparkUpFourAddsItsAttackToTheShotThatHits()
        {
            Assert.Equal(1, HpAfterOneShot(false));
            // 2 - 1 = 1 without the upgrade and 2 - 2 = 0 with it, so Spark Up IV adds 1 to the
            // shot's attack.
            Assert.Equal(0, HpAfterOneShot(true));
        }
    }
}
