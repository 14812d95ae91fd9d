/*
 * Plays levels through taps on level buttons and drags from the TouchZone, reading saved progress
 * and skips from SaveManager's private fields through Driver.Get. Until and UntilPlaying step
 * frames under a time limit, and UntilPlaying then asserts the level name and Game mode, so most
 * facts are a chain of taps, launches and waits. Advertisement.NextResult chooses how the next ad
 * ends, and AnAdNotWatched resets it in a finally block for later facts.
 */
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

// Levels played from the level-selection screen: wins, retries, skips, chapter ads, worlds, paths.
public class LevelTests : SceneTest
{
    static SaveManager Save => SaveManager.Instance;
    static string Level => LevelObjectsManager.Instance.LevelName;
    /// <summary>
    /// normalProgress holds one ObscuredInt per world, indexed by w; normalSkipped likewise holds
    /// one list of skipped level positions per world.
    /// </summary>
    static int Progress(int w) => ((ObscuredInt[])Driver.Get(Save, "normalProgress"))[w];
    static List<ObscuredInt> Skipped(int w) => ((List<ObscuredInt>[])Driver.Get(Save, "normalSkipped"))[w];
    static GameObject Ball => GameManager.Instance.Balls[0];

    static void Until(System.Func<bool> done, float seconds)
    {
        // done is checked before each frame, so nothing runs when it already holds; at most
        // seconds * 60 frames run, 600 for 10 seconds, and no assertion is made here.
        for (int i = 0; i < seconds * 60 && !done(); i++)
        {
            Driver.Frames(1);
        }
    }

    // Runs until the level is in play with its balls collected.
    static void UntilPlaying(string level)
    {
        // Also waits for a collected ball, since Ball reads Balls[0].
        Until(() => Mode == GameManager.GameModes.Game && Level == level && GameManager.Instance.Balls.Count > 0, 10);
        Assert.Equal(level, Level);
        Assert.Equal(GameManager.GameModes.Game, Mode);
    }

    // A drag from the level's touch zone (straight up the screen by default).
    static void Launch(float dx = 0, float dy = 300)
    {
        Vector2 p = Driver.ScreenPos(GameObject.FindGameObjectWithTag("TouchZone"));
        Driver.Drag(p.x, p.y, p.x + dx, p.y + dy, 5);
    }

    static void OpenLevelSelection()
    {
        Driver.Swipe("right");
        Driver.Seconds(1);
        Assert.Equal(GameManager.GameModes.LevelSelection, Mode);
    }

    // Presses the second level (skipping the first) and wins it: the end of the first world.
    static void SkipToAndWinTheLastLevelOfWorldOne()
    {
        // Tapping M1C1L02 without winning M1C1L01 records position 0 of world 0 as skipped.
        Driver.Tap("M1C1L02");
        UntilPlaying("M1C1L02");
        Launch();
    }

    [Fact]
    public void FirstLevelIsWonByADragAndTheNextOneLoads()
    {
        GameAnalytics.Recorded.Clear();
        UnityEngine.Analytics.Analytics.Recorded.Clear();
        OpenLevelSelection();
        Driver.Tap("M1C1L01");
        UntilPlaying("M1C1L01");
        Launch();
        Driver.Seconds(1);
        // One second after the winning drag the game is Loading, and world 0's progress already
        // reads 1.
        Assert.Equal(GameManager.GameModes.Loading, Mode);
        Assert.Equal(1, Progress(0));
        Assert.Equal(1, (int)(ObscuredInt)Driver.Get(Save, "lastWorld"));
        Assert.Contains("design Levels:M1C1L01:Retries = 0", GameAnalytics.Recorded);
        Assert.Contains(UnityEngine.Analytics.Analytics.Recorded, e => e.StartsWith("custom Level Progression {positionName=M1L1"));
        UntilPlaying("M1C1L02");
    }

    [Fact]
    public void DoubleTapAfterTheLaunchRetriesTheLevel()
    {
        OpenLevelSelection();
        Driver.Tap("M1C1L01");
        UntilPlaying("M1C1L01");
        Launch(200, 0);
        // The sideways drag must have moved the ball first, or the reset to (0, -3, 0) below would
        // prove nothing.
        Assert.NotEqual(0f, Ball.transform.position.x);
        Driver.DoubleTap();
        Driver.Frames(2);
        Assert.Equal(new Vector3(0, -3, 0), Ball.transform.position);
        Assert.Equal(1, EventManager.Instance.Retries);
        Assert.Equal(1, PlayerPrefs.GetInt("dt"));
    }

