/*
 * Exposes the last-awakened instance as a static singleton that holds pattern parents grouped by
 * difficulty, and picks a random child of any given parent transform.
 */
using UnityEngine;

public class PatternManager : MonoBehaviour
{
    public static PatternManager Instance { get; private set; }

    public Patterns patterns;

    private const string PATTERN_TAG = "Pattern";
    public Vector3 firstGripPosition;
    public float patternLengthZ;

    private void Awake()
    {
        Instance = this;
    }

    public Transform GetRandomPatternInChildren(Transform parent)
    {
        // The integer overload of Random.Range excludes its maximum, so with 3 children randI is
        // 0, 1 or 2.
        int randI = Random.Range(0, parent.childCount);
        return parent.GetChild(randI);
    }
}

[System.Serializable]
public class Patterns
{
    public Transform veryEasy, easy, medium, mediumHard, hard;
}
