/*
 * Holds the textures for a dialogue window and a lookup from speaker name to that speaker's
 * portrait region in face_tex.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace TEA
{
    public class Window
    {
        public Texture2D wide_tex;
        public Texture2D face_tex;

        /// <summary>
        /// Each entry is a 192x192 cell. X steps by 192 per column, and the last entry starts a
        /// second row at y = 192.
        /// </summary>
        public Dictionary<string, Rectangle> face_source = new Dictionary<string, Rectangle>();
        public Window()
        {
            face_source.Add("Royce Kiegan", new Rectangle(0, 0, 192, 192));
            face_source.Add("Kayla Vault", new Rectangle(192, 0, 192, 192));
            face_source.Add("Commander Britz", new Rectangle(384, 0, 192, 192));
            face_source.Add("Old Man Beckans", new Rectangle(576, 0, 192, 192));
            face_source.Add("????", new Rectangle(768, 0, 192, 192));
            // Two keys share the same cell. Dictionary.Add throws if any key is repeated.
            face_source.Add("Rix", new Rectangle(768, 0, 192, 192));
            face_source.Add("Higan Loyen", new Rectangle(0, 192, 192, 192));
        }
    }
}
