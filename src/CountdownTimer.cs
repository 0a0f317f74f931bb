using UnityEngine;

/// <summary>
/// The countdown label of a waiting screen (the age gate's retry timer). The screen drives what it
/// shows; the component only marks it.
/// </summary>
public class CountdownTimer : MonoBehaviour
{
}
