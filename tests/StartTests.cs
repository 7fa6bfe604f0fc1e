using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests {
    [Fact]
    public void TitleAndIntroLeadIntoPlayWithTheControlsShown() {
        Game.Intro();
        Assert.True(SystemGame.GetMoveEnabled());
        Assert.True(Program.Controls.activeInHierarchy);
        Assert.Equal(new[] { "INTRO1", "INTRO2", "INTRO3" }, Game.Voice());
    }
}
