/*
 * Wraps the IronSource SDK for banner, interstitial and rewarded video ads. Start registers the
 * SDK callbacks, preloads an interstitial and, unless the saved b_noads flag is set, loads and
 * shows a bottom banner after adMenuDelay. Rewarded videos start when AdActionManager raises
 * startAd, and the outcome goes back through AdOverEvent (the reward arrived and the video closed)
 * or AdCancelEvent (no video available, a show failure, or a close with no reward). Interstitials
 * are limited by a timer that counts unscaled seconds only while b_IsInGame is true and is reset
 * after an interstitial closes and after a rewarded video succeeds or fails to show. Start relies
 * on AdActionManager.Instance, which that class assigns in its Awake.
 */
using System.Collections;
using IronSourceJSON;
using UnityEngine;

public class AdManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake with no duplicate check, so a later instance replaces an earlier one.
    /// </summary>
    public static AdManager Instance { get; private set; }

    /// <summary>
    /// Raised from GiveRewardCoroutine, only after both the reward callback and the close callback
    /// have fired for the current video.
    /// </summary>
    public event System.Action AdOverEvent;
    /// <summary>
    /// Raised when no rewarded video is available, when showing fails, or one second after a close
    /// that had no reward.
    /// </summary>
    public event System.Action AdCancelEvent;

    [field: SerializeField] public float adMenuDelay { get; private set; } = 1f;
    [field: SerializeField] public int deathsBeforeAd { get; private set; } = 5;

    /// <summary>
    /// Unscaled seconds of in-game time since the last reset, compared against
    /// f_interstitialTimerStartValue.
    /// </summary>
    private float _f_interstitialTimer = 0f;
    public static float f_interstitialTimerStartValue = 30;
    /// <summary>
    /// Static flag set elsewhere; the interstitial timer only advances while it is true.
    /// </summary>
    public static bool b_IsInGame = false;

    /// <summary>
    /// These two flags are cleared in PlayAd before each show, because the SDK's reward and close
    /// callbacks can arrive in either order and each handler checks whether the other has already
    /// happened.
    /// </summary>
    private bool b_rewardedClosed = false;
    private bool b_rewarded = false;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        InitiateIronSourceCallbacks();
        // Preloaded so that the first TryCallInterstitalAd can find an interstitial ready.
        IronSource.Agent.loadInterstitial();
        if (!SC_SaveManager.saveContainer.b_noads)
        {
            // Invoke works by method name, so renaming DelayeLoadBanner or DelayeShowBanner would
            // stop these calls without a compile error.
            Invoke("DelayeLoadBanner", adMenuDelay);
            Invoke("DelayeShowBanner", adMenuDelay);
        }
        // AskForAd cancels any request while startAd has no subscriber, so rewarded ads depend on
        // this subscription.
        AdActionManager.Instance.startAd += PlayAd;
    }

    private void Update()
    {
        // Unscaled time keeps the timer running while Time.timeScale is 0.
        if(b_IsInGame)
            _f_interstitialTimer += Time.unscaledDeltaTime;
    }

    void DelayeLoadBanner() {
        IronSource.Agent.loadBanner(IronSourceBannerSize.SMART, IronSourceBannerPosition.BOTTOM);
    }

    void DelayeShowBanner()
    {
        IronSource.Agent.displayBanner();
    }

    private void PlayAd()
    {
        if (IronSource.Agent.isRewardedVideoAvailable())
        {
            b_rewardedClosed = false;
            b_rewarded = false;
            Debug.Log("isRewardedVideoAvailableTrue and Show rewarded");
            IronSource.Agent.showRewardedVideo();
        }
        else
        {
            // With no video available the cancel is raised at once, inside the AskForAd call that
            // started it.
            AdCancelEvent?.Invoke();
        }
    }

    void OnApplicationPause(bool isPaused)
    {
        // Forwards Unity's pause and resume notifications to the SDK.
        IronSource.Agent.onApplicationPause(isPaused);
    }

    /// <summary>
    /// Hides and then destroys the banner; the only banner load in this class is the one Start
    /// schedules.
    /// </summary>
    public void HideAds()
    {
        IronSource.Agent.hideBanner();
        IronSource.Agent.destroyBanner();
    }

    /// <summary>
    /// Shows an interstitial only when b_noads is false and the timer has passed the threshold,
    /// e.g. at 31 s against 30 with an ad ready it shows; if none is ready it only requests a load
    /// and nothing appears on this call. The timer is not reset here but in
    /// InterstitialAdClosedEvent.
    /// </summary>
    public void TryCallInterstitalAd() {

        if (!SC_SaveManager.saveContainer.b_noads) {

            if (_f_interstitialTimer > f_interstitialTimerStartValue) {

                if (IronSource.Agent.isInterstitialReady())
                {
                    IronSource.Agent.showInterstitial();
                }
                else
                {
                    IronSource.Agent.loadInterstitial();
                }
            }
        }

    }

    /************* IronSource Callback Methods *************/

    void InitiateIronSourceCallbacks() {

        //Add Interstitial Events
        IronSourceEvents.onInterstitialAdReadyEvent += InterstitialAdReadyEvent;
        // Each subscription here has a matching removal in OnDestroy, and the two lists must be
        // kept in step.
        IronSourceEvents.onInterstitialAdLoadFailedEvent += InterstitialAdLoadFailedEvent;
        IronSourceEvents.onInterstitialAdShowSucceededEvent += InterstitialAdShowSucceededEvent;
        IronSourceEvents.onInterstitialAdShowFailedEvent += InterstitialAdShowFailedEvent;
        IronSourceEvents.onInterstitialAdClickedEvent += InterstitialAdClickedEvent;
        IronSourceEvents.onInterstitialAdOpenedEvent += InterstitialAdOpenedEvent;
        IronSourceEvents.onInterstitialAdClosedEvent += InterstitialAdClosedEvent;

        //Add Rewarded Video Events
        IronSourceEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
        IronSourceEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent += RewardedVideoAvailabilityChangedEvent;
        IronSourceEvents.onRewardedVideoAdStartedEvent += RewardedVideoAdStartedEvent;
        IronSourceEvents.onRewardedVideoAdEndedEvent += RewardedVideoAdEndedEvent;
        IronSourceEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent += RewardedVideoAdShowFailedEvent;

        //Add Banner Events
        IronSourceEvents.onBannerAdLoadedEvent += BannerAdLoadedEvent;
        IronSourceEvents.onBannerAdLoadFailedEvent += BannerAdLoadFailedEvent;
        IronSourceEvents.onBannerAdClickedEvent += BannerAdClickedEvent;
        IronSourceEvents.onBannerAdScreenPresentedEvent += BannerAdScreenPresentedEvent;
        IronSourceEvents.onBannerAdScreenDismissedEvent += BannerAdScreenDismissedEvent;
        IronSourceEvents.onBannerAdLeftApplicationEvent += BannerAdLeftApplicationEvent;
    }

    /// <summary>
    /// These are static events on IronSourceEvents, so without removal they would keep calling
    /// handlers on a destroyed component.
    /// </summary>
    void OnDestroy()
    {
        //Remove Interstitial Events
        IronSourceEvents.onInterstitialAdReadyEvent -= InterstitialAdReadyEvent;
        IronSourceEvents.onInterstitialAdLoadFailedEvent -= InterstitialAdLoadFailedEvent;
        IronSourceEvents.onInterstitialAdShowSucceededEvent -= InterstitialAdShowSucceededEvent;
        IronSourceEvents.onInterstitialAdShowFailedEvent -= InterstitialAdShowFailedEvent;
        IronSourceEvents.onInterstitialAdClickedEvent -= InterstitialAdClickedEvent;
        IronSourceEvents.onInterstitialAdOpenedEvent -= InterstitialAdOpenedEvent;
        IronSourceEvents.onInterstitialAdClosedEvent -= InterstitialAdClosedEvent;

        //Remove Rewarded Video Events
        IronSourceEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoAdOpenedEvent;
        IronSourceEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
        IronSourceEvents.onRewardedVideoAvailabilityChangedEvent -= RewardedVideoAvailabilityChangedEvent;
        IronSourceEvents.onRewardedVideoAdStartedEvent -= RewardedVideoAdStartedEvent;
        IronSourceEvents.onRewardedVideoAdEndedEvent -= RewardedVideoAdEndedEvent;
        IronSourceEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;
        IronSourceEvents.onRewardedVideoAdShowFailedEvent -= RewardedVideoAdShowFailedEvent;

        //Remove Banner Events
        IronSourceEvents.onBannerAdLoadedEvent -= BannerAdLoadedEvent;
        IronSourceEvents.onBannerAdLoadFailedEvent -= BannerAdLoadFailedEvent;
        IronSourceEvents.onBannerAdClickedEvent -= BannerAdClickedEvent;
        IronSourceEvents.onBannerAdScreenPresentedEvent -= BannerAdScreenPresentedEvent;
        IronSourceEvents.onBannerAdScreenDismissedEvent -= BannerAdScreenDismissedEvent;
        IronSourceEvents.onBannerAdLeftApplicationEvent -= BannerAdLeftApplicationEvent;
    }

    #region rewarded Not add

    void InterstitialAdLoadFailedEvent(IronSourceError error) { }

    void InterstitialAdShowSucceededEvent() { }

    void InterstitialAdShowFailedEvent(IronSourceError error) { }

    void InterstitialAdClickedEvent() { }

    /// <summary>
    /// Preloads the next interstitial and restarts the interval, so another needs a full threshold
    /// of in-game time.
    /// </summary>
    void InterstitialAdClosedEvent()
    {
        IronSource.Agent.loadInterstitial();
        _f_interstitialTimer = 0;
    }

    void InterstitialAdReadyEvent() { }

    void InterstitialAdOpenedEvent() { }

    #endregion

    void RewardedVideoAdOpenedEvent() { Debug.Log("RewardedVideoAdOpenedEvent"); }
    void RewardedVideoAdClosedEvent() { 
        Debug.Log("RewardedVideoAdClosedEvent");
        b_rewardedClosed = true;
        // Started by name so that RewardedVideoAdRewardedEvent can stop it by the same name if the
        // reward arrives within the delay.
        if (!b_rewarded) { StartCoroutine("CancelWithoutRewardCoroutine"); }
    }
    void RewardedVideoAvailabilityChangedEvent(bool available) { }
    void RewardedVideoAdStartedEvent() { Debug.Log("RewardedVideoAdStartedEvent"); }
    void RewardedVideoAdEndedEvent() { Debug.Log("RewardedVideoAdEndedEvent"); }
    /// <summary>
    /// Stops any pending delayed cancel, then restarts GiveRewardCoroutine; stopping first keeps
    /// repeated reward callbacks to a single waiting coroutine.
    /// </summary>
    void RewardedVideoAdRewardedEvent(IronSourcePlacement placement) { 
        Debug.Log("RewardedVideoAdRewardedEvent " + placement.getPlacementName());
        b_rewarded = true;
        StopCoroutine("CancelWithoutRewardCoroutine");

        StopCoroutine("GiveRewardCoroutine");
        StartCoroutine("GiveRewardCoroutine");
    }
    void RewardedVideoAdShowFailedEvent(IronSourceError error) {
        Debug.Log("RewardedVideoAdShowFailedEvent");
        // The timer reset also means no interstitial follows straight after a failed rewarded
        // video.
        _f_interstitialTimer = 0;
        AdCancelEvent?.Invoke();
    }

    /// <summary>
    /// Waits frame by frame for the close callback; if the close came before the reward the loop
    /// exits at once. Success then resets the interstitial timer and raises AdOverEvent.
    /// </summary>
    IEnumerator GiveRewardCoroutine()
    {
        while (!b_rewardedClosed)
        {
            yield return null;
        }

        _f_interstitialTimer = 0f;
        AdOverEvent?.Invoke();
    }

    // The reward can come after the close: the cancel waits for it a moment.
    IEnumerator CancelWithoutRewardCoroutine()
    {
        // Real time keeps the delay running while the game is paused; a reward 0.4 s after the
        // close stops this coroutine before it raises the cancel.
        yield return new WaitForSecondsRealtime(1f);
        AdCancelEvent?.Invoke();
    }

    #region Banner Not add

    void BannerAdLoadedEvent() {
        Debug.Log("BannerAdLoadedEvent");
    }
    void BannerAdLoadFailedEvent(IronSourceError error) { 
        Debug.Log("BannerAdLoadFailedEvent");
        // Writes the error code and the description joined with no separator.
        Debug.Log(error.getCode() + error.getDescription());
    }
    void BannerAdClickedEvent() { Debug.Log("BannerAdClickedEvent"); }
    void BannerAdScreenPresentedEvent() { Debug.Log("BannerAdScreenPresentedEvent"); }
    void BannerAdScreenDismissedEvent() { Debug.Log("BannerAdScreenDismissedEvent"); }
    void BannerAdLeftApplicationEvent() { Debug.Log("BannerAdLeftApplicationEvent"); }

    #endregion
}
