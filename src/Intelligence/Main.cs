/*
 * Runs the game as a state machine over CurrentState: start screen, title, name selection,
 * exploring a level, in-game menu, credits, movie, transitions and the two end screens. Each
 * Update ticks timers and audio, reads the keyboard and the chosen gamepad, then runs the branch
 * for currentState. The branches are checked in sequence, so a state set early in a frame lets a
 * later branch run in that same frame. LoadTransition, LoadMovie and LoadCredits store the current
 * state in oldState before switching, and the credits and transition paths use it to return.
 * LoadNextLevel disposes the old Level, builds the next one and reloads player content from it.
 * Draw renders the active state into an off-screen target, then stretches that target onto the
 * back buffer.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using AdventureRpg;
using SpaceAdventure;
using DorroTia;
using DorroTiaII;
using TEA;

namespace Intelligence
{
    public class Main : Game
    {
        //Variables
        private const int TargetFrameRate = 60;
        /// <summary>
        /// The 800x600 size sets the preferred back buffer, the render target and screenSize, so
        /// every screen position used in Draw is in this space.
        /// </summary>
        private const int BackBufferWidth = 800;
        private const int BackBufferHeight = 600;
        private const Buttons ContinueButton = Buttons.A;

        private GraphicsDeviceManager graphics;
        private SpriteBatch batch;

        private Font font;
        private Title title = new Title();
        private Cursor cursor;
        private Window window = new Window();
        private NameSelector nameSelector;
        private Credits credits;
        private Transition transition;

        private VideoPlayer vPlayer;
        private Video video;

        /// <summary>
        /// Passed to Title, Menu and Level every frame. Its credits value is shown in the HUD and
        /// drives the Spark Up achievements. Its saveFiles slots drive the title's load list.
        /// </summary>
        private SpaceAdventure.System system = new SpaceAdventure.System();
        private Menu menu = new Menu("Sprites/Menu");

        private Player player;
        private Camera camera = new Camera();

        public AchievementHandler achievementHandler = new AchievementHandler();
        /// <summary>
        /// Rebuilt from the database file by LoadAchievements. Update and LoadNextLevel find
        /// entries by their handle strings, so a renamed entry in that file no longer matches those
        /// checks.
        /// </summary>
        public List<Achievement> achievements;

        private StorageDeviceManager deviceManager;
        /// <summary>
        /// Passed by ref to the title, menu, level handler, system and level, so any of them may
        /// replace the container this field holds.
        /// </summary>
        private StorageContainer container;
        public LevelHandler levelHandler = new LevelHandler();

        public Texture2D gameOver;
        public Texture2D gameWon;
        private Texture2D winOverlay;
        private Texture2D loseOverlay;
        private Texture2D diedOverlay;
        public Texture2D bitTex;
        private Sound sound = new Sound();

        /// <summary>
        /// Replaced only through the two LoadNextLevel overloads, which dispose the previous Level
        /// first.
        /// </summary>
        private Level level;
        bool wasContinuePressed;
        private int levelIndex = 3;

        static readonly TimeSpan WarningTime = TimeSpan.FromSeconds(30);
        public static string storagePath;
        /// <summary>
        /// Milliseconds. Counted down and clamped at zero at the start of every Update.
        /// </summary>
        public int pauseTimer = 0;
        /// <summary>
        /// Milliseconds of lockout after an F1 toggle, so holding the key does not flip the mode
        /// every frame.
        /// </summary>
        public int fullscreenTimer = 0;
        public bool trialMode = false;

        /// <summary>
        /// Static, so a restart through LoadContent does not reset it. Callers set it to Start
        /// themselves before restarting.
        /// </summary>
        public static CurrentState currentState = CurrentState.Start;
        /// <summary>
        /// The state to return to after a transition or credits. Only LoadTransition, LoadMovie and
        /// LoadCredits write it.
        /// </summary>
        public CurrentState oldState = currentState;
        public enum CurrentState { Start, Title, Explore, Menu, Credits, Movie, Transition, GameOver, GameFinished, NameSelection }
        
        public bool movieStopped = false;
        /// <summary>
        /// Menu.Update receives this by ref. Draw stretches the 800x600 target over whatever
        /// rectangle it holds.
        /// </summary>
        public static Rectangle screenSize;
        public RenderTarget2D target;

        /// <summary>
        /// The controller chosen on the Start screen. If Space was used it keeps its default,
        /// PlayerIndex.One.
        /// </summary>
        public PlayerIndex pIndex;

        /// <summary>
        /// Milliseconds before M or Start can open the menu while exploring. Only LoadContent sets
        /// it to 500. Once it reaches zero, the key opens the menu at once.
        /// </summary>
        public int menuDelay;

        // Constructor
        public Main()
        {
            // Must be created in the constructor so the device exists when the base Game
            // initializes.
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = BackBufferWidth;
            graphics.PreferredBackBufferHeight = BackBufferHeight;
            Content.RootDirectory = "Content";

            // One frame at TargetFrameRate: 166666 ticks, 16.6666 ms.
            TargetElapsedTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / TargetFrameRate);


            // Added to Components so the base Game updates it each frame. Its two events lead to
            // the handlers below.
            deviceManager = new StorageDeviceManager(this);
            deviceManager.DeviceDisconnected += DeviceDisconnected;
            deviceManager.DeviceSelectorCanceled += DeviceSelectorCanceled;
            Components.Add(deviceManager);

            storagePath = "SolIntelligence";
            screenSize = new Rectangle(0, 0, BackBufferWidth, BackBufferHeight);
        }

        #region Device Events

        /// <summary>
        /// Event handler for the device being disconnected.
        /// </summary>
        void DeviceDisconnected(object sender, StorageDeviceEventArgs e)
        {
            // The response is set first. The rest only backs out of screens that were reading or
            // writing storage.
            e.EventResponse = StorageDeviceSelectorEventResponse.Force;

            //Ensures all proper measures are taken prior to reseting the storage container
            if (currentState != CurrentState.Start)
            {
                // A load-slot list left open on the title falls back to the main title list.
                if (currentState == CurrentState.Title && title.titlestate == Title.TitleState.Load)
                {
                    title.titlestate = Title.TitleState.Main;
                }
                // A save in progress from the menu is dropped: the menu goes back to Hub and play
                // resumes in Explore.
                if (currentState == CurrentState.Menu && menu.current_state == Menu.MenuState.Save)
                {
                    menu.current_state = Menu.MenuState.Hub;
                    currentState = CurrentState.Explore;
                }
            }
        }

        /// <summary>
        /// Event handler for the device selector being canceled.
        /// </summary>
        void DeviceSelectorCanceled(object sender, StorageDeviceEventArgs e)
        {
            // Same handling as DeviceDisconnected, applied when the player closes the device
            // selector.
            e.EventResponse = StorageDeviceSelectorEventResponse.Force;

            //Ensures all proper measures are taken prior to reseting the storage container
            if (currentState != CurrentState.Start)
            {
                if (currentState == CurrentState.Title && title.titlestate == Title.TitleState.Load)
                {
                    title.titlestate = Title.TitleState.Main;
                }
                if (currentState == CurrentState.Menu && menu.current_state == Menu.MenuState.Save)
                {
                    menu.current_state = Menu.MenuState.Hub;
                    currentState = CurrentState.Explore;
                }
            }
        }

        #endregion

        /// <summary>
        /// Load your content here
        /// </summary>
        protected override void LoadContent()
        {
            // Every screen is first drawn to this 800x600 target and then stretched onto the back
            // buffer, so the layout stays fixed in fullscreen. A restart runs this again, so the
            // target and batch of the last run are released first.
            if (target != null) target.Dispose();
            target = new RenderTarget2D(graphics.GraphicsDevice, BackBufferWidth, BackBufferHeight);
            gameOver = Content.Load<Texture2D>("Backgrounds/GameOver");
            gameWon = Content.Load<Texture2D>("Backgrounds/Victory");

            // Each run of LoadContent, including a restart, gives a new Player whose only weapon
            // is Spark.
            player = new Player();
            player.weapons = new List<Weapon>();
            player.weapons.Add(new Weapon("Spark"));

            achievements = new List<Achievement>();

            if (batch != null) batch.Dispose();
            batch = new SpriteBatch(GraphicsDevice);
            font = new Font(new Color(225, 255, 225));
            font.small = Content.Load<SpriteFont>("Fonts/small");
            font.medium = Content.Load<SpriteFont>("Fonts/medium");
            font.large = Content.Load<SpriteFont>("Fonts/large");
            font.xLarge = Content.Load<SpriteFont>("Fonts/xLarge");
            winOverlay = Content.Load<Texture2D>("Overlays/you_win");
            loseOverlay = Content.Load<Texture2D>("Overlays/you_lose");
            diedOverlay = Content.Load<Texture2D>("Overlays/you_died");

            bitTex = Content.Load<Texture2D>("Sprites/Gem");
            menu.tex = Content.Load<Texture2D>(menu.tex_path);
            system.titleTex = Content.Load<Texture2D>("Backgrounds/Title");
            // The same texture path is used for the bar, crosshair and cursor textures.
            cursor = new Cursor("System/Bar", "System/Bar", "System/Bar");
            cursor.bar = Content.Load<Texture2D>(cursor.barPath);
            cursor.crosshair = Content.Load<Texture2D>(cursor.crosshairPath);
            cursor.tex = Content.Load<Texture2D>(cursor.tex_path);
            cursor.yButton = Content.Load<Texture2D>("System/YButton");
            cursor.xButton = Content.Load<Texture2D>("System/XButton");
            cursor.rShoulder = Content.Load<Texture2D>("System/RShoulderButton");
            window.face_tex = Content.Load<Texture2D>("Backgrounds/Black");
            window.wide_tex = Content.Load<Texture2D>("Backgrounds/TipWindow");

            sound.audio_engine.Update();
            achievements = new List<Achievement>();

            // Builds the achievement list again from the database file, replacing the lists
            // created above.
            LoadAchievements();
            // On a first run, LoadNextLevel ends with LoadTransition, so oldState becomes Start
            // and currentState Transition. LoadMovie then makes oldState Transition and
            // currentState Movie. When the movie stops, the Movie branch goes straight to Start.
            // This level also supplies level.music for the title's new-game path.
            LoadNextLevel("Hello World",0);
            sound.PlayMusic("Keep Moving");
            LoadMovie("Logo");
            // 500 ms is 32 frames at the fixed 60 fps, since each frame subtracts 16.
            menuDelay = 500;
            title.titlestate = Title.TitleState.Main;
            // Places the title cursor on entry 0, which Update treats as a new game.
            title.pos.Y = 0;
        }


        /// <summary>
        /// Update your game state here
        /// </summary>
        protected override void Update(GameTime gametime)
        {
            // Menu timers and audio advance every frame, whatever the state.
            menu.UpdateTimer(gametime);
            sound.audio_engine.Update();
            sound.Update(gametime);
            // ElapsedGameTime.Milliseconds is only the millisecond part of the TimeSpan. At the
            // fixed 16.6 ms step it is 16 each frame, so 300 ms lasts 19 frames.
            pauseTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (pauseTimer <= 0) { pauseTimer = 0; }
            trialMode = false;
            KeyboardState keyboardState = Keyboard.GetState();
            GamePadState gamepadState = GamePad.GetState(PlayerIndex.One);

            if (fullscreenTimer > 0)
            {
                fullscreenTimer -= gametime.ElapsedGameTime.Milliseconds;
                if (fullscreenTimer <= 0)
                {
                    fullscreenTimer = 0;
                }
            }

            // If windowed with the timer at 0, the first branch goes fullscreen and sets the timer
            // to 300. The second branch then sees 300 and does not undo the change. ApplyChanges
            // still runs on every frame that F1 is held.
            if (keyboardState.IsKeyDown(Keys.F1))
            {
                if (!graphics.IsFullScreen && fullscreenTimer == 0)
                {
                    graphics.IsFullScreen = true;
                    fullscreenTimer = 300;
                }
                if (graphics.IsFullScreen && fullscreenTimer == 0)
                {
                    graphics.IsFullScreen = false;
                    fullscreenTimer = 300;
                }
                graphics.ApplyChanges();
            }

            if (currentState != CurrentState.Start)
            {
                gamepadState = GamePad.GetState(pIndex);
            }

            //Detect which controller is used to start
            if (currentState == CurrentState.Start)
            {
                // Space or Start on any of the four pads leaves the start screen.
                if (Keyboard.GetState().IsKeyDown(Keys.Space)
                    || GamePad.GetState(PlayerIndex.One).Buttons.Start == ButtonState.Pressed
                    || GamePad.GetState(PlayerIndex.Two).Buttons.Start == ButtonState.Pressed
                    || GamePad.GetState(PlayerIndex.Three).Buttons.Start == ButtonState.Pressed
                    || GamePad.GetState(PlayerIndex.Four).Buttons.Start == ButtonState.Pressed)
                {
                    // The checks run in order, so if several pads press Start in the same frame,
                    // the highest-numbered one becomes pIndex. Space leaves pIndex unchanged.
                    if (GamePad.GetState(PlayerIndex.One).Buttons.Start == ButtonState.Pressed)
                    {
                        pIndex = PlayerIndex.One;
                    }
                    if (GamePad.GetState(PlayerIndex.Two).Buttons.Start == ButtonState.Pressed)
                    {
                        pIndex = PlayerIndex.Two;
                    }
                    if (GamePad.GetState(PlayerIndex.Three).Buttons.Start == ButtonState.Pressed)
                    {
                        pIndex = PlayerIndex.Three;
                    }
                    if (GamePad.GetState(PlayerIndex.Four).Buttons.Start == ButtonState.Pressed)
                    {
                        pIndex = PlayerIndex.Four;
                    }
                    sound.PlayMusic("Keep Moving");
                    // The Title branch below runs in this same frame.
                    currentState = CurrentState.Title;
                }
            }

            if (currentState == CurrentState.Title)
            {
                title.Update(gametime, pIndex, player, sound, system, graphics.GraphicsDevice, deviceManager, ref container);
                // A confirm is accepted only when the title's timer is zero. Confirming on the
                // load list sets it back to clickDelay, so a held button does not fire again at
                // once.
                if (title.timer == 0)
                {
                    if (keyboardState.IsKeyDown(Keys.Enter) || gamepadState.IsButtonDown(Buttons.A))
                    {
                        if (title.titlestate == Title.TitleState.Main)
                        {
                            // Entry 0 starts a new game: it clears permanent object data, loads
                            // achievements from storage, zeroes credits and opens name selection
                            // with the default name Sol.
                            if (title.pos.Y == 0)
                            {
                                try
                                {
                                    levelHandler.PermEmptyObjectData(deviceManager, ref container);
                                    achievementHandler.Load(deviceManager, ref container, achievements);
                                    sound.PlayMusic(level.music);
                                    system.credits = 0;
                                    nameSelector = new NameSelector("Sol");
                                    currentState = CurrentState.NameSelection;
                                    // currentState is already NameSelection here, so LoadCredits
                                    // stores that as oldState, and the Credits branch returns to
                                    // name selection when the opening credits finish.
                                    LoadCredits("Opening Credits", "Backgrounds/GreenLight Glow", "Keep Moving");
                                }
                                catch
                                {
                                    // Any storage failure restarts through LoadContent, which
                                    // rebuilds the content and plays the logo movie again.
                                    LoadContent();
                                }
                            }

                            if (title.pos.Y == 2)
                            {
                                Exit();
                            }
                            // End credits started from the title store Title as oldState, so they
                            // return to the title.
                            if (title.pos.Y == 3)
                            {
                                LoadCredits("End Credits", "Backgrounds/Stars", "Keep Moving");
                            }
                        }
                        if (title.titlestate == Title.TitleState.Load)
                        {
                            // title.pos.Y is the slot index into saveFiles. A slot with zero
                            // hoursSaved is skipped, but the timer below is still reset.
                            if (system.saveFiles[(int)title.pos.Y].hoursSaved != 0)
                            {
                                try
                                {
                                    if (!trialMode)
                                    {
                                        // Order matters. Permanent data is cleared, then loaded
                                        // from the slot. The system, player and menu are restored,
                                        // and then achievements. The saved level is built at the
                                        // saved position. LoadObjectData must come last because it
                                        // acts on the level just created.
                                        levelHandler.PermEmptyObjectData(deviceManager, ref container);
                                        levelHandler.PermLoadObjectData((int)title.pos.Y, deviceManager, ref container);
                                        system.Load((int)title.pos.Y, menu, ref player, ref container, deviceManager);
                                        achievementHandler.Load(deviceManager, ref container, achievements);
                                        LoadNextLevel(system.saveFiles[(int)title.pos.Y].levelName, system.saveFiles[(int)title.pos.Y].playerPos);
                                        level.LoadObjectData(deviceManager, ref container);
                                        currentState = CurrentState.Explore;
                                    }
                                }
                                catch
                                {
                                    // After a failed load, LoadContent restarts, the cursor moves
                                    // back to entry 0 and the click delay is reset.
                                    LoadContent();
                                    title.timer = title.clickDelay;
                                    title.pos.Y = 0;
                                }
                            }
                            title.timer = title.clickDelay;
                        }

                    }
                }
            }

            if (currentState == CurrentState.NameSelection)
            {
                // Writes the chosen name straight into player.name through the ref.
                nameSelector.Update(gametime, pIndex, ref player.name);
            }
            
            if (currentState == Main.CurrentState.Explore)
            {
                // Counts down in milliseconds and clamps at zero, like pauseTimer.
                menuDelay -= gametime.ElapsedGameTime.Milliseconds;
                if (menuDelay <= 0) { menuDelay = 0; }
                foreach (Achievement a in achievements)
                {
                    // Each Spark Up achievement keeps the highest credit count seen, and it only
                    // grows. With variable 40 and credits falling to 25, it stays 40.
                    if (a.handle == "Spark Up I" || a.handle == "Spark Up II" || a.handle == "Spark Up III" || a.handle == "Spark Up IV" || a.handle == "Spark Up V" || a.handle == "Spark Up VI" || a.handle == "Spark Up Max")
                    {
                        if (a.variable < system.credits)
                        {
                            a.variable = system.credits;
                        }
                    }
                }
                achievementHandler.Update(gametime, achievements, sound);
                // HandleInput can switch to Menu at a save point, or to Start after a failure, so
                // the state is checked again before the level updates.
                HandleInput();
                
                if (currentState == Main.CurrentState.Explore)
                {
                    // The camera follows the player position from before this frame's level
                    // update.
                    camera.Update(player.Position);
                    level.Update(gametime, sound, system, pIndex, ref player, camera,achievementHandler,achievements);
                    if (keyboardState.IsKeyDown(Keys.M) || gamepadState.IsButtonDown(Buttons.Start))
                    {
                        if (menuDelay == 0)
                        {
                            currentState = Main.CurrentState.Menu;
                        }
                    }
                }
            }

            if (currentState == Main.CurrentState.Menu)
            {
                //Exit Menu
                if (keyboardState.IsKeyDown(Keys.Back) || gamepadState.IsButtonDown(Buttons.B))
                {
                    if (menu.current_state == Menu.MenuState.Hub || menu.current_state == Menu.MenuState.Save)
                    {
                        if (menu.timer == 0)
                        {
                            if (menu.current_state == Menu.MenuState.Hub)
                            {
                                currentState = Main.CurrentState.Explore;
                            }
                            if (menu.current_state == Menu.MenuState.Save)
                            {
                                menu.current_state = Menu.MenuState.Hub;
                                currentState = Main.CurrentState.Explore;
                            }
                        }
                    }
                }

                //Select
                if (keyboardState.IsKeyDown(Keys.Enter) || gamepadState.IsButtonDown(Buttons.A))
                {
                    if (menu.current_state == Menu.MenuState.Hub)
                    {
                        if (menu.timer == 0)
                        {
                            // On the hub, entry 3 resumes play and entry 4 quits the game.
                            if (menu.pos[0].Y == 3)
                            {
                                currentState = Main.CurrentState.Explore;
                            }
                            if (menu.pos[0].Y == 4)
                            {
                                Exit();
                            }
                        }
                    }
                }

                //Menu Updates
                menu.Update(gametime, pIndex, level, player, achievements, achievementHandler, levelHandler, deviceManager, 
                    graphics.GraphicsDevice, ref system, ref screenSize, ref container, sound);
            }

            if (currentState == Main.CurrentState.Movie)
            {
                // Escape, B or the end of the video stops the movie. The player is then disposed,
                // and the state goes to Start, not to oldState.
                if (keyboardState.IsKeyDown(Keys.Escape) || gamepadState.IsButtonDown(Buttons.B))
                {
                    movieStopped = true;
                }
                if (vPlayer.State == MediaState.Stopped)
                {
                    movieStopped = true;
                }
                if (movieStopped == true)
                {
                    vPlayer.Dispose();
                    currentState = CurrentState.Start;
                }
            }

            if (currentState == CurrentState.Credits)
            {
                credits.Update(gametime, pIndex);
                if (credits.isDone)
                {
                    // Credits return to Title or NameSelection when they were started from there.
                    // Otherwise the level name decides between GameFinished and Explore. Entering
                    // Internet runs LoadCredits, which stores GameFinished, and then
                    // LoadTransition, which stores Credits. So the transition plays first, the
                    // credits follow, and Internet leads here to GameFinished.
                    if (oldState == CurrentState.Title)
                    {
                        currentState = CurrentState.Title;
                    }
                    else if (oldState == CurrentState.NameSelection)
                    {
                        currentState = CurrentState.NameSelection;
                    }
                    else if (level.name == "Internet")
                    {
                        currentState = CurrentState.GameFinished;
                    }
                    else
                    {
                        currentState = CurrentState.Explore;
                    }
                    // Resumes the track that was playing when LoadCredits was called.
                    sound.PlayMusic(credits.oldMusic);
                }
            }

            if (currentState == CurrentState.Transition)
            {
                // Only advances the transition. Draw applies the switch back to oldState once the
                // transition reports isDone.
                transition.Update();
            }

            if (currentState == CurrentState.GameOver)
            {
                if (keyboardState.IsKeyDown(Keys.Y) || gamepadState.IsButtonDown(Buttons.Y))
                {
                    // State and title are reset before LoadContent. LoadContent then plays the
                    // logo movie, which returns to Start when it ends.
                    currentState = CurrentState.Start;
                    title.titlestate = Title.TitleState.Main;
                    LoadContent();
                }
            }

            if (currentState == Main.CurrentState.GameFinished)
            {
                // The win screen accepts Y, A, Space or Start, while the game-over screen accepts
                // only Y.
                if (keyboardState.IsKeyDown(Keys.Y) || gamepadState.IsButtonDown(Buttons.A) || 
                    keyboardState.IsKeyDown(Keys.Space) || gamepadState.IsButtonDown(Buttons.Start))
                {
                    currentState = CurrentState.Start;
                    title.titlestate = Title.TitleState.Main;
                    LoadContent();
                }
            }

            base.Update(gametime);
        }

        /// <summary>
        /// Handles input for exits and save points.
        /// </summary>
        private void HandleInput()
        {
            // Reads input again, using the pad chosen on the start screen.
            KeyboardState keyboardState = Keyboard.GetState();
            GamePadState gamepadState = GamePad.GetState(pIndex);

            //Allows player to use an exit or a save point after pressing P or Y
            if (keyboardState.IsKeyDown(Keys.P)
                || gamepadState.Buttons.Y == ButtonState.Pressed)
            {
                //Check wether or not player has landed on an exit
                int map = 0;
                // map counts every exit, reached or not, so mapEntry indexes mapPaths and
                // mapLocations in the same order as exits. Standing on the third exit gives
                // mapEntry 2. If several exits fall inside the event rectangle, the last one wins.
                foreach (Point exit in level.exits)
                {
                    if (player.IsAlive && player.IsOnGround)
                    {
                        Rectangle eventRect = player.EventRectangle;
                        if (eventRect.Contains(exit))
                        {
                            // OnExitReached runs before mapEntry is set. The actual level change
                            // waits for the ReachedExit check below.
                            level.OnExitReached(sound, ref player);
                            level.mapEntry = map;
                        }
                    }
                    
                    map++;
                }

                //Check whether or not player has reached a save point
                foreach (Point save in level.saves)
                {
                    if (player.IsAlive && player.IsOnGround)
                    {
                        if (player.EventRectangle.Contains(save))
                        {
                            // At a save point the menu opens on its Save page and the save list is
                            // read. If reading fails, the game returns to the hub and to Explore.
                            try
                            {
                                currentState = CurrentState.Menu;
                                menu.current_state = Menu.MenuState.Save;
                                system.LoadSaveFiles(ref container, deviceManager);
                            }
                            catch
                            {
                                menu.current_state = Menu.MenuState.Hub;
                                currentState = CurrentState.Explore;
                            }
                        }
                    }
                }
            }

            if (player.IsAlive == false)
            {
                // Runs on every Explore frame in which the player is dead.
                level.StartNewLife(ref player);
            }

            if (level.ReachedExit)
            {
                try
                {
                    // The old level's object data is saved while it still exists. The entry point
                    // comes from parsing mapLocations as an integer: "2" gives exitPoint 2. After
                    // the new level is built, its own data is loaded. A parse or storage failure
                    // restarts the game.
                    level.SaveObjectData(deviceManager, ref container);
                    LoadNextLevel(level.mapPaths[level.mapEntry], int.Parse(level.mapLocations[level.mapEntry]));
                    level.LoadObjectData(deviceManager, ref container);
                }
                catch
                {
                    currentState = CurrentState.Start;
                    title.titlestate = Title.TitleState.Main;
                    LoadContent();
                }
                
            }
        }

        private void LoadNextLevel(string filename, int exitPoint)
        {
            // These checks use the name of the level being left and the entry point of the next
            // one. Leaving Bit Learning into entry 2 sets Capable to 1.
            if (level != null)
            {
                // Reaching Internet sets GameFinished and starts the end credits before the level
                // is built. The transition started below then stores Credits as oldState.
                if (filename == "Internet")
                {
                    currentState = CurrentState.GameFinished;
                    sound.PlayMusic("Wonder Land");
                    LoadCredits("End Credits", "Backgrounds/Stars", "Wonder Land");
                }

                if (level.name == "Bit Learning" && exitPoint == 2)
                {
                    foreach (Achievement a in achievements)
                    {
                        if (a.handle == "Capable")
                        {
                            a.variable = 1;
                        }
                    }
                }
                if (level.name == "RGB Brights" && exitPoint == 2)
                {
                    foreach (Achievement a in achievements)
                    {
                        if (a.handle == "High Brights")
                        {
                            a.variable = 1;
                        }
                    }
                }
                if (level.name == "The Tower Disc Drive" && exitPoint == 2)
                {
                    foreach (Achievement a in achievements)
                    {
                        if (a.handle == "Tower Power")
                        {
                            a.variable = 1;
                        }
                    }
                }
                if (level.name == "Heat Sink FireWall" && exitPoint == 2)
                {
                    foreach (Achievement a in achievements)
                    {
                        if (a.handle == "Cooled Off")
                        {
                            a.variable = 1;
                        }
                    }
                }
                if (level.name == "Ascii Crypt" && exitPoint == 2)
                {
                    foreach (Achievement a in achievements)
                    {
                        if (a.handle == "What The !$#@")
                        {
                            a.variable = 1;
                        }
                    }
                }
            }
            //The level file is named after the level
            string levelPath = "Data/Maps/" + filename + ".txt";

            // The old level is disposed before the new one is built, so no later step here may use
            // it.
            if (level != null)
            {
                level.Dispose();
            }

            level = new Level(Services, levelPath,exitPoint,ref player);
            level.name = filename;
            // The title Counter starts at x -128, left of the 800-wide screen, near the bottom
            // edge.
            level.title = new Counter(level.name, new Vector2(-128, 536), Color.White, new Vector2(2.5f, 0f));
            // The player is placed at the new level's start after the constructor has run.
            player.Position = level.start;
            // Weapon textures load through the new level's Content, so this must follow the
            // construction.
            LoadPlayerContent();
            sound.PlayMusic(level.music);
            // Stores the current state as oldState and switches to Transition, which Draw ends by
            // restoring it.
            LoadTransition(0, Color.White, 4);
            if (level.name == "The Tower 1F")
            {
                // Area credits appear only while the matching achievement is still locked. Because
                // they follow LoadTransition, they store Transition as oldState, and when they
                // finish they fall through to Explore. The achievement variable is set to 1 on
                // every visit.
                if (achievementHandler.GetAchievement("Foot Soldier", achievements).isUnlocked == false)
                {
                    LoadCredits("The Tower", "Backgrounds/Swirl Glow", "Keep Moving");
                }
                foreach (Achievement a in achievements)
                {
                    if (a.handle == "Foot Soldier")
                    {
                        a.variable = 1;
                    }
                }
            }
            if (level.name == "Ascii Plug")
            {
                if (achievementHandler.GetAchievement("Key Card", achievements).isUnlocked == false)
                {
                    LoadCredits("Ascii", "Backgrounds/Dots B", "Keep Moving");
                }
                foreach (Achievement a in achievements)
                {
                    if (a.handle == "Key Card")
                    {
                        a.variable = 1;
                    }
                }
            }
            if (level.name == "RGB Snakes")
            {
                if (achievementHandler.GetAchievement("Dimmer Switch", achievements).isUnlocked == false)
                {
                    LoadCredits("RGB", "Backgrounds/RGB Glow", "Keep Moving");
                }
                foreach (Achievement a in achievements)
                {
                    if (a.handle == "Dimmer Switch")
                    {
                        a.variable = 1;
                    }
                }
            }
            if (level.name == "Heat Sink B1")
            {
                if (achievementHandler.GetAchievement("Fired Up", achievements).isUnlocked == false)
                {
                    LoadCredits("Heat Sink", "Backgrounds/BlueSpark Glow", "Keep Moving");
                }
                foreach (Achievement a in achievements)
                {
                    if (a.handle == "Fired Up")
                    {
                        a.variable = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Used when loading a save. It starts no transition or credits, updates no achievements,
        /// sets no title Counter and leaves currentState to the caller.
        /// </summary>
        private void LoadNextLevel(string filename, Vector2 position)
        {
            //The level file is named after the level
            string levelPath = "Data/Maps/" + filename + ".txt";

            if (level != null)
            {
                level.Dispose();
            }

            level = new Level(Services, levelPath, position, ref player);
            level.name = filename;
            player.Position = level.start;
            LoadPlayerContent();
            sound.PlayMusic(level.music);
        }

        private void ReloadCurrentLevel()
        {
        }

        #region Draw

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            // Everything up to the back-buffer step draws into the 800x600 target.
            graphics.GraphicsDevice.SetRenderTarget(target);
            graphics.GraphicsDevice.Clear(Color.Black);

            if (currentState == CurrentState.Start)
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                font.Draw(batch, font.xLarge, "Sol Intelligence", new Vector2(192, 256));
                font.Draw(batch, font.large, "Press Space", new Vector2(304, 320));
                if (trialMode)
                {
                    font.Draw(batch, font.small, "Trial Mode: Loading Restricted", new Vector2(224, 384));
                }
                batch.End();
            }

            if (currentState == CurrentState.Title)
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                title.Draw(batch, font, cursor, window, system);
                batch.End();
            }
            if (currentState == CurrentState.NameSelection)
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                nameSelector.Draw(batch, window, cursor, font);
                batch.End();
            }

            // The level and HUD draw under the menu as well, and the menu overlay follows in its
            // own batch on top.
            if (currentState == CurrentState.Explore || currentState == CurrentState.Menu)
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                try
                {
                    level.Draw(gameTime, batch, camera, font, window, ref player, cursor, menu.playerColor);
                    achievementHandler.Draw(batch, font);
                }
                catch
                {
                    // If drawing the level or achievements throws, player content is reloaded, and
                    // the HUD still draws in the open batch.
                    LoadPlayerContent();
                }
                
                DrawHud();
                batch.End();
                if (currentState == CurrentState.Menu)
                {
                    batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                    menu.Draw(batch, window, font, cursor, player, achievements, achievementHandler, system, new int[100]);
                    batch.End();
                }
            }

            if (currentState == CurrentState.Transition)
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                transition.Draw(batch);
                // The return to oldState happens here in Draw, after the last transition frame has
                // been drawn.
                if (transition.isDone)
                {
                    currentState = oldState;
                }
                batch.End();
            }

            if (currentState == CurrentState.Credits)
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                credits.Draw(batch, font);
                batch.End();
            }

            if (currentState == CurrentState.GameOver)
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                batch.Draw(gameOver, Vector2.Zero, Color.White);
                batch.End();
            }
            if (currentState == CurrentState.GameFinished)
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                batch.Draw(gameWon, Vector2.Zero, Color.White);
                batch.End();
            }
            
            if (currentState == CurrentState.Movie)
            {
                batch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
                // A frame is fetched only while the video is playing, then stretched over
                // screenSize.
                if (vPlayer.State != MediaState.Stopped)
                {
                    Texture2D frame = vPlayer.GetTexture();
                    batch.Draw(frame, Main.screenSize, Color.White);
                }
                batch.End();
            }

            // Switch back to the actual back buffer of the GPU for drawing
            graphics.GraphicsDevice.SetRenderTarget(null);
            // The target is stretched over screenSize with opaque blending, so its alpha is
            // ignored on the back buffer.
            graphics.GraphicsDevice.Clear(Color.Black);

            // Begin a new sprite batch
            batch.Begin(SpriteSortMode.Immediate, BlendState.Opaque);

            // Draw the 2D rendering target to the back buffer
            batch.Draw(target, screenSize, Color.White);
            batch.End();

            // Draw anything else left
            base.Draw(gameTime);

        }

        /// <summary>
        /// Draws game statistics such as bits.
        /// </summary>
        private void DrawHud()
        {
            // Draws inside the batch the caller has open: a gem icon at (56,24), 70x36, with the
            // credit count drawn over it at (64,32).
            batch.Draw(bitTex, new Rectangle(56, 24, 70, 36), Color.White);
            font.Draw(batch, font.small, system.credits + "",new Vector2(64, 32));
        }

        /// <summary>
        /// Draws a string with a shadow.
        /// </summary>
        private void DrawShadowedString(SpriteFont font, string value, Vector2 position, Color color)
        {
            // The black copy is drawn one pixel right and down first, so the colored text lands on
            // top of it.
            batch.DrawString(font, value, position + new Vector2(1.0f, 1.0f), Color.Black);
            batch.DrawString(font, value, position, color);
        }

        #endregion

        #region Content Loaders

        public void LoadPlayerContent()
        {
            // Weapon textures come from the current level's Content, and the player sprites from
            // the game's Content. The explosion path reuses bulletTexPath.
            foreach (Weapon weapon in player.weapons)
            {
                weapon.bulletTex = level.Content.Load<Texture2D>("Sprites/Particles/" + weapon.bulletTexPath);
                weapon.explosionTex = level.Content.Load<Texture2D>("Sprites/Particles/Explosions/" + weapon.bulletTexPath);
                weapon.iconTex = level.Content.Load<Texture2D>("Sprites/Particles/Icons/" + weapon.iconTexPath);
            }
            player.idleAnimation = new Animation(Content.Load<Texture2D>("Sprites/Player/Idle"), 0.1f, true);
            player.runAnimation = new Animation(Content.Load<Texture2D>("Sprites/Player/Run"), 0.1f, true);
            player.jumpAnimation = new Animation(Content.Load<Texture2D>("Sprites/Player/Jump"), 0.07f, true);
            player.celebrateAnimation = new Animation(Content.Load<Texture2D>("Sprites/Player/Celebrate"), 0.1f, false);
            player.dieAnimation = new Animation(Content.Load<Texture2D>("Sprites/Player/Die"), 0.1f, false);
            player.hpBar = Content.Load<Texture2D>("Sprites/Bar");
            // The collision box is 40% of the frame width, centered, and 80% of the frame width
            // tall, aligned to the bottom. For a 64x64 frame: width 25, left (64-25)/2=19, height
            // 51, top 64-51=13, giving (19,13,25,51).
            int width = (int)(player.idleAnimation.FrameWidth * 0.4);
            int left = (player.idleAnimation.FrameWidth - width) / 2;
            int height = (int)(player.idleAnimation.FrameWidth * 0.8);
            int top = player.idleAnimation.FrameHeight - height;
            player.localBounds = new Rectangle(left, top, width, height);
        }

        public void LoadAchievements()
        {
            achievements = new List<Achievement>();
            // A path relative to the working directory. The first line is skipped as a header.
            // Only the first tab-separated column of each remaining line is used as the handle.
            System.IO.StreamReader achievementList = new System.IO.StreamReader("Data/Database/Achievement.txt");
            achievementList.ReadLine();
            while (!achievementList.EndOfStream)
            {
                string line = achievementList.ReadLine();
                string[] data = line.Split('\t');
                achievements.Add(new Achievement(data[0]));
            }
            foreach (Achievement a in achievements)
            {
                // Icon textures load after the whole list is read, using the paths each
                // Achievement gives.
                a.tex = Content.Load<Texture2D>("System/Icons/" + a.texPath);
                a.mysteryTex = Content.Load<Texture2D>("System/Icons/" + a.mysteryTexPath);
            }
            achievementList.Close();
        }

        public void LoadTransition(int tranType, Color color, int speed)
        {
            // oldState must be stored before switching, or the transition would return to itself.
            oldState = currentState;
            currentState = CurrentState.Transition;
            transition = new Transition(tranType, color, speed);
            transition.screenTex = Content.Load<Texture2D>(transition.screenTexPath);
        }

        public void LoadMovie(string filename)
        {
            // oldState is stored here, but the Movie branch always goes to Start when the movie
            // ends.
            oldState = currentState;
            currentState = CurrentState.Movie;
            video = Content.Load<Video>("System/" + filename);
            vPlayer = new VideoPlayer();
            vPlayer.Play(video);
            movieStopped = false;
        }

        public void LoadCredits(string filename, string bkg, string music)
        {
            oldState = currentState;
            currentState = CurrentState.Credits;
            credits = new Credits(filename, bkg);
            // The playing track's name is stored before the credits music starts, so the Credits
            // branch can restore it.
            credits.oldMusic = sound.bgm.Name;
            sound.PlayMusic(music);
            credits.tex = Content.Load<Texture2D>(credits.texPath);
        }

        #endregion
    }
}
