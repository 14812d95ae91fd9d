/*
 * Drives the options menu, the main-menu purchase and sign-in buttons, and the mail and website
 * links through the scripted Driver, then checks the results in several places: SaveManager's
 * private fields read by name, the scene's objects, and the engine log. The helpers unwrap
 * obscured stored values into plain bools and ints before any comparison. Several tests call Boot
 * to restart the game and check that state was saved and read back. Tests that need premium first
 * mark the product purchased on the in-app purchase manager, because an unpaid purchase is
 * refused.
 */
using System.Linq;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Options, progress reset, purchases (premium, restore, hard mode), sign-in, analytics, links and mail.
public class OptionsTests : SceneTest
{
    static SaveManager SM => SaveManager.Instance;

    /// <summary>
    /// The field holds an obscured wrapper, so it is cast to ObscuredBool first and only then
    /// converted to a plain bool.
    /// </summary>
    static bool Premium => (bool)(ObscuredBool)Driver.Get(SM, "isPremium");

    // Progress, skipped levels and last world of world 1 in normal mode.
    static int Progress => ((ObscuredInt[])Driver.Get(SM, "normalProgress"))[0];

    /// <summary>
    /// Element 0 of the per-world array is world 1's list. Each obscured entry is unwrapped so a
    /// test can compare it against a plain array such as { 0 }.
    /// </summary>
    static int[] SkippedLevels => ((List<ObscuredInt>[])Driver.Get(SM, "normalSkipped"))[0].Select(v => (int)v).ToArray();

    /// <summary>
    /// Only for option fields stored as plain bools. The unboxing cast throws if the field holds
    /// anything else, such as an obscured value.
    /// </summary>
    static bool Option(string field)
    {
        return (bool)Driver.Get(SM, field);
    }

    // The switch's inner image is shown when it is on and faded out when it is off.
    static bool ShowsOn(string switchName)
    {
        // Any alpha at or below 0.99, including a partly faded image, reads as off.
        return GameObject.Find(switchName).transform.GetChild(0).GetComponent<Image>().color.a > 0.99f;
    }

    static bool LogHas(string text)
    {
        // Matches a substring against every log line since start, so a message from an earlier
        // step of the same test also counts.
        return EngineHost.Log.Any(l => l.Contains(text));
    }

    /// <summary>
    /// Only lines beginning exactly with "Error: " count. RuleTests checks the looser prefix
    /// "Error".
    /// </summary>
    static bool NoErrors => !EngineHost.Log.Any(l => l.StartsWith("Error: "));

    // Taps a menu button and says whether the click sound played while its action ran.
    static bool TapPlaysClick(string button)
    {
        // The sources are gathered before the tap, so a source created afterwards is not in this
        // array and is never watched.
        AudioSource[] sfx = GameObject.Find("SFXContainer").GetComponentsInChildren<AudioSource>();
        Driver.Tap(button);
        bool played = false;
        // Samples 30 single frames and ORs the results, because a short click can start and stop
        // between any two checks.
        for (int i = 0; i < 30; i++)
        {
            Driver.Frames(1);
            played |= sfx.Any(s => s.isPlaying && s.clip == AudioManager.Instance.Button);
        }
        return played;
    }

    static void Options()
    {
        Driver.Tap("OptionsBtn");
        Driver.Seconds(1);
        // Fails at once if, after a second, the menu transition has not reached OptionMenu.
        Assert.Equal(GameManager.GameModes.OptionMenu, Mode);
    }

    static LevelBtn LevelButton(string name)
    {
        return GameObject.Find(name).GetComponent<LevelBtn>();
    }

    static bool Skipped(string levelButton)
    {
        // Reads the level button's own skipped flag, which is kept apart from the saved list that
        // SkippedLevels reads.
        return (bool)(ObscuredBool)Driver.Get(LevelButton(levelButton), "skipped");
    }

    // Skips the first level of world 1 by playing the second, then comes back to the main menu.
    static void SkipFirstLevel()
    {
        Driver.Swipe("right");
        Driver.Seconds(1);
        Driver.Tap("M1C1L02");
        Driver.Seconds(3);
        // The first Back leaves the level, the second leaves level selection.
        Driver.Back();
        Driver.Seconds(1);
        Driver.Back();
        Driver.Seconds(1);
    }

