using System.Collections.Generic;
using Lib.TweenAnimation;
using ObjectPool;
using Spine.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Build;

/// <summary>
/// The game's scenes and the prefabs its scripts load, as the editor would hold them. Register() hands
/// them to the engine; the program and the tests both build the game from here.
/// </summary>
public static class Scenes
{
    public static readonly string[] Popups =
    {
        "MessagePopup", "LoadingPop", "RatePopup", "OfflineRewardPopup", "ExtraHeartPopup", "CouponPopup",
        "CreditPopup", "StageClearPopup", "PausePopup", "GameOverPopup", "GameClearPopup",
    };

    public static void Register()
    {
        Engine.RegisterScene(StringValues.Scene.SCENE_SPLASH, Splash);
        Engine.RegisterScene(StringValues.Scene.SCENE_LOBBY, Lobby);
        Engine.RegisterScene(StringValues.Scene.SCENE_CHAPTER_SELECT, ChapterSelect);
        for (int chapter = 1; chapter <= 5; chapter++)
        {
            int n = chapter;
            Engine.RegisterScene(StringValues.Scene.SCENE_INGAME + "_" + n, () => InGame(n));
        }
        Engine.RegisterScene("InGameTest", InGameTestScene);

        foreach (var popup in Popups)
        {
            string name = popup;
            Engine.RegisterPrefab("Prefabs/Popups/" + name, () => Popup(name));
        }
        for (int item = 1; item <= 3; item++)
        {
            int n = item;
            Engine.RegisterPrefab("Prefabs/Shooter/Shooter_" + n, () => Shooter(n));
        }
    }

    // Splash: the managers, kept across scene loads, and the start-up screen.
    private static void Splash()
    {
        Manager<GameManager>();
        Manager<MetaDataManager>();
        Manager<DataManager>();
        Manager<NetworkManager>();
        Manager<SoundManager>();
        Manager<AdmobManager>();
        Manager<PurchaseManager>();

        var ui = Obj<SplashUI>("SplashUI");
        var loginBtnGroup = Obj("loginBtnGroup", ui.gameObject);
        loginBtnGroup.AddComponent<CanvasGroup>();
        loginBtnGroup.AddComponent<STweenAlpha>();
        Set(ui, "loginBtnGroup", loginBtnGroup);
        Blanks(ui.gameObject);
    }

    private static void Manager<T>() where T : MonoBehaviour
    {
        Set(Obj<T>(typeof(T).Name), "dontDestroyOnLoad", true);
    }

    // Lobby: the tab panels (chapter card, item upgrades, shop), the coin and jewel counters.
    private static void Lobby()
    {
        Obj<LobbyUI>("LobbyUI");
        Blanks(Obj<CoinValueUI>("CoinValueUI").gameObject);
        Blanks(Obj<JewelValueUI>("JewelValueUI").gameObject);

        var chapterPanel = Obj("ChapterPanel");
        var upgradePanel = Obj("UpgradePanel", null, false);
        var shopPanel = Obj("ShopPanel", null, false);
        Set(Obj<LobbyTabUI>("LobbyTabUI"), "panels", List(chapterPanel, upgradePanel, shopPanel));

        var chapterUI = Obj<LobbyChapterUI>("LobbyChapterUI", chapterPanel);
        var timeRewardObj = Obj("timeRewardObj", chapterUI.gameObject, false);
        Set(chapterUI,
            "chapterUIList", ChapterItems(chapterUI.gameObject),
            "timeRewardObj", timeRewardObj,
            "timeRewardValue", Obj<TextMeshProUGUI>("timeRewardValue", timeRewardObj),
            "unlockFxObj", Obj("unlockFxObj", chapterUI.gameObject, false));
        Blanks(chapterUI.gameObject);
        Set(Obj<LobbyGuideUI>("UpgradeGuide", chapterPanel), "guideType", GuideType.Upgrade);

        var upgradeUI = Obj<LobbyUpgradeUI>("LobbyUpgradeUI", upgradePanel);
        var scrollRect = Obj<ScrollRect>("itemListScrollRect", upgradeUI.gameObject);
        scrollRect.content = Obj<RectTransform>("content", scrollRect.gameObject);
        Set(upgradeUI,
            "itemListScrollRect", scrollRect,
            "itemListPrefab", Engine.Asset(ItemUpgradeItem));
        Blanks(upgradeUI.gameObject);
    }

