/*
 * Checks DataManager and PreferenceManager inside a started game: preferences kept across a reset,
 * chapter lists built from a user-info response, item selection, coin and jewel listeners, and the
 * interstitial rule. Each test owns a Game for its using block, and most wait into the lobby
 * first, so engine state and the prefs file start fresh every time.
 */
using System.Collections.Generic;
using System.Linq;
using Lib.RapidSheetData.LitJson;
using UnityEngine;
using Xunit;

public class DataManagerTests
{
    /// <summary>
    /// Builds a response for a user at the given chapter and stage who owns the listed item ids,
    /// each at level 1, with 100 coins, 10 jewels and noAds "N".
    /// </summary>
    private static UserInfoResponse UserInfo(ChapterID chapter, int stage, params int[] ownedItems)
    {
        return new UserInfoResponse
        {
            user = new UserData { chapter = chapter, stage = stage, bonus_lv = 1, offline_lv = 1, coin = 100, jewel = 10 },
            userItems = ownedItems.Select(id => new ItemData { item_id = id, dps_lv = 1, pow_lv = 1 }).ToList(),
            noAds = "N",
        };
    }

    [Fact]
    public void PreferencesHaveDefaultsAndSurviveAReload()
    {
        using (new Game())
        {
            // Unset keys return the default passed in: true for SFX, and false for VIBRATE when
            // none is given.
            Assert.True(PreferenceManager.GetBoolPreferce(Pref.SFX, true));
            Assert.False(PreferenceManager.GetBoolPreferce(Pref.VIBRATE));

            PreferenceManager.SetBoolPreferce(Pref.SFX, false);
            PreferenceManager.SetBoolPreferce(Pref.VIBRATE, true);
            // The reset keeps the prefs file, so the reads below must come from disk; BGM was
            // never set and still gives its default.
            Engine.Reset();

            Assert.False(PreferenceManager.GetBoolPreferce(Pref.SFX, true));
            Assert.True(PreferenceManager.GetBoolPreferce(Pref.VIBRATE));
            Assert.False(PreferenceManager.GetBoolPreferce(Pref.BGM, false));
        }
    }

    [Fact]
    public void ChaptersComeFromUserInfoWithoutHiddenOnes()
    {
        using (new Game().ToLobby())
        {
            // Hides chapter 3 in the spec tables the game saved at startup, then hands the tables
            // back before the user info is applied.
            var spec = JsonMapper.ToObject<SpecData>(PlayerPrefs.GetString(StringValues.Preference.PREF_SPEC_DATA, ""));
            spec.Chapter.First(c => c.id == 3).visible = "N";
            MetaDataManager.Instance.SetData(spec);
            var data = DataManager.Instance;

            data.InitUserInfo(UserInfo(ChapterID.CHAPTER_04, 2, 1));

            // For a user on chapter 4 stage 2, passed chapters show best 3, chapter 4 shows 2, and
            // chapter 5 shows 0 and is locked.
            Assert.Equal(new[] { 1, 2, 4, 5 }, data.Chapters.Select(c => (int)c.ChapterID));
            Assert.Equal(new[] { 3, 3, 2, 0 }, data.Chapters.Select(c => c.Best));
            Assert.True(data.GetChapterData(ChapterID.CHAPTER_05).Locked);
            Assert.Equal(ChapterID.CHAPTER_04, GameManager.Instance.SelectedChapterId);
            // The next chapter after 2 is null where the hidden chapter 3 would follow, while the
            // locked chapter 5 still counts as next after 4.
            Assert.Null(data.GetNextChapter(data.GetChapterData(ChapterID.CHAPTER_02)));
            Assert.Equal(ChapterID.CHAPTER_05, data.GetNextChapter(data.GetChapterData(ChapterID.CHAPTER_04)).ChapterID);
            Assert.Equal(ChapterID.CHAPTER_01, data.GetPrevChapter(data.GetChapterData(ChapterID.CHAPTER_02)).ChapterID);
            Assert.Null(data.GetPrevChapter(data.GetChapterData(ChapterID.CHAPTER_01)));
        }
    }

    [Fact]
    public void OnlyOpenedItemsCanBeSelected()
    {
        using (new Game().ToLobby())
        {
            var data = DataManager.Instance;
            data.InitUserInfo(UserInfo(ChapterID.CHAPTER_01, 1, 1, 3));

            // Only items 1 and 3 are owned, so item 2 is refused and item 1 stays current.
            data.SetUserCurItem(ItemID.item_02);
            Assert.Equal(ItemID.item_01, data.UserCurItem);
            Assert.False(data.GetItemData(ItemID.item_02).IsOpened);

            data.SetUserCurItem(ItemID.item_03);
            Assert.Equal(ItemID.item_03, data.UserCurItem);
            Assert.Equal(3, PlayerPrefs.GetInt(StringValues.Preference.USER_ITEM, 0));
        }
    }

    [Fact]
    public void CounterListenersGetTotalsFromUserDataAndChangesFromCoinAndJewel()
    {
        using (new Game().ToLobby())
        {
            var data = DataManager.Instance;
            var coins = new List<double>();
            var jewels = new List<double>();
            data.AddOnCoinValueChange(coins.Add);
            data.AddOnJewelValueChange(jewels.Add);

            data.SetUserData(new UserData { chapter = ChapterID.CHAPTER_01, stage = 1, bonus_lv = 1, offline_lv = 1, coin = 6000, jewel = 70 });
            // Listeners get the totals from SetUserData, then nonzero changes only: -100 is
            // reported, the zero change is not, and the 1 arrives after the coin listener is
            // removed.
            data.SetUserCoin(-100);
            data.SetUserJewel(5);
            data.SetUserCoin(0);
            data.DeleteOnCoinValueChange(coins.Add);
            data.SetUserCoin(1);

            Assert.Equal(new[] { 6000.0, -100 }, coins);
            Assert.Equal(new[] { 70.0, 5 }, jewels);
            // Every change still applies: 6000 - 100 + 0 + 1 = 5901 and 70 + 5 = 75.
            Assert.Equal(5901, data.UserCoin);
            Assert.Equal(75, data.UserJewel);
        }
    }

    [Theory]
    [InlineData(2, 3, "N", false)]
    [InlineData(3, 3, "N", true)]
    [InlineData(9, 0, "Y", false)]
    public void InterstitialsStartOnTheStartDayAndNeverWithNoAds(int afterDays, int startDay, string noAds, bool expected)
    {
        // Day 2 before start day 3 gives false, day 3 gives true, and noAds "Y" blocks day 9 even
        // with start day 0; finally clears the variable for later games.
        System.Environment.SetEnvironmentVariable("GAME_INTERSTITIAL_START_DAY", startDay.ToString());
        try
        {
            using (new Game().ToLobby())
            {
                DataManager.Instance.UserInfo.afterDays = afterDays;
                DataManager.Instance.UserInfo.noAds = noAds;
                Assert.Equal(expected, DataManager.Instance.CanPlayInterstitial());
            }
        }
        finally
        {
            System.Environment.SetEnvironmentVariable("GAME_INTERSTITIAL_START_DAY", null);
        }
    }
}
