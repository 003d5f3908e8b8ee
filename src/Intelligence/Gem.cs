/*
 * A level pickup whose type string picks its texture and which bonus field it carries, bobbing in
 * place until collected. The constructor's checks compare against distinct strings, so at most one
 * branch applies. Update moves the gem along a sine wave each frame. OnCollected plays a sound and
 * sets isDone, after which Update and Draw do nothing. Position and BoundingCircle include the
 * current bounce, so collision follows the drawn sprite.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using TEA;

namespace Intelligence
{
    class Gem
    {
        private Texture2D texture;
        private Vector2 origin;

        /// <summary>
        /// basePosition is the rest point; bounce is a vertical offset that Position adds on top of
        /// it.
        /// </summary>
        private Vector2 basePosition;
        private float bounce;

        public bool isDone = false;

        public int maxHpUp = 0;
        public int hpUp = 0;
        public int maxEpUp = 0;
        public int epUp = 0;
        public string weaponLoader;
        public float JumpUp = 0;
        public float MoveUp = 0;

        Level level;
        public Level Level
        {
            get { return level; }
        }

        public Vector2 Position
        {
            get { return basePosition + new Vector2(0, bounce); }
        }

        public Circle BoundingCircle
        {
            // The radius is 64/3, about 21.3 pixels, whatever the texture size.
            get { return new Circle(Position, 64.0f / 3.0f); }
        }

        public readonly Color Color = Color.Yellow;

        /// <summary>
        /// Only the "G" type keeps these 8 points; every other recognised type sets PointValue to
        /// 0.
        /// </summary>
        public int PointValue = 8;
        
        public Gem(string gemType, Level level, Vector2 position)
        {
            this.level = level;
            this.basePosition = position;

            // Types are compared case-sensitively, so "H" raises the maximum while "h" restores
            // health. Each origin is the texture centre, so the sprite is drawn and bobs around
            // its middle.
            if (gemType == "G") {
                texture = Level.Content.Load<Texture2D>("Sprites/Gem");
                origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
            }
            //health up
            if (gemType == "H") {
                texture = Level.Content.Load<Texture2D>("Tiles/Battery3");
                origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
                maxHpUp = 1;
                PointValue = 0;
            }
            //energy up
            if (gemType == "E") {
                texture = Level.Content.Load<Texture2D>("Tiles/Fuse3");
                origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
                maxEpUp = 2;
                PointValue = 0;
            }
            //restore health
            if (gemType == "h") {
                // Next(3) yields 0 to 2, picking Battery0 to Battery2 and restoring n + 1: n = 2
                // loads Battery2 and gives hpUp 3.
                int n = level.random.Next(3);
                texture = Level.Content.Load<Texture2D>("Tiles/Battery" + n);
                origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
                hpUp = n + 1;
                PointValue = 0;
            }
            //restore energy
            if (gemType == "e") {
                int n = level.random.Next(3);
                texture = Level.Content.Load<Texture2D>("Tiles/Fuse" + n);
                origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
                // Fuse pickups restore twice the battery amount: n = 0, 1 or 2 gives epUp 2, 4 or
                // 6.
                epUp = 2 * (n + 1);
                PointValue = 0;
            }
            //speed up
            if (gemType == "M") {
                texture = Level.Content.Load<Texture2D>("Tiles/Move");
                origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
                MoveUp = 100;
                PointValue = 0;
            }
            //jump up
            if (gemType == "J") {
                texture = Level.Content.Load<Texture2D>("Tiles/Jump");
                origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
                JumpUp = -500;
                PointValue = 0;
            }
            if (gemType == "Disc") {
                texture = Level.Content.Load<Texture2D>("Tiles/Disc");
                origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
                weaponLoader = "Disc Launcher";
                PointValue = 0;
            }
            if (gemType == "Ascii") {
                texture = Level.Content.Load<Texture2D>("Tiles/AsciiBeam");
                origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
                weaponLoader = "Ascii Blaster";
                PointValue = 0;
            }
            if (gemType == "OrionRay") {
                texture = Level.Content.Load<Texture2D>("Tiles/O-Ray");
                origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
                weaponLoader = "Orion-Ray";
                PointValue = 0;
            }
            if (gemType == "Fire") {
                texture = Level.Content.Load<Texture2D>("Tiles/FireWall");
                origin = new Vector2(texture.Width / 2.0f, texture.Height / 2.0f);
                weaponLoader = "FireWall";
                PointValue = 0;
            }
        }

        public void LoadContent()
        {
        }

        public void Update(GameTime gameTime)
        {
            if (!isDone) {
                const float bounceHeight = 0.18f;
                const float bounceRate = 3.0f;
                const float bounceSync = -0.75f;

                // Offsetting the phase by X makes neighbouring gems bob out of step; bounce only
                // moves Y, so Position.X does not feed back into itself. At 3 radians per second
                // one cycle takes about 2.1 s.
                double t = gameTime.TotalGameTime.TotalSeconds * bounceRate + Position.X * bounceSync;
                // The swing is 18% of the texture height each way: a 32-pixel sprite moves about
                // 5.8 pixels up and down.
                bounce = (float)Math.Sin(t) * bounceHeight * texture.Height;
            }
        }

        public void OnCollected(Player collectedBy, Sound sound)
        {
            sound.PlaySfx("decision");
            isDone = true;
        }

        public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Camera camera)
        {
            if (!isDone) {
                // Subtracting camera.pos turns world coordinates into screen coordinates; the
                // white tint leaves the texture's colours unchanged.
                spriteBatch.Draw(texture, Position - camera.pos, null, Color.White, 0.0f, origin, 1.0f, SpriteEffects.None, 0.0f);
            }
        }
    }
}
