// Stand-in for HOTween (namespace Holoville.HOTween): the static entry points To/From/Init, the defaults
// and the enums the game uses. The tweens run on the stand-in's simulated clock (see Core/TweenRunner.cs).
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
	/// <summary>The ease curves the game names (Core/Easing.cs computes them).</summary>
	public enum EaseType
	{
		Linear,
		EaseOutQuad,
		EaseInOutQuad,
		EaseInCubic,
		EaseOutCubic,
		EaseInOutCubic,
		EaseInQuint,
		EaseOutQuint,
		EaseOutCirc,
		EaseOutBack
	}

	/// <summary>Which frame update moves the tweens.</summary>
	public enum UpdateType
	{
		Update
	}

	/// <summary>How a looping tween starts its next loop: from the start again, or back the way it came.</summary>
	public enum LoopType
	{
		Restart,
		Yoyo
	}

	/// <summary>How a path goes through its points: straight segments or a smooth curve.</summary>
	public enum PathType
	{
		Linear,
		Curved
	}

	/// <summary>What a callback that takes parameters receives: the parameters given with the callback.</summary>
	public class TweenEvent
	{
		readonly object[] _parms;

		internal TweenEvent(object[] parms)
		{
			_parms = parms;
		}

		public object[] parms { get { return _parms; } }
	}

	public static class HOTween
	{
		/// <summary>The ease of a tween whose parameters name none.</summary>
		public static EaseType defEaseType = EaseType.EaseOutQuad;

		/// <summary>The update that moves new tweens (the stand-in has only the frame update).</summary>
		public static UpdateType defUpdateType = UpdateType.Update;

		internal static bool s_overwriteManager;

		/// <summary>Starts the tween engine. The stand-in's tweens always run from the player's frames and live
		/// across scene loads, so the flags change nothing here.</summary>
		public static void Init(bool permanentInstance, bool renameInstanceToCountTweens, bool allowEditorPreviews)
		{
		}

		/// <summary>From now on, a tween that starts takes its properties over from running tweens on the same
		/// target; a tween left with no properties is killed.</summary>
		public static void EnableOverwriteManager(bool logWarnings)
		{
			s_overwriteManager = true;
		}

		/// <summary>Tweens the target's fields or properties named in the parameters to their values.</summary>
		public static Tweener To(object target, float duration, TweenParms parms)
		{
			return new Tweener(target, duration, parms, false);
		}

		/// <summary>Tweens one field or property of the target to a value.</summary>
		public static Tweener To(object target, float duration, string propName, object endValue)
		{
			return new Tweener(target, duration, new TweenParms().Prop(propName, endValue), false);
		}

		/// <summary>Sets the named fields or properties to the given values at once and tweens them back to the
		/// values they had.</summary>
		public static Tweener From(object target, float duration, TweenParms parms)
		{
			return new Tweener(target, duration, parms, true);
		}
	}
}
