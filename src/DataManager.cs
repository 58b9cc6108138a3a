/*
 * Holds the player's runtime state and the plain records it is built from. DataManager waits in
 * Start until MetaDataManager has loaded, then restores the saved selected item. InitUserInfo
 * takes a server user response and builds one ItemData per item meta and one ChapterData per
 * visible chapter meta. SetUserData, the chapter lookups and the item lookups read those lists, so
 * InitUserInfo has to run first. Coin and jewel changes reach subscribers through two UnityAction
 * fields. ItemData, ChapterData and AbilityData resolve their meta rows from MetaDataManager by
 * id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class AbilityData
{
  private AbilityID id;
  public AbilityID AbilityID => id;

  private AbilityMeta metaData;
  public AbilityMeta MetaData => metaData;

  public AbilityData() { }

  /// <summary>
  /// Only the id is copied and the meta row is looked up again, so the trigger timer of the copy
  /// starts at zero.
  /// </summary>
  public AbilityData(AbilityData data)
  {
    this.id = data.id;
    this.metaData = MetaDataManager.Instance.GetAbilityMeta((int)this.id);
  }

  public AbilityData(AbilityID id)
  {
    this.id = id;
    this.metaData = MetaDataManager.Instance.GetAbilityMeta((int)this.id);
  }

  private float triggerAccTime = 0f;

  /// <summary>
  /// Adds t to the running total, and once the total reaches trigger_time it resets to zero,
  /// dropping any excess, and rolls once. For example, with trigger_time 2 and t of 0.5 per call,
  /// the fourth call reaches 2.0 and rolls.
  /// </summary>
  public bool CheckTrigger(float t)
  {
    triggerAccTime += t;

    if (triggerAccTime >= this.metaData.trigger_time)
    {
      triggerAccTime = 0f;
      // Random.Range with ints excludes the upper bound, so the roll is 1..99. An effect_value of
      // 50 passes on 50 of those 99 outcomes, and 99 or more always passes.
      return (UnityEngine.Random.Range(1, 100) <= this.metaData.effect_value);
    }

    return false;
  }
}

public class ChapterData
{
  private ChapterID id;
  public ChapterID ChapterID => id;

  private int best;
  public int Best => best;

  private ChapterMeta metaData;
  public ChapterMeta MetaData => metaData;

  /// <summary>
  /// A best of 0 marks a chapter as locked, which is the value InitUserInfo gives every chapter
  /// after the user's current one.
  /// </summary>
  public bool Locked => best == 0;

  public ChapterData()
  {

  }

  public ChapterData(ChapterID id, int best)
  {
    this.id = id;
    this.best = best;
    this.metaData = MetaDataManager.Instance.GetChapterMeta((int)this.id);
  }

  public void SetBest(int best)
  {
    this.best = best;
  }
}

public class CoinData
{
  public double value = 0;
}

public class DataManager : GameObjectSingleton<DataManager>
{
  private ConfigData configData;
  public ConfigData ConfigData => configData;

  private ItemID curItem = ItemID.item_01;
  public ItemID UserCurItem => curItem;

  private UserData userData;

  public double UserCoin => userData.coin;

  public double UserJewel => userData.jewel;

  public ChapterID UserChapter => userData.chapter;

  /// <summary>
  /// Subscribers get the new total from SetUserData but only the added amount from SetUserCoin and
  /// SetUserJewel.
  /// </summary>
  private UnityAction<double> onCoinValueChanged;
  private UnityAction<double> onJewelValueChanged;

  private bool isDataLoaded;
  public bool IsDataLoaded => isDataLoaded;

  private List<ChapterData> chapters;
  public List<ChapterData> Chapters => chapters;

  private List<ItemData> items;
  public List<ItemData> Items => items;

  public UserData UserData => userData;

  private UserInfoResponse userInfo;
  public UserInfoResponse UserInfo => userInfo;

  public int AccGameOverCount { get; set; }

  public void AddOnCoinValueChange(UnityAction<double> onValueChange)
  {
    onCoinValueChanged += onValueChange;
  }

  public void DeleteOnCoinValueChange(UnityAction<double> onValueChange)
  {
    onCoinValueChanged -= onValueChange;
  }

  public void AddOnJewelValueChange(UnityAction<double> onValueChange)
  {
    onJewelValueChanged += onValueChange;
  }

  public void DeleteOnJewelValueChange(UnityAction<double> onValueChange)
  {
    onJewelValueChanged -= onValueChange;
  }

  /// <summary>
  /// Runs as a coroutine, so isDataLoaded stays false until the metadata is ready and the stored
  /// item id has been read, falling back to item_01.
  /// </summary>
  protected IEnumerator Start()
  {
    yield return new WaitUntil(() => MetaDataManager.Instance != null && MetaDataManager.Instance.IsDataLoaded);
    curItem = (ItemID)PlayerPrefs.GetInt(StringValues.Preference.USER_ITEM, (int)ItemID.item_01);
    isDataLoaded = true;
  }

  public ChapterData GetCurrentChapterData()
  {
    // Depends on SelectedChapterId, which InitUserInfo seeds from the user's chapter, and returns
    // null if that chapter is hidden or missing.
    return DataManager.Instance.GetChapterData(GameManager.Instance.SelectedChapterId);
  }

  public ItemData GetItemData(ItemID id)
  {
    return items.Find(item => item.item_id == (int)id);
  }

  public ChapterData GetChapterData(ChapterID id)
  {
    return chapters.Find(c => c.ChapterID == id);
  }

  public ChapterData GetNextChapter(ChapterData data)
  {
    // Neighbours are found by the meta no field rather than by id, so a gap in no, or a hidden
    // chapter, gives null.
    return chapters.Find(chapter => chapter.MetaData.no == (data.MetaData.no + 1));
  }


  public ChapterData GetPrevChapter(ChapterData data)
  {
    return chapters.Find(chapter => chapter.MetaData.no == (data.MetaData.no - 1));

  }

  /// <summary>
  /// Returns the first chapter, in list order, whose best is below its stage count. If every
  /// chapter is complete it returns the last one, and an empty list throws.
  /// </summary>
  private ChapterData GetBestChapter()
  {
    foreach (ChapterData chapter in chapters)
    {
      if (chapter.Best < chapter.MetaData.stage_count) return chapter;
    }

    return chapters[chapters.Count - 1];
  }

  public void SetUserCurItem(ItemID itemId)
  {
    var item = GetItemData(itemId);

    // Only items with dps_lv above zero can be selected, and the choice is saved to PlayerPrefs
    // right away.
    if (item != null && item.IsOpened)
    {
      curItem = itemId;
      PlayerPrefs.SetInt(StringValues.Preference.USER_ITEM, (int)itemId);
      PlayerPrefs.Save();
    }
  }

  public void SetUserInfoData(UserInfoResponse data)
  {
    userInfo = data;

    SetUserData(data.user);
  }

  public void SetUserData(UserData data)
  {
    // The first assignment fires no events; later ones notify only when coin or jewel actually
    // differs from the previous value.
    if (userData == null)
    {
      userData = data;
    }
    else
    {
      if (userData.coin != data.coin && onCoinValueChanged != null)
        onCoinValueChanged(data.coin);
      if (userData.jewel != data.jewel && onJewelValueChanged != null)
        onJewelValueChanged(data.jewel);

      userData = data;
    }

    // After the swap, meta is refreshed and only the chapter matching userData.chapter has its
    // best set to the current stage. This throws if chapters has not yet been built by
    // InitUserInfo.
    userData.UpdateMeta();

    foreach (var chapter in chapters)
    {
      if (chapter.ChapterID == userData.chapter)
      {
        chapter.SetBest(userData.stage);
      }
    }
  }

  public void SetUserCoin(double coin)
  {
    if (userData != null)
    {
      // The argument is a delta added to the total, and listeners fire only for a nonzero delta.
      userData.coin += coin;

      if (coin != 0 && onCoinValueChanged != null)
        onCoinValueChanged(coin);
    }
  }

  public void SetUserJewel(double jewel)
  {
    if (userData != null)
    {
      userData.jewel += jewel;

      if (jewel != 0 && onJewelValueChanged != null)
        onJewelValueChanged(jewel);
    }
  }

  public void SetConfig(ConfigData data)
  {
    configData = data;
  }


  public void InitUserInfo(UserInfoResponse userInfo)
  {
    this.userInfo = userInfo;
    userData = userInfo.user;
    userData.UpdateMeta();

    GameManager.Instance.SelectedChapterId = this.UserChapter;

    items = new List<ItemData>();
    // Every item meta yields an entry, and items the user does not own become level-0 records,
    // which IsOpened reports as not opened.
    foreach (var meta in MetaDataManager.Instance.ItemMetas)
    {
      var item = userInfo.userItems.Find(i => i.item_id == meta.id);
      if (item == null)
      {
        item = new ItemData();
        item.item_id = meta.id;
        item.dps_lv = 0;
        item.pow_lv = 0;
      }
      item.UpdateMeta();
      items.Add(item);
    }

    chapters = new List<ChapterData>();
    foreach (var meta in MetaDataManager.Instance.ChapterMetas)
    {
      // Chapters whose visible flag is exactly "N" are left out of the list entirely, so lookups
      // for them return null.
      if (meta.visible.Equals("N"))
        continue;

      // The current chapter gets the user's stage as its best. Chapters with a lower id count as
      // fully cleared with their stage_count, and higher ids get 0, which is locked. This ordering
      // compares ids, while the next and previous lookups compare no.
      if (this.userData.chapter == (ChapterID)meta.id)
      {
        chapters.Add(new ChapterData((ChapterID)meta.id, this.userData.stage));
      }
      else if (meta.id < (int)this.userData.chapter)
      {
        chapters.Add(new ChapterData((ChapterID)meta.id, MetaDataManager.Instance.GetChapterMeta(meta.id).stage_count));
      }
      else
      {
        chapters.Add(new ChapterData((ChapterID)meta.id, 0));
      }
    }

  }

  public void UpdateItemInfo(ItemData data)
  {
    // Ids not already in the list are ignored, and only the two levels are copied before the
    // derived stats are recomputed.
    ItemData itemData = items.Find(item => item.item_id == data.item_id);
    if (itemData != null)
    {
      itemData.dps_lv = data.dps_lv;
      itemData.pow_lv = data.pow_lv;
      itemData.UpdateMeta();
    }
  }

  public bool CanPlayInterstitial()
  {
    // Needs both userInfo and configData to be set. Ads are off when noAds is "Y"; otherwise they
    // start once afterDays reaches interstitial_start_day, so a start day of 3 allows them from
    // afterDays 3 on.
    if (userInfo.noAds.Equals("Y")) return false;

    int startDay = configData.interstitial_start_day;
    return userInfo.afterDays >= startDay;
  }
}

public class EnemyData
{
  public float curHp;
  public int maxHp;
  public int level;
}

public class BossData
{
  private BossMeta meta;
  public BossMeta Meta => meta;
  public float curHp;
  public int maxHp;

  public BossData(BossMeta meta)
  {
    this.meta = meta;
    // The current HP starts full and is a float so damage can be fractional, while maxHp keeps the
    // integer meta value.
    this.curHp = this.meta.hp;
    this.maxHp = this.meta.hp;
  }
}

[Serializable]
public class ItemData
{
  public int item_id;
  public int dps_lv;
  public int pow_lv;

  private ItemMeta metaData;
  private ItemUpgradeMeta dpsData;
  private ItemUpgradeMeta powData;
  private ItemUpgradeMeta dpsNextData;
  private ItemUpgradeMeta powNextData;

  private int dps;
  private int pow;

  public ItemMeta MetaData => metaData;
  public ItemUpgradeMeta DpsMetaData => dpsData;
  public ItemUpgradeMeta PowMetaData => powData;
  public ItemUpgradeMeta DpsNextMetaData => dpsNextData;
  public ItemUpgradeMeta PowNextMetaData => powNextData;

  public bool IsOpened => dps_lv > 0;

  public int Power => pow;

  public int Dps => dps;

  public ItemData() { }

  public ItemData(ItemData data)
  {
    this.item_id = data.item_id;
    this.dps_lv = data.dps_lv;
    this.pow_lv = data.pow_lv;

    this.UpdateMeta();
  }

  public void UpdateMeta()
  {
    metaData = MetaDataManager.Instance.GetItemMeta(this.item_id);
    // Level 0 reads the level-1 upgrade row for the current stats, while the next rows always use
    // level+1. For example, base dps 10, dps_lv 0 and a level-1 dps_inc_stat of 5 give Dps 15.
    dpsData = MetaDataManager.Instance.GetItemUpgradeMeta(this.item_id, this.dps_lv == 0 ? 1 : this.dps_lv);
    powData = MetaDataManager.Instance.GetItemUpgradeMeta(this.item_id, this.pow_lv == 0 ? 1 : this.pow_lv);
    dpsNextData = MetaDataManager.Instance.GetItemUpgradeMeta(this.item_id, this.dps_lv + 1);
    powNextData = MetaDataManager.Instance.GetItemUpgradeMeta(this.item_id, this.pow_lv + 1);

    // If no upgrade row exists for the level, the base meta stat is used unchanged.
    dps = dpsData != null ? metaData.dps + dpsData.dps_inc_stat : metaData.dps;
    pow = powData != null ? metaData.pow + powData.pow_inc_stat : metaData.pow;
  }
  /// <summary>
  /// Halves both stats, rounding up, so 7 becomes 4. Each call halves again until UpdateMeta
  /// recomputes them from the meta.
  /// </summary>
  public void SetSub()
  {
    pow = Mathf.CeilToInt(pow / 2f);
    dps = Mathf.CeilToInt(dps / 2f);
  }
}

[Serializable]
public class ChapterMeta
{
  public int id;
  public int no;
  public string name;
  public string description;
  public string visible;
  public int stage_count;
  public int ad_clear;
  public int ad_fail;
}

[Serializable]
public class StageMeta
{
  public int id;
  public int chapter;
  public int stage;
  public int boss;
  public int reward;
  public int ball_min;
  public int ball_max_lv;
  public int spawn_min;
  public int spawn_max;
  public float spawn_time_min;
  public float spawn_time_max;
  public int coin_unit;
  public int ad_clear;
}

[Serializable]
public class BossMeta
{
  public int id;
  public string name;

  public int hp;
  public int ball_spawn_cnt;
}

[Serializable]
public class ItemMeta
{
  public int id;
  public string name;

  public int dps;
  public int pow;
  public int max_dps;
  public int max_pow;

  public int buy_price;

  public ItemMeta() { }

  public ItemMeta(int id, string name,
    int dps, int pow,
    int max_dps, int max_pow, int buy_price)
  {
    this.id = id;
    this.name = name;

    this.dps = dps;
    this.pow = pow;
    this.max_dps = max_dps;
    this.max_pow = max_pow;

    this.buy_price = buy_price;

  }
}

[Serializable]
public class ItemUpgradeMeta
{
  public int item_id;
  public int lv;

  public int dps_inc_stat;
  public int dps_need_coin;

  public int pow_inc_stat;
  public int pow_need_coin;

  public string dps_ads;
  public string pow_ads;

  public ItemUpgradeMeta() { }

  public ItemUpgradeMeta(int item_id, int lv,
                          int dps_inc_stat, int dps_need_money,
                          int pow_inc_stat, int pow_need_money
                          )
  {
    this.item_id = item_id;
    this.lv = lv;

    this.dps_inc_stat = dps_inc_stat;
    this.dps_need_coin = dps_need_money;

    this.pow_inc_stat = pow_inc_stat;
    this.pow_need_coin = pow_need_money;
  }
}

[Serializable]
public class BonusUpgradeMeta
{
  public int id;
  public int bonus_lv;
  public int bonus_rate;
  public int need_coin;
  public string bonus_ads;
}

public class OfflineUpgradeMeta
{
  public int id;
  public int offline_lv;
  public int offline_bonus_rate;
  public int need_coin;
  public string offline_ads;
}

[Serializable]
public class CashShopMeta
{
  public int id;
  public string product_id;
  public string name;
  public string reward_type;
  public int reward_key;
  public int reward_cnt;
  public int currency_id;
  public float price;
  public int discount;
}

[Serializable]
public class HeartShopMeta
{
  public int id;
  public string name;
  public int reward;
  public int currency_id;
  public float price;
}

[Serializable]
public class ShopPackageMeta
{
  public int id;
  public string product_id;
  public int package_no;
  public string name;
  public int currency_id;
  public float price;
  public int purchaseLimit;
}

[Serializable]
public class CurrencyMeta
{
  public int id;
  public string name;
  public string desc;

}

[Serializable]
public class AbilityMeta
{
  public int id;
  public string name;
  public float trigger_time;
  public float effect_value;
  public float effect_time;
  public int rate;
  public string desc;
  public string overlap;
  public string visible;
}

[Serializable]
public class RewardMeta
{
  public int id;
  public int currency_id;
  public int currency_reward;
  public string desc;
}
