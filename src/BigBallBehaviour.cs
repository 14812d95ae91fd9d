/*
 * Builds a ring of copies of the graph prefab under Container on start. The count comes from
 * PrefabParameters' GenericValue, and the copies sit evenly on a circle of radius 0.4.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class BigBallBehaviour : MonoBehaviour
{
	public Transform Container;
	public GameObject graph;

	void Start()
	{
		PlaceChildren(GetComponent<PrefabParameters>().Parameters.GenericValue);
	}

	public void PlaceChildren(int _n)
	{
		// Skips the rebuild when the child count already matches.
		if(Container.childCount == _n)
			return;

		Container.Clear();
		for(int i = 0 ; i < _n ; i++)
		{
			// Angles step by 2π/_n from zero, so for _n = 4 the children sit at (0.4,0), (0,0.4),
			// (-0.4,0) and (0,-0.4).
			float angle = ((float) i / _n) * Mathf.PI * 2;
			GameObject o = GameObject.Instantiate(graph);
			o.transform.SetParent(Container);
			o.transform.Reset();
			o.transform.localPosition = new Vector3(Mathf.Cos(angle)*0.4f, Mathf.Sin(angle)*0.4f, 0);
			o.transform.localScale = new Vector3(0.4f,0.4f,1);
		}
	}
}
