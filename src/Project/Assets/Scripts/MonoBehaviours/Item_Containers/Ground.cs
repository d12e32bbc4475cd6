/*
 * Kills whichever main character or AI enters this trigger while able to trigger, checking the
 * player first; Instance holds the last awakened ground.
 */
using UnityEngine;

public class Ground : MonoBehaviour
{
	public static Ground Instance { get; private set; }
	
	private void Awake ()
	{
		Instance = this;
	}

	private void OnTriggerEnter (Collider other)
	{
		var mc = other.GetComponent<MainCharacter>();
		var ai = other.GetComponent<AI>();
		if (mc != null && mc.CanTrigger)
		{
			mc.Die();
		}
		else if (ai != null && ai.CanTrigger)
		{
			ai.Die();
		}
	}
}
