/*
 * Plays through the lobby and chapter-select scenes with the Game driver. It covers the chapter
 * card for a new user and for a locked chapter, the user-info refetch on returning home, starting
 * play, moving between chapters, the unlock and one-time rating request after a clear, the offline
 * reward, and the currency counters. The helpers find components on active objects and reproduce a
 * chapter clear by setting progress, saving it to the server and reloading the lobby.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LobbyTests
{
    // Clears the user's chapter as GameClearPopup.SendResult does (the next chapter becomes the user's,
    // to be opened in the lobby, and is saved), then goes home as its OnClickHome does.
    private static void ClearChapterAndGoHome(Game game, ChapterID next)
    {
        // Progress moves to stage 1 of the next chapter, and NeedOpenChapterId marks that chapter
        // to be opened when the lobby loads.
        DataManager.Instance.UserData.chapter = next;
        DataManager.Instance.UserData.stage = 1;
        GameManager.Instance.NeedOpenChapterId = next;
        GameManager.Instance.SelectedChapterId = next;
        bool saved = false;
        // The lobby reload waits until the server confirms the save, so the refetched user info
        // already holds the new chapter.
        NetworkManager.Instance.SaveGameResult(0, 0, 0, (state, user) => saved = state == NetworkState.SUCCESS);
        Assert.True(game.RunUntil(() => saved), game.Screen);

        var lobby = LobbyChapterUI.Instance;
        // The flag makes the reloaded lobby fetch the user info again. Waiting for a different
        // LobbyChapterUI instance keeps the old card from satisfying the wait.
        LobbyUI.NeedUpdateUserInfo = true;
        GameManager.Instance.MoveToScene(Scene.LOBBY, Color.white);
        Assert.True(game.RunUntil(() => LobbyChapterUI.Instance != lobby && game.Text("recordText") != null), game.Screen);
    }

    private static T Active<T>() where T : Component
    {
        // Returns the first component of type T found on any active object, in Engine.Objects
        // order, or null.
        return Engine.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
    }

    private static bool PopupOpen<T>() where T : UEPopup
    {
        return Active<T>() != null;
    }

    private static string TextIn(Component owner, string name)
    {
        // Searches inactive children too, and throws if no child has that name.
        return Commands.TextOf(owner.GetComponentsInChildren<Transform>(true).First(t => t.name == name).gameObject);
    }

    [Fact]
    public void ChapterCardShowsRecordPlayHeartsAndOfflineReward()
    {
        using (var game = new Game().ToLobby())
        {
            // A new user on chapter 1 sees play enabled, 3 extra hearts and an offline reward of
            // 120.
            Assert.True(game.Shown("playBtn"));
            Assert.False(game.Shown("playBtnDisabled"));
            Assert.Equal("3", game.Text("extraHeartCountText"));
            Assert.True(game.Shown("extraHeartEnabled"));
            Assert.Equal("120", game.Text("timeRewardValue"));

            // Selecting chapter 2 without having cleared chapter 1, then reloading, shows its card
            // locked with only the disabled play button.
            GameManager.Instance.SelectedChapterId = ChapterID.CHAPTER_02;
            GameManager.Instance.MoveToScene(Scene.LOBBY, Color.white);
            Assert.True(game.RunUntil(() => game.Text("titleText") == "2. Jelly River"), game.Screen);
            Assert.Equal("LOCKED", game.Text("recordText"));
            Assert.True(game.Shown("locked"));
            Assert.True(game.Shown("playBtnDisabled"));
            Assert.False(game.Shown("playBtn"));
        }
    }

    [Fact]
    public void AfterAGameTheLobbyFetchesTheUserInfoAgain()
    {
        using (var game = new Game().ToLobby())
        {
            // Zeroing the local copies proves that the 3 hearts and 120 shown after the reload
            // come from the refetched user info; the flag is cleared afterwards.
            DataManager.Instance.UserData.heart = 0;
            DataManager.Instance.UserInfo.offlineRewardCoin = 0;

            LobbyUI.NeedUpdateUserInfo = true;
            GameManager.Instance.MoveToScene(Scene.LOBBY, Color.white);
            game.Do("wait 2");

            Assert.Equal("3", game.Text("extraHeartCountText"));
            Assert.Equal("120", game.Text("timeRewardValue"));
            Assert.Equal(3, DataManager.Instance.UserData.heart);
            Assert.False(LobbyUI.NeedUpdateUserInfo);
        }
    }

    [Fact]
    public void PlayLoadsTheChaptersInGameScene()
    {
        using (var game = new Game().ToLobby())
        {
            game.Do("click LobbyChapterUI.OnClickPlay");
            Assert.True(game.RunUntil(() => Engine.SceneName == "InGame_1", 2f), game.Screen);
        }
    }

    [Fact]
    public void ChapterSelectMovesAmongChaptersAndSelectsOnlyUnlockedOnes()
    {
        using (var game = new Game().ToLobby())
        {
            ClearChapterAndGoHome(game, ChapterID.CHAPTER_02);
            // Lets the lobby's post-clear effects run before opening chapter select on the newly
            // opened chapter 2.
            game.Do("wait 5").Do("click LobbyChapterItem.OnClickMoveToSelect");
            Assert.True(game.RunUntil(() => Engine.SceneName == "ChapterSelect" && game.Text("titleText") != null, 2f), game.Screen);
            Assert.Equal("2. Jelly River", game.Text("titleText"));
            Assert.True(game.Shown("selectButton"));

            // Chapter 3 shows as locked and offers no select button.
            game.Do("click ChapterSelectUI.OnClickNextChatper");
            Assert.Equal("3. Cookie Forest", game.Text("titleText"));
            Assert.Equal("LOCKED", game.Text("recordText"));
            Assert.False(game.Shown("selectButton"));
            Assert.False(game.Shown("Chapter2"));

            // Two steps back reach chapter 1, where the previous button is disabled and the
            // unlocked chapter can be selected.
            game.Do("click ChapterSelectUI.OnClickPrevChatper").Do("click ChapterSelectUI.OnClickPrevChatper");
            Assert.Equal("1. Candy Hill", game.Text("titleText"));
            Assert.False(Active<ChapterSelectUI>().GetComponentsInChildren<AnimatedButton>().First(b => b.name == "prevChatperBtn").enabled);
            Assert.True(game.Shown("selectButton"));

            // Selecting returns to the lobby on chapter 1, and reopening chapter select starts
            // from that selection.
            game.Do("click ChapterSelectUI.OnClickChapterSelect");
            Assert.True(game.RunUntil(() => Engine.SceneName == "Lobby" && game.Text("titleText") != null, 2f), game.Screen);
            Assert.Equal("1. Candy Hill", game.Text("titleText"));

            game.Do("click LobbyChapterItem.OnClickMoveToSelect");
            Assert.True(game.RunUntil(() => Engine.SceneName == "ChapterSelect" && game.Text("titleText") != null, 2f), game.Screen);
            Assert.Equal("1. Candy Hill", game.Text("titleText"));
            // Both the back button and Escape leave chapter select for the lobby.
            game.Do("click ChapterSelectUI.OnClickBack");
            Assert.True(game.RunUntil(() => Engine.SceneName == "Lobby", 2f), game.Screen);

            game.Do("wait 1").Do("click LobbyChapterItem.OnClickMoveToSelect");
            Assert.True(game.RunUntil(() => Engine.SceneName == "ChapterSelect" && game.Text("titleText") != null, 2f), game.Screen);
            game.Do("key Escape");
            Assert.True(game.RunUntil(() => Engine.SceneName == "Lobby", 2f), game.Screen);
        }
    }

    [Fact]
    public void ClearingAChapterUnlocksTheNextAndAsksForARatingOnce()
    {
        using (var game = new Game().ToLobby())
        {
            ClearChapterAndGoHome(game, ChapterID.CHAPTER_02);
            Assert.Equal("2. Jelly River", game.Text("titleText"));
            Assert.Equal("LOCKED", game.Text("recordText"));

            // After 1.2 seconds the new chapter's card unlocks to best 1/3 with its effect, then
            // the rating popup appears and OK logs the store address.
            game.Do("wait 1.2");
            Assert.Equal("BEST RECORD 1/3", game.Text("recordText"));
            Assert.True(game.Shown("unlockFxObj"));
            Assert.True(game.RunUntil(() => PopupOpen<RatePopup>(), 3f), game.Screen);
            game.Do("click RatePopup.OnClickButtonOK");
            Assert.Contains("[url] market://details?id=com.example.bouncecandyblast", game.Log.ToString());

            // The second clear brings no rating popup, so the rating is asked for only once.
            ClearChapterAndGoHome(game, ChapterID.CHAPTER_03);
            game.Do("wait 5");
            Assert.Equal("3. Cookie Forest", game.Text("titleText"));
            Assert.False(PopupOpen<RatePopup>());
        }
    }

    [Theory]
    [InlineData("OnClickGet", "5,120")]
    [InlineData("OnClickGetDouble", "5,240")]
    public void OfflineRewardAddsItsCoinsOnce(string button, string coins)
    {
        using (var game = new Game().ToLobby())
        {
            game.Do("click LobbyChapterUI.OnClickOfflineReward").Do("wait 0.5");
            Assert.Equal("120", TextIn(Active<OfflineRewardPopup>(), "valueText"));

            // Coins start at 5000: Get adds 120 for 5,120, and the doubled claim adds 240 for
            // 5,240; the card's reward object is hidden afterwards.
            game.Do("click OfflineRewardPopup." + button).Do("wait 3");
            Assert.Equal(coins, game.Text("valueText"));
            Assert.False(game.Shown("timeRewardObj"));
            Assert.False(PopupOpen<OfflineRewardPopup>());
            // Only the doubled claim plays a rewarded video.
            Assert.Equal(button == "OnClickGetDouble", game.Log.ToString().Contains("[ad] rewarded video shown"));
        }
    }

    [Fact]
    public void CountersFollowChangesAndShortcutsOpenTheirTabs()
    {
        using (var game = new Game().ToLobby())
        {
            // The guide shortcut switches to the upgrade tab and records that the guide has been
            // shown.
            game.Do("click LobbyGuideUI.OnClickGuide");
            Assert.True(game.Shown("UpgradePanel"));
            Assert.False(game.Shown("ChapterPanel"));
            Assert.True(PreferenceManager.GetBoolPreferce(Pref.SHOW_UPGRADE_GUIDE));

            // An upgrade, plus a heart bought straight through NetworkManager, both change the
            // counters, which show 4,800 coins and 40 jewels after 2.5 seconds.
            game.Do("wait 0.5").Do("click LobbyUpgradeUI.OnClickUpgradeBonusCoin");
            NetworkManager.Instance.BuyHeart((state, user) => { });
            game.Do("wait 2.5");
            Assert.Equal("4,800", game.Text("valueText"));
            Assert.Equal("40", TextIn(Active<JewelValueUI>(), "valueText"));

            // The jewel counter's add button switches to the shop tab.
            game.Do("click JewelValueUI.OnClickAdd");
            Assert.True(game.Shown("ShopPanel"));
            Assert.False(game.Shown("UpgradePanel"));
        }
    }
}
