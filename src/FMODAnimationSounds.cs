/*
 * Plays three FMOD Studio events at this object's position, with public play methods that other
 * components or animation events can call. Start creates one instance per event path, Update moves
 * all three to the object's current position every frame, and OnDestroy stops and releases them.
 * Each instance is created once and reused, so a play method starts the same instance each time.
 */
using UnityEngine;
using FMODUnity;

public class FMODAnimationSounds : MonoBehaviour
{
    /// <summary>
    /// sound1 and sound3 share a default path but get separate instances, so both can sound at
    /// once.
    /// </summary>
    public string sound1 = "event:/Monster/WingFlap";
    public string sound2 = "event:/Monster/Attack";
    public string sound3 = "event:/Monster/WingFlap";
    FMOD.Studio.EventInstance soundInstance1;
    FMOD.Studio.EventInstance soundInstance2;
    FMOD.Studio.EventInstance soundInstance3;

    // Start is called before the first frame update
    void Start()
    {
        soundInstance1 = RuntimeManager.CreateInstance(sound1);
        soundInstance2 = RuntimeManager.CreateInstance(sound2);
        soundInstance3 = RuntimeManager.CreateInstance(sound3);
    }

    // Update is called once per frame
    void Update()
    {
        soundInstance1.set3DAttributes(RuntimeUtils.To3DAttributes(this.gameObject.transform.position));
        soundInstance2.set3DAttributes(RuntimeUtils.To3DAttributes(this.gameObject.transform.position));
        soundInstance3.set3DAttributes(RuntimeUtils.To3DAttributes(this.gameObject.transform.position));
        
    }

    public void playSound1()
    {
        soundInstance1.start();
    }

    public void playSound2()
    {
        soundInstance2.start();
    }

    public void playSound3()
    {
        soundInstance3.start();
    }     

    // Stop and free the instances with this object, for example when the level reloads.
    void OnDestroy()
    {
        soundInstance1.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        soundInstance1.release();
        soundInstance2.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        soundInstance2.release();
        soundInstance3.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        soundInstance3.release();
    }
}
