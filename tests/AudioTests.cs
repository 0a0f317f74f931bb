using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

/// <summary>The sound groups that the options' music and sound switches turn off and on.</summary>
public class AudioTests
{
	[Fact]
	public void TurningAGroupOffMutesItsSourcesOnlyAndTheSoundsStartedWhileItIsOff()
	{
		Player.Reset();
		AudioPlayer audio = Player.CreateSceneObject("AudioPlayer", typeof(AudioPlayer)).GetComponent<AudioPlayer>();
		AudioSource music = audio.GetMusicSource();
		AudioSource first = null, second = null;
		audio.PlaySoundEffect(audio._globalAudio._coinHit[0], onStart: s => first = s);

		audio.SetGroupEnabled(AudioPlayer.SoundGroup.Music, false);
		Assert.True(music.mute);
		Assert.False(first.mute);

		audio.SetGroupEnabled(AudioPlayer.SoundGroup.Important, false);
		audio.PlaySoundEffect(audio._globalAudio._coinHit[1], onStart: s => second = s);
		Assert.True(first.mute);
		Assert.True(second.mute);

		audio.SetGroupEnabled(AudioPlayer.SoundGroup.Music, true);
		Assert.False(music.mute);
		Assert.True(second.mute);
	}
}
