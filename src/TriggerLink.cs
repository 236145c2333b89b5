using UnityEngine;

/// <summary>
/// Activates the linked TriggerActivation when executed.
/// </summary>
public class TriggerLink : MonoBehaviour
{
    public TriggerActivation Activation;

    public void TriggerExecute()
    {
        Activation.IsActivated = true;
    }
}
