// Stand-in for RageSpline: the spline component and its interface, keeping the outline colours the game
// reads and sets; it draws nothing.
using UnityEngine;

public interface IRageSpline
{
	Color GetOutlineColor1();
	void SetOutlineColor1(Color color);
	void SetOutlineColor2(Color color);
}

public class RageSpline : MonoBehaviour, IRageSpline
{
	public Color outlineColor1 = Color.black;
	public Color outlineColor2 = Color.black;

	public Color GetOutlineColor1() { return outlineColor1; }
	public void SetOutlineColor1(Color color) { outlineColor1 = color; }
	public void SetOutlineColor2(Color color) { outlineColor2 = color; }
}
