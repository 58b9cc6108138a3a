// The game's small enums. Chapter, item and ability numbers are the spec table ids.

public enum ChapterID
{
    NONE = 0,
    CHAPTER_01 = 1,
    CHAPTER_02 = 2,
    CHAPTER_03 = 3,
    CHAPTER_04 = 4,
    CHAPTER_05 = 5,
}

public enum ItemID
{
    item_01 = 1,
    item_02 = 2,
    item_03 = 3,
}

public enum AbilityID
{
    ability_DPS = 1,
    ability_POW = 2,
    ability_COIN = 3,
    ability_PIERCE = 4,
    ability_CRITICAL = 5,
    ability_MAGNETIC = 6,
    ability_INVINCIBLE = 7,
    ability_EXTRA_HEART = 8,
    ability_SUB1 = 9,
}

public enum Direction
{
    NONE,
    LEFT,
    RIGHT,
    TOP,
    BOTTOM,
}

public enum Scene
{
    SPLASH,
    LOBBY,
    CHAPTER_SELECT,
    INGAME,
}

public enum GuideType
{
    Upgrade,
}

public enum GameMode
{
    Normal,
}

public enum PoolObjectType
{
    ball_01,
    ball_02,
    ball_03,
    ball_04,
    bullet_01,
    bullet_02,
    bullet_03,
    gold_coin,
    coin_text,
    critical_text,
    boss_bullet,
    boss_bullet_destroy,
}

public enum PoolFXObjectType
{
    fx_ball_01,
    fx_ball_02,
    fx_ball_03,
    fx_ball_04,
    fx_ground,
    fx_hit,
    fx_cartridge,
    coin_001,
}

public enum SoundBGM
{
    bgm_chapter1,
    bgm_chapter2,
    bgm_chapter3,
    bgm_chapter4,
    bgm_chapter5,
    bgm_boss,
}

public enum SoundFX
{
    spawn_coin,
    cannon_shoot,
    impact_bottom,
    get_coin,
    ball_destroy,
    button_click,
}
