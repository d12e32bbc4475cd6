/*
 * On Awake, caches the Animator and any MainCharacter or AI controller among its parents, then
 * forwards ResetRotationAtPistolEnd to the controllers.
 */
using UnityEngine;

public class SC_CharacterSkeleton : MonoBehaviour {
    private MainCharacter _charController;

    private AI _aiController;

    [HideInInspector]
    public Animator animator;

    public Transform t_right_hand;

    public Transform t_left_hand;

    public Transform t_right_foot;

    public Transform t_left_foot;

    public Transform t_left_shoulder;
    
    private void Awake()
    {
        _charController = GetComponentInParent<MainCharacter>();
        _aiController = GetComponentInParent<AI>();
        animator = GetComponent<Animator>();
    }

    public void ResetRotationAtPistolEnd()
    {
        // Null-conditional calls let one skeleton serve either controller type, and both run if
        // both are found.
        _charController?.ResetRotationAtPistolEnd();
        _aiController?.ResetRotationAtPistolEnd();
    }
}
