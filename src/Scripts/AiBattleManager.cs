/*
 * Every frameModulo Update calls, passes the serialized sweet-spot range and catch-up distance to
 * AI.UpdateBattleSpeedMultipliers.
 */
using UnityEngine;

public class AiBattleManager : MonoBehaviour
{
    [SerializeField] private Vector2 battleSweetspotInPatterns = new Vector2(-1, 1);
    [SerializeField, Range(1,5)] private float catchupDistanceInPatterns = 1;
    [SerializeField, Range(1,100)] private int frameModulo = 10;
    private int frame;

    void Update()
    {
        // Frame starts at 0, so the first Update refreshes; resetting to 1 keeps the spacing at
        // frameModulo calls (10 gives calls 1, 11, 21).
        if (frame % frameModulo == 0)
        {
            UpdateBattleMultipliers();
            frame = 1;
        }
        else frame++;
    }

    void UpdateBattleMultipliers()
    {
        AI.UpdateBattleSpeedMultipliers(battleSweetspotInPatterns, catchupDistanceInPatterns);
    }
}
