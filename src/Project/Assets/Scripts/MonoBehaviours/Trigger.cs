using UnityEngine;

/// <summary>
/// Hands its trigger enters on to a listener (Ring listens on a child trigger).
/// </summary>
public class Trigger : MonoBehaviour
{
    public event System.Action<Collider> OnEnter;

    private void OnTriggerEnter (Collider other)
    {
        OnEnter?.Invoke(other);
    }
}
