// Stand-in for 2D Toolkit's sprite animation: tk2dSpriteAnimation (a library of clips), its clips and frames,
// and tk2dSpriteAnimator, which plays a clip by name on the sprite of its object, one frame after another
// at the clip's frame rate on the simulated clock.
using System;
using UnityEngine;

[Serializable]
public class tk2dSpriteAnimationFrame
{
	public tk2dSpriteCollectionData spriteCollection;
	public int spriteId;
}

[Serializable]
public class tk2dSpriteAnimationClip
{
	public string name = "";
	public float fps = 30f;
	public bool loop = true;
	public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
}

public class tk2dSpriteAnimation : UnityEngine.Object
{
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];
}

public class tk2dSpriteAnimator : MonoBehaviour
{
	[SerializeField] tk2dSpriteAnimation _library;

	[NonSerialized] tk2dSpriteAnimationClip _clip;
	[NonSerialized] float _clipTime;

	/// <summary>The clips Play picks from.</summary>
	public tk2dSpriteAnimation Library { get { return _library; } set { _library = value; } }

	/// <summary>Plays the library's clip with that name from its first frame; a name the library lacks (art
	/// that isn't here) stops the animation.</summary>
	public void Play(string name)
	{
		_clip = _library != null ? Array.Find(_library.clips, c => c != null && c.name == name) : null;
		_clipTime = 0f;
		ShowFrame();
	}

	void Update()
	{
		if (_clip == null)
			return;
		_clipTime += Time.deltaTime;
		ShowFrame();
	}

	void ShowFrame()
	{
		if (_clip == null || _clip.frames.Length == 0)
			return;
		tk2dSpriteAnimationFrame[] frames = _clip.frames;
		int frame = (int)(_clipTime * _clip.fps);
		if (frame >= frames.Length)
		{
			if (_clip.loop)
				frame %= frames.Length;
			else
			{
				// A clip that plays once stops on its last frame.
				frame = frames.Length - 1;
				_clip = null;
			}
		}
		tk2dBaseSprite sprite = GetComponent<tk2dBaseSprite>();
		if (sprite != null)
			sprite.SetSprite(frames[frame].spriteCollection, frames[frame].spriteId);
	}
}
