/*
 * Drives the game's screen flow and HUD: a start screen, an in-run HUD with a level progress bar
 * and coin counter, an end screen with staged animations, and a settings panel. A run goes
 * ResetUI, then StartGame and, optionally, StartTapToPlay/StopTapToPlay, then DisplayEnd, then
 * ClickCollect. Settings and the double-coin timer are read from and written to
 * SC_SaveManager.saveContainer. While the character is past the level end, Update awards long-jump
 * coins and moves jump markers. Reusable coroutines (ObjectPop, BumpyPermanent,
 * ObjectEnableAndFadeIn, FadeAndOptionalInvoke) animate scale, alpha and full-screen flashes,
 * mostly on unscaled or real time so they keep running while the tutorial slows Time.timeScale.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MoreMountains.NiceVibrations;
using System;
using GameAnalyticsSDK;

public class UIManager : MonoBehaviour
{
    /// <summary>
    /// Set by OnclickDoubleCoin and cleared only when ChronoDoubleCoin finishes, so it stays true
    /// for the whole countdown, including one resumed after a restart.
    /// </summary>
    public bool isDouble { get; private set; } = false;
    /// <summary>
    /// Length of the double-coin period in seconds: 10 × 60 = 600. It is also the default text the
    /// timer returns to when the countdown ends.
    /// </summary>
    float delayChrono = 10 * 60;

    [Header("Win / Lose Screens")]
    [SerializeField] Transform startScreen;
    [SerializeField] Transform endScreen;
    [SerializeField] Text txt_end;
    [SerializeField] Image img_end;
    [SerializeField] Transform collectButton;
    [SerializeField] Image btnDoubleCoin;
    [SerializeField] Transform LogoWatchBtn;
    [SerializeField] Text txtTimer;
    [Header("Win / Lose Colors")]
    [SerializeField] WinLossColors winLossColors;
    [Header("Fade Effect")]
    [SerializeField] Image overlayAlphaColor;
    [field: SerializeField, Range(.2f, 10)]
    public float TutorialDuration { get; private set; } = 10f;
    [field: SerializeField, Range(.1f, 1)]
    public float TutorialTimeScale { get; private set; } = .1f;
    [SerializeField, Range(.01f, 1)]
    private float flashDurationFadeIn = .03f;
    [SerializeField, Range(.01f, 1)]
    private float flashDurationFadeOut = .1f;
    [SerializeField, Range(.01f, 1)]
    private float flashDuration = .05f;
    [SerializeField, Range(.01f, 1)]
    private float levelFadeDurationIn = .09f;
    [SerializeField, Range(.01f, 1)]
    private float levelFadeDurationOut = .3f;
    [SerializeField, Range(.01f, 1)]
    private float levelFadeDuration = .15f;

    [Header("HUD")]
    [SerializeField] Transform t_HudScreen;
    [SerializeField] Text txt_currentLevel;
    [SerializeField] Text txt_nextLevel;
 
    [SerializeField] Image LevelProgression;
    [SerializeField] RectTransform DrapeauProgression;
    [SerializeField] RectTransform StartPos;
    [SerializeField] RectTransform EndPos;
    [SerializeField] Sprite sprite_chunkDone;
    [SerializeField] Sprite sprite_chunkNotDone;

    [Header("Coins HUD")]
    [SerializeField] Transform coin_global_hud;
    [SerializeField] Text txt_coincollected;
    [SerializeField] Image Img_coincollected;
    [SerializeField] Text txt_hud_coinsCount;
    [SerializeField] RectTransform Img_hud_coinsCount;
    [SerializeField] Text txt_coinMultiplyBtn;
    [Header("Tutorial")]
    [SerializeField] TapToPlay _tapToPlay;
    public Coroutine TutorialCoroutine;
    Vector3 playerPosition;
    Vector3 endLevel;
    /// <summary>
    /// World z the progress bar treats as 0%. ResetUI sets it from the character's start position,
    /// and Update uses it as the start of the fill ratio.
    /// </summary>
    float startPlayerPos;
    [Header("General")]
    public AnimationCurve animationPop, animationFade;



    #region AdRelated
    [field: Header("Ad Related"), SerializeField]
    public DeathScreenReviveOrSkip DeathReviveSkip { get; private set; }

    [field: SerializeField]
    public StartScreenDoubleCoinGain StartDoubleGain { get; private set; }
    #endregion


    [Header("End Screen Animations")]
    [SerializeField] Transform t_placement;
    [SerializeField] Transform t_jump;
    [SerializeField] Transform t_coins;
    [SerializeField] Transform t_share;

    [SerializeField] Transform t_placementInitial;
    [SerializeField] Transform t_jumpInitial;
    [SerializeField] Transform t_coinsInitial;
    [SerializeField] Transform t_shareInitial;

    Vector3 destinationPositionPlacement;
    Vector3 destinationPositionJump;
    Vector3 destinationPositionCoins;
    Vector3 destinationPositionShare;
    [SerializeField] AnimationCurve curveMoveUiElementBig;
    [SerializeField] AnimationCurve curveMoveUiElementSmall;
    [SerializeField, Range(.1f, 4)] float speedMoveUiElementBig = 1f;
    [SerializeField, Range(.1f, 4)] float speedMoveUiElementSmall = 1f;

    [SerializeField] Transform LogoInstagram;
    [SerializeField] Transform LogoFacebook;
    [SerializeField] Transform btnMultiply;

    [Header("Parameters")]
    [SerializeField] Transform parametersScreens;
    [SerializeField] Toggle toggleSound;
    [SerializeField] Toggle toggleVibration;
    [SerializeField] GameObject go_removeAdsButton;
    [SerializeField] GameObject go_restorePurchaseButton;
    [SerializeField] GameObject go_privacyPolicyButton;

    [Header("RateTheGame")]
    [SerializeField] Transform PopUpNotationScreen;

    [Header("WheelOfFortune")]
    public GameObject whellOfFortuneScreen;

    [Header("other")]
    public GameObject go_recordLine;
    public GameObject go_cur_long_jump;
    public CoinFollow coin_follow;
    public RectTransform rect_crossPromoSquare;

    public Text txt_RaceStartScreen, txt_WheelCountStartScreen;

    /// <summary>
    /// Holds the 100-unit z bands (z / 100 cast to int) that have already paid the long-jump bonus
    /// this run. StartGame clears it, so each band pays at most once per run.
    /// </summary>
    Dictionary<int, bool> dic_coins_jump_rewards;

    public bool TutorialPlayed { get; set; }
    public bool TutorialRunning { get; set; }
    public bool TutorialCouldPlay { get; set; }

    public static UIManager Instance { get; private set; }

    public event Action OnClickCollect;

    /// <summary>
    /// Boxes a bool in a reference type so a caller can hand one to BumpyPermanent and later flip
    /// key to make the running coroutine settle and stop.
    /// </summary>
    public class MyKey
    {
        public bool key;
        public MyKey(bool someKey = false)
        {
            key = someKey;
        }
    }

    void Awake()
    {
        // Set in Awake so other scripts can use UIManager.Instance from their own Start. This
        // Start in turn needs MainCharacter.Instance to exist already.
        Instance = this;
    }

    void Start()
    {
        Debug.LogError("UIManager              " + transform.name);
        // Overwrites the missions button label with a fixed string. ShowStartScreen writes it
        // again on every call.
        startScreen.Find("MissionsButtonImage/Text").GetComponentInChildren<Text>().text = "任务";

        ShowHudScreen(false);

        // Copies the saved settings into the toggles, then applies the sound state straight to the
        // global AudioListener volume: 1 when on, 0 when off.
        toggleSound.isOn = SC_SaveManager.saveContainer.b_soundsOn;
        toggleVibration.isOn = SC_SaveManager.saveContainer.b_vibrationsOn;

        if (toggleSound.isOn)
        {
            AudioListener.volume = 1;
        }
        else
        {
            AudioListener.volume = 0;
        }

        ToggleCoinsHUD(true);

        TutorialPlayed = false;
        TutorialRunning = false;
        TutorialCouldPlay = true;
        // Subscribes the white death flash to the character's OnCouldDie event. The event's
        // argument is ignored.
        MainCharacter.Instance.OnCouldDie += x => WhiteDeathFlash();
        dic_coins_jump_rewards = new Dictionary<int, bool>();

        {
            // Resumes a double-coin period that started before the app closed. The saved text is
            // the value DateTime.Now.ToString() wrote in OnclickDoubleCoin. Example: a period
            // started 240 s ago gives 600 − 240 = 360 s left, so the timer restarts at 06:00. If
            // parsing fails or 600 s have passed, nothing is resumed.
            if (DateTime.TryParse(SC_SaveManager.saveContainer.s_date_double_coin, out DateTime doubleCoinStart))
            {
                if ((DateTime.Now - doubleCoinStart).TotalSeconds < (delayChrono))
                {
                    OnclickDoubleCoin(false, delayChrono - (float)(DateTime.Now - doubleCoinStart).TotalSeconds);
                }
            }
        }

        CheckIfNoAdsBuyed();

        go_privacyPolicyButton.SetActive(false);
        go_restorePurchaseButton.SetActive(false);
    }



    void Update()
    {
        // Reads both MainCharacter.Instance and EndLevel.Instance every frame, so both must exist
        // for as long as this component updates.
        playerPosition = MainCharacter.Instance.transform.position;
        endLevel = EndLevel.Instance.transform.position;

        if (playerPosition.z < endLevel.z)
        {
            // Mathf.Lerp clamps its t to 0..1, so the fill stays at 0 behind the start point.
            // Example: start 0, end z 200, player z 50 gives 50 / 200 = 0.25 fill, and the flag
            // sits a quarter of the way from StartPos to EndPos.
            LevelProgression.fillAmount = Mathf.Lerp(0, 1, (playerPosition.z - startPlayerPos) / (endLevel.z - startPlayerPos));
            DrapeauProgression.transform.position = Vector3.Lerp(StartPos.position, EndPos.position, LevelProgression.fillAmount);
        }
        else
        {
            // Once the player is at or past the end z, the current-jump marker follows the player
            // at a fixed height. It appears only while canDisplayCurrentLongJumpValue is true;
            // ResetUI sets that flag and DisplayEnd clears it.
            if (!go_cur_long_jump.activeSelf && canDisplayCurrentLongJumpValue)
                go_cur_long_jump.SetActive(true);

            go_cur_long_jump.transform.position = new Vector3(MainCharacter.Instance.transform.position.x, 
                                                                        -19.5f, 
                                                                        MainCharacter.Instance.transform.position.z);

            // The marker's distance text is shown only when the distance past the end beats the
            // saved record i_LongJump. Nothing here turns it off again; ResetUI hides it.
            if (MainCharacter.Instance.transform.position.z - EndLevel.Instance.transform.position.z > SC_SaveManager.saveContainer.i_LongJump)
            {
                go_cur_long_jump.GetComponentInChildren<Text>().enabled = true;
            }

            // Bands come from absolute z, not from distance past the end. Example: z 1234 gives
            // band 12. The first frame in a band not yet in the dictionary adds 50 coins and plays
            // the coin animation once.
            if (!dic_coins_jump_rewards.ContainsKey((int)(MainCharacter.Instance.transform.position.z / 100)))
            {
                dic_coins_jump_rewards[(int)(MainCharacter.Instance.transform.position.z / 100)] = true;
                coin_follow.PlayAnimationLongJump(50);
                GameManager.Instance.AddCoinsCustom(50);
            }
        }
    }

    public void CheckIfNoAdsBuyed()
    {
        // Only hides the remove-ads button. Nothing here shows it again when b_noads is false.
        if (SC_SaveManager.saveContainer.b_noads)
        {
            go_removeAdsButton.SetActive(false);
        }
    }

    public void ShowStartScreen(bool _b)
    {
        startScreen.gameObject.SetActive(_b);

        // Logs every start-screen child that has a Button component, each time the screen is
        // toggled.
        foreach (Transform t in startScreen.GetComponentsInChildren<Transform>())
        {
            if (t.GetComponent<Button>() != null)
            {
                Debug.LogError("startScreen     " + "    " + t.name + "     " + t.transform.parent.name + "   ");
            }
        }

        // Rewrites the double-coin timer label by replacing the substring "min" with a fixed
        // string. The text stays the same when "min" is absent.
        startScreen.Find("ButtonWatchToDouble/TextChrono").GetComponentInChildren<Text>().text = startScreen.Find("ButtonWatchToDouble/TextChrono").GetComponentInChildren<Text>().text.Replace("min", "分钟");
        startScreen.Find("MissionsButtonImage/Text").GetComponentInChildren<Text>().text = "任务";

        if (_b)
        {
            SC_ShopScreen.Instance.UpdateNotificationIcon();

            txt_RaceStartScreen.text = "关卡 " + SC_SaveManager.saveContainer.i_levels;

            // Stops any earlier wheel-count coroutine before starting a new one, so repeated calls
            // leave a single pending update.
            if (wheelCountCoroutine != null)
                StopCoroutine(wheelCountCoroutine);
            wheelCountCoroutine = StartCoroutine(ChangeWheelCountWithDelay(0.5f, txt_WheelCountStartScreen));
        }
    }

    Coroutine wheelCountCoroutine;
    IEnumerator ChangeWheelCountWithDelay(float _f_delay, Text _txt)
    {
        // Hides the counter's parent, waits 0.5 s, then pops it back in when the text will change
        // or the parent is still hidden. The new text is written only after a further _f_delay.
        // Example: i_levels 10 gives 10 % 4 = 2, so the text is "2/4".
        txt_WheelCountStartScreen.transform.parent.gameObject.SetActive(false);

        yield return new WaitForSeconds(0.5f);

        string s = (SC_SaveManager.saveContainer.i_levels % 4) + "/4";
        if (s != txt_WheelCountStartScreen.text || !txt_WheelCountStartScreen.transform.parent.gameObject.activeSelf)
        {
            StartCoroutine(ObjectPop(0.5f, txt_WheelCountStartScreen.transform.parent));
        }
        yield return new WaitForSeconds(_f_delay);
       

        _txt.text = s;
    }

    public void OnClickPlayButtonSound()
    {
        SC_SoundManager.PlaySoundEffect("button");
    }

    public void ShowHudScreen(bool _b)
    {
        t_HudScreen.gameObject.SetActive(_b);
    }

    public void ShowEndScreen(bool _b)
    {
        endScreen.gameObject.SetActive(_b);
    }

    public void OnclickOpenFacebookPage()
    {
        // Both coroutines are started by name, so StopCoroutine by name can cancel them. Stopping
        // both first keeps only one running.
        StopCoroutine("OpenFacebookPage");
        StopCoroutine("OpenInstagramPage");
        StartCoroutine("OpenFacebookPage");
    }

    IEnumerator OpenFacebookPage()
    {
        leftAppFacebook = false;
        yield return new WaitForSeconds(1f);
    }

    public void OnclickOpenInstagramPage()
    {
        StopCoroutine("OpenFacebookPage");
        StopCoroutine("OpenInstagramPage");
        StartCoroutine("OpenInstagramPage");
    }

    IEnumerator OpenInstagramPage()
    {
        // Clears the flag, then after one second checks whether OnApplicationPause set it in the
        // meantime. Any pause during that second sets it to true.
        leftAppInstagram = false;
        yield return new WaitForSeconds(1f);

        if (leftAppInstagram)
        {
            leftAppInstagram = false;
        }
    }

    bool leftAppFacebook;
    bool leftAppInstagram;
    void OnApplicationPause()
    {
        leftAppFacebook = true;
        leftAppInstagram = true;
    }

    public void DisplayParameters(bool _display)
    {
        // Each time the panel is toggled, it also relabels the vibration row and hides the
        // ButtonStar and ButtonRemoveAds children, whether the panel is being opened or closed.
        parametersScreens.gameObject.SetActive(_display);
        parametersScreens.Find("Vibration/Text").GetComponent<Text>().text = "振动";
        parametersScreens.Find("ButtonStar").gameObject.SetActive(false);
        parametersScreens.Find("ButtonRemoveAds").gameObject.SetActive(false);
        foreach (Transform t in parametersScreens.GetComponentsInChildren<Transform>())
        {
            Debug.LogError("parametersScreens     " + t.name + "     " + t.transform.parent.name + "   ");
        }
    }

    public void EnableVibration(bool _b)
    {
        // Stores the choice and saves at once. This class reads b_vibrationsOn again before the
        // haptic in ClickCollect.
        SC_SaveManager.saveContainer.b_vibrationsOn = _b;
        SC_SaveManager.Save();
    }

    public void EnableSound(bool _b)
    {
        // Applies the new state to AudioListener.volume right away, then saves, matching what
        // Start does at launch.
        SC_SaveManager.saveContainer.b_soundsOn = _b;
        if (_b)
        {
            AudioListener.volume = 1;
        }
        else
        {
            AudioListener.volume = 0;
        }
        SC_SaveManager.Save();
    }

    public void OpenRateTheGame()
    {
        DisplayPopupNotation(false);
    }

    public void DisplayPopupNotation(bool _b)
    {
        PopUpNotationScreen.gameObject.SetActive(_b);
    }

    public void StartGame()
    {
        // Switches from the start screen to the HUD, sets the character to non-running mode,
        // starts the AI and the cinematic camera, and marks the app as in-game for AdManager.
        print("开始游戏");
        ShowHudScreen(true);
        ToggleCoinsHUD(false);
        MainCharacter.Instance.SetModeRun(false);
        AI.StartAll();
        TutorialCouldPlay = true;

        ShowStartScreen(false);
        coin_global_hud.gameObject.SetActive(false);

        SC_CinematicCamera.instance.StartCinematic();

        // Progression events are sent only when b_gdpr_accepted is true. Two start events are
        // sent: one for the game and one named after the current level.
        if (SC_SaveManager.saveContainer.b_gdpr_accepted)
        {
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "game");

            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "Level" + SC_SaveManager.saveContainer.i_levels.ToString());
        }

        // Resets the long-jump band rewards so each band can pay again in this run.
        dic_coins_jump_rewards.Clear();

        AdManager.b_IsInGame = true;
    }

    public void StartTapToPlay()
    {
        // ResetUI sets TutorialCouldPlay to false and StartGame sets it back to true, so the
        // slow-motion tutorial can start only after StartGame.
        if (!TutorialCouldPlay) return;

        // With the default scale of 0.1, the game runs at 10% speed until StopTapToPlay puts
        // Time.timeScale back to 1.
        Time.timeScale = TutorialTimeScale;
        TutorialRunning = true;
        _tapToPlay.ToggleOn();

        TutorialCoroutine = StartCoroutine(MainCharacter.Instance.WaitTapToPlay());
       
    }

    bool canDisplayCurrentLongJumpValue = true;

    public void OnclickDoubleCoin(bool _b_is_new, float _f_duration = 0)
    {
        
        if (_b_is_new)
        {
            // Only a fresh activation stores the start time. A resumed period keeps the original
            // timestamp, so later launches still measure from the first activation.
            SC_SaveManager.saveContainer.s_date_double_coin = DateTime.Now.ToString();
            SC_SaveManager.Save();
        }

        // Locks the button and greys it out for the whole period; ChronoDoubleCoin undoes all of
        // this when it ends.
        btnDoubleCoin.GetComponent<Button>().enabled = false;
        isDouble = true;
        LogoWatchBtn.gameObject.SetActive(false);
        btnDoubleCoin.color = new Color(0.4f, 0.4f, 0.4f);

        if (_b_is_new)
        {
            // A new activation counts down the full 600 s; a resumed one counts down the remaining
            // seconds passed in from Start.
            StartCoroutine(ChronoDoubleCoin(delayChrono));
        }
        else
        {
            StartCoroutine(ChronoDoubleCoin(_f_duration));
        }
    }

    public void OnclickShowPrivacySettings()
    {
        Ketchapp.KetchappPromo.KetchappPromotion.ShowGDPR();
    }

    IEnumerator ChronoDoubleCoin(float _duration)
    {
        // Uses unscaled time so the tutorial's reduced timeScale does not slow the countdown.
        // Example: 125.4 s left gives Floor(125.4 / 60) = 2 and Floor(125.4 % 60) = 5, shown as
        // "02:05".
        float startTime = Time.unscaledTime;
        float localDuration = _duration;
        while (Time.unscaledTime < startTime + _duration)
       {
            localDuration -= Time.unscaledDeltaTime;
            string minutes = Mathf.Floor(localDuration / 60).ToString("00");
            string seconds = Mathf.Floor(localDuration % 60).ToString("00");
            txtTimer.text = minutes + ":" + seconds;
            yield return null;
        }

        // When the time is up, restores the button's colour, icon and clickability, resets the
        // label to the full period, "10:00", and clears isDouble.
        btnDoubleCoin.color = new Color(251 / 255f, 176 / 255f, 59 / 255f);
        LogoWatchBtn.gameObject.SetActive(true);

        txtTimer.text = Mathf.Floor(delayChrono / 60).ToString("00") + ":" + Mathf.Floor(delayChrono % 60).ToString("00");
        isDouble = false;
        btnDoubleCoin.GetComponent<Button>().enabled = true;
    }

    public void StopTapToPlay()
    {
        // TutorialPlayed is set only if a tutorial coroutine was stored. The time scale is
        // restored to 1 in every case, so callers can use this as a general reset.
        if (TutorialCoroutine != null)
        {
            StopCoroutine(TutorialCoroutine);
            _tapToPlay.ToggleOff();
            TutorialPlayed = true;
        }
        TutorialRunning = false;
        Time.timeScale = 1;
    }

    public void ResetUI(int currentLevel, int currentCoins, int collectedCoins)
    {
        PopUpNotationScreen.gameObject.SetActive(false);
        parametersScreens.gameObject.SetActive(false);

        btnMultiply.gameObject.SetActive(false);

        LogoFacebook.gameObject.SetActive(false);

        LogoInstagram.gameObject.SetActive(false);

        collectButton.gameObject.SetActive(false);
        endScreen.gameObject.SetActive(false);

        UpdateProgression(currentLevel);
  
        // Clears the bar and reloads the start z from the character, so Update's fill ratio for
        // the new run is measured from the new start point.
        LevelProgression.fillAmount = 0;
        startPlayerPos = MainCharacter.Instance.startPosition.z;

        UpdateCoinsHud(currentCoins);
        UpdateCollectedCoinsHud(collectedCoins);

        // TutorialCouldPlay is cleared before StopTapToPlay, and the end-screen coroutine started
        // by name in DisplayEnd is stopped, so neither the tutorial nor late end animations carry
        // into the next run.
        TutorialCouldPlay = false;
        StopTapToPlay();
        StopCoroutine("DisplayEnding");
        ShowStartScreen(true);

        // Places the record marker i_LongJump units past the level end, at the same fixed height
        // the current-jump marker uses, and labels it with the record.
        go_recordLine.transform.position = new Vector3(EndLevel.Instance.transform.position.x,
                                                                        -19.5f,
                                                                        EndLevel.Instance.transform.position.z + SC_SaveManager.saveContainer.i_LongJump);
        go_recordLine.GetComponentInChildren<Text>().text = SC_SaveManager.saveContainer.i_LongJump.ToString();
        go_recordLine.SetActive(true);

        go_cur_long_jump.GetComponentInChildren<Text>().enabled = false;
        go_cur_long_jump.SetActive(false);

        canDisplayCurrentLongJumpValue = true;
    }

    public void ToggleCoinsHUD(bool on)
    {
        coin_global_hud.gameObject.SetActive(on);
    }

    public void OnClickShare()
    {
    }

    void WhiteDeathFlash()
    {
        // A short white flash whose timings come from the inspector fields. No callback is passed.
        StartCoroutine(FadeAndOptionalInvoke(Color.white, flashDurationFadeIn, flashDurationFadeOut, flashDuration));
    }

    public void LevelBlackFade(Action call)
    {
        // The callback runs while the screen is fully black, which hides whatever it changes
        // behind the fade.
        StartCoroutine(FadeAndOptionalInvoke(Color.black, levelFadeDurationIn, levelFadeDurationOut, levelFadeDuration, call));
    }

    IEnumerator FadeAndOptionalInvoke(Color color, float fadeIn, float fadeOut, float length, Action toInvoke = null)
    {
        overlayAlphaColor.gameObject.SetActive(true);
        Color fadeColor = color;

        // The fades use Time.timeSinceLevelLoad, which follows timeScale, while the hold uses
        // realtime. Example with the level fade defaults: 0.09 s to opaque, callback, 0.15 s real
        // hold, 0.3 s back to clear. Alpha is forced to exactly 1 and then 0 after each loop, so
        // the last frame's Lerp value does not matter.
        float startTime = Time.timeSinceLevelLoad;
        float duration = fadeIn;
        while (Time.timeSinceLevelLoad <= startTime + duration)
        {
            fadeColor.a = Mathf.Lerp(0, 1, (Time.timeSinceLevelLoad - startTime) / duration);
            overlayAlphaColor.color = fadeColor;
            yield return null;
        }
        fadeColor.a = 1;
        overlayAlphaColor.color = fadeColor;

        toInvoke?.Invoke();

        yield return new WaitForSecondsRealtime(length);

        startTime = Time.timeSinceLevelLoad;
        duration = fadeOut;
        while (Time.timeSinceLevelLoad <= startTime + duration)
        {
            fadeColor.a = Mathf.Lerp(1, 0, (Time.timeSinceLevelLoad - startTime) / duration);
            overlayAlphaColor.color = fadeColor;
            yield return null;
        }
        fadeColor.a = 0;
        overlayAlphaColor.color = fadeColor;
        overlayAlphaColor.gameObject.SetActive(false);
    }

    public void DisplayEnd(SC_DailyMission.e_statecalled _state_called)
    {
        // Calls the Java method "showInters" on the current Android activity through the Unity
        // player bridge.
        new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity").Call("showInters");

        // A player in first place gets a fixed text; any other placement uses the ranking string
        // from Rankings.
        if (Rankings.Instance.playerRanking != 1)
        {
            txt_end.text = Rankings.Instance.GetPlayerRankingString();
        }
        else
        {
            txt_end.text = "冠军！";
        }
        Text buttonCollectText = collectButton.GetComponentInChildren<Text>();

        // Loss and win choose different sprites for the end image and different language-table
        // entries (14 or 15) for the collect button.
        if (GameManager.Instance.gameWon == false)
        {
            img_end.sprite = winLossColors.lossColor;
            buttonCollectText.text = SC_LanguageManager.GetText(14);
        }
        else
        {
            img_end.sprite = winLossColors.winColor;
            buttonCollectText.text = SC_LanguageManager.GetText(15);
        }

        endScreen.gameObject.SetActive(true);


        foreach (Transform t in endScreen.GetComponentsInChildren<Transform>())
        {
            if (t.GetComponent<Button>() != null)
            {
                Debug.LogError("endScreen     " + "    " + t.name + "     " + t.transform.parent.name + "   ");
            }
        }

        coin_global_hud.gameObject.SetActive(true);

        go_recordLine.SetActive(false);
        // Hides both jump markers and blocks Update from showing the current-jump marker again
        // until ResetUI.
        canDisplayCurrentLongJumpValue = false;
        go_cur_long_jump.SetActive(false);

        // Started by name so that ClickCollect and ResetUI can stop it with
        // StopCoroutine("DisplayEnding").
        StartCoroutine("DisplayEnding", _state_called);

        if (SC_SaveManager.saveContainer.b_gdpr_accepted)
        {
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "game", GameManager.Instance.gameWon ? 1 : 0);
        }
    }

    IEnumerator DisplayEnding(SC_DailyMission.e_statecalled _state_called)
    {
        // The destinations are read from wherever the panels sit when this starts. Each panel is
        // then moved to its matching start transform, and the jump and coins panels are hidden.
        destinationPositionPlacement = t_placement.position;
        destinationPositionJump = t_jump.position;
        destinationPositionCoins = t_coins.position;
        destinationPositionShare = t_share.position;

        t_placement.position = t_placementInitial.position;
        t_jump.position = t_jumpInitial.position;
        t_coins.position = t_coinsInitial.position;
        t_share.position = t_shareInitial.position;

        t_jump.gameObject.SetActive(false);
        t_coins.gameObject.SetActive(false);
        t_share.gameObject.SetActive(false);

        float multiplyScale = 5.0f;

        // Squashes only the y scale by 5. Example: y 1 becomes 0.2. The normal scale computed
        // after the first animation multiplies the squashed value back by 5.
        Vector3 localScaleJumpLittle = new Vector3(t_jump.localScale.x, t_jump.localScale.y / multiplyScale, t_jump.localScale.z);
        Vector3 localScaleCoinsLittle = new Vector3(t_coins.localScale.x, t_coins.localScale.y / multiplyScale, t_coins.localScale.z);

        t_jump.localScale = localScaleJumpLittle;
        t_coins.localScale = localScaleCoinsLittle;

        float animationValue = 0;
        float localTimer = 0;
        while (localTimer < 1) //placement Apparition
        {
            // The curve is sampled with a timer that grows by deltaTime × speed. At speed 1 it
            // takes about one second of scaled time; at speed 2, about half that.
            localTimer += Time.deltaTime * speedMoveUiElementBig;
            animationValue = curveMoveUiElementBig.Evaluate(localTimer);
            t_placement.position = Vector3.Lerp(t_placementInitial.position, destinationPositionPlacement, animationValue);
            yield return null;
        }

        t_placement.position = destinationPositionPlacement;






        // The jump panel is shown only for the onWin and onLoss states; the coins panel is shown
        // for every state.
        if (_state_called == SC_DailyMission.e_statecalled.onWin || _state_called == SC_DailyMission.e_statecalled.onLoss)
        {
            t_jump.gameObject.SetActive(true);
        }
        t_coins.gameObject.SetActive(true);

        Vector3 localScaleJumpNormal = new Vector3(t_jump.localScale.x, t_jump.localScale.y * multiplyScale, t_jump.localScale.z);
        Vector3 localScaleCoinsNormal = new Vector3(t_coins.localScale.x, t_coins.localScale.y * multiplyScale, t_coins.localScale.z);

        animationValue = 0;
        localTimer = 0;
        while (localTimer < 1) // jump & coins Apparition
        {
            localTimer += Time.deltaTime * speedMoveUiElementSmall;
            animationValue = curveMoveUiElementSmall.Evaluate(localTimer);
            t_jump.position = Vector3.Lerp(t_jumpInitial.position, destinationPositionJump, animationValue);
            t_coins.position = Vector3.Lerp(t_coinsInitial.position, destinationPositionCoins, animationValue);

            t_jump.localScale = Vector3.Lerp(localScaleJumpLittle, localScaleJumpNormal, animationValue);
            t_coins.localScale = Vector3.Lerp(localScaleCoinsLittle, localScaleCoinsNormal, animationValue);

            yield return null;
        }


        t_jump.position = destinationPositionJump;
        t_coins.position = destinationPositionCoins;

        t_jump.localScale = localScaleJumpNormal;
        t_coins.localScale = localScaleCoinsNormal;

        // Parses the collected-coins text as a long and shows it times the multiplier. Example:
        // "120" with a multiplier of 3 shows "360". The text must hold digits only for the parse
        // to succeed.
        txt_coinMultiplyBtn.text = (long.Parse(txt_coincollected.text) * MultiplyCoinEarn.Multiplier).ToString();
        Loader.ShowCrossPromoSquare(rect_crossPromoSquare.position);

        // The collect button pops first; the multiply button pops only after that animation
        // finishes.
        yield return StartCoroutine(ObjectPop(0.3f, collectButton));
        yield return StartCoroutine(ObjectPop(0.3f, btnMultiply));
    }

    public void ClickCollect()
    {
        // Firing OnClickCollect and stopping DisplayEnding first means any button pops still
        // running are cut short before the buttons are hidden.
        CoinAnimation.LaunchCoinAnimation();

        OnClickCollect?.Invoke();

        StopCoroutine("DisplayEnding");

        collectButton.gameObject.SetActive(false);

        LogoFacebook.gameObject.SetActive(false);

        LogoInstagram.gameObject.SetActive(false);

        btnMultiply.gameObject.SetActive(false);

        if (SC_SaveManager.saveContainer.b_vibrationsOn)
        {
            MMVibrationManager.Haptic(HapticTypes.Failure);
        }
    }

    private void UpdateProgression(int currentLevel)
    {
        txt_currentLevel.text = currentLevel.ToString();
        txt_nextLevel.text = (currentLevel + 1).ToString();
    }

    public void UpdateCoinsHud(int coinCount)
    {
        // Values below 1000 show in full. 1000–99,999 show in thousands with two decimals: 1234
        // gives "1.23K". 100,000–999,999 show one decimal: 123,456 gives "123.5K". From 1,000,000
        // up it shows millions: 2,500,000 gives "2.5M". Negative counts fall into the first
        // branch.
        if (coinCount < 1000)
        {
            txt_hud_coinsCount.text = coinCount.ToString();
        }
        else if (coinCount > 999 && coinCount < 100000)
        {
            txt_hud_coinsCount.text = (coinCount / 1000d).ToString("0.##K");
        }
        else if (coinCount > 99999 && coinCount < 1000000)
        {
            txt_hud_coinsCount.text = (coinCount / 1000d).ToString("0.#K");
        }
        else if (coinCount > 999999)
        {
            txt_hud_coinsCount.text = (coinCount / 1000000d).ToString("0.##M");
        }
    }

    public void UpdateCollectedCoinsHud(int coinCount = 0, bool current = false)
    {
        // With current set, the coinCount argument is ignored and the live
        // GameManager.collectedCoins total is shown instead.
        if (current)
        {
            txt_coincollected.text = GameManager.Instance.collectedCoins.ToString();
        }
        else
        {
            txt_coincollected.text = coinCount.ToString();
        }
    }

    public RectTransform GetCoinsCountImg()
    {
        return Img_hud_coinsCount;
    }

    IEnumerator LowerOpacity(Text text, float animDuration, float startTimeToLow)
    {
        float elapsedTime = 0f;


        while (elapsedTime <= animDuration)
        {

            elapsedTime += Time.deltaTime;
            // The alpha is computed over the whole duration but only applied once startTimeToLow
            // has passed, so it jumps rather than starting at 1. Example: duration 2, start 1
            // gives alpha 0.5 on the first faded frame.
            if(elapsedTime >= startTimeToLow)
            {
                float alphaValue = Mathf.Lerp(1f, 0, elapsedTime / animDuration);
                text.color = new Color(text.color.r, text.color.g, text.color.b, alphaValue);
            }
            yield return null;

        }
    }
    public IEnumerator ObjectPop(float duration, Transform _t_Object)
    {
        // The object is activated before scaling, and scale follows animationPop over real time.
        // The final scale is forced to Vector3.one whatever the scale was beforehand.
        _t_Object.gameObject.SetActive(true);
        float startTime = Time.realtimeSinceStartup;

        float value = 0f;

        while (Time.realtimeSinceStartup <= startTime + duration)
        {
            value = 1f * animationPop.Evaluate((Time.realtimeSinceStartup - startTime) / duration);
            _t_Object.localScale = new Vector3(value, value, value);
            yield return null;
        }
        _t_Object.localScale = Vector3.one;
    }

    public IEnumerator BumpyPermanent(float delay, float minValue, float maxValue, float speed, bool goingUpFirst, MyKey keyToStop, Transform _t_Object)
    {
        if (delay > 0)
            yield return new WaitForSecondsRealtime(delay);

        // Bounds are multiples of the scale at the moment the delay ends. Example: initial 1, min
        // 0.9, max 1.1. The object then moves back and forth between them by speed units per
        // unscaled second on all three axes.
        Vector3 initial = _t_Object.localScale;
        Vector3 max = initial * maxValue;
        Vector3 min = initial * minValue;

        bool goingUp = goingUpFirst;
        bool turnOnce = false;
        while (true)
        {
            Vector3 t_localscale = _t_Object.localScale;

            // Once keyToStop.key is seen, the direction toward the initial scale is chosen a
            // single time. Scale then moves that way until it reaches or passes the initial x,
            // snaps to initial and the coroutine ends. Only the x axis is compared.
            if (keyToStop.key || turnOnce)
            {
                if (!turnOnce)
                {
                    if (t_localscale.x > initial.x)
                        goingUp = false;
                    else if (t_localscale.x < initial.x)
                        goingUp = true;
                }
                turnOnce = true;

                if (goingUp && t_localscale.x < initial.x)
                {
                    t_localscale += (Vector3.one) * Time.unscaledDeltaTime * speed;
                }
                else if (!goingUp && t_localscale.x > initial.x)
                {
                    t_localscale -= (Vector3.one) * Time.unscaledDeltaTime * speed;
                }
                else
                {
                    t_localscale = initial;
                    _t_Object.localScale = t_localscale;
                    Debug.Log("BREAKING FROM COROUTINE (BUMPY)");
                    yield break;
                } 
            } else if (goingUp)
            {
                if (t_localscale.x < max.x)
                    t_localscale += (Vector3.one) * Time.unscaledDeltaTime * speed;
                else
                {
                    // When a bound is passed, the direction flips and the same frame already steps
                    // the other way, so scale does not rest on the bound.
                    goingUp = false;
                    t_localscale -= (Vector3.one) * Time.unscaledDeltaTime * speed;
                }    
            }
            else
            {
                if (t_localscale.x > min.x)
                {
                    t_localscale -= (Vector3.one) * Time.unscaledDeltaTime * speed;
                }
                else
                {
                    goingUp = true;
                    t_localscale += (Vector3.one) * Time.unscaledDeltaTime * speed;

                }  
            }

            
            _t_Object.localScale = t_localscale;
            yield return null;
        }
        
    }

    public IEnumerator ObjectEnableAndFadeIn(float delay, float duration, Transform _t_Object)
    {
        // The object is deactivated and its CanvasRenderer alpha set to 0 during the real-time
        // delay, so it appears already transparent when reactivated. This needs a CanvasRenderer
        // on the object itself.
        _t_Object.gameObject.SetActive(false);

        CanvasRenderer cr = _t_Object.GetComponent<CanvasRenderer>();
        cr.SetAlpha(0f);
        yield return new WaitForSecondsRealtime(delay);

        _t_Object.gameObject.SetActive(true);
        float startTime = Time.realtimeSinceStartup;

        while (Time.realtimeSinceStartup <= startTime + duration)
        {
            // Alpha follows animationFade over real time, and is set to exactly 1 after the loop.
            cr.SetAlpha(1f * animationFade.Evaluate((Time.realtimeSinceStartup - startTime) / duration));
            yield return null;
        }
        cr.SetAlpha(1f);
    }
}
