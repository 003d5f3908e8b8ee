/*
 * Shows an end-credits screen that scrolls text lines upward over a full-screen 800x600
 * background. The text is loaded from a file named by the constructor. Update moves the text and
 * decides when the screen is finished, and Draw places each line from the shared scroll offset.
 * The caller sets tex before drawing, because the constructor only records texPath.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using SpaceAdventure;
using Microsoft.Xna.Framework.Input;

namespace AdventureRpg
{
    public class Credits
    {
        public string name;
        public Texture2D tex;
        public string texPath;
        public List<string> lines;
        public float pos;
        public bool isDone;
        public int timer;
        public string oldMusic;

        public Credits()
        {
            lines = new List<string>();
        }

        public Credits(string filename, string path)
        {
            name = filename;
            texPath = path;
            // Skipping is blocked for this many milliseconds of game time. The parameterless
            // constructor leaves timer at 0, so skipping is allowed at once.
            timer = 1000;
            lines = new List<string>();
            StreamReader stream = new StreamReader("Data/Credits/" + filename + ".txt");
            while (!stream.EndOfStream)
            {
                lines.Add(stream.ReadLine());
            }
            stream.Close();
        }

        public void Update(GameTime gametime, PlayerIndex pIndex)
        {
            KeyboardState ks = Keyboard.GetState();
            GamePadState gs = GamePad.GetState(pIndex);

            // Clamping at 0 lets the equality test below act as "lock-out over".
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0)
            {
                timer = 0;
            }

            if (timer == 0)
            {
                if (ks.IsKeyDown(Keys.Back) || gs.IsButtonDown(Buttons.B))
                {
                    isDone = true;
                }
            }

            // The text moves half a pixel for each Update call, not for each unit of elapsed time.
            // With 10 lines the limit is -920, so the screen ends after 1841 calls.
            pos -= (.5f);
            if (pos < -1 * (32 * lines.Count + 600))
            {
                isDone = true;
            }
        }

        public void Draw(SpriteBatch batch, Font font)
        {
            batch.Draw(tex, new Rectangle(0, 0, 800, 600), Color.White);
            for (int i = 0; i < lines.Count; ++i)
            {
                // Line i starts at y = 600 + 32i, just below the 600-pixel screen, and rises as
                // pos goes negative.
                font.Draw(batch, font.large, lines[i] ?? "", new Vector2(64, 600 + (32 * i) + pos), Color.White);
            }
        }
    }
}
