/*
 * Bounces the main character straight up along world up when its tagged collider enters, whatever
 * side it comes from; AI colliders are ignored.
 */
using UnityEngine;

public class ObstacleLong : MonoBehaviour
{
    private void Awake ()
    {
        
    }

    private void OnTriggerEnter (Collider other)
    {
        if (other.tag != "CollideGripAndCoin")
        {
            return;
        }
        MainCharacter maincharacter = other.GetComponent<MainCharacter>();

        if (maincharacter)
        {
            Vector3 playerCollisionDirection = (maincharacter.transform.position - transform.position).normalized;
            maincharacter.SetModeBounce(Vector3.up, true);
        }
    }
}
