/*
 * Follows a target at a set offset, easing with SmoothDamp in LateUpdate so the camera moves after
 * the target has moved that frame. Offsets for the normal and zoomed framing are measured from two
 * reference transforms at Start. Two coroutines animate field of view over unscaled time, and the
 * first also animates the offset. Both set smoothTime to 0 while they run and to 0.15 afterward.
 */
using System.Collections;
using UnityEngine;

public class MainCamera : MonoBehaviour
{
    [Header("References"), SerializeField] private Transform target;
    [SerializeField] private Camera cam;
    [SerializeField] private Transform baseTransform;
    [SerializeField] private Transform zoomTransform;

    [Header("Settings"), SerializeField, Range(0, 1)]
    private float smoothTime;

    [SerializeField] private AnimationCurve zoomCurve;
    [SerializeField] private AnimationCurve zoomCurve2;

    private Vector3 currentOffset;
    private Vector3 defaultOffset;
    private Vector3 zoomOffset;
    private Vector3 velocity;
    private Vector3 targetedPosition;

    private float defaultFOV;

    #region Unity Callbacks

    private void Start()
    {
        defaultFOV = cam.fieldOfView;
        // Offsets are captured once here, so moving the reference transforms later has no effect.
        defaultOffset = baseTransform.position - target.position;
        zoomOffset = zoomTransform.position - target.position;
        currentOffset = defaultOffset;
        cam.transform.position = target.position + currentOffset;
    }

    private void LateUpdate()
    {
        targetedPosition = target.position + currentOffset;
        // The damping time is 80% of smoothTime; at 0.15 that gives 0.12 seconds.
        cam.transform.position =
            Vector3.SmoothDamp(cam.transform.position, targetedPosition, ref velocity, smoothTime * 0.8f);
    }

    #endregion

    public void InstantTeleport()
    {
        targetedPosition = target.position + currentOffset;
        cam.transform.position = targetedPosition;
    }

    public void StartZoomFade(float duration)
    {
        StartCoroutine(FadeZoomInOut(duration));
    }

    public void StartZoomFade2(float duration)
    {
        StartCoroutine(FadeZoomInOut2(duration));
    }

    public IEnumerator FadeZoomInOut(float zoomDuration)
    {
        float _currentTime = 0;
        float _startFov = cam.fieldOfView;
        Vector3 _currentOffset = cam.transform.position - target.position;
        // Damping is off so the camera tracks the animated offset closely; unscaled time keeps the
        // zoom running when timeScale is 0 or slowed.
        smoothTime = 0f;

        while (_currentTime <= zoomDuration)
        {
            _currentTime += Time.unscaledDeltaTime;
            // Field of view eases from its current value back to the Start value while the offset
            // moves toward the zoom framing, both following zoomCurve.
            cam.fieldOfView = Mathf.Lerp(_startFov, defaultFOV,
                zoomCurve.Evaluate(_currentTime / zoomDuration));
            currentOffset = Vector3.Lerp(_currentOffset, zoomOffset,
                zoomCurve.Evaluate(_currentTime / zoomDuration));
            yield return null;
        }

        smoothTime = 0.15f;
        // With damping back on, switching to the default offset makes the camera glide back rather
        // than jump.
        currentOffset = defaultOffset;
    }

    public IEnumerator FadeZoomInOut2(float zoomDuration)
    {
        float _currentTime = 0;
        float _startFov = cam.fieldOfView;
        const float finalFov = 50;
        smoothTime = 0f;

        while (_currentTime <= zoomDuration)
        {
            _currentTime += Time.unscaledDeltaTime;
            cam.fieldOfView = Mathf.Lerp(_startFov, finalFov,
                zoomCurve2.Evaluate(_currentTime / zoomDuration));
            yield return null;
        }

        // Field of view snaps back to its starting value once the curve ends.
        cam.fieldOfView = _startFov;
        smoothTime = 0.15f;
    }
}
