/*
 * Each frame copies the target's world position onto this object for the axes whose flag is set,
 * leaving the other axes at their current values.
 */
using UnityEngine;

public class FollowObject : MonoBehaviour
{
	[SerializeField]
	private Transform target;

	[SerializeField]
	private bool x;

	[SerializeField]
	private bool y;

	[SerializeField]
	private bool z;

	private void Update()
	{
		Vector3 zero = Vector3.zero;
		zero.x = ((!this.x) ? base.transform.position.x : this.target.position.x);
		zero.y = ((!this.y) ? base.transform.position.y : this.target.position.y);
		zero.z = ((!this.z) ? base.transform.position.z : this.target.position.z);
		base.transform.position = zero;
	}
}
