using System;

/// <summary>
/// Which side of a prize is given: the animation (View), the balances (Model), or both.
/// </summary>
[Flags]
public enum SyncType
{
	View = 1,
	Model = 2,
	ModelView = View | Model
}
