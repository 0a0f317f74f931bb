// Stand-in for UnityEngine.Camera and Light: they keep their settings; the camera converts between
// world and screen points with plain projection math (orthographic or perspective, full screen).
namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		[SerializeField] bool m_Orthographic;
		[SerializeField] float m_OrthographicSize = 5f;
		[SerializeField] float m_FieldOfView = 60f;

		public bool orthographic { get { return m_Orthographic; } set { m_Orthographic = value; } }
		public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }
		static float aspect { get { return (float)Screen.width / Screen.height; } }

		/// <summary>Half the view's height, in world units, at that distance in front of the camera.</summary>
		float HalfHeight(float depth)
		{
			return m_Orthographic ? m_OrthographicSize : depth * (float)System.Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		/// <summary>Screen pixels (origin bottom left); z is the distance in front of the camera.</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfH = HalfHeight(local.z);
			float halfW = halfH * aspect;
			float x = (local.x / halfW * 0.5f + 0.5f) * Screen.width;
			float y = (local.y / halfH * 0.5f + 0.5f) * Screen.height;
			return new Vector3(x, y, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float halfH = HalfHeight(position.z);
			float halfW = halfH * aspect;
			var local = new Vector3((position.x / Screen.width - 0.5f) * 2f * halfW, (position.y / Screen.height - 0.5f) * 2f * halfH, position.z);
			return transform.position + transform.rotation * local;
		}
	}

	public sealed class Light : Behaviour
	{
		[SerializeField] float m_Intensity = 1f;

		public float intensity { get { return m_Intensity; } set { m_Intensity = value; } }
	}
}
