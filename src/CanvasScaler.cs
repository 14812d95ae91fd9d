/*
 * Gives the canvas RectTransform a fixed height of 770.25 and a width that follows the camera
 * aspect. Its GraphicRaycaster is enabled only while the main camera is within 10 units.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CanvasScaler : MonoBehaviour {

	GraphicRaycaster raycaster;
	[SerializeField]private float W;
	private float defaultW = 433.5f;
	private float defaultH = 770.25f;

	void Start () 
	{
		InitCanvas();
	}

	public void InitCanvas()
	{
		// For a 9:16 camera, aspect 0.5625 gives W ≈ 433.3.
		W = defaultH * Camera.main.aspect;
		GetComponent<RectTransform>().sizeDelta = new Vector2(W,defaultH);
	
		if(GetComponent<GraphicRaycaster>() != null)
		{
			raycaster = GetComponent<GraphicRaycaster>();
		}
	}

	void Update () 
	{
		if(raycaster != null)
		{
			if(Vector3.Distance(transform.position, Camera.main.transform.position) < 10.0f)
			{
				//if in game
				raycaster.enabled = true;
			}
			else 
			{
				//if not
				raycaster.enabled = false;
			}
		}
	}
}
