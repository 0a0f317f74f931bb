// Stand-in for UnityEngine.Gizmos and GUI: editor drawing and the immediate-mode GUI. Nothing is drawn
// here, so the draw calls do nothing and no GUI button is ever pressed.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}

	public static class GUI
	{
		public static bool Button(Rect position, string text) { return false; }
	}
}
