/*
 * Builds small levels in code from LevelObject records, starts them through the editor entry point
 * and drives them with synthetic touch and mouse input, checking physics and game state frame by
 * frame. Play installs the level on LevelObjectsManager and starts it. Launch drags up from a
 * touch zone at world (0,-3). Until steps single frames, 60 to a second, until a condition holds
 * or its time runs out. Other tests call TouchManager, Sequencer, NextLevelManager and AddBounds
 * directly, outside of play. Most tests end by requiring an error-free log.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The rules the levels rest on: gestures, visibility, rounding, restored rebounds, shapes, zones and
// portals in play, and the calls the scripts offer outside play.
public class RuleTests : SceneTest
{
    const ParameterShell.TriggerTypes Solid = ParameterShell.TriggerTypes.Solid;
    static TouchManager Touch => Singleton<TouchManager>.Instance;
    /// <summary>
    /// With the screen centre at 960 of 1920 pixels and 192 pixels per world unit, world y -3 maps
    /// to 960 - 576 = 384.
    /// </summary>
    static readonly float TzY = 960 - 3 * 192;   // screen y of world y -3 (camera on the level)

    /// <summary>
    /// Builds a record with no rotation and a uniform x/y scale (z stays 1). The value goes to
    /// GenericValue, which a Ball uses as its rebound count (see Rebounds). The force goes to
    /// Force.
    /// </summary>
    static LevelDatas.LevelObject Obj(string name, float x, float y, float s, ParameterShell.TriggerTypes type = Solid, int value = 0, float force = 0)
    {
        LevelDatas.LevelObject o = new LevelDatas.LevelObject();
        o.name = name;
        o.pos = new LevelDatas._Vector3(x, y, 0);
        o.rot = new LevelDatas._Quaternion(0, 0, 0, 1);
        o.scale = new LevelDatas._Vector3(s, s, 1);
        o.parameters = new ParameterShell { CollisionType = type, GenericValue = value, Force = force };
        return o;
    }

    // The editor's entry: the level held in LevelObjectsManager.LevelData, played on the level screen.
    static void Play(params LevelDatas.LevelObject[] objects)
    {
        // StartInEditor builds from LevelData. The camera is moved to the level first so that
        // screen coordinates such as TzY land on the intended world points.
        LevelObjectsManager.Instance.LevelData = new LevelDatas { Name = "Test", objectCollections = objects };
        Singleton<CameraManager>.Instance.SetCameraPos(Singleton<GameParameters>.Instance.Level.position);
        GameManager.Instance.GameMode = GameManager.GameModes.Game;
        GameManager.Instance.StartInEditor();
        Driver.Seconds(0.5f);
    }

    // A drag up from the touch zone at world (0,-3): dy pixels a frame for five frames.
    static void Launch(float dy = 8)
    {
        // 540 is the horizontal centre of a 1080-pixel screen. The default moves 40 pixels in
        // total, and Launch(4) moves 20 for a slower launch.
        Driver.Drag(540, TzY, 540, TzY + dy * 5, 5);
    }

    /// <summary>
    /// Destroyed balls compare equal to null under Unity's rules, so this returns the first live
    /// ball, or null when none is left.
    /// </summary>
    static GameObject Ball => GameManager.Instance.Balls.Find(b => b != null);
    /// <summary>
    /// Matches on x as well as name because several objects share a name, such as the two exits.
    /// </summary>
    static GameObject Named(string name, float x) => Array.Find(LevelObjectsManager.Instance.GameObjectsInLevel, g => g != null && g.name == name && Mathf.Abs(g.transform.position.x - x) < 0.01f);
    static int Rebounds(GameObject ball) => ball.GetComponent<PrefabParameters>().Parameters.GenericValue;

    static bool Until(Func<bool> done, float seconds)
    {
        // Runs seconds * 60 frames at most, so 1.5 seconds means 90 frames. The final check after
        // the loop makes the result reflect the last frame.
        for (int i = 0; i < seconds * 60 && !done(); i++)
        {
            Driver.Frames(1);
        }
        return done();
    }

    static void NoErrors()
    {
        Assert.DoesNotContain(EngineHost.Log, l => l.StartsWith("Error"));
    }

    // A touch (or mouse) press that move by the given offsets, one a frame; the gestures seen.
    static List<TouchManager.Gestures> Press(bool touch, float x, params float[] dxs)
    {
        List<TouchManager.Gestures> seen = new List<TouchManager.Gestures>();
        // Records the gesture after every frame, skipping None. A gesture that lasts several
        // frames would be recorded more than once.
        Action frame = () => { Driver.Frames(1); if (Touch.CurrentGesture != TouchManager.Gestures.None) seen.Add(Touch.CurrentGesture); };
        // Each offset is added to the starting x rather than accumulated. The sequence is one
        // frame pressed, one frame per offset, then one frame after release.
        if (touch) Input.HostTouchDown(new Vector2(x, 900)); else Input.HostMouse(new Vector2(x, 900), true);
        frame();
        foreach (float dx in dxs)
        {
            if (touch) Input.HostTouchMove(new Vector2(x + dx, 900)); else Input.HostMouse(new Vector2(x + dx, 900), true);
            frame();
        }
        if (touch) Input.HostTouchUp(); else Input.HostMouse(Input.mousePosition, false);
        frame();
        return seen;
    }

    [Fact]
    public void GesturesTellSwipeFromTapAndDoubleTapAndKillDeltasCancelTaps()
    {
        GameManager.Instance.GameMode = GameManager.GameModes.None;   // nothing consumes the gestures
        TouchManager.Gestures[] none = { };
        // Offsets of 100, 200 and 300 carry the pointer 300 pixels right over three frames. A
        // single jump of -300 gives the left swipe.
        Assert.Equal(new[] { TouchManager.Gestures.SwipeRight }, Press(true, 300, 100, 200, 300));
        Assert.Equal(new[] { TouchManager.Gestures.SwipeLeft }, Press(true, 500, -300));
        Driver.Seconds(0.5f);
        Assert.Equal(new[] { TouchManager.Gestures.Tap }, Press(true, 500));
        // Only three frames between the presses, well inside the double-tap wait.
        Driver.Frames(3);
        Assert.Equal(new[] { TouchManager.Gestures.DoubleTap }, Press(true, 500));
        Driver.Seconds(0.5f);
        // Taps further apart than the double-tap wait stay single.
        Press(true, 500);
        // A 0.3-second gap is longer than the double-tap wait, so the second press is a plain Tap.
        Driver.Seconds(0.3f);
        Assert.Equal(new[] { TouchManager.Gestures.Tap }, Press(true, 500));
        Driver.Seconds(0.5f);
        // A press that travels past the tap kill delta is no tap; a second tap that slides past the
        // double-tap kill delta is a new tap, not a double tap.
        Assert.Equal(none, Press(true, 500, 30));
        Press(true, 500);
        Assert.Equal(new[] { TouchManager.Gestures.Tap }, Press(true, 500, 15, 15));
        Driver.Seconds(0.5f);
        // The mouse: a double click, and a pointer moved away from the first click kills it.
        Press(false, 500);
        Assert.Equal(new[] { TouchManager.Gestures.DoubleTap }, Press(false, 500));
        Driver.Seconds(0.5f);
        Press(false, 500);
        // Moving the unpressed mouse 15 pixels away cancels the pending double click, so the next
        // click at 515 is a single Tap.
        Input.HostMouse(new Vector2(515, 900), false);
        Driver.Frames(1);
        Assert.Equal(new[] { TouchManager.Gestures.Tap }, Press(false, 515));
        NoErrors();
    }

    [Fact]
    public void DeltaIsZeroUnpressedAndScaledByTheDeviceRatio()
    {
        GameManager.Instance.GameMode = GameManager.GameModes.None;
        GameParameters gp = Singleton<GameParameters>.Instance;
        // Unpressed mouse motion yields no delta.
        Input.HostMouse(new Vector2(100, 100), false);
        Driver.Frames(1);
        Input.HostMouse(new Vector2(140, 100), false);
        Driver.Frames(1);
        Assert.Equal(Vector2.zero, Touch.GetDelta());
        Driver.TouchDown(500, 500);
        // The first pressed frame has no previous position, so its delta is zero.
        Assert.Equal(Vector2.zero, Touch.GetDelta());
        Driver.TouchMove(520, 510);
        // The delta is per frame: moving to the same point again gives zero.
        Assert.Equal(new Vector2(20, 10) * gp.TouchSensibilityRatio, Touch.GetDelta());
        Driver.TouchMove(520, 510);
        Assert.Equal(Vector2.zero, Touch.GetDelta());
        Driver.TouchUp();
        Driver.Frames(1);
        Assert.Equal(Vector2.zero, Touch.GetDelta());
        Input.HostMouse(new Vector2(140, 100), true);
        Driver.Frames(1);
        Input.HostMouse(new Vector2(160, 90), true);
        Driver.Frames(1);
        // Screen y fell from 100 to 90, hence -10, scaled by the mouse ratio instead of the touch
        // ratio.
        Assert.Equal(new Vector2(20, -10) * gp.MouseSensibilityRatio, Touch.GetDelta());
    }

    [Fact]
    public void HiddenExitIsStillFoundAndHiddenShapesAndUsedZonesNoLongerCollide()
    {
        // The ball starts with 5 rebounds in the zone. The destructible sits above it at 0.5, one
        // exit straight above at 3.5, and a second exit off to the side at (2.2,-4).
        Play(Obj("T_TouchZoneCirc", 0, -3, 1.5f), Obj("Ball", 0, -3, 0.5f, Solid, 5), Obj("S_Square", 0, 0.5f, 1, ParameterShell.TriggerTypes.Destructible),
            Obj("T_Exit", 0, 3.5f, 1, Solid, 1), Obj("T_Exit", 2.2f, -4, 1, Solid, 1));
        GameObject zone = Named("T_TouchZoneCirc", 0), shape = Named("S_Square", 0), exit = Named("T_Exit", 0);
        Launch();
        // The destructible is hit once and goes; the ball comes back through the used zone, which no
        // longer takes it, bounces off the floor and passes where the shape was into the exit.
        Assert.True(Until(() => !shape.IsVisible(), 1));
        Assert.False(shape.GetComponent<Collider2D>().enabled);
        Assert.True(Until(() => Ball.transform.position.y < -3, 1));
        // No slow-motion zone holds the ball.
        Assert.Equal(0, Ball.GetComponent<BallBehaviour>().GetSlowMoTZ());
        Assert.False(zone.GetComponent<Collider2D>().enabled);
        LineRenderer circle = zone.transform.GetChild(0).GetComponent<LineRenderer>();
        Assert.True(circle.enabled && circle.material.GetFloat("_Opacity") < 1);   // still drawn while it fades out
        // Waits until the exit's first child holds one child, the sign this test takes for the
        // ball arriving.
        Assert.True(Until(() => exit.transform.GetChild(0).childCount == 1, 1.5f));
        Assert.True(Until(() => !exit.IsVisible(), 2));
        Assert.Equal(GameManager.GameModes.Game, Mode);   // the other exit is still open
        // FindGameObjectsWithTag returns only active objects, so a count of 2 shows the reached
        // exit was hidden, not deactivated.
        Assert.Equal(2, GameObject.FindGameObjectsWithTag("Exit").Length);
        // The automatic retry finds the hidden exit by its tag and opens it again.
        Assert.True(Until(() => exit.IsVisible() && Ball != null, 1.5f));
        Assert.True(exit.GetComponent<Collider2D>().enabled);
        Assert.True(shape.IsVisible() && shape.GetComponent<Collider2D>().enabled && zone.GetComponent<Collider2D>().enabled);
        NoErrors();
    }

    [Fact]
    public void RetryRestoresTheBallsReboundCountWhole()
    {
        // The Ball record is objectCollections[1], with 4 rebounds.
        Play(Obj("T_TouchZoneCirc", 0, -3, 1.5f), Obj("Ball", 0, -3, 0.5f, Solid, 4), Obj("S_Square", 0, 1, 1), Obj("T_Exit", 2.2f, -4, 1, Solid, 1));
        Launch();
        Assert.True(Until(() => Rebounds(Ball) == 2, 2));
        // Retrying once 2 rebounds remain must restore the spawned ball to its start position and
        // count within two frames. The held record must also still read 4.
        Driver.DoubleTap();
        Driver.Frames(2);
        Assert.Equal(GameManager.GameModes.Game, Mode);
        Assert.Equal(4, Rebounds(Ball));
        Assert.Equal(new Vector3(0, -3, 0), Ball.transform.position);
        Assert.Equal("4", Ball.GetComponent<TextMeshUpdater>().TextMesh.text);
        Assert.Equal(4, LevelObjectsManager.Instance.LevelData.objectCollections[1].parameters.GenericValue);
        NoErrors();
    }

    [Fact]
    public void SwitchableFlipsOnEachReboundAndContainerSplitsOnItsFirst()
    {
        // A value of 3 gives the container 3 balls. GenericVector {0.4, 6} gives each split ball a
        // scale of 0.4 and 6 rebounds, as asserted below.
        LevelDatas.LevelObject big = Obj("BallContainer", 0, -3, 0.8f, Solid, 3);
        big.parameters.GenericVector = new float[] { 0.4f, 6 };
        Play(Obj("T_TouchZoneCirc", 0, -3, 1.5f), big, Obj("S_Square", 0, 1, 1), Obj("S_Circle", 2.2f, -4, 1, ParameterShell.TriggerTypes.Switchable));
        PrefabParameters sw = Named("S_Circle", 2.2f).GetComponent<PrefabParameters>();
        Assert.Equal(3, Ball.GetComponent<BigBallBehaviour>().Container.childCount);
        Assert.False(sw.GetComponent<Collider2D>().isTrigger);
        Launch();
        // The container's first rebound splits it and flips the switch once, which turns its
        // collider into a trigger.
        Assert.True(Until(() => GameManager.Instance.Balls.Count == 3, 1));
        Driver.Frames(1);
        List<GameObject> balls = GameManager.Instance.Balls.FindAll(b => b != null);
        Assert.Equal(3, balls.Count);
        Assert.All(balls, b => Assert.Equal("Ball", b.name));
        Assert.All(balls, b => Assert.Equal(6, Rebounds(b)));
        Assert.All(balls, b => Assert.Equal(0.4f, b.transform.localScale.x, 4));
        Assert.True(sw.Parameters.IsSwitched);
        Assert.True(sw.GetComponent<Collider2D>().isTrigger);
        // Each later rebound of a split ball flips it again.
        Assert.True(Until(() => balls.Exists(b => Rebounds(b) == 5), 1.5f));
        // One flip for the container plus one for each split ball now at 5 rebounds. For example,
        // two such balls make 3 flips, an odd count, so the switch is on.
        int flips = 1 + balls.FindAll(b => Rebounds(b) == 5).Count;
        Assert.Equal(flips % 2 == 1, sw.Parameters.IsSwitched);
        Assert.Equal(flips % 2 == 1, sw.GetComponent<Collider2D>().isTrigger);
        NoErrors();
    }

    [Fact]
    public void SlowerSlowsDeathZoneKillsAndPortalsCarryTheBallToTheirPair()
    {
        // A slower at (0,-1) with force 2 sits on the ball's path. Two portals share the value 7,
        // at (0,1) and (2,-3.5). A death zone sits straight above the second portal at (2,1).
        Play(Obj("T_TouchZoneCirc", 0, -3, 1.5f), Obj("Ball", 0, -3, 0.5f, Solid, 3), Obj("S_Hexagon", 0, -1, 1, ParameterShell.TriggerTypes.Slower, 0, 2),
            Obj("Portal", 0, 1, 1, Solid, 7), Obj("Portal", 2, -3.5f, 1, Solid, 7), Obj("S_Square", 2, 1, 1, ParameterShell.TriggerTypes.DeathZone));
        Launch();
        GameObject ball = Ball;
        Assert.True(Until(() => ball.transform.position.y > -0.3f, 1));
        float slowed = ball.GetComponent<Rigidbody2D>().velocity.y;
        // The vertical speed must land between 1 and 13.3, which is 0.7 of the unslowed 19.
        Assert.InRange(slowed, 1, 0.7f * 19);   // 19 without the slower
        Assert.True(Until(() => ball.transform.position.x > 1.9f, 1));
        // Precision 1 compares to one decimal place, so the ball came out at the paired portal's
        // height.
        Assert.Equal(-3.5f, ball.transform.position.y, 1);
        // Carried on upward from the paired portal, it meets the death zone and is gone.
        Assert.True(Until(() => ball == null, 1.5f));
        Assert.Empty(GameManager.Instance.Balls.FindAll(b => b != null));
        NoErrors();
    }

    [Fact]
    public void ForceZonesBoostRepelAndAttract()
    {
        // A booster at (0,-1) with force 2 sits in the path. A repulsive zone lies to the right of
        // the path at (0.6,1.5). Launch(4) keeps the start slow so that doubling is measurable.
        Play(Obj("T_TouchZoneCirc", 0, -3, 1.5f), Obj("Ball", 0, -3, 0.5f, Solid, 3), Obj("F_Booster", 0, -1, 1, Solid, 0, 2), Obj("F_Repulsive", 0.6f, 1.5f, 1.5f, Solid, 0, 3));
        Launch(4);
        Rigidbody2D rb = Ball.GetComponent<Rigidbody2D>();
        float before = rb.velocity.y;
        Assert.True(Until(() => rb.position.y > 0, 1));
        Assert.True(rb.velocity.y > before * 2);
        Assert.True(Until(() => rb.position.y > 2.5f, 1));
        Assert.True(rb.velocity.x < -1);   // pushed away from the repulsive centre, to its left

        // The attractive zone also lies to the right of the path, at (0.6,0).
        Play(Obj("T_TouchZoneCirc", 0, -3, 1.5f), Obj("Ball", 0, -3, 0.5f, Solid, 3), Obj("F_Attractive", 0.6f, 0, 2, Solid, 0, 3));
        Launch(4);
        rb = Ball.GetComponent<Rigidbody2D>();
        Assert.True(Until(() => rb.position.y > 0, 1));
        Assert.True(rb.velocity.x > 1);    // pulled toward the attractive centre, to its right
        NoErrors();
    }

    [Fact]
    public void SlowMotionHoldsWhileAnyBallIsInItsZoneAndTheOverlayTintsOnRealTime()
    {
        // Two balls, each in its own zone, with only the left zone giving slow motion. The time
        // scale must read 0.125 right after Play.
        Play(Obj("T_SlowMoTouchZoneCirc", -2, -3, 1.5f), Obj("Ball", -2, -3, 0.5f, Solid, 3), Obj("T_TouchZoneCirc", 2, -3, 1.5f), Obj("Ball", 2, -3, 0.5f, Solid, 3));
        Assert.Equal(1f / 8, Time.timeScale);
        // The last ball holds a plain zone only: the first one still keeps the slow motion.
        GameManager.Instance.CheckSlowMoTZ();
        Assert.Equal(1f / 8, Time.timeScale);
        // Half a second of slow motion has brought the overlay close to its tint (alpha .35).
        Assert.True(EffectManager.Instance.transform.GetChild(0).GetComponent<Renderer>().sharedMaterial.color.a > 0.3f);
        NoErrors();
    }

    [Fact]
    public void StartInEditorBuildsTheHeldLevelAndStartsIt()
    {
        // A one-step path from (-1,1) to (1,1) lasting 0.5 seconds. After Play's wait and another
        // half second it has ended exactly at (1,1).
        LevelDatas.LevelObject moving = Obj("S_Square", -1, 1, 1);
        moving.parameters.IsMoving = true;
        moving._posPath = new PathDatas { SequenceType = Sequencer.SequenceTypes.Position, PositionSequence = new[] { new Vector2SequenceData { Vector = new Vector2(1, 1), Duration = 0.5f } } };
        Play(Obj("T_TouchZoneCirc", 0, -3, 1.5f), Obj("Ball", 0, -3, 0.5f, Solid, 3), moving);
        Assert.Equal(3, LevelObjectsManager.Instance.GameObjectsInLevel.Length);
        Assert.Single(GameManager.Instance.Balls);
        Driver.Seconds(0.5f);
        Assert.Equal(new Vector3(1, 1, 0), GameObject.Find("S_Square").transform.position);
        Launch();
        Assert.True(Ball.GetComponent<Rigidbody2D>().velocity.y > 5);
        NoErrors();
    }

    [Fact]
    public void StartEndGameClearsTheLevelAndReachesTheEndCredits()
    {
        Play(Obj("T_TouchZoneCirc", 0, -3, 1.5f), Obj("Ball", 0, -3, 0.5f, Solid, 3), Obj("S_Square", 0, 1, 1));
        // The level must be cleared within 2 seconds while the credits have not yet started. The
        // credits must be reached by about 10 seconds.
        NextLevelManager.Instance.StartEndGame();
        Driver.Seconds(2);
        Assert.Equal(0, LevelObjectsManager.Instance.transform.childCount);
        Assert.Empty(LevelObjectsManager.Instance.GameObjectsInLevel);
        Assert.Empty(GameManager.Instance.Balls);
        Assert.NotEqual(GameManager.GameModes.EndGameCredits, Mode);
        Driver.Seconds(8);
        Assert.Equal(GameManager.GameModes.EndGameCredits, Mode);
        NoErrors();
    }

    [Fact]
    public void SequencerToDataGivesBackThePathItWasMadeFrom()
    {
        // Every field is set away from its default, and the two paths are compared as JSON, so a
        // field that SequencerToData drops or alters changes the output.
        PathDatas path = new PathDatas
        {
            SequenceType = Sequencer.SequenceTypes.Rotation, delay = 0.2f, easeType = DG.Tweening.Ease.InOutSine, loops = -1,
            loopType = DG.Tweening.LoopType.Yoyo, isClosedPath = true, relative = true, ReturnTime = 1, ReturnDelay = 0.5f,
            RotationSequence = new[] { new FloatSequenceData { Value = 90, Duration = 1, Wait = 0.25f } }
        };
        LevelDatas.LevelObject turning = Obj("S_Square", 0, 1, 1);
        turning.parameters.IsRotating = true;
        turning._rotPath = path;
        Play(turning);
        PathDatas back = Sequencer.SequencerToData(GameObject.Find("S_Square").GetComponent<Sequencer>());
        Assert.Equal(Newtonsoft.Json.JsonConvert.SerializeObject(path), Newtonsoft.Json.JsonConvert.SerializeObject(back));
    }

    [Fact]
    public void AddBoundsWallsTheScreenAndFillsTheSidesOfAWideOne()
    {
        // Gives the distance from the origin to the first collider within 50 units along d. A miss
        // gives 0.
        Func<Vector2, float> wall = d => Physics2D.Raycast(Vector2.zero, d, 50).distance;
        try
        {
            // Portrait: aspect 0.5625, so halfWidth is 2.8125. Landscape: aspect 1.78 is capped at
            // 2/3, so halfWidth is about 3.333. Top and bottom stay at 5 in both.
            foreach (int[] size in new[] { new[] { 1080, 1920 }, new[] { 1920, 1080 } })
            {
                Screen.width = size[0];
                Screen.height = size[1];
                LevelObjectsManager.Instance.AddBounds(Resources.Load("Bound") as GameObject);
                Driver.Frames(1);
                float halfWidth = Mathf.Min(Camera.main.aspect, 2f / 3f) * 5;
                Assert.Equal(5, wall(new Vector2(0, 1)), 3);
                Assert.Equal(5, wall(new Vector2(0, -1)), 3);
                Assert.Equal(halfWidth, wall(new Vector2(-1, 0)), 3);
                Assert.Equal(halfWidth, wall(new Vector2(1, 0)), 3);
            }
            // Wide: the sides beyond the 2:3 play area are filled solid out to the screen edge.
            Assert.True(Physics2D.Raycast(new Vector2(-Camera.main.aspect * 5 + 0.1f, 0), Vector2.zero));
            Assert.True(Physics2D.Raycast(new Vector2(Camera.main.aspect * 5 - 0.1f, 4.9f), Vector2.zero));
        }
        finally
        {
            // Restores the portrait size even when an assert fails, so later tests see the
            // standard screen.
            Screen.width = 1080;
            Screen.height = 1920;
        }
    }
}
