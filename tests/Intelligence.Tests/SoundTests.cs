using System;
using System.IO;
using Microsoft.Xna.Framework.Audio;
using TEA;
using Xunit;

namespace Intelligence.Tests
{
    public class SoundTests
    {
        [Fact]
        public void EveryNamedCuePlays()
        {
            Sound sound = new Sound();
            foreach (string cue in new[] { "Keep Moving", "Wonder Land", "cursor", "decision", "cancel", "powerup", "Laser" })
            {
                sound.PlaySfx(cue);
            }
            sound.PlayMusic("Boot Up");
            Assert.Equal("Boot Up", sound.bgm.Name);
            Assert.Throws<ArgumentException>(() => sound.PlaySfx("No Such Cue"));
        }
    }
}
