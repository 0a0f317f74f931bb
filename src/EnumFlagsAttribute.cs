using UnityEngine;

/// <summary>
/// Marks an enum field whose value is a set of flags, so the inspector lets several be picked at
/// once.
/// </summary>
public class EnumFlagsAttribute : PropertyAttribute
{
}
