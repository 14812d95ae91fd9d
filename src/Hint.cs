/*
 * Draws a guide line from the ball to where a ray cast toward this object would stop it. Start
 * hides the line, waits one fixed update, finds the object tagged Ball and lays the line out once.
 * ActivateLine later fades it in over half a second.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;

[ExecuteInEditMode]
public class Hint : MonoBehaviour 
{

	[SerializeField]private float dist;
	[SerializeField]private LineRenderer line;

	private Vector3 direction;

	private Transform ballPos;

	internal float distance;

	[SerializeField]private LayerMask layer;

	private bool inEditor;

	// Use this for initialization
	void Start ()
	{
		if(!inEditor)
		{
			StartCoroutine(WaitAndStart());
		}
		
	}

	IEnumerator WaitAndStart()
	{
		line.GetComponent<Renderer>().material.SetFloat("_Opacity", 0);
		
		yield return new WaitForFixedUpdate();
		
		if(ballPos == null 
			&& GameObject.FindGameObjectsWithTag("Ball").Length > 0)
		{
			ballPos = GameObject.FindGameObjectWithTag("Ball").transform;
		}
		
		if(ballPos != null)
		{
			DoLine(ballPos.position);
		}
	}


	private void DoLine(Vector3 _pos)
	{
		// The ray runs from the ball through this object's position, so the hint points from the
		// ball toward it.
		direction = (transform.position - _pos).normalized;
		line.SetPosition(0, _pos + Vector3.forward * 0.2f);
		line.SetVertexCount(2);
		RaycastHit2D hit = Physics2D.Raycast(_pos, direction, dist, layer);
		// With no hit, only the first point moves and distance keeps its earlier value.
		if(hit.collider != null)
		{
			// The end point is pulled back from the hit along the surface normal by the ball's
			// half-width, marking where the ball's center would rest on contact.
			Vector3 posBall = hit.point + hit.normal * ballPos.GetComponent<Renderer>().bounds.extents.x;
			line.SetPosition(1, posBall + Vector3.forward * 0.2f);
			
			Debug.DrawLine(_pos, posBall, Color.red);
			distance = (posBall - _pos).magnitude;
			Debug.DrawRay(posBall, hit.normal * 2, Color.yellow);
			if(inEditor)
			{
				line.SetVertexCount(3);
				// In the editor a third point follows the reflected direction for the ray length
				// left after the hit.
				line.SetPosition(2, (Vector3) hit.point + Vector3.Reflect(direction, hit.normal) * (dist - hit.distance) + Vector3.forward * 0.2f);
			}
		}
		GetComponent<MaterialUpdate>().SetMat();
	}

	public void ActivateLine()
	{
		line.GetComponent<Renderer>().material.DOFloat(1, "_Opacity", 0.5f);
	}
}
