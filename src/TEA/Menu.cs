/*
 * Runs an in-game pause menu as a state machine over MenuState. Update is called once per frame.
 * It reads the keyboard and gamepad, waits out a shared millisecond cooldown, and moves a
 * per-layer cursor held in pos. It changes current_state or layer on confirm and back, edits the
 * caller's screen rectangle and playerColor on the config screens, and runs the save sequence.
 * Draw renders whichever state is current from the same fields, and UpdateTimer feeds the
 * play-time counters shown on the hub.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Intelligence;
using SpaceAdventure;
using DorroTiaII;
using DorroTia;
using Microsoft.Xna.Framework.Storage;


namespace TEA
{
    /// <summary>
    /// Holds menu state between frames; Update, Draw and UpdateTimer all share these public fields,
    /// so changing what one field means touches all three.
    /// </summary>
    public class Menu
    {
        /// <summary>
        /// Only Hub, Status, Achievements and Config are entered from the hub here; Back returns
        /// every listed state except Hub to Hub from layer 0.
        /// </summary>
        public enum MenuState {Hub, Status, Items, Equip, Techs, Magicks, Special, Party, Save, Config, Achievements}

        /// <summary>
        /// Layer 0 is a screen's main list and layer 1 its editing level; the shown code only sets
        /// 0 or 1, and the value indexes pos.
        /// </summary>
        public int layer = 0;

        /// <summary>
        /// Input cooldown in milliseconds: Update ignores all input until it counts down to 0, and
        /// each handled press sets it to 150 (moves) or 250 (confirm, back, save).
        /// </summary>
        public int timer = 0;

        /// <summary>
        /// Update and Draw use pos[0] and pos[1]; pos[2] is only cleared when a hub entry is
        /// chosen.
        /// </summary>
        public Vector2[] pos = new Vector2[3];//Index symbolizes menu layer, and subsequent value, the "Level" of that menu. ex: pos[1].y == 0f Then you are on the first row of layer 2.

        public int gold = 0;
        public int guildRank = 0;
        /// <summary>
        /// These play-time counters hold milliseconds, not the unit their names give; Draw divides
        /// hours_played, minutes_played and seconds_played by 3600000, 60000 and 1000 to show the
        /// clock.
        /// </summary>
        public int hours_played = 0;
        public int minutes_played = 0;
        public int seconds_played = 0;
        public int milliseconds_played = 0;
        /// <summary>
        /// Colour chosen on the Config colour screen, each channel stepped by 5 within 0 to 255;
        /// Draw previews it as a tinted swatch.
        /// </summary>
        public Color playerColor = Color.White;
        public string tex_path;
        /// <summary>
        /// Draw paints this as the full background at the origin, so it has to be assigned before
        /// Draw is called.
        /// </summary>
        public Texture2D tex;
        /// <summary>
        /// Set true when any step of the save sequence throws, and false after a full save.
        /// </summary>
        public bool saveFailed = false;

        /// <summary>
        /// Effect names passed to Sound.PlaySfx for moves, confirm and back.
        /// </summary>
        public string sound_cursor = "cursor";
        public string sound_yes = "decision";
        public string sound_no = "cancel";

        public MenuState current_state;

        public Menu(string path)
        {
            
            // Only the texture path is kept; tex stays null until something assigns it.
            tex_path = path;
            current_state = MenuState.Hub;
        }



        /// <summary>
        /// Adds the frame's elapsed milliseconds to three counters that wrap at different limits,
        /// so each one gives a single clock field after Draw's division. After about 3,725,000 ms:
        /// hours_played / 3600000 = 1; minutes_played has wrapped once and holds about 125,000, so
        /// / 60000 = 2; seconds_played holds about 5,000, so / 1000 = 5. The hub shows 1:2:5.
        /// </summary>
        public void UpdateTimer(GameTime gametime)
        {
            // The whole frame is added in milliseconds, a frame longer than a second too.
            seconds_played += (int)gametime.ElapsedGameTime.TotalMilliseconds;

            if(seconds_played > 60000)
            {
                seconds_played = 0;

            }

            // Minutes keep their own running total, which wraps past one hour; nothing is carried
            // over from the seconds counter.
            minutes_played += (int)gametime.ElapsedGameTime.TotalMilliseconds;

            if (minutes_played > 3600000)
            {
                minutes_played = 0;

            }

            // Never wrapped; Draw divides this total by 3600000 to get the hour figure.
            hours_played += (int)gametime.ElapsedGameTime.TotalMilliseconds;


        }

        /// <summary>
        /// Handles one frame of menu input. The ref parameters let the config screens move and
        /// resize the caller's screen rectangle and let the save steps replace the storage
        /// container. Main.currentState is switched back to exploring only when a save fails.
        /// </summary>
        public void Update(GameTime gametime, PlayerIndex pIndex, Level level, Player player, List<Achievement> achievements, AchievementHandler achievementHandler, LevelHandler levelHandler, StorageDeviceManager deviceManager, GraphicsDevice device, ref SpaceAdventure.System system, ref Rectangle screen, ref StorageContainer container, Sound sound)
        {
            KeyboardState keyboard = Keyboard.GetState();
            GamePadState pad = GamePad.GetState(pIndex);
            // Milliseconds is the 0 to 999 component of the frame time, unlike the
            // TotalMilliseconds that UpdateTimer uses.
            timer -= gametime.ElapsedGameTime.Milliseconds;

            // This if covers only the clamp. The block below runs every frame but acts only once
            // the cooldown has reached 0.
            if (timer <= 0)
                timer = 0;

                // Directions are separate ifs, so a diagonal press can move both X and Y in one
                // frame, and a held input repeats every 150 ms.
                if (timer == 0)
                {
                    //Menu Movement Controls

                    if (keyboard.IsKeyDown(Keys.Down) || pad.DPad.Down == ButtonState.Pressed || pad.ThumbSticks.Left.Y < -0.5f)
                    {
                        sound.PlaySfx(sound_cursor);
                        // The row goes up first and each screen then pulls it back inside its own
                        // range, so the limits below must run after the increment.
                        pos[layer].Y += 1;
                        timer = 150;

                        // The hub has five rows, 0 to 4, matching the five labels Draw lists.
                        if (current_state == MenuState.Hub && pos[layer].Y > 4)
                            pos[layer].Y -= 1;

                        // The colour screen has three rows, R, G and B, so Y stops at 2; this also
                        // applies while layer 0 is on that screen.
                        if (current_state == MenuState.Config && pos[0].X == 3 && pos[layer].Y > 2)
                            pos[layer].Y = 2;

                        // Save has five slots, 0 to 4, the same range Draw loops over.
                        if (current_state == MenuState.Save && pos[layer].Y > 4)
                            pos[layer].Y -= 1;
                        // While editing screen position, Down also moves the caller's rectangle 1
                        // pixel down; the check comes before the add, so Y can reach 301.
                        if (current_state == MenuState.Config && layer == 1 && pos[0].X == 0 && screen.Y <= 300)
                        {
                            screen.Y += 1;
                        }

                        // In screen size editing, Height grows 1 pixel per press, up to 601.
                        if (current_state == MenuState.Config && layer == 1 && pos[0].X == 1 && screen.Height <= 600 )
                        {
                            screen.Height += 1;
                        }

                        // Keeps the row on an existing achievement: with 12 achievements, Down
                        // past 11 is set back to 11.
                        if(current_state == MenuState.Achievements && pos[layer].Y > achievements.Count - 1)
                        {
                            pos[layer].Y = achievements.Count - 1;
                        }

                    }

                    if (keyboard.IsKeyDown(Keys.Up) || pad.DPad.Up == ButtonState.Pressed || pad.ThumbSticks.Left.Y > 0.5f)
                    {
                        sound.PlaySfx(sound_cursor);
                        pos[layer].Y -= 1;
                        timer = 150;

                        // Up clamps at 0 in every state, so no screen has a negative row.
                        if (pos[layer].Y < 0)
                            pos[layer].Y = 0;

                        // Up mirrors Down: screen Y can go down to -1, and Height down to 299 in
                        // the size mode below.
                        if (current_state == MenuState.Config && layer == 1 && pos[0].X == 0 && screen.Y >= 0)
                        {
                            screen.Y -= 1;
                        }

                        if (current_state == MenuState.Config && layer == 1 && pos[0].X == 1 && screen.Height >= 300)
                        {
                            screen.Height -= 1;
                        }
                    }

                    if (keyboard.IsKeyDown(Keys.Right) || pad.DPad.Right == ButtonState.Pressed || pad.ThumbSticks.Left.X > 0.5f)
                    {
                        sound.PlaySfx(sound_cursor);
                        pos[layer].X += 1;
                        timer = 150;

                        // The hub is a single column, so sideways moves are undone.
                        if (current_state == MenuState.Hub && pos[layer].X > 0)
                            pos[layer].X = 0;

                        // Right moves the rectangle 1 pixel right, X up to 401; in the size mode
                        // below, Width grows up to 801.
                        if (current_state == MenuState.Config && layer == 1 && pos[0].X == 0 && screen.X <= 400 )
                        {
                            screen.X += 1;
                        }

                        if (current_state == MenuState.Config && layer == 1 && pos[0].X == 1 && screen.Width <= 800)
                        {
                            screen.Width += 1;
                        }

                        // Config has four screens, chosen by pos[0].X at layer 0: 0 position, 1
                        // size, 2 controls and 3 colour.
                        if (current_state == MenuState.Config && layer == 0 && pos[layer].X > 3)
                        {
                            pos[layer].X = 3;
                        }

                        // At layer 1, pos[0] is left untouched, so pos[0].X still names the config
                        // screen being edited while pos[1] tracks the row.
                        if (current_state == MenuState.Config && layer == 1 && pos[0].X == 3)
                        {
                            if (pos[layer].Y == 0)
                            {
                                // Adding in int and capping with Math.Min stops the byte cast from
                                // wrapping: R 252 becomes 257 and is capped to 255, not cast to 1.
                                playerColor.R = (byte)Math.Min(255, playerColor.R + 5);
                                if (playerColor.R >= 255 || playerColor.R <= 0)
                                { playerColor.R = 255; }
                            }
                            if (pos[layer].Y == 1)
                            {
                                playerColor.G = (byte)Math.Min(255, playerColor.G + 5);
                                if (playerColor.G >= 255 || playerColor.G <= 0)
                                { playerColor.G = 255; }
                            }
                            if (pos[layer].Y == 2)
                            {
                                playerColor.B = (byte)Math.Min(255, playerColor.B + 5);
                                if (playerColor.B >= 255 || playerColor.B <= 0)
                                { playerColor.B = 255; }
                            }
                           }

                    }

                    if (keyboard.IsKeyDown(Keys.Left) || pad.DPad.Left == ButtonState.Pressed || pad.ThumbSticks.Left.X < -0.5f)
                    {
                        sound.PlaySfx(sound_cursor);
                        pos[layer].X -= 1;
                        timer = 150;

                        // Left clamps X at 0 in every state.
                        if (pos[layer].X < 0)
                            pos[layer].X = 0;

                        // Left moves screen X down to -1 and, in size mode, Width down to 399.
                        if (current_state == MenuState.Config && layer == 1 && pos[0].X == 0 && screen.X >= 0)
                        {
                            screen.X -= 1;
                        }

                        if (current_state == MenuState.Config && layer == 1 && pos[0].X == 1 && screen.Width >= 400)
                        {
                            screen.Width -= 1;
                        }

                        if (current_state == MenuState.Config && layer == 1 && pos[0].X == 3)
                        {
                            if (pos[layer].Y == 0) 
                            { 
                                // Math.Max before the cast stops a negative value from wrapping to
                                // a high byte: R 3 becomes -2, then 0.
                                playerColor.R = (byte)Math.Max(0, playerColor.R - 5);
                                if (playerColor.R <= 0 || playerColor.R >= 255)
                                { playerColor.R = 0; }
                            }
                            if (pos[layer].Y == 1) 
                            { 
                                playerColor.G = (byte)Math.Max(0, playerColor.G - 5);
                                if (playerColor.G <= 0 || playerColor.G >= 255)
                                { playerColor.G = 0; }
                            }
                            if (pos[layer].Y == 2) 
                            { 
                                playerColor.B = (byte)Math.Max(0, playerColor.B - 5);
                                if (playerColor.B <= 0 || playerColor.B >= 255)
                                { playerColor.B = 0; }
                            }
                        }
                    }
                    //Menu Choice controls

                    if (keyboard.IsKeyDown(Keys.Enter) || pad.Buttons.A == ButtonState.Pressed)
                    {
                        sound.PlaySfx(sound_yes);
                        // Enter at layer 0 on any config screen opens its editing level; the
                        // direction handlers above then act on the screen rectangle or the colour.
                        if (current_state == MenuState.Config && layer == 0)
                        {
                            layer = 1;
                        }

                        if (current_state == MenuState.Save)
                        {

                            // Saves in a fixed order. First the level objects are saved, then the
                            // permanent object data for slot pos[0].Y. Next comes the system save,
                            // which receives this menu and the player. The save files are then
                            // reloaded, and achievements are saved and reloaded. A throw at any
                            // step skips the rest.
                            try
                            {
                                level.SaveObjectData(deviceManager, ref container);
                                // pos[0].Y is the slot row, 0 to 4, as clamped by Down.
                                levelHandler.PermSaveObjectData((int)pos[0].Y, deviceManager, ref container);
                                system.Save((int)pos[0].Y, this, player, level.name, ref container, deviceManager);
                                system.LoadSaveFiles(ref container, deviceManager);
                                achievementHandler.Save(deviceManager, ref container, achievements);
                                achievementHandler.Load(deviceManager, ref container, achievements);
                                saveFailed = false;
                                timer = 250;
                            }
                            catch
                            {
                                // Play resumes with the map banner telling that the save failed.
                                saveFailed = true;
                                level.title = new AdventureRpg.Counter("Save Failed", new Vector2(-128, 536), Color.White, new Vector2(2.5f, 0f));
                                current_state = MenuState.Hub;
                                Main.currentState = Main.CurrentState.Explore;
                                timer = 250;
                            }
                        }

                        // The timer test matters after a failed save, which sets the state to Hub
                        // and the timer to 250. It stops that same press from also choosing a hub
                        // entry in this frame.
                        if (current_state == MenuState.Hub && timer == 0)
                        {

                            // Rows 0, 1 and 2 open Status, Achievements and Config; rows 3 and 4
                            // change no state here but still reset the cursors.
                            if (pos[layer].Y == 0)//Status
                            {
                                current_state = MenuState.Status;
                            }
                            if (pos[layer].Y == 1)//Achievements
                            {
                                current_state = MenuState.Achievements;
                            }
                            if (pos[layer].Y == 2)
                            {
                                current_state = MenuState.Config;
                            }



                            // Every layer's cursor and the layer are cleared, so the new screen
                            // starts at its top row; this also happens for rows 3 and 4.
                            for (int i = 0; i <= 2; i++)
                            {
                                pos[i].Y = 0;
                                pos[i].X = 0;
                            }
                            layer = 0;
                        }

                        // Set after every confirm so the button is not read again for 250 ms.
                        timer = 250;
                    }

                    if(keyboard.IsKeyDown(Keys.Back) || pad.Buttons.B == ButtonState.Pressed)//Back Button
                    {
                        sound.PlaySfx(sound_no);
                        // The current layer's cursor is cleared before the layer changes. Leaving
                        // layer 1 therefore clears pos[1] but keeps pos[0] on the screen the user
                        // came from.
                        pos[layer].Y = 0;
                        pos[layer].X = 0;
                        timer = 250;
                        if (current_state == MenuState.Status)
                        {
                            current_state = MenuState.Hub;
                        }
                        // For each state, the layer-0 test comes before the layer-1 test. In the
                        // other order, one press would drop from layer 1 to 0 and then leave to
                        // the hub.
                        if (current_state == MenuState.Config && layer == 0)
                        {
                            current_state = MenuState.Hub;
                        }
                        if (current_state == MenuState.Config && layer == 1)
                        {
                            layer = 0;
                        }
                        if (current_state == MenuState.Items && layer == 0)
                        {
                            current_state = MenuState.Hub;
                        }
                        if (current_state == MenuState.Items && layer == 1)
                        {
                            layer = 0;
                        }
                        if (current_state == MenuState.Equip && layer == 0)
                        {
                            current_state = MenuState.Hub;
                        }
                        if (current_state == MenuState.Equip && layer == 1)
                        {
                            layer = 0;
                        }
                        if (current_state == MenuState.Techs && layer == 0 || current_state == MenuState.Special && layer == 0)
                        {
                            current_state = MenuState.Hub;
                        }
                        if (current_state == MenuState.Techs && layer == 1 || current_state == MenuState.Special && layer == 1)
                        {
                            layer = 0;
                        }
                        if (current_state == MenuState.Magicks && layer == 0)
                        {
                            current_state = MenuState.Hub;
                        }
                        if (current_state == MenuState.Magicks && layer == 1)
                        {
                            layer = 0;
                        }
                        if (current_state == MenuState.Party && layer == 0)
                        {
                            current_state = MenuState.Hub;
                        }
                        if (current_state == MenuState.Party && layer == 1)
                        {
                            layer = 0;
                        }
                        // Save and Achievements have no editing level, so Back always returns to
                        // the hub.
                        if (current_state == MenuState.Save)
                        {
                            current_state = MenuState.Hub;
                        }
                        if(current_state == MenuState.Achievements)
                        {
                            current_state = MenuState.Hub;
                        }
                        
                    }
                }
        }

        /// <summary>
        /// Draws the background and then only the current state's screen. It changes no fields, so
        /// choices made in Update show up on the next Draw.
        /// </summary>
        public void Draw(SpriteBatch batch, Window window, Font font, Cursor cursor, Player player, List<Achievement> achievements, AchievementHandler achievementHandler, SpaceAdventure.System system, int[] event_handle)
        {
            batch.Draw(tex, Vector2.Zero, Color.White);

            // Party uses the same layout as the hub.
            if (current_state == MenuState.Hub || current_state == MenuState.Party)
            {
                font.Draw(batch, font.large, "STATUS", new Vector2(96, 64));
                font.Draw(batch, font.large, "NODES", new Vector2(96, 96));
                font.Draw(batch, font.large, "CONSOLE", new Vector2(96, 128));
                font.Draw(batch, font.large, "RETURN", new Vector2(96, 160));
                font.Draw(batch, font.large, "LOGOFF", new Vector2(96, 192));




                // Each counter is divided by its own unit, and the minute and second figures are
                // not padded, so 1:2:5 is shown rather than 1:02:05.
                font.Draw(batch, font.medium, "Time: " + (hours_played / 3600000) + ":" + (minutes_played / 60000) + ":" + (seconds_played / 1000), new Vector2(128, 480));
                font.Draw(batch, font.medium, "Bits: " + system.credits, new Vector2(128, 512));





                // Rows are 32 pixels apart from y 64, and the cursor sits 4 pixels lower and 8
                // left of the text, so row 2 puts it at y 132.
                cursor.Draw(batch, 128, 32, new Vector2(88, 68 + 32 * pos[layer].Y));
            }

            if (current_state == MenuState.Status)
            {
                font.Draw(batch, font.xLarge, 64, 64, player.name ?? "", font.color);
                font.Draw(batch, font.large, 64, 128, "Life(Lp): " + player.hp + " / " + player.maxHp, font.color);
                font.Draw(batch, font.large, 64, 160, "Energy(Ep): " + player.ep + " / " + player.maxEp, font.color);
                int weaponCount = 0;
                foreach (var weapon in player.weapons)
                {
                    font.Draw(batch, font.large, weapon.name ?? "", new Vector2(64, 192 + 72 * weaponCount));
                    int weaponLineCount = 0;
                    foreach (var weaponLine in weapon.lines)
                    {
                        font.Draw(batch, font.large, "   " + weaponLine, new Vector2(64, 192 + 32 + 72 * weaponCount + 20 * weaponLineCount));
                        weaponLineCount++;
                    }
                    weaponCount++;
                    
                }
            }

            if (current_state == MenuState.Save)
            {

                // Draws exactly five slots, 0 to 4, so saveFiles needs at least five entries.
                for(int i = 0; i <= 4; i++)
                {
                    // A slot with zero saved hours is drawn as empty, whatever its other fields
                    // hold.
                    if (system.saveFiles[i].hoursSaved != 0)
                    {
                        font.Draw(batch, font.large, "--" + system.saveFiles[i].levelName + "--", new Vector2(64f, 64f + (96f) * i));
                        // The saved counters are divided the same way as the hub clock to give
                        // hours, minutes and seconds.
                        font.Draw(batch, font.large, 448, 64 + (96) * i, system.saveFiles[i].hoursSaved / 3600000 + ":" + system.saveFiles[i].minutesSaved / 60000 + ":" + system.saveFiles[i].secondsSaved / 1000);

                    }
                    else
                    {
                        font.Draw(batch, font.large, "--Empty File--", new Vector2(64f, 64f + (96f) * i));
                        font.Draw(batch, font.large, 448, 64 + (96) * i, "00:00:00");


                    }
                }



                // The cursor follows pos[0].Y, the same row Update uses as the save slot.
                cursor.Draw(batch, 400, 64, new Vector2(56, 64 + (96 * pos[0].Y)));
            }

            if (current_state == MenuState.Config)
            {
                // Each config screen draws a prompt at layer 0 and an instruction at layer 1.
                if (pos[0].X == 0)
                {
                    if (layer == 0)
                    {
                        font.Draw(batch, font.xLarge, "Screen Pos", new Vector2(128, 160));
                        font.Draw(batch, font.large, "Press Enter to Activate", new Vector2(192, 256));
                    }
                        if (layer == 1)
                        {
                            font.Draw(batch, font.xLarge, "Screen Pos", new Vector2(128, 160));                            
                            font.Draw(batch, font.large, "Adjust With Directionals", new Vector2(192, 256));
                        }
                    
                }

                if (pos[0].X == 1)
                {
                    if (layer == 0)
                    {
                        font.Draw(batch, font.xLarge, "Screen Size", new Vector2(128, 160));
                        font.Draw(batch, font.large, "Press Enter to Activate", new Vector2(192, 256));
                    }
                    if (layer == 1)
                    {
                        font.Draw(batch, font.xLarge, "Screen Size", new Vector2(128, 160));
                        font.Draw(batch, font.large, "Adjust With Directionals", new Vector2(192, 256));
                    }
                }

                if(pos[0].X == 2)
                {
                    // Only layer 0 has text here; at layer 1 this screen shows only the screen
                    // number below.
                    if (layer == 0)
                    {
                        font.Draw(batch, font.xLarge, "Controls", new Vector2(128, 160));
                        font.Draw(batch, font.large, "Ascend -- A", new Vector2(192, 256));
                        font.Draw(batch, font.large, "Fire -- X", new Vector2(192, 288));
                        font.Draw(batch, font.large, "Activate -- Y", new Vector2(192, 320));
                        font.Draw(batch, font.large, "Firing Protocol -- RButton", new Vector2(192, 352));
                    }
                }

                if(pos[0].X == 3)
                {
                    if (layer == 0)
                    {
                        font.Draw(batch, font.xLarge, "Color", new Vector2(128, 160));
                        font.Draw(batch, font.large, "Press Enter to Activate", new Vector2(192, 256));
                    }

                    if (layer == 1)
                    {
                        font.Draw(batch, font.xLarge, "Color", new Vector2(128, 160));
                        // The swatch is the hpBar texture tinted with playerColor; each bar below
                        // is as many pixels wide as its channel value, 0 to 255.
                        batch.Draw(player.hpBar, new Rectangle(544, 256, 64, 96), playerColor); 
                        font.Draw(batch, font.large, ":R:", new Vector2(192, 256));
                        batch.Draw(player.hpBar, new Rectangle(256, 256, playerColor.R, 28), Color.Red);
                        font.Draw(batch, font.large, ":G:", new Vector2(192, 288));
                        batch.Draw(player.hpBar, new Rectangle(256, 288, playerColor.G, 28), Color.Green);
                        font.Draw(batch, font.large, ":B:", new Vector2(192, 320));
                        batch.Draw(player.hpBar, new Rectangle(256, 320, playerColor.B, 28), Color.Blue);                      
                        font.Draw(batch, font.large, "Change values with Left and Right", new Vector2(192, 384));
                        // Rows R, G and B sit at y 256, 288 and 320, so the cursor steps 32 pixels
                        // per pos[1].Y from 256.
                        cursor.Draw(batch, 64, 40, new Vector2(184, 256 + 32*pos[1].Y));
                    }
                }

                // pos[0].X is zero-based and shown as 1 to 4.
                font.Draw(batch, font.large, "Screen #" + ((int)pos[0].X + 1), new Vector2(64, 504));
            }

            // Shows achievements in pages of 11; the page is picked from the cursor row.
            if(current_state == MenuState.Achievements)
            {
                font.Draw(batch, font.medium, "ID", new Vector2(128, 128), font.color);
                font.Draw(batch, font.medium, "Status", new Vector2(416, 128), font.color);

                int count = 0;

                Color cursorColor = new Color(100, 100, 100);

                int page = 0;

                // Rows 0 to 10 are page 0, 11 to 21 page 1, 22 to 32 page 2, and 33 onward page 3.
                if (pos[0].Y > 10)
                    page = 1;

                if (pos[0].Y > 21)
                    page = 2;

                if (pos[0].Y > 32)
                    page = 3;

                int pageStart = 11 * page;
                
                
                count = pageStart;
                // Draws up to 11 entries from pageStart and skips indexes past the end of the
                // list, so the last page can be short.
                for (; count <= pageStart + 10; count++)
                {
                    if (count < achievements.Count)
                    {
                        cursorColor = font.color;
                        // Each row sits 36 pixels below the last, starting at y 160. The last term
                        // moves with pos[1].Y, which is 0 here: the hub choice clears it and this
                        // screen works on layer 0.
                        font.Draw(batch, font.medium,achievements[count].handle ?? "", new Vector2(128, 160 + 36 * (count - (11 * page)) - (384 * (int)(pos[1].Y / 11f))), cursorColor, 13);
                        if (achievements[count].isUnlocked)
                        {
                            batch.Draw(achievements[count].tex, new Vector2(64, 160 + 36 * (count - (11 * page)) - (384 * (int)(pos[1].Y / 11f))), Color.White);
                            font.Draw(batch, font.medium, "Unlocked!", new Vector2(416, 160  + 36 * (count - (11 * page)) - (384 * (int)(pos[1].Y / 11f))), cursorColor);
                        }
                        else
                        {
                            batch.Draw(achievements[count].mysteryTex, new Vector2(64, 160 + 36 * (count - (11 * page)) - (384 * (int)(pos[1].Y / 11f))), Color.White);

                            if (achievements[count].variable > 0)
                            {
                                // Progress is variable over variableGoal as a whole percentage:
                                // goal 20 and variable 7 give 100 / 20 * 7 = 35%.
                                font.DrawGray(batch, font.medium, (int)(100f / achievements[count].variableGoal * achievements[count].variable) + "%", new Vector2(416, 160 + 36 * (count - (11 * page)) - (384 * (int)(pos[1].Y/11f))), cursorColor);
                            }
                            else
                            {
                                font.DrawGray(batch, font.medium, "0%", new Vector2(416, 160 + 36 * (count - (11 * page)) - (384 * (int)(pos[1].Y / 11f))), cursorColor);
                            }
                        }
                    }

                    
                }

                // The description of the achievement on the cursor row is drawn above the list.
                font.Draw(batch, font.medium, achievements[(int)pos[0].Y].description ?? "", new Vector2(96, 64), font.color);

                // 396 is 11 rows of 36, so the cursor wraps with the page: row 12 gives 160 + 432
                // - 396 = 196, the second slot.
                cursor.Draw(batch, 256, 32, new Vector2(120, (160 + 36 * pos[0].Y) - (396 * (int)(pos[0].Y / 11f))));
            }



           
        }

        /// <summary>
        /// Replaces each entry of files with a new SaveFile built for its index, so the list keeps
        /// its count and must already be sized; an empty list is left empty.
        /// </summary>
        public void LoadSaveFiles(List<SaveFile> files, Player player, GraphicsDevice device, StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            for (int i = 0; i < files.Count; i++)
            {
                files[i] = new SaveFile(i, player, device, deviceManager, ref container);
            }
        }
    }
}
