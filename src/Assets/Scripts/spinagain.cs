/*
 * Fills a reward display by tinting the background, then showing either the skin panel with a
 * sprite or the coin panel with a count.
 */
using UnityEngine;
using UnityEngine.UI;

public class spinagain : MonoBehaviour
{
    

    public GameObject SkinPanel;
    public GameObject CoinPanel;

    public Image BackGroundSprite;


    
    public void setupCollectObject(Color color, bool isSkinReward, int coinCount = 0, Sprite skinSprite = null)
    {
        BackGroundSprite.color = color;
        if (isSkinReward)
        {
            SkinPanel.SetActive(true);
            CoinPanel.SetActive(false);

            // GetComponentInChildren also checks SkinPanel itself, so an Image on the panel wins
            // over its children.
            SkinPanel.GetComponentInChildren<Image>().sprite = skinSprite;

        }
        else
        {
            
            SkinPanel.SetActive(false);
            CoinPanel.SetActive(true);

            CoinPanel.GetComponentInChildren<Text>().text = ""+coinCount;

        }
        
    }

    void Start()
    {
    }
    
    
    void Update()
    {
    }
}
