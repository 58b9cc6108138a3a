/*
 * Drives the lobby's shop features end to end through the Game harness. Text commands click
 * handlers and wait, and the tests then read on-screen texts, whether named child objects are
 * visible, and the user record fetched back from the server. Active and Part locate components
 * among the engine's active objects. ItemText and ItemShows address upgrade rows by their order
 * among the active ItemUpgradeItem components. ServerUser asks NetworkManager for the user info
 * and pumps frames until the callback answers. The asserts expect a fresh user with 5,000 coins,
 * 50 jewels and 3 hearts.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class ShopTests
{
    /// <summary>
    /// Store stub that reports each purchase as paid before Purchase returns, with an order id
    /// built from the product id. Without it, the heart purchase is logged as not paid.
    /// </summary>
    private sealed class PayingStore : IStore
    {
        public void Purchase(string productId, Action<bool, string> onResult)
        {
            onResult(true, "order-" + productId);
        }
    }

    /// <summary>
    /// Returns the index-th active T in Engine.Objects order, or null when there are fewer. The
    /// tests use the null to check that a popup has closed or that a second one never opened.
    /// </summary>
    private static T Active<T>(int index = 0) where T : Component
    {
        return Engine.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).Where(c => c != null).ElementAtOrDefault(index);
    }

    private static GameObject Part(Component owner, string name)
    {
        // Searching with includeInactive set to true also finds hidden children, so ItemShows
        // reports false for a hidden button instead of failing. First throws when no child has the
        // name.
        return owner.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject;
    }

    private static string ItemText(int item, string name)
    {
        return Commands.TextOf(Part(Active<ItemUpgradeItem>(item), name));
    }

    private static bool ItemShows(int item, string name)
    {
        return Part(Active<ItemUpgradeItem>(item), name).activeInHierarchy;
    }

    private static UserData ServerUser(Game game)
    {
        UserInfoResponse info = null;
        // The callback stores the response. RunUntil pumps frames for up to 2 seconds, and the
        // assert fails if no response arrived.
        NetworkManager.Instance.GetUserInfo((state, result) => info = result);
        Assert.True(game.RunUntil(() => info != null, 2f));
        return info.user;
    }

    private static Game ToUpgradeTab()
    {
        var game = new Game().ToLobby();
        // Opens lobby tab 1 and waits half a second before any row is read.
        game.Do("click LobbyTabUI.OnClickTab 1").Do("wait 0.5");
        return game;
    }

    [Fact]
    public void ItemListShowsStatsAndUpgradesBuysAndSelects()
    {
        using (var game = ToUpgradeTab())
        {
            // Row 0 starts owned and selected at level 1. Row 1 can be bought for 1,000 and shows
            // no level. Row 2 stays locked until row 1 is bought.
            Assert.Equal(new[] { "10", "100%", "lv.1", "lv.1", "100", "100" },
                new[] { "speedValue", "powerValue", "speedLv", "powerLv", "speedPrice", "powerPrice" }.Select(n => ItemText(0, n)));
            Assert.True(ItemShows(0, "selected"));
            Assert.True(ItemShows(1, "getBtn"));
            Assert.Equal("1,000", ItemText(1, "getPrice"));
            Assert.Equal("", ItemText(1, "speedLv"));
            Assert.False(ItemShows(1, "lockedBtn"));
            Assert.True(ItemShows(2, "lockedBtn"));
            Assert.False(ItemShows(2, "getBtn"));

            // Each coin step raises both the value and the next price: speed 10 at lv.1 costing
            // 100 becomes 12 at lv.2 costing 200.
            game.Do("click ItemUpgradeItem#0.OnClickSpeedUp").Do("wait 0.5");
            Assert.Equal(new[] { "12", "lv.2", "200" }, new[] { "speedValue", "speedLv", "speedPrice" }.Select(n => ItemText(0, n)));
            game.Do("click ItemUpgradeItem#0.OnClickSpeedUp").Do("wait 0.5");
            Assert.Equal("lv.3", ItemText(0, "speedLv"));
            // At lv.3 the coin button gives way to the ad button, so the next level is paid for
            // with a rewarded video.
            Assert.True(ItemShows(0, "speedUpAdBtn"));
            Assert.False(ItemShows(0, "speedUpBtn"));
            // The ad step runs through OnClickDpsUpAd. The log check confirms the video played,
            // and speed then reaches 16 at lv.4.
            game.Do("click ItemUpgradeItem#0.OnClickDpsUpAd").Do("wait 0.5");
            Assert.Contains("[ad] rewarded video shown", game.Log.ToString());
            Assert.Equal(new[] { "16", "lv.4", "800" }, new[] { "speedValue", "speedLv", "speedPrice" }.Select(n => ItemText(0, n)));
            game.Do("click ItemUpgradeItem#0.OnClickSpeedUp").Do("wait 0.5");
            // One more coin step, at 800, reaches the top level, where only the max marker shows.
            Assert.True(ItemShows(0, "speedUpMax"));
            Assert.False(ItemShows(0, "speedUpBtn"));
            game.Do("click ItemUpgradeItem#0.OnClickPowerUp").Do("wait 0.5");
            Assert.Equal(new[] { "120%", "lv.2" }, new[] { "powerValue", "powerLv" }.Select(n => ItemText(0, n)));

            // Buying row 1 also selects it, records item_02 as the current item and unlocks row 2.
            game.Do("click ItemUpgradeItem#1.OnClickGet").Do("wait 0.5");
            Assert.Equal("lv.1", ItemText(1, "speedLv"));
            Assert.True(ItemShows(1, "selected"));
            Assert.False(ItemShows(0, "selected"));
            Assert.True(ItemShows(2, "getBtn"));
            Assert.False(ItemShows(2, "lockedBtn"));
            Assert.Equal(ItemID.item_02, DataManager.Instance.UserCurItem);
            // Selecting an owned row needs no wait, because the selected marker moves at once.
            game.Do("click ItemUpgradeItem#0.OnClickSelect");
            Assert.True(ItemShows(0, "selected"));
            Assert.False(ItemShows(1, "selected"));

            // 5,000 - 100 - 200 - 0 (ad) - 800 - 100 - 1,000 = 2,800 coins: short of item 3's 3,000.
            Assert.Equal(2800, ServerUser(game).coin);
            // Buying with too few coins shows a message, leaves the row unselected and spends
            // nothing.
            game.Do("click ItemUpgradeItem#2.OnClickGet").Do("wait 0.5");
            Assert.Equal("You need more COIN.", game.Text("messageText"));
            Assert.False(ItemShows(2, "selected"));
            Assert.Equal(2800, ServerUser(game).coin);
        }
    }

    [Theory]
    [InlineData("OfflineReward", "offlineRewardValueText", "offlineRewardPriceText", "offlineRewardUp", "300", "1,200", 3350)]
    [InlineData("BonusCoin", "bonusCoinValueText", "bonusCoinPriceText", "bonusCoinUp", "400", "1,600", 2800)]
    public void UserUpgradesGoByCoinOrAdUpToMax(string upgrade, string value, string price, string button, string price3, string price5, double coinLeft)
    {
        using (var game = ToUpgradeTab())
        {
            // Each upgrade goes through two coin steps, one ad step and a final coin step, showing
            // 20%, 30%, 40% and then 50%. Starting from 5,000 coins, OfflineReward ends at 5,000 -
            // 150 - 300 - 1,200 = 3,350, which implies its first step costs 150. By the same
            // arithmetic, BonusCoin's 2,800 implies a first step of 200.
            game.Do("click LobbyUpgradeUI.OnClickUpgrade" + upgrade).Do("wait 0.5");
            Assert.Equal("20%", game.Text(value));
            Assert.Equal(price3, game.Text(price));
            game.Do("click LobbyUpgradeUI.OnClickUpgrade" + upgrade).Do("wait 0.5");
            Assert.Equal("30%", game.Text(value));
            Assert.True(game.Shown(button + "AdBtnObj"));
            Assert.False(game.Shown(button + "BtnObj"));

            game.Do("click LobbyUpgradeUI.OnClickUpgrade" + upgrade + "Ad").Do("wait 0.5");
            Assert.Contains("[ad] rewarded video shown", game.Log.ToString());
            Assert.Equal("40%", game.Text(value));
            Assert.Equal(price5, game.Text(price));
            game.Do("click LobbyUpgradeUI.OnClickUpgrade" + upgrade).Do("wait 0.5");
            Assert.Equal("50%", game.Text(value));
            Assert.True(game.Shown(button + "MaxObj"));
            Assert.False(game.Shown(button + "BtnObj"));
            Assert.False(game.Shown(button + "AdBtnObj"));
            Assert.Equal(coinLeft, ServerUser(game).coin);
        }
    }

    [Fact]
    public void ASecondRewardedUpgradeInOneSessionPlaysItsAdToo()
    {
        using (var game = ToUpgradeTab())
        {
            // Runs both upgrades up to their ad steps in one session. Both reaching 40% with no
            // message on screen shows that the second ad also granted its level.
            foreach (var upgrade in new[] { "OfflineReward", "BonusCoin" })
            {
                game.Do("click LobbyUpgradeUI.OnClickUpgrade" + upgrade).Do("wait 0.5")
                    .Do("click LobbyUpgradeUI.OnClickUpgrade" + upgrade).Do("wait 0.5")
                    .Do("click LobbyUpgradeUI.OnClickUpgrade" + upgrade + "Ad").Do("wait 0.5");
            }
            Assert.Null(game.Text("messageText"));
            Assert.Equal(new[] { "40%", "40%" }, new[] { game.Text("offlineRewardValueText"), game.Text("bonusCoinValueText") });
        }
    }

    [Fact]
    public void HeartPurchaseUnpaidGrantsNothing()
    {
        using (var game = new Game().ToLobby())
        {
            game.Do("click LobbyChapterUI.OnClickHeart").Do("wait 0.5").Do("click ExtraHeartPopup.OnClickGo").Do("wait 1");
            Assert.Contains("[billing] heart_5 not paid", game.Log.ToString());
            Assert.Null(game.Text("messageText"));
            Assert.Equal("3", game.Text("extraHeartCountText"));
            var user = ServerUser(game);
            Assert.Equal(new[] { 3.0, 5000, 50 }, new[] { user.heart, user.coin, user.jewel });
        }
    }

    [Fact]
    public void HeartPurchasePaidGrantsTheHeartsOnce()
    {
        using (var game = new Game().ToLobby())
        {
            StoreBilling.Store = new PayingStore();
            // PayingStore is installed before the popup opens. OnClickGo is clicked twice with no
            // wait between the clicks. A heart count of 3 + 5 = 8, not 13, shows the hearts were
            // granted once.
            game.Do("click LobbyChapterUI.OnClickHeart").Do("wait 0.5").Do("click ExtraHeartPopup.OnClickGo").Do("click ExtraHeartPopup.OnClickGo").Do("wait 1");
            Assert.Equal("You've got 5 hearts!", game.Text("messageText"));
            Assert.Equal("8", game.Text("extraHeartCountText"));
            Assert.Null(Active<ExtraHeartPopup>());
            Assert.Equal(8, ServerUser(game).heart);
        }
    }

    [Fact]
    public void CouponFromTheClipboardGivesItsRewardsOneMessageAtATime()
    {
        using (var game = new Game().ToLobby())
        {
            // The clipboard code fills the input when the popup opens. The 500 coins and 10 jewels
            // arrive as two messages, the second only after the first is closed. The balances end
            // at 5,000 + 500 = 5,500 coins and 50 + 10 = 60 jewels.
            game.Do("clipboard WHWELCOME").Do("click CouponPopup.ShowPopup").Do("wait 0.5");
            Assert.Equal("WHWELCOME", game.Text("inputField"));
            game.Do("click CouponPopup.OnClickCoupon").Do("wait 2");
            Assert.Equal("You've got 500 Coin", game.Text("messageText"));
            Assert.Null(Active<MessagePopup>(1));
            game.Do("click MessagePopup.OnClickButton1").Do("wait 0.5");
            Assert.Equal("You've got 10 Jewel", game.Text("messageText"));
            game.Do("click MessagePopup.OnClickButton1").Do("wait 2.5");
            Assert.Null(game.Text("messageText"));
            Assert.Equal("5,500", game.Text("valueText"));
            Assert.Equal("60", Commands.TextOf(Part(Active<JewelValueUI>(), "valueText")));
        }
    }

    [Fact]
    public void CouponWithABadCodeCannotBeUsed()
    {
        using (var game = new Game().ToLobby())
        {
            // HELLO on the clipboard is not pasted. A typed unknown code shows the message, closes
            // the popup and grants nothing.
            game.Do("clipboard HELLO").Do("click CouponPopup.ShowPopup").Do("wait 0.5");
            Assert.Equal("", game.Text("inputField"));
            game.Do("type WHNOSUCH").Do("click CouponPopup.OnClickCoupon").Do("wait 2");
            Assert.Equal("Cannot use Coupon.", game.Text("messageText"));
            Assert.Null(Active<CouponPopup>());
            Assert.Equal(5000, ServerUser(game).coin);
        }
    }

    [Fact]
    public void CreditTapsGiveTheirRewardsOnce()
    {
        using (var game = new Game().ToLobby())
        {
            game.Do("click CreditPopup.ShowPopup").Do("wait 0.5");
            // The 100th tap grants 30 jewels and the 500th tap grants 5 hearts. A second round of
            // 500 taps grants nothing, leaving 50 + 30 = 80 jewels and 3 + 5 = 8 hearts.
            for (int tap = 1; tap <= 500; tap++)
            {
                game.Do("click CreditPopup.OnClickScreen");
                if (tap == 100)
                {
                    game.Do("wait 0.5");
                    Assert.Equal("You've got 30 Jewel", game.Text("messageText"));
                    game.Do("click MessagePopup.OnClickButton1").Do("wait 0.5");
                }
            }
            game.Do("wait 0.5");
            Assert.Equal("You've got 5 Heart", game.Text("messageText"));
            game.Do("click MessagePopup.OnClickButton1").Do("wait 0.5");

            game.Do("click CreditPopup.ShowPopup").Do("wait 0.5");
            for (int tap = 1; tap <= 500; tap++)
            {
                game.Do("click CreditPopup#1.OnClickScreen");
            }
            game.Do("wait 0.5");
            Assert.Null(game.Text("messageText"));
            var user = ServerUser(game);
            Assert.Equal(new[] { 80.0, 8 }, new[] { user.jewel, user.heart });
        }
    }
}
