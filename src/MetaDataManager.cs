/*
 * Holds the spec metadata tables that NetworkManager.GetSpecData downloads and passes to SetData,
 * and answers lookups by id or level with a linear List.Find. Each lookup returns null when no row
 * matches, and the first row when several match. Until SetData runs the lists are null and
 * IsDataLoaded is false, so lookups must wait for it.
 */
using System.Collections.Generic;

using UnityEngine;

public class MetaDataManager : GameObjectSingleton<MetaDataManager>
{
    private List<ChapterMeta> chapterMetas;
    private List<StageMeta> stageMetas;
    private List<BossMeta> bossMetas;
    private List<ItemMeta> itemMetas;
    private List<ItemUpgradeMeta> itemUpgradeMetas;
    private List<BonusUpgradeMeta> bonusUpgradeMetas;
    private List<OfflineUpgradeMeta> offlineUpgradeMetas;
    private List<CashShopMeta> cashShopMetas;
    private List<HeartShopMeta> heartShopMetas;
    private List<ShopPackageMeta> shopPackageMetas;
    private List<CurrencyMeta> currencyMetas;
    private List<AbilityMeta> abilityMetas;
    private List<RewardMeta> rewardMetas;

    private bool isDataLoaded = false;
    public bool IsDataLoaded
    {
        get { return isDataLoaded; }
    }

    /// <summary>
    /// These properties hand out the stored lists themselves, so changes made through them are seen
    /// by every lookup.
    /// </summary>
    public List<ChapterMeta> ChapterMetas { get { return chapterMetas; } }

    public List<ItemMeta> ItemMetas { get { return itemMetas; } }

    public List<CashShopMeta> CashShops { get { return cashShopMetas; } }

    public List<HeartShopMeta> HeartShops { get { return heartShopMetas; } }

    public List<ShopPackageMeta> ShopPackages { get { return shopPackageMetas; } }

    public List<AbilityMeta> AbilityMetas { get { return abilityMetas; } }

    public ChapterMeta GetChapterMeta(int id)
    {
        return chapterMetas.Find(chapter => chapter.id == id);
    }

    /// <summary>
    /// A stage row is found only when both chapter and stage match.
    /// </summary>
    public StageMeta GetStageMeta(int chapter, int stage)
    {
        return stageMetas.Find(st => st.chapter == chapter && st.stage == stage);
    }

    public BossMeta GetBossMeta(int id)
    {
        return bossMetas.Find(boss => boss.id == id);
    }

    public ItemMeta GetItemMeta(int id)
    {
        return itemMetas.Find(item => item.id == id);
    }

    /// <summary>
    /// Keyed by item id and level together; e.g. id 5 with lv 3 finds the row whose item_id is 5
    /// and lv is 3.
    /// </summary>
    public ItemUpgradeMeta GetItemUpgradeMeta(int id, int lv)
    {
        return itemUpgradeMetas.Find(upgrade => upgrade.item_id == id && upgrade.lv == lv);
    }

    public BonusUpgradeMeta GetBonusUpgradeMeta(int lv)
    {
        return bonusUpgradeMetas.Find(upgrade => upgrade.bonus_lv == lv);
    }

    public OfflineUpgradeMeta GetOfflineUpgradeMeta(int lv)
    {
        return offlineUpgradeMetas.Find(upgrade => upgrade.offline_lv == lv);
    }


    public AbilityMeta GetAbilityMeta(int id)
    {
        return abilityMetas.Find(a => a.id == id);
    }

    public CurrencyMeta GetCurrencyMeta(int id)
    {
        return currencyMetas.Find(c => c.id == id);
    }

    public RewardMeta GetRewardMeta(int id)
    {
        return rewardMetas.Find(r => r.id == id);
    }

    /// <summary>
    /// Keeps the SpecData lists by reference and replaces any earlier tables. A table missing from
    /// the spec leaves its list null, and its lookup then throws.
    /// </summary>
    public void SetData(SpecData data)
    {
        chapterMetas = data.Chapter;
        stageMetas = data.Stage;
        bossMetas = data.Boss;
        itemMetas = data.Item;
        itemUpgradeMetas = data.ItemUpgrade;
        bonusUpgradeMetas = data.BonusUpgrade;
        offlineUpgradeMetas = data.OfflineUpgrade;
        cashShopMetas = data.CashShop;
        heartShopMetas = data.HeartShop;
        shopPackageMetas = data.ShopPackage;
        currencyMetas = data.Currency;
        abilityMetas = data.Ability;
        rewardMetas = data.Reward;
        // Set last, after every table has been assigned.
        isDataLoaded = true;
    }
}
