// Stand-in for UnityEngine.UI.ScrollRect: keeps its scroll position (normalized, 0..1 per axis),
// velocity and deceleration; nothing is dragged or drawn here.
using System;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : MonoBehaviour
	{
		[SerializeField] float m_DecelerationRate = 0.135f;
		[NonSerialized] Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

		public float decelerationRate { get { return m_DecelerationRate; } set { m_DecelerationRate = value; } }
		public Vector2 velocity { get; set; }

		public Vector2 normalizedPosition
		{
			get { return m_NormalizedPosition; }
			set { m_NormalizedPosition = new Vector2(Mathf.Clamp01(value.x), Mathf.Clamp01(value.y)); }
		}

		public float horizontalNormalizedPosition
		{
			get { return m_NormalizedPosition.x; }
			set { normalizedPosition = new Vector2(value, m_NormalizedPosition.y); }
		}

		public float verticalNormalizedPosition
		{
			get { return m_NormalizedPosition.y; }
			set { normalizedPosition = new Vector2(m_NormalizedPosition.x, value); }
		}
	}
}
