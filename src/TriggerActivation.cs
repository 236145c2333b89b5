using UnityEngine;

/// <summary>
/// Marks an object that works only once a TriggerLink has activated it.
/// </summary>
public class TriggerActivation : MonoBehaviour
{
    public bool IsActivated;
}
