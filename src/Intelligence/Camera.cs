/*
 * Keeps a view origin that places a followed point at a fixed offset on screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Intelligence
{
    public class Camera
    {
        public Vector2 pos;
        public Vector2 offset;

        public Camera()
        {
            offset = new Vector2(400, 400);
        }

        public void Update(Vector2 newPos)
        {
            // For example, a target at (1000, 600) gives pos (600, 200), so the target draws at
            // (400, 400).
            pos = newPos - offset;
        }
    }
}
