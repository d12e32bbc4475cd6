/*
 * Grants coins at most once per local calendar day. TryShowDailyReward compares today's yyyy-MM-dd
 * date with the saved one. On a new day it stores and saves the date before adding the coins, so a
 * second call on the same day returns at once. It then starts the coin animation and pops the
 * reward screen.
 */
using UnityEngine;

/// <summary>
/// Coins given once a calendar day, with their popup.
/// </summary>
public class SC_DailyReward : MonoBehaviour
{
    public static SC_DailyReward Instance { get; private set; }

    [SerializeField] private Transform t_dailyRewardScreen;
    [SerializeField] private int i_coinReward = 100;

    void Awake()
    {
        Instance = this;
    }

    public void TryShowDailyReward()
    {
        string s_today = System.DateTime.Now.ToString("yyyy-MM-dd");
        if (SC_SaveManager.saveContainer.s_date_daily_reward == s_today)
        {
            return;
        }

        SC_SaveManager.saveContainer.s_date_daily_reward = s_today;
        SC_SaveManager.Save();

        GameManager.Instance.CollectCoins(i_coinReward);
        CoinAnimation.LaunchCoinAnimation();
        StartCoroutine(UIManager.Instance.ObjectPop(0.3f, t_dailyRewardScreen));
    }
}