    [Fact]
    public void PlayContinuesTheLastWorldAfterARestart()
    {
        // Both are written before Boot, so they must survive it for PLAY to start M2C1L01 on world
        // index 1.
        Save.UnlockAdLevel(1, 0);
        Save.SetLastWorld(1);
        Boot();
        Driver.Tap("PlayBtn");
        UntilPlaying("M2C1L01");
        Assert.Equal(1, LevelSelectionManager.Instance.GetWorldIndex());
    }

    [Fact]
    public void ASkipThenAWonWorldOpensTheNextWorldThroughItsAd()
    {
        OpenLevelSelection();
        Assert.False(Save.IsAdUnlocked(1, 0));
        SkipToAndWinTheLastLevelOfWorldOne();
        // Position 0 of world 0 is recorded as skipped and its button shows the Skip child.
        Assert.Equal(new List<ObscuredInt> { 0 }, Skipped(0));
        Assert.True(GameObject.Find("M1C1L01").transform.Find("Skip").gameObject.activeSelf);
        UntilPlaying("M2C1L01");
        Assert.Equal(2, Progress(0));
        Assert.True(Save.IsAdUnlocked(1, 0));
        Assert.False(GameObject.Find("BlockTaps").GetComponent<UnityEngine.UI.Image>().enabled);
    }

    [Fact]
    public void SkippingToAChaptersLastLevelAndWinningItPlaysTheNextChaptersAdThenItsFirstLevel()
    {
        OpenLevelSelection();
        SkipToAndWinTheLastLevelOfWorldOne();
        UntilPlaying("M2C1L01");
        Driver.Back();
        Driver.Seconds(2);
        // Tapping the twelfth level skips the eleven before it, positions 0 to 10, so Skipped(1)
        // holds 11 entries.
        Driver.Tap("M2C1L12");
        UntilPlaying("M2C1L12");
        Assert.Equal(11, Skipped(1).Count);
        Assert.False(Save.IsAdUnlocked(1, 1));
        // Ad lines are counted before and after the win, so exactly one ad must show on the way to
        // M2C2L01.
        int ads = EngineHost.Log.Count(l => l.StartsWith("Ad: showing"));
        Launch();
        UntilPlaying("M2C2L01");
        Assert.Equal(ads + 1, EngineHost.Log.Count(l => l.StartsWith("Ad: showing")));
        Assert.True(Save.IsAdUnlocked(1, 1));
        Assert.Equal(6, ColorManager.Instance.GetColorIndex());
    }

    [Fact]
    public void SwipesScrollTheWorldsAndLeaveFromTheFirst()
    {
        OpenLevelSelection();
        Transform worlds = GameObject.Find("Worlds").transform;
        // Swipes right give world indices 1, 2, 2: the index stops at 2, and the Worlds container
        // ends at x = -24.
        for (int i = 1; i <= 3; i++)
        {
            Driver.Swipe("right");
            Driver.Seconds(1);
            Assert.Equal(System.Math.Min(i, 2), LevelSelectionManager.Instance.GetWorldIndex());
        }
        Assert.Equal(-24f, worlds.localPosition.x, 3);
        // Two swipes left return to world 0 at x = 0, and a third leaves level selection for the
        // main menu.
        Driver.Swipe("left");
        Driver.Swipe("left");
        Driver.Seconds(1);
        Assert.Equal(0f, worlds.localPosition.x, 3);
        Assert.Equal(GameManager.GameModes.LevelSelection, Mode);
        Driver.Swipe("left");
        Assert.Equal(GameManager.GameModes.MainMenu, Mode);
    }

    [Fact]
    public void EveryWorldAndModeLoadsItsLevel()
    {
        OpenLevelSelection();
        LevelSelectionManager lsm = LevelSelectionManager.Instance;
        foreach (bool hard in new[] { false, true })
        {
            for (int w = 0; w < lsm.GetNumberOfWorlds(); w++)
            {
                // Sets mode, world and level index directly and calls LoadLevel, so no button is
                // pressed; the expected name is H when hard, M, world plus one, then C1L01, so
                // hard with w = 1 gives HM2C1L01.
                lsm.hardMode = hard;
                lsm.SetWorldIndex(w);
                Assert.True(lsm.GetLentghOfCurrentWorld() > 0);
                LevelObjectsManager.Instance.SetLevelIndex(0);
                lsm.LoadLevel();
                UntilPlaying((hard ? "H" : "") + "M" + (w + 1) + "C1L01");
                Assert.NotNull(GameObject.FindGameObjectWithTag("Exit"));
                Assert.NotNull(GameObject.FindGameObjectWithTag("TouchZone"));
                Driver.Back();
            }
        }
        Assert.DoesNotContain(EngineHost.Log, l => l.StartsWith("Error: "));
    }

