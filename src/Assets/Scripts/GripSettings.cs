/*
 * Creatable asset storing three materials, one per grip state.
 */
using UnityEngine;


[CreateAssetMenu(menuName = "Grip")]
public class GripSettings : ScriptableObject
{
    public Material enabledMat;
    public Material activatedMat;
    public Material disabledMat;
}
