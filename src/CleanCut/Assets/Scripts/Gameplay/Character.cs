using UnityEngine;

/// <summary>
/// Base of the runners (MainCharacter and AI): the skeleton in use, which SC_CharacterSkins swaps.
/// </summary>
public class Character : MonoBehaviour
{
    public SC_CharacterSkeleton sc_CharSkel_current;
}
