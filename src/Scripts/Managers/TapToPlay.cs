using UnityEngine;

/// <summary>
/// The "tap to play" hint shown during the tutorial.
/// </summary>
public class TapToPlay : MonoBehaviour
{
    public void ToggleOn()
    {
        gameObject.SetActive(true);
    }

    public void ToggleOff()
    {
        gameObject.SetActive(false);
    }
}
