using UnityEngine;

/// <summary>
/// A stencil mask: the renderers under it draw only inside it. Masks that overlap on screen get
/// different ids so each masks only its own renderers.
/// </summary>
public class FCSymbolMask : MonoBehaviour
{
	const string STENCIL_PROPERTY = "_Stencil";

	public int _uniqueId;

	void Awake()
	{
		SetUniqueId(_uniqueId);
	}

	/// <summary>
	/// Gives the mask, and every renderer under it, the stencil id.
	/// </summary>
	public void SetUniqueId(int id)
	{
		_uniqueId = id;
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
		{
			if (r.sharedMaterial != null)
			{
				r.material.SetFloat(STENCIL_PROPERTY, id);
			}
		}
	}
}
