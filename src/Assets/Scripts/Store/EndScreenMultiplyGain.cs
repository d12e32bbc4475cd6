/*
 * Starts a rewarded video through the current Android activity, and grants the coin multiplier
 * separately when SuccessMultiply is invoked. Both paths send a GameAnalytics design event only if
 * the saved GDPR consent flag is set.
 */
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class EndScreenMultiplyGain : MonoBehaviour
{


   
    public void AdRequest()
    {
        {
            AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("showVideo", "3");
            print("激励");

        }
        Debug.LogError("EndScreenMultiplyGain    " + transform.name);

        if (SC_SaveManager.saveContainer.b_gdpr_accepted)
            GameAnalytics.NewDesignEvent("guiClick:rewardedAd:collectMultiply:try");


    }

    private void Success()
    {
    }

    public void SuccessMultiply()
    {
      // The reward is granted here, not in AdRequest, which only starts the video.
      MultiplyCoinEarn.instance.OnClickMultiply();


        if (SC_SaveManager.saveContainer.b_gdpr_accepted)
            GameAnalytics.NewDesignEvent("guiClick:rewardedAd:collectMultiply:success");


    }


}
