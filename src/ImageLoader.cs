using UnityEngine;

/// <summary>
/// Ability and item icons from Resources by id.
/// </summary>
public static class ImageLoader
{
    public static Sprite LoadAbilitySprite(AbilityID id)
    {
        return Resources.Load<Sprite>("Images/Ability/" + id);
    }

    public static Sprite LoadItemSprite(ItemID id)
    {
        return Resources.Load<Sprite>("Images/Item/" + id);
    }
}
