// Does Unity's part for the game's scripts, and no more: lays out the objects that their
// serialized fields need, sets those fields as Unity's scene loader would, then runs frames from
// lines typed on standard input and prints one status line after each.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Program {
    /// <summary>
    /// Build assigns all five each time it runs. Status and PlayTests read them, so they always
    /// refer to the latest scene.
    /// </summary>
    public static SystemGame Game;
    public static Image Fade;
    public static GameObject Controls;
    public static GameObject Player;
    public static GameObject Globe;

    /// <summary>
    /// Reads commands until input ends or the game asks to quit. It prints a Status line after
    /// every line, even a blank or failing one, so output lines pair with input lines. "quit" is
    /// printed only when the game ended the loop.
    /// </summary>
    public static void Main(string[] args) {
        Start(Array.IndexOf(args, "skip-cutscene") >= 0);
        string line;
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null) {
            try {
                Run(line);
            }
            catch (Exception e) {
                // A line that fails part way can leave keys held. For "RightArrow x" the arrow is
                // held before Enum.Parse throws on x, so everything is released before the error
                // is reported.
                EngineHost.ReleaseAll();
                Console.WriteLine("error " + e.Message);
            }
            Console.WriteLine(Status());
        }
        if (EngineHost.QuitRequested) {
            Console.WriteLine("quit");
        }
    }

    /// <summary>
    /// Loads the scene, gives the window focus and runs the first frame.
    /// </summary>
    public static void Start(bool skipCutscene) {
        Build(skipCutscene);
        // Comes before the frame below, so even the first frame runs with focus.
        EngineHost.Focus(true);
        Frames(1);
    }

    /// <summary>
    /// KEY... [N] holds the keys for N frames (1 if left out); wait N; mouse X Y; enter ZONE BODY.
    /// </summary>
    public static void Run(string line) {
        // Empty entries are dropped, so extra spaces do no harm and a blank line returns at once.
        // A missing or malformed argument, such as "wait" alone or "mouse 3", throws and is
        // reported by Main.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) {
            return;
        }
        if (words[0] == "wait") {
            Frames(int.Parse(words[1]));
        }
        else if (words[0] == "mouse") {
            // Only moves the pointer and runs no frame, so a later key line such as Mouse0 is what
            // acts on it.
            EngineHost.SetMouse(float.Parse(words[1]), float.Parse(words[2]));
        }
        else if (words[0] == "enter") {
            // Find returns active objects only, so a name under Templates or on a deactivated
            // object arrives as null.
            EngineHost.Enter(GameObject.Find(words[1]), GameObject.Find(words[2]));
        }
        else {
            int frames = 1;
            foreach (string word in words) {
                // TryParse sets frames to 0 when the word is not a number, so frames is reset to 1
                // after each key. A count therefore works only after the last key: "RightArrow 50"
                // runs 50 frames, "50 RightArrow" runs 1, and "5" alone runs 5 frames with nothing
                // held.
                if (!int.TryParse(word, out frames)) {
                    EngineHost.Hold(Enum.Parse<KeyCode>(word));
                    frames = 1;
                }
            }
            Frames(frames);
            // Keys stay held only for their own line's frames, and the next line starts with none
            // held.
            EngineHost.ReleaseAll();
        }
    }

    public static void Frames(int count) {
        for (int i = 0; i < count && !EngineHost.QuitRequested; ++i) {
            EngineHost.Frame();
        }
    }

    public static string Status() {
        // One line per command. Time and fade alpha print with two decimals, and vectors and
        // rotations also print with two through the stub ToString overrides.
        return $"time {Time.time:F2} state {Game.m_puzzleState} move {SystemGame.GetMoveEnabled()} fade {Fade.color.a:F2} " +
            $"controls {Controls.activeInHierarchy} player {Player.transform.position} globe {Globe.transform.position} {Globe.transform.rotation}";
    }

    public static void Build(bool skipCutscene) {
        // Comes before any object is made, because every new GameObject registers itself with
        // EngineHost in its constructor. PlayTests also runs Build a second time in the same
        // process.
        EngineHost.Clear();
        var main = Make("SystemMain", null).AddComponent<SystemMain>();
        var templates = Make("Templates", null);
        // Everything under Templates is inactive in hierarchy, so Find and GetComponentsInChildren
        // skip it. Only Templates itself is switched off, so the apple keeps its own active flag,
        // and Instantiate copies that flag onto each clone.
        templates.SetActive(false);
        Set(main, "m_systems", new List<Component> { Make("SystemAudio", templates).AddComponent<SystemAudio>() });
        Make("Constants", null).AddComponent<Constants>();

        var apple = Body("Apple", templates, Vector3.zero);
        Zone("EatZone", apple, "MsgPlayerApple", Vector3.zero);
        // Zone returns the TriggerZone, so the name filter lands on that component; the eat zone
        // gets no filter here.
        Set(Zone("FeedZone", apple, "MsgBadgerApple", Vector3.zero), "m_triggerOnObjectName", "Badger");
        var appleEatEffect = Make("AppleEatEffect", templates);
        var appleEatParticles = appleEatEffect.AddComponent<ParticleSystem>();
        appleEatParticles.stopAction = ParticleSystemStopAction.Destroy;
        appleEatParticles.duration = 1;

        var camera = Make("MainCamera", null);
        camera.AddComponent<Camera>();
        var introCamera = Make("IntroCamera", null);
        Make("Focus", introCamera).transform.localPosition = new Vector3(0, 5, -10);

        Globe = Make("Globe", null);
        var ground = Make("Ground", Globe);
        ground.layer = 8;
        // The ground sphere has radius 10 and the player starts at local height 11, one unit above
        // the surface. PlayTests checks that walking keeps this distance.
        ground.AddComponent<SphereCollider>().radius = 10;
        Player = Body("Player", Globe, new Vector3(0, 11, 0));
        var player = Player.AddComponent<Player>();
        var stick = Make("Stick", Player);
        Set(player, "m_model", Make("Model", Player).transform);
        Set(player, "m_stick", stick.transform);
        Set(player, "m_flame", Make("Flame", stick));
        Set(player, "m_key", Make("HeldKey", Player).transform);
        // With the stub's straight-line curves this rises from 0 to 0.3 at time 0.2, falls back to
        // 0 at 0.4, and stays 0 after that.
        Set(player, "m_moveAnimationCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.2f, 0.3f), new Keyframe(0.4f, 0)));
        Set(player, "m_soundFootstep", Cue("Footstep", false));

        var globe = Globe.AddComponent<GlobeController>();
        Set(globe, "m_player", player);
        // Values 0, 1, -1, 1, 0 at each quarter of 0..1; at 0.125 the stub gives 0.5.
        Set(globe, "m_shakeCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.25f, 1), new Keyframe(0.5f, -1), new Keyframe(0.75f, 1), new Keyframe(1, 0)));
        Set(globe, "m_lantern", Body("Lantern", Globe, new Vector3(4, 12, 4)).GetComponent<Rigidbody>());
        var snow = Make("Snow", Globe).AddComponent<ParticleSystem>();
        snow.maxParticles = 100;
        Set(globe, "m_snowParticleSystem", snow);

        var stickInTree = Body("StickInTree", Globe, new Vector3(-1.9f, 7.75f, -10.9f));
        Zone("StickZone", stickInTree, "MsgGetStick", Vector3.zero);
        var key = Body("Key", Globe, new Vector3(-3.18f, 7.36f, -0.15f));
        key.AddComponent<Animator>().enabled = false;
        Zone("KeyZone", key, "MsgGetKey", Vector3.zero);
        var apples = Make("Apples", Globe);
        var houseGlass = Make("HouseGlass", Globe);

        // Every Set below writes a field by name, so renaming a field in SystemGame makes Build
        // throw here.
        Game = Make("SystemGame", null).AddComponent<SystemGame>();
        Set(Game, "m_skipCutscene", skipCutscene);
        Fade = Make("Fade", null).AddComponent<Image>();
        Fade.color = new Color(0, 0, 0, 0);
        Set(Game, "m_guiFadeToBlack", Fade);
        var title = Make("Title", null);
        Set(Game, "m_guiTitle", title);
        Set(Game, "m_guiTitleText", Make("TitleText", title).AddComponent<Text>().gameObject);
        Set(Game, "m_guiLannevexText", Make("LogoText", title).AddComponent<Text>().gameObject);
        var story = Make("Story", null);
        Set(story.AddComponent<Story>(), "m_text", story.AddComponent<Text>());
        Set(Game, "m_story", story.GetComponent<Story>());
        Controls = Make("Controls", null);
        Controls.AddComponent<Image>();
        Controls.AddComponent<Text>().text = "Tilt: arrows, WASD or drag. Shake: Space or right click. Hint: H or F1. Controls: Return or Escape.";
        Controls.SetActive(false);
        Set(Game, "m_guiControls", Controls.transform);
        Set(Game, "m_UISnowParticles", Make("UISnow", null).AddComponent<ParticleSystem>().gameObject);
        foreach (var sound in new[] { "FireAmbience", "WindAmbience", "Music" }) {
            // Field names come from lowering the first letter, so "FireAmbience" goes to
            // m_fireAmbience. These three loop; the six below do not.
            Set(Game, "m_" + char.ToLower(sound[0]) + sound.Substring(1), Cue(sound, true));
        }
        foreach (var sound in new[] { "TitleSting", "PlayerSpawn", "DoorUnlock", "PlayerEnterHouse", "SoundEatApple", "SoundKeyFly" }) {
            Set(Game, "m_" + char.ToLower(sound[0]) + sound.Substring(1), Cue(sound, false));
        }
        Set(Game, "m_player", player);
        Set(Game, "m_applePrefab", apple);
        Set(Game, "m_appleSpawnPositions", new[] { Make("AppleSpawn1", Globe, new Vector3(6, 9, 0)).transform, Make("AppleSpawn2", Globe, new Vector3(-6, 9, 0)).transform });
        Set(Game, "m_appleContainer", apples.transform);
        Set(Game, "m_stickInTree", stickInTree);
        Set(Game, "m_badger", Body("Badger", Globe, new Vector3(0, 10, 8)));
        Set(Game, "m_key", key);
        Set(Game, "m_fire", Zone("Fire", Globe, "MsgFire", new Vector3(5, 10, -5)).transform);
        // Stump and Door are not handed to SystemGame; commands reach them by name, as in "enter
        // Door Player".
        Zone("Stump", Globe, "MsgStump", new Vector3(0, 10, 7));
        Zone("Door", Globe, "MsgDoor", new Vector3(0, 10, -8));
        Set(Game, "m_houseGlassRenderers", new[] { houseGlass.AddComponent<Renderer>() });
        Set(Game, "m_houseGlassLightsOnColor", new Color(1, 0.9f, 0.5f));
        Set(Game, "m_appleEatEffect", appleEatEffect);
        Set(Game, "m_camera", camera.AddComponent<GlobeCamera>());
        Set(Game, "m_introCamera", introCamera.AddComponent<RotationAnimator>());
    }

    /// <summary>
    /// Parents without keeping world position, so localPosition is relative to the parent. A null
    /// parent makes a root object, and a left-out position means the origin.
    /// </summary>
    private static GameObject Make(string name, GameObject parent, Vector3 localPosition = default(Vector3)) {
        var made = new GameObject(name);
        made.transform.SetParent(parent?.transform, false);
        made.transform.localPosition = localPosition;
        return made;
    }

    private static GameObject Body(string name, GameObject parent, Vector3 localPosition) {
        var body = Make(name, parent, localPosition);
        body.AddComponent<Rigidbody>();
        body.AddComponent<SphereCollider>();
        return body;
    }

    /// <summary>
    /// Unlike Body, a zone gets a collider but no Rigidbody.
    /// </summary>
    private static TriggerZone Zone(string name, GameObject parent, string message, Vector3 localPosition) {
        var zone = Make(name, parent, localPosition);
        zone.AddComponent<SphereCollider>();
        var trigger = zone.AddComponent<TriggerZone>();
        Set(trigger, "m_message", message);
        return trigger;
    }

    private static AudioCue Cue(string name, bool loop) {
        var cue = ScriptableObject.CreateInstance<AudioCue>();
        // Unity's AudioClip.Create takes sample count, channels, frequency and a streaming flag,
        // so each clip is 11025 / 22050 = 0.5 seconds of mono sound.
        Set(cue, "m_clips", new[] { AudioClip.Create(name, 11025, 1, 22050, false) });
        Set(cue, "m_loop", loop);
        return cue;
    }

    /// <summary>Sets a serialized field, as Unity's scene loader does.</summary>
    private static void Set(object target, string field, object value) {
        // GetField on the runtime type finds public and non-public instance fields, but not
        // private fields declared in a base class. An unknown name gives null, and the SetValue
        // call then throws NullReferenceException. A value of the wrong type makes SetValue throw
        // ArgumentException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
    }
}
