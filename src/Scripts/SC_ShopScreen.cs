/*
 * Builds and runs an in-game cosmetics shop. At start it turns the tab list of an SO_Shop asset
 * into tab buttons, content pages and item buttons, marking items as Bought when their names
 * appear in the save data, then reapplies the saved outfit to the character and the rope. Clicks
 * enter through OnTabButtonClick and OnSkinButtonCLick, which preview an item, keep one selected
 * button per page and refresh the shared buy and unlock buttons. Purchases spend coins through
 * GameManager, record ownership and the worn item in SC_SaveManager.saveContainer, and save it; a
 * random unlock runs as a coroutine that cycles a highlight before granting an item. store_pages,
 * tab_buttons and so_shop.tab_buttons are parallel arrays sharing one index, and
 * b_random_animation_is_playing blocks showing, tab and item clicks and purchases while the
 * coroutine runs.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using static SC_ShopScreen;
using static SO_Shop.CL_BuyableItem;

public class SC_ShopScreen : MonoBehaviour
{
    [Header("Scriptable Object")]
    [SerializeField] private SO_Shop so_shop;

    //Buyables generation
    [SerializeField] private GameObject go_ContentTabPrefab;
    /// <summary>
    /// Tab and item prefabs are instantiated once per tab in InitStore and once per item in
    /// GenerateBuyables.
    /// </summary>
    [SerializeField] private GameObject go_ButtonTabPrefab;
    [SerializeField] private GameObject go_ButtonSkinPrefab;
    [SerializeField] private Transform t_ContentTabsParent;
    [SerializeField] private Transform t_ButtonTabsParent;
    /// <summary>
    /// Holds one entry per shop tab at the same index as store_pages, and is filled in InitStore.
    /// </summary>
    private SC_TabButton[] tab_buttons;

    [System.Serializable]
    public class CL_StorePages
    {
        public SO_Shop.CL_BuyableItem.e_buyableType buyable_type;
        public Transform t_content_tab;
        public SC_SkinButton[] skin_buttons;
        public SC_SkinButton cur_skin_button;
    }

    /// <summary>
    /// Stays null until InitStore runs, which is why UpdateNotificationIcon checks it first.
    /// </summary>
    public CL_StorePages[] store_pages;

    /// <summary>
    /// Assigned in Awake, so the most recently awakened shop screen is the one reached through
    /// Instance.
    /// </summary>
    public static SC_ShopScreen Instance;

    //Screens
    [SerializeField] private Transform t_screenshop;
    [SerializeField] public Camera camera_shop;

    ///Animation
    [SerializeField] private AnimationCurve ac_random_skin_animation;

    /// <summary>
    /// The unlock button and the buy button are told apart only by their GameObject names,
    /// "UnlockButton" and "BuyButton".
    /// </summary>
    public SC_BuyButton[] buy_buttons;

    /// <summary>
    /// Raised after a direct purchase and when a random unlock is paid for, which happens before
    /// the coroutine has picked the item.
    /// </summary>
    public event System.Action OnBuySkin;

    private bool b_random_animation_is_playing = false;

    [Header("Notification")]
    [SerializeField] GameObject go_notification_Object;
    Text txt_shop_notification_count;

    /// <summary>
    /// Index of the open tab, used for the random price and for the Waiting check; it starts at 0
    /// because InitStore shows the first tab.
    /// </summary>
    int i_cur_page_id;

    /// <summary>
    /// Runs before Start, so buy_buttons and the notification text are cached before InitStore
    /// wires callbacks into them.
    /// </summary>
    void Awake()
    {
        Instance = this;
        // Passing true includes inactive children, since the shop screen is kept hidden for most
        // of its life.
        buy_buttons = t_screenshop.GetComponentsInChildren<SC_BuyButton>(true);

        txt_shop_notification_count = go_notification_Object.GetComponentInChildren<Text>();
    }

    // Start is called before the first frame update
    void Start()
    {
        Debug.LogError("SC_ShopScreen    " + transform.name);
        // The store is built before the screen and camera are hidden, and the badge is updated
        // afterwards because it reads store_pages.
        InitStore();
        t_screenshop.gameObject.SetActive(false);
        camera_shop.gameObject.SetActive(false);

        UpdateNotificationIcon();
    }
    void Update()
    {
    }

    /// <summary>
    /// Counts tabs, not items: a tab adds one to the badge when it has at least one Waiting item
    /// and the coins cover that tab's random unlock price. Example: tab 0 has two Waiting items at
    /// price 500, tab 1 has none, and tab 2 has one at price 1000; with 600 coins the badge shows
    /// 1.
    /// </summary>
    public void UpdateNotificationIcon()
    {
        if (store_pages == null) { return; }

        int i_cur_notifs = 0;

        for (int i = 0; i < store_pages.Length; i++)
        {
            int i_items_waiting = 0;
            for (int j = 0; j < store_pages[i].skin_buttons.Length; j++)
            {
                if (store_pages[i].skin_buttons[j].cl_buyable_item.buyable_status == CL_BuyableItem.e_buyableStatus.Waiting)
                {
                    i_items_waiting++;
                }
            }
            
            // Reads the price from so_shop.tab_buttons with the store page index, relying on both
            // arrays being built in the same order.
            if(i_items_waiting > 0 && GameManager.Instance.currentCoins >= so_shop.tab_buttons[i].i_random_buy_price)
            {
                i_cur_notifs++;
            }

        }
        if(i_cur_notifs == 0)
        {
            go_notification_Object.SetActive(false);
        }
        else
        {
            go_notification_Object.SetActive(true);
            txt_shop_notification_count.text = i_cur_notifs.ToString();
        }
    }

    /// <summary>
    /// Opening swaps to the shop camera and rope view and hides the start screen. Closing calls
    /// LoadOnlySavedSkins, which puts back the saved outfit over any item that was only previewed.
    /// Calls made while the random animation plays are ignored.
    /// </summary>
    public void Show_ShopScreen(bool _b)
    {
        if (b_random_animation_is_playing) { return; }
        t_screenshop.gameObject.SetActive(_b);
        camera_shop.gameObject.SetActive(_b);
        RopeManager.Instance.ShowRopeInShop(_b);
        UIManager.Instance.ShowStartScreen(!_b);

        if (_b)
        {
            // Coins may have changed since the last visit, so the unlock button's state is
            // recomputed on every opening.
            PrepareUnlockButton();

            if (SC_SaveManager.saveContainer.b_gdpr_accepted) {GameAnalyticsSDK.GameAnalytics.NewDesignEvent("guiClick:shop:on");
            }
        }
        else
        {
            LoadOnlySavedSkins();
        }
    }

    /// <summary>
    /// Sets up only the button named "UnlockButton" for the current page. It is hidden when no item
    /// there is still Waiting; otherwise it becomes can_buy or cant_buy by comparing the coins with
    /// that tab's random price. Example: price 300 with 250 coins gives cant_buy.
    /// </summary>
    public void PrepareUnlockButton()
    {
        foreach (SC_BuyButton buttonScript in buy_buttons)
        {
            if (buttonScript.name == "UnlockButton")
            {
                bool isItemAvailable = false;
                for (int j = 0; j < store_pages[i_cur_page_id].skin_buttons.Length; j++)
                {
                    if(store_pages[i_cur_page_id].skin_buttons[j].cl_buyable_item.buyable_status == CL_BuyableItem.e_buyableStatus.Waiting)
                    {
                        isItemAvailable = true;
                        break;
                    }
                }
                if (!isItemAvailable)
                {
                    buttonScript.SetUpButton(SC_BuyButton.e_buy_button_type.hidden, null, 0, i_cur_page_id);
                    continue;
                }

                if (GameManager.Instance.currentCoins >= so_shop.tab_buttons[i_cur_page_id].i_random_buy_price)
                {
                    buttonScript.SetUpButton(SC_BuyButton.e_buy_button_type.can_buy, null, so_shop.tab_buttons[i_cur_page_id].i_random_buy_price, i_cur_page_id);
                }
                else
                {
                    buttonScript.SetUpButton(SC_BuyButton.e_buy_button_type.cant_buy, null, so_shop.tab_buttons[i_cur_page_id].i_random_buy_price, i_cur_page_id);
                }
            }
        }
    }

    /// <summary>
    /// Buttons are matched by reference, so exactly the clicked tab is turned on and every other
    /// tab is turned off.
    /// </summary>
    public void OnTabButtonClick(SC_TabButton _button)
    {
        if (b_random_animation_is_playing) { return; }

        for (int i = 0; i < tab_buttons.Length; i++)
        {
            if (tab_buttons[i] == _button)
            {
                tab_buttons[i].SetTabOn(true);
                SetUpCurSkin(store_pages[i].buyable_type);
                // i_cur_page_id is updated before PrepareUnlockButton, so the unlock button reads
                // the newly opened page.
                i_cur_page_id = i;
                PrepareUnlockButton();
            }
            else
            {
                tab_buttons[i].SetTabOn(false);
            }
        }
    }

    /// <summary>
    /// Finds the clicked button's page by its item type, previews the item on the character whether
    /// or not it is owned, highlights it and unhighlights the page's other buttons. The item is
    /// saved as worn only when it is already Bought; an unbought preview is undone when the shop
    /// closes.
    /// </summary>
    public void OnSkinButtonCLick(SC_SkinButton _skin_button)
    {
        if (b_random_animation_is_playing) { return; }

        for (int i = 0; i < store_pages.Length; i++)
        {
            if (store_pages[i].buyable_type == _skin_button.cl_buyable_item.buyable_type)
            {
                for (int j = 0; j < store_pages[i].skin_buttons.Length; j++)
                {
                    if (store_pages[i].skin_buttons[j] == _skin_button)
                    {
                        // ChangeCurrentSkin may also clear the selection on other pages, for
                        // example clothes pages when special clothes are chosen.
                        ChangeCurrentSkin(store_pages[i].buyable_type, store_pages[i].skin_buttons[j].cl_buyable_item.s_unique_name);
                        SelectCurSkinButton(_skin_button);

                        // Called after SelectCurSkinButton, so the buy button is set up for the
                        // newly selected item.
                        SetUpCurSkin(store_pages[i].buyable_type);
                        if (store_pages[i].skin_buttons[j].cl_buyable_item.buyable_status == SO_Shop.CL_BuyableItem.e_buyableStatus.Bought)
                        {
                            SaveSelectedSkin(store_pages[i].skin_buttons[j].cl_buyable_item);
                        }
                    }
                    else
                    {
                        store_pages[i].skin_buttons[j].SelectSkin(false);
                    }
                }
                break;
            }
        }
    }

    /// <summary>
    /// Records the worn item for its type and saves. Normal clothes and head accessories are worn
    /// as a pair that excludes special clothes: picking either while special clothes are on clears
    /// the flag and reapplies and reselects the saved other half, whose page selection was cleared
    /// when the special clothes were applied.
    /// </summary>
    private void SaveSelectedSkin(SO_Shop.CL_BuyableItem _item)
    {
        switch (_item.buyable_type)
        {
            case SO_Shop.CL_BuyableItem.e_buyableType.normal_clothes:

                SC_SaveManager.saveContainer.shop.s_normal_clothes = _item.s_unique_name;

                if (SC_SaveManager.saveContainer.shop.b_is_wearing_special_clothes)
                {
                    SC_SaveManager.saveContainer.shop.b_is_wearing_special_clothes = false;
                    ChangeCurrentSkin(e_buyableType.head_accessories, SC_SaveManager.saveContainer.shop.s_head_accessory);
                    SelectCurSkinButton(e_buyableType.head_accessories, SC_SaveManager.saveContainer.shop.s_head_accessory);
                }
                break;

            case SO_Shop.CL_BuyableItem.e_buyableType.head_accessories:

                SC_SaveManager.saveContainer.shop.s_head_accessory = _item.s_unique_name;

                if (SC_SaveManager.saveContainer.shop.b_is_wearing_special_clothes)
                {
                    SC_SaveManager.saveContainer.shop.b_is_wearing_special_clothes = false;
                    ChangeCurrentSkin(e_buyableType.normal_clothes, SC_SaveManager.saveContainer.shop.s_normal_clothes);
                    SelectCurSkinButton(e_buyableType.normal_clothes, SC_SaveManager.saveContainer.shop.s_normal_clothes);
                }
                break;

            case e_buyableType.special_clothes:
                SC_SaveManager.saveContainer.shop.s_special_clothes = _item.s_unique_name;
                // The saved normal clothes and head accessory names are left as they are, so they
                // can be restored when special clothes are taken off.
                SC_SaveManager.saveContainer.shop.b_is_wearing_special_clothes = true;
                break;

            case e_buyableType.rope_accessories:
                SC_SaveManager.saveContainer.shop.s_rope_accessories = _item.s_unique_name;
                break;

            case e_buyableType.dances:
                SC_SaveManager.saveContainer.shop.s_dances = _item.s_unique_name;
                break;
        }
        SC_SaveManager.Save();
    }
    /// <summary>
    /// Checks the price against the item's own value and blocks the purchase during the random
    /// animation; the "try" event is sent even when the purchase is refused. This method does not
    /// reapply the look, because the buy button always targets the page's current selection, which
    /// is already being previewed.
    /// </summary>
    public void BuySkin(SC_BuyButton _buy_button, SC_SkinButton _skin_button)
    {
        if (SC_SaveManager.saveContainer.b_gdpr_accepted) { GameAnalyticsSDK.GameAnalytics.NewDesignEvent("guiClick:buySkin:try"); }

        if (_skin_button != null && !b_random_animation_is_playing && GameManager.Instance.currentCoins >= _skin_button.cl_buyable_item.i_item_value)
        {
            GameManager.Instance.SpendCoins(_skin_button.cl_buyable_item.i_item_value);
            ReceiveSkin(_skin_button);
            // Recomputes the unlock button with the coins left after spending.
            PrepareUnlockButton();
            _buy_button.gameObject.SetActive(false);
            OnBuySkin?.Invoke();

            if (SC_SaveManager.saveContainer.b_gdpr_accepted) { GameAnalyticsSDK.GameAnalytics.NewDesignEvent("guiClick:buySkin:sucess"); }
        }
    }
    /// <summary>
    /// Adds the item's name to the owned list for its type, skipping names already there, and when
    /// _b_attribute_skin is true also makes it the worn item. Clothes and head accessories clear
    /// the special-clothes flag and special clothes set it; rope and dance items leave the flag
    /// alone. It then notifies the button and saves.
    /// </summary>
    public void ReceiveSkin(SC_SkinButton _skin_button, bool _b_attribute_skin = true)
    {
        switch (_skin_button.cl_buyable_item.buyable_type)
        {
            case e_buyableType.normal_clothes:
                if (SC_SaveManager.saveContainer.shop.li_normal_clothes.Contains(_skin_button.cl_buyable_item.s_unique_name) == false)
                {
                    SC_SaveManager.saveContainer.shop.li_normal_clothes.Add(_skin_button.cl_buyable_item.s_unique_name);
                }

                if (_b_attribute_skin){SC_SaveManager.saveContainer.shop.s_normal_clothes = _skin_button.cl_buyable_item.s_unique_name; SC_SaveManager.saveContainer.shop.b_is_wearing_special_clothes = false;}
                break;

            case e_buyableType.head_accessories:

                if (SC_SaveManager.saveContainer.shop.li_head_accessory.Contains(_skin_button.cl_buyable_item.s_unique_name) == false)
                {
                    SC_SaveManager.saveContainer.shop.li_head_accessory.Add(_skin_button.cl_buyable_item.s_unique_name);
                }

                if (_b_attribute_skin){SC_SaveManager.saveContainer.shop.s_head_accessory = _skin_button.cl_buyable_item.s_unique_name; SC_SaveManager.saveContainer.shop.b_is_wearing_special_clothes = false;}
                break;

            case e_buyableType.special_clothes:
                if (SC_SaveManager.saveContainer.shop.li_special_clothes.Contains(_skin_button.cl_buyable_item.s_unique_name) == false)
                {
                    SC_SaveManager.saveContainer.shop.li_special_clothes.Add(_skin_button.cl_buyable_item.s_unique_name);
                }
                if (_b_attribute_skin) { SC_SaveManager.saveContainer.shop.s_special_clothes = _skin_button.cl_buyable_item.s_unique_name; SC_SaveManager.saveContainer.shop.b_is_wearing_special_clothes = true; }
                break;

            case e_buyableType.rope_accessories:
                if (SC_SaveManager.saveContainer.shop.li_rope_accessories.Contains(_skin_button.cl_buyable_item.s_unique_name) == false)
                {
                    SC_SaveManager.saveContainer.shop.li_rope_accessories.Add(_skin_button.cl_buyable_item.s_unique_name);
                }
                if (_b_attribute_skin) { SC_SaveManager.saveContainer.shop.s_rope_accessories = _skin_button.cl_buyable_item.s_unique_name; }
                break;

            case e_buyableType.dances:
                if (SC_SaveManager.saveContainer.shop.li_dances.Contains(_skin_button.cl_buyable_item.s_unique_name) == false)
                {
                    SC_SaveManager.saveContainer.shop.li_dances.Add(_skin_button.cl_buyable_item.s_unique_name);
                }
                if (_b_attribute_skin) { SC_SaveManager.saveContainer.shop.s_dances = _skin_button.cl_buyable_item.s_unique_name; }
                break;
        }

        _skin_button.BuySkin();

        SC_SaveManager.Save();
    }

    /// <summary>
    /// The parameter is not read; the price comes from the current tab. Coins are spent before the
    /// coroutine chooses the item.
    /// </summary>
    public void BuyRandomSkin(SC_SkinButton _skin_button)
    {
        if (SC_SaveManager.saveContainer.b_gdpr_accepted) { GameAnalyticsSDK.GameAnalytics.NewDesignEvent("guiClick:buyRandomSkin:try"); }

        if (b_random_animation_is_playing) { return; }

        if (GameManager.Instance.currentCoins >= so_shop.tab_buttons[i_cur_page_id].i_random_buy_price)
        {
            GameManager.Instance.SpendCoins(so_shop.tab_buttons[i_cur_page_id].i_random_buy_price);
            // Starting and stopping by string requires the name to match the coroutine method
            // exactly; renaming the method breaks both calls without a compile error.
            StopCoroutine("RandomSkinCoroutine");
            StartCoroutine("RandomSkinCoroutine");
            OnBuySkin?.Invoke();

            if (SC_SaveManager.saveContainer.b_gdpr_accepted) { GameAnalyticsSDK.GameAnalytics.NewDesignEvent("guiClick:buyRandomSkin:success"); }
        }
    }

    /// <summary>
    /// Only requests a video from the Android activity through the Java bridge and logs the
    /// attempt; no coins are granted here.
    /// </summary>
    public void OnClickEarnMoneyWithAds()
    {
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        activity.Call("showVideo", new object[] { "5" });

        if (SC_SaveManager.saveContainer.b_gdpr_accepted) { GameAnalyticsSDK.GameAnalytics.NewDesignEvent("guiClick:rewardedAd:earnCurrency:try"); }
    }

    /// <summary>
    /// Plays the coin animation, adds 250 coins and saves so that the reward persists.
    /// </summary>
    private void SuccessEarnMoney()
    {
        CoinAnimation.LaunchCoinAnimation();
        GameManager.Instance.CollectCoins(250);
        SC_SaveManager.Save();

        if (SC_SaveManager.saveContainer.b_gdpr_accepted) { GameAnalyticsSDK.GameAnalytics.NewDesignEvent("guiClick:rewardedAd:earnCurrency:success"); }
    }

    IEnumerator RandomSkinCoroutine()
    {
        b_random_animation_is_playing = true;
        // Copies the page index so the whole cycle and the grant refer to one page.
        int cur_page_id = i_cur_page_id;
        List<SC_SkinButton> available_skins = new List<SC_SkinButton>();

        // Every button on the page is unhighlighted first, so that only the cycling highlight is
        // visible.
        for (int i = 0; i < store_pages[cur_page_id].skin_buttons.Length; i++)
        {
            store_pages[cur_page_id].skin_buttons[i].SelectSkin(false);
            if (store_pages[cur_page_id].skin_buttons[i].cl_buyable_item.buyable_status == CL_BuyableItem.e_buyableStatus.Waiting)
            {
                available_skins.Add(store_pages[cur_page_id].skin_buttons[i]);
            }
        }

        if (available_skins.Count > 0)
        {
            int i_skin_chosen = Random.Range(0, available_skins.Count);
            // The highlight runs three full laps and then the chosen number of further steps, so
            // it stops on the chosen item. Example: with 4 items and i_skin_chosen 2,
            // i_nb_iterations is 14, the loop runs i from 0 to 14, and it ends on 14 % 4 = 2. The
            // count is at least 3 here, so the division below never divides by zero.
            int i_nb_iterations = available_skins.Count * 3 + i_skin_chosen;

            for (int i = 0; i <= i_nb_iterations; i++)
            {
                // Turns off the previous step's highlight before lighting the next one.
                if (i > 0) { available_skins[(i - 1) % available_skins.Count].SelectSkin(false); }
                available_skins[i % available_skins.Count].SelectSkin(true);
                // Delay runs from 0.1 to 0.25 seconds as the curve value goes from 0 to 1;
                // Mathf.Lerp clamps the curve value to that range.
                yield return new WaitForSeconds(Mathf.Lerp(0.1f, 0.25f, ac_random_skin_animation.Evaluate((float)i/i_nb_iterations)));
            }

            // Grants the chosen item, wears it, then selects its button and sets up the buy
            // button, which becomes hidden if the item now reports Bought.
            ReceiveSkin(available_skins[i_nb_iterations % available_skins.Count]);
            ChangeCurrentSkin(available_skins[i_nb_iterations % available_skins.Count].cl_buyable_item.buyable_type, available_skins[i_nb_iterations % available_skins.Count].cl_buyable_item.s_unique_name);

            SelectCurSkinButton(available_skins[i_nb_iterations % available_skins.Count]);
            SetUpCurSkin(available_skins[i_nb_iterations % available_skins.Count].cl_buyable_item.buyable_type);
        }

        // The flag is cleared and the unlock button refreshed even when the page had no Waiting
        // item.
        b_random_animation_is_playing = false;
        PrepareUnlockButton();
    }
    /// <summary>
    /// Sets and highlights the page's current button but does not unhighlight the others; its
    /// callers clear those first.
    /// </summary>
    public void SelectCurSkinButton(SC_SkinButton _cur_button)
    {
        for (int i = 0; i < store_pages.Length; i++)
        {
            if (store_pages[i].buyable_type == _cur_button.cl_buyable_item.buyable_type)
            {
                store_pages[i].cur_skin_button = _cur_button;
                store_pages[i].cur_skin_button.SelectSkin(true);
                break;
            }
        }
    }

    /// <summary>
    /// Highlights the button whose item name matches and unhighlights the rest. If no name matches,
    /// every button ends unhighlighted while cur_skin_button keeps its earlier value.
    /// </summary>
    void SelectCurSkinButton(SO_Shop.CL_BuyableItem.e_buyableType _buyable_type, string _cur_name)
    {
        for (int i = 0; i < store_pages.Length; i++)
        {
            if (store_pages[i].buyable_type == _buyable_type)
            {
                for (int j = 0; j < store_pages[i].skin_buttons.Length; j++)
                {
                    if (store_pages[i].skin_buttons[j].cl_buyable_item.s_unique_name == _cur_name)
                    {
                        store_pages[i].cur_skin_button = store_pages[i].skin_buttons[j];
                        store_pages[i].cur_skin_button.SelectSkin(true);
                    }
                    else
                    {
                        store_pages[i].skin_buttons[j].SelectSkin(false);
                    }
                }
                break;
            }
        }
    }

    /// <summary>
    /// Configures the button named "BuyButton" for the page's current selection: hidden if the item
    /// is Bought, otherwise can_buy when coins reach the item value and cant_buy when they do not.
    /// Example: value 400 with 500 coins gives can_buy. The method returns after the first matching
    /// button.
    /// </summary>
    void SetUpCurSkin(SO_Shop.CL_BuyableItem.e_buyableType _buyable_type)
    {

        for (int i = 0; i < store_pages.Length; i++)
        {
            if (store_pages[i].buyable_type == _buyable_type)
            {
                if (store_pages[i].cur_skin_button == null) { break; }

                SC_SkinButton button = store_pages[i].cur_skin_button;

                foreach (SC_BuyButton buttonScript in buy_buttons)
                {
                    if (buttonScript.name == "BuyButton") { buttonScript.SetUpButton(button.cl_buyable_item.buyable_status == e_buyableStatus.Bought ? SC_BuyButton.e_buy_button_type.hidden : GameManager.Instance.currentCoins >= button.cl_buyable_item.i_item_value ? SC_BuyButton.e_buy_button_type.can_buy : SC_BuyButton.e_buy_button_type.cant_buy, button); return; }
                }
            }
        }
    }

    /// <summary>
    /// Clears both the selection and the highlights, so SetUpCurSkin skips this page until a new
    /// item is selected.
    /// </summary>
    void DeselectSkinButtons(SO_Shop.CL_BuyableItem.e_buyableType _type)
    {
        for (int i = 0; i < store_pages.Length; i++)
        {
            if (store_pages[i].buyable_type == _type)
            {
                store_pages[i].cur_skin_button = null;

                for (int j = 0; j < store_pages[i].skin_buttons.Length; j++)
                {
                    store_pages[i].skin_buttons[j].SelectSkin(false);
                }
                break;
            }
        }
    }
    /// <summary>
    /// Applies the item to the main character's SC_CharacterSkins, or to RopeManager for rope
    /// items. On the UI side it keeps special clothes exclusive with normal clothes and head
    /// accessories by clearing the other pages' selections.
    /// </summary>
    public void ChangeCurrentSkin(e_buyableType type, string _s_name)
    {
        SC_CharacterSkins skinController = MainCharacter.Instance.GetComponent<SC_CharacterSkins>();
        switch (type)
        {
            case e_buyableType.normal_clothes:
                skinController.SetNormalClothes(_s_name);
                DeselectSkinButtons(e_buyableType.special_clothes);
                break;

            case e_buyableType.head_accessories:
                skinController.SetHeadAccessory(_s_name);
                DeselectSkinButtons(e_buyableType.special_clothes);
                break;

            case e_buyableType.special_clothes:
                skinController.SetSpecialClothes(_s_name);
                DeselectSkinButtons(e_buyableType.normal_clothes);
                DeselectSkinButtons(e_buyableType.head_accessories);
                break;

            case e_buyableType.dances:
                skinController.SetDance(_s_name);
                break;

            case e_buyableType.rope_accessories:
                RopeManager.Instance.SetRopeSkin(_s_name);
                break;
        }
    }

    /// <summary>
    /// Builds one tab button, content page and item list for each entry in so_shop.tab_buttons.
    /// Only the first tab starts on and visible. Then the saved outfit is applied, which needs
    /// store_pages to be complete, and finally the unlock and buy buttons are wired to their
    /// purchase methods.
    /// </summary>
    public void InitStore()
    {        

        //Init Store   
        store_pages = new CL_StorePages[so_shop.tab_buttons.Length];
        tab_buttons = new SC_TabButton[so_shop.tab_buttons.Length];

        for (int i = 0; i < so_shop.tab_buttons.Length; i++)
        {
            //Tab Button
            SC_TabButton tab_button = Instantiate(go_ButtonTabPrefab, t_ButtonTabsParent).GetComponent<SC_TabButton>();
            //Content Tabs
            Transform t_skins_tab = Instantiate(go_ContentTabPrefab, t_ContentTabsParent).transform;
            tab_button.Init(so_shop.tab_buttons[i], i == 0, OnTabButtonClick, t_skins_tab);
            tab_buttons[i] = tab_button;

            
            CL_StorePages store_page = new CL_StorePages();
            store_page.t_content_tab = t_skins_tab;
            // The item type of each page is decided by tab position alone: 0 normal clothes, 1
            // dances, 2 head accessories, 3 rope accessories, 4 special clothes; the asset's tab
            // order must follow this.
            switch (i)
            {
                case 0:
                    t_skins_tab.name = "content_normal_clothes";
                    // Item buttons are placed under the first child of the content prefab, not
                    // under its root.
                    store_page.skin_buttons = GenerateBuyables(so_shop.normal_clothes, t_skins_tab.GetChild(0), e_buyableType.normal_clothes);
                    store_page.buyable_type = e_buyableType.normal_clothes;
                    break;
                case 1:
                    t_skins_tab.name = "content_dances";
                    store_page.skin_buttons = GenerateBuyables(so_shop.dances, t_skins_tab.GetChild(0), e_buyableType.dances);
                    store_page.buyable_type = e_buyableType.dances;
                    break;
                case 2:
                    t_skins_tab.name = "content_head_accessories";
                    store_page.skin_buttons = GenerateBuyables(so_shop.head_accessories, t_skins_tab.GetChild(0), e_buyableType.head_accessories);
                    store_page.buyable_type = e_buyableType.head_accessories;
                    break;
                case 3:
                    t_skins_tab.name = "content_rope_accessories";
                    store_page.skin_buttons = GenerateBuyables(so_shop.rope_accessories, t_skins_tab.GetChild(0), e_buyableType.rope_accessories);
                    store_page.buyable_type = e_buyableType.rope_accessories;
                    break;
                case 4:
                    t_skins_tab.name = "content_special_clothes";
                    store_page.skin_buttons = GenerateBuyables(so_shop.special_clothes, t_skins_tab.GetChild(0), e_buyableType.special_clothes);
                    store_page.buyable_type = e_buyableType.special_clothes;
                    break;
            }
            store_pages[i] = store_page;
            t_skins_tab.gameObject.SetActive(i == 0);
        }

        LoadOnlySavedSkins();

        foreach (SC_BuyButton buttonScript in buy_buttons)
        {
            if (buttonScript.name == "UnlockButton")
            {
                buttonScript.Init(BuyRandomSkin, null);
            }
            else if (buttonScript.name == "BuyButton")
            {
                buttonScript.Init(null, BuySkin);
            }
        }
    }

    /// <summary>
    /// Applies the saved outfit: either normal clothes plus a head accessory, or special clothes,
    /// depending on the saved flag, and in every case the dance and the rope item. Each type is
    /// applied to the character, its button is highlighted and the buy button is set up, in that
    /// order.
    /// </summary>
    private void LoadOnlySavedSkins()
    {
        if (SC_SaveManager.saveContainer.shop.b_is_wearing_special_clothes == false)
        {
            ChangeCurrentSkin(e_buyableType.normal_clothes, SC_SaveManager.saveContainer.shop.s_normal_clothes);
            ChangeCurrentSkin(e_buyableType.head_accessories, SC_SaveManager.saveContainer.shop.s_head_accessory);

            SelectCurSkinButton(e_buyableType.normal_clothes, SC_SaveManager.saveContainer.shop.s_normal_clothes);
            SelectCurSkinButton(e_buyableType.head_accessories, SC_SaveManager.saveContainer.shop.s_head_accessory);

            SetUpCurSkin(e_buyableType.normal_clothes);
            SetUpCurSkin(e_buyableType.head_accessories);
        }
        else
        {
            ChangeCurrentSkin(e_buyableType.special_clothes, SC_SaveManager.saveContainer.shop.s_special_clothes);
            SelectCurSkinButton(e_buyableType.special_clothes, SC_SaveManager.saveContainer.shop.s_special_clothes);
            SetUpCurSkin(e_buyableType.special_clothes);
        }



        ChangeCurrentSkin(e_buyableType.dances, SC_SaveManager.saveContainer.shop.s_dances);
        SelectCurSkinButton(e_buyableType.dances, SC_SaveManager.saveContainer.shop.s_dances);
        SetUpCurSkin(e_buyableType.dances);

        ChangeCurrentSkin(e_buyableType.rope_accessories, SC_SaveManager.saveContainer.shop.s_rope_accessories);
        SelectCurSkinButton(e_buyableType.rope_accessories, SC_SaveManager.saveContainer.shop.s_rope_accessories);
        SetUpCurSkin(e_buyableType.rope_accessories);
    }

    /// <summary>
    /// Creates one item button per entry, in array order, and marks as Bought the object returned
    /// by CloneItem when its name is in the saved list for that type; other entries keep the status
    /// CloneItem gave them.
    /// </summary>
    private SC_SkinButton[] GenerateBuyables(SO_Shop.CL_BuyableItem[] _buyables, Transform _t_parent, SO_Shop.CL_BuyableItem.e_buyableType _type)
    {
        SC_SkinButton[] skin_buttons = new SC_SkinButton[_buyables.Length];

        //get skin save
        List<string> li_skin_saved = Get_saved_skins(_type);

        //check if skin is in save (bought) in that case change buyable status to bought
        for (int i = 0; i < _buyables.Length; i++)
        {
            SC_SkinButton skinButton = Instantiate(go_ButtonSkinPrefab, _t_parent).GetComponent<SC_SkinButton>();

            CL_BuyableItem clBuyableItem = _buyables[i].CloneItem(_type);
            if (li_skin_saved.Contains(clBuyableItem.s_unique_name))
            {
                clBuyableItem.buyable_status = CL_BuyableItem.e_buyableStatus.Bought;
            }
            
            skinButton.Init(clBuyableItem, OnSkinButtonCLick);

            skin_buttons[i] = skinButton;
        }

        return skin_buttons;
    }

    /// <summary>
    /// Returns the save container's own lists rather than copies. Empty lists for every type except
    /// special clothes are first seeded with one default item name, so a first run owns a starting
    /// item; the seeded entry is written to disk only on the next Save.
    /// </summary>
    List<string> Get_saved_skins(SO_Shop.CL_BuyableItem.e_buyableType _type)
    {
        switch (_type)
        {
            case SO_Shop.CL_BuyableItem.e_buyableType.normal_clothes:
                if (SC_SaveManager.saveContainer.shop.li_normal_clothes.Count == 0) { SC_SaveManager.saveContainer.shop.li_normal_clothes.Add("Liam_Tshirt"); }
                return SC_SaveManager.saveContainer.shop.li_normal_clothes;

            case SO_Shop.CL_BuyableItem.e_buyableType.special_clothes:
                return SC_SaveManager.saveContainer.shop.li_special_clothes;

            case SO_Shop.CL_BuyableItem.e_buyableType.head_accessories:
                if (SC_SaveManager.saveContainer.shop.li_head_accessory.Count == 0) { SC_SaveManager.saveContainer.shop.li_head_accessory.Add("Liam_Hair"); }
                return SC_SaveManager.saveContainer.shop.li_head_accessory;

            case SO_Shop.CL_BuyableItem.e_buyableType.rope_accessories:
                if (SC_SaveManager.saveContainer.shop.li_rope_accessories.Count == 0) { SC_SaveManager.saveContainer.shop.li_rope_accessories.Add("noir_defaut"); }
                return SC_SaveManager.saveContainer.shop.li_rope_accessories;

            case SO_Shop.CL_BuyableItem.e_buyableType.dances:
                if (SC_SaveManager.saveContainer.shop.li_dances.Count == 0) { SC_SaveManager.saveContainer.shop.li_dances.Add("Hip Hop Dancing (1)"); }
                return SC_SaveManager.saveContainer.shop.li_dances;

            default:
                return null;
        }
    }
}
