/*
 * Runs a reward wheel with four segments, green, two yellows and blue, allowing one free spin per
 * opening and one more after a rewarded ad. SelectRandomReward rolls a number and picks a segment,
 * recording its coins, mask and roll range. It then starts Spin, which animates the wheel and
 * calls claimRewardSpinner. Coin rewards are added at once; a skin reward opens NewSkinPanel and
 * waits for UnlockSkin. After the first reward, spin-again and no-thanks appear; after the second,
 * the panel closes and tries the daily reward.
 */
using System.Collections;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class WheelOfFortuneManager : MonoBehaviour
{
    public GameObject Spinner;
    public float spinDuration;

    public Text GreenCoinValue;
    public Text YellowCoinValue1;
    public Text YellowCoinValue2;
    public Text BlueCoinValue;

    public GameObject BlueRewardPanelCoin;
    public GameObject BlueRewardPanelSkin;

    /// <summary>
    /// False until the first reward is claimed; it decides whether a claim offers another spin or
    /// closes the wheel.
    /// </summary>
    public bool secondSpin = false;
    public int numberTurnBeforeStop;
    public Button SpinButton;
    public Button SpinAgainButton;



    /// <summary>
    /// Base rotations in degrees for each segment; Spin adds whole turns and SelectRandomReward
    /// adds a random offset of -30 to 29 degrees.
    /// </summary>
    public int YellowRewardDegrees1 = 90;
    public int BleuRewardDegrees = 180;
    public int YellowRewardDegrees2 = 270;
    public int GreenRewardDegrees = 360;

    public int CoinValueGreen;
    public int CoinValueYellow;
    public int CoinValueBlue;


    /// <summary>
    /// Half-open range [x, y) of the last roll, used so the second spin cannot land on the same
    /// segment.
    /// </summary>
    private Vector2 Intervalnumber = Vector2.zero;

    //On affiche l'interface du skin qu'on a choisit à débloquer

    public GameObject NewSkinPanel;
    public Image SkinIcon;
    public Image SkinRewardIcon;

    /// <summary>
    /// Set when no skin on the store page is Waiting, which makes the blue segment pay
    /// CoinValueBlue instead of a skin.
    /// </summary>
    private bool AllSkinUnlock = false;

    public int indexSkinToUnlock;

    private int coinToWin;

    private bool IsSkinReward;

    //Cool mask
    public GameObject    DisableMask1;
    public GameObject    DisableMask2;
    public GameObject    DisableMask3;
    public GameObject    DisableMask4;

    public SC_SkinButton skinbutton;


    //Custom ease curve
    public AnimationCurve animCurve;

    private GameObject disableMask;
    private int randomValue;


    private Vector3 angles = Vector3.zero;

    public Transform nothanks;
    Coroutine noThanksCoroutine;
    void Start()
    {

        // Yellow and green labels are set once; the blue label depends on skin availability and is
        // set in RewardSkinSetup.
        YellowCoinValue1.text = "" + CoinValueYellow;
        YellowCoinValue2.text = "" + CoinValueYellow;
        GreenCoinValue.text = "" + CoinValueGreen;



    }

    void OnEnable()
    {
        // Each opening starts again from the free spin. The wheel is back at zero, spin-again and
        // no-thanks are hidden, and all segment masks are off.
        RewardSkinSetup();
        secondSpin = false;
        SpinAgainButton.gameObject.SetActive(false);
        SpinButton.gameObject.SetActive(true);
        nothanks.gameObject.SetActive(false);

        NewSkinPanel.SetActive(false);
        Spinner.transform.eulerAngles = Vector3.zero;
        DisableMask1.SetActive(false);
        DisableMask2.SetActive(false);
        DisableMask3.SetActive(false);
        DisableMask4.SetActive(false);
    }

    void RewardSkinSetup()
    {
        skinbutton = null;
        // Scans the skin buttons of store page 3. The loop never breaks, so when several are
        // Waiting the last one becomes the reward.
        foreach (var ropeSkinButton in SC_ShopScreen.Instance.store_pages[3].skin_buttons)
        {
            if (ropeSkinButton.cl_buyable_item.buyable_status == CL_BuyableItem.e_buyableStatus.Waiting)
            {
                SkinRewardIcon.sprite = ropeSkinButton.cl_buyable_item.spr_icon;
                skinbutton = ropeSkinButton;
                BlueRewardPanelCoin.SetActive(false);
                BlueRewardPanelSkin.SetActive(true);
            }
        }

        if (skinbutton == null)
        {
            AllSkinUnlock = true;
            BlueRewardPanelCoin.SetActive(true);
            BlueCoinValue.text = "" + CoinValueBlue;
            BlueRewardPanelSkin.SetActive(false);

        }
    }

    public void AdRequest()
    {
        {
            AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
            // Asks the current Android activity to show a video, passing "1" as its argument.
            activity.Call("showVideo", "1");
            Debug.LogError("WheelOfFortuneManager   " + transform.name);
        }
        if (SC_SaveManager.saveContainer.b_gdpr_accepted)
            GameAnalytics.NewDesignEvent("guiClick:rewardedAd:spinAgain:try");
    }


    void Success()
    {
        SpinAgainButton.gameObject.SetActive(false);
        SelectRandomReward();


        if (SC_SaveManager.saveContainer.b_gdpr_accepted)
            GameAnalytics.NewDesignEvent("guiClick:rewardedAd:spinAgain:succes");

    }


    public void SelectRandomReward()
    {
        if (secondSpin == false)
        {
            SpinButton.gameObject.SetActive(false);

            // Random.Range with ints excludes the top, giving 0 to 99: green 0-24, first yellow
            // 25-49, second yellow 50-79, blue 80-99, so 25, 25, 30 and 20 percent.
            randomValue = Random.Range(0, 100);
        }
        else
        {
            SpinAgainButton.gameObject.SetActive(false);

            // noThanksCoroutine is stored when the first reward is claimed, so this branch expects
            // a first claim to have happened.
            StopCoroutine(noThanksCoroutine);

            nothanks.gameObject.SetActive(false);

            randomValue = Random.Range(0, 100);
            // Rerolls until the result is outside the previous segment. Example: a first roll of
            // 30 stores (25, 50), so the second spin draws again for any roll from 25 to 49.
            while (randomValue >= Intervalnumber.x && randomValue < Intervalnumber.y)
            {
                randomValue = Random.Range(0, 100);
            }
        }


        // coinToWin stays 0 when the blue segment gives a skin.
        coinToWin = 0;
        //Green Reward
        if (randomValue < 25)
        {

            StartCoroutine(Spin(GreenRewardDegrees + Random.Range(-30, 30)));
            coinToWin = CoinValueGreen;

            disableMask = DisableMask1;
            IsSkinReward = false;
            Intervalnumber = new Vector2(0, 25);

        }
        else if (randomValue >= 25 && randomValue < 50)
        {

            StartCoroutine(Spin(YellowRewardDegrees1 + Random.Range(-30, 30)));
            coinToWin = CoinValueYellow;
            disableMask = DisableMask2;
            IsSkinReward = false;
            Intervalnumber = new Vector2(25, 50);

        }
        else if (randomValue >= 50 && randomValue < 80)
        {

            StartCoroutine(Spin(YellowRewardDegrees2 + Random.Range(-30, 30)));
            coinToWin = CoinValueYellow;
            disableMask = DisableMask3;
            IsSkinReward = false;
            Intervalnumber = new Vector2(50, 80);
        }
        else if (randomValue >= 80)
        {

            StartCoroutine(Spin(BleuRewardDegrees + Random.Range(-30, 30)));
            disableMask = DisableMask4;
            Intervalnumber = new Vector2(80, 100);
            // Blue pays coins only when no skin is waiting; otherwise the claim opens the skin
            // panel.
            if (AllSkinUnlock == true)
            {
                coinToWin = CoinValueBlue;
                IsSkinReward = false;
            }
            else
            {
                IsSkinReward = true;
            }
        }
    }


    /// <summary>
    /// Closes the wheel at once and tries the daily reward, the same result as DisableWithDelay
    /// without the wait.
    /// </summary>
    public void NoThanks()
    {
        disableWheelOfFortune();
        SC_DailyReward.Instance.TryShowDailyReward();
    }


    IEnumerator DisableWithDelay()
    {
        // Scaled WaitForSeconds, so this delay follows Time.timeScale.
        yield return new WaitForSeconds(1.5f);
        disableWheelOfFortune();
        SC_DailyReward.Instance.TryShowDailyReward();
    }

    public void disableWheelOfFortune()
    {
        gameObject.SetActive(false);
    }


    void claimRewardSpinner()
    {
        // Coin path: adds coinToWin and plays the coin animation. After the second reward it
        // schedules closing; after the first it fades in no-thanks and shows the spin-again
        // button.
        if (IsSkinReward == false)
        {


            GameManager.Instance.CollectCoins(coinToWin);
            CoinAnimation.LaunchCoinAnimation();
            coinToWin = 0;

            if (secondSpin == true)
            {

                StartCoroutine(DisableWithDelay());


            }
            else
            {
                
                noThanksCoroutine = StartCoroutine(UIManager.Instance.ObjectEnableAndFadeIn(1f, 1f, nothanks));
              

                SpinButton.gameObject.SetActive(false);
                SpinAgainButton.gameObject.SetActive(true);
            }

            // secondSpin flips only after the branch above, so the first claim always offers the
            // extra spin.
            if (secondSpin == false)
            {
                secondSpin = true;
            }
        }
        else
        {
            // Skin path: hides the controls and shows the chosen skin's icon; the flow continues
            // in UnlockSkin.
            SpinButton.gameObject.SetActive(false);
            SpinAgainButton.gameObject.SetActive(false);

            nothanks.gameObject.SetActive(false);

            SkinIcon.sprite = skinbutton.cl_buyable_item.spr_icon;

            StartCoroutine(UIManager.Instance.ObjectPop(0.5f, NewSkinPanel.transform));

        }
    }
    /// <summary>
    /// isSet true also equips the skin and selects its shop button; false only gives it through
    /// ReceiveSkin. The rest mirrors the coin path, then hides the panel and clears skinbutton.
    /// </summary>
    public void UnlockSkin(bool isSet)
    {
        if (isSet == true)
        {
           
            SC_ShopScreen.Instance.ReceiveSkin(skinbutton, true);
            SC_ShopScreen.Instance.ChangeCurrentSkin(skinbutton.cl_buyable_item.buyable_type, skinbutton.cl_buyable_item.s_unique_name);
            SC_ShopScreen.Instance.SelectCurSkinButton(skinbutton);
        }
        else
        {
            SC_ShopScreen.Instance.ReceiveSkin(skinbutton,false);
        }

        if (secondSpin == true)
        {

            StartCoroutine(DisableWithDelay());


        }
        else
        {
            
            SpinAgainButton.gameObject.SetActive(true);
            noThanksCoroutine = StartCoroutine(UIManager.Instance.ObjectEnableAndFadeIn(1f, 1f, nothanks));
        }

        if (secondSpin == false)
        {
            secondSpin = true;
        }

        NewSkinPanel.SetActive(false);
        skinbutton = null;

    }





    /// <summary>
    /// Main Spin routine, calculation is based on time passed from the beginning of the spin with curve evaluation,
    /// so there's no matter if you get low or high FPS rate.
    /// </summary>
    IEnumerator Spin(int degreesToRotate)
    {

        SC_SoundManager.PlaySoundEffect("wheel", 1);
        var startTime = Time.timeSinceLevelLoad;
        var duration = this.spinDuration;
        // Starting from angles.z keeps the rotation continuous with where the previous spin left
        // it.
        var from = angles.z;

        while (Time.timeSinceLevelLoad <= (startTime + duration))
        {
            // The curve maps the elapsed fraction, 0 to 1, onto progress, so the motion follows
            // time rather than frame count. The target is three whole turns plus degreesToRotate.
            angles.z = Mathf.Lerp(from, (1080 + degreesToRotate), animCurve.Evaluate((Time.timeSinceLevelLoad - startTime) / duration));
            Spinner.transform.localEulerAngles = angles;

            yield return null;
        }

        //Play anim reward
        claimRewardSpinner();
        // The reward is claimed before the mask is shown and the wheel snapped to its final angle.
        disableMask.SetActive(true);

        // 1800 and 1080 are both whole turns, so this equals the lerp's end angle reduced to
        // 0-359. Example: degreesToRotate 375 gives 2175, and 2175 - 360*6 = 15.
        angles.z = (1800 + degreesToRotate);
        angles.z = angles.z - (360 * (int)(angles.z / 360));

        Spinner.transform.localEulerAngles = angles;

        yield return null;
    }

    /// <summary>
    /// Same steps as Success: hide spin-again, roll the second spin, and log analytics only when
    /// b_gdpr_accepted is set.
    /// </summary>
    public void SuccessSpinAgain()
    {
        SpinAgainButton.gameObject.SetActive(false);
        SelectRandomReward();

        if (SC_SaveManager.saveContainer.b_gdpr_accepted)
        GameAnalytics.NewDesignEvent("guiClick:rewardedAd:spinAgain:succes");

    }
}
