/*
 * Checks movement, jumping, the rope, hiding, death, the reload, music parameters, zones and the
 * Repeater by running Level1 commands, then reading object state and the console text that the
 * FMOD and Level1 code write. The constructor sends the console into a StringWriter and rebuilds
 * the scene. The scene list, Level1's fields and the console are static, so tests must not run in
 * parallel. Run empties the buffer and returns only what its commands printed, so tests that send
 * messages outside Run read the buffer directly. Place moves the player without changing its
 * velocity.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test builds Level1 afresh with the start's own code and drives it through its frame loop.
public class Level1Tests
{
    readonly StringWriter output = new();
    GameObject player;
    PlayerController controller;
    Rigidbody2D body;
    Animator animator;

    public Level1Tests()
    {
        Console.SetOut(output);
        Fresh();
    }

    void Fresh()
    {
        // Destroying every object first sends OnDestroy, which stops the previous test's music,
        // and empties the scene so Build's Start messages reach only the new level.
        foreach (var g in Object.FindObjectsOfType<GameObject>())
            Object.DestroyImmediate(g);
        Level1.Build();
        player = Level1.Player;
        controller = player.GetComponent<PlayerController>();
        body = player.GetComponent<Rigidbody2D>();
        animator = player.transform.GetChild(0).GetComponent<Animator>();
    }

    string Run(params string[] commands)
    {
        output.GetStringBuilder().Clear();
        foreach (var command in commands)
            Level1.Run(command);
        return output.ToString();
    }

    void Place(float x, float y) => player.transform.position = new Vector3(x, y, 0);

    /// <summary>
    /// Split gives one more piece than there are matches: "a Jump b Jump" split on "Jump" gives
    /// three pieces, so 2.
    /// </summary>
    static int Count(string text, string part) => text.Split(part).Length - 1;

    /// <summary>
    /// Only active objects count, and the result is null when none has the tag.
    /// </summary>
    static GameObject Tagged(string tag) => GameObject.FindGameObjectWithTag(tag);

    [Fact]
    public void Walk_PushesMirrorsAndDamps()
    {
        Run("right 1");
        Assert.Equal(1, body.velocity.x, 3);
        Run("wait 1");
        // Without input on the ground, the speed falls to 0.9 of itself in one frame.
        Assert.Equal(0.9f, body.velocity.x, 3);
        Run("left 20");
        Assert.Equal(-1, player.transform.GetChild(0).localScale.x);
        Assert.True(animator.GetBool("IsWalking"));
        Place(660, 5);
        body.velocity = new Vector2(1, 5);
        Run("wait 1");
        // At y 5 the player is airborne, where the expected damping is 0.92 instead.
        Assert.Equal(0.92f, body.velocity.x, 3);
        Run("wait 200");
        Assert.False(animator.GetBool("IsWalking"));
    }

    [Fact]
    public void Jump_PushesUpWithSound()
    {
        var text = Run("jump");
        Assert.Contains("FMOD start event:/Player/Jump at (660, 0, 0)", text);
        Assert.True(body.velocity.y > 8);
        Assert.True(animator.GetBool("Jump") && animator.GetBool("InAir"));
    }

    [Fact]
    public void SecondJump_RefusedUntilRestOrTouchdown()
    {
        // The jump after 10 frames comes while still airborne and is refused; after 100 frames the
        // player has landed, so there are two jump sounds, a landing, and no falling sound for a
        // jump.
        var text = Run("jump", "wait 10", "jump", "wait 100", "jump");
        Assert.Equal(2, Count(text, "Player/Jump"));
        Assert.Contains("Player/Landing", text);
        Assert.DoesNotContain("Player/Falling", text);
        Run("wait 5");
        // Placed at rest on the ground, a jump is refused after 30 frames of rest and accepted
        // after 20 more.
        Place(660, 0);
        body.velocity = Vector2.zero;
        Assert.Equal(0, Count(Run("wait 30", "jump"), "Player/Jump"));
        Assert.Equal(1, Count(Run("wait 20", "jump"), "Player/Jump"));
    }

    [Fact]
    public void StepDown_FallsLongAndLands()
    {
        // Half a unit left of x 700, walking right crosses onto the ground at -10, so the player
        // falls from y 0 and lands with a downward speed in the teens.
        Place(699.5f, 0);
        var text = Run("right 20", "wait 100");
        Assert.Equal(1, Count(text, "FMOD start event:/Player/Falling"));
        Assert.Matches(@"Landing Speed = -1\d", text);
        var dust = Object.FindObjectsOfType<ParticleSystem>().Single(p => p.isPlaying);
        Assert.Equal(-11.66f, dust.transform.position.y, 3);
        Assert.False(animator.GetBool("InAir"));
    }

    [Fact]
    public void Rope_GrabSwingAndRelease()
    {
        var rope = Tagged("Rope");
        var ropeBody = rope.GetComponent<Rigidbody2D>();
        Place(688, 0);
        body.velocity = new Vector2(3.6f, 0);
        var text = Run("use");
        Assert.Contains("Player/Rope at", text);
        Assert.Same(rope.transform, player.transform.parent);
        Assert.False(body.simulated);
        Assert.True(animator.GetBool("IsSwing"));
        // Grabbing the rope runs its TriggerLink, which activates the hide spot.
        Assert.True(Tagged("Hide").GetComponent<TriggerActivation>().IsActivated);
        var pushed = ropeBody.velocity.x;
        Assert.True(pushed > 0.5f);
        var ropeX = rope.transform.position.x;
        Run("right 1");
        // Each frame of right input on the rope adds 5 / 60 to the rope's x velocity.
        Assert.Equal(pushed + 5 / 60f, ropeBody.velocity.x, 3);
        Assert.Equal(ropeX, player.transform.position.x, 3);
        // While swinging, the player stays at the rope's x and 2 below it.
        Assert.Equal(-2, player.transform.position.y - rope.transform.position.y, 3);
        text = Run("use");
        Assert.Contains("Player/RopeEnd", text);
        Assert.Null(player.transform.parent);
        // The expected release speed is the rope's x velocity scaled by 100 / 60, then one
        // airborne damping of 0.92.
        Assert.Equal(ropeBody.velocity.x * 100 / 60 * 0.92f, body.velocity.x, 2);
        Assert.False(rope.GetComponent<CircleCollider2D>().enabled);
        Assert.False(animator.GetBool("IsSwing"));
        // The rope's collider comes back only after the player has waited, jumped and landed.
        Run("wait 50", "jump", "wait 120");
        Assert.True(rope.GetComponent<CircleCollider2D>().enabled);
    }

    [Fact]
    public void Hide_RefusedUntilActivatedThenToggles()
    {
        Place(696, 0);
        Assert.DoesNotContain("Player/Hide", Run("use"));
        Assert.False(controller.IsHidden);
        Place(688, 0);
        // Using twice grabs the rope and lets go of it, which activates the hide spot.
        Run("use", "use");
        Place(696, 0);
        Assert.Contains("Player/Hide", Run("use"));
        Assert.True(controller.IsHidden && animator.GetBool("IsHidden"));
        Assert.Contains("Player/UnHide", Run("use"));
        Assert.False(controller.IsHidden);
    }

    [Fact]
    public void NoInput_WhileHiddenOrDead()
    {
        // Setting the flag directly hides the player without the hide sound, and input must then
        // be ignored.
        controller.IsHidden = true;
        var text = Run("right 30", "jump");
        Assert.Equal(660, player.transform.position.x);
        Assert.DoesNotContain("Player/Jump", text);
        controller.IsHidden = false;
        controller.die();
        text = Run("right 30", "jump");
        Assert.Equal(660, player.transform.position.x);
        Assert.DoesNotContain("Player/Jump", text);
    }

    [Fact]
    public void Pit_DiesAndReloadsLevel1()
    {
        // Walking left from 660 reaches the pit between 645 and 652, where the ground is at -100,
        // and the player falls to its death.
        var text = Run("left 60", "wait 80");
        Assert.Contains("Player/Death", text);
        Assert.True(animator.GetBool("IsDead"));
        // The extra 180 frames let the death play out until Level1 loads again, which destroys
        // every object and so stops the monster's attack sound and the music.
        text = Run("wait 180");
        Assert.Contains("Level1 loaded", text);
        Assert.Contains("FMOD stop event:/Monster/Attack", text);
        Assert.Contains("FMOD stop event:/Music/Level", text);
        // The test's own player field still holds the destroyed player, while Level1.Player is the
        // new one at the start position.
        Assert.NotSame(player, Level1.Player);
        Assert.Equal(660, Level1.Player.transform.position.x);
    }

    [Fact]
    public void Death_BelowMinus5LeftOf700OrBelowMinus34()
    {
        // Right of 700 the ground is at -10, so y -6 is alive and y -35 is not; left of 700, y -6
        // is already fatal. Fresh is needed in between because the player stays dead.
        Place(701, -6);
        Assert.DoesNotContain("Player/Death", Run("wait 1"));
        Place(701, -35);
        body.velocity = new Vector2(5, -20);
        Assert.Contains("Player/Death", Run("wait 1"));
        // Dying zeroes the x velocity and cuts the fall of -20 to above -1 within the same frame.
        Assert.Equal(0, body.velocity.x);
        Assert.True(body.velocity.y > -1);
        Fresh();
        Place(699, -6);
        Assert.Contains("Player/Death", Run("wait 1"));
    }

    [Fact]
    public void MonsterAndHome_SetMusicDistances()
    {
        var text = Run("wait 1");
        // Player (660, 0) and monster (694, 4): √(34² + 4²) = √1172 ≈ 34.23; home (720, -10):
        // √(60² + 10²) = √3700 ≈ 60.83.
        Assert.Contains("FMOD event:/Music/Level Monster = 34.23", text);
        Assert.Contains("FMOD event:/Music/Level Home = 60.83", text);
        Object.DestroyImmediate(Tagged("Enemy"));
        Assert.Contains("Monster = 10000", Run("wait 1"));
    }

    [Fact]
    public void SpeechBubble_ShowsOnceForItsDuration()
    {
        controller.SetSpeechBubble(1);
        Assert.True(controller.SpeechBubble.gameObject.activeSelf);
        Assert.Same(controller.Emoticons[1], controller.SpeechBubble.transform.GetChild(0).GetComponent<SpriteRenderer>().sprite);
        // 90 frames is 1.5 s, inside the 2 s duration. The second call must not restart the timer,
        // since 130 frames (about 2.17 s) after the first call the bubble is hidden.
        Run("wait 90");
        controller.SetSpeechBubble(0);
        Run("wait 40");
        Assert.False(controller.SpeechBubble.gameObject.activeSelf);
    }

    [Fact]
    public void Footsteps_TakeTheSurfaceOfTheLastZone()
    {
        // 60 frames to the right reach the grass zone (663 to 667), with a footstep every 20
        // frames; 100 more reach the wood zone. Surface is expected as 3 for grass and 4 for wood.
        var text = Run("right 60");
        Assert.Contains("Surface: Grass", text);
        Assert.Contains("FMOD event:/Player/Footstep Surface = 3", text);
        Assert.Contains("FMOD start event:/Player/Footstep at", text);
        text = Run("right 100");
        Assert.Contains("Surface: Wood", text);
        Assert.Contains("Footstep Surface = 4", text);
    }

    [Fact]
    public void LevelMusic_HalfStepThenLevel()
    {
        var text = Run("right 200");
        // Crossing the zone at 681.5 sends 1.5 before the zone at 684, with transitionIn off,
        // sends 2.
        Assert.True(text.IndexOf("Level = 1.5") < text.IndexOf("Level = 2"));
        // A zone built by hand with toLevel2 off is messaged directly rather than through Frame,
        // and must send 2.5 on the way in and 3 once transitionIn is off.
        var zone = Level1.Make("Zone", 0, 0).AddComponent<FMODLevelChange>();
        zone.playerController = controller;
        zone.toLevel2 = false;
        zone.gameObject.SendMessage("Start");
        zone.gameObject.SendMessage("OnTriggerEnter2D", player.GetComponent<CapsuleCollider2D>());
        zone.transitionIn = false;
        zone.gameObject.SendMessage("OnTriggerEnter2D", player.GetComponent<CapsuleCollider2D>());
        Assert.Contains("Level = 2.5", output.ToString());
        Assert.Contains("Level = 3", output.ToString());
    }

    [Fact]
    public void Reverb_OnlyWhileInside()
    {
        // x 676 lies in the reverb zone (675 to 679), so the first frame enters it, and 40 frames
        // of walking right leave it.
        Place(676, 0);
        Assert.Contains("FMOD start snapshot:/Reverb", Run("wait 1"));
        Assert.Contains("FMOD stop snapshot:/Reverb", Run("right 40"));
    }

    [Fact]
    public void Zones_IgnoreAnythingButThePlayer()
    {
        var other = Level1.Make("Rock", 0, 0).AddComponent<CapsuleCollider2D>();
        // The buffer still holds the build's output, since Run is not called here.
        output.GetStringBuilder().Clear();
        foreach (var zone in Object.FindObjectsOfType<FMODSurfaceTrigger>().Cast<Component>()
            .Concat(Object.FindObjectsOfType<FMODReverbToogle>()).Concat(Object.FindObjectsOfType<FMODLevelChange>()))
        {
            zone.gameObject.SendMessage("OnTriggerEnter2D", other);
            zone.gameObject.SendMessage("OnTriggerExit2D", other);
        }
        Assert.Equal("", output.ToString());
    }

    [Fact]
    public void MonsterSounds_StartAtTheMonster()
    {
        Tagged("Enemy").transform.position = new Vector3(1, 2, 0);
        // 120 frames hold three multiples of 40 wherever the shared frame counter stands, so each
        // monster sound plays.
        var text = Run("wait 120");
        Assert.Contains("FMOD start event:/Monster/WingFlap at (1, 2, 0)", text);
        Assert.Contains("FMOD start event:/Monster/Attack at (1, 2, 0)", text);
    }

    [Fact]
    public void Repeater_CopiesAlongEitherAxisThenClears()
    {
        var tile = Level1.Make("Tile", 10, 20);
        tile.AddComponent<SpriteRenderer>().size = new Vector2(2, 3);
        var repeater = tile.AddComponent<Repeater>();
        repeater.Before = 2;
        repeater.After = 1;
        repeater.Offset = new Vector2(0.5f, 1);
        repeater.Create();
        // Width 2 plus offset 0.5 gives a step of 2.5 around x 10: two copies before, at 5 and
        // 7.5, and one after, at 12.5.
        Assert.Equal(new[] { 5f, 7.5f, 12.5f }, Enumerable.Range(0, 3).Select(i => tile.transform.GetChild(i).position.x).Order());
        repeater.Horizonzal = false;
        // A second Create replaces the copies rather than adding to them; vertically the step is
        // height 3 plus 1 = 4 around y 20, giving 12, 16 and 24.
        repeater.Create();
        Assert.Equal(3, tile.transform.childCount);
        Assert.Equal(new[] { 12f, 16f, 24f }, Enumerable.Range(0, 3).Select(i => tile.transform.GetChild(i).position.y).Order());
        repeater.Clear();
        Assert.Equal(0, tile.transform.childCount);
        // Only the tile's own Repeater is left, so Clear takes the copies out of the scene, not
        // just off the tile.
        Assert.Single(Object.FindObjectsOfType<Repeater>());
    }
}
