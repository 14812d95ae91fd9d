using UnityEngine;
using Xunit;

public class FlowTests : SceneTest
{
    [Fact]
    public void BootReachesMainMenuAndSwipesOpenLevelSelectionAndOptions()
    {
        Assert.Equal(GameManager.GameModes.MainMenu, Mode);
        Driver.Swipe("right");
        Assert.Equal(GameManager.GameModes.LevelSelection, Mode);
        Driver.Back();
        Assert.Equal(GameManager.GameModes.MainMenu, Mode);
        Driver.Swipe("left");
        Assert.Equal(GameManager.GameModes.OptionMenu, Mode);
    }
}
