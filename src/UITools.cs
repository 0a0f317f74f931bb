using UnityEngine;

/// <summary>
/// UI helpers.
/// </summary>
public static class UITools
{
	/// <summary>Puts the object and all its children on the layer.</summary>
	public static void SetLayer(GameObject go, int layer)
	{
		HelperMethods.ChangeLayer(go, layer, true);
	}
}
