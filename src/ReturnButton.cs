/*
 * Fades and enables an escape button according to the GameManager mode, and forwards clicks to
 * GameManager.OnEscButton. Each frame Update picks a target opacity and toggles the Collider2D so
 * the hidden button cannot be hit. It then calls SetMat, which eases one value toward that target
 * in two MaterialPropertyBlocks. The first child turns to 180° about z in the option, credits and
 * stats menus, and back to 0° elsewhere.
 */
using UnityEngine;
using DG.Tweening;

public class ReturnButton : MonoBehaviour {
	[SerializeField] private Renderer main;
	[SerializeField] private Renderer outline;
	private MaterialPropertyBlock mainB;
	private MaterialPropertyBlock outlineB;
	private float value;
	private float endValue;
	private Transform child;
	private bool zEuler;

	void Start () {
		mainB = new MaterialPropertyBlock();
		main.GetPropertyBlock(mainB);
		mainB.Clear();
		child = transform.GetChild(0);

		outlineB = new MaterialPropertyBlock();
		outline.GetPropertyBlock(outlineB);
		outlineB.Clear();
		// Starting a hair above endValue makes SetMat see a difference and write both blocks on
		// the first call.
		value = 0.001f;
		endValue = 0;
		SetMat(false);
		zEuler = false;
	}

	private void SetMat(bool mainOnly){
		if(value != endValue){
			// This is exponential easing. With deltaTime 0.02 the step factor is 0.2, so going
			// from 0 toward 0.75 gives 0.15 on the first frame and 0.27 on the next.
			value = Mathf.Lerp(value,endValue,10*Time.deltaTime);
			mainB.SetFloat("_Opacity", value);
			// In Game mode the outline stays fully opaque while only the main part fades.
			outlineB.SetFloat("_Opacity", mainOnly ? 1 : value);
			main.GetComponent<Renderer>().SetPropertyBlock(mainB);
			outline.GetComponent<Renderer>().SetPropertyBlock(outlineB);
		}
	}

	// Update is called once per frame
	void Update () {
		switch(Singleton<GameManager>.Instance.GameMode){
		case GameManager.GameModes.Game:
			endValue = 0.75f;
			if(!GetComponent<Collider2D>().enabled){
				GetComponent<Collider2D>().enabled = true;
			}
			SetMat(true);
			zEuler = false;
			break;
		case GameManager.GameModes.MainMenu:
			endValue = 0;
			if(GetComponent<Collider2D>().enabled){
				GetComponent<Collider2D>().enabled = false;
			}
			SetMat(false);
			zEuler = false;
			break;
		case GameManager.GameModes.Transition:
			endValue = 0;
			if(GetComponent<Collider2D>().enabled){
				GetComponent<Collider2D>().enabled = false;
			}
			SetMat(false);
			zEuler = false;
			break;
		case GameManager.GameModes.LevelSelection:
			endValue = 1;
			if(!GetComponent<Collider2D>().enabled){
				GetComponent<Collider2D>().enabled = true;
			}
			SetMat(false);
			zEuler = false;
			break;
		case GameManager.GameModes.OptionMenu:
			endValue = 1;
			if(!GetComponent<Collider2D>().enabled){
				GetComponent<Collider2D>().enabled = true;
			}
			SetMat(false);
			zEuler = true;
			break;
		case GameManager.GameModes.Credits:
			endValue = 1;
			if(!GetComponent<Collider2D>().enabled){
				GetComponent<Collider2D>().enabled = true;
			}
			SetMat(false);
			zEuler = true;
			break;
		case GameManager.GameModes.StatsMenu:
			endValue = 1;
			if(!GetComponent<Collider2D>().enabled){
				GetComponent<Collider2D>().enabled = true;
			}
			SetMat(false);
			zEuler = true;
			break;
		}

		// Uses unscaled time so the turn continues when the time scale is changed.
		child.localEulerAngles = Vector3.Lerp(child.localEulerAngles,zEuler ? Vector3.forward*180 : Vector3.zero,10*Time.unscaledDeltaTime);
	}

	public void OnEsc(){
		Singleton<GameManager>.Instance.OnEscButton();
	}
}
