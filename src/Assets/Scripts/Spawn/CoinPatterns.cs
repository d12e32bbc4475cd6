/*
 * Holds an editable list of moving coin patterns as a project asset.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Coin Patterns")]
public class CoinPatterns : ScriptableObject
{
    public List<MovingCoins> patterns;
}
