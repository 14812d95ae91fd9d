/*
 * Keeps lifetime play statistics in PlayerPrefs, shows them in UI text, unlocks game-service
 * achievements, and sends level, rating, skip, report and purchase events to GameAnalytics and
 * Unity Analytics. Start loads the saved counters and launches a coroutine that, once a second,
 * redraws the statistics, writes the counters back and checks the rebound and play-time tiers.
 * Update adds unscaled frame time to the lifetime total on every frame, and to the per-level timer
 * only while OnTimeCounting is set. OnStartLevel resets and starts that timer, and PassLevel and
 * OnQuitLevel report it together with Retries and then reset both. This class loads, shows and
 * saves the counter fields but increments only DTV.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using GameAnalyticsSDK;

public class EventManager : Singleton<EventManager> {

	/// <summary>
	/// Statistic labels. WaitAndUpdate overwrites them every second, so they only need to be
	/// assigned in the scene.
	/// </summary>
	[SerializeField] private Text retries;
	[SerializeField] private Text rebounds;
	[SerializeField] private Text balls;
	[SerializeField] private Text shapes;
	[SerializeField] private Text timePlayed;
	[SerializeField] private Text finishedLevels;
	[SerializeField] private Text skippedLevels;

	/// <summary>
	/// Each persisted counter is paired with the PlayerPrefs key it is loaded from in Start and
	/// saved under in WaitAndUpdate.
	/// </summary>
	private string retriesKey = "retries";
	internal int retriesV;
	private string reboundsKey = "rebounds";
	internal int reboundsV;
	private string ballsKey = "balls";
	internal int ballsV;
	private string shapesKey = "shapes";
	internal int shapesV;
	/// <summary>
	/// These three counters are saved under the keys held in multiB, portals and slowMo, and they
	/// feed the multi-ball, portal and slow-motion achievement checks.
	/// </summary>
	internal int multiBV;
	internal int portalsV;
	internal int slowMoV;
	private string timePlayedKey = "timePlayed";
	/// <summary>
	/// Lifetime play time in seconds. Displays, achievements and analytics all convert it to whole
	/// minutes with Mathf.Floor(timePlayedV / 60).
	/// </summary>
	private float timePlayedV;
	private string dT = "dt";
	/// <summary>
	/// Counter stored under the dT key. OnDT raises it until it passes 15, and from then on
	/// TransitionManager.TapsDone is set.
	/// </summary>
	internal int DTV;
	private string multiB = "multiB";
	private string portals = "portals";
	private string slowMo = "slowMoV";

	public string LevelName;
	/// <summary>
	/// Per-level retry count. It is sent by PassLevel and OnQuitLevel, and both methods reset it to
	/// 0.
	/// </summary>
	public int Retries;
	/// <summary>
	/// Per-level time in unscaled seconds. It grows only while OnTimeCounting is true.
	/// </summary>
	private float time;


	public bool OnTimeCounting;

	public Slider slider;
	public GameObject btn;
	/// <summary>
	/// ChangeRate flips WanaRate, and SubmitRate sets rated to true.
	/// </summary>
	public bool WanaRate = true;
	public bool rated = true;
	public GameObject ReportPanel;

	public Sprite Y;
	public Sprite N;

	/// <summary>
	/// Star count last set by UpdateRateDisplay. SubmitRate sends this value.
	/// </summary>
	public int rate;

	/// <summary>
	/// Rating star images. UpdateRateDisplay gives each one either the Y or the N sprite.
	/// </summary>
	public Image[] img;

	/// <summary>
	/// Each value is read only when its key exists, so on a first launch every counter keeps its
	/// default of 0.
	/// </summary>
	void Start () {

		if (PlayerPrefs.HasKey (retriesKey)) { 
			retriesV = PlayerPrefs.GetInt (retriesKey);
		}
		if (PlayerPrefs.HasKey (reboundsKey)) { 
			reboundsV = PlayerPrefs.GetInt (reboundsKey);
		}
		if (PlayerPrefs.HasKey (ballsKey)) { 
			ballsV = PlayerPrefs.GetInt (ballsKey);
		}
		if (PlayerPrefs.HasKey (shapesKey)) { 
			shapesV = PlayerPrefs.GetInt (shapesKey);
		}
		if (PlayerPrefs.HasKey (timePlayedKey)) { 
			timePlayedV = PlayerPrefs.GetFloat (timePlayedKey);
		}
			
		if (PlayerPrefs.HasKey (portals)) { 
			portalsV = PlayerPrefs.GetInt (portals);
		}
		if (PlayerPrefs.HasKey (multiB)) { 
			multiBV = PlayerPrefs.GetInt (multiB);
		}
		if (PlayerPrefs.HasKey (slowMo)) { 
			slowMoV = PlayerPrefs.GetInt (slowMo);
		}
		// The same threshold as OnDT is applied at load, so a saved DTV of 16 or more sets
		// TapsDone at once, without waiting for a call to OnDT.
		if (PlayerPrefs.HasKey (dT)) { 
			DTV = PlayerPrefs.GetInt (dT);
			if (DTV > 15) {
				Singleton<TransitionManager>.Instance.TapsDone = true;
			}
		}

		// The coroutine runs for this object's whole life and is the only place here where most
		// counters are written back to PlayerPrefs.
		StartCoroutine (WaitAndUpdate ());
	}

	/// <summary>
	/// DTV stops at 16. For example, a call at 15 raises it to 16 and saves it, and the next call
	/// sees 16 &gt; 15 and sets TapsDone instead of counting.
	/// </summary>
	public void OnDT(){
		if (DTV <= 15) {
			DTV++;
			PlayerPrefs.SetInt (dT, DTV);
		} else {
			Singleton<TransitionManager>.Instance.TapsDone = true;
		}
	}

	/// <summary>
	/// WaitForSeconds follows scaled time, so while Time.timeScale is 0 the refresh and save pause,
	/// even though Update keeps adding unscaled time.
	/// </summary>
	IEnumerator WaitAndUpdate(){
		while(true){
			yield return new WaitForSeconds (1);
			retries.text = retriesV.ToString ();
			rebounds.text = reboundsV.ToString();
			balls.text = ballsV.ToString();
			shapes.text = shapesV.ToString ();
			// Shows whole minutes. For example, 150 seconds floors to 2.
			timePlayed.text = Mathf.Floor (timePlayedV / 60).ToString();
			// Finished and skipped progress from SaveManager, each followed by the literal suffix
			// "|360".
			finishedLevels.text = Singleton<SaveManager>.Instance.ReturnLvlProg (true).ToString () + "|360";
			skippedLevels.text = Singleton<SaveManager>.Instance.ReturnLvlProg (false).ToString () + "|360";
			// All counters except DTV are written each tick. OnDT saves DTV itself when it
			// changes.
			PlayerPrefs.SetInt (retriesKey , retriesV);
			PlayerPrefs.SetInt (reboundsKey , reboundsV);
			PlayerPrefs.SetInt (ballsKey , ballsV);
			PlayerPrefs.SetInt (shapesKey , shapesV);
			PlayerPrefs.SetInt (slowMo , slowMoV);
			PlayerPrefs.SetInt (multiB , multiBV);
			PlayerPrefs.SetInt (portals ,portalsV);
			PlayerPrefs.SetFloat (timePlayedKey, timePlayedV);
			// Safe mode unlocks only the highest tier reached, which keeps the once-a-second calls
			// to a single unlock per category.
			CheckReboundsAchievements(true);
			CheckTimeAchievements(true);
		}
	}

	/// <summary>
	/// Unscaled delta is used so that slow motion or a zero time scale still counts real seconds.
	/// </summary>
	void Update() {
		if (OnTimeCounting)
			time += Time.unscaledDeltaTime;
		timePlayedV += Time.unscaledDeltaTime;
	}

	/// <summary>
	/// A world counts as complete when its skipped list is empty and its progress is at least 60,
	/// checked separately for indices 0 to 2 in normal and hard mode. UnlockAchievement is called
	/// on every check, but each analytics event is sent only once, guarded by a PlayerPrefs flag
	/// named after the achievement.
	/// </summary>
	public void CheckLvlAchievements() {
		if (FirstChapDone ()) {
			SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("1_chap");
		}
		if (Singleton<SaveManager>.Instance.normalSkipped [0].Count <= 0 && Singleton<SaveManager>.Instance.normalProgress [0] >= 60) {
			SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("1_world");
			if (!PlayerPrefs.HasKey ("1_world")) {
				PlayerPrefs.SetInt ("1_world", 1);
				// The event records the lifetime minutes at the moment the flag is first set.
				GameAnalytics.NewDesignEvent ("Achievements:1_world:Time:" + Mathf.Floor (timePlayedV / 60).ToString());
			}
		}
		if (Singleton<SaveManager>.Instance.normalSkipped [1].Count <= 0 && Singleton<SaveManager>.Instance.normalProgress [1] >= 60) {
			SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("2_world");
			if (!PlayerPrefs.HasKey ("2_world")) {
				PlayerPrefs.SetInt ("2_world", 1);
				GameAnalytics.NewDesignEvent ("Achievements:2_world:Time:" + Mathf.Floor (timePlayedV / 60).ToString());
			}
		}
		if (Singleton<SaveManager>.Instance.normalSkipped [2].Count <= 0 && Singleton<SaveManager>.Instance.normalProgress [2] >= 60) {
			SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("3_world");
			if (!PlayerPrefs.HasKey ("3_world")) {
				PlayerPrefs.SetInt ("3_world", 1);
				GameAnalytics.NewDesignEvent ("Achievements:3_world:Time:" + Mathf.Floor (timePlayedV / 60).ToString());
			}
		}
		if (Singleton<SaveManager>.Instance.hardSkipped [0].Count <= 0 && Singleton<SaveManager>.Instance.hardProgress [0] >= 60) {
			SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("1_h_world");
			if (!PlayerPrefs.HasKey ("1_h_world")) {
				PlayerPrefs.SetInt ("1_h_world", 1);
				GameAnalytics.NewDesignEvent ("Achievements:1_h_world:Time:" + Mathf.Floor (timePlayedV / 60).ToString());
			}
		}
		if (Singleton<SaveManager>.Instance.hardSkipped [1].Count <= 0 && Singleton<SaveManager>.Instance.hardProgress [1] >= 60) {
			SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("2_h_world");
			if (!PlayerPrefs.HasKey ("2_h_world")) {
				PlayerPrefs.SetInt ("2_h_world", 1);
				GameAnalytics.NewDesignEvent ("Achievements:2_h_world:Time:" + Mathf.Floor (timePlayedV / 60).ToString());
			}
		}
		if (Singleton<SaveManager>.Instance.hardSkipped [2].Count <= 0 && Singleton<SaveManager>.Instance.hardProgress [2] >= 60) {
			SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("3_h_world");
			if (!PlayerPrefs.HasKey ("3_h_world")) {
				PlayerPrefs.SetInt ("3_h_world", 1);
				GameAnalytics.NewDesignEvent ("Achievements:3_h_world:Time:" + Mathf.Floor (timePlayedV / 60).ToString());
			}
		}
		// Requires all three normal worlds to pass the same test as the single-world checks above.
		if (Singleton<SaveManager>.Instance.normalSkipped [0].Count <= 0 && Singleton<SaveManager>.Instance.normalSkipped [1].Count <= 0 && Singleton<SaveManager>.Instance.normalSkipped [2].Count <= 0
				&& Singleton<SaveManager>.Instance.normalProgress [0] >= 60 && Singleton<SaveManager>.Instance.normalProgress [1] >= 60 && Singleton<SaveManager>.Instance.normalProgress [2] >= 60) {
			SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("all_nrml_worlds");
			if (!PlayerPrefs.HasKey ("all_nrml_worlds")) {
				PlayerPrefs.SetInt ("all_nrml_worlds", 1);
				GameAnalytics.NewDesignEvent ("Achievements:all_nrml_worlds:Time:" + Mathf.Floor (timePlayedV / 60).ToString());
			}
		}
		if (Singleton<SaveManager>.Instance.hardSkipped [0].Count <= 0 && Singleton<SaveManager>.Instance.hardSkipped [1].Count <= 0 && Singleton<SaveManager>.Instance.hardSkipped [2].Count <= 0
				&& Singleton<SaveManager>.Instance.hardProgress [0] >= 60 && Singleton<SaveManager>.Instance.hardProgress [1] >= 60 && Singleton<SaveManager>.Instance.hardProgress [2] >= 60) {
			SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("all_hard_worlds");
			if (!PlayerPrefs.HasKey ("all_hard_worlds")) {
				PlayerPrefs.SetInt ("all_hard_worlds", 1);
				GameAnalytics.NewDesignEvent ("Achievements:all_hard_worlds:Time:" + Mathf.Floor (timePlayedV / 60).ToString());
			}
		}
		// Combines the normal and hard conditions. Its analytics event puts the minute count
		// directly after the id, without the "Time:" segment the other events use.
		if (Singleton<SaveManager>.Instance.normalSkipped [0].Count <= 0 && Singleton<SaveManager>.Instance.normalSkipped [1].Count <= 0 && Singleton<SaveManager>.Instance.normalSkipped [2].Count <= 0
				&& Singleton<SaveManager>.Instance.normalProgress [0] >= 60 && Singleton<SaveManager>.Instance.normalProgress [1] >= 60 && Singleton<SaveManager>.Instance.normalProgress [2] >= 60 &&
				Singleton<SaveManager>.Instance.hardSkipped [0].Count <= 0 && Singleton<SaveManager>.Instance.hardSkipped [1].Count <= 0 && Singleton<SaveManager>.Instance.hardSkipped [2].Count <= 0
				&& Singleton<SaveManager>.Instance.hardProgress [0] >= 60 && Singleton<SaveManager>.Instance.hardProgress [1] >= 60 && Singleton<SaveManager>.Instance.hardProgress [2] >= 60) {
			SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("all_levels");
			if (!PlayerPrefs.HasKey ("all_levels")) {
				PlayerPrefs.SetInt ("all_levels", 1);
				GameAnalytics.NewDesignEvent ("Achievements:all_levels:" + Mathf.Floor (timePlayedV / 60).ToString());
			}
		}
	}

	/// <summary>
	/// With safe true, only the highest reached tier is unlocked. Otherwise every reached tier is
	/// unlocked. For example, reboundsV = 600 unlocks only 500_rebounds in safe mode, but 10, 100
	/// and 500 otherwise.
	/// </summary>
	public void CheckReboundsAchievements(bool safe = false) {
		if (safe) 
		{
			if (reboundsV >= 2000) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("2000_rebounds");
			} else if (reboundsV >= 1000) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("1000_rebounds");
			} else if (reboundsV >= 500) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("500_rebounds");
			} else if (reboundsV >= 100) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("100_rebounds");
			} else if (reboundsV >= 10) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("10_rebounds");
			}
		} 
		else 
		{
			if (reboundsV >= 10) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("10_rebounds");
			}
			if (reboundsV >= 100) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("100_rebounds");
			}
			if (reboundsV >= 500) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("500_rebounds");
			}
			if (reboundsV >= 1000) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("1000_rebounds");
			}
			if (reboundsV >= 2000) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("2000_rebounds");
			}
		}
	}

	/// <summary>
	/// Same pattern as the rebound check, with tiers at 10, 50 and 100 slow-motion uses.
	/// </summary>
	public void CheckSlowMoAchievements(bool safe = false) {
		if (safe) 
		{
			if (slowMoV >= 100) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("100_slowmo");
			} else if (slowMoV >= 50) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("50_slowmo");
			} else if (slowMoV >= 10) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("10_slowmo");
			}
		} 
		else 
		{
			if (slowMoV >= 10) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("10_slowmo");
			}
			if (slowMoV >= 50) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("50_slowmo");
			}
			if (slowMoV >= 100) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("100_slowmo");
			}
		}
	}

	/// <summary>
	/// Same pattern as the rebound check, with tiers at 10, 50 and 100 on portalsV.
	/// </summary>
	public void CheckPortalsAchievements(bool safe = false) {
		if (safe) 
		{
			if (portalsV >= 100) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("100_portals");
			} else if (portalsV >= 50) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("50_portals");
			} else if (portalsV >= 10) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("10_portals");
			}
		} 
		else 
		{
			if (portalsV >= 10) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("10_portals");
			}
			if (portalsV >= 50) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("50_portals");
			}
			if (portalsV >= 100) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("100_portals");
			}
		}
	}

	/// <summary>
	/// Same pattern, with only two tiers, 25 and 100, on multiBV. Below 25 nothing is unlocked.
	/// </summary>
	public void CheckMultiBallsAchievements(bool safe = false) {
		if (safe) 
		{
			if (multiBV >= 100) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("100_multiballs");
			} else if (multiBV >= 25) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("25_multiballs");
			}
		} 
		else 
		{
			if (multiBV >= 25) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("25_multiballs");
			}
			if (multiBV >= 100) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("100_multiballs");
			}
		}
    }

	/// <summary>
	/// Same pattern, with tiers at 250, 500 and 1000 on ballsV.
	/// </summary>
	public void CheckBallsAchievements(bool safe = false) {
		if (safe) 
		{
			if (ballsV >= 1000) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("1000_balls");
			} else if (ballsV >= 500) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("500_balls");
			} else if (ballsV >= 250) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("250_balls");
			}
		} 
		else 
		{
			if (ballsV >= 250) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("250_balls");
			}
			if (ballsV >= 500) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("500_balls");
			}
			if (ballsV >= 1000) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("1000_balls");
			}
		}
    }

	/// <summary>
	/// Same pattern, with five tiers from 10 to 1500 on retriesV.
	/// </summary>
	public void CheckRetriesAchievements(bool safe = false) {
		if (safe) 
		{
			if (retriesV >= 1500) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("1500_retries");
			} else if (retriesV >= 500) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("500_retries");
			} else if (retriesV >= 100) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("100_retries");
			} else if (retriesV >= 50) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("50_retries");
			} else if (retriesV >= 10) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("10_retries");
			}
		} 
		else 
		{
			if (retriesV >= 10) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("10_retries");
			}
			if (retriesV >= 50) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("50_retries");
			}
			if (retriesV >= 100) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("100_retries");
			}
			if (retriesV >= 500) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("500_retries");
			}
			if (retriesV >= 1500) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("1500_retries");
			}
		}
    }

	/// <summary>
	/// Same pattern, with tiers at 50 and 250 on shapesV.
	/// </summary>
	public void ChecShapesAchievements(bool safe = false) {
		if (safe) 
		{
			if (shapesV >= 250) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("250_shapes");
			} else if (shapesV >= 50) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("50_shapes");
			}
		} 
		else 
		{
			if (shapesV >= 50) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("50_shapes");
			}
			if (shapesV >= 250) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("250_shapes");
			}
		}
    }

	/// <summary>
	/// Compares whole minutes. For example, 2750 seconds floors to 45 minutes, which unlocks
	/// 45_times in safe mode, or both 10_times and 45_times otherwise.
	/// </summary>
	public void CheckTimeAchievements(bool safe = false) {
		if (safe) 
		{
			if (Mathf.Floor(timePlayedV / 60) >= 90) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("90_times");
			} else if (Mathf.Floor(timePlayedV / 60) >= 45) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("45_times");
			} else if (Mathf.Floor(timePlayedV / 60) >= 10) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("10_times");
			}
		} 
		else 
		{
			if (Mathf.Floor(timePlayedV / 60) >= 10) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("10_times");
			}
			if (Mathf.Floor(timePlayedV / 60) >= 45) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("45_times");
			}
			if (Mathf.Floor(timePlayedV / 60) >= 90) {
				SA_Singleton<UM_GameServiceManager>.Instance.UnlockAchievement("90_times");
			}
		}
    }

	/// <summary>
	/// Returns false if any skipped entry of world 0 is 12 or less, or if world 0's progress is
	/// below 12. For example, skipped [5] gives false, while skipped [20] with progress 12 gives
	/// true.
	/// </summary>
	bool FirstChapDone(){
		bool result = true;
		// An empty skipped list skips this loop, so the result then depends only on the progress
		// check.
		for (int i = 0; i < Singleton<SaveManager>.Instance.normalSkipped [0].Count; i++) {
			if (Singleton<SaveManager>.Instance.normalSkipped [0] [i] <= 12) {
				result = false;
				break;
			}
		}
		if (Singleton<SaveManager>.Instance.normalProgress [0] < 12) {
			result = false;
		}
		return result;
	}

	/// <summary>
	/// The events read rate before UpdateRateDisplay(3) overwrites it, so this order must be kept.
	/// The same rating is sent under two event id layouts.
	/// </summary>
	public void SubmitRate(){
		GameAnalytics.NewDesignEvent ("Levels:"+ Singleton<LevelObjectsManager>.Instance.LevelName + ":Rating", rate);
		GameAnalytics.NewDesignEvent ("Rating:"+ Singleton<LevelObjectsManager>.Instance.LevelName, rate);
		rated = true;
		// Resets the stars to three for the next display. This also sets rate back to 3.
		UpdateRateDisplay (3);
		btn.SetActive (false);
	}

	public void ChangeRate(){
		WanaRate = !WanaRate;
	}

	/// <summary>
	/// Sets the first _i images to Y and the rest to N, then stores _i as the rate. For example, _i
	/// = 2 with five images marks images 0 and 1 with Y and images 2 to 4 with N. Values at or
	/// above img.Length mark every image with Y.
	/// </summary>
	public void UpdateRateDisplay(int _i){
		for(int i = 0; i < img.Length; i++){
			if (i < _i) {
				img [i].sprite = Y;
			}else{
				img [i].sprite = N;
			}
		}
		rate = _i;
	}

	/// <summary>
	/// Sends the level's time and retries under two event id layouts, then a Unity Analytics
	/// progression event. Afterwards it resets the counters but leaves OnTimeCounting set, so time
	/// starts again from 0 until OnStartLevel or OnQuitLevel runs.
	/// </summary>
	public void PassLevel(){
		GameAnalytics.NewDesignEvent ("Levels:"+ Singleton<LevelObjectsManager>.Instance.LevelName + ":Time", time);
		GameAnalytics.NewDesignEvent ("Time:"+ Singleton<LevelObjectsManager>.Instance.LevelName, time);
		GameAnalytics.NewDesignEvent ("Levels:"+ Singleton<LevelObjectsManager>.Instance.LevelName + ":Retries", Retries);
		GameAnalytics.NewDesignEvent ("Retries:"+ Singleton<LevelObjectsManager>.Instance.LevelName, Retries);

		string diffNum = Singleton<LevelSelectionManager>.Instance.hardMode ? "HM" : "M";
		// Builds the position code with 1-based indices. For example, hard mode with world index 1
		// and level index 4 gives "HM2L5".
		diffNum = diffNum + (Singleton<LevelSelectionManager>.Instance.GetWorldIndex() + 1).ToString() + "L" + (Singleton<LevelObjectsManager>.Instance.GetLevelIndex() + 1).ToString() ;
		Debug.Log (diffNum);
		Analytics.CustomEvent("Level Progression", new Dictionary<string, object> {
			{ "positionName", diffNum},
			{ "hardMode", Singleton<LevelSelectionManager>.Instance.hardMode},
			{ "mapInt", Singleton<LevelSelectionManager>.Instance.GetWorldIndex() + 1 },
			{ "positionInt", Singleton<LevelObjectsManager>.Instance.GetLevelIndex() + 1 },
			{ "mapName", (Singleton<LevelSelectionManager>.Instance.hardMode ? "HM" : "M") + (Singleton<LevelSelectionManager>.Instance.GetWorldIndex() + 1).ToString()},
			{ "name", Singleton<LevelObjectsManager>.Instance.LevelName},
			{ "retries", Retries },
			{ "time", time }

		});

		Retries = 0;
		time = 0f;
	}


	/// <summary>
	/// Reports the same purchase to both Unity Analytics and GameAnalytics, each in its own call
	/// form.
	/// </summary>
	public void Purchase(){
		Analytics.Transaction("Premium", 1.36M, "USD");
		GameAnalytics.NewBusinessEvent ("USD", 136, "Premium", "1", "Cart type");
	}

	/// <summary>
	/// Forwards the caller's text as a suffix of the MoneyFlow event id.
	/// </summary>
	public void OnMoneyFlow(string txt){
		GameAnalytics.NewDesignEvent ("MoneyFlow:" + txt);
	}

	/// <summary>
	/// Tags the event with the device model so that the reports can be grouped by hardware.
	/// </summary>
	public void IssueWithAds(){
		GameAnalytics.NewDesignEvent ("IssueWithAds:" + SystemInfo.deviceModel);
	}

	/// <summary>
	/// Sends the quit, the time and the retries under several id layouts, then resets the counters
	/// and stops the timer. Unlike PassLevel, it also stops OnTimeCounting.
	/// </summary>
	public void OnQuitLevel(){
		GameAnalytics.NewDesignEvent ("Levels:"+ Singleton<LevelObjectsManager>.Instance.LevelName + ":Quit");
		GameAnalytics.NewDesignEvent ("Quit:"+ Singleton<LevelObjectsManager>.Instance.LevelName);
		GameAnalytics.NewDesignEvent ("Levels:"+ Singleton<LevelObjectsManager>.Instance.LevelName + ":Quit:Time",  time);
		GameAnalytics.NewDesignEvent ("Quit:Time:"+ Singleton<LevelObjectsManager>.Instance.LevelName, time);
		GameAnalytics.NewDesignEvent ("Levels:"+ Singleton<LevelObjectsManager>.Instance.LevelName + ":Quit:Retries", Retries);
		GameAnalytics.NewDesignEvent ("Quit:Retries:"+ Singleton<LevelObjectsManager>.Instance.LevelName, Retries);

		GameAnalytics.NewDesignEvent ("Levels:"+ Singleton<LevelObjectsManager>.Instance.LevelName + ":QuitTime",  time);
		GameAnalytics.NewDesignEvent ("QuitTime:"+ Singleton<LevelObjectsManager>.Instance.LevelName, time);
		GameAnalytics.NewDesignEvent ("Levels:"+ Singleton<LevelObjectsManager>.Instance.LevelName + ":QuitRetries", Retries);
		GameAnalytics.NewDesignEvent ("QuitRetries:"+ Singleton<LevelObjectsManager>.Instance.LevelName, Retries);

		Retries = 0;
		time = 0f;
		OnTimeCounting = false;
	}

	/// <summary>
	/// Sends lifetime minutes as a string to Unity Analytics, and a GameAnalytics event whose id
	/// embeds the level name and a fixed ":1".
	/// </summary>
	public void OnSkip(string lvl){
		Analytics.CustomEvent("Level Skipped", new Dictionary<string, object> {
			{"positionName", lvl},
			{"afterHowMuchTime", Mathf.Floor(timePlayedV / 60).ToString()}
		});
		GameAnalytics.NewDesignEvent("LevelSkipped:"+lvl+":1");
	}

	/// <summary>
	/// Clears any leftover time before counting starts, so each level is timed from zero.
	/// </summary>
	public void OnStartLevel(){
		OnTimeCounting = true;
		time = 0f;
	}

	/// <summary>
	/// Opens the report panel and records which level the report button was pressed on.
	/// </summary>
	public void OnPressReportBtn(){
		ReportPanel.SetActive (true);
		GameAnalytics.NewDesignEvent ("Levels:"+ Singleton<LevelObjectsManager>.Instance.LevelName + ":OnPressedReport");
		GameAnalytics.NewDesignEvent ("OnPressedReport:"+ Singleton<LevelObjectsManager>.Instance.LevelName);
	}

	public void OnCloseReport(){
		ReportPanel.SetActive (false);
	}

	/// <summary>
	/// The caller's message becomes part of the event id twice, once after the level path and once
	/// as a prefix before the level name.
	/// </summary>
	public void OnReport(string _msg){
		ReportPanel.SetActive (false);
		GameAnalytics.NewDesignEvent ("Levels:"+ Singleton<LevelObjectsManager>.Instance.LevelName + ":" + _msg);
		GameAnalytics.NewDesignEvent (_msg + ":" + Singleton<LevelObjectsManager>.Instance.LevelName);
	}

}