    private static List<LobbyChapterItem> ChapterItems(GameObject parent)
    {
        var items = new List<LobbyChapterItem>();
        for (int chapter = 1; chapter <= 5; chapter++)
        {
            var item = Obj<LobbyChapterItem>("Chapter" + chapter, parent, false);
            Set(item, "chpaterID", (ChapterID)chapter);
            items.Add(item);
            Blanks(item.gameObject);
        }
        return items;
    }

    private static GameObject ItemUpgradeItem()
    {
        return Blanks(Obj<ItemUpgradeItem>("ItemUpgradeItem").gameObject);
    }

    // ChapterSelect: the chapter cards with next, previous and select buttons.
    private static void ChapterSelect()
    {
        var ui = Obj<ChapterSelectUI>("ChapterSelectUI");
        Set(ui,
            "chapterUIList", ChapterItems(ui.gameObject),
            "nextChatperBtn", Button("nextChatperBtn", ui.gameObject),
            "prevChatperBtn", Button("prevChatperBtn", ui.gameObject));
        Blanks(ui.gameObject);
    }

    private static GameObject Button(string name, GameObject parent)
    {
        var button = Obj(name, parent);
        button.AddComponent<AnimatedButton>();
        button.AddComponent<Image>();
        return button;
    }

    // InGame_n: the play field (walls, bottom), pools, the camera, the HUD and the chapter's boss.
    private static readonly System.Type[] BossTypes = { typeof(Boss), typeof(BossAir), typeof(BossShoot), typeof(BossTwin), typeof(BossUpDown) };

    private static void InGame(int chapter)
    {
        var camera = Obj<Camera>("Main Camera");
        camera.gameObject.AddComponent<InGameCamera>();
        camera.transform.position = new Vector3(0, 0, -10);

        var pool = Obj<EasyObjectPool>("EasyObjectPool");
        Set(pool,
            "poolInfo", List(
                Info(PoolObjectType.gold_coin, Engine.Asset(Coin)),
                Info(PoolObjectType.coin_text, Engine.Asset(() => FloatingText<CoinText>("CoinText"))),
                Info(PoolObjectType.critical_text, Engine.Asset(() => FloatingText<CriticalText>("CriticalText")))),
            "fxPoolInfo", List(FX(PoolFXObjectType.coin_001, 0.5f)));
        Obj<TouchEventManager>("TouchEventManager");
        Obj<EventSystem>("EventSystem");

        var theme = Obj<ThemeManager>("ThemeManager");
        theme.minPosY = -9f;
        theme.ballInfo01 = Info(PoolObjectType.ball_01, Engine.Asset(() => Ball(1)));
        theme.ballInfo02 = Info(PoolObjectType.ball_02, Engine.Asset(() => Ball(2)));
        theme.ballInfo03 = Info(PoolObjectType.ball_03, Engine.Asset(() => Ball(3)));
        theme.ballInfo04 = Info(PoolObjectType.ball_04, Engine.Asset(() => Ball(4)));
        theme.ballFxInfo01 = FX(PoolFXObjectType.fx_ball_01, 0.5f);
        theme.ballFxInfo02 = FX(PoolFXObjectType.fx_ball_02, 0.5f);
        theme.ballFxInfo03 = FX(PoolFXObjectType.fx_ball_03, 0.5f);
        theme.ballFxInfo04 = FX(PoolFXObjectType.fx_ball_04, 0.5f);
        theme.groundFxInfo = FX(PoolFXObjectType.fx_ground, 0.3f);
        theme.bossPrefab = Engine.Asset(() => Boss(BossTypes[chapter - 1]));

        Trigger("LeftWall", "wall", new Vector3(-5.5f, 2f), new Vector2(1f, 30f));
        Trigger("RightWall", "wall", new Vector3(5.5f, 2f), new Vector2(1f, 30f));
        Trigger("Bottom", "bottom", new Vector3(0f, -8f), new Vector2(20f, 1f));

        Obj<InGameManager>("InGameManager");

        var ui = Obj<InGameUI>("InGameUI");
        var guide = Obj("guideObj", ui.gameObject);
        guide.AddComponent<CanvasGroup>().blocksRaycasts = false;
        guide.AddComponent<STweenAlpha>();
        Set(ui,
            "guideObj", guide,
            "guideAbilityObj", Obj("guideAbilityObj", guide, false),
            "bossWarningObj", Obj("bossWarningObj", ui.gameObject, false),
            "bossFxObj", Obj("bossFxObj", ui.gameObject, false));
        Blanks(ui.gameObject);
    }

