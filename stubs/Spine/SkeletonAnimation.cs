// Stand-in for the Spine runtime's SkeletonAnimation component: plays its named animation (AnimationName,
// looping or not) on track 0 when it is enabled, moved on each frame by the simulated clock times timeScale.
// Its skeleton starts in initialSkinName. It keeps its tint and skin and draws nothing.
using Spine;
using UnityEngine;

public class SkeletonAnimation : MonoBehaviour
{
	/// <summary>The animation played when the component is enabled (none when empty).</summary>
	public string AnimationName;

	/// <summary>Whether that animation loops.</summary>
	public bool loop;

	/// <summary>How fast the animations play (0 freezes them).</summary>
	public float timeScale = 1f;

	/// <summary>When true, vertexColor tints the whole skeleton.</summary>
	public bool overrideVertexColor;

	public Color vertexColor = Color.white;

	/// <summary>The skin the skeleton wears from the start (none when empty).</summary>
	public string initialSkinName;

	[System.NonSerialized] AnimationState _state;
	[System.NonSerialized] Skeleton _skeleton;

	/// <summary>The animation state (made in Awake).</summary>
	public AnimationState state { get { return _state; } }

	/// <summary>The skeleton (made in Awake).</summary>
	public Skeleton skeleton { get { return _skeleton; } }

	void Awake()
	{
		_state = new AnimationState();
		_skeleton = new Skeleton();
		_skeleton.SetSkin(initialSkinName);
	}

	void OnEnable()
	{
		if (!string.IsNullOrEmpty(AnimationName))
			_state.SetAnimation(0, AnimationName, loop);
	}

	void Update()
	{
		_state.Update(Time.deltaTime * timeScale);
	}
}
