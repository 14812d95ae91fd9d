/*
 * Runs the level loading transition. StarLoading fills the level and chapter labels, sets
 * Transition mode and starts LoadJSONLevel. That coroutine sets the hint, frees memory, builds the
 * level from its JSON data and waits for the rating flag. It then places the camera, rebuilds
 * tweens and finally sets Game mode. CheckHintText picks the hint from the tap flag, the world and
 * hard mode.
 */
using UnityEngine;
using System.Collections;


using System;

public class TransitionManager : Singleton<TransitionManager> 
	{
	public TextMesh LevelText;
	public TextMesh ChapterText;
	public Transform ToGo;
	public TextMesh Hint;
	public TextMesh HC;
	internal TextAsset Text;
	/// <summary>
	/// Once true, the retry hint is no longer shown.
	/// </summary>
	public bool TapsDone = false;
	
	

	public void CheckHintText()
	{
		Hint.text = string.Empty;
		
		if(!TapsDone)
		{
		Hint.text = "TAP TWICE TO RETRY";
		}
	// Checked after the tap hint, so in the Newtonian world outside hard mode this text replaces
	// it.
	if(LevelSelectionManager.Instance.GetWorldIndex()==(int)LevelSelectionManager.Worlds._Newtonian && !LevelSelectionManager.Instance.hardMode)
		{
		Hint.text = "LAUNCH AGAIN WHILE\nIN SLOW MO";
		}

		// The HC label is visible exactly when hard mode is on.
		HC.gameObject.SetActive(LevelSelectionManager.Instance.hardMode);
	}

	

	IEnumerator LoadJSONLevel()
	{
		CheckHintText();	
		yield return new WaitForSeconds(0.5f);			
		// Frees unused assets and forces a garbage collection before the new level is built.
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		EventManager.Instance.CheckLvlAchievements();
		
		
		// Without level data the coroutine stops here: the label shows NO DATA and the game mode
		// stays Transition.
		if(LevelObjectsManager.Instance.LevelData == null)
		{
			Debug.LogError("No Level Selected");
			LevelText.text = "NO DATA";
			yield break;
		}
		
		LevelObjectsManager.Instance.CreateJSONLevel(LevelObjectsManager.Instance.LevelData, PrefabsCollection.Instance.listOfPrefabs);
		// Balls stay active while the level settles and are switched off again near the end.
		LevelObjectsManager.Instance.ActivateBalls(true);
		
		
		// Polls once per frame until the rated flag is set; if it never is, loading goes no
		// further.
		while(!EventManager.Instance.rated)
		{
			yield return new WaitForEndOfFrame();
		}
		LevelSelectionManager.Instance.SetWorldAndChapterAtPos (false);

		

		yield return new WaitForSeconds(0.5f);
		GameManager.Instance.GameMode = GameManager.GameModes.Loading;
		
		CameraManager.Instance.SetCameraPos((Vector2)ToGo.position);
		EventManager.Instance.OnStartLevel();
		
		TweenManager.Instance.Init();
		GraphicsManager.Instance.ClearChildren();
		yield return null;
		
		
		yield return new WaitForSeconds(0.2f);
		
		
		LevelObjectsManager.Instance.ActivateBalls(false);
		yield return new WaitForSeconds(0.01f);
		// Game mode is set last, about 1.2 s of waits after StarLoading plus the frames spent on
		// the rating wait.
		GameManager.Instance.GameMode = GameManager.GameModes.Game;

		

		

	}

	public void StarLoading()
	{
		GameManager.Instance.GameMode = GameManager.GameModes.Transition;
		
		// Indices are zero-based, so level index 0 shows as 1 and world index 2 as CHAPTER 3.
		LevelText.text = (LevelObjectsManager.Instance.GetLevelIndex () + 1).ToString ();
		ChapterText.text = "CHAPTER " + (LevelSelectionManager.Instance.GetWorldIndex () + 1).ToString ();
		StartCoroutine(LoadJSONLevel());
	}
}
