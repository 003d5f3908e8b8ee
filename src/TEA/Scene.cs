/*
 * A scripted dialogue sequence read from Data/Scenes/<name>.txt and stepped through in phases.
 * Each phase holds a header and three text lines kept at the same index across the parallel lists.
 * Update reveals the current phase one character at a time and advances on Enter or the gamepad A
 * button once a 300 ms guard has run out. Headers naming a camera, player or NPC move instead wait
 * until done_moving is true. A scene marked instant, or whose event flag is already 1, ends on its
 * first update, and Draw renders a text box placed relative to the camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.IO;
using System.Globalization;

using Intelligence;
using AdventureRpg;
using SpaceAdventure;

namespace TEA {
    public class Scene {
        public List<Vector2> pos = new List<Vector2>();
        public List<string> header = new List<string>();
        public List<string> text_1 = new List<string>();
        public List<string> text_2 = new List<string>();
        public List<string> text_3 = new List<string>();
        public bool on;
        public bool end;
        public int instant;
        public int event_handle_switch;
        public string handle;
        public bool done_moving;
        public int progress_1, progress_2, progress_3;
        public int phase;
        public int timer;
        public int displayTimer;
  
        public Scene() { 
        }

        /// <summary>
        /// The file holds a line for instant, a line for the event flag index, then repeated
        /// six-line blocks of x, y, header and three text lines.
        /// </summary>
        public Scene(string filename) {
            if (filename != null) {
                //get title
                this.handle = filename;

                if (File.Exists("Data/Scenes/" + filename + ".txt")) {
                    //open a file
                    using StreamReader reader = File.OpenText("Data/Scenes/" + filename + ".txt");
                    
                    //set scene options
                    instant = Int32.Parse(reader.ReadLine());
                    // This index selects the entry of event_handles that Update checks, so it must
                    // lie within that array's bounds.
                    event_handle_switch = Int32.Parse(reader.ReadLine());

                    // Each pass reads one whole block; a block cut off before its x or y line
                    // makes Int32.Parse throw on the missing line.
                    while (!reader.EndOfStream) {
                        int posX = Int32.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                        int posY = Int32.Parse(reader.ReadLine(), CultureInfo.InvariantCulture);
                        // The parsed x and y are read only to consume their lines. Every position
                        // is fixed here and the shown phase's one is overwritten in Draw.
                        pos.Add(new Vector2(64, 400));

                        header.Add(reader.ReadLine());
                        text_1.Add(reader.ReadLine() ?? "");
                        text_2.Add(reader.ReadLine() ?? "");
                        text_3.Add(reader.ReadLine());

                        // At end of file ReadLine returns null, so the text lines of a truncated
                        // block are defaulted to empty; a missing header stays null.
                        if (text_3[text_3.Count - 1] == null)
                            text_3[text_3.Count - 1] = "";
                    }

                    //close input file
                    reader.Close();
                }
                else {
                    //set scene options
                    instant = 1;
                    // Without a file the scene has one empty phase and instant set to 1, so its
                    // first Update ends it.
                    event_handle_switch = 0;

                    int posX = 64;
                    int posY = 400;
                    pos.Add(new Vector2(posX, posY));

                    header.Add("");
                    text_1.Add("");
                    text_2.Add("");
                    text_3.Add("");
                }
                //turn scene on
                on = true;
                end = false;
                // For the first 300 ms a press cannot advance the scene, so an Enter still held
                // when the scene starts is not taken as a new press.
                timer = 300;
            }
            else {
                // With no filename, handle stays null and the single empty phase is placed at (32,
                // 32); instant = 1 again ends it on the first Update.
                pos.Add(new Vector2(32, 32));

                header.Add("");
                text_1.Add("");
                text_2.Add("");
                text_3.Add("");

                instant = 1;
                on = true;
                end = false;
                timer = 300;
            }
        }

        public void Update(GameTime gametime, PlayerIndex pIndex, int[] event_handles) {
            //countdown
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer < 0)
                timer = 0;
            //countdown
            displayTimer -= gametime.ElapsedGameTime.Milliseconds;
            if (displayTimer < 0)
                displayTimer = 0;

            KeyboardState keyState = Keyboard.GetState();
            GamePadState padState = GamePad.GetState(pIndex);

            if (on == true) {
                //if this is not an instantaneous scene, then wait for a key press before incrementing phase
                if (instant == 0) {
                    // Movement phases skip text reveal and key input; they advance only when
                    // done_moving is true, which is reset after use.
                    if (header[phase] != "MoveNpc" && header[phase] != "MovePlayer" && header[phase] != "MoveCamera" && header[phase] != "RotateCamera") {
                        if (displayTimer == 0) {
                            if (progress_1 < text_1[phase].Length)
                                progress_1++;
                            else if (progress_2 < text_2[phase].Length)
                                progress_2++;
                            else if (progress_3 < text_3[phase].Length)
                                progress_3++;

                            displayTimer = 50;
                        }
                        // && binds tighter than ||, so this reads (timer is 0 and Enter) or (timer
                        // is 0 and A).
                        if ((timer == 0) && (keyState.IsKeyDown(Keys.Enter)) || (timer == 0) && (padState.Buttons.A == ButtonState.Pressed)) {
                            // A line counts as finished at Length - 1, so an empty line, with -1,
                            // always counts as finished.
                            if (progress_1 >= text_1[phase].Length - 1 && progress_2 >= text_2[phase].Length - 1 && progress_3 >= text_3[phase].Length - 1) {
                                timer = 300;
                                phase += 1;
                                // Moving past the last phase resets phase to 0 and sets end,
                                // turning the scene off.
                                if (phase == header.Count) {
                                    phase = 0;
                                    on = false;
                                    end = true;
                                }
                                progress_1 = 0;
                                progress_2 = 0;
                                progress_3 = 0;
                            }
                            else {
                                // A press before the reveal completes jumps all three counters to
                                // finished instead of advancing; the reset timer means a second
                                // press at least 300 ms later moves on.
                                timer = 300;
                                progress_1 = text_1[phase].Length - 1;
                                progress_2 = text_2[phase].Length - 1;
                                progress_3 = text_3[phase].Length - 1;
                            }
                        }
                    }
                    else if (done_moving) {
                        timer = 300;
                        phase += 1;
                        if (phase == header.Count) {
                            phase = 0;
                            on = false;
                            end = true;
                        }
                        done_moving = false;
                    }
                }

                //if this is an instant scene, jump to completion of scene
                if (instant == 1 || event_handles[event_handle_switch] == 1) {
                    phase = 0;
                    on = false;
                    end = true;
                }
            }
        }

        public void Draw(SpriteBatch batch, Camera camera, Vector2 position, Font font, Window window) {
            //calculate position
            pos[phase] = position - camera.pos + new Vector2(-248, -225);

            // Empty, null and movement headers draw nothing, so those phases show no box.
            if (header[phase] != "" && header[phase] != null && header[phase] != "MoveNpc" && header[phase] != "MovePlayer" && header[phase] != "MoveCamera" && header[phase] != "RotateCamera") {
                //background
                batch.Draw(window.wide_tex, new Rectangle((int)pos[phase].X, (int)pos[phase].Y, 500, 225), new Color(100, 150, 100));

                // A header that matches a key in face_source gets a 128-pixel portrait and large
                // body text indented to 160; any other header gets medium body text at 64.
                if (window.face_source.ContainsKey(header[phase])) {
                    //draw face
                    batch.Draw(window.face_tex, new Rectangle((int)pos[phase].X + 16, (int)pos[phase].Y + 16, 128, 128), window.face_source[header[phase]], Color.White);

                    //draw text
                    font.Draw(batch, font.large, header[phase] ?? "", new Vector2(pos[phase].X + 128, pos[phase].Y + 16));
                    font.Draw(batch, font.large, text_1[phase] ?? "", new Vector2(pos[phase].X + 160, pos[phase].Y + 48));
                    font.Draw(batch, font.large, text_2[phase] ?? "", new Vector2(pos[phase].X + 160, pos[phase].Y + 80));
                    font.Draw(batch, font.large, text_3[phase] ?? "", new Vector2(pos[phase].X + 160, pos[phase].Y + 112));
                }
                else {
                    //draw text
                    font.Draw(batch, font.large, header[phase] ?? "", new Vector2(pos[phase].X + 32, pos[phase].Y + 16));
                    font.Draw(batch, font.medium, text_1[phase] ?? "", new Vector2(pos[phase].X + 64, pos[phase].Y + 48));
                    font.Draw(batch, font.medium, text_2[phase] ?? "", new Vector2(pos[phase].X + 64, pos[phase].Y + 80));
                    font.Draw(batch, font.medium, text_3[phase] ?? "", new Vector2(pos[phase].X + 64, pos[phase].Y + 112));
                }
            }
        }
    }
}
