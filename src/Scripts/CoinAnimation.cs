/*
 * Plays a coin burst on a UI canvas. A fixed pool of coin copies is made once at start and reused
 * on every run. Each run scatters the coins, grows each one in from zero scale with a short
 * stagger, and waits. It then flies each coin to a target transform while shrinking it, and hides
 * the coin at the end. A run starts from the static LaunchCoinAnimation through the Instance set
 * in Awake, or from the B key.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using MoreMountains.NiceVibrations;

public class CoinAnimation : MonoBehaviour
{

    [SerializeField] private Transform parentCoinAnimation;
    [SerializeField] private RectTransform piecePrefab;
    [SerializeField] private Transform endPositionCoins;
    [SerializeField] private Canvas canvas;
    /// <summary>
    /// Pool filled once by InstantiateCoin; runs show and hide these coins rather than creating new
    /// ones.
    /// </summary>
    List<CurrentCoin> liCurrentCoin;
    Vector2 canvasSize;
    private int coinQuantity = 30;
    private float minDisplaySpeed = 0.1f;
    private float maxDisplaySpeed = 0.5f;
    private float minMoveDurationSpeed = 0.3f;
    private float maxMoveDurationSpeed = 1f;
    public static CoinAnimation Instance { get; private set; }

    [Header("display")]
    [SerializeField] private AnimationCurve animCurveDisplay;

    [Header("Move")]
    [SerializeField] private AnimationCurve animCurveMove;

    void Awake()
    {
        // LaunchCoinAnimation relies on this being set before it is called; if several exist, the
        // last to wake is kept.
        Instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        InstantiateCoin();
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.B))
            StartCoroutine(CoinMoveAnimation());
    }

    public static void LaunchCoinAnimation()
    {
        Instance.StartCoroutine(Instance.CoinMoveAnimation());
    }

    private void InstantiateCoin()
    {
        canvasSize = new Vector2(canvas.pixelRect.width, canvas.pixelRect.height);
        liCurrentCoin = new List<CurrentCoin>();
        for (int i = 0; i < coinQuantity; i++)
        {
            // Field
            CurrentCoin refCoin = new CurrentCoin();
            refCoin.CoinRect = Instantiate(piecePrefab, parentCoinAnimation);
            refCoin.CoinRect.gameObject.SetActive(false);
            liCurrentCoin.Add(refCoin);
        }
    }

    IEnumerator CoinMoveAnimation()
    {
        float startScale = 0;

        float delay = 0.01f;

        foreach (CurrentCoin cCoin in liCurrentCoin)
        {
            // Integer Random.Range excludes its upper bound, so each offset runs from -500 to 499
            // in anchored units.
            Vector2 randomPosition = new Vector2(Random.Range(-500, 500), Random.Range(-500, 500));
            cCoin.CoinRect.anchoredPosition = randomPosition;
            cCoin.MoveDuration = Random.Range(minMoveDurationSpeed, maxMoveDurationSpeed);
            cCoin.DisplayDuration = Random.Range(minDisplaySpeed, maxDisplaySpeed);
            cCoin.CoinRect.localScale = new Vector3(startScale, startScale, startScale);
            // World position is read after the anchored position is set, so the move starts from
            // the scattered spot.
            cCoin.StartPosition = cCoin.CoinRect.position;
            cCoin.CoinRect.gameObject.SetActive(true);
        }
        SC_SoundManager.PlaySoundEffect("piece_menu", 0.2f);

        // Appear
        foreach (CurrentCoin cCoin in liCurrentCoin)
        {
            // Each appear starts 0.01 s after the previous one, so 30 coins take about 0.3 s to
            // all begin.
            StartCoroutine(AppearCoinCoroutine(cCoin));
            yield return new WaitForSeconds(delay);
        }

        // The pause lasts until the time of the move curve's last key.
        yield return new WaitForSeconds(animCurveMove.keys[animCurveMove.keys.Length - 1].time);
        // Move
        foreach (CurrentCoin cCoin in liCurrentCoin)
        {
            StartCoroutine(MoveCoinCoroutine(cCoin));
            yield return new WaitForSeconds(delay);
        }

        yield return null;
    }

    IEnumerator AppearCoinCoroutine(CurrentCoin coin)
    {
        float scale = 0;

        float startTime = Time.time;

        while (Time.time < startTime + coin.DisplayDuration)
        {
            // With a DisplayDuration of 0.2 s, at 0.1 s in the curve is sampled at 0.5 to get the
            // scale.
            scale = 1 * animCurveDisplay.Evaluate((Time.time - startTime) / coin.DisplayDuration);
            coin.CoinRect.localScale = new Vector3(scale, scale, scale);
            yield return null;
        }
        coin.CoinRect.localScale = Vector3.one;
    }

    IEnumerator MoveCoinCoroutine(CurrentCoin coin)
    {
        bool isPlaySe = false;
        float startTime = Time.time;

        Vector3 startScale = new Vector3(1f, 1f, 1f);
        Vector3 endScale = new Vector3(0.5f, 0.5f, 0.5f);

        // The loop lasts maxMoveDurationSpeed (1 s) for every coin. Progress is divided by each
        // coin's own MoveDuration, so at 0.5 s the curve input reaches 2.
        while (Time.time < startTime + maxMoveDurationSpeed)
        {
            coin.CoinRect.position = Vector3.Lerp(coin.StartPosition, endPositionCoins.position, animCurveMove.Evaluate((Time.time - startTime) / coin.MoveDuration));
            coin.CoinRect.localScale = Vector3.Lerp(startScale, endScale, animCurveMove.Evaluate((Time.time - startTime) / coin.MoveDuration));
            // isPlaySe limits the haptic to one per coin, on the first frame the curve value
            // passes 0.8, and only when vibrations are on in the saved settings.
            if (!isPlaySe && animCurveMove.Evaluate((Time.time - startTime) / coin.MoveDuration) > 0.8)
            {
                isPlaySe = true;
                if(SC_SaveManager.saveContainer.b_vibrationsOn) MMVibrationManager.Haptic(HapticTypes.MediumImpact, false);
            }
            yield return null;
        }
        // Hidden coins stay in the pool for the next run.
        coin.CoinRect.gameObject.SetActive(false);
    }

}
