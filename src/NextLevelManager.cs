/*
 * Moves play on after a level ends. MoveToNewLevel pans the camera to the end-level position,
 * waits for it, clears tweens, game state and graphics, then returns to level selection, sends a
 * locked chapter to the ad flow, advances to the next world, or loads the next level in the same
 * world. Chapters are groups of 12 levels, and the colour index is chapter plus five times the
 * world. PlayAfterAd loads the level after a delay and hides the BlockTaps image that
 * ILaunchAutoWatch shows.
 */
using UnityEngine;
using System.Collections;

public class NextLevelManager : Singleton<NextLevelManager>
{
	public void GoToNextLevel()
	{
		StartCoroutine (MoveToNewLevel ());
	}

	public void StartEndGame()
	{
		StartCoroutine (EndGame());
	}

	IEnumerator EndGame()
	{
		// Objects, game state and graphics are cleared 1.75 s after the call; the mode becomes
		// EndGameCredits 8 s after that, 9.75 s in total.
		yield return new WaitForSeconds (1.75f); 
		Singleton<LevelObjectsManager>.Instance.ClearObjectsInScene ();
		Singleton<GameManager>.Instance.Reset (false);
		Singleton<GraphicsManager>.Instance.ClearChildren ();
		yield return new WaitForSeconds (8); 
		Singleton<GameManager>.Instance.GameMode = GameManager.GameModes.EndGameCredits;
	}

