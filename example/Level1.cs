// The start: does Unity's part for the scripts. It builds Level1 in code, runs frames at 60 fps,
// moves the bodies and sends the trigger messages and animation events, from typed commands.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class Level1
{
    /// <summary>
    /// Every Build replaces this, so a reference kept from before a reload points at the destroyed
    /// player; Run and the tests read the current one here.
    /// </summary>
    public static GameObject Player;
    static GameObject monster;
    /// <summary>
    /// The zones that Frame tests for overlap with the player; Build clears it so zones destroyed
    /// by a reload are no longer tested.
    /// </summary>
    static readonly List<GameObject> zones = new();
    /// <summary>
    /// The zones the player overlapped at the end of the last frame, so each crossing sends one
    /// enter and one exit message.
    /// </summary>
    static readonly HashSet<GameObject> inside = new();
    /// <summary>
    /// Counts frames since the program began; Build does not reset it, so footstep and
    /// monster-sound timing carries on across reloads.
    /// </summary>
    static int frame;
    static readonly string[] flags = { "Jump", "InAir", "IsWalking", "IsSwing", "IsHidden", "IsDead" };

    // The ground: y 0 with a pit at x 645 to 652, and y -10 right of x 700.
    static float Ground(float x) => x >= 700 ? -10 : x > 645 && x < 652 ? -100 : 0;

    public static GameObject Make(string name, float x, float y, string tag = "Untagged")
    {
        var g = new GameObject(name) { tag = tag };
        g.transform.position = new Vector3(x, y, 0);
        return g;
    }

    // A trigger zone over x ± width / 2, pointed at the player.
    static T Zone<T>(float x, float width) where T : MonoBehaviour, new()
    {
        var g = Make(typeof(T).Name, x, 0);
        g.transform.localScale = new Vector3(width, 1, 1);
        zones.Add(g);
        var zone = g.AddComponent<T>();
        // T must declare a public field named playerController, or GetField gives null and
        // SetValue throws; Player must already exist.
        typeof(T).GetField("playerController").SetValue(zone, Player.GetComponent<PlayerController>());
        return zone;
    }

    public static void Build()
    {
        zones.Clear();
        inside.Clear();
        Player = Make("PlayerCharacter", 660, 0);
        Player.AddComponent<Rigidbody2D>();
        Player.AddComponent<CapsuleCollider2D>();
        // The sprite must stay the player's first child, since Frame and Run reach its Animator
        // through GetChild(0).
        var sprite = Make("Sprite", 660, 0);
        sprite.transform.SetParent(Player.transform);
        sprite.AddComponent<Animator>();
        sprite.AddComponent<FMODAnimationEventTrigger>();
        var controller = Player.AddComponent<PlayerController>();
        controller.Speed = 60;
        controller.JumpSpeed = 500;
        controller.UseDistance = 3;
        controller.SpeechBubbleDuration = 2;
        controller.SpeechBubble = Make("SpeechBubble", 660, 3).AddComponent<SpriteRenderer>();
        Make("Emoticon", 660, 3).AddComponent<SpriteRenderer>().transform.SetParent(controller.SpeechBubble.transform);
        controller.Emoticons = new[] { new Sprite(), new Sprite() };
        controller.JumpEffect = Make("JumpEffect", 0, 0).AddComponent<ParticleSystem>();
        Player.AddComponent<FMODPlayerController>();

        // The zones span x 663 to 667 (grass), 669 to 673 (wood), 675 to 679 (reverb), and 680.5
        // to 682.5 and 683 to 685 (level change), all right of the start at 660.
        Zone<FMODSurfaceTrigger>(665, 4).surface = FMODSurfaceTrigger.Surface.Grass;
        Zone<FMODSurfaceTrigger>(671, 4).surface = FMODSurfaceTrigger.Surface.Wood;
        Zone<FMODReverbToogle>(677, 4);
        Zone<FMODLevelChange>(681.5f, 2);
        Zone<FMODLevelChange>(684, 2).transitionIn = false;

        var hide = Make("HideSpot", 696, 0, "Hide").AddComponent<TriggerActivation>();
        var rope = Make("Rope", 688, 2, "Rope");
        rope.AddComponent<Rigidbody2D>();
        rope.AddComponent<CircleCollider2D>();
        rope.AddComponent<TriggerLink>().Activation = hide;
        monster = Make("Monster", 694, 4, "Enemy");
        monster.AddComponent<FMODAnimationSounds>();
        Make("Home", 720, -10, "Home");

        // Start goes out only after the whole level exists, so any object's Start can look up any
        // other object.
        foreach (var g in Object.FindObjectsOfType<GameObject>())
            g.SendMessage("Start");
    }

    public static void Frame(float horizontal, string button)
    {
        Time.deltaTime = 1 / 60f;
        Input.axes["Horizontal"] = horizontal;
        // Clearing first makes a button count as pressed for exactly one frame.
        Input.buttonsDown.Clear();
        if (button != null)
            Input.buttonsDown.Add(button);
        // Order within a frame: Update, physics, trigger messages, animation events, then any
        // scene reload.
        foreach (var g in Object.FindObjectsOfType<GameObject>())
            g.SendMessage("Update");

        // Bodies with simulated off, such as the player on the rope, neither move nor have their
        // force cleared.
        foreach (var body in Object.FindObjectsOfType<Rigidbody2D>().Where(b => b.simulated))
        {
            // Unit mass: a totalForce of (60, 0) adds 60 / 60 = 1 to velocity.x in one frame.
            var velocity = body.velocity + body.totalForce * Time.deltaTime;
            body.totalForce = Vector2.zero;
            var position = body.transform.position;
            // Gravity acts on the player only, so the rope body never falls.
            if (body.gameObject == Player)
                velocity.y -= 9.81f * Time.deltaTime;
            var next = new Vector3(position.x + velocity.x * Time.deltaTime, position.y + velocity.y * Time.deltaTime, position.z);
            var ground = Ground(next.x);
            // The player lands only when it crosses the ground this frame from at or above it.
            // Stepping right from x 699.5 at y 0 gives ground -10, so it keeps falling until y
            // passes -10; over the pit the ground is -100, so it drops through y 0.
            if (body.gameObject == Player && next.y < ground && position.y >= ground)
            {
                next.y = ground;
                velocity.y = 0;
            }
            body.velocity = velocity;
            body.transform.position = next;
        }

        var player = Player.transform.position;
        foreach (var zone in zones)
        {
            // Overlap is tested on x only and strictly: the zone at 665, width 4, holds the player
            // for 663 < x < 667.
            var within = Mathf.Abs(player.x - zone.transform.position.x) < zone.transform.localScale.x / 2;
            // Add succeeds only on entering and Remove only on leaving, so a message goes out only
            // when the state changes.
            if (within ? inside.Add(zone) : inside.Remove(zone))
                zone.SendMessage(within ? "OnTriggerEnter2D" : "OnTriggerExit2D", Player.GetComponent<CapsuleCollider2D>());
        }

        ++frame;
        var sprite = Player.transform.GetChild(0).gameObject;
        // At 60 fps this gives three footsteps a second while IsWalking is set.
        if (frame % 20 == 0 && sprite.GetComponent<Animator>().GetBool("IsWalking"))
            sprite.SendMessage("TakeStep");
        // Every 40 frames the monster gets playSound1 to playSound3 in turn: frame 40 gives 2,
        // frame 80 gives 3, frame 120 gives 1.
        if (frame % 40 == 0)
            monster.SendMessage("playSound" + (frame / 40 % 3 + 1));

        // The reload waits until the end of the frame, so the frame finishes with the old objects;
        // destroying them sends OnDestroy before Build makes new ones.
        if (SceneManager.requested == "_Scenes/Level1")
        {
            SceneManager.requested = null;
            foreach (var g in Object.FindObjectsOfType<GameObject>())
                Object.DestroyImmediate(g);
            Console.WriteLine("Level1 loaded");
            Build();
        }
    }

    // right N, left N, wait N: N frames; jump, use: the button for one frame.
    public static string Run(string command)
    {
        // A missing count means one frame, a count that is not a number throws FormatException,
        // and 0 or less runs no frames; any verb but right, left, jump and use acts as wait.
        var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var frames = words.Length > 1 ? int.Parse(words[1]) : 1;
        for (var i = 0; i < frames; ++i)
            Frame(words[0] == "right" ? 1 : words[0] == "left" ? -1 : 0,
                words[0] == "jump" ? "Jump" : words[0] == "use" ? "Use" : null);
        var p = Player.transform.position;
        var v = Player.GetComponent<Rigidbody2D>().velocity;
        var animator = Player.transform.GetChild(0).GetComponent<Animator>();
        // Numbers print with at most two decimals (660.0167 as 660.02), followed by the names of
        // the animator flags that are true.
        return $"> {command}: at ({p.x:0.##}, {p.y:0.##}) moving ({v.x:0.##}, {v.y:0.##}) {string.Join(" ", flags.Where(animator.GetBool))}";
    }
}
