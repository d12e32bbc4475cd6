/*
 * Teleports the main character to portalOut when it enters this trigger, with a sound and a smoke
 * effect.
 */
using UnityEngine;
using Random = UnityEngine.Random;

public class portalManager : MonoBehaviour
{
    public GameObject portalOut;
    public ParticleSystem smokeEffect;

    private bool isTP;

    void Update()
    {
        // isTP stays set until MainCharacter clears isPortal, so entries during a teleport are
        // ignored.
        if (isTP && !MainCharacter.Instance.isPortal)
        {
            isTP = false;
        }
    }


    void OnTriggerEnter(Collider other)
    {

        if (other.gameObject.GetComponent<MainCharacter>() != null)
        {
            if (!isTP)
            {
                isTP = true;

                SC_SoundManager.PlaySoundEffect("tp", 0.5f);
                StartCoroutine(MainCharacter.Instance.SnapToPositionPortal(portalOut.transform.position));
                smokeEffect.Play();
            }
        }
    }

}
