/*
 * Checks game rules both in isolation and in play: item stats from the spec tables, ability
 * triggers, in-game totals from acquired abilities, ball levels and splitting, the object pool,
 * the InGameTest scene and the UETool helpers. Table-only tests reset the engine down to a
 * MetaDataManager holding hand-built tables. Play tests go through the lobby, and random outcomes
 * rest on a seed and are checked as ranges.
 */
using System.Collections.Generic;
using System.Linq;
using ObjectPool;
using UnityEngine;
using Xunit;
using Random = UnityEngine.Random;

public class RuleTests
{
    /// <summary>An engine with only a MetaDataManager holding these tables.</summary>
    private static Game Tables(SpecData spec)
    {
        // Game(false) still sets up the prefs file and console capture; the reset then clears its
        // scene so that only the tables given here exist.
        var game = new Game(false);
        Engine.Reset();
        new GameObject("MetaDataManager").AddComponent<MetaDataManager>();
        MetaDataManager.Instance.SetData(spec);
        return game;
    }

    [Fact]
    public void ItemStatsAreBasePlusTheLevelsIncreaseAndASubShooterHalvesThemRoundingUp()
    {
        var spec = new SpecData
        {
            Item = new List<ItemMeta> { new ItemMeta(1, "Cannon", 10, 100, 20, 200, 0) },
            ItemUpgrade = new List<ItemUpgradeMeta> { new ItemUpgradeMeta(1, 1, 3, 0, 30, 0), new ItemUpgradeMeta(1, 2, 5, 100, 51, 100) },
        };
        using (Tables(spec))
        {
            var item = new ItemData { item_id = 1, dps_lv = 0, pow_lv = 2 };
            item.UpdateMeta();
            // Dps 13 is base 10 plus 3, and Power 151 is base 100 plus 51, the increases in the
            // two upgrade rows. The item counts as unopened, and its next dps row is level 1.
            Assert.Equal(13, item.Dps);
            Assert.Equal(151, item.Power);
            Assert.False(item.IsOpened);
            Assert.Equal(1, item.DpsNextMetaData.lv);

            var beyond = new ItemData { item_id = 1, dps_lv = 3, pow_lv = 3 };
            beyond.UpdateMeta();
            Assert.Equal(new[] { 10, 100 }, new[] { beyond.Dps, beyond.Power });

            // The sub copy is halved and rounded up, 13 / 2 = 6.5 to 7 and 151 / 2 = 75.5 to 76,
            // while the original keeps its values.
            var sub = new ItemData(item);
            sub.SetSub();
            Assert.Equal(new[] { 7, 76 }, new[] { sub.Dps, sub.Power });
            Assert.Equal(new[] { 13, 151 }, new[] { item.Dps, item.Power });
        }
    }

    [Fact]
    public void AbilityTriggerAccumulatesTimeResetsAndRollsItsChance()
    {
        var spec = new SpecData
        {
            Ability = new List<AbilityMeta>
            {
                new AbilityMeta { id = 7, trigger_time = 5f, effect_value = 100f },
                new AbilityMeta { id = 5, trigger_time = 5f, effect_value = 0f },
                new AbilityMeta { id = 1, trigger_time = 1f, effect_value = 30f },
            },
        };
        using (Tables(spec))
        {
            var sure = new AbilityData(AbilityID.ability_INVINCIBLE);
            // Time accumulates toward a trigger time of 5: 3 fails, 3 + 2.5 = 5.5 fires and
            // resets, 4.9 fails, and 4.9 + 0.1 = 5 fires.
            Assert.False(sure.CheckTrigger(3f));
            Assert.True(sure.CheckTrigger(2.5f));
            Assert.False(sure.CheckTrigger(4.9f));
            Assert.True(sure.CheckTrigger(0.1f));

            Assert.False(new AbilityData(AbilityID.ability_CRITICAL).CheckTrigger(5f));

            // With the seed fixed, DPS fires in 250 to 350 of 990 one-second checks, about 30
            // percent.
            Random.InitState(1);
            var chance = new AbilityData(AbilityID.ability_DPS);
            Assert.InRange(Enumerable.Range(0, 990).Count(i => chance.CheckTrigger(1f)), 250, 350);
        }
    }

    [Fact]
    public void InGameStatsAddUpTheAcquiredAbilitiesAndCriticalRollsOnlyWithIt()
    {
        using (var game = new Game().ToLobby().ToStage())
        {
            var manager = InGameManager.Instance;
            var item = manager.CurShooter.Data;
            foreach (var id in new[] { AbilityID.ability_DPS, AbilityID.ability_DPS, AbilityID.ability_POW, AbilityID.ability_COIN, AbilityID.ability_COIN })
            {
                manager.AquiredAbilies.Add(new AbilityData(id));
            }
            // Two DPS, one POW and two COIN abilities are added by hand, giving an in-game DPS of
            // 20, power of 150, and a coin of 10 that grows to 14 within three decimals.
            Assert.Equal(20, manager.GetInGameDPS(item));
            Assert.Equal(150, manager.GetInGamePower(item));
            Assert.Equal(14d, manager.GetInGameCoinUp(new CoinData { value = 10 }), 3);

            Random.InitState(1);
            // Without the CRITICAL ability no roll out of 200 is critical; with it, 80 to 140 of
            // 1000 are.
            Assert.DoesNotContain(true, Enumerable.Range(0, 200).Select(i => manager.IsCritical()));
            manager.ReadyToNextPlay(new AbilityData(AbilityID.ability_CRITICAL));
            Assert.InRange(Enumerable.Range(0, 1000).Count(i => manager.IsCritical()), 80, 140);
        }
    }

