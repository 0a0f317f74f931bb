// Stand-in for UnityEngine.UI.GraphicRaycaster: marks a canvas as tappable (the host's taps name their
// object directly, so it holds nothing).
namespace UnityEngine.UI
{
	[RequireComponent(typeof(Canvas))]
	public class GraphicRaycaster : MonoBehaviour
	{
	}
}
