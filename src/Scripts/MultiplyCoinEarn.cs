/*
 * Picks a weighted random coin multiplier, shows it on two labels, and applies it when the button
 * is clicked. Awake fills the table and sets the static instance, so RandomMultiplier only works
 * after Awake. OnClickMultiply passes the last pick to GameManager.MultiplyCollectedCoins and then
 * calls UIManager.ClickCollect.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MultiplyCoinEarn : MonoBehaviour
{
    [SerializeField] private Text TxtMultiplyLetter;
    [SerializeField] private Text TxtMultiplyNumber;

    public static MultiplyCoinEarn instance { get; private set; }
    List<Multiplicateur> Li_Multiplicateur = new List<Multiplicateur>();
    /// <summary>
    /// Keeps the last pick; it stays 0 until the first draw succeeds.
    /// </summary>
    public static int Multiplier { get; private set; }

    void Awake()
    {
        instance = this;
        // Luck values act as weights in list order and sum to 1.
        Li_Multiplicateur.Add(new Multiplicateur { MultiplyLetter = "双倍", MultiplyNumber = 2, Luck = 0.7f });
        Li_Multiplicateur.Add(new Multiplicateur { MultiplyLetter = "三倍", MultiplyNumber = 3, Luck = 0.2f });
        Li_Multiplicateur.Add(new Multiplicateur { MultiplyLetter = "5倍", MultiplyNumber = 5, Luck = 0.1f });
    }

    public static void RandomMultiplier()
    {
        instance.UpdateButton();
    }

    void UpdateButton()
    {
        float choiceThreshold = Random.value; // Initialisation de notre valeur de choix
        float counter = 0f; // initialisation de la valeur de chaque chance de tomber dessus

        for (int i = 0; i < Li_Multiplicateur.Count; i++) // Pour chaque chance
        {
            counter = counter + Li_Multiplicateur[i].Luck; // On ajoute la chance de tomber sur cette valeur là (exemple 0f + 0.7f)
            // Cumulative limits are 0.7, 0.9 and 1.0, so a draw of 0.85 fails 0.7 and passes 0.9,
            // giving 3; if no limit is passed, the multiplier and labels keep their previous
            // values.
            if (choiceThreshold < counter)
            {
                // Reward
                Multiplier = Li_Multiplicateur[i].MultiplyNumber;
                TxtMultiplyLetter.text = Li_Multiplicateur[i].MultiplyLetter;
                TxtMultiplyNumber.text = "X" + Multiplier;
                return;
            }
        }
    }

    public void OnClickMultiply()
    {
        Debug.LogError("回调");
        GameManager.Instance.MultiplyCollectedCoins(Multiplier);
        UIManager.Instance.ClickCollect();
    }
}

[System.Serializable]
public class Multiplicateur
{
    public string MultiplyLetter;
    public int MultiplyNumber;
    public float Luck;
}
