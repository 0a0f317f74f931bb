// Stand-in for 2D Toolkit's tk2dTextMesh: a text label that keeps its text and colour and draws nothing; the
// host's screen command shows its text.
using UnityEngine;
using UnityEngine.StandIn;

[RequireComponent(typeof(MeshRenderer))]
public class tk2dTextMesh : MonoBehaviour, IShowsText
{
	[SerializeField] string _text = "";
	[SerializeField] Color _color = Color.white;

	public string text { get { return _text; } set { _text = value ?? ""; } }

	public Color color { get { return _color; } set { _color = value; } }

	/// <summary>Builds the text's mesh from the changed values. The stand-in has no mesh: the values are shown
	/// as they are set, so there is nothing left to do.</summary>
	public void Commit()
	{
	}

	string IShowsText.ShownText { get { return _text; } }
}