    // InGameTest: the test scene that hands a test chapter and its stages to MetaDataManager.
    private static void InGameTestScene()
    {
        Obj<MetaDataManager>("MetaDataManager");
        var test = Obj<InGameTest>("InGameTest");
        test.ChapterMetas = List(new ChapterMeta { id = 9, no = 9, name = "Test Hill", visible = "Y", stage_count = 2 });
        test.StageMetas = List(
            new StageMeta { id = 901, chapter = 9, stage = 1, reward = 5, ball_min = 2, ball_max_lv = 2, spawn_min = 3, spawn_max = 4, spawn_time_min = 1f, spawn_time_max = 2f, coin_unit = 2 },
            new StageMeta { id = 902, chapter = 9, stage = 2, reward = 8, ball_min = 2, ball_max_lv = 3, spawn_min = 3, spawn_max = 4, spawn_time_min = 1f, spawn_time_max = 2f, coin_unit = 2 });
    }

    private static void Trigger(string name, string tag, Vector3 position, Vector2 size)
    {
        var obj = Obj(name, null, true, tag);
        obj.transform.position = position;
        obj.AddComponent<BoxCollider2D>().size = size;
    }

    private static PoolInfo Info(PoolObjectType type, GameObject prefab)
    {
        return new PoolInfo { poolType = type, prefab = prefab };
    }

    private static FXPoolInfo FX(PoolFXObjectType type, float duration)
    {
        return new FXPoolInfo { poolType = type, prefab = Engine.Asset(() => Obj<SpriteRenderer>(type.ToString()).gameObject), duration = duration };
    }

    private static T Body<T>(GameObject obj, float radius, float gravityScale) where T : Component
    {
        obj.AddComponent<Rigidbody2D>().gravityScale = gravityScale;
        obj.AddComponent<CircleCollider2D>().radius = radius;
        return obj.AddComponent<T>();
    }

    private static GameObject Ball(int level)
    {
        var ball = Body<Ball>(Obj("Ball_" + level, null, true, "enemy"), 0.5f, 0f);
        var body = Obj<SpriteRenderer>("body", ball.gameObject);
        body.sortingOrder = 30;
        Set(ball, "body", body);
        return Blanks(ball.gameObject);
    }

    private static GameObject Coin()
    {
        return Body<Coin>(Obj("Coin"), 0.2f, 2f).gameObject;
    }

    private static GameObject FloatingText<T>(string name) where T : Component
    {
        return Blanks(Obj<T>(name).gameObject);
    }

    private static GameObject Shooter(int item)
    {
        var shooter = Obj<Shooter>("Shooter_" + item);
        shooter.tag = "cannon";
        shooter.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(1f, 3f);

        var body = Obj<ShooterBody>("shooterBody", shooter.gameObject);
        Skeleton(body.gameObject, ("idle", 1f), ("move", 0.5f), ("moving_shoot", 0.1f), ("shoot", 0.1f), ("die", 1f));
        Set(body, "idle", "idle", "move", "move", "movingShoot", "moving_shoot", "shoot", "shoot", "die", "die");

        var bullet = (PoolObjectType)((int)PoolObjectType.bullet_01 + item - 1);
        Set(shooter,
            "bulletPoolInfo", Info(bullet, Engine.Asset(() => Body<Bullet>(Obj(bullet.ToString()), 0.2f, 0f).gameObject)),
            "hitFxPoolInfo", FX(PoolFXObjectType.fx_hit, 0.2f),
            "cartridgePoolInfo", FX(PoolFXObjectType.fx_cartridge, 0.3f),
            "shooterBody", body,
            "shieldObj", Obj("shieldObj", shooter.gameObject, false),
            "dieFx", Obj("dieFx", shooter.gameObject, false),
            "shootPos", new Vector3(0f, 0.6f, 0f),
            "cartridgePos", new Vector3(0.3f, 0f, 0f));
        return shooter.gameObject;
    }

