using UnityEngine;

/// <summary>
/// Draws an IMGUI button labelled "1" that instantiates reelEffect at position whenever it is
/// clicked.
/// </summary>
public class EffectManager : MonoBehaviour
{
    public GameObject reelEffect;
    public Vector3 position = Vector3.zero;

    void OnGUI()
    {
        if (GUI.Button(new Rect(100, 100, 100, 50), "1"))
        {
            Instantiate(reelEffect, position, Quaternion.identity);
        }
    }
}
