/*
 * Turns reverb on through the player's FMODPlayerController while the object named
 * "PlayerCharacter" is inside this trigger, and off when it leaves.
 */
using UnityEngine;

public class FMODReverbToogle : MonoBehaviour
{
    public PlayerController playerController;
    FMODPlayerController fmodController;
    Collider2D playerBody;

    // Start is called before the first frame update
    void Start()
    {
        playerBody = playerController.GetComponent<CapsuleCollider2D>();
        // Needs playerController assigned before Start, because both trigger handlers use the
        // controller taken from it.
        fmodController = playerController.GetComponent<FMODPlayerController>();
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.name == "PlayerCharacter")
        {
            fmodController.switchReverb(true);
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        if (other.name == "PlayerCharacter")
        {
            fmodController.switchReverb(false);
        }
    }
}
