/*
 * Holds the ball and target prefabs that WhackAMoleGame reads from an instantiated setup.
 */
using UnityEngine;

public class WhackAMoleSetup : MonoBehaviour
{
	public GameObject _ballPrefab;
	public GameObject _targetPrefab;
}
