/*
 * Holds two character behaviours. LockRotationText keeps an object with its back to the main
 * camera, at a fixed world offset from its parent. SC_AI_Skin randomizes a character at start: it
 * enables one head child and one upper-body child. It also gives those two and the pants random
 * shared materials from Li_materials.
 */
using UnityEngine;

public class LockRotationText : MonoBehaviour
{
    Vector3 defaultOffset;

    void Awake()
    {
        transform.LookAt(Camera.main.transform);
        // LookAt aims the forward axis at the camera; negating it turns the object's back toward
        // the camera.
        transform.forward = -transform.forward;
        // The offset is taken once in world space, so it is kept even if the parent rotates.
        defaultOffset = transform.position - transform.parent.transform.position;
    }
    void Update()
    {
        transform.LookAt(Camera.main.transform);
        transform.forward = -transform.forward;
    }
    /// <summary>
    /// LateUpdate runs after every Update, so the position is restored after the parent has moved
    /// this frame.
    /// </summary>
    void LateUpdate()
    {
        transform.position = transform.parent.transform.position + defaultOffset;
    }
}

public class SC_AI_Skin : MonoBehaviour
{
    public Material[] Li_materials;

    // Start is called before the first frame update
    void Start()
    {
        GenerateRandomSkin();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void GenerateRandomSkin()
    {
        // Only the randomly picked head child stays active; all the others are hidden.
        Transform LiamHead = transform.Find("Liam").Find("Liam").Find("_Head");
        int Random_index_head = Random.Range(0, LiamHead.childCount);

        for (int i = 0; i < LiamHead.childCount; i++)
        {
            if (i == Random_index_head)
            {
                LiamHead.GetChild(i).gameObject.SetActive(true);
                // Assignationd'un material au hasard
                LiamHead.GetChild(i).GetComponent<SkinnedMeshRenderer>().sharedMaterial = Li_materials[Random.Range(0, Li_materials.Length)];
            }
            else
            {
                LiamHead.GetChild(i).gameObject.SetActive(false);
            }
        }

        Transform UpperBody = transform.Find("Liam").Find("Liam").Find("_UpperBody");
        // Lower bound 1 means child 0 is never picked and always ends hidden; with three children,
        // the pick is 1 or 2.
        int Random_index_upper_body = Random.Range(1, UpperBody.childCount);

        for (int i = 0; i < UpperBody.childCount; i++)
        {
            if (i == Random_index_upper_body)
            {
                UpperBody.GetChild(i).gameObject.SetActive(true);
                // Assignationd'un material au hasard
                UpperBody.GetChild(i).GetComponent<SkinnedMeshRenderer>().sharedMaterial = Li_materials[Random.Range(0, Li_materials.Length)];
            }
            else
            {
                UpperBody.GetChild(i).gameObject.SetActive(false);
            }
        }

        // The pants mesh is never swapped; only its material is randomized.
        transform.Find("Liam").Find("Liam").Find("_LowerBody").Find("Liam_Pants").GetComponent<SkinnedMeshRenderer>().sharedMaterial = Li_materials[Random.Range(0, Li_materials.Length)];
    }
}
