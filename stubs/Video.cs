// Stand-in for MonoGame's Video and VideoPlayer, whose platform code throws
// NotImplementedException on DesktopGL. It keeps their full names so the game's code uses it
// (warning CS0436 is expected). A video is a length and a frame size read from its .xnb; the
// player "plays" it for that length and hands back a blank frame of that size.
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Video
    {
        public TimeSpan Duration { get; internal set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }
        internal Texture2D Frame;
    }

    public sealed class VideoPlayer : IDisposable
    {
        private readonly Stopwatch clock = new Stopwatch();
        private Video video;

        public MediaState State
        {
            get { return video != null && clock.Elapsed < video.Duration ? MediaState.Playing : MediaState.Stopped; }
        }

        public void Play(Video video)
        {
            this.video = video;
            clock.Restart();
        }

        public Texture2D GetTexture()
        {
            return video.Frame;
        }

        public void Dispose()
        {
            clock.Stop();
            video = null;
        }
    }
}

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Reads a video .xnb written for this stand-in: length in milliseconds, width, height.
    /// </summary>
    public sealed class VideoReader : ContentTypeReader<Media.Video>
    {
        protected override Media.Video Read(ContentReader input, Media.Video existingInstance)
        {
            Media.Video video = new Media.Video();
            video.Duration = TimeSpan.FromMilliseconds(input.ReadInt32());
            video.Width = input.ReadInt32();
            video.Height = input.ReadInt32();
            IGraphicsDeviceService graphics = (IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService));
            video.Frame = new Texture2D(graphics.GraphicsDevice, video.Width, video.Height);
            Color[] black = new Color[video.Width * video.Height];
            Array.Fill(black, Color.Black);
            video.Frame.SetData(black);
            return video;
        }
    }
}
