/*
 * Drives a NameSelector directly through its Update, feeding keys via GameDriver and reading the
 * name back through the static name field. The single test walks the cursor from the top-left
 * letter to Del and OK. It checks adding and deleting letters, that OK does nothing with an empty
 * name, and the switch to exploring.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using TEA;
using Xunit;

namespace Intelligence.Tests
{
    public class NameSelectorTests
    {
        private static string name;

        /// <summary>Holds a key for one update after the input lockout has run out.</summary>
        private static void Press(NameSelector selector, params Keys[] keys)
        {
            GameDriver.HoldKeys();
            // 300 ms with no keys clears any lockout, which is at most 250 ms, so the next update
            // acts on the keys.
            selector.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(300)), PlayerIndex.One, ref name);
            GameDriver.HoldKeys(keys);
            selector.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(16)), PlayerIndex.One, ref name);
            GameDriver.HoldKeys();
        }

        [Fact]
        public void LettersAreAddedAndDeletedAndOnlyANameConfirms()
        {
            GameDriver.Restart();
            Main.currentState = Main.CurrentState.NameSelection;
            NameSelector selector = new NameSelector("Sol");
            Press(selector, Keys.Right);
            Press(selector, Keys.Enter);
            Assert.Equal("SolB", name);
            Press(selector, Keys.Back);
            Assert.Equal("Sol", name);

            // The "Del" cell, then "OK" with an empty name does nothing.
            for (int i = 0; i < NameSelector.Columns; i++)
                Press(selector, Keys.Right, Keys.Down);
            Press(selector, Keys.Left);
            Press(selector, Keys.Enter);
            Press(selector, Keys.Enter);
            Press(selector, Keys.Enter);
            // Three deletes empty "Sol"; the fourth finds nothing to drop.
            Press(selector, Keys.Enter);
            Assert.Equal("", name);
            Press(selector, Keys.Right);
            Press(selector, Keys.Enter);
            Assert.Equal(Main.CurrentState.NameSelection, Main.currentState);

            // Up to a letter, add it, back to "OK": play starts.
            Press(selector, Keys.Up);
            Press(selector, Keys.Enter);
            // Up from OK is cell 47, the letter 'v'.
            Assert.Equal("v", name);
            Press(selector, Keys.Down);
            Press(selector, Keys.Enter);
            Assert.Equal(Main.CurrentState.Explore, Main.currentState);
        }
    }
}
