/*
 * Keeps a coin popup beside the main character on screen and shows a "+N" count after coin
 * pickups. Update projects a point to the right of the character through the cinematic camera when
 * it is enabled, otherwise through the main camera. Pickups from GameManager.OnCoinPickupOccured
 * are batched: each one adds to a running total and restarts a delay, so one popup shows the sum
 * once defaultDelay passes with no new pickup. The popup fades and slides in, holds, then fades
 * out and hides itself. OnDisable resets all of this state.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CoinFollow : MonoBehaviour
{
    [SerializeField] private Text _text;
    private Coroutine delayedAnimation;
    /// <summary>
    /// Only a finished wait clears this flag, so stopping the delay coroutine early leaves it true
    /// and the next pickup adds to the total.
    /// </summary>
    private bool delayCoroutineRunning;
    private int totalPickedDuringDelay;

    [SerializeField] private float defaultDelay = 1f;

    private void Start ()
    {
        GameManager.OnCoinPickupOccured += PlayPickupAnimation;
        t_CoinParent.gameObject.SetActive(false);
        // Passing true includes inactive children, which is needed because the parent was just
        // deactivated; these lookups overwrite whatever was assigned to _image and _txt.
        _image = GetComponentInChildren<Image>(true);
        _txt = GetComponentInChildren<Text>(true);
    }

    public float f_offetX = 1.5f;

    void Update ()
    {
        var _worldPos = MainCharacter.Instance.transform.position + (Vector3.right * f_offetX);

        var _pos = Vector3.zero;

        if (SC_CinematicCamera.instance.cam_cinematic.enabled == false)
        {
            _pos = Camera.main.WorldToScreenPoint(_worldPos);
        }

        else
        {
            _pos = SC_CinematicCamera.instance.cam_cinematic.WorldToScreenPoint(_worldPos);
        }
        
        // The position is in screen pixels, with depth from the camera as z.
        transform.position = new Vector3(_pos.x, _pos.y,_pos.z);
    }

    private void PlayPickupAnimation (int amount)
    {
        if (delayedAnimation != null)
        {
            StopCoroutine(delayedAnimation);
        }
        
        // With defaultDelay 1, pickups of 1 at t=0 and 2 at t=0.5 give a total of 3, and "+3"
        // shows at t=1.5.
        if (delayCoroutineRunning)
        {
            totalPickedDuringDelay += amount;
            delayedAnimation = StartCoroutine(DelayedAnimation());
        }
        else
        {
            totalPickedDuringDelay = amount;
            delayedAnimation = StartCoroutine(DelayedAnimation());
        }
    }

    private IEnumerator DelayedAnimation ()
    {
        delayCoroutineRunning = true;
        yield return new WaitForSeconds(defaultDelay);
        PlayAnimation(totalPickedDuringDelay);
        delayCoroutineRunning = false;
    }

    public void PlayAnimationLongJump(int _total)
    {
        PlayAnimation(_total);
    }

    private void PlayAnimation(int total)
    {
        // The coroutine is started by name so that it can be stopped by name, which restarts a
        // popup that is already playing.
        StopCoroutine("coinApparitionAnimationCoroutine");
        StartCoroutine("coinApparitionAnimationCoroutine");
        _text.text = "+" + total;
    }

    [SerializeField] private AnimationCurve ac_coin_apparition;

    public RectTransform t_CoinParent;

    public Image _image;

    public Text _txt;

    private IEnumerator coinApparitionAnimationCoroutine()
    {
        t_CoinParent.gameObject.SetActive(true);

        var _timeStart = Time.timeSinceLevelLoad;
        float duration = 0.3f;

        // Progress is normalised to 0..1 over the duration in scaled level time, then mapped
        // through the curve.
        while(Time.timeSinceLevelLoad < _timeStart + duration)
        {
            _image.color = new Color(1,1,1, ac_coin_apparition.Evaluate((Time.timeSinceLevelLoad - _timeStart) / duration));
            _txt.color = new Color(1, 1, 1, ac_coin_apparition.Evaluate((Time.timeSinceLevelLoad - _timeStart) / duration));
            // If the curve gives 0.5, the alpha is 0.5 and x is -50 on its way from -100 to 0.
            t_CoinParent.anchoredPosition = Vector2.Lerp(new Vector2(-100,0f), new Vector2(0f, 0f), ac_coin_apparition.Evaluate((Time.timeSinceLevelLoad - _timeStart) / duration));
            yield return null;
        }

        _image.color = Color.white;
        _txt.color = Color.white;

        yield return new WaitForSeconds(0.3f);

        _timeStart = Time.timeSinceLevelLoad;
        duration = 0.1f;
        
        while (Time.timeSinceLevelLoad < _timeStart + duration)
        {
            // Uses 1 minus the curve so the fade-out mirrors the fade-in.
            _image.color = new Color(1, 1, 1, 1 - ac_coin_apparition.Evaluate((Time.timeSinceLevelLoad - _timeStart) / duration));
            _txt.color = new Color(1, 1, 1, 1 - ac_coin_apparition.Evaluate((Time.timeSinceLevelLoad - _timeStart) / duration));
            yield return null;
        }

        t_CoinParent.gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        if(delayedAnimation != null)
        {
            StopCoroutine(delayedAnimation);
        }
        StopCoroutine("coinApparitionAnimationCoroutine");

        delayCoroutineRunning = false;

        _image.color = new Color(1, 1, 1, 0);

        _txt.color = new Color(1, 1, 1, 0);

        t_CoinParent.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // Removing the handler stops the static event from calling a destroyed object.
        GameManager.OnCoinPickupOccured -= PlayPickupAnimation;
    }
}