	IEnumerator MoveToNewLevel()
	{
		Singleton<CameraManager>.Instance.SetCameraPos (Singleton<GameParameters>.Instance.EndLevel.position);
		// Polls once per frame until the camera's x, rounded up, equals the end-level x, so the
		// teardown below waits for the pan to finish.
		while(Mathf.Ceil(Camera.main.transform.position.x) != Singleton<GameParameters>.Instance.EndLevel.position.x)
		{
			yield return new WaitForEndOfFrame();
		} 
		Singleton<TweenManager>.Instance.Clear ();

		Singleton<GameManager>.Instance.Reset (false);
		Singleton<GraphicsManager>.Instance.ClearChildren ();
		// In hard mode without isPremium, play returns to level selection without advancing.
		if (Singleton<LevelSelectionManager>.Instance.hardMode && !Singleton<SaveManager>.Instance.isPremium)
		{
			// This return skips every unlock check and level load below.
			ReturnToMenu ();
			Debug.Log ("sale pirate");
			yield break;
		}
		// When the level index equals the world length, length - 1 is used so the chapter stays
		// inside the world; dividing by 12 and flooring gives the chapter: index 25 gives 2, and
		// index 60 in a 60-level world uses 59, giving 4.
		int chaptIndex = Mathf.FloorToInt ((Singleton<LevelObjectsManager>.Instance.GetLevelIndex () == Singleton<LevelSelectionManager>.Instance.GetLentghOfCurrentWorld () ? Singleton<LevelSelectionManager>.Instance.GetLentghOfCurrentWorld () - 1
		                                    : Singleton<LevelObjectsManager>.Instance.GetLevelIndex ()) / 12);
		// A non-premium player without the ad unlock for this world and chapter is placed at the
		// selection screen and sent to the ad flow instead of the next level.
		if(!Singleton<SaveManager>.Instance.isPremium && !Singleton<SaveManager>.Instance.IsAdUnlocked(Singleton<LevelSelectionManager>.Instance.GetWorldIndex(), chaptIndex))
		{
			Singleton<LevelSelectionManager>.Instance.SetWorldAndChapterAtPos (false);
			StartCoroutine(ILaunchAutoWatch(chaptIndex));
			Debug.Log ("break ici");
			yield break;
		}
		
		// An index at or past the world length means the current world is finished.
		if (Singleton<LevelObjectsManager>.Instance.GetLevelIndex () >= Singleton<LevelSelectionManager>.Instance.GetLentghOfCurrentWorld ())
		{
			// On the last world, where the index is the number of worlds minus one or more, play
			// returns to level selection.
			if (Singleton<LevelSelectionManager>.Instance.GetWorldIndex () >= Singleton<LevelSelectionManager>.Instance.GetNumberOfWorlds () - 1)
			{
				ReturnToMenu ();

				Debug.Log ("fin dernier monde");
			}
			else
			{
				Debug.Log ("fin monde normal");
				Singleton<LevelSelectionManager>.Instance.SetWorldIndex (Singleton<LevelSelectionManager>.Instance.GetWorldIndex () + 1);
				// The new world resumes at the saved progress for the active difficulty, read with
				// the already incremented world index.
				Singleton<LevelObjectsManager>.Instance.SetLevelIndex (Singleton<LevelSelectionManager>.Instance.hardMode ? Singleton<SaveManager>.Instance.hardProgress [Singleton<LevelSelectionManager>.Instance.GetWorldIndex ()] 
				                                                                   : Singleton<SaveManager>.Instance.normalProgress [Singleton<LevelSelectionManager>.Instance.GetWorldIndex ()]);
				// If that saved progress already reaches the world length, the new world is
				// complete, so play returns to selection with that world's music loaded and no
				// level is started.
				if (Singleton<LevelObjectsManager>.Instance.GetLevelIndex () >= Singleton<LevelSelectionManager>.Instance.GetLentghOfCurrentWorld ())
				{
					Singleton<LevelSelectionManager>.Instance.SetWorldAndChapterAtPos (false);
					ReturnToMenu ();
					Singleton<AudioManager>.Instance.LoadMusic (false, Singleton<LevelSelectionManager>.Instance.GetWorldIndex (), 0);
					Debug.Log ("break ici");
					yield break;
				}
				// The chapter is recomputed from the new world's starting level, and the ad check
				// below repeats the one above for it.
				chaptIndex = Mathf.FloorToInt (Singleton<LevelObjectsManager>.Instance.GetLevelIndex() / 12);

				
				if (!Singleton<SaveManager>.Instance.isPremium && !Singleton<SaveManager>.Instance.IsAdUnlocked (Singleton<LevelSelectionManager>.Instance.GetWorldIndex (), chaptIndex))
				{
					Singleton<LevelSelectionManager>.Instance.SetWorldAndChapterAtPos (false);
					Singleton<AudioManager>.Instance.LoadMusic (false, Singleton<LevelSelectionManager>.Instance.GetWorldIndex (), 0);
					StartCoroutine (ILaunchAutoWatch (chaptIndex));
					Debug.Log ("break ici, next world locked with ads");
					yield break;
				}

				// The colour index is chapter plus five per world: level 30 in world 1 gives 2 + 5
				// = 7.
				Singleton<ColorManager>.Instance.SetColorIndex (Mathf.FloorToInt (Singleton<LevelObjectsManager>.Instance.GetLevelIndex () / 12) + 5 * Singleton<LevelSelectionManager>.Instance.GetWorldIndex ());
				Singleton<ColorManager>.Instance.ChangeColors ();
				// The camera jumps to the converted midpoint between the level-selection and
				// transition positions, then is sent to this object's own position.
				Camera.main.transform.position = Singleton<CameraManager>.Instance.ConvertVectorToCameraPos (Vector3.Lerp (Singleton<GameParameters>.Instance.LevelSelection.position, Singleton<GameParameters>.Instance.Transition.position, 0.5f));
				Singleton<CameraManager>.Instance.SetCameraPos (transform.position);

				// When EventManager.WanaRate is true, rated is reset and the button shown;
				// otherwise the button is hidden.
				if (Singleton<EventManager>.Instance.WanaRate) {
					Singleton<EventManager>.Instance.rated = false;
					Singleton<EventManager>.Instance.btn.SetActive (true);}
				else {
					Singleton<EventManager>.Instance.btn.SetActive (false);
				}
				Singleton<AudioManager>.Instance.LoadMusic (false, Singleton<LevelSelectionManager>.Instance.GetWorldIndex (), 0);

				Singleton<LevelSelectionManager>.Instance.LoadLevel ();
				Debug.Log ("victoire, on change de monde");
			}
		}
		else
		{
			
			Singleton<ColorManager>.Instance.SetColorIndex (Mathf.FloorToInt (Singleton<LevelObjectsManager>.Instance.GetLevelIndex () / 12) + 5 * Singleton<LevelSelectionManager>.Instance.GetWorldIndex ());
			Singleton<ColorManager>.Instance.ChangeColors ();
			Camera.main.transform.position = Singleton<CameraManager>.Instance.ConvertVectorToCameraPos (Vector3.Lerp (Singleton<GameParameters>.Instance.LevelSelection.position, Singleton<GameParameters>.Instance.Transition.position, 0.5f));
			Singleton<CameraManager>.Instance.SetCameraPos (transform.position);
			// Within the same world the music goes through ChangeMusic instead of being reloaded
			// for the world as above.
			Singleton<AudioManager>.Instance.ChangeMusic ();
			Singleton<LevelSelectionManager>.Instance.LoadLevel ();
			Debug.Log("au suivant");
		}

	}

