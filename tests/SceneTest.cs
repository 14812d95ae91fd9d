using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test builds the scene with the start's own code on a fresh save, and boots it to the main menu.
public abstract class SceneTest : IDisposable
{
    protected readonly string Prefs = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json");

    protected SceneTest()
    {
        EngineHost.Quiet = true;
        Boot();
    }

    // Builds the scene again on the same save, as a restart of the program does.
    protected void Boot()
    {
        Scene.Build(Prefs);
        for (int i = 0; i < 60 * 30 && (i < 60 || GameManager.Instance.GameMode != GameManager.GameModes.MainMenu); i++)
        {
            Driver.Frames(1);
        }
        Driver.Seconds(1);
    }

    protected static GameManager.GameModes Mode => GameManager.Instance.GameMode;

    public void Dispose()
    {
        File.Delete(Prefs);
    }
}
