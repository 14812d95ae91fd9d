/*
 * Keeps the player's options, level progress, skipped levels, ad-unlocked level slots and premium
 * state in ObscuredPrefs, and drives the billing and rewarded-ad flows that change them. Awake
 * wires the alteration callback and loads saved data with InitPrefs and then LoadWorldProgress.
 * Start connects billing before InitOptions, and the connect callback runs CheckPrem to reconcile
 * the saved premium flag with the store. The msgshown flag lets only one native popup open at a
 * time, and each close handler clears it. The premium flag is stored under PremiumKey plus a
 * random code kept under keyKey, so the flag is only found while that code is unchanged.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using Extensions.List;
using Extensions.NonPrimitives;
using CodeStage.AntiCheat.ObscuredTypes;

public class SaveManager : Singleton<SaveManager>
{
	/// <summary>
	/// Prefix of the premium flag key; the full key is this plus the random code saved under
	/// keyKey, so the key changes whenever UnlockPrem writes a new code.
	/// </summary>
	private const string PremiumKey = "premiumKeyWhyWouldYouDoThat";

	//---------------------
	// OPTION BUTTONS

	[SerializeField]
	private Switch AASwitch;
	/// <summary>
	/// Each option flag keeps its default here until InitOptions finds a stored value under its
	/// key.
	/// </summary>
	internal bool useAA = false;

	[SerializeField]
	private Switch VSYNCSwitch;
	internal bool useVSYNC = true;

	[SerializeField]
	private Switch HINTSwitch;
	internal bool useHints = false;

	[SerializeField]
	private Switch SFXSwitch;
	internal bool useSFX = true;

	[SerializeField]
	private Switch MUSICSwitch;
	internal bool useMusic = true;

	//--------------------

	internal ObscuredInt adLevel;

	/// <summary>
	/// co is shown when the billing connection fails and hidden on success; UI is shown only while
	/// isPremium is false.
	/// </summary>
	public GameObject co, UI;

	//-----------------
	//PROGRESS
	internal ObscuredInt[] normalProgress;
	/// <summary>
	/// Both progress arrays are indexed by world 0 to 2 and hold the level reached, which
	/// IsAboveProgress compares against.
	/// </summary>
	internal ObscuredInt[] hardProgress;
	//SKIPPED LEVELS
	internal List<ObscuredInt>[] normalSkipped;
	/// <summary>
	/// One list per world of skipped level numbers, saved as a semicolon-separated string under the
	/// matching skipped key.
	/// </summary>
	internal List<ObscuredInt>[] hardSkipped;
	//LAST WORLD
	internal ObscuredInt lastWorld;
	//---------------------
	[Serializable]
	private struct BoolList
	{
		/// <summary>
		/// Wraps the per-world list of ad-unlock flags so the array holds one list per world type.
		/// </summary>
		public List<ObscuredBool> l;
	}
	//ADS
	private BoolList[] ads;
	//IAP
	internal ObscuredBool isPremium = false;
	/// <summary>
	/// Each key array is indexed by world, so all of them must keep the same length as the
	/// in-memory arrays, which are created with 3 slots.
	/// </summary>
	private string[] normalProgressKeys = new string[] { "w1Key", "w2Key", "w3Key" };
	private string[] hardProgressKeys = new string[] { "hw1Key", "hw2Key", "hw3Key" };
	private string[] normalSkippedKeys = new string[] { "skw1Key", "skw2Key", "skw3Key" };
	private string[] hardSkippedKeys = new string[] { "skhw1Key", "skhw2Key", "skhw3Key" };
	private string[] adKeys = new string[] { "adsw1Key", "adsw2Key", "adsw3Key" };
	private string lastWorldKey = "lstWKey";
	//----------------------
	private string youHaveNothingToDoHere = " if you read this, ";
	private string pleaseCloseYourIDE = "close your IDE, please. ";
	private string sadFaceEmoji = ":<";
	/// <summary>
	/// Built in InitPrefs from the three strings above and appended to every ad key, so reads and
	/// writes of ad flags must happen after InitPrefs.
	/// </summary>
	private string ohlala;
	/// <summary>
	/// True from InitBilling until the connect callback; while set, LaunchPurchaseFlowPrem shows a
	/// wait message rather than buying.
	/// </summary>
	bool tryToConnect = false;
	bool msgshown = false;
	bool connected = false;
	/// <summary>
	/// Filled only by a successful billing connect; PurchasePremium reads its id.
	/// </summary>
	public static UM_InAppProduct product;

	internal string aaKey = "aaKey", vsyncKey = "vsyncKey", hintKey = "hintKey", sfxKey = "sfxKey", musicKey = "musicKey",
	autoConnectKey = "autoCo";
	/// <summary>
	/// Prefs key holding the random code that completes the premium flag key.
	/// </summary>
	private string keyKey = "thisIsAPigeonKeyKey";
	/// <summary>
	/// Set once ObscuredPrefs reports altered data; while true, CheckPrem clears premium and
	/// InitPrefs treats stored ad slots as locked.
	/// </summary>
	ObscuredBool cheat = false;

	public void InitOptions()
	{
		// A stored hint choice also marks the hint question as already asked.
		if(ObscuredPrefs.HasKey(hintKey))
		{
			HintManager.Instance.alreadyAsked = true;
			useHints = ObscuredPrefs.GetBool(hintKey);
		}

		if(ObscuredPrefs.HasKey(aaKey))
			useAA = ObscuredPrefs.GetBool(aaKey);
		if(ObscuredPrefs.HasKey(vsyncKey))
			useVSYNC = ObscuredPrefs.GetBool(vsyncKey);
		
		if(ObscuredPrefs.HasKey(sfxKey))
			useSFX = ObscuredPrefs.GetBool(sfxKey);
		if(ObscuredPrefs.HasKey(musicKey))
			useMusic = ObscuredPrefs.GetBool(musicKey);

		

		// Switches are synced after loading so they show stored values, or the defaults when no
		// key exists.
		AASwitch.SwitchIt(useAA);
		VSYNCSwitch.SwitchIt(useVSYNC);
		HINTSwitch.SwitchIt(useHints);
		SFXSwitch.SwitchIt(useSFX);
		MUSICSwitch.SwitchIt(useMusic);

		AudioManager.Instance.OnUseMusic(useMusic);
		
	}

	public void OnAA()
	{
		// Each toggle handler flips its flag, saves it at once and updates its switch, so the UI
		// and the stored value never differ after a tap.
		useAA = !useAA;
		ObscuredPrefs.SetBool(aaKey, useAA);
		Singleton<CameraManager>.Instance.GetComponent<FXAA>().enabled = useAA;
		AASwitch.SwitchIt(useAA);
	}

	public void OnVSYNC()
	{
		useVSYNC = !useVSYNC;
		ObscuredPrefs.SetBool(vsyncKey, useVSYNC);
		// A vSyncCount of 1 syncs to every vertical blank; 0 turns sync off.
		QualitySettings.vSyncCount = useVSYNC ? 1 : 0;
		VSYNCSwitch.SwitchIt(useVSYNC);
	}

	public void OnHINT()
	{
		useHints = !useHints;
		HintManager.Instance.alreadyAsked = true;
		ObscuredPrefs.SetBool(hintKey, useHints);

		HINTSwitch.SwitchIt(useHints);
	}

	public void OnSFX()
	{
		useSFX = !useSFX;
		ObscuredPrefs.SetBool(sfxKey, useSFX);

		SFXSwitch.SwitchIt(useSFX);
	}

	public void OnMUSIC()
	{
		useMusic = !useMusic;
		ObscuredPrefs.SetBool(musicKey, useMusic);

		MUSICSwitch.SwitchIt(useMusic);
		AudioManager.Instance.OnUseMusic(useMusic);
	}

	public void EnableAutoConnect()
	{
		// HasAutoConnect checks only that this key exists, so once written it reports true
		// whatever value is stored.
		ObscuredPrefs.SetBool(autoConnectKey, true);
	}

	public bool HasAutoConnect()
	{
		return ObscuredPrefs.HasKey(autoConnectKey);
	}

	void Awake()
	{
		
		// Set before InitPrefs so an alteration found while reading saved data already clears
		// premium and sets cheat.
		ObscuredPrefs.onAlterationDetected = OnAlterationDetected;
		
		InitPrefs(); //ALWAYS BEFORE CHECKPREM/////////////////////////
		LoadWorldProgress();//cause progress can be changed during the InitPrefs()


	}

	void OnAlterationDetected()
	{
		// Writes false under the current premium key, so InitPrefs or CheckPrem later reads the
		// player as not premium.
		ObscuredPrefs.SetBool(PremiumKey + ObscuredPrefs.GetString(keyKey), false);
		cheat = true;

	}

	void Start()
	{
		
		msgshown = false;
		InitBilling(); //always before CheckPrem()!////////////////

		InitOptions();
		LevelSelectionManager.Instance.CheckAdsLeftText(isPremium);
		
	}

	#region Billing

	private void InitBilling()
	{
		// The handler removes itself on its first call, so each InitBilling pairs with exactly one
		// connect result.
		UM_InAppPurchaseManager.OnBillingConnectFinishedAction += OnBillingConnectFinishedAction;
		UM_InAppPurchaseManager.Instance.Init();

		tryToConnect = true;
	}

	void OnBillingConnectFinishedAction(UM_BillingConnectionResult result)
	{
		UM_InAppPurchaseManager.OnBillingConnectFinishedAction -= OnBillingConnectFinishedAction;
		tryToConnect = false;
		if(result.isSuccess)
		{
			co.SetActive(false);
			connected = true;
			// Cached for PurchasePremium; on failure product keeps whatever it held before.
			product = UM_InAppPurchaseManager.Instance.GetProductById("Premium");
		}
		else
		{
			co.SetActive(true);
			UnityEngine.Debug.Log("Failed to connect");
		}
		// Runs on both success and failure; on failure the store checks in CheckPrem are skipped
		// because the manager is not inited.
		CheckPrem();
	}

	public void CheckUI()
	{
		UI.SetActive(!isPremium);
	}
	

	public int ReturnLvlProg(bool _norml)
	{
		// With _norml true the result is total progress over all six worlds minus all skipped
		// levels; e.g. normal {5,3,0}, hard {0,0,0}, one skip gives 8 - 1 = 7. Otherwise it is
		// only the skip count.
		if(_norml)
		{
			int sumOfStars = 0;
			for(int i = 0; i < normalProgress.Length; i++)
			{
				sumOfStars += normalProgress[i];
			}
			for(int i = 0; i < hardProgress.Length; i++)
			{
				sumOfStars += hardProgress[i];
			}

			int sumOfSkipped = 0;
			for(int i = 0; i < normalSkipped.Length; i++)
			{
				sumOfSkipped += normalSkipped[i].Count;
			}
			for(int i = 0; i < hardSkipped.Length; i++)
			{
				sumOfSkipped += hardSkipped[i].Count;
			}
			return sumOfStars - sumOfSkipped;
		}

		int sum = 0;
		for(int i = 0; i < normalSkipped.Length; i++)
		{
			sum += normalSkipped[i].Count;
		}
		for(int i = 0; i < hardSkipped.Length; i++)
		{
			sum += hardSkipped[i].Count;
		}
		return sum;
	}
	//#############################################################################

	public void DebugO()
	{
	}
	//#############################################################################
	public void OnPremiumIsPressedInMenu()
	{
		// Reconciles premium first so a purchase made or revoked elsewhere picks the right branch.
		CheckPrem();

		if(isPremium)
		{
			LevelSelectionManager.Instance.SwitchHC();
		}
		else
		{
			LaunchPurchaseFlowPrem();
		}
	}

	public void LaunchPurchaseFlowPrem()
	{
		EventManager.Instance.OnMoneyFlow("LaunchPurchaseFlow");

		// Three states: still connecting shows a wait message, not connected or purchasing
		// unavailable offers a reconnect, and only a ready service starts the purchase.
		if(tryToConnect)
		{
			if(!msgshown)
			{
				msgshown = true;

				
				var okPopUp = new MobileNativeMessage("Please wait", "Connection to billing service in progress.", "Close");
				EventManager.Instance.OnMoneyFlow("Connecting");
				okPopUp.OnComplete += OnMessageClosed;


			}
		}
		else if(!(UM_InAppPurchaseManager.Instance.IsInited) || UM_InAppPurchaseManager.Instance.IsInited && !UM_InAppPurchaseManager.Instance.IsPurchasingAvailable)
		{
			if(!msgshown)
			{
				msgshown = true;

				var nInt = new MobileNativeDialog("No connection", "Unable to proceed, billing service not connected.", "Reconnect", "Close");
				EventManager.Instance.OnMoneyFlow("No Connection");
				// Choosing Reconnect calls InitBilling again, whose callback reruns CheckPrem.
				nInt.OnComplete += OnNoConnectionDialogClose;
			}
		}
		else
		{
			PurchasePremium();
		}
	}

	public void PremInfoPopup()
	{
		if(!msgshown)
		{
			EventManager.Instance.OnMoneyFlow("DisplayInfoDialog");
			msgshown = true;
			var nInt = new MobileNativeDialog("Buy HARD MODE?", "The HARD MODE grants you access to the HARD version of the 180 levels and remove any ads left.", "Buy HARD MODE", "No thanks");
			nInt.OnComplete += OnPremInfoDialogClose;
		}
	}

	public void OnNoConnectionDialogClose(MNDialogResult result)
	{
		msgshown = false;
		switch(result)
		{

			case MNDialogResult.YES:

			InitBilling();

			break;

			case MNDialogResult.NO:
			
			break;

		}
	}

	public void OnPremInfoDialogClose(MNDialogResult result)
	{
		msgshown = false;
		switch(result)
		{

			case MNDialogResult.YES:
			// Accepting the info dialog goes through the same connection checks as a direct
			// purchase.
			LaunchPurchaseFlowPrem();

			break;
			case MNDialogResult.NO:
			EventManager.Instance.OnMoneyFlow("CloseInfoDialog");
			break;

		}
	}


	public void PurchasePremium()
	{
		if(!msgshown)
		{
			EventManager.Instance.OnMoneyFlow("StartSingleActionBuy");
			msgshown = true;
			// Subscribed per purchase and removed in the handler, so repeated purchases do not
			// stack callbacks.
			UM_InAppPurchaseManager.OnPurchaseFlowFinishedAction += OnPurchaseFlowFinishedAction;
			UM_InAppPurchaseManager.Instance.Purchase(product.id);
		}
	}

	public void CheckPrem()
	{
		// Clears premium in memory only; the checks below still run and can restore it through
		// UnlockPrem if the store reports the product bought.
		if(cheat)
		{
			isPremium = false;
			CheckUI();
			LevelSelectionManager.Instance.CheckAdsLeftText(isPremium);
		}

		// If the store is ready and reports no purchase, local premium is revoked and saved as
		// false, so the later checks see it already cleared.
		if(UM_InAppPurchaseManager.Instance.IsInited)
		{
			if(!UM_InAppPurchaseManager.Instance.IsProductPurchased("Premium"))
			{
				if(isPremium)
				{
					isPremium = false;
					ObscuredPrefs.SetBool(PremiumKey + ObscuredPrefs.GetString(keyKey), false);
					LevelSelectionManager.Instance.RegenerateUI();
					var popUp = new MobileNativeMessage("Purchase error", "This error should not appear unless your purchase was canceled. If it's was not the case, please contact us.", "Close");
					EventManager.Instance.OnMoneyFlow("NoPurchase");
					CheckUI();
				LevelSelectionManager.Instance.CheckAdsLeftText(isPremium);
					
				}
			}
		}

		// A premium state in memory with no true flag under the current key is revoked; this is
		// the path taken when the key code or flag no longer matches.
		if(!ObscuredPrefs.GetBool(PremiumKey + ObscuredPrefs.GetString(keyKey)) && isPremium)
		{
			
			isPremium = false;
			ObscuredPrefs.SetBool(PremiumKey + ObscuredPrefs.GetString(keyKey), false);
			LevelSelectionManager.Instance.RegenerateUI();
			var popUp = new MobileNativeMessage("Purchase error", "This error should not appear unless you pirated the game. If you are not guilty of anything, there is something very wrong with the save system. Try to RESTORE your purchase in the Option Menu.", "Close");
			EventManager.Instance.OnMoneyFlow("Pirate");
			CheckUI();
				LevelSelectionManager.Instance.CheckAdsLeftText(isPremium);
		}
		
		// Only a connected store that reports the product bought can grant premium here.
		if(UM_InAppPurchaseManager.Instance.IsInited && UM_InAppPurchaseManager.Instance.IsProductPurchased("Premium") && !isPremium)
		{
				UnlockPrem();
		}
	}

	//PURCHASE FLOW
	void OnPurchaseFlowFinishedAction(UM_PurchaseResult result)
	{
		// Clears the popup gate and unsubscribes before handling the result, so a failed purchase
		// can be retried.
		msgshown = false;
		UM_InAppPurchaseManager.OnPurchaseFlowFinishedAction -= OnPurchaseFlowFinishedAction; 
		if(result.isSuccess) {

			UnlockPrem();
				
			EventManager.Instance.Purchase();

			StartCoroutine(BuyCinematic());
		}
		else {
			EventManager.Instance.OnMoneyFlow("PurchaseFailed");
		} 
		
		
	}

	IEnumerator BuyCinematic()
	{
		// Blocks taps and switches to loading mode while the camera and music move to world 0; the
		// two waits let a frame render and the scroll settle before the hard mode is switched on.
		GameObject.Find("BlockTaps").GetComponent<UnityEngine.UI.Image>().enabled = true;
		GameManager.Instance.GameMode = GameManager.GameModes.Loading;
		LevelSelectionManager.Instance.ScrollWorldLoading(0);

		MainMenu.Instance.firstTime = false;
		LevelSelectionManager.Instance.SetWorldIndex(0);

		yield return new WaitForEndOfFrame();
		yield return new WaitForSeconds(0.5f);

		AudioManager.Instance.LoadMusic(true, LevelSelectionManager.Instance.GetWorldIndex(), 0, 0.1f);
		CameraManager.Instance.SetCameraPos(GameParameters.Instance.LevelSelection.position);
		LevelSelectionManager.Instance.ForceSetChapCinematic(0);

		yield return new WaitForSeconds(1.0f);

		LevelSelectionManager.Instance.SwitchHC();

		GameManager.Instance.GameMode = GameManager.GameModes.LevelSelection;
		GameObject.Find("BlockTaps").GetComponent<UnityEngine.UI.Image>().enabled = false;
	}

	void UnlockPrem()
	{
		
		// Premium comes from the store's answer, not from the caller, so a call with no recorded
		// purchase stores false.
		isPremium = UM_InAppPurchaseManager.Instance.IsProductPurchased("Premium");



		// A fresh code on every unlock changes the premium key; the flag is then written under the
		// new key, and flags under older keys are no longer read.
		ObscuredPrefs.SetString(keyKey, GenerateCode());

		ObscuredPrefs.SetBool(PremiumKey + ObscuredPrefs.GetString(keyKey), isPremium);


		LevelSelectionManager.Instance.RegenerateUI();
		string pleasedontCheatShesCrying = "please, it's embarrassing. Also";
		pleasedontCheatShesCrying += " sometimes, I dream of code obfuscation, but don't implement it because I like pirates anyway.";
		CheckUI();
		LevelSelectionManager.Instance.CheckAdsLeftText(isPremium);
	}

	string GenerateCode()
	{
		// Draws 28 characters from the 62 listed. limit is 256 - 256 % 62 = 248, so bytes 248 to
		// 255 are drawn again and each character has 4 byte values; e.g. byte 70 gives 70 % 62 =
		// 8, which is 'I'.
		int size = 28;
		string pass = string.Empty;
		char[] chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789".ToCharArray();
		byte[] buffer = new byte[1];
		int limit = 256 - 256 % chars.Length;
		using(var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
		{
			while(pass.Length < size)
			{
				rng.GetBytes(buffer);
				if(buffer[0] >= limit)
					continue;
				pass += chars[buffer[0] % chars.Length];
			}
		}
		return pass;
	}

	#endregion
	//#############################################################################

	public void InitPrefs()
	{
		// Rebuilds every in-memory array from prefs, so it is also the reload step after
		// ResetProgression; ohlala must be set before the ad keys are read.
		ohlala = youHaveNothingToDoHere + pleaseCloseYourIDE + sadFaceEmoji;

		normalProgress = new ObscuredInt[3];
		hardProgress = new ObscuredInt[3];

		normalSkipped = new List<ObscuredInt>[3];
		hardSkipped = new List<ObscuredInt>[3];

		ads = new BoolList[3];

		isPremium = ObscuredPrefs.GetBool(PremiumKey + ObscuredPrefs.GetString(keyKey));

		for(int i = 0; i < ads.Length; i++) //WORLD TYPES
		{
			ads[i] = new BoolList();
			ads[i].l = new List<ObscuredBool>();
			for(int j = 0; j < 5; j++) //5 ads per world type
			{
				// Without ad support every slot counts as unlocked; with it, world 0 slots 0 and 1
				// are always unlocked and the rest come from prefs, or false once cheat is set.
				if(!Advertisement.isSupported)
				{
					ads[i].l.Add(true);
				}
				else
				{
					if(j == 0 && i == 0 || j == 1 && i == 0) //spawn the two special levels
						ads[i].l.Add(true);
					else
						ads[i].l.Add(cheat ? false : ObscuredPrefs.GetBool(adKeys[i] + j.ToString() + ohlala));
				}
				
			}
		}
		
		for(int i = 0; i < normalSkipped.Length; i++)
		{
			normalSkipped[i] = new List<ObscuredInt>();
			string si = ObscuredPrefs.GetString(normalSkippedKeys[i]);

			// An empty stored string yields a single empty entry, which the loop skips, so the
			// list stays empty; int.Parse throws on a non-numeric entry.
			string[] separator = new string[] { string.Empty };
			if(si.Length > 0)
			{
				separator = si.Split(';');
			}

			for(int j = 0; j < separator.Length; j++)
			{
				if(separator[j] != string.Empty)
				{
					normalSkipped[i].Add(int.Parse(separator[j]));
				}
			}
		}

		for(int i = 0; i < hardSkipped.Length; i++)
		{
			hardSkipped[i] = new List<ObscuredInt>();
			string si = ObscuredPrefs.GetString(hardSkippedKeys[i]);

			string[] separator = new string[] { string.Empty };
			if(si.Length > 0)
			{
				separator = si.Split(';');
			}

			for(int j = 0; j < separator.Length; j++)
			{
				if(separator[j] != string.Empty)
				{
					hardSkipped[i].Add(int.Parse(separator[j]));
				}
			}
		}

		// When all three worlds read 0, zeros are written and saved for each, so the keys exist
		// even on a first run.
		if(ObscuredPrefs.GetInt(normalProgressKeys[0]) == 0 && ObscuredPrefs.GetInt(normalProgressKeys[1]) == 0 && ObscuredPrefs.GetInt(normalProgressKeys[2]) == 0)
		{
			SetWorldProgress(0, 0, false);
			SetWorldProgress(1, 0, false);
			SetWorldProgress(2, 0, false);
		}

		if(ObscuredPrefs.GetInt(hardProgressKeys[0]) == 0 && ObscuredPrefs.GetInt(hardProgressKeys[1]) == 0 && ObscuredPrefs.GetInt(hardProgressKeys[2]) == 0)
		{
			SetWorldProgress(0, 0, true);
			SetWorldProgress(1, 0, true);
			SetWorldProgress(2, 0, true);
		}

		// Stored as world + 1 by SetLastWorld, so a missing key reads as 0 and world 0 reads as 1.
		lastWorld = ObscuredPrefs.GetInt(lastWorldKey);
	}


	/// <summary>
	/// Updates memory and prefs together and saves at once; w must be 0 to 2.
	/// </summary>
	public void SetWorldProgress(int w, int lv, bool h)
	{
		if(!h)
		{
			normalProgress[w] = lv;
			ObscuredPrefs.SetInt(normalProgressKeys[w], lv);
		}
		else
		{
			hardProgress[w] = lv;
			ObscuredPrefs.SetInt(hardProgressKeys[w], lv);
		}
		ObscuredPrefs.Save();
	}

	public void UnlockAdLevel(int world, ObscuredInt level)
	{
		// level indexes the world's 5 slots, so it must be 0 to 4; the unlock is saved at once
		// under the same key InitPrefs reads.
		ads[world].l[level] = true;
		string bv = adKeys[world] + level + ohlala;
		ObscuredPrefs.SetBool(bv, true);
		LevelSelectionManager.Instance.CheckAdsLeftText(isPremium);
	}

	public bool IsAdUnlocked(int world, ObscuredInt level)
	{
		return ads[world].l[level];
	}
	public int GetNumberOfAdsWatched()
	{
		// Counts slots still false across all worlds, i.e. ads not yet unlocked; returns 0 at once
		// when ads are not supported.
		int d = 0;
		for(int i = 0; i < ads.Length; i++)
		{
			if(!Advertisement.isSupported)
				return 0;
			for(int j = 0; j < ads[i].l.Count; j++)
			{
				if(!ads[i].l[j])
					d ++;
			}
		}
		return d;
	}

	public void UpdateSkippedLevel(bool add, int world, int level, bool hard)
	{
		if(add)
		{
			// Adding does not check for duplicates, and Remove drops only the first match.
			if(hard)
				hardSkipped[world].Add(level);
			else
				normalSkipped[world].Add(level);
		}
		else
		{
			if(hard)
				hardSkipped[world].Remove(level);
			else
				normalSkipped[world].Remove(level);
		}
		// Rebuilds the whole world's string from the list, e.g. [3, 7] gives "3;7" and an empty
		// list gives an empty string.
		string av = string.Empty;
		for(int i = 0; i < (hard ? hardSkipped[world].Count : normalSkipped[world].Count); i++)
		{
			av = av + (hard ? hardSkipped[world][i].ToString() : normalSkipped[world][i].ToString()) +
			(i == (hard ? hardSkipped[world].Count : normalSkipped[world].Count) - 1 ? string.Empty : ";");
		}
		ObscuredPrefs.SetString(hard ? hardSkippedKeys[world] : normalSkippedKeys[world], av);
	}


	public bool IsAboveProgress(int world, int level, bool hard)
	{
		// True only when level is past stored progress; with progress 4, level 5 is above and
		// level 4 is not.
		if(!hard)
		{
			if(normalProgress[world] < level)
			{
				return true;
			}
			return false;
		}
		else
		{
			if(hardProgress[world] < level)
			{
				return true;
			}
			return false;
		}
	}


	public void SetLastWorld(int world)
	{
		// Saved one higher so a stored 0 means no world was saved.
		lastWorld = world + 1;
		ObscuredPrefs.SetInt(lastWorldKey, lastWorld);
		ObscuredPrefs.Save();
	}

	public void LoadWorldProgress()
	{
		for(int i = 0; i < normalProgressKeys.Length; i++)
		{
			// Reloads progress after InitPrefs may have written zeros for a first run.
			normalProgress[i] = ObscuredPrefs.GetInt(normalProgressKeys[i]);
		}
		for(int i = 0; i < normalProgressKeys.Length; i++)
		{
			hardProgress[i] = ObscuredPrefs.GetInt(hardProgressKeys[i]);
		}
	}

	public void ResetPrefs()
	{
		// Asks for confirmation first; the reset runs only from the dialog's Yes result.
		if(!msgshown)
		{
			msgshown = true;
			var resetDialog = new MobileNativeDialog("Reset progression?", "Do you really which to reset your progression?", "Yes", "No");
			resetDialog.OnComplete += OnResetDialogClose;



			
		}
	}



	void OnResetDialogClose(MNDialogResult result)
	{
		msgshown = false;
		switch(result)
		{
			case MNDialogResult.YES:
			ResetProgression();
			
			break;
			case MNDialogResult.NO:
			
			break;
		}
	}

	void ResetProgression()
	{
		// This key lives in plain PlayerPrefs, unlike the rest, which use ObscuredPrefs.
		PlayerPrefs.DeleteKey("didSlowMo");

		for(int i = 0; i < normalProgressKeys.Length; i++)
		{
			ObscuredPrefs.SetInt(normalProgressKeys[i], 0);
		}
		for(int i = 0; i < normalProgressKeys.Length; i++)
		{
			ObscuredPrefs.SetInt(hardProgressKeys[i], 0);
		}
		for(int i = 0; i < normalSkipped.Length; i++)
		{
			ObscuredPrefs.SetString(normalSkippedKeys[i], string.Empty);
		}
		for(int i = 0; i < hardSkipped.Length; i++)
		{
			ObscuredPrefs.SetString(hardSkippedKeys[i], string.Empty);
		}

		// Only progress and skipped keys are cleared; InitPrefs re-reads ad slots and premium from
		// prefs, so those survive a reset.
		InitPrefs();
		LoadWorldProgress();

		LevelSelectionManager.Instance.RegenerateUI();
		LevelSelectionManager.Instance.CheckAdsLeftText(isPremium);
	}



	#region extra
	public void RestorePurchase()
	{
		// Restores when connected and unlocks if the store then reports the product; when not
		// connected, InitBilling starts a connect whose callback runs CheckPrem.
		if(UM_InAppPurchaseManager.Instance.IsInited)
			UM_InAppPurchaseManager.Instance.RestorePurchases();

		if(UM_InAppPurchaseManager.Instance.IsInited && UM_InAppPurchaseManager.Instance.IsProductPurchased("Premium"))
			UnlockPrem();

		if(!(UM_InAppPurchaseManager.Instance.IsInited))
			InitBilling();
	}
#endregion

	#region
			//ADS
			public void ShowAd(int wl, bool backAfterAd = false)
			{
				// With ads supported but not initialized, taps are unblocked and an error dialog
				// offers a support mail; the early return happens only when that dialog opens.
				if(!Advertisement.isInitialized && Advertisement.isSupported)
				{
					GameObject.Find("BlockTaps").GetComponent<UnityEngine.UI.Image>().enabled = false;
					if(!msgshown)
					{
						msgshown = true;
						var l = new MobileNativeDialog("Ad service not initialized", "This error is quite unexpected. Please contact us at support@studio.example.", "Send a mail", "Close");
						l.OnComplete += OnAdErrorDialogClose;
						return;
					}
				}
				
				// adLevel is stored before showing so the result callback knows which slot to
				// unlock; a ready ad that is already showing is ignored.
				if(Advertisement.IsReady("rewardedVideo") && !Advertisement.isShowing)
				{
					adLevel = wl;
					ShowOptions options;
					if(backAfterAd)
						options = new ShowOptions { resultCallback = OnAdShownBackToLevel };
					else
						options = new ShowOptions { resultCallback = OnAdShown };

					Advertisement.Show("rewardedVideo", options);
				}
				else if(!Advertisement.IsReady("rewardedVideo"))
				{
					GameObject.Find("BlockTaps").GetComponent<UnityEngine.UI.Image>().enabled = false;
					if(!msgshown)
					{
						msgshown = true;
						var M = new MobileNativeMessage("Ad not loaded", "The ad failed to load. Please check your internet connection and restart the game.", "Close");
						M.OnComplete += OnMessageClosed;
					}
				}

			}

		void OnMessageClosed()
		{
			
			msgshown = false;
		}

		void OnAdErrorDialogClose(MNDialogResult result)
		{
			EventManager.Instance.IssueWithAds();
			msgshown = false;
			switch(result)
			{

				case MNDialogResult.YES:
				// Subject and body are escaped so the diagnostic text from GetInfos survives
				// inside the mailto URL.
				Application.OpenURL("mailto:support@studio.example?subject=" + System.Uri.EscapeDataString("Issue with Ad Service on PELRERIX 2") + "&body=" + System.Uri.EscapeDataString("<please describe how the issue appeared>\n\n" + GetInfos()));

				break;

				case MNDialogResult.NO:
				
				break;

			}
			LevelSelectionManager.Instance.CheckAdsLeftText(isPremium);
		}


			public string GetInfos()
			{
				// Diagnostic text of billing and ad service states plus the device model, used as
				// the mail body.
				return "Connected to Billing Service :" + UM_InAppPurchaseManager.Instance.IsInited +
				"\nBilling availability :" + UM_InAppPurchaseManager.Instance.IsPurchasingAvailable +
				"\nConnected to Ad Service :" + Advertisement.isInitialized +
				"\nAds availability :" + Advertisement.isSupported
				+ "\nDevice model :" + SystemInfo.deviceModel;
			}




			//---------------------------------END--------------------------------------------------
			void OnAdShown(ShowResult result)
			{
				// Only a finished ad unlocks the slot for the current world; a failed ad shows a
				// message and a skipped ad changes nothing, while the ads text is refreshed in
				// every case.
				switch(result)
				{
					case ShowResult.Finished:
						UnlockAdLevel(LevelSelectionManager.Instance.GetWorldIndex(), adLevel);
						LevelSelectionManager.Instance.RegenerateOnlyAtWorld(false, adLevel, true);

					break;
					case ShowResult.Failed:
						MobileNativeMessage f = new MobileNativeMessage("Failed",
							"The ad failed to be shown. Please check your internet connection and try again (or restart the game).",
							"Close");
					break;
				}
				LevelSelectionManager.Instance.CheckAdsLeftText(isPremium);
			}

			void OnAdShownBackToLevel(ShowResult result)
			{
				// Skipped and failed ads return to level selection with taps unblocked; a finished
				// ad unlocks the slot and starts the next level.
				switch(result)
				{
					case ShowResult.Skipped:
						GameObject.Find("BlockTaps").GetComponent<UnityEngine.UI.Image>().enabled = false;
						GameManager.Instance.GameMode = GameManager.GameModes.LevelSelection;
					break;

					case ShowResult.Finished:
						UnlockAdLevel(LevelSelectionManager.Instance.GetWorldIndex(), adLevel);
						LevelSelectionManager.Instance.RegenerateOnlyAtWorld(false, adLevel, true);
						NextLevelManager.Instance.PlayAfterAd();

					break;
					case ShowResult.Failed:
						var f = new MobileNativeMessage("Failed",
							"The ad failed to be shown. Please check your internet connection and try again (or restart the game).",
							"Close");
						GameObject.Find("BlockTaps").GetComponent<UnityEngine.UI.Image>().enabled = false;
						GameManager.Instance.GameMode = GameManager.GameModes.LevelSelection;
					break;
				}
				// Runs after every result, along with the ads text refresh.
				ColorManager.Instance.ChangeColors();
				LevelSelectionManager.Instance.CheckAdsLeftText(isPremium);
			}

								#endregion
}
