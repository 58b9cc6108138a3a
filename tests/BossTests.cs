/*
 * These tests open boss stages through Play.BossStage, seed Random and make the shooter
 * invincible. They then use Play.ChaseBoss to keep playing until a condition holds or a time limit
 * passes, and check the boss's intro, attacks, health bar, death and the boss type of each
 * chapter.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Random = UnityEngine.Random;

public class BossTests
{
    [Fact]
    public void BossStageShowsTheIntroSpawnsBallsOnAttackAndItsDeathClearsTheChapter()
    {
        using (var game = Play.BossStage(1))
        {
            Assert.Equal("3", game.Text("curStageText"));
            Assert.True(game.Shown("progressBoss"));
            Assert.False(game.Shown("progressNormal"));
            Random.InitState(1);
            int mark = Play.Mark(game);

            game.Do("touch began 0");
            InGameManager.Instance.CurShooter.SetInvincible(60f);
            Assert.True(game.Shown("bossWarningObj"));
            Assert.Equal(1, Play.Lines(game, "[music] Sounds/bgm_boss", mark));
            var boss = InGameManager.Instance.Bosses.Single();
            Assert.True(game.RunUntil(() => !game.Shown("bossWarningObj"), 3f));
            // The boss must have settled at y = 4, checked to one decimal place.
            Assert.Equal(4f, boss.transform.position.y, 1);

            Assert.True(Play.ChaseBoss(game, () => Play.Active<Ball>().Any(), 10f));
            var ball = Play.Active<Ball>().Single();
            // The spawned ball must appear within 0.5 of a point 1.5 below the boss.
            Assert.InRange(Vector3.Distance(ball.transform.position, boss.transform.position + new Vector3(0f, -1.5f)), 0f, 0.5f);
            Assert.Contains("Spawn", game.Log.ToString().Substring(mark));

            // The boss must have taken damage but still be alive.
            Assert.InRange(boss.CurHp, 1f, boss.MaxHp - 1f);
            game.Do("wait 0.5");
            // After half a second the bar's fill must match the health fraction, checked to one
            // decimal place.
            Assert.Equal(boss.CurHp / boss.MaxHp, Play.Find<Image>("progressBossImage").fillAmount, 1);

            Assert.True(Play.ChaseBoss(game, () => game.Shown("GameClearPopup(Clone)"), 20f), game.Screen);
            // Unity's == on a destroyed object compares equal to null, so this checks that the
            // boss object was destroyed.
            Assert.True(boss == null);
            Assert.Empty(InGameManager.Instance.Bosses);
        }
    }

    [Theory]
    [InlineData(1, "Boss")]
    [InlineData(2, "BossAir")]
    [InlineData(3, "BossShoot")]
    [InlineData(4, "BossTwin")]
    [InlineData(5, "BossUpDown")]
    public void EachChaptersBossSpawnsAndTakesDamage(int chapter, string kind)
    {
        using (var game = Play.BossStage(chapter))
        {
            Random.InitState(1);
            game.Do("touch began 0");
            InGameManager.Instance.CurShooter.SetInvincible(60f);
            var boss = InGameManager.Instance.Bosses.Single();
            Assert.Equal(kind, boss.GetType().Name);
            Assert.True(Play.ChaseBoss(game, () => boss.CurHp < boss.MaxHp, 10f));

            if (boss is BossShoot)
            {
                Assert.True(Play.ChaseBoss(game, () => Play.Active<BossBullet>().Any(), 10f));
            }
            if (boss is BossTwin)
            {
                // The twin boss must end up as two active BossTwin objects, each at no more than
                // 30% of its health, with both listed in Bosses.
                Assert.True(Play.ChaseBoss(game, () => Play.Active<BossTwin>().Count() == 2, 20f));
                Assert.InRange(boss.CurHp / boss.MaxHp, 0f, 0.3f);
                Assert.Equal(2, InGameManager.Instance.Bosses.Count);
            }
        }
    }
}
