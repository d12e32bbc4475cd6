/*
 * Starts a rewarded video through the current Android activity, and turns on temporary double
 * coins in UIManager through a success method. Each path sends a GameAnalytics design event only
 * when the saved GDPR consent flag is set.
 */
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class StartScreenDoubleCoinGain : MonoBehaviour
{

   

    public void AdRequest()
    {
        {
            AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("showVideo", "2");
            Debug.LogError("StartScreenDoubleCoinGain    " + transform.name);
            Debug.LogError("激励");
            // This runs right after the video call, so it records an attempt, not a finished view.
            if (SC_SaveManager.saveContainer.b_gdpr_accepted)
                GameAnalytics.NewDesignEvent("guiClick:rewardedAd:temporaryDoubleCoin:try");
        }
    }

    private void Success()
    {
        UIManager.Instance.OnclickDoubleCoin(true,0.0f);

        if (SC_SaveManager.saveContainer.b_gdpr_accepted)
            GameAnalytics.NewDesignEvent("guiClick:rewardedAd:temporaryDoubleCoin:success");


    }

    /// <summary>
    /// Public twin of the private Success, with the same double-coin call and event.
    /// </summary>
    public void SuccessOnDouble()
    {
        UIManager.Instance.OnclickDoubleCoin(true, 0.0f);


        if (SC_SaveManager.saveContainer.b_gdpr_accepted)
            GameAnalytics.NewDesignEvent("guiClick:rewardedAd:temporaryDoubleCoin:success");
    }
}
