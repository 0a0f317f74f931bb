using System;
using UnityEngine;

/// <summary>
/// A sound effect as set up in a prefab: the clip, its own volume, and whether it loops until stopped
/// (reel spin loops, the coin accent loop, ambience).
/// </summary>
[Serializable]
public class FCSoundClip
{
	public AudioClip _audioClip;
	[Range(0f, 1f)]
	public float _volume = 1f;
	public bool _loop;
}
