/*
 * Checks the Sound wrapper against the sound data. Every music and effect cue named in code or in
 * the data files must play, and an unknown effect must throw. New music must replace the old, and
 * finished effects must leave the effect list.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using TEA;
using Xunit;

namespace Intelligence.Tests
{
    public class SoundTests
    {
        [Fact]
        public void EveryCueTheCodeAndDataNamePlays()
        {
            Sound sound = new Sound();
            // Line index 7 of each map file names its music; column 10 of each tab-separated
            // weapon row names that weapon's firing effect.
            var music = Directory.GetFiles("Data/Maps").Select(path => File.ReadAllLines(path)[7]);
            var fire = File.ReadAllLines("Data/Database/Weapons.txt").Select(row => row.Split('\t')[10]);
            foreach (string cue in new[] { "Keep Moving", "Wonder Land" }.Concat(music))
            {
                sound.PlayMusic(cue);
                Assert.Equal(cue, sound.bgm.Name);
            }
            foreach (string cue in new[] { "cursor", "decision", "cancel", "powerup", "Laser" }.Concat(fire))
                sound.PlaySfx(cue);
            Assert.Throws<ArgumentException>(() => sound.PlaySfx("No Such Cue"));
        }

        [Fact]
        public void MusicIsSwappedEffectsOverlapAndStoppedEffectsAreDropped()
        {
            Sound sound = new Sound();
            // Nothing plays yet, so there is nothing to pause.
            sound.PauseMusic();
            sound.PlayMusic("Keep Moving");
            var first = sound.bgm;
            sound.PlayMusic("Wonder Land");
            Assert.True(first.IsStopped);
            Assert.True(sound.bgm.IsPlaying);

            sound.PlaySfx("cursor");
            sound.PlaySfx("cursor");
            Assert.Equal(2, sound.sfx.Count(cue => cue.IsPlaying));
            // Long enough for both cursor effects to end.
            Thread.Sleep(400);
            // The game updates every frame; each update drops stopped effects.
            for (int frame = 0; frame < 2; frame++)
            {
                // The audio engine is updated first so that the cues report their stopped state.
                sound.audio_engine.Update();
                sound.Update(null);
            }
            Assert.Empty(sound.sfx);
        }
    }
}
