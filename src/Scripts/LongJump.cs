/*
 * Shows a live distance counter once the player reaches the level end, then records a best
 * distance when the run ends. Reaching the end shows the text and starts LongJumping, which
 * recomputes distance each frame from the z-gap between the character and the end marker. Victory
 * or defeat starts Stop, which compares that distance with the saved best, saves a new record, and
 * hides the counter after the win or lose delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LongJump : MonoBehaviour
{

    [SerializeField] private Text myText = null;

    [SerializeField] private Text myTextEndScreen = null;
    [SerializeField] private string myEndOfText = "米"; 
    public static int distance = 0;

    private void Awake()
    {
        // Stays hidden until LongJump_StartJump shows it.
        myText.gameObject.SetActive(false);
    }

    void Start()
    {
        EndLevel.Instance.OnPlayerReachEnd += LongJump_StartJump;
        MainCharacter.Instance.OnPlayerGroundVictory += LongJump_EndJump;
        MainCharacter.Instance.OnPlayerGroundDefeat += LongJump_EndJump;
    }

    IEnumerator LongJumping()
    {
        // The loop also ends once Stop deactivates the text.
        while (myText.gameObject.activeSelf)
        {
            // The cast truncates toward zero, so a 12.8 gap gives 12.
            distance = (int)(MainCharacter.Instance.transform.position.z - EndLevel.Instance.transform.position.z);
            myText.text = distance + "米";
            yield return null;
        }
    }

    IEnumerator Stop()
    {
        // Both coroutines are started by name, which lets this name-based stop find LongJumping.
        StopCoroutine("LongJumping");
        if(SC_SaveManager.saveContainer.i_LongJump < distance)
        {
            myTextEndScreen.text = SC_LanguageManager.GetText(13) + "\n" + distance + myEndOfText;
            SC_SaveManager.saveContainer.i_LongJump = distance;
            SC_SaveManager.Save();
        }
        else
        {
            myTextEndScreen.text = distance + myEndOfText;
        }
        yield return new WaitForSeconds(GameManager.Instance.gameWon ? GameManager.Instance.winDelay : GameManager.Instance.loseDelay);
        myText.text = "";
        myText.gameObject.SetActive(false);
    }

    void LongJump_StartJump()
    {
        myText.text = "";
        myText.gameObject.SetActive(true);
        StartCoroutine("LongJumping");
    }

    void LongJump_EndJump()
    {
        StartCoroutine("Stop");
    }
}
