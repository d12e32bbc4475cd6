/// <summary>
/// The A/B testing group, from GameAnalytics' command centre when it gives one.
/// </summary>
public static class SC_AbTestingManager
{
    public static string s_testing_value = "normal";

    public static void SetUpAbTesting()
    {
        string s_value = GameAnalyticsSDK.GameAnalytics.GetCommandCenterValueAsString("testing_value");
        if (!string.IsNullOrEmpty(s_value))
        {
            s_testing_value = s_value;
        }
    }
}
