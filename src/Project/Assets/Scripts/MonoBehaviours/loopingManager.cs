using System.Collections;
using UnityEngine;

/// <summary>
/// Starts the loop sequence when the player enters it, then hands the player to the loop animation.
/// </summary>
public class loopingManager : MonoBehaviour
{
    private Animator anim;

    #region Detach Player
    [Header ("Detach Player")]
    public float DetachSpeedForward = 100f;
    public float DetachSpeedUp = 50f;
    public float DelayDetachCam = 0.3f;
    #endregion

    #region Attach Player
    [Header ("Attach Player")]
    public float DelayBeforeAttach = 1f;
    public float CamFieldOfView = 40f;
    public Transform TargetFollow;
    public Vector3 rotateAngle;
    public Vector3 OffsetTarget;
    private float startCam;
    #endregion

    /// <summary>
    /// Possible spline curve of the loop
    /// </summary>
    public enum CurveType
    {
        Looping,
        Toboggant,
        Spirale
    }

    // Define the loop type to use
    public CurveType curveType;

	// Start is called before the first frame update
	void Start ()
    {
        anim = GetComponent<Animator>();

        startCam = Camera.main.fieldOfView;
    }

	/// <summary>
	/// Triggered when player reaches the looping
	/// </summary>
	/// <param name="other">The player</param>
	private void OnTriggerEnter (Collider other)
    {
        MainCharacter player = other.GetComponent<MainCharacter>();

        if (player != null && (!player.isLooping && player.CanTrigger && !player.IsInvincible))
        {
            // Set before the coroutines start so further trigger entries during the snap are
            // ignored. It stays set until detachPlayer clears it.
            player.isLooping = true;

            // Increment player speed
            GameManager.Instance.SpeedBoost(0.5f);

            // Snap player to position in the center of the looping
            StartCoroutine(player.SnapToPosition(TargetFollow.position + OffsetTarget, 0.4f, false));

            // Ask to enable Boost mode for the player
            StartCoroutine(SetPlayerModeBoost(0.4f));
        }
    }

    /// <summary>
    /// Callers pass the snap duration, 0.4 s, so the static animation mode begins once the snap
    /// ends.
    /// </summary>
    private IEnumerator SetPlayerModeBoost(float delay)
    {
        // Real time, so changes to Time.timeScale do not stretch this wait.
        yield return new WaitForSecondsRealtime(delay);

        // Set the player ModeAnimStatic (boost)
        MainCharacter.Instance.SetModeAnimStatic(TargetFollow, OffsetTarget, rotateAngle, curveType);

        // Trigger the looping animation
        anim.SetTrigger("looping");
    }

    /// <summary>
    /// Called by AnimationEvent in the looping
    /// </summary>
    public void detachPlayer()
    {
        // Reset player X position to avoid drifting after looping
        MainCharacter.Instance.transform.position = new Vector3(0, MainCharacter.Instance.transform.position.y, MainCharacter.Instance.transform.position.z);

        // Free fall for the player
        MainCharacter.Instance.SetModeFlyAfterStaticAnim(Vector3.forward * DetachSpeedForward + Vector3.up * DetachSpeedUp);

        // Reset Player rotation
        MainCharacter.Instance.transform.rotation = Quaternion.identity;
 
        // Tell the player he is no longer in a looping and can crash/trigger free-fall animation
        MainCharacter.Instance.isLooping = false;
    }
}
