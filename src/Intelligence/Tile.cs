using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Intelligence
{
    /// <summary>
    /// Each value is set explicitly, so every kind keeps its number if entries are reordered.
    /// </summary>
    public enum TileCollision
    {
        /// <summary>
        /// A passable tile is one which does not hinder player motion at all.
        /// </summary>
        Passable = 0,

        /// <summary>
        /// An impassable tile is one which does not allow the player to move through
        /// it at all. It is completely solid.
        /// </summary>
        Impassable = 1,

        /// <summary>
        /// A platform tile is one which behaves like a passable tile except when the
        /// player is above it. A player can jump up through a platform as well as move
        /// past it to the left and right, but can not fall down through the top of it.
        /// </summary>
        Platform = 2,
        TillEnemiesGone = 3,
        FadedIn = 4,
        FadedOut = 5,
        Hidden = 6,
        Illusion = 7,
        Temp = 8,
        TempOut = 9,
        Destruct = 10,
        Destructed = 11,
    }
    /// <summary>
    /// Stores the display and collision information for a tile.
    /// </summary>
    public struct Tile
    {
        /// <summary>
        /// Tiles are 64x64 pixels. Size holds the same dimensions as a Vector2.
        /// </summary>
        public const int Width = 64;
        public const int Height = 64;
        /// <summary>
        /// Starting value for timer and maxTimer, in the same units as whatever counts timer down.
        /// </summary>
        public const int maxTime = 4000;

        public static readonly Vector2 Size = new Vector2(Width, Height);

        /// <summary>
        /// The texture that will be drawn for this tile.
        /// </summary>
        public Texture2D Texture;
        public Texture2D Glow;

        /// <summary>
        /// The tile's collision type.
        /// </summary>
        public TileCollision Collision;
        public Rectangle collisionBox;
        
        public int timer;
        public int maxTimer;

        /// <summary>
        /// Constructs a new tile.
        /// </summary>
        public Tile(Texture2D texture, Texture2D glowTex, TileCollision collision)
        {
            timer = maxTime;
            maxTimer = maxTime;
            // Starts with zero size until a real box is assigned.
            collisionBox = Rectangle.Empty;
            Texture = texture;
            Collision = collision;
            Glow = glowTex;
        }
    }
}
