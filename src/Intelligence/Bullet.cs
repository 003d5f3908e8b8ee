/*
 * Models a projectile that moves by a fixed step on each update and expires after a set lifetime
 * in milliseconds. Update ages and moves it. Draw rebuilds its collision box at the current
 * position and draws it, flipped by direction. Callers read isDone to drop the bullet and
 * collision to test hits.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Intelligence
{
    public class Bullet
    {
        public Vector2 pos;
        public Rectangle collision;
        public int life;
        public int maxLife;
        public bool isDone;
        public Vector2 speed;
        public int attack;
        public int direction;

        /// <summary>
        /// Direction defaults to 1, which Draw renders flipped horizontally.
        /// </summary>
        public Bullet(Vector2 position, Vector2 newSpeed, int mLife, int newAttack)
        {
            pos = position;
            life = 0;
            maxLife = mLife;
            speed = newSpeed;
            attack = newAttack;
            direction = 1;
        }
        public Bullet(Vector2 position, Vector2 newSpeed, int mLife, int newAttack, int dir)
        {
            pos = position;
            life = 0;
            maxLife = mLife;
            speed = newSpeed;
            attack = newAttack;
            direction = dir;
        }

        public void Update(GameTime gametime)
        {
            // Age in milliseconds. For example, maxLife 1000 at 60 frames per second adds 16 per
            // frame, so the bullet ends after about 63 updates.
            life += gametime.ElapsedGameTime.Milliseconds;

            if (life >= maxLife)
                isDone = true;

            // Speed is applied per update, not per millisecond, so the distance covered follows
            // the frame rate.
            pos += speed;
        }
        public void Draw(SpriteBatch batch, Camera camera, Texture2D tex)
        {
            // The box is only refreshed here. Before the first Draw it is the default zero-size
            // rectangle at the origin.
            collision = new Rectangle((int)pos.X, (int)pos.Y, tex.Width, tex.Height);

            SpriteEffects flip = SpriteEffects.None;
            // A positive direction flips the texture; zero or negative leaves it unflipped.
            if (direction > 0)
                flip = SpriteEffects.FlipHorizontally;
            else if (direction < 0)
                flip = SpriteEffects.None;

            // Subtracting camera.pos turns world coordinates into screen coordinates.
            batch.Draw(tex, pos - camera.pos, new Rectangle(0, 0, tex.Width, tex.Height), Color.White, 0, Vector2.Zero, 1f, flip, 0);
        }
    }
}
