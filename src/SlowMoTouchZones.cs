/*
 * Sets the child circle collider radius to 1 plus SizeAdded over its world x scale: 0.25 at scale
 * 2 gives 1.125.
 */
using UnityEngine;
using DG.Tweening;

[ExecuteInEditMode]
public class SlowMoTouchZones : MonoBehaviour {
	public Transform SlowMoCollider;
	public float SizeAdded = 0.25f;

	void Start () {
		CheckSize ();
	}

	void CheckSize ()
	{
		SlowMoCollider.GetComponent<CircleCollider2D> ().radius = 1 / SlowMoCollider.lossyScale.x * SizeAdded+1;
	}
}
