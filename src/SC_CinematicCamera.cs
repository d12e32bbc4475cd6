/*
 * Drives a second camera that plays scripted shots around a target. The intro swings from a preset
 * pose into the gameplay camera's framing. The finish shots pull from the gameplay view in to a
 * close framing of the target and then keep following it. ResetCameraCinematic stops any running
 * shot and puts the cinematic camera back at the intro pose, and Start calls it so the intro
 * begins from there. The coroutines are started and stopped by name, which is what lets
 * ResetCameraCinematic cancel them. The intro ends by copying its final pose onto the gameplay
 * camera and switching itself off. The finish shots end by storing an offset that LateUpdate holds
 * each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SC_CinematicCamera : MonoBehaviour
{
    public Transform t_target;
    
    public Camera cam_gameplay;


    /// <summary>
    /// The Range limits keep the durations above zero, since each one divides elapsed time to get
    /// the interpolation factor.
    /// </summary>
    [Header("Start Camera (General)")] [SerializeField, Range(1, 3)]
    private float startCam_duration = 1.5f;

    [SerializeField, Range(-10, 10)]
    private float startCam_verticalOffset;

    [SerializeField, Range(0, 50)]
    private float startCam_distanceStart = 10;

    [SerializeField, Range(0, 50)]
    private float startCam_distanceEnd = 32.6f;

    [SerializeField, Range(-180, 180)]
    private float startCam_initialRotY = 180;

    [Header("Start Camera (Start)")] [SerializeField, Range(-180, 180)]
    private float startCam_initialRotX;

    [SerializeField, Range(-180, 180)]
    private float startCam_initialRotZ;


    [Header("End Camera (General)")] [SerializeField, Range(1, 3)]
    private float endCam_duration = 1.5f;

    /// <summary>
    /// Time over which the finish shot's anchor slides from the gameplay camera to the target. It
    /// is shorter than endCam_duration, so the anchor settles on the target early.
    /// </summary>
    [SerializeField, Range(.01f, 1)]
    private float endCam_durationSwapGameplayToTarget = .4f;

    [SerializeField, Range(0, 50)]
    private float endCam_distanceStart = 32.6f;

    [SerializeField, Range(0, 50)]
    private float endCam_distanceEnd = 10;

    [SerializeField, Range(-2, 2)]
    private float endCam_verticalOffsetEnd = 0.5f;

    [Header("End Camera (End)")] [SerializeField, Range(-180, 180)]
    private float endCam_targetRotX = -8;

    [SerializeField, Range(-180, 180)]
    private float endCam_targetRotY = 180;

    [SerializeField, Range(-180, 180)]
    private float endCam_targetRotZ;


    Transform t_hor;

    [HideInInspector]
    public Camera cam_cinematic;


    /// <summary>
    /// Offset from the target captured at the end of a finish shot; LateUpdate re-applies it while
    /// b_followPlayer is set.
    /// </summary>
    Vector3 v3_follow;
    bool b_followPlayer = false;



    public static SC_CinematicCamera instance;

    void Awake()
    {
        instance = this;

        t_hor = transform;
        cam_cinematic = GetComponentInChildren<Camera>();
    }



    void Start()
    {
        ResetCameraCinematic();
    }


    /// <summary>
    /// Runs after Update, so the camera uses the target's position for this frame. Only position
    /// follows; rotation stays at the shot's final angle.
    /// </summary>
    void LateUpdate()
    {
        if (b_followPlayer)
        { 
            cam_cinematic.transform.position = t_target.position + v3_follow;
        }
    }




    public void StartCinematic()
    {
        StartCoroutine("StartCinematicCoroutine");
    }

    public void StartFinishCinematic()
    {
        StartCoroutine("StartFinishCinematicCoroutine");
    }

    public void ResetCameraCinematic()
    {
        StopCoroutine("StartFinishCinematicCoroutine");
        StopCoroutine("StartFinish2CinematicCoroutine");
        StopCoroutine("StartCinematicCoroutine");
        b_followPlayer = false;
        // Rotation is set first because the position is measured back along the new forward
        // direction.
        cam_cinematic.transform.eulerAngles = new Vector3(startCam_initialRotX, startCam_initialRotY,
            startCam_initialRotZ);
        cam_cinematic.transform.position = t_target.position - cam_cinematic.transform.forward * startCam_distanceStart +
                                           Vector3.up * startCam_verticalOffset;
        cam_cinematic.enabled = true;
    }

    IEnumerator StartCinematicCoroutine()
    {
        cam_cinematic.enabled = true;
        // Uses scaled level time, so this shot slows or stops with Time.timeScale, unlike the
        // finish shots.
        float startTime = Time.timeSinceLevelLoad;

        Quaternion quatInit = cam_cinematic.transform.rotation;

        while (Time.timeSinceLevelLoad < startTime + startCam_duration)
        {
            // Example with defaults: at 0.75 s the factor is 0.5, so the camera sits 21.3 units
            // back (halfway from 10 to 32.6) and halfway down from startCam_verticalOffset to
            // zero. Rotation is updated before position so forward matches this frame's angle.
            cam_cinematic.transform.rotation = Quaternion.Lerp(quatInit, cam_gameplay.transform.rotation,
                (Time.timeSinceLevelLoad - startTime) / startCam_duration);

            cam_cinematic.transform.position = t_target.position - cam_cinematic.transform.forward *
                Mathf.Lerp(startCam_distanceStart, startCam_distanceEnd,
                    (Time.timeSinceLevelLoad - startTime) / startCam_duration) + Vector3.up *
                Mathf.Lerp(startCam_verticalOffset, 0, (Time.timeSinceLevelLoad - startTime) / startCam_duration);
            yield return null;
        }

        // The loop can end before the factor reaches 1, so the end pose is set exactly and then
        // copied onto the gameplay camera, leaving no jump at the hand-off.
        cam_cinematic.transform.rotation = cam_gameplay.transform.rotation;
        cam_cinematic.transform.position = t_target.position - cam_cinematic.transform.forward * startCam_distanceEnd;
        cam_gameplay.transform.rotation = cam_cinematic.transform.rotation;
        cam_gameplay.transform.position = cam_cinematic.transform.position;
        cam_cinematic.enabled = false;
    }


    IEnumerator StartFinishCinematicCoroutine()
    {
        cam_cinematic.enabled = true;
        // Unscaled time keeps this shot moving even if the time scale is lowered or zero at the
        // finish.
        float startTime = Time.unscaledTime;

        Vector3 posInit = cam_gameplay.transform.position;
        Quaternion quatInit = cam_gameplay.transform.rotation;

        while (Time.unscaledTime < startTime + endCam_duration)
        {
            cam_cinematic.transform.rotation = Quaternion.Lerp(quatInit,
                Quaternion.Euler(endCam_targetRotX, endCam_targetRotY, endCam_targetRotZ),
                (Time.unscaledTime - startTime) / endCam_duration);

            // The anchor factor uses the shorter swap duration, and Vector3.Lerp clamps it at 1.
            // With defaults the anchor reaches the target after 0.4 s, while distance and height
            // keep easing for the full 1.5 s.
            cam_cinematic.transform.position = Vector3.Lerp(posInit, t_target.position,
                (Time.unscaledTime - startTime) / endCam_durationSwapGameplayToTarget) - cam_cinematic.transform.forward *
                                               Mathf.Lerp(endCam_distanceStart, endCam_distanceEnd,
                                                   (Time.unscaledTime - startTime) / endCam_duration) +
                                               cam_cinematic.transform.up * Mathf.Lerp(0, endCam_verticalOffsetEnd,
                                                   (Time.unscaledTime - startTime) / endCam_duration);
            yield return null;
        }

        cam_cinematic.transform.rotation = Quaternion.Euler(endCam_targetRotX, endCam_targetRotY, endCam_targetRotZ);
        cam_cinematic.transform.position = t_target.position - cam_cinematic.transform.forward * endCam_distanceEnd +
                                           cam_cinematic.transform.up * endCam_verticalOffsetEnd;
        // The offset is taken from the exact final pose, so following starts without a jump.
        v3_follow = cam_cinematic.transform.position - t_target.position;
        b_followPlayer = true;
    }


    IEnumerator StartFinish2CinematicCoroutine()
    {
        // Following is turned off first so LateUpdate does not overwrite the positions set here.
        // This shot starts from the cinematic camera's current pose and uses fixed angles and
        // distances instead of the inspector fields.
        b_followPlayer = false;
        cam_cinematic.enabled = true;
        float startTime = Time.unscaledTime;

        Vector3 posInit = cam_cinematic.transform.position;
        Quaternion quatInit = cam_cinematic.transform.rotation;

        while (Time.unscaledTime < startTime + endCam_duration)
        {
            cam_cinematic.transform.rotation = Quaternion.Lerp(quatInit, Quaternion.Euler(-8, 180, 0),
                (Time.unscaledTime - startTime) / endCam_duration);

            cam_cinematic.transform.position = Vector3.Lerp(posInit, t_target.position,
                (Time.unscaledTime - startTime) / endCam_durationSwapGameplayToTarget) - cam_cinematic.transform.forward *
                                               Mathf.Lerp(20, 15, (Time.unscaledTime - startTime) / endCam_duration) +
                                               cam_cinematic.transform.up * Mathf.Lerp(2, 1,
                                                   (Time.unscaledTime - startTime) / endCam_duration);
            yield return null;
        }

        cam_cinematic.transform.rotation = Quaternion.Euler(-8, 180, 0);
        cam_cinematic.transform.position = t_target.position - cam_cinematic.transform.forward * 15 +
                                           cam_cinematic.transform.up * 1;
        v3_follow = cam_cinematic.transform.position - t_target.position;
        b_followPlayer = true;
    }



    /// <summary>
    /// Both cameras get the same background colour, so switching between them shows no colour
    /// change.
    /// </summary>
    public void SetCamerasColor(Color _col)
    {
        cam_cinematic.backgroundColor = _col;
        cam_gameplay.backgroundColor = _col;
    }
}
