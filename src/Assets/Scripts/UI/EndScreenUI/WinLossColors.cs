/*
 * Asset holding win and loss sprites, set in the inspector and read-only from code.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "WinLoss Sprites")]
public class WinLossColors : ScriptableObject
{
    [field: SerializeField] public Sprite winColor { get; private set; }
    [field: SerializeField] public Sprite lossColor { get; private set; }
}
