/*
 * Drives one daily-mission slot: Init takes a mission description, fills the name, reward and
 * progress texts and gauges, and, if the mission is unfinished, hooks the handler matching its
 * mission type to game events. Handlers add to a private counter and write it into the saved
 * missions array right away, but the shown progress catches up only when
 * StartMissionUpdateAnimation runs as the daily screen opens. That call animates the new-progress
 * gauge from the previously shown fill to the new ratio and, once the ratio reaches 1, completes
 * the mission, pays its reward in coins and saves. Subscriptions are removed on completion, before
 * each re-subscription and on destroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MoreMountains.NiceVibrations;
using System;

public class SC_Mission : MonoBehaviour
{
    /// <summary>
    /// Index into the saved missionsArray that every handler writes to; it must match this slot's
    /// position in SC_DailyMission.li_Sc_Missions so saves land in the entry holding this mission's
    /// ID.
    /// </summary>
    public int i_MissionID;

    [Header("Element Mission In Progress")]
    public Transform MissionInProgress;
    public Text TextNameMissionProgress;
    public Image JaugeProgress;
    /// <summary>
    /// Drawn over JaugeProgress: JaugeProgress holds the last shown fill while this one animates on
    /// to the new ratio, so the gap shows the gain.
    /// </summary>
    public Image JaugeNewProgress;
    public Text TextJaugeProgress;
    public Text TextRewardMission;

    [Header("Element Mission Done")]
    public Transform MissionDone;
    public Text TextNameMissionDone;


    [Header("Element Mission")]
    public MissionDescription currentMission;

    public AnimationCurve ProgressBarAnimation;

    /// <summary>
    /// Running count that handlers raise during play; currentMission.i_CurrentProgression only
    /// takes this value in StartMissionUpdateAnimation.
    /// </summary>
    int i_MissionProgression;

    /// <summary>
    /// Stored in fields in Awake so the same delegate instances added in SubscribeToEvents can be
    /// removed in UnSubscribeToEvents; a fresh lambda each time would not match on removal.
    /// </summary>
    Action<bool> missionProgression;
    Action<bool> missionProgressionDistance;

    private void Awake()
    {
        // Wrappers that ignore their bool so the parameterless handlers can be attached to OnDie.
        missionProgression = (bool x) => OnMissionProgression();
        missionProgressionDistance = (bool x) => OnMissionProgressionDistance();
    }

    void Start()
    {
    }

    void Update()
    {

    }

    public void Init(MissionDescription _mission)
    {
        currentMission = _mission;

        // A different language entry, 49, is used when the objective is exactly 1 and the name
        // text ID is 30.
        if(currentMission.objectiveValues[currentMission.i_CurrentDifficulty] == 1 && currentMission.missionIdName == 30)
        {
            TextNameMissionProgress.text = string.Format(SC_LanguageManager.GetText(49),currentMission.objectiveValues[currentMission.i_CurrentDifficulty]);
            TextNameMissionDone.text = string.Format(SC_LanguageManager.GetText(49),currentMission.objectiveValues[currentMission.i_CurrentDifficulty]);
        }
        else
        {
            TextNameMissionProgress.text = string.Format(SC_LanguageManager.GetText(currentMission.missionIdName), currentMission.objectiveValues[currentMission.i_CurrentDifficulty]);
            TextNameMissionDone.text = string.Format(SC_LanguageManager.GetText(currentMission.missionIdName), currentMission.objectiveValues[currentMission.i_CurrentDifficulty]);
        }
        
        TextJaugeProgress.text = currentMission.i_CurrentProgression.ToString() + "/" + currentMission.objectiveValues[currentMission.i_CurrentDifficulty].ToString();

        TextRewardMission.text = currentMission.i_RewardValues[currentMission.i_CurrentDifficulty].ToString();
        // Progress over objective, for example 3 of 10 gives 0.3; no clamp is applied here, unlike
        // in progressJauge.
        JaugeProgress.fillAmount = (float)currentMission.i_CurrentProgression / currentMission.objectiveValues[currentMission.i_CurrentDifficulty];
        // Both gauges start equal so no gain shows until the next update animation.
        JaugeNewProgress.fillAmount = JaugeProgress.fillAmount;
        i_MissionProgression = currentMission.i_CurrentProgression;


        MissionDone.gameObject.SetActive(currentMission.b_isCompleted);
        MissionInProgress.gameObject.SetActive(!currentMission.b_isCompleted);

        // Removing first keeps a repeated Init from attaching the same handler twice; removing a
        // handler that is not attached does nothing in C#.
        if (!currentMission.b_isCompleted)
        {
            UnSubscribeToEvents();
            SubscribeToEvents();
        }

    }

    /// <summary>
    /// Picks events by mission type; the compiler binds whichever OnMissionProgression overload
    /// matches each event's delegate type, and types reaching the default case never progress.
    /// </summary>
    void SubscribeToEvents()
    {
        switch (currentMission.missiontype)
        {
            case MissionDescription.e_missionType.reachEnd:
                MainCharacter.Instance.OnPlayerGroundVictory += OnMissionProgression;
                MainCharacter.Instance.OnPlayerGroundDefeat += OnMissionProgression;
                break;

            case MissionDescription.e_missionType.CollectCoins:
            case MissionDescription.e_missionType.CollectCoinsInRace:
                Coin.OnPicked += OnMissionProgression;
                break;

            case MissionDescription.e_missionType.Bounce:
                MainCharacter.Instance.OnBounce += OnMissionProgression;
                break;

            case MissionDescription.e_missionType.CatchGrip:
                MainCharacter.Instance.OnGripTaken += OnMissionProgression;
                break;

            case MissionDescription.e_missionType.Distance:
                MainCharacter.Instance.OnPlayerGroundVictory += OnMissionProgressionDistance;
                MainCharacter.Instance.OnPlayerGroundDefeat += OnMissionProgressionDistance;
                MainCharacter.Instance.OnDie += missionProgressionDistance;
                break;

            case MissionDescription.e_missionType.UseCanon:
                MainCharacter.Instance.OnSpeedBoostTaken += OnMissionProgression;
                break;

            case MissionDescription.e_missionType.overtakeCharacters:
                MainCharacter.Instance.OnPlayerGroundVictory += OnMissionOvertakeCharacters;
                MainCharacter.Instance.OnPlayerGroundDefeat += OnMissionOvertakeCharacters;
                break;

            case MissionDescription.e_missionType.DistanceAfterEnd:
                MainCharacter.Instance.OnPlayerGroundVictory += OnMissionDistanceAfterEnd;
                MainCharacter.Instance.OnPlayerGroundDefeat += OnMissionDistanceAfterEnd;
                break;

            case MissionDescription.e_missionType.StartRace:
                MainCharacter.Instance.OnPlayerGroundVictory += OnMissionProgression;
                MainCharacter.Instance.OnPlayerGroundDefeat += OnMissionProgression;
                MainCharacter.Instance.OnDie += missionProgression;
                break;

            case MissionDescription.e_missionType.BuySkin:
                SC_ShopScreen.Instance.OnBuySkin += OnMissionProgression;
                break;

            default:
                Debug.Log("currentlyNotSupported");
                break;

        }
    }

    /// <summary>
    /// Must mirror SubscribeToEvents case by case, using the same stored delegates, or handlers
    /// stay attached.
    /// </summary>
    void UnSubscribeToEvents()
    {
        switch (currentMission.missiontype)
        {
            case MissionDescription.e_missionType.reachEnd:
                MainCharacter.Instance.OnPlayerGroundVictory -= OnMissionProgression;
                MainCharacter.Instance.OnPlayerGroundDefeat -= OnMissionProgression;
                break;

            case MissionDescription.e_missionType.CollectCoins:
            case MissionDescription.e_missionType.CollectCoinsInRace:
                Coin.OnPicked -= OnMissionProgression;
                break;

            case MissionDescription.e_missionType.Bounce:
                MainCharacter.Instance.OnBounce -= OnMissionProgression;
                break;

            case MissionDescription.e_missionType.CatchGrip:
                MainCharacter.Instance.OnGripTaken -= OnMissionProgression;
                break;

            case MissionDescription.e_missionType.Distance:
                MainCharacter.Instance.OnPlayerGroundVictory -= OnMissionProgressionDistance;
                MainCharacter.Instance.OnPlayerGroundDefeat -= OnMissionProgressionDistance;
                MainCharacter.Instance.OnDie -= missionProgressionDistance;
                break;

            case MissionDescription.e_missionType.UseCanon:
                MainCharacter.Instance.OnSpeedBoostTaken -= OnMissionProgression;
                break;

            case MissionDescription.e_missionType.overtakeCharacters:
                MainCharacter.Instance.OnPlayerGroundVictory -= OnMissionOvertakeCharacters;
                MainCharacter.Instance.OnPlayerGroundDefeat -= OnMissionOvertakeCharacters;
                break;

            case MissionDescription.e_missionType.DistanceAfterEnd:
                MainCharacter.Instance.OnPlayerGroundVictory -= OnMissionDistanceAfterEnd;
                MainCharacter.Instance.OnPlayerGroundDefeat -= OnMissionDistanceAfterEnd;
                break;

            case MissionDescription.e_missionType.StartRace:
                MainCharacter.Instance.OnPlayerGroundVictory -= OnMissionProgression;
                MainCharacter.Instance.OnPlayerGroundDefeat -= OnMissionProgression;
                MainCharacter.Instance.OnDie -= missionProgression;
                break;

            case MissionDescription.e_missionType.BuySkin:
                SC_ShopScreen.Instance.OnBuySkin -= OnMissionProgression;
                break;

            default:
                Debug.Log("currentlyNotSupported");
                break;

        }
    }

    private void OnDestroy()
    {
        // Before any Init there is no mission type to choose the events to detach.
        if (currentMission != null)
        {
            UnSubscribeToEvents();
        }
    }

    public void OnMissionProgression()
    {
        i_MissionProgression += 1;
        // Written to the save straight away, while the gauge is left unchanged until the screen
        // next opens.
        SC_SaveManager.saveContainer.missionsProgression.missionsArray[i_MissionID].i_lastSavedProgression = i_MissionProgression;
    }

    public void OnMissionProgression(UnityEngine.Object _obj)
    {
        i_MissionProgression += 1;
        SC_SaveManager.saveContainer.missionsProgression.missionsArray[i_MissionID].i_lastSavedProgression = i_MissionProgression;
    }

    public void OnMissionProgressionDistance()
    {
        // Adds the rounded forward distance covered since the start; ending at z 152.6 from a
        // start at 0 adds 153.
        i_MissionProgression += Mathf.RoundToInt(MainCharacter.Instance.transform.position.z - MainCharacter.Instance.startPosition.z);
        SC_SaveManager.saveContainer.missionsProgression.missionsArray[i_MissionID].i_lastSavedProgression = i_MissionProgression;
    }

    public void OnMissionOvertakeCharacters()
    {
        // Counts racers finishing behind the player: with 5 AI members and the player ranked 2, it
        // adds 6 - 2 = 4.
        i_MissionProgression += (AI.members.Count + 1) - Rankings.Instance.playerRanking;
        SC_SaveManager.saveContainer.missionsProgression.missionsArray[i_MissionID].i_lastSavedProgression = i_MissionProgression;
    }

    public void OnMissionDistanceAfterEnd()
    {
        // Adds the rounded distance past the end object along z; stopping short of it gives a
        // negative amount that lowers the count.
        i_MissionProgression += Mathf.RoundToInt(MainCharacter.Instance.transform.position.z - EndLevel.Instance.transform.position.z);
        SC_SaveManager.saveContainer.missionsProgression.missionsArray[i_MissionID].i_lastSavedProgression = i_MissionProgression;
    }

    public void StartMissionUpdateAnimation()
    {
        // Freezes the fill shown so far as the base, so the animation runs from the last displayed
        // value.
        JaugeProgress.fillAmount = JaugeNewProgress.fillAmount;
        currentMission.i_CurrentProgression = i_MissionProgression;
        TextJaugeProgress.text = currentMission.i_CurrentProgression.ToString() + "/" + currentMission.objectiveValues[currentMission.i_CurrentDifficulty].ToString();

        // Animates over half a second; the first argument is not read inside progressJauge, which
        // uses currentMission.i_CurrentProgression.
        StartCoroutine(progressJauge(currentMission.i_CurrentProgression, 0.5f));
    }

    IEnumerator progressJauge(int _i_newProgression, float duration)
    {
        float startTime = Time.time;
        float targetValue = (float)currentMission.i_CurrentProgression / currentMission.objectiveValues[currentMission.i_CurrentDifficulty];
        // Clamping keeps an overshoot such as 12 of 10 at a full bar and still reaching the
        // completion check.
        targetValue = Mathf.Clamp(targetValue, 0, 1f);

        while (Time.time <= startTime + duration)
        {
            // Lerps from the frozen base to the target by ProgressBarAnimation; a base of 0.3 and
            // progress 5 of 10 moves the fill from 0.3 to 0.5.
            JaugeNewProgress.fillAmount = Mathf.Lerp(JaugeProgress.fillAmount, targetValue, ProgressBarAnimation.Evaluate((Time.time - startTime) / duration));
            yield return null;
        }

        JaugeNewProgress.fillAmount = targetValue;

        // The completed flag keeps the reward from being paid again when the screen reopens on a
        // finished mission.
        if(targetValue >= 1 && !currentMission.b_isCompleted)
        {
            // Detached first so later events cannot push progress past a finished mission.
            UnSubscribeToEvents();

            MissionDone.gameObject.SetActive(true);
            MissionInProgress.gameObject.SetActive(false);

            currentMission.b_isCompleted = true;
            // Stored in the save so InitDailyMissions restores this slot as done on later loads
            // that day.
            SC_SaveManager.saveContainer.missionsProgression.missionsArray[i_MissionID].b_missionCompleted = true;

            yield return new WaitForSeconds(0.25f);

            if(SC_SaveManager.saveContainer.b_vibrationsOn)
            {
                MMVibrationManager.Haptic(HapticTypes.Failure, false);
            }

            CoinAnimation.LaunchCoinAnimation();
            // The payout is read at the difficulty index, matching the objective used for the
            // gauge, and the save follows so the coins and completed flag are persisted.
            GameManager.Instance.CollectCoins(currentMission.i_RewardValues[currentMission.i_CurrentDifficulty]);
            SC_SaveManager.Save();
        }
    }
}
