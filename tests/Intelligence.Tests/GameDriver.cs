using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Intelligence.Tests
{
    /// <summary>
    /// Runs the real game frame by frame (LoadContent, Update, Draw) under the display the test
    /// run provides, with the keys a player holds fed to Keyboard.GetState.
    /// </summary>
    public sealed class GameDriver : Main
    {
        private static readonly List<Keys> held = new List<Keys>();
        private TimeSpan total;

        private static GameDriver shared;

        private GameDriver()
        {
            RunOneFrame();
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { held });
        }

        /// <summary>
        /// The one game of the test run (OpenAL does not come back after a game is disposed),
        /// restarted the way Game Over's Y restarts it, with no saved data.
        /// </summary>
        public static GameDriver Restart()
        {
            if (Directory.Exists("Storage"))
                Directory.Delete("Storage", true);
            File.Delete("Storage");
            if (shared == null)
                shared = new GameDriver();
            else
                shared.LoadContent();
            return shared;
        }

        /// <summary>Sets the keys Keyboard.GetState reports, for code driven outside Main.</summary>
        public static void HoldKeys(params Keys[] keys)
        {
            held.Clear();
            held.AddRange(keys);
        }

        /// <summary>Runs frames of 16 ms with the given keys held, then releases them.</summary>
        public void Hold(int frames, params Keys[] keys)
        {
            held.Clear();
            held.AddRange(keys);
            for (int i = 0; i < frames; i++)
            {
                GameTime time = new GameTime(total, TimeSpan.FromMilliseconds(16));
                total += TimeSpan.FromMilliseconds(16);
                // As Game.Tick does before each Update: among others, it recycles stopped sounds.
                FrameworkDispatcher.Update();
                Update(time);
                Draw(time);
            }
            held.Clear();
        }

        /// <summary>Frames with nothing held so input lockouts run out, then a short press.</summary>
        public void Press(Keys key, int idle = 20)
        {
            Hold(idle);
            Hold(2, key);
        }

        /// <summary>Runs frames until the state is reached; fails after the given number.</summary>
        public void Until(CurrentState state, int frames = 2000)
        {
            for (int i = 0; i < frames && currentState != state; i++)
                Hold(1);
            Assert.Equal(state, currentState);
        }

        public T Field<T>(string name)
        {
            return (T)typeof(Main).GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(this);
        }

        public Player Player { get { return Field<Player>("player"); } }
        public Level Level { get { return Field<Level>("level"); } }

        /// <summary>A private list of the level (gems, drops, enemies).</summary>
        public System.Collections.IList LevelList(string name)
        {
            return (System.Collections.IList)typeof(Level).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Level);
        }

        /// <summary>Puts the player at a point the way the level places it, and lets it land.</summary>
        public void Place(Point point)
        {
            Player.Position = new Vector2(point.X, point.Y);
            Hold(20);
        }

        /// <summary>Walks into a pickup from the left (a pickup counts from the moment it touches).</summary>
        public void Collect(Point point)
        {
            Place(new Point(point.X - 64, point.Y));
            Hold(8, Keys.Right);
            Hold(30);
        }

        /// <summary>Stands on exit <paramref name="index"/>, presses P and plays on (skipping credits).</summary>
        public void UseExit(int index)
        {
            Place(Level.exits[index]);
            Press(Keys.P);
            for (int i = 0; i < 3000 && currentState != CurrentState.Explore; i++)
            {
                Hold(1);
                if (currentState == CurrentState.Credits && i % 100 == 99)
                    Press(Keys.Back, 2);
                if (currentState == CurrentState.GameFinished)
                    return;
            }
        }

        /// <summary>Start screen, title, New Profile, skip the credits, confirm the name: play.</summary>
        public void NewGame()
        {
            Press(Keys.Escape);
            Until(CurrentState.Start);
            Press(Keys.Space);
            Press(Keys.Enter);
            Assert.Equal(CurrentState.Credits, currentState);
            Hold(70);
            Press(Keys.Back);
            Until(CurrentState.NameSelection);
            Hold(300, Keys.Right, Keys.Down);
            Press(Keys.Enter);
            Until(CurrentState.Explore);
        }
    }
}
