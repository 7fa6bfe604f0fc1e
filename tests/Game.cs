using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Lays out the example's scene, drives it with the example's input lines and reads what it shows.</summary>
static class Game {
    private static StringWriter s_output;

    public static void Start(bool skipCutscene) {
        s_output = new StringWriter();
        Console.SetOut(s_output);
        Program.Start(skipCutscene);
    }

    /// <summary>From the title, a key now and then until play begins.</summary>
    public static void Intro() {
        Start(false);
        for (int i = 0; i < 50 && !SystemGame.GetMoveEnabled(); ++i) {
            Program.Run("Space");
            Until(SystemGame.GetMoveEnabled, 30);
        }
    }

    /// <summary>Each line, then two seconds and the end of any cutscene.</summary>
    public static void Do(params string[] lines) {
        foreach (string line in lines) {
            Program.Run(line);
            Program.Frames(100);
            Until(() => !SystemGame.GetInCutscene(), 1000);
        }
    }

    public static void Until(Func<bool> done, int frames) {
        for (int i = 0; i < frames && !done(); ++i) {
            EngineHost.Frame();
        }
    }

    public static string[] Printed(string kind) {
        return s_output.ToString().Split('\n').Where(line => line.StartsWith(kind + " ")).Select(line => line.Substring(kind.Length + 1).Trim()).ToArray();
    }

    /// <summary>The voice lines heard, in order: their names are upper case, the other sounds' are not.</summary>
    public static string[] Voice() {
        return Printed("sound").Where(name => name == name.ToUpperInvariant()).ToArray();
    }

    /// <summary>Stump, shake, stick, fire, stump: the badger appears.</summary>
    public static void ToBadger() {
        Start(true);
        Do("enter Stump Player", "Space", "enter StickZone Player", "enter Fire Player", "enter Stump Player");
    }
}