    [Fact]
    public void OptionSwitchesActShowTheirStateAndStayAfterARestart()
    {
        Assert.True(TapPlaysClick("OptionsBtn"));
        Driver.Seconds(1);
        // Each switch is clicked once. The asserts below give the state this should produce:
        // antialiasing on, vsync off, hints on, sound and music off.
        foreach (string s in new[] { "AASwitch", "VSYNCSwitch", "HINTSwitch", "SFXSwitch", "MUSICSwitch" })
        {
            Driver.Click(s);
        }
        Driver.Seconds(0.5f);
        // Pass 0 checks the state right after the clicks. Pass 1 checks the same state after Boot
        // has restarted the game, which shows the options were saved and applied on load.
        for (int boot = 0; boot < 2; boot++)
        {
            Assert.True(Camera.main.GetComponent<FXAA>().enabled);
            Assert.Equal(0, QualitySettings.vSyncCount);
            Assert.True(Option("useHints") && (bool)Driver.Get(HintManager.Instance, "alreadyAsked"));
            Assert.False(AudioManager.Instance.transform.Find("MusicContainer").gameObject.activeSelf);
            Assert.Equal(new[] { true, false, true, false, false },
                new[] { "AASwitch", "VSYNCSwitch", "HINTSwitch", "SFXSwitch", "MUSICSwitch" }.Select(ShowsOn).ToArray());
            Driver.Back();
            Driver.Seconds(1);
            // Sound effects are now off, so tapping Options again must play no click.
            Assert.False(TapPlaysClick("OptionsBtn"));
            Boot();
            Options();
        }
        Assert.True(NoErrors);
    }

    [Fact]
    public void ResetProgressionAsksAndClearsProgressAndSkipsOnlyOnYes()
    {
        SkipFirstLevel();
        Options();
        Driver.Click("ResetBtn");
        // The dialog stays pending until Driver.Answer. Answering no must leave progress at 1 and
        // the skip in place.
        Assert.StartsWith("Reset progression?", NativeDialogHost.Pending);
        Driver.Answer(false);
        Assert.Equal(1, Progress);
        Assert.True(Skipped("M1C1L01"));

        Driver.Click("ResetBtn");
        Driver.Answer(true);
        Assert.Equal(0, Progress);
        Assert.Empty(SkippedLevels);
        Assert.False(Skipped("M1C1L01"));
        // The pattern "is true" passes only for a boxed plain bool true. An obscured value or null
        // fails the check instead of throwing.
        Assert.True(Driver.Get(LevelButton("M1C1L01"), "isLastUnlocked") is true);
        // Restarting proves the reset reached storage and not only the in-memory state.
        Boot();
        Assert.Equal(0, Progress);
        Assert.Empty(SkippedLevels);
    }

    [Fact]
    public void ProgressAndSkippedLevelsAreReadBackAfterARestart()
    {
        SkipFirstLevel();
        Boot();
        Assert.Equal(1, Progress);
        // Progress 1 with skipped index 0 means the second level was reached while the first was
        // skipped.
        Assert.Equal(new[] { 0 }, SkippedLevels);
        Assert.True(Skipped("M1C1L01"));
    }

    [Fact]
    public void RestorePurchaseAsksBillingAgain()
    {
        Options();
        Driver.Click("RestoreBtn");
        // Restoring with nothing bought grants nothing. After the product is marked bought,
        // restoring grants premium but neither opens the premium UI nor turns on hard mode.
        Assert.False(Premium);
        UM_InAppPurchaseManager.Instance.TestMarkPurchased("Premium");
        Driver.Click("RestoreBtn");
        Assert.True(Premium);
        Assert.Null(GameObject.Find("PremiumUI"));
        Assert.False(LevelSelectionManager.Instance.hardMode);
    }

    [Fact]
    public void PremiumIsRefusedUnpaidBoughtWhenPaidAndTakenBackWhenBillingDoesNotConfirmIt()
    {
        Driver.Tap("PremiumInfoBtn");
        Driver.Seconds(0.5f);
        Assert.StartsWith("Buy HARD MODE?", NativeDialogHost.Pending);
        Driver.Answer(true);
        Driver.Seconds(0.5f);
        // Answering yes without a purchase only logs PurchaseFailed.
        Assert.True(LogHas("MoneyFlow:PurchaseFailed"));
        Assert.False(Premium);
        Assert.False(LevelSelectionManager.Instance.hardMode);

        UM_InAppPurchaseManager.Instance.TestMarkPurchased("Premium");
        Driver.Tap("PremiumBtn");
        Driver.Seconds(0.5f);
        Assert.True(Premium);
        // A paid purchase goes through Loading behind a full-screen tap blocker, then lands on
        // level selection in hard mode with the blocker lifted.
        Assert.Equal(GameManager.GameModes.Loading, Mode);
        Assert.True(GameObject.Find("BlockTaps").GetComponent<Image>().enabled);
        Driver.Seconds(2);
        Assert.Equal(GameManager.GameModes.LevelSelection, Mode);
        Assert.True(LevelSelectionManager.Instance.hardMode);
        Assert.False(GameObject.Find("BlockTaps").GetComponent<Image>().enabled);
        Assert.True(LogHas("Analytics: transaction Premium"));

        // Per the test's name, billing no longer confirms the purchase at start. The game
        // therefore shows a purchase error, takes premium back and brings the info button back.
        Boot();
        Assert.StartsWith("Purchase error", NativeDialogHost.Pending);
        Assert.False(Premium);
        Assert.NotNull(GameObject.Find("PremiumInfoBtn"));
        Assert.True(NoErrors);
    }

