/*
 * Plain data holder for one coin's UI rect, start position and timings.
 */
using UnityEngine;

public class CurrentCoin
{
    public RectTransform CoinRect;
    public Vector3 StartPosition;
    public float MoveDuration;
    public float DisplayDuration;
}
