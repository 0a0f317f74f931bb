// Stand-in for HOTween's callback types (Holoville.HOTween.Core.TweenDelegate).
namespace Holoville.HOTween.Core
{
	public class TweenDelegate
	{
		/// <summary>A callback with no arguments.</summary>
		public delegate void TweenCallback();

		/// <summary>A callback that receives the parameters given when it was set.</summary>
		public delegate void TweenCallbackWParms(TweenEvent p_callbackData);
	}

	/// <summary>One callback slot of a tween: a plain callback, or one with its parameters.</summary>
	internal struct TweenCallbackSlot
	{
		public TweenDelegate.TweenCallback plain;
		public TweenDelegate.TweenCallbackWParms withParms;
		public object[] parms;

		public static TweenCallbackSlot Of(TweenDelegate.TweenCallback callback)
		{
			return new TweenCallbackSlot { plain = callback };
		}

		public static TweenCallbackSlot Of(TweenDelegate.TweenCallbackWParms callback, object[] parms)
		{
			return new TweenCallbackSlot { withParms = callback, parms = parms };
		}

		public void Invoke()
		{
			if (plain != null)
				plain();
			if (withParms != null)
				withParms(new TweenEvent(parms));
		}
	}
}
