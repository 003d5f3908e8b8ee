/*
 * Runs the title menu, which has a Main list of four entries and a Load list of five save slots,
 * with pos.Y as the selected row. Update reads the keyboard and gamepad, moves the row and
 * switches between the two states. Draw renders whichever state is current using the same pos.Y. A
 * shared millisecond timer blocks all input until it runs out, which spaces out repeats while a
 * key is held.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System.Collections.Generic;
using Intelligence;
using SpaceAdventure;

namespace TEA
{
    public class Title
    {
        public enum TitleState
        {
            Main,
            Load
        }

        public Texture2D title_tex;
        public Vector2 pos;
        public TitleState titlestate;
        /// <summary>
        /// Starts at zero, so input is accepted on the first frame.
        /// </summary>
        public int timer;
        public int clickDelay = 300;

        public Title()
        {
            titlestate = TitleState.Main;
        }

        public void Update(GameTime gametime, PlayerIndex pIndex, Intelligence.Player player, Sound sound, SpaceAdventure.System system, GraphicsDevice device, DorroTia.StorageDeviceManager deviceManager, ref StorageContainer container)
        {
            KeyboardState kState = Keyboard.GetState();
            GamePadState gState = GamePad.GetState(pIndex);

            timer -= gametime.ElapsedGameTime.Milliseconds;
            if(timer <= 0)
                timer = 0;

            if (timer == 0)
            {
                // Tilting the stick past half counts the same as the D-pad. Each accepted move
                // sets a 150 ms pause, so holding Up steps about one row every 150 ms.
                if(kState.IsKeyDown(Keys.Up) || gState.DPad.Up == ButtonState.Pressed || gState.ThumbSticks.Left.Y > 0.5f)
                {
                    sound.PlaySfx("cursor");
                    pos.Y -= 1.0f;

                    if(pos.Y < 0.0f)
                        pos.Y = 0.0f;
    
                    timer = 150;
                }

                if(kState.IsKeyDown(Keys.Down) || gState.DPad.Down == ButtonState.Pressed || gState.ThumbSticks.Left.Y < -0.5f)
                {
                    sound.PlaySfx("cursor");
                    pos.Y += 1.0f;

                    // The upper limits are 3 in Main (four entries) and 4 in Load (five slots),
                    // matching the rows that Draw shows.
                    if(titlestate == TitleState.Main && pos.Y > 3.0f)       pos.Y = 3.0f;
                    if(titlestate == TitleState.Load && pos.Y > 4.0f)       pos.Y = 4.0f;

                    timer = 150;
                }

                if(kState.IsKeyDown(Keys.Enter) || gState.Buttons.A == ButtonState.Pressed)
                {
                    // The sound plays for every Enter, but only row 1 (Old Profile) in Main
                    // changes state here. Other rows, and any Enter in Load, do nothing else.
                    sound.PlaySfx("decision");


                    //MAIN TITLE STATE!
                    if(titlestate == TitleState.Main)
                    {
                        //Load Game!
                        if(pos.Y == 1.0f)
                        {
                            // Because the state switches before loading, the catch only has to
                            // restore Main. The 250 ms delay keeps a held Enter from registering
                            // again at once.
                            titlestate = TitleState.Load;
                            timer = 250;
                            pos.Y = 0;
                            try
                            {
                                system.LoadSaveFiles(ref container, deviceManager);
                            }
                            catch
                            {
                                // Any exception from loading returns to Main. pos.Y keeps the 0
                                // set above, so the cursor lands on the first entry.
                                titlestate = TitleState.Main;
                                timer = 250;
                            }
                            
                        }
                    }
                }

                //Back Out!
                if(kState.IsKeyDown(Keys.Back) || gState.Buttons.B == ButtonState.Pressed)
                {
                    // Back only acts in Load, where it returns to Main with the cursor on the
                    // first entry.
                    if(titlestate == TitleState.Load)
                    {
                        sound.PlaySfx("cancel");
                        titlestate = TitleState.Main;
                        pos.Y = 0;

                        timer = 250;
                    }
                }
            }
        }

        public void Draw(SpriteBatch batch, Font font, Cursor cursor, Window window, SpaceAdventure.System system)
        {
            batch.Draw(system.titleTex, Vector2.Zero, Color.White);

            if(titlestate == TitleState.Main)
            {
                font.Draw(batch, font.large, "New Profile", new Vector2(320 + 64, 400 + 16));
                font.Draw(batch, font.large, "Old Profile", new Vector2(320 + 64, 400 + 48));
                font.Draw(batch, font.large, "Log Out", new Vector2(320 + 64, 400 + 80));
                font.Draw(batch, font.large, "Credits", new Vector2(320 + 64, 400 + 112));


                // The cursor's y is 420 plus 32 per row, so row 1 sits at 452, just below the 448
                // line where Old Profile is drawn.
                cursor.Draw(batch, 256, 32, new Vector2(377.6f, 420 + 32 * pos.Y));
            }

            if(titlestate == TitleState.Load)
            {
                // Covers slots 0 to 4, so saveFiles needs at least five entries. A slot whose
                // hoursSaved is 0 is shown as empty.
                for(int i = 0; i <= 4; i++)
                {
                    if(system.saveFiles[i].hoursSaved != 0)
                    {
                        font.Draw(batch, font.large, "--" + system.saveFiles[i].levelName  + "--", new Vector2(64, 128 + 96 * i));
                        // Each stored field is divided by the number of milliseconds in its unit,
                        // so an hoursSaved of 7200000 shows as 2 in the first field.
                        font.Draw(batch, 
                                         font.large, 
                                         (system.saveFiles[i].hoursSaved / (3600000)) + ":" + (system.saveFiles[i].minutesSaved / (60000)) + ":" + (system.saveFiles[i].secondsSaved / (1000)),
                                         new Vector2(448, 128 + 96 * i));
                    }
                    else
                    {
                        font.Draw(batch, font.large, "--Empty File--", new Vector2(64, 128 + 96 * i));
                        font.Draw(batch, font.large, "0:0:0", new Vector2(448, 128 + 96 * i));
                    }
                }

                // Slots are 96 pixels apart starting at y 128, and the cursor uses the same
                // spacing, so slot 2 puts it at 320.
                cursor.Draw(batch, 400, 64, new Vector2(64 - 8, 128 + 96 * pos.Y));
            }
        }

        public void LoadSaveFiles(DorroTia.SaveFile[] files, List<Player> players, GraphicsDevice device, DorroTia.StorageDeviceManager deviceManager, ref StorageContainer container)
        {
        }
    }
}
