/*
 * Runs the daily-missions screen: each local day it draws three distinct mission descriptions,
 * hands them to the three SC_Mission slots with difficulty 0, 1 and 2, and records their IDs in
 * the save, and on later loads the same day it rebuilds the slots from saved progress.
 * DisplayDailyMission opens or closes the screen, remembers which context opened it in
 * cur_state_called, and on closing hands control back to the start screen or the end-of-race flow.
 * Each opening replays a staggered pop-in of the panel elements, after which every slot animates
 * its gauge toward its latest progress. Every frame the subtitle shows a countdown to local
 * midnight.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SC_DailyMission : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so other scripts may only use it once this component has woken.
    /// </summary>
    public static SC_DailyMission instance;

    [Header("Element Screen")]
    public Transform ScreenDailyMission;
    /// <summary>
    /// Shown only when the screen was opened from the start screen; BouttonNextDailyMission is
    /// shown for every other context.
    /// </summary>
    public Transform BouttonOkDailyMission;
    public Transform BouttonNextDailyMission;
    public Text SubtitleDailyMission;
    /// <summary>
    /// MissionsApparitions pops entries 0 to 3, so this list needs at least four elements.
    /// </summary>
    public List<Transform> ElementDailyMission;
    /// <summary>
    /// Slot k is filled from saved missionsArray[k] with difficulty k; InitDailyMissions indexes
    /// entries 0 to 2, so it needs at least three.
    /// </summary>
    public List<SC_Mission> li_Sc_Missions;

    [Header("Timer Daily Mission")]
    string hour;
    /// <summary>
    /// Two-digit strings fed to the countdown format in UpdateTime.
    /// </summary>
    string minute;
    string second;

    [Header("Animation")]
    public AnimationCurve animationPop;

    //missions
    public SC_DailyMissionsList list_missions;

    //permet de savoir si l'appel venait du start
    public enum e_statecalled
    {
        none,
        start,
        onDie,
        onLoss,
        onWin
    };
    /// <summary>
    /// Persists between calls: passing none keeps the context of the previous opening, which is how
    /// the Next button closes the screen along the right end-of-race branch.
    /// </summary>
    public e_statecalled cur_state_called = e_statecalled.none;



    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        InitDailyMissions();
    }

    void Update()
    {
        UpdateTime();
    }

    public void DisplayDailyMission(bool _b_Open, e_statecalled state_called)
    {
        #region <<GameMechanics Check Daily Mission>>

        if(_b_Open == true)
        {
            // The day number changes at local midnight, so a screen left open overnight draws new
            // missions on its next opening.
            if(SC_SaveManager.saveContainer.missionsProgression.i_DayOfLastMissionStart != (System.DateTime.Today - System.DateTime.MinValue).Days)
            {
                InitDailyMissions();
            }
        }

        #endregion Gamemechanics Check Daily Mission

        if (_b_Open == true)
        {
            UIManager.Instance.ToggleCoinsHUD(true);
        }

        // none leaves the stored context untouched, so the button layout and the closing branch
        // below still follow the context used when the screen was opened.
        if (state_called != e_statecalled.none)
        {
            cur_state_called = state_called;
        }


        ScreenDailyMission.gameObject.SetActive(_b_Open);
        if(cur_state_called == e_statecalled.start)
        {
            BouttonNextDailyMission.gameObject.SetActive(false);
            BouttonOkDailyMission.gameObject.SetActive(true);
        }
        else
        {
            BouttonNextDailyMission.gameObject.SetActive(true);
            BouttonOkDailyMission.gameObject.SetActive(false);
        }
        
        // From the start context the start screen is hidden while the missions show and shown
        // again on close; in win, loss and death contexts the end screen is hidden on open, and on
        // close the end display is handed the stored context.
        if (cur_state_called == e_statecalled.start)
        {
            UIManager.Instance.ShowStartScreen(!_b_Open);
        }
        else if (cur_state_called == e_statecalled.onWin)
        {
                if (_b_Open)
                {
                    UIManager.Instance.ShowEndScreen(false);
                }
                else
                {
                    // Stopping by name before starting keeps a single copy of the cinematic
                    // running; string-based StopCoroutine only reaches coroutines started by name,
                    // as here.
                    SC_CinematicCamera.instance.StopCoroutine("StartFinish2CinematicCoroutine");
                    SC_CinematicCamera.instance.StartCoroutine("StartFinish2CinematicCoroutine");
                    UIManager.Instance.DisplayEnd(cur_state_called);
                }
        }
        else if (cur_state_called == e_statecalled.onLoss || cur_state_called == e_statecalled.onDie)
        {
                if (_b_Open)
                {
                    UIManager.Instance.ShowEndScreen(false);
                }
                else
                {
                    // A death closes straight to the end display without replaying the cinematic
                    // that wins and losses restart.
                    if (cur_state_called == e_statecalled.onLoss)
                    {
                        SC_CinematicCamera.instance.StopCoroutine("StartFinish2CinematicCoroutine");
                        SC_CinematicCamera.instance.StartCoroutine("StartFinish2CinematicCoroutine");
                    }

                    UIManager.Instance.DisplayEnd(cur_state_called);

                }



        }

        if (_b_Open)
        {
            // Restarting by name resets element scales and restarts the pop-in if the screen is
            // reopened mid-animation.
            StopCoroutine("MissionsApparitions");
            StartCoroutine("MissionsApparitions");
        }
    }

    public void OpenDailyMissionsButton()
    {
        DisplayDailyMission(true, e_statecalled.start);
        if (SC_SaveManager.saveContainer.b_gdpr_accepted)
        {
            GameAnalyticsSDK.GameAnalytics.NewDesignEvent("guiClick:showDailyMissions:on");
        }
    }
        
    #region <<Button Management>>
    /// <summary>
    /// Closes with whatever context opened the screen, such as a win, loss or death.
    /// </summary>
    public void OnClickNextDailyMission()
    {
        DisplayDailyMission(false, e_statecalled.none);
    }

    public void OnClickStartDailyMission()
    {
        DisplayDailyMission(false, e_statecalled.start);
    }
    #endregion Button Management

    #region <<Daily Mission Management>>

    /// <summary>
    /// Shared by Start and DisplayDailyMission; the day check makes a second call on the same day
    /// only reload saved state instead of drawing again.
    /// </summary>
    void InitDailyMissions()
    {
        //si la daily mission n'a pas encore été choisie pour cette journée
        if (SC_SaveManager.saveContainer.missionsProgression.i_DayOfLastMissionStart != (System.DateTime.Today - System.DateTime.MinValue).Days)
        {
            List<int> li_IDofMissionsToSelect = getRandomMissionsIDs();

            // Works on the result of CloneMission, and the slot index doubles as the difficulty
            // index into objectiveValues and i_RewardValues.
            MissionDescription MissionTemplate0 = list_missions.missionDescriptions[li_IDofMissionsToSelect[0]].CloneMission();

            MissionDescription MissionTemplate1 = list_missions.missionDescriptions[li_IDofMissionsToSelect[1]].CloneMission();
            MissionTemplate1.i_CurrentDifficulty = 1;

            MissionDescription MissionTemplate2 = list_missions.missionDescriptions[li_IDofMissionsToSelect[2]].CloneMission();
            MissionTemplate2.i_CurrentDifficulty = 2;

            li_Sc_Missions[0].Init(MissionTemplate0);
            li_Sc_Missions[1].Init(MissionTemplate1);
            li_Sc_Missions[2].Init(MissionTemplate2);

            // The day stamp and IDs are written after ClearMissions so the else branch can rebuild
            // the same three missions on any later load that day.
            SC_SaveManager.saveContainer.missionsProgression.ClearMissions();
            SC_SaveManager.saveContainer.missionsProgression.i_DayOfLastMissionStart = (System.DateTime.Today - System.DateTime.MinValue).Days;
            SC_SaveManager.saveContainer.missionsProgression.missionsArray[0].i_missionID = li_IDofMissionsToSelect[0];
            SC_SaveManager.saveContainer.missionsProgression.missionsArray[1].i_missionID = li_IDofMissionsToSelect[1];
            SC_SaveManager.saveContainer.missionsProgression.missionsArray[2].i_missionID = li_IDofMissionsToSelect[2];
        }
        //si la daily mission a déjà été choisi pour la journée 
        else
        {
            // Saved progress and completion go onto the template before Init so the slot shows the
            // right gauge and done or in-progress panel.
            MissionDescription MissionTemplate0 = list_missions.missionDescriptions[SC_SaveManager.saveContainer.missionsProgression.missionsArray[0].i_missionID].CloneMission();
            MissionTemplate0.i_CurrentProgression = SC_SaveManager.saveContainer.missionsProgression.missionsArray[0].i_lastSavedProgression;
            MissionTemplate0.b_isCompleted = SC_SaveManager.saveContainer.missionsProgression.missionsArray[0].b_missionCompleted;

            MissionDescription MissionTemplate1 = list_missions.missionDescriptions[SC_SaveManager.saveContainer.missionsProgression.missionsArray[1].i_missionID].CloneMission();
            MissionTemplate1.i_CurrentProgression = SC_SaveManager.saveContainer.missionsProgression.missionsArray[1].i_lastSavedProgression;
            MissionTemplate1.b_isCompleted = SC_SaveManager.saveContainer.missionsProgression.missionsArray[1].b_missionCompleted;
            MissionTemplate1.i_CurrentDifficulty = 1;

            MissionDescription MissionTemplate2 = list_missions.missionDescriptions[SC_SaveManager.saveContainer.missionsProgression.missionsArray[2].i_missionID].CloneMission();
            MissionTemplate2.i_CurrentProgression = SC_SaveManager.saveContainer.missionsProgression.missionsArray[2].i_lastSavedProgression;
            MissionTemplate2.b_isCompleted = SC_SaveManager.saveContainer.missionsProgression.missionsArray[2].b_missionCompleted;
            MissionTemplate2.i_CurrentDifficulty = 2;

            li_Sc_Missions[0].Init(MissionTemplate0);
            li_Sc_Missions[1].Init(MissionTemplate1);
            li_Sc_Missions[2].Init(MissionTemplate2);
        }

    }

    /// <summary>
    /// Draws three distinct indices into missionDescriptions by retrying on repeats; the array must
    /// hold at least three entries, or the loop cannot find a third unused index.
    /// </summary>
    List<int> getRandomMissionsIDs()
    {
        List<int> li_missionIds = new List<int>();
    
        for (int i = 0; i < 3; i++)
        {
            int missionIndex;

            do
            {
                missionIndex = Random.Range(0, list_missions.missionDescriptions.Length);
            }
            while (li_missionIds.Contains(missionIndex));

            li_missionIds.Add(missionIndex);
        }
        
        return li_missionIds;
    }

    #endregion Daily Missions Management

    #region <<Timer Daily Mission>>
    /// <summary>
    /// Counts down to midnight from the current local time; at 14:20:05 the fields become "09",
    /// "39" and "54".
    /// </summary>
    void UpdateTime()
    {
        hour = (23 - System.DateTime.Now.Hour).ToString("00");
        minute = (59 - System.DateTime.Now.Minute).ToString("00");
        second = (59 - System.DateTime.Now.Second).ToString("00");

        // Language text entry 2 is the format string that receives hours, minutes and seconds as
        // arguments 0, 1 and 2.
        SubtitleDailyMission.text = string.Format(SC_LanguageManager.GetText(2), hour, minute, second);
    }
    #endregion Timer Daily Mission

    #region <<Missions Displays>>
    /// <summary>
    /// Pops the four elements 0.1 s apart, each over 0.25 s, so the last finishes about 0.55 s in,
    /// which is when the three gauges begin animating.
    /// </summary>
    IEnumerator MissionsApparitions()
    {
        foreach (Transform t in ElementDailyMission)
        {
            // Starting from zero scale hides every element until its pop begins.
            t.localScale = Vector3.zero;
        }

        StartCoroutine(ObjectPop(0.25f, ElementDailyMission[0]));

        yield return new WaitForSeconds(0.1f);

        StartCoroutine(ObjectPop(0.25f, ElementDailyMission[1]));

        yield return new WaitForSeconds(0.1f);

        StartCoroutine(ObjectPop(0.25f, ElementDailyMission[2]));

        yield return new WaitForSeconds(0.1f);

        StartCoroutine(ObjectPop(0.25f, ElementDailyMission[3]));

        yield return new WaitForSeconds(0.25f);
        
        li_Sc_Missions[0].StartMissionUpdateAnimation();
        li_Sc_Missions[1].StartMissionUpdateAnimation();
        li_Sc_Missions[2].StartMissionUpdateAnimation();

        
    }

    /// <summary>
    /// Scales the object by animationPop sampled over normalised time from 0 to 1 across delay
    /// seconds.
    /// </summary>
    IEnumerator ObjectPop(float delay, Transform _t_Object)
    {
        _t_Object.gameObject.SetActive(true);

        float startTime = Time.time;
 
        while (Time.time <= startTime + delay)
        {   
            float _f_ScaleValue = 1 * animationPop.Evaluate((Time.time - startTime) / delay);
            _t_Object.localScale = new Vector3(_f_ScaleValue, _f_ScaleValue, _f_ScaleValue);
            yield return null;
        }

        // The loop's last frame usually lands before the curve end, so the scale is set to exactly
        // one.
        _t_Object.localScale = Vector3.one;
    }
    #endregion Missions Displays
}
