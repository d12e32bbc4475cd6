/*
 * Holds an asset-defined list of mission templates, each with objective and reward values and a
 * type, plus hidden runtime progress fields; CloneMission builds a fresh instance from a template.
 */
using UnityEngine;

[CreateAssetMenu]
public class SC_DailyMissionsList : ScriptableObject
{
    public MissionDescription[] missionDescriptions;

    void Start()
    {
        foreach(MissionDescription m in missionDescriptions)
        {
            Debug.LogError("1   " + m.missionIdName);
        }
    }

    void Update()
    {
        
    }
}

[System.Serializable]
public class MissionDescription
{
    public enum e_missionType
    {
        reachEnd,
        CollectCoins,
        Bounce,
        CatchGrip,
        Distance,
        UseCanon,
        overtakeCharacters,
        DistanceAfterEnd,
        CollectCoinsInRace,
        BuySkin,
        StartRace
    }

    
    public int missionIdName;
    public int[] objectiveValues = new int[3];
    public int[] i_RewardValues;
    /// <summary>
    /// Runtime state, hidden from the Inspector and not copied by CloneMission.
    /// </summary>
    [HideInInspector] public int i_CurrentDifficulty;
    [HideInInspector] public int i_CurrentProgression;
    [HideInInspector] public bool b_isCompleted;
    public e_missionType missiontype;

    /// <summary>
    /// The clone shares the template's objectiveValues and i_RewardValues arrays by reference, so
    /// edits to them affect both, while its difficulty, progression and completion start at zero
    /// and false.
    /// </summary>
    public MissionDescription CloneMission()
    {
        return new MissionDescription()
        {
            missionIdName = this.missionIdName,
            objectiveValues = this.objectiveValues,
            i_RewardValues = this.i_RewardValues,
            missiontype = this.missiontype,
        };
    }
}
