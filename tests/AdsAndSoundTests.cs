/*
 * These xUnit tests drive the game through text commands and check what it writes to its log for
 * music, sound effects, vibration and ads. Each test opens a Game in a using block and sets
 * preferences or seeds Random. It takes a mark in the log before the action under test, runs that
 * action with Do or RunUntil, and then inspects only the log written after the mark.
 */
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;
using Random = UnityEngine.Random;

public class AdsAndSoundTests
{
    [Theory]
    [InlineData(1, true)]
    [InlineData(2, true)]
    [InlineData(3, true)]
    [InlineData(4, true)]
    [InlineData(5, true)]
    [InlineData(2, false)]
    public void EachChapterPlaysItsMusicAndEffectsUnlessSwitchedOff(int chapter, bool on)
    {
        using (var game = new Game().ToLobby())
        {
            PreferenceManager.SetBoolPreferce(Pref.BGM, on);
            PreferenceManager.SetBoolPreferce(Pref.SFX, on);
            // The mark is used as a character offset into game.Log's text, so output from reaching
            // the lobby is not counted.
            int mark = Play.Mark(game);
            Play.Enter(game, chapter);
            game.Do("touch began 0");
            game.Do("wait 0.5");
            // With both switches on, exactly one music line must name this chapter's track; with
            // them off there must be none.
            Assert.Equal(on ? 1 : 0, Play.Lines(game, "[music] Sounds/bgm_chapter" + chapter, mark));
            Assert.Equal(on, Play.Lines(game, "[sound] Sounds/cannon_shoot", mark) > 0);
            // These checks look for any music or sound line at all, not only the chapter's own
            // track.
            Assert.Equal(on, game.Log.ToString().Substring(mark).Contains("[music]"));
            Assert.Equal(on, game.Log.ToString().Substring(mark).Contains("[sound]"));
        }
    }

    /// <summary>
    /// Level 0 stands for the boss hitting the bottom. Levels 4 and 3 expect different durations,
    /// and level 2 expects no vibration.
    /// </summary>
    [Theory]
    [InlineData(0, true, "[vibrate] 40 ms")]
    [InlineData(0, false, null)]
    [InlineData(4, true, "[vibrate] 40 ms")]
    [InlineData(3, true, "[vibrate] 20 ms")]
    [InlineData(2, true, null)]
    public void ABossOrABigBallHittingTheBottomVibratesUnlessSwitchedOff(int ballLevel, bool on, string vibration)
    {
        // Level 0 needs a boss stage, while the other levels spawn their own ball on an ordinary
        // stage.
        using (var game = ballLevel == 0 ? Play.BossStage(1) : new Game().ToLobby().ToStage())
        {
            PreferenceManager.SetBoolPreferce(Pref.VIBRATE, on);
            Random.InitState(1);
            game.Do("touch began 0");
            // Invincibility keeps the run going until something reaches the bottom, up to the
            // 10-second limit below.
            InGameManager.Instance.CurShooter.SetInvincible(30f);
            int mark = Play.Mark(game);
            if (ballLevel > 0)
            {
                var ball = new EnemyData { level = ballLevel, maxHp = 20, curHp = 20 };
                InGameManager.Instance.SpawnEnemy(ball, new Vector3(3f, 0f), Direction.BOTTOM);
            }

            Assert.True(game.RunUntil(() => Play.Lines(game, "[sound] Sounds/impact_bottom", mark) > 0, 10f));
            // This adds a little more game time after the impact sound before the log is read.
            game.Do("wait 0.1");
            string log = game.Log.ToString().Substring(mark);
            if (vibration == null)
            {
                Assert.DoesNotContain("[vibrate]", log);
            }
            else
            {
                Assert.Contains(vibration, log);
            }
        }
    }

    [Fact]
    public void ARewardedVideoNeedsALoadedAdElseSorryAndNoReward()
    {
        using (var game = new Game().ToLobby().ToStage())
        {
            Random.InitState(1);
            game.Do("touch began 0");
            // The shooter is not made invincible here, so the run ends in a game over.
            Assert.True(game.RunUntil(() => game.Shown("GameOverPopup(Clone)"), 10f));
            // Ads are switched off before the first retry click, and that click must close the
            // popup.
            MobileAds.AdsAvailable = false;
            game.Do("click GameOverPopup.OnClickRetryAd");
            game.Do("wait 0.5");
            Assert.False(game.Shown("GameOverPopup(Clone)"));

            game.Do("touch began 0");
            Assert.True(game.RunUntil(() => game.Shown("GameOverPopup(Clone)"), 20f));
            int mark = Play.Mark(game);
            game.Do("click GameOverPopup.OnClickRetryAd");
            game.Do("wait 0.5");
            // In the second game over no rewarded video is ready, so the popup stays, the sorry
            // text shows, no video plays and the game stays over.
            Assert.False(AdmobManager.Instance.CheckRewardBasedVideo());
            Assert.Equal("Sorry,\nThere are no videos available.", game.Text("messageText"));
            Assert.DoesNotContain("[ad] rewarded video shown", game.Log.ToString().Substring(mark));
            Assert.True(game.Shown("GameOverPopup(Clone)"));
            Assert.True(InGameManager.Instance.IsGameOver);
        }
    }

    /// <summary>
    /// Seed 1 gives an interstitial after a failure on start day 0. Seed 2, start day 1 or a bought
    /// no-ads package each stop it, and a clear with seed 2 shows one.
    /// </summary>
    [Theory]
    [InlineData(false, "0", "N", 1, true)]
    [InlineData(false, "0", "N", 2, false)]
    [InlineData(false, "1", "N", 1, false)]
    [InlineData(false, "0", "Y", 1, false)]
    [InlineData(true, "0", "N", 2, true)]
    public void InterstitialsFollowAClearOrFailByChanceFromTheStartDayAndBannersUnlessNoAds(bool clear, string startDay, string noAds, int seed, bool shown)
    {
        using (var game = Play.Lobby(null, startDay))
        {
            if (noAds == "Y")
            {
                // Buying the no_ads package is how the user's noAds flag becomes "Y"; the wait
                // confirms it before the stage opens.
                NetworkManager.Instance.PaymentPackage("no_ads", "order-1", (state, payment) => { });
                Assert.True(game.RunUntil(() => DataManager.Instance.UserInfo.noAds == "Y", 1f));
            }
            int mark = Play.Mark(game);
            game.ToStage();
            Assert.Equal(noAds == "N" ? 1 : 0, Play.Lines(game, "[ad] banner shown", mark));
            Random.InitState(1);
            game.Do("touch began 0");
            if (clear)
            {
                InGameManager.Instance.CurShooter.SetInvincible(60f);
                Assert.True(game.RunUntil(() => InGameManager.Instance.GetProgress() >= 1f, 60f));
                // Random is reseeded just before the clear or fail outcome, so that outcome's
                // chance roll uses the case's seed.
                Random.InitState(seed);
                Assert.True(game.RunUntil(() => game.Shown("StageClearPopup(Clone)"), 3f));
            }
            else
            {
                Assert.True(game.RunUntil(() => game.Shown("GameOverPopup(Clone)"), 10f));
                Random.InitState(seed);
                game.Do("click GameOverPopup.OnClickHome");
                Assert.True(game.RunUntil(() => Engine.SceneName == "Lobby", 2f));
                // Going home after a failure removes the banner, unless no banner was shown.
                Assert.Equal(noAds == "N" ? 1 : 0, Play.Lines(game, "[ad] banner removed", mark));
            }
            Assert.Equal(shown ? 1 : 0, Play.Lines(game, "[ad] interstitial shown", mark));
        }
    }
}
