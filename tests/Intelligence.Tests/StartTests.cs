/*
 * Checks the opening of the game. Escape skips the logo movie to the start screen, Space opens the
 * title, and the logo also ends by itself when left alone.
 */
using System.Threading;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Intelligence.Tests
{
    public class StartTests
    {
        [Fact]
        public void LogoIsSkippedOrEndsThenSpaceOpensTheTitle()
        {
            GameDriver game = GameDriver.Restart();
            game.Hold(5);
            Assert.Equal(Main.CurrentState.Movie, Main.currentState);
            game.Press(Keys.Escape);
            Assert.Equal(Main.CurrentState.Start, Main.currentState);
            game.Press(Keys.Space);
            Assert.Equal(Main.CurrentState.Title, Main.currentState);

            // Left alone, the logo stops after its few seconds.
            GameDriver.Restart();
            // Up to 300 frames with 20 ms sleeps, about 6 s of real time, stopping as soon as the
            // movie ends.
            for (int i = 0; i < 300 && Main.currentState == Main.CurrentState.Movie; i++)
            {
                Thread.Sleep(20);
                game.Hold(1);
            }
            Assert.Equal(Main.CurrentState.Start, Main.currentState);
        }
    }
}
