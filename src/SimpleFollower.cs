/*
 * Snaps this object's position onto the target every frame, after all Update calls have run.
 */
using UnityEngine;

public class SimpleFollower : MonoBehaviour
{
	public Transform target;
	
	private Transform tr;

	protected void Awake()
	{
		tr = transform;
	}

	protected void LateUpdate()
	{
		if(target != null)
			tr.position = target.position;
	}
}
