/*
 * Runs a paused death screen that offers one rewarded-ad option, revive or skip level, under a
 * countdown. An InitButton method pauses the game and shows the chosen button with pulse and pop
 * animations. It also records the matching reward method in plannedAction and starts Timer.
 * AdRequest asks the Android activity to show a video and stops the countdown. Failure, or the
 * countdown reaching zero, ends the death normally, while Revive or SkipLevel grant the reward.
 * Every end path goes through ResetStateEnd, which undoes the pause set up in ResetStateInit.
 */
using System.Collections;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.UI;

public class DeathScreenReviveOrSkip : MonoBehaviour
{

    [SerializeField] private float menuDisappearanceDelay = 0.35f;
    [SerializeField] private int maxTimerValue=10;

    [SerializeField] private GameObject screen;

    [SerializeField] private GameObject timerGameObject;
    [SerializeField] private Image timerImage;
    [SerializeField] private Text timerText;

    [SerializeField] private GameObject reviveGameObject;
    [SerializeField] private GameObject skipGameObject;
    [SerializeField] private GameObject noThanksGameObject;

    private float currentTimerValue;

    /// <summary>
    /// A new key is made on each init and handed to BumpyPermanent; ResetStateEnd sets that same
    /// instance to true.
    /// </summary>
    private UIManager.MyKey stopBumpy;

    /// <summary>
    /// Argument passed to showVideo in AdRequest; each init method sets its own value.
    /// </summary>
    public string BT="";
    /// <summary>
    /// Holds the reward method chosen at init; AdRequest compares it with Revive to name the
    /// analytics event.
    /// </summary>
    public event System.Action plannedAction;

    void Awake()
    {
        // Keeps every part of the screen hidden until an init method opens it.
        HideMenu();

        Debug.LogError("DeathScreenReviveOrSkip     "+transform.name);

    }

    private void ResetStateInit()
    {
        MainCharacter.Instance.deathPauseIfAd.shouldPause = true;
        // A timeScale of 0 freezes gameplay while the screen is up, which is why the countdown
        // runs on unscaled time.
        Time.timeScale = 0;

        reviveGameObject.SetActive(false);
        skipGameObject.SetActive(false);

        screen.SetActive(true);

        currentTimerValue = maxTimerValue;
        timerText.text = currentTimerValue+"秒";
        timerImage.fillAmount = 1;
        timerGameObject.SetActive(true);

        noThanksGameObject.SetActive(false);
        StartCoroutine(UIManager.Instance.ObjectEnableAndFadeIn(1f, 1f, noThanksGameObject.transform));
    }

    public void InitButton_Revive()
    {
        BT = "4";
        ResetStateInit();

        stopBumpy = new UIManager.MyKey(false);
        StartCoroutine(UIManager.Instance.BumpyPermanent(0, 0.95f, 1.05f, 0.2f, true, stopBumpy, reviveGameObject.transform));

        plannedAction = Revive;

        reviveGameObject.SetActive(true);
        StartCoroutine(UIManager.Instance.ObjectPop(0.25f, reviveGameObject.transform));

        // Timer is started by name, and Unity only stops a string-started coroutine through the
        // same string. Any running countdown is therefore cancelled here before a new one restarts
        // at maxTimerValue.
        StopCoroutine("Timer");
        StartCoroutine("Timer");
    }

    public void InitButton_SkipLevel()
    {
        BT = "6";
        ResetStateInit();

        stopBumpy = new UIManager.MyKey(false);
        StartCoroutine(UIManager.Instance.BumpyPermanent(0, 0.95f, 1.05f, 0.2f, true, stopBumpy, skipGameObject.transform));

        plannedAction = SkipLevel;

        skipGameObject.SetActive(true);
        StartCoroutine(UIManager.Instance.ObjectPop(0.25f, skipGameObject.transform));

        StopCoroutine("Timer");
        StartCoroutine("Timer");
    }

    private IEnumerator Timer()
    {
        currentTimerValue = maxTimerValue;
        while (currentTimerValue > 0)
        {
         
            // Unscaled delta time is needed because timeScale is 0. Example with maxTimerValue 10:
            // after 4.6 seconds the value is 5.4, the text rounds to 5 and the fill is 0.54.
            currentTimerValue -= Time.unscaledDeltaTime;
            if (currentTimerValue < 0) currentTimerValue = 0;

            timerText.text = Mathf.RoundToInt(currentTimerValue) + "秒";

            timerImage.fillAmount = currentTimerValue / maxTimerValue;

            yield return null;
        }

        // Running out of time ends the death like a refusal: the menu hides, the game resumes,
        // then FinishDie(false) runs.
        ResetStateEnd(false);
        MainCharacter.Instance.FinishDie(false);
    }
    

    public void AdRequest()
    {
        AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        activity.Call("showVideo", BT);

        print("激励");

        // Once the ad is requested, timeout can no longer end the death. The screen stays paused
        // until Failure, Revive or SkipLevel is called.
        StopCoroutine("Timer");


        timerGameObject.SetActive(false);

        if (SC_SaveManager.saveContainer.b_gdpr_accepted)
            GameAnalytics.NewDesignEvent("guiClick:rewardedAd:"+(plannedAction==Revive? "revive":"skipLevel")+":try");
    }

    public void Failure()
    {
        ResetStateEnd(false);
        MainCharacter.Instance.FinishDie(false);
    }

    private void Revive()
    {
        ResetStateEnd(false);
        MainCharacter.Instance.Revive();

        if (SC_SaveManager.saveContainer.b_gdpr_accepted)
            GameAnalytics.NewDesignEvent("guiClick:rewardedAd:revive:success");
    }

    private void SkipLevel()
    {

        // Passing true hides the menu only after menuDisappearanceDelay, counted in real time,
        // while the pause is lifted at once.
        ResetStateEnd(true);
        GameManager.Instance.WatchAdDeathSkipLevel();

        if (SC_SaveManager.saveContainer.b_gdpr_accepted)
            GameAnalytics.NewDesignEvent("guiClick:rewardedAd:skipLevel:success");
    }

    private void ResetStateEnd(bool partial=false)
    {
       
        StopCoroutine("Timer");

        // Sets the key that was handed to the BumpyPermanent coroutine when the screen was opened.
        stopBumpy.key = true;

        if(partial)
        StartCoroutine(HideMenuDelayed());
        else
        HideMenu();
        
        // The pause flag is cleared before the reference is dropped, and timeScale returns to 1,
        // undoing ResetStateInit.
        MainCharacter.Instance.deathPauseIfAd.shouldPause = false;
        MainCharacter.Instance.deathPauseIfAd = null;
        Time.timeScale = 1;
    }

    private IEnumerator HideMenuDelayed()
    {
        yield return new WaitForSecondsRealtime(menuDisappearanceDelay);
        HideMenu();
    }


    private void HideMenu()
    {
        screen.SetActive(false);

        reviveGameObject.SetActive(false);
        skipGameObject.SetActive(false);
        timerGameObject.SetActive(false);

        noThanksGameObject.SetActive(false);
    }

}
