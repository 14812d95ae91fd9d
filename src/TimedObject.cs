/*
 * Counts Duration down by frame time and destroys its GameObject once it reaches zero or less.
 */
using UnityEngine;

public class TimedObject : MonoBehaviour {
	public float Duration = 5;

	void Update () {
		if (Duration > 0) {
			Duration -= Time.deltaTime;
		} else {
			Destroy (gameObject);
		}
	}
}
