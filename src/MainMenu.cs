/*
 * Drives the main menu. The screen-changing buttons (options, play, level selection, credits,
 * stats) play the button sound and wait two fixed-update steps in a coroutine before switching
 * screen; most of them set GameManager's mode and move the camera to a position held in
 * GameParameters, while Play hands off to LevelSelectionManager.Continue. StartIntro hides the
 * title, buttons and panel and launches the intro ball a second later, and AppearTitle fades them
 * back in and sets the mode to MainMenu. The achievement handlers connect to the game service
 * through callbacks that unsubscribe themselves, then run every EventManager achievement check
 * once connected.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using DG.Tweening;
using CodeStage.AntiCheat.ObscuredTypes;

public class MainMenu : Singleton<MainMenu> {

	[SerializeField]
	GameObject exit;

	[SerializeField]
	IntroBall ball;

	[SerializeField]
	GameObject title;

	[SerializeField]
	GameObject buttons;

	[SerializeField]
	GameObject panel;

	/// <summary>
	/// Cleared by the first OnLevelSelection call, so the saved last world is applied to level
	/// selection only once.
	/// </summary>
	internal bool firstTime = true;

	/// <summary>
	/// Collected once in Start, including inactive children, and reused by every Fade call.
	/// </summary>
	Renderer[] rends;

	void Start ()
	{
		// Credits takes the old Stats position and Stats then takes the Options position; swapping
		// these two lines would copy the Options position into both.
		Singleton<GameParameters>.Instance.Credits.position = Singleton<GameParameters>.Instance.Stats.position;
		Singleton<GameParameters>.Instance.Stats.position = Singleton<GameParameters>.Instance.Options.position;
		// The true argument includes inactive children, so renderers hidden at startup are still
		// reached by Fade later.
		rends = GetComponentsInChildren<Renderer>(true);
	}
	public void HandleMenuActivation()
	{
		// Only these three modes change anything; in any other mode both canvases keep their
		// state. Each canvas is the Canvas on the first child of its transform.
		if(Singleton<GameManager>.Instance.GameMode == GameManager.GameModes.OptionMenu)
		{
			Singleton<GameParameters>.Instance.Stats.GetChild (0).GetComponent<Canvas> ().enabled = false;
			Singleton<GameParameters>.Instance.Options.GetChild (0).GetComponent<Canvas> ().enabled = true;
		}
		else if(Singleton<GameManager>.Instance.GameMode == GameManager.GameModes.StatsMenu)
		{
			Singleton<GameParameters>.Instance.Stats.GetChild (0).GetComponent<Canvas> ().enabled = true;
			Singleton<GameParameters>.Instance.Options.GetChild (0).GetComponent<Canvas> ().enabled = false;
		}
		else if(Singleton<GameManager>.Instance.GameMode == GameManager.GameModes.Credits)
		{
			// Credits enables the Options canvas and hides Stats, the same as OptionMenu.
			Singleton<GameParameters>.Instance.Stats.GetChild (0).GetComponent<Canvas> ().enabled = false;
			Singleton<GameParameters>.Instance.Options.GetChild (0).GetComponent<Canvas> ().enabled = true;
		}
	}

	public void OnOptions()
	{
		Singleton<AudioManager>.Instance.AddSFX (Singleton<AudioManager>.Instance.Button);
		// The sound is queued at once; the screen change happens later in IWaitAndLaunchOptions.
		StartCoroutine (IWaitAndLaunchOptions());
	}

	public void Options()
	{
		// The mode is set first because HandleMenuActivation reads it to choose the canvas.
		Singleton<GameManager>.Instance.GameMode = GameManager.GameModes.OptionMenu;
		HandleMenuActivation();
		Singleton<CameraManager>.Instance.SetCameraPos(Singleton<GameParameters>.Instance.Options.position);
	}

	IEnumerator IWaitAndLaunchOptions()
	{
		// Two WaitForFixedUpdate yields put the screen change after two fixed-update steps; Play,
		// LevelSelection, Credits and Stats use the same wait.
		yield return new WaitForFixedUpdate ();
		yield return new WaitForFixedUpdate ();
		Options ();
	}

	public void Play()
	{
		Singleton<AudioManager>.Instance.AddSFX (Singleton<AudioManager>.Instance.Button);
		StartCoroutine (IWaitAndLaunchPlay());
	}
	void OnPlay()
	{
		// lastWorld is treated as one higher than the world index, with 0 falling back to world 0:
		// lastWorld 3 continues index 2.
		if(Singleton<SaveManager>.Instance.lastWorld != 0)
		{
			Singleton<LevelSelectionManager>.Instance.Continue(Singleton<SaveManager>.Instance.lastWorld -1);
		}
		else
			Singleton<LevelSelectionManager>.Instance.Continue(0);
	}

	IEnumerator IWaitAndLaunchPlay()
	{
		yield return new WaitForFixedUpdate ();
		yield return new WaitForFixedUpdate ();
		OnPlay ();
	}

	public void LevelSelection()
	{
		Singleton<AudioManager>.Instance.AddSFX (Singleton<AudioManager>.Instance.Button);
		StartCoroutine (IWaitAndLaunchLevelSelection());
	}

	public void OnLevelSelection()
	{
		// The saved world is applied only on the first visit; later visits keep whatever world
		// index the selection screen already holds.
		if(firstTime)
		{
			if(Singleton<SaveManager>.Instance.lastWorld != 0)
			{
				Singleton<LevelSelectionManager>.Instance.SetWorldIndex(Singleton<SaveManager>.Instance.lastWorld -1);
			}
			firstTime = false;
		}
		// Music is loaded for the world index read after the possible SetWorldIndex above.
		Singleton<AudioManager>.Instance.LoadMusic(true, Singleton<LevelSelectionManager>.Instance.GetWorldIndex());
		Singleton<GameManager>.Instance.GameMode = GameManager.GameModes.LevelSelection;
		Singleton<CameraManager>.Instance.SetCameraPos(Singleton<GameParameters>.Instance.LevelSelection.position);
	}

	IEnumerator IWaitAndLaunchLevelSelection()
	{
		yield return new WaitForFixedUpdate ();
		yield return new WaitForFixedUpdate ();
		OnLevelSelection ();
	}

	public void OpenLink(string l)
	{
		Singleton<AudioManager>.Instance.AddSFX (Singleton<AudioManager>.Instance.Button);
		// The string is passed to Application.OpenURL exactly as given.
		Application.OpenURL(l);
	}

	public void SendMail()
	{
		// Opens a mail draft whose subject and body are URI-escaped; the body ends with the text
		// returned by SaveManager.GetInfos.
		Application.OpenURL ("mailto:contact@support.example?subject=" + System.Uri.EscapeDataString("Issue on ULTRAFLOW 2")
			+ "&body=" + System.Uri.EscapeDataString("<please describe how the issue appeared, or just say hello! >\n\n" 
			+Singleton<SaveManager>.Instance.GetInfos()));
	}

	public void OnCredits()
	{
		Singleton<AudioManager>.Instance.AddSFX (Singleton<AudioManager>.Instance.Button);
		StartCoroutine (IWaitAndLaunchCredits());
	}

	void Credits()
	{
		Singleton<GameManager>.Instance.GameMode = GameManager.GameModes.Credits;
		HandleMenuActivation();
		Singleton<CameraManager>.Instance.SetCameraPos(Singleton<GameParameters>.Instance.Credits.position);
	}

	IEnumerator IWaitAndLaunchCredits()
	{
		yield return new WaitForFixedUpdate ();
		yield return new WaitForFixedUpdate ();
		Credits ();
	}

	public void OnAchievements()
	{
		// Connect is called only when the service is not connected and not already connecting,
		// with OnPlayerConnected subscribed just before it; while a connection is under way no
		// handler is added here.
		if (SA_Singleton<UM_GameServiceManager>.Instance.ConnectionSate == UM_ConnectionState.DISCONNECTED || !SA_Singleton<UM_GameServiceManager>.Instance.IsConnected)
		{
			if(SA_Singleton<UM_GameServiceManager>.Instance.ConnectionSate != UM_ConnectionState.CONNECTING)
			{
				UM_GameServiceManager.OnPlayerConnected += OnPlayerConnected;
				SA_Singleton<UM_GameServiceManager>.Instance.Connect(); 
			}
		}
		// Checked again after the connect attempt: if already connected, achievements are checked
		// and the UI opens at once, otherwise OnPlayerConnected does this when the event fires.
		if (SA_Singleton<UM_GameServiceManager>.Instance.ConnectionSate == UM_ConnectionState.CONNECTED)
		{
			CheckAllAchivements();
			UM_GameServiceManager.Instance.ShowAchievementsUI ();
		}
	}

	void OnPlayerConnectedOnStartup()
	{
		// Unsubscribing first makes this startup handler run once per AutoConnect subscription.
		UM_GameServiceManager.OnPlayerConnected -= OnPlayerConnectedOnStartup;
			
		if (SA_Singleton<UM_GameServiceManager>.Instance.ConnectionSate == UM_ConnectionState.CONNECTED)
		{
			// Needs an object named AchivementOutline with an Image in the scene; its material is
			// swapped to the solid one once connected.
			GameObject.Find("AchivementOutline").GetComponent<Image>().material = Singleton<GameParameters>.Instance.Solid;
			StartCoroutine(ICheckAchievements());
		}
	}

	IEnumerator ICheckAchievements()
	{
		// Waits 0.5 s before asking for achievements to load, then 2 s more, and runs the checks
		// only if the service is still connected.
		yield return new WaitForSeconds(0.5f);
		SA_Singleton<GooglePlayManager>.Instance.LoadAchievements();
		yield return new WaitForSeconds(2);
		if (SA_Singleton<UM_GameServiceManager>.Instance.ConnectionSate == UM_ConnectionState.CONNECTED)
		{
			CheckAllAchivements();
		}
	}

	void OnPlayerConnected () {
		// Removing itself lets a later OnAchievements call subscribe it again without handlers
		// stacking.
		UM_GameServiceManager.OnPlayerConnected -= OnPlayerConnected;

		// A player-connected event here turns on auto-connect in the save, so AutoConnect will
		// connect on later launches.
		if(!Singleton<SaveManager>.Instance.HasAutoConnect())
		{
			Singleton<SaveManager>.Instance.EnableAutoConnect();
		}
		
		if (SA_Singleton<UM_GameServiceManager>.Instance.ConnectionSate == UM_ConnectionState.CONNECTED)
		{
			GameObject.Find("AchivementOutline").GetComponent<Image>().material = Singleton<GameParameters>.Instance.Solid;
			UM_GameServiceManager.Instance.ShowAchievementsUI ();
			CheckAllAchivements();
		}
	}

	/// <summary>
	/// Runs each EventManager achievement group in a fixed order: levels, rebounds, slow motion,
	/// portals, multi-balls, balls, retries, shapes, time.
	/// </summary>
	void CheckAllAchivements()
	{
		Singleton<EventManager>.Instance.CheckLvlAchievements();
		Singleton<EventManager>.Instance.CheckReboundsAchievements();
		Singleton<EventManager>.Instance.CheckSlowMoAchievements();
		Singleton<EventManager>.Instance.CheckPortalsAchievements();
		Singleton<EventManager>.Instance.CheckMultiBallsAchievements();
		Singleton<EventManager>.Instance.CheckBallsAchievements();
		Singleton<EventManager>.Instance.CheckRetriesAchievements();
		Singleton<EventManager>.Instance.ChecShapesAchievements();
		Singleton<EventManager>.Instance.CheckTimeAchievements();
	}

	public void OnStats()
	{
		Singleton<AudioManager>.Instance.AddSFX (Singleton<AudioManager>.Instance.Button);
		StartCoroutine (IWaitAndLaunchStats());
	}

	public void Stats()
	{
		Singleton<GameManager>.Instance.GameMode = GameManager.GameModes.StatsMenu;
		HandleMenuActivation();
		Singleton<CameraManager>.Instance.SetCameraPos(Singleton<GameParameters>.Instance.Stats.position);
	}

	IEnumerator IWaitAndLaunchStats()
	{
		yield return new WaitForFixedUpdate ();
		yield return new WaitForFixedUpdate ();
		Stats ();
	}

	public void Premium()
	{
		Singleton<AudioManager>.Instance.AddSFX (Singleton<AudioManager>.Instance.Button);
		Singleton<SaveManager>.Instance.OnPremiumIsPressedInMenu();

	}

	public void PremiumInfos()
	{
		Singleton<AudioManager>.Instance.AddSFX (Singleton<AudioManager>.Instance.Button);
		Singleton<SaveManager>.Instance.PremInfoPopup();

	}

	public void StartIntro()
	{
		// The 0.01 s tweens set the title, button and panel graphics to UltraUtils.TrueClear
		// before the objects are deactivated, so AppearTitle fades them in from that colour.
		title.GetComponent<Text>().DOColor(UltraUtils.TrueClear,0.01f);
		title.SetActive(false);
		for(int i = 0; i < buttons.transform.childCount; i++)
		{
			Image[] im = buttons.transform.GetChild(i).GetComponentsInChildren<Image>();
			for(int j = 0; j < im.Length; j++)
			{
				im[j].DOColor(UltraUtils.TrueClear, 0.01f);
			}
			Text[] txt = buttons.transform.GetChild(i).GetComponentsInChildren<Text>();
			for(int j = 0; j < txt.Length; j++)
			{
				txt[j].DOColor(UltraUtils.TrueClear, 0.01f);
			}
			buttons.transform.GetChild(i).gameObject.SetActive(false);
		}
		for(int i = 0; i < panel.transform.childCount; i++)
		{
			Image[] im = panel.transform.GetChild(i).GetComponentsInChildren<Image>();
			for(int j = 0; j < im.Length; j++)
			{
				im[j].DOColor(UltraUtils.TrueClear, 0.01f);
			}
			Text[] txt = panel.transform.GetChild(i).GetComponentsInChildren<Text>();
			for(int j = 0; j < txt.Length; j++)
			{
				txt[j].DOColor(UltraUtils.TrueClear, 0.01f);
			}
			panel.transform.GetChild(i).gameObject.SetActive(false);
		}

		// exit is shown now; one second later WaitAndLaunch activates the intro ball and calls
		// Launch.
		exit.SetActive(true);
		StartCoroutine(WaitAndLaunch());
	}

	IEnumerator WaitAndLaunch()
	{
		yield return new WaitForSeconds(1);
		ball.gameObject.SetActive(true);
		ball.Launch();
	}

	public void AppearTitle()
	{

		title.SetActive(true);
		title.GetComponent<Text>().DOColor(Color.white,0.5f);
		for(int i = 0; i < buttons.transform.childCount; i++)
		{
			// Each child is activated before its graphics are collected, since
			// GetComponentsInChildren with no argument skips inactive objects.
			buttons.transform.GetChild(i).gameObject.SetActive(true);
			// SaveManager.CheckUI is called after each child is activated and again after each
			// loop.
			Singleton<SaveManager>.Instance.CheckUI();
			Image[] im = buttons.transform.GetChild(i).GetComponentsInChildren<Image>();
			for(int j = 0; j < im.Length; j++)
			{
				// Buttons are staggered by 0.1 s after a 0.25 s delay: child 0 starts at 0.25 s,
				// child 3 at 0.55 s, each fading to white over 1 s.
				im[j].DOColor(Color.white, 1).SetDelay((float)i/10 + 0.25f);
			}
			Text[] txt = buttons.transform.GetChild(i).GetComponentsInChildren<Text>();
			for(int j = 0; j < txt.Length; j++)
			{
				txt[j].DOColor(Color.white, 1).SetDelay((float)i/10 + 0.25f);
			}
		}
		Singleton<SaveManager>.Instance.CheckUI();
		for(int i = 0; i < panel.transform.childCount; i++)
		{
			panel.transform.GetChild(i).gameObject.SetActive(true);
			Singleton<SaveManager>.Instance.CheckUI();
			Image[] im = panel.transform.GetChild(i).GetComponentsInChildren<Image>();

			for(int j = 0; j < im.Length; j++)
			{
				// Panel children fade in together over 1 s with no delay.
				im[j].DOColor(Color.white, 1);
			}
			Text[] txt = panel.transform.GetChild(i).GetComponentsInChildren<Text>();
			for(int j = 0; j < txt.Length; j++)
			{
				txt[j].DOColor(Color.white, 1);
			}
		}
		Singleton<SaveManager>.Instance.CheckUI();
		// The mode switches to MainMenu right away, before the fades finish, and the loaded music
		// starts with argument 0.75.
		Singleton<GameManager>.Instance.GameMode = GameManager.GameModes.MainMenu;
		Singleton<AudioManager>.Instance.PlayLoadedMusic(0.75f);
	}

	public void AutoConnect()
	{
		// Connects only when auto-connect was saved as on; the startup handler then sets the solid
		// outline and schedules an achievement check, but does not open the achievements UI.
		if(Singleton<SaveManager>.Instance.HasAutoConnect())
		{
			UM_GameServiceManager.OnPlayerConnected += OnPlayerConnectedOnStartup;
			SA_Singleton<UM_GameServiceManager>.Instance.Connect(); 
		}
	}

	/// <summary>
	/// Acts on each cached renderer whose material has an _Opacity property, skipping null entries
	/// and objects named TrailContainer. With _reset, opacity is first set to _startValue; then it
	/// either tweens to _endValue over 0.5 s or is set at once. Example: Fade(1, true, true, 0)
	/// snaps to 0, then fades to 1.
	/// </summary>
	public void Fade(float _endValue, bool tween, bool _reset = false, float _startValue = 0)
	{
		for (int i = 0; i < rends.Length; i++)
		{
			if (rends[i] != null && rends[i].material.HasProperty("_Opacity")
				&& rends[i].gameObject.name != "TrailContainer")
			{
				if (_reset)
				{
					// DOKill stops any earlier tween on the material so it cannot overwrite the
					// reset value.
					rends[i].material.DOKill();
					rends[i].material.SetFloat("_Opacity", _startValue);
				}
				if(tween)
					rends[i].material.DOFloat(_endValue, "_Opacity", 0.5f);
				else
					rends[i].material.SetFloat("_Opacity", _endValue);
			}
		}
	}
}
