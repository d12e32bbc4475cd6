/*
 * Drives a shop purchase button: Init wires its click to one of two callbacks, and SetUpButton
 * later sets the skin button and price text, then shows, greys out or hides the button. The click
 * lambdas read cur_skin_button when pressed, so they pass the value from the latest SetUpButton
 * call.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class SC_BuyButton : MonoBehaviour
{
    [SerializeField]
    private Text txt_buyValue;
    private SC_SkinButton cur_skin_button;

    public Material GreyShaderMat;
    public Image icon;


    public int i_pageID;

    void Start()
    {
    }

    void Update()
    {
    }

    #region external_calls

    /// <summary>
    /// If both callbacks are given, only _randomBuy is wired. Each call adds another listener, so
    /// calling Init twice makes one click fire twice.
    /// </summary>
    public void Init(Action<SC_SkinButton> _randomBuy = null, Action<SC_BuyButton, SC_SkinButton> _specificBuy = null)
    {
        if (_randomBuy != null)
            GetComponent<Button>().onClick.AddListener(() => { _randomBuy(cur_skin_button); });
        else if (_specificBuy != null)
            GetComponent<Button>().onClick.AddListener(() => { _specificBuy(this, cur_skin_button); });
    }

    public void SetUpButton(e_buy_button_type _type, SC_SkinButton _skin_button = null, int _value = 0, int _i_page_ID = 0)
    {
        if (_skin_button != null)
        {
            cur_skin_button = _skin_button;
            txt_buyValue.text = _skin_button.cl_buyable_item.i_item_value.ToString();
        }
        else
        {
            // Without a skin button, the price shown comes from _value and the page ID is stored.
            // With one, i_pageID keeps its old value.
            cur_skin_button = null;
            txt_buyValue.text = _value.ToString();
            i_pageID = _i_page_ID;
        }

        if (_type == e_buy_button_type.can_buy)
        {
            gameObject.SetActive(true);

            GetComponent<Button>().interactable = true;

            // A null material returns the icon to its default look, undoing the grey material set
            // in the cant_buy case.
            if (icon != null)
                icon.material = null;
        }
        else if (_type == e_buy_button_type.cant_buy)
        {
            gameObject.SetActive(true);

            GetComponent<Button>().interactable = false;

            if (icon != null)
                icon.material = GreyShaderMat;
        }
        else
            gameObject.SetActive(false);
    }

    public enum e_buy_button_type
    {
        can_buy,
        cant_buy,
        hidden
    }
    #endregion
}
