using GameAnalyticsSDK;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Global game manager for managing the current state of the whole game, like coins, win / loss ...
/// </summary>
public class GameManager : MonoBehaviour
{
    #region Variables

    [field: Header("Settings")]
    [field: SerializeField] public float winDelay { get; private set; } = 2f;
    [field: SerializeField] public float loseDelay { get; private set; } = 2f;
    [SerializeField] private float end_slowMoSpeed = 0.1f;
    [SerializeField] private float end_slowMoDuration = 1f;
    [SerializeField] private float zoom_slowMoSpeed = 0.1f;
    [SerializeField] private float zoom_slowMoDuration = 1f;
    [SerializeField] private AnimationCurve slowMoCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Header("References")]
    [SerializeField] private MainCamera mainCamera;

    [Header("Coins")]
    [SerializeField] private int coinsEarnedOnEndOfGame = 5;

    [Header("Obstacle Transparency")]
    [SerializeField] private Material obstacleOpaque;
    [SerializeField] private Material obstacleTransparent;
    [SerializeField] private float fadeDuration;

    public int currentCoins { get; private set; }
    public int collectedCoins { get; private set; }

    public static event Action<int> OnCoinPickupOccured;

    private MainCharacter player;

    private Camera cam;
    private UIManager uiManager;
    private LevelManager levelManager;

    //Obstacle transparency
    private List<Obstacle> _previousHits = new List<Obstacle>();
    private List<Obstacle> _currentHits = new List<Obstacle>();
    private Obstacle _obs;

    public bool gameWon { get; private set; } //Store if current runner won or not
    public static GameManager Instance { get; private set; }





    #endregion

    #region Unity functions

    private void Awake()
    {
        //Singleton
        Instance = this;
    }

    /// <summary>
    /// References are read in Start rather than Awake so that singletons assigning themselves in
    /// Awake, as this class does, are already set.
    /// </summary>
    private void Start()
    {
        //Get + initialize references
        player = MainCharacter.Instance;
        cam = Camera.main;
        uiManager = UIManager.Instance;
        levelManager = LevelManager.Instance;
        uiManager.OnClickCollect += UIManager_OnClickCollect;

        //Subscribe to some events
        levelManager.OnPlayerVictory += LevelManager_OnEndReached;
        levelManager.OnPlayerDefeat += LevelManager_OnEndReachedTooLate;
        Coin.OnPicked += Coin_OnPicked;
        player.OnCouldDie += Player_OnCouldDie;
        player.OnDie += Player_OnDie;
        player.OnPlayerGroundVictory += Player_OnGroundVictory;
        player.OnPlayerGroundDefeat += Player_OnGroundDefeat;
        player.OnSpeedBoostTaken += Player_OnSpeedBoostTaken;

        //At the first game launch, write something.
        if (SC_SaveManager.saveContainer.b_isFirstLaunch)
        {
            // The flag is cleared and saved before the event is sent, so the first-launch event is
            // sent at most once, and only if GDPR consent was given then.
            SC_SaveManager.saveContainer.b_isFirstLaunch = false;
            SC_SaveManager.Save();

            // [ANALYTICS] SEND EVENT !
            if (SC_SaveManager.saveContainer.b_gdpr_accepted)
            {
                GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, "first_app_launch");
            }
        }

        //Setup the first level
        InitGameLevel();
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            ResetGame();
        }

        if (Input.GetKeyDown(KeyCode.N))
        {
            SC_SaveManager.saveContainer.i_levels = 51;
            SC_SaveManager.Save();
        }

        if (Input.GetKeyDown(KeyCode.O))
        {
            SC_SaveManager.saveContainer.i_levels = 1;
            SC_SaveManager.Save();
        }

        if (Input.GetKeyDown(KeyCode.Y))
        {
            SC_SaveManager.saveContainer.i_levels += 10;
            SC_SaveManager.Save();
        }

        AdjustObstaclesOpacity();
    }

    private void OnDestroy()
    {
        Coin.OnPicked -= Coin_OnPicked;
    }

    #endregion

    /// <summary>
    /// Multiply the number of collected coins with a factor typically following a level score
    /// </summary>
    /// <param name="mult"></param>
    public void MultiplyCollectedCoins(int mult)
    {
        // Only the coins collected this level are multiplied; the saved total is unaffected until
        // collection.
        collectedCoins *= mult;
        UIManager.Instance.UpdateCollectedCoinsHud(0, true);
    }

    /// <summary>
    /// Remove the coins of the player.
    /// </summary>
    /// <param name="_quantity"></param>
    public void SpendCoins(int _quantity)
    {
        currentCoins -= _quantity;
        // Spending is written to the save right away, unlike collected coins, which are only saved
        // when they are collected.
        SC_SaveManager.saveContainer.i_Coins = currentCoins;
        uiManager.UpdateCoinsHud(currentCoins);
        SC_SaveManager.Save();
    }

    /// <summary>
    /// Progressively fill the amount of coins in the player save, after a level (or other) has been completed.
    /// </summary>
    /// <param name="_quantity"></param>
    public void CollectCoins(int _quantity)
    {
        StartCoroutine((CollectCoinsCountdownAdditive(1.0f, _quantity)));
    }

    /// <summary>
    /// Adjust transparency of obstacles that are between the player and the camera
    /// </summary>
    private void AdjustObstaclesOpacity()
    {
        //Update camera position
        Vector3 camDif = cam.transform.position - player.transform.position;

        //Check for potential obstscle obstructing the visibility from the camera to the player
        RaycastHit[] hits = Physics.CapsuleCastAll(player.sc_CharSkel_current.t_left_shoulder.position + camDif.normalized, cam.transform.position, 1.0f, camDif, Mathf.Infinity, LayerMask.GetMask("Environement"), QueryTriggerInteraction.Ignore);

        //Find all obstacles and keep track
        if (hits.Length != 0)
        {
            for (int i = 0; i < hits.Length; ++i)
            {
                _obs = hits[i].transform.gameObject.GetComponent<Obstacle>();

                if (_obs != null)
                {
                    // Remove returns true only if the obstacle was already hidden last frame, so
                    // the transparent material is applied once, on the frame it first blocks the
                    // view.
                    if (!_previousHits.Remove(_obs))
                    {
                        _obs.ChangeMaterial(obstacleTransparent);
                    }

                    _currentHits.Add(_obs);
                }
            }
        }

        //Reset remaining obstacles material
        if (_previousHits.Count != 0)
        {
            // Whatever is still in the previous list was not hit this frame, so it no longer
            // blocks the view and goes back to opaque.
            foreach (Obstacle obstacle in _previousHits)
            {
                // Obstacles destroyed since last frame compare equal to null in Unity and are
                // skipped.
                if (obstacle != null)
                {
                    obstacle.ChangeMaterial(obstacleOpaque);
                }
            }

            _previousHits.Clear();
        }

        //Update previous hits list
        _previousHits = new List<Obstacle>(_currentHits);
        // The previous list takes a copy, so clearing the current list here leaves the copy intact
        // for the next frame.
        _currentHits.Clear();
    }

    /// <summary>
    /// Reset the current game to its initial setup.
    /// </summary>
    private void ResetGame()
    {
        gameWon = false;
        collectedCoins = 0;
        // Reloaded from the save, so any coin change not yet saved is dropped on reset.
        currentCoins = SC_SaveManager.saveContainer.i_Coins;

        player.ResetCharacter();
        AI.ResetAll();
        Rankings.Instance.ResetRanks();
        levelManager.ResetEnvironement();
        SC_CinematicCamera.instance.ResetCameraCinematic();

        uiManager.ResetUI(SC_SaveManager.saveContainer.i_levels, currentCoins, collectedCoins);
    }

    /// <summary>
    /// Open the menu screen to display a "loss" (i.e. player lost against AI)
    /// </summary>
    /// <param name="_has_died"></param>
    private void DisplayLoss(bool _has_died = false)
    {
        UIManager.Instance.ShowHudScreen(false);
        // Sets normal speed in case the end-of-level slow motion is still active when the screen
        // opens.
        NormalMotion();

        //Update Daily Mission UI
        if (_has_died)
            SC_DailyMission.instance.DisplayDailyMission(true, SC_DailyMission.e_statecalled.onDie);
        else
            SC_DailyMission.instance.DisplayDailyMission(true, SC_DailyMission.e_statecalled.onLoss);
    }

    /// <summary>
    /// Display the win screen after the player reached the end of the level.
    /// </summary>
    private void DisplayWin()
    {
        UIManager.Instance.ShowHudScreen(false);
        NormalMotion();

        //Update Daily Mission UI
        SC_DailyMission.instance.DisplayDailyMission(true, SC_DailyMission.e_statecalled.onWin);
    }

    /// <summary>
    /// Initialize the core elements for a level. And a level should have one polished variation (for example: speed ramps, bridges, ...)
    /// </summary>
    private void InitGameLevel()
    {
        //We use the same seed for level generation in order to have a consistant level experience
        Random.State firstState = Random.state;
        int levelSeed = SC_SaveManager.saveContainer.i_levels;

        // Each generation step is reseeded with the level number so it always draws the same
        // sequence, however many values the previous step consumed. Level 7 therefore always gives
        // the same curve, buildings and layout.
        Random.InitState(levelSeed);
        SC_CurvedWorldManager.EnableCurvedWorld(true);
        SC_CurvedWorldManager.e_curved_state playerCurve = SC_CurvedWorldManager.SetUpRandomCurve();

        // Reseeded again so the buildings do not depend on how many draws SetUpRandomCurve made.
        Random.InitState(levelSeed);
        BuildingsSpawner.Instance.InitBuildings(playerCurve);

        Random.InitState(levelSeed);
        levelManager.CreateLevel(levelSeed);

        ResetGame();
        // Restores the state saved before seeding, so later randomness (such as the coin
        // multiplier below) is not tied to the level number.
        Random.state = firstState;
        // Must stay after the restore, otherwise the multiplier would be the same on every play of
        // a level.
        MultiplyCoinEarn.RandomMultiplier();
    }

    /// <summary>
    /// Restore normal game tempo
    /// </summary>
    private void NormalMotion()
    {
        Time.timeScale = 1f;
    }

    /// <summary>
    /// Slow mo function. Can depend on a player pause tick
    /// </summary>
    /// <param name="duration"></param>
    /// <param name="targetedTimeScale"></param>
    /// <param name="pause"></param>
    /// <returns></returns>
    private IEnumerator SlowMo(float duration, float targetedTimeScale, MainCharacter.PossiblePause pause = null)
    {
        float timeCounter = 0f;

        // Several SlowMo coroutines can run at once. Each writes Time.timeScale every frame, and
        // the first one to finish resets it to 1.
        while (timeCounter < duration)
        {
            // While paused the counter does not advance, so the time scale is held at its current
            // value.
            if (pause != null && pause.shouldPause)
            {
                yield return null;
                continue;
            }

            timeCounter += Time.unscaledDeltaTime;
            // Unscaled time is used because timeScale itself is being lowered here. With the
            // default ease curve and a target of 0.1, halfway through gives Lerp(1, 0.1, 0.5) =
            // 0.55.
            Time.timeScale = Mathf.Lerp(1, targetedTimeScale, slowMoCurve.Evaluate(timeCounter / duration));

            yield return null;
        }

        // Once the counter passes the duration, the scale jumps straight back to 1. A zero
        // duration skips the loop and only does this.
        NormalMotion();
    }

    /// <summary>
    /// Collect the end of game coins and animate the process when pressing the collect button
    /// </summary>
    private void UIManager_OnClickCollect()
    {
        //Launch coroutine
        StartCoroutine(CollectCoinsCountdownEnd(1f));
    }

    /// <summary>
    /// Coroutine to collect all coins when the user clicks the button from victory screen or collect coin feature
    /// </summary>
    /// <param name="lerpDuration"></param>
    /// <returns></returns>
    private IEnumerator CollectCoinsCountdownEnd(float lerpDuration)
    {
        //Active level changes if victory.
        if (MainCharacter.Instance.IsVictory)
        {
            MainCharacter.Instance.ResetDeathCountOnCurrentLevel();
            // The level is incremented before the save below, so the new level and the coin total
            // are stored together before the animation starts.
            SC_SaveManager.saveContainer.i_levels++;
        }

        //Save player progression
        SC_SaveManager.saveContainer.i_Coins = currentCoins + collectedCoins;
        SC_SaveManager.Save();

        //Initialize
        float startTime = Time.timeSinceLevelLoad;
        int initCollectedCoins = collectedCoins;

        //Process. Filling the coins quantity sequentially, the animation is smoothing the proccess a bit
        while (Time.timeSinceLevelLoad < (startTime + lerpDuration))
        {
            if (collectedCoins > 0)
            {
                // Step size is 1% of the starting amount, with a minimum of 1. For 250 coins that
                // is 2 per step every 0.02 s, about 100 coins in the 1 s window. The remainder is
                // added after the loop.
                int amountToAdd = (initCollectedCoins / 100);

                if (amountToAdd == 0)
                {
                    amountToAdd = 1;
                }

                int rest = amountToAdd > collectedCoins ? collectedCoins : amountToAdd;

                currentCoins += rest;
                collectedCoins -= rest;

                uiManager.UpdateCoinsHud(currentCoins);
                uiManager.UpdateCollectedCoinsHud(collectedCoins, false);
            }
            else
            {
                break;
            }

            yield return new WaitForSeconds(0.02f);
        }

        //Alright, Update the rest in case loop has exited over its normal time when collected coins > 0
        currentCoins += collectedCoins;
        collectedCoins = 0;
        uiManager.UpdateCoinsHud(currentCoins);
        uiManager.UpdateCollectedCoinsHud(collectedCoins, false);

        //Initialize UI new level. (Show level up on screen) and Launch a new level.
        yield return new WaitForSeconds(1.5f);
        // Read before the fade, whose callback runs InitGameLevel and so ResetGame and
        // ResetCharacter, so the value reflects the finished run.
        bool isVictory = MainCharacter.Instance.IsVictory;

        uiManager.LevelBlackFade(InitGameLevel);
        AdManager.Instance.TryCallInterstitalAd();

        yield return new WaitForSeconds(.3f);

        // This is the already incremented level. Winning level 3 makes it 4, which opens the wheel
        // of fortune.
        int level = SC_SaveManager.saveContainer.i_levels;

        if (level % 4 == 0 & isVictory)
        {
            StartCoroutine(uiManager.ObjectPop(.3f, UIManager.Instance.whellOfFortuneScreen.transform.Find("PopupParent")));
            UIManager.Instance.whellOfFortuneScreen.SetActive(true);
        }
        else
        {
            SC_DailyReward.Instance.TryShowDailyReward();
        }

        if (level == 5 && isVictory)
        {
            UIManager.Instance.DisplayPopupNotation(true);
        }
    }

    /// <summary>
    /// Coroutine to collect some more coins when the player has potentially already won the level
    /// </summary>
    /// <param name="lerpDuration"></param>
    /// <param name="amountToCollect"></param>
    /// <returns></returns>
    private IEnumerator CollectCoinsCountdownAdditive(float lerpDuration, int amountToCollect)
    {
        //Save player progression
        SC_SaveManager.saveContainer.i_Coins = currentCoins + amountToCollect;
        SC_SaveManager.Save();

        //Initialize
        float startTime = Time.timeSinceLevelLoad;
        // This local hides the field, so only the count of this call goes down and the coins
        // collected during the level are left unchanged.
        int collectedCoins = amountToCollect;

        //Process. Filling the coins quantity sequentially, the animation is smoothing the proccess a bit
        while (Time.timeSinceLevelLoad < (startTime + lerpDuration))
        {
            if (collectedCoins > 0)
            {
                // Same 1%-per-step rule as the end-of-level collect. An amount of 0 breaks out on
                // the first pass.
                int amountToAdd = (amountToCollect / 100);

                if (amountToAdd == 0)
                {
                    amountToAdd = 1;
                }

                int rest = amountToAdd > collectedCoins ? collectedCoins : amountToAdd;

                currentCoins += rest;
                collectedCoins -= rest;

                uiManager.UpdateCoinsHud(currentCoins);
            }
            else
            {
                break;
            }

            yield return new WaitForSeconds(0.02f);
        }

        //Alright, Update the rest in case loop has exited over its normal time when collected coins > 0
        currentCoins += collectedCoins;

        //Update the shop screen (for badges information especially)
        SC_ShopScreen.Instance.PrepareUnlockButton();

        uiManager.UpdateCoinsHud(currentCoins);
    }

    /// <summary>
    /// Final stop for this game. Allow the end of game screen to be set-up and initialized the right way.
    /// Do nice ads calculations too. 
    /// </summary>
    /// <param name="win"></param>
    private void EndOfGame(bool win)
    {
        gameWon = win;

        //Add "end of game" coins ~ participation
        collectedCoins += coinsEarnedOnEndOfGame;
        uiManager.UpdateCollectedCoinsHud(collectedCoins, false);

        //[ADS SYSTEM] Allow to interstitial and banners ads again
        AdManager.b_IsInGame = false;
    }

    /// <summary>
    /// Let the player has a slight chance to be saved of a fatal mistake at basketball shoot, because of tiny camera animation, the ball will end up to a bad destination.
    /// </summary>
    /// <param name="pause"></param>
    private void Player_OnCouldDie(MainCharacter.PossiblePause pause)
    {
        StartCoroutine(SlowMo(end_slowMoDuration, end_slowMoSpeed, pause));
    }

    /// <summary>
    /// Ends the run because player died. Proposes to the player a way to ALWAYS win the level, by watching an ad. A ranked way to gain coins
    /// </summary>
    /// <param name="delayNeeded"></param>
    private void Player_OnDie(bool delayNeeded)
    {
        EndOfGame(false);

        // [ANALYTICS] SEND EVENT !
        if (SC_SaveManager.saveContainer.b_gdpr_accepted)
        {
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, "Level" + SC_SaveManager.saveContainer.i_levels.ToString(), "death", Rankings.Instance.playerRanking);
        }

        if (delayNeeded)
        {
            // The delay lets the death play out before the loss screen appears. Without it the
            // screen opens immediately.
            StartCoroutine(CallDisplayLossWithDelay(true, loseDelay));
        }
        else
        {
            DisplayLoss(true);
        }
    }

    /// <summary>
    /// Smooth display loss coroutine
    /// </summary>
    /// <param name="_b_has_died"></param>
    /// <param name="_f_delay"></param>
    /// <returns></returns>
    private IEnumerator CallDisplayLossWithDelay(bool _b_has_died, float _f_delay)
    {
        yield return new WaitForSeconds(_f_delay);
        DisplayLoss(_b_has_died);
    }

    /// <summary>
    /// Really successfull end of the level when player has dunked the ball at the end of the level.
    /// </summary>
    private void Player_OnGroundVictory()
    {
        EndOfGame(true);
        SC_SoundManager.PlaySoundEffect("landing", .5f);

        // DisplayWin is invoked by its name as a string, so renaming that method would silently
        // stop the win screen.
        Invoke("DisplayWin", winDelay);
        levelManager.InitFireworks(player.transform.position);
    }

    /// <summary>
    /// Ends the level because player has no chance to win anymore
    /// </summary>
    private void Player_OnGroundDefeat()
    {
        EndOfGame(false);
        SC_SoundManager.PlaySoundEffect("landing", .5f);

        // A ground defeat always waits loseDelay and reports a loss rather than a death to the
        // daily mission.
        StartCoroutine(CallDisplayLossWithDelay(false, loseDelay));
    }

    /// <summary>
    /// Zoom action when speed boost pad is taken
    /// </summary>
    private void Player_OnSpeedBoostTaken()
    {
        StartCoroutine(SlowMo(zoom_slowMoDuration, zoom_slowMoSpeed));
        mainCamera.StartZoomFade(zoom_slowMoDuration);
    }

    /// <summary>
    /// Called when the player watched an ad to force win, skipping the level
    /// </summary>
    public void WatchAdDeathSkipLevel()
    {
        MainCharacter.Instance.ResetDeathCountOnCurrentLevel();
        SC_SaveManager.saveContainer.i_levels++;
        // currentCoins is not updated here. ResetGame, run from InitGameLevel after the fade,
        // reloads it from this saved value.
        SC_SaveManager.saveContainer.i_Coins = currentCoins + collectedCoins;
        SC_SaveManager.Save(); //We Save

        //Some small start of level display effects
        uiManager.LevelBlackFade(InitGameLevel);
    }

    /// <summary>
    /// Trigger a short zoom for a boost effet
    /// </summary>
    public void SpeedBoost()
    {
        StartCoroutine(SlowMo(zoom_slowMoDuration, zoom_slowMoSpeed));
    }

    /// <summary>
    /// Trigger a zoom for a boost effect with a specific duration
    /// </summary>
    /// <param name="_duration"></param>
    public void SpeedBoost(float _duration)
    {
        StartCoroutine(SlowMo(_duration, zoom_slowMoSpeed));
    }

    /// <summary>
    /// Player was too slow, won't reach the ground cinematic section on time.
    /// </summary>
    private void LevelManager_OnEndReachedTooLate()
    {
        // [ANALYTICS] SEND EVENT !
        if (SC_SaveManager.saveContainer.b_gdpr_accepted)
        {
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Fail, "Level" + SC_SaveManager.saveContainer.i_levels.ToString(), "too_late", Rankings.Instance.playerRanking);
        }

        //Some polish effects
        StartCoroutine(SlowMo(end_slowMoDuration, end_slowMoSpeed));

        //Prepare player movement for ground transition
        player.SetEndStatus(false);
        player.SetModeAirFinish();
    }

    /// <summary>
    /// Player has dunked the ball ! Ground victory cinematic starts after this function call.
    /// </summary>
    private void LevelManager_OnEndReached()
    {
        // [ANALYTICS] SEND EVENT !
        if (SC_SaveManager.saveContainer.b_gdpr_accepted)
        {
            GameAnalytics.NewProgressionEvent(GAProgressionStatus.Complete, "Level" + SC_SaveManager.saveContainer.i_levels.ToString());
        }

        //Some polish effects
        StartCoroutine(SlowMo(end_slowMoDuration, end_slowMoSpeed));

        //Prepare player movement for ground transition
        player.SetEndStatus(true);
        player.SetModeAirFinish();
    }

    /// <summary>
    /// Increment a coin to counter. Takes into account a multiplier pad.
    /// </summary>
    /// <param name="coin"></param>
    private void Coin_OnPicked(Coin coin)
    {
        if (UIManager.Instance.isDouble)
        {
            // Picking up a coin while the double pad is active counts 2. The event carries the
            // amount actually added.
            collectedCoins += 2;
            OnCoinPickupOccured?.Invoke(2);
        }
        else
        {
            collectedCoins++;
            OnCoinPickupOccured?.Invoke(1);
        }
    }

    /// <summary>
    /// Force to add coin during the game. Not ranked for this part of the code.
    /// </summary>
    /// <param name="_i_quantity"></param>
    public void AddCoinsCustom(int _i_quantity)
    {
        // Adds to the coins of this level only. They reach the save when they are collected.
        collectedCoins += _i_quantity;
    }
}
