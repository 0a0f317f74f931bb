using System;
using UnityEngine;

/// <summary>
/// A music track as set up in a prefab: the clip and the volume it plays at.
/// </summary>
[Serializable]
public class FCMusicClip
{
	public AudioClip _audioClip;
	[Range(0f, 1f)]
	public float _volume = 1f;
}
