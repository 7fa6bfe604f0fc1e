/*
 * Plays the game through Program's command lines and checks the scene afterwards. Each test sets
 * up through Game, drives frames with Program.Run, and reads back positions, flags and printed
 * output. Frame counts in the commands serve as the tests' clock, so the expected numbers below
 * are in frames.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayTests {
    [Fact]
    public void ControlsPanelStaysFourSecondsThenClosesOnAKey() {
        Game.Start(true);
        Program.Run("Return");
        Assert.True(Program.Controls.activeInHierarchy);
        Program.Run("wait 100");
        Program.Run("A");
        Program.Run("wait 100");
        // By now 100 + 1 + 100 = 201 frames have passed since Return and a key has not closed the
        // panel; by frame 262 a key has closed it.
        Assert.True(Program.Controls.activeInHierarchy);
        Program.Run("wait 30");
        Program.Run("A");
        Program.Run("wait 30");
        Assert.False(Program.Controls.activeInHierarchy);
    }

    [Fact]
    public void HintsComeFromTheStateAndTheBadgersFeeding() {
        Game.Start(true);
        Program.Run("F1");
        Assert.Contains(Game.Printed("text").Last(), new[] { "Look around", "Explore", "Shake it up!", "That stump sure looks interesting!", "You're stumped aren't you?" });
        Game.ToBadger();
        for (int i = 0; i < 40; ++i) {
            Program.Run("H");
        }
        Assert.Contains("Maybe the badger's hungry", Game.Printed("text"));
        Assert.DoesNotContain("That badger sure likes those apples", Game.Printed("text"));
        Game.Do("Space", "enter FeedZone Badger");
        for (int i = 0; i < 40; ++i) {
            Program.Run("H");
        }
        // Reverse and Take(40) keep only the hints asked for after the badger was fed.
        string[] fed = Game.Printed("text").Reverse().Take(40).ToArray();
        Assert.Contains("That badger sure likes those apples", fed);
        Assert.DoesNotContain("Maybe the badger's hungry", fed);
    }

    [Fact]
    public void KeysAndDragsTiltTheGlobeAboutTheCameraAndItLevelsWhenMovementIsOff() {
        Game.Start(true);
        Vector3 fullTilt = Quaternion.AngleAxis(15, Vector3.back) * Vector3.up;
        Program.Run("RightArrow 50");
        AssertNear(fullTilt, Program.Globe.transform.up);
        Assert.True(Program.Player.transform.position.x > 1);
        Program.Run("wait 50");
        Program.Run("mouse 300 300");
        Program.Run("Mouse0");
        Program.Run("mouse 325 300");
        Program.Run("Mouse0 50");
        // A 25-pixel drag from the press point gives 7.5 degrees, 0.3 per pixel. Drags of 100 and
        // 200 pixels both stop at the 15-degree limit that the keys also reach.
        AssertNear(Quaternion.AngleAxis(7.5f, Vector3.back) * Vector3.up, Program.Globe.transform.up);
        Program.Run("mouse 400 300");
        Program.Run("Mouse0 50");
        AssertNear(fullTilt, Program.Globe.transform.up);
        Program.Run("mouse 500 300");
        Program.Run("Mouse0 50");
        AssertNear(fullTilt, Program.Globe.transform.up);
        Program.Run("enter Door Player");
        Program.Run("RightArrow 25");
        // Expects the globe back level 25 frames after the player enters the door, even with an
        // arrow held.
        AssertNear(Vector3.up, Program.Globe.transform.up);
        // Expects a fresh Build, with no Start call, to ignore a drag.
        Program.Build(true);
        Program.Run("mouse 300 300");
        Program.Run("Mouse0 50");
        AssertNear(Vector3.up, Program.Globe.transform.up);
    }

    [Fact]
    public void ShakingMovesTheGlobeStirsTheSnowSwingsTheLanternAndAddsApplesUpToSix() {
        Game.Start(true);
        Transform apples = GameObject.Find("Apples").transform;
        Program.Run("Space");
        var snow = new ParticleSystem.Particle[100];
        GameObject.Find("Snow").GetComponent<ParticleSystem>().GetParticles(snow);
        Assert.All(snow, particle => Assert.Equal(15, particle.velocity.magnitude, 3));
        Rigidbody lantern = GameObject.Find("Lantern").GetComponent<Rigidbody>();
        AssertNear(lantern.transform.forward * 100, lantern.angularVelocity);
        Program.Run("wait 10");
        Vector3 globe = Program.Globe.transform.position;
        // x is close to -y, so the globe has moved along (-1, 1, 0).
        Assert.True(globe.y > 1 && Math.Abs(globe.x + globe.y) < 0.01f);
        Program.Run("wait 1");
        // Counting the Space frame, there is no apple 12 frames after the shake and one apple by
        // frame 14.
        Assert.Equal(0, apples.childCount);
        Program.Run("wait 2");
        Assert.Equal(1, apples.childCount);
        for (int shakes = 2; shakes <= 7; ++shakes) {
            Program.Run("wait 100");
            Program.Run("Space");
            Program.Run("wait 13");
            Assert.InRange(apples.GetChild(0).GetComponent<Rigidbody>().velocity.y, 20, 60);
            // Six apples at most: the seventh shake still leaves six.
            Assert.Equal(Math.Min(shakes, 6), apples.childCount);
        }
    }

    [Fact]
    public void OnlyTheFirstTwoShakesAreRemarkedOn() {
        Game.Start(true);
        Game.Do("Space", "Space", "Space");
        Assert.Equal(new[] { "SHAKE1", "SHAKE2" }, Game.Voice());
    }

    [Fact]
    public void WalkingFollowsTheCameraOverTheGroundWithFootstepsAndFreezesWhenIdle() {
        Game.Start(true);
        Transform player = Program.Player.transform;
        Rigidbody body = player.GetComponent<Rigidbody>();
        Program.Run("RightArrow 25");
        Assert.True(player.position.x > 1);
        // 10 is the ground radius: the player's origin stays one unit along its own up above the
        // surface.
        Assert.Equal(10, (player.position - player.up - GameObject.Find("Ground").transform.position).magnitude, 3);
        Assert.Equal(RigidbodyConstraints.FreezeRotation, body.constraints);
        Assert.Contains("Footstep", Game.Printed("sound"));
        Program.Run("wait 2");
        Assert.Equal(RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation, body.constraints);
    }

    [Fact]
    public void FireSoundFollowsThePlayersDistanceToTheFire() {
        Game.Intro();
        AudioSource fire = Singleton<SystemAudio>.Get.GetComponentsInChildren<AudioSource>().Single(source => source.clip?.name == "FireAmbience");
        Vector3 at = GameObject.Find("Fire").transform.position;
        // The pairs lie on one line, volume = 0.25 × (13 − d) / 12; for example, d = 7 gives
        // 0.125.
        foreach (var (distance, volume) in new[] { (1f, 0.25f), (7f, 0.125f), (13f, 0f) }) {
            Program.Player.transform.position = at + Vector3.right * distance;
            Program.Run("wait 1");
            Assert.Equal(volume, fire.volume, 3);
        }
    }

    private static void AssertNear(Vector3 expected, Vector3 actual) {
        // Vectors count as equal when their difference is shorter than 0.01.
        Assert.True((expected - actual).magnitude < 0.01f, $"expected {expected}, got {actual}");
    }
}
