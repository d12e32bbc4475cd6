/*
 * Builds a level by drawing random patterns from each of five difficulty containers, shuffling
 * them, and laying them end to end along the Z axis from the first grip position, then raising
 * OnLevelDesigned. Init needs PatternManager.Instance to be set before it runs.
 */
using System.Collections.Generic;
using UnityEngine;

public class Level : MonoBehaviour
{
	private const int PATTERNS_TIERS_COUNT = 5;
	
	public int id;
	public int patternCount;
	/// <summary>
	/// Pattern counts per tier, indexed from very easy to hard; Init consumes them down to zero.
	/// </summary>
	public int[] patternTypesCount = new int[PATTERNS_TIERS_COUNT];

	private List<Transform> rawPatterns = new List<Transform>();
	private List<Transform> sortedPatterns = new List<Transform>();
	private PatternManager patternManager;

	public Vector3 LastPatternPosition { get; private set; }
	
	/// <summary>
	/// Level assembling. Instantiates every necessary pattern contained in PatternManager in a random order.
	/// Event is triggered after assembling
	/// </summary>
	/// <param name="parent">this level's parent object</param>
	public void Init (Transform parent)
	{
		patternManager = PatternManager.Instance;
		
		FillLevelWithPatterns(0, patternManager.patterns.veryEasy);
		FillLevelWithPatterns(1, patternManager.patterns.easy);
		FillLevelWithPatterns(2, patternManager.patterns.medium);
		FillLevelWithPatterns(3, patternManager.patterns.mediumHard);
		FillLevelWithPatterns(4, patternManager.patterns.hard);

		// Each pass moves one random remaining entry into sortedPatterns until rawPatterns is
		// empty, which gives a random order.
		for (int i = rawPatterns.Count - 1; i >= 0; i--)
		{
			int _rand = UnityEngine.Random.Range(0, rawPatterns.Count);
			sortedPatterns.Add(rawPatterns[_rand]);
			rawPatterns.RemoveAt(_rand);
		}

		LastPatternPosition = patternManager.firstGripPosition;
		
		for (var i = 0; i < sortedPatterns.Count; i++)
		{
			var pattern = PatternManager.Instantiate(sortedPatterns[i], parent);
			pattern.position = LastPatternPosition;
			// With patternLengthZ 10, patterns sit 0, 10 and 20 units ahead of the start, leaving
			// LastPatternPosition one length past the last one.
			LastPatternPosition += Vector3.forward * patternManager.patternLengthZ;
		}

		OnLevelDesigned?.Invoke(this);
	}

	private void FillLevelWithPatterns(int patternTypeIndex, Transform patternContainer)
	{
		while (patternTypesCount[patternTypeIndex] > 0)
		{
			rawPatterns.Add(patternManager.GetRandomPatternInChildren(patternContainer));
			patternTypesCount[patternTypeIndex]--;
		}
	}
	
	public event System.Action<Level> OnLevelDesigned;
}
