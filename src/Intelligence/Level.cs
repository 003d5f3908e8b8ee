/*
 * Builds and runs one map section of a tile-based platformer from a text file. A constructor calls
 * LoadTiles, which reads a header (backgrounds, map paths, map locations, tips, three block
 * textures, music) and then turns each grid character into a Tile. While doing so it records
 * exits, saves, spikes and tips as pixel points and creates gems, drops and enemies in lists.
 * Update advances the glow and fade timers, moves the player, and resolves pickups, enemy contact,
 * spikes and bullet hits against solid tiles near the camera. Draw paints backgrounds, tiles,
 * pickups, player, prompts and enemies in that order. SaveObjectData and LoadObjectData store gem
 * and enemy state per map name, pairing each file line with list position, so they rely on the
 * grid producing the same list order every time it loads.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using TEA;
using AdventureRpg;
using DorroTiaII;
using SpaceAdventure;
#endregion

namespace Intelligence
{
    /// <summary>
    /// Creates its own ContentManager, so Dispose unloads the textures this level loaded and leaves
    /// assets loaded through other managers alone.
    /// </summary>
    public class Level : IDisposable
    {
        /// <summary>
        /// Used as the file-name prefix for the saved gem and enemy data, so two maps with the same
        /// name would share save files.
        /// </summary>
        public string name;
        public string music;
        /// <summary>
        /// Filled from the first header line, split on '#'; the constructors load entries 0 and 1
        /// as the two lower background layers, so the line needs at least two entries.
        /// </summary>
        public string[] bkgTexPath;
        public string[] mapPaths;
        /// <summary>
        /// Split on '#' like the other header lists; it is only stored here.
        /// </summary>
        public string[] mapLocations;
        /// <summary>
        /// Each entry becomes one Scene, in order, so the Nth entry belongs to the Nth 'T' tile met
        /// in row-by-row reading order.
        /// </summary>
        public string[] tipLocations;

        public int mapEntry;
        public string mapExit;

        /// <summary>
        /// Texture name used by the '#', '!', '?', '@' and '&amp;' grid characters, each with a
        /// different collision mode.
        /// </summary>
        public string blockA;
        /// <summary>
        /// Texture name shared by the '-' platform and the '$' temporary block.
        /// </summary>
        public string blockB;
        public string blockC;

        //Illusion Fade Timer
        public int fadeTimer;

        // Level content.        
        public Tile[,] tiles;
        /// <summary>
        /// Three textures: two backgrounds named in the header, then the "Black" texture loaded
        /// last.
        /// </summary>
        Texture2D[] layers;
        // The layer which entity positions are defined on.
        const int EntityLayer = 2;

        /// <summary>
        /// Pixel position handed to Player.Reset by StartNewLife.
        /// </summary>
        public Vector2 start;


        /// <summary>
        /// Updated and drawn only while its lifetime is below maxLifeTime; a null title is skipped
        /// in both places.
        /// </summary>
        public AdventureRpg.Counter title;

        // Entities in the level.
        List<Gem> gems = new List<Gem>();
        /// <summary>
        /// Holds pickups from 'h' and 'e' tiles and from killed enemies; unlike gems, drops are not
        /// written by SaveObjectData.
        /// </summary>
        List<Gem> drops = new List<Gem>();
        List<Enemy> enemies = new List<Enemy>();
        /// <summary>
        /// Pixel centers of 'X' tiles, added in row-by-row reading order, so exits[0] is the
        /// topmost, then leftmost, exit; the int constructor indexes this list.
        /// </summary>
        public List<Point> exits = new List<Point>();
        public List<Point> saves = new List<Point>();
        public List<Point> spikes = new List<Point>();
        public List<Point> tips = new List<Point>();
        /// <summary>
        /// Parallel to tips: Draw pairs tips[j] with scenes[j] by position.
        /// </summary>
        public List<TEA.Scene> scenes = new List<Scene>();
        public List<Point> weaponUps = new List<Point>();

        /// <summary>
        /// Milliseconds left before the next glow step; each step happens every 25 ms.
        /// </summary>
        public int glowTimer;
        /// <summary>
        /// Alpha of the tile glow overlays. Starting at 255 and stepping by 5, it reaches exactly 0
        /// and 255, so the byte never wraps; one full fade takes 51 steps, about 1275 ms.
        /// </summary>
        public byte glow = 255;
        /// <summary>
        /// +1 means the glow is fading out (glow decreases), -1 means it is brightening.
        /// </summary>
        public int glowChange = 1;
        static readonly Point InvalidPosition = new Point(-1, -1);

        /// <summary>
        /// Starts at -1, so the first Draw lowers phase from 255.
        /// </summary>
        public int changeDirection = -1;
        /// <summary>
        /// Alpha of the second background layer; it moves one unit per Draw call, so a full fade
        /// spans 255 calls.
        /// </summary>
        public byte phase = 255;

        // Level game state.
        public Random random = new Random(354668);
        private int score;

        /// <summary>
        /// Once set by OnExitReached, Update stops moving the player, gems and enemies.
        /// </summary>
        private bool reachedExit;

        private TimeSpan timeRemaining;
        const int PointsPerSecond = 5;

        // Level content.        
        public ContentManager Content
        {
            get { return content; }
        }
        ContentManager content;
        // Level game state.
        public int Score
        {
            get { return score; }
        }
        public bool ReachedExit
        {
            get { return reachedExit; }
        }
        public TimeSpan TimeRemaining
        {
            get { return timeRemaining; }
        }

        /// <summary>
        /// Places the player at an exit chosen by index into exits, after the grid has been parsed.
        /// </summary>
        public Level(IServiceProvider serviceProvider, string path, int startPos, ref Player player)
        {
            // Root "Content" means asset names such as "Tiles/Exit" resolve inside that folder.
            content = new ContentManager(serviceProvider, "Content");
            // Must run before the next line: exits is empty until the grid is parsed, and a
            // startPos beyond the number of 'X' tiles throws.
            LoadTiles(path);
            // Spawns 64 pixels to the right of the exit center, at the same height; an exit
            // centered at (320, 96) gives a start of (384, 96).
            start = new Vector2(exits[startPos].X + 64, exits[startPos].Y);

            // Only the first two slots come from the header; the loop stops at Length - 1 so the
            // last slot can take the black texture.
            layers = new Texture2D[3];
            for (int i = 0; i < layers.Length - 1; ++i)
            {
                layers[i] = Content.Load<Texture2D>("Backgrounds/" + bkgTexPath[i]);
            }
            layers[layers.Length - 1] = Content.Load<Texture2D>("Backgrounds/Black");
        }

        /// <summary>
        /// Same as the other constructor, but the spawn point is an explicit pixel position instead
        /// of an exit index.
        /// </summary>
        public Level(IServiceProvider serviceProvider, string path, Vector2 position, ref Player player)
        {
            // Create a new content manager to load content used just by this level.
            content = new ContentManager(serviceProvider, "Content");
            // Fills tiles, the entity lists and bkgTexPath, which the background loop below reads.
            LoadTiles(path);
            start = position;

            // Same layer setup as the exit-index constructor.
            layers = new Texture2D[3];
            for (int i = 0; i < layers.Length - 1; ++i)
            {
                layers[i] = Content.Load<Texture2D>("Backgrounds/" + bkgTexPath[i]);
            }
            layers[layers.Length - 1] = Content.Load<Texture2D>("Backgrounds/Black");
        }

        /// <summary>
        /// Reads the level header and iterates over every tile in the structure
        /// file to load its appearance and behavior. This method also validates
        /// that all tile lines have the same length.
        /// </summary>
        /// <param name="path">
        /// The path of the level file to load.
        /// </param>
        private void LoadTiles(string path)
        {
            // Load the level and ensure all of the lines are the same length.
            int width;
            // Grid rows, collected first so the tile array can be sized once the row count is
            // known.
            List<string> lines = new List<string>();
            // The header lines are read in a fixed order, so a file missing any of them shifts
            // every later value.
            using (StreamReader reader = new StreamReader(path))
            {
                // Loads the textures for all the in game backgrounds
                bkgTexPath = reader.ReadLine().Split('#');
                //Loads the paths of the maps
                mapPaths = reader.ReadLine().Split('#');
                //The Map Location determines the exits that take you to DIFFERENT map sections
                mapLocations = reader.ReadLine().Split('#');
                //This loads the tips corresponding to the map locations
                tipLocations = reader.ReadLine().Split('#');

                //This loads the different tips into the scenes list based on the tips that are located above
                foreach (string tip in tipLocations)
                {
                    // Scenes are built in tipLocations order, which Draw later matches to tips by
                    // index.
                    scenes.Add(new Scene(tip));
                }
                //These blocks are used if the (#) character is encountered
                blockA = reader.ReadLine();

                //These blocks are used if the (-) character is encountered
                blockB = reader.ReadLine();

                //These blocks are used if the (*) character is encountered
                blockC = reader.ReadLine();

                //Loads the music for the level.
                music = reader.ReadLine();

                // Read each line of text, and record the length of the first line.
                string line = reader.ReadLine();
                // The first grid row sets the width; a file with no rows after the music line
                // makes line null here and fails before the loop starts.
                width = line.Length;
                while (line != null)
                {
                    // Read each line of text.
                    lines.Add(line);

                    // Ensure that all lines have the same length.
                    if (line.Length != width)
                        throw new Exception(String.Format(
                            "The length of line {0} is different from all " +
                            "preceeding lines.", lines.Count));

                    // Read the next line.
                    line = reader.ReadLine();
                }
            }

            // Allocate the tile grid.
            tiles = new Tile[width, lines.Count];

            // Loop over every tile position,
            for (int y = 0; y < Height; ++y)
            {
                // Rows are the outer loop, so exits, saves, tips, gems and enemies are all added
                // in reading order; the save files and the tip-scene pairing depend on that order.
                for (int x = 0; x < Width; ++x)
                {
                    // to load each tile.
                    char tileType = lines[y][x];
                    // LoadTile may add to the entity lists as a side effect before returning the
                    // tile.
                    tiles[x,y] = LoadTile(tileType, x, y);
                    // Stored per tile so bullet tests and the Illusion check in DrawTiles can
                    // compare rectangles without recomputing bounds.
                    tiles[x, y].collisionBox = new Rectangle(Tile.Width * x, Tile.Height * y, Tile.Width, Tile.Height);
                }
            }
        }

        /// <summary>
        /// Loads an individual tile's appearance and behavior.
        /// </summary>
        /// <param name="tileType">
        /// The character loaded from the structure file which
        /// indicates what should be loaded.
        /// </param>
        /// <param name="x">
        /// The X location of this tile in tile space.
        /// </param>
        /// <param name="y">
        /// The Y location of this tile in tile space.
        /// </param>
        /// <returns>The loaded tile.</returns>
        private Tile LoadTile(char tileType, int x, int y)
        {
            // Characters that place an object (exits, saves, spikes, tips, gems, drops, weapons,
            // enemies) record it in a list and, apart from exits, saves, spikes and tips, return
            // an empty passable tile; only the block characters produce textured solid or special
            // tiles. Any other character, including a space, throws.
            switch (tileType)
            {
                // Blank space
                case '.':
                    // No texture and no glow; DrawTiles skips tiles whose texture is null.
                    return new Tile(null, null, TileCollision.Passable);
                // Exit
                case 'X':
                    return LoadExitTile(x, y);
                // Save
                case 'S':
                    return LoadSaveTile(x, y);
                //Tip
                case 'T':
                    return LoadTipTile(x, y);
                //Spikes
                case '%':
                    return LoadSpikeTile(x, y);
                case 'G':
                    // Letters G, H, E, J and M pass their own letter to Gem as the type string.
                    return LoadGemTile("G", x, y);
                case 'H':
                    return LoadGemTile("H", x, y);
                case 'E':
                    return LoadGemTile("E", x, y);
                //Heart drop
                case 'h':
                    // Lowercase h and e go into drops rather than gems, so they are drawn and
                    // collected but not saved.
                    return LoadDropTile("h", x, y);
                //Ep drop
                case 'e':
                    return LoadDropTile("e", x, y);
                case 'J':
                    return LoadGemTile("J", x, y);
                case 'M':
                    return LoadGemTile("M", x, y);
                //Weapon Up Discs
                case '1':
                    // Weapon pickups are stored as gems, so they are saved and collected the same
                    // way as gems.
                    return LoadWeaponTile("Disc", x, y);
                //Weapon Up Ascii
                case '2':
                    return LoadWeaponTile("Ascii", x, y);
                //Weapon Up Orion
                case '3':
                    return LoadWeaponTile("OrionRay", x, y);
                //Weapon Up Fire
                case '4':
                    return LoadWeaponTile("Fire", x, y);

                //These are custom blocks

                case '-':
                    // Uses blockB with platform collision; '$' below uses the same texture as a
                    // temporary block.
                    return LoadTile(blockB, TileCollision.Platform);
                // Enemies get an empty passable tile; the Enemy object itself is positioned at the
                // tile's bottom center.
                case 'A':
                    return LoadEnemyTile(x, y, "Transistor");
                case 'C':
                    return LoadEnemyTile(x, y, "RedLED");
                case 'F':
                    return LoadEnemyTile(x, y, "AsciiFace");
                case 'I':
                    return LoadEnemyTile(x, y, "AsciiWalker");
                case 'B':
                    return LoadEnemyTile(x, y, "BlueLED");
                case 'b':
                    return LoadEnemyTile(x, y, "ElecCapacitor");
                case 'L':
                    return LoadEnemyTile(x, y, "Resistor");
                case 'l':
                    return LoadEnemyTile(x, y, "ClipClimber");
                case 'D':
                    return LoadEnemyTile(x, y, "DiscDrive");
                case 'K':
                    return LoadEnemyTile(x, y, "SpaceBar");
                case 'k':
                    return LoadEnemyTile(x, y, "Key");
                case 'N':
                    return LoadEnemyTile(x, y, "FireWall");
                //Boss Enemies
                case 'O':
                    return LoadEnemyTile(x, y, "OrionStar");
                case 'Y':
                    // The sprite set name is passed through exactly as written, including its
                    // space.
                    return LoadEnemyTile(x, y, "Failure Sol");

                case '#':
                    // The next four cases share blockA's texture and differ only in collision
                    // mode, which Update and DrawTiles treat differently.
                    return LoadTile(blockA, TileCollision.Impassable);
                case '!':
                    // Opens once every enemy in the level is done, see Update.
                    return LoadTile(blockA, TileCollision.TillEnemiesGone);
                case '?':
                    // Starts the 2.5-second cycle between FadedIn and FadedOut driven by
                    // fadeTimer.
                    return LoadTile(blockA, TileCollision.FadedIn);
                case '@':
                    // Collides like its mode says but is never drawn.
                    return LoadTile(blockA, TileCollision.Hidden);
                case '&':
                    // Drawn solid with glow, or translucent while the player overlaps it.
                    return LoadTile(blockA, TileCollision.Illusion);
                case '$':
                    // Counts back from TempOut to Temp in Update; the change into TempOut is made
                    // outside this class.
                    return LoadTile(blockB, TileCollision.Temp);
                case '*':
                    // Becomes Destructed when a non-piercing player bullet hits it, after which it
                    // is neither drawn nor tested against bullets.
                    return LoadTile(blockC, TileCollision.Destruct);
                // Unknown tile type character
                default:
                    // Coordinates are tile columns and rows, not pixels.
                    throw new NotSupportedException(String.Format(
                        "Unsupported tile type character '{0}' at position {1}, {2}.",
                        tileType, x, y));
            }
        }

        /// <summary>
        /// Creates a new tile. The other tile loading methods typically chain to this
        /// method after performing their special logic.
        /// </summary>
        /// <param name="name">
        /// Path to a tile texture relative to the Content/Tiles directory.
        /// </param>
        /// <param name="collision">
        /// The tile collision type for the new tile.
        /// </param>
        /// <returns>The new tile.</returns>
        private Tile LoadTile(string name, TileCollision collision)
        {
            // Every textured tile needs a matching "<name>_Glow" asset; both are loaded with the
            // same name prefix.
            return new Tile(Content.Load<Texture2D>("Tiles/" + name), Content.Load<Texture2D>("Tiles/" + name + "_Glow"), collision);
        }

        /// <summary>
        /// Loads a tile with a random appearance.
        /// </summary>
        /// <param name="baseName">
        /// The content name prefix for this group of tile variations. Tile groups are
        /// name LikeThis0.png and LikeThis1.png and LikeThis2.png.
        /// </param>
        /// <param name="variationCount">
        /// The number of variations in this group.
        /// </param>
        private Tile LoadVarietyTile(string baseName, int variationCount, TileCollision collision)
        {
            // Returns 0 to variationCount - 1, so a count of 3 picks baseName0, baseName1 or
            // baseName2.
            int index = random.Next(variationCount);
            return LoadTile(baseName + index, collision);
        }
        #region Load Tile


        /// <summary>
        /// Creates an empty passable tile for the start position.
        /// </summary>
        private Tile LoadStartTile(int x, int y)
        {
            return new Tile(null, null, TileCollision.Passable);
        }

        /// <summary>
        /// Remembers the location of the level's exit.
        /// </summary>
        private Tile LoadExitTile(int x, int y)
        {
            // Stores the pixel center; Draw shows the button prompt when the player's
            // EventRectangle contains this point.
            exits.Add(GetBounds(x, y).Center);
            return LoadTile("Exit", TileCollision.Passable);
        }

        private Tile LoadSaveTile(int x, int y)
        {
            // Saves are handled like exits: the center point drives the prompt in Draw.
            saves.Add(GetBounds(x, y).Center);
            return LoadTile("Save", TileCollision.Passable);
        }

        private Tile LoadSpikeTile(int x, int y)
        {
            // Spike damage is tested in Update by whether the player's box contains this center
            // point, so touching only the tile's edge does not hurt.
            spikes.Add(GetBounds(x, y).Center);
            return LoadTile("Spikes", TileCollision.Passable);
        }

        private Tile LoadTipTile(int x, int y)
        {
            // The index of this point in tips is the index of the scene shown for it.
            tips.Add(GetBounds(x, y).Center);
            return LoadTile("Tip", TileCollision.Passable);
        }

        /// <summary>
        /// Instantiates an enemy and puts him in the level.
        /// </summary>
        private Tile LoadEnemyTile(int x, int y, string spriteSet)
        {
            // Bottom center means the enemy stands on the tile's lower edge; UpdateEnemies later
            // relies on this to place drops back on the same row.
            Vector2 position = GetBounds(x, y).GetBottomCenter();
            // The enemy receives this level, so it is created during parsing while tiles is still
            // being filled.
            enemies.Add(new Enemy(this, position, spriteSet));

            return new Tile(null, null, TileCollision.Passable);
        }

        /// <summary>
        /// Instantiates a gem and puts it in the level.
        /// </summary>
        private Tile LoadGemTile(string gemType, int x, int y)
        {
            // Gems are placed at the tile center, unlike enemies.
            Point position = GetBounds(x, y).Center;
            gems.Add(new Gem(gemType, this, new Vector2(position.X, position.Y)));
            return new Tile(null, null, TileCollision.Passable);
        }

        private Tile LoadWeaponTile(string gemType, int x, int y)
        {
            Point position = GetBounds(x, y).Center;
            // Same as LoadGemTile; gemType here is a weapon name such as "Disc".
            gems.Add(new Gem(gemType, this, new Vector2(position.X, position.Y)));
            return new Tile(null, null, TileCollision.Passable);
        }

        private Tile LoadDropTile(string gemType, int x, int y)
        {
            Point position = GetBounds(x, y).Center;
            // Also called from UpdateEnemies after the grid exists; there the returned tile is
            // discarded and only the drops list grows.
            drops.Add(new Gem(gemType, this, new Vector2(position.X, position.Y)));
            return new Tile(null, null, TileCollision.Passable);
        }
        #endregion

        /// <summary>
        /// Unloads the level content.
        /// </summary>
        public void Dispose()
        {
            // Unloads everything loaded through this level's ContentManager, including tile, glow
            // and background textures.
            Content.Unload();
        }

        /// <summary>
        /// Gets the collision mode of the tile at a particular location.
        /// This method handles tiles outside of the levels boundries by making it
        /// impossible to escape past the left or right edges, but allowing things
        /// to jump beyond the top of the level and fall off teh bottom.
        /// </summary>
        public TileCollision GetCollision(int x, int y)
        {
            // Prevent escaping past the level ends.
            if (x < 0 || x >= Width)
                return TileCollision.Impassable;
            // Allow jumping past the level top and falling through the bottom.
            if (y < 0 || y >= Height)
                return TileCollision.Passable;
            // Inside the grid the tile's current mode is returned, so runtime changes such as
            // FadedOut or Destructed affect collision at once.
            return tiles[x, y].Collision;
        }

        /// <summary>
        /// Gets the bounding rectangle of a tile in world space.
        /// </summary>        
        public Rectangle GetBounds(int x, int y)
        {
            // Tile (3, 2) maps to a rectangle whose top-left is (3 * Tile.Width, 2 * Tile.Height)
            // in world pixels.
            return new Rectangle(x * Tile.Width, y * Tile.Height, Tile.Width, Tile.Height);
        }

        /// <summary>
        /// Width of level measured in tiles.
        /// </summary>
        public int Width
        {
            // Dimension 0 is x because tiles is indexed [x, y].
            get { return tiles.GetLength(0); }
        }

        /// <summary>
        /// Height of the level measured in tiles.
        /// </summary>
        public int Height
        {
            get { return tiles.GetLength(1); }
        }

        #region Update

        /// <summary>
        /// Updates all objects in the world, performs collision between them,
        /// and clamps the time remaining.
        /// </summary>
        public void Update(GameTime gameTime, Sound sound, SpaceAdventure.System system, PlayerIndex pIndex, ref Player player, Camera camera, AchievementHandler achievementHandler, List<Achievement> achievements)
        {
            // Counts down per frame by the elapsed milliseconds and is clamped so the
            // FadedIn/FadedOut swap below sees exactly 0.
            fadeTimer -= gameTime.ElapsedGameTime.Milliseconds;

            if (fadeTimer <= 0)
            {
                fadeTimer = 0;
            }

            // The glow only steps when this reaches 0, then reloads to 25 ms, so the pulse speed
            // does not depend on frame rate.
            this.glowTimer -= gameTime.ElapsedGameTime.Milliseconds;

            if (this.glowTimer <= 0)
            {
                this.glowTimer = 0;
            }

            if (this.glowTimer == 0)
            {
                this.glowTimer = 25;
                if (this.glowChange == 1)
                {
                    this.glow -= 5;
                }

                else
                {
                    this.glow += 5;
                }

                // The direction flips on reaching 0 or 255; because both ends are multiples of 5,
                // the byte never overshoots.
                if (this.glow <= 0 || this.glow >= 255)
                {
                    this.glowChange *= -1;
                }
            }

            if (title != null)
            {
                if (title.lifetime < title.maxLifeTime)
                {
                    title.Update(gameTime);
                }
            }

            // A dead player still falls under physics but skips input, pickups, enemies and tile
            // effects.
            if (!player.IsAlive)
            {
                // Still want to perform physics on the player.
                player.ApplyPhysics(gameTime, this);
            }
            else if (!ReachedExit)
            {
                player.Update(gameTime, sound, pIndex, this, achievements);
                // Pickups are resolved before enemies move, within the same frame.
                UpdateGems(gameTime, sound, system, ref player, achievementHandler, achievements);

                // Falling off the bottom of the level kills the player.
                Rectangle playerBounds = player.BoundingRectangle;
                // Top at or below the grid's pixel height means the whole player box has left the
                // map.
                if (playerBounds.Top >= Height * Tile.Height)
                    OnPlayerKilled(ref player);

                UpdateEnemies(gameTime, ref player, sound, camera);

                // Each spike whose center lies inside the player's box costs 1 hp unless the
                // player is already Hit; the state switch below then gives 1000 ms of
                // invincibility, so several spikes in one frame can still each take 1 hp before
                // the state changes.
                foreach (Point spike in spikes)
                {
                    if (player.BoundingRectangle.Contains(spike))
                    {
                        if (player.currentState != Player.CurrentState.Hit)
                        {
                            player.hp--;

                            if (player.hp <= 0)
                            {
                                player.hp = 0;
                            }

                            if (player.hp == 0)
                            {
                                OnPlayerKilled(ref player);
                            }
                        }

                        if (player.currentState == Player.CurrentState.Normal)
                        {
                            player.currentState = Player.CurrentState.Hit;
                            player.invincibleTimer = 1000;
                        }
                    }
                }

                // When the timer runs out, every FadedIn tile becomes FadedOut and the timer
                // restarts at 2500 ms; the second block then sees a non-zero timer and does
                // nothing this frame.
                if (this.fadeTimer == 0)
                {
                    for (int i = 0; i < this.Width; i++)
                    {
                        for (int j = 0; j < this.Height; j++)
                        {
                            if (this.tiles[i, j].Collision == TileCollision.FadedIn)
                            {
                                this.tiles[i, j].Collision = TileCollision.FadedOut;
                                this.fadeTimer = 2500;
                            }
                        }
                    }
                }

                // Reached with a zero timer only if no tile was FadedIn, so FadedOut tiles flip
                // back; together the two blocks alternate all '?' tiles every 2500 ms.
                if (this.fadeTimer == 0)
                {
                    for (int i = 0; i < this.Width; i++)
                    {
                        for (int j = 0; j < this.Height; j++)
                        {
                            if (this.tiles[i, j].Collision == TileCollision.FadedOut)
                            {
                                this.tiles[i, j].Collision = TileCollision.FadedIn;
                                this.fadeTimer = 2500;
                            }
                        }
                    }
                }

                // Stays true when the list is empty, so a level with no enemies opens its '!'
                // tiles as soon as they come near the camera.
                bool enemiesGone = true;

                foreach (Enemy e in enemies)
                {
                    if (!e.isDone)
                    {
                        enemiesGone = false;
                    }
                }

                // Only tiles inside a window around the camera (400 px left and 300 px above
                // camera.pos, up to 800 px right and 600 px below) get timer, gate and bullet
                // updates; tiles outside it keep their state until the camera approaches.
                for (int i = 0; i < this.Width; i++)
                {
                    for (int j = 0; j < this.Height; j++)
                    {
                        Vector2 position = new Vector2(i, j) * Tile.Size;
                        if (position.X > camera.pos.X - 400 && position.X < camera.pos.X + 800 && position.Y > camera.pos.Y - 300 && position.Y < camera.pos.Y + 600)
                        {
                            // A TempOut tile counts its own timer down and, at 0, becomes Temp
                            // again with the timer reset to maxTimer.
                            if (tiles[i, j].Collision == TileCollision.TempOut)
                            {
                                tiles[i, j].timer -= gameTime.ElapsedGameTime.Milliseconds;

                                if (tiles[i, j].timer <= 0)
                                {
                                    tiles[i, j].timer = 0;
                                }

                                if (tiles[i, j].timer == 0)
                                {
                                    tiles[i, j].Collision = TileCollision.Temp;
                                    tiles[i, j].timer = tiles[i, j].maxTimer;
                                }
                            }

                            // Clearing Texture as well makes the opened gate disappear from
                            // DrawTiles instead of just becoming walkable.
                            if (tiles[i, j].Collision == TileCollision.TillEnemiesGone)
                            {
                                if (enemiesGone)
                                {
                                    tiles[i, j].Collision = TileCollision.Passable;
                                    tiles[i, j].Texture = null;
                                }
                            }


                            // Bullet tests cover every tile mode except Passable and Destructed,
                            // including Hidden, FadedOut and Platform tiles.
                            if (tiles[i, j].Collision != TileCollision.Passable && tiles[i, j].Collision != TileCollision.Destructed)
                            {
                                // Only the currently selected weapon is checked, and piercing
                                // bullets pass through tiles.
                                if (!player.weapons[player.selectedWeapon].piercing)
                                {
                                    foreach (Bullet bullet in player.weapons[player.selectedWeapon].bullets)
                                    {
                                        if (bullet.collision.Intersects(tiles[i, j].collisionBox))
                                        {
                                            // A tile hit ends the bullet and spawns four
                                            // explosions moving up, down, right and left at speed
                                            // 5.
                                            bullet.isDone = true;
                                            player.weapons[player.selectedWeapon].explosions.Add(new Explosion(bullet.pos, new Vector2(0, 5)));
                                            player.weapons[player.selectedWeapon].explosions.Add(new Explosion(bullet.pos, new Vector2(0, -5)));
                                            player.weapons[player.selectedWeapon].explosions.Add(new Explosion(bullet.pos, new Vector2(5, 0)));
                                            player.weapons[player.selectedWeapon].explosions.Add(new Explosion(bullet.pos, new Vector2(-5, 0)));

                                            if (tiles[i, j].Collision == TileCollision.Destruct)
                                            {
                                                tiles[i, j].Collision = TileCollision.Destructed;
                                            }
                                        }
                                    }
                                }

                                // Enemy bullets are tested only for enemies on screen whose weapon
                                // is non-piercing.
                                for (int e = 0; e < enemies.Count; e++)
                                {
                                    if (enemies[e].isOnScreen)
                                    {
                                        if (enemies[e].weapon != null && !enemies[e].weapon.piercing)
                                        {
                                            foreach (Bullet eBullet in enemies[e].weapon.bullets)
                                            {
                                                // With a blocking player weapon, any player bullet
                                                // touching an enemy bullet cancels the enemy bullet
                                                // with the same four-way burst.
                                                if (player.weapons[player.selectedWeapon].blocking)
                                                {
                                                    foreach (Bullet pBullet in player.weapons[player.selectedWeapon].bullets)
                                                    {
                                                        if (pBullet.collision.Intersects(eBullet.collision))
                                                        {
                                                            eBullet.isDone = true;
                                                            enemies[e].weapon.explosions.Add(new Explosion(eBullet.pos, new Vector2(0, 5)));
                                                            enemies[e].weapon.explosions.Add(new Explosion(eBullet.pos, new Vector2(0, -5)));
                                                            enemies[e].weapon.explosions.Add(new Explosion(eBullet.pos, new Vector2(5, 0)));
                                                            enemies[e].weapon.explosions.Add(new Explosion(eBullet.pos, new Vector2(-5, 0)));
                                                        }
                                                    }
                                                }

                                                // Enemy bullets stop on the same solid tiles that
                                                // stop player bullets.
                                                if (eBullet.collision.Intersects(tiles[i, j].collisionBox))
                                                {
                                                    eBullet.isDone = true;
                                                    enemies[e].weapon.explosions.Add(new Explosion(eBullet.pos, new Vector2(0, 5)));
                                                    enemies[e].weapon.explosions.Add(new Explosion(eBullet.pos, new Vector2(0, -5)));
                                                    enemies[e].weapon.explosions.Add(new Explosion(eBullet.pos, new Vector2(5, 0)));
                                                    enemies[e].weapon.explosions.Add(new Explosion(eBullet.pos, new Vector2(-5, 0)));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Clamp the time remaining at zero.
            if (timeRemaining < TimeSpan.Zero)
                timeRemaining = TimeSpan.Zero;
        }

        /// <summary>
        /// Animates each gem and checks to allows the player to collect them.
        /// </summary>
        private void UpdateGems(GameTime gameTime, TEA.Sound sound, SpaceAdventure.System adventureSystem, ref Player player, AchievementHandler achievementHandler, List<Achievement> achievements)
        {
            // Indexed loops over both lists; every item is animated, but only items not yet done
            // can be collected.
            for (int i = 0; i < gems.Count; ++i)
            {
                Gem gem = gems[i];
                gem.Update(gameTime);

                if (!gem.isDone)
                {
                    Circle bounds = gem.BoundingCircle;
                    if (bounds.Intersects(player.BoundingRectangle))
                    {
                        // The player is passed both as collectedBy and by ref; both refer to the
                        // same object here.
                        OnGemCollected(gem, player, sound, adventureSystem, ref player, achievementHandler, achievements);
                    }
                }
            }

            for (int i = 0; i < drops.Count; ++i)
            {
                Gem drop = drops[i];
                drop.Update(gameTime);

                if (!drop.isDone)
                {
                    // Drops are collected the same way as gems, using their bounding circle
                    // against the player's box.
                    if (drop.BoundingCircle.Intersects(player.BoundingRectangle))
                    {
                        OnGemCollected(drop, player, sound, adventureSystem, ref player, achievementHandler, achievements);
                    }
                }
            }
        }

        private void UpdateEnemies(GameTime gameTime, ref Player player, Sound sound, Camera camera)
        {
            foreach (Enemy enemy in enemies)
            {
                // Every enemy updates each frame, including ones off screen, and receives the
                // player's weapons to check its own hits.
                enemy.Update(gameTime, player.weapons, random, sound, camera);

                if (!enemy.isDone)
                {
                    // Contact damage and death handling happen only while the enemy is on screen.
                    if (enemy.isOnScreen)
                    {
                        if (enemy.BoundingRectangle.Intersects(player.BoundingRectangle))
                        {
                            // Contact costs 1 hp unless the player is already Hit, then starts
                            // 1000 ms of invincibility.
                            if (player.currentState != Player.CurrentState.Hit)
                            {
                                player.hp -= 1;

                                if (player.hp <= 0)
                                {
                                    player.hp = 0;
                                }

                                if (player.hp == 0)
                                {
                                    OnPlayerKilled(ref player);
                                }
                            }

                            if (player.currentState == Player.CurrentState.Normal)
                            {
                                player.currentState = Player.CurrentState.Hit;
                                player.invincibleTimer = 1000;
                            }
                        }

                        // An enemy at exactly 0 hp is finished here, once, because the isDone
                        // check above skips it afterward.
                        if (enemy.hp == 0)
                        {
                            enemy.isDone = true;
                            // Rolls 0 to 99: 50 to 74 drops a heart (25 in 100) and 75 to 98 an
                            // energy drop (24 in 100); any other roll drops nothing.
                            int choice = random.Next(100);

                            if (choice >= 50 && choice < 75)
                            {
                                // Position is the enemy's bottom center, so for an enemy on row 4
                                // Y / Tile.Size.Y gives 5 and the minus one puts the drop on row
                                // 4.
                                LoadDropTile("h", (int)(enemy.Position.X / Tile.Size.X), (int)(enemy.Position.Y / Tile.Size.Y) - 1);
                            }

                            if (choice >= 75 && choice < 99)
                            {
                                LoadDropTile("e", (int)(enemy.Position.X / Tile.Size.X), (int)(enemy.Position.Y / Tile.Size.Y) - 1);
                            }
                        }
                    }

                    // Enemy bullets are checked even when the enemy is off screen, as long as it
                    // is not done.
                    if (enemy.weapon != null)
                    {
                        foreach (Bullet bullet in enemy.weapon.bullets)
                        {
                            if (bullet.collision.Intersects(player.BoundingRectangle))
                            {
                                if (player.currentState != Player.CurrentState.Hit)
                                {
                                    player.hp -= 1;

                                    if (player.hp <= 0)
                                    {
                                        player.hp = 0;
                                    }

                                    if (player.hp == 0)
                                    {
                                        OnPlayerKilled(ref player);
                                    }
                                }

                                if (player.currentState == Player.CurrentState.Normal)
                                {
                                    player.currentState = Player.CurrentState.Hit;
                                    player.invincibleTimer = 1000;
                                }

                                // A bullet that reaches the player always ends and bursts, even
                                // while the player is invincible.
                                bullet.isDone = true;
                                enemy.weapon.explosions.Add(new Explosion(bullet.pos, new Vector2(0, 5)));
                                enemy.weapon.explosions.Add(new Explosion(bullet.pos, new Vector2(0, -5)));
                                enemy.weapon.explosions.Add(new Explosion(bullet.pos, new Vector2(5, 0)));
                                enemy.weapon.explosions.Add(new Explosion(bullet.pos, new Vector2(-5, 0)));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called when a gem is collected.
        /// </summary>
        /// <param name="gem">The gem that was collected.</param>
        /// <param name="collectedBy">The player who collected this gem.</param>
        private void OnGemCollected(Gem gem, Player collectedBy, Sound sound, SpaceAdventure.System adventureSystem, ref Player player, AchievementHandler achievementHandler, List<Achievement> achievements)
        {
            // Credits go to the shared system object, not to this level's score.
            adventureSystem.credits += gem.PointValue;
            // A max-hp gain refills hp completely; with maxHp 5, hp 3 and maxHpUp 1, hp becomes 6.
            player.maxHp += gem.maxHpUp;

            if (gem.maxHpUp > 0)
            {
                player.hp = player.maxHp;
            }

            // The heal is added after any refill and clamped, so hp never exceeds maxHp.
            player.hp += gem.hpUp;

            if (player.hp > player.maxHp)
            {
                player.hp = player.maxHp;
            }

            // Energy follows the same pattern: raising the maximum refills ep, then epUp is added
            // and clamped.
            player.maxEp += gem.maxEpUp;

            if (gem.maxEpUp > 0)
            {
                player.ep = player.maxEp;
            }

            player.ep += gem.epUp;

            if (player.ep > player.maxEp)
            {
                player.ep = player.maxEp;
            }

            // Both values are added as given; any gem with a zero MoveUp or JumpUp leaves that
            // stat unchanged.
            player.MaxMoveSpeed += gem.MoveUp;
            player.JumpLaunchVelocity += gem.JumpUp;

            if (gem.MoveUp > 0)
            {
                foreach (Achievement achievement in achievements)
                {
                    if (achievement.handle == "Mobility Up")
                    {
                        achievement.variable += 1;
                    }
                }
            }

            // The counter rises only when JumpUp is negative.
            if (gem.JumpUp < 0)
            {
                foreach (Achievement achievement in achievements)
                {
                    if (achievement.handle == "Vertical Up")
                    {
                        achievement.variable += 1;
                    }
                }
            }

            // Each collection with a weapon name adds a new Weapon, even if the player already has
            // one of that name.
            if (gem.weaponLoader != null && gem.weaponLoader != "")
            {
                player.weapons.Add(new Weapon(gem.weaponLoader));

                // These loops set a flag to 1 when the weapon name matches the achievement's
                // handle pair, and they do not add to a count.
                foreach (Achievement achievement in achievements)
                {
                    if (achievement.handle == "Disc Driver")
                    {
                        if (gem.weaponLoader == "Disc Launcher")
                        {
                            achievement.variable = 1;
                        }
                    }
                }

                foreach (Achievement achievement in achievements)
                {
                    if (achievement.handle == "Ascii Driver")
                    {
                        if (gem.weaponLoader == "Ascii Blaster")
                        {
                            achievement.variable = 1;
                        }
                    }
                }

                foreach (Achievement achievement in achievements)
                {
                    if (achievement.handle == "Orion Driver")
                    {
                        if (gem.weaponLoader == "Orion-Ray")
                        {
                            achievement.variable = 1;
                        }
                    }
                }

                foreach (Achievement achievement in achievements)
                {
                    if (achievement.handle == "Fire Driver")
                    {
                        if (gem.weaponLoader == "FireWall")
                        {
                            achievement.variable = 1;
                        }
                    }
                }
            }

            // Runs after all stat changes, using the gem's own collection handling.
            gem.OnCollected(collectedBy, sound);
        }

        /// <summary>
        /// Called when the player is killed.
        /// </summary>
        /// <param name="player">The player who was killed.</param>
        private void OnPlayerKilled(ref Player player)
        {
            // Sets the global game state to GameOver right after the player's own death handling,
            // so every death path ends the run.
            player.OnKilled();
            Main.currentState = Main.CurrentState.GameOver;
        }

        /// <summary>
        /// Called when the player reaches the level's exit.
        /// </summary>
        public void OnExitReached(Sound sound, ref Player player)
        {
            // After this, reachedExit stops Update from moving the player, gems and enemies.
            player.OnReachedExit();
            sound.PlaySfx("Laser");
            reachedExit = true;
        }

        /// <summary>
        /// Restores the player to the starting point to try the level again.
        /// </summary>
        public void StartNewLife(ref Player player)
        {
            // Puts the player back at the spawn point chosen by the constructor.
            player.Reset(start);
        }
        #endregion

        #region Draw

        /// <summary>
        /// Draw everything in the level from background to foreground.
        /// </summary>
        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Camera camera, Font font, Window window, ref Player player, Cursor cursor, Color menuColor)
        {
            // Steps the second background's alpha by one each Draw call and reverses at 0 or 255,
            // so it pulses independently of Update's glow.
            if (changeDirection == 1)
            {
                phase += 1;
            }

            else
            {
                phase -= 1;
            }

            if (phase <= 0 || phase >= 255)
            {
                changeDirection *= -1;
            }

            //This draws the bottom two background layers
            for (int i = 0; i < 2; ++i)
            {
                // Layer 0 is drawn opaque; layer 1 is drawn over it with phase as its alpha.
                if (i != 1)
                {
                    spriteBatch.Draw(layers[i], Vector2.Zero, Color.White);
                }

                else
                {
                    spriteBatch.Draw(layers[i], Vector2.Zero, new Color(255, 255, 255, (int)phase));
                }
            }

            // Tiles are drawn over the backgrounds and under everything else.
            DrawTiles(gameTime, spriteBatch, camera, player);

            foreach (Gem gem in gems)
            {
                gem.Draw(gameTime, spriteBatch, camera);
            }

            foreach (Gem drop in drops)
            {
                drop.Draw(gameTime, spriteBatch, camera);
            }

            // The player is drawn after pickups but before prompts and enemies, so enemies appear
            // in front of the player.
            player.Draw(gameTime, spriteBatch, camera, cursor, menuColor);

            // Shared counter; in the tip loop it is the index into scenes, matching tips to the
            // scenes built from the header.
            int j = 0;

            foreach (Point tip in tips)
            {
                // The scene is shown only while the player's EventRectangle contains the tip's
                // center point.
                Rectangle rectangle = player.EventRectangle;

                if (rectangle.Contains(tip))
                {
                    scenes[j].Draw(spriteBatch, camera, new Vector2(tip.X, tip.Y), font, window);
                }

                j++;
            }

            foreach (Point exit in exits)
            {
                Rectangle rectangle = player.EventRectangle;

                if (rectangle.Contains(exit))
                {
                    // Draws a 32x32 button icon centered on the exit horizontally (X - 16) and 96
                    // px above its center, converted to screen space by subtracting the camera
                    // position.
                    spriteBatch.Draw(cursor.yButton, new Rectangle(exit.X - 16 - (int)camera.pos.X, exit.Y - 96 - (int)camera.pos.Y, 32, 32), Color.White);
                }
                j++;
            }

            foreach (Point save in saves)
            {
                // Uses the same prompt placement as exits.
                if (player.EventRectangle.Contains(save))
                {
                    spriteBatch.Draw(cursor.yButton, new Rectangle(save.X - 16 - (int)camera.pos.X, save.Y - 96 - (int)camera.pos.Y, 32, 32), Color.White);
                }

                j++;
            }

            foreach (Enemy enemy in enemies)
            {
                enemy.Draw(gameTime, spriteBatch, camera, ref player);
            }

            //This draws the upper background layers
            for (int i = 3; i < layers.Length; ++i)
            {
                spriteBatch.Draw(layers[i], Vector2.Zero, Color.White);
            }

            // Drawn last, over enemies and tiles, while its lifetime has not run out.
            if (title != null)
            {
                if (title.lifetime < title.maxLifeTime)
                {
                    title.DrawXLarge(spriteBatch, font);
                }
            }
        }

        /// <summary>
        /// Draws each tile in the level.
        /// </summary>
        private void DrawTiles(GameTime gametime, SpriteBatch spriteBatch, Camera camera, Player player)
        {
            // For each row tiles.
            for (int y = 0; y < Height; ++y)
            {
                // For each column.
                for (int x = 0; x < Width; ++x)
                {
                    // If there is a visible tile in that position
                    Texture2D texture = tiles[x,y].Texture;
                    // Glow is drawn only in the solid and Illusion branches below, using the
                    // shared glow alpha.
                    Texture2D glow = tiles[x, y].Glow;

                    if (texture != null)
                    {
                        // Faded-out and timed-out tiles are drawn at alpha 100 with no glow.
                        if (this.tiles[x, y].Collision == TileCollision.FadedOut || this.tiles[x, y].Collision == TileCollision.TempOut)
                        {
                            // Draw it in screen space.
                            Vector2 position = new Vector2(x, y) * Tile.Size;
                            if (position.X > camera.pos.X - 400 && position.X < camera.pos.X + 800 && position.Y > camera.pos.Y - 300 && position.Y < camera.pos.Y + 600)
                            {
                                spriteBatch.Draw(texture, position - camera.pos, new Color(255, 255, 255, 100));
                            }
                        }

                        else if (tiles[x, y].Collision == TileCollision.Hidden || tiles[x,y].Collision == TileCollision.Destructed)
                        {
                            
                        }

                        else if (tiles[x, y].Collision == TileCollision.Illusion)
                        {
                            // An Illusion tile turns translucent only while the player's box
                            // overlaps its own box.
                            if (player.BoundingRectangle.Intersects(tiles[x, y].collisionBox))
                            {
                                // Draw it in screen space.
                                Vector2 position = new Vector2(x, y) * Tile.Size;
                                if (position.X > camera.pos.X - 400 && position.X < camera.pos.X + 800 && position.Y > camera.pos.Y - 300 && position.Y < camera.pos.Y + 600)
                                {
                                    spriteBatch.Draw(texture, position - camera.pos, new Color(255, 255, 255, 100));
                                }
                            }
                            else
                            {
                                Vector2 position = new Vector2(x, y) * Tile.Size;
                                if (position.X > camera.pos.X - 400 && position.X < camera.pos.X + 800 && position.Y > camera.pos.Y - 300 && position.Y < camera.pos.Y + 600)
                                {
                                    spriteBatch.Draw(texture, position - camera.pos, Color.White);
                                    spriteBatch.Draw(glow, position - camera.pos, new Color(255, 255, 255, (int)this.glow));
                                }
                            }

                        }

                        else
                        {
                            // Draw it in screen space.
                            Vector2 position = new Vector2(x, y) * Tile.Size;
                            // Every other textured tile (Impassable, Platform, Temp,
                            // TillEnemiesGone, FadedIn, Destruct) is drawn opaque with the pulsing
                            // glow, inside the same camera window Update uses.
                            if (position.X > camera.pos.X - 400 && position.X < camera.pos.X + 800 && position.Y > camera.pos.Y - 300 && position.Y < camera.pos.Y + 600)
                            {
                                spriteBatch.Draw(texture, position - camera.pos, Color.White);
                                spriteBatch.Draw(glow, position - camera.pos, new Color(255, 255, 255, (int)this.glow));
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Save And Load
        /// <summary>
        /// Writes one line per gem (its isDone flag) to "&lt;name&gt;_G.tea" and one line per enemy
        /// (its hp) to "&lt;name&gt;_E.tea"; LoadObjectData reads them back by list position.
        /// </summary>
        public void SaveObjectData(DorroTia.StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            // Calling End right after Begin waits for the storage selector to finish.
            IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);

            StorageDevice device = StorageDevice.EndShowSelector(result);
            // A cancelled selector gives no device; the map's objects then go unsaved.
            if (device == null) return;

            // The container name comes from Main.storagePath, shared with the loader.
            IAsyncResult r = device.BeginOpenContainer(Main.storagePath, null, null);

            // Wait for the WaitHandle to become signaled.
            r.AsyncWaitHandle.WaitOne();

            // Assigned to the caller's variable through ref, then disposed at the end of this
            // method.
            container = device.EndOpenContainer(r);

            // Close the wait handle.
            r.AsyncWaitHandle.Close();

            // Combine the save game path with the mapdata path
            string saveDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/MapData/");
            // Creates the map-data folder if needed so OpenFile can succeed on a first save.
            container.CreateDirectory(saveDirectory);
            Stream stream = container.OpenFile(saveDirectory + this.name + "_G.tea", FileMode.OpenOrCreate);
            StreamWriter writer = new StreamWriter(stream);

            foreach (Gem gem in gems)
            {
                // Each line is the text form of the bool, "True" or "False", which Boolean.Parse
                // in the loader accepts.
                writer.WriteLine(gem.isDone);
            }

            writer.Close();

            stream = container.OpenFile(saveDirectory + this.name + "_E.tea", FileMode.OpenOrCreate);
            writer = new StreamWriter(stream);

            foreach (Enemy enemy in enemies)
            {
                // Every enemy's hp is written, though the loader restores only bosses.
                writer.WriteLine(enemy.hp);
            }

            writer.Close();

            container.Dispose();
        }

        /// <summary>
        /// Restores gem and boss state written by SaveObjectData; it must run after construction,
        /// since the lists it updates are filled by LoadTiles.
        /// </summary>
        public void LoadObjectData(DorroTia.StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);

            StorageDevice device = StorageDevice.EndShowSelector(result);
            // A cancelled selector gives no device; the objects then stay as the map built them.
            if (device == null) return;

            IAsyncResult r = device.BeginOpenContainer(Main.storagePath, null, null);

            // Wait for the WaitHandle to become signaled.
            r.AsyncWaitHandle.WaitOne();

            container = device.EndOpenContainer(r);

            // Close the wait handle.
            r.AsyncWaitHandle.Close();

            // Combine the save game path with the mapdata path
            string saveDirectory = Path.Combine(container.DisplayName, "Data/SavedGames/MapData/");
            // Ensures the folder exists, so the existence checks below run against a valid path.
            container.CreateDirectory(saveDirectory);

            // A missing file leaves every gem as the map built it.
            if (container.FileExists(saveDirectory + this.name + "_G.tea"))
            {
                Stream stream = container.OpenFile(saveDirectory + this.name + "_G.tea", FileMode.Open);
                StreamReader reader = new StreamReader(stream);

                foreach (Gem gem in gems)
                {
                    // If the file has fewer lines than there are gems, the remaining gems keep
                    // their current state.
                    if (!reader.EndOfStream)
                    {
                        gem.isDone = Boolean.Parse(reader.ReadLine());
                    }
                }

                reader.Close();

            }

            if (container.FileExists(saveDirectory + this.name + "_E.tea"))
            {
                Stream stream = container.OpenFile(saveDirectory + this.name + "_E.tea", FileMode.Open);
                StreamReader reader = new StreamReader(stream);

                foreach (Enemy enemy in enemies)
                {
                    if (!reader.EndOfStream)
                    {
                        // Only bosses get their saved hp back; other enemies' lines are read and
                        // thrown away so the next line still lines up with the next enemy.
                        if (enemy.isBoss)
                        {
                            enemy.hp = int.Parse(reader.ReadLine());
                        }

                        else
                        {
                            reader.ReadLine();
                        }
                    }
                }

                reader.Close();
            }

            // Disposed here after the caller's container variable has been set by ref.
            container.Dispose();
        }
        #endregion
    }
}
