// Stand-in for UnityEngine.EventSystems: the pointer handler interfaces, the event data and the
// dispatch that a tap from the host goes through (ExecuteEvents.ExecuteHierarchy).
using System;

namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }

	public class BaseEventData { }

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1 }

		public InputButton button { get; set; }
		public Vector2 position { get; set; }
		public Vector2 pressPosition { get; set; }
		public Vector2 delta { get; set; }
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		/// <summary>Sends the event to the handlers on the nearest object, from this one up its parents, that has any; returns that object.</summary>
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
		{
			for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
			{
				T[] handlers = t.gameObject.GetComponents<T>();
				bool any = false;
				foreach (T h in handlers)
				{
					if (h is Behaviour b && !b.isActiveAndEnabled)
						continue;
					any = true;
					try
					{
						callbackFunction(h, eventData);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
				if (any)
					return t.gameObject;
			}
			return null;
		}
	}
}
