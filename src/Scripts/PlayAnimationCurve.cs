/*
 * Makes a UI text blink by setting its alpha each frame from a curve, sampled at a time that
 * ping-pongs between 0 and 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayAnimationCurve : MonoBehaviour
{
    [SerializeField] private AnimationCurve curve = new AnimationCurve();

    [SerializeField] private Text textToBlink;
    Color _col_text;

    void Awake()
    {
        _col_text = textToBlink.color;
    }
    void Update()
    {
        _col_text.a = curve.Evaluate(Mathf.PingPong(Time.time, 1f));
        textToBlink.color = _col_text;
    }

}
