using UnityEngine;

public static class SoundManager
{
	public enum SoundType
	{
		GameSound
	}

	public static void PlaySoundAtPosition(AudioClip clip, Vector3 position, SoundType type, float volume)
	{
		AudioSource.PlayClipAtPoint(clip, position, volume);
	}
}
