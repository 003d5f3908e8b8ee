/*
 * Floating text label, optionally with an icon, that drifts by a fixed step each update and fades
 * out near the end of its life; the caller drops it once lifetime passes maxLifeTime.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using SpaceAdventure;

namespace AdventureRpg {
    public class Counter {
        public string value;
        public Color valColor;
        public Vector2 pos;
        public int timer;
        public int lifetime;
        public int maxLifeTime;
        public Texture2D tex;
        public Vector2 speed;

        /// <summary>
        /// Numeric labels live 1000 ms and string labels 2500 ms; every constructor lifts the start
        /// point 32 pixels above the given position and, unless a speed is passed, drifts it up one
        /// pixel per update.
        /// </summary>
        public Counter(int val, Vector2 position, Color color) {
            valColor = color;
            lifetime = 0;
            this.value = val + "";
            this.pos = position + new Vector2(0, -32);
            maxLifeTime = 1000;
            speed = new Vector2(0f, -1f);
        }

        public Counter(string val, Vector2 position, Color color) {
            valColor = color;
            lifetime = 0;
            this.value = val ?? "";
            this.pos = position + new Vector2(0, -32);
            maxLifeTime = 2500;
            speed = new Vector2(0f, -1f);
        }

        public Counter(string val, Vector2 position, Color color, Vector2 spd) {
            valColor = color;
            lifetime = 0;
            this.value = val ?? "";
            this.pos = position + new Vector2(0, -32);
            maxLifeTime = 2500;
            speed = spd;
        }

        public void Update(GameTime gametime) {
            timer += gametime.ElapsedGameTime.Milliseconds;

            lifetime = timer;

            // Movement is per call, not scaled by elapsed time, so drift speed follows the frame
            // rate.
            this.pos += speed;

            // Alpha equals the milliseconds left once 255 or fewer remain: with maxLifeTime 1000
            // and lifetime 900 the alpha is 100.
            if (maxLifeTime - lifetime <= 255)
                valColor.A = (byte)(maxLifeTime - lifetime);
        }

        public void DrawLarge(SpriteBatch batch, Font font) {
            // The 64 by 64 icon sits left of the text, its left edge 80 pixels before pos.X, and
            // fades with the text's alpha.
            if (tex != null)
                batch.Draw(tex, new Rectangle((int)pos.X - 64 - 16, (int)pos.Y - 16, 64, 64), new Color(255, 255, 255, (int)valColor.A));

            font.DrawColor(batch, font.large, value ?? "", new Vector2((int)pos.X, (int)pos.Y), valColor);
        }
        public void DrawXLarge(SpriteBatch batch, Font font) {
            if (tex != null)
                batch.Draw(tex, new Rectangle((int)pos.X - 64 - 16, (int)pos.Y - 16, 64, 64), new Color(255, 255, 255, (int)valColor.A));

            font.DrawColor(batch, font.xLarge, value ?? "", new Vector2((int)pos.X, (int)pos.Y), valColor);
        }
    }
}
