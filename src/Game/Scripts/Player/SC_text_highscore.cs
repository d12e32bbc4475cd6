/*
 * Fades the attached Text's alpha back and forth between 0 and 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class SC_text_highscore : MonoBehaviour
{

    private Text _txt;
    private Color _col;
    private float _timer = 0.0f;
    private float _step = 2.0f;

	void Awake ()
    {
        _txt = GetComponent<Text>();
        _col = _txt.color;
    }
	
	void Start ()
    {
	
	}

	void Update () 
	{
        _timer += Time.deltaTime*_step;

        // When the timer leaves 0..1, it reverses direction and clamps. With step 2, each fade
        // takes about half a second.
        if (_timer < 0.0f || _timer > 1.0f)
        {
            _step *= -1.0f;
            _timer = Mathf.Clamp01(_timer);
        }

        _col.a = _timer;

        _txt.color = _col;
	}
}