    [Theory]
    [InlineData(2)]
    [InlineData(4)]
    public void StageBallLevelsFitTheirHealthAndTheClearComesWhenEverySplitBallIsDestroyed(int seed)
    {
        using (var game = Play.Lobby())
        {
            Play.SaveProgress(game, 3, 1);
            Play.Enter(game, 3);
            Random.InitState(seed);
            game.Do("touch began 0");
            InGameManager.Instance.CurShooter.SetInvincible(60f);
            // seen drops balls that went inactive, so reused pool objects can count again, and
            // takes in every active ball after each frame. A ball therefore counts as entering
            // only if it is first met beyond x of 6 on either side.
            var seen = new HashSet<Ball>();
            var entered = new List<(int level, int hp)>();
            Assert.True(game.RunUntil(() =>
            {
                seen.RemoveWhere(b => !b.gameObject.activeSelf);
                foreach (var ball in Play.Active<Ball>().Where(b => Mathf.Abs(b.transform.position.x) > 6f && seen.Add(b)))
                {
                    var text = ball.GetComponentsInChildren<TMPro.TextMeshPro>(true).Single().text;
                    // The level is the digit at index 5 of the name, for example 3 for
                    // Ball_3(Clone), and the health is the number its text shows.
                    entered.Add((ball.name[5] - '0', int.Parse(text)));
                }
                seen.UnionWith(Play.Active<Ball>());
                return game.Shown("StageClearPopup(Clone)");
            }, 60f), game.Screen);

            Assert.InRange(entered.Count, 3, 4);
            Assert.Contains(entered, e => e.level == 3);
            // Health caps the level: 7 or more allows level 3, 3 to 6 allows level 2, and below 3
            // allows level 1.
            Assert.All(entered, e => Assert.True(e.level <= (e.hp >= 7 ? 3 : e.hp >= 3 ? 2 : 1)));
            // A level L ball splits down to level 1, so 2^L - 1 balls are destroyed in all;
            // entries at levels 3, 2 and 2 expect 7 + 3 + 3 = 13 destroy sounds.
            int expected = entered.Sum(e => (1 << e.level) - 1);
            Assert.Equal(expected, Play.Lines(game, "[sound] Sounds/ball_destroy"));
        }
    }

    [Fact]
    public void ABallIsProtectedAtFirstShowsCeiledHealthAndSplitsIntoHalvesOfItsMaxHp()
    {
        using (var game = new Game().ToLobby().ToStage())
        {
            Random.InitState(1);
            game.Do("touch began 0");
            InGameManager.Instance.CurShooter.SetInvincible(30f);
            var spot = new Vector3(3f, 4f);
            InGameManager.Instance.SpawnEnemy(new EnemyData { level = 2, maxHp = 5, curHp = 5 }, spot);
            var ball = Play.Active<Ball>().Single(b => b.transform.position == spot);
            var text = ball.GetComponentInChildren<TMPro.TextMeshPro>();

            // A new ball ignores an immediate hit and stays at 5. After 0.15 seconds hits count: 5
            // - 0.6 = 4.4 is shown ceiled as 5, and a further 1 leaves 3.4, shown as 4.
            ball.Hit(1f, false);
            Assert.Equal("5", text.text);
            game.Do("wait 0.15");
            ball.Hit(0.6f, false);
            Assert.Equal("5", text.text);
            ball.Hit(1f, false);
            Assert.Equal("4", text.text);

            var before = Play.Active<Ball>().ToList();
            // The killing hit shows 0, returns the ball and spawns two level 1 balls with 2 and 3
            // health, the halves of max health 5.
            ball.Hit(10f, false);
            Assert.Equal("0", text.text);
            Assert.False(ball.gameObject.activeSelf);
            var children = Play.Active<Ball>().Except(before).ToList();
            Assert.Equal(new[] { "Ball_1(Clone)", "Ball_1(Clone)" }, children.Select(c => c.name));
            Assert.Equal(new[] { "2", "3" }, children.Select(c => c.GetComponentInChildren<TMPro.TextMeshPro>().text).OrderBy(t => t));

            // Spawning at the same spot brings back the same pooled ball, fully healed and
            // protected again.
            InGameManager.Instance.SpawnEnemy(new EnemyData { level = 2, maxHp = 5, curHp = 5 }, spot);
            Assert.True(ball.gameObject.activeSelf);
            ball.Hit(1f, false);
            Assert.Equal("5", text.text);

            var child = children[0];
            var childText = child.GetComponentInChildren<TMPro.TextMeshPro>();
            game.Do("wait 0.15");
            // A critical hit of 0 damage still destroys the split ball and shows the critical
            // text.
            child.Hit(0f, true);
            Assert.False(child.gameObject.activeSelf);
            Assert.Equal("0", childText.text);
            Assert.True(game.Shown("CriticalText(Clone)"));
        }
    }

