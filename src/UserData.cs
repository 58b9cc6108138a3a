/*
 * Player state as the server sends it, plus cached upgrade metas for the current and next bonus
 * and offline levels.
 */
using UnityEngine;

public class UserData
{
    public string name;
    public int bonus_lv;
    public int offline_lv;
    public int heart;
    public double coin;
    public double jewel;
    public int stage;
    public ChapterID chapter;

    private OfflineUpgradeMeta offlineData = null;
    public OfflineUpgradeMeta OfflineData {  get { return offlineData; } }
    private OfflineUpgradeMeta offlineNextData = null;
    public OfflineUpgradeMeta OfflineNextData {  get { return offlineNextData; } }

    private BonusUpgradeMeta bonusData = null;
    public BonusUpgradeMeta BonusData {  get { return bonusData; } }
    private BonusUpgradeMeta bonusNextData = null;
    public BonusUpgradeMeta BonusNextData {  get { return bonusNextData; } }

    /// <summary>
    /// Call after the levels change and once MetaDataManager has data. The next-level metas become
    /// null when no row exists for level + 1, e.g. offline_lv 10 with no row 11.
    /// </summary>
    public void UpdateMeta()
    {
        offlineData         = MetaDataManager.Instance.GetOfflineUpgradeMeta(offline_lv);
        offlineNextData     = MetaDataManager.Instance.GetOfflineUpgradeMeta(offline_lv + 1);
        bonusData           = MetaDataManager.Instance.GetBonusUpgradeMeta(bonus_lv);
        bonusNextData       = MetaDataManager.Instance.GetBonusUpgradeMeta(bonus_lv + 1); 
    }
}
