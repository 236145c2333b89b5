using UnityEngine;

public class FMODAnimationEventTrigger : MonoBehaviour
{

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Animation event. The parent must carry an FMODPlayerController.
    /// </summary>
    public void TakeStep() {
        transform.parent.GetComponent<FMODPlayerController>().OnStep();
    }
}
