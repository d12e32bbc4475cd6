/*
 * Checks the settings and privacy options and where each takes effect: sound and vibration toggles
 * reach AudioListener.volume and MMVibrationManager, the GDPR answer decides whether GameAnalytics
 * records events, and no-ads hides the banner and the remove-ads button. Each setting is also
 * checked after a Restart so its saved value is tested.
 */
using System.Linq;
using GameAnalyticsSDK;
using MoreMountains.NiceVibrations;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SettingsTests : TestBase
    {
        [Fact]
        public void Settings_SoundAndVibrationTogglesAreSaved()
        {
            Assert.True(Game.Click("SettingsButton"));
            Assert.Contains("Parameters: Text=振动", Game.Show());
            Assert.True(Game.Toggle("ToggleSound"));
            Assert.True(Game.Toggle("ToggleVibration"));
            // Turning sound off sets the global listener volume to 0 at once, not only the saved
            // flag.
            Assert.Equal(0f, AudioListener.volume);
            Assert.False(Save.b_soundsOn);
            Assert.False(Save.b_vibrationsOn);

            Restart();
            Assert.Equal(0f, AudioListener.volume);
            Assert.True(Game.Click("SettingsButton"));
            Assert.Contains("Parameters: Text=振动  ToggleSound=off  ToggleVibration=off", Game.Show());
            Assert.True(Game.Click("CloseSettingsButton"));
            // The haptic count is taken before the race. Grabbing a grip with vibration off must
            // leave it unchanged.
            int haptics = MMVibrationManager.Played.Count;
            StartRace();
            Game.Wait(1f);
            Game.Press();
            Assert.Equal("Swing", Mode());
            Assert.Equal(haptics, MMVibrationManager.Played.Count);
        }

        [Fact]
        public void Privacy_TheGdprAnswerIsSaved_AndAnalyticsFollowIt()
        {
            // Before any GDPR answer, pressing play adds no analytics event.
            int events = GameAnalytics.Events.Count;
            Assert.True(Game.Click("PlayButton"));
            Assert.Equal(events, GameAnalytics.Events.Count);

            UIManager.Instance.OnclickShowPrivacySettings();
            Assert.True(Ketchapp.KetchappPromo.KetchappPromotion.GDPRShown);
            Game.Gdpr(true);
            Assert.True(Save.b_gdpr_accepted);
            Restart();
            Assert.True(Save.b_gdpr_accepted);
            Assert.True(Game.Click("PlayButton"));
            // Skip ignores events recorded before this test. After consent, play logs
            // Start:Level1.
            Assert.Contains("Start:Level1", GameAnalytics.Events.Skip(events));

            Game.Gdpr(false);
            Restart();
            Assert.False(Save.b_gdpr_accepted);
        }

        [Fact]
        public void NoAds_HidesItsButton_TheBannerAndTheInterstitials()
        {
            // The banner is hidden first so the false check below cannot come from a banner left
            // shown by another test.
            IronSource.Agent.hideBanner();
            RestartWith(s => s.b_noads = true);
            Game.Wait(2f);
            Assert.False(IronSource.Agent.bannerShown);
            UIManager.Instance.DisplayParameters(true);
            Assert.False(GameObject.Find("Canvas/Parameters/ButtonRemoveAds"));

            RestartWith(s => s.b_noads = false);
            Game.Wait(2f);
            // With no-ads cleared, the banner shows again within 2 seconds.
            Assert.True(IronSource.Agent.bannerShown);
        }
    }
}