    private static GameObject Boss(System.Type type)
    {
        var obj = Obj(type.Name, null, true, "boss");
        obj.AddComponent<Rigidbody2D>();
        obj.AddComponent<CircleCollider2D>().radius = 1.2f;
        var boss = (Boss)obj.AddComponent(type);

        var body = Obj<BossBody>("body", obj);
        Skeleton(body.gameObject, ("idle", 1f), ("damaged", 0.2f)).AddAnimation("generate", 1f, ("attack", 0.6f));
        Set(body, "idle", "idle", "damaged", "damaged", "generate", "generate", "attackEvent", "attack");

        Set(boss,
            "body", body,
            "spawnStartPos", new Vector3(0f, 14f, 0f),
            "spawnEndPos", new Vector3(0f, 4f, 0f),
            "enemySpawnPos", new Vector3(0f, -1.5f, 0f));

        if (boss is BossShoot)
        {
            var bullet = Engine.Asset(() => Body<BossBullet>(Obj("BossBullet"), 0.3f, 0f).gameObject);
            Set(boss,
                "bulletPoolInfo", Info(PoolObjectType.boss_bullet, bullet),
                "bulletDestroyPoolInfo", Info(PoolObjectType.boss_bullet_destroy, Engine.Asset(() => Obj("BossBulletDestroy"))));
        }
        return Blanks(obj);
    }

    private static SkeletonAnimation Skeleton(GameObject obj, params (string name, float duration)[] animations)
    {
        var skeleton = obj.AddComponent<SkeletonAnimation>();
        foreach (var animation in animations)
        {
            skeleton.AddAnimation(animation.name, animation.duration);
        }
        return skeleton;
    }

    // Popups: a CanvasGroup root with the popup's script and its parts.
    private static GameObject Popup(string name)
    {
        var root = Obj(name);
        root.AddComponent<CanvasGroup>();
        var popup = (UEPopup)root.AddComponent(typeof(UEPopup).Assembly.GetType(name));

        switch (popup)
        {
            case StageClearPopup stageClear:
                var images = new List<Image>();
                var names = new List<Text>();
                for (int i = 1; i <= 3; i++)
                {
                    images.Add(Obj<Image>("abilityImage" + i, root));
                    names.Add(Obj<Text>("abilityName" + i, root));
                }
                Set(stageClear, "abilityParent", Obj("abilityParent", root, false), "abilityImages", images, "abilityNameTexts", names);
                break;

            case PausePopup pause:
                Set(pause,
                    "abilityPrefab", Engine.Asset(() => Obj<Image>("Ability").gameObject),
                    "settingSwitchSound", Switch("settingSwitchSound", root, pause.OnSettingSoundSwitched),
                    "settingSwitchMusic", Switch("settingSwitchMusic", root, pause.OnSettingMusicSwitched),
                    "settingSwitchVibrate", Switch("settingSwitchVibrate", root, pause.OnSettingVibrateSwitched));
                break;

            case GameOverPopup gameOver:
                var retry = Obj("retryObj", root);
                var result = Obj("resultObj", root, false);
                var resultBonus = Obj("resultBonusObj", result);
                Set(gameOver,
                    "retryObj", retry,
                    "extraLifeAdObj", Obj("extraLifeAdObj", retry),
                    "extraLifeUseObj", Obj("extraLifeUseObj", retry),
                    "extraLifeBuyObj", Obj("extraLifeBuyObj", retry),
                    "countText", Obj<TextMeshProUGUI>("countText", retry),
                    "resultObj", result,
                    "resultBonusObj", resultBonus,
                    "adBounsCoinText", Obj<TextMeshProUGUI>("adBounsCoinText", resultBonus),
                    "bonusCoinParent", BonusCoins(result));
                break;

            case GameClearPopup gameClear:
                Set(gameClear, "bonusCoinParent", BonusCoins(root));
                break;
        }
        return Blanks(root);
    }

    private static UESwitchButton Switch(string name, GameObject parent, UnityEngine.Events.UnityAction<bool> onSwitch)
    {
        var button = Obj<UESwitchButton>(name, parent);
        Blanks(button.gameObject);
        button.onSwitch.AddListener(onSwitch);
        return button;
    }

    private static RectTransform BonusCoins(GameObject parent)
    {
        var coins = Obj<RectTransform>("bonusCoinParent", parent);
        for (int i = 1; i <= 5; i++)
        {
            Obj<RectTransform>("bonusCoin" + i, coins.gameObject, false);
        }
        return coins;
    }
}
