/*
 * Writes the player's ranking string from Rankings into the text every frame, and offers a
 * coroutine that briefly scales this object up and back down. Instance is set in Awake, so callers
 * can start AnimationBump through StartCoroutine only after that.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PlayerRank : MonoBehaviour
{
    public static PlayerRank Instance
    {
        get;
        private set;
    }

    [SerializeField]
    private Text playerPosition;
    public AnimationCurve Curve;
    public float DurationAnimation = .4f;
    [SerializeField, Range(0, 1)]
    private float whenReachTop = .5f;

    void Awake()
    {
        Instance = this;
    }

    void Update()
    {
        playerPosition.text = Rankings.Instance.GetPlayerRankingString();
    }

    public IEnumerator AnimationBump()
    {
        float startTime = Time.time;
        Vector3 startScale = transform.localScale;
        Vector3 TopScale = new Vector3(1.5f, 1.5f, 1.5f);
        Vector3 bottomScale = new Vector3(1f, 1f, 1f);

        while (Time.time < startTime + DurationAnimation)
        {
            float progress = (Time.time - startTime) / DurationAnimation;
            float value = Curve.Evaluate(progress);
            // Before whenReachTop the curve value blends from the starting scale toward 1.5. After
            // it, the blend is from 1 toward 1.5, so a curve falling toward 0 shrinks the object
            // back to 1.
            if (progress < whenReachTop)
                transform.localScale = Vector3.Lerp(startScale, TopScale, value);
            else
                transform.localScale = Vector3.Lerp(bottomScale, TopScale, value);

            yield return null;
        }

        transform.localScale = bottomScale;
    }
}
