/*
 * Adds a RandomSoundPlayer2000 with three clips and pitch randomizing, then checks that on awake
 * it plays one of them at a pitch between 0.75 and 1.5.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class RandomSoundTests : GameTest
    {
        [Fact]
        public void PlaysOneOfItsClipsOnAwakeWithAPitchInRange()
        {
            var player = Add<RandomSoundPlayer2000>("sounds=3 randomizePitch=true");
            var source = (AudioSource)Serialized.Get(player, "mySource");
            Assert.True(source.isPlaying);
            Assert.Contains(source.clip, player.sounds);
            Assert.InRange(source.pitch, 0.75f, 1.5f);
        }
    }
}
