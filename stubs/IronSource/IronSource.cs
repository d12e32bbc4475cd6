// Stand-in for the IronSource ad SDK: an ad network that always fills (unless a test sets noFill, as a network
// error would: loadInterstitial then raises the load failure). loadInterstitial makes one ready,
// showInterstitial raises opened then closed; the rewarded video is always available and showRewardedVideo
// raises opened, rewarded, closed; banners load and show. Every call is logged.
using System;
using UnityEngine;

public enum IronSourceBannerPosition { TOP, BOTTOM }

public class IronSourceBannerSize
{
    public static readonly IronSourceBannerSize SMART = new IronSourceBannerSize();
}

public class IronSourceError
{
    readonly int m_code;
    readonly string m_description;
    public IronSourceError(int code, string description) { m_code = code; m_description = description; }
    public int getCode() => m_code;
    public string getDescription() => m_description;
}

public class IronSourcePlacement
{
    readonly string m_name;
    public IronSourcePlacement(string name) { m_name = name; }
    public string getPlacementName() => m_name;
}

public class IronSource
{
    public static IronSource Agent { get; } = new IronSource();

    bool m_interstitialReady;
    public bool bannerShown { get; private set; }
    public int interstitialsShown { get; private set; }

    /// <summary>
    /// This stub ignores size and only logs the position; the real SDK loads a banner of the given
    /// size.
    /// </summary>
    public void loadBanner(IronSourceBannerSize size, IronSourceBannerPosition position)
    {
        Debug.Log("IronSource: banner loaded at " + position);
        IronSourceEvents.Raise(IronSourceEvents.onBannerAdLoadedEvent);
    }

    public void displayBanner() { bannerShown = true; Debug.Log("IronSource: banner shown"); }
    public void hideBanner() { bannerShown = false; Debug.Log("IronSource: banner hidden"); }
    public void destroyBanner() { bannerShown = false; Debug.Log("IronSource: banner destroyed"); }
    /// <summary>
    /// Empty in this stub; the real SDK passes the pause state on to its native layer.
    /// </summary>
    public void onApplicationPause(bool isPaused) { }

    public bool noFill;

    public void loadInterstitial()
    {
        if (noFill) { IronSourceEvents.onInterstitialAdLoadFailedEvent?.Invoke(new IronSourceError(509, "No fill")); return; }
        m_interstitialReady = true;
        IronSourceEvents.Raise(IronSourceEvents.onInterstitialAdReadyEvent);
    }

    public bool isInterstitialReady() => m_interstitialReady;

    public void showInterstitial()
    {
        if (!m_interstitialReady) { IronSourceEvents.onInterstitialAdShowFailedEvent?.Invoke(new IronSourceError(509, "No ads to show")); return; }
        m_interstitialReady = false;
        interstitialsShown++;
        Debug.Log("IronSource: interstitial shown");
        // This stub never raises onInterstitialAdShowSucceededEvent, which the real SDK raises
        // after a successful show.
        IronSourceEvents.Raise(IronSourceEvents.onInterstitialAdOpenedEvent);
        IronSourceEvents.Raise(IronSourceEvents.onInterstitialAdClosedEvent);
    }

    public bool isRewardedVideoAvailable() => true;

    public void showRewardedVideo()
    {
        Debug.Log("IronSource: rewarded video shown");
        IronSourceEvents.Raise(IronSourceEvents.onRewardedVideoAdOpenedEvent);
        IronSourceEvents.onRewardedVideoAdRewardedEvent?.Invoke(new IronSourcePlacement("DefaultRewardedVideo"));
        IronSourceEvents.Raise(IronSourceEvents.onRewardedVideoAdClosedEvent);
    }
}

public static class IronSourceEvents
{
    internal static void Raise(Action e) => e?.Invoke();

    public static Action onInterstitialAdReadyEvent, onInterstitialAdShowSucceededEvent, onInterstitialAdClickedEvent,
        onInterstitialAdOpenedEvent, onInterstitialAdClosedEvent;
    public static Action<IronSourceError> onInterstitialAdLoadFailedEvent, onInterstitialAdShowFailedEvent;
    public static Action onRewardedVideoAdOpenedEvent, onRewardedVideoAdClosedEvent, onRewardedVideoAdStartedEvent, onRewardedVideoAdEndedEvent;
    public static Action<bool> onRewardedVideoAvailabilityChangedEvent;
    public static Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
    public static Action<IronSourceError> onRewardedVideoAdShowFailedEvent;
    public static Action onBannerAdLoadedEvent, onBannerAdClickedEvent, onBannerAdScreenPresentedEvent, onBannerAdScreenDismissedEvent,
        onBannerAdLeftApplicationEvent;
    public static Action<IronSourceError> onBannerAdLoadFailedEvent;
}

namespace IronSourceJSON
{
    // The SDK's JSON namespace, which AdManager imports; nothing in it is called.
    static class Json { }
}
