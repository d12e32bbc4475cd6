// Stand-in for the Ketchapp promotion SDK: no promotion is shown; the GDPR popup is answered by the host,
// and the answer reaches every live KetchappCallbackBehaviour.
using UnityEngine;

namespace Ketchapp
{
    public class KetchappCallbackBehaviour : MonoBehaviour
    {
        public virtual void OnGDPRResult(KetchappPromo.OnGDPRResultArgs args) { }
        public virtual void OnPromotionLoadResult(KetchappPromo.OnPromotionResultArgs args) { }
        public virtual void OnPromotionClosed() { }
        public virtual void OnSquareReady() { }
        public virtual void OnSDKErrorRaised(KetchappPromo.OnErrorRaisedArgs args) { }
    }
}

namespace Ketchapp.KetchappPromo
{
    public class OnGDPRResultArgs
    {
        public bool HasBeenAccepted { get; }
        public OnGDPRResultArgs(bool accepted) { HasBeenAccepted = accepted; }
    }

    public class OnPromotionResultArgs
    {
        public enum PromotionResultEnum { NoPromotion, Shown, RedirectionStatus }
        public PromotionResultEnum PromotionResult { get; }
        public OnPromotionResultArgs(PromotionResultEnum result) { PromotionResult = result; }
    }

    public class OnErrorRaisedArgs
    {
        public string Message { get; }
        public OnErrorRaisedArgs(string message) { Message = message; }
    }

    public static class KetchappPromotion
    {
        /// <summary>Whether the GDPR popup is open and waits for the host's answer.</summary>
        public static bool GDPRShown { get; private set; }

        public static void ShowGDPR()
        {
            GDPRShown = true;
            Debug.Log("Ketchapp: GDPR popup shown");
        }

        /// <summary>Host-only: the player's answer to the GDPR popup.</summary>
        public static void AnswerGDPR(bool accepted)
        {
            GDPRShown = false;
            foreach (var listener in Object.FindObjectsOfType<KetchappCallbackBehaviour>())
                listener.OnGDPRResult(new OnGDPRResultArgs(accepted));
        }
    }
}
