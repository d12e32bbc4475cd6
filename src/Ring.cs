/*
 * A boost ring that launches the player character or an AI when its Trigger reports an object
 * tagged "CollideGripAndCoin". For a qualifying target it marks it boosted, snaps it to the ring's
 * position, turns the ring toward propulsion, applies a speed boost after 0.2 s, plays the "Shoot"
 * animation, and later turns the ring back to the identity rotation. Every delay and interpolation
 * uses unscaled time, so it still runs when Time.timeScale is 0.
 */
using System.Collections;
using UnityEngine;

public class Ring : MonoBehaviour {
    [field: SerializeField] public float ringSpeed { get; private set; } = 125f;
    [field: SerializeField] public float speedDuration { get; private set; } = 1f;
    [SerializeField] Trigger collider;
    [field: SerializeField] public Vector3 propulsion { get; private set; } = new(0, 1, 1);

    private Animator animator;

    private void Awake() {
        animator = GetComponent<Animator>();
    }

    private void Start() {
        // The Trigger is assigned in the inspector, so this subscription fails if it is left
        // empty.
        collider.OnEnter += Collider_OnEnter;
    }

    private void Collider_OnEnter(Collider other) {
        if (other.tag != "CollideGripAndCoin") {
            return;
        }

        var ai = other.GetComponent<AI>();
        var character = other.GetComponent<MainCharacter>();

        // The player is checked first and returns, so an object carrying both components never
        // takes the AI path; an invincible player is skipped only after the boost and loop checks
        // pass.
        if (character && character.CanTrigger && !character.b_isInBoostState && !character.isLooping) {
            if (character.IsInvincible) {
                return;
            }
            // Setting the flag before the coroutines start keeps further enter events from
            // restarting the sequence while the snap runs.
            character.b_isInBoostState = true;
            StartCoroutine(character.SnapToPosition(transform.position, 0.9f, true));
            StartCoroutine(ChangeOrientation(propulsion, 0.5f));
            StartCoroutine(SetPlayerModeBoost(character, 0.2f));
            StartCoroutine(ResetRotation(1f));
            animator.SetTrigger("Shoot");
            return;
        }

        // AIs also need takeBoosts enabled.
        if (ai && ai.CanTrigger && !ai.b_isInBoostState && ai.takeBoosts) {
            ai.b_isInBoostState = true;
            StartCoroutine(ai.SnapToPosition(transform.position, 0.9f));
            StartCoroutine(ChangeOrientation(propulsion, 0.5f));
            StartCoroutine(SetAIModeBoost(ai, 0.2f));
            StartCoroutine(ResetRotation(1f));
            animator.SetTrigger("Shoot");
        }
    }

    /// <summary>
    /// Slerps from the starting rotation with t = timer / duration; with duration 0.5 the ring is
    /// about halfway after 0.25 s, and the final assignment lands it exactly on the target.
    /// </summary>
    private IEnumerator ChangeOrientation(Vector3 direction, float duration) {
        var timer = 0f;
        var oldRotation = transform.rotation;
        while (timer <= duration) {
            timer += Time.unscaledDeltaTime;

            var rotation = Quaternion.LookRotation(direction);
            transform.rotation = Quaternion.Slerp(oldRotation, rotation, timer / duration);
            yield return null;
        }

        transform.rotation = Quaternion.LookRotation(direction);
    }

    private IEnumerator ResetRotation(float duration) {
        // The one-second wait is fixed. Started together with ChangeOrientation(0.5), the ring
        // finishes turning at 0.5 s, holds until 1 s, and returns to identity by about 2 s.
        yield return new WaitForSecondsRealtime(1f);
        var timer = 0f;
        var oldRotation = transform.rotation;
        while (timer <= duration) {
            timer += Time.unscaledDeltaTime;

            transform.rotation = Quaternion.Slerp(oldRotation, Quaternion.identity, timer / duration);
            yield return null;
        }

        transform.rotation = Quaternion.identity;
    }

    private IEnumerator SetPlayerModeBoost(MainCharacter character, float delay) {
        yield return new WaitForSecondsRealtime(delay);
        // Normalising makes ringSpeed alone set the speed; the default (0, 1, 1) becomes about (0,
        // 0.707, 0.707).
        character.SetModeSpeedBoost(propulsion.normalized, ringSpeed, speedDuration);
    }

    private IEnumerator SetAIModeBoost(AI ai, float delay) {
        yield return new WaitForSecondsRealtime(delay);
        ai.SetModeSpeedBoost(propulsion.normalized, ringSpeed, speedDuration);
    }

    private IEnumerator StartBumpAnim(float delay) {
        yield return new WaitForSecondsRealtime(delay);

        animator.SetTrigger("Shoot");
    }
}
