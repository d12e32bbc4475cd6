/*
 * Shows one shop item. Init keeps the item, sets its icon, shows the lock unless the item is
 * Bought, clears the selected frame and passes each click to the callback with this button.
 * SelectSkin toggles the frame, and BuySkin marks the item object it was given as Bought and hides
 * the lock.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A skin of the shop: its icon, a lock while not bought, a frame while selected.
/// </summary>
public class SC_SkinButton : MonoBehaviour
{
    public SO_Shop.CL_BuyableItem cl_buyable_item;

    [SerializeField] private Image img_icon;
    [SerializeField] private GameObject go_lock;
    [SerializeField] private GameObject go_selected;

    public void Init(SO_Shop.CL_BuyableItem _item, System.Action<SC_SkinButton> _on_click)
    {
        cl_buyable_item = _item;
        img_icon.sprite = _item.spr_icon;
        go_lock.SetActive(_item.buyable_status != SO_Shop.CL_BuyableItem.e_buyableStatus.Bought);
        go_selected.SetActive(false);
        GetComponent<Button>().onClick.AddListener(() => _on_click(this));
    }

    public void SelectSkin(bool _b)
    {
        go_selected.SetActive(_b);
    }

    public void BuySkin()
    {
        cl_buyable_item.buyable_status = SO_Shop.CL_BuyableItem.e_buyableStatus.Bought;
        go_lock.SetActive(false);
    }
}
