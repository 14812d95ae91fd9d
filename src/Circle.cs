/*
 * Every frame, in the editor too, fills this object's LineRenderer with an ellipse of the given
 * radii in local space at z = 2.
 */
using UnityEngine;



[ExecuteInEditMode]
public class Circle : MonoBehaviour
{	
	public int segments; 
	public float xradius; 
	public float yradius; 
	private LineRenderer line; 

	void Update() 
	{ 
		line = gameObject.GetComponent<LineRenderer>(); 
		line.SetVertexCount (segments + 1); 
		line.useWorldSpace = false; 
		CreatePoints (); 
	} 
	void CreatePoints () { 
		float x; 
		float y; 
		float z = 2f; 
		// Points start at 20° and step 360/segments. The extra point repeats the first and closes
		// the loop, so for 4 segments the angles are 20, 110, 200, 290 and 380.
		float angle = 20f; 
		for (int i = 0; i < (segments + 1); i++) 
		{ 
			x = Mathf.Sin (Mathf.Deg2Rad * angle) * xradius; 
			y = Mathf.Cos (Mathf.Deg2Rad * angle) * yradius; 
			line.SetPosition (i, new Vector3(x,y,z) ); 
			angle += (360f / segments); 
		} 
	} 
}
