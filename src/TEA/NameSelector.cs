/*
 * Lets a player build a name of up to 12 characters by moving a cursor over a 16 by 4 grid. The
 * first 62 cells hold Letters and the last two are Del and OK. Update runs each frame: it counts
 * down one shared input lockout, moves the cursor or edits the name once the lockout is clear, and
 * always copies the name out through playerName. Draw lays out the grid with the same cell
 * arithmetic, so the cell Update picks is the one drawn under the cursor. Choosing OK with a
 * non-empty name switches the global Main state to exploring.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Intelligence;
using SpaceAdventure;

namespace TEA
{
    /// <summary>
    /// Name entry screen. The cursor moves over a grid of letters; Enter or A on a letter adds
    /// it, on "Del" (or Back/B anywhere) drops the last letter, and on "OK" it confirms a name
    /// that is not empty and starts play.
    /// </summary>
    public class NameSelector
    {
        /// <summary>
        /// Indexed by cell number: 0 to 25 are upper case, 26 to 51 lower case and 52 to 61 digits,
        /// 62 characters in all.
        /// </summary>
        public const string Letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
        public const int Columns = 16;
        public const int Rows = 4;
        public const int MaxLength = 12;

        // The two cells after the letters.
        public const int DeleteCell = 62;
        /// <summary>
        /// Equals Letters.Length + 1; with Del at 62 this fills the 16 × 4 = 64 cells exactly.
        /// </summary>
        public const int ConfirmCell = 63;

        public string name;
        public Vector2 pos;
        /// <summary>
        /// Starts at the 250 ms choice lockout, so the first updates ignore input until it runs
        /// out.
        /// </summary>
        public int timer = 250;

        public NameSelector(string startName)
        {
            name = startName;
        }

        public void Update(GameTime gametime, PlayerIndex pIndex, ref string playerName)
        {
            KeyboardState kState = Keyboard.GetState();
            GamePadState gState = GamePad.GetState(pIndex);

            // Milliseconds that block input: 150 after a cursor move, 250 after a choice.
            timer -= gametime.ElapsedGameTime.Milliseconds;
            if (timer <= 0)
                timer = 0;

            if (timer == 0)
            {
                // The four direction checks are separate ifs, so a diagonal held on one frame
                // moves both axes. Each clamps to the grid, e.g. Right at X 15 stays at 15.
                if (kState.IsKeyDown(Keys.Up) || gState.DPad.Up == ButtonState.Pressed || gState.ThumbSticks.Left.Y > 0.5f)
                {
                    pos.Y = MathHelper.Max(pos.Y - 1, 0);
                    timer = 150;
                }
                if (kState.IsKeyDown(Keys.Down) || gState.DPad.Down == ButtonState.Pressed || gState.ThumbSticks.Left.Y < -0.5f)
                {
                    pos.Y = MathHelper.Min(pos.Y + 1, Rows - 1);
                    timer = 150;
                }
                if (kState.IsKeyDown(Keys.Left) || gState.DPad.Left == ButtonState.Pressed || gState.ThumbSticks.Left.X < -0.5f)
                {
                    pos.X = MathHelper.Max(pos.X - 1, 0);
                    timer = 150;
                }
                if (kState.IsKeyDown(Keys.Right) || gState.DPad.Right == ButtonState.Pressed || gState.ThumbSticks.Left.X > 0.5f)
                {
                    pos.X = MathHelper.Min(pos.X + 1, Columns - 1);
                    timer = 150;
                }

                if (kState.IsKeyDown(Keys.Enter) || gState.Buttons.A == ButtonState.Pressed)
                {
                    // Row-major index: pos (1, 0) gives 1, the 'B'; pos (15, 3) gives 63, OK.
                    int cell = (int)pos.Y * Columns + (int)pos.X;
                    if (cell == DeleteCell)
                    {
                        DeleteLast();
                    }
                    else if (cell == ConfirmCell)
                    {
                        // An empty name leaves the screen open; the lockout below is still set.
                        if (name.Length > 0)
                        {
                            Main.currentState = Main.CurrentState.Explore;
                        }
                    }
                    else if (name.Length < MaxLength)
                    {
                        // Only reached for cells below 62, so the index is in range; a name
                        // already at MaxLength is left as it is.
                        name += Letters[cell];
                    }
                    // Set after every choice, including an ignored one, so holding Enter adds one
                    // letter per 250 ms.
                    timer = 250;
                }

                // Checked apart from Enter, so if both are held on one frame, Enter's cell is
                // applied first and then the last letter is deleted.
                if (kState.IsKeyDown(Keys.Back) || gState.Buttons.B == ButtonState.Pressed)
                {
                    DeleteLast();
                    timer = 250;
                }
            }

            // Runs every frame, even under the lockout, so the caller's string always mirrors the
            // name.
            playerName = name;
        }

        private void DeleteLast()
        {
            // Does nothing on an empty name, so extra deletes are harmless.
            if (name.Length > 0)
                name = name.Substring(0, name.Length - 1);
        }

        public void Draw(SpriteBatch batch, Window window, Cursor cursor, Font font)
        {
            batch.Draw(window.wide_tex, new Rectangle(32, 64, 736, 128), new Color(0, 0, 0, 150));
            font.Draw(batch, font.large, "Enter Your Name", new Vector2(64, 80));
            // The underscore marks where the next letter goes.
            font.Draw(batch, font.xLarge, name + "_", new Vector2(64, 120));

            // Cells are 44 px wide and 48 px tall, starting at (48, 256).
            for (int i = 0; i < Letters.Length; i++)
            {
                // Letters sit 12 px right of their cell's left edge; e.g. index 17 is column 1,
                // row 1, drawn at (104, 304).
                font.Draw(batch, font.large, Letters[i].ToString(), new Vector2(60 + 44 * (i % Columns), 256 + 48 * (i / Columns)));
            }
            // Del lands in column 14 of the last row, at (664, 412); OK lands in column 15, at
            // (712, 412).
            font.Draw(batch, font.small, "Del", new Vector2(48 + 44 * (DeleteCell % Columns), 268 + 48 * (Rows - 1)));
            font.Draw(batch, font.small, "OK", new Vector2(52 + 44 * (ConfirmCell % Columns), 268 + 48 * (Rows - 1)));

            // The cursor box is one cell, 44 by 48, at the same origin as the grid.
            cursor.Draw(batch, 44, 48, new Vector2(48 + 44 * pos.X, 256 + 48 * pos.Y));
        }
    }
}
