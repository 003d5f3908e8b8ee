using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace Intelligence
{
        /// <summary>
        /// A horizontal strip of square frames. A 512x64 texture gives eight 64x64 frames.
        /// </summary>
        public class Animation
        {
            // All frames in the animation arranged horizontally.
            Texture2D texture;

            // Duration of time to show each frame.
            float frameTime;

            // When the end of the animation is reached, should it
            // continue playing from the beginning?
            bool isLooping;

            /// Gets the texture holding all frames of the animation.
            public Texture2D Texture
            {
                get { return texture; }
            }

            /// Duration of time to show each frame.            
            public float FrameTime
            {
                get { return frameTime; }
            }

            /// When the end of the animation is reached, should it
            /// continue playing from the beginning?
            public bool IsLooping
            {
                get { return isLooping; }
            }

            /// Gets the number of frames in the animation.
            public int FrameCount
            {
                // Integer division drops any leftover width narrower than a whole frame. A
                // zero-height texture divides by zero.
                get { return Texture.Width / FrameWidth; }
            }

            // Gets the width of a frame in the animation.
            public int FrameWidth
            {
                // Assume square frames.
                get { return Texture.Height; }
            }

            /// Gets the height of a frame in the animation.
            public int FrameHeight
            {
                get { return Texture.Height; }
            }

            /// <summary>
            /// frameTime is in seconds, because the player adds ElapsedGameTime.TotalSeconds to
            /// compare against it.
            /// </summary>
            public Animation(Texture2D texture, float frameTime, bool isLooping)
            {
                this.texture = texture;
                this.frameTime = frameTime;
                this.isLooping = isLooping;
            }
        }
}
