/*
 * Defines the shop catalogue asset: tab entries, each with a name and a random-buy price, and one
 * item array per category. The global using lets every file name the item class as CL_BuyableItem.
 * CloneItem makes a new item with the same name, value, icon and status under the category it is
 * given.
 */
global using CL_BuyableItem = SO_Shop.CL_BuyableItem;
using UnityEngine;

/// <summary>
/// The shop catalogue: one tab per page (in InitStore's order) and the items of each page.
/// </summary>
[CreateAssetMenu(menuName = "Shop")]
public class SO_Shop : ScriptableObject
{
    public CL_TabButton[] tab_buttons;

    public CL_BuyableItem[] normal_clothes;
    public CL_BuyableItem[] dances;
    public CL_BuyableItem[] head_accessories;
    public CL_BuyableItem[] rope_accessories;
    public CL_BuyableItem[] special_clothes;

    [System.Serializable]
    public class CL_TabButton
    {
        public string s_tab_name;
        public int i_random_buy_price;
    }

    [System.Serializable]
    public class CL_BuyableItem
    {
        public enum e_buyableType
        {
            normal_clothes,
            dances,
            head_accessories,
            rope_accessories,
            special_clothes
        }

        public enum e_buyableStatus
        {
            /// <summary>
            /// Waiting is 0, so an item whose status was never set counts as not bought.
            /// </summary>
            Waiting = 0,
            Bought
        }

        public string s_unique_name;
        public int i_item_value;
        public Sprite spr_icon;
        public e_buyableType buyable_type;
        public e_buyableStatus buyable_status;

        /// <summary>
        /// The sprite reference is shared with the source item, not duplicated.
        /// </summary>
        public CL_BuyableItem CloneItem(e_buyableType _type)
        {
            return new CL_BuyableItem()
            {
                s_unique_name = this.s_unique_name,
                i_item_value = this.i_item_value,
                spr_icon = this.spr_icon,
                buyable_type = _type,
                buyable_status = this.buyable_status,
            };
        }
    }
}
