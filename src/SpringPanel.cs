using UnityEngine;

/// <summary>
/// Attaching this script to an object will cause it to be pulled towards the target position
/// using one of the movement types.
/// </summary>

[AddComponentMenu("UI/Internal/Spring Panel")]
[RequireComponent(typeof(UnityEngine.UI.ScrollRect))]
public class SpringPanel : MonoBehaviour
{
	static public SpringPanel current;
	
	/// <summary>
	/// Delegates allow you to send notifications when an action finishes. The function it's set to doesn't even have to be
	/// within the same class. You just set it up like this:
	/// 
	/// o.onFinished = MyOnFinishedFunction;
	/// </summary>

	public delegate void OnFinished ();

	/// <summary>
	/// Type of movement that the spring panel can use.
	/// </summary>

	public enum MoveType
	{
		XAxis,
		YAxis,
		Both,
	}

	public MoveType moveType;
	
	/// <summary>
	/// How quickly the panel will be pulled towards its target position.
	/// </summary>

	public float strength = 10f;

	/// <summary>
	/// Target position that the panel will be pulled towards.
	/// </summary>

	public Vector3 target = Vector3.zero;

	UnityEngine.UI.ScrollRect mScroll;

	/// <summary>
	/// Delegate triggered in the AdvanceTowardsPosition function when it finishes the job.
	/// </summary>

	public OnFinished onFinished;

	/// <summary>
	/// Cache the scroll rect.
	/// </summary>

	void Start ()
	{
		mScroll = GetComponent<UnityEngine.UI.ScrollRect>();
	}
	
	/// <summary>
	/// Advance towards the target position every frame.
	/// </summary>

	void Update () { AdvanceTowardsPosition(); }

	/// <summary>
	/// Spring the panel to the specified spot.
	/// </summary>
	protected virtual void AdvanceTowardsPosition ()
	{
		// Unscaled time keeps the spring moving while the game is paused or time scale is zero.
		float delta = Time.unscaledDeltaTime;
		bool trigger = false;
		// Axes not driven by moveType start at the target here but are never written back to the scroll
		// rect.
		Vector3 currentPos = target;

		// Calculate the distance to the target
		float factor = UIMath.SpringLerp(strength, delta);
		
		// Apply the calculated value
		if (moveType == MoveType.XAxis || moveType == MoveType.Both)
		{
			currentPos.x = Mathf.Lerp(mScroll.normalizedPosition.x, target.x, factor);
		}
		
		if (moveType == MoveType.YAxis || moveType == MoveType.Both)
		{
			currentPos.y = Mathf.Lerp(mScroll.normalizedPosition.y, target.y, factor);
		}
		
		// If we're within 'precision' units away from the target position, snap to it and disable the spring
		if ((currentPos - target).sqrMagnitude < 0.0000001f)
		{
			currentPos = target;
			enabled = false;
			trigger = true;
		}
		
		if (moveType == MoveType.XAxis || moveType == MoveType.Both)
		{
			mScroll.horizontalNormalizedPosition = currentPos.x;
		}
		
		if (moveType == MoveType.YAxis || moveType == MoveType.Both)
		{
			mScroll.verticalNormalizedPosition = currentPos.y;
		}
		
		// Notify the event listener target that the springing operation has finished
		if (trigger && onFinished != null)
		{
			// current is only set during the callback so the handler can find which panel
			// finished.
			current = this;
			onFinished();
			current = null;
		}
	}

	/// <summary>
	/// Spring the specified game object to the target position.
	/// </summary>

	static public SpringPanel Begin (GameObject go, Vector3 pos, float strength, SpringPanel.MoveType moveType)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null)
		{
			sp = go.AddComponent<SpringPanel>();
		}
		sp.target = pos;
		sp.moveType = moveType;
		sp.strength = strength;
		// Reusing a panel clears any previous finish callback; callers set onFinished after Begin.
		sp.onFinished = null;
		sp.enabled = true;
		return sp;
	}
}
