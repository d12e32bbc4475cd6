/*
 * Hides the coin and raises the static OnPicked event when a collider tagged CollideGripAndCoin
 * that has a MainCharacter enters its trigger.
 */
using UnityEngine;

public class Coin : MonoBehaviour
{
    public static event System.Action<Coin> OnPicked;

    private void OnTriggerEnter (Collider other)
    {
        if (other.tag != "CollideGripAndCoin" || other.GetComponent<MainCharacter>() == null)
        {
            return;
        }

        // picked once, then hidden
        gameObject.SetActive(false);
        OnPicked?.Invoke(this);
    }
}
