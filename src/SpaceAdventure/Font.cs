/*
 * Holds four sprite font sizes and a default colour, and draws every string twice. The first pass
 * is a translucent black copy two pixels down and right as a drop shadow, and the text itself is
 * drawn on top. The Draw overloads and the DrawGray overloads that take a Color draw the text in
 * the color field. The DrawGray overloads without a Color use a fixed mid-grey, and DrawColor uses
 * the colour passed in.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using TEA;

namespace SpaceAdventure {
    public class Font {
        /// <summary>
        /// Neither constructor sets these fonts, so they stay null until assigned; callers pass one
        /// of them as the font argument.
        /// </summary>
        public SpriteFont small;
        public SpriteFont medium;
        public SpriteFont large;
        public SpriteFont xLarge;

        public Color color;

        /// <summary>
        /// The parameterless constructor leaves color all-zero, transparent black, until it is
        /// assigned.
        /// </summary>
        public Font() {
        }

        public Font(Color newColor) {
            color = newColor;
        }

        public void Draw(SpriteBatch batch, SpriteFont font, string input, Vector2 pos) {
            // The shadow uses alpha 150 of 255, about 59% opacity, and is drawn first so the main
            // text covers it.
            batch.DrawString(font, input, (pos + new Vector2(2.0f, 2.0f)), new Color(0, 0, 0, 150));
            batch.DrawString(font, input, (pos), color);
        }
        public void Draw(SpriteBatch batch, SpriteFont font, string input, Vector2 pos, Color whatever) {
            batch.DrawString(font, input, (pos + new Vector2(2.0f, 2.0f)), new Color(0, 0, 0, 150));
            batch.DrawString(font, input, (pos), color);
        }
        public void Draw(SpriteBatch batch, SpriteFont font, string input, Vector2 pos, Color whatever, int cutoff) {
            batch.DrawString(font, input, (pos + new Vector2(2.0f, 2.0f)), new Color(0, 0, 0, 150));
            batch.DrawString(font, input, (pos), color);
        }
        /// <summary>
        /// The x and y integers become a Vector2, so these overloads place text exactly like the
        /// Vector2 ones.
        /// </summary>
        public void Draw(SpriteBatch batch, SpriteFont font, int x, int y, string input, Color whatever) {
            batch.DrawString(font, input, (new Vector2(x, y) + new Vector2(2.0f, 2.0f)), new Color(0, 0, 0, 150));
            batch.DrawString(font, input, (new Vector2(x, y)), color);
        }
        public void Draw(SpriteBatch batch, SpriteFont font, int x, int y, string input) {
            batch.DrawString(font, input, (new Vector2(x, y) + new Vector2(2.0f, 2.0f)), new Color(0, 0, 0, 150));
            batch.DrawString(font, input, (new Vector2(x, y)), color);
        }
        public void Draw(SpriteBatch batch, SpriteFont font, string input, Vector2 pos, int cutoff) {
            batch.DrawString(font, input, (pos + new Vector2(2.0f, 2.0f)), new Color(0, 0, 0, 150));
            batch.DrawString(font, input, (pos), color);
        }
        public void DrawGray(SpriteBatch batch, SpriteFont font, string input, Vector2 pos, int cutoff) {
            batch.DrawString(font, input, (pos + new Vector2(2.0f, 2.0f)), new Color(0, 0, 0, 150));
            // The grey is 150 on each channel and fully opaque.
            batch.DrawString(font, input, (pos), new Color(150, 150, 150));
        }
        public void DrawGray(SpriteBatch batch, SpriteFont font, string input, Vector2 pos) {
            batch.DrawString(font, input, (pos + new Vector2(2.0f, 2.0f)), new Color(0, 0, 0, 150));
            batch.DrawString(font, input, (pos), new Color(150, 150, 150));
        }
        public void DrawGray(SpriteBatch batch, SpriteFont font, string input, Vector2 pos, Color whatever, int cutoff) {
            batch.DrawString(font, input, (pos + new Vector2(2.0f, 2.0f)), new Color(0, 0, 0, 150));
            batch.DrawString(font, input, (pos), (color));
        }
        public void DrawGray(SpriteBatch batch, SpriteFont font, string input, Vector2 pos, Color whatever) {
            batch.DrawString(font, input, (pos + new Vector2(2.0f, 2.0f)), new Color(0, 0, 0, 150));
            batch.DrawString(font, input, (pos), (color));
        }
        /// <summary>
        /// Only this method tints the text with a caller-supplied colour, which is how Counter's
        /// fading alpha reaches the screen; the shadow keeps its fixed alpha and does not fade.
        /// </summary>
        public void DrawColor(SpriteBatch batch, SpriteFont font, string input, Vector2 pos, Color textColor) {
            batch.DrawString(font, input, (pos + new Vector2(2.0f, 2.0f)), new Color(0, 0, 0, 150));
            batch.DrawString(font, input, (pos), textColor);
        }
    }
}
