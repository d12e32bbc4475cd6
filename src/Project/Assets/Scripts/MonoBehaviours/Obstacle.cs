/*
 * Shows one randomly chosen visual variant and bounces the player or an AI that enters its tagged
 * trigger away along its up axis, playing a bump animation. The player also gets a sound and the
 * extra true flag. ChangeMaterial recolours only the chosen variant.
 */
using System.Collections.Generic;
using UnityEngine;

public class Obstacle : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> visualObstacles = new List<GameObject>();

    private GameObject currentObstacle;

    private MeshRenderer currentMesh;

	private Animator animator;

    private void Awake ()
    {
        // disable all visual obstacles
        foreach (var visualObstacle in visualObstacles)
        {
            visualObstacle.SetActive(false);
        }

        animator = GetComponent<Animator>();

        // select a random obstacle to show
        currentObstacle = visualObstacles[Random.Range(0, visualObstacles.Count)];
        currentMesh = currentObstacle.GetComponent<MeshRenderer>();
        currentObstacle.SetActive(true);
    }

    private void OnTriggerEnter (Collider other)
    {
        if (other.tag != "CollideGripAndCoin")
        {
            return;
        }
        AI ai = other.GetComponent<AI>();
        MainCharacter mc = other.GetComponent<MainCharacter>();
        if (mc != null && mc.CanTrigger && !mc.IsInvincible)
        {
			SC_SoundManager.PlaySoundEffect("bounce", 1f);
            // Check for correct direction
            if (Vector3.Dot((other.transform.position - transform.position).normalized, transform.up) > 0f)
            {
                mc.SetModeBounce(transform.up, true);
            }
            else
            {
                mc.SetModeBounce(-transform.up, true);
            }

			animator.SetTrigger("Bump");
        }
        // don't hit obstacles when invincible
        else if (ai != null && ai.CanTrigger && !ai.IsInvincible && ai.collideWithObstacles)
        {
			// Check for correct direction
			if (Vector3.Dot((ai.transform.position - transform.position).normalized, transform.up) > 0f)
			{
				ai.SetModeBounce(transform.up);
			}
			else
			{
				ai.SetModeBounce(-transform.up);
			}

			animator.SetTrigger("Bump");
        }
    }

    public void ChangeMaterial (Material mat)
    {
        currentMesh.sharedMaterial = mat;
    }

}
