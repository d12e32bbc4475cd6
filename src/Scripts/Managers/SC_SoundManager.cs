/*
 * Plays a sound effect by looking through the clip list of the scene's manager, reached through
 * the static Instance set in Awake. It plays the first clip whose name matches once, at the given
 * volume, and logs a warning when no clip matches. A manager must have run Awake before any call.
 */
using UnityEngine;

/// <summary>
/// Plays the game's sound effects by name through its AudioSource.
/// </summary>
public class SC_SoundManager : MonoBehaviour
{
    public static SC_SoundManager Instance { get; private set; }

    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip[] clips;

    void Awake()
    {
        Instance = this;
    }

    public static void PlaySoundEffect(string _s_name, float _f_volume = 1f)
    {
        foreach (AudioClip clip in Instance.clips)
        {
            if (clip.name == _s_name)
            {
                Instance.audioSource.PlayOneShot(clip, _f_volume);
                return;
            }
        }
        Debug.LogWarning("No sound effect named " + _s_name);
    }
}