    [Fact]
    public void PoolKeepsOnePoolATypeReusesReturnedObjectsAndReturnsEffectsAfterTheirTime()
    {
        using (new Game(false))
        {
            Engine.Reset();
            var pool = new GameObject("Pool").AddComponent<EasyObjectPool>();
            // A second pool for the same type is ignored, so objects still come from the first
            // prefab.
            pool.AddCustomPool(new PoolInfo { poolType = PoolObjectType.gold_coin, prefab = Asset("First") });
            pool.AddCustomPool(new PoolInfo { poolType = PoolObjectType.gold_coin, prefab = Asset("Second") });
            pool.AddCustomPool(new FXPoolInfo { poolType = PoolFXObjectType.fx_hit, prefab = Asset("Fx"), duration = 0.5f });

            var first = pool.GetObjectFromPool(PoolObjectType.gold_coin, new Vector3(1f, 2f), Quaternion.identity);
            Assert.Equal("First(Clone)", first.name);
            Assert.Equal(new Vector3(1f, 2f), first.transform.position);
            Assert.False(first.GetComponent<PoolObject>().isPooled);
            // A returned object is deactivated and marked pooled, then handed out again on the
            // next request; while it is out, a new one is made.
            pool.ReturnObjectToPool(first);
            Assert.False(first.activeSelf);
            Assert.True(first.GetComponent<PoolObject>().isPooled);
            Assert.Same(first, pool.GetObjectFromPool(PoolObjectType.gold_coin, Vector3.zero, Quaternion.identity));
            Assert.NotSame(first, pool.GetObjectFromPool(PoolObjectType.gold_coin, Vector3.zero, Quaternion.identity));

            // An effect returns itself once its 0.5 second duration passes, so it is still active
            // at 0.4 and gone by 0.6.
            var fx = pool.GetObjectFromPool(PoolFXObjectType.fx_hit, Vector3.zero, Quaternion.identity);
            Engine.Run(0.4f);
            Assert.True(fx.activeSelf);
            Engine.Run(0.2f);
            Assert.False(fx.activeSelf);
        }
    }

    private static GameObject Asset(string name)
    {
        return Engine.Asset(() => new GameObject(name).AddComponent<PoolObject>().gameObject);
    }

    [Fact]
    public void InGameTestSceneHandsItsChapterAndStageListsToTheMetaDataManager()
    {
        using (var game = new Game().ToLobby())
        {
            var kept = MetaDataManager.Instance;
            // Loading InGameTest keeps the lobby's MetaDataManager, which takes the scene's
            // chapter list as the same instance and its second stage entry as the stage for 9 and
            // 2.
            game.Do("click SceneManager.LoadScene InGameTest").Do("wait 1");
            var test = Play.Active<InGameTest>().Single();

            Assert.Equal("InGameTest", Engine.SceneName);
            Assert.Same(kept, MetaDataManager.Instance);
            Assert.Same(test.ChapterMetas, kept.ChapterMetas);
            Assert.Same(test.StageMetas[1], kept.GetStageMeta(9, 2));
        }
    }

    [Fact]
    public void UEToolColoursTextAndTweensScaleAndAlphaOnUnscaledTime()
    {
        // Colour channels become hex and alpha is dropped: 0.5 * 255 = 127.5 gives 7F, so the
        // colour becomes FF7F00. A hex string is used as given.
        Assert.Equal("<color=#FF7F00>Go</color>", UETool.ConvertToColorRichText(new Color(1f, 0.5f, 0f, 0.3f), "Go"));
        Assert.Equal("<color=#123456>Go</color>", UETool.ConvertToColorRichText("#123456", "Go"));
        using (new Game(false))
        {
            Engine.Reset();
            var obj = new GameObject("Tweened");
            var group = obj.AddComponent<CanvasGroup>();
            var runner = obj.AddComponent<PoolObject>();
            bool done = false;
            // timeScale 0 freezes scaled time, so any progress here shows that the tweens run on
            // unscaled time.
            Time.timeScale = 0f;
            runner.StartCoroutine(UETool.ScaleTo(obj.transform, Vector3.zero, Vector3.one * 2f, 0.5f, () => done = true));
            runner.StartCoroutine(UETool.AlphaTo(group, 0f, 1f, 0.5f));

            // Halfway through the 0.5 seconds both tweens sit near their middle, scale about 1 and
            // alpha about 0.5. By 0.55 they end exactly on their targets and the scale tween's
            // callback has run.
            Engine.Run(0.25f);
            Assert.InRange(obj.transform.localScale.x, 0.5f, 1.5f);
            Assert.InRange(group.alpha, 0.25f, 0.75f);
            Assert.False(done);
            Engine.Run(0.3f);
            Assert.Equal(Vector3.one * 2f, obj.transform.localScale);
            Assert.Equal(1f, group.alpha);
            Assert.True(done);
        }
    }
}