    [Fact]
    public void AClosedPositionPathGoesToItsPointAndBack()
    {
        OpenLevelSelection();
        Driver.Tap("M1C1L02");
        UntilPlaying("M1C1L02");
        Transform moving = GameObject.Find("S_Triangle Rectangle").transform;
        // Each flag uses |= so it stays set once seen, and each needs the one before: atPoint at y
        // 2.5, then rising through y 3 while y grows, then back at y 3.5, all within 180 frames.
        bool atPoint = false, rising = false, back = false;
        float y = moving.position.y;
        for (int i = 0; i < 60 * 3; i++)
        {
            Driver.Frames(1);
            Assert.Equal(2f, moving.position.x, 3);
            atPoint |= Mathf.Abs(moving.position.y - 2.5f) < 0.01f;
            rising |= atPoint && Mathf.Abs(moving.position.y - 3f) < 0.03f && moving.position.y > y;
            back |= rising && Mathf.Abs(moving.position.y - 3.5f) < 0.03f;
            y = moving.position.y;
        }
        Assert.True(atPoint && back);
    }

    // Rules of the level flow.

    [Fact]
    public void AnAdNotWatchedLeavesTheNextWorldClosed()
    {
        OpenLevelSelection();
        try
        {
            // A failed ad leads to a native dialog mentioning Failed; after answering it the game
            // stays in level selection, ad (1, 0) stays locked and tapping M2C1L01 does not start
            // it.
            Advertisement.NextResult = ShowResult.Failed;
            SkipToAndWinTheLastLevelOfWorldOne();
            Until(() => NativeDialogHost.Pending != null, 10);
            Assert.Contains("Failed", NativeDialogHost.Pending);
            Driver.Answer(true);
            Assert.Equal(GameManager.GameModes.LevelSelection, Mode);
            Assert.False(Save.IsAdUnlocked(1, 0));
            Assert.False(GameObject.Find("BlockTaps").GetComponent<UnityEngine.UI.Image>().enabled);
            Driver.Tap("M2C1L01");
            Driver.Seconds(1);
            Assert.Equal(GameManager.GameModes.LevelSelection, Mode);

            // A skipped ad also leaves ad (1, 0) locked, but shows no dialog.
            Advertisement.NextResult = ShowResult.Skipped;
            Driver.Swipe("left");
            Driver.Seconds(1);
            SkipToAndWinTheLastLevelOfWorldOne();
            Until(() => Mode == GameManager.GameModes.LevelSelection, 10);
            Driver.Seconds(1);
            Assert.Equal(GameManager.GameModes.LevelSelection, Mode);
            Assert.False(Save.IsAdUnlocked(1, 0));
            Assert.Null(NativeDialogHost.Pending);
        }
        finally
        {
            // NextResult is static, so it is reset here even when an assertion fails, giving later
            // facts finished ads.
            Advertisement.NextResult = ShowResult.Finished;
        }
    }

    [Fact]
    public void WinningASkippedLevelClearsItsSkipAndKeepsTheProgress()
    {
        OpenLevelSelection();
        Driver.Tap("M1C1L02");
        UntilPlaying("M1C1L02");
        Driver.Back();
        Driver.Seconds(1);
        Driver.Tap("M1C1L01");
        UntilPlaying("M1C1L01");
        Launch();
        Driver.Seconds(1);
        // Winning L01 after skipping it empties world 0's skip list and hides its Skip marker,
        // while progress stays at 1.
        Assert.Empty(Skipped(0));
        Assert.False(GameObject.Find("M1C1L01").transform.Find("Skip").gameObject.activeSelf);
        Assert.Equal(1, Progress(0));
    }

    [Fact]
    public void ADoubleTapBeforeTheLaunchDoesNotRetry()
    {
        OpenLevelSelection();
        Driver.Tap("M1C1L01");
        UntilPlaying("M1C1L01");
        GameObject ball = Ball;
        Driver.DoubleTap();
        Driver.Frames(2);
        // Ball is still the same object and no retry is counted, so a double tap before any launch
        // does nothing.
        Assert.Same(ball, Ball);
        Assert.Equal(0, EventManager.Instance.Retries);
    }
}
