/*
 * Builds each level from a text sheet of comma-separated rows, then decorates it. Awake reads the
 * first cell of every row after the first two into a list of level tiers. CreateLevel picks the
 * highest tier not above the requested level and fills pattern counts from that row. It then lets
 * the Level build itself under levelContainer, thins out its rings, lays coin trails and sets AI
 * speed from the same row. Once the level reports it is designed, the end trigger moves to the
 * last pattern, and reaching it chooses victory or defeat from the player's ranking.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class LevelManager : MonoBehaviour
{
    #region Serialized fields

    [SerializeField]
    private EndLevel endLevel;
    [SerializeField] private TextAsset levelRules;
    [SerializeField] private Transform fireWorks;
    [SerializeField] private Coin coinPrefab;
    [SerializeField] private GameObject[] go_ld_prefabs;

    [Range(0.1f, 1f), SerializeField]
    private float coinSpawnTimeDistance = 0.1f;

    [SerializeField, Range(0f, 1f)] private float delayBeforeCoinSpawnRing = 0.3f;
    [SerializeField, Range(0.1f, 3f)] private float durationOfCoinSpawnRing = 2;
    [SerializeField, Range(0.1f, 5f)] private float fireworksDelay = 1f;

    #endregion

    #region Fireworks', life and death private field

    private Coroutine myFireWorksCoroutine;
    private Transform myFireworksInstance;
    private PatternManager patternManager;
    [SerializeField] private CoinPatterns myCoinPatterns;

    #endregion

    #region Properties

    public static LevelManager Instance { get; private set; }
    [field: SerializeField]
    public Transform levelContainer { get; private set; }

    #endregion

    #region Events

    public event Action OnPlayerVictory, OnPlayerDefeat;
    
    #endregion

    #region Private fields

    private const int FIRST_LEVEL = 1;
    private char rowSeparator = '\n';
    private char columnSeparator = ',';
    /// <summary>
    /// Level numbers read from the first column of the sheet; GetCloserLevel only ever returns a
    /// value found here, or 0.
    /// </summary>
    private List<int> levelTiers = new List<int>();

    #endregion

    #region Unity Callbacks

    private void Awake()
    {
        // The singleton is set and the sheet parsed in Awake, so both are ready before this
        // object's Start runs.
        Instance = this;
        ReadLevelTiers();
    }

    private void Start()
    {
        patternManager = PatternManager.Instance;
        // Removed again in OnDestroy.
        endLevel.OnPlayerReachEnd += EndLevel_OnPlayerReachEnd;
    }

    #endregion

    #region Public functions

    public void ResetEnvironement()
    {
        // Stops a fireworks run still waiting on its delay and removes the spawned effect, so a
        // new level starts without leftover particles.
        if (myFireWorksCoroutine != null)
        {
            StopCoroutine(myFireWorksCoroutine);
        }

        if (myFireworksInstance)
        {
            Destroy(myFireworksInstance.gameObject);
        }

        Grip.ResetGrips(false);
    }

    private void ClearLevelContainer()
    {
        // Destroy is deferred to the end of the frame, so these children stay under the container
        // for the rest of this frame.
        for (int i = levelContainer.childCount - 1; i >= 0; i--)
        {
            Destroy(levelContainer.GetChild(i).gameObject);
        }
    }

    private List<Ring> ListOfRemovedRings()
    {
        // Called before ClearLevelContainer to capture the old level's rings; because their
        // destruction is deferred, they still appear under the container when RemoveSomeRings
        // looks again after the new level is built, and this list lets it exclude them.
        return levelContainer.GetComponentsInChildren<Ring>().ToList();
    }

    #endregion

    #region Fire Works Coroutine

    public void InitFireworks(Vector3 position)
    {
        myFireWorksCoroutine = StartCoroutine(FireWorks(position));
    }

    private IEnumerator FireWorks(Vector3 position)
    {
        // The instance is kept so ResetEnvironement can destroy it.
        myFireworksInstance = Instantiate(fireWorks, position, fireWorks.rotation);
        List<ParticleSystem> myFireworksSystems = myFireworksInstance.GetComponentsInChildren<ParticleSystem>().ToList();
        // Particle systems start only after fireworksDelay seconds; any already playing are left
        // alone.
        yield return new WaitForSeconds(fireworksDelay);
        foreach (ParticleSystem fireworkSystem in myFireworksSystems)
        {
            if (!fireworkSystem.isPlaying)
                fireworkSystem.Play();
        }

        yield return new WaitForSeconds(fireworksDelay);
    }

    #endregion

    #region Level Engine

    private void ReadLevelTiers()
    {
        // Rows split on newline and cells on commas; rows 0 and 1 are skipped here and in
        // GetRowID, and every later row must start with an integer or int.Parse throws.
        string[] rows = levelRules.text.Split(rowSeparator);
        levelTiers = new List<int>();
        for (int i = 2; i < rows.Length; i++)
        {
            string[] parameters = rows[i].Split(columnSeparator);
            levelTiers.Add(int.Parse(parameters[0]));
        }
    }

    private int GetRowID(string[] rows, int closerLevel)
    {
        // Returns the first row whose first cell equals the tier; if none matches it warns and
        // returns 0, the sheet's first row.
        for (int i = 2; i < rows.Length; i++)
        {
            if (float.Parse(rows[i].Split(columnSeparator)[0]) == closerLevel)
            {
                return i;
            }
        }

        Debug.LogWarning("Warning : This level isn't in the sheet");
        return 0;
    }

    public void CreateLevel(int level)
    {
        // Order matters: old rings are captured before clearing, infos are filled before Init so
        // the Level has its pattern counts, and the designed handler is attached before Init so it
        // is in place if Init raises the event.
        List<Ring> removedRings = ListOfRemovedRings();
        ClearLevelContainer();

        Level currentChunkLevel = new Level();
        currentChunkLevel.id = level;

        FillLevelInfos(ref currentChunkLevel);
        currentChunkLevel.OnLevelDesigned += NewLevel_OnLevelDesigned;
        currentChunkLevel.Init(levelContainer);

        List<Ring> ringList = RemoveSomeRings(currentChunkLevel, removedRings);
        SpawnCoins(currentChunkLevel, ringList);
        SetAiSpeeds(currentChunkLevel);
    }

    private void SpawnCoins(Level currentChunkLevel, List<Ring> ringList)
    {
        int x = 0;
        
        // Every second object tagged WaypointCoins (the 2nd, 4th and so on) gets a random coin
        // pattern, and only when the A/B test value is "normal" or "greyBumper".
        List<Transform> coinDetectors = levelContainer.gameObject.GetComponentsInChildren<Transform>()
            .Where(r => r.tag == "WaypointCoins").ToList();

        foreach (var coinDetector in coinDetectors)
        {

            x += 1;

            if (x % 2 == 0)
            {

                if (SC_AbTestingManager.s_testing_value == "normal" || SC_AbTestingManager.s_testing_value == "greyBumper")
                {
                    Instantiate(myCoinPatterns.patterns[Random.Range(0, myCoinPatterns.patterns.Count)],
                        coinDetector);
                }

            }

            
        }
        
        // For each kept ring, coins follow a stepped projectile path: it starts at the ring with
        // velocity equal to the propulsion direction times ringSpeed and gravity equal to the
        // character's gravity pointing down; each step adds gravity, then velocity, each scaled by
        // coinSpawnTimeDistance.
        foreach (Ring ring in ringList)
        {
            GameObject ringCoins = new GameObject("Canon Coins Container");
            ringCoins.transform.position = ring.transform.position;
            ringCoins.transform.rotation = Quaternion.identity;
            ringCoins.transform.SetParent(ring.transform.parent);

            Vector3 spawnPos = ring.transform.position;
            Vector3 velocity = ring.propulsion.normalized * ring.ringSpeed;
            Vector3 gravity = MainCharacter.Instance.gravity * Vector3.down;

            // The first arc covers 0.7 of simulated time with gravity scaled by 1.5; coins appear
            // only once the timer passes delayBeforeCoinSpawnRing, and the loop stops early if the
            // path reaches the end trigger's z.
            float coinTimer = 0;

            while (coinTimer < 0.7f)
            {
                velocity += gravity * coinSpawnTimeDistance * 1.5f;
                spawnPos += velocity * coinSpawnTimeDistance;

                if (spawnPos.z >= EndLevel.Instance.transform.position.z)
                    break;

                if (coinTimer > delayBeforeCoinSpawnRing)
                {
                    Instantiate(coinPrefab, spawnPos, Quaternion.Euler(0, 0, 90), ringCoins.transform);
                }

                coinTimer += coinSpawnTimeDistance;
            }

            // The second arc restarts from the ring, jumps ahead by 0.7 in a single step with
            // gravity scaled by 0.98, then continues for durationOfCoinSpawnRing with gravity
            // scaled by 1.02.
            spawnPos = ring.transform.position;
            velocity = ring.propulsion.normalized * ring.ringSpeed;
            gravity = MainCharacter.Instance.gravity * Vector3.down;

            velocity += gravity * 0.7f * 0.98f;
            spawnPos += velocity * 0.7f;

            float decreasingAcceleration = 0;
            while (decreasingAcceleration < durationOfCoinSpawnRing)
            {
                velocity += gravity * coinSpawnTimeDistance * 1.02f;
                spawnPos += velocity * coinSpawnTimeDistance;

                if (spawnPos.z >= EndLevel.Instance.transform.position.z)
                    break;

                // The threshold subtracts the first arc's final timer; with delay 0.3 and a timer
                // of about 0.7 it is negative, so coins spawn from the first step unless the first
                // arc stopped early at the end trigger.
                if (decreasingAcceleration > delayBeforeCoinSpawnRing - (coinTimer))
                {
                    Instantiate(coinPrefab, spawnPos, Quaternion.Euler(0, 0, 90), ringCoins.transform);
                }

                decreasingAcceleration += coinSpawnTimeDistance;
            }
        }
    }

    private List<Ring> RemoveSomeRings(Level currentChunkLevel, List<Ring> removedRings)
    {
        // The new level's rings, sorted by z ascending, with the previous level's rings that are
        // still awaiting destruction left out. By index mod 4, 0 is kept, 2 is replaced by a
        // random prefab at the same position, and 1 and 3 are destroyed; with eight rings, 0 and 4
        // are kept, 2 and 6 replaced, and 1, 3, 5 and 7 removed.
        List<Ring> LastChunkRings = levelContainer.GetComponentsInChildren<Ring>().ToList();
        LastChunkRings = LastChunkRings.Except(removedRings).ToList();
        LastChunkRings = LastChunkRings.OrderBy(x => x.transform.position.z).ToList();
        for (int i = 0; i < LastChunkRings.Count; i++)
        {
            if (i % 4 == 2)
            {
                GameObject newrope =
                    Instantiate(go_ld_prefabs[Random.Range(0, go_ld_prefabs.Length)],
                        LastChunkRings[i].transform.parent);
                newrope.transform.position = LastChunkRings[i].gameObject.transform.position;
                Destroy(LastChunkRings[i].gameObject);
                LastChunkRings[i] = null;
            }
            else if (i % 4 != 0)
            {
                Destroy(LastChunkRings[i].gameObject);
                LastChunkRings[i] = null;
            }
        }

        // Only kept rings remain in the returned list, and these are the ones that get coin arcs.
        LastChunkRings.RemoveAll(n => n == null);

        return LastChunkRings;
    }

    private void SetAiSpeeds(Level level)
    {
        // Uses the same tier row as FillLevelInfos; column 7 holds a percentage, so a cell reading
        // 120% becomes a multiplier of 1.2.
        int closerLevel = GetCloserLevel(FIRST_LEVEL + level.id);
        string[] rows = levelRules.text.Split(rowSeparator);
        int rowID = GetRowID(rows, closerLevel);
        string[] parameters = rows[rowID].Split(columnSeparator);
        AI.UpdateSpeedMultipliers(
            float.Parse(System.Text.RegularExpressions.Regex.Replace(parameters[7], "[^0-9]", "")) / 100);
    }

    private void FillLevelInfos(ref Level level)
    {
        // Level ids are offset by FIRST_LEVEL, so id 0 looks up level 1 in the sheet.
        int closerLevel = GetCloserLevel(FIRST_LEVEL + level.id);
        string[] rows = levelRules.text.Split(rowSeparator);
        int rowID = GetRowID(rows, closerLevel);
        string[] parameters = rows[rowID].Split(columnSeparator);

        // Each cell is stripped of everything but digits before parsing, so "30%" reads as 30.
        // Column 6 is the total pattern count and columns 1 to 5 are per-type percentages of it;
        // with 10 patterns and 30 in column 1, type 0 gets 3. Each type is rounded on its own, so
        // the counts need not add up to patternCount.
        level.patternCount = int.Parse(System.Text.RegularExpressions.Regex.Replace(parameters[6], "[^0-9]", ""));
        level.patternTypesCount[0] =
            Mathf.RoundToInt(float.Parse(System.Text.RegularExpressions.Regex.Replace(parameters[1], "[^0-9]", "")) / 100f *
                             level.patternCount);
        level.patternTypesCount[1] =
            Mathf.RoundToInt(float.Parse(System.Text.RegularExpressions.Regex.Replace(parameters[2], "[^0-9]", "")) / 100f *
                             level.patternCount);
        level.patternTypesCount[2] =
            Mathf.RoundToInt(float.Parse(System.Text.RegularExpressions.Regex.Replace(parameters[3], "[^0-9]", "")) / 100f *
                             level.patternCount);
        level.patternTypesCount[3] =
            Mathf.RoundToInt(float.Parse(System.Text.RegularExpressions.Regex.Replace(parameters[4], "[^0-9]", "")) / 100f *
                             level.patternCount);
        level.patternTypesCount[4] =
            Mathf.RoundToInt(float.Parse(System.Text.RegularExpressions.Regex.Replace(parameters[5], "[^0-9]", "")) / 100f *
                             level.patternCount);
    }

    private int GetCloserLevel(int level)
    {
        // Walks down from the requested level to 0 and returns the first value that is a tier;
        // with tiers 1, 5 and 10, level 7 resolves to 5. Below every tier it warns and returns 0.
        for (int i = level; i >= 0; i--)
        {
            for (int j = 0; j < levelTiers.Count; j++)
            {
                if (i == levelTiers[j])
                {
                    return i;
                }
            }
        }

        Debug.LogWarning("Warning : this level isn't in the sheet");
        return 0;
    }

    private void NewLevel_OnLevelDesigned(Level level)
    {
        // Detaches itself so it runs once for this level, then moves the end trigger along z to
        // the last pattern, keeping its x and y.
        level.OnLevelDesigned -= NewLevel_OnLevelDesigned;
        endLevel.transform.position = new Vector3(endLevel.transform.position.x, endLevel.transform.position.y,
            level.LastPatternPosition.z);
    }
    #endregion

    #region Event Methods

    private void EndLevel_OnPlayerReachEnd()
    {
        SC_CinematicCamera.instance.StartFinishCinematic();
        
        // Only first place counts as a win; the finish cinematic starts in both cases.
        if (Rankings.Instance.playerRanking == 1)
        {
            OnPlayerVictory?.Invoke();
        }
        else
        {
            OnPlayerDefeat?.Invoke();
        }
    }

    #endregion

    #region BUIDLER RELATED

    private void OnDestroy()
    {
        // Matches the subscription made in Start.
        endLevel.OnPlayerReachEnd -= EndLevel_OnPlayerReachEnd;
    }

    #endregion
}
