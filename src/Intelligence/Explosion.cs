/*
 * Moves a short-lived effect by a fixed velocity and flags it as finished after 300 ms of
 * accumulated game time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Intelligence
{
    public class Explosion
    {
        public int life;
        public int maxLife;
        public Vector2 pos;
        public Vector2 speed;
        public bool isDone;

        public Explosion(Vector2 position, Vector2 vel)
        {
            pos = position;
            speed = vel;
            maxLife = 300;
        }

        public void Update(GameTime gametime)
        {
            // Once life reaches maxLife, isDone is set but the position still advances on that
            // same call.
            life += gametime.ElapsedGameTime.Milliseconds;
            if (life >= maxLife)
            {
                isDone = true;
            }
            pos += speed;
        }

        public void Draw(SpriteBatch batch, Camera camera, Texture2D tex)
        {
            // Drawn at its world position minus the camera position.
            batch.Draw(tex, pos - camera.pos, Color.White);
        }
    }
}
