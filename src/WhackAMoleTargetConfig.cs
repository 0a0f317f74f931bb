/*
 * Marks a target's resting pose with its own transform and its raised pose with _endTransform;
 * editor gizmos draw both as spheres, with radius 100 times the x scale, joined by a line.
 */
using UnityEngine;

public class WhackAMoleTargetConfig : MonoBehaviour
{
	const float gizmoSize = 100;
	public Transform _endTransform;



	void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireSphere(transform.position, transform.localScale.x * gizmoSize);

		Gizmos.color = Color.red;
		if(_endTransform != null) {
			Gizmos.DrawWireSphere(_endTransform.position, transform.localScale.x * gizmoSize);
			Gizmos.DrawLine(_endTransform.position, transform.position);
		}
	}
}
