/*
 * Rebuilds the level's buildings from scratch on each InitBuildings call. It first destroys every
 * building it placed before. It then steps forward in z from this object's position, picking a
 * random pattern each time, moving on by that pattern's distance and placing its prefab there as a
 * child.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns the buildings along the level from the building patterns, with the level-seeded Random.
/// </summary>
public class BuildingsSpawner : MonoBehaviour
{
    public static BuildingsSpawner Instance { get; private set; }

    [SerializeField] private List<BuildingPattern> li_patterns;
    [SerializeField] private float f_length = 2000f;

    private List<GameObject> li_spawned = new List<GameObject>();

    void Awake()
    {
        Instance = this;
    }

    public void InitBuildings(SC_CurvedWorldManager.e_curved_state _curved_state)
    {
        foreach (GameObject go_building in li_spawned)
        {
            Destroy(go_building);
        }
        li_spawned.Clear();

        float f_z = transform.position.z;
        // The length is checked before each step, so the last building can land past the end.
        // Example: from z 0, with f_length 2000 and one pattern of distance 300, buildings land at
        // 300, 600, up to 2100. Each distance must be above zero for the loop to end.
        while (f_z < transform.position.z + f_length)
        {
            BuildingPattern pattern = li_patterns[Random.Range(0, li_patterns.Count)];
            f_z += pattern.distanceFromLastZ;
            li_spawned.Add(Instantiate(pattern.type, new Vector3(transform.position.x, transform.position.y, f_z), Quaternion.identity, transform));
        }
    }
}
