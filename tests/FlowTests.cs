/*
 * Checks two flows: swipes and Back moving between the main menu, level selection and options, and
 * a whole session typed into Program.Main. For the session, Console.In is fed a script of commands
 * and Console.Out is captured, then the expected lines are searched for in order.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class FlowTests : SceneTest
{
    [Fact]
    public void BootReachesMainMenuAndSwipesOpenLevelSelectionAndOptions()
    {
        Assert.Equal(GameManager.GameModes.MainMenu, Mode);
        // The menu's fade runs over its renderers (the intro's ball and exit are gone by now).
        MainMenu.Instance.Fade(0.5f, false);
        Driver.Swipe("right");
        Assert.Equal(GameManager.GameModes.LevelSelection, Mode);
        Driver.Back();
        Assert.Equal(GameManager.GameModes.MainMenu, Mode);
        Driver.Swipe("left");
        Assert.Equal(GameManager.GameModes.OptionMenu, Mode);
    }

    [Fact]
    public void TheProgramPlaysATypedSession()
    {
        string script = "swipe right\ntap M1C1L01\nwait 3\ndrag 540 384 540 684 5\nwait 6\nstate\n"
            + "drag 540 288 740 288 5\ndoubletap\nstate\nback\nback\nswipe left\nclick AASwitch\nstate\nback\nback\n";
        TextReader stdin = Console.In;
        TextWriter stdout = Console.Out;
        StringWriter output = new StringWriter();
        Console.SetIn(new StringReader(script));
        Console.SetOut(output);
        try
        {
            Assert.Equal(0, Program.Main(new[] { "--prefs", Prefs }));
        }
        finally
        {
            // Restored in finally so a throwing Main does not leave later tests reading this
            // script or writing into this StringWriter.
            Console.SetIn(stdin);
            Console.SetOut(stdout);
        }
        string s = output.ToString();
        string[] seen =
        {
            "mode: MainMenu", "-- mode LevelSelection", "-- mode Game", "level: M1C1L02  index: 1  retries: 0",
            "progress: normal [1,0,0]", "retries: 1", "-- mode OptionMenu", "options: AA True", "-- the game quit",
        };
        int at = 0;
        foreach (string step in seen)
        {
            // Each search starts where the previous match began, so the steps must be printed in
            // this order.
            at = s.IndexOf(step, at, StringComparison.Ordinal);
            Assert.True(at >= 0, "not printed in order: " + step + "\n" + s);
        }
    }
}
