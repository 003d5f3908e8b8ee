using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Intelligence
{
        /// <summary>
        /// A struct, so each copy keeps its own frame index and time and advances on its own.
        /// </summary>
        public struct AnimationPlayer
        {
            #region Fields

            // The animation being played.
            Animation animation;

            // The index of the current frame in the animation.
            int frameIndex;

            // How long the current frame has been being shown.
            float time;

            #endregion

            #region Properties

            /// Gets the currently playing animation.
            public Animation Animation
            {
                get { return animation; }
            }

            /// Gets the index of the current frame in the animation.
            public int FrameIndex
            {
                get { return frameIndex; }
            }

            /// Gets the texture origin at the bottom center of each frame.
            public Vector2 Origin
            {
                // Bottom centre of a frame. A 64-pixel frame gives (32, 64), so sprites stand on
                // their position.
                get { return new Vector2(Animation.FrameWidth / 2.0f, Animation.FrameHeight); }
            }
            #endregion

            #region Methods

            /// Begins or continues playback of an animation.
            public void PlayAnimation(Animation animation)
            {
                // If this animation is already running, do not restart it.
                if (Animation == animation)
                    return;

                // Start the new animation.
                this.animation = animation;
                this.frameIndex = 0;
                this.time = 0.0f;
            }

            public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Vector2 position,
                SpriteEffects spriteEffects, Camera camera)
            {
                if (Animation == null)
                    throw new NotSupportedException("No animation is currently playing.");

                // Process passing time.
                time += (float)gameTime.ElapsedGameTime.TotalSeconds;
                // Several frames can pass in one update. With FrameTime 0.1 and 0.25 seconds
                // elapsed, the index moves two frames and 0.05 carries over.
                while (time > Animation.FrameTime)
                {
                    time -= Animation.FrameTime;

                    // Advance the frame index; looping or clamping
                    // as appropriate.
                    if (Animation.IsLooping)
                        frameIndex = (frameIndex + 1) % Animation.FrameCount;
                    else
                        frameIndex = Math.Min(frameIndex + 1, Animation.FrameCount - 1);
                }
                // Calculate the source rectangle of the current frame.
                Rectangle source = new Rectangle(FrameIndex * Animation.Texture.Height, 0, Animation.Texture.Height,
                    Animation.Texture.Height);


                spriteBatch.Draw(animation.Texture, camera.offset, source, Color.White, 0.0f, Origin, 1.0f,
                    spriteEffects, 0.0f);
            }

            public void Draw(GameTime gameTime, SpriteBatch spriteBatch, Vector2 position,
                SpriteEffects spriteEffects, Camera camera, Color flash, Color mainColor)
            {
                if (Animation == null)
                    throw new NotSupportedException("No animation is currently playing.");

                // Process passing time.
                time += (float)gameTime.ElapsedGameTime.TotalSeconds;
                while (time > Animation.FrameTime)
                {
                    time -= Animation.FrameTime;

                    // Advance the frame index; looping or clamping
                    // as appropriate.
                    if (Animation.IsLooping)
                        frameIndex = (frameIndex + 1) % Animation.FrameCount;
                    else
                        frameIndex = Math.Min(frameIndex + 1, Animation.FrameCount - 1);
                }
                // Calculate the source rectangle of the current frame.
                Rectangle source = new Rectangle(FrameIndex * Animation.Texture.Height, 0, Animation.Texture.Height,
                    Animation.Texture.Height);


                // Takes RGB from mainColor and only the alpha from flash, so a flash changes
                // opacity, not tint.
                spriteBatch.Draw(animation.Texture, camera.offset, source, new Color(mainColor.R, mainColor.G, mainColor.B, flash.A), 0.0f, Origin, 1.0f,
                    spriteEffects, 0.0f);
            }

            public void DrawNonPlayer(GameTime gameTime, SpriteBatch spriteBatch, Vector2 position,
                    SpriteEffects spriteEffects, Camera camera)
            {
                if (Animation == null)
                    throw new NotSupportedException("No animation is currently playing.");

                // Process passing time.
                time += (float)gameTime.ElapsedGameTime.TotalSeconds;
                while (time > Animation.FrameTime)
                {
                    time -= Animation.FrameTime;

                    // Advance the frame index; looping or clamping
                    // as appropriate.
                    if (Animation.IsLooping)
                        frameIndex = (frameIndex + 1) % Animation.FrameCount;
                    else
                        frameIndex = Math.Min(frameIndex + 1, Animation.FrameCount - 1);
                }
                // Calculate the source rectangle of the current frame.
                Rectangle source = new Rectangle(FrameIndex * Animation.Texture.Height, 0, Animation.Texture.Height,
                    Animation.Texture.Height);


                // Subtracting the camera position turns a world position into a screen position.
                spriteBatch.Draw(animation.Texture, position - camera.pos, source, Color.White, 0.0f, Origin, 1.0f,
                    spriteEffects, 0.0f);
            }
        }
        #endregion
}
