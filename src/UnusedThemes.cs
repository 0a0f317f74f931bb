/*
 * A component whose only content is an inspector-assigned array of lobby theme configurations.
 */
using UnityEngine;

public class UnusedThemes : MonoBehaviour
{
    public SlotMachineLobbyConfig[] _themes;
}