    [Fact]
    public void PremiumButtonSwitchesPremiumPlayersBetweenNormalAndHardMode()
    {
        UM_InAppPurchaseManager.Instance.TestMarkPurchased("Premium");
        Options();
        Driver.Click("RestoreBtn");
        Driver.Back();
        Driver.Seconds(1);
        // With i at 0 the tap enters hard mode and with i at 1 it leaves it. Each time the other
        // mode's level buttons (hard ones carry the H prefix) must be gone, no ads counter may be
        // shown, and the background must come from the matching palette at the current colour
        // index.
        for (int i = 0; i < 2; i++)
        {
            bool hard = i == 0;
            Driver.Tap("PremiumBtn");
            Driver.Seconds(0.5f);
            Assert.Equal(hard, LevelSelectionManager.Instance.hardMode);
            Assert.NotNull(GameObject.Find(hard ? "HM1C1L01" : "M1C1L01"));
            Assert.Null(GameObject.Find(hard ? "M1C1L01" : "HM1C1L01"));
            Assert.Null(GameObject.Find("AdsLeftText"));
            ColorManager cm = ColorManager.Instance;
            Assert.Equal((hard ? cm.HColors : cm.Colors)[cm.GetColorIndex()].BackGround, cm.CurrentBG);
        }
    }

    [Fact]
    public void PremiumInfoDialogAsksOnceAndNoBuysNothing()
    {
        Driver.Tap("PremiumInfoBtn");
        Driver.Seconds(0.5f);
        // A second tap while the dialog is pending must not queue another dialog, since a single
        // "no" answer leaves nothing pending. Tapping again later opens a fresh dialog.
        Driver.Tap("PremiumInfoBtn");
        Driver.Seconds(0.5f);
        Driver.Answer(false);
        Assert.Null(NativeDialogHost.Pending);
        Assert.True(LogHas("MoneyFlow:CloseInfoDialog"));
        Assert.False(LogHas("Billing: purchase"));
        Driver.Tap("PremiumInfoBtn");
        Driver.Seconds(0.5f);
        Assert.StartsWith("Buy HARD MODE?", NativeDialogHost.Pending);
    }

    [Fact]
    public void AchievementsButtonSignsInShowsTheListAndSignsInAgainAtStart()
    {
        Driver.Tap("AchievementsBtn");
        Driver.Seconds(0.5f);
        Assert.True(UM_GameServiceManager.Instance.IsConnected);
        // The log shows an empty achievement list, and the outline uses the Solid material. After
        // Boot both the connection and the material return without a tap.
        Assert.True(LogHas("Achievements (0): none"));
        Assert.Same(GameParameters.Instance.Solid, GameObject.Find("AchivementOutline").GetComponent<Image>().material);
        Boot();
        Assert.True(UM_GameServiceManager.Instance.IsConnected);
        Assert.Same(GameParameters.Instance.Solid, GameObject.Find("AchivementOutline").GetComponent<Image>().material);
    }

    [Fact]
    public void LinksAndMailOpenTheAddressWithTheDeviceInformation()
    {
        Driver.Tap("MailBtn");
        Driver.Seconds(0.5f);
        // Single requires exactly one mailto open. The text is unescaped so the asserts can match
        // plain text.
        string mail = System.Uri.UnescapeDataString(EngineHost.Log.Single(l => l.StartsWith("OpenURL: mailto:")));
        Assert.StartsWith("OpenURL: mailto:contact@support.example?subject=Issue on ", mail);
        Assert.Contains("&body=<please describe how the issue appeared, or just say hello! >\n\n", mail);
        Assert.Contains("Connected to Billing Service :True\nBilling availability :True", mail);
        Assert.Contains("Device model :" + SystemInfo.deviceModel, mail);
        Driver.Tap("CreditsBtn");
        Driver.Seconds(1);
        Driver.Click("WebsiteBtn");
        // The website button logs its open as the very last line, with no dialog in between.
        Assert.Equal("OpenURL: https://studio.example", EngineHost.Log.Last());
    }
}
