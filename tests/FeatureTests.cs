/*
 * Drives the booted scene through Driver's taps, drags, swipes and frame steps, and reads
 * managers' private fields by name through F. The helpers chain: Play taps PlayBtn and waits for
 * Game mode, FinishLevel launches straight up and waits again, and LaunchAndRetry launches into
 * the walls and double taps. Each fact is a sequence of these calls followed by asserts on fields,
 * on-screen texts, analytics recorders and the track that Playing picks. Several facts call Boot
 * partway and check the same values afterwards, so those values must come back after Boot. Every
 * fact ends with NoErrors, which fails on any "Error: " line in EngineHost.Log.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Hints, stats, colours, music, rating and reporting, and the music pulse, driven through the scene.
public class FeatureTests : SceneTest
{
    /// <summary>
    /// Casts Driver.Get's result to T, so asking for the wrong type throws InvalidCastException
    /// rather than giving a default.
    /// </summary>
    static T F<T>(object target, string field)
    {
        return (T)Driver.Get(target, field);
    }

    /// <summary>
    /// Steps one frame at a time for at most 900 frames until Mode is Game, then always runs 0.3
    /// seconds more; it never fails by itself, so callers that need Game mode assert it or check
    /// the level name.
    /// </summary>
    static void WaitForGame()
    {
        for (int i = 0; i < 900 && Mode != GameManager.GameModes.Game; i++)
        {
            Driver.Frames(1);
        }
        Driver.Seconds(0.3f);
    }

    // From the main menu, PLAY opens the level the player is at.
    static void Play()
    {
        Driver.Tap("PlayBtn");
        WaitForGame();
    }

    // A drag from the first ball by (dx, dy) screen pixels.
    static void Launch(float dx, float dy, int frames = 3)
    {
        Vector2 p = Driver.ScreenPos(GameManager.Instance.Balls[0]);
        Driver.Drag(p.x, p.y, p.x + dx, p.y + dy, frames);
    }

    // Launches the ball sideways into the walls, then double taps to retry.
    static void LaunchAndRetry()
    {
        Launch(100, 0);
        // Five frames let the launch begin before the double tap, since a double tap with no
        // launch counts no retry.
        Driver.Frames(5);
        Driver.DoubleTap();
        Driver.Seconds(0.2f);
    }

    // Finishes the first level (its exit is straight above the ball) and waits for the next one.
    static void FinishLevel()
    {
        Launch(0, 100);
        Driver.Seconds(3);
        WaitForGame();
    }

    static string Text(string name)
    {
        return Driver.Find(name).GetComponent<Text>().text;
    }

    static string Playing()
    {
        // The first source under MusicContainer that is playing at a volume above 0.5 counts, so a
        // track fading below that volume is not reported; null when none qualifies.
        AudioSource s = GameObject.Find("MusicContainer").GetComponentsInChildren<AudioSource>().FirstOrDefault(a => a.isPlaying && a.volume > 0.5f);
        return s == null ? null : s.clip.name;
    }

    static bool NoErrors()
    {
        return !EngineHost.Log.Any(l => l.StartsWith("Error: "));
    }

    [Fact]
    public void TenthRetryAsksForHintsAndYesLightsTheHintLine()
    {
        Play();
        FinishLevel();
        Assert.Equal("M1C1L02", LevelObjectsManager.Instance.LevelName);
        HintManager hm = HintManager.Instance;
        Material line = GameObject.FindGameObjectWithTag("Hint").GetComponent<LineRenderer>().material;
        // Nine retries leave the hint panel closed and the tenth opens it, so the retry that asks
        // is exactly the tenth.
        for (int i = 0; i < 9; i++)
        {
            LaunchAndRetry();
        }
        Assert.False(F<bool>(hm, "panelActive"));
        LaunchAndRetry();
        Assert.True(F<bool>(hm, "panelActive"));
        Assert.True(F<GameObject>(hm, "help").activeInHierarchy);
        // The hint line stays at opacity 0 until the answer is yes; a second after the click it
        // reads 1 to three decimal places, and a further retry does not reopen the panel.
        Assert.Equal(0f, line.GetFloat("_Opacity"));
        Driver.Click("HintYesBtn");
        Driver.Seconds(1);
        Assert.False(F<bool>(hm, "panelActive"));
        Assert.Equal(1f, line.GetFloat("_Opacity"), 3);
        LaunchAndRetry();
        Assert.False(F<bool>(hm, "panelActive"));
        Assert.True(NoErrors());
    }

    [Fact]
    public void StatsScreenShowsSavedCountsAndTieredAchievementsUnlock()
    {
        // Cleared first so the Contains checks below see only achievements unlocked during this
        // fact.
        UM_GameServiceManager.Instance.UnlockedAchievements.Clear();
        Play();
        for (int i = 0; i < 10; i++)
        {
            LaunchAndRetry();
        }
        FinishLevel();
        Driver.Back();
        Driver.Back();
        Driver.Seconds(1);
        Driver.Tap("StatsBtn");
        Driver.Seconds(1.5f);
        Assert.Equal(GameManager.GameModes.StatsMenu, Mode);
        // Ten LaunchAndRetry calls give exactly ten retries; the winning launch in FinishLevel
        // adds none, while rebounds get only a lower bound and their exact figure is compared
        // after Boot.
        Assert.Equal("10", Text("retriesText"));
        Assert.True(int.Parse(Text("reboundsText")) >= 10);
        // Shown as a count, a bar and a second number: one level finished by FinishLevel and none
        // skipped.
        Assert.Equal("1|360", Text("finishedLevelsText"));
        Assert.Equal("0|360", Text("skippedLevelsText"));
        Assert.Contains("10_retries", UM_GameServiceManager.Instance.UnlockedAchievements);
        Assert.Contains("10_rebounds", UM_GameServiceManager.Instance.UnlockedAchievements);
        string rebounds = Text("reboundsText");
        Boot();
        Driver.Tap("StatsBtn");
        Driver.Seconds(1.5f);
        Assert.Equal("10", Text("retriesText"));
        Assert.Equal(rebounds, Text("reboundsText"));
        Assert.True(NoErrors());
    }

    static bool Near(Color a, Color b)
    {
        // Sums the absolute red, green and blue differences, ignoring alpha: (0.5, 0.5, 0.5)
        // against (0.505, 0.5, 0.5) sums to 0.005 and is near, against (0.505, 0.505, 0.505) sums
        // to 0.015 and is not.
        return Mathf.Abs(a.r - b.r) + Mathf.Abs(a.g - b.g) + Mathf.Abs(a.b - b.b) < 0.01f;
    }

    [Fact]
    public void EachWorldFadesInItsThemeAndTheLockKeepsItAcrossWorldsAndRestarts()
    {
        ColorManager cm = ColorManager.Instance;
        Assert.True(Near(cm.Colors[0].BackGround, Camera.main.backgroundColor));
        Assert.True(Near(cm.Colors[0].Foreground, cm.Mats[0].color));
        Driver.Swipe("right");
        Driver.Swipe("right");
        Driver.Frames(1);
        // One frame after the two swipes the background has not yet reached theme 5, which shows
        // it fades; one second later it has.
        Assert.False(Near(cm.Colors[5].BackGround, Camera.main.backgroundColor));
        Driver.Seconds(1);
        Assert.True(Near(cm.Colors[5].BackGround, Camera.main.backgroundColor));
        Driver.Back();
        Driver.Swipe("left");
        // With LockColorsBtn clicked, returning to world 0 keeps theme 5 instead of changing it,
        // and the same holds after Boot.
        Driver.Click("LockColorsBtn");
        Driver.Back();
        Driver.Swipe("right");
        Driver.Swipe("left");
        Driver.Seconds(1);
        Assert.Equal(0, LevelSelectionManager.Instance.GetWorldIndex());
        Assert.True(Near(cm.Colors[5].BackGround, Camera.main.backgroundColor));
        Boot();
        Assert.True(Near(ColorManager.Instance.Colors[5].BackGround, Camera.main.backgroundColor));
        Assert.True(NoErrors());
    }

    [Fact]
    public void WorldMusicStartsAtStartUpAndChangesWithTheWorld()
    {
        Assert.StartsWith("W1_", Playing());
        Driver.Swipe("right");
        Driver.Seconds(0.5f);
        Assert.StartsWith("W1_", Playing());
        Driver.Swipe("right");
        Driver.Seconds(0.5f);
        Assert.StartsWith("W2_", Playing());
        // Worlds of one track each: changing worlds, or loading one again, keeps that track.
        int[] lengths = F<int[]>(AudioManager.Instance, "MusicFoldersLenght");
        lengths[0] = lengths[1] = 2;
        // Run on another thread with 20 seconds allowed, so a swipe or LoadLastWMusic that never
        // returns fails the assertion instead of hanging the run.
        Task change = Task.Run(() =>
        {
            Driver.Swipe("left");
            Driver.Swipe("right");
            Driver.Seconds(0.5f);
            AudioManager.Instance.LoadLastWMusic(1);
        });
        Assert.True(change.Wait(TimeSpan.FromSeconds(20)));
        Assert.Equal("W2_01", Playing());
        Assert.True(NoErrors());
    }

    [Fact]
    public void StarsAndSubmitSendTheRatingAndTheReportPanelSendsItsReport()
    {
        GameAnalytics.Recorded.Clear();
        Play();
        Driver.Click("ReportBtn");
        Assert.True(EventManager.Instance.ReportPanel.activeSelf);
        Driver.Click("ReportTooHardBtn");
        Assert.False(EventManager.Instance.ReportPanel.activeSelf);
        Assert.Contains("design TooHard:M1C1L01", GameAnalytics.Recorded);
        Assert.Contains("design OnPressedReport:M1C1L01", GameAnalytics.Recorded);
        FinishLevel();
        // Two wins from M1C1L01 pass through M1C1L02 and land on the second world's first level.
        FinishLevel();
        Assert.Equal("M2C1L01", LevelObjectsManager.Instance.LevelName);
        // The second world, opened by its ad, now follows the first: finishing its last level again asks for a rating.
        Driver.Back();
        Driver.Swipe("left");
        PressLevel(0, 1);
        WaitForGame();
        Launch(0, 100);
        // Waits at most 600 frames for RatePanel to exist, with no assertion of its own.
        for (int i = 0; i < 600 && GameObject.Find("RatePanel") == null; i++)
        {
            Driver.Frames(1);
        }
        Driver.Click("Star4");
        Image[] stars = EventManager.Instance.img;
        // Star4 sets the first four stars' sprites to StarOn and leaves the fifth StarOff;
        // submitting then records a design event ending in " = 4", closes the panel and returns to
        // M2C1L01.
        Assert.Equal(new[] { "StarOn", "StarOn", "StarOn", "StarOn", "StarOff" }, stars.Select(i => i.sprite.name));
        Driver.Click("SubmitRateBtn");
        Assert.Contains(GameAnalytics.Recorded, e => e.StartsWith("design Rating:") && e.EndsWith(" = 4"));
        Assert.Null(GameObject.Find("RatePanel"));
        WaitForGame();
        Assert.Equal("M2C1L01", LevelObjectsManager.Instance.LevelName);
        Assert.True(NoErrors());
    }

    // Presses a level's button on a world's page of the level selection.
    static void PressLevel(int world, int level)
    {
        // worldPages is indexed by world; the first LevelBtn on that page whose GetLevelPos equals
        // level has its onClick invoked directly, and First throws if none matches.
        Transform page = F<Transform[]>(LevelSelectionManager.Instance, "worldPages")[world];
        page.GetComponentsInChildren<LevelBtn>().First(b => b.GetLevelPos() == level).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Driver.Frames(3);
    }

    // Counts the frames where the music pulse jumps up, over the given seconds.
    static int Pulses(float seconds)
    {
        int n = 0;
        float last = F<float>(AudioManager.Instance, "value");
        for (int i = 0; i < seconds * 60; i++)
        {
            Driver.Frames(1);
            float v = F<float>(AudioManager.Instance, "value");
            // Counts a frame only when value rose by more than 0.5 since the previous frame: 0.1
            // then 0.9 counts one, while 0.1, 0.4, 0.9 counts none.
            n += v > last + 0.5f ? 1 : 0;
            last = v;
        }
        return n;
    }

    [Fact]
    public void MusicPulseBeatsOncePerClickAndNotOnSilence()
    {
        // The second world's tracks: 20 s of silence with a click every half second.
        AudioClip clip = AudioClip.Create("Clicks", 44100 * 20, 1, 44100, false);
        float[] data = new float[44100 * 20];
        for (int i = 0; i < data.Length; i += 22050)
        {
            for (int k = 0; k < 200; k++)
            {
                data[i + k] = 0.8f;
            }
        }
        clip.SetData(data, 0);
        F<AudioArray[]>(AudioManager.Instance, "Musics")[1].sources = new[] { clip, clip, clip };
        Driver.Swipe("right");
        Assert.Equal(0, Pulses(2));
        Driver.Swipe("right");
        Driver.Frames(5);
        Assert.Equal("Clicks", Playing());
        // Three seconds with a click every half second give 3 / 0.5 = 6 pulses, one per click; the
        // first world's music before and after gives none.
        Assert.Equal(6, Pulses(3));
        Driver.Swipe("left");
        Driver.Frames(5);
        Assert.Equal(0, Pulses(2));
        Assert.True(NoErrors());
    }

    [Fact]
    public void SlowMotionPlaysItsSoundsAndTheTrackChangesEveryThirdLevel()
    {
        Play();
        string track = Playing();
        // Two wins of the first level, each followed by replaying it through PressLevel(0, 0),
        // keep the same track; the third win changes it to another W1_ track.
        for (int i = 0; i < 2; i++)
        {
            FinishLevel();
            Assert.Equal(track, Playing());
            Driver.Back();
            PressLevel(0, 0);
            WaitForGame();
        }
        FinishLevel();
        Assert.NotEqual(track, Playing());
        Assert.StartsWith("W1_", Playing());
        // The fourth win, of M1C1L02, opens M2C1L01, whose SlowMo source holds InSlowMo five
        // frames in and OutSlowMo half a second after the launch.
        FinishLevel();
        Assert.Equal("M2C1L01", LevelObjectsManager.Instance.LevelName);
        AudioSource slowMo = F<AudioSource>(AudioManager.Instance, "SlowMo");
        Driver.Frames(5);
        Assert.Equal("InSlowMo", slowMo.clip.name);
        Launch(0, 100);
        Driver.Seconds(0.5f);
        Assert.Equal("OutSlowMo", slowMo.clip.name);
        Assert.True(NoErrors());
    }

    [Fact]
    public void NoToHintsIsNotAskedAgainAndLearntTapsStopTheFlavor()
    {
        Play();
        HintManager hm = HintManager.Instance;
        Launch(3, 0, 1);
        Driver.Seconds(1.8f);
        Assert.True(F<GameObject>(hm, "flavor").activeInHierarchy);
        Assert.Equal("TAP TWICE TO RETRY", F<Text>(hm, "flavorText").text);
        for (int i = 0; i < 10; i++)
        {
            LaunchAndRetry();
        }
        // The tenth retry opens the hint question and this time it is answered no; seven more
        // retries and a small drag never reopen it.
        Driver.Click("HintNoBtn");
        for (int i = 0; i < 7; i++)
        {
            LaunchAndRetry();
            Assert.False(F<bool>(hm, "panelActive"));
        }
        Assert.True(TransitionManager.Instance.TapsDone);
        Launch(3, 0, 1);
        Driver.Seconds(1.8f);
        Assert.False(F<bool>(hm, "panelActive"));
        // After Boot both alreadyAsked and TapsDone are still true, so the answer and the learnt
        // taps must outlive it.
        Boot();
        Assert.True(F<bool>(HintManager.Instance, "alreadyAsked"));
        Assert.True(TransitionManager.Instance.TapsDone);
        Assert.True(NoErrors());
    }
}
