/*
 * Plays chapter stages through the Game harness. Touch commands start a stage and drag the
 * shooter, RunUntil pumps frames, and the tests check bullets, balls, sounds, score, the stage
 * clear offer and each ability's effect. Random.InitState seeds Unity's generator so that spawns
 * repeat from run to run. Play holds the shared steps: starting the lobby with server settings
 * taken from environment variables for one start, saving progress on the server, entering a
 * chapter, chasing a boss, clearing a stage under a shield, and counting log lines after a mark.
 * Objects are counted by adding them to a HashSet while they are active and dropping them once
 * they become inactive, so a reused object counts again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Random = UnityEngine.Random;

public class StageTests
{
    [Fact]
    public void TouchStartsTheStageThenDragFireBallsCoinsAndClear()
    {
        using (var game = new Game().ToLobby().ToStage())
        {
            Assert.Equal("1", game.Text("curStageText"));
            Assert.Equal("2", game.Text("nextStageText"));
            Assert.Equal("0", game.Text("scoreText"));
            // The seed is set before the first touch, which starts the stage, so the stage's
            // spawns follow the same sequence on each run.
            Random.InitState(2);

            game.Do("touch began 0");
            var shooter = InGameManager.Instance.CurShooter;
            // A 60-second shield lets the run reach the stage clear without depending on dodging.
            shooter.SetInvincible(60f);
            // Only cannon sounds logged after this mark are counted below.
            int mark = Play.Mark(game);
            game.Do("touch moved 3 1");
            // The drag should carry the shooter to about x = 3, and the range accepts a position
            // up to half a unit short of that.
            Assert.InRange(shooter.transform.position.x, 2.5f, 3.01f);
            Assert.False(game.Shown("guideObj"));
            Assert.InRange(Play.Lines(game, "[sound] Sounds/cannon_shoot", mark), 9, 11);
            // The lowest bullet is tracked. A rise of 4.9 to 5.6 units in 0.2 seconds means
            // roughly 25 to 28 units per second.
            var bullet = Play.Active<Bullet>().OrderBy(b => b.transform.position.y).First();
            float y = bullet.transform.position.y;
            game.Do("wait 0.2");
            Assert.InRange(bullet.transform.position.y - y, 4.9f, 5.6f);

            var seen = new HashSet<Ball>();
            var entries = new List<Vector3>();
            // Each frame first drops balls that have gone inactive. seen.Add then passes only
            // balls not yet in the set, so each ball's first position is recorded once, and a
            // reused ball counts as a new entry. The loop ends when the StageClearPopup shows or
            // after 60 seconds, with the screen as the failure message.
            Assert.True(game.RunUntil(() =>
            {
                seen.RemoveWhere(b => !b.gameObject.activeSelf);
                entries.AddRange(Play.Active<Ball>().Where(seen.Add).Select(b => b.transform.position));
                return game.Shown("StageClearPopup(Clone)");
            }, 60f), game.Screen);

            // Balls must have appeared beyond both sides at x = ±4.5 and also between them.
            Assert.Contains(entries, p => p.x < -4.5f);
            Assert.Contains(entries, p => p.x > 4.5f);
            Assert.Contains(entries, p => Mathf.Abs(p.x) < 4.5f);
            string log = game.Log.ToString();
            Assert.Contains("[sound] Sounds/impact_bottom", log);
            Assert.Contains("[sound] Sounds/spawn_coin", log);
            Assert.Contains("[sound] Sounds/get_coin", log);
            Assert.NotEqual("0", game.Text("coinText"));
            // The score text must equal FormatNumber of the score, the progress bar must be full
            // to two decimals, and no ball may remain.
            Assert.Equal(Dorteria.Utils.FormatNumber(InGameManager.Instance.Score), game.Text("scoreText"));
            Assert.Equal(1f, Play.Find<Image>("progressImage").fillAmount, 2);
            Assert.Empty(Play.Active<Ball>());
        }
    }

    [Fact]
    public void StageClearOffersThreeAbilitiesAndTheChoiceReadiesTheNextStage()
    {
        using (var game = new Game().ToLobby().ToStage())
        {
            Random.InitState(1);
            game.Do("touch began 0");
            Play.ClearStage(game);
            game.Do("wait 0.3");
            Assert.True(game.Shown("abilityParent"));
            // While the offer is open, touches neither move the shooter nor spawn balls, and the
            // StageClearPopup is the only active popup.
            float x = InGameManager.Instance.CurShooter.transform.position.x;
            game.Do("touch began 0").Do("touch moved 3 1").Do("wait 3");
            Assert.Equal(x, InGameManager.Instance.CurShooter.transform.position.x);
            Assert.Empty(Play.Active<Ball>());
            Assert.IsType<StageClearPopup>(Play.Active<UEPopup>().Single());
            var table = MetaDataManager.Instance.AbilityMetas;
            // The offer must show three distinct names, each taken from AbilityMetas, with no
            // exception in the log.
            var names = new[] { 1, 2, 3 }.Select(i => game.Text("abilityName" + i)).ToList();
            Assert.Equal(3, names.Distinct().Count());
            Assert.DoesNotContain("Exception", game.Log.ToString());
            Assert.All(names, name => Assert.Contains(table, a => a.name == name));

            // Choosing the second offer shows names[1]'s description as a guide and readies stage
            // 2. The stage after stage 2 is a boss, so the next stage text is empty.
            game.Do("click StageClearPopup.OnClickSelect2");
            game.Do("wait 0.5");
            Assert.False(game.Shown("StageClearPopup(Clone)"));
            Assert.True(game.Shown("guideAbilityObj"));
            Assert.Equal(table.First(a => a.name == names[1]).desc, game.Text("guideAbilityDesc"));
            Assert.Equal("2", game.Text("curStageText"));
            Assert.True(game.Shown("nextBossImageObj"));
            Assert.Equal("", game.Text("nextStageText"));

            game.Do("touch began 0");
            // A new touch starts stage 2, and balls must appear within 3 seconds.
            Assert.True(game.RunUntil(() => Play.Active<Ball>().Any(), 3f));
        }
    }

    [Fact]
    public void WithFewerThanThreeSelectableAbilitiesTheStageClearOffersThoseThatAre()
    {
        using (var game = new Game().ToLobby().ToStage())
        {
            // A rate of 0 on every meta after the first two leaves only two selectable abilities,
            // so only two names are offered. Empty names are filtered out before comparing.
            foreach (var meta in MetaDataManager.Instance.AbilityMetas.Skip(2))
            {
                meta.rate = 0;
            }
            Random.InitState(1);
            game.Do("touch began 0");
            Play.ClearStage(game);
            game.Do("wait 0.3");
            var names = new[] { 1, 2, 3 }.Select(i => game.Text("abilityName" + i)).Where(n => !string.IsNullOrEmpty(n));
            Assert.Equal(new[] { "Power Up", "Speed Up" }, names.OrderBy(n => n));

            game.Do("click StageClearPopup.OnClickSelect2").Do("wait 0.5");
            Assert.Equal("2", game.Text("curStageText"));
        }
    }

    [Theory]
    [InlineData(AbilityID.ability_DPS)]
    [InlineData(AbilityID.ability_POW)]
    [InlineData(AbilityID.ability_COIN)]
    [InlineData(AbilityID.ability_PIERCE)]
    [InlineData(AbilityID.ability_CRITICAL)]
    [InlineData(AbilityID.ability_MAGNETIC)]
    [InlineData(AbilityID.ability_INVINCIBLE)]
    [InlineData(AbilityID.ability_EXTRA_HEART)]
    [InlineData(AbilityID.ability_SUB1)]
    public void ChosenAbilityTakesEffectInTheNextStage(AbilityID id)
    {
        using (var game = new Game().ToLobby().ToStage())
        {
            Random.InitState(4);
            var manager = InGameManager.Instance;
            // ReadyToNextPlay receives the ability directly, with no stage clear first, and a
            // touch then starts the next stage with that ability.
            manager.ReadyToNextPlay(new AbilityData(id));
            game.Do("wait 0.5");
            game.Do("touch began 0");
            var shooter = manager.CurShooter;

            // Expected effects: POW gives 150 power, COIN turns 10 coins into 12, PIERCE gives one
            // pierce, and EXTRA_HEART shows 4 hearts. DPS and SUB1 both expect 14 to 16 bullets in
            // one second, with SUB1 counting the smaller sub shooter's bullets as well.
            switch (id)
            {
                case AbilityID.ability_DPS:
                    shooter.SetInvincible(5f);
                    game.Do("wait 1");
                    Assert.InRange(BulletsFired(game, 1f), 14, 16);
                    break;
                case AbilityID.ability_POW:
                    Assert.Equal(150, manager.GetInGamePower(shooter.Data));
                    break;
                case AbilityID.ability_COIN:
                    Assert.Equal(12d, manager.GetInGameCoinUp(new CoinData { value = 10 }), 3);
                    break;
                case AbilityID.ability_PIERCE:
                    Assert.Equal(1, manager.PierceCount);
                    break;
                case AbilityID.ability_CRITICAL:
                    shooter.SetInvincible(30f);
                    Assert.True(game.RunUntil(() => game.Shown("CriticalText(Clone)"), 30f));
                    break;
                case AbilityID.ability_MAGNETIC:
                    Assert.True(manager.IsMagnetic);
                    break;
                case AbilityID.ability_INVINCIBLE:
                    // Dodge always returns false, so this keeps moving away from low balls until
                    // the shield shows.
                    Assert.True(game.RunUntil(() => Dodge(shooter) || game.Shown("shieldObj"), 10f), game.Screen);
                    break;
                case AbilityID.ability_EXTRA_HEART:
                    Assert.Equal("4", game.Text("heartText"));
                    break;
                case AbilityID.ability_SUB1:
                    var sub = Play.Active<Shooter>().Single(s => s != shooter);
                    Assert.Equal(0.7f, sub.transform.localScale.x, 3);
                    shooter.SetInvincible(5f);
                    game.Do("wait 1");
                    Assert.InRange(BulletsFired(game, 1f), 14, 16);
                    break;
            }
        }
    }

    [Theory]
    [InlineData("Y", 1, "2")]
    [InlineData(null, 1, "1")]
    [InlineData("Y", 2, "1")]
    public void ContinuePlayStartsTheUsersChapterAtTheSavedStage(string continuePlay, int chapter, string stage)
    {
        // Progress is saved as chapter 1, stage 2. Only continue play set to "Y" with that same
        // chapter resumes at stage 2; every other case starts at stage 1.
        using (var game = Play.Lobby(continuePlay))
        {
            Play.SaveProgress(game, 1, 2);
            Play.Enter(game, chapter);
            Assert.Equal(stage, game.Text("curStageText"));
        }
    }

    /// <summary>The player moves the shooter away from the nearest low ball.</summary>
    private static bool Dodge(Shooter shooter)
    {
        float x = shooter.transform.position.x;
        var ball = Play.Active<Ball>().Where(b => b.transform.position.y < 0f).OrderBy(b => Mathf.Abs(b.transform.position.x - x)).FirstOrDefault();
        // Only balls below y = 0 and within 3 units of the shooter count. The shooter is sent to
        // the opposite side, at x = ±4.5 and y = -6.
        if (ball != null && Mathf.Abs(ball.transform.position.x - x) < 3f)
        {
            Engine.Touch(TouchPhase.Moved, new Vector2(ball.transform.position.x > x ? -4.5f : 4.5f, -6f));
        }
        return false;
    }

    /// <summary>Bullets that leave the shooters during the given time.</summary>
    private static int BulletsFired(Game game, float seconds)
    {
        // Bullets already flying go into the set at the start, so they are not counted. The
        // predicate never holds, so RunUntil runs for the full time and its result is ignored.
        var flying = new HashSet<Bullet>(Play.Active<Bullet>());
        int fired = 0;
        game.RunUntil(() =>
        {
            flying.RemoveWhere(b => !b.gameObject.activeSelf);
            fired += Play.Active<Bullet>().Count(flying.Add);
            return false;
        }, seconds);
        return fired;
    }
}

/// <summary>
/// Helpers shared by the in-game tests (StageTests, BossTests, ResultTests, AdsAndSoundTests, RuleTests).
/// </summary>
internal static class Play
{
    /// <summary>Starts up to the lobby with the server's settings for this start only.</summary>
    public static Game Lobby(string continuePlay = null, string interstitialStartDay = null)
    {
        // The variables are set before startup so the start can read them. The finally block
        // clears them even if startup throws, so later starts see none.
        Environment.SetEnvironmentVariable("GAME_CONTINUE_PLAY", continuePlay);
        Environment.SetEnvironmentVariable("GAME_INTERSTITIAL_START_DAY", interstitialStartDay);
        try
        {
            return new Game().ToLobby();
        }
        finally
        {
            Environment.SetEnvironmentVariable("GAME_CONTINUE_PLAY", null);
            Environment.SetEnvironmentVariable("GAME_INTERSTITIAL_START_DAY", null);
        }
    }

    /// <summary>The user's chapter and stage, saved on the server through game/save as a game saves them.</summary>
    public static void SaveProgress(Game game, int chapter, int stage)
    {
        // The local chapter and stage are set first, and SaveGameResult with zero values then
        // saves them. done becomes true only on NetworkState.SUCCESS.
        DataManager.Instance.UserData.chapter = (ChapterID)chapter;
        DataManager.Instance.UserData.stage = stage;
        bool done = false;
        NetworkManager.Instance.SaveGameResult(0, 0, 0, (state, user) => done = state == NetworkState.SUCCESS);
        Assert.True(game.RunUntil(() => done, 1f));
    }

    /// <summary>Enters the chapter's scene as the play button does and waits until a touch can start.</summary>
    public static Game Enter(Game game, int chapter)
    {
        GameManager.Instance.SelectedChapterId = (ChapterID)chapter;
        GameManager.Instance.MoveToInGameScene((ChapterID)chapter, Color.white);
        // Waits, with no time limit given, until InGameUI exists and is ready to play.
        Assert.True(game.RunUntil(() => InGameUI.Instance != null && InGameUI.Instance.IsReadyToPlay), game.Screen);
        return game;
    }

    /// <summary>The chapter's boss stage (stage 3), reached by continue play from the saved stage.</summary>
    public static Game BossStage(int chapter)
    {
        var game = Lobby("Y");
        // Progress is saved at stage 3 so that continue play enters the boss stage.
        SaveProgress(game, chapter, 3);
        return Enter(game, chapter);
    }

    /// <summary>Drags the shooter under the first boss each frame until the condition holds.</summary>
    public static bool ChaseBoss(Game game, Func<bool> until, float maxSeconds)
    {
        return game.RunUntil(() =>
        {
            // The condition is checked before dragging, so on the frame it holds the shooter is
            // not moved. When there is no boss, the shooter goes to x = 0.
            if (until())
            {
                return true;
            }
            var boss = InGameManager.Instance.Bosses.FirstOrDefault(b => b != null);
            Engine.Touch(TouchPhase.Moved, new Vector2(boss != null ? boss.transform.position.x : 0f, -6f));
            return false;
        }, maxSeconds);
    }

    /// <summary>Plays the started stage under a long shield until the StageClearPopup shows.</summary>
    public static StageClearPopup ClearStage(Game game)
    {
        InGameManager.Instance.CurShooter.SetInvincible(60f);
        Assert.True(game.RunUntil(() => game.Shown("StageClearPopup(Clone)"), 60f), game.Screen);
        // Single throws unless exactly one StageClearPopup is active.
        return Active<StageClearPopup>().Single();
    }

    /// <summary>The user as the server holds it.</summary>
    public static UserData ServerUser(Game game)
    {
        UserInfoResponse info = null;
        NetworkManager.Instance.GetUserInfo((state, result) => info = result);
        Assert.True(game.RunUntil(() => info != null, 1f));
        return info.user;
    }

    public static int Mark(Game game)
    {
        // The mark is a character offset into the log text. Lines reads from it with Substring, so
        // the mark must not exceed the log's current length.
        return game.Log.ToString().Length;
    }

    /// <summary>How many log lines since the mark are exactly this line.</summary>
    public static int Lines(Game game, string line, int mark = 0)
    {
        // Trimming '\r' handles CRLF line endings, and a line counts only when it matches the
        // whole given text.
        return game.Log.ToString().Substring(mark).Split('\n').Count(l => l.TrimEnd('\r') == line);
    }

    public static IEnumerable<T> Active<T>() where T : Component
    {
        // ToList takes a snapshot, so callers see the objects that were active at the time of the
        // call even if later frames change them.
        return Engine.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).Where(c => c != null).ToList();
    }

    public static T Find<T>(string name) where T : Component
    {
        // First throws when no active object with this name has a T.
        return Engine.Objects.Where(o => o.name == name && o.activeInHierarchy).Select(o => o.GetComponent<T>()).First(c => c != null);
    }
}
