/*
 * Acts as the finish line and exposes the last-awakened instance through Instance. Start spawns 15
 * distance labels along the local x-axis. The trigger handles only colliders tagged
 * CollideGripAndCoin, and the player takes priority over AI. Clearing CanTrigger makes each racer
 * finish once. For the player, a sound plays, rank displays are hidden, and OnPlayerReachEnd is
 * raised. An AI switches to its air-finish mode.
 */
using System.Collections.Generic;
using UnityEngine;

public class EndLevel : MonoBehaviour
{
    [SerializeField] private float fadeOutDuration = 1f;

    public static EndLevel Instance { get; private set; }

    private MeshRenderer[] children;

    private List<Color> childrenBaseColors = new List<Color>();

    private Vector3 endPosition;

    public GameObject go_TextMesh_Prefab;

    public Transform textes_parent;

    public event System.Action OnPlayerReachEnd;

    private void Awake ()
    {
        Instance = this;
        children = GetComponentsInChildren<MeshRenderer>();
    }

    private void Start ()
    {
        endPosition = transform.position;

        for (var i = 0; i < 15; i++)
        {
            var _go = Instantiate(go_TextMesh_Prefab, textes_parent);
            var _textMesh = _go.GetComponent<TextMesh>();
            // Labels sit every 5.5278 units, starting one step out: i=0 gives x 5.5278 and "50",
            // and i=14 gives x 82.917 and "750".
            _textMesh.transform.localPosition = new Vector3(5.5278f + (5.5278f * i), 0.1f, -0.05555641f)   ;
            _textMesh.text = (50 + (i * 50)).ToString();
        }
    }

    private void OnTriggerEnter (Collider other)
    {
        if (other.tag != "CollideGripAndCoin")
        {
            return;
        }
        
        var mc = other.GetComponent<MainCharacter>();
        var ai = other.GetComponent<AI>();
        if (mc != null && mc.CanTrigger)
        {
            SC_SoundManager.PlaySoundEffect("unlockSkin", 0.5f);

			// disable rank displays
			Rankings.Instance.DisableRankDisplays();

            mc.CanTrigger = false;
            mc.HasFinished = true;
            this.OnPlayerReachEnd?.Invoke();
        }
        else if (ai != null && ai.CanTrigger)
        {
            ai.CanTrigger = false;
            ai.HasFinished = true;
            ai.SetModeAirFinish();
        }
    }
}
