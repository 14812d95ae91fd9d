/*
 * Once the first fixed update has passed, scales the EventSystem drag threshold with screen
 * height.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DragThresholdScaler : MonoBehaviour 
{
	void Start () 
	{
		StartCoroutine(IWait());
	}

	IEnumerator IWait()
	{
		// The threshold is 6 pixels per 720 rows, never below 6: height 1440 gives 12, and height
		// 480 gives 4, which is raised to 6.
		yield return new WaitForFixedUpdate();
		//make drag threshold scale with screen resolution
		GetComponent<UnityEngine.EventSystems.EventSystem>().pixelDragThreshold 
		= (Mathf.RoundToInt(Screen.height * 6f / 720f) < 6) ? 6 : Mathf.RoundToInt(Screen.height * 6f / 720f) ;
	}
}
