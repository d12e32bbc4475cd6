using System.Linq.Expressions;
using UnityEngine;

/// <summary>
/// One ad request at a time: AskForAd is ignored until the current one ends in Success or Failure.
/// </summary>
public class AdActionManager : MonoBehaviour
{
    public static AdActionManager Instance { get; private set; }

    public event System.Action startAd;
    public event System.Action plannedAction;
    public event System.Action plannedCancel;

    bool alreadyAskedForAd;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        // AdManager.Instance must already exist when Start runs.
        AdManager.Instance.AdOverEvent += Success;
        AdManager.Instance.AdCancelEvent += Failure;
    }

    /// <summary>
    /// Called to ask for an ad.
    /// </summary>
    /// <param name="planned"> The object that called this, as the OnObjectAction to trigger after the menu</param>
    public void AskForAd(System.Action planned, System.Action cancel)
    {
        if (alreadyAskedForAd) return;

        alreadyAskedForAd = true;

        // With no action or no ad listener, cancel runs at once and the request slot is freed.
        if (planned == null || startAd == null)
        {
            if (planned == null)
            {
                Debug.LogError("Missing action to be done after ad");
            }
            else if (startAd == null)
            {
                Debug.LogWarning("AdManager not subscribed to ad requests");
            }

            cancel?.Invoke();
            ResetState();
            return;
        }

        plannedAction = planned;
        plannedCancel = cancel;
        startAd?.Invoke();
    }

    /// <summary>
    /// do OnObjectedAction and reset a state
    /// </summary>
    void Success()
    {
        plannedAction?.Invoke();
        ResetState();
    }

    /// <summary>
    /// Ad didn't load, op cancel
    /// </summary>
    void Failure()
    {
        plannedCancel?.Invoke();
        ResetState();
    }

    void ResetState()
    {
        alreadyAskedForAd = false;
    }
}
