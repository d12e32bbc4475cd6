/*
 * Drives the shop screen through its buttons and skin buttons, then checks the saved shop state,
 * coins and what the player wears. Page indices are used as the tests find them: 0 holds normal
 * clothes, 3 ropes and 4 special clothes. Skin finds a page's button by unique name; First throws
 * if the name is absent. PlayerRope reads the player's rope LineRenderer so the tests can see
 * previews.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ShopTests : TestBase
    {
        static SC_ShopScreen Shop => SC_ShopScreen.Instance;
        static LineRenderer PlayerRope => RopeManager.Instance.Rope.GetComponent<LineRenderer>();

        static SC_SkinButton Skin(int page, string name) => Shop.store_pages[page].skin_buttons.First(b => b.cl_buyable_item.s_unique_name == name);

        [Fact]
        public void Shop_TabsPreviewSelectAndBuy()
        {
            RestartWith(s => s.i_Coins = 2000);
            Assert.True(Game.Click("ShopButton"));
            Assert.True(Game.Click("TabButton(Clone)", 3));
            // On the rope tab the owned default is marked with an asterisk as the selected skin.
            Assert.Contains("{noir_defaut *}", Game.Show());
            Assert.Equal("Rope_noir_defaut", PlayerRope.sharedMaterial.name);

            // Clicking an unowned skin changes the rope material as a preview. The saved selection
            // stays the default until Buy, which costs 750 here (2000 to 1250).
            Skin(3, "bleu").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.Equal("Rope_bleu", PlayerRope.sharedMaterial.name);
            Assert.Equal("noir_defaut", Save.shop.s_rope_accessories);
            Assert.True(Game.Click("BuyButton"));
            Assert.Contains("bleu", Save.shop.li_rope_accessories);
            Assert.Equal("bleu", Save.shop.s_rope_accessories);
            Assert.Equal(1250, Save.i_Coins);

            // The random unlock on the rope page takes 750 (1250 to 500). It picks a rope that is
            // neither of the two owned ones, and selects and shows it.
            Assert.True(Game.Click("UnlockButton"));
            Game.Wait(6f);
            Assert.Equal(500, Save.i_Coins);
            string bought = Save.shop.s_rope_accessories;
            Assert.DoesNotContain(bought, new[] { "noir_defaut", "bleu" });
            Assert.Equal(3, Save.shop.li_rope_accessories.Count);
            Assert.Equal("Rope_" + bought, PlayerRope.sharedMaterial.name);

            Skin(3, "noir_defaut").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.Equal("noir_defaut", Save.shop.s_rope_accessories);
            // Clicking a skin with buyable_status 0 leaves the selection on the default. Closing
            // the shop drops any preview, so the rope returns to the selected material.
            Skin(3, Shop.store_pages[3].skin_buttons.First(b => b.cl_buyable_item.buyable_status == 0).cl_buyable_item.s_unique_name)
                .GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.Equal("noir_defaut", Save.shop.s_rope_accessories);
            Assert.True(Game.Click("CloseShopButton"));
            Assert.Equal("Rope_noir_defaut", PlayerRope.sharedMaterial.name);
        }

        [Fact]
        public void Shop_RefusesWithoutEnoughCoins_AndTheRandomBuyTakesOnlyUnownedSkinsOfThePage()
        {
            RestartWith(s => s.i_Coins = 499);
            Assert.True(Game.Click("ShopButton"));
            // With 499 coins the unlock button does not respond. Calling BuyRandomSkin directly
            // also changes neither the coins nor the owned clothes.
            Assert.False(Game.Click("UnlockButton"));
            Shop.BuyRandomSkin(null);
            Game.Wait(6f);
            Assert.Equal(499, Save.i_Coins);
            Assert.Single(Save.shop.li_normal_clothes);

            RestartWith(s => s.i_Coins = 5000);
            Assert.True(Game.Click("ShopButton"));
            Assert.True(Game.Click("UnlockButton"));
            Game.Wait(6f);
            Assert.True(Game.Click("UnlockButton"));
            Game.Wait(6f);
            // On the clothes page each random unlock costs 500 (5000 to 4000), and two unlocks own
            // the remaining clothes.
            Assert.Equal(new[] { "Liam_Hoodie", "Liam_Suit", "Liam_Tshirt" }, Save.shop.li_normal_clothes.OrderBy(n => n));
            Assert.Equal(4000, Save.i_Coins);
            // With nothing left to buy, the unlock button is refused and no price is shown. The
            // dance page is untouched, so only one dance is owned.
            Assert.False(Game.Click("UnlockButton"));
            Assert.DoesNotContain("Price=500", Game.Show());
            Assert.Single(Save.shop.li_dances);
        }

        [Fact]
        public void Shop_BadgeCountsThePagesWithAnAffordableUnownedSkin()
        {
            RestartWith(s => s.i_Coins = 800);
            // With 800 coins the badge counts 4 pages that have an affordable unowned skin. With
            // 499 no page qualifies and the badge is removed.
            Assert.Contains("Count=4", Game.Show());
            RestartWith(s => s.i_Coins = 499);
            Assert.DoesNotContain("NotificationBadge", Game.Show());
            Assert.False(GameObject.Find("Canvas/StartScreen/ShopButton/NotificationBadge"));
        }

        [Fact]
        public void Shop_SpecialClothesSwapTheSkeleton_NormalClothesBringTheDefaultBack()
        {
            RestartWith(s => s.i_Coins = 3000);
            Assert.True(Game.Click("ShopButton"));
            // Buying Ninja on page 4 swaps the skeleton and sets the special-clothes flag. Both
            // survive a restart.
            Skin(4, "Ninja").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(Game.Click("BuyButton"));
            Assert.True(Game.Click("CloseShopButton"));
            Assert.Equal("Ninja", Player.sc_CharSkel_current.name);
            Assert.True(Save.shop.b_is_wearing_special_clothes);
            Restart();
            Assert.Equal("Ninja", Player.sc_CharSkel_current.name);

            Assert.True(Game.Click("ShopButton"));
            // Choosing owned normal clothes brings back the Liam skeleton with only that item
            // active.
            Skin(0, "Liam_Tshirt").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.Equal("Liam", Player.sc_CharSkel_current.name);
            Assert.False(Save.shop.b_is_wearing_special_clothes);
            Assert.True(Player.transform.Find("Liam/Clothes/Liam_Tshirt").gameObject.activeSelf);
            Assert.False(Player.transform.Find("Liam/Clothes/Liam_Suit").gameObject.activeSelf);

            Skin(4, "Ninja").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(Save.shop.b_is_wearing_special_clothes);
            // Previewing an unowned normal item while Ninja is worn, then buying it, also returns
            // to Liam wearing the bought item.
            Skin(0, "Liam_Hoodie").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(Game.Click("BuyButton"));
            Assert.True(Game.Click("CloseShopButton"));
            Assert.Equal("Liam", Player.sc_CharSkel_current.name);
            Assert.True(Player.transform.Find("Liam/Clothes/Liam_Hoodie").gameObject.activeSelf);
        }

        /// <summary>
        /// Reads Material's private property dictionary by reflection and returns the
        /// _MainTex_Offset entry, or null if that offset was never set.
        /// </summary>
        static object Offset(Material m) =>
            ((Dictionary<string, object>)typeof(Material).GetField("m_properties", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m)).GetValueOrDefault("_MainTex_Offset");

        [Fact]
        public void RopeSkins_OnlyThePlayersAnimatedRopeScrolls()
        {
            // Reflection sets the auto-property backing fields of the skin at index 4, making it
            // animated with speed 1 along x.
            var rainbow = RopeManager.Instance.RopeScriptableObjectManager.RopeSkinList[4];
            foreach (var (field, value) in new (string, object)[] { ("isAnimated", true), ("offsetSpeed", 1f), ("offsetDirection", new Vector2(1, 0)) })
                typeof(RopeSkin).GetField("<" + field + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(rainbow, value);
            // Giving that skin to an AI rope must leave the player's rope offset unset after half
            // a second.
            RopeManager.Instance.SetRopeSkin(Object.FindObjectsOfType<AI>().First().GetComponentInChildren<LineRenderer>(), 4);
            Game.Wait(0.5f);
            Assert.Null(Offset(PlayerRope.sharedMaterial));

            Assert.True(Game.Click("ShopButton"));
            Skin(3, "arc_en_ciel").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Game.Wait(0.5f);
            // Selecting the rainbow rope on the player sets the offset. Switching to bleu must
            // remove it again.
            Assert.NotNull(Offset(PlayerRope.sharedMaterial));
            Skin(3, "bleu").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Game.Wait(0.5f);
            Assert.Null(Offset(PlayerRope.sharedMaterial));
        }
    }
}
