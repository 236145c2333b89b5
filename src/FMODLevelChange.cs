/*
 * Trigger zone that sends a level value to the player's FMODPlayerController when the object named
 * "PlayerCharacter" enters it.
 */
using UnityEngine;

public class FMODLevelChange : MonoBehaviour
{
    public PlayerController playerController;
    FMODPlayerController fmodController;
    Collider2D playerBody;
    public bool toLevel2 = true;
    public bool toLevel3 = false;
    public bool transitionIn = true;
    float level = 1;


    void Start()
    {
        playerBody = playerController.GetComponent<CapsuleCollider2D>();
        fmodController = playerController.GetComponent<FMODPlayerController>();
        // toLevel2 picks level 2; when it is false the level is 3.
        if (toLevel2)
        {
            level = 2;
        }
        else
        {
            level = 3;
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.name == "PlayerCharacter")
        {   
            if (transitionIn)
            {
                // With transitionIn, the value is half a level below the target, so level 2 sends
                // 1.5; otherwise the whole number is sent.
                fmodController.OnLevelChange(level - 0.5f);
            }
            else
            {
                fmodController.OnLevelChange(level);
            }
        }
    }
}
