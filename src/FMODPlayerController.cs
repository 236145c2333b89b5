/*
 * Turns the player's actions into FMOD sounds and keeps the level music and the reverb snapshot
 * going. Start subscribes to PlayerController's events and creates the music and reverb instances,
 * starting only the music. Each action event then plays a one-shot through Play, and the monster
 * and home distances become music parameters. The public methods set the footstep surface, the
 * music level and the reverb, and they need Start to have run first. OnDestroy stops and releases
 * both long-lived instances.
 */
using UnityEngine;
using FMODUnity;

/// <summary>
/// The player's sounds and the level's music, driven by PlayerController's events, the sprite's
/// TakeStep animation event and the trigger zones.
/// </summary>
public class FMODPlayerController : MonoBehaviour
{
    public string music = "event:/Music/Level";
    public string reverb = "snapshot:/Reverb";
    public string footstep = "event:/Player/Footstep";
    public string jump = "event:/Player/Jump";
    public string falling = "event:/Player/Falling";
    public string landing = "event:/Player/Landing";
    public string death = "event:/Player/Death";
    public string hide = "event:/Player/Hide";
    public string unHide = "event:/Player/UnHide";
    public string rope = "event:/Player/Rope";
    public string ropeEnd = "event:/Player/RopeEnd";
    FMOD.Studio.EventInstance musicInstance;
    FMOD.Studio.EventInstance reverbInstance;
    /// <summary>
    /// Base until switchSurface is called; OnStep sends it as the float Surface parameter of each
    /// footstep.
    /// </summary>
    FMODSurfaceTrigger.Surface surface = FMODSurfaceTrigger.Surface.Base;

    // Start is called before the first frame update
    void Start()
    {
        var player = GetComponent<PlayerController>();
        player.OnDie += () => Play(death);
        player.OnJump += () => Play(jump);
        player.OnFalling += () => Play(falling);
        player.OnTouchdown += speed => Play(landing, "Speed", speed);
        player.OnHide += () => Play(hide);
        player.OnUnHide += () => Play(unHide);
        player.OnRope += () => Play(rope);
        player.OnRopeEnd += () => Play(ropeEnd);
        // These lambdas read the musicInstance field when the event fires, so they work although
        // the instance is created below, as long as no event fires before Start ends.
        player.OnMonsterNear += closest => musicInstance.setParameterByName("Monster", closest);
        player.OnHomeNear += closest => musicInstance.setParameterByName("Home", closest);

        // The reverb is created here but only sounds once switchReverb(true) starts it.
        reverbInstance = RuntimeManager.CreateInstance(reverb);
        musicInstance = RuntimeManager.CreateInstance(music);
        musicInstance.start();
    }

    /// <summary>
    /// Starts a new instance at the player's position, with one parameter where given.
    /// </summary>
    void Play(string path, string parameter = null, float value = 0)
    {
        var instance = RuntimeManager.CreateInstance(path);
        if (parameter != null)
            instance.setParameterByName(parameter, value);
        // The position is set once, before start, so the sound stays where the player was when it
        // began.
        instance.set3DAttributes(RuntimeUtils.To3DAttributes(transform.position));
        instance.start();
        // Releasing right after start lets FMOD free the one-shot once it has finished playing.
        instance.release();
    }

    public void OnStep()
    {
        Play(footstep, "Surface", (float)surface);
    }

    public void switchSurface(FMODSurfaceTrigger.Surface surface)
    {
        this.surface = surface;
    }

    public void OnLevelChange(float level)
    {
        musicInstance.setParameterByName("Level", level);
    }

    public void switchReverb(bool on)
    {
        if (on)
            reverbInstance.start();
        else
            reverbInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
    }

    void OnDestroy()
    {
        // Level1 destroys every object before a reload, and this stop is what ends the old music
        // then.
        musicInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        musicInstance.release();
        reverbInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        reverbInstance.release();
    }
}
