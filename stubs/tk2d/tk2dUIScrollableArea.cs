// Stand-in for 2D Toolkit's tk2dUIScrollableArea: a scrolling list area that keeps the length of its content.
using UnityEngine;

public class tk2dUIScrollableArea : MonoBehaviour
{
	[SerializeField] float _contentLength;

	/// <summary>The length of the scrolled content, in world units.</summary>
	public float ContentLength { get { return _contentLength; } set { _contentLength = value; } }
}
