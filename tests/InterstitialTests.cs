/*
 * Drives the interstitial and rewarded-video flow through AdManager, AdActionManager and the
 * IronSource agent and events. Interstitial shows are counted by the agent's interstitialsShown
 * counter. Each test reads that counter first and asserts only on the difference, so ads shown by
 * earlier tests do not matter. Timer start value, b_IsInGame, noFill and the event delegates are
 * static and shared between tests, so most changes to them are undone in finally blocks.
 */
using System;
using Xunit;

namespace Game.Tests
{
    public class InterstitialTests : TestBase
    {
        [Fact]
        public void Interstitial_ShowsAfterACollectOncePlayTimePassed_AndTheClosedCallbackResetsTheTimer()
        {
            // The start value is saved so the finally block can put it back. Lowering it to 2
            // makes the 2.5-second wait before reaching the end enough for an interstitial; the
            // third test shows that with the usual value a race and collect bring none.
            float startValue = AdManager.f_interstitialTimerStartValue;
            AdManager.f_interstitialTimerStartValue = 2f;
            try
            {
                int shown = IronSource.Agent.interstitialsShown;
                StartRace();
                Game.Wait(2.5f);
                ReachEnd();
                Collect();
                // The 3-second wait gives the show time to happen after Collect.
                Game.Wait(3f);
                Assert.Equal(shown + 1, IronSource.Agent.interstitialsShown);
                // Another interstitial is ready after the show, so the unchanged count checked
                // below cannot come from a missing ad.
                Assert.True(IronSource.Agent.isInterstitialReady());

                // Only 1 second has passed since the show, less than the 2-second start value.
                // TryCallInterstitalAd must therefore refuse, which shows the closed callback
                // restarted the timer.
                AdManager.b_IsInGame = true;
                Game.Wait(1f);
                AdManager.Instance.TryCallInterstitalAd();
                Assert.Equal(shown + 1, IronSource.Agent.interstitialsShown);
            }
            finally
            {
                AdManager.f_interstitialTimerStartValue = startValue;
                AdManager.b_IsInGame = false;
            }
        }

        [Fact]
        public void Interstitial_AfterAFailedLoad_IsLoadedAgainWhenOneIsWanted()
        {
            int shown = IronSource.Agent.interstitialsShown;
            // With a start value of -1, each TryCallInterstitalAd call here depends only on
            // whether an ad can be loaded and shown.
            AdManager.f_interstitialTimerStartValue = -1f;
            try
            {
                // With noFill the first call shows nothing and leaves nothing ready. After noFill
                // is cleared, the two further calls must bring the total to shown + 2, so the
                // failed load must not block later loads.
                IronSource.Agent.noFill = true;
                AdManager.Instance.TryCallInterstitalAd();
                Assert.False(IronSource.Agent.isInterstitialReady());
                IronSource.Agent.noFill = false;
                AdManager.Instance.TryCallInterstitalAd();
                AdManager.Instance.TryCallInterstitalAd();
            }
            finally { AdManager.f_interstitialTimerStartValue = 30f; IronSource.Agent.noFill = false; }
            Assert.Equal(shown + 2, IronSource.Agent.interstitialsShown);
        }

        [Fact]
        public void Interstitial_NotBeforeThePlayTime_NorWithNoAds()
        {
            int shown = IronSource.Agent.interstitialsShown;
            StartRace();
            ReachEnd();
            Collect();
            Game.Wait(3f);
            // Without lowering the timer, a full race and collect bring no interstitial.
            Assert.Equal(shown, IronSource.Agent.interstitialsShown);

            // b_noads keeps the count unchanged even with the timer set to -1. The flag is not
            // reset here.
            Save.b_noads = true;
            AdManager.f_interstitialTimerStartValue = -1f;
            try { AdManager.Instance.TryCallInterstitalAd(); }
            finally { AdManager.f_interstitialTimerStartValue = 30f; }
            Assert.Equal(shown, IronSource.Agent.interstitialsShown);
        }

        [Fact]
        public void AskForAd_RunsThePlannedActionAfterTheVideo_OrTheCancelWhenItCantBeShownOrIsClosedBeforeTheReward()
        {
            int done = 0, cancelled = 0;
            // A single request runs its done action within one frame.
            AdActionManager.Instance.AskForAd(() => done++, () => cancelled++);
            Game.Frame();
            Assert.Equal((1, 0), (done, cancelled));

            AdActionManager.Instance.AskForAd(() => done++, () => cancelled++);
            // A second request made while the first is pending runs neither of its actions. The
            // result is (2, 0) and not (12, 0) or a cancel.
            AdActionManager.Instance.AskForAd(() => done += 10, () => cancelled += 10);
            Game.Frame();
            Assert.Equal((2, 0), (done, cancelled));

            // The real handlers are kept so the finally block can restore them. With the rewarded
            // handler nulled, no reward ever arrives in this block.
            Action<IronSourcePlacement> rewarded = IronSourceEvents.onRewardedVideoAdRewardedEvent;
            Action closed = IronSourceEvents.onRewardedVideoAdClosedEvent;
            IronSourceEvents.onRewardedVideoAdRewardedEvent = null;
            try
            {
                IronSourceEvents.onRewardedVideoAdClosedEvent = null;
                AdActionManager.Instance.AskForAd(() => done++, () => cancelled++);
                // Raising show-failed directly runs the cancel action of the pending request,
                // moving the result from (2, 0) to (2, 1).
                IronSourceEvents.onRewardedVideoAdShowFailedEvent(new IronSourceError(509, "no fill"));
                Assert.Equal((2, 1), (done, cancelled));

                // Only the closed handler is restored, so this ad closes without a reward. After
                // the 1.5-second wait its cancel action has run, giving (2, 2).
                IronSourceEvents.onRewardedVideoAdClosedEvent = closed;
                AdActionManager.Instance.AskForAd(() => done++, () => cancelled++);
            }
            finally { IronSourceEvents.onRewardedVideoAdRewardedEvent = rewarded; IronSourceEvents.onRewardedVideoAdClosedEvent = closed; }
            Game.Wait(1.5f);
            Assert.Equal((2, 2), (done, cancelled));
        }
    }
}
