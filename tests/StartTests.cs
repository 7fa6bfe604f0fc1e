/*
 * Checks the opening sequence: the title and intro cutscene, Escape skipping fades and lines, the
 * one-time setup of SystemMain, and starting with the cutscene skipped.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests {
    [Fact]
    public void TitleAndIntroLeadIntoPlayWithTheControlsShown() {
        // Playing the full intro ends with movement on, the controls shown and all three intro
        // lines spoken in order.
        Game.Intro();
        Assert.True(SystemGame.GetMoveEnabled());
        Assert.True(Program.Controls.activeInHierarchy);
        Assert.Equal(new[] { "INTRO1", "INTRO2", "INTRO3" }, Game.Voice());
    }

    [Fact]
    public void EscapeSkipsAFadeAndALine() {
        Game.Start(false);
        // Escape during the opening fade clears it at once.
        Program.Run("Escape");
        Assert.Equal(0, Program.Fade.color.a);
        Program.Run("wait 60");
        Program.Run("Space");
        Game.Until(() => Game.Voice().Contains("INTRO1"), 200);
        Program.Run("wait 1");
        // Once INTRO1 has started the screen is fully faded, and Escape starts lifting it within
        // two waits.
        Assert.Equal(1, Program.Fade.color.a);
        Program.Run("Escape");
        Program.Run("wait 2");
        Assert.True(Program.Fade.color.a < 1);
        Program.Run("wait 150");
        Program.Run("Space");
        Game.Until(() => Game.Voice().Contains("INTRO2"), 200);
        // Skipping INTRO2 still leaves all three lines in the voice list.
        Program.Run("Escape");
        Game.Until(SystemGame.GetMoveEnabled, 1000);
        Assert.Equal(new[] { "INTRO1", "INTRO2", "INTRO3" }, Game.Voice());
    }

    [Fact]
    public void SystemMainClonesItsSystemsOnceAndASecondRemovesItself() {
        Game.Start(true);
        Transform main = GameObject.Find("SystemMain").transform;
        Assert.Equal(1, main.childCount);
        Assert.Equal("SystemAudio", main.GetChild(0).name);
        Assert.Same(Singleton<SystemAudio>.Get, main.GetChild(0).GetComponent<SystemAudio>());
        // A second SystemMain destroys itself within a frame, and the first keeps its single
        // SystemAudio child.
        var second = new GameObject("SystemMain").AddComponent<SystemMain>();
        Program.Frames(1);
        Assert.True(second == null);
        Assert.Equal(1, main.childCount);
    }

    [Fact]
    public void SkippingTheCutsceneStartsPlayAtOnce() {
        Game.Start(true);
        Assert.True(SystemGame.GetMoveEnabled());
        Assert.Null(GameObject.Find("Title"));
        Assert.Empty(Game.Voice());
    }
}
