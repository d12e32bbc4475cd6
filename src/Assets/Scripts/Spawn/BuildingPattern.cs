/*
 * Creatable asset pairing a GameObject with a float distance value.
 */
using UnityEngine;


[CreateAssetMenu]
public class BuildingPattern : ScriptableObject
{
    public float distanceFromLastZ;
    public GameObject type;
}
