using Xunit;

public class PlayTests {
    [Fact]
    public void OnlyTheFirstTwoShakesAreRemarkedOn() {
        Game.Start(true);
        Game.Do("Space", "Space", "Space");
        Assert.Equal(new[] { "SHAKE1", "SHAKE2" }, Game.Voice());
    }
}
