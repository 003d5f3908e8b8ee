/*
 * Checks that the shipped data loads. Every listed achievement must have a texture, and each of
 * the 11 map files must load together with every map its exits lead to. Each of the player's five
 * weapons must get an icon. A map's exit list has to line up one to one with its target paths and
 * target locations, and each location is parsed as an integer when its target map is loaded.
 */
using System.IO;
using System.Linq;
using DorroTiaII;
using Xunit;

namespace Intelligence.Tests
{
    public class DataTests
    {
        [Fact]
        public void EveryMapLoadsWithItsEnemiesWeaponsAchievementsAndAssets()
        {
            GameDriver game = GameDriver.Restart();
            game.LoadAchievements();
            string[] handles = { "Spark Up I", "Spark Up II", "Spark Up III", "Spark Up IV", "Spark Up V", "Spark Up VI", "Spark Up Max",
                "Mobility Up", "Vertical Up", "Disc Driver", "Ascii Driver", "Orion Driver", "Fire Driver", "Foot Soldier", "Key Card",
                "Dimmer Switch", "Fired Up", "Capable", "Tower Power", "What The !$#@", "High Brights", "Cooled Off" };
            foreach (string handle in handles)
                Assert.NotNull(game.achievementHandler.GetAchievement(handle, game.achievements).tex);

            Player player = new Player();
            string[] maps = Directory.GetFiles("Data/Maps");
            // Adding or removing a map file changes this count and fails the test.
            Assert.Equal(11, maps.Length);
            foreach (string path in maps)
            {
                Level level = new Level(game.Services, path, 0, ref player);
                Assert.Equal(level.exits.Count, level.mapPaths.Length);
                Assert.Equal(level.exits.Count, level.mapLocations.Length);
                // A map may have more scenes than tips but never fewer.
                Assert.True(level.scenes.Count >= level.tips.Count);
                for (int i = 0; i < level.mapPaths.Length; i++)
                {
                    // A location that isn't a whole number makes int.Parse throw and fails the
                    // test.
                    Level next = new Level(game.Services, "Data/Maps/" + level.mapPaths[i] + ".txt", int.Parse(level.mapLocations[i]), ref player);
                    next.Dispose();
                }
                level.Dispose();
            }

            // The player's weapons, with their particles and icons, as the pickups add them.
            Player armed = game.Player;
            // Replaces the weapon list before content loads, so the assets for all five weapons
            // are loaded together.
            armed.weapons = new[] { "Spark", "Disc Launcher", "Ascii Blaster", "Orion-Ray", "FireWall" }.Select(name => new Weapon(name)).ToList();
            game.LoadPlayerContent();
            Assert.All(armed.weapons, weapon => Assert.NotNull(weapon.iconTex));
        }
    }
}
