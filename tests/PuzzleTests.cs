/*
 * Drives the puzzle with scripted inputs and trigger entries, then checks the puzzle state, the
 * scene objects and the order of voice lines. Each test starts a fresh game with the intro
 * skipped. Commands such as "enter Zone Body" or key names go through Game.Do. Results are read
 * from Program.Game.m_puzzleState, GameObject.Find and Game.Voice.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PuzzleTests {
    [Fact]
    public void TheDoorStaysShutWithoutTheKey() {
        Game.Start(true);
        // Without the key, each visit to the door speaks a different line, the state stays at
        // Start and the player is not removed.
        Game.Do("enter Door Player", "enter Door Player");
        Assert.Equal(new[] { "DOOR1", "DOOR2" }, Game.Voice());
        Assert.Equal(SystemGame.ePuzzleState.Start, Program.Game.m_puzzleState);
        Assert.True(Program.Player.activeInHierarchy);
    }

    [Fact]
    public void FromTheStumpToTheDoor() {
        Game.Start(true);
        Game.Do("enter Stump Player");
        Assert.Equal(SystemGame.ePuzzleState.LookedAtStump, Program.Game.m_puzzleState);
        Game.Do("Space");
        // Space after the stump look turns the stick's Rigidbody non-kinematic, so physics lets it
        // fall.
        Assert.False(GameObject.Find("StickInTree").GetComponent<Rigidbody>().isKinematic);
        Game.Do("enter StickZone Player");
        Assert.Null(GameObject.Find("StickInTree"));
        Assert.NotNull(GameObject.Find("Stick"));
        Game.Do("enter Fire Player");
        Assert.NotNull(GameObject.Find("Flame"));
        Game.Do("enter Stump Player");
        Assert.NotNull(GameObject.Find("Badger"));
        // StickInTree was gone after the pickup, so the second stump visit must bring one back,
        // and Space must now move it.
        Rigidbody stick = GameObject.Find("StickInTree").GetComponent<Rigidbody>();
        Vector3 before = stick.velocity;
        Game.Do("Space");
        Assert.NotEqual(before, stick.velocity);
        // Three feeds with shakes between them reach KeyOnRoof, and the voice list below shows
        // BADGERAPPLE3 is never spoken.
        Game.Do("enter FeedZone Badger", "Space", "enter FeedZone Badger", "Space", "enter FeedZone Badger");
        Assert.Equal(SystemGame.ePuzzleState.KeyOnRoof, Program.Game.m_puzzleState);
        Game.Do("Space");
        Assert.Equal(SystemGame.ePuzzleState.KeyOnFloor, Program.Game.m_puzzleState);
        Game.Do("enter KeyZone Player", "enter Door Player");
        Assert.Equal(SystemGame.ePuzzleState.GameComplete, Program.Game.m_puzzleState);
        Assert.Equal(new[] { "STUMP1", "SHAKE1", "BRANCH", "BRANCHLIT", "BADGER1", "BADGER2", "SHAKE2", "BADGERAPPLE1", "BADGERAPPLE2", "BADGERAPPLE4", "KEYROOF", "OUTRO1", "OUTRO2", "OUTRO3" }, Game.Voice());
        // Blue times 2 equals 1 to three decimals, so the glass ends with a blue of 0.5.
        Assert.Equal(1, GameObject.Find("HouseGlass").GetComponent<Renderer>().material.color.b * 2, 3);
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void EatingAnAppleDestroysItAndOnlyTheFirstIsRemarkedOn() {
        Game.Start(true);
        Game.Do("Space");
        GameObject apple = GameObject.Find("Apple(Clone)");
        Game.Do("enter EatZone Player");
        // Unity's overloaded equality makes a destroyed object compare equal to null.
        Assert.True(apple == null);
        Game.Do("Space", "enter EatZone Player");
        // The second apple plays the eating sound again but adds no voice line.
        Assert.Single(Game.Voice(), "APPLE1");
        Assert.Equal(2, Game.Printed("sound").Count(name => name == "SoundEatApple"));
        Program.Run("wait 100");
        Assert.Equal(0, GameObject.Find("Apples").transform.childCount);
    }

    [Fact]
    public void TabAndKJumpToTheKeyThrow() {
        Game.Start(true);
        // The "Tab K" shortcut skips straight to the key throw.
        Game.Do("Tab K");
        Assert.Equal(SystemGame.ePuzzleState.KeyOnRoof, Program.Game.m_puzzleState);
        Assert.NotNull(GameObject.Find("Key"));
        Assert.Equal(new[] { "BADGERAPPLE4", "KEYROOF" }, Game.Voice());
    }

    [Fact]
    public void ZonesIgnoreBodiesWithOtherNames() {
        Game.Start(true);
        // Only the named body counts, so Ground at the door starts no line or cutscene.
        Game.Do("enter Door Ground");
        Assert.Empty(Game.Voice());
        Assert.False(SystemGame.GetInCutscene());
    }
}
