/*
 * A sprite-based cursor that keeps paths to its texture, beam bar and crosshair.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TEA
{
    public class Cursor : Sprite
    {
        public string tex_path;
        public Texture2D tex;
        public string crosshairPath;
        public Texture2D crosshair;
        public string barPath;
        public Texture2D bar;
        public Texture2D yButton;
        public Texture2D xButton;
        public Texture2D rShoulder;

        public void Draw(SpriteBatch batch, int width, int height, Vector2 pos)
        {
            // The texture is stretched to the given size and drawn at alpha 100 of 255, so it
            // appears translucent.
            batch.Draw(tex, new Rectangle((int)pos.X, (int)pos.Y, width, height), new Color(255, 255, 255, 100));
        }

        /// <summary>
        /// This only records the paths. None of the textures are loaded here.
        /// </summary>
        public Cursor(string path, string beamPath, string crossPath)
        {
            tex_path = path; barPath = beamPath; crosshairPath = crossPath;
        }
    }
}
