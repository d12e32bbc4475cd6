/*
 * Bootstraps the game: it initializes analytics only if consent was saved, sets up A/B testing,
 * caps the frame rate at 60, then loads scene 1 followed by scenes 2, 3 and 4 additively.
 * Promotion SDK callbacks record consent and log results, and two of them can also request the
 * load. A flag lets only the first request run.
 */
using GameAnalyticsSDK;


using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Ketchapp.KetchappPromo;

public class Loader : Ketchapp.KetchappCallbackBehaviour
{
    //Start___________________________________________________________________________________________________________________

    static bool b_squareFetched = false;
    bool b_gameLoaded = false;

    void Awake()
    {
        // Keeps the loader alive when LoadScene(1) replaces the current scene, so SDK callbacks
        // still reach it.
        DontDestroyOnLoad(this);
    }

    void Start()
    {
        LoadGameScene();
    }

    //___________________________________________________________________________________________________________________

    void LoadGameScene()
    {
        // Start, a promotion redirection and a promotion closing all call this; only the first
        // call goes through.
        if (b_gameLoaded) { return; }
        b_gameLoaded = true;

        // Initialisation GDPR
        if (SC_SaveManager.saveContainer.b_gdpr_accepted)
        {
            GameAnalytics.Initialize();
        }
        SC_AbTestingManager.SetUpAbTesting();

        Application.targetFrameRate = 60;

        //Load Game
        SceneManager.LoadScene(1);
        // Scene 1 loads in single mode and replaces the loader's scene; the others are added
        // alongside it.
        SceneManager.LoadScene(2, LoadSceneMode.Additive);
        SceneManager.LoadScene(3, LoadSceneMode.Additive);
        SceneManager.LoadScene(4, LoadSceneMode.Additive);
    }

    //___________________________________________________________________________________________________________________

    public static void ShowCrossPromoSquare(Vector2 _position)
    {
    }

    static void MyOnCommandCenterUpdateFunction()
    {
        float f_result = 0;
        // Reads the remote "inter_timer" value; if it doesn't parse as a float, the interstitial
        // timer keeps its current start value.
        if (float.TryParse(GameAnalyticsSDK.GameAnalytics.GetCommandCenterValueAsString("inter_timer"), out f_result))
        {
            Debug.Log(f_result);
            AdManager.f_interstitialTimerStartValue = f_result;
        }
    }

    //___________________________________________________________________________________________________________________


    static int _i_cross_promo_rate = 3;

    static int i_cross_promo_count = 3;

    //GDRP_____________________________________________________________________________________________________________________

    public override void OnGDPRResult(OnGDPRResultArgs args)
    {
        Debug.Log("KetchappPromotionController > OnGDPRResult : Invoked. Accepted : " + args.HasBeenAccepted);

        // Save GDRP
        SC_SaveManager.saveContainer.b_gdpr_accepted = args.HasBeenAccepted;
        // Stores the consent flag through SC_SaveManager; it is the same flag LoadGameScene checks
        // before initializing analytics.
        SC_SaveManager.Save();
    }

    //Other__________________________________________________________________________________________________________________

    public override void OnPromotionLoadResult(OnPromotionResultArgs args)
    {
        Debug.Log("KetchappPromotionController > OnPromotionResult : Invoked. Result : " + args.PromotionResult);

        if (args.PromotionResult == OnPromotionResultArgs.PromotionResultEnum.RedirectionStatus)
        {
            LoadGameScene();
        }
    }

    public override void OnPromotionClosed()
    {
        Debug.Log("KetchappPromotionController > OnPromotionClosed : Invoked.");
        LoadGameScene();
    }

    public override void OnSquareReady()
    {
        Debug.Log("UIKetchappSquareManager > OnSquareReady Invoked.");
        
        b_squareFetched = true;
    }

    public override void OnSDKErrorRaised(OnErrorRaisedArgs args)
    {
        Debug.Log("KetchappPromotionController > OnSDKErrorRaised : Invoked. Result : " + args.Message);
    }
}