	void ReturnToMenu()
	{
		// The camera is placed at the midpoint between the main menu and level selection, then
		// sent on to level selection with the mode set to LevelSelection.
		Camera.main.transform.position = Singleton<CameraManager>.Instance.ConvertVectorToCameraPos (Vector3.Lerp (Singleton<GameParameters>.Instance.MainMenu.position, Singleton<GameParameters>.Instance.LevelSelection.position, 0.5f));
		Singleton<GameManager>.Instance.GameMode = GameManager.GameModes.LevelSelection;
		Singleton<CameraManager>.Instance.SetCameraPos(Singleton<GameParameters>.Instance.LevelSelection.position);
		Singleton<GameManager>.Instance.CleanAll();
		Singleton<EventManager>.Instance.CheckLvlAchievements();
	}

	IEnumerator ILaunchAutoWatch(int _chapt)
	{
		Singleton<EventManager>.Instance.CheckLvlAchievements();
		Camera.main.transform.position = Singleton<CameraManager>.Instance.ConvertVectorToCameraPos (Vector3.Lerp (Singleton<GameParameters>.Instance.MainMenu.position, Singleton<GameParameters>.Instance.LevelSelection.position, 0.5f));
		// Unlike ReturnToMenu, the mode becomes Loading and the BlockTaps image is enabled; IPlay
		// disables it again.
		Singleton<GameManager>.Instance.GameMode = GameManager.GameModes.Loading;
		Singleton<CameraManager>.Instance.SetCameraPos (Singleton<GameParameters>.Instance.LevelSelection.position);
		GameObject.Find ("BlockTaps").GetComponent<UnityEngine.UI.Image> ().enabled = true;
		Singleton<GameManager>.Instance.CleanAll();

		// Colours use the same chapter-plus-five-per-world index, from the current level and
		// world.
		Singleton<ColorManager>.Instance.SetColorIndex (Mathf.FloorToInt (Singleton<LevelObjectsManager>.Instance.GetLevelIndex () / 12) + 5 * Singleton<LevelSelectionManager>.Instance.GetWorldIndex ());
		Singleton<ColorManager>.Instance.ChangeColors ();
		yield return new WaitForSeconds(1);

		// After 1 s, the chapter is passed to ShowAd.
		Singleton<SaveManager>.Instance.ShowAd (_chapt, true);
	}

	public void PlayAfterAd()
	{
		StartCoroutine (IPlay ());
	}

	IEnumerator IPlay()
	{
		// The level loads 1.75 s after PlayAfterAd is called, and BlockTaps is hidden only after
		// LoadLevel returns.
		yield return new WaitForSeconds(1.75f);
		Singleton<AudioManager>.Instance.ChangeMusic ();
		Singleton<LevelSelectionManager>.Instance.LoadLevel ();
		GameObject.Find ("BlockTaps").GetComponent<UnityEngine.UI.Image> ().enabled = false;
	}
}
