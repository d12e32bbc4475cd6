/*
 * Tracks which grips are within reach of the player or an AI, and shows each grip's state. When a
 * tagged collider enters or leaves the trigger, the grip is added to or removed from that AI's
 * list or the static MainCharacter.inRangeGrips. ResetGrips rebuilds the player's list from the
 * distance to every live grip in the static registry. ToggleVisual swaps the second material slot
 * on each renderer and plays the open or close animation, and CheckGreen reads that slot back.
 */
using System.Collections.Generic;
using UnityEngine;

public class Grip : MonoBehaviour
{
    /// <summary>
    /// Registry of live grips, filled in Awake and emptied in OnDestroy, so ResetGrips visits every
    /// existing grip.
    /// </summary>
    public static List<Grip> list = new List<Grip>();

    [SerializeField]
    private GripSettings settings;

    private MainCharacter player;

    public MeshRenderer[] main_mesh_renderers;

    public Animator ac_grip;

    private void Awake ()
    {
        list.Add(this);
    }

    private void Start ()
    {
        player = MainCharacter.Instance;
    }

    private void OnTriggerEnter (Collider other)
    {
        if (other.tag != "CollideGripAndCoin")
        {
            return;
        }
        AI _ai = other.GetComponent<AI>();

        // A tagged collider without an AI component is treated as the player once Start has cached
        // it.
        if (_ai)
        {
            Enable(_ai);
        }

        else if (player)
        {
            Enable();
        }
    }

    private void OnTriggerExit (Collider other)
    {
        if (other.tag != "CollideGripAndCoin")
        {
            return;
        }

        AI _ai = other.GetComponent<AI>();
        if (_ai)
        {
            Disable(_ai);
        }

        else if (player)
        {
            Disable();
        }
    }

    public void Enable (AI someAI=null)
    {
		// check if this is an ai or the player and add/remove the grip to the list
        if (someAI)
        {
            someAI.UpdateInRangeGrips(this, true);
        }
        else if (!MainCharacter.inRangeGrips.Contains(this))
        {
            MainCharacter.inRangeGrips.Add(this);
        }
    }

    public void Disable (AI someAI = null)
    {
		// check if this is an ai or the player and add/remove the grip to the list
        if (someAI)
        {
            someAI.UpdateInRangeGrips(this, false);
        }
        else if (MainCharacter.inRangeGrips.Contains(this))
        {
            MainCharacter.inRangeGrips.Remove(this);
        }
    }

    public void ToggleVisual (bool enabled=false, bool activated=false)
    {
        // Activated takes priority over enabled, and the activated look plays no animation. Every
        // renderer needs at least two material slots.
        if (activated)
        {
            for (var i = 0; i < main_mesh_renderers.Length; i++)
            {
                var mats = main_mesh_renderers[i].sharedMaterials;
                mats[1] = settings.activatedMat;
                main_mesh_renderers[i].sharedMaterials = mats;
            }
        } 
        else if (enabled)
        {
            for (var i = 0; i < main_mesh_renderers.Length; i++)
            {
                var mats = main_mesh_renderers[i].sharedMaterials;
                mats[1] = settings.enabledMat;
                main_mesh_renderers[i].sharedMaterials = mats;
            }
            ac_grip.Play("open_grip");
        }
        else
        {
            for (var i = 0; i < main_mesh_renderers.Length; i++)
            {
                var mats = main_mesh_renderers[i].sharedMaterials;
                mats[1] = settings.disabledMat;
                main_mesh_renderers[i].sharedMaterials = mats;
            }
            ac_grip.Play("close_grip");
        }
    }

    /// <summary>
    /// Check if the grip is enabled (green)
    /// </summary>
    public bool CheckGreen ()
    {
        // Only the first renderer is inspected, so the result reflects whatever material was last
        // written to its second slot.
        return main_mesh_renderers[0].sharedMaterials[1] == settings.enabledMat;
    }

    /// <summary>
    /// Resets all grips and checks which grips are in the player's range
    /// </summary>
    /// <param name="playerOnly">if true, the ai grips are not reset</param>
    public static void ResetGrips (bool playerOnly=false)
    {
        MainCharacter.inRangeGrips = new List<Grip>();
        if (!playerOnly)
        {
            AI.ResetInRangeGrips();
        }

        foreach (var grip in list)
        {
            // World distance is compared with the collider's radius value; for radius 2, a grip
            // 1.5 units away is enabled and shown green.
            if (Vector3.Distance(grip.transform.position, MainCharacter.Instance.transform.position) <= grip.GetComponent<SphereCollider>().radius)
            {
                grip.Enable();
                grip.ToggleVisual(true);
            }
            else
            {
                grip.Disable();
                grip.ToggleVisual();
            }
        }
    }

    private void OnDestroy()
    {
        list.Remove(this);
    }
}
