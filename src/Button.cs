/*
 * Turns a 2D collider into a tap button. A press that starts on this object's collider and is
 * released on it calls the named method on _object after 0.2 seconds. Update polls the first touch
 * or the left mouse button every frame.
 */
using UnityEngine;
using System.Collections;

public class Button : MonoBehaviour {

	public MonoBehaviour 	_object;
	public string 			Callback;
	public bool 			pressed;
	private Vector3 		IniPos;

	void Start()
	{
		IniPos = transform.localScale;
	}

	void Update () {
		CheckButton();
	}

	IEnumerator Go()
	{
		yield return new WaitForSeconds(0.2f);
		// Invoke looks the method up by name on _object, and nothing runs if Callback is empty or
		// _object is missing.
		if(Callback != string.Empty && _object != null)
			_object.Invoke(Callback, 0.0f);
	}

	void CheckButton()
	{
		if ((Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began) || Input.GetMouseButtonDown (0)) 
		{
			Vector3 fingerPos;
			if(Input.touchCount > 0)	
				fingerPos = Input.touches[0].position;
			else 
				fingerPos = Input.mousePosition;

			Ray ray = Camera.main.ScreenPointToRay(fingerPos);
			// A zero-direction raycast from the ray origin only tests which 2D collider lies under
			// the pointer.
			RaycastHit2D hit = Physics2D.Raycast(ray.origin, Vector2.zero, 2.0f);
			if (hit && hit.collider != null)
			{
			 	if(hit.collider == GetComponent<Collider2D>())
			 	{
			 		pressed = true;
			 	}
			}
		}
		else if((Input.touchCount > 0 && (Input.touches[0].phase == TouchPhase.Ended || Input.touches[0].phase == TouchPhase.Canceled))
				 || Input.GetMouseButtonUp(0))
		{
			Vector3 fingerPos;
			if(Input.touchCount > 0)	
				fingerPos = Input.touches[0].position;
			else 
				fingerPos = Input.mousePosition;

			Ray ray = Camera.main.ScreenPointToRay(fingerPos);
			RaycastHit2D hit = Physics2D.Raycast(ray.origin, Vector2.zero, 2.0f);
			if (hit && hit.collider != null)
			{
				if(hit.collider == GetComponent<Collider2D>())
				{
					if(pressed){StartCoroutine(Go());}
				}
			}
			// Any release clears pressed, so a press that ends elsewhere cannot fire on a later
			// release.
			pressed = false;
		}
	}
}
