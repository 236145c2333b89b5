/*
 * Trigger zone that logs its Surface value and passes it to the player's FMODPlayerController when
 * the object named "PlayerCharacter" enters.
 */
using UnityEngine;

public class FMODSurfaceTrigger : MonoBehaviour
{
    public enum Surface {Base, Concrete, Sand, Grass, Wood, Dirt};
    public Surface surface = Surface.Concrete;
    public PlayerController playerController;
    FMODPlayerController fmodController;
    Collider2D playerBody;

    // Start is called before the first frame update
    void Start()
    {
        playerBody = playerController.GetComponent<CapsuleCollider2D>();
        fmodController = playerController.GetComponent<FMODPlayerController>();
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.name == "PlayerCharacter")
        {
            Debug.Log("Surface: " + surface.ToString());
            // Leaving the zone resets nothing, so the last surface entered stays in effect.
            fmodController.switchSurface(surface);
        } 
    }
}
