/*
 * Runs the game's per-frame mode machine. Each Update reads GameMode and the current touch gesture
 * to move between menus, scroll the level selection or run play, and then checks the Escape key.
 * During play it gathers objects tagged "Ball" from the level and turns touch drag deltas into
 * impulses on them. It switches slow motion through Time.timeScale and fixedDeltaTime, and
 * restarts the level on a double tap, or one second after every ball is gone, while CanRetry is
 * set. CheckLevelEnd saves progress and loads the next level once no visible exit is still open;
 * Retry, Reset and CleanAll clear the shared Balls list and the restart handle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameManager : Singleton<GameManager>
{
    /// <summary>
    /// Edit is 0, so Game is 1, MainMenu 2 and so on. CheckGameMode has per-frame handling only for
    /// Transition, Game, MainMenu, OptionMenu, StatsMenu and LevelSelection.
    /// </summary>
    public enum GameModes
    {  
        Edit=0,
        Game,
        MainMenu,
        LevelSelection,
        Transition,
        None,
        OptionMenu,
        Credits,
        Loading,
        EndGame,
        EndGameCredits,
        StatsMenu
    }
    
    /// <summary>
    /// Balls of the current level. An entry can be a destroyed object that compares equal to null
    /// while still listed, so every loop over it checks for null. OnGame and IRetrieveBalls refill
    /// it from LevelObjectsManager.GameObjectsInLevel.
    /// </summary>
    public List<GameObject> Balls;
    public List<GameObject> InactiveObjects;

    public GameModes GameMode = GameModes.MainMenu;

    public GameObject RestartButton;
    /// <summary>
    /// Gates the double-tap retry, the automatic restart and the pruning of destroyed balls in
    /// OnGame. Retry, CleanAll and a finished level set it to false, and IWaitAndRetry gives up
    /// when it becomes false.
    /// </summary>
    public bool CanRetry;
    
    /// <summary>
    /// Handle of the running IWaitAndRetry. While it is non-null OnGame starts no second countdown,
    /// and Retry stops it and sets it back to null.
    /// </summary>
    private Coroutine restart;
    private int HackingOtherPeopleWorkWillNotHelpYouInYourLife;
    private string YoullFeelSad;
    private float Forever;
    private float YouCannotHackYourWayToLife;
    private float Or;
    private float CanYou;
    
    /// <summary>
    /// Replaces whatever the inspector serialized into the public lists, so both lists start each
    /// run empty.
    /// </summary>
    private void Start()
    {

        Balls = new List<GameObject>();
        InactiveObjects = new List<GameObject>();
    }

    /// <summary>
    /// Gestures are handled before Escape, so an Escape in the same frame acts on the mode any
    /// swipe has just set.
    /// </summary>
    private void Update()
    {
        CheckGameMode();
        HandleEsc();
    }
    
#region Input
    private void CheckGameMode()
    {
        // Outside Game mode, time that is still slowed is put back to normal; inside Game,
        // CheckSlowMoTZ and OnGame decide this.
        if (GameMode != GameModes.Game && Time.timeScale != 1)
        {
            OutSlowMo();
        }

        switch (GameMode)
        {
#region Transitions
            case GameModes.Transition :
            // && binds tighter than ||, so this reads as (a touch began) or (the left mouse button
            // went down).
            if (Input.touchCount > 0 && Input.touches[0].phase == TouchPhase.Began 
                || Input.GetMouseButtonDown(0))
            {
                // A touch position wins over the mouse; the cast turns the touch's Vector2 into a
                // Vector3 with z of 0.
                Vector3 inputPos = Input.touchCount > 0
                    ? (Vector3)Input.touches[0].position
                    : Input.mousePosition;
                Singleton<MenuParts>.Instance.OnSetPos(Camera.main.ScreenToWorldPoint(inputPos), false);
            }
            break;
#endregion

#region Game
            case GameModes.Game :
                OnGame();

                break;
#endregion

#region MainMenu

            case GameModes.MainMenu:
                {

                    // A right swipe opens the level selection. A left swipe calls Options but
                    // leaves GameMode unchanged here.
                    if (Singleton<TouchManager>.Instance.CurrentGesture == TouchManager.Gestures.SwipeRight)
                    { 
                        GameMode = GameModes.LevelSelection;
                        Singleton<MainMenu>.Instance.OnLevelSelection();
                        Singleton<TouchManager>.Instance.HandleGesture();
                    }
                    else if (Singleton<TouchManager>.Instance.CurrentGesture == TouchManager.Gestures.SwipeLeft)
                    {
                        Singleton<MainMenu>.Instance.Options();
                        Singleton<TouchManager>.Instance.HandleGesture();
                    }
                }
                break;
#endregion

#region OptionMenu

            case GameModes.OptionMenu:
            {
                    // OptionMenu and StatsMenu share the same rule: a right swipe returns to the
                    // main menu and moves the camera there.
                    if (Singleton<TouchManager>.Instance.CurrentGesture == TouchManager.Gestures.SwipeRight)
                    {
                        GameMode = GameModes.MainMenu;
                        Singleton<CameraManager>.Instance.SetCameraPos(Singleton<GameParameters>.Instance.MainMenu.position);
                        Singleton<TouchManager>.Instance.HandleGesture();
                    }
                }
                break;
#endregion
                #region StatsMenu

            case GameModes.StatsMenu:
            {
                    if (Singleton<TouchManager>.Instance.CurrentGesture == TouchManager.Gestures.SwipeRight)
                    {
                        GameMode = GameModes.MainMenu;
                        Singleton<CameraManager>.Instance.SetCameraPos(Singleton<GameParameters>.Instance.MainMenu.position);
                        Singleton<TouchManager>.Instance.HandleGesture();
                    }
                }
                break;
                #endregion
#region Levels
            case GameModes.LevelSelection :
            {
                if (Singleton<TouchManager>.Instance.CurrentGesture == TouchManager.Gestures.SwipeLeft)
                {
                    // The call with true serves only as a test. The world is scrolled by the
                    // second call only when the test passes; otherwise the left swipe goes back to
                    // the main menu.
                    if (Singleton<LevelSelectionManager>.Instance.ScrollWorld(-1,true))
                    {
                        Singleton<LevelSelectionManager>.Instance.ScrollWorld(-1);
                    }
                    else
                    {
                        GameMode = GameModes.MainMenu;
                        Singleton<CameraManager>.Instance.SetCameraPos(Singleton<GameParameters>.Instance.MainMenu.position);
                        Singleton<TouchManager>.Instance.HandleGesture();
                    }
                }
                else if (Singleton<TouchManager>.Instance.CurrentGesture == TouchManager.Gestures.SwipeRight 
                    && Singleton<LevelSelectionManager>.Instance.ScrollWorld(+1,true))
                {
                    Singleton<LevelSelectionManager>.Instance.ScrollWorld(+1);
                }
            }
                break;
#endregion
        }
    }

    private void HandleEsc()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnEscButton();
        }
    }

    /// <summary>
    /// called by esc and BACK button
    /// </summary>
    public void OnEscButton()
    {
        // From Game it goes back to the level selection, stops the hint and runs CleanAll, which
        // empties Balls without destroying the ball objects. Modes such as Transition, Loading and
        // EndGame are ignored.
        if (GameMode == GameModes.MainMenu)
        {
            Application.Quit();
        }
        else if (GameMode == GameModes.LevelSelection ||
            GameMode == GameModes.OptionMenu || GameMode == GameModes.StatsMenu || GameMode == GameModes.Credits)
        {
            GameMode = GameModes.MainMenu;
            Singleton<CameraManager>.Instance.SetCameraPos(Singleton<GameParameters>.Instance.MainMenu.position);
        }
        else if (GameMode == GameModes.Game)
        {
            GameMode = GameModes.LevelSelection;
            Singleton<CameraManager>.Instance.SetCameraPos(Singleton<GameParameters>.Instance.LevelSelection.position);
            Singleton<EventManager>.Instance.OnQuitLevel();
            Singleton<HintManager>.Instance.StopHint();
            CleanAll();
        }
    }

    /// <summary>
    /// Skips null balls, balls whose GetSlowMoTZ is 0 and balls with a disabled collider. An
    /// inactive ball becomes active once the touch delta is longer than 0.5, and an active ball
    /// gets that delta as an impulse each frame. The activating frame therefore applies force at
    /// once.
    /// </summary>
    private void CheckInput()
    {

        foreach (GameObject ball in Balls)
        {
            if (ball == null)
            {
                //Ball exploded by a TZ before input was applied
                continue;
            }
            if (ball.GetComponent<BallBehaviour>().GetSlowMoTZ() == 0)
            {
                continue;
            }

            if (ball.GetComponent<Collider2D>().enabled)
            {
                if (!ball.GetComponent<BallBehaviour>().Active)
                {
                    if (Singleton<TouchManager>.Instance.GetDelta()
                            .magnitude > 0.5f
                    )
                    {
                        ball.GetComponent<BallBehaviour>()
                            .GoActive();
                    }
                }

                if (ball.GetComponent<BallBehaviour>().Active
                )
                {
                    ball.GetComponent<Rigidbody2D>()
                        .AddForce(Singleton<TouchManager>.Instance.GetDelta(),
                            ForceMode2D.Impulse);
                }

                // Caps the speed and keeps the direction: a velocity of (150, 0) becomes (120, 0).
                if (ball.GetComponent<Rigidbody2D>()
                    .velocity.magnitude > 120.0f)
                {
                    ball.GetComponent<Rigidbody2D>().velocity =
                        ball.GetComponent<Rigidbody2D>().velocity.normalized *
                        120f;
                }
            }
        }
    }

    /// <summary>
    /// |= does not short-circuit, so SlowMoActive runs on every qualifying ball even after one has
    /// returned true. Normal time comes back only when none of them returns true.
    /// </summary>
    public void CheckSlowMoTZ()
    {
        bool _b = false;
        foreach (GameObject ball in Balls)
        {
            if (ball == null)
            {
                //Ball exploded by a TZ before input was applied
                continue;
            }

            if (ball.GetComponent<BallBehaviour>().GetSlowMoTZ() == 0)
            {
                continue;
            }

            if (ball.GetComponent<Collider2D>().enabled)
            {
                _b |= ball.GetComponent<BallBehaviour>().SlowMoActive();
            }
        }

        if (!_b)
        {
            OutSlowMo();
        }
    }

    /// <summary>
    /// Sound, the slowMoV counter and the achievement check run only on the frame slow motion
    /// starts, because later calls find timeScale already at the target. With a
    /// SlowMoSpeedReduction of 4, timeScale becomes 0.25 and fixedDeltaTime 0.004. Each physics
    /// step is then 0.016 real seconds, as at normal speed.
    /// </summary>
    public void InSlowMo()
    {
        if (Time.timeScale != 1f / Singleton<GameParameters>.Instance.SlowMoSpeedReduction)
        {
            Singleton<AudioManager>.Instance.PlaySlowMo(true);
            Singleton<EventManager>.Instance.slowMoV++;
            Singleton<EventManager>.Instance.CheckSlowMoAchievements();
        }
        Time.timeScale = 1f / Singleton<GameParameters>.Instance.SlowMoSpeedReduction;
        Time.fixedDeltaTime = 0.016f / Singleton<GameParameters>.Instance.SlowMoSpeedReduction;
    }

    /// <summary>
    /// The exit sound plays only if time was actually slowed. The 0.016 step matches the one
    /// InSlowMo divides.
    /// </summary>
    public void OutSlowMo()
    {
        if (Time.timeScale != 1)
        {
            Singleton<AudioManager>.Instance.PlaySlowMo(false);
        }
        Time.timeScale = 1;
        Time.fixedDeltaTime = 0.016f;
    }
#endregion
#region Colors_Rebounds

    /// <summary>
    /// FindObjectsOfType searches the scene on every rebound. Each Switchable object flips
    /// IsSwitched and then calls SwitchCollisions, so two rebounds restore the starting state.
    /// </summary>
    public void OnRebound()
    {
        PrefabParameters[] _prefabs = FindObjectsOfType<PrefabParameters>();

        for (int i = 0; i < _prefabs.Length; ++i)
        {
            if (_prefabs[i].Parameters.CollisionType ==
                ParameterShell.TriggerTypes.Switchable)
            {
                _prefabs[i].Parameters.IsSwitched = !_prefabs[i].Parameters.IsSwitched;
                _prefabs[i].SwitchCollisions();
            }
        }
    }
#endregion

#region LevelProgress

    /// <summary>
    /// When Balls is empty it is refilled from the level objects; if there are still none, slow
    /// motion ends.
    /// </summary>
    void OnGame()
    {
        if (Balls.Count == 0 &&
            Singleton<LevelObjectsManager>.Instance.GameObjectsInLevel.Length > 0)
        {
            foreach (GameObject pref in Singleton<LevelObjectsManager>.Instance.GameObjectsInLevel)
            {
                if (pref != null && pref.tag == "Ball")
                {
                    Balls.Add(pref);
                    
                }
            }
            if (Balls.Count == 0)
            {
                OutSlowMo();
            }
        }

        CheckInput();
        if (CanRetry)
        {
            if (Singleton<TouchManager>.Instance.CurrentGesture == TouchManager.Gestures.DoubleTap)
            {
                Retry();
                Singleton<EventManager>.Instance.OnDT();
            }

            // The countdown starts only when no other is pending. Pruning runs after this check,
            // so the timer starts on the frame after the last destroyed ball is removed.
            if (Balls.Count == 0 && restart == null)
            {
                restart = StartCoroutine(IWaitAndRetry(1));
            }

            // Walks backwards so RemoveAt does not shift unvisited entries.
            for (int i = Balls.Count - 1; i >= 0; --i)
            {
                if (Balls[i] == null)
                {
                    Balls.RemoveAt(i); 
                }
            }
        }
    }

    /// <summary>
    /// Counts down in scaled time, one step per WaitForEndOfFrame, so a wait of 1 takes about 60
    /// frames at 60 fps. If CanRetry drops, the handle is cleared and no retry happens.
    /// </summary>
    IEnumerator IWaitAndRetry(float _wait)
    {
        while (_wait>0)
        {
            _wait -= Time.deltaTime;
            if (!CanRetry)
            {
                restart = null;
                yield break;
            }
            yield return new WaitForEndOfFrame();
        }
        Retry();
    }

    /// <summary>
    /// The level stays unfinished while any exit's first child has no children and IsVisible holds
    /// for that exit. With no exits at all, the level ends at once.
    /// </summary>
    public void CheckLevelEnd()
    {
        
        bool _end = true;
        GameObject[] _exits = GameObject.FindGameObjectsWithTag("Exit");

        if (_exits.Length > 0)
        {
            for (int i = 0; i < _exits.Length; i++)
            {
                if (_exits[i].transform.GetChild(0).childCount == 0
                    && _exits[i].IsVisible())
                {
                    _end = false;
                    break;
                }
            }
        }

        if (_end)
        {
            OutSlowMo();
            RemoveLastBallsAfterEnd();
            // Loading leaves CheckGameMode with no case to run, and CanRetry false makes a pending
            // IWaitAndRetry give up at its next step.
            GameMode = GameModes.Loading;
            Singleton<EventManager>.Instance.PassLevel();
            Singleton<HintManager>.Instance.StopHint();
            CanRetry = false;
            if(Singleton<LevelObjectsManager>.Instance.LevelName == "M2C4L01") 
            {
                PlayerPrefs.SetString("didSlowMo", "lel, indeed u twat");
            }

            // The next level index in the same world and mode is passed to SetWorldProgress
            // only when IsAboveProgress returns true for it.
            if (Singleton<SaveManager>.Instance.IsAboveProgress(
                    Singleton<LevelSelectionManager>.Instance.GetWorldIndex(),
                    Singleton<LevelObjectsManager>.Instance.GetLevelIndex()+1,
                    Singleton<LevelSelectionManager>.Instance.hardMode))
            {
                Singleton<SaveManager>.Instance.SetWorldProgress(
                    Singleton<LevelSelectionManager>.Instance.GetWorldIndex(),
                    Singleton<LevelObjectsManager>.Instance.GetLevelIndex()+1,
                    Singleton<LevelSelectionManager>.Instance.hardMode);
            }

            // The level just finished is marked with false in UpdateSkippedLevel, and its world
            // becomes the last world.
            Singleton<SaveManager>.Instance.UpdateSkippedLevel(false, 
                Singleton<LevelSelectionManager>.Instance.GetWorldIndex(),
                Singleton<LevelObjectsManager>.Instance.GetLevelIndex(),
                Singleton<LevelSelectionManager>.Instance.hardMode);
            Singleton<SaveManager>.Instance.SetLastWorld(
                Singleton<LevelSelectionManager>.Instance.GetWorldIndex()); 
            Singleton<LevelSelectionManager>.Instance.RegenerateOnlyAtWorld(false,0,false);
            // Time is back at scale 1 by now, so WaitForSeconds(2.5f) lasts 2.5 real seconds
            // before the level index goes up.
            StartCoroutine(IFinishLevel());
        }
    }

    IEnumerator IFinishLevel()
    {
        yield return new WaitForSeconds(2.5f);
        Singleton<LevelObjectsManager>.Instance.IncreaseLevelIndex();
        Singleton<NextLevelManager>.Instance.GoToNextLevel();
    }

#endregion

    public void Retry()
    {
        // The pending countdown stops first, so it cannot call Retry a second time.
        if (restart!=null)
        {
            StopCoroutine(restart);
        }
        restart = null;
        Singleton<TouchManager>.Instance.HandleGesture();
        OutSlowMo();
        // Destroys the balls and rebuilds the level. This calls StopAllCoroutines, which also ends
        // an IFinishLevel that is waiting.
        ReactivateObjectsAndReset();
        Singleton<EventManager>.Instance.Retries++;
        Singleton<EventManager>.Instance.retriesV++;
        Singleton<EventManager>.Instance.CheckRetriesAchievements();

        // The panel is hidden only when it shows the flavor section, not the help section.
        if (Singleton<HintManager>.Instance.panelActive
            && Singleton<HintManager>.Instance.flavor.activeSelf)
        {
            Singleton<HintManager>.Instance.DisplayPanel(false);
        }
        
        // From the tenth retry on, every retry calls ActivateHint; that returns early while a hint
        // is already active.
        if (Singleton<EventManager>.Instance.Retries >= 10)
        {
            Singleton<HintManager>.Instance.ActivateHint();
        }
        CanRetry = false;
        
    }


    public void StartInEditor()
    {
        StartCoroutine(IStartInEditor());
    }

    /// <summary>
    /// Waiting one frame lets other objects run Start first. The level is built only when LevelData
    /// has at least one object collection.
    /// </summary>
    IEnumerator IStartInEditor()
    {
        yield return null;
        if (Singleton<LevelObjectsManager>.Instance.LevelData != null && Singleton<LevelObjectsManager>.Instance.LevelData.objectCollections.Length > 0)
            Singleton<LevelObjectsManager>.Instance.CreateJSONLevel(Singleton<LevelObjectsManager>.Instance.LevelData, PrefabsCollection.Instance.listOfPrefabs);
        Singleton<TweenManager>.Instance.Init();
        StartCoroutine(IRetrieveBalls());
    }

    /// <summary>
    /// Reset runs StopAllCoroutines before IRetrieveBalls starts, so the retrieval is not stopped.
    /// ClearBalls inside Reset finds Balls already empty and does nothing.
    /// </summary>
    public void ReactivateObjectsAndReset()
    {
        ClearBalls(true, true);
        Singleton<LevelObjectsManager>.Instance.RestartLevel();
        Reset(true);
        StartCoroutine(IRetrieveBalls());
    }
    

    /// <summary>
    /// Runs at the end of the frame; by then objects passed to Destroy this frame compare equal to
    /// null and are skipped.
    /// </summary>
    IEnumerator IRetrieveBalls()
    {
        yield return new WaitForEndOfFrame();
        foreach (GameObject pref in Singleton<LevelObjectsManager>.Instance.GameObjectsInLevel)
        {
            if (pref != null && pref.tag == "Ball")
                Balls.Add(pref);
        }
    }

#region Behaviorssssss
    /// <summary>
    /// Stops every coroutine, including a pending restart or level finish, and empties the lists
    /// without destroying their objects.
    /// </summary>
    public void CleanAll()
    {
        StopAllCoroutines();
        CanRetry = false;
        InactiveObjects.Clear();
        Balls.Clear();
    }

    /// <summary>
    /// Only balls whose parent is not named "ballContainer" get the trail and 10 death particles.
    /// The balls are neither destroyed nor removed from the list.
    /// </summary>
    void RemoveLastBallsAfterEnd()
    {
        if (Balls.Count > 0)
        {
            for (int i = 0; i < Balls.Count; ++i)
            {
                if (Balls[i] != null && Balls[i].transform.parent.name != "ballContainer")
                {
                    Balls[i].GetComponent<BallBehaviour>().GetTrailOut(true);
                    Singleton<GraphicsManager>.Instance.InstanciateParticle(Balls[i].transform.position,
                        Balls[i].transform.rotation, Singleton<GraphicsManager>.Instance.DeathParticles, 10);
                }
            }
        }
    }
    /// <summary>
    /// The explosion sound plays once per call, not once per ball. An empty list gives no sound and
    /// no effects.
    /// </summary>
    public void ClearBalls(bool FX, bool SFX)
    {
        if (Balls.Count > 0)
        {
            if (SFX)
            {
                Singleton<AudioManager>.Instance.AddSFX(Singleton<AudioManager>.Instance.BallExplosion);
            }
            for (int i = 0; i < Balls.Count; ++i)
            {
                if (Balls[i] != null)
                {
                    if (FX)
                    {
                        Balls[i].GetComponent<BallBehaviour>().GetTrailOut(false);
                        Singleton<GraphicsManager>.Instance.InstanciateParticle(Balls[i].transform.position,
                            Balls[i].transform.rotation, Singleton<GraphicsManager>.Instance.DeathParticles, 10);
                    }
                    Destroy(Balls[i].gameObject);
                }
            }
            Balls.Clear();
        }
    }
    /// <summary>
    /// One flag controls both particles and sound. Any pending restart or level-finish coroutine is
    /// stopped first.
    /// </summary>
    public void Reset(bool SFX = true)
    {
        StopAllCoroutines();
        ClearBalls(SFX, SFX);
        InactiveObjects.Clear();
    }
    #endregion
}
