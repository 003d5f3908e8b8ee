/*
 * Plays the full game through GameDriver, one test per area of play: title, movement and tiles,
 * combat, pickups, the map route, game over, the pause menu, saving and loading, achievements,
 * kept map objects and a lost storage device. Each test places the player on tile centres, holds
 * or presses keys for a number of frames, then reads game state. Much of that state comes from
 * private fields fetched by name or from the static Main.currentState. Save tests read the files
 * written under Saves directly, and several tests delete or replace the Storage folder, so every
 * test begins with GameDriver.Restart.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using AdventureRpg;
using DorroTiaII;
using TEA;
using Xunit;

namespace Intelligence.Tests
{
    /// <summary>One test a job of the game, played through Main with the keys a player uses.</summary>
    public class JobTests
    {
        /// <summary>
        /// Relative to the working directory; the save and achievement tests read files here to
        /// check what was written.
        /// </summary>
        private const string Saves = "Storage/SolIntelligence/Data/SavedGames/";

        private static GameDriver AtTitle()
        {
            GameDriver game = GameDriver.Restart();
            // Escape skips the logo and Space leaves the start screen, the same sequence
            // StartTests checks.
            game.Press(Keys.Escape);
            game.Press(Keys.Space);
            Assert.Equal(Main.CurrentState.Title, Main.currentState);
            return game;
        }

        private static Point Tile(int x, int y)
        {
            // Centre of a 64 px tile: Tile(5, 6) is (352, 416).
            return new Point(64 * x + 32, 64 * y + 32);
        }

        [Fact]
        public void TitleMovesPicksCreditsAndComesBack()
        {
            GameDriver game = AtTitle();
            Title title = game.Field<Title>("title");
            // Sixty frames of Down run the cursor to the bottom item, index 3, where it is
            // expected to stop.
            game.Hold(60, Keys.Down);
            Assert.Equal(3, title.pos.Y);
            game.Press(Keys.Enter);
            Assert.Equal(Main.CurrentState.Credits, Main.currentState);
            Assert.Equal("End Credits", game.Field<Credits>("credits").name);
            // Waits for the credits to end on their own and return to the title.
            game.Until(Main.CurrentState.Title, 3000);
            game.Hold(60, Keys.Up);
            Assert.Equal(0, title.pos.Y);
        }

        [Fact]
        public void NewGameRollsTheOpeningCreditsThenNameEntryThenHelloWorld()
        {
            GameDriver game = GameDriver.Restart();
            game.NewGame();
            Assert.Equal("Hello World", game.Level.name);
            Assert.True(game.Player.IsAlive);
        }

        [Fact]
        public void PlayerRunsJumpsLandsOnTilesAndTheCameraFollows()
        {
            GameDriver game = GameDriver.Restart();
            game.NewGame();
            Player player = game.Player;
            float x = player.Position.X;
            game.Hold(20, Keys.Right);
            Assert.True(player.Position.X > x);
            game.Hold(30);
            // After 30 idle frames the camera has caught up and keeps the player 400 px from its
            // top-left corner on both axes.
            Assert.Equal(player.Position - new Vector2(400, 400), game.Field<Camera>("camera").pos);

            float ground = player.Position.Y;
            game.Hold(10, Keys.Space);
            // Ten frames of jump must lift the player more than half a tile.
            Assert.True(player.Position.Y < ground - 32);
            game.Hold(120);
            // Exactly the old ground: the landing puts the player back on the same height.
            Assert.Equal(ground, player.Position.Y);

            // The side wall '#' stops the run.
            game.Hold(200, Keys.Left);
            // The wall is the 64 px column 0, so the player's left edge must not pass x 64.
            Assert.True(player.BoundingRectangle.Left >= 64);

            // '-' platform and '@' hidden block hold the player up; '?' fades out and back.
            game.Place(Tile(12, 2));
            // 192 is 3 × 64, the top edge of tile row 3, where the player is expected to come to
            // rest.
            Assert.Equal(192, player.Position.Y);
            game.Place(Tile(16, 3));
            // 256 is the top edge of row 4: the hidden '@' block holds the player even though it
            // can't be seen.
            Assert.Equal(256, player.Position.Y);
            // tiles is indexed [x, y]; the '?' tile's collision is read now and must be different
            // 160 frames later.
            TileCollision faded = game.Level.tiles[15, 4].Collision;
            game.Hold(160);
            Assert.NotEqual(faded, game.Level.tiles[15, 4].Collision);

            // The tip window near 'T' follows the camera in whichever phase it shows.
            Scene tip = game.Level.scenes[0];
            // Scene 0's lists get a second entry so that index 1 exists, and phase 1 makes the
            // window use it.
            tip.pos.Add(Vector2.Zero);
            tip.header.Add("Rix");
            tip.text_1.Add("");
            tip.text_2.Add("");
            tip.text_3.Add("");
            tip.phase = 1;
            game.Place(Tile(5, 6));
            // Expected window position: 248 px left of and 225 px above the tile centre, minus the
            // camera position to give screen space.
            Assert.Equal(new Vector2(Tile(5, 6).X - 248, Tile(5, 6).Y - 225) - game.Field<Camera>("camera").pos, tip.pos[1]);

            // F1 toggles fullscreen.
            GraphicsDeviceManager graphics = game.Field<GraphicsDeviceManager>("graphics");
            game.Press(Keys.F1);
            Assert.True(graphics.IsFullScreen);
            game.Press(Keys.F1);
            Assert.False(graphics.IsFullScreen);
        }

        [Fact]
        public void TempAndIllusionBlocksLetThePlayerFallAndSpikesHurt()
        {
            GameDriver game = GameDriver.Restart();
            game.NewGame();
            // Exit 1 from Hello World leads on to the next map.
            game.UseExit(1);
            Player player = game.Player;
            game.Place(Tile(7, 3));
            // The player stands on a temporary block at the top of row 4.
            Assert.Equal(256, player.Position.Y);
            game.Hold(300);
            // After 300 frames the block is gone and the player rests at 448, the top of row 7.
            Assert.Equal(448, player.Position.Y);
            game.Place(Tile(15, 3));
            game.Hold(40);
            // The illusion block gives no footing, so within 40 frames the player drops to the
            // same 448.
            Assert.Equal(448, player.Position.Y);
            int hp = player.hp;
            game.Place(Tile(7, 6));
            // Landing on spikes costs exactly 1 hp.
            Assert.Equal(hp - 1, player.hp);
        }

        [Fact]
        public void ShotsHurtAndKillEnemiesOpenGatesAndBreakBlocks()
        {
            GameDriver game = GameDriver.Restart();
            game.NewGame();
            game.UseExit(1);
            game.UseExit(1);
            Assert.Equal("The Tower 1F", game.Level.name);
            // The wall enemy climbs along the right wall, up past the row it starts on.
            Enemy climber = (Enemy)game.LevelList("enemies")[0];
            float top = climber.Position.Y;
            game.Place(Tile(20, 4));
            for (int i = 0; i < 20; i++)
            {
                // Refilling hp every step keeps damage from ending the run before the climb has
                // been measured.
                game.Player.hp = game.Player.maxHp;
                game.Hold(10);
                top = System.Math.Min(top, climber.Position.Y);
            }
            // 224 is the centre Y of row 3; on failure the message shows the highest point
            // reached.
            Assert.True(top < Tile(22, 3).Y, top.ToString());
            // '*' breaks when a shot hits it.
            game.Place(Tile(2, 6));
            // Enter held for 60 frames fires shot after shot; the breakable block at [6, 6] must
            // end up destroyed.
            game.Hold(60, Keys.Enter);
            Assert.Equal(TileCollision.Destructed, game.Level.tiles[6, 6].Collision);

            game.UseExit(0);
            Assert.Equal("The Tower Disc Drive", game.Level.name);
            Enemy boss = (Enemy)game.LevelList("enemies")[0];
            // The gate at [19, 6] stays shut while the boss lives.
            Assert.Equal(TileCollision.TillEnemiesGone, game.Level.tiles[19, 6].Collision);
            int hp = boss.hp;
            // Up to 60 rounds, ending early once the boss is done. Each round refills hp, puts the
            // player 160 px left of the boss on the floor at 448, and fires while moving right for
            // 20 frames.
            for (int i = 0; i < 60 && !boss.isDone; i++)
            {
                game.Player.hp = game.Player.maxHp;
                game.Player.Position = new Vector2(boss.Position.X - 160, 448);
                game.Hold(20, Keys.Enter, Keys.Right);
            }
            Assert.True(boss.isDone);
            game.Place(Tile(17, 6));
            // Once the boss is done the gate is expected to be passable.
            Assert.Equal(TileCollision.Passable, game.Level.tiles[19, 6].Collision);
        }

        [Fact]
        public void PickupsRaiseStatsAndAddAWeaponThatCanBeSelected()
        {
            GameDriver game = GameDriver.Restart();
            game.NewGame();
            Player player = game.Player;
            game.Collect(Tile(17, 6));
            Assert.Equal(8, game.Field<SpaceAdventure.System>("system").credits);
            // A bit counts when the player lands right on it too.
            game.Place(Tile(8, 6));
            // A second bit brings the total to 16, so each of the two adds 8 credits.
            Assert.Equal(16, game.Field<SpaceAdventure.System>("system").credits);
            game.UseExit(1);
            player.hp = 1;
            game.Collect(Tile(15, 6));
            // Only checks that hp rose from 1; the test doesn't fix the amount.
            Assert.True(player.hp > 1);
            foreach (int x in new[] { 3, 5, 9, 11, 13 })
                game.Collect(Tile(x, 6));
            // Expected totals after the five pickups on row 6 of this map.
            Assert.Equal(6, player.maxHp);
            Assert.Equal(12, player.maxEp);
            Assert.Equal(450, player.MaxMoveSpeed);
            Assert.Equal(-2500, player.JumpLaunchVelocity);
            Assert.Equal("Disc Launcher", player.weapons[1].name);
            // Picking up the weapon also counts toward the Disc Driver achievement.
            Assert.Equal(1, game.achievements.Single(a => a.handle == "Disc Driver").variable);
            // RightControl switches to the next weapon, index 1.
            game.Hold(10, Keys.RightControl);
            Assert.Equal(1, player.selectedWeapon);
        }

        [Fact]
        public void ExitsLeadThroughEveryMapWithIntrosOnceToTheVictoryScreen()
        {
            GameDriver game = GameDriver.Restart();
            game.NewGame();
            Sound sound = game.Field<Sound>("sound");
            string[] route = { "Bit Learning", "The Tower 1F", "The Tower Disc Drive", "Ascii Plug", "Ascii Crypt", "RGB Snakes", "RGB Brights", "Heat Sink B1", "Heat Sink FireWall" };
            foreach (string map in route)
            {
                // A map with three exits goes on through exit 0, any other map through exit 1.
                game.UseExit(game.Level.exits.Count == 3 ? 0 : 1);
                Assert.Equal(map, game.Level.name);
                Assert.Equal(Main.CurrentState.Explore, Main.currentState);
                // Entering each map must start that map's own music.
                Assert.Equal(game.Level.music, sound.bgm.Name);
            }
            foreach (string handle in new[] { "Capable", "Foot Soldier", "Tower Power", "Key Card", "What The !$#@", "Dimmer Switch", "High Brights", "Fired Up" })
                Assert.True(game.achievements.Single(a => a.handle == handle).isUnlocked, handle);

            // Back into Heat Sink B1: its intro has been seen, so no credits roll this time.
            game.Place(game.Level.exits[0]);
            game.Press(Keys.P);
            for (int i = 0; i < 200; i++)
            {
                game.Hold(1);
                // Checked on each of 200 frames, so even a brief credits roll fails the test.
                Assert.NotEqual(Main.CurrentState.Credits, Main.currentState);
            }
            Assert.Equal("Heat Sink B1", game.Level.name);

            game.UseExit(0);
            game.UseExit(1);
            // These two exits end the game on the finish screen.
            Assert.Equal(Main.CurrentState.GameFinished, Main.currentState);
            Assert.Equal("End Credits", game.Field<Credits>("credits").name);
            game.Press(Keys.Space);
            // Space from the finish screen goes back to the logo movie.
            Assert.Equal(Main.CurrentState.Movie, Main.currentState);
        }

        [Fact]
        public void FallingOutOrLosingAllHpIsGameOverAndYRestarts()
        {
            GameDriver game = GameDriver.Restart();
            game.NewGame();
            game.UseExit(1);
            game.Player.hp = 1;
            // With 1 hp, the spikes at (7, 6) are fatal.
            game.Place(Tile(7, 6));
            Assert.Equal(Main.CurrentState.GameOver, Main.currentState);
            game.Press(Keys.Y);
            // Y restarts from the logo movie.
            Assert.Equal(Main.CurrentState.Movie, Main.currentState);

            game.NewGame();
            game.UseExit(1);
            game.UseExit(1);
            game.UseExit(0);
            Assert.Equal("The Tower Disc Drive", game.Level.name);
            // The test's name calls this case falling out: 60 idle frames after being placed at
            // (5, 6) in the boss room must end in game over.
            game.Place(Tile(5, 6));
            game.Hold(60);
            Assert.Equal(Main.CurrentState.GameOver, Main.currentState);
        }

        [Fact]
        public void PauseMenuShowsItsPagesAdjustsTheConsoleAndReturns()
        {
            GameDriver game = GameDriver.Restart();
            game.NewGame();
            Menu menu = game.Field<Menu>("menu");
            // Forty idle frames pass before M opens the pause menu.
            game.Hold(40);
            game.Press(Keys.M);
            Assert.Equal(Main.CurrentState.Menu, Main.currentState);
            game.Press(Keys.Enter);
            // The hub's first entry is the Status page; Back returns to the hub.
            Assert.Equal(Menu.MenuState.Status, menu.current_state);
            game.Press(Keys.Back);
            Assert.Equal(Menu.MenuState.Hub, menu.current_state);
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            // One Down from the top of the hub reaches Achievements, and two reach Config.
            Assert.Equal(Menu.MenuState.Achievements, menu.current_state);
            game.Press(Keys.Back);
            game.Press(Keys.Down);
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            Assert.Equal(Menu.MenuState.Config, menu.current_state);

            // Screen position page: Right moves the picture one pixel.
            game.Press(Keys.Enter);
            game.Press(Keys.Right);
            // One Right leaves X at 1; the Left that follows puts it back.
            Assert.Equal(1, Main.screenSize.X);
            game.Press(Keys.Left);
            game.Press(Keys.Back);
            // Colour page: Left takes 5 off red.
            game.Press(Keys.Right);
            game.Press(Keys.Right);
            game.Press(Keys.Right);
            game.Press(Keys.Enter);
            game.Press(Keys.Left);
            // One Left takes 5 off red, so red goes from 255 to 250.
            Assert.Equal(250, menu.playerColor.R);
            game.Press(Keys.Back);
            game.Press(Keys.Back);
            Assert.Equal(Menu.MenuState.Hub, menu.current_state);
            // The last Back leaves the menu and returns to play.
            game.Press(Keys.Back);
            Assert.Equal(Main.CurrentState.Explore, Main.currentState);
        }

        [Fact]
        public void SavePointSavesASlotThatOldProfileLoads()
        {
            GameDriver game = GameDriver.Restart();
            game.NewGame();
            // Collects one bit (8 credits), then stands on the save point, where P opens the save
            // page.
            game.Collect(Tile(8, 6));
            game.Place(Tile(11, 6));
            Vector2 saved = game.Player.Position;
            game.Press(Keys.P);
            Assert.Equal(Menu.MenuState.Save, game.Field<Menu>("menu").current_state);
            // Enter saves to slot 0, which is named in system_0.tea and in the MapData_0 folder.
            game.Press(Keys.Enter);
            SpaceAdventure.System system = game.Field<SpaceAdventure.System>("system");
            Assert.Equal("Hello World", system.saveFiles[0].levelName);
            Assert.True(File.Exists(Saves + "system_0.tea"));
            // Line index 1 of the map's saved file must read True after the save.
            Assert.Equal("True", File.ReadAllLines(Saves + "MapData_0/Hello World_G.tea")[1]);
            game.Press(Keys.Back);
            Assert.Equal(Main.CurrentState.Explore, Main.currentState);

            // A save step that fails is told: play resumes with a "Save Failed" banner.
            Menu menu = game.Field<Menu>("menu");
            // A directory now stands where a map file is written, and a file can't be written over
            // a directory, so this save step fails.
            File.Delete(Saves + "MapData/Hello World_G.tea");
            Directory.CreateDirectory(Saves + "MapData/Hello World_G.tea");
            game.Press(Keys.P);
            game.Press(Keys.Enter);
            // Removed again so that later saves in this test can write there.
            Directory.Delete(Saves + "MapData/Hello World_G.tea");
            Assert.Equal(Main.CurrentState.Explore, Main.currentState);
            Assert.True(menu.saveFailed);
            // The failure is shown in the level's title banner.
            Assert.Equal("Save Failed", game.Level.title.value);

            // Play on and die, then load the slot from the title.
            game.UseExit(1);
            game.Player.hp = 1;
            game.Place(Tile(7, 6));
            // After dying, Y goes to the logo, Escape and Space reach the title, and Down then
            // Enter opens the load list.
            game.Press(Keys.Y);
            game.Press(Keys.Escape);
            game.Press(Keys.Space);
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            Assert.Equal(Title.TitleState.Load, game.Field<Title>("title").titlestate);
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            // Down then Enter on the load list returns to the title screen without loading
            // anything.
            Assert.Equal(Main.CurrentState.Title, Main.currentState);
            game.Press(Keys.Up);
            // Up then Enter loads slot 0.
            game.Press(Keys.Enter);
            Assert.Equal(Main.CurrentState.Explore, Main.currentState);
            Assert.Equal("Hello World", game.Level.name);
            Assert.Equal(8, system.credits);
            // Compared at 0 decimal places, so X only has to round to the same whole number.
            Assert.Equal(saved.X, game.Player.Position.X, 0);
            // The slot's map objects came back with it: the bit stays collected.
            object gem = game.LevelList("gems")[1];
            // isDone is read by reflection because the gem's type isn't named here; gems[1] is the
            // bit collected before saving.
            Assert.True((bool)gem.GetType().GetField("isDone").GetValue(gem));

            // Over a used slot, a player with no weapons and a fractional speed, saved where the
            // decimal separator is a comma, loads back whole.
            Player bare = new Player();
            bare.weapons = new List<Weapon>();
            bare.MaxMoveSpeed = 437.5f;
            CultureInfo culture = CultureInfo.CurrentCulture;
            // A copy of the invariant culture with ',' as its decimal separator; it is current
            // only while saving.
            CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            CultureInfo.CurrentCulture = comma;
            Microsoft.Xna.Framework.Storage.StorageContainer container = null;
            // Slot 0 already holds the earlier save, so this save overwrites it.
            system.Save(0, menu, bare, "Hello World", ref container, null);
            CultureInfo.CurrentCulture = culture;
            Player loaded = new Player();
            system.Load(0, menu, ref loaded, ref container, null);
            // 437.5 only comes back whole if the save and the load agree on the number format.
            Assert.Equal(437.5f, loaded.MaxMoveSpeed);
            Assert.Empty(loaded.weapons);
        }

        [Fact]
        public void AchievementsCountUpUnlockWithANoticeAndAreSaved()
        {
            GameDriver game = GameDriver.Restart();
            game.NewGame();
            Achievement sparkUp = game.achievements.Single(a => a.handle == "Spark Up I");
            game.Collect(Tile(8, 6));
            // One bit adds 8 to the count but doesn't unlock Spark Up I; the second bit, bringing
            // the count to 16, does.
            Assert.Equal(8, sparkUp.variable);
            Assert.False(sparkUp.isUnlocked);
            game.Collect(Tile(17, 6));
            Assert.True(sparkUp.isUnlocked);
            // counter is private, so it is read with the NonPublic | Instance binding flags.
            object notice = typeof(AchievementHandler).GetField("counter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.achievementHandler);
            Assert.Equal("Spark Up I Unlocked!", ((Counter)notice).value);

            game.Place(Tile(11, 6));
            game.Press(Keys.P);
            game.Press(Keys.Enter);
            // The achievement file holds its unlocked flag first and its count second.
            Assert.Equal(new[] { "True", "16" }, File.ReadAllLines(Saves + "Achievements/Spark Up I.tea"));
            // Cleared in memory, so the Load that follows must restore it from the file.
            sparkUp.isUnlocked = false;
            Microsoft.Xna.Framework.Storage.StorageContainer container = null;
            game.achievementHandler.Load(null, ref container, game.achievements);
            Assert.True(sparkUp.isUnlocked);

            // With no storage device to be had, loading leaves them as they are.
            Directory.Delete("Storage", true);
            // A file named Storage blocks the folder, so no storage can be opened.
            File.WriteAllText("Storage", "");
            container = null;
            game.achievementHandler.Load(null, ref container, game.achievements);
            Assert.True(sparkUp.isUnlocked);
        }

        [Fact]
        public void MapObjectsAreKeptWhenLeavingAMapAndComingBack()
        {
            GameDriver game = GameDriver.Restart();
            game.NewGame();
            game.Collect(Tile(17, 6));
            game.UseExit(1);
            game.UseExit(0);
            Assert.Equal("Hello World", game.Level.name);
            object gem = game.LevelList("gems")[2];
            // gems[2] is the bit collected at (17, 6); it must still be done after leaving the map
            // and coming back.
            Assert.True((bool)gem.GetType().GetField("isDone").GetValue(gem));
            object other = game.LevelList("gems")[1];
            // gems[1] was never collected, so it must come back untouched.
            Assert.False((bool)other.GetType().GetField("isDone").GetValue(other));

            // With no storage device to be had the exits still lead on.
            Directory.Delete("Storage", true);
            File.WriteAllText("Storage", "");
            // Changing maps must still work with no storage.
            game.UseExit(1);
            Assert.Equal("Bit Learning", game.Level.name);
        }

        [Fact]
        public void StorageDeviceGoingAwayIsAskedForAgainAndLeavesTheLoadList()
        {
            GameDriver game = AtTitle();
            game.Press(Keys.Down);
            game.Press(Keys.Enter);
            Title title = game.Field<Title>("title");
            Assert.Equal(Title.TitleState.Load, title.titlestate);
            Directory.Delete("Storage", true);
            // A file named Storage replaces the folder while the load list is open.
            File.WriteAllText("Storage", "not a folder");
            game.Hold(2);
            // Within two frames the title leaves the load list.
            Assert.Equal(Title.TitleState.Main, title.titlestate);
            File.Delete("Storage");
            game.Hold(2);
            // With the file gone the folder exists again, so storage has been asked for again.
            Assert.True(Directory.Exists("Storage"));
        }
    }
}
